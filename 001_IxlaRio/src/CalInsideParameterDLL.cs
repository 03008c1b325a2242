using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxlaRio
{
    /// <summary>
    /// Static holder and P/Invoke bindings for the native inside-parameter library; every member is
    /// shared process-wide.
    /// </summary>
    public class CalInsideParameterDLL
    {
        public static List<List<int>> SensorParams { get; set; } = new List<List<int>>();

        [DllImport("CalInsideParameter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "main")]
        public static extern int CalInsideParameter();

        /// <summary>
        /// The native side reads DataNum samples from Sensor and writes into result, so both arrays
        /// must be sized to match what it expects.
        /// </summary>
        [DllImport("CalInsideParameter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "CalInsideParam")]
        public static extern int CalInsideParam(int DataNum, double[] Sensor, double[] result);

        public static double[] NeedleLocation { get; set; }

    }
}
