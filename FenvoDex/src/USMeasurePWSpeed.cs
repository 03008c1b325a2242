/*
 * Measures a single velocity on a pulsed-wave Doppler spectrum from one draggable anchor and shows
 * the measure name with the value in cm/s. The first AddAnchor call places the anchor and at once
 * collapses the active rectangle, so the measure counts as created after one click. Draw keeps one
 * lime dashed horizontal line at the anchor's height and calls DrawResult. DrawResult refreshes
 * the scales from the current raw image, then turns the anchor's height above the baseline into a
 * velocity. HitTest selects the label, the anchor or the result area, and SetPosition moves the
 * selected anchor.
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
    /// PW 单峰值测量
    /// </summary>
    public class USMeasurePWSpeed : USMeasure
    {
        /// <summary>
        /// The only anchor; it stays null until AddAnchor runs.
        /// </summary>
        public Anchor firstAnchor;



        /// <summary>
        /// Written only by measureGaBPD, as the measure name followed by an age text or '-'.
        /// </summary>
        protected string stringVelocity;

        /// <summary>
        /// Measure name from the constructor; it prefixes both the label text and stringVelocity.
        /// </summary>
        private string MeasureVelocity = "";

        /// <summary>
        /// 机器测量流速
        /// </summary>
        /// <param name="measureVelocity"></param>
        public USMeasurePWSpeed(string measureVelocity)
        {
            MeasureVelocity = measureVelocity;
        }

        /// <summary>
        /// Returns a one-element list, which holds null before the anchor is placed.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            this.Anchors.Clear();
            this.Anchors.Add(this.firstAnchor);
            
            return this.Anchors;
        }

        public override void SetPosition(double pxX, double pxY)
        {
            if (SelectedAnchor != null)
            {
                // X is normalized against the width minus the velocity ruler, and Y against the
                // full height. Both the normalized and the pixel position are stored on the
                // selected anchor.
                double dscx = pxX / (CurrentMeasureCanvas.ActualWidth - USModels.NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH);
                double dscy = pxY / CurrentMeasureCanvas.ActualHeight;
                SelectedAnchor.Location.DscX = dscx;
                SelectedAnchor.Location.DscY = dscy;
                SelectedAnchor.positionX = pxX;
                SelectedAnchor.positionY = pxY;
            }
        }

        /// <summary>
        /// 活动测量区域
        /// </summary>
        /// <param name="canvas"></param>
        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);
            double left = 0;
            // The valid area is the lower two fifths: on a 500-pixel canvas it runs from Y 300 to
            // 500.
            double top = CurrentMeasureCanvas.ActualHeight * 3 / 5;
            double width = CurrentMeasureCanvas.ActualWidth;
            double height = CurrentMeasureCanvas.ActualHeight * 2 / 5;

            ValidMeasureReact = new USRect(left, top, width, height);

            // IsCreateYet becomes true once the single anchor exists, so the rectangle is resized
            // only before the first click.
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
            // The result is read as weeks times ten plus days, so 150 gives '15w0d'. A negative
            // value leaves just '-' after the name.
            int iGa = CalGA(BPD, BPD_GA);
            if (iGa < 0)
            {
                stringVelocity = MeasureVelocity + ":-";
                return;
            }
            lWeek = iGa / 10;
            lDay = iGa % 10;

            sGA = lWeek.ToString() + "w" + lDay.ToString() + "d";
            DateTime dtNow = DateTime.Now;
            DateTime dt1970 = new DateTime(1970, 1, 1);
            dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(dt1970);
            TimeSpan tsNow = dtNow.Subtract(dt1970);
            // Milliseconds from the local 1970 origin to now, plus the days left to week 40; for
            // 15w0d that is 175 days.
            Int64 lMesEmDate = tsNow.Ticks / 10000 + ((40 - lWeek) * 7 - lDay) * 24 * 60 * 60 * 1000L;
            // Appending four zeros multiplies milliseconds by 10,000, giving TimeSpan ticks.
            long tick = long.Parse(lMesEmDate.ToString() + "0000");
            TimeSpan ts = new TimeSpan(tick);
            DateTime dtBrith = dt1970.Add(ts);
            string sYYMMDD = dtBrith.ToString("yyyy-M-d");

            // Only the week/day text reaches stringVelocity.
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
  

            // Added only once, since a WPF element can have only one parent.
            if (!canvas.Children.Contains(dashLineHorizontal))
            {
                canvas.Children.Add(dashLineHorizontal);
            }

            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
                // The line spans the full canvas width at the anchor's Y.
                dashLineHorizontal.X1 = 0;
                dashLineHorizontal.Y1 = firstAnchor.positionY;
                dashLineHorizontal.X2 = canvas.ActualWidth;
                dashLineHorizontal.Y2 = firstAnchor.positionY;
            }

            // The label is rebuilt on every Draw, so dragging the anchor updates the value at
            // once.
            DrawResult(canvas);
        }


        /// <summary>
        /// For the single PW view the velocity range comes from the image's own GetVelocity instead
        /// of the PRF formula, spread over half the strip height. The time scale is (width minus
        /// 90) divided by (columns ÷ (PRF/16)) seconds.
        /// </summary>
        private void SetScales(TorriLin_OldUSKit.SUSPWImage PWImage)
        {
            float fZoom = PWImage.Zoom;

            double dPWSamlingPRF = PWImage.rawPW.PRF;

            double p = PWImage.GetVelocity();

            //1.设定Y行程比例  cm
            double canvasyDirectionHeight = CurrentCanvasHeight * 0.4; //行程高度
            // On a 500-pixel canvas half the strip is 100 pixels, so a GetVelocity of 60 gives 0.6
            // per pixel.
            double dPixelMm = (double)(p / (canvasyDirectionHeight / 2));

            SetScale(dPixelMm);

            //2.设定X的时间线

            double canvasWidth = (double)CurrentCanvasWidth - 90d; //PW数据翻转到左侧的

            // Integer division by 128 values per column drops any partial column.
            double TotalPoints = PWImage.rawPW.pwWaveData.Length / 128;
            double pixelEveryPoint = canvasWidth / TotalPoints;

            //指定PW的扫描帧率

            double pwHZ = (double)dPWSamlingPRF / 16d;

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
            // The looped PW view uses 154000 × PRF / (4 × f0 in Hz × cos angle) for the range, a
            // width of half the canvas minus 90, and wavePRF columns per second.
            double dPWSamlingPRF = PWImage.rawPW.PRF;
            double d频偏f = PWImage.rawPW.f0 * 1e6;
            double d音速 = 154000;
            double theta = Math.Cos(PWImage.rawPW.angle / 180d * Math.PI);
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
            // Nothing is drawn, not even the label, until the anchor exists and a raw image is
            // set.
            if (firstAnchor == null || CurrentRawImage == null)
                return;

            // Each matching type test refreshes the baseline and scale before the velocity below
            // uses them.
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


            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            // The baseline is at (0.6 + BaseLineIndex/10) of the height. With height 500 and index
            // 0 it is Y 300, so an anchor at Y 250 gives 50 × scale, and an anchor below the
            // baseline gives a negative value.
            double fPeakSystole = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - firstAnchor.positionY) * scale;  //加上小节标尺的影响
             measureInfo.Content = MeasureVelocity +":" + fPeakSystole.ToString("0.0cm/s"); 
            // Height is the label's last laid-out height plus 4 pixels.
            Height = measureInfo.ActualHeight + 4;

            // A negative Z-index puts the label behind children with a higher Z-index.
            Panel.SetZIndex(measureInfo, -2);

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

            // Any exception while reading the anchor bitmap is swallowed, and the label keeps its
            // previous image.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception) { }
        

            // The label is added only once and reused afterwards.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }


        /// <summary>
        /// Starts lime and visible; HitTest shows it when the anchor is selected and Deselect hides
        /// it.
        /// </summary>
        private Line dashLineHorizontal = new Line()
        {
            StrokeDashArray = new DoubleCollection { 1, 1 },
            Stroke = System.Windows.Media.Brushes.Lime,
            StrokeThickness = 2
        };


        /// <summary>
        /// Checks the label first, then the anchor, then the result area. A miss everywhere clears
        /// the selections and returns null.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            // The bounds are exclusive, so a point on the label's edge misses it.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth) && point.Y > Canvas.GetTop(measureInfo) && point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;

            if (firstAnchor != null)
            {
                SelectedAnchor = firstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    dashLineHorizontal.Visibility = Visibility.Visible;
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
            this.resultSelected = false;

            return null;

        }

        /// <summary>
        /// Only the first call creates the anchor. The check below is then true on every call, so
        /// each call also collapses the active rectangle and removes it if present.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex = "0")
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(point.X, point.Y, this.anchorType);
                firstAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(PW_Bottom_convert2NoPixelHandler);
                firstAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }

            if (firstAnchor != null )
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
        /// Restores the anchor from normalized coordinates and an area index instead of pixel
        /// positions, with the same single-slot rule and cleanup.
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

            if (firstAnchor != null)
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
        /// After the base refreshes AnchorBitmap, the anchor shares it if one exists.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = AnchorBitmap;
            }
        }
        public override bool IsTrace()
        {
            return false;
        }
        /// <summary>
        /// Complete as soon as the one anchor exists, which stops InitActiveArea from resizing the
        /// rectangle.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (firstAnchor != null)
            {
                return true;
            }
            return false;
        }
        


        /// <summary>
        /// Hides the guide line and clears the label, anchor and result selections.
        /// </summary>
        public override void Deselect()
        {
            dashLineHorizontal.Visibility = Visibility.Hidden;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }


		//递归将标注全部清除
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
