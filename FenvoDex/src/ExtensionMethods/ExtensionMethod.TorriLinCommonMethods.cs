/*
 * Exposes extension methods for ultrasound images and probes, plus two small WPF helpers. Image
 * measurements such as depth, volume and focus positions come from looking up a probe manual by
 * the image's SSID and forwarding the image to that manual. They fall back to 0 when the manual or
 * the image is missing. Probe capability checks compare the probe's ExaminationMark, or the first
 * word of its ProbeSSID, against fixed static string tables. The remaining helpers turn BGRA pixel
 * metadata into a WPF BitmapSource and set an element's z-order.
 */
using TorriLin;
using TorriLin.OldUSKit;
using TorriLin.EVRELIOProbeManuals;
using FenvoDex.Properties;
using FenvoDex.USTools;
using System;
using System.Linq;
using System.Windows;

namespace FenvoDex.ExtensionMethods
{
    static class EVRELIORawImageExtensions
    {
        /// <summary>获取公称深度</summary>
        /// <param name="uSRawImage"></param>
        /// <returns>公称深度</returns>
        public static double GetNominalDepth(this EVRELIORawImage uSRawImage)
        {
            // A null image returns 0 instead of throwing, which is the same 0 an unknown SSID
            // gives, so a caller cannot tell the two cases apart.
            if (uSRawImage == null)
            {
                return 0;
            }
            // The manual is chosen by the image's SSID, and the depth calculation itself lives in
            // the manual; this method only guards and forwards.
            var manual = TorriLinCommonMethods.GetProbeManual(uSRawImage.SSID);
            if (manual != null)
            {
                return manual.GetNominalDepth(uSRawImage);
            }
            return 0;
        }

        /// <summary>
        /// Follows the same guard-and-forward pattern as GetNominalDepth, with an int result and 0
        /// for a null image or an SSID that has no manual.
        /// </summary>
        public static int GetBdVolume(this EVRELIORawImage uSRawImage)
        {
            if (uSRawImage == null)
            {
                return 0;
            }
            var manual = TorriLinCommonMethods.GetProbeManual(uSRawImage.SSID);
            if (manual != null)
            {
                return manual.GetBdVolume(uSRawImage);
            }
            return 0;
        }
        /// <summary>
        /// Serves as the shared body of the four focus-position wrappers. Both branches call the
        /// same manual method, so the type test only decides whether a lookup happens at all. Any
        /// other image type returns 0 without reaching the manual, and so does null, because `is`
        /// is false for null.
        /// </summary>
        private static double ColorExFocusPosition_all(this EVRELIORawImage uSRawImage)
        {
            if (uSRawImage is EVRELIOColorExImage || uSRawImage is EVRELIOPowerExImage)
            {
                var manual = TorriLinCommonMethods.GetProbeManual(uSRawImage.SSID);
                if (manual != null)
                {
                    return manual.GetColorExFocusPosition(uSRawImage);
                }
            }
            else if (uSRawImage is EVRELIOColorImage || uSRawImage is EVRELIOPowerImage)
            {
                var manual = TorriLinCommonMethods.GetProbeManual(uSRawImage.SSID);
                if (manual != null)
                {
                    return manual.GetColorExFocusPosition(uSRawImage);
                }
            }
            return 0;
        }
        /// <summary>获取Ex图像焦点位置</summary>
        /// <param name="uSRawImage"></param>
        /// <returns></returns>
        public static double ColorExFocusPosition(this EVRELIOColorExImage uSRawImage)
        {
            // The overload is picked by the static type of the argument, so ColorExFocusPosition
            // exists once for EVRELIOColorExImage and once for EVRELIOPowerExImage.
            return ColorExFocusPosition_all(uSRawImage);
        }

        public static double ColorFocusPosition(this EVRELIOColorImage uSRawImage)
        {
            return ColorExFocusPosition_all(uSRawImage);
        }

        public static double PowerFocusPosition(this EVRELIOPowerImage uSRawImage)
        {
            return ColorExFocusPosition_all(uSRawImage);
        }

        public static double ColorExFocusPosition(this EVRELIOPowerExImage uSRawImage)
        {
            return ColorExFocusPosition_all(uSRawImage);
        }
        /// <summary>获取PWEx图像焦点位置</summary>
        /// <param name="uSRawImage"></param>
        /// <returns></returns>
        public static double PWExFocusPosition(this EVRELIORawImage uSRawImage)
        {
            // Only instances of SUSPWExImage, or of types derived from it, reach the manual; null
            // fails the `is` test and yields 0.
            if (uSRawImage is SUSPWExImage)
            {
                var manual = TorriLinCommonMethods.GetProbeManual(uSRawImage.SSID);
                if (manual != null)
                {
                    return manual.GetPWExFocusPosition(uSRawImage);
                }
            }
            return 0;
        }
        /// <summary>
        /// Unlike PWExFocusPosition, this accepts any SUSPWImage and needs an explicit null check,
        /// but it calls the same GetPWExFocusPosition on the manual.
        /// </summary>
        public  static double PWFocusPosition(this SUSPWImage uSRawImage)
        {
            if (uSRawImage == null)
            {
                return 0;
            }
            var manual = TorriLinCommonMethods.GetProbeManual(uSRawImage.SSID);
            if (manual != null)
            {
                return manual.GetPWExFocusPosition(uSRawImage);
            }
            return 0;
        }
    }


    public static class USProbesExtensions
    {
        /// <summary>
        ///  判断该探头是否支持CD模式
        /// </summary>
        /// <param name="probe"></param>
        /// <returns></returns>
        public static bool IsSupportCDMode(this EVRELIOProbe probe)
        {
            // Returns true for every probe, null included, without reading the probe.
            return true;
        }

        static string[] CDProbes { get; set; } = new string[]
        {
            "PA-2C",
            "UL-1E",
            "US-1E",
            "US-1C",
            "SS-5H",
            "SS-5HS",
            "SX-1CSA",
            "SX-1CTA",
            "SX-8CTA",
            "UX-8CA",
            "UX-8PA",
            "SX-1CTS",
            "UX-8CB"
        };

        /// <summary>
        /// Both this and IsColorProbe read the probe's own IsColorProbe flag; a null probe gives
        /// false.
        /// </summary>
        public static bool IsColorExProbe(this EVRELIOProbe probe)
        {
            return probe?.IsColorProbe ?? false;
        }
        public static bool IsColorProbe(this EVRELIOProbe probe)
        {
            return probe?.IsColorProbe ?? false;
        }

        public static bool IsEnhanceProbe(this EVRELIOProbe probe)
        {
            // A null probe counts as enhanced here, whereas the color checks return false for
            // null.
            if (probe == null) return true;
            return probe.IsEnhanceProbe;
        }

        public static bool Is5GProbe(this EVRELIOProbe probe)
        {
            // Returns true for any argument, null included.
            return true;
        }

        /// <summary>
        /// These entries are matched against the whole ExaminationMark; any mark not listed is
        /// treated as supporting BB.
        /// </summary>
        static string[] NotSupportBBProbeType { get; set; } = new string[]
        { "SL-2C",    "SV-3",    "HD-1A",    "HD-2",
            "SV-1A" ,   "SV-1E" ,  "SV-1SA" ,  "SV-2",
            "SV-3" ,    "SF-1A" ,  "SF-1B" ,   "SF-2",
            "SS-1A"  ,  "SU-1" ,   "SS-1B" };
        public static string GetWorkingProbe(this EVRELIOProbe probe)
        {
            // Keeps the text before the first underscore, so "SL-5H_X" becomes "SL-5H", and a mark
            // without an underscore comes back whole. A null probe or a null mark throws a
            // NullReferenceException.
            return probe.ExaminationMark.Split('_').First();
        }

        public static bool IsKeyProbe(this EVRELIOProbe probe)
        {
            return false;
        }

        public static EVRELIOProbe GetCurrentProbe(this EVRELIOProbe probe)
        {
            // Returns the same instance it was given, with no lookup.
            return probe;
        }


        /// <summary>
        /// Lists the exact ExaminationMark values for which IsSupportVesselMode returns true.
        /// </summary>
        static string[] supportVesselProbes { get; set; } = new string[]
        {
            "SL-5H",
            "UX-8CB",
            "UL-1H",
            "PL-1C",
            "UL-1E",
            "SL-5CS",
            "UX-8PB",
            "SL-5H",
            "SX-6CB",
            "SL-6C",
            "SL-7C",
            "SH-1C",
            "SX-6CTB",
            "SH-2C",
            "SL-6H",
            "SL-3H",
            "XR-8CB",
            "XR-8CD",
            "XR-8CH",
            "XR-8CI",
            "SL-5P",
            "SL-6P",
        };

        /// <summary>
        /// 判断该探头是否支持BB模式
        /// </summary>
        /// <param name="probe"></param>
        /// <returns></returns>
        public static bool IsSupportBB(this EVRELIOProbe probe)
        {
            if (probe == null) return false;
            else
            {
                // LINQ Contains uses default string equality, so the mark must match an entry
                // exactly, including case, before BB is refused.
                if (NotSupportBBProbeType.Contains(probe.ExaminationMark))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 判断该探头是否支持血管模式
        /// </summary>
        /// <param name="probe"></param>
        /// <returns></returns>
        public static bool IsSupportVesselMode(this EVRELIOProbe probe)
        {
            if (probe == null) return false;
            var currentProbe = probe.ExaminationMark;
            // Works as an allow-list, the opposite of IsSupportBB: a mark that is not listed
            // returns false.
            if (supportVesselProbes.Contains(currentProbe))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断该探头是否支持磁定位
        /// </summary>
        /// <param name="probe"></param>
        /// <returns></returns>
        public static bool IsSupportMagneticLocation(this TorriLin.OldUSKit.EVRELIOProbe probe)
        {
            if (probe == null) return false;
            var currentProbe = probe.ExaminationMark;

            // Only the three marks in SupportMagneticLocation return true; the comparison is exact
            // and case-sensitive.
            if (SupportMagneticLocation.Contains(currentProbe))
            {
                return true;
            }
            return false;
        }

        static string[] SupportMagneticLocation { get; set; } = new string[]
        {
           "SL-5P","SL-6P","SH-2P"
        };

        public static bool IsBBImage(this TorriLin.OldUSKit.EVRELIORawImage rawImage)
        {
            // Returns true for SUSBBImage and any type derived from it; null fails the type test
            // and returns false.
            if (rawImage is SUSBBImage)
            {
                return true;
            }
            return false;
        }

        static string[] SupportAICardiacMeasProbes { get; set; } = new string[]
        {
            "PA-2C",
            "PA-3C"
        };

        public static bool IsSupportAICardiacMeas(this EVRELIOProbe susprobe)
        {
            if (susprobe != null)
            {
                // Unlike the other checks, this one keys on ProbeSSID rather than ExaminationMark,
                // and a blank or whitespace-only SSID returns false before any split.
                if (!string.IsNullOrWhiteSpace(susprobe.ProbeSSID))
                {
                    // Keeps the first space-separated token, so "PA-2C 7" becomes "PA-2C", which
                    // is listed and makes the method return true.
                    var probeType = susprobe.ProbeSSID.Split(' ').First();
                    if (SupportAICardiacMeasProbes.Contains(probeType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    static class NKImageMetaBGRAExtensions
    {
        public static System.Windows.Media.Imaging.BitmapSource ToBitmapSource(this USModels.NKImageMetaBGRA metaBGRA)
        {
            // Null metadata produces a null BitmapSource, so callers must handle null rather than
            // catch an exception.
            if (metaBGRA is null)
            {
                return null;
            }
            // Passes the pixel buffer with its width and height to the shared generator, which
            // builds the bitmap.
            return FenvoDex.USTools.USBitmapSourceGenerator.makeImageWithData(metaBGRA.Pixels, metaBGRA.Width, metaBGRA.Height);
        }
    }

    static class UIElementExtensions
    {
        /// <summary>
        /// Puts the element above (higher) or below the others of its panel.
        /// </summary>
        public static void SetZIndex(this UIElement element, int index)
        {
            // Sets the Panel.ZIndex attached property, which orders the element only among the
            // children of its Panel; a higher value is drawn above a lower one.
            System.Windows.Controls.Panel.SetZIndex(element, index);
        }
    }
}
