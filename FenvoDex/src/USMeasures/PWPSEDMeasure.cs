/*
 * Keeps one draggable measurement anchor for the ultrasound viewer and places its 30×30 image on a
 * WPF Canvas. AnchorLocation stores a point in normalized display coordinates plus an area index.
 * Either coordinate holding double.MinValue means the point is not yet placed. Anchor turns that
 * location into screen pixels on demand through its Convert2ScreenPointHandler and clamps the
 * result with the optional LimitPositioX and LimitPositioY functions set by the owning measure. It
 * keeps the pixel values in positionx and positiony, which HitTest and Draw both read, so hit
 * testing and drawing follow the current location and limits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using global::USMeasures;
using USModels;


namespace FenvoDex.USMeasures
{
    public class AnchorLocation
    {
        /// <summary>
        /// double.MinValue marks the coordinate as unset; Anchor.positionX and positionY skip the
        /// screen conversion while either coordinate still holds it.
        /// </summary>
        double dscX = double.MinValue;

        public double DscX
        {
            get { return dscX; }
            set { dscX = value; }
        }

        double dscY = double.MinValue;

        public double DscY
        {
            get { return dscY; }
            set { dscY = value; }
        }

        /// <summary>
        /// Area index "0" or "1" selects which half of the display the coordinates are relative to,
        /// as read by the owning measure's conversion.
        /// </summary>
        string areaIndex = "0";

        public string AreaIndex
        {
            get { return areaIndex; }
            set { areaIndex = value; }
        }

        public AnchorLocation()
        { }

        public AnchorLocation(double dscx, double dscy, string areaindex)
        {
            DscX = dscx;
            DscY = dscy;
            AreaIndex = areaindex;
        }
    }
    public class Anchor
    {
        /// <summary>
        /// 操作锚点的类。
        /// </summary>
        #region Constants
        public const int ANCHOR_TYPE0 = 0;

        public const int ANCHOR_TYPE1 = 1;

        public const int ANCHOR_TYPE2 = 2;

        public const int ANCHOR_TYPE3 = 3;

        public const int ANCHOR_TYPE4 = 4;

        /// <summary>
        /// Both the unselected and selected images are created at this size, Draw resets the
        /// element to it, and HitTest uses half the width as its hit radius.
        /// </summary>
        public const int anchorimageWidth = 30;

        public const int anchorimageHeight = 30;

        AnchorLocation location = new AnchorLocation();

        /// <summary>
        /// Supplies screen coordinates for Location; with no handler attached the positions are
        /// just the values last assigned.
        /// </summary>
        public event Convert2NoPixelCoordinateDelegte Convert2ScreenPointHandler;

        public AnchorLocation Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// These flags let one conversion serve a read of positionX followed by positionY: the
        /// getter that converts clears the other getter's flag, and each getter sets its own flag
        /// back to true after reading.
        /// </summary>
        bool needUpdatePositionx = true;
        bool needUpdatePositiony = true;

        /// <summary>
        /// Gets or sets the X coordinate of the current anchor.
        /// </summary>
        public double positionX
        {
            get
            {
                // Converts only when the handler exists, both DSC coordinates are set, and a
                // preceding positionY read did not already convert; both coordinates are written
                // through their setters so the limits apply to them.
                if (Convert2ScreenPointHandler != null && location.DscX != double.MinValue && location.DscY != double.MinValue && needUpdatePositionx)
                {
                    (double X, double Y)? screenPoint = Convert2ScreenPointHandler?.Invoke(this);
                    positionX = screenPoint.Value.X;
                    positionY = screenPoint.Value.Y;
                    needUpdatePositiony = false;
                }
                needUpdatePositionx = true;
                // Limits are applied again on every read, so a position assigned before the limit
                // functions were attached is clamped once they are.
                if (LimitPositioX != null)
                {
                    positionx = LimitPositioX(positionx);
                }
                return positionx;
            }
            set
            {
                if (LimitPositioX != null)
                {
                    positionx = LimitPositioX(value);
                }
                else
                {
                    positionx = value;
                }
            }
        }

        /// <summary>
        /// Attached by the owning measure to clamp X into its valid area; null means no clamping.
        /// </summary>
        internal System.Func<double, double> LimitPositioX;

        double positionx;

        /// <summary>
        /// Gets or sets the Y coordinate of the current anchor.
        /// </summary>
        public double positionY
        {
            get
            {
                // Mirror of positionX. Reading X then Y converts once: the X getter converts and
                // clears needUpdatePositiony, this getter skips the conversion and sets the flag
                // back to true.
                if (Convert2ScreenPointHandler!=null && location.DscX != double.MinValue && location.DscY != double.MinValue && needUpdatePositiony)
                {
                    (double X, double Y)? screenPoint = Convert2ScreenPointHandler?.Invoke(this);
                    positionX = screenPoint.Value.X;
                    positionY = screenPoint.Value.Y;
                    needUpdatePositionx = false;
                }
                needUpdatePositiony = true;
                if (LimitPositioY != null)
                {
                    positiony = LimitPositioY(positiony);
                }
                return positiony;
            }
            set
            {
                if (LimitPositioY != null)
                {
                    positiony = LimitPositioY(value);
                }
                else
                {
                    positiony = value;
                }
            }
        }

        /// <summary>
        /// Attached by the owning measure to clamp Y; null means no clamping.
        /// </summary>
        internal System.Func<double, double> LimitPositioY;

        double positiony;

        int anchorType;

        Image anchorBitmap;

        BitmapImage AnchorbitmapImage;

        Image _selectedAnchorBitmap;

        /// <summary>
        /// 此锚点的bitmap对象。
        /// </summary>
        public Image AnchorBitmap
        {
            get
            {
                // Created lazily from the unselected image for this anchor type, so anchorType
                // must be set before the first read; a later change of anchorType does not rebuild
                // it.
                if (anchorBitmap == null)
                {
                    BitmapImage anchorBitmapData = new BitmapImage();
                    anchorBitmapData = USViewerTools.GetAnchorBitmap(anchorType, false);
                    Image _AnchorBitmap = new Image
                    {
                        Source = anchorBitmapData,
                        Width = anchorimageWidth,
                        Height = anchorimageHeight,
                    };
                    anchorBitmap = _AnchorBitmap;
                }
                return anchorBitmap;
            }
            set
            {
                anchorBitmap = value;
            }
        }

        public Image SelectedAnchorBitmap
        {
            get
            {
                // Only its Source is used: Draw copies it onto AnchorBitmap, so a single Image
                // element stays on the canvas in both states.
                if (_selectedAnchorBitmap == null)
                {
                    BitmapImage anchorBitmapData = new BitmapImage();
                    anchorBitmapData = USViewerTools.GetAnchorBitmap(anchorType, true);
                    Image _AnchorBitmap = new Image
                    {
                        Source = anchorBitmapData,
                        Width = anchorimageWidth,
                        Height = anchorimageHeight,
                    };
                    _selectedAnchorBitmap = _AnchorBitmap;
                }
                return _selectedAnchorBitmap;
            }
            set
            {
                _selectedAnchorBitmap = value;
            }
        }

        #endregion

        public Anchor()
        { }

        /// <summary>
        /// Constructor that takes the anchor type.
        /// </summary>
        public Anchor(int anchorType)
        {
            this.anchorType = anchorType;
        }

        /// <summary>
        /// Positions are assigned before any limit or handler can be attached, so they are stored
        /// unclamped.
        /// </summary>
        public Anchor(double pixelX, double pixelY, int anchorType)
        {
            positionX = pixelX;
            positionY = pixelY;
            this.anchorType = anchorType;
        }

        public Anchor HitTest(Point point)
        {
            // Reading positionX and positionY here may trigger the screen conversion and clamping.
            // The hit area is a square: with the 30-pixel image the radius is 15, so a point at
            // (110, 100) hits an anchor at (100, 100) while (115, 100) does not, because the
            // comparison is strict.
            double absX = System.Math.Abs(point.X - positionX);
            double absY = point.Y - positionY;
            absY = System.Math.Abs(absY);
            int hitRadius = 15;
            if (AnchorBitmap != null)
            {
                hitRadius = (int)AnchorBitmap.Width / 2;
            }
            if (absX < hitRadius && absY < hitRadius)
            {
                return this;
            }
            return null;
        }
        /// <summary>
        /// 通过绑定Canvas.Left,Canvas.Top，将此锚点放置到Canvas中。
        /// </summary>
        public void Draw(Canvas canvas, bool selected)
        {
            if (canvas == null)
            {
                return;
            }
            // The first call caches the unselected Source, because selecting swaps
            // AnchorBitmap.Source to the selected image and deselecting must put the original
            // back.
            if (AnchorbitmapImage == null)
            {
                AnchorbitmapImage = (BitmapImage)AnchorBitmap.Source;
            }
            AnchorBitmap.Width = anchorimageWidth;
            AnchorBitmap.Height = anchorimageHeight;
            if (selected)
            {
                AnchorBitmap.Source = SelectedAnchorBitmap.Source;
                AnchorBitmap.Cursor = Cursors.Hand;
            }
            else
            {
                AnchorBitmap.Cursor = Cursors.Hand;
                AnchorBitmap.Source = AnchorbitmapImage;
            }
            // Offsetting by half the size centres the image on the anchor: an anchor at (100, 80)
            // puts the 30×30 image's top-left corner at (85, 65).
            Canvas.SetLeft(AnchorBitmap, positionX - AnchorBitmap.Width / 2);
            Canvas.SetTop(AnchorBitmap, positionY - AnchorBitmap.Height / 2);
            // Adding only when absent lets Draw run on every redraw without duplicating the
            // element.
            if (!canvas.Children.Contains(AnchorBitmap))
                canvas.Children.Add(AnchorBitmap);
        }
        /// <summary>
        /// 重写DrawtoCanvas方法，不再绑定Canvas.Left和Canvas.Top，而使用指定的USPoint对象。
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="selected"></param>
        /// <param name="sCPoint"></param>
        public void Draw(Canvas canvas, bool selected, USPoint sCPoint)
        {
            // Same steps as the other overload, except the centre comes from sCPoint instead of
            // positionX and positionY, so no conversion or limit runs, and canvas is not checked
            // for null.
            if (AnchorbitmapImage == null)
            {
                AnchorbitmapImage = (BitmapImage)AnchorBitmap.Source;
            }
            AnchorBitmap.Width = anchorimageWidth;
            AnchorBitmap.Height = anchorimageHeight;
            if (selected)
            {
                AnchorBitmap.Source = SelectedAnchorBitmap.Source;
                AnchorBitmap.Cursor = Cursors.Hand;
            }
            else
            {
                AnchorBitmap.Cursor = Cursors.Hand;
                AnchorBitmap.Source = AnchorbitmapImage;
            }
            Canvas.SetLeft(AnchorBitmap, sCPoint.X - AnchorBitmap.Width / 2);
            Canvas.SetTop(AnchorBitmap, sCPoint.Y - AnchorBitmap.Height / 2);
            if (!canvas.Children.Contains(AnchorBitmap))
                canvas.Children.Add(AnchorBitmap);
        }
    }
}
