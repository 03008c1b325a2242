/*
 * Measures heart rate on a B/M-mode image from two anchors placed in the bottom two fifths of the
 * canvas. AddAnchor fills the first anchor and then the second. Once both exist, the placement
 * rectangle is removed. Draw positions three dashed vertical lines, one at each anchor and one at
 * the midpoint, then calls DrawResult. DrawResult recomputes the label text on every draw through
 * UpdateHBRate. That method turns each anchor's X into a time read from the raw bitmap and divides
 * the beat count by the elapsed minutes. HitTest checks the label, then the anchors, then the
 * result area.
 */
using TorriLin.OldUSKit;
using FenvoDex.USMeasures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenvoDex
{
    public class USMeasureBMHeartRate : USMeasure
    {
        /// <summary>
        /// Keeps its previous value when no time can be read for the first anchor.
        /// </summary>
        public DateTime start;    //测量开始的绝对时间
        public DateTime end;	   //测量结束的绝对时间

        public Anchor firstAnchor;   //锚点A 的坐标类型是USDscPoint
        public Anchor secondAnchor; //锚点B 的坐标类型是USDscPoint
        protected string stringVelocity;   //字符串形式的显示速度，为了实时更新速度将该成员拿出来
        private string Heartbeat = "";
        /// <summary>
        /// Number of beats assumed between the two anchors; it divides the span for the middle line
        /// and is the numerator of the bpm formula.
        /// </summary>
        private int Circles = 2;

        private Line firstdashLineVertical = new Line()   //渲染用的虚 垂直线条1
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Lime,
            StrokeThickness = 2
        };
        private Line middledashLineVertical_1 = new Line()   //渲染用的虚 垂直线条2
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Lime,
            StrokeThickness = 2
        };
        private Line seconddashLineVertical = new Line()  //渲染用的虚 垂直线条3
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Lime,
            StrokeThickness = 2
        };

        /// <summary>
        /// The given text is prefixed to every result string.
        /// </summary>
        public USMeasureBMHeartRate(string heartbeat)
        {
            Heartbeat = heartbeat;
        }

        /// <summary>
        /// Rebuilds the shared Anchors list on each call, so it never holds stale entries; either
        /// item is null while that anchor is not yet placed.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            return Anchors;
        }

        /// <summary>
        /// The valid area is the lower two fifths of the canvas, e.g. a 500 px high canvas gives
        /// top 300 and height 200.
        /// </summary>
        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);

            double left = 0;
            double top = CurrentMeasureCanvas.ActualHeight * 3 / 5;
            double width = CurrentMeasureCanvas.ActualWidth;
            double height = CurrentMeasureCanvas.ActualHeight * 2 / 5;
            ValidMeasureReact = new USRect(left, top, width, height);

            // The placement rectangle is only resized while anchors are still being placed.
            if (!IsCreateYet() && ActiveMeasureRectangle != null)
            {
                ActiveMeasureRectangle.Height = height;
                ActiveMeasureRectangle.Width = width;
                Canvas.SetTop(ActiveMeasureRectangle, top);
            }
        }
        /// <summary>
        /// Stores the selected anchor both as a 0..1 fraction of the canvas size and in pixels;
        /// e.g. x 300 on a 600 px canvas gives DscX 0.5. Does nothing when no anchor is selected.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (SelectedAnchor != null)
            {
                double dscX = pxX / CurrentMeasureCanvas.ActualWidth;
                double dscY = pxY / CurrentMeasureCanvas.ActualHeight;
                SelectedAnchor.Location.DscX = dscX;
                SelectedAnchor.Location.DscY = dscY;
                SelectedAnchor.positionX = pxX;
                SelectedAnchor.positionY = pxY;
            }
        }

        /// <summary>
        /// 得到保存在CurrentRawImage中时间
        /// </summary>
        private DateTime? GetTimeSpan(double currentpositon)
        {


            // Returns null when there is no image or it is neither supported bitmap type. If both
            // type checks match, the later one wins.
            if (CurrentRawImage != null)
            {
                USRawBM currentBItmap = null;
                if (CurrentRawImage is SUSBMImage)
                {
                    SUSBMImage bitmap = CurrentRawImage as SUSBMImage;
                    currentBItmap = bitmap.rawBM;
                }

                if (CurrentRawImage is SUSBMEnhanceImage)
                {
                    SUSBMEnhanceImage bitmap = CurrentRawImage as SUSBMEnhanceImage;
                    currentBItmap = bitmap.rawBM;
                }

                if (currentBItmap != null)
                {
                    int width = (int)CurrentCanvasWidth;
                    // Maps the pixel X to an index from 0 to 100 across the canvas width, rounded
                    // to nearest; e.g. x 300 on width 600 gives 50.5, truncated to 50.
                    int indexCurrentBItmap = (int)(currentpositon / (float)width * 100 + 0.5);
                    return currentBItmap.GetTime(indexCurrentBItmap);
                }

            }
            return null;

        }



        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;
            if (firstAnchor != null && secondAnchor != null)
            {
                // With Circles at 2 this places the middle line at the midpoint; e.g. anchors at
                // 100 and 300 give interval 100 and a line at 200.
                double interval = (secondAnchor.positionX - firstAnchor.positionX) / Circles;
                middledashLineVertical_1.X1 = middledashLineVertical_1.X2 = firstAnchor.positionX + interval * 1;
                middledashLineVertical_1.Y1 = canvas.ActualHeight * 3 / 5;
                middledashLineVertical_1.Y2 = canvas.ActualHeight;
            }

            // The Contains checks let Draw run repeatedly without adding the same line twice.
            if (!canvas.Children.Contains(firstdashLineVertical))
            {
                canvas.Children.Add(firstdashLineVertical);
            }

            if (!canvas.Children.Contains(middledashLineVertical_1))
            {
                canvas.Children.Add(middledashLineVertical_1);
            }

            if (!canvas.Children.Contains(seconddashLineVertical))
            {
                canvas.Children.Add(seconddashLineVertical);
            }

            if (firstAnchor != null)
            {
                // Passes whether this anchor is the selected one so it can draw itself
                // highlighted.
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
                firstdashLineVertical.X1 = firstAnchor.positionX;
                firstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 = canvas.ActualHeight;

            }

            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;
            }
            // Runs last so the label reflects the anchor positions just set.
            DrawResult(canvas);
        }



        protected string UpdateHBRate()
        {
            // Both branches below overwrite this initial text.
            string velocity = Heartbeat + "--bpm";
            if (firstAnchor != null)
            {
                DateTime? datetime = GetTimeSpan(firstAnchor.positionX);
                if (datetime != null)
                {
                    start = (DateTime)datetime;
                }
            }
            if (secondAnchor != null)
            {
                DateTime? datatime = GetTimeSpan(secondAnchor.positionX);
                if (datatime != null)
                {
                    end = (DateTime)datatime;
                }
            }
            // The subtraction is made absolute below, so anchor order does not matter.
            TimeSpan timeSpan = end.Subtract(start);
            double duration = Math.Abs((double)end.Subtract(start).TotalMinutes);
            double seconds = Math.Abs((double)end.Subtract(start).TotalSeconds);
            // Spans longer than 25 seconds report "overtime" instead of a rate.
            if (seconds > 25)
            {
                velocity = "overtime";
            }
            else
            {
                // Beats divided by minutes; e.g. anchors 1.5 s apart give 0.025 min and 2 / 0.025
                // = 80 bpm. The cast truncates, and negative results are clamped to 0.
                int ivelocity = (int)(Circles / duration);
                if (ivelocity <= 0)
                {
                    ivelocity = 0;
                }
                velocity = Heartbeat + ivelocity.ToString() + "bpm";
            }
            return velocity;
        }


        /// <summary>
        /// Called from Draw, so the label content is recomputed whenever the measure is redrawn.
        /// </summary>
        public void DrawResult(Canvas canvas)  //将测量结果显示在画布上
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            measureInfo.Content = UpdateHBRate();
            // Uses the label's measured height from its last layout pass, not from the content
            // just assigned.
            this.Height = measureInfo.ActualHeight;
            Panel.SetZIndex(measureInfo, -2);
            // A hit label is shown green with its close button; otherwise it is transparent with
            // no close button.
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
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Divides the pixel distance between anchors by timeScale and converts two beats per that
        /// range into a per-minute value. E.g. 150 px at timeScale 100 gives range 1.5, and 2 / 1.5
        /// * 60 + 0.5 gives 80.5. Returns 0 until both anchors exist.
        /// </summary>
        protected double calcHeartbeat()
        {
            double HeartRate = 0;
            if (firstAnchor != null && secondAnchor != null)
            {
                double AX = Math.Abs(firstAnchor.positionX - secondAnchor.positionX);
                double AY = timeScale;
                double range = AX / AY;
                HeartRate = (((double)2) / range) * 60 + 0.5;
            }
            return HeartRate;
        }

        public override USMark HitTest(Point point)
        {
            // The label is tested first and takes priority over the anchors beneath it.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            if (secondAnchor != null)
            {
                // The second anchor is tested before the first, so where they overlap the second
                // is picked.
                SelectedAnchor = secondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    firstdashLineVertical.Stroke = Brushes.Lime;
                    // While an anchor is selected, the middle line turns yellow and the edge lines
                    // stay lime.
                    middledashLineVertical_1.Stroke = Brushes.Yellow;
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
                    middledashLineVertical_1.Stroke = Brushes.Yellow;
                    seconddashLineVertical.Stroke = Brushes.Lime;
                    return this;
                }
            }

            // Reached only when neither the label nor an anchor was hit.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            resultSelected = false;
            
            // A miss clears the selection and returns null.
            SelectedAnchor = null;
            resultSelected = false;
            return null;
        }

        /// <summary>
        /// The first call creates the first anchor and the second call creates the second. Later
        /// calls add nothing but still run the removal step below.
        /// </summary>
        public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
        {

            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType);
                firstAnchor.Location.AreaIndex = areaIndex;
                firstAnchor.Location.DscX = dscx;
                firstAnchor.Location.DscY = dscy;
                // Each anchor gets the coordinate conversion handler and the LimitBM_Bottom Y
                // limit.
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

            // Once both anchors exist, the placement rectangle is collapsed and taken off the
            // canvas.
            if (firstAnchor != null && secondAnchor != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null)
                {
                    if (CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                    {
                        CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                    }
                }
            }
        }
        /// <summary>
        /// Same sequence as the other overload, but each anchor is built from a pixel point rather
        /// than fractional coordinates.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex = "0")
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(point.X, point.Y, anchorType);
                firstAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                firstAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(point.X, point.Y, anchorType);
                secondAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(BM_Bottom_convert2NoPixelHandler);
                secondAnchor.LimitPositioY += new Func<double, double>(LimitBM_Bottom);
                SelectedAnchor = null;
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null)
                {
                    if (CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                    {
                        CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                    }
                }
            }
        }
        /// <summary>
        /// Passes the bitmap set by the base class to each anchor that already exists.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = AnchorBitmap;
            }
        }
        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// The measure counts as created only once both anchors are placed; InitActiveArea relies
        /// on this.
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
        /// Deselected lines are drawn white, and the label and result highlights are cleared.
        /// </summary>
        public override void Deselect()
        {
            firstdashLineVertical.Stroke = Brushes.White;
            middledashLineVertical_1.Stroke = Brushes.White;
            seconddashLineVertical.Stroke = Brushes.White;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }
        /// <summary>
        /// Walks backwards so each removal does not shift the children not yet visited. It stops at
        /// index 1, so child 0 is always kept, and every Grid is kept as well.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            int count = canvas.Children.Count;
            for (int i = count - 1; i >= 1; i--)
            {
                if ((canvas.Children[i] is Grid) == false)
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }
    }
}
