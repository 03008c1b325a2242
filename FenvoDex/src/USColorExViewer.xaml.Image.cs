using FenvoDex.ExtensionMethods;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TorriLin.OldUSKit;
using USModels;
using Point = System.Windows.Point;

namespace FenvoDex
{
    public partial class USColorExViewer
    {
        /// <summary>
        /// Shows a colour or power frame: the B image and its labels, the colour or power overlay
        /// with its bar, labels and velocity limits, the depth ruler with the colour focus, and the
        /// colour box. Before the viewer has a size the frame is kept and Page_Loaded shows it.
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
            ShowImageLabels(enhanceImage, enhanceImage.IsColorExImage() ? ProbeMode.MODE_COLOR : ProbeMode.MODE_PDI);
            linecount = rawImage.LineCount;
            samplecount = rawImage.SampleCount;
            if (rawImage is EVRELIOColorExImage color)
            {
                colorExImage = color;
                powerExImage = null;
                colorimage.Source = dsc.DscColorExImage(color)?.ToBitmapSource();
                PseudoColorBarImage.Source = dsc.PseudoColorBar()?.ToBitmapSource();
                ColorLabel.Content = "Color";
                GNLabel.Content = "GN: " + color.RawColor.Gain;
                BCF0Label.Content = "CF：" + color.RawColor.F0.ToString("0.0Mhz");
                SteerLabel.Content = "Steer: " + color.RawColor.SteerDegree;
                PRFLabel.Content = "PRF: " + ProcessPRF(color.RawColor.PRF / 1000.0) + "K";
                WFLabel.Content = "WF: " + color.RawColor.WFIndex;
                // Nyquist velocity at 60 degrees (cos = 0.5), halved, as the other colour viewers show it.
                double vMax = 154000.0 * color.RawColor.PRF / (4 * color.RawColor.F0 * 1000000 * 0.5) / 2 + 0.05;
                Uplabel.Content = vMax.ToString("0.0");
                Downlabel.Content = (-vMax).ToString("0.0");
                Uplabel.Visibility = Visibility.Visible;
                Downlabel.Visibility = Visibility.Visible;
                lineStart = color.RawColor.LineStart;
                lineEnd = color.RawColor.LineEnd;
                sampleStart = color.RawColor.SampleStart;
                sampleEnd = color.RawColor.SampleEnd;
                steer = color.RawColor.SteerDegree;
                focusposition = color.ColorExFocusPosition();
            }
            else if (rawImage is EVRELIOPowerExImage power)
            {
                powerExImage = power;
                colorExImage = null;
                colorimage.Source = dsc.DscPowerExImage(power)?.ToBitmapSource();
                PseudoColorBarImage.Source = dsc.PseudoPowerBar()?.ToBitmapSource();
                ColorLabel.Content = "PDI";
                GNLabel.Content = "GN: " + power.rawPower.gain;
                BCF0Label.Content = "CF：" + power.rawPower.f0.ToString("0.0Mhz");
                SteerLabel.Content = "Steer: " + power.rawPower.steerDegree;
                PRFLabel.Content = "PRF: " + ProcessPRF(power.rawPower.PRF / 1000.0) + "K";
                WFLabel.Content = "WF: " + power.rawPower.WFIndex;
                Uplabel.Visibility = Visibility.Hidden;
                Downlabel.Visibility = Visibility.Hidden;
                lineStart = power.rawPower.lineStart;
                lineEnd = power.rawPower.lineEnd;
                sampleStart = power.rawPower.sampleStart;
                sampleEnd = power.rawPower.sampleEnd;
                steer = power.rawPower.steerDegree;
                focusposition = power.ColorExFocusPosition();
            }
            else
            {
                colorimage.Source = null;
                return;
            }
            UpdateMarkPoint(dsc);
            if (needRefeshRuler || oldScale != dsc.M_dbScalePixel || oldFocus != focusposition)
            {
                needRefeshRuler = false;
                oldScale = dsc.M_dbScalePixel;
                oldFocus = focusposition;
                USScaleView.DrawScaleFocus(CanvasRuler, new double[] { focusposition }, dsc.M_dbScalePixel, Brushes.Lime);
            }
            DrawColorBox();
        }

        /// <summary>
        /// The colour box from lineStart..lineEnd and sampleStart..sampleEnd, steered, with its
        /// resize handle on the bottom-right corner.
        /// </summary>
        private void DrawColorBox()
        {
            var dsc = ColorDsc;
            USPoint lt = dsc.SteerDscMap(new USPoint(lineStart, sampleStart), steer);
            USPoint rt = dsc.SteerDscMap(new USPoint(lineEnd, sampleStart), steer);
            USPoint lb = dsc.SteerDscMap(new USPoint(lineStart, sampleEnd), steer);
            USPoint rb = dsc.SteerDscMap(new USPoint(lineEnd, sampleEnd), steer);
            USPoint centre = dsc.GetCenterPoint();
            double r1 = Math.Sqrt((lt.X - centre.X) * (lt.X - centre.X) + (lt.Y - centre.Y) * (lt.Y - centre.Y));
            double r2 = Math.Sqrt((lb.X - centre.X) * (lb.X - centre.X) + (lb.Y - centre.Y) * (lb.Y - centre.Y));
            DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, generalImage.IsLinear, generalImage.DeadRegion);
            DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
            previewPoint3 = new Point(rb.X, rb.Y);
        }

        /// <summary>
        /// Outlines the box: LT-LB and RB-RT along the scan lines, LB-RB and RT-LT as arcs of radius
        /// r2 and r1 round the probe centre (straight for a linear probe; the sweep turns with the
        /// sign of the dead region). Rebuilt only when a corner or the probe type changed.
        /// </summary>
        private void DrawPath(Canvas canvas, Point lt, Point lb, Point rb, Point rt, double r1, double r2, bool isLinear, double deadRegion)
        {
            if (!canvas.Children.Contains(colorSamplePath))
            {
                canvas.Children.Add(colorSamplePath);
            }
            if (lt == previousLT_Point && lb == previousLB_Point && rb == previousRB_Point && rt == previousRT_Point && previousIsLiner == isLinear)
            {
                return;
            }
            previousLT_Point = lt;
            previousLB_Point = lb;
            previousRB_Point = rb;
            previousRT_Point = rt;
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

        /// <summary>
        /// Frozen: traces and moves marks (RectangleCanvas_MouseMove). Live: drags the colour box.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e) => ColorBoxMouseMove(sender, e, IsMouseDown, MeasureCanvasView, RectangleCanvas_MouseMove, MoveColorBox);

        private void ColorCanvas_MouseMove(object sender, MouseEventArgs e) => ColorBoxMouseMove(sender, e, IsMouseDown, ColorCanvas, RectangleCanvas_MouseMove, MoveColorBox);

        /// <summary>
        /// The box the press took from the probe, dragged to point (DragColorBox), drawn as the
        /// probe took it.
        /// </summary>
        private void MoveColorBox(Point point)
        {
            var res = DragColorBox(ColorDsc, mousePointColor, point, MouseDown_LineStart, MouseDown_LineEnd, MouseDown_SampleStart, MouseDown_Volume);
            if (res == null)
            {
                return;
            }
            if (res.Value.lineStart >= 0) lineStart = res.Value.lineStart;
            if (res.Value.lineEnd >= 0) lineEnd = res.Value.lineEnd;
            if (res.Value.sampleStart >= 0) sampleStart = res.Value.sampleStart;
            if (res.Value.sampleEnd >= 0) sampleEnd = res.Value.sampleEnd;
            if (generalImage != null)
            {
                DrawColorBox();
            }
        }
    }
}
