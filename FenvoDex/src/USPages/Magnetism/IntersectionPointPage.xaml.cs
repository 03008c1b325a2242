/*
 * Draws a located needle over an ultrasound image on a single shared WPF page. Update takes six
 * values (tip, then tail), converts them to image millimetres and, when a scan converter is
 * available, maps X and Z to canvas pixels using its origin and pixel scale. The constructor
 * builds the needle line, two edge lines, a dashed trace, a tip marker and an intersection marker
 * once. It binds the edges and trace to the needle's stroke, and the edges to its coordinates, so
 * later changes to the needle carry over. Each update recolours the needle by its offset along Y,
 * places and tints the marker, extends the needle into a trace, and sends biopsy-enhancement
 * values to the probe interface. UpdateNeedleBrush reads InterSectionPoint before Update
 * recomputes it, so it works with the point stored by an earlier frame.
 */
using IxlaRio;
using TorriLin.AbstractOperation;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using FenvoDex.Converters;
using FenvoDex.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using USModels;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// Interaction logic for IntersectionPointPage.xaml
    /// </summary>
    public partial class IntersectionPointPage : Page,INotifyPropertyChanged
    {
        // 静态对象
        private static IntersectionPointPage Instance = new IntersectionPointPage();
        static private object InitLock = new object();  // 用于锁定初始化过程中竞争的资源

        /// <summary>
        /// Off by default. UpdateTraceLine reads it on every converter-based update to choose
        /// between a disable call and sending angle and offset to the probe.
        /// </summary>
        private bool enableBiopsyEnhance = false;
        public bool EnableBiopsyEnhance
        {
            get { return enableBiopsyEnhance; }
            set
            {
                if(enableBiopsyEnhance == value)
                {
                    return;
                }
                enableBiopsyEnhance = value;
                OnPropertyChanged(nameof(EnableBiopsyEnhance));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// object.Equals compares the values, boxing value types, so an unchanged value raises no
        /// PropertyChanged. CallerMemberName fills in the calling property's name.
        /// </summary>
        protected void UpdateProper<T>(ref T properValue,T newValue, [CallerMemberName]string properName = "")
        {
            if (object.Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(properName);
        }
        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName="")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // 针体与图像平面的交点
        private Point3D InterSectionPoint;

        /// <summary>
        /// Square marker drawn at the needle's crossing with the image, or at the tip when the
        /// needle lies in plane. Its size follows NeedleWidth, and its stroke colour and thickness
        /// encode the distance checks in UpdateNeedleBrush.
        /// </summary>
        private Rectangle intersectionRectangle = new Rectangle();
        private Rectangle IntersectionRectangle
        {
            get { return intersectionRectangle; }
            set
            {
                if (object.Equals(intersectionRectangle, value))
                {
                    return;
                }
                intersectionRectangle = value;
                OnPropertyChanged(nameof(IntersectionRectangle));
            }
        }
        /// <summary>
        /// Starts as a 4×14 wheat ellipse. Each tip update resizes it to 8×8 and fills it yellow.
        /// </summary>
        private Ellipse needleTip = new Ellipse();
        private Ellipse NeedleTip
        {
            get { return needleTip; }
            set
            {
                if (object.Equals(needleTip, value))
                {
                    return;
                }
                needleTip = value;
                OnPropertyChanged(nameof(NeedleTip));
            }
        }
        /// <summary>
        /// Its X1, Y1 (tip) and X2, Y2 (tail) are canvas coordinates and serve as the source for
        /// every binding built in the constructor.
        /// </summary>
        private Line needle = new Line();
        private Line Needle 
        {
            get { return needle; }
            set 
            {
                if (object.Equals(needle, value))
                {
                    return;
                }
                needle = value;
                OnPropertyChanged(nameof(Needle));
            }
        }
        /// <summary>
        /// Its coordinates are bound to Needle through PointOffsetConverter with the tags "x1",
        /// "y1", "x2", "y2". Its stroke follows Needle's stroke.
        /// </summary>
        private Line needleleftEdge= new Line();
        private Line NeedleLeftEdge
        {
            get { return needleleftEdge; }
            set
            {
                if (object.Equals(needleleftEdge, value))
                {
                    return;
                }
                needleleftEdge = value;
                OnPropertyChanged(nameof(NeedleLeftEdge));
            }
        }
        /// <summary>
        /// Bound like the left edge, but with the tags "Rx1", "Ry1", "Rx2", "Ry2".
        /// </summary>
        private Line needlerightEdge= new Line();
        private Line NeedleRightEdge
        {
            get { return needlerightEdge; }
            set
            {
                if (object.Equals(needlerightEdge, value))
                {
                    return;
                }
                needlerightEdge = value;
                OnPropertyChanged(nameof(NeedleRightEdge));
            }
        }
        /// <summary>
        /// Dashed line whose stroke follows the needle. UpdateTraceLine sets its ends on rows 0 and
        /// 1000 of the needle's line.
        /// </summary>
        private Line needleTrace = new Line();
        private Line NeedleTrace
        {
            get { return needleTrace; }
            set
            {
                if (object.Equals(needleTrace, value))
                {
                    return;
                }
                needleTrace = value;
                OnPropertyChanged(nameof(NeedleTrace));
            }
        }

        #region Public Properties
        // 默认最大偏转为18度，对于穿刺针使用的强化效果
        private double MaxAngle { get; } = 18;
        /// <summary>
        /// Width in canvas units before any converter is known. Converter-based updates replace it
        /// with NeedleWidth_MM divided by the pixel scale.
        /// </summary>
        private double _needlewidth = 30;
        private Brush needlebrush;
        public Brush Needlebrush
        {
            get { return needlebrush; }
            set
            {
                if (object.Equals(needlebrush, value))
                {
                    return;
                }
                needlebrush = value;
                OnPropertyChanged(nameof(Needlebrush));
            }
        }
        /// <summary>
        /// Needle width in millimetres. At 0.2 mm per pixel it gives a NeedleWidth of 25.
        /// </summary>
        private double NeedleWidth_MM { get; } = 5;
        /// <summary>
        /// The setter also copies the value into PointOffsetConverter.StaticNeedleWidth, a static
        /// field shared by every instance of that converter. LineStrModel objects built earlier
        /// hold only the width passed to them when they were created.
        /// </summary>
        public double NeedleWidth
        {
            get { return _needlewidth; }
            set
            {
                if (_needlewidth == value)
                {
                    return;
                }
                _needlewidth = value;
                OnPropertyChanged(nameof(NeedleWidth));
                PointOffsetConverter.StaticNeedleWidth = _needlewidth;
            }
        }
        // 实例化与预设性能的类
        public USPreferences Preferences
        {
            // Fetches the shared USPreferences on every read and caches nothing here.
            get
            {
                return USPreferences.GetInstance();
            }
        }

        /// <summary>
        /// Companion view that the constructor places into needleframe. Update chooses its size
        /// from the probe type and passes it the raw location.
        /// </summary>
        private Dimension2Needle Dimension2Needle
        {
            get{ return dimension2Needle; }
            set
            {
                if (object.Equals(dimension2Needle, value))
                {
                    return;
                }
                dimension2Needle = value;
                OnPropertyChanged(nameof(Dimension2Needle));
            }
        }

        // 用于保存针体起始和末端的最小值,当前业务需保证顶部在左侧
        private Dimension2Needle dimension2Needle = new Dimension2Needle();

        // 用于控制增强
        private byte MinAlpha { get; } = 100;

        #endregion

        // 当前保存的Needle轨迹
        private List<Point3D> _needlePoints;
        /// <summary>
        /// CalNeedle replaces this with a new two-item list whenever it gets a location. It stays
        /// null until the first non-null location, and Update draws nothing while it is null.
        /// </summary>
        public List<Point3D> NeedlePoints
        {
            get { return _needlePoints; }
            set
            {
                if (object.Equals(_needlePoints, value))
                {
                    return;
                }
                _needlePoints = value;
                OnPropertyChanged(nameof(NeedlePoints));
            }
        }
        // 用于记录第一轮的轨迹位置
        private Point3D firstTipPoint = new Point3D(20, 20, 10);
        /// <summary>
        /// Tip in image millimetres, (20, 20, 10) until the first location arrives. Point3D.Equals
        /// compares the coordinates, so assigning identical values raises no notification.
        /// </summary>
        private Point3D firstTip
        {
            get { return firstTipPoint; }
            set
            {
                if (Point3D.Equals(firstTipPoint, value))
                {
                    return;
                }
                firstTipPoint = value;
                OnPropertyChanged(nameof(firstTip));
            }
        }
        private Point3D secondEndPoint = new Point3D(40, 40,40);
        /// <summary>
        /// Tail in image millimetres, (40, 40, 40) until the first location arrives.
        /// </summary>
        private Point3D secondEnd
        {
            get { return secondEndPoint; }
            set
            {
                if (Point3D.Equals(secondEndPoint, value))
                {
                    return;
                }
                secondEndPoint = value;
                OnPropertyChanged(nameof(secondEnd));
            }
        }

        // 根据增强组件需求，获取当前针体距离相交线的距离(像素的距离)
        private OldUSKit.USDSC.USDSCor currentDSC;
        /// <summary>
        /// Scan converter used for the millimetre-to-pixel mapping. Update replaces it only with a
        /// non-null argument, so passing null keeps the last one; while it is null, the needle is
        /// drawn from raw millimetre values.
        /// </summary>
        private OldUSKit.USDSC.USDSCor CurrentDSC
        {
            get { return currentDSC; }
            set
            {
                if (object.Equals(currentDSC, value))
                {
                    return;
                }
                currentDSC = value;
                OnPropertyChanged(nameof(CurrentDSC));
            }
        }
        // 用于记录需要转动针体的角度，角度定义为:转动角度垂直于图像 ，顺时针转动为正()
        private double forneedleEnhanceAngle = 0;
        /// <summary>
        /// Set in Update from the needle's on-canvas angle. It is changed only for angles above 90°
        /// or below 0°, so angles from 0° to 90° leave the previous value.
        /// </summary>
        private double ForNeedleEnhanceAngle
        {
            get { return forneedleEnhanceAngle; }
            set
            {
                if (forneedleEnhanceAngle == value)
                {
                    return;
                }
                forneedleEnhanceAngle = value;
                OnPropertyChanged(nameof(ForNeedleEnhanceAngle));
            }
        }

        // 获取必要运行应用类
        private IOperateProbe OperateProbe => TorriLin.OldUSKit.EVRELIOManager.GetInstance(null).OperateProbe;

        /// <summary>
        /// The static field initializer already builds one page. The locked double check creates
        /// another only if the field is found null.
        /// </summary>
        public static IntersectionPointPage GetInstance()
        {
            // lock to prevent concurrent creation
            if (Instance == null)
            {
                lock (InitLock)
                {
                    if (Instance == null)
                    {
                        Instance = new IntersectionPointPage();
                    }
                }
            }
            return Instance;
        }

        /// <summary>
        /// Builds the overlay shapes once. Stroke bindings are set before Needle.Stroke is
        /// assigned, and WPF pushes the later assignment through the bindings.
        /// </summary>
        private IntersectionPointPage()
        {
            
            InitializeComponent();

            // Shows the Dimension2Needle view inside the needleframe host.
            needleframe.Content = Dimension2Needle;

            // 初始化 RectAngle
            IntersectionRectangle.Width = NeedleWidth;
            IntersectionRectangle.Height = NeedleWidth;
            IntersectionRectangle.StrokeThickness = 2;

            IntersectionRectangle.Stroke = Brushes.Red;

            // Violet is only a local value: SetBinding on StrokeProperty below replaces it with
            // the needle's stroke.
            NeedleRightEdge.Stroke = NeedleLeftEdge.Stroke = Brushes.Violet;
            NeedleRightEdge.StrokeThickness = NeedleLeftEdge.StrokeThickness = 1;

            NeedleTip.Width = 4;
            NeedleTip.Height = 14;
            NeedleTip.Fill = Brushes.Wheat;

            //针体颜色
            LinearGradientBrush lgb = new LinearGradientBrush();
            //起点 
            lgb.StartPoint = new Point(0, 0);
            //终点
            lgb.EndPoint = new Point(1, 1);
            //定义渐变过程
            GradientStopCollection gsc = new GradientStopCollection();
            // Both stops are lime, so the gradient draws solid lime until UpdateNeedleBrush
            // assigns a SolidColorBrush.
            GradientStop stop1 = new GradientStop(Colors.Lime, 0);
            GradientStop stop2 = new GradientStop(Colors.Lime, 1);
            gsc.Add(stop1);
            gsc.Add(stop2);
            lgb.GradientStops = gsc;
            var color = Color.FromRgb(0, 0xFF, 0);

            // 注意:这里采用了StrokeProperty 包装，更改时将自动更新
            Binding bindingBrush_L = GenerateBrushBinding(Needle, new PropertyPath(Line.StrokeProperty));
            // The edges and the trace take their Stroke from Needle.Stroke, so every brush
            // UpdateNeedleBrush assigns to the needle recolours them too.
            BindingOperations.SetBinding(NeedleRightEdge, Line.StrokeProperty, bindingBrush_L);
            Binding bindingBrush_R = GenerateBrushBinding(Needle, new PropertyPath(Line.StrokeProperty));
            BindingOperations.SetBinding(NeedleLeftEdge, Line.StrokeProperty, bindingBrush_R);

            Binding bindingBrush_Trace = GenerateBrushBinding(Needle, new PropertyPath(Line.StrokeProperty));
            BindingOperations.SetBinding(NeedleTrace, Line.StrokeProperty, bindingBrush_Trace);
            // Assigned after the bindings exist, so the edges and the trace pick up this gradient
            // at once.
            Needle.Stroke = lgb;
            Needle.StrokeThickness = 4;

            //针尖处设置小箭头
            Needle.StrokeStartLineCap = PenLineCap.Triangle;
            //针尾处设置小圆点
            Needle.StrokeEndLineCap = PenLineCap.Round;

            NeedleTrace.StrokeThickness = 2;
            NeedleTrace.StrokeDashArray = new DoubleCollection() { 2, 2 };

            // Both start hidden. Update moves and recolours them but never changes their
            // Visibility.
            IntersectionRectangle.Visibility = Visibility.Hidden;
            NeedleTrace.Visibility = Visibility.Hidden;

            // Each edge coordinate is bound to the matching needle coordinate through its own
            // converter. The converter parameter carries the needle, the current width (30 at this
            // point) and a tag naming the coordinate.
            Binding bindingNeedleX1 = GenerateLinePositionBinding(Needle, "x1", new PropertyPath(Line.X1Property));
            BindingOperations.SetBinding(NeedleLeftEdge, Line.X1Property, bindingNeedleX1);
            Binding bindingNeedleY1 = GenerateLinePositionBinding(Needle, "y1", new PropertyPath(Line.Y1Property));
            BindingOperations.SetBinding(NeedleLeftEdge, Line.Y1Property, bindingNeedleY1);
            Binding bindingNeedleX2 = GenerateLinePositionBinding(Needle, "x2", new PropertyPath(Line.X2Property));
            BindingOperations.SetBinding(NeedleLeftEdge, Line.X2Property, bindingNeedleX2);
            Binding bindingNeedleY2 = GenerateLinePositionBinding(Needle, "y2", new PropertyPath(Line.Y2Property));
            BindingOperations.SetBinding(NeedleLeftEdge, Line.Y2Property, bindingNeedleY2);

            Binding bindingNeedleRX1 = GenerateLinePositionBinding(Needle, "Rx1", new PropertyPath(Line.X1Property));
            BindingOperations.SetBinding(NeedleRightEdge, Line.X1Property, bindingNeedleRX1);
            Binding bindingNeedleRY1 = GenerateLinePositionBinding(Needle, "Ry1", new PropertyPath(Line.Y1Property));
            BindingOperations.SetBinding(NeedleRightEdge, Line.Y1Property, bindingNeedleRY1);
            Binding bindingNeedleRX2 = GenerateLinePositionBinding(Needle, "Rx2", new PropertyPath(Line.X2Property));
            BindingOperations.SetBinding(NeedleRightEdge, Line.X2Property, bindingNeedleRX2);
            Binding bindingNeedleRY2 = GenerateLinePositionBinding(Needle, "Ry2", new PropertyPath(Line.Y2Property));
            BindingOperations.SetBinding(NeedleRightEdge, Line.Y2Property, bindingNeedleRY2);


            // A Canvas draws later children on top of earlier ones when their ZIndex is equal, so
            // the trace sits lowest and the edges highest.
            AddControl(NeedleTrace);
            AddControl(Needle);
            AddControl(NeedleTip);
            AddControl(IntersectionRectangle);
            AddControl(NeedleLeftEdge);
            AddControl(NeedleRightEdge);
        }

        // 用于绑定位置偏移参数
        private Binding GenerateLinePositionBinding(Line Needle, string parameter,PropertyPath propertyPath)
        {
            // Each call builds its own converter and LineStrModel, so every binding keeps its own
            // tag and the width value current at that call.
            PointOffsetConverter converter = new PointOffsetConverter();
            LineStrModel strModel = new LineStrModel(Needle, NeedleWidth, parameter);
            Binding binding = new Binding()
            {
                Source = Needle,
                Path = propertyPath,
                ConverterParameter = strModel,
                Converter = converter
            };
            return binding;
        }
        private Binding GenerateTraceLinePositionBinding(Line Needle, string parameter, PropertyPath propertyPath)
        {
            // Built like GenerateLinePositionBinding, but converts through Needle2TraceConverter.
            Needle2TraceConverter converter = new Needle2TraceConverter();
            LineStrModel strModel = new LineStrModel(Needle, NeedleWidth, parameter);
            Binding binding = new Binding()
            {
                Source = Needle,
                Path = propertyPath,
                ConverterParameter = strModel,
                Converter = converter
            };
            return binding;
        }
        private Binding GenerateBrushBinding(object source,PropertyPath propertyPath)
        {
            // No converter is set, so the bound value passes through unchanged.
            Binding binding = new Binding()
            {
                Source = source,
                Path = propertyPath
            };
            return binding;
        }

        // 用于向canvas中增加不重复的UI
        private void AddControl(UIElement uIElement)
        {
            // WPF throws when an element that already has a parent is added again, so a repeated
            // call for the same shape is skipped.
            if (!canvas.Children.Contains(uIElement))
            {
                canvas.Children.Add(uIElement);
            }
        }

        // 取得更新状态(只负责B模式)
        public void UpdateState()
        {
            // Passes the calibration parameters, positions and rotations held by NKIxlaRio to
            // signalControl for the B-mode state display.
            signalControl.UpdateCalibrationState(NKIxlaRio.InsideParas,NKIxlaRio.Positions, NKIxlaRio.Rotations);
        }
        // 更新针体位置
        public void Update(double[] NeedleLocation,EVRELIORawImage rawImage, OldUSKit.USDSC.USDSCor currentDSC = null)
        {
            // 更新stateUserControl
            UpdateState();

            // A null currentDSC keeps the converter stored by earlier calls, so callers can pass
            // it once and omit it afterwards.
            if (currentDSC != null)
            {
                CurrentDSC = currentDSC;
            }


            // rawImage and its ProbeCap are dereferenced here without a null check.
            Dimension2Needle.SelectSize(rawImage.ProbeCap.ProbeType);

            Dimension2Needle.UpdateNeedle(NeedleLocation);

            // A null NeedleLocation makes CalNeedle return the last stored points.
            var Points = CalNeedle(NeedleLocation);

            firstTip = new Point3D(firstTip.X, firstTip.Y, firstTip.Z);
            secondEnd = new Point3D(secondEnd.X, secondEnd.Y, secondEnd.Z);

            // X is left-aligned in a 10-character field with two decimals; for example, 3.5 prints
            // as "3.50" followed by six spaces. Y and Z come after two spaces each.
            this.tipTB.Text = $"{firstTip.X,-10:0.00}"+"  "+firstTip.Y.ToString("0.00") + "  " + firstTip.Z.ToString("0.00");
            this.endTB.Text = secondEnd.X.ToString("0.00") + "  " + secondEnd.Y.ToString("0.00") + "  " + secondEnd.Z.ToString("0.00");

            // Drawing needs two points and no NaN in the X or Y of the tip and the tail; Z is not
            // checked. When any test fails, every shape keeps its last position.
            if (Points != null && Points.Count == 2)
            {
                if (!double.IsNaN(firstTip.X))      
                {
                    if (!double.IsNaN(firstTip.Y))
                    {
                        if (!double.IsNaN(secondEnd.X))
                        {
                            if (!double.IsNaN(secondEnd.Y))
                            {
                                if (CurrentDSC != null)
                                {                                  
                                    // u0 is the pixel column that the image origin (0, 0) maps to.
                                    // scalePix is used as millimetres per pixel throughout.
                                    USModels.USPoint usdscDCS = CurrentDSC.DscMap(new USPoint(0, 0));
                                    double u0 = usdscDCS.X;
                                    double scalePix = CurrentDSC.M_dbScalePixel;

                                    #region  1.1.3 【增加统一调节的位置】
                                    // The loop runs once. X maps to a column shifted by u0, Z
                                    // (depth) maps to a row with no shift, and Y is dropped. For
                                    // example, with scale 0.2 and u0 300, a tip at X 10, Z 40
                                    // lands at (350, 200).
                                    for (int i = 0; i < 1; i++)
                                    {
                                        Needle.X1 = firstTip.X/ scalePix+ u0;
                                        Needle.Y1 = firstTip.Z/ scalePix;
                                        Needle.X2 = secondEnd.X/ scalePix+ u0;
                                        Needle.Y2 = secondEnd.Z/ scalePix;
                                    }
                                    #endregion
                                    // 需要改变针体尺寸
                                    NeedleWidth = NeedleWidth_MM / scalePix;
                                    // The marker stays square at the needle width in pixels, for
                                    // example 25 at 0.2 mm per pixel.
                                    IntersectionRectangle.Width = NeedleWidth;
                                    IntersectionRectangle.Height = NeedleWidth;

                                    // UpdateTraceLine reads the needle coordinates set just above.
                                    // It also reads ForNeedleEnhanceAngle, which is recomputed
                                    // only later in this method, so it gets the angle from the
                                    // previous update.
                                    UpdateTraceLine();

                                    // 更新尖端位置
                                    UpdateNeedleTipPosition();

                                    // 如果针体平行于超声图像，则改变Needle的颜色，否则以标记符方式提示
                                    if (UpdateNeedleBrush(firstTip, secondEnd))
                                    {
                                        // 1.1版本 增加增强功能

                                        Canvas.SetLeft(IntersectionRectangle, Needle.X1 - IntersectionRectangle.ActualWidth / 2);
                                        // In plane, the marker is centred on the tip pixel.
                                        // ActualWidth and ActualHeight come from the last layout
                                        // pass, so a width changed just above may not show in this
                                        // centring yet.
                                        Canvas.SetTop(IntersectionRectangle, Needle.Y1 - IntersectionRectangle.ActualHeight / 2);
                                        // 没有相交后的线，不需要计算针体增强参数                       
                                    }
                                    else
                                    {
                                        // 计算与XOY平面的交叉点
                                        CalculateXYIntersectionPoiont();

                                        // 计算线段是否与平面相交
                                        NGlbVec3d p1 = new NGlbVec3d(firstTip.X, firstTip.Y, firstTip.Z);
                                        NGlbVec3d p2 = new NGlbVec3d(secondEnd.X, secondEnd.Y, secondEnd.Z);
                                        List<NGlbVec3d> linePoints = new List<NGlbVec3d>();
                                        linePoints.Add(p1);
                                        linePoints.Add(p2);

                                        // Same segment test as CalculateXYIntersectionPoiont, but
                                        // with plane coefficients (0, 1, 0, 0). The hit's x and z
                                        // are mapped with the needle's scale and origin to give
                                        // the marker position.
                                        NGlbPlane plane = new NGlbPlane(0, 1, 0, 0);

                                        NGlbVec3d interSectPoint = new NGlbVec3d(-1, -1, -1);
                                        // interSectPoint is read after this call as the hit point.
                                        if (NGlbTool.IsLineInterPlane(linePoints.ToArray(), plane, interSectPoint))
                                        {
                                            double interSectU = interSectPoint.x / scalePix + u0;
                                            double interSectV = interSectPoint.z / scalePix;

                                            // Stored in millimetres, and only on a hit.
                                            // UpdateNeedleBrush has already run for this frame, so
                                            // its distance check uses the point stored by an
                                            // earlier update.
                                            this.InterSectionPoint.X = interSectPoint.x;
                                            this.InterSectionPoint.Y = interSectPoint.y;
                                            this.InterSectionPoint.Z = interSectPoint.z;

                                            // 正好相交与超声图像平面,将其位置显示在图像位置
                                            // 图像处于视野当中
                                            Canvas.SetLeft(IntersectionRectangle,
                                                interSectU - IntersectionRectangle.ActualWidth / 2);
                                            // Centres the marker on the crossing pixel, using the
                                            // marker's last laid-out size.
                                            Canvas.SetTop(IntersectionRectangle,
                                                interSectV - IntersectionRectangle.ActualHeight / 2);
                                        }
                                    }



                                    // 计算角度不能超过正负90度，计算出的最大值为正负90，在这两个角度之间的角度范围,
                                    double ak = Math.Atan2(Needle.Y2 - Needle.Y1, Needle.X2 - Needle.X1);
                                    // ak is the tip-to-tail direction on the canvas in degrees, in
                                    // (-180, 180]. Canvas Y grows downward.
                                    ak = ak / Math.PI * 180;

                                    // For example, 120° gives 30°, -30° gives 60° and -150° gives
                                    // -60°. An ak from 0 to 90 inclusive matches neither test and
                                    // keeps the previous angle.
                                    if (ak > 90)
                                    {
                                        ForNeedleEnhanceAngle = ak - 90;
                                    }
                                    if (ak < 0)
                                    {
                                        ForNeedleEnhanceAngle = ak + 90;
                                    }

                                    // Shows the raw angle, then the enhancement angle to three
                                    // decimals.
                                    this.angleTB.Text = ak.ToString("0.00")+"          "+ ForNeedleEnhanceAngle.ToString("0.000");
                                    // Turns the marker to the needle direction about its centre.
                                    // Width is used for both centre values because the marker is
                                    // square.
                                    RotateTransform rotateTransform = new RotateTransform(ak);
                                    rotateTransform.CenterX = IntersectionRectangle.Width / 2;
                                    rotateTransform.CenterY = IntersectionRectangle.Width / 2;
                                    IntersectionRectangle.RenderTransform = rotateTransform;
                                }
                                else
                                {
                                    // 针体位置跟随图像变换
                                    Needle.X1 = firstTip.X;
                                    // Without a converter, raw millimetre X and Z are used
                                    // directly as canvas coordinates. The trace, width, colour and
                                    // marker are not updated on this path.
                                    Needle.Y1 = firstTip.Z;
                                    Needle.X2 = secondEnd.X;
                                    Needle.Y2 = secondEnd.Z;

                                    UpdateNeedleTipPosition();

                                }
                            }

                        }

                    }
                }
            }

        }
        /// <summary>
        /// Tip ([0..2]) and tail ([3..5]) of the located needle in image millimetres, as
        /// Dimension2Needle.CalNeedle; null input keeps the last points.
        /// </summary>
        private List<Point3D> CalNeedle(double[] NeedleLocation)
        {
            // A non-null location must hold at least six values.
            if (NeedleLocation != null)
            {
                firstTip = USTools.PointTransformer.Transform(NeedleLocation[0], NeedleLocation[1], NeedleLocation[2]);
                secondEnd = USTools.PointTransformer.Transform(NeedleLocation[3], NeedleLocation[4], NeedleLocation[5]);
                NeedlePoints = new List<Point3D>() { firstTip, secondEnd };
            }
            return NeedlePoints;
        }

        // 针体是否在USDCS上，当针体平行于超声图像，则在此计算针体与图像的交点
        private void CalculateXYIntersectionPoiont()
        {                    
            // Tests the needle segment against the plane with coefficients (0, 0, 1, 0) and shows
            // the hit's x, y and z in XYIntersectionPoint. The "0.0mm" format appends a literal
            // "mm", so 12.34 shows as "12.3mm". When there is no hit, the label keeps its old
            // text.
            NGlbVec3d p1 = new NGlbVec3d(firstTip.X,firstTip.Y,firstTip.Z);
            NGlbVec3d p2 = new NGlbVec3d(secondEnd.X,  secondEnd.Y, secondEnd.Z);
            List<NGlbVec3d> linePoints = new List<NGlbVec3d>();
            linePoints.Add(p1);
            linePoints.Add(p2);

            NGlbPlane plane = new NGlbPlane(0, 0, 1, 0);

            NGlbVec3d interSectPoint = new NGlbVec3d(-1, -1, -1);
            if (NGlbTool.IsLineInterPlane(linePoints.ToArray(), plane, interSectPoint))
            {
                StringBuilder label = new StringBuilder();
                if (interSectPoint != null)
                {
                    label.Append(interSectPoint.x.ToString("0.0mm"));
                    label.Append("    ");
                    label.Append(interSectPoint.y.ToString("0.0mm"));
                    label.Append("    ");
                    label.Append(interSectPoint.z.ToString("0.0mm"));
                }

                XYIntersectionPoint.Text = label.ToString();
            }
        }
        // 更新针体的位置
        private void UpdateNeedleTipPosition()
        {
            // Centring uses the tip's size from the last layout pass, so the 8×8 size set
            // afterward affects the centring only in later calls.
            double u1 = Needle.X1;
            double v1 = Needle.Y1;
            double u2 = Needle.X2;
            double v2 = Needle.Y2;

            Canvas.SetLeft(NeedleTip, u1 - NeedleTip.ActualWidth / 2);
            Canvas.SetTop(NeedleTip, v1 - NeedleTip.ActualHeight / 2);

            NeedleTip.Fill = Brushes.Yellow;
            NeedleTip.Width = 8;
            NeedleTip.Height = 8;
        }
        private bool UpdateNeedleBrush(Point3D first, Point3D second)
        {
            // Returns true when the needle counts as lying in the image plane, treating Y as the
            // out-of-plane distance in millimetres. It also sets the brushes of the needle and the
            // marker.
            bool IsOK = false;
            // 透明度
            byte needleAlpha = 255;
            byte needleGreen = 255;
            byte needleRed = 0;
            byte needleBlue = 0;

            double maxS = 9;
            double maxL = 9;
            // diffSlant is the spread across the plane (Y); diffLong is the spread along the image
            // (X).
            double diffSlant = Math.Abs(first.Y - second.Y);
            double diffLong = Math.Abs(first.X - second.X);

            // A falls between 0 and 90 degrees. For example, diffSlant 3 and diffLong 20 give
            // about 8.5°.
            double A = Math.Atan2(diffSlant, diffLong) / Math.PI * 180;
            // 增加针体顶端的限制范围
            double limitPoints = 8;
            double f = Math.Abs(first.Y);
            double s = Math.Abs(second.Y);
            // In plane means a tilt under 18° with both ends within 8 mm of the plane.
            if (A < MaxAngle && f < limitPoints && s < limitPoints)
            {
                IsOK = true;

                double maxY = Math.Max(Math.Abs(first.Y), Math.Abs(second.Y));
                // Fades as the farther end leaves the plane. With maxY 2, (0.8)² × 255 = 163. With
                // maxY 5 the result is 63, which is raised to the 100 floor.
                needleAlpha = (byte)(Math.Pow(1 - maxY / 10, 2) *255 );
                if (needleAlpha < MinAlpha)
                {
                    needleAlpha = MinAlpha;
                }

                // No tilt draws pure green, and a 4.5 mm Y spread adds red 63.
                needleRed = (byte)((Math.Pow(diffSlant / maxS,2)) * 255);
            }
            else
            {
                IsOK = false;
                // Out of plane the needle is pure red, and shorter X spans make it more opaque.
                // For example, diffLong 3 gives (2/3)² × 255 = 113, and spans of 9 or more fall to
                // the 100 floor.
                needleAlpha = (byte)(Math.Pow(1- Math.Min(diffLong / maxL, 1), 2) * 255);
                if (needleAlpha < MinAlpha)
                {
                    needleAlpha = MinAlpha;
                }
                needleRed = 255;
                needleGreen = 0;
                needleBlue = 0;           
            }

            // In-plane needles draw green to yellow and the others draw red.
            SolidColorBrush needleStroke = new SolidColorBrush(Color.FromArgb(needleAlpha, needleRed, needleGreen, needleBlue));
            // Through the Stroke bindings, this also recolours both edges and the trace.
            Needle.Stroke = needleStroke;

            if (!IsOK)
            { 
                IntersectionRectangle.Stroke = Brushes.Red;
                IntersectionRectangle.StrokeThickness = 2;
                // 这里为相加值，需要确保在2mm之内并且距离我们探头的平面的距离不能太远
                double interClip = 0;
                // Distance in the X–Z plane, in millimetres, between the stored crossing point and
                // the tip.
                interClip = Math.Sqrt((InterSectionPoint.X - firstTip.X) * (InterSectionPoint.X - firstTip.X) + (InterSectionPoint.Z - firstTip.Z) * (InterSectionPoint.Z - firstTip.Z));

                double interLimitX = 3;
                if (CurrentDSC != null)
                {
                    // After a converter-based update NeedleWidth is 5 divided by the scale, so
                    // this limit becomes 5 mm and its half becomes 2.5 mm.
                    interLimitX = NeedleWidth * CurrentDSC.M_dbScalePixel;
                }

                double interLimitZ = 7;
                double zDistance = 220;
                // Past 220 mm depth the marker fades. For example, Z 225 gives ZMagnify 0.5 and
                // alpha 255 − 63.75 = 191; at 230 or deeper it is fully transparent.
                if (InterSectionPoint.Z > zDistance)
                {
                    double ZMagnify = ( InterSectionPoint.Z - zDistance) / 10;
                    if (ZMagnify >= 1)
                    {
                        ZMagnify = 1;
                    }
                    if (ZMagnify < 0)
                    {
                        ZMagnify = 0;
                    }
                    // The cast drops the fraction, so 191.25 becomes 191.
                    byte rectAlpha = (byte)(255 - 255 * ZMagnify * ZMagnify);
                    byte rectRed = 255;
                    byte rectGreen = 0;
                    byte rectBlue = 0;
                    // The Stroke was set to Brushes.Red just above, so this copies R = 255, G = 0,
                    // B = 0.
                    var color = IntersectionRectangle.Stroke as SolidColorBrush;
                    if(color != null)
                    {
                        rectRed= color.Color.R;
                        rectGreen= color.Color.G;
                        rectBlue= color.Color.B;
                    }

                    // 如果针体靠近探头的当前的Z位置较远的情况下
                    IntersectionRectangle.Stroke = GenerateBrush(rectAlpha, rectRed, rectGreen, rectBlue);
                }
                else if(interClip < interLimitZ && interClip > interLimitX/2)
                {
                    // Between half the limit and 7 mm, the marker shifts from green toward red.
                    // With a limit of 5 and interClip 6: X = 3.5, mag = 0.5, giving red 127 and
                    // green 31. interClip of 7 or more, or exactly half the limit, keeps red at
                    // thickness 2.
                    double X = interClip - interLimitX / 2;

                    IntersectionRectangle.StrokeThickness = 3;
                    double mag = X / interLimitZ;

                    IntersectionRectangle.Stroke = GenerateBrush(255,(byte)(mag * 255), (byte)(Math.Pow(1-mag,3) * 255), 0);
                }
                else if(interClip < interLimitX / 2)
                {
                    // Within half the limit, the tip counts as at the crossing and the marker
                    // turns lime.
                    IntersectionRectangle.Stroke = Brushes.Lime;
                    IntersectionRectangle.StrokeThickness = 3;
                }
            }
            else
            {
                // In plane, the marker is always lime at thickness 2.
                IntersectionRectangle.Stroke = Brushes.Lime;
                IntersectionRectangle.StrokeThickness = 2;
            }
            return IsOK;
        }

        // 刷新点
        private (double,double) rotateDegree(double Cx, double Cy, double x, double y, double angleDegree)
        {
            // Rotates (x, y) about (Cx, Cy) by angleDegree. For example, (1, 0) about the origin
            // by 90° gives (0, 1), which is clockwise on screen because canvas Y points down.
            angleDegree = angleDegree / 180 * Math.PI;
            double newx = Math.Cos(angleDegree) * x - Math.Sin(angleDegree) * y 
                + (Cx * (1 - Math.Cos(angleDegree)) + Cy * Math.Sin(angleDegree));
            double newy = Math.Sin(angleDegree) * x + Math.Cos(angleDegree) * y 
                + (Cy * (1 - Math.Cos(angleDegree)) - Cx * Math.Sin(angleDegree));
            return (newx, newy);
        }


        // 刷新RGBA
        private Brush GenerateBrush(byte A,byte R,byte G,byte B)
        {
            // Builds a new brush on every call, from alpha, red, green and blue in that order.
            Color tempcolor = Color.FromArgb(A, R, G, B);
            return new SolidColorBrush(tempcolor);
        }

        // 更新针体坐标
        private void UpdateNeedleEdge()
        {
            // Adding π to the tip-to-tail direction gives the tail-to-tip direction, in (0, 2π].
            double angleRandian = Math.Atan2(Needle.Y2 - Needle.Y1, Needle.X2 - Needle.X1) + Math.PI;

            double angleDegree = angleRandian / Math.PI * 180;

            double Cx = Needle.X1;
            double Cy = Needle.Y1;
            double x = Cx;
            double y = Cy + NeedleWidth / 2;
            double xR2 = Needle.X2;
            double yR2 = Needle.Y2;
            double xR = xR2;
            double yR = yR2 + NeedleWidth / 2;
            // 变换
            rotateDegree(Cx, Cy, x, y, angleDegree);
            rotateDegree(xR2, yR2, xR, yR, angleDegree);            
            // 转回去
            angleDegree -= 180;
            rotateDegree(Cx, Cy, x, y, angleDegree);
            rotateDegree(xR2, yR2, xR, yR, angleDegree);         
        }

        // 旋转动画
        public void Rotate(Line fan, double from, double to, string propertyPath)
        {
            // SpeedRatio 2 plays the 50 ms animation in about 25 ms, once. propertyPath is
            // resolved on fan, for example "X2". With the default HoldEnd fill, the property keeps
            // the "to" value after the animation ends.
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            RepeatBehavior repeatBehavior = new RepeatBehavior(1);
            storyboard.RepeatBehavior = repeatBehavior;
            storyboard.SpeedRatio = 2;
            animation.From = from;
            animation.To = to;
            animation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 50));
            Storyboard.SetTarget(animation, fan);
            Storyboard.SetTargetProperty(animation, new PropertyPath(propertyPath));
            //添加到故事板
            storyboard.Children.Add(animation);
            storyboard.Begin(fan);
        }

        // 更新轨迹
        private void UpdateTraceLine()
        {
            // 计算针体的走向两个位置
            double u1 = Needle.X1;
            // Places the tip marker the same way UpdateNeedleTipPosition does, before the trace is
            // computed.
            double v1 = Needle.Y1;
            double u2 = Needle.X2;
            double v2 = Needle.Y2;

            Canvas.SetLeft(NeedleTip, u1 - NeedleTip.ActualWidth / 2);
            Canvas.SetTop(NeedleTip, v1 - NeedleTip.ActualHeight / 2);

            NeedleTip.Fill = Brushes.Yellow;
            NeedleTip.Width = 8;
            NeedleTip.Height = 8;

            // 直线公司为Ax+By+C=0;
            double A = v2 - v1;
            double B = u1 - u2;
            double C = (u2 * v1 - u1 * v2);

            // 系统计算没有使用生物穿刺增强(需该到消除当前针体轨迹汗轨迹延长线)
            if (EnableBiopsyEnhance == false)
            {
                // When enhancement is off, the probe is first told (false, 0, 0). The converter
                // branch below can still send values with the flag false.
                OperateProbe?.SetBiopsyEnhance(false, 0, 0);

                this.positionTB.Text = "增强:" + EnableBiopsyEnhance.ToString();
            }

            // A vertical line (B = 0) or a horizontal line (A = 0) goes to the else branch, which
            // collapses the trace to a point at (0, 0).
            if (A != 0 && B != 0)
            {
                // With the example above, row 0 gives u = -(-100·0 - 5000)/100 = 50.
                double row1 = 0; // 0
                double column1 = -(B * row1 + C) / A;

                // 计算偏移量,计算穿刺增强数据
                if (CurrentDSC != null)
                {
                    CurrentDSC.ReDSCMap(column1, row1);
                    USModels.USPoint usdscDCS = CurrentDSC.DscMap(new USPoint(0, 0));

                    // The offset is in millimetres relative to the image origin. For example, with
                    // scale 0.2, u0 300 and column1 500: 100 − 60 − 19.2 = 20.8.
                    double originMm = CurrentDSC.M_dbScalePixel * usdscDCS.X;
                    double offset = CurrentDSC.M_dbScalePixel * column1 - originMm - 19.2;

                    double angle = ForNeedleEnhanceAngle;
                    // Values are sent only when the angle and offset are both nonzero and share a
                    // sign.
                    if (angle * offset > 0)
                    {
                        OperateProbe?.SetBiopsyEnhance(EnableBiopsyEnhance, angle, offset);

                        // 设置方向系统计算推导的针体与轨迹相交点
                        this.positionTB.Text = "增强:" + EnableBiopsyEnhance.ToString() + " "
                            + angle.ToString("0.0°") + "  " + offset.ToString("0.0mm")
                            + "  " + (OperateProbe != null).ToString();
                    }
                }

                // 计算第二个点
                double row2 = 1000;
                // In the example, row 1000 gives u = -(-100·1000 − 5000) / 100 = 1050.
                double column2 = -(B * row2 + C) / A;

                // The column (u) goes to X and the row goes to Y. The trace therefore runs from
                // row 0 to row 1000 along the needle's line.
                NeedleTrace.X1 = column1;
                NeedleTrace.Y1 = row1;
                NeedleTrace.X2 = column2;
                NeedleTrace.Y2 = row2;
            }
            else
            {
                // The trace collapses to (0, 0)–(0, 0). With enhancement on, the probe is then
                // sent angle 0 and offset 30.
                NeedleTrace.X1 = 0;
                NeedleTrace.Y1 = 0;
                NeedleTrace.X2 = 0;
                NeedleTrace.Y2 = 0;

                // 穿刺针无相交线路时，将视野置外(非穿刺针模式不会进入)
                if (EnableBiopsyEnhance == true)
                {
                    // 穿刺针探头在无相交线时向外
                    OperateProbe?.SetBiopsyEnhance(EnableBiopsyEnhance, 0, 30);
                    this.positionTB.Text = "增强:" + EnableBiopsyEnhance.ToString();
                }
            }
        }
    }
}
