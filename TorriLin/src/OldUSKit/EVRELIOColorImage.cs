/*
 * Colour image type that adds raw colour data to the enhanced image and reports itself as a colour
 * image.
 */
namespace TorriLin.OldUSKit {
    public class EVRELIOColorImage : EVRELIOEnhanceImage {
        /// <summary>
        /// 超声的彩色数据
        /// </summary>
        public EVRELIORawColor RawColor {
            get;
            set;
        }

        public override bool IsColorImage() {
            return true;
        }
    }
}
