using FenvoDex.ExtensionMethods;
using FenvoDex.Model;
using FenvoDex.Properties;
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
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using USMeasures;
using USModels;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;

namespace FenvoDex
{
    /// <summary>
    ///     USColorViewer.xaml 的交互逻辑
    /// </summary>
    public partial class USColorViewer : USViewers.USViewer
    {
        /// <summary>
        /// Single viewer handed out by GetInstance; the constructor is private, so no other
        /// instance can be made.
        /// </summary>
        protected static USColorViewer instance;
        private bool needRefeshRuler = true;
        private TorriLin.OldUSKit.EVRELIOEnhanceImage enhanceImage;
        /// <summary>
        /// Static, so the focus position and pixel scale of the last frame drawn survive page
        /// reloads; Page_Loaded redraws the ruler's focus mark from oldFocuses.
        /// </summary>
        private static double oldFocuses;
        private static double oldScale;
        /// <summary>
        /// After a frame is put, at most one of colorImage and powerImage is non-null. Each Put
        /// method stores its own frame and nulls the other. The drag handlers test which one is set
        /// to pick the steer angle, the fallback bounds and the redraw branch.
        /// </summary>
        private TorriLin.OldUSKit.EVRELIOColorImage colorImage;
        private TorriLin.OldUSKit.EVRELIOPowerImage powerImage;
        //颜色窗大小和坐标
        private float lineStart, lineEnd, sampleStart, sampleEnd;
        /// <summary>
        /// lastPosition is the last freehand trace position, so repeated move events at one spot
        /// are ignored. startPoint is the press position that seeds a trace. slidestartPoint is
        /// where a swipe began; the up handlers compare it with the release position.
        /// </summary>
        private Point lastPosition, startPoint, slidestartPoint;
        //位置修改流程
        private bool isSliding;
        private Point SelectedPoint;
        private Path colorSamplePath = new Path();
        //两边的矩形框
        private Rectangle rectangle1 = new Rectangle();
        private Rectangle rectangle2 = new Rectangle();

        //正中间的矩形框，用来指示调节框大小的
        private Image ModifyColorSampleImage = new Image
        {
            Source = new BitmapImage(new Uri("/Resources/ResizeMarkCenter.png", UriKind.Relative)),
            Opacity = 0.7
        };

        private Rectangle rectangle4 = new Rectangle();
        //记录鼠标
        private bool IsMouseDown;
        /// <summary>
        /// mousePoint is the pointer position at the previous drag step and is updated after each
        /// step, so the pressed element moves by that step's delta only. mousePointColor stays at
        /// the press point for the whole drag and is the origin of the live window offset.
        /// </summary>
        private Point mousePoint;
        private Point mousePointColor;
        /// <summary>
        /// Element that took the last left press; each drag step repositions it on its Canvas.
        /// </summary>
        private object mouseCtrl;
        /// <summary>
        /// Snapshot of the probe's colour window taken at a live press. Every drag step rebuilds
        /// the window from these values plus the total offset since the press, so truncation does
        /// not pile up over many steps. The sample end is MouseDown_SampleStart plus
        /// MouseDown_Volume.
        /// </summary>
        private int MouseDown_LineStart;
        private int MouseDown_LineEnd;
        private int MouseDown_SampleStart;
        private int MouseDown_Volume;

        private Point previousLT_Point;
        private Point previousLB_Point;
        private Point previousRB_Point;
        private Point previousRT_Point;
        private bool? previousIsLiner;

        /// <summary>
        /// Positions collected during one freehand trace drag and cleared on each press; the
        /// previous distinct entry is the start of the next red segment.
        /// </summary>
        private List<Point> pointList = new List<Point>();

        /// <summary>
        /// Returns the process-wide scan converter with its destination size set to ColorCanvas's
        /// current rendered size. When either size is not positive or is NaN, as before layout, the
        /// converter comes back with whatever size it last had. Every read calls SetDestSize again,
        /// so the mapping follows canvas resizes without a separate size handler.
        /// </summary>
        public OldUSKit.USDSC.USDSCor ColorDsc
        {
            get
            {
                var w = ColorCanvas.ActualWidth;
                var h = ColorCanvas.ActualHeight;
                var dsc = OldUSKit.USDSC.USDSCor.GetInstance();
                if (w <= 0 || h <= 0 || double.IsNaN(w) || double.IsNaN(h)) return dsc;
                dsc.SetDestSize(w, h);
                return dsc;
            }
        }

        /// <summary>
        /// Creates the viewer on the first call and returns the same object afterwards.
        /// </summary>
        public static USColorViewer GetInstance()
        {
            if (instance == null)
                instance = new USColorViewer();
            return instance;
        }

        private double previousR1 = -1;
        private double previousR2 = -1;
        private double previousDeadRegion = -1;

        /// <summary>
        /// Binds the patient labels to the Patient singleton, and the panels' visibility and
        /// opacity to the Preset singleton, so those values update through data binding with no
        /// code here. It then styles the outline and marker shapes and hooks the resize handle's
        /// mouse events. Last, it hands MeasureCanvasView and gridMoves to the base viewer.
        /// </summary>
        private USColorViewer()
        {
            InitializeComponent();

            Biopsy.GetInstance().UpdateViewer += UpdateBiopsy;

            // Live and frozen transitions change the measure canvas's z-order among its siblings
            // and restore the resize handle.
            LiveStateChangedEvent += USViewer_LiveStateChangedEvent;

            UserIdLabel.SetBinding(ContentProperty,
                new Binding
                {
                    Path = new PropertyPath("UserId"),
                    Source = Model.Patient.GetInstance()
                });
            UserNameLabel.SetBinding(ContentProperty,
                new Binding
                {
                    Path = new PropertyPath("Name"),
                    Source = Model.Patient.GetInstance()
                });
            GenderLabel.SetBinding(ContentProperty,
                new Binding
                {
                    Path = new PropertyPath("Gender"),
                    Source = Model.Patient.GetInstance()
                });
            AgeLabel.SetBinding(ContentProperty,
                new Binding
                {
                    Path = new PropertyPath("Age"),
                    Source = Model.Patient.GetInstance()
                });
            PatientStackpanel.SetBinding(VisibilityProperty,
                new Binding
                {
                    Path = new PropertyPath("PatientVisible"),
                    Source = Model.Preset.GetInstance()
                });
            InfoStackpanel.SetBinding(VisibilityProperty,
                new Binding
                {
                    Path = new PropertyPath("InfoVisible"),
                    Source = Model.Preset.GetInstance()
                });
            InfoStackpanel.SetBinding(OpacityProperty,
                new Binding
                {
                    Path = new PropertyPath("StackpanelOpacity"),
                    Source = Model.Preset.GetInstance()
                });

            // Starts with the live label; UpdateState changes it afterwards.
            StateLabel.Content = Properties.Resources.StateLive;
            //加载界面时，默认绘制其他矩形颜色，为以后隐藏再显示做准备
            colorSamplePath.Stroke = Brushes.Lime;
            colorSamplePath.StrokeThickness = 2;
            colorSamplePath.Fill = Brushes.Transparent;

            //两个矩形界面
            const int rW = 40;
            // The markers and the handle image are all 40 by 40; DrawSizablerectangle subtracts
            // half of that to centre the handle on a corner.
            const int rH = 40;
            rectangle1.Width = rW;
            rectangle1.Height = rH;
            rectangle1.StrokeThickness = 1;
            rectangle1.Stroke = Brushes.Lime;
            rectangle2.Width = rW;
            rectangle2.Height = rH;
            rectangle2.StrokeThickness = 1;
            rectangle2.Stroke = Brushes.Lime;
            ModifyColorSampleImage.Width = rW;
            ModifyColorSampleImage.Height = rH;
            rectangle4.Width = rW;
            rectangle4.Height = rH;
            rectangle4.StrokeThickness = 1;
            rectangle4.Stroke = Brushes.Lime;
            // Pressing the handle sets USViewer.isSizeAdjustable and releasing it clears the flag;
            // the move handlers read that flag to resize instead of move.
            ModifyColorSampleImage.MouseDown += Rectangle3_MouseDown;
            ModifyColorSampleImage.MouseUp += Rectangle3_MouseUp;

            ModifyColorSampleImage.MouseEnter += Rectangle3_MouseEnter;
            ModifyColorSampleImage.MouseLeave += Rectangle3_MouseLeave;

            // Later code in this class, such as hitResult.Draw(MeasureCanvas) and the z-index
            // changes, goes through these base members.
            MeasureCanvas = MeasureCanvasView;
            MeasureMoveGrid = gridMoves;
        }

        private void UpdateBiopsy()
        {
        }


        /// <summary>
        /// Going live puts the resize handle back on ColorCanvas unless it is already a child
        /// there, because adding an element that already has a parent throws. It also drops
        /// MeasureCanvas to z-index -100 beneath its siblings. Going frozen raises MeasureCanvas to
        /// 100, above them.
        /// </summary>
        private void USViewer_LiveStateChangedEvent(bool obj)
        {
            if (obj)
            {
                if (!ColorCanvas.Children.Contains(ModifyColorSampleImage))
                    ColorCanvas.Children.Add(ModifyColorSampleImage);


                Panel.SetZIndex(MeasureCanvas, -100);
            }
            else
            {
                Panel.SetZIndex(MeasureCanvas, 100);
            }
        }

        /// <summary>
        /// Leaving the handle restores the arrow cursor only when no resize is in progress, so the
        /// resize cursor stays while a resize drag continues outside the handle.
        /// </summary>
        private void Rectangle3_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!USViewer.isSizeAdjustable)
                Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Shows the diagonal resize cursor over the handle only in live mode and only when a
        /// resize is not already under way.
        /// </summary>
        private void Rectangle3_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsLive || USViewer.isSizeAdjustable) return;
            Cursor = Cursors.SizeNWSE;
            e.Handled = true;
        }

        /// <summary>
        /// Ends a resize. The canvases' up handlers, and their move handlers when the button is up,
        /// also clear the flag, so a release elsewhere ends it too.
        /// </summary>
        private void Rectangle3_MouseUp(object sender, MouseButtonEventArgs e)
        {
            USViewer.isSizeAdjustable = false;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Resizing starts only in live mode, the only mode in which the drag handlers send the
        /// window to the probe.
        /// </summary>
        private void Rectangle3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsLive) return;
            USViewer.isSizeAdjustable = true;
            Cursor = Cursors.SizeNWSE;
        }

        /// <summary>
        /// index is zero-based and count is the total: index 0 with count 12 shows 1/12.
        /// </summary>
        public override void UpdateCount(int index, int count)
        {
            var index2 = index + 1;
            ImageCountLabel.Content = index2 + "/" + count;
        }

        /// <summary>
        /// Unknown shows the saved-image label and Freeze the frozen label. Live also drops the
        /// current mark group, clears the measure canvas and restores the resize handle. Every
        /// other state falls through to the replay label.
        /// </summary>
        public override void UpdateState(USViewers.ViewerState freeze)
        {
            if (freeze == USViewers.ViewerState.Unknown)
            {
                StateLabel.Content = Properties.Resources.SavedImage;
                return;
            }

            if (freeze == USViewers.ViewerState.Freeze)
            {
                StateLabel.Content = Properties.Resources.StateFreeze;
                return;
            }

            if (freeze == USViewers.ViewerState.Live)
            {
                // Discards the marks made on the frozen image before live drawing resumes.
                MarkView.TheMarkGroup = null;
                Clear(MeasureCanvasView);
                if (!ColorCanvas.Children.Contains(ModifyColorSampleImage))
                    ColorCanvas.Children.Add(ModifyColorSampleImage);
                StateLabel.Content = Properties.Resources.StateLive;

                return;
            }

            StateLabel.Content = Properties.Resources.StateReplay;
        }

        /// <summary>
        /// Shows a colour Doppler frame. It scan-converts the frame and the colour bar and fills
        /// the gain, steer and velocity labels. It then stores the frame's window bounds in the
        /// shared fields and draws the ruler, the window outline and the resize handle from them.
        /// Nulling powerImage makes the drag handlers use the colour branch.
        /// </summary>
        private void PutColorImage(TorriLin.OldUSKit.EVRELIOColorImage colorImage)
        {
            this.colorImage = colorImage;
            powerImage = null;
            var dsc = ColorDsc;
            // With ?., a converter result of null leaves the image source null instead of
            // throwing; the colour bar below works the same way.
            colorimage.Source = dsc.DscColorImage(colorImage)?.ToBitmapSource();
            PseudoColorBarImage.Source = dsc.PseudoColorBar()?.ToBitmapSource();
            if (Uplabel != null) Uplabel.Visibility = Visibility.Visible;
            if (Downlabel != null) Downlabel.Visibility = Visibility.Visible;
            ColorLabel.Content = "Color";
            GNLabel.Content = "GN: " + colorImage.RawColor.Gain;
            SteerLabel.Content = "Steer: " + colorImage.RawColor.SteerDegree;
            var zoom = colorImage.Zoom;

            // The scale bound is 154000*PRF / (4*F0Hz*cos 60°), with F0 multiplied by 1000000 to
            // get F0Hz. The result is halved and raised by 0.05 before one-decimal formatting.
            // Example: PRF 2000 and F0 4 give 154000*2000 / (4*4000000*0.5) = 38.5, halved to
            // 19.25, plus 0.05 = 19.3.
            var dPRF = colorImage.RawColor.PRF;
            var dRoiF0 = colorImage.RawColor.F0 * 1000000;
            double dVp = 154000;
            var dPRFm = dPRF;
            var dColorangle = Math.Cos(60 * Math.PI / 180);
            var dColorfmax = dVp * dPRFm / (4 * dRoiF0 * dColorangle);
            dColorfmax = dColorfmax / 2 + 0.05;
            Uplabel.Content = dColorfmax.ToString("0.0");
            // The lower label is the negated upper bound, so the scale is symmetric about zero:
            // 19.3 above and -19.3 below in the example.
            dColorfmax = -dColorfmax;
            if (Downlabel != null) Downlabel.Content = dColorfmax.ToString("0.0");


            // These bounds are what the live drag handlers start from and redraw with until the
            // next frame replaces them.
            lineStart = colorImage.RawColor.LineStart;
            lineEnd = colorImage.RawColor.LineEnd;
            sampleStart = colorImage.RawColor.SampleStart;
            sampleEnd = colorImage.RawColor.SampleEnd;

            //颜色窗坐标
            var r1Lt = new USPoint(lineStart, sampleStart);
            // Corners are (line, sample) pairs: lt and rt share sampleStart, lb and rb share
            // sampleEnd, and left and right differ in line. SteerDscMap then places each corner on
            // the canvas for the frame's steer angle.
            var r2Lt = new USPoint(lineEnd, sampleStart);
            var r1Lb = new USPoint(lineStart, sampleEnd);
            var r2Lb = new USPoint(lineEnd, sampleEnd);
            //角度
            var steerDegree = colorImage.RawColor.SteerDegree;

            //坐标角度转换为EE做转换的坐标
            var lt = dsc.SteerDscMap(r1Lt, steerDegree);
            var rt = dsc.SteerDscMap(r2Lt, steerDegree);
            var lb = dsc.SteerDscMap(r1Lb, steerDegree);
            var rb = dsc.SteerDscMap(r2Lb, steerDegree);

            // r1 and r2 are the canvas distances from the converter's centre point to the top-left
            // and bottom-left corners, at the sampleStart and sampleEnd edges; DrawPath gets both.
            // Example: centre (400,-100) and lt (430,-60) give r1 = sqrt(900+1600) = 50.
            var centPoint = dsc.GetCenterPoint();
            var r1 = Math.Sqrt((lt.X - centPoint.X) * (lt.X - centPoint.X) +
                               (lt.Y - centPoint.Y) * (lt.Y - centPoint.Y));
            var r2 = Math.Sqrt((lb.X - centPoint.X) * (lb.X - centPoint.X) +
                               (lb.Y - centPoint.Y) * (lb.Y - centPoint.Y));
            //生成标尺代码
            double colorFocuses = colorImage.ColorFocusPosition();
            // Recorded in the static fields so that Page_Loaded can redraw the same focus mark
            // later.
            oldScale = dsc.M_dbScalePixel;
            oldFocuses = colorFocuses;
            USScaleView.DrawScaleFocus(CanvasRuler, new[] { oldFocuses }, dsc.M_dbScalePixel, Brushes.Lime);

            // Both branches pass the corners in lt, lb, rb, rt order and differ only in the linear
            // flag given to DrawPath. The handle always goes on rb, the lineEnd/sampleEnd corner.
            if (colorImage.IsLinear)
            {
                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y),
                    new Point(rt.X, rt.Y), r1, r2, true, colorImage.DeadRegion);

                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
            }
            else
            {
                dsc.GetCenterPoint();
                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y),
                    new Point(rt.X, rt.Y), r1, r2, false, colorImage.DeadRegion);

                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
            }
        }

        /// <summary>
        /// Power Doppler counterpart of PutColorImage, using the same window, ruler and outline
        /// steps with bounds read from rawPower. It draws the power bar instead of the colour bar
        /// and hides the velocity labels, since no velocity scale is computed for power frames.
        /// Nulling colorImage sends later drags to the power branch.
        /// </summary>
        private void PutPowerImage(TorriLin.OldUSKit.EVRELIOPowerImage powerImage)
        {
            this.powerImage = powerImage;
            colorImage = null;
            var dsc = ColorDsc;
            var zoom = dsc.GetScaleExpand();

            colorimage.Source = dsc.DscPowerImage(powerImage)?.ToBitmapSource();
            PseudoColorBarImage.Source = dsc.PseudoPowerBar()?.ToBitmapSource();
            ColorLabel.Content = "PDI";
            GNLabel.Content = "GN: " + powerImage.rawPower.gain;
            SteerLabel.Content = "Steer: " + powerImage.rawPower.steerDegree;
            if (Uplabel != null) Uplabel.Visibility = Visibility.Hidden;
            if (Downlabel != null) Downlabel.Visibility = Visibility.Hidden;
            // As for colour frames, these bounds are the starting point for live drags until the
            // next frame.
            lineStart = powerImage.rawPower.lineStart;
            lineEnd = powerImage.rawPower.lineEnd;
            sampleStart = powerImage.rawPower.sampleStart;
            sampleEnd = powerImage.rawPower.sampleEnd;

            //角度
            var steerDegree = powerImage.rawPower.steerDegree;

            //颜色窗坐标
            var r1Lt = new USPoint(lineStart, sampleStart);
            var r2Lt = new USPoint(lineEnd, sampleStart);
            var r1Lb = new USPoint(lineStart, sampleEnd);
            var r2Lb = new USPoint(lineEnd, sampleEnd);

            //坐标角度转换为EE做转换的坐标
            var lt = dsc.SteerDscMap(r1Lt, steerDegree);
            var rt = dsc.SteerDscMap(r2Lt, steerDegree);
            var lb = dsc.SteerDscMap(r1Lb, steerDegree);
            var rb = dsc.SteerDscMap(r2Lb, steerDegree);

            // Same centre-to-corner distances as in PutColorImage, taken at the sampleStart and
            // sampleEnd edges.
            var centPoint = dsc.GetCenterPoint();

            var r1 = Math.Sqrt((lt.X - centPoint.X) * (lt.X - centPoint.X) +
                               (lt.Y - centPoint.Y) * (lt.Y - centPoint.Y));
            var r2 = Math.Sqrt((lb.X - centPoint.X) * (lb.X - centPoint.X) +
                               (lb.Y - centPoint.Y) * (lb.Y - centPoint.Y));
            //生成标尺代码
            double powerFoucuse = powerImage.PowerFocusPosition();

            // Kept in the static fields for Page_Loaded's ruler redraw.
            oldScale = dsc.M_dbScalePixel;
            oldFocuses = powerFoucuse;
            USScaleView.DrawScaleFocus(CanvasRuler, new[] { oldFocuses }, dsc.M_dbScalePixel, Brushes.Lime);

            if (powerImage.IsLinear)
            {
                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y),
                    new Point(rt.X, rt.Y), r1, r2, true, powerImage.DeadRegion);

                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
            }
            else
            {
                dsc.GetCenterPoint();
                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y),
                    new Point(rt.X, rt.Y), r1, r2, false, powerImage.DeadRegion);

                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
            }
        }

        /// <summary>
        ///     配置矩形框大小
        /// </summary>
        private void DrawSizablerectangle(Canvas canvas, bool visible, Point point1, Point point2, Point point3,
            Point point4)
        {
            // Centres the 40 by 40 handle image on point3, which every caller passes as rb.
            // Example: rb at (300,200) puts the image's top-left at (280,180).
            Canvas.SetLeft(ModifyColorSampleImage, point3.X - ModifyColorSampleImage.Width / 2);
            Canvas.SetTop(ModifyColorSampleImage, point3.Y - ModifyColorSampleImage.Height / 2);
        }

        /// <summary>
        /// Runs when the page has been laid out. It positions page-relative overlays, redraws the
        /// ruler from the last recorded focus and, if asked, reapplies the stored image.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The measurement result box is 100 by 73, sits 200 pixels in from the right edge and
            // one sixteenth of the height down. On a 1600 by 900 canvas it starts at (1400,
            // 56.25).
            USMeasureGroup.SetTopResultRect(new USRect(MeasureCanvasView.ActualWidth - 200,
                MeasureCanvasView.ActualHeight / 16, 100, 73));

            // The move-button grid's top-left is placed 1.3 times its own size up and left of the
            // point at seven eighths of the page. With a 1600 by 900 page and a 100 by 100 grid
            // that is (1270, 657.5).
            Canvas.SetLeft(gridMoves, ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, ActualHeight * 7 / 8 - 1.3 * gridMoves.Height);
            needRefeshRuler = true;
            var dsc = ColorDsc;
            // Drawn in white here; frame updates and drags draw the focus mark in lime.
            USScaleView.DrawScaleFocus(CanvasRuler, new[] { oldFocuses }, dsc.M_dbScalePixel, Brushes.White);

            // The flag is cleared before the reload, so a SetRawImage that throws is not tried
            // again on the next load; its exception is caught and dropped.
            if (NeedReloadImage)
            {
                NeedReloadImage = false;
                if (generalImage != null)
                    try
                    {
                        SetRawImage(generalImage);
                    }
                    catch (Exception)
                    {
                    }
            }

            // The ?. skips this redraw when MarkView is null.
            MarkView?.Draw(MeasureCanvasView);
        }


        /// <summary>
        /// Left-press handler for the path element, working in MeasureCanvasView coordinates. On a
        /// frozen image it feeds the measure or annotation being created; otherwise it hit-tests
        /// existing marks and either selects one or arms a swipe. In live mode it snapshots the
        /// probe's colour window for the drag that follows.
        /// </summary>
        private void path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(MeasureCanvasView);
                // mousePointColor keeps this press point for the whole drag, and live drags
                // measure their offset from it.
                mousePointColor = e.GetPosition(MeasureCanvasView);
                mouseCtrl = sender;


                if (!IsLive)
                {
                    // A press starts a fresh freehand trace point list.
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new Point(mousePoint.X, mousePoint.Y);
                    var dsc = ColorDsc;
                    // Measure anchors are added in ReDSCMap coordinates, while an annotation and
                    // hit testing below use the raw canvas point.
                    var mapPoint = dsc.ReDSCMap(mousePoint.X, mousePoint.Y);

                    MarkView.Deselect();

                    // Point-placed measures take the press as an anchor; USMeasureTrace is
                    // excluded because its anchors come from the move handler. A trace-type
                    // measure returns at once without a redraw. Any other measure adds the anchor
                    // and, once it reports itself complete, hides the move controls and leaves
                    // creation mode before redrawing.
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                        !(MarkView.CreatingMeasure is USMeasureTrace))
                    {
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");
                            return;
                        }

                        MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");
                        if (MarkView.CreatingMeasure.IsCreateYet())
                        {
                            HideMoveMeasureControls();
                            MarkView.CreatingMeasure = null;
                        }

                        MarkView?.Draw(MeasureCanvasView);
                        return;
                    }

                    // Annotations take the anchor in raw canvas coordinates, unlike measures. When
                    // that anchor completes the annotation, it becomes the selected annotation and
                    // creation ends.
                    if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                    {
                        MarkView.HitTest(mousePoint);
                        var x = (float)mousePoint.X;
                        var y = (float)mousePoint.Y;
                        var newRect = new USRect(x, y, 100, 50);
                        MarkView.CreatingAnnotate.AddAnchor(mousePoint, "0");
                        if (MarkView.CreatingAnnotate.IsCreateYet())
                        {
                            MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }

                        MarkView?.Draw(MeasureCanvasView);
                        return;
                    }

                    // Plain press on a frozen image: a miss arms a swipe from this point, which
                    // the up handler checks against the release position. A hit redraws the mark
                    // that was hit and shows the move buttons when it is a measure.
                    var hitResult = MarkView.HitTest(mousePoint);

                    if (!IsLive)
                        if (hitResult == null)
                        {
                            slidestartPoint.X = mousePoint.X;
                            slidestartPoint.Y = mousePoint.Y;
                            isSliding = true;
                        }

                    mouseCtrl = sender;
                    if (null != hitResult)
                    {
                        ChangeAnchorStateWhenPress();
                        hitResult.Draw(MeasureCanvas);
                        if (hitResult is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    // Live press: records the probe's current window so that each drag step is
                    // computed from these press-time values.
                    MouseDown_LineStart = OperateProbe.GetBCLineStart();
                    MouseDown_LineEnd = OperateProbe.GetBCLineEnd();
                    MouseDown_SampleStart = OperateProbe.GetBCStartPoint();
                    MouseDown_Volume = OperateProbe.GetBCVolume();

                    //当获取不到相关信息时，设定数值
                    if (MouseDown_LineStart == 0 && MouseDown_LineEnd == 0)
                    {
                        // When both line bounds read 0, the defaults 50 and 77 and a volume of 10
                        // are used; MouseDown_SampleStart keeps whatever the probe returned.
                        MouseDown_LineStart = 50;
                        MouseDown_LineEnd = 77;
                        MouseDown_Volume = 10;
                    }
                }
            }
        }

        /// <summary>
        /// Same press logic as path_MouseDown, except that positions are relative to ColorCanvas,
        /// the element whose size ColorDsc gives the converter.
        /// </summary>
        private void ColorCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsMouseDown = true;
                mousePoint = e.GetPosition(ColorCanvas);
                mousePointColor = e.GetPosition(ColorCanvas);
                mouseCtrl = sender;
                if (!IsLive)
                {
                    pointList.Clear();
                    SelectedPoint = mousePoint;
                    startPoint = new Point(mousePoint.X, mousePoint.Y);

                    var dsc = ColorDsc;
                    // ReDSCMap turns the ColorCanvas position into converter coordinates; measures
                    // take these, while annotations and hit testing use the raw point.
                    var mapPoint = dsc.ReDSCMap(mousePoint.X, mousePoint.Y);

                    MarkView.Deselect();

                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                        !(MarkView.CreatingMeasure is USMeasureTrace))
                    {
                        if (MarkView.CreatingMeasure.IsTrace())
                        {
                            MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");
                            return;
                        }

                        MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");
                        if (MarkView.CreatingMeasure.IsCreateYet())
                        {
                            HideMoveMeasureControls();
                            MarkView.CreatingMeasure = null;
                        }

                        MarkView?.Draw(MeasureCanvasView);
                        return;
                    }

                    if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                    {
                        MarkView.HitTest(mousePoint);
                        var x = (float)mousePoint.X;
                        var y = (float)mousePoint.Y;
                        var newRect = new USRect(x, y, 100, 50);
                        MarkView.CreatingAnnotate.AddAnchor(mousePoint, "0");
                        if (MarkView.CreatingAnnotate.IsCreateYet())
                        {
                            MarkView.SelectedAnnotate = MarkView.CreatingAnnotate;
                            MarkView.CreatingAnnotate = null;
                        }

                        MarkView?.Draw(MeasureCanvasView);
                        return;
                    }

                    // Selection, move-grid visibility and swipe arming work as in path_MouseDown.
                    var hitResult = MarkView.HitTest(mousePoint);

                    if (!IsLive)
                        if (hitResult == null)
                        {
                            slidestartPoint.X = mousePoint.X;
                            slidestartPoint.Y = mousePoint.Y;
                            isSliding = true;
                        }

                    mouseCtrl = sender;
                    if (null != hitResult)
                    {
                        ChangeAnchorStateWhenPress();
                        hitResult.Draw(MeasureCanvas);
                        if (hitResult is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    /**
                     * 获取矩形框大小、位置信息
                     */
                    MouseDown_LineStart = OperateProbe.GetBCLineStart();
                    MouseDown_LineEnd = OperateProbe.GetBCLineEnd();
                    MouseDown_SampleStart = OperateProbe.GetBCStartPoint();
                    MouseDown_Volume = OperateProbe.GetBCVolume();

                    //当获取不到相关信息时，设定数值
                    if (MouseDown_LineStart == 0 && MouseDown_LineEnd == 0)
                    {
                        // Same fallback as in path_MouseDown when the probe reports both line
                        // bounds as 0.
                        MouseDown_LineStart = 50;
                        MouseDown_LineEnd = 77;
                        MouseDown_Volume = 10;
                    }
                }
            }
        }

        /// <summary>
        /// Drag and hover handler for the path element. While the left button is held after a
        /// press, it moves the pressed element with the pointer. It then either extends a freehand
        /// trace on a frozen image or moves or resizes the probe's colour window when live.
        /// Separately from any press, it drags a selected measure or arrow anchor; once the button
        /// is up it ends any resize and restores the cursor.
        /// </summary>
        private void path_MouseMove(object sender, MouseEventArgs e)
        {
            var point = e.GetPosition(MeasureCanvasView);
            // Clamps the pointer to the canvas, so traces, anchors and window offsets never use
            // positions outside it.
            if (point.X <= 0) point.X = 0;
            if (point.X > MeasureCanvasView.ActualWidth) point.X = MeasureCanvasView.ActualWidth;
            if (point.Y <= 0) point.Y = 0;
            if (point.Y > MeasureCanvasView.ActualHeight) point.Y = MeasureCanvasView.ActualHeight;
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                // New left = pointer - (previous pointer - old left), which is the old left plus
                // this step's delta. Example: old left 10, previous X 50 and pointer 58 give 18.
                Canvas.SetLeft((UIElement)mouseCtrl, point.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, point.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));

                // Starts from the press-time window; the branches below override only the parts
                // they change.
                var current_lineStart = MouseDown_LineStart;
                var current_lineEnd = MouseDown_LineEnd;
                var current_sampleStart = MouseDown_SampleStart;
                var current_sampleEnd = current_sampleStart + MouseDown_Volume;


                //离线模式
                if (!IsLive)
                {
                    if (point.X <= 0) point.X = 0;
                    if (point.X > MeasureCanvasView.ActualWidth) point.X = MeasureCanvasView.ActualWidth;
                    if (point.Y <= 0) point.Y = 0;
                    if (point.Y > MeasureCanvasView.ActualHeight) point.Y = MeasureCanvasView.ActualHeight;
                    //快速滑动离线有划线
                    try
                    {
                        if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                            MarkView.CreatingMeasure is USMeasureTrace)
                        {
                            // Repeated events at the same position are dropped. The first step
                            // after the press records the press point itself, and later steps
                            // record the pointer.
                            if (lastPosition.Equals(point))
                                return;
                            lastPosition.X = point.X;
                            lastPosition.Y = point.Y;
                            if (pointList.Count == 0)
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            else
                                pointList.Add(point);

                            // The red segment runs from the second-to-last distinct point to the
                            // pointer and is named TraceLine so the up handler can remove it.
                            // Example: after a press at (10,10), a first step to (12,10) leaves
                            // one distinct point and returns before any anchor is added. A next
                            // step to (14,10) draws (10,10)-(14,10) and anchors (14,10).
                            var pDistinct = pointList.Distinct().ToList();
                            var ilen = pDistinct.Count();

                            if (point != startPoint)
                            {
                                var x = new Line();
                                x.Stroke = Brushes.Red;
                                x.StrokeThickness = 1;
                                if (ilen < 2)
                                    return;
                                x.X1 = pDistinct[ilen - 2].X;
                                x.Y1 = pDistinct[ilen - 2].Y;
                                x.X2 = point.X;
                                x.Y2 = point.Y;
                                x.Name = "TraceLine";
                                MeasureCanvasView.Children.Add(x);
                            }


                            // Trace anchors are stored in converter coordinates, while the red
                            // preview lines stay in canvas coordinates.
                            var mapPoint = ColorDsc.ReDSCMap(point.X, point.Y);

                            MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");

                            return;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // The offset is measured in converter units from the press point, not from the
                    // previous step, and truncated to whole units. Example: a press mapping to
                    // (60.2, 100.9) and a pointer mapping to (63.9, 98.1) give xDistance 3 and
                    // yDistance -2.
                    USPoint downPoint = new USPoint(mousePointColor.X, mousePointColor.Y);
                    USPoint convertDownPoint = ColorDsc.ReDSCMap(downPoint);
                    USPoint upPoint = new USPoint(point.X, point.Y);
                    USPoint convertUpPoint = ColorDsc.ReDSCMap(upPoint);
                    var xDistance = (int)(convertUpPoint.X - convertDownPoint.X);
                    var yDistance = (int)(convertUpPoint.Y - convertDownPoint.Y);

                    // With no connected probe the window stays as it is and nothing is redrawn.
                    if (!OperateProbe.IsConnected) return;

                    if (isSizeAdjustable)
                    {
                        current_lineStart = MouseDown_LineStart - xDistance / 2;
                        current_lineEnd = MouseDown_LineEnd + xDistance / 2;
                        if (MouseDown_Volume + yDistance < 4)
                            return;
                        current_sampleStart = MouseDown_SampleStart - yDistance / 2;
                        current_sampleEnd = current_sampleStart + MouseDown_Volume + yDistance;
                    }
                    else
                    {
                        // Moving keeps the width: a horizontal offset shifts both line bounds by
                        // the same amount. The steer angle comes from the colour frame, or from
                        // the power frame when that is the one set.
                        if (xDistance != 0)
                        {
                            int steerDegree = 0;
                            if (colorImage != null && colorImage.RawColor != null)
                            {
                                steerDegree = colorImage.RawColor.SteerDegree;
                            }

                            if (powerImage != null && powerImage.rawPower != null)
                            {
                                steerDegree = powerImage.rawPower.steerDegree;
                            }

                            int newCurrentLineStart = MouseDown_LineStart + xDistance;
                            int newCurrentLineEnd = MouseDown_LineEnd + xDistance;

                            //颜色窗坐标
                            var r1Lt = new USPoint(newCurrentLineStart, sampleStart);
                            var r2Lt = new USPoint(newCurrentLineEnd, sampleStart);
                            var r1Lb = new USPoint(newCurrentLineStart, sampleEnd);
                            var r2Lb = new USPoint(newCurrentLineEnd, sampleEnd);

                            //坐标角度转换为EE做转换的坐标
                            var lt = ColorDsc.SteerDscMap(r1Lt, steerDegree);
                            var rt = ColorDsc.SteerDscMap(r2Lt, steerDegree);
                            var lb = ColorDsc.SteerDscMap(r1Lb, steerDegree);
                            var rb = ColorDsc.SteerDscMap(r2Lb, steerDegree);

                            ColorDsc.SteerDscMap(convertUpPoint, steerDegree);

                            current_lineStart = MouseDown_LineStart + xDistance;
                            current_lineEnd = MouseDown_LineEnd + xDistance;
                        }

                        // A vertical offset moves the window in depth and keeps its press-time
                        // volume. The zero check uses sampleEnd as last returned by the probe.
                        // Example with press start 100, volume 10 and offset -30: a sampleEnd of
                        // 110 gives start 70 and end 80. A sampleEnd of 20 would give -10, so the
                        // window is pinned at start 0 and end 10.
                        if (yDistance != 0)
                        {
                            if ((sampleEnd + yDistance) < 0 || (float)(sampleEnd + yDistance) < 0)
                            {
                                current_sampleStart = 0;
                                current_sampleEnd = current_sampleStart + MouseDown_Volume;
                            }
                            else
                            {
                                current_sampleStart = MouseDown_SampleStart + yDistance;
                                current_sampleEnd = current_sampleStart + MouseDown_Volume;
                            }
                        }
                    }

                    // The probe gets the requested window plus a flag that is true for a move and
                    // false for a resize, and returns the bounds it applied; those replace the
                    // shared fields.
                    var res = OperateProbe.SetColorRectangle(current_lineStart, current_lineEnd, current_sampleStart,
                        current_sampleEnd, !isSizeAdjustable);
                    lineStart = res.Item1;
                    lineEnd = res.Item2;
                    sampleStart = res.Item3;
                    sampleEnd = res.Item4;
                    // Redraws when any returned bound differs from -1. If all four are -1, nothing
                    // is redrawn and the fields hold -1 until the next frame sets them.
                    if ((sampleStart != -1) || (sampleEnd != -1) || (lineStart != -1) || (lineEnd != -1))
                    {
                        if (colorImage != null)
                        {
                            // In the colour branch, a negative returned bound is replaced by the
                            // current frame's raw value before drawing.
                            if (sampleStart < 0)
                                sampleStart = colorImage.RawColor.SampleStart;
                            if (lineStart < 0)
                                lineStart = colorImage.RawColor.LineStart;
                            if (lineEnd < 0)
                                lineEnd = colorImage.RawColor.LineEnd;
                            if (sampleEnd < 0)
                                sampleEnd = colorImage.RawColor.SampleEnd;
                            //颜色窗坐标
                            var r1Lt = new USPoint(lineStart, sampleStart);
                            var r2Lt = new USPoint(lineEnd, sampleStart);
                            var r1Lb = new USPoint(lineStart, sampleEnd);
                            var r2Lb = new USPoint(lineEnd, sampleEnd);
                            //角度
                            var steerDegree = colorImage.RawColor.SteerDegree;
                            //坐标角度转换为EE做转换的坐标
                            var lt = ColorDsc.SteerDscMap(r1Lt, steerDegree);
                            var rt = ColorDsc.SteerDscMap(r2Lt, steerDegree);
                            var lb = ColorDsc.SteerDscMap(r1Lb, steerDegree);
                            var rb = ColorDsc.SteerDscMap(r2Lb, steerDegree);

                            var centPoint = ColorDsc.GetCenterPoint();
                            var r1 = Math.Sqrt((lt.X - centPoint.X) * (lt.X - centPoint.X) +
                                               (lt.Y - centPoint.Y) * (lt.Y - centPoint.Y));
                            var r2 = Math.Sqrt((lb.X - centPoint.X) * (lb.X - centPoint.X) +
                                               (lb.Y - centPoint.Y) * (lb.Y - centPoint.Y));
                            //生成标尺代码
                            double colorFocuses = colorImage.ColorFocusPosition();

                            // The ruler and outline redraw repeats PutColorImage's steps with the
                            // newly applied bounds.
                            oldScale = ColorDsc.M_dbScalePixel;
                            oldFocuses = colorFocuses;
                            USScaleView.DrawScaleFocus(CanvasRuler, new[] { oldFocuses },
                                ColorDsc.M_dbScalePixel, Brushes.Lime);

                            if (colorImage.IsLinear)
                            {
                                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, true,
                                    colorImage.DeadRegion);

                                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y),
                                    new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
                            }
                            else
                            {
                                ColorDsc.GetCenterPoint();
                                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, false,
                                    colorImage.DeadRegion);

                                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y),
                                    new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
                            }
                        }

                        // The power branch draws with the returned bounds as they are, with no
                        // fallback for negative values.
                        if (powerImage != null)
                        {
                            var r1Lt = new USPoint(lineStart, sampleStart);
                            var r2Lt = new USPoint(lineEnd, sampleStart);
                            var r1Lb = new USPoint(lineStart, sampleEnd);
                            var r2Lb = new USPoint(lineEnd, sampleEnd);

                            //角度
                            var steerDegree = powerImage.rawPower.steerDegree;

                            //坐标角度转换为EE做转换的坐标
                            var lt = ColorDsc.SteerDscMap(r1Lt, steerDegree);
                            var rt = ColorDsc.SteerDscMap(r2Lt, steerDegree);
                            var lb = ColorDsc.SteerDscMap(r1Lb, steerDegree);
                            var rb = ColorDsc.SteerDscMap(r2Lb, steerDegree);

                            var centPoint = ColorDsc.GetCenterPoint();
                            var r1 = Math.Sqrt((lt.X - centPoint.X) * (lt.X - centPoint.X) +
                                               (lt.Y - centPoint.Y) * (lt.Y - centPoint.Y));
                            var r2 = Math.Sqrt((lb.X - centPoint.X) * (lb.X - centPoint.X) +
                                               (lb.Y - centPoint.Y) * (lb.Y - centPoint.Y));
                            //生成标尺代码
                            double powerFocuses = powerImage.PowerFocusPosition();

                            oldScale = ColorDsc.M_dbScalePixel;
                            oldFocuses = powerFocuses;
                            USScaleView.DrawScaleFocus(CanvasRuler, new[] { oldFocuses },
                                ColorDsc.M_dbScalePixel, Brushes.Lime);

                            if (powerImage.IsLinear)
                            {
                                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, true,
                                    powerImage.DeadRegion);

                                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y),
                                    new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
                            }
                            else
                            {
                                ColorDsc.GetCenterPoint();
                                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, false, powerImage.DeadRegion);

                                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y),
                                    new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
                            }
                        }
                    }
                }

                // Stored so the next step moves the pressed element only by the movement since
                // this one.
                mousePoint = point;
            }

            // A selected anchor of a completed measure follows the pointer on every move when
            // PressToMoveAnchor is off; when it is on, the anchor moves only while the left button
            // is down. Positions here are raw canvas coordinates.
            if (MarkView.SelectedAnchor != null && MarkView.SelectedMeasure.IsCreateYet())
            {
                if (!PressToMoveAnchor || e.LeftButton == MouseButtonState.Pressed)
                {
                    MarkView.SelectedMeasure.SetPosition(point.X, point.Y);
                    MarkView.SelectedMeasure.Draw(MeasureCanvasView);
                }
            }

            // The selected arrow's anchor follows the same PressToMoveAnchor rule.
            if (!PressToMoveAnchor || e.LeftButton == MouseButtonState.Pressed)
            {
                var arrow = MarkView.SelectedArrow as USArrow;
                if (arrow != null && arrow.GetSelectedAnchor() != null)
                {
                    arrow.SetPosition(point.X, point.Y);
                    MarkView.SelectedArrow.Draw(MeasureCanvasView);
                }
            }

            // Any move with the button up ends a resize, which covers releases outside the handle.
            // The cursor returns to an arrow only when nothing is being created.
            if (e.LeftButton == MouseButtonState.Released)
            {
                USViewer.isSizeAdjustable = false;
                if (MarkView.CreatingMeasure == null && MarkView.CreatingAnnotate == null)
                    Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same drag, trace, window and anchor logic as path_MouseMove, with pointer positions
        /// taken relative to ColorCanvas and clamped to its size; the temporary trace lines still
        /// go on MeasureCanvasView.
        /// </summary>
        private void ColorCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            var point = e.GetPosition(ColorCanvas);
            if (point.X <= 0) point.X = 0;
            if (point.X > ColorCanvas.ActualWidth) point.X = ColorCanvas.ActualWidth;
            if (point.Y <= 0) point.Y = 0;
            if (point.Y > ColorCanvas.ActualHeight) point.Y = ColorCanvas.ActualHeight;
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Canvas.SetLeft((UIElement)mouseCtrl, point.X - (mousePoint.X - Canvas.GetLeft((UIElement)mouseCtrl)));
                Canvas.SetTop((UIElement)mouseCtrl, point.Y - (mousePoint.Y - Canvas.GetTop((UIElement)mouseCtrl)));

                var current_lineStart = MouseDown_LineStart;
                var current_lineEnd = MouseDown_LineEnd;
                var current_sampleStart = MouseDown_SampleStart;
                var current_sampleEnd = current_sampleStart + MouseDown_Volume;


                //离线模式
                if (!IsLive)
                {
                    if (point.X <= 0) point.X = 0;
                    if (point.X > ColorCanvas.ActualWidth) point.X = ColorCanvas.ActualWidth;
                    if (point.Y <= 0) point.Y = 0;
                    if (point.Y > ColorCanvas.ActualHeight) point.Y = ColorCanvas.ActualHeight;
                    //快速滑动离线有划线
                    try
                    {
                        if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                            MarkView.CreatingMeasure is USMeasureTrace)
                        {
                            if (lastPosition.Equals(point))
                                return;
                            lastPosition.X = point.X;
                            lastPosition.Y = point.Y;
                            if (pointList.Count == 0)
                                pointList.Add(new Point(startPoint.X, startPoint.Y));
                            else
                                pointList.Add(point);
                            var pDistinct = pointList.Distinct().ToList();
                            var ilen = pDistinct.Count();
                            if (point != startPoint)
                            {
                                var x = new Line();
                                x.Stroke = Brushes.Red;
                                x.StrokeThickness = 1;
                                if (ilen < 2)
                                    return;
                                x.X1 = pDistinct[ilen - 2].X;
                                x.Y1 = pDistinct[ilen - 2].Y;
                                x.X2 = point.X;
                                x.Y2 = point.Y;
                                x.Name = "TraceLine";
                                MeasureCanvasView.Children.Add(x);
                            }

                            var mapPoint = ColorDsc.ReDSCMap(point.X, point.Y);
                            MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");

                            return;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // As in path_MouseMove, the offset runs from the press point in converter
                    // units, so the window position depends on total travel and not on how many
                    // move events arrived.
                    USPoint downPoint = new USPoint(mousePointColor.X, mousePointColor.Y);
                    USPoint convertDownPoint = ColorDsc.ReDSCMap(downPoint);
                    USPoint upPoint = new USPoint(point.X, point.Y);
                    USPoint convertUpPoint = ColorDsc.ReDSCMap(upPoint);
                    var xDistance = (int)(convertUpPoint.X - convertDownPoint.X);
                    var yDistance = (int)(convertUpPoint.Y - convertDownPoint.Y);

                    if (!OperateProbe.IsConnected) return;

                    // Resize and move rules match path_MouseMove: a resize needs a resulting
                    // volume of at least 4, and a move keeps the width and the volume.
                    if (isSizeAdjustable)
                    {
                        current_lineStart = MouseDown_LineStart - xDistance / 2;
                        current_lineEnd = MouseDown_LineEnd + xDistance / 2;
                        if (MouseDown_Volume + yDistance < 4)
                            return;
                        current_sampleStart = MouseDown_SampleStart - yDistance / 2;
                        current_sampleEnd = current_sampleStart + MouseDown_Volume + yDistance;
                    }
                    else
                    {
                        if (xDistance != 0)
                        {
                            int steerDegree = 0;
                            if (colorImage != null && colorImage.RawColor != null)
                            {
                                steerDegree = colorImage.RawColor.SteerDegree;
                            }

                            if (powerImage != null && powerImage.rawPower != null)
                            {
                                steerDegree = powerImage.rawPower.steerDegree;
                            }

                            int newCurrentLineStart = MouseDown_LineStart + xDistance;
                            int newCurrentLineEnd = MouseDown_LineEnd + xDistance;

                            //颜色窗坐标
                            var r1Lt = new USPoint(newCurrentLineStart, sampleStart);
                            var r2Lt = new USPoint(newCurrentLineEnd, sampleStart);
                            var r1Lb = new USPoint(newCurrentLineStart, sampleEnd);
                            var r2Lb = new USPoint(newCurrentLineEnd, sampleEnd);

                            //坐标角度转换为EE做转换的坐标
                            var lt = ColorDsc.SteerDscMap(r1Lt, steerDegree);
                            var rt = ColorDsc.SteerDscMap(r2Lt, steerDegree);
                            var lb = ColorDsc.SteerDscMap(r1Lb, steerDegree);
                            var rb = ColorDsc.SteerDscMap(r2Lb, steerDegree);

                            ColorDsc.SteerDscMap(convertUpPoint, steerDegree);

                            current_lineStart = MouseDown_LineStart + xDistance;
                            current_lineEnd = MouseDown_LineEnd + xDistance;
                        }

                        if (yDistance != 0)
                        {
                            if ((sampleEnd + yDistance) < 0 || (float)(sampleEnd + yDistance) < 0)
                            {
                                current_sampleStart = 0;
                                current_sampleEnd = current_sampleStart + MouseDown_Volume;
                            }
                            else
                            {
                                current_sampleStart = MouseDown_SampleStart + yDistance;
                                current_sampleEnd = current_sampleStart + MouseDown_Volume;
                            }
                        }
                    }

                    // The probe's applied bounds become the shared fields, which the next
                    // PutColorImage or PutPowerImage overwrites again.
                    var res = OperateProbe.SetColorRectangle(current_lineStart, current_lineEnd, current_sampleStart,
                        current_sampleEnd, !isSizeAdjustable);
                    lineStart = res.Item1;
                    lineEnd = res.Item2;
                    sampleStart = res.Item3;
                    sampleEnd = res.Item4;
                    if ((sampleStart != -1) || (sampleEnd != -1) || (lineStart != -1) || (lineEnd != -1))
                    {
                        if (colorImage != null)
                        {
                            if (sampleStart < 0)
                                sampleStart = colorImage.RawColor.SampleStart;
                            if (lineStart < 0)
                                lineStart = colorImage.RawColor.LineStart;
                            if (lineEnd < 0)
                                lineEnd = colorImage.RawColor.LineEnd;
                            if (sampleEnd < 0)
                                sampleEnd = colorImage.RawColor.SampleEnd;
                            //颜色窗坐标
                            var r1Lt = new USPoint(lineStart, sampleStart);
                            var r2Lt = new USPoint(lineEnd, sampleStart);
                            var r1Lb = new USPoint(lineStart, sampleEnd);
                            var r2Lb = new USPoint(lineEnd, sampleEnd);
                            //角度
                            var steerDegree = colorImage.RawColor.SteerDegree;
                            //坐标角度转换为EE做转换的坐标
                            var lt = ColorDsc.SteerDscMap(r1Lt, steerDegree);
                            var rt = ColorDsc.SteerDscMap(r2Lt, steerDegree);
                            var lb = ColorDsc.SteerDscMap(r1Lb, steerDegree);
                            var rb = ColorDsc.SteerDscMap(r2Lb, steerDegree);

                            var centPoint = ColorDsc.GetCenterPoint();

                            var r1 = Math.Sqrt((lt.X - centPoint.X) * (lt.X - centPoint.X) +
                                               (lt.Y - centPoint.Y) * (lt.Y - centPoint.Y));
                            var r2 = Math.Sqrt((lb.X - centPoint.X) * (lb.X - centPoint.X) +
                                               (lb.Y - centPoint.Y) * (lb.Y - centPoint.Y));
                            //生成标尺代码
                            double colorFocuses = colorImage.ColorFocusPosition();

                            oldScale = ColorDsc.M_dbScalePixel;
                            oldFocuses = colorFocuses;
                            USScaleView.DrawScaleFocus(CanvasRuler, new[] { oldFocuses },
                                ColorDsc.M_dbScalePixel, Brushes.Lime);

                            if (colorImage.IsLinear)
                            {
                                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, true,
                                    colorImage.DeadRegion);

                                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y),
                                    new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
                            }
                            else
                            {
                                ColorDsc.GetCenterPoint();
                                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, false,
                                    colorImage.DeadRegion);

                                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y),
                                    new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
                            }
                        }

                        // Power frames are redrawn with the returned bounds as they are, as in
                        // path_MouseMove.
                        if (powerImage != null)
                        {
                            var r1Lt = new USPoint(lineStart, sampleStart);
                            var r2Lt = new USPoint(lineEnd, sampleStart);
                            var r1Lb = new USPoint(lineStart, sampleEnd);
                            var r2Lb = new USPoint(lineEnd, sampleEnd);

                            //角度
                            var steerDegree = powerImage.rawPower.steerDegree;

                            //坐标角度转换为EE做转换的坐标
                            var lt = ColorDsc.SteerDscMap(r1Lt, steerDegree);
                            var rt = ColorDsc.SteerDscMap(r2Lt, steerDegree);
                            var lb = ColorDsc.SteerDscMap(r1Lb, steerDegree);
                            var rb = ColorDsc.SteerDscMap(r2Lb, steerDegree);

                            var centPoint = ColorDsc.GetCenterPoint();

                            var r1 = Math.Sqrt((lt.X - centPoint.X) * (lt.X - centPoint.X) +
                                               (lt.Y - centPoint.Y) * (lt.Y - centPoint.Y));
                            var r2 = Math.Sqrt((lb.X - centPoint.X) * (lb.X - centPoint.X) +
                                               (lb.Y - centPoint.Y) * (lb.Y - centPoint.Y));
                            //生成标尺代码
                            double powerFocuses = powerImage.PowerFocusPosition();

                            oldScale = ColorDsc.M_dbScalePixel;
                            oldFocuses = powerFocuses;
                            USScaleView.DrawScaleFocus(CanvasRuler, new[] { oldFocuses },
                                ColorDsc.M_dbScalePixel, Brushes.Lime);

                            if (powerImage.IsLinear)
                            {
                                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, true,
                                    powerImage.DeadRegion);

                                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y),
                                    new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
                            }
                            else
                            {
                                ColorDsc.GetCenterPoint();
                                DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y),
                                    new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, false, powerImage.DeadRegion);

                                DrawSizablerectangle(MeasureCanvasView, isSizeAdjustable, new Point(lt.X, lt.Y),
                                    new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
                            }
                        }
                    }
                }

                // Kept for the next step's element move.
                mousePoint = point;
            }

            // Anchor and arrow dragging here take ColorCanvas positions but draw on
            // MeasureCanvasView.
            if (MarkView.SelectedAnchor != null && MarkView.SelectedMeasure.IsCreateYet())
            {
                if (!PressToMoveAnchor || e.LeftButton == MouseButtonState.Pressed)
                {
                    MarkView.SelectedMeasure.SetPosition(point.X, point.Y);
                    MarkView.SelectedMeasure.Draw(MeasureCanvasView);
                }
            }

            if (!PressToMoveAnchor || e.LeftButton == MouseButtonState.Pressed)
            {
                var arrow = MarkView.SelectedArrow as USArrow;
                if (arrow != null && arrow.GetSelectedAnchor() != null)
                {
                    arrow.SetPosition(point.X, point.Y);
                    MarkView.SelectedArrow.Draw(MeasureCanvasView);
                }
            }

            if (e.LeftButton == MouseButtonState.Released)
            {
                USViewer.isSizeAdjustable = false;
                if (MarkView.CreatingMeasure == null && MarkView.CreatingAnnotate == null)
                    Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Ends a press on the path element. On a frozen image it finishes any freehand trace,
        /// removes the temporary red lines and checks for a swipe. In both modes it clears the
        /// press and resize state.
        /// </summary>
        private void path_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                if (!IsLive)
                {
                    IsMouseDown = false;
                    var point = e.GetPosition(MeasureCanvasView);

                    #region 绘制彩色轨迹

                    // ClosePath ends the current outline; creation mode is left only when the
                    // measure then reports itself complete.
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                        MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        (MarkView.CreatingMeasure as USMeasureTrace).ClosePath();
                        // A trace ratio takes a second outline before it is complete.
                        if (MarkView.CreatingMeasure.IsCreateYet())
                        {
                            MarkView.CreatingMeasure = null;
                        }
                        MarkView?.Draw(MeasureCanvasView);
                        // Removes one TraceLine per pass and rescans from the start, because
                        // removing an item shifts the later indices. A pass that meets a child
                        // that is not a TraceLine, while no TraceLine remains anywhere, returns
                        // from the whole handler. So when a trace was open, the swipe check, the
                        // mousePointColor update and the cursor reset below do not run.
                        while (true)
                        {
                            var count = MeasureCanvasView.Children.Count;

                            for (var i = 0; i < count; i++)
                            {
                                var currentItem = new Line();
                                if (MeasureCanvasView.Children[i] is Line) currentItem = (Line)MeasureCanvasView.Children[i];

                                if (MeasureCanvasView.Children[i] is Line && currentItem.Name.ToString() == "TraceLine")
                                {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    break;
                                }

                                var b = true;
                                foreach (object obj in MeasureCanvasView.Children)
                                {
                                    var a = new Line();
                                    if (obj is Line && (obj as Line).Name.ToString() == "TraceLine")
                                    {
                                        b = false;
                                        break;
                                    }

                                    b = true;
                                }

                                if (b) return;
                            }
                        }
                    }

                    #endregion

                    // A swipe is armed only when the press missed every mark. More than 120 pixels
                    // rightward calls SlideRight and more than 120 leftward calls SlideLeft;
                    // vertical travel is ignored. Example: press at x 400 and release at 250 give
                    // -150 and SlideLeft.
                    if (isSliding)
                        if (point.X - slidestartPoint.X > 120)
                        {
                            SlideRight();
                        }
                        else if (point.X - slidestartPoint.X < -120)
                        {
                            SlideLeft();
                        }

                    isSliding = false;
                }

                IsMouseDown = false;
                // In live mode this is set to the release position; every left press sets it
                // again.
                mousePointColor = e.GetPosition(MeasureCanvasView);
            }

            // Runs even when this element saw no press, so a release over it always ends a resize.
            USViewer.isSizeAdjustable = false;
            if (MarkView.CreatingMeasure == null && MarkView.CreatingAnnotate == null)
                Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Same as path_MouseUp, with ColorCanvas positions for the swipe check.
        /// </summary>
        private void ColorCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                if (!IsLive)
                {
                    IsMouseDown = false;
                    var point = e.GetPosition(ColorCanvas);

                    #region 绘制彩色轨迹

                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                        MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        (MarkView.CreatingMeasure as USMeasureTrace).ClosePath();
                        // A trace ratio takes a second outline before it is complete.
                        if (MarkView.CreatingMeasure.IsCreateYet())
                        {
                            MarkView.CreatingMeasure = null;
                        }
                        MarkView?.Draw(MeasureCanvasView);
                        // Same removal loop as path_MouseUp; its return also skips the swipe and
                        // cursor steps.
                        while (true)
                        {
                            var count = MeasureCanvasView.Children.Count;

                            for (var i = 0; i < count; i++)
                            {
                                var currentItem = new Line();
                                if (MeasureCanvasView.Children[i] is Line) currentItem = (Line)MeasureCanvasView.Children[i];

                                if (MeasureCanvasView.Children[i] is Line && currentItem.Name.ToString() == "TraceLine")
                                {
                                    MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                    break;
                                }

                                var b = true;
                                foreach (object obj in MeasureCanvasView.Children)
                                {
                                    var a = new Line();
                                    if (obj is Line && (obj as Line).Name.ToString() == "TraceLine")
                                    {
                                        b = false;
                                        break;
                                    }

                                    b = true;
                                }

                                if (b) return;
                            }
                        }
                    }

                    #endregion

                    // Same 120-pixel horizontal swipe thresholds as path_MouseUp.
                    if (isSliding)
                        if (point.X - slidestartPoint.X > 120)
                        {
                            SlideRight();
                        }
                        else if (point.X - slidestartPoint.X < -120)
                        {
                            SlideLeft();
                        }

                    isSliding = false;
                }

                IsMouseDown = false;
                mousePointColor = e.GetPosition(ColorCanvas);
            }

            USViewer.isSizeAdjustable = false;
            if (MarkView.CreatingMeasure == null && MarkView.CreatingAnnotate == null)
                Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sets the shared static resize flag read by the move handlers; a handle press, every
        /// mouse-up and every move with the button released also change it.
        /// </summary>
        public void EnableSizeAdjust(bool enable)
        {
            isSizeAdjustable = enable;
        }

        /// <summary>
        /// Reads the same shared static flag.
        /// </summary>
        public bool IsSizeAdjustable()
        {
            return isSizeAdjustable;
        }


        /// <summary>
        /// Press handler for the rectangle canvas, with no live or frozen split. It feeds a measure
        /// or annotation being created, or hit-tests for selection. After that, for any button, it
        /// redraws, hit-tests mousePoint again and arms a swipe on a miss. For a non-left press,
        /// mousePoint still holds the previous press position.
        /// </summary>
        private void RectangleCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                pointList.Clear();
                IsMouseDown = true;
                mousePoint = e.GetPosition(MeasureCanvasView);
                mouseCtrl = sender;
                SelectedPoint = mousePoint;
                startPoint = new Point(mousePoint.X, mousePoint.Y);
                MarkView.Deselect();
                var mapPoint = ColorDsc.ReDSCMap(mousePoint.X, mousePoint.Y);
                if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                    !(MarkView.CreatingMeasure is USMeasureTrace))
                {
                    // A trace-type measure only takes the anchor. Other measures take it, leave
                    // creation mode once complete, and redraw.
                    if (MarkView.CreatingMeasure.IsTrace())
                    {
                        MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");
                    }
                    else
                    {
                        MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");
                        if (MarkView.CreatingMeasure.IsCreateYet())
                        {
                            MarkView.CreatingMeasure = null;
                            gridMoves.Visibility = Visibility;
                        }

                        var hitResult = MarkView.HitTest(mousePoint);
                        if (null != hitResult && hitResult is USMeasure)
                        {
                            gridMoves.Visibility = Visibility;
                        }

                        MarkView?.Draw(MeasureCanvasView);
                    }
                }
                else if (MarkView.CreatingAnnotate != null && !MarkView.CreatingAnnotate.IsCreateYet())
                {
                    MarkView.HitTest(mousePoint);
                    var x = (float)mousePoint.X;
                    var y = (float)mousePoint.Y;
                    var newRect = new USRect(x, y, 100, 50);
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
                    // When nothing is being created, a hit on a measure shows the move buttons and
                    // a miss hides them.
                    var hitResult2 = MarkView.HitTest(mousePoint);

                    if (hitResult2 != null)
                    {
                        if (hitResult2 is USMeasure)
                        {
                            gridMoves.Visibility = Visibility.Visible;
                            MarkView?.Draw(MeasureCanvasView);
                        }
                    }

                    else
                    {
                        gridMoves.Visibility = Visibility.Hidden;
                    }
                }
            }
            MarkView?.Draw(MeasureCanvasView);
            var hitResult3 = MarkView.HitTest(mousePoint);

            if (hitResult3 == null)
            {
                slidestartPoint.X = mousePoint.X;
                slidestartPoint.Y = mousePoint.Y;
                isSliding = true;
            }
        }


        /// <summary>
        /// While the left button is held, extends a freehand trace exactly as path_MouseMove does,
        /// or drags the selected measure's anchor to the clamped pointer. The selected measure is
        /// redrawn on each step, and exceptions from either path are caught and dropped.
        /// </summary>
        private void RectangleCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                var point = e.GetPosition(MeasureCanvasView);
                if (point.X <= 0) point.X = 0;
                if (point.X > MeasureCanvasView.ActualWidth) point.X = MeasureCanvasView.ActualWidth;
                if (point.Y <= 0) point.Y = 0;
                if (point.Y > MeasureCanvasView.ActualHeight) point.Y = MeasureCanvasView.ActualHeight;

                //快速滑动离线有划线
                try
                {
                    if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                        MarkView.CreatingMeasure is USMeasureTrace)
                    {
                        if (lastPosition.Equals(point))
                            return;
                        lastPosition.X = point.X;
                        lastPosition.Y = point.Y;
                        if (pointList.Count == 0)
                            pointList.Add(new Point(startPoint.X, startPoint.Y));
                        else
                            pointList.Add(point);
                        var pDistinct = pointList.Distinct().ToList();
                        var ilen = pDistinct.Count();
                        if (point != startPoint)
                        {
                            var x = new Line();
                            x.Stroke = Brushes.Red;
                            x.StrokeThickness = 1;
                            if (ilen < 2)
                                return;
                            x.X1 = pDistinct[ilen - 2].X;
                            x.Y1 = pDistinct[ilen - 2].Y;
                            x.X2 = point.X;
                            x.Y2 = point.Y;
                            x.Name = "TraceLine";
                            MeasureCanvasView.Children.Add(x);
                        }

                        var mapPoint = ColorDsc.ReDSCMap(point.X, point.Y);
                        MarkView.CreatingMeasure.AddAnchor(mapPoint.X, mapPoint.Y, "0");

                        return;
                    }

                    // Here anchor dragging needs the button down and does not check
                    // PressToMoveAnchor or whether the measure is complete.
                    if (MarkView.SelectedAnchor != null)
                    {
                        MarkView.SelectedMeasure.SetPosition(point.X, point.Y);
                        MarkView.SelectedMeasure.Draw(MeasureCanvasView);
                    }

                    MarkView.SelectedMeasure.Draw(MeasureCanvasView);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Ends a press on the rectangle canvas. A freehand trace is closed and creation mode is
        /// left at once, even before the measure reports completion, unlike the other up handlers.
        /// The removal loop's return then skips the swipe check. Otherwise the cursor is reset to
        /// an arrow whether or not anything is being created.
        /// </summary>
        private void RectangleCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDown)
            {
                IsMouseDown = false;
                var point = e.GetPosition(MeasureCanvasView);

                if (MarkView.CreatingMeasure != null && !MarkView.CreatingMeasure.IsCreateYet() &&
                    MarkView.CreatingMeasure is USMeasureTrace)
                {
                    (MarkView.CreatingMeasure as USMeasureTrace).ClosePath();
                    MarkView.CreatingMeasure = null;
                    MarkView?.Draw(MeasureCanvasView);
                    while (true)
                    {
                        var count = MeasureCanvasView.Children.Count;

                        for (var i = 0; i < count; i++)
                        {
                            var currentItem = new Line();
                            if (MeasureCanvasView.Children[i] is Line) currentItem = (Line)MeasureCanvasView.Children[i];

                            if (MeasureCanvasView.Children[i] is Line && currentItem.Name.ToString() == "TraceLine")
                            {
                                MeasureCanvasView.Children.Remove(MeasureCanvasView.Children[i]);
                                break;
                            }

                            var b = true;
                            foreach (object obj in MeasureCanvasView.Children)
                            {
                                var a = new Line();
                                if (obj is Line && (obj as Line).Name.ToString() == "TraceLine")
                                {
                                    b = false;
                                    break;
                                }

                                b = true;
                            }

                            if (b) return;
                        }
                    }
                }

                // Same 120-pixel horizontal swipe thresholds as the other up handlers.
                if (isSliding)
                    if (point.X - slidestartPoint.X > 120)
                    {
                        SlideRight();
                    }
                    else if (point.X - slidestartPoint.X < -120)
                    {
                        SlideLeft();
                    }

                isSliding = false;
            }

            USViewer.isSizeAdjustable = false;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Nudges the selected anchor one MeasureMoveTick in the direction named by the pressed
        /// image (btnUp, btnDown, btnLeft or btnRight), then starts a repeat timer. With a tick of
        /// 1, btnUp moves an anchor at (100,50) to (100,49). That point is then passed through
        /// ReDSCMap and stored as the anchor's Location.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var anchor = MarkView.SelectedAnchor;

            if (anchor == null) return;

            var buttonName = ((Image)sender).Name.ToString();

            var nextX = anchor.positionX;
            var nextY = anchor.positionY;

            if (buttonName == "btnUp")
                nextY -= MeasureMoveTick;

            if (buttonName == "btnDown")
                nextY += MeasureMoveTick;

            if (buttonName == "btnLeft")
                nextX -= MeasureMoveTick;

            if (buttonName == "btnRight")
                nextX += MeasureMoveTick;

            var point = ColorDsc.ReDSCMap(nextX, nextY);
            anchor.Location.DscX = (float)point.X;
            anchor.Location.DscY = (float)point.Y;

            MarkView?.Draw(MeasureCanvasView);

            // The first repeat comes after 200 ms, and MoveMeasure then shortens the interval to 1
            // ms so that holding the button keeps moving the anchor. Each press creates a new
            // timer, and the release handlers stop the one held in timerMoveMeasure.
            timerMoveMeasure = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(200)
            };
            // The Tag carries the button name so MoveMeasure knows the direction.
            timerMoveMeasure.Tag = buttonName;
            timerMoveMeasure.Tick += MoveMeasure;
            timerMoveMeasure.Start();

            // Marking the preview event handled suppresses the matching bubbling
            // MouseLeftButtonDown, so parent press handlers do not also run.
            e.Handled = true;
        }

        /// <summary>
        /// Replaced on each press of a move button; the stop handlers act on the instance stored
        /// here.
        /// </summary>
        private DispatcherTimer timerMoveMeasure = new DispatcherTimer();

        /// <summary>
        /// Timer tick: repeats the nudge for the direction in the timer's Tag, reading the
        /// currently selected anchor each time, and redraws.
        /// </summary>
        private void MoveMeasure(object sender, EventArgs e)
        {
            var anchor = MarkView.SelectedAnchor;
            var nextX = anchor.positionX;
            var nextY = anchor.positionY;

            timerMoveMeasure.Interval = TimeSpan.FromMilliseconds(1);

            if (timerMoveMeasure.Tag.ToString() == "btnUp")
                nextY -= MeasureMoveTick;

            if (timerMoveMeasure.Tag.ToString() == "btnDown")
                nextY += MeasureMoveTick;

            if (timerMoveMeasure.Tag.ToString() == "btnLeft")
                nextX -= MeasureMoveTick;

            if (timerMoveMeasure.Tag.ToString() == "btnRight")
                nextX += MeasureMoveTick;

            var point = ColorDsc.ReDSCMap(nextX, nextY);
            anchor.Location.DscX = (float)point.X;
            anchor.Location.DscY = (float)point.Y;

            MarkView?.Draw(MeasureCanvasView);
        }


        /// <summary>
        /// Release, pointer leave and touch-up all stop the repeat, so sliding off the button also
        /// ends continuous movement.
        /// </summary>
        private void btnMoves_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
                timerMoveMeasure.Stop();
        }

        private void btnUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
                timerMoveMeasure.Stop();
        }

        private void btnMoves_TouchUp(object sender, TouchEventArgs e)
        {
            if (timerMoveMeasure.IsEnabled)
                timerMoveMeasure.Stop();
        }

        /// <summary>
        /// Hides the anchor move controls and both biopsy button sets.
        /// </summary>
        private void btnVisible_Click(object sender, MouseButtonEventArgs e)
        {
            HideMoveMeasureControls();
            Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
            Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Leaving the rectangle canvas hides the move controls.
        /// </summary>
        private void RectangleCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMoveMeasureControls();
        }


        /// <summary>
        /// Starts creating a mark unless one is already being created. Measures are capped at four
        /// per mark group, and a second freehand trace is refused when the group already has one.
        /// The mark is added to MarkView and then set up by kind. A measure becomes
        /// CreatingMeasure, scaled from the converter after a reset to the current image. An
        /// annotation becomes CreatingAnnotate. An arrow is attached to the measure canvas, and the
        /// cursor is pulled back into view.
        /// </summary>
        public override async Task CreatMark(USMark mark)
        {
            // The selected annotation is cleared even when the method returns early below.
            MarkView.SelectedAnnotate = null;
            if (MarkView.CreatingAnnotate != null)
                return;

            if (MarkView.CreatingMeasure != null)
                return;

            // With four measures already present, a message is shown and nothing is added.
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
            var meas = mark as USMeasure;
            if (meas != null)
            {
                // Clicking the measure's info element removes it through RemoveCurrentMeasure.
                meas.measureInfo.Click += RemoveCurrentMeasure;
                MarkView.CreatingMeasure = meas;

                MarkView.CreatingMeasure.SetAnchorBitmap();
                MarkView.CurrentMeasureCanvas = MeasureCanvasView;
                var dsc = ColorDsc;
                // The pixel scale is read after resetting the converter to generalImage, so the
                // new measure takes that image's scale.
                dsc.ResetCurrentDSConverter(generalImage);
                var scale = (float)dsc.M_dbScalePixel;
                MarkView.CreatingMeasure.SetScale(scale);
            }
            else
            {
                var current = mark as USAnnotate;
                if (current != null)
                {
                    current.AnnotateEdit.Click += RemoveCurrentAnnotate;
                    MarkView.CreatingAnnotate = (USAnnotate)mark;
                }
                else
                {
                    var arrow = mark as USArrow;
                    if (arrow != null)
                    {
                        arrow.CurrentMeasureCanvas = MeasureCanvasView;
                        arrow.SetAnchorBitmap();
                        arrow.AnnotateEdit.Click += RemoveCurrentAnnotate;

                        // If the cursor is below this view, it is moved up on screen by the
                        // overflow times Item2 of the screen scale. Example: view height 800 and
                        // cursor at 850 give an overflow of 50; with scale 1.25 and screen Y 1000
                        // the new Y is 937.5, cast to 937. A result of 0 or less keeps the old Y.
                        SystemFunctions.SystemScreenPoint screenP;
                        SystemFunctions.GetCursorPos(out screenP);
                        var currendMousePoint = Mouse.GetPosition(this);
                        var mouseMoveto = currendMousePoint.Y - ActualHeight;
                        if (mouseMoveto > 0)
                        {
                            var widowsScaleValue = SystemFunctions.GetScreenScaleFromVisual(this);
                            var mouselocationY = screenP.Y - mouseMoveto * widowsScaleValue.Item2;
                            if (mouselocationY <= 0) mouselocationY = screenP.Y;
                            SystemFunctions.SetCursorPos(screenP.X, (int)mouselocationY);
                        }
                    }
                }
            }

            // At most one of these is non-null here, because the method returns early if either
            // was set on entry. For an arrow neither is set, so no active area is set up.
            MarkView.CreatingAnnotate?.InitActiveArea(MeasureCanvasView);
            MarkView.CreatingMeasure?.InitActiveArea(MeasureCanvasView);
        }

        private void BaseSizeCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBiopsy();
        }
    }
}
