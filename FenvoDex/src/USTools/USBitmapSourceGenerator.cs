/*
 * Wraps raw pixel buffers as 96-DPI WPF bitmaps and returns null when no buffer is given.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace FenvoDex.USTools
{
    class USBitmapSourceGenerator
    {
        internal static BitmapSource makeImageWithData(byte[] pixels, int width, int height)
        {
            if (pixels == null) { return null; }
            // Bgra32 takes four bytes per pixel, so a 640×480 image needs exactly 1,228,800 bytes;
            // any other length returns null.
            int strideBitmap = width * 4;
            if (strideBitmap * height != pixels.Length)
            {
                return null;
            }
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, strideBitmap);

        }

        internal static BitmapSource makeImageWithData_Gray8(byte[] pixels, int width, int height)
        {
            if (pixels == null) { return null; }
            // Gray8 is one byte per pixel, so each row is width bytes long.
            int strideBitmap = width;

            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, pixels, strideBitmap);

        }
    }
}
