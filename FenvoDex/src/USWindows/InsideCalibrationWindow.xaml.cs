/*
 * Hosts the inside and outside calibration pages in two frames of one window, with a localized
 * Close button that simply closes it.
 */
using SmartUSControls.USControls;
using FenvoDex.USPages.Magnetism;
using FenvoDex.USTools;
using System.Windows;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// InsideCalibrationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InsideCalibrationWindow : Window
    {
        /// <summary>
        /// The inside page is obtained through GetInstance, while a new outside page is created for
        /// each window.
        /// </summary>
        private InsideCalibrationPage CalibrationPage = InsideCalibrationPage.GetInstance();
        private OutsideCalibrationPage OutsizeDataFetchPage = new OutsideCalibrationPage();
        public InsideCalibrationWindow()
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
            InsideFrame.Content = CalibrationPage;
            OutsideFrame.Content = OutsizeDataFetchPage;
            btnClose.Content = Properties.Resources.Close;
        }

        void Button_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
