/*
 * Lets the user place three anchors on an image, draws an ellipse through them and labels it with
 * its area and circumference. Anchor positions are stored as DscX/DscY coordinates and mapped to
 * and from screen pixels through CurentSpirit, which is resized to the current canvas on every
 * read. The first two anchors fix one axis: the ellipse's left-middle point sits on the first
 * anchor, its width is their distance, and it is rotated toward the second. The third anchor's
 * signed perpendicular distance from that axis sets the height. Draw lays out the ellipse before
 * DrawResult reads its Width and Height.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ScanConversion.ScanConversionPackage;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    /// <summary>
    /// 椭圆面积测量
    /// </summary>
    public class USMeasureArea : USMeasure
    {
        /// <summary>
        /// AddAnchor fills these three in order; the ellipse and its result are laid out only once
        /// all three are non-null.
        /// </summary>
        public Anchor firstAnchor;
        public Anchor secondAnchor;
        public Anchor thirdAnchor;
        protected float area = 0;
        /// <summary>
        /// Signed perpendicular distance, in screen pixels, of the third anchor from the line
        /// through the first two. MoveThirdIcon sets it and GetUpIconLocation reads it.
        /// </summary>
        private double _diastance;
        /// <summary>
        /// Label texts placed before the area and circumference values in the result.
        /// </summary>
        private string Meas_info_AREA = "";
        private string Meas_info_CIRCUM = "";

        /// <summary>
        /// One Ellipse and one RotateTransform are reused by every Draw, so the canvas holds a
        /// single shape for this measurement.
        /// </summary>
        protected Ellipse ellipse = new Ellipse();
        RotateTransform rotateTransform = new RotateTransform();

        /// <summary>
        /// Each read fetches the spirit for CurrentRawImage and sets its destination size to the
        /// current canvas, so mapping between Dsc and screen points follows canvas resizes.
        /// </summary>
        public SCSpirit CurentSpirit
        {
            get
            {
                var spirit = OldUSKit.USDSC.USDscStudio.sharedInstance().GetSpirit(CurrentRawImage);
                spirit.setDestSize(CurrentCanvasWidth, CurrentCanvasHeight);

                return spirit;
            }
        }

        /// <summary>
        /// 椭圆面积测量
        /// </summary>
        public USMeasureArea(string meas_info_AREA, string meas_info_CIRCUM)
        {
            Meas_info_AREA = meas_info_AREA;
            Meas_info_CIRCUM = meas_info_CIRCUM;
        }

        /// <summary>
        /// 取得锚列表
        /// </summary>
        /// <returns></returns>
        public override List<Anchor> GetAnchorList()
        {
            // The shared Anchors list is rebuilt on each call, so it holds null entries for
            // anchors not yet placed.
            this.Anchors.Clear();
            this.Anchors.Add(this.firstAnchor);
            this.Anchors.Add(this.secondAnchor);
            this.Anchors.Add(this.thirdAnchor);
            return this.Anchors;
        }

        /// <summary>
        /// Keeps its last value when MoveThirdIcon cannot compute a new one, which happens when the
        /// first two anchors coincide.
        /// </summary>
        public double Distance
        {
            get
            {
                double result = _diastance;
                result = this._diastance;
                return result;
            }
            set
            {
                double num = this._diastance;
                this._diastance = value;
            }
        }

        /// <summary>
        /// 添加控件至canvas
        /// </summary>
        /// <param name="canvas"></param>
        private void AddControlsToCanvas(Canvas canvas)
        {
            // A null canvas gets nothing. The Contains checks stop repeated Draw calls from adding
            // the same element twice, which WPF would reject because the element already has a
            // parent.
            if ((canvas == null))
            {
                return;
            }

            if (!canvas.Children.Contains(this.ellipse))
            {
                canvas.Children.Add(this.ellipse);
            }

            if (!canvas.Children.Contains(this.ellipse))
            {
                canvas.Children.Add(this.ellipse);
            }
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
        }

        /// <summary>
        /// 计算锚点在屏幕的坐标
        /// </summary>
        /// <param name="anchor"></param>
        /// <returns></returns>
        private USModels.USPoint GetScreenPoint(Anchor anchor)
        {
            USModels.USPoint point;
            point = default;

            double scanConditionX = 0;
            double scanConditionY = 0;
            // Only anchors with area index "0" are mapped. For any other index the point stays
            // default, so the anchor lands at (0,0).
            if (anchor.Location.AreaIndex == "0")            //B面的锚点
            {
                scanConditionX = 0;
                scanConditionY = 0;
                // dscMap turns the stored Dsc coordinates into pixels of the canvas size that
                // CurentSpirit has just set.
                SCPoint point2 = CurentSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);
                point.X = point2.x;
                point.Y = point2.y;
            }

            point.X = (point.X) + scanConditionX;
            point.Y = (point.Y) + scanConditionY;
            return point;

        }

        /// <summary>
        /// 绘制图形及测量结果
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="obj">预留，当前未用到</param>
        public override void Draw(Canvas canvas, object obj = null)
        {

            // Anchors are drawn first so each one is on the canvas; the anchor equal to
            // SelectedAnchor is drawn with its selected flag set.
            if (this.firstAnchor != null)
            {
                this.firstAnchor.Draw(canvas, this.firstAnchor == this.SelectedAnchor);
            }

            if (this.secondAnchor != null)
            {
                this.secondAnchor.Draw(canvas, this.secondAnchor == this.SelectedAnchor);
            }

            if (this.thirdAnchor != null)
            {
                this.thirdAnchor.Draw(canvas, this.thirdAnchor == this.SelectedAnchor);
            }

            AddControlsToCanvas(canvas);

            // Runs only with all three anchors. Width and rotation come from the first two and
            // height from the third, and the position is set last because MoveLeftIcon needs the
            // new Height. GetUpIconLocation then snaps the third anchor while one is selected.
            if ((this.firstAnchor != null) && (this.secondAnchor != null) && (this.thirdAnchor != null))
            {
                this.MoveRightIcon();
                this.MoveThirdIcon();
                this.MoveLeftIcon();
                this.GetUpIconLocation();
                canvas.UpdateLayout();
                this.ellipse.Stroke = System.Windows.Media.Brushes.Red;
                this.ellipse.StrokeThickness = 2;
                // Z-index -1 puts the ellipse below children left at the default 0; the label is
                // set to -2, below it.
                Panel.SetZIndex(this.ellipse, -1);
            }

            // Second pass: after UpdateLayout, MoveRightIcon's rotation centre reads the
            // ActualHeight produced by the Height set in the first pass, so the ellipse pivots on
            // its left-middle point.
            if ((this.firstAnchor != null) && (this.secondAnchor != null) && (this.thirdAnchor != null))
            {
                this.MoveRightIcon();
                this.MoveThirdIcon();
                this.MoveLeftIcon();

                this.GetUpIconLocation();

                canvas.UpdateLayout();
                this.ellipse.Stroke = Brushes.Red;
                this.ellipse.StrokeThickness = 2;
                Panel.SetZIndex(this.ellipse, -1);
            }

            // Anchors are drawn again because GetUpIconLocation may have moved the third anchor's
            // location.
            if (this.firstAnchor != null)
            {
                this.firstAnchor.Draw(canvas, this.firstAnchor == this.SelectedAnchor);
            }

            if (this.secondAnchor != null)
            {
                this.secondAnchor.Draw(canvas, this.secondAnchor == this.SelectedAnchor);
            }

            if (this.thirdAnchor != null)
            {
                this.thirdAnchor.Draw(canvas, this.thirdAnchor == this.SelectedAnchor);
            }

            // DrawResult reads the ellipse size set above, so it must come after the layout steps.
            this.DrawResult(canvas);

        }

        /// <summary>
        /// 绘制结果
        /// </summary>
        /// <param name="canvas"></param>
        protected virtual void DrawResult(Canvas canvas)
        {
            // mmPerPixel gives millimetres per screen pixel at the canvas size set by
            // CurentSpirit.
            this.scale = CurentSpirit.mmPerPixel();
            Canvas.SetLeft(this.measureInfo, this.resultRect.left);
            Canvas.SetTop(this.measureInfo, this.resultRect.top + 0);
            // a becomes the semi-major and b the semi-minor axis in pixels, whichever of Width and
            // Height is larger.
            double a = 0d, b = 0d;
            if (this.ellipse.Width >= this.ellipse.Height)
            {
                a = ((double)this.ellipse.Width / 2d);
                b = ((double)this.ellipse.Height / 2d);
            }
            else
            {
                b = ((double)this.ellipse.Width / 2d);
                a = ((double)this.ellipse.Height / 2d);
            }
            // Area is π·a·b in pixels, times scale² for mm², divided by 100 for cm². Example:
            // Width 100, Height 60 and scale 0.5 give a=50, b=30, so area = π·50·30·0.25/100 ≈
            // 11.78 cm².
            double area = Math.PI * a * b * this.scale * this.scale / 100;
            // Circumference is 2πb + 4(a−b) pixels times scale, in mm. The same example gives
            // (188.5 + 80)·0.5 ≈ 134.25 mm, and for a circle (a = b) the formula reduces to 2πr.
            double circum = ((2d * Math.PI * b) + (4d * (a - b))) * this.scale;
            this.measureInfo.Content = this.Meas_info_AREA + "：" + this.FormatDouble(area) + "cm²\r\n" + this.Meas_info_CIRCUM + "：" + this.FormatDouble(circum) + "mm";
            this.Height = this.measureInfo.ActualHeight;
            Panel.SetZIndex(this.measureInfo, -2);
            // When HitTest has marked the label as hit, it gets a green background and its close
            // button.
            if (this.IsHitlabel == true)
            {
                this.measureInfo.Background = Brushes.Green;
                this.measureInfo.IsShowClose = true;
            }
            else
            {
                this.measureInfo.Background = Brushes.Transparent;
                this.measureInfo.IsShowClose = false;
            }
            // Any exception while reading AnchorBitmap.Source is caught and ignored, so the text
            // and colours set above still take effect.
            try
            {
                this.measureInfo.AnchorImage = this.AnchorBitmap.Source;
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Handler attached to every anchor so that each anchor can ask this measurement for its
        /// screen position. It returns GetScreenPoint's result as an (X, Y) tuple.
        /// </summary>
        private (double, double) FirstAnchor_convert2ScreenPointHandler(Anchor anchor)
        {
            USModels.USPoint point = GetScreenPoint(anchor);
            return (point.X, point.Y);
        }

        /// <summary>
        /// 添加锚
        /// </summary>
        /// <param name="point"></param>
        /// <param name="areaIndex"></param>
        public override void AddAnchor(Point point, string areaIndex)
        {
            double d1 = point.X;
            double d2 = point.Y;
            // The clicked screen point is reverse-mapped before any anchor is made, so the new
            // anchor is stored in Dsc coordinates like every other anchor here.
            AnchorLocation location = GetAnchorLocation(d1, d2);
            // Each call fills the first empty slot, in the order first, second, third. Once all
            // three exist, further calls add no anchor but still run the block below.
            if (this.firstAnchor == null)
            {
                this.firstAnchor = new Anchor(point.X, point.Y, this.anchorType);
                this.firstAnchor.Location = location;
                this.firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }
            else if (this.secondAnchor == null)
            {
                this.secondAnchor = new Anchor(point.X, point.Y, this.anchorType);
                this.secondAnchor.Location = location;
                this.secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }
            else if (this.thirdAnchor == null)
            {
                this.thirdAnchor = new Anchor(point.X, point.Y, this.anchorType);
                this.thirdAnchor.Location = location;
                this.thirdAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;

                // On a laid-out canvas, SelectedAnchor is set to the third anchor just long enough
                // for GetUpIconLocation to run. That moves the anchor onto the perpendicular
                // through the midpoint of the first two, keeping its distance; the selection is
                // then cleared.
                if (this.CurrentMeasureCanvas != null && this.CurrentMeasureCanvas.ActualHeight > 0 && this.CurrentMeasureCanvas.ActualWidth > 0)
                {
                    this.SelectedAnchor = this.thirdAnchor;
                    this.MoveThirdIcon();
                    this.GetUpIconLocation();
                }
                this.SelectedAnchor = null;
            }

            // Once all three anchors exist, ActiveMeasureRectangle is shrunk to zero size and
            // removed from CurrentMeasureCanvas if it is there.
            if ((this.firstAnchor != null) && (this.secondAnchor != null) && (this.thirdAnchor != null))
            {
                this.ActiveMeasureRectangle.Height = 0;
                this.ActiveMeasureRectangle.Width = 0;
                if ((this.CurrentMeasureCanvas != null) && this.CurrentMeasureCanvas.Children.Contains(this.ActiveMeasureRectangle))
                {
                    this.CurrentMeasureCanvas.Children.Remove(this.ActiveMeasureRectangle);
                }
            }
        }

        /// <summary>
        /// 添加锚
        /// </summary>
        /// <param name="dscx"></param>
        /// <param name="dscy"></param>
        /// <param name="areaIndex"></param>
        public override void AddAnchor(double dscx, double dscy, string areaIndex)
        {
            // Overload for coordinates already in Dsc space. They are stored as given with area
            // index "0" and no reverse mapping; otherwise it follows the same slot order as the
            // screen-point overload.
            Point point = new Point(dscx, dscy);
            if (this.firstAnchor == null)
            {
                this.firstAnchor = new Anchor(this.anchorType);
                this.firstAnchor.Location = new AnchorLocation(point.X, point.Y, "0");
                this.firstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }
            else if (this.secondAnchor == null)
            {
                this.secondAnchor = new Anchor(this.anchorType);
                this.secondAnchor.Location = new AnchorLocation(point.X, point.Y, "0");
                this.secondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }
            else if (this.thirdAnchor == null)
            {
                this.thirdAnchor = new Anchor(this.anchorType);
                this.thirdAnchor.Location = new AnchorLocation(point.X, point.Y, "0");
                this.thirdAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2ScreenPointHandler;

                // Same temporary selection as the screen-point overload, so the third anchor is
                // snapped onto the perpendicular bisector of the first two.
                if (this.CurrentMeasureCanvas != null && this.CurrentMeasureCanvas.ActualHeight > 0 && this.CurrentMeasureCanvas.ActualWidth > 0)
                {
                    this.SelectedAnchor = this.thirdAnchor;
                    this.MoveThirdIcon();
                    this.GetUpIconLocation();
                }
                this.SelectedAnchor = null;
            }

            if ((this.firstAnchor != null) && (this.secondAnchor != null) && (this.thirdAnchor != null))
            {
                this.ActiveMeasureRectangle.Height = 0;
                this.ActiveMeasureRectangle.Width = 0;
                if ((this.CurrentMeasureCanvas != null) && this.CurrentMeasureCanvas.Children.Contains(this.ActiveMeasureRectangle))
                {
                    this.CurrentMeasureCanvas.Children.Remove(this.ActiveMeasureRectangle);
                }
            }
        }

        /// <summary>
        /// 创建完成（3个点）
        /// </summary>
        /// <returns></returns>
        public override bool IsCreateYet()
        {
            if ((this.firstAnchor != null) && (this.secondAnchor != null) && (this.thirdAnchor != null))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断结果或锚的点击事件
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override USMark HitTest(Point point)
        {
            // Canvas.GetLeft and GetTop return NaN until the label has been positioned, and every
            // comparison with NaN is false, so the label cannot be hit before the first
            // DrawResult. The bounds are strict, so a point exactly on the edge misses.
            double left = Canvas.GetLeft(this.measureInfo);
            double right = Canvas.GetLeft(this.measureInfo) + this.measureInfo.ActualWidth;
            double heightTop = Canvas.GetTop(this.measureInfo);
            double heightBottom = Canvas.GetTop(this.measureInfo) + this.measureInfo.ActualHeight;
            if ((point.X > left) && (point.X < right) && (point.Y > heightTop) && (point.Y < heightBottom))
            {
                this.IsHitlabel = true;
                return this;
            }
            else
            {
                this.IsHitlabel = false;
            }

            // Anchors are tested third, second, first, so the third wins where they overlap. Each
            // test overwrites SelectedAnchor, so a miss leaves it null.
            if (this.thirdAnchor != null)
            {
                this.SelectedAnchor = this.thirdAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (this.secondAnchor != null)
            {
                this.SelectedAnchor = this.secondAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (this.firstAnchor != null)
            {
                this.SelectedAnchor = this.firstAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            // With nothing hit, the anchor selection and the result flag are both cleared, and
            // null tells the caller that this measurement was missed.
            if (this.ResultHitTest(point))
            {
                this.resultSelected = true;
                return this;
            }
            else
            {
                this.SelectedAnchor = null;
                this.resultSelected = false;
            }
            return null;
        }

        /// <summary>
        /// 释放
        /// </summary>
        public override void Deselect()
        {
            this.IsHitlabel = false;
            this.SelectedAnchor = null;
            this.resultSelected = false;
        }

        /// <summary>
        /// 取得锚点位图
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
        }

        /// <summary>
        /// 设置当前锚位置
        /// </summary>
        /// <param name="pxX"></param>
        /// <param name="pxY"></param>
        public override void SetPosition(double pxX, double pxY)
        {
            // Only the anchor chosen by HitTest moves, and with none selected nothing happens. The
            // pixel position is stored as Dsc coordinates.
            if (this.SelectedAnchor != null)
            {
                this.SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
            }
        }

        private AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation location = new AnchorLocation();
            // reDscMap is the reverse of the dscMap used in GetScreenPoint. CurentSpirit resizes
            // first, so the pixel is read at the current canvas size.
            SCPoint point = CurentSpirit.reDscMap(new SCPoint(pxX, pxY));
            location.DscX = point.x;
            location.DscY = point.y;
            location.AreaIndex = "0";
            return location;
        }

        /// <summary>
        /// 此参数没用
        /// </summary>
        /// <returns></returns>
        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Radians-to-degrees factor: Math.Atan2 returns radians and RotateTransform.Angle is in
        /// degrees.
        /// </summary>
        private const double r2d = 180 / Math.PI;

        private void MoveRightIcon()
        {
            double x2 = this.secondAnchor.positionX;
            double y2 = this.secondAnchor.positionY;
            double x;
            double y;
            x = this.firstAnchor.positionX;
            y = this.firstAnchor.positionY;
            // Width is the Euclidean distance between the first two anchors, and Atan2 of their
            // difference gives the axis direction. Example: first (0,0) and second (10,10) give
            // width ≈ 14.14 and angle 45°.
            this.ellipse.Width = Math.Sqrt((x2 - x) * (x2 - x) + (y2 - y) * (y2 - y));
            double angle = Math.Atan2(y2 - y, x2 - x) * r2d;
            RotateTransform rt = this.rotateTransform;
            rt.Angle = angle;
            // Rotating about (0, half height) pivots the ellipse on its left-middle point, which
            // MoveLeftIcon places on the first anchor.
            rt.CenterX = 0;

            rt.CenterY = ((double)this.ellipse.ActualHeight / 2);
            this.ellipse.RenderTransform = rt;
        }

        private void GetUpIconLocation()
        {
            // Runs only while an anchor is selected. With midpoint (x3, y3) and axis angle θ, the
            // third anchor goes to (x3 + D·sinθ, y3 − D·cosθ). Example: first (0,0), second (10,0)
            // and Distance −4 give (5, 4).
            if (this.SelectedAnchor != null)
            {
                double x1 = firstAnchor.positionX;
                double y1 = firstAnchor.positionY;
                double x2 = secondAnchor.positionX;
                double y2 = secondAnchor.positionY;
                double x3 = (x1 + x2) / 2;
                double y3 = (y1 + y2) / 2;
                double angle2d = 0;
                angle2d = Math.Atan2((y2 - y1), (x2 - x1));
                double dy = -Distance * Math.Cos(angle2d);
                double dx = -Distance * Math.Sin(angle2d);
                Point pt = new Point(x3 - dx, y3 + dy);
                // The new screen point is reverse-mapped through the USDSCor instance and written
                // back into the third anchor's location as float Dsc coordinates.
                USModels.USPoint point2 = OldUSKit.USDSC.USDSCor.GetInstance().ReDSCMap(pt.X, pt.Y);
                this.thirdAnchor.Location.DscX = (float)point2.X;
                this.thirdAnchor.Location.DscY = (float)point2.Y;
            }
        }

        private void MoveLeftIcon()
        {
            // Puts the ellipse's left edge and vertical centre on the first anchor, so this must
            // run after MoveThirdIcon has set Height.
            Canvas.SetLeft(this.ellipse, this.firstAnchor.positionX);
            Canvas.SetTop(this.ellipse, (this.firstAnchor.positionY - this.ellipse.Height / 2));
        }

        private void MoveThirdIcon()
        {
            double x1 = firstAnchor.positionX;
            double y1 = firstAnchor.positionY;
            double x2 = secondAnchor.positionX;
            double y2 = secondAnchor.positionY;
            // A·x + B·y + C = 0 is the line through the first two anchors; dividing A·x + B·y + C
            // for the third anchor by √(A² + B²) gives its signed distance. Example: first (0,0),
            // second (10,0) and third (5,4) give A=0, B=−10, C=0, so −40/10 = −4.
            double A = y2 - y1;
            double B = -(x2 - x1);
            double C = -x1 * (y2 - y1) + y1 * (x2 - x1);
            double molecular = A * thirdAnchor.positionX + B * thirdAnchor.positionY + C;
            double demominator = Math.Sqrt(A * A + B * B);
            // When the first two anchors coincide the denominator is zero, and Distance keeps its
            // previous value.
            if (demominator != 0)
            {
                Distance = molecular / demominator;
            }

            // Height is twice the unsigned distance, so 8 in the example; the sign only matters to
            // GetUpIconLocation.
            this.ellipse.Height = Math.Abs(Distance) * 2;
        }

        public void DrawPath()
        {
            PathGeometry pathGeometry = new PathGeometry();  //轮廓图形
            Path path = new Path();
            path.Stroke = Brushes.Red;        //轮廓颜色
            path.StrokeThickness = 1;   //轮廓线粗细
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            pathSegmentCollection.Add(new LineSegment(new Point(10, 10), true));
            pathSegmentCollection.Add(new LineSegment(new Point(10, 222), true));
            pathSegmentCollection.Add(new LineSegment(new Point(222, 222), true));
            pathSegmentCollection.Add(new LineSegment(new Point(222, 10), true));
            EllipseGeometry EllipseGeometry = new EllipseGeometry();
        }

        /// <summary>
        /// 清空画布
        /// </summary>
        /// <param name="canvas"></param>
        public override void Clear(Canvas canvas)
        {
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                // Walking from the end means a removal never shifts a child that has not yet been
                // visited.
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);

                }
            }
        }
    }
}
