/*
 * Hosts the singleton colour/PW viewer: it binds patient and preset data, owns the scan-conversion
 * accessor CDDsc and receives frames through SetRawImage. A PW frame becomes PWImage and redraws
 * the gate overlay (DrawContainerLine), the converted image and the velocity and time scales
 * (DrawWaveTick plus a second pass in SetRawImage), then feeds the audio helper; a colour frame
 * goes to PutColorImage. DrawWaveTick caches the PW parameters it last drew and publishes the
 * velocity limit in PWCurveHelper.ResolutionRatio, which SetRawImage then reads for TAMAX scales.
 * In live view the MovePoint handlers drag the sampling gate on the probe, switching to colour
 * mode on press and back to PW on release.
 */
using TorriLin.OldUSKit;
using FenvoDex.ExtensionMethods;
using FenvoDex.Model;
using FenvoDex.USMeasures;
using FenvoDex.USViewers;
using FenvoDex.Utils;
using FenvoDex.wirelessusg3;
using FenvoDex.wirelessusg3.USBloodMeasures;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using USModels;
using Path = System.Windows.Shapes.Path;

namespace FenvoDex
{
    /// <summary>
    /// USCDExViewer.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class USCDExViewer : USViewer
    {
        /// <summary>
        /// Single shared viewer, created on demand by GetInstance.
        /// </summary>
        protected static USCDExViewer instance = null;

        /// <summary>
        /// Static, so native curve and ROI calls are serialised across all instances.
        /// </summary>
        private static object GetCurveImage_Lock = new object();
        private static object ROILock = new object();

        /// <summary>
        /// Private so GetInstance is the only way to obtain the viewer.
        /// </summary>
        private USCDExViewer()
        {
            InitializeComponent();
            // Changes to the biopsy flip settings reapply the mirror transforms.
            Model.Biopsy.GetInstance().UpdateViewer += UpdateBiopsy;

            //以下为患者数据的绑定
            UserIdLabel.SetBinding(ContentProperty, new Binding { Source = Model.Patient.GetInstance(), Path = new PropertyPath("UserId") });
            // The bindings follow the shared patient and preset objects, so their changes appear
            // without further code.
            UserNameLabel.SetBinding(ContentProperty, new Binding { Source = Model.Patient.GetInstance(), Path = new PropertyPath("Name") });
            GenderLabel.SetBinding(ContentProperty, new Binding { Source = Model.Patient.GetInstance(), Path = new PropertyPath("Gender") });
            AgeLabel.SetBinding(ContentProperty, new Binding { Source = Model.Patient.GetInstance(), Path = new PropertyPath("Age") });

            PatientStackpanel.SetBinding(VisibilityProperty, new Binding { Source = Model.Preset.GetInstance(), Path = new PropertyPath("PatientVisible") });



            InfoStackpanel.SetBinding(VisibilityProperty, new Binding { Source = Model.Preset.GetInstance(), Path = new PropertyPath("InfoVisible") });
            InfoStackpanel.SetBinding(OpacityProperty, new Binding { Source = Model.Preset.GetInstance(), Path = new PropertyPath("StackpanelOpacity") });

            StateLabel.Content = Properties.Resources.StateLive;

            // Overlay lines are added to CanvasImage once and afterwards only moved.
            if (!CanvasImage.Children.Contains(MoveLineUp))
            {
                CanvasImage.Children.Add(MoveLineUp);
            }
            if (!CanvasImage.Children.Contains(MoveLineDown))
            {
                CanvasImage.Children.Add(MoveLineDown);
            }
            if (!CanvasImage.Children.Contains(containerLineUp))
            {
                CanvasImage.Children.Add(containerLineUp);
            }
            if (!CanvasImage.Children.Contains(containerLineDown))
            {
                CanvasImage.Children.Add(containerLineDown);
            }
            if (!CanvasImage.Children.Contains(angleLine))
            {
                CanvasImage.Children.Add(angleLine);
            }

            // Gate dragging listens on CanvasImage itself.
            CanvasImage.MouseDown += MovePoint_MouseDown;
            CanvasImage.MouseMove += MovePoint_MouseMove;
            CanvasImage.MouseUp += MovePoint_MouseUp;
            // Exposes MeasureCanvasView and gridMoves through the base class's MeasureCanvas and
            // MeasureMoveGrid.
            MeasureCanvas = MeasureCanvasView;
            MeasureMoveGrid = gridMoves;
        }

        /// <summary>
        /// Every read resizes the shared converter to CanvasImage, so readers see the current
        /// layout. Before layout (size 0 or NaN) the instance comes back with its previous size.
        /// </summary>
        public OldUSKit.USDSC.USDSCor CDDsc
        {
            get
            {
                double width = this.CanvasImage.ActualWidth;
                double height = this.CanvasImage.ActualHeight;
                var ret = OldUSKit.USDSC.USDSCor.GetInstance();
                if (width <= 0 || height <= 0 || double.IsNaN(width) || double.IsNaN(height)) return ret;      //接受数据时，为0直接返回
                ret.SetDestSize(width, height);
                return ret;
            }
        }

        /// <summary>
        /// The first call creates the viewer; as a WPF control it belongs to the thread that makes
        /// that call.
        /// </summary>
        public static USCDExViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USCDExViewer();
            }
            return instance;
        }

        /*
         功能：按穿刺架的翻转设置翻转图像及标尺
         参数：无
         返回值：无
         */
        private void UpdateBiopsy()
        {
            bool horizontalRevert = Model.Biopsy.GetInstance().HorizontalRevert;
            bool verticalRevert = Model.Biopsy.GetInstance().VerticalRevert;

            // One mirror about BaseSizeCanvas' centre is shared by the image and overlay layers so
            // they flip together; −1 on an axis mirrors that axis.
            ScaleTransform imageTransform = new ScaleTransform(horizontalRevert ? -1 : 1, verticalRevert ? -1 : 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
            imageView.RenderTransform = imageTransform;
            GreenPointCanvas.RenderTransform = imageTransform;
            CanvasImage.RenderTransform = imageTransform;
            ColorCanvas.RenderTransform = imageTransform;
            colorimage.RenderTransform = imageTransform;

            // The ruler flips only vertically, about its own centre, so its depth marks follow a
            // vertical flip.
            ScaleTransform rulerTransform = new ScaleTransform(1, verticalRevert ? -1 : 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
            CanvasRuler.RenderTransform = rulerTransform;
        }

        public override void UpdateCount(int index, int count)
        {
            // The index is zero-based: showing the first image resets the scratch buffer, and the
            // label is one-based, so index 2 of 10 shows 3/10.
            if (index == 0) rectangelimage = new byte[512 * lineCount * 4];

            int newindex = index + 1;
            CurrentImageIndex = newindex;

            ImageCountLabel.Content = newindex.ToString() + "/" + count.ToString();
        }

        /*
         功能：测量图像显示参数并更新界面按钮样式
         参数：freeze--测量图像显示状态（已保存、冻结、实时或回放）
         返回值：无
         */

        public override void UpdateState(ViewerState freeze)
        {
            // Unknown is shown as a saved image and returns before the other state handling.
            if (freeze == ViewerState.Unknown)
            {
                Panel.SetZIndex(MeasureCanvasView, 100);
                StateLabel.Content = Properties.Resources.SavedImage;
                return;
            }
            else if (freeze == ViewerState.Live) Panel.SetZIndex(MeasureCanvasView, -100);
            else Panel.SetZIndex(MeasureCanvasView, 100);

            if (freeze == ViewerState.Freeze)
            {
                StateLabel.Content = Properties.Resources.StateFreeze;
            }
            else if (freeze == ViewerState.Live)
            {
                // Going live drops all marks and clears the measure canvas.
                MarkView.TheMarkGroup = null;
                Clear(MeasureCanvasView);
                StateLabel.Content = Properties.Resources.StateLive;
            }
            else
            {
                StateLabel.Content = Properties.Resources.StateReplay;
            }
        }

        /*
         功能：判断两个字节数组是否相等
         参数：lastArray--一个字节数组对象
             currentArray--另一个字节数组对象
         返回值：相等返回true,否则返回false。
         */
        bool IsByteArrayEqual(byte[] lastArray, byte[] currentArray, double wid, double hei)
        {
            // A null array on either side counts as different.
            if (lastArray == null) return false;
            if (currentArray == null) return false;

            // A changed width or height records the new value and reports a difference, so the
            // next call with the same size can match.
            if (lastWidth != wid)
            {
                lastWidth = wid;
                return false;
            }

            if (lastHeight != hei)
            {
                lastHeight = hei;
                return false;
            }

            if (lastArray.Length != currentArray.Length) return false;

            // Compares only every 32nd byte: for 100 bytes it checks indexes 0, 32, 64 and 96.
            for (int i = 0; i < lastArray.Length; i += 32)
            {
                if (lastArray[i] != currentArray[i])
                {
                    return false;
                }
            }

            return true;
        }

        /*
        功能：将图像绘制到指定的绘图画面
        参数：drawingContext--绘图画面（绘图上下文）
        返回值：无
        */
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Each render pass feeds the last frame to SetRawImage again.
            base.OnRender(drawingContext);
            SetRawImage(generalImage);
        }


        #region SetRawImage

        /*
        功能：对原始图像数据进行增益调整、动态范围调整、灰度调整，并将其显示到测量图像显示画面
        参数：usRawImage--原始图像数据
        返回值：无
        */
        [HandleProcessCorruptedStateExceptions]
        public override async void SetRawImage(EVRELIORawImage usRawImage)
        {
            // 当全局滤波图像不生成结束时，弹层会异常点
            await Task.Run(WaitForImageScreenLayout);
            // Both waits run WaitForImageScreenLayout on a pool thread until imageScreen has a
            // width. After them the method resumes on the calling context, which is why the UI
            // updates below check Dispatcher access.
            await Task.Run(WaitForImageScreenLayout);

            #region Aquisondata
            // PW frames are drawn in full; colour frames (after Change2ColorMode) draw their overlay
            // and colour box. Any other image type leaves the display as it was.
            if (usRawImage is SUSPWExImage pw)
            {
                // Stored first so the size, angle and measure code all draw from this frame.
                PWImage = pw;
                #region MyRegion

                // Updates the gate overlay and, if the PW parameters changed, the scale and the
                // PWCurveHelper.ResolutionRatio that the TAMAX loop below reads.
                DrawContainerLine(pw);

                // The filter receives the previous frame, generalImage, which is replaced only
                // after this call.
                OldUSKit.USDSC.USDSCor dsc2 = CDDsc;
                NKImageMetaBGRA img;

                //根据当前B超图像实际的宽度和高度对图像缩放
                img = dsc2.DscPWImage(pw, UltrasoundFilter.BmimanImageFilter(pw, generalImage));
                generalImage = pw;
                
                //将图像显示到测量图像显示画面
                // The Invoke branch lets this path run if it is ever entered off the UI thread.
                // Every WaveCanvas addition below repeats the same check.
                if (Dispatcher.CheckAccess())
                {
                    this.imageView.Source = img.ToBitmapSource();
                }
                else
                {
                    this.Dispatcher.Invoke(()=> {
                        this.imageView.Source = img.ToBitmapSource();
                    });
                }

                #endregion

                #region MyRegion

                // Here TAMAX measures get the velocity limit itself as their scale, not the
                // per-pixel value that UpdateCorrectingAngle gives them.
                foreach (var item in MarkView.MeasureList)
                {
                    USMeasureTAMAX measure_TAMax = item as USMeasureTAMAX;
                    if (measure_TAMax != null)
                    {
                        measure_TAMax.SetScale(PWCurveHelper.ResolutionRatio);
                    }
                }


                foreach (var item in MarkView.MeasureList)
                {
                    USMeasureTAMAX measure_TAMax = item as USMeasureTAMAX;
                    if (measure_TAMax != null)
                    {
                        measure_TAMax.DrawResult(MeasureCanvasView);
                    }
                }
                #endregion

                #region 获取PW谱线

                // The spectrum image leaves room for the velocity ruler.
                WaveImage.Width = WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
                int Spectrum_Width = pw.rawPW.GetWaveBitmap(PWImage.BaseLineIndex).PixelWidth;
                int WidthofCanvas = (int)(WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH);
                // The height is split into quarters; BaseLineIndex picks the quarter line that
                // holds the zero baseline.
                int Height_of_1part = (int)(WaveCanvas.ActualHeight / 4);
                int Height_of_4part = (int)(WaveCanvas.ActualHeight);
                int Center_height_of_input_wave = (int)(Height_of_1part * PWImage.BaseLineIndex);

                // Rebuilds the wave canvas scale so the lines and labels below are added to a fresh set.
                DrawWaveTick(WaveCanvas, pw, true);

                //绘制第二条水平基线
                Line horizontalLine = new Line();
                horizontalLine.X1 = 0;
                horizontalLine.X2 = WidthofCanvas + 40;
                horizontalLine.Y1 = Height_of_1part * pw.BaseLineIndex;
                horizontalLine.Y2 = Height_of_1part * pw.BaseLineIndex;
                horizontalLine.Stroke = Brushes.White;
                horizontalLine.StrokeThickness = 2;
                
                if (Dispatcher.CheckAccess())
                {
                    WaveCanvas.Children.Add(horizontalLine);
                }
                else
                {
                    this.Dispatcher.Invoke(() => {
                        WaveCanvas.Children.Add(horizontalLine);
                    });
                }

                //绘制刻度
                Label unit = new Label();
                unit.FontWeight = FontWeights.Light;
                unit.FontSize = 14;
                unit.Content = "cm/s";
                unit.Foreground = Brushes.White;
                Canvas.SetTop(unit, Height_of_1part * pw.BaseLineIndex - 24);
                Canvas.SetLeft(unit, WidthofCanvas + 40);

                if (Dispatcher.CheckAccess())
                {
                    WaveCanvas.Children.Add(unit);
                }
                else
                {
                    this.Dispatcher.Invoke(() => {
                        WaveCanvas.Children.Add(unit);
                    });
                }

                // Ticks use ResolutionRatio, the velocity limit stored by DrawWaveTick, over half
                // the height.
                double Height_of_canvas = WaveCanvas.ActualHeight / 2;
                double velocityRange = PWCurveHelper.ResolutionRatio;
                double scale = Height_of_canvas / velocityRange;

                double tickpointspace = 10;
                double tickpiont_cmspace = 5;

                // Same step choice as in UpdateCorrectingAngle, using the wider table that goes up
                // to 800.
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
                if (velocityRange > 600)
                {
                    tickpiont_cmspace = tickpointspace = ((int)velocityRange / 100) * 100;
                    tickpiont_cmspace /= 4;
                }

                double CenterupVerticalLine_x = WidthofCanvas + 30;
                double CenterY = Height_of_1part * pw.BaseLineIndex;
                double Varymin = velocityRange * (pw.BaseLineIndex / 4f) * 2;
                double Varymax = velocityRange * (1 - pw.BaseLineIndex / 4f) * 2;

                double Marklengthlong = Varymin / tickpointspace;

                // Here the mirrored downward minor tick is bounds-checked too; when it falls
                // outside, continue skips only the rest of that iteration.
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

                    if (Dispatcher.CheckAccess())
                    {
                        WaveCanvas.Children.Add(verticalLine_Up);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => {
                            WaveCanvas.Children.Add(verticalLine_Up);
                        });
                    }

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

                    if (Dispatcher.CheckAccess())
                    {
                        WaveCanvas.Children.Add(verticalLine_Down);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => {
                            WaveCanvas.Children.Add(verticalLine_Down);
                        });
                    }
                }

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

                    if (Dispatcher.CheckAccess())
                    {
                        WaveCanvas.Children.Add(verticalLine_Down);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => {
                            WaveCanvas.Children.Add(verticalLine_Down);
                        });
                    }
                }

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

                    if (Dispatcher.CheckAccess())
                    {
                        WaveCanvas.Children.Add(verticalLine_Up);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => {
                            WaveCanvas.Children.Add(verticalLine_Up);
                        });
                    }

                    Label unit_up = new Label();
                    unit_up.FontWeight = FontWeights.Light;
                    unit_up.FontSize = 14;
                    unit_up.Content = ((int)(n * tickpointspace)).ToString();
                    unit_up.Foreground = Brushes.White;
                    Canvas.SetLeft(unit_up, CenterupVerticalLine_x + 20);
                    Canvas.SetTop(unit_up, CenterY - tickY - 14);

                    if (Dispatcher.CheckAccess())
                    {
                        WaveCanvas.Children.Add(unit_up);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => {
                            WaveCanvas.Children.Add(unit_up);
                        });
                    }
                }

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

                    if (Dispatcher.CheckAccess())
                    {
                        WaveCanvas.Children.Add(verticalLine_Down);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => {
                            WaveCanvas.Children.Add(verticalLine_Down);
                        });
                    }

                    Label unit_down = new Label();
                    unit_down.FontWeight = FontWeights.Light;
                    unit_down.FontSize = 14;
                    unit_down.Content = ((int)(-n * tickpointspace)).ToString();
                    unit_down.Foreground = Brushes.White;
                    Canvas.SetLeft(unit_down, CenterupVerticalLine_x + 20);
                    Canvas.SetTop(unit_down, CenterY + tickY - 14);

                    if (Dispatcher.CheckAccess())
                    {
                        WaveCanvas.Children.Add(unit_down);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => {
                            WaveCanvas.Children.Add(unit_down);
                        });
                    }
                }


                double Width_of_Canvas = WidthofCanvas;
                double Width_of_PW_waveData = Spectrum_Width;
                double timeScale = Width_of_Canvas / Width_of_PW_waveData;
                double time_tickpointspace = 5;

                double pwWavePRF = pw.rawPW.wavePRF;
                double time_sum = (1d / time_tickpointspace) * pwWavePRF;
                double timeScaleStep = Spectrum_Width / time_sum;

                Line horizontalLine1 = new Line();
                horizontalLine1.X1 = 0;
                horizontalLine1.X2 = WidthofCanvas;
                horizontalLine1.Y1 = horizontalLine1.Y2 = Height_of_4part;
                horizontalLine1.Stroke = Brushes.White;
                horizontalLine1.StrokeThickness = 1;

                if (Dispatcher.CheckAccess())
                {
                    WaveCanvas.Children.Add(horizontalLine1);
                }
                else
                {
                    this.Dispatcher.Invoke(() => {
                        WaveCanvas.Children.Add(horizontalLine1);
                    });
                }

                //绘制X轴的时间刻度
                for (int n = 0; n < time_sum; n++)
                {
                    // Here ticks are 5 × timeScaleStep px apart and n runs up to time_sum: wavePRF
                    // 200 and 400 columns give time_sum 40 and timeScaleStep 10, so 40 ticks every
                    // 50 px leftward from the right edge.
                    double tickX = WidthofCanvas - n * time_tickpointspace * timeScaleStep;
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

                    if (Dispatcher.CheckAccess())
                    {
                        WaveCanvas.Children.Add(time_line);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => {
                            WaveCanvas.Children.Add(time_line);
                        });
                    }
                }
                #endregion

                //生成并显示音频数据
                if (TraceOpenSound == false && (App.usService == null || App.usService.IsBmMode == false))
                {
                    // Audio is fed only when TraceOpenSound is off and the service is absent or
                    // its IsBmMode is false.
                    PWThreadHelper.OnPWUpdate(pw.rawPW.pwWaveData);
                }
            }
            else if (usRawImage is EVRELIOColorExImage colorEx)
            {
                // A colour frame becomes the frame OnRender feeds back in.
                generalImage = colorEx;
                PutColorImage(colorEx);
            }
            #endregion
        }

        /*
        功能：等待图像区域完成布局（宽度大于0）
        参数：无
        返回值：无
        */
        private void WaitForImageScreenLayout()
        {
            // Blocks its pool thread, checking every millisecond, until imageScreen reports a
            // width; there is no timeout.
            while (true)
            {
                if (imageScreen.ActualWidth > 0)
                {
                    return;
                }
                Thread.Sleep(1);
            }
        }

        #endregion

        #region ContainerLine
        /// <summary>
        /// Positions the sampling line, gate ticks and angle line for a PW frame, and caches
        /// linePos, steer, sampleStart and sampleEnd in fields for the other overlay code.
        /// </summary>
        private void DrawContainerLine(SUSPWExImage currentPWImage)
        {
            // Refreshes the scale only if a PW parameter changed.
            DrawWaveTick(WaveCanvas, currentPWImage);

            OldUSKit.USDSC.USDSCor dsc = CDDsc;

            linePos = currentPWImage.rawPW.linePos;
            int maxY = currentPWImage.SampleCount;
            steer = currentPWImage.rawPW.steerDegree;
            sampleStart = currentPWImage.rawPW.sampleStart;
            sampleEnd = currentPWImage.rawPW.sampleEnd;

            // Four raw points on the line: depth 0, the full sample count, and the gate start and
            // end. The line is drawn above and below the gate, leaving the gate itself open.
            USPoint uspointUp1 = new USPoint(linePos, 0);
            USPoint uspointDown1 = new USPoint(linePos, maxY);
            USPoint uspointUp2 = new USPoint(linePos, sampleStart);
            USPoint uspointDown2 = new USPoint(linePos, sampleEnd);

            USPoint dscpointUp1 = dsc.SteerDscMap(uspointUp1, steer);
            USPoint dscpointDown1 = dsc.SteerDscMap(uspointDown1, steer);
            USPoint dscpointUp2 = dsc.SteerDscMap(uspointUp2, steer);
            USPoint dscpointDown2 = dsc.SteerDscMap(uspointDown2, steer);

            MoveLineUp.X1 = dscpointUp1.X;
            MoveLineUp.Y1 = dscpointUp1.Y;
            MoveLineUp.X2 = dscpointUp2.X;
            MoveLineUp.Y2 = dscpointUp2.Y;

            MoveLineDown.X1 = dscpointDown2.X;
            MoveLineDown.Y1 = dscpointDown2.Y;
            MoveLineDown.X2 = dscpointDown1.X;
            MoveLineDown.Y2 = dscpointDown1.Y;

            // Gate ticks span four lines either side. They are mapped unsteered, then turned by
            // the steer about the top of the line so they lie across the steered beam.
            USPoint raw_cUp1 = new USPoint(linePos - 4, sampleStart);
            USPoint raw_cUp2 = new USPoint(linePos + 4, sampleStart);
            USPoint raw_cDown1 = new USPoint(linePos - 4, sampleEnd);
            USPoint raw_cDown2 = new USPoint(linePos + 4, sampleEnd);
            USPoint img_l1 = dsc.SteerDscMap(raw_cUp1, 0);
            USPoint img_l2 = dsc.SteerDscMap(raw_cUp2, 0);
            USPoint img_l3 = dsc.SteerDscMap(raw_cDown1, 0);
            USPoint img_l4 = dsc.SteerDscMap(raw_cDown2, 0);
            img_l1 = rotatePoint(img_l1, steer, dscpointUp1);
            img_l2 = rotatePoint(img_l2, steer, dscpointUp1);
            img_l3 = rotatePoint(img_l3, steer, dscpointUp1);
            img_l4 = rotatePoint(img_l4, steer, dscpointUp1);
            containerLineUp.X1 = img_l1.X;
            containerLineUp.Y1 = img_l1.Y;
            containerLineUp.X2 = img_l2.X;
            containerLineUp.Y2 = img_l2.Y;

            containerLineDown.X1 = img_l3.X;
            containerLineDown.Y1 = img_l3.Y;
            containerLineDown.X2 = img_l4.X;
            containerLineDown.Y2 = img_l4.Y;

            // Uses rawPW.angle as written by getVesselDia; an angle of 0 hides the line by
            // collapsing it to the origin.
            var angle = currentPWImage.rawPW.angle;
            if (angle != 0)
            {
                USPoint uspoint = new USPoint(linePos, (sampleStart + sampleEnd) / 2f);

                var start = new USPoint(uspoint.X, uspoint.Y - 32);
                var end = new USPoint(uspoint.X, uspoint.Y + 32);

                var dscpoint = dsc.SteerDscMap(uspoint, steer);
                var dscstart = dsc.SteerDscMap(start, steer);
                var dscend = dsc.SteerDscMap(end, steer);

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
        }

        /*
        功能：在PW参数（基线、PRF、频率、角度）变化时重绘速度刻度和时间刻度
        参数：canvas--刻度画面
            pwImage--PW图像
            forceReload--是否强制重绘
        返回值：无
        */
        private void DrawWaveTick(Canvas canvas, SUSPWExImage pwImage, bool forceReload = false)
        {
            // A null canvas or frame draws nothing.
            if (canvas == null || pwImage == null)
            {
                return;
            }

            // A change in baseline, PRF, f0 or angle, or forceReload, stores the new values and
            // redraws; otherwise the canvas keeps what it has.
            if (old_BaseLineIndex != pwImage.BaseLineIndex || old_rawPW_PRF != pwImage.rawPW.PRF || old_rawPW_f0 != pwImage.rawPW.f0 || old_rawPW_angle != pwImage.rawPW.angle || forceReload)
            {
                old_BaseLineIndex = pwImage.BaseLineIndex;
                old_rawPW_PRF = pwImage.rawPW.PRF;
                old_rawPW_f0 = pwImage.rawPW.f0;
                old_rawPW_angle = pwImage.rawPW.angle;
            }
            else
            {
                return;
            }

            // Clearing removes everything on the canvas, including lines that other methods added.
            canvas.Children.Clear();
            double PRF = pwImage.rawPW.PRF;
            double f0 = pwImage.rawPW.f0 * 1000000;
            double c = 154000;
            // Signed cos of the stored angle; at angle 0 the limit is c·PRF/(4·f0).
            double p = Math.Cos(pwImage.rawPW.angle / 180f * Math.PI);
            double maxVelocity = c * PRF / (4 * f0 * p);
            // Published for SetRawImage, which reads it as the TAMAX scale and the ruler range.
            PWCurveHelper.ResolutionRatio = maxVelocity;

            int Spectrum_Width = pwImage.rawPW.GetWaveBitmap(pwImage.BaseLineIndex).PixelWidth;
            int WidthofCanvas = (int)WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            int Height_of_4part = (int)WaveCanvas.ActualHeight;

            //绘制水平基线
            Line horizontalLine = new Line();
            horizontalLine.X1 = 0;
            horizontalLine.X2 = WidthofCanvas + 40;
            horizontalLine.Y1 = Height_of_4part * pwImage.BaseLineIndex / 4f;
            horizontalLine.Y2 = Height_of_4part * pwImage.BaseLineIndex / 4f;
            horizontalLine.Stroke = Brushes.White;
            horizontalLine.StrokeThickness = 2;
            canvas.Children.Add(horizontalLine);

            //绘制刻度
            Label unit = new Label();
            unit.FontWeight = FontWeights.Light;
            unit.FontSize = 14;
            unit.Content = "cm/s";
            unit.Foreground = Brushes.White;
            Canvas.SetTop(unit, Height_of_4part * pwImage.BaseLineIndex / 4f - 24f);
            Canvas.SetLeft(unit, WidthofCanvas + 40);
            canvas.Children.Add(unit);

            double Height_of_canvas = Height_of_4part / 2d;
            double velocityRange = maxVelocity;
            double scale = Height_of_canvas / velocityRange;

            double tickpointspace = 10;
            double tickpiont_cmspace = 5;

            // Shorter table than the one in SetRawImage: past 200 with no match, the major step
            // stays 200 and the minor keeps its default 5 until the >600 rule applies; 650 then
            // gives major 600 and minor 150.
            double[] velocitys = new double[] { 5, 10, 20, 50, 100, 200 };
            double[] cms = new double[] { 2.5, 5, 10, 10, 20, 50 };
            for (int i = 0; i < velocitys.Length; i++)
            {
                tickpointspace = velocitys[i];
                if (velocityRange / tickpointspace <= 3)
                {
                    tickpiont_cmspace = cms[i];
                    break;
                }
            }
            if (velocityRange > 600)
            {
                tickpiont_cmspace = tickpointspace = ((int)velocityRange / 100) * 100;
                tickpiont_cmspace /= 4;
            }

            double CenterupVerticalLine_x = WidthofCanvas + 30;
            double CenterY = Height_of_4part * (double)pwImage.BaseLineIndex / 4;
            double Varymin = velocityRange * (pwImage.BaseLineIndex / 4f) * 2;
            double Varymax = velocityRange * (1 - pwImage.BaseLineIndex / 4f) * 2;

            // No bounds checks in these loops, so ticks beyond the canvas are still added.
            for (int n = 1; n <= (int)(Varymin / tickpiont_cmspace); n++)
            {
                double tickY = n * tickpiont_cmspace * scale;

                Line verticalLine_Up = new Line();
                verticalLine_Up.X1 = CenterupVerticalLine_x - 5;
                verticalLine_Up.X2 = CenterupVerticalLine_x + 5;
                verticalLine_Up.Y1 = verticalLine_Up.Y2 = CenterY - tickY;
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

            for (int n = 1; n <= (int)(Varymax / tickpiont_cmspace); n++)
            {
                double tickY = n * tickpiont_cmspace * scale;

                Line verticalLine_Down = new Line();
                verticalLine_Down.X1 = CenterupVerticalLine_x - 5;
                verticalLine_Down.X2 = CenterupVerticalLine_x + 5;
                verticalLine_Down.Y1 = verticalLine_Down.Y2 = CenterY + tickY;
                verticalLine_Down.Stroke = Brushes.White;
                verticalLine_Down.StrokeThickness = 1;
                canvas.Children.Add(verticalLine_Down);
            }

            for (int n = 1; n <= (int)(Varymin / tickpointspace); n++)
            {
                double tickY = n * tickpointspace * scale;

                Line verticalLine_Up = new Line();
                verticalLine_Up.X1 = CenterupVerticalLine_x - 10;
                verticalLine_Up.X2 = CenterupVerticalLine_x + 10;
                verticalLine_Up.Y1 = verticalLine_Up.Y2 = CenterY - tickY;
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

            for (int n = 1; n <= (int)(Varymax / tickpointspace); n++)
            {
                double tickY = n * tickpointspace * scale;

                Line verticalLine_Down = new Line();
                verticalLine_Down.X1 = CenterupVerticalLine_x - 10;
                verticalLine_Down.X2 = CenterupVerticalLine_x + 10;
                verticalLine_Down.Y1 = verticalLine_Down.Y2 = CenterY + tickY;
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
            double Width_of_PW_waveData = Spectrum_Width;
            double timeScale = Width_of_Canvas / Width_of_PW_waveData;
            double time_tickpointspace = 5;

            double pwWavePRF = pwImage.rawPW.wavePRF;
            double time_sum = (1d / time_tickpointspace) * pwWavePRF;
            double timeScaleStep = Spectrum_Width / time_sum;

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
                // Ticks every time_sum columns from the right edge, every fifth taller: wavePRF
                // 100 and 300 columns on 600 px give time_sum 20, 2 px per column and 15 ticks at
                // 600, 560, … 40.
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

        /// <summary>
        /// 2D rotation about ptOrigin by degree. Since y grows downward, a positive angle turns
        /// clockwise on screen: (10,0) about (0,0) by 90 gives (0,10).
        /// </summary>
        private USPoint rotatePoint(USPoint point, double degree, USPoint ptOrigin)
        {
            USPoint retPoint;
            retPoint = new USPoint();

            double tempx = point.X - ptOrigin.X;
            double tempy = point.Y - ptOrigin.Y;

            double rad = (degree / 180) * Math.PI;

            double xx = (Math.Cos(rad) * tempx) - (Math.Sin(rad) * tempy);
            double yy = (Math.Sin(rad) * tempx) + (Math.Cos(rad) * tempy);

            retPoint.X = xx + ptOrigin.X;
            retPoint.Y = yy + ptOrigin.Y;
            
            return retPoint;
        }

        private void CanvasLineImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Adds the six guide lines and both handles on the first press; the handles start 15
            // px up and left of the click.
            for (int i = 0; i < 6; i++)
            {
                if (!CanvasLineImage.Children.Contains(lines[i]))
                {
                    CanvasLineImage.Children.Add(lines[i]);
                }
            }
            if (!CanvasLineImage.Children.Contains(FirstPoint))
            {
                Canvas.SetLeft(FirstPoint, e.GetPosition(CanvasLineImage).X - 15);
                Canvas.SetTop(FirstPoint, e.GetPosition(CanvasLineImage).Y - 15);
                CanvasLineImage.Children.Add(FirstPoint);
            }
            if (!CanvasLineImage.Children.Contains(SecondPoint))
            {
                Canvas.SetLeft(SecondPoint, e.GetPosition(CanvasLineImage).X - 15);
                Canvas.SetTop(SecondPoint, e.GetPosition(CanvasLineImage).Y - 15);
                CanvasLineImage.Children.Add(SecondPoint);
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(CanvasLineImage);

                mouseCtrl = sender;

            }

            // Unsubscribes itself, so this setup runs once and later presses no longer reach it.
            CanvasLineImage.MouseDown -= CanvasLineImage_MouseDown;
        }

        private void CanvasLineImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)    //按下鼠标且鼠标移动,只有拖动其余button时才进入该函数
            {
                Point p = e.GetPosition(CanvasLineImage);

                // Clamps the pointer into the canvas; the discard assignments change p only when
                // it is negative.
                _ = p.X < 0 ? p.X = 0 : p.X;
                p.X = p.X > CanvasLineImage.ActualWidth ? CanvasLineImage.ActualWidth : p.X;
                _ = p.Y < 0 ? p.Y = 0 : p.Y;
                p.Y = p.Y > CanvasLineImage.ActualHeight ? CanvasLineImage.ActualHeight : p.Y;
                _ = p.X < 0 ? p.X = 0 : p.X;
                Canvas.SetLeft((UIElement)mouseCtrl, p.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));    //改变button的位置
                Canvas.SetTop((UIElement)mouseCtrl, p.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));
                mousePoint = p;
                // Six lines split the gap between the two handles into five equal parts, offset 15
                // px: handles at 100 and 200 give lines at 115, 135, … 215.
                double space = (Canvas.GetLeft(SecondPoint) - Canvas.GetLeft(FirstPoint)) / 5;
                for (int i = 0; i < 6; i++)
                {
                    lines[i].Stroke = Brushes.Yellow;
                    lines[i].StrokeThickness = 2;
                    lines[i].X1 = (Canvas.GetLeft(FirstPoint)) + (i * space) + 15;
                    lines[i].X2 = (Canvas.GetLeft(FirstPoint)) + (i * space) + 15;
                    lines[i].Y1 = 0;
                    lines[i].Y2 = CanvasLineImage.ActualHeight;
                }
            }
        }

        private void CanvasLineImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                IsMouseDown = false;
            }
        }

        #endregion

        #region PWMark

        private void MovePoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing in live view switches the probe to colour mode for the drag;
            // MovePoint_MouseUp starts the switch back to PW.
            if (IsLive == true)
            {
                Change2ColorMode_Click(null, null);
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MovePointIsMouseDown = true;
                MovePointmousePoint = e.GetPosition(CanvasImage);
                mouseCtrl = sender;
                // Snapshot of the probe gate at press time; MovePoint_MouseMove adds drag offsets
                // to these values.
                if (OperateProbe != null)
                {
                    nLinePos = OperateProbe.GetBDLinePos();
                    nStartPoint = OperateProbe.GetBDStartPoint();
                    nVolume = OperateProbe.GetBDVolume();
                }
            }
        }

        private void MovePoint_MouseMove(object sender, MouseEventArgs e)
        {
            //判断是在实时模式下，方可移动!!
            if (MovePointIsMouseDown && e.LeftButton == MouseButtonState.Pressed && IsLive == true)    //按下鼠标且鼠标移动,只有拖动其余button时才进入该函数
            {
                // Active only in live view while the press that began on CanvasImage is held.
                Point p = e.GetPosition(CanvasImage);

                // Centres the dragged element on the pointer with a 15 px offset.
                Canvas.SetLeft((UIElement)mouseCtrl, p.X - 15);    //改变button的位置
                Canvas.SetTop((UIElement)mouseCtrl, p.Y - 15);

                OldUSKit.USDSC.USDSCor dsc = CDDsc;

                USPoint raw_upoint = new(p.X, p.Y);
                USPoint rawPoint = dsc.ReDSCMap(raw_upoint);

                // Rounds the raw line to the nearest whole line and clamps it to 0..lineCount−1;
                // the sample is kept at least 10 from either end.
                int new_linePos = (int)(rawPoint.X + 0.5);
                if (new_linePos < 0)
                {
                    new_linePos = 0;
                }
                else if (new_linePos > lineCount - 1)
                {
                    new_linePos = lineCount - 1;
                }
                if (rawPoint.Y < 10)
                {
                    rawPoint.Y = 10;
                }
                else if (rawPoint.Y > sampleCount - 10)
                {
                    rawPoint.Y = sampleCount - 10;
                }

                int imgLinePos = (int)new_linePos;
                double imgSampStart = (int)rawPoint.Y;
                SelectedLine = imgLinePos;

                USPoint imgPointUp = new USPoint(imgLinePos, 0);
                USPoint imgPointDown = new USPoint(imgLinePos, sampleCount);

                USPoint imgPointUp2 = new USPoint(imgLinePos, imgSampStart);

                USPoint imgPoint3 = new USPoint(imgLinePos - 5, sampleCount / 2);
                USPoint imgPoint4 = new USPoint(imgLinePos + 5, sampleCount / 2);//矩形框上边线

                USPoint imgPoint5 = new USPoint(imgLinePos, sampleCount / 2);

                USPoint imgPoint6 = new USPoint(imgLinePos - 5, sampleCount / 2 + 10);
                USPoint imgPoint7 = new USPoint(imgLinePos + 5, sampleCount / 2 + 10);//矩形框下边线

                USPoint imgPoint8 = new USPoint(imgLinePos, sampleCount / 2 + 10);

                USPoint dscPointUp = dsc.DscMap(imgPointUp);
                USPoint dscPointDown = dsc.DscMap(imgPointDown);

                USPoint dscPointUp2 = dsc.DscMap(imgPointUp2);

                USPoint dscPoint3 = dsc.DscMap(imgPoint3);
                USPoint dscPoint4 = dsc.DscMap(imgPoint4);

                USPoint dscPoint5 = dsc.DscMap(imgPoint5);

                USPoint dscPoint6 = dsc.DscMap(imgPoint6);
                USPoint dscPoint7 = dsc.DscMap(imgPoint7);

                USPoint dscPoint8 = dsc.DscMap(imgPoint8);

                Point OldPoint = new Point(MovePointmousePoint.X, MovePointmousePoint.Y);
                USPoint OldUPoint = new USPoint(OldPoint.X, OldPoint.Y);
                USPoint OldOldUPoint = dsc.SteerDscMap(OldUPoint, nSteer);

                Point NewPoint = new Point(p.X, p.Y);
                USPoint NewUPoint = new USPoint(NewPoint.X, NewPoint.Y);
                USPoint NewOldUPoint = dsc.SteerDscMap(NewUPoint, nSteer);

                // A horizontal drag moves half a line per pixel (integer division after the cast),
                // while a vertical drag passes the full pixel difference: 21 px right gives +10
                // lines.
                int distanceX = (int)(p.X - MovePointmousePoint.X) / 2;
                int distanceY = (int)(p.Y - MovePointmousePoint.Y);

                // Returns before touching the probe when USManager is null.
                if (USManager == null)
                {
                    return;
                }
                // The probe returns the line and gate bounds it applied, and the overlay below
                // uses those values.
                int new_LinePos = OperateProbe.SetBDLinePos(nLinePos + distanceX);
                var (sampStart, sampEnd) = OperateProbe.SetBDStartPoint(nStartPoint + distanceY);

                //设置区域

                // +/- 32条线
                int ColorLineCount = OperateProbe.GetBCMaxLineCount();
                int minColorLineCount = OperateProbe.GetBCMinLineCount();
                // Line counts outside 17..lineCount−1 fall back to 64 for the maximum and 16 for
                // the minimum.
                if (ColorLineCount <= 16 || ColorLineCount >= lineCount)
                {
                    ColorLineCount = 64;
                }
                if (minColorLineCount <= 16 || minColorLineCount >= lineCount)
                {
                    minColorLineCount = 16;
                }

                int halfCount = ColorLineCount - 1;
                int new_LineStart = new_LinePos - halfCount / 2;
                int new_LineEnd = new_LinePos + halfCount / 2;

                if (new_LineStart < 0)
                {
                    new_LineStart = 0;
                }
                if (new_LineEnd > lineCount - 1)
                {
                    new_LineEnd = lineCount - 1;
                }
                if (new_LineStart > lineCount - 1 || new_LineEnd <= 0 || new_LineEnd - new_LineStart > ColorLineCount || new_LineEnd - new_LineStart < minColorLineCount)
                {
                    new_LineStart = lineCount / 2 - (ColorLineCount / 2 - 1);
                    new_LineEnd = lineCount / 2 + (ColorLineCount / 2 - 1);
                }
                //上下64像素
                int sampleVolume = (int)OperateProbe.GetBcMaxVolume();
                // Box depth is the probe's maximum volume centred on the gate start and pulled up
                // to fit: gate start 500 with volume 64 gives 468, which would pass 511, so it
                // becomes 447.
                int new_Start = sampStart - sampleVolume / 2;
                if ((new_Start + sampleVolume) >= sampleCount - 1)
                {
                    new_Start = sampleCount - 1 - sampleVolume;
                }
                if (new_Start < 0)
                {
                    new_Start = 0;
                }
                // The last argument is true when isSizeAdjustable is false.
                OperateProbe.SetColorRectangle(new_LineStart, new_LineEnd, new_Start, new_Start + sampleVolume, false == isSizeAdjustable);

                //顺带计算矩形框图
                OldUSKit.USDSC.USDSCor dsc1 = CDDsc;

                int I_Start = sampStart;
                int I_End = sampEnd;

                USPoint ImgPointUp = new USPoint(new_LinePos, 0);
                USPoint ImgPointDown = new USPoint(new_LinePos, sampleCount);

                USPoint ImgPointStart = new USPoint(new_LinePos, I_Start);
                USPoint ImgPointEnd = new USPoint(new_LinePos, I_End);

                // Same overlay geometry as in DrawContainerLine, built from the probe's returned
                // line and gate and the cached steer.
                USPoint ReDSCPointUp = dsc1.SteerDscMap(ImgPointUp, steer);
                USPoint ReDSCPointDown = dsc1.SteerDscMap(ImgPointDown, steer);

                USPoint ReDSCPointStart = dsc1.SteerDscMap(ImgPointStart, steer);
                USPoint ReDSCPointEnd = dsc1.SteerDscMap(ImgPointEnd, steer);

                MoveLineUp.X1 = ReDSCPointUp.X;
                MoveLineUp.Y1 = ReDSCPointUp.Y;
                MoveLineUp.X2 = ReDSCPointStart.X;
                MoveLineUp.Y2 = ReDSCPointStart.Y;

                MoveLineDown.X1 = ReDSCPointEnd.X;
                MoveLineDown.Y1 = ReDSCPointEnd.Y;
                MoveLineDown.X2 = ReDSCPointDown.X;
                MoveLineDown.Y2 = ReDSCPointDown.Y;

                USPoint raw_cUp1 = new USPoint(new_LinePos - 4, I_Start);
                USPoint raw_cUp2 = new USPoint(new_LinePos + 4, I_Start);
                USPoint raw_cDown1 = new USPoint(new_LinePos - 4, I_End);
                USPoint raw_cDown2 = new USPoint(new_LinePos + 4, I_End);

                USPoint img_l1 = dsc1.SteerDscMap(raw_cUp1, 0);
                USPoint img_l2 = dsc1.SteerDscMap(raw_cUp2, 0);
                USPoint img_l3 = dsc1.SteerDscMap(raw_cDown1, 0);
                USPoint img_l4 = dsc1.SteerDscMap(raw_cDown2, 0);

                img_l1 = rotatePoint(img_l1, steer, ReDSCPointUp);
                img_l2 = rotatePoint(img_l2, steer, ReDSCPointUp);
                img_l3 = rotatePoint(img_l3, steer, ReDSCPointUp);
                img_l4 = rotatePoint(img_l4, steer, ReDSCPointUp);

                containerLineUp.X1 = img_l1.X;
                containerLineUp.Y1 = img_l1.Y;
                containerLineUp.X2 = img_l2.X;
                containerLineUp.Y2 = img_l2.Y;

                containerLineDown.X1 = img_l3.X;
                containerLineDown.Y1 = img_l3.Y;
                containerLineDown.X2 = img_l4.X;
                containerLineDown.Y2 = img_l4.Y;

                // Reads this class's angle field, not the frame's rawPW.angle.
                if (angle != 0)
                {
                    USPoint uspoint = new(new_LinePos, (I_Start + I_End) / 2f);

                    var start = new USPoint(uspoint.X, uspoint.Y - 32);
                    var end = new USPoint(uspoint.X, uspoint.Y + 32);

                    var dscpoint = dsc1.SteerDscMap(uspoint, steer);
                    var dscstart = dsc1.SteerDscMap(start, steer);
                    var dscend = dsc1.SteerDscMap(end, steer);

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

                //改变色彩区域后，需要抽取驱动中的彩色图像

                if (OnPWExLineMovedEventHandler != null)
                {
                    // Raised on every drag step, not only on release.
                    OnPWExLineMovedEventHandler();
                }
            }
        }

        private void MovePoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //实时切换回PW模式
            if (IsLive == true)
            {
                // Change2PWMode_Click returns to PW only once 1500 ms have passed since the colour
                // switch made at press time.
                Change2PWMode_Click(null, null);
            }

            if (MovePointIsMouseDown)
            {
                MovePointIsMouseDown = false;
            }
        }
        #endregion

        private void USViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the nudge grid at the same spot the size handler uses.
            Canvas.SetLeft(gridMoves, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight * 7 / 8 - 1.3 * gridMoves.Height);

            WaveImage.Width = WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            USScaleView.DrawScaleFocus(CanvasRuler, new double[] { oldFocus }, CDDsc.M_dbScalePixel, Brushes.White);

            // A pending reload renders the stored frame again, once.
            if (NeedReloadImage)
            {
                NeedReloadImage = false;
                if (generalImage != null)
                {
                    SetRawImage(generalImage);
                }
            }
            //重新绘测量图形
            MarkView?.Draw(MeasureCanvasView);

            // With a probe present, switching to colour and then to PW at load restarts the
            // stopwatch, so PW comes back about 1.5 s later through the polling task.
            this.Change2ColorMode_Click(null, null);
            this.Change2PWMode_Click(null, null);
        }
    }
}
