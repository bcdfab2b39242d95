/*
 * Checks three parts of MagRes: that the string table answers every IDS_ id the src and MagRes
 * sources ask for, that LocaleManager.GetLocale follows the UI culture, and that MagLogger writes
 * lines in its expected format. RepoRoot finds the sources by walking up from the test binaries to
 * the folder holding CalsaLix.sln.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MagRes;
using Xunit;

namespace CalsaLix.Tests
{
    public class MagResTests
    {
        private static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "CalsaLix.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        [Fact]
        public void StringTable_HoldsEveryIdTheSourcesAskFor()
        {
            string root = RepoRoot();
            // Only literal calls written as GetString("IDS_...") match, so ids built at run time
            // or passed in variables are not checked.
            var ids = new[] { "src", "MagRes" }
                .SelectMany(folder => Directory.GetFiles(Path.Combine(root, folder), "*.cs", SearchOption.AllDirectories))
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "GetString\\(\"(IDS_\\w+)\"\\)").Cast<Match>())
                .Select(m => m.Groups[1].Value)
                .Distinct()
                .ToList();

            // This pins the count of distinct ids found, so adding or removing such a literal in
            // the sources means changing this number too.
            Assert.Equal(40, ids.Count);
            Assert.All(ids, id => Assert.False(string.IsNullOrEmpty(ResourceManager.GetString(id)), id));
            Assert.Null(ResourceManager.GetString("IDS_NOT_IN_THE_TABLE"));

            // Update sorts its items by the section names and formats these three with one argument.
            var sections = new[] { "IDS_UPDATE_SW", "IDS_UPDATE_FW", "IDS_UPDATE_FEAT" }.Select(ResourceManager.GetString);
            Assert.Equal(3, sections.Distinct().Count());
            // string.Format throws if a string needs more than the one argument given, and
            // Contains fails if the result lacks the argument.
            Assert.All(new[] { "IDS_FUNC_STOPPED_UNKNOWN_ERR", "IDS_UPDATE_IN_PROGRESS", "IDS_UPDATE_FAILED" },
                id => Assert.Contains("X", string.Format(ResourceManager.GetString(id), "X")));
        }

        [Theory]
        [InlineData("ar-SA", eLocale.Arabic)]
        [InlineData("es-ES", eLocale.Spanish)]
        [InlineData("pt-BR", eLocale.Portuguese)]
        [InlineData("id-ID", eLocale.IRQ_IND)]
        [InlineData("de-DE", eLocale.English)]
        public void GetLocale_FollowsTheUiLanguage(string culture, eLocale expected)
        {
            // The culture is restored in finally so the changed UI language can't leak into later
            // tests on this thread.
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                Assert.Equal(expected, LocaleManager.GetLocale());
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }

        [Fact]
        public void MagLogger_AppendsLevelTagAndMessage()
        {
            string mark = Guid.NewGuid().ToString("N");
            MagLogger.LOG_INF("SM6", "info " + mark);
            MagLogger.LOG_ERR("error " + mark);

            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaLix", "CalsaLix.log");
            var lines = File.ReadAllLines(log).Where(l => l.Contains(mark)).ToList();
            Assert.Equal(2, lines.Count);
            // The expected suffix names the calling method and the position of the LOG_INF call in
            // this file, so moving that call breaks the match.
            Assert.Matches("^\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d\\.\\d{3} \\[INF\\] \\[SM6\\] info " + mark + " \\(MagLogger_AppendsLevelTagAndMessage, .*MagResTests\\.cs:68\\)$", lines[0]);
            Assert.Matches("\\[ERR\\] \\[CalsaLix\\] error " + mark + "$", lines[1]);
        }
    }
}
