/*
 * Draws a probe needle on NeedleCanvax as a red line with a blue tip dot, using a six-value
 * location array that describes two 3D points. UpdateNeedle is the entry point. It passes the
 * array to CalNeedle, which recolours OutPlaneIndicatingRectangle through
 * CalculateXYIntersectionPoiont and then rebuilds the tip and tail points with PointTransformer.
 * UpdateNeedle then maps those points onto canvas coordinates. The dot's Canvas.Left and
 * Canvas.Top are bound to the line's X1 and Y1, so the dot follows the line without being placed
 * separately. firstTip, secondEnd and NeedlePoints carry state from one call to the next, and
 * SelectSize separately shows only the child canvases that match a probe type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using FenvoDex.Converters;
using FenvoDex.USTools;
using IxlaRio;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// Dimension2Needle.xaml 的交互逻辑
    /// </summary>
    public partial class Dimension2Needle : Page
    {
        /// <summary>
        /// 针
        /// </summary>
        private Line Needle { get; set; }= new ();

        /// <summary>
        /// 针尖在3D空间里的起始点
        /// </summary>
        private Point3D firstTip { get; set; }
            = new Point3D(20, 20, 10);

        /// <summary>
        /// 针尾的origin坐标
        /// </summary>
        private Point3D secondEnd { get; set; }
            = new Point3D(40, 40, 40);

        /// <summary>
        /// 针尖
        /// </summary>
        private Ellipse NeedleTip { get; set; } = new();

        /// <summary>
        /// canvax x轴向偏移值
        /// </summary>
        public double OffsetX { get; set; } = 27;

        /// <summary>
        /// canvax y轴向偏移值
        /// </summary>
        public double OffsetY { get; set; } = 47.5;
        public Dimension2Needle()
        {
            InitializeComponent();

            Needle.Stroke = Brushes.Red;
            Needle.StrokeThickness = 2;
            NeedleTip.Width=4;
            NeedleTip.Height=4;
            NeedleTip.Fill = Brushes.Blue;
            // The dot stays hidden until UpdateNeedle receives two distinct points.
            NeedleTip.Visibility = Visibility.Hidden;

            // Both shapes must be on the canvas for the Canvas.Left and Canvas.Top bindings below
            // to have any effect on layout.
            AddControl(Needle);
            AddControl(NeedleTip);

            EllipsePositionConverter converter = new EllipsePositionConverter();
            // Each change to Needle.X1 or Needle.Y1 flows through the converter into the dot's
            // Canvas.Left or Canvas.Top, so code only ever moves the line.
            Binding bind1X1 = new Binding()
            {
                Source = Needle,
                Path = new PropertyPath(nameof(Needle.X1)),
                Converter = converter
            };
            BindingOperations.SetBinding(NeedleTip, Canvas.LeftProperty, bind1X1);

            Binding bind1Y1 = new Binding()
            {
                Source = Needle,
                Path = new PropertyPath(nameof(Needle.Y1)),
                Converter = converter
            };
            BindingOperations.SetBinding(NeedleTip, Canvas.TopProperty, bind1Y1);

        }

        /// <summary>
        /// 添加控件
        /// </summary>
        /// <param name="uIElement"></param>
        private void AddControl(UIElement uIElement)
        {
            // The guard keeps repeated calls harmless, since a WPF element can have only one
            // visual parent and adding it again would throw.
            if (!this.NeedleCanvax.Children.Contains(uIElement))
            {
                NeedleCanvax.Children.Add(uIElement);
            }
        }

        /// <summary>
        /// 针的两个点
        /// </summary>
        public List<Point3D> NeedlePoints { get; set; }

        /// <summary>
        /// 计算针矩阵
        /// </summary>
        private List<Point3D> CalNeedle(double[] NeedleLocation)
        {
            // With a null array nothing is recomputed, and the previous NeedlePoints is returned,
            // which is null if no array has ever been processed.
            if (NeedleLocation != null)
            {
                //先还原针尖处的3d点
                CalculateXYIntersectionPoiont(this.firstTip,this.secondEnd);//计算与二维剖面的交点
                // The intersection step above reads the firstTip and secondEnd left by the
                // previous call, or the field defaults on the first call, because they are
                // overwritten only here and below. The array needs at least six entries, otherwise
                // indexing throws and UpdateNeedle's catch swallows the exception.
                double A1 = NeedleLocation[0], A2 = NeedleLocation[1], A3 = NeedleLocation[2];
                firstTip = PointTransformer.Transform(A1, A2, A3);

                // 还原针尾处的3d点
                double B1 = NeedleLocation[3],B2 = NeedleLocation[4],B3 = NeedleLocation[5];
                secondEnd = PointTransformer.Transform(B1, B2, B3);

                // Index 0 is the tip and index 1 is the tail, and UpdateNeedle relies on that
                // order.
                NeedlePoints = new List<Point3D>() {firstTip, secondEnd };
            }
            return NeedlePoints;
        }

        /// <summary>
        /// 选择探头类型
        /// </summary>
        /// <param name="probeType"></param>
        public void SelectSize(string probeType)
        {
            if(string.IsNullOrWhiteSpace(probeType))
            {
                return;
            }
            // Matching ignores case and hyphens, so "L-12" becomes "l12".
            string type = probeType.ToLower();
            type = type.Replace("-", "");
            // A repeated type returns early and leaves all visibility as it is.
            if(LastProbeType == type)
            {
                return;
            }

            LastProbeType= type;

            // Only Canvas children are toggled, so the Needle line and the tip ellipse keep their
            // own visibility.
            foreach (var item in NeedleCanvax.Children)
            {
                if (item is Canvas canvax)
                {
                    // This is a substring match, so "l12" also shows a canvas named "L12Probe".
                    if (canvax.Name.ToLower().Contains(LastProbeType))
                    {
                        canvax.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        canvax.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Starts empty, and blank input returns before it is assigned, so it only ever holds a
        /// normalized, non-blank type.
        /// </summary>
        private string LastProbeType = "";


        /// <summary>
        /// 以这个更新针
        /// 以间接的方式更新针的显示
        /// </summary>
        public void UpdateNeedle(double[] NeedleLocationData)
        {
            if (NeedleLocationData == null) return;

            // The thin stroke and 1-unit dot are applied before validation, so they remain if the
            // points are rejected; only an accepted pair enlarges the dot to 2 below.
            Needle.StrokeThickness = 0.8;
            NeedleTip.Width= NeedleTip.Height = 1;

            try
            {
                // Any exception from here, such as one from a short array, is swallowed, and the
                // line keeps its last coordinates.
                List<Point3D> points = CalNeedle(NeedleLocationData);
                if (points != null)
                {
                    if (points.Count == 2)
                    {
                        if (!double.IsNaN(points[0].X))
                        {
                            if (!double.IsNaN(points[0].Y))
                            {
                                if (!double.IsNaN(points[1].X))
                                {
                                    if (!double.IsNaN(points[1].Y))
                                    {
                                        // Equal tip and tail give a zero-length needle, so the dot
                                        // is hidden.
                                        if (points[0] == points[1])
                                        {
                                            NeedleTip.Visibility = Visibility.Hidden;
                                        }
                                        else
                                        {
                                            NeedleTip.Visibility = Visibility.Visible;
                                        }
                                        if(!double.IsNaN(points[1].X))
                                        {
                                            // With animate at 0 the direct-set branch below is used
                                            // and the animated branch is not taken.
                                            int animate = 0;
                                            // The offsets are reset on every call, so values
                                            // assigned through the public setters are overwritten
                                            // here.
                                            OffsetX = 27;
                                            OffsetY = 47;

                                            Point3D tip = new Point3D(points[0].X, points[0].Y, points[0].Z);
                                            Point3D tail = new Point3D(points[1].X, points[1].Y, points[1].Z);

                                            if (animate != 0)
                                            {
                                                List<DoubleAnimation> doubleAnimations = new List<DoubleAnimation>();
                                                var toX1 = -tip.Y + OffsetY;
                                                DoubleAnimation X1 = DoubleAnimationGenerator(this.Needle, this.Needle.X1, toX1, "X1");

                                                var toY1 = tip.X + OffsetX;
                                                DoubleAnimation Y1 = DoubleAnimationGenerator(this.Needle, this.Needle.Y1, toY1, "Y1");

                                                var toX2 = -tail.Y + OffsetY;
                                                DoubleAnimation X2 = DoubleAnimationGenerator(this.Needle, this.Needle.X2, toX2, "X2");

                                                var toY2 = tail.X + OffsetX;
                                                DoubleAnimation Y2 = DoubleAnimationGenerator(this.Needle, this.Needle.Y2, toY2, "Y2");

                                                doubleAnimations.Add(X1);
                                                doubleAnimations.Add(Y1);
                                                doubleAnimations.Add(X2);
                                                doubleAnimations.Add(Y2);

                                                BeginAnimation(doubleAnimations);
                                            }
                                            else
                                            {
                                                // Canvas X comes from the point's Y and canvas Y
                                                // from its X, and Z is ignored. For example, a tip
                                                // at (10, 5, z) gives X1 = 5 + 47 = 52 and Y1 = 10 +
                                                // 27 = 37.
                                                Needle.X1 = points[0].Y + OffsetY;
                                                Needle.Y1 = points[0].X + OffsetX;
                                                Needle.X2 = points[1].Y + OffsetY;
                                                Needle.Y2 = points[1].X + OffsetX;
                                            }

                                            NeedleTip.Fill = Brushes.Blue;
                                            NeedleTip.Width = 2;
                                            NeedleTip.Height = 2;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The storyboard runs once at double speed, so each 80 ms child finishes in about 40 ms.
        /// Targets are already set on each animation, and NeedleCanvax is only the containing
        /// object.
        /// </summary>
        private void BeginAnimation(List<DoubleAnimation> doubleAnimations)
        {
            Storyboard storyboard = new Storyboard();
            RepeatBehavior factor = new RepeatBehavior(1);
            storyboard.RepeatBehavior = factor;
            storyboard.SpeedRatio = 2;

            foreach (var item in doubleAnimations)
            {
                storyboard.Children.Add(item);
            }

            storyboard.Begin(NeedleCanvax);
        }

        /// <summary>
        /// 旋转
        /// </summary>
        public void Rotate(FrameworkElement fan, double from, double to, string propertyPath)
        {
            // Works the same way as BeginAnimation but with a single animation. propertyPath names
            // a property of fan, for example "Opacity".
            Storyboard storyboard = new();
            RepeatBehavior factor = new RepeatBehavior(1);
            storyboard.RepeatBehavior = factor;
            storyboard.SpeedRatio = 2;


            DoubleAnimation doubleAnimation = DoubleAnimationGenerator(fan, from, to, propertyPath);

            storyboard.Children.Add(doubleAnimation);

            storyboard.Begin(fan);
        }

        /// <summary>
        /// 单个动画实现
        /// </summary>
        /// <param name="fan"></param>
        /// <param name="from">通知体现出的当前值，即起始值</param>
        /// <param name="to">停止值</param>
        /// <param name="propertyPath"></param>
        /// <returns></returns>
        private DoubleAnimation DoubleAnimationGenerator(FrameworkElement fan, double from, double to, string propertyPath)
        {
            // A NaN endpoint, such as an unset coordinate, is replaced by 0 so the animation has a
            // defined start and end.
            if (double.IsNaN(from))
            {
                from = 0;
            }
            if (double.IsNaN(to))
            {
                to = 0;
            }

            // 定义Storyboard对象
            Storyboard storyboard = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            RepeatBehavior factor;


            factor = new RepeatBehavior(1);
            storyboard.RepeatBehavior = factor;

            storyboard.SpeedRatio = 1;


            doubleAnimation.From = from;
            doubleAnimation.To = to;
            // The fixed 80 ms duration is shortened further by the SpeedRatio of the storyboard
            // that runs it.
            doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(80));
            // Target and property are attached to the animation itself, so the caller's storyboard
            // needs no extra setup.
            Storyboard.SetTarget(doubleAnimation, fan);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(propertyPath));

            return doubleAnimation;
        }

        /// <summary>
        /// 计算以x,y坐标为轴向的针的情况
        /// </summary>
        /// <param name="firstTip"></param>
        /// <param name="secondEnd"></param>
        private void CalculateXYIntersectionPoiont(Point3D firstTip, Point3D secondEnd)
        {
            // Only a tip with Z at or below 7 is processed. The default first tip has Z = 10, so
            // the first call does nothing.
            if (firstTip.Z > 7) return;


            #region 使用IxlaRio库中的方法进行互动
            NGlbVec3d NGlb1 = new NGlbVec3d(firstTip.X, firstTip.Y, firstTip.Z);
            NGlbVec3d NGlb2 = new NGlbVec3d(secondEnd.X, secondEnd.Y, secondEnd.Z);
            List<NGlbVec3d> vecLine = new List<NGlbVec3d>
            {
                NGlb1,
                NGlb2
            };
            NGlbPlane plane = new NGlbPlane(0, 0, 1, 0);
            // pInter starts at (-1, -1, -1) and is read only when the intersection test returns
            // true.
            NGlbVec3d pInter = new NGlbVec3d(-1,-1,-1);

            if (NGlbTool.IsLineInterPlane(vecLine.ToArray(), plane, pInter))
            {
                // Only the size of the intersection's y value is used, so +5 and -5 produce the
                // same colour.
                var abs = Math.Abs(pInter.y);//取得绝对值
                var percent = 0d;
                var near = 14d;
                var far = 24d;

                // Below 14 the value is (14 - |y|) / 10, clamped to 0.7..1. For |y| = 10 that
                // gives 0.4, raised to 0.7, and for |y| = 2 it gives 1.2, cut to 1. Between 14 and
                // 24 percent stays 0.
                if (abs < near)
                {
                    percent = (near - abs) / 10;//近端
                    if (percent > 1)
                    {
                        percent = 1;
                    }
                    if (percent < 0.7)
                    {
                        percent = 0.7;
                    }
                }
                else if (abs > far)
                {
                    // Above 24 the value is (|y| - 24) / 10, clamped to 0.5..1. For |y| = 30 that
                    // gives 0.6.
                    percent = (abs - far) / 10;//远端
                    if (percent > 1)
                    {
                        percent = 1;
                    }
                    if (percent < 0.5)
                    {
                        percent = 0.5;
                    }
                }

                // Red rises with percent and green falls as the cube of 1 - percent. Percent 0
                // gives pure green (0, 255, 0), percent 1 gives pure red, and 0.7 gives roughly
                // (178, 6, 0).
                OutPlaneIndicatingRectangle.Stroke =
                    GenerateBrush(255, (byte)(percent * 255), (byte)((Math.Pow(1 - percent, 3)) * 255), 0);

                StringBuilder sb = new StringBuilder();
                if (pInter != null)
                {
                    sb.Append(pInter.x.ToString("0.0mm"));
                    sb.Append("    ");
                    sb.Append(pInter.y.ToString("0.0mm"));
                    sb.Append("    ");
                    sb.Append(pInter.z.ToString("0.0mm"));

                }
            }//pInter为相交点
            #endregion
        }

        /// <summary>
        /// 设置图形的颜色
        /// </summary>
        /// <param name="A"></param>
        /// <param name="R"></param>
        /// <param name="G"></param>
        /// <param name="B"></param>
        /// <returns></returns>
        private Brush GenerateBrush(byte A, byte R, byte G, byte B)
        {
            // A new brush is created on every call, so brushes are never shared between shapes.
            return new SolidColorBrush(Color.FromArgb(A, R, G, B));
        }
    }
}
