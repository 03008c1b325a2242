/*
 * Turns PW spectrum data and pointer input into the viewer's measurements and overlays.
 * UpdateCorrectingAngle works out the velocity limit again from a corrected angle, rescales
 * existing PW measures and redraws the wave ruler. The path_ handlers create, trace and edit marks
 * on MeasureCanvasView through MarkView, whose CreatingMeasure slot holds the one mark under
 * construction. CreatMark fills that slot and sets velocity and time scales from PWImage, and for
 * a TAMAX it runs GetPWCurveImage, whose native curve extraction leads to auto-drawn measures.
 * getVesselDia and CorrectAngle both use GetVesselParams' native vessel search: the first writes
 * rawPW.angle, the second sends an angle to the probe. PWImage must already hold a frame from
 * SetRawImage before CreatMark or the curve and vessel code run.
 */
using TorriLin.OldUSKit;
using FenvoDex.ExtensionMethods;
using FenvoDex.Model;
using FenvoDex.USMeasures;
using FenvoDex.USViewers;
using FenvoDex.Utils;
using FenvoDex.wirelessusg3.USBloodMeasures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using USModels;

namespace FenvoDex
{
    public partial class USCDExViewer : USViewer
    {
        /// <summary>
        /// Clamps to ±85 and truncates toward zero: 100 gives 85, −90.7 gives −85, 40.9 gives 40.
        /// </summary>
        private int LimitAngle(double ag)
        {
            if (ag > 85)
            {
                ag = 85;
            }
            if (ag < -85)
            {
                ag = -85;
            }

            return (int)ag;
        }


        /*
        功能：调整测量图像上一个图形的角度
        参数：angle--v图像上一个图形的角度。
        返回值：无
        */
        internal void UpdateCorrectingAngle(double angle)
        {
            // Works relative to the beam: steer is removed, then atan(tan(x)) folds the result
            // into −90..90, so 100° with steer 0 becomes −80°, and LimitAngle then keeps it within
            // ±85.
            angle -= steer;
            angle = Math.Atan(Math.Tan((angle / 180) * Math.PI)) / Math.PI * 180;
            angle = LimitAngle(angle);
            AngleLabel.Content = "Angle: " + ((int)angle).ToString();

            if (angle != 0)
            {
                // The line is 64 samples long, centred on the middle of the gate, mapped with the
                // steer and then turned by the corrected angle about that centre.
                USPoint uspoint = new(linePos, (sampleStart + sampleEnd) / 2f);

                var start = new USPoint(uspoint.X, uspoint.Y - 32);
                var end = new USPoint(uspoint.X, uspoint.Y + 32);

                // Uses the steer cached by DrawContainerLine, so the line sits on the gate as it
                // is displayed.
                var dscpoint = CDDsc.SteerDscMap(uspoint, steer);
                var dscstart = CDDsc.SteerDscMap(start, steer);
                var dscend = CDDsc.SteerDscMap(end, steer);

                dscstart = rotatePoint(dscstart, angle, dscpoint);
                dscend = rotatePoint(dscend, angle, dscpoint);

                angleLine.X1 = dscstart.X;
                angleLine.Y1 = dscstart.Y;
                angleLine.X2 = dscend.X;
                angleLine.Y2 = dscend.Y;
            }
            else
            {
                angleLine.X1 = 0;
                angleLine.Y1 = 0;
                angleLine.X2 = 0;
                angleLine.Y2 = 0;
            }

            // Everything after this needs a PW frame; the angle label and line are updated even
            // without one.
            if (PWImage == null)
            {
                return;
            }
            SUSPWExImage pw = PWImage;

            WaveCanvas.Children.Clear();
            var canvas = WaveCanvas;
            canvas.Children.Clear();
            double PRF = pw.rawPW.PRF;          //PRF转换为-2.5MHz~2.5Mhz的Velocity用到
            double f0 = pw.rawPW.f0 * 1000000;
            double c = 154000;
            // Uses |cos| so a negative angle gives the same positive limit; this method does not
            // update the old_* cache or PWCurveHelper.ResolutionRatio that DrawWaveTick keeps.
            var p = Math.Abs(Math.Cos(angle / 180 * Math.PI));
            // Aliasing limit v = c·PRF / (4·f0·|cosθ|): PRF 4000, f0 5 MHz and angle 0 give
            // 154000·4000 / (4·5e6) = 30.8, and at 60° the limit doubles to 61.6.
            double maxVelocity = (double)(c * PRF) / (double)(4 * f0 * p);
            // Half the line-image height spans maxVelocity, so 30.8 over a 300 px image gives
            // about 0.205 per pixel.
            double singleHeightVelocity = (double)(maxVelocity) / ((double)CanvasLineImage.ActualHeight / 2);    //单像素的速度

            //修正测量角度
            foreach (var item in MarkView.MeasureList)
            {
                // Every PW vessel-diameter and TAMAX measure gets the new per-pixel scale before
                // any result is redrawn, so the second loop draws with consistent scales.
                USMeasurePWVesselDia measurePWVessel = item as USMeasurePWVesselDia;
                if (measurePWVessel != null)
                {
                    measurePWVessel.SetScale(singleHeightVelocity);
                }

                USMeasureTAMAX _measure_TAMax = item as USMeasureTAMAX;
                if (_measure_TAMax != null)
                {
                    _measure_TAMax.SetScale(singleHeightVelocity);
                }
            }

            foreach (var item in MarkView.MeasureList)
            {
                // Results are redrawn only after all scales have been set.
                USMeasureTAMAX _measure_TAMax = item as USMeasureTAMAX;
                if (_measure_TAMax != null)
                {
                    _measure_TAMax.DrawResult(MeasureCanvasView);
                }

                USMeasurePWVesselDia measureVessel = item as USMeasurePWVesselDia;
                if (measureVessel != null)
                {
                    measureVessel.DrawResult(MeasureCanvasView);
                }
            }

            // Spectrum width in columns, used below to map spectrum time onto canvas pixels.
            int Specturm_Width = pw.rawPW.GetWaveBitmap(PWImage.BaseLineIndex).PixelWidth;
            // The velocity ruler strip on the right is left out of the drawable width.
            int WidthofCanvas = (int)WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            int Height_of_4part = (int)(WaveCanvas.ActualHeight);

            //绘制第二条水平基线
            Line horizontalLine = new Line();
            horizontalLine.X1 = 0;
            horizontalLine.X2 = WidthofCanvas + 40;
            // BaseLineIndex counts quarters of the height: 2 puts the zero line in the middle of
            // the canvas, 1 puts it a quarter of the way down.
            horizontalLine.Y1 = Height_of_4part * PWImage.BaseLineIndex / 4f;
            horizontalLine.Y2 = Height_of_4part * PWImage.BaseLineIndex / 4f;
            horizontalLine.Stroke = Brushes.White;
            horizontalLine.StrokeThickness = 2;
            canvas.Children.Add(horizontalLine);

            //绘制刻度
            Label unit = new Label();
            unit.FontWeight = FontWeights.Light;
            unit.FontSize = 14;
            unit.Content = "cm/s";
            unit.Foreground = Brushes.White;
            // The cm/s label sits 24 px above the baseline, to the right of the spectrum.
            Canvas.SetTop(unit, Height_of_4part * PWImage.BaseLineIndex / 4f - 24f);
            Canvas.SetLeft(unit, WidthofCanvas + 40);
            canvas.Children.Add(unit);

            // The full height covers twice maxVelocity, so half the height maps to maxVelocity.
            double Height_of_canvas = Height_of_4part / 2d;
            double velocityRange = maxVelocity;
            double scale = Height_of_canvas / velocityRange;

            double tickpointspace = 10;
            double tickpiont_cmspace = 5;

            // Picks the first major step that leaves at most three steps in velocityRange,
            // together with its paired minor step: 45 fails at 5 and 10 (9 and 4.5 steps) and
            // takes 20, with minor 10.
            double[] velocitys = new double[] { 5, 10, 20, 50, 100, 200, 400, 600, 800 };
            double[] cms = new double[] { 2.5, 5, 10, 10, 20, 50, 100, 150, 200 };
            for (int i = 0; i < velocitys.Length; i++)
            {
                tickpointspace = velocitys[i];
                if (velocityRange / tickpointspace <= 3)
                {
                    tickpiont_cmspace = cms[i];
                    break;
                }
            }
            // Above 600 the major step is velocityRange rounded down to hundreds and the minor
            // step is a quarter of it: 700 gives major 700 and minor 175.
            if (velocityRange > 600)
            {
                tickpiont_cmspace = tickpointspace = ((int)velocityRange / 100) * 100;
                tickpiont_cmspace /= 4;
            }

            // Ticks sit 30 px right of the spectrum area, inside the ruler strip.
            double CenterupVerticalLine_x = WidthofCanvas + 30;
            double CenterY = Height_of_4part * (double)PWImage.BaseLineIndex / 4;
            // Velocity span above and below the baseline: index 2 gives maxVelocity each way,
            // index 1 gives 0.5× above and 1.5× below, and the two always add up to 2×
            // maxVelocity.
            double Varymin = velocityRange * (PWImage.BaseLineIndex / 4f) * 2;
            double Varymax = velocityRange * (1 - PWImage.BaseLineIndex / 4f) * 2;

            // Minor ticks. An upward tick outside 0 < y ≤ height is skipped, while the mirrored
            // downward tick added with each one is not bounds-checked.
            for (int n = 1; n <= (int)(Varymin / tickpiont_cmspace); n++)
            {
                double tickY = n * tickpiont_cmspace * scale;

                Line verticalLine_Up = new Line();
                verticalLine_Up.X1 = CenterupVerticalLine_x - 5;
                verticalLine_Up.X2 = CenterupVerticalLine_x + 5;
                verticalLine_Up.Y1 = verticalLine_Up.Y2 = CenterY - tickY;

                if (verticalLine_Up.Y1 > WaveCanvas.ActualHeight)
                    continue;
                if (verticalLine_Up.Y1 <= 0)
                    continue;

                verticalLine_Up.Stroke = Brushes.White;
                verticalLine_Up.StrokeThickness = 1;

                canvas.Children.Add(verticalLine_Up);

                Line verticalLine_Down = new Line();
                verticalLine_Down.X1 = CenterupVerticalLine_x - 5;
                verticalLine_Down.X2 = CenterupVerticalLine_x + 5;
                verticalLine_Down.Y1 = verticalLine_Down.Y2 = CenterY + tickY;

                verticalLine_Down.Stroke = Brushes.White;
                verticalLine_Down.StrokeThickness = 1;

                canvas.Children.Add(verticalLine_Down);
            }

            // Minor ticks below the baseline, covering the lower span.
            for (int n = 1; n <= (int)(Varymax / tickpiont_cmspace); n++)
            {
                double tickY = n * tickpiont_cmspace * scale;

                Line verticalLine_Down = new Line();
                verticalLine_Down.X1 = CenterupVerticalLine_x - 5;
                verticalLine_Down.X2 = CenterupVerticalLine_x + 5;
                verticalLine_Down.Y1 = verticalLine_Down.Y2 = CenterY + tickY;

                if (verticalLine_Down.Y1 > WaveCanvas.ActualHeight)
                    continue;
                if (verticalLine_Down.Y1 <= 0)
                    continue;

                verticalLine_Down.Stroke = Brushes.White;
                verticalLine_Down.StrokeThickness = 1;

                canvas.Children.Add(verticalLine_Down);
            }

            // Major ticks are 20 px wide and labelled n × step, with the label top 14 px above the
            // tick.
            for (int n = 1; n <= (int)(Varymin / tickpointspace); n++)
            {
                double tickY = n * tickpointspace * scale;

                Line verticalLine_Up = new Line();
                verticalLine_Up.X1 = CenterupVerticalLine_x - 10;
                verticalLine_Up.X2 = CenterupVerticalLine_x + 10;
                verticalLine_Up.Y1 = verticalLine_Up.Y2 = CenterY - tickY;

                if (verticalLine_Up.Y1 > WaveCanvas.ActualHeight)
                    continue;
                if (verticalLine_Up.Y1 <= 0)
                    continue;

                verticalLine_Up.Stroke = Brushes.White;
                verticalLine_Up.StrokeThickness = 1;

                canvas.Children.Add(verticalLine_Up);

                Label unit_up = new Label();
                unit_up.FontWeight = FontWeights.Light;
                unit_up.FontSize = 14;
                unit_up.Content = ((int)(n * tickpointspace)).ToString();
                unit_up.Foreground = Brushes.White;
                Canvas.SetLeft(unit_up, CenterupVerticalLine_x + 20);
                Canvas.SetTop(unit_up, CenterY - tickY - 14);
                canvas.Children.Add(unit_up);
            }

            // Labels below the baseline are negative velocities.
            for (int n = 1; n <= (int)(Varymax / tickpointspace); n++)
            {
                double tickY = n * tickpointspace * scale;

                Line verticalLine_Down = new Line();
                verticalLine_Down.X1 = CenterupVerticalLine_x - 10;
                verticalLine_Down.X2 = CenterupVerticalLine_x + 10;
                verticalLine_Down.Y1 = verticalLine_Down.Y2 = CenterY + tickY;

                if (verticalLine_Down.Y1 > WaveCanvas.ActualHeight)
                    continue;
                if (verticalLine_Down.Y1 <= 0)
                    continue;

                verticalLine_Down.Stroke = Brushes.White;
                verticalLine_Down.StrokeThickness = 1;

                canvas.Children.Add(verticalLine_Down);

                Label unit_down = new Label();
                unit_down.FontWeight = FontWeights.Light;
                unit_down.FontSize = 14;
                unit_down.Content = ((int)(-n * tickpointspace)).ToString();
                unit_down.Foreground = Brushes.White;
                Canvas.SetLeft(unit_down, CenterupVerticalLine_x + 20);
                Canvas.SetTop(unit_down, CenterY + tickY - 14);
                canvas.Children.Add(unit_down);
            }


            double Width_of_Canvas = WidthofCanvas;
            double Width_of_PW_waveData = Specturm_Width;
            // Canvas pixels per spectrum column.
            double timeScale = Width_of_Canvas / Width_of_PW_waveData;
            double time_tickpointspace = 5;

            double pwWavePRF = pw.rawPW.wavePRF;
            // Time ticks are time_sum = wavePRF/5 columns apart. With wavePRF 200, 400 columns and
            // an 800 px canvas: 40 columns, 2 px per column, ticks 80 px apart, and timeScaleStep
            // 10 gives ticks at 800, 720, … 80.
            double time_sum = (1d / time_tickpointspace) * pwWavePRF;
            double timeScaleStep = Specturm_Width / time_sum;

            Line horizontalLine1 = new Line();
            horizontalLine1.X1 = 0;
            horizontalLine1.X2 = WidthofCanvas;
            horizontalLine1.Y1 = horizontalLine1.Y2 = Height_of_4part;
            horizontalLine1.Stroke = Brushes.White;
            horizontalLine1.StrokeThickness = 1;
            canvas.Children.Add(horizontalLine1);

            //绘制X轴的时间刻度
            for (int n = 0; n < timeScaleStep; n++)
            {
                // Ticks run leftward from the right edge; every fifth (n = 0, 5, …) is 20 px tall,
                // the others 10 px.
                double tickX = WidthofCanvas - n * time_sum * timeScale;
                double tickY = Height_of_4part;
                double tickLineInnerX = tickX;
                double tickLineInnerY = tickY - 10;
                if (n % 5 == 0)
                {
                    tickLineInnerY = tickY - 20;
                }

                Line time_line = new Line();
                time_line.X1 = tickX;
                time_line.X2 = tickLineInnerX;
                time_line.Y1 = tickY;
                time_line.Y2 = tickLineInnerY;
                time_line.Stroke = Brushes.White;
                time_line.StrokeThickness = 1;
                canvas.Children.Add(time_line);
            }
        }
        #region 操作模式-设置血管直径
        /// <summary>
        /// Handles left presses on the measure canvas outside live view, in this order of priority:
        /// add an anchor to a measure still being created, then to an annotation still being
        /// created, then hit-test existing marks for editing or begin a slide gesture on empty
        /// space.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // mousePoint is the drag origin that path_MouseMove offsets from.
                IsMouseDown = true;
                mousePoint = e.GetPosition(MeasureCanvasView);
                mousePointColor = e.GetPosition(MeasureCanvasView);

                // The pressed element is remembered so path_MouseMove can drag it.
                mouseCtrl = sender;

                //实时转回看后才进入该函数
                if (IsLive == false)
                {
                    // A new press starts a fresh freehand trace from this point.
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new Point(mousePoint.X, mousePoint.Y);

                    MarkView.Deselect();
                    //创建新测量
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && !(MarkView.CreatingMeasure is USMeasureTrace))
                    {
                        // USMeasureTrace is left out here because path_MouseMove adds its points
                        // while dragging. A measure whose IsTrace() is true takes the anchor and
                        // returns without redrawing or finishing.
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            MarkView.CreatingMeasure.AddAnchor(mousePoint);
                            return;
                        }
                        else
                        {
                            // Each press adds one anchor; when the last one completes the measure,
                            // creation ends and the move controls are hidden.
                            MarkView.CreatingMeasure.AddAnchor(mousePoint);
                            if (MarkView.CreatingMeasure.IsCreateYet())
                            {
                                HideMoveMeasureControls();
                                MarkView.CreatingMeasure = null;
                            }
                        }

                        // Redrawn after each anchor so partly built measures are shown.
                        MarkView?.Draw(MeasureCanvasView);
                        return;
                    }

                    //创建新批注
                    if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                    {
                        MarkView.HitTest(mousePoint);
                        MarkView.CreatingAnnotate.AddAnchor(mousePoint);
                        if (MarkView.CreatingAnnotate.IsCreateYet())
                        {
                            // A finished annotation becomes the selection and creation ends.
                            MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }

                        MarkView?.Draw(MeasureCanvasView);
                        return;
                    }

                    //编辑
                    var mark = MarkView.HitTest(mousePoint);
                    if (IsLive == false)
                    {
                        if (mark == null)
                        {
                            // A press on empty space records where a horizontal slide gesture
                            // starts; path_MouseUp decides its direction.
                            slidestartPoint.X = mousePoint.X;
                            slidestartPoint.Y = mousePoint.Y;
                            isSliding = true;
                        }
                        mouseCtrl = sender;
                    }
                    if (mark != null)
                    {
                        ChangeAnchorStateWhenPress();

                        //优化单个显示                                                          
                        mark.Draw(MeasureCanvas);

                        // The nudge grid appears only for measures, not annotations.
                        if (mark is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Missing every mark hides the nudge grid.
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(MeasureCanvasView);

            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                // Moves the dragged element by the pointer's movement since the last event,
                // keeping the grab offset.
                Canvas.SetLeft((UIElement)mouseCtrl, p.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, p.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));

                // Everything below, including the trace feed, applies only outside live view.
                if (IsLive == false)
                {
                    if (p.X <= 0)
                    {
                        p.X = 0;
                    }
                    // Spectrum measures stay within the spectrum image width; every other type
                    // stays within the canvas width.
                    if (MarkView.SelectedMeasure is USMeasureTAMAX
                        || MarkView.SelectedMeasure is USMeasurePWSD
                        || MarkView.SelectedMeasure is USMeasurePWHeartRate
                        || MarkView.SelectedMeasure is USMeasurePWSpeed)
                    {
                        if (p.X > WaveImage.ActualWidth)
                        {
                            p.X = WaveImage.ActualWidth;
                        }
                    }
                    else
                    {
                        if (p.X > MeasureCanvasView.ActualWidth)
                        {
                            p.X = MeasureCanvasView.ActualWidth;
                        }
                    }
                    // The canvas splits vertically at 3/5 of its height: the vessel-diameter
                    // measure stays at or above that line and all others at or below it. On a 500
                    // px canvas, a vessel point at y 350 becomes 300, and any other point at y 250
                    // becomes 300.
                    if (MarkView.SelectedMeasure is USMeasurePWVesselDia)
                    {
                        if (p.Y >= MeasureCanvasView.ActualHeight * 3 / 5)
                        {
                            p.Y = MeasureCanvasView.ActualHeight * 3 / 5;
                        }
                    }
                    else
                    {
                        if (p.Y <= MeasureCanvasView.ActualHeight * 3 / 5)
                        {
                            p.Y = MeasureCanvasView.ActualHeight * 3 / 5;
                        }
                    }
                    // The bottom edge caps every type.
                    if (p.Y > MeasureCanvasView.ActualHeight)
                    {
                        p.Y = MeasureCanvasView.ActualHeight;
                    }
                    try
                    {
                        if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                        {
                            // A repeated position adds nothing.
                            if (lastPosition.Equals(p))
                            {
                                return;
                            }
                            lastPosition.X = p.X;
                            lastPosition.Y = p.Y;
                            // The first point is the press point itself, so the trace starts where
                            // the button went down.
                            if (pointList.Count == 0)
                            {
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            }
                            else
                            {
                                pointList.Add(p);
                            }
                            // Duplicates are removed so the red segment joins the last distinct
                            // point to the pointer. With fewer than two distinct points, and the
                            // pointer away from the start, it returns before any anchor is added.
                            var distinctPoints = pointList.Distinct().ToList();
                            int count = distinctPoints.Count();
                            if (p != startPoint)
                            {
                                Line line = new Line();
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                line.StrokeThickness = 1;
                                if (count < 2)
                                {
                                    return;
                                }

                                line.X1 = distinctPoints[count - 2].X;
                                line.Y1 = distinctPoints[count - 2].Y;
                                line.X2 = p.X;
                                line.Y2 = p.Y;
                                // The name lets path_MouseUp find and remove these preview
                                // segments.
                                line.Name = "TraceLine";
                                MeasureCanvasView.Children.Add(line);
                            }

                            // Trace anchors are stored in raw image coordinates, converted back
                            // from the screen through ReDSCMap.
                            USPoint rawPoint = CDDsc.ReDSCMap(p.X, p.Y);

                            MarkView.CreatingMeasure.AddAnchor(new Point(rawPoint.X, rawPoint.Y));
                            return;
                        }
                    }
                    catch (Exception) { }
                }

                // The trace branch returns before this, so the drag origin advances only when no
                // trace point was handled.
                mousePoint = p;
            }

            //锚点移动
            if (MarkView.SelectedAnchor != null && MarkView.SelectedMeasure.IsCreateYet())
            {
                // With PressToMoveAnchor false the anchor follows the pointer without a press.
                // This clamp always uses the band from 3/5 of the height to the bottom, whatever
                // the measure type.
                if (PressToMoveAnchor == false || e.LeftButton == MouseButtonState.Pressed)
                {
                    if (p.X <= 0)
                    {
                        p.X = 0;
                    }
                    if (p.X > MeasureCanvasView.ActualWidth)
                    {
                        p.X = MeasureCanvasView.ActualWidth;
                    }

                    if (p.Y <= MeasureCanvasView.ActualHeight * 3 / 5)
                    {
                        p.Y = MeasureCanvasView.ActualHeight * 3 / 5;
                    }
                    if (p.Y > MeasureCanvasView.ActualHeight)
                    {
                        p.Y = MeasureCanvasView.ActualHeight;
                    }
                    MarkView.SelectedMeasure?.SetPosition(p.X, p.Y);
                    MarkView.SelectedMeasure?.Draw(MeasureCanvasView);
                }
            }
        }

        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                if (IsLive == false)
                {
                    IsMouseDown = false;

                    Point p = e.GetPosition(MeasureCanvasView);

                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        (MarkView.CreatingMeasure as USMeasureTrace).ClosePath();
                        // The trace is committed and the creation slot cleared before the preview
                        // lines are removed.
                        MarkView.CreatingMeasure = null;
                        MarkView?.Draw(MeasureCanvasView);

                        // Removes one TraceLine per pass and restarts the scan after each removal,
                        // then returns once no TraceLine is left; returning skips the slide check
                        // and the mousePointColor update below.
                        while (true)
                        {
                            int countt = MeasureCanvasView.Children.Count;
                            for (int i = 0; i < countt; i++)
                            {
                                Line _line = new Line();
                                if (MeasureCanvasView.Children[i] is Line)
                                {
                                    _line = (Line)MeasureCanvasView.Children[i];
                                }

                                if (MeasureCanvasView.Children[i] is Line && _line.Name.ToString() == "TraceLine")
                                {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    break;
                                }
                                else
                                {
                                    bool flagline = true;
                                    foreach (var item in MeasureCanvasView.Children)
                                    {
                                        Line _line1 = new Line();
                                        if (item is Line)
                                        {
                                            _line1 = (Line)item;
                                        }

                                        if (item is Line && _line1.Name.ToString() == "TraceLine")
                                        {
                                            flagline = false;
                                            break;
                                        }
                                        else
                                        {
                                            flagline = true;
                                        }
                                    }
                                    if (flagline)
                                    {
                                        return;
                                    }
                                }
                            }

                        }
                    }

                    if (isSliding)
                    {
                        // Direction comes from net horizontal movement: from 100 to 250 is +150,
                        // so SlideRight; from 100 to 30 is −70, so nothing happens.
                        if (p.X - slidestartPoint.X > 120)
                        {
                            SlideRight();
                        }

                        if (p.X - slidestartPoint.X < -120)
                        {
                            SlideLeft();
                        }

                        isSliding = false;
                    }
                }

                // Also reached in live view, so a live drag still releases.
                IsMouseDown = false;

                mousePointColor = e.GetPosition(MeasureCanvasView);
            }
        }

        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Anchor anchor = MarkView.SelectedAnchor;
            if (anchor == null) return;

            // The direction comes from the image's Name: btnUp, btnDown, btnLeft or btnRight; any
            // other name leaves the position unchanged.
            string thistag = ((Image)sender).Name.ToString();
            double x = anchor.positionX;
            double y = anchor.positionY;
            if (thistag == "btnUp")
                y -= MeasureMoveTick;
            if (thistag == "btnDown")
                y += MeasureMoveTick;
            if (thistag == "btnLeft")
                x -= MeasureMoveTick;
            if (thistag == "btnRight")
                x += MeasureMoveTick;

            // The moved position goes through ReDSCMap before it is written into Location.
            USPoint rawPoint = CDDsc.ReDSCMap(x, y);

            anchor.Location.DscX = rawPoint.X;
            anchor.Location.DscY = rawPoint.Y;

            MarkView?.Draw(MeasureCanvasView);
            timerMoveMeasure = new DispatcherTimer();
            // The first repeat comes after 200 ms; MoveMeasure then drops the interval to 1 ms, so
            // holding the button keeps moving the anchor.
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(200d);
            timerMoveMeasure.Tag = ((Image)sender).Name.ToString();
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();

            // Marked handled so the press is not also treated as a canvas press.
            e.Handled = true;
        }
        private void MoveMeasure(object sender, EventArgs e)
        {
            Anchor anchor = MarkView.SelectedAnchor;

            double x = anchor.positionX;
            double y = anchor.positionY;
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1d);
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
                y -= MeasureMoveTick;
            if (timerMoveMeasure.Tag.ToString() == "btnDown")
                y += MeasureMoveTick;
            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
                x -= MeasureMoveTick;
            if (timerMoveMeasure.Tag.ToString() == "btnRight")
                x += MeasureMoveTick;
            USPoint rawPoint = CDDsc.ReDSCMap(x, y);
            anchor.Location.DscX = rawPoint.X;
            anchor.Location.DscY = rawPoint.Y;

            MarkView?.Draw(MeasureCanvasView);
        }
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release, leave and touch-up each stop the repeat timer the field currently holds.
            if (timerMoveMeasure.IsEnabled == true)
                timerMoveMeasure.Stop();
        }

        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled == true)
                timerMoveMeasure.Stop();
        }

        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled == true)
                timerMoveMeasure.Stop();
        }

        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            HideMoveMeasureControls();
            // Also hides both biopsy button sets shared through the Biopsy singleton.
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }
        #endregion
        /*
       功能：创建测量图像上的一个图形
       参数：mark--图形
       返回值：无
       */
        public async override Task CreatMark(USMark mark)
        {
            // Live view puts the measure canvas behind the image (−100) and other states put it in
            // front (100), as UpdateState does.
            if (IsLive == true)
            {
                Panel.SetZIndex(MeasureCanvasView, -100);
            }
            else
            {
                Panel.SetZIndex(MeasureCanvasView, 100);
            }
            //清除选中的批注
            MarkView.SelectedAnnotate = null;

            // Only one mark can be under construction: a pending annotation or measure turns this
            // call into a no-op, apart from the z-order and annotation deselect above.
            if (MarkView.CreatingAnnotate != null)
            {
                return;
            }

            if (MarkView.CreatingMeasure != null)
            {
                return;
            }

            // At most four measures; a fifth is refused with a message.
            if (mark is USMeasure && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
            {
                MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            // 多段线不允许绘制多个测量
            // 多段线其实就是自由轨迹
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace)
            {
                // A second trace is refused and both creation slots are cleared.
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }
            MarkView.AddMark(mark);    //加入一个图形

            USMeasure measure = mark as USMeasure;
            if (measure != null)
            {
                // The info button removes this measure.
                measure.measureInfo.Click += RemoveCurrentMeasure;
                MarkView.CreatingMeasure = measure;
                MarkView.CreatingMeasure.SetAnchorBitmap();
                MarkView.CurrentMeasureCanvas = MeasureCanvasView;

                // Uses rawPW.angle, which getVesselDia writes, rather than the angle shown by
                // UpdateCorrectingAngle.
                double prf = PWImage.rawPW.PRF;
                var f0 = PWImage.rawPW.f0 * 1000000;
                double c = 154000;
                var p = Math.Cos(PWImage.rawPW.angle / 180f * Math.PI);

                double maxVelocity = (double)(c * prf) / (double)(4 * f0 * p);
                double singleHeightVelocity = (double)(maxVelocity) / ((double)CanvasLineImage.ActualHeight / 2);    //单像素的速度
                MarkView.CreatingMeasure.SetScale(singleHeightVelocity);//修改scale

                double width = CanvasLineImage.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;

                // Each spectrum column is 128 bytes and integer division drops a partial column.
                // 51200 bytes gives 400 columns; with wavePRF 200 that is 2 s, and an 800 px width
                // gives MarkScale 400 px per second.
                double Specturm_Width = PWImage.rawPW.pwWaveData.Length / 128;
                double wavePRF = PWImage.rawPW.wavePRF;
                double second = Specturm_Width / wavePRF;
                double MarkScale = width / second;
                MarkView.CreatingMeasure.setTimeScale(MarkScale);//设置横坐标刻度

                MarkView.CreatingMeasure.setBaseLineIndex(PWImage.BaseLineIndex);  //设置水平基线偏移
            }
            else if (mark is USAnnotate annotate)
            {
                annotate.AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingAnnotate = annotate;
            }

            // Active areas on the measure canvas are set up for whichever mark is now being
            // created.
            MarkView.CreatingAnnotate?.InitActiveArea(MeasureCanvasView);

            MarkView.CreatingMeasure?.InitActiveArea(MeasureCanvasView);
            // A TAMAX is finished from the traced spectrum, as the patient-ID double click does.
            if (MarkView.CreatingMeasure is USMeasureTAMAX)
            {
                // GetPWCurveImage calls CreatMark again for a PWSD measure, which is added only if
                // nothing is still under construction by then.
                await GetPWCurveImage();
            }
        }

        private void RectangleCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMoveMeasureControls();
        }


        /*
        功能：扫描并计算测量图像显示的一个窗口帧的波形最高点数据及特征点数据
        参数：无
        返回值：无
        */
        [HandleProcessCorruptedStateExceptions]
        public async Task GetPWCurveImage()
        {
            // Passed to the native call as baseLine; it equals half of each 128-value column.
            int baseLine = 64;
            int[] buf = new int[PWImage.rawPW.pwWaveData.Length];                                                                                 //rawpw.pwWaveData是任意一帧wav频谱图数据，每个点占一个字节，该数组中的每个元素（整型）的取值范围是0~255

            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = (int)(PWImage.rawPW.pwWaveData[i] & ((uint)0xff));                                                                       //每条线数据的前32个数据在图像的最下方，最后32个数据在图像的最上方
            }

            // Each 128-value column is split into halves and each half is reversed in place:
            // rev[0]=buf[63], rev[63]=buf[0], rev[64]=buf[127], rev[127]=buf[64]. A trailing
            // partial column stays zero.
            byte[] rev = new byte[buf.Length];
            for (int i = 0; i < buf.Length / 128; i++)
            {
                for (int j = 0; j <= 63; j++)
                {
                    rev[i * 128 + j] = (byte)(buf[i * 128 + (63 - j)]);                                                                          //将每条线超声图像数据右回转90度，使得图像水平放置,旋转+反向
                }
                for (int j = 64; j <= 127; j++)
                {
                    rev[i * 128 + j] = (byte)(buf[i * 128 + (127 - (j - 64))]);
                }
            }
            // One curve value per column; peaks and sds are filled by the native call.
            int[] curveData = new int[rev.Length / 128];
            int[] peaks = new int[3];                //记录收缩峰最高点出现的时间(相对波宽的位置，处于0～波宽之间的某一值)，收缩峰谷值，舒张末值。
            int[] sds = new int[2];

            // Stays 2 if the native call throws, which sends control to RemoveAllMark below; only
            // 1 counts as success.
            int ret = 2;

            await Task.Run(() =>
             {
                 try
                 {
                     // The lock object is static, so all viewers share it and calls into the
                     // native routine never overlap.
                     lock (GetCurveImage_Lock)
                     {
                         ret = USTools.VFCalcCore.GetCurveImage(rev, rev.Length, baseLine, curveData, peaks, peaks.Length, sds, sds.Length);            //提取PW谱线最高点数据curveData[]及峰值，求出收缩峰最高点出现的时间，收缩峰谷值，舒张末值
                     }
                 }
                 catch (Exception)
                 {

                 }
             });

            if (ret == 1)
            {
                BloodImageCanvas.Children.Clear();
                double Width = WaveImage.ActualWidth;
                double Width_of_curveData = curveData.Length;
                // Screen pixels per curve column, passed to the TAMAX auto-draw.
                double curveDataScale = (Width / Width_of_curveData);

                // Auto-drawing happens only while a TAMAX is the measure under construction; the
                // PWSD below is requested either way.
                if (MarkView.CreatingMeasure is USMeasureTAMAX measure_TAMax)
                {
                    measure_TAMax.SetCurveData(curveData);

                    //自动绘制测量PWTAmax
                    AutoDrawMeasureTAMAX(MeasureCanvasView, WaveImage, curveDataScale, peaks, sds);

                    //自动绘制测量血管直径PWPD
                    AddBloodDiameterEventHandler?.Invoke();

                    AutoDrawMeasureVesselDia(MeasureCanvasView, (BitmapSource)imageView.Source,
                        this.CDDsc, PWImage.LineCount, PWImage.rawPW.sampleStart, PWImage.rawPW.sampleEnd,
                        PWImage.rawPW.sampleVolume, PWImage.rawPW.linePos, PWImage.rawPW.steerDegree);
                }
                // Not awaited; CreatMark returns early if a measure or annotation is still being
                // created.
                USMeasurePWSD measure = new USMeasurePWSD(Properties.Resources.MeasureVelocity);
                CreatMark(measure);
            }
            else
            {
                // Any other result clears every mark.
                RemoveAllMark();

            }
        }

        /*
         功能：扫描并计算测量图像显示的一个窗口帧的波形长轴(峰值)两个周期符合要求的峰值数据
         参数：data--测量图像显示的一个窗口帧波形数据。
             canvas--波形谱显示画面
         返回值：无
         */
        private void waveTwoCycles(int[] data, Canvas canvas)
        {
            // Finds two full cycles in the spectrum curve and anchors the measure under
            // construction at their bounds. A null curve does nothing.
            if (data == null) return;
            int max = data[0];
            int min = max;                                      // 设定最小值和最大值为数组中的第一个元素
            bool positiveFlag = true;                           // 设定波为正波标记
            // nowDirection is the slope sign the scan is waiting to flip; a curve that starts
            // above zero waits for a fall first.
            int nowDirection = (data[0] > 0) ? -1 : 1;          // 设定初始符号-1、1
            List<int> changeDirectionArray = new List<int>();   // 变换方向数组
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > max) max = data[i];                    // 寻找数组中最大值
                if (data[i] < min) min = data[i];                    // 寻找数组中最小值
            }
            // A curve whose maximum stays at or below 32 × BaseLineIndex is treated as negative;
            // with index 2 that means a maximum of 64 or less.
            if (max <= 32 * PWImage.BaseLineIndex) positiveFlag = false;       // 根据振幅高低 确定是正波还是负波
            // On a fall the direction flips to 1 and a positive curve keeps index i, the last
            // point before the fall (a local maximum). On a rise it flips to −1 and a negative
            // curve keeps its local minimum.
            for (int i = 0; i < data.Length - 1; i++)
            {
                if ((data[i + 1] - data[i]) * nowDirection > 0)  // 变换方向
                {
                    nowDirection *= -1;     // 反向变更
                    if (nowDirection == 1) { if (positiveFlag) changeDirectionArray.Add(i); }
                    else if (!positiveFlag) changeDirectionArray.Add(i);        // 加入该方向数组
                }
            }

            List<int> result = new List<int>();//结果集合
            // Starts at −100, so any qualifying extremum beyond index 0 is accepted as the first.
            int lastI = -100;
            for (int i = 0; i < changeDirectionArray.Count; i++)
            {
                int x = changeDirectionArray[i];                    // 获取方向数组位置
                int y = data[x];                                         // 获取方向数组中的值
                if (positiveFlag)                                   // 正波还是负波
                {
                    // Keeps extremes within 10 of the maximum, and only when they lie more than
                    // 100 samples after the previous near-maximum, even one that was itself
                    // skipped. Qualifying points at 50, 120 and 260 keep 50 and 260: 120 is only
                    // 70 after 50, yet it still moves the reference.
                    if (max - y < 10)                                // 冒泡累计
                    {
                        if (x - lastI > 100)
                            result.Add(x);
                        lastI = x;
                    }
                }
                else
                {
                    if (y - min < 10) // 冒泡累计
                    {
                        if (x - lastI > 100)
                            result.Add(x);
                        lastI = x;
                    }
                }
            }

            // Needs at least three cycle marks; the middle mark's neighbours bound two cycles, so
            // five marks give cyclePos 2 and use marks 1 and 3.
            if (result.Count > 2)
            {
                int cyclePos = result.Count / 2;
                double specWidth = WaveImage.ActualWidth;
                int peakCount = data.Length;
                double specCurveUnitWidth = specWidth / (double)peakCount;

                //画第一条边界线
                Line line1 = new Line()
                {
                    Stroke = Brushes.Lime,
                    StrokeThickness = 2,
                };
                // Curve index to pixels: a 400-point curve on an 800 px spectrum puts index 150 at
                // x 300.
                double pos = result[cyclePos - 1] * specCurveUnitWidth;//测量框架的X坐标
                double center = WaveImage.ActualHeight * 2;//测量框架的Y坐标
                Point p1 = new Point(pos, center);
                line1.X1 = pos;
                line1.Y1 = 0;
                line1.X2 = pos;
                line1.Y2 = center;

                //画第二条边界线
                double pos2 = result[cyclePos + 1] * specCurveUnitWidth;
                Line line2 = new Line();
                line2.Stroke = Brushes.Lime;
                line2.StrokeThickness = 2;
                line2.X1 = pos2;
                line2.Y1 = 0;
                line2.X2 = pos2;
                line2.Y2 = center;
                Point p2 = new Point(pos2, center);

                // Two anchors are added and the measure deselected; if that completes it, creation
                // ends and the nudge grid takes the viewer's own visibility.
                if (MarkView.CreatingMeasure != null)
                {
                    MarkView.CreatingMeasure.AddAnchor(p1);
                    MarkView.CreatingMeasure.AddAnchor(p2);
                    MarkView.CreatingMeasure.Deselect();
                    if (MarkView.CreatingMeasure.IsCreateYet())
                    {
                        MarkView.CreatingMeasure = null;
                        gridMoves.Visibility = this.Visibility;
                        MarkView?.Draw(MeasureCanvasView);
                    }
                }
            }

            // Runs whether or not two cycles were found.
            AddBloodDiameterEventHandler?.Invoke();
            //血管直径计算
            getVesselDia();
        }

        /// <summary>
        /// Cuts a window of the grey image around the gate centre and asks the native ROI search
        /// for a vessel there. Returns success, an angle and two points relative to the window, or
        /// null when the window is empty or the call throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private (bool, double, int, int, int, int)? GetVesselParams()
        {
            double scale = CDDsc.M_dbScalePixel;
            int lineCount = PWImage.LineCount;

            //成图矩形
            BitmapSource bitMap = (BitmapSource)imageView.Source;
            // CopyPixels with a stride of width × 4 reads four bytes per pixel, so the bitmap must
            // be a 32-bit format.
            byte[] buff = new byte[bitMap.PixelWidth * bitMap.PixelHeight * 4];
            bitMap.CopyPixels(buff, bitMap.PixelWidth * 4, 0);

            //求刻度中点附近的左边区域
            int startPint = (int)(PWImage.rawPW.sampleStart + PWImage.rawPW.sampleVolume / 2d);

            //采样线点
            int linePos = PWImage.rawPW.linePos;

            // The gate centre is mapped with a plain DscMap, then turned by the steer about the
            // top of the line, giving its position along the steered beam.
            USPoint raw_Point = new(linePos, 0);
            USPoint start_Point = CDDsc.DscMap(raw_Point);

            USPoint raw = new(linePos, startPint);
            USPoint realstartpoint = CDDsc.DscMap(raw);
            realstartpoint = rotatePoint(realstartpoint, PWImage.rawPW.steerDegree, start_Point);

            // The window reaches 10 / scale pixels each way from the gate centre: a scale of 0.1
            // gives 100 px, so at most 200 × 200 before clamping and the expand factor.
            int BigWindow = (int)(10 / scale);

            USPoint raw2UPoint = new(realstartpoint.X, realstartpoint.Y - BigWindow);
            int DT1_realStartPoint_y = (int)raw2UPoint.Y;
            raw2UPoint = new(linePos, 0);
            USPoint raw2 = CDDsc.DscMap(raw2UPoint);
            // The top is clamped to where line linePos begins (sample 0).
            if (DT1_realStartPoint_y < raw2.Y)
            {
                DT1_realStartPoint_y = (int)raw2.Y;
            }

            raw2UPoint = new(realstartpoint.X, realstartpoint.Y + BigWindow);
            int DT1_realStartPoint_y2 = (int)raw2UPoint.Y;
            raw2UPoint = new(linePos, 500);
            raw2 = CDDsc.DscMap(raw2UPoint);
            // The bottom is clamped to the mapped point of sample 500 on that line.
            if (DT1_realStartPoint_y2 > raw2.Y)
            {
                DT1_realStartPoint_y2 = (int)raw2.Y;
            }

            USPoint x2UPoint = new USPoint(realstartpoint.X - BigWindow, realstartpoint.Y);
            int DT1_realStartPoint_x = (int)x2UPoint.X;

            x2UPoint = new USPoint(realstartpoint.X + BigWindow, realstartpoint.Y);
            int DT1_realStartPoint_x2 = (int)x2UPoint.X;

            x2UPoint = new USPoint(0, startPint);
            raw2 = CDDsc.DscMap(x2UPoint);
            // Left and right are clamped to the first and last lines at the gate depth.
            if (DT1_realStartPoint_x < raw2.X)
            {
                DT1_realStartPoint_x = (int)raw2.X;
            }

            x2UPoint = new USPoint(lineCount - 1, startPint);
            raw2 = CDDsc.DscMap(x2UPoint);
            if (DT1_realStartPoint_x2 > raw2.X)
            {
                DT1_realStartPoint_x2 = (int)raw2.X;
            }

            // DSC coordinates are divided by GetScaleExpand to reach bitmap pixels; getVesselDia
            // multiplies the results back.
            DT1_realStartPoint_x = (int)(DT1_realStartPoint_x / CDDsc.GetScaleExpand());
            DT1_realStartPoint_x2 = (int)(DT1_realStartPoint_x2 / CDDsc.GetScaleExpand());
            DT1_realStartPoint_y = (int)(DT1_realStartPoint_y / CDDsc.GetScaleExpand());
            DT1_realStartPoint_y2 = (int)(DT1_realStartPoint_y2 / CDDsc.GetScaleExpand());

            realstartpoint.X = realstartpoint.X / CDDsc.GetScaleExpand();
            realstartpoint.Y = realstartpoint.Y / CDDsc.GetScaleExpand();

            int windowWidth = DT1_realStartPoint_x2 - DT1_realStartPoint_x;//大框的长度
            int windowHeight = DT1_realStartPoint_y2 - DT1_realStartPoint_y;//大框的宽度
            // Seed point inside the window: x is pulled back in (to width − 2 or 1), while y is
            // not adjusted.
            int x1 = (int)(realstartpoint.X - DT1_realStartPoint_x);
            int y1 = (int)(realstartpoint.Y - DT1_realStartPoint_y);
            if (x1 >= windowWidth) x1 = windowWidth - 2;//切了大框的右边
            if (x1 < 0) x1 = 1;//切了大框的左边

            int W = bitMap.PixelWidth;
            //*********************大框的总数据量
            if (windowWidth <= 0 || windowHeight <= 0)
            {
                return null;
            }

            // One byte per pixel, rows top to bottom: a window spanning x 40..240 and y 10..210
            // copies 200 × 200 = 40000 bytes.
            byte[] data = new byte[windowWidth * windowHeight];
            int temp = 0;

            for (int i = DT1_realStartPoint_y; i < DT1_realStartPoint_y2; i++)
            {
                for (int j = DT1_realStartPoint_x; j < DT1_realStartPoint_x2; j++)
                {
                    // Takes the first of each pixel's four bytes as the grey value.
                    int tt = buff[i * W * 4 + 4 * j];
                    data[temp] = (byte)tt;
                    temp++;
                }
            }

            float angle = 0;
            int sX1 = 0, sY1 = 0, sX2 = 0, sY2 = 0;

            bool isSuccess = false;
            try
            {
                // A static lock shared by every viewer keeps native ROI calls from overlapping.
                lock (ROILock)
                {
                    isSuccess = USTools.VFCalcCore.SetROI(data, windowWidth, windowHeight,
                        x1, y1, ref angle, ref sX1, ref sY1, ref sX2, ref sY2);
                }
            }
            catch (Exception)
            {
                // Any exception from the native call yields null.
                return null;
            }
            return (isSuccess, angle, sX1, sY1, sX2, sY2);
        }


        /// <summary>
        /// Places the vessel-diameter anchors from GetVesselParams' result or, when nothing is
        /// found, a default pair at the gate centre. It then stores the vessel angle relative to
        /// the beam in rawPW.angle and redraws the gate.
        /// </summary>
        private void getVesselDia()
        {
            double scale = CDDsc.M_dbScalePixel;
            int lineCount = PWImage.LineCount;

            //求刻度中点附近的左边区域
            int startPint = (int)(PWImage.rawPW.sampleStart + (PWImage.rawPW.sampleVolume / 2d));

            //采样线点
            int linePos = PWImage.rawPW.linePos;

            USPoint raw_Point = new(linePos, 0);
            USPoint start_Point = CDDsc.DscMap(raw_Point);

            USPoint raw = new(linePos, startPint);
            USPoint realstartpoint = CDDsc.DscMap(raw);
            // Repeats GetVesselParams' window geometry to get the window's top-left corner (tp3,
            // tp); the two calculations must stay identical or the found points land offset.
            realstartpoint = rotatePoint(realstartpoint, PWImage.rawPW.steerDegree, start_Point);

            int BigWindow = (int)(10 / scale);//X  稍微不同点的设计10mm

            USPoint raw2UPoint = new(realstartpoint.X, realstartpoint.Y - BigWindow);         //设计小框从中间点向上延伸10mm，再向下延伸10mm
            int tp = (int)raw2UPoint.Y;
            raw2UPoint = new(linePos, 0);

            USPoint raw2 = CDDsc.DscMap(raw2UPoint);
            if (tp < raw2.Y)
            {
                tp = (int)raw2.Y;
            }

            raw2UPoint = new(realstartpoint.X, realstartpoint.Y + BigWindow);
            int tp2 = (int)raw2UPoint.Y;
            raw2UPoint = new(linePos, 500);
            raw2 = CDDsc.DscMap(raw2UPoint);
            if (tp2 > raw2.Y)
            {
                tp2 = (int)raw2.Y;
            }

            USPoint x2UPoint = new(realstartpoint.X - BigWindow, realstartpoint.Y);
            int tp3 = (int)x2UPoint.X;

            x2UPoint = new USPoint(realstartpoint.X + BigWindow, realstartpoint.Y);
            int tp4 = (int)x2UPoint.X;

            x2UPoint = new USPoint(0, startPint);
            raw2 = CDDsc.DscMap(x2UPoint);
            if (tp3 < raw2.X)
            {
                tp3 = (int)raw2.X;
            }

            x2UPoint = new USPoint(lineCount - 1, startPint);
            raw2 = CDDsc.DscMap(x2UPoint);
            if (tp4 > raw2.X)
            {
                tp4 = (int)raw2.X;
            }

            tp3 = (int)(tp3 / CDDsc.GetScaleExpand());
            tp4 = (int)(tp4 / CDDsc.GetScaleExpand());
            tp = (int)(tp / CDDsc.GetScaleExpand());
            tp2 = (int)(tp2 / CDDsc.GetScaleExpand());

            realstartpoint.X = realstartpoint.X / CDDsc.GetScaleExpand();
            realstartpoint.Y = realstartpoint.Y / CDDsc.GetScaleExpand();


            #region wav图像
            // The returned points are relative to that window in reduced pixels. Adding tp3/tp and
            // multiplying by GetScaleExpand brings them back to canvas coordinates: sX 30 with tp3
            // 40 and expand 2 gives 140.
            var results = GetVesselParams();

            double angle = 0;
            USPoint raw1Point;
            USPoint raw2Point;
            // A null result and an unsuccessful search both take the default branch.
            if (results != null && results.Value.Item1)
            {
                var (isSuccess, _angle, _sX1, _sY1, _sX2, _sY2) = results.Value;

                //更新点位置-相对成图矩形
                int sX1 = (int)((_sX1 + tp3) * CDDsc.GetScaleExpand());
                int sY1 = (int)((_sY1 + tp) * CDDsc.GetScaleExpand());
                int sX2 = (int)((_sX2 + tp3) * CDDsc.GetScaleExpand());
                int sY2 = (int)((_sY2 + tp) * CDDsc.GetScaleExpand());

                raw1Point = new USPoint(sX1, sY1);
                raw2Point = new USPoint(sX2, sY2);
                angle = _angle;
            }
            else
            {
                //未找到血管时，在取样门中心放置默认的2.5mm直径
                double halfLength = 2.5 / scale;
                // The half length in pixels comes from the scale (scale 0.1 gives 25); the second
                // point sits two lines left of the first.
                int centerLine = PWImage.rawPW.linePos;
                int centerSample = (int)((PWImage.rawPW.sampleStart + PWImage.rawPW.sampleEnd) / 2f);
                raw1Point = new USPoint(centerLine, centerSample - halfLength);
                raw2Point = new USPoint(centerLine - 2, centerSample + halfLength);
                raw1Point = CDDsc.SteerDscMap(raw1Point, PWImage.rawPW.steerDegree);
                raw2Point = CDDsc.SteerDscMap(raw2Point, PWImage.rawPW.steerDegree);
            }

            #endregion

            Point p1 = new Point(raw1Point.X, raw1Point.Y);
            Point p2 = new Point(raw2Point.X, raw2Point.Y);
            // Anchors go only into a measure still under construction; the vessel angle is set
            // only when these two anchors complete a USMeasurePWVesselDia.
            if (MarkView.CreatingMeasure != null)
            {
                MarkView.CreatingMeasure.AddAnchor(p1);
                MarkView.CreatingMeasure.AddAnchor(p2);
                MarkView.CreatingMeasure.Deselect();
                if (MarkView.CreatingMeasure.IsCreateYet())
                {
                    if (MarkView.CreatingMeasure is USMeasurePWVesselDia measurePWVesselDia)
                        measurePWVesselDia.SetVesselAngle(angle);
                    MarkView.CreatingMeasure.Deselect();
                    MarkView.CreatingMeasure = null;

                    MarkView?.Draw(MeasureCanvasView);

                    gridMoves.Visibility = Visibility.Hidden;
                }
            }
            // Angle of p1→p2 minus the steer, folded into −90..90 by atan(tan): p1 (100,100), p2
            // (110,120) and steer 10 give 63.4 − 10 = 53.4, stored as 53; a raw 120° becomes −60.
            double vesselAngle = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X) / Math.PI * 180;
            double _temp_angle = vesselAngle - steer;
            _temp_angle = (_temp_angle / 180) * Math.PI;
            _temp_angle = Math.Tan(_temp_angle);
            _temp_angle = Math.Atan(_temp_angle);
            _temp_angle = (_temp_angle / Math.PI) * 180;
            // Written into the frame itself, so DrawContainerLine, DrawWaveTick and later
            // CreatMark scales pick it up.
            PWImage.rawPW.angle = (int)_temp_angle;

            // Redraws the gate and angle line, and the scale too when the new angle differs from
            // the last one drawn.
            DrawContainerLine(PWImage);
        }

        /*
         功能：双击患者ID时提取PW谱线并自动绘制测量
         参数：无
         返回值：无
         */
        private void UserIdLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Starts GetPWCurveImage without awaiting it.
            try
            {
                GetPWCurveImage();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString());
            }

        }

        public void CorrectAngle()
        {
            // Needs a successful ROI search and a probe; otherwise it does nothing.
            var results = GetVesselParams();
            if (!results.HasValue || !results.Value.Item1 || OperateProbe == null)
            {
                return;
            }
            var (isSuccess, angle, sX1, sY1, sX2, sY2) = results.Value;

            int num = 0;
            USPoint raw1Point = new USPoint(sX1, sY1);
            USPoint raw2Point = new USPoint(sX2, sY2);

            Point p1 = new Point(raw1Point.X, raw1Point.Y);
            Point p2 = new Point(raw2Point.X, raw2Point.Y);

            // Window-relative points share one offset and one scale, so their direction matches
            // that in the image. The beam-relative angle is folded into −90..90 and the steer
            // subtracted again: vessel 63.4° with steer 10 gives 53.4 − 10 = 43.
            num = (int)((Math.Atan(Math.Tan((Math.Atan2(p2.Y - p1.Y, p2.X - p1.X) / Math.PI * 180 - steer) / 180 * Math.PI)) / Math.PI * 180) - steer);
            // A disconnected probe receives nothing, even though the angle was computed.
            if (OperateProbe.IsConnected != true)
            {
                return;
            }

            // Clamped to ±85 before it reaches the probe.
            num = LimitAngle(num);
            
            OperateProbe.SetBDAngle(num);
        }

        #region 色彩区域标记

        private void PutColorImage(TorriLin.OldUSKit.EVRELIOColorExImage colorExImage)
        {
            // Kept in a public field for later readers.
            this.colorExImage = colorExImage;
            // Formats F0 with one decimal and a literal suffix, so 2.5 shows as CF：2.5Mhz.
            BCF0Label.Content = "CF：" + colorExImage.RawColor.F0.ToString("0.0Mhz");

            var DSCPW = CDDsc;  //得到全部色彩的图像 （不用名称追溯来源，是因为这个图像来源有变化风险）
            DSCPW.DscColorExImage(colorExImage);
            colorimage.Source = CDDsc.DscColorExImage(colorExImage)?.ToBitmapSource();

            // The colour box bounds from RawColor are cached before the rectangle is drawn from
            // them.
            colorLineStart = colorExImage.RawColor.LineStart;
            colorLineEnd = colorExImage.RawColor.LineEnd;
            colorSampleStart = colorExImage.RawColor.SampleStart;
            colorSampleEnd = colorExImage.RawColor.SampleEnd;
            DrawColorSampleRectangle(colorLineStart, colorLineEnd, colorSampleStart, colorSampleEnd);
        }
        #endregion

        /// <summary>
        /// Builds the outline p1 → p2 → p3 → p4 → p1 into the shared path. With isliner true every
        /// edge is straight; otherwise p2→p3 is an arc of radius r2 and p4→p1 an arc of radius r1,
        /// both swept one way when deadregion is negative and the other way otherwise.
        /// </summary>
        public void DrawPath(System.Windows.Controls.Canvas canvas, System.Windows.Point p1, System.Windows.Point p2, System.Windows.Point p3, System.Windows.Point p4, double r1, double r2, bool isliner, double deadregion)
        {
            PathGeometry g = new PathGeometry();

            PathFigureCollection fc = new PathFigureCollection();

            PathSegmentCollection sc = new PathSegmentCollection();

            // The figure starts at p1 and its first segment also goes to p1, a zero-length line.
            sc.Add(new LineSegment(p1, true));//线
            sc.Add(new LineSegment(p2, true));//线
            var node = CDDsc.GetCenterPoint();

            if (!isliner)
            {
                if (deadregion < 0)
                {
                    sc.Add(new ArcSegment(p3, new System.Windows.Size(r2, r2), 0, false, SweepDirection.Clockwise, true));
                }
                else
                {
                    sc.Add(new ArcSegment(p3, new System.Windows.Size(r2, r2), 0, false, SweepDirection.Counterclockwise, true));
                }
            }
            else
            {
                sc.Add(new LineSegment(p3, true));
            }

            sc.Add(new LineSegment(p4, true));

            if (!isliner)
            {
                if (deadregion < 0)
                {
                    sc.Add(new ArcSegment(p1, new System.Windows.Size(r1, r1), 0, false, SweepDirection.Counterclockwise, true));
                }
                else
                {
                    sc.Add(new ArcSegment(p1, new System.Windows.Size(r1, r1), 0, false, SweepDirection.Clockwise, true));
                }
            }
            else
            {
                sc.Add(new LineSegment(p1, true));
            }

            // The figure is left open but ends back at p1.
            PathFigure f = new PathFigure(p1, sc, false);
            fc.Add(f);
            g.Figures = fc;
            this.path.Data = g;

            // The same Path instance is reused, so it is added once and only its geometry changes.
            if (!canvas.Children.Contains(path))
            {
                canvas.Children.Add(path);
            }
        }

        //可以移动的矩形
        private void DrawSizablerectangle(System.Windows.Controls.Canvas canvas, bool visible, System.Windows.Point point1, System.Windows.Point point2, System.Windows.Point point3, System.Windows.Point point4)
        {
            // Centres the resize handle on point3 and adds it to the canvas the first time.
            Canvas.SetLeft(this.rectangle3, point3.X - this.rectangle3.Width / 2);
            Canvas.SetTop(this.rectangle3, point3.Y - this.rectangle3.Height / 2);

            if (!canvas.Children.Contains(rectangle3))
            {
                canvas.Children.Add(rectangle3);
            }
        }
    }
}
