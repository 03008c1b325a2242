/*
 * Places a single anchor with an editable text label on an image canvas, and keeps the anchor's
 * position in image coordinates (DscX/DscY) rather than screen pixels. AddAnchor turns a click
 * into an AnchorLocation through CurrentSpirit.reDscMap. The anchor later asks for its screen
 * position through Convert2ScreenPointHandler, which maps back with dscMap. Both directions use a
 * spirit sized to the current canvas, so the anchor follows the image when the canvas changes
 * size. HitTest checks the label first, then the anchor, then the result area, and the selection
 * it records drives SetPosition and Deselect.
 */
using System;
using System.Windows.Controls;
using ScanConversion.ScanConversionPackage;
using FenvoDex.USMeasures;
using System.Windows;
using System.Windows.Media;
using USModels;
using OldUSKit.USDSC;

namespace FenvoDex.wirelessusg3.USArrowMeasures
{
    public class USArrowAnnotate : USArrow
    {
        public string MeasureName = "USArrowAnnotate";
        public USArrowAnnotate()
        {
            // AddAnchor passes this type to each Anchor it creates.
            this.AnchorType = (int)_AnchorType.箭头;
        }

        /// <summary>
        /// A fresh spirit is fetched for the current raw image on every access, and its destination
        /// size is set to the canvas size each time. Every screen-to-image conversion therefore
        /// uses the canvas dimensions at the moment of the call.
        /// </summary>
        public SCSpirit CurrentSpirit
        {
            get
            {
                SCSpirit spirit = OldUSKit.USDSC.USDscStudio.sharedInstance().GetSpirit(this.CurrentRawImage);
                spirit.setDestSize(this.CurrentCanvasWidth, this.CurrentCanvasHeight);
                return spirit;
            }
        }
        public Anchor FirstAnchor { get; set; }

        public override void Draw(Canvas canvas, object obj = null)
        {
            this.CurrentMeasureCanvas = canvas;
            if (FirstAnchor != null)
            {
                // The label is added once its anchor is placed and kept across redraws; a second
                // Add of the same element would throw in WPF.
                if (!canvas.Children.Contains(AnnotateEdit))
                {
                    canvas.Children.Add(AnnotateEdit);
                }
                FirstAnchor.Draw(canvas, FirstAnchor == SelectedAnchor);

                // The label sits 12 px right of and 27 px above the anchor. An anchor at (100,
                // 200) puts the label's top-left corner at (112, 173).
                Canvas.SetLeft(AnnotateEdit, FirstAnchor.positionX + 12);
                Canvas.SetTop(AnnotateEdit, FirstAnchor.positionY - 27);
            }
            this.DrawResult(canvas);
        }


        /// <summary>
        /// This is subscribed to the anchor's Convert2ScreenPointHandler in both AddAnchor
        /// overloads, so the anchor gets its screen coordinates from this class.
        /// </summary>
        private (double x, double y) FirstAnchor_convert2ScreenPointHandler(Anchor anchor)
        {
            USPoint point = this.GetScreenPoint(anchor);
            return (point.X, point.Y);
        }

        private USPoint GetScreenPoint(Anchor anchor)
        {
            USPoint point;
            point = new USPoint();
            double areaLeftOffset = 0;

            double topOffset = 0;

            // Only area "0" is mapped through dscMap. GetAnchorLocation and both AddAnchor
            // overloads always store "0".
            if (anchor.Location.AreaIndex == "0")
            {

                areaLeftOffset = 0;
                SCPoint scPoint = this.CurrentSpirit.dscMap(new SCPoint
                {
                    x = anchor.Location.DscX,
                    y = anchor.Location.DscY
                }, 0);
                point.X = scPoint.x;
                point.Y = scPoint.y;

            }
            point.X = point.X + areaLeftOffset;
            point.Y = point.Y + topOffset;

            return point;
        }

        public void DrawResult(Canvas canvas)
        {
            if (this.FirstAnchor == null)
            {
                return;
            }
        }

        public override USMark HitTest(Point point)
        {
            this.SelectedAnchor = null;

            // The test uses strict inequalities against the label's current Canvas position and
            // its rendered size. A click exactly on the label's edge does not count as a hit.
            if (point.X > Canvas.GetLeft(AnnotateEdit) && point.X < (Canvas.GetLeft(AnnotateEdit) + AnnotateEdit.ActualWidth) &&
                point.Y > Canvas.GetTop(AnnotateEdit) && point.Y < (Canvas.GetTop(AnnotateEdit) + AnnotateEdit.ActualHeight))
            {
                // 命中ICON
                AnnotateEdit.SetTxtForeground(Brushes.White);
                AnnotateEdit.Focusable = true;
                AnnotateEdit.IsEnabled = true;
                AnnotateEdit.btnClose.Visibility = Visibility.Visible;
                IsHitlabel = true;
                AnnotateEdit.txtAnnotate.Focus();
                return this;
            }
            // Any miss on the label locks the text box again before the anchor and result tests
            // run.
            AnnotateEdit.IsEnabled = false;
            AnnotateEdit.Focusable = false;
            AnnotateEdit.btnClose.Visibility = Visibility.Hidden;
            IsHitlabel = false;

            if (this.FirstAnchor != null)
            {
                // Selecting the anchor here is what lets a later SetPosition move it.
                this.SelectedAnchor = this.FirstAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }
            if (this.ResultHitTest(point))
            {
                this.resultSelected = true;
                return this;
            }
            this.resultSelected = false;
            this.SelectedAnchor = null;
            this.resultSelected = false;
            return null;
        }

        public void setString(string str)
        {
            AnnotateEdit.Text = str;
        }

        /// <summary>
        /// Moves only the selected anchor. With nothing selected, the call has no effect. The pixel
        /// position is converted to image coordinates, so the anchor stays on the same image point
        /// across canvas resizes.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (this.SelectedAnchor != null)
            {
                SelectedAnchor.Location = this.GetAnchorLocation(pxX, pxY);
            }
        }


        /// <summary>
        /// This is the inverse of GetScreenPoint. reDscMap turns canvas pixels into image
        /// coordinates, and the area is fixed at "0" so that GetScreenPoint will map it back.
        /// </summary>
        protected AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {
            AnchorLocation anchorLocation = new AnchorLocation();
            SCPoint scPoint = this.CurrentSpirit.reDscMap(new SCPoint
            {
                x = (double)pxX,
                y = (double)pxY
            });
            anchorLocation.DscX = scPoint.x;
            anchorLocation.DscY = scPoint.y;
            anchorLocation.AreaIndex = "0";
            return anchorLocation;
        }

        public override void AddAnchor(Point point)
        {
            double x = point.X;
            double y = point.Y;
            AnchorLocation anchorLocation = this.GetAnchorLocation(x, y);

            // Only the first call creates the anchor. Later calls keep the existing anchor and
            // only reset the rectangle below.
            if (this.FirstAnchor == null)
            {
                // The anchor keeps both the raw click pixels and the converted image location.
                this.FirstAnchor = new Anchor(x, y, AnchorType)
                {
                    Location = anchorLocation
                };
                this.FirstAnchor.Convert2ScreenPointHandler += this.FirstAnchor_convert2ScreenPointHandler;
                this.SelectedAnchor = null;
            }

            if (this.FirstAnchor != null)
            {
                // The rectangle is collapsed and taken off the canvas once an anchor exists.
                // Contains is checked first so that it is removed only if it was added.
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (this.CurrentMeasureCanvas != null)
                {
                    if (this.CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                    {
                        this.CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                    }
                }
            }
        }
        public override void AddAnchor(double dscX, double dscY, string areaIndex = "0")
        {
            Point point = new Point(dscX, dscY);

            if (this.FirstAnchor == null)
            {
                // The coordinates are treated as image coordinates already and stored as given,
                // with no reDscMap conversion.
                this.FirstAnchor = new Anchor(AnchorType)
                {
                    Location = new AnchorLocation
                    {
                        DscX = point.X,
                        DscY = point.Y,
                        AreaIndex = "0",
                    }
                };
                this.FirstAnchor.Convert2ScreenPointHandler += this.FirstAnchor_convert2ScreenPointHandler;

            }
            if (this.FirstAnchor != null)
            {
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (this.CurrentMeasureCanvas != null)
                {
                    if (this.CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                    {
                        this.CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                    }
                }
            }
        }

        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (FirstAnchor != null)
            {
                // The bitmap that the base call assigns is copied onto the anchor so the anchor
                // draws with it.
                FirstAnchor.AnchorBitmap = AnchorBitmap;
            }
        }

        public override Anchor GetSelectedAnchor()
        {
            return SelectedAnchor;
        }

        public override bool IsTrace()
        {
            return false;
        }

        public override bool IsCreateYet()
        {
            // A single anchor is enough for this annotation to count as created.
            if (FirstAnchor != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the same three selection flags that HitTest sets.
        /// </summary>
        public override void Deselect()
        {
            this.IsHitlabel = false;
            this.SelectedAnchor = null;
            this.resultSelected = false;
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
    }
}
