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
            ShowImageLabels(image, image.IsColorExImage() ? ProbeMode.MODE_COLOR : ProbeMode.MODE_PDI);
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
            UpdateRectangle();
        }
    }
}
