/*
 * Computes a heart rate from two anchors placed on a split left/right ultrasound canvas, where
 * each half can hold an M-mode or a pulsed-wave Doppler trace. AddAnchor turns each pixel click
 * into a location normalised to its half, and GetScreenPoint turns it back into pixels. Draw
 * places three dashed markers and calls DrawResult, which works out which half holds both anchors
 * and picks that half's image. For M-mode images it turns the anchor x positions into times and
 * divides the cycle count by the elapsed minutes. For PW images it builds a pixels-per-second
 * scale and converts the pixel gap. Anchors on both sides of the midline give "--".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TorriLin.OldUSKit;
using FenvoDex.USMeasures;
using USModels;

namespace FenvoDex.wirelessusg3.BBMeasures
{
    public class USMeasureBBPWHeartRate : USMeasure
    {
        /// <summary>
        /// Returns whatever GetInstance yields on each access; ResetCurrentDSConverter below points
        /// that converter at the image being measured.
        /// </summary>
        private OldUSKit.USDSC.USDSCor dscor { get { return OldUSKit.USDSC.USDSCor.GetInstance(); } }
        /// <summary>
        /// 心率
        /// </summary>
        private String Heartbeat = "";

        /// <summary>
        /// Caption written before ":" and a line break in every result label this class builds,
        /// apart from the M-mode text from UpdateBMHeartRate.
        /// </summary>
        private String MeasureHeartRate2 = "";
        /// <summary>
        /// The first AddAnchor call fills firstAnchor and the second fills secondAnchor;
        /// IsCreateYet treats the measurement as complete only when both are non-null.
        /// </summary>
        public Anchor firstAnchor;
        public Anchor secondAnchor;
        /// <summary>
        /// Horizontal clamp bounds that GetAnchorLocation applies to pixel x before it normalises
        /// it. DrawResult sets them to the half that holds both anchors, or to the full width, and
        /// SetValidMeasureReact sets RightEndPoint.
        /// </summary>
        private Double LeftEndPoint;
        private Double RightEndPoint;
        /// <summary>
        /// Number of cardiac cycles assumed to lie between the two anchors. It is the numerator in
        /// UpdateBMHeartRate: 2 cycles over 1.6 s (0.0267 min) gives 75.
        /// </summary>
        private int Circles = 2;
        /// <summary>
        /// 开始点
        /// </summary>
        public DateTime start;
        /// <summary>
        /// 结束点
        /// </summary>
        public DateTime end;

        protected string stringVelocity;

        /**
        * 第一个分隔线
        */
        private Line firstdashLineVertical = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Red,
            StrokeThickness = 2,
        };
        /**
        * 中间分割线
        */
        private Line middledashLineVertical = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Red,
            StrokeThickness = 2,
        };
        /**
         * 第二个分隔线
         */
        private Line seconddashLineVertical = new Line()
        {
            StrokeDashArray = new DoubleCollection() { 1, 1 },
            Stroke = Brushes.Red,
            StrokeThickness = 2,

        };

        /// <summary>
        /// Only stores the two label strings; both anchors stay null until AddAnchor is called.
        /// </summary>
        public USMeasureBBPWHeartRate(string heartbeat, String measureHeartRate2)
        {
            this.Heartbeat = heartbeat;
            this.MeasureHeartRate2 = measureHeartRate2;
        }

        #region   USMeasure的实现
        /// <summary>
        /// 得到测量定位锚点
        /// </summary>
        /// <returns></returns>
        public override List<Anchor> GetAnchorList()
        {
            // Rebuilds the list so it holds exactly these two entries, in order. An entry is null
            // while its anchor has not been placed yet.
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            return Anchors;
        }
        /// <summary>
        /// 画测量对象
        /// </summary>
        /// <param name="canvas">画布</param>
        public override void Draw(Canvas canvas, object obj = null)
        {
            // Kept so that AddAnchor can later remove ActiveMeasureRectangle from the canvas the
            // measurement was drawn on.
            CurrentMeasureCanvas = canvas;
            // The middle marker sits halfway between the anchors: x 100 and 300 give 200. Like the
            // other two markers, it runs from three-fifths of the canvas height to the bottom, the
            // same band SetValidMeasureReact allows for placement.
            if (firstAnchor != null && secondAnchor != null)
            {
                try
                {
                    middledashLineVertical.X1 = (firstAnchor.positionX + secondAnchor.positionX) / 2;
                    middledashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                    middledashLineVertical.X2 = (firstAnchor.positionX + secondAnchor.positionX) / 2;
                    middledashLineVertical.Y2 = canvas.ActualHeight;
                }
                catch (Exception exception) { }
            }
            // Each marker is added only once, because adding an element that is already in the
            // collection would throw on later Draw calls.
            if (!canvas.Children.Contains(firstdashLineVertical))
            {
                canvas.Children.Add(firstdashLineVertical);
            }
            if (!canvas.Children.Contains(middledashLineVertical))
            {
                canvas.Children.Add(middledashLineVertical);
            }
            if (!canvas.Children.Contains(seconddashLineVertical))
            {
                canvas.Children.Add(seconddashLineVertical);
            }
            if (firstAnchor != null)
            {
                // The anchor is drawn highlighted when it is the one HitTest selected.
                firstAnchor.Draw(canvas, this.firstAnchor == SelectedAnchor);
                firstdashLineVertical.X1 = firstAnchor.positionX;
                firstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                firstdashLineVertical.X2 = firstAnchor.positionX;
                firstdashLineVertical.Y2 = canvas.ActualHeight;


            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, this.secondAnchor == SelectedAnchor);
                seconddashLineVertical.X1 = secondAnchor.positionX;
                seconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                seconddashLineVertical.X2 = secondAnchor.positionX;
                seconddashLineVertical.Y2 = canvas.ActualHeight;

            }
            // Runs after the markers are positioned, so the label reflects the current anchor
            // positions.
            DrawResult(canvas);


        }
        /// <summary>
        /// 画出测量结果
        /// </summary>
        /// <param name="canvas">画布</param>
        public void DrawResult(Canvas canvas)
        {
            // DrawResult needs both anchors to give a value; otherwise it shows the caption with
            // "--".
            if (firstAnchor != null && secondAnchor != null)
            {
                double left1 = firstAnchor.positionX;
                double top1 = firstAnchor.positionY;
                double left2 = secondAnchor.positionX;
                double top2 = secondAnchor.positionY;
                double width = canvas.ActualWidth;
                double height = canvas.ActualHeight;
                Double middlepoint = width / 2;
                if (this.CurrentRawImage != null)
                {
                    if (this.CurrentRawImage is SUSBBImage susbbimage)
                    {
                        if (susbbimage.LeftIsPW())
                        {
                            middlepoint = middlepoint + 1;
                        }
                        else if (susbbimage.RightIsPW())
                        {
                            middlepoint = middlepoint - 1;
                        }
                    }
                }
                // Both anchors strictly left of the line select the left image, and later drags
                // are clamped to 0..width/2.
                if (left1 < middlepoint && left2 < middlepoint)
                {
                    LeftEndPoint = 0;
                    RightEndPoint = width / 2;
                    if (this.CurrentRawImage != null)
                    {
                        if (this.CurrentRawImage is SUSBBImage susbbimage1)
                        {
                            if (susbbimage1.LImage != null)
                            {
                                EVRELIORawImage MeasueImage = susbbimage1.LImage;
                                // M-mode images point the converter at the image and compute the
                                // rate from times. PW images go through DrawPWHeart. Any other
                                // image only resets the converter and leaves the label content as
                                // it was.
                                if (MeasueImage is SUSBMImage || MeasueImage is SUSBMEnhanceImage)
                                {
                                    dscor.ResetCurrentDSConverter(MeasueImage);
                                    double dscale = dscor.M_dbScalePixel;
                                    CalculateBMHeartBeat(MeasueImage);
                                }
                                else if (MeasueImage is SUSPWExImage exImage)
                                {
                                    DrawPWHeart(exImage);
                                }
                                else if (MeasueImage is SUSPWImage pwimage)
                                {
                                    DrawPWHeart(pwimage);
                                }
                                else
                                {
                                    dscor.ResetCurrentDSConverter(MeasueImage);
                                    double dscale = dscor.M_dbScalePixel;

                                }
                            }
                        }
                    }
                }
                else if (left1 > middlepoint && left2 > middlepoint)
                {
                    LeftEndPoint = width / 2;
                    RightEndPoint = width;
                    if (this.CurrentRawImage != null)
                    {
                        if (this.CurrentRawImage is SUSBBImage susbbimage1)
                        {
                            if (susbbimage1.RImage != null)
                            {
                                EVRELIORawImage MeasueImage = susbbimage1.RImage;
                                if (MeasueImage is SUSBMImage || MeasueImage is SUSBMEnhanceImage)
                                {
                                    dscor.ResetCurrentDSConverter(MeasueImage);
                                    double dscale = dscor.M_dbScalePixel;
                                    CalculateBMHeartBeat(MeasueImage);
                                }
                                else if (MeasueImage is SUSPWExImage exImage1)
                                {
                                    DrawPWHeart(exImage1);
                                }
                                else if (MeasueImage is SUSPWImage pwimage1)
                                {
                                    DrawPWHeart(pwimage1);
                                }
                                else
                                {
                                    dscor.ResetCurrentDSConverter(MeasueImage);
                                    double dscale = dscor.M_dbScalePixel;

                                }
                            }
                        }
                    }
                }
                else
                {
                    Canvas.SetLeft(measureInfo, resultRect.left);
                    Canvas.SetTop(measureInfo, resultRect.top + 0);
                    measureInfo.Content = MeasureHeartRate2 + ":\r\n--";
                    Height = measureInfo.ActualHeight;
                    LeftEndPoint = 0;
                    RightEndPoint = width;
                    SetScale(-1);
                    setTimeScale(-1);
                }
            }
            else
            {
                Canvas.SetLeft(measureInfo, resultRect.left);
                Canvas.SetTop(measureInfo, resultRect.top + 0);
                measureInfo.Content = MeasureHeartRate2 + ":\r\n--";
                Height = measureInfo.ActualHeight;

            }

            // Any exception while reading the bitmap is ignored, and the label keeps its previous
            // anchor image.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception exception) { }

            // The label is added once; later calls only update its content and position.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }
        /// <summary>
        /// Both start and end come from CalculateBMHeartBeat. Because of Math.Abs, their order does
        /// not matter. More than 25 s apart gives "overtime". Otherwise Circles is divided by the
        /// minutes and truncated: 1.6 s gives 2/0.02667 = 75, so Heartbeat + "75bpm".
        /// </summary>
        protected String UpdateBMHeartRate()
        {
            string result = Heartbeat + "--bpm";
            DateTime start = this.start;
            DateTime end = this.end;
            TimeSpan timeSpan = end.Subtract(start);
            Double minute = Math.Abs(end.Subtract(start).TotalMinutes);
            if (Math.Abs(end.Subtract(start).TotalSeconds) > 25)
            {
                result = "overtime";
            }
            else
            {
                int number = (int)(Circles / minute);
                if (number <= 0)
                {
                    number = 0;
                }
                result = Heartbeat + number.ToString() + "bpm";
            }
            return result;
        }
        /// <summary>
        /// Maps x to a 0-100 percentage of CurrentCanvasWidth, rounded half up, and asks rawBM for
        /// the time at that index. With a width of 800, x = 200 gives 25.5, which becomes 25. It
        /// answers only when CurrentRawImage itself is a SUSBMImage, otherwise null.
        /// </summary>
        private DateTime? GetTimeSpan(double currentpositon)
        {
            if (this.CurrentRawImage != null)
            {
                if (this.CurrentRawImage is SUSBMImage MeasureImage)
                {
                    if (MeasureImage != null)
                    {
                        int height = (int)this.CurrentCanvasWidth;
                        //计算当前的位置在前面还是在后面
                        int xpoint = (int)(currentpositon / height * 100 + 0.5);
                        return MeasureImage.rawBM.GetTime(xpoint);

                    }
                }
            }

            return null;
        }
        /// <summary>
        /// The vertical scale divides the maximum velocity c·PRF/(4·f0·cosθ) by half of 40% of the
        /// canvas height, with c = 154000 and f0 scaled by 1e6. For example, PRF 4000, f0 3 and
        /// angle 0 give 51.33, which over 100 px on a 500 px canvas is 0.513 per px. The time scale
        /// spreads the wave's columns (array length / 128) at wavePRF columns per second over half
        /// the width minus 90 px.
        /// </summary>
        private void SetScales(SUSPWExImage PWImage)
        {
            double PRF = PWImage.rawPW.PRF;
            double f0 = PWImage.rawPW.f0 * 1e6;
            double c = 154000;
            double cosTheta = Math.Cos(PWImage.rawPW.angle / 180f * Math.PI);
            double MAX_VELOCITY = c * PRF / (4 * f0 * cosTheta);
            var height = this.CurrentCanvasHeight * 0.4;
            double numlength = height / 2;
            double nummaxlenth = MAX_VELOCITY / numlength;
            SetScale(nummaxlenth);

            double width = this.CurrentCanvasWidth / 2 - 90;
            double pwDataLength = PWImage.rawPW.pwWaveData.Length / 128;     //数组长度;
            double pixelLength = (width / pwDataLength);
            double waveSpeed = PWImage.rawPW.wavePRF;//波形速度；
            double pwtime = (pwDataLength / waveSpeed);
            double currenttimeLenth = width / pwtime;
            setTimeScale(currenttimeLenth);

            setBaseLineIndex(PWImage.BaseLineIndex);
        }
        /// <summary>
        /// Same velocity scale as the SUSPWExImage overload. The time axis uses the full width
        /// minus 90 px and assumes PRF/16 columns per second: PRF 4000 gives 250 columns/s, so 1000
        /// columns last 4 s. On 890 px that is 800 / 4 = 200 px per second.
        /// </summary>
        private void SetScales(SUSPWImage PWImage)
        {
            double zoom = PWImage.Zoom;
            double PRF = PWImage.rawPW.PRF;
            double f0 = PWImage.rawPW.f0 * 1e6f;
            double c = 154000;
            double cosTheta = Math.Cos(PWImage.rawPW.angle / 180f * Math.PI);
            double MAX_VELOCITY = c * PRF / (4 * f0 * cosTheta);
            var height = this.CurrentCanvasHeight * 0.4;
            double numlength = height / 2;
            double nummaxlenth = MAX_VELOCITY / numlength;
            SetScale(nummaxlenth);

            var width = this.CurrentCanvasWidth - 90;
            int pwDataLength = PWImage.rawPW.pwWaveData.Length / 128;     //数组长度;
            double pixelLength = (width / pwDataLength);
            double waveSpeed = PRF / 16;//波形速度；
            double pwtime = (pwDataLength / waveSpeed);
            //通过pwtime得出波形的长度，以便确定多宽的距离代表一秒
            double currenttimeLenth = width / pwtime;
            setTimeScale(currenttimeLenth);

            setBaseLineIndex(PWImage.BaseLineIndex);
        }
        /// <summary>
        /// Returns 0 when an anchor is missing. The image-specific SetScales call runs first,
        /// because the conversion below divides by timeScale.
        /// </summary>
        protected Double calcPWHeartbeat(EVRELIORawImage MeasureImage)
        {
            if (MeasureImage != null)
            {
                if (MeasureImage is SUSPWExImage imag)
                {
                    SetScales(imag);
                }
                if (MeasureImage is SUSPWImage imag1)
                {
                    SetScales(imag1);
                }
            }


            Double result = 0;
            if (firstAnchor != null && secondAnchor != null)
            {
                double distance = firstAnchor.positionX - secondAnchor.positionX;
                distance = Math.Abs(distance);
                double displayDistance = distance / this.timeScale; //当前波形显示距离和时间的比;
                // Two beats per that span, scaled to a minute. Example: 320 px at 200 px/s is 1.6
                // s, which gives 75 bpm. The "0bpm" format rounds it to a whole number.
                double second = (2 / displayDistance * 60);
                result = second;


            }
            return result;
        }
        /// <summary>
        /// Puts the PW result at resultRect's corner as caption plus rounded bpm. The label turns
        /// green with a close button while HitTest reports it was clicked.
        /// </summary>
        private void DrawPWHeart(EVRELIORawImage MeasureImage)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            measureInfo.Content = MeasureHeartRate2 + ":\r\n" + calcPWHeartbeat(MeasureImage).ToString("0bpm");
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
        }
        /// <summary>
        /// Each anchor's x becomes a time through GetTimeSpan. When no time is found, the earlier
        /// start or end is kept, and UpdateBMHeartRate uses it as it stands.
        /// </summary>
        private void CalculateBMHeartBeat(EVRELIORawImage BMImage)
        {

            if (firstAnchor != null)
            {
                var pstime = GetTimeSpan(BMImage, firstAnchor.positionX);
                if (pstime != null)
                {
                    this.start = ((DateTime)pstime);
                }
            }
            if (secondAnchor != null)
            {
                var pstime = GetTimeSpan(BMImage, secondAnchor.positionX);
                if (pstime != null)
                {
                    this.end = ((DateTime)pstime);
                }
            }
            //肯定会进入;
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            measureInfo.Content = UpdateBMHeartRate();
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
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception exception) { }
        }
        private void CalculatePWHeartBeat()
        {

        }
        /// <summary>
        /// Positions in the right half are shifted left by half the width, so either half maps to
        /// 0-100. With a width of 800, halfwidth is 400: x = 600 becomes 200, then 50.5, then index
        /// 50, and x = 100 gives index 25. The width is cast to int before halving, so 801 also
        /// gives 400.
        /// </summary>
        private DateTime? GetTimeSpan(EVRELIORawImage BMImage, double currentpositon)
        {
            if (BMImage != null)
            {
                if (BMImage is SUSBMImage susbmImage)
                {
                    if (susbmImage != null)
                    {
                        int halfwidth = (int)this.CurrentCanvasWidth / 2;
                        if (currentpositon > halfwidth)
                        {
                            currentpositon = currentpositon - halfwidth;//减去一半宽度
                        }
                        //计算当前的位置在前面还是在后面
                        int xpoint = (int)(currentpositon / halfwidth * 100 + 0.5);
                        return susbmImage.rawBM.GetTime(xpoint);

                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 统一计算方法
        /// </summary>
        /// <param name="canvas"></param>
        /// <returns></returns>
        protected Double calcHeartbeat(Canvas canvas)
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                double left1 = firstAnchor.positionX;
                double top1 = firstAnchor.positionY;
                double left2 = secondAnchor.positionX;
                double top2 = secondAnchor.positionY;
                double width = canvas.ActualWidth;
                double height = canvas.ActualHeight;
                if (left1 < width / 2 && left2 < width / 2)//如果两个在一个区域；
                {
                    if (this.CurrentRawImage != null)
                    {
                        if (this.CurrentRawImage is SUSBBImage susbbimage)
                        {
                            if (susbbimage.LImage != null)
                            {
                                EVRELIORawImage MeasueImage = susbbimage.LImage;
                                if (MeasueImage is SUSBMImage || MeasueImage is SUSBMEnhanceImage || MeasueImage is SUSPWExImage || MeasueImage is SUSPWImage)
                                {
                                    dscor.ResetCurrentDSConverter(MeasueImage);
                                    double dscale = dscor.M_dbScalePixel;
                                }
                                else
                                {
                                    dscor.ResetCurrentDSConverter(MeasueImage);
                                    double dscale = dscor.M_dbScalePixel;

                                }
                                if (MeasueImage is SUSPWExImage)
                                {
                                    double height1 = canvas.ActualHeight;
                                    double halfactualwidth = canvas.ActualWidth / 2;
                                    SUSPWExImage imag = (SUSPWExImage)MeasueImage;
                                    double PRF = imag.rawPW.PRF;
                                    double f0 = imag.rawPW.f0 * 1e6f;
                                    double c = 154000;
                                    double cosTheta = Math.Cos(imag.rawPW.angle / 180f * Math.PI);
                                    double MAX_VELOCITY = c * PRF / (4 * f0 * cosTheta);
                                    // Integer steps: a height of 501 truncates to 501, times 0.4
                                    // gives 200, and halving gives 100 px for the maximum
                                    // velocity.
                                    int MiddlePoint = (int)((int)height1 * 0.4);
                                    var numlength = MiddlePoint / 2;
                                    double nummaxlenth = MAX_VELOCITY / numlength;
                                    SetScale(nummaxlenth);
                                    var width1 = halfactualwidth - 90;
                                    int pwDataLength = imag.rawPW.pwWaveData.Length / 128;     //数组长度;
                                    var pixelLength = (width1 / pwDataLength);
                                    double waveSpeed = imag.rawPW.wavePRF;//波形速度；
                                    var pwtime = (pwDataLength / waveSpeed);
                                    var currenttimeLenth = width1 / pwtime;
                                    setTimeScale(currenttimeLenth);
                                }
                            }
                        }
                    }
                }
                else if (left1 > width / 2 && left2 > width / 2)//如果两个在另一个区域
                {
                    if (this.CurrentRawImage != null)
                    {
                        if (this.CurrentRawImage is SUSBBImage susbbimage1)
                        {

                            if (susbbimage1.RImage != null)
                            {
                                EVRELIORawImage MeasueImage = susbbimage1.RImage;
                                if (MeasueImage is SUSBMImage || MeasueImage is SUSBMEnhanceImage)
                                {
                                    dscor.ResetCurrentDSConverter(MeasueImage);
                                    double dscale = dscor.M_dbScalePixel;
                                    CalculateBMHeartBeat(MeasueImage);
                                }
                                else
                                {
                                    dscor.ResetCurrentDSConverter(MeasueImage);
                                    double dscale = dscor.M_dbScalePixel;

                                }
                                if (MeasueImage is SUSPWExImage)
                                {
                                    double height1 = canvas.ActualHeight;
                                    double halfactualwidth = canvas.ActualWidth / 2;
                                    SUSPWExImage imag = (SUSPWExImage)MeasueImage;
                                    double PRF = imag.rawPW.PRF;
                                    double f0 = imag.rawPW.f0 * 1e6f;
                                    double c = 154000;
                                    double cosTheta = Math.Cos(imag.rawPW.angle / 180f * Math.PI);
                                    double MAX_VELOCITY = c * PRF / (4 * f0 * cosTheta);

                                    int MiddlePoint = (int)((int)height1 * 0.4);
                                    var numlength = MiddlePoint / 2;
                                    double nummaxlenth = MAX_VELOCITY / numlength;
                                    SetScale(nummaxlenth);
                                    var width1 = halfactualwidth - 90;
                                    int pwDataLength = imag.rawPW.pwWaveData.Length / 128;     //数组长度;
                                    var pixelLength = (width1 / pwDataLength);
                                    double waveSpeed = imag.rawPW.wavePRF;//波形速度；
                                    var pwtime = (pwDataLength / waveSpeed);
                                    var currenttimeLenth = width1 / pwtime;
                                    setTimeScale(currenttimeLenth);
                                }
                            }
                        }
                    }
                }
                else  //不同意工作区
                {
                    SetScale(-1);
                    setTimeScale(-1);
                }
            }
            // Computed whenever both anchors exist, whichever branch above ran.
            Double result = 0;
            if (firstAnchor != null && secondAnchor != null)
            {
                double distance = firstAnchor.positionX - secondAnchor.positionX;
                distance = Math.Abs(distance);
                double displayDistance = distance / this.timeScale; //当前波形显示距离和时间的比;
                double second = (2 / displayDistance * 60);
                result = second + 0.5;


            }
            return result;
        }
        /// <summary>
        /// 点击测试
        /// </summary>
        /// <param name="point">点击坐标</param>
        /// <returns>如果击中返回实例对象，否则返回null</returns>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && (point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                IsHitlabel = true;
                return this;
            }
            else
            {
                IsHitlabel = false;
                if (secondAnchor != null)
                {
                    SelectedAnchor = secondAnchor.HitTest(point);
                    if (SelectedAnchor != null)
                    {
                        firstdashLineVertical.Stroke = Brushes.Lime;
                        middledashLineVertical.Stroke = Brushes.Lime;
                        seconddashLineVertical.Stroke = Brushes.Lime;
                        return this;
                    }
                }
                if (firstAnchor != null)
                {
                    SelectedAnchor = firstAnchor.HitTest(point);
                    if (SelectedAnchor != null)
                    {
                        firstdashLineVertical.Stroke = Brushes.Lime;
                        middledashLineVertical.Stroke = Brushes.Lime;
                        seconddashLineVertical.Stroke = Brushes.Lime;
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
        }


        /// <summary>
        /// 添加定位点
        /// </summary>
        /// <param name="DSCpoint">DSC坐标</param>
        public override void AddAnchor(Point DSCpoint, String areaIndex)
        {
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType)
                {
                    Location = new AnchorLocation()
                    {
                        DscX = DSCpoint.X,
                        DscY = DSCpoint.Y,
                        AreaIndex = areaIndex,
                    }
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
                    Location = new AnchorLocation()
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
            if (firstAnchor != null && secondAnchor != null)
            {
                this.ActiveMeasureRectangle.Height = 0;
                this.ActiveMeasureRectangle.Width = 0;
                if (this.CurrentMeasureCanvas != null)
                {
                    if (this.CurrentMeasureCanvas.Children.Contains(this.ActiveMeasureRectangle))
                    {
                        this.CurrentMeasureCanvas.Children.Remove(this.ActiveMeasureRectangle);
                    }
                }

            }

        }
        /// <summary>
        /// Copies the current bitmap only to anchors that already exist; an anchor created
        /// afterwards does not get it here.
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
        /// 设置为动态测量
        /// </summary>
        /// <returns></returns>
        public override bool IsTrace()
        {
            // This measurement is always static: it is fixed once its two anchors are placed.
            return false;
        }
        /// <summary>
        /// 测量是否创建完成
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
        /// <summary>
        /// 取消选中
        /// </summary>
        public override void Deselect()
        {
            firstdashLineVertical.Stroke = Brushes.White;
            middledashLineVertical.Stroke = Brushes.White;
            seconddashLineVertical.Stroke = Brushes.White;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;

        }

        /// <summary>
        /// The placement area is only laid out while the measurement is incomplete.
        /// </summary>
        public override void InitActiveArea(Canvas canvas)
        {
            base.InitActiveArea(canvas);
            //如果没有画线，设置ActiveMeasureRectangle
            if (!IsCreateYet())
            {
                SetValidMeasureReact();
            }
        }
        /// <summary>
        /// 设置有效的创建心率范围；
        /// </summary>
        private void SetValidMeasureReact()
        {
            if (ActiveMeasureRectangle != null)
            {
                Double left = 0;
                Double top = CurrentMeasureCanvas.ActualHeight * 3 / 5;
                Double height = CurrentMeasureCanvas.ActualHeight * 2 / 5;
                Double width = CurrentMeasureCanvas.ActualWidth;
                if (this.CurrentRawImage != null)
                {
                    if (this.CurrentRawImage is SUSBBImage susbbimage)
                    {
                        if (!susbbimage.LeftIsPW() || !susbbimage.RightIsPW())
                        {
                            if (susbbimage.LeftIsPW())
                            {
                                width = CurrentMeasureCanvas.ActualWidth / 2;
                            }
                            else if (susbbimage.RightIsPW())
                            {
                                left = CurrentMeasureCanvas.ActualWidth / 2;
                                width = CurrentMeasureCanvas.ActualWidth / 2;
                            }
                        }
                    }
                }
                ValidMeasureReact = new USRect(left, top, width, height);
                RightEndPoint = left + width;
                ActiveMeasureRectangle.Height = height;
                ActiveMeasureRectangle.Width = width;
                Canvas.SetTop(ActiveMeasureRectangle, ValidMeasureReact.top);
                Canvas.SetLeft(ActiveMeasureRectangle, ValidMeasureReact.left);

            }
        }

        /// <summary>
        /// Built lazily on first read. If ActiveMeasureRectangle is null, SetValidMeasureReact does
        /// nothing and the getter returns null.
        /// </summary>
        public override USRect ValidMeasureReact
        {
            set { _validMeasureReact = value; }
            get
            {
                if (_validMeasureReact == null)
                {
                    SetValidMeasureReact();
                }
                return _validMeasureReact;
            }
        }
        /// <summary>
        /// <see cref="SmartUSMeasureBMPWSpectrum.LimitBM_Bottom(double, double)"/>
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        protected Double LimitBM_BottomX(double x)
        {
            Double r = x;
            if (x <= ValidMeasureReact.left)
            {
                r = ValidMeasureReact.left;
            }
            Double right = ValidMeasureReact.left + ValidMeasureReact.width;
            if (x > right)
            {
                r = right;
            }
            return r;
        }
        /// <summary>
        /// Walks backwards so removals don't shift the indexes still to be visited. Index 0 and
        /// every Grid child are kept.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }
        /// <summary>
        /// Inverse of GetAnchorLocation. Area "0" maps DscX onto the left area, and any other area
        /// index adds half the canvas width. On an 800 px canvas, DscX 0.5 in area "1" lands at 400
        /// + 0.5·area_width. Y scales with CurrentCanvasHeight, while GetAnchorLocation divides by
        /// the canvas ActualHeight, so round trips match only when these agree.
        /// </summary>
        private USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint p = new USPoint();
            //通过Location计算屏幕坐标;
            Double xOffset = 0;
            Double yOffset = 0;
            Double area_width = CurrentCanvasWidth / 2 - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;//--此时有让右侧显示的值包含速度标
            //通过Location计算屏幕坐标;
            if (anchor.Location.AreaIndex == "0")//左侧的
            {
                xOffset = 0;
                p.X = area_width * anchor.Location.DscX;
                p.Y = CurrentCanvasHeight * anchor.Location.DscY;
            }
            else
            {
                xOffset = this.CurrentMeasureCanvas.ActualWidth / 2;
                p.X = area_width * anchor.Location.DscX;
                p.Y = CurrentCanvasHeight * anchor.Location.DscY;
            }
            p.X += xOffset;
            p.Y += yOffset;
            return p;
        }
        /// <summary>
        /// Passed to each anchor as its screen conversion; it returns the pixel x and y as a tuple.
        /// </summary>
        private (double, double) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            var p = this.GetScreenPoint(anchor);
            return (p.X, p.Y);
        }
        /// <summary>
        /// Same creation order and handlers as the Point overload, but the pixel position is first
        /// clamped and normalised by GetAnchorLocation.
        /// </summary>
        public override void AddAnchor(double pxX, double pxy, string areaIndex = "0")
        {
            AnchorLocation location = GetAnchorLocation(pxX, pxy);
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType)
                {
                    Location = location,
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
                    Location = location
                };
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;

                secondAnchor.LimitPositioX += LimitBM_BottomX;
                secondAnchor.LimitPositioY += LimitBM_Bottom;
                SelectedAnchor = null;
            }
            if (IsCreateYet())
            {
                this.ActiveMeasureRectangle.Height = 0;
                this.ActiveMeasureRectangle.Width = 0;
                if (this.CurrentMeasureCanvas != null)
                {
                    if (this.CurrentMeasureCanvas.Children.Contains(this.ActiveMeasureRectangle))
                    {
                        this.CurrentMeasureCanvas.Children.Remove(this.ActiveMeasureRectangle);
                    }
                }
            }
        }
        /// <summary>
        /// Clamps x to LeftEndPoint..RightEndPoint, then picks a half: x below half the width is
        /// area "0", and exactly half or more is area "1", measured from the midline. DscX is
        /// relative to area_width, which excludes the velocity ruler, and DscY is relative to the
        /// full height: on 800x500, (600, 400) gives area "1", DscX 200/area_width and DscY 0.8.
        /// </summary>
        private AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation location = new AnchorLocation();
            Double area_width = CurrentMeasureCanvas.ActualWidth / 2 - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;//--此时有让右侧显示的值包含速度标

            // 防止超出边界
            if (pxX <= LeftEndPoint)
            {
                pxX = LeftEndPoint;
            }
            if (pxX >= RightEndPoint)
            {
                pxX = RightEndPoint;
            }
            if (pxX < CurrentMeasureCanvas.ActualWidth / 2)
            {
                location.DscX = pxX / area_width;
                location.DscY = pxY / CurrentMeasureCanvas.ActualHeight;
                location.AreaIndex = "0";
            }
            else
            {
                location.DscX = (pxX - CurrentMeasureCanvas.ActualWidth / 2) / area_width;
                location.DscY = pxY / CurrentMeasureCanvas.ActualHeight;
                location.AreaIndex = "1";
            }
            return location;
        }
        /// <summary>
        /// Only the anchor selected by HitTest moves; with no selection the call does nothing.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (SelectedAnchor == null)
            {
                return;
            }
            AnchorLocation location = GetAnchorLocation(pxX, pxY);

            SelectedAnchor.Location = location;

        }
        #endregion

    }
}
