/*
 * Lets the user place two anchors on an image and shows the straight distance between them in
 * millimetres as a diameter. AddAnchor creates the first anchor and then the second. Each Draw
 * pass adds three guide lines to the canvas once, works out the direction from the first anchor to
 * the second, draws a crossbar through each anchor perpendicular to it and a line joining them,
 * then refreshes the label in DrawResult. Anchor positions are stored in scan-converted
 * coordinates: SetPosition maps pointer positions back through CurrentSpirit, and the anchors'
 * screen-point handler maps them forward. HitTest and AnchorHitTest set SelectedAnchor, which a
 * later SetPosition moves.
 */
using ScanConversion.ScanConversionPackage;
using FenvoDex.USMeasures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using USModels;
using OldUSKit.USDSC;


namespace FenvoDex.wirelessusg3.USBloodMeasures
{
    public class USMeasurePWVesselDia : USMeasure
    {
        /// <summary>
        /// Stroke width shared by all instances; the joining line uses twice this value.
        /// </summary>
        private static double LineStrokeThickness = 2;
        /// <summary>
        /// One green brush shared by the lines, the connecting line and the label text.
        /// </summary>
        private static Brush brush = Brushes.LimeGreen;

        /// <summary>
        /// Created by the first AddAnchor call; Draw and DrawResult treat null as not yet placed.
        /// </summary>
        public Anchor firstAnchor;
        /// <summary>
        /// Created by the second AddAnchor call; once set, IsCreateYet reports completion and
        /// DrawResult computes the diameter.
        /// </summary>
        public Anchor secondAnchor;
        /// <summary>
        /// Direction in radians from firstAnchor to secondAnchor from Math.Atan2 in screen
        /// coordinates (y grows downward), in the range -π..π; π/2 until both anchors exist.
        /// </summary>
        private double angle = 0; // angle
        private double vesselAngle;
        protected string stringVelocity;
        /// <summary>
        /// Each read fetches the spirit for CurrentRawImage and sets its target to the full canvas
        /// width and 60% of its height, so mappings follow the current canvas size; a 1000×800
        /// canvas gives 1000×480.
        /// </summary>
        public SCSpirit CurrentSpirit
        {
            get
            {
                var spirit = OldUSKit.USDSC.USDscStudio.sharedInstance().GetSpirit(CurrentRawImage);
                spirit.setDestSize(CurrentCanvasWidth, CurrentCanvasHeight * 0.6);
                return spirit;
            }
        }
        /// <summary>
        /// Rebuilds the inherited Anchors list on every call so it holds exactly the two anchor
        /// fields in order, first then second, whatever their current values.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            return Anchors;
        }

        /// <summary>
        /// Receives the anchor direction in degrees at the end of each Draw.
        /// </summary>
        public delegate void UpdateAngleDelegate(double angle);
        public UpdateAngleDelegate UpdateAngleEventHandler = null;
        public void SetVesselAngle(double radian)
        {
            vesselAngle = radian;
        }
        /// <summary>
        /// Half the length of each crossbar, so a full crossbar spans 200 px centred on its anchor.
        /// </summary>
        private double HalfHorizontalLineLength = 100;
        private Line firstdashLineHorizontal = new Line { StrokeDashArray = new DoubleCollection { 1, 1 }, Stroke = brush, StrokeThickness = LineStrokeThickness };
        /// <summary>
        /// Joining line; a dash array of {1,0} has no gaps, so it renders solid, at 75% opacity and
        /// double thickness.
        /// </summary>
        private Line firstdashLineVertical = new Line { StrokeDashArray = new DoubleCollection { 1, 0 }, Stroke = brush, Opacity = 0.75, StrokeThickness = LineStrokeThickness * 2 };

        private Line seconddashLineHorizontal = new Line { StrokeDashArray = new DoubleCollection { 1, 1 }, Stroke = brush, StrokeThickness = LineStrokeThickness };

        private List<Point> LastPositions = new List<Point> { new Point(0, 0), new Point(0, 0) };
        public USMeasurePWVesselDia()
        {
            measureInfo.Foreground = brush;
        }

        /// <summary>
        /// Anchors come only from explicit AddAnchor calls; the measurement never finishes by
        /// itself.
        /// </summary>
        public override bool ShouldAutoComplete { get { return false; } }
        /// <summary>
        /// 激活区域设置
        /// </summary>
        /// <param name="canvas"></param>
        public override void InitActiveArea(Canvas canvas)
        {
            // Only records the canvas; no input area is limited here.
            CurrentMeasureCanvas = canvas;
        }
        /// <summary>
        /// Can run on every repaint, because each guide line is added to the canvas once and
        /// afterwards only moved.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;

            if (!canvas.Children.Contains(firstdashLineHorizontal))
            {
                canvas.Children.Add(firstdashLineHorizontal);
            }
            if (!canvas.Children.Contains(firstdashLineVertical))
            {
                canvas.Children.Add(firstdashLineVertical);
            }
            if (!canvas.Children.Contains(seconddashLineHorizontal))
            {
                canvas.Children.Add(seconddashLineHorizontal);
            }
            USPoint firstAnchorScreenPoint, secondAnchorScreenPoint;
            double pxScale;

            USDSCor dscTool = OldUSKit.USDSC.USDSCor.GetInstance();
            pxScale = dscTool.M_dbScalePixel;

            // Example: anchors at (100,100) and (100,150) give Atan2(50, 0) = π/2.
            if (firstAnchor != null && secondAnchor != null)
            {
                firstAnchorScreenPoint = new USPoint(firstAnchor.positionX, firstAnchor.positionY);
                secondAnchorScreenPoint = new USPoint(secondAnchor.positionX, secondAnchor.positionY);
                angle = Math.Atan2(secondAnchorScreenPoint.Y - firstAnchorScreenPoint.Y, secondAnchorScreenPoint.X - firstAnchorScreenPoint.X);
            }
            else
            {
                // With fewer than two anchors the crossbars stay horizontal.
                angle = Math.PI / 2;
            }

            if (firstAnchor != null)
            {
                firstAnchorScreenPoint = new USPoint(firstAnchor.positionX, firstAnchor.positionY);
                double x = firstAnchorScreenPoint.X;
                double y = firstAnchorScreenPoint.Y;
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
                // The endpoints work out to (x − 100·sin angle, y + 100·cos angle) and (x +
                // 100·sin angle, y − 100·cos angle), a bar perpendicular to the anchor direction;
                // at angle π/2 they are (x−100, y) and (x+100, y).
                double dx = HalfHorizontalLineLength * Math.Cos(angle - Math.PI / 2);
                firstdashLineHorizontal.X1 = x - dx;
                double dy = HalfHorizontalLineLength * Math.Sin(angle - Math.PI / 2);
                firstdashLineHorizontal.Y1 = y - dy;
                dx = HalfHorizontalLineLength * Math.Cos(angle + Math.PI / 2);
                firstdashLineHorizontal.X2 = x - dx;
                dy = HalfHorizontalLineLength * Math.Sin(angle + Math.PI / 2);
                firstdashLineHorizontal.Y2 = y - dy;
                firstdashLineVertical.X1 = firstAnchorScreenPoint.X;
                firstdashLineVertical.Y1 = firstAnchorScreenPoint.Y;
                // Until the second anchor exists, the joining line collapses to a point on the
                // first anchor, so no old segment stays visible.
                if (secondAnchor == null)
                {
                    firstdashLineVertical.X2 = firstAnchorScreenPoint.X;
                    firstdashLineVertical.Y2 = firstAnchorScreenPoint.Y;
                }
            }

            if (secondAnchor != null)
            {
                secondAnchorScreenPoint = new USPoint(secondAnchor.positionX, secondAnchor.positionY);
                double x2 = secondAnchorScreenPoint.X;
                double y2 = secondAnchorScreenPoint.Y;
                // Same perpendicular construction as the first crossbar, so the two bars stay
                // parallel.
                double dx2 = HalfHorizontalLineLength * Math.Cos(angle - Math.PI / 2);
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
                seconddashLineHorizontal.X1 = x2 - dx2;
                double dy2 = HalfHorizontalLineLength * Math.Sin(angle - Math.PI / 2);
                seconddashLineHorizontal.Y1 = y2 - dy2;
                dx2 = HalfHorizontalLineLength * Math.Cos(angle + Math.PI / 2);
                seconddashLineHorizontal.X2 = x2 - dx2;
                dy2 = HalfHorizontalLineLength * Math.Sin(angle + Math.PI / 2);
                seconddashLineHorizontal.Y2 = y2 - dy2;
                // Only the end of the joining line is set here; its start comes from the
                // first-anchor block.
                firstdashLineVertical.X2 = secondAnchorScreenPoint.X;
                firstdashLineVertical.Y2 = secondAnchorScreenPoint.Y;
            }

            //绘制结果
            DrawResult(canvas);

            // Radians to degrees: a second anchor straight below the first gives π/2, reported as
            // 90.
            var screenAngle = angle / Math.PI * 180;
            if (UpdateAngleEventHandler != null)
            {
                UpdateAngleEventHandler(screenAngle);
            }
        }

        /// <summary>
        /// Moves only the anchor chosen by an earlier hit test; with nothing selected the call does
        /// nothing.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (SelectedAnchor != null)
            {
                SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
            }

        }
        /// <summary>
        /// Maps a canvas position into scan-converted coordinates with CurrentSpirit.reDscMap and
        /// tags it area "0", the only area GetScreenPoint maps back.
        /// </summary>
        protected AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation location = new AnchorLocation();
            SCPoint tPoint = CurrentSpirit.reDscMap(new SCPoint(pxX, pxY));
            location.DscX = tPoint.x;
            location.DscY = tPoint.y;
            location.AreaIndex = "0";
            return location;
        }
        /// <summary>
        /// Places the label at resultRect's top-left, computes the diameter only when both anchors
        /// exist, and styles the label from IsHitlabel.
        /// </summary>
        public void DrawResult(Canvas canvas)
        {
            //计算结果
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            if (firstAnchor != null && secondAnchor != null)
            {
                USDSCor dscTool = OldUSKit.USDSC.USDSCor.GetInstance();
                // Points the converter at the current raw image before M_dbScalePixel is read, so
                // the scale belongs to this image.
                dscTool.ResetCurrentDSConverter(CurrentRawImage);
                USPoint firstAnchorDSCPoint = new USPoint(firstAnchor.positionX, firstAnchor.positionY);
                USPoint secondAnchorDSCPoint = new USPoint(secondAnchor.positionX, secondAnchor.positionY);

                double dy = secondAnchor.positionY - firstAnchor.positionY;
                double dx = secondAnchor.positionX - firstAnchor.positionX;
                // Pixel length times millimetres per pixel: dx 30 and dy 40 give 50 px, and at 0.1
                // mm/px that is 5 mm.
                double distpix = Math.Sqrt(dx * dx + dy * dy);
                double distance = distpix * dscTool.M_dbScalePixel; // mm

                USMeasureTAMAX.SetDiam(distance);
                measureInfo.Content = "Diam:" + FormatDouble(distance) + "mm";
                // Height follows the label's height from its last layout pass.
                this.Height = measureInfo.ActualHeight;
            }

            // Z-index −2 keeps the label below canvas children at the default z-index 0.
            Panel.SetZIndex(measureInfo, -2);
            // A label hit turns the label green and shows its close control; otherwise both are
            // removed.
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
            if (AnchorBitmap != null)
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }

            // The label is added to the canvas only once.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }
        /// <summary>
        /// Tests only the anchors, not the label or the result area. A hidden first-anchor image
        /// means nothing can be hit. The second anchor is tried first, so it wins where the two
        /// overlap.
        /// </summary>
        public bool AnchorHitTest(Point point)
        {
            if (firstAnchor != null && firstAnchor.AnchorBitmap != null && firstAnchor.AnchorBitmap.Visibility == Visibility.Hidden)
            {
                return false;
            }
            if (secondAnchor != null)
            {
                SelectedAnchor = secondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    seconddashLineHorizontal.Visibility = Visibility.Visible;
                    seconddashLineHorizontal.Stroke = brush;
                    firstdashLineHorizontal.Visibility = Visibility.Visible;
                    // A blue joining line marks a hit on the second anchor; a hit on the first
                    // anchor turns it green again.
                    firstdashLineVertical.Stroke = Brushes.Blue;
                    firstdashLineVertical.Visibility = Visibility.Visible;
                    return true;
                }
            }
            if (firstAnchor != null)
            {
                SelectedAnchor = firstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    firstdashLineHorizontal.Visibility = Visibility.Visible;
                    firstdashLineHorizontal.Stroke = brush;
                    firstdashLineVertical.Stroke = brush;
                    seconddashLineHorizontal.Visibility = Visibility.Visible;
                    firstdashLineVertical.Visibility = Visibility.Visible;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Tries the label rectangle, then the second anchor, then the first, then the result area.
        /// Returns this on the first hit and null when nothing is hit.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            // Strict comparisons: a point exactly on the label's edge does not count as a hit.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth)
                && point.Y > Canvas.GetTop(measureInfo) && point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                // The label is checked before the anchors, so a label lying over an anchor takes
                // the click.
                this.IsHitlabel = true;
                return this;
            }

            this.IsHitlabel = false;
            // A hidden first-anchor image means no anchor or result hit is possible.
            if (firstAnchor != null && firstAnchor.AnchorBitmap.Visibility == Visibility.Hidden)
            {
                return null;
            }
            if (secondAnchor != null)
            {
                SelectedAnchor = secondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    seconddashLineHorizontal.Visibility = Visibility.Visible;
                    seconddashLineHorizontal.Stroke = brush;
                    firstdashLineHorizontal.Visibility = Visibility.Visible;
                    firstdashLineVertical.Stroke = brush;
                    firstdashLineVertical.Visibility = Visibility.Visible;
                    return this;
                }
            }
            if (firstAnchor != null)
            {
                SelectedAnchor = firstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    firstdashLineHorizontal.Visibility = Visibility.Visible;
                    firstdashLineHorizontal.Stroke = brush;
                    firstdashLineVertical.Stroke = brush;
                    seconddashLineHorizontal.Visibility = Visibility.Visible;
                    firstdashLineVertical.Visibility = Visibility.Visible;
                    return this;
                }
            }
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            // With no hit, the selection is cleared, so a following SetPosition moves nothing.
            resultSelected = false;
            SelectedAnchor = null;
            resultSelected = false;

            return null;
        }

        /// <summary>
        /// Maps an anchor's stored location to canvas coordinates with CurrentSpirit.dscMap, only
        /// for area "0"; any other area leaves p as constructed. Both offsets stay zero.
        /// </summary>
        private USPoint GetScreenPoint(Anchor anchor)
        {
            double xOff = 0, yOff = 0;
            USPoint p = new USPoint();
            if (anchor.Location.AreaIndex == "0")
            {
                xOff = 0;
                SCPoint tPoint = CurrentSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);

                p.X = tPoint.x;
                p.Y = tPoint.y;
            }
            p.X += xOff;
            p.Y += yOff;
            return p;
        }
        /// <summary>
        /// Registered as Convert2ScreenPointHandler on both anchors to give them their canvas
        /// position as a tuple.
        /// </summary>
        private (double x, double y) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            var p = GetScreenPoint(anchor);
            return (p.X, p.Y);
        }
        /// <summary>
        /// The first call creates firstAnchor and the second creates secondAnchor; later calls
        /// change nothing.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex = "0")
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(point.X, point.Y, anchorType);
                // The base class's LimitBM_Top handles the anchor's vertical-limit event.
                firstAnchor.LimitPositioY += LimitBM_Top;

                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                {
                    // Normal and selected images are built only for the first anchor, each a new
                    // Image that wraps the existing BitmapImage source.
                    Image image = new Image { Width = Anchor.anchorimageWidth, Height = Anchor.anchorimageHeight };
                    if (AnchorBitmap != null && AnchorBitmap.Source != null)
                    {
                        BitmapImage bitmapImage = (BitmapImage)AnchorBitmap.Source;
                        image.Source = bitmapImage;
                        firstAnchor.AnchorBitmap = image;
                    }
                    Image selectedAnchorImage = new Image { Width = Anchor.anchorimageWidth, Height = Anchor.anchorimageHeight };
                    if (SelectedAnchorBitmap != null && SelectedAnchorBitmap.Source != null)
                    {
                        BitmapImage bitmapImage = (BitmapImage)SelectedAnchorBitmap.Source;
                        selectedAnchorImage.Source = bitmapImage;

                        firstAnchor.SelectedAnchorBitmap = selectedAnchorImage;
                    }
                }
                // A newly placed anchor starts unselected.
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(point.X, point.Y, anchorType);
                secondAnchor.LimitPositioY += LimitBM_Top;

                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
        }
        /// <summary>
        /// After the base setup, gives each existing anchor the shared AnchorBitmap.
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
        /// Complete only once both anchors exist.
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
        /// Clears the label highlight, the selected anchor and the result flag, and turns the
        /// joining line green again in case AnchorHitTest made it blue.
        /// </summary>
        public override void Deselect()
        {
            firstdashLineHorizontal.Visibility = Visibility.Visible;
            firstdashLineVertical.Stroke = brush;
            seconddashLineHorizontal.Visibility = Visibility.Visible;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }
        /// <summary>
        /// Removes every child of the canvas, not only this measurement's elements, by removing the
        /// first child and recursing until none are left; recursion depth equals the child count.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            if (canvas.Children.Count > 0)
            {
                canvas.Children.Remove(canvas.Children[0]);
                Clear(canvas);
            }
        }
    }
}
