/*
 * Deletes .log files older than 90 days from the Log folder under the application base directory,
 * and swallows any error.
 */
using TorriLin;
using System;
using System.IO;

namespace FenvoDex.USTools
{
    class USTempFolderHelper
    {
        public static void DeleteOldUSLogFiles()
        {
            // The catch sits outside the loop, so one failed deletion ends the pass and leaves the
            // remaining files.
            try
            {
                var logFileld = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Log");
                if (Directory.Exists(logFileld))
                {
                    var directoryInfo = new DirectoryInfo(logFileld);
                    var files = directoryInfo.GetFiles();
                    foreach (var file in files)
                    {
                        // Age comes from the creation time, in fractional days against local now.
                        var ret = DateTime.Now.Subtract(file.CreationTime).TotalDays;
                        if (file.Extension == ".log" && ret > 90 && File.Exists(file.FullName))
                        {
                            file.Delete();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
