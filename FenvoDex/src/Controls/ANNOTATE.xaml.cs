using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvoDex.Controls
{
    /// <summary>
    /// The text box of an annotation on a frozen image: the text, a watermark while it is empty,
    /// and a close button that raises Click (the viewers remove the annotation then).
    /// </summary>
    public partial class ANNOTATE : UserControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
         "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ANNOTATE));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public ANNOTATE(string watermark)
        {
            this.InitializeComponent();
            txtWatermark.Text = watermark;
            txtAnnotate.TextChanged += (s, e) => txtWatermark.Visibility = txtAnnotate.Text.Length == 0 ? Visibility.Visible : Visibility.Hidden;
            btnClose.Click += (s, e) => RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }

        public string Text
        {
            get { return txtAnnotate.Text; }
            set { txtAnnotate.Text = value; }
        }

        public bool IsShowClose
        {
            get { return btnClose.Visibility == Visibility.Visible; }
            set { btnClose.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public void SetTxtForeground(Brush brush)
        {
            txtAnnotate.Foreground = brush;
        }
    }
}
