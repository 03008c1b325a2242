/*
 * Window, named ImageSwitching, that only loads its XAML-defined content.
 */
using System.Windows;


namespace FenvoDex.View
{
    /// <summary>
    /// ImageSwitchview.xaml 的交互逻辑
    /// </summary>
    public partial class ImageSwitching : Window
    {
        public ImageSwitching()
        {
            InitializeComponent();
        }
    }
}
