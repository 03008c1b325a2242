/*
 * Abstract base for measurements. It holds the anchors a measurement is built from, the icons
 * drawn for normal and selected anchors, and the TextboxDel that shows the result. It also keeps
 * the scale, time scale, base-line index and device flags that subclasses use in their
 * calculations. Coordinate helpers convert between the anchors' fractional DSC values and canvas
 * pixels, and clamp line positions to the lower or upper part of the canvas. Selecting an anchor
 * restyles the result box, and CalGA maps a length to a value from a length/period table by
 * nearest length.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using USMeasures;
using FenvoDex.USMeasures;
using FenvoDex.Controls;
using USModels;

namespace FenvoDex
{
    /// <summary>
    /// 测量类。
    ///
    /// 所有的测量，心值计算等功能的总类
    /// </summary>
    public abstract class USMeasure : USMark
    {
        /// <summary>
        /// Placeholder text that a new measureInfo box starts with.
        /// </summary>
        public static String MeasuringText { get; set; } = "••••••";
        /// <summary>
        /// 被选中的锚点
        /// </summary>
        protected Anchor _selectedAnchor; //当前交点
        public virtual Anchor SelectedAnchor
        {
            get
            {
                return _selectedAnchor;
            }
            set
            {
                // Selecting an anchor turns the result box green and shows its close button;
                // clearing it makes the box transparent with no close button. The measureInfo
                // getter creates the box if needed.
                _selectedAnchor = value;
                if(_selectedAnchor != null)
                {
                    measureInfo.Background = Brushes.Green;
                    measureInfo.IsShowClose = true;
                }
                else
                {
                    measureInfo.Background = Brushes.Transparent;
                    measureInfo.IsShowClose = false;
                }
            }
        }

        /// <summary>
        /// The is hitlabel.命中的label
        /// </summary>
        public bool IsHitlabel
        {
            get
            {
                // A selected anchor forces the latch to true; clearing the anchor does not reset
                // it, only the setter does.
                if(SelectedAnchor != null)
                    _isHitlabel = true;

                return _isHitlabel;
            }
            set
            {
                _isHitlabel = value;
            }
        }
        private bool _isHitlabel;
        /// <summary>
        /// 测量的锚点
        /// </summary>
        protected List<Anchor> Anchors = new List<Anchor>();

        //每个测量会出现锚点时 所需创建的图片
        //画布原图像
        /// <summary>
        /// 普通的锚点 - 图片
        /// </summary>
        protected Image AnchorBitmap;
        /// <summary>
        /// 被选中的锚点 - 图片
        /// </summary>
        protected Image SelectedAnchorBitmap;
        /// <summary>
        /// Scale factors start at 1, so calculations are unchanged until SetScale or setTimeScale
        /// is called.
        /// </summary>
        protected double scale { get; set; } = 1.0f;
        protected double timeScale { get; set; } = 1.0f;
        protected int BaseLineIndex { get; set; } = 2;//高度计算 采用第几条基线为基准

        //底部的数值
        private TextboxDel _measureInfo;
        protected bool resultSelected;

        protected bool isPad;
        /// <summary>
        /// Each concrete measure must supply its own positioning and its anchor list.
        /// </summary>
        public abstract void SetPosition(double pxX, double pxY);
        public abstract List<Anchor> GetAnchorList();
        #region 坐标系转换 Converting coordinate system
        //获取 屏幕属性 转换「底部最大值」
        protected ValueTuple<double, double> BM_Bottom_convert2NoPixelHandler(Anchor anchor)
        {
            // DSC values here are fractions of the canvas: DscX 0.5 on an 800-wide canvas gives x
            // = 400.
            double pointX = anchor.Location.DscX * CurrentMeasureCanvas.ActualWidth;
            double pointY = anchor.Location.DscY * CurrentMeasureCanvas.ActualHeight;
            return (pointX, pointY);
        }

        //获取 (屏幕坐标点  => DSC坐标点) 「底部最大值」
        protected ValueTuple<double, double> BM_Bottom_convert2DSCPointHandler(double pointX, double pointY)
        {
            // Inverse of the handler above: x = 400 on an 800-wide canvas gives 0.5; a zero-sized
            // canvas yields infinity or NaN.
            double DscX = pointX / CurrentMeasureCanvas.ActualWidth;
            double DscY = pointY / CurrentMeasureCanvas.ActualHeight;
            return (DscX, DscY);
        }

        //获取屏幕属性 转换「底部最大值 (PW)」
        protected ValueTuple<double, double> PW_Bottom_convert2NoPixelHandler(Anchor anchor)
        {
            // Same scaling, but X spans the canvas width minus the PW velocity ruler; if the ruler
            // were 60 px, 0.5 on an 800-wide canvas would give 370.
            double pointX = anchor.Location.DscX * (CurrentMeasureCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH);
            double pointY = anchor.Location.DscY * CurrentMeasureCanvas.ActualHeight;
            return (pointX, pointY);
        }

        //限制BM模式线1位置（下面模式）
        protected double LimitBM_Bottom(double s)
        {
            // Clamps into the lower part of the canvas, from 3/5 of the height up to the full
            // height: on a 500-high canvas, 200 becomes 300 and 600 becomes 500.
            double limitt = s;
            if (s <= CurrentCanvasHeight * 3.0f / 5.0f)
            {
                limitt = CurrentCanvasHeight * 3.0f / 5.0f;
            }
            if (s > CurrentCanvasHeight)
            {
                limitt = CurrentCanvasHeight;
            }
            return limitt;
        }
        //限制BM模式线2位置（上下面模式）
        protected double LimitBM_Top(double s)
        {
            // Clamps into the upper part of the canvas, from 0 to 3/5 of the height: on a 500-high
            // canvas, 400 becomes 300 and -10 becomes 0.
            double limitt = s;
            if (s >= CurrentCanvasHeight * 3.0f / 5.0f)
            {
                limitt = CurrentCanvasHeight * 3.0f / 5.0f;
            }
            if (s < 0)
            {
                limitt = 0;
            }
            return limitt;
        }
        #endregion

        #region 测量图标 Measurement icon
        /// <summary>
        /// 获取或设置锚点类型
        /// </summary>
        /// <value>The type of the anchor.</value>
        protected int anchorType {
            get;
            set;
        }
        /// <summary>
        /// 一整块测量信息的总大小
        /// </summary>
        public TextboxDel measureInfo
        {
            get
            {
                // Created on first use with MeasuringText and linked back to this measure.
                if (_measureInfo == null)
                {
                    _measureInfo = new TextboxDel(MeasuringText);
                    _measureInfo.USMeasure = this;
                }
                return _measureInfo;
            }
            set
            {
                _measureInfo = value;
            }
        }

        /// <summary>
        /// Hits the test.
        /// </summary>
        /// <returns>The test.</returns>
        /// <param name="point">Point.</param>
        public override USMark HitTest(System.Windows.Point point)
        {
            // The base measure is never hit; concrete measures override this.
            return null;
        }

        /// <summary>
        /// 获取或设置默认是否自动结算值
        /// </summary>
        /// <value><c>true</c> if should auto complete; otherwise, <c>false</c>.</value>
        public virtual bool ShouldAutoComplete { get { return DefaultShouldAutoComplete; } }

        /// <summary>
        /// The default should auto complete - 这个方法绝对不能被删除。
        /// 因为这个影响到自动测量的内部逻辑
        /// </summary>
        public static bool DefaultShouldAutoComplete { get; set; } = true;

        /// <summary>
        /// Marks the type.
        /// </summary>
        /// <returns>The type.</returns>
        internal override MarkTypeEnum MarkType()
        {
            // MARK_MEASURE makes USMarkGroup route this mark to its measure group.
            return MarkTypeEnum.MARK_MEASURE;
        }
        /// <summary>
        /// 设置锚点类型
        /// </summary>
        /// <param name="anchorType">Anchor type</param>
        public void SetAnchorType(int anchorType)
        {
            this.anchorType = anchorType;
        }
        /// <summary>
        /// 获取锚点类型
        /// </summary>
        /// <returns>The anchor type.</returns>
        public int GetAnchorType()
        {
            return anchorType;
        }
        /// <summary>
        /// 设置测试手柄的角度
        /// </summary>
        public virtual void SetAnchorBitmap()
        {
            if (this != null)
            {

                BitmapImage bitmapImage = new BitmapImage();
                // Trace measures use icon 4 and others use the icon number in anchorType. A normal
                // and a selected image are built at the Anchor icon size, and they replace any
                // earlier pair.
                if (this is USMeasureTrace)
                {
                    bitmapImage = USViewerTools.GetAnchorBitmap(4, false);
                }
                else
                {
                    int num = GetAnchorType();
                    bitmapImage = USViewerTools.GetAnchorBitmap(num, false);
                }

                Image image = new Image();
                image.Source = bitmapImage;
                image.Width = Anchor.anchorimageWidth;
                image.Height = Anchor.anchorimageHeight;

                BitmapImage selectedImage = new BitmapImage();
                if (this is USMeasureTrace)
                {
                    selectedImage = USViewerTools.GetAnchorBitmap(4, true);
                }
                else
                {
                    int num = GetAnchorType();
                    selectedImage = USViewerTools.GetAnchorBitmap(num, true);
                }

                Image imageSel = new Image();
                imageSel.Source = selectedImage;
                imageSel.Width = Anchor.anchorimageWidth;
                imageSel.Height = Anchor.anchorimageHeight;

                AnchorBitmap = image;
                SelectedAnchorBitmap = imageSel;
            }
        }
        /// <summary>
        /// Sets the result rect.
        /// </summary>
        /// <param name="rect">Rect.</param>
        public void SetResultRect(USRect rect)
        {
            resultRect = rect;
        }
        /// <summary>
        /// Gets the result rect.
        /// </summary>
        /// <returns>The result rect.</returns>
        public USRect GetResultRect()
        {
            return resultRect;
        }
        #endregion

        #region USMeasure
        /// <summary>
        /// Measures report complete unless a subclass overrides this, so by default they never hold
        /// back USMarkGroup.IsCreateYet.
        /// </summary>
        public override bool IsCreateYet()
        {
            return true;
        }
        /// <summary>
        /// 结果是否被选择
        /// </summary>
        public bool IsResultSelected()
        {
            return resultSelected;
        }
        /// <summary>
        /// 命中测试 ResultRect
        /// </summary>
        /// <param name="point"></param>
        protected bool ResultHitTest(System.Windows.Point point)
        {
            bool resultHit = false;
            // The point's coordinates are narrowed to float for PointInRect; without a result
            // rectangle nothing is hit.
            if (resultRect != null && resultRect.PointInRect((float)point.X, (float)point.Y) == true)
            {
                resultHit = true;
            }
            return resultHit;
        }

        /// <summary>
        /// Sets the scale.设置大小
        /// </summary>
        /// <param name="scale">Scale.</param>
        public void SetScale(double scale)
        {
            this.scale = scale;
        }

        public void setTimeScale(double timeScale)
        {
            this.timeScale = timeScale;
        }

        /// <summary>
        /// Sets the index of the base line. 设置基线的序列号
        /// </summary>
        /// <param name="baseLineIndex">Base line index.</param>
        public void setBaseLineIndex(int baseLineIndex)
        {
            this.BaseLineIndex = baseLineIndex;
        }

        public int getBaseLineIndex()
        {
            return this.BaseLineIndex;
        }

        /// <summary>
        /// Sets the is pad.设置是不是Pad端 移动端
        /// </summary>
        /// <param name="isPad">If set to <c>true</c> is pad.</param>
        public void SetIsPad(bool isPad)
        {
            this.isPad = isPad;
        }

        /// <summary>
        /// Determines whether this instance is trace.设置是不是追踪状态
        /// </summary>
        /// <returns><c>true</c> if this instance is trace; otherwise, <c>false</c>.</returns>
        public virtual bool IsTrace()
        {
            return false;
        }
        

        /// <summary>
        /// Cals the GA.计算妊娠期示意数据
        /// </summary>
        /// <returns>The GA.</returns>
        /// <param name="calcLength">Calc length.计算的长度</param>
        /// <param name="GAArray">GA array.GA数值数组</param>
        public int CalGA(double calcLength, int[][] GAArray)
        {
            // A null table returns -1.
            if (GAArray == null)
            {
                return -1;
            }

            // 如果GAArray的长度等于1，则直接返回其对应的时期值
            if (GAArray.Length == 1)
            {
                // A single-row table returns its period for any length and skips the range check.
                return GAArray[0][1];
            }
            // 如果测量长度在GAArray的数值外则返回-1，
            // 其中GAArray[i][0], GAArray[i][1]为一个点，在这里指代 长度、时期
            if (calcLength < (double)GAArray[0][0] || calcLength > (double)GAArray[GAArray.Length - 1][0])
            {
                return -1;
            }

            double minLengthDv = Math.Abs(GAArray[0][0] - calcLength);
            int minTimeIndex = 0;
            // Picks the row with the nearest length; the strict < keeps the earlier row on ties.
            // With rows (10,5), (20,7), (30,9), a length of 22 gives 7, and 15, equally far from
            // 10 and 20, gives 5.
            for (int i = 1; i < GAArray.Length; ++i)
            {
                double lengthDv = Math.Abs(GAArray[i][0] - calcLength);
                if (lengthDv < minLengthDv)
                {
                    minTimeIndex = i;
                    minLengthDv = lengthDv;
                }
            }
            int result = GAArray[minTimeIndex][1];
            return result;
        }

        public virtual void Clear(Canvas canvas)
        {
            //可以继承
        }
        #endregion
    }
}
