/*
 * Shows one half-screen ultrasound image with its scan labels, measurement and annotation marks,
 * and the biopsy guide overlays. One viewer is kept per index in a static dictionary, and index 0
 * is the left side. SetRawImage first waits on a worker thread until the measure canvas has a
 * width. If the viewer is loaded and sized, it sizes imageView, maps through the DSC converter
 * sized from imageView, builds the enhanced image and fills the labels through DisplayPara;
 * otherwise it sets NeedReloadImage so Page_Loaded replays the image. Mouse handlers on the image
 * route each press to the mark being created, draw trace segments while dragging, and turn drags
 * into zoom (live) or slides (frozen). Biopsy buttons step values on the shared Biopsy object
 * within fixed bounds and store each new value through Preferences.
 */
using TorriLin.OldUSKit;
using OldUSKit;
using OldUSKit.USDSC;
using FenvoDex.ExtensionMethods;
using FenvoDex.Model;
using FenvoDex.USMeasures;
using FenvoDex.USViewers;
using FenvoDex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using USModels;
using OldReportLoader;

namespace FenvoDex
{
    /// <summary>
    /// USEnhancedHalfViewer.xaml 的交互逻辑
    /// </summary>
    public partial class USEnhanceHalfViewer : USViewer
    {
        public const string ENHANCEHALF_VIEWER_DSCOR = "USEnhanceHalfViewer";
        /// <summary>
        /// Set by each successful SetRawImage; DisplayPara reads depth, gain, frequency, focus list
        /// and parameters from it, not from its para argument.
        /// </summary>
        private EVRELIOEnhanceImage enhanceImage;

        /// <summary>
        /// Takes the converter from USDSCor.GetInstance() and, as a side effect, sets its
        /// destination size to imageView's Width and Height. Reading this property therefore
        /// changes the converter's size, so read it from this viewer before mapping this viewer's
        /// points.
        /// </summary>
        public OldUSKit.USDSC.USDSCor CurrentDSC
        {
            get
            {
                double screenWidth = this.imageView.Width;
                double screenHeigth = this.imageView.Height;
                USDSCor dscor = USDSCor.GetInstance();
                // imageView.Width stays NaN, WPF's default, until IsHalfViewerAndLoadBuild assigns
                // it. In that case, or with a zero size, the converter is returned with whatever
                // destination size it last had.
                if (screenWidth <= 0 || screenHeigth <= 0 || double.IsNaN(screenWidth) || double.IsNaN(screenHeigth))
                {
                    return dscor;
                }
                dscor.SetDestSize(screenWidth, screenHeigth);
                return dscor;
            }
        }

        public override Boolean IsSupportBiopsy()
        {
            return true;
        }

        /// <summary>
        /// Viewers keyed by caller index, created on first request and kept for the life of the
        /// process; no shown code removes an entry.
        /// </summary>
        protected static Dictionary<int, USEnhanceHalfViewer> instance = new Dictionary<int, USEnhanceHalfViewer>();
        /// <summary>
        /// Repeated calls with the same index return the same viewer, so its marks and state
        /// persist between uses. The constructor builds WPF controls, so the first call for an
        /// index must run on the UI thread.
        /// </summary>
        public static USEnhanceHalfViewer GetInstance(int index)
        {
            if (!instance.ContainsKey(index))
            {
                USEnhanceHalfViewer obj = new USEnhanceHalfViewer();
                // Side is fixed at creation: index 0 is left, and every other index, negative ones
                // included, is right.
                if (index == 0)
                {
                    obj.IsleftSide = true;
                }
                else
                {
                    obj.IsleftSide = false;
                }
                instance.Add(index, obj);
            }

            return instance[index];
        }
        private static double[] oldFocuses = null;
        private static double oldScale;
        /// <summary>
        /// Last canvas point taken during a trace drag; MouseMove ignores a move that reports this
        /// same point again.
        /// </summary>
        private Point lastPosition;
        /// <summary>
        /// Press position of the current left press; it becomes the first point of a trace.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Where a possible slide began; MouseUp compares the release X with it against ±120.
        /// </summary>
        private Point slidestartPoint;
        /// <summary>
        /// Set in MouseDown when the press hits no mark, and cleared only by a release while the
        /// image is frozen.
        /// </summary>
        private Boolean isSliding = false;
        /// <summary>
        /// Raw trace points of the current drag; cleared at each left press.
        /// </summary>
        private List<Point> pointList = new List<Point>();
        private Point SelectedPoint;
        /// <summary>
        /// Set by a left press on this view, so MouseMove and MouseUp act only on gestures that
        /// started here.
        /// </summary>
        private Boolean IsMouseDown = false;
        /// <summary>
        /// MouseDown事件的坐标
        /// </summary>
        private Point mousePoint;
        /// <summary>
        /// MouseDown事件的作用对象
        /// </summary>
        private object mouseCtrl;
        /// <summary>
        /// 微调按钮的时钟
        /// </summary>
        DispatcherTimer timerMoveMeasure = new DispatcherTimer();

        private USEnhanceHalfViewer()
        {
            // Labels bind to the Patient, Preset and Biopsy objects from their GetInstance calls,
            // so they follow later property changes without code here.
            InitializeComponent();
            //患者个人信息绑定
            UserIdLabel.SetBinding(Label.ContentProperty, new Binding("UserId") { Source = Patient.GetInstance() });
            UserNameLabel.SetBinding(Label.ContentProperty, new Binding("Name") { Source = Patient.GetInstance() });
            GenderLabel.SetBinding(Label.ContentProperty, new Binding("Gender") { Source = Patient.GetInstance() });
            AgeLabel.SetBinding(Label.ContentProperty, new Binding("Age") { Source = Patient.GetInstance() });
            //个人信息显示绑定
            this.PatientStackpanel.SetBinding(StackPanel.VisibilityProperty, new Binding("PatientVisible") { Source = Preset.GetInstance() });
            //显示信息绑定
            this.InfoStackpanel.SetBinding(StackPanel.VisibilityProperty, new Binding("InfoVisible") { Source = Preset.GetInstance() });
            //背景透明度绑定
            this.InfoStackpanel.SetBinding(StackPanel.OpacityProperty, new Binding("StackpanelOpacity") { Source = Preset.GetInstance() });
            //穿刺相关绑定
            this.InPlaneCanvas.SetBinding(Canvas.VisibilityProperty, new Binding("InPlaneVisible") { Source = Biopsy.GetInstance() });
            // The biopsy guide geometry is held on the Biopsy object; these lines, the ellipse and
            // the labels only show its coordinates and values.
            this.InPlanePositionLabel.SetBinding(Label.ContentProperty, new Binding("InPlanePosition") { Source = Biopsy.GetInstance() });
            this.InPlaneAngleLabel.SetBinding(Label.ContentProperty, new Binding("InPlaneAngle") { Source = Biopsy.GetInstance() });
            this.InPlaneFivebuttonsGrid.SetBinding(Grid.VisibilityProperty, new Binding("InPlaneFivebuttonsVisible") { Source = Biopsy.GetInstance() });
            this.OutPlanePositionXLabel.SetBinding(Label.ContentProperty, new Binding("OutPlaneLeftPosition") { Source = Biopsy.GetInstance() });
            this.OutPlanePositionYLabel.SetBinding(Label.ContentProperty, new Binding("OutPlanePosition") { Source = Biopsy.GetInstance() });
            this.OutPlaneRadiusLabel.SetBinding(Label.ContentProperty, new Binding("OutPlaneDSCRadius") { Source = Biopsy.GetInstance() });
            this.InPlanePositionLabel.SetBinding(Label.ContentProperty, new Binding("InPlanePosition") { Source = Biopsy.GetInstance() });
            this.InPlaneAngleLabel.SetBinding(Label.ContentProperty, new Binding("InPlaneAngle") { Source = Biopsy.GetInstance() });
            this.InPlaneLine.SetBinding(Line.X1Property, new Binding("InPlaneX1") { Source = Biopsy.GetInstance() });
            this.InPlaneLine.SetBinding(Line.X2Property, new Binding("InPlaneX2") { Source = Biopsy.GetInstance() });
            this.InPlaneLine.SetBinding(Line.Y1Property, new Binding("InPlaneY1") { Source = Biopsy.GetInstance() });
            this.InPlaneLine.SetBinding(Line.Y2Property, new Binding("InPlaneY2") { Source = Biopsy.GetInstance() });
            this.OutPlaneCanvas.SetBinding(Canvas.VisibilityProperty, new Binding("OutPlaneVisible") { Source = Biopsy.GetInstance() });
            this.OutPlaneSevenbuttonsGrid.SetBinding(Grid.VisibilityProperty, new Binding("OutPlaneSevenbuttonsVisible") { Source = Biopsy.GetInstance() });
            this.OutPlaneUpLine.SetBinding(Line.X1Property, new Binding("OutPlaneUpperX1") { Source = Biopsy.GetInstance() });
            this.OutPlaneUpLine.SetBinding(Line.X2Property, new Binding("OutPlaneUpperX2") { Source = Biopsy.GetInstance() });
            this.OutPlaneUpLine.SetBinding(Line.Y1Property, new Binding("OutPlaneUpperY1") { Source = Biopsy.GetInstance() });
            this.OutPlaneUpLine.SetBinding(Line.Y2Property, new Binding("OutPlaneUpperY2") { Source = Biopsy.GetInstance() });
            // Width and height share one source, so the ellipse is always a circle whose diameter
            // is OutPlanePixelRadius.
            this.OutPlaneEllipse.SetBinding(Ellipse.WidthProperty, new Binding("OutPlanePixelRadius") { Source = Biopsy.GetInstance() });
            this.OutPlaneEllipse.SetBinding(Ellipse.HeightProperty, new Binding("OutPlanePixelRadius") { Source = Biopsy.GetInstance() });
            this.OutPlaneEllipse.SetBinding(Canvas.TopProperty, new Binding("Top") { Source = Biopsy.GetInstance() });
            this.OutPlaneEllipse.SetBinding(Canvas.LeftProperty, new Binding("Left") { Source = Biopsy.GetInstance() });
            this.OutPlaneBottomLine.SetBinding(Line.X1Property, new Binding("OutPlaneBottomX1") { Source = Biopsy.GetInstance() });
            this.OutPlaneBottomLine.SetBinding(Line.X2Property, new Binding("OutPlaneBottomX2") { Source = Biopsy.GetInstance() });
            this.OutPlaneBottomLine.SetBinding(Line.Y1Property, new Binding("OutPlaneBottomY1") { Source = Biopsy.GetInstance() });
            this.OutPlaneBottomLine.SetBinding(Line.Y2Property, new Binding("OutPlaneBottomY2") { Source = Biopsy.GetInstance() });

            // The state is kept as label text: MouseUp compares this text with the live and freeze
            // strings to choose between zoom and slide.
            this.StateLabel.Content = Properties.Resources.StateLive;
            // Hands this viewer's canvas and arrow-button grid to MeasureCanvas and
            // MeasureMoveGrid, which this class does not declare.
            MeasureCanvas = MeasureCanvasView;
            MeasureMoveGrid = gridMoves;
        }

        public override void UpdateCount(int index, int count)
        {
            // index is zero-based: index 2 with count 5 shows "3/5".
            int tempIndex = index + 1;
            ImageCountLabel.Content = tempIndex.ToString() + "/" + count.ToString();
        }

        /// <summary>
        /// Live also drops the mark group and clears the canvas, so marks do not carry over into
        /// live scanning. Any value other than Unknown, Freeze or Live shows the replay text.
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

        public override async void SetRawImage(EVRELIORawImage rawImage)
        {
            // Waits on a worker thread in fs until the canvas has been laid out, so a later DSC
            // size exists; if it never is, this method never continues.
            await Task.Run(fs);
            // The raw image is stored before the layout check, so Page_Loaded can replay it when
            // NeedReloadImage is set.
            this.generalImage = rawImage;
            if (!this.IsHalfViewerAndLoadBuild())
            {
                this.NeedReloadImage = true;
                return;
            }
            try
            {
                // IsHalfViewerAndLoadBuild has just sized imageView, so CurrentDSC maps at this
                // viewer's size and the reference values match the picture shown.
                this.generalImage.dscValues = ((OldUSKit.USDSC.USDSCor)this.CurrentDSC).GetDSCRefValues();
                // The factory gets Clone() of the stored image rather than the stored image
                // itself.
                this.enhanceImage = await USBBImageFactory.GetInstance().CreateEnhanceHalfImage(this.generalImage.Clone());

                // A null result leaves the previous picture and labels on screen.
                if (this.enhanceImage == null) return;

                this.imageView.Source = Toolkits.GetBitmapImageFromUSImage(this.enhanceImage);

                this.DisplayPara(this.enhanceImage.LocalPara);
                // A UID different from string.Empty marks a linked image and shows "PB"; a null
                // UID also takes this branch.
                if (this.enhanceImage.LocalPara.CorresPondenceUID != string.Empty)
                {
                    this.ImageCountLabel.Content = "PB";
                }
                else
                {
                    // CurrentIndex is shown as stored here, while UpdateCount adds one to its
                    // index.
                    this.ImageCountLabel.Content = enhanceImage.LocalPara.CurrentIndex + "/" + enhanceImage.LocalPara.Count;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then shown, so a failed build does not escape this async
                // void method. The await of fs lies outside this try.
                LogHelper.WriteLog(ex.ToString());
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void ultrasoundView_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each press tells the image factory which half was touched last.
            USBBImageFactory.GetInstance().IsLeft = this.IsleftSide;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                pointList.Clear();
                IsMouseDown = true;
                // Taken in canvas coordinates, the space that the marks' HitTest and AddAnchor
                // calls in this handler use.
                mousePoint = e.GetPosition(MeasureCanvasView);
                mouseCtrl = sender;
                SelectedPoint = mousePoint;
                startPoint = new Point(mousePoint.X, mousePoint.Y);
                //当前测量已选测量标记取消
                (MarkView as USMark).Deselect();
                // A non-trace measure still being built gets one anchor per click. A trace measure
                // gets its points from MouseMove instead.
                if (MarkView.CreatingMeasure != null && !(MarkView.CreatingMeasure as USMark).IsCreateYet() && !(MarkView.CreatingMeasure is USMeasureTrace))
                {
                    // Both branches add the anchor the same way; only the non-IsTrace branch also
                    // checks completion, hit-tests and redraws.
                    if (MarkView.CreatingMeasure.IsTrace())
                    {
                        (MarkView.CreatingMeasure as USMark).AddAnchor(mousePoint, "0");
                    }
                    else
                    {
                        (MarkView.CreatingMeasure as USMark).AddAnchor(mousePoint, "0");
                        // When the last anchor completes the measure, creation ends and the arrow
                        // grid takes this viewer's own Visibility.
                        if ((MarkView.CreatingMeasure as USMark).IsCreateYet())
                        {
                            MarkView.CreatingMeasure = null;
                            gridMoves.Visibility = this.Visibility;
                        }
                        FenvoDex.USMark selectItem = (MarkView as USMark).HitTest(mousePoint);
                        if (selectItem != null)
                        {
                            if (selectItem is USMeasure)
                            {
                                gridMoves.Visibility = this.Visibility;
                            }
                        }
                        (MarkView as USMark)?.Draw(MeasureCanvasView);
                    }
                }
                else if (MarkView.CreatingAnnotate != null && !(MarkView.CreatingAnnotate as USMark).IsCreateYet())
                {
                    FenvoDex.USMark selectItem = (MarkView as USMark).HitTest(mousePoint);
                    double x = mousePoint.X;
                    double y = mousePoint.Y;
                    USRect rect = new USRect(x, y, 100, 50);
                    (MarkView.CreatingAnnotate as USMark).AddAnchor(mousePoint, "0");
                    // A completed annotation becomes the selected annotation, so CreatMark and
                    // MouseUp see it as selected and no longer as being created.
                    if ((MarkView.CreatingAnnotate as USMark).IsCreateYet())
                    {
                        MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                        MarkView.CreatingAnnotate = null;
                    }
                    (MarkView as USMark)?.Draw(MeasureCanvasView);
                }
                else
                {
                    // Idle press: hitting a measure shows the arrow grid and redraws; missing
                    // every mark hides it; hitting an annotation leaves it unchanged.
                    FenvoDex.USMark hitItem = (MarkView as USMark).HitTest(mousePoint);
                    if (hitItem != null)
                    {
                        if (hitItem is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                            (MarkView as USMark)?.Draw(MeasureCanvasView);
                        }
                    }
                    else
                    {
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
            }//鼠标左键条件

            (MarkView as USMark)?.Draw(MeasureCanvasView);
            //测量为空，未拖动测量标记，画面滑动
            if ((MarkView as USMark).HitTest(mousePoint) == null)
            {
                // This check runs for any mouse button, and it uses mousePoint, which only a left
                // press updates.
                slidestartPoint.X = mousePoint.X;
                slidestartPoint.Y = mousePoint.Y;
                isSliding = true;
            }
        }

        private void ultrasoundView_MouseMove(object sender, MouseEventArgs e)
        {
            // Only while the left button stays down from a press on this view.
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point nowPoint = e.GetPosition(MeasureCanvasView);
                //以下四个if处理鼠标超出图片范围的问题，防止报错
                if (nowPoint.X <= 0)
                {
                    // Clamps to the canvas: X = -5 becomes 0, and X beyond ActualWidth becomes
                    // ActualWidth; Y is clamped the same way.
                    nowPoint.X = 0;
                }
                if (nowPoint.X > MeasureCanvasView.ActualWidth)
                {
                    nowPoint.X = MeasureCanvasView.ActualWidth;
                }
                if (nowPoint.Y <= 0)
                {
                    nowPoint.Y = 0;
                }
                if (nowPoint.Y > MeasureCanvasView.ActualHeight)
                {
                    nowPoint.Y = MeasureCanvasView.ActualHeight;
                }
                try
                {
                    // A trace being built collects its outline from the drag.
                    if (MarkView.CreatingMeasure != null && !(MarkView.CreatingMeasure as USMark).IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        if (lastPosition.Equals(nowPoint)) return;
                        lastPosition.X = nowPoint.X;
                        lastPosition.Y = nowPoint.Y;
                        // The first move stores the press point rather than the current point, so
                        // the drawn outline starts where the button went down.
                        if (pointList.Count == 0)
                        {
                            pointList.Add(new System.Windows.Point(startPoint.X, startPoint.Y));
                        }
                        else
                        {
                            pointList.Add(nowPoint);
                        }
                        // Distinct drops repeated points, so index count-2 holds the distinct
                        // point added before the latest one.
                        IEnumerable<Point> listPoint = pointList.Distinct();
                        List<Point> newlistPoint = listPoint.ToList();
                        int newPointCount = listPoint.Count();
                        // Trace: press at A, then moves B and C. Move B stores A, so the list has
                        // one point and no anchor is added. Move C gives [A, C], so a segment A→C
                        // is drawn and C becomes an anchor.
                        if (nowPoint != startPoint)
                        {
                            System.Windows.Point firstPoint = startPoint;
                            {
                                Line line = new Line();
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                line.StrokeThickness = 1;
                                if (newPointCount >= 2)
                                {
                                    line.X1 = newlistPoint[newPointCount - 2].X;
                                    line.Y1 = newlistPoint[newPointCount - 2].Y;
                                    line.X2 = nowPoint.X;
                                    line.Y2 = nowPoint.Y;
                                    // The name lets MouseUp find and remove these temporary
                                    // segments once the trace is closed.
                                    line.Name = "TraceLine";
                                    MeasureCanvasView.Children.Add(line);
                                }
                                else
                                {
                                    // With fewer than two distinct points the move adds no anchor
                                    // either.
                                    return;
                                }
                            }
                        }
                        //添加测量点坐标
                        USModels.USPoint point = this.CurrentDSC.ReDSCMap(nowPoint.X, nowPoint.Y);
                        (MarkView.CreatingMeasure as USMark).AddAnchor(new System.Windows.Point(point.X, point.Y), "0");
                    }
                    else if (MarkView.SelectedAnchor != null)
                    {
                        //移动已添加的测量
                        MarkView.SelectedMeasure.SetPosition(nowPoint.X, nowPoint.Y);
                        (MarkView.SelectedMeasure as USMark).Draw(MeasureCanvasView);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        private void ultrasoundView_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                // Cleared first so later moves stop drawing, whatever this release does.
                IsMouseDown = false;
                Point MouseUpPoint = e.GetPosition(MeasureCanvasView);
                //图片冻结、增强缩放
                if (MarkView.SelectedAnnotate == null && MarkView.SelectedMeasure == null
                    && MarkView.CreatingAnnotate == null && MarkView.CreatingMeasure == null
                    && StateLabel.Content.ToString() == Properties.Resources.StateLive)
                {
                    // Zoom gesture, allowed only in live state with no mark selected or being
                    // created. Press at y=200: a release at y=160 (above 170) zooms in, at y=240
                    // (below 230) zooms out, and at y=180 does nothing.
                    double yVal = e.GetPosition(MeasureCanvasView).Y;
                    if (yVal < mousePoint.Y - 30)
                    {
                        OperateProbe.IncreseZoom();
                    }
                    if (yVal > mousePoint.Y + 30)
                    {
                        OperateProbe.DecreseZoom();
                    }
                }
                // Releasing the button ends a trace: the path is closed, creation ends and the
                // marks are redrawn before the temporary segments go.
                if (MarkView.CreatingMeasure != null && !(MarkView.CreatingMeasure as USMark).IsCreateYet())
                {
                    USMeasureTrace itemTrace = MarkView.CreatingMeasure as USMeasureTrace;
                    if (itemTrace != null)
                    {
                        itemTrace.ClosePath();
                        MarkView.CreatingMeasure = null;
                        (MarkView as USMark)?.Draw(MeasureCanvasView);
                        // Removes one TraceLine per pass and restarts the scan, because removal
                        // shifts the child indexes. It returns at the first non-TraceLine child
                        // when a full check over the canvas finds no TraceLine left.
                        while (true)
                        {
                            int count = MeasureCanvasView.Children.Count;
                            for (int i = 0; i < count; i++)
                            {
                                Line line = new Line();
                                if (MeasureCanvasView.Children[i] is Line)
                                {
                                    line = (Line)MeasureCanvasView.Children[i];
                                }
                                if (MeasureCanvasView.Children[i] is Line && line.Name.ToString() == "TraceLine")
                                {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    break;
                                }
                                else
                                {
                                    Boolean IsLoopOver = true;
                                    foreach (var item in MeasureCanvasView.Children)
                                    {
                                        Line line1 = new Line();
                                        if (item is Line && (item as Line).Name.ToString() == "TraceLine")
                                        {
                                            IsLoopOver = false;
                                            break;
                                        }
                                        else
                                        {
                                            IsLoopOver = true;
                                        }
                                    }
                                    if (IsLoopOver)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }//两个if判断最后一个有字是否被选中，左右滑动图片
                // Slide gesture, frozen state only. Start at x=100: a release at x=250 (+150)
                // slides right, at x=-30 (-130) slides left, and at x=180 nothing happens.
                if (isSliding && StateLabel.Content.ToString() == Properties.Resources.StateFreeze)
                {
                    if (((MouseUpPoint.X - slidestartPoint.X) > 120))
                    {
                        SlideRight();
                    }
                    if ((MouseUpPoint.X - slidestartPoint.X) < -120)
                    {
                        SlideLeft();
                    }
                    isSliding = false;
                }
            }//鼠标左键条件--IsMouseDown
        }

        /// <summary>
        /// 创建测量或注释
        /// </summary>
        /// <param name="mark"></param>
        public override async Task CreatMark(USMark mark)
        {
            // The selected annotation is cleared even when the request below is refused.
            MarkView.SelectedAnnotate = null;
            // Only one mark can be under creation at a time; further requests are ignored until it
            // completes.
            if (MarkView.CreatingAnnotate != null)
            {
                return;
            }
            if (MarkView.CreatingMeasure != null)
            {
                return;
            }
            // Caps the group at four measures: with four already present, a fifth is refused with
            // a message.
            if (mark is USMeasure && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
            {
                MessageBox.Show(FenvoDex.Properties.Resources.MaxMeasureCount);
                return;
            }
            // A group holds only one trace; a second trace request is refused.
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace)
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }
            // The mark joins the group before its type is examined, so every later branch works on
            // a mark that is already drawn with the group.
            MarkView.AddMark(mark);
            if (mark is USMeasure)
            {
                MarkView.CreatingMeasure = mark as USMeasure;
                // The converter is reset for the stored raw image, and its pixel scale becomes the
                // new measure's scale.
                OldUSKit.USDSC.USDSCor dsc = OldUSKit.USDSC.USDSCor.GetInstance();
                dsc.ResetCurrentDSConverter(this.generalImage);
                double scale = dsc.M_dbScalePixel;
                MarkView.CreatingMeasure.SetScale(scale);
                MarkView.CreatingMeasure = mark as USMeasure;
                (MarkView as USMark).CurrentMeasureCanvas = MeasureCanvasView;
                // Each listed measure type hooks its info button to RemoveCurrentMeasure; a
                // measure of any other type gets no such handler. Each reassignment stores the
                // same object again.
                if (mark is USMeasureLength)
                {
                    (mark as USMeasureLength).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureLength;
                }
                if (mark is USMeasureArea)
                {
                    (mark as USMeasureArea).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureArea;
                }
                if (mark is USMeasureAngle)
                {
                    (mark as USMeasureAngle).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureAngle;
                }
                if (mark is USMeasureCRL)
                {
                    (mark as USMeasureCRL).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureCRL;
                }
                if (mark is USMeasureBPD)
                {
                    (mark as USMeasureBPD).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureBPD;
                }
                if (mark is USMeasureGS)
                {
                    (mark as USMeasureGS).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureGS;
                }
                if (mark is USMeasureFL)
                {
                    (mark as USMeasureFL).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureFL;
                }
                if (mark is USMeasureHC)
                {
                    (mark as USMeasureHC).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureHC;
                }
                if (mark is USMeasureAC)
                {
                    (mark as USMeasureAC).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureAC;
                }
                if (mark is USMeasureTrace)
                {
                    (mark as USMeasureTrace).measureInfo.Click += RemoveCurrentMeasure;
                    MarkView.CreatingMeasure = mark as USMeasureTrace;
                }
                // Runs for every measure, listed type or not.
                MarkView.CreatingMeasure.SetAnchorBitmap();
            }
            else if (mark is USAnnotate)
            {
                (mark as USAnnotate).AnnotateEdit.Click += RemoveCurrentAnnotate;
                // The annotation's edit button is hooked to RemoveCurrentAnnotate, and the
                // annotation is stored as the one being created.
                MarkView.CreatingAnnotate = mark as USAnnotate;

            }
            (MarkView.CreatingAnnotate as USMark)?.InitActiveArea(MeasureCanvasView);
            (MarkView.CreatingMeasure as USMark)?.InitActiveArea(MeasureCanvasView);
        }
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // Removes the selected mark through the shared helper, which is given this viewer's
            // canvas.
            RemoveSelected(MeasureCanvasView);
        }
        /// <summary>
        /// 页面加载进来执行的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the arrow grid near the lower right. With ActualWidth 800 and a grid width of
            // 100, left is 700 - 130 = 570.
            Canvas.SetLeft(gridMoves, ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, ActualHeight * 7 / 8 - 1.3 * gridMoves.Height);
            // The biopsy button grids share that left edge and sit higher, at 2 grid heights
            // instead of 1.3 above the 7/8 line; both use gridMoves' size.
            Canvas.SetLeft(InPlaneFivebuttonsGrid, ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(InPlaneFivebuttonsGrid, ActualHeight * 7 / 8 - 2 * gridMoves.Height);
            Canvas.SetLeft(OutPlaneSevenbuttonsGrid, ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(OutPlaneSevenbuttonsGrid, ActualHeight * 7 / 8 - 2 * gridMoves.Height);

            // Replays an image that arrived before the viewer was laid out. SetRawImage is async
            // void, so failures after its first await stay inside it and do not reach this catch.
            if (NeedReloadImage)
            {
                NeedReloadImage = false;
                if (generalImage != null)
                {
                    try
                    {
                        SetRawImage(generalImage);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            // Frozen or saved images redraw their marks at the new layout.
            if (MarkView != null && !IsLive)
            {
                (MarkView as USMark)?.Draw(MeasureCanvasView);
            }
        }

        /// <summary>
        /// 移动事件按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The arrows move only the selected anchor; with none selected, the press does
            // nothing.
            Anchor markAnchor = MarkView.SelectedAnchor;
            if (markAnchor == null)
            {
                return;
            }
            // The pressed Image's name chooses the direction; any other name moves nothing but
            // still redraws and starts the timer.
            String tag = ((Image)sender).Name.ToString();
            double ax = markAnchor.positionX;
            double ay = markAnchor.positionY;
            if (tag == "btnUp")
            {
                // Canvas Y grows downward, so up subtracts a tick.
                ay = ay - MeasureMoveTick;
            }
            if (tag == "btnDown")
            {
                ay = ay + MeasureMoveTick;
            }
            if (tag == "btnLeft")
            {
                ax = ax - MeasureMoveTick;
            }
            if (tag == "btnRight")
            {
                ax = ax + MeasureMoveTick;
            }
            // The moved canvas point is converted back with ReDSCMap and stored in the anchor's
            // DSC location, which the redraw then uses.
            USPoint point = this.CurrentDSC.ReDSCMap(ax, ay);
            markAnchor.Location.DscX = point.X;
            markAnchor.Location.DscY = point.Y;
            double tempPositon = markAnchor.positionX;
            (MarkView as USMark)?.Draw(MeasureCanvasView);
            // A new timer is created for each press: its first tick comes after 200 ms, and
            // MoveMeasure then shortens the interval for repeats while the button is held.
            timerMoveMeasure = new DispatcherTimer();
            timerMoveMeasure.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timerMoveMeasure.Tag = tag;
            timerMoveMeasure.Tick += new EventHandler(MoveMeasure);
            timerMoveMeasure.Start();
            // Marked handled so the press does not also reach the image's MouseDown handler.
            e.Handled = true;
        }

        /// <summary>
        /// 测量微调按钮移动过程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveMeasure(object sender, EventArgs e)
        {
            // The anchor is read again on every tick, so the move follows whichever anchor is
            // selected at that moment.
            Anchor markAnchor = MarkView.SelectedAnchor;
            double ax = markAnchor.positionX;
            double ay = markAnchor.positionY;
            // After the 200 ms first delay, the repeats are asked to come every millisecond.
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                ay = ay - MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown")
            {
                ay = ay + MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
            {
                ax = ax - MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight")
            {
                ax = ax + MeasureMoveTick;
            }
            USPoint point = this.CurrentDSC.ReDSCMap(ax, ay);
            markAnchor.Location.DscX = point.X;
            markAnchor.Location.DscY = point.Y;
            double tempPositon = markAnchor.positionX;
            (MarkView as USMark)?.Draw(MeasureCanvasView);
        }

        /// <summary>
        /// 停止测量微调按钮对测量点的移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release, MouseLeave and TouchUp each stop the repeat, so it cannot continue after
            // the finger or pointer has left.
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
        /// 测量微调按钮点击某个生成测量微调按键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            // Hides the measure arrows and both biopsy button grids.
            HideMoveMeasureControls();
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }
        /// <summary>
        /// 微调按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InPlanebtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The angle moves in steps of 2 and wraps. With VerticalRevert, 0 + 2 = 2 is above 0
            // and jumps to -80. Otherwise -78 - 2 = -80 jumps to 0.
            if (Biopsy.GetInstance().VerticalRevert)
            {
                if ((Biopsy.GetInstance().InPlaneAngle += 2) > 0)
                {
                    Biopsy.GetInstance().InPlaneAngle = -80;
                }
            }
            else
            {
                if ((Biopsy.GetInstance().InPlaneAngle -= 2) <= -80)
                {
                    Biopsy.GetInstance().InPlaneAngle = 0;
                }
            }
            // The new angle is written to Preferences on every click.
            Preferences.PutInt("BIOPSY_IN_PLANE_ANGLE", Biopsy.GetInstance().InPlaneAngle);
        }

        private void InPlanebtnDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mirror of the button above: the same wrap rules apply with the direction swapped.
            if (Biopsy.GetInstance().VerticalRevert)
            {
                if ((Biopsy.GetInstance().InPlaneAngle -= 2) <= -80)
                {
                    Biopsy.GetInstance().InPlaneAngle = 0;
                }
            }
            else
            {
                if ((Biopsy.GetInstance().InPlaneAngle += 2) > 0)
                {
                    Biopsy.GetInstance().InPlaneAngle = -80;
                }
            }
            Preferences.PutInt("BIOPSY_IN_PLANE_ANGLE", Biopsy.GetInstance().InPlaneAngle);
        }

        private void InPlanebtnLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // IsBiopsyR swaps which button moves the position up. Steps are 0.5; the check before
            // each step keeps the position between -60 and InPlaneMaxposition.
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().InPlanePosition < Biopsy.GetInstance().InPlaneMaxposition)
                {
                    Biopsy.GetInstance().InPlanePosition += 0.5d;
                }
            }
            else
            {
                if (Biopsy.GetInstance().InPlanePosition > -60)
                {
                    Biopsy.GetInstance().InPlanePosition -= 0.5d;
                }
            }
            Preferences.PutDouble("BIOPSY_IN_PLANE_POSITION", Biopsy.GetInstance().InPlanePosition);
        }

        private void InPlanebtnRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mirror of the left button: the same bounds apply with the direction swapped.
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().InPlanePosition > -60)
                {
                    Biopsy.GetInstance().InPlanePosition -= 0.5d;
                }
            }
            else
            {
                if (Biopsy.GetInstance().InPlanePosition < Biopsy.GetInstance().InPlaneMaxposition)
                {
                    Biopsy.GetInstance().InPlanePosition += 0.5d;
                }
            }
            Preferences.PutDouble("BIOPSY_IN_PLANE_POSITION", Biopsy.GetInstance().InPlanePosition);
        }

        private void OutPlaneAnglePbtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Shrinks the radius by 0.5, floored at 1: 1.3 gives 0.8, which becomes 1.
            double radiusVal = Biopsy.GetInstance().OutPlaneDSCRadius - 0.5;
            if (radiusVal < 1)
            {
                radiusVal = 1;
            }
            Biopsy.GetInstance().OutPlaneDSCRadius = radiusVal;
            Preferences.PutDouble("BIOPSY_OUT_PLANE_RADIUS", Biopsy.GetInstance().OutPlaneDSCRadius);
        }

        private void OutPlaneAngleNbtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Grows the radius by 0.5, capped at 10: 9.8 gives 10.3, which becomes 10.
            double radiusVal = Biopsy.GetInstance().OutPlaneDSCRadius + 0.5;
            if (radiusVal > 10)
            {
                radiusVal = 10;
            }
            Biopsy.GetInstance().OutPlaneDSCRadius = radiusVal;
            Preferences.PutDouble("BIOPSY_OUT_PLANE_RADIUS", Biopsy.GetInstance().OutPlaneDSCRadius);
        }

        private void OutPlanebtnUp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // IsRevert swaps the direction. The position stays within 0 to imagedepth, which
            // DisplayPara sets: with depth 40, 39.8 + 0.5 is clamped to 40.
            if (IsRevert)
            {
                double tempPostion = Biopsy.GetInstance().OutPlanePosition + 0.5;
                if (tempPostion > imagedepth)
                {
                    tempPostion = imagedepth;
                }
                Biopsy.GetInstance().OutPlanePosition = tempPostion;
            }
            else
            {
                double tempPostion = Biopsy.GetInstance().OutPlanePosition - 0.5;
                if (tempPostion < 0)
                {
                    tempPostion = 0;
                }
                Biopsy.GetInstance().OutPlanePosition = tempPostion;
            }
            Preferences.PutDouble("BIOPSY_OUT_PLANE_POSITION", Biopsy.GetInstance().OutPlanePosition);
        }

        private void OutPlanebtnDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same bounds as the up button, with the direction swapped.
            if (IsRevert)
            {
                double tempPostion = Biopsy.GetInstance().OutPlanePosition - 0.5;
                if (tempPostion < 0)
                {
                    tempPostion = 0;
                }
                Biopsy.GetInstance().OutPlanePosition = tempPostion;
            }
            else
            {
                double tempPostion = Biopsy.GetInstance().OutPlanePosition + 0.5;
                if (tempPostion > imagedepth)
                {
                    tempPostion = imagedepth;
                }
                Biopsy.GetInstance().OutPlanePosition = tempPostion;
            }
            Preferences.PutDouble("BIOPSY_OUT_PLANE_POSITION", Biopsy.GetInstance().OutPlanePosition);
        }

        private void OutPlanebtnLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Steps of 0.5; the check before each step keeps the left position between -10 and 10,
            // with IsBiopsyR swapping which button raises it.
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition < 10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition += 0.5d;
                }
            }
            else
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition > -10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition -= 0.5d;
                }
            }
            Preferences.PutDouble("BIOPSY_OUT_PLANE_LEFT_POSITION", Biopsy.GetInstance().OutPlaneLeftPosition);
        }

        private void OutPlanebtnRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mirror of the left button under IsBiopsyR.
            if (IsBiopsyR)
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition > -10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition -= 0.5d;
                }
            }
            else
            {
                if (Biopsy.GetInstance().OutPlaneLeftPosition < 10)
                {
                    Biopsy.GetInstance().OutPlaneLeftPosition += 0.5d;
                }
            }
            Preferences.PutDouble("BIOPSY_OUT_PLANE_LEFT_POSITION", Biopsy.GetInstance().OutPlaneLeftPosition);
        }

        private void AdjustBiopsy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image imageSender = (System.Windows.Controls.Image)sender;
            // The pressed image's name selects what StartAdjustBiopsy adjusts; release, leave and
            // touch up all end it.
            Biopsy.GetInstance().StartAdjustBiopsy(imageSender.Name.ToString());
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

        private void UltrasoundView_MouseLeave(object sender, MouseEventArgs e)
        {
            // Moving the pointer off the image hides the measure arrows.
            HideMoveMeasureControls();
        }

        /// <summary>
        /// Whether the viewer is loaded and laid out. The image is then converted at the size of
        /// its area: imageView takes that size, which CurrentDSC reads.
        /// </summary>
        private bool IsHalfViewerAndLoadBuild()
        {
            // Before layout, ActualWidth and ActualHeight are 0, so SetRawImage defers and sets
            // NeedReloadImage.
            if (!IsLoaded || imageScreen.ActualWidth <= 0 || imageScreen.ActualHeight <= 0)
            {
                return false;
            }
            // An area laid out at 640 by 480 gives imageView a Width of 640 and a Height of 480,
            // the size CurrentDSC applies.
            imageView.Width = imageScreen.ActualWidth;
            imageView.Height = imageScreen.ActualHeight;
            return true;
        }

        /// <summary>
        /// Fills the labels, the gray bar, the depth ruler with the focus marks and the green point
        /// from the image shown (para tells where it stands in its list; the caller shows that).
        /// </summary>
        private void DisplayPara(EVRELIOLocalPara para)
        {
            EVRELIOEnhanceImage image = this.enhanceImage;
            // One read sets the converter's size, and the gray bar, scale and origin mapping below
            // all use that size.
            USDSCor dsc = this.CurrentDSC;
            double depth = image.GetNominalDepth();
            // Kept as the out-of-plane biopsy position limit.
            imagedepth = depth;
            timeLabel.Text = image.TimeCap.ToString("yyyy-MM-dd HH:mm:ss");
            gainLabel.Content = string.Format("GN:{0}dB", image.Gain);
            depthLabel.Content = string.Format("D:{0}mm", depth);
            // MI and TIS come from the B-mode parameters for the image's harmonic setting.
            USParam param = image.GetUSParam(ProbeMode.B, image.Harmonic);
            MILabel.Content = param.MI.ToString("0.0");
            TISLabel.Content = param.TIS.ToString("0.0");
            ENHLabel.Content = "ENH: " + image.EnhanceLevel;
            DRLabel.Content = "DR: " + image.DynamicRange;
            FLabel.Content = (image.Harmonic ? "F: H" : "F: ") + image.Frequency.ToString("0.0") + " MHz";
            // If GetGrayBar returns null, the gray bar image gets no source.
            GrayImage.Source = dsc.GetGrayBar()?.ToBitmapSource();
            // Ruler ticks and focus marks are spaced using the converter's millimetre-to-pixel
            // scale.
            USScaleView.DrawScaleFocus(CanvasRuler, image.FocusList(), dsc.M_dbScalePixel, Brushes.White);
            // The green point sits 35 px left of where the image origin maps, but never left of
            // 40: an origin at x=300 gives 265, and an origin at x=60 gives 25, raised to 40.
            Canvas.SetLeft(GreenPoint, Math.Max(40, dsc.DscMap(new USPoint(0, 0)).X - 35));
        }

        /// <summary>
        /// A frozen or saved image keeps its marks where they belong when the image area resizes.
        /// </summary>
        private void ImageView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // In live state no redraw is done here.
            if (!IsLive)
            {
                (MarkView as USMark)?.Draw(MeasureCanvasView);
            }
        }

        /// <summary>
        /// Runs on a worker thread from SetRawImage and spins until MeasureCanvasView has been laid
        /// out, so the DSC destination size exists before mapping. If the canvas is never measured,
        /// this loop never returns and the awaiting SetRawImage never continues. The width is read
        /// through the UI thread's dispatcher.
        /// </summary>
        private void fs()
        {
            while (true)
            {
                // Dispatcher.Invoke blocks this worker until the UI thread reads the width.
                if (Dispatcher.Invoke(() => MeasureCanvasView.ActualWidth) > 0)
                {
                    return;
                }
                // Polls every millisecond until the width is positive.
                Thread.Sleep(1);
            }
        }
    }
}
