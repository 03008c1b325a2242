using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxlaRio
{
    public class CalOutsideParameterDLL
    {
        /// <summary>
        /// 每个定位片(大片)要设置的组数,
        /// </summary>
        public static int MaxCount { get; set; } = 50;

        /// <summary>
        /// 总片数
        /// </summary>
        public static int SensorCount { get; set; } = 37;

        public static List<List<int>> SensorParams { get; set; } = new List<List<int>>();

        /// <summary>
        /// Binds the native library's "main" entry point, so calling it runs that library's whole
        /// program.
        /// </summary>
        [DllImport("CalOutsideParameter.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "main")]
        public static extern int CalOutsizeParameter();

        public static int CurrentIndex { get; set; } = -1;

        /// <summary>
        /// 矫正外部参数所用的Sensor值
        /// </summary>
        public static List<List<double[]>> OutsideSourceData { get; set; } = null;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <param name="sensorData"></param>
        /// <returns>true:当前index指向的片集已光符合条件</returns>
        public static bool PopinParam(int index, double[] sensorData)
        {
            // The default CurrentIndex of -1 means no sensor piece is selected yet, so samples are
            // dropped until one is chosen.
            if (index < 0) { return false; }

            // Lazily creates one empty sample list per sensor piece, SensorCount lists in all (37
            // by default); index must stay below that.
            if (OutsideSourceData == null)
            {
                OutsideSourceData = new List<List<double[]>>(SensorCount);

                for (int i = 0; i < SensorCount; i++)
                {
                    List<double[]> data = new List<double[]>();
                    OutsideSourceData.Add(data);
                }
            }


            List<double[]> currentList = OutsideSourceData[index];

            // Once a list holds more than MaxCount entries it drops the oldest sample on each add,
            // so it stabilises at MaxCount + 1 samples (51 by default).
            if (currentList.Count > MaxCount)
            {
                currentList.RemoveAt(0);
                currentList.Add(sensorData);
            }
            else
            {
                currentList.Add(sensorData);
            }


            // Reports true as soon as the piece has at least MaxCount samples, for example the
            // 50th sample with the default.
            if (currentList.Count >= MaxCount)
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Throws if index is out of range once the lists exist; returns false before any sample
        /// has been collected.
        /// </summary>
        public static bool GetCurrentState(int index)
        {
            if (OutsideSourceData == null) { return false; }
            if (OutsideSourceData[index].Count >= MaxCount)
            {
                return true;
            }
            return false;
        }

        public static double[] NeedleLocation { get; set; }

    }

}
