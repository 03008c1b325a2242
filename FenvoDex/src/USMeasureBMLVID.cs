/*
 * Places four anchors in the lower two fifths of the canvas as two vertical diameter lines, and
 * reports the two lengths and the volume figures derived from them. Anchors are filled in order,
 * either from screen clicks or from stored DSC values, and each new anchor gets the base class's
 * conversion and Y-limit callbacks. On every redraw, Draw keeps each anchor pair on one column,
 * repositions the dashed lines and then calls DrawResult. DrawResult scales pixel lengths to
 * millimetres through the shared USDSCor instance and writes the text into the measureInfo label.
 * HitTest checks that label first, then the anchors, then the result area, and records which one
 * was hit for SetPosition and Draw to use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using FenvoDex.USMeasures;
using USModels;

namespace FenvoDex
{
    //M型

    public class USMeasureBMLVID : USMeasure
    {
        /// <summary>
        /// Dashed line joining the first and second anchors, which form the first diameter.
        /// </summary>
        private Line firstDashLineGroupLine = new Line() { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2d };
        /// <summary>
        /// Dashed line joining the third and fourth anchors, which form the second diameter.
        /// </summary>
        private Line secondDashLineGroupLine = new Line() { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2d };
        /// <summary>
        /// Full-width horizontal guide; it turns lime while an anchor is selected and is hidden
        /// again by Deselect.
        /// </summary>
        private Line firstdashLineHorizontal = new Line() { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2d };
        public Anchor firstAnchor;
        public Anchor secondAnchor;
        public Anchor thirdAnchor;
        public Anchor fourthAnchor;
        protected string stringVelocity;
        //用于调整句柄位置
        public OldUSKit.USDSC.USDSCor BMdscor
        {
            get
            {
                // USDSCor.GetInstance is shared, so every read of this property resets its
                // destination size to this canvas: full width and the upper 60% of the height.
                double width = CurrentCanvasWidth;
                double height = CurrentCanvasHeight * 0.6;
                var dscor = OldUSKit.USDSC.USDSCor.GetInstance();

                // If the canvas is not laid out yet (zero or NaN size), the instance is returned
                // with whatever size it already had.
                if (width <= 0 || height <= 0 || double.IsNaN(width) || double.IsNaN(height))
                {
                    return dscor;
                }

                dscor.SetDestSize(width, height);
                return dscor;
            }
        }

        //调整句柄位置
        public override void SetPosition(double pxX, double pxY)
        {
            if (this.SelectedAnchor != null)
            {
                //这里算出摆上的比例
                double dscY = pxY / CurrentMeasureCanvas.ActualHeight;
                double dscX = pxX / CurrentMeasureCanvas.ActualWidth;
                //设置DSC 值
                this.SelectedAnchor.Location.DscX = dscX;
                this.SelectedAnchor.Location.DscY = dscY;
                //设置画布比例值
                this.SelectedAnchor.positionX = pxX;
                this.SelectedAnchor.positionY = pxY;
            }
        }

        public override List<Anchor> GetAnchorList()
        {
            // Rebuilds the shared list in a fixed order on every call. Slots for anchors not yet
            // placed are added as null.
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            Anchors.Add(thirdAnchor);
            Anchors.Add(fourthAnchor);
            return Anchors;
        }


        //有效区域
        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);
            double left = 0;
            // The measurement area is the lower two fifths; for a 500 px canvas that gives top 300
            // and height 200.
            double top = CurrentMeasureCanvas.ActualHeight * 3 / 5;
            double width = CurrentMeasureCanvas.ActualWidth;
            double height = CurrentMeasureCanvas.ActualHeight * 2d / 5d;
            this.ValidMeasureReact = new USRect(left, top, width, height);
            // The highlight rectangle is only resized while anchors are still missing; AddAnchor
            // removes it once all four exist.
            if (!IsCreateYet())
            {
                if (this.ActiveMeasureRectangle != null)
                {
                    this.ActiveMeasureRectangle.Height = height;
                    this.ActiveMeasureRectangle.Width = width;
                    Canvas.SetTop(this.ActiveMeasureRectangle, top);
                }
            }
        }


        private void AddControlsToCanvas(Canvas canvas)
        {
            // Draw calls this on every redraw, so each Contains check keeps an element from being
            // added to the canvas a second time.
            if (!canvas.Children.Contains(firstdashLineHorizontal))
            {
                canvas.Children.Add(firstdashLineHorizontal);
            }

            if (!canvas.Children.Contains(firstDashLineGroupLine))
            {
                canvas.Children.Add(firstDashLineGroupLine);
            }

            if (!canvas.Children.Contains(secondDashLineGroupLine))
            {
                canvas.Children.Add(secondDashLineGroupLine);
            }

            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        //图形绘制
        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;

            AddControlsToCanvas(canvas);

            //水平辅助线
            if (this.SelectedAnchor != null)
            {
                //计算横坐标
                if (this.firstAnchor != null && this.secondAnchor != null)
                {
                    // Moving either anchor of a pair gives both anchors its DscX, so each diameter
                    // line stays on a single vertical column.
                    if (this.SelectedAnchor == firstAnchor || this.SelectedAnchor == secondAnchor)
                    {
                        this.firstAnchor.Location.DscX = this.SelectedAnchor.Location.DscX;
                        this.secondAnchor.Location.DscX = this.SelectedAnchor.Location.DscX;
                    }
                }

                if (this.thirdAnchor != null && this.fourthAnchor != null)
                {
                    if (this.SelectedAnchor == thirdAnchor || this.SelectedAnchor == fourthAnchor)
                    {
                        this.thirdAnchor.Location.DscX = this.SelectedAnchor.Location.DscX;
                        this.fourthAnchor.Location.DscX = this.SelectedAnchor.Location.DscX;
                    }
                }

                // The guide first follows the selected anchor's height.
                firstdashLineHorizontal.X1 = 0;
                firstdashLineHorizontal.Y1 = this.SelectedAnchor.positionY;
                firstdashLineHorizontal.X2 = canvas.ActualWidth;
                firstdashLineHorizontal.Y2 = this.SelectedAnchor.positionY;
                firstdashLineHorizontal.Stroke = Brushes.Lime;
                firstdashLineHorizontal.Visibility = Visibility.Visible;
            }

            if (firstAnchor != null)
            {
                // The second argument marks the anchor as selected, so only the hit anchor is
                // drawn in its selected state.
                firstAnchor.Draw(canvas, this.firstAnchor == this.SelectedAnchor);
                // When the first anchor exists, these lines overwrite the Y set above, so the
                // guide ends up at the first anchor's height.
                firstdashLineHorizontal.X1 = 0;
                firstdashLineHorizontal.Y1 = this.firstAnchor.positionY;
                firstdashLineHorizontal.X2 = canvas.ActualWidth;
                firstdashLineHorizontal.Y2 = this.firstAnchor.positionY;
            }

            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, this.secondAnchor == this.SelectedAnchor);
            }

            if (thirdAnchor != null)
            {
                thirdAnchor.Draw(canvas, this.thirdAnchor == this.SelectedAnchor);
            }

            if (fourthAnchor != null)
            {
                fourthAnchor.Draw(canvas, this.fourthAnchor == this.SelectedAnchor);
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                firstDashLineGroupLine.X1 = firstAnchor.positionX;
                firstDashLineGroupLine.X2 = secondAnchor.positionX;
                firstDashLineGroupLine.Y1 = firstAnchor.positionY;
                firstDashLineGroupLine.Y2 = secondAnchor.positionY;
            }


            if (thirdAnchor != null && fourthAnchor != null)
            {
                secondDashLineGroupLine.X1 = thirdAnchor.positionX;
                secondDashLineGroupLine.X2 = fourthAnchor.positionX;
                secondDashLineGroupLine.Y1 = thirdAnchor.positionY;
                secondDashLineGroupLine.Y2 = fourthAnchor.positionY;
            }

            // The result text is refreshed on every Draw call, so it follows the anchors while
            // they are dragged.
            DrawResult(canvas);

        }

        //算比例
        double calculateScale()
        {
            // Maps the middle scan line's first and last sample to canvas space, which gives the
            // full image depth in pixels.
            USPoint tmpPoint = BMdscor.DscMap(new USPoint(CurrentRawImage.LineCount / 2, 0));
            USPoint tmpPoint2 = BMdscor.DscMap(new USPoint(CurrentRawImage.LineCount / 2, CurrentRawImage.SampleCount));
            // The strip is the lower two fifths of the canvas, matching InitActiveArea and the 0.6
            // height in BMdscor, less the 30 px time scale under it. For example, a mapped span of
            // 300 over a 400 px strip with M_dbScalePixel 0.2 gives 0.15 mm per pixel.
            double increasementY = System.Math.Abs(tmpPoint2.Y - tmpPoint.Y) / (CurrentCanvasHeight / 5 * 2 - 30) * BMdscor.M_dbScalePixel;
            return increasementY;
        }
        public void DrawResult(Canvas canvas)
        {
            // Without a result rectangle, the label is not positioned and none of its text, colour
            // or close button is updated.
            if (resultRect == null)
            {
                return;
            }

            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            if (this.firstAnchor != null && this.secondAnchor != null && this.thirdAnchor != null && this.fourthAnchor != null)
            {
                // scale is millimetres per pixel, so the pixel distances below come out in
                // millimetres.
                scale = calculateScale();
                double disFirstSecond = Math.Pow((this.firstAnchor.positionY - this.secondAnchor.positionY), 2);
                double disXFS = Math.Pow((this.firstAnchor.positionX - this.secondAnchor.positionX), 2);
                //计算出来其中一条线的长度(左心室舒张末内径)
                double result1 = Math.Sqrt(disFirstSecond + disXFS) * scale;
                double disThirdFourth = Math.Pow((this.thirdAnchor.positionY - this.fourthAnchor.positionY), 2);
                disXFS = Math.Pow((this.thirdAnchor.positionX - this.fourthAnchor.positionX), 2);
                //第二条线的长度(左心室收缩末内径)
                double result2 = Math.Sqrt(disThirdFourth + disXFS) * scale;
                double biggerLine = 0;
                double lowerLine = 0;
                // The longer line is taken as the end-diastolic diameter, whichever pair it came
                // from.
                if (result1 > result2)
                {
                    biggerLine = result1;
                    lowerLine = result2;
                }
                else
                {
                    biggerLine = result2;
                    lowerLine = result1;
                }
                //左室舒张末内径

                StringBuilder builder = new StringBuilder();
                builder.Append("LVIDd:");
                // The "0mm" format rounds to whole millimetres and prints "mm" as literal text.
                builder.Append(biggerLine.ToString("0mm"));
                builder.Append("\r\n");

                //左室收缩末内径
                builder.Append("LVIDs:");
                builder.Append(lowerLine.ToString("0mm"));
                builder.Append("\r\n");

                //转化为cm
                biggerLine = biggerLine / 10;
                lowerLine = lowerLine / 10;
                //左室容积
                double biggerV = 7 * biggerLine * biggerLine * biggerLine / (2.4 + biggerLine);
                double lowerV = 7 * lowerLine * lowerLine * lowerLine / (2.4 + lowerLine);
                double sv = biggerV - lowerV;
                // Continuing the example, SV ≈ 83.2 ml and EF = (int)(83.2/118.2·100) = 70. The
                // cast truncates instead of rounding.
                int ef = (int)(sv / biggerV * 100);

                builder.Append("SV:");
                builder.Append(sv.ToString("0ml"));
                builder.Append("\r\n");

                builder.Append("EF:");
                builder.Append(ef.ToString());
                builder.Append("%");
                measureInfo.Content = builder.ToString();


                // Takes the label's height from its last layout pass, before the new text is
                // measured.
                this.Height = measureInfo.ActualHeight;
            }

            if (!this.IsCreateYet())
            {
                // While the measurement is incomplete, the label is blanked so no partial result
                // is shown.
                measureInfo.Content = "";
            }
            // The negative Z index keeps the label behind other canvas children.
            Panel.SetZIndex(measureInfo, -2);

            if (this.IsHitlabel)
            {
                measureInfo.Background = Brushes.Green;
                measureInfo.IsShowClose = true;

            }
            else
            {
                measureInfo.Background = Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }

            //设置关闭按钮图片
            measureInfo.AnchorImage = this.AnchorBitmap.Source;

        }

        //测量命中测试
        public override USMark HitTest(Point point)
        {
            double px = point.X;
            double left = Canvas.GetLeft(measureInfo);
            double pointX = point.X;
            double pointY = point.Y;
            double top = Canvas.GetTop(measureInfo);
            double width = measureInfo.ActualWidth;
            double height = measureInfo.ActualHeight;

            // Strict comparisons mean that a click exactly on the label's edge does not count as a
            // hit.
            if (pointX > Canvas.GetLeft(measureInfo) && pointX < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth &&
                pointY > Canvas.GetTop(measureInfo) && pointY < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                // 图形的标注命中
                this.IsHitlabel = true;
                // A label hit returns right away, so the anchors are not tested and SelectedAnchor
                // keeps its previous value.
                return this;
            }
            else
            {
                // 图形主体命中取消
                this.IsHitlabel = false;
            }
            // Anchors are tested from last to first, so when anchors overlap the later-placed one
            // wins. Each test assigns SelectedAnchor, so a miss leaves it null.
            if (this.fourthAnchor != null)
            {
                this.SelectedAnchor = fourthAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (this.thirdAnchor != null)
            {
                this.SelectedAnchor = thirdAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (this.secondAnchor != null)
            {
                this.SelectedAnchor = secondAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (this.firstAnchor != null)
            {
                this.SelectedAnchor = firstAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    // Only a hit on the first anchor shows the guide here; for the other anchors,
                    // Draw shows it.
                    this.firstdashLineHorizontal.Visibility = Visibility.Visible;
                    this.firstdashLineHorizontal.Stroke = Brushes.Lime;
                    return this;
                }
            }

            // If no anchor was hit, the result area is tested next; resultSelected records that
            // hit.
            if (this.ResultHitTest(point))
            {
                this.resultSelected = true;
                return this;
            }
            else
            {
                this.resultSelected = false;
            }

            // Nothing was hit, so the selection is cleared and null tells the caller this
            // measurement was not hit.
            this.SelectedAnchor = null;

            this.resultSelected = false;
            return null;
        }

        //右击菜单添加Anchor
        public override void AddAnchor(Point point, string areaIndex)
        {
            // Each click fills the next empty slot. Once all four are set, further clicks change
            // no anchor.
            if (firstAnchor == null)
            {
                // Only the first anchor is built from the screen point; later anchors go through
                // SetPosition.
                firstAnchor = new Anchor(point.X, point.Y, anchorType);
                (double dscx, double dscy) = this.BM_Bottom_convert2DSCPointHandler(point.X, point.Y);
                firstAnchor.Location.DscX = dscx;
                firstAnchor.Location.DscY = dscy;

                firstAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                firstAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);

                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType);
                // SetPosition only acts on SelectedAnchor, so the new anchor is selected briefly
                // and deselected afterwards.
                SelectedAnchor = secondAnchor;
                SetPosition(point.X, point.Y);
                (double dscx, double dscy) = this.BM_Bottom_convert2DSCPointHandler(point.X, point.Y);
                secondAnchor.Location.DscX = dscx;
                secondAnchor.Location.DscY = dscy;

                secondAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                secondAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                //这已关系到计算t
                if (firstAnchor != null)
                {
                    // The first anchor's screen X and DscX are moved to the second click, so the
                    // first diameter line is drawn vertically.
                    firstAnchor.positionX = point.X;
                    firstAnchor.Location.DscX = secondAnchor.Location.DscX;
                }

                SelectedAnchor = null;

            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new Anchor(anchorType);
                SelectedAnchor = thirdAnchor;
                // The third and fourth anchors keep the canvas-fraction DscX and DscY values
                // written by SetPosition; no DSC conversion is applied to them here.
                SetPosition(point.X, point.Y);
                thirdAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                thirdAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                SelectedAnchor = null;
            }
            else if (fourthAnchor == null)
            {
                fourthAnchor = new Anchor(anchorType);
                //考虑到由于原始采样数据的不确定性，四个点中只有前两个点所在列的横坐标已知
                //无论前两个点所在列左右位置在哪，两直径线在位置DscX应该相同
                SelectedAnchor = fourthAnchor;
                SetPosition(point.X, point.Y);
                fourthAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                fourthAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                if (this.thirdAnchor != null)
                {
                    thirdAnchor.Location.DscX = fourthAnchor.Location.DscX;
                    // Redrawn right away so the third anchor moves to the shared column without
                    // waiting for the next Draw.
                    thirdAnchor.Draw(CurrentMeasureCanvas, false);
                }

                SelectedAnchor = null;
            }



            // Once all four anchors exist, the highlight rectangle is collapsed and taken off the
            // canvas. This block runs after every call, including calls that added nothing.
            if (this.firstAnchor != null && this.secondAnchor != null && this.thirdAnchor != null && this.fourthAnchor != null)
            {
                this.ActiveMeasureRectangle.Height = 0;
                this.ActiveMeasureRectangle.Width = 0;
                if (this.CurrentMeasureCanvas != null && this.CurrentMeasureCanvas.Children.Contains(this.ActiveMeasureRectangle))
                {
                    this.CurrentMeasureCanvas.Children.Remove(this.ActiveMeasureRectangle);
                }
            }
        }

        //测量创建
        public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
        {
            // Restores anchors from stored DSC values in the same fill order; no screen position
            // is set here. The area index is recorded on each anchor.
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType);
                firstAnchor.Location.AreaIndex = areaIndex;
                firstAnchor.Location.DscX = dscx;
                firstAnchor.Location.DscY = dscy;
                firstAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                firstAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType);
                secondAnchor.Location.AreaIndex = areaIndex;
                secondAnchor.Location.DscX = dscx;
                secondAnchor.Location.DscY = dscy;
                secondAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                secondAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                SelectedAnchor = null;
            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new Anchor(anchorType);
                thirdAnchor.Location.AreaIndex = areaIndex;
                thirdAnchor.Location.DscX = dscx;
                thirdAnchor.Location.DscY = dscy;
                thirdAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                thirdAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                SelectedAnchor = null;
            }
            else if (fourthAnchor == null)
            {
                fourthAnchor = new Anchor(anchorType);
                fourthAnchor.Location.AreaIndex = areaIndex;
                fourthAnchor.Location.DscX = dscx;
                fourthAnchor.Location.DscY = dscy;
                fourthAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                fourthAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                SelectedAnchor = null;
            }



            if (this.firstAnchor != null && this.secondAnchor != null && this.thirdAnchor != null && this.fourthAnchor != null)
            {
                this.ActiveMeasureRectangle.Height = 0;
                this.ActiveMeasureRectangle.Width = 0;
                if (this.CurrentMeasureCanvas != null && this.CurrentMeasureCanvas.Children.Contains(this.ActiveMeasureRectangle))
                {
                    this.CurrentMeasureCanvas.Children.Remove(this.ActiveMeasureRectangle);
                }
            }
        }

        public override void SetAnchorBitmap()
        {

            // The base call runs first so that AnchorBitmap is current before it is copied to each
            // anchor that exists.
            base.SetAnchorBitmap();//设置原有的句柄(如果是矩形为4个，如果是线条就2个)
            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = AnchorBitmap;
            }

            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = AnchorBitmap;
            }

            if (thirdAnchor != null)
            {
                thirdAnchor.AnchorBitmap = AnchorBitmap;
            }

            if (fourthAnchor != null)
            {
                fourthAnchor.AnchorBitmap = AnchorBitmap;
            }
        }

        public override bool IsTrace()
        {
            // This measurement is never treated as a trace.
            return false;
        }

        public override bool IsCreateYet()
        {
            // The measurement counts as created only when all four anchors are present; DrawResult
            // and InitActiveArea rely on this.
            if (firstAnchor != null && secondAnchor != null
                 && thirdAnchor != null && fourthAnchor != null)
            {
                return true;
            }

            return false;
        }

        public override void Deselect()
        {
            // Returns the guide to its idle look and clears all three selection states that
            // HitTest can set.
            this.firstdashLineHorizontal.Stroke = Brushes.White;
            this.firstdashLineHorizontal.Visibility = Visibility.Hidden;
            this.IsHitlabel = false;
            this.SelectedAnchor = null;
            this.resultSelected = false;
        }



        //清除所有测量对象
        public override void Clear(Canvas canvas)
        {
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                //增加canvas.Children[i] 判断 
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }


        }
    }
}
