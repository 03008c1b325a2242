/*
 * Measures heart rate from two markers placed in the lower two-fifths of a PW image canvas, and
 * shows three dashed vertical guides and a label with beats per minute. AddAnchor creates the
 * first marker and then the second. SetPosition moves whichever marker SelectedAnchor points at,
 * and HitTest or AddAnchor set that field beforehand. Draw positions the guides and calls
 * DrawResult, which calls calcHeartbeat. calcHeartbeat rebuilds the velocity and time scales from
 * the current raw image, then turns the horizontal distance between the markers into a rate.
 * Deselect resets the highlight and selection state that HitTest sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using TorriLin.OldUSKit;
using USModels;

namespace FenvoDex
{
    public class USMeasurePWHeartRate : USMeasure
    {
        /// <summary>
        /// The two markers of this measurement; either one stays null until AddAnchor creates it,
        /// and every drawing and calculation step checks for null.
        /// </summary>
        public USMeasures.Anchor firstAnchor;
        public USMeasures.Anchor secondAnchor;
        protected string stringVelocity = null;

        string MeasureVelocity = "";
        /// <summary>
        /// Heading shown above the bpm value in the result label.
        /// </summary>
        string MeasureHeartRate2 = "";
        /// <summary>
        /// The guide lines start lime; Deselect turns them white and an anchor hit in HitTest turns
        /// them lime again.
        /// </summary>
        Line firstdashLineVertical = new Line() { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = Brushes.Lime, StrokeThickness = 2 };
        Line middledashLineVertical = new Line() { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = Brushes.Lime, StrokeThickness = 2 };
        Line seconddashLineVertical = new Line() { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = Brushes.Lime, StrokeThickness = 2 };
        public USMeasurePWHeartRate(string measureVelocity, string measureHeartRate2)
        {
            MeasureVelocity = measureVelocity;
            MeasureHeartRate2 = measureHeartRate2;
        }

        /// <summary>
        /// Rebuilds the shared Anchors list on each call, so it may hold null entries while the
        /// measurement is incomplete.
        /// </summary>
        public override List<USMeasures.Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            return Anchors;
        }

        /// <summary>
        /// The valid area is the bottom two-fifths of the canvas: a height of 500 gives a rectangle
        /// from y 300 with height 200, across the full width.
        /// </summary>
        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);
            double x = 0;
            double y = CurrentMeasureCanvas.ActualHeight * 3 / 5;
            double width = CurrentMeasureCanvas.ActualWidth;
            double height = CurrentMeasureCanvas.ActualHeight * 2 / 5;
            this.ValidMeasureReact = new USRect(x, y, width, height);

            // The active rectangle is resized only while a marker is still missing; AddAnchor
            // removes it once both exist.
            if (!IsCreateYet() && ActiveMeasureRectangle != null)
            {
                ActiveMeasureRectangle.Height = height;
                ActiveMeasureRectangle.Width = width;
                Canvas.SetTop(ActiveMeasureRectangle, y);
            }
        }

        /// <summary>
        /// Draw runs repeatedly, so each element is added only if it is not already a child; WPF
        /// throws when the same element is added to a panel twice.
        /// </summary>
        private void AddControlsToCanvas(Canvas canvas)
        {
            if (!canvas.Children.Contains(firstdashLineVertical))
            {
                canvas.Children.Add(firstdashLineVertical);
            }
            if (!canvas.Children.Contains(middledashLineVertical))
            {
                canvas.Children.Add(middledashLineVertical);
            }
            if (!canvas.Children.Contains(seconddashLineVertical))
            {
                canvas.Children.Add(seconddashLineVertical);
            }
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
        }
        public override void Draw(Canvas canvas, object obj = null)
        {
            if (canvas == null)
            {
                return;
            }

            base.CurrentMeasureCanvas = canvas;
            AddControlsToCanvas(canvas);
            // The middle guide sits halfway between the markers, so anchors at x 100 and 300 put
            // it at x 200, running from 3/5 of the height to the bottom.
            if (firstAnchor != null && secondAnchor != null)
            {
                this.middledashLineVertical.X1 = (firstAnchor.positionX + secondAnchor.positionX) / 2;
                middledashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                middledashLineVertical.X2 = (firstAnchor.positionX + secondAnchor.positionX) / 2;
                middledashLineVertical.Y2 = canvas.ActualHeight;
            }
            if (firstAnchor != null)
            {
                // The anchor is drawn highlighted when it is the one currently selected.
                firstAnchor.Draw(canvas, firstAnchor == base.SelectedAnchor);

                firstdashLineVertical.X1 = firstAnchor.positionX;
                firstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 = canvas.ActualHeight;

            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == base.SelectedAnchor);

                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;
            }
            // DrawResult runs even without markers, in which case calcHeartbeat returns 0 and the
            // label shows 0bpm.
            DrawResult(canvas);
        }

        public void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            // The "0bpm" format rounds to a whole number and appends the literal unit text.
            measureInfo.Content = MeasureHeartRate2 + ":\r\n" + calcHeartbeat().ToString("0bpm");
            // Uses the label's ActualHeight, which reflects the last layout pass rather than the
            // content just assigned.
            this.Height = measureInfo.ActualHeight;
            Panel.SetZIndex(measureInfo, -2);
            // IsHitlabel is set by HitTest when the click falls inside the label.
            if (IsHitlabel)
            {
                measureInfo.Background = Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else
            {
                measureInfo.Background = Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }
            measureInfo.AnchorImage = AnchorBitmap.Source;
        }

        /// <summary>
        /// 计算速度值需要的比例尺
        /// </summary>
        /// <param name="PWImage"></param>
        private void SetScales(SUSPWExImage PWImage)
        {
            // PRF stays a float here, unlike the SUSPWImage overload, which reads it as a double.
            float PRF = PWImage.rawPW.PRF;   //脉冲重复频率 压缩前
            double f0 = PWImage.rawPW.f0 * 1000000;    //多普勒发射频率
            const double C = 154000;    //v = f0*Δi
            double Cos = Math.Cos(PWImage.rawPW.angle / 180f * Math.PI);

            // Worked example: PRF 4000, an f0 field of 2 (2,000,000 after scaling) and angle 0
            // give 154000*4000/(4*2000000*1) = 77. An angle near 90 drives the cosine toward 0 and
            // the result toward very large values.
            double MaximumVel = (C * PRF) / (4 * f0 * Cos);

            double stand_length = this.CurrentCanvasHeight * 0.4;
            // Half of the 0.4 canvas-height band corresponds to MaximumVel; with a canvas height
            // of 500 the half-band is 100 px, so 77 becomes 0.77 per pixel.
            double vel = (double)(MaximumVel / (stand_length / 2));
            this.SetScale(vel);

            double timeAuxLine = (double)this.CurrentCanvasWidth - 90;
            // Integer division happens before the conversion to double, so 1000 samples give 7
            // frames and the remainder is dropped.
            double frameCount = PWImage.rawPW.pwWaveData.Length / 128;
            double wavePRF = PWImage.rawPW.wavePRF;   //压缩后频率
            double timePerFrame = frameCount / wavePRF;
            // The width minus 90 is the drawable time axis: a width of 890 gives 800, and
            // frameCount 256 with wavePRF 256 gives 1, so timeScale is 800.
            double timeScale = timeAuxLine / timePerFrame;
            setTimeScale(timeScale);
            setBaseLineIndex(PWImage.BaseLineIndex);
        }
        /// <summary>
        /// Same as the SUSPWExImage overload, except that the compressed rate is derived from PRF
        /// instead of being read from the raw data.
        /// </summary>
        private void SetScales(SUSPWImage PWImage)
        {
            //计算典型速度（速度-时间曲线）的比例尺
            double PRF = PWImage.rawPW.PRF;   //脉冲重复频率 压缩前
            double f0 = PWImage.rawPW.f0 * 1000000;    //多普勒发射频率
            const double C = 154000;    //v = f0*Δi
            double Cos = Math.Cos(PWImage.rawPW.angle / 180f * Math.PI);

            double MaximumVel = (C * PRF) / (4 * f0 * Cos);

            double stand_length = this.CurrentCanvasHeight * 0.4;
            double vel = (double)(MaximumVel / (stand_length / 2));
            this.SetScale(vel);

            double timeAuxLine = (double)this.CurrentCanvasWidth - 90;
            double frameCount = PWImage.rawPW.pwWaveData.Length / 128;
            // The compressed rate is PRF/16 here; PRF 4096 gives 256.
            double wavePRF = PRF / 16;   //压缩后频率
            double timePerFrame = frameCount / wavePRF;
            double timeScale = timeAuxLine / timePerFrame;
            setTimeScale(timeScale);
            setBaseLineIndex(PWImage.BaseLineIndex);
        }

        protected double calcHeartbeat()
        {
            // Both type checks run in turn; when the raw image matches neither type, or is null,
            // no scale is recomputed and the existing timeScale is used.
            if (this.CurrentRawImage != null)
            {
                var pw2 = this.CurrentRawImage as SUSPWExImage;
                if (pw2 != null)
                {
                    SetScales(pw2);
                }
                var pw1 = this.CurrentRawImage as SUSPWImage;
                if (pw1 != null)
                {
                    SetScales(pw1);
                }
            }

            double result = 0;
            if (firstAnchor != null&& secondAnchor!=null)
            {
                // Only the horizontal distance counts, and the marker order does not matter. When
                // both markers share an x, interval is 0 and the double division gives infinity.
                double interval = Math.Abs(firstAnchor.positionX - secondAnchor.positionX) / timeScale;

                // The span between the two markers counts as two beats, so the rate is 120 /
                // interval. For example, markers 200 px apart with a time scale of 100 px/s give
                // an interval of 2 s and a result of 2 / 2 * 60 = 60. The "0bpm" format
                // then rounds it to a whole number.
                result = 2 / interval * 60;
            }


            return result;
        }
        /// <summary>
        /// Hit order is the result label first, then the second marker, then the first, then the
        /// result area. When markers overlap, the second wins.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            // 检测是否点到了DonePlane本身
            var isHitRect = (point.X > Canvas.GetLeft(this.measureInfo) && point.X < Canvas.GetLeft(this.measureInfo) + this.measureInfo.ActualWidth
                                && point.Y > Canvas.GetTop(this.measureInfo) && point.Y < Canvas.GetTop(this.measureInfo) + this.measureInfo.ActualHeight);
            // A label hit returns before any marker test, so SelectedAnchor keeps its previous
            // value.
            if (isHitRect)
            {
                this.IsHitlabel = true;
                return this;
            }
            else
            {
                this.IsHitlabel = false;
            }
            // 检测点击区域
            if (secondAnchor != null)
            {
                this.SelectedAnchor = secondAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    firstdashLineVertical.Stroke = Brushes.Lime;
                    middledashLineVertical.Stroke = Brushes.Lime;
                    seconddashLineVertical.Stroke = Brushes.Lime;
                    return this;
                }
            }
            if (firstAnchor != null)
            {
                SelectedAnchor = firstAnchor.HitTest(point);

                if (SelectedAnchor != null)
                {
                    firstdashLineVertical.Stroke = Brushes.Lime;
                    middledashLineVertical.Stroke = Brushes.Lime;
                    seconddashLineVertical.Stroke = Brushes.Lime;
                    return this;
                }
            }
            // Null is returned only when nothing was hit, and then the marker and result
            // selections are cleared as well.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            else
            {
                resultSelected = false;
                SelectedAnchor = null;
                resultSelected = false;
                return null;
            }
        }
        /// <summary>
        /// Does nothing without a selected anchor. X is normalized by the canvas width minus the
        /// velocity ruler width and Y by the full height, so pxY 300 on a canvas 500 high stores
        /// DscY 0.6.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (SelectedAnchor != null)
            {
                double dscx = pxX / (CurrentMeasureCanvas.ActualWidth - USModels.NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH);
                double dscy = pxY / CurrentMeasureCanvas.ActualHeight;
                SelectedAnchor.Location.DscX = dscx;
                SelectedAnchor.Location.DscY = dscy;
                SelectedAnchor.positionX = pxX;
                SelectedAnchor.positionY = pxY;
            }
        }

        /// <summary>
        /// Each call fills the first empty marker slot. Once both markers exist, further calls add
        /// nothing and only rerun the rectangle removal.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex = "0")
        {
            if (firstAnchor == null)
            {
                firstAnchor = new USMeasures.Anchor(this.anchorType);
                // The new anchor is selected only for the duration of the SetPosition call, which
                // acts on SelectedAnchor, and is deselected right after.
                SelectedAnchor = firstAnchor;
                SetPosition(point.X, point.Y);


                SelectedAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                // Each anchor gets the screen-conversion handler and the vertical limit handler
                // before it is used.
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new USMeasures.Anchor(this.anchorType);
                SelectedAnchor = secondAnchor;
                SetPosition(point.X, point.Y);

                SelectedAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }

            // With both markers placed, the active rectangle is collapsed and taken off the
            // canvas, so IsCreateYet now returns true and InitActiveArea stops resizing it.
            if (firstAnchor != null && secondAnchor != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
            }
        }
        // 将模型Location 转换为 界面展示Canvas
        public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
        {
            if (firstAnchor == null)
            {
                firstAnchor = new USMeasures.Anchor(this.anchorType);
                firstAnchor.Location.AreaIndex = areaIndex;
                firstAnchor.Location.DscX = dscx;
                firstAnchor.Location.DscY = dscy;

                firstAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new USMeasures.Anchor(this.anchorType);
                secondAnchor.Location.AreaIndex = areaIndex;
                secondAnchor.Location.DscX = dscx;
                secondAnchor.Location.DscY = dscy;
                secondAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
            }
        }

        /// <summary>
        /// Copies the bitmap only to markers that already exist, so a marker created later does not
        /// receive it from this call.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = this.AnchorBitmap;
            }
            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = this.AnchorBitmap;
            }
        }
        /// <summary>
        /// 是否曲线类的测量方式
        /// </summary>
        /// <returns></returns>
        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// The measurement counts as created only when both markers exist.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears label, marker and result selection together and turns all three guides white.
        /// </summary>
        public override void Deselect()
        {
            firstdashLineVertical.Stroke = Brushes.White;
            middledashLineVertical.Stroke = Brushes.White;
            seconddashLineVertical.Stroke = Brushes.White;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }
        public override void Clear(Canvas canvas)
        {
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is System.Windows.Controls.Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);//清除  Path
                }
            }
        }

        /// <summary>
        /// Public static table of 30 rows, each holding exactly two ints, readable without an
        /// instance.
        /// </summary>
        public static int[][] BPD_GA = {
                new int[2] {23, -1}, new int[2] {26, 130}, new int[2] {29, 140}, new int[2] {32, 150}, new int[2] {36, 160},
                new int[2] {39, 170}, new int[2] {43, 180}, new int[2] {46, 190}, new int[2] {49, 200}, new int[2] {52, 210},
                new int[2] {55, 220}, new int[2] {58, 230}, new int[2] {61, 240}, new int[2] {64, 250}, new int[2] {67, 260},
                new int[2] {70, 270}, new int[2] {72, 280}, new int[2] {75, 290}, new int[2] {78, 300}, new int[2] {80, 310},
                new int[2] {82, 320}, new int[2] {84, 330}, new int[2] {86, 340}, new int[2] {87, 350}, new int[2] {88, 360},
                new int[2] {89, 370}, new int[2] {90, 380}, new int[2] {91, 390}, new int[2] {92, 400}, new int[2] { 93, -1 }
        };
    }
}
