/*
 * Implements one two-point length measure whose value feeds a volume estimate. AddAnchor places
 * the first anchor and then the second, and Draw renders the red connecting line and both anchors
 * before calling DrawResult. DrawResult asks CalculateNewScale for a pixel-to-length factor from
 * USDSCor. That method picks the left or right image of an SUSBBImage by which half of the canvas
 * holds both anchors. DrawResult then stores the scaled distance in result and fires
 * UpdateCalculateVolume. CalculateVolume later rewrites the same label with this length plus a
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
    public class USMeasureVolumeLength : USMeasureVolume
    {
        /// <summary>
        /// These are the endpoints of the measure, filled in order by AddAnchor. Drawing the line,
        /// the scale lookup and CalcLength all act only while both are non-null.
        /// </summary>
        public Anchor firstAnchor;
        public Anchor secondAnchor;
        /// <summary>
        /// Holds the last scaled length and is written only by DrawResult. It stays 0 until Draw
        /// has run with both anchors set, and CalculateVolume reuses it for the label's first line.
        /// </summary>
        private double result;


        /// <summary>
        /// The first argument prefixes the length line of the label, and the second prefixes the
        /// volume line added by CalculateVolume.
        /// </summary>
        public USMeasureVolumeLength(string measureVolumeLength, string measureVolume) 
        {
            MeasureVolumeLength = measureVolumeLength;
            MeasureVolume = measureVolume;
            
        }
        /// <summary>
        /// USDSCor.GetInstance() is called on every access rather than cached. M_dbScalePixel is
        /// read right after ResetCurrentDSConverter, so keep those two calls in that order.
        /// </summary>
        private USDSCor dscor { get { return USDSCor.GetInstance(); } }

        string MeasureVolumeLength = "";
        string MeasureVolume = "";
        /// <summary>
        /// Returns the length stored by the latest DrawResult without recomputing it, so moving an
        /// anchor changes it only after the next draw.
        /// </summary>
        public double Result
        {
            get
            {
                return result;
            }
        }

        /// <summary>
        /// A single Line object is reused across draws; its coordinates are updated in place rather
        /// than replaced.
        /// </summary>
        public Line line = new Line();

        /// <summary>
        /// The line and anchors are drawn before DrawResult, which positions the label and
        /// recomputes result. The line waits for both anchors, but a lone first anchor is still
        /// drawn.
        /// </summary>
        public override void Draw(Canvas canvas, Object obj = null)
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                // Any exception in this block is caught and ignored, so the anchors and label are
                // still drawn.
                try
                {
                    line.X1 = firstAnchor.positionX;
                    line.Y1 = firstAnchor.positionY;
                    line.X2 = secondAnchor.positionX;
                    line.Y2 = secondAnchor.positionY;
                    // Z-index -1 puts the line behind elements at the default 0. DrawResult gives
                    // the label -2, so the label sits below the line.
                    Panel.SetZIndex(line, -1);
                    line.Stroke = System.Windows.Media.Brushes.Red;
                    line.StrokeThickness = 2;
                    // WPF rejects adding an element that already has a parent, so the line is
                    // added only on the first draw; later draws just move it.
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
                // The second argument is true only for the anchor HitTest last selected.
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
            }
            DrawResult(canvas);
        }

        /// <summary>
        /// Returns -1 unless both anchors lie strictly on one side of the canvas midline and
        /// CurrentRawImage is an SUSBBImage with the matching half image. A point exactly on the
        /// midline matches neither branch. For example, a width of 800 gives a midline at 400:
        /// anchors at x 120 and 350 use LImage, while 350 and 450 return -1.
        /// </summary>
        public double CalculateNewScale(Canvas canvas)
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
                                // Every branch, including the fallback, makes the same two calls,
                                // so the subtype test does not change the scale obtained.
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
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage susbbImage = CurrentRawImage as SUSBBImage;
                        if (susbbImage != null)
                        {
                            // This mirrors the left half: RImage is used when both x values exceed
                            // the midline.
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


            return newScale;
        }
        /// <summary>
        /// Gets the scale first, places the label at resultRect, then stores the length and
        /// refreshes the text. With scale -1, any non-zero distance turns negative, and identical
        /// anchors give 0; both show '--'. For example, anchors 50 px apart with scale 0.2 give
        /// '10.0mm', while straddling the midline gives -50 and '--'.
        /// </summary>
        public virtual void DrawResult(Canvas canvas)
        {
            double newScale = -1;
            newScale = CalculateNewScale(canvas);
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            result = CalcLength(newScale);
            if (result <= 0)
            {
                measureInfo.Content = MeasureVolumeLength + "：--";
            }
            else
            {
                measureInfo.Content = MeasureVolumeLength + "：" + (result).ToString("0.0mm");
            }
            // The callback runs only after result is stored, so a handler reading Result sees this
            // draw's length.
            if(UpdateCalculateVolume!=null)
                UpdateCalculateVolume();
            // ActualHeight comes from the last layout pass, so it may not yet reflect the text
            // just set.
            Height = measureInfo.ActualHeight;
            Panel.SetZIndex(measureInfo, -2);
            // HitTest sets IsHitlabel when the label is clicked; here that turns the label green
            // and shows its close control.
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
            // If reading AnchorBitmap.Source throws, for example when AnchorBitmap is null, the
            // exception is swallowed and the label keeps its earlier image.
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
        /// Each call fills the first empty slot. Once both anchors exist the point is ignored, but
        /// the rectangle cleanup below still runs.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex)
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
                // When the measure is complete, ActiveMeasureRectangle is collapsed to zero size
                // and detached from CurrentMeasureCanvas if it is there.
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }

            }
        }
        /// <summary>
        /// True only when both anchors are set, which is the same condition CalcLength needs to
        /// return a non-zero length.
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
        /// Tests in priority order: the label box, then the second anchor, then the first, then the
        /// result area. The label test uses strict inequalities, so its edges do not count. A label
        /// hit returns before SelectedAnchor is touched, leaving any earlier anchor selection in
        /// place.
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
                // Testing the second anchor first means it wins when both anchors cover the point.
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
        /// Clears the three flags HitTest sets, so the next DrawResult renders the label
        /// transparent without its close control.
        /// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }
        /// <summary>
        /// The base sets AnchorBitmap first, then that same bitmap goes to whichever anchors exist
        /// now; an anchor created later is not updated here.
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
        /// Multiplies the Euclidean pixel distance by the scale and casts to float, returning 0 if
        /// either anchor is missing. For example, (100,50) to (130,90) is 50 px, and scale 0.2
        /// gives 10.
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
            // Walks backward so each removal does not shift indices still to be visited.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }

            }
        }

       /// <summary>
       /// Computes length × width × thickness × 0.52 / 1000 and rebuilds the label from the stored
       /// result, not the length argument, plus a volume line. For example, 40, 30 and 20 give
       /// 24000 × 0.52 / 1000 = 12.48, shown as '12.48ml'. Any non-positive product shows '--'.
       /// </summary>
       public override double CalculateVolume(double length, double width, double thickness)
        {
            double volumeResult = 0;
            volumeResult = (length * width * thickness) * 0.52/1000;
            measureInfo.Content = MeasureVolumeLength + "：" + (result).ToString("0.0mm");
            if (volumeResult <= 0)
            {
                measureInfo.Content += "\r\n"+MeasureVolume + "：--";
            }
            else
            {
                measureInfo.Content += "\r\n" + MeasureVolume + "：" + volumeResult.ToString("0.00ml");
            }
            
            // Height is read again now that the label holds two lines, with the same layout lag as
            // in DrawResult.
            Height = measureInfo.ActualHeight;
            return volumeResult;
        }
    }
}
