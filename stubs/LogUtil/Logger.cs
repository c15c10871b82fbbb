// Stand-in for the maker's utility library: the file logger (LogUtil.Logger).
using System;
using System.Globalization;
using System.IO;

namespace Evritra.VantageService.Utilities.LogUtil
{
    public static class Logger
    {
        public enum Level
        {
            Debug,
            Verbose,
            Error
        }

        private static readonly object Sync = new object();
        private static string path;

        public static void Setup(string appName)
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                path = Path.Combine(folder, appName, appName + ".log");
            }
            catch
            {
            }
        }

        // Appends "yyyy-MM-dd HH:mm:ss.fff [Level] message"; does nothing before Setup and never throws.
        public static void Log(Level level, string message)
        {
            try
            {
                string line = string.Create(CultureInfo.InvariantCulture,
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
                lock (Sync)
                {
                    if (path != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.AppendAllText(path, line);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
