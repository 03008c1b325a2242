/*
 * Holds the two halves of a dual view, LImage and RImage. Its checks report what kind of image
 * fills either half or a given half. USBBImageFactory fills both halves and marks the side that
 * the latest frame replaced. Most checks use "is", so subclasses of the PW and BM types count as
 * well. ContainsB_C_PDI matches exact types instead.
 */
using ScanConversion;

namespace TorriLin.OldUSKit
{
    public class SUSBBImage : EVRELIOEnhanceImage
    {
        public EVRELIORawImage LImage { get; set; }
        public EVRELIORawImage RImage { get; set; }
        /// <summary>
        /// Set by USBBImageFactory: exactly one of LeftIsNew and RightIsNew is true, naming the
        /// side taken from the current frame. The other side is the stored earlier image.
        /// </summary>
        public bool LeftIsNew;
        public bool RightIsNew;
        public ScanConversion.ScanConversionPackage.SCSpirit LSpirit { get; set; }
        public ScanConversion.ScanConversionPackage.SCSpirit RSpirit { get; set; }
        /// <summary>
        /// "is" is false on null, so an empty half never counts. With both halves null the result
        /// is false, and with one half null only the other half decides.
        /// </summary>
        public bool ContainsPW()
        {
            if (LImage != null || RImage != null)
            {
                if (LImage is SUSPWExImage || LImage is SUSPWImage)
                {
                    return true;
                }
                if (RImage is SUSPWExImage || RImage is SUSPWImage)
                {
                    return true;
                }
            }
            return false;
        }

        public bool LeftIsPW()
        {
            if (LImage != null)
            {
                if (LImage is SUSPWExImage || LImage is SUSPWImage)
                {
                    return true;
                }
            }
            return false;
        }

        public bool RightIsPW()
        {
            if (RImage != null)
            {
                if (RImage is SUSPWExImage || RImage is SUSPWImage)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like ContainsPW, this counts SUSBMEnhanceImage and SUSBMImage, including subclasses, in
        /// either half.
        /// </summary>
        public bool ContainsBM()
        {
            if (LImage != null || RImage != null)
            {
                if (LImage is SUSBMEnhanceImage || LImage is SUSBMImage)
                {
                    return true;
                }
                if (RImage is SUSBMEnhanceImage || RImage is SUSBMImage)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches the exact type only, unlike the other checks. A type derived from
        /// EVRELIOEnhanceImage, such as SUSBCDImage or SUSBBImage, does not count here.
        /// </summary>
        public bool ContainsB_C_PDI()
        {
            if (LImage != null || RImage != null)
            {
                if (LImage != null && (LImage.GetType() == typeof(EVRELIOEnhanceImage) ||
                                            LImage.GetType() == typeof(EVRELIOColorExImage) ||
                                            LImage.GetType() == typeof(EVRELIOPowerExImage)))
                {
                    return true;
                }
                if (RImage != null && (RImage.GetType() == typeof(EVRELIOEnhanceImage) ||
                                            RImage.GetType() == typeof(EVRELIOColorExImage) ||
                                            RImage.GetType() == typeof(EVRELIOPowerExImage)))
                {
                    return true;
                }
            }
            return false;
        }

        public bool LeftIsBM()
        {
            if (LImage != null)
            {
                if (LImage is SUSBMEnhanceImage || LImage is SUSBMImage)
                {
                    return true;
                }
            }
            return false;
        }

        public bool RightIsBM()
        {
            if (RImage != null)
            {
                if (RImage is SUSBMEnhanceImage || RImage is SUSBMImage)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
