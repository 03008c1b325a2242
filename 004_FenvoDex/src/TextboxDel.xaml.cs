/*
 * Shows an anchor image, a text label and a close button inside a stack panel, and turns a click
 * on the close button into this control's own routed Click event, so parents can listen without
 * reaching into its parts. Text set through Content is replaced by the Measuring resource text
 * while the attached USMeasure, cast to USMark, answers false from IsCreateYet.
 */
using FenvoDex.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvoDex
{
    /// <summary>
    /// TextboxDel.xaml 的交互逻辑
    /// </summary>
    public partial class TextboxDel : UserControl
    {
        private USMeasure uSMeasure;

        public TextboxDel()
        {
            InitializeComponent();
            // Only the inner button's click is forwarded; ExtButton_Click re-raises it as
            // ClickEvent with this control as the source.
            btnClose.Click += new RoutedEventHandler(this.ExtButton_Click);
        }
        public USMeasure USMeasure
        {
            get
            {
                return uSMeasure;
            }
            set
            {
                uSMeasure = value;
            }
        }
        public ImageSource AnchorImage
        {
            get
            {
                return imgAnchor.Source;
            }
            set
            {
                imgAnchor.Source = value;
            }
        }
        public bool IsShowClose
        {
            get
            {
                if (btnClose.Visibility == Visibility.Visible)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value)
                {
                    btnClose.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed, so the button keeps its space and the label
                    // does not shift when the button is shown again.
                    btnClose.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Declared again over the inherited Background, so it paints the inner stack panel; code
        /// holding the control as a Control or UserControl reaches the base property instead.
        /// </summary>
        public Brush Background
        {
            get
            {
                return stackpanel.Background;
            }
            set
            {
                stackpanel.Background = value;
            }
        }
        public string Content
        {
            get
            {
                // Reads back what the label shows, so after a placeholder was shown the Measuring
                // text is returned, not the value last assigned.
                return lblContent.Content.ToString();
            }
            set
            {
                if ((null != USMeasure))
                {
                    // Requires USMeasure to be a USMark; any other type makes the cast throw
                    // InvalidCastException.
                    if (((USMark)USMeasure).IsCreateYet())
                    {
                        lblContent.Content = value;
                    }
                    else
                    {
                        lblContent.Content = Properties.Resources.Measuring;
                    }
                }
                else
                {
                    lblContent.Content = value;
                }
            }
        }

        void ExtButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs arg = new RoutedEventArgs(TextboxDel.ClickEvent, this);
            RaiseEvent(arg);
        }
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        /// <summary>
        /// Tunnel routing runs handlers from the root element down to this control, so ancestors
        /// see the click before handlers on the control itself.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("ClickEvent", RoutingStrategy.Tunnel, typeof(RoutedPropertyChangedEventArgs<object>), typeof(TextboxDel));


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.btnClose.Visibility = Visibility.Hidden;
        }
    }
}
