/*
 * Renders the dialog behind CustomMessageBox: Setup fills the title and message, shows a system
 * icon converted to a WPF image, and rebuilds the button row from the requested button set. Each
 * button's click records its result in MessageBoxResult, sets DialogResult and closes the window;
 * Escape does the same with Cancel, but only when the set contains a Cancel button. The default
 * button is chosen by matching each button's result against the default result and receives focus
 * once the window has loaded, and the custom title bar lets the user drag the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WPFCustomMessageBox.Windows
{
    public partial class MessageBoxWindow : Window
    {
        /// <summary>
        /// Compared with each button's result to decide which one is marked IsDefault.
        /// </summary>
        private CustomMessageBoxResult _defaultResult;
        /// <summary>
        /// Set by CreateButtons and read by OnKeyDown to decide whether Escape may close the
        /// dialog.
        /// </summary>
        private bool _hasCancel;
        /// <summary>
        /// Each button set here has distinct results, so at most one button matches and ends up
        /// stored.
        /// </summary>
        private Button _defaultBtn;

        /// <summary>
        /// Releases the GDI bitmap handle that GetHbitmap allocates, which the managed Bitmap does
        /// not free.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MessageBox的结果
        /// </summary>
        public CustomMessageBoxResult MessageBoxResult { get; private set; }

        public void Setup(string message, string title, CustomMessageBoxButton buttonType,
            CustomMessageBoxImage image, CustomMessageBoxResult defaultResult, Dictionary<string, string> customButtonTitles)
        {
            _defaultResult = defaultResult;

            // A null title or message is shown as empty text rather than failing.
            TitleText.Text = title ?? "";
            MessageText.Text = message ?? "";

            if (image != CustomMessageBoxImage.None)
            {
                Icon messageBoxIcon = GetSystemIcon(image);
                ImageSource source = IconToImageSource(messageBoxIcon);
                MessageIcon.Source = source;
                WindowIcon.Source = source;
                MessageIcon.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed rather than Hidden, so a box without an icon takes no space for either
                // image.
                MessageIcon.Visibility = Visibility.Collapsed;
                WindowIcon.Visibility = Visibility.Collapsed;
            }

            CreateButtons(buttonType, customButtonTitles);
        }

        /// <summary>
        /// 创建MessageBox的按钮
        /// </summary>
        /// <param name="buttonType">MessageBox按钮类型</param>
        /// <param name="customButtonTitles">自定义按钮标题</param>
        private void CreateButtons(CustomMessageBoxButton buttonType, Dictionary<string, string> customButtonTitles)
        {
            // Clearing first keeps a second Setup call from adding a second row of buttons.
            ButtonPanel.Children.Clear();

            _hasCancel = buttonType == CustomMessageBoxButton.OkCancel || buttonType == CustomMessageBoxButton.YesNoCancel;

            foreach (KeyValuePair<string, CustomMessageBoxResult> btnDef in GetButtonDefinitions(buttonType))
            {
                // Keys are the resource texts, so customButtonTitles must use that same text as
                // its key; a key that matches none leaves the button's text unchanged.
                string text = GetButtonText(btnDef.Key, customButtonTitles);
                CustomMessageBoxResult result = btnDef.Value;

                var button = new Button
                {
                    Content = text,
                    Style = (Style)FindResource("MsgBoxButton"),
                    IsDefault = result == _defaultResult
                };
                //记录下默认按钮，在窗体载入的时候处理
                if (button.IsDefault) _defaultBtn = button;

                // The handler captures this iteration's result, so each button reports its own
                // choice.
                button.Click += (s, e) =>
                {
                    //当单击了按钮时，设置模态窗口的返回值
                    MessageBoxResult = result;
                    // True for every button, Cancel included, so callers must read
                    // MessageBoxResult to learn the choice.
                    DialogResult = true;
                    Close();
                };

                ButtonPanel.Children.Add(button);
            }

            // Focus is deferred to Loaded because the window is not yet shown when Setup runs;
            // when no button matches the default result, no handler is added.
            if (_defaultBtn != null)
            {
                Loaded += (s, e) => _defaultBtn.Focus(); //设置焦点落在我们设定的默认按钮上
            }
        }

        /// <summary>
        /// 获取自定义按钮的文本
        /// </summary>
        private static string GetButtonText(string defaultText, Dictionary<string, string> customButtonTitles)
        {
            string text;
            // Falls back to the default text when no dictionary is given or it lacks the key.
            return customButtonTitles != null && customButtonTitles.TryGetValue(defaultText, out text) ? text : defaultText;
        }

        /// <summary>
        /// 获取MessageBox按钮的文本
        /// </summary>
        private static Dictionary<string, CustomMessageBoxResult> GetButtonDefinitions(CustomMessageBoxButton buttonType)
        {
            var defs = new Dictionary<string, CustomMessageBoxResult>();
            // Two definitions with equal resource text would make Add throw ArgumentException; a
            // button type not listed here yields no buttons at all.
            switch (buttonType)
            {
                case CustomMessageBoxButton.Ok:
                    defs.Add(FenvoDex.Properties.Resources.OK, CustomMessageBoxResult.Ok);
                    break;

                case CustomMessageBoxButton.OkCancel:
                    defs.Add(FenvoDex.Properties.Resources.OK, CustomMessageBoxResult.Ok);
                    defs.Add(FenvoDex.Properties.Resources.MessageBox_Cancel, CustomMessageBoxResult.Cancel);
                    break;

                case CustomMessageBoxButton.YesNo:
                    defs.Add(FenvoDex.Properties.Resources.MessageBox_Yes, CustomMessageBoxResult.Yes);
                    defs.Add(FenvoDex.Properties.Resources.MessageBox_No, CustomMessageBoxResult.No);
                    break;

                case CustomMessageBoxButton.YesNoCancel:
                    defs.Add(FenvoDex.Properties.Resources.MessageBox_Yes, CustomMessageBoxResult.Yes);
                    defs.Add(FenvoDex.Properties.Resources.MessageBox_No, CustomMessageBoxResult.No);
                    defs.Add(FenvoDex.Properties.Resources.MessageBox_Cancel, CustomMessageBoxResult.Cancel);
                    break;
            }

            return defs;
        }

        /// <summary>
        /// 获取操作系统的图标
        /// </summary>
        private static Icon GetSystemIcon(CustomMessageBoxImage image)
        {
            // Several image values share one system icon, and any value not listed below falls
            // back to the application icon.
            if (image == CustomMessageBoxImage.Error || image == CustomMessageBoxImage.Stop || image == CustomMessageBoxImage.Hand)
            {
                return SystemIcons.Error;
            }
            if (image == CustomMessageBoxImage.Question)
            {
                return SystemIcons.Question;
            }
            if (image == CustomMessageBoxImage.Exclamation || image == CustomMessageBoxImage.Warning)
            {
                return SystemIcons.Warning;
            }
            if (image == CustomMessageBoxImage.Asterisk || image == CustomMessageBoxImage.Information)
            {
                return SystemIcons.Information;
            }

            return SystemIcons.Application;
        }

        /// <summary>
        /// 将图标转化为wpf可显示的图像
        /// </summary>
        private static ImageSource IconToImageSource(System.Drawing.Icon icon)
        {
            var bitmap = icon.ToBitmap();
            IntPtr hBitmap = bitmap.GetHbitmap();

            // The finally block deletes the handle whether or not the conversion throws.
            try
            {
                ImageSource wpfBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                    IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                return wpfBitmap;
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only for the left button, which is the button it works with.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// ESC被按下，紧急退出窗口
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Base handling runs first; in an Ok-only or YesNo box, Escape does nothing and the
            // dialog stays open.
            base.OnKeyDown(e);
            if (e.Key == Key.Escape && _hasCancel)
            {
                MessageBoxResult = CustomMessageBoxResult.Cancel;
                DialogResult = true;
                Close();
            }
        }
    }
}
