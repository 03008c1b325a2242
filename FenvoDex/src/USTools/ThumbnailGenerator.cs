/*
 * Makes a half-size thumbnail of a bitmap by passing halved pixel dimensions to
 * ImageTool.GetThumbnail.
 */
using System.Windows.Media.Imaging;
using System.Windows;

using System.Windows.Controls;


namespace FenvoDex.USTools
{
    class ThumbnailGenerator
    {
        const int scale = 10;
        static int thumbnailDisplayWidth { get; } = 260;
        static int thumbnailDisplayHeight { get; set; } = 100;
        static int Width { get; } = 1300;
        static int Height { get; set; } = 500;

        static bool Inited = false;

        const string DSCForDisplay = "DSCForDisplay";
        public static BitmapSource GetThumbnail(BitmapSource BigBmp)
        {
            int width = BigBmp.PixelWidth;
            int height = BigBmp.PixelHeight;
            int w = BigBmp.PixelWidth;
            int h = BigBmp.PixelHeight;

            // Casting to int truncates, so an 801×601 image asks for a 400×300 thumbnail.
            w = (int)(width * 0.5); h = (int)(height * 0.5);

            return ImageTool.GetThumbnail(BigBmp, w, h);
        }


    }
}
