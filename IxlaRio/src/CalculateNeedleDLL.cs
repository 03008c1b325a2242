using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace IxlaRio
{
    public class CalculateNeedleDLL
    {
        //已校准过的真实Sensor值
        public static double[] NeedleLocation { get; set; } = null;
        public static double[] CurrentSensorParams { get; set; } = null;
        public static double[] CurrentCalibratedSensorParams { get; set; } = null;




        // State of the solver (formerly the maker's NeedleLocation.dll); see NeedleSolver for the model.
        private static readonly object SolverLock = new object();
        private static double[] solverInside, solverPositions, solverDirections, solverLocation, lastMagnet;
        private static readonly List<double[]> earthSamples = new List<double[]>();

        /// <summary>
        /// Expects BList and sensorRes of 48 values and result of 8; GetNeedleLocation checks these
        /// lengths before calling. sensorRes = each sensor's K·(raw − b) less the same of the mean
        /// earth sample; a dipole is fitted to it. result: tip x,y,z = magnet + Se·m̂, tail x,y,z =
        /// tip − NeedleLength·m̂ (sensor frame, mm), |m| (magnetic factor), sum of squared residuals
        /// (error, counts²). Returns 1; 0 when maxError > 0 is exceeded (tip and tail are then NaN,
        /// which the views skip); -1 before SetSensorParam and SetLocationParam (nothing written).
        /// </summary>
        public static int CppNeedleLocation(double[] BList, double[] result, double[] sensorRes)
        {
            double[] inside, positions, directions, location, start, earth = null;
            lock (SolverLock)
            {
                if (solverInside == null || solverLocation == null) { return -1; }
                inside = solverInside; positions = solverPositions; directions = solverDirections; location = solverLocation; start = lastMagnet;
                if (earthSamples.Count > 0)
                {
                    earth = Enumerable.Range(0, 48).Select(i => earthSamples.Average(sample => sample[i])).ToArray();
                }
            }
            double[] field = Calibrate(inside, BList);
            if (earth != null)
            {
                double[] earthField = Calibrate(inside, earth);
                for (int i = 0; i < 48; i++) { field[i] -= earthField[i]; }
            }
            Array.Copy(field, sensorRes, 48);

            double error = NeedleSolver.Fit(positions, directions, field, start, out double[] magnet, out double[] moment);
            double factor = Math.Sqrt(moment.Sum(v => v * v));
            bool rejected = location[11] > 0 && error > location[11];
            for (int i = 0; i < 3; i++)
            {
                double axis = moment[i] / factor;
                double tip = magnet[i] + location[2] * axis;
                result[i] = rejected ? double.NaN : tip;
                result[3 + i] = rejected ? double.NaN : tip - location[1] * axis;
            }
            result[6] = factor;
            result[7] = error;
            lock (SolverLock) { lastMagnet = magnet; }
            return rejected ? 0 : 1;
        }

        /// <summary>
        /// K·(raw − b) per sensor, with b = inside[12s..12s+2] and K = inside[12s+3..12s+11] row-major.
        /// </summary>
        private static double[] Calibrate(double[] inside, double[] raw)
        {
            double[] calibrated = new double[48];
            for (int s = 0; s < 16; s++)
            {
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        calibrated[3 * s + row] += inside[12 * s + 3 + 3 * row + col] * (raw[3 * s + col] - inside[12 * s + col]);
                    }
                }
            }
            return calibrated;
        }

        //返回地磁数据
        /// <summary>
        /// Keeps the last NKIxlaRio.MaxCalibrationCount raw readings taken with no needle near; their
        /// mean, calibrated, is the earth field that CppNeedleLocation subtracts. Returns 1.
        /// </summary>
        public static int SensorCalibration(double[] GeomagneticFieldSize)
        {
            lock (SolverLock)
            {
                earthSamples.Add((double[])GeomagneticFieldSize.Clone());
                while (earthSamples.Count > NKIxlaRio.MaxCalibrationCount) { earthSamples.RemoveAt(0); }
            }
            return 1;
        }

        /// <summary>
        /// Sizes checked by SetCalibrationParams: 192 inside values, 144 positions (48 × 3) and 48
        /// directions. Keeps copies; returns 1.
        /// </summary>
        private static int SetSensorParam_CPP(double[] InsideParas, double[] Positions, double[] Directions)
        {
            lock (SolverLock)
            {
                solverInside = (double[])InsideParas.Clone();
                solverPositions = (double[])Positions.Clone();
                solverDirections = (double[])Directions.Clone();
            }
            return 1;
        }

        /// <summary>
        /// The last four arguments are always passed as -1 by SetLocationParam. Of these values the
        /// solver uses NeedleLength, Se and maxError (see CppNeedleLocation); returns 1.
        /// </summary>
        private static int SetLocationParam_CPP(double L_S_E, double NeedleLength, double Se, double Sl, double lm, double lm2, double hd, double dh, double sd, double tipl, double st, double maxError, double minBp, double minLength, double maxLength, double maxDistance)
        {
            lock (SolverLock)
            {
                solverLocation = new double[] { L_S_E, NeedleLength, Se, Sl, lm, lm2, hd, dh, sd, tipl, st, maxError, minBp, minLength, maxLength, maxDistance };
            }
            return 1;
        }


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
        /// -1 is the default passed to the solver when no value has been loaded (no limit).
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
            // Returns -1 without calling the solver on a size mismatch, so callers cannot tell
            // this apart from the solver's own -1 result.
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
            // Only 48-value readings reach the earth-field calibration; anything else returns -1.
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
            // These four limits are not exposed to callers and are fixed at -1.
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
            // The flag is set before the size check, so it turns true even when the solver call is
            // skipped.
            ParamSetted = true;
            // A size mismatch returns silently without passing the parameters to the solver.
            if (InsideParas.Length != 192 || Positions.Length != 144 || Directions.Length != 48)
            {
                return;
            }
            int res = SetSensorParam_CPP(InsideParas, Positions, Directions);
        }

    }
}
