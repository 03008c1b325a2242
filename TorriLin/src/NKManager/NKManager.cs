/*
 * Links a probe monitor (NKMonitor) to the app's IUSManager observers. The monitor calls the
 * onMonitor* callbacks; each one updates the current EVRELIOProbe, converts data or passes the
 * event on to every registered observer. Captured frames become EVRELIO image objects whose type
 * depends on which raw blocks the frame carries; they are filled from the driver data, checked for
 * size and then broadcast. Driver controls give an examination mark and a linear/convex flag, and
 * that mark keys the per-probe defaults in EVRELIOParamsSaveWrapper. Control changes are saved as
 * defaults for the mark, and connect or refresh pushes the saved defaults back through
 * IOperateProbe.
 */
using NewKit.Interfaces;
using NewKit.NewKit;
using IxlaRio;
using TorriLin.OldUSKit;
using TorriLin.EVRELIOImages;
using TorriLin.EVRELIOInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace TorriLin.NKManager
{
    /// <summary>
    /// Implements INKMonitorObserver, so NKMonitor calls back into it once the constructor has
    /// registered it. It keeps the current probe, the examination mark and the observer list
    /// between those callbacks.
    /// </summary>
    public class NKManager : INKMonitorObserver, IMonitor
    {
        /// <summary>
        /// Shared instance, created on first use by GetInstance and kept for the life of the
        /// process.
        /// </summary>
        protected static NKManager instance = null;
        /// <summary>
        /// Lock object that GetInstance holds while it creates the instance.
        /// </summary>
        protected static object _lock = new object();
        /// <summary>
        /// Backing field for ExaminationMark, null until a mark is assigned.
        /// </summary>
        string _transducerMark = null;

        protected static NativeWifi.WlanClient client = null;

        /////////////////Singleton ////////////

        public TorriLin.OldUSKit.EVRELIOManager USManager { get { return TorriLin.OldUSKit.EVRELIOManager.GetInstance(null); } }
        /// <summary>
        /// Each of these accessors calls the other component's own GetInstance or SharedInstance on
        /// every access, so they always reach that component's shared object.
        /// </summary>
        public NKIxlaRio NKIxlaRio { get { return IxlaRio.NKIxlaRio.GetInstance(); } }
        public NKMonitor NKMonitor { get { return NKMonitor.SharedInstance(); } }

        protected TorriLin.AbstractOperation.IOperateProbe OperateProbe { get { return NKOperateProbe.GetInstance(); } }

        string[] NonColorProbes = new string[] { "AS200" };

        /// <summary>
        /// Examination mark for the connected probe. It keys every default read or written through
        /// USParamsSaveWrapper. GetValueByKey, LoadDefaultParams and RefreshProbe all overwrite it.
        /// </summary>
        public string ExaminationMark
        {
            get { return _transducerMark; }
            set { _transducerMark = value; }
        }
        /// <summary>
        /// Each access calls GetInstance with whatever ExaminationMark holds at that moment, plus
        /// the delegate stored by SetsaveDriverParameters. This is why GetValueByKey and
        /// LoadDefaultParams assign ExaminationMark before they touch any default.
        /// </summary>
        public TorriLin.OldUSKit.EVRELIOParamsSaveWrapper USParamsSaveWrapper { get { return TorriLin.OldUSKit.EVRELIOParamsSaveWrapper.GetInstance(ExaminationMark, saveDriverParmetersDelegate); } }

        /// <summary>
        /// Double-checked locking. The outer null test avoids taking the lock once the instance
        /// exists. The inner test stops a second thread that waited on the lock from building a
        /// second instance.
        /// </summary>
        public static NKManager GetInstance(object disp = null)
        {

            if (NKManager.instance == null)
            {
                lock (NKManager._lock)
                {
                    if (NKManager.instance == null)
                    {
                        NKManager.instance = new NKManager();
                    }
                }
            }

            return NKManager.instance;
        }

        /// <summary>
        /// Registers this object with the shared NKMonitor first, so monitor callbacks reach it,
        /// and then creates the empty observer list.
        /// </summary>
        internal NKManager()
        {
            NKMonitor.delegateRegister(this);
            this.theObservers = new List<IUSManager>();
        }

        /// <summary>
        /// Probe built by onMonitorProbeConnected and changed by RefreshProbe and
        /// onMonitorMiscNotice. It is null until a probe connects and is cleared again on
        /// disconnect.
        /// </summary>
        protected EVRELIOProbe _currentProbe;
        protected EVRELIOProbe currentProbe
        {
            get { return _currentProbe; }
            set { _currentProbe = value; }
        }

        /// <summary>
        /// Observers receive every event in the order they were added.
        /// </summary>
        protected List<IUSManager> theObservers;

        /// <summary>
        /// Ignores null and an observer already in the list, so nobody is notified twice for one
        /// event.
        /// </summary>
        public void RegisteObserver(IUSManager observer)
        {
            if (observer == null || theObservers.Contains(observer))
            {
                return;
            }

            theObservers.Add(observer);
        }

        /// <summary>
        /// Removing an observer that is not registered has no effect.
        /// </summary>
        public void DeregisteObserver(IUSManager observer)
        {
            if (observer != null)
                theObservers.Remove(observer);
        }

        private USModels.EVRELIOSaveDriverParmetersDelegate saveDriverParmetersDelegate
        {
            get;
            set;
        }
        /// <summary>
        /// Stores the delegate that USParamsSaveWrapper passes to
        /// EVRELIOParamsSaveWrapper.GetInstance on each later access.
        /// </summary>
        public void SetsaveDriverParameters(USModels.EVRELIOSaveDriverParmetersDelegate mydelegate)
        {
            saveDriverParmetersDelegate = mydelegate;
        }

        protected bool keepScanning = false;
        public bool IsScanning() { return this.keepScanning; }


        /// <summary>
        /// Passes the SSID and the USB flag straight to the monitor. The guard only stops the call
        /// if the accessor returns null.
        /// </summary>
        public void StartMonitoring(string ssid, bool isUSB)
        {
            if (NKMonitor != null)
            {
                NKMonitor.startMonitoring(ssid, isUSB);
            }
        }

        public void StopMonitoring()
        {
            if (NKMonitor != null)
            {
                NKMonitor.stopMonitoring();
            }
        }

        /// <summary>
        /// Passes the discovered stub's string to each observer. An exception from any observer
        /// ends the loop for the remaining observers and is not rethrown.
        /// </summary>
        public void onMonitorProbeDiscovered(NKConnStub stub)
        {
            try
            {
                foreach (IUSManager observer in theObservers)
                {
                    observer.NoticeProbeFound(stub.stubString());
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// On connect, the saved defaults for the mark reported by OperateProbe are pushed to the
        /// probe first. On disconnect the current probe is cleared. In either case, if the driver's
        /// probe is an NKProbeInner, a new EVRELIOProbe is then built from it. Observers then
        /// receive the connection state and the resulting probe, which may be null.
        /// </summary>
        public void onMonitorProbeConnected(bool isConn, NKDriver driver)
        {
            if (isConn)
            {
                LoadDefaultParams(driver);
            }
            else
            {
                currentProbe = null;
            }

            NKProbeInner nkProbeInner = driver.probe as NKProbeInner;
            if (nkProbeInner != null)
            {
                // The probe starts with the old ExaminationMark. SetExaminationMark then replaces
                // the probe's own mark, but not this object's ExaminationMark.
                currentProbe = new EVRELIOProbe(nkProbeInner.theWiFiSSID.ToString(), ExaminationMark);
                currentProbe.MakeProbeSN(nkProbeInner.theSN);

                // All three capability flags are set to true for every NKProbeInner, whatever its
                // type.
                currentProbe.IsEnhanceProbe = true;
                currentProbe.IsColorProbe = true;
                currentProbe.Is5GProbe = true;
                currentProbe.ProbeType = nkProbeInner.theType;
                SetExaminationMark(nkProbeInner, currentProbe);
            }

            foreach (IUSManager observer in theObservers)
            {
                observer.OnProbeConnection(isConn, currentProbe);
            }
        }

        /// <summary>
        /// Builds a mark from the active transducer's key. A key with exactly three dot-separated
        /// parts gives part 1 followed by the text after the last underscore in part 2. For
        /// example, "a.L12-3.x_CW" gives "L12-3CW". When part 1 is "SS-6C" and that suffix is "C",
        /// the suffix is dropped and only "SS-6C" remains. Any other key is used whole. A null
        /// control gives an empty string.
        /// </summary>
        private string GetExamMarkByTransducer(NKTransducerControl transducerControl)
        {
            string examMark = "";
            if (transducerControl == null)
            {
                return examMark;
            }
            int index = transducerControl.transducerIndex();
            string key = transducerControl.transducerKeyWithTransducerIndex(index);
            //L12-3 + C.CW
            string[] compents = key.Split('.');
            if (compents.Length == 3)
            {
                string name = compents[1];
                string line = compents[2].Split('_').Last();
                if (name == "SS-6C" && line == "C")
                {
                    line = "";
                }
                examMark = compents[1] + line;
            }
            else
            {
                examMark = key.ToString();
            }
            return examMark;
        }

        /// <summary>
        /// Chooses the probe's mark from the controls of the currently connected driver, in this
        /// order. An image unit checker gives the key of its first near image unit tag and forces
        /// linear; First throws if that tag list is empty. A transducer control gives a key-based
        /// mark when more than one transducer exists (maximum index above 0), otherwise the probe
        /// type, and the linear flag comes from the scan angle. With neither control, only the mark
        /// is set, to the probe type. Nothing changes unless the probe is an NKProbeInner.
        /// </summary>
        private void SetExaminationMark(NKProbe nkProbe, EVRELIOProbe evrelioProbe)
        {
            NKProbeInner nkProbeInner = nkProbe as NKProbeInner;
            if (nkProbeInner != null)
            {
                NKImageUnitCheckerControl checkerControl = CurrentNKDriver.controlForKey("IMAGEUNITCHECKER") as NKImageUnitCheckerControl;
                if (checkerControl != null)
                {
                    List<int> lstImageUnitTag = checkerControl.nearImageUnitList();
                    string imageUnit = checkerControl.imageUnitKeyWithTag(lstImageUnitTag.First());
                    evrelioProbe.ExaminationMark = imageUnit;
                    evrelioProbe.IsLinear = true;
                    return;
                }
                var vTransducerControl = CurrentNKDriver.controlForKey("TRANSDUCER") as NKTransducerControl;
                if (vTransducerControl != null)
                {
                    if (vTransducerControl.maximumTransducerIndex() > 0)
                    {
                        evrelioProbe.ExaminationMark = GetExamMarkByTransducer(vTransducerControl);
                    }
                    else
                    {
                        evrelioProbe.ExaminationMark = nkProbeInner.theType;
                    }
                    evrelioProbe.IsLinear = IsLinearProbe();
                    return;
                }
                evrelioProbe.ExaminationMark = nkProbeInner.theType;
            }
        }

        /// <summary>
        /// Forwards the live state to each observer. As with discovery, an exception stops the loop
        /// and is swallowed.
        /// </summary>
        public void onMonitorProbeLive(bool isLive)
        {
            try
            {
                foreach (IUSManager observer in theObservers)
                {
                    observer.OnUSLive(isLive);
                }
            }
            catch (Exception ex)
            {

            }
        }


        int bmlineindex = 0;
        /// <summary>
        /// The setter clamps the index to the range 0 to totalLines-1. totalLines is the BASE
        /// control's LinePerFrame, or 64 when that control is missing. For example, setting 70 with
        /// 64 lines stores 63, and setting -5 stores 0.
        /// </summary>
        public int BmLineIndex
        {
            get
            {
                return bmlineindex;
            }
            set
            {
                bmlineindex = value;
                int totalLines = 64;

                NKBaseControl baseControl = NKMonitor.CurrentConnectedDriver().controlForKey("BASE") as NKBaseControl;
                if (baseControl != null)
                {
                    totalLines = baseControl.LinePerFrame();
                }

                if (bmlineindex < 0)
                {
                    bmlineindex = 0;
                }
                else if (bmlineindex >= totalLines)
                {
                    bmlineindex = totalLines - 1;
                }
            }
        }

        /// <summary>
        /// The index comes from the TRANSDUCER control when the driver has one. Otherwise an
        /// NKDriverInnerNT2 driver's frame_param_dic "tag" entry is parsed as an integer, and the
        /// result is 0 when neither source exists. A tag that is not numeric makes int.Parse throw.
        /// </summary>
        private int GetTransducerIndex()
        {
            int index = 0;
            var nkDriver = NKMonitor.CurrentConnectedDriver();
            var nkTransControl = nkDriver.controlForKey("TRANSDUCER") as NKTransducerControl;
            if (nkTransControl != null)
            {
                index = nkTransControl.transducerIndex();
            }
            else
            {
                NKDriverInnerNT2 nkDriverInnerNT2 = nkDriver as NKDriverInnerNT2;
                if (nkDriverInnerNT2 != null && nkDriverInnerNT2.frame_param_dic.ContainsKey("tag"))
                {
                    index = int.Parse(nkDriverInnerNT2.frame_param_dic["tag"].ToString());
                }
            }
            return index;
        }

        /// <summary>
        /// Copies the B-mode block's geometry and acquisition values onto the image. It expects
        /// raws to hold an NKBData under "b_data"; a missing key or another type throws. RawData
        /// starts as the plain data and is replaced by enhData whenever enhData is present.
        /// </summary>
        private void AttachUSRawData(EVRELIORawImage enhance, NKRawImage rawImage)
        {
            NKBData bDataLike = (NKBData)rawImage.raws["b_data"];
            enhance.RawData = bDataLike.data;
            enhance.MapTable = bDataLike.grayMap;

            if (bDataLike.enhData != null)
            {
                enhance.RawData = bDataLike.enhData;
            }
            enhance.TimeCap = rawImage.time;
            enhance.Zoom = bDataLike.ZoomIndex;

            enhance.LineCount = bDataLike.linePerFrame;
            enhance.SampleCount = bDataLike.samplePerLine;

            enhance.DeadRegion = bDataLike.deadRadius;
            enhance.SectorAngle = bDataLike.scanAngle;

            enhance.InvolvedSample = bDataLike.involvedSample;

            enhance.SampleRate = bDataLike.sampleRate;

            enhance.NominalDepth = bDataLike.nominalDepth;
            enhance.Frequency = bDataLike.frequency;
            enhance.Gain = bDataLike.gain;

            enhance.PaEnable = bDataLike.PaEnabled;

        }

        /// <summary>
        /// Fills the shared B-mode fields through AttachUSRawData, then adds the enhance-only
        /// values. Every richer image type goes through this method first.
        /// </summary>
        private void AttachUSEnhanceData(EVRELIOEnhanceImage enhance, NKRawImage rawImage)
        {
            NKBData bDataLike = (NKBData)rawImage.raws["b_data"];
            AttachUSRawData(enhance, rawImage);

            enhance.Harmonic = bDataLike.harmonic;
            enhance.FocusPos = bDataLike.focuses;
            enhance.EnhanceLevel = bDataLike.enhanceLevel;
            enhance.DynamicRange = bDataLike.dynamicRange;

        }

        /// <summary>
        /// Builds on the enhance data. When "miscs" holds a byte array under "needle_data", it
        /// reads its first 192 bytes as 48 little-endian signed 32-bit integers and divides each
        /// one by 4.0. For example, bytes 0x10,0,0,0 give 16/4 = 4.0. An array shorter than 192
        /// bytes throws IndexOutOfRangeException.
        /// </summary>
        private void AttachMagneticEnhanceData(EVRELIOMagneticImage MagneticImage, NKRawImage rawImage)
        {
            AttachUSEnhanceData(MagneticImage, rawImage);

            Dictionary<string, object> raws = rawImage.raws;

            if (raws.ContainsKey("miscs"))
            {
                Dictionary<string, object> miscInfo = raws["miscs"] as Dictionary<string, object>;
                if (miscInfo != null && miscInfo.ContainsKey("needle_data"))
                {
                    byte[] byteMSData = miscInfo["needle_data"] as byte[];
                    if (byteMSData != null)
                    {
                        List<double> dMagneticDataSencor = new List<double>();
                        for (int i = 0; i < 192; i += 4)
                        {
                            byte b4 = byteMSData[i + 3];
                            byte b3 = byteMSData[i + 2];
                            byte b2 = byteMSData[i + 1];
                            byte b1 = byteMSData[i];
                            double dData = ((b4 << 24) | (b3 << 16) | (b2 << 8) | b1) / 4.0;
                            dMagneticDataSencor.Add(dData);
                        }
                        MagneticImage.MagneticSensorData = dMagneticDataSencor;
                    }
                }
            }
            // Needle positions are parsed only when sensor data exists. The image gets its own
            // copy of the array returned by the parser, and stays without needle locations when
            // the parser returns null.
            if (MagneticImage.MagneticSensorData != null)
            {
                double[] dNeedlePositions = NKIxlaRio.ParseNeedlePositionFromSensor(MagneticImage.MagneticSensorData);
                if (dNeedlePositions != null)
                {
                    MagneticImage.NeedleLocationData = new double[dNeedlePositions.Length];
                    Array.Copy(dNeedlePositions, MagneticImage.NeedleLocationData, MagneticImage.NeedleLocationData.Length);
                }
            }
        }

        /// <summary>
        /// Color images need a "color_data" NKColorData block and at least one focus entry; only
        /// focuses[0] is kept. Both color arrays are copied into new arrays, so the image does not
        /// share them with the frame.
        /// </summary>
        private void AttachUSColorData(EVRELIOColorExImage enhance, NKRawImage rawImage)
        {
            NKColorData colorData = (NKColorData)rawImage.raws["color_data"];
            AttachUSEnhanceData(enhance, rawImage);

            enhance.RawColor = new EVRELIORawExColor();
            enhance.RawColor.SampleStart = colorData.sampleStart;
            enhance.RawColor.SampleEnd = colorData.sampleEnd;
            enhance.RawColor.SteerDegree = (int)colorData.steerDegree;
            enhance.RawColor.LineStart = colorData.lineStart;
            enhance.RawColor.LineEnd = colorData.lineEnd;
            enhance.RawColor.Gain = colorData.gain;
            enhance.RawColor.FocusPos = (int)colorData.focuses[0];

            enhance.RawColor.PRF = colorData.PRF;
            enhance.RawColor.F0 = colorData.f0;
            enhance.RawColor.WFIndex = colorData.WFIndex;

            enhance.RawColor.RawColorData = new byte[colorData.rawData.Length];
            Array.Copy(colorData.rawData, enhance.RawColor.RawColorData, enhance.RawColor.RawColorData.Length);

            enhance.RawColor.ProcedColorData = new sbyte[colorData.data.Length];
            // Each processed byte is cast to sbyte unchecked, so values above 127 wrap to
            // negative. For example, 200 becomes -56 and 128 becomes -128.
            for (int i = 0; i < enhance.RawColor.ProcedColorData.Length; i++)
            {
                enhance.RawColor.ProcedColorData[i] = (sbyte)colorData.data[i];
            }
        }

        /// <summary>
        /// Power images mirror the color path, but read the "power_data" block and keep the
        /// processed data as unsigned bytes.
        /// </summary>
        private void AttachUSPowerData(EVRELIOPowerExImage enhance, NKRawImage rawImage)
        {
            NKPowerData extraData = (NKPowerData)rawImage.raws["power_data"];
            AttachUSEnhanceData(enhance, rawImage);

            enhance.rawPower = new EVRELIORawExPower();
            enhance.rawPower.sampleStart = extraData.sampleStart;
            enhance.rawPower.sampleEnd = extraData.sampleEnd;
            enhance.rawPower.steerDegree = (int)extraData.steerDegree;
            enhance.rawPower.lineStart = extraData.lineStart;
            enhance.rawPower.lineEnd = extraData.lineEnd;
            enhance.rawPower.gain = extraData.gain;
            enhance.rawPower.focusPos = (int)extraData.focuses[0];

            enhance.rawPower.PRF = extraData.PRF;
            enhance.rawPower.f0 = extraData.f0;
            enhance.rawPower.WFIndex = extraData.WFIndex;

            enhance.rawPower.rawPowerData = new byte[extraData.rawData.Length];
            Array.Copy(extraData.rawData, enhance.rawPower.rawPowerData, enhance.rawPower.rawPowerData.Length);

            enhance.rawPower.procedPowerData = new byte[extraData.data.Length];
            Array.Copy(extraData.data, enhance.rawPower.procedPowerData, enhance.rawPower.procedPowerData.Length);
        }

        /// <summary>
        /// Pulsed-wave overload. The baseline and angle come from EVRELIOManager state rather than from
        /// the frame.
        /// </summary>
        private void AttachUSPowerData(SUSPWExImage pwexImage, NKRawImage rawImage)
        {
            // The block is read before AttachUSEnhanceData runs, so a missing "pw_data" entry
            // fails before any field of the image is filled.
            NKPWData extraData = (NKPWData)rawImage.raws["pw_data"];
            AttachUSEnhanceData(pwexImage, rawImage);
            pwexImage.BaseLineIndex = USManager.Baseline;
            pwexImage.VolumeIndex = extraData.VolumeIndex;
            pwexImage.rawPW = new EVRELIORawExPw();
            pwexImage.rawPW.pwData = new Byte[extraData.rawData.Length];
            Array.Copy(extraData.rawData, pwexImage.rawPW.pwData, extraData.rawData.Length);
            pwexImage.rawPW.steerDegree = (int)extraData.steerDegree;
            pwexImage.rawPW.linePos = extraData.line;
            pwexImage.rawPW.sampleStart = extraData.sampleStart;
            pwexImage.rawPW.sampleEnd = extraData.sampleEnd;
            // The sample volume is sampleEnd minus sampleStart. For example, 120 and 150 give 30.
            pwexImage.rawPW.sampleVolume = extraData.sampleEnd - extraData.sampleStart;
            // Math.Round uses banker's rounding, so 2.5 mm is stored as 2 and 3.5 mm as 4.
            pwexImage.rawPW.VolumeInMM = (int)Math.Round(extraData.volumeInMM);
            pwexImage.rawPW.angle = USManager.BdAngle;
            pwexImage.rawPW.gain = extraData.gain;
            pwexImage.rawPW.focusPos = (int)extraData.focuses.First();
            pwexImage.rawPW.PRF = extraData.PRF;

            pwexImage.rawPW.audioSampleRate = extraData.audioSampleRate;
            pwexImage.rawPW.pwAudioData = new Byte[extraData.audioData.Length];
            Array.Copy(extraData.audioData, pwexImage.rawPW.pwAudioData, pwexImage.rawPW.pwAudioData.Length);

            // The wave data is set using the PRF assigned just above, not the wave sample rate.
            // The line count is then half of wavePRF, so a wavePRF of 200 gives 100 lines.
            pwexImage.rawPW.SetPwWaveData(pwexImage.rawPW.PRF, extraData.waveData);
            pwexImage.rawPW.wavePRF = extraData.waveSampleRate;
            pwexImage.rawPW.pwLineCount = pwexImage.rawPW.wavePRF / 2;
            pwexImage.rawPW.pwLineLength = PWGenerator.LINE_LENGTH;
            pwexImage.rawPW.f0 = (float)extraData.f0;
        }

        /// <summary>
        /// Reads the monitor's connected driver on each access rather than caching it.
        /// SetExaminationMark and the other helpers therefore always see the driver that is live at
        /// the time of the call.
        /// </summary>
        public NKDriver CurrentNKDriver
        {
            get
            {
                return NKMonitor.CurrentConnectedDriver();
            }
        }

        /// <summary>
        /// Picks the image type from which raw blocks are present, in order color, power, PW,
        /// needle, then plain enhance. Frames without enhance imaging, or enhance frames with four
        /// or more blocks and no known extra, stay a bare EVRELIORawImage with no data and are later
        /// dropped by the RawData check. Any exception drops the frame silently.
        /// </summary>
        public void onMonitorImageCaptured(NKRawImage rawImage)
        {
            try
            {
                EVRELIORawImage evrelioRawImage = new EVRELIORawImage();

                Dictionary<string, object> rawDict = rawImage.raws;
                // A frame without an NKBData "b_data" block throws here and is dropped by the
                // catch.
                bool isEnhanceImaging = ((NKBData)rawDict["b_data"]).isEnhanceImaging;
                bool isColored = rawDict.ContainsKey("color_data");
                bool isPowered = rawDict.ContainsKey("power_data");
                bool isPWed = rawDict.ContainsKey("pw_data");
                bool isMiscing = false;

                // Needle data counts only when "miscs" is a dictionary holding a byte array under
                // "needle_data". This is the same test that AttachMagneticEnhanceData applies.
                if (rawDict.ContainsKey("miscs") && rawDict["miscs"] is Dictionary<string, object>)
                {
                    Dictionary<string, object> miscInfo = (Dictionary<string, object>)rawDict["miscs"];
                    if (miscInfo.ContainsKey("needle_data") && miscInfo["needle_data"] is byte[])
                    {
                        isMiscing = true;
                    }
                }

                // The order of the tests decides the image type. A frame carrying both color and
                // PW blocks becomes a color image, and the PW data is ignored.
                if (isEnhanceImaging && isColored)
                {
                    evrelioRawImage = new EVRELIOColorExImage();
                    AttachUSColorData((EVRELIOColorExImage)evrelioRawImage, rawImage);
                }
                else if (isEnhanceImaging && isPowered)
                {
                    evrelioRawImage = new EVRELIOPowerExImage();
                    AttachUSPowerData((EVRELIOPowerExImage)evrelioRawImage, rawImage);
                }
                else if (isEnhanceImaging && isPWed)
                {
                    evrelioRawImage = new SUSPWExImage();
                    AttachUSPowerData((SUSPWExImage)evrelioRawImage, rawImage);
                }
                else if (isEnhanceImaging && isMiscing != false)
                {
                    evrelioRawImage = new EVRELIOMagneticImage();
                    AttachMagneticEnhanceData((EVRELIOMagneticImage)evrelioRawImage, rawImage);
                }
                else if (isEnhanceImaging && (rawDict.Count == 3))
                {
                    evrelioRawImage = new EVRELIOEnhanceImage();
                    AttachUSEnhanceData((EVRELIOEnhanceImage)evrelioRawImage, rawImage);
                }
                else if (isEnhanceImaging && (rawDict.Count == 2))
                {
                    evrelioRawImage = new EVRELIOEnhanceImage();
                    AttachUSEnhanceData((EVRELIOEnhanceImage)evrelioRawImage, rawImage);
                }
                else if (isEnhanceImaging && (rawDict.Count == 1))
                {
                    evrelioRawImage = new EVRELIOEnhanceImage();
                    AttachUSEnhanceData((EVRELIOEnhanceImage)evrelioRawImage, rawImage);
                }

                // A blank connection stub drops the frame before any observer sees it.
                if (string.IsNullOrWhiteSpace(NKMonitor.currentConnStub().stubString())) return;

                // Relies on currentProbe having been built by onMonitorProbeConnected. While it is
                // null, the resulting exception is caught and the frame is dropped.
                evrelioRawImage.SSID = currentProbe.ProbeSSID;

                evrelioRawImage.TransducerIndex = GetTransducerIndex();

                // some special cases
                if (rawDict.ContainsKey("trans_tag"))
                    evrelioRawImage.TransducerIndex = int.Parse(rawDict["trans_tag"].ToString());

                evrelioRawImage.IsLinear = IsLinearProbe();

                var modeControl = CurrentNKDriver.controlForKey("MODE") as NKModeControl;
                if (modeControl != null)
                {
                    // The image is marked as a color probe only when the driver's MODE control
                    // offers "MODE_BC". Otherwise the flag keeps its default.
                    if (modeControl.availableModes().Contains("MODE_BC"))
                    {
                        evrelioRawImage.IsColorProbe = true;
                    }
                }

                if (string.IsNullOrWhiteSpace(evrelioRawImage.SSID))
                    return;

                // Frames without pixel data are dropped here, which includes a bare
                // EVRELIORawImage that no branch above filled.
                if (evrelioRawImage == null || evrelioRawImage.RawData == null || evrelioRawImage.LineCount < 0 || evrelioRawImage.SampleCount < 0)
                {
                    return;
                }

                // The pixel count must equal lines times samples. For example, 128 lines of 512
                // samples need exactly 65536 entries, and any other length drops the frame.
                if (evrelioRawImage.RawData.Length != evrelioRawImage.LineCount * evrelioRawImage.SampleCount)
                {
                    return;
                }

                // Each frame gets its own EVRELIOProbe built from the SSID and the current
                // ExaminationMark, carrying the frame's linear flag.
                evrelioRawImage.ProbeCap = new EVRELIOProbe(evrelioRawImage.SSID, ExaminationMark);
                evrelioRawImage.ProbeCap.IsLinear = evrelioRawImage.IsLinear;

                foreach (var observer in theObservers)
                {
                    observer.OnUSImage(evrelioRawImage);

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Treats the scan angle as radians and calls the probe linear when the angle is at most 5
        /// degrees, about 0.0873 rad. For example, 0 gives linear and 1.05 gives convex. Without a
        /// BASE control the fallback of 30 exceeds the limit, so the result is false.
        /// </summary>
        public bool IsLinearProbe()
        {
            var IsLinear = new Nullable<bool>();

            double scanAngle = 30;

            var baseControl = CurrentNKDriver.controlForKey("BASE") as NKBaseControl;
            if (baseControl != null)
            {
                var deadRegion = baseControl.DeadRadius();
                var sectorAngle = scanAngle = baseControl.ScanAngle();
                var lines = baseControl.LinePerFrame();
                var samples = baseControl.SamplePerLine();
            }

            if (scanAngle > 5 * (Math.PI) / 180)
            {
                IsLinear = false;
            }
            else
            {
                IsLinear = true;
            }

            return IsLinear.Value;
        }

        /// <summary>
        /// Runs only when the monitor reports a driver other than NKDriver.Null. With a transducer
        /// control and a built probe, it updates the probe type and mark, copies the mark into
        /// ExaminationMark and fetches that mark's default examination. It then tells observers the
        /// active transducer index. The saved defaults are loaded whenever a driver is present,
        /// even without a transducer control.
        /// </summary>
        private void RefreshProbe()
        {
            var nkDriver = NKMonitor.CurrentConnectedDriver();
            if (nkDriver != NKDriver.Null)
            {
                var vTransducerControl = nkDriver.controlForKey("TRANSDUCER") as NKTransducerControl;
                // Skipped when no probe object has been built.
                if (vTransducerControl != null && currentProbe != null)
                {
                    var transducer = vTransducerControl.transducerKeyWithTransducerIndex(vTransducerControl.transducerIndex());
                    currentProbe.ProbeType = nkDriver.probe.probeType();
                    SetExaminationMark(nkDriver.probe, currentProbe);
                    ExaminationMark = currentProbe.ExaminationMark;
                    // ExaminationMark is taken from the probe mark after SetExaminationMark
                    // recomputes it, so the defaults looked up here use the new mark.
                    currentProbe.defaultExamination = USParamsSaveWrapper.defaultExamination;
                    foreach (var observer in theObservers)
                    {
                        observer.OnRefreshProbe(vTransducerControl.transducerIndex());
                    }
                }
                LoadDefaultParams(nkDriver);
            }
        }

        //here we check the array to see if it is needed to refresh control or not
        //we listen for two kinds of controls: "UpdateFlexible" and "ProbeStateUpdate"     
        //"UpdateFlexible" refers to detect the probe is a linear or Convex probe, while "ProbeStateUpdate" is triggered by the probe change
        private byte[] ProbeStateUpdateArray = new byte[512];
        /// <summary>
        /// Handles each entry of the notice. "UpdateFlexible" refreshes only when the linear flag
        /// has changed. "ProbeStateUpdate" refreshes only when its first two bytes differ from the
        /// stored pair, which are then updated. Whatever was handled, the full notice is then
        /// forwarded to every observer. A null notice is ignored and not forwarded.
        /// </summary>
        public void onMonitorMiscNotice(Dictionary<string, object> notice)
        {
            if (notice == null)
            {
                return;
            }

            foreach (var sub in notice)
            {
                if (sub.Key == "UpdateFlexible")
                {
                    bool isLinear = IsLinearProbe();
                    // Skipped when no probe object has been built.
                    if (currentProbe != null && currentProbe.IsLinear != isLinear)
                    {
                        currentProbe.IsLinear = isLinear;
                        RefreshProbe();
                    }
                }

                if (sub.Key == "ProbeStateUpdate")
                {
                    var probeStates = sub.Value as byte[];
                    // Arrays shorter than two bytes, or values that are not byte arrays, are
                    // skipped without updating the stored state.
                    if (probeStates != null && probeStates.Length >= 2)
                    {
                        if (ProbeStateUpdateArray[0] != probeStates[0] || ProbeStateUpdateArray[1] != probeStates[1])
                        {
                            ProbeStateUpdateArray[0] = probeStates[0];
                            ProbeStateUpdateArray[1] = probeStates[1];
                            RefreshProbe();
                        }
                    }
                }
            }

            foreach (var observer in theObservers)
            {
                observer.OnUSMiscs(notice);
            }
        }
        /// <summary>
        /// A lone "TRANSDUCER" key means the transducer changed, so the linear flag is recomputed
        /// and the probe is refreshed. Any other set of keys saves each key's current control value
        /// as a default under the mark reported by OperateProbe. Keys are skipped while that mark
        /// is blank. Exceptions are swallowed.
        /// </summary>
        public void onMonitorDriverUpdated(List<string> keys)
        {
            try
            {
                if (keys.Count == 1 && "TRANSDUCER" == keys.First())
                {
                    currentProbe.IsLinear = IsLinearProbe();
                    RefreshProbe();
                    return;
                }

                if (keys != null && keys.Count > 0)
                {
                    var buff = new StringBuilder();
                    foreach (var key in keys)
                    {
                        var mark = OperateProbe.GetTransducerMark();

                        if (!string.IsNullOrWhiteSpace(mark))
                        {
                            GetValueByKey(key, mark);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        //get all parameters by specified transducer mark
        public void GetValueByKey(string controlKey, string transducerMark)
        {
            var nkDriver = NKMonitor.CurrentConnectedDriver();
            ExaminationMark = transducerMark;

            switch (controlKey)
            {
                case "GAIN":
                    var gainControl = nkDriver.controlForKey(controlKey);
                    int gain = 0;
                    var nkGainControl = gainControl as NKGainControl;
                    if (nkGainControl != null)
                    {
                        gain = nkGainControl.gain();
                    }
                    USParamsSaveWrapper.SetDefaultGain(transducerMark, gain);
                    break;
                case "ZOOM":
                    var ZoomControl = nkDriver.controlForKey(controlKey);
                    int zoomIndex = 0;
                    var nkZoomControl = ZoomControl as NKZoomControl;
                    if (nkZoomControl != null)
                    {
                        zoomIndex = nkZoomControl.zoomIndex();
                    }
                    USParamsSaveWrapper.SetDefaultZoom(transducerMark, zoomIndex);
                    break;
                case "VGAIN":
                    var vGainControl = nkDriver.controlForKey(controlKey);
                    List<byte> vGains = new List<byte>();
                    var nkvGainControl = vGainControl as NKVGainControl;
                    if (nkvGainControl != null)
                    {
                        vGains = nkvGainControl.NearVGains();
                    }
                    USParamsSaveWrapper.SetDefaultVGain(transducerMark, vGains);
                    break;
                case "DYNAMIC_RANGE":
                    var DynamicRangeControl = nkDriver.controlForKey(controlKey);
                    int dynamicRange = 0;
                    var nkDynamicRangeControl = DynamicRangeControl as NKDynamicRangeControl;
                    if (nkDynamicRangeControl != null)
                    {
                        dynamicRange = nkDynamicRangeControl.dynamicRange();
                    }
                    USParamsSaveWrapper.SetDefaultDynamicRange(transducerMark, dynamicRange);
                    break;
                case "FOCUS":
                    var FocusControl = nkDriver.controlForKey(controlKey);
                    int focus = 0;
                    var nkFocusControl = FocusControl as NKFocusControl;
                    if (nkFocusControl != null)
                    {
                        focus = nkFocusControl.FocusIndex();
                    }
                    USParamsSaveWrapper.SetDefaultFocusPos(transducerMark, focus);
                    break;
                case "IMAGE_ENHANCE":
                    var EnhanceControl = nkDriver.controlForKey(controlKey);
                    int enhanceLevel = 0;
                    var nkEnhanceControl = EnhanceControl as NKImageEnhanceControl;
                    if (nkEnhanceControl != null)
                    {
                        enhanceLevel = nkEnhanceControl.enhanceLevel();
                    }
                    USParamsSaveWrapper.SetDefaultEnhanceLevel(transducerMark, enhanceLevel);
                    break;
                case "HARMONIC":
                    var HarmonicControl = nkDriver.controlForKey(controlKey);
                    bool harmonic = false;
                    var nkHarmonicControl = HarmonicControl as NKHarmonicControl;
                    if (nkHarmonicControl != null)
                    {
                        harmonic = nkHarmonicControl.harmonic();
                    }
                    USParamsSaveWrapper.SetDefaultHarmonic(transducerMark, harmonic);
                    break;
                case "COMPOUND":
                    var CompoundControl = nkDriver.controlForKey(controlKey);
                    bool compound = false;
                    var nkCompoundControl = CompoundControl as NKCompoundControl;
                    if (nkCompoundControl != null)
                    {
                        compound = nkCompoundControl.compound();
                    }
                    USParamsSaveWrapper.SetDefaultCompound(transducerMark, compound);
                    break;
                case "COLOR_POWER_QUADRANGLE":
                    var QuadrangleControl = nkDriver.controlForKey(controlKey);
                    int top = 0;
                    int height = 0;
                    int left = 0;
                    int width = 0;
                    int steer = 0;
                    var nkQuadrangleControl = QuadrangleControl as NKColorPowerQuadrangleControl;
                    if (nkQuadrangleControl != null)
                    {
                        top = nkQuadrangleControl.Top();
                        // Stored volume is bottom minus top, so top 10 and bottom 50 save a volume
                        // of 40. LoadDefaultParams rebuilds the bottom as top plus volume. Right()
                        // is saved as the line end.
                        height = nkQuadrangleControl.Bottom() - top;
                        left = nkQuadrangleControl.Left();
                        width = nkQuadrangleControl.Right();
                        steer = nkQuadrangleControl.SteerIndex();
                        USParamsSaveWrapper.SetBcDefaultStartPoint(transducerMark, top);
                        USParamsSaveWrapper.SetBcDefaultVolume(transducerMark, height);
                        USParamsSaveWrapper.SetBcDefaultLineStart(transducerMark, left);
                        USParamsSaveWrapper.SetBcDefaultLineEnd(transducerMark, width);
                        USParamsSaveWrapper.SetBcDefaultSteerIndex(transducerMark, steer);
                    }
                    break;
                case "COLOR_POWER_FOCUS":
                    var ColorFocusControl = nkDriver.controlForKey(controlKey);
                    int colorFocus = 0;
                    var nkColorFocusControl = ColorFocusControl as NKColorPowerFocusControl;
                    if (nkColorFocusControl != null)
                    {
                        colorFocus = nkColorFocusControl.focusIndex();
                    }
                    USParamsSaveWrapper.SetBcDefaultFocusPos(transducerMark, colorFocus);
                    break;
                case "COLOR_POWER_GAIN":
                    var ColorGainControl = nkDriver.controlForKey(controlKey);
                    int colorGain = 0;
                    var nkColorGainControl = ColorGainControl as NKColorPowerGainControl;
                    if (nkColorGainControl != null)
                    {
                        colorGain = nkColorGainControl.gain();
                    }
                    USParamsSaveWrapper.SetBcDefaultGain(transducerMark, colorGain);
                    break;
                case "COLOR_POWER_PRF":
                    var PRFControl = nkDriver.controlForKey(controlKey);
                    int PRFIndex = 0;
                    var nkPRFControl = PRFControl as NKColorPowerPRFControl;
                    if (nkPRFControl != null)
                    {
                        PRFIndex = nkPRFControl.PRFIndex();
                    }
                    USParamsSaveWrapper.SetBCDefaultPRFIndex(transducerMark, (int)PRFIndex);
                    break;
                case "COLOR_POWER_WF":
                    var WFControl = nkDriver.controlForKey(controlKey);
                    int wfIndex = 0;
                    var nkWFControl = WFControl as NKColorPowerWFControl;
                    if (nkWFControl != null)
                    {
                        wfIndex = nkWFControl.wfIndex();
                    }
                    USParamsSaveWrapper.SetBcDefaultWFIndex(transducerMark, wfIndex);
                    break;
                case "PW_VOLUME":
                    var pwVolumeControl = nkDriver.controlForKey(controlKey);
                    int startPoint = 0;
                    int volumeIndex = 0;
                    int linePos = 0;

                    var nkPwVolumeControl = pwVolumeControl as NKPWVolumeControl;
                    if (nkPwVolumeControl != null)
                    {
                        startPoint = nkPwVolumeControl.startPoint();
                        volumeIndex = nkPwVolumeControl.volumeIndex();
                        linePos = nkPwVolumeControl.line();

                        USParamsSaveWrapper.SetBdDefaultStartPoint(transducerMark, startPoint);
                        USParamsSaveWrapper.SetBdDefaultVolumeIndex(transducerMark, volumeIndex);
                        USParamsSaveWrapper.SetBdDefaultLinePos(transducerMark, linePos);
                    }
                    break;
                case "PW_DYNAMIC_RANGE":
                    var pwDynamicRangeControl = nkDriver.controlForKey(controlKey);
                    int pwdynamicRange = 0;
                    var nkPwDynamicRangeControl = pwDynamicRangeControl as NKPWDynamicRangeControl;
                    if (nkPwDynamicRangeControl != null)
                    {
                        pwdynamicRange = nkPwDynamicRangeControl.dynamicRange();
                        USParamsSaveWrapper.SetBdDefaultDynamicRange(transducerMark, pwdynamicRange);
                    }
                    break;
                case "PW_FOCUS":
                    var pwFocusControl = nkDriver.controlForKey(controlKey);
                    int pwFocusIndex = 0;
                    var nkPwFocusControl = pwFocusControl as NKPWFocusControl;
                    if (nkPwFocusControl != null)
                    {
                        pwFocusIndex = nkPwFocusControl.focusIndex();
                        USParamsSaveWrapper.SetBdDefaultFocusPos(transducerMark, pwFocusIndex);
                    }
                    break;
                case "PW_GAIN":
                    var pwGainControl = nkDriver.controlForKey(controlKey);
                    int pwGain = 0;
                    var nkPwGainControl = pwGainControl as NKPWGainControl;
                    if (nkPwGainControl != null)
                    {
                        pwGain = nkPwGainControl.gain();
                        USParamsSaveWrapper.SetBdDefaultGain(transducerMark, pwGain);
                    }
                    break;
                case "PW_STEER":
                    var pwSteerControl = nkDriver.controlForKey(controlKey);
                    int pwSteer = 0;
                    var nkPwSteerControl = pwSteerControl as NKPWSteerControl;
                    if (nkPwSteerControl != null)
                    {
                        pwSteer = nkPwSteerControl.steerIndex();
                        USParamsSaveWrapper.SetBdDefaultSteerIndex(transducerMark, pwSteer);
                    }
                    break;
                case "PW_PRF":
                    var pwPrfControl = nkDriver.controlForKey(controlKey);
                    int pwPrf = 0;
                    var nkPwPrfControl = pwPrfControl as NKPWPRFControl;
                    if (nkPwPrfControl != null)
                    {
                        pwPrf = nkPwPrfControl.PRFIndex();
                        USParamsSaveWrapper.SetBdDefaultPRFIndex(transducerMark, pwPrf);
                    }
                    break;
            }

            // After any saving, the control under this key, if the driver has one, has its
            // setter() called. Unknown keys reach this step as well.
            var thisControl = nkDriver.controlForKey(controlKey);
            if (thisControl != null)
            {
                thisControl.setter();
            }

            var tsControl = thisControl as NKTransducerControl;
            if (tsControl != null)
            {
                transducerMark = tsControl.transducerKeyWithTransducerIndex(tsControl.transducerIndex());
            }
        }

        /// <summary>
        /// Takes the mark from OperateProbe into ExaminationMark and returns without changes when
        /// it is blank. Otherwise it pushes the saved defaults in order: B-mode basics, then the
        /// eight VGain bands with indices 0 to 7, then the color box and color settings, then the
        /// PW settings. All values are read from USParamsSaveWrapper for that mark.
        /// </summary>
        public void LoadDefaultParams(NKDriver driver)
        {

            ExaminationMark = OperateProbe.GetTransducerMark();

            bool iswork = string.IsNullOrWhiteSpace(ExaminationMark);
            if (iswork)
            {
                return;
            }

            //load some basic params, no matter B or Color
            int gain = USParamsSaveWrapper.GetDefaultGain();
            int zoom = USParamsSaveWrapper.GetDefaultZoom();
            OperateProbe.SetGain(gain);
            OperateProbe.SetZoom(zoom);

            bool harmonic = USParamsSaveWrapper.DefaultHarmonic();
            int dynamichRange = USParamsSaveWrapper.DefaultDynamicRange();
            int focusPos = USParamsSaveWrapper.DefaultFocusPos();
            int enhance = USParamsSaveWrapper.GetDefaultEnhanceLevel();
            bool compound = USParamsSaveWrapper.DefaultCompound();
            OperateProbe.SetHarmonic(harmonic);
            OperateProbe.SetDynamicRange(dynamichRange);
            OperateProbe.SetFocusPos(focusPos);
            OperateProbe.SetEnhanceLevel(enhance);

            for (int i = 0; i < 8; i++)
            {
                int vg = USParamsSaveWrapper.GetDefaultVGain(i);
                OperateProbe.SetVGain(vg, i);
            }

            int top = USParamsSaveWrapper.BcDefaultStartPoint();
            int k = USParamsSaveWrapper.BcDefaultVolume();
            int left = USParamsSaveWrapper.BcDefaultLineStart();
            int width = USParamsSaveWrapper.BcDefaultLineEnd();
            int cGain = USParamsSaveWrapper.BcDefaultGain();
            int cSteerIndex = USParamsSaveWrapper.BcDefaultSteerIndex();
            int cFocusIndex = USParamsSaveWrapper.BcDefaultFocusPos();
            int prf = USParamsSaveWrapper.BcDefaultPRFIndex();
            int wfIndex = USParamsSaveWrapper.BcDefaultWFIndex();

            // Rebuilds the box from the saved values: left, the saved line end, top, and top plus
            // the saved volume. For example, top 10 with volume 40 gives a bottom of 50. The final
            // argument is passed as false.
            OperateProbe.SetColorRectangle(left, width, top, top + k, false);
            OperateProbe.SetBCGain(cGain);
            OperateProbe.SetBCSteerIndex(cSteerIndex);
            OperateProbe.SetBCFocusPos(cFocusIndex);
            OperateProbe.SetBCPRFIndex(prf);
            OperateProbe.SetBCWFIndex(wfIndex);

            //PW params
            int pwStartPoint = USParamsSaveWrapper.BdDefaultStartPoint();
            int pwVolumeIndex = USParamsSaveWrapper.BdDefaultVolumeIndex();
            int ppLinePos = USParamsSaveWrapper.BdDefaultLinePos();
            int dbSteerIndex = USParamsSaveWrapper.BdDefaultSteerIndex();
            int PWGain = USParamsSaveWrapper.BdDefaultGain();
            int angle = USParamsSaveWrapper.BdDefaultAngle();
            int PWDynamicRange = USParamsSaveWrapper.BdDefaultDynamicRange();
            int PWFocusIndex = USParamsSaveWrapper.BdDefaultFocusPos();

            var bdPRF = USParamsSaveWrapper.BdDefaultPRFIndex();
            OperateProbe.SetBDStartPoint(pwStartPoint);
            OperateProbe.SetBDVolumeIndex(pwVolumeIndex);
            OperateProbe.SetBDSteerIndex(dbSteerIndex);
            OperateProbe.SetBDLinePos(ppLinePos);
            OperateProbe.SetBDGain(PWGain);
            OperateProbe.SetBDAngle(angle);
            OperateProbe.SetBDDynamicRange(PWDynamicRange);
            OperateProbe.SetBDFocusPos(PWFocusIndex);
            OperateProbe.SetBDPRFIndex(bdPRF);
        }

        /// <summary>
        /// Hands the supported-probe list straight to the monitor.
        /// </summary>
        public void RegisteSupportProbes(string[] supportProbes)
        {
            NKMonitor.SupportProbes = supportProbes;
        }
    }
}
