/*
 * Drives one half-screen PW view. Each incoming SUSPWExImage updates the spectral wave bitmap and
 * the velocity and time rulers beside it, and moves the scan line, gate brackets and angle line
 * drawn over the imageView image. Dragging on CanvasImage sends a new line position and gate start
 * to OperateProbe, then redraws the overlay from the values it returns. Mouse handlers on
 * MeasureCanvasView create, drag and trace measurements and annotations through MarkView.
 * GetPWCurveImage and GetVesselParams pass wave or pixel data to VFCalcCore; with waveTwoCycles
 * and getVesselDia they place anchors automatically and write a correction angle back to the
 * frame. These paths share PWImage, the gate fields and the mapper from PWDsc, so the analysis
 * methods depend on SetRawImage having stored a frame first.
 */
using IxlaRio;
using TorriLin.OldUSKit;
using OldReportLoader;
using OldUSKit;
using OldUSKit.USDSC;
using FenvoDex.Model;
using FenvoDex.USMeasures;
using FenvoDex.USTools;
using FenvoDex.USViewers;
using FenvoDex.Utils;
using FenvoDex.wirelessusg3;
using FenvoDex.wirelessusg3.USBloodMeasures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using USModels;
using TorriLin;
using OldReportLoader;
using TorriLin;
using System.Windows.Threading;
using TorriLin;
using TorriLin.OldUSKit;
using TorriLin;
using System.Threading.Tasks;

namespace FenvoDex
{
    /// <summary>
    /// USPWExHalfViewer.xaml 的交互逻辑
    /// </summary>
    public partial class USPWExHalfViewer : USViewer
    {
        /// <summary>
        /// Raised after automatic placement in GetPWCurveImage and waveTwoCycles, so listeners can
        /// show the vessel-diameter result.
        /// </summary>
        public delegate void AddBloodDiameterDelegate();

        /// <summary>
        /// Raised at the end of each gate-drag step in MovePoint_MouseMove, after the probe has
        /// been given the new position.
        /// </summary>
        public delegate void PWExLineMovedDelegate();
        /// <summary>
        /// Holds one viewer per screen key. GetInstance fills it on first request and only ever
        /// adds entries.
        /// </summary>
        protected static Dictionary<string, USPWExHalfViewer> instance = new Dictionary<string, USPWExHalfViewer>();
        public USPWExHalfViewer.AddBloodDiameterDelegate AddBloodDiameterEventHandler;

        public USPWExHalfViewer.PWExLineMovedDelegate OnPWExLineMovedEventHandler;

        /// <summary>
        /// Press point of the last path_MouseDown while not live; startPoint holds the same point
        /// as the first vertex of a freehand trace.
        /// </summary>
        private Point SelectedPoint;
        /// <summary>
        /// Last position seen while tracing, used to skip mouse-move events that did not change
        /// position.
        /// </summary>
        private Point lastPosition;
        private Point startPoint;
        /// <summary>
        /// Where a press on empty measure canvas began; path_MouseUp compares it with the release
        /// point to decide on a swipe.
        /// </summary>
        private Point slidestartPoint;
        /// <summary>
        /// Set only when the press hit no mark, and cleared once the release has been judged as a
        /// swipe or not.
        /// </summary>
        private bool isSliding;
        /// <summary>
        /// Most recent PW frame, stored by SetRawImage. GetPWCurveImage, waveTwoCycles, the vessel
        /// methods and UpdateCorrectingAngle read their geometry and wave data from it.
        /// </summary>
        private SUSPWExImage PWImage;

        #region PW成员
        /// <summary>
        /// Scan line index and gate start and end, in raw line and sample units. DrawContainerLine
        /// copies them from the last frame, and UpdateCorrectingAngle reuses them to place the
        /// angle line.
        /// </summary>
        private int linePos;
        private int sampleStart;
        private int sampleEnd;
        /// <summary>
        /// Drag flags. IsMouseDown serves both the CanvasLineImage handlers and the measure-canvas
        /// handlers; MovePointIsMouseDown serves only the gate drag on CanvasImage.
        /// </summary>
        private bool IsMouseDown;
        private bool MovePointIsMouseDown;
        private Point mousePoint;
        private Point MovePointmousePoint;
        private List<Point> pointList = new List<Point>();
        /// <summary>
        /// Element that received the current press; the move handlers reposition it with
        /// Canvas.SetLeft and SetTop.
        /// </summary>
        private object mouseCtrl = null;
        private double oldScale;
        private int steer;
        /// <summary>
        /// Correction angle that MovePoint_MouseMove uses when redrawing the angle line;
        /// DrawContainerLine uses the frame's own rawPW.angle instead.
        /// </summary>
        private int angle = 0;
        /// <summary>
        /// Starts at -1, so the first frame's focus differs from this cache and triggers a focus
        /// ruler redraw.
        /// </summary>
        private double oldFocus = -1;
        private Image FirstPoint = new Image();
        private Image SecondPoint = new Image();
        private List<Line> lines = new List<Line>();
        /// <summary>
        /// Five overlay lines, added to CanvasImage once in the constructor and afterwards only
        /// moved: the scan-line segments above and below the gate, the two gate brackets and the
        /// correction-angle line.
        /// </summary>
        private Line MoveLineUp = new Line() { Stroke = System.Windows.Media.Brushes.Lime, StrokeThickness = 1 };
        private Line MoveLineDown = new Line() { Stroke = System.Windows.Media.Brushes.Lime, StrokeThickness = 1 };
        private Line containerLineUp = new Line() { Stroke = System.Windows.Media.Brushes.Lime, StrokeThickness = 1 };
        private Line containerLineDown = new Line() { Stroke = System.Windows.Media.Brushes.Lime, StrokeThickness = 1 };
        private Line angleLine = new Line() { Stroke = System.Windows.Media.Brushes.Lime, StrokeThickness = 1 };
        /// <summary>
        /// Raw image grid used to clamp the gate drag. X stays in 0..lineCount-1 and Y in
        /// 10..sampleCount-10, which is 10..502 with these values.
        /// </summary>
        private int lineCount = 128;
        private int sampleCount = 512;
        /// <summary>
        /// Buffer of 512 samples by lineCount lines at 4 bytes each, 512*128*4 = 262144 bytes;
        /// UpdateCount reallocates it at index 0.
        /// </summary>
        private byte[] rectangelimage = new byte[(512 * 128 * 4)];
        private int SelectedLine;

        #region 波形图辅助判断缓冲区
        /// <summary>
        /// Last baseline index, PRF, transmit frequency and correction angle seen by DrawWaveTick;
        /// the ruler is rebuilt only when one of them differs. PRF starts at -1, so the first frame
        /// rebuilds it.
        /// </summary>
        private int old_BaseLineIndex = 2;
        private int old_rawPW_PRF = -1;
        private double old_rawPW_f0 = -1;//发射频率变化时擦除旧波形
        private int old_rawPW_angle = -1;//校正角度变化时擦除旧波形
        #endregion

        /// <summary>
        /// Probe line position, gate start and volume, read at press time in MovePoint_MouseDown.
        /// Drag deltas are added to these base values rather than accumulated per event.
        /// </summary>
        protected int nSteer;
        protected int nLinePos;
        protected int nStartPoint;
        protected int nVolume;
        /// <summary>
        /// Mouse position at press and at release on the measure canvas.
        /// </summary>
        private Point mousePointColor;
        /// <summary>
        /// One-based index of the frame shown, set by UpdateCount.
        /// </summary>
        private int CurrentImageIndex = 0;//图片序号
        /// <summary>
        /// Auto-repeat timer for the nudge buttons; btnMoves_PreviewMouseLeftButtonDown replaces it
        /// with a new timer on each press.
        /// </summary>
        private DispatcherTimer timerMoveMeasure = new DispatcherTimer();
        #endregion
        /// <summary>
        /// Returns the mapper from USDSCor.GetInstance after sizing its destination to imageView.
        /// An unset, NaN or non-positive size leaves the earlier destination size in place. Every
        /// read calls SetDestSize again, so geometry computed in a method uses the size current at
        /// that read.
        /// </summary>
        public OldUSKit.USDSC.USDSCor PWDsc
        {
            get
            {
                double Width = this.imageView.Width;
                double Height = this.imageView.Height;
                USDSCor dsc = USDSCor.GetInstance();
                if (Width <= 0 || Height <= 0 || double.IsNaN(Width) || double.IsNaN(Height))
                {
                    return dsc;
                }
                dsc.SetDestSize(Width, Height);
                return dsc;
            }
        }

        /// <summary>
        /// Creates the viewer for a key on first request and returns that same viewer afterwards.
        /// Only the key "LeftScreen" marks the viewer as the left side, a flag MovePoint_MouseDown
        /// copies to USBBImageFactory.
        /// </summary>
        public static USPWExHalfViewer GetInstance(string key)
        {
            if (!instance.ContainsKey(key))
            {
                USPWExHalfViewer viewer = new USPWExHalfViewer();
                viewer.IsleftSide = key == "LeftScreen";
                instance.Add(key, viewer);
            }
            return instance[key];
        }

        /// <summary>
        /// Private, so creation goes through GetInstance. Wires the biopsy flip callback and binds
        /// the patient labels and info panels to Patient and Preset. Then adds the five overlay
        /// lines, hooks the gate-drag handlers, and gives the measure canvas and move grid to the
        /// base class.
        /// </summary>
        private USPWExHalfViewer()
        {
            this.InitializeComponent();
            Model.Biopsy.GetInstance().UpdateViewer += UpdateBiopsy;
            UserIdLabel.SetBinding(Label.ContentProperty, new Binding("UserId") { Source = Patient.GetInstance() });
            UserNameLabel.SetBinding(Label.ContentProperty, new Binding("Name") { Source = Patient.GetInstance() });
            GenderLabel.SetBinding(Label.ContentProperty, new Binding("Gender") { Source = Patient.GetInstance() });
            AgeLabel.SetBinding(Label.ContentProperty, new Binding("Age") { Source = Patient.GetInstance() });
            PatientStackpanel.SetBinding(VisibilityProperty, new Binding("PatientVisible") { Source = Preset.GetInstance() });
            InfoStackpanel.SetBinding(VisibilityProperty, new Binding("InfoVisible") { Source = Preset.GetInstance() });
            InfoStackpanel.SetBinding(OpacityProperty, new Binding("StackpanelOpacity") { Source = Preset.GetInstance() });
            this.StateLabel.Content = Properties.Resources.StateLive;
            // The Contains checks keep each overlay line from being added twice; later drawing
            // only changes their coordinates.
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
            // Gate dragging uses CanvasImage's own mouse events; the measure canvas has separate
            // path_ handlers.
            this.CanvasImage.MouseDown += MovePoint_MouseDown;
            this.CanvasImage.MouseMove += MovePoint_MouseMove;
            this.CanvasImage.MouseUp += MovePoint_MouseUp;
          


            // Base-class members that the measurement code draws into.
            this.MeasureCanvas = MeasureCanvasView;
            this.MeasureMoveGrid = gridMoves;
        }

        /// <summary>
        /// Applies Biopsy's flip flags as ScaleTransforms centred on BaseSizeCanvas, so the image,
        /// the green-point layer and the overlay canvas flip in place around their middle. The
        /// ruler canvas is flipped only vertically: a horizontal flip alone gives it an identity
        /// transform, and both flags together give it only the vertical flip.
        /// </summary>
        private void UpdateBiopsy()
        {
            if (!Model.Biopsy.GetInstance().HorizontalRevert && Model.Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform scale = new ScaleTransform(1, -1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                this.imageView.RenderTransform = scale;
                this.GreenPointCanvas.RenderTransform = scale;
                this.CanvasImage.RenderTransform = scale;
                ScaleTransform scaleRuler = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                this.CanvasRuler.RenderTransform = scaleRuler;
            }
            else if (Model.Biopsy.GetInstance().HorizontalRevert && !Model.Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform scale = new ScaleTransform(-1, 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                this.imageView.RenderTransform = scale;
                this.GreenPointCanvas.RenderTransform = scale;
                this.CanvasImage.RenderTransform = scale;
                ScaleTransform scaleRuler = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                this.CanvasRuler.RenderTransform = scaleRuler;
            }
            else if (Model.Biopsy.GetInstance().HorizontalRevert && Model.Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform scale = new ScaleTransform(-1, -1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                this.imageView.RenderTransform = scale;
                this.GreenPointCanvas.RenderTransform = scale;
                this.CanvasImage.RenderTransform = scale;
                ScaleTransform scaleRuler = new ScaleTransform(1, -1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                this.CanvasRuler.RenderTransform = scaleRuler;
            }
            else if (!Model.Biopsy.GetInstance().HorizontalRevert && !Model.Biopsy.GetInstance().VerticalRevert)
            {
                ScaleTransform scale = new ScaleTransform(1, 1, BaseSizeCanvas.ActualWidth / 2, BaseSizeCanvas.ActualHeight / 2);
                this.imageView.RenderTransform = scale;
                this.GreenPointCanvas.RenderTransform = scale;
                this.CanvasImage.RenderTransform = scale;
                ScaleTransform scaleRuler = new ScaleTransform(1, 1, CanvasRuler.ActualWidth / 2, CanvasRuler.ActualHeight / 2);
                this.CanvasRuler.RenderTransform = scaleRuler;
            }
        }

        /// <summary>
        /// Shows the one-based frame position; for example, index 0 of 10 shows "1/10". Index 0
        /// also replaces rectangelimage with a zeroed buffer of 512*lineCount*4 bytes.
        /// </summary>
        public override void UpdateCount(int index, int count)
        {
            if (index == 0)
            {
                rectangelimage = new byte[(512 * lineCount * 4)];
            }
            int current = index + 1;
            CurrentImageIndex = current;
            ImageCountLabel.Content = current.ToString() + "/" + count.ToString();
        }

        /// <summary>
        /// Maps the viewer state to the state label and puts the measure canvas above the image (z
        /// 100) or below it (z -100). Unknown means a saved image and returns early. Live clears
        /// the mark group and the measure canvas. Any state other than Freeze and Live is labelled
        /// as replay.
        /// </summary>
        public override void UpdateState(ViewerState freeze)
        {
            if (freeze == ViewerState.Unknown)
            {
                Panel.SetZIndex(MeasureCanvasView, 100);
                this.StateLabel.Content = Properties.Resources.SavedImage;
                return;
            }
            if (freeze == ViewerState.Live)
            {
                Panel.SetZIndex(MeasureCanvasView, -100);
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
                MarkView.TheMarkGroup = null;
                Clear(MeasureCanvasView);
                this.StateLabel.Content = Properties.Resources.StateLive;
            }
            else
            {
                this.StateLabel.Content = Properties.Resources.StateReplay;
            }
        }
        
        /// <summary>
        /// Shows one PW frame. Frames of other types are ignored. The spectral wave for the preset
        /// baseline goes into WaveImage, then the overlay is refreshed, and the scale mark or focus
        /// ruler is redrawn only when the mapper's scale index or focus has changed. An exception
        /// in either stage ends the update quietly, so a failed wave update also skips the overlay.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public async override void SetRawImage(EVRELIORawImage rawImage)
        {
            //线程等待
            // Waits off the UI thread until the ruler canvas has a width, because the scale
            // drawing below depends on it; the rest resumes on the UI thread.
            await Task.Run(ho);

            // The type check runs after the wait, so a frame of another type still waits for the
            // ruler before being dropped.
            if (!(rawImage is SUSPWExImage))
            {
                return;
            }
            // BaseLineIndex picks which wave bitmap variant to show; the same value goes to the
            // bitmap conversion of imageView's source below.
            int BaseLineIndex = Preset.GetInstance().BaseLineIndex;
            int SIndex = Preset.GetInstance().SelectIndex;

            SUSPWExImage pwImage = rawImage as SUSPWExImage;
            this.PWImage = pwImage;
            int SampleCount = pwImage.SampleCount;
            steer = pwImage.rawPW.steerDegree;
            try
            {
                Surface2D wave2d = new Surface2D(pwImage.rawPW.GetWaveBitmap(BaseLineIndex).Clone());
                // A missing WaveImage ends the update before the overlay is drawn.
                if (this.WaveImage == null)
                {
                    return;
                }
                // The first frame creates the bitmap source. Later frames write pixels into the
                // existing source as a WriteableBitmap, so the Source object stays the same.
                if (this.WaveImage.Source == null)
                {
                    this.WaveImage.Source = await wave2d.GetBmpSource();
                }
                else
                {
                   await wave2d.WritePixels(this.WaveImage.Source as WriteableBitmap);
                }
              
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                //刷新扫描线
                DrawContainerLine(PWImage);
                //刷新取样门
                Image nimg = await Surface2D.BitmapSourceToBitmap(imageView.Source as BitmapSource, BaseLineIndex, SIndex);
                // oldScale starts at 0, so the first frame with a non-zero scale index redraws the
                // scale mark. This step reads MarkView.TheMarkGroup, which UpdateState sets to
                // null on Live; an exception here is caught below and also skips the focus redraw.
                if (oldScale != PWDsc.M_scaleIndex)
                {
                    oldScale = PWDsc.M_scaleIndex;
                    USScale scale = (USScale)this.MarkView.TheMarkGroup.getScaleMark();
                    if (scale != null)
                    {
                        scale.Draw(this.MeasureCanvasView, null);
                    }
                }
                //刷新比例尺
                //scale focus
                if (oldFocus != PWDsc.M_dbFocusInch)
                {
                    //焦点信息更新
                    oldFocus = PWDsc.M_dbFocusInch;
                    // AdaptFocus is multiplied by 1000 before drawing, the same order as the
                    // default 1000 that USViewer_Loaded draws.
                    double[] temp = new double[1] { 1000 * rawImage.RawHeader.AdaptFocus };
                    USScaleView.DrawScaleFocus(CanvasRuler, temp, PWDsc.M_dbScalePixel, Brushes.White);
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// The wait at the start of SetRawImage, run on a worker thread: returns once CanvasRuler
        /// has a width, sleeping 1 ms between checks.
        /// </summary>
        private void ho()
        {
            // Polls with no timeout. If CanvasRuler never gets a width, for example while
            // collapsed, this worker keeps looping and SetRawImage does not continue.
            while (true)
            {
                if (CanvasRuler.ActualWidth > 0)
                {
                    return;
                }
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// Places the overlay for a frame from its raw geometry: the scan line split into a segment
        /// above the gate and one below it, two short brackets across the gate ends, and the
        /// correction-angle line at the gate centre. Also refreshes the wave rulers through
        /// DrawWaveTick, and copies linePos, steer and the gate ends into fields for later
        /// handlers.
        /// </summary>
        private void DrawContainerLine(SUSPWExImage currentPWImage)
        {
            DrawWaveTick(this.WaveCanvas, currentPWImage);
            USDSCor pwdsc = this.PWDsc;
            linePos = currentPWImage.rawPW.linePos;
            int lineHeight = currentPWImage.SampleCount;
            steer = currentPWImage.rawPW.steerDegree;
            sampleStart = currentPWImage.rawPW.sampleStart;
            sampleEnd = currentPWImage.rawPW.sampleEnd;

            // Points are in raw units, with X a line index and Y a sample index; SteerDscMap turns
            // them into screen coordinates along the steered line.
            USPoint linePoinetStart = new USPoint(linePos, 0);
            USPoint linePoinetEnd = new USPoint(linePos, lineHeight);
            USPoint sampleStratPoin = new USPoint(linePos, sampleStart);
            USPoint sampleEndPoin = new USPoint(linePos, sampleEnd);

            USPoint popStart = pwdsc.SteerDscMap(linePoinetStart, steer);
            USPoint popEnd = pwdsc.SteerDscMap(linePoinetEnd, steer);
            USPoint sampleStratPoinPos = pwdsc.SteerDscMap(sampleStratPoin, steer);
            USPoint sampleEndPoinPos = pwdsc.SteerDscMap(sampleEndPoin, steer);

            // MoveLineUp runs from the line top to the gate start and MoveLineDown from the gate
            // end to the line bottom, leaving the gate itself as a gap.
            MoveLineUp.X1 = popStart.X;
            MoveLineUp.Y1 = popStart.Y;
            MoveLineUp.X2 = sampleStratPoinPos.X;
            MoveLineUp.Y2 = sampleStratPoinPos.Y;

            MoveLineDown.X1 = sampleEndPoinPos.X;
            MoveLineDown.Y1 = sampleEndPoinPos.Y;
            MoveLineDown.X2 = popEnd.X;
            MoveLineDown.Y2 = popEnd.Y;

            // Brackets span 4 lines on each side of the scan line; linePos 64 gives 60..68. They
            // are mapped unsteered, then rotated by steer about the line top so they tilt with the
            // steered line.
            USPoint containerUpLeftPos = new USPoint(linePos - 4, sampleStart);
            USPoint containerUpRightPos = new USPoint(linePos + 4, sampleStart);
            USPoint containerDownLeftPos = new USPoint(linePos - 4, sampleEnd);
            USPoint containerDownRightPos = new USPoint(linePos + 4, sampleEnd);

            USPoint ContainerUpLeft = pwdsc.SteerDscMap(containerUpLeftPos, 0);
            USPoint ContainerUpRight = pwdsc.SteerDscMap(containerUpRightPos, 0);
            USPoint ContainerDownLeft = pwdsc.SteerDscMap(containerDownLeftPos, 0);
            USPoint ContainerDownRight = pwdsc.SteerDscMap(containerDownRightPos, 0);

            ContainerUpLeft = rotatePoint(ContainerUpLeft, steer, popStart);
            ContainerUpRight = rotatePoint(ContainerUpRight, steer, popStart);
            ContainerDownLeft = rotatePoint(ContainerDownLeft, steer, popStart);
            ContainerDownRight = rotatePoint(ContainerDownRight, steer, popStart);


            containerLineUp.X1 = ContainerUpLeft.X;
            containerLineUp.Y1 = ContainerUpLeft.Y;
            containerLineUp.X2 = ContainerUpRight.X;
            containerLineUp.Y2 = ContainerUpRight.Y;
            containerLineDown.X1 = ContainerDownLeft.X;
            containerLineDown.Y1 = ContainerDownLeft.Y;
            containerLineDown.X2 = ContainerDownRight.X;
            containerLineDown.Y2 = ContainerDownRight.Y;

            // A zero angle collapses the angle line to the point 0,0 instead of removing it.
            // Otherwise a segment of ±32 samples around the gate middle is mapped along the
            // steered line and rotated by the angle about its centre; gate 200..220 centres on 210
            // and spans 178..242.
            int angle = currentPWImage.rawPW.angle;
            if (angle != 0)
            {
                USPoint angleCenterPos = new USPoint(linePos, (sampleStart + sampleEnd) / 2f);
                USPoint angleUpPoint = new USPoint(angleCenterPos.X, angleCenterPos.Y - 32);
                USPoint angleDownPos = new USPoint(angleCenterPos.X, angleCenterPos.Y + 32);
                USPoint angleCenter = pwdsc.SteerDscMap(angleCenterPos, steer);
                USPoint angleTop = pwdsc.SteerDscMap(angleUpPoint, steer);
                USPoint angleButton = pwdsc.SteerDscMap(angleDownPos, steer);
                angleTop = rotatePoint(angleTop, angle, angleCenter);
                angleButton = rotatePoint(angleButton, angle, angleCenter);

                angleLine.X1 = angleTop.X;
                angleLine.Y1 = angleTop.Y;
                angleLine.X2 = angleButton.X;
                angleLine.Y2 = angleButton.Y;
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
        /// Rotates point about ptOrigin by degree with the standard rotation matrix. Because screen
        /// Y points down, a positive angle turns clockwise on screen: (10,0) about (0,0) by 90
        /// gives (0,10), below the origin.
        /// </summary>
        private USPoint rotatePoint(USPoint point, double degree, USPoint ptOrigin)
        {
            USPoint changedPoint = new USPoint();
            double wt = point.X - ptOrigin.X;

            double ht = point.Y - ptOrigin.Y;

            double radian = (double)(degree / 180.0 * Math.PI);
            double twt = (double)(Math.Cos(radian) * wt - Math.Sin(radian) * ht);

            double tht = (double)(Math.Sin(radian) * wt + Math.Cos(radian) * ht);

            changedPoint.X = twt + ptOrigin.X;
            changedPoint.Y = tht + ptOrigin.Y;

            return changedPoint;


        }

        /// <summary>
        /// On the first press, adds the six caliper lines and the two handle images, each handle
        /// placed 15 px up and left of the press, then starts dragging the pressed element. It
        /// needs lines to hold at least six entries. It unsubscribes itself, so later presses do
        /// not run it again.
        /// </summary>
        private void CanvasLineImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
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
            this.CanvasLineImage.MouseDown -= CanvasLineImage_MouseDown;
        }
        /// <summary>
        /// Drags the pressed element with the cursor clamped inside CanvasLineImage, then spreads
        /// the six yellow lines evenly from FirstPoint to SecondPoint. With handles at left 100 and
        /// 350, span is 50 and lines fall at x 115, 165, ..., 365; the +15 undoes the handle
        /// offset.
        /// </summary>
        private void CanvasLineImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point posInCanvas = e.GetPosition(CanvasLineImage);
                if (posInCanvas.X < 0)
                {
                    posInCanvas.X = 0;
                }
                posInCanvas.X = posInCanvas.X < 0 ? 0 : posInCanvas.X;
                posInCanvas.X = posInCanvas.X > CanvasLineImage.ActualWidth ? CanvasLineImage.ActualWidth : posInCanvas.X;
                posInCanvas.Y = posInCanvas.Y < 0 ? 0 : posInCanvas.Y;
                posInCanvas.Y = posInCanvas.Y > CanvasLineImage.ActualHeight ? CanvasLineImage.ActualHeight : posInCanvas.Y;
                posInCanvas.X = posInCanvas.X < 0 ? 0 : posInCanvas.X;
                // New left is the cursor minus its old offset from the element's left, so the grab
                // point stays under the cursor.
                Canvas.SetLeft((UIElement)mouseCtrl, posInCanvas.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, posInCanvas.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));
                mousePoint = posInCanvas;
                double span = (Canvas.GetLeft(SecondPoint) - Canvas.GetLeft(FirstPoint)) / 5d;
                for (int i = 0; i < 6; i++)
                {
                    lines[i].Stroke = Brushes.Yellow;
                    lines[i].StrokeThickness = 2d;
                    lines[i].X1 = Canvas.GetLeft(FirstPoint) + (double)i * span + 15;
                    lines[i].X2 = Canvas.GetLeft(FirstPoint) + (double)i * span + 15;
                    lines[i].Y1 = 0.0d;
                    lines[i].Y2 = CanvasLineImage.ActualHeight;
                }
            }
        }

        /// <summary>
        /// Ends the caliper drag; the lines keep their last positions.
        /// </summary>
        private void CanvasLineImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                IsMouseDown = false;
            }
        }
        /// <summary>
        /// Starts a gate drag. Records where the press landed and reads the probe's current line
        /// position, gate start and volume; MovePoint_MouseMove uses these as the base for every
        /// move until release.
        /// </summary>
        private void MovePoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            USBBImageFactory.GetInstance().IsLeft = this.IsleftSide;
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
        /// While the button is held, turns the distance from the press into a new probe line
        /// position and gate start and sends them to OperateProbe. The overlay is then redrawn from
        /// what the probe returns, so the drawn gate shows the returned values, not the requested
        /// ones. Ends by raising OnPWExLineMovedEventHandler.
        /// </summary>
        private void MovePoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (MovePointIsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point posInCanvas = e.GetPosition(CanvasImage);

                // Moves the pressed element so its top-left sits 15 px up and left of the cursor.
                Canvas.SetLeft((UIElement)mouseCtrl, posInCanvas.X - 15);
                Canvas.SetTop((UIElement)mouseCtrl, posInCanvas.Y - 15);

                #region 取样门移动坐标计算
                USDSCor current_pwDsc = this.PWDsc;
                USPoint start = new USPoint(posInCanvas.X, posInCanvas.Y);
                USPoint dscStart = current_pwDsc.ReDSCMap(start);
                dscStart.X = (int)(dscStart.X + 0.5);
                if (dscStart.X < 0)
                {
                    dscStart.X = 0;
                }
                else if (dscStart.X > lineCount - 1)
                {
                    dscStart.X = lineCount - 1;
                }
                if (dscStart.Y < 10)
                {
                    dscStart.Y = 10;
                }
                else if (dscStart.Y > sampleCount - 10)
                {
                    dscStart.Y = sampleCount - 10;
                }
                int nX = (int)dscStart.X;
                double nY = (int)dscStart.Y;

                #endregion
                SelectedLine = nX;
                USPoint posUp = new USPoint(nX, 0);
                USPoint posDown = new USPoint(nX, sampleCount);
                USPoint sample = new USPoint(nX, nY);
                USPoint pointStartLeft = new USPoint(nX - 5, (int)(sampleCount / 2));
                USPoint pointStartRight = new USPoint(nX + 5, (int)(sampleCount / 2));
                USPoint pointStartCenter = new USPoint(nX, (int)(sampleCount / 2));
                USPoint pointEndLeft = new USPoint(nX - 5, (int)(sampleCount / 2) + 10);
                USPoint pointEndRight = new USPoint(nX + 5, (int)(sampleCount / 2) + 10);
                USPoint pointEndCenter = new USPoint(nX, (int)(sampleCount / 2) + 10);
                current_pwDsc.DscMap(posUp);
                current_pwDsc.DscMap(posDown);
                current_pwDsc.DscMap(sample);
                current_pwDsc.DscMap(pointStartLeft);
                current_pwDsc.DscMap(pointStartRight);
                current_pwDsc.DscMap(pointStartCenter);
                current_pwDsc.DscMap(pointEndLeft);
                current_pwDsc.DscMap(pointEndRight);
                current_pwDsc.DscMap(pointEndCenter);
                #region 指示线坐标计算
                USPoint start_real = new USPoint(MovePointmousePoint.X, MovePointmousePoint.Y);
                USPoint start_status = current_pwDsc.SteerDscMap(start_real, nSteer);
                USPoint end_real = new USPoint(posInCanvas.X, posInCanvas.Y);
                USPoint end_status = current_pwDsc.SteerDscMap(end_real, nSteer);
                int deltaX = (int)(posInCanvas.X - MovePointmousePoint.X) / 2;
                int deltaY = (int)(posInCanvas.Y - MovePointmousePoint.Y);
                USDSCor current_status_pwDsc = this.PWDsc;

                int linePos_new = nLinePos + deltaX;
                //挪动的时候判断边界
                USPoint pointLeft = current_status_pwDsc.ReDSCMap(new USPoint(0, 0));
                USPoint pointRight = current_status_pwDsc.ReDSCMap(new USPoint(this.imageView.ActualWidth, 0));
                if (linePos_new < pointLeft.X)
                    linePos_new = (int)(pointLeft.X);
                if (linePos_new > pointRight.X)
                    linePos_new = (int)(pointRight.X);
                int startPoint_new = nStartPoint + deltaY;
                // The returned line index and gate start and end, not the requested values, drive
                // all of the redraw below.
                int linenos = OperateProbe.SetBDLinePos(linePos_new);
                var ret = OperateProbe.SetBDStartPoint(startPoint_new);
                int ssPoint = ret.Item1;
                int eePoint = ret.Item2;
                USPoint posUp_pw = new USPoint(linenos, 0);
                USPoint posDown_pw = new USPoint(linenos, sampleCount);
                USPoint posUp_pw_1 = new USPoint(linenos, ssPoint);
                USPoint posDown_pw_1 = new USPoint(linenos, eePoint);
                USPoint start_upGait = current_status_pwDsc.SteerDscMap(posUp_pw, steer);
                USPoint start_downGait = current_status_pwDsc.SteerDscMap(posDown_pw, steer);
                USPoint start_upGait_center = current_status_pwDsc.SteerDscMap(posUp_pw_1, steer);
                USPoint start_downGait_center = current_status_pwDsc.SteerDscMap(posDown_pw_1, steer);

                MoveLineUp.X1 = start_upGait.X;
                MoveLineUp.Y1 = start_upGait.Y;
                MoveLineUp.X2 = start_upGait_center.X;
                MoveLineUp.Y2 = start_upGait_center.Y;
                MoveLineDown.X1 = start_downGait_center.X;
                MoveLineDown.Y1 = start_downGait_center.Y;
                MoveLineDown.X2 = start_downGait.X;
                MoveLineDown.Y2 = start_downGait.Y;
                // Same bracket construction as DrawContainerLine: ±4 lines, mapped unsteered, then
                // rotated by steer about the line top.
                USPoint containerUpLeftPos = new USPoint(linenos - 4, ssPoint);
                USPoint containerUpRightPos = new USPoint(linenos + 4, ssPoint);
                USPoint containerDownLeftPos = new USPoint(linenos - 4, eePoint);
                USPoint containerDownRightPos = new USPoint(linenos + 4, eePoint);

                USPoint ContainerUpLeft = current_status_pwDsc.SteerDscMap(containerUpLeftPos, 0);
                USPoint ContainerUpRight = current_status_pwDsc.SteerDscMap(containerUpRightPos, 0);
                USPoint ContainerDownLeft = current_status_pwDsc.SteerDscMap(containerDownLeftPos, 0);
                USPoint ContainerDownRight = current_status_pwDsc.SteerDscMap(containerDownRightPos, 0);

                ContainerUpLeft = rotatePoint(ContainerUpLeft, steer, start_upGait);
                ContainerUpRight = rotatePoint(ContainerUpRight, steer, start_upGait);
                ContainerDownLeft = rotatePoint(ContainerDownLeft, steer, start_upGait);
                ContainerDownRight = rotatePoint(ContainerDownRight, steer, start_upGait);
                containerLineUp.X1 = ContainerUpLeft.X;
                containerLineUp.Y1 = ContainerUpLeft.Y;
                containerLineUp.X2 = ContainerUpRight.X;
                containerLineUp.Y2 = ContainerUpRight.Y;
                containerLineDown.X1 = ContainerDownLeft.X;
                containerLineDown.Y1 = ContainerDownLeft.Y;
                containerLineDown.X2 = ContainerDownRight.X;
                containerLineDown.Y2 = ContainerDownRight.Y;

                // Uses the field angle, not the frame's rawPW.angle, so during a drag the angle
                // line follows whatever that field holds.
                if (angle != 0)
                {
                    USPoint angleCenterPos = new USPoint(linenos, (ssPoint + eePoint) / 2f);
                    USPoint angleUpPoint = new USPoint(angleCenterPos.X, angleCenterPos.Y - 32);
                    USPoint angleDownPos = new USPoint(angleCenterPos.X, angleCenterPos.Y + 32);
                    USPoint angleCenter = current_status_pwDsc.SteerDscMap(angleCenterPos, steer);
                    USPoint angleTop = current_status_pwDsc.SteerDscMap(angleUpPoint, steer);
                    USPoint angleButton = current_status_pwDsc.SteerDscMap(angleDownPos, steer);
                    angleTop = rotatePoint(angleTop, angle, angleCenter);
                    angleButton = rotatePoint(angleButton, angle, angleCenter);
                    angleLine.X1 = angleTop.X;
                    angleLine.Y1 = angleTop.Y;
                    angleLine.X2 = angleButton.X;
                    angleLine.Y2 = angleButton.Y;
                }
                else
                {
                    angleLine.X1 = 0;
                    angleLine.Y1 = 0;
                    angleLine.X2 = 0;
                    angleLine.Y2 = 0;
                }
                // Listeners run after every move step, not only at release.
                if (this.OnPWExLineMovedEventHandler != null)
                {
                    OnPWExLineMovedEventHandler();
                }
                #endregion
            }
        }
        private void MovePoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MovePointIsMouseDown)
            {
                MovePointIsMouseDown = false;
            }
        }
        /// <summary>
        /// Runs on load. Pins the nudge grid near the bottom-right corner: 800 px wide with a 100
        /// px grid gives left 700 - 130 = 570. Sizes WaveImage to leave room for the velocity ruler
        /// and draws a default focus ruler. Replays a frame if the base class flagged one for
        /// reload, then redraws the marks.
        /// </summary>
        private void USViewer_Loaded(object sender, RoutedEventArgs e)
        {
            Canvas.SetLeft(gridMoves, this.ActualWidth * 7 / 8 - 1.3 * (gridMoves.Width));
            Canvas.SetTop(gridMoves, this.ActualHeight * 7 / 8 - 1.3 * (gridMoves.Height));
            //波形图
            WaveImage.Width = WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            //标尺
            double[] temp = new double[1] { 1000 };
            USScaleView.DrawScaleFocus(CanvasRuler, temp, PWDsc.M_dbScalePixel, Brushes.White);

            // NeedReloadImage is cleared before the replay, so the stored frame is shown once per
            // load.
            if (NeedReloadImage)
            {
                NeedReloadImage = false;
                if (generalImage != null)
                {
                    try
                    {
                        this.SetRawImage(generalImage);
                    }
                    catch (Exception)
                    {

                    }

                }
            }
            ((USMark)this.MarkView)?.Draw(MeasureCanvasView, null);
        }

        /// <summary>
        /// Rebuilds the velocity ruler and time ticks on canvas, but only when the baseline, PRF,
        /// transmit frequency or correction angle changed since the last call. The velocity range
        /// is v = c*PRF/(4*f0*cos angle) with c = 154000 cm/s. PRF 4000, f0 5 MHz and angle 0 give
        /// 154000*4000/(4*5e6) = 30.8 cm/s.
        /// </summary>
        private void DrawWaveTick(Canvas canvas, SUSPWExImage pwImage)
        {
            if (old_BaseLineIndex != pwImage.BaseLineIndex || old_rawPW_PRF != pwImage.rawPW.PRF || old_rawPW_f0 != pwImage.rawPW.f0 || old_rawPW_angle != pwImage.rawPW.angle)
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
            // Clears every child of the canvas, so nothing else can be kept on WaveCanvas across a
            // rebuild.
            canvas.Children.Clear();
            double PRF = pwImage.rawPW.PRF;
            // f0 is multiplied by 10^6 here, so rawPW.f0 is taken to be in MHz.
            double f0 = pwImage.rawPW.f0 * Math.Pow(10, 6);
            double to = 154000;//组织声速
            // An angle near ±90 drives the cosine toward 0 and v toward very large values.
            double angle = Math.Cos(pwImage.rawPW.angle / 180f * Math.PI);
            double v = (to * PRF) / (4 * f0 * angle);
            int waveWidth = pwImage.rawPW.GetWaveBitmap(pwImage.BaseLineIndex).PixelWidth;
            int width = (int)WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            int height = (int)WaveCanvas.ActualHeight;

            Line lineV = new Line();
            lineV.X1 = 0;
            lineV.X2 = width + 40;
            // The baseline sits BaseLineIndex quarters of the height down: index 2 is the middle,
            // index 1 a quarter from the top.
            lineV.Y1 = height * pwImage.BaseLineIndex / 4f;
            lineV.Y2 = height * pwImage.BaseLineIndex / 4f;
            lineV.Stroke = Brushes.White;
            lineV.StrokeThickness = 2;
            canvas.Children.Add(lineV);

            Label lblUnit = new Label();
            lblUnit.FontWeight = FontWeights.Light;
            lblUnit.FontSize = 14;
            lblUnit.Content = "cm/s";
            lblUnit.Foreground = Brushes.White;
            Canvas.SetTop(lblUnit, height * pwImage.BaseLineIndex / 4f - 24);
            Canvas.SetLeft(lblUnit, width + 40);
            canvas.Children.Add(lblUnit);

            //刻度数值换算
            double wid = height / 2d;
            double length = v;
            #region 自动调节刻度间距
            // max is pixels per cm/s, so that v spans half the canvas height; height 400 and v
            // 30.8 give 200/30.8 ≈ 6.5 px per cm/s.
            double max = wid / length;
            double labelStep = 10;
            double interval = 5;
            // Picks the first label step that fits into v at most 3 times, and its minor tick
            // spacing from spans. v 30.8 fails 5 (6.2) and 10 (3.08) and takes 20, so labels fall
            // every 20 and ticks every 10.
            double[] labelSteps = new double[] { 5, 10, 20, 50, 100, 200 };
            double[] spans = new double[] { 2.5, 5, 10, 10, 20, 50 };
            for (int i = 0; i < labelSteps.Length; i++)
            {
                labelStep = labelSteps[i];
                if (length / labelStep <= 3)
                {
                    interval = spans[i];
                    break;
                }
            }

            // Above 600, the label step is v rounded down to hundreds and ticks are a quarter of
            // that: v 750 labels every 700 and ticks every 175.
            if (length > 600)
            {
                labelStep = interval = ((int)length / 100) * 100;
                interval = interval / 4;
            }
            #endregion
            double x = width + 30;
            double y = (double)height * pwImage.BaseLineIndex / 4;
            // The ranges above and below the baseline scale with its position. With v 30.8 and
            // index 1, lengthUp = 30.8*0.25*2 = 15.4 and lengthDown = 46.2; index 2 gives 30.8
            // each way.
            double lengthUp = length * (pwImage.BaseLineIndex / (float)4) * 2;
            double lengthDown = length * (1 - pwImage.BaseLineIndex / (float)4) * 2;

            // Each step of this loop adds a minor tick above the baseline and its mirror below;
            // the next loop adds below-baseline ticks out to lengthDown.
            for (int i = 1; i <= lengthUp / interval; i++)
            {
                double offset = i * interval * max;
                Line lineTickUp = new Line();
                lineTickUp.X1 = x - 5;
                lineTickUp.X2 = x + 5;
                lineTickUp.Y1 = lineTickUp.Y2 = y - offset;
                lineTickUp.Stroke = Brushes.White;
                lineTickUp.StrokeThickness = 1;
                canvas.Children.Add(lineTickUp);
                Line lineTickDown = new Line();
                lineTickDown.X1 = x - 5;
                lineTickDown.X2 = x + 5;
                lineTickDown.Y1 = lineTickDown.Y2 = y + offset;
                lineTickDown.Stroke = Brushes.White;
                lineTickDown.StrokeThickness = 1;
                canvas.Children.Add(lineTickDown);
            }
            for (int i = 1; i <= lengthDown / interval; i++)
            {
                double offset = i * interval * max;
                Line lineTickDown = new Line();
                lineTickDown.X1 = x - 5;
                lineTickDown.X2 = x + 5;
                lineTickDown.Y1 = lineTickDown.Y2 = y + offset;
                lineTickDown.Stroke = Brushes.White;
                lineTickDown.StrokeThickness = 1;
                canvas.Children.Add(lineTickDown);
            }
            // Major ticks carry positive labels above the baseline and negative ones below; each
            // label is raised 14 px to centre it on its tick.
            for (int i = 1; i <= lengthUp / labelStep; i++)
            {
                double offset = i * labelStep * max;
                Line line = new Line();
                line.X1 = x - 10;
                line.X2 = x + 10;
                line.Y1 = line.Y2 = y - offset;
                line.Stroke = Brushes.White;
                line.StrokeThickness = 1;
                canvas.Children.Add(line);

                Label textTop = new Label();
                textTop.FontWeight = FontWeights.Light;
                textTop.FontSize = 14;
                textTop.Content = ((int)(i * labelStep)).ToString();
                textTop.Foreground = Brushes.White;
                Canvas.SetLeft(textTop, x + 20);
                Canvas.SetTop(textTop, y - offset - 14);
                canvas.Children.Add(textTop);
            }
            for (int i = 1; i <= lengthDown / labelStep; i++)
            {
                double offset = i * labelStep * max;
                Line line = new Line();
                line.X1 = x - 10;
                line.X2 = x + 10;
                line.Y1 = line.Y2 = y + offset;
                line.Stroke = Brushes.White;
                line.StrokeThickness = 1;
                canvas.Children.Add(line);
                Label textBottom = new Label();
                textBottom.FontWeight = FontWeights.Light;
                textBottom.FontSize = 14;
                textBottom.Content = ((int)(-i * labelStep)).ToString();
                textBottom.Foreground = Brushes.White;
                Canvas.SetLeft(textBottom, x + 20);
                Canvas.SetTop(textBottom, y + offset - 14);
                canvas.Children.Add(textBottom);
            }


            double sampleWindowWidth = width;
            double waveImageWidth = waveWidth;

            // Time ticks come every wavePRF/5 wave-bitmap columns, scaled to the display by
            // width/waveWidth and laid out from the right edge leftwards; every fifth tick is 20
            // px tall instead of 10. waveWidth 800, wavePRF 100 and width 1000 give 20 columns per
            // tick, 40 ticks and 25 px spacing.
            double wTimeScale = sampleWindowWidth / waveImageWidth;
            double slowTime = 5;
            double waveTimeSegment = pwImage.rawPW.wavePRF;
            double unitSegmentTimeInMs = (1.0 / slowTime) * waveTimeSegment;
            double timeTickSegmentCount = waveImageWidth / unitSegmentTimeInMs;

            Line timeLine = new Line();
            timeLine.X1 = 0;
            timeLine.X2 = width;
            timeLine.Y1 = timeLine.Y2 = height;
            timeLine.Stroke = Brushes.White;
            timeLine.StrokeThickness = 1;
            canvas.Children.Add(timeLine);

            for (int i = 0; i < timeTickSegmentCount; i++)
            {
                double x1 = width - i * unitSegmentTimeInMs * wTimeScale;
                double y1 = height;
                double x2 = x1;
                double y2 = y1 - 10;
                if (i % 5 == 0)
                {
                    y2 = y1 - 20;
                }

                Line timeTickLine = new Line();
                timeTickLine.X1 = x1;
                timeTickLine.X2 = x2;
                timeTickLine.Y1 = y1;
                timeTickLine.Y2 = y2;
                timeTickLine.Stroke = Brushes.White;
                timeTickLine.StrokeThickness = 1;
                canvas.Children.Add(timeTickLine);
            }
        }
        /// <summary>
        /// Handles presses on the measure canvas. When not live, it clears the trace buffer and
        /// deselects all marks. It then adds an anchor to the measure or annotation being created,
        /// or, if none is being created, hit-tests to show the nudge grid for a measure or select
        /// an annotation. A press that hits no mark also starts a possible swipe.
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
                    startPoint = new Point(mousePoint.X, mousePoint.Y);
                    ((USMark)this.MarkView).Deselect();
                    // Freehand traces are excluded here; their points are added while the mouse
                    // moves.
                    if (MarkView.CreatingMeasure != null && !((USMark)MarkView.CreatingMeasure).IsCreateYet() && !(MarkView.CreatingMeasure is USMeasureTrace))
                    {
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            ((USMark)this.MarkView.CreatingMeasure).AddAnchor((Point)mousePoint, "0");
                        }
                        else
                        {
                            ((USMark)this.MarkView.CreatingMeasure).AddAnchor((Point)mousePoint, "0");
                            // Once the measure has all its anchors it stops being the creating
                            // measure, and the nudge grid takes the viewer's visibility.
                            if (((USMark)this.MarkView.CreatingMeasure).IsCreateYet())
                            {
                                this.MarkView.CreatingMeasure = null;
                                gridMoves.Visibility = this.Visibility;
                            }
                            USMark _mark = ((USMark)this.MarkView).HitTest((Point)mousePoint);
                            if (_mark != null && _mark is USMeasure)
                            {
                                gridMoves.Visibility = this.Visibility;
                            }
                            ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
                        }
                    }
                    else if (this.MarkView.CreatingAnnotate != null && !((USMark)MarkView.CreatingAnnotate).IsCreateYet())
                    {
                        USMark _mark = ((USMark)this.MarkView).HitTest((Point)mousePoint);
                        double x = mousePoint.X;
                        double y = mousePoint.Y;
                        USRect rect = new USRect(x, y, 100, 50);
                        ((USMark)this.MarkView.CreatingAnnotate).AddAnchor((Point)mousePoint, "0");
                        // A completed annotation moves from creating to selected.
                        if (((USMark)this.MarkView.CreatingAnnotate).IsCreateYet())
                        {
                            this.MarkView.SelectedAnnotate = this.MarkView.CreatingAnnotate;
                            this.MarkView.CreatingAnnotate = null;
                        }
                        ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
                    }
                    else
                    {
                        USMark _mark = ((USMark)this.MarkView).HitTest((Point)mousePoint);
                        if (_mark == null)
                        {
                            gridMoves.Visibility = Visibility.Hidden;
                        }
                        else if (_mark is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                            ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
                        }
                        else if (_mark is USAnnotate)
                        {
                            this.MarkView.SelectedAnnotate = (USAnnotate)_mark;
                        }
                    }
                }
            }
            if (!USViewer.IsLive)
            {
                ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
                // The hit test runs again after any anchor added above, so a press that created or
                // hit a mark does not start a swipe.
                if (((USMark)MarkView).HitTest((Point)mousePoint) == null)
                {
                    slidestartPoint.X = mousePoint.X;
                    slidestartPoint.Y = mousePoint.Y;
                    isSliding = true;
                }
                mouseCtrl = sender;
            }
        }

        /// <summary>
        /// Drags the pressed element by the cursor delta. When not live, it then clamps the
        /// position into the region allowed for each measure type, and either extends a freehand
        /// trace or moves the selected measure. Exceptions in the measure step are caught and
        /// ignored.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point posInCanvas = e.GetPosition(MeasureCanvasView);
                Canvas.SetLeft((UIElement)mouseCtrl, posInCanvas.X - ((Point)mousePoint).X + Canvas.GetLeft((UIElement)mouseCtrl));
                Canvas.SetTop((UIElement)mouseCtrl, posInCanvas.Y - ((Point)mousePoint).Y + Canvas.GetTop((UIElement)mouseCtrl));

                if (!USViewer.IsLive)
                {
                    //如果超出MeasureCanvas的边界，则不允许移动
                    if (posInCanvas.X <= 0)
                        posInCanvas.X = 0;
                    else if (this.MarkView.SelectedMeasure is USMeasureTAMAX || this.MarkView.SelectedMeasure is USMeasurePWSD || this.MarkView.SelectedMeasure is USMeasurePWHeartRate || this.MarkView.SelectedMeasure is USMeasurePWSpeed)
                    {
                        // Wave measures (TAMAX, PWSD, heart rate, speed) stay within the wave
                        // image width; other measures stay within the measure canvas.
                        if (posInCanvas.X > this.WaveImage.ActualWidth)
                            posInCanvas.X = this.WaveImage.ActualWidth;
                    }
                    else if (posInCanvas.X > this.MeasureCanvasView.ActualWidth)
                        posInCanvas.X = this.MeasureCanvasView.ActualWidth;

                    // Vessel diameter stays in the upper 3/5 of the canvas and every other measure
                    // in the lower 2/5; with height 500 the split is at 300.
                    if (this.MarkView.SelectedMeasure is USMeasurePWVesselDia)
                    {
                        if (posInCanvas.Y >= this.MeasureCanvasView.ActualHeight * 3 / 5)
                            posInCanvas.Y = this.MeasureCanvasView.ActualHeight * 3 / 5;
                    }
                    else
                    {
                        if (posInCanvas.Y <= this.MeasureCanvasView.ActualHeight * 3 / 5)
                            posInCanvas.Y = this.MeasureCanvasView.ActualHeight * 3 / 5;
                    }

                    if (posInCanvas.Y > this.MeasureCanvasView.ActualHeight)
                        posInCanvas.Y = this.MeasureCanvasView.ActualHeight;

                    try
                    {
                        // Freehand trace: each new position adds a red segment named TraceLine
                        // from an earlier distinct point, plus an anchor in raw units from
                        // ReDSCMap. When the cursor has left the press point, the first move only
                        // seeds pointList with the press point and returns before adding an
                        // anchor.
                        if (MarkView.CreatingMeasure != null && !((USMark)MarkView.CreatingMeasure).IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                        {
                            // Repeated events at the same position are ignored.
                            if (lastPosition.Equals(posInCanvas))
                                return;
                            lastPosition.X = posInCanvas.X;
                            lastPosition.Y = posInCanvas.Y;
                            if (pointList.Count == 0)
                            {
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            }
                            else
                            {
                                pointList.Add(posInCanvas);
                            }
                            // Segments start at the second-to-last distinct point, so positions
                            // visited again are not counted twice.
                            List<Point> list = pointList.Distinct().ToList();
                            int ncount = list.Count();
                            if (posInCanvas != startPoint)
                            {
                                Line l = new Line();
                                l.Stroke = Brushes.Red;
                                l.StrokeThickness = 1;
                                if (ncount < 2)
                                {
                                    return;
                                }
                                l.X1 = list[ncount - 2].X;
                                l.Y1 = list[ncount - 2].Y;
                                l.X2 = posInCanvas.X;
                                l.Y2 = posInCanvas.Y;
                                l.Name = "TraceLine";
                                MeasureCanvasView.Children.Add(l);
                            }
                            USPoint pos_real = PWDsc.ReDSCMap(posInCanvas.X, posInCanvas.Y);
                            ((USMark)MarkView.CreatingMeasure).AddAnchor(new Point(pos_real.X, pos_real.Y), "0");
                            return;
                        }
                        // Otherwise a selected anchor moves its measure to the cursor, and the
                        // measure is redrawn.
                        if (this.MarkView.SelectedAnchor != null)
                        {
                            this.MarkView.SelectedMeasure.SetPosition(posInCanvas.X, posInCanvas.Y);
                            ((USMark)MarkView.SelectedMeasure).Draw(this.MeasureCanvasView, null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Stored after clamping, so the next delta is measured from the clamped position.
                mousePoint = posInCanvas;
            }
        }

        /// <summary>
        /// Ends a press on the measure canvas. A freehand trace is closed and released, and its
        /// temporary TraceLine segments are removed. Otherwise a swipe of more than 120 px to the
        /// right calls SlideRight and more than 120 px to the left calls SlideLeft: 100 to 250
        /// gives 1.25 and slides right, while exactly 120 does not slide.
        /// </summary>
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {

                if (!USViewer.IsLive)
                {
                    IsMouseDown = false;
                    Point pointUp = e.GetPosition(MeasureCanvasView);
                    if (MarkView.CreatingMeasure != null && !((USMark)MarkView.CreatingMeasure).IsCreateYet() && MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        ((USMeasureTrace)MarkView.CreatingMeasure).ClosePath();
                        MarkView.CreatingMeasure = null;
                        ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
                        #region Trace结束，移除所有Trace Line, 原因是makeline函数估计有bug
                        // Removes one TraceLine per pass and restarts the scan, since each removal
                        // shifts the child indices. Once none remain it leaves the handler by
                        // return, which also skips the swipe check below.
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
                                    bool traceOver = true;
                                    foreach (object mychild in MeasureCanvasView.Children)
                                    {
                                        if (mychild is Line && ((Line)mychild).Name.ToString() == "TraceLine")
                                        {
                                            traceOver = false;
                                            break;
                                        }
                                        else
                                            traceOver = true;
                                    }
                                    if (traceOver)
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        #endregion
                    }

                    if (isSliding)
                    {
                        if ((pointUp.X - slidestartPoint.X) / 120 > 1)
                            SlideRight();
                        if ((pointUp.X - slidestartPoint.X) / 120 < -1)
                            SlideLeft();
                        isSliding = false;
                    }
                }
                IsMouseDown = false;
                mousePointColor = e.GetPosition(MeasureCanvasView);
            }
        }
        /// <summary>
        /// Nudges the selected anchor one MeasureMoveTick in the direction named by the pressed
        /// image's Name. The moved screen position is converted back to raw units with ReDSCMap
        /// before it is stored. A timer then repeats the nudge while the button is held: the first
        /// repeat comes after 200 ms, then every 1 ms once MoveMeasure shortens the interval. Does
        /// nothing without a selected anchor.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Anchor anchor = MarkView.SelectedAnchor;
            if (anchor == null)
            {
                return;
            }
            Image btn = (Image)sender;
            string sendtag = btn.Name.ToString();
            double positionX = anchor.positionX;
            double positionY = anchor.positionY;
            //左右控制
            if (sendtag == "btnUp") //UP button
            {
                positionY -= MeasureMoveTick;
            }
            if (sendtag == "btnDown") //Down button
            {
                positionY += MeasureMoveTick;
            }
            if (sendtag == "btnLeft") //Left button
            {
                positionX -= MeasureMoveTick;
            }
            if (sendtag == "btnRight") //Right button
            {
                positionX += MeasureMoveTick;
            }
            //获取坐标
            USPoint usPoint = PWDsc.ReDSCMap(positionX, positionY);
            anchor.Location.DscX = usPoint.X;
            anchor.Location.DscY = usPoint.Y;
            ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
            //长按  
            timerMoveMeasure = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(200)
            };
            // The button name travels in the timer's Tag, so MoveMeasure knows the direction.
            timerMoveMeasure.Tag = sendtag;
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();
            e.Handled = true;
        }
        /// <summary>
        /// Timer tick for a held nudge button. It takes the same step as the press, starting from
        /// the anchor's current position each time, so the anchor keeps moving until a button-up,
        /// mouse-leave or touch-up handler stops the timer.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            Anchor anchor = MarkView.SelectedAnchor;
            double positionX = anchor.positionX;
            double positionY = anchor.positionY;
            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);
            //左右控制
            if (timerMoveMeasure.Tag.ToString() == "btnUp") //UP button
            {
                positionY -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnDown") //Down button
            {
                positionY += MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnLeft") //Left button
            {
                positionX -= MeasureMoveTick;
            }
            if (timerMoveMeasure.Tag.ToString() == "btnRight") //Right button
            {
                positionX += MeasureMoveTick;
            }
            //获取坐标
            USPoint usPoint = PWDsc.ReDSCMap(positionX, positionY);
            anchor.Location.DscX = usPoint.X;
            anchor.Location.DscY = usPoint.Y;
            ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
        }
        /// <summary>
        /// Stops the auto-repeat; btnUp_MouseLeave and btnMoves_TouchUp do the same when the
        /// pointer leaves or a touch ends.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled == true)
            {
                timerMoveMeasure.Stop();
            }
        }
        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled == true)
            {
                timerMoveMeasure.Stop();
            }
        }
        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled == true)
            {
                timerMoveMeasure.Stop();
            }
        }

        #region 定位架设置按钮隐藏与显示
        /// <summary>
        /// Hides the nudge controls and both biopsy button groups.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            HideMoveMeasureControls();
            Model.Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Model.Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// Starts creating a mark unless one is already being created. A measure is refused with a
        /// message once the group holds 4 measures, and a second freehand trace is refused
        /// silently. A measure becomes CreatingMeasure with a remove handler on its info click, and
        /// a vessel-diameter measure reports angle changes to UpdateCorrectingAngle. An annotation
        /// becomes CreatingAnnotate with a remove handler on its edit click. SelectedAnnotate is
        /// cleared first, even when the method then returns.
        /// </summary>
        public override async Task CreatMark(USMark mark)
        {
            this.MarkView.SelectedAnnotate = null;
            if (MarkView.CreatingAnnotate != null)
                return;
            if (this.MarkView.CreatingMeasure != null)
            {
                return;
            }
            // Counting happens before AddMark, so with 4 measures already present the fifth is
            // refused.
            if (mark is USMeasure && MarkView.TheMarkGroup.MarkCount(MarkTypeEnum.MARK_MEASURE) >= 4)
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
            USMeasure creatingMeasure = mark as USMeasure;
            if (creatingMeasure != null)
            {
                creatingMeasure.measureInfo.Click += RemoveCurrentMeasure;
                MarkView.CreatingMeasure = creatingMeasure;
                ((USMark)MarkView).CurrentMeasureCanvas = MeasureCanvasView;
                USMeasurePWVesselDia vessel = creatingMeasure as USMeasurePWVesselDia;
                if (vessel != null)
                {
                    vessel.UpdateAngleEventHandler += UpdateCorrectingAngle;
                }
                MarkView.CreatingMeasure.SetAnchorBitmap();
            }
            else if (mark is USAnnotate)
            {
                ((USAnnotate)mark).AnnotateEdit.Click += RemoveCurrentAnnotate;
                MarkView.CreatingAnnotate = mark as USAnnotate;
            }
            ((USMark)MarkView.CreatingAnnotate)?.InitActiveArea(this.MeasureCanvasView);
            ((USMark)MarkView.CreatingMeasure)?.InitActiveArea(this.MeasureCanvasView);
        }
        
        private void RectangleCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMoveMeasureControls();
        }

        /// <summary>
        /// Static locks, so calls into VFCalcCore are serialized across all viewers: one lock for
        /// curve extraction and one for the vessel ROI.
        /// </summary>
        private static object GetCurveImage_Lock = new object();
        private static object ROILock = new object();
        /// <summary>
        /// Builds curve data from the frame's wave data. When VFCalcCore succeeds, it auto-places
        /// TAMAX and vessel-diameter results and starts a velocity measure; on failure it removes
        /// every mark. Needs PWImage set by SetRawImage.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public async Task GetPWCurveImage()
        {
            int baseLine = 64;
            int[] orign = new int[PWImage.rawPW.pwWaveData.Length];
            for (int i = 0; i < orign.Length; i++)
            {
                // Masking with 0xFF keeps the low 8 bits, giving values 0..255.
                orign[i] = PWImage.rawPW.pwWaveData[i] & 0xFF;
            }

            byte[] rev = new byte[orign.Length];
            // The data is taken as columns of 128 values, and each half of a column is reversed:
            // index 0 takes 63, 63 takes 0, 64 takes 127 and 127 takes 64. Values after the last
            // whole column stay 0 in rev and are not counted in sz.
            for (int i = 0; i < orign.Length / 128; i++)
            {
                for (int j = 0; j <= 63; j++)
                {
                    rev[i * 128 + j] = (byte)orign[i * 128 + 63 - j];
                }
                for (int j = 64; j <= 127; j++)
                {
                    rev[i * 128 + j] = (byte)orign[i * 128 + 127 - (j - 64)];
                }
            }
            int sz = rev.Length / 128;
            int[] curveData = new int[sz];
            int[] peaks = new int[3];
            int[] sds = new int[2];
            // ret starts at 2, so an exception in the worker leaves a non-success value; only 1
            // counts as success.
            int ret = 2;
            // The curve call runs on a worker thread under GetCurveImage_Lock; the rest of the
            // method continues after the await.
            await Task.Run(()=>
            {
                try
                {
                    lock(GetCurveImage_Lock)
                    {
                        ret = VFCalcCore.GetCurveImage(rev, rev.Length, baseLine, curveData, peaks, peaks.Length, sds, sds.Length);
                    }

                }
                catch (Exception)
                {
                }
            });
 
            if (ret == 1)
            {
                BloodImageCanvas.Children.Clear();
                double waveImageWidth = WaveImage.ActualWidth;
                double dataCount = curveData.Length;
                // ratio converts a curve index to a wave-image x; 1000 px over 500 columns is 2 px
                // per column.
                double ratio = waveImageWidth / dataCount;

                // Automatic TAMAX and vessel drawing run only when the measure being created is a
                // TAMAX.
                USMeasureTAMAX tamax = MarkView.CreatingMeasure as USMeasureTAMAX;
                if (tamax != null)
                {
                    tamax.SetCurveData(curveData);
                    AutoDrawMeasureTAMAX(MeasureCanvasView, WaveImage, ratio, peaks, sds);
                    AddBloodDiameterEventHandler?.Invoke();//把血管直径结果显示出来
                    AutoDrawMeasureVesselDia(MeasureCanvasView, (BitmapSource)imageView.Source, PWDsc, PWImage.LineCount, PWImage.rawPW.sampleStart, PWImage.rawPW.sampleEnd, PWImage.rawPW.sampleVolume, PWImage.rawPW.linePos, PWImage.rawPW.steerDegree);
                }
                //创建速度测量
                USMeasurePWSD mark = new USMeasurePWSD(Properties.Resources.MeasureVelocity);
                // CreatMark is not awaited, and it returns early if a measure is still being
                // created.
                CreatMark(mark);
            }
            else
            {
                RemoveAllMark();
            }
        }
        /// <summary>
        /// 收舒期绘制
        /// </summary>
        /// <param name="data"></param>
        /// <param name="canvas"></param>
        private void waveTwoCycles(int[] data, Canvas canvas)
        {
            if (data == null || PWImage == null)
            {
                return;
            }
            //计算最大、最小值
            int max = data[0];
            int min = max;
            bool is_up = true;
            int start_dir = data[0] > 0 ? -1 : 1;
            List<int> edgePoint = new List<int>();
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > max)
                    max = data[i];
                if (data[i] < min)
                    min = data[i];
            }
            // The curve counts as upward when its maximum exceeds 32 times the baseline index,
            // which is 64 for index 2; peaks are then taken at maxima, otherwise at minima.
            if (max <= 32 * PWImage.BaseLineIndex)
                is_up = false;
            //找点
            for (int i = 0; i < data.Length - 1; i++)
            {
                // start_dir is the direction whose next break is awaited. At -1 a fall is awaited,
                // so the index where a rise turns into a fall, a local maximum, is recorded for
                // upward curves. At 1 a rise is awaited, so local minima are recorded for downward
                // curves. It starts at -1 when data[0] is positive.
                if ((data[i + 1] - data[i]) * start_dir > 0)
                {
                    start_dir *= -1;
                    if (start_dir == 1)
                    {
                        if (is_up)
                            edgePoint.Add(i);
                    }
                    else
                    {
                        if (!is_up)
                            edgePoint.Add(i);
                    }
                }
            }
            //去点
            List<int> peaks = new List<int>();
            // Keeps extremes within 10 of the max (or min) that lie more than 100 samples past the
            // previous near-extreme point. last_index moves even for rejected points, so a cluster
            // counts once: near-extremes at 50, 120 and 300 keep 50 and 300.
            int last_index = -100;
            for (int i = 0; i < edgePoint.Count; i++)
            {
                int index = edgePoint[i];
                int y_val = data[index];
                if (is_up)
                {
                    if ((max - y_val) < 10)
                    {
                        if ((index - last_index) > 100)
                        {
                            peaks.Add(index);
                        }
                        last_index = index;
                    }
                }
                else
                {
                    if ((y_val - min) < 10)
                    {
                        if ((index - last_index) > 100)
                        {
                            peaks.Add(index);
                        }
                        last_index = index;
                    }
                }
            }
            // With more than two peaks, the anchors go at the peaks on either side of the middle
            // one, so the measure spans two cycles; 5 peaks use peaks[1] and peaks[3]. y is twice
            // the wave image height.
            if (peaks.Count > 2)
            {
                int index = peaks.Count / 2;
                double waveImageWidth = WaveImage.ActualWidth;
                double dataCount = data.Length;
                double ratio = waveImageWidth / dataCount;
                double x0 = peaks[index - 1] * ratio;
                double y0 = WaveImage.ActualHeight * 2;
                var l = new System.Windows.Shapes.Line() { Stroke = System.Windows.Media.Brushes.Lime, StrokeThickness = 2 };
                Point pt1 = new Point(x0, y0);
                l.X1 = x0;
                l.Y1 = 0;
                l.X2 = x0;
                l.Y2 = y0;
                double x1 = peaks[index + 1] * ratio;
                Line l1 = new Line();
                l1.Stroke = Brushes.Lime;
                l1.StrokeThickness = 2;
                l1.X1 = x1;
                l1.Y1 = 0;
                l1.X2 = x1;
                l1.Y2 = y0;
                Point pt2 = new Point(x1, y0);
                if (MarkView.CreatingMeasure != null)
                {

                    ((USMark)MarkView.CreatingMeasure).AddAnchor(pt1, "0");
                    ((USMark)MarkView.CreatingMeasure).AddAnchor(pt2, "0");
                    ((USMark)MarkView.CreatingMeasure).Deselect();
                    if (((USMark)MarkView.CreatingMeasure).IsCreateYet())
                    {
                        MarkView.CreatingMeasure = null;
                        gridMoves.Visibility = this.Visibility;
                        ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
                    }
                }
            }
            // Runs whether or not anchors were placed, then moves on to the vessel diameter.
            AddBloodDiameterEventHandler?.Invoke();  //把血管直径结果显示出来
            getVesselDia();
        }

        /// <summary>
        /// Crops a square of ±10/M_dbScalePixel pixels around the gate centre from imageView's
        /// bitmap, clamped to the line top, raw sample 500 and the outermost lines. The first byte
        /// of each pixel goes to VFCalcCore.SetROI with a seed point inside the crop. Returns
        /// SetROI's flag, angle and two points in crop pixel coordinates, or null for an empty crop
        /// or an exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private (bool, double, int, int, int, int)? GetVesselParams()
        {
            //血管直径
            double scaleRatio = PWDsc.M_dbScalePixel;
            int lineCount = PWImage.LineCount;
            BitmapSource source = (BitmapSource)this.imageView.Source;
            byte[] bitmapImg = new byte[source.PixelWidth * source.PixelHeight * 4];
            source.CopyPixels(bitmapImg, source.PixelWidth * 4, 0);
            // Gate centre is start plus half the volume; start 200 and volume 20 give sample 210.
            int sampleStart = (int)(PWImage.rawPW.sampleStart + (PWImage.rawPW.sampleVolume / 2d));
            int linePos = PWImage.rawPW.linePos;
            USPoint linePoinetStart = new USPoint(linePos, 0);
            linePoinetStart = PWDsc.DscMap(linePoinetStart);
            USPoint sampleStratPoin = new USPoint(linePos, sampleStart);
            sampleStratPoin = PWDsc.DscMap(sampleStratPoin);
            // Rotated by steer about the line top, so the centre follows the steered line.
            sampleStratPoin = rotatePoint(sampleStratPoin, PWImage.rawPW.steerDegree, linePoinetStart);
            //若起始计算坐标比扫描线起始坐标高
            int upDelta = (int)(10 / scaleRatio);

            // upDelta is 10 divided by M_dbScalePixel; 0.1 gives 100 px each way.
            USPoint up_rectP1 = new USPoint(sampleStratPoin.X, sampleStratPoin.Y - upDelta);
            int up_y1 = (int)up_rectP1.Y;

            up_rectP1 = new USPoint(linePos, 0);
            up_rectP1 = PWDsc.DscMap(up_rectP1);
            if (up_y1 < up_rectP1.Y)
            {
                up_y1 = (int)up_rectP1.Y;
            }

            USPoint down_rectP1 = new USPoint(sampleStratPoin.X, sampleStratPoin.Y + upDelta);
            int down_y1 = (int)down_rectP1.Y;

            down_rectP1 = new USPoint(linePos, 500);
            down_rectP1 = PWDsc.DscMap(down_rectP1);
            if (down_y1 > down_rectP1.Y)
            {
                down_y1 = (int)down_rectP1.Y;
            }

            USPoint left_rectP1 = new USPoint(sampleStratPoin.X - upDelta, sampleStratPoin.Y);
            int left_x1 = (int)left_rectP1.X;

            USPoint right_rectP1 = new USPoint(sampleStratPoin.X + upDelta, sampleStratPoin.Y);
            int right_x1 = (int)right_rectP1.X;

            left_rectP1 = new USPoint(0, sampleStart);
            left_rectP1 = PWDsc.DscMap(left_rectP1);
            if (left_x1 < left_rectP1.X)
            {
                left_x1 = (int)left_rectP1.X;
            }

            right_rectP1 = new USPoint(lineCount - 1, sampleStart);
            right_rectP1 = PWDsc.DscMap(right_rectP1);
            if (right_x1 > right_rectP1.X)
            {
                right_x1 = (int)right_rectP1.X;
            }

            // Screen coordinates are divided by GetScaleExpand to index the bitmap's own pixels.
            left_x1 = (int)(left_x1 / PWDsc.GetScaleExpand());
            right_x1 = (int)(right_x1 / PWDsc.GetScaleExpand());
            up_y1 = (int)(up_y1 / PWDsc.GetScaleExpand());
            down_y1 = (int)(down_y1 / PWDsc.GetScaleExpand());
            sampleStratPoin.X = sampleStratPoin.X / PWDsc.GetScaleExpand();
            sampleStratPoin.Y = sampleStratPoin.Y / PWDsc.GetScaleExpand();

            int width = right_x1 - left_x1;
            int height = down_y1 - up_y1;
            int P1x = (int)(sampleStratPoin.X - left_x1);
            int P1y = (int)(sampleStratPoin.Y - up_y1);

            // The seed x is held inside the crop: at or past width it becomes width-2, below 0 it
            // becomes 1.
            if (P1x >= width)
            {
                P1x = width - 2;
            }
            if (P1x < 0)
            {
                P1x = 1;
            }
            int source_Width = source.PixelWidth;

            if (width <= 0 || height <= 0)
            {
                return null;
            }

            // One byte per pixel, row by row, taken from the first byte of each 4-byte source
            // pixel.
            byte[] rectsource = new byte[width * height];
            int indx = 0;
            for (int i = up_y1; i < down_y1; i++)
            {
                for (int j = left_x1; j < right_x1; j++)
                {
                    int color = bitmapImg[(i * source_Width * 4) + (4 * j)];
                    rectsource[indx] = (byte)(color);
                    indx++;
                }
            }

            float angle = 0;
            int p1x = 0; int p1y = 0; int p2x = 0; int p2y = 0;
            bool results = false;
            try
            {
                lock (ROILock)
                {
                    results = VFCalcCore.SetROI(rectsource, width, height, P1x, P1y, ref angle, ref p1x, ref p1y, ref p2x, ref p2y);
                }
            }
            catch (Exception)
            {
                return null;
            }
 
            return (results, angle, p1x, p1y, p2x, p2y);
        }



        /// <summary>
        /// Adds the vessel-diameter anchors and sets the frame's correction angle. It repeats
        /// GetVesselParams' crop bounds to turn the returned crop points back into screen
        /// coordinates. If SetROI finds no vessel, it falls back to two points ±2.5/M_dbScalePixel
        /// around the gate centre, the second one 2 lines to the left.
        /// </summary>
        private void getVesselDia()
        {
            //血管直径
            double scaleRatio = PWDsc.M_dbScalePixel;
            int lineCount = PWImage.LineCount;
            int sampleStart = (int)(PWImage.rawPW.sampleStart + (PWImage.rawPW.sampleVolume / 2d));

            int linePos = PWImage.rawPW.linePos;
            USPoint linePoinetStart = new USPoint(linePos, 0);
            linePoinetStart = PWDsc.DscMap(linePoinetStart);
            USPoint sampleStratPoin = new USPoint(linePos, sampleStart);
            sampleStratPoin = PWDsc.DscMap(sampleStratPoin);
            sampleStratPoin = rotatePoint(sampleStratPoin, PWImage.rawPW.steerDegree, linePoinetStart);


            //若起始计算坐标比扫描线起始坐标高
            int upDelta = (int)(10 / scaleRatio);

            USPoint up_rectP1 = new USPoint(sampleStratPoin.X, sampleStratPoin.Y - upDelta);
            int up_y1 = (int)up_rectP1.Y;

            up_rectP1 = new USPoint(linePos, 0);
            up_rectP1 = PWDsc.DscMap(up_rectP1);
            if (up_y1 < up_rectP1.Y)
            {
                up_y1 = (int)up_rectP1.Y;
            }

            USPoint down_rectP1 = new USPoint(sampleStratPoin.X, sampleStratPoin.Y + upDelta);
            int down_y1 = (int)down_rectP1.Y;

            down_rectP1 = new USPoint(linePos, 500);
            down_rectP1 = PWDsc.DscMap(down_rectP1);
            if (down_y1 > down_rectP1.Y)
            {
                down_y1 = (int)down_rectP1.Y;
            }

            USPoint left_rectP1 = new USPoint(sampleStratPoin.X - upDelta, sampleStratPoin.Y);
            int left_x1 = (int)left_rectP1.X;

            USPoint right_rectP1 = new USPoint(sampleStratPoin.X + upDelta, sampleStratPoin.Y);
            int right_x1 = (int)right_rectP1.X;

            left_rectP1 = new USPoint(0, sampleStart);
            left_rectP1 = PWDsc.DscMap(left_rectP1);
            if (left_x1 < left_rectP1.X)
            {
                left_x1 = (int)left_rectP1.X;
            }

            right_rectP1 = new USPoint(lineCount - 1, sampleStart);
            right_rectP1 = PWDsc.DscMap(right_rectP1);
            if (right_x1 > right_rectP1.X)
            {
                right_x1 = (int)right_rectP1.X;
            }

            left_x1 = (int)(left_x1 / PWDsc.GetScaleExpand());
            right_x1 = (int)(right_x1 / PWDsc.GetScaleExpand());
            up_y1 = (int)(up_y1 / PWDsc.GetScaleExpand());
            down_y1 = (int)(down_y1 / PWDsc.GetScaleExpand());

            sampleStratPoin.X = sampleStratPoin.X / PWDsc.GetScaleExpand();
            sampleStratPoin.Y = sampleStratPoin.Y / PWDsc.GetScaleExpand();

            int width = right_x1 - left_x1;
            int P1x = (int)(sampleStratPoin.X - left_x1);
            if (P1x >= width)
            {
                P1x = width - 2;
            }
            if (P1x < 0)
            {
                P1x = 1;
            }

            //血管直径
            var vesseParams = GetVesselParams();
            // A null result stops here before any anchor is added; a false flag still goes on to
            // the fallback points.
            if (vesseParams == null)
            {
                return;
            }
            double paramangle = vesseParams.Value.Item2;
            int p1x = vesseParams.Value.Item3;
            int p1y = vesseParams.Value.Item4;
            int p2x = vesseParams.Value.Item5;
            int p2y = vesseParams.Value.Item6;
            bool results = vesseParams.Value.Item1;

            double angle = 0;
            int p1x1 = 0;
            int p1y1 = 0;
            int p2x1 = 0;
            int p2y1 = 0;
            USPoint pp1;
            USPoint pp2;

            if (results)
            {
                p1x1 = p1x;
                p1y1 = p1y;
                p2x1 = p2x;
                p2y1 = p2y;

                // Crop point plus crop origin, times GetScaleExpand, gives screen coordinates
                // again: crop x 30 with left 100 and expand 2 gives 260.
                p1x1 = (int)((p1x1 + left_x1) * PWDsc.GetScaleExpand());
                p1y1 = (int)((p1y1 + up_y1) * PWDsc.GetScaleExpand());
                p2x1 = (int)((p2x1 + left_x1) * PWDsc.GetScaleExpand());
                p2y1 = (int)((p2y1 + up_y1) * PWDsc.GetScaleExpand());

                pp1 = new USPoint(p1x1, p1y1);
                pp2 = new USPoint(p2x1, p2y1);
                angle = paramangle;
            }
            else
            {
                double upDelta1 = 2.5 / scaleRatio;

                int linePos1 = PWImage.rawPW.linePos;
                // The fallback centre is the midpoint of gate start and end, not start plus half
                // the volume.
                int sampleStart1 = (int)((PWImage.rawPW.sampleStart + PWImage.rawPW.sampleEnd) / 2f);

                pp1 = new USPoint(linePos1, sampleStart1 - upDelta1);
                pp2 = new USPoint(linePos1 - 2, sampleStart1 + upDelta1);

                pp1 = PWDsc.SteerDscMap(pp1, PWImage.rawPW.steerDegree);
                pp2 = PWDsc.SteerDscMap(pp2, PWImage.rawPW.steerDegree);
            }
            Point v1 = new Point(pp1.X, pp1.Y);
            Point v2 = new Point(pp2.X, pp2.Y);
            if (MarkView.CreatingMeasure != null)
            {
                ((USMark)MarkView.CreatingMeasure).AddAnchor(v1, "0");
                ((USMark)MarkView.CreatingMeasure).AddAnchor(v2, "0");
                ((USMark)MarkView.CreatingMeasure).Deselect();
                // On completion the vessel angle is stored on the measure, creation ends and the
                // nudge grid is hidden.
                if (((USMark)MarkView.CreatingMeasure).IsCreateYet())
                {
                    USMeasurePWVesselDia temp = MarkView.CreatingMeasure as USMeasurePWVesselDia;
                    if (temp != null)
                    {
                        temp.SetVesselAngle(angle);
                    }
                    ((USMark)MarkView.CreatingMeasure).Deselect();
                    MarkView.CreatingMeasure = null;
                    ((USMark)this.MarkView)?.Draw(this.MeasureCanvasView, null);
                    gridMoves.Visibility = Visibility.Hidden;
                }
            }
            //设置轨迹角度=探头角度（steer）+修正角度（pw.angle）
            double corAngle = Math.Atan2(v2.Y - v1.Y, v2.X - v1.X) / Math.PI * 180;
            corAngle -= steer;
            corAngle = (corAngle / 180) * Math.PI;
            corAngle = Math.Tan(corAngle);
            corAngle = Math.Atan(corAngle);
            corAngle = (corAngle / Math.PI) * 180;
            this.PWImage.rawPW.angle = (int)corAngle;
            // Redraws the overlay with the new angle; DrawWaveTick also rebuilds the ruler when
            // that angle differs from its cache.
            DrawContainerLine(PWImage);
        }

        /// <summary>
        /// Callback from vessel-diameter measures. Folds angle minus steer into -90..90, clamps it
        /// to ±85, shows it and redraws the angle line at the stored gate centre. With a frame
        /// present, it then rescales the vessel-diameter and TAMAX results to the new velocity
        /// range and rebuilds the wave ruler directly, without touching DrawWaveTick's cache or
        /// rawPW.angle.
        /// </summary>
        internal void UpdateCorrectingAngle(double angle)
        {
            angle = angle - steer;
            angle = (angle / 180) * Math.PI;
            angle = Math.Tan(angle);
            angle = Math.Atan(angle);
            angle = (angle / Math.PI) * 180;
            angle = LimitAngle(angle);
            this.AngleLabel.Content = "Angle: " + ((int)angle).ToString();
            if (angle != 0)
            {
                USPoint angleCenterPos = new USPoint(linePos, (sampleStart + sampleEnd) / 2f);
                USPoint angleUpPoint = new USPoint(angleCenterPos.X, angleCenterPos.Y - 32);
                USPoint angleDownPos = new USPoint(angleCenterPos.X, angleCenterPos.Y + 32);
                USPoint angleCenter = PWDsc.SteerDscMap(angleCenterPos, steer);
                USPoint angleTop = PWDsc.SteerDscMap(angleUpPoint, steer);
                USPoint angleButton = PWDsc.SteerDscMap(angleDownPos, steer);
                angleTop = rotatePoint(angleTop, angle, angleCenter);
                angleButton = rotatePoint(angleButton, angle, angleCenter);

                angleLine.X1 = angleTop.X;
                angleLine.Y1 = angleTop.Y;
                angleLine.X2 = angleButton.X;
                angleLine.Y2 = angleButton.Y;
            }
            else
            {
                angleLine.X1 = 0;
                angleLine.Y1 = 0;
                angleLine.X2 = 0;
                angleLine.Y2 = 0;
            }
            if (this.PWImage == null)
            {
                return;
            }
            SUSPWExImage pwImage = this.PWImage;
            #region
            this.WaveCanvas.Children.Clear();
            Canvas canvas = this.WaveCanvas;
            canvas.Children.Clear();

            double PRF = pwImage.rawPW.PRF;
            double f0 = pwImage.rawPW.f0 * Math.Pow(10, 6);
            double to = 154000;//组织声速

            double cos = Math.Abs(Math.Cos(angle / 180 * Math.PI));
            double v = (to * PRF) / (4 * f0 * cos);
            // scale is cm/s per pixel, with v spread over half of CanvasLineImage's height; v 61.6
            // over 200 px gives 0.308.
            double scale = v / (CanvasLineImage.ActualHeight / 2d);
            foreach (USMeasure measure in MarkView.MeasureList)
            {
                if (measure is USMeasurePWVesselDia)
                {
                    measure.SetScale(scale);
                }
                if (measure is USMeasureTAMAX)
                {
                    measure.SetScale(scale);
                }
            }
            foreach (USMeasure measure in MarkView.MeasureList)
            {
                if (measure is USMeasureTAMAX)
                {
                    ((USMeasureTAMAX)measure).DrawResult(this.MeasureCanvasView);//修正血流速度时，更新血流速度峰值结果
                }
                if (measure is USMeasurePWVesselDia p)
                {
                    p.DrawResult(this.MeasureCanvasView);//修正血流速度时，更新血管直径结果
                }
            }
           

            int waveWidth = pwImage.rawPW.GetWaveBitmap(pwImage.BaseLineIndex).PixelWidth;
            int width = (int)WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
            int height = (int)WaveCanvas.ActualHeight;
            Line lineV = new Line();
            lineV.X1 = 0;
            lineV.X2 = width + 40;
            lineV.Y1 = height * pwImage.BaseLineIndex / 4f;
            lineV.Y2 = height * pwImage.BaseLineIndex / 4f;
            lineV.Stroke = Brushes.White;
            lineV.StrokeThickness = 2;
            canvas.Children.Add(lineV);

            Label lblUnit = new Label();
            lblUnit.FontWeight = FontWeights.Light;
            lblUnit.FontSize = 14;
            lblUnit.Content = "cm/s";
            lblUnit.Foreground = Brushes.White;
            Canvas.SetTop(lblUnit, height * pwImage.BaseLineIndex / 4f - 24);
            Canvas.SetLeft(lblUnit, width + 40);
            canvas.Children.Add(lblUnit);

            //刻度数值换算
            double wid = height / 2d;
            double length = v;
            #region 自动调节刻度间距
            double max = wid / length;
            double labelStep = 10;
            if (length > 300)
            {
                labelStep = 20;
            }
            double interval = 5;
            // Same step choice as DrawWaveTick with three extra steps up to 800. An angle of 60
            // doubles v from 30.8 to 61.6, which fails 20 (3.08) and takes 50, with ticks every
            // 10.
            double[] labelSteps = new double[] { 5, 10, 20, 50, 100, 200, 400, 600, 800 };
            double[] spans = new double[] { 2.5, 5, 10, 10, 20, 50, 100, 150, 200 };
            for (int i = 0; i < labelSteps.Length; i++)
            {
                labelStep = labelSteps[i];
                if (length / labelStep <= 3)
                {
                    interval = spans[i];
                    break;
                }
            }

            if (length > 600)
            {
                interval = labelStep = ((int)length / 100) * 100;
                interval = interval / 4;
            }
            #endregion
            double x = width + 30;
            double y = (double)height * pwImage.BaseLineIndex / 4;
            double lengthUp = length * (pwImage.BaseLineIndex / (float)4) * 2;
            double lengthDown = length * (1 - pwImage.BaseLineIndex / (float)4) * 2;
            for (int i = 1; i <= lengthUp / interval; i++)
            {
                double offset = i * interval * max;
                Line lineTickUp = new Line();
                lineTickUp.X1 = x - 5;
                lineTickUp.X2 = x + 5;
                lineTickUp.Y1 = lineTickUp.Y2 = y - offset;
                // Unlike DrawWaveTick, ticks and labels are kept only when 0 < y ≤ WaveCanvas
                // height. The mirrored lower tick is added along with the upper one, without its
                // own check.
                if (lineTickUp.Y1 <= this.WaveCanvas.ActualHeight && lineTickUp.Y1 > 0)
                {
                    lineTickUp.Stroke = Brushes.White;
                    lineTickUp.StrokeThickness = 1;
                    canvas.Children.Add(lineTickUp);
                    Line lineTickDown = new Line();
                    lineTickDown.X1 = x - 5;
                    lineTickDown.X2 = x + 5;
                    lineTickDown.Y1 = lineTickDown.Y2 = y + offset;
                    lineTickDown.Stroke = Brushes.White;
                    lineTickDown.StrokeThickness = 1;
                    canvas.Children.Add(lineTickDown);
                }
            }
            for (int i = 1; i <= lengthDown / interval; i++)
            {
                double offset = i * interval * max;
                Line lineTickDown = new Line();
                lineTickDown.X1 = x - 5;
                lineTickDown.X2 = x + 5;
                lineTickDown.Y1 = lineTickDown.Y2 = y + offset;
                if (lineTickDown.Y1 <= this.WaveCanvas.ActualHeight && lineTickDown.Y1 > 0)
                {
                    lineTickDown.Stroke = Brushes.White;
                    lineTickDown.StrokeThickness = 1;
                    canvas.Children.Add(lineTickDown);
                }
            }
            for (int i = 1; i <= lengthUp / labelStep; i++)
            {
                double offset = i * labelStep * max;
                Line line = new Line();
                line.X1 = x - 10;
                line.X2 = x + 10;
                line.Y1 = line.Y2 = y - offset;
                if (line.Y1 <= this.WaveCanvas.ActualHeight && line.Y1 > 0)
                {
                    line.Stroke = Brushes.White;
                    line.StrokeThickness = 1;
                    canvas.Children.Add(line);

                    Label textTop = new Label();
                    textTop.FontWeight = FontWeights.Light;
                    textTop.FontSize = 14;
                    textTop.Content = ((int)(i * labelStep)).ToString();
                    textTop.Foreground = Brushes.White;
                    Canvas.SetLeft(textTop, x + 20);
                    Canvas.SetTop(textTop, y - offset - 14);
                    canvas.Children.Add(textTop);
                }
            }
            for (int i = 1; i <= lengthDown / labelStep; i++)
            {
                double offset = i * labelStep * max;
                Line line = new Line();
                line.X1 = x - 10;
                line.X2 = x + 10;
                line.Y1 = line.Y2 = y + offset;
                if (line.Y1 <= this.WaveCanvas.ActualHeight && line.Y1 > 0)
                {
                    line.Stroke = Brushes.White;
                    line.StrokeThickness = 1;
                    canvas.Children.Add(line);

                    Label textBottom = new Label();
                    textBottom.FontWeight = FontWeights.Light;
                    textBottom.FontSize = 14;
                    textBottom.Content = ((int)(-i * labelStep)).ToString();
                    textBottom.Foreground = Brushes.White;
                    Canvas.SetLeft(textBottom, x + 20);
                    Canvas.SetTop(textBottom, y + offset - 14);
                    canvas.Children.Add(textBottom);
                }
            }

            double sampleWindowWidth = width;
            double waveImageWidth = waveWidth;

            double wTimeScale = sampleWindowWidth / waveImageWidth;
            double slowTime = 5;
            double waveTimeSegment = pwImage.rawPW.wavePRF;
            double unitSegmentTimeInMs = (1.0 / slowTime) * waveTimeSegment;
            double timeTickSegmentCount = waveImageWidth / unitSegmentTimeInMs;

            Line timeLine = new Line();
            timeLine.X1 = 0;
            timeLine.X2 = width;
            timeLine.Y1 = timeLine.Y2 = height;
            timeLine.Stroke = Brushes.White;
            timeLine.StrokeThickness = 1;
            canvas.Children.Add(timeLine);

            for (int i = 0; i < timeTickSegmentCount; i++)
            {
                double x1 = width - i * unitSegmentTimeInMs * wTimeScale;
                double y1 = height;
                double x2 = x1;
                double y2 = y1 - 10;
                if (i % 5 == 0)
                {
                    y2 = y1 - 20;
                }

                Line timeTickLine = new Line();
                timeTickLine.X1 = x1;
                timeTickLine.X2 = x2;
                timeTickLine.Y1 = y1;
                timeTickLine.Y2 = y2;
                timeTickLine.Stroke = Brushes.White;
                timeTickLine.StrokeThickness = 1;
                canvas.Children.Add(timeTickLine);
            }
            #endregion
        }

        /// <summary>
        /// Double-clicking the patient id label runs the automatic curve analysis.
        /// </summary>
        private void UserIdLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                GetPWCurveImage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Sets the probe's correction angle from the vessel direction found near the gate. Does
        /// nothing if the crop is empty, SetROI throws or finds no vessel.
        /// </summary>
        public void CorrectAngle()
        {
            // Uses the same crop as getVesselDia, but a false SetROI flag ends here instead of
            // using fallback points.
            var angleResultTuple = this.GetVesselParams();
            if (!angleResultTuple.HasValue || !angleResultTuple.Value.Item1)
            {
                return;
            }
            (bool results, double angle, int p1x, int p1y, int p2x, int p2y) = angleResultTuple.Value;
            
            
            int anglep1x = p1x;
            int anglep1y = p1y;
            int anglep2x = p2x;
            int anglep2y = p2y;
            USPoint p1 = new USPoint(anglep1x, anglep1y);
            USPoint p2 = new USPoint(anglep2x, anglep2y);
            Point v1 = new Point(p1.X, p1.Y);
            Point v2 = new Point(p2.X, p2.Y);
            // Folds segment direction minus steer into -90..90, then subtracts steer once more
            // before truncating: direction 45 with steer 10 gives 35, then 25. Crop pixel
            // coordinates are enough here, since only the direction is used.
            int myNewAngle = (int)(Math.Atan(Math.Tan((Math.Atan2(v2.Y - v1.Y, v2.X - v1.X) / Math.PI * 180 - steer) / 180 * Math.PI)) / Math.PI * 180 - steer);
            myNewAngle = LimitAngle(myNewAngle);
            OperateProbe.SetBDAngle((int)myNewAngle);
        }
        /// <summary>
        /// Clamps to ±85 and truncates toward zero: 85.7 gives 85 and -3.9 gives -3.
        /// </summary>
        private int LimitAngle(double angle)
        {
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

        /// <summary>
        /// The flip centres depend on canvas sizes, so a resize reapplies them.
        /// </summary>
        private void BaseSizeCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBiopsy();
        }
    }
}
