using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ScanConversion.ScanConversionPackage;
using OldUSKit.USDSC;

namespace FenvoDex
{
    /// <summary>
    /// The depth ruler beside an image: a short tick every 5 mm, a long one with the depth in cm
    /// every 10 mm, and a triangle at each focus depth (depths past the image are not drawn).
    /// Depths are read from the middle of the probe face (FaceDepth below the image top).
    /// </summary>
    public static class USScaleView
    {
        /// <summary>
        /// How far (mm) the middle of the probe face lies below the top of the image last
        /// converted: 0 for a linear probe; a convex face's corners are at the top, its middle
        /// r(1 - cos(half the sector)) lower.
        /// </summary>
        public static double FaceDepth()
        {
            SCSpirit spirit = USDscStudio.sharedInstance().LatestSpirit;
            double mmPerPixel = spirit.mmPerPixel();
            if (!(mmPerPixel > 0))
            {
                return 0;
            }
            SCPoint middleLine = spirit.reDscMap(new SCPoint(spirit.getCenterPoint().x, spirit.getGrayHeight() / 2));
            return spirit.dscMap(new SCPoint(middleLine.x, 0), 0).y * mmPerPixel;
        }

        public static void DrawScaleFocus(Canvas canvas, double[] focuses, double mmPerPixel, Brush brush)
        {
            canvas.Children.Clear();
            if (!(mmPerPixel > 0))
            {
                return;
            }
            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;
            double face = FaceDepth() / mmPerPixel;
            for (int mm = 0; face + mm / mmPerPixel <= height; mm += 5)
            {
                double y = face + mm / mmPerPixel;
                bool isCm = mm % 10 == 0;
                canvas.Children.Add(new Line { X1 = width, X2 = width - (isCm ? 10 : 5), Y1 = y, Y2 = y, Stroke = brush, StrokeThickness = 1 });
                if (isCm && mm > 0)
                {
                    TextBlock label = new TextBlock { Text = (mm / 10).ToString(), Foreground = brush, FontSize = 10 };
                    Canvas.SetLeft(label, width - 24);
                    Canvas.SetTop(label, y - 7);
                    canvas.Children.Add(label);
                }
            }
            if (focuses == null)
            {
                return;
            }
            foreach (double focus in focuses)
            {
                double y = face + focus / mmPerPixel;
                if (y < 0 || y > height)
                {
                    continue;
                }
                canvas.Children.Add(new Polygon
                {
                    Points = new PointCollection { new Point(width - 12, y), new Point(width - 18, y - 4), new Point(width - 18, y + 4) },
                    Fill = brush
                });
            }
        }
    }
}
