using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

// CalOutsizeParameter is a stand-in for the maker's CalOutsideParameter.dll: that program solved each
// sensor's element positions and angles from the OutSrcData readings of a jig whose magnet positions
// are not in the code, so it writes the built-in SL-6P/SL-5P tables instead (see below).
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
        /// Stand-in for the native library's "main" (the extrinsic calibration from OutSrcData): the
        /// jig's magnet positions are not in the code, so it ignores OutSrcData and writes the
        /// SL-6P/SL-5P tables of InsideCalibrationPage.SendCalibrationData2Device as
        /// Position/Position1..16.txt (three "x,y,z" rows, mm) and Rotate/Rotate1..16.txt (one
        /// "a,b,c" row, radians) under the application folder, where ReloadLocalPositionsAndRotateParams
        /// reads them. Returns 0.
        /// </summary>
        public static int CalOutsizeParameter()
        {
            string positionDir = Path.Combine(NKIxlaRio.basedirectory, "Position");
            string rotateDir = Path.Combine(NKIxlaRio.basedirectory, "Rotate");
            Directory.CreateDirectory(positionDir);
            Directory.CreateDirectory(rotateDir);
            // Dot decimals whatever the machine's culture, as NKIxlaRio.ReadDataFromFile reads them.
            string Row(IEnumerable<double> values) => string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            for (int s = 0; s < 16; s++)
            {
                IEnumerable<string> rows = Enumerable.Range(0, 3).Select(i => Row(BuiltInPositions.Skip(9 * s + 3 * i).Take(3)));
                File.WriteAllText(Path.Combine(positionDir, $"Position{s + 1}.txt"), string.Join(Environment.NewLine, rows) + Environment.NewLine);
                File.WriteAllText(Path.Combine(rotateDir, $"Rotate{s + 1}.txt"), Row(BuiltInRotations.Skip(3 * s).Take(3)) + Environment.NewLine);
            }
            return 0;
        }

        // SL-6P/SL-5P: per sensor its x, y and z elements' x,y,z (mm), then per sensor three angles (rad).
        // The simulated SL-6P (stubs/NewKit) is built to this table too.
        internal static readonly double[] BuiltInPositions =
        {
            0, 0, 0, 0.00112881, 0.581532, 0.0109292, 0.00918734, 0.554177, 0.0601135,
            -0.00144158, -12.0546, -0.345828, -0.00296053, -11.4731, -0.331094, 0.00532208, -11.5007, -0.282106,
            -0.00415436, -24.0919, -0.766152, -0.000578126, -23.5106, -0.746425, 0.00766402, -23.5387, -0.697711,
            -0.000240089, -36.046, -1.24481, 0.00759341, -35.4648, -1.22419, 0.0155823, -35.493, -1.17551,
            11.0359, -36.0796, -1.2717, 11.0432, -35.4984, -1.24878, 11.0511, -35.5269, -1.20019,
            10.9966, -24.0662, -0.832173, 11.0048, -23.485, -0.811618, 11.0129, -23.5133, -0.762963,
            11.0246, -12.049, -0.425638, 11.029, -11.4677, -0.404542, 11.0374, -11.496, -0.355932,
            11.0297, -0.0355088, -0.0863815, 11.0343, 0.546008, -0.0755777, 11.0429, 0.518614, -0.0265114,
            0.0903238, -35.0431, -12.2245, 0.0966571, -35.6246, -12.2323, 0.104949, -35.5975, -12.2815,
            0.073043, -23.0771, -11.9429, 0.0798052, -23.6587, -11.9492, 0.0876955, -23.6316, -11.9985,
            0.0376216, -11.0564, -11.537, 0.0421358, -11.6377, -11.5559, 0.0504677, -11.6097, -11.6046,
            0.0481432, 0.962419, -11.0372, 0.0575996, 0.38113, -11.0549, 0.0655293, 0.409172, -11.1037,
            11.0498, 0.965449, -10.9541, 11.0578, 0.384271, -10.9758, 11.066, 0.412625, -11.0244,
            11.0818, -11.0266, -11.4212, 11.0882, -11.6077, -11.4453, 11.0967, -11.5791, -11.4937,
            11.0977, -23.0305, -11.8317, 11.0969, -23.6118, -11.8503, 11.1056, -23.5838, -11.899,
            11.1169, -34.997, -12.1393, 11.1221, -35.5785, -12.149, 11.1307, -35.5512, -12.1981,
        };

        internal static readonly double[] BuiltInRotations =
        {
            6.93889E-18, -1.38778E-17, 8.67362E-19, 0.00653742, 0.00200484, 0.00459075,
            0.0151672, 0.00601546, -0.00409567, 0.0167287, 0.00495806, -0.0114367,
            0.0206597, 0.00200123, -0.010578, 0.0166724, 0.00819375, -0.0120545,
            0.0175644, 0.0104832, -0.00533084, -0.000102584, 0.014616, -0.00566258,
            3.13617, 0.00963266, -0.00876937, 3.13356, 0.00195621, -0.00965064,
            -3.12781, 0.00871486, -0.00565795, -3.12984, 0.00530884, -0.0142212,
            -3.12302, 0.0088148, -0.0115739, -3.11883, 0.0146673, -0.00877878,
            -3.12846, 0.0105282, 0.00348566, 3.13958, 0.0153691, -0.00662631,
        };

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
