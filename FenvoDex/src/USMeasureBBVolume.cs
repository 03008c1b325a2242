/*
 * Measures a volume from three axes over a side-by-side pair of images. The user places six
 * anchors, two each for length, width and height, and the class draws one line per pair plus a
 * label showing the three distances and a volume. The canvas is split at half its width: left-half
 * anchors map through the left image's spirit (area "0") and right-half anchors through the right
 * image's (area "1"). GetAnchorLocation turns canvas pixels into image coordinates and
 * GetScreenPoint turns them back. Each distance is a canvas pixel length times a per-image scale,
 * read from the shared USDSCor singleton after CalculateNewScale points it at the matching image.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using ScanConversion.ScanConversionPackage;
using ScanConversion;
using System.Windows.Shapes;
using USModels;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    /// <summary>
    /// Inherits the shared measure state (Anchors, measureInfo, SelectedAnchor backing field,
    /// CurrentMeasureCanvas, CurrentRawImage) from USMeasure and overrides the anchor, drawing,
    /// hit-test and positioning hooks for six anchors.
    /// </summary>
    public class USMeasureBBVolume : USMeasure
    {
        /// <summary>
        /// Anchor slots are filled strictly in declaration order (length, width, height; first then
        /// second) by both AddAnchor overloads, so a slot being null means every later slot is null
        /// too.
        /// </summary>
        public Anchor Length_FirstAnchor;
        public Anchor Length_SecondAnchor;

        public Anchor Width_FirstAnchor;
        public Anchor Width_SecondAnchor;

        public Anchor Height_FirstAnchor;
        public Anchor Height_SecondAnchor;

        protected string MeasureNameInfoName;

        /// <summary>
        /// Fetched on every access, so all measures share one converter whose current image is
        /// whatever was last reset.
        /// </summary>
        private USDSCor dscor
        {
            get { return USDSCor.GetInstance(); }
        }

        /// <summary>
        /// Rebuilds the inherited Anchors list in place on each call in a fixed order; null slots
        /// are added as nulls, so callers get six entries even while the measure is incomplete.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(Length_FirstAnchor);
            Anchors.Add(Length_SecondAnchor);

            Anchors.Add(Width_FirstAnchor);
            Anchors.Add(Width_SecondAnchor);

            Anchors.Add(Height_FirstAnchor);
            Anchors.Add(Height_SecondAnchor);

            return Anchors;
        }

        /// <summary>
        /// Re-fetches the left spirit and stores it on the current image on every read, then sizes
        /// it to half the canvas width minus 8 by the full height (a 1000-wide canvas gives 492).
        /// Reading it requires CurrentRawImage to be an SUSBBImage.
        /// </summary>
        public SCSpirit LSpirit
        {
            get
            {
                currentBBImage.LSpirit = USDscStudio.sharedInstance().GetSpirit(currentBBImage.LImage);                
                currentBBImage.LSpirit?.setDestSize(CurrentCanvasWidth / 2 - 8, CurrentCanvasHeight);

                return currentBBImage.LSpirit;
            }
        }

        /// <summary>
        /// Same as LSpirit for the right image. Callers test it for null to detect a missing right
        /// image.
        /// </summary>
        public SCSpirit RSpirit
        {
            get
            {
                currentBBImage.RSpirit = USDscStudio.sharedInstance().GetSpirit(currentBBImage.RImage);
                currentBBImage.RSpirit?.setDestSize(CurrentCanvasWidth / 2 - 8, CurrentCanvasHeight);
                return currentBBImage.RSpirit;
            }
        }

        /// <summary>
        /// Null whenever the current raw image is not a dual image.
        /// </summary>
        public SUSBBImage currentBBImage
        {
            get
            {
                if(CurrentRawImage is SUSBBImage)
                {
                    return CurrentRawImage as SUSBBImage;
                }
                return null;
            }
        }

        /// <summary>
        /// Label prefixes supplied by the constructor and used in DrawResult, each followed by a
        /// full-width colon and the value.
        /// </summary>
        private string MeasureVolumeLength = "";
        private string MeasureVolumeWidth = "";
        private string MeasureVolumeThickness = "";
        private string MeasureVolume = "";

        /// <summary>
        /// One Line per axis, created once and reused by Draw, which only updates the endpoints.
        /// The SelectedAnchor setter changes their colour.
        /// </summary>
        public System.Windows.Shapes.Line Length_Line = new System.Windows.Shapes.Line();
        public System.Windows.Shapes.Line Width_Line = new System.Windows.Shapes.Line();
        public System.Windows.Shapes.Line Height_Line = new System.Windows.Shapes.Line();

        public USMeasureBBVolume(string measureVolumeLength, string measureVolumeWidth, string measureVolumeThickness, string measureVolume)
        {
            MeasureVolumeLength = measureVolumeLength;
            MeasureVolumeWidth = measureVolumeWidth;
            MeasureVolumeThickness = measureVolumeThickness;
            MeasureVolume = measureVolume;

            MeasureNameInfoName = "体积";
        }

        /// <summary>
        /// Returns the scale of the image both anchors lie on, or -1 when it cannot pick one. That
        /// happens when an anchor is null, the anchors sit on different halves, or either lies
        /// exactly on the midline. It also happens when the current image is not a dual image or
        /// that side has no image. The converter must be reset to the image before M_dbScalePixel
        /// is read, because the singleton holds only one current image.
        /// </summary>
        public double CalculateNewScale(Canvas canvas, Anchor FirstAnchor, Anchor SecondAnchor)
        {
            double result = -1;
            if (FirstAnchor != null && SecondAnchor != null)
            {
                double firstx = FirstAnchor.positionX, firsty = FirstAnchor.positionY;
                double secondx = SecondAnchor.positionX, secondy = SecondAnchor.positionY;
                double width = canvas.ActualWidth;
                double height = canvas.ActualHeight;
                // Both anchors on the left half use the left image.
                if (firstx < width / 2 && secondx < width / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage susbb = CurrentRawImage as SUSBBImage;
                        if (susbb != null && susbb.LImage != null)
                        {
                            EVRELIORawImage raw = susbb.LImage;
                            if (raw is SUSBMImage || raw is SUSPWExImage || raw is SUSPWImage)
                            {
                                this.dscor.ResetCurrentDSConverter(raw);
                                result = this.dscor.M_dbScalePixel;
                            }
                            else
                            {
                                this.dscor.ResetCurrentDSConverter(raw);
                                result = this.dscor.M_dbScalePixel;
                            }
                        }
                    }

                }
                else if (firstx > width / 2 && secondx > width / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage susbb = CurrentRawImage as SUSBBImage;
                        if (susbb != null && susbb.RImage != null)
                        {
                            EVRELIORawImage raw = susbb.RImage;
                            if (raw is SUSBMImage || raw is SUSPWExImage || raw is SUSPWImage)
                            {
                                this.dscor.ResetCurrentDSConverter(raw);
                                result = this.dscor.M_dbScalePixel;
                            }
                            else
                            {
                                this.dscor.ResetCurrentDSConverter(raw);
                                result = this.dscor.M_dbScalePixel;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Records the canvas for later coordinate mapping, updates or adds each axis line whose
        /// two anchors exist, then draws every existing anchor highlighted if it is the selected
        /// one, and finally refreshes the label.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;
            if (Length_FirstAnchor != null && Length_SecondAnchor != null)
            {
                Length_Line.X1 = Length_FirstAnchor.positionX;
                Length_Line.Y1 = Length_FirstAnchor.positionY;
                Length_Line.X2 = Length_SecondAnchor.positionX;
                Length_Line.Y2 = Length_SecondAnchor.positionY;
                // Z-index -1 places the lines below children at the default 0 and above the label
                // at -2.
                Canvas.SetZIndex(Length_Line, -1);
                Length_Line.StrokeThickness = 2;
                // A WPF element can have only one parent, so adding the same line again would
                // throw. The Contains check makes repeated redraws add it only once.
                if (!canvas.Children.Contains(Length_Line))
                {
                    canvas.Children.Add(Length_Line);
                }
            }
            if (Width_FirstAnchor != null && Width_SecondAnchor != null)
            {
                Width_Line.X1 = Width_FirstAnchor.positionX;
                Width_Line.Y1 = Width_FirstAnchor.positionY;
                Width_Line.X2 = Width_SecondAnchor.positionX;
                Width_Line.Y2 = Width_SecondAnchor.positionY;
                Canvas.SetZIndex(Width_Line, -1);
                Width_Line.StrokeThickness = 2;
                if (!canvas.Children.Contains(Width_Line))
                {
                    canvas.Children.Add(Width_Line);
                }
            }
            if (Height_FirstAnchor != null && Height_SecondAnchor != null)
            {
                Height_Line.X1 = Height_FirstAnchor.positionX;
                Height_Line.Y1 = Height_FirstAnchor.positionY;
                Height_Line.X2 = Height_SecondAnchor.positionX;
                Height_Line.Y2 = Height_SecondAnchor.positionY;
                Canvas.SetZIndex(Height_Line, -1);
                Height_Line.StrokeThickness = 2;
                if (!canvas.Children.Contains(Height_Line))
                {
                    canvas.Children.Add(Height_Line);
                }
            }
            if (Length_FirstAnchor != null)
            {
                Length_FirstAnchor.Draw(canvas, Length_FirstAnchor == SelectedAnchor);
            }
            if (Length_SecondAnchor != null)
            {
                Length_SecondAnchor.Draw(canvas, Length_SecondAnchor == SelectedAnchor);

            }
            if (Width_FirstAnchor != null)
            {
                Width_FirstAnchor.Draw(canvas, Width_FirstAnchor == SelectedAnchor);
            }
            if (Width_SecondAnchor != null)
            {
                Width_SecondAnchor.Draw(canvas, Width_SecondAnchor == SelectedAnchor);

            }
            if (Height_FirstAnchor != null)
            {
                Height_FirstAnchor.Draw(canvas, Height_FirstAnchor == SelectedAnchor);
            }
            if (Height_SecondAnchor != null)
            {
                Height_SecondAnchor.Draw(canvas, Height_SecondAnchor == SelectedAnchor);
            }

            DrawResult(canvas);
        }

        /// <summary>
        /// Builds a four-line label: length, width, thickness, then volume. Any axis whose
        /// calculation is negative (its anchors straddle the halves) shows "--", and so does the
        /// volume. An axis whose pair is incomplete returns 0, so it shows 0.0mm rather than "--".
        /// </summary>
        public virtual void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            double lengthAxis = CalcLengthAxis();
            if (lengthAxis < 0)
            {
                measureInfo.Content = MeasureVolumeLength + "：--";
            }
            else
            {
                measureInfo.Content = MeasureVolumeLength + "：" + lengthAxis.ToString("0.0mm");
            }
            double widAxis = CalcWidthAxis();
            if (widAxis < 0)
            {
                measureInfo.Content += "\r\n" + MeasureVolumeWidth + "：--";
            }
            else
            {
                measureInfo.Content += "\r\n" + MeasureVolumeWidth + "：" + widAxis.ToString("0.0mm");
            }
            double heightAxis = CalcHeightAxis();
            if (heightAxis < 0)
            {
                measureInfo.Content += "\r\n" + MeasureVolumeThickness + "：--";
            }
            else
            {
                measureInfo.Content += "\r\n" + MeasureVolumeThickness + "：" + heightAxis.ToString("0.0mm");
            }
            // Starts at a positive placeholder so that only a negative axis forces the "--"
            // branch. The real volume is computed below.
            double volu = 1;
            if (widAxis < 0 || lengthAxis < 0 || heightAxis < 0) { volu = -1; }

            if (volu < 0)
            {
                measureInfo.Content += "\r\n" + MeasureVolume + "：--";
            }
            else
            {
                // Product of the three axes times a constant factor of 0.52 (a float literal
                // promoted to double), divided by 1000 to go from mm³ to cm³. Example: 40, 30 and
                // 20 mm give 24000 × 0.52 = 12480 mm³, which shows as 12.5cm³.
                volu = (widAxis * lengthAxis * heightAxis * 0.52f) / 1000;

                measureInfo.Content += "\r\n" + MeasureVolume + "：" + volu.ToString("0.0cm³");

            }
            // ActualHeight is the size from the last layout pass, so it reflects the label before
            // this content change, not after.
            Height = measureInfo.ActualHeight;

            Canvas.SetZIndex(measureInfo, -2);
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

            // Any exception while reading the anchor image is swallowed, leaving the label's
            // previous image in place.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {
                
            }
            
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Inverse of GetAnchorLocation. It maps the stored image coordinates through the spirit
        /// for the anchor's area and, for the right area, adds half the canvas width. For a non-"0"
        /// area with no right spirit it returns (0,0).
        /// </summary>
        USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint screenPx = new USPoint();
            double screenX = 0;
            double screenY = 0;

            if (anchor.Location.AreaIndex == "0")
            {

                screenX = 0;

                SCPoint launchPt = LSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);

                screenPx.X = launchPt.x;
                screenPx.Y = launchPt.y;

            }
            else
            {
                if (RSpirit != null)
                {
                    SCPoint launchPt = RSpirit?.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);


                    screenPx.X = launchPt.x;
                    screenPx.Y = launchPt.y;

                    screenX = CurrentMeasureCanvas.ActualWidth / 2;
                }

            }

            screenPx.X += screenX;
            screenPx.Y += screenY;

            return screenPx;
        }

        /// <summary>
        /// Converts a canvas pixel to image coordinates. Points at or left of the midline go
        /// through the left spirit. Points to the right are shifted left by half the canvas width
        /// and go through the right spirit. With no right spirit, the unshifted point goes through
        /// the left spirit and is tagged area "0". Example: on an 800-wide canvas, x = 500 is
        /// mapped as x = 100 on the right image.
        /// </summary>
        AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation result = new AnchorLocation();

            double canvas_w = CurrentMeasureCanvas.ActualWidth / 2;

            if (pxX <= canvas_w)
            {
                SCPoint imagePt = LSpirit.reDscMap(new SCPoint(pxX, pxY));
                result.DscX = imagePt.x;
                result.DscY = imagePt.y;
                result.AreaIndex = "0";

            }
            else
            {

                result.AreaIndex = "1";
                if (RSpirit != null)
                {
                    SCPoint imagePt = RSpirit?.reDscMap(new SCPoint(pxX - canvas_w, pxY));

                    result.DscX = imagePt.x;
                    result.DscY = imagePt.y;

                    result.AreaIndex = "1";
                }
                else
                {
                    SCPoint imagePt = LSpirit?.reDscMap(new SCPoint(pxX, pxY));

                    result.DscX = imagePt.x;
                    result.DscY = imagePt.y;

                    result.AreaIndex = "0";
                }

            }

            return result;
        }

        /// <summary>
        /// Adds an anchor from a canvas click. The area is derived from the click's x position, not
        /// from areaIndex. Once all six exist, the new-measure rectangle is collapsed and removed
        /// from the canvas. If all six already exist, no anchor is added, but the rectangle cleanup
        /// still runs.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex = "0")
        {

            double pxX = point.X;
            double pxy = point.Y;

            AnchorLocation location = GetAnchorLocation(pxX, pxy);


            if (Length_FirstAnchor == null)
            {

                Length_FirstAnchor = new Anchor(anchorType) { Location = location };
                // Every anchor gets the same handler, which resolves its stored location to a
                // canvas point through GetScreenPoint.
                Length_FirstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;

                // Clearing the selection also resets the label and line colours through the
                // setter.
                SelectedAnchor = null;
            }
            else if (Length_SecondAnchor == null)
            {
                Length_SecondAnchor = new Anchor(anchorType) { Location = location };
                Length_SecondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (Width_FirstAnchor == null)
            {

                Width_FirstAnchor = new Anchor(anchorType) { Location = location };
                Width_FirstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;

                SelectedAnchor = null;
            }
            else if (Width_SecondAnchor == null)
            {
                Width_SecondAnchor = new Anchor(anchorType) { Location = location };
                Width_SecondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (Height_FirstAnchor == null)
            {
                Height_FirstAnchor = new Anchor(anchorType) { Location = location };
                Height_FirstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;

                SelectedAnchor = null;
            }
            else if (Height_SecondAnchor == null)
            {
                Height_SecondAnchor = new Anchor(anchorType) { Location = location };
                Height_SecondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            if (IsCreateYet())
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
            }
        }

        (double pxX, double pxY) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            var screenPoint = GetScreenPoint(anchor);
            return (screenPoint.X, screenPoint.Y);
        }

        /// <summary>
        /// Adds an anchor whose coordinates are already image coordinates in the given area, stored
        /// as-is without pixel mapping. It loads the anchor bitmap first if none is set. Slot order
        /// and completion handling match the click overload.
        /// </summary>
        public override void AddAnchor(double pxX, double pxy, string areaIndex)
        {
            Point point = new Point(pxX, pxy);
            if (AnchorBitmap == null)
            {
                SetAnchorBitmap();
            }

            AnchorLocation location = new AnchorLocation()
            {
                DscX = point.X,
                DscY = point.Y,
                AreaIndex = areaIndex
            };

            if (Length_FirstAnchor == null)
            {

                Length_FirstAnchor = new Anchor(anchorType) { Location = location };
                Length_FirstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (Length_SecondAnchor == null)
            {
                Length_SecondAnchor = new Anchor(anchorType) { Location = location };
                Length_SecondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (Width_FirstAnchor == null)
            {

                Width_FirstAnchor = new Anchor(anchorType) { Location = location };
                Width_FirstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (Width_SecondAnchor == null)
            {
                Width_SecondAnchor = new Anchor(anchorType) { Location = location };
                Width_SecondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (Height_FirstAnchor == null)
            {
                Height_FirstAnchor = new Anchor(anchorType) { Location = location };
                Height_FirstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (Height_SecondAnchor == null)
            {
                Height_SecondAnchor = new Anchor(anchorType) { Location = location };
                Height_SecondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            if (IsCreateYet())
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
        /// Setting any non-null anchor turns the label green with its close button and the lines
        /// lime. Null restores a transparent label and red lines. Assigning null therefore also
        /// resets the label highlight that DrawResult may have set.
        /// </summary>
        public override Anchor SelectedAnchor
        {
            get
            {
                return _selectedAnchor;
            }

            set
            {
                _selectedAnchor = value;
                if (_selectedAnchor != null)
                {
                    measureInfo.Background = Brushes.Green;
                    measureInfo.IsShowClose = true;
                    Length_Line.Stroke = Brushes.Lime;
                    Width_Line.Stroke = Brushes.Lime;
                    Height_Line.Stroke = Brushes.Lime;
                }
                else
                {
                    measureInfo.Background = Brushes.Transparent;
                    measureInfo.IsShowClose = false;
                    Length_Line.Stroke = Brushes.Red;
                    Width_Line.Stroke = Brushes.Red;
                    Height_Line.Stroke = Brushes.Red;
                }
            }
        }

        public override bool IsCreateYet()
        {
            if (Length_FirstAnchor != null && Length_SecondAnchor != null && Width_FirstAnchor != null 
                && Width_SecondAnchor != null && Height_FirstAnchor != null && Height_SecondAnchor != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The label is tested first and wins outright. Then come the anchors in this order: width
        /// second, width first, length second, length first, height second, height first. The first
        /// anchor hit wins, so overlapping anchors resolve in that order. Each check assigns
        /// SelectedAnchor even when it misses, which runs the colour setter. With no hit, selection
        /// and result flags are cleared and null is returned.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth &&
                    point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
            }
            if (Width_SecondAnchor != null)
            {
                SelectedAnchor = Width_SecondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (Width_FirstAnchor != null)
            {
                SelectedAnchor = Width_FirstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (Length_SecondAnchor != null)
            {
                SelectedAnchor = Length_SecondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (Length_FirstAnchor != null)
            {
                SelectedAnchor = Length_FirstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }


            if (Height_SecondAnchor != null)
            {
                SelectedAnchor = Height_SecondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (Height_FirstAnchor != null)
            {
                SelectedAnchor = Height_FirstAnchor.HitTest(point);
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
        /// Refreshes the inherited bitmap, then pushes it to every anchor that already exists.
        /// Anchors added later do not receive it here.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (Length_FirstAnchor != null)
            {
                Length_FirstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (Length_SecondAnchor != null)
            {
                Length_SecondAnchor.AnchorBitmap = AnchorBitmap;
            }


            if (Width_FirstAnchor != null)
            {
                Width_FirstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (Width_SecondAnchor != null)
            {
                Width_SecondAnchor.AnchorBitmap = AnchorBitmap;
            }

            if (Height_FirstAnchor != null)
            {
                Height_FirstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (Height_SecondAnchor != null)
            {
                Height_SecondAnchor.AnchorBitmap = AnchorBitmap;
            }
        }

        /// <summary>
        /// Pixel length of the length pair times the scale of its image. It returns 0 if the pair
        /// is incomplete and a negative value if the scale is -1. Example: anchors at (100,100) and
        /// (130,140) are 50 px apart, giving 10 mm at scale 0.2, or -50 across halves.
        /// </summary>
        protected double CalcLengthAxis()
        {
            double distance = 0;
            if (Length_FirstAnchor != null && Length_SecondAnchor != null)
            {
                double scale = CalculateNewScale(CurrentMeasureCanvas, Length_FirstAnchor, Length_SecondAnchor);
                double xDiff = Length_FirstAnchor.positionX - Length_SecondAnchor.positionX;
                double yDiff = Length_FirstAnchor.positionY - Length_SecondAnchor.positionY;
                distance = Math.Sqrt(xDiff * xDiff + yDiff * yDiff) * scale;
            }

            return distance;
        }
        /// <summary>
        /// Same calculation as CalcLengthAxis for the width pair.
        /// </summary>
        protected double CalcWidthAxis()
        {
            double distance = 0;
            if (Width_FirstAnchor != null && Width_SecondAnchor != null)
            {
                double scale = CalculateNewScale(CurrentMeasureCanvas, Width_FirstAnchor, Width_SecondAnchor);
                double xDiff = Width_FirstAnchor.positionX - Width_SecondAnchor.positionX;
                double yDiff = Width_FirstAnchor.positionY - Width_SecondAnchor.positionY;
                distance = Math.Sqrt(xDiff * xDiff + yDiff * yDiff) * scale;
            }

            return distance;
        }
        /// <summary>
        /// Same calculation as CalcLengthAxis for the height pair, shown as thickness in the label.
        /// </summary>
        protected double CalcHeightAxis()
        {
            double distance = 0;
            if (Height_FirstAnchor != null && Height_SecondAnchor != null)
            {
                double scale = CalculateNewScale(CurrentMeasureCanvas, Height_FirstAnchor, Height_SecondAnchor);
                double xDiff = Height_FirstAnchor.positionX - Height_SecondAnchor.positionX;
                double yDiff = Height_FirstAnchor.positionY - Height_SecondAnchor.positionY;
                distance = Math.Sqrt(xDiff * xDiff + yDiff * yDiff) * scale;
            }

            return distance;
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
            // Iterates backwards so that removing a child does not shift the indices still to be
            // visited.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }

        /// <summary>
        /// Moves only the selected anchor, remapping the point through GetAnchorLocation. Dragging
        /// across the midline therefore switches the anchor to the other image, and nothing happens
        /// when no anchor is selected.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {

            if (SelectedAnchor != null)
            {
                SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
            }
        }
    }
}
