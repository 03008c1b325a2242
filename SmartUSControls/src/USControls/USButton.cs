using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartUSControls.USControls
{
    /// <summary>
    /// The kit's button: a WPF Button with the kit's attribute names. ContentColor is the text
    /// colour and bdThickness the border width; HoverColor, MaskVisibility and bdRadius are kept
    /// for the kit's own template, which the plain Button template does not use.
    /// </summary>
    public class USButton : Button
    {
        public Brush ContentColor
        {
            get { return Foreground; }
            set { Foreground = value; }
        }

        public Thickness bdThickness
        {
            get { return BorderThickness; }
            set { BorderThickness = value; }
        }

        public Brush HoverColor { get; set; }

        public Visibility MaskVisibility { get; set; }

        public CornerRadius bdRadius { get; set; }
    }
}
