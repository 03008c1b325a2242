using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenvoDex.USTools
{
    /// <summary>
    /// Image helpers for thumbnails.
    /// </summary>
    static class ImageTool
    {
        /// <summary>
        /// The image scaled to width x height pixels.
        /// </summary>
        public static BitmapSource GetThumbnail(BitmapSource source, int width, int height)
        {
            return new TransformedBitmap(source, new ScaleTransform((double)width / source.PixelWidth, (double)height / source.PixelHeight));
        }
    }
}
