/*
 * Drives a single shared WPF viewer page that shows a colour ultrasound image with overlay
 * canvases for measurements, annotations, a depth ruler and a sizing handle. Mouse handlers on
 * ColorCanvas, the path and MeasureCanvasView behave differently depending on USViewer.IsLive.
 * While frozen, a press either adds an anchor to the mark being created, or hit-tests to select an
 * existing mark and show the nudge grid, or starts a horizontal swipe that pages images on
 * release. While live, a press records the current probe gate values. The fields IsMouseDown,
 * mousePoint, pointList, isSliding and slidestartPoint carry state from press to move to release.
 * ColorDsc maps between screen and image coordinates, and size or flip changes push new geometry
 * into it and into the layer transforms.
 */
using TorriLin.OldUSKit;
using USDSC = OldUSKit.USDSC;
using FenvoDex.Model;
using FenvoDex.USMeasures;
using FenvoDex.USTools;
using FenvoDex.USViewers;
using FenvoDex.Utils;
using FenvoDex.wirelessusg3;
using FenvoDex.wirelessusg3.USArrowMeasures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using USModels;
using Brushes = System.Windows.Media.Brushes;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;


namespace FenvoDex
{
    public partial class USColorExViewer : USViewer
    {
        private EVRELIOEnhanceImage enhanceImage;
        private double oldScale;
        internal EVRELIOColorExImage colorExImage;
        private EVRELIOPowerExImage powerExImage;

        /// <summary>
        /// Gets the object from USDSCor.GetInstance(). When ColorCanvas has a positive, non-NaN
        /// layout size, it sets that object's destination size to the canvas size before returning
        /// it. Each read re-sizes the same object, so code reached from MeasureCanvasView handlers
        /// still maps coordinates against ColorCanvas's size.
        /// </summary>
        public USDSC.USDSCor ColorDsc 
        { 
            get 
            {
                var width = ColorCanvas.ActualWidth;
                var height = ColorCanvas.ActualHeight;
                var curDsc = USDSC.USDSCor.GetInstance();
                // Before the first layout pass the actual size is 0, so the object is returned
                // with whatever destination size it held last rather than being set to zero.
                if (width <= 0 || height <= 0 || double.IsNaN(width) || double.IsNaN(height))
                {
                    return curDsc;
                }
                curDsc.SetDestSize(width, height);
                return curDsc;
            }
        }
        #region 取样线条或取样框 参数
        private double lineStart;

        private double _lineEnd;
        public double lineEnd 
        { 
            get { return _lineEnd; }
            set { _lineEnd = value;  }
        }

        private double _sampleStart;
        public double sampleStart
        {
            get { return _sampleStart; }
            set { _sampleStart = value; }
        }

        private double _sampleEnd;
        public double sampleEnd
        {
            get { return _sampleEnd; }
            set 
            {
                _sampleEnd = value;
            }
        }
        private double steer;
        private int linecount;
        private int samplecount;
        private double focusposition { get; set; }   // 焦点位置
        #endregion

        private double oldFocus = -1;
        private bool needRefeshRuler = true;
        /// <summary>
        /// The lime outline uses a Transparent fill rather than no fill, so the inside of the shape
        /// still takes part in WPF hit testing.
        /// </summary>
        private Path colorSamplePath = new Path();
        Rectangle rectangle1 = new Rectangle();
        Rectangle rectangle2 = new Rectangle();
        /// <summary>
        /// This is the resize handle. The constructor sets it to 40x40 and wires its mouse events,
        /// the live-state handler adds it to ColorCanvas, and DrawSizablerectangle centres it on a
        /// corner point.
        /// </summary>
        Image ModifyColorSampleImage = new Image
        {
            Source = new BitmapImage(new Uri("/Resources/ResizeMarkCenter.png", UriKind.RelativeOrAbsolute)),
            Opacity = 0.7,
        };

        Rectangle rectangle4 = new Rectangle();
        private Point lastPosition;
        private Point startPoint = new Point();
        private Point slidestartPoint = new Point();
        /// <summary>
        /// Holds the points of a trace measure as it is dragged out. Every frozen press and every
        /// RectangleCanvas press clears it, and RectangleCanvas_MouseMove fills it.
        /// </summary>
        private List<Point> pointList = new List<Point>();
        /// <summary>
        /// Set by a press that hits no mark. The release handlers then compare horizontal travel
        /// from slidestartPoint against ±120 px to decide whether to page images.
        /// </summary>
        private bool isSliding = false;
        private Point SelectedPoint;

        /// <summary>
        /// Holds the single viewer. The constructor is private, so GetInstance is the only way to
        /// create it, and it creates the viewer on the first call.
        /// </summary>
        protected static USColorExViewer instance = null;

        public static USColorExViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USColorExViewer();
            }
            return instance;
        }

        /// <summary>
        /// BC控件点位置已被修改时的值
        /// </summary>
        private double previousR1 = -1;
        private double previousR2 = -1;
        private double previousDeadRegion = -1;

        /// <summary>
        /// Repeats anchor nudging while a move button is held. btnMoves_PreviewMouseLeftButtonDown
        /// replaces it with a new timer on every press, and the stop handlers act on whichever
        /// timer was created last.
        /// </summary>
        private DispatcherTimer timerMoveMeasure = new DispatcherTimer();

        /// <summary>
        /// InitializeComponent must run first because every named element used below comes from the
        /// XAML. The constructor then subscribes to the Biopsy and live-state events, binds the
        /// patient labels to Patient.GetInstance() and the info panels to Preset.GetInstance(),
        /// styles the overlay shapes, and hands the measure canvas and nudge grid to the base
        /// class.
        /// </summary>
        private USColorExViewer()
        {
            InitializeComponent();

            // When the Biopsy flip flags change, this subscription makes UpdateBiopsy rebuild the
            // mirror transforms of the image layers.
            Biopsy.GetInstance().UpdateViewer += UpdateBiopsy;
            // This is a static event, so this shared viewer stays subscribed for as long as the
            // event source lives.
            USViewer.LiveStateChangedEvent += USViewer_LiveStateChangedEvent;
            /* 绑定 患者信息 */
            UserIdLabel.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Patient.UserId)) { Source = Patient.GetInstance() });
            UserNameLabel.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Patient.Name)) { Source = Patient.GetInstance() });
            GenderLabel.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Patient.Gender)) { Source = Patient.GetInstance() });

            this.AgeLabel.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Patient.Age)) { Source = Patient.GetInstance() });

            this.PatientStackpanel.SetBinding(Label.VisibilityProperty, new Binding(nameof(Preset.PatientVisible)) { Source = Preset.GetInstance() });
            this.InfoStackpanel.SetBinding(Label.VisibilityProperty, new Binding(nameof(Preset.InfoVisible)) { Source = Preset.GetInstance() });
            // This binds by the literal property name "StackpanelOpacity", so renaming that Preset
            // property silently breaks the binding.
            this.InfoStackpanel.SetBinding(Label.OpacityProperty, new Binding("StackpanelOpacity") { Source = Preset.GetInstance() });

            // The page starts out labelled as live, and UpdateState later switches the label.
            // ColorCanvas_MouseUp compares this text against the freeze string before it allows
            // swipe paging.
            this.StateLabel.Content = Properties.Resources.StateLive;



            colorSamplePath.Stroke = Brushes.Lime;
            colorSamplePath.StrokeThickness = 0.5;
            colorSamplePath.Fill = Brushes.Transparent;

            // All three rectangles and the handle image share the 40x40 size. DrawSizablerectangle
            // subtracts half of the handle's Width and Height, so changing these values also
            // changes where the handle centres.
            int width = 40;
            int height = 40;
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

            // These handlers are attached once, because the handle image lives as long as the
            // singleton. They switch isSizeAdjustable and the cursor.
            ModifyColorSampleImage.MouseDown += Rectangle3_MouseDown;
            ModifyColorSampleImage.MouseUp += Rectangle3_MouseUp;
            ModifyColorSampleImage.MouseEnter += Rectangle3_MouseEnter;
            ModifyColorSampleImage.MouseLeave += Rectangle3_MouseLeave;
            // The base class reads MeasureCanvas and MeasureMoveGrid.
            // USViewer_LiveStateChangedEvent changes the z-order of the measure canvas through
            // this assignment.
            this.MeasureCanvas = MeasureCanvasView;
            this.MeasureMoveGrid = gridMoves;
        }



        /// <summary>
        /// When going live, the handle is added to ColorCanvas only if it is not already a child,
        /// because adding the same element to the panel twice throws. The measure layer is moved to
        /// z-index -100 while live and 100 while frozen, which sets whether it lies below or above
        /// the other layers of its panel.
        /// </summary>
        private void USViewer_LiveStateChangedEvent(bool obj)
        {
            if (obj)
            {
                if (!ColorCanvas.Children.Contains(ModifyColorSampleImage))
                {
                    ColorCanvas.Children.Add(ModifyColorSampleImage);
                }
                Panel.SetZIndex(MeasureCanvas, -100);
            }
            else
            {
                Panel.SetZIndex(MeasureCanvas, 100);
            }
        }

        /// <summary>
        /// Chooses one of four ScaleTransforms from the two Biopsy flags: vertical only gives
        /// (1,-1), horizontal only gives (-1,1), both give (-1,-1), and neither gives the identity.
        /// The centre is half of BaseSizeCanvas's actual size, so the image flips in place. For
        /// example, on an 800x600 canvas a vertical flip about y=300 maps y=100 to y=500. One
        /// transform instance is shared by the image, green point, colour canvas and colour image.
        /// </summary>
        void UpdateBiopsy()
        {
            if (!Biopsy.GetInstance().HorizontalRevert && Biopsy.GetInstance().VerticalRevert)
            {
                var transform = new ScaleTransform(1, -1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = transform;
                GreenPointCanvas.RenderTransform = transform;
                ColorCanvas.RenderTransform = transform;
                colorimage.RenderTransform = transform;

                // The ruler only ever receives the vertical part of the flip (its X scale is
                // always 1), because the depth scale follows up/down mirroring but not left/right
                // mirroring.
                var transformC = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = transformC;
            }
            else if (Biopsy.GetInstance().HorizontalRevert && !Biopsy.GetInstance().VerticalRevert)
            {
                var transform = new ScaleTransform(-1, 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = transform;
                GreenPointCanvas.RenderTransform = transform;
                ColorCanvas.RenderTransform = transform;
                colorimage.RenderTransform = transform;

                // With a horizontal flip only, the ruler keeps the identity transform.
                var transformC = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = transformC;
            }
            else if (Biopsy.GetInstance().HorizontalRevert && Biopsy.GetInstance().VerticalRevert)
            {
                var transform = new ScaleTransform(-1, -1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = transform;
                GreenPointCanvas.RenderTransform = transform;
                ColorCanvas.RenderTransform = transform;
                colorimage.RenderTransform = transform;

                var transformC = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = transformC;
            }
            else
            {
                var transform = new ScaleTransform(1, 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                imageView.RenderTransform = transform;
                GreenPointCanvas.RenderTransform = transform;
                ColorCanvas.RenderTransform = transform;
                colorimage.RenderTransform = transform;

                var transformC = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = transformC;
            }
        }


  

        /// <summary>
        /// 框调节右下角图标
        /// </summary>
        private void Rectangle3_MouseLeave(object sender, MouseEventArgs e)
        {
            // During an active resize the cursor keeps its resize shape even after the pointer
            // leaves the handle. It returns to the arrow only when no resize is in progress.
            if (!isSizeAdjustable)
                {
                    this.Cursor = Cursors.Arrow;
                }
        }

        /// <summary>
        /// The resize cursor is offered only while live and only when no resize has already
        /// started.
        /// </summary>
        private void Rectangle3_MouseEnter(object sender, MouseEventArgs e)
        {
            if (USViewer.IsLive && !isSizeAdjustable)
            {
                this.Cursor = Cursors.SizeNWSE;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releasing on the handle ends resize mode. The canvas mouse-up handlers also clear the
        /// flag, in case the release happens elsewhere.
        /// </summary>
        private void Rectangle3_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isSizeAdjustable = false;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Resize mode can start only while live, so a frozen image cannot have its handle dragged.
        /// </summary>
        private void Rectangle3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (USViewer.IsLive)
            {
                isSizeAdjustable = true;
                this.Cursor = Cursors.SizeNWSE;
            }
        }

        #region 图层状态及信息刷新
        public override void UpdateCount(int index, int count)
        {
            // The index is zero-based and the label is one-based. For example, index 0 of 5 images
            // shows "1/5".
            ImageCountLabel.Content = (index + 1).ToString() + "/" + count.ToString();
        }

        /// <summary>
        /// Unknown shows the saved-image label, Freeze shows the freeze label, and any value other
        /// than Unknown, Freeze or Live falls through to the replay label. Only Live also drops the
        /// current mark group and clears the measure canvas, so marks made on a frozen image do not
        /// carry over into live scanning.
        /// </summary>
        public override void UpdateState(ViewerState freeze)
        {
            if (freeze == ViewerState.Unknown)
            {
                StateLabel.Content = Properties.Resources.SavedImage;
            }
            else if (freeze == ViewerState.Freeze)
            {
                StateLabel.Content = Properties.Resources.StateFreeze;

            }
            else if (freeze == ViewerState.Live)
            {
                MarkView.TheMarkGroup = null;
                Clear(MeasureCanvasView);
                StateLabel.Content = Properties.Resources.StateLive;

            }
            else
            {
                StateLabel.Content = Properties.Resources.StateReplay;
            }

        }
        #endregion


        #region 图层 & 结果 绘制

        /// <summary>
        /// Only point3 is used: the handle image is moved so that its centre sits on it. For
        /// example, with a 40x40 handle, point3 = (200,150) gives Left 180 and Top 130. If point3
        /// equals previewPoint3, the handle is left where it is.
        /// </summary>
        private void DrawSizablerectangle(Canvas canvas, bool visible, Point point1, Point point2, Point point3, Point point4)
        {
            if (previewPoint3 == point3)
            {

            }
            else
            {
                Canvas.SetLeft(ModifyColorSampleImage, point3.X - ModifyColorSampleImage.Width / 2);
                Canvas.SetTop(ModifyColorSampleImage, point3.Y - ModifyColorSampleImage.Height / 2);
            }
        }

        #endregion

        #region 事件--触摸屏事件的转换 gestures处理

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the nudge grid near the lower right of the page. For example, a 1000x800 page
            // with a 100x100 grid gives Left 875-130=745 and Top 700-130=570.
            Canvas.SetLeft(gridMoves, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight * 7 / 8 - 1.3 * gridMoves.Height);
            needRefeshRuler = true;
            // Reading ColorDsc here sizes the converter to ColorCanvas before its pixel scale is
            // used to draw the focus marker on the ruler.
            var dscor = ColorDsc;
            USScaleView.DrawScaleFocus(CanvasRuler, new double[] { oldFocus }, dscor.M_dbScalePixel, Brushes.White);

            // 重新加载图片
            if (NeedReloadImage == true)
            {
                // The flag is cleared before the reload is attempted, so a failing SetRawImage is
                // not retried on the next load. Any exception is discarded, and the method goes on
                // to redraw the marks.
                NeedReloadImage = false;
                if (generalImage != null)
                {
                    try
                    {
                        SetRawImage(generalImage);
                    }
                    catch (Exception) { }
                }
            }


            (MarkView as USMark)?.Draw(MeasureCanvasView);
        }

        #endregion
        /// <summary>
        /// These hold the gate values read from OperateProbe at the moment of a live press.
        /// </summary>
        private int MouseDown_LineStart { get; set; }
        private int MouseDown_LineEnd { get; set; }
        private int MouseDown_SampleStart { get; set; }
        private int MouseDown_Volume { get; set; }
        /// <summary>
        /// Handles presses on the path, with positions taken relative to MeasureCanvasView. While
        /// frozen it goes down three branches in order: add an anchor to a measure being created,
        /// add an anchor to an annotation being created, or hit-test for selection and swipe. While
        /// live it only snapshots the probe gate values.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                this.mousePoint = e.GetPosition(MeasureCanvasView);
                this.mousePointColor = e.GetPosition(MeasureCanvasView);
                this.mouseCtrl = sender;
                // 冻结状态 :   测量选中操作处理
                if (!USViewer.IsLive)
                {
                    // A new press starts a fresh trace point list and fixes the swipe and trace
                    // start at the pressed point.
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new Point(mousePoint.X, mousePoint.Y);
                    // The press is converted into image coordinates up front. Only the non-trace
                    // measure branch uses it; trace-style anchors and annotations keep screen
                    // coordinates.
                    var dp = ColorDsc.ReDSCMap(mousePoint.X, mousePoint.Y);
                    // 取消选中
                    MarkView.Deselect();

                    // 创建测量图层
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && !(MarkView.CreatingMeasure is USMeasureTrace))
                    {
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            MarkView.CreatingMeasure.AddAnchor(mousePoint);
                        }
                        else
                        {
                            // A measure finishes once it has received the anchors it needs. It
                            // then stops being the creating measure, so the next press selects
                            // marks instead of extending it.
                            MarkView.CreatingMeasure.AddAnchor(dp.X, dp.Y);
                            if (MarkView.CreatingMeasure.IsCreateYet())
                            {
                                HideMoveMeasureControls();
                                MarkView.CreatingMeasure = null;
                            }
                            (MarkView as USMark)?.Draw(MeasureCanvasView);
                        }


                    }
                    // 创建注释图层  
                    else if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                    {


                        USMark found = (MarkView as USMark).HitTest(mousePoint);
                        MarkView.CreatingAnnotate.AddAnchor(mousePoint);
                        // A finished annotation becomes the selected annotation, so it stays
                        // active for editing after creation.
                        if (MarkView.CreatingAnnotate.IsCreateYet())
                        {
                            MarkView.SelectedAnnotate = (USAnnotate)MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }

                        (MarkView as USMark)?.Draw(MeasureCanvasView);
                    }
                    else
                    {
                        // 测量属性选中
                        USMark currentSelectedUSMark = (MarkView as USMark).HitTest(mousePoint);

                        // A press that hits no mark arms a swipe. The release handler decides from
                        // the horizontal distance travelled whether to page images.
                        if (!USViewer.IsLive && currentSelectedUSMark == null)
                        {
                            slidestartPoint.X = mousePoint.X;
                            slidestartPoint.Y = mousePoint.Y;
                            isSliding = true;
                        }

                        if (currentSelectedUSMark != null)
                        {
                            // The anchor state is updated before the hit mark is redrawn, so the
                            // redraw shows it as pressed.
                            ChangeAnchorStateWhenPress();
                            currentSelectedUSMark.Draw(MeasureCanvas);

                            // The nudge grid appears only for measurements. Any other kind of mark
                            // hit here leaves it as it was.
                            if (currentSelectedUSMark is USMeasure)
                            {
                                gridMoves.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            gridMoves.Visibility = Visibility.Hidden;
                        }
                    }

                }
                // 实时状态下进行波门调节处理 等同于导向模式   FenvoDex.USViewers.USViewer.IsLive == true
                else
                {
                    // While live, a press only records the current gate line and sample values
                    // from the probe.
                    this.MouseDown_LineStart = OperateProbe.GetBCLineStart();
                    this.MouseDown_LineEnd = OperateProbe.GetBCLineEnd();
                    this.MouseDown_SampleStart = OperateProbe.GetBCStartPoint();
                    this.MouseDown_Volume = OperateProbe.GetBCVolume();

                    // When the probe reports 0 for both line start and line end, fixed values 50,
                    // 77 and 10 are used for line start, line end and volume instead.
                    if (MouseDown_LineStart==0 &&MouseDown_LineEnd==0)
                    {
                        MouseDown_LineStart = 50;
                        MouseDown_LineEnd = 77;
                        MouseDown_Volume = 10;
                    }
                }

            }
        }


        /// <summary>
        /// Follows path_MouseDown step for step, except that positions are taken relative to
        /// ColorCanvas. Any change to one of these handlers should be made to the other.
        /// </summary>
        private void ColorCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                this.mousePoint = e.GetPosition(ColorCanvas);
                this.mousePointColor = e.GetPosition(ColorCanvas);
                this.mouseCtrl = sender;
                // 冻结状态 :   测量选中操作处理
                if (!USViewer.IsLive)
                {
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new Point(mousePoint.X, mousePoint.Y);
                    // The point is mapped through ColorDsc, which is sized to this same canvas, so
                    // screen and image coordinates agree here.
                    var dp = ColorDsc.ReDSCMap(mousePoint.X, mousePoint.Y);
                    // 取消选中
                    MarkView.Deselect();

                    // 创建测量图层
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && !(MarkView.CreatingMeasure is USMeasureTrace))
                    {
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            MarkView.CreatingMeasure.AddAnchor(mousePoint);
                        }
                        else
                        {
                            MarkView.CreatingMeasure.AddAnchor(dp.X, dp.Y);
                            if (MarkView.CreatingMeasure.IsCreateYet())
                            {
                                HideMoveMeasureControls();
                                MarkView.CreatingMeasure = null;
                            }
                            (MarkView as USMark)?.Draw(MeasureCanvasView);
                        }


                    }
                    // 创建注释图层  
                    else if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                    {


                        USMark found = (MarkView as USMark).HitTest(mousePoint);
                        MarkView.CreatingAnnotate.AddAnchor(mousePoint);
                        if (MarkView.CreatingAnnotate.IsCreateYet())
                        {
                            MarkView.SelectedAnnotate = (USAnnotate)MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }

                        (MarkView as USMark)?.Draw(MeasureCanvasView);
                    }
                    else
                    {
                        // 测量属性选中
                        USMark currentSelectedUSMark = (MarkView as USMark).HitTest(mousePoint);

                        // An empty-space press arms the swipe from the press position.
                        // ColorCanvas_MouseUp measures the horizontal travel from here.
                        if (!USViewer.IsLive && currentSelectedUSMark == null)
                        {
                            slidestartPoint.X = mousePoint.X;
                            slidestartPoint.Y = mousePoint.Y;
                            isSliding = true;
                        }

                        if (currentSelectedUSMark != null)
                        {
                            ChangeAnchorStateWhenPress();
                            currentSelectedUSMark.Draw(MeasureCanvas);

                            if (currentSelectedUSMark is USMeasure)
                            {
                                gridMoves.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            gridMoves.Visibility = Visibility.Hidden;
                        }
                    }

                }
                // 实时状态下进行波门调节处理 等同于导向模式   FenvoDex.USViewers.USViewer.IsLive == true
                else
                {
                    // While live, the press snapshots the same gate values as path_MouseDown,
                    // including the fallback when both line values are 0.
                    this.MouseDown_LineStart = OperateProbe.GetBCLineStart();
                    this.MouseDown_LineEnd = OperateProbe.GetBCLineEnd();
                    this.MouseDown_SampleStart = OperateProbe.GetBCStartPoint();
                    this.MouseDown_Volume = OperateProbe.GetBCVolume();

                    if (MouseDown_LineStart == 0 && MouseDown_LineEnd == 0)
                    {
                        MouseDown_LineStart = 50;
                        MouseDown_LineEnd = 77;
                        MouseDown_Volume = 10;
                    }
                }

            }
        }

        /// <summary>
        /// Acts only after a press has set IsMouseDown. While frozen, a trace measure being created
        /// is closed and the temporary red segments drawn during the drag are removed. A swipe is
        /// then evaluated. Every release clears resize mode.
        /// </summary>
        private void ColorCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown == true)
            {
                //匹配freeze按键标题显示功能 
                if (!USViewer.IsLive)
                {
                    IsMouseDown = false;
                    Point mousePointNow = e.GetPosition(ColorCanvas);

                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        (MarkView.CreatingMeasure as USMeasureTrace).ClosePath();
                        // ClosePath may complete the trace. Once it is complete, creation ends so
                        // later presses select marks instead.
                        if (MarkView.CreatingMeasure.IsCreateYet())
                        {
                            MarkView.CreatingMeasure = null;
                        }
                        (MarkView as USMark)?.Draw(MeasureCanvasView);

                        // Matching lines are collected first and removed afterwards, because
                        // removing from Children while enumerating it throws.
                        var lines = new List<Line>();
                        foreach (var item in MeasureCanvasView.Children)
                        {

                            if (item is Line)
                            {
                                Line line = (Line)item;
                                // Only the segments named "TraceLine" by RectangleCanvas_MouseMove
                                // are removed; other lines on the canvas stay.
                                if (line.Name.ToString() == "TraceLine")
                                {
                                    lines.Add(line);
                                }
                            }
                        }
                        foreach (var item in lines)
                        {
                            MeasureCanvasView.Children.Remove(item);
                        }
                    }

                    // Swipe paging needs more than 120 px of horizontal travel and a label that
                    // currently reads the freeze text. For example, a press at x=300 and release
                    // at x=150 (-150) calls SlideLeft, while a release at x=380 (+80) does
                    // nothing.
                    if (isSliding == true && StateLabel.Content.ToString() == Properties.Resources.StateFreeze)
                    {
                        if (mousePointNow.X - slidestartPoint.X > 120)
                        {
                            SlideRight();
                        }
                        if (mousePointNow.X - slidestartPoint.X < (-120))
                        {
                            SlideLeft();
                        }
                        isSliding = false;
                    }
                }

                IsMouseDown = false;
                mousePointColor = e.GetPosition(ColorCanvas);
            }
            isSizeAdjustable = false;
            // While a measure or annotation is still being created, the cursor is left as it is,
            // so the creation cursor stays visible.
            if (MarkView.CreatingAnnotate == null && MarkView.CreatingMeasure == null)
                {
                    this.Cursor = Cursors.Arrow;
                }
        }

        /// <summary>
        /// Mirrors ColorCanvas_MouseUp, with positions taken relative to MeasureCanvasView, which
        /// is the same canvas path_MouseDown used for the press.
        /// </summary>
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown == true)
            {
                //匹配freeze按键标题显示功能 
                if (!USViewer.IsLive)
                {
                    IsMouseDown = false;
                    Point mousePointNow = e.GetPosition(MeasureCanvasView);

                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        (MarkView.CreatingMeasure as USMeasureTrace).ClosePath();
                        if (MarkView.CreatingMeasure.IsCreateYet())
                        {
                            MarkView.CreatingMeasure = null;
                        }
                        (MarkView as USMark)?.Draw(MeasureCanvasView);

                        // The temporary trace segments are gathered before removal, because
                        // changing Children during the foreach would throw.
                        var lines = new List<Line>();
                        foreach (var item in MeasureCanvasView.Children)
                        {

                            if (item is Line)
                            {
                                Line line = (Line)item;
                                if (line.Name.ToString() == "TraceLine")
                                {
                                    lines.Add(line);
                                }
                            }
                        }
                        foreach (var item in lines)
                        {
                            MeasureCanvasView.Children.Remove(item);
                        }
                    }

                    // A swipe pages images only when the label shows the freeze state and the
                    // travel passes ±120 px.
                    if (isSliding == true && StateLabel.Content.ToString() == Properties.Resources.StateFreeze)
                    {
                        if (mousePointNow.X - slidestartPoint.X > 120)
                        {
                            SlideRight();
                        }
                        if (mousePointNow.X - slidestartPoint.X < (-120))
                        {
                            SlideLeft();
                        }
                        isSliding = false;
                    }
                }

                IsMouseDown = false;
                mousePointColor = e.GetPosition(MeasureCanvasView);
            }
            isSizeAdjustable = false;
            // The cursor returns to the arrow only when nothing is being created.
            if (MarkView.CreatingAnnotate == null && MarkView.CreatingMeasure == null)
                {
                    this.Cursor = Cursors.Arrow;
                }
        }

        private Nullable<bool> previousIsLiner { get; set; }



        #region ColorCanvas 放大框  以及  放大框的尺寸大小可调操作
        /// <summary>
        /// Lets other code set or read the same resize flag that the handle's mouse handlers
        /// switch.
        /// </summary>
        public void EnableSizeAdjust(bool enable)
        {
            isSizeAdjustable = enable;
        }

        public bool IsSizeAdjustable()
        {
            return isSizeAdjustable;
        }
        #endregion

        #region 测量 事件  开启accessibilityBlock
        /// <summary>
        /// Unlike the ColorCanvas and path handlers, this one does not check the live state, and it
        /// stores measure anchors in screen coordinates in both branches. After the branches it
        /// always redraws the marks and arms a swipe whenever nothing lies under the last pressed
        /// point, whichever button was pressed.
        /// </summary>
        private void RectangleCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                pointList.Clear();
                IsMouseDown = true;
                this.mousePoint = e.GetPosition(MeasureCanvasView);
                this.mouseCtrl = sender;
                SelectedPoint = mousePoint;
                startPoint = new Point(mousePoint.X, mousePoint.Y);
                MarkView.Deselect();
                // 创建测量图层
                if (base.MarkView.CreatingMeasure != null && !base.MarkView.CreatingMeasure.IsCreateYet() && !(base.MarkView.CreatingMeasure is USMeasureTrace))
                {
                    if (base.MarkView.CreatingMeasure.IsTrace())
                    {
                        base.MarkView.CreatingMeasure.AddAnchor(mousePoint);
                    }
                    else
                    {
                        base.MarkView.CreatingMeasure.AddAnchor(mousePoint);
                        if (base.MarkView.CreatingMeasure.IsCreateYet())
                        {
                            base.MarkView.CreatingMeasure = null;
                            // Finishing a measure shows the nudge grid by copying the viewer's own
                            // visibility, so the grid is visible whenever the viewer is.
                            gridMoves.Visibility = this.Visibility;
                        }
                        USMark currentSelectedUSMark = base.MarkView.HitTest(mousePoint);
                        if (currentSelectedUSMark!=null && currentSelectedUSMark is USMeasure)
                        {
                            gridMoves.Visibility = this.Visibility;
                        }
                        (base.MarkView as USMark)?.Draw(MeasureCanvasView);
                    }
                }
                else if (base.MarkView.CreatingAnnotate != null && !base.MarkView.CreatingAnnotate.IsCreateYet())  // 创建注释图层  
                {
                    // Annotation anchors use the pressed point directly. A finished annotation
                    // becomes the selected one and creation ends.
                    USMark found = (base.MarkView as USMark).HitTest(mousePoint);
                    MarkView.CreatingAnnotate.AddAnchor(mousePoint);
                    if (MarkView.CreatingAnnotate.IsCreateYet())
                    {
                        MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                        MarkView.CreatingAnnotate = null;
                    }

                    (MarkView as USMark)?.Draw(MeasureCanvasView);
                }
                else
                {
                    // With no creation pending, the press selects the measurement under the
                    // pointer and shows the nudge grid, or hides the grid when nothing is hit.
                    USMark currentSelectedUSMark = base.MarkView.HitTest(mousePoint);

                    if (currentSelectedUSMark != null)
                    {
                        if (currentSelectedUSMark is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                            (base.MarkView as USMark)?.Draw(MeasureCanvasView);
                        }
                    }
                    else
                    {
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
            }
            (MarkView as USMark)?.Draw(MeasureCanvasView);
            // 下面滑动切换历史数据图像 isSliding = true;
            if (this.MarkView.HitTest(mousePoint) == null)
            {
                slidestartPoint.X = mousePoint.X;
                slidestartPoint.Y = mousePoint.Y;
                isSliding = true;
            }
        }


        /// <summary>
        /// While the left button is held after a press, the pointer is clamped to the canvas
        /// bounds. For example, x=-12 becomes 0, and x=width+5 becomes width. The clamped point
        /// then either extends a trace being created or moves the selected measure.
        /// </summary>
        private void RectangleCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                var mousePointNow = e.GetPosition(MeasureCanvasView);
                if (mousePointNow.X <= 0)
                {
                    mousePointNow.X = 0;
                }

                if (mousePointNow.X > MeasureCanvasView.ActualWidth)
                {
                    mousePointNow.X = MeasureCanvasView.ActualWidth;
                }


                if (mousePointNow.Y <= 0)
                {
                    mousePointNow.Y = 0;
                }

                if (mousePointNow.Y > MeasureCanvasView.ActualHeight)
                {
                    mousePointNow.Y = MeasureCanvasView.ActualHeight;
                }


                try
                {
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        // A move event at the same position as the previous one is ignored, so no
                        // zero-length segment or duplicate anchor is added.
                        if (lastPosition.Equals(mousePointNow))
                        {
                            return;
                        }
                        lastPosition.X = mousePointNow.X;
                        lastPosition.Y = mousePointNow.Y;
                        // The first move records the press point rather than the current point. As
                        // a result, the first segment starts where the drag began.
                        if (pointList.Count == 0)
                        {
                            pointList.Add(new Point(startPoint.X, startPoint.Y));
                        }
                        else
                        {
                            pointList.Add(mousePointNow);
                        }
                        // Segments join consecutive distinct points, with the current point last.
                        // For example, after a press at (10,10), a move to (12,10) leaves one
                        // distinct point and returns without adding an anchor. A move to (14,10)
                        // then draws from (10,10) to (14,10) and adds an anchor.
                        List<Point> points = pointList.Distinct().ToList();
                        int x = points.Count();
                        if (mousePointNow != startPoint)
                        {
                            Line newline = new Line();
                            newline.Stroke = Brushes.Red;
                            newline.StrokeThickness = 1;
                            if (x < 2)
                            {
                                return;
                            }
                            newline.X1 = points[x - 2].X;
                            newline.Y1 = points[x - 2].Y;
                            newline.X2 = mousePointNow.X;
                            newline.Y2 = mousePointNow.Y;
                            // Naming the segment "TraceLine" lets the mouse-up handlers find and
                            // remove these temporary red lines once the trace is closed.
                            newline.Name = "TraceLine";
                            MeasureCanvasView.Children.Add(newline);
                        }
                        MarkView.CreatingMeasure.AddAnchor(mousePointNow);
                    }
                    else
                    {
                        // Outside trace creation, dragging moves the selected measure to the
                        // clamped point. Any exception in either branch is caught and that move is
                        // skipped.
                        MarkView.SelectedMeasure.SetPosition(mousePointNow.X, mousePointNow.Y);
                        MarkView.SelectedMeasure.Draw(MeasureCanvasView);
                    }
                }
                catch (Exception Ex)
                {
                }
            }
        }

        /// <summary>
        /// Closes a trace measure being created and removes its temporary segments, as the other
        /// release handlers do. Here the swipe check depends only on the ±120 px travel, not on the
        /// state label, and the cursor is always reset.
        /// </summary>
        private void RectangleCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown == true)
            {
                IsMouseDown = false;
                Point mousePointNow = e.GetPosition(MeasureCanvasView);

                if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                {
                    (MarkView.CreatingMeasure as USMeasureTrace).ClosePath();
                    if (MarkView.CreatingMeasure.IsCreateYet())
                    {
                        MarkView.CreatingMeasure = null;
                    }
                    (MarkView as USMark)?.Draw(MeasureCanvasView);

                    // The segments are collected first and removed in a second loop, because
                    // Children cannot change while it is being enumerated.
                    List<Line> lines = new List<Line>();
                    foreach (var item in MeasureCanvasView.Children)
                    {
                        if (item is Line)
                        {
                            Line line = (Line)item;
                            if (line.Name.ToString() == "TraceLine")
                            {
                                lines.Add(line);
                            }
                        }
                    }
                    foreach (var item in lines)
                    {
                        MeasureCanvasView.Children.Remove(item);
                    }
                }

                // For example, a press at x=400 and release at x=560 (+160) calls SlideRight,
                // while a travel of 100 px in either direction does nothing.
                if (isSliding == true)
                {
                    if (mousePointNow.X - slidestartPoint.X > 120)
                    {
                        SlideRight();
                    }
                    if (mousePointNow.X - slidestartPoint.X < (-120))

                    {
                        SlideLeft();
                    }
                    isSliding = false;
                }
            }
            isSizeAdjustable = false;

            {
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion

        #region 控制结果位置微调按钮    
        /// <summary>
        /// The name of the pressed button image picks the direction. The selected anchor moves by
        /// MeasureMoveTick in screen units, with Y decreasing for up because WPF's Y grows
        /// downward. The result is mapped back through ColorDsc into image coordinates and the
        /// marks are redrawn. For example, an anchor at (100,200) with btnDown and a tick of 2
        /// moves to (100,202) before mapping. The method does nothing when no anchor is selected.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Anchor selectedAnchor = MarkView.SelectedAnchor;
            if (selectedAnchor == null)
            {
                return;

            }
            String ControlName = (sender as Image).Name.ToString();
            var pX = selectedAnchor.positionX;
            var pY = selectedAnchor.positionY;
            if (ControlName == "btnUp")
            {
                pY -= MeasureMoveTick;
            }
            if (ControlName == "btnDown")
            {
                pY += MeasureMoveTick;
            }
            if (ControlName == "btnLeft")
            {
                pX -= MeasureMoveTick;
            }
            if (ControlName == "btnRight")
            {
                pX += MeasureMoveTick;
            }
            var res = ColorDsc.ReDSCMap(pX, pY);
            selectedAnchor.Location.DscX = res.X;
            selectedAnchor.Location.DscY = res.Y;
            (MarkView as USMark)?.Draw(MeasureCanvasView);
            // A hold repeats the step. The first tick comes after 200 ms, and MoveMeasure then
            // shortens the interval. The release, mouse-leave and touch-up handlers stop the
            // timer.
            timerMoveMeasure = new DispatcherTimer();
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(200);
            timerMoveMeasure.Tag = ControlName;
            timerMoveMeasure.Tick += new EventHandler(MoveMeasure);
            timerMoveMeasure.Start();
            // Handling the preview event stops the bubbling MouseDown, so the canvas underneath
            // does not also treat this press as a selection or swipe.
            e.Handled = true;
        }

        /// <summary>
        /// Repeats the step chosen by the direction name stored in the timer's Tag, using the same
        /// screen-to-image round trip as the initial press. The first tick drops the interval from
        /// 200 ms to 1 ms, so after the initial delay the anchor moves continuously.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            Anchor selectedAnchor = MarkView.SelectedAnchor;
            var pX = selectedAnchor.positionX;
            var pY = selectedAnchor.positionY;
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                pY -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown")
            {
                pY += MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
            {
                pX -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight")
            {
                pX += MeasureMoveTick;
            }
            var res = ColorDsc.ReDSCMap(pX, pY);
            selectedAnchor.Location.DscX = res.X;
            selectedAnchor.Location.DscY = res.Y;
            (MarkView as USMark)?.Draw(MeasureCanvasView);

        }

        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each of these three stop handlers checks IsEnabled first, so stopping an idle timer
            // is skipped.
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

        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }

        /// <summary>
        /// Hides the nudge controls and both sets of Biopsy buttons together.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            HideMoveMeasureControls();
            Model.Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Model.Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }
        #endregion


        /// <summary>
        /// Starts creating a new mark. It refuses while another measure or annotation is still
        /// being created, allows at most 4 measurements (a fifth shows a message), and allows only
        /// one trace per group. It then registers the mark and prepares it by kind: a measurement
        /// gets a scale, an annotation gets an edit handler, and an arrow gets an edit handler plus
        /// a cursor move. Finally it sets the active area of whatever is being created.
        /// </summary>
        public override async Task CreatMark(USMark mark)
        {
            // The selected annotation is cleared even when creation is then refused.
            MarkView.SelectedAnnotate = null;
            if (MarkView.CreatingAnnotate != null)
            {
                return;
            }
            if (MarkView.CreatingMeasure != null)
            {
                return;
            }
            if (mark is USMeasure && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
            {
                MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            // When the group already holds a trace, a second trace is refused and any pending
            // creation is cleared.
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace)
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }
            MarkView.AddMark(mark);
            var measure = mark as USMeasure;
            if (measure != null)
            {
                measure.measureInfo.Click += RemoveCurrentMeasure;
                MarkView.CreatingMeasure = measure;
                MarkView.CreatingMeasure.SetAnchorBitmap();
                MarkView.CurrentMeasureCanvas = MeasureCanvasView;
                var dscor = ColorDsc;
                // The converter is reset for the current image before its pixel scale is read, so
                // the new measurement's scale matches the image it is drawn on.
                dscor.ResetCurrentDSConverter(generalImage);
                var scale = dscor.M_dbScalePixel;
                MarkView.CreatingMeasure.SetScale(scale);
            }
            else if (mark is USAnnotate)
            {

                ((USAnnotate)mark).AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingAnnotate = (USAnnotate)mark;
            }
            else if (mark is USArrow arrow)
            {
                arrow.CurrentMeasureCanvas = MeasureCanvasView;
                arrow.SetAnchorBitmap();
                arrow.AnnotateEdit.Click += RemoveCurrentAnnotate;
                SystemFunctions.SystemScreenPoint pt;
                SystemFunctions.GetCursorPos(out pt);
                Point position = Mouse.GetPosition(this);
                // A positive value means the pointer lies below the bottom of the viewer. The
                // screen cursor is then moved up by that distance times the screen scale. For
                // example, 30 px below at a scale of 1.5 moves it up by 45 physical pixels. If
                // that would reach or pass the top of the screen, the cursor's Y is left
                // unchanged.
                double height = position.Y - this.ActualHeight;
                if (height > 0f)
                {
                    var (screenScaleX, screenScaleY) = SystemFunctions.GetScreenScaleFromVisual(this);
                    double winLeft = pt.X;
                    double winTop = pt.Y - height * screenScaleY;
                    if (winTop <= 0f)
                    {
                        winTop = pt.Y;
                    }
                    SystemFunctions.SetCursorPos((int)winLeft, (int)winTop);
                }
            }

            // Each ?. call only acts on a mark that is still being created after the branches
            // above.
            MarkView.CreatingAnnotate?.InitActiveArea(MeasureCanvasView);
            MarkView.CreatingMeasure?.InitActiveArea(MeasureCanvasView);
        }

        private void RectangleCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMoveMeasureControls();
        }

        private int offset;
        /// <summary>
        /// Set by every press handler and cleared on release. Moves and releases only act while it
        /// is set.
        /// </summary>
        private bool IsMouseDown;
        private Point previewPoint3 = new Point();
        private Point mousePoint = new Point();
        private Point mousePointColor = new Point();
        /// <summary>
        /// Stores the element that received the last left press.
        /// </summary>
        private object mouseCtrl;

        private Point previousLT_Point = new Point();
        private Point previousLB_Point = new Point();
        private Point previousRB_Point = new Point();
        private Point previousRT_Point = new Point();

        /// <summary>
        /// 计算调整后的PRF显示值。 在线阵图像上高多普勒量程下，冻结再回放， 伪彩条上3.1KHZ也计算高亮显示。
        /// 临时处理，为了兼容出差版本。
        /// PA-2C 16mm频繁更新了了软件版本， 差异为：实时条件下PRF显示为量表值， 冻结后显示为多普勒时移量。
        /// 后续要统一系统参数的显示定义， 统一使用PRF量表值显示。
        /// </summary>
        /// <param name="prfdot">PRF的值DOT，若为PA-2C16mm应该被2除到实时状态。 以当前PRF显示为准 </param>
        /// <returns>高亮显示的dot</returns>
        double ProcessPRF(double prfdot)
        {
            // Halves the value only for images whose SSID starts with "PA-2C ", while the probe is
            // connected and its acoustic power setting reads 1. For example, 62 becomes 31. In
            // every other case the value is returned unchanged. generalImage must be set before
            // this is called.
            if (generalImage.SSID.StartsWith("PA-2C ") && OperateProbe.IsConnected)
            {
                //高阶模式，且为空打模式下取1倍PRF
                if (OperateProbe.getAcousticalPower() == 1)
                {
                    prfdot = prfdot / 2;
                };
            }

            return prfdot;
        }

        /// <summary>
        /// Starts at -1, so the first call to UpdateMarkPoint always positions the green point.
        /// Later calls reposition it only when the pixel scale changes.
        /// </summary>
        double LastDscor_M_dbScalePixel = -1;
        private void UpdateMarkPoint(USDSC.USDSCor dscor)
        {
            if(LastDscor_M_dbScalePixel != dscor.M_dbScalePixel)
            {
                LastDscor_M_dbScalePixel = dscor.M_dbScalePixel;
                // The image origin is mapped to the screen and shifted 35 px left, with a floor of
                // 40. For example, an origin at x=60 gives 25, which is raised to 40, while an
                // origin at x=300 gives 265. Only the horizontal position of GreenPoint is
                // applied.
                var gp = dscor.DscMap(new USPoint(0, 0));
                gp.X = gp.X - 35;
                if (gp.X < 40)
                {
                    gp.X = 40;
                }
                gp.Y = gp.Y + 15;


                Canvas.SetLeft(GreenPoint, gp.X);
            }
        }

        /// <summary>
        /// Returns without doing anything until an image is loaded. Otherwise it resizes the
        /// converter to ColorCanvas, records the sizes for the general and BM keys, re-renders the
        /// image, ruler and marks, and then moves the green point using the new scale.
        /// </summary>
        private void USViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (generalImage == null) return;

            var dscor = ColorDsc;
            var w = (int)ColorCanvas.ActualWidth;
            var h = (int)ColorCanvas.ActualHeight;
            // Sizes are truncated to whole pixels. For example, a width of 799.6 becomes 799.
            dscor.SetDestSize(w, h);
            dscor.SetDscorDictionarySize(NKDscKeys.GENERAL_VIEWER_DSCOR, new System.Drawing.Size(w, h));

            // The result box goes 200 px from the right edge, at 1/16 of the height, with a size
            // of 100x73. It is set again below from ColorCanvas's size, and that later value is
            // the one that stays.
            USMeasureGroup.SetTopResultRect(new USRect(MeasureCanvasView.ActualWidth - 200, MeasureCanvasView.ActualHeight / 16, 100, 73));
            var dscor2 = ColorDsc;
            var w2 = (int)ColorCanvas.ActualWidth;
            // The BM entry gets 60% of the canvas height. For example, an 800x500 canvas records
            // 800x300.
            var h2 = (int)(ColorCanvas.ActualHeight*0.6);
            dscor2.SetDscorDictionarySize(NKDscKeys.BM_DSCOR, new System.Drawing.Size(w2, h2));

            // The image is re-rendered at the new size before the ruler is redrawn from the
            // converter's pixel scale.
            SetRawImage(generalImage);
            USScaleView.DrawScaleFocus(CanvasRuler, new double[] { focusposition }, dscor.M_dbScalePixel, Brushes.White);
            USMeasureGroup.SetTopResultRect(new USRect(ColorCanvas.ActualWidth - 200, ColorCanvas.ActualHeight / 16, 100, 73));
            // Marks are redrawn only while frozen, because marks are only created and shown on
            // frozen images.
            if (MarkView != null && !USViewer.IsLive)
            {
                (MarkView as USMark)?.Draw(MeasureCanvasView);
            }
            // 更新第一个标志点的坐标
            UpdateMarkPoint(dscor);
        }

        /// <summary>
        /// The flip transforms are centred on half of BaseSizeCanvas's actual size, so they are
        /// rebuilt whenever that size changes.
        /// </summary>
        private void BaseSizeCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBiopsy();
        }
    }
}
