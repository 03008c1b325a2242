/*
 * Biopsy keeps one shared biopsy guide state for every viewer that binds to it. At construction it
 * reads the guide's millimetre and degree values from the preferences. Each setter of those values
 * raises its change and calls Update, which turns them into pixel coordinates with the scan
 * converter's millimetres-per-pixel scale. StartAdjustBiopsy and StopAdjustBiopsy drive Adjust
 * from a 100 ms timer while a button is held. Each Adjust step clamps or wraps the value and
 * writes it back to the preferences. The flip setters do not recompute pixels; they only raise
 * UpdateViewer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using OldUSKit.USDSC;
using USModels;

namespace FenvoDex.Model
{
    /// <summary>
    /// The biopsy guide drawn over the B image. In plane: a line entering at InPlanePosition (mm
    /// from the image centre) tilted InPlaneAngle degrees from vertical. Out of plane: a circle of
    /// OutPlaneDSCRadius mm at OutPlaneLeftPosition (mm from the centre) and OutPlanePosition (mm
    /// deep from the probe face), with a line above and below it. Positions are kept in the preferences; the pixel
    /// values the viewers bind are worked out from the current scan converter's scale.
    /// </summary>
    public class Biopsy : INotifyPropertyChanged
    {
        private static Biopsy instance;

        /// <summary>
        /// Created on the first call; later calls return the same object, so every viewer sees the
        /// same guide.
        /// </summary>
        public static Biopsy GetInstance()
        {
            if (instance == null)
            {
                instance = new Biopsy();
            }
            return instance;
        }

        private static USPreferences Preferences => USPreferences.GetInstance();

        /// <summary>
        /// Each tick repeats the step for adjustKey, which StartAdjustBiopsy sets.
        /// </summary>
        private readonly DispatcherTimer adjustTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private string adjustKey;

        private Biopsy()
        {
            // When a key is absent, the defaults are an angle of -30 degrees, an in-plane position
            // of 0 mm, an out-of-plane depth of 20 mm, an offset of 0 mm and a radius of 3 mm. The
            // fields are set directly, so the pixel properties stay 0 until Update first runs.
            inPlaneAngle = Preferences.GetInt("BIOPSY_IN_PLANE_ANGLE", -30);
            inPlanePosition = Preferences.GetDouble("BIOPSY_IN_PLANE_POSITION", 0);
            outPlanePosition = Preferences.GetDouble("BIOPSY_OUT_PLANE_POSITION", 20);
            outPlaneLeftPosition = Preferences.GetDouble("BIOPSY_OUT_PLANE_LEFT_POSITION", 0);
            outPlaneDSCRadius = Preferences.GetDouble("BIOPSY_OUT_PLANE_RADIUS", 3);
            adjustTimer.Tick += (s, e) => Adjust(adjustKey);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The image flip changed: the viewers apply it to the image and the guide.
        /// </summary>
        public event Action UpdateViewer;

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool horizontalRevert;
        private bool verticalRevert;
        private Visibility inPlaneVisible = Visibility.Hidden;
        private Visibility outPlaneVisible = Visibility.Hidden;
        private Visibility inPlaneFivebuttonsVisible = Visibility.Hidden;
        private Visibility outPlaneSevenbuttonsVisible = Visibility.Hidden;
        private int inPlaneAngle;
        private double inPlanePosition;
        private double outPlanePosition;
        private double outPlaneLeftPosition;
        private double outPlaneDSCRadius;

        public bool HorizontalRevert
        {
            get => horizontalRevert;
            // A flip changes no stored position, so Update is not called; the viewers mirror the
            // drawing themselves.
            set { horizontalRevert = value; UpdateViewer?.Invoke(); }
        }

        public bool VerticalRevert
        {
            get => verticalRevert;
            set { verticalRevert = value; UpdateViewer?.Invoke(); }
        }

        public Visibility InPlaneVisible
        {
            get => inPlaneVisible;
            // Showing a guide recomputes it, so it matches the current depth and size.
            set { inPlaneVisible = value; RaisePropertyChanged(nameof(InPlaneVisible)); Update(); }
        }

        public Visibility OutPlaneVisible
        {
            get => outPlaneVisible;
            set { outPlaneVisible = value; RaisePropertyChanged(nameof(OutPlaneVisible)); Update(); }
        }

        public Visibility InPlaneFivebuttonsVisible
        {
            get => inPlaneFivebuttonsVisible;
            // The adjust buttons' visibility has no effect on geometry, so no Update follows.
            set { inPlaneFivebuttonsVisible = value; RaisePropertyChanged(nameof(InPlaneFivebuttonsVisible)); }
        }

        public Visibility OutPlaneSevenbuttonsVisible
        {
            get => outPlaneSevenbuttonsVisible;
            set { outPlaneSevenbuttonsVisible = value; RaisePropertyChanged(nameof(OutPlaneSevenbuttonsVisible)); }
        }

        /// <summary>
        /// Upper limit of the in-plane position; Adjust applies the lower limit of -60 itself.
        /// </summary>
        public double InPlaneMaxposition { get; } = 60;

        public int InPlaneAngle
        {
            get => inPlaneAngle;
            set { inPlaneAngle = value; RaisePropertyChanged(nameof(InPlaneAngle)); Update(); }
        }

        public double InPlanePosition
        {
            get => inPlanePosition;
            set { inPlanePosition = value; RaisePropertyChanged(nameof(InPlanePosition)); Update(); }
        }

        public double OutPlanePosition
        {
            get => outPlanePosition;
            set { outPlanePosition = value; RaisePropertyChanged(nameof(OutPlanePosition)); Update(); }
        }

        public double OutPlaneLeftPosition
        {
            get => outPlaneLeftPosition;
            set { outPlaneLeftPosition = value; RaisePropertyChanged(nameof(OutPlaneLeftPosition)); Update(); }
        }

        public double OutPlaneDSCRadius
        {
            get => outPlaneDSCRadius;
            set { outPlaneDSCRadius = value; RaisePropertyChanged(nameof(OutPlaneDSCRadius)); Update(); }
        }

        public double InPlaneX1 { get; private set; }
        public double InPlaneY1 { get; private set; }
        public double InPlaneX2 { get; private set; }
        public double InPlaneY2 { get; private set; }
        public double OutPlanePixelRadius { get; private set; }
        public double Left { get; private set; }
        public double Top { get; private set; }
        public double OutPlaneUpperX1 { get; private set; }
        public double OutPlaneUpperY1 { get; private set; }
        public double OutPlaneUpperX2 { get; private set; }
        public double OutPlaneUpperY2 { get; private set; }
        public double OutPlaneBottomX1 { get; private set; }
        public double OutPlaneBottomY1 { get; private set; }
        public double OutPlaneBottomX2 { get; private set; }
        public double OutPlaneBottomY2 { get; private set; }

        /// <summary>
        /// Works the guide out again in pixels of the current image (after a change of depth or
        /// size too).
        /// </summary>
        public void Update()
        {
            USDSCor dsc = USDSCor.GetInstance();
            // Without a latest frame, or with a zero or NaN scale, Update returns early. The
            // previous pixel values stay and no change is raised.
            double mmpp = dsc.LatestSpirit == null ? 0 : dsc.M_dbScalePixel;
            if (mmpp <= 0 || double.IsNaN(mmpp))
            {
                return;
            }
            double width = dsc.GetDestWidth();
            double height = dsc.GetDestHeight();
            // width + height is at least the image diagonal, so the far end of the in-plane line
            // lies outside the image at any angle.
            double length = width + height;
            double angle = inPlaneAngle * Math.PI / 180;
            // The guide starts at the probe face depth in pixels, not at row 0.
            double face = USScaleView.FaceDepth() / mmpp;
            InPlaneX1 = width / 2 + inPlanePosition / mmpp;
            InPlaneY1 = face;
            // A negative angle moves the far end toward larger x. For example, with width 400,
            // height 600, scale 0.1, position 0, face 0 and angle -30: X1 is 200, length is 1000,
            // X2 = 200 + 500 = 700 and Y2 ≈ 866.
            InPlaneX2 = InPlaneX1 - length * Math.Sin(angle);
            InPlaneY2 = face + length * Math.Cos(angle);

            // This is twice the radius in pixels, and it is used as the circle's full size because
            // Left and Top subtract half of it. For example, a radius of 3 mm at a scale of 0.1
            // gives 60 px, and Left is centerX - 30.
            OutPlanePixelRadius = 2 * outPlaneDSCRadius / mmpp;
            double centerX = width / 2 + outPlaneLeftPosition / mmpp;
            double centerY = face + outPlanePosition / mmpp;
            Left = centerX - OutPlanePixelRadius / 2;
            Top = centerY - OutPlanePixelRadius / 2;
            // Both lines are vertical through the circle centre. One runs from the image top to
            // the circle top, the other from the circle bottom to the image bottom, so the circle
            // is left unobstructed.
            OutPlaneUpperX1 = OutPlaneUpperX2 = OutPlaneBottomX1 = OutPlaneBottomX2 = centerX;
            OutPlaneUpperY1 = 0;
            OutPlaneUpperY2 = Top;
            OutPlaneBottomY1 = Top + OutPlanePixelRadius;
            OutPlaneBottomY2 = height;
            // Every derived value is announced, whether it changed or not.
            foreach (string name in new[] { nameof(InPlaneX1), nameof(InPlaneY1), nameof(InPlaneX2), nameof(InPlaneY2),
                nameof(OutPlanePixelRadius), nameof(Left), nameof(Top), nameof(OutPlaneUpperX1), nameof(OutPlaneUpperY1),
                nameof(OutPlaneUpperX2), nameof(OutPlaneUpperY2), nameof(OutPlaneBottomX1), nameof(OutPlaneBottomY1),
                nameof(OutPlaneBottomX2), nameof(OutPlaneBottomY2) })
            {
                RaisePropertyChanged(name);
            }
        }

        /// <summary>
        /// A biopsy button (named as in the viewers' XAML) is held: one step now, then one every
        /// 100 ms until StopAdjustBiopsy.
        /// </summary>
        public void StartAdjustBiopsy(string key)
        {
            adjustKey = key;
            // The immediate step means a short click still moves one step before the first tick.
            Adjust(key);
            adjustTimer.Start();
        }

        public void StopAdjustBiopsy()
        {
            // Only the timer stops; adjustKey stays as it was, and no further step is taken.
            adjustTimer.Stop();
        }

        /// <summary>
        /// One step, with the limits and flips of the viewers' biopsy buttons: the angle wraps
        /// within -80..0 in steps of 2, the in-plane position moves 0.5 within -60..60, the
        /// out-of-plane depth 0.5 within 0..image depth, its offset 0.5 within -10..10 and its
        /// radius 0.5 within 1..10.
        /// </summary>
        private void Adjust(string key)
        {
            // Each direction is inverted when its flip is on, so a button moves the guide the way
            // it looks on the flipped image.
            bool deeper = (key == "OutPlanebtnDown") != VerticalRevert;
            bool right = (key == "InPlanebtnRight" || key == "OutPlanebtnRight") != HorizontalRevert;
            switch (key)
            {
                case "InPlanebtnUp":
                case "InPlanebtnDown":
                    int angle = InPlaneAngle + ((key == "InPlanebtnDown") != VerticalRevert ? 2 : -2);
                    // The wrap works like this: from 0, +2 gives 2, which becomes -80; from -78,
                    // -2 gives -80, which becomes 0. So -80 itself is never kept.
                    InPlaneAngle = angle > 0 ? -80 : angle <= -80 ? 0 : angle;
                    // Every step is saved at once, so the constructor restores it at the next
                    // start. Each setter has already called Update.
                    Preferences.PutInt("BIOPSY_IN_PLANE_ANGLE", InPlaneAngle);
                    break;
                case "InPlanebtnLeft":
                case "InPlanebtnRight":
                    InPlanePosition = Math.Max(-60, Math.Min(InPlaneMaxposition, InPlanePosition + (right ? 0.5 : -0.5)));
                    Preferences.PutDouble("BIOPSY_IN_PLANE_POSITION", InPlanePosition);
                    break;
                case "OutPlanebtnUp":
                case "OutPlanebtnDown":
                    // The depth is clamped to the image depth that USViewer currently holds.
                    OutPlanePosition = Math.Max(0, Math.Min(USViewers.USViewer.imagedepth, OutPlanePosition + (deeper ? 0.5 : -0.5)));
                    Preferences.PutDouble("BIOPSY_OUT_PLANE_POSITION", OutPlanePosition);
                    break;
                case "OutPlanebtnLeft":
                case "OutPlanebtnRight":
                    OutPlaneLeftPosition = Math.Max(-10, Math.Min(10, OutPlaneLeftPosition + (right ? 0.5 : -0.5)));
                    Preferences.PutDouble("BIOPSY_OUT_PLANE_LEFT_POSITION", OutPlaneLeftPosition);
                    break;
                case "OutPlaneRadiusPbtn":
                case "OutPlaneRadiusNbtn":
                    // OutPlaneRadiusNbtn grows the radius by 0.5 mm and OutPlaneRadiusPbtn shrinks
                    // it. Any key not listed changes nothing.
                    OutPlaneDSCRadius = Math.Max(1, Math.Min(10, OutPlaneDSCRadius + (key == "OutPlaneRadiusNbtn" ? 0.5 : -0.5)));
                    Preferences.PutDouble("BIOPSY_OUT_PLANE_RADIUS", OutPlaneDSCRadius);
                    break;
            }
        }
    }
}
