/*
 * Measures a pulsed-wave Doppler spectrum with two draggable anchors and shows peak-systolic (PS)
 * velocity, end-diastolic (ED) velocity, S/D and RI in a label on the canvas. AddAnchor fills the
 * first anchor, then the second, and once both exist the measure counts as created and its active
 * rectangle is collapsed and removed. Draw adds four dashed guide lines, places them at each
 * anchor and calls DrawResult. DrawResult first refreshes the velocity and time scales from the
 * current raw image, then turns each anchor's height above the baseline into a velocity. HitTest
 * selects the label or an anchor and recolours the guides, and SetPosition then moves whichever
 * anchor is selected.
 */
using TorriLin_OldUSKit = TorriLin.OldUSKit;
// ReSharper disable RedundantExtendsListEntry
// ReSharper disable RedundantEmptyDefaultSwitchBranch
// ReSharper disable UseArrayEmptyMethod
// ReSharper disable DynamicLocalVariable
// ReSharper disable ConvertConstructorToMemberInitializers
// ReSharper disable IdentifierTypo
// ReSharper disable InvalidXmlDocComment
// ReSharper disable LocalizableElement
// ReSharper disable AccessToStaticMemberViaDerivedType
// ReSharper disable BadListLineBreaks
// ReSharper disable RedundantCast
// ReSharper disable RedundantJumpStatement
// ReSharper disable SpecifyACultureInStringConversionExplicitly
// ReSharper disable UseStringInterpolation
// ReSharper disable MergeCastWithTypeCheck
// ReSharper disable InconsistentNaming
// ReSharper disable ArrangeObjectCreationWhenTypeNotEvident
// ReSharper disable RedundantCheckBeforeAssignment
// ReSharper disable RedundantArgumentDefaultValue
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Media;
using USModels;

using FenvoDex.USMeasures;


namespace FenvoDex
{
    /// <summary>
    /// PW 收缩期/舒张期流速测量（S/D、RI）
    /// </summary>
    public class USMeasurePWSD : USMeasure
    {
        /// <summary>
        /// First anchor placed; DrawResult reads it as peak systole. It stays null until the first
        /// AddAnchor call.
        /// </summary>
        public Anchor firstAnchor;
        /// <summary>
        /// Second anchor, read as end diastole; it is only set once firstAnchor already exists.
        /// </summary>
        public Anchor secondAnchor;
        /// <summary>
        /// Written only by measureGaBPD, as the measure name followed by a gestational-age text or
        /// '-'.
        /// </summary>
        protected string stringVelocity;

        /// <summary>
        /// Measure name given to the constructor and put before the text in stringVelocity.
        /// </summary>
        private string MeasureVelocity = "";

        /// <summary>
        /// 机器测量流速
        /// </summary>
        /// <param name="measureVelocity"></param>
        public USMeasurePWSD(string measureVelocity)
        {
            MeasureVelocity = measureVelocity;
        }

        /// <summary>
        /// Rebuilds the shared Anchors list in the order first, second; an anchor not yet placed
        /// goes in as a null entry.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            this.Anchors.Clear();
            this.Anchors.Add(this.firstAnchor);
            this.Anchors.Add(this.secondAnchor);
            return this.Anchors;
        }

        /// <summary>
        /// Guide lines for the first anchor: a full-width horizontal at its Y and a vertical over
        /// the lower strip at its X. Draw adds each Line instance to the canvas at most once and
        /// reuses it afterwards.
        /// </summary>
        private Line firstdashLineHorizontal = new Line()
        {
            StrokeDashArray = new DoubleCollection { 1, 1 },
                Stroke = System.Windows.Media.Brushes.White,
                StrokeThickness = 2
        };
        private Line firstdashLineVertical = new Line()
        {
            StrokeDashArray = new DoubleCollection { 1, 1 },
                Stroke = System.Windows.Media.Brushes.White,
                StrokeThickness = 2
        };
        /// <summary>
        /// The same pair of guide lines, used for the second anchor.
        /// </summary>
        private Line seconddashLineHorizontal = new Line()
        {
            StrokeDashArray = new DoubleCollection { 1, 1 },
                Stroke = System.Windows.Media.Brushes.White,
                StrokeThickness = 2
        };
        private Line seconddashLineVertical = new Line()
        {
            StrokeDashArray = new DoubleCollection { 1, 1 },
                Stroke = System.Windows.Media.Brushes.White,
                StrokeThickness = 2
        };

        /// <summary>
        /// 活动测量区域
        /// </summary>
        /// <param name="canvas"></param>
        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);
            double left = 0;
            // The valid area is the lower two fifths of the canvas. For a 500-pixel-tall canvas it
            // starts at Y 300 and is 200 high, which is the strip the vertical guides in Draw
            // span.
            double top = CurrentMeasureCanvas.ActualHeight * 3 / 5;
            double width = CurrentMeasureCanvas.ActualWidth;
            double height = CurrentMeasureCanvas.ActualHeight * 2 / 5;

            ValidMeasureReact = new USRect(left, top, width, height);

            // The rectangle is resized only while fewer than two anchors exist; once both are
            // placed, AddAnchor has already collapsed and removed it.
            if (IsCreateYet() == false && ActiveMeasureRectangle != null)
            {
                ActiveMeasureRectangle.Height = height;
                ActiveMeasureRectangle.Width = width;
                Canvas.SetTop(ActiveMeasureRectangle, top);
            }
        }

        /// <summary>
        /// 根据 BPD(双顶径)  计算孕周
        /// </summary>
        /// <param name="BPD"></param>
        protected void measureGaBPD(double BPD)
        {
            string sGA = "-"; //孕周
                              // 默认选择检查日期为当天吧
            long lWeek = 0; //孕周
            long lDay = 0; //孕天数
            int iGa = CalGA(BPD, BPD_GA);
            // A negative result means no age could be found for this BPD, and the text becomes
            // just the name followed by '-'.
            if (iGa < 0)
            {
                stringVelocity = MeasureVelocity + ":-";
                return;
            }
            // The result is read as weeks times ten plus days, so 203 gives 20 weeks and 3 days,
            // shown as '20w3d'.
            lWeek = iGa / 10;
            lDay = iGa % 10;

            sGA = lWeek.ToString() + "w" + lDay.ToString() + "d";
            DateTime dtNow = DateTime.Now;
            DateTime dt1970 = new DateTime(1970, 1, 1);
            dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(dt1970);
            TimeSpan tsNow = dtNow.Subtract(dt1970);
            // Milliseconds from the local-time 1970 origin to now, plus the days left until week
            // 40, also in milliseconds. For 20w3d that is (40-20)*7-3 = 137 days, or
            // 11,836,800,000 ms.
            Int64 lMesEmDate = tsNow.Ticks / 10000 + ((40 - lWeek) * 7 - lDay) * 24 * 60 * 60 * 1000L;
            // Appending four zeros multiplies the millisecond count by 10,000, which turns it into
            // TimeSpan ticks of 100 ns each.
            long tick = long.Parse(lMesEmDate.ToString() + "0000");
            TimeSpan ts = new TimeSpan(tick);
            // Adding the span to the 1970 origin gives a date 137 days after now in the example
            // above, formatted as year-month-day without leading zeros.
            DateTime dtBrith = dt1970.Add(ts);
            string sYYMMDD = dtBrith.ToString("yyyy-M-d");

            // Only the week/day text reaches stringVelocity, for example the name followed by
            // ':20w3d'.
            stringVelocity = MeasureVelocity + ":" + sGA; ;
        }

        /// <summary>
        /// BPD 与孕周对照表
        /// </summary>
        public static int[][] BPD_GA =
        {
            new int[] { 23, -1 },
            new int[] { 26, 130 },
            new int[] { 29, 140 },
            new int[] { 32, 150 },
            new int[] { 36, 160 },
            new int[] { 39, 170 },
            new int[] { 43, 180 },
            new int[] { 46, 190 },
            new int[] { 49, 200 },
            new int[] { 52, 210 },
            new int[] { 55, 220 },
            new int[] { 58, 230 },
            new int[] { 61, 240 },
            new int[] { 64, 250 },
            new int[] { 67, 260 },
            new int[] { 70, 270 },
            new int[] { 72, 280 },
            new int[] { 75, 290 },
            new int[] { 78, 300 },
            new int[] { 80, 310 },
            new int[] { 82, 320 },
            new int[] { 84, 330 },
            new int[] { 86, 340 },
            new int[] { 87, 350 },
            new int[] { 88, 360 },
            new int[] { 89, 370 },
            new int[] { 90, 380 },
            new int[] { 91, 390 },
            new int[] { 92, 400 },
            new int[] { 93, -1 },
        };

        //绘图
        public override void Draw(Canvas canvas, object obj = null)
        {
            // Kept so that InitActiveArea, AddAnchor and SetPosition work on the canvas last drawn
            // on.
            CurrentMeasureCanvas = canvas;

            // The Contains checks stop repeated Draw calls from adding the same Line twice, which
            // WPF rejects because an element can have only one parent.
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
                // The anchor is drawn highlighted when it is the one HitTest last selected.
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
                firstdashLineHorizontal.X1 = 0;
                firstdashLineHorizontal.Y1 = firstAnchor.positionY;
                firstdashLineHorizontal.X2 = canvas.ActualWidth;
                firstdashLineHorizontal.Y2 = firstAnchor.positionY;

                firstdashLineVertical.X1 = firstAnchor.positionX;
                // Verticals start at three fifths of the height, the top of the valid strip set in
                // InitActiveArea, and run to the bottom edge.
                firstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 = canvas.ActualHeight;
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
                seconddashLineHorizontal.X1 = 0;
                seconddashLineHorizontal.Y1 = secondAnchor.positionY;
                seconddashLineHorizontal.X2 = canvas.ActualWidth;
                seconddashLineHorizontal.Y2 = secondAnchor.positionY;

                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;
            }

            // The label is rebuilt on every Draw, so dragging an anchor recomputes the values at
            // once.
            DrawResult(canvas);
        }

        /// <summary>
        /// Works out the velocity-per-pixel and pixels-per-second scales for a single PW image and
        /// stores them, together with the baseline index, through the base setters.
        /// </summary>
        private void SetScales(TorriLin_OldUSKit.SUSPWImage PWImage)
        {
            float fZoom = PWImage.Zoom;

            double dPWSamlingPRF = PWImage.rawPW.PRF;
            double d频偏f = PWImage.rawPW.f0 * 1e6;
            double d音速 = 154000;
            // The angle is taken in degrees and converted to radians. Its cosine is in the
            // divisor, so a larger angle gives a larger velocity range.
            double theta = Math.Cos(PWImage.rawPW.angle / 180f * Math.PI);
            // d速度 = 154000 × PRF / (4 × f0 in Hz × cos angle). This value is spread over half of
            // the strip height below.
            double d速度 = d音速 * dPWSamlingPRF / (4 * d频偏f * theta);

            //1.设定Y行程比例  cm
            double canvasyDirectionHeight = CurrentCanvasHeight * 0.4; //行程高度
            // With a 500-pixel canvas the strip is 200 pixels and half of it is 100, so a d速度 of
            // 80 gives 0.8 per pixel.
            double dPixelMm = (double)(d速度 / (canvasyDirectionHeight / 2));

            SetScale(dPixelMm);

            //2.设定X的时间线

            double canvasWidth = (double)CurrentCanvasWidth - 90d; //PW数据翻转到左侧的

            // The wave data holds 128 values per time column. Integer division drops any partial
            // column, so 128,000 values give 1,000 columns.
            double TotalPoints = PWImage.rawPW.pwWaveData.Length / 128;
            double pixelEveryPoint = canvasWidth / TotalPoints;

            //指定PW的扫描帧率

            double pwHZ = (double)dPWSamlingPRF / 16d;

            // Columns arrive at PRF/16 per second. PRF 4000 gives 250 columns per second, 1,000
            // columns then last 4 s, and a 1,000-pixel width gives 250 pixels per second.
            double TotalSeconds = TotalPoints / pwHZ;

            double pixelEveryTime = canvasWidth / TotalSeconds;

            setTimeScale(pixelEveryTime);
            setBaseLineIndex(PWImage.BaseLineIndex);
        }

        /// <summary>
        /// 设定 PWEx 图像的比例尺
        /// </summary>
        /// <param name="PWImage"></param>
        private void SetScales(TorriLin_OldUSKit.SUSPWExImage PWImage)
        {
            // Same derivation for the looped PW view, with two differences: the drawing width is
            // half the canvas minus 90, and the column rate comes straight from wavePRF instead of
            // PRF/16.
            double dPWSamlingPRF = PWImage.rawPW.PRF;
            double d频偏f = PWImage.rawPW.f0 * 1e6;
            double d音速 = 154000;
            double theta = Math.Cos(PWImage.rawPW.angle / 180f * Math.PI);
            double d速度 = d音速 * dPWSamlingPRF / (4 * d频偏f * theta);

            //1.设定Y行程比例  cm
            double canvasyDirectionHeight = CurrentCanvasHeight * 0.4; //行程高度
            double dPixelMm = d速度 / (canvasyDirectionHeight / 2);

            SetScale(dPixelMm);

            //2.设定X的时间线

            double canvasWidth = CurrentCanvasWidth / 2d - 90d; //PW循环扫描图AB图的宽度

            double TotalPoints = PWImage.rawPW.pwWaveData.Length / 128;
            double pixelEveryPoint = canvasWidth / TotalPoints;

            //指定PW的扫描帧率

            double pwHZ = PWImage.rawPW.wavePRF;

            // With wavePRF 250 and 500 columns the sweep lasts 2 s. A 1000-pixel canvas gives a
            // width of 410, so the scale is 205 pixels per second.
            double TotalSeconds = TotalPoints / pwHZ;

            double pixelEveryTime = canvasWidth / TotalSeconds;

            setTimeScale(pixelEveryTime);

            setBaseLineIndex(PWImage.BaseLineIndex);
        }

        /// <summary>
        /// 绘制结果 result 就是 label
        /// </summary>
        /// <param name="canvas"></param>


        public void DrawResult(Canvas canvas)
        {
            // The label is placed from resultRect before anything else, so it is positioned even
            // while only one anchor exists.
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            // Each type test that matches refreshes the baseline and the scales. This must happen
            // before the velocities below use scale; if neither test matches, the previous scale
            // is kept.
            if (CurrentRawImage is TorriLin_OldUSKit.SUSPWExImage imgEx)
            {
                setBaseLineIndex(imgEx.BaseLineIndex);
                SetScales(imgEx);
            }

            if (CurrentRawImage is TorriLin_OldUSKit.SUSPWImage img)
            {
                setBaseLineIndex(img.BaseLineIndex);
                SetScales(img);
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                double fPeakSystole, fEndDiastole, S_D, RI;
                // The baseline sits at (0.6 + BaseLineIndex/10) of the canvas height, and velocity
                // is the anchor's distance above it times scale. For height 500 and BaseLineIndex
                // 1 the baseline is Y 350, so an anchor at Y 300 gives 50 × scale; an anchor below
                // the baseline gives a negative value.
                fPeakSystole = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - firstAnchor.positionY) * scale;
                fEndDiastole = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - secondAnchor.positionY) * scale;
                // S/D = PS/ED and RI = |PS − ED| / PS, so PS 60 and ED 20 give S/D 3.0 and RI 0.7
                // (0.667 rounded to one decimal). In double arithmetic, an ED or PS of zero gives
                // infinity or NaN instead of an exception.
                S_D = fPeakSystole / fEndDiastole;
                RI = Math.Abs((fPeakSystole - fEndDiastole) / fPeakSystole);
                measureInfo.Content = "PS:" + fPeakSystole.ToString("0.0cm/s") + "\r\nED:" + fEndDiastole.ToString("0.0cm/s") + "\r\nS/D:" + S_D.ToString("0.0") + "\r\nRI:" + RI.ToString("0.0");
                // ActualHeight holds the size from the label's last layout pass.
                Height = measureInfo.ActualHeight;
            }
            // A negative Z-index puts the label behind canvas children that have a higher Z-index.
            Panel.SetZIndex(measureInfo, -2);

            // A hit on the label turns it green and shows its close button; otherwise it is
            // transparent with the button hidden.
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
            measureInfo.AnchorImage = AnchorBitmap.Source;

            // The label is added to the canvas only once and reused on later calls.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Tries targets in a fixed order: label, second anchor, first anchor, then the result
        /// area. The first hit wins, so where the two anchors overlap, the second is picked.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            // The bounds are exclusive, so a point exactly on the label's edge misses it.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth) && point.Y > Canvas.GetTop(measureInfo) && point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            if (secondAnchor != null)
            {
                SelectedAnchor = secondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    // Selecting the second anchor shows its horizontal guide and turns both of its
                    // lines lime. The first anchor's horizontal is hidden and its vertical reset
                    // to white.
                    seconddashLineHorizontal.Visibility = Visibility.Visible;
                    seconddashLineHorizontal.Stroke = System.Windows.Media.Brushes.Lime;
                    seconddashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
                    firstdashLineHorizontal.Visibility = Visibility.Hidden;
                    firstdashLineVertical.Stroke = System.Windows.Media.Brushes.White;
                    return this;
                }
            }
            if (firstAnchor != null)
            {
                SelectedAnchor = firstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    // The mirror case: the first anchor's guides turn lime and the second anchor's
                    // horizontal is hidden.
                    firstdashLineHorizontal.Visibility = Visibility.Visible;
                    firstdashLineHorizontal.Stroke = System.Windows.Media.Brushes.Lime;
                    firstdashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
                    seconddashLineHorizontal.Visibility = Visibility.Hidden;
                    seconddashLineVertical.Stroke = System.Windows.Media.Brushes.White;
                    return this;
                }
            }
            // The result area is tried only when no anchor is hit. A miss everywhere clears both
            // selections and returns null.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            resultSelected = false;

            SelectedAnchor = null;
            this.resultSelected = false;

            return null;

        }

        /// <summary>
        /// Each click fills the next empty slot, first then second. Once both exist, further calls
        /// add no anchor and only repeat the cleanup below.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex ="0")
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(point.X, point.Y, this.anchorType);
                // Both anchors get the same PW_Bottom coordinate handler and LimitBM_Bottom Y
                // limit.
                firstAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;

            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(point.X, point.Y, this.anchorType);
                secondAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;

            }
            // With both anchors placed the measure is complete, so the active rectangle is shrunk
            // to zero and removed from the canvas.
            if (firstAnchor != null && secondAnchor != null)
            {
                this.ActiveMeasureRectangle.Height = 0;
                this.ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(this.ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(this.ActiveMeasureRectangle);
                }
            }
        }


        /// <summary>
        /// Variant that restores anchors from normalized coordinates. Location receives the area
        /// index and DscX/DscY instead of pixel positions, with the same slot order and cleanup as
        /// the click variant.
        /// </summary>
        public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(this.anchorType);
                firstAnchor.Location.AreaIndex = areaIndex;
                firstAnchor.Location.DscX = dscx;
                firstAnchor.Location.DscY = dscy;
                firstAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;

            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(this.anchorType);
                secondAnchor.Location.AreaIndex = areaIndex;
                secondAnchor.Location.DscX = dscx;
                secondAnchor.Location.DscY = dscy;
                secondAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;

            }
            if (firstAnchor != null && secondAnchor != null)
            {
                this.ActiveMeasureRectangle.Height = 0;
                this.ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(this.ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(this.ActiveMeasureRectangle);
                }
            }
        }


        /// <summary>
        /// 设置位置
        /// </summary>
        /// <param name="pxX"></param>
        /// <param name="pxY"></param>
        public override void SetPosition(double pxX, double pxY)
        {
            // Only the selected anchor moves; with no anchor selected the call does nothing.
            if (SelectedAnchor != null)
            {
                // X is normalized against the canvas width minus the velocity ruler, and Y against
                // the full height. Both the normalized Location and the raw pixel position are
                // updated.
                double dscx = pxX / (CurrentMeasureCanvas.ActualWidth - USModels.NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH);
                double dscy = pxY / CurrentMeasureCanvas.ActualHeight;
                SelectedAnchor.Location.DscX = dscx;
                SelectedAnchor.Location.DscY = dscy;
                SelectedAnchor.positionX = pxX;
                SelectedAnchor.positionY = pxY;
            }
        }

        /// <summary>
        /// After the base refreshes AnchorBitmap, the same bitmap is given to whichever anchors
        /// exist.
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
        /// True only when both anchors are placed; InitActiveArea uses this to stop resizing the
        /// active rectangle.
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
        /// Restores the unselected look: horizontals hidden, verticals white, and the label, anchor
        /// and result selections cleared.
        /// </summary>
        public override void Deselect()
        {
            firstdashLineHorizontal.Visibility = Visibility.Hidden;
            firstdashLineVertical.Stroke = System.Windows.Media.Brushes.White;
            seconddashLineHorizontal.Visibility = Visibility.Hidden;
            seconddashLineVertical.Stroke = System.Windows.Media.Brushes.White;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }

        public override void Clear(Canvas canvas)
        {

            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                // Iterating from the end keeps each removal from shifting children not yet
                // visited. Index 0 is never checked, so it always stays.
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);

                }
            }
            
        }
    }
}
