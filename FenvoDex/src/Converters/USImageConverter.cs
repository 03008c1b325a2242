using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace FenvoDex.Converters
{
    /// <summary>
    /// Image conversions for saved exams, reports and DICOM export.
    /// </summary>
    public static class USImageConverter
    {
        /// <summary>
        /// Loads an image file; a missing file gives null instead of an image (from ReportDocPage).
        /// </summary>
        public static BitmapSource GetBitmapSource(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }
            return new BitmapImage(new Uri(fileName, UriKind.Absolute));
        }

        /// <summary>
        /// Copies a WPF bitmap into a GDI+ bitmap through a lossless PNG stream.
        /// </summary>
        public static System.Drawing.Bitmap ImageSourceToBitmap(BitmapSource bitmapSource)
        {
            MemoryStream ms = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(ms);
            ms.Position = 0;
            return new System.Drawing.Bitmap(ms);
        }
    }
}
