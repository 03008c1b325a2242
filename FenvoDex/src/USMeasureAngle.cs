/*
 * Measures an angle from three anchors placed on an image. Anchors fill in order, first, second,
 * third, either from screen points converted to DSC coordinates through CurrentSpirit or from DSC
 * coordinates given directly. Each anchor gets a handler that maps its DSC location back to screen
 * pixels. Draw renders the anchors, a line from the first anchor to each of the other two, and a
 * label with the angle at the first anchor, found by the law of cosines. HitTest selects the
 * label, an anchor or the result, and SetPosition then moves only the anchor it selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Shapes;
using FenvoDex;
using TorriLin;
using FenvoDex.USMeasures;
using USModels;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using ScanConversion.ScanConversionPackage;
using OldUSKit.USDSC;

namespace FenvoDex
{
    public class USMeasureAngle : USMeasure
    {
        /// <summary>
        /// The vertex of the angle, where both drawn lines start; the second and third anchors are
        /// the ends of the two arms.
        /// </summary>
        public Anchor firstAnchor;
        public Anchor secondAnchor;
        public Anchor thirdAnchor;

        protected string MeasureNameInfoName;

        /// <summary>
        /// Fetched from the shared USDscStudio for the current raw image on every read and resized
        /// to the current canvas, so each conversion uses the latest canvas size.
        /// </summary>
        public SCSpirit CurrentSpirit
        {
            get
            {
                SCSpirit sPirit = USDscStudio.sharedInstance().GetSpirit(CurrentRawImage);

                sPirit.setDestSize(CurrentCanvasWidth, CurrentCanvasHeight);
                return sPirit;
            }
        }

        /// <summary>
        /// Rebuilds the inherited Anchors list on every call in first, second, third order; anchors
        /// not yet placed appear as null entries.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            Anchors.Add(thirdAnchor);

            return Anchors;
        }

        /// <summary>
        /// Reused across Draw calls: their endpoints are updated in place and each line is added to
        /// the canvas only once.
        /// </summary>
        public Line line1 = new Line();
        public Line line2 = new Line();

        public USMeasureAngle(String Meas_info_ANGLE)
        {
            MeasureNameInfoName = Meas_info_ANGLE;
        }

        /// <summary>
        /// An anchor is drawn highlighted when it is the one HitTest selected. A line appears as
        /// soon as both its endpoints exist, so after two anchors only the first-to-second line
        /// shows. The label is redrawn on every call and shows 0.0° until all three anchors exist.
        /// </summary>
        public override void Draw(Canvas canvas, Object obj = null)
        {
            if (firstAnchor != null)
                firstAnchor.Draw(canvas, firstAnchor == this.SelectedAnchor);
            if (secondAnchor != null)
                secondAnchor.Draw(canvas, secondAnchor == this.SelectedAnchor);
            if (thirdAnchor != null)
                thirdAnchor.Draw(canvas, thirdAnchor == this.SelectedAnchor);

            if (firstAnchor != null && secondAnchor != null)
            {
                try
                {
                    line1.X1 = firstAnchor.positionX;
                    line1.Y1 = firstAnchor.positionY;
                    line1.X2 = secondAnchor.positionX;
                    line1.Y2 = secondAnchor.positionY;
                    // Lines sit at z-index -1, above the label, which DrawResult puts at -2.
                    Panel.SetZIndex(line1, -1);
                    line1.Stroke = Brushes.Red;
                    line1.StrokeThickness = 2;
                    if (!canvas.Children.Contains(line1))
                    {
                        canvas.Children.Add(line1);
                    }
                }
                catch (Exception e)
                {
                }
            }

            if (firstAnchor != null && thirdAnchor != null)
            {
                try
                {
                    line2.X1 = firstAnchor.positionX;
                    line2.Y1 = firstAnchor.positionY;
                    line2.X2 = thirdAnchor.positionX;
                    line2.Y2 = thirdAnchor.positionY;
                    Panel.SetZIndex(line2, -1);
                    line2.Stroke = Brushes.Red;
                    line2.StrokeThickness = 2;
                    if (!canvas.Children.Contains(line2))
                    {
                        canvas.Children.Add(line2);
                    }
                }
                catch (Exception e)
                {
                }

            }
            DrawResult(canvas);

        }

        protected void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top);
            // The label uses a full-width colon and one decimal place for the degrees.
            measureInfo.Content =MeasureNameInfoName + "：" + CalcAngle().ToString("0.0°");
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
            // A failure reading the anchor bitmap is ignored so that the rest of the label still
            // renders.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception ex)
            {
            }
            // Added only once; later calls update the same label in place.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Moves only the anchor chosen by the last HitTest and stores the pointer position as a
        /// DSC location; with nothing selected it does nothing.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (this.SelectedAnchor != null)
            {
                this.SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
            }
        }

        /// <summary>
        /// Maps a canvas pixel back to DSC coordinates with reDscMap and tags the result with area
        /// "0", the only area that GetScreenPoint converts.
        /// </summary>
        protected AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation anchorLocation = new AnchorLocation();

            SCPoint re_scpoint = CurrentSpirit.reDscMap(new SCPoint(pxX, pxY));

            anchorLocation.DscX = re_scpoint.x;
            anchorLocation.DscY = re_scpoint.y;
            anchorLocation.AreaIndex = "0";

            return anchorLocation;
        }

        private (double x, double y) FirstAnchor_convert2ScreenPointHandler(Anchor anchor)
        {
            var point = GetScreenPoint(anchor);
            return (point.X, point.Y);
        }

        /// <summary>
        /// Reverse of GetAnchorLocation: DSC coordinates in area "0" are mapped to the screen with
        /// dscMap. For any other area index the point is returned as newly constructed, because
        /// both offsets stay zero.
        /// </summary>
        private USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint usPoint = new USPoint();
            double offsetX = 0;
            double offsetY = 0;
            if (anchor.Location.AreaIndex == "0")
            {
                offsetX = 0;
                SCPoint sc = CurrentSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);
                usPoint.X = sc.x;
                usPoint.Y = sc.y;
            }
            usPoint.X += offsetX;
            usPoint.Y += offsetY;
            return usPoint;
        }

        /// <summary>
        /// Fills the first empty anchor slot with the pixel position and its DSC location; once all
        /// three slots are filled, further calls add nothing. Each new anchor leaves SelectedAnchor
        /// null, so SetPosition moves nothing until HitTest selects an anchor.
        /// </summary>
        public override void AddAnchor(Point point, String areaIndex)
        {
            double pxX = point.X;
            double pxY = point.Y;

            AnchorLocation anchorLocation = GetAnchorLocation(pxX, pxY);

            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(pxX, pxY, anchorType)
                {
                    Location = anchorLocation
                };
                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(pxX, pxY, anchorType)
                {
                    Location = anchorLocation
                };
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new Anchor(pxX, pxY, anchorType)
                {
                    Location = anchorLocation
                };
                thirdAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }

            // Once the third anchor exists, ActiveMeasureRectangle is collapsed to zero size and
            // removed from CurrentMeasureCanvas if it is there.
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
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
        /// Same slot filling as the screen-point overload, but the coordinates are taken as DSC
        /// values in area "0" and no pixel position is given to the anchor. The areaIndex argument
        /// is not used.
        /// </summary>
        public override void AddAnchor(double dscX, double dscY, string areaIndex = "0")
        {
            Point point = new Point(dscX, dscY);
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType)
                {
                    Location = new AnchorLocation()
                    {
                        DscX = point.X,
                        DscY = point.Y,
                        AreaIndex = "0",
                    }
                };
                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(point.X, point.Y, anchorType);
                secondAnchor = new Anchor(anchorType)
                {
                    Location = new AnchorLocation()
                    {
                        DscX = point.X,
                        DscY = point.Y,
                        AreaIndex = "0",
                    }
                };
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new Anchor(anchorType)
                {
                    Location = new AnchorLocation()
                    {
                        DscX = point.X,
                        DscY = point.Y,
                        AreaIndex = "0"
                    }
                };
                thirdAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }

            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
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
        /// True only once all three anchors are placed, the same condition that ends anchor
        /// creation in AddAnchor.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Priority order: the label box, then the anchors from third to first, then the result
        /// area. The first match returns this. A miss everywhere clears the anchor and result
        /// selection and returns null. IsHitlabel is set false before the anchors are tried, so it
        /// stays true only after a label hit.
        /// </summary>
        public override USMark HitTest(Point point)
        {

            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }

            IsHitlabel = false;

            if (thirdAnchor != null)
            {
                this.SelectedAnchor = thirdAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (secondAnchor != null)
            {
                this.SelectedAnchor = secondAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (firstAnchor != null)
            {
                this.SelectedAnchor = firstAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (ResultHitTest(point))
            {
                this.resultSelected = true;
                return this;
            }

            this.SelectedAnchor = null;
            this.resultSelected = false;
            return null;
        }
        /// <summary>
        /// Resets every selection flag HitTest can set; the anchors and lines stay as they are.
        /// </summary>
        public override void Deselect()
        {
            this.IsHitlabel = false;
            this.SelectedAnchor = null;
            this.resultSelected = false;

        }
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();

        }

        /// <summary>
        /// Law of cosines for the angle at the first anchor: segmentA is the side opposite it, from
        /// second to third, and B and C are the arms. With first (0,0), second (10,0) and third
        /// (0,10): A ≈ 14.14, B = C = 10, cosine = (100 + 100 − 200) / 200 = 0, so the angle is
        /// 90°. The result lies between 0 and 180°, uses screen positions, and is 0 while any
        /// anchor is missing.
        /// </summary>
        protected float CalcAngle()
        {
            if (firstAnchor == null | secondAnchor == null | thirdAnchor == null)
            {
                return 0;
            }
            float segmentA = (float)Math.Sqrt(Math.Pow(secondAnchor.positionX - thirdAnchor.positionX, 2) + Math.Pow(secondAnchor.positionY - thirdAnchor.positionY, 2));
            float segmentB = (float)Math.Sqrt(Math.Pow(firstAnchor.positionX - secondAnchor.positionX, 2) + Math.Pow(firstAnchor.positionY - secondAnchor.positionY, 2));
            float segmentC = (float)Math.Sqrt(Math.Pow(firstAnchor.positionX - thirdAnchor.positionX, 2) + Math.Pow(firstAnchor.positionY - thirdAnchor.positionY, 2));

            // If the first anchor coincides with another, B or C is 0, the division gives a
            // non-finite value and Math.Acos returns NaN.
            return (float)(Math.Acos((float)((Math.Pow(segmentB, 2) + Math.Pow(segmentC, 2) - Math.Pow(segmentA, 2)) / (2 * segmentB * segmentC))) * 180 / Math.PI);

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

            // Iterates from the end so that removing a child does not shift the ones still to be
            // checked; index 0 is never visited and so always remains.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }
    }
}
