/*
 * Shows the page returned by MagneticSensor3ValuesPage.GetInstance in this window's frame, and
 * keeps that page in a public field so callers can reach it.
 */
using FenvoDex.USPages.Magnetism;
using System.Windows;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// Sensor3ValuesWindow.xaml 的交互逻辑
    /// </summary>
    public partial class Sensor3ValuesWindow : Window
    {
        public MagneticSensor3ValuesPage magneticSensor3ValuesPage;

        public Sensor3ValuesWindow()
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
            magneticSensor3ValuesPage = MagneticSensor3ValuesPage.GetInstance();

            frame.Content = magneticSensor3ValuesPage;
        }
    }
}
