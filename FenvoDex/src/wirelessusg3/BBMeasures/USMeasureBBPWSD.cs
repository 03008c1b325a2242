/*
 * Implements a two-point Doppler velocity measurement on the split B/B display: the first anchor
 * is read as peak systolic (PS), the second as end diastolic (ED), and the label shows PS, ED, S/D
 * and RI. Anchors are added by AddAnchor either from normalized DSC coordinates or from screen
 * pixels via GetAnchorLocation. Each anchor gets FirstAnchor_convert2NoPixelHandler, which maps
 * its location back to pixels through GetScreenPoint, plus X and Y clamps. Draw lays out dashed
 * guide lines per anchor and then calls DrawResult, which works out from the anchors' X positions
 * whether the left or right half is measured and sets the guide end points and, for a PWEx image,
 * the velocity and time scales. HitTest selects the label, an anchor or the result, and
 * SetPosition then moves the selected anchor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using global::USMeasures;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using FenvoDex.USMeasures;
using USModels;

namespace FenvoDex.wirelessusg3.BBMeasures
{
    public class USMeasureBBPWSD : USMeasure
    {
        #region Public members

        /// <summary>
        /// Each anchor has a horizontal guide spanning LeftEndPoint to RightEndPoint at its height
        /// and a vertical guide at its X from three fifths of the canvas height to the bottom;
        /// HitTest turns the selected anchor's pair lime.
        /// </summary>
        Line firstdashLineHorizontal = new Line {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.White,
            StrokeThickness = 2
        };

        Line firstdashLineVertical = new Line {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.White,
            StrokeThickness = 2
        };

        Line seconddashLineHorizontal = new Line {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.White,
            StrokeThickness = 2
        };

        Line seconddashLineVertical = new Line {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.White,
            StrokeThickness = 2
        };

        /// <summary>
        /// firstAnchor supplies the PS value and secondAnchor the ED value in DrawResult.
        /// </summary>
        public Anchor firstAnchor;

        public Anchor secondAnchor;

        /// <summary>
        /// Horizontal extent of the guide lines and the range GetAnchorLocation clamps X into; set
        /// by SetValidMeasureReact and by DrawResult according to which half holds the anchors.
        /// </summary>
        double LeftEndPoint;

        double RightEndPoint;

        protected string stringVelocity;

        #endregion

        #region Properties
        /// <summary>
        /// Shared converter whose current image DrawResult resets to the image of the half being
        /// measured.
        /// </summary>
        OldUSKit.USDSC.USDSCor dscor => USDSCor.GetInstance();
        #region IUSMeasure interface

        /// <summary>
        /// Returns the list of anchors.
        /// </summary>
        public override System.Collections.Generic.List<Anchor> GetAnchorList()
        {
            // The base Anchors list is rebuilt on each call, so it holds exactly these two
            // entries, including null for an anchor not yet added.
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            return Anchors;
        }

        #endregion

        #endregion
        #region IUSMeasure

        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);
            // Only a measure still being created gets its valid area computed; once both anchors
            // exist, AddAnchor has already removed the area rectangle.
            if (!IsCreateYet())
            {
                SetValidMeasureReact();
            }
        }

        /// <summary>
        /// Draws the anchors with their dashed guide lines and the result.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            // Stored for GetAnchorLocation, GetScreenPoint and SetValidMeasureReact, which read
            // its size.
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
            if (!canvas.Children.Contains(seconddashLineVertical))
            {
                canvas.Children.Add(seconddashLineVertical);
            }
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
                // The guides use LeftEndPoint and RightEndPoint as they stand before DrawResult
                // below recomputes them, so an end-point change appears on the following Draw.
                firstdashLineHorizontal.X1 = LeftEndPoint;
                firstdashLineHorizontal.Y1 = firstAnchor.positionY;
                firstdashLineHorizontal.X2 = RightEndPoint;
                firstdashLineHorizontal.Y2 = firstAnchor.positionY;
                firstdashLineVertical.X1 = firstAnchor.positionX;
                // The vertical guide starts at three fifths of the canvas height, the top of the
                // valid area set in SetValidMeasureReact.
                firstdashLineVertical.Y1 = canvas.ActualHeight * 3d / 5;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 = canvas.ActualHeight;
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
                seconddashLineHorizontal.X1 = LeftEndPoint;
                seconddashLineHorizontal.Y1 = secondAnchor.positionY;
                seconddashLineHorizontal.X2 = RightEndPoint;
                seconddashLineHorizontal.Y2 = secondAnchor.positionY;
                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight * 3d / 5;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;
            }
            DrawResult(canvas);
        }

        private void SetScales(SUSPWExImage PWImage)
        {
            // Computes the Doppler velocity limit and pixel scales. Example: PRF 4000 Hz, f0 2 MHz
            // and angle 0 give velocity = 154000 × 4000 / (4 × 2,000,000 × 1) = 77 cm/s.
            double PRF = PWImage.rawPW.PRF;//hz
            double wDopplerFreq = PWImage.rawPW.f0 * 1000000.0;//hz
            // Speed of sound 1540 m/s expressed in cm/s, so velocities come out in cm/s.
            double c = 1540 * 100;
            double cos = Math.Cos(PWImage.rawPW.angle / 180d * Math.PI);
            double velocity = c * PRF / (4 * wDopplerFreq * cos);
            // The spectrum occupies 40% of the canvas height and the velocity limit maps to half
            // of that; with a canvas 500 pixels high, height is 200 and scale is 77 / 100 = 0.77
            // cm/s per pixel.
            double height = CurrentCanvasHeight * 0.4;
            double scale = velocity / (height / 2);
            SetScale(scale);

            double width = CurrentCanvasWidth / 2 - 90;
            // Length / 128 is integer division giving the number of sweep columns. Dividing that
            // by wavePRF gives the sweep duration, and the available width divided by the duration
            // gives the time scale.
            var wavelength = PWImage.rawPW.pwWaveData.Length / 128;
            double sweepSpeed = PWImage.rawPW.wavePRF;
            double Time2 = wavelength * 1 / sweepSpeed;
            double time = width / Time2;
            setTimeScale(time);
            setBaseLineIndex(PWImage.BaseLineIndex);
        }
        public void DrawResult(Canvas canvas)
        {
            // isBeamformer records which half both anchors lie in: true for left, false for right,
            // null when an anchor is missing or the anchors straddle the centre. unsupportedType
            // starts true and turns false only when the measured half's image is none of the four
            // B/M and PW types; a null isBeamformer or a false unsupportedType makes the label
            // show "--".
            bool? isBeamformer = null;

            bool unsupportedType = true;
            if (firstAnchor != null && secondAnchor != null)
            {
                double p1pixelX = firstAnchor.positionX;
                double p1pixelY = firstAnchor.positionY;
                double p2pixelX = secondAnchor.positionX;
                double p2pixelY = secondAnchor.positionY;
                double width = canvas.ActualWidth;
                double height = canvas.ActualHeight;
                double CenterLineOfTheCanvas = width / 2;

                #region 确定是DSC 是左边还是右边
                // The centre line moves one pixel toward the non-PW side so an anchor clamped onto
                // the PW half's inner edge still counts as inside that half: with width 1000 and
                // the left image PW, an anchor at X 500 passes the test X < 501.
                if (CurrentRawImage != null)
                {
                    if (CurrentRawImage is SUSBBImage bbImage)
                    {
                        if (bbImage.LeftIsPW())
                        {
                            CenterLineOfTheCanvas += 1;
                        }
                        else if (bbImage.RightIsPW())
                        {
                            CenterLineOfTheCanvas -= 1;
                        }
                    }
                }
                #endregion 确定是DSC 是左边还是右边

                // Both anchors must lie on the same side; anchors on different halves cannot form
                // one measurement.
                if (p1pixelX < CenterLineOfTheCanvas && p2pixelX < CenterLineOfTheCanvas)
                {
                    #region 高度由左图决定
                    isBeamformer = true;
                    LeftEndPoint = 0;
                    RightEndPoint = width / 2;
                    if (CurrentRawImage != null)
                    {
                        if (CurrentRawImage is SUSBBImage bbImage && bbImage.LImage != null)
                        {
                            EVRELIORawImage fullImage = bbImage.LImage;
                            if (fullImage is SUSBMImage || fullImage is SUSBMEnhanceImage || fullImage is SUSPWExImage || fullImage is SUSPWImage)
                            {
                                dscor.ResetCurrentDSConverter(fullImage);
                                var dbPixels = dscor.M_dbScalePixel;
                            }
                            else
                            {
                                dscor.ResetCurrentDSConverter(fullImage);
                                var dbPixels = dscor.M_dbScalePixel;
                                unsupportedType = false;
                            }
                            // Only a PWEx image updates the velocity and time scales; for other
                            // image types the previous scales stay in place.
                            if (fullImage is SUSPWExImage pwExImage)
                            {
                                SetScales(pwExImage);
                            }
                        }
                    }
                    #endregion 高度由左图决定
                }
                else if (p1pixelX > CenterLineOfTheCanvas && p2pixelX > CenterLineOfTheCanvas)
                {
                    #region 高度由右图决定
                    isBeamformer = false;
                    LeftEndPoint = width / 2;
                    RightEndPoint = width;
                    if (CurrentRawImage != null)
                    {
                        if (CurrentRawImage is SUSBBImage bbImage && bbImage.RImage != null)
                        {
                            EVRELIORawImage fullImage = bbImage.RImage;
                            if (fullImage is SUSBMImage || fullImage is SUSBMEnhanceImage || fullImage is SUSPWExImage || fullImage is SUSPWImage)
                            {
                                dscor.ResetCurrentDSConverter(fullImage);
                                var dbPixels = dscor.M_dbScalePixel;
                            }
                            else
                            {
                                unsupportedType = false;
                                dscor.ResetCurrentDSConverter(fullImage);
                                var dbPixels = dscor.M_dbScalePixel;
                            }
                            if (fullImage is SUSPWExImage pwExImage)
                            {
                                SetScales(pwExImage);
                            }
                        }
                    }
                    #endregion 高度由右图决定
                }
                else
                {
                    // For straddling anchors the guides span the full width and both scales are
                    // set to -1.
                    LeftEndPoint = 0;
                    RightEndPoint = width;
                    SetScale(-1);
                    setTimeScale(-1);
                }
            }
            if (isBeamformer == null || !unsupportedType)
            {
                measureInfo.Content = "--";
                Height = measureInfo.ActualHeight;

                Canvas.SetLeft(measureInfo, resultRect.left);
                Canvas.SetTop(measureInfo, resultRect.top + 0);
            }
            else
            {
                Canvas.SetLeft(measureInfo, resultRect.left);
                Canvas.SetTop(measureInfo, resultRect.top + 0);
                if (firstAnchor != null && secondAnchor != null)
                {
                    // Velocity is the pixel distance above the baseline times scale, with the
                    // baseline at (0.6 + BaseLineIndex / 10) of the canvas height. Example: height
                    // 500 and BaseLineIndex 2 give a baseline at 400; a first anchor at Y 300 with
                    // scale 0.77 gives PS 77.0, a second at Y 360 gives ED 30.8, so S/D is 2.5 and
                    // RI is |77 − 30.8| / 77 = 0.6.
                    double measureInfoY = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - firstAnchor.positionY) * scale;
                    double measureInfoY2 = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - secondAnchor.positionY) * scale;
                    // RI divides by PS and S/D by ED, so an anchor lying on the baseline makes
                    // that ratio non-finite in the label.
                    double ri = Math.Abs((measureInfoY - measureInfoY2) / measureInfoY);
                    measureInfo.Content = "PS:" + measureInfoY.ToString("0.0cm/s") + "\r\n" +
                                          "ED:" + measureInfoY2.ToString("0.0cm/s") + "\r\n" +
                                          "S/D:" + (measureInfoY / measureInfoY2).ToString("0.0") + "\r\n" +
                                          "RI:" + ri.ToString("0.0");
                    Height = measureInfo.ActualHeight;
                }
            }
            // Negative Z-index keeps the label beneath elements left at the default index of 0,
            // such as the anchors.
            Panel.SetZIndex(measureInfo, -2);

            // A hit on the label highlights it green and shows its close control.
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
            // An exception from reading the measure's anchor image is ignored, so the label is
            // still added.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (System.Exception)
            { }
            if (!canvas.Children.Contains(measureInfo))
                canvas.Children.Add(measureInfo);
        }

        /// <summary>
        /// If the point hits the label or an anchor, returns the measure; otherwise, returns null.
        /// </summary>
        /// 
        public override USMark HitTest(Point point)
        {
            // Tests run in the order label, second anchor, first anchor, result, and the first hit
            // wins, so where the anchors overlap the second one is selected.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth &&
                point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            if (secondAnchor != null)
            {
                // SelectedAnchor is assigned even on a miss, which clears any earlier selection
                // before the first anchor is tried.
                SelectedAnchor = secondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    // The selected anchor's guides turn lime, while the other anchor's horizontal
                    // guide is hidden and its vertical guide reset to white.
                    seconddashLineHorizontal.Visibility = Visibility.Visible;
                    seconddashLineHorizontal.Stroke = Brushes.Lime;
                    seconddashLineVertical.Stroke = Brushes.Lime;

                    firstdashLineHorizontal.Visibility = Visibility.Hidden;
                    firstdashLineVertical.Stroke = Brushes.White;
                    return this;
                }
            }
            if (firstAnchor != null)
            {
                SelectedAnchor = firstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    firstdashLineHorizontal.Visibility = Visibility.Visible;
                    firstdashLineHorizontal.Stroke = Brushes.Lime;
                    firstdashLineVertical.Stroke = Brushes.Lime;

                    seconddashLineHorizontal.Visibility = Visibility.Hidden;
                    seconddashLineVertical.Stroke = Brushes.White;
                    return this;
                }
            }
            // A result hit leaves SelectedAnchor null, because every anchor test that ran has
            // already cleared it.
            if (ResultHitTest(point))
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
        /// <summary>
        /// The valid area is the lower two fifths of the canvas, narrowed to the PW half when only
        /// one side is PW and full width otherwise. Example: a 1000 × 500 canvas with only the
        /// right image PW gives the rectangle (500, 300, 500, 200) and RightEndPoint 1000.
        /// </summary>
        void SetValidMeasureReact()
        {
            if (ActiveMeasureRectangle != null)
            {
                #region 看左图还是右图
                var LeftStart = 0.0d;
                var centerOfCanvas = CurrentMeasureCanvas.ActualHeight * 3d / 5d;
                var heightFactor = CurrentMeasureCanvas.ActualHeight * 2d / 5d;
                var widthFactor = CurrentMeasureCanvas.ActualWidth;

                if (CurrentRawImage is SUSBBImage bbImage)
                {
                    if (bbImage.LeftIsPW() && bbImage.RightIsPW())
                    {
                        
                    }
                    else if (bbImage.LeftIsPW() == true)
                    {
                        widthFactor = CurrentMeasureCanvas.ActualWidth / 2;
                    }
                    else if (bbImage.RightIsPW() == true)
                    {
                        LeftStart = CurrentMeasureCanvas.ActualWidth / 2;
                        widthFactor = CurrentMeasureCanvas.ActualWidth / 2;
                    }
                }

                #endregion
                #region 现在都知道图是左图还是右图
                ValidMeasureReact = new USRect(LeftStart, centerOfCanvas, widthFactor, heightFactor);
                // Only the right guide end is set here; LeftEndPoint keeps its current value until
                // DrawResult sets it.
                RightEndPoint = LeftStart + widthFactor;
                #endregion
                // The visible active rectangle is sized and placed to match the valid area.
                ActiveMeasureRectangle.Height = heightFactor;
                ActiveMeasureRectangle.Width = widthFactor;
                Canvas.SetTop(ActiveMeasureRectangle, ValidMeasureReact.top);
                Canvas.SetLeft(ActiveMeasureRectangle, ValidMeasureReact.left);
            }
        }

        public override USRect ValidMeasureReact
        {
            get
            {
                // Computed on first read; it stays null when SetValidMeasureReact finds no
                // ActiveMeasureRectangle and nothing else has set it.
                if (_validMeasureReact == null)
                {
                    SetValidMeasureReact();
                }
                return _validMeasureReact;
            }
            set { _validMeasureReact = value; }
        }

        /// <summary>
        /// Limits the x value between the left and the right edge of the valid measure area.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        protected double LimitBM_BottomX(double x)
        {
            // Example: for a valid area starting at 500 with width 500, X 450 becomes 500, X 1200
            // becomes 1000 and X 700 is unchanged.
            double limitedX = x;
            if (x <= ValidMeasureReact.left)
            {
                limitedX = ValidMeasureReact.left;
            }
            double right = ValidMeasureReact.left + ValidMeasureReact.width;
            if (x > right)
            {
                limitedX = right;
            }
            return limitedX;
        }

        /// <summary>
        /// Adds an anchor to the measure.
        /// </summary>
        public override void AddAnchor(System.Windows.Point DSCpoint, string areaIndex = "0")
        {
            // The first call creates firstAnchor, the second creates secondAnchor, and later calls
            // add nothing. Both anchors get the same conversion handler and both clamps, so their
            // pixel positions come from Location and stay within the valid area. SelectedAnchor is
            // cleared so a new anchor does not start out selected.
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType)
                {
                    Location =
                                     new AnchorLocation()
                                     {
                                         DscX = DSCpoint.X,
                                         DscY = DSCpoint.Y,
                                         AreaIndex = areaIndex
                                     }
                };
                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                firstAnchor.LimitPositioX += LimitBM_BottomX;
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType) { 
                    Location =
                    new AnchorLocation()
                    {
                        DscX = DSCpoint.X,
                        DscY = DSCpoint.Y,
                        AreaIndex = areaIndex
                    }
                };
                
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                secondAnchor.LimitPositioX += LimitBM_BottomX;
                secondAnchor.LimitPositioY += LimitBM_Bottom;

                SelectedAnchor = null;
            }
            // Once both anchors exist, the active-area rectangle is collapsed and removed from the
            // canvas; this also repeats on any later call.
            if (firstAnchor != null && secondAnchor != null)
            {
                #region Erase the AV Measure Area
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
                #endregion
            }
        }
        /// <summary>
        /// Inverse of GetScreenPoint. X is first clamped to the guide-line range, then made
        /// relative to the half it falls in and divided by the half width less the velocity ruler
        /// width; Y is divided by the full canvas height. Example: width 1000, height 500, ruler
        /// width r and point (700, 400) give DscX 200 / (500 − r), DscY 0.8 and area "1".
        /// </summary>
        AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation anchorLocation = new AnchorLocation();
            double leftMeasureAreaWidth = CurrentMeasureCanvas.ActualWidth / 2;
            double rightMeasureAreaWidth = CurrentMeasureCanvas.ActualWidth / 2 - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            if (pxX <= LeftEndPoint)
            {
                pxX = LeftEndPoint;
            }
            if (pxX >= RightEndPoint)
            {
                pxX = RightEndPoint;
            }
            if (pxX < leftMeasureAreaWidth)
            {
                // The left half divides by the same ruler-reduced width as the right half, so both
                // areas share one horizontal scale.
                anchorLocation.DscX = pxX / rightMeasureAreaWidth;
                anchorLocation.DscY = pxY / CurrentMeasureCanvas.ActualHeight;
                anchorLocation.AreaIndex = "0";
            }
            else
            {
                anchorLocation.DscX = (pxX - leftMeasureAreaWidth) / rightMeasureAreaWidth;
                anchorLocation.DscY = pxY / CurrentMeasureCanvas.ActualHeight;
                anchorLocation.AreaIndex = "1";
            }
            return anchorLocation;
        }
        /// <summary>
        /// X becomes DscX times the half width less the ruler width, plus half the canvas width for
        /// area "1"; Y becomes DscY times the canvas height. This undoes GetAnchorLocation when
        /// CurrentCanvasWidth and CurrentCanvasHeight equal the measure canvas's actual size.
        /// </summary>
        USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint screenPoint = default(USPoint);
            double leftCanvasX;
            double upCanvasY;
            double realWidth = CurrentCanvasWidth / 2 - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;

            // Any area index other than "0" is treated as the right half.
            if (anchor.Location.AreaIndex == "0")
            {
                leftCanvasX = 0;
                screenPoint.X = realWidth * anchor.Location.DscX;
                screenPoint.Y = CurrentCanvasHeight * anchor.Location.DscY;
            }
            else
            {
                leftCanvasX = CurrentMeasureCanvas.ActualWidth / 2;
                screenPoint.X = realWidth * anchor.Location.DscX;
                screenPoint.Y = CurrentCanvasHeight * anchor.Location.DscY;
            }

            screenPoint.X = screenPoint.X + leftCanvasX;
            upCanvasY = 0;
            screenPoint.Y = screenPoint.Y + upCanvasY;
            return screenPoint;
        }
        (double, double) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            // Adapter that lets each anchor's Convert2ScreenPointHandler reach GetScreenPoint.
            USPoint noPixelPoint = GetScreenPoint(anchor);
            return (noPixelPoint.X, noPixelPoint.Y);
        }
        /// <summary>
        /// Adds an anchor to the measure by the specific screen coordinate.
        /// </summary>
        public override void AddAnchor(double pxX, double pxy, string areaIndex = "0")
        {
            // The pixel point is converted to a location first, clamped to the current
            // LeftEndPoint to RightEndPoint range, and its area index is decided from the X
            // position.
            AnchorLocation anchorLocation = GetAnchorLocation(pxX, pxy);
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType)
                {
                    Location = anchorLocation
                };
                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                firstAnchor.LimitPositioX += LimitBM_BottomX;
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType)
                {
                    Location = anchorLocation
                };
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                secondAnchor.LimitPositioX += LimitBM_BottomX;
                secondAnchor.LimitPositioY += LimitBM_Bottom;

                SelectedAnchor = null;
            }
            // Same creation order and active-area removal as the other AddAnchor overload.
            if (IsCreateYet())
            {
                #region Erase the AV Measure Area
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
                #endregion
            }
        }

        /// <summary>
        /// Sets new pixel bitmap to each anchor.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            // Gives each existing anchor the measure's AnchorBitmap after the base refreshes it;
            // an anchor added later builds its own image from anchorType.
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
        /// Alwayse returns "false".
        /// </summary>
        /// <returns></returns>
        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// If the measure has both anchors, returns true; otherwise, returns false.
        /// </summary>
        /// <returns></returns>
        public override bool IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                return true;
            }
            return false;
        }

        public override void Deselect()
        {
            // Hides both horizontal guides and resets both vertical guides to white; the vertical
            // guides' visibility is left unchanged.
            firstdashLineHorizontal.Visibility = Visibility.Hidden;
            firstdashLineVertical.Stroke = Brushes.White;
            seconddashLineHorizontal.Visibility = Visibility.Hidden;
            seconddashLineVertical.Stroke = Brushes.White;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Clears the children from the canvas.
        /// </summary>
        /// <param name="canvas"></param>
        public override void Clear(Canvas canvas)
        {
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                // Walking backwards keeps the remaining indexes valid while removing, and every
                // non-Grid child goes, not only this measure's elements.
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }
        public override void SetPosition(double pxX, double pxY)
        {

            // Only a selected anchor moves. Its new pixel position is derived from the stored
            // Location on its next position read and clamped by the same limits.
            if (SelectedAnchor == null)
            {
                return;
            }

            AnchorLocation anchorLocation = GetAnchorLocation(pxX, pxY);
            SelectedAnchor.Location = anchorLocation;
        }
        #endregion

    }

}
