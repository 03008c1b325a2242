/*
 * Implements a four-point caliper measurement over a left/right split ultrasound view drawn on a
 * WPF canvas. Anchors are placed one at a time into four slots, and each one keeps its position as
 * a fraction of one canvas half plus an area index ("0" left, "1" right). Draw keeps each pair of
 * anchors (first/second, third/fourth) on one shared horizontal position and draws dashed lines.
 * It then calls DrawResult, which works out which half holds all four anchors and resets the
 * shared scan converter to that half's image to obtain a scale. DrawResult also measures the two
 * pair lengths and writes four labelled values into the result label. LeftEndPoint and
 * RightEndPoint are shared by DrawResult, SetValidMeasureReact and GetAnchorLocation, so the half
 * chosen while drawing limits where later drags can move an anchor.
 */
using TorriLin.OldUSKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using USModels;
using FenvoDex.USMeasures;

namespace FenvoDex.wirelessusg3.BBMeasures
{
    public class USMeasureBBBMLVID : USMeasure
    {
        /// <summary>
        /// Returns the process-wide converter instance on every access, so ResetCurrentDSConverter
        /// in DrawResult changes state that other readers of the same instance also see.
        /// </summary>
        OldUSKit.USDSC.USDSCor dscor
        {
            get
            {
                return OldUSKit.USDSC.USDSCor.GetInstance();
            }
        }
        /// <summary>
        /// Anchors fill in the order first, second, third, fourth; the first two form one line and
        /// the last two form the other.
        /// </summary>
        public Anchor firstAnchor = null;
        public Anchor secondAnchor = null;
        public Anchor thirdAnchor = null;
        public Anchor fourthAnchor = null;
        /// <summary>
        /// The two group lines join the anchors of each pair; the horizontal guide below spans
        /// LeftEndPoint to RightEndPoint at an anchor's height.
        /// </summary>
        private Line firstDashLineGroupLine = new Line { StrokeDashArray = new DoubleCollection { 1.0, 1.0 }, Stroke = Brushes.White, StrokeThickness = 2 };
        private Line secondDashLineGroupLine = new Line { StrokeDashArray = new DoubleCollection { 1.0, 1.0 }, Stroke = Brushes.White, StrokeThickness = 2 };
        private Line firstdashLineHorizontal = new Line { StrokeDashArray = new DoubleCollection { 1.0, 1.0 }, Stroke = Brushes.White, StrokeThickness = 2 };
        /// <summary>
        /// Horizontal bounds in canvas pixels for the guide line and for clamping new anchor
        /// positions; set by DrawResult and SetValidMeasureReact.
        /// </summary>
        private double LeftEndPoint { get; set; }
        private double RightEndPoint { get; set; }
        protected String stringVelocity;

        /// <summary>
        /// Rebuilds the inherited Anchors list on each call in slot order, so unplaced slots appear
        /// as null entries rather than being skipped.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(this.firstAnchor);
            Anchors.Add(this.secondAnchor);
            Anchors.Add(this.thirdAnchor);
            Anchors.Add(this.fourthAnchor);
            return Anchors;
        }

        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);

            // While fewer than four anchors exist, the placement rectangle is rebuilt so it
            // matches the current canvas size and image layout.
            if (!IsCreateYet())
            {
                SetValidMeasureReact();
            }
        }
        public override void Draw(Canvas canvas, object obj = null)
        {
            // Stores the canvas so GetAnchorLocation and SetValidMeasureReact can read its size
            // later.
            CurrentMeasureCanvas = canvas;
            // The Contains checks make Draw safe to call repeatedly: each dashed line is added to
            // the canvas once and afterwards only its coordinates change.
            if (!canvas.Children.Contains(firstdashLineHorizontal))
            {
                canvas.Children.Add(firstdashLineHorizontal);
            }
            if (!canvas.Children.Contains(firstDashLineGroupLine))
            {
                canvas.Children.Add(firstDashLineGroupLine);
            }
            if (!canvas.Children.Contains(secondDashLineGroupLine))
            {
                canvas.Children.Add(secondDashLineGroupLine);
            }

            if (SelectedAnchor != null)
            {
                //如果左右两个定位点对应一直，则选中前一个时让上下一起动

                if (firstAnchor != null && secondAnchor != null)
                {
                    // Copies the dragged anchor's DscX and AreaIndex onto both anchors of its
                    // pair, so the two ends stay in the same half at the same horizontal fraction
                    // while their heights stay independent.
                    if (SelectedAnchor == firstAnchor || SelectedAnchor == secondAnchor)
                    {
                        firstAnchor.Location.DscX = SelectedAnchor.Location.DscX;
                        firstAnchor.Location.AreaIndex = SelectedAnchor.Location.AreaIndex;
                        secondAnchor.Location.DscX = SelectedAnchor.Location.DscX;
                        secondAnchor.Location.AreaIndex = SelectedAnchor.Location.AreaIndex;
                    }
                }

                if (thirdAnchor != null && fourthAnchor != null)
                {
                    if (SelectedAnchor == thirdAnchor || SelectedAnchor == fourthAnchor)
                    {
                        thirdAnchor.Location.DscX = SelectedAnchor.Location.DscX;
                        thirdAnchor.Location.AreaIndex = SelectedAnchor.Location.AreaIndex;
                        fourthAnchor.Location.DscX = SelectedAnchor.Location.DscX;
                        fourthAnchor.Location.AreaIndex = SelectedAnchor.Location.AreaIndex;
                    }
                }
                // Shows the lime guide at the height of the anchor being dragged; Deselect hides
                // it and turns it white again.
                firstdashLineHorizontal.X1 = this.LeftEndPoint;
                firstdashLineHorizontal.Y1 = SelectedAnchor.positionY;
                firstdashLineHorizontal.X2 = this.RightEndPoint;
                firstdashLineHorizontal.Y2 = SelectedAnchor.positionY;
                firstdashLineHorizontal.Stroke = Brushes.Lime;
                firstdashLineHorizontal.Visibility = Visibility.Visible;
            }

            if (firstAnchor != null)
            {
                // The second argument tells the anchor whether to draw itself as selected.
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
                // Runs after the selected-anchor block, so whenever the first anchor exists the
                // guide ends up at the first anchor's height, while the colour and visibility set
                // above stay.
                firstdashLineHorizontal.X1 = this.LeftEndPoint;
                firstdashLineHorizontal.Y1 = firstAnchor.positionY;
                firstdashLineHorizontal.X2 = this.RightEndPoint;
                firstdashLineHorizontal.Y2 = firstAnchor.positionY;
            }

            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
            }

            if (thirdAnchor != null)
            {
                thirdAnchor.Draw(canvas, thirdAnchor == SelectedAnchor);
            }

            if (fourthAnchor != null)
            {
                fourthAnchor.Draw(canvas, fourthAnchor == SelectedAnchor);
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                // Screen positions come from the anchors after their own Draw calls above, so the
                // lines join the just-drawn anchors.
                firstDashLineGroupLine.X1 = firstAnchor.positionX;
                firstDashLineGroupLine.X2 = secondAnchor.positionX;
                firstDashLineGroupLine.Y1 = firstAnchor.positionY;
                firstDashLineGroupLine.Y2 = secondAnchor.positionY;
            }

            if (thirdAnchor != null && fourthAnchor != null)
            {
                secondDashLineGroupLine.X1 = thirdAnchor.positionX;
                secondDashLineGroupLine.X2 = fourthAnchor.positionX;
                secondDashLineGroupLine.Y1 = thirdAnchor.positionY;
                secondDashLineGroupLine.Y2 = fourthAnchor.positionY;
            }
            // Runs last so the result uses the positions and synchronised pairs computed above.
            DrawResult(canvas);
        }

        public void DrawResult(Canvas canvas)
        {
            double current_height;
            // The scale and the guide bounds are only recomputed once all four anchors exist;
            // before that the earlier values stay.
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null && fourthAnchor != null)
            {
                var firstAnchorScrP = new Point(firstAnchor.positionX, firstAnchor.positionY);
                var secondAnchorScrP = new Point(secondAnchor.positionX, secondAnchor.positionY);
                var thirdAnchorScrP = new Point(thirdAnchor.positionX, thirdAnchor.positionY);
                var fourthAnchorScrP = new Point(fourthAnchor.positionX, fourthAnchor.positionY);

                double CanvasActiveWidth = canvas.ActualWidth;
                double CanvasActiveHeight = canvas.ActualHeight;
                // Splits the canvas at its centre, nudged one pixel toward the non-M side; for
                // example, with a width of 800 and a left M image the limit becomes 401.
                double threshold_limit = canvas.ActualWidth / 2;
                if (CurrentRawImage != null)
                {
                    SUSBBImage bbImage = CurrentRawImage as SUSBBImage;
                    if (bbImage != null)
                    {
                        if (bbImage.LeftIsBM())
                        {
                            threshold_limit = threshold_limit + 1;
                        }
                        else if (bbImage.RightIsBM())
                        {
                            threshold_limit = threshold_limit - 1;
                        }
                    }

                }
                // All four anchors strictly left of the limit selects the left image; equality
                // with the limit falls through to the mixed case.
                if (firstAnchorScrP.X < threshold_limit && secondAnchorScrP.X < threshold_limit && thirdAnchorScrP.X < threshold_limit && fourthAnchorScrP.X < threshold_limit)//重置 converter 映射坐标
                {
                    this.LeftEndPoint = 0;
                    // Confines the guide and later clamping to the left half, for example 0 to 400
                    // on an 800-pixel canvas.
                    this.RightEndPoint = canvas.ActualWidth / 2;
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage bbImage = CurrentRawImage as SUSBBImage;
                        if (bbImage != null)
                        {
                            if (bbImage.LImage != null)
                            {
                                EVRELIORawImage tempRawImage = bbImage.LImage;
                                if (tempRawImage is SUSBMImage || tempRawImage is SUSBMEnhanceImage || tempRawImage is SUSPWExImage || tempRawImage is SUSPWImage)
                                {
                                    // Resetting the shared converter to this half's image must
                                    // happen before reading M_dbScalePixel or calling DscMap,
                                    // since both read the converter's current image.
                                    dscor.ResetCurrentDSConverter(tempRawImage);
                                    current_height = dscor.M_dbScalePixel;
                                    SetScale(current_height);


                                    SUSBMImage bmImage = tempRawImage as SUSBMImage;
                                    if (bmImage != null)
                                    {
                                        var dscTop = this.dscor.DscMap(new USPoint(bmImage.LineCount / 2, 0));
                                        var dscBottom = this.dscor.DscMap(new USPoint(bmImage.LineCount / 2, bmImage.SampleCount));
                                        var screenHeight = CurrentCanvasHeight;
                                        // For M images the scale is stretched by the mapped image
                                        // height over two fifths of the canvas height; for
                                        // example, a mapped span of 300 on a 500-pixel canvas
                                        // gives 300 / 200 = 1.5 times M_dbScalePixel.
                                        SetScale((Math.Abs(dscBottom.Y - dscTop.Y) / (screenHeight / 5 * 2)) * dscor.M_dbScalePixel);
                                    }
                                }
                                else
                                {
                                    dscor.ResetCurrentDSConverter(bbImage.LImage);
                                    current_height = dscor.M_dbScalePixel;

                                }
                            }
                        }
                    }
                }
                else if (firstAnchorScrP.X > threshold_limit && secondAnchorScrP.X > threshold_limit && thirdAnchorScrP.X > threshold_limit && fourthAnchorScrP.X > threshold_limit)
                {
                    // Mirrors the left-half case for anchors all right of the limit, using the
                    // right image and bounds from the centre to the full width.
                    this.LeftEndPoint = canvas.ActualWidth / 2;
                    this.RightEndPoint = canvas.ActualWidth;
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage bbImage = CurrentRawImage as SUSBBImage;
                        if (bbImage != null)
                        {
                            if (bbImage.RImage != null)
                            {
                                EVRELIORawImage tempRawImage = bbImage.RImage;
                                if (tempRawImage is SUSBMImage || tempRawImage is SUSBMEnhanceImage || tempRawImage is SUSPWExImage || tempRawImage is SUSPWImage)
                                {
                                    dscor.ResetCurrentDSConverter(tempRawImage);
                                    current_height = dscor.M_dbScalePixel;
                                    SetScale(current_height);


                                    SUSBMImage bmImage = tempRawImage as SUSBMImage;
                                    if (bmImage != null)
                                    {
                                        var dscTop = this.dscor.DscMap(new USPoint(bmImage.LineCount / 2, 0));
                                        var dscBottom = this.dscor.DscMap(new USPoint(bmImage.LineCount / 2, bmImage.SampleCount));
                                        var screenHeight = CurrentCanvasHeight;
                                        SetScale((Math.Abs(dscBottom.Y - dscTop.Y) / (screenHeight / 5 * 2)) * dscor.M_dbScalePixel);
                                    }
                                }
                                else
                                {
                                    dscor.ResetCurrentDSConverter(tempRawImage);
                                    current_height = dscor.M_dbScalePixel;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Anchors spread over both halves have no single image, so the guide spans the
                    // whole width and both scales are set to -1.
                    this.LeftEndPoint = 0;
                    this.RightEndPoint = canvas.ActualWidth;
                    SetScale(-1);
                    setTimeScale(-1);
                }
            }

            // The label is positioned from resultRect on every call, even before all anchors
            // exist.
            System.Windows.Controls.Canvas.SetLeft(measureInfo, resultRect.left);
            System.Windows.Controls.Canvas.SetTop(measureInfo, resultRect.top + 0);
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null && fourthAnchor != null)
            {
                var firstAnchorScrP = new Point(firstAnchor.positionX, firstAnchor.positionY);
                var secondAnchorScrP = new Point(secondAnchor.positionX, secondAnchor.positionY);
                var thirdAnchorScrP = new Point(thirdAnchor.positionX, thirdAnchor.positionY);
                var fourthAnchorScrP = new Point(fourthAnchor.positionX, fourthAnchor.positionY);
                // Each pair's length is its Euclidean pixel distance times scale; for example,
                // anchors at (100,300) and (100,340) with a scale of 0.5 give 40 × 0.5 = 20.
                var dySquared = Math.Pow(firstAnchorScrP.Y - secondAnchorScrP.Y, 2);
                var dxSquared = Math.Pow(firstAnchorScrP.X - secondAnchorScrP.X, 2);
                var result1 = Math.Sqrt(dySquared + dxSquared) * scale;
                dySquared = Math.Pow(thirdAnchorScrP.Y - fourthAnchorScrP.Y, 2);
                dxSquared = Math.Pow(thirdAnchorScrP.X - fourthAnchorScrP.X, 2);
                var result2 = Math.Sqrt(dySquared + dxSquared) * scale;

                var biggerLine = 0.0;
                var lowerLine = 0.0;
                //纵向比较，得到最大值
                if (result1 > result2)
                {
                    biggerLine = result1;
                    lowerLine = result2;

                }
                else
                {
                    biggerLine = result2;
                    lowerLine = result1;
                }

                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("LVIDd");
                stringBuilder.Append(":");
                // "0mm" rounds to a whole number and appends the literal text mm, so 20.4 prints
                // as 20mm.
                stringBuilder.Append(biggerLine.ToString("0mm"));
                stringBuilder.Append("\r\n");
                stringBuilder.Append("LVIDs");
                stringBuilder.Append(":");
                stringBuilder.Append(lowerLine.ToString("0mm"));
                stringBuilder.Append("\r\n");
                // Dividing by 10 turns the millimetre values into the unit the volume formula
                // uses, for example 20 becomes 2.0.
                biggerLine /= 10;
                lowerLine /= 10;
                //即    7*Xd*Xd*Xd/(2.4+LVIDd)
                var biggerV = ((7 * biggerLine) * biggerLine * biggerLine / (2.4 + biggerLine));
                var lowerV = (7 * lowerLine) * lowerLine * lowerLine / (2.4 + lowerLine);

                // The difference of the two volumes; with the numbers above SV ≈ 9.37, which
                // prints as 9ml, and the percentage on the next computed line truncates 9.37 /
                // 12.73 × 100 to 73.
                var SV = biggerV - lowerV;

                //SV       ml
                //EF		%
                var resultEjectionFraction = (int)(SV / biggerV * 100);




                stringBuilder.Append("SV");
                stringBuilder.Append(":");
                stringBuilder.Append(SV.ToString("0ml"));
                stringBuilder.Append("\r\n");
                stringBuilder.Append("EF");
                stringBuilder.Append(":");
                stringBuilder.Append(resultEjectionFraction.ToString());
                stringBuilder.Append("%");
                // The label text holds four lines: the two lengths, SV and the integer percentage.
                measureInfo.Content = stringBuilder.ToString();
                // Takes the label's actual height as last laid out by WPF, so the measure's Height
                // follows the label's rendered size.
                this.Height = measureInfo.ActualHeight;
            }
            if (!IsCreateYet())
            {
                // Until all four anchors exist the label is blanked, so a partly built measurement
                // shows no values.
                measureInfo.Content = "";
            }
            // A negative z-index keeps the label behind canvas children drawn at the default
            // level.
            Panel.SetZIndex(measureInfo, -2);
            // IsHitlabel is set by HitTest; a hit label turns green and shows its close button.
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
                // Any exception while reading the bitmap source is caught and ignored, leaving the
                // label's previous image in place.
                measureInfo.AnchorImage = this.AnchorBitmap.Source;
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
        /// Checks in priority order: the label first, then the anchors from fourth to first (the
        /// reverse of the order Draw draws them), then the result area.
        /// </summary>
        public override USMark HitTest(Point point)//用户是否选中该物体
        {
            double x = point.X;
            double x1 = Canvas.GetLeft(measureInfo);
            double x2 = Canvas.GetLeft(measureInfo);
            double x3 = measureInfo.ActualWidth;

            double y = point.Y;
            double y1 = Canvas.GetTop(measureInfo);
            double y2 = Canvas.GetTop(measureInfo);
            double y3 = Canvas.GetTop(measureInfo);
            double y4 = measureInfo.ActualHeight;
            // Strict comparisons mean a point exactly on the label's edge does not count as a hit.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
            }


            //修改顺序为反向
            if (fourthAnchor != null)
            {
                // Each anchor's result is assigned to SelectedAnchor, so a miss leaves it null
                // before the next anchor is tried.
                SelectedAnchor = fourthAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }


            if (thirdAnchor != null)
            {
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
                    // Only a hit on the first anchor shows the guide here; for the other anchors
                    // it appears on the next Draw through the SelectedAnchor block.
                    firstdashLineHorizontal.Visibility = System.Windows.Visibility.Visible;
                    firstdashLineHorizontal.Stroke = Brushes.Lime;
                    return this;
                }
            }
            // ResultHitTest comes from the base class; a hit there marks the result selected and
            // keeps the measure chosen.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            // On a complete miss every selection flag is cleared and null tells the caller this
            // measure was not hit.
            resultSelected = false;
            SelectedAnchor = null;
            resultSelected = false;
            return null;
        }

        /// <summary>
        /// Does nothing when no active rectangle exists, which leaves _validMeasureReact unchanged.
        /// </summary>
        private void SetValidMeasureReact()
        {

            if (ActiveMeasureRectangle != null)
            {
                var v_left = 0.0;
                // The placement area is the bottom two fifths of the canvas: for a 500-pixel
                // height, top 300 and height 200.
                double v_top = CurrentMeasureCanvas.ActualHeight * 3 / 5;
                double v_height = CurrentMeasureCanvas.ActualHeight * 2 / 5;
                double v_width = CurrentMeasureCanvas.ActualWidth;
                SUSBBImage bbImage = CurrentRawImage as SUSBBImage;
                if (bbImage != null)
                {
                    // With both halves M, or with no split image, the area keeps the full canvas
                    // width; with one M half it covers only that half.
                    if (bbImage.LeftIsBM() && bbImage.RightIsBM())
                    {

                    }
                    else if (bbImage.LeftIsBM())
                    {

                        v_width = CurrentMeasureCanvas.ActualWidth / 2;
                    }
                    else if (bbImage.RightIsBM())
                    {
                        // For example, on an 800-pixel canvas with only the right half M, the
                        // rectangle is left 400, width 400.
                        v_left = CurrentMeasureCanvas.ActualWidth / 2;
                        v_width = CurrentMeasureCanvas.ActualWidth / 2;
                    }
                }
                // Goes through the property setter, so the getter's lazy build is skipped from
                // here on.
                this.ValidMeasureReact = new USRect(v_left, v_top, v_width, v_height);
                // Makes the right clamp bound match the rectangle's right edge, for example 800 in
                // the right-half case.
                this.RightEndPoint = v_left + v_width;

                // Sizes and moves the visible rectangle to the same area the anchors are limited
                // to.
                ActiveMeasureRectangle.Height = v_height;
                ActiveMeasureRectangle.Width = v_width;
                Canvas.SetTop(ActiveMeasureRectangle, ValidMeasureReact.top);
                Canvas.SetLeft(ActiveMeasureRectangle, ValidMeasureReact.left);
            }
        }

        public override USRect ValidMeasureReact
        {
            get
            {
                // Built lazily on first read; if no active rectangle exists then, the getter
                // returns null.
                if (_validMeasureReact == null)
                {
                    SetValidMeasureReact();
                }
                return _validMeasureReact;
            }
            set
            {
                _validMeasureReact = value;
            }
        }


        /// <summary>
        /// 限制下边界行
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        protected double LimitBM_BottomX(double x)
        {
            // Clamps x to the rectangle's horizontal span; with left 400 and width 400, x = 350
            // becomes 400, x = 900 becomes 800, and 600 is unchanged.
            double result = x;
            //左验证
            if (x <= ValidMeasureReact.left)
            {
                result = ValidMeasureReact.left;
            }
            //右验证
            double vRightWidth = ValidMeasureReact.left + ValidMeasureReact.width;
            if (x > vRightWidth)
            {
                result = vRightWidth;
            }

            return result;
        }
     
        /// <summary>
        /// 添加锚点
        /// </summary>
        /// <param name="DSCpoint"></param>
        /// <param name="areaIndex"></param>
        public override void AddAnchor(Point DSCpoint, String areaIndex)
        {
            // Fills the first empty slot with a location given directly in converter coordinates;
            // once all four slots are filled, further calls add nothing.
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType);
                firstAnchor.Location = new AnchorLocation { DscX = DSCpoint.X, DscY = DSCpoint.Y, AreaIndex = areaIndex };
                // Every anchor gets the same handlers: a converter from its stored location to
                // screen pixels and limits on its X and Y while it moves.
                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                firstAnchor.LimitPositioX += LimitBM_BottomX;
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                // Clears the selection so the new anchor is not treated as dragged on the next
                // Draw.
                SelectedAnchor = null;
                ;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType);
                secondAnchor.Location = new AnchorLocation { DscX = DSCpoint.X, DscY = DSCpoint.Y, AreaIndex = areaIndex };
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                secondAnchor.LimitPositioX += LimitBM_BottomX;
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new Anchor(anchorType);
                thirdAnchor.Location = new AnchorLocation { DscX = DSCpoint.X, DscY = DSCpoint.Y, AreaIndex = areaIndex };
                thirdAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                thirdAnchor.LimitPositioX += LimitBM_BottomX;
                thirdAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (fourthAnchor == null)
            {
                fourthAnchor = new Anchor(anchorType);
                fourthAnchor.Location = new AnchorLocation { DscX = DSCpoint.X, DscY = DSCpoint.Y, AreaIndex = areaIndex };
                fourthAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                fourthAnchor.LimitPositioX += LimitBM_BottomX;
                fourthAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }

            // Once the fourth anchor is placed, the placement rectangle is collapsed and taken off
            // the canvas, since no more anchors can be added.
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
        /// 得到锚点定位
        /// </summary>
        /// <param name="pxX"></param>
        /// <param name="pxY"></param>
        /// <returns></returns>
        private AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            // Turns canvas pixels into a fraction of the half they fall in, after clamping X to
            // LeftEndPoint..RightEndPoint.
            AnchorLocation newLocation = new AnchorLocation();
            var leftPartWidth = CurrentMeasureCanvas.ActualWidth / 2;
            // The clamp keeps the result inside the half chosen by DrawResult; for example, with
            // bounds 0..400, pxX = 500 becomes 400.
            if (pxX <= this.LeftEndPoint)
            {
                pxX = this.LeftEndPoint;
            }
            if (pxX >= this.RightEndPoint)
            {
                pxX = this.RightEndPoint;
            }
            // The split uses the canvas centre and not DrawResult's threshold; X exactly at the
            // centre goes to area "1".
            if (pxX < leftPartWidth)
            {
                newLocation.DscX = pxX / leftPartWidth;//pxX 在Canvas上面对于Prophese的坐标（Screen）
                newLocation.DscY = pxY / CurrentMeasureCanvas.ActualHeight;
                newLocation.AreaIndex = "0";
            }
            else
            {
                // For example, on an 800 by 600 canvas, pxX 400 and pxY 450 give area "1", DscX 0
                // and DscY 0.75.
                newLocation.DscX = (pxX - leftPartWidth) / leftPartWidth;
                newLocation.DscY = pxY / CurrentMeasureCanvas.ActualHeight;
                newLocation.AreaIndex = "1"; ;
            }
            return newLocation;
        }

        private USPoint GetScreenPoint(Anchor anchor)
        {
            // Reverses GetAnchorLocation: fraction times half width, plus half the canvas width
            // for area "1"; Y is the fraction times the canvas height.
            var screenP = new USPoint();
            double deltaX = 0;
            double deltaY = 0;
            double halfPartWidth = CurrentCanvasWidth / 2;
            // Any area index other than "0" is placed in the right half.
            if (anchor.Location.AreaIndex == "0")
            {
                deltaX = 0;
                screenP.X = halfPartWidth * anchor.Location.DscX;
                screenP.Y = CurrentCanvasHeight * anchor.Location.DscY;
            }
            else
            {
                // For example, area "1" with DscX 0 on an 800-pixel canvas maps back to X = 400.
                deltaX = CurrentMeasureCanvas.ActualWidth / 2;
                screenP.X = halfPartWidth * anchor.Location.DscX;
                screenP.Y = CurrentCanvasHeight * anchor.Location.DscY;
            }
            screenP.X += deltaX;
            screenP.Y += deltaY;
            return screenP;
        }

        /// <summary>
        /// Adapter that exposes GetScreenPoint as the tuple-returning conversion handler that each
        /// anchor subscribes to.
        /// </summary>
        private (double, double) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            var v_startUSPoint = GetScreenPoint(anchor);
            return (v_startUSPoint.X, v_startUSPoint.Y);
        }
        public override void AddAnchor(double pxX, double pxy, string areaIndex = "0")
        {
            // The location is computed once before the slot check, so even a call that finds all
            // slots full still does this computation.
            AnchorLocation newLocation = GetAnchorLocation(pxX, pxy);
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType);
                firstAnchor.Location = newLocation;
                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                firstAnchor.LimitPositioX += LimitBM_BottomX;
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
                ;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType);
                secondAnchor.Location = newLocation;
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                secondAnchor.LimitPositioX += LimitBM_BottomX;
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (thirdAnchor == null)
            {
                thirdAnchor = new Anchor(anchorType);
                thirdAnchor.Location = newLocation;
                thirdAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                thirdAnchor.LimitPositioX += LimitBM_BottomX;
                thirdAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            else if (fourthAnchor == null)
            {
                fourthAnchor = new Anchor(anchorType);
                fourthAnchor.Location = newLocation;
                fourthAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                fourthAnchor.LimitPositioX += LimitBM_BottomX;
                fourthAnchor.LimitPositioY += LimitBM_Bottom;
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
        /// Copies the measure's bitmap onto each placed anchor after the base class updates it;
        /// unplaced slots are skipped.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = this.AnchorBitmap;

            }
            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = this.AnchorBitmap;

            }
            if (thirdAnchor != null)
            {
                thirdAnchor.AnchorBitmap = this.AnchorBitmap;

            }
            if (fourthAnchor != null)
            {
                fourthAnchor.AnchorBitmap = this.AnchorBitmap;

            }
        }
        /// <summary>
        /// Always false for this measure.
        /// </summary>
        public override Boolean IsTrace()
        {
            return false;

        }

        /// <summary>
        /// True only when all four slots are filled; AddAnchor, InitActiveArea and DrawResult
        /// switch their behaviour on this.
        /// </summary>
        public override Boolean IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null && thirdAnchor != null && fourthAnchor != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Hides and whitens the guide and clears every selection flag so the next Draw shows
        /// nothing as selected.
        /// </summary>
        public override void Deselect()
        {
            firstdashLineHorizontal.Stroke = Brushes.White;
            firstdashLineHorizontal.Visibility = System.Windows.Visibility.Hidden;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }
        public override void Clear(Canvas canvas)
        {

            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                // Walking from the last index down means each removal only shifts children that
                // were already visited.
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }

        /// <summary>
        /// 设置当前临时标志的position
        /// </summary>
        /// <param name="pxX"></param>
        /// <param name="pxY"></param>
        public override void SetPosition(double pxX, double pxY)
        {
            // Only a selected anchor moves; its new location is clamped by GetAnchorLocation, and
            // pair synchronisation happens in the next Draw.
            if (this.SelectedAnchor != null)
            {
                this.SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
            }
        }

    }
}
