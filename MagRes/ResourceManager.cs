using System.Configuration;

namespace MagRes
{
    public static class ResourceManager
    {
        private static readonly System.Resources.ResourceManager stringTable =
            new System.Resources.ResourceManager("MagRes.Strings", typeof(ResourceManager).Assembly);

        /// <summary>
        /// The text of an IDS_ id from the string table, or null when the table lacks the id.
        /// </summary>
        public static string GetString(string id)
        {
            return stringTable.GetString(id);
        }

        /// <summary>
        /// True when the program's App.config sets appSettings UseDummy to true: the Update page
        /// then shows sample data.
        /// </summary>
        public static bool UseDummy()
        {
            bool useDummy;
            return bool.TryParse(ConfigurationManager.AppSettings["UseDummy"], out useDummy) && useDummy;
        }
    }
}
