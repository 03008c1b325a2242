/*
 * Builds a page backed by a new USPacsCStoreViewModel and fills its filter, upload and select-all
 * buttons and its date, physician and patient labels from resource strings. NoSpecialCharacter is
 * a text-input handler that rejects punctuation.
 */
using SmartUSControls.USControls;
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
    /// USPacsCStorePage.xaml 的交互逻辑
    /// </summary>
    public partial class USPacsCStorePage : Page
    {
        public USPacsCStorePage()
        {
            InitializeComponent();
            this.DataContext = new USPacsCStoreViewModel();

            FilterButton.Content = Properties.Resources.Filter;
            UploadButton.Content = Properties.Resources.Upload;
            SelectAllButton.Content = Properties.Resources.SelectAll;
            StudyDateLabel.Content = Properties.Resources.DicomStore_StudyDate;
            PhysicianLabel.Content = Properties.Resources.DicomSet_Physician;
            PatientIDLabel.Content = Properties.Resources.WQ_PatientID;
            PatientNameLabel.Content = Properties.Resources.WQ_PatientName;
        }


        //禁止输入特殊符号
        private void NoSpecialCharacter(object sender, TextCompositionEventArgs e)
        {
            // The set holds ASCII punctuation such as ` ~ ! @ # and brackets, plus full-width
            // marks. Letters, digits, hyphen, period and underscore are not in it.
            Regex re = new Regex("[`~!@#$%^&*()+=|{}':;'\\[\\]<>/?~！@#￥%……&*——+|{}【】‘；：”“’。，、？]");
            if (e.Text.Last().ToString() == null) return;
            // Only the last composed character is tested, and Handled = true keeps it out of the
            // text box. Empty text makes Last throw.
            var isMatch = re.IsMatch(e.Text.Last().ToString());
            e.Handled = isMatch;
        }
    }
}
