/*
 * Measures the time between two anchors placed in the bottom two-fifths of a BM image canvas. Each
 * anchor's x position becomes a column number, and the raw BM data behind the current image maps
 * that column to a timestamp. The absolute difference is shown in seconds on a label. Draw finds
 * both timestamps, lays out the dashed vertical, horizontal and arrow lines, then calls
 * DrawResult. HitTest and SetPosition share SelectedAnchor, so a hit on an anchor decides which
 * one a later SetPosition moves, and either AddAnchor overload adds the first anchor and then the
 * second.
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
    /// <summary>
    /// Holds at most two anchors; the measure counts as created once both exist, which also removes
    /// the active rectangle from the canvas.
    /// </summary>
    public class USMeasureBMTime : USMeasure
    {
        /// <summary>
        /// Timestamp at the first anchor's column; it stays default(DateTime) until Draw resolves
        /// it or receives one for the selected first anchor.
        /// </summary>
        public DateTime start;
        /// <summary>
        /// Timestamp at the second anchor; DrawResult compares its year with start's before
        /// subtracting.
        /// </summary>
        public DateTime end;
        /// <summary>
        /// Text placed before the colon in the result label, set once by the constructor.
        /// </summary>
        private string Time = "";

        public Anchor firstAnchor;
        public Anchor secondAnchor;
        protected string stringVelocity;
        /// <summary>
        /// The seven dashed lines are created once and reused: Draw only moves their end points,
        /// and AddControlsToCanvas adds each to the canvas at most once.
        /// </summary>
        private Line firstdashLineVertical = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.White,
            StrokeThickness = 2,
        };

        /// <summary>
        /// Arrowhead arms at the first anchor's end of the horizontal line; the two arms share a
        /// tip point and differ only in the sign of their vertical offset.
        /// </summary>
        private Line firstArrowTop = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Yellow,
            StrokeThickness = 2,
        };
        private Line firstArrowBottom = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Yellow,
            StrokeThickness = 2,
        };
        private Line middledashLineHorizontal = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.White,
            StrokeThickness = 2,
        };
        private Line secondArrowTop = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Yellow,
            StrokeThickness = 2,
        };
        private Line secondArrowBottom = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Yellow,
            StrokeThickness = 2,
        };
        private Line seconddashLineVertical = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.White,
            StrokeThickness = 2,
        };
        #region init
        public USMeasureBMTime(string time)
        {
            Time = time;
        }
        #endregion
        /// <summary>
        /// 获取当前量测中所有的锚点列表
        /// </summary>
        /// <returns></returns>
        public override List<Anchor> GetAnchorList()
        {
            // The shared Anchors list is rebuilt on each call so it holds exactly these two, first
            // then second; an entry is null until that anchor has been added.
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            return Anchors;
        }

        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);
            double left = 0;
            // The valid area is the bottom two-fifths of the canvas: on an 800x500 canvas it is
            // the rectangle at (0, 300) sized 800x200, the same band the vertical dashed lines
            // span in Draw.
            double top = CurrentMeasureCanvas.ActualHeight * 3 / 5;
            double width = CurrentMeasureCanvas.ActualWidth;
            double height = CurrentMeasureCanvas.ActualHeight * 2 / 5;
            ValidMeasureReact = new USRect(left, top, width, height);
            // The active rectangle is resized only while anchors are still being placed; after the
            // second anchor ClearActiveRectangle has taken it off the canvas.
            if (!IsCreateYet() &&
                ActiveMeasureRectangle != null)
            {
                ActiveMeasureRectangle.Height = height;
                ActiveMeasureRectangle.Width = width;
                Canvas.SetTop(ActiveMeasureRectangle, top);
            }
        }

        /// <summary>
        /// Called on every Draw, so each element is checked first; a WPF element can have only one
        /// parent, and adding it a second time would throw.
        /// </summary>
        private void AddControlsToCanvas(Canvas canvas)
        {
            if (!canvas.Children.Contains(firstdashLineVertical))
            {
                canvas.Children.Add(firstdashLineVertical);
            }
            if (!canvas.Children.Contains(firstArrowTop))
            {
                canvas.Children.Add(firstArrowTop);
            }
            if (!canvas.Children.Contains(firstArrowBottom))
            {
                canvas.Children.Add(firstArrowBottom);
            }
            if (!canvas.Children.Contains(middledashLineHorizontal))
            {
                canvas.Children.Add(middledashLineHorizontal);
            }
            if (!canvas.Children.Contains(secondArrowTop))
            {
                canvas.Children.Add(secondArrowTop);
            }
            if (!canvas.Children.Contains(secondArrowBottom))
            {
                canvas.Children.Add(secondArrowBottom);
            }
            if (!canvas.Children.Contains(seconddashLineVertical))
            {
                canvas.Children.Add(seconddashLineVertical);
            }

            // The result label is added here too, before DrawResult positions it.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Turns a pixel x into a percentage of the canvas width, rounded to nearest: x = 412 on an
        /// 800-pixel canvas gives 51.5 + 0.5, truncated to column 52. Returns null when the image
        /// is not one of the two BM image types, carries no raw BM data, or no canvas is set.
        /// </summary>
        private DateTime? GetTimeSpan(double currentpositon, EVRELIORawImage sRawImage)
        {
            USRawBM rawBM = null;
            SUSBMEnhanceImage enhanceImage = sRawImage as SUSBMEnhanceImage;
            if (enhanceImage != null)
                rawBM = enhanceImage.rawBM;
            SUSBMImage susbmImage = sRawImage as SUSBMImage;
            if (susbmImage != null)
                rawBM = susbmImage.rawBM;
            if (rawBM != null && CurrentMeasureCanvas != null)
            {
                int canvaswidth = (int)CurrentMeasureCanvas.ActualWidth;
                int col = (int)((currentpositon / (float)canvaswidth) * 100 + 0.5);
                return rawBM.GetTime(col);
            }
            return null;
        }

        /// <summary>
        /// 根据锚点位置，组织整个自定义的绘图路径图形集合
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="obj"></param>
        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;
            // A DateTime passed in obj seeds the time of the selected anchor, and the cast throws
            // for any other type. The lookups below overwrite it whenever GetTimeSpan returns a
            // value, so obj only counts when raw BM data is unavailable.
            if (obj != null && SelectedAnchor == firstAnchor)
            {
                start = (DateTime)obj;
            }
            if (obj != null && SelectedAnchor == secondAnchor)
            {
                end = (DateTime)obj;
            }
            if (firstAnchor != null)
            {
                DateTime? t1 = GetTimeSpan(firstAnchor.positionX, CurrentRawImage);
                if (t1.HasValue)
                    start = t1.Value;
            }
            if (secondAnchor != null)
            {
                DateTime? t2 = GetTimeSpan(secondAnchor.positionX, CurrentRawImage);
                if (t2.HasValue)
                    end = t2.Value;
            }
            // Lines and arrowheads are laid out only once both anchors exist; the horizontal line
            // runs between their x positions at four-fifths of the canvas height.
            if (firstAnchor != null && secondAnchor != null)
            {
                double arrowSize = 12;
                middledashLineHorizontal.X1 = firstAnchor.positionX;
                middledashLineHorizontal.Y1 = middledashLineHorizontal.Y2 = canvas.ActualHeight * 4 / 5;
                middledashLineHorizontal.X2 = secondAnchor.positionX;
                // Each arrow tip sits on an anchor's x, and its arms open back toward the other
                // anchor. With first at 100, second at 300 and a 500-pixel-high canvas, the line
                // is at y 400, the first arms end at (112, 388) and (112, 412), and the second at
                // (288, 388) and (288, 412).
                if (firstAnchor.positionX < secondAnchor.positionX)
                {
                    firstArrowTop.X1 = firstArrowBottom.X1 = middledashLineHorizontal.X1;
                    firstArrowTop.Y1 = firstArrowBottom.Y1 = middledashLineHorizontal.Y1;
                    firstArrowTop.X2 = firstArrowBottom.X2 = middledashLineHorizontal.X1 + arrowSize;
                    firstArrowTop.Y2 = middledashLineHorizontal.Y1 - arrowSize;
                    firstArrowBottom.Y2 = middledashLineHorizontal.Y1 + arrowSize;

                    secondArrowTop.X1 = secondArrowBottom.X1 = middledashLineHorizontal.X2;
                    secondArrowTop.Y1 = secondArrowBottom.Y1 = middledashLineHorizontal.Y2;
                    secondArrowTop.X2 = secondArrowBottom.X2 = middledashLineHorizontal.X2 - arrowSize;
                    secondArrowTop.Y2 = middledashLineHorizontal.Y2 - arrowSize;
                    secondArrowBottom.Y2 = middledashLineHorizontal.Y2 + arrowSize;
                }
                else
                {
                    // The first anchor is to the right of or level with the second, so the arm
                    // offsets flip sign to mirror the layout above.
                    firstArrowTop.X1 = firstArrowBottom.X1 = middledashLineHorizontal.X1;
                    firstArrowTop.Y1 = firstArrowBottom.Y1 = middledashLineHorizontal.Y1;
                    firstArrowTop.X2 = firstArrowBottom.X2 = middledashLineHorizontal.X1 - arrowSize;
                    firstArrowTop.Y2 = middledashLineHorizontal.Y1 - arrowSize;
                    firstArrowBottom.Y2 = middledashLineHorizontal.Y1 + arrowSize;

                    secondArrowTop.X1 = secondArrowBottom.X1 = middledashLineHorizontal.X2;
                    secondArrowTop.Y1 = secondArrowBottom.Y1 = middledashLineHorizontal.Y2;
                    secondArrowTop.X2 = secondArrowBottom.X2 = middledashLineHorizontal.X2 + arrowSize;
                    secondArrowTop.Y2 = middledashLineHorizontal.Y2 - arrowSize;
                    secondArrowBottom.Y2 = middledashLineHorizontal.Y2 + arrowSize;
                }
            }
            // Each Anchor.Draw call is told whether that anchor is the selected one.
            AddControlsToCanvas(canvas);
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);

                // Vertical dashed lines run from the top of the valid area, at three-fifths of the
                // height, down to the bottom edge.
                firstdashLineVertical.X1 = firstAnchor.positionX;
                firstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 =  canvas.ActualHeight;
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;

            }
            // DrawResult runs last so the label uses the start and end computed above.
            DrawResult(canvas);
        }

        /// <summary>
        /// 更新结果显示位置，时间单位为秒
        /// </summary>
        /// <param name="canvas"></param>
        public void DrawResult(Canvas canvas)
        {
            // The label goes at the top-left corner of resultRect.
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            try
            {
                // Matching years act as the validity check: if only one of start and end is still
                // default(DateTime), which has year 1, the label shows ILLEGAL. If both are
                // default, the difference is zero.
                if (end.Year == start.Year)
                {
                    TimeSpan resultTimeSpan = end.Subtract(start);
                    // The absolute difference in seconds with one decimal, so anchor order does
                    // not matter: 2400 ms gives 2.4S after the Time prefix and colon.
                    measureInfo.Content = Time + ":" + Math.Abs(resultTimeSpan.TotalMilliseconds / 1000).ToString("0.0S");
                    Height = measureInfo.ActualHeight;
                }
                else
                {
                    measureInfo.Content = "ILLEGAL";
                    Height = measureInfo.ActualHeight;
                }
            }
            catch (Exception)
            {
                // Any exception while building the text also falls back to ILLEGAL.
                measureInfo.Content = "ILLEGAL";
                Height = measureInfo.ActualHeight;
            }
            // A negative z-index keeps the label beneath canvas children left at the default
            // z-index of 0.
            Panel.SetZIndex(measureInfo, -2);
            // A label that HitTest last marked as hit turns green and shows its close button.
            if (IsHitlabel == true)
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
        /// 给定屏幕上的点，判断是否落在结果标签、锚点或结果区域上
        /// 落在锚点上时设置当前Measure选中的Anchor
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override USMark HitTest(Point point)
        {
            // The hit order is label, second anchor, first anchor, then result area. The label
            // test uses strict inequalities, so points on its border do not count.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            // The second anchor is tested before the first, so where they overlap the second is
            // selected. SelectedAnchor takes each anchor's HitTest result directly, so a miss
            // leaves it null before the next test.
            if (secondAnchor != null)
            {
                SelectedAnchor = secondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    // A selected anchor turns both vertical lines lime; Deselect sets them back to
                    // white.
                    firstdashLineVertical.Stroke = Brushes.Lime;
                    middledashLineHorizontal.Stroke = Brushes.Yellow;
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
                    middledashLineHorizontal.Stroke = Brushes.Yellow;
                    seconddashLineVertical.Stroke = Brushes.Lime;
                    return this;
                }
            }
            // With no anchor hit, a hit on the result area still returns this measure, and a miss
            // clears the selection and returns null.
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
        /// 根据屏幕坐标设置当前选中锚点的位置
        /// </summary>
        /// <param name="pxX"></param>
        /// <param name="pxY"></param>
        public override void SetPosition(double pxX, double pxY)
        {
            // Moves only the selected anchor and stores its position both as a fraction of the
            // canvas size and in pixels: x 400 on an 800-pixel-wide canvas gives DscX 0.5.
            // CurrentMeasureCanvas must already be set.
            if (SelectedAnchor != null)
            {
                double dscx = (double)(pxX / CurrentMeasureCanvas.ActualWidth);
                double dscy = (double)(pxY / CurrentMeasureCanvas.ActualHeight);
                SelectedAnchor.Location.DscX = dscx;
                SelectedAnchor.Location.DscY = dscy;
                SelectedAnchor.positionX = pxX;
                SelectedAnchor.positionY = pxY;
            }
        }

        /// <summary>
        /// 创建完成第二个锚点后，清除活动作用区矩形
        /// </summary>
        void ClearActiveRectangle()
        {
            // Acts only once both anchors exist, and expects ActiveMeasureRectangle to be non-null
            // at that point.
            if (firstAnchor != null &&
                secondAnchor != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                // The rectangle is collapsed to zero size either way and is removed only if the
                // canvas currently holds it.
                if (CurrentMeasureCanvas != null &&
                    CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
            }
        }

        /// <summary>
        /// 在屏幕坐标点处，增加一个锚点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="areaIndex"></param>
        public override void AddAnchor(Point point, string areaIndex)
        {
            // The first call creates the first anchor and the second call the second, while later
            // calls add nothing. SelectedAnchor is set briefly so SetPosition targets the new
            // anchor, then cleared so nothing stays selected.
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType);
                SelectedAnchor = firstAnchor;
                SetPosition(point.X, point.Y);
                // Both anchors get the same screen-conversion handler and Y limit handler.
                SelectedAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = secondAnchor;
                SetPosition(point.X, point.Y);
                SelectedAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            // Runs on every add but acts only after the second anchor exists.
            ClearActiveRectangle();
        }
        /// <summary>
        /// 增加一个绘制锚点
        /// </summary>
        /// <param name="dscx">Dscx值</param>
        /// <param name="dscy">Dscy值</param>
        /// <param name="areaIndex">区域索引</param>
        public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
        {
            // Same first-then-second order as the Point overload, but only the area index and the
            // fractional position are stored. positionX and positionY are not set here, although
            // Draw's time lookup reads positionX.
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType);
                firstAnchor.Location.AreaIndex = areaIndex;
                firstAnchor.Location.DscX = dscx;
                firstAnchor.Location.DscY = dscy;
                firstAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType);
                secondAnchor.Location.AreaIndex = areaIndex;
                secondAnchor.Location.DscX = dscx;
                secondAnchor.Location.DscY = dscy;
                secondAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            ClearActiveRectangle();
        }

        /// <summary>
        /// 在锚点上给定一个图像,最简单的方式，就是用同一个图像，减少的CPU CACHE开销
        /// </summary>
        public override void SetAnchorBitmap()
        {
            // After the base call, both existing anchors share the measure's bitmap; an anchor
            // added later does not get it from this call.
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
        /// True once both anchors exist; InitActiveArea stops resizing the active rectangle from
        /// then on.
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
        /// 所做的反向操作 Select
        /// </summary>
        public override void Deselect()
        {
            // Resets the line colors and clears every selection flag that HitTest sets.
            firstdashLineVertical.Stroke = Brushes.White;
            middledashLineHorizontal.Stroke = Brushes.Yellow;
            seconddashLineVertical.Stroke = Brushes.White;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// 清除本对象所绘制出来的所有图像.
        /// </summary>
        /// <param name="canvas"></param>
        public override void Clear(Canvas canvas)
        {
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (canvas.Children[i] is Grid == false)
                    canvas.Children.Remove(canvas.Children[i]);
            }
        }
    }
}
