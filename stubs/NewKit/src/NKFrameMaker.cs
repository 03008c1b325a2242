// Part of the simulated NewKit probe (see NKMonitor.cs): computes each frame from the driver's
// controls. The probe looks at a fixed phantom (mm; x across, z down from the middle of the
// probe face): speckled tissue, a bright layer, point reflectors, a dark cyst and a vessel with
// pulsing flow from left to right (NKDoppler). B mode: brighter with more gain and depth gain
// (VGAIN), a brighter band at the focus, contrast by dynamic range, deeper with a higher zoom
// index. MODE_BC adds "color_data" and MODE_BP "power_data", the flow inside the colour box;
// MODE_BD adds "pw_data", the spectrum and sound at the PW gate (NKPWMaker). Frames of a probe
// with the needle sensor (SL-6P) carry "miscs" with "needle_data" (NKNeedleSensor). The simulated
// old probe (stubs/OldUSKit) computes its frames with the same maths (FillBData, Flow, NKPWMaker).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewKit.NewKit
{
    internal static class NKFrameMaker
    {
        private const double LayerZ = 12, CystX = 18, CystZ = 65, CystR = 9;
        private static readonly double[,] Reflectors = { { 0, 25 }, { 0, 55 }, { 0, 85 }, { 0, 115 }, { 0, 145 }, { -25, 100 }, { 25, 130 } };

        private static readonly Random noise = new Random();

        internal static NKRawImage MakeFrame(NKDriver driver)
        {
            var image = new NKRawImage { time = DateTime.Now };
            NKBData bData = MakeBData(driver);
            image.raws["b_data"] = bData;
            switch (((NKModeControl)driver.controlForKey("MODE")).mode())
            {
                case "MODE_BC":
                    image.raws["color_data"] = MakeColorData(driver, bData, image.time);
                    break;
                case "MODE_BP":
                    image.raws["power_data"] = MakePowerData(driver, bData, image.time);
                    break;
                case "MODE_BD":
                    image.raws["pw_data"] = driver.pwMaker.MakePWData(driver, bData, image.time);
                    break;
            }
            if (driver.controlForKey("MAGNETICREAD") != null)
                image.raws["miscs"] = new Dictionary<string, object> { ["needle_data"] = NKNeedleSensor.NeedleData((image.time - driver.connected).TotalSeconds) };
            return image;
        }

        /// <summary>Angle of a line from the middle of the fan, radians.</summary>
        internal static double Theta(NKBData b, double line)
        {
            return (line - (b.linePerFrame - 1) / 2.0) * b.scanAngle / (b.linePerFrame - 1);
        }

        /// <summary>Echo strength of the phantom at (x, z), before speckle.</summary>
        private static double Echo(double x, double z)
        {
            double echo = 0.03;
            if (Math.Abs(z - LayerZ) < 1.2)
                echo = 0.25;
            if (Math.Abs(NKDoppler.Across(x, z)) < 1)
                echo = 0.002;
            if ((x - CystX) * (x - CystX) + (z - CystZ) * (z - CystZ) < CystR * CystR)
                echo = 0.0008;
            for (int k = 0; k < Reflectors.GetLength(0); k++)
            {
                double dx = x - Reflectors[k, 0], dz = z - Reflectors[k, 1];
                if (Math.Abs(dx) < 5 && Math.Abs(dz) < 3)
                    echo += Math.Exp(-dx * dx / 2.9 - dz * dz / 0.5);
            }
            return echo;
        }

        /// <summary>Speckle that stays put: Rayleigh distributed, mean about 1, fixed per line and 0.25 mm of depth.</summary>
        private static double Speckle(int line, double depth)
        {
            uint h = (uint)line * 2654435761u ^ (uint)(depth * 4) * 2246822519u;
            h ^= h >> 15; h *= 2246822519u; h ^= h >> 13; h *= 3266489917u; h ^= h >> 16;
            double u = ((h & 0xFFFFFF) + 1) / 16777217.0;
            return 0.8 * Math.Sqrt(-2 * Math.Log(u));
        }

        private static NKBData MakeBData(NKDriver driver)
        {
            var baseControl = (NKBaseControl)driver.controlForKey("BASE");
            var zoom = (NKZoomControl)driver.controlForKey("ZOOM");
            var focus = (NKFocusControl)driver.controlForKey("FOCUS");
            var harmonic = (NKHarmonicControl)driver.controlForKey("HARMONIC");
            int lines = baseControl.LinePerFrame(), samples = baseControl.SamplePerLine();
            double depth = zoom.nominalDepthWithZoomIndex(zoom.zoomIndex());
            var b = new NKBData
            {
                isEnhanceImaging = true,
                grayMap = Enumerable.Range(0, 256).ToArray(),
                ZoomIndex = zoom.zoomIndex(),
                linePerFrame = lines,
                samplePerLine = samples,
                deadRadius = baseControl.DeadRadius(),
                scanAngle = baseControl.ScanAngle(),
                involvedSample = samples,
                sampleRate = samples * 780000 / depth,
                nominalDepth = depth,
                harmonic = harmonic.harmonic(),
                PaEnabled = ((NKBuildInPAControl)driver.controlForKey("BUILD_IN_PA")).buildInPAEnabled(),
                frequency = harmonic.frequencyWithHarmonic(harmonic.harmonic()),
                gain = ((NKGainControl)driver.controlForKey("GAIN")).gain(),
                focuses = new List<double> { focus.focusDepth() },
                enhanceLevel = ((NKImageEnhanceControl)driver.controlForKey("IMAGE_ENHANCE")).enhanceLevel(),
                dynamicRange = ((NKDynamicRangeControl)driver.controlForKey("DYNAMIC_RANGE")).dynamicRange()
            };
            FillBData(b, ((NKVGainControl)driver.controlForKey("VGAIN")).NearVGains(), focus.focusDepth());
            return b;
        }

        /// <summary>
        /// Fills b.data with the phantom as seen with b's lines, samples, fan, depth, gain and
        /// dynamic range, the depth gains vgains (127 neutral) and the focus at focusDepth mm.
        /// </summary>
        internal static void FillBData(NKBData b, IList<byte> vgains, double focusDepth)
        {
            int lines = b.linePerFrame, samples = b.samplePerLine;
            double depth = b.nominalDepth;
            b.data = new byte[lines * samples];

            // Gain, depth gain, attenuation and the focus band depend on depth only.
            var offsets = new double[samples];
            for (int j = 0; j < samples; j++)
            {
                double r = j * depth / samples;
                double segment = (double)j / samples * (vgains.Count - 1);
                int k = (int)segment;
                double vgain = vgains[k] + (vgains[k + 1] - vgains[k]) * (segment - k);
                double focusDb = 4 * Math.Exp(-Math.Pow((r - focusDepth) / (0.2 * depth), 2));
                offsets[j] = (b.gain - 80) * 0.5 + (vgain - 127) * 0.2 - 0.04 * r + focusDb;
            }
            for (int i = 0; i < lines; i++)
            {
                double theta = Theta(b, i), sin = Math.Sin(theta), cos = Math.Cos(theta);
                for (int j = 0; j < samples; j++)
                {
                    double r = j * depth / samples;
                    double echo = Echo((b.deadRadius + r) * sin, (b.deadRadius + r) * cos - b.deadRadius) * Speckle(i, r) * (0.9 + 0.2 * noise.NextDouble());
                    double db = 20 * Math.Log10(echo + 1e-6) + offsets[j];
                    b.data[i * samples + j] = (byte)Math.Max(0, Math.Min(255, 255 * (db + b.dynamicRange) / b.dynamicRange));
                }
            }
        }

        /// <summary>
        /// Flow speed toward the probe at each sample of the colour box (lines left..right by
        /// samples top..bottom, line after line; its beams steered by steer degrees), as a share
        /// of the Nyquist speed, aliased into -1..1; 0 outside the vessel and below the wall filter.
        /// </summary>
        internal static double[] Flow(NKBData b, int left, int right, int top, int bottom, double steer, int prf, double f0, int wfIndex, DateTime time)
        {
            double nyquist = NKDoppler.Nyquist(prf, f0);
            double pulse = NKDoppler.Pulse(time.TimeOfDay.TotalSeconds);
            int height = bottom - top + 1;
            var flow = new double[(right - left + 1) * height];
            for (int i = left; i <= right; i++)
            {
                for (int j = top; j <= bottom; j++)
                {
                    double toward = NKDoppler.Toward(b, i, j, steer) * pulse / nyquist;
                    toward -= 2 * Math.Floor((toward + 1) / 2);
                    if (Math.Abs(toward) > 0.01 * wfIndex)
                        flow[(i - left) * height + (j - top)] = toward;
                }
            }
            return flow;
        }

        /// <summary>A colour byte: the signed flow, 127 at the Nyquist limit; above gain 85 noise shows as scattered colour.</summary>
        internal static byte ColorByte(double flow, int gain)
        {
            double v = noise.NextDouble() < (gain - 85) / 300.0 ? noise.NextDouble() * 2 - 1 : flow;
            return (byte)(sbyte)Math.Round(v * 127);
        }

        /// <summary>A power byte: power shows where blood flows, not which way or how fast.</summary>
        internal static byte PowerByte(double flow, int gain)
        {
            double power = flow != 0 ? 0.5 + gain / 200.0 : 0;
            if (noise.NextDouble() < (gain - 85) / 300.0)
                power = noise.NextDouble() * 0.5;
            return (byte)Math.Min(255, power * 255);
        }

        private static NKColorData MakeColorData(NKDriver driver, NKBData b, DateTime time)
        {
            return MakeBoxData<NKColorData>(driver, b, time, ColorByte);
        }

        private static NKPowerData MakePowerData(NKDriver driver, NKBData b, DateTime time)
        {
            return MakeBoxData<NKPowerData>(driver, b, time, PowerByte);
        }

        /// <summary>
        /// The flow in the colour box, each point turned into a byte by encode(flow, gain).
        /// </summary>
        private static T MakeBoxData<T>(NKDriver driver, NKBData b, DateTime time, Func<double, int, byte> encode) where T : NKFlowBoxData, new()
        {
            var box = (NKColorPowerQuadrangleControl)driver.controlForKey("COLOR_POWER_QUADRANGLE");
            var prf = (NKColorPowerPRFControl)driver.controlForKey("COLOR_POWER_PRF");
            var wf = (NKColorPowerWFControl)driver.controlForKey("COLOR_POWER_WF");
            double f0 = ((NKColorF0Control)driver.controlForKey("COLOR_F0")).F0();
            int gain = ((NKColorPowerGainControl)driver.controlForKey("COLOR_POWER_GAIN")).gain();
            double[] flow = Flow(b, box.Left(), box.Right(), box.Top(), box.Bottom(), box.SteerForIndex(box.SteerIndex()), prf.prf(), f0, wf.wfIndex(), time);
            var data = new byte[flow.Length];
            for (int n = 0; n < flow.Length; n++)
            {
                data[n] = encode(flow[n], gain);
            }
            return new T
            {
                rawData = (byte[])data.Clone(),
                data = data,
                sampleStart = box.Top(),
                sampleEnd = box.Bottom(),
                lineStart = box.Left(),
                lineEnd = box.Right(),
                steerDegree = box.SteerForIndex(box.SteerIndex()),
                gain = gain,
                focuses = new[] { ((NKColorPowerFocusControl)driver.controlForKey("COLOR_POWER_FOCUS")).focusDepth() },
                PRF = prf.prf(),
                f0 = f0,
                WFIndex = wf.wfIndex()
            };
        }
    }
}
