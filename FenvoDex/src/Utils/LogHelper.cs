using USModels;

namespace FenvoDex.Utils
{
    /// <summary>
    /// The program's log, written through USLog to the daily file in the Log folder.
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(string info)
        {
            USLog.LogInfo(info);
        }
    }
}
