/*
 * Shows a pair of ultrasound images side by side, each in its own half viewer, beneath one shared
 * measurement canvas that covers both halves. SetRawImage splits an SUSBBImage pair, picks a half
 * viewer type for each side from the image's kind, and marks the newest side as active with a lime
 * border. Mouse presses, drags and releases on the canvas do one of several things: feed anchors
 * to the mark that CreatMark has put into creation, draw a freehand trace held inside one half,
 * drag or nudge a selected anchor, or act as swipe gestures that zoom in live state and page
 * images in freeze state. The active side is kept in IsLeftViewer, in the border colours and in
 * the image factory's IsLeft flag. The remaining handlers step biopsy guide values within fixed
 * limits and save them to preferences, and redraw the ruler and marks after load or resize.
 */
using OldUSKit.USDSC;
using TorriLin.OldUSKit;
using FenvoDex.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System;
using USMeasures;
using FenvoDex.USViewers;
using System.Windows.Threading;
using FenvoDex.wirelessusg3;
using FenvoDex.wirelessusg3.BBMeasures;
using FenvoDex.wirelessusg3.USArrowMeasures;
using System.Threading.Tasks;

namespace FenvoDex
{
    /// <summary>
    /// USBBViewer.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class USBBViewer : USViewer
    {
        /// <summary>
        /// 增强图像
        /// </summary>
        EVRELIOEnhanceImage enhanceImage;
        EVRELIOEnhanceProbe enhanceProbe;

        /// <summary>
        /// Focus list that Page_Loaded passes to the ruler drawing; as a static field it is shared
        /// by every instance.
        /// </summary>
        private static double[] oldFocuses;
        private static double oldScale;


        /// <summary>
        /// Last point handled by ShowRealtimeTrace; a move event that repeats the same point
        /// returns early, so no extra segment is added for it.
        /// </summary>
        private Point lastPosition;//存储当前点
        /// <summary>
        /// Set on every left press. The trace's first point, and the half of the canvas the trace
        /// is held to, both come from it.
        /// </summary>
        private Point startPoint;//存储鼠标摁下去那个点

        /// <summary>
        /// Trace points collected during one drag. Every left press clears it, and on release the
        /// distinct points become the anchors of a BB trace measure.
        /// </summary>
        List<Point> pointList = new List<Point>();

        //滑动
        private Point slidestartPoint; private bool isSliding;

        private Point SelectedPoint;

        /// <summary>
        /// Horizontal bounds for trace points: the half of the canvas where the trace started. For
        /// example, on an 800-wide canvas a start at x 500 gives 400..800.
        /// </summary>
        private double MaxTraceX;
        private double MinTraceX;

        /// <summary>
        /// Backing field for GetInstance; the constructor is private, so this is the only way to
        /// obtain the page.
        /// </summary>
        protected static USBBViewer instance;
        public override bool IsSupportBiopsy()
        {
            return true;
        }

        /// <summary>
        /// Returns the shared converter after sizing its destination to one half of the canvas,
        /// since each image fills half the width.
        /// </summary>
        public USDSCor CurrentDSC
        {
            get
            {
                double theMatrixWidth = MeasureCanvasView.ActualWidth;
                double theMatrixHeight = MeasureCanvasView.ActualHeight;
                USDSCor dsc = USDSCor.GetInstance();
                // Before layout the canvas size can be zero or NaN; the converter is then returned
                // with whatever destination size it already had.
                if (theMatrixWidth <= 0 || theMatrixHeight <= 0 || double.IsNaN(theMatrixWidth) || double.IsNaN(theMatrixHeight))
                {
                    return dsc;
                }
                // Each half is half the width minus 8. For example, a canvas of 1000×600 gives a
                // destination of 492×600.
                dsc.SetDestSize(theMatrixWidth / 2.0 - 8, theMatrixHeight);
                return dsc;
            }
        }

        /// <summary>
        /// Creates the page on the first call and returns that same object afterwards. WPF controls
        /// must be created on the UI thread, so the first call belongs there.
        /// </summary>
        public static USBBViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USBBViewer();
            }
            return instance;
        }
        #region 左右视图
        /// <summary>
        /// The last half viewer chosen for the left side. If a new left image is null or fails
        /// IsEnhanceImage, no viewer is chosen, and this previous viewer still receives the image.
        /// </summary>
        protected static USViewer currentLeftViewer;      // 上次使用的左图像视图
        protected static USViewer currentRightViewer;      // 上次使用的右图像视图
        /// <summary>
        /// Keys passed to the BM and PW half viewers' GetInstance to pick a side; the colour-ex and
        /// enhance half viewers take 0 and 1 instead.
        /// </summary>
        public const string LeftScreen = "LeftScreen";
        public const string RightScreen = "RightScreen";

        /// <summary>
        /// Which half is active. SetRawImage sets it from LeftIsNew, and a frozen-state click sets
        /// it from the click's x position.
        /// </summary>
        private bool IsLeftViewer = true; // 默认是左图
        #endregion
        private USBBViewer()
        {
            InitializeComponent();
            // The label contents and panel visibility come from the Patient and Preset singletons
            // rather than from values set in this class.
            UserIdLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Path = new PropertyPath("UserId"), Source = Patient.GetInstance() });
            UserNameLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Path = new PropertyPath("Name"), Source = Patient.GetInstance() });
            GenderLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Path = new PropertyPath("Gender"), Source = Patient.GetInstance() });
            AgeLabel.SetBinding(ContentControl.ContentProperty, new Binding() { Path = new PropertyPath("Age"), Source = Patient.GetInstance() });
            PatientStackpanel.SetBinding(ContentControl.VisibilityProperty, new Binding() { Path = new PropertyPath("PatientVisible"), Source = Preset.GetInstance() });
            InfoStackpanel.SetBinding(ContentControl.VisibilityProperty, new Binding() { Path = new PropertyPath("InfoVisible"), Source = Preset.GetInstance() });
            InfoStackpanel.SetBinding(ContentControl.OpacityProperty, new Binding() { Path = new PropertyPath("StackpanelOpacity"), Source = Preset.GetInstance() });
            StateLabel.Content = Properties.Resources.StateLive;

            // Points the base viewer's canvas and move-grid fields at this page's controls; code
            // such as currentlySelectedMark.Draw(MeasureCanvas, …) and ShowRealtimeTrace uses
            // them.
            MeasureCanvas = MeasureCanvasView;
            MeasureMoveGrid = gridMoves;
            // Polls once a second instead of reacting to state changes: the canvas is hidden while
            // live and visible otherwise. Marks can therefore take up to about a second to appear
            // after freezing.
            new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal,
                (object sender, EventArgs even) =>
                {
                    if (IsLive)
                    {
                        MeasureCanvasView.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        MeasureCanvasView.Visibility = Visibility.Visible;
                    }
                }, this.Dispatcher);
        }

        public override void UpdateCount(int index, int count)
        {
            // index is zero-based and the label is one-based. For example, index 0 of 12 shows
            // "1/12".
            int controlNo = index + 1;
            ImageCountLabel.Content = controlNo.ToString() + "/" + count.ToString();
        }

        public override void UpdateState(ViewerState freeze)
        {
            // Unknown marks a saved image; the label is set and the method returns before the
            // other states are checked.
            if (freeze == ViewerState.Unknown)
            {
                StateLabel.Content = Properties.Resources.SavedImage; return;
            }
            if (freeze == ViewerState.Freeze)
            {
                StateLabel.Content = Properties.Resources.StateFreeze;
            }
            else if (freeze == ViewerState.Live)
            {
                // Going live drops the mark group and clears the canvas, so marks from a frozen
                // frame are not left over live images.
                MarkView.TheMarkGroup = null;
                Clear(MeasureCanvasView);
                StateLabel.Content = Properties.Resources.StateLive;
            }
            else
            {
                // Any state other than Unknown, Freeze and Live is labelled as replay.
                StateLabel.Content = Properties.Resources.StateReplay;
            }
        }

        public void PreloadViewer(USViewer viewer)
        {
            // Puts the viewer into the left container ahead of any image; ChangeViewer later
            // returns early if the same viewer is chosen again.
            ChangeViewer(LeftViewContainer, viewer);
        }

        #region 模式

        /// <summary>
        /// 图像模式
        /// </summary>
        public static void ChangeViewer(ContentControl viewArea, USViewer newViewer)
        {
            // A null container is ignored. The viewer is always shown inside a Frame that is the
            // container's content.
            if (viewArea == null) return;
            if (viewArea.Content is System.Windows.Controls.Frame frame)
            {
                // The same viewer already in this frame: returns without building a new frame, so
                // repeated images of one kind keep their host.
                if (frame.Content == newViewer) return;
                // The viewer leaves its frame, so it can be shown in a new one later.
                frame.Content = null;
            }
            // A fresh Frame with navigation UI hidden, so no back or forward bar shows above the
            // viewer.
            var fr = new System.Windows.Controls.Frame();
            fr.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
            fr.Content = newViewer;
            viewArea.Content = fr;
        }

        #endregion

        #region 图像处理
        /// <summary>
        /// If the left container has no width yet, waits on a worker thread, checking every
        /// millisecond until it has one. Being async void, the caller does not wait for this method
        /// to finish.
        /// </summary>
        public override async void SetRawImage(EVRELIORawImage BBImage)
        {
            if (LeftViewContainer.ActualWidth <= 0)
            {
                await Task.Run(() =>
                {
                    while (true)
                    {
                        if (LeftViewContainer.ActualWidth > 0) return;
                        System.Threading.Thread.Sleep(1);
                    }
                });
            }

            // Stored before the type check, so any raw image becomes generalImage, which
            // CreatMark, resize and reload use. Only SUSBBImage pairs are split and displayed.
            generalImage = BBImage;
            if (BBImage is SUSBBImage bbImage)
            {
                // LeftIsNew decides the active half: the newer side gets the lime border and sets
                // IsLeftViewer.
                if (bbImage.LeftIsNew)
                {
                    IsLeftViewer = true;
                    LeftBorder.BorderBrush = Brushes.Lime;
                    RightBorder.BorderBrush = Brushes.Black;
                    
                }
                else
                {
                    IsLeftViewer = false;
                    LeftBorder.BorderBrush = Brushes.Black;
                    RightBorder.BorderBrush = Brushes.Lime;

                }
                // The first matching check picks the left half viewer. Colour-ex and power-ex
                // share the colour-ex viewer at index 0, and anything unmatched goes to the
                // general enhance half viewer.
                var leftImage = bbImage.LImage;
                if (leftImage != null && leftImage.IsEnhanceImage())
                {
                    if (leftImage.IsColorExImage())
                    {
                        ChangeViewer(LeftViewContainer, USColorExHalfViewer.GetInstance(0));
                        currentLeftViewer = USColorExHalfViewer.GetInstance(0);
                    }
                    else if (leftImage.IsBMImage())
                    {
                        ChangeViewer(LeftViewContainer, USBMHalfViewer.GetInstance(LeftScreen));
                        currentLeftViewer = USBMHalfViewer.GetInstance(LeftScreen);
                    }
                    else if (leftImage.IsPowerExImage())
                    {
                        ChangeViewer(LeftViewContainer, USColorExHalfViewer.GetInstance(0));
                        currentLeftViewer = USColorExHalfViewer.GetInstance(0);
                    }
                    else if (leftImage.IsPWExImage())
                    {
                        ChangeViewer(LeftViewContainer, USPWExHalfViewer.GetInstance(LeftScreen));
                        currentLeftViewer = USPWExHalfViewer.GetInstance(LeftScreen);
                    }
                    else
                    {
                        ChangeViewer(LeftViewContainer, USEnhanceHalfViewer.GetInstance(0));
                        currentLeftViewer = USEnhanceHalfViewer.GetInstance(0);
                    }
                }
                // 执行设置图像操作
                currentLeftViewer?.SetRawImage(leftImage);


                // The right side follows the same order as the left, but requests viewers with
                // index 1 or RightScreen instead of 0 or LeftScreen.
                var rightImage = bbImage.RImage;
                if (rightImage != null && rightImage.IsEnhanceImage())
                {

                    if (rightImage.IsColorExImage())
                    {
                        ChangeViewer(RightViewContainer, USColorExHalfViewer.GetInstance(1));
                        currentRightViewer = USColorExHalfViewer.GetInstance(1);
                    }
                    else if (rightImage.IsBMImage())
                    {
                        ChangeViewer(RightViewContainer, USBMHalfViewer.GetInstance(RightScreen));
                        currentRightViewer = USBMHalfViewer.GetInstance(RightScreen);
                    }
                    else if (rightImage.IsPowerExImage())
                    {
                        ChangeViewer(RightViewContainer, USColorExHalfViewer.GetInstance(1));
                        currentRightViewer = USColorExHalfViewer.GetInstance(1);
                    }
                    else if (rightImage.IsPWExImage())
                    {
                        ChangeViewer(RightViewContainer, USPWExHalfViewer.GetInstance(RightScreen));
                        currentRightViewer = USPWExHalfViewer.GetInstance(RightScreen);
                    }
                    else
                    {
                        ChangeViewer(RightViewContainer, USEnhanceHalfViewer.GetInstance(1));
                        currentRightViewer = USEnhanceHalfViewer.GetInstance(1);
                    }
                }
                currentRightViewer?.SetRawImage(rightImage);
            }

        }


        #endregion

        #region  鼠标事件：创建标记,增添锚点，删除，选择，平移标记。 


        /// <summary>
        /// Set on a left press and cleared on release. MouseMove clamps and traces only while it is
        /// set, and MouseUp acts only when it is set, so a release without a press on this canvas
        /// is ignored.
        /// </summary>
        private bool IsMouseDown = false;
        private Point mousePoint;
        private object mouseCtrl = null;//用于存储目标控件
        /// <summary>
        /// Records the press, picks the active half in frozen state, then takes exactly one path:
        /// feed the measure being created, the annotate, the arrow, or otherwise hit-test for
        /// selection and the start of a slide.
        /// </summary>
        private void ultrasoundView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                mousePoint = e.GetPosition(MeasureCanvasView);

                // The side is switched only when frozen and no measure is being created, so clicks
                // that place anchors keep the current half. For example, on a 1000-wide canvas a
                // click at x 620 selects the right half.
                if (!IsLive)
                {
                    if (MarkView.CreatingMeasure == null)
                    {
                        if (mousePoint.X < MeasureCanvasView.ActualWidth / 2)
                        {
                            IsLeftViewer = true;
                            USBBImageFactory.GetInstance().IsLeft = true;
                            LeftBorder.BorderBrush = Brushes.Lime;
                            RightBorder.BorderBrush = Brushes.Black;

                        }
                        else
                        {
                            IsLeftViewer = false;
                            USBBImageFactory.GetInstance().IsLeft = false;
                            LeftBorder.BorderBrush = Brushes.Black;
                            RightBorder.BorderBrush = Brushes.Lime;

                        }
                    }
                }
                // Each press starts a new trace list and records the start point that
                // ShowRealtimeTrace uses for its first point and its bounds.
                pointList.Clear();
                IsMouseDown = true;//标记左键按下
                this.mouseCtrl = sender;//存储目标控件
                SelectedPoint = mousePoint; //存储鼠标摁下去那个点
                startPoint = new Point(mousePoint.X, mousePoint.Y);
                MarkView.Deselect();//取消测量Mark的选择，便于下一步的工作
                //__________________________________以下为不同测量Mark的响应___________________________________________
                //标记
                if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && !(MarkView.CreatingMeasure is USMeasureBBTrace))
                {
                    // The click is in canvas pixels: the dual PW and M-mode measures take pixels
                    // through AddAnchor(double, double), the others through AddAnchor(Point).
                    if (MarkView.CreatingMeasure is USMeasureBBPWSD || MarkView.CreatingMeasure is USMeasureBBPWHeartRate || MarkView.CreatingMeasure is USMeasureBBBMLVID)
                    {
                        MarkView.CreatingMeasure.AddAnchor(mousePoint.X, mousePoint.Y, "0");
                    }
                    else
                    {
                        MarkView.CreatingMeasure.AddAnchor(mousePoint, "0");
                    }
                    // Once this anchor completes the measure, creation mode ends and the move
                    // buttons are hidden; later clicks go to hit testing. A BB trace is excluded
                    // above because its anchors come from the drag on release.
                    if (MarkView.CreatingMeasure.IsCreateYet())
                    {
                        HideMoveMeasureControls();
                        MarkView.CreatingMeasure = null;
                    }
                    MarkView?.Draw(MeasureCanvasView, null);
                } //Mark

                //Annotate 
                else if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                {
                    MarkView.HitTest(mousePoint);
                    double x = mousePoint.X;
                    double y = mousePoint.Y;
                    var area = new USRect(x, y, 100, 50);
                    // When this anchor completes the annotation, it becomes the selected annotate
                    // and creation ends.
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
                    // Completed in the same click, so the arrow is selected and no arrow stays in
                    // creation.
                    MarkView.SelectedArrow = MarkView.CreatingArrow;
                    MarkView.CreatingArrow = null;
                    MarkView?.Draw(MeasureCanvasView, null);
                }

                //标记状态，由于Trace的特殊性，必须写成else 否则MarkView.HitTest(theMousePoint) = null (当标记处于创建状态的时候)        
                else
                {
                    // No hit: the press may begin a slide, which is judged on release. A hit on a
                    // measure shows the move buttons; a miss hides them.
                    USMark currentlySelectedMark = MarkView.HitTest(mousePoint);
                    if (currentlySelectedMark == null)
                    {
                        slidestartPoint.X = mousePoint.X;
                        slidestartPoint.Y = mousePoint.Y;
                        this.isSliding = true;
                    }
                    if (currentlySelectedMark != null)
                    {
                        this.ChangeAnchorStateWhenPress();//改变锚点回调状态
                        currentlySelectedMark.Draw(MeasureCanvas, null);
                        if (currentlySelectedMark is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                            MarkView?.Draw(MeasureCanvasView, null);
                        }
                    }
                    else
                    {
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
                //__________________________________以上为不同测量Mark的响应__________________________________________


            }
            MarkView?.Draw(MeasureCanvasView, null);//左键(当标记未创建完整的时候) MarkView是测量Mark和Annotate的集合
        }

        /// <summary>
        /// During a left drag the point is clamped into the canvas, and while a BB trace is being
        /// created it goes only to the live trace. Otherwise a selected anchor of a completed
        /// measure follows the pointer: always when PressToMoveAnchor is off, and only with the
        /// left button down when it is on.
        /// </summary>
        private void ultrasoundView_MouseMove(object sender, MouseEventArgs e)
        {
            Point theMousePoint = e.GetPosition(MeasureCanvasView);

            //解决双图像
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                // Clamping example: on an 800×600 canvas, a pointer at (-5, 650) becomes (0, 600).
                if (theMousePoint.X <= 0)
                {
                    theMousePoint.X = 0;
                }
                if (theMousePoint.X > MeasureCanvasView.ActualWidth)
                {
                    theMousePoint.X = MeasureCanvasView.ActualWidth;
                }
                if (theMousePoint.Y <= 0)
                {
                    theMousePoint.Y = 0;
                }
                if (theMousePoint.Y > MeasureCanvasView.ActualHeight)
                {
                    theMousePoint.Y = MeasureCanvasView.ActualHeight;
                }
                if (MarkView.CreatingMeasure is USMeasureBBTrace&&!MarkView.CreatingMeasure.IsCreateYet())
                {
                    ShowRealtimeTrace(theMousePoint);
                    return;
                }

            }
            //锚点的移动
            if (MarkView.SelectedAnchor != null && MarkView.SelectedMeasure.IsCreateYet())
            {
                if (!PressToMoveAnchor || (PressToMoveAnchor && e.LeftButton == MouseButtonState.Pressed))
                {
                    if (theMousePoint.X <= 0)
                    {
                        theMousePoint.X = 0;
                    }
                    if (theMousePoint.X > MeasureCanvasView.ActualWidth)
                    {
                        theMousePoint.X = MeasureCanvasView.ActualWidth;
                    }
                    if (theMousePoint.Y <= 0)
                    {
                        theMousePoint.Y = 0;
                    }
                    if (theMousePoint.Y > MeasureCanvasView.ActualHeight)
                    {
                        theMousePoint.Y = MeasureCanvasView.ActualHeight;
                    }
                    MarkView.SelectedMeasure?.SetPosition(theMousePoint.X, theMousePoint.Y);//ANCHOR的移动与标记移动所执行的函数存在差异
                    MarkView.SelectedMeasure?.Draw(MeasureCanvasView, null);
                }
            }
        }
        /// <summary>
        /// Draws the trace as red one-pixel Line segments named "TraceLine", each running from the
        /// previous distinct point to the pointer. MouseUp later removes every line with that name.
        /// </summary>
        private void ShowRealtimeTrace(Point theMousePoint)
        {
            if (lastPosition == theMousePoint)
            {
                return;
            }
            lastPosition.X = theMousePoint.X;
            lastPosition.Y = theMousePoint.Y;
            // The first call of a drag stores only the press point and fixes the x bounds to its
            // half. With width 800, a start at x 300 gives 0..400 and a start at x 500 gives
            // 400..800; exactly 400 counts as left.
            if (pointList.Count == 0)
            {
                double forMaxMin = MeasureCanvas.ActualWidth / 2;
                double totalWidth = MeasureCanvas.ActualWidth;
                if (startPoint.X > forMaxMin)
                {
                    MinTraceX = forMaxMin;
                    MaxTraceX = totalWidth;
                }
                else
                {
                    MinTraceX = 0;
                    MaxTraceX = forMaxMin;
                }
                // The pointer position of this first call is not added, so drawing begins on the
                // next move.
                pointList.Add(new Point(startPoint.X, startPoint.Y));
            }
            else
            {
                // Only x is bounded here; MouseMove has already clamped y to the canvas height.
                if (theMousePoint.X > MaxTraceX) theMousePoint.X = MaxTraceX;
                if (theMousePoint.X < MinTraceX) theMousePoint.X = MinTraceX;
                pointList.Add(theMousePoint);
            }

            // Distinct keeps first occurrences in order, so nowList[count-2] is normally the
            // previous point. If the pointer returns to an earlier point, the list does not grow,
            // and the segment starts from the second-to-last distinct point.
            var nowList = pointList.Distinct().ToList();
            var count = nowList.Count();

            if (theMousePoint == startPoint) return; // 如果鼠标当前位置==鼠标开始位置，不画

            Line noteLine = new Line();
            noteLine.Stroke = Brushes.Red;
            noteLine.StrokeThickness = 1;

            // Fewer than two distinct points means there is nothing to join yet.
            if (count < 2) return;
            noteLine.X1 = nowList[count - 2].X;
            noteLine.Y1 = nowList[count - 2].Y;
            noteLine.X2 = theMousePoint.X;
            noteLine.Y2 = theMousePoint.Y;
            // This name is the marker MouseUp uses to find and remove these temporary segments.
            noteLine.Name = "TraceLine";
            MeasureCanvasView.Children.Add(noteLine);
        }
        /// 左键抬起动作
        private void ultrasoundView_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (IsMouseDown)
            {
                IsMouseDown = false;//必须先写在这里，否则MarkView.SelectedMeasure != null的时候下面的代码会发生冲突
                Point p = e.GetPosition(MeasureCanvasView);
                // Swipe zoom in live state with nothing selected or being created: a release more
                // than 30 pixels above the press zooms in, and more than 30 below zooms out. For
                // example, a press at y 300 with a release at 260 zooms in. Live state is read
                // from the label text that UpdateState sets.
                if (MarkView.SelectedAnnotate == null && MarkView.SelectedMeasure == null && MarkView.CreatingAnnotate == null && MarkView.CreatingMeasure == null && StateLabel.Content.ToString() == Properties.Resources.StateLive)
                {
                    double yChange = e.GetPosition(MeasureCanvasView).Y;
                    if (yChange < mousePoint.Y - 30)
                    {
                        OperateProbe.IncreseZoom();
                    }
                    if (yChange > mousePoint.Y + 30)
                    {
                        OperateProbe.DecreseZoom();
                    }
                }

                //标记,下面的顺序不能变，要先取消标记的创建状态，然后显示测量Mark
                if (MarkView.CreatingMeasure != null)
                {
                    // A plain trace: closes its path and ends creation, then removes one TraceLine
                    // per pass. Once none is left it returns from the handler, so the slide check
                    // below is skipped.
                    if (!MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)MarkView.CreatingMeasure).ClosePath();
                        MarkView.CreatingMeasure = null;
                        MarkView?.Draw(MeasureCanvasView, null);
                        while (true)
                        {
                            int count = MeasureCanvasView.Children.Count;
                            for (int i = 0; i < count; i++)
                            {
                                Line line = new Line();
                                if (MeasureCanvasView.Children[i] is Line)
                                {
                                    line = (Line)(MeasureCanvasView.Children[i]);
                                }
                                if (MeasureCanvasView.Children[i] is Line && line.Name.ToString() == "TraceLine")
                                {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    break;
                                }
                                bool isJump = true;
                                foreach (object child in MeasureCanvasView.Children)
                                {
                                    Line movieLine = new Line();
                                    if (child is Line)
                                    {
                                        movieLine = (Line)(child);
                                    }
                                    if (child is Line && movieLine.Name.ToString() == "TraceLine")
                                    {
                                        isJump = false;
                                        break;
                                    }
                                    else
                                    {
                                        isJump = true;
                                    }
                                }
                                if (isJump)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    // The collected drag points, without duplicates and in first-seen order,
                    // become the BB trace's anchors before ClosePath. Creation then ends, and the
                    // TraceLine segments are removed as above.
                    if (!MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureBBTrace)
                    {
                        foreach (Point po in pointList.Distinct().ToList())
                        {
                            MarkView.CreatingMeasure.AddAnchor(new Point(po.X, po.Y), "0");
                        }

                        ((USMeasureBBTrace)MarkView.CreatingMeasure).ClosePath();
                        MarkView.CreatingMeasure = null;
                        MarkView?.Draw(MeasureCanvasView, null);
                        while (true)
                        {
                            int count = MeasureCanvasView.Children.Count;
                            for (int i = 0; i < count; i++)
                            {
                                Line line = new Line();
                                if (MeasureCanvasView.Children[i] is Line)
                                {
                                    line = (Line)(MeasureCanvasView.Children[i]);
                                }
                                if (MeasureCanvasView.Children[i] is Line && line.Name.ToString() == "TraceLine")
                                {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    break;
                                }
                                bool isJump = true;
                                foreach (object child in MeasureCanvasView.Children)
                                {
                                    Line movieLine = new Line();
                                    if (child is Line)
                                    {
                                        movieLine = (Line)(child);
                                    }
                                    if (child is Line && movieLine.Name.ToString() == "TraceLine")
                                    {
                                        isJump = false;
                                        break;
                                    }
                                    else
                                    {
                                        isJump = true;
                                    }
                                }
                                if (isJump)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
                //产生滑动事件图像左右滑动的过程动作
                if (isSliding && StateLabel.Content.ToString() == Properties.Resources.StateFreeze) 
                {
                    // Slide in freeze state: a release more than 120 pixels right of the press
                    // calls SlideRight, more than 120 left calls SlideLeft, and smaller moves do
                    // nothing. For example, a press at x 200 with a release at 350 slides right.
                    if ((p.X - slidestartPoint.X) > 120)
                    {
                        SlideRight();
                    }
                    else if ((p.X - slidestartPoint.X) < -120)
                    {

                        SlideLeft();
                    }
                    isSliding = false;
                }
            }
        }

        #endregion




        /// <summary>
        /// 创建测量Mark
        /// </summary>
        /// <param name="mark"></param>
        public override async Task CreatMark(USMark mark)
        {
            
            // Clears the selected annotate, then refuses a new mark while any annotate, arrow or
            // measure is still being created, so only one mark is in creation at a time.
            MarkView.SelectedAnnotate = null;
            if (MarkView.CreatingAnnotate != null || MarkView.CreatingArrow != null)
            {
                return;
            }

            if (MarkView.CreatingMeasure != null)
            {
                return;
            }

            // At most four measures per mark group; a fifth shows a message and is not added.
            if (mark is USMeasure && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
            {
                MessageBox.Show(FenvoDex.Properties.Resources.MaxMeasureCount);
                return;
            }
            // Only one trace per group: if the group already has one, a new trace or BB trace is
            // refused and both creation slots are cleared.
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace)
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureBBTrace)
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }

            // Added to MarkView first; the type checks below then decide which creation slot
            // MouseDown will feed.
            MarkView.AddMark(mark);

            //2016/09/29 标记是否为创建中的标记
            if (mark is USMeasure measure)
            {
                MarkView.CreatingMeasure = measure;
                // The converter is reset for generalImage and sized to one half of the canvas by
                // CurrentDSC; its M_dbScalePixel becomes the measure's scale.
                USDSCor conver = CurrentDSC;
                conver.ResetCurrentDSConverter(generalImage);
                double newPixel = conver.M_dbScalePixel;
                MarkView.CreatingMeasure.SetScale(newPixel);
                MarkView.CurrentMeasureCanvas = MeasureCanvasView;
                // A click on the measure's info element runs RemoveCurrentMeasure.
                measure.measureInfo.Click += RemoveCurrentMeasure;
                MarkView.CreatingMeasure = measure;
                MarkView.CreatingMeasure.SetAnchorBitmap();
            }
            else if (mark is USArrow arrow)
            {
                // An arrow draws on this canvas and goes into the arrow slot, where the next press
                // gives it its single anchor.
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
            // Only the slot set above is non-null here, so only a new measure or annotate gets an
            // active area on this canvas; an arrow gets none.
            MarkView.CreatingAnnotate?.InitActiveArea(MeasureCanvasView);
            MarkView.CreatingMeasure?.InitActiveArea(MeasureCanvasView);
        }


        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // Passes this canvas to RemoveSelected for the selected mark.
            RemoveSelected(MeasureCanvasView);
        }

        #region 控件随窗口调节位置
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Top result box near the canvas's top right: x is width − 200, y is height/16, size
            // 100×73. For example, a 1000×640 canvas places it at (800, 40).
            USMeasureGroup.SetTopResultRect(new USRect(MeasureCanvasView.ActualWidth - 200, MeasureCanvasView.ActualHeight / 16, 100, 73));
            // The move grid and both biopsy button groups sit at 7/8 of the page size, offset by
            // 1.3× the move grid's size; the biopsy groups rise by 2× its height instead. For
            // example, a 1600×900 page with a 100×100 grid gives the grid (1270, 657.5) and the
            // groups (1270, 587.5).
            Canvas.SetLeft(gridMoves, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight * 7 / 8 - 1.3 * gridMoves.Height);
            Canvas.SetLeft(InPlaneFivebuttonsGrid, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(InPlaneFivebuttonsGrid, this.ActualHeight * 7 / 8 - 2 * gridMoves.Height);

            Canvas.SetLeft(OutPlaneSevenbuttonsGrid, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(OutPlaneSevenbuttonsGrid, this.ActualHeight * 7 / 8 - 2 * gridMoves.Height);


            var conver = CurrentDSC;
            USScaleView.DrawScaleFocus(CanvasRuler, oldFocuses, conver.M_dbScalePixel,
                                          Brushes.White);
            // Sends the stored image again once the page has loaded, then clears the flag so later
            // loads skip this step.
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
        #endregion

        #region 平移编辑标记
        /// <summary>
        /// Replaced on each move-button press; its Tag carries the pressed button's name and sets
        /// the direction.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timerMoveMeasure = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Moves the selected anchor one MeasureMoveTick at once, then starts a repeating timer in
        /// the same direction. The new pixel position is mapped back through ReDSCMap and stored as
        /// the anchor's DscX and DscY. The sender must be an Image, and any name other than the
        /// four directions leaves the anchor unmoved.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var anchor = MarkView.SelectedAnchor;
            if (anchor == null) return;
            string theState = ((Image)sender).Name.ToString();
            double x = anchor.positionX;
            double y = anchor.positionY;
            if (theState == "btnUp") y -= MeasureMoveTick;
            if (theState == "btnDown") y += MeasureMoveTick;
            if (theState == "btnLeft") x -= MeasureMoveTick;
            if (theState == "btnRight") x += MeasureMoveTick;

            var dsc = CurrentDSC.ReDSCMap(x, y);
            anchor.Location.DscX = dsc.X;
            anchor.Location.DscY = dsc.Y;
            MarkView?.Draw(MeasureCanvasView, null);
            // A new timer on each press; the first tick fires after 200 ms, and MoveMeasure then
            // shortens the interval to 1 ms, giving a delay followed by fast repeats.
            timerMoveMeasure = new System.Windows.Threading.DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
            timerMoveMeasure.Tag = theState;
            timerMoveMeasure.Tick += new EventHandler(MoveMeasure);
            timerMoveMeasure.Start();
            e.Handled = true;

        }

        /// <summary>
        /// Each tick reads the currently selected anchor and applies the direction stored in the
        /// timer's Tag.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            var anchor = MarkView.SelectedAnchor;
            double x = anchor.positionX;
            double y = anchor.positionY;
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp") y -= MeasureMoveTick;
            if (timerMoveMeasure.Tag.ToString() == "btnDown") y += MeasureMoveTick;
            if (timerMoveMeasure.Tag.ToString() == "btnLeft") x -= MeasureMoveTick;
            if (timerMoveMeasure.Tag.ToString() == "btnRight") x += MeasureMoveTick;
            var dsc = CurrentDSC.ReDSCMap(x, y);
            anchor.Location.DscX = dsc.X;
            anchor.Location.DscY = dsc.Y;
            MarkView?.Draw(MeasureCanvasView, null);

        }

        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release, leaving the button and touch up each stop the repeat.
            if (timerMoveMeasure.IsEnabled) { timerMoveMeasure.Stop(); }
        }
        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled) { timerMoveMeasure.Stop(); }
        }

        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled) { timerMoveMeasure.Stop(); }
        }
        #endregion
        #region 分别控制内外两套按键组显示隐藏
        /// <summary>
        /// Hides the move buttons and both biopsy button groups.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            HideMoveMeasureControls();
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }
        #endregion
        #region 穿刺参数调节（和上下左右按键的区别：长按）
        //穿刺参数调节
        private void InPlanebtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Steps the in-plane angle by 2, with VerticalRevert setting the direction, and wraps
            // within −80..0: going above 0 jumps to −80, and reaching −80 or below jumps to 0. For
            // example, 0 + 2 becomes −80. The property is written twice, first with the stepped
            // value and then with the wrapped one.
            if (Biopsy.GetInstance().VerticalRevert)
            {
                var val = Biopsy.GetInstance().InPlaneAngle += 2;
                if (val > 0)
                {
                    val = -80;
                }
                Biopsy.GetInstance().InPlaneAngle = val;
            }
            else
            {
                var val = Biopsy.GetInstance().InPlaneAngle -= 2;
                if (val <= -80)
                {
                    val = 0;
                }
                Biopsy.GetInstance().InPlaneAngle = val;
            }
            Preferences.PutInt("BIOPSY_IN_PLANE_ANGLE", Biopsy.GetInstance().InPlaneAngle);
        }

        /// <summary>
        /// Mirror of InPlanebtn_MouseDown, with the step direction reversed for each VerticalRevert
        /// setting; the same wrap rules apply and the result is saved.
        /// </summary>
        private void InPlanebtnDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Biopsy.GetInstance().VerticalRevert)
            {
                var val = Biopsy.GetInstance().InPlaneAngle -= 2;
                if (val <= -80)
                {
                    val = 0;
                }
                Biopsy.GetInstance().InPlaneAngle = val;
            }
            else
            {
                var val = Biopsy.GetInstance().InPlaneAngle += 2;
                if (val > 0)
                {
                    val = -80;
                }
                Biopsy.GetInstance().InPlaneAngle = val;
            }
            Preferences.PutInt("BIOPSY_IN_PLANE_ANGLE", Biopsy.GetInstance().InPlaneAngle);
        }

        /// <summary>
        /// Steps the in-plane position by 0.5 within −60..InPlaneMaxposition, checking the bound
        /// before stepping. IsBiopsyR swaps which button raises the value, and the right-button
        /// handler below mirrors this one.
        /// </summary>
        private void InPlanebtnLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().InPlanePosition < Biopsy.GetInstance().InPlaneMaxposition)
                {
                    Biopsy.GetInstance().InPlanePosition += 0.5;
                }
            }
            else if (Biopsy.GetInstance().InPlanePosition > -60)
            {
                Biopsy.GetInstance().InPlanePosition -= 0.5;
            }
            Preferences.PutDouble("BIOPSY_IN_PLANE_POSITION", Biopsy.GetInstance().InPlanePosition);
        }

        private void InPlanebtnRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().InPlanePosition > -60)
                {
                    Biopsy.GetInstance().InPlanePosition -= 0.5;
                }
            }
            else if (Biopsy.GetInstance().InPlanePosition < Biopsy.GetInstance().InPlaneMaxposition)
            {
                Biopsy.GetInstance().InPlanePosition += 0.5;
            }
            Preferences.PutDouble("BIOPSY_IN_PLANE_POSITION", Biopsy.GetInstance().InPlanePosition);
        }

        /// <summary>
        /// The P button shrinks the radius by 0.5 with a floor of 1, and the N button below grows
        /// it with a cap of 10. For example, 1.3 becomes 0.8 and is then raised to 1.
        /// </summary>
        private void OutPlaneAnglePbtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var r = Biopsy.GetInstance().OutPlaneDSCRadius - 0.5;
            if (r < 1)
            {
                r = 1;
            }
            Biopsy.GetInstance().OutPlaneDSCRadius = r;
            Preferences.PutDouble("BIOPSY_OUT_PLANE_RADIUS", Biopsy.GetInstance().OutPlaneDSCRadius);
        }

        private void OutPlaneAngleNbtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var r = Biopsy.GetInstance().OutPlaneDSCRadius + 0.5;
            if (r > 10)
            {
                r = 10;
            }
            Biopsy.GetInstance().OutPlaneDSCRadius = r;
            Preferences.PutDouble("BIOPSY_OUT_PLANE_RADIUS", Biopsy.GetInstance().OutPlaneDSCRadius);
        }

        /// <summary>
        /// Moves the out-plane position by 0.5 within 0..imagedepth; IsRevert swaps the direction,
        /// and the down handler mirrors this one.
        /// </summary>
        private void OutPlanebtnUp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsRevert)
            {
                var z = Biopsy.GetInstance().OutPlanePosition + 0.5;
                if (z > imagedepth)
                {
                    z = imagedepth;
                }
                Biopsy.GetInstance().OutPlanePosition = z;
            }
            else
            {
                var z = Biopsy.GetInstance().OutPlanePosition - 0.5;
                if (z < 0)
                {
                    z = 0;
                }
                Biopsy.GetInstance().OutPlanePosition = z;
            }
            Preferences.PutDouble("BIOPSY_OUT_PLANE_POSITION", Biopsy.GetInstance().OutPlanePosition);
        }

        private void OutPlanebtnDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsRevert)
            {
                var z = Biopsy.GetInstance().OutPlanePosition - 0.5;
                if (z < 0)
                {
                    z = 0;
                }
                Biopsy.GetInstance().OutPlanePosition = z;
            }
            else
            {
                var z = Biopsy.GetInstance().OutPlanePosition + 0.5;
                if (z > imagedepth)
                {
                    z = imagedepth;
                }
                Biopsy.GetInstance().OutPlanePosition = z;
            }
            Preferences.PutDouble("BIOPSY_OUT_PLANE_POSITION", Biopsy.GetInstance().OutPlanePosition);
        }

        /// <summary>
        /// Moves the out-plane left position by 0.5 within −10..10, checking the bound before
        /// stepping; IsBiopsyR swaps which button raises it.
        /// </summary>
        private void OutPlanebtnLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition < 10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition += 0.5;
                }
            }
            else if (Biopsy.GetInstance().OutPlaneLeftPosition > -10)
            {
                Biopsy.GetInstance().OutPlaneLeftPosition -= 0.5;
            }
            Preferences.PutDouble("BIOPSY_OUT_PLANE_LEFT_POSITION", Biopsy.GetInstance().OutPlaneLeftPosition);
        }

        private void OutPlanebtnRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition > -10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition -= 0.5;
                }
            }
            else if (Biopsy.GetInstance().OutPlaneLeftPosition < 10)
            {
                Biopsy.GetInstance().OutPlaneLeftPosition += 0.5;
            }
            Preferences.PutDouble("BIOPSY_OUT_PLANE_LEFT_POSITION", Biopsy.GetInstance().OutPlaneLeftPosition);
        }
        #endregion

        #region 穿刺调节、长按显示
        /// <summary>
        /// Long press: the pressed Image's name selects what StartAdjustBiopsy keeps adjusting, and
        /// release, leave and touch up each stop it.
        /// </summary>
        private void AdjustBiopsy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var btn = (Image)sender;
            Biopsy.GetInstance().StartAdjustBiopsy(btn.Name.ToString());
        }

        private void AdjustBiopsy_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Biopsy.GetInstance().StopAdjustBiopsy();
        }

        private void AdjustBiopsy_MouseLeave(object sender, MouseEventArgs e)
        {
            Biopsy.GetInstance().StopAdjustBiopsy();
        }

        private void AdjustBiopsy_TouchUp(object sender, TouchEventArgs e)
        {
            Biopsy.GetInstance().StopAdjustBiopsy();
        }

        #endregion



        #region 标记移动相关
        /// <summary>
        /// 光标离开按键
        /// </summary>

        private void UltrasoundView_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the view hides the move buttons.
            HideMoveMeasureControls();
        }
        #endregion



        #region 双图二选一

        private void LeftViewContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks this side in the image factory only; unlike a canvas press, it changes neither
            // the borders nor IsLeftViewer.
            USBBImageFactory.GetInstance().IsLeft = true;
        }

        private void RightViewContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            USBBImageFactory.GetInstance().IsLeft = false;
        }
        #endregion
        /// <summary>
        /// 双通道切换图片实际宽高发生变化后刷新图片图片,标尺
        /// </summary>
        #region
        private void MeasureCanvasView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs only when not live and an image is stored.
            if (IsLive) return;
            if (generalImage == null) return;
            var conver = CurrentDSC;
            var theMatrixWidth = MeasureCanvasView.ActualWidth;
            var theMatrixHeight = MeasureCanvasView.ActualHeight;
            // Sets the destination to the full canvas size, whereas CurrentDSC uses half the
            // width; the next CurrentDSC read sets it back to half.
            conver.SetDestSize(theMatrixWidth, theMatrixHeight);
            SetRawImage(generalImage);

            // generalImage must be an EVRELIOEnhanceImage here, otherwise this cast throws.
            USScaleView.DrawScaleFocus(CanvasRuler, ((EVRELIOEnhanceImage)generalImage).FocusList(), conver.M_dbScalePixel, Brushes.White);
            if (MarkView!=null &&MarkView.TheMarkGroup != null && !IsLive)
            {
                MarkView?.Draw(MeasureCanvasView, null);
            }
        }
        #endregion


    }

}
