using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace FenvoDex.Utils
{
    /// <summary>
    /// The system cursor (user32, in physical screen pixels) and the screen scale that maps WPF
    /// units to those pixels.
    /// </summary>
    public static class SystemFunctions
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct SystemScreenPoint
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out SystemScreenPoint pt);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        /// <summary>
        /// Physical pixels per WPF unit on the screen showing the visual, for example (1.5, 1.5) at
        /// 144 dpi; (1, 1) while the visual is not shown.
        /// </summary>
        public static (double, double) GetScreenScaleFromVisual(Visual visual)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget == null)
            {
                return (1, 1);
            }
            Matrix m = source.CompositionTarget.TransformToDevice;
            return (m.M11, m.M22);
        }
    }
}
