// Stand-in for the maker's utility library: the file logger (LogUtil.Logger).
using System;
using System.Globalization;
using System.IO;

namespace Evritra.VantageService.Utilities.LogUtil
{
    /// <summary>
    /// Appends timestamped lines to %LOCALAPPDATA%\&lt;appName&gt;\&lt;appName&gt;.log. Neither member
    /// throws; a failure to write is dropped so logging never breaks the program.
    /// </summary>
    public static class Logger
    {
        public enum Level
        {
            Debug,
            Verbose,
            Error
        }

        private static readonly object SyncRoot = new object();
        private static string appNameInUse;
        private static string logFilePath;

        /// <summary>
        /// Works out the log file path for appName. Repeated calls with the same name return at
        /// once; the folder is created when the first line is written.
        /// </summary>
        public static void Setup(string appName)
        {
            try
            {
                lock (SyncRoot)
                {
                    if (logFilePath != null && string.Equals(appNameInUse, appName, StringComparison.Ordinal))
                    {
                        return;
                    }

                    string name = string.IsNullOrWhiteSpace(appName) ? "Application" : appName.Trim();
                    foreach (char c in Path.GetInvalidFileNameChars())
                    {
                        name = name.Replace(c, '_');
                    }

                    string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(baseFolder))
                    {
                        baseFolder = Path.GetTempPath();
                    }

                    logFilePath = Path.Combine(baseFolder, name, name + ".log");
                    appNameInUse = appName;
                }
            }
            catch
            {
                // Logging must not break the program.
            }
        }

        /// <summary>
        /// Appends "yyyy-MM-dd HH:mm:ss.fff [Level] message". Does nothing before Setup.
        /// </summary>
        public static void Log(Level level, string message)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                    + " [" + level.ToString() + "] " + (message ?? string.Empty) + Environment.NewLine;

                lock (SyncRoot)
                {
                    if (logFilePath == null)
                    {
                        return;
                    }

                    string folder = Path.GetDirectoryName(logFilePath);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    File.AppendAllText(logFilePath, line);
                }
            }
            catch
            {
                // Logging must not break the program.
            }
        }
    }
}
