/*
 * Bridges the OldUSKit ultrasound layer to EVRELIO observers through a single shared OldManager.
 * Creating the instance registers it as an observer of the OldUSKit USManager. Probe, connection,
 * live, refresh and misc callbacks are passed on to every registered EVRELIOInterfaces.IUSManager.
 * Callbacks also update the shared currentUSDevice and currentProbe state. Captured frames go
 * through ConvertUS2EVRELIO, which picks an EVRELIO image subtype by the frame's exact runtime
 * type, copies the base and enhance fields over it, and attaches probe data before observers
 * receive it. Call GetInstance with the dispatcher argument first, because later USManager lookups
 * pass null.
 */
using TorriLin.OldUSKit;
using OldUSKit.OldUSKit;
using System;
using System.Collections.Generic;
using System.Linq;
using NativeWifi;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Media3D;
using System.Runtime.InteropServices;
using System.Windows;
using IxlaRio;
using USModels;

namespace TorriLin.OldManager
{
    /// <summary>
    /// Implements both the OldUSKit observer interface, to receive USManager callbacks, and the
    /// EVRELIO monitor interface that the rest of the application drives.
    /// </summary>
    public class OldManager : global::OldUSKit.OldUSKit.IUSManagerObserver, EVRELIOInterfaces.IMonitor
    {
        /// <summary>
        /// Created lazily by GetInstance with double-checked locking on _lock.
        /// </summary>
        protected static OldManager instance = null;
        protected static Object _lock = new Object();

        protected static NativeWifi.WlanClient client = null;
        public global::OldUSKit.OldUSKit.USManager USManager
        {
            get
            {
                return global::OldUSKit.OldUSKit.USManager.GetInstance(null);
            }
        }

        private string _transducerMark;
        /// <summary>
        /// The OldUSKit probe from the last OnProbeFound, or null once OnProbeFound reports no
        /// probe. Conversions read its SSID, and GetExaminationMark reads its current probe.
        /// </summary>
        protected global::OldUSKit.OldUSKit.USProbe currentUSDevice { get; set; }
        private EVRELIOProbe _currentProbe;
        /// <summary>
        /// The EVRELIO view of the connected probe. OnProbeFound and OnProbeConnection build it, a
        /// disconnect clears it, and OnRefreshProbe updates its mark and linear flag.
        /// </summary>
        protected EVRELIOProbe currentProbe
        {
            get
            {
                return _currentProbe;
            }
            set
            {
                _currentProbe = value;
            }
        }
        /// <summary>
        /// Looks up OldOperateProbe.GetInstance() on each access. BmLineIndex reads LineCount
        /// through it.
        /// </summary>
        protected AbstractOperation.IOperateProbe OperateProbe
        {
            get
            {
                return OldUSKit.OldOperateProbe.GetInstance();
            }
        }
        protected bool keepScanning = false;
        private int scanTickTime = 500;

        public string TransduerMark
        {
            get
            {
                return _transducerMark;
            }
            set
            {
                _transducerMark = value;
            }
        }

        /// <summary>
        /// Values below 500 are raised to 500. For example, setting 200 stores 500, and setting 800
        /// stores 800.
        /// </summary>
        public int ScanTickTime
        {
            get
            {
                return scanTickTime;
            }
            set
            {
                if (value < 500)
                {
                    value = 500;
                }
                scanTickTime = value;
            }
        }

        /// <summary>
        /// Every callback loop below iterates this list. Filled through RegisteObserver and emptied
        /// through DeregisteObserver.
        /// </summary>
        protected List<EVRELIOInterfaces.IUSManager> theObservers { get; set; }
        
        /// <summary>
        /// The disp argument only matters on the first call, which creates the instance and hands
        /// disp to USManager.GetInstance. Later calls ignore it and return the same object.
        /// </summary>
        public static OldManager GetInstance(object disp = null)
        {
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new OldManager(disp);
                    }
                }
            }

            return instance;
        }

        /*
         * 外部通过这个接口注册observer，暂时等同USKit的observer
         */
        public void RegisteObserver(EVRELIOInterfaces.IUSManager observer)
        {
            // Null observers are ignored. Duplicates, as judged by List.Contains and so by Equals,
            // are not added twice, so each observer gets every callback once.
            if (observer == null || theObservers.Contains(observer))
            {
                return;
            }

                theObservers.Add(observer);
        }

        public void DeregisteObserver(EVRELIOInterfaces.IUSManager observer)
        {
            // Removes the first matching entry. A null observer, or one that was never registered,
            // leaves the list unchanged.
            if (observer != null)
            {
                theObservers.Remove(observer);
            }
        }

        /// <summary>
        /// Internal, so code outside the assembly goes through GetInstance. Only this call passes
        /// disp to USManager. The USManager property always asks for the instance with null.
        /// </summary>
        internal OldManager(object disp)
        {
            var usmanager = global::OldUSKit.OldUSKit.USManager.GetInstance(disp);
            usmanager.RegisteObserver(this);

            theObservers = new List<EVRELIOInterfaces.IUSManager>();
        }
        public bool IsScanning()
        {
            // Returns the keepScanning flag.
            return keepScanning;
        }
        private int bmlineindex;
        public int BmLineIndex
        {
            get
            {
                return bmlineindex;
            }
            set
            {
                // Clamps the stored value to the range 0 to LineCount - 1 of the current operate
                // probe. With 128 lines, 200 becomes 127 and -3 becomes 0. When LineCount is 0,
                // any non-negative value ends up as -1.
                bmlineindex = value;
                var lineCount = this.OperateProbe.LineCount;

                if (bmlineindex < 0)
                {
                    bmlineindex = 0;
                    return;
                }

                if (bmlineindex >= lineCount)
                {
                    bmlineindex = lineCount - 1;
                }
            }
        }

        #region FOR Monitoring
        public void StartMonitoring(string ssid, bool isUSB)
        {
            // Starts the USManager probe scan for the given SSID and transport.
            USManager.ScanProbe(true, ssid, isUSB);
        }

        public void StopMonitoring()
        {
            // Stopping passes an empty SSID and false, because the scan only needs the off flag.
            USManager.ScanProbe(false, "", false);
        }

        #endregion

        /// <summary>
        /// Returns the part of the probe's transducer mark before the first underscore. "ABC_12"
        /// gives "ABC", and a mark without an underscore is returned whole. A null probe or a null
        /// mark gives "".
        /// </summary>
        private string GetExaminationMarkFromProbe(global::OldUSKit.OldUSKit.USProbe probe) {
            if (probe != null)
            {
                string markFromProbe = probe.TransducerMark();
                if (markFromProbe != null)
                {
                    string[] markSplit = markFromProbe.Split('_');
                    if (markSplit != null)
                    {
                        return markSplit.First();
                    }
                }
            }
            return "";
        }
        #region 实现 OldUSKit.IUSManagerObserver
        /// <summary>
        /// Null until OnProbeFound has stored a device. Every image conversion takes its SSID from
        /// here rather than from the frame's probe.
        /// </summary>
        private string CurrentUSDeviceSSID { get {
                return currentUSDevice?.probeSSID;
            } }
        public void OnProbeFound(global::OldUSKit.OldUSKit.USProbe probe)
        {
            // Stored before the null check, so a null report clears the device while currentProbe
            // keeps its old value.
            currentUSDevice = probe;
            if(probe != null)
            {
                // Exam type and the linear flag come from the device's current sub-probe. The
                // enhance, color and 5G flags are read from the top-level probe.
                global::OldUSKit.OldUSKit.USProbe depthProbe = currentUSDevice.GetCurrentProbe();
                String examType = GetExaminationMarkFromProbe(depthProbe);
                currentProbe = new EVRELIOProbe(probe.probeSSID.ToString(), examType);
                currentProbe.MakeProbeSN(probe.probeSN);
                currentProbe.IsEnhanceProbe = probe.IsEnhanceProbe();
                currentProbe.IsColorProbe = probe.IsColorProbe();
                currentProbe.Is5GProbe = probe.Is5GProbe();
                currentProbe.IsLinear = depthProbe.IsLinearProbe();
            }

            
            // Observers receive the probe SSID, or "" when no probe was reported.
            foreach (EVRELIOInterfaces.IUSManager ob in theObservers)
            {
                if(ob != null && probe != null)
                {
                    ob.NoticeProbeFound(probe.probeSSID);
                }
                else
                {
                    ob.NoticeProbeFound("");
                }
                
            }

        }

        /// <summary>
        /// 采集卡插拔会触发。除了connection peripheral的时候会触发，其他时候不触发
        /// </summary>
        public void OnProbeConnection(bool conn)
        {

            // A disconnect drops the EVRELIO probe, so the observers below receive null for it.
            if (!conn)
            {
                currentProbe = null;
            }
            // On a connect with no EVRELIO probe yet, rebuilds it from the stored device the same
            // way OnProbeFound does. An existing currentProbe is reused as it is.
            if (conn && currentProbe == null && currentUSDevice != null)
            {
                global::OldUSKit.OldUSKit.USProbe depthProbe = currentUSDevice.GetCurrentProbe();
                String examType = GetExaminationMarkFromProbe(depthProbe);
                currentProbe = new EVRELIOProbe(currentUSDevice.probeSSID.ToString(), examType);
                currentProbe.MakeProbeSN(currentUSDevice.probeSN);
                currentProbe.IsEnhanceProbe = currentUSDevice.IsEnhanceProbe();
                currentProbe.IsColorProbe = currentUSDevice.IsColorProbe();
                currentProbe.Is5GProbe = currentUSDevice.Is5GProbe();
                currentProbe.IsLinear = depthProbe.IsLinearProbe();
            }
            // Every observer receives the connection state together with currentProbe. That probe
            // is null after a disconnect, or when no device had been found.
            for(int i = 0 ; i < theObservers.Count(); ++i)
            {
                theObservers[i].OnProbeConnection(conn, currentProbe);
            }
        }

        public void OnProbeLive(bool live)
        {
            // Passes the live state to every observer unchanged.
            foreach (EVRELIOInterfaces.IUSManager ob in theObservers)
            {
                ob.OnUSLive(live);
            }
        }
        /// <summary>
        /// Menu callbacks are accepted and ignored.
        /// </summary>
        public void OnProbeMenu(int menuIndex) { }
        #endregion


        #region copy 函数

        /// <summary>
        /// Copies the fields every frame type shares onto an existing EVRELIO image. In
        /// ConvertUS2EVRELIO this runs after the type-specific generator, so its values replace the
        /// ones the generator set. TransducerIndex is reset to 0 here.
        /// </summary>
        public void CopyUSRawImageParam2EVRELIORawImage(global::OldUSKit.OldUSKit.USRawImage rawImage, EVRELIORawImage evrelioRawImage)
        {
            evrelioRawImage.TransducerIndex = 0;
            evrelioRawImage.RawData = rawImage.rawData;
            evrelioRawImage.MapTable = rawImage.GetMapTableArr();
            evrelioRawImage.TimeCap = rawImage.timeCap;
            evrelioRawImage.Gain = rawImage.gain;
            evrelioRawImage.Zoom = rawImage.zoom;
            evrelioRawImage.NominalDepth = rawImage.NominalDepth;
            evrelioRawImage.IsLinear = rawImage.probeCap.imagingParameter.isLinear;
                evrelioRawImage.LineCount = rawImage.probeCap.imagingParameter.lineCount;
            evrelioRawImage.DeadRegion = rawImage.probeCap.imagingParameter.deadRegion;
            evrelioRawImage.SectorAngle = rawImage.probeCap.imagingParameter.sectorAngle;
            // The sample rate and the used sample count both depend on the zoom. Zoom must be a
            // valid index into usingSample.
            evrelioRawImage.SampleRate = rawImage.probeCap.imagingParameter.sampleRate(rawImage.zoom);
            evrelioRawImage.InvolvedSample = rawImage.probeCap.imagingParameter.usingSample[rawImage.zoom];
            evrelioRawImage.SampleCount = rawImage.probeCap.imagingParameter.sampleCount;
            // Taken from the current device, not the frame, and null if no device has been found.
            evrelioRawImage.SSID = CurrentUSDeviceSSID;
            evrelioRawImage.PaEnable = rawImage.probeCap.GetCurrentProbe().buildInPAFunction();
        }

        /// <summary>
        /// Fills the enhance-only fields and repeats the base copy. probeCap must be a
        /// USEnhanceProbe, because the direct cast throws InvalidCastException otherwise.
        /// </summary>
        public void CopyUSRawImageParam2EVRELIORawImage(global::OldUSKit.OldUSKit.USEnhanceImage enhanceImage, EVRELIOEnhanceImage evrelioEnhanceImage)
        {
            global::OldUSKit.OldUSKit.USEnhanceProbe depthEnhanceProbe = (global::OldUSKit.OldUSKit.USEnhanceProbe)enhanceImage.probeCap;
            evrelioEnhanceImage.Harmonic = enhanceImage.harmonic;

            evrelioEnhanceImage.FocusPos = enhanceImage.FocusList().ToList();
            evrelioEnhanceImage.EnhanceLevel = enhanceImage.enhanceLevel;
            evrelioEnhanceImage.DynamicRange = enhanceImage.dynamicRange;
            // The harmonic flag decides which frequency is used: harmonicFrequency when set, the
            // plain frequency otherwise.
            if (enhanceImage.harmonic)
            {
                evrelioEnhanceImage.Frequency = depthEnhanceProbe.enhanceParameter.harmonicFrequency;
            }
            else
            {
                evrelioEnhanceImage.Frequency = depthEnhanceProbe.enhanceParameter.frequency;
            }
            evrelioEnhanceImage.SSID = CurrentUSDeviceSSID;
            evrelioEnhanceImage.PaEnable = enhanceImage.probeCap.GetCurrentProbe().buildInPAFunction();
            evrelioEnhanceImage.TransducerIndex = 0;
            // This assignment replaces the built-in PA value just set. PaEnable stays false unless
            // the block below finds a PA color-ex sub-probe.
            evrelioEnhanceImage.PaEnable = false;
            // Only a DT color-ex probe supplies a transducer index other than 0, and only its
            // current sub-probe, if it is a PA color-ex probe, decides PaEnable.
            global::OldUSKit.OldUSKit.USDTColorExProbe depthDTProbe = enhanceImage.probeCap as global::OldUSKit.OldUSKit.USDTColorExProbe;
            if(depthDTProbe != null)
            {
                evrelioEnhanceImage.TransducerIndex = depthDTProbe.transducerIndex;
                global::OldUSKit.OldUSKit.USPAColorExProbe depthPAProbe = depthDTProbe.GetCurrentProbe() as global::OldUSKit.OldUSKit.USPAColorExProbe;
                if(depthPAProbe != null)
                {
                    evrelioEnhanceImage.PaEnable = depthPAProbe.getIsPAEnabled();
                }
            }

            evrelioEnhanceImage.RawData = enhanceImage.rawData;
            evrelioEnhanceImage.MapTable = enhanceImage.GetMapTableArr();
            evrelioEnhanceImage.TimeCap = enhanceImage.timeCap;
            evrelioEnhanceImage.Gain = enhanceImage.gain;
            evrelioEnhanceImage.NominalDepth = enhanceImage.NominalDepth;
            evrelioEnhanceImage.Zoom = enhanceImage.zoom;
            evrelioEnhanceImage.LineCount = enhanceImage.probeCap.imagingParameter.lineCount;
            evrelioEnhanceImage.SampleCount = enhanceImage.probeCap.imagingParameter.sampleCount;
            if (evrelioEnhanceImage != null)
            {
                // FocusPos is rebuilt here as a fresh list from FocusList, replacing the list
                // assigned earlier in this method.
                evrelioEnhanceImage.FocusPos = new List<double>();
                foreach (double focuspos in enhanceImage.FocusList())
                {
                    evrelioEnhanceImage.FocusPos.Add(focuspos);
                }
            }
        }

        /// <summary>
        /// This builds a B-mode image with the base fields. ConvertUS2EVRELIO later overwrites those
        /// fields and adds the enhance-only ones.
        /// </summary>
        public EVRELIOEnhanceImage GenerateEVRELIOEnhanceImage(global::OldUSKit.OldUSKit.USEnhanceImage enhanceImage)
        {
            // Always returns a new object. Values from the current device, such as SSID, are read
            // at the moment of the call.
            EVRELIOEnhanceImage evrelioEnhanceImage = new EVRELIOEnhanceImage();
            evrelioEnhanceImage.Harmonic = enhanceImage.harmonic;
            evrelioEnhanceImage.FocusPos = enhanceImage.FocusList().ToList();
            evrelioEnhanceImage.EnhanceLevel = enhanceImage.enhanceLevel;
            evrelioEnhanceImage.DynamicRange = enhanceImage.dynamicRange;
            evrelioEnhanceImage.SSID = CurrentUSDeviceSSID;
            evrelioEnhanceImage.PaEnable = enhanceImage.probeCap.GetCurrentProbe().buildInPAFunction();
            evrelioEnhanceImage.TransducerIndex = 0;
            evrelioEnhanceImage.RawData = enhanceImage.rawData;
            evrelioEnhanceImage.MapTable = enhanceImage.GetMapTableArr();
            evrelioEnhanceImage.TimeCap = enhanceImage.timeCap;
            evrelioEnhanceImage.Gain = enhanceImage.gain;
            evrelioEnhanceImage.Zoom = enhanceImage.zoom;
            evrelioEnhanceImage.NominalDepth = enhanceImage.NominalDepth;
            evrelioEnhanceImage.LineCount = enhanceImage.probeCap.imagingParameter.lineCount;
            evrelioEnhanceImage.SampleCount = enhanceImage.probeCap.imagingParameter.sampleCount;
            if (evrelioEnhanceImage != null)
            {
                evrelioEnhanceImage.FocusPos = new List<double>();
                foreach (double focuspos in enhanceImage.FocusList())
                {
                    evrelioEnhanceImage.FocusPos.Add(focuspos);
                }
            }
            return evrelioEnhanceImage;
        }

        /// <summary>
        /// Builds a color-ex image with the base fields. RawColor is filled only when probeCap is a
        /// USColorExProbe and is left at its default otherwise.
        /// </summary>
        private EVRELIOColorExImage GenerateEVRELIOColorExImage(global::OldUSKit.OldUSKit.USColorExImage enhanceImage)
        {
            EVRELIOColorExImage evrelioColorExImage = new EVRELIOColorExImage();
            evrelioColorExImage.SSID = CurrentUSDeviceSSID;
            evrelioColorExImage.PaEnable = enhanceImage.probeCap.GetCurrentProbe().buildInPAFunction();
            evrelioColorExImage.TransducerIndex = 0;
            evrelioColorExImage.RawData = enhanceImage.rawData;
            evrelioColorExImage.MapTable = enhanceImage.GetMapTableArr();
            evrelioColorExImage.TimeCap = enhanceImage.timeCap;
            evrelioColorExImage.Gain = enhanceImage.gain;
            evrelioColorExImage.Zoom = enhanceImage.zoom;
            evrelioColorExImage.NominalDepth = enhanceImage.NominalDepth;
            evrelioColorExImage.LineCount = enhanceImage.probeCap.imagingParameter.lineCount;
            evrelioColorExImage.SampleCount = enhanceImage.probeCap.imagingParameter.sampleCount;
            if (evrelioColorExImage != null)
            {
                evrelioColorExImage.FocusPos = new List<double>();
                foreach (double focuspos in enhanceImage.FocusList())
                {
                    evrelioColorExImage.FocusPos.Add(focuspos);
                }
            }
            global::OldUSKit.OldUSKit.USColorExProbe depthProbe = enhanceImage.probeCap as global::OldUSKit.OldUSKit.USColorExProbe;
            if (depthProbe != null)
            {
                // The raw color data is interpreted with the probe's colorParameter, so frame and
                // probe have to come from the same capture.
                evrelioColorExImage.RawColor = EVRELIORawExColor.GenerateBy(enhanceImage.rawColor, depthProbe.colorParameter);
            }
            return evrelioColorExImage;
        }

        /// <summary>
        /// Same pattern as the color-ex case, but for power data. rawPower stays unset unless
        /// probeCap is a USColorExProbe.
        /// </summary>
        private EVRELIOPowerExImage GenerateEVRELIOPowerExImage(global::OldUSKit.OldUSKit.USPowerExImage enhanceImage)
        {
            EVRELIOPowerExImage evrelioPowerExImage = new EVRELIOPowerExImage();
            evrelioPowerExImage.SSID = CurrentUSDeviceSSID;
            evrelioPowerExImage.PaEnable = enhanceImage.probeCap.GetCurrentProbe().buildInPAFunction();
            evrelioPowerExImage.TransducerIndex = 0;
            evrelioPowerExImage.RawData = enhanceImage.rawData;
            evrelioPowerExImage.MapTable = enhanceImage.GetMapTableArr();
            evrelioPowerExImage.TimeCap = enhanceImage.timeCap;
            evrelioPowerExImage.Gain = enhanceImage.gain;
            evrelioPowerExImage.Zoom = enhanceImage.zoom;
            evrelioPowerExImage.NominalDepth = enhanceImage.NominalDepth;
            evrelioPowerExImage.LineCount = enhanceImage.probeCap.imagingParameter.lineCount;
            evrelioPowerExImage.SampleCount = enhanceImage.probeCap.imagingParameter.sampleCount;
            if (evrelioPowerExImage != null)
            {
                evrelioPowerExImage.FocusPos = new List<double>();
                foreach (double focuspos in enhanceImage.FocusList())
                {
                    evrelioPowerExImage.FocusPos.Add(focuspos);
                }
            }
            global::OldUSKit.OldUSKit.USColorExProbe depthProbe = enhanceImage.probeCap as global::OldUSKit.OldUSKit.USColorExProbe;
            if (depthProbe != null)
            {
                evrelioPowerExImage.rawPower = EVRELIORawExPower.GenerateBy(enhanceImage.rawPower, depthProbe.colorParameter);
            }
            return evrelioPowerExImage;
        }

        /// <summary>
        /// Builds an extended PW image. Unlike the color and power generators, the raw PW data is
        /// generated from the whole frame with no probe type check.
        /// </summary>
        private SUSPWExImage GenerateSUSPWExImage(global::OldUSKit.OldUSKit.USPWExImage uspwexImage)
        {
            SUSPWExImage evrelioPWExImage = new SUSPWExImage();
            evrelioPWExImage.SSID = CurrentUSDeviceSSID;
            evrelioPWExImage.PaEnable = uspwexImage.probeCap.GetCurrentProbe().buildInPAFunction();
            evrelioPWExImage.TransducerIndex = 0;
            evrelioPWExImage.RawData = uspwexImage.rawData;
            evrelioPWExImage.MapTable = uspwexImage.GetMapTableArr();
            evrelioPWExImage.TimeCap = uspwexImage.timeCap;
            evrelioPWExImage.Gain = uspwexImage.gain;
            evrelioPWExImage.Zoom = uspwexImage.zoom;
            evrelioPWExImage.NominalDepth = uspwexImage.NominalDepth;
            evrelioPWExImage.LineCount = uspwexImage.probeCap.imagingParameter.lineCount;
            evrelioPWExImage.SampleCount = uspwexImage.probeCap.imagingParameter.sampleCount;
            if (evrelioPWExImage != null)
            {
                evrelioPWExImage.FocusPos = new List<double>();
                foreach (double focuspos in uspwexImage.FocusList())
                {
                    evrelioPWExImage.FocusPos.Add(focuspos);
                }
            }
            // The baseline comes from the EVRELIOManager singleton at conversion time, not from the
            // frame. A baseline change between capture and conversion shows up here.
            evrelioPWExImage.BaseLineIndex = EVRELIOManager.GetInstance(null).Baseline;
            evrelioPWExImage.rawPW = EVRELIORawExPw.GenerateBy(uspwexImage);
            return evrelioPWExImage;
        }

        /// <summary>
        /// Builds a color image. RawColor, F0 and PRF are set only when probeCap is a USColorProbe.
        /// </summary>
        private EVRELIOColorImage GenerateEVRELIOColorImage(global::OldUSKit.OldUSKit.USColorImage enhanceImage)
        {
            EVRELIOColorImage evrelioColorImage = new EVRELIOColorImage();
            evrelioColorImage.SSID = CurrentUSDeviceSSID;
            evrelioColorImage.PaEnable = enhanceImage.probeCap.GetCurrentProbe().buildInPAFunction();
            evrelioColorImage.TransducerIndex = 0;
            evrelioColorImage.RawData = enhanceImage.rawData;
            evrelioColorImage.MapTable = enhanceImage.GetMapTableArr();
            evrelioColorImage.TimeCap = enhanceImage.timeCap;
            evrelioColorImage.Gain = enhanceImage.gain;
            evrelioColorImage.Zoom = enhanceImage.zoom;
            evrelioColorImage.NominalDepth = enhanceImage.NominalDepth;
            evrelioColorImage.LineCount = enhanceImage.probeCap.imagingParameter.lineCount;
            evrelioColorImage.SampleCount = enhanceImage.probeCap.imagingParameter.sampleCount;
            if (evrelioColorImage != null)
            {
                evrelioColorImage.FocusPos = new List<double>();
                foreach (double focuspos in enhanceImage.FocusList())
                {
                    evrelioColorImage.FocusPos.Add(focuspos);
                }
            }
            global::OldUSKit.OldUSKit.USColorProbe depthProbe = enhanceImage.probeCap as global::OldUSKit.OldUSKit.USColorProbe;
            if (depthProbe != null)
            {
                evrelioColorImage.RawColor = EVRELIORawColor.GenerateBy(enhanceImage.rawColor, depthProbe.colorParameter);
                evrelioColorImage.RawColor.F0 = depthProbe.colorParameter.f0;
                // PRF is chosen per zoom level, so Zoom must be a valid index into the probe's PRF
                // array. For example, zoom 2 takes PRF[2].
                evrelioColorImage.RawColor.PRF = depthProbe.colorParameter.PRF[evrelioColorImage.Zoom];
            }
            return evrelioColorImage;
        }

        /// <summary>
        /// Builds a power image. rawPower is filled only when probeCap is a USColorProbe.
        /// </summary>
        private EVRELIOPowerImage GenerateEVRELIOPowerImage(global::OldUSKit.OldUSKit.USPowerImage enhanceImage)
        {
            EVRELIOPowerImage evrelioPowerImage = new EVRELIOPowerImage();
            evrelioPowerImage.SSID = CurrentUSDeviceSSID;
            evrelioPowerImage.PaEnable = enhanceImage.probeCap.GetCurrentProbe().buildInPAFunction();
            evrelioPowerImage.TransducerIndex = 0;
            evrelioPowerImage.RawData = enhanceImage.rawData;
            evrelioPowerImage.MapTable = enhanceImage.GetMapTableArr();
            evrelioPowerImage.TimeCap = enhanceImage.timeCap;
            evrelioPowerImage.Gain = enhanceImage.gain;
            evrelioPowerImage.Zoom = enhanceImage.zoom;
            evrelioPowerImage.NominalDepth = enhanceImage.NominalDepth;
            evrelioPowerImage.LineCount = enhanceImage.probeCap.imagingParameter.lineCount;
            evrelioPowerImage.SampleCount = enhanceImage.probeCap.imagingParameter.sampleCount;
            if (evrelioPowerImage != null)
            {
                evrelioPowerImage.FocusPos = new List<double>();
                foreach (double focuspos in enhanceImage.FocusList())
                {
                    evrelioPowerImage.FocusPos.Add(focuspos);
                }
            }
            global::OldUSKit.OldUSKit.USColorProbe depthProbe = enhanceImage.probeCap as global::OldUSKit.OldUSKit.USColorProbe;
            if (depthProbe != null)
            {
                evrelioPowerImage.rawPower = EVRELIORawPower.GenerateBy(enhanceImage.rawPower, depthProbe.colorParameter);
            }
            return evrelioPowerImage;
        }

        /// <summary>
        /// Builds a PW image. rawPW, f0 and PRF are set only when probeCap is a USColorProbe.
        /// </summary>
        private SUSPWImage GenerateSUSPWImage(global::OldUSKit.OldUSKit.USPWImage pwImage)
        {
            SUSPWImage evrelioPWImage = new SUSPWImage();
            evrelioPWImage.SSID = CurrentUSDeviceSSID;
            evrelioPWImage.PaEnable = pwImage.probeCap.GetCurrentProbe().buildInPAFunction();
            evrelioPWImage.TransducerIndex = 0;
            evrelioPWImage.RawData = pwImage.rawData;
            evrelioPWImage.MapTable = pwImage.GetMapTableArr();
            evrelioPWImage.TimeCap = pwImage.timeCap;
            evrelioPWImage.Gain = pwImage.gain;
            evrelioPWImage.Zoom = pwImage.zoom;
            evrelioPWImage.NominalDepth = pwImage.NominalDepth;
            evrelioPWImage.LineCount = pwImage.probeCap.imagingParameter.lineCount;
            evrelioPWImage.SampleCount = pwImage.probeCap.imagingParameter.sampleCount;
            if (evrelioPWImage != null)
            {
                evrelioPWImage.FocusPos = new List<double>();
                foreach (double focuspos in pwImage.FocusList())
                {
                    evrelioPWImage.FocusPos.Add(focuspos);
                }
            }
            // Reads the baseline at conversion time from EVRELIOManager, as in the extended PW
            // path.
            evrelioPWImage.BaseLineIndex = EVRELIOManager.GetInstance(null).Baseline;
            global::OldUSKit.OldUSKit.USColorProbe depthProbe = pwImage.probeCap as global::OldUSKit.OldUSKit.USColorProbe;
            if (depthProbe != null)
            {
                evrelioPWImage.rawPW = EVRELIORawPw.GenerateBy(pwImage.rawPW, depthProbe.colorParameter);
                evrelioPWImage.rawPW.f0 = depthProbe.colorParameter.f0;
                // PRF is indexed by the copied Zoom, with the same bounds need as in the color
                // image.
                evrelioPWImage.rawPW.PRF = depthProbe.colorParameter.PRF[evrelioPWImage.Zoom];
            }
            return evrelioPWImage;
        }

        /// <summary>
        /// Converts one OldUSKit frame in fixed steps: type-specific generator, base copy, enhance
        /// copy, then probe data. Each later step can overwrite fields an earlier one set. rawImage
        /// must not be null, because GetType is called on it first.
        /// </summary>
        public EVRELIORawImage ConvertUS2EVRELIO(global::OldUSKit.OldUSKit.USRawImage rawImage)
        {
            EVRELIORawImage evrelioRawImage = new EVRELIORawImage();
            Type type = rawImage.GetType();
            // Types are compared exactly, not with "is". A subclass of any listed frame type falls
            // through, and only the base fields are copied onto a plain EVRELIORawImage.
            if (type == typeof(global::OldUSKit.OldUSKit.USEnhanceImage))
            {
                global::OldUSKit.OldUSKit.USEnhanceImage enhanceImage = rawImage as global::OldUSKit.OldUSKit.USEnhanceImage;
                if (enhanceImage != null)
                {
                    evrelioRawImage = GenerateEVRELIOEnhanceImage(enhanceImage);
                }
            }
            else if (type == typeof(global::OldUSKit.OldUSKit.USColorExImage))
            {
                global::OldUSKit.OldUSKit.USColorExImage colorExImage = rawImage as global::OldUSKit.OldUSKit.USColorExImage;
                if (colorExImage != null)
                {
                    evrelioRawImage = GenerateEVRELIOColorExImage(colorExImage);
                }
            }
            else if (type == typeof(global::OldUSKit.OldUSKit.USPowerExImage))
            {
                global::OldUSKit.OldUSKit.USPowerExImage powerExImage = rawImage as global::OldUSKit.OldUSKit.USPowerExImage;
                if (powerExImage != null)
                {
                    evrelioRawImage = GenerateEVRELIOPowerExImage(powerExImage);
                }
            }
            else if (type == typeof(global::OldUSKit.OldUSKit.USPWExImage))
            {
                global::OldUSKit.OldUSKit.USPWExImage pwExImage = rawImage as global::OldUSKit.OldUSKit.USPWExImage;
                if (pwExImage != null)
                {
                    evrelioRawImage = GenerateSUSPWExImage(pwExImage);
                }
            }
            else if (type == typeof(global::OldUSKit.OldUSKit.USColorImage))
            {
                global::OldUSKit.OldUSKit.USColorImage colorImage = rawImage as global::OldUSKit.OldUSKit.USColorImage;
                if (colorImage != null)
                {
                    evrelioRawImage = GenerateEVRELIOColorImage(colorImage);
                }
            }
            else if (type == typeof(global::OldUSKit.OldUSKit.USPowerImage))
            {
                global::OldUSKit.OldUSKit.USPowerImage powerImage = rawImage as global::OldUSKit.OldUSKit.USPowerImage;
                if (powerImage != null)
                {
                    evrelioRawImage = GenerateEVRELIOPowerImage(powerImage);
                }
            }
            else   if(type ==  typeof(global::OldUSKit.OldUSKit.USPWImage))
            {
                global::OldUSKit.OldUSKit.USPWImage pwImage = rawImage as global::OldUSKit.OldUSKit.USPWImage;
                if (pwImage != null)
                {
                    evrelioRawImage = GenerateSUSPWImage(pwImage);
                }
            }
            // Runs for every frame and restores the shared fields, including TransducerIndex 0 and
            // the built-in PA flag, on top of what the generator wrote.
            if (rawImage != null)
            {
                if (evrelioRawImage != null)
                {
                    CopyUSRawImageParam2EVRELIORawImage(rawImage, evrelioRawImage);
                }
            }
            // The `as` check also matches subclasses of USEnhanceImage. The enhance copy runs only
            // when the output object is an EVRELIOEnhanceImage as well, and it sets the final
            // TransducerIndex and PaEnable.
            global::OldUSKit.OldUSKit.USEnhanceImage enhanceImg = rawImage as global::OldUSKit.OldUSKit.USEnhanceImage;
            if (enhanceImg != null)
            {
                EVRELIOEnhanceImage evrelioEnhanceImg = evrelioRawImage as EVRELIOEnhanceImage;
                if (evrelioEnhanceImg != null)
                {
                    CopyUSRawImageParam2EVRELIORawImage(enhanceImg, evrelioEnhanceImg);
                }
            }
            // Keeps a reference to the source frame, so consumers can reach fields that were not
            // copied.
            evrelioRawImage.SourceObject = rawImage;

            evrelioRawImage.IsLinear = rawImage.probeCap.GetCurrentProbe().IsLinearProbe();
            // IsColorProbe is only ever set to true here. For any other probe it keeps the default
            // of a new EVRELIORawImage.
            if (rawImage.probeCap.IsColorExProbe() || rawImage.probeCap.IsColorProbe())
            {
                evrelioRawImage.IsColorProbe = true;
            }

            // Probe data comes from the frame's own probe, not from the current device. For a mark
            // "ABC_12", the exam type is "ABC" and ProbeType stays "ABC_12".
            global::OldUSKit.OldUSKit.USProbe imageProbe = rawImage.probeCap.GetCurrentProbe();
            String examType = GetExaminationMarkFromProbe(imageProbe);
            evrelioRawImage.ProbeCap = new EVRELIOProbe(imageProbe.probeSSID , examType);
            evrelioRawImage.ProbeCap.ProbeType = imageProbe.TransducerMark();
            return evrelioRawImage;
        }
        /// <summary>
        /// Same underscore split as GetExaminationMarkFromProbe, but applied to the stored device's
        /// current sub-probe. Returns "" when there is no device, no sub-probe or no mark.
        /// </summary>
        private string GetExaminationMark()
        {
            if (currentUSDevice != null)
            {
                global::OldUSKit.OldUSKit.USProbe depthProbe = currentUSDevice.GetCurrentProbe();
                if (depthProbe != null)
                {
                    string transduerMark = depthProbe.TransducerMark();
                    if (transduerMark != null)
                    {
                        string[] markSplit = transduerMark.Split('_');
                        if (markSplit != null)
                        {
                            return markSplit.First();
                        }
                    }
                }
            }
            return "";
        }

        /*
         * 抓取图像
         */
        public void OnImageCaptured(global::OldUSKit.OldUSKit.USRawImage rawImage)
        {
            // ConvertUS2EVRELIO always returns an object or throws, so the null check below passes
            // for every converted frame.
            EVRELIORawImage evrelioRawImage = ConvertUS2EVRELIO(rawImage);
            if (evrelioRawImage != null)
            {
                // The mark comes from the current device at delivery time. It can differ from the
                // exam type in ProbeCap, which was derived from the frame's probe.
                evrelioRawImage.ExaminationMark = GetExaminationMark();
                foreach (EVRELIOInterfaces.IUSManager ob in theObservers)
                {
                    ob.OnUSImage(evrelioRawImage);
                }
            }

        }

        public void OnRefreshProbe(int probeindex) {

            // Observers are notified before currentProbe is refreshed below. An observer that
            // reads currentProbe during this call sees the previous mark and linear flag.
            foreach (EVRELIOInterfaces.IUSManager ob in theObservers)
            {
                ob.OnRefreshProbe(probeindex);
            }

            if (currentUSDevice == null)
            {
                return;
            }
            global::OldUSKit.OldUSKit.USProbe depthProbe = currentUSDevice?.GetCurrentProbe();


            // Refreshes the mark and linear flag of the existing EVRELIO probe from the newly
            // selected sub-probe. No new EVRELIOProbe is created.
            if (currentProbe != null)
            {
                currentProbe.ExaminationMark = GetExaminationMark();
                if(depthProbe != null)
                {
                    currentProbe.IsLinear = depthProbe.IsLinearProbe();
                }
            }

        }
        public void OnMiscs(Dictionary<String, Object> commands) {

            // Every observer receives the same dictionary instance, so changes one observer makes
            // are visible to the observers after it.
            foreach (EVRELIOInterfaces.IUSManager ob in theObservers)
            {
                ob.OnUSMiscs(commands);
            }

        }
        #endregion

        /// <summary>
        /// Passes the supported-probe list to USManager unchanged.
        /// </summary>
        public void RegisteSupportProbes(string[] supportProbes)
        {
            USManager.RegisteSupportProbes(supportProbes);
        }

    }
}
