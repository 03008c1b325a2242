/*
 * Pairs a pulsed-wave image with a color image in one SUSBCDImage. The two static fields keep the
 * latest image of each kind, and every call fills the missing half from them. The color frame's
 * RawData is stored in rawPwBData and written into the PW images, so a PW frame carries the B data
 * of the latest color frame. If a PW frame arrives before any color frame, the result has a null
 * ColorExImage and the PW image keeps its own RawData. Reset clears both stored images and the B
 * data.
 */
namespace TorriLin.OldUSKit
{
    public class USBCDImageFactory
    {
        /// <summary>
        /// Public and static, so code outside this class can read or replace the stored color image
        /// between calls.
        /// </summary>
        public static EVRELIOColorExImage ColorExImage = null;
        static SUSPWExImage PWExImage = null;

        public byte[] rawPwBData;

        static USBCDImageFactory instance = new USBCDImageFactory();
        public static USBCDImageFactory GetInstance()
        {
            return USBCDImageFactory.instance;
        }

        private USBCDImageFactory()
        {

        }
        public void Reset()
        {
            ColorExImage = null;
            PWExImage = null;
            rawPwBData = null;
        }
        /// <summary>
        /// The "is" checks accept subclasses, and the PW check runs first. newImage must not be
        /// null.
        /// </summary>
        public SUSBCDImage CreateUSBCDImage(EVRELIORawImage newImage)
        {
            SUSBCDImage ret = new SUSBCDImage();
            newImage.CopyGeneralParams(ret);
            // Only SUSPWExImage and EVRELIOColorExImage are accepted. Any other type returns null and
            // leaves the stored images unchanged.
            if (newImage is SUSPWExImage)
            {
                #region PW
                SUSPWExImage tempImage = newImage as SUSPWExImage;
                ret.BiopsyEnhanceAngle = tempImage.BiopsyEnhanceAngle;
                ret.DynamicRange = tempImage.DynamicRange;
                ret.EnhanceLevel = tempImage.EnhanceLevel;
                ret.FocusPos = tempImage.FocusPos;
                ret.Gain = tempImage.Gain;
                ret.Harmonic = tempImage.Harmonic;
                ret.ProbeCap = tempImage.ProbeCap;
                // ret.RawData takes the PW image's own data here, before tempImage.RawData may be
                // replaced below. The frame's RawData and ret.PWExImage.RawData can therefore
                // differ.
                ret.RawData = tempImage.RawData;
                ret.MapTable = tempImage.MapTable;
                ret.TimeCap = tempImage.TimeCap;
                ret.Zoom = tempImage.Zoom;
                ret.NominalDepth = tempImage.NominalDepth;
                ret.LineCount = tempImage.LineCount;
                ret.SampleCount = tempImage.SampleCount;
                ret.InvolvedSample = tempImage.InvolvedSample;
                ret.DeadRegion = tempImage.DeadRegion;
                ret.SectorAngle = tempImage.SectorAngle;
                ret.SampleRate = tempImage.SampleRate;
                ret.Frequency = tempImage.Frequency;

                ret.DeadRegion = tempImage.DeadRegion;
                ret.SectorAngle = tempImage.SectorAngle;
                ret.SampleRate = tempImage.SampleRate;
                ret.InvolvedSample = tempImage.InvolvedSample;

                ret.ColorExImage = ColorExImage;
                // This changes the caller's PW image object in place, and that same object becomes
                // the stored PWExImage.
                if (rawPwBData != null)
                {
                    tempImage.RawData = rawPwBData;
                }
                ret.PWExImage = tempImage;
                PWExImage = tempImage;
                #endregion
            }
            else if (newImage is EVRELIOColorExImage)
            {
                #region ColorEx
                EVRELIOColorExImage tempImage = newImage as EVRELIOColorExImage;
                ret.BiopsyEnhanceAngle = tempImage.BiopsyEnhanceAngle;
                ret.DynamicRange = tempImage.DynamicRange;
                ret.EnhanceLevel = tempImage.EnhanceLevel;
                ret.FocusPos = tempImage.FocusPos;
                ret.Gain = tempImage.Gain;
                ret.Harmonic = tempImage.Harmonic;
                ret.ProbeCap = tempImage.ProbeCap;
                ret.RawData = tempImage.RawData;
                ret.MapTable = tempImage.MapTable;
                ret.TimeCap = tempImage.TimeCap;
                ret.Zoom = tempImage.Zoom;
                ret.NominalDepth = tempImage.NominalDepth;
                ret.SampleCount = tempImage.SampleCount;
                ret.InvolvedSample = tempImage.InvolvedSample;
                ret.DeadRegion = tempImage.DeadRegion;
                ret.SectorAngle = tempImage.SectorAngle;
                ret.SampleRate = tempImage.SampleRate;
                ret.LineCount = tempImage.LineCount;
                ret.Frequency = tempImage.Frequency;

                ret.ColorExImage = tempImage;

                ret.DeadRegion = tempImage.DeadRegion;
                ret.SectorAngle = tempImage.SectorAngle;
                ret.SampleRate = tempImage.SampleRate;
                ret.InvolvedSample = tempImage.InvolvedSample;
                ret.MapTable = tempImage.MapTable;
                // The color frame's data becomes the shared B data for every later PW frame. It is
                // also pushed into the stored PW image, which the returned frame also references.
                this.rawPwBData = tempImage.RawData;
                if (PWExImage != null)
                {
                    PWExImage.RawData = rawPwBData;
                }
                ret.PWExImage = PWExImage;
                ColorExImage = tempImage;
                #endregion
            }
            else
            {
                return null;
            }
            // Only reached for the two accepted types; the null return above skips it.
            ret.IsLinear = newImage.IsLinear;
            return ret;
        }
    }
}
