// Stands for the drawing half of OxyPlot.Wpf (OxyPlot.Wpf is not served; OxyPlot.Core is): an
// OxyPlot render context over a WPF DrawingContext with the primitives that line series and axes
// draw with (lines, polygons, text, clipping). Rectangles and ellipses come as polygons from
// RenderContextBase; images are not drawn.
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    internal class DrawingContextRenderContext : RenderContextBase
    {
        private readonly DrawingContext dc;
        private readonly double pixelsPerDip;
        private int clipCount;

        public DrawingContextRenderContext(DrawingContext dc, Visual visual)
        {
            this.dc = dc;
            pixelsPerDip = VisualTreeHelper.GetDpi(visual).PixelsPerDip;
        }

        public override int ClipCount => clipCount;

        /// <summary>
        /// In this stub, edgeRenderingMode is ignored here and in DrawPolygon, so edges keep WPF's
        /// default rendering, whereas OxyPlot.Wpf uses it to choose aliased or antialiased edges.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            Pen pen = CreatePen(stroke, thickness, dashArray, lineJoin);
            if (pen != null && points.Count > 1)
            {
                dc.DrawGeometry(null, pen, CreateGeometry(points, false));
            }
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            Brush brush = fill.IsVisible() ? new SolidColorBrush(ToColor(fill)) : null;
            Pen pen = CreatePen(stroke, thickness, dashArray, lineJoin);
            if ((brush != null || pen != null) && points.Count > 1)
            {
                dc.DrawGeometry(brush, pen, CreateGeometry(points, true));
            }
        }

        /// <summary>
        /// In this stub, maxSize is ignored, so long text is never clipped, whereas OxyPlot.Wpf
        /// clips text to that size.
        /// </summary>
        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible())
            {
                return;
            }
            FormattedText formatted = CreateText(text, fontFamily, fontSize, fontWeight);
            formatted.SetForegroundBrush(new SolidColorBrush(ToColor(fill)));
            double dx = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;
            dc.PushTransform(new TranslateTransform(p.X, p.Y));
            dc.PushTransform(new RotateTransform(rotation));
            dc.DrawText(formatted, new Point(dx, dy));
            dc.Pop();
            dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
            {
                return OxySize.Empty;
            }
            FormattedText formatted = CreateText(text, fontFamily, fontSize, fontWeight);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override void PushClip(OxyRect clippingRectangle)
        {
            dc.PushClip(new RectangleGeometry(new Rect(clippingRectangle.Left, clippingRectangle.Top, clippingRectangle.Width, clippingRectangle.Height)));
            clipCount++;
        }

        public override void PopClip()
        {
            dc.Pop();
            clipCount--;
        }

        private FormattedText CreateText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            // Any weight above normal becomes bold and any other weight becomes normal, whereas
            // OxyPlot.Wpf passes the numeric weight on as an OpenType weight.
            Typeface typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, fontWeight > FontWeights.Normal ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, pixelsPerDip);
        }

        /// <summary>OxyPlot's dashes are in pixels, WPF's in units of the pen's thickness.</summary>
        private static Pen CreatePen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0)
            {
                return null;
            }
            Pen pen = new Pen(new SolidColorBrush(ToColor(stroke)), thickness)
            {
                LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter,
            };
            if (dashArray != null && dashArray.Length > 0)
            {
                DoubleCollection dashes = new DoubleCollection();
                foreach (double d in dashArray)
                {
                    dashes.Add(d / thickness);
                }
                pen.DashStyle = new DashStyle(dashes, 0);
            }
            return pen;
        }

        private static StreamGeometry CreateGeometry(IList<ScreenPoint> points, bool closed)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                for (int i = 1; i < points.Count; i++)
                {
                    context.LineTo(new Point(points[i].X, points[i].Y), true, false);
                }
            }
            geometry.Freeze();
            return geometry;
        }

        private static Color ToColor(OxyColor c)
        {
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
