/*
 * Traces a closed polygon on a split left/right ultrasound view and reports its enclosed area in a
 * label. Each anchor is stored in scan-converted coordinates with an area index, "0" for the left
 * half and "1" for the right. GetAnchorLocation maps a canvas click into that form through the
 * left or right spirit. GetScreenPoint, attached to every anchor as Convert2ScreenPointHandler,
 * maps it back and adds half the canvas width for right-side anchors. Draw renders the polygon
 * only after ClosePath has run, but always draws the result label, whose area GetArea computes
 * with the shoelace formula scaled by the converter's pixel scale for the first anchor's side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using ScanConversion.ScanConversionPackage;
using USModels;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    public class USMeasureBBTrace:USMeasure
    {
        /// <summary>
        /// Set only by ClosePath; until then Draw skips the polygon and IsCreateYet reports false.
        /// </summary>
        bool IsPathClosed = false;
        /// <summary>
        /// Every read fetches a fresh spirit for the left image from the shared studio, caches it
        /// on the current image and sizes it to half the canvas minus 8; a canvas 800 wide gives a
        /// destination width of 392.
        /// </summary>
        public  SCSpirit LSpirit
        {
            get
            {
                currentBBImage.LSpirit = USDscStudio.sharedInstance().GetSpirit(currentBBImage.LImage);

                currentBBImage.LSpirit?.setDestSize(CurrentCanvasWidth/2 - 8, CurrentCanvasHeight);

                return currentBBImage.LSpirit;
            }
        }
        /// <summary>
        /// Horizontal bounds of the first anchor's half, written by CalculateScaleAndLimtX each
        /// time GetArea runs.
        /// </summary>
        private double MinX = 0;
        private double MaxX = 0;
        /// <summary>
        /// Same as LSpirit but for the right image, so both halves get the same destination size.
        /// </summary>
        public SCSpirit RSpirit
        {
            get
            {
                currentBBImage.RSpirit = USDscStudio.sharedInstance().GetSpirit(currentBBImage.RImage);
                currentBBImage.RSpirit?.setDestSize(CurrentCanvasWidth / 2 - 8 , CurrentCanvasHeight);

                return currentBBImage.RSpirit;
            }
        }
        /// <summary>
        /// A single Path instance whose Data is replaced on each Draw, so the canvas holds at most
        /// one polygon for this measure.
        /// </summary>
        Path path = new Path { StrokeLineJoin = PenLineJoin.Round, Stroke = Brushes.Red, StrokeThickness = 1 };
        /// <summary>
        /// Null whenever the current raw image is not a dual (SUSBBImage) image.
        /// </summary>
        public SUSBBImage currentBBImage
        {
            get
            {
                if(CurrentRawImage is SUSBBImage bbImage)
                {
                    return bbImage;
                }
                return null;
            }
        }
        private string Meas_info_AREA = "";
        public USMeasureBBTrace(string meas_info_AREA)
        {
            Meas_info_AREA = meas_info_AREA;
        }
        public override List<Anchor> GetAnchorList()
        {
            return Anchors;
        }

        /// <summary>
        /// The figure starts at the first anchor and adds a line segment to every anchor, including
        /// the first. IsClosed then joins the last point back to the start. With no anchors the
        /// geometry stays empty.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            if (IsPathClosed)
            {
                
                PathGeometry geometry = new PathGeometry();
                var d = new PathFigureCollection();

                if (Anchors.Count >= 1)
                {
                    Anchor firstAnchor = Anchors[0];
                    PathSegmentCollection pscCollection = new PathSegmentCollection();

                    foreach (var anchor in Anchors)
                    {
                        Point point = new Point(anchor.positionX, anchor.positionY);
                        pscCollection.Add(new LineSegment(point, true));
                    }


                    PathFigure pf = new PathFigure(new Point(firstAnchor.positionX, firstAnchor.positionY), pscCollection, true);
                    d.Add(pf);
                    geometry.Figures = d;
                }

                path.Data = geometry;

                // The Contains checks keep the shared path and label from being added again on
                // every redraw; WPF rejects adding an element that already has a parent.
                if (!canvas.Children.Contains(path))
                {
                    canvas.Children.Add(path);
                }
            }

            DrawResult(canvas);
        }
        /// <summary>
        /// The label shows the prefix given to the constructor, a full-width colon and the area to
        /// one decimal. Its Height is taken from the label's last measured ActualHeight plus 4, so
        /// it lags one layout pass behind a text change.
        /// </summary>
        public void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            measureInfo.Content = Meas_info_AREA+"：" + GetArea(Anchors).ToString("0.0")+"cm²";

            Height = measureInfo.ActualHeight + 4;
            // A negative Z-index keeps the label beneath other canvas content.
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

            // A failure reading the anchor bitmap is swallowed, and the label then keeps whatever
            // image it had before.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {

            }

            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Maps the canvas corners through the shared DSC converter and uses half the mapped right
        /// edge as the split. It then resets the converter to the image of the first anchor's side
        /// and copies M_dbScalePixel into scale. Both branches for each side end with the same
        /// reset and scale read. If there is no canvas or no image for that side, scale keeps its
        /// previous value.
        /// </summary>
        private void CalculateScaleAndLimtX(Anchor firstanchor)
        {
            if (CurrentMeasureCanvas == null)
            {
                return;
            }

            double canvasHalfWidth = CurrentMeasureCanvas.ActualWidth / 2;

            var dscCor = USDSCor.GetInstance();
            var maxP = dscCor.DscMap(new USPoint(CurrentMeasureCanvas.ActualWidth, 0));
            var minP = dscCor.DscMap(new USPoint(0, 0));

            // The mapped width replaces the raw half-width computed above.
            canvasHalfWidth = maxP.X / 2;

            if (firstanchor.Location.AreaIndex== "0")
            {
                MinX = minP.X;
                MaxX = canvasHalfWidth;

                if (CurrentRawImage != null)
                {
                    SUSBBImage bbImage = CurrentRawImage as SUSBBImage;
                    if (bbImage != null)
                    {
                        if (bbImage.LImage != null)
                        {
                            EVRELIORawImage evrelioRawImage = bbImage.LImage;

                            if (evrelioRawImage is SUSBMImage || evrelioRawImage is SUSPWExImage || evrelioRawImage is SUSPWImage)
                            {
                                dscCor.ResetCurrentDSConverter(evrelioRawImage);
                                scale = dscCor.M_dbScalePixel;
                                return;
                            }
                            dscCor.ResetCurrentDSConverter(evrelioRawImage);
                            scale = dscCor.M_dbScalePixel;
                        }
                    }
                }


            }
            else
            {
                MinX = canvasHalfWidth;
                MaxX = CurrentMeasureCanvas.ActualWidth;

                if (CurrentRawImage != null)
                {
                    SUSBBImage bbImage = CurrentRawImage as SUSBBImage;
                    if (bbImage != null)
                    {
                        if (bbImage.RImage != null)
                        {
                            EVRELIORawImage evrelioRawImage = bbImage.RImage;

                            if (evrelioRawImage is SUSBMImage || evrelioRawImage is SUSPWExImage || evrelioRawImage is SUSPWImage)
                            {
                                dscCor.ResetCurrentDSConverter(evrelioRawImage);
                                scale = dscCor.M_dbScalePixel;
                                return;
                            }
                            dscCor.ResetCurrentDSConverter(evrelioRawImage);
                            scale = dscCor.M_dbScalePixel;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Lets an Anchor ask this measure for its screen position as an (X, Y) tuple.
        /// </summary>
        private (double,double) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            var sp = GetScreenPoint(anchor);
            return (sp.X, sp.Y);
        }



        /// <summary>
        /// Left anchors go through LSpirit with no offset. Right anchors go through RSpirit and are
        /// shifted by half the canvas width: on an 800-wide canvas, a right point mapped to (100,
        /// 50) lands at (500, 50). A right anchor with no right spirit comes out as (0, 0). The
        /// vertical offset is always 0.
        /// </summary>
        USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint scPoint = new USPoint();
            double halfOfNomberHeight = 0;
            double halfOfNomberWidth = 0;
            if (anchor.Location.AreaIndex == "0")
            {
                halfOfNomberWidth = 0;

                var scp = LSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);

                scPoint.X = scp.x;
                scPoint.Y = scp.y;
            }
            else
            {
                if (RSpirit != null)
                {
                    var scp = RSpirit?.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);

                    scPoint.X = scp.x;
                    scPoint.Y = scp.y;

                    halfOfNomberWidth = CurrentMeasureCanvas.ActualWidth / 2;
                }
            }

            scPoint.X = scPoint.X + halfOfNomberWidth;
            scPoint.Y = scPoint.Y + halfOfNomberHeight;
            return scPoint;
        }
        /// <summary>
        /// Inverse of GetScreenPoint. An x at or below half the width maps through the left spirit.
        /// Anything beyond it is shifted left by the half-width and mapped through the right
        /// spirit: on an 800-wide canvas, a click at x=500 maps (100, y). If there is no right
        /// spirit, the unshifted point falls back to the left spirit with area index "0".
        /// </summary>
        AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation location = new AnchorLocation();
            double halfOfNomberWidth = CurrentMeasureCanvas.ActualWidth / 2;
            if (pxX <= halfOfNomberWidth)
            {
                var p = LSpirit.reDscMap(new SCPoint(pxX, pxY));

                location.DscX = p.x;
                location.DscY = p.y;
                location.AreaIndex = "0";
            }
            else
            {
                location.AreaIndex = "1";
                if (RSpirit != null)
                {
                    var p = RSpirit?.reDscMap(new SCPoint(pxX - halfOfNomberWidth, pxY));

                    location.DscX = p.x;
                    location.DscY = p.y;

                    location.AreaIndex = "1";
                }
                else
                {
                    var p = LSpirit?.reDscMap(new SCPoint(pxX, pxY));

                    location.DscX = p.x;
                    location.DscY = p.y;

                    location.AreaIndex = "0";
                }

            }

            return location;
        }
        /// <summary>
        /// The area is chosen from the click's x by GetAnchorLocation rather than from the
        /// areaIndex argument.
        /// </summary>
        public override void AddAnchor(Point pxPoint,string areaIndex)
        {
            AnchorLocation location = GetAnchorLocation(pxPoint.X, pxPoint.Y);

            Anchor new_anchor = new Anchor(anchorType)
            {
                Location = location
            };

            SelectedAnchor = null;
            new_anchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;

            Anchors.Add(new_anchor);
        }
        /// <summary>
        /// Stores the given scan-converted coordinates and area index directly, with no mapping.
        /// </summary>
        public override void AddAnchor(double dscX, double dscY, string areaIndex = "0")
        {
            Anchor new_anchor = new Anchor(anchorType)
            {
                Location = new AnchorLocation { DscX = dscX, DscY = dscY, AreaIndex = areaIndex }
            };

            new_anchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;

            Anchors.Add(new_anchor);
        }
        public override bool IsCreateYet()
        {
            if (Anchors.Count > 0 && IsPathClosed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The label's bounds are tested with strict inequalities, so a point on its edge misses. A
        /// label hit takes priority over the result-area hit. A miss clears both flags and returns
        /// null.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo)
                    && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                    && point.Y > Canvas.GetTop(measureInfo)
                    && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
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
        /// <summary>
        /// Always null, so no single anchor of a trace is ever reported as selected.
        /// </summary>
        public override Anchor SelectedAnchor { get => null; }

        protected float CalcLength()
        {
            return 0;
        }

        public override bool IsTrace()
        {
            return true;
        }

        /// <summary>
        /// Walking backwards keeps removals from shifting the indices still to be visited; index 0
        /// is never touched.
        /// </summary>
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
        /// Collapses the in-progress rectangle and takes it off the canvas. The polygon itself
        /// appears on the next Draw call.
        /// </summary>
        public void ClosePath()
        {
            IsPathClosed = true;

            if (CurrentMeasureCanvas != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
            }


        }
        /// <summary>
        /// Shoelace formula over screen positions. For anchors (0,0), (10,0), (10,10), (0,10) the
        /// terms are 0, 100, 100, 0, so d=200 and d/2=100. That is multiplied by scale² and divided
        /// by 100; with scale 0.5 the result is 0.25. Abs makes the winding direction irrelevant.
        /// An empty list returns 0, and a single anchor pairs with itself and gives 0. The scale is
        /// taken from the first anchor's side only.
        /// </summary>
        public double GetArea(List<Anchor> pointList)
        {
            if (pointList.Count <= 0)
            {
                return 0;
            }

            CalculateScaleAndLimtX(pointList.First());

            double d = 0f;

            int count = 0;

            foreach (Anchor anchor in pointList)
            {
                int i = count + 1;
                
                // The last vertex wraps around to pair with the first, closing the polygon.
                if (count == pointList.Count - 1)
                {
                    i = 0;
                }

                Anchor next = pointList[i];

                Anchor current = anchor;
                double result = current.positionX* next.positionY - next.positionX* current.positionY;
                d += result;
                count++;
            }

            return Math.Abs(d / 2 * scale*scale/100);
        }

        /// <summary>
        /// Maps through the shared converter at whatever destination size it currently has.
        /// </summary>
        Point GetSPFromDsc(Point point)
        {

            USPoint dscPoint = USDSCor.GetInstance().DscMap(new USPoint(point.X, point.Y));

            return new Point(dscPoint.X, dscPoint.Y);
        }


        /// <summary>
        /// Sets the converter's destination size to the canvas before mapping; any segment that is
        /// not a LineSegment fails the cast and throws.
        /// </summary>
        Point GetSPFromDsc(Canvas canvas, PathSegment segment)
        {
            LineSegment ls = (LineSegment)segment;

            USDSCor.GetInstance().SetDestSize(canvas.ActualWidth, canvas.ActualHeight);
            USPoint dscPoint = USDSCor.GetInstance().DscMap(new USPoint(ls.Point.X, ls.Point.Y));

            return new Point(dscPoint.X, dscPoint.Y);
        }
        /// <summary>
        /// Empty, so position requests leave the anchors where they are.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
        }

        /// <summary>
        /// Traces are never auto-completed; the path is only finished by ClosePath.
        /// </summary>
        public override bool ShouldAutoComplete { get => false; }
    }
}
