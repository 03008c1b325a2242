/*
 * Shows a tip dialog with a localized title and OK button, and the OK button only closes the
 * window.
 */
using System.Windows;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// TipsWin.xaml 的交互逻辑
    /// </summary>
    public partial class TipsWin : Window
    {
        public TipsWin()
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
            SaveButton.Content = Properties.Resources.OK;
            this.Title = Properties.Resources.Tips;
        }
        
        public TipsWin(string tips)
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
            SaveButton.Content = Properties.Resources.OK;
            this.Title = Properties.Resources.Tips;

            // Only this constructor sets the tip text, while the parameterless one keeps whatever
            // the XAML defines.
            TipsLabel.Text = tips;
        }

        private void Savebtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
