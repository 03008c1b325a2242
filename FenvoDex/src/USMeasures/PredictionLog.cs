using USModels;

namespace System.Prediction
{
    /// <summary>
    /// Log of the AI measures, written to the program's daily log.
    /// </summary>
    public static class PredictionLog
    {
        public static void LogInfo(string info)
        {
            USLog.LogInfo(info);
        }
    }
}
