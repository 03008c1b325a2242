/*
 * Measures the straight distance between two anchors, where each anchor keeps its place as
 * scan-converted coordinates and is mapped to screen pixels on demand. AddAnchor fills the first
 * anchor, then the second, and once both exist it removes the drag preview rectangle. Draw paints
 * the anchors and a red line between them, then DrawResult writes the length label. CalcLength
 * converts the pixel distance to millimetres through CurrentSpirit, which is also the mapping used
 * in both directions by GetScreenPoint and GetAnchorLocation. HitTest picks, in order, the label,
 * the second anchor, the first anchor, then the result area, and sets the matching selection state
 * that SetPosition and Deselect rely on.
 */
using FenvoDex.USMeasures;
using USModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Media;

using ScanConversion.ScanConversionPackage;
using System.Windows.Shapes;
using OldUSKit.USDSC;

namespace FenvoDex
{
    /// <summary>
    /// Straight-line distance between two anchors, kept in scan-converted coordinates so it follows
    /// changes to the image display.
    /// </summary>
    public class USMeasureLength : USMeasure
    {

        /// <summary>
        /// Both stay null until placed; IsCreateYet is true only once both are set, and calls to
        /// AddAnchor after that change nothing.
        /// </summary>
        public Anchor firstAnchor = null;
        public Anchor secondAnchor = null;
        /// <summary>
        /// Prefix shown before the length in the label; USMeasureGS passes its own type name here.
        /// </summary>
        protected string MeasureNameInfoName;

        /// <summary>
        /// Builds a new sized spirit on every read, so mapping always uses the current canvas size.
        /// </summary>
        public SCSpirit CurrentSpirit
        {
            get
            {
                // Every screen-to-scan and scan-to-screen mapping and every mmPerPixel read in
                // this class goes through this getter.
                var spirit = USDscStudio.sharedInstance().GetSpirit(CurrentRawImage);
                spirit.setDestSize(CurrentCanvasWidth, CurrentCanvasHeight);
                return spirit;
            }
        }
        public override List<Anchor> GetAnchorList()
        {
            // Cleared first so repeated calls do not pile up duplicates; an anchor not yet placed
            // is added as null.
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            return Anchors;
        }

        /// <summary>
        /// One Line instance per measure, added to the canvas once and only moved on later draws.
        /// </summary>
        public Line line = new Line() { Stroke = Brushes.Red, StrokeThickness = 2 };
        public USMeasureLength(string Meas_info_LENGTH)
        {
            MeasureNameInfoName = Meas_info_LENGTH;
        }

        /// <summary>
        /// Only area "0" is mapped; any other area returns (0,0).
        /// </summary>
        private USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint point = new USPoint();
            double offsetx = 0;
            double offsety = 0;
            // AreaIndex is a string, so this compares against the text "0".
            if (anchor.Location.AreaIndex == "0")
            {
                offsetx = 0;
                // The screen point comes from the stored scan coordinates each time, so it follows
                // the current canvas size rather than the size at placement.
                SCPoint p = CurrentSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);

                point.X = p.x;
                point.Y = p.y;
            }
            point.X += offsetx;
            point.Y += offsety;
            return point;
        }

        public override void Draw(Canvas canvas, object obj = null)
        {
            if (firstAnchor != null)
            {
                // The flag is true only for the anchor that the last HitTest selected, so that
                // anchor can be drawn differently.
                firstAnchor?.Draw(canvas, firstAnchor == SelectedAnchor);
            }

            if (secondAnchor != null)
            {
                secondAnchor?.Draw(canvas, secondAnchor == SelectedAnchor);
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                line.X1 = firstAnchor.positionX;
                line.Y1 = firstAnchor.positionY;
                line.X2 = secondAnchor.positionX;
                line.Y2 = secondAnchor.positionY;
                // The line sits at -1, above the label at -2.
                Panel.SetZIndex(line, -1);
                // WPF does not allow the same element to be added to a panel twice, so the line is
                // added only on the first draw.
                if (!canvas.Children.Contains(line))
                {
                    canvas.Children.Add(line);
                }
            }
            // Runs even with one anchor or none, in which case CalcLength returns 0 and the label
            // reads 0mm.
            DrawResult(canvas);


        }

        /// <summary>
        /// Skips drawing until the group has given this measure a result rectangle.
        /// </summary>
        public virtual void DrawResult(Canvas canvas)
        {
            if (resultRect == null)
            {
                return;
            }
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            // This label uses a full-width colon, unlike the GS and HC labels.
            measureInfo.Content = MeasureNameInfoName + "：" + FormatDouble(CalcLength()) + "mm";
            // ActualHeight is from the last layout pass, so a changed label height reaches the
            // group's stacking on a later draw.
            Height = measureInfo.ActualHeight;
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
        /// Hooked to both anchors, so each one converts its scan location to screen pixels through
        /// GetScreenPoint.
        /// </summary>
        private (double, double) FirstAnchor_Convert2ScreenPointHandler(Anchor anchor)
        {
            USPoint pt = GetScreenPoint(anchor);
            return (pt.X, pt.Y);
        }

        /// <summary>
        /// Takes scan-converted coordinates directly, for example when rebuilding a saved measure.
        /// Calls after the second anchor add nothing.
        /// </summary>
        public override void AddAnchor(double dscx, double dscy, string areaIndex)
        {
            // The values are stored as they are, and the area is always recorded as "0", whatever
            // areaIndex holds.
            Point point = new Point(dscx, dscy);
            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType)
                {
                    Location = new AnchorLocation(point.X, point.Y, "0")
                };
                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_Convert2ScreenPointHandler;

                // With no selected anchor, SetPosition does nothing until HitTest selects one
                // again.
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType)
                {
                    Location = new AnchorLocation(point.X, point.Y, "0")
                };  //2个加载的锚点
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_Convert2ScreenPointHandler;

                SelectedAnchor = null;
            }

            // Once both ends exist, the drag preview rectangle is hidden and taken off the canvas.
            if (firstAnchor != null && secondAnchor != null)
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
        /// Screen-point version: the location is mapped back into scan coordinates so the anchor
        /// survives resizing.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex)
        {
            double positionX = point.X;
            double positionY = point.Y;

            // Computed before the slot check, so a third call maps the point and then discards it.
            AnchorLocation location = GetAnchorLocation(positionX, positionY);
            if (firstAnchor == null)
            {
                // Keeps both the screen position it was placed at and the scan location that later
                // draws map from.
                firstAnchor = new Anchor(positionX, positionY, anchorType)
                {
                    Location = location
                };
                firstAnchor.Convert2ScreenPointHandler += FirstAnchor_Convert2ScreenPointHandler;
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(positionX, positionY, anchorType)
                {
                    Location = location
                };  //2个加载的锚点
                secondAnchor.Convert2ScreenPointHandler += FirstAnchor_Convert2ScreenPointHandler;
                SelectedAnchor = null;
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
            }

        }

        public override bool IsCreateYet()
        {
            if (firstAnchor != null && secondAnchor != null)
            {
                return true;
            }
            return false;
        }

        public override void SetPosition(double pxX, double pxY)
        {
            if (SelectedAnchor != null)
            {
                // Stored in scan coordinates, so a dragged anchor keeps its image position after
                // the canvas is resized.
                SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
            }
        }


        protected AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation location = new AnchorLocation();
            // reDscMap inverts dscMap, turning canvas pixels back into scan coordinates.
            SCPoint p = CurrentSpirit.reDscMap(new SCPoint(pxX, pxY));
            location.DscX = p.x;
            location.DscY = p.y;
            // Always area "0", the only area GetScreenPoint maps back to screen.
            location.AreaIndex = "0";
            return location;
        }


        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;

            // Second anchor before first, so where the two ends overlap the one placed last is
            // grabbed.
            if (secondAnchor != null)
            {
                SelectedAnchor = secondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (firstAnchor != null)
            {
                SelectedAnchor = firstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }


            // Clears the selection state on a full miss so a later drag cannot move a stale
            // anchor.
            resultSelected = false;
            SelectedAnchor = null;
            resultSelected = false;

            return null;
        }

        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Only anchors already placed receive the new bitmap; call this again after adding an
        /// anchor.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (firstAnchor != null)
            {
                firstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (secondAnchor != null)
            {
                secondAnchor.AnchorBitmap = AnchorBitmap;
            }

        }

        /// <summary>
        /// Distance comes from the anchors' screen positions times mmPerPixel. It also updates
        /// scale, which HC reads later. With one anchor or none it returns 0.
        /// </summary>
        protected double CalcLength()
        {
            double distance = 0;
            scale = CurrentSpirit.mmPerPixel();
            if (firstAnchor != null && secondAnchor != null)
            {
                // For example, anchors at (0,0) and (30,40) are 50 px apart, and at 0.2 mm per
                // pixel that is 10 mm.
                double ex = firstAnchor.positionX - secondAnchor.positionX;
                double ey = firstAnchor.positionY - secondAnchor.positionY;
                distance = Math.Sqrt(ex * ex + ey * ey) * scale;//scale-距离标尺
            }

            return distance;
        }

        /// <summary>
        /// GetTraceMeasure in the group skips this measure.
        /// </summary>
        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Walks backwards so removals do not skip children; it keeps index 0 and every Grid, and
        /// removes every other child, not only this measure's line and label.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }
    }
}
