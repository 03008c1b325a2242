/*
 * Builds a query page backed by a new USPacsWoklistQueryViewModel and fills its search and select
 * buttons and its scheduled-date, patient and physician labels from resource strings.
 * NoSpecialCharacter is a text-input handler that rejects punctuation.
 */
using SmartUSControls.USControls;
using FenvoDex.USViewModels;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenvoDex.USPages.USPacsPages
{
    /// <summary>
    /// USPacsWorklistQueryPage.xaml 的交互逻辑
    /// </summary>
    public partial class USPacsWorklistQueryPage : Page
    {
        public USPacsWorklistQueryPage()
        {
            InitializeComponent();
            this.DataContext = new USPacsWoklistQueryViewModel();

            SearchButton.Content = Properties.Resources.Search;
            SelectButton.Content = Properties.Resources.Select;
            DSFLabel.Content = Properties.Resources.WQ_DateScheduledFrom;
            DSTLabel.Content = Properties.Resources.WQ_DateScheduledTo;
            PILabel.Content = Properties.Resources.WQ_PatientID;
            PNLabel.Content = Properties.Resources.WQ_PatientName;
            PhysicianLabel.Content = Properties.Resources.WQ_Physician;
        }

        //禁止输入特殊符号
        private void NoSpecialCharacter(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[`~!@#$%^&*()+=|{}':;'\\[\\]<>/?~！@#￥%……&*——+|{}【】‘；：”“’。，、？]");
            // Only the last composed character is tested against the ASCII and full-width
            // punctuation set. Setting Handled to true keeps it out of the text box. Empty text
            // makes Last throw.
            if (e.Text.Last().ToString() == null) return;
            var isMatch = re.IsMatch(e.Text.Last().ToString());
            e.Handled = isMatch;
        }
    }
}
