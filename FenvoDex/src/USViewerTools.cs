/*
 * Maps a measurement anchor type and selection state to the icon bitmap drawn for it. Each icon is
 * a PNG loaded from the MeasureIcons resources through a relative URI. Types 0 through 4 each have
 * a selected and an unselected image, and the selected flag decides which of the two switch
 * statements runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace FenvoDex
{
    internal class USViewerTools
    {
        private static DateTime startDate;
        private static DateTime prestartDate;
        private static List<DateTime> alltimes = new List<DateTime>();
        private static bool LogstartDate = true;
        private static double lastlittletick = 0;
        private static double lastbigtick = 0;
        /// <summary>
        /// Each call builds a new BitmapImage instead of reusing one. The result is never null,
        /// because every branch, including default, assigns it.
        /// </summary>
        public static BitmapImage GetAnchorBitmap(int anchorType, bool selected)
        {
            BitmapImage b_img = null;
            // The selected set mirrors the unselected set below case for case and differs only in
            // file name, so a new anchor type needs a case in both switches.
            if (selected)
            {
                switch (anchorType)
                {
                    case 0:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/cha_liang.png", UriKind.Relative));
                        break;
                    case 1:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/mi_liang.png", UriKind.Relative));
                        break;
                    case 2:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/shiquan_liang.png", UriKind.Relative));
                        break;
                    case 3:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/shi_liang.png", UriKind.Relative));
                        break;
                    case 4:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/traceh.png", UriKind.Relative));
                        break;
                    // Any type outside 0 to 4, such as 5 or -1, falls back to the type 0 selected
                    // icon instead of failing.
                    default:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/cha_liang.png", UriKind.Relative));
                        break;
                }
            }
            else
            {
                switch (anchorType)
                {
                    case 0:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/cha.png", UriKind.Relative));
                        break;
                    case 1:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/mi.png", UriKind.Relative));
                        break;
                    case 2:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/shiquan.png", UriKind.Relative));
                        break;
                    case 3:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/shi.png", UriKind.Relative));
                        break;
                    case 4:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/trace.png", UriKind.Relative));
                        break;
                    // The unselected state uses the same fallback, so an unknown type still gets
                    // the type 0 image.
                    default:
                        b_img = new BitmapImage(new Uri("/Resources/MeasureIcons/cha.png", UriKind.Relative));
                        break;
                }
            }

            return b_img;

        }
    }
}
