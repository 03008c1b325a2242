using FenvoDex.ExtensionMethods;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TorriLin.OldUSKit;
using USModels;
using Point = System.Windows.Point;

namespace FenvoDex
{
    public partial class USColorExHalfViewer
    {
        /// <summary>
        /// The frame shown last (null: the half was cleared); shown again when the image resizes.
        /// </summary>
        private EVRELIORawImage rawImage;

        /// <summary>
        /// The B image of a colour or power frame, filling the half, and its labels. The image takes
        /// the half's size first, since ColorDsc converts to the size of imageView.
        /// </summary>
        private void ShowBImage(EVRELIOEnhanceImage image)
        {
            if (image == null || BaseSizeCanvas.ActualWidth <= 0 || BaseSizeCanvas.ActualHeight <= 0)
            {
                return;
            }
            generalImage = image;
            enhanceImage = image;
            linecount = image.LineCount;
            samplecount = image.SampleCount;
            imageView.Width = BaseSizeCanvas.ActualWidth;
            imageView.Height = BaseSizeCanvas.ActualHeight;
            imageView.Source = ColorDsc.DscImage(image)?.ToBitmapSource();
            timeLabel.Text = image.TimeCap.ToString("yyyy-MM-dd HH:mm:ss");
            gainLabel.Content = string.Format("GN:{0}dB", image.Gain);
            depthLabel.Content = string.Format("D:{0}mm", image.GetNominalDepth());
            USParam param = image.GetUSParam(image.IsColorExImage() ? ProbeMode.MODE_COLOR : ProbeMode.MODE_PDI, image.Harmonic);
            MILabel.Content = param.MI.ToString("0.0");
            TISLabel.Content = param.TIS.ToString("0.0");
            ENHLabel.Content = "ENH: " + image.EnhanceLevel;
            DRLabel.Content = "DR: " + image.DynamicRange;
            FLabel.Content = "F: " + (image.Harmonic ? "H" : "") + image.Frequency.ToString("0.0") + " MHz";
        }

        /// <summary>
        /// The colour box from lineStart..lineEnd and sampleStart..sampleEnd, steered, with its
        /// resize handle, and the depth ruler with the colour focus when scale or focus changed.
        /// </summary>
        private void UpdateRectangle()
        {
            if (enhanceImage == null)
            {
                return;
            }
            var dsc = ColorDsc;
            USPoint lt = dsc.SteerDscMap(new USPoint(lineStart, sampleStart), steer);
            USPoint rt = dsc.SteerDscMap(new USPoint(lineEnd, sampleStart), steer);
            USPoint lb = dsc.SteerDscMap(new USPoint(lineStart, sampleEnd), steer);
            USPoint rb = dsc.SteerDscMap(new USPoint(lineEnd, sampleEnd), steer);
            USPoint centre = dsc.GetCenterPoint();
            double r1 = Math.Sqrt((lt.X - centre.X) * (lt.X - centre.X) + (lt.Y - centre.Y) * (lt.Y - centre.Y));
            double r2 = Math.Sqrt((lb.X - centre.X) * (lb.X - centre.X) + (lb.Y - centre.Y) * (lb.Y - centre.Y));
            DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, enhanceImage.IsLinear, enhanceImage.DeadRegion);
            DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
            if (needRefeshRuler || oldScale != dsc.M_dbScalePixel || oldFocus != focusposition)
            {
                needRefeshRuler = false;
                oldScale = dsc.M_dbScalePixel;
                oldFocus = focusposition;
                USScaleView.DrawScaleFocus(CanvasRuler, new double[] { focusposition }, dsc.M_dbScalePixel, Brushes.Lime);
            }
        }

        private void ImageView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            needRefeshRuler = true;
            if (rawImage != null)
            {
                SetRawImage(rawImage);
            }
        }

        /// <summary>
        /// Frozen: traces and moves marks (RectangleCanvas_MouseMove). Live: drags the colour box.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsLive)
            {
                RectangleCanvas_MouseMove(sender, e);
            }
            else if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                MoveColorBox(e.GetPosition(MeasureCanvasView));
            }
        }

        private void ColorCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsLive)
            {
                RectangleCanvas_MouseMove(sender, e);
            }
            else if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                MoveColorBox(e.GetPosition(ColorCanvas));
            }
        }

        /// <summary>
        /// The drag from the press point, in lines and samples, moves the box the press took from
        /// the probe, or while isSizeAdjustable grows it about its centre (at least 4 samples
        /// deep). The probe answers with the box it took (-1 for a side it kept), which is drawn.
        /// </summary>
        private void MoveColorBox(Point point)
        {
            if (!OperateProbe.IsConnected)
            {
                return;
            }
            var box = DraggedColorBox(ColorDsc.ReDSCMap(mousePointColor.X, mousePointColor.Y), ColorDsc.ReDSCMap(point.X, point.Y),
                MouseDown_LineStart, MouseDown_LineEnd, MouseDown_SampleStart, MouseDown_Volume);
            if (box == null)
            {
                return;
            }
            var res = OperateProbe.SetColorRectangle(box.Value.lineStart, box.Value.lineEnd, box.Value.sampleStart, box.Value.sampleEnd, !isSizeAdjustable);
            if (res.Item1 >= 0) lineStart = res.Item1;
            if (res.Item2 >= 0) lineEnd = res.Item2;
            if (res.Item3 >= 0) sampleStart = res.Item3;
            if (res.Item4 >= 0) sampleEnd = res.Item4;
            UpdateRectangle();
        }
    }
}
