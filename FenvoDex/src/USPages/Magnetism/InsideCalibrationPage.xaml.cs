using HelixToolkit.Wpf;
using IxlaRio;
using TorriLin.OldUSKit;
using Panuon.UI.Silver;
using FenvoDex.USCommands;
using FenvoDex.USCommands.USAsyncCommands;
using FenvoDex.USWindows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace FenvoDex.USPages.Magnetism
{

    /// <summary>
    /// InsideCalibrationPage.xaml 的交互逻辑
    /// </summary>
    public partial class InsideCalibrationPage : Page, INotifyPropertyChanged
    {
        #region fields

        /// 集合中的校准点（二维列表）
        private List<double> calibrationPoints = new List<double>();
        private List<double> CalibrationPoints { get => calibrationPoints; set { if (Equals(calibrationPoints, value)) return; calibrationPoints = value; OnPropertyChanged(); } }
        /// <summary>
        /// 集合中的校准点（三维列表）
        /// </summary>
        private Point3DCollection calibrationPoints3D = new Point3DCollection();
        /// <summary>
        /// Holds the displayed sensor's samples whose centred z is zero or above.
        /// Generate3DpointsFromSensorList always assigns a new collection, so the reference check
        /// in the setter lets every rebuild raise a change notification.
        /// </summary>
        private Point3DCollection CalibrationPoints3D { get => calibrationPoints3D; set { if (Equals(calibrationPoints3D, value)) return; calibrationPoints3D = value; OnPropertyChanged(); } }
        /// <summary>
        /// 集合中的校准点（三维列表ZN）
        /// </summary>
        private Point3DCollection calibrationPoints3DZN = new Point3DCollection();
        /// <summary>
        /// Counterpart of CalibrationPoints3D for samples whose centred z is below zero; the render
        /// handler feeds it to pointsVisualZN.
        /// </summary>
        private Point3DCollection CalibrationPoints3DZN { get => calibrationPoints3DZN; set { if (Equals(calibrationPoints3DZN, value)) return; calibrationPoints3DZN = value; OnPropertyChanged(); } }
        /// <summary>
        /// 显示3DLine
        /// </summary>
        bool showLinesVisual3D = true;
        /// <summary>
        /// /显示3Dpoint
        /// </summary>
        bool showPointsVisual3D = true;
        /// <summary>
        /// Backing field for NumberOfPoints, which the constructor sets to 1.
        /// </summary>
        private int numberOfPoints;
        /// <summary>
        /// Created lazily by the render handler while ShowLinesVisual3D is true, and removed and
        /// set back to null when it turns false, so null here means the line visual is not in the
        /// viewport.
        /// </summary>
        private LinesVisual3D linesVisual;
        /// <summary>
        /// Shows the upper half of the point cloud; its null state decides whether both point
        /// visuals are created and updated on each frame.
        /// </summary>
        PointsVisual3D pointsVisual;
        /// <summary>
        /// Created together with pointsVisual. The render handler refreshes it only inside the
        /// pointsVisual null check, so it is updated only while pointsVisual exists.
        /// </summary>
        PointsVisual3D pointsVisualZN;
        /// <summary>
        /// Grey reference box, added once by the render handler the first time lines are shown; the
        /// shown code does not remove it afterwards.
        /// </summary>
        BoxVisual3D boxVisual3D;
        /// <summary>
        /// 是否镜像
        /// </summary>
        bool isMirrored = false;

        /// <summary>
        /// Backing fields for the three command properties, all assigned in InitCommand.
        /// </summary>
        private ICommand enableInsideCalibrateCommand;
        private ICommand startInsideCalibrateCommand;
        private ICommand freezeCommand;
        #endregion
        #region properties
        /// <summary>
        /// Looked up through the manager singleton on every access, so it follows whatever probe
        /// the manager holds at that moment; many callers guard it with ?. or a null check.
        /// </summary>
        private TorriLin.AbstractOperation.IOperateProbe OperateProbe => EVRELIOManager.GetInstance(null).OperateProbe;

        /// <summary>
        /// Parser singleton whose recording mode this page switches between inside-calibration
        /// recording and ready.
        /// </summary>
        public IxlaRio.NKIxlaRio NKIxlaRio => IxlaRio.NKIxlaRio.GetInstance();
        #endregion
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InsideCalibrationPage"/> class.
        /// </summary>
        private InsideCalibrationPage()
        {

            InitializeComponent();
            // Runs before InitCommand and before DataContext is set, so nothing is bound yet when
            // this notification is raised.
            NumberOfPoints = 1;

            // Commands must exist before the DataContext is set so the bindings find them on first
            // evaluation.
            InitCommand();

            //数据绑定
            this.DataContext = this;

            // Button captions come from the resource strings, so they follow the UI culture rather
            // than the XAML text.
            BtnResetData.Content = Properties.Resources.ResetData;
            BtnFreeze.Content = Properties.Resources.FreezeText;
            CalInsideButton.Content = Properties.Resources.Calibration;
        }
        #endregion

        #region 属性通知
        protected void UpdateProper<T>(ref T properValue, T newValue, [CallerMemberName] string properName = "")
        {
            if (Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(properName);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so a listener removed between the null test and
        /// the call cannot cause a null dereference.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) { handler(this, new PropertyChangedEventArgs(propertyName)); }
        }
        #endregion

        /// <summary>
        /// 松手时候触发内参录制（当前处于未激活状态，录制内参时候，变更为录制内参）
        /// </summary>
        /// <param name="param"></param>
        private void EnableInsideCalibrateTraceExec(object param)
        {
            // Runs on button release and puts the parser back into inside-parameter recording.
            NKIxlaRio.EnableInsideParamsCalibration();
        }
        /// <summary>
        /// 按下时候获取实时信息
        /// </summary>
        /// <returns></returns>
        private bool EnableInsideCalibrateTraceCanExec()
        {
            // The enable command is always available, whatever the probe or sample state.
            return true;
        }

        /// <summary>
        /// Exposed for XAML binding; the setter raises a notification only when a different command
        /// object is assigned.
        /// </summary>
        public ICommand EnableInsideCalibrateCommand { get => enableInsideCalibrateCommand; set { if (Equals(enableInsideCalibrateCommand, value)) return;  enableInsideCalibrateCommand = value; OnPropertyChanged(); } }

        /// <summary>
        /// Runs as the start command's action. The cancellation token is not passed on, and the
        /// null result only satisfies AsyncCommand&lt;object&gt;.
        /// </summary>
        private async Task<object> StartInsideCalibrateTraceExec(CancellationToken arg)
        {
            // The sending overlay is shown before the first await, so it is visible for the whole
            // run, and the finally block hides it again whether the run succeeds or fails.
            SendingGrid.Visibility = Visibility.Visible;
            try
            {
                await CalibrateInsideParamsThenSend2Device();
            }
            catch (Exception ee)
            {
            }
            finally
            {
                // Hidden keeps the overlay's layout space, unlike Collapsed.
                SendingGrid.Visibility = Visibility.Hidden;
            }
            return null;
        }
        private bool StartInsideCalibrateTraceCanExec()
        {
            // Calibration can start only once more than 200 samples are recorded and the probe is
            // frozen, which keeps new samples from arriving while the fit reads the list.
            if ((IxlaRio.CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Count > 200) && (OperateProbe.IsLive() == false))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Bound to the calibrate button, which is enabled only while
        /// StartInsideCalibrateTraceCanExec returns true.
        /// </summary>
        public ICommand StartInsideCalibrateCommand { get => startInsideCalibrateCommand; set { if (Equals(startInsideCalibrateCommand, value)) return; startInsideCalibrateCommand = value; OnPropertyChanged(); } }


        private void FreezeExec(object param)
        {
            // Freezing or unfreezing also switches the parser back into inside-calibration
            // recording.
            NKIxlaRio.EnableInsideParamsCalibration();

            //冻结or唤醒设备
            OperateProbe?.ToggleLive();
        }

        /// <summary>
        /// The null test comes first, so a missing probe returns false without reading IsConnected.
        /// </summary>
        private bool FreezeCanExec()
        {
            if (OperateProbe == null || OperateProbe.IsConnected == false)
            {
                return false;
            }

            return true;
        }
        public ICommand FreezeCommand { get => freezeCommand; set { if (Equals(freezeCommand, value)) return; freezeCommand = value; OnPropertyChanged(); } }

        #region 初始化命令
        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommand()
        {
            //运行
            EnableInsideCalibrateCommand = new RelayCommand(EnableInsideCalibrateTraceExec, EnableInsideCalibrateTraceCanExec);
            // AsyncCommand passes a CancellationToken to the action; its can-execute check depends
            // on the sample count and on the probe being frozen.
            StartInsideCalibrateCommand = new AsyncCommand<object>(StartInsideCalibrateTraceExec, StartInsideCalibrateTraceCanExec);

            //冻结or唤醒
            FreezeCommand = new RelayCommand(FreezeExec, FreezeCanExec);

            this.DataContext = this;
        }
        #endregion
        /// <summary>
        /// Read by the render handler on every frame: turning it off removes the line visual on the
        /// next frame, and turning it on creates a new one.
        /// </summary>
        public bool ShowLinesVisual3D
        {
            get => showLinesVisual3D;
            set
            {
                if (showLinesVisual3D == value)
                {
                    return;
                }
                showLinesVisual3D = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read on every frame by the render handler: turning it off removes pointsVisual, and
        /// turning it back on creates both point visuals again.
        /// </summary>
        public bool ShowPointsVisual3D
        {
            get => showPointsVisual3D;
            set
            {
                if (showPointsVisual3D == value)
                {
                    return;
                }
                showPointsVisual3D = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Applied on every frame by the render handler as an X scale of -1 on the line and point
        /// visuals, which mirrors them about the y-z plane.
        /// </summary>
        public bool IsMirrored
        {
            get => isMirrored;
            set
            {
                if (isMirrored == value)
                {
                    return;
                }
                isMirrored = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The points.
        /// </summary>
        private Point3DCollection points;
        /// <summary>
        /// Single page instance, created on first request by RetrieveInstance and reused
        /// afterwards.
        /// </summary>
        private static InsideCalibrationPage Instance;
        /// <summary>
        /// Source for the line visual; the render handler hands this collection to linesVisual on
        /// each frame while lines are shown.
        /// </summary>
        public Point3DCollection Points { get => points; set { if (Equals(points, value)) return; points = value; RaisePropertyChanged("Points"); } }

        /// <summary>
        /// Gets or sets the number of points.
        /// </summary>
        /// <value>
        /// The number of points.
        /// </value>
        public int NumberOfPoints
        {
            get
            {
                return numberOfPoints;
            }

            set
            {
                if (numberOfPoints == value)
                {
                    return;
                }

                numberOfPoints = value;
                RaisePropertyChanged("NumberOfPoints");
            }
        }
        /// <summary>
        /// Traces a coil wound round a ring of radius 2 about the z axis. fi goes once round the
        /// circle in n-1 steps, th winds 24 times as fast and is shifted by time*5, and the radius
        /// swings by 0.5·cos(th) while the height follows 0.5·sin(th). For n = 3 the angles are 0,
        /// π and 2π, and the middle point is returned twice, giving four points, that is, two
        /// segments.
        /// </summary>
        public static IEnumerable<Point3D> GeneratePoints(int n, double time)
        {
            for (var i = 0; i < n; i++)
            {
                // With n equal to 1 this divides by zero, and the double result becomes NaN. Every
                // point except the first and last is returned twice, so consecutive pairs form the
                // line segments that LinesVisual3D expects.
                var fi = 2 * Math.PI * i / (n - 1);
                var th = (fi * 24) + (time * 5);
                var pt = new Point3D(Math.Cos(fi) * (2 + (0.5 * Math.Cos(th))), Math.Sin(fi) * (2 + (0.5 * Math.Cos(th))), 0.5 * Math.Sin(th));
                yield return pt;
                if ((i > 0) && (i < (n - 1)))
                {
                    yield return pt;
                }
            }
        }
        private int _sensorPointsCount = 0;

        private int sensorPointsCount
        {
            get
            {
                return _sensorPointsCount;
            }

            set
            {
                if (_sensorPointsCount == value)
                {
                    return;
                }

                _sensorPointsCount = value;
                OnPropertyChanged();
            }
        }
        private double sphereCenterX;
        /// <summary>
        /// The max fields start at the smallest double and the min fields at the largest. They are
        /// replaced by the LINQ min and max of the current samples whenever at least one valid
        /// sample exists; otherwise they, and the centres that start at 0, keep their earlier
        /// values.
        /// </summary>
        private double sphereMaxX = double.MinValue;
        private double sphereMinX = double.MaxValue;
        private double sphereCenterY;
        private double sphereMaxY = double.MinValue;
        private double sphereMinY = double.MaxValue;
        private double sphereCenterZ;
        private double sphereMaxZ = double.MinValue;
        private double sphereMinZ = double.MaxValue;

        /// <summary>
        /// Each of these setters raises a notification only when the value really changes; exact
        /// double equality is used for that test.
        /// </summary>
        private double SphereCenterX { get => sphereCenterX; set { if (sphereCenterX == value) return; sphereCenterX = value; OnPropertyChanged(); } }
        private double SphereMaxX { get => sphereMaxX; set { if (sphereMaxX == value) return; sphereMaxX = value; OnPropertyChanged(); } }
        private double SphereMinX { get => sphereMinX; set { if (sphereMinX == value) return; sphereMinX = value; OnPropertyChanged(); } }
        private double SphereCenterY { get => sphereCenterY; set { if (sphereCenterY == value) return; sphereCenterY = value; OnPropertyChanged(); } }
        private double SphereMaxY { get => sphereMaxY; set { if (sphereMaxY == value) return; sphereMaxY = value; OnPropertyChanged(); } }
        private double SphereMinY { get => sphereMinY; set { if (sphereMinY == value) return; sphereMinY = value; OnPropertyChanged(); } }
        private double SphereCenterZ { get => sphereCenterZ; set { if (sphereCenterZ == value) return; sphereCenterZ = value; OnPropertyChanged(); } }
        private double SphereMaxZ { get => sphereMaxZ; set { if (sphereMaxZ == value) return; sphereMaxZ = value; OnPropertyChanged(); } }
        private double SphereMinZ { get => sphereMinZ; set { if (sphereMinZ == value) return; sphereMinZ = value; OnPropertyChanged(); } }

        /// <summary>
        /// Divides centred readings before plotting, so a reading 48 above the centre is drawn 2
        /// units from the origin.
        /// </summary>
        double scale = 24;
        double Xoffset = 200;
        double Yoffset = 200;

        /// <summary>
        /// Used as the canvas offset for both x and y, so a sample at the centre is drawn at (80,
        /// 80) on PointCanvas.
        /// </summary>
        double CanvasCenterX = 80;

        /// <summary>
        /// Diameter of each canvas dot; the ellipses use half of it as their radius, which gives 2
        /// pixels.
        /// </summary>
        double pointwidth = 4;
        double splinttisme = 50;

        /// <summary>
        /// The red path draws the samples with z at or above the centre and the blue path those
        /// below it. Their geometries are cleared and refilled on each rebuild, so the same two
        /// Path objects stay in use.
        /// </summary>
        System.Windows.Shapes.Path PPointPath = new System.Windows.Shapes.Path();
        PathGeometry PpathGeometry = new PathGeometry();
        System.Windows.Shapes.Path NPointPath = new System.Windows.Shapes.Path();
        PathGeometry NpathGeometry = new PathGeometry();

        /// <summary>
        /// Same as OnPropertyChanged but with the property name passed explicitly; Points and
        /// NumberOfPoints use it.
        /// </summary>
        protected void RaisePropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) { handler(this, new PropertyChangedEventArgs(property)); }
        }

        /// <summary>
        /// 磁傅针状态
        /// </summary>
        private IxlaRio.Geomagnetic LastGeomagneticState;
        /// <summary>
        /// 校准轨迹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            // Runs once per WPF render frame while the page is loaded. Visuals are created or
            // removed here according to the Show flags, and then the current collections and the
            // mirror transform are applied to them.
            if (ShowLinesVisual3D && linesVisual == null)
            {
                this.linesVisual = new LinesVisual3D { Color = Colors.Blue };
                View1.Children.Add(linesVisual);
            }

            // Refreshed on every frame, so the label follows the parser's needle state without any
            // event.
            currentstate.Text = NKIxlaRio.CurrentNeedleState.ToString();

            if (ShowLinesVisual3D && boxVisual3D == null)
            {
                // HelixToolkit's BoxVisual3D uses Length along X, Width along Y and Height along
                // Z, so a height of 10 with its centre at z = -5 puts the box's top face at z = 0,
                // under the plotted points.
                boxVisual3D = new BoxVisual3D
                {
                    Fill = Brushes.Gray
                };
                double Hight = 10;
                boxVisual3D.Center = new Point3D(0, 0, -Hight / 2);
                boxVisual3D.Width = 4;
                boxVisual3D.Height = Hight;
                boxVisual3D.Length = 40;
                View1.Children.Add(boxVisual3D);
            }
            

            
             // IsRendering is cleared before removal, which stops the visual's per-frame updates
             // before it leaves the viewport.
             if (!ShowLinesVisual3D && linesVisual != null)
            {
                linesVisual.IsRendering = false;
                View1.Children.Remove(linesVisual);
                this.linesVisual = null;
            }

            // Both point visuals are created at the same time, keyed only on pointsVisual being
            // null.
            if (ShowPointsVisual3D && pointsVisual == null)
            {
                this.pointsVisual = new PointsVisual3D { Color = Colors.Red, Size = 6 };
                View1.Children.Add(this.pointsVisual);

                this.pointsVisualZN = new PointsVisual3D { Color = Colors.Red, Size = 6 };
                View1.Children.Add(this.pointsVisualZN);
            }

            // Only pointsVisual is detached and nulled here; pointsVisualZN stops being updated
            // because the update block below is skipped.
            if (!ShowPointsVisual3D && pointsVisual != null)
            {
                pointsVisual.IsRendering = false;
                View1.Children.Remove(this.pointsVisual);
                this.pointsVisual = null;
            }

            // All three factors are 1, so the transform is the identity unless IsMirrored negates
            // X.
            double X = 1;
            double Y = 1;
            double Z = 1;

            if (linesVisual != null)
            {
                linesVisual.Points = this.Points;
                linesVisual.Transform = IsMirrored
                        ? new ScaleTransform3D(-X, Y, Z)
                        : new ScaleTransform3D(X, Y, Z);
            }

            // The rebuild call runs on every frame but returns at once unless the sample count or
            // the chosen sensor has changed, so drawing stays cheap between new samples.
            if (pointsVisual != null)
            {
                //生成点集合
                Generate3DpointsFromSensorList();


                pointsVisual.Points = this.CalibrationPoints3D;
                pointsVisual.Transform = IsMirrored
                        ? new ScaleTransform3D(-X, Y, Z)
                        : new ScaleTransform3D(X, Y, Z);

                pointsVisualZN.Points = this.CalibrationPoints3DZN;
                pointsVisualZN.Transform = IsMirrored
                        ? new ScaleTransform3D(-X, Y, Z)
                        : new ScaleTransform3D(X, Y, Z);
            }
        }

        /// <summary>
        /// Both start at -1, which never matches a real count or sensor index, so the first call
        /// always rebuilds, even when there are no samples and the label then shows 0.
        /// </summary>
        private int lastDisplayedCount = -1;
        private int lastDisplayedSensor = -1;

        /// <summary>
        /// The displayed sensor's recorded samples, centred on the middle of their range and
        /// divided by scale: z at or above the centre in CalibrationPoints3D, below it in
        /// CalibrationPoints3DZN; the same as an x-y view on PointCanvas, and the sample count.
        /// Rebuilt only when the count or the sensor changes.
        /// </summary>
        private void Generate3DpointsFromSensorList()
        {
            // The snapshot keeps every pass below on the same set of rows.
            var samples = IxlaRio.CalculateNeedleDLL.SensorParamsForInsideCalibrationList.ToArray();
            // When the total row count is unchanged, the cached drawing is kept, even if
            // individual rows were replaced.
            if (samples.Length == lastDisplayedCount && SensorIndexForDisplay == lastDisplayedSensor) return;
            lastDisplayedCount = samples.Length;
            lastDisplayedSensor = SensorIndexForDisplay;

            // Offset of the chosen sensor's three values in a row; sensor 5 reads columns 15, 16
            // and 17.
            int i0 = 3 * SensorIndexForDisplay;
            // Null rows and rows too short for this sensor are left out; sensor 15 needs at least
            // 48 values.
            var valid = samples.Where(s => s != null && s.Count >= i0 + 3).ToArray();
            if (valid.Length > 0)
            {
                // The centre is the midpoint of the bounding box, not the mean: x values from -30
                // to 50 give a centre of 10.
                SphereMinX = valid.Min(s => s[i0]); SphereMaxX = valid.Max(s => s[i0]);
                SphereMinY = valid.Min(s => s[i0 + 1]); SphereMaxY = valid.Max(s => s[i0 + 1]);
                SphereMinZ = valid.Min(s => s[i0 + 2]); SphereMaxZ = valid.Max(s => s[i0 + 2]);
                SphereCenterX = (SphereMinX + SphereMaxX) / 2;
                SphereCenterY = (SphereMinY + SphereMaxY) / 2;
                SphereCenterZ = (SphereMinZ + SphereMaxZ) / 2;
            }

            // New collections are built each time rather than cleared, so the property setters see
            // a new reference and notify.
            Point3DCollection upper = new Point3DCollection();
            Point3DCollection lower = new Point3DCollection();
            // The geometries are emptied first, so the canvas shows only the current snapshot.
            PpathGeometry.Clear();
            NpathGeometry.Clear();
            foreach (var s in valid)
            {
                // With a centre of (10, 10, 10), a reading of (34, 10, 58) becomes (1, 0, 2): it
                // goes to the upper set and is drawn at (81, 80) on the canvas.
                Point3D p = new Point3D((s[i0] - SphereCenterX) / scale, (s[i0 + 1] - SphereCenterY) / scale, (s[i0 + 2] - SphereCenterZ) / scale);
                (p.Z >= 0 ? upper : lower).Add(p);
                (p.Z >= 0 ? PpathGeometry : NpathGeometry).AddGeometry(new EllipseGeometry(new Point(CanvasCenterX + p.X, CanvasCenterX + p.Y), pointwidth / 2, pointwidth / 2));
            }
            CalibrationPoints3D = upper;
            CalibrationPoints3DZN = lower;

            // ResetPointList_Click clears the canvas, so the two paths are put back when missing.
            if (!PointCanvas.Children.Contains(PPointPath))
            {
                PPointPath.Fill = Brushes.Red;
                PPointPath.Data = PpathGeometry;
                NPointPath.Fill = Brushes.Blue;
                NPointPath.Data = NpathGeometry;
                PointCanvas.Children.Add(PPointPath);
                PointCanvas.Children.Add(NPointPath);
            }
            // The label counts every row in the snapshot, including rows skipped as too short for
            // the chosen sensor.
            calibrationPointLable.Content = samples.Length.ToString();
        }

        /// <summary>
        /// 重置点信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetPointList_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared sample list for every sensor. Because the count then changes, the
            // next frame rebuilds the plot and puts the two paths back on the emptied canvas.
            IxlaRio.CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Clear();
            this.PointCanvas.Children.Clear();
            if (RadioButtonWrapPanel.Children != null)
            {
                for (int radioButtonIndex = 0; radioButtonIndex < RadioButtonWrapPanel.Children.Count; radioButtonIndex++)
                {
                    if (RadioButtonWrapPanel.Children[radioButtonIndex] is RadioButton radioButton)
                    {
                        // An empty Tag removes the pass or fail value that CheckInsideParamIsValid
                        // wrote into each sensor button.
                        radioButton.Tag = "";
                    }
                }
            }
        }
        /// <summary>
        /// Application base folder; the InsideParam and DeviceInsideParam folders are built under
        /// it.
        /// </summary>
        public string basedirectory
        {
            get { return AppDomain.CurrentDomain.SetupInformation.ApplicationBase; }
        }
        /// <summary>
        /// Writes straight to a WPF control, so it has to be called on the UI thread.
        /// </summary>
        public void SetInfo(string info)
        {
            this.InfoTextBlock.Text = info;
        }
        /// <summary>
        /// Runs on the UI thread between awaits, which is why DebugInfo and dialogs can be touched
        /// directly. The steps run in order: clear old files, split rows by sensor, fit each sensor
        /// in parallel, check the spread, store and send the factors, request a read-back, poll for
        /// it, and compare the first 192 floats.
        /// </summary>
        private async Task CalibrateInsideParamsThenSend2Device()
        {
            //计算结果
            string calculateResultString = "";
            try
            {
                //先要将保存的文件都清空
                DebugInfo.Content = "准备删除旧文件";
                // Deletes every file in the InsideParam folder before each run, so results from an
                // earlier run cannot remain beside the new ones.
                DirectoryInfo insideCalibrationParamsDirectoryInfo = new DirectoryInfo(insideParamsDirectory);
                // If the folder does not exist, deletion is skipped; the folder is not created
                // here.
                if (Directory.Exists(insideCalibrationParamsDirectoryInfo.FullName))
                {
                    // The file list is read again on each pass; a file that cannot be deleted
                    // throws and ends the run instead of looping forever.
                    while (insideCalibrationParamsDirectoryInfo.GetFiles().Count() > 0)
                    {
                        File.Delete(insideCalibrationParamsDirectoryInfo.GetFiles().First().FullName);
                    }
                    DebugInfo.Content = "删除旧文件完成";
                }

                //计算内参，分别计算每个传感器
                Stopwatch watch = new Stopwatch();
                watch.Start();
                DebugInfo.Content = "准备将传感器数据按照传感器分组";
                // One list per sensor; after the loop, sensor s holds x, y, z triples from every
                // row in row order.
                List<List<double>> SplitSensorParams = new List<List<double>>(16);
                for (int Spliti = 0; Spliti < 16; Spliti++)
                {
                    SplitSensorParams.Add(new List<double>());
                }
                // With 250 rows, each of the 16 sensor lists ends with 750 values, that is, 250
                // triples.
                for (int ParamsListIndex = 0; ParamsListIndex < IxlaRio.CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Count; ParamsListIndex++)
                {
                    List<double> CurrentSensorParamsList = IxlaRio.CalculateNeedleDLL.SensorParamsForInsideCalibrationList[ParamsListIndex];
                    for (int SensorIndex = 0; SensorIndex < 16; SensorIndex++)
                    {
                        // Each sample row holds 48 values, three per sensor in sensor order, so
                        // sensor s reads indices 3s, 3s+1 and 3s+2; a shorter row throws here and
                        // the whole run ends in the catch below.
                        SplitSensorParams[SensorIndex].Add(CurrentSensorParamsList[SensorIndex * 3]);
                        SplitSensorParams[SensorIndex].Add(CurrentSensorParamsList[SensorIndex * 3 + 1]);
                        SplitSensorParams[SensorIndex].Add(CurrentSensorParamsList[SensorIndex * 3 + 2]);
                    }
                }
                DebugInfo.Content = "将传感器数据按照传感器分组完成";

                DebugInfo.Content = "准备计算内参";
                // 12 factors for each of the 16 sensors give 192 slots, filled by the tasks below.
                double[] NewInsideCalibrateParams = new double[12 * 16];
                bool ExceptionHapped = false;
                StringBuilder ExceptionStringBuilder = new StringBuilder();
                // Holds one task per sensor so the code can wait for all of them together.
                List<Task> FileTaskList = new List<Task>();
                for (int SplitSensorParamsIndex = 0; SplitSensorParamsIndex < SplitSensorParams.Count; SplitSensorParamsIndex++)
                {
                    //每个传感器单独计算
                    int insidefileindex = SplitSensorParamsIndex + 1;
                    int currentSplitParamsIndex = SplitSensorParamsIndex;
                    // Each sensor's fit runs on its own task; the loop index is copied into
                    // currentSplitParamsIndex first so every lambda keeps its own sensor rather
                    // than the final loop value.
                    Task CurrentTask = Task.Run(() =>
                    {
                        // Each task reads only its own sensor's list, and no task writes to the
                        // lists, so the inputs need no lock.
                        double[] InputInsideAlgorithmDoubleArray = SplitSensorParams[currentSplitParamsIndex].ToArray();

                        double[] OutInsideFactor = new double[12];
                        // The first argument is the number of samples, not the array length: 200
                        // samples give 600 doubles and a count of 200. The fit fills 12 factors
                        // per sensor.
                        IxlaRio.CalInsideParameterDLL.CalInsideParam(InputInsideAlgorithmDoubleArray.Length / 3, InputInsideAlgorithmDoubleArray, OutInsideFactor);
                        // Elements 3, 7 and 11 of the 12 factors are treated as the three diagonal
                        // gains; only their absolute sizes are compared.
                        double k11 = Math.Abs(OutInsideFactor[3]);
                        double k22 = Math.Abs(OutInsideFactor[7]);
                        double k33 = Math.Abs(OutInsideFactor[11]);
                        double k11k22 = 0;
                        double k11k22k33 = 0;
                        // k11k22k33 ends as the largest of the three gains and k11k22 as the
                        // smallest, so DeltaValue is their spread. For gains 1.02, 0.97 and 1.05
                        // the spread is 0.08 and passes; a spread of 0.1 or more fails.
                        if (k11 > k22)
                        {
                            k11k22k33 = k11;
                        }
                        else
                        {
                            k11k22k33 = k22;
                        }
                        if (k11k22k33 < k33)
                        {
                            k11k22k33 = k33;
                        }

                        if (k11 > k22)
                        {
                            k11k22 = k22;
                        }
                        else
                        {
                            k11k22 = k11;
                        }
                        if (k11k22 > k33)
                        {
                            k11k22 = k33;
                        }
                        double DeltaValue = Math.Abs(k11k22k33 - k11k22);
                        if (DeltaValue >= 0.1)
                        {
                            // Several tasks may set this flag at once, which is harmless because
                            // they only ever set it to true; the StringBuilder is shared, so
                            // appends go under its lock.
                            ExceptionHapped = true;
                            lock (ExceptionStringBuilder)
                            {
                                ExceptionStringBuilder.AppendLine($"内参校准有异常，差值：{DeltaValue.ToString("0.00")}，请检查{insidefileindex}号传感器内参结果");
                            }
                        }

                        // Sensor n's 12 factors go to offset 12*n in the 192-element result, for
                        // example sensor 3 fills 36..47, so sensors never overlap and each task
                        // writes only its own slice.
                        Array.Copy(OutInsideFactor, 0, NewInsideCalibrateParams, currentSplitParamsIndex * OutInsideFactor.Length, OutInsideFactor.Length);
                    });
                    FileTaskList.Add(CurrentTask);
                }
                // Waits up to 10 seconds without blocking the UI; a sensor still running then
                // ends the run before anything is sent or stored.
                Task allFileTask = Task.WhenAll(FileTaskList);
                if (await Task.WhenAny(allFileTask, Task.Delay(10000)) != allFileTask)
                {
                    throw new TimeoutException("计算内参超时");
                }
                // Awaiting the finished WhenAll task again rethrows the first exception from any
                // sensor's fit, which sends the run to the catch below.
                await allFileTask;

                DebugInfo.Content = "计算内参完成";

                watch.Stop();
                // A single sensor outside the spread limit stops the run before anything is sent
                // to the probe or stored in InsideParas.
                if(ExceptionHapped == true)
                {
                    DebugInfo.Content = "计算内参出现异常";
                    new TipsWin(ExceptionStringBuilder.ToString())
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Topmost = true,
                    }.ShowDialog();
                    return;
                }

                StringBuilder stringBuilder = new StringBuilder();
                int line = 0;
                foreach (double v in NewInsideCalibrateParams)
                {
                    if (line % 3 == 0)
                    {
                        stringBuilder.AppendLine();
                    }
                    stringBuilder.Append(v + ",");
                    line++;
                }

                // ToArray hands over a copy, so the static InsideParas does not share storage with
                // the local array.
                IxlaRio.NKIxlaRio.InsideParas = NewInsideCalibrateParams.ToArray();

                //将新的内参发送到设备上面
                DebugInfo.Content = "准备将计算结果发送到设备";
                // This sends the new inside factors together with the current positions and
                // rotations; it returns without sending anything if any of the three is null or
                // the total is not 384 floats.
                SendCalibrationData2Device();
                DebugInfo.Content = "将计算结果发送到设备成功";
                OperateProbe?.EnableMagRead(true);

                DebugInfo.Content = "准备从设备读取刚刚设置的参数";
                // Set inside the polling task and read after the await, which makes sure the task
                // has finished first.
                bool getCalibrationDataFromDeviceSuccess = false;
                // Polls every 500 ms for about 30 seconds, waiting for MagReadState to turn false,
                // which is taken as the probe having finished the read. On every tenth try (0, 10,
                // 20...) the read request is sent again.
                await Task.Run(() =>
                {
                    Thread.Sleep(500);
                    for (int attempt = 0; attempt < 60; attempt++)
                    {
                        if (OperateProbe.MagReadState() == false)
                        {
                            getCalibrationDataFromDeviceSuccess = true;
                            return;
                        }

                        Thread.Sleep(500);
                        if (attempt % 10 == 0)
                        {
                            OperateProbe?.EnableMagRead(true);
                        }
                    }
                });
                // When no read completes in the polling window, the new factors stay in
                // InsideParas and on the probe, but the run stops before any comparison.
                if (getCalibrationDataFromDeviceSuccess == false)
                {
                    new TipsWin("从设备重新获取数据失败")
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Topmost = true,
                    }.ShowDialog();
                    DebugInfo.Content = "从设备读取刚刚设置的参数失败";
                    return;
                }
                DebugInfo.Content = "从设备读取刚刚设置的参数成功";

                DebugInfo.Content = "从设备读取刚刚设置的参数成功";
                // The returned block is read as consecutive 4-byte floats, so its length is
                // expected to be a multiple of 4.
                var CalibrationDataFromDevice = OperateProbe.GetCalibrationDataFromDevice();
                List<float> ConvertFloatList = new List<float>();
                // Steps by 4 bytes, so a block of 1536 bytes yields 384 floats.
                for (int i = 0; i < CalibrationDataFromDevice.MagCalibrationData.Length; i += 4)
                {
                    ConvertFloatList.Add(BitConverter.ToSingle(CalibrationDataFromDevice.MagCalibrationData, i));
                }
                // Starts false, so the run counts as failed unless every compared value matches.
                bool IsSame = false;
                // The block holds 384 floats and the inside factors are its first 192, so only
                // that leading half is compared. If the length is any other value, IsSame stays
                // false and the run counts as failed.
                if (NewInsideCalibrateParams.Length == ConvertFloatList.Count / 2)
                {
                    for (int InsideParamsIndex = 0; InsideParamsIndex < NewInsideCalibrateParams.Length; InsideParamsIndex++)
                    {
                        // Both sides are compared as float, because the values were narrowed to
                        // float before they were sent and an exact double comparison would always
                        // fail.
                        if ((float)NewInsideCalibrateParams[InsideParamsIndex] == ConvertFloatList[InsideParamsIndex])
                        {
                            IsSame = true;
                        }
                        else
                        {
                            IsSame = false;
                            break;
                        }
                    }
                }
                // Only this branch reports success; no file is written and no factors are sent
                // again here.
                if (IsSame == true)
                {
                    DebugInfo.Content = "参数设置成功";
                    new TipsWin(Properties.Resources.SaveSuccess)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Topmost = true,
                    }.ShowDialog();
                }
                else
                {
                    // When the readback differs, the recorded samples are cleared and the parser
                    // is returned to its ready state.
                    DebugInfo.Content = "参数设置失败";

                    //清除采样点
                    IxlaRio.NKIxlaRio.CalibrationSensorValuesList.Clear();

                    // Returns the parser to its ready state, so new samples are no longer recorded
                    // until recording is enabled again.
                    NKIxlaRio.EnableReady();

                    new TipsWin(Properties.Resources.SaveFailed)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Topmost = true,
                    }.ShowDialog();
                }
            }
            catch (Exception readException)
            {
                // Any exception, including one from a short sample row, is turned into text and
                // shown in the finally block. It is not rethrown, so the command's own catch never
                // sees it.
                calculateResultString = readException.ToString();
            }
            finally
            {
                // A dialog appears here only when an exception text was captured; the success and
                // failure paths already showed their own dialogs.
                if (string.IsNullOrWhiteSpace(calculateResultString) == false)
                {
                    
                    new TipsWin(calculateResultString)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Topmost = true,
                    }.ShowDialog();
                }
            }
        }
        /// <summary>
        /// This runs the same per-sensor fit and spread test as the send path but writes nothing to
        /// the probe. A sensor that passes gets a 1 in ResultArr and a sensor that fails keeps 0,
        /// and these values go into each radio button's Tag, where the style shows 1 as lime and 0
        /// as red.
        /// </summary>
        private void CheckInsideParamIsValid()
        {
            // Rows are split by sensor in the same way as the send path, so rows shorter than 48
            // values throw here.
            List<List<double>> SplitSensorParams = new List<List<double>>(16);
            for (int Spliti = 0; Spliti < 16; Spliti++)
            {
                SplitSensorParams.Add(new List<double>());
            }
            for (int ParamsListIndex = 0; ParamsListIndex < IxlaRio.CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Count; ParamsListIndex++)
            {
                List<double> CurrentSensorParamsList = IxlaRio.CalculateNeedleDLL.SensorParamsForInsideCalibrationList[ParamsListIndex];
                for (int SensorIndex = 0; SensorIndex < 16; SensorIndex++)
                {
                    SplitSensorParams[SensorIndex].Add(CurrentSensorParamsList[SensorIndex * 3]);
                    SplitSensorParams[SensorIndex].Add(CurrentSensorParamsList[SensorIndex * 3 + 1]);
                    SplitSensorParams[SensorIndex].Add(CurrentSensorParamsList[SensorIndex * 3 + 2]);
                }
            }
            double[] NewInsideCalibrateParams = new double[12 * 16];

            //传感器单独计算
            List<Task> FileTaskList = new List<Task>();
            int[] ResultArr = new int[SplitSensorParams.Count];
            // Each task checks one sensor and writes only its own ResultArr slot, so the slots do
            // not collide.
            for (int SplitSensorParamsIndex = 0; SplitSensorParamsIndex < SplitSensorParams.Count; SplitSensorParamsIndex++)
            {
                //每个传感器单独计算
                int currentSplitParamsIndex = SplitSensorParamsIndex;
                Task CurrentTask = Task.Run(() =>
                {
                    double[] InputInsideAlgorithmDoubleArray = SplitSensorParams[currentSplitParamsIndex].ToArray();

                    double[] OutInsideFactor = new double[12];
                    IxlaRio.CalInsideParameterDLL.CalInsideParam(InputInsideAlgorithmDoubleArray.Length / 3, InputInsideAlgorithmDoubleArray, OutInsideFactor);
                    double k11 = Math.Abs(OutInsideFactor[3]);
                    double k22 = Math.Abs(OutInsideFactor[7]);
                    double k33 = Math.Abs(OutInsideFactor[11]);
                    double k11k22 = 0;
                    double k11k22k33 = 0;
                    if (k11 > k22)
                    {
                        k11k22k33 = k11;
                    }
                    else
                    {
                        k11k22k33 = k22;
                    }
                    if (k11k22k33 < k33)
                    {
                        k11k22k33 = k33;
                    }

                    if (k11 > k22)
                    {
                        k11k22 = k22;
                    }
                    else
                    {
                        k11k22 = k11;
                    }
                    if (k11k22 > k33)
                    {
                        k11k22 = k33;
                    }
                    double DeltaValue = Math.Abs(k11k22k33 - k11k22);
                    if (DeltaValue >= 0.1)
                    {
                        // The button colour is set by whichever task finishes last, so on its own
                        // it does not reflect every sensor; the combined result is set after the
                        // wait.
                        Dispatcher.Invoke(new Action(() => CalInsideButton.Foreground = Brushes.Red));
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(() => CalInsideButton.Foreground = Brushes.Lime));
                        ResultArr[currentSplitParamsIndex] = 1;
                    }
                });
                FileTaskList.Add(CurrentTask);
            }
            // Waits at most 10 seconds. Any sensor still running at that point still reads 0 in
            // the sum below.
            Task.WaitAll(FileTaskList.ToArray(), 10000);
            // The sum equals 16 only when every sensor wrote a 1.
            if (ResultArr.Sum() == SplitSensorParams.Count)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    DebugInfo.Content = "所有传感器校准完成";
                    CalInsideButton.Foreground = Brushes.Lime;
                }));
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (int a in ResultArr)
                {
                    stringBuilder.Append(a + ", ");
                }
            }

            Dispatcher.Invoke(new Action(() =>
            {
                // Radio button n is paired with sensor n, which relies on the sixteen buttons
                // being declared in sensor order.
                if (RadioButtonWrapPanel.Children != null && RadioButtonWrapPanel.Children.Count >= ResultArr.Length)
                {
                    for (int radioButtonIndex = 0; radioButtonIndex < ResultArr.Length; radioButtonIndex++)
                    {
                        if (RadioButtonWrapPanel.Children[radioButtonIndex] is RadioButton radioButton)
                        {
                            // Tags are written as "1" or "0", which the button style maps to lime
                            // or red.
                            radioButton.Tag = ResultArr[radioButtonIndex].ToString();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Replays rows from a stored raw-data file into the shared sample list as if they had been
        /// recorded, after switching the parser into inside-calibration recording.
        /// </summary>
        private void ReadMockCalibrationRawData()
        {
            //开始录制内参数据
            NKIxlaRio.EnableInsideParamsCalibration();

            var CalilbrationModel = ReadDataFromFile(@"D:\桌面\公司内部项目\磁导航调试\NKApp\bin\Debug\SensorRawData\InsideRawData_20240124150308.txt");
            // Rows of 48 values are taken in order; any leftover values that do not fill a whole
            // row are ignored.
            int Row = CalilbrationModel.Count / 48;

            for (int RowIndex = 0; RowIndex < Row; RowIndex++)
            {
                // Row 2 takes values 96 to 143, which is one full set of 16 sensor triples.
                var rowList = CalilbrationModel.Skip(RowIndex * 48).Take(48).ToList();
                SelectFunc(rowList);
            }
        }
        /// <summary>
        /// 添加每一条记录
        /// </summary>
        /// <param name="DoubleArr"></param>
        /// <returns></returns>
        private void SelectFunc(List<double> DoubleArr)
        {
            // Forwards each row unchanged to AddCalibrationInsideParam.
            AddCalibrationInsideParam(DoubleArr);
        }
        /// <summary>
        /// 添加每一条记录
        /// </summary>
        /// <param name="DoubleArr"></param>
        /// <returns></returns>
        private void AddCalibrationInsideParam(List<double> DoubleArr)
        {
            //保存数据
            List<double> row = new List<double>();
            // Copies the values into a new list, so the stored row does not share storage with the
            // caller's list.
            foreach (var item in DoubleArr)
            {
                row.Add(item);
            }
            IxlaRio.CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Add(row);
        }
        /// <summary>
        /// 从文件中读取数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static List<double> ReadDataFromFile(string filePath)
        {
            // Lines are joined with commas and then split, so values may be spread over lines in
            // any way. Blank pieces are skipped, and the rest are parsed with double.Parse, which
            // uses the current culture's number format.
            List<double> resultInfo = new List<double>();
            StringBuilder r = new StringBuilder();
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader readers = new StreamReader(fs))
                {
                    string currentLine;
                    while ((currentLine = readers.ReadLine()) != null)
                    {
                        r.Append(currentLine);
                        r.Append(",");
                    }
                }
            }
            // The lines "1,2" and "3" become "1,2,3,", which splits into "1", "2", "3" and an
            // empty piece that is then skipped.
            string[] splitString =
                r.ToString().Split(new char[] { ',', '\n' });
            foreach (string s in splitString)
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    resultInfo.Add(double.Parse(s));
                }
            }
            return resultInfo;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="content"></param>
        private static void SaveRawData(string filename, string content)
        {
            // Creates the SensorRawData folder under the application base if it is missing, then
            // appends the content to the named file there.
            string path = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "SensorRawData");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string targetFile = Path.Combine(path, filename);
            USModels.USLog.AppendData(content, targetFile);

        }

        private int sensorIndexForDisplay = 0;

        /// <summary>
        /// Zero-based sensor index for the plot, set from the radio buttons; a new value makes the
        /// next frame rebuild the points.
        /// </summary>
        public int SensorIndexForDisplay
        {
            get
            {
                return sensorIndexForDisplay;
            }

            set
            {
                if (sensorIndexForDisplay == value)
                {
                    return;
                }

                sensorIndexForDisplay = value;
                OnPropertyChanged();
            }
        }


        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radioButton)
            {
                // The sensor index is taken from the button's text, so "#3" gives 2; a label not
                // in the form "#number" makes int.Parse throw.
                SensorIndexForDisplay = int.Parse(radioButton.Content.ToString().Replace("#", "").ToString());
                // The button label numbers sensors from 1 while the sample rows count from 0, so
                // one is subtracted.
                SensorIndexForDisplay -= 1;
            }
        }

        private void MagReadDis_Click(object sender, RoutedEventArgs e)
        {
            // Manual control that switches the probe's magnetic read off directly.
            OperateProbe?.EnableMagRead(false);
        }

        private void MagReadEn_Click(object sender, RoutedEventArgs e)
        {
            // Manual control that requests the probe's magnetic read directly, as the send path
            // does after sending.
            OperateProbe?.EnableMagRead(true);
        }

        private void SendMagCalibration_Click(object sender, RoutedEventArgs e)
        {
            // Sends whatever InsideParas, Positions and Rotations hold right now, without any
            // fitting or checking.
            SendCalibrationData2Device();
        }

        /// <summary>
        /// 将校准数据发送给设备
        /// </summary>
        private void SendCalibrationData2Device()
        {
            // The inside factors always come from the shared store. Positions and rotations come
            // from the store unless the probe type matches one of the branches below.
            double[] inside = IxlaRio.NKIxlaRio.InsideParas;
            double[] position = IxlaRio.NKIxlaRio.Positions;
            double[] rotation = IxlaRio.NKIxlaRio.Rotations;

            //是不是磁传感器设备，是则设置一套空的位置和方向数据
            string probeType = OperateProbe.GetProbeType();
            // For these probe types the stored positions and rotations are replaced by the fixed
            // tables below before sending. Each table has 16 rows per group: positions are 48 rows
            // of x,y,z and rotations are 16 rows of three values.
            if (probeType == "SL-6P" || probeType == "SL-5P")
            {
                position = new double[] { 0, 0, 0,
0.00112881,0.581532,0.0109292,
0.00918734,0.554177,0.0601135,
-0.00144158,-12.0546,-0.345828,
-0.00296053,-11.4731,-0.331094,
0.00532208,-11.5007,-0.282106,
-0.00415436,-24.0919,-0.766152,
-0.000578126,-23.5106,-0.746425,
0.00766402,-23.5387,-0.697711,
-0.000240089,-36.046,-1.24481,
0.00759341,-35.4648,-1.22419,
0.0155823,-35.493,-1.17551,
11.0359,-36.0796,-1.2717,
11.0432,-35.4984,-1.24878,
11.0511,-35.5269,-1.20019,
10.9966,-24.0662,-0.832173,
11.0048,-23.485,-0.811618,
11.0129,-23.5133,-0.762963,
11.0246,-12.049,-0.425638,
11.029,-11.4677,-0.404542,
11.0374,-11.496,-0.355932,
11.0297,-0.0355088,-0.0863815,
11.0343,0.546008,-0.0755777,
11.0429,0.518614,-0.0265114,
0.0903238,-35.0431,-12.2245,
0.0966571,-35.6246,-12.2323,
0.104949,-35.5975,-12.2815,
0.073043,-23.0771,-11.9429,
0.0798052,-23.6587,-11.9492,
0.0876955,-23.6316,-11.9985,
0.0376216,-11.0564,-11.537,
0.0421358,-11.6377,-11.5559,
0.0504677,-11.6097,-11.6046,
0.0481432,0.962419,-11.0372,
0.0575996,0.38113,-11.0549,
0.0655293,0.409172,-11.1037,
11.0498,0.965449,-10.9541,
11.0578,0.384271,-10.9758,
11.066,0.412625,-11.0244,
11.0818,-11.0266,-11.4212,
11.0882,-11.6077,-11.4453,
11.0967,-11.5791,-11.4937,
11.0977,-23.0305,-11.8317,
11.0969,-23.6118,-11.8503,
11.1056,-23.5838,-11.899,
11.1169,-34.997,-12.1393,
11.1221,-35.5785,-12.149,
11.1307,-35.5512,-12.1981};
                rotation = new double[] { 6.93889E-18,      -1.38778E-17,        8.67362E-19,
0.00653742,      0.00200484,        0.00459075,
0.0151672,      0.00601546,      -0.00409567,
0.0167287,      0.00495806,       -0.0114367,
0.0206597,      0.00200123,       -0.010578,
0.0166724,      0.00819375,       -0.0120545,
0.0175644,       0.0104832,      -0.00533084,
-0.000102584,       0.014616,      -0.00566258,
3.13617,      0.00963266,      -0.00876937,
3.13356,      0.00195621,      -0.00965064,
-3.12781,      0.00871486,      -0.00565795,
-3.12984,      0.00530884,       -0.0142212,
-3.12302,       0.0088148,       -0.0115739,
-3.11883,       0.0146673,      -0.00877878,
-3.12846,       0.0105282,       0.00348566,
3.13958,      0.0153691,      -0.00662631};
            }
            else if(probeType == "SH-2P")
            {
position = new double[] { 0, 0,         0,
0.0807479 ,     0.54455 ,    -0.0222867 ,
0.016416 ,    0.599605 ,    0.0305302 ,
-0.0489355,    -5.98102,    -0.164976 ,
0.0311822,    -5.43622,     -0.18279 ,
-0.0334877 ,    -5.38164,    -0.129886 ,
-0.119507,    -11.9419,    -0.327259 ,
-0.0377026 ,    -11.3973 ,    -0.343444 ,
-0.102451,    -11.3427,    -0.290708 ,
-0.164448,    -17.9313 ,    -0.518115 ,
-0.0858964,    -17.3862,    -0.531539,
-0.151233 ,    -17.3322,    -0.478882,
10.821,    -18.0575,    -0.423164,
10.9021 ,    -17.5125,    -0.428573,
10.8364,    -17.4589,     -0.3759,
10.8558,    -12.0348,    -0.217749 ,
10.9357 ,    -11.4898 ,    -0.230891,
10.8706,    -11.4356,  -0.178189,
10.9358 ,    -6.04089,  -0.0640814,
11.0107,    -5.49524,   -0.0778741 ,
10.945,    -5.44161 ,   -0.0252685,
10.9539,  -0.0438127 ,   0.0633845,
11.037,    0.500463,   0.0431248,
10.972,    0.555693,   0.0949068,
-0.0821378,    -16.9243 ,    -11.5297,
-0.00928559,    -17.47,    -11.5077 ,
-0.0749352,    -17.5241,    -11.5598,
-0.0372616,    -10.9186 ,    -11.3559,
0.0327242,    -11.4649,    -11.3412,
-0.0330958,    -11.518,    -11.3942,
0.0177257,    -4.93784,    -11.186,
0.0852858,    -5.48451,    -11.1741,
0.0191588,    -5.53702,     -11.2273,
0.0390053,      1.0382,    -11.0154,
0.108827,    0.491764,    -11.0059,
0.0427797,    0.439197,    -11.0591,
10.9852,    0.973416,    -11.1554,
11.0575,    0.427325,    -11.1446,
10.9911,    0.37427,    -11.1969,
10.9582,    -5.04783,    -11.355,
11.0301,    -5.59383,    -11.3387,
10.9639,    -5.64735,    -11.3907,
10.8976,    -10.9801,    -11.5016,
10.9777,    -11.525,    -11.4866,
10.9123,    -11.5794,    -11.5388,
10.8773,    -16.9778,    -11.6471,
10.9511,    -17.5236,    -11.6328,
10.8853,    -17.5771,    -11.6854 };
                rotation = new double[] { 0,        0, -1.24683E-18,
0.00747555,     -0.00499982 ,     0.00135978,
0.00976993 ,    -0.00956597 ,    -0.00155645,
0.0141963,     -0.0143599 ,    0.00460532,
0.0272738 ,    -0.0249932 ,   0.000461823 ,
0.0147105 ,    -0.0141604 ,    0.00208226,
0.0135863 ,    -0.0144623 ,    0.0111688,
0.00113501,     -0.0169971,   -0.00363673,
3.1408 ,   -0.00964027,     0.014872,
-3.12866,   -0.00756816 ,    0.0200408 ,
-3.12361,   -0.00883278 ,    0.0245323,
-3.1196,   -0.0114481 ,    0.0204955 ,
-3.12362 ,   -0.0223664 ,    0.0164863 ,
-3.13316 ,   -0.0183046 ,    0.0168676 ,
-3.13089 ,   -0.0177124 ,   0.00192924,
-3.12884 ,   -0.0141697 ,    0.0132191 };
            }

            // This check runs after the replacement, so for the listed probe types only the inside
            // array can still be null.
            if (inside == null || position == null || rotation == null)
            {
                return;
            }

            List<byte> arrayList = new List<byte>();
            List<float> list = new List<float>();

            // The order inside, then position, then rotation matches the order in which
            // ConvertByteCalibra2FloatCalibration splits a block read back from the probe.
            foreach (double d2 in inside)
            {
                list.Add((float)d2);
            }

            foreach (double d3 in position)
            {
                list.Add((float)d3);
            }

            foreach (double d4 in rotation)
            {
                list.Add((float)d4);
            }
            // The expected total is 192 inside factors plus 144 positions plus 48 rotations, which
            // is 384 floats or 1536 bytes.
            if (list.Count != 384)
            {
                MessageBox.Show($"浮点数数量不对(384):{list.Count}");
                return;
            }
            // Each float becomes 4 bytes, so the 384 floats make a 1536-byte block.
            for (int i = 0; i < list.Count; i++)
            {
                // BitConverter uses the machine's byte order, which is little-endian on the
                // platforms this WPF app runs on.
                byte[] bArr = BitConverter.GetBytes(list[i]);
                arrayList.AddRange(bArr);
            }

            OperateProbe?.SetMagCalibrationData(arrayList.ToArray());
        }


        /// <summary>
        /// 从设备读取校准数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConvertBack_Click(object sender, RoutedEventArgs e)
        {
            // The conversion result is not reported; a block that fails any check leaves the
            // stored arrays as they were.
            if (OperateProbe != null)
            {
                USModels.Geomagnetic.NKMagCalibrationDataModel CalibrationItem = OperateProbe.GetCalibrationDataFromDevice();
                if (CalibrationItem.MagCalibrationData != null)
                {
                    ConvertByteCalibra2FloatCalibration(CalibrationItem.MagCalibrationDataVersion, CalibrationItem.MagCalibrationData);
                }
            }
        }
        /// <summary>
        /// Returns false for a null version or data block, a length other than 1536 bytes, or any
        /// exception. On success it replaces the three stored arrays and passes them to the
        /// calculation library.
        /// </summary>
        private bool ConvertByteCalibra2FloatCalibration(byte[] calibrationVersion, byte[] calibrationData)
        {
            try
            {
                if (calibrationVersion == null)
                {
                    return false;
                }
                if (calibrationData == null)
                {
                    return false;
                }
                //内参4*16*3=192，位置3*16*3=144，方向1*16*3=48
                if (calibrationData.Length != (192 + 144 + 48) * 4)
                {
                    return false;
                }

                //将获取到的数据转换为需要的float数据集合
                List<float> ConvertFloatList = new List<float>();
                for (int i = 0; i < calibrationData.Length; i += 4)
                {
                    ConvertFloatList.Add(BitConverter.ToSingle(calibrationData, i));
                }
                if (ConvertFloatList.Count != 384)
                {
                    MessageBox.Show($"转换之后的数据量不对（384）：{ConvertFloatList.Count}");
                    return false;
                }


                //数据设置
                float[] tmpParams1 = new float[16 * 4 * 3];
                float[] tmpParams2 = new float[16 * 3 * 3];
                float[] tmpParams3 = new float[16 * 1 * 3];
                /* Reset the SW saved memory */
                //保存数据
                IxlaRio.NKIxlaRio.InsideParas = new double[16 * 4 * 3];
                IxlaRio.NKIxlaRio.Positions = new double[16 * 3 * 3];
                IxlaRio.NKIxlaRio.Rotations = new double[16 * 1 * 3];
                StringBuilder stringBuilder = new StringBuilder();
                // The 384 floats are split in this order: floats 0..191 are inside factors,
                // 192..335 are positions and 336..383 are rotations.
                Array.Copy(ConvertFloatList.ToArray(), 0, tmpParams1, 0, tmpParams1.Length);
                for (int i = 0; i < tmpParams1.Length; i++)
                {
                    stringBuilder.Append(tmpParams1[i].ToString() + " , ");
                    if ((i + 1) % 3 == 0)
                    {
                        stringBuilder.AppendLine();
                    }
                }
                Array.Copy(ConvertFloatList.ToArray(), tmpParams1.Length, tmpParams2, 0, tmpParams2.Length);
                stringBuilder = new StringBuilder();
                for (int i = 0; i < tmpParams2.Length; i++)
                {
                    stringBuilder.Append(tmpParams2[i].ToString() + " , ");
                    if ((i + 1) % 3 == 0)
                    {
                        stringBuilder.AppendLine();
                    }
                }
                Array.Copy(ConvertFloatList.ToArray(), tmpParams1.Length + tmpParams2.Length, tmpParams3, 0, tmpParams3.Length);
                stringBuilder = new StringBuilder();
                for (int i = 0; i < tmpParams3.Length; i++)
                {
                    stringBuilder.Append(tmpParams3[i].ToString() + " , ");
                    if ((i + 1) % 3 == 0)
                    {
                        stringBuilder.AppendLine();
                    }
                }
                if (IxlaRio.NKIxlaRio.InsideParas != null)
                {
                    int k = 0;
                    foreach (float f2 in tmpParams1)
                    {
                        IxlaRio.NKIxlaRio.InsideParas[k] = (double)f2;
                        k++;
                    }
                }
                if (IxlaRio.NKIxlaRio.Positions != null)
                {
                    int i2 = 0;
                    foreach (float f3 in tmpParams2)
                    {
                        IxlaRio.NKIxlaRio.Positions[i2] = (double)f3;
                        i2++;
                    }
                }
                if (IxlaRio.NKIxlaRio.Rotations != null)
                {
                    int i3 = 0;
                    foreach (float f4 in tmpParams3)
                    {
                        IxlaRio.NKIxlaRio.Rotations[i3] = (double)f4;
                        i3++;
                    }
                }
                // The parameters are pushed to the calculation library only after all three arrays
                // are filled.
                IxlaRio.CalculateNeedleDLL.SetCalibrationParams(IxlaRio.NKIxlaRio.InsideParas, IxlaRio.NKIxlaRio.Positions, IxlaRio.NKIxlaRio.Rotations);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Removing the handler before adding it means repeated loads of the single page instance
        /// attach it only once.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //渲染时候每隔一段时间运行，页面卸载时取消
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
            CompositionTarget.Rendering += OnCompositionTargetRendering;
            // Records the needle state from before this page changes it, so Page_Unloaded can
            // decide whether to restore ready.
            LastGeomagneticState = NKIxlaRio.CurrentNeedleState;
            NKIxlaRio.EnableInsideParamsCalibration();
        }

        /// <summary>
        /// InsideParas must already hold factors, for example from a calibration run or from
        /// ConvertBack_Click, because its length is read at once.
        /// </summary>
        private void CheckInsideParams_Click(object sender, RoutedEventArgs e)
        {
            List<double> InsideData = new List<double>();
            int SensorFileIndex = 0;
            // This check works on the factors already stored, narrowed to float, 12 per sensor.
            // Sensors that pass append their four rows of three values to Adjust{n}.txt, where n
            // counts from 1; sensors that fail show a message and write nothing.
            float[] InputInsideAlgorithmFloatArray = new float[IxlaRio.NKIxlaRio.InsideParas.Length];
            for (int Index = 0; Index < IxlaRio.NKIxlaRio.InsideParas.Length; Index++)
            {
                InputInsideAlgorithmFloatArray[Index] = (float)IxlaRio.NKIxlaRio.InsideParas[Index];
            }
            // Each step covers one sensor's 12 factors; i = 24 is sensor 3 and writes to
            // Adjust3.txt.
            for (int i = 0; i < InputInsideAlgorithmFloatArray.Length; i += 12)
            {
                SensorFileIndex++;
                float[] csv = new float[12];
                Array.Copy(InputInsideAlgorithmFloatArray, i, csv, 0, csv.Length);
                double k11 = Math.Abs(csv[3]);
                double k22 = Math.Abs(csv[7]);
                double k33 = Math.Abs(csv[11]);
                double k11k22 = 0;
                double k11k22k33 = 0;
                if (k11 > k22)
                {
                    k11k22k33 = k11;
                }
                else
                {
                    k11k22k33 = k22;
                }
                if (k11k22k33 < k33)
                {
                    k11k22k33 = k33;
                }

                if (k11 > k22)
                {
                    k11k22 = k22;
                }
                else
                {
                    k11k22 = k11;
                }
                if (k11k22 > k33)
                {
                    k11k22 = k33;
                }

                double DeltaValue = Math.Abs(k11k22k33 - k11k22);
                if (DeltaValue >= 0.1)
                {
                    MessageBox.Show($"内参校准有异常，差值：{DeltaValue.ToString("0.00")}，请检查{SensorFileIndex}号传感器内参结果：");
                }
                else
                {
                    // j takes the values 0, 3, 6 and 9, so a passing sensor adds four lines of
                    // three values.
                    for (int j = 0; j < csv.Length; j += 3)
                    {
                        // DeviceInsideParamsDirectory creates its folder on every read if it is
                        // missing, so the append always has a target folder.
                        string saveAdjustInfoFileName = Path.Combine(DeviceInsideParamsDirectory, $"Adjust{SensorFileIndex}.txt");
                        string SaveAdjustInfo = $"{csv[j]},{csv[j + 1]},{csv[j + 2]}";
                        // AppendData adds to the file and does not replace it, so pressing the
                        // button again repeats the rows already written.
                        USModels.USLog.AppendData(SaveAdjustInfo, saveAdjustInfoFileName);
                    }
                }
            }
        }

        /// <summary>
        /// InsideParam folder under the application base; it is emptied at the start of each
        /// calibration run but not created here.
        /// </summary>
        public string insideParamsDirectory
        {
            get
            {
                return Path.Combine(basedirectory, "InsideParam");
            }
        }
        public string DeviceInsideParamsDirectory
        {
            get
            {
                string insideCalibrationParamsDirectory = Path.Combine(basedirectory, "DeviceInsideParam");
                if (Directory.Exists(insideCalibrationParamsDirectory) == false)
                {
                    Directory.CreateDirectory(insideCalibrationParamsDirectory);
                }
                return insideCalibrationParamsDirectory;
            }
        }
        /// <summary>
        /// Public entry point to the single page instance; the constructor is private.
        /// </summary>
        public static InsideCalibrationPage GetInstance() => RetrieveInstance();

        /// <summary>
        /// Lock object used only by RetrieveInstance.
        /// </summary>
        private static object mylock = new object();
        /// <summary>
        /// Creates the page once behind a lock with a double check; every caller gets the same
        /// instance and the constructor stays private.
        /// </summary>
        private static InsideCalibrationPage RetrieveInstance()
        {
            if (Instance == null)
            {
                lock (mylock)
                {
                    if (Instance == null)
                        Instance = new InsideCalibrationPage();
                }
            }
            return Instance;
        }

        /// <summary>
        /// Stops the per-frame handler. The parser is set back to ready only when the needle was
        /// waiting for confirmation on load; otherwise it keeps the mode this page left it in.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
            //如果原来是待处理状态，那么此时应该恢复原样
            if (LastGeomagneticState == IxlaRio.Geomagnetic.WAIT_CONFIRM)
            {
                NKIxlaRio.EnableReady();
            }
        }
    }
}
