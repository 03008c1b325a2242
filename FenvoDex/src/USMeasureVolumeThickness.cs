/*
 * Implements the thickness part of a volume measure. Two anchors placed by AddAnchor define a
 * segment, and Draw renders the red line and the anchors, then the label through DrawResult.
 * DrawResult finds the pixel scale itself: it checks which half of the canvas holds both anchors
 * and resets USDSCor with the left or right image of an SUSBBImage. It then stores the scaled
 * distance in result and calls UpdateCalculateVolume. CalculateVolume later rebuilds the label
 * with that thickness and a volume line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    public class USMeasureVolumeThickness : USMeasureVolume
    {
        /// <summary>
        /// These are the segment endpoints, filled in order by AddAnchor. Line drawing, scale
        /// lookup and CalcLength need both to be non-null.
        /// </summary>
        public Anchor firstAnchor;
        public Anchor secondAnchor;
        /// <summary>
        /// Holds the last scaled thickness and is written only in DrawResult. It stays 0 until a
        /// draw with both anchors, and CalculateVolume reuses it for the first label line.
        /// </summary>
        private double result;

        private string Meas_info_LENGTH = "";
        string MeasureVolume = "";
        string MeasureVolumeThickness = "";


        /// <summary>
        /// Note the argument order here is the length label, then the volume label, then the
        /// thickness label; the width measure orders its labels differently.
        /// </summary>
        public USMeasureVolumeThickness(string meas_info_LENGTH, string measureVolume, string measureVolumeThickness) 
        {
            Meas_info_LENGTH = meas_info_LENGTH;
            MeasureVolume = measureVolume;
            MeasureVolumeThickness = measureVolumeThickness;
        }
        /// <summary>
        /// USDSCor.GetInstance() is called on every access. DrawResult reads M_dbScalePixel right
        /// after ResetCurrentDSConverter, so that order must be kept.
        /// </summary>
        private USDSCor dscor { get { return USDSCor.GetInstance(); } }

        /// <summary>
        /// Returns the thickness from the latest DrawResult; nothing is recomputed on read.
        /// </summary>
        public double Result
        {
            get
            {
                return result;
            }
        }

        /// <summary>
        /// One Line object is reused and moved on each draw instead of being recreated.
        /// </summary>
        public Line line = new Line();

        /// <summary>
        /// Draws the line once both anchors exist, then each existing anchor, then the label.
        /// DrawResult must come last because it recomputes result and may trigger
        /// UpdateCalculateVolume.
        /// </summary>
        public override void Draw(Canvas canvas, Object obj = null)
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                // Exceptions while updating the line are caught and dropped, so anchors and the
                // label still draw.
                try
                {
                    line.X1 = firstAnchor.positionX;
                    line.Y1 = firstAnchor.positionY;
                    line.X2 = secondAnchor.positionX;
                    line.Y2 = secondAnchor.positionY;
                    // Z-index -1 keeps the line behind default-level elements; the label at -2
                    // sits below the line.
                    Panel.SetZIndex(line, -1);
                    line.Stroke = System.Windows.Media.Brushes.Red;
                    line.StrokeThickness = 2;
                    // WPF refuses to add an element that already has a parent, hence the Contains
                    // check before the first Add.
                    if (!canvas.Children.Contains(line))
                    {
                        canvas.Children.Add(line);
                    }


                }
                catch (Exception e)
                {

                }
            }
            
            if (firstAnchor != null)
            {
                // The anchor draws as selected only when it is the one HitTest chose.
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
            }
            DrawResult(canvas);
            
        }
        

        /// <summary>
        /// Starts from scale -1 and keeps it unless both anchors lie strictly on one side of the
        /// canvas midline with a matching SUSBBImage half. Otherwise CalcLength returns a negative
        /// or zero value, which the label shows as '--'. For example, on an 800-wide canvas,
        /// anchors at x 100 and 300 use LImage, while x 300 and 500 keep -1.
        /// </summary>
        public virtual void DrawResult(Canvas canvas)
        {
            double newScale = -1;
            if (firstAnchor != null && secondAnchor != null)
            {
                double firstX = firstAnchor.positionX;
                double firstY = firstAnchor.positionY;
                double secondX = secondAnchor.positionX;
                double secondY = secondAnchor.positionY;

                float canvasWidth = ((float)(canvas.ActualWidth));
                float canvasHeight = ((float)(canvas.ActualHeight));

                if (firstX < canvasWidth / 2 && secondX < canvasWidth / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage susbbImage = CurrentRawImage as SUSBBImage;
                        if (susbbImage != null)
                        {
                            if (susbbImage.LImage != null)
                            {
                                EVRELIORawImage evrelioRawImage = susbbImage.LImage;
                                // All four branches make identical calls, so the image subtype
                                // does not alter the resulting scale.
                                if (evrelioRawImage is SUSBMImage)
                                {

                                    // Reset points the converter at this image before its scale is
                                    // read.
                                    dscor.ResetCurrentDSConverter(evrelioRawImage);

                                    newScale = dscor.M_dbScalePixel;
                                }
                                else if (evrelioRawImage is SUSPWExImage)
                                {
                                    dscor.ResetCurrentDSConverter(evrelioRawImage);

                                    newScale = dscor.M_dbScalePixel;
                                }
                                else if (evrelioRawImage is SUSPWImage)
                                {
                                    dscor.ResetCurrentDSConverter(evrelioRawImage);

                                    newScale = dscor.M_dbScalePixel;
                                }
                                else
                                {
                                    dscor.ResetCurrentDSConverter(evrelioRawImage);
                                    newScale = dscor.M_dbScalePixel;
                                } 
                            }
                            
                        }
                    }
                }
                else if (firstX > canvasWidth / 2 && secondX > canvasWidth / 2)
                {
                    // This is the right-half case: both x values must exceed the midline, and
                    // RImage supplies the scale.
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage susbbImage = CurrentRawImage as SUSBBImage;
                        if (susbbImage != null)
                        {
                            if (susbbImage.RImage != null)
                            {
                                EVRELIORawImage evrelioRawImage = susbbImage.RImage;
                                if (evrelioRawImage is SUSBMImage)
                                {
                                    dscor.ResetCurrentDSConverter(evrelioRawImage);

                                    newScale = dscor.M_dbScalePixel;
                                }
                                else if (evrelioRawImage is SUSPWExImage)
                                {

                                    dscor.ResetCurrentDSConverter(evrelioRawImage);

                                    newScale = dscor.M_dbScalePixel;
                                }
                                else if (evrelioRawImage is SUSPWImage)
                                {

                                    dscor.ResetCurrentDSConverter(evrelioRawImage);

                                    newScale = dscor.M_dbScalePixel;
                                }
                                else
                                {
                                    dscor.ResetCurrentDSConverter(evrelioRawImage);
                                    newScale = dscor.M_dbScalePixel;
                                } 
                            }
                        }
                    }
                }
            }


            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            measureInfo.Content = Meas_info_LENGTH + "：" + CalcLength(newScale).ToString("0.0mm");
            result = CalcLength(newScale);
            // A non-positive result shows '--'. Otherwise one decimal is shown, so a 40 px segment
            // at scale 0.25 reads '10.0mm'.
            if (result <= 0)
            {
                measureInfo.Content = MeasureVolumeThickness + "：--";
            }
            else
            {
                measureInfo.Content = MeasureVolumeThickness + "：" + (result).ToString("0.0mm");
            }
            // Fired only after result is updated, so handlers reading Result see the new
            // thickness.
            if (UpdateCalculateVolume != null)
                UpdateCalculateVolume();
            // ActualHeight reflects the last layout pass, not necessarily the text set just above.
            Height = measureInfo.ActualHeight;
            Panel.SetZIndex(measureInfo, -2);
            // IsHitlabel, set by HitTest on a label click, highlights the label green and shows
            // its close control.
            if (IsHitlabel)
            {
                measureInfo.Background = System.Windows.Media.Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else
            {
                measureInfo.Background = System.Windows.Media.Brushes.Transparent;
                measureInfo.IsShowClose = false;

            }
            // A throw here, for example from a null AnchorBitmap, is swallowed and leaves the
            // previous image on the label.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception e)
            {

            }
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }
        /// <summary>
        /// The first call creates firstAnchor, the second creates secondAnchor, and later calls
        /// place nothing. Each placement clears SelectedAnchor.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex="0")
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(point.X, point.Y, anchorType);

                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(point.X, point.Y, anchorType);

                SelectedAnchor = null;
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                // Once both anchors exist, the drag rectangle is shrunk to zero and removed from
                // CurrentMeasureCanvas when it is a child there.
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }

            }
        }
        /// <summary>
        /// Reports completion only when both anchors are set.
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
        /// Priority runs from the label box, to the second anchor, to the first anchor, to the
        /// result area. Bounds are strict, so the label's edges miss. A label hit returns early and
        /// leaves SelectedAnchor as it was.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
            }

            if (secondAnchor != null)
            {
                // The second anchor is tested first, so it takes precedence where the two anchors
                // overlap.
                SelectedAnchor = secondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (firstAnchor != null)
            {
                SelectedAnchor = firstAnchor.HitTest(point);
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
            else
            {
                resultSelected = false;
            }
            // On a miss, both the anchor and result selection are cleared and null is returned.
            SelectedAnchor = null;
            resultSelected = false;
            return null;
        }
        /// <summary>
        /// Resets the flags HitTest sets; the following draw then shows the label transparent with
        /// no close control.
        /// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }
        /// <summary>
        /// Copies the bitmap set by the base to existing anchors only; anchors created afterwards
        /// are not touched here.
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
        /// <summary>
        /// Multiplies the straight-line pixel distance by the scale, cast to float, and returns 0
        /// without both anchors. For example, (0,0) to (30,40) is 50 px, and scale 0.1 gives 5.
        /// </summary>
        protected float CalcLength(double newScale)
        {
            float length = 0;
            if (firstAnchor != null && secondAnchor != null)
            {
                double distanceX = firstAnchor.positionX - secondAnchor.positionX;
                double distanceY = firstAnchor.positionY - secondAnchor.positionY;
                length = ((float)(Math.Sqrt(distanceX * distanceX + distanceY * distanceY) * newScale));
            }
            return length;
        }
        public override bool IsTrace()
        {
            return false;
        }
        /// <summary>
        /// Every child after index 0 is removed except Grids (the viewer's own controls).
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // Iterates from the end so removals do not disturb indices still ahead.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }

            }
        }

        /// <summary>
        /// Volume is length × width × thickness × 0.52 / 1000. The label is rebuilt from the stored
        /// result rather than the thickness argument. For example, 50, 40 and 10 give 20000 × 0.52
        /// / 1000 = 10.4, shown as '10.40ml'. A product of zero or less shows '--'.
        /// </summary>
        public override double CalculateVolume(double length, double width, double thickness)
        {
            double volumeResult = 0;
            volumeResult = (length * width * thickness) * 0.52 / 1000;
            measureInfo.Content = MeasureVolumeThickness+"：" + (result).ToString("0.0mm");
            if (volumeResult <= 0)
            {
                measureInfo.Content += "\r\n" + MeasureVolume + "：--";
            }
            else
            {
                measureInfo.Content += "\r\n" + MeasureVolume + "：" + volumeResult.ToString("0.00ml");
            }
            // Height is taken again after the label gains its second line, subject to the same
            // layout timing as in DrawResult.
            Height = measureInfo.ActualHeight;
            return volumeResult;
        }

    }
}
