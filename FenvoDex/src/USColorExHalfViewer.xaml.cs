using TorriLin.OldUSKit;
using FenvoDex.ExtensionMethods;
using FenvoDex.Model;
using FenvoDex.USMeasures;
using FenvoDex.USViewers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using USModels;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using Panel = System.Windows.Controls.Panel;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;

namespace FenvoDex {
    /// <summary>
    /// 彩色辅助图像显示
    /// </summary>
    public partial class USColorExHalfViewer : USViewer {
        /// <summary>
        /// Focus position from the most recent color or power frame; PutColorImage and
        /// PutPowerImage set it just before UpdateRectangle runs.
        /// </summary>
        double focusposition { get; set; }
        double oldFocus = -1;
        /// <summary>
        /// Set back to true on every Page_Loaded.
        /// </summary>
        private bool needRefeshRuler = true;


        /// <summary>
        /// After PutColorImage only colorExImage is set, and after PutPowerImage only powerExImage
        /// is set. SetRawImage(null) clears both. Other code in this class also writes colorExImage
        /// on the two half-viewer instances.
        /// </summary>
        private TorriLin.OldUSKit.EVRELIOEnhanceImage enhanceImage;
        private double oldScale = 0;
        private TorriLin.OldUSKit.EVRELIOColorExImage colorExImage;
        private TorriLin.OldUSKit.EVRELIOPowerExImage powerExImage;
        /// <summary>
        /// Steer angle and line/sample range of the color box, copied from the frame header by
        /// PutColorImage or PutPowerImage before UpdateRectangle.
        /// </summary>
        private double steer;
        private double lineStart;
        private double lineEnd;
        private double sampleStart;
        private double sampleEnd;
        private int linecount;
        private int samplecount;
        /// <summary>
        /// Last point handled during a free-trace drag; a move event that reports the same point
        /// again is ignored.
        /// </summary>
        private Point lastPosition = new Point();
        /// <summary>
        /// Press position; it becomes the first node of a free trace when the drag starts.
        /// </summary>
        private Point startPoint = new Point();
        /// <summary>
        /// Press position recorded when nothing was hit; on release, a horizontal offset beyond
        /// ±120 pixels from it triggers SlideRight or SlideLeft while isSliding is true.
        /// </summary>
        private Point slidestartPoint = new Point();
        private bool isSliding = false;
        private Point SelectedPoint;
        /// <summary>
        /// Set by the three mouse-down handlers and cleared on release; RectangleCanvas_MouseMove
        /// does nothing unless it is true.
        /// </summary>
        private bool IsMouseDown;
        private Point mousePoint = new Point();
        private Point mousePointColor = new Point();
        private object mouseCtrl = null;
        /// <summary>
        /// Probe sample-box settings read on a live press. When both line start and line end read
        /// 0, they fall back to 50 and 77 with volume 10.
        /// </summary>
        private int MouseDown_LineStart;
        private int MouseDown_LineEnd;
        private int MouseDown_SampleStart;
        private int MouseDown_Volume;
        /// <summary>
        /// Returns the converter from USDSCor.GetInstance() and sets its destination size to
        /// imageView's Width and Height. That happens only when both are positive and not NaN;
        /// otherwise the converter keeps its earlier size. WPF's Width is NaN until it is set
        /// explicitly. Every read resizes the converter, so the size follows imageView at the
        /// moment of the call.
        /// </summary>
        public OldUSKit.USDSC.USDSCor ColorDsc {
            get {
                double w = imageView.Width;
                double h = imageView.Height;
                var dsc = OldUSKit.USDSC.USDSCor.GetInstance();
                if (w <= 0 || h <= 0 || Double.IsNaN(w) || Double.IsNaN(h)) {
                    return dsc;
                }
                dsc.SetDestSize(w, h);
                return dsc;
            }
        }
        /// <summary>
        /// 线制彩色画笔
		/// </summary>
        private Path colorSamplePath = new Path();
        /// <summary>
        /// 15x15 lime squares styled in the constructor.
        /// </summary>
        private Rectangle rectangle1 = new Rectangle();
        private Rectangle rectangle2 = new Rectangle();

        
        /// <summary>
        /// Resize handle of the color box, sized 15x15 in the constructor. DrawSizablerectangle
        /// centers it and DrawPath rotates it. Its Rectangle3_ handlers switch isSizeAdjustable and
        /// the resize cursor.
        /// </summary>
        private Image ModifyColorSampleImage = new Image
        {
            Source = new BitmapImage(new Uri("/Resources/ResizeMark.png", UriKind.Relative)),
        };

        private Rectangle rectangle4 = new Rectangle();
        //自由轨迹的集合
        List<Point> pointList = new List<Point>();
        /// <summary>
        /// Repeats an arrow-button nudge; btnMoves_PreviewMouseLeftButtonDown replaces it with a
        /// new timer on each press.
        /// </summary>
        private DispatcherTimer timerMoveMeasure = new DispatcherTimer();

        /// <summary>
        /// 实例
        /// </summary>
        protected static Dictionary<int, USColorExHalfViewer> instance = new Dictionary<int, USColorExHalfViewer>();
        
        #region 构造
        /// <summary>
        /// Creates the viewer for an index only if none exists yet. Index 0 is marked as the left
        /// side and every other index as the right side, so GetInstance(0) and GetInstance(1) are
        /// the two halves.
        /// </summary>
        public static USColorExHalfViewer GetInstance(int index) {
            if (!instance.ContainsKey(index)) {
                var view = new USColorExHalfViewer();
                if(index == 0) {
                    view.IsleftSide = true;
                } else {
                    view.IsleftSide = false;
                }
                instance.Add(index, view);
            }
            return instance[index];
        }


        /// <summary>
        /// Private, so instances come only from GetInstance. Wires the biopsy flip update and the
        /// live-state handler, binds the patient labels to the Patient singleton and the panel
        /// visibility and opacity to Preset, styles the overlay shapes and hooks up the resize
        /// handle.
        /// </summary>
        private USColorExHalfViewer() {
            InitializeComponent();

            Model.Biopsy.GetInstance().UpdateViewer += UpdateBiopsy;
            LiveStateChangedEvent += USViewer_LiveStateChangedEvent;

            // Each label shows the matching Patient property and updates as the binding source
            // reports changes.
            UserIdLabel.SetBinding(ContentProperty, new Binding("UserId") { Source = Patient.GetInstance() });
            UserNameLabel.SetBinding(ContentProperty, new Binding("Name") { Source = Patient.GetInstance() });
            GenderLabel.SetBinding(ContentProperty, new Binding("Gender") { Source = Patient.GetInstance() });
            AgeLabel.SetBinding(ContentProperty, new Binding("Age") { Source = Patient.GetInstance() });

            // Whether the patient and info panels show, and how opaque the info panel is, come
            // from the Preset singleton.
            PatientStackpanel.SetBinding(VisibilityProperty, new Binding("PatientVisible") { Source = Model.Preset.GetInstance() });
            InfoStackpanel.SetBinding(VisibilityProperty, new Binding("InfoVisible") { Source = Model.Preset.GetInstance() });
            InfoStackpanel.SetBinding(OpacityProperty, new Binding("StackpanelOpacity") { Source = Model.Preset.GetInstance() });
            StateLabel.Content = Properties.Resources.StateLive;
            colorSamplePath.Stroke = Brushes.Lime;
            colorSamplePath.StrokeThickness = 2;
            colorSamplePath.Fill = Brushes.Transparent;

            // All handle shapes share this 15-pixel size; DrawSizablerectangle and DrawPath center
            // and rotate the handle using half of it.
            int width = 15;
            int height = 15;
            rectangle1.Width = width;
            rectangle1.Height = height;
            rectangle1.StrokeThickness = 1;
            rectangle1.Stroke = Brushes.Lime;
            rectangle2.Width = width;
            rectangle2.Height = height;
            rectangle2.StrokeThickness = 1;
            rectangle2.Stroke = Brushes.Lime;
            ModifyColorSampleImage.Width = width;
            ModifyColorSampleImage.Height = height;
            rectangle4.Width = width;
            rectangle4.Height = height;
            rectangle4.StrokeThickness = 1;
            rectangle4.Stroke = Brushes.Lime;

            // The handle receives mouse events on its own, separate from the canvas handlers.
            ModifyColorSampleImage.MouseDown += Rectangle3_MouseDown;
            ModifyColorSampleImage.MouseUp += Rectangle3_MouseUp;
            ModifyColorSampleImage.MouseEnter += Rectangle3_MouseEnter;
            ModifyColorSampleImage.MouseLeave += Rectangle3_MouseLeave;

            // Hands the measure canvas and move-button grid to the base-class properties;
            // USViewer_LiveStateChangedEvent later reorders MeasureCanvas.
            MeasureCanvas = MeasureCanvasView;
            MeasureMoveGrid = gridMoves;
        }

        /// <summary>
        /// When live, puts the resize handle on ColorCanvas (the Contains check keeps it from being
        /// added twice) and sends MeasureCanvas to z-index -100, below the other children for
        /// drawing and hit testing. When not live, raises MeasureCanvas to 100 so the marks sit on
        /// top.
        /// </summary>
        private void USViewer_LiveStateChangedEvent(bool obj) {
            if (obj) {
                if (!ColorCanvas.Children.Contains(ModifyColorSampleImage)) {
                    ColorCanvas.Children.Add(ModifyColorSampleImage);
                }
                Panel.SetZIndex(MeasureCanvas, -100);
            }
            else {
                Panel.SetZIndex(MeasureCanvas, 100);
            }
        }

        /// <summary>
        /// Mirrors the image layers about the center of BaseSizeCanvas according to the two biopsy
        /// revert flags; the four branches cover every combination. The ruler has its own transform
        /// about its own center and flips only vertically, only when VerticalRevert is set. For
        /// example, HorizontalRevert alone gives the layers a scale of (-1, 1) and leaves the ruler
        /// at (1, 1).
        /// </summary>
        private void UpdateBiopsy() {
            if (!Model.Biopsy.GetInstance().HorizontalRevert && Model.Biopsy.GetInstance().VerticalRevert) {
                // Centers come from ActualWidth/ActualHeight, which are 0 before layout;
                // BaseSizeCanvas_SizeChanged runs this again once sizes are known.
                ScaleTransform st = new ScaleTransform(1.0, -1.0, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = st;
                GreenPointCanvas.RenderTransform = st;
                ColorCanvas.RenderTransform = st;
                colorimage.RenderTransform = st;

                ScaleTransform st1 = new ScaleTransform(1.0, -1.0, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = st1;
            }
            else if (Model.Biopsy.GetInstance().HorizontalRevert && !Model.Biopsy.GetInstance().VerticalRevert) {
                ScaleTransform st = new ScaleTransform(-1.0, 1.0, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = st;
                GreenPointCanvas.RenderTransform = st;
                ColorCanvas.RenderTransform = st;
                colorimage.RenderTransform = st;

                // With only a horizontal flip, the ruler keeps identity scale.
                ScaleTransform st1 = new ScaleTransform(1.0, 1.0, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = st1;
            }
            else if (Model.Biopsy.GetInstance().HorizontalRevert && Model.Biopsy.GetInstance().VerticalRevert) {
                ScaleTransform st = new ScaleTransform(-1.0, -1.0, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = st;
                GreenPointCanvas.RenderTransform = st;
                ColorCanvas.RenderTransform = st;
                colorimage.RenderTransform = st;

                ScaleTransform st1 = new ScaleTransform(1.0, -1.0, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = st1;
            }
            else if (!Model.Biopsy.GetInstance().HorizontalRevert && !Model.Biopsy.GetInstance().VerticalRevert) {
                ScaleTransform st = new ScaleTransform(1.0, 1.0, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = st;
                GreenPointCanvas.RenderTransform = st;
                ColorCanvas.RenderTransform = st;
                colorimage.RenderTransform = st;

                ScaleTransform st1 = new ScaleTransform(1.0, 1.0, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = st1;
            }
        }

        /// <summary>
        /// Restores the arrow cursor unless a resize drag started on the handle is still in
        /// progress.
        /// </summary>
        private void Rectangle3_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            if (!isSizeAdjustable) {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Shows the diagonal resize cursor only in live mode and only if no resize is already
        /// running; marks the event handled so outer handlers don't process it.
        /// </summary>
        private void Rectangle3_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            if (IsLive && !isSizeAdjustable) {
                this.Cursor = Cursors.SizeNWSE;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends a handle resize. The canvas mouse-up handlers also clear isSizeAdjustable, so a
        /// release away from the handle ends the resize as well.
        /// </summary>
        private void Rectangle3_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            isSizeAdjustable = false;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Starts a handle resize only in live mode; frozen frames cannot be resized.
        /// </summary>
        private void Rectangle3_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (IsLive) {
                isSizeAdjustable = true;
                this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
            }
        }
        #endregion
        #region 继承 USViewer
        /// <summary>
        /// index is zero-based: index 2 with count 10 shows "3/10".
        /// </summary>
        public override void UpdateCount(int index, int count) {
            ImageCountLabel.Content = (index + 1).ToString() + "/" + count.ToString();
        }
        /// <summary>
        /// Switching to Live also removes the current mark group and clears everything drawn on
        /// MeasureCanvasView, because marks belong to a frozen or saved frame.
        /// </summary>
        public override void UpdateState(ViewerState freeze) {

            if (freeze == ViewerState.Unknown) {
                StateLabel.Content = Properties.Resources.SavedImage;
            }
            else if (freeze == ViewerState.Freeze) {
                StateLabel.Content = Properties.Resources.StateFreeze;
            }
            else if (freeze == ViewerState.Live) {
                MarkView.TheMarkGroup = null;
                Clear(MeasureCanvasView);
                StateLabel.Content = Properties.Resources.StateLive;
            }
            else {
                StateLabel.Content = Properties.Resources.StateReplay;
            }
        }
        #endregion
        #region 刷图像

        /// <summary>
        /// Stores the frame first, including null. With null it clears the color and power frames
        /// on this viewer, on both half viewers and on the full-size viewers, empties their
        /// canvases and returns. Otherwise it polls on a thread-pool thread until ColorCanvas has a
        /// width, then draws on the UI thread. async void means callers cannot await it, and an
        /// exception after the await does not reach a caller's try/catch.
        /// </summary>
        public override async void SetRawImage(EVRELIORawImage rawImage) {
            this.rawImage = rawImage;
            //没有帧数信息，清空一下
            if (rawImage == null) {
                powerExImage = null;
                colorExImage = null;
                USColorExViewer.GetInstance().colorExImage = null;
                USCDExViewer.GetInstance().colorExImage = null;
                // Clears both halves, including this instance, so neither one keeps the previous
                // color frame.
                USColorExHalfViewer.GetInstance(0).colorExImage = null;
                USColorExHalfViewer.GetInstance(1).colorExImage = null;
                colorimagebar.Source = null;
                colorimage.Source = null;
                GrayImage.Source = null;
                ColorCanvas.Children.Clear();
                USCDExViewer.GetInstance().ColorCanvas.Children.Clear();
                USColorExViewer.GetInstance().ColorCanvas.Children.Clear();
                MeasureCanvasView.Children.Clear();
                USCDExViewer.GetInstance().MeasureCanvasView.Children.Clear();
                return;
            }
            // Checks ActualWidth on the UI thread through Dispatcher.Invoke and sleeps 1 ms
            // between checks. There is no timeout, so the drawing below waits until ColorCanvas
            // has been laid out with a width above zero.
            await Task.Run(() => {
                while (true) {
                    if (Dispatcher.Invoke(() => ColorCanvas.ActualWidth) > 0) {
                        break;
                    }
                    else {
                        Thread.Sleep(1);
                    }
                }
            });
            // as gives null when the frame is not an EVRELIOEnhanceImage.
            ShowBImage(rawImage as EVRELIOEnhanceImage);
            // The two type checks are independent ifs; a color frame is also handed to the
            // full-size color viewer before it is drawn here.
            if (rawImage is EVRELIOColorExImage cmeta) {
                USColorExViewer.GetInstance().colorExImage = cmeta;
                PutColorImage(cmeta);
            }
            if (rawImage is EVRELIOPowerExImage pmeta) {
                USCDExViewer.GetInstance().powerExImage = pmeta;
                PutPowerImage(pmeta);
            }
        }
        /// <summary>
        /// Converts the color frame into colorimage through ColorDsc, loads the pseudo-color bar
        /// and fills the labels. It then computes the velocity scale, stores the box geometry and
        /// calls UpdateRectangle last, so that method sees this frame's values.
        /// </summary>
        private void PutColorImage(EVRELIOColorExImage colorExImage) {
            USCDExViewer.GetInstance().colorExImage = colorExImage;
            this.colorExImage = colorExImage;
            powerExImage = null;
            // With ?., a null conversion result leaves Source null instead of throwing.
            colorimage.Source = ColorDsc.DscColorExImage(colorExImage)?.ToBitmapSource();
            PseudoColorBarImage.Source = ColorDsc.PseudoColorBar()?.ToBitmapSource();

            Uplabel.Visibility = Visibility.Visible;
            Downlabel.Visibility = Visibility.Visible;

            ColorLabel.Content = "Color";
            GNLabel.Content = "GN: " + colorExImage.RawColor.Gain.ToString();
            // In a custom numeric format the letters M, h and z are copied literally, so an F0 of
            // 5 shows "CF：5.0Mhz".
            BCF0Label.Content = "CF：" + colorExImage.RawColor.F0.ToString("0.0Mhz");
            SteerLabel.Content = "Steer: " + colorExImage.RawColor.SteerDegree.ToString();

            // PRF is in Hz here: 4000 shows "PRF: 4K".
            double prf = colorExImage.RawColor.PRF / 1000.0;
            PRFLabel.Content = "PRF: " + prf.ToString() + "K";
            WFLabel.Content = "WF: " + colorExImage.RawColor.WFIndex.ToString();

            // bcf turns F0 from MHz into Hz, and BCC is half of 1540 m/s expressed in cm/s
            // (77000).
            int PRF = colorExImage.RawColor.PRF;       //原来的prf
            double bcf = colorExImage.RawColor.F0 * 1000000;    //原是F0
            double BCC = 1540.0 / 2.0 * 100.0;                  //单位 厘米/秒
            // Nyquist-style scale with a fixed 60° cosine (0.5), so the denominator equals bcf.
            // Example: PRF 1000, F0 4 gives 77000*1000/4e6 = 19.25; halved that is 9.625, plus
            // 0.05 is 9.675, so the labels show "9.7" and "-9.7".
            double vMax = BCC *PRF/(2.0* bcf* Math.Cos(Math.PI*60/180.0));
            vMax = vMax / 2 + 0.05;
            Uplabel.Content = vMax.ToString("0.0");
            // The lower label is the same magnitude with the sign flipped.
            vMax = -vMax;
            Downlabel.Content = vMax.ToString("0.0");

            // Box edges in the frame header's own line and sample units; UpdateRectangle draws the
            // box from these fields.
            lineStart = colorExImage.RawColor.LineStart;
            lineEnd = colorExImage.RawColor.LineEnd;
            sampleStart = colorExImage.RawColor.SampleStart;
            sampleEnd = colorExImage.RawColor.SampleEnd;
            steer = colorExImage.RawColor.SteerDegree;

            _ = colorExImage.ColorExFocusPosition();
            // Must be assigned before UpdateRectangle, which runs next.
            focusposition = colorExImage.ColorExFocusPosition();
            UpdateRectangle();
        }
        /// <summary>
        /// Power counterpart of PutColorImage. It clears colorExImage, converts with
        /// DscPowerExImage and the power bar, and reads the lowercase rawPower fields. It hides the
        /// velocity labels because no velocity scale is computed for power frames.
        /// </summary>
        private void PutPowerImage(EVRELIOPowerExImage powerExImage) {
            this.powerExImage = powerExImage;
            colorExImage = null;

            // Called on the converter before the power frame is converted.
            ColorDsc.GetScaleExpand();

            colorimage.Source = ColorDsc.DscPowerExImage(powerExImage)?.ToBitmapSource();
            PseudoColorBarImage.Source = ColorDsc.PseudoPowerBar()?.ToBitmapSource();

            ColorLabel.Content = "PDI";
            GNLabel.Content = "GN: " + powerExImage.rawPower.gain.ToString();
            BCF0Label.Content = "CF：" + powerExImage.rawPower.f0.ToString("0.0Mhz");
            SteerLabel.Content = "Steer: " + powerExImage.rawPower.steerDegree.ToString();

            double prf = powerExImage.rawPower.PRF / 1000.0;
            PRFLabel.Content = "PRF: " + prf.ToString() + "K";
            WFLabel.Content = "WF: " + powerExImage.rawPower.WFIndex.ToString();

            // Hidden rather than Collapsed, so the layout keeps their space.
            Uplabel.Visibility = Visibility.Hidden;
            Downlabel.Visibility = Visibility.Hidden;
            lineStart = powerExImage.rawPower.lineStart;
            lineEnd = powerExImage.rawPower.lineEnd;
            sampleStart = powerExImage.rawPower.sampleStart;
            sampleEnd = powerExImage.rawPower.sampleEnd;
            steer = powerExImage.rawPower.steerDegree;

            // As in the color path, the focus and box fields are set before UpdateRectangle.
            focusposition = powerExImage.ColorExFocusPosition();
            UpdateRectangle();
        }


        /// <summary>
        /// Only point3 is read: the handle is centered on it. For example, point3 at (200, 120)
        /// with the 15x15 handle puts its top-left corner at (192.5, 112.5).
        /// </summary>
        private void DrawSizablerectangle(Canvas canvas, bool visible, Point point1, Point point2, Point point3, Point point4) {
            Canvas.SetLeft(ModifyColorSampleImage, point3.X - ModifyColorSampleImage.Width / 2);
            Canvas.SetTop(ModifyColorSampleImage, point3.Y - ModifyColorSampleImage.Height / 2);
           
        }
        #endregion
        #region 鼠标添加线
        /// <summary>
        /// Places the move-button grid near the lower right: left is 7/8 of the width minus 1.3
        /// grid widths. For example, an 800x600 viewer with an 80x80 grid gives left 596 and top
        /// 421. It then reloads a pending image once and redraws the marks.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            Canvas.SetLeft(gridMoves, this.ActualWidth * 7 / 8 - (1.3 * gridMoves.Width));
            Canvas.SetTop(gridMoves, this.ActualHeight * 7 / 8 - (1.3 * gridMoves.Height));
            needRefeshRuler = true;

            if (NeedReloadImage) {
                // The flag is cleared before the reload, so a failing reload is not retried on the
                // next load.
                NeedReloadImage = false;
                if (generalImage != null) {
                    try {
                        // Only failures raised before SetRawImage's first await reach this catch,
                        // because the method is async void.
                        SetRawImage(generalImage);
                    }
                    catch (Exception) { }
                }
            }
            //MeasureCanvasView 上的标记重绘
            ((USMark)MarkView)?.Draw(MeasureCanvasView);
        }
        #region 彩色框图上测量线条
        /// <summary>
        /// Press on the color box, with positions taken relative to ColorCanvas. On a frozen frame
        /// it feeds anchors to the mark being created or hit-tests existing marks. In live mode it
        /// reads the probe's current box settings. After that it may arm slide tracking.
        /// </summary>
        private void ColorCanvas_MouseDown(object sender, MouseButtonEventArgs e) {
            // Tells the shared image factory which half was pressed.
            USBBImageFactory.GetInstance().IsLeft = IsleftSide;
            if (e.LeftButton == MouseButtonState.Pressed) {
                IsMouseDown = true;

                mousePoint = e.GetPosition(ColorCanvas);
                mousePointColor = e.GetPosition(ColorCanvas);
                mouseCtrl = sender;

                if (!IsLive) {
                    //自由轨迹的鼠标按下事件
                    pointList.Clear();

                    SelectedPoint = mousePoint;

                    startPoint = new Point(mousePoint.X, mousePoint.Y);

                    ((USMark)MarkView).Deselect();

                    // A free trace is excluded here because it gets its anchors from dragging in
                    // RectangleCanvas_MouseMove and is closed on release.
                    if (MarkView.CreatingMeasure != null && !((USMark)MarkView.CreatingMeasure).IsCreateYet() &&
                        !(MarkView.CreatingMeasure is USMeasureTrace)) {
                        //创建标记，鼠标叠加
                        if (MarkView.CreatingMeasure.IsTrace()) {
                            ((USMark)MarkView.CreatingMeasure).AddAnchor(mousePoint);
                        }
                        else {
                            ((USMark)MarkView.CreatingMeasure).AddAnchor(mousePoint);
                            // Once the mark has all its anchors, it stops being the mark under
                            // creation.
                            if (((USMark)MarkView.CreatingMeasure).IsCreateYet()) {
                                MarkView.CreatingMeasure = null;
                                //只有正在创建的测量完成了，测量移动按钮的视窗才显示控件
                                gridMoves.Visibility = this.Visibility;
                            }

                            USMark hitted = ((USMark)MarkView).HitTest(mousePoint);
                            if (hitted != null) {
                                if (hitted is USMeasure) {
                                    gridMoves.Visibility = this.Visibility;
                                }
                            }
                            //MeasureCanvasView 上的标记重绘
                            ((USMark)MarkView)?.Draw(MeasureCanvasView);
                        }
                    }
                    else if (MarkView.CreatingAnnotate != null && !((USMark)MarkView.CreatingAnnotate).IsCreateYet()) {
                        ((USMark)MarkView).HitTest(mousePoint);
                        USRect rect = new USRect(mousePoint.X, mousePoint.Y, 100, 50);
                        //创建标记，鼠标叠加
                        ((USMark)MarkView.CreatingAnnotate).AddAnchor(mousePoint);
                        if (((USMark)MarkView.CreatingAnnotate).IsCreateYet()) {
                            MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }
                        //MeasureCanvasView 上的标记重绘
                        ((USMark)MarkView)?.Draw(MeasureCanvasView);
                    }
                    else {
                        // With nothing being created, clicking a measure shows the move buttons
                        // and clicking empty space hides them.
                        USMark hitted = ((USMark)MarkView).HitTest(mousePoint);
                        if (hitted != null) {
                            if (hitted is USMeasure) {
                                gridMoves.Visibility = Visibility.Visible;
                                //MeasureCanvasView 上的标记重绘
                                ((USMark)MarkView)?.Draw(MeasureCanvasView);
                            }
                        }
                        else {
                            gridMoves.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else {
                    //计算相关
                    MouseDown_LineStart = OperateProbe.GetBCLineStart();
                    MouseDown_LineEnd = OperateProbe.GetBCLineEnd();
                    MouseDown_SampleStart = OperateProbe.GetBCStartPoint();
                    MouseDown_Volume = OperateProbe.GetBCVolume();
                    // Both values 0 is taken as no box from the probe, and the fixed defaults are
                    // used.
                    if (MouseDown_LineStart == 0 && MouseDown_LineEnd == 0) {
                        MouseDown_LineStart = 50;
                        MouseDown_LineEnd = 77;
                        MouseDown_Volume = 10;
                    }
                }
            }

            // On a frozen frame a press that hits no mark arms slide tracking from this point; the
            // release handler decides whether it was a swipe.
            if (!IsLive) {
                ((USMark)MarkView)?.Draw(MeasureCanvasView);
                if (((USMark)MarkView).HitTest(mousePoint) == null) {
                    slidestartPoint.X = mousePoint.X;
                    slidestartPoint.Y = mousePoint.Y;
                    isSliding = true;
                }
            }

        }

        /// <summary>
        /// 开始添加测量，画图鼠标按下判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void path_MouseDown(object sender, MouseButtonEventArgs e) {
            USBBImageFactory.GetInstance().IsLeft = IsleftSide;
            if (e.LeftButton == MouseButtonState.Pressed) {
                IsMouseDown = true;

                mousePoint = e.GetPosition(MeasureCanvasView);
                mousePointColor = e.GetPosition(MeasureCanvasView);
                mouseCtrl = sender;

                if (!IsLive) {
                    //自由轨迹的鼠标按下事件
                    pointList.Clear();

                    SelectedPoint = mousePoint;

                    startPoint = new Point(mousePoint.X, mousePoint.Y);

                    ((USMark)MarkView).Deselect();

                    // As on the color canvas, a free trace is left to the drag and release
                    // handlers.
                    if (MarkView.CreatingMeasure != null && !((USMark)MarkView.CreatingMeasure).IsCreateYet() &&
                        !(MarkView.CreatingMeasure is USMeasureTrace)) {
                        //创建标记，鼠标叠加
                        if (MarkView.CreatingMeasure.IsTrace()) {
                            ((USMark)MarkView.CreatingMeasure).AddAnchor(mousePoint);
                        }
                        else {
                            ((USMark)MarkView.CreatingMeasure).AddAnchor(mousePoint);
                            if (((USMark)MarkView.CreatingMeasure).IsCreateYet()) {
                                MarkView.CreatingMeasure = null;
                                //只有正在创建的测量完成了，测量移动按钮的视窗才显示控件
                                gridMoves.Visibility = this.Visibility;
                            }

                            USMark hitted = ((USMark)MarkView).HitTest(mousePoint);
                            if (hitted != null) {
                                if (hitted is USMeasure) {
                                    gridMoves.Visibility = this.Visibility;
                                }
                            }
                            //MeasureCanvasView 上的标记重绘
                            ((USMark)MarkView)?.Draw(MeasureCanvasView);
                        }
                    }
                    else if (MarkView.CreatingAnnotate != null && !((USMark)MarkView.CreatingAnnotate).IsCreateYet()) {
                        ((USMark)MarkView).HitTest(mousePoint);
                        USRect rect = new USRect(mousePoint.X, mousePoint.Y, 100, 50);
                        //创建标记，鼠标叠加
                        ((USMark)MarkView.CreatingAnnotate).AddAnchor(mousePoint);
                        if (((USMark)MarkView.CreatingAnnotate).IsCreateYet()) {
                            MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }
                        //MeasureCanvasView 上的标记重绘
                        ((USMark)MarkView)?.Draw(MeasureCanvasView);
                    }
                    else {
                        USMark hitted = ((USMark)MarkView).HitTest(mousePoint);
                        if (hitted != null) {
                            if (hitted is USMeasure) {
                                gridMoves.Visibility = Visibility.Visible;
                                //MeasureCanvasView 上的标记重绘
                                ((USMark)MarkView)?.Draw(MeasureCanvasView);
                            }
                        }
                        else {
                            gridMoves.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else {
                    //计算相关
                    MouseDown_LineStart = OperateProbe.GetBCLineStart();
                    MouseDown_LineEnd = OperateProbe.GetBCLineEnd();
                    MouseDown_SampleStart = OperateProbe.GetBCStartPoint();
                    MouseDown_Volume = OperateProbe.GetBCVolume();
                    if (MouseDown_LineStart == 0 && MouseDown_LineEnd == 0) {
                        MouseDown_LineStart = 50;
                        MouseDown_LineEnd = 77;
                        MouseDown_Volume = 10;
                    }
                }
            }

            // Redraws the marks and arms slide tracking when the press hit no mark.
            if (!IsLive) {
                //MeasureCanvasView 上的标记重绘
                ((USMark)MarkView)?.Draw(MeasureCanvasView);
                if (((USMark)MarkView).HitTest(mousePoint) == null) {
                    slidestartPoint.X = mousePoint.X;
                    slidestartPoint.Y = mousePoint.Y;
                    isSliding = true;
                }
            }
        }

        /// <summary>
        /// 鼠标抬起完成测量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void path_MouseUp(object sender, MouseButtonEventArgs e) {
            if (IsMouseDown) {
                if (!IsLive) {
                    IsMouseDown = false;
                    var point = e.GetPosition(MeasureCanvasView);

                    // This branch computes nothing used later.
                    if (MarkView.SelectedAnnotate == null && MarkView.SelectedMeasure == null &&
                        MarkView.CreatingAnnotate == null && MarkView.CreatingMeasure == null &&
                        StateLabel.Content.ToString() == Properties.Resources.StateLive) {
                        double mouseUp = e.GetPosition(MeasureCanvasView).Y;

                    }
                    //条件: 自由轨迹
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet()) {
                        if (MarkView.CreatingMeasure is USMeasureTrace) {
                            ((USMeasureTrace)MarkView.CreatingMeasure).ClosePath();
                            MarkView.CreatingMeasure = null;
                            //MeasureCanvasView 上的标记重绘
                            ((USMark)MarkView)?.Draw(MeasureCanvasView);
                            int i = 0;
                            //删除画自由轨迹时临时绘制的线段
                            while (true) {
                                var count = MeasureCanvasView.Children.Count;
                                i = 0;
                                for (i = 0; i < count; i++) {
                                    Line line = new Line();
                                    if (MeasureCanvasView.Children[i] is Line)
                                        line = (Line)MeasureCanvasView.Children[i];
                                    if (MeasureCanvasView.Children[i] is Line && line.Name.ToString() == "TraceLine") {
                                        MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                        break;
                                    }
                                    bool IsMarkViewing = true;
                                    foreach (var child in MeasureCanvasView.Children) {
                                        Line line1 = new Line();
                                        if (child is Line)
                                            if (((Line)child).Name.ToString() == "TraceLine") {
                                                IsMarkViewing = false;
                                                break;
                                            }
                                            else
                                                IsMarkViewing = true;
                                    }
                                    if (IsMarkViewing) {
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // Swipes count only while the label shows the frozen state (compared with the
                    // localized text). A press at X=200 released at X=350 gives +150, so
                    // SlideRight runs; at most one of the two branches can fire.
                    if (isSliding && StateLabel.Content.ToString() == Properties.Resources.StateFreeze) {
                        if (point.X - slidestartPoint.X > 120)
                            SlideRight();
                        if (point.X - slidestartPoint.X < -120)
                            SlideLeft();
                        isSliding = false;
                    }
                }

                // Also covers live presses, which skip the block above.
                IsMouseDown = false;
                mousePointColor = e.GetPosition(MeasureCanvasView);
            }
            //自由线移动恢复鼠标
            isSizeAdjustable = false;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Same as path_MouseUp, but the release position is relative to ColorCanvas. Temporary
        /// trace lines are still removed from MeasureCanvasView.
        /// </summary>
        private void ColorCanvas_MouseUp(object sender, MouseButtonEventArgs e) {
            if (IsMouseDown) {
                if (!IsLive) {
                    IsMouseDown = false;
                    // Used only for the swipe check, so swipes are measured in ColorCanvas
                    // coordinates against the slidestartPoint set by ColorCanvas_MouseDown.
                    var point = e.GetPosition(ColorCanvas);

                    if (MarkView.SelectedAnnotate == null && MarkView.SelectedMeasure == null &&
                        MarkView.CreatingAnnotate == null && MarkView.CreatingMeasure == null &&
                        StateLabel.Content.ToString() == Properties.Resources.StateLive) {
                        double mouseUp = e.GetPosition(MeasureCanvasView).Y;

                    }
                    //条件: 自由轨迹
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet()) {
                        if (MarkView.CreatingMeasure is USMeasureTrace) {
                            ((USMeasureTrace)MarkView.CreatingMeasure).ClosePath();
                            MarkView.CreatingMeasure = null;
                            //MeasureCanvasView 上的标记重绘
                            ((USMark)MarkView)?.Draw(MeasureCanvasView);
                            int i = 0;
                            //删除画自由轨迹时临时绘制的线段
                            while (true) {
                                var count = MeasureCanvasView.Children.Count;
                                i = 0;
                                for (i = 0; i < count; i++) {
                                    Line line = new Line();
                                    if (MeasureCanvasView.Children[i] is Line)
                                        line = (Line)MeasureCanvasView.Children[i];
                                    if (MeasureCanvasView.Children[i] is Line && line.Name.ToString() == "TraceLine") {
                                        MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                        break;
                                    }
                                    bool IsMarkViewing = true;
                                    foreach (var child in MeasureCanvasView.Children) {
                                        Line line1 = new Line();
                                        if (child is Line)
                                            if (((Line)child).Name.ToString() == "TraceLine") {
                                                IsMarkViewing = false;
                                                break;
                                            }
                                            else
                                                IsMarkViewing = true;
                                    }
                                    if (IsMarkViewing) {
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    if (isSliding && StateLabel.Content.ToString() == Properties.Resources.StateFreeze) {
                        if (point.X - slidestartPoint.X > 120)
                            SlideRight();
                        if (point.X - slidestartPoint.X < -120)
                            SlideLeft();
                        isSliding = false;
                    }
                }

                IsMouseDown = false;
                mousePointColor = e.GetPosition(ColorCanvas);
            }
            //自由线移动恢复鼠标
            isSizeAdjustable = false;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }


        /// <summary>
        /// Builds the box outline LT→LB→RB→RT→LT into colorSamplePath. On a linear layout the
        /// bottom and top edges are straight; otherwise they are arcs of radius r2 (LB→RB) and r1
        /// (RT→LT). It also rotates the resize handle to follow the RB→RT side and adds the path to
        /// the canvas once.
        /// </summary>
        public void DrawPath(Canvas canvas, Point LT_Point, Point LB_Point, Point RB_Point, Point RT_Point, double r1, double r2, bool isliner, double deadregion) {
            PathGeometry myPathGeometry = new PathGeometry();
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();

            myPathSegmentCollection.Add(new LineSegment(LT_Point, true));
            myPathSegmentCollection.Add(new LineSegment(LB_Point, true));

            ///弧线，就不需要画直线了
            var metaDSC = ColorDsc.GetCenterPoint();

            // The sign of deadregion swaps both arc sweep directions, so the arcs keep bulging the
            // same way as the layout turns around; isLargeArc is false, so the shorter arc is
            // drawn.
            if (!isliner) {
                if (deadregion < 0) {
                    myPathSegmentCollection.Add(new ArcSegment(RB_Point, new Size(r2, r2), 0, false, SweepDirection.Clockwise, true));
                }
                else {
                    myPathSegmentCollection.Add(new ArcSegment(RB_Point, new Size(r2, r2), 0, false, SweepDirection.Counterclockwise, true));
                }
            }
            else {
                myPathSegmentCollection.Add(new LineSegment(RB_Point, true));
            }
            myPathSegmentCollection.Add(new LineSegment(RT_Point, true));
            if (!isliner) {
                if (deadregion < 0) {
                    myPathSegmentCollection.Add(new ArcSegment(LT_Point, new Size(r1, r1), 0, false, SweepDirection.Counterclockwise, true));
                }
                else {
                    myPathSegmentCollection.Add(new ArcSegment(LT_Point, new Size(r1, r1), 0, false, SweepDirection.Clockwise, true));
                }
            }
            else {
                myPathSegmentCollection.Add(new LineSegment(LT_Point, true));
            }

            // Passed false for closed; the last segment returns to LT explicitly, so the outline
            // still closes.
            PathFigure myPathFigure = new PathFigure(LT_Point, myPathSegmentCollection, false);
            myPathFigureCollection.Add(myPathFigure);
            myPathGeometry.Figures = myPathFigureCollection;

            colorSamplePath.Data = myPathGeometry;

            // Angle of the RB→RT side plus 90°. With RT straight above RB, atan2(negative, 0) is
            // -90°, so the handle is not rotated.
            var k = RT_Point.X - RB_Point.X;
            var rotate = new RotateTransform(Math.Atan2(RT_Point.Y - RB_Point.Y, k) / Math.PI * 180 + 90)
            {
                CenterX = ModifyColorSampleImage.Width/2,
                CenterY = ModifyColorSampleImage.Width/2
            };
            ModifyColorSampleImage.RenderTransform = rotate;
            

            // Adding an element that is already a child again would throw, hence the Contains
            // check.
            if (!canvas.Children.Contains(colorSamplePath))
                canvas.Children.Add(colorSamplePath);
        }

        #endregion
        #endregion
        #region 多功能均衡按钮移动
        /// <summary>
        /// Lets outside code switch the resize mode that the handle and canvas mouse handlers also
        /// change.
        /// </summary>
        public void EnableSizeAdjust(bool enable) {
            isSizeAdjustable = enable;
        }
        public bool IsSizeAdjustable() {
            return isSizeAdjustable;
        }

        /// <summary>
        /// Press on the rectangle canvas, in MeasureCanvasView coordinates. It runs the
        /// frozen-frame mark logic regardless of live state, reads no probe settings, and arms
        /// slide tracking whenever nothing is hit.
        /// </summary>
        private void RectangleCanvas_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                pointList.Clear();
                IsMouseDown = true;

                mousePoint = e.GetPosition(MeasureCanvasView);
                mouseCtrl = sender;

                SelectedPoint = mousePoint;

                startPoint = new Point(mousePoint.X, mousePoint.Y);

                ((USMark)MarkView).Deselect();

                if (MarkView.CreatingMeasure != null && !((USMark)MarkView.CreatingMeasure).IsCreateYet() &&
                    !(MarkView.CreatingMeasure is USMeasureTrace)) {
                    //创建标记，鼠标叠加
                    if (MarkView.CreatingMeasure.IsTrace()) {
                        ((USMark)MarkView.CreatingMeasure).AddAnchor(mousePoint);
                    }
                    else {
                        ((USMark)MarkView.CreatingMeasure).AddAnchor(mousePoint);
                        if (((USMark)MarkView.CreatingMeasure).IsCreateYet()) {
                            MarkView.CreatingMeasure = null;
                            //只有正在创建的测量完成了，测量移动按钮的视窗才显示控件
                            gridMoves.Visibility = this.Visibility;
                        }

                        USMark hitted = ((USMark)MarkView).HitTest(mousePoint);
                        if (hitted != null) {
                            if (hitted is USMeasure) {
                                gridMoves.Visibility = this.Visibility;
                            }
                        }
                        //MeasureCanvasView 上的标记重绘
                        ((USMark)MarkView)?.Draw(MeasureCanvasView);
                    }
                }
                else if (MarkView.CreatingAnnotate != null && !((USMark)MarkView.CreatingAnnotate).IsCreateYet()) {
                    ((USMark)MarkView).HitTest(mousePoint);
                    USRect rect = new USRect(mousePoint.X, mousePoint.Y, 100, 50);
                    //创建标记，鼠标叠加
                    ((USMark)MarkView.CreatingAnnotate).AddAnchor(mousePoint);
                    if (((USMark)MarkView.CreatingAnnotate).IsCreateYet()) {
                        MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                        MarkView.CreatingAnnotate = null;
                    }
                    //MeasureCanvasView 上的标记重绘
                    ((USMark)MarkView)?.Draw(MeasureCanvasView);
                }
                else {
                    USMark hitted = ((USMark)MarkView).HitTest(mousePoint);
                    if (hitted != null) {
                        if (hitted is USMeasure) {
                            gridMoves.Visibility = Visibility.Visible;
                            //MeasureCanvasView 上的标记重绘
                            ((USMark)MarkView)?.Draw(MeasureCanvasView);
                        }
                    }
                    else {
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
            }

            ((USMark)MarkView)?.Draw(MeasureCanvasView);
            if (((USMark)MarkView).HitTest(mousePoint) == null) {
                slidestartPoint.X = mousePoint.X;
                slidestartPoint.Y = mousePoint.Y;
                isSliding = true;
            }
        }

        /// <summary>
        /// While the left button is held after a tracked press, it clamps the pointer to the
        /// canvas. It then extends a free trace under creation or moves the selected measure.
        /// Exceptions from either path are swallowed, so a failed step just skips that move.
        /// </summary>
        private void RectangleCanvas_MouseMove(object sender, MouseEventArgs e) {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed) {
                var point = e.GetPosition(MeasureCanvasView);

                #region 解决回到原点偏离
                // Clamping keeps anchors on the canvas. On a 640x480 canvas, (-5, 700) becomes (0,
                // 480).
                if (point.X <= 0) {
                    point.X = 0;
                }
                if (point.X > MeasureCanvasView.ActualWidth) {
                    point.X = MeasureCanvasView.ActualWidth;
                }

                if (point.Y <= 0) {
                    point.Y = 0;
                }
                if (point.Y > MeasureCanvasView.ActualHeight) {
                    point.Y = MeasureCanvasView.ActualHeight;
                }
                #endregion
                #region 测量顶点
                try {
                    //自由轨迹鼠标拖动过程
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace) {
                        #region 画测量限制节点
                        if (lastPosition.Equals(point)) {
                            return;
                        }

                        lastPosition.X = point.X;
                        lastPosition.Y = point.Y;
                        // The first move records the press position instead of the current point.
                        // Example: press at (10,10), first move to (12,10) gives a list of
                        // [(10,10)] and returns below without an anchor. A second move to (15,11)
                        // draws a line from (10,10) to (15,11) and adds an anchor.
                        if (pointList.Count == 0) {
                            pointList.Add(new Point(startPoint.X, startPoint.Y));
                        }
                        else {
                            pointList.Add(point);
                        }

                        // Distinct keeps the first occurrence of each point in order, and the line
                        // starts at the second-to-last distinct point.
                        List<Point> dropDuplicatelist = pointList.Distinct().ToList();
                        int nodecount = dropDuplicatelist.Count();
                        if (point != startPoint) {
                            Line l1 = new Line();
                            l1.Stroke = System.Windows.Media.Brushes.Red;
                            l1.StrokeThickness = 1.0;
                            if (nodecount < 2) {
                                return;
                            }
                            l1.X1 = dropDuplicatelist[nodecount - 2].X;
                            l1.Y1 = dropDuplicatelist[nodecount - 2].Y;
                            l1.X2 = point.X;
                            l1.Y2 = point.Y;
                            // The name marks it as temporary, so the release handlers can find and
                            // remove it.
                            l1.Name = "TraceLine";
                            MeasureCanvasView.Children.Add(l1);
                        }
                        #endregion
                        // The anchor is stored in converter coordinates, mapped back from the
                        // screen position through ColorDsc.
                        var dscPoint = ColorDsc.ReDSCMap(point.X, point.Y);
                        ((USMark)MarkView.CreatingMeasure).AddAnchor(new Point(dscPoint.X, dscPoint.Y));
                    }
                    else if (MarkView.SelectedAnchor != null) {
                        // Dragging with an anchor selected moves the selected measure, and only
                        // that measure is redrawn.
                        MarkView.SelectedMeasure.SetPosition(point.X, point.Y);

                        ((USMark)MarkView.SelectedMeasure).Draw(MeasureCanvasView);
                    }
                }
                catch (Exception) {
                }

                #endregion
            }
        }
        /// <summary>
        /// Release on the rectangle canvas. Unlike path_MouseUp it skips the live check, and it
        /// handles swipes in any state because there is no frozen-label check.
        /// </summary>
        private void RectangleCanvas_MouseUp(object sender, MouseButtonEventArgs e) {
            if (IsMouseDown) {
                IsMouseDown = false;

                var point = e.GetPosition(MeasureCanvasView);

                if (MarkView.SelectedAnnotate == null && MarkView.SelectedMeasure == null &&
                    MarkView.CreatingAnnotate == null && MarkView.CreatingMeasure == null &&
                    StateLabel.Content.ToString() == Properties.Resources.StateLive) {
                    double mouseUp = e.GetPosition(MeasureCanvasView).Y;
                }
                //条件: 自由轨迹
                if (MarkView.CreatingMeasure != null && !((USMark)MarkView.CreatingMeasure).IsCreateYet()) {
                    if (MarkView.CreatingMeasure is USMeasureTrace) {
                        ((USMeasureTrace)MarkView.CreatingMeasure).ClosePath();
                        MarkView.CreatingMeasure = null;
                        //MeasureCanvasView 上的标记重绘
                        ((USMark)MarkView)?.Draw(MeasureCanvasView);
                        // Same cleanup of TraceLine segments as in path_MouseUp, including the
                        // early return from the handler.
                        int i = 0;
                        //删除画自由轨迹时临时绘制的线段
                        while (true) {
                            int count = MeasureCanvasView.Children.Count;
                            i = 0;
                            for (i = 0; i < count; i++) {
                                Line line = new Line();
                                if (MeasureCanvasView.Children[i] is Line)
                                    line = (Line)MeasureCanvasView.Children[i];
                                if (MeasureCanvasView.Children[i] is Line && line.Name.ToString() == "TraceLine") {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    break;
                                }
                                bool IsMarkViewing = true;
                                foreach (var child in MeasureCanvasView.Children) {
                                    Line line1 = new Line();
                                    if (child is Line)
                                        if (((Line)child).Name.ToString() == "TraceLine") {
                                            IsMarkViewing = false;
                                            break;
                                        }
                                        else
                                            IsMarkViewing = true;
                                }
                                if (IsMarkViewing) {
                                    return;
                                }
                            }
                        }
                    }
                }

                // Same ±120-pixel swipe threshold as the other release handlers.
                if (isSliding) {
                    if (point.X - slidestartPoint.X > 120)
                        SlideRight();
                    if (point.X - slidestartPoint.X < -120)
                        SlideLeft();
                    isSliding = false;
                }
            }
            //自由线移动恢复鼠标
            isSizeAdjustable = false;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion
        #region 鼠标点击或移动该界面时候写的相关代码。

        /// <summary>
        /// Moves the selected anchor one MeasureMoveTick in the direction named by the pressed
        /// image, then starts a repeating timer. For example, with a tick of 2, an anchor at (100,
        /// 50) and btnUp, it moves to (100, 48). Does nothing when no anchor is selected.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var anchor = MarkView.SelectedAnchor;
            if (anchor == null) {
                return;
            }

            string imgCtrlName = ((Image)sender).Name.ToString();
            double nextX = anchor.positionX;
            double nextY = anchor.positionY;

            if (imgCtrlName == "btnUp") {
                nextY -= MeasureMoveTick;
            }
            if (imgCtrlName == "btnDown") {
                nextY += MeasureMoveTick;
            }
            if (imgCtrlName == "btnLeft") {
                nextX -= MeasureMoveTick;
            }
            if (imgCtrlName == "btnRight") {
                nextX += MeasureMoveTick;
            }

            //根据位置移动
            var dscPoint = ColorDsc.ReDSCMap(nextX, nextY);
            anchor.Location.DscX = dscPoint.X;
            anchor.Location.DscY = dscPoint.Y;

            double curAnchorX = anchor.positionX;
            double orginalWidth = this.MeasureCanvasView.ActualWidth;

            ((USMark)MarkView)?.Draw(MeasureCanvasView);

            // The first repeat comes after 200 ms. The Tag holds the button name so MoveMeasure
            // knows the direction.
            timerMoveMeasure = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
            timerMoveMeasure.Tag = imgCtrlName;
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();
            // Marks the preview event handled so the press does not reach the canvas handlers
            // underneath.
            e.Handled = true;
        }

        /// <summary>
        /// One repeat step in the direction stored in the timer's Tag. After the first tick it
        /// shortens the interval to 1 ms, so the anchor keeps moving as fast as the dispatcher runs
        /// ticks. Reads SelectedAnchor each tick.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e) {
            var anchor = MarkView.SelectedAnchor;
            double nextX = anchor.positionX;
            double nextY = anchor.positionY;
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp") {
                nextY -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown") {
                nextY += MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft") {
                nextX -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight") {
                nextX += MeasureMoveTick;
            }
            var dscPoint = ColorDsc.ReDSCMap(nextX, nextY);
            anchor.Location.DscX = dscPoint.X;
            anchor.Location.DscY = dscPoint.Y;

            double curAnchorX = anchor.positionX;
            double orginalWidth = this.MeasureCanvasView.ActualWidth;

            ((USMark)MarkView)?.Draw(MeasureCanvasView);
        }



        /// <summary>
        /// Release, pointer leave and touch up each stop the timer held in timerMoveMeasure.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (timerMoveMeasure.IsEnabled) {
                timerMoveMeasure.Stop();
            }
        }


        private void btnUp_MouseLeave(object sender, MouseEventArgs e) {
            if (timerMoveMeasure.IsEnabled) {
                timerMoveMeasure.Stop();
            }
        }

        private void btnMoves_TouchUp(object sender, TouchEventArgs e) {
            if (timerMoveMeasure.IsEnabled) {
                timerMoveMeasure.Stop();
            }
        }

        /// <summary>
        /// 单击隐藏按钮执行的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e) {
            HideMoveMeasureControls();

            Model.Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Model.Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }
        #endregion
        /// <summary>
        /// 创建测量或标记
        /// </summary>
        /// <param name="mark"></param>
        /// <returns>绘制结束后的异步Task</returns>
        public override async Task CreatMark(USMark mark) {
            //如果当前已经存在一个标记，先取消其编辑状态
            MarkView.SelectedAnnotate = null;

            // Only one mark can be under creation at a time.
            if (MarkView.CreatingAnnotate != null)
                return;

            if (MarkView.CreatingMeasure != null)
                return;

            // With four measures already in the group, a fifth is refused with a message.
            if (mark is USMeasure && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4) {
                System.Windows.MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace) {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }

            // The mark joins the group before its scale and handlers are set.
            MarkView.AddMark(mark);

            if (mark is USMeasure) {
                MarkView.CreatingMeasure = (USMeasure)mark;

                //让标尺和标记相匹配
                var m_dsc = ColorDsc;
                // Resets the converter to generalImage before reading the pixel scale, so the
                // measure's scale matches the frame the ruler shows.
                m_dsc.ResetCurrentDSConverter(generalImage);
                double scale = m_dsc.M_dbScalePixel;
                MarkView.CreatingMeasure.SetScale(scale);
                ((USMark)MarkView).CurrentMeasureCanvas = MeasureCanvasView;
                MarkView.CreatingMeasure = (USMeasure)mark;

                //设置删除绑定事件，并创建鼠标状态的测量类型
                if (mark is USMeasureFL_EFW) {
                    ((USMeasureFL_EFW)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureFL_EFW)mark;
                }
                else if (mark is USMeasureBPD_EFW) {
                    ((USMeasureBPD_EFW)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureBPD_EFW)mark;
                }
                else if (mark is USMeasureAngle) {
                    ((USMeasureAngle)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureAngle)mark;
                }
                else if (mark is USMeasureCRL) {
                    ((USMeasureCRL)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureCRL)mark;
                }
                else if (mark is USMeasureBPD) {
                    ((USMeasureBPD)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureBPD)mark;
                }
                else if (mark is USMeasureGS) {
                    ((USMeasureGS)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureGS)mark;
                }
                else if (mark is USMeasureFL) {
                    ((USMeasureFL)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureFL)mark;
                }
                else if (mark is USMeasureHC) {
                    ((USMeasureHC)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureHC)mark;
                }
                else if (mark is USMeasureAC) {
                    ((USMeasureAC)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureAC)mark;
                }
                else if (mark is USMeasureTrace) {
                    ((USMeasureTrace)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureTrace)mark;
                }
                else if (mark is USMeasureLength) {
                    ((USMeasureLength)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureLength)mark;
                }
                else if (mark is USMeasureArea) {
                    ((USMeasureArea)mark).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = (USMeasureArea)mark;
                }
                // Every measure gets its anchor bitmap, whatever its type.
                MarkView.CreatingMeasure.SetAnchorBitmap();
            }
            else if (mark is USAnnotate) {
                ((USAnnotate)mark).AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingAnnotate = (USAnnotate)mark;
            }
            //让标记的透明蒙层新建
            MarkView.CreatingAnnotate?.InitActiveArea(MeasureCanvasView);
            MarkView.CreatingMeasure?.InitActiveArea(MeasureCanvasView);
            
        }

        /// <summary>
        /// Leaving the rectangle canvas hides the move controls.
        /// </summary>
        private void RectangleCanvas_MouseLeave(object sender, MouseEventArgs e) {
            HideMoveMeasureControls();
        }
        /// <summary>
        /// The flip centers depend on the canvas's actual size, so they are recomputed on every
        /// resize.
        /// </summary>
        private void BaseSizeCanvas_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateBiopsy();
        }
    }
}
