/*
 * Implements the width part of a volume measure. AddAnchor fills two anchors in turn, and Draw
 * draws the line, the anchors and then the label. DrawResult converts the anchor distance to
 * millimetres using a scale from USDSCor, taken from the left or right half image of an SUSBBImage
 * according to where both anchors lie. The length is kept in result and UpdateCalculateVolume is
 * raised after each recomputation. CalculateVolume later rewrites the label with the width and a
 * volume line.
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
    public class USMeasureVolumeWidth: USMeasureVolume
    {
        /// <summary>
        /// These are the segment endpoints, set in order by AddAnchor. Scaling, line drawing and
        /// CalcLength wait until both exist.
        /// </summary>
        public Anchor firstAnchor;
        public Anchor secondAnchor;
        /// <summary>
        /// Holds the last scaled width and is assigned only in DrawResult. It stays 0 before the
        /// first complete draw and supplies the first line in CalculateVolume.
        /// </summary>
        double result;


        /// <summary>
        /// The label order differs from the thickness measure: width label second, volume label
        /// third.
        /// </summary>
        public USMeasureVolumeWidth(string meas_info_LENGTH,string measureVolumeWidth, string measureVolume) 
        {
            Meas_info_LENGTH = meas_info_LENGTH;
            MeasureVolumeWidth = measureVolumeWidth;
            MeasureVolume = measureVolume;
            
        }
        /// <summary>
        /// USDSCor.GetInstance() is called on every access. The scale must be read after
        /// ResetCurrentDSConverter for the chosen image.
        /// </summary>
        private USDSCor dscor { get { return USDSCor.GetInstance(); } }
        string Meas_info_LENGTH = "";
        string MeasureVolumeWidth = "";
        string MeasureVolume = "";
        /// <summary>
        /// Returns the width from the most recent DrawResult without recalculating.
        /// </summary>
        public double Result
        {
            get
            {
                return result;
            }
        }

        /// <summary>
        /// A single Line object is moved on each draw rather than rebuilt.
        /// </summary>
        public Line line = new Line();

        /// <summary>
        /// Renders the line once both anchors are set, then each anchor present, then the label.
        /// DrawResult runs last since it updates result and may fire the volume callback.
        /// </summary>
        public override void Draw(Canvas canvas, Object obj = null)
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                // Errors while positioning or adding the line are ignored so the rest of the
                // drawing continues.
                try
                {
                    line.X1 = firstAnchor.positionX;
                    line.Y1 = firstAnchor.positionY;
                    line.X2 = secondAnchor.positionX;
                    line.Y2 = secondAnchor.positionY;
                    // The line sits at Z-index -1 and the label at -2, so the label is drawn
                    // beneath the line.
                    Panel.SetZIndex(line, -1);
                    line.Stroke = System.Windows.Media.Brushes.Red;
                    line.StrokeThickness = 2;
                    // Adding an element that already has a parent throws in WPF, so the line is
                    // added only once.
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
                // True is passed only for the anchor currently chosen by HitTest.
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
            }
            DrawResult(canvas);
        }

        /// <summary>
        /// The scale stays -1 unless both anchors are strictly on the same side of the midline and
        /// a matching SUSBBImage half exists. A point exactly on the midline also keeps -1. For
        /// example, with width 600 and midline 300, x 310 and 520 use RImage, while x 290 and 310
        /// keep -1 and the label reads '--'.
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
                                // The four branches perform the same reset and read, so the
                                // subtype does not affect the scale.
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
                else if (firstX > canvasWidth / 2 && secondX > canvasWidth / 2)
                {
                    // The right half takes RImage, needing both x values above the midline.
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
            // A zero or negative result shows '--'. A positive one keeps one decimal, so 60 px at
            // scale 0.5 reads '30.0mm'.
            if (result <= 0)
            {
                measureInfo.Content = MeasureVolumeWidth + "：--";
            }
            else
            {
                measureInfo.Content = MeasureVolumeWidth + "：" + (result).ToString("0.0mm");
            }
            // The callback fires after result is stored, so Result already holds the new width.
            if (UpdateCalculateVolume != null)
                UpdateCalculateVolume();
            // ActualHeight is from the last layout, so the freshly set text may not be measured
            // yet.
            Height = measureInfo.ActualHeight;
            Panel.SetZIndex(measureInfo, -2);
            // When HitTest has marked the label hit, it turns green and shows its close control.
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
            // Exceptions here, such as from a null AnchorBitmap, are swallowed and the previous
            // image stays.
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
        /// Fills firstAnchor, then secondAnchor, and afterwards places nothing more; each placement
        /// clears SelectedAnchor.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex = "0")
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
                // With both anchors placed, the drag rectangle is reduced to zero size and removed
                // from CurrentMeasureCanvas if present.
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }

            }
        }
        /// <summary>
        /// Complete only when both anchors exist.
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
        /// Order of tests: the label box, then the second anchor, then the first anchor, then the
        /// result area. Bounds are exclusive. A label hit returns before SelectedAnchor is
        /// reassigned.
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
                // Testing secondAnchor first means it wins when the anchors overlap.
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
            // A miss clears the anchor and result selection and returns null.
            SelectedAnchor = null;
            resultSelected = false;
            return null;
        }
        /// <summary>
        /// Clears what HitTest set, so the next draw shows the label transparent and hides its
        /// close control.
        /// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }
        /// <summary>
        /// Shares the base-assigned bitmap with the anchors present now; anchors added later are
        /// not updated here.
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
        /// Multiplies the pixel distance between the anchors by the scale as a float, giving 0 when
        /// either anchor is missing. For example, (10,10) to (70,90) is 100 px, and scale 0.3 gives
        /// 30.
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
            // Runs backward so removing a child does not skip the one after it.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }

            }
        }

        /// <summary>
        /// Volume equals length × width × thickness × 0.52 / 1000, and the first label line uses
        /// the stored result rather than the width argument. For example, 30, 20 and 10 give 6000 ×
        /// 0.52 / 1000 = 3.12, shown as '3.12ml'. A product of zero or less shows '--'.
        /// </summary>
        public override double CalculateVolume(double length, double width, double thickness)
        {
            double volumeResult = 0;
            volumeResult = (length * width * thickness) * 0.52/1000;
            measureInfo.Content = MeasureVolumeWidth + "：" + (result).ToString("0.0mm");
            if (volumeResult <= 0)
            {
                measureInfo.Content += "\r\n" + MeasureVolume + "：--";
            }
            else
            {
                measureInfo.Content += "\r\n" + MeasureVolume + "：" + volumeResult.ToString("0.00ml");
            }
         
            // Height is re-read once the volume line is appended, with the same layout lag as
            // DrawResult.
            Height = measureInfo.ActualHeight;
            return volumeResult;
        }
    }
}
