// Stand-in for the old probe kit's drivers (OldUSKit.dll). A driver talked to one connected old
// probe; that hardware is not here, so these drivers only hold the values set on them, kept within
// the ranges of the probe's tables (ProbeTable.cs).
using System;
using USModels;

namespace OldUSKit.OldUSKit
{
    public class USDriver
    {
        public USProbe theProbe;
        protected ProbeMode mode = ProbeMode.M_2D;
        protected int gain = 128, zoom, wifiChannel;
        protected bool live;

        public USDriver(USProbe probe) { theProbe = probe; }

        protected static int Clamp(int v, int min, int max) => Math.Max(min, Math.Min(max, v));

        public ProbeMode GetMode() => mode;
        public void SetMode(ProbeMode newMode) { mode = newMode; }
        public bool IsLive() => live;
        public void ToggleLive() { live = !live; }
        public int GetGain() => gain;
        public void SetGain(int g) { gain = Clamp(g, 0, 255); }
        public void IncGain() => SetGain(gain + 4);
        public void DecGain() => SetGain(gain - 4);
        public int GetZoom() => zoom;
        public void SetZoom(int z) { zoom = Clamp(z, 0, 3); }
        public void IncZoom() => SetZoom(zoom + 1);
        public void DecZoom() => SetZoom(zoom - 1);
        public void SetWifiChannel(int channel) { wifiChannel = channel; }
    }

    public class USEnhanceDriver : USDriver
    {
        protected int dynamicRange = 60, enhanceLevel, focusPos, acousticalPower = 100;
        protected bool harmonic, compound;
        protected readonly int[] vgain = { 127, 127, 127, 127, 127, 127, 127, 127 };

        public USEnhanceDriver(USProbe probe) : base(probe) { }

        private USEnhanceProbe EnhanceProbe => theProbe?.GetCurrentProbe() as USEnhanceProbe;

        public int GetDynamicRange() => dynamicRange;
        public void SetDynamicRange(int dr) { dynamicRange = dr; }
        public int GetEnhanceLevel() => enhanceLevel;
        public void SetEnhanceLevel(int level) { enhanceLevel = level; }
        public int GetFocusPos() => focusPos;
        public void SetFocusPos(int pos) { focusPos = pos; }
        public bool isHarmonicAvailable() => EnhanceProbe?.enhanceParameter.harmonicFrequency > 0;
        public bool GetHarmonic() => harmonic;
        public void SetHarmonic(bool h) { harmonic = h && isHarmonicAvailable(); }
        public void SetCompound(bool c) { compound = c; }
        public int GetVGain(int index) => vgain[index];
        public void SetVGain(int value, int index) { vgain[index] = Clamp(value, 0, 255); }
        public int getAcousticalPower() => acousticalPower;
        public void setAcousticalPower(int power) { acousticalPower = Clamp(power, 0, 100); }
    }

    /// <summary>Driver of the older colour probes (USColorProbe): box and gate set directly.</summary>
    public class USColorDriver : USEnhanceDriver
    {
        protected int bcGain = 100, bcLineStart, bcLineEnd, bcStartPoint, bcVolume, bcSteer;
        protected int bdGain = 100, bdLinePos, bdStartPoint, bdVolume = 64, bdSteer, bdAngle;
        protected int bcFocusPos, bdFocusPos, bdDynamicRange = 50;

        public USColorDriver(USProbe probe) : base(probe)
        {
            int lines = probe?.imagingParameter.lineCount ?? 128, samples = probe?.imagingParameter.sampleCount ?? 512;
            bcLineStart = lines / 4; bcLineEnd = lines * 3 / 4; bcStartPoint = samples / 4; bcVolume = samples / 4;
            bdLinePos = lines / 2; bdStartPoint = samples / 3;
        }

        public int GetBCGain() => bcGain;
        public void SetBCGain(int g) { bcGain = Clamp(g, 0, 200); }
        public int GetBDGain() => bdGain;
        public void SetBDGain(int g) { bdGain = Clamp(g, 0, 200); }
        public int GetBCLineStart() => bcLineStart;
        public int GetBCLineEnd() => bcLineEnd;
        public int GetBCStartPoint() => bcStartPoint;
        public int GetBCVolume() => bcVolume;
        public (int, int) SetBCLines(int start, int end) { bcLineStart = start; bcLineEnd = end; return (start, end); }
        public (int, int) SetBCSample(int start, int volume) { bcStartPoint = start; bcVolume = volume; return (start, start + volume); }
        public int GetBCSteer() => bcSteer;
        public void SetBCSteer(int angle) { bcSteer = angle; }
        public int GetBDSteer() => bdSteer;
        public void SetBDSteer(int angle) { bdSteer = angle; }
        public int GetBDLinePos() => bdLinePos;
        public int SetBDLinePos(int linePos) { bdLinePos = linePos; return linePos; }
        public int GetBDStartPoint() => bdStartPoint;
        public int GetBDVolume() => bdVolume;
        public int GetBDVolumeInSample() => bdVolume;
        public (int, int) SetBDSample(int start, int volume) { bdStartPoint = start; bdVolume = volume; return (start, start + volume); }
        public int GetBDAngle() => bdAngle;
        public void SetBDAngle(int angle) { bdAngle = angle; }
        public void SetBCFocusPos(int pos) { bcFocusPos = pos; }
        public void SetBDFocusPos(int pos) { bdFocusPos = pos; }
        public void SetBDDynamicRange(int dr) { bdDynamicRange = dr; }
    }

    /// <summary>Driver of the colour-ex probes: steer, PRF, wall filter and gate size are table indices.</summary>
    public class USColorExDriver : USEnhanceDriver
    {
        protected int bcGain = 100, bcLineStart, bcLineEnd, bcStartPoint, bcVolume, bcSteerIndex, bcPRFIndex, bcWFIndex;
        protected int bdGain = 100, bdLinePos, bdStartPoint, bdVolumeIndex, bdSteerIndex, bdPRFIndex, bdAngle;
        protected int bcFocusPos, bdFocusPos, bdDynamicRange = 50, darkPassGate;
        protected bool bcSimplify, darkPassFilter;

        public USColorExDriver(USProbe probe) : base(probe)
        {
            int lines = probe?.imagingParameter.lineCount ?? 128, samples = probe?.imagingParameter.sampleCount ?? 512;
            bcLineStart = lines / 4; bcLineEnd = lines * 3 / 4; bcStartPoint = samples / 4; bcVolume = samples / 4;
            bdLinePos = lines / 2; bdStartPoint = samples / 3;
        }

        public USColorExProbe theColorProbe() => theProbe?.GetCurrentProbe() as USColorExProbe;
        private USColorExProbe.IMAGING_COLOR_EX_PARAMETER Param => theColorProbe()?.colorParameter ?? new USColorExProbe.IMAGING_COLOR_EX_PARAMETER();

        public int GetBCGain() => bcGain;
        public void SetBCGain(int g) { bcGain = Clamp(g, 0, 200); }
        public int GetBDGain() => bdGain;
        public void SetBDGain(int g) { bdGain = Clamp(g, 0, 200); }
        public int GetBCLineStart() => bcLineStart;
        public int GetBCLineEnd() => bcLineEnd;
        public int GetBCStartPoint() => bcStartPoint;
        public int GetBCVolume() => bcVolume;

        public (int, int) SetBCLines(int start, int end, bool isMoving)
        {
            if (end - start < Param.bcMinLineCount) end = start + Param.bcMinLineCount;
            if (end - start > Param.bcMaxLineCount) end = start + Param.bcMaxLineCount;
            bcLineStart = start; bcLineEnd = end;
            return (start, end);
        }

        public (int, int) SetBCSample(int start, int volume, bool isMoving)
        {
            bcStartPoint = start; bcVolume = Clamp(volume, Param.bcMinVolume, Math.Max(Param.bcMinVolume, Param.bcMaxVolume));
            return (start, start + bcVolume);
        }

        public int GetBCSteerLevels() => Param.bcSteerLevel;
        public int GetBCSteerIndex() => bcSteerIndex;
        public void SetBCSteerIndex(int index) { bcSteerIndex = index; }
        public int GetBCSteer() => Param.bcSteerAngle[bcSteerIndex];
        public int GetBCPRFIndex() => bcPRFIndex;
        public void setBCPRFIndex(int index) { bcPRFIndex = index; }
        public int GetBCWFLevels() => Param.bcWFLevel;
        public int GetBCWFIndex() => bcWFIndex;
        public void setBCWFIndex(int index) { bcWFIndex = index; }
        public void setBCSimplify(bool enable) { bcSimplify = enable; }
        public void setBCDarkPassFilter(bool enable, int gate) { darkPassFilter = enable; darkPassGate = gate; }
        public void SetBCFocusPos(int pos) { bcFocusPos = pos; }

        public int getBDSteerLevels() => Param.bdSteerLevel;
        public int getBDSteerIndex() => bdSteerIndex;
        public void SetBDSteerIndex(int index) { bdSteerIndex = index; }
        public int getBDSteer() => Param.bdSteerAngle[bdSteerIndex];
        public int GetBDPRFIndex() => bdPRFIndex;
        public void SetBDPRFIndex(int index) { bdPRFIndex = index; }
        public int GetBDVolumeLeves() => Param.bdVolumeLevel;
        public int GetBDVolumeIndex() => bdVolumeIndex;
        public void SetBDVolumeIndex(int index) { bdVolumeIndex = index; }
        public int GetBDVolume() => Param.bdVolume[bdVolumeIndex];
        public int GetBDVolumeInBScan() => Param.bdVolume[bdVolumeIndex];
        public int GetBDLinePos() => bdLinePos;
        public int SetBDLinePos(int linePos) { bdLinePos = linePos; return linePos; }
        public int GetBDStartPoint() => bdStartPoint;
        public (int, int) SetBDStartPoint(int start) { bdStartPoint = start; return (start, start + GetBDVolume()); }
        public int GetBDAngle() => bdAngle;
        public void SetBDAngle(int angle) { bdAngle = angle; }
        public void SetBDFocusPos(int pos) { bdFocusPos = pos; }
        public void SetBDDynamicRange(int dr) { bdDynamicRange = dr; }
    }

    /// <summary>Driver of the two-transducer probes (USDTColorExProbe).</summary>
    public class USDTColorExDriver : USColorExDriver
    {
        public int destTransducerIndex;

        public USDTColorExDriver(USProbe probe) : base(probe) { }

        public void setTransducerIndex(int index)
        {
            destTransducerIndex = index;
            (theProbe as USDTColorExProbe)?.switchTransducer(index);
        }
    }

    public class USPAColorExDriver : USColorExDriver
    {
        private bool pa;

        public USPAColorExDriver(USProbe probe) : base(probe) { }

        public bool IsPAEnable() => pa;
        public void enablePA(bool enable) { pa = enable; (theProbe.GetCurrentProbe() as USPAColorExProbe)?.setIsPAEnabled(enable); }
    }

    public class USDTPAColorExDriver : USDTColorExDriver
    {
        private bool pa;

        public USDTPAColorExDriver(USProbe probe) : base(probe) { }

        public bool IsPAEnabled() => pa;
        public void enablePA(bool enable) { pa = enable; (theProbe.GetCurrentProbe() as USPAColorExProbe)?.setIsPAEnabled(enable); }
    }

    /// <summary>Driver of the USB probes (USUsbProbe).</summary>
    public class USUsbDriver : USColorExDriver
    {
        public USUsbDriver(USProbe probe) : base(probe) { }
    }

    public class USUsbXDriver : USUsbDriver
    {
        private bool pa;

        public USUsbXDriver(USProbe probe) : base(probe) { }

        public void SwitchTransducer(int index) { (theProbe as USDTColorExProbe)?.switchTransducer(index); }
        public bool isPAEnable() => pa;
        public void enablePA(bool enable) { pa = enable; }
    }

    public class USUsbPADriver : USUsbDriver
    {
        private bool pa;

        public USUsbPADriver(USProbe probe) : base(probe) { }

        public bool isPAEnable() => pa;
        public void enablePA(bool enable) { pa = enable; }
    }
}
