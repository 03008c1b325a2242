/*
 * Measures the straight-line length between two anchors on a side-by-side dual image. Anchors keep
 * scan-converted coordinates plus an area index, "0" for left and "1" for right, rather than
 * screen pixels. Each anchor's Convert2ScreenPointHandler maps back to the screen through
 * GetScreenPoint, and GetAnchorLocation does the reverse for clicks and drags. Draw stores the
 * canvas in CurrentMeasureCanvas; both conversions read its width to split the halves. DrawResult
 * takes mm-per-pixel from the side holding both anchors and multiplies the pixel distance by it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using OldUSKit.USDSC;
using ScanConversion.ScanConversionPackage;
using USModels;
using TorriLin.OldUSKit;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    public class USMeasureBBLength : USMeasure
    {
        /// <summary>
        /// These anchors stay null until placed. AddAnchor fills firstAnchor before secondAnchor.
        /// </summary>
        public Anchor firstAnchor;
        public Anchor secondAnchor;
        protected string MeasureNameInfoName;



        /// <summary>
        /// Every read fetches the spirit for LImage from the shared studio, stores it on the image
        /// and sets its destination to half the canvas width minus 8 by the full height. Example:
        /// 1000×600 gives 492×600. It dereferences currentBBImage, so CurrentRawImage must be an
        /// SUSBBImage.
        /// </summary>
        public SCSpirit LSpirit
        {
            get
            {

                currentBBImage.LSpirit = USDscStudio.sharedInstance().GetSpirit(currentBBImage.LImage);
                currentBBImage.LSpirit?.setDestSize(CurrentCanvasWidth / 2 - 8, CurrentCanvasHeight);
                return currentBBImage.LSpirit;
            }
        }

        /// <summary>
        /// Right-side counterpart of LSpirit. Callers check the result for null before using it.
        /// </summary>
        public SCSpirit RSpirit
        {
            get
            {
                currentBBImage.RSpirit = USDscStudio.sharedInstance().GetSpirit(currentBBImage.RImage);
                currentBBImage.RSpirit?.setDestSize(CurrentCanvasWidth / 2 - 8, CurrentCanvasHeight);
                return currentBBImage.RSpirit;
            }
        }

        /// <summary>
        /// CurrentRawImage cast to SUSBBImage, or null when it is any other type.
        /// </summary>
        public SUSBBImage currentBBImage
        {
            get
            {
                SUSBBImage current = CurrentRawImage as SUSBBImage;
                if (current != null)
                {
                    return current;
                }
                return null;

            }
        }

        /// <summary>
        /// The segment is reused across Draw calls and added to the canvas only once.
        /// </summary>
        public Line line = new Line();

        public USMeasureBBLength(string Meas_info_LENGTH)
        {
            MeasureNameInfoName = Meas_info_LENGTH;
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);

        }


        /// <summary>
        /// Anchors is rebuilt on every call. Anchors not yet placed appear as null entries.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(firstAnchor);
            Anchors.Add(secondAnchor);
            return Anchors;
        }

        /// <summary>
        /// Length in mm from the last DrawResult. It is 0 before the first draw.
        /// </summary>
        public double Result
        {
            get { return result; }
        }

        private double result;


        /// <summary>
        /// The canvas is stored first, because the anchors' screen conversion and GetAnchorLocation
        /// read its width.
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            CurrentMeasureCanvas = canvas;
            if (firstAnchor != null)
            {
                firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
            }
            if (secondAnchor != null)
            {
                secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
            }

            if (firstAnchor != null && secondAnchor != null)
            {
                line.X1 = firstAnchor.positionX;
                line.Y1 = firstAnchor.positionY;
                line.X2 = secondAnchor.positionX;
                line.Y2 = secondAnchor.positionY;
                Panel.SetZIndex(line, -1);
                line.Stroke = Brushes.Red;
                line.StrokeThickness = 2;
                if (!canvas.Children.Contains(line))
                {
                    canvas.Children.Add(line);
                }
            }

            DrawResult(canvas);

        }

        /// <summary>
        /// Area "0" maps through LSpirit unshifted. Any other area maps through RSpirit and is
        /// shifted right by half the canvas width. Example: on a 1000-wide canvas, a right point
        /// mapping to (120,80) becomes (620,80). With no RSpirit the point stays (0,0).
        /// </summary>
        private USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint pt = new USPoint();

            double offsetX, offsetY;
            offsetX = 0;
            offsetY = 0;
            if (anchor.Location.AreaIndex == "0")
            {
                offsetX = 0;
                var p = LSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);

                pt.X = p.x;
                pt.Y = p.y;
            }
            else
            {
                if (RSpirit != null)
                {
                    var p = RSpirit?.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);
                    pt.X = p.x;
                    pt.Y = p.y;
                    offsetX = CurrentMeasureCanvas.ActualWidth / 2;
                }
            }
            pt.X += offsetX;
            pt.Y += offsetY;
            return pt;
        }

        /// <summary>
        /// x at or below half width maps through the left spirit with area "0". Otherwise it is
        /// shifted back by half width and mapped through the right spirit with area "1". Example:
        /// on a 1000-wide canvas, a click at 620 maps (120,y) as area "1". Without a right spirit
        /// the unshifted point falls back to the left side.
        /// </summary>
        private AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation loc = new AnchorLocation();
            var halfWidth = CurrentMeasureCanvas.ActualWidth / 2;
            if (pxX <= halfWidth)
            {
                SCPoint p = LSpirit.reDscMap(new SCPoint(pxX, pxY));
                loc.DscX = p.x;
                loc.DscY = p.y;
                loc.AreaIndex = "0";

            }
            else
            {
                loc.AreaIndex = "1";
                if (RSpirit != null)
                {
                    var p = RSpirit?.reDscMap(new SCPoint(pxX - halfWidth, pxY));
                    loc.DscX = p.x;
                    loc.DscY = p.y;
                    loc.AreaIndex = "1";
                }
                else
                {
                    var p = LSpirit?.reDscMap(new SCPoint(pxX, pxY));
                    loc.DscX = p.x;
                    loc.DscY = p.y;
                    loc.AreaIndex = "0";
                }
            }
            return loc;
        }

        /// <summary>
        /// Dragging replaces the selected anchor's whole location, so crossing the midline moves it
        /// to the other side. Does nothing when no anchor is selected.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (SelectedAnchor != null)
            {
                SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
            }
        }

        /// <summary>
        /// Returns -1 unless both anchors lie strictly on the same side and that side's image
        /// exists. The left side uses LSpirit.mmPerPixel(). The right side uses RSpirit's value
        /// only when RSpirit exists, otherwise it stays -1.
        /// </summary>
        public double CalculateNewScale(Canvas canvas)
        {
            double newScale = -1;
            if (firstAnchor != null && secondAnchor != null)
            {
                double x1, x2, y1, y2;
                x1 = firstAnchor.positionX;
                y1 = firstAnchor.positionY;
                x2 = secondAnchor.positionX;
                y2 = secondAnchor.positionY;

                float height = (float)canvas.ActualHeight;
                float width = (float)canvas.ActualWidth;
                if (x1 < width / 2 && x2 < width / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage bBImage = CurrentRawImage as SUSBBImage;
                        if (bBImage != null && bBImage.LImage != null)
                        {
                            EVRELIORawImage item = bBImage.LImage;
                            // Whichever branch runs, the same spirit's mm-per-pixel is used.
                            if (item is SUSBMImage || item is SUSPWExImage || item is SUSPWImage)
                            {
                                newScale = LSpirit.mmPerPixel();
                            }
                            else
                            {
                                newScale = LSpirit.mmPerPixel();
                            }
                        }
                    }
                }
                else if (x1 > width / 2 && x2 > width / 2)
                {
                    if (CurrentRawImage != null)
                    {
                        SUSBBImage bBImage = CurrentRawImage as SUSBBImage;
                        if (bBImage != null && bBImage.RImage != null)
                        {
                            EVRELIORawImage item = bBImage.RImage;
                            if (item is SUSBMImage || item is SUSPWExImage || item is SUSPWImage)
                            {
                                if (RSpirit != null)
                                {
                                    newScale = RSpirit.mmPerPixel();
                                }
                            }
                            else
                            {
                                if (RSpirit != null)
                                {
                                    newScale = RSpirit.mmPerPixel();
                                }
                            }
                        }
                    }
                }
            }
            return newScale;
        }

        public virtual void DrawResult(Canvas canvas)
        {
            // Unlike the residual-volume measure, this scale stays local and is not written to the
            // inherited scale field.
            double newScale = -1;

            newScale = CalculateNewScale(canvas);
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            // Example: anchors 300 px apart at scale 0.2 give 60.0 mm.
            result = CalcLength(newScale);
            // result <= 0 covers a missing anchor (0), coincident anchors (0) and mixed sides
            // (negative, from scale -1). All of these show "--".
            if (result <= 0)
            {
                measureInfo.Content = MeasureNameInfoName + "：--";
            }
            else
            {
                measureInfo.Content = MeasureNameInfoName + "：" + result.ToString("0.0mm");
            }

            Height = measureInfo.ActualHeight; // 为了hittest方便，没有重写height地方，这里暂时用这种奇怪的写法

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


            // This read is not guarded, so AnchorBitmap must be set before drawing.
            measureInfo.AnchorImage = AnchorBitmap.Source;


            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// Attached to both anchors. It returns the screen pixel position of whichever anchor it is
        /// given.
        /// </summary>
        private (double, double) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            var pxPoint = GetScreenPoint(anchor);
            return (pxPoint.X, pxPoint.Y);
        }

        /// <summary>
        /// Places an anchor straight from scan-converted coordinates and the given area index. It
        /// needs no pixel conversion or canvas width.
        /// </summary>
        public override void AddAnchor(double dscX, double dscY, string areaIndex)
        {
            Point dscPoint = new Point(dscX, dscY);

            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType)
                {
                    Location = new AnchorLocation()
                    {
                        DscX = dscPoint.X,
                        DscY = dscPoint.Y,
                        AreaIndex = areaIndex
                    }
                };
                // The handler is what lets the anchor report its screen position from its stored
                // location.
                firstAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(FirstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType)
                {
                    Location = new AnchorLocation()
                    {
                        DscX = dscPoint.X,
                        DscY = dscPoint.Y,
                        AreaIndex = areaIndex
                    }
                };
                secondAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(FirstAnchor_convert2NoPixelHandler);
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

        /// <summary>
        /// The area index comes from GetAnchorLocation, not from the areaIndex argument, so
        /// CurrentMeasureCanvas must already be set.
        /// </summary>
        public override void AddAnchor(System.Windows.Point pxPoint, string areaIndex)
        {
            AnchorLocation loc = GetAnchorLocation(pxPoint.X, pxPoint.Y);

            if (firstAnchor == null)
            {
                firstAnchor = new Anchor(anchorType)
                {
                    Location = loc
                };
                firstAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(FirstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }
            else if (secondAnchor == null)
            {
                secondAnchor = new Anchor(anchorType)
                {
                    Location = loc
                };
                secondAnchor.Convert2ScreenPointHandler += new Convert2NoPixelCoordinateDelegte(FirstAnchor_convert2NoPixelHandler);
                SelectedAnchor = null;
            }

            // Once both anchors exist, the active rectangle is zeroed and removed from the canvas.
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

        /// <summary>
        /// Hits are tried in order: label, second anchor, first anchor, then the result area. Each
        /// anchor test writes SelectedAnchor, so a miss clears it.
        /// </summary>
        public override USMark HitTest(System.Windows.Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth)
            && point.Y > Canvas.GetTop(measureInfo) && point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
            {
                IsHitlabel = true;
                return this;
            }
            // The label highlight is cleared as soon as the pointer is outside the label.
            IsHitlabel = false;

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

            resultSelected = false;
            SelectedAnchor = null;

            // result避免传参依赖，此处校验和resultSelected反向绑定
            resultSelected = false;
            return null;
        }

        /// <summary>
        /// Clears all three selection states for the next draw.
        /// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// The base class prepares AnchorBitmap, which is then shared by each placed anchor.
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
        /// Euclidean pixel distance times newScale, narrowed to float. Returns 0 if either anchor
        /// is missing, and a negative value when newScale is -1.
        /// </summary>
        protected float CalcLength(double newScale)
        {
            float length = 0;
            if (firstAnchor != null && secondAnchor != null)
            {
                double x = firstAnchor.positionX - secondAnchor.positionX;
                double y = firstAnchor.positionY - secondAnchor.positionY;
                length = (float)(Math.Sqrt(x * x + y * y) * newScale);
            }
            return length;
        }

        /// <summary>
        /// Reports this measure as not a trace type.
        /// </summary>
        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Every child after index 0 is removed except Grids (the viewer's own controls).
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // The loop runs backwards so each removal does not shift children not yet visited. It
            // stops before index 0.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                // 第一个是视图
                if (!(canvas.Children[i] is System.Windows.Controls.Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }
    }
}
