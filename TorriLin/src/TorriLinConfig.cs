/*
 * Holds the probe names that decide which manager and manual serve a probe, and registers them
 * with the NK and old managers. GetProbeManual in TorriLinCommonMethods reads the NK and US arrays
 * through exact, case-sensitive matches on the name before an SSID's first space.
 */
namespace TorriLin
{
    /// <summary>
    /// Static, so each array exists once per process; the list properties are get-only, but their
    /// array elements can still be changed.
    /// </summary>
    internal static class TorriLinConfig
    {
        /// <summary>
        /// 向新旧两个管理者注册支持的探头
        /// </summary>
        internal static void InitConfiguration()
        {
            // Passes the same arrays that GetProbeManual searches, so adding a name to
            // NKSupportProbes or USSupportProbes affects both registration and manual lookup.
            NKManager.NKManager.GetInstance(null).RegisteSupportProbes(NKSupportProbes);
            // USSupportProbes repeats some names, such as US-3C and SX-1CS, and repeats do not
            // change Contains lookups. The two Chinese-named arrays above are not registered here.
            OldManager.OldManager.GetInstance(null).RegisteSupportProbes(USSupportProbes);
        }

        #region  配置坤泰的探头支持

        /// <summary>
        /// 安卓中坤泰的探头的支持
        /// </summary>
        public static string[] probes_安卓中坤泰德的探头 { get; set; } =
        {
            "SV-1","SV-1S","SV-1A","SV-1SA","SV-2","SS-1",
            "SS-2","SS-1SA","SS-2A","SL-1","SL-2","SL-3","KC-1",
            "KL-1","KL-2","SS-3C","SL-2C","KL-3C","KC-3C","KC-1C","KC-2C",
            "KL-4C","KC-3CS","KW-1C","KX-1CT","SX-1CS","SX-2CS","US-1C","UL-1C",
            "UL-3C","UX-8C","SX-2CT","US-2T","UX-1C","SX-8CT","EQ-1","EQ-2","EQ-3",
            "EU-1C","US-1E","UL-1E","SL-5H","UL-1H","UX-8P","UX-5C","UX-2D","PA-2C","PA-3C",
            "SS-6C"
        };

        /// <summary>
        /// 坤泰德要加的探头的支持
        /// </summary>
        public static string[] 坤泰德要加的探头 { get; set; } =
        {
            "EQ-1","EQ-2","EQ-3","SV-1","SV-1S","SL-2","SL-3","SV-1A","SV-2","SS-2","SS-2A","UX-5C"
         };

        #endregion

        // 新版探头名称
        internal static string[] NKSupportProbes { get; } = new string[]{
        "SL-6C",
        "SL-7C",
        "SX-6C",
        "SX-1CTS",
        "SH-1C",
        "SH-2C",
        "SH-3C",
        "SH-4C",
        "EU-5C",
        "SX-6CT",
        "US-1H",
        "SS-6H",

        "SL-6P",
        "SL-5P",
        "SH-2P",
        "SH-2R",
        "UX-8H",
        "UX-8HS",
        "UX-2L",
        
            "UL-1HS",
            "64CH160V3F001",
            "64CH160V3F800",
             "SX-1CH",
        "SL-3H",
        "SL-6H",
        "SL-7H",
        
            "SS-6CT",
         "XR-1C",
        "XR-8C",
			
	   "SC-1C",
        "S9HLA",
        "S9HLB"
        };

        // 老版本探头名称
        internal static string[] USSupportProbes { get; } = new string[]{
        "SV-1SA",
        "SL-2T",
        "SS-3S",
        "SL-2C",
        "SS-3C",
        "SC-1S",
        "SC-2S",
        "SL-1S",
        "SL-2S",
        "SL-3S",
        "SL-3T",
        "SS-1S",
        "SS-2S",
        "SX-1",
        "SL-2H",
        "SX-1C",
        "SL-5C",
        "SS-5C",
        "SL-3C",
        "SX-2C",
        "SS-3H",
        "SX-3C",
        "SX-4C",
        "SX-5C",
        "SX-1T",
        "KC-3C",
        "KL-3C",
        "KC-1C",
        "KC-2C",
        "KL-4C",
        "KC-1",
        "KL-1",
        "KL-2",
        "SC-2C",
        "KC-3CS",
        "SS-3HS",
        "SX-1CS",
        "SS-5H",
        "SS-1A",
        "SS-1",
        "SV-1",
        "SL-1",
        "SX-2CS",
        "KW-1C",
        "PA-1C",
        "SX-1CT",
        "SW-1C",
        "SX-8CT",
        "SA-1C",
        "UL-1C",
        "UL-1CA",
        "US-1C",
        "US-1CA",
        "UW-1C",
        "UW-1CA",
        "US-3C",
        "US-3CA",
        "UL-3C",
        "UL-3CA",
        "KX-1CT",
        "US-2C",
        "US-2CA",
        "US-3C",
        "US-3CA",
        "SX-7C",
        "SX-7L",
        "SX-4CS",
        "SL-5H",
        "SS-5HS",
        "SX-5H",
        "UX-2C",
        "HP-1C",
        "UX-1C",
        "UX-1CA",
        "UX-8C",
        "UX-8CA",
        "PL-1C",
        "SX-1CS",
        "UL-1H",
        "US-2T",
        "US-2TA",
        "EU-1C",
        "SX-2CT",
        "ST-1C",
        "US-1E",
        "UL-1E",
        "PA-2C",
        "SX-7T",
        "SX-1CSS",
        "SL-5CS",
        "SS-5CS",
        "UX-8P",
        "UX-2D",
        "SS-6C",
        "SW-5C",
        "UL-1M",
        "AS200",
        "EQ-1",
        "EQ-2",
        "EQ-3",
        "PA-3C",
        "SS-1SA",
        "UX-5C"
    };

    }
}
