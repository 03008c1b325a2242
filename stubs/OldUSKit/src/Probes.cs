// Stand-in for the old probe kit's probe classes (OldUSKit.dll): what a kind of old probe can do
// and its imaging parameters. Each model's own class (ProbeTable.cs) picks the kind and gives its
// transducer shape and centre frequency; the parameters below are worked out from those.
using System;
using System.Linq;
using USModels;

namespace OldUSKit.OldUSKit
{
    public class USProbe
    {
        public class IMAGING_PARAMETER
        {
            public double deadRegion;   // mm from the scan apex to the probe face
            public double sectorAngle;  // radians; a linear probe is a long radius with a small angle
            public bool isLinear;
            public int lineCount = 128;
            public int sampleCount = 512;
            public int[] usingSample = new int[4];
            public double[] namicDepth = new double[4];  // nominal depth (mm) per zoom
            public uint[] mapTable = new uint[256];
            public int[] abstractRate = new int[4];     // sample decimation per zoom
            public double originSampleRate = 40e6;      // Hz

            public double sampleRate(int zoom) => originSampleRate / abstractRate[zoom];
        }

        public string probeSSID;
        public string probeSN;
        public string probeType;
        public IMAGING_PARAMETER imagingParameter = new IMAGING_PARAMETER();
        protected readonly string mark;
        protected readonly double frequency;
        private readonly bool is5G;

        /// <summary>
        /// shape: 'L' linear (38 mm), 'C' convex (R60, 60°), 'M' micro-convex (R20, 90°),
        /// 'P' phased (90°), 'E' endocavity (R10, 130°); mhz: centre frequency.
        /// </summary>
        protected USProbe(string ssid, string model, char shape, double mhz, bool is5G = false)
        {
            probeSSID = ssid;
            probeSN = ssid?.Split(' ').Skip(1).FirstOrDefault() ?? "";
            probeType = model;
            mark = model;
            frequency = mhz;
            this.is5G = is5G;
            var p = imagingParameter;
            int[] rates;
            switch (shape)
            {
                case 'L': p.isLinear = true; p.sectorAngle = 2 * Math.PI / 180; p.deadRegion = 38 / p.sectorAngle; rates = new[] { 3, 4, 6, 8 }; break;
                case 'M': p.deadRegion = 20; p.sectorAngle = Math.PI / 2; rates = new[] { 6, 8, 12, 16 }; break;
                case 'P': p.deadRegion = 1; p.sectorAngle = Math.PI / 2; rates = new[] { 10, 14, 18, 24 }; break;
                case 'E': p.deadRegion = 10; p.sectorAngle = 130 * Math.PI / 180; rates = new[] { 4, 6, 8, 10 }; break;
                default: p.deadRegion = 60; p.sectorAngle = Math.PI / 3; rates = new[] { 8, 12, 16, 20 }; break;
            }
            for (int z = 0; z < 4; z++)
            {
                p.abstractRate[z] = rates[z];
                p.usingSample[z] = p.sampleCount;
                p.namicDepth[z] = Math.Round(p.sampleCount * 780000 / p.sampleRate(z));
            }
            for (int i = 0; i < 256; i++)
            {
                p.mapTable[i] = (uint)i;
            }
        }

        public virtual USProbe GetCurrentProbe() => this;
        public virtual string TransducerMark() => mark;
        public virtual bool buildInPAFunction() => false;
        public bool IsLinearProbe() => imagingParameter.isLinear;
        public bool IsEnhanceProbe() => this is USEnhanceProbe;
        public bool IsColorProbe() => this is USColorProbe;
        public bool IsColorExProbe() => this is USColorExProbe;
        public bool Is5GProbe() => is5G;
        public int LineCount() => imagingParameter.lineCount;
        public int SampleCount() => imagingParameter.sampleCount;
        public virtual IMAGING_PARAMETER getImagingParameterWithZoom(int zoom) => imagingParameter;
    }

    /// <summary>B-mode only.</summary>
    public class USGeneralProbe : USProbe
    {
        protected USGeneralProbe(string ssid, string model, char shape, double mhz, bool is5G = false)
            : base(ssid, model, shape, mhz, is5G) { }
    }

    /// <summary>B-mode with harmonic, focus, dynamic range and enhancement.</summary>
    public class USEnhanceProbe : USGeneralProbe
    {
        public class ENHANCE_PARAMETER
        {
            public double frequency;          // MHz
            public double harmonicFrequency;  // MHz
            internal double[] focusPos = new double[8];  // mm, by focus index
        }

        public ENHANCE_PARAMETER enhanceParameter = new ENHANCE_PARAMETER();

        protected USEnhanceProbe(string ssid, string model, char shape, double mhz, bool is5G = false)
            : base(ssid, model, shape, mhz, is5G)
        {
            enhanceParameter.frequency = mhz;
            enhanceParameter.harmonicFrequency = mhz * 1.5;
            double deepest = imagingParameter.namicDepth.Max();
            for (int i = 0; i < 8; i++)
            {
                enhanceParameter.focusPos[i] = Math.Round(deepest * (i + 1) / 10);
            }
        }
    }

    /// <summary>The older colour probes: colour, power and PW with per-zoom PRF.</summary>
    public class USColorProbe : USEnhanceProbe
    {
        public IMAGING_COLOR_PARAMETER colorParameter = new IMAGING_COLOR_PARAMETER();

        protected USColorProbe(string ssid, string model, char shape, double mhz, bool is5G = false)
            : base(ssid, model, shape, mhz, is5G)
        {
            var c = colorParameter;
            c.focusCount = 8;
            c.focusPos = enhanceParameter.focusPos.ToArray();
            c.PRF = imagingParameter.isLinear ? new[] { 5000, 4000, 3000, 2500 } : new[] { 4000, 3000, 2000, 1500 };
            c.f0 = mhz * 0.8;
            c.audioSampleRate = 8000;
            c.pwVolumeStep = 8;
            c.pwVolumeSampleCnt = Enumerable.Range(1, 16).Select(i => i * 8).ToArray();
            c.bdWaveDiv = 4;
            c.bcHarmonicAvailable = true;
        }
    }

    /// <summary>The colour-ex probes: box, gate, steer, PRF and wall filter chosen from tables.</summary>
    public class USColorExProbe : USEnhanceProbe
    {
        public class IMAGING_COLOR_EX_PARAMETER
        {
            public int bcMinLineCount = 16, bcMaxLineCount = 64, bcMinVolume, bcMaxVolume;
            public double[] bcFocusPos = new double[16];
            public int bcPRFLevel = 8, bcWFLevel = 4, bcSteerLevel, bdPRFLevel = 8, bdSteerLevel, bdVolumeLevel = 8;
            public int[] bcPRF = new int[16], bdPRF = new int[16];
            public int[] bcSteerAngle = new int[9], bdSteerAngle = new int[9];
            public int[] bdVolume = new int[16];
            public float bcF0, bdF0;
        }

        public IMAGING_COLOR_EX_PARAMETER colorParameter = new IMAGING_COLOR_EX_PARAMETER();

        protected USColorExProbe(string ssid, string model, char shape, double mhz, bool is5G = false)
            : base(ssid, model, shape, mhz, is5G)
        {
            var c = colorParameter;
            c.bcMinVolume = imagingParameter.sampleCount / 16;
            c.bcMaxVolume = imagingParameter.sampleCount / 2;
            enhanceParameter.focusPos.CopyTo(c.bcFocusPos, 0);
            for (int i = 0; i < 16; i++)
            {
                c.bcPRF[i] = c.bdPRF[i] = 500 * (i + 1);
                c.bdVolume[i] = 4 * (i + 1);
            }
            // Linear probes steer the box and gate; the others have one straight-ahead steer.
            int[] steers = imagingParameter.isLinear ? new[] { 0, 10, 20, -20, -10 } : new[] { 0 };
            c.bcSteerLevel = c.bdSteerLevel = steers.Length;
            steers.CopyTo(c.bcSteerAngle, 0);
            steers.CopyTo(c.bdSteerAngle, 0);
            c.bcF0 = c.bdF0 = (float)(mhz * 0.8);
        }

        public int GetBCPRFLevel() => colorParameter.bcPRFLevel;
        public int GetBDPRFLevel() => colorParameter.bdPRFLevel;
        public int GetBCSteer(int index) => colorParameter.bcSteerAngle[index];
        public int GetBDSteer(int index) => colorParameter.bdSteerAngle[index];
        public USColorExProbe duplicate() => (USColorExProbe)MemberwiseClone();
    }

    /// <summary>
    /// Two transducers in one probe (a convex head and a linear head, or two linear heads).
    /// The imaging facts are those of the selected head.
    /// </summary>
    public class USDTColorExProbe : USColorExProbe
    {
        private class Head : USColorExProbe
        {
            public Head(string ssid, string mark, char shape, double mhz) : base(ssid, mark, shape, mhz) { }
        }

        public int transducerIndex;
        public USColorExProbe currentProbe;
        private readonly USColorExProbe[] heads;

        protected USDTColorExProbe(string ssid, string model, char shapeA, double mhzA, char shapeB, double mhzB, bool is5G = false)
            : base(ssid, model, shapeA, mhzA, is5G)
        {
            heads = new USColorExProbe[] { new Head(ssid, model + "-" + shapeA, shapeA, mhzA), new Head(ssid, model + "-" + shapeB, shapeB, mhzB) };
            foreach (var head in heads)
            {
                head.probeType = model;
            }
            switchTransducer(0);
        }

        /// <summary>Index 0 selects the first head, any other index the second.</summary>
        public void switchTransducer(int index)
        {
            transducerIndex = index;
            currentProbe = heads[index == 0 ? 0 : 1];
            imagingParameter = currentProbe.imagingParameter;
            enhanceParameter = currentProbe.enhanceParameter;
            colorParameter = currentProbe.colorParameter;
        }

        public override USProbe GetCurrentProbe() => currentProbe;
        public override string TransducerMark() => currentProbe.TransducerMark();
    }

    /// <summary>A colour-ex probe with a built-in PA function that can be switched on and off.</summary>
    public class USPAColorExProbe : USColorExProbe
    {
        private bool isPAEnabled;

        protected USPAColorExProbe(string ssid, string model, char shape, double mhz, bool is5G = false)
            : base(ssid, model, shape, mhz, is5G) { }

        public override bool buildInPAFunction() => true;
        public override string TransducerMark() => base.TransducerMark() + (isPAEnabled ? "_PAON" : "_PAOFF");
        public void setIsPAEnabled(bool enabled) { isPAEnabled = enabled; }
        public bool getIsPAEnabled() => isPAEnabled;
    }

    /// <summary>A colour-ex probe on a USB link (no WiFi).</summary>
    public class USUsbProbe : USColorExProbe
    {
        protected USUsbProbe(string ssid, string model, char shape, double mhz)
            : base(ssid, model, shape, mhz) { }
    }
}
