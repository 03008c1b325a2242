// Stand-in for the old probe kit's per-model probe classes and USProbeFactory (OldUSKit.dll).
// One class per model that TorriLinConfig.USSupportProbes names. The class name is "USProbe" and
// the model without its dash, as saved exams name them (OldReportLoader creates them by that name). Each line
// is the model's table row: its kind (base class), transducer shape ('L' linear, 'C' convex,
// 'M' micro-convex, 'P' phased, 'E' endocavity), centre frequency in MHz (two of each for the
// two-transducer probes) and, where true, 5 GHz WiFi. The values are plausible, not the maker's.
using System;

namespace OldUSKit.OldUSKit
{
    // USGeneralProbe
    public class USProbeSV1SA : USGeneralProbe { public USProbeSV1SA(string ssid) : base(ssid, "SV-1SA", 'L', 7.5) { } }
    public class USProbeSX1 : USGeneralProbe { public USProbeSX1(string ssid) : base(ssid, "SX-1", 'C', 3.5) { } }
    public class USProbeSS1A : USGeneralProbe { public USProbeSS1A(string ssid) : base(ssid, "SS-1A", 'M', 5.0) { } }
    public class USProbeSS1 : USGeneralProbe { public USProbeSS1(string ssid) : base(ssid, "SS-1", 'M', 5.0) { } }
    public class USProbeSV1 : USGeneralProbe { public USProbeSV1(string ssid) : base(ssid, "SV-1", 'L', 7.5) { } }
    public class USProbeSL1 : USGeneralProbe { public USProbeSL1(string ssid) : base(ssid, "SL-1", 'L', 7.5) { } }
    public class USProbeAS200 : USGeneralProbe { public USProbeAS200(string ssid) : base(ssid, "AS200", 'C', 3.5) { } }
    public class USProbeEQ1 : USGeneralProbe { public USProbeEQ1(string ssid) : base(ssid, "EQ-1", 'L', 7.5) { } }
    public class USProbeEQ2 : USGeneralProbe { public USProbeEQ2(string ssid) : base(ssid, "EQ-2", 'L', 7.5) { } }
    public class USProbeEQ3 : USGeneralProbe { public USProbeEQ3(string ssid) : base(ssid, "EQ-3", 'L', 7.5) { } }
    public class USProbeSS1SA : USGeneralProbe { public USProbeSS1SA(string ssid) : base(ssid, "SS-1SA", 'M', 5.0) { } }
    // USEnhanceProbe
    public class USProbeSS3S : USEnhanceProbe { public USProbeSS3S(string ssid) : base(ssid, "SS-3S", 'M', 5.0) { } }
    public class USProbeSC1S : USEnhanceProbe { public USProbeSC1S(string ssid) : base(ssid, "SC-1S", 'C', 3.5) { } }
    public class USProbeSC2S : USEnhanceProbe { public USProbeSC2S(string ssid) : base(ssid, "SC-2S", 'C', 3.5) { } }
    public class USProbeSL1S : USEnhanceProbe { public USProbeSL1S(string ssid) : base(ssid, "SL-1S", 'L', 7.5) { } }
    public class USProbeSL2S : USEnhanceProbe { public USProbeSL2S(string ssid) : base(ssid, "SL-2S", 'L', 7.5) { } }
    public class USProbeSL3S : USEnhanceProbe { public USProbeSL3S(string ssid) : base(ssid, "SL-3S", 'L', 7.5) { } }
    public class USProbeSS1S : USEnhanceProbe { public USProbeSS1S(string ssid) : base(ssid, "SS-1S", 'M', 5.0) { } }
    public class USProbeSS2S : USEnhanceProbe { public USProbeSS2S(string ssid) : base(ssid, "SS-2S", 'M', 5.0) { } }
    public class USProbeSL2H : USEnhanceProbe { public USProbeSL2H(string ssid) : base(ssid, "SL-2H", 'L', 7.5) { } }
    public class USProbeSS3H : USEnhanceProbe { public USProbeSS3H(string ssid) : base(ssid, "SS-3H", 'M', 5.0) { } }
    public class USProbeKC1 : USEnhanceProbe { public USProbeKC1(string ssid) : base(ssid, "KC-1", 'C', 3.5) { } }
    public class USProbeKL1 : USEnhanceProbe { public USProbeKL1(string ssid) : base(ssid, "KL-1", 'L', 7.5) { } }
    public class USProbeKL2 : USEnhanceProbe { public USProbeKL2(string ssid) : base(ssid, "KL-2", 'L', 7.5) { } }
    public class USProbeSS3HS : USEnhanceProbe { public USProbeSS3HS(string ssid) : base(ssid, "SS-3HS", 'M', 5.0, true) { } }
    public class USProbeSS5H : USEnhanceProbe { public USProbeSS5H(string ssid) : base(ssid, "SS-5H", 'M', 5.0) { } }
    public class USProbeSL5H : USEnhanceProbe { public USProbeSL5H(string ssid) : base(ssid, "SL-5H", 'L', 7.5) { } }
    public class USProbeSS5HS : USEnhanceProbe { public USProbeSS5HS(string ssid) : base(ssid, "SS-5HS", 'M', 5.0, true) { } }
    public class USProbeSX5H : USEnhanceProbe { public USProbeSX5H(string ssid) : base(ssid, "SX-5H", 'C', 3.5) { } }
    // USColorProbe
    public class USProbeSL2C : USColorProbe { public USProbeSL2C(string ssid) : base(ssid, "SL-2C", 'L', 7.5) { } }
    public class USProbeSS3C : USColorProbe { public USProbeSS3C(string ssid) : base(ssid, "SS-3C", 'M', 5.0) { } }
    public class USProbeSX1C : USColorProbe { public USProbeSX1C(string ssid) : base(ssid, "SX-1C", 'C', 3.5) { } }
    public class USProbeSL3C : USColorProbe { public USProbeSL3C(string ssid) : base(ssid, "SL-3C", 'L', 7.5) { } }
    public class USProbeSX2C : USColorProbe { public USProbeSX2C(string ssid) : base(ssid, "SX-2C", 'C', 3.5) { } }
    public class USProbeSX3C : USColorProbe { public USProbeSX3C(string ssid) : base(ssid, "SX-3C", 'C', 3.5) { } }
    public class USProbeKC3C : USColorProbe { public USProbeKC3C(string ssid) : base(ssid, "KC-3C", 'C', 3.5) { } }
    public class USProbeKL3C : USColorProbe { public USProbeKL3C(string ssid) : base(ssid, "KL-3C", 'L', 7.5) { } }
    public class USProbeKC1C : USColorProbe { public USProbeKC1C(string ssid) : base(ssid, "KC-1C", 'C', 3.5) { } }
    public class USProbeKC2C : USColorProbe { public USProbeKC2C(string ssid) : base(ssid, "KC-2C", 'C', 3.5) { } }
    public class USProbeKL4C : USColorProbe { public USProbeKL4C(string ssid) : base(ssid, "KL-4C", 'L', 7.5) { } }
    public class USProbeSC2C : USColorProbe { public USProbeSC2C(string ssid) : base(ssid, "SC-2C", 'C', 3.5) { } }
    public class USProbeKC3CS : USColorProbe { public USProbeKC3CS(string ssid) : base(ssid, "KC-3CS", 'C', 3.5, true) { } }
    // USColorExProbe
    public class USProbeSL5C : USColorExProbe { public USProbeSL5C(string ssid) : base(ssid, "SL-5C", 'L', 7.5) { } }
    public class USProbeSS5C : USColorExProbe { public USProbeSS5C(string ssid) : base(ssid, "SS-5C", 'M', 5.0) { } }
    public class USProbeSX4C : USColorExProbe { public USProbeSX4C(string ssid) : base(ssid, "SX-4C", 'C', 3.5) { } }
    public class USProbeSX5C : USColorExProbe { public USProbeSX5C(string ssid) : base(ssid, "SX-5C", 'C', 3.5) { } }
    public class USProbeSX1CS : USColorExProbe { public USProbeSX1CS(string ssid) : base(ssid, "SX-1CS", 'C', 3.5, true) { } }
    public class USProbeSX2CS : USColorExProbe { public USProbeSX2CS(string ssid) : base(ssid, "SX-2CS", 'C', 3.5, true) { } }
    public class USProbeKW1C : USColorExProbe { public USProbeKW1C(string ssid) : base(ssid, "KW-1C", 'C', 3.5) { } }
    public class USProbeSW1C : USColorExProbe { public USProbeSW1C(string ssid) : base(ssid, "SW-1C", 'C', 3.5) { } }
    public class USProbeSA1C : USColorExProbe { public USProbeSA1C(string ssid) : base(ssid, "SA-1C", 'C', 3.5) { } }
    public class USProbeSX7C : USColorExProbe { public USProbeSX7C(string ssid) : base(ssid, "SX-7C", 'C', 3.5) { } }
    public class USProbeSX7L : USColorExProbe { public USProbeSX7L(string ssid) : base(ssid, "SX-7L", 'L', 7.5) { } }
    public class USProbeSX4CS : USColorExProbe { public USProbeSX4CS(string ssid) : base(ssid, "SX-4CS", 'C', 3.5, true) { } }
    public class USProbeHP1C : USColorExProbe { public USProbeHP1C(string ssid) : base(ssid, "HP-1C", 'P', 2.5) { } }
    public class USProbePL1C : USColorExProbe { public USProbePL1C(string ssid) : base(ssid, "PL-1C", 'L', 7.5) { } }
    public class USProbeEU1C : USColorExProbe { public USProbeEU1C(string ssid) : base(ssid, "EU-1C", 'E', 6.5) { } }
    public class USProbeST1C : USColorExProbe { public USProbeST1C(string ssid) : base(ssid, "ST-1C", 'C', 3.5) { } }
    public class USProbeSX1CSS : USColorExProbe { public USProbeSX1CSS(string ssid) : base(ssid, "SX-1CSS", 'C', 3.5, true) { } }
    public class USProbeSL5CS : USColorExProbe { public USProbeSL5CS(string ssid) : base(ssid, "SL-5CS", 'L', 7.5, true) { } }
    public class USProbeSS5CS : USColorExProbe { public USProbeSS5CS(string ssid) : base(ssid, "SS-5CS", 'M', 5.0, true) { } }
    public class USProbeSS6C : USColorExProbe { public USProbeSS6C(string ssid) : base(ssid, "SS-6C", 'M', 5.0) { } }
    public class USProbeSW5C : USColorExProbe { public USProbeSW5C(string ssid) : base(ssid, "SW-5C", 'C', 3.5) { } }
    // USDTColorExProbe
    public class USProbeSL2T : USDTColorExProbe { public USProbeSL2T(string ssid) : base(ssid, "SL-2T", 'L', 7.5, 'L', 10.0) { } }
    public class USProbeSL3T : USDTColorExProbe { public USProbeSL3T(string ssid) : base(ssid, "SL-3T", 'L', 7.5, 'L', 10.0) { } }
    public class USProbeSX1T : USDTColorExProbe { public USProbeSX1T(string ssid) : base(ssid, "SX-1T", 'C', 3.5, 'L', 7.5) { } }
    public class USProbeSX1CT : USDTColorExProbe { public USProbeSX1CT(string ssid) : base(ssid, "SX-1CT", 'C', 3.5, 'L', 7.5) { } }
    public class USProbeSX8CT : USDTColorExProbe { public USProbeSX8CT(string ssid) : base(ssid, "SX-8CT", 'C', 3.5, 'L', 7.5) { } }
    public class USProbeKX1CT : USDTColorExProbe { public USProbeKX1CT(string ssid) : base(ssid, "KX-1CT", 'C', 3.5, 'L', 7.5) { } }
    public class USProbeSX2CT : USDTColorExProbe { public USProbeSX2CT(string ssid) : base(ssid, "SX-2CT", 'C', 3.5, 'L', 7.5) { } }
    public class USProbeSX7T : USDTColorExProbe { public USProbeSX7T(string ssid) : base(ssid, "SX-7T", 'C', 3.5, 'L', 7.5) { } }
    // USPAColorExProbe
    public class USProbePA1C : USPAColorExProbe { public USProbePA1C(string ssid) : base(ssid, "PA-1C", 'L', 7.5) { } }
    public class USProbePA2C : USPAColorExProbe { public USProbePA2C(string ssid) : base(ssid, "PA-2C", 'L', 7.5) { } }
    public class USProbePA3C : USPAColorExProbe { public USProbePA3C(string ssid) : base(ssid, "PA-3C", 'L', 7.5) { } }
    // USUsbProbe
    public class USProbeUL1C : USUsbProbe { public USProbeUL1C(string ssid) : base(ssid, "UL-1C", 'L', 7.5) { } }
    public class USProbeUL1CA : USUsbProbe { public USProbeUL1CA(string ssid) : base(ssid, "UL-1CA", 'L', 7.5) { } }
    public class USProbeUS1C : USUsbProbe { public USProbeUS1C(string ssid) : base(ssid, "US-1C", 'M', 5.0) { } }
    public class USProbeUS1CA : USUsbProbe { public USProbeUS1CA(string ssid) : base(ssid, "US-1CA", 'M', 5.0) { } }
    public class USProbeUW1C : USUsbProbe { public USProbeUW1C(string ssid) : base(ssid, "UW-1C", 'C', 3.5) { } }
    public class USProbeUW1CA : USUsbProbe { public USProbeUW1CA(string ssid) : base(ssid, "UW-1CA", 'C', 3.5) { } }
    public class USProbeUS3C : USUsbProbe { public USProbeUS3C(string ssid) : base(ssid, "US-3C", 'M', 5.0) { } }
    public class USProbeUS3CA : USUsbProbe { public USProbeUS3CA(string ssid) : base(ssid, "US-3CA", 'M', 5.0) { } }
    public class USProbeUL3C : USUsbProbe { public USProbeUL3C(string ssid) : base(ssid, "UL-3C", 'L', 7.5) { } }
    public class USProbeUL3CA : USUsbProbe { public USProbeUL3CA(string ssid) : base(ssid, "UL-3CA", 'L', 7.5) { } }
    public class USProbeUS2C : USUsbProbe { public USProbeUS2C(string ssid) : base(ssid, "US-2C", 'M', 5.0) { } }
    public class USProbeUS2CA : USUsbProbe { public USProbeUS2CA(string ssid) : base(ssid, "US-2CA", 'M', 5.0) { } }
    public class USProbeUX2C : USUsbProbe { public USProbeUX2C(string ssid) : base(ssid, "UX-2C", 'C', 3.5) { } }
    public class USProbeUX1C : USUsbProbe { public USProbeUX1C(string ssid) : base(ssid, "UX-1C", 'C', 3.5) { } }
    public class USProbeUX1CA : USUsbProbe { public USProbeUX1CA(string ssid) : base(ssid, "UX-1CA", 'C', 3.5) { } }
    public class USProbeUX8C : USUsbProbe { public USProbeUX8C(string ssid) : base(ssid, "UX-8C", 'C', 3.5) { } }
    public class USProbeUX8CA : USUsbProbe { public USProbeUX8CA(string ssid) : base(ssid, "UX-8CA", 'C', 3.5) { } }
    public class USProbeUL1H : USUsbProbe { public USProbeUL1H(string ssid) : base(ssid, "UL-1H", 'L', 7.5) { } }
    public class USProbeUS2T : USUsbProbe { public USProbeUS2T(string ssid) : base(ssid, "US-2T", 'M', 5.0) { } }
    public class USProbeUS2TA : USUsbProbe { public USProbeUS2TA(string ssid) : base(ssid, "US-2TA", 'M', 5.0) { } }
    public class USProbeUS1E : USUsbProbe { public USProbeUS1E(string ssid) : base(ssid, "US-1E", 'M', 5.0) { } }
    public class USProbeUL1E : USUsbProbe { public USProbeUL1E(string ssid) : base(ssid, "UL-1E", 'L', 7.5) { } }
    public class USProbeUX8P : USUsbProbe { public USProbeUX8P(string ssid) : base(ssid, "UX-8P", 'C', 3.5) { } }
    public class USProbeUX2D : USUsbProbe { public USProbeUX2D(string ssid) : base(ssid, "UX-2D", 'C', 3.5) { } }
    public class USProbeUL1M : USUsbProbe { public USProbeUL1M(string ssid) : base(ssid, "UL-1M", 'L', 7.5) { } }
    public class USProbeUX5C : USUsbProbe { public USProbeUX5C(string ssid) : base(ssid, "UX-5C", 'C', 3.5) { } }
}

namespace OldUSKit.SmartUSTools
{
    public static class USProbeFactory
    {
        /// <summary>
        /// Makes the probe that the SSID's first word names, e.g. "SL-2C 1234567" gives a
        /// USProbeSL2C. A model the kit has no class for gives null.
        /// </summary>
        public static global::OldUSKit.OldUSKit.USProbe MakeProbeWithSSID(string ssid)
        {
            string model = (ssid ?? "").Trim().Split(' ')[0];
            if (model.Length == 0)
            {
                return null;
            }
            Type type = typeof(global::OldUSKit.OldUSKit.USProbe).Assembly.GetType("OldUSKit.OldUSKit.USProbe" + model.Replace("-", ""), false, true);
            if (type == null)
            {
                return null;
            }
            return (global::OldUSKit.OldUSKit.USProbe)Activator.CreateInstance(type, ssid);
        }
    }
}
