/*
 * Builds a cardiac area and volume measurement from an AI segmentation mask. process crops the
 * centred square of an image, shrinks it to 128×128 RGB bytes and runs CardiacParser.SmokeTest on
 * a worker thread, storing the returned mask. The next Draw turns the mask's edge pixels into
 * anchors once through DrawAICurve, and later Draw calls fit a closed B-spline through the anchors
 * and derive the area and volume shown in measureInfo. process must finish before Draw for any
 * anchors to appear. The check box shows or hides the anchors and control polygon, and gates
 * whether HitTest can pick anchors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Prediction;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using USMeasures.Tools;
using OnnxObjectDetection.SessionMode;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    /// <summary>
    /// Class USMeasureCardiacAIEF.
    /// Implements the <see cref="FenvoDex.USMeasure" />
    /// </summary>
    /// <seealso cref="FenvoDex.USMeasure" />
    public class USMeasureCardiacAIEF : USMeasure
	{
        /// <summary>
        /// The check box
        /// </summary>
        private CheckBox checkBox;

        /// <summary>
        /// The source image data handed to the AI
        /// </summary>
        private byte[] sourceByte;

        /// <summary>
        /// The AI processed data
        /// </summary>
        private long[] AIProcessedData;

        /// <summary>
        /// Gets the current spirit.
        /// </summary>
        /// <value>The current spirit.</value>
        public ScanConversion.ScanConversionPackage.SCSpirit CurrentSpirit
		{
			get
			{
				// A fresh spirit is fetched and resized to the canvas on every access, so each
				// dscMap, reDscMap and mmPerPixel call uses the canvas's current width and height.
				var spirit = OldUSKit.USDSC.USDscStudio.sharedInstance().GetSpirit(this.CurrentRawImage);
				spirit.setDestSize (this.CurrentCanvasWidth, this.CurrentCanvasHeight);
				return spirit;
			}
		}

        /// <summary>
        /// Gets the anchor list.
        /// </summary>
        /// <returns>List&lt;FenvoDex.USMeasures.Anchor&gt;.</returns>
        public override List<Anchor> GetAnchorList()
        {
            // Returns the same list instance the class draws from, so changes a caller makes to it
            // show up in the next Draw.
            return anchorList;
        }

        /// <summary>
        /// Gets or sets the check box.
        /// </summary>
        /// <value>The check box.</value>
        public CheckBox CheckBox
        {
			get
			{
				// Lazily creates the box and subscribes one handler to both Checked and Unchecked;
				// later gets find the field set and skip this, so the handlers are attached once.
				// A box passed through the setter gets no handlers.
				if (this.checkBox == null)
				{
					this.CheckBox = new CheckBox();
                    CheckBox.Checked += checkedEvent;
                    CheckBox.Unchecked += checkedEvent;
                }
				return this.checkBox;
			}
			set
			{
				this.checkBox = value;
			}
		}

        /// <summary>
        /// Gets or sets the image comtorl.
        /// </summary>
        /// <value>The image comtorl.</value>
        public Image imageComtorl
        {
            get
            {
                // Lazily created so that AddControls can place the image on the canvas without a
                // separate setup call.
                if (this._imageComtorl == null)
                {
                    this._imageComtorl = new Image();
                }
                return this._imageComtorl;
            }
            set
            {
                this._imageComtorl = value;
            }
        }

        /// <summary>
        /// The image comtorl
        /// </summary>
        private Image _imageComtorl;

        /// <summary>
        /// The brush
        /// </summary>
        private Brush brush = Brushes.Red;

        /// <summary>
        /// The measure name information name
        /// </summary>
        protected string MeasureNameInfoName;

        /// <summary>
        /// The measure name area information name
        /// </summary>
        protected string MeasureNameAreaInfoName;

        /// <summary>
        /// The cla count
        /// </summary>
        private readonly int CLA_COUNT = 5;

        /// <summary>
        /// The weight of the distance
        /// </summary>
        private const float weight1 = 0.6f;

        /// <summary>
        /// The weight of the vertical distance
        /// </summary>
        private const float weight2 = 0.4f;

        /// <summary>
        /// The anchor list
        /// </summary>
        public List<Anchor> anchorList = new List<Anchor>();

        /// <summary>
        /// The length
        /// </summary>
        private double length = 20;

        /// <summary>
        /// The base spline point list
        /// </summary>
        private List<Point> BSplinePointList = new List<Point>();

        /// <summary>
        /// The curve line segment collection
        /// </summary>
        private System.Windows.Media.PathSegmentCollection CurveLineSegmentCollection = new System.Windows.Media.PathSegmentCollection();

        /// <summary>
        /// The curve line path
        /// </summary>
        private Path CurveLinePath = new Path();

        /// <summary>
        /// The control line segment collection
        /// </summary>
        private System.Windows.Media.PathSegmentCollection ControlLineSegmentCollection = new System.Windows.Media.PathSegmentCollection();

        /// <summary>
        /// The control line path
        /// </summary>
        private Path ControlLinePath = new Path();

        /// <summary>
        /// The value
        /// </summary>
        public string name = "USMark", value = "USMark";

        /// <summary>
        /// The editing measure
        /// </summary>
        public static string EditingMeasure = "";

        /// <summary>
        /// The dashlinewidth
        /// </summary>
        private double dashlinewidth = 2;

        /// <summary>
        /// The stopwatch
        /// </summary>
        private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// The image width
        /// </summary>
        private int imageWidth = 128;

        /// <summary>
        /// The image height
        /// </summary>
        private int imageHeight = 128;

        /// <summary>
        /// The process lock
        /// </summary>
        private static object ProcessLock = new object();

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>The volume.</value>
        public double Volume { get; set; } = -1;

        /// <summary>
        /// Gets or sets the area.
        /// </summary>
        /// <value>The area.</value>
        public double Area { get; set; } = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="USMeasureCardiacAIEF"/> class.
        /// </summary>
        /// <param name="measureVolue">The measure volue.</param>
        /// <param name="meas_info_area">The meas information area.</param>
        public USMeasureCardiacAIEF(string measureVolue, string meas_info_area) 
        {
            // The first label heads the volume line of measureInfo and the second heads the area
            // line.
            MeasureNameInfoName = measureVolue;
            MeasureNameAreaInfoName = meas_info_area;

        }

        /// <summary>
        /// Initializes the active area.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        public override void InitActiveArea(Canvas canvas)
        {
            // Only records the canvas; nothing is drawn until Draw.
            CurrentMeasureCanvas = canvas;
        }

        /// <summary>
        /// Gets a value indicating whether [automatic complete].
        /// </summary>
        /// <value><c>true</c> if [automatic complete]; otherwise, <c>false</c>.</value>
        public override bool ShouldAutoComplete
        {
            get
            {
                // The measure is finished instead when DrawAICurve or Deselect sets
                // IsCreateFinish.
                return false; // 暂不支持自动完成
            }
        }

        /// <summary>
        /// Checkeds the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void checkedEvent(object sender, RoutedEventArgs e)
        {
            // Starts as Collapsed, so a sender that is not a CheckBox, or a box whose IsChecked is
            // null, hides the anchors and control polygon. When shown, anchors get Z index 100 so
            // they sit above the image and the filled curve. The curve path itself is never hidden
            // here.
            Visibility visibility = Visibility.Collapsed;
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                if (checkBox.IsChecked ?? false)
                {
                    visibility = Visibility.Visible;
                }
            }
            foreach (Anchor anchor in anchorList)
            {
                anchor.AnchorBitmap.Visibility = visibility;
                if (visibility == Visibility.Visible)
                {
                    Panel.SetZIndex(anchor.AnchorBitmap, 100);
                }
            }
            ControlLinePath.Visibility = visibility;
        }

        /// <summary>
        /// Gets the cardiac parser.
        /// </summary>
        /// <value>The cardiac parser.</value>
        public CardiacBySession CardiacParser { get => CardiacBySession.GetInstance(); }

        /// <summary>
        /// Gets the b spline array.
        /// </summary>
        /// <param name="controlpoints">The controlpoints.</param>
        /// <returns>Point[].</returns>
        private Point[] GetBSplineArray(List<Point> controlpoints)
        {
            // Each control point i starts a span that uses points i, i+1, i+2 and i+3, wrapped
            // modulo the count, so the last spans reuse the first points and the curve closes on
            // itself. Each span yields `length` (20) samples, so 10 anchors give 200 curve points.
            // With 2 anchors, the indices wrap to 0,1,0,1 and 1,0,1,0.
            List<Point> curvePoint = new List<System.Windows.Point>();
            for (int i = 0; i < controlpoints.Count; i++)
            {
                int j = i;
                int k = (i + 1) % controlpoints.Count;
                int m = (i + 2) % controlpoints.Count;
                int n = (i + 3) % controlpoints.Count;
                // u/length runs 0, 0.05 … 0.95; the parameter value 1 itself is never sampled.
                for (int u = 0; u < length; u++)
                {
                    double x = EMA.GetBSplinePoint(u / length, controlpoints[j].X, controlpoints[k].X, controlpoints[m].X, controlpoints[n].X);
                    double y = EMA.GetBSplinePoint(u / length, controlpoints[j].Y, controlpoints[k].Y, controlpoints[m].Y, controlpoints[n].Y);
                    curvePoint.Add(new System.Windows.Point(x, y));
                }
            }
            return curvePoint.ToArray();
        }

        /// <summary>
        /// Displays the realtime.
        /// </summary>
        private void DisplayRealtime()
        {               
            // Positions come from positionX/positionY (canvas pixels), not from the anchors' DSC
            // Location. With fewer than two anchors both paths and BSplinePointList keep whatever
            // they held before.
            List<Point> controlpoints = new List<System.Windows.Point>();

            foreach (Anchor anchor in anchorList)
            {
                Point point = new Point(anchor.positionX, anchor.positionY);
                controlpoints.Add(point);
            }
            if (controlpoints.Count > 1)
            {
                //绘制B样条曲线
                Point[] curvePoints = GetBSplineArray(controlpoints);
                // BSplinePointList is the point set that DrawResult measures, so it must be
                // refreshed here before DrawResult runs; Draw calls them in that order.
                CurveLineSegmentCollection.Clear();
                BSplinePointList.Clear();
                BSplinePointList.AddRange(curvePoints);
                foreach (Point point in curvePoints)
                {
                    CurveLineSegmentCollection.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(point.X, point.Y), true));
                }

                AddGemotry();
            }
            //绘制控制点连接线
            if (controlpoints.Count > 1)
            {
                // The dotted polygon joins the anchors in list order, the same order the spline
                // uses.
                ControlLineSegmentCollection.Clear();
                foreach (Point controlpoint in controlpoints)
                {
                    ControlLineSegmentCollection.Add(new System.Windows.Media.LineSegment(new System.Windows.Point(controlpoint.X, controlpoint.Y), true));
                }
                AddControlLinePathToCanvas();
            }         
        }

        /// <summary>
        /// Adds the control line path to canvas.
        /// </summary>
        private void AddControlLinePathToCanvas()
        {
            // A new geometry is built on each call. The figure is flagged closed, so the last
            // anchor joins the first. The first segment's point is also used as the start point,
            // so the first segment has zero length.
            System.Windows.Media.PathGeometry pathGeometry = new System.Windows.Media.PathGeometry();
            ControlLinePath.Stroke = System.Windows.Media.Brushes.SeaGreen;
            ControlLinePath.StrokeDashArray = new System.Windows.Media.DoubleCollection() { 1, 2 };
            ControlLinePath.StrokeThickness = dashlinewidth;

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            if (ControlLineSegmentCollection.Count >= 1)
            {
                System.Windows.Media.LineSegment firstSegment = (System.Windows.Media.LineSegment)ControlLineSegmentCollection[0];
                System.Windows.Media.PathFigure firstPathFigure = new System.Windows.Media.PathFigure(new Point(firstSegment.Point.X, firstSegment.Point.Y), ControlLineSegmentCollection, true);
                pathFigureCollection.Add(firstPathFigure);
                pathGeometry.Figures = pathFigureCollection;
            }
            ControlLinePath.Data = pathGeometry;
            // The Contains check keeps a single copy of the path on the canvas across repeated
            // Draw calls.
            if (!CurrentMeasureCanvas.Children.Contains(ControlLinePath))
            {
                //canvas的最底层添加线段
                CurrentMeasureCanvas.Children.Add(ControlLinePath);
            }         
        }

        /// <summary>
        /// Adds the gemotry.
        /// </summary>
        private void AddGemotry()
        {
            System.Windows.Media.PathGeometry pathGeometry = new System.Windows.Media.PathGeometry();
            // The stroke is set only when a first anchor exists; with an empty list the path keeps
            // its earlier stroke.
            if (anchorList.Count > 0 && anchorList.First() != null)
            {
                if (anchorList.First().AnchorBitmap.Visibility == Visibility.Visible)
                {
                    CurveLinePath.Stroke = brush;
                    CurveLinePath.StrokeThickness = dashlinewidth;
                }
                else
                {
                    CurveLinePath.Stroke = brush;
                    CurveLinePath.StrokeThickness = dashlinewidth;
                }
            }

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            if (CurveLineSegmentCollection.Count >= 1)
            {
                System.Windows.Media.LineSegment firstSegment = (System.Windows.Media.LineSegment)CurveLineSegmentCollection[0];
                System.Windows.Media.PathFigure firstPathFigure = new System.Windows.Media.PathFigure(new Point(firstSegment.Point.X, firstSegment.Point.Y), CurveLineSegmentCollection, true);
                pathFigureCollection.Add(firstPathFigure);
                pathGeometry.Figures = pathFigureCollection;
            }
            CurveLinePath.Data = pathGeometry;

            // Alpha 50 of 255 makes the green fill translucent, so the image stays visible inside
            // the outline.
            SolidColorBrush fillbrush = new SolidColorBrush();
            fillbrush.Color = System.Windows.Media.Color.FromArgb(50, 0, 255, 0);

            CurveLinePath.Fill = fillbrush;
            if (!CurrentMeasureCanvas.Children.Contains(CurveLinePath))
            {
                //canvas的最底层添加线段
                CurrentMeasureCanvas.Children.Add(CurveLinePath);
            }
        }

        /// <summary>
        /// The is create finish
        /// </summary>
        private bool _isCreateFinish;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is create finish.
        /// </summary>
        /// <value><c>true</c> if this instance is create finish; otherwise, <c>false</c>.</value>
        public bool IsCreateFinish
		{
			// Setting true collapses and removes the active rectangle, and from then on AddAnchor
			// returns early and DrawAICurve is skipped. Setting false only changes the flag.
			get => _isCreateFinish;
			set
			{
				_isCreateFinish = value;
				if (_isCreateFinish)
				{
					ActiveMeasureRectangle.Height = 0;
					ActiveMeasureRectangle.Width = 0;
					if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
					{
						CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
					}
				}
			}
		}

        /// <summary>
        /// Gets the screen point.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        /// <returns>USModels.USPoint.</returns>
        private USModels.USPoint GetScreenPoint(Anchor anchor)
		{
			// Only area "0" is mapped; any other area index leaves the result at (0,0). Every
			// anchor this class creates uses area "0", and the offsets stay zero.
			USModels.USPoint result = new USModels.USPoint();
			double screenOffsetX = 0, screenOffsetY = 0;
			if (anchor.Location.AreaIndex == "0")
			{
				screenOffsetX = 0;
				var scpt = CurrentSpirit.dscMap(new ScanConversion.ScanConversionPackage.SCPoint(anchor.Location.DscX, anchor.Location.DscY),0);
				result.X = scpt.x;
				result.Y = scpt.y;
			}
			result.X += screenOffsetX;
			result.Y += screenOffsetY;
			return result;
		}

        /// <summary>
        /// FirstAnchor_convert2s the no pixel handler.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        /// <returns>System.ValueTuple&lt;System.Double, System.Double&gt;.</returns>
        private (double, double) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
		{
			// Attached to every anchor, it gives the Anchor the canvas coordinates of its DSC
			// location, mapped by CurrentSpirit for the current canvas size.
			USModels.USPoint pt = GetScreenPoint(anchor);
			return (pt.X, pt.Y);
		}

        /// <summary>
        /// Adds the anchor.
        /// </summary>
        /// <param name="dscX">The DSC x.</param>
        /// <param name="dscY">The DSC y.</param>
        /// <param name="areaIndex">Index of the area.</param>
        public override void AddAnchor(double dscX, double dscY, string areaIndex = "0")
		{
            // The areaIndex argument is not used; the anchor is always stored with area "0". This
            // overload leaves positionX/positionY unset and does not touch EditingMeasure.
            if (IsCreateFinish)
                return;
            Anchor newAnchor = new Anchor(anchorType) { Location = new AnchorLocation { DscX = dscX,
				DscY = dscY, AreaIndex = "0" } };
			newAnchor.AnchorBitmap.Visibility = Visibility.Visible;
            ControlLinePath.Visibility = Visibility.Visible;
            newAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
			SelectedAnchor = null;
			anchorList.Add(newAnchor);
        }

        /// <summary>
        /// Adds the anchor.
        /// </summary>
        /// <param name="scPoint">The sc point.</param>
        /// <param name="areaIndex">Index of the area.</param>
        public override void AddAnchor(Point scPoint, string areaIndex)
		{
			if(IsCreateFinish)
				return;
			// The canvas point is reverse-mapped to DSC coordinates. Both forms are stored:
			// Location feeds the screen-point handler, and positionX/positionY feed the spline in
			// DisplayRealtime.
			var dscPt = CurrentSpirit.reDscMap(new ScanConversion.ScanConversionPackage.SCPoint(scPoint.X,scPoint.Y));
			
			Anchor newAnchor = new Anchor(anchorType) { Location = new AnchorLocation { DscX = dscPt.x,DscY = dscPt.y, AreaIndex = "0" },positionX = scPoint.X,positionY = scPoint.Y };
			newAnchor.AnchorBitmap.Visibility = Visibility.Visible;
            ControlLinePath.Visibility = Visibility.Visible;
            newAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
			SelectedAnchor = null;
			anchorList.Add(newAnchor);
			// EditingMeasure is static, so this marks the edit for every instance; name is
			// "USMark" unless changed.
			EditingMeasure = name;
		}

        /// <summary>
        /// Saves the image.
        /// </summary>
        /// <param name="bitmapSource1">The bitmap source1.</param>
        /// <returns>BitmapSource.</returns>
        private BitmapSource SaveImage(BitmapSource bitmapSource1)
        {
            // Takes a square whose side is the image height, centred horizontally. For an 800×600
            // bitmap, x = 400 − 300 = 100, the rectangle is (100,0,600,600) and the stride is
            // 600·4 = 2400 bytes. The buffer and output format assume 4 bytes per pixel, and a
            // height larger than the width gives a negative x, which puts the rectangle outside
            // the bitmap.
            int width = bitmapSource1.PixelWidth;
            int height = bitmapSource1.PixelHeight;
            int bytesPerPixel = 4; // 32bits/8bits, BGRA
            int x = width / 2 - height / 2; // 裁剪区域 / 中心位置
            Int32Rect rect = new Int32Rect(x, 0, height, height);
            byte[] imagePixels = new byte[bytesPerPixel * height * height];
            bitmapSource1.CopyPixels(rect, imagePixels, height * bytesPerPixel, 0);
            double dpiX = 96;
            double dpiY = 96;
            // The crop is rebuilt as a new Bgra32 bitmap at 96 DPI with the same pixel size.
            return BitmapSource.Create(height, height, dpiX, dpiY, PixelFormats.Bgra32, null, imagePixels, height * bytesPerPixel);
        }

        /// <summary>
        /// Adds the control.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        /// <param name="uIElement">The u i element.</param>
        private void AddControl(Canvas canvas, UIElement uIElement)
        {
            // Adding only when absent lets Draw call this on every redraw without duplicating
            // children.
            if (!canvas.Children.Contains(uIElement))
            {
                canvas.Children.Add(uIElement);
            }
        }

        /// <summary>
        /// Adds the controls.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        private void AddControls(Canvas canvas)
        {
            USModels.USPoint pt;
            // The image and the filled curve go on the canvas first. Each anchor then draws
            // itself, with the currently selected anchor flagged.
            AddControl(canvas, imageComtorl);
            AddControl(canvas, imageComtorl);
            //添加显示曲线图
            AddControl(canvas, CurveLinePath);

            int number = 0;
            foreach (Anchor anchor in anchorList)
            {
                pt = new USModels.USPoint(anchor.positionX, anchor.positionY);
                anchor.Draw(canvas, anchor == SelectedAnchor);
                number++;
            }
        }
        
        /// <summary>
        /// Calcs the area.
        /// </summary>
        /// <param name="pointList">The point list.</param>
        /// <returns>System.Double.</returns>
        public double calcArea(List<Point> pointList)
        {
            // Applies the shoelace formula to the closed polygon; the last point pairs with index
            // 0. For the square (0,0),(10,0),(10,10),(0,10), the terms are 0+100+100+0 = 200,
            // giving 100 px². At 0.1 mm per pixel that is 1 mm², and /100 gives 0.01 cm². Abs
            // makes the winding direction irrelevant, and an empty list gives 0. It also
            // overwrites the inherited scale field.
            double sigmaS = 0;
            scale = CurrentSpirit.mmPerPixel();
            int j = 0;
            foreach (Point p in pointList)
            {
                int i = j + 1;
                if (j == pointList.Count - 1)
                {
                    i = 0;
                }
                double s = p.X * pointList[i].Y - pointList[i].X * p.Y;
                sigmaS = sigmaS + s;
                j++;

            }
            return Math.Abs(sigmaS / 2 * scale * scale / 100);
        }

        /// <summary>
        /// Calcs the volume.
        /// </summary>
        /// <param name="pointFS">The point f s.</param>
        /// <returns>System.Double.</returns>
        private double calcVolume(List<Point> pointFS)
        {
            // Needs at least one point, since pointFS[0] is read directly; DrawResult calls it
            // only with more than 3. The first loop finds the topmost (minIndex) and bottommost
            // (maxIndex) points, with Y growing downward.
            scale = CurrentSpirit.mmPerPixel();
            Point pointA = pointFS[0];
            double yMax = pointA.Y;
            double yMin = yMax;
            int maxIndex = 0;
            int minIndex = 0;
            int count = pointFS.Count();
            for (int i = 1; i < count; i++)
            {
                pointA = pointFS[i];
                if (pointA.Y > yMax)
                {
                    pointA = pointFS[i];
                    yMax = pointA.Y;
                    maxIndex = i;
                }
                pointA = pointFS[i];
                if (pointA.Y < yMin)
                {
                    pointA = pointFS[i];
                    yMin = pointA.Y;
                    minIndex = i;
                }
            }
            Point p3 = pointFS[minIndex];
            Point p4 = pointFS[maxIndex];
            double maxDistance = 0;
            int rectIndex1 = 0;
            int rectIndex2 = 0;
            // Compares every pair of points, O(n²), scoring 0.6·distance + 0.4·|dy| so that
            // longer, more vertical chords win. For example, (0,0)–(30,40) scores 0.6·50 + 0.4·40
            // = 46. Only the first pair reaching the highest score is kept.
            for (int j = 0; j < count; j++)
            {
                Point p1 = pointFS[j];
                for (int k = j + 1; k < count; k++)
                {
                    Point p2 = pointFS[k];
                    double tempDistance = Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
                    double tempHDistance = Math.Abs(p2.Y - p1.Y);
                    //根据权重计算最大距离
                    double score = (tempDistance * weight1) + (tempHDistance * weight2);
                    if (score > maxDistance)
                    {
                        maxDistance = score;
                        rectIndex1 = j;
                        rectIndex2 = k;
                    }
                }
            }
            Point maxZeroPoint = pointFS[rectIndex1];
            Point maxHundredPoint = pointFS[rectIndex2];
            // Orders the chord so that maxZeroPoint is the upper end (smaller Y) and slicing runs
            // downward from it.
            if (maxHundredPoint.Y < maxZeroPoint.Y)
            {
                maxHundredPoint = maxZeroPoint;
                maxZeroPoint = pointFS[rectIndex2];
            }
            double axisLength = Math.Sqrt(Math.Pow(maxHundredPoint.X - maxZeroPoint.X, 2) + Math.Pow(maxHundredPoint.Y - maxZeroPoint.Y, 2));
            // The step direction comes from the top-to-bottom extreme points p3 and p4, not from
            // the chord itself. If they share an X, the division gives infinity and Atan returns
            // π/2, so the steps go straight down. dHeight is never negative, so every step moves
            // down or stays level.
            double theta = Math.Atan(Math.Abs(p3.Y - p4.Y) / Math.Abs(p3.X - p4.X));
            double ds = axisLength / 20;
            double dHeight = ds * Math.Sin(theta);
            double dWidth = ds * Math.Cos(theta);
            Plane preSurface = null;
            double sumVolume = 0;
            // Twenty cross-sections sit at 0/20 … 19/20 of the chord length. X moves toward
            // maxHundredPoint's side, and Y always increases.
            for (int i = 0; i < 20; i++)
            {
                double RectPointY = maxZeroPoint.Y + (dHeight * i);
                double RectPointX;
                if (maxHundredPoint.X > maxZeroPoint.X)
                {
                    RectPointX = maxZeroPoint.X + (dWidth * i);
                }
                else
                {
                    RectPointX = maxZeroPoint.X - (dWidth * i);
                }
                Point RectPoint = new Point(RectPointX, RectPointY);
                double[] dSValues = calcY(RectPoint, pointFS);
                // The distances are sorted on a copy so that dSValues keeps the point order and
                // its indices still address pointFS.
                double[] dSValuesTempForSort = new double[dSValues.Length];
                Array.Copy(dSValues, dSValuesTempForSort, dSValuesTempForSort.Length);
                List<double> sortedValues = dSValuesTempForSort.ToList();
                sortedValues.Sort();
                dSValuesTempForSort = sortedValues.ToArray();
                int pBuChangDuArrayIndex1 = 0;
                int pBuChangDuArrayIndex2 = 0;
                int[] leftCandidates = new int[CLA_COUNT];
                int Lefindex = 0;
                // Walks the distances from smallest to largest and, for each one, takes the first
                // point index with that distance lying left of the slice point, stopping at
                // CLA_COUNT (5). Equal distances resolve to the same first index, so one index can
                // be taken twice. Slots never filled keep index 0.
                for (int j = 0; j < dSValuesTempForSort.Length; j++)
                {
                    double dsmin = dSValuesTempForSort[j];
                    for (int k = 0; k < dSValues.Length; k++)
                    {
                        if (dSValues[k] == dsmin)
                        {
                            Point pt = pointFS[k];
                            if (pt.X < RectPoint.X)
                            {
                                leftCandidates[Lefindex] = k;
                                Lefindex++;
                                break;
                            }
                        }
                    }
                    if (Lefindex >= CLA_COUNT)
                    {
                        break;
                    }
                }
                int[] rightCandidates = new int[CLA_COUNT];
                Lefindex = 0;
                // Same search for points to the right of the slice point; the left count variable
                // is reused as the right counter.
                for (int j = 0; j < dSValuesTempForSort.Length; j++)
                {
                    double dsmin = dSValuesTempForSort[j];
                    for (int k = 0; k < dSValues.Length; k++)
                    {
                        if (dSValues[k] == dsmin)
                        {
                            if (pointFS[k].X > RectPoint.X)
                            {
                                rightCandidates[Lefindex] = k;
                                Lefindex++;
                                break;
                            }
                        }
                    }
                    if (Lefindex >= CLA_COUNT)
                    {
                        break;
                    }
                }
                //三点成直线，求点坐标
                double maxP = -1 * 1000;//找到_ps中pointi 左侧x 和边界x差最大的点
                double minCha = 1 * 1000;//找到_ps中pointi 左侧x 和边界x差最小的点
                // From the left candidates, the one with the most negative X offset (farthest
                // left) is kept. From the right candidates, the one with the largest offset
                // (farthest right) is kept. The ±1000 starting values let the first candidate on
                // each side win.
                for (int n = 0; n < CLA_COUNT; n++)
                {
                    Point ptt = pointFS[leftCandidates[n]];
                    double tempCha = ptt.X - RectPointX;
                    if (tempCha < minCha)
                    {
                        minCha = tempCha;
                        pBuChangDuArrayIndex2 = leftCandidates[n];
                    }
                    ptt = pointFS[rightCandidates[n]];
                    tempCha = ptt.X - RectPointX;
                    if (tempCha > maxP)
                    {
                        maxP = tempCha;
                        pBuChangDuArrayIndex1 = rightCandidates[n];
                    }
                }
                pointA = pointFS[pBuChangDuArrayIndex1];
                Point tempPoint1 = new Point(pointA.X, RectPoint.Y);
                pointA = pointFS[pBuChangDuArrayIndex2];
                // The cross-section is the horizontal span between the chosen left and right X
                // values at this slice's Y.
                Plane frontSurface = new Plane(new Point(pointA.X, RectPoint.Y), tempPoint1);
                // Each pair of neighbouring sections adds one SimpsonVolume, so 20 sections give
                // 19 pieces; the first section only seeds preSurface.
                if (preSurface != null)
                {
                    SimpsonVolume sSimpsonVolume = new SimpsonVolume(preSurface, frontSurface);
                    sumVolume += sSimpsonVolume.calcVolume();
                }
                preSurface = frontSurface;
            }
            // The sum is in cubic pixels. Multiplying by scale³ (mm per pixel) gives mm³, and
            // /1000 gives ml.
            return sumVolume * scale * scale * scale / 1000;
        }

        /// <summary>
        /// Calcs the y.
        /// </summary>
        /// <param name="pointF">The point f.</param>
        /// <param name="pointFS">The point f s.</param>
        /// <returns>System.Double[].</returns>
        private double[] calcY(Point pointF, List<Point> pointFS)
        {
            // Returns |dy| from pointF to each point, in the same order as pointFS, so an index in
            // the result names the same point in the list.
            int count = pointFS.Count();
            double[] dValues = new double[count];
            for (int i = 0; i < count; i++)
            {
                Point point = pointFS[i];
                double ss = pointF.Y - point.Y;
                dValues[i] = Math.Abs(ss);
            }
            return dValues;
        }

        /// <summary>
        /// Draws the measure.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        /// <param name="obj">The object.</param>
        public override void Draw(Canvas canvas, object obj = null)
        {
            // The order matters. DrawAICurve turns the mask into anchors once. AddControls puts
            // the image, curve and anchors on the canvas. DisplayRealtime rebuilds the spline from
            // the anchors. DrawResult measures that spline.
            CurrentMeasureCanvas = canvas;
            DrawAICurve(canvas);
            AddControls(canvas);
            DisplayRealtime();
            DrawResult(canvas);
        }

        /// <summary>
        /// Processes the asynchronous.
        /// </summary>
        /// <param name="Source1">The source1.</param>
        /// <returns>Task.</returns>
        public async Task process(BitmapSource Source1)
        {
            // A null image does nothing. The input bytes are built only on the first call; later
            // calls reuse them even if a different image is passed.
            if (Source1 == null)
            {
                return;
            }
            if (sourceByte == null)
            {
                // The mask is laid over the canvas's centred square (DrawAICurve), so the input is
                // that square of the image.
                GetSourceDataFromBitmap(SaveImage(Source1));
            }
            try
            {
                stopwatch.Restart();
                // Times the first fetch of the shared session for the log; any exception here is
                // swallowed and the method continues.
                CardiacBySession.GetInstance();
                stopwatch.Stop();
                PredictionLog.LogInfo($"初始化AI耗时：{stopwatch.ElapsedMilliseconds} ms");
            }
            catch (Exception)
            {
            }
            if (sourceByte != null)
            {
                // Inference runs on the thread pool under a static lock, so instances never run
                // SmokeTest at the same time. If SmokeTest throws, AIProcessedData keeps its
                // previous value, which is null before the first success.
                await Task.Run(() =>
                {
                    lock (ProcessLock)
                    {
                        try
                        {
                            AIProcessedData = CardiacParser.SmokeTest(sourceByte);
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Gets the source data from bitmap.
        /// </summary>
        /// <param name="bitmapSource1">The bitmap source1.</param>
        /// <returns>System.Byte[].</returns>
        private byte[] GetSourceDataFromBitmap(BitmapSource bitmapSource1)
        {
            if (sourceByte == null)
            {
                // 3·128·128 = 49152 bytes. The thumbnail size is written as 128 and must match
                // imageWidth and imageHeight.
                sourceByte = new byte[3 * imageWidth * imageHeight];
                using (System.Drawing.Bitmap bitmap = Converters.USImageConverter.ImageSourceToBitmap(bitmapSource1))
                {
                    using (System.Drawing.Bitmap result = (System.Drawing.Bitmap)bitmap.GetThumbnailImage(128, 128, null, System.IntPtr.Zero))
                    {
                        //获取bitmap尺寸
                        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, imageWidth, imageHeight);
                        // Format24bppRgb stores each pixel as B, G, R in memory. A row is 128·3 =
                        // 384 bytes, a multiple of 4, so the rows carry no padding and one
                        // contiguous copy fills the buffer.
                        System.Drawing.Imaging.BitmapData bitmapData = result.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        Marshal.Copy(bitmapData.Scan0, sourceByte, 0, sourceByte.Length);
                        result.UnlockBits(bitmapData);
                    }
                }
            }
            return sourceByte;
        }

        /// <summary>
        /// Draws the ai curve.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        private void DrawAICurve(Canvas canvas)
        {
            // Runs only once a mask exists and before the measure is finished; the end of this
            // block sets IsCreateFinish, so it happens once per measure. The mask is read as
            // 128×128 row-major values, index = y·128 + x.
            if (canvas != null && AIProcessedData != null && !IsCreateFinish)
            {
                int curveValue = 1;
                //绘制轮廓曲线
                double xOffset = (canvas.ActualWidth - canvas.ActualHeight) / 2;
                double dd = canvas.ActualHeight / 128;
                List<Point> points = new List<Point>();
                List<int> pointIndexes = new List<int>();
                double yMin = canvas.ActualHeight;
                double yMax = 0;
                int index = 0;
                //轮廓所有点求出图像投影范围
                for (int y = 0; y < imageHeight; y++)
                {
                    for (int x = 0; x < imageWidth; x++)
                    {
                        // A nonzero pixel counts as a left edge when its left neighbour is 0 and
                        // its right neighbour is 1, and as a right edge in the mirrored case.
                        // Pixels with both neighbours inside or both outside are skipped. The
                        // neighbour indices follow the flat array, so x = 0 looks at the previous
                        // row's last pixel. The bounds tests leave out the first row and the last
                        // row.
                        if (AIProcessedData[index] != 0)
                        {
                            //计算该点四周点是否存在
                            int leftIndex = index - 1;
                            int rightIndex = index + 1;
                            int upIndex = index - imageWidth;
                            int downIndex = index + imageWidth;
                            if (leftIndex > 0
                                && rightIndex < AIProcessedData.Length
                                && upIndex > 0
                                && downIndex < AIProcessedData.Length
                                )
                            {
                                // A left-edge point sits on the pixel's left side. If the pixel
                                // above is inside and the one below is outside, the point drops by
                                // dd to the pixel's bottom. Left edges are inserted at the front,
                                // so they end up ordered bottom to top.
                                if (AIProcessedData[leftIndex] == 0 && AIProcessedData[rightIndex] == curveValue)
                                {
                                    //计算为左边缘点
                                    Point point = new Point(xOffset + x * dd + dd * 0, y * dd);
                                    if (AIProcessedData[upIndex] == curveValue && AIProcessedData[downIndex] == 0)
                                    {
                                        //上方线段
                                        point.Y = point.Y + dd;
                                    }
                                    //计算y上下边界
                                    if (yMin > point.Y)
                                    {
                                        yMin = point.Y;
                                    }
                                    if (yMax < point.Y)
                                    {
                                        yMax = point.Y;
                                    }
                                    points.Insert(0, point);
                                    //按照逆时针方向添加
                                    pointIndexes.Add(index);
                                }
                                else if (AIProcessedData[leftIndex] == curveValue && AIProcessedData[rightIndex] == 0)
                                {
                                    //右边边缘点
                                    Point point = new Point(xOffset + x * dd + dd * 1, y * dd);
                                    if (AIProcessedData[upIndex] == curveValue && AIProcessedData[downIndex] == 0)
                                    {
                                        //上方线段
                                        point.Y = point.Y + dd;
                                    }
                                    //计算y上下边界
                                    if (yMin > point.Y)
                                    {
                                        yMin = point.Y;
                                    }
                                    if (yMax < point.Y)
                                    {
                                        yMax = point.Y;
                                    }
                                    points.Add(point);
                                    //按照逆时针方向添加
                                    pointIndexes.Add(index);
                                }
                            }
                        }
                        index++;
                    }
                }
                //删除相同数据
                Dictionary<int, int> yValues = new Dictionary<int, int>();
                int yMaxValue, yMaxKey;
                for (int i = 0; i < 1; i++)
                {
                    //消除法寻找中点条件【1】  用中心代替连续相同的X
                    for (int k = 0; k < points.Count; k++)
                    {
                        int prefix = k - 1;
                        int postfix = k + 1;
                        if (prefix > 0 && postfix < points.Count)
                        {
                            if (points[prefix].X == points[k].X)
                            {
                                if (points[k].X == points[postfix].X)
                                {
                                    points.Remove(points[k]);
                                }
                            }
                        }
                    }
                    // Builds a histogram of the whole-pixel vertical gaps between neighbouring
                    // points, starting from index 2.
                    for (int k = 0; k < points.Count; k++)
                    {
                        int prefix = k - 1;
                        int postfix = k + 1;
                        if (prefix > 0 && postfix < points.Count)
                        {
                            int gap = (int)Math.Abs(points[k].Y - points[prefix].Y);
                            if (yValues.ContainsKey(gap))
                            {
                                yValues[gap]++;
                            }
                            else
                            {
                                yValues[gap] = 1;
                            }
                        }
                    }
                    //删除相邻点的Y间距相同连续
                    for (int i2 = 0; i2 < 1; i2++)
                    {
                        // Picks the most frequent gap and removes every point whose gaps to both
                        // neighbours are no larger than it, leaving mainly points next to larger
                        // jumps. With no gaps recorded, the key is 0 and only points with zero
                        // gaps on both sides go. Both enclosing loops run once.
                        yMaxValue = 0;
                        yMaxKey = 0;
                        foreach (var item in yValues)
                        {
                            if (item.Value > yMaxValue)
                            {
                                yMaxValue = item.Value;
                                yMaxKey = item.Key;
                            }
                        }
                        yValues.Remove(yMaxKey);
                        //消除法寻找中点条件【2】
                        for (int k = 0; k < points.Count; k++)
                        {
                            int prefix = k - 1;
                            int postfix = k + 1;
                            if (prefix > 0 && postfix < points.Count)
                            {
                                int newDistance = (int)Math.Abs(points[k].Y - points[prefix].Y);
                                int nextDistance = (int)Math.Abs(points[postfix].Y - points[k].Y);
                                if (newDistance <= yMaxKey && nextDistance <= yMaxKey)
                                {
                                    points.Remove(points[k]);
                                }
                            }
                        }
                    }
                }
                // 舍弃超声图顶部细分，得到第一段曲线
                double newHeight = yMax - yMin;
                yMin += newHeight / 7;// 寻找最佳顶部 yMin 的值，消除连接处区域
                yMax -= newHeight / 6;// 寻找最佳顶部 yMax 的值，消除连接处区域
                                      //分隔数组
                List<Point> firstPoints = new List<Point>();
                //第一段Y临界值yMax
                index = 0;
                // First run: the leading points below yMax on screen (Y > yMax), up to the first
                // point above it. The stopping index becomes the start of the next scan, so the
                // boundary point is examined again there.
                for (int k = 0; k < points.Count; k++)
                {
                    Point pointF = points[k];
                    if (pointF.Y > yMax)
                    {
                        firstPoints.Add(pointF);
                    }
                    index = k;
                    if (pointF.Y < yMax)
                    {
                        break;
                    }
                }
                List<Point> points11 = new List<Point>();
                // Three-point moving average of X, with Y kept. Point is a value type, so writing
                // to firstPoint leaves the list unchanged and every average uses unsmoothed
                // neighbours; the two ends are copied as they are.
                for (int j = 0; j < firstPoints.Count; j++)
                {
                    Point firstPoint = firstPoints[j];
                    if (j - 1 < 0 || j + 1 >= firstPoints.Count)
                    {
                        points11.Add(firstPoint);
                    }
                    else
                    {
                        firstPoint.X = (firstPoints[j - 1].X + firstPoints[j].X + firstPoints[j + 1].X) / 3;
                        points11.Add(firstPoint);
                    }
                }
                firstPoints = points11;
                List<Point> secondPoints = new List<Point>();
                //第二线段
                for (int k = index; k < points.Count; k++)
                {
                    Point pointF = points[k];
                    if (pointF.Y > yMin && pointF.Y < yMax)
                    {
                        secondPoints.Add(pointF);
                    }
                    index = k;
                    if (pointF.Y < yMin)
                    {
                        break;
                    }
                }
                List<Point> points13 = new List<Point>();
                int backCount = secondPoints.Count;
                // Keeps every (count/4)-th point. 18 points give a step of 4, keeping indices
                // 0,4,8,12,16. Fewer than 4 points gives step 1, which keeps all.
                int xishu2 = backCount / 4;
                if (xishu2 == 0)
                {
                    xishu2 = 1;
                }
                for (int i = 0; i < backCount; i++)
                {
                    if (i % xishu2 == 0)
                    {
                        points13.Add(secondPoints[i]);
                    }
                }
                secondPoints = points13;
                //第三线段
                List<Point> thirdPoints = new List<Point>();
                // Third run: the top points (Y ≤ yMin), until one falls back below yMin; it is
                // smoothed the same way as the first run.
                for (int k = index; k < points.Count; k++)
                {
                    Point pointF = points[k];
                    if (pointF.Y <= yMin)
                    {
                        thirdPoints.Add(pointF);
                    }
                    index = k;
                    if (pointF.Y > yMin)
                    {
                        break;
                    }
                }
                List<Point> points12 = new List<Point>();
                for (int i = 0; i < thirdPoints.Count; i++)
                {
                    Point firstPoint = thirdPoints[i];
                    if (i - 1 < 0 || i + 1 >= thirdPoints.Count)
                    {
                        points12.Add(firstPoint);
                    }
                    else
                    {
                        firstPoint.X = (thirdPoints[i - 1].X + thirdPoints[i].X + thirdPoints[i + 1].X) / 3;
                        points12.Add(firstPoint);
                    }
                }
                thirdPoints = points12;
                //第四线段
                List<Point> fourPoints = new List<Point>();
                // Fourth run: the middle band on the way down, until a point passes below yMax.
                for (int k = index; k < points.Count; k++)
                {
                    Point pointF = points[k];
                    if (pointF.Y < yMax && pointF.Y > yMin)
                    {
                        fourPoints.Add(pointF);
                    }
                    index = k;
                    if (pointF.Y > yMax)
                    {
                        break;
                    }
                }
                List<Point> points21 = new List<Point>();
                backCount = fourPoints.Count;
                // Keeps every (count/3)-th point. 10 points give a step of 3, keeping indices
                // 0,3,6,9.
                int xishu3 = backCount / 3;
                if (xishu3 == 0)
                {
                    xishu3 = 1;
                }
                for (int i = 0; i < backCount; i++)
                {
                    if (i % xishu3 == 0)
                    {
                        points21.Add(fourPoints[i]);
                    }
                }
                fourPoints = points21;
                //第五线段
                List<Point> fiveFPoints = new List<Point>();
                // Fifth run: every remaining point below yMax, smoothed like the first run.
                for (int k = index; k < points.Count; k++)
                {
                    Point pointF = points[k];
                    if (pointF.Y > yMax)
                    {
                        fiveFPoints.Add(pointF);
                    }
                    index = k;
                }
                List<Point> points2 = new List<Point>();
                //取平均值
                for (int i = 0; i < fiveFPoints.Count; i++)
                {
                    Point firstPoint = fiveFPoints[i];
                    if (i - 1 < 0 || i + 1 >= fiveFPoints.Count)
                    {
                        points2.Add(firstPoint);
                    }
                    else
                    {
                        firstPoint.X = (fiveFPoints[i - 1].X + fiveFPoints[i].X + fiveFPoints[i + 1].X) / 3;
                        points2.Add(firstPoint);
                    }
                }
                fiveFPoints = points2;
                // Re-joins the five runs in trace order, so the anchor order follows the outline.
                points.Clear();
                points.AddRange(firstPoints);//yMax 以下
                points.AddRange(secondPoints);//yMin yMax 中段
                points.AddRange(thirdPoints);//yMin 以上
                points.AddRange(fourPoints);//yMin yMax 中段
                points.AddRange(fiveFPoints);//yMax 以下
                //添加
                foreach (Point point2 in points)
                {
                    // Each point becomes an anchor through the canvas-point overload, which is
                    // still open because IsCreateFinish is set only afterwards. An empty mask
                    // outline yields no anchors, yet the measure is still marked finished, and
                    // DrawResult then shows "--".
                    AddAnchor(new System.Windows.Point(point2.X, point2.Y), "0");
                }
                ControlLinePath.Visibility = Visibility.Visible;
                IsCreateFinish = true;
            }
        }

        /// <summary>
        /// Draws the result.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        public virtual void DrawResult(Canvas canvas)
        {
            // Places the label at resultRect and the check box just left of it. Before layout, the
            // box has no width, so defaults of 16 px left and 19 px down are used; once measured,
            // the box is centred vertically on the label.
            if (resultRect != null)
            {
                // 更新面积信息
                Canvas.SetLeft(measureInfo, resultRect.left);
                Canvas.SetTop(measureInfo, resultRect.top + 0);

                double additionalWidth = 16;

                double checkBoxTop = 19;
                if (!double.IsNaN(CheckBox.ActualWidth) && CheckBox.ActualWidth != 0)
                {
                    additionalWidth = CheckBox.ActualWidth;
                    checkBoxTop = (measureInfo.ActualHeight - CheckBox.ActualHeight) / 2;
                }
                // 更新checkbox位置
                AddControl(canvas, CheckBox);
                Canvas.SetLeft(CheckBox, resultRect.left - additionalWidth);
                Canvas.SetTop(CheckBox, resultRect.top + 0 + checkBoxTop);
            }

            // Area and volume are recomputed only after creation, and only while an anchor is
            // selected (being moved) or before the first computation (the −1 defaults). For
            // 45.678, Volume.ToString("0.0ml") gives "45.7ml".
            if (IsCreateFinish)
            {
                if (SelectedAnchor != null || Area < 0 || Volume < 0)
                {
                    // More than 3 spline points are needed; each anchor contributes 20, so any
                    // spline built from two or more anchors qualifies.
                    if (BSplinePointList != null && BSplinePointList.Count > 3)
                    {
                        Area = calcArea(BSplinePointList);
                        Volume = calcVolume(BSplinePointList);
                        measureInfo.Content = MeasureNameAreaInfoName + ": " + FormatDouble(Area) + "cm²" + "\r\n" + MeasureNameInfoName + ": " + Volume.ToString("0.0ml");
                    }
                    else
                    {
                        measureInfo.Content = MeasureNameInfoName + "：--" + "\r\n" + MeasureNameAreaInfoName + ": --";
                    }
                }
            }
            Height = measureInfo.ActualHeight;

            // Z index −2 keeps the label beneath the curve and the anchors.
            Panel.SetZIndex(measureInfo, -2);
            if (IsHitlabel)
            {
                measureInfo.Background = Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else
            {
                measureInfo.Background = Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }
            measureInfo.AnchorImage = this.AnchorBitmap.Source;
             
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Determines whether [is create yet].
        /// </summary>
        /// <returns><c>true</c> if [is create yet]; otherwise, <c>false</c>.</returns>
        public override bool IsCreateYet()
        {
            return this.IsCreateFinish;
        }

        /// <summary>
        /// Hits the test.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>USMark.</returns>
        public override USMark HitTest(System.Windows.Point point)
        {
            // 判断是否击中了标签（含关闭按钮）
            if ((point.X > Canvas.GetLeft(measureInfo)) && (point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth)) && (point.Y > Canvas.GetTop(measureInfo)) && (point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)))
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            if (CheckBox.IsChecked ?? false)
            {
                foreach (Anchor anchor in anchorList)
                {
                    // The first anchor in list order that reports a hit becomes the selection; if
                    // none does, SelectedAnchor ends null.
                    SelectedAnchor = anchor.HitTest(point);
                    if (SelectedAnchor != null)
                    {
                        EditingMeasure = name;
                        return this;
                    }
                }
            }
            // 判断是否点击了面积信息框
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }

            resultSelected = false;

            SelectedAnchor = null;
            resultSelected = false;
            return null;
        }

        /// <summary>
        /// Gets the anchor location.
        /// </summary>
        /// <param name="pxX">The px x.</param>
        /// <param name="pxY">The px y.</param>
        /// <returns>AnchorLocation.</returns>
        protected AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            // Converts canvas pixels back into DSC coordinates for the current canvas size, always
            // under area "0".
            AnchorLocation anchorLocation = new AnchorLocation();
            var spt = CurrentSpirit.reDscMap(new ScanConversion.ScanConversionPackage.SCPoint(pxX, pxY));
            anchorLocation.DscX = spt.x;
            anchorLocation.DscY = spt.y;
            anchorLocation.AreaIndex = "0";

            return anchorLocation;
        }

        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <param name="pxX">The px x.</param>
        /// <param name="pxY">The px y.</param>
        public override void SetPosition(double pxX, double pxY)
		{
			// Only the selected anchor's DSC Location changes; nothing happens when no anchor is
			// selected.
			if (SelectedAnchor != null)
			{
				SelectedAnchor.Location = GetAnchorLocation(pxX,pxY);
			}
		}

        /// <summary>
        /// Deselects this instance.
        /// </summary>
        public override void Deselect()
        {
            // Besides clearing the selection, this finishes the measure, which removes the active
            // rectangle and blocks further AddAnchor calls and AI tracing.
            IsCreateFinish = true;
            IsHitlabel = false;
            SelectedAnchor = null;// Deselect anchor
            resultSelected = false;
        }

        /// <summary>
        /// Calcs the length.
        /// </summary>
        /// <returns>System.Double.</returns>
        protected double CalcLength()
        {
            // Always 0; no length is measured by this class.
            return 0;
        }

        /// <summary>
        /// Determines whether this instance is trace.
        /// </summary>
        /// <returns><c>true</c> if this instance is trace; otherwise, <c>false</c>.</returns>
        public override bool IsTrace()
        {
            // Always false, since the outline comes from the mask rather than a traced path.
            return false;
        }
        /// <summary>
        /// 清除所有绘制
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                // Walking from the end lets removals happen without shifting the indices still to
                // be visited.
                if (!(canvas.Children[i] is System.Windows.Controls.Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }

        public override void SetAnchorBitmap()
        {
            // Only defers to the base class.
            base.SetAnchorBitmap();
        }
    }
}
