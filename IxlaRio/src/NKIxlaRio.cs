/*
 * Runs the needle-tracking state machine around CalculateNeedleDLL. Parse routes each reading by
 * CurrentNeedleState to inside-calibration buffering, outside-calibration collection, earth-field
 * sampling or, in Ready, needle location. The static arrays InsideParas, Positions and Rotations
 * come from text folders under the application folder through ReadDataFromFile. They must all be
 * non-null before earth sampling or locating, and those steps throw otherwise. Earth sampling
 * keeps the newest MaxCalibrationCount readings and passes each one to
 * CalculateNeedleDLL.SensorCalibrationData; a full list lets the state move to Ready.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using USModels;
using System.IO;
using System.Linq;

namespace IxlaRio
{
    //针管准备的状态
    public enum Geomagnetic
    {
        /// <summary>
        /// Parse acts only on CalibrateInside, CalibrateOutside, UpdateGeomagneticFieldSize and
        /// Ready; in Unknown and WAIT_CONFIRM a reading only updates
        /// CalculateNeedleDLL.CurrentSensorParams.
        /// </summary>
        Unknown = 0,//未知状态
        UpdateGeomagneticFieldSize = 1,//校准地磁
        CalibrateInside = 2,//校准内部系数
        CalibrateOutside = 3, //校准外部系数
        Ready = 4, //准备完成
        WAIT_CONFIRM = 5,
    }

    public class NKIxlaRio : INotifyPropertyChanged
    {
        /// <summary>
        /// Built when the type initializes, so GetInstance hands back this one object.
        /// </summary>
        private static NKIxlaRio Instance = new NKIxlaRio();
        private static object InitLock = new object();


        /// <summary>
        /// Raised only from the CurrentNeedleState setter, on every assignment, even when the value
        /// does not change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private List<double> LastSensorRawArr = new List<double>();

        //校准地磁时，需要移动外部大片到不同的位置
        /// <summary>
        /// 最大校准数
        /// </summary>
        public static int MaxCalibrationCount { get; } = 15;

        /// <summary>
        /// Holds the earth-field readings from UpdateGeomagneticFieldSize as the caller's own
        /// lists, trimmed to the newest MaxCalibrationCount; its count alone decides
        /// IsGeomagneticFiledSetted and EnableReady.
        /// </summary>
        public static List<List<double>> CalibrationSensorValuesList { get; set; } = new List<List<double>>();


        /// <summary>
        /// 校准内部参数
        /// </summary>
        private static double[] _insideParas = null;

        /// <summary>
        /// Starts as Unknown (0), the enum default, until an Enable method or a full earth list
        /// changes it.
        /// </summary>
        private Geomagnetic _currentState;

        /// <summary>
        /// 外部参数
        /// </summary>
        public static double[] Positions { get; set; } = null;

        /// <summary>
        /// 外部参数
        /// </summary>
        public static double[] Rotations { get; set; } = null;


        /// <summary>
        /// 当前针管状态
        /// </summary>
        public Geomagnetic CurrentNeedleState
        {
            get { return _currentState; }
            private set
            {
                _currentState = value;
                OnPropertyChanged("CurrentNeedleState");
            }
        }


        //只有当三个参数均可用返回有效值时，本函数才返回；
        //功能：重载指定设备的内部、外部校准参数及位置、方向信息
        public static void ReloadLocalParams(string deviceSSID)
        {
            // InsideParam is read from the deviceSSID subfolder when one is given, while Position
            // and Rotate always come from the application folder itself.
            ReloadInsideCalibrationDataFromLocal(deviceSSID);
            // ReadDataFromFile gives null only for a missing folder, so each throw means a folder
            // is missing; an empty folder passes with an empty array. Arrays loaded before a throw
            // stay assigned, and the array that failed becomes null.
            if (InsideParas == null) { throw new ArgumentNullException("InsideParas == null"); }

            Positions = ReadDataFromFile(Path.Combine(basedirectory, "Position"));
            if (Positions == null) { throw new ArgumentNullException("Positions == null"); }

            Rotations = ReadDataFromFile(Path.Combine(basedirectory, "Rotate"));
            if (Rotations == null) { throw new ArgumentNullException("Directions == null"); }


        }
        //只有当两个参数均可用返回有效值时，本函数才返回；
        //功能：重载指定设备的位置、方向信息
        public static void ReloadLocalPositionsAndRotateParams(string deviceSSID)
        {
            // Makes the same checks as ReloadLocalParams without touching InsideParas; deviceSSID
            // is not used here.
            Positions = ReadDataFromFile(Path.Combine(basedirectory, "Position"));
            if (Positions == null) { throw new ArgumentNullException("Positions == null"); }

            Rotations = ReadDataFromFile(Path.Combine(basedirectory, "Rotate"));
            if (Rotations == null) { throw new ArgumentNullException("Directions == null"); }
        }

        //只有返回有效值时，本函数才返回；
        //功能：只重载指定设备的内部校准参数
        public static void ReloadInsideCalibrationDataFromLocal(string deviceSSID = "")
        {
            string path = Path.Combine(basedirectory, "InsideParam");

            // A blank or whitespace deviceSSID reads <app>/InsideParam, otherwise
            // <app>/<deviceSSID>/InsideParam; a missing folder sets InsideParas to null, dropping
            // any earlier values.
            if (string.IsNullOrWhiteSpace(deviceSSID))
            { InsideParas = ReadDataFromFile(Path.Combine(basedirectory, "InsideParam")); }
            else
            { InsideParas = ReadDataFromFile(Path.Combine(basedirectory, deviceSSID, "InsideParam")); }

        }



        private NKIxlaRio()
        {
        }
        public static NKIxlaRio GetInstance()
        {
            if (Instance == null)
            {
                lock (InitLock)
                {
                    if (Instance == null)
                    {
                        Instance = new NKIxlaRio();
                    }
                }
            }
            return Instance;
        }

        /// <summary>
        /// CalculateNeedleDLL.SetCalibrationParams passes these to the solver only when there are
        /// exactly 192 values (16 sensors × 12: offset b, then 3×3 K, as CalInsideParam writes
        /// them); any other length is silently not applied.
        /// </summary>
        public static double[] InsideParas
        {
            get
            {
                return _insideParas;
            }
            set
            {
                _insideParas = value;
            }
        }

        /// <summary>
        /// PreferenceJsonFile is used as a folder path; the numbers of every chosen file, split on
        /// commas and lines, are joined into one flat array in file order.
        /// </summary>
        public static double[] ReadDataFromFile(string PreferenceJsonFile)
        {
            if (!Directory.Exists(PreferenceJsonFile))
            {
                return null;
            }
            List<double> data = new List<double>();

            DirectoryInfo directory = new DirectoryInfo(PreferenceJsonFile);
            // Sorted by name, so 1..9.txt and then 10..16.txt come in order on every file system.
            FileInfo[] fileInfoArr = directory.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal).ToArray();
            // Only files whose names have the shortest or the longest length are read.
            int minNameLength = 1000;
            int maxNameLength = 0;
            // Position1.txt..Position16.txt have name lengths 13 and 14, so all 16 are read, 9
            // values each and 144 in all, with 1..9 before 10..16.
            foreach (FileInfo fileInfo in fileInfoArr)
            {
                if (fileInfo.Name.Length < minNameLength)
                {
                    minNameLength = fileInfo.Name.Length;
                }
                if (fileInfo.Name.Length > maxNameLength)
                {
                    maxNameLength = fileInfo.Name.Length;
                }
            }
            List<FileInfo> minList = new List<FileInfo>();
            List<FileInfo> maxList = new List<FileInfo>();
            foreach (FileInfo fileInfo in fileInfoArr)
            {
                if (fileInfo.Name.Length == minNameLength)
                {
                    minList.Add(fileInfo);
                }
                if (fileInfo.Name.Length == maxNameLength)
                {
                    maxList.Add(fileInfo);
                }
            }
            // Shortest-name files come first and longest-name files after them; when all names
            // have the same length both lists hold the same files, which are read once.
            if (maxNameLength != minNameLength)
            {
                minList.AddRange(maxList);
            }

            foreach (FileInfo fileInfo in minList)
            {

                StringBuilder sb = new StringBuilder();
                // FileShare.ReadWrite lets the read go ahead while another process has the file
                // open for writing.
                using (FileStream fileStream = new FileStream(fileInfo.FullName, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        string content;
                        while ((content = reader.ReadLine()) != null)
                        {
                            // A comma after each line joins the rows, so lines "1,2,3" and "4,5,6"
                            // become "1,2,3,4,5,6,"; the empty piece left by the trailing comma or
                            // by a blank line is skipped below.
                            sb.Append(content);
                            sb.Append(",");
                        }
                    }
                }
                string[] strArr = sb.ToString().Split(',', '\n');
                foreach (string current in strArr)
                {
                    if (!string.IsNullOrWhiteSpace(current))
                    {
                        // Parses dot decimals whatever the machine's culture, and throws on
                        // non-numeric text, which aborts the whole load.
                        data.Add(double.Parse(current, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }

            // A folder with no files, or files that hold no numbers, gives an empty array rather
            // than null.
            return data.ToArray();
        }

        /// <summary>
        /// 应用程序所在文件夹的目录名
        /// </summary>
        public static string basedirectory
        {
            get
            {
                return AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            }
        }

        /// <summary>
        /// 最近的Sensor值，包括原生值和Xyz值
        /// </summary>
        public static List<double> RecentSensorRawDatas { get; set; }


        /// <summary>
        /// 算出针管坐标，为 CalNeedle 方法的底层方法
        /// </summary>
        /// <param name="sensorRawArr"></param>
        /// <returns></returns>
        public static double[] CalNeedle(List<double> sensorRawArr)
        {
            List<double> DoubleArr = sensorRawArr;
            // A null list returns null without touching the solver; missing calibration arrays
            // throw below.
            if (DoubleArr == null) { return null; }
            double[] BList = DoubleArr.ToArray();//未校准的Sensor值


            if (InsideParas == null) { throw new ArgumentNullException("InsideParas == null"); }
            if (Positions == null) { throw new ArgumentNullException("Positions == null"); }
            if (Rotations == null) { throw new ArgumentNullException("Directions == null"); }


            // Pushed on every call, so reloaded files and edited static needle parameters take
            // effect on the next reading; the solver keeps its own copies.
            CalculateNeedleDLL.SetCalibrationParams(InsideParas, Positions, Rotations);

            double[] result = new double[8];
            double[] sensorRes = new double[48];//校准过的数值

            CalculateNeedleDLL.SetLocationParam(CalculateNeedleDLL.L_S_E, CalculateNeedleDLL.NeedleLength, CalculateNeedleDLL.Se, CalculateNeedleDLL.Sl, CalculateNeedleDLL.Lm, CalculateNeedleDLL.Lm2, CalculateNeedleDLL.Hd, CalculateNeedleDLL.Dh, CalculateNeedleDLL.Sd, CalculateNeedleDLL.NeedleLengthen, CalculateNeedleDLL.ST, CalculateNeedleDLL.MaxError);
            // Its return code is not checked. On -1 (a reading that is not 48 values, or no
            // accepted calibration) result and sensorRes stay all zeros, and on 0 (error above
            // MaxError) tip and tail are NaN.
            CalculateNeedleDLL.GetNeedleLocation(ref BList, ref result, ref sensorRes);

            // The same arrays are stored and returned, so a caller that changes result also
            // changes CalculateNeedleDLL.NeedleLocation.
            CalculateNeedleDLL.CurrentCalibratedSensorParams = sensorRes;
            CalculateNeedleDLL.NeedleLocation = result;
            return result;
        }


        /// <summary>
        /// 处理DLL传回来的数据
        /// </summary>
        /// <param name="DoubleArr"></param>
        public void Parse(List<double> DoubleArr)
        {
            if (DoubleArr == null) { return; }
            // A copy of every reading is taken, in any state, before dispatch.
            CalculateNeedleDLL.CurrentSensorParams = DoubleArr.ToArray();

            if (CurrentNeedleState == Geomagnetic.CalibrateInside)
            {
                //校准内部参数
                CalibrationInsideParam(DoubleArr);
            }
            else if (CurrentNeedleState == Geomagnetic.CalibrateOutside)
            {
                //校准针管的外部参数，以xyz=（200,200,200）为零
                CalibrationOutParam(DoubleArr);
            }
            else if (CurrentNeedleState == Geomagnetic.UpdateGeomagneticFieldSize)
            {
                SetGeomagneticFieldSize(DoubleArr);
            }
            else if (CurrentNeedleState == Geomagnetic.Ready)
            {
                // The caller's list itself is kept, not a copy.
                RecentSensorRawDatas = DoubleArr;
                CalNeedle(DoubleArr);
            }
        }


        public double[] ParseNeedlePositionFromSensor(List<double> DoubleArr)
        {
            double[] result = null; ;
            // Unlike Parse, this neither records CurrentSensorParams nor feeds any calibration,
            // and outside Ready it returns null.
            if (CurrentNeedleState == Geomagnetic.Ready)
            {
                RecentSensorRawDatas = DoubleArr;
                result = CalNeedle(DoubleArr);
            }
            return result;
        }

        /// <summary>
        /// 展示本地是否有内外部参数配置数据
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="failMessage">inside,outside</param>
        public static (bool flag, string failMessage) IsInOutSideParasSetted()
        {
            // Reports the first missing array, checked in the order inside, positions, rotations.
            if (InsideParas != null && Positions != null && Rotations != null)
            {
                return (true, "");
            }
            else
            {
                if (InsideParas == null)
                {
                    return (false, "inside");
                }
                else if (Positions == null)
                {
                    return (false, "positions");
                }
                else if (Rotations == null)
                {
                    return (false, "rotations");
                }
                else
                {
                    return (false, "");
                }
            }
        }

        /// <summary>
        /// 地磁是否已矫正
        /// </summary>
        public static bool IsGeomagneticFiledSetted()
        {
            // True once MaxCalibrationCount (15) earth readings are held;
            // EnableGeomagneticFieldCalibration empties the list, and ResetParams does not.
            if (CalibrationSensorValuesList != null && CalibrationSensorValuesList.Count >= MaxCalibrationCount) { return true; }
            return false;
        }


        /// <summary>
        /// 启动电磁校准
        /// </summary>
        public void EnableGeomagneticFieldCalibration()
        {
            CurrentNeedleState = Geomagnetic.UpdateGeomagneticFieldSize;
            // Only this list is emptied; CalculateNeedleDLL keeps its own earth samples, so old
            // readings stay in the solver's earth mean until 15 new ones push them out.
            CalibrationSensorValuesList.Clear();
        }

        /// <summary>
        /// 启动内部参数校准
        /// </summary>
        public void EnableInsideParamsCalibration()
        {
            CurrentNeedleState = Geomagnetic.CalibrateInside;
        }

        /// <summary>
        /// 启动动外部参数校准
        /// </summary>
        public void EnableOutsideParamsCalibration()
        {
            // Readings then go to CalOutsideParameterDLL.PopinParam at CurrentIndex, which drops
            // them while CurrentIndex is -1, its starting value.
            CurrentNeedleState = Geomagnetic.CalibrateOutside;
        }

        /// <summary>
        /// Ready needs 15 earth readings; otherwise the state drops to Unknown, which also ends any
        /// calibration mode in progress.
        /// </summary>
        public bool EnableReady()
        {
            if (CalibrationSensorValuesList.Count >= MaxCalibrationCount)
            {
                CurrentNeedleState = Geomagnetic.Ready;
                return true;
            }
            else
            {
                CurrentNeedleState = Geomagnetic.Unknown;
                return false;
            }
        }

        /// <summary>
        /// Hands content and the path &lt;app&gt;/SensorRawData/filename to
        /// USModels.USLog.AppendData, creating the folder first.
        /// </summary>
        private static void SaveRawData(string filename, string content)
        {
            string basedirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            string SubDirectory = Path.Combine(basedirectory, "SensorRawData");
            if (!Directory.Exists(SubDirectory))
            {
                Directory.CreateDirectory(SubDirectory);
            }
            string PreferenceJsonFile = Path.Combine(SubDirectory, filename);

            USModels.USLog.AppendData(content, PreferenceJsonFile);
        }


        /// <summary>
        /// 校准针管的内部参数
        /// </summary>
        /// <param name="DoubleArr"></param>
        private static void CalibrationInsideParam(List<double> DoubleArr)
        {
            // The reading is copied, so later changes to the caller's list do not reach the
            // buffer; only the newest 2000 are kept, and the 2001st add drops the oldest.
            List<double> insideParams = new List<double>();
            foreach (double current in DoubleArr)
            {
                insideParams.Add(current);
            }
            CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Add(insideParams);
            if (CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Count > 2000)
            {
                CalculateNeedleDLL.SensorParamsForInsideCalibrationList.RemoveAt(0);
            }
        }

        /// <summary>
        /// 校准针管的外部参数，以xyz=（200,200,200）为零
        /// </summary>
        /// <param name="DoubleArr"></param>
        private static void CalibrationOutParam(List<double> DoubleArr)
        {
            // PopinParam's completion flag is discarded; an index of -1 stores nothing, and an
            // index of SensorCount (37) or more throws when the buffer is indexed.
            CalOutsideParameterDLL.PopinParam(CalOutsideParameterDLL.CurrentIndex, DoubleArr.ToArray());
        }

        /// <summary>
        /// 矫正地磁，通过 List CalibrationSensorValuesList，数量不能小于 MaxCalibrationCount
        /// </summary>
        /// <param name="sensorValueArr"></param>
        private void SetGeomagneticFieldSize(List<double> sensorValueArr)
        {
            List<double> DoubleArr = sensorValueArr;
            if (DoubleArr == null) { return; }
            // Checked before the add: a 16th reading that arrives with 15 held switches the state
            // to Ready and is still added, with the oldest dropped. The switch happens even if a
            // missing array throws next.
            if (CalibrationSensorValuesList.Count >= MaxCalibrationCount)
            {
                CurrentNeedleState = Geomagnetic.Ready;
            }

            if (InsideParas == null) { throw new ArgumentNullException("InsideParas == null"); }
            if (Positions == null) { throw new ArgumentNullException("Positions == null"); }
            if (Rotations == null) { throw new ArgumentNullException("Positions == null"); }



            CalculateNeedleDLL.SetCalibrationParams(InsideParas, Positions, Rotations);
            CalibrationSensorValuesList.Add(DoubleArr);
            // One add per call means at most one removal here; the loop caps the list at
            // MaxCalibrationCount.
            for (int i = 0; i < 100; i++)
            {
                if (CalibrationSensorValuesList.Count > MaxCalibrationCount)
                {
                    CalibrationSensorValuesList.RemoveAt(0);
                }
            }

            double[] temp = DoubleArr.ToArray();
            // Only 48-value readings reach the solver's earth samples, so a reading of another
            // length counts toward the 15 here without changing the earth mean.
            CalculateNeedleDLL.SensorCalibrationData(ref temp);
        }

        public void ResetParams()
        {
            // Clears only this class's arrays and state; CalibrationSensorValuesList and the
            // solver's own copies stay, but CalNeedle and earth sampling throw until the arrays
            // are reloaded.
            InsideParas = null;
            Positions = null;
            Rotations = null;
            CurrentNeedleState = Geomagnetic.Unknown;
        }
    }
}
