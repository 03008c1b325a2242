// Stand-in for the old probe kit's frame data classes (OldUSKit.dll): plain data that the old
// driver filled and that OldReportLoader rebuilds from saved exams.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OldUSKit.OldUSKit
{
    public class USRawImage
    {
        public byte[] rawData;
        public DateTime timeCap;
        public int gain;
        public int zoom;
        public USProbe probeCap;

        /// <summary>The probe's nominal depth (mm) at this frame's zoom.</summary>
        public double NominalDepth => probeCap.imagingParameter.namicDepth[zoom];

        /// <summary>The probe's grey map, one output level for each of the 256 input levels.</summary>
        public int[] GetMapTableArr() => probeCap.imagingParameter.mapTable.Select(v => (int)v).ToArray();
    }

    public class USEnhanceImage : USRawImage
    {
        public bool harmonic;
        public int enhanceLevel;
        public int dynamicRange;
        public int focusPos;

        /// <summary>The focus depths (mm) of this frame: the probe's focus at index focusPos.</summary>
        public double[] FocusList()
        {
            double[] table = (probeCap as USEnhanceProbe)?.enhanceParameter.focusPos;
            if (table == null)
            {
                return new double[0];
            }
            return new[] { table[Math.Max(0, Math.Min(focusPos, table.Length - 1))] };
        }
    }

    public class USRawBMSample
    {
        public DateTime timeCap;
        public int sampleline;
        public byte[] sampleData;

        public USRawBMSample(byte[] sample, int line, DateTime time)
        {
            timeCap = time;
            sampleline = line;
            sampleData = sample;
        }
    }

    public class USRawBM
    {
        public List<USRawBMSample> bmRawLines = new List<USRawBMSample>();
    }

    public class USBMImage : USRawImage
    {
        public USRawBM rawBM;
    }

    public class USBMEnhanceImage : USEnhanceImage
    {
        public USRawBM rawBM;
    }

    public class USRawColor
    {
        public sbyte[] colorData;
        public sbyte[] interpolatedColorData;
        public int sampleStart, sampleEnd, steerDegree, gain, focusPos, lineStart, lineEnd;
        public int[] lines = new int[16];
    }

    public class USRawExColor
    {
        public byte[] rawColorData;
        public sbyte[] procedColorData;
        public int sampleStart, sampleEnd, steerDegree, lineStart, lineEnd, gain, focusPos, PRF, WFIndex;
        public float f0;
    }

    public class USRawPower
    {
        public byte[] powerData;
        public byte[] interpolatedPowerData;
        public int sampleStart, sampleEnd, steerDegree, gain, focusPos, lineStart, lineEnd;
        public int[] lines = new int[16];
    }

    public class USRawExPower
    {
        public byte[] rawPowerData;
        public byte[] procedPowerData;
        public int sampleStart, sampleEnd, steerDegree, lineStart, lineEnd, gain, focusPos, PRF, WFIndex;
        public float f0;
    }

    public class USRawPw
    {
        public byte[] pwData, pwAudioData, pwWaveData;
        public int steerDegree, linePos, sampleStart, sampleEnd, sampleVolume, angle, gain, focusPos;
        public int audioSampleRate, pwLineCount, pwLineLength;
    }

    public class USRawExPw : USRawPw
    {
        public int PRF, wavePRF;
        public float f0;
    }

    public class USColorImage : USEnhanceImage { public USRawColor rawColor; }
    public class USColorExImage : USEnhanceImage { public USRawExColor rawColor; }
    public class USPowerImage : USEnhanceImage { public USRawPower rawPower; }
    public class USPowerExImage : USEnhanceImage { public USRawExPower rawPower; }
    public class USPWImage : USEnhanceImage { public USRawPw rawPW; public int BaseLineIndex; }
    public class USPWExImage : USEnhanceImage { public USRawExPw rawPW; public int BaseLineIndex; }

    /// <summary>Dual B image: the left and right halves.</summary>
    public class USBBImage : USEnhanceImage
    {
        public USRawImage LImage;
        public USRawImage RImage;
    }
}

namespace OldUSKit.USImages
{
    public class USBCDImage : global::OldUSKit.OldUSKit.USEnhanceImage
    {
        public global::OldUSKit.OldUSKit.USColorExImage ColorExImage;
        public global::OldUSKit.OldUSKit.USPWExImage PWExImage;
    }
}
