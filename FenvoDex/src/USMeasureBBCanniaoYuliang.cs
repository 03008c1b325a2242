/*
 * Measures a residual volume from four clicked points on a side-by-side dual image. The first two
 * anchors form the short axis and the last two the long axis. Draw renders both segments and the
 * anchors, then calls DrawResult. DrawResult derives a mm-per-pixel scale from whichever half of
 * the canvas holds all four anchors, stores it in the inherited scale field, converts both pixel
 * lengths to mm and computes the volume. CalcShortAxis and CalcLongAxis read that field, so they
 * must run after CalculateNewScale. HitTest sets the selection state that Draw and DrawResult use
 * for highlighting.
 */
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using ScanConversion.ScanConversionPackage;
using FenvoDex.USMeasures;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using USModels;

namespace FenvoDex
{
    public class USMeasureBBCanniaoYuliang: USMeasure
    {

  
        /// <summary>
        /// Screen-pixel anchors stay null until AddAnchor fills them in this order: short first,
        /// short second, long first, long second.
        /// </summary>
        public Anchor ShortAxis_FirstAnchor;
        public Anchor ShortAxis_SecondAnchor;
        public Anchor LongAxis_FirstAnchor;
        public Anchor LongAxis_SecondAnchor;
        /// <summary>
        /// Stored from the constructor argument.
        /// </summary>
        protected string MeasureNameInfoName;


        /// <summary>
        /// Each access fetches the shared instance. CalculateNewScale resets its current converter
        /// to one side's image before reading M_dbScalePixel, so the read must follow the reset.
        /// </summary>
        OldUSKit.USDSC.USDSCor dscor { get  { return OldUSKit.USDSC.USDSCor.GetInstance(); } } 

   

        /// <summary>
        /// Anchors is rebuilt on every call in a fixed order. Anchors not yet placed appear as null
        /// entries.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(ShortAxis_FirstAnchor);
            Anchors.Add(ShortAxis_SecondAnchor);
            Anchors.Add(LongAxis_FirstAnchor);
            Anchors.Add(LongAxis_SecondAnchor);
            return Anchors;
        }


        /// <summary>
        /// Segment for the short axis, while LongAxis_Line is the long axis. Both are reused across
        /// Draw calls and added to the canvas only once.
        /// </summary>
        public Line line = new Line();
        public Line LongAxis_Line = new Line();

        public USMeasureBBCanniaoYuliang(string Meas_info_LENGTH)
        {
            MeasureNameInfoName = Meas_info_LENGTH;
        }



        /// <summary>
        /// Returns -1 unless all four anchors exist and lie strictly on the same side of the canvas
        /// centre, and that side's image exists. Example: on an 800-wide canvas, x values 100, 200,
        /// 300 and 350 use LImage. One anchor at 450 gives -1, and so does one exactly at 400.
        /// </summary>
        public double CalculateNewScale(Canvas canvas)
        {
            double newScale = -1;
            if (ShortAxis_FirstAnchor != null && ShortAxis_SecondAnchor != null
              && LongAxis_FirstAnchor != null && LongAxis_SecondAnchor != null)
            {
                double x1, x2, y1, y2;
                x1 = ShortAxis_FirstAnchor.positionX;
                y1 = ShortAxis_FirstAnchor.positionY;
                x2 = ShortAxis_SecondAnchor.positionX;
                y2 = ShortAxis_SecondAnchor.positionY;

                double x3, x4, y3, y4;
                x3 = LongAxis_FirstAnchor.positionX;
                y3 = LongAxis_FirstAnchor.positionY;
                x4 = LongAxis_SecondAnchor.positionX;
                y4 = LongAxis_SecondAnchor.positionY;

                float height = (float)canvas.ActualHeight;
                float width = (float)canvas.ActualWidth;

                // Every anchor must be strictly left of the midline. An anchor exactly on it fails
                // both this test and the right-side test.
                if (x1 < width / 2 && x2 < width / 2 && x3 < width / 2 && x4 < width / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        // If CurrentRawImage is not an SUSBBImage, the cast yields null and
                        // newScale stays -1.
                        SUSBBImage bBImage = CurrentRawImage as SUSBBImage;
                        if (bBImage != null && bBImage.LImage != null)
                        {
                            EVRELIORawImage item = bBImage.LImage;
                            // Whichever branch runs, the converter is reset to this side's image
                            // and its pixel scale is taken.
                            if (item is SUSBMImage || item is SUSPWExImage || item is SUSPWImage)
                            {
                                dscor.ResetCurrentDSConverter(item);
                                newScale = dscor.M_dbScalePixel;
                            }
                            else
                            {
                                dscor.ResetCurrentDSConverter(item);
                                newScale = dscor.M_dbScalePixel;
                            }
                        }
                    }
                }
                else if (x1 > width / 2 && x2 > width / 2 && x3 > width / 2 && x4 > width / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage bBImage = CurrentRawImage as SUSBBImage;
                        if (bBImage != null && bBImage.RImage != null)
                        {
                            EVRELIORawImage item = bBImage.RImage;
                            if (item is SUSBMImage || item is SUSPWExImage || item is SUSPWImage)
                            {
                                dscor.ResetCurrentDSConverter(item);
                                newScale = dscor.M_dbScalePixel;
                            }
                            else
                            {

                                dscor.ResetCurrentDSConverter(item);
                                newScale = dscor.M_dbScalePixel;
                            }
                        }
                    }
                }

            }
            return newScale;
        }


     
        /// <summary>
        /// Each segment is drawn only when both of its anchors exist. Exceptions while updating a
        /// segment are swallowed, so the anchors and the result are still drawn. DrawResult runs
        /// even with fewer than four anchors.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            if (ShortAxis_FirstAnchor != null && ShortAxis_SecondAnchor != null)
            {
                try
                {
                    line.X1 = ShortAxis_FirstAnchor.positionX;
                    line.Y1 = ShortAxis_FirstAnchor.positionY;
                    line.X2 = ShortAxis_SecondAnchor.positionX;
                    line.Y2 =  ShortAxis_SecondAnchor.positionY;
                    // Lines sit at Z-index -1, behind anchors at the default index and in front of
                    // the result label at -2.
                    Panel.SetZIndex(line, -1);
                    line.Stroke = Brushes.Red;
                    line.StrokeThickness = 2;
                    if (!canvas.Children.Contains(line))
                    {
                        canvas.Children.Add(line);
                    }

                }
                catch (Exception e)
                {
                }
            }
            if (LongAxis_FirstAnchor != null && LongAxis_SecondAnchor != null)
            {
                try
                {
                    LongAxis_Line.X1 = LongAxis_FirstAnchor.positionX;
                    LongAxis_Line.Y1 = LongAxis_FirstAnchor.positionY;
                    LongAxis_Line.X2 = LongAxis_SecondAnchor.positionX;
                    LongAxis_Line.Y2 = LongAxis_SecondAnchor.positionY;
                    Panel.SetZIndex(LongAxis_Line, -1);
                    LongAxis_Line.Stroke = Brushes.Red;
                    LongAxis_Line.StrokeThickness = 2;
                    if (!canvas.Children.Contains(LongAxis_Line))
                    {
                        canvas.Children.Add(LongAxis_Line);
                    }

                }
                catch (Exception e)
                {
                }
            }


            if (ShortAxis_FirstAnchor != null)
            {
                // An anchor is drawn highlighted when it is the one HitTest last stored in
                // SelectedAnchor.
                ShortAxis_FirstAnchor.Draw(canvas, ShortAxis_FirstAnchor == SelectedAnchor);
            }
            if (ShortAxis_SecondAnchor != null)
            {
                ShortAxis_SecondAnchor.Draw(canvas, ShortAxis_SecondAnchor == SelectedAnchor);
            }
            if (LongAxis_FirstAnchor != null)
            {
                LongAxis_FirstAnchor.Draw(canvas, LongAxis_FirstAnchor == SelectedAnchor);
            }

            if (LongAxis_SecondAnchor != null)
            {
                LongAxis_SecondAnchor.Draw(canvas, LongAxis_SecondAnchor == SelectedAnchor);
            }


            DrawResult(canvas);
        }


        public virtual void DrawResult(Canvas canvas)
        {
            // The scale is recomputed on every draw, so moving an anchor across the midline
            // switches the image side or invalidates the result.
            scale = CalculateNewScale(canvas);
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            // Both lengths are multiplied by the scale just stored. With scale -1 they come out
            // negative, but the label then shows the message instead.
            double shortAxis = CalcShortAxis();

            double longAxis = CalcLongAxis();

            // The result is short × short × long × 0.52 / 1000, the short axis standing for the
            // third axis, in mL from mm. Example: axes of 40.0 and 60.0 give 49.9.
            double result = shortAxis * shortAxis * longAxis * 0.52f / 1000;

            // scale <= 0 covers mixed sides, a point on the midline, fewer than four anchors and a
            // missing side image. All of these show the same-side message.
            if (scale <= 0)
            {
                measureInfo.Content = "测量点需要\r\n在同一侧";
            }
            else
            {
                // Each value is shown with one decimal and its unit.
                measureInfo.Content = "短轴：" + shortAxis.ToString("0.0mm") +
                    "\r\n长轴：" + longAxis.ToString("0.0mm") +
                    "\r\n残余尿量：" + result.ToString("0.0mL");
            }

            // ActualHeight reflects the label's last layout pass, so it is 0 until the label has
            // been laid out.
            Height = measureInfo.ActualHeight; // 为了hittest方便，没有重写height地方，这里暂时用这种奇怪的写法

            Panel.SetZIndex(measureInfo, -2);
            // IsHitlabel is set by HitTest when the pointer is over the label. A hit gives a green
            // background and a close button.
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

            try
            {
                // Any exception reading the bitmap source, for example when AnchorBitmap is still
                // null, is ignored and the label keeps its previous image.
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception e) { }
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Fills the first empty anchor slot in order. Once all four exist, further calls place
        /// nothing. The completion block then zeroes the active rectangle and removes it from
        /// CurrentMeasureCanvas if it is there.
        /// </summary>
        public override void AddAnchor(System.Windows.Point point, string areaIndex = "0")
        {
            // The bitmap is prepared lazily, on the first anchor placed.
            if (AnchorBitmap == null)
            {
                SetAnchorBitmap();
            }
            if (ShortAxis_FirstAnchor == null)
            {
                ShortAxis_FirstAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = null;
            }
            else if (ShortAxis_SecondAnchor == null)
            {
                ShortAxis_SecondAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = null;
            }
            else if (LongAxis_FirstAnchor == null)
            {
                LongAxis_FirstAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = null;
            }
            else if (LongAxis_SecondAnchor == null)
            {
                LongAxis_SecondAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = null;
            }

            if (ShortAxis_FirstAnchor != null && ShortAxis_SecondAnchor != null
                && LongAxis_FirstAnchor != null && LongAxis_SecondAnchor != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
            }
        }

        public override bool IsCreateYet()
        {
            if (ShortAxis_FirstAnchor != null && ShortAxis_SecondAnchor != null
                && LongAxis_FirstAnchor != null && LongAxis_SecondAnchor != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hits are tried in priority order: label, long second, long first, short second, short
        /// first, then the result area. Later-placed anchors win where anchors overlap. Each anchor
        /// test writes SelectedAnchor, so a miss also clears it.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth)
            && point.Y > Canvas.GetTop(measureInfo) && point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                IsHitlabel = true;
                return this;
            }
            // The label highlight is cleared as soon as the pointer is outside the label.
            IsHitlabel = false;

            if (LongAxis_SecondAnchor != null)
            {
                SelectedAnchor = LongAxis_SecondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (LongAxis_FirstAnchor != null)
            {
                SelectedAnchor = LongAxis_FirstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (ShortAxis_SecondAnchor != null)
            {
                SelectedAnchor = ShortAxis_SecondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (ShortAxis_FirstAnchor != null)
            {
                SelectedAnchor = ShortAxis_FirstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }

            resultSelected = false;
            SelectedAnchor = null;

            // result避免传参依赖，此处校验和resultSelected反向绑定
            resultSelected = false;
            return null;
        }

        /// <summary>
        /// Clears all three selection states, so the next Draw shows every anchor unhighlighted and
        /// the label transparent.
        /// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;

        }



        /// <summary>
        /// The base class prepares AnchorBitmap, which is then shared by each anchor already
        /// placed.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (ShortAxis_FirstAnchor != null)
            {
                ShortAxis_FirstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (ShortAxis_SecondAnchor != null)
            {
                ShortAxis_SecondAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (LongAxis_FirstAnchor != null)
            {
                LongAxis_FirstAnchor.AnchorBitmap = AnchorBitmap;
            }

            if (LongAxis_SecondAnchor != null)
            {
                LongAxis_SecondAnchor.AnchorBitmap = AnchorBitmap;
            }
        }



        /// <summary>
        /// Euclidean pixel distance times scale. Example: (100,100) to (400,500) gives dx 300 and
        /// dy 400, so 500 px; at scale 0.12 that is 60 mm. Returns 0 if either anchor is missing.
        /// </summary>
        protected double CalcLongAxis()
        {
            double result = 0;
            if (LongAxis_FirstAnchor != null && LongAxis_SecondAnchor != null)
            {
                double x = LongAxis_FirstAnchor.positionX - LongAxis_SecondAnchor.positionX;
                double y = LongAxis_FirstAnchor.positionY - LongAxis_SecondAnchor.positionY;
                result = Math.Sqrt(x * x + y * y) * scale;


            }
            return result;
        }

        /// <summary>
        /// Same as the long axis. Example: (0,0) to (0,400) at scale 0.1 gives 40 mm.
        /// </summary>
        protected double CalcShortAxis()
        {
            double result = 0;
            if (ShortAxis_FirstAnchor != null && ShortAxis_SecondAnchor != null)
            {
                double x = ShortAxis_FirstAnchor.positionX - ShortAxis_SecondAnchor.positionX;
                double y = ShortAxis_FirstAnchor.positionY - ShortAxis_SecondAnchor.positionY;
                result = Math.Sqrt(x * x + y * y) * scale;
            }
            return result;
        }


        /// <summary>
        /// Reports this measure as not a trace type.
        /// </summary>
        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Every child after index 0 is removed except Grids (the viewer's own controls).
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // The loop runs backwards so each removal does not shift children not yet visited. It
            // stops before index 0.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                // 第一个是视图
                if (!(canvas.Children[i] is System.Windows.Controls.Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }

        }
        /// <summary>
        /// Ignores its arguments, so anchors of this measure are not moved through SetPosition.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            // 自由移动时暂时不处理
        }

    }
}
