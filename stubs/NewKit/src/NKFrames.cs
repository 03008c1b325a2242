// Stands for the frame data classes of the NewKit probe kit, which no registry serves: what the
// driver delivers with each frame (NKRawImage and its blocks), plainly, with the fields TorriLin
// reads.
using System;
using System.Collections.Generic;

namespace NewKit.NewKit
{
    public class NKRawImage
    {
        /// <summary>The frame's blocks: "b_data" (NKBData) always; "color_data", "power_data", "pw_data", "miscs" by mode.</summary>
        public Dictionary<string, object> raws = new Dictionary<string, object>();
        public DateTime time;
    }

    /// <summary>B-mode block: linePerFrame lines of samplePerLine samples, line after line.</summary>
    public class NKBData
    {
        public byte[] data;
        public byte[] enhData;
        public int[] grayMap;
        public bool isEnhanceImaging;
        public int ZoomIndex;
        public int linePerFrame;
        public int samplePerLine;
        /// <summary>Radius of the convex face, mm.</summary>
        public double deadRadius;
        /// <summary>Angle from the first to the last line, radians.</summary>
        public double scanAngle;
        /// <summary>Samples per second of the delivered samples; one sample is 780000 / sampleRate mm.</summary>
        public double sampleRate;
        public int involvedSample;
        /// <summary>Depth of the last sample, mm.</summary>
        public double nominalDepth;
        /// <summary>MHz.</summary>
        public double frequency;
        public int gain;
        public bool PaEnabled;
        public bool harmonic;
        /// <summary>Focus depths, mm.</summary>
        public List<double> focuses;
        public int enhanceLevel;
        public int dynamicRange;
    }

    /// <summary>
    /// The colour box of a colour or power block: lines lineStart..lineEnd by samples
    /// sampleStart..sampleEnd (both ends included), line after line, with the settings it was
    /// made with.
    /// </summary>
    public class NKFlowBoxData
    {
        public byte[] rawData;
        public byte[] data;
        public int sampleStart;
        public int sampleEnd;
        public int lineStart;
        public int lineEnd;
        /// <summary>Degrees.</summary>
        public double steerDegree;
        public int gain;
        /// <summary>mm.</summary>
        public double[] focuses;
        /// <summary>Hz.</summary>
        public int PRF;
        /// <summary>MHz.</summary>
        public double f0;
        public int WFIndex;
    }

    /// <summary>Colour block: each byte a signed velocity (toward the probe positive), 127 at the Nyquist limit.</summary>
    public class NKColorData : NKFlowBoxData
    {
    }

    /// <summary>Power block: each byte the flow signal power, 0..255.</summary>
    public class NKPowerData : NKFlowBoxData
    {
    }

    /// <summary>
    /// PW block: the gate (line, samples sampleStart..sampleEnd) and its spectrum and sound:
    /// waveData (and rawData) the spectrum lines since the last frame, 128 bytes each, 96 lines
    /// with 0xFF filler, waveSampleRate lines a second (see NKPWMaker); audioData 16-bit stereo PCM at
    /// audioSampleRate.
    /// </summary>
    public class NKPWData
    {
        public byte[] rawData;
        public int line;
        public int sampleStart;
        public int sampleEnd;
        public int VolumeIndex;
        public double volumeInMM;
        public double steerDegree;
        public int gain;
        public double[] focuses;
        public int PRF;
        public double f0;
        public int audioSampleRate;
        public byte[] audioData;
        public byte[] waveData;
        public int waveSampleRate;
    }
}
