// Stands for the probe settings ("controls") of the NewKit probe kit, the maker's driver kit for
// its newer probes, which no registry serves. Part of the simulated probe (see NKMonitor.cs):
// each control holds its value inside its range, a change is reported to its driver (on the next
// frame tick, as onMonitorDriverUpdated) and the frames are computed from the values.
// Controls of a probe guider (the probe's description, not a connected driver) report nowhere.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewKit.Control.Interfaces
{
    public interface IColorF0State
    {
        double F0();
    }

    public interface IPWF0State
    {
        double F0();
    }
}

namespace NewKit.NewKit
{
    using global::NewKit.Control.Interfaces;

    public class NKControl
    {
        /// <summary>The driver the control belongs to; null on a probe guider.</summary>
        internal NKDriver driver;
        internal string key;

        // The value of a control that holds one number, kept within minimum..maximum.
        protected int value;
        protected int minimum;
        protected int maximum;

        /// <summary>The object that takes new values: the control itself.</summary>
        public NKControl setter()
        {
            return this;
        }

        public bool settable()
        {
            return true;
        }

        protected void changed()
        {
            driver?.controlChanged(key);
        }

        protected void setValue(int newValue)
        {
            newValue = Math.Max(minimum, Math.Min(maximum, newValue));
            if (newValue != value)
            {
                value = newValue;
                changed();
            }
        }

        protected void setRange(int min, int max, int initial)
        {
            minimum = min;
            maximum = max;
            value = initial;
        }
    }

    /// <summary>The scan geometry; fixed by the probe.</summary>
    public class NKBaseControl : NKControl
    {
        private readonly int lines;
        private readonly int samples;
        private readonly double deadRadius;
        private readonly double scanAngle;

        internal NKBaseControl(int lines, int samples, double deadRadius, double scanAngle)
        {
            this.lines = lines;
            this.samples = samples;
            this.deadRadius = deadRadius;
            this.scanAngle = scanAngle;
        }

        public int LinePerFrame() { return lines; }
        public int SamplePerLine() { return samples; }
        /// <summary>Radius of the convex face in mm.</summary>
        public double DeadRadius() { return deadRadius; }
        /// <summary>Angle between the first and the last line, in radians.</summary>
        public double ScanAngle() { return scanAngle; }
    }

    public class NKLiveControl : NKControl
    {
        private bool isLive = true;

        public bool live() { return isLive; }

        public void setLive(bool live)
        {
            if (live != isLive)
            {
                isLive = live;
                changed();
            }
        }
    }

    /// <summary>The LIVE control of a probe on USB.</summary>
    public class NKLiveControlUSB : NKLiveControl
    {
    }

    public class NKModeControl : NKControl
    {
        private readonly List<string> modes;
        private string current;

        internal NKModeControl(List<string> modes)
        {
            this.modes = modes;
            current = modes[0];
        }

        public List<string> availableModes() { return modes; }

        internal string mode() { return current; }

        public void setMode(string mode)
        {
            if (modes.Contains(mode) && mode != current)
            {
                current = mode;
                changed();
            }
        }
    }

    public class NKGainControl : NKControl
    {
        internal NKGainControl(int min, int max, int initial) { setRange(min, max, initial); }
        public int gain() { return value; }
        public int nearGain() { return value; }
        public int minimumGain() { return minimum; }
        public int maximumGain() { return maximum; }
        public void setGain(int gain) { setValue(gain); }
    }

    public class NKZoomControl : NKControl
    {
        private readonly double[] depths;

        /// <summary>depths: the nominal depth in mm of each zoom index, deeper with a higher index.</summary>
        internal NKZoomControl(double[] depths, int initial)
        {
            this.depths = depths;
            setRange(0, depths.Length - 1, initial);
        }

        public int zoomIndex() { return value; }
        public int nearZoomIndex() { return value; }
        public int minimumZoomIndex() { return minimum; }
        public int maximumZoomIndex() { return maximum; }
        public void setZoomIndex(int zoomIndex) { setValue(zoomIndex); }
        public double nominalDepthWithZoomIndex(int zoomIndex) { return depths[Math.Max(minimum, Math.Min(maximum, zoomIndex))]; }
    }

    public class NKFocusControl : NKControl
    {
        private readonly double[] focusDepths;

        /// <summary>focusDepths: the depth in mm of each focus index.</summary>
        internal NKFocusControl(double[] focusDepths, int initial)
        {
            this.focusDepths = focusDepths;
            setRange(0, focusDepths.Length - 1, initial);
        }

        public int FocusIndex() { return value; }
        public int NearFocusIndex() { return value; }
        public int MinimumFocusIndex() { return minimum; }
        public int MaximumFocusIndex() { return maximum; }
        public void SetFocusIndex(int focusIndex) { setValue(focusIndex); }
        internal double focusDepth() { return focusDepths[value]; }
    }

    public class NKDynamicRangeControl : NKControl
    {
        internal NKDynamicRangeControl(int min, int max, int initial) { setRange(min, max, initial); }
        public int dynamicRange() { return value; }
        public int NearDynamicRange() { return value; }
        public int MinimumDynamicRange() { return minimum; }
        public int MaximumDynamicRange() { return maximum; }
        public void setDynamicRange(int dynamicRange) { setValue(dynamicRange); }
    }

    /// <summary>Depth gain (TGC): eight segments from the top to the bottom of the image.</summary>
    public class NKVGainControl : NKControl
    {
        private readonly byte[] vgains;

        internal NKVGainControl(int count, byte initial)
        {
            vgains = Enumerable.Repeat(initial, count).ToArray();
            setRange(0, 255, 0);
        }

        public List<byte> NearVGains() { return vgains.ToList(); }
        public int MinimumVGain() { return minimum; }
        public int MaximumVGain() { return maximum; }

        public void setVGain(byte vgain, int index)
        {
            if (index >= 0 && index < vgains.Length && vgains[index] != vgain)
            {
                vgains[index] = vgain;
                changed();
            }
        }
    }

    public class NKHarmonicControl : NKControl
    {
        private bool isHarmonic;
        private readonly double fundamental;
        private readonly double harmonicFrequency;

        /// <summary>Frequencies in MHz.</summary>
        internal NKHarmonicControl(double fundamental, double harmonicFrequency)
        {
            this.fundamental = fundamental;
            this.harmonicFrequency = harmonicFrequency;
        }

        public bool harmonic() { return isHarmonic; }

        public void SetHarmonic(bool harmonic)
        {
            if (harmonic != isHarmonic)
            {
                isHarmonic = harmonic;
                changed();
            }
        }

        public double frequencyWithHarmonic(bool harmonic) { return harmonic ? harmonicFrequency : fundamental; }
    }

    public class NKImageEnhanceControl : NKControl
    {
        internal NKImageEnhanceControl(int min, int max, int initial) { setRange(min, max, initial); }
        public int enhanceLevel() { return value; }
        public int MinimumEnhanceLevel() { return minimum; }
        public int MaximumEnhanceLevel() { return maximum; }
        public void setEnhanceLevel(int enhanceLevel) { setValue(enhanceLevel); }
    }

    public class NKCompoundControl : NKControl
    {
        private bool isCompound;

        public bool compound() { return isCompound; }

        public void setCompound(bool compound)
        {
            if (compound != isCompound)
            {
                isCompound = compound;
                changed();
            }
        }
    }

    public class NKTransducerControl : NKControl
    {
        private readonly string[] keys;

        /// <summary>keys: "kit.model.transducer_line" for each transducer of the probe.</summary>
        internal NKTransducerControl(string[] keys)
        {
            this.keys = keys;
            setRange(0, keys.Length - 1, 0);
        }

        public int transducerIndex() { return value; }
        public int maximumTransducerIndex() { return maximum; }
        public void setTransducerIndex(int transducerIndex) { setValue(transducerIndex); }

        public string transducerKeyWithTransducerIndex(int transducerIndex)
        {
            return transducerIndex >= 0 && transducerIndex < keys.Length ? keys[transducerIndex] : null;
        }
    }

    /// <summary>
    /// Transducer control of the flexible USB probes, whose transducers can be switched off. No
    /// simulated probe has one: it is here for NKOperateProbe's cast.
    /// </summary>
    public class NKTransducerControlUSB_Flexible : NKTransducerControl
    {
        private NKTransducerControlUSB_Flexible() : base(new string[0]) { }

        public bool[] TransducerEnable() { return new bool[0]; }
    }

    /// <summary>
    /// Transducer control of the F800 USB probes, which lists its transducers. No simulated probe
    /// has one: it is here for NKOperateProbe's cast.
    /// </summary>
    public class NKTransducerControlUSB_F800 : NKTransducerControl
    {
        public readonly List<global::NewKit.NKModel.NKTransducerInner> transducers = new List<global::NewKit.NKModel.NKTransducerInner>();

        private NKTransducerControlUSB_F800() : base(new string[0]) { }
    }

    public class NKWiFiChannelControl : NKControl
    {
        private readonly List<int> channels;

        internal NKWiFiChannelControl(List<int> channels, int initial)
        {
            this.channels = channels;
            value = initial;
        }

        public List<int> availableWiFiChannels() { return channels; }

        public void setWiFiChannel(int channel)
        {
            if (channels.Contains(channel) && channel != value)
            {
                value = channel;
                changed();
            }
        }
    }

    public class NKBuildInPAControl : NKControl
    {
        private bool enabled;

        public bool buildInPAEnabled() { return enabled; }

        public void enableBuildInPA(bool enable)
        {
            if (enable != enabled)
            {
                enabled = enable;
                changed();
            }
        }
    }

    public class NKGrayMapControl : NKControl
    {
        private readonly int[] mapTable;

        internal NKGrayMapControl(int[] mapTable) { this.mapTable = mapTable; }

        public int[] MapTable() { return mapTable; }
    }

    /// <summary>
    /// The colour/power box: lines Left..Right, samples Top..Bottom, both ends included, and the
    /// steer angle (degrees) of each steer index.
    /// </summary>
    public class NKColorPowerQuadrangleControl : NKControl
    {
        private int left, right, top, bottom, steerIndex;
        private readonly double[] steers;
        private readonly int topMargin, minHeight, maxHeight, minWidth, maxWidth;

        internal NKColorPowerQuadrangleControl(int left, int right, int top, int bottom, double[] steers,
            int topMargin, int minHeight, int maxHeight, int minWidth, int maxWidth)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
            this.steers = steers;
            this.topMargin = topMargin;
            this.minHeight = minHeight; this.maxHeight = maxHeight;
            this.minWidth = minWidth; this.maxWidth = maxWidth;
        }

        public int Left() { return left; }
        public int Right() { return right; }
        public int Top() { return top; }
        public int Bottom() { return bottom; }
        public int TopMargin() { return topMargin; }
        public int MinimumHeight() { return minHeight; }
        public int MaximumHeight() { return maxHeight; }
        public int MinimumWidth() { return minWidth; }
        public int MaximumWidth() { return maxWidth; }
        public int SteerIndex() { return steerIndex; }
        public int NearSteerIndex() { return steerIndex; }
        public int MinimumSteerIndex() { return 0; }
        public int MaximumSteerIndex() { return steers.Length - 1; }
        public double SteerForIndex(int index) { return steers[Math.Max(0, Math.Min(steers.Length - 1, index))]; }

        public void setSteerIndex(int index)
        {
            index = Math.Max(0, Math.Min(steers.Length - 1, index));
            if (index != steerIndex)
            {
                steerIndex = index;
                changed();
            }
        }

        public void setQuadrangleWithLeft(int left, int right, int top, int bottom)
        {
            if (left != this.left || right != this.right || top != this.top || bottom != this.bottom)
            {
                this.left = left; this.right = right; this.top = top; this.bottom = bottom;
                changed();
            }
        }
    }

    public class NKColorPowerGainControl : NKControl
    {
        internal NKColorPowerGainControl(int min, int max, int initial) { setRange(min, max, initial); }
        public int gain() { return value; }
        public int MinimumGain() { return minimum; }
        public int MaximumGain() { return maximum; }
        public void setGain(int gain) { setValue(gain); }
    }

    public class NKColorPowerFocusControl : NKControl
    {
        private readonly double[] focusDepths;

        internal NKColorPowerFocusControl(double[] focusDepths, int initial)
        {
            this.focusDepths = focusDepths;
            setRange(0, focusDepths.Length - 1, initial);
        }

        public int focusIndex() { return value; }
        public int MinimumFocusIndex() { return minimum; }
        public int MaximumFocusIndex() { return maximum; }
        public void setFocusIndex(int focusIndex) { setValue(focusIndex); }
        internal double focusDepth() { return focusDepths[value]; }
    }

    public class NKColorPowerPRFControl : NKControl
    {
        private readonly int[] prfs;

        /// <summary>prfs: the pulse repetition frequency in Hz of each index.</summary>
        internal NKColorPowerPRFControl(int[] prfs, int initial)
        {
            this.prfs = prfs;
            setRange(0, prfs.Length - 1, initial);
        }

        public int PRFIndex() { return value; }
        public int MinimumPRFIndex() { return minimum; }
        public int MaximumPRFIndex() { return maximum; }
        public void setPRFIndex(int prfIndex) { setValue(prfIndex); }
        internal int prf() { return prfs[value]; }
    }

    /// <summary>Wall filter index.</summary>
    public class NKColorPowerWFControl : NKControl
    {
        internal NKColorPowerWFControl(int min, int max, int initial) { setRange(min, max, initial); }
        public int wfIndex() { return value; }
        public int NearWFIndex() { return value; }
        public int MinimumWFIndex() { return minimum; }
        public int MaximumWFIndex() { return maximum; }
        public void setWFIndex(int wfIndex) { setValue(wfIndex); }
    }

    /// <summary>Centre frequency of the colour pulses (MHz); read only.</summary>
    public class NKColorF0Control : NKControl, IColorF0State
    {
        private readonly double f0;
        internal NKColorF0Control(double f0) { this.f0 = f0; }
        public double F0() { return f0; }
    }

    /// <summary>Centre frequency of the PW pulses (MHz); read only.</summary>
    public class NKPWF0Control : NKControl, IPWF0State
    {
        private readonly double f0;
        internal NKPWF0Control(double f0) { this.f0 = f0; }
        public double F0() { return f0; }
    }

    /// <summary>
    /// The PW gate: its line, its first sample and its length (volume) per index in mm. Lengths
    /// in samples follow the sample spacing of the current zoom.
    /// </summary>
    public class NKPWVolumeControl : NKControl
    {
        private readonly double[] volumesInMM;
        private readonly NKZoomControl zoom;
        private readonly int samples;
        private readonly int minStart;
        private int start;
        private int linePos;

        internal NKPWVolumeControl(double[] volumesInMM, NKZoomControl zoom, int samples, int minStart, int start, int line)
        {
            this.volumesInMM = volumesInMM;
            this.zoom = zoom;
            this.samples = samples;
            this.minStart = minStart;
            this.start = start;
            linePos = line;
            setRange(0, volumesInMM.Length - 1, 0);
        }

        public int volumeIndex() { return value; }
        public int nearVolumeIndex { get { return value; } }
        public int MinimumVolumeIndex() { return minimum; }
        public int MaximumVolumeIndex() { return maximum; }
        public void setVolumeIndex(int volumeIndex) { setValue(volumeIndex); }
        public int MinimumStartPoint() { return minStart; }
        public int startPoint() { return start; }
        public int line() { return linePos; }
        public int endPoint() { return start + (int)Math.Round(volumeInSampleForIndex(value)); }

        public double volumeInMMForIndex(int index) { return volumesInMM[Math.Max(minimum, Math.Min(maximum, index))]; }

        public double volumeInSampleForIndex(int index)
        {
            return volumeInMMForIndex(index) / (zoom.nominalDepthWithZoomIndex(zoom.zoomIndex()) / samples);
        }

        public int volumeOriginSampleForIndex(int index) { return (int)Math.Round(volumeInSampleForIndex(index)); }

        public void setStartPoint(int startPoint)
        {
            startPoint = Math.Max(minStart, startPoint);
            if (startPoint != start)
            {
                start = startPoint;
                changed();
            }
        }

        public void setLine(int line)
        {
            if (line != linePos)
            {
                linePos = line;
                changed();
            }
        }
    }

    public class NKPWGainControl : NKControl
    {
        internal NKPWGainControl(int min, int max, int initial) { setRange(min, max, initial); }
        public int gain() { return value; }
        public int MinimumGain() { return minimum; }
        public int MaximumGain() { return maximum; }
        public void setGain(int gain) { setValue(gain); }
    }

    public class NKPWFocusControl : NKControl
    {
        private readonly double[] focusDepths;

        internal NKPWFocusControl(double[] focusDepths, int initial)
        {
            this.focusDepths = focusDepths;
            setRange(0, focusDepths.Length - 1, initial);
        }

        public int focusIndex() { return value; }
        public int MinimumFocusIndex() { return minimum; }
        public int MaximumFocusIndex() { return maximum; }
        public void setFocusIndex(int focusIndex) { setValue(focusIndex); }
        internal double focusDepth() { return focusDepths[value]; }
    }

    public class NKPWDynamicRangeControl : NKControl
    {
        internal NKPWDynamicRangeControl(int min, int max, int initial) { setRange(min, max, initial); }
        public int dynamicRange() { return value; }
        public int MinimumDynamicRange() { return minimum; }
        public int MaximumDynamicRange() { return maximum; }
        public void setDynamicRange(int dynamicRange) { setValue(dynamicRange); }
    }

    public class NKPWPRFControl : NKControl
    {
        private readonly int[] prfs;

        /// <summary>prfs: the pulse repetition frequency in Hz of each index.</summary>
        internal NKPWPRFControl(int[] prfs, int initial)
        {
            this.prfs = prfs;
            setRange(0, prfs.Length - 1, initial);
        }

        public int PRFIndex() { return value; }
        public int MaximumPRFIndex() { return maximum; }
        public void setPRFIndex(int prfIndex) { setValue(prfIndex); }
        internal int prf() { return prfs[value]; }
    }

    public class NKPWSteerControl : NKControl
    {
        private readonly double[] steers;

        /// <summary>steers: the steer angle in degrees of each index.</summary>
        internal NKPWSteerControl(double[] steers)
        {
            this.steers = steers;
            setRange(0, steers.Length - 1, 0);
        }

        public int steerIndex() { return value; }
        public int MinimumSteerIndex() { return minimum; }
        public int MaximumSteerIndex() { return maximum; }
        public void setSteerIndex(int steerIndex) { setValue(steerIndex); }
        public double steerForIndex(int index) { return steers[Math.Max(minimum, Math.Min(maximum, index))]; }
    }

    /// <summary>The biopsy enhancement: the simulated frames do not show it.</summary>
    public class NKBiopsyEnhanceControl : NKControl
    {
        public void SetBiopsyEnhance(bool biopsy, double angle, double position)
        {
            changed();
        }
    }

    /// <summary>
    /// Asks the probe to read its sensor calibration block back (see NKMagneticCalibrationControl);
    /// the state turns false again once the read is done, on the next frame tick.
    /// </summary>
    public class NKMagneticReadControl : NKControl
    {
        private bool enabled;

        public bool nearMagReadEnable() { return enabled; }

        public void setMagEnableState(bool enable)
        {
            if (enable != enabled)
            {
                enabled = enable;
                changed();
            }
        }
    }

    /// <summary>
    /// The sensor calibration block (1536 bytes) kept in the probe's flash, which outlives a
    /// connection; empty until one is written. A write stores it with a version, the number of
    /// writes (2 bytes, little-endian); Remote* is the copy read back from the probe, at
    /// connection and on each MAGNETICREAD request.
    /// </summary>
    public class NKMagneticCalibrationControl : NKControl
    {
        private static byte[] flashData, flashVersion;
        private static ushort writes;

        public byte[] RemoteCalibrationDataVersion { get; private set; }
        public byte[] RemoteCalibrationData { get; private set; }

        internal NKMagneticCalibrationControl() { readFromProbe(); }

        public void setMagCalibraData(byte[] calibrationData)
        {
            flashData = (byte[])calibrationData?.Clone();
            flashVersion = BitConverter.GetBytes(++writes);
            changed();
        }

        internal void readFromProbe()
        {
            RemoteCalibrationData = (byte[])flashData?.Clone();
            RemoteCalibrationDataVersion = (byte[])flashVersion?.Clone();
        }
    }

    /// <summary>
    /// The image units (transducer tags) a multi-unit probe images with. No simulated probe has
    /// one: it is here for the casts of NKManager and NKOperateProbe.
    /// </summary>
    public class NKImageUnitCheckerControl : NKControl
    {
        private NKImageUnitCheckerControl() { }

        public List<int> nearImageUnitList() { return new List<int>(); }
        public string imageUnitKeyWithTag(int tag) { return null; }
        public void setImageUnitList(List<int> tags) { }
    }
}
