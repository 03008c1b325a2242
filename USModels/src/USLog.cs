using System;
using System.IO;

namespace USModels
{
    /// <summary>
    /// Writes log lines to a daily file under the program's Log folder, and appends data lines to
    /// a given file, one line per call.
    /// </summary>
    public static class USLog
    {
        private static readonly object locker = new object();

        public static void LogInfo(string info)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            AppendData(DateTime.Now.ToString("HH:mm:ss.fff") + " " + info, Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"));
        }

        public static void AppendData(string content, string filePath)
        {
            try
            {
                lock (locker)
                {
                    string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(filePath, content + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
