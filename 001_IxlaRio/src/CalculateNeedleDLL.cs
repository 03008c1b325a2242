using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace IxlaRio
{
    public class CalculateNeedleDLL
    {
        //已校准过的真实Sensor值
        public static double[] NeedleLocation { get; set; } = null;
        public static double[] CurrentSensorParams { get; set; } = null;
        public static double[] CurrentCalibratedSensorParams { get; set; } = null;




        /// <summary>
        /// Expects BList and sensorRes of 48 values and result of 8; GetNeedleLocation checks these
        /// lengths before calling.
        /// </summary>
        [DllImport("NeedleLocation.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "NeedleLocation")]
        public static extern int CppNeedleLocation(double[] BList, double[] result, double[] sensorRes);

        [DllImport("NeedleLocation.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "SensorCalibration")]
        //返回地磁数据
        public static extern int SensorCalibration(double[] GeomagneticFieldSize);

        /// <summary>
        /// Sizes checked by SetCalibrationParams: 192 inside values, 144 positions (48 × 3) and 48
        /// directions.
        /// </summary>
        [DllImport("NeedleLocation.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "SetSensorParam")]
        private static extern int SetSensorParam_CPP(double[] InsideParas, double[] Positions, double[] Directions);

        /// <summary>
        /// The last four arguments are always passed as -1 by SetLocationParam.
        /// </summary>
        [DllImport("NeedleLocation.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "SetLocationParam")]
        private static extern int SetLocationParam_CPP(double L_S_E, double NeedleLength, double Se, double Sl, double lm, double lm2, double hd, double dh, double sd, double tipl, double st, double maxError, double minBp, double minLength, double maxLength, double maxDistance);


        /// <summary>
        /// 针尖延长线与需要穿透的面交点
        /// </summary>
        public static string LseStr { get; set; } = "needleParam_lse";
        public static double L_S_E { get; set; } = 0.5;

        /// <summary>
        /// 针尖长度
        /// </summary>
        public static string NeedleLengthStr { get; set; } = "needleParam_needlelength";
        public static double NeedleLength { get; set; } = 35;

        /// <summary>
        /// 传感器离针尖距离
        /// </summary>
        public static string SeStr { get; set; } = "needleParam_se";
        public static double Se { get; set; } = 1.1;

        /// <summary>
        /// 穿刺目标点离针尖距离
        /// </summary>
        public static string SlStr { get; set; } = "needleParam_sl";
        public static double Sl { get; set; } = 40;

        /// <summary>
        /// 针尖长度与穿刺目标点离针尖距离之和
        /// </summary>
        public static string LmStr { get; set; } = "needleParam_lm";
        public static double Lm { get; set; } = 41;

        /// <summary>
        /// 显示的针尖长度
        /// </summary>
        public static string Lm2Str { get; set; } = "needleParam_lm2";
        public static double Lm2 { get; set; } = 27;

        /// <summary>
        /// 通孔直径
        /// </summary>
        public static string HdStr { get; set; } = "needleParam_hd";
        public static double Hd { get; set; } = 35;

        /// <summary>
        /// 针尖直径
        /// </summary>
        public static string DhStr { get; set; } = "needleParam_dh";
        public static double Dh { get; set; } = 0.1;

        /// <summary>
        /// 到穿刺目标点距离小于这个值显示绿色
        /// </summary>
        public static string SdStr { get; set; } = "needleParam_sd";
        public static double Sd { get; set; } = 2;

        /// <summary>
        /// 针尖延长线长度
        /// </summary>
        public static string NeedleLengthenStr { get; set; } = "needleParam_lengthen";
        public static double NeedleLengthen { get; set; } = 2;

        /// <summary>
        /// 超过此值则判定针尖值有误
        /// </summary>
        public static string MaxErrorStr { get; set; } = "needleParam_maxerror";
        /// <summary>
        /// -1 is the default passed to the native side when no value has been loaded.
        /// </summary>
        public static double MaxError { get; set; } = -1;

        public static string STStr { get; set; } = "needleParam_st";
        public static double ST { get; set; } = -1;



        public static string NeedleSbStr { get; set; } = "needleParam_sb";
        public static double NeedleSb { get; set; } = 0.9;


        /// <summary>
        /// 是否已经设置了参数 
        /// </summary>
        private static bool ParamSetted { get; set; } = false;


        public static List<List<double>> SensorParamsForInsideCalibrationList { get; set; } = new List<List<double>>();
        
        
        /// <summary>
        /// 设置后参数后，坐标值才靠谱
        /// </summary>
        /// <param name="BList"></param>
        /// <param name="result"></param>
        /// <param name="sensorRes"></param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions]
        public static int GetNeedleLocation(ref double[] BList, ref double[] result, ref double[] sensorRes)
        {
            // Returns -1 without calling native code on a size mismatch, so callers cannot tell
            // this apart from a native -1 result.
            if (BList.Length != 48 || result.Length != 8 || sensorRes.Length != 48)
            {
                return -1;
            }
            return CppNeedleLocation(BList, result, sensorRes);
        }

        /// <summary>
        /// 地磁校准
        /// </summary>
        /// <param name="GeomagneticFieldSize"></param>
        [HandleProcessCorruptedStateExceptions]
        public static int SensorCalibrationData(ref double[] GeomagneticFieldSize)
        {
            // Only 48-value readings reach the native calibration; anything else returns -1.
            if (GeomagneticFieldSize.Length != 48) { return -1; }
            return SensorCalibration(GeomagneticFieldSize);
        }

        /// <summary>
        /// 设置定位参数
        /// </summary>
        /// <param name="L_S_E"></param>
        /// <param name="NeedleLength"></param>
        /// <param name="Se"></param>
        /// <param name="Sl"></param>
        /// <param name="Lm"></param>
        /// <param name="Lm2"></param>
        /// <param name="Hd"></param>
        /// <param name="Dh"></param>
        /// <param name="Sd"></param>
        /// <param name="needleLengthen"></param>
        /// <param name="st"></param>
        /// <param name="maxError"></param>
        [HandleProcessCorruptedStateExceptions]
        public static void SetLocationParam(double L_S_E, double NeedleLength, double Se, double Sl, double Lm, double Lm2, double Hd, double Dh, double Sd, double needleLengthen, double st, double maxError)
        {
            // These four native limits are not exposed to callers and are fixed at -1.
            double minBp = -1, minLength = -1, maxLength = -1, maxDistance = -1;
            SetLocationParam_CPP(L_S_E, NeedleLength, Se, Sl, Lm, Lm2, Hd, Dh, Sd, needleLengthen, st, maxError, minBp, minLength, maxLength, maxDistance);
        }

        /// <summary>
        /// 设置三个文件的数据
        /// </summary>
        /// <param name="InsideParas"></param>
        /// <param name="Positions"></param>
        /// <param name="Directions"></param>
        [HandleProcessCorruptedStateExceptions]
        public static void SetCalibrationParams(double[] InsideParas, double[] Positions, double[] Directions)
        {
            // The flag is set before the size check, so it turns true even when the native call is
            // skipped.
            ParamSetted = true;
            // A size mismatch returns silently without passing the parameters to native code.
            if (InsideParas.Length != 192 || Positions.Length != 144 || Directions.Length != 48)
            {
                return;
            }
            int res = SetSensorParam_CPP(InsideParas, Positions, Directions);
        }

    }
}
