using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenvoDex.Utils
{
    public static class ImageTool
    {
        /// <summary>
        /// The bitmap scaled to width x height pixels, frozen so it can cross threads.
        /// </summary>
        public static BitmapSource GetThumbnail(BitmapSource source, int width, int height)
        {
            var thumbnail = new TransformedBitmap(source, new ScaleTransform((double)width / source.PixelWidth, (double)height / source.PixelHeight));
            thumbnail.Freeze();
            return thumbnail;
        }
    }
}
