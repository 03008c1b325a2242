/*
 * Builds a settings page backed by a new USPacsDicomSettingViewModel and fills the checkbox and
 * label captions from resource strings. Its text-input handlers reject characters by regex before
 * they reach a text box.
 */
using FenvoDex.Properties;
using FenvoDex.USViewModels;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenvoDex.USPages.USPacsPages
{
    /// <summary>
    /// USPacsDicomSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class USPacsDicomSettingPage : Page
    {
        public USPacsDicomSettingPage()
        {
            InitializeComponent();
            this.DataContext = new USPacsDicomSettingViewModel();

            ShouldDeleteAfterDeleteCheckBox.Content = Properties.Resources.DeleteFilesAfterUpload;
            NameLabel.Content = Properties.Resources.DicomSet_ThisAETile;
            HospClinicLabel.Content = Properties.Resources.DicomSet_HospClinic;
            PhysicianLabel.Content = Properties.Resources.DicomSet_Physician;
        }

        private void OnlyNumber(object sender, TextCompositionEventArgs e)
        {
            // Any character other than a digit or '-' blocks the input, so "7" passes and "a" is
            // rejected. Only characters are checked, not their order.
            Regex re = new Regex("[^0-9-]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void OnlyNumberAndPoint(object sender, TextCompositionEventArgs e)
        {
            // Same as OnlyNumber, but '.' is also allowed, so "1.5" passes.
            Regex re = new Regex("[^0-9.-]+");
            e.Handled = re.IsMatch(e.Text);
        }
        private void IPFilter(object sender, TextCompositionEventArgs e)
        {
            // Uses the same character set as OnlyNumberAndPoint: digits, '.' and '-'.
            Regex re = new Regex("[^0-9.-]+");
            e.Handled = re.IsMatch(e.Text);
        }

        //禁止输入特殊符号
        private void NoSpecialCharacter(object sender, TextCompositionEventArgs e)
        {
            // Handled = true suppresses input whose last character is ASCII or full-width
            // punctuation. Letters, digits, hyphen and period pass. Empty text makes Last throw.
            Regex re = new Regex("[`~!@#$%^&*()+=|{}':;'\\[\\]<>/?~！@#￥%……&*——+|{}【】‘；：”“’。，、？]");
            if (e.Text.Last().ToString() == null) return;
            var isMatch = re.IsMatch(e.Text.Last().ToString());
            e.Handled = isMatch;
        }
    }
}
