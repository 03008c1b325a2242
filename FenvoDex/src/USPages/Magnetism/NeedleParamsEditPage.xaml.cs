/*
 * A WPF page for editing one needle parameter record. Assigning SelectedNeedleParamsSetDataItem
 * copies the record's values into the text boxes. The save button parses them back into that same
 * object, asks the factory singleton to persist the settings, then runs SaveAction. Cancel only
 * runs CancelAction and leaves the object unchanged. Key and text-input handlers limit what can be
 * typed, so the host must assign the record before the user saves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using AsyncCommandWpfApp.CustomNeedleSelectComboboxResource;
using FenvoDex.Factories;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// NeedleParamsEditPage.xaml 的交互逻辑
    /// </summary>
    public partial class NeedleParamsEditPage : Page
    {
        private NeedleParamsSetDataItem _dataItem;
        public NeedleParamsSetDataItem SelectedNeedleParamsSetDataItem
        {
            get => _dataItem;
            // If value is null, the first property read throws and the empty catch hides it, so
            // the boxes keep showing the previous record's text.
            set
            {
                _dataItem = value;
                try
                {
                    NeedleParamsSetDataItem item = value;
                    NeedleLenghtTextbox.Text = item.NeedleLength.ToString();
                    LSETextbox.Text = item.L_S_E.ToString();
                    NeedleLengthenTextbox.Text = item.NeedleLengthen.ToString();
                    SETextbox.Text = item.Se.ToString();
                    SLTextbox.Text = item.Sl.ToString();
                    LMTextbox.Text = item.Lm.ToString();
                    LM2Textbox.Text = item.Lm2.ToString();
                    HDTextbox.Text = item.Hd.ToString();
                    DHTextbox.Text = item.Dh.ToString();
                    SDTextbox.Text = item.Sd.ToString();
                    RefTextbox.Text = item.NeedleRef.ToString();
                    GValueTextbox.Text = item.GValue.ToString();
                    LengthValueTextbox.Text = item.LengthValue.ToString();
                    ModelTextbox.Text = item.Model.ToString();
                }
                catch (Exception ex)
                {

                }
                _dataItem = value;
            }
        }
        public NeedleParamsEditPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Host-supplied callback, run after a save completes or after a non-format exception; null
        /// is allowed.
        /// </summary>
        public Action SaveAction { get; set; }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Fields are parsed and assigned in order. If a parse throws, the later fields
                // keep their old values, the store is not written, the user is told and the page
                // stays open for correction.
                SelectedNeedleParamsSetDataItem.NeedleLength = double.Parse(NeedleLenghtTextbox.Text);
                // Display is rebuilt from the freshly parsed length, so an input of 25.5 gives
                // "25.5mm".
                SelectedNeedleParamsSetDataItem.Display = $"{SelectedNeedleParamsSetDataItem.NeedleLength}mm";
                SelectedNeedleParamsSetDataItem.L_S_E = double.Parse(LSETextbox.Text);
                SelectedNeedleParamsSetDataItem.NeedleLengthen = double.Parse(NeedleLengthenTextbox.Text);
                SelectedNeedleParamsSetDataItem.Se = double.Parse(SETextbox.Text);
                SelectedNeedleParamsSetDataItem.Sl = double.Parse(SLTextbox.Text);
                SelectedNeedleParamsSetDataItem.Lm = double.Parse(LMTextbox.Text);
                SelectedNeedleParamsSetDataItem.Lm2 = double.Parse(LM2Textbox.Text);
                SelectedNeedleParamsSetDataItem.Hd = double.Parse(HDTextbox.Text);
                SelectedNeedleParamsSetDataItem.Dh = double.Parse(DHTextbox.Text);
                SelectedNeedleParamsSetDataItem.Sd = double.Parse(SDTextbox.Text);
                // The last four fields are copied as raw text and cannot fail to parse.
                SelectedNeedleParamsSetDataItem.NeedleRef = RefTextbox.Text;
                SelectedNeedleParamsSetDataItem.GValue = GValueTextbox.Text;
                SelectedNeedleParamsSetDataItem.LengthValue = LengthValueTextbox.Text;
                SelectedNeedleParamsSetDataItem.Model = ModelTextbox.Text;
                // Persistence happens only once every numeric box has parsed, so a bad value never
                // reaches the store.
                NeedleParamsSetDataItemFactory.GetInstance().SaveNeedleSettingParams();
            }
            catch (FormatException)
            {
                MessageBox.Show("参数设置有错误");
                return;
            }
            catch (Exception ex)
            {
            }
            // Only a FormatException returns early; any other exception falls through to here.
            SaveAction?.Invoke();
        }
        public Action CancelAction { get; set; }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelAction?.Invoke();
        }
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // WPF text boxes do not report Space through text input, so OnlyNumberAndPoint would
            // let it through; it is blocked here.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        private void OnlyNumberAndPoint(object sender, TextCompositionEventArgs e)
        {
            // Any typed text with a character other than a digit, '.' or '-' is rejected, so "a"
            // is dropped and "-3" passes. Pasted text and strings like "1.2.3" are not caught, and
            // those reach double.Parse in save.
            Regex reg = new Regex("[^0-9.-]+");
            e.Handled = reg.IsMatch(e.Text);

        }
    }
}
