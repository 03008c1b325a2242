/*
 * Base class for every mark drawn over the measurement canvas. It holds the state that measures
 * and annotations share: the canvas being drawn on, the raw image, text size, result rectangle
 * size and the animated dashed rectangle shown while a mark is being placed. InitActiveArea runs
 * first on a canvas: it stores the canvas, starts the dash animation, adds the rectangle over the
 * whole canvas and sets the valid measure area to the same bounds. The virtual HitTest, Draw,
 * Deselect, AddAnchor and IsCreateYet members are no-ops or defaults that subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;

namespace FenvoDex
{
    /// <summary>
    /// 标记属性，各种测量等的总类。
    /// </summary>
    public abstract class USMark
    {
        /// <summary>
        /// Probe type strings that IsHighFrequency matches exactly against the raw image's
        /// ProbeCap.ProbeType; the list is static, so a change affects every mark.
        /// </summary>
        public static List<string> HighFreqProbes { get; set; } = new List<string>() { "SH-1C", "SH-2C", "SL-7C", "SL-7C" };
        /// <summary>
        /// Cache for IsHighFrequency; null means it has not been decided yet.
        /// </summary>
        private bool? _isHighFrequency;
        /// <summary>
        /// 绘制时文字的大小
        /// </summary>
        protected double textSize = 30;
        ///总高
        private double height = 70;
        public const int MeasureInfoTopOffset = 0;
        /// <summary>
        /// Lower bound that the Height setter applies.
        /// </summary>
        private const double MEASURE_MIN_HEIGHT = 35;
        /// <summary>
        /// 测量交互时的出框变化效果
        /// </summary>
        protected Rectangle ActiveMeasureRectangle = new Rectangle()
        {
            StrokeDashArray = new DoubleCollection { 2, 2 },
            StrokeThickness = 2,
            Stroke = new LinearGradientBrush()
            {
                GradientStops = new GradientStopCollection
                {
                    new GradientStop() { Color = Color.FromArgb(255, 5, 244, 17), Offset = 0 },
                    new GradientStop() { Color = Color.FromArgb(255, 80, 247, 184), Offset = 0.2 },
                    new GradientStop() { Color = Color.FromArgb(255, 60, 131, 220), Offset = 0.4 },
                    new GradientStop() { Color = Color.FromArgb(254, 39, 203, 82), Offset = 0.6 },
                    new GradientStop() { Color = Color.FromArgb(254, 22, 130, 128), Offset = 0.8 },
                    new GradientStop() { Color = Color.FromArgb(255, 235, 9, 50), Offset = 1 },
                }
            }
        };
        /// <summary>
        /// 当前显示的画布宽度
        /// </summary>
        public double CurrentCanvasWidth
        {
            get
            {
                double Width;
                // The value is the canvas's laid-out ActualWidth, which is 0 before layout;
                // CurrentMeasureCanvas must be set.
                if (CurrentMeasureCanvas != null)
                {
                    Width = CurrentMeasureCanvas.ActualWidth;
                }
                else
                {
                    Width = CurrentMeasureCanvas.ActualWidth;
                }
                return Width;
            }
        }
        /// <summary>
        /// 当前显示的画布高
        /// </summary>
        public double CurrentCanvasHeight
        {
            get
            {
                double Height;
                // As with the width, this is ActualHeight and needs CurrentMeasureCanvas to be
                // set.
                if (CurrentMeasureCanvas != null)
                {
                    Height = CurrentMeasureCanvas.ActualHeight;
                }
                else
                {
                    Height = CurrentMeasureCanvas.ActualHeight;
                }
                return Height;
            }
        }
        /// <summary>
        /// 获取扫描变换器
        /// </summary>
        protected USDSCor MeasureDsc
        {
            get
            {
                return USDSCor.GetInstance();
            }
        }
        /// <summary>
        /// The current raw image.
        /// </summary>
        public EVRELIORawImage CurrentRawImage { get; set; }

        /// <summary>
        /// 是否为高频探头
        /// </summary>
        /// <value><c>true</c> if is high frequency; otherwise, <c>false</c>.</value>
        public bool IsHighFrequency
        {
            get
            {
                // The probe lookup runs only while the cache is empty. If the raw image, its
                // ProbeCap or its ProbeType is missing, the cache stays null, false is returned
                // and the lookup runs again on the next read. Once decided, the result stays even
                // if CurrentRawImage changes later.
                if (!_isHighFrequency.HasValue)
                {
                    if (CurrentRawImage != null && CurrentRawImage.ProbeCap != null && CurrentRawImage.ProbeCap.ProbeType != null)
                    {
                        if (HighFreqProbes.Contains(CurrentRawImage.ProbeCap.ProbeType)) {
                            _isHighFrequency = true;
                        } else {
                            _isHighFrequency = false;
                        }
                    }
                }
                return _isHighFrequency.GetValueOrDefault();
            }
            set
            {
                // Assigning a value overrides the probe lookup for the life of this mark.
                _isHighFrequency = value;
            }
        }

        /// <summary>
        /// 格式化double 类型
        /// </summary>
        /// <returns>The double.</returns>
        /// <param name="d">D.</param>
        protected string FormatDouble(double d)
        {
            // NaN and both infinities print as "--"; IsInfinity already covers the two signed
            // checks.
            if (double.IsInfinity(d) 
                || double.IsNaN(d)
                || double.IsNegativeInfinity(d)
                || double.IsPositiveInfinity(d)) {
                return "--";
            }
            // High-frequency probes get two decimals and others get one: 3.14159 gives "3.14" or
            // "3.1".
            if (IsHighFrequency) {
                return d.ToString("0.00");
            }
            return d.ToString("0.0");
        }
        /// <summary>
        /// 测量信息
        /// </summary>
        protected USRect resultRect { get; set; }
        /// <summary>
        /// 获取或设置高度
        /// </summary>
        /// <value>The height.</value>
        public double Height
        {
            get { return height; }
            set
            {
                // The value is clamped to MEASURE_MIN_HEIGHT and copied into resultRect: setting
                // 20 stores 35, and resultRect.height becomes 35 too.
                height = value;
                if (height < MEASURE_MIN_HEIGHT) {
                    height = MEASURE_MIN_HEIGHT;
                }
                if (resultRect != null) {
                    resultRect.height = height;
                }
            }
        }
        /// <summary>
        /// 获取或设置宽度
        /// </summary>
        /// <value>The width.</value>
        public double Width
        {
            get { return width; }
            set { width = value; }
        }
        /// <summary>
        /// 总宽
        /// </summary>
        private double width = 100;

        /// <summary>
        /// 初始化 ActiveMeasureRectangleAnimation 对象
        /// </summary>
        protected void InitActiveMeasureRectangleAnimation()
        {
            EventTrigger ButtonLoadTrigger = new EventTrigger();
            ButtonLoadTrigger.RoutedEvent = FrameworkElement.LoadedEvent;
            // Each call builds a new storyboard that animates the dashed rectangle's
            // StrokeDashOffset over 2 seconds, repeating forever, so the dashes appear to move
            // along the border.
            Storyboard MyDashAnimation = new Storyboard();

            DoubleAnimation animation = new DoubleAnimation();
            animation.Duration = new Duration(TimeSpan.FromSeconds(2));
            animation.By = 2;
            animation.To = 24;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            MyDashAnimation.Children.Add(animation);

            // The animation targets the rectangle object directly, so Begin can start it without
            // naming an element in a tree.
            Storyboard.SetTarget(animation, ActiveMeasureRectangle);
            Storyboard.SetTargetProperty(
                animation,
                new PropertyPath(Rectangle.StrokeDashOffsetProperty));
            MyDashAnimation.Begin();
        }
        /// <summary>
        /// 获取或设置有效的测试反应
        /// </summary>
        public virtual USRect ValidMeasureReact 
        {
            get 
            {
                return _validMeasureReact;
            }
            set 
            {
                _validMeasureReact = value;
            } 
        }
        /// <summary>
        /// 有效测量矩形
        /// </summary>
        protected USRect _validMeasureReact;
        /// <summary>
        /// 当前绘制测量的画布
        /// </summary>
        public Canvas CurrentMeasureCanvas { get; set; }
        /// <summary>
        /// 所有测量开始时在画布中最先调用的方法，在这个方法里面创建必要的标记
        /// </summary>
        public virtual void InitActiveArea(Canvas canvas)
        {
            // The canvas should already be laid out, because the rectangle and the valid area both
            // take its current ActualWidth and ActualHeight.
            CurrentMeasureCanvas = canvas;
            InitActiveMeasureRectangleAnimation();
            // The rectangle is added only once per canvas, so repeated calls do not stack
            // highlights; its size is set only when it is added.
            if (CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle) == false) {
                ActiveMeasureRectangle.Height = CurrentMeasureCanvas.ActualHeight;
                ActiveMeasureRectangle.Width = CurrentMeasureCanvas.ActualWidth;
                CurrentMeasureCanvas.Children.Add(ActiveMeasureRectangle);
            }

            //有效的测量区域
            double px = 0.0f;
            double py = 0.0f;
            double pWidth = CurrentMeasureCanvas.ActualWidth;
            double pHeight = CurrentMeasureCanvas.ActualHeight;
            // The valid measuring area is the whole canvas, for example (0, 0, 800, 600) for an
            // 800 by 600 canvas.
            ValidMeasureReact = new USRect(px, py, pWidth, pHeight);
        }
        /// <summary>
        /// 设置文字大小
        /// </summary>
        public void SetTextSize(double size)
        {
            textSize = size;
        }
        /// <summary>
        /// 是否命中
        /// </summary>
        public virtual USMark HitTest(System.Windows.Point point)
        {
            // Base marks are never hit; subclasses return themselves or a child when the point
            // lands on them.
            return null;
        }
        /// <summary>
        /// 获取反选
        /// </summary>
        public virtual void Deselect()
        {
            //可以被继承
        }
        /// <summary>
        /// 标记类型（内部方法）
        /// </summary>
        internal virtual MarkTypeEnum MarkType()
        {
            // USMarkGroup.AddMark has no branch for this type, so such marks are not stored.
            return MarkTypeEnum.MARK_UNKOWN;
        }
        /// <summary>
        /// 绘制标记
        /// </summary>
        public virtual void Draw(Canvas canvas, object obj = null)
        {
            //可以被继承
        }
        /// <summary>
        /// 是否测量完毕（存在标记）
        /// </summary>
        public virtual bool IsCreateYet()
        {
            // Defaults to complete, so a mark without anchor logic never holds back its group's
            // IsCreateYet.
            return true;
        }
        /// <summary>
        /// 在一个图形内创建锚点
        /// </summary>
        /// <param name="dscPoint">DSC 坐标</param>
        /// <param name="areaIndex">ROI index </param>
        public virtual void AddAnchor(Point dscPoint, string areaIndex = "0")
        {
            //可以被继承
        }

        /// <summary>
        /// 在一个图形内创建锚点
        /// </summary>
        /// <param name="pxx">DSC 坐标 X</param>
        /// <param name="pxy">DSC坐标 Y</param>
        /// <param name="areaIndex">ROI index</param>
        public virtual void AddAnchor(double pxx, double pxy, string areaIndex = "0")
        {
            //可以被继承
        }
    }
}
