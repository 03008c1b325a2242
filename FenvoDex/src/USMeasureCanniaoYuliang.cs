/*
 * Measures two axes from four clicked points and shows short axis, long axis and a volume computed
 * from them in a label on a WPF canvas. AddAnchor fills the four anchor fields in order, one per
 * call. Draw paints a red line for each axis whose two ends exist, draws every placed anchor, then
 * calls DrawResult, which takes the lengths from CalcShortAxis and CalcLongAxis. HitTest, Deselect
 * and DrawResult share the IsHitlabel, SelectedAnchor and resultSelected flags, so a hit on the
 * label shows it green with a close button on the next draw. The measurement counts as complete
 * only when all four anchors exist.
 */
namespace FenvoDex
{
    using FenvoDex.USMeasures;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class USMeasureCanniaoYuliang : USMeasure
    {
        /// <summary>
        /// Anchor slots filled in declaration order by AddAnchor. Any of them may be null until
        /// enough points have been added.
        /// </summary>
        public Anchor ShortAxis_FirstAnchor;
        public Anchor ShortAxis_SecondAnchor;
        public Anchor LongAxis_FirstAnchor;
        public Anchor LongAxis_SecondAnchor;
        /// <summary>
        /// Rebuilds the shared Anchors list on every call, always with four entries in creation
        /// order and null for any slot not yet placed, so callers must skip nulls. The same list
        /// object is returned each time, so a held reference changes on the next call.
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
        /// Text handed to the constructor.
        /// </summary>
        protected string MeasureNameInfoName;

        /// <summary>
        /// Short-axis line, with LongAxis_Line for the long axis. Both are reused across draws,
        /// moved to the current anchor positions, and added to the canvas once.
        /// </summary>
        public Line line = new Line();
        public Line LongAxis_Line = new Line();
        public USMeasureCanniaoYuliang(string Meas_info_LENGTH) 
        {
            MeasureNameInfoName = Meas_info_LENGTH;
        }

        /// <summary>
        /// Lines get z-index -1, above the label's -2. An axis with one end missing gets no line,
        /// but its placed end is still drawn.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            if(ShortAxis_FirstAnchor!=null && ShortAxis_SecondAnchor != null)
            {
                line.X1 = ShortAxis_FirstAnchor.positionX;
                line.Y1 = ShortAxis_FirstAnchor.positionY;
                line.X2 = ShortAxis_SecondAnchor.positionX;
                line.Y2 = ShortAxis_SecondAnchor.positionY;
                Panel.SetZIndex(line, -1);
                line.Stroke = System.Windows.Media.Brushes.Red;
                line.StrokeThickness = 2;
                if (!canvas.Children.Contains(line))
                {
                    canvas.Children.Add(line);
                }
            }    
            if (LongAxis_FirstAnchor != null && LongAxis_SecondAnchor != null)
            {
                LongAxis_Line.X1 = LongAxis_FirstAnchor.positionX;
                LongAxis_Line.Y1 = LongAxis_FirstAnchor.positionY;
                LongAxis_Line.X2 = LongAxis_SecondAnchor.positionX;
                LongAxis_Line.Y2 = LongAxis_SecondAnchor.positionY;
                Panel.SetZIndex(LongAxis_Line, -1);
                LongAxis_Line.Stroke = System.Windows.Media.Brushes.Red;
                LongAxis_Line.StrokeThickness = 2;
                if (!canvas.Children.Contains(LongAxis_Line))
                {
                    canvas.Children.Add(LongAxis_Line);
                }
            }    
            if (ShortAxis_FirstAnchor != null)
            {
                // The flag tells Anchor.Draw whether this anchor is the one HitTest last selected.
                ShortAxis_FirstAnchor.Draw(canvas, ShortAxis_FirstAnchor == SelectedAnchor);
            }
            if (ShortAxis_SecondAnchor!=null)
            {
                ShortAxis_SecondAnchor.Draw(canvas, ShortAxis_SecondAnchor == SelectedAnchor);
            }
            if (LongAxis_FirstAnchor != null)
            {
                LongAxis_FirstAnchor.Draw(canvas, LongAxis_FirstAnchor == SelectedAnchor);
            }
            if (LongAxis_SecondAnchor!=null)
            {
                LongAxis_SecondAnchor.Draw(canvas, LongAxis_SecondAnchor == SelectedAnchor);
            }
            DrawResult(canvas);
        }

        /// <summary>
        /// With fewer than four anchors, a missing axis reads 0.0mm and the volume reads 0.0mL,
        /// since the Calc methods return 0 for an incomplete pair.
        /// </summary>
        public virtual void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top);
            double ShortAxis = CalcShortAxis();
            double LongAxis = CalcLongAxis();
            // Volume = short × short × long × 0.52 / 1000, the short axis standing for the third
            // axis, in mL from mm; e.g. 40mm × 40mm × 60mm × 0.52 / 1000 = 49.9mL.
            double ResidualVolume = ShortAxis * ShortAxis * LongAxis * 0.52f / 1000;
            // Three lines for short axis, long axis and residual volume, each with one decimal.
            // The 'mm' and 'mL' in the custom format strings are copied literally.
            measureInfo.Content = "短轴：" + ShortAxis.ToString(@"0.0mm")
                + "\r\n长轴：" + LongAxis.ToString(@"0.0mm")
                + "\r\n残余尿量：" + ResidualVolume.ToString(@"0.0mL");
            // ActualHeight comes from the last WPF layout pass of the label.
            Height = measureInfo.ActualHeight; 
            Panel.SetZIndex(measureInfo, -2);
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
            // Any exception while reading the anchor image is swallowed, leaving AnchorImage
            // unchanged.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception excep)
            {
            }
            // WPF throws when an element that already has a parent panel is added again, so the
            // label is added only on the first draw.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        // 前两个点为短轴， 后两个点为长轴
        public override void AddAnchor(Point point, string areaIndex = "0")
        {
            // The bitmap is fetched on the first call that finds it null.
            if (AnchorBitmap == null)
                SetAnchorBitmap();
            // Each call fills only the first empty slot, and once all four exist further calls
            // place nothing. SelectedAnchor is cleared so a newly placed point does not start out
            // selected.
            if (ShortAxis_FirstAnchor == null)
            {
                ShortAxis_FirstAnchor = new Anchor(point.X,point.Y, anchorType);
                SelectedAnchor = null;
            }
            else
            {
                if(ShortAxis_SecondAnchor==null)
                {
                    ShortAxis_SecondAnchor = new Anchor(point.X, point.Y, anchorType);
                    SelectedAnchor = null;
                }
                else
                {
                    if(LongAxis_FirstAnchor == null)
                    {
                        LongAxis_FirstAnchor = new Anchor(point.X, point.Y, anchorType);
                        SelectedAnchor = null;
                    }
                    else
                    {
                        if(LongAxis_SecondAnchor==null)
                        {
                            LongAxis_SecondAnchor = new Anchor(point.X, point.Y, anchorType);
                            SelectedAnchor = null;
                        }
                    }
                }
            }
            // Once all four anchors exist, ActiveMeasureRectangle is collapsed to zero size and
            // taken off CurrentMeasureCanvas if it is there. This block runs again on every later
            // call, but the Contains check makes the removal a no-op.
            if(ShortAxis_FirstAnchor!=null && ShortAxis_SecondAnchor !=null && LongAxis_FirstAnchor!=null&&LongAxis_SecondAnchor!=null)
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
        /// True only with all four anchors; three placed points still count as unfinished.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (ShortAxis_FirstAnchor != null && ShortAxis_SecondAnchor != null && LongAxis_FirstAnchor!=null && LongAxis_SecondAnchor != null)
                return true;
            return false;
        }

        /// <summary>
        /// Checks the label first, then the anchors from the last placed to the first, so the
        /// newest wins where anchors overlap, then the result area. The label test uses strict
        /// bounds, and a miss on everything clears the selection and returns null.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo)
                    && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                    && point.Y > Canvas.GetTop(measureInfo)
                    && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }

            IsHitlabel = false;
            if(LongAxis_SecondAnchor != null)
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
            if (ResultHitTest(point) == true)
            {
                resultSelected = true;
                return this;
            }
            else
            {
                resultSelected = false;
            }

            SelectedAnchor = null;
            resultSelected = false;
            return null;
        }

        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Refreshes the base bitmap and copies it to each anchor placed so far.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (ShortAxis_FirstAnchor != null)
                ShortAxis_FirstAnchor.AnchorBitmap = AnchorBitmap;
            if (ShortAxis_SecondAnchor != null)
                ShortAxis_SecondAnchor.AnchorBitmap = AnchorBitmap;
            if (LongAxis_FirstAnchor != null)
                LongAxis_FirstAnchor.AnchorBitmap = AnchorBitmap;
            if (LongAxis_SecondAnchor != null)
                LongAxis_SecondAnchor.AnchorBitmap = AnchorBitmap;
        }
        /// <summary>
        /// Euclidean distance between the long-axis ends times scale, which DrawResult shows as mm.
        /// For example, ends at (10,20) and (40,60) are 50 px apart, giving 40 with a scale of 0.8.
        /// Returns 0 if either end is missing.
        /// </summary>
        protected double CalcLongAxis()
        {
            double length = 0;
            if (LongAxis_FirstAnchor != null && LongAxis_SecondAnchor != null)
            {
                double dirX = LongAxis_FirstAnchor.positionX - LongAxis_SecondAnchor.positionX;
                double dirY = LongAxis_FirstAnchor.positionY - LongAxis_SecondAnchor.positionY;
                length = Math.Sqrt(dirX * dirX + dirY * dirY) * scale;
            }
            return length;
        }

        /// <summary>
        /// Same computation as CalcLongAxis, applied to the short-axis ends.
        /// </summary>
        protected double CalcShortAxis()
        {
            double length = 0;
            if (ShortAxis_FirstAnchor != null && ShortAxis_SecondAnchor != null)
            {
                double dirX = ShortAxis_FirstAnchor.positionX - ShortAxis_SecondAnchor.positionX;
                double dirY = ShortAxis_FirstAnchor.positionY - ShortAxis_SecondAnchor.positionY;
                length = Math.Sqrt(dirX * dirX + dirY * dirY) * scale;
            }
            return length;
        }

        /// <summary>
        /// Always reports that this measurement is not a trace.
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
            // Counts down so each removal leaves the indices of children not yet checked
            // unchanged. The loop stops before index 0.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }

        /// <summary>
        /// Ignores the given position, so the anchors keep their coordinates.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
        }
    }
}
