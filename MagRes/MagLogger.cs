using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace MagRes
{
    /// <summary>
    /// Appends one timestamped line a call to CalsaLix.log in the CalsaLix folder under the
    /// user's local application data.
    /// </summary>
    public static class MagLogger
    {
        private const string DEFAULT_TAG = "CalsaLix";
        private static readonly object logLock = new object();

        private static string LogPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaLix", "CalsaLix.log");
            }
        }

        public static void LOG_INF(string msg)
        {
            Write("INF", DEFAULT_TAG, msg);
        }

        /// <summary>
        /// The compiler fills in the calling member, its file and its line.
        /// </summary>
        public static void LOG_INF(string tag, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string func = "")
        {
            Write("INF", tag, msg + " (" + func + ", " + file + ":" + line + ")");
        }

        public static void LOG_ERR(string msg)
        {
            Write("ERR", DEFAULT_TAG, msg);
        }

        private static void Write(string level, string tag, string msg)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] [" + tag + "] " + msg + Environment.NewLine;
            lock (logLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                File.AppendAllText(LogPath, line);
            }
        }
    }
}
