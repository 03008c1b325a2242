using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenvoDex.Utils
{
    /// <summary>
    /// A 32-bit BGRA copy of a bitmap's pixels, shown as a WriteableBitmap or written into one, so
    /// an Image can keep one source object while its pixels change.
    /// </summary>
    public class Surface2D
    {
        private readonly int width;
        private readonly int height;
        private readonly byte[] pixels;

        public Surface2D(BitmapSource source)
        {
            BitmapSource bgra = source.Format == PixelFormats.Bgra32 ? source : new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            width = bgra.PixelWidth;
            height = bgra.PixelHeight;
            pixels = new byte[width * height * 4];
            bgra.CopyPixels(pixels, width * 4, 0);
        }

        public Task<WriteableBitmap> GetBmpSource()
        {
            var bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
            return Task.FromResult(bitmap);
        }

        /// <summary>
        /// Writes the pixels into the bitmap from its top-left corner, as far as both sizes reach.
        /// </summary>
        public Task WritePixels(WriteableBitmap target)
        {
            int w = Math.Min(width, target.PixelWidth);
            int h = Math.Min(height, target.PixelHeight);
            if (w > 0 && h > 0)
            {
                target.WritePixels(new Int32Rect(0, 0, w, h), pixels, width * 4, 0);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// An Image element showing the bitmap (null for no bitmap); the base line and selection
        /// index the viewer passes leave it as it is.
        /// </summary>
        public static Task<Image> BitmapSourceToBitmap(BitmapSource source, int baseLineIndex, int selectIndex)
        {
            return Task.FromResult(source == null ? null : new Image { Source = source });
        }
    }
}
