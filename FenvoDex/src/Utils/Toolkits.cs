using FenvoDex.ExtensionMethods;
using OldUSKit.USDSC;
using System.Windows.Media.Imaging;
using TorriLin.OldUSKit;

namespace FenvoDex.Utils
{
    public static class Toolkits
    {
        /// <summary>
        /// The B-mode frame scan-converted by the shared converter at its current size.
        /// </summary>
        public static BitmapSource GetBitmapImageFromUSImage(EVRELIOEnhanceImage image)
        {
            return USDSCor.GetInstance().DscImage(image).ToBitmapSource();
        }
    }
}
