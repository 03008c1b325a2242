// Stands for the probe description part of the NewKit probe kit (NKProbe, NKProbeFactory,
// NKProbeGuider), which no registry serves. The kit reads each model's description from its
// files; this stand-in has two built-in tables: the convex SC-1C (used for any other model too)
// and the linear SL-6P, which also has the needle sensor (magnetic controls).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewKit.NKModel
{
    /// <summary>One transducer of a multi-transducer probe.</summary>
    public class NKTransducerInner
    {
        private readonly string transducerKey;

        internal NKTransducerInner(string transducerKey) { this.transducerKey = transducerKey; }

        public string key() { return transducerKey; }
    }
}

namespace NewKit.NewKit
{
    public class NKProbe
    {
        internal string model;

        public virtual string probeType() { return model; }

        /// <summary>A fresh set of the probe's controls, tied to no driver.</summary>
        public NKProbeGuider probeGuider()
        {
            return new NKProbeGuider(NKProbeTable.MakeControls(model));
        }
    }

    public class NKProbeInner : NKProbe
    {
        public string theWiFiSSID;
        public string theSN;
        public string theType;

        internal NKProbeInner(string ssid)
        {
            theWiFiSSID = ssid;
            string[] words = (ssid ?? "").Split(' ');
            theType = model = words[0];
            theSN = words.Length > 1 ? words[1] : "";
        }
    }

    public class NKProbeGuider
    {
        private readonly Dictionary<string, NKControl> controls;

        internal NKProbeGuider(Dictionary<string, NKControl> controls) { this.controls = controls; }

        public NKControl controlForKey(string key)
        {
            NKControl control;
            return controls.TryGetValue(key, out control) ? control : null;
        }
    }

    public class NKProbeFactory
    {
        private static readonly NKProbeFactory instance = new NKProbeFactory();

        public static NKProbeFactory SharedInstance() { return instance; }

        public NKProbe MakeProbeWithSSID_FromFile(string ssid)
        {
            return new NKProbeInner(ssid);
        }
    }

    /// <summary>
    /// The built-in probes, 128 lines of 512 samples each. SC-1C: convex, 60 degrees, 60 mm face
    /// radius, 3.5 MHz (5.0 MHz harmonic), 2.5 MHz Doppler. SL-6P: linear, 38 mm wide (a 1000 mm
    /// radius over 0.038 rad), 7.5 MHz (10 MHz harmonic), 5.0 MHz Doppler, colour and PW steer
    /// 0, 20, -20 degrees, and the needle sensor.
    /// </summary>
    internal static class NKProbeTable
    {
        internal const string Model = "SC-1C";
        internal const string LinearModel = "SL-6P";
        /// <summary>The probes the monitor can find, the default first.</summary>
        internal static readonly string[] Models = { Model, LinearModel };
        internal const int Lines = 128;
        internal const int Samples = 512;
        internal const double DeadRadius = 60.0;
        internal static readonly double ScanAngle = 60 * Math.PI / 180;
        /// <summary>Nominal depth in mm per zoom index.</summary>
        internal static readonly double[] Depths = { 60, 90, 120, 160, 200, 240 };
        internal static readonly double[] FocusDepths = { 20, 40, 70, 100 };
        internal static readonly double[] LinearDepths = { 20, 30, 40, 50, 60, 80 };
        internal static readonly double[] LinearFocusDepths = { 10, 20, 30, 40 };

        /// <summary>The probe's SSID: its model and serial; on USB the serial's last six characters.</summary>
        internal static string SSID(string model, bool isUSB)
        {
            string serial = model == LinearModel ? "5E6F7A8B" : "1A2B3C4D";
            return model + " " + (isUSB ? serial.Substring(2) : serial);
        }

        internal static Dictionary<string, NKControl> MakeControls(string model)
        {
            bool linear = model == LinearModel;
            double[] focusDepths = linear ? LinearFocusDepths : FocusDepths;
            double[] steers = linear ? new[] { 0.0, 20, -20 } : new[] { 0.0 };
            double f0 = linear ? 5.0 : 2.5;
            var zoom = linear ? new NKZoomControl(LinearDepths, 3) : new NKZoomControl(Depths, 2);
            var controls = new Dictionary<string, NKControl>
            {
                ["BASE"] = linear ? new NKBaseControl(Lines, Samples, 1000, 0.038) : new NKBaseControl(Lines, Samples, DeadRadius, ScanAngle),
                ["LIVE"] = new NKLiveControl(),
                ["MODE"] = new NKModeControl(new List<string> { "MODE_B", "MODE_BC", "MODE_BP", "MODE_BD" }),
                ["GAIN"] = new NKGainControl(30, 105, 80),
                ["ZOOM"] = zoom,
                ["FOCUS"] = new NKFocusControl(focusDepths, linear ? 2 : 3),
                ["DYNAMIC_RANGE"] = new NKDynamicRangeControl(40, 110, 70),
                ["VGAIN"] = new NKVGainControl(8, 127),
                ["HARMONIC"] = linear ? new NKHarmonicControl(7.5, 10.0) : new NKHarmonicControl(3.5, 5.0),
                ["IMAGE_ENHANCE"] = new NKImageEnhanceControl(0, 4, 0),
                ["COMPOUND"] = new NKCompoundControl(),
                ["TRANSDUCER"] = new NKTransducerControl(new[] { "NK." + (linear ? LinearModel + ".L10-5" : Model + ".C5-2") + "_DEFAULT" }),
                ["BUILD_IN_PA"] = new NKBuildInPAControl(),
                ["GRAY_MAP"] = new NKGrayMapControl(Enumerable.Range(0, 256).ToArray()),
                ["WIFI_CHANNEL"] = new NKWiFiChannelControl(Enumerable.Range(1, 13).Concat(new[] { 149, 153, 157, 161, 165 }).ToList(), 149),
                ["COLOR_POWER_QUADRANGLE"] = new NKColorPowerQuadrangleControl(34, 94, linear ? 330 : 80, linear ? 480 : 207, steers, 20, 32, 256, 16, 96),
                ["COLOR_POWER_GAIN"] = new NKColorPowerGainControl(0, 100, 80),
                ["COLOR_POWER_FOCUS"] = new NKColorPowerFocusControl(focusDepths, linear ? 2 : 3),
                ["COLOR_POWER_PRF"] = new NKColorPowerPRFControl(new[] { 500, 1000, 1500, 2000, 3000, 4000, 5000, 6000 }, 3),
                ["COLOR_POWER_WF"] = new NKColorPowerWFControl(0, 7, 5),
                ["COLOR_F0"] = new NKColorF0Control(f0),
                // The gate starts in the phantom's vessel.
                ["PW_VOLUME"] = new NKPWVolumeControl(new[] { 0.5, 1, 1.5, 2, 3, 4, 6, 8 }, zoom, Samples, 10, linear ? 405 : 165, 64),
                ["PW_GAIN"] = new NKPWGainControl(0, 100, 80),
                ["PW_FOCUS"] = new NKPWFocusControl(focusDepths, 2),
                ["PW_DYNAMIC_RANGE"] = new NKPWDynamicRangeControl(30, 90, 60),
                ["PW_PRF"] = new NKPWPRFControl(new[] { 1000, 2000, 3000, 4000, 5000, 6000, 8000, 10000 }, 3),
                ["PW_STEER"] = new NKPWSteerControl(steers),
                ["PW_F0"] = new NKPWF0Control(f0),
                ["BIOPSY_ENHANCE"] = new NKBiopsyEnhanceControl(),
            };
            if (linear)
            {
                controls["MAGNETICREAD"] = new NKMagneticReadControl();
                controls["MAGNETICCALIBRATIONSET"] = new NKMagneticCalibrationControl();
            }
            foreach (var pair in controls)
                pair.Value.key = pair.Key;
            return controls;
        }
    }
}
