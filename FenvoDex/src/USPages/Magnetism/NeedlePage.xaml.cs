/*
 * Draws a needle in a HelixToolkit 3D view and keeps it updated from
 * CalculateNeedleDLL.NeedleLocation. On each WPF render frame, OnCompositionTargetRendering adds
 * the line, point and translucent box visuals to View1 the first time they are needed. It then
 * rebuilds Points through Magnetism when the count differs from NumberOfPoints, and applies an
 * optional x-mirror. Magnetism maps the two needle ends through PointTransformer.Transform and
 * writes the length and two reported values to the GeomagneticFactor label. It keeps the result in
 * _needlePoints, so the last needle stays drawn when no location is available. XN_Click tunes the
 * angle offsets that transform_用别的替代 adds before calling CoordinateTransform.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using HelixToolkit.Wpf;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;
using FenvoDex.USTools;
using IxlaRio;
using AsyncCommandWpfApp.CustomNeedleSelectComboboxResource;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// Interaction logic for NeedlePage.xaml
    /// </summary>
    public partial class NeedlePage : Page, INotifyPropertyChanged
    {
        readonly Stopwatch watch = new Stopwatch();

        public NeedlePage()
        {
            InitializeComponent();
            this.watch.Start();
            this.NumberOfPoints = 1;
            // XAML bindings resolve against the page itself, which is why Points, SecondPoints,
            // ThirdPoints and NumberOfPoints notify through RaisePropertyChanged.
            this.DataContext = this;
            // Each NeedlePage creates its own NeedleParamsSetPage and shows it in NeedleSetFrame.
            this.NeedleSetFrame.Content = new NeedleParamsSetPage();
            // A static event that holds this page while subscribed: Unloaded unsubscribes it so a
            // closed page is released, and Loaded subscribes again if the page is shown once more.
            CompositionTarget.Rendering += this.OnCompositionTargetRendering;
            this.Loaded += (s, e) =>
            {
                // Removing first keeps exactly one subscription: the constructor has already added
                // the handler, so the first Loaded would otherwise attach it a second time and run
                // it twice per frame.
                CompositionTarget.Rendering -= this.OnCompositionTargetRendering;
                CompositionTarget.Rendering += this.OnCompositionTargetRendering;
            };
            this.Unloaded += (s, e) => CompositionTarget.Rendering -= this.OnCompositionTargetRendering;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These flags raise no PropertyChanged, but the render handler reads them each frame.
        /// Setting this false before the first frame keeps the lines and box from being created;
        /// once created, they stay.
        /// </summary>
        public bool ShowLinesVisual3D { get; set; } = true;

        /// <summary>
        /// When false, the next frame detaches pointsVisual from View1. Setting it true again
        /// creates a fresh one.
        /// </summary>
        public bool ShowPointsVisual3D { get; set; } = true;

        /// <summary>
        /// When true, every visual is scaled by -1 on x, reflecting the scene across the y-z plane.
        /// </summary>
        public bool IsMirrored { get; set; }
        public Point3DCollection Points
        {
            get => points;
            set
            {
                points = value;
                RaisePropertyChanged("Points");
            }
        }
        public Point3DCollection SecondPoints
        {
            get => secondpoints;
            set
            {
                secondpoints = value;
                RaisePropertyChanged("SecondPoints");
            }
        }
        public Point3DCollection ThirdPoints
        {
            get => thirdpoints;
            set
            {
                thirdpoints = value;
                RaisePropertyChanged("ThirdPoints");
            }
        }

        public int NumberOfPoints
        {
            get => this.numberOfPoints;
            set
            {
                this.numberOfPoints = value;
                this.RaisePropertyChanged("NumberOfPoints");
            }
        }

        /// <summary>
        /// Interior points are yielded twice so that consecutive pairs form line segments, giving
        /// 2n-2 points. For example, n = 3 gives p0, p1, p1, p2, which is the segments p0-p1 and
        /// p1-p2.
        /// </summary>
        public static IEnumerable<Point3D> GeneratePoints(int n, double time)
        {
            for (int i = 0; i < n; i++)
            {
                var x = 2 * Math.PI * i / (n - 1);
                var r = x * 24 + time * 5;
                var pt = new Point3D(Math.Cos(x) * (2 + 0.5 * Math.Cos(r)), Math.Sin(x) * (2 + 0.5 * Math.Cos(r)),
                    0.5 * Math.Sin(r));

                yield return pt;
                if (i > 0 && i < n - 1)
                {
                    yield return pt;
                }

            }
        }

        /// <summary>
        /// Holds the last list Magnetism produced. Magnetism replaces the list instead of editing
        /// it, so a list read earlier through NeedlePoints is not changed later.
        /// </summary>
        List<Point3D> _needlePoints;

        public List<Point3D> NeedlePoints
        {
            get
            {
                return _needlePoints;
            }
            set
            {
                _needlePoints = value;
            }
        }
        /// <summary>
        /// 坐标系转换
        /// </summary>
        /// <param name="before">转换前坐标</param>
        /// <param name="after">转换后坐标</param>
        /// <param name="dx">x轴平移距离(mm)</param>
        /// <param name="dy">y轴平移距离(mm)</param>
        /// <param name="dz">z轴平移距离(mm)</param>
        /// <param name="alpha">x轴旋转弧度（0=零度）</param>
        /// <param name="beta">y轴旋转弧度（0=零度）</param>
        /// <param name="gamma">z轴旋转弧度（0=零度）</param>
        private void CoordinateTransform(
            double[] before,
            double[] after,
            double dx = 18.0,
            double dy = 0,
            double dz = -12,
            double alpha = -Math.PI / 2,
            double beta = 0,
            double gamma = -Math.PI / 2
            )
        {
            var Ca = Math.Cos(alpha);
            var Sa = Math.Sin(alpha);
            var Cb = Math.Cos(beta);
            var Sb = Math.Sin(beta);
            var Cr = Math.Cos(gamma);
            var Sr = Math.Sin(gamma);
            // Computes after = Rx(alpha)·Ry(beta)·Rz(gamma)·before + (dx, dy, dz), turning the
            // point about z, then y, then x. With the defaults this is about (x, y, z) → (y + 18,
            // z, x - 12), so (1, 2, 3) → (20, 3, -11). before and after must be separate arrays of
            // at least three elements, because after[0] is written before before[0] is read again.
            after[0] = +Cb * Cr * before[0] - Cb * Sr * before[1] + Sb * before[2] + dx;
            after[1] = (Sa * Sb * Cr + Ca * Sr) * before[0] + (-Sa * Sb * Sr + Ca * Cr) * before[1] - Sa * Cb * before[2] + dy;
            after[2] = (-Ca * Sb * Cr + Sa * Sr) * before[0] + (Ca * Sb * Sr + Sa * Cr) * before[1] + Ca * Cb * before[2] + dz;
        }
        /// <summary>
        /// 两点距离
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <returns></returns>
        private double CalNeedleLength(Point3D A,Point3D B)
        {
            // Gives the Euclidean distance; for example, (0,0,0) and (3,4,0) give 5.
            double x1 = Math.Pow((A.X - B.X), 2);
            double y1 = Math.Pow((A.Y - B.Y), 2);
            double z1 = Math.Pow((A.Z - B.Z), 2);

            return Math.Sqrt(x1 + y1 + z1);

        }
        public IEnumerable<Point3D> Magnetism(double[] NeedleLocation)
        {
            // Until a location arrives, a fixed diagonal pair from (1,1,1) to (40,40,40) is shown.
            if (_needlePoints == null)
            {
                Point3D firstPoint = new Point3D(1, 1, 1);
                Point3D secondPoint = new Point3D(40, 40, 40);
                _needlePoints = new List<Point3D>
                {
                    firstPoint, secondPoint
                };
            }
            // NeedleLocation needs at least eight values: indices 0–2 and 3–5 are the two needle
            // ends, and 6 and 7 only appear in the label.
            if(NeedleLocation != null)
            {
                double[] R1 = { NeedleLocation[0], NeedleLocation[1], NeedleLocation[2] };
                double[] R2 = { NeedleLocation[3], NeedleLocation[4], NeedleLocation[5] };

                Point3D transR1 = new Point3D(R1[0], R1[1], R1[2]);
                Point3D transR2 = new Point3D(R2[0], R2[1], R2[2]);

                // The drawn points and the measured length both use the transformed coordinates,
                // so the length is in PointTransformer's output space.
                transR1 = PointTransformer.Transform(R1[0], R1[1], R1[2]);
                transR2 = PointTransformer.Transform(R2[0], R2[1], R2[2]);

                // 计算三维坐标距离，长度/微米
                var NeedLength = CalNeedleLength(transR2, transR1);

                // Each value is shown with two decimals in the current culture, so 1.234 becomes
                // 1.23.
                GeomagneticFactor.Content = " 磁系数：" + NeedleLocation[6].ToString("0.00") + " \n误差：" + NeedleLocation[7].ToString("0.00") + " \n针长：" + NeedLength.ToString("0.00");

                Point3D R0 = new Point3D(0, 0, 0);
                // The order is the 3–5 end, then the 0–2 end, then the origin. LinesVisual3D pairs
                // consecutive points, so the two ends form the red segment, and pointsVisual also
                // marks the origin.
                _needlePoints = new List<Point3D>
                {
                    transR2, transR1, R0
                };

                return _needlePoints;
            }

            // Without a location, the previous list comes back unchanged, so the view keeps the
            // last known needle or the default pair.
            return _needlePoints;
        }
        /// <summary>
        /// 三维空间转换（xyz通过A80转换矩阵转换）
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        private Point3D transform_用别的替代(double x, double y, double z)
        {
            //----------------------------------------------------------
            // 设置坐标变换参数
            double dx = 18.0;
            double dy = 0;
            double dz = -12;
            double alpha = -Math.PI / 2;
            double beta = 0;
            double gamma = -Math.PI / 2;

            // The offsets are in radians and are added to the base angles. After one XP click,
            // alpha becomes -π/2 + 0.05.
            alpha += OffsetX;
            beta += OffsetY;
            gamma += OffsetZ;


            double[] before = { x, y, z };
            double[] after = new double[3];


            //----------------------------------------------------------
            // 调用函数实现坐标变换
            CoordinateTransform(
                before,
                after,
                dx, dy, dz,
                alpha, beta, gamma
                );
            Point3D point3D = new Point3D(after[0], after[1], after[2])
;
            return point3D;
        }

        protected void RaisePropertyChanged(string property)
        {
            // The handler is copied to a local before invoking. With no listeners attached,
            // nothing is raised.
            var propertyChanged = this.PropertyChanged;
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        LinesVisual3D linesVisual;
        LinesVisual3D SecondlinesVisual;
        LinesVisual3D ThirdlinesVisual;
        PointsVisual3D pointsVisual;
        Point3DCollection points;
        Point3DCollection secondpoints;
        Point3DCollection thirdpoints;//新增点
        /// <summary>
        /// These angle offsets start at zero, are changed only by XN_Click, and are read only by
        /// transform_用别的替代.
        /// </summary>
        private double OffsetX
        {
            get;
            set;
        }
        private double OffsetY
        {
            get;
            set;
        }
        private double OffsetZ
        {
            get;
            set;
        }

        /// <summary>
        /// Tells the buttons apart by Name: XN/XP, YN/YP and ZN/ZP lower or raise OffsetX, OffsetY
        /// or OffsetZ by 0.05 rad (about 2.9°). A sender that is not a Button, or any other name,
        /// leaves the offsets unchanged.
        /// </summary>
        private void XN_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                double offset = 0.05;
                switch (button.Name.ToString())
                {
                    case "XN":
                        OffsetX -= offset;
                        break;
                    case "XP":
                        OffsetX += offset;
                        break;
                    case "YN":
                        OffsetY -= offset;
                        break;
                    case "YP":
                        OffsetY += offset;
                        break;
                    case "ZN":
                        OffsetZ -= offset;
                        break;
                    case "ZP":
                        OffsetZ += offset;
                        break;
                    default:
                        return;
                }
            }
        }
        BoxVisual3D boxVisual3D;
        private int numberOfPoints;

        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            //针尖 - 针尾
            if (ShowLinesVisual3D && linesVisual == null)
            {
                this.linesVisual = new LinesVisual3D { Color = Colors.Red, Thickness = 5 };
                this.View1.Children.Add(this.linesVisual);
                //新针尾 - 针中部
                this.SecondlinesVisual = new LinesVisual3D { Color = Colors.Green, Thickness = 5 };
                this.View1.Children.Add(this.SecondlinesVisual);
                //原始针尾 - 下部
                this.ThirdlinesVisual = new LinesVisual3D { Color = Colors.Blue, Thickness = 5 };
                this.View1.Children.Add(this.ThirdlinesVisual);

            }

            //方块
            if (ShowLinesVisual3D && boxVisual3D == null)
            {
                // An alpha of 88 out of 255 makes the light-grey box translucent, so geometry
                // behind it stays visible.
                SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(88, 200, 200, 200));
                boxVisual3D = new BoxVisual3D { Fill = brush };
                double height = 10;
                double lenth = 38.4;
                double width = 10;

                // A centre z of -height/2 + 1 = -4 places the 10-unit box from z = -9 to z = 1.
                boxVisual3D.Center = new Point3D(0, 0, -height / 2 + 1);
                boxVisual3D.Width = width;
                boxVisual3D.Height = height;
                boxVisual3D.Length = lenth;
                View1.Children.Add(boxVisual3D);
            }
            if (ShowPointsVisual3D && pointsVisual == null)
            {
                this.pointsVisual = new PointsVisual3D { Color = Colors.Red, Size = 6 };
                this.View1.Children.Add(this.pointsVisual);
            }

            if (!ShowPointsVisual3D && pointsVisual != null)
            {
                // Rendering is stopped and the visual detached before the reference is cleared.
                // The null lets the creation branch above build a new one when the flag returns to
                // true.
                this.pointsVisual.IsRendering = false;
                this.View1.Children.Remove(this.pointsVisual);
                this.pointsVisual = null;
            }
            // Magnetism yields two or three points, so with NumberOfPoints at 1 this test holds on
            // every frame and the needle location is read again each render.
            if (this.Points == null || this.Points.Count != NumberOfPoints)
            {
                this.Points = new Point3DCollection(Magnetism(CalculateNeedleDLL.NeedleLocation));
            }
            // All three scale factors are 1; IsMirrored changes only the sign of x.
            double level = 1;
            double level1 = 1;
            double level2 = 1;
            if (this.linesVisual != null)
            {
                this.linesVisual.Points = this.Points;
                this.linesVisual.Transform = IsMirrored ? new ScaleTransform3D(-level, level1, level2) : new ScaleTransform3D(level, level1, level2);
                
                this.SecondlinesVisual.Points = this.SecondPoints;
                this.SecondlinesVisual.Transform = IsMirrored ? new ScaleTransform3D(-level, level1, level2) : new ScaleTransform3D(level, level1, level2);

                this.ThirdlinesVisual.Points = this.ThirdPoints;
                this.ThirdlinesVisual.Transform = IsMirrored ? new ScaleTransform3D(-level, level1, level2) : new ScaleTransform3D(level, level1, level2);
            }

            if (this.pointsVisual != null)
            {
                this.pointsVisual.Points = this.Points;
                this.pointsVisual.Transform = IsMirrored ? new ScaleTransform3D(-level, level1, level2) : new ScaleTransform3D(level, level1, level2);
            }
        }

        private void ExitClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
