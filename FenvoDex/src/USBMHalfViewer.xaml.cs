/*
 * Drives one ultrasound half-screen viewer for BM images, with one instance per screen key.
 * SetRawImage takes each raw frame, scan-converts it through the shared DSC converter into
 * imageView, and renders the raw line image, the grey bar, the time scale and the parameter
 * labels. A marker dragged along a green scan line in live mode picks a line and sample; the line
 * index goes to OperateProbe and is redrawn on every later frame. When frozen, two handles on the
 * line image set six dashed lines whose outer span gives a heart rate. The measure canvas creates,
 * drags and nudges measures, traces, annotations and arrows, and a horizontal swipe pages between
 * images.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using FenvoDex.ExtensionMethods;
using FenvoDex.Model;
using TorriLin.OldUSKit;
using FenvoDex.USMeasures;
using System.Windows.Threading;
using FenvoDex.wirelessusg3;
using FenvoDex.wirelessusg3.USArrowMeasures;
using USModels;
using FenvoDex.USViewers;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using USMeasures;

namespace FenvoDex
{
    public partial class USBMHalfViewer : USViewer
    {
        /// <summary>
        /// Set to the press point on the measure canvas whenever a press there happens outside live
        /// mode.
        /// </summary>
        private Point SelectedPoint;
        /// <summary>
        /// Last point fed to a trace, so repeated move events at the same position add no duplicate
        /// anchor.
        /// </summary>
        private Point lastPosition;
        /// <summary>
        /// Press position that starts a trace; it becomes the first entry of pointList on the first
        /// move.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Where a press on empty measure canvas began; path_MouseUp compares the release x with it
        /// to detect a swipe.
        /// </summary>
        private Point slidestartPoint;
        private bool isSliding;
        /// <summary>
        /// Static, so every viewer instance shares the last focus list handed to DrawScaleFocus.
        /// </summary>
        private static double[] oldFocuses;
        /// <summary>
        /// Static like oldFocuses; it keeps the converter's M_dbScalePixel from the last ruler
        /// draw.
        /// </summary>
        private static double oldScale;
        private int SelectedLine = 0;
        #region prop

        /// <summary>
        /// True while CanvasLineImage_MouseDown is attached to CanvasLineImage.MouseDown, so
        /// InitHeartbeatEvent never attaches it twice.
        /// </summary>
        private bool isHaveMousedown;
        /// <summary>
        /// Static map from screen key to viewer, filled lazily by GetInstance, so all callers using
        /// one key share one viewer.
        /// </summary>
        protected static Dictionary<string, USBMHalfViewer> instance = new Dictionary<string, USBMHalfViewer>();
        /// <summary>
        /// The raw frame for which the time scale was last drawn. SetRawImage compares against it
        /// to redraw the scale only on a new object, and the heart-rate and measure code treat null
        /// as no image yet.
        /// </summary>
        protected EVRELIORawImage bmImage;
        /// <summary>
        /// BM line data taken from the current frame when it is an SUSBMImage or SUSBMEnhanceImage.
        /// For any other frame type it keeps its previous value.
        /// </summary>
        private USRawBM CurrentRawBM;

        /// <summary>
        /// Each read fetches the converter from USDSCor.GetInstance. When imageView has a positive,
        /// non-NaN size it first sets the converter's destination size to that size, so mappings
        /// use the on-screen image; otherwise the converter is returned with whatever size it
        /// already had.
        /// </summary>
        public OldUSKit.USDSC.USDSCor CurrentDSC
        {
            get
            {
                double width = imageView.Width;
                double height = imageView.Height;

                OldUSKit.USDSC.USDSCor usDSC = OldUSKit.USDSC.USDSCor.GetInstance();
                if (width <= 0 || height <= 0 || double.IsNaN(width) || double.IsNaN(height))
                {
                    return usDSC;
                }
                usDSC.SetDestSize(width, height);
                return usDSC;
            }
        }

        /// <summary>
        /// Creates the viewer for a key on first request and returns the stored one afterwards.
        /// Only the key "LeftScreen" marks the viewer as the left side; every other key gives a
        /// right-side viewer.
        /// </summary>
        public static USBMHalfViewer GetInstance(string key)
        {
            if (!instance.ContainsKey(key))
            {
                USBMHalfViewer viewer = new USBMHalfViewer();
                if (key == "LeftScreen")
                {
                    viewer.IsleftSide = true;
                }
                else
                {
                    viewer.IsleftSide = false;
                }
                instance.Add(key, viewer);
            }
            return instance[key];
        }
        /// <summary>
        /// Canvas points collected while a trace is drawn; cleared on each press outside live mode.
        /// </summary>
        private List<Point> pointList = new List<Point>();
        /// <summary>
        /// Transparent 30-pixel-wide grab handle for the first heart-rate caliper, stretched to the
        /// line canvas height. Its center is its left edge plus 15.
        /// </summary>
        private Image FirstPoint = new Image();
        private Image SecondPoint = new Image();
        /// <summary>
        /// Six dashed vertical lines; index 0 and 5 mark the two calipers and the four between
        /// split the span into fifths.
        /// </summary>
        private List<Line> lines = new List<Line>();


        /// <summary>
        /// Caliper centers in line-canvas pixels, clamped to the canvas width; UpdateHBRate turns
        /// their X into column indexes.
        /// </summary>
        private USModels.USPoint anchorStart = new USModels.USPoint();
        private USModels.USPoint anchorEnd = new USModels.USPoint();
        /// <summary>
        /// Shared drag flag for both the line-canvas calipers and the measure canvas; mouseCtrl
        /// holds the element being dragged.
        /// </summary>
        private bool IsMouseDown;
        private bool MovePointIsMouseDown;
        private Point mousePoint;
        private Point MovePointmousePoint;
        private object mouseCtrl;
        /// <summary>
        /// Static time of the oldest column drawn on the time scale. It is only reassigned while
        /// the raw BM buffer is not yet full, so later draws keep the earlier value.
        /// </summary>
        private static DateTime startDate;
        /// <summary>
        /// Scan marker position in raw coordinates: X is the line index and Y the sample index. The
        /// start (64, 256) is the middle of the default 128 lines by 512 samples.
        /// </summary>
        private USModels.USPoint MovePointPosition = new USModels.USPoint(64, 256);
        private Image MovePoint = new Image();
        private Line MoveLine = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        /// <summary>
        /// Last line index sent to OperateProbe. Starting at -1 means the first clamped index,
        /// always 0 or more, counts as a change and is sent.
        /// </summary>
        protected int bmLine = -1;
        /// <summary>
        /// Defaults used for clamping until SetRawImage copies the frame's real line and sample
        /// counts.
        /// </summary>
        private int lineCount = 128;
        private int sampleCount = 512;
        /// <summary>
        /// Per viewer, so only each viewer's first Loaded event runs the initial scan line
        /// placement; later loads of that viewer only reposition the nudge grid.
        /// </summary>
        private bool loaded = false;
        private BMMoveImage MoveImage = new FenvoDex.BMMoveImage();
        private Point mousePointColor;
        /// <summary>
        /// Starts true and turns false only in Live state; InitHeartbeatEvent uses it to allow
        /// caliper placement only while not live.
        /// </summary>
        private bool Freeze = true;
        #endregion
        #region init
        /// <summary>
        /// Repeat timer for the nudge buttons; each button press replaces it with a new timer.
        /// </summary>
        private DispatcherTimer timerMoveMeasure = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Runs InitializeComponent first because InitHeartbeat and the bindings touch named XAML
        /// elements. Patient labels and panel visibility or opacity follow the Patient and Preset
        /// instances through bindings. The scan line and marker are added to CanvasImage once. Move
        /// and up are hooked on the whole CanvasImage rather than the 30-pixel marker, so a drag
        /// keeps working when the cursor runs ahead of the icon.
        /// </summary>
        private USBMHalfViewer()
        {
            InitializeComponent();
            InitHeartbeat();
            Biopsy.GetInstance().UpdateViewer += UpdateBiopsy;
            UserIdLabel.SetBinding(ContentProperty, new Binding()
            {
                Path = new PropertyPath("UserId"),
                Source = Patient.GetInstance(),
            });
            UserNameLabel.SetBinding(ContentProperty, new Binding()
            {
                Path = new PropertyPath("Name"),
                Source = Patient.GetInstance(),
            });
            GenderLabel.SetBinding(ContentProperty, new Binding()
            {
                Path = new PropertyPath("Gender"),
                Source = Patient.GetInstance(),
            });
            AgeLabel.SetBinding(ContentProperty, new Binding()
            {
                Path = new PropertyPath("Age"),
                Source = Patient.GetInstance(),
            });

            this.PatientStackpanel.SetBinding(VisibilityProperty, new Binding()
            {
                Path = new PropertyPath("PatientVisible"),
                Source = Preset.GetInstance(),
            });
            this.InfoStackpanel.SetBinding(VisibilityProperty, new Binding()
            {
                Path = new PropertyPath("InfoVisible"),
                Source = Preset.GetInstance(),
            });

            this.InfoStackpanel.SetBinding(OpacityProperty, new Binding()
            {
                Path = new PropertyPath("StackpanelOpacity"),
                Source = Preset.GetInstance(),
            });
            LabelHeartbeat.Content = FenvoDex.Properties.Resources.Heartbeat + "--bpm";
            StateLabel.Content = FenvoDex.Properties.Resources.StateLive;

            if (!CanvasImage.Children.Contains(MoveLine))
            {
                CanvasImage.Children.Add(MoveLine);
            }
            if (!CanvasImage.Children.Contains(MovePoint))
            {
                CanvasImage.Children.Add(MovePoint);
            }
            MovePoint.Source = new BitmapImage(new Uri("/Resources/MeasureIcons/cha.png", UriKind.Relative));
            MovePoint.Cursor = Cursors.Hand;
            MovePoint.Width = 30;
            MovePoint.Height = 30;

            MeasureCanvas = this.MeasureCanvasView;
            MeasureMoveGrid = this.gridMoves;

            MovePoint.MouseDown += MovePoint_MouseDown;
            CanvasImage.MouseMove += MovePoint_MouseMove;
            CanvasImage.MouseUp += MovePoint_MouseUp;
        }
        /// <summary>
        /// Re-applies image orientation from the two Biopsy flags. The image, the green point and
        /// the overlay canvas flip about BaseSizeCanvas's center. The ruler flips only vertically,
        /// so a horizontal-only flip leaves it at scale (1, 1). For example, both flags set gives
        /// (-1, -1) on the image and (1, -1) on the ruler. The centers use
        /// ActualWidth/ActualHeight, so this must run again after a resize.
        /// </summary>
        private void UpdateBiopsy()
        {
            if (!Biopsy.GetInstance().HorizontalRevert && Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform revert = new ScaleTransform(1, -1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = revert;
                GreenPointCanvas.RenderTransform = revert;
                CanvasImage.RenderTransform = revert;

                ScaleTransform revert2 = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = revert2;
            }
            else if (Biopsy.GetInstance().HorizontalRevert && !Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform revert = new ScaleTransform(-1, 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = revert;
                GreenPointCanvas.RenderTransform = revert;
                CanvasImage.RenderTransform = revert;

                ScaleTransform revert2 = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = revert2;
            }
            else if (Biopsy.GetInstance().HorizontalRevert && Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform revert = new ScaleTransform(-1, -1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = revert;
                GreenPointCanvas.RenderTransform = revert;
                CanvasImage.RenderTransform = revert;

                ScaleTransform revert2 = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = revert2;
            }
            else if (!Biopsy.GetInstance().HorizontalRevert && !Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform revert = new ScaleTransform(1, 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = revert;
                GreenPointCanvas.RenderTransform = revert;
                CanvasImage.RenderTransform = revert;
                ScaleTransform revert2 = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = revert2;
            }
        }
        /// <summary>
        /// index is zero-based, so index 0 of 10 frames shows "1/10".
        /// </summary>
        public override void UpdateCount(int index, int count)
        {
            int displayIndex = index + 1;
            this.ImageCountLabel.Content = displayIndex.ToString() + "/" + count.ToString();
        }
        /// <summary>
        /// Unknown means a saved image. It keeps the measure canvas above the image and returns
        /// before the caliper reset. Live pushes the measure canvas behind the image (ZIndex -100),
        /// drops the mark group and clears the canvas. Freeze and any other state raise it to 100
        /// so marks can be edited. InitHeartbeatEvent then removes the calipers and attaches or
        /// detaches caliper placement to match Freeze.
        /// </summary>
        public override void UpdateState(ViewerState freeze)
        {
            if (freeze == ViewerState.Unknown)
            {
                StateLabel.Content = FenvoDex.Properties.Resources.SavedImage;
                MeasureCanvasView.SetZIndex(100);
                return;
            }
            else
            {
                if (freeze == ViewerState.Live)
                {
                    MeasureCanvasView.SetZIndex(-100);
                }
                else
                {
                    MeasureCanvasView.SetZIndex(100);
                }

                if (freeze == ViewerState.Freeze)
                {
                    StateLabel.Content = FenvoDex.Properties.Resources.StateFreeze;
                    Freeze = true;
                }
                else if (freeze == ViewerState.Live)
                {
                    MarkView.TheMarkGroup = null;
                    Clear(MeasureCanvasView);
                    StateLabel.Content = FenvoDex.Properties.Resources.StateLive;
                    Freeze = false;
                }
                else
                {
                    StateLabel.Content = FenvoDex.Properties.Resources.StateReplay;
                    Freeze = true;
                }
            }
            InitHeartbeatEvent();
        }
        /// <summary>
        /// Updates every display layer from one raw frame. The frame is stored in generalImage
        /// before the size check so that, while imageView has no size yet, NeedReloadImage lets
        /// USViewer_Loaded replay it later. Any exception aborts the rest silently, leaving the
        /// labels not yet reached as they were.
        /// </summary>
        public override void SetRawImage(EVRELIORawImage rawImage)
        {
            if (rawImage == null)
            {
                return;
            }
            else
            {
                generalImage = rawImage;
            }
            try
            {
                LabelHeartbeat.Content = FenvoDex.Properties.Resources.Heartbeat + "--bpm";
                lineCount = rawImage.LineCount;
                // Rounds to the nearest pixel, for example 639.6 to 640. A size that rounds to 0
                // defers the whole update.
                int width = (int)(imageView.Width + 0.5);
                int Height = (int)(imageView.Height + 0.5);
                if (width == 0 || Height == 0)
                {
                    NeedReloadImage = true;
                    return;
                }
                CurrentDSC.SetDestSize(width, Height);
                sampleCount = rawImage.SampleCount;
                var bmRawImage = rawImage as SUSBMImage;
                if (bmRawImage != null)
                {
                    CurrentRawBM = bmRawImage.rawBM;
                }
                else
                {
                    var enhanceImage = rawImage as SUSBMEnhanceImage;
                    if (enhanceImage != null)
                    {
                        CurrentRawBM = enhanceImage.rawBM;
                    }
                }

                // The time scale is rebuilt only when a different frame object arrives, not on
                // repeated calls with the same frame.
                if (bmImage != rawImage)
                {
                    generalImage = rawImage;
                    bmImage = rawImage;
                    drawTimeScale(CanvasTimescale, CurrentRawBM);
                }
                // If CurrentRawBM is still null here, the call throws and the outer catch ends the
                // update.
                ImageLine.Source = CurrentRawBM.CreateBitmap();
                imageView.Source = this.CurrentDSC.DscImage(rawImage)?.ToBitmapSource();
                this.GrayImage.Source = this.CurrentDSC.GetGrayBar()?.ToBitmapSource();

                try
                {
                    USModels.USPoint point = this.CurrentDSC.DscMap(new USModels.USPoint(0, 0));
                    point.X -= 35;
                    if (point.X < 40)
                    {
                        point.X = 40;
                    }
                    point.Y += 15;
                    Canvas.SetLeft(this.GreenPoint, point.X);
                }
                catch (Exception)
                {
                }
                timeLabel.Text = rawImage.TimeCap.ToString("yyyy-MM-dd HH:mm:ss");
                gainLabel.Content = String.Format("GN:{0}dB", rawImage.Gain);
                // The depth label shows the frame's nominal depth in millimetres, and the gain
                // label its gain in dB.
                double depth = rawImage.GetNominalDepth();
                depthLabel.Content = String.Format("D:{0}mm", depth);
                rawImage.IsEnhanceImage();
                if (rawImage.IsEnhanceImage() && !rawImage.IsEnhanceImage())
                {
                    this.DRLabel.Visibility = Visibility.Visible;
                    this.ENHLabel.Visibility = Visibility.Visible;
                    this.FLabel.Visibility = Visibility.Visible;

                    EVRELIOEnhanceImage bmEnhance = (EVRELIOEnhanceImage)rawImage;
                    this.ENHLabel.Content = "ENH: " + bmEnhance.EnhanceLevel;
                    this.DRLabel.Content = "DR: " + bmEnhance.DynamicRange;
                    if (bmEnhance.Harmonic)
                    {
                        this.FLabel.Content = "F: H" + ((double)rawImage.Frequency).ToString("0.0") + " MHz";
                    }
                    else
                    {
                        this.FLabel.Content = "F: " + ((double)rawImage.Frequency).ToString("0.0") + " MHz";
                    }

                    if (oldFocuses == null)
                    {
                        oldFocuses = new double[((EVRELIOEnhanceImage)rawImage).FocusList().Length];
                        oldScale = this.CurrentDSC.M_dbScalePixel;
                    }
                    double[] focuses = ((EVRELIOEnhanceImage)rawImage).FocusList();
                    oldScale = this.CurrentDSC.M_dbScalePixel;
                    oldFocuses = ((EVRELIOEnhanceImage)rawImage).FocusList();
                    USScaleView.DrawScaleFocus(CanvasRuler, oldFocuses, this.CurrentDSC.M_dbScalePixel, Brushes.White);
                }
                else if (rawImage.IsEnhanceImage() && rawImage.IsEnhanceImage())
                {
                    this.DRLabel.Visibility = Visibility.Visible;
                    this.ENHLabel.Visibility = Visibility.Visible;
                    this.FLabel.Visibility = Visibility.Visible;

                    SUSBMEnhanceImage bmEnhance = (SUSBMEnhanceImage)rawImage;
                    this.ENHLabel.Content = "ENH: " + bmEnhance.EnhanceLevel;
                    this.DRLabel.Content = "DR: " + bmEnhance.DynamicRange;
                    if (bmEnhance.Harmonic)
                    {
                        this.FLabel.Content = "F: H" + ((double)rawImage.Frequency).ToString("0.0") + " MHz";
                    }
                    else
                    {
                        this.FLabel.Content = "F: " + ((double)rawImage.Frequency).ToString("0.0") + " MHz";
                    }
                    USParam param = rawImage.GetUSParam(ProbeMode.M, bmEnhance.Harmonic);
                    MILabel.Content = param.MI.ToString("0.0");
                    TISLabel.Content = param.TIS.ToString("0.0");
                   
                    if (oldFocuses == null)
                    {
                        oldFocuses = new double[((EVRELIOEnhanceImage)rawImage).FocusList().Length];
                        oldScale = this.CurrentDSC.M_dbScalePixel;
                    }
                    double[] focuses = ((EVRELIOEnhanceImage)rawImage).FocusList();

                    // The line runs from sample 0 to sampleCount on the chosen line, and the
                    // marker sits where the stored sample maps, so the marker stays on the same
                    // anatomy when new frames arrive.
                    int line = (int)this.MovePointPosition.X;
                    double line_1 = (int)this.MovePointPosition.Y;
                    this.SelectedLine = line;
                    USModels.USPoint start = this.CurrentDSC.DscMap(new USModels.USPoint(line, 0));
                    USModels.USPoint end = this.CurrentDSC.DscMap(new USModels.USPoint(line, sampleCount));
                    USModels.USPoint point = this.CurrentDSC.DscMap(new USModels.USPoint(line, line_1));
                    MoveLine.X1 = start.X;
                    MoveLine.Y1 = start.Y;
                    MoveLine.X2 = end.X;
                    MoveLine.Y2 = end.Y;
                    // When the marker would fall below the canvas, it is pinned to the bottom edge
                    // and slid along the line by linear interpolation. With Y1 = 0, Y2 = 600 and a
                    // 400-pixel canvas, p = 200/400 = 0.5 and X = (X2 + 0.5·X1)/1.5, which is two
                    // thirds of the way from the start to the end, exactly where the line crosses
                    // y = 400.
                    if(point.Y > CanvasImage.ActualHeight)
                    {
                        point.Y = CanvasImage.ActualHeight;
                        double p = (MoveLine.Y2 - point.Y) / (point.Y - MoveLine.Y1);
                        point.X = (MoveLine.X2 + MoveLine.X1 * p) / (1 + p);
                    }
                    Canvas.SetLeft(MovePoint, point.X - 15);
                    Canvas.SetTop(MovePoint, point.Y - 15);
                    USModels.USPoint tempPoint = new USModels.USPoint(Canvas.GetLeft(MovePoint), Canvas.GetTop(MovePoint));
                    // The probe is told the line index only when it differs from the one last
                    // sent, so repeated frames with an unchanged marker send nothing.
                    int lineStep = (int)MovePointPosition.X;
                    if (lineStep != this.bmLine)
                    {
                        this.bmLine = lineStep;
                        if (this.OperateProbe != null)
                        {
                            this.OperateProbe.SetBMLineIndex(lineStep);
                        }
                    }
                    oldScale = this.CurrentDSC.M_dbScalePixel;
                    oldFocuses = ((EVRELIOEnhanceImage)rawImage).FocusList();
                    USScaleView.DrawScaleFocus(CanvasRuler, oldFocuses, this.CurrentDSC.M_dbScalePixel, Brushes.White);
                }
                else
                {
                    // Frames that are not enhanced get MI/TIS without harmonic and have the
                    // enhancement labels hidden. If the frame is not an SUSBMEnhanceImage, the
                    // cast for the focus list throws and the outer catch stops the update before
                    // the ruler is drawn.
                    USParam param = rawImage.GetUSParam(ProbeMode.M, false);
                    MILabel.Content = param.MI.ToString("0.0");
                    TISLabel.Content = param.TIS.ToString("0.0");
                    this.DRLabel.Visibility = Visibility.Hidden;
                    this.ENHLabel.Visibility = Visibility.Hidden;
                    this.FLabel.Visibility = Visibility.Hidden;
               
                    oldFocuses = ((SUSBMEnhanceImage)rawImage).FocusList();
                    USScaleView.DrawScaleFocus(CanvasRuler, oldFocuses, this.CurrentDSC.M_dbScalePixel, Brushes.White);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Both handles route their presses to CanvasLineImage_MouseDown, where the sender becomes
        /// the dragged element. Their height here is only the canvas's ActualHeight at that moment,
        /// which is set again whenever a handle is placed. The six lines are created once, so a
        /// repeated call does not grow the list.
        /// </summary>
        public void InitHeartbeat()
        {
            FirstPoint.Source = new BitmapImage(new Uri("/Resources/transparent.png", UriKind.Relative));
            FirstPoint.MouseDown += CanvasLineImage_MouseDown;
            FirstPoint.Cursor = Cursors.Hand;
            FirstPoint.Width = 30;
            FirstPoint.Stretch = Stretch.Fill;
            FirstPoint.Height = CanvasLineImage.ActualHeight;

            SecondPoint.Source = new BitmapImage(new Uri("/Resources/transparent.png", UriKind.Relative));
            SecondPoint.MouseDown += CanvasLineImage_MouseDown;
            SecondPoint.Cursor = Cursors.Hand;
            SecondPoint.Width = 30;
            SecondPoint.Stretch = Stretch.Fill;
            SecondPoint.Height = CanvasLineImage.ActualHeight;

            if (lines.Count == 0)
            {
                for (int i = 0; i < 6; i++)
                    lines.Add(new Line());
            }
        }
        /// <summary>
        /// Placing calipers is refused while the state label reads live or replay, so it works only
        /// on frozen or saved images.
        /// </summary>
        private void CanvasLineImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool isOnePoint = true;//绿色第一个点
            if (StateLabel.Content.ToString() == FenvoDex.Properties.Resources.StateLive ||
                StateLabel.Content.ToString() == FenvoDex.Properties.Resources.StateReplay)
            {
                return;
            }
            // Adds the six dashed lines to the canvas the first time a caliper is placed; later
            // presses find them present.
            for (int i = 0; i < 6; i++)
            {
                if (!CanvasLineImage.Children.Contains(lines[i]))
                {
                    CanvasLineImage.Children.Add(lines[i]);
                }
            }
            if (!CanvasLineImage.Children.Contains(FirstPoint))
            {
                FirstPoint.Height = CanvasLineImage.ActualHeight;
                Canvas.SetLeft(FirstPoint, e.GetPosition(CanvasLineImage).X - 15);
                Canvas.SetTop(FirstPoint, 0);
                CanvasLineImage.Children.Add(FirstPoint);
                isOnePoint = false;

                lines[0].Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 30, 180, 70));
                lines[0].StrokeThickness = 2;
                lines[0].X2 = lines[0].X1 = Canvas.GetLeft(FirstPoint) + 15;
                lines[0].Y1 = 0;
                lines[0].Y2 = CanvasLineImage.ActualHeight;
                lines[0].StrokeDashArray = new DoubleCollection()
                    {
                       2,3
                    };
                lines[0].Visibility = Visibility.Visible;
            }
            // The second press drops SecondPoint and detaches this handler from the canvas, so
            // further clicks on empty canvas add nothing; the handles keep their own subscriptions
            // and stay draggable. The span is split into fifths. For example, handle lefts of 85
            // and 285 give delta 40 and lines at x = 100, 140, 180, 220, 260 and 300, with the
            // outer two green and the inner four yellow.
            if (!CanvasLineImage.Children.Contains(SecondPoint) && isOnePoint)//绿色第二个点
            {
                SecondPoint.Height = CanvasLineImage.ActualHeight;
                Canvas.SetLeft(SecondPoint, e.GetPosition(CanvasLineImage).X - 15);
                Canvas.SetTop(SecondPoint, 0);
                CanvasLineImage.Children.Add(SecondPoint);
                CanvasLineImage.MouseDown -= CanvasLineImage_MouseDown;
                isHaveMousedown = false;
                double delta = (Canvas.GetLeft(SecondPoint) - Canvas.GetLeft(FirstPoint)) / 5;
                for (int i = 0; i < 6; i++)
                {
                    if (i == 0 || i == 5)
                    {
                        lines[i].Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 30, 180, 70));
                    }
                    else
                    {
                        lines[i].Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 204, 102));
                    }
                    lines[i].StrokeThickness = 2;
                    lines[i].X1 = Canvas.GetLeft(FirstPoint) + i * delta + 15;
                    lines[i].X2 = Canvas.GetLeft(FirstPoint) + i * delta + 15;
                    lines[i].Y1 = 0;
                    lines[i].Y2 = CanvasLineImage.ActualHeight;
                    lines[i].StrokeDashArray = new DoubleCollection()
                    {
                       2,3
                    };
                    lines[i].Visibility = Visibility.Visible;
                }
            }

            // A left press also starts a drag of whatever raised the event, so pressing an
            // existing handle moves that handle.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(this.CanvasLineImage);
                mouseCtrl = sender;
            }
        }
        /// <summary>
        /// Moves the dragged element with its center following the cursor x, clamped to the canvas
        /// bounds. Until SecondPoint exists only the element moves. Once both handles exist, all
        /// six lines are re-spaced, both anchor centers are clamped to [0, width], and the
        /// heart-rate label is recomputed.
        /// </summary>
        private void CanvasLineImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPoint = e.GetPosition(this.CanvasLineImage);
                if (currentPoint.X < 0)
                {
                    currentPoint.X = 0;
                }
                currentPoint.X = currentPoint.X < 0 ? 0 : currentPoint.X;
                currentPoint.X = currentPoint.X > CanvasLineImage.ActualWidth ? CanvasLineImage.ActualWidth : currentPoint.X;
                currentPoint.Y = currentPoint.Y < 0 ? 0 : currentPoint.Y;
                currentPoint.Y = currentPoint.Y > CanvasLineImage.ActualHeight ? CanvasLineImage.ActualHeight : currentPoint.Y;
                currentPoint.X = currentPoint.X < 0 ? 0 : currentPoint.X;
                Canvas.SetLeft((UIElement)this.mouseCtrl, currentPoint.X - 15);
                this.mousePoint = currentPoint;
                if (!CanvasLineImage.Children.Contains(SecondPoint))
                {
                    return;
                }
                double delta = (Canvas.GetLeft(SecondPoint) - Canvas.GetLeft(FirstPoint)) / 5;
                for (int i = 0; i < 6; i++)
                {
                    if (i == 0 || i == 5)
                    {
                        lines[i].Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 30, 180, 70));
                    }
                    else
                    {
                        lines[i].Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 204, 102));
                    }
                    lines[i].StrokeThickness = 2;
                    lines[i].X1 = Canvas.GetLeft(FirstPoint) + i * delta + 15;
                    lines[i].X2 = Canvas.GetLeft(FirstPoint) + i * delta + 15;
                    lines[i].Y1 = 0;
                    lines[i].Y2 = CanvasLineImage.ActualHeight;
                    lines[i].StrokeDashArray = new DoubleCollection()
                    {
                       2,3
                    };
                    lines[i].Visibility = Visibility.Visible;
                }
                double left_1 = Canvas.GetLeft(FirstPoint) + 15;
                if (left_1 >= CanvasLineImage.ActualWidth)
                {
                    left_1 = CanvasLineImage.ActualWidth;
                }
                if (left_1 <= 0)
                {
                    left_1 = 0;
                }
                this.anchorStart.X = left_1;
                // The handles sit at top 0, so the anchor Y values are 15 and only their X feeds
                // the heart rate.
                this.anchorStart.Y = Canvas.GetTop(FirstPoint) + 15;
                double left_2 = Canvas.GetLeft(SecondPoint) + 15;
                if (left_2 >= CanvasLineImage.ActualWidth)
                {
                    left_2 = CanvasLineImage.ActualWidth;
                }
                if (left_2 <= 0)
                {
                    left_2 = 0;
                }
                this.anchorEnd.X = left_2;
                this.anchorEnd.Y = Canvas.GetTop(SecondPoint) + 15;
                this.LabelHeartbeat.Content = UpdateHBRate();
            }
        }
        private void CanvasLineImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                IsMouseDown = false;
            }
        }
        /// <summary>
        /// Records this viewer's side on the USBBImageFactory instance before the state check, so
        /// this happens even when the press is then ignored. The marker can be grabbed only while
        /// the state label reads live.
        /// </summary>
        private void MovePoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            USBBImageFactory.GetInstance().IsLeft = IsleftSide;
            if (StateLabel.Content.ToString() != FenvoDex.Properties.Resources.StateLive)
            {
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MovePointIsMouseDown = true;//按下绿线上的红点
                MovePointmousePoint = e.GetPosition(this.CanvasImage);
                mouseCtrl = sender;
            }
        }
        /// <summary>
        /// Converts the cursor back to raw line and sample coordinates through ReDSCMap, snaps and
        /// clamps them, then maps them forward again. Because of this, the marker always lands on
        /// the scan line of a whole line index instead of following the cursor freely.
        /// </summary>
        private void MovePoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (MovePointIsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPoint = e.GetPosition(CanvasImage);
                USModels.USPoint point = new USModels.USPoint(currentPoint.X, currentPoint.Y);//绿线上红点的坐标
                this.CurrentDSC.ResetCurrentDSConverter(this.bmImage);//更改DSC的宽高
                USModels.USPoint point2 = this.CurrentDSC.ReDSCMap(point);//绿线上红点在人体解剖图上得坐标
                Canvas.SetLeft((UIElement)this.mouseCtrl, currentPoint.X - 15);
                Canvas.SetTop((UIElement)this.mouseCtrl, currentPoint.Y - 15);
                this.MovePointmousePoint = currentPoint;
                point2.X = (int)(point2.X + 0.5);
                if (point2.X < 0)
                {
                    point2.X = 0;
                }
                else if (point2.X > this.lineCount - 1)
                {
                    point2.X = this.lineCount - 1;
                }
                if (point2.Y < 10)
                {
                    point2.Y = 10;
                }
                else if (point2.Y > this.sampleCount - 10)
                {
                    point2.Y = this.sampleCount - 10;
                }
                int line = (int)point2.X;
                double line_1 = (int)point2.Y;
                this.SelectedLine = line;
                USModels.USPoint start = this.CurrentDSC.DscMap(new USModels.USPoint(line, 0));//计算人体解剖图上绿色线的起始点坐标
                USModels.USPoint end = this.CurrentDSC.DscMap(new USModels.USPoint(line, sampleCount));//计算人体解剖图上绿色线的结束点坐标
                USModels.USPoint point3 = this.CurrentDSC.DscMap(new USModels.USPoint(line, line_1));//计算红点在imageView上的坐标
                // Same bottom-edge interpolation as in SetRawImage. Here it uses MoveLine's
                // endpoints as they stand before they are updated just below.
                if (point3.Y > CanvasImage.ActualHeight)
                {
                    point3.Y = CanvasImage.ActualHeight;
                    double p = (MoveLine.Y2 - point3.Y) / (point3.Y - MoveLine.Y1);
                    point3.X = (MoveLine.X2 + MoveLine.X1 * p) / (1 + p);
                }
                if (point3.X < 0)
                {
                    point3.X = 0;
                }
                MoveLine.X1 = start.X;
                MoveLine.Y1 = start.Y;
                MoveLine.X2 = end.X;
                MoveLine.Y2 = end.Y;
                Canvas.SetLeft(MovePoint, point3.X - 15);
                Canvas.SetTop(MovePoint, point3.Y - 15);
                USModels.USPoint usPoint = new USModels.USPoint(Canvas.GetLeft(MovePoint), Canvas.GetTop(MovePoint));//目前还没使用
                // The clamp is repeated against the counts of the stored frame. These match
                // lineCount and sampleCount whenever both came from the same SetRawImage call.
                point2.X = (int)(point2.X + 0.5);
                if (point2.X < 0)
                {
                    point2.X = 0;
                }
                else if (point2.X > this.bmImage.LineCount - 1)
                {
                    point2.X = this.bmImage.LineCount - 1;
                }
                if (point2.Y < 10)
                {
                    point2.Y = 10;
                }
                else if (point2.Y > this.bmImage.SampleCount - 10)
                {
                    point2.Y = this.bmImage.SampleCount - 10;
                }
                USModels.USPoint tempPoint = this.CurrentDSC.DscMap(point2);
                //用于改变波谱的位置
                int lineStep = (int)point2.X;
                if (lineStep != this.bmLine)
                {
                    this.bmLine = lineStep;
                    if (this.OperateProbe != null)
                    {
                        this.OperateProbe.SetBMLineIndex(lineStep);
                    }
                }
                this.CurrentDSC.DscMap(new USModels.USPoint(point3.X, point3.Y));
                // Storing the clamped raw position is what lets the next SetRawImage redraw the
                // marker and line at this spot.
                this.MovePointPosition.X = point2.X;
                this.MovePointPosition.Y = point2.Y;
            }
        }
        private void MovePoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MovePointIsMouseDown)
            {
                this.MovePointIsMouseDown = false;
            }
        }
        /// <summary>
        /// Removes both handles and all six lines, so any earlier caliper measurement is discarded
        /// on every state change. In live mode caliper placement is detached; otherwise it is
        /// attached once, with isHaveMousedown guarding against duplicate handlers.
        /// </summary>
        private void InitHeartbeatEvent()
        {
            for (int i = 0; i < 6; i++)
            {
                if (CanvasLineImage.Children.Contains(lines[i]))
                {
                    CanvasLineImage.Children.Remove(lines[i]);
                    lines[i].Visibility = Visibility.Hidden;
                }
            }
            if (CanvasLineImage.Children.Contains(FirstPoint))
            {
                CanvasLineImage.Children.Remove(FirstPoint);
            }
            if (CanvasLineImage.Children.Contains(SecondPoint))
            {
                CanvasLineImage.Children.Remove(SecondPoint);
            }
            if (!Freeze)
            {
                CanvasLineImage.MouseDown -= CanvasLineImage_MouseDown;
                isHaveMousedown = false;
                return;
            }
            if (!isHaveMousedown)
            {
                CanvasLineImage.MouseDown += CanvasLineImage_MouseDown;
                isHaveMousedown = true;
            }
        }

        /// <summary>
        /// Places the nudge grid on every load: for example, an 800-wide viewer with a 100-wide
        /// grid gives left = 700 - 130 = 570. Only the first load centers the scan line on
        /// imageView with the marker at one third of its height, draws an initial ruler, replays a
        /// frame deferred for lack of size, and redraws the marks.
        /// </summary>
        private async void USViewer_Loaded(object sender, RoutedEventArgs e)
        { 
            Canvas.SetLeft(gridMoves, ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, ActualHeight * 7 / 8 - 1.3 * gridMoves.Height);
            if (loaded)
            {
                loaded = true;
                return;
            }
            loaded = true;
            MoveLine.X1 = imageView.ActualWidth / 2;
            MoveLine.Y1 = 0;
            MoveLine.X2 = imageView.ActualWidth / 2;
            MoveLine.Y2 = imageView.ActualHeight;
            Canvas.SetLeft(MovePoint, imageView.ActualWidth / 2 - 15);
            Canvas.SetTop(MovePoint, imageView.ActualHeight / 3);
            USScaleView.DrawScaleFocus(CanvasRuler, new double[] { 10000 }, this.CurrentDSC.M_dbScalePixel, Brushes.White);
            if (NeedReloadImage)
            {
                NeedReloadImage = false;
                if (generalImage != null)
                {
                    try
                    {
                        SetRawImage(generalImage);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            MarkView?.Draw(MeasureCanvasView, null);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="currentpositon">滑动时滑动条的当前位置。</param>
        /// <returns></returns>
        private DateTime? GetTimeSpan(double currentpositon)
        {
            string hrText = FenvoDex.Properties.Resources.Heartbeat + "--bpm";
            if (bmImage != null)
            {
                int canvasWidth = (int)CanvasLineImage.ActualWidth;
                int currentpositionPercent = (int)((currentpositon / (float)canvasWidth) * USRawBM.COLUMNS + 0.5);
                return CurrentRawBM.GetTime(currentpositionPercent);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Converts both anchor X values to columns and orders them, then reads the time of each
        /// column. Spans over 25 seconds give "overtime". Otherwise the span between the outer
        /// lines counts as five beats: beats = 5 / minutes, so 4 seconds (0.0667 minutes) gives 75
        /// bpm. Results that come out at or below 0 show as 0.
        /// </summary>
        protected string UpdateHBRate()
        {
            string hrText = FenvoDex.Properties.Resources.Heartbeat + "--bpm";
            if (bmImage != null)
            {
                int canvasWidth = (int)CanvasLineImage.ActualWidth;
                int anchorstartx = (int)((anchorStart.X / (float)canvasWidth) * USRawBM.COLUMNS + 0.5);
                int anchorendx = (int)((anchorEnd.X / (float)canvasWidth) * USRawBM.COLUMNS + 0.5);
                if (anchorendx < anchorstartx)
                {
                    int tmp = anchorstartx;
                    anchorstartx = anchorendx;
                    anchorendx = tmp;
                }
                DateTime starttime = CurrentRawBM.GetTime(anchorstartx);
                DateTime endtime = CurrentRawBM.GetTime(anchorendx);
                double timespan = Math.Abs(endtime.Subtract(starttime).TotalMinutes);

                if (Math.Abs(endtime.Subtract(starttime).TotalSeconds) > (25 * 1))
                {
                    hrText = "overtime";
                }
                else
                {
                    //计算HB
                    int hr = (int)(5 / (timespan));
                    if (hr <= 0)
                    {
                        hr = 0;
                    }
                    hrText = FenvoDex.Properties.Resources.Heartbeat + hr.ToString() + "bpm";
                }
            }
            return hrText;
        }
        /// <summary>
        /// Rebuilds the time scale under the raw BM image. The baseline runs from where filled
        /// columns start to the right edge: with 200 of 400 columns filled on a 600-wide canvas, it
        /// spans x = 300 to 600. With no filled lines only the baseline is drawn.
        /// </summary>
        private void drawTimeScale(Canvas canvas, USRawBM rawBM)
        {
            canvas.Children.Clear();
            Line currentLinename = new Line();
            int bmLine = rawBM.GetbmRawLines();
            currentLinename.X1 = canvas.ActualWidth - (canvas.ActualWidth * bmLine) / USRawBM.COLUMNS;
            currentLinename.X2 = canvas.ActualWidth;
            currentLinename.Y1 = canvas.ActualHeight;
            currentLinename.Y2 = canvas.ActualHeight;

            currentLinename.Stroke = Brushes.White;
            currentLinename.StrokeThickness = 1;
            canvas.Children.Add(currentLinename);
            float linecount1 = rawBM.GetbmRawLines();
            double averlineWid = canvas.ActualWidth / USRawBM.COLUMNS;
            int sec = 1;
            int currenttime = rawBM.GetbmRawLines();

            if (currenttime < 1)
            {
                return;
            }
            // While the buffer is not full, startDate becomes the time of the oldest filled
            // column. With a full buffer the static value from an earlier draw is kept.
            if (currenttime < USRawBM.COLUMNS)
            {
                startDate = CurrentRawBM.GetTime(USRawBM.COLUMNS - currenttime + 1);
            }
            DateTime currentDate = startDate;
            double spendtime = 0;
            // Below 99 filled columns, a 20-pixel tick marks where the data begins.
            if (currenttime < 99)
            {
                Line newline = new Line();
                newline.X1 = canvas.ActualWidth - currenttime * averlineWid + spendtime;
                newline.X2 = canvas.ActualWidth - currenttime * averlineWid + spendtime;
                newline.Y1 = canvas.ActualHeight;
                newline.Y2 = canvas.ActualHeight - 20;
                newline.Stroke = Brushes.White;
                newline.StrokeThickness = 1;
                canvas.Children.Add(newline);
            }
            // Walks the filled columns. From each segment start it scans forward for the first
            // column whose time is at least (sec + 1) seconds after startDate, and steps back one
            // column when the previous one lies closer to that boundary. The segment width
            // j·averlineWid gets five ticks at its fifths, four of 10 pixels and the last of 25.
            // Then sec advances and i jumps past the segment.
            for (int i = 1; i < currenttime; i++)//及时绘制时间线
            {
                DateTime t_current = CurrentRawBM.GetTime(USRawBM.COLUMNS - (currenttime - i));

                double d = 0;
                for (int j = 1; i + j <= currenttime; j++)
                {
                    DateTime t_next = CurrentRawBM.GetTime(USRawBM.COLUMNS - (currenttime - (i + j)));
                    DateTime t2_previous = CurrentRawBM.GetTime(USRawBM.COLUMNS - (currenttime - (i + j) + 1));
                    double TimeNext = (t_next.Subtract(startDate)).TotalMilliseconds - 1000 * sec;
                    double TimeNext2 = (t2_previous.Subtract(startDate)).TotalMilliseconds - 1000 * sec;
                    if (TimeNext >= 1000)
                    {
                        if ((TimeNext - 1000) > Math.Abs(TimeNext2 - 1000))
                        {
                            j--;
                        }
                        double moveDis = j * averlineWid;
                        double assistDis = moveDis / 5;


                        float len = 10;
                        // Ticks are drawn only while the segment start is more than 5 pixels from
                        // the canvas's left edge.
                        if (canvas.ActualWidth - currenttime * averlineWid + spendtime > 5)
                        {
                            for (int s = 1; s < 6; s++)
                            {
                                if (s % 5 == 0)
                                {
                                    len = 25;
                                }
                                Line newline = new Line();
                                newline.X1 = canvas.ActualWidth - currenttime * averlineWid + spendtime + assistDis * s;
                                newline.X2 = canvas.ActualWidth - currenttime * averlineWid + spendtime + assistDis * s;
                                newline.Y1 = canvas.ActualHeight;
                                newline.Y2 = canvas.ActualHeight - len;
                                newline.Stroke = Brushes.White;
                                newline.StrokeThickness = 1;
                                canvas.Children.Add(newline);
                            }
                        }
                        spendtime += moveDis;
                        sec++;
                        i += j - 1;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles presses on the measure canvas. Outside live mode, a press first deselects, then
        /// goes to whichever mark is being built: a non-trace measure gets an anchor, an annotation
        /// gets an anchor and becomes selected once complete, an arrow gets its anchor. With
        /// nothing being built, a hit on a measure shows the nudge grid and a miss hides it.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(this.MeasureCanvasView);
                mousePointColor = e.GetPosition(this.MeasureCanvasView);
                mouseCtrl = sender;
                if (!IsLive)
                {
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new Point(mousePoint.X, mousePoint.Y);
                    MarkView.Deselect();
                    // Traces are excluded here because they take their anchors from drag moves,
                    // not clicks.
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && !(MarkView.CreatingMeasure is USMeasureTrace))
                    {
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            MarkView.CreatingMeasure.AddAnchor(mousePoint, "0");
                        }
                        else
                        {
                            MarkView.CreatingMeasure.AddAnchor(mousePoint, "0");
                            // Once the measure has all its anchors it stops being the creating
                            // mark, and the nudge grid takes the viewer's own visibility.
                            if (MarkView.CreatingMeasure.IsCreateYet())
                            {
                                MarkView.CreatingMeasure = null;
                                this.gridMoves.Visibility = this.Visibility;
                            }
                            var mark1 = MarkView.HitTest(mousePoint);
                            if (mark1 != null)
                            {
                                if (mark1 is USMeasure)
                                {
                                    this.gridMoves.Visibility = this.Visibility;
                                }
                            }
                            MarkView?.Draw(MeasureCanvasView, null);
                        }

                    }
                    else if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                    {
                        MarkView.HitTest(mousePoint);

                        float x = (float)mousePoint.X;
                        float y = (float)mousePoint.Y;
                        USRect rect = new USRect(x, y, 100, 50);
                        MarkView.CreatingAnnotate.AddAnchor(mousePoint, "0");
                        if (MarkView.CreatingAnnotate.IsCreateYet())
                        {
                            MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }
                        MarkView?.Draw(MeasureCanvasView, null);
                    }
                    // An arrow from the menu takes its one anchor from this click.
                    else if (MarkView.CreatingArrow != null)
                    {
                        MarkView.CreatingArrow.AddAnchor(mousePoint);
                        MarkView.SelectedArrow = MarkView.CreatingArrow;
                        MarkView.CreatingArrow = null;
                        MarkView?.Draw(MeasureCanvasView, null);
                    }
                    else
                    {
                        var mark = MarkView.HitTest(mousePoint);
                        if (mark != null)
                        {
                            if (mark is USMeasure)
                            {
                                this.gridMoves.Visibility = Visibility.Visible;
                                MarkView?.Draw(MeasureCanvasView, null);
                            }
                        }
                        else
                        {
                            this.gridMoves.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
            // A press outside live mode that hits no mark starts a swipe, which path_MouseUp
            // judges by horizontal distance.
            if (!IsLive)//滑动切图
            {
                MarkView?.Draw(MeasureCanvasView, null);
                USMark cunzai = MarkView.HitTest(mousePoint);
                if (cunzai == null)
                {
                    slidestartPoint.X = mousePoint.X;
                    slidestartPoint.Y = mousePoint.Y;
                    isSliding = true;
                }
                mouseCtrl = sender;
            }
        }
        /// <summary>
        /// Moves the grabbed element by the cursor delta, keeping the offset at which it was
        /// grabbed. Outside live mode the point is clamped to the canvas width and to the lower two
        /// fifths of its height; a 500-high canvas allows y from 300 to 500.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPoint = e.GetPosition(this.MeasureCanvasView);
                Canvas.SetLeft((UIElement)mouseCtrl, currentPoint.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, currentPoint.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));
                if (!IsLive)//画测量图
                {
                    if (currentPoint.X <= MeasureCanvasView.ActualWidth * 0)
                    {
                        currentPoint.X = MeasureCanvasView.ActualWidth * 0;
                    }
                    if (currentPoint.X > MeasureCanvasView.ActualWidth)
                    {
                        currentPoint.X = MeasureCanvasView.ActualWidth;
                    }
                    if (currentPoint.Y <= MeasureCanvasView.ActualHeight * 3 / 5)
                    {//上边界
                        currentPoint.Y = MeasureCanvasView.ActualHeight * 3 / 5;
                    }
                    if (currentPoint.Y > MeasureCanvasView.ActualHeight)//下边界
                    {
                        currentPoint.Y = MeasureCanvasView.ActualHeight;
                    }
                    try
                    {
                        // During a trace, each new distinct position draws a red segment from the
                        // previous distinct point, named "TraceLine" so the release can remove it.
                        // The point is also added to the measure as an anchor in raw coordinates
                        // from ReDSCMap.
                        if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                        {
                            if (lastPosition.Equals(currentPoint))
                            {
                                return;
                            }
                            lastPosition.X = currentPoint.X;
                            lastPosition.Y = currentPoint.Y;

                            if (pointList.Count == 0)
                            {
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            }
                            else
                            {
                                pointList.Add(currentPoint);
                            }
                            List<Point> distinctPoints = pointList.Distinct().ToList();
                            int count = distinctPoints.Count();
                            if (currentPoint != startPoint)
                            {
                                var a = startPoint;
                                Line l1 = new Line();
                                l1.Stroke = Brushes.Red;
                                l1.StrokeThickness = 1;
                                if (count < 2)
                                    return;
                                l1.X1 = distinctPoints[count - 2].X;
                                l1.Y1 = distinctPoints[count - 2].Y;
                                l1.X2 = currentPoint.X;
                                l1.Y2 = currentPoint.Y;
                                l1.Name = "TraceLine";
                                MeasureCanvasView.Children.Add(l1);
                            }

                            USModels.USPoint point = CurrentDSC.ReDSCMap(currentPoint.X, currentPoint.Y);
                            MarkView.CreatingMeasure.AddAnchor(new Point(point.X, point.Y), "0");
                            return;
                        }
                        else if (MarkView.SelectedAnchor != null)
                        {
                            MarkView.SelectedMeasure.SetPosition(currentPoint.X, currentPoint.Y);
                            MarkView.SelectedMeasure.Draw(MeasureCanvasView, null);
                        }
                        MarkView.SelectedMeasure.Draw(MeasureCanvasView, GetTimeSpan(MarkView.SelectedAnchor.positionX));
                    }
                    catch (Exception)
                    {
                    }
                }
                mousePoint = currentPoint;
            }
        }
        // path_MouseUp 方法
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                if (!IsLive)
                {
                    IsMouseDown = false;
                    Point currentPoint = e.GetPosition(this.MeasureCanvasView);
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)MarkView.CreatingMeasure).ClosePath();
                        MarkView.CreatingMeasure = null;
                        MarkView?.Draw(MeasureCanvasView, null);
                        while (true)
                        {
                            int count = this.MeasureCanvasView.Children.Count;
                            bool removed = false;
                            int i = 0;
                            for (i = 0; i < count; i++)
                            {
                                Line line = new Line();
                                if (MeasureCanvasView.Children[i] is Line)
                                {
                                    line = (Line)MeasureCanvasView.Children[i];
                                }
                                if (MeasureCanvasView.Children[i] is Line && line.Name.ToString() == "TraceLine")
                                {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    removed = true;
                                    break;
                                }
                                bool flag = true;
                                foreach (var item in MeasureCanvasView.Children)
                                {
                                    Line line1 = new Line();
                                    if (item is Line)
                                    {
                                        if (((Line)item).Name.ToString() == "TraceLine")
                                        {
                                            flag = false;
                                            break;
                                        }
                                    }
                                    flag = true;
                                }
                                if (flag)
                                    return;

                            }
                            if (removed)
                            {
                                continue;
                            }
                            break;
                        }

                    }
                    //滑动切图
                    if (isSliding)
                    {
                        double moveDistanceX = currentPoint.X - slidestartPoint.X;

                        if (moveDistanceX > 120)
                        {
                            SlideRight();
                        }
                        if (moveDistanceX < -120)
                        {
                            SlideLeft();
                        }
                        isSliding = false;
                    }
                }
                IsMouseDown = false;
                mousePointColor = e.GetPosition(this.MeasureCanvasView);
            }
        }

        #region 测量位置修正
        /// <summary>
        /// Moves the selected anchor one MeasureMoveTick in the direction named by the pressed
        /// button. The new canvas point is converted back to raw DSC coordinates through ReDSCMap
        /// and stored as float precision. A new timer then repeats the nudge after 200 ms while the
        /// button is held, with the direction carried in its Tag. Marking the event handled keeps
        /// the press from reaching the canvas underneath.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Anchor anchor = MarkView.SelectedAnchor;
            if (anchor == null)
            {
                return;
            }
            string stringTmp = ((System.Windows.Controls.Image)sender).Name.ToString();
            double xTmp = anchor.positionX;
            double yTmp = anchor.positionY;
            if (stringTmp == "btnUp")
            {
                yTmp = yTmp - MeasureMoveTick;
            }
            if (stringTmp == "btnDown")
            {
                yTmp = yTmp + MeasureMoveTick;
            }
            if (stringTmp == "btnLeft")
            {
                xTmp = xTmp - MeasureMoveTick;
            }
            if (stringTmp == "btnRight")
            {
                xTmp = xTmp + MeasureMoveTick;
            }
            USModels.USPoint position = CurrentDSC.ReDSCMap(xTmp, yTmp);
            anchor.Location.DscX = (double)((float)position.X);
            anchor.Location.DscY = (double)((float)position.Y);
            //获取点1当前位置
            double positionCurrent1 = anchor.positionX;
            double Width = (float)MeasureCanvasView.ActualWidth;
            MarkView?.Draw(MeasureCanvasView, null);
            timerMoveMeasure = new DispatcherTimer();
            timerMoveMeasure.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timerMoveMeasure.Tag = stringTmp;
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();
            e.Handled = true;
        }
        /// <summary>
        /// Repeats one nudge per tick. The first tick drops the interval to 1 ms, so after the 200
        /// ms delay the anchor keeps moving as fast as the dispatcher runs ticks.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            Anchor anchor = MarkView.SelectedAnchor;

            double xTmp = anchor.positionX;
            double yTmp = anchor.positionY;
            timerMoveMeasure.Interval = new TimeSpan(0, 0, 0, 0, 1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                yTmp = yTmp - MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown")
            {
                yTmp = yTmp + MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
            {
                xTmp = xTmp - MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight")
            {
                xTmp = xTmp + MeasureMoveTick;
            }
            USModels.USPoint position = CurrentDSC.ReDSCMap(xTmp, yTmp);
            anchor.Location.DscX = (double)((float)position.X);
            anchor.Location.DscY = (double)((float)position.Y);
            //获取点1当前位置
            double positionCurrent1 = anchor.positionX;
            double Width = (float)MeasureCanvasView.ActualWidth;
            MarkView?.Draw(MeasureCanvasView, null);
        }
        /// <summary>
        /// Releasing the button, leaving it or lifting a touch each stop the repeat timer.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }
        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }
        #endregion

        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }

        /// <summary>
        /// Hides the nudge controls and sets both Biopsy button groups hidden.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            HideMoveMeasureControls();
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }
        /// <summary>
        /// Refuses to start a mark if one of the exact same type is already in MeasureList, or
        /// while another annotation, arrow or measure is still being created. A fifth measure in
        /// the group is refused with a message, and a second trace is refused without one.
        /// Otherwise the mark is added and becomes the creating mark of its kind, with its info or
        /// edit button wired to removal.
        /// </summary>
        public override async Task CreatMark(USMark mark)
        {
            foreach (var item in MarkView.MeasureList)
            {
                if (mark.GetType() == item.GetType())
                {
                    return;
                }
            }
            MarkView.SelectedAnnotate = null;

            if (MarkView.CreatingAnnotate != null || MarkView.CreatingArrow != null)
            {
                return;
            }
            if (MarkView.CreatingMeasure != null)
            {
                return;
            }
            if (mark is USMeasure && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
            {
                MessageBox.Show(FenvoDex.Properties.Resources.MaxMeasureCount);
                return;
            }

            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace)
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }

            MarkView.AddMark(mark);
            if (mark is USMeasure)
            {
                MarkView.CreatingMeasure = (USMeasure)mark;
                // With no frame yet the measure stays creating but returns before its scale and
                // anchor bitmap are set.
                if (bmImage == null)
                {
                    return;
                }
                // Example of the scale: if sample 0 maps to y = 20 and the last sample to y = 520,
                // the span is 500. With ImageLine 250 pixels high, the scale becomes 2 ×
                // M_dbScalePixel.
                USModels.USPoint usPointHigh = CurrentDSC.DscMap(new USModels.USPoint((int)bmImage.LineCount / 2, 0));
                USModels.USPoint usPointLow = CurrentDSC.DscMap(new USModels.USPoint((int)bmImage.LineCount / 2, (int)bmImage.SampleCount));
                // The measure scale is the mapped height of the full sample range divided by the
                // height of the M line image (ImageLine), times the converter's pixel scale.
                MarkView.CreatingMeasure.SetScale((float)(Math.Abs(usPointLow.Y - usPointHigh.Y) / ImageLine.ActualHeight * CurrentDSC.M_dbScalePixel));
                MarkView.CreatingMeasure = (USMeasure)mark;
                MarkView.CurrentMeasureCanvas = MeasureCanvasView;
                // Each listed measure type has its info button wired to RemoveCurrentMeasure; a
                // measure of any other type gets the scale and anchor bitmap without that wiring.
                if (mark is USMeasureLength)
                {
                    ((USMeasureLength)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureLength)mark;
                }
                if (mark is USMeasureArea)
                {
                    ((USMeasureArea)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureArea)mark;
                }
                if (mark is USMeasureAngle)
                {
                    ((USMeasureAngle)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureAngle)mark;
                }
                if (mark is USMeasureCRL)
                {
                    ((USMeasureCRL)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureCRL)mark;
                }
                if (mark is USMeasureBPD)
                {
                    ((USMeasureBPD)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureBPD)mark;
                }
                if (mark is USMeasureGS)
                {
                    ((USMeasureGS)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureGS)mark;
                }
                if (mark is USMeasureFL)
                {
                    ((USMeasureFL)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureFL)mark;
                }
                if (mark is USMeasureHC)
                {
                    ((USMeasureHC)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureHC)mark;
                }
                if (mark is USMeasureAC)
                {
                    ((USMeasureAC)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureAC)mark;
                }
                if (mark is USMeasureTrace)
                {
                    ((USMeasureTrace)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureTrace)mark;
                }
                if (mark is USMeasurePWSpeed)
                {
                    ((USMeasurePWSpeed)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasurePWSpeed)mark;
                }
                if (mark is USMeasurePWSD)
                {
                    ((USMeasurePWSD)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasurePWSD)mark;
                }
                if (mark is USMeasurePWHeartRate)
                {
                    ((USMeasurePWHeartRate)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasurePWHeartRate)mark;
                }
                if (mark is USMeasureBMDistance)
                {
                    ((USMeasureBMDistance)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureBMDistance)mark;
                }
                if (mark is USMeasureBMHeartRate)
                {
                    ((USMeasureBMHeartRate)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureBMHeartRate)mark;
                }
                if (mark is USMeasureBMTime)
                {
                    ((USMeasureBMTime)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureBMTime)mark;
                }
                MarkView.CreatingMeasure.SetAnchorBitmap();
            }
            else if (mark is USArrow arrow)
            {
                arrow.CurrentMeasureCanvas = MeasureCanvasView;
                arrow.SetAnchorBitmap();
                arrow.AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingArrow = arrow;
            }
            else if (mark is USAnnotate)
            {
                ((USAnnotate)mark).AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingAnnotate = (USAnnotate)mark;
            }
            // Only the kind that was just set up is non-null here, so only its active area is
            // initialised on the measure canvas.
            MarkView.CreatingAnnotate?.InitActiveArea(MeasureCanvasView);
            MarkView.CreatingMeasure?.InitActiveArea(MeasureCanvasView);
        }

        private void RectangleCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMoveMeasureControls();
        }

        /// <summary>
        /// The flip transforms are centered on the canvas size, so they are rebuilt whenever that
        /// size changes.
        /// </summary>
        private void BaseSizeCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBiopsy();
        }
    }
    #endregion
}
