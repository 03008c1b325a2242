using TorriLin.OldUSKit;

namespace FenvoDex.Utils
{
    public static class UltrasoundFilter
    {
        /// <summary>
        /// The B frame to show under a PW frame: the viewer's B frame when it is a plain B-mode frame
        /// of the same scan (line and sample count), otherwise null, so the PW frame's own B data is used.
        /// </summary>
        public static EVRELIORawImage BmimanImageFilter(SUSPWExImage pwImage, EVRELIORawImage bImage)
        {
            if (bImage == null || bImage == pwImage || bImage.IsPWExImage() || bImage.IsPWImage() || bImage.RawData == null)
            {
                return null;
            }
            if (bImage.LineCount != pwImage.LineCount || bImage.SampleCount != pwImage.SampleCount)
            {
                return null;
            }
            return bImage;
        }
    }
}
