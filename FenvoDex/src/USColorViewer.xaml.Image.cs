using FenvoDex.ExtensionMethods;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorriLin.OldUSKit;
using USModels;
using Point = System.Windows.Point;

namespace FenvoDex
{
    public partial class USColorViewer
    {
        /// <summary>
        /// Shows a colour or power frame: the B image, the grey bar and the B-mode labels, then the
        /// overlay with its box through PutColorImage or PutPowerImage. Before the viewer has a size
        /// the frame is kept and Page_Loaded shows it.
        /// </summary>
        public override void SetRawImage(EVRELIORawImage rawImage)
        {
            if (!ReadyToShow(rawImage, ColorCanvas))
            {
                return;
            }
            enhanceImage = rawImage as EVRELIOEnhanceImage;
            if (enhanceImage == null)
            {
                return;
            }
            var dsc = ColorDsc;
            imageView.Source = dsc.DscImage(enhanceImage)?.ToBitmapSource();
            if (needRefeshRuler || oldScale != dsc.M_dbScalePixel)
            {
                needRefeshRuler = false;
                GrayImage.Source = dsc.GetGrayBar()?.ToBitmapSource();
            }
            ShowImageLabels(enhanceImage, enhanceImage.IsColorImage() ? ProbeMode.MODE_COLOR : ProbeMode.MODE_PDI);
            if (rawImage is EVRELIOColorImage color)
            {
                PutColorImage(color);
            }
            else if (rawImage is EVRELIOPowerImage power)
            {
                PutPowerImage(power);
            }
        }

        /// <summary>
        /// Outlines the colour box on the canvas: LT-LB and RB-RT along the scan lines, LB-RB and
        /// RT-LT as arcs of radius r2 and r1 round the probe centre (straight for a linear probe;
        /// the sweep turns with the sign of the dead region). The geometry is rebuilt only when a
        /// corner, radius, dead region or the probe type changed.
        /// </summary>
        private void DrawPath(Canvas canvas, Point lt, Point lb, Point rb, Point rt, double r1, double r2, bool isLinear, double deadRegion)
        {
            if (!canvas.Children.Contains(colorSamplePath))
            {
                canvas.Children.Add(colorSamplePath);
            }
            if (lt == previousLT_Point && lb == previousLB_Point && rb == previousRB_Point && rt == previousRT_Point
                && r1 == previousR1 && r2 == previousR2 && deadRegion == previousDeadRegion && previousIsLiner == isLinear)
            {
                return;
            }
            previousLT_Point = lt;
            previousLB_Point = lb;
            previousRB_Point = rb;
            previousRT_Point = rt;
            previousR1 = r1;
            previousR2 = r2;
            previousDeadRegion = deadRegion;
            previousIsLiner = isLinear;

            var segments = new PathSegmentCollection { new LineSegment(lb, true) };
            if (isLinear)
            {
                segments.Add(new LineSegment(rb, true));
                segments.Add(new LineSegment(rt, true));
                segments.Add(new LineSegment(lt, true));
            }
            else
            {
                segments.Add(new ArcSegment(rb, new Size(r2, r2), 0, false, deadRegion < 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                segments.Add(new LineSegment(rt, true));
                segments.Add(new ArcSegment(lt, new Size(r1, r1), 0, false, deadRegion < 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
            }
            colorSamplePath.Data = new PathGeometry(new[] { new PathFigure(lt, segments, true) });
        }
    }
}
