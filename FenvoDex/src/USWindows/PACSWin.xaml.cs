/*
 * Hosts a DICOM window with three tabs, for worklist query, DICOM file upload and DICOM settings,
 * each a frame that is navigated to its page when the window is built. Captions come from
 * localized resources. Closing saves preferences, calls USPacsDicom1Setting.GetInstance, and then
 * fades the window out before closing it.
 */
using SmartUSControls.USControls;
using FenvoDex.Model;
using FenvoDex.USTools;
using FenvoDex.USPages.USPacsPages;
using USModels;
using System.Windows;
using System.Windows.Media.Animation;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// PACSWin.xaml 的交互逻辑
    /// </summary>
    public partial class PACSWin : Window
    {
        public PACSWin()
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
            btnClose.Content = Properties.Resources.Close;
            SettingButton.Header = "Dicom " + Properties.Resources.Settings;
            WQTabItem.Header = Properties.Resources.WorklistQuery;
            CStoreTabItem.Header = Properties.Resources.UploadDicomFile;
            // Each page object is created here, so its constructor runs when the window is built
            // rather than when its tab is first shown.
            WorklistFrame.Navigate(new USPacsWorklistQueryPage());
            CStoreFrame.Navigate(new USPacsCStorePage());
            SettingFrame.Navigate(new USPacsDicomSettingPage());
        }

        private void Button_Ping(object sender, RoutedEventArgs e)
        {
        }
        private void Button_Close(object sender, RoutedEventArgs e)
        {
            // Preferences are saved before the fade starts, so they are stored even while the
            // window is still visible.
            USPreferences.GetInstance().Save();
            USPacsDicom1Setting.GetInstance();
            // If the HideWindow resource is missing or is not a Storyboard, board is null and the
            // window stays open.
            Storyboard board = this.Resources["HideWindow"] as Storyboard;
            if (board != null)
            {
                // Close runs only when the fade completes.
                board.Completed += (object s, System.EventArgs args) => { this.Close(); };
                board.Begin(this);
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Upload(object sender, RoutedEventArgs e)
        {
        }

        private void PatientNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
