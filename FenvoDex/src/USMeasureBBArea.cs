/*
 * Implements an ellipse area measurement on a side-by-side ultrasound view, where the canvas is
 * split into a left and a right image half. Three anchors drive it: the first two are the ends of
 * one ellipse axis, and the third sets the other half-axis by its perpendicular distance from that
 * axis. Draw first lays out the ellipse from the anchors, then snaps the third anchor back onto
 * the axis' perpendicular bisector, draws the anchors, and lets DrawResult print area and
 * circumference. Anchors are stored in scan-converted coordinates plus an area index, and are
 * mapped to and from canvas pixels through the left or right spirit. A separate small
 * Simpson's-rule helper estimates a volume from two cross-sections.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using ScanConversion.ScanConversionPackage;
using FenvoDex.USMeasures;
using USModels;

namespace FenvoDex
{
    /// <summary>
    /// Holds the left and right edge points of one cross-section; SimpsonVolume reads only their X
    /// spread as a diameter and the left points' Y as the section's height.
    /// </summary>
    class Plane
    {
        public Point leftPoint;

        public Point rightPoint;

        public Plane(Point leftPoint, Point rightPoint)
        {
            this.leftPoint = leftPoint;
            this.rightPoint = rightPoint;
        }
    }

    /// <summary>
    /// Estimates the volume between two circular cross-sections with Simpson's prismoidal rule,
    /// h·(S1 + 4·Smid + S2)/6.
    /// </summary>
    class SimpsonVolume
    {
        Plane topPlane;
        Plane bottomPlane;

        public SimpsonVolume(Plane topPlane, Plane bottomPlane)
        {
            this.topPlane = topPlane;
            this.bottomPlane = bottomPlane;
        }

        /// <summary>
        /// Example: top width 4, bottom width 2 and a gap of 6 give radii 2, 1 and a mid radius of
        /// 1.5, so areas 4π, π and 2.25π, and a volume of 6·(4π + 9π + π)/6 = 14π ≈ 43.98.
        /// </summary>
        public double calcVolume()
        {
            // The middle section is built by averaging the matching endpoints of the top and
            // bottom planes, so its width is the mean of their widths.
            Point midPoint1 = new Point((topPlane.leftPoint.X + bottomPlane.leftPoint.X) / 2, (topPlane.leftPoint.Y + bottomPlane.leftPoint.Y) / 2);
            Point midPoint2 = new Point((topPlane.rightPoint.X + bottomPlane.rightPoint.X) / 2, (topPlane.rightPoint.Y + bottomPlane.rightPoint.Y) / 2);
            Plane midPlane = new Plane(midPoint1, midPoint2);

            // Only the horizontal distance counts as the diameter, so a tilted plane is measured
            // by its X extent alone.
            double d1 = Math.Abs(topPlane.leftPoint.X - topPlane.rightPoint.X) / 2;
            double s1 = Math.PI * Math.Pow(d1, 2);

            double d2 = Math.Abs(bottomPlane.leftPoint.X - bottomPlane.rightPoint.X) / 2;
            double s2 = Math.PI * Math.Pow(d2, 2);

            double d3 = Math.Abs(midPlane.leftPoint.X - midPlane.rightPoint.X) / 2;
            double s3 = Math.PI * Math.Pow(d3, 2);

            // The height is the vertical gap between the two left points only; the right points' Y
            // values do not enter.
            return Math.Abs(topPlane.leftPoint.Y - bottomPlane.leftPoint.Y) * (s1 + 4 * s3 + s2) / 6;
        }




    }



    //面积，label显示面积和周长；三个定位点确定椭圆
    public class USMeasureBBArea : USMeasure
    {
        /// <summary>
        /// The first and second anchors are the ends of one ellipse axis, and the third anchor's
        /// distance from that axis gives the other half-axis.
        /// </summary>
        public USMeasures.Anchor firstAnchor;
        public USMeasures.Anchor secondAnchor;
        public USMeasures.Anchor thirdAnchor;
        protected float area;
        protected Ellipse ellipse = new Ellipse();
        /// <summary>
        /// Signed perpendicular distance in screen pixels from the third anchor to the
        /// first-to-second axis; it starts at 10 and keeps its last value while the first two
        /// anchors coincide.
        /// </summary>
        private double Distance = 10;
        /// <summary>
        /// A single RotateTransform instance is reused across redraws and reassigned to the ellipse
        /// each time.
        /// </summary>
        private RotateTransform rotateTransform = new RotateTransform();
        /// <summary>
        /// Factor that converts radians from Math.Atan2 into the degrees RotateTransform expects.
        /// </summary>
        private const double r2d = 180.0 / System.Math.PI;
        private string Meas_info_AREA = "";
        private string Meas_info_CIRCUM = "";

        /// <summary>
        /// The two strings are the captions placed before the area and circumference values in the
        /// result label.
        /// </summary>
        public USMeasureBBArea(string meas_info_AREA, string meas_info_CIRCUM)
        {
            Meas_info_AREA = meas_info_AREA;
            Meas_info_CIRCUM = meas_info_CIRCUM;
        }

        //左图和右图的变换
        public SCSpirit LSpirit
        {
            // Each read fetches a fresh spirit for the left image and sizes it to half the canvas
            // width less 8 by the full height. It dereferences currentBBImage, so the current raw
            // image must be an SUSBBImage.
            get
            {
                currentBBImage.LSpirit = USDscStudio.sharedInstance().GetSpirit(currentBBImage.LImage);
                currentBBImage.LSpirit?.setDestSize(CurrentCanvasWidth / 2 - 8, CurrentCanvasHeight);
                return currentBBImage.LSpirit;
            }
        }

        public SCSpirit RSpirit
        {
            get
            {
                // Same as LSpirit, but for the right image; the returned spirit can be null, which
                // callers test for.
                currentBBImage.RSpirit = USDscStudio.sharedInstance().GetSpirit(currentBBImage.RImage);
                currentBBImage.RSpirit?.setDestSize(CurrentCanvasWidth / 2 - 8, CurrentCanvasHeight);
                return currentBBImage.RSpirit;
            }
        }

        /// <summary>
        /// Yields the current raw image when it is an SUSBBImage, and null for any other image
        /// type.
        /// </summary>
        public SUSBBImage currentBBImage
        {
            get
            {
                SUSBBImage temp = CurrentRawImage as SUSBBImage;
                if (temp != null)
                {
                    return temp;
                }
                return null;
            }
        }

        public override List<Anchor> GetAnchorList()
        {
            // Rebuilds the inherited Anchors list in first, second, third order; slots not yet
            // placed are added as null entries.
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            Anchors.Add(thirdAnchor);
            return Anchors;
        }

        /// <summary>
        /// Each control is added only if it is absent, so repeated Draw calls do not insert the
        /// same element twice.
        /// </summary>
        protected void AddControlsToCanvas(Canvas canvas)
        {
            if (canvas == null)
            {
                return;
            }

            if (!canvas.Children.Contains(ellipse))
            {
                canvas.Children.Add(ellipse);
            }

            if (!canvas.Children.Contains(ellipse))
            {
                canvas.Children.Add(ellipse);
            }

            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        ///画
        public override void Draw(Canvas canvas, Object obj = null)
        {
            AddControlsToCanvas(canvas);
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
            {
                // The order matters: MoveRightIcon sets width and rotation, MoveUpIcon sets Height
                // from the third anchor, and MoveLeftIcon then needs that Height to centre the
                // ellipse vertically on the first anchor.
                MoveRightIcon();

                MoveUpIcon();

                MoveLeftIcon();

                // This moves the third anchor onto the perpendicular through the axis midpoint
                // while keeping its distance, so the handle sits on the ellipse's edge.
                GetUpIconLocation();

                canvas.UpdateLayout();

                ellipse.Stroke = Brushes.Red;

                ellipse.StrokeThickness = 2;

                // The ellipse goes to z-index -1, while DrawResult puts the label at -2.
                Panel.SetZIndex(ellipse, -1);
            }

            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
            {
                MoveRightIcon();

                MoveUpIcon();

                MoveLeftIcon();

                GetUpIconLocation();

                canvas.UpdateLayout();

                ellipse.Stroke = Brushes.Red;

                ellipse.StrokeThickness = 2;

                Panel.SetZIndex(ellipse, -1);
            }

            // Each anchor is told whether it is the selected one, so the selected handle can be
            // drawn differently.
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
            }

            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
            }

            if (thirdAnchor != null)
            {
                thirdAnchor.Draw(canvas, thirdAnchor == SelectedAnchor);
            }

            DrawResult(canvas);
        }

        /// <summary>
        /// Returns millimetres per screen pixel for the half of the canvas that holds all three
        /// anchors, or -1 when they straddle the midline, when any anchor lies exactly on it, or
        /// when no suitable image is present.
        /// </summary>
        public double CalculateNewScale(Canvas canvas)
        {
            double newScale = -1;

            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
            {
                double firstx = firstAnchor.positionX;
                double firsty = firstAnchor.positionY;
                double secondx = secondAnchor.positionX;
                double secondy = secondAnchor.positionY;
                double thirdx = thirdAnchor.positionX;
                double thirdy = thirdAnchor.positionY;
                float Width = (float)canvas.ActualWidth;
                float Height = (float)canvas.ActualHeight;

                // The side test uses strict comparisons against half of the canvas' actual width.
                if (firstx < Width / 2 && secondx < Width / 2 && thirdx < Width / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage tempImage = CurrentRawImage as SUSBBImage;
                        if (tempImage != null)
                        {
                            if (tempImage.LImage != null)
                            {
                                EVRELIORawImage newImage = tempImage.LImage;
                                if (newImage is SUSBMImage || newImage is SUSPWExImage || newImage is SUSPWImage)
                                {
                                    // The left half takes its scale from the left spirit's
                                    // mmPerPixel.
                                    newScale = LSpirit.mmPerPixel();
                                }
                                else
                                {
                                    newScale = LSpirit.mmPerPixel();
                                }
                            }
                        }
                        else
                        {
                            newScale = -1;
                        }
                    }
                }
                else if (firstx > Width / 2 && secondx > Width / 2 && thirdx > Width / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage tempImage = CurrentRawImage as SUSBBImage;
                        if (tempImage != null)
                        {
                            if (tempImage.RImage != null)
                            {
                                EVRELIORawImage newImage = tempImage.RImage;
                                if (newImage is SUSBMImage || newImage is SUSPWExImage || newImage is SUSPWImage)
                                {
                                    // The right half resets the shared USDSCor instance to the
                                    // right image and reads its M_dbScalePixel.
                                    USDSCor ds2d = USDSCor.GetInstance();
                                    ds2d.ResetCurrentDSConverter(newImage);
                                    newScale = ds2d.M_dbScalePixel;
                                }
                                else
                                {
                                    USDSCor ds3d = USDSCor.GetInstance();
                                    ds3d.ResetCurrentDSConverter(newImage);
                                    newScale = ds3d.M_dbScalePixel;
                                }
                            }
                            else
                            {
                                newScale = -1;
                            }
                        }
                    }
                }
            }
            return newScale;
        }

        protected virtual void DrawResult(Canvas canvas)
        {
            // The scale is recomputed on every draw, so moving an anchor across the midline
            // switches the label to "--".
            scale = CalculateNewScale(canvas);

            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            double length1 = 0;
            double length2 = 0;

            // The larger of the ellipse's width and height is halved into the semi-major axis
            // length1, and the smaller into the semi-minor axis length2, both in pixels.
            if (ellipse.Width >= ellipse.Height)
            {
                length1 = ellipse.Width / 2;
                length2 = ellipse.Height / 2;
            }
            else
            {
                length2 = ellipse.Width / 2;
                length1 = ellipse.Height / 2;
            }

            if (scale > 0)
            {
                // Example: length1 = 50 px, length2 = 30 px and scale = 0.2 mm/px give
                // π·50·30·0.04/100 ≈ 1.885, shown as 1.9cm²; dividing by 100 turns mm² into cm².
                double area = Math.PI * length1 * length2 * scale * scale / 100;

                // The circumference uses the approximation 2πb + 4(a − b), scaled to mm: the same
                // example gives (188.50 + 80)·0.2 ≈ 53.7mm. A circle (a = b) gives exactly 2πr.
                double circum = (2 * Math.PI * length2 + 4 * (length1 - length2)) * scale;

                measureInfo.Content = Meas_info_AREA + "：" + area.ToString("0.0cm²") + "\r\n" + Meas_info_CIRCUM + "：" + circum.ToString("0.0mm");
            }
            else
            {
                // Without a positive scale, both values are shown as "--" instead of numbers.
                measureInfo.Content = Meas_info_AREA + "：" + "--" + "\r\n" + Meas_info_CIRCUM + "：" + "--";
            }

            Height = measureInfo.ActualHeight;

            Panel.SetZIndex(measureInfo, -2);
            // A hit on the label, recorded by HitTest, shows it with a green background and a
            // close button.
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

            // Any exception while reading the anchor bitmap is ignored, so the text result is
            // still shown.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the first empty anchor slot from a point already in scan-converted coordinates;
        /// once all three anchors exist, further calls change no anchor.
        /// </summary>
        public override void AddAnchor(double dscX, double dscY, string areaIndex = "0")
        {
            Point dscpoint = new Point(dscX, dscY);

            if (firstAnchor == null)
            {
                firstAnchor = new USMeasures.Anchor(anchorType) { Location = new AnchorLocation() { DscX = dscpoint.X, DscY = dscpoint.Y, AreaIndex = areaIndex } };
                // All three anchors share this converter, which maps their stored location back to
                // canvas pixels through GetScreenPoint.
                firstAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(firstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new USMeasures.Anchor(anchorType) { Location = new AnchorLocation() { DscX = dscpoint.X, DscY = dscpoint.Y, AreaIndex = areaIndex } };
                secondAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(firstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new USMeasures.Anchor(anchorType) { Location = new AnchorLocation() { DscX = dscpoint.X, DscY = dscpoint.Y, AreaIndex = areaIndex } };
                thirdAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(firstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }

            // When the third anchor is placed, ActiveMeasureRectangle is collapsed to zero size
            // and taken off the measure canvas.
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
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
        /// Like the other overload, but converts a canvas pixel into a location first, which also
        /// picks the left or right area.
        /// </summary>
        public override void AddAnchor(Point pxPoint, string areaIndex)
        {
            USMeasures.AnchorLocation location = GetAnchorLocation(pxPoint.X, pxPoint.Y);
            if (firstAnchor == null)
            {
                firstAnchor = new USMeasures.Anchor(anchorType) { Location = location };
                firstAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(firstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new USMeasures.Anchor(anchorType) { Location = location };
                secondAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(firstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new USMeasures.Anchor(anchorType) { Location = location };
                thirdAnchor.Convert2ScreenPointHandler += new USMeasures.Convert2NoPixelCoordinateDelegte(firstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }

            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null)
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
        /// Sets the ellipse width to the length from the first to the second anchor and rotates it
        /// by that segment's angle; e.g. anchors (0,0) and (100,0) give width 100 and angle 0.
        /// </summary>
        private void MoveRightIcon()
        {
            double X2 = secondAnchor.positionX;
            double Y2 = secondAnchor.positionY;

            double X1 = firstAnchor.positionX;
            double Y1 = firstAnchor.positionY;

            ellipse.Width = Math.Sqrt((X2 - X1) * (X2 - X1) + (Y2 - Y1) * (Y2 - Y1));


            double angle = Math.Atan2(Y2 - Y1, X2 - X1) * r2d;

            rotateTransform.Angle = angle;
            rotateTransform.CenterX = 0;
            // Pivoting at x = 0 and half the height puts the centre of rotation on the ellipse's
            // left-middle point, which MoveLeftIcon places on the first anchor. ActualHeight comes
            // from the most recent layout pass.
            rotateTransform.CenterY = ellipse.ActualHeight / 2;
            ellipse.RenderTransform = rotateTransform;
        }

        /// <summary>
        /// Places the third anchor at the axis midpoint, offset by Distance along the direction
        /// perpendicular to the axis, and stores that point back as a scan-converted location.
        /// </summary>
        private void GetUpIconLocation()
        {
            double X1 = firstAnchor.positionX;
            double Y1 = firstAnchor.positionY;

            double X2 = secondAnchor.positionX;
            double Y2 = secondAnchor.positionY;

            double Middlex = (X1 + X2) / 2;
            double Middley = (Y1 + Y2) / 2;

            double Distancex = 0;
            double Distancey = 0;

            double theta = 0;

            theta = Math.Atan2(Y2 - Y1, X2 - X1);


            Distancex = -Distance * Math.Cos(theta);
            Distancey = -Distance * Math.Sin(theta);


            // The offset (Distance·sinθ, −Distance·cosθ) is perpendicular to the axis direction
            // (cosθ, sinθ). With anchors (0,0) and (100,0) and Distance 30, the point is (50,
            // −30), the same one that MoveUpIcon measures.
            Point screenPoint = new Point(Middlex - Distancey, Middley + Distancex);

            USMeasures.AnchorLocation upIconLocation = GetAnchorLocation(screenPoint.X, screenPoint.Y);

            thirdAnchor.Location.DscX = (float)upIconLocation.DscX;
            thirdAnchor.Location.DscY = (float)upIconLocation.DscY;
            thirdAnchor.Location.AreaIndex = upIconLocation.AreaIndex;

        }

        /// <summary>
        /// The ellipse's left edge is pinned to the first anchor and is centred vertically on it
        /// before rotation.
        /// </summary>
        private void MoveLeftIcon()
        {
            Canvas.SetLeft(ellipse, firstAnchor.positionX);
            Canvas.SetTop(ellipse, firstAnchor.positionY - ellipse.Height / 2);
        }

        /// <summary>
        /// Computes the signed distance from the third anchor to the line through the first two and
        /// makes the ellipse height twice its absolute value.
        /// </summary>
        private void MoveUpIcon()
        {
            double X1 = firstAnchor.positionX;
            double Y1 = firstAnchor.positionY;

            double X2 = secondAnchor.positionX;
            double Y2 = secondAnchor.positionY;

            double A = Y2 - Y1;
            double B = -(X2 - X1);
            // A·x + B·y + C = 0 is that line; dividing its value at the third anchor by √(A² + B²)
            // gives the distance. Example: (0,0), (100,0) and a third anchor at (50,−30) give
            // 3000/100 = 30, so Height = 60.
            double C = -X1 * (Y2 - Y1) + Y1 * (X2 - X1);

            double TwiceVolume = A * thirdAnchor.positionX + B * thirdAnchor.positionY + C;

            double AA = A * A + B * B;

            double K = Math.Sqrt(AA);

            // When the first two anchors coincide, K is 0 and Distance keeps its previous value
            // instead of dividing by zero.
            if (K != 0)
            {
                Distance = TwiceVolume / K;
            }

            ellipse.Height = Math.Abs(Distance) * 2;
        }

        public void DrawPath()
        {
            PathGeometry pathGeometry = new PathGeometry();
            Path path = new Path();
            path.Stroke = Brushes.Red;
            path.StrokeThickness = 1;
            PathFigureCollection path_figures = new PathFigureCollection();
            PathSegmentCollection path_segments = new PathSegmentCollection();
            path_segments.Add(new LineSegment(new Point(10, 10), true));
            path_segments.Add(new LineSegment(new Point(10, 222), true));
            path_segments.Add(new LineSegment(new Point(222, 222), true));
            path_segments.Add(new LineSegment(new Point(222, 10), true));
            EllipseGeometry geo = new EllipseGeometry();
        }

        /// <summary>
        /// The measurement counts as created only once all three anchors are placed.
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
        /// The hit order is: the result label, then the third, second and first anchors, then the
        /// result area. The first match wins and returns this measurement.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            // The label bounds are exclusive on all four edges.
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

            if (thirdAnchor != null)
            {
                // Each anchor test overwrites SelectedAnchor, so a miss leaves it null before the
                // next anchor is tried.
                SelectedAnchor = thirdAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (secondAnchor != null)
            {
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

            // A hit on the result area selects the measurement without selecting any anchor.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }

            // A complete miss clears the anchor and result selection and returns null.
            SelectedAnchor = null;
            resultSelected = false;
            return null;
        }
        /// <summary>
        /// Clears all three selection flags, so the next Draw shows no highlighted anchor or label.
        /// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
        }

        /// <summary>
        /// Adapts GetScreenPoint to the anchor's converter delegate by returning the screen point
        /// as an (x, y) tuple.
        /// </summary>
        private (double, double) firstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            USPoint point = GetScreenPoint(anchor);
            return (point.X, point.Y);
        }

        /// <summary>
        /// Maps a stored location to canvas pixels: area "0" goes through the left spirit with no
        /// shift, and any other area goes through the right spirit. The Y offset is always 0.
        /// </summary>
        private USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint screenPoint = new USPoint { };
            double x = 0;
            double y = 0;

            if (anchor.Location.AreaIndex == "0")
            {
                x = 0;

                SCPoint dscPoint = LSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);
                screenPoint.X = dscPoint.x;
                screenPoint.Y = dscPoint.y;
            }
            else
            {
                if (RSpirit != null)
                {
                    SCPoint dscPoint = RSpirit?.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);
                    screenPoint.X = dscPoint.x;
                    screenPoint.Y = dscPoint.y;

                    // Right-half points are shifted by half the canvas width, because the right
                    // spirit maps into its own half only. When RSpirit is null, no mapping or
                    // shift is applied.
                    x = CurrentMeasureCanvas.ActualWidth / 2;
                }
            }

            screenPoint.X = screenPoint.X + x;

            screenPoint.Y = screenPoint.Y + y;

            return screenPoint;
        }

        /// <summary>
        /// The inverse of GetScreenPoint: a pixel at or left of the midline maps through the left
        /// spirit as area "0", and a pixel right of it maps through the right spirit as area "1"
        /// after subtracting the midline.
        /// </summary>
        private USMeasures.AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            USMeasures.AnchorLocation location = new AnchorLocation();

            double Middle = CurrentMeasureCanvas.ActualWidth / 2;

            if (pxX <= Middle)
            {
                SCPoint dscPoint = LSpirit.reDscMap(new SCPoint(pxX, pxY));
                location.DscX = dscPoint.x;
                location.DscY = dscPoint.y;

                location.AreaIndex = "0";

            }
            else
            {
                location.AreaIndex = "1";
                if (RSpirit != null)
                {
                    SCPoint dscPoint = RSpirit?.reDscMap(new SCPoint(pxX - Middle, pxY));
                    location.DscX = dscPoint.x;
                    location.DscY = dscPoint.y;

                    location.AreaIndex = "1";

                }
                else
                {
                    // Without a right spirit, the pixel is mapped through the left spirit
                    // unshifted and is labelled area "0".
                    SCPoint dscPoint = LSpirit?.reDscMap(new SCPoint(pxX, pxY));
                    location.DscX = dscPoint.x;
                    location.DscY = dscPoint.y;

                    location.AreaIndex = "0";
                }
            }
            return location;
        }

        /// <summary>
        /// Every child after index 0 is removed except Grids (the viewer's own controls).
        /// </summary>
        public override void Clear(Canvas canvas)     //从canvas中清除测量对象
        {
            // The loop runs backwards so that removing a child does not shift the indices still to
            // be visited; it stops at index 1.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (canvas.Children[i] is Grid)
                {
                    continue;
                }
                else
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }

            }
        }

        /// <summary>
        /// Only the selected anchor moves; its side is chosen again from the new pixel, so dragging
        /// across the midline moves it to the other image.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (SelectedAnchor != null)
            {
                SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
            }
        }

        /// <summary>
        /// This measurement always reports itself as not being a trace.
        /// </summary>
        public override bool IsTrace()
        {
            return false;
        }
    }
}
