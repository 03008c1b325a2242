/*
 * Combines a pulsed-wave image and a color image in one frame, which USBCDImageFactory fills. The
 * constructor sets IsColorProbe, and IsBCDImage reports true.
 */
namespace TorriLin.OldUSKit
{
    public class SUSBCDImage:EVRELIOEnhanceImage
    {
        public SUSBCDImage()
        {
            this.IsColorProbe = true;
        }
        public SUSPWExImage PWExImage;
        public EVRELIOColorExImage ColorExImage;

        public override bool IsBCDImage()
        {
            return true;
        }
    }
}
