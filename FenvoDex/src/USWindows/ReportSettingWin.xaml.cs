/*
 * Lets the user view and edit the hospital name used in reports, which is kept in the "Hospital"
 * preference. On load, the window localizes its labels and fills the text box from that
 * preference, or leaves it empty if none is stored. Saving writes the text to the current
 * examination's report organization and to the preference, then closes the window at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// ReportSettingWin.xaml 的交互逻辑
    /// </summary>
    public partial class ReportSettingWin : Window
    {
        public ReportSettingWin()
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
            WindowLogo.Source = AppInfo.ApplicationIcon;
        }

        private void Savebtn_Click(object sender, RoutedEventArgs e)
        {
            var preferences = USModels.USPreferences.GetInstance();

            Model.USExamination.GetInstance().report.organization = HospitalTxb.Text.ToString();
            preferences.PutString("Hospital", HospitalTxb.Text.ToString());
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Storyboard board = (Storyboard)(this.Resources["HideWindow"]);
            if (board != null)
            {
                // Close runs only when the HideWindow storyboard completes, so if that resource is
                // missing the window stays open.
                board.Completed += delegate (object s, EventArgs a)
                {
                    this.Close();
                };
                board.Begin(this);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            title.Content = Properties.Resources.Settings;
            HospitalLabel.Content = Properties.Resources.Hospital + ":";
            SaveButton.Content = Properties.Resources.Save;

            var preferences = USModels.USPreferences.GetInstance();
            HospitalTxb.Text = preferences.GetString("Hospital", "");
        }
    }
}
