/*
 * A WPF user control that shows a label, an anchor image and a close button. Clicking the close
 * button is re-raised from the control itself as a tunneling routed Click event. The Content
 * setter shows the text passed to the constructor in place of the given value whenever a USMeasure
 * is attached and its IsCreateYet() returns false.
 */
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
        // This event uses the tunneling routing strategy
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
         "ClickEvent", RoutingStrategy.Tunnel,
         typeof(RoutedPropertyChangedEventArgs<object>), typeof(TextboxDel));

        /// <summary>
        /// Stays null until the USMeasure property is set; while null, Content shows whatever value
        /// it is given.
        /// </summary>
        private USMeasure uSMeasure;
        /// <summary>
        /// Placeholder text from the constructor, shown by the Content setter while the attached
        /// measure is not yet created.
        /// </summary>
        private string Measuring = "";


        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }



        public TextboxDel(string measuringTxt)
        {
            this.InitializeComponent();
            // Wired after InitializeComponent, because btnClose only exists once the XAML has
            // loaded.
            btnClose.Click += new RoutedEventHandler(ExtButton_Click);
            Measuring = measuringTxt;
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

        //获取或设置是否可关闭当前已拖出的菜单项
        public bool IsShowClose
        {
            get
            {
                if (btnClose.Visibility == Visibility.Visible)
                    return true;
                else
                    return false;
            }
            // Hidden, not Collapsed, so the button keeps its layout space; the getter treats any
            // state other than Visible as false.
            set
            {
                if (value == true)
                    btnClose.Visibility = Visibility.Visible;
                else
                    btnClose.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Hides the inherited Background, so this colors the inner stackpanel only when reached
        /// through a TextboxDel-typed reference.
        /// </summary>
        public new Brush Background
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

        public new string Content
        {
            get
            {
                return lblContent.Content.ToString();
            }
            set
            {
                // For example, with a measure attached whose IsCreateYet() is false, setting "5
                // cm" shows the placeholder and drops "5 cm", so the value must be set again after
                // creation.
                if (this.USMeasure != null)
                {
                    if (this.USMeasure.IsCreateYet())
                    {
                        lblContent.Content = value;
                        return;

                    }
                    lblContent.Content = Measuring;
                    return;          
                }
                lblContent.Content = value;
            }
        }



        /// <summary>
        /// 触发内部事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtButton_Click(object sender, RoutedEventArgs e)
        {
            // The source is this control rather than btnClose, so handlers see the TextboxDel as
            // the sender.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TextboxDel.ClickEvent, this);

            RaiseEvent(newEventArgs);
        }


        /// <summary>
        /// 隐藏关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the button; it does not raise Click.
            btnClose.Visibility = Visibility.Hidden;

        }

    }
}
