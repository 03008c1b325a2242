/*
 * Drives a viewer for a Doppler spectrum frame. It shows the image in imageView with an overlaid
 * sampling line, gate and angle marker, draws velocity and time scales beside the spectrum, and
 * hosts measurement and annotation marks. Viewers come from GetInstance by key, and the shared
 * USDSCor from PWDsc maps between line/sample coordinates and canvas pixels for the overlays. A
 * drag on CanvasImage moves the gate by sending offsets to OperateProbe, while input on the
 * measure canvas creates, moves and traces marks or swipes between images. CreatMark gives each
 * measure its velocity and time scales, then AutoFinishMeasure lets the VFCalcCore curve tracer
 * place anchors for SDPI, TAMAX and vessel measures. Vessel-wall detection crops a box around the
 * gate, and the angle it finds feeds UpdateCorrectingAngle, which rewrites rawPW.angle and redraws
 * the scales.
 */
using TorriLin;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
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
using USMeasures;
using static FenvoDex.wirelessusg3.USBloodMeasures.USMeasurePWVesselDia;
using static FenvoDex.wirelessusg3.USBloodMeasures.USMeasurePWVessel;
using USModels;
using System.Windows.Threading;
using FenvoDex.Model;
using FenvoDex.USViewers;
using FenvoDex.wirelessusg3;
using FenvoDex.wirelessusg3.USBloodMeasures;
using system = System;

namespace FenvoDex
{
    /// <summary>
    /// USPWExViewer.xaml 的交互逻辑
    /// </summary>
    public partial class USPWExViewer : USViewers.USViewer
    {
        /// <summary>
        /// Keyed registry behind GetInstance. GetInstance only adds entries to it, so each key
        /// keeps the same viewer and that viewer's state.
        /// </summary>
        protected static Dictionary<string, USPWExViewer> instance = new Dictionary<string, USPWExViewer>();
        /// <summary>
        /// These locks are static, so all viewers share them. The first serializes every
        /// VFCalcCore.GetCurveImage call and the second every SetROI call, even when several
        /// viewers run the tracer on pool threads at once.
        /// </summary>
        private static object GetCurveImage_Lock = new object();
        private static object ROILock = new object();
        private System.Windows.Point SelectedPoint;
        private System.Windows.Point lastPosition;
        private System.Windows.Point startPoint;
        private System.Windows.Point slidestartPoint;
        private bool isSliding;
        private SUSPWExImage PWImage;
        private double oldScale;
        private int steer;
        private int angle;
        private System.Windows.Point mousePointColor;
        private bool showSaveReactangleImage;
        private double oldFocus = -1;
        private Image FirstPoint = new Image();
        private Image SecondPoint = new Image();
        private Line MoveLineUp = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line MoveLineDown = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line containerLineUp = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line containerLineDown = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        private Line angleLine = new Line() { Stroke = Brushes.Lime, StrokeThickness = 1 };
        /// <summary>
        /// Limits used to clamp a gate drag on CanvasImage: line indices stay in 0–127 and depths
        /// in 10–502.
        /// </summary>
        private int lineCount = 128;
        private int sampleCount = 512;
        private byte[] rectangelimage = new byte[262144];
        /// <summary>
        /// Values from the last scale DrawWaveTick drew; it redraws only when one of them differs.
        /// PRF, f0, angle and scale start at -1, so a first frame with positive values redraws,
        /// while the baseline starts at index 2.
        /// </summary>
        private int old_BaseLineIndex = 2;
        private int old_rawPW_PRF = -1;
        private double old_rawPW_f0 = -1;
        private int old_rawPW_angle = -1;
        private double old_M_dbScalePixel = -1;
        /// <summary>
        /// Returns the viewer for Key, building it on the first request. The constructor is
        /// private, so this is the only way to get a viewer, and later calls with the same key get
        /// the same object.
        /// </summary>
        public static USPWExViewer GetInstance(string Key)
        {
            if (!instance.ContainsKey(Key))
            {
                instance.Add(Key, new USPWExViewer());
            }
            return instance[Key];
        }
        /// <summary>
        /// Raised with no arguments by GetPWCurveImage after the TAMAX curve is set, and again at
        /// the start of getVesselDia. The null-conditional calls make a missing subscriber
        /// harmless.
        /// </summary>
        public delegate void AddBloodDiameterDelegate();
        public AddBloodDiameterDelegate AddBloodDiameterEventHandler;   // 自动测量血管直径
        /// <summary>
        /// Invoked on every mouse-move step of a gate drag, after the overlay lines have moved to
        /// the position the probe returned.
        /// </summary>
        public delegate void PWExLineMovedDelegate();
        public PWExLineMovedDelegate OnPWExLineMovedEventHandler;       // 移动取样线

        /// <summary>
        /// Returns the shared USDSCor instance, first resizing its destination to CanvasImage when
        /// the canvas has a real size. Before layout, ActualWidth and ActualHeight are 0 or NaN,
        /// and the instance keeps whatever destination size it had last.
        /// </summary>
        public USDSCor PWDsc
        {
            get
            {
                double width = this.CanvasImage.ActualWidth;
                double height = this.CanvasImage.ActualHeight;
                USDSCor dscor = USDSCor.GetInstance();
                if (width <= 0 || height <= 0 || double.IsNaN(width) || double.IsNaN(height))
                {
                    return dscor;
                }
                dscor.SetDestSize((double)width, (double)height);
                return dscor;
            }
        }

        /// <summary>
        /// Binds the patient labels to the Patient singleton and the info panels' visibility and
        /// opacity to Preset, so this code never sets those values itself. The five overlay lines
        /// are added to CanvasImage once, with a guard against inserting twice. The gate-drag
        /// handlers are attached to CanvasImage. MeasureCanvasView and gridMoves become the base
        /// class's measure canvas and move pad.
        /// </summary>
        private USPWExViewer()
        {
            InitializeComponent();

            // Biopsy flip changes reach this viewer through UpdateBiopsy.
            Biopsy.GetInstance().UpdateViewer += UpdateBiopsy;

            this.UserIdLabel.SetBinding(Label.ContentProperty, new Binding()
            {
                Path = new PropertyPath("UserId"),
                Source = Patient.GetInstance(),
            });
            this.UserNameLabel.SetBinding(Label.ContentProperty, new Binding()
            {
                Path = new PropertyPath("Name"),
                Source = Patient.GetInstance(),
            });
            this.GenderLabel.SetBinding(Label.ContentProperty, new Binding()
            {
                Path = new PropertyPath("Gender"),
                Source = Patient.GetInstance(),
            });
            this.AgeLabel.SetBinding(Label.ContentProperty, new Binding()
            {
                Path = new PropertyPath("Age"),
                Source = Patient.GetInstance(),
            });
            PatientStackpanel.SetBinding(StackPanel.VisibilityProperty, new Binding()
            {
                Path = new PropertyPath("PatientVisible"),
                Source = Preset.GetInstance(),
            });
            InfoStackpanel.SetBinding(StackPanel.VisibilityProperty, new Binding()
            {
                Path = new PropertyPath("InfoVisible"),
                Source = Preset.GetInstance(),
            });
            InfoStackpanel.SetBinding(StackPanel.OpacityProperty, new Binding()
            {
                Path = new PropertyPath("StackpanelOpacity"),
                Source = Preset.GetInstance(),
            });

            // Starts with the live text; UpdateState replaces it when the state changes.
            StateLabel.Content = Properties.Resources.StateLive;
            if (!this.CanvasImage.Children.Contains(MoveLineUp))
            {
                this.CanvasImage.Children.Add(MoveLineUp);
            }
            if (!this.CanvasImage.Children.Contains(MoveLineDown))
            {
                this.CanvasImage.Children.Add(MoveLineDown);
            }
            if (!this.CanvasImage.Children.Contains(containerLineUp))
            {
                this.CanvasImage.Children.Add(containerLineUp);
            }
            if (!this.CanvasImage.Children.Contains(containerLineDown))
            {
                this.CanvasImage.Children.Add(containerLineDown);
            }
            if (!this.CanvasImage.Children.Contains(angleLine))
            {
                this.CanvasImage.Children.Add(angleLine);
            }
            this.CanvasImage.MouseDown += MovePoint_MouseDown;
            this.CanvasImage.MouseMove += MovePoint_MouseMove;
            this.CanvasImage.MouseUp += MovePoint_MouseUp;
            this.MeasureCanvas = this.MeasureCanvasView;
            this.MeasureMoveGrid = this.gridMoves;

            DataContext = FenvoDex.USMainPages.UltrasoundPage.GetInstance();
        }
        /// <summary>
        /// Canvas points of a freehand trace. The list is cleared on each press in a frozen state
        /// and grown by path_MouseMove, where consecutive distinct points give the temporary red
        /// segments.
        /// </summary>
        private List<System.Windows.Point> pointList = new List<System.Windows.Point>();



        /// <summary>
        /// 根据生检模式，使图像测量和标记跟随图片的反转而反转
        /// </summary>
        private void UpdateBiopsy()
        {
            // Each of the four flip combinations builds a ScaleTransform about the centre of
            // BaseSizeCanvas. The image, GreenPointCanvas and CanvasImage share it, so overlays
            // stay on the pixels they mark. The ruler is mirrored about its own centre and only on
            // Y: it gets -1 whenever VerticalRevert is set and never gets a horizontal flip. The
            // centres come from ActualWidth and ActualHeight, so BaseSizeCanvas_SizeChanged calls
            // this again after a resize.
            if (!Biopsy.GetInstance().HorizontalRevert && Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform trans = new ScaleTransform(1, -1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                this.imageView.RenderTransform = trans;
                GreenPointCanvas.RenderTransform = trans;
                CanvasImage.RenderTransform = trans;

                ScaleTransform transtop = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = transtop;
            }
            else if (Biopsy.GetInstance().HorizontalRevert && !Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform trans = new ScaleTransform(-1, 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                this.imageView.RenderTransform = trans;
                GreenPointCanvas.RenderTransform = trans;
                CanvasImage.RenderTransform = trans;

                ScaleTransform transtop = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = transtop;
            }
            else if (Biopsy.GetInstance().HorizontalRevert && Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform trans = new ScaleTransform(-1, -1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                this.imageView.RenderTransform = trans;
                GreenPointCanvas.RenderTransform = trans;
                CanvasImage.RenderTransform = trans;

                ScaleTransform transleft = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = transleft;
            }
            else if (!Biopsy.GetInstance().HorizontalRevert && !Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform trans = new ScaleTransform(1, 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                this.imageView.RenderTransform = trans;
                GreenPointCanvas.RenderTransform = trans;
                CanvasImage.RenderTransform = trans;

                ScaleTransform transoriginalsize = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                CanvasRuler.RenderTransform = transoriginalsize;
            }
        }



        /// <summary>
        /// Takes a zero-based index and shows it one-based. Index 0 of 5 shows "1/5" and stores 1
        /// in CurrentImageIndex.
        /// </summary>
        public override void UpdateCount(int index, int count)
        {
            index += 1;
            CurrentImageIndex = index;
            ImageCountLabel.Content = index + @"/" + count;
        }
        /// <summary>
        /// Sets the measure canvas's Z order and the state text. A Z index of 100 puts
        /// MeasureCanvasView in front of sibling panels and -100 behind them. Where they overlap,
        /// that decides which panel is drawn on top and hit first by the mouse.
        /// </summary>
        public override void UpdateState(ViewerState freeze)
        {
            // Saved images keep the measure canvas in front and return early. The live-only
            // clearing below therefore does not run, and the label is not overwritten.
            if(freeze == ViewerState.Unknown)
            {
                Panel.SetZIndex(MeasureCanvasView, 100);
                StateLabel.Content = Properties.Resources.SavedImage;
                return;
            }
            else if(freeze == ViewerState.Live)
            {
                // Even in the Live state, the order follows USViewer.IsLive: the canvas goes
                // behind while live and in front otherwise.
                if (USViewer.IsLive)
                {
                    Panel.SetZIndex(MeasureCanvasView, -100);
                }
                else
                {
                    Panel.SetZIndex(MeasureCanvasView, 100);
                }
            }
            else
            {
                Panel.SetZIndex(MeasureCanvasView, 100);
            }

            if (freeze == ViewerState.Freeze)
            {
                StateLabel.Content = Properties.Resources.StateFreeze;
            }
            else if (freeze == ViewerState.Live)
            {
                //离开的时候取消Mark
                this.MarkView.TheMarkGroup = null;
                // The canvas drawing is cleared after the mark group is dropped, so nothing from a
                // frozen image stays over live frames.
                Clear(this.MeasureCanvasView);
                StateLabel.Content = Properties.Resources.StateLive;
            }
            else
            {
                StateLabel.Content = Properties.Resources.StateReplay;
            }
        }

        // 画取样线和期间框
        int CurrentImageIndex = 0;
        /// <summary>
        /// Redraws the overlay for a frame. It first draws the velocity and time scales, which
        /// DrawWaveTick caches, then the sampling line, gate brackets and angle marker from rawPW.
        /// It stores linePos, steer, sampleStart and sampleEnd in fields that UpdateCorrectingAngle
        /// later reads, so it must run for the current frame before an angle update.
        /// </summary>
        private void DrawContainerLine(SUSPWExImage currentPWImage)
        {
            USDSCor dsc = PWDsc;
            DrawWaveTick(WaveCanvas, currentPWImage, dsc.M_dbScalePixel);

            linePos = currentPWImage.rawPW.linePos;
            // The bottom end of the line uses the frame's SampleCount. That value sits in a local
            // named lineCount that hides the field of the same name.
            int lineCount = currentPWImage.SampleCount;
            steer = currentPWImage.rawPW.steerDegree;
            sampleStart = currentPWImage.rawPW.sampleStart;
            sampleEnd = currentPWImage.rawPW.sampleEnd;

            USPoint startPointUp = new USPoint(linePos, 0); ;
            USPoint endPointUp = new USPoint(linePos, lineCount);
            USPoint startPointDown = new USPoint(linePos, sampleStart);
            USPoint endPointDown = new USPoint(linePos, sampleEnd);
            // The line is drawn in two pieces with a gap for the gate. MoveLineUp runs from sample
            // 0 to sampleStart, and MoveLineDown from sampleEnd to the bottom; ptOriginDown comes
            // from endPointUp, the bottom end. Every end is mapped with the steer angle.
            USPoint ptOriginUp = dsc.SteerDscMap(startPointUp, steer);
            USPoint ptOriginDown = dsc.SteerDscMap(endPointUp, steer);
            USPoint ptOriginSteeUp = dsc.SteerDscMap(startPointDown, steer);
            USPoint ptOriginSteeDown = dsc.SteerDscMap(endPointDown, steer);

            double M_dbScalePixel = dsc.M_dbScalePixel;
            MoveLineUp.X1 = ptOriginUp.X;
            MoveLineUp.Y1 = ptOriginUp.Y;
            MoveLineUp.X2 = ptOriginSteeUp.X;
            MoveLineUp.Y2 = ptOriginSteeUp.Y;
            MoveLineDown.X1 = ptOriginSteeDown.X;
            MoveLineDown.Y1 = ptOriginSteeDown.Y;
            MoveLineDown.X2 = ptOriginDown.X;
            MoveLineDown.Y2 = ptOriginDown.Y;

            // Gate brackets span four lines either side of linePos at sampleStart and sampleEnd.
            // They are mapped with no steer and then turned by steer about the top of the steered
            // line (ptOriginUp).
            USPoint ignStartPointL = new USPoint(linePos - 4, sampleStart);
            USPoint ignStartPointR = new USPoint(linePos + 4, sampleStart);
            USPoint ignEndPointL = new USPoint(linePos - 4, sampleEnd);
            USPoint ignEndPointR = new USPoint(linePos + 4, sampleEnd);
            USPoint ptIgnOriginUpL = dsc.SteerDscMap(ignStartPointL, 0);
            USPoint ptIgnOriginUpR = dsc.SteerDscMap(ignStartPointR, 0);
            USPoint ptIgnOriginDownL = dsc.SteerDscMap(ignEndPointL, 0);
            USPoint ptIgnOriginDownR = dsc.SteerDscMap(ignEndPointR, 0);
            ptIgnOriginUpL = rotatePoint(ptIgnOriginUpL, steer, ptOriginUp);
            ptIgnOriginUpR = rotatePoint(ptIgnOriginUpR, steer, ptOriginUp);
            ptIgnOriginDownL = rotatePoint(ptIgnOriginDownL, steer, ptOriginUp);
            ptIgnOriginDownR = rotatePoint(ptIgnOriginDownR, steer, ptOriginUp);
            containerLineUp.X1 = ptIgnOriginUpL.X;
            containerLineUp.Y1 = ptIgnOriginUpL.Y;
            containerLineUp.X2 = ptIgnOriginUpR.X;
            containerLineUp.Y2 = ptIgnOriginUpR.Y;
            containerLineDown.X1 = ptIgnOriginDownL.X;
            containerLineDown.Y1 = ptIgnOriginDownL.Y;
            containerLineDown.X2 = ptIgnOriginDownR.X;
            containerLineDown.Y2 = ptIgnOriginDownR.Y;
            // A nonzero rawPW.angle draws a 64-sample marker, 32 samples either side of the gate
            // centre, mapped with steer and rotated by the angle about its centre. A zero angle
            // collapses all four ends to (0,0). That leaves a zero-length line on the canvas
            // instead of removing it.
            if (currentPWImage.rawPW.angle != 0)
            {
                USPoint ignAngleStartPoint = new USPoint(linePos, (sampleStart + sampleEnd) / 2f);
                USPoint ignAngleStartPointUp = new USPoint(ignAngleStartPoint.X, ignAngleStartPoint.Y - 32);
                USPoint ignAngleEndPointDown = new USPoint(ignAngleStartPoint.X, ignAngleStartPoint.Y + 32);
                USPoint ptionAngleCenter = dsc.SteerDscMap(ignAngleStartPoint, steer);
                USPoint ptIgnOriginAngleUp = dsc.SteerDscMap(ignAngleStartPointUp, steer);
                USPoint ptIgnOriginAngleDown = dsc.SteerDscMap(ignAngleEndPointDown, steer);
                ptIgnOriginAngleUp = rotatePoint(ptIgnOriginAngleUp, currentPWImage.rawPW.angle, ptionAngleCenter);
                ptIgnOriginAngleDown = rotatePoint(ptIgnOriginAngleDown, currentPWImage.rawPW.angle, ptionAngleCenter);
                angleLine.X1 = ptIgnOriginAngleUp.X;
                angleLine.Y1 = ptIgnOriginAngleUp.Y;
                angleLine.X2 = ptIgnOriginAngleDown.X;
                angleLine.Y2 = ptIgnOriginAngleDown.Y;
            }
            else
            {
                angleLine.X1 = 0;
                angleLine.Y1 = 0;
                angleLine.X2 = 0;
                angleLine.Y2 = 0;
            }
        }
        // 绕点旋转
        private USPoint rotatePoint(USPoint point, double degree, USPoint ptOrigin)
        {
            // Standard 2D rotation of point about ptOrigin by degree. Canvas Y grows downward, so
            // a positive angle turns clockwise on screen: (10,0) rotated about (0,0) by 90 gives
            // (0,10), directly below the origin.
            USPoint ptResult = default(USPoint);

            double tempx = point.X - ptOrigin.X;
            double tempy = point.Y - ptOrigin.Y;

            double radian = degree / 180 * Math.PI;

            double rotationcx = Math.Cos(radian) * tempx - Math.Sin(radian) * tempy;
            double rotationcy = Math.Sin(radian) * tempx + Math.Cos(radian) * tempy;

            ptResult.X = rotationcx + ptOrigin.X;
            ptResult.Y = rotationcy + ptOrigin.Y;

            return ptResult;
        }


        // 移动取样线
        int SelectedLine = 0;
        /// <summary>
        /// Gate geometry of the last frame DrawContainerLine drew, in line/sample units.
        /// UpdateCorrectingAngle positions the angle marker from these fields.
        /// </summary>
        int linePos = 0;
        int sampleStart = 0;
        int sampleEnd = 0;
        #region -- 移动取样线 --
        /// <summary>
        /// IsMouseDown tracks presses on the measure canvas (the path_* handlers), and
        /// MovePointIsMouseDown tracks gate drags on CanvasImage. mousePoint is the last
        /// measure-canvas position and is advanced on each move, so element drags use the step
        /// since the previous event.
        /// </summary>
        bool IsMouseDown = false;
        bool MovePointIsMouseDown = false;
        System.Windows.Point MovePointMouseStartPoint { get; set; }
        Point mousePoint;
        object mouseCtrl;
        /// <summary>
        /// Steer angle given to SteerReDSCMap when a gate drag converts canvas points back to
        /// line/sample space. The separate steer field is what draws the overlay.
        /// </summary>
        protected int nSteer;
        /// <summary>
        /// Ends a measure-canvas press without the trace, swipe or mark handling that path_MouseUp
        /// performs.
        /// </summary>
        private void CanvasLineImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                IsMouseDown = false;
            }
        }
        /// <summary>
        /// Starts a gate drag. It remembers the press point and the pressed element, sets the
        /// measure canvas's Z order as UpdateState does, and snapshots the probe's line position,
        /// gate start and volume. MovePoint_MouseMove adds drag offsets to these snapshots, so the
        /// gate moves relative to where it was at the press and does not jump to the cursor.
        /// </summary>
        private void MovePoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MovePointIsMouseDown = true;
                MovePointMouseStartPoint = e.GetPosition(CanvasImage);
                mouseCtrl = sender;
                var currentZindex = Panel.GetZIndex(this.MeasureCanvasView);

                if (USViewer.IsLive)
                {
                    Panel.SetZIndex(this.MeasureCanvasView, -100);
                }
                else
                {
                    Panel.SetZIndex(this.MeasureCanvasView, 100);
                }
                nLinePos = OperateProbe.GetBDLinePos();
                nStartPoint = OperateProbe.GetBDStartPoint();
                nVolume = OperateProbe.GetBDVolume();
            }
        }
        /// <summary>
        /// Probe line position captured at the press; drag offsets in whole lines are added to it.
        /// </summary>
        public int nLinePos
        {
            get => _nLinePos;
            set => _nLinePos = value;
        }

        private int _nLinePos;

        protected int nStartPoint;
        protected int nVolume;
        /// <summary>
        /// While the left button stays down after a press on CanvasImage, this turns cursor
        /// movement into a new gate position. It applies that position through OperateProbe and
        /// redraws the sampling line, brackets and angle marker from the values the probe returns.
        /// </summary>
        private void MovePoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (MovePointIsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point newPoint = e.GetPosition(CanvasImage);
                // Places the pressed element 15 px up and left of the cursor.
                Canvas.SetLeft((UIElement)(mouseCtrl), newPoint.X - 15);
                Canvas.SetTop((UIElement)(mouseCtrl), newPoint.Y - 15);

                USDSCor dsc = PWDsc;
                USPoint dscPoint = new USPoint(newPoint.X, newPoint.Y);
                USPoint beforePoint = dsc.ReDSCMap(dscPoint);

                // Rounds the line coordinate by adding 0.5 and truncating, then clamps both axes.
                // For example, -3.2 becomes (int)(-2.7) = -2 and then 0, while depths of 3 and 600
                // become 10 and 502 with sampleCount 512.
                beforePoint.X = (int)(beforePoint.X + 0.5);
                if (beforePoint.X < 0)
                {
                    beforePoint.X = 0;
                }
                else if (beforePoint.X > lineCount - 1)
                {
                    beforePoint.X = lineCount - 1;
                }
                if (beforePoint.Y < 10)
                {
                    beforePoint.Y = 10;
                }
                else if (beforePoint.Y > sampleCount - 10)
                {
                    beforePoint.Y = sampleCount - 10;
                }
                // SelectedLine keeps the clamped line under the cursor.
                int line = (int)(beforePoint.X);
                double depth = (int)(beforePoint.Y);
                SelectedLine = line;

                USPoint firstPoint = new USPoint(line, 0);
                USPoint lastPoint = new USPoint(line, sampleCount);
                USPoint relativePoint = new USPoint(line, depth);
                USPoint point1 = new USPoint(line - 5, sampleCount / 2);
                USPoint point2 = new USPoint(line + 5, sampleCount / 2);

                USPoint middlePoint = new USPoint(line, sampleCount / 2);
                USPoint point11 = new USPoint(line - 5, sampleCount / 2 + 10);
                USPoint point22 = new USPoint(line + 5, sampleCount / 2 + 10);

                USPoint middlePoint2 = new USPoint(line, sampleCount / 2 + 10);

                firstPoint = dsc.DscMap(firstPoint);
                lastPoint = dsc.DscMap(lastPoint);
                relativePoint = dsc.DscMap(relativePoint);
                point1 = dsc.DscMap(point1);
                point2 = dsc.DscMap(point2);

                middlePoint = dsc.DscMap(middlePoint);
                point11 = dsc.DscMap(point11);
                point22 = dsc.DscMap(point22);

                middlePoint2 = dsc.DscMap(middlePoint2);

                // 转换取样点

                USPoint BdpointDown = new USPoint(MovePointMouseStartPoint.X, MovePointMouseStartPoint.Y);
                USPoint BDPointDown1 = dsc.SteerReDSCMap(BdpointDown, nSteer);

                USPoint Bdpoint = new USPoint(newPoint.X, newPoint.Y);
                USPoint BDPoint = dsc.SteerReDSCMap(Bdpoint, nSteer);
                int offsetOffX = (int)(BDPoint.X - BDPointDown1.X);
                int offsetOffY = (int)(BDPoint.Y - BDPointDown1.Y);



                // The overlay is drawn from what these setters return (a line position, and a
                // start/end pair for the gate), not from the values requested.
                int updateBDLinePos = OperateProbe.SetBDLinePos(nLinePos + offsetOffX);
                var updateBDStartPoint = OperateProbe.SetBDStartPoint(nStartPoint + offsetOffY);

                int UpdateBDLinePos = updateBDLinePos;
                int UpdateStartPoint = updateBDStartPoint.Item1;
                int UpdateEndPoint = updateBDStartPoint.Item2;


                USPoint FirstPoint = new USPoint(UpdateBDLinePos, 0);
                USPoint LastPoint = new USPoint(UpdateBDLinePos, sampleCount);
                USPoint StartPoint = new USPoint(UpdateBDLinePos, UpdateStartPoint);
                USPoint EndPoint = new USPoint(UpdateBDLinePos, UpdateEndPoint);
                USPoint FirstPointLast = dsc.SteerDscMap(FirstPoint, steer);
                USPoint LastPointLast = dsc.SteerDscMap(LastPoint, steer);
                USPoint StartPointLast = dsc.SteerDscMap(StartPoint, steer);
                USPoint EndPointLast = dsc.SteerDscMap(EndPoint, steer);

                // Same two-piece line as DrawContainerLine: from sample 0 to the gate start, then
                // from the gate end to the last sample.
                MoveLineUp.X1 = FirstPointLast.X;
                MoveLineUp.Y1 = FirstPointLast.Y;
                MoveLineUp.X2 = StartPointLast.X;
                MoveLineUp.Y2 = StartPointLast.Y;
                MoveLineDown.X1 = EndPointLast.X;
                MoveLineDown.Y1 = EndPointLast.Y;
                MoveLineDown.X2 = LastPointLast.X;
                MoveLineDown.Y2 = LastPointLast.Y;

                // Brackets sit four lines either side of the new position. They are mapped with no
                // steer and then turned by steer about the top of the line, as in
                // DrawContainerLine.
                USPoint SignStartPointL = new USPoint(UpdateBDLinePos - 4, UpdateStartPoint);
                USPoint SignStartPointR = new USPoint(UpdateBDLinePos + 4, UpdateStartPoint);
                USPoint SignEndPointL = new USPoint(UpdateBDLinePos - 4, UpdateEndPoint);
                USPoint SignEndPointR = new USPoint(UpdateBDLinePos + 4, UpdateEndPoint);
                USPoint PtSignOriginUpL = dsc.SteerDscMap(SignStartPointL, 0);
                USPoint PtSignOriginUpR = dsc.SteerDscMap(SignStartPointR, 0);
                USPoint PtSignOriginDownL = dsc.SteerDscMap(SignEndPointL, 0);
                USPoint PtSignOriginDownR = dsc.SteerDscMap(SignEndPointR, 0);
                PtSignOriginUpL = rotatePoint(PtSignOriginUpL, steer, FirstPointLast);
                PtSignOriginUpR = rotatePoint(PtSignOriginUpR, steer, FirstPointLast);
                PtSignOriginDownL = rotatePoint(PtSignOriginDownL, steer, FirstPointLast);
                PtSignOriginDownR = rotatePoint(PtSignOriginDownR, steer, FirstPointLast);

                containerLineUp.X1 = PtSignOriginUpL.X;
                containerLineUp.Y1 = PtSignOriginUpL.Y;
                containerLineUp.X2 = PtSignOriginUpR.X;
                containerLineUp.Y2 = PtSignOriginUpR.Y;
                containerLineDown.X1 = PtSignOriginDownL.X;
                containerLineDown.Y1 = PtSignOriginDownL.Y;
                containerLineDown.X2 = PtSignOriginDownR.X;
                containerLineDown.Y2 = PtSignOriginDownR.Y;

                // This reads the angle field, while DrawContainerLine reads rawPW.angle; a zero
                // value collapses the marker to (0,0).
                if (angle != 0)
                {
                    USPoint AngleStartPoint = new USPoint(UpdateBDLinePos, (UpdateStartPoint + UpdateEndPoint) / 2f);
                    USPoint AngleStartPointUp = new USPoint(AngleStartPoint.X, AngleStartPoint.Y - 32);
                    USPoint AngleEndPointDown = new USPoint(AngleStartPoint.X, AngleStartPoint.Y + 32);
                    USPoint PtAngleOriginCenter = dsc.SteerDscMap(AngleStartPoint, steer);
                    USPoint PtAngleOriginUp = dsc.SteerDscMap(AngleStartPointUp, steer);
                    USPoint PtAngleOriginDown = dsc.SteerDscMap(AngleEndPointDown, steer);
                    PtAngleOriginUp = rotatePoint(PtAngleOriginUp, angle, PtAngleOriginCenter);
                    PtAngleOriginDown = rotatePoint(PtAngleOriginDown, angle, PtAngleOriginCenter);
                    angleLine.X1 = PtAngleOriginUp.X;
                    angleLine.Y1 = PtAngleOriginUp.Y;
                    angleLine.X2 = PtAngleOriginDown.X;
                    angleLine.Y2 = PtAngleOriginDown.Y;
                }
                else
                {
                    angleLine.X1 = 0;
                    angleLine.Y1 = 0;
                    angleLine.X2 = 0;
                    angleLine.Y2 = 0;
                }

                if (OnPWExLineMovedEventHandler != null)
                {
                    OnPWExLineMovedEventHandler();
                }
            }
        }
        /// <summary>
        /// Ends the gate drag. The probe already holds the last position sent during the move, so
        /// nothing is committed here.
        /// </summary>
        private void MovePoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MovePointIsMouseDown)
            {
                MovePointIsMouseDown = false;
            }
        }
        #endregion -- 移动取样线 --



        /// <summary>
        /// Runs once the layout has real sizes. It fits zoomGrid below the patient panel, places
        /// the result box and the move pad, and draws the depth ruler. A raw image that arrived
        /// before loading (NeedReloadImage) is applied now. The flag is cleared first, so a
        /// SetRawImage that throws, whose exception is swallowed, is not retried on a later load.
        /// </summary>
        private void USViewer_Loaded(object sender, RoutedEventArgs e)
        {
            double infoZoomHeight = CanvasImage.ActualHeight - PatientStackpanel.ActualHeight;
            zoomGrid.Height = infoZoomHeight;

            // The result box sits 200 px in from the right edge and a sixteenth of the height
            // down, and measures 100 × 73 px.
            USMeasureGroup.SetTopResultRect(new USRect(MeasureCanvasView.ActualWidth - 200, MeasureCanvasView.ActualHeight / 16, 100, 73));
            // The move pad sits in from the right and bottom edges by the info-area width plus 1.3
            // times its own size; USViewer_SizeChanged repeats this placement.
            Canvas.SetLeft(gridMoves, this.ActualWidth - USTools.ResourceGetter.Get_InfoAreaWidth() - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight - USTools.ResourceGetter.Get_InfoAreaWidth() - 1.3 * gridMoves.Height);
            USScaleView.DrawScaleFocus(CanvasRuler, new double[] { 1000 }, PWDsc.M_dbScalePixel, Brushes.White);

            if (NeedReloadImage)
            {
                NeedReloadImage = false;
                if ((generalImage != null))
                {
                    try
                    {
                        this.SetRawImage(generalImage);
                    }
                    catch (Exception e1)
                    {
                    }
                }
            }

            (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
        }

        /// <summary>
        /// Rebuilds WaveCanvas's scales: a baseline with the cm/s unit, velocity ticks above and
        /// below it, and time ticks along the bottom. It returns without touching the canvas when
        /// there is no wave data. It also returns when baseline, PRF, f0, angle and pixel scale all
        /// match the last draw, so calling it every frame costs little.
        /// </summary>
        private void DrawWaveTick(Canvas canvas, SUSPWExImage pwImage, double M_dbScalePixel) // 绘制血流速度标尺
        {
            if ((pwImage == null) || (canvas == null) || (pwImage.rawPW == null) || (pwImage.rawPW.pwWaveData == null) || (pwImage.rawPW.pwWaveData.Length == 0))
            {
                return;
            }

            if ((pwImage.rawPW == null) || (pwImage.rawPW.pwWaveData == null) || (pwImage.rawPW.pwWaveData.Length == 0))
            {
                return;
            }

            if (old_BaseLineIndex != pwImage.BaseLineIndex
                || old_rawPW_PRF != pwImage.rawPW.PRF
                || old_rawPW_f0 != pwImage.rawPW.f0
                || old_rawPW_angle != pwImage.rawPW.angle
                || old_M_dbScalePixel != M_dbScalePixel)
            {
                old_BaseLineIndex = pwImage.BaseLineIndex;
                old_rawPW_PRF = pwImage.rawPW.PRF;
                old_rawPW_f0 = pwImage.rawPW.f0;
                old_rawPW_angle = pwImage.rawPW.angle;
                old_M_dbScalePixel = M_dbScalePixel;
            }
            else
            {
                return;
            }

            canvas.Children.Clear();
            // This is the velocity that maps to half the canvas height, from the Doppler relation
            // c·PRF/(4·f0·cos θ), with f0 multiplied by 1,000,000. For PRF 4000, f0 5 and angle 0,
            // the result is 154000 × 4000 / (4 × 5,000,000 × 1) = 30.8.
            double prf = pwImage.rawPW.PRF;
            double f0 = pwImage.rawPW.f0 * 1000000;
            double c = 154000;
            double angle = Math.Cos(pwImage.rawPW.angle / 180.0 * Math.PI);
            double ruler = c * prf / (4 * f0 * angle);
            // Time ticks are spaced against the pixel width of the wave bitmap for the current
            // baseline, not the canvas width.
            int wavewidth = pwImage.rawPW.GetWaveBitmap(pwImage.BaseLineIndex).PixelWidth;

            int width = (int)(canvas.ActualWidth) - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            int height = (int)(canvas.ActualHeight);
            double halfheight = (double)height * (double)pwImage.BaseLineIndex / 4.0;

            Line lineX = new Line();
            lineX.X1 = 0;
            lineX.X2 = width + 40;
            // The baseline sits BaseLineIndex quarters down the canvas. Index 2 on a 300 px canvas
            // puts it at 150 px, and index 0 puts it at the top.
            lineX.Y1 = height * pwImage.BaseLineIndex / 4f;
            lineX.Y2 = height * pwImage.BaseLineIndex / 4f;
            lineX.Stroke = Brushes.White;
            lineX.StrokeThickness = 2;
            canvas.Children.Add(lineX);
            Label label = new Label();
            label.FontWeight = FontWeights.Light;
            label.FontSize = 14;
            label.Content = @"cm/s";
            label.Foreground = Brushes.White;
            Canvas.SetTop(label, height * pwImage.BaseLineIndex / 4f - 24f);
            Canvas.SetLeft(label, width + 40);
            canvas.Children.Add(label);

            // disRuler is pixels per cm/s; in the example, 150 px / 30.8 ≈ 4.87.
            double halfHeight = height / 2.0;
            double rValue = ruler;
            double disRuler = halfHeight / rValue;
            double labelValue = 10;
            double whiteValue = 5;
            // Picks the first label step that leaves at most three labelled steps within rValue,
            // along with its paired minor step. For 30.8, step 5 gives 6.16 and step 10 gives
            // 3.08, both over 3, so 20 is chosen with minor step 10. No entry fits only when
            // rValue exceeds 600, and the next block handles that case.
            double[] trueLabelValue = { 5, 10, 20, 50, 100, 200 };
            double[] trueWhiteValue = { 2.5, 5, 10, 10, 20, 50 };
            for (int i = 0; i < trueLabelValue.Length; i++)
            {
                labelValue = trueLabelValue[i];
                if (rValue / labelValue <= 3.0)    // yMax除以横线间隔(cm/s)为纵向主坐标个数; Y方向不均分为3个间隔
                {
                    whiteValue = trueWhiteValue[i];
                    break;
                }
            }
            // Above 600 cm/s, the label step becomes rValue rounded down to hundreds and the minor
            // step becomes a quarter of it. For example, 750 gives labels every 700 and minor
            // ticks every 175.
            if (rValue > 600)
            {
                whiteValue = labelValue = (((int)rValue) / 100) * 100;
                whiteValue = whiteValue / 4;
            }
            int valueCopy = 1;
            double hlineX = width + 30;
            double hlineY = (double)height * (double)pwImage.BaseLineIndex / 4.0;
            // The full span of 2·rValue is split by the baseline position. Index 2 with 30.8 gives
            // 30.8 each way; index 1 gives 15.4 above and 46.2 below.
            double rowUpCount = rValue * (pwImage.BaseLineIndex / 4.0) * 2;
            double rowBottomCount = rValue * (1 - pwImage.BaseLineIndex / 4.0) * 2;
            // hlineStep is the number of minor steps in one label step (20 / 10 = 2). Minor ticks
            // that would land on a label are skipped through i % hlineStep.
            int hlineStep = (int)(labelValue / whiteValue);
            //纵坐标是速度

            for (int i = 1; i <= (int)(rowUpCount / whiteValue); i++)
            {
                if (i % hlineStep == 0)
                    continue;
                // Minor tick i sits i·whiteValue·disRuler px from the baseline, and this loop
                // draws it both above and below. In the example, ticks 1 and 3 land about 48.7 and
                // 146 px away.
                double temp = i * whiteValue * disRuler;
                Line hline1 = new Line();
                hline1.X1 = hlineX - 5;
                hline1.X2 = hlineX + 5;
                hline1.Y1 = hline1.Y2 = hlineY - temp;
                hline1.Stroke = Brushes.White;
                hline1.StrokeThickness = 1;
                canvas.Children.Add(hline1);

                Line hline2 = new Line();
                hline2.X1 = hlineX - 5;
                hline2.X2 = hlineX + 5;
                hline2.Y1 = hline2.Y2 = hlineY + temp;
                hline2.Stroke = Brushes.White;
                hline2.StrokeThickness = 1;
                canvas.Children.Add(hline2);
            }
            for (int i = 1; i <= (int)(rowBottomCount / whiteValue); i++)
            {
                if (i % hlineStep == 0)
                    continue;
                double temp = i * whiteValue * disRuler;
                Line hline1 = new Line();
                hline1.X1 = hlineX - 5;
                hline1.X2 = hlineX + 5;
                hline1.Y1 = hline1.Y2 = hlineY + temp;
                hline1.Stroke = Brushes.White;
                hline1.StrokeThickness = 1;
                canvas.Children.Add(hline1);
            }

            // Labelled ticks fall every labelValue, with integer text that is positive above the
            // baseline and negative below. The example gets one pair, 20 and -20, about 97 px from
            // the baseline.
            for (int i = 1; i <= (int)(rowUpCount / labelValue); i++)
            {
                double temp = i * labelValue * disRuler;
                Line line1 = new Line();
                line1.X1 = hlineX - 10;
                line1.X2 = hlineX + 10;
                line1.Y1 = line1.Y2 = hlineY - temp;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;
                canvas.Children.Add(line1);

                Label label1 = new Label();
                label1.FontWeight = FontWeights.Light;
                label1.FontSize = 14;
                label1.Content = ((int)(i * labelValue)).ToString();
                label1.Foreground = Brushes.White;
                Canvas.SetLeft(label1, hlineX + 20);
                Canvas.SetTop(label1, hlineY - temp - 14);
                canvas.Children.Add(label1);
            }
            for (int i = 1; i <= (int)(rowBottomCount / labelValue); i++)
            {
                double temp = i * labelValue * disRuler;
                Line line1 = new Line();
                line1.X1 = hlineX - 10;
                line1.X2 = hlineX + 10;
                line1.Y1 = line1.Y2 = hlineY + temp;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;
                canvas.Children.Add(line1);

                Label label1 = new Label();
                label1.FontWeight = FontWeights.Light;
                label1.FontSize = 14;
                label1.Content = ((int)(-i * labelValue)).ToString();
                label1.Foreground = Brushes.White;
                Canvas.SetLeft(label1, hlineX + 20);
                Canvas.SetTop(label1, hlineY + temp - 14);
                canvas.Children.Add(label1);
            }



            //竖坐标是频率
            double vRuler = width;
            // timePixel is wave columns per tick (wavePRF / 5) and disVRuler is canvas pixels per
            // column; ticks run leftward from the right edge. With wavePRF 100, a 500-column
            // bitmap and width 1000, there is a tick every 20 columns, 40 px apart, 25 in all,
            // with every fifth 20 px tall instead of 10.
            double vCount = wavewidth;
            double disVRuler = vRuler / vCount;
            double timeUnit = 5; // 标值单位0.5ms	
            double timePixel = 1.0 / timeUnit * pwImage.rawPW.wavePRF;
            double countLabel = wavewidth / timePixel;

            Line vline = new Line();
            vline.X1 = 0;
            vline.X2 = (int)(width);
            vline.Y1 = vline.Y2 = (int)(height);
            vline.Stroke = Brushes.White;
            vline.StrokeThickness = 1;
            canvas.Children.Add(vline);

            for (int i = 0; i < countLabel; i++)
            {
                double vx = width - i * timePixel * disVRuler;
                double vy = (int)(height);
                double vx2 = vx;
                double vy2 = (int)(vy - 10);
                if (i % 5 == 0)
                    vy2 = (int)(vy - 20);
                Line vline3 = new Line();
                vline3.X1 = vx;
                vline3.X2 = vx2;
                vline3.Y1 = vy;
                vline3.Y2 = vy2;
                vline3.Stroke = Brushes.White;
                vline3.StrokeThickness = 1.4;
                canvas.Children.Add(vline3);
            }
        }

        /// <summary>
        /// Handles a left press on the measure canvas and acts only in frozen states. It resets the
        /// trace point list, records the press for tracing and swiping, and deselects. The press
        /// then goes to exactly one of three things: the measure being created, the annotation
        /// being created, or hit-testing of existing marks.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(MeasureCanvasView);
                mousePointColor = e.GetPosition(MeasureCanvasView);

                mouseCtrl = sender;

                if (!USViewer.IsLive)
                {
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new System.Windows.Point(mousePoint.X, mousePoint.Y);

                    MarkView.Deselect();

                    // A measure still being created takes the press as its next anchor.
                    // USMeasureTrace is excluded because its points come from path_MouseMove.
                    // Trace-type measures (IsTrace) only collect the point. Other measures check
                    // for completion; once complete, the move pad is hidden and CreatingMeasure is
                    // cleared, so the next press hit-tests normally.
                    if ((MarkView.CreatingMeasure != null) && !(MarkView.CreatingMeasure?.IsCreateYet() ?? false) && !(MarkView.CreatingMeasure is USMeasureTrace))
                    {
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            MarkView.CreatingMeasure?.AddAnchor(mousePoint, "0");
                            return;
                        }
                        else
                        {
                            MarkView.CreatingMeasure?.AddAnchor(mousePoint, "0");

                            if (MarkView.CreatingMeasure?.IsCreateYet() ?? false)
                            {
                                this.HideMoveMeasureControls();
                                MarkView.CreatingMeasure = null;
                            }
                        }
                        (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
                        return;
                    }
                    else if ((MarkView.CreatingAnnotate != null) && !(MarkView.CreatingAnnotate?.IsCreateYet() ?? false))
                    {
                        MarkView.HitTest(mousePoint);

                        double x = mousePoint.X;
                        double y = mousePoint.Y;

                        USRect rect = new USRect(x, y, 100, 50);
                        MarkView.CreatingAnnotate?.AddAnchor(mousePoint, "0");
                        if (MarkView.CreatingAnnotate?.IsCreateYet() ?? false)
                        {
                            MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }
                        (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
                        return;
                    }
                    // With no creation in progress, a press that hits no mark starts a swipe,
                    // which path_MouseUp judges by horizontal distance. A hit on a measure shows
                    // the move pad, and a miss hides it.
                    USMark mark = MarkView.HitTest(mousePoint);

                    if (USViewer.IsLive == false)
                    {
                        (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
                        if (MarkView.HitTest(mousePoint) == null)
                        {
                            slidestartPoint.X = mousePoint.X;
                            slidestartPoint.Y = mousePoint.Y;
                            isSliding = true;
                        }
                        mouseCtrl = sender;
                    }
                    if (mark != null)
                    {
                        ChangeAnchorStateWhenPress();
                        mark.Draw(this.MeasureCanvas);
                        if (mark is USMeasure)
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
        }

        /// <summary>
        /// Does two jobs on each move. While pressed in a frozen state, it drags the pressed
        /// element, clamps the cursor to the drawing area and records the freehand path of a
        /// USMeasureTrace being created. Separately, a selected anchor of a completed measure
        /// follows the cursor: on hover when PressToMoveAnchor is false, or only while the button
        /// is held when it is true.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            Point curMousePoint = e.GetPosition(MeasureCanvasView);

            if (this.IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                // Moves the element by the step since the last event: Left 50, last point 100 and
                // cursor 110 give Left 60. mousePoint is advanced at the end of this block.
                Canvas.SetLeft((UIElement)(mouseCtrl), curMousePoint.X - (mousePoint.X - Canvas.GetLeft((UIElement)(mouseCtrl))));
                Canvas.SetTop((UIElement)(mouseCtrl), curMousePoint.Y - (mousePoint.Y - Canvas.GetTop((UIElement)(mouseCtrl))));

                if (USViewer.IsLive == false)
                {
                    if (curMousePoint.X <= 0)
                    {
                        curMousePoint.X = 0;
                    }
                    // Spectrum measures are clamped to the wave image width rather than the whole
                    // canvas. Y is clamped only at the bottom here.
                    if (MarkView.SelectedMeasure is USMeasureTAMAX
                        || MarkView.SelectedMeasure is USMeasurePWSD
                        || MarkView.SelectedMeasure is USMeasurePWHeartRate
                        || MarkView.SelectedMeasure is USMeasurePWSpeed)
                    {
                        if (curMousePoint.X > WaveImage.ActualWidth)
                        {
                            curMousePoint.X = WaveImage.ActualWidth;
                        }
                    }
                    else if (curMousePoint.X > this.MeasureCanvasView.ActualWidth)
                    {
                        curMousePoint.X = this.MeasureCanvasView.ActualWidth;
                    }
                    if (curMousePoint.Y > this.MeasureCanvasView.ActualHeight)
                    {
                        curMousePoint.Y = this.MeasureCanvasView.ActualHeight;
                    }

                    try
                    {
                        if ((MarkView.CreatingMeasure != null)
                    && (false == MarkView.CreatingMeasure.IsCreateYet())
                    && (MarkView.CreatingMeasure is USMeasureTrace))
                        {
                            // Repeated events at the same point add nothing. The first recorded
                            // point is the press point from path_MouseDown; later ones are cursor
                            // positions.
                            if (lastPosition.Equals(curMousePoint))
                            {
                                return;
                            }
                            lastPosition.X = curMousePoint.X;
                            lastPosition.Y = curMousePoint.Y;
                            if (pointList.Count == 0)
                            {
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            }
                            else
                            {
                                pointList.Add(curMousePoint);
                            }
                            // A red segment named TraceLine joins the second-to-last distinct
                            // point to the cursor as drawing feedback; path_MouseUp removes every
                            // segment with that name once the trace closes. With fewer than two
                            // distinct points, nothing is drawn and no anchor is added.
                            List<Point> result = pointList.Distinct().ToList();
                            int number = result.Distinct().Count();
                            if (!curMousePoint.Equals(startPoint))
                            {
                                Point endPoint = startPoint;
                                Line line = new Line();
                                line.Stroke = System.Windows.Media.Brushes.Red;
                                line.StrokeThickness = 1;
                                if (number < 2)
                                {
                                    return;
                                }
                                line.X1 = result[number - 2].X;
                                line.Y1 = result[number - 2].Y;
                                line.X2 = curMousePoint.X;
                                line.Y2 = curMousePoint.Y;
                                line.Name = "TraceLine";
                                this.MeasureCanvasView.Children.Add(line);
                            }
                            // The measure receives this anchor in line/sample space through
                            // ReDSCMap, unlike the canvas-space anchors from a press. The return
                            // skips the mousePoint update below.
                            USPoint BeforePoint = PWDsc.ReDSCMap(curMousePoint.X, curMousePoint.Y);
                            MarkView.CreatingMeasure?.AddAnchor(new Point(BeforePoint.X, BeforePoint.Y), "0");
                            return;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                mousePoint = curMousePoint;
            }

            // Anchor moving applies only to completed measures. The point is clamped to the
            // measure canvas on all four sides before SetPosition.
            var selectedAncher = MarkView.SelectedAnchor;
            if ((null != selectedAncher)
                && (MarkView.SelectedMeasure?.IsCreateYet() ?? false))
            {
                if ((false == PressToMoveAnchor)
                    || (e.LeftButton == MouseButtonState.Pressed))
                {
                    if (curMousePoint.X <= 0)
                    {
                        curMousePoint.X = 0;
                    }

                    if (curMousePoint.X > this.MeasureCanvasView.ActualWidth)
                    {
                        curMousePoint.X = this.MeasureCanvasView.ActualWidth;
                    }

                    if (curMousePoint.Y < 0)
                    {
                        curMousePoint.Y = 0;
                    }

                    if (curMousePoint.Y > this.MeasureCanvasView.ActualHeight)
                    {
                        curMousePoint.Y = this.MeasureCanvasView.ActualHeight;
                    }
                    MarkView.SelectedMeasure?.SetPosition(curMousePoint.X, curMousePoint.Y);
                    MarkView.SelectedMeasure?.Draw(this.MeasureCanvasView);
                }
            }
        }

        /// <summary>
        /// Finishes a measure-canvas press in frozen states. It closes a trace being drawn and
        /// removes its temporary segments, or turns a long enough horizontal release into a swipe
        /// to the next or previous image.
        /// </summary>
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseDown)
            {
                if (USViewer.IsLive == false)
                {
                    this.IsMouseDown = false;
                    Point endPoint = e.GetPosition(MeasureCanvasView);

                    if (MarkView.SelectedAnnotate == null
                        && MarkView.SelectedMeasure == null
                        && MarkView.CreatingAnnotate == null
                        && MarkView.CreatingMeasure == null
                        && StateLabel.Content.ToString() == Properties.Resources.StateLive)
                    {
                        double middle = e.GetPosition(MeasureCanvasView).Y;
                        double upsideline = mousePoint.Y - 30;
                        double downsideline = mousePoint.Y + 30;
                    }
                    // Closing the trace clears CreatingMeasure and redraws the measure from its
                    // anchors before the red TraceLine segments are removed.
                    if (MarkView.CreatingMeasure != null
                        && (false == MarkView.CreatingMeasure.IsCreateYet())
                        && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)MarkView.CreatingMeasure).ClosePath();
                        MarkView.CreatingMeasure = null;
                        (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
                        // Removes one TraceLine per pass, then breaks out of the scan because the
                        // children collection has changed and rescans from the start. When a scan
                        // meets a child that is not a TraceLine and a full search finds none left,
                        // the handler returns, which also skips the swipe check below.
                        while (true)
                        {
                            int count = this.MeasureCanvasView.Children.Count;
                            int i = 0;
                            for (i = 0; i < count; i++)
                            {
                                Line line = new Line();
                                if (this.MeasureCanvasView.Children[i] is Line)
                                {
                                    line = (Line)this.MeasureCanvasView.Children[i];
                                }
                                if ((this.MeasureCanvasView.Children[i] is Line) && line.Name.ToString().Equals("TraceLine"))
                                {
                                    this.MeasureCanvasView.Children.Remove(this.MeasureCanvasView.Children[i]);
                                    break;
                                }
                                else
                                {
                                    bool tag = true;
                                    foreach (var ele in this.MeasureCanvasView.Children)
                                    {
                                        Line lineID = new Line();
                                        if (ele is Line && ((Line)ele).Name.ToString().Equals("TraceLine"))
                                        {
                                            tag = false;
                                            break;
                                        }
                                        else
                                        {
                                            tag = true;
                                        }
                                    }
                                    if (tag)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    // A swipe needs more than 120 px of horizontal travel from the press. Pressing
                    // at 300 and releasing at 450 (+150) calls SlideRight, and releasing at 150
                    // (-150) calls SlideLeft.
                    if (isSliding == true)
                    {
                        if (endPoint.X - slidestartPoint.X > 120)
                        {
                            this.SlideRight();
                        }
                        if (endPoint.X - slidestartPoint.X < -120)
                        {
                            this.SlideLeft();
                        }
                        isSliding = false;
                    }
                }
                this.IsMouseDown = false;
                mousePointColor = e.GetPosition(MeasureCanvasView);
            }
        }

        // 控制测量组平滑移动的控件
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on a move-pad arrow moves the selected measure one MeasureMoveTick at once
            // and then starts auto-repeat. The arrow is identified by the Image's Name, and canvas
            // Y grows downward, so btnUp subtracts. With no selected anchor, the press is ignored.
            USMeasures.Anchor selectAnchor = MarkView.SelectedAnchor;
            if (selectAnchor == null)
            {
                return;
            }

            string str = ((Image)sender).Name.ToString();

            double xNew = selectAnchor.positionX;
            double yNew = selectAnchor.positionY;

            if (str == "btnUp")
            {
                yNew = yNew - MeasureMoveTick;
            }
            if (str == "btnDown")
            {
                yNew = yNew + MeasureMoveTick;
            }
            if (str == "btnLeft")
            {
                xNew = xNew - MeasureMoveTick;
            }
            if (str == "btnRight")
            {
                xNew = xNew + MeasureMoveTick;
            }
            MarkView.SelectedMeasure.SetPosition(xNew, yNew);

            double X = selectAnchor.positionX;
            double measureRightEdge = MeasureCanvasView.ActualWidth;

            (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);

            // Press-and-hold repeat: a new DispatcherTimer first fires after 200 ms, and
            // MoveMeasure then drops its interval to 1 ms. A short click therefore moves one step,
            // while a held button keeps moving. The three release handlers below stop the timer,
            // and marking the event handled keeps the press from other handlers.
            timerMoveMeasure = new DispatcherTimer();
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(200);
            timerMoveMeasure.Tag = str;
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();
            e.Handled = true;
        }
        DispatcherTimer timerMoveMeasure = new DispatcherTimer();
        /// <summary>
        /// On each tick, reads the selected anchor's current position so steps accumulate, then
        /// moves one MeasureMoveTick in the direction stored in the timer's Tag.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            USMeasures.Anchor selectAnchor = MarkView.SelectedAnchor;
            double xNew = selectAnchor.positionX;
            double yNew = selectAnchor.positionY;
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);

            if (timerMoveMeasure.Tag.ToString() == "btnUp")
            {
                yNew = yNew - MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown")
            {
                yNew = yNew + MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
            {
                xNew = xNew - MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight")
            {
                xNew = xNew + MeasureMoveTick;
            }
            MarkView.SelectedMeasure.SetPosition(xNew, yNew);
            double X = selectAnchor.positionX;
            double measureRightEdge = MeasureCanvasView.ActualWidth;

            (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
        }

        /// <summary>
        /// Button up, the mouse leaving the arrow and touch up each stop the repeat timer; any one
        /// of them is enough.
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
        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
            {
                timerMoveMeasure.Stop();
            }
        }
        //隐藏测量面板的控件
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            // Hides the move pad and both biopsy button sets held on the Biopsy singleton.
            HideMoveMeasureControls();
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }

        /// <summary>
        /// 创建标记（测量、视图拖动等）
        /// </summary>
        /// <param name="mark">标记</param>
        /// <returns></returns>
        public override async Task CreatMark(USMark mark)
        {
            // Registers a new mark as the one being created, and only one creation runs at a time.
            // The method returns without adding the mark when a measure or annotation is still
            // unfinished, when a fifth measure is requested (after a message) and when a second
            // trace is added to the group.
            if (USViewer.IsLive)
            {
                Panel.SetZIndex(this.MeasureCanvasView, -100);
            }
            else
            {
                Panel.SetZIndex(this.MeasureCanvasView, 100);
            }
            this.MarkView.SelectedAnnotate = null;
            if (MarkView.CreatingAnnotate != null)
            {
                return;
            }
            if (MarkView.CreatingMeasure != null)
            {
                return;
            }

            // The limit counts MARK_MEASURE marks already in the group, so with four present the
            // next measure is refused.
            if (mark is USMeasure
                && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
            {
                System.Windows.MessageBox.Show(Properties.Resources.MaxMeasureCount);
                return;
            }

            // A group holds one trace at most.
            if (MarkView.TheMarkGroup.IsHaveTrace && mark is USMeasureTrace)
            {
                MarkView.CreatingAnnotate = null;
                MarkView.CreatingMeasure = null;
                return;
            }
            MarkView.AddMark(mark);

            // A measure gets a remove handler on its info control and becomes CreatingMeasure on
            // MeasureCanvasView. The two vessel types also report wall angles to
            // UpdateCorrectingAngle.
            if (mark is USMeasure)
            {
                ((USMeasure)mark).measureInfo.Click += RemoveCurrentMeasure;
                MarkView.CreatingMeasure = (USMeasure)mark;
                this.MarkView.CurrentMeasureCanvas = this.MeasureCanvasView;
                if (mark is USMeasurePWVesselDia)
                {
                    ((USMeasurePWVesselDia)mark).UpdateAngleEventHandler += UpdateCorrectingAngle;
                }
                if (mark is USMeasurePWVessel)
                {
                    ((USMeasurePWVessel)mark).UpdateAngleEventHandler += UpdateCorrectingAngle;
                }

                MarkView.CreatingMeasure.SetAnchorBitmap();


                //纵坐标是速度
                double prf = PWImage.rawPW.PRF;
                double f0 = PWImage.rawPW.f0 * 1000000;
                double c = 154000;
                double angle = Math.Cos(PWImage.rawPW.angle / 180.0 * Math.PI);
                double ruler = c * prf / (4 * f0 * angle);

                // The measure's velocity scale is in cm/s per pixel: the same ruler as
                // DrawWaveTick divided by half the wave canvas height, the inverse of the ruler's
                // pixels per cm/s. A ruler of 30.8 on a 300 px canvas gives about 0.205.
                double halfheight = WaveCanvas.ActualHeight / 2;
                double rValue = ruler;
                double disRuler = rValue / halfheight;
                MarkView.CreatingMeasure.SetScale(disRuler);



                //横坐标是时间
                double vRuler = WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
                // Each wave column is 128 bytes, and integer division drops a trailing partial
                // column. disHRuler comes out as vRuler · wavePRF / vCount: 1000 px, 64,000 bytes
                // (500 columns) and wavePRF 100 give timePixel 5 and disHRuler 200.
                double vCount = PWImage.rawPW.pwWaveData.Length / 128;
                double disVRuler = vRuler / vCount;

                double timeUnit = PWImage.rawPW.wavePRF;

                double timePixel = vCount / timeUnit;

                double disHRuler = vRuler / timePixel;
                MarkView.CreatingMeasure.setTimeScale(disHRuler);
                MarkView.CreatingMeasure.setBaseLineIndex(PWImage.BaseLineIndex);
            }
            else if (mark is USAnnotate)
            {
                ((USAnnotate)mark).AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingAnnotate = (USAnnotate)mark;
            }
            // InitActiveArea runs for whichever creating slot is set, after the mark is in place.
            MarkView.CreatingAnnotate?.InitActiveArea(this.MeasureCanvasView);
            MarkView.CreatingMeasure?.InitActiveArea(this.MeasureCanvasView);
            // Measures drawn from the traced spectrum are finished automatically.
            await AutoFinishMeasure(MarkView.CreatingMeasure);
        }
        private async Task AutoFinishMeasure(USMeasure creatingMeasure)
        {
            // SDPI, TAMAX and the vessel measure are finished from the traced spectrum (TAMAX and
            // the vessel read that curve); other measures wait for user anchors.
            if (creatingMeasure is USMeasureTAMAX)
            {
                await GetPWCurveImage();
            }
            else if (creatingMeasure is USMeasurePWVessel)
            {
                await CreatePWexVesselAll();
            }
            else if (creatingMeasure is USMeasurePWSDPI measurePWSDPI)
            {
                // SDPI runs the curve tracer inline. pwWaveData is masked with 0xff into 0–255,
                // and each 128-byte column is reversed half by half, with bytes 0–63 and 64–127
                // each flipped in place. So rev[0] = data[63], rev[63] = data[0], rev[64] =
                // data[127] and rev[127] = data[64]. GetPWCurveImage and CreatePWexVesselAll build
                // the same buffer.
                int baseLine = 64;
                int[] data2 = new int[this.PWImage.rawPW.pwWaveData.Length];
                for (int i = 0; i < data2.Length; i++)
                {
                    data2[i] = this.PWImage.rawPW.pwWaveData[i] & 0xff;
                }
                byte[] rev = new byte[data2.Length];
                for (int ii = 0; ii < data2.Length / 128; ii++)
                {
                    for (int j = 0; j <= 63; j++)
                    {
                        rev[ii * 128 + j] = (byte)data2[ii * 128 + 63 - j];
                    }
                    for (int j = 64; j <= 127; j++)
                    {
                        rev[ii * 128 + j] = (byte)data2[ii * 128 + (127 - (j - 64))];
                    }
                }
                // With baseline 64, the tracer fills one curve value per column, three peak
                // indices and two SD indices. It runs on a pool thread under the static lock. ret
                // starts at 2, so a swallowed exception leaves it other than 1 and no anchors are
                // placed.
                int[] curveData = new int[rev.Length / 128];
                int[] peaks = new int[3];
                int[] sds = new int[2];
                int ret = 2;
                await Task.Run(() =>
                {
                    try
                    {
                        lock (GetCurveImage_Lock)
                        {
                            ret = USTools.VFCalcCore.GetCurveImage(rev, rev.Length, baseLine, curveData, peaks, peaks.Length, sds, sds.Length);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                });
                // widthScale is canvas pixels per column: 800 px over 400 columns gives 2, so
                // column 150 lands at x = 300.
                if (ret == 1)
                {
                    var wpixel = WaveImage.ActualWidth;
                    double wpoint = curveData.Length;
                    double widthScale = wpixel / wpoint;
                    AutoFinishSDPI(measurePWSDPI, MeasureCanvasView, WaveImage, PWImage.BaseLineIndex, widthScale, curveData, peaks, sds);
                }
            }
        }
        /// <summary>
        /// Places the four SDPI anchors from tracer output and closes the measure once complete.
        /// Two anchors sit on the curve at the SD indices, and two at the first and last peak
        /// index. Y positions combine sonogramheight (60% of the measure canvas height), the curve
        /// value as a fraction of 128 times the wave image height, and a baseline offset.
        /// </summary>
        private void AutoFinishSDPI(
            USMeasurePWSDPI measurePWSDPI,
            Canvas measureCanvas, Image WaveImage,
            int currentBaselineIndex, double widthScale,
            int[] curveData, Int32[] peaks, Int32[] sds)
        {
            // If the tracer marks any peak or SD as -1, all five values are replaced by spread
            // defaults of length/2, /3 and /4. For 400 columns, that gives peaks 200, 133 and 100
            // and SDs 200 and 133.
            if ((peaks[0] == -1) || (peaks[1] == -1) || (peaks[2] == -1) || (sds[0] == -1) || (sds[1] == -1))
            {
                for (int ii = 0; ii < peaks.Length; ii++)
                {
                    peaks[ii] = curveData.Length / (ii + 2);
                }
                for (int ii = 0; ii < sds.Length; ii++)
                {
                    sds[ii] = curveData.Length / (ii + 2);
                }
            }
            //第一步　计算频谱空间

            var sonogramheight = measureCanvas.ActualHeight * 0.6;      //  sonogram波形显示高度
            var canvasMiddleNumber = (int)(-WaveImage.ActualHeight / 2 + (int)(WaveImage.ActualHeight * currentBaselineIndex / 4));       //    canvas中线往上走半个波形高度
            // canvasMiddleNumber becomes the baseline's Y in the wave image, BaseLineIndex
            // quarters down. Index 4 is treated like 0, and any index outside 0–4 like 2.
            switch (currentBaselineIndex)       //    baseLine是换算成的相对于波形中线的值
            {
                case 0:
                    canvasMiddleNumber = (int)(WaveImage.ActualHeight * 0 / 4);
                    break;
                case 1:
                    canvasMiddleNumber = (int)(WaveImage.ActualHeight * 1 / 4);
                    break;
                case 2:
                    canvasMiddleNumber = (int)(WaveImage.ActualHeight * 2 / 4);
                    break;
                case 3:
                    canvasMiddleNumber = (int)(WaveImage.ActualHeight * 3 / 4);
                    break;
                case 4:         //    baseLine是0，直线是底线，波形程序化了
                    canvasMiddleNumber = (int)(WaveImage.ActualHeight * 0 / 4);
                    break;
                default:
                    canvasMiddleNumber = (int)(WaveImage.ActualHeight * 2 / 4);
                    break;
            }
            // baseItemLine is the baseline's offset from the image's middle; a 200 px image with
            // index 1 gives 50 - 100 = -50.
            var baseItemLine = canvasMiddleNumber - WaveImage.ActualHeight / 2;     // 按照实际基线距离波形中线的距离
            // With the baseline at the top (index 0 or 4), a first curve point that would land
            // above sonogramheight moves the baseline to the bottom instead. canvasMiddleNumber
            // becomes the full height and the offset becomes +H/2, so for H = 200 the offset
            // changes from -100 to +100.
            if (currentBaselineIndex == 0 || currentBaselineIndex == 4)
            {
                if ((null != curveData) && (0 != curveData.Length) && (curveData[0] / 128.0 * WaveImage.ActualHeight + sonogramheight + baseItemLine) < sonogramheight)    //  第一个数小于平均值，并且baseline在上方。那么此时底线应该是波形的最底线
                {
                    if (currentBaselineIndex == 0 || currentBaselineIndex == 4)
                    {
                        canvasMiddleNumber = (int)(WaveImage.ActualHeight * 4 / 4);
                        baseItemLine = canvasMiddleNumber - WaveImage.ActualHeight / 2;
                    }
                }
            }
            //取sd和peak
            double SDStartPointX = 0;
            double SDStartPointY = 0;
            double SDEndPointX = 0;
            double SDEndPointY = 0;
            // SD anchors use x = index × widthScale and y = curve/128 × H + sonogramheight +
            // baseItemLine. A curve value of 64 on a 200 px image, with offset -50 and
            // sonogramheight 300, gives y = 100 + 300 - 50 = 350.
            SDStartPointX = sds.First() * widthScale;
            SDStartPointY = (double)curveData[sds.First()] / 128 * WaveImage.ActualHeight;
            SDStartPointY = SDStartPointY + sonogramheight + baseItemLine;
            Point SDPIStartPoint = new Point(SDStartPointX, SDStartPointY);
            SDEndPointX = sds.Last() * widthScale;
            SDEndPointY = (double)curveData[sds.Last()] / 128 * WaveImage.ActualHeight;
            SDEndPointY = SDEndPointY + sonogramheight + baseItemLine;
            Point SDPIEndPoint = new Point(SDEndPointX, SDEndPointY);



            ((USMark)MarkView.CreatingMeasure).AddAnchor(SDPIStartPoint, "0");
            ((USMark)MarkView.CreatingMeasure).AddAnchor(SDPIEndPoint, "0");
            ((USMark)MarkView.CreatingMeasure).Deselect();

            // The measure receives the traced curve before the peak anchors complete it.
            measurePWSDPI.SetCurveData(curveData);
            #region 峰值点的获取
            // Peak anchors use the first and last of the three peak indices, with y fixed at twice
            // the wave image height. They are added only while CreatingMeasure is set, and the
            // measure is released once IsCreateYet reports it complete.
            if (peaks.Count() > 2)
            {
                var PipStartPointX = peaks[0] * widthScale;
                var PipStartPointY = WaveImage.ActualHeight * 2;
                Point PeakStartPoint = new Point(PipStartPointX, PipStartPointY);
                var PipEndPointX = peaks.Last() * widthScale;
                Point PeakEndPoint = new Point(PipEndPointX, PipStartPointY);
                if (MarkView.CreatingMeasure != null)
                {
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(PeakStartPoint, "0");
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(PeakEndPoint, "0");
                    ((USMark)(MarkView.CreatingMeasure)).Deselect();
                    if (((USMark)(MarkView.CreatingMeasure)).IsCreateYet())
                    {
                        MarkView.CreatingMeasure = null;
                        (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
                    }
                }
            }
            #endregion
            if (MarkView.CreatingMeasure != null && MarkView.CreatingMeasure.IsCreateYet())
            {
                MarkView.CreatingMeasure = null;
            }
            (this.MarkView as USMark)?.Draw(measureCanvas);
        }
        /// <summary>
        /// Leaving the rectangle canvas hides the move pad.
        /// </summary>
        private void RectangleCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            this.HideMoveMeasureControls();
        }
        /// <summary>
        /// Traces the spectrum for a TAMAX measure being created and builds both that measure and
        /// the vessel diameter from the result, then starts a PWSD measure. A failed trace (ret
        /// other than 1) removes all marks.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public async Task GetPWCurveImage()     // 测量SD
        {
            // Same buffer preparation as the SDPI branch of AutoFinishMeasure: mask to 0–255, then
            // flip each 128-byte column half by half.
            int baseLine = 64;
            int[] data2 = new int[this.PWImage.rawPW.pwWaveData.Length];
            for (int i = 0; i < data2.Length; i++)
            {
                data2[i] = this.PWImage.rawPW.pwWaveData[i] & 0xff;
            }
            byte[] rev = new byte[data2.Length];
            for (int i = 0; i < data2.Length / 128; i++)
            {
                for (int j = 0; j <= 63; j++)
                {
                    rev[i * 128 + j] = (byte)data2[i * 128 + 63 - j];
                }
                for (int j = 64; j <= 127; j++)
                {
                    rev[i * 128 + j] = (byte)data2[i * 128 + (127 - (j - 64))];
                }
            }
            int[] curveData = new int[rev.Length / 128];
            int[] peaks = new int[3];
            int[] sds = new int[2];
            int ret = 2;
            await Task.Run(() =>
            {
                try
                {
                    lock (GetCurveImage_Lock)
                    {
                        ret = USTools.VFCalcCore.GetCurveImage(rev, rev.Length, baseLine, curveData, peaks, peaks.Length, sds, sds.Length);
                    }
                }
                catch (Exception e)
                {
                }
            });
            if (ret == 1)
            {
                //第一步　计算频谱空间
                var wpixel = WaveImage.ActualWidth;
                var hpixel = WaveImage.ActualHeight;
                var le = rev.Length / 128;
                double wpoint = WaveImage.ActualWidth;
                double widthPoint = curveData.Length;
                double widthScale = wpoint / widthPoint;
                // Only a TAMAX measure in the creating slot receives the curve.
                // AutoDrawMeasureTAMAX draws it, the diameter event is raised, and
                // AutoDrawMeasureVesselDia receives the image plus the gate geometry (line count,
                // start, end, volume, line and steer).
                USMeasureTAMAX tamax = MarkView.CreatingMeasure as USMeasureTAMAX;
                if (tamax != null)
                {
                    tamax.SetCurveData(curveData);
                    AutoDrawMeasureTAMAX(MeasureCanvasView, WaveImage, widthScale, peaks, sds);
                    AddBloodDiameterEventHandler?.Invoke();
                    AutoDrawMeasureVesselDia(MeasureCanvasView, (BitmapSource)imageView.Source, PWDsc, PWImage.LineCount, PWImage.rawPW.sampleStart, PWImage.rawPW.sampleEnd, PWImage.rawPW.sampleVolume, PWImage.rawPW.linePos, PWImage.rawPW.steerDegree);
                }
                // The new PWSD measure goes through CreatMark, which returns without adding it if
                // a measure or annotation is still being created at this point. PWSD is not among
                // the types AutoFinishMeasure completes, so it then waits for user anchors.
                USMeasurePWSD measureSD = new USMeasurePWSD(Properties.Resources.MeasureVelocity);
                await CreatMark(measureSD);
            }
            else
            {
                this.RemoveAllMark();
            }
        }

        /// <summary>
        /// 执行自动画血管壁（内中膜）
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public async Task CreatePWexVesselAll()
        {
            // Runs the curve tracer twice for a vessel measure. The first pass, on a pool thread,
            // gives the curve for USMeasurePWVessel; AutoDrawVesselBottom then places its peak
            // anchors before AutoDrawMeasureVessel receives the gate geometry. The second pass, on
            // the calling thread, refills the same buffers from pwWaveData and reruns the tracer,
            // and AutoFinishSD places the SD anchors from its result.
            int baseLine = 64;
            int[] wavedata = new int[this.PWImage.rawPW.pwWaveData.Length];
            for (int i = 0; i < wavedata.Length; i++)
            {
                wavedata[i] = this.PWImage.rawPW.pwWaveData[i] & 0xff;
            }
            byte[] rev = new byte[wavedata.Length];
            for (int i = 0; i < wavedata.Length / 128; i++)
            {
                for (int j = 0; j <= 63; j++)
                {
                    rev[i * 128 + j] = (byte)wavedata[i * 128 + 63 - j];
                }
                for (int j = 64; j <= 127; j++)
                {
                    rev[i * 128 + j] = (byte)wavedata[i * 128 + (127 - (j - 64))];
                }
            }
            int[] curveData = new int[rev.Length / 128];
            int[] peaks = new int[3];
            int[] sds = new int[2];
            int ret = 2;
            await Task.Run(() =>
            {
                try
                {
                    lock (GetCurveImage_Lock)
                    {
                        ret = USTools.VFCalcCore.GetCurveImage(rev, rev.Length, baseLine, curveData, peaks, peaks.Length, sds, sds.Length);
                    }
                }
                catch (Exception e)
                {
                }
            });
            // A failed first pass removes all marks, while a failed second pass only leaves the SD
            // anchors unplaced.
            if (ret == 1)       // 1代表获得成功
            {
                var wpixel = WaveImage.ActualWidth;
                var hpixel = WaveImage.ActualHeight;
                var le = rev.Length / 128;
                double wpoint = WaveImage.ActualWidth;
                double widthPoint = curveData.Length;
                double widthScale = wpoint / widthPoint;
                USMeasurePWVessel vessel = MarkView.CreatingMeasure as USMeasurePWVessel;
                if (vessel != null)
                {
                    vessel.SetCurveData(curveData);
                    AutoDrawVesselBottom(MeasureCanvasView, WaveImage, widthScale, peaks, sds);
                    AutoDrawMeasureVessel(MeasureCanvasView, (BitmapSource)imageView.Source, PWDsc, PWImage.LineCount, PWImage.rawPW.sampleStart, PWImage.rawPW.sampleEnd, PWImage.rawPW.sampleVolume, PWImage.rawPW.linePos, PWImage.rawPW.steerDegree);
                }
                //pw sd
                for (int i = 0; i < wavedata.Length; i++)
                {
                    wavedata[i] = this.PWImage.rawPW.pwWaveData[i] & 0xff;
                }
                for (int i = 0; i < wavedata.Length / 128; i++)
                {
                    for (int j = 0; j <= 63; j++)
                    {
                        rev[i * 128 + j] = (byte)wavedata[i * 128 + 63 - j];
                    }
                    for (int j = 64; j <= 127; j++)
                    {
                        rev[i * 128 + j] = (byte)wavedata[i * 128 + (127 - (j - 64))];
                    }
                }
                // This call takes the static lock on the calling thread, so it waits for any
                // tracer call that holds the lock.
                try
                {
                    lock (GetCurveImage_Lock)
                    {
                        ret = USTools.VFCalcCore.GetCurveImage(rev, rev.Length, baseLine, curveData, peaks, peaks.Length, sds, sds.Length);
                    }
                }
                catch (Exception e)
                {
                }
                if (ret == 1)       // 1代表获得成功
                {
                    AutoFinishSD(MeasureCanvasView, WaveImage, PWImage.BaseLineIndex, widthScale, curveData, peaks, sds);
                }
            }
            else
            {
                this.RemoveAllMark();
            }
        }
        /// <summary>
        /// Places two SD anchors on the traced curve and releases the measure once complete. Unlike
        /// AutoFinishSDPI, it does not replace -1 indices; an SD index outside the curve returns
        /// before any anchor is added.
        /// </summary>
        protected void AutoFinishSD(Canvas measureCanvas, Image WaveImage,
            int currentBaselineIndex, double widthScale,
            int[] curveData, Int32[] peaks, Int32[] sds)
        {
            //第一步　计算频谱空间
            var sonogramheight = measureCanvas.ActualHeight * 0.6;      //  sonogram波形显示高度
            // canvasMiddleNumber is the baseline's offset from the image's middle, -H/2 +
            // H·index/4, and index 0 is moved to the bottom (+H/2). For H = 200, index 2 gives 0,
            // index 1 gives -50 and index 0 gives +100.
            var canvasMiddleNumber = (int)(-WaveImage.ActualHeight / 2 + (int)(WaveImage.ActualHeight * currentBaselineIndex / 4));       //    canvas中线往上走半个波形高度
            if (currentBaselineIndex == 0)
            {
                canvasMiddleNumber = (int)(-WaveImage.ActualHeight / 2 + (int)(WaveImage.ActualHeight * 4 / 4));
            }
            //取sd和peak
            double SDStartPointX = 0;
            double SDStartPointY = WaveImage.ActualHeight * 2;
            double SDEndPointX = 0;
            double SDEndPointY = 0;
            if (currentBaselineIndex == 0)
            {
                canvasMiddleNumber = (int)(-WaveImage.ActualHeight / 2 + (int)(WaveImage.ActualHeight * 4 / 4));
            }
            SDStartPointX = sds.First() * widthScale;
            if ((sds.First() >= curveData.Length) || (sds.Last() >= curveData.Length) || (sds.First() < 0) || (sds.Last() < 0))
            {
                return;
            }

            // The anchor y is curve/128 × H + offset + sonogramheight. A value of 32 on a 200 px
            // image, with index 2 and sonogramheight 300, gives 50 + 0 + 300 = 350.
            SDStartPointY = (double)curveData[sds.First()] / 128 * WaveImage.ActualHeight + canvasMiddleNumber;
            SDStartPointY = SDStartPointY + sonogramheight;
            Point SDPIStartPoint = new Point(SDStartPointX, SDStartPointY);
            SDEndPointX = sds.Last() * widthScale;
            SDEndPointY = (double)curveData[sds.Last()] / 128 * WaveImage.ActualHeight + canvasMiddleNumber;
            SDEndPointY = SDEndPointY + sonogramheight;
            Point SDPIEndPoint = new Point(SDEndPointX, SDEndPointY);

            ((USMark)MarkView.CreatingMeasure).AddAnchor(SDPIStartPoint, "0");
            ((USMark)MarkView.CreatingMeasure).AddAnchor(SDPIEndPoint, "0");
            ((USMark)MarkView.CreatingMeasure).Deselect();

            if (MarkView.CreatingMeasure.IsCreateYet())
            {
                MarkView.CreatingMeasure = null;
            }
            (this.MarkView as USMark)?.Draw(measureCanvas);
        }
        /// <summary>
        ///  自动确定底部线段
        /// </summary>
        protected override void AutoDrawVesselBottom(Canvas MeasureCanvasView, Image WaveImage, double widthScale, Int32[] peaks, Int32[] sds)
        {
            #region 峰值点的获取
            // Adds two anchors at the first and last peak index, scaled by widthScale, with y at
            // twice the wave image height, and releases the measure when that completes it.
            // Without a creating measure, nothing is added.
            if (peaks.Count() > 2)
            {
                var PipStartPointX = peaks[0] * widthScale;
                var PipStartPointY = WaveImage.ActualHeight * 2;
                Point PeakStartPoint = new Point(PipStartPointX, PipStartPointY);
                Line lineStart = new Line();
                lineStart.Stroke = Brushes.Lime;
                lineStart.StrokeThickness = 2;
                lineStart.X1 = PipStartPointX;
                lineStart.Y1 = 0;
                lineStart.X2 = PipStartPointX;
                lineStart.Y2 = PipStartPointY;

                var PipEndPointX = peaks.Last() * widthScale;
                Line lineEnd = new Line();
                lineEnd.Stroke = Brushes.Lime;
                lineEnd.StrokeThickness = 2;
                lineEnd.X1 = PipEndPointX;
                lineEnd.Y1 = 0;
                lineEnd.X2 = PipEndPointX;
                lineEnd.Y2 = PipStartPointY;

                Point PeakEndPoint = new Point(PipEndPointX, PipStartPointY);
                if (MarkView.CreatingMeasure != null)
                {
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(PeakStartPoint, "0");
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(PeakEndPoint, "0");
                    ((USMark)(MarkView.CreatingMeasure)).Deselect();
                    if (((USMark)(MarkView.CreatingMeasure)).IsCreateYet())
                    {
                        MarkView.CreatingMeasure = null;
                        (this.MarkView as USMark)?.Draw(MeasureCanvasView);
                    }
                }
            }
            #endregion
        }

        //自动确定底部线段
        private void waveTwoCycles(int[] data, Canvas canvas)
        {
            // Looks for repeating extremes in a curve. Given more than two, it anchors the
            // creating measure across the two cycles around the middle one and then runs
            // getVesselDia. A null curve does nothing.
            if (data == null)
            {
                return;
            }
            // Despite their names, minValue ends as the largest sample and maxValue as the
            // smallest.
            int minValue = data[0];
            int maxValue = minValue;
            bool upRange = true;
            int trend = data[0] > 0 ? -1 : 1;
            List<int> allExtremePoints = new List<int>();
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > minValue)
                    minValue = data[i];
                if (data[i] < maxValue)
                    maxValue = data[i];
            }
            // If the largest sample is no more than 32 per baseline quarter (64 at index 2),
            // minima are collected instead of maxima.
            if (minValue <= 32 * (this.PWImage.BaseLineIndex))   //baseline所在波形一半
            {
                upRange = false;
            }
            // A trend of -1 waits for a fall and a trend of 1 for a rise; when that step comes,
            // trend flips and i is recorded. A flip to 1 marks a maximum and a flip to -1 a
            // minimum. For 5, 9, 7: data[0] > 0, so trend starts at -1; the rise keeps it, and the
            // fall gives (−2)(−1) > 0, so index 1 is a maximum.
            for (int i = 0; i < data.Length - 1; i++)
            {
                if ((data[i + 1] - data[i]) * trend > 0)
                {
                    trend *= -1;
                    if (trend == 1)
                    {
                        if (upRange)
                            allExtremePoints.Add(i);
                    }
                    else
                    {
                        if (!upRange)
                            allExtremePoints.Add(i);
                    }
                }
            }
            // Keeps extremes within 10 of the overall extreme that lie more than 100 samples after
            // the previous near-extreme point. lastPoint moves on every near-extreme point, even
            // rejected ones, so a cluster of close peaks yields only its first. Because lastPoint
            // starts at -100, a point at index 0 is not kept.
            List<int> extremePoints = new List<int>();
            int lastPoint = -100;
            for (int i = 0; i < allExtremePoints.Count; i++)
            {
                int point = allExtremePoints[i];
                int value = data[point];
                if (upRange)
                {
                    if ((minValue - value) < 10)
                    {
                        if (point - lastPoint > 100)
                        {
                            extremePoints.Add(point);
                        }
                        lastPoint = point;
                    }
                }
                else
                {
                    if ((value - maxValue) < 10)
                    {
                        if (point - lastPoint > 100)
                        {
                            extremePoints.Add(point);
                        }
                        lastPoint = point;
                    }
                }
            }
            // With more than two kept, the anchors go at the extremes before and after the middle
            // one. Kept points 50, 180, 320 and 450 give index 2 and anchors at 180 and 450,
            // scaled by WaveImage width over curve length, with y at twice its height.
            if (extremePoints.Count > 2)
            {
                int index = extremePoints.Count / 2;
                double vRuler1 = WaveImage.ActualWidth;
                double vCount1 = data.Length;
                double disVRuler1 = vRuler1 / vCount1;
                double scaleNum = extremePoints[index - 1] * disVRuler1;
                double scalePipNum = WaveImage.ActualHeight * 2;
                var lineStart = new Line()
                {
                    Stroke = Brushes.Lime,
                    StrokeThickness = 2
                };
                Point PeakStartPoint = new Point(scaleNum, scalePipNum);
                lineStart.X1 = scaleNum;
                lineStart.Y1 = 0;
                lineStart.X2 = scaleNum;
                lineStart.Y2 = scalePipNum;
                var scaleNumEnd = extremePoints[index + 1] * disVRuler1;
                var lineEnd = new Line();
                lineEnd.Stroke = Brushes.Lime;
                lineEnd.StrokeThickness = 2;
                lineEnd.X1 = scaleNumEnd;
                lineEnd.Y1 = 0;
                lineEnd.X2 = scaleNumEnd;
                lineEnd.Y2 = scalePipNum;
                Point PeakEndPoint = new Point(scaleNumEnd, scalePipNum);
                if (MarkView.CreatingMeasure != null)
                {
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(PeakStartPoint, "0");
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(PeakEndPoint, "0");
                    ((USMark)(MarkView.CreatingMeasure)).Deselect();
                    if (((USMark)(MarkView.CreatingMeasure)).IsCreateYet())
                    {
                        MarkView.CreatingMeasure = null;
                        // When the measure completes, gridMoves takes the viewer's own Visibility.
                        // getVesselDia runs whenever a creating measure existed, whether or not it
                        // completed.
                        this.gridMoves.Visibility = this.Visibility;
                        (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
                    }
                    getVesselDia();
                }
            }
        }
        /// <summary>
        /// Crops a grey box around the sampling gate from the displayed image and asks SetROI for a
        /// vessel wall inside it. It returns null when the box is empty or SetROI throws; the
        /// attribute lets this catch also receive corrupted-state exceptions under .NET Framework.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        // 返回值中的后四个数，是描记出的单侧血管壁内中膜的边界点
        private (bool found, float angle, int x1, int y1, int x2, int y2)? GetVesselParams()
        {
            double grayscale = PWDsc.M_dbScalePixel;
            int lineCount = PWImage.LineCount;
            var imagesource = (BitmapSource)imageView.Source;
            byte[] pixelBytes = new byte[imagesource.PixelWidth * imagesource.PixelHeight * 4];    //  imagesource.PixelWidth * 4是一行的长度
            imagesource.CopyPixels(pixelBytes, imagesource.PixelWidth * 4, 0);
            // Gate centre: depth sampleStart + sampleVolume/2 on linePos, mapped to the canvas and
            // turned by steerDegree about the top of the line. For example, start 200 and volume
            // 20 give sample 210.
            int sampleVolumes = (int)(PWImage.rawPW.sampleStart + PWImage.rawPW.sampleVolume / 2.0);
            int line = PWImage.rawPW.linePos;
            var temporaryFirstPoint = new USPoint(line, 0);
            var sampleFirstPoint = new USPoint(line, sampleVolumes);
            temporaryFirstPoint = PWDsc.DscMap(temporaryFirstPoint);
            sampleFirstPoint = PWDsc.DscMap(sampleFirstPoint);
            sampleFirstPoint = rotatePoint(sampleFirstPoint, PWImage.rawPW.steerDegree, temporaryFirstPoint);
            USPoint sampleCenter = new USPoint(sampleFirstPoint.X, sampleFirstPoint.Y);

            // Half-size of the box in canvas pixels: 10 divided by M_dbScalePixel and truncated. A
            // scale of 0.1 gives 100 px each way, a 200 × 200 box before clamping.
            int rangeConverted = (int)(10 / grayscale);
            var temporaryStart = new USPoint(sampleFirstPoint.X, sampleFirstPoint.Y - rangeConverted);
            int startTop = (int)(temporaryStart.Y);
            temporaryStart = new USPoint(line, 0);
            temporaryStart = PWDsc.DscMap(temporaryStart);
            if (startTop < temporaryStart.Y)
            {
                startTop = (int)(temporaryStart.Y);
            }
            var temporaryEnd = new USPoint(sampleFirstPoint.X, sampleFirstPoint.Y + rangeConverted);
            int endBottom = (int)(temporaryEnd.Y);
            temporaryEnd = new USPoint(line, 500);
            temporaryEnd = PWDsc.DscMap(temporaryEnd);
            if (endBottom > temporaryEnd.Y)
            {
                endBottom = (int)(temporaryEnd.Y);
            }
            var testPoint1 = new USPoint(sampleFirstPoint.X - rangeConverted, sampleFirstPoint.Y);
            int startLeft = (int)(testPoint1.X);
            var testPoint2 = new USPoint(sampleFirstPoint.X + rangeConverted, sampleFirstPoint.Y);
            int endRight = (int)(testPoint2.X);
            var rightZoomInPoint = new USPoint(0, sampleVolumes);
            rightZoomInPoint = PWDsc.DscMap(rightZoomInPoint);
            if (startLeft < rightZoomInPoint.X)
            {
                startLeft = (int)(rightZoomInPoint.X);
            }
            var leftZoomInPoint = new USPoint((lineCount - 1), sampleVolumes);
            leftZoomInPoint = PWDsc.DscMap(leftZoomInPoint);
            if (endRight > leftZoomInPoint.X)
            {
                endRight = (int)(leftZoomInPoint.X);
            }
            // Dividing by GetScaleExpand puts the box and centre into the units used to index
            // imageView's bitmap below.
            startLeft = (int)(startLeft / PWDsc.GetScaleExpand());
            endRight = (int)(endRight / PWDsc.GetScaleExpand());
            startTop = (int)(startTop / PWDsc.GetScaleExpand());
            endBottom = (int)(endBottom / PWDsc.GetScaleExpand());
            sampleCenter.X = sampleCenter.X / PWDsc.GetScaleExpand();
            sampleCenter.Y = sampleCenter.Y / PWDsc.GetScaleExpand();
            int w = (endRight - startLeft);
            int h = (endBottom - startTop);
            int x = (int)(sampleCenter.X - startLeft);
            int y = (int)(sampleCenter.Y - startTop);
            // The centre's x is kept inside the box: w-2 when it is past the right edge, 1 when
            // negative. y is passed as it is.
            if (x >= w)
            {
                x = w - 2;
            }
            if (x < 0)
            {
                x = 1;
            }
            int pixelWidth = imagesource.PixelWidth;
            int k = 0;
            if (w <= 0 || h <= 0)
            {
                return null;
            }
            // Copies one byte per pixel, the first of each 4-byte pixel, row by row with stride
            // PixelWidth × 4, into a w × h buffer. This assumes a source with 4 bytes per pixel.
            byte[] rec = new byte[w * h];
            for (int i = startTop; i < endBottom; i++)
            {
                for (int j = startLeft; j < endRight; j++)
                {
                    int value = pixelBytes[i * pixelWidth * 4 + 4 * j];
                    rec[k] = (byte)(value);
                    k++;
                }
            }
            var nowTheTime = DateTime.Now;
            var roiPointString = temporaryFirstPoint.X.ToString() + "_" + temporaryFirstPoint.Y.ToString();
            roiPointString = nowTheTime.Month.ToString() + nowTheTime.Day.ToString("00") + "_" + nowTheTime.Hour.ToString("00") + nowTheTime.Minute.ToString("00") + nowTheTime.Second.ToString("00") + "_" + nowTheTime.Millisecond.ToString();
            float angle = 0.0f;
            int ret = 0, ret1 = 0, ret2 = 0, ret3 = 0;
            bool found = false;
            try
            {
                lock (ROILock)
                {
                    // SetROI fills the angle and four ints through ref. getVesselDia reads them as
                    // two points relative to the box's top-left corner in bitmap pixels.
                    found = USTools.VFCalcCore.SetROI(rec, w, h, x, y, ref angle, ref ret, ref ret1, ref ret2, ref ret3);
                }
            }
            catch (Exception e)
            {
                return null;
            }
            return (found, angle, ret, ret1, ret2, ret3);
        }
        //在项目中的使用称为求取血管内径
        private void getVesselDia()
        {
            // Places the two anchors of the vessel diameter measure, raising
            // AddBloodDiameterEventHandler first. It rebuilds the same box as GetVesselParams so
            // it can map the returned points back. With no result or no wall found, the anchors
            // sit a quarter of the box height above and below the gate centre; otherwise they are
            // the returned wall points.
            AddBloodDiameterEventHandler?.Invoke();
            double grayscale = PWDsc.M_dbScalePixel;
            int lineCount = PWImage.LineCount;
            int sampleVolumes = (int)(PWImage.rawPW.sampleStart + PWImage.rawPW.sampleVolume / 2.0);
            int line = PWImage.rawPW.linePos;
            var temporaryFirstPoint = new USPoint(line, 0);
            var sampleFirstPoint = new USPoint(line, sampleVolumes);
            temporaryFirstPoint = PWDsc.DscMap(temporaryFirstPoint);
            sampleFirstPoint = PWDsc.DscMap(sampleFirstPoint);
            sampleFirstPoint = rotatePoint(sampleFirstPoint, PWImage.rawPW.steerDegree, temporaryFirstPoint);
            USPoint sampleCenter = new USPoint(sampleFirstPoint.X, sampleFirstPoint.Y);

            int rangeConverted = (int)(10 / grayscale);
            var temporaryStart = new USPoint(sampleFirstPoint.X, sampleFirstPoint.Y - rangeConverted);
            int startTop = (int)(temporaryStart.Y);
            temporaryStart = new USPoint(line, 0);
            temporaryStart = PWDsc.DscMap(temporaryStart);
            if (startTop < temporaryStart.Y)
            {
                startTop = (int)(temporaryStart.Y);
            }
            var temporaryEnd = new USPoint(sampleFirstPoint.X, sampleFirstPoint.Y + rangeConverted);
            int endBottom = (int)(temporaryEnd.Y);
            temporaryEnd = new USPoint(line, 500);
            temporaryEnd = PWDsc.DscMap(temporaryEnd);
            if (endBottom > temporaryEnd.Y)
            {
                endBottom = (int)(temporaryEnd.Y);
            }
            var testPoint1 = new USPoint(sampleFirstPoint.X - rangeConverted, sampleFirstPoint.Y);
            int startLeft = (int)(testPoint1.X);
            var testPoint2 = new USPoint(sampleFirstPoint.X + rangeConverted, sampleFirstPoint.Y);
            int endRight = (int)(testPoint2.X);
            var rightZoomInPoint = new USPoint(0, sampleVolumes);
            rightZoomInPoint = PWDsc.DscMap(rightZoomInPoint);
            if (startLeft < rightZoomInPoint.X)
            {
                startLeft = (int)(rightZoomInPoint.X);
            }
            var leftZoomInPoint = new USPoint((lineCount - 1), sampleVolumes);
            leftZoomInPoint = PWDsc.DscMap(leftZoomInPoint);
            if (endRight > leftZoomInPoint.X)
            {
                endRight = (int)(leftZoomInPoint.X);
            }
            startLeft = (int)(startLeft / PWDsc.GetScaleExpand());
            endRight = (int)(endRight / PWDsc.GetScaleExpand());
            startTop = (int)(startTop / PWDsc.GetScaleExpand());
            endBottom = (int)(endBottom / PWDsc.GetScaleExpand());
            sampleCenter.X = sampleCenter.X / PWDsc.GetScaleExpand();
            sampleCenter.Y = sampleCenter.Y / PWDsc.GetScaleExpand();

            int w = (endRight - startLeft);
            int h = (endBottom - startTop);
            int x = (int)(sampleCenter.X - startLeft);
            int y = (int)(sampleCenter.Y - startTop);
            if (x >= w)
            {
                x = w - 2;
            }
            if (x < 0)
            {
                x = 1;
            }
            showSaveReactangleImage = true;
            VesselResultParameter = GetVesselParams();
            showSaveReactangleImage = false;
            if (VesselResultParameter.HasValue == false || VesselResultParameter.Value.found == false)
            {
                // Fallback offset: the box height in bitmap pixels, halved twice, so for h = 200
                // the anchors sit 50 px above and below the gate centre in canvas coordinates.
                int verticalRange = (endBottom - startTop) / 2 / 2;
                Point temperaryPointFirst = new Point(sampleFirstPoint.X, sampleFirstPoint.Y - verticalRange);
                Point temperaryPointSecond = new Point(sampleFirstPoint.X, sampleFirstPoint.Y + verticalRange);
                if (MarkView.CreatingMeasure != null)
                {
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(temperaryPointFirst, "0");
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(temperaryPointSecond, "0");
                    ((USMark)(MarkView.CreatingMeasure)).Deselect();
                    if (((USMark)(MarkView.CreatingMeasure)).IsCreateYet())
                    {
                        USMeasurePWVesselDia vesselDia = MarkView.CreatingMeasure as USMeasurePWVesselDia;
                        // The vessel angle is set here only when a result exists but found is
                        // false.
                        if (vesselDia != null && VesselResultParameter.HasValue)
                        {
                            vesselDia.SetVesselAngle(VesselResultParameter.Value.angle);
                        }
                        ((USMark)(MarkView.CreatingMeasure)).Deselect();
                        MarkView.CreatingMeasure = null;
                        (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
            }
            else
            {
                float angle = VesselResultParameter.Value.angle;
                int a1 = VesselResultParameter.Value.x1;
                int a2 = VesselResultParameter.Value.y1;
                int a3 = VesselResultParameter.Value.x2;
                int a4 = VesselResultParameter.Value.y2;
                bool found = VesselResultParameter.Value.found == true;
                double topPointY = 0.0;
                int lp1x = 0;
                int lp1y = 0;
                int lp2x = 0;
                int lp2y = 0;
                USPoint temperaryPointFirst;
                USPoint temperaryPointSecond;
                if (found)
                {
                    lp1x = a1;
                    lp1y = a2;
                    lp2x = a3;
                    lp2y = a4;
                    // Maps the box-relative points back to canvas pixels by adding the box origin
                    // and multiplying by GetScaleExpand. For example, a1 = 30, startLeft = 120 and
                    // an expand of 2 give x = 300.
                    lp1x = (int)((lp1x + startLeft) * PWDsc.GetScaleExpand());
                    lp1y = (int)((lp1y + startTop) * PWDsc.GetScaleExpand());
                    lp2x = (int)((lp2x + startLeft) * PWDsc.GetScaleExpand());
                    lp2y = (int)((lp2y + startTop) * PWDsc.GetScaleExpand());
                    temperaryPointFirst = new USPoint(lp1x, lp1y);
                    temperaryPointSecond = new USPoint(lp2x, lp2y);
                    // The angle from SetROI travels in topPointY and goes to SetVesselAngle once
                    // the measure completes.
                    topPointY = angle;
                }
                else
                {
                    double verticalRange = 2.5 / grayscale;
                    int line1 = PWImage.rawPW.linePos;
                    int line2 = (int)((PWImage.rawPW.sampleStart + PWImage.rawPW.sampleEnd) / 2);
                    temperaryPointFirst = new USPoint(line1, line2 - verticalRange);
                    temperaryPointSecond = new USPoint(line1 - 2, line2 + verticalRange);
                    temperaryPointFirst = PWDsc.SteerDscMap(temperaryPointFirst, PWImage.rawPW.steerDegree);
                    temperaryPointSecond = PWDsc.SteerDscMap(temperaryPointSecond, PWImage.rawPW.steerDegree);
                }
                Point startPoint = new Point(temperaryPointFirst.X, temperaryPointFirst.Y);
                Point endPoint = new Point(temperaryPointSecond.X, temperaryPointSecond.Y);
                if (MarkView.CreatingMeasure != null)
                {
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(startPoint, "0");
                    ((USMark)(MarkView.CreatingMeasure)).AddAnchor(endPoint, "0");
                    ((USMark)(MarkView.CreatingMeasure)).Deselect();
                    if (((USMark)(MarkView.CreatingMeasure)).IsCreateYet())
                    {
                        USMeasurePWVesselDia vesselDia = MarkView.CreatingMeasure as USMeasurePWVesselDia;
                        if (vesselDia != null)
                        {
                            vesselDia.SetVesselAngle(topPointY);
                        }
                        ((USMark)(MarkView.CreatingMeasure)).Deselect();
                        MarkView.CreatingMeasure = null;
                        (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        /// <summary>
        /// Receives a vessel angle from a vessel measure and converts it to an angle relative to
        /// the steer, then shows it. It redraws the angle marker and then the whole velocity and
        /// time scale for the new angle, and rescales the TAMAX and vessel-diameter measures.
        /// </summary>
        internal void UpdateCorrectingAngle(double angle)
        {
            // The steer is subtracted, the result is folded into (-90, 90), then clamped to ±85
            // with truncation. An input of 70 with steer 10 shows "Angle: 60", and 130 with steer
            // 0 folds to -50.
            angle -= steer;
            angle = limitNPHalpPi(angle);
            angle = LimitAngle(angle);
            AngleLabel.Content = @"Angle: " + ((int)angle).ToString();
            if (angle != 0)
            {
                // The marker is drawn from the gate fields DrawContainerLine set, rotated by the
                // new angle about its centre.
                USPoint AngleStartPoint = new USPoint(linePos, (sampleStart + sampleEnd) / 2f);
                USPoint AngleStartPointUp = new USPoint(AngleStartPoint.X, AngleStartPoint.Y - 32);
                USPoint AngleEndPointDown = new USPoint(AngleStartPoint.X, AngleStartPoint.Y + 32);
                USPoint PtAngleOriginCenter = PWDsc.SteerDscMap(AngleStartPoint, steer);
                USPoint PtAngleOriginUp = PWDsc.SteerDscMap(AngleStartPointUp, steer);
                USPoint PtAngleOriginDown = PWDsc.SteerDscMap(AngleEndPointDown, steer);
                PtAngleOriginUp = rotatePoint(PtAngleOriginUp, angle, PtAngleOriginCenter);
                PtAngleOriginDown = rotatePoint(PtAngleOriginDown, angle, PtAngleOriginCenter);
                angleLine.X1 = PtAngleOriginUp.X;
                angleLine.Y1 = PtAngleOriginUp.Y;
                angleLine.X2 = PtAngleOriginDown.X;
                angleLine.Y2 = PtAngleOriginDown.Y;
                // The corrected angle is written back into the raw frame, so the next redraw from
                // rawPW.angle uses it. An angle of 0 is written in the branch below.
                PWImage.rawPW.angle = (int)angle;
            }
            else
            {
                if (PWImage != null)
                {
                    PWImage.rawPW.angle = 0;
                }
                angleLine.X1 = 0;
                angleLine.Y1 = 0;
                angleLine.X2 = 0;
                angleLine.Y2 = 0;
            }

            if (PWImage == null)
            {
                return;
            }
            SUSPWExImage currentPWImage = PWImage;
            // The scale is rebuilt here directly rather than through DrawWaveTick, so
            // DrawWaveTick's cache fields keep the values from its own last draw.
            this.WaveCanvas.Children.Clear();
            Canvas canvas = WaveCanvas;
            canvas.Children.Clear();
            double prf = currentPWImage.rawPW.PRF;
            double f0 = currentPWImage.rawPW.f0 * 1000000;
            double c = 154000;
            // The ruler uses the corrected angle. rulerPixel is cm/s per pixel over half the wave
            // canvas, as in CreatMark: 30.8 on 300 px gives about 0.205.
            double cos = Math.Abs(Math.Cos(angle / 180.0 * Math.PI));
            double ruler = c * prf / (4 * f0 * cos);
            double rulerPixel = (double)(ruler / (WaveCanvas.ActualHeight / 2));

            // The selected measure is pointed at the current frame. Every vessel-diameter and
            // TAMAX measure then gets the new scale before any of them redraws its result.
            if (MarkView != null && MarkView.SelectedMeasure != null)
            {
                MarkView.SelectedMeasure.CurrentRawImage = PWImage;
            }
            foreach (var measureTAMAX in MarkView.MeasureList)
            {
                if (measureTAMAX is USMeasurePWVesselDia vessel)
                {
                    vessel.SetScale(rulerPixel);
                }
                if (measureTAMAX is USMeasureTAMAX TAMAX)
                {
                    TAMAX.SetScale(rulerPixel);
                }
            }
            foreach (var measureTAMAX in MarkView.MeasureList)
            {
                if (measureTAMAX is USMeasureTAMAX TAMAX)
                {
                    TAMAX.DrawResult(MeasureCanvasView);
                }
                if (measureTAMAX is USMeasurePWVesselDia vesselDia)
                {
                    vesselDia.DrawResult(MeasureCanvasView);
                }
            }
            int wavewidth = currentPWImage.rawPW.GetWaveBitmap(PWImage.BaseLineIndex).PixelWidth;

            int width = (int)(canvas.ActualWidth) - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            int height = (int)(canvas.ActualHeight);
            double halfheight = (double)height * (double)PWImage.BaseLineIndex / 4.0;

            Line lineX = new Line();
            lineX.X1 = 0;
            lineX.X2 = width + 40;
            lineX.Y1 = height * PWImage.BaseLineIndex / 4f;
            lineX.Y2 = height * PWImage.BaseLineIndex / 4f;
            lineX.Stroke = Brushes.White;
            lineX.StrokeThickness = 2;
            canvas.Children.Add(lineX);
            Label label = new Label();
            label.FontWeight = FontWeights.Light;
            label.FontSize = 14;
            label.Content = @"cm/s";
            label.Foreground = Brushes.White;
            Canvas.SetTop(label, height * PWImage.BaseLineIndex / 4f - 24f);
            Canvas.SetLeft(label, width + 40);
            canvas.Children.Add(label);

            //纵坐标是速度
            //必须是半个高度
            double halfHeight = height / 2.0;
            double rValue = ruler;
            double disRuler = halfHeight / rValue;
            double labelValue = 10;
            // The label steps here extend to 800 cm/s. The first pair that leaves at most three
            // labels is chosen, as in DrawWaveTick, and above 600 cm/s the same hundreds rule
            // takes over.
            if (rValue > 300)
            {
                labelValue = 20;
            }
            double whiteValue = 5;
            double[] trueLabelValue = { 5, 10, 20, 50, 100, 200, 400, 600, 800 };
            double[] trueWhiteValue = { 2.5, 5, 10, 10, 20, 50, 100, 150, 200 };
            for (int i = 0; i < trueLabelValue.Length; i++)
            {
                labelValue = trueLabelValue[i];
                if (rValue / labelValue <= 3.0)    // yMax除以横线间隔（cm/s）为纵向主坐标个数;  Y方向不均分为3个间隔
                {
                    whiteValue = trueWhiteValue[i];
                    break;
                }
            }
            if (rValue > 600)
            {
                whiteValue = labelValue = (((int)rValue) / 100) * 100;
                whiteValue = whiteValue / 4;
            }
            int valueCopy = 1;
            double hlineX = width + 30;
            double hlineY = (double)height * (double)PWImage.BaseLineIndex / 4.0;
            double rowUpCount = rValue * (PWImage.BaseLineIndex / 4.0) * 2;
            double rowBottomCount = rValue * (1 - PWImage.BaseLineIndex / 4.0) * 2;
            int hlineStep = (int)(labelValue / whiteValue);
            //纵坐标是速度
            int mm = (int)(rowUpCount / whiteValue);
            // Unlike DrawWaveTick, minor ticks are drawn at every step, including under labels. A
            // tick or label whose upper position falls outside the canvas is skipped, and in this
            // first loop that also skips its mirrored lower tick.
            for (int i = 1; i <= (int)(rowUpCount / whiteValue); i++)
            {
                double temp = i * whiteValue * disRuler;

                Line hline1 = new Line();
                hline1.X1 = hlineX - 5;
                hline1.X2 = hlineX + 5;
                hline1.Y1 = hline1.Y2 = hlineY - temp;
                if (hline1.Y1 > canvas.ActualHeight || hline1.Y1 <= 0)
                    continue;
                hline1.Stroke = Brushes.White;
                hline1.StrokeThickness = 1;
                canvas.Children.Add(hline1);

                Line hline2 = new Line();
                hline2.X1 = hlineX - 5;
                hline2.X2 = hlineX + 5;
                hline2.Y1 = hline2.Y2 = hlineY + temp;
                hline2.Stroke = Brushes.White;
                hline2.StrokeThickness = 1;
                canvas.Children.Add(hline2);
            }
            for (int i = 1; i <= (int)(rowBottomCount / whiteValue); i++)
            {
                double temp = i * whiteValue * disRuler;

                Line hline1 = new Line();
                hline1.X1 = hlineX - 5;
                hline1.X2 = hlineX + 5;
                hline1.Y1 = hline1.Y2 = hlineY + temp;
                if (hline1.Y1 > canvas.ActualHeight || hline1.Y1 <= 0)
                    continue;
                hline1.Stroke = Brushes.White;
                hline1.StrokeThickness = 1;
                canvas.Children.Add(hline1);
            }

            for (int i = 1; i <= (int)(rowUpCount / labelValue); i++)
            {
                double temp = i * labelValue * disRuler;

                Line line1 = new Line();
                line1.X1 = hlineX - 10;
                line1.X2 = hlineX + 10;
                line1.Y1 = line1.Y2 = hlineY - temp;
                if (line1.Y1 > canvas.ActualHeight || line1.Y1 <= 0)
                    continue;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;
                canvas.Children.Add(line1);
                Label label1 = new Label();
                label1.FontWeight = FontWeights.Light;
                label1.FontSize = 14;
                label1.Content = ((int)(i * labelValue)).ToString();
                label1.Foreground = Brushes.White;
                Canvas.SetLeft(label1, hlineX + 20);
                Canvas.SetTop(label1, hlineY - temp - 14);
                canvas.Children.Add(label1);
            }
            for (int i = 1; i <= (int)(rowBottomCount / labelValue); i++)
            {
                double temp = i * labelValue * disRuler;

                Line line1 = new Line();
                line1.X1 = hlineX - 10;
                line1.X2 = hlineX + 10;
                line1.Y1 = line1.Y2 = hlineY + temp;
                if (line1.Y1 > canvas.ActualHeight || line1.Y1 <= 0)
                    continue;
                line1.Stroke = Brushes.White;
                line1.StrokeThickness = 1;
                canvas.Children.Add(line1);

                Label label1 = new Label();
                label1.FontWeight = FontWeights.Light;
                label1.FontSize = 14;
                label1.Content = ((int)(-i * labelValue)).ToString();
                label1.Foreground = Brushes.White;
                Canvas.SetLeft(label1, hlineX + 20);
                Canvas.SetTop(label1, hlineY + temp - 14);
                canvas.Children.Add(label1);
            }



            //竖坐标是频率
            double vRuler = width;
            // Time ticks work as in DrawWaveTick: one every wavePRF / 5 columns from the right
            // edge, here 1 px thick.
            double vCount = wavewidth;
            double disVRuler = vRuler / vCount;
            double timeUnit = 5; // 标值单位0.5ms	
            double timePixel = 1.0 / timeUnit * currentPWImage.rawPW.wavePRF;
            double countLabel = wavewidth / timePixel;

            Line vline = new Line();
            vline.X1 = 0;
            vline.X2 = (int)(width);
            vline.Y1 = vline.Y2 = (int)(height);
            vline.Stroke = Brushes.White;
            vline.StrokeThickness = 1;
            canvas.Children.Add(vline);

            for (int i = 0; i < countLabel; i++)
            {
                double vx = width - i * timePixel * disVRuler;
                double vy = (int)(height);
                double vx2 = vx;
                double vy2 = (int)(vy - 10);
                if (i % 5 == 0)
                    vy2 = (int)(vy - 20);
                Line vline3 = new Line();
                vline3.X1 = vx;
                vline3.X2 = vx2;
                vline3.Y1 = vy;
                vline3.Y2 = vy2;
                vline3.Stroke = Brushes.White;
                vline3.StrokeThickness = 1;
                canvas.Children.Add(vline3);
            }
        }
        /// <summary>
        /// Last result from GetVesselParams, written by getVesselDia and CorrectAngle; it is null
        /// until the first detection.
        /// </summary>
        protected override (bool found, float angle, int x1, int y1, int x2, int y2)? VesselResultParameter { get; set; } = null;
        /// <summary>
        /// 根据描记出的血管壁角度校正取样角度
        /// </summary>
        public void CorrectAngle()
        {
            // Detects the vessel wall and, when a wall is found and a probe is connected, sends
            // its direction relative to steer through OperateProbe.SetBDAngle. The direction is
            // atan2 of the two returned points in degrees, folded into (-90, 90). Points (0,0) and
            // (100,20) give about 11.3°, so with steer 0 the probe receives 11; truncation to int
            // happens before the ±85 clamp.
            VesselResultParameter = GetVesselParams();
            if (VesselResultParameter.HasValue == false || VesselResultParameter.Value.found == false)
            {
                return;
            }
            int A1 = VesselResultParameter.Value.x1;
            int A2 = VesselResultParameter.Value.y1;
            int A3 = VesselResultParameter.Value.x2;
            int A4 = VesselResultParameter.Value.y2;
            bool found = VesselResultParameter.Value.found == true;
            int angleCorrecting = 0;
            {
                USPoint a1 = new USPoint(A1, A2);
                USPoint a3 = new USPoint(A3, A4);
                Point p1 = new Point(a1.X, a1.Y);
                Point p3 = new Point(a3.X, a3.Y);
                var angle = Math.Atan2(p3.Y - p1.Y, p3.X - p1.X) / Math.PI * 180;
                //角度取余
                angle = limitNPHalpPi(angle);
                angleCorrecting = (int)(angle - steer);
                // The angle is only sent from here while a probe is connected.
                if (!OperateProbe.IsConnected)
                {
                    return;
                }
                angleCorrecting = LimitAngle(angleCorrecting);
                OperateProbe.SetBDAngle(angleCorrecting);
            }
        }
        private double limitNPHalpPi(double quadratureAngle)    // 角度取余
        {
            // Folds any angle into (-90°, 90°) through tan and atan, which treats θ and θ ± 180°
            // as the same direction. So 120° becomes -60° and -100° becomes 80°.
            quadratureAngle = quadratureAngle / 180 * Math.PI;
            quadratureAngle = Math.Tan(quadratureAngle);
            quadratureAngle = Math.Atan(quadratureAngle);
            quadratureAngle = quadratureAngle / Math.PI * 180;
            return quadratureAngle;
        }
        private int LimitAngle(double angle)
        {
            // Clamps to ±85 and truncates toward zero: 87 gives 85 and -30.9 gives -30.
            if (angle > 85)
            {
                angle = 85;
            }
            if (angle < -85)
            {
                angle = -85;
            }
            return (int)angle;
        }



        private void USViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // On a resize with a frame present, the shared DSC is resized before anything is
            // redrawn, because the image, ruler, gate overlay and marks are all mapped through it.
            // The move pad is then placed as in USViewer_Loaded.
            if (PWImage == null)
            {
                return;
            }
            USDSCor dscor = USDSCor.GetInstance();
            int width = (int)(CanvasImage.ActualWidth);
            int height = (int)(CanvasImage.ActualHeight);
            // The BM_DSCOR entry and the destination size are both set from the canvas size in
            // whole pixels.
            dscor.SetDscorDictionarySize(NKDscKeys.BM_DSCOR, new System.Drawing.Size(width, height));
            USMeasureGroup.SetTopResultRect(new USRect(MeasureCanvasView.ActualWidth - 200, MeasureCanvasView.ActualHeight / 16, 100, 73));
            USDSCor dsc = USDSCor.GetInstance();
            dsc.SetDestSize((int)(CanvasImage.ActualWidth), (int)(CanvasImage.ActualHeight));
            dsc.DscImage(PWImage);
            USScaleView.DrawScaleFocus(CanvasRuler, new double[] { oldFocus }, dsc.M_dbScalePixel, Brushes.Lime);
            DrawContainerLine(PWImage);
            (this.MarkView as USMark)?.Draw(this.MeasureCanvasView);
            Canvas.SetLeft(this.gridMoves, this.ActualWidth - USTools.ResourceGetter.Get_InfoAreaWidth() - 1.3 * gridMoves.Width);
            Canvas.SetTop(this.gridMoves, this.ActualHeight - USTools.ResourceGetter.Get_InfoAreaWidth() - 1.3 * gridMoves.Height);
        }

        /// <summary>
        /// The flip transforms use the canvas centre, so they are rebuilt whenever the canvas
        /// changes size.
        /// </summary>
        private void BaseSizeCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBiopsy();
        }

        
    }
}
