/*
 * Measures two traced outlines, A and B, and reports each area together with the smaller-to-larger
 * ratio. All anchors share one Anchors list: the first APathCount belong to A and the rest to B.
 * The first ClosePath call fixes that split at the current anchor count, and the second call marks
 * the measurement complete. Draw redistributes the anchors into two segment caches when the total
 * changes, builds a closed red Path for each and rewrites the label from GetAreaResult. The class
 * declares its own flag, label prefix, handlers and DrawResult, and it uses these rather than the
 * base class's private ones.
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
    public class USMeasureTraceRatio: USMeasureTrace
    {
        /// <summary>
        /// A value of -1 means the split is not set yet: Draw then puts every anchor in B, and
        /// Take(-1)/Skip(-1) give A no points and B all of them.
        /// </summary>
        public int APathCount { get; set; } = -1;
        private OldUSKit.USDSC.USDSCor dscor
        {
            get { return OldUSKit.USDSC.USDSCor.GetInstance(); }
        }

        Path pathA = new Path();
        PathSegmentCollection pointpathSegmentCollectionA = new PathSegmentCollection();
        /// <summary>
        /// This flag is separate from the base class's private one; only this class's ClosePath
        /// sets it and only its IsCreateYet reads it.
        /// </summary>
        private bool IsPathClosed;
        /// <summary>
        /// Counts ClosePath calls and stops at 2 once reached.
        /// </summary>
        private int ClosePathCount { get; set; }


        Path pathB = new Path();
        PathSegmentCollection pointpathSegmentCollectionB = new PathSegmentCollection();
        private string Meas_info_AREA = "";
        public USMeasureTraceRatio(string meas_info_AREA) : base(meas_info_AREA)
        {
            Meas_info_AREA = meas_info_AREA;
        }

        /// <summary>
        /// 测量锚点转变为屏幕坐标
        /// </summary>
        /// <param name="anchor"></param>
        /// <returns></returns>
        USModels.USPoint GetScreenPoint(FenvoDex.USMeasures.Anchor anchor)
        {
            USModels.USPoint canvasPoint = new USModels.USPoint();
            double offsetX = 0;
            double offsetY = 0;

            // Same mapping as the base class: only AreaIndex "0" goes through the spirit's dscMap,
            // and any other index leaves the point as constructed.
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
        (double, double) FirstAnchor_Convert2ScreenPointHandler(FenvoDex.USMeasures.Anchor anchor)
        {
            // This class's own handler, attached by both AddAnchor overloads below.
            USModels.USPoint ScreenPoint = GetScreenPoint(anchor);
            return (ScreenPoint.X, ScreenPoint.Y);
        }


        public override List<Anchor> GetAnchorList()
        {
            return Anchors;
        }


        /// <summary>
        /// The cast throws InvalidCastException for any segment that is not a LineSegment.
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
            // The anchors are redistributed only when the combined count differs from
            // Anchors.Count; a change to APathCount alone does not trigger it.
            if ((pointpathSegmentCollectionA.Count + pointpathSegmentCollectionB.Count) != Anchors.Count)
            {

                pointpathSegmentCollectionA.Clear();
                pointpathSegmentCollectionB.Clear();
                int index = 0;
                foreach (Anchor ac in Anchors)
                {
                    // Example: with APathCount 4 and 7 anchors, anchors 0 to 3 go to A and anchors
                    // 4 to 6 go to B.
                    if (index < APathCount)
                    {
                        pointpathSegmentCollectionA.Add(new LineSegment(new Point(ac.positionX, ac.positionY), true));
                    }
                    else
                    {
                        pointpathSegmentCollectionB.Add(new LineSegment(new Point(ac.positionX, ac.positionY), true));

                    }
                    index++;
                }
            }
            // Each call builds a new Path object for each contour and stores it in the field.
            pathA = GeneratePath(pointpathSegmentCollectionA);
            pathB = GeneratePath(pointpathSegmentCollectionB);

            if (!canvas.Children.Contains(pathA))
            {
                canvas.Children.Add(pathA);
            }
            if (!canvas.Children.Contains(pathB))
            {
                canvas.Children.Add(pathB);
            }
            DrawResult(canvas);

        }
        /// <summary>
        /// For an empty collection this returns a Path with no Data or stroke. Otherwise it builds
        /// a closed figure that starts at the first segment's point and uses the given collection
        /// as its segments.
        /// </summary>
        Path GeneratePath(PathSegmentCollection pathSegmentCollection)
        {
            Path path = new Path();

            if (pathSegmentCollection.Count >= 1)
            {
                PathGeometry geo = new PathGeometry();
                PathFigureCollection pathFigures = new PathFigureCollection();

                LineSegment lineSegment = (LineSegment)pathSegmentCollection[0];

                 lineSegment = (LineSegment)pathSegmentCollection[0];

                // With isClosed set to true, WPF joins the last point back to the first, closing
                // each contour on its own.
                PathFigure pathFigure = new PathFigure(new Point(lineSegment.Point.X, lineSegment.Point.Y),
                  pathSegmentCollection, true);

                pathFigures.Add(pathFigure);
                geo.Figures = pathFigures;
                path.Stroke = Brushes.Red;
                path.StrokeThickness = 1;
                path.StrokeLineJoin = PenLineJoin.Round;
                path.Data = geo;
            }

            return path;
        }
 
        private void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            // The content is the three-line A/B/R text from GetAreaResult.
            measureInfo.Content = GetAreaResult(Anchors);
            // ActualHeight reflects the label's last layout pass, not the text just assigned.
            Height = measureInfo.ActualHeight + 4;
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
            measureInfo.AnchorImage = AnchorBitmap.Source;
            

            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }


        /// <summary>
        /// New anchors go to the end of Anchors, so points clicked before the first ClosePath form
        /// A and later points form B.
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
        /// Builds an anchor from a location only, with AreaIndex forced to "0" and this class's
        /// handler attached.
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
            // True only after the second ClosePath call.
            if (pointpathSegmentCollectionA != null && IsPathClosed)
            {
                return true;
            }
            return false;
        }

        public override USMark HitTest(Point point)
        {
            // The bounds are strict; a label hit returns early and leaves resultSelected
            // unchanged.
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
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }

            }
        }
         
        /// <summary>
        /// On the first call, a negative APathCount becomes the current anchor count, so 5 anchors
        /// make A the first five; a value already set through the property is kept. The second and
        /// later calls set IsPathClosed, hold the counter at 2 and remove ActiveMeasureRectangle.
        /// The base ClosePath is not called.
        /// </summary>
        public override void ClosePath()
        {
            ClosePathCount++;
            if (ClosePathCount == 1)
            {
                if (APathCount < 0)
                { APathCount = Anchors.Count; }

            }
            if (ClosePathCount >= 2)
            {
                if(ClosePathCount > 2)
                { ClosePathCount = 2; }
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
        }


        private string GetAreaResult(List<Anchor> pointList)
        {
            // Example: 7 anchors with APathCount 4 give A four points and B three. If APathCount
            // is larger than the count, B is empty and its area is 0.
            List<Anchor> pointListA = pointList.Take(APathCount).ToList();
            List<Anchor> pointListB = pointList.Skip(APathCount).ToList();

            double valueA = CalculateArea(pointListA);
            double valueB = CalculateArea(pointListB);
            
            string result = "A: " + FormatDouble(valueA) + " cm²\r\n";
            result += "B: " + FormatDouble(valueB) + " cm²\r\n";
            // A zero area on either side gives "R: 0" and avoids dividing by zero.
            if (valueA == 0 || valueB == 0)
            {
                result += "R: 0";
            }
            else if (valueA < valueB)
            {
                result += "R: " + (valueA / valueB).ToString("0.00") + " ";
            }
            else
            {
                result += "R: " + (valueB / valueA).ToString("0.00") + " ";
            }
            return result;
        }


        private double CalculateArea(List<Anchor> pointList)
        {
            double s = 0;
            // Also stores the millimetres-per-pixel factor in the inherited scale field.
            scale = CurrentSpirit.mmPerPixel();

            // Shoelace sum with the last vertex wrapping to index 0. For the triangle
            // (0,0),(4,0),(0,3) the terms are 0, 12 and 0, so s is 12 and the area is 6 px².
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

            // Converts px² to mm² with scale squared, then to cm² by dividing by 100; at scale 0.1
            // the 6 px² triangle is 0.06 mm², or 0.0006 cm².
            double result = Math.Abs((s / 2) * scale * scale) / 100;
            return result;
        }



        /// <summary>
        /// Always false, so completion depends on the two explicit ClosePath calls.
        /// </summary>
        public override bool ShouldAutoComplete
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing for this measurement.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            return;
        }
    }
}
