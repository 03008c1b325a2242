// Stand-in for the old probe kit's drivers (OldUSKit.dll). A driver talked to one connected old
// probe; that hardware is a device, so these drivers hold the values set on them, kept within the
// ranges of the probe's tables (ProbeTable.cs), and the simulated probe's driver (see USManager)
// computes its frames from them: the phantom, flow and PW spectrum of the simulated NewKit probe
// (stubs/NewKit NKFrameMaker, NKPWMaker), seen with this probe's lines, fan and depth.
using System;
using System.Linq;
using NewKit.NewKit;
using USModels;

namespace OldUSKit.OldUSKit
{
    public class USDriver
    {
        public USProbe theProbe;
        protected ProbeMode mode = ProbeMode.M_2D;
        // Gain within the range the program keeps (30-105); a connected probe starts live.
        protected int gain = 80, zoom, wifiChannel;
        protected bool live = true;

        public USDriver(USProbe probe) { theProbe = probe; }

        protected static int Clamp(int v, int min, int max) => Math.Max(min, Math.Min(max, v));

        public ProbeMode GetMode() => mode;
        public void SetMode(ProbeMode newMode) { mode = newMode; }
        public bool IsLive() => live;
        public void ToggleLive() { live = !live; }
        public int GetGain() => gain;
        public void SetGain(int g) { gain = Clamp(g, 30, 105); }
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

        /// <summary>The echo lines at the zoom's depth, gain, depth gains, focus and dynamic range.</summary>
        internal NKBData MakeBData()
        {
            USProbe probe = theProbe.GetCurrentProbe();
            USProbe.IMAGING_PARAMETER p = probe.imagingParameter;
            double[] focusTable = ((USEnhanceProbe)probe).enhanceParameter.focusPos;
            int z = zoom;
            var b = new NKBData
            {
                linePerFrame = p.lineCount, samplePerLine = p.sampleCount, deadRadius = p.deadRegion, scanAngle = p.sectorAngle,
                ZoomIndex = z, nominalDepth = p.namicDepth[z], gain = gain, dynamicRange = dynamicRange
            };
            NKFrameMaker.FillBData(b, vgain.Select(v => (byte)v).ToList(), focusTable[Clamp(focusPos, 0, focusTable.Length - 1)]);
            return b;
        }

        /// <summary>The frame the probe sends now: B mode.</summary>
        internal virtual USRawImage CaptureImage()
        {
            DateTime time = DateTime.Now;
            return Fill(new USEnhanceImage(), MakeBData(), time);
        }

        protected USEnhanceImage Fill(USEnhanceImage image, NKBData b, DateTime time)
        {
            image.rawData = b.data;
            image.timeCap = time;
            image.gain = b.gain;
            image.zoom = b.ZoomIndex;
            image.probeCap = theProbe;
            image.harmonic = harmonic;
            image.enhanceLevel = enhanceLevel;
            image.dynamicRange = b.dynamicRange;
            image.focusPos = focusPos;
            return image;
        }
    }

    /// <summary>Driver of the older colour probes (USColorProbe): box and gate set directly.</summary>
    public class USColorDriver : USEnhanceDriver
    {
        protected int bcGain = 80, bcLineStart, bcLineEnd, bcStartPoint, bcVolume, bcSteer;
        protected int bdGain = 80, bdLinePos, bdStartPoint, bdVolume = 64, bdSteer, bdAngle;
        protected int bcFocusPos, bdFocusPos, bdDynamicRange = 50;
        private readonly NKPWMaker pwMaker = new NKPWMaker();
        private byte[] waveHistory = new byte[0];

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

        /// <summary>
        /// The frame the probe sends now: with the B lines, in M_COLOR the flow in the colour box
        /// (16 measured lines and all lines), in M_PDI its power, in M_PW the spectrum and sound at
        /// the gate; the PRF is the zoom's.
        /// </summary>
        internal override USRawImage CaptureImage()
        {
            DateTime time = DateTime.Now;
            ProbeMode frameMode = mode;
            NKBData b = MakeBData();
            IMAGING_COLOR_PARAMETER c = ((USColorProbe)theProbe.GetCurrentProbe()).colorParameter;
            int prf = c.PRF[b.ZoomIndex], left = bcLineStart, right = bcLineEnd, top = bcStartPoint, bottom = bcStartPoint + bcVolume;
            int[] lines = Enumerable.Range(0, 16).Select(k => left + k * (right - left) / 15).ToArray();
            switch (frameMode)
            {
                case ProbeMode.M_COLOR:
                    sbyte[] flow = NKFrameMaker.Flow(b, left, right, top, bottom, bcSteer, prf, c.f0, 0, time).Select(v => (sbyte)NKFrameMaker.ColorByte(v, bcGain)).ToArray();
                    return Fill(new USColorImage { rawColor = new USRawColor
                    {
                        colorData = Sent(flow, lines, left, bottom - top + 1), interpolatedColorData = flow, lines = lines, sampleStart = top, sampleEnd = bottom,
                        lineStart = left, lineEnd = right, steerDegree = bcSteer, gain = bcGain, focusPos = bcFocusPos
                    } }, b, time);
                case ProbeMode.M_PDI:
                    byte[] power = NKFrameMaker.Flow(b, left, right, top, bottom, bcSteer, prf, c.f0, 0, time).Select(v => NKFrameMaker.PowerByte(v, bcGain)).ToArray();
                    return Fill(new USPowerImage { rawPower = new USRawPower
                    {
                        powerData = Sent(power, lines, left, bottom - top + 1), interpolatedPowerData = power, lines = lines, sampleStart = top, sampleEnd = bottom,
                        lineStart = left, lineEnd = right, steerDegree = bcSteer, gain = bcGain, focusPos = bcFocusPos
                    } }, b, time);
                case ProbeMode.M_PW:
                    return Fill(new USPWImage { rawPW = MakePW(b, prf, c.f0, time) }, b, time);
            }
            return Fill(new USEnhanceImage(), b, time);
        }

        /// <summary>The box lines (of height samples each) that the probe measures; it fills in the lines between.</summary>
        private static T[] Sent<T>(T[] box, int[] lines, int left, int height)
        {
            return lines.SelectMany(l => box.Skip((l - left) * height).Take(height)).ToArray();
        }

        /// <summary>
        /// The spectrum and sound at the gate since the last frame; the spectrum lines (without
        /// the 0xFF filler), one every 16 pulses as the old kit's readers take them, also join the last
        /// 4 s of spectrum, which the probe sends for display.
        /// </summary>
        private USRawPw MakePW(NKBData b, int prf, double f0, DateTime time)
        {
            NKPWData pw = pwMaker.MakePWData(b, bdLinePos, bdStartPoint, bdStartPoint + bdVolume, bdSteer, prf, bdGain, bdDynamicRange, f0, time, 16);
            byte[] lines = Enumerable.Range(0, pw.waveData.Length / 128).Where(l => pw.waveData[l * 128] != 0xFF).SelectMany(l => pw.waveData.Skip(l * 128).Take(128)).ToArray();
            int window = pw.waveSampleRate * 4 * 128, added = Math.Min(window, lines.Length);
            var history = new byte[window];
            if (waveHistory.Length == window)
            {
                Array.Copy(waveHistory, added, history, 0, window - added);
            }
            Array.Copy(lines, lines.Length - added, history, window - added, added);
            waveHistory = history;
            return new USRawPw
            {
                pwData = pw.rawData, pwAudioData = pw.audioData, pwWaveData = history, audioSampleRate = pw.audioSampleRate, pwLineCount = window / 128, pwLineLength = 128,
                linePos = bdLinePos, sampleStart = bdStartPoint, sampleEnd = bdStartPoint + bdVolume, sampleVolume = bdVolume,
                steerDegree = bdSteer, angle = bdAngle, gain = bdGain, focusPos = bdFocusPos
            };
        }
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
