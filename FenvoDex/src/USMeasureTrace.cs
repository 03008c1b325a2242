/*
 * Lets the user trace a closed outline on a WPF canvas and reports the area it encloses in square
 * centimetres. Each click adds an Anchor that keeps its canvas position and a location converted
 * through the current scan-conversion spirit. A handler attached to the anchor maps that location
 * back to canvas coordinates. Once ClosePath has run, Draw builds a red closed polygon from the
 * anchors' positions. Draw always refreshes the result label, whose text comes from GetArea using
 * the shoelace formula and the spirit's millimetres-per-pixel scale. The spirit is fetched again
 * on every access and sized to the canvas, so conversions follow the current image and canvas
 * size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    public class USMeasureTrace: USMeasure
    {
        /// <summary>
        /// Returns the shared USDSCor instance on each access; in this class only the GetSPFromDsc
        /// helpers use it.
        /// </summary>
        private OldUSKit.USDSC.USDSCor dscor {
            get { return  OldUSKit.USDSC.USDSCor.GetInstance();  }
        }

        /// <summary>
        /// One Path element reused across Draw calls: it is added to the canvas once, and later
        /// calls only replace its Data and stroke settings.
        /// </summary>
        Path path = new Path();
        /// <summary>
        /// Holds one line segment per anchor; Draw rebuilds it whenever its count no longer matches
        /// Anchors.Count.
        /// </summary>
        PathSegmentCollection pointpathSegmentCollection = new PathSegmentCollection();
        /// <summary>
        /// Set only by ClosePath; until then Draw skips the outline and IsCreateYet returns false.
        /// </summary>
        private bool IsPathClosed;

        /// <summary>
        /// Prefix written before the area value in the label text.
        /// </summary>
        private string Meas_info_AREA = "";
        public USMeasureTrace(string meas_info_AREA)
        {
            Meas_info_AREA = meas_info_AREA;
        }

        /// <summary>
        /// Looks up the spirit for CurrentRawImage and sets its destination size to the canvas size
        /// truncated to whole pixels, e.g. 800.7 x 600.2 becomes 800 x 600, so mappings match the
        /// canvas as it is now.
        /// </summary>
        public ScanConversion.ScanConversionPackage.SCSpirit CurrentSpirit {
            get
            {
                ScanConversion.ScanConversionPackage.SCSpirit _currentSpirit = OldUSKit.USDSC.USDscStudio
                    .sharedInstance().GetSpirit(CurrentRawImage);

                int tmp = (int)CurrentCanvasWidth;
                int tmpHeight = (int)CurrentCanvasHeight;

                _currentSpirit.setDestSize(tmp, tmpHeight);
                return _currentSpirit;
            } }
     

        /// <summary>
        /// 测量锚点转变为屏幕坐标
        /// </summary>
        /// <param name="anchor"></param>
        /// <returns></returns>
        private USModels.USPoint GetScreenPoint(FenvoDex.USMeasures.Anchor anchor)
        {
            USModels.USPoint canvasPoint = new USModels.USPoint();
            double offsetX = 0;
            double offsetY = 0;

            // Only AreaIndex "0" is mapped through dscMap; any other index leaves the point as
            // constructed, and the zero offsets then change nothing.
            if (anchor.Location.AreaIndex == "0")
            {

                offsetX = 0;
                ScanConversion.ScanConversionPackage.SCPoint _dsPoint
                    = CurrentSpirit.dscMap(new ScanConversion.ScanConversionPackage.SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);

                canvasPoint.X = _dsPoint.x;
                canvasPoint.Y = _dsPoint.y;
            }

            canvasPoint.X += offsetX;
            canvasPoint.Y += offsetY;

            return canvasPoint;
        }
        /// <summary>
        /// 锚点默认转换成canvas坐标的委托方法
        /// </summary>
        /// <param name="anchor"></param>
        /// <returns></returns>
        private (double, double) FirstAnchor_Convert2ScreenPointHandler(FenvoDex.USMeasures.Anchor anchor)
        {
            // Attached to each anchor in both AddAnchor overloads, so an anchor can turn its
            // stored location into a canvas (x, y) pair.
            USModels.USPoint ScreenPoint = GetScreenPoint(anchor);
            return (ScreenPoint.X, ScreenPoint.Y);
        }


        public override List<Anchor> GetAnchorList()
        {
            return Anchors;
        }


        /// <summary>
        /// The cast throws InvalidCastException for any segment that is not a LineSegment; the
        /// segment's end point is then mapped through the shared USDSCor.
        /// </summary>
        private Point GetSPFromDsc(PathSegment ppp)
        {
            LineSegment lineseg = (LineSegment)ppp;
            USModels.USPoint dscPoint = dscor.DscMap(new USModels.USPoint(lineseg.Point.X, lineseg.Point.Y));
            return new Point(dscPoint.X, dscPoint.Y);
        }

        private Point GetSPFromDsc(Point ppp)
        {
            USModels.USPoint dscPoint = dscor.DscMap(new USModels.USPoint(ppp.X, ppp.Y));
            return new Point(dscPoint.X, dscPoint.Y);
        }


        public override void Draw(Canvas canvas, object obj = null)
        {
            // Nothing is outlined before ClosePath, but the label below is still refreshed on
            // every call.
            if (IsPathClosed)
            {
                PathGeometry geo = new PathGeometry();
                PathFigureCollection pathFigures = new PathFigureCollection();

                // Only the count is compared here; the positions drawn below are read from Anchors
                // directly.
                if (pointpathSegmentCollection.Count != Anchors.Count)
                {
                    pointpathSegmentCollection.Clear();
                    foreach (Anchor ac in Anchors)
                    {
                        pointpathSegmentCollection.Add(new LineSegment(new Point(ac.positionX, ac.positionY), true));
                    }
                }

                if (pointpathSegmentCollection.Count >= 1)
                {
                    LineSegment lineSegment = (LineSegment)pointpathSegmentCollection[0];

                    PathSegmentCollection _pathsegments = new PathSegmentCollection();

                    for (int i = 0; i < pointpathSegmentCollection.Count; i++)
                    {
                        // A segment is built from Anchors for each cached index, so the figure
                        // uses current anchor positions; the first segment is a zero-length line
                        // to the start point.
                        _pathsegments.Add(new LineSegment(new Point(Anchors[i].positionX, Anchors[i].positionY), true));
                    }


                    lineSegment = (LineSegment)_pathsegments[0];

                    // With isClosed set to true, WPF draws the edge from the last anchor back to
                    // the first, so three anchors give a triangle.
                    PathFigure pathFigure = new PathFigure(new Point(lineSegment.Point.X, lineSegment.Point.Y),
                      _pathsegments, true);
                    pathFigures.Add(pathFigure);
                }

                geo.Figures = pathFigures;
                path.Stroke = Brushes.Red;
                path.StrokeThickness = 1;
                path.StrokeLineJoin = PenLineJoin.Round;
                path.Data = geo;
                // Adding the path only once keeps repeated Draw calls from inserting it twice.
                if (!canvas.Children.Contains(path))
                {
                    canvas.Children.Add(path);
                }

            }

            DrawResult(canvas);

        }


        private void DrawResult(Canvas canvas)
        {


            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            // The text is the prefix, a full-width colon, the formatted area and cm².
            measureInfo.Content = Meas_info_AREA + "：" + FormatDouble(GetArea(Anchors)) + "cm²";
            // ActualHeight reflects the label's last layout pass, not the text just assigned.
            Height = measureInfo.ActualHeight + 4;
            Panel.SetZIndex(measureInfo, -2);
            // After HitTest reports a hit on the label, the label is drawn green and shows its
            // close button.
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
            measureInfo.AnchorImage = AnchorBitmap.Source;

            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }

        }

        /// <summary>
        /// Converts canvas pixels through the spirit's reDscMap and always tags the result with
        /// AreaIndex "0", the only index GetScreenPoint maps.
        /// </summary>
        protected AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation anchorLocation = new AnchorLocation();
            var result = CurrentSpirit.reDscMap(new ScanConversion.ScanConversionPackage.SCPoint(pxX, pxY));

            anchorLocation.DscX = result.x;
            anchorLocation.DscY = result.y;

            anchorLocation.AreaIndex = "0";

            return anchorLocation;
        }


        /// <summary>
        /// The new anchor keeps both the clicked canvas position and its converted location, and it
        /// goes to the end of Anchors, so click order becomes polygon order.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex)
        {
            double pxX = point.X;
            double pxY = point.Y;
            AnchorLocation location = GetAnchorLocation(pxX, pxY);

            Anchor ac = new Anchor(point.X, point.Y, anchorType);
            ac.Location = location;
            ac.Convert2ScreenPointHandler += FirstAnchor_Convert2ScreenPointHandler;

            Anchors.Add(ac);
        }

        /// <summary>
        /// No canvas position is passed in here; the anchor carries only the location, with
        /// AreaIndex forced to "0", and the attached handler can derive its screen point.
        /// </summary>
        public override void AddAnchor(double dscx, double dscy, string areaIndex)
        {
            Anchor ac = new Anchor();
            ac.Location = new AnchorLocation
            {
                DscX = dscx,
                DscY = dscy,
                AreaIndex = "0"
            };
            ac.Convert2ScreenPointHandler += FirstAnchor_Convert2ScreenPointHandler;
            Anchors.Add(ac);
        }

        public override bool IsCreateYet()
        {
            // pointpathSegmentCollection is assigned only by its initializer, so the result
            // depends on IsPathClosed.
            if (pointpathSegmentCollection != null && IsPathClosed)
            {
                return true;
            }
            return false;
        }

        public override USMark HitTest(Point point)
        {
            // The bounds are strict, so a point exactly on the label's edge misses. A label hit
            // returns early and leaves resultSelected unchanged.
            if ((point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth)
                    && (point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            resultSelected = false;

            return null;
        }

        public override void Deselect()
        {
            IsHitlabel = false;
            resultSelected = false;
        }

        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
        }

        public override bool IsTrace()
        {
            return true;
        }

        public override void Clear(Canvas canvas)
        {
            // Walks backward so that removals do not shift children still to be visited; the child
            // at index 0 and every Grid are kept.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }

            }
        }

        /// <summary>
        /// Marks the outline as finished, collapses ActiveMeasureRectangle and removes it from
        /// CurrentMeasureCanvas if it is there.
        /// </summary>
        public virtual void ClosePath()
        {
            IsPathClosed = true;
            if (CurrentMeasureCanvas != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                { CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle); }
            }
            return;
        }

        public double GetArea(List<Anchor> pointList)
        {
            double s = 0;
            // Also stores the millimetres-per-pixel factor in the inherited scale field.
            scale = CurrentSpirit.mmPerPixel();

            // Shoelace sum: each vertex is paired with the next, and the last one wraps to index
            // 0. For the square (0,0),(10,0),(10,10),(0,10) the terms are 0, 100, 100 and 0, so s
            // is 200. An empty list, or fewer than three points, gives 0.
            for (int i = 0; i < pointList.Count; i++)
            {
                int j = i + 1;
                if (i == pointList.Count - 1)
                {
                    j = 0;
                }
                Point prevPoint = new Point(pointList[j].positionX, pointList[j].positionY);

                Point nextPoint = new Point(pointList[i].positionX, pointList[i].positionY);

                double area = nextPoint.X * prevPoint.Y - prevPoint.X * nextPoint.Y;
                s += area;

            }

            // Half the sum is the area in pixels; multiplying by scale squared gives mm², and
            // dividing by 100 gives cm². Abs removes the sign that clockwise order would give.
            // Example: 100 px² at scale 0.5 is 25 mm², or 0.25 cm².
            double result = Math.Abs((s / 2) * scale * scale) / 100;
            return result;
        }



        /// <summary>
        /// Always false, so IsPathClosed becomes true only through an explicit ClosePath call.
        /// </summary>
        public override bool ShouldAutoComplete
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing for a trace measurement.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            return;
        }
    }
}
