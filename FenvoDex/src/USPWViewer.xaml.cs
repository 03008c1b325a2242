/*
 * A WPF viewer for pulse-wave images, created once through GetInstance. It shows patient labels,
 * draws the sample-gate guides over the image, paints a cm/s scale beside the waveform, and hosts
 * measurements and annotations while the image is not live. Screen and source coordinates pass
 * through the converter returned by PWDsc, which is resized to CanvasImage on every read, so gate
 * lines, gate drags and measurement anchors all share one mapping. Dragging on CanvasImage moves
 * the probe's gate through OperateProbe. Dragging on MeasureCanvasView builds the mark being
 * created, draws a freehand trace, or, on an empty spot, counts as a horizontal swipe between
 * images. The arrow images nudge the selected anchor once per press, then repeatedly from a
 * DispatcherTimer until release or leave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TorriLin.OldUSKit;
using FenvoDex.USMeasures;
using FenvoDex.wirelessusg3;
using USModels;

namespace FenvoDex
{
    /// <summary>
    /// Interaction logic for USPWViewer.xaml
    /// </summary>
    public partial class USPWViewer : USViewers.USViewer
    {
        /// <summary>
        /// Screen point of the last measurement press, set by path_MouseDown only when the image is
        /// not live.
        /// </summary>
        private Point SelectedPoint;
        /// <summary>
        /// Last position added to a trace; path_MouseMove compares against it so repeated events at
        /// the same spot add nothing.
        /// </summary>
        private Point lastPosition;
        /// <summary>
        /// Press position that becomes the first point of a freehand trace in pointList.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Press position of a possible swipe, recorded only when the press hits no mark;
        /// path_MouseUp compares the release X against it.
        /// </summary>
        private Point slidestartPoint;
        /// <summary>
        /// True between a press on empty space and its release; path_MouseUp clears it after the
        /// swipe check.
        /// </summary>
        private bool isSliding;
        /// <summary>
        /// Source line index under the cursor, rounded and clamped to 0..lineCount−1 during a gate
        /// drag.
        /// </summary>
        private int SelectedLine;
        /// <summary>
        /// One-based index of the shown frame, as written by UpdateCount.
        /// </summary>
        private int CurrentImageIndex;
        /// <summary>
        /// Measure-canvas position recorded on press and on release.
        /// </summary>
        private Point mousePointColor;
        /// <summary>
        /// Drives the press-and-hold repeat of the arrow buttons;
        /// btnMoves_PreviewMouseLeftButtonDown replaces it with a new timer on each press.
        /// </summary>
        private DispatcherTimer timerMoveMeasure = new DispatcherTimer();

        /// <summary>
        /// 脉冲波切图光标以及引导线
        /// </summary>
        List<Point> pointList = new System.Collections.Generic.List<Point>();
        /// <summary>
        /// Draggable cursor images on CanvasLineImage; the guide lines are spread between their
        /// left edges plus 15 px.
        /// </summary>
        Image FirstPoint = new Image();
        Image SecondPoint = new Image();
        /// <summary>
        /// Six vertical guide lines, created on the first CanvasLineImage press.
        /// </summary>
        List<Line> lines = new List<Line>();
        /// <summary>
        /// Runs from the top of the gate's scan line down to the gate start; MoveLineDown runs from
        /// the gate end to the bottom, leaving the gate itself as a gap.
        /// </summary>
        Line MoveLineUp = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        Line MoveLineDown = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        /// <summary>
        /// Short crossbars at the gate start and end, each spanning linePos−4 to linePos+4 in
        /// source lines.
        /// </summary>
        Line containerLineUp = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 }; //容器上边界
        Line containerLineDown = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };//容器下边界
        /// <summary>
        /// Segment through the gate centre, tilted by the frame's angle; it collapses to a
        /// zero-length line when the angle is 0.
        /// </summary>
        Line angleLine = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };//角度线
        /// <summary>
        /// Source grid bounds used to clamp the cursor in MovePoint_MouseMove; DrawContainerLine
        /// uses the frame's own SampleCount through a local of the same name.
        /// </summary>
        int lineCount = 128;
        int sampleCount = 512;
        /// <summary>
        /// Byte buffer sized 512 × lineCount × 4; UpdateCount reallocates it whenever frame index 0
        /// arrives.
        /// </summary>
        byte[] rectangelimage = new byte[512 * 128 * 4];

        /// <summary>
        /// Each read fetches the converter and sets its destination size to CanvasImage's current
        /// actual size, so every mapping uses the canvas's present layout. Before layout, when the
        /// size is zero, negative or NaN, the converter is returned without being resized.
        /// </summary>
        public OldUSKit.USDSC.USDSCor PWDsc
        {
            get
            {
                double SourWidth = 0.0f;
                double SourHeight = 0.0f;
                OldUSKit.USDSC.USDSCor dsc = OldUSKit.USDSC.USDSCor.GetInstance();

                SourWidth = this.CanvasImage.ActualWidth;
                SourHeight = this.CanvasImage.ActualHeight;

                if (SourWidth <= 0 || SourHeight <= 0 || double.IsNaN(SourWidth) || double.IsNaN(SourHeight))
                {
                    return dsc;
                }
                else
                {
                    dsc.SetDestSize(SourWidth, SourHeight);
                    return dsc;
                }

            }
        }
        /// <summary>
        /// Lazily created single viewer; the constructor is private, so GetInstance is the only way
        /// to obtain it.
        /// </summary>
        protected static USPWViewer instance;
        public static USPWViewer GetInstance()
        {
            if (instance == null)
            {
                instance = new USPWViewer();
            }
            return instance;
        }

        /// <summary>
        /// Frame held by this viewer.
        /// </summary>
        TorriLin.OldUSKit.SUSPWImage PWImage;
        /// <summary>
        /// Values from the last frame that DrawWaveTick drew the scale for. It redraws only when
        /// one of them changes. The −1 starting values make the first call always draw.
        /// </summary>
        private int old_BaseLineIndex = 2;//上一帧的基线比值
        private int old_rawPW_PRF = -1;//上一帧的脉冲重复频率
        private double old_rawPW_f0 = -1;//上一帧的频移中心频率
        private int old_rawPW_angle = -1;//上一帧哦角度
        /// <summary>
        /// Steer and angle of the latest frame, stored by DrawContainerLine.
        /// </summary>
        int angle;
        int steer;
        private static double oldFocuses;
        private static double oldScale;

        /// <summary>
        /// Binds the patient labels to the Patient model and the visibility and opacity of both
        /// panels to the Preset model. It then adds the five gate lines to CanvasImage and wires
        /// the gate-drag handlers. Last, it hands MeasureCanvasView and gridMoves to the base
        /// class's MeasureCanvas and MeasureMoveGrid.
        /// </summary>
        private USPWViewer()
        {
            InitializeComponent();
            UserIdLabel.SetBinding(Label.ContentProperty, new Binding
            {
                Path = new PropertyPath("UserId"),
                Source = Model.Patient.GetInstance(),

            });
            UserNameLabel.SetBinding(Label.ContentProperty, new Binding
            {
                Path = new PropertyPath("Name"),
                Source = Model.Patient.GetInstance(),
            });
            GenderLabel.SetBinding(Label.ContentProperty, new Binding
            {
                Path = new PropertyPath("Gender"),
                Source = Model.Patient.GetInstance(),

            });
            AgeLabel.SetBinding(Label.ContentProperty, new Binding
            {
                Path = new PropertyPath("Age"),
                Source = Model.Patient.GetInstance(),

            });
            // 病例显示和隐藏
            PatientStackpanel.SetBinding(StackPanel.VisibilityProperty, new Binding
            {
                Path = new PropertyPath("PatientVisible"),
                Source = Model.Preset.GetInstance(),
            });

            // 参数显示和隐藏
            InfoStackpanel.SetBinding(StackPanel.VisibilityProperty, new Binding
            {
                Path = new PropertyPath("InfoVisible"),
                Source = Model.Preset.GetInstance(),
            });

            // 底色透明度
            InfoStackpanel.SetBinding(OpacityProperty, new Binding
            {
                Path = new PropertyPath("StackpanelOpacity"),
                Source = Model.Preset.GetInstance()
            });
            StateLabel.Content = Properties.Resources.StateLive;

            // The Contains checks keep each line from being added twice to the same canvas.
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
            CanvasImage.MouseDown += new System.Windows.Input.MouseButtonEventHandler(MovePoint_MouseDown);
            CanvasImage.MouseMove += new System.Windows.Input.MouseEventHandler(MovePoint_MouseMove);
            CanvasImage.MouseUp += new System.Windows.Input.MouseButtonEventHandler(MovePoint_MouseUp);

            MeasureCanvas = MeasureCanvasView;
            MeasureMoveGrid = gridMoves;
        }

        #region 事件
        
        /// <summary>
        /// index is zero-based. For example, index 0 of 10 shows "1/10" and also allocates a fresh
        /// buffer for the new sequence.
        /// </summary>
        public override void UpdateCount(int index, int count)
        {
            if(index == 0)
            {
                rectangelimage = new byte[512 * lineCount * 4];
            }
            int curIndex = index + 1;
            CurrentImageIndex = curIndex;
            ImageCountLabel.Content = curIndex.ToString() + "/" + count.ToString();
        }

        /// <summary>
        /// Unknown shows a saved image: the measure layer is raised and the method returns early,
        /// so existing marks stay. Live lowers the layer to z-index −100, drops the mark group and
        /// clears the measure canvas. Freeze and any other state raise the layer to 100 and differ
        /// only in label.
        /// </summary>
        public override void UpdateState(USViewers.ViewerState freeze)
        {
            if (freeze == USViewers.ViewerState.Unknown)
            {
                MeasureCanvasView.SetValue(Panel.ZIndexProperty, 100);
                StateLabel.Content = Properties.Resources.SavedImage;
                return;
            }
            else if (freeze == USViewers.ViewerState.Live)
            {
                MeasureCanvasView.SetValue(Panel.ZIndexProperty, -100);
            }
            else
            {
                MeasureCanvasView.SetValue(Panel.ZIndexProperty, 100);
            }

            if (freeze == USViewers.ViewerState.Freeze)
            {
                StateLabel.Content = Properties.Resources.StateFreeze;
            }
            else if (freeze == USViewers.ViewerState.Live)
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

        /// <summary>
        /// Redraws the velocity scale first, then projects the gate from source coordinates (line,
        /// sample) onto the image canvas. The gate is drawn as two segments with a gap, two
        /// crossbars and an optional angle line. It also stores the frame's steer and angle in the
        /// fields.
        /// </summary>
        private void DrawContainerLine(SUSPWImage currentPWImage)
        {
            DrawWaveTick(this.WaveCanvas, currentPWImage);

            OldUSKit.USDSC.USDSCor dsc = PWDsc;

            int linePos = currentPWImage.rawPW.linePos;
            // Local shadow of the field; the frame's own sample count sets where the lower segment
            // ends.
            int sampleCount = currentPWImage.SampleCount;
            steer = currentPWImage.rawPW.steerDegree;
            angle = currentPWImage.rawPW.angle;
            int sampleStart = (int)currentPWImage.rawPW.sampleStart;
            int sampleEnd = (int)currentPWImage.rawPW.sampleEnd;
            USPoint pt0 = new USModels.USPoint(linePos, 0);
            USPoint pt1 = new USModels.USPoint(linePos, sampleCount);
            USPoint pt2 = new USPoint(linePos, sampleStart);
            USPoint pt3 = new USPoint(linePos, sampleEnd);

            // Steer-aware mapping places the four points of the scan line on the tilted beam, so
            // the up and down segments follow the steering.
            pt0 = dsc.SteerDscMap(pt0, steer);
            pt1 = dsc.SteerDscMap(pt1, steer);
            pt2 = dsc.SteerDscMap(pt2, steer);
            pt3 = dsc.SteerDscMap(pt3, steer);

            this.MoveLineUp.X1 = pt0.X;
            this.MoveLineUp.Y1 = pt0.Y;
            this.MoveLineUp.X2 = pt2.X;
            this.MoveLineUp.Y2 = pt2.Y;

            this.MoveLineDown.X1 = pt3.X;
            this.MoveLineDown.Y1 = pt3.Y;
            this.MoveLineDown.X2 = pt1.X;
            this.MoveLineDown.Y2 = pt1.Y;

            USModels.USPoint pt4 = new USPoint(linePos - 4, sampleStart);
            USModels.USPoint pt5 = new USPoint(linePos + 4, sampleStart);
            USModels.USPoint pt6 = new USPoint(linePos - 4, sampleEnd);
            USModels.USPoint pt7 = new USPoint(linePos + 4, sampleEnd);

            // The crossbars are mapped unsteered. They are then turned by the steer angle around
            // the steered top point pt0, so they stay square to the beam instead of being skewed
            // by the mapping.
            USModels.USPoint pt44 = dsc.SteerDscMap(pt4, 0);
            USModels.USPoint pt55 = dsc.SteerDscMap(pt5, 0);
            USModels.USPoint pt66 = dsc.SteerDscMap(pt6, 0);
            USModels.USPoint pt77 = dsc.SteerDscMap(pt7, 0);

            pt44 = rotatePoint(pt44, steer, pt0);
            pt55 = rotatePoint(pt55, steer, pt0);
            pt66 = rotatePoint(pt66, steer, pt0);
            pt77 = rotatePoint(pt77, steer, pt0);

            containerLineUp.X1 = pt44.X;
            containerLineUp.Y1 = pt44.Y;
            containerLineUp.X2 = pt55.X;
            containerLineUp.Y2 = pt55.Y;

            containerLineDown.X1 = pt66.X;
            containerLineDown.Y1 = pt66.Y;
            containerLineDown.X2 = pt77.X;
            containerLineDown.Y2 = pt77.Y;

            //绘制图像角度线
            if (angle != 0)
            {
                // Centre of the gate, with points 32 samples above and below it. After mapping,
                // both ends are rotated by the angle around the mapped centre, giving a 64-sample
                // segment tilted by the angle.
                USModels.USPoint pt8 = new USPoint(linePos, (sampleStart + sampleEnd) / 2f);
                USModels.USPoint pt9 = new USPoint(pt8.X, pt8.Y - 32);
                USModels.USPoint pt10 = new USPoint(pt8.X, pt8.Y + 32);

                USModels.USPoint pt88 = dsc.SteerDscMap(pt8, steer);
                USModels.USPoint pt99 = dsc.SteerDscMap(pt9, steer);
                USModels.USPoint pt1010 = dsc.SteerDscMap(pt10, steer);

                pt99 = rotatePoint(pt99, angle, pt88);
                pt1010 = rotatePoint(pt1010, angle, pt88);

                angleLine.X1 = pt99.X;
                angleLine.Y1 = pt99.Y;
                angleLine.X2 = pt1010.X;
                angleLine.Y2 = pt1010.Y;
            }
            else
            {
                angleLine.X1 = 0;
                angleLine.Y1 = 0;
                angleLine.X2 = 0;
                angleLine.Y2 = 0;
            }
        }

        /// <summary>
        /// 绕点旋转坐标点
        /// </summary>
        /// <param name="point">以绘图坐标系表示的点</param>
        /// <param name="degree"></param>
        /// <returns></returns>
        private USPoint rotatePoint(USPoint point, double degree, USPoint ptOrigin)
        {
            // Turns point around ptOrigin by degree degrees with the standard 2D rotation matrix
            // in canvas coordinates. Because canvas Y points down, positive degrees turn clockwise
            // on screen. For example, a point 10 px right of the origin rotated by 90 ends up 10
            // px below it: x=10, y=0 gives rotateX=0 and rotateY=10.
            USPoint ptRotate = default(USPoint);
            double x = point.X - ptOrigin.X, y = point.Y - ptOrigin.Y;
            double angle = (degree / 180) * Math.PI;
            double rotateX = Math.Cos(angle) * x - Math.Sin(angle) * y;
            double rotateY = Math.Sin(angle) * x + Math.Cos(angle) * y;
            ptRotate.X = rotateX + ptOrigin.X;
            ptRotate.Y = rotateY + ptOrigin.Y;
            return ptRotate;
        }

        //绘制波门引导线
        private void CanvasLineImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The six guide lines are created on the first press; MouseMove positions them.
            while (lines.Count < 6)
            {
                // The while loop fills the list only up to six, so a repeat call adds no extra
                // lines.
                lines.Add(new Line());
            }
            for (int i = 0; i < 6; i++)
            {
                if (!CanvasLineImage.Children.Contains(lines[i]))
                {
                    CanvasLineImage.Children.Add(lines[i]);
                }
            }
            if (!CanvasLineImage.Children.Contains(FirstPoint))
            {
                // Both cursors start centred on the press, offset by the 15 px that MouseMove adds
                // back when it places the lines.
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

            // The drag uses the shared IsMouseDown and mouseCtrl fields, which the measure-canvas
            // handlers also use.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(CanvasLineImage);
                mouseCtrl = sender;
            }
            // Unsubscribes itself, so this set-up and drag start happen only on the first press.
            this.CanvasLineImage.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(this.CanvasLineImage_MouseDown);
        }

        private void CanvasLineImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                // Clamps the cursor to the canvas so a dragged cursor cannot leave it.
                Point pos = e.GetPosition(CanvasLineImage);
                if (pos.X < 0)
                {
                    pos.X = 0;
                }
                pos.X = pos.X < 0 ? 0 : pos.X;
                pos.X = pos.X > CanvasLineImage.ActualWidth ? CanvasLineImage.ActualWidth : pos.X;

                pos.Y = pos.Y < 0 ? 0 : pos.Y;
                pos.Y = pos.Y > CanvasLineImage.ActualHeight ? CanvasLineImage.ActualHeight : pos.Y;

                pos.X = pos.X < 0 ? 0 : pos.X;

                // Moves the dragged element by the cursor's change since the previous event. This
                // keeps the grab offset, so the element doesn't jump to the cursor.
                Canvas.SetLeft(mouseCtrl as UIElement, pos.X - (mousePoint.X - Canvas.GetLeft(mouseCtrl as UIElement)));
                Canvas.SetTop(mouseCtrl as UIElement, pos.Y - (mousePoint.Y - Canvas.GetTop(mouseCtrl as UIElement)));
                mousePoint = pos;

                // Spaces the six lines evenly across five gaps from the first cursor to the
                // second. For example, lefts of 100 and 200 give distance 20 and lines at x=115,
                // 135, 155, 175, 195 and 215. If the second cursor is left of the first, distance
                // is negative and the lines run leftwards.
                double distance = (Canvas.GetLeft(SecondPoint) - Canvas.GetLeft(FirstPoint)) / 5;
                for (int i = 0; i < 6; i++)
                {
                    lines[i].Stroke = Brushes.Yellow;
                    lines[i].StrokeThickness = 2;
                    lines[i].X1 = Canvas.GetLeft(FirstPoint) + i * distance + 15;
                    lines[i].X2 = Canvas.GetLeft(FirstPoint) + i * distance + 15;
                    lines[i].Y1 = 0;
                    lines[i].Y2 = CanvasLineImage.ActualHeight;
                }
            }
        }


        /// <summary>
        /// Ends the guide-line drag begun in CanvasLineImage_MouseDown.
        /// </summary>
        private void CanvasLineImage_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                IsMouseDown = false;
            }
        }

        /// <summary>
        /// Drag state shared by the guide-line handlers and the measure-canvas handlers; mouseCtrl
        /// holds whichever element the last press came from.
        /// </summary>
        bool IsMouseDown = false;
        bool MovePointIsMouseDown = false;
        Point mousePoint;
        Point MovePointmousePoint;
        object mouseCtrl;
        protected int nSteer;
        protected int nLinePos;//测量线位置
        protected int nStartPoint;
        protected int nVolume;
        /// <summary>
        /// Captures the press point and the probe's current gate line, start point and volume.
        /// MovePoint_MouseMove offsets from these, so a drag doesn't accumulate error over many
        /// move events.
        /// </summary>
        private void MovePoint_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MovePointIsMouseDown = true;
                MovePointmousePoint = e.GetPosition(CanvasImage);
                mouseCtrl = sender;
                nLinePos = OperateProbe.GetBDLinePos();
                nStartPoint = OperateProbe.GetBDStartPoint();
                nVolume = OperateProbe.GetBDVolume();
            }

        }

        /// <summary>
        /// Gate drag. It keeps the dragged element centred on the cursor, finds the source line
        /// under the cursor, and moves the probe gate by the cursor's offset from the press point.
        /// </summary>
        private void MovePoint_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (MovePointIsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                #region ** 移动点
                Point pos = e.GetPosition(CanvasImage);
                Canvas.SetLeft(mouseCtrl as UIElement, pos.X - 15);
                Canvas.SetTop(mouseCtrl as UIElement, pos.Y - 15);
                #endregion

                // 计算光标位置
                OldUSKit.USDSC.USDSCor dsc = PWDsc;
                USPoint pDst = new USPoint(pos.X, pos.Y);
                // Converts the canvas point back to source (line, sample) coordinates. X is
                // rounded to the nearest line, then X is clamped to 0..127 and Y to 10..502 from
                // the field bounds.
                USPoint pSrc = dsc.ReDSCMap(pDst);
                pSrc.X = (int)(pSrc.X + 0.5);

                if (pSrc.X < 0) pSrc.X = 0;
                else if (pSrc.X > lineCount - 1) pSrc.X = lineCount - 1;

                if (pSrc.Y < 10)
                {
                    pSrc.Y = 10;
                }
                else if (pSrc.Y > sampleCount - 10)
                {
                    pSrc.Y = sampleCount - 10;
                }

                int mx = (int)pSrc.X;
                int my = (int)pSrc.Y;

                SelectedLine = mx;

                #region 显示光标线
                USPoint pt0 = new USPoint(mx, 0);
                USPoint pt1 = new USPoint(mx, sampleCount);
                USPoint pt2 = new USPoint(mx, my);
                USPoint pt3 = new USPoint(mx - 5, sampleCount / 2);
                USPoint pt4 = new USPoint(mx + 5, sampleCount / 2);
                USPoint pt5 = new USPoint(mx, sampleCount / 2);
                USPoint pt6 = new USPoint(mx - 5, sampleCount / 2 + 10);
                USPoint pt7 = new USPoint(mx + 5, sampleCount / 2 + 10);
                USPoint pt8 = new USPoint(mx, sampleCount / 2 + 10);

                pt0 = dsc.DscMap(pt0);
                pt1 = dsc.DscMap(pt1);
                pt2 = dsc.DscMap(pt2);
                pt3 = dsc.DscMap(pt3);
                pt4 = dsc.DscMap(pt4);
                pt5 = dsc.DscMap(pt5);
                pt6 = dsc.DscMap(pt6);
                pt7 = dsc.DscMap(pt7);
                pt8 = dsc.DscMap(pt8);

                #endregion

                //容器移动
                USModels.USPoint pt = new USModels.USPoint(MovePointmousePoint.X, MovePointmousePoint.Y);
                // nSteer is applied when mapping the press point and the current point.
                USModels.USPoint samplePt = dsc.SteerDscMap(pt, nSteer);
                USModels.USPoint SamplePt = new USModels.USPoint((int)samplePt.X, (int)samplePt.Y);

                Point po = e.GetPosition(CanvasImage);
                USModels.USPoint pts = new USModels.USPoint(po.X, po.Y);
                USModels.USPoint samplePts = dsc.SteerDscMap(pts, nSteer);


                // Horizontal pixels are halved into gate line steps, and vertical pixels move the
                // start point one-to-one. The cast truncates before the integer division. For
                // example, a drag 41 px right and 15 px down gives nLinePos+20 and nStartPoint+15,
                // and −41 px gives −20.
                int distanceX = (int)(pos.X - MovePointmousePoint.X) / 2;
                int distanceY = (int)(pos.Y - MovePointmousePoint.Y);
                nVolume = OperateProbe.GetBDVolume();
                int t = OperateProbe.SetBDLinePos(nLinePos + distanceX);
                OperateProbe.SetBDStartPoint(nStartPoint + distanceY);
            }
        }

        private void MovePoint_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MovePointIsMouseDown)
            {
                MovePointIsMouseDown = false;
            }
        }
        /// <summary>
        /// Pins CanvasImage to its laid-out size so later PWDsc reads see a fixed size. It then
        /// places the result box near the top right and the move grid at 7/8 of the viewer less 1.3
        /// times the grid's size. It also sizes the waveform to leave room for the velocity ruler
        /// and draws the depth scale.
        /// </summary>
        private void USViewer_Loaded(object sender, RoutedEventArgs e)
        {
            this.CanvasImage.Width = this.CanvasImage.ActualWidth;
            this.CanvasImage.Height = this.CanvasImage.ActualHeight;

            USMeasureGroup.SetTopResultRect(new USRect(MeasureCanvasView.ActualWidth - 200, MeasureCanvasView.ActualHeight / 16, 100, 73));

            Canvas.SetLeft(gridMoves, this.ActualWidth * 7.0f / 8.0f - 1.3 * (gridMoves.Width));
            Canvas.SetTop(gridMoves, this.ActualHeight * 7.0f / 8.0f - 1.3 * (gridMoves.Height));

            WaveImage.Width = WaveCanvas.ActualWidth - USModels.NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            USScaleView.DrawScaleFocus(this.CanvasRuler, new double[] { 1000 }, PWDsc.M_dbScalePixel, Brushes.White);
            // A frame that arrived before layout is replayed once now that sizes are known. Any
            // exception from SetRawImage is caught and ignored, so marks are still drawn below.
            if (NeedReloadImage)//需要重绘图像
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


            MarkView?.Draw(this.MeasureCanvasView);
        }

        /// <summary>
        /// 画脉冲波波形刻度 cm/s
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="pwImage"></param>
        private void DrawWaveTick(Canvas canvas, SUSPWImage pwImage)
        {
            // Draws the baseline, the velocity ticks and labels, and a time axis on the given
            // canvas. The full-scale value pwScale grows with PRF and shrinks as f0 or the cosine
            // of the angle grows. thetaRads holds that cosine, and f0 is multiplied by 1e6 first.
            double zoom = pwImage.Zoom;

            double tmp = 154000;
            int PRF = (int)pwImage.rawPW.PRF;
            double pwScale = 0;
            double pwNomalize = 0;
            double f0 = (pwImage.rawPW.f0 * 1e6);
            double thetaRads = Math.Cos(pwImage.rawPW.angle / 180f * Math.PI);
            pwScale = (tmp * PRF) / (4.0f * f0 * thetaRads);
            // When baseline, PRF, f0 and angle all match the last drawn frame, it returns without
            // clearing. The existing ticks then stay on the canvas.
            if (this.old_BaseLineIndex != pwImage.BaseLineIndex || this.old_rawPW_PRF != PRF
                || this.old_rawPW_f0 != f0 || this.old_rawPW_angle != pwImage.rawPW.angle)
            {
                this.old_BaseLineIndex = pwImage.BaseLineIndex;
                this.old_rawPW_PRF = PRF;
                this.old_rawPW_f0 = f0;
                this.old_rawPW_angle = pwImage.rawPW.angle;
            }
            else
            {
                return;
            }
            canvas.Children.Clear();

            int width = pwImage.rawPW.GetWaveBitmap(pwImage.BaseLineIndex).PixelWidth;
            int rangeWidth = (int)canvas.ActualWidth - USModels.NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            int height = (int)canvas.ActualHeight;
            // BaseLineIndex counts quarters of the canvas height from the top. For example, index
            // 2 on a 400 px canvas puts the baseline at y=200.
            double customTick = ((double)height * pwImage.BaseLineIndex / 4);

            Line line = new Line();
            line.X1 = 0;
            line.X2 = rangeWidth + 40;
            line.Y1 = height * pwImage.BaseLineIndex / 4;
            line.Y2 = height * pwImage.BaseLineIndex / 4;
            line.Stroke = Brushes.White;
            line.StrokeThickness = 2;
            canvas.Children.Add(line);

            Label dir = new Label();
            dir.FontWeight = FontWeights.Light;
            dir.FontSize = 14;
            dir.Content = "cm/s";
            dir.Foreground = Brushes.White;
            Canvas.SetTop(dir, height * pwImage.BaseLineIndex / 4 - 24);
            Canvas.SetLeft(dir, rangeWidth + 40);
            canvas.Children.Add(dir);

            double midHeight = height / 2.0;
            // yRatio converts scale units to pixels: pwScale units cover half the canvas height.
            double yRatio = midHeight / pwScale;

            double maxYValue = 10;
            double minTickWidth = 5;

            double[] tickArray = { 10, 20, 50, 100, 200 };
            double[] tickWidthArray = { 5, 10, 10, 20, 50 };

            // Picks the first label step whose count over pwScale is at most 3, along with its
            // minor step. For example, pwScale 60 fails at 10 (6 steps) but passes at 20 (3
            // steps), giving labels every 20 and minor ticks every 10. If no step passes (pwScale
            // over 600), maxYValue stays 200 and minTickWidth keeps its initial 5.
            for (int i = 0; i < tickArray.Length; i++)
            {
                maxYValue = tickArray[i];
                if ((pwScale / maxYValue) <= 3)
                {
                    minTickWidth = tickWidthArray[i];
                    break;
                }
            }

            double x = rangeWidth + 30;
            double y = (double)height * pwImage.BaseLineIndex / 4;
            // upHeight and dwHeight are the ranges above and below the baseline, each sharing the
            // 2·pwScale total by the baseline fraction. With index 2 and pwScale 60, both are 60.
            // That gives 6 minor ticks 33.3 px apart each way on a 400 px canvas, and labels 20,
            // 40 and 60 above and −20, −40 and −60 below.
            double upHeight = pwScale * ((float)pwImage.BaseLineIndex / 4f) * 2;
            double dwHeight = pwScale * (1 - (float)pwImage.BaseLineIndex / 4f) * 2;

            #region 画刻度线：基线上的刻度
            int k = 1;
            // The first loop also marks ticks below the baseline at the upper spacing. The next
            // loop then adds ticks over the full lower range.
            for (k = 1; k <= (int)(upHeight / minTickWidth); k++)
            {
                double uph = k * minTickWidth * yRatio;
                Line line1 = new Line();
                line1.X1 = x - 5;
                line1.X2 = x + 5;
                line1.Y1 = line1.Y2 = y - uph;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;

                canvas.Children.Add(line1);

                Line line2 = new Line();
                line2.X1 = x - 5;
                line2.X2 = x + 5;
                line2.Y1 = line2.Y2 = y + uph;
                line2.Stroke = Brushes.White;
                line2.StrokeThickness = 1;

                canvas.Children.Add(line2);
            }
            for (k = 1; k <= (int)(dwHeight / minTickWidth); k++)
            {
                double dwh = k * minTickWidth * yRatio;
                Line line2 = new Line();
                line2.X1 = x - 5;
                line2.X2 = x + 5;
                line2.Y1 = line2.Y2 = y + dwh;
                line2.Stroke = Brushes.White;
                line2.StrokeThickness = 1;

                canvas.Children.Add(line2);
            }
            #endregion

            #region 画刻度线上的数值
            for (k = 1; k <= (int)(upHeight / maxYValue); k++)
            {
                double uph = k * maxYValue * yRatio;
                Line line1 = new Line();
                line1.X1 = x - 10;
                line1.X2 = x + 10;
                line1.Y1 = line1.Y2 = y - uph;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;

                canvas.Children.Add(line1);

                Label lab = new Label();
                lab.FontWeight = FontWeights.Light;
                lab.FontSize = 14;
                lab.Content = ((int)(k * maxYValue)).ToString();
                lab.Foreground = Brushes.White;
                Canvas.SetLeft(lab, x + 20); Canvas.SetTop(lab, y - uph - 14);

                canvas.Children.Add(lab);
            }
            for (k = 1; k <= (int)(dwHeight / maxYValue); k++)
            {
                double dwh = k * maxYValue * yRatio;
                Line line2 = new Line();
                line2.X1 = x - 10;
                line2.X2 = x + 10;
                line2.Y1 = line2.Y2 = y + dwh;
                line2.Stroke = Brushes.White;
                line2.StrokeThickness = 1;

                canvas.Children.Add(line2);

                Label lab = new Label();
                lab.FontWeight = FontWeights.Light;
                lab.FontSize = 14;
                lab.Content = ((int)(-k * maxYValue)).ToString();
                lab.Foreground = Brushes.White;
                Canvas.SetLeft(lab, x + 20); Canvas.SetTop(lab, y + dwh - 14);

                canvas.Children.Add(lab);
            }
            #endregion

            #region 画刻度线：时间
            //画时间线
            double tws = (double)rangeWidth / width;
            // Places time ticks from the right edge leftward, interval bitmap columns apart
            // (PRF/5000/16), scaled to canvas width by tws. Every fifth tick is 20 px tall instead
            // of 10.
            double fz = 5000f; //时间线的频率
            double interval = ((1.0F / fz) * PRF) / 16f;
            double countd = width / interval;
            Line yline = new Line();
            yline.X1 = 0;
            yline.X2 = rangeWidth;
            yline.Y1 = yline.Y2 = height;
            yline.Stroke = Brushes.White;
            yline.StrokeThickness = 1;
            canvas.Children.Add(yline);
            for (int i = 0; i < countd; i++)
            {
                double tma = rangeWidth - i * interval * tws;
                double st = height;
                double et = st - 10;
                if (i % 5 == 0)
                {
                    et = st - 20;
                }
                Line tickLine = new Line();
                tickLine.X1 = tma;
                tickLine.X2 = tma;
                tickLine.Y1 = st;
                tickLine.Y2 = et;
                tickLine.Stroke = Brushes.White;
                tickLine.StrokeThickness = 1;
                canvas.Children.Add(tickLine);
            }
            #endregion
        }
        #endregion
        /// <summary>
        /// Measurement press, acted on only when the image is not live. The branches run in order:
        /// continue the measure being created, continue the annotation being created, or hit-test
        /// existing marks. A miss on empty space starts swipe tracking.
        /// </summary>
        private void path_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(MeasureCanvasView);
                mousePointColor = e.GetPosition(MeasureCanvasView);
                mouseCtrl = sender;

                if (!USViewers.USViewer.IsLive)//冻结后才能测量
                {
                    // A new press starts a new trace path, so points from an earlier trace are
                    // dropped.
                    pointList.Clear();

                    SelectedPoint = mousePoint;
                    startPoint = new Point(mousePoint.X, mousePoint.Y);

                    MarkView.Deselect();

                    // Trace measures are excluded here because path_MouseMove builds them. Other
                    // unfinished measures take one anchor per click. When the last anchor
                    // completes the measure, the move controls hide and creation ends.
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && !(MarkView.CreatingMeasure is USMeasureTrace))//正在绘制中
                    {
                        // For measures reporting IsTrace, the anchor is added and the method
                        // returns without redrawing.
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            MarkView.CreatingMeasure.AddAnchor(mousePoint, "0");
                            return;
                        }
                        MarkView.CreatingMeasure.AddAnchor(mousePoint, "0");
                        if (MarkView.CreatingMeasure.IsCreateYet())
                        {
                            HideMoveMeasureControls();
                            MarkView.CreatingMeasure = null;
                        }
                        MarkView?.Draw(MeasureCanvasView);
                    }
                    else if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                    {
                        var selectedMark = ((USMark)MarkView).HitTest(mousePoint);
                        double x = mousePoint.X;
                        double y = mousePoint.Y;
                        USRect textRect = new USRect(x, y, 100, 50);

                        // An annotation that becomes complete is promoted to the selection, so it
                        // can be edited straight away.
                        MarkView.CreatingAnnotate.AddAnchor(mousePoint, "0");
                        if (MarkView.CreatingAnnotate.IsCreateYet())
                        {
                            MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }
                        MarkView?.Draw(MeasureCanvasView);
                    }

                    else
                    {
                        USMark selectedMark = ((USMark)MarkView).HitTest(mousePoint);
                        if (!USViewers.USViewer.IsLive)
                        {
                            if (selectedMark == null)
                            {
                                slidestartPoint.X = mousePoint.X;
                                slidestartPoint.Y = mousePoint.Y;
                                isSliding = true;
                            }
                            mouseCtrl = sender;
                        }

                        // Hitting a mark redraws it in its pressed-anchor state. The move grid
                        // appears only for measures, not annotations.
                        if (selectedMark != null)
                        {
                            ChangeAnchorStateWhenPress();
                            selectedMark.Draw(MeasureCanvas);
                            if (selectedMark is USMeasure)
                            {
                                gridMoves.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            gridMoves.Visibility = Visibility.Hidden;
                        }
                    }//else
                }
            }
        }

        /// <summary>
        /// Clamps the cursor to the measure canvas. While dragging on a frozen image with a trace
        /// in progress, it extends the trace. Apart from that, it moves the selected anchor of a
        /// finished measure.
        /// </summary>
        private void path_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point p = e.GetPosition(MeasureCanvasView);
            if (p.X <= 0)
            {
                p.X = 0;
            }
            if (p.X > MeasureCanvasView.ActualWidth)
            {
                p.X = MeasureCanvasView.ActualWidth;
            }
            if (p.Y <= 0)
            {
                p.Y = 0;
            }
            if (p.Y > MeasureCanvasView.ActualHeight)
            {
                p.Y = MeasureCanvasView.ActualHeight;
            }

            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Canvas.SetLeft(mouseCtrl as UIElement, p.X - (mousePoint.X - Canvas.GetLeft(mouseCtrl as UIElement)));
                Canvas.SetTop(mouseCtrl as UIElement, p.Y - (mousePoint.Y - Canvas.GetTop(mouseCtrl as UIElement)));

                if (!USViewers.USViewer.IsLive)
                {
                    try//容器外的点存储为绘图坐标系下的点
                    {
                        if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                        {
                            // Only a position change adds a point, so a mouse held still doesn't
                            // flood the trace with duplicates.
                            if (lastPosition != p)//屏活鼠标持续在一个点上，每次move时p值会一样
                            {
                                lastPosition.X = p.X;
                                lastPosition.Y = p.Y;

                                // The first recorded move stores the press point instead of the
                                // cursor, so the trace starts where the button went down.
                                if (pointList.Count == 0)
                                {
                                    pointList.Add(new Point(startPoint.X, startPoint.Y));
                                }
                                else
                                {
                                    pointList.Add(p);

                                }
                                List<Point> list = new List<Point>();
                                int count = 0;
                                list = pointList.Distinct().ToList();
                                count = list.Count();

                                if (p != startPoint)
                                {
                                    Line l = new Line();
                                    l.Stroke = Brushes.Red;
                                    l.StrokeThickness = 1;
                                    // With only one distinct point the method returns here, so the
                                    // first move adds no anchor.
                                    if (count < 2)
                                    {
                                        return;
                                    }
                                    // Draws a red screen segment from the previous distinct point.
                                    // The segments are named TraceLine so path_MouseUp can find
                                    // and remove them when the trace closes.
                                    l.X1 = list[count - 2].X;
                                    l.Y1 = list[count - 2].Y;
                                    l.X2 = p.X;
                                    l.Y2 = p.Y;

                                    l.Name = "TraceLine";
                                    MeasureCanvasView.Children.Add(l);
                                }
                                OldUSKit.USDSC.USDSCor dsc = this.PWDsc;
                                USModels.USPoint pDst = dsc.ReDSCMap(p.X, p.Y);

                                // Anchors are stored in source coordinates through ReDSCMap, while
                                // the red preview stays in screen pixels.
                                MarkView.CreatingMeasure.AddAnchor(new Point(pDst.X, pDst.Y), "0");//绘图坐标系内的点
                            }
                            return;//正在画追踪线，不需要下面的判断
                        }//if
                    }//try
                    catch (Exception)
                    {
                    }
                }
                mousePoint = p;
            }

            // With PressToMoveAnchor off, the selected anchor follows the cursor even without a
            // button held. With it on, the anchor moves only while the left button is down.
            if (MarkView.SelectedAnchor != null && MarkView.SelectedMeasure.IsCreateYet())
            {
                if ((!PressToMoveAnchor) || e.LeftButton == MouseButtonState.Pressed)
                {
                    MarkView.SelectedMeasure.SetPosition(p.X, p.Y);
                    MarkView.SelectedMeasure.Draw(MeasureCanvasView);
                }
            }
        }

        /// <summary>
        /// On release of a frozen-image press, it closes a trace in progress or checks for a swipe.
        /// IsMouseDown is cleared in both cases.
        /// </summary>
        private void path_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                if (!USViewers.USViewer.IsLive)//冻结后才能测量
                {
                    IsMouseDown = false;

                    Point p = e.GetPosition(MeasureCanvasView);

                    if (MarkView.SelectedAnnotate == null && MarkView.SelectedMeasure == null && MarkView.CreatingAnnotate == null
                        && MarkView.CreatingMeasure == null && StateLabel.Content.ToString() == Properties.Resources.StateLive)
                    {
                        double mouseY = e.GetPosition(MeasureCanvasView).Y;
                        double topBorder = mousePoint.Y - 30;//绿色光标点上下30范围内才显示调节线
                        double downBorder = mousePoint.Y + 30;

                    }
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)MarkView.CreatingMeasure).ClosePath();//闭合轨迹线
                        // Closes the trace path, ends creation and redraws, then deletes every red
                        // TraceLine preview one at a time. After each removal the scan restarts at
                        // index 0, because removing a child shifts the later indices.
                        MarkView.CreatingMeasure = null;
                        MarkView?.Draw(MeasureCanvasView);

                        // Every exit from this loop is a return. After a trace closes, the swipe
                        // check and the mousePointColor update below therefore don't run.
                        while (true)
                        {
                            int x = MeasureCanvasView.Children.Count;
                            if (x == 0)
                                return;
                            int i = 0;
                            for (i = 0; i < x; i++)
                            {
                                Line li = new Line();
                                if (MeasureCanvasView.Children[i] is Line)
                                {
                                    li = (Line)MeasureCanvasView.Children[i];
                                }
                                if (MeasureCanvasView.Children[i] is Line && li.Name.ToString() == "TraceLine")
                                {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    break;
                                }
                                bool isok = true;
                                foreach (var item in MeasureCanvasView.Children)
                                {
                                    Line l = new Line();
                                    if (item is Line && ((Line)item).Name.ToString() == "TraceLine")
                                    {
                                        isok = false;
                                        break;
                                    }
                                    isok = true;
                                }
                                if (isok)
                                    return;
                            }
                        }
                    }
                    // A release more than 120 px right of the press calls SlideRight, and more
                    // than 120 px left calls SlideLeft. For example, pressing at x=300 and
                    // releasing at 450 (+150) slides right, while +100 does nothing.
                    if (isSliding)
                    {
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
                IsMouseDown = false;
                mousePointColor = e.GetPosition(MeasureCanvasView);
            }
        }

        /// <summary>
        /// The sender image's name picks the direction. The anchor moves one MeasureMoveTick in
        /// screen pixels and is stored back in source coordinates through ReDSCMap.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Anchor anchor = MarkView.SelectedAnchor;

            if (anchor == null)
                return;

            string tag = ((System.Windows.Controls.Image)sender).Name.ToString();
            double movedX = anchor.positionX;
            double movedY = anchor.positionY;

            if (tag == "btnUp")
            {
                movedY -= MeasureMoveTick;
            }
            if (tag == "btnDown")
            {
                movedY += MeasureMoveTick;
            }
            if (tag == "btnLeft")
            {
                movedX -= MeasureMoveTick;
            }
            if (tag == "btnRight")
            {
                movedX += MeasureMoveTick;
            }
            USPoint dscPoint = this.PWDsc.ReDSCMap(movedX, movedY);
            anchor.Location.DscX = dscPoint.X;
            anchor.Location.DscY = dscPoint.Y;
            double SelectedPositionX = anchor.positionX;
            double MeasureCanvaswidth = this.MeasureCanvasView.ActualWidth;

            MarkView?.Draw(MeasureCanvasView);

            // The first repeat fires after 200 ms; MoveMeasure then shortens the interval, so
            // holding the button keeps moving the anchor until a stop handler runs.
            timerMoveMeasure = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
            timerMoveMeasure.Tag = tag;
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();

            // Marking the preview event handled keeps the press from reaching the measure-canvas
            // handlers underneath.
            e.Handled = true;
        }

        /// <summary>
        /// Repeats the nudge chosen by the button name in the timer's Tag. Setting the interval to
        /// 1 ms on each tick makes every tick after the first come as often as the dispatcher
        /// allows.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            Anchor anchor = MarkView.SelectedAnchor;
            double movedX = anchor.positionX;
            double movedY = anchor.positionY;
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                movedY -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown")
            {
                movedY += MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
            {
                movedX -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight")
            {
                movedX += MeasureMoveTick;
            }
            USPoint dscPoint = this.PWDsc.ReDSCMap(movedX, movedY);
            anchor.Location.DscX = dscPoint.X;
            anchor.Location.DscY = dscPoint.Y;
            double SelectedPositionX = anchor.positionX;
            double MeasureCanvaswidth = this.MeasureCanvasView.ActualWidth;
            MarkView?.Draw(MeasureCanvasView);
        }

        /// <summary>
        /// The pointer up, leave and touch up handlers all stop the repeat timer, so the hold ends
        /// however the pointer leaves the button.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.timerMoveMeasure.IsEnabled)
                this.timerMoveMeasure.Stop();
        }

        private void btnUp_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.timerMoveMeasure.IsEnabled)
                this.timerMoveMeasure.Stop();
        }

        private void btnMoves_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (this.timerMoveMeasure.IsEnabled)
                this.timerMoveMeasure.Stop();
        }

        /// <summary>
        /// Hides the anchor move controls and both biopsy button groups in the Biopsy model.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            HideMoveMeasureControls();
            Model.Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Model.Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;

        }

        /// <summary>
        /// Begins creating a mark, after first raising or lowering the measure layer like
        /// UpdateState does. It refuses while another mark is being created, when four measures
        /// already exist (with a message), or when a second trace is requested. It then registers
        /// the mark as the one being created and wires its remove handler.
        /// </summary>
        public override async System.Threading.Tasks.Task CreatMark(USMark mark)
        {
            if (USViewers.USViewer.IsLive)
            {
                MeasureCanvasView.SetValue(Panel.ZIndexProperty, -100);
            }
            else
            {
                MeasureCanvasView.SetValue(Panel.ZIndexProperty, 100);
            }

            MarkView.SelectedAnnotate = null;
            if (MarkView.CreatingAnnotate != null)
                return;
            if (MarkView.CreatingMeasure != null)
                return;
            if ((mark is USMeasure) && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
            {
                MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace)
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }

            MarkView.AddMark(mark);
            if (mark is USMeasure measure)
            {
                // Clicking the measure's info element removes it through RemoveCurrentMeasure.
                // Measures also take this canvas as their drawing target and get their anchor
                // images.
                measure.measureInfo.Click += new RoutedEventHandler(RemoveCurrentMeasure);
                MarkView.CreatingMeasure = measure;
                ((USMark)MarkView).CurrentMeasureCanvas = MeasureCanvasView;
                MarkView.CreatingMeasure.SetAnchorBitmap();
            }
            else if (mark is USAnnotate annotate)
            {
                annotate.AnnotateEdit.Click += new RoutedEventHandler(RemoveCurrentAnnotate);
                MarkView.CreatingAnnotate = mark as USAnnotate;
            }

            // Only the branch taken above set a creating mark, so at most one of these two calls
            // does anything.
            MarkView.CreatingAnnotate?.InitActiveArea(MeasureCanvasView);
            MarkView.CreatingMeasure?.InitActiveArea(MeasureCanvasView);
        }

        /// <summary>
        /// Hides the anchor move controls when the pointer leaves that canvas.
        /// </summary>
        private void RectangleCanvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.HideMoveMeasureControls();
        }
    }
}
