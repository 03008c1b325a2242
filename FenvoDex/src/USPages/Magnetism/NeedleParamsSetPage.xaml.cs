/*
 * Lets the user edit needle geometry values that live as static members of CalculateNeedleDLL and
 * are stored in USPreferences under each member's key string. The constructor reads the stored
 * values back into those statics and fills the matching text boxes. Preset buttons and the
 * two-field update button then change the statics and store them again, while sliders only change
 * the statics for the current run. The save button copies every text box into the preset item
 * selected in NeedleParamsSetDataItemFactory, and the remaining buttons open parameter dialogs or
 * ask NKIxlaRio to reload its local parameters.
 */
using FenvoDex.Factories;
using System;
using System.Windows;
using System.Windows.Controls;
using IxlaRio;
using FenvoDex.USWindows;
using AsyncCommandWpfApp.CustomNeedleSelectComboboxResource;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// NeedleParamsSetPage.xaml 的交互逻辑
    /// </summary>
    public partial class NeedleParamsSetPage : Page
    {
        /// <summary>
        /// Holds the sensor dialog only while it is open, because Show3Sensors_Click clears it once
        /// ShowDialog returns.
        /// </summary>
        private Sensor3ValuesWindow sensor3ValuesWindow;
        public NeedleParamsSetPage()
        {
            this.InitializeComponent();
            // Each stored value is read with the current static value as its default, so a key
            // that was never saved leaves the static as it was. L_S_E, NeedleLength and
            // NeedleLengthen are loaded here but are not copied into a text box until
            // ReaddefaultButton_Click runs.
            CalculateNeedleDLL.L_S_E = Preferences.GetDouble(CalculateNeedleDLL.LseStr, CalculateNeedleDLL.L_S_E);
            CalculateNeedleDLL.NeedleLength = Preferences.GetDouble(CalculateNeedleDLL.NeedleLengthStr, CalculateNeedleDLL.NeedleLength);

            CalculateNeedleDLL.Se = Preferences.GetDouble(CalculateNeedleDLL.SeStr, CalculateNeedleDLL.Se);
            SeTextBox.Text = CalculateNeedleDLL.Se.ToString();
            CalculateNeedleDLL.Sl = Preferences.GetDouble(CalculateNeedleDLL.SlStr, CalculateNeedleDLL.Sl);
            SlTextBox.Text = CalculateNeedleDLL.Sl.ToString();
            CalculateNeedleDLL.Lm = Preferences.GetDouble(CalculateNeedleDLL.LmStr, CalculateNeedleDLL.Lm);
            Lm_TextBox.Text = CalculateNeedleDLL.Lm.ToString();
            CalculateNeedleDLL.Lm2 = Preferences.GetDouble(CalculateNeedleDLL.Lm2Str, CalculateNeedleDLL.Lm2);
            Lm2_TextBox.Text = CalculateNeedleDLL.Lm2.ToString();
            CalculateNeedleDLL.Hd = Preferences.GetDouble(CalculateNeedleDLL.HdStr, CalculateNeedleDLL.Hd);
            HdTextBox.Text = CalculateNeedleDLL.Hd.ToString();
            CalculateNeedleDLL.Dh = Preferences.GetDouble(CalculateNeedleDLL.DhStr, CalculateNeedleDLL.Dh);
            DhTextBox.Text = CalculateNeedleDLL.Dh.ToString();
            CalculateNeedleDLL.Sd = Preferences.GetDouble(CalculateNeedleDLL.SdStr, CalculateNeedleDLL.Sd);
            SdTextBox.Text = CalculateNeedleDLL.Sd.ToString();
            CalculateNeedleDLL.NeedleLengthen = Preferences.GetDouble(CalculateNeedleDLL.NeedleLengthenStr, CalculateNeedleDLL.NeedleLengthen);
        }

        /// <summary>
        /// Both properties call GetInstance on every access rather than caching the instance in
        /// this page.
        /// </summary>
        public NeedleParamsSetDataItemFactory NeedleParamsSetDataItemFactory => NeedleParamsSetDataItemFactory.GetInstance();
        public USModels.USPreferences Preferences => USModels.USPreferences.GetInstance();

        /// <summary>
        /// Sets the two values and stores them under their keys. Any exception is shown as text in
        /// a message box and is not passed on, so a failed store can leave the statics changed but
        /// not saved.
        /// </summary>
        private void UpdateNeedleParams(double lse, double needleLength)
        {
            try
            {
                CalculateNeedleDLL.L_S_E = lse;
                CalculateNeedleDLL.NeedleLength = needleLength;
                Preferences.PutDouble(CalculateNeedleDLL.LseStr, CalculateNeedleDLL.L_S_E);
                Preferences.PutDouble(CalculateNeedleDLL.NeedleLengthStr, CalculateNeedleDLL.NeedleLength);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Arguments map by position to Se, Sl, Lm, Lm2, Hd, Dh, Sd and NeedleLengthen. All statics
        /// are assigned before any value is stored. There is no try/catch, so an exception reaches
        /// the caller.
        /// </summary>
        private void UpdateAllNeedleParams(double Se, double Sl, double lm, double lm2, double hd, double dh, double sd, double needleLengthen)
        {
            CalculateNeedleDLL.Se = Se;
            CalculateNeedleDLL.Sl = Sl;
            CalculateNeedleDLL.Lm = lm;
            CalculateNeedleDLL.Lm2 = lm2;
            CalculateNeedleDLL.Hd = hd;
            CalculateNeedleDLL.Dh = dh;
            CalculateNeedleDLL.Sd = sd;
            CalculateNeedleDLL.NeedleLengthen = needleLengthen;
            Preferences.PutDouble(CalculateNeedleDLL.SeStr, CalculateNeedleDLL.Se);
            Preferences.PutDouble(CalculateNeedleDLL.SlStr, CalculateNeedleDLL.Sl);
            Preferences.PutDouble(CalculateNeedleDLL.LmStr, CalculateNeedleDLL.Lm);
            Preferences.PutDouble(CalculateNeedleDLL.Lm2Str, CalculateNeedleDLL.Lm2);
            Preferences.PutDouble(CalculateNeedleDLL.HdStr, CalculateNeedleDLL.Hd);
            Preferences.PutDouble(CalculateNeedleDLL.DhStr, CalculateNeedleDLL.Dh);
            Preferences.PutDouble(CalculateNeedleDLL.SdStr, CalculateNeedleDLL.Sd);
            Preferences.PutDouble(CalculateNeedleDLL.NeedleLengthenStr, CalculateNeedleDLL.NeedleLengthen);
        }

        /// <summary>
        /// The button's Tag picks a preset. Each tag is tested on its own, and a Tag matching none
        /// of them changes nothing. For example, "long160" sets L_S_E 1, NeedleLength 160, Se 20,
        /// Sl 40, Lm 40, Lm2 0, Hd 160, Dh 20, Sd 4 and NeedleLengthen 2. "red50longmodel" is the
        /// only preset that sets NeedleLengthen to 0. The text boxes are not refreshed here;
        /// ReaddefaultButton_Click shows the new values.
        /// </summary>
        private void NeedleParam_Click(object sender, RoutedEventArgs e)
        {
            double needleLengthen = 2;
            Button btn = sender as Button;
            if (btn != null)
            {
                if (btn.Tag.ToString() == "LongNeedleParam")
                {
                    UpdateNeedleParams(1, 85);
                    needleLengthen = 2;
                    UpdateAllNeedleParams(2, 40, 39, 0, 41, 6, 1, needleLengthen);
                }
                if (btn.Tag.ToString() == "ShortNeedleParam")
                {
                    UpdateNeedleParams(-1, 35);
                    needleLengthen = 2;
                    UpdateAllNeedleParams(2, 10, 41, 0, 25, 5, 0, needleLengthen);
                }
                if (btn.Tag.ToString() == "red50")
                {
                    UpdateNeedleParams(-1, 51);
                    needleLengthen = 2;
                    UpdateAllNeedleParams(2, 10, 50, 0, 51, 5, 0, needleLengthen);
                }
                if (btn.Tag.ToString() == "red40")
                {
                    UpdateNeedleParams(-1, 43);
                    needleLengthen = 2;
                    UpdateAllNeedleParams(2, 10, 43, 0, 40, 5, 2, needleLengthen);
                }
                if (btn.Tag.ToString() == "red25")
                {
                    UpdateNeedleParams(-1, 28);
                    needleLengthen = 2;
                    UpdateAllNeedleParams(2, 10, 43, 0, 25, 5, 2, needleLengthen);
                }
                if (btn.Tag.ToString() == "red50longmodel")
                {
                    UpdateNeedleParams(1, 50);
                    needleLengthen = 0;
                    UpdateAllNeedleParams(2, 10, 22, 0, 26, 6, 2, needleLengthen);
                }
                if (btn.Tag.ToString() == "long160")
                {
                    UpdateNeedleParams(1, 160);
                    needleLengthen = 2;
                    UpdateAllNeedleParams(20, 40, 40, 0, 160, 20, 4, needleLengthen);
                }
                if (btn.Tag.ToString() == "long98")
                {
                    UpdateNeedleParams(1, 101);
                    needleLengthen = 2;
                    UpdateAllNeedleParams(2, 40, 40, 0, 40, 6, 0, needleLengthen);
                }
            }
        }

        /// <summary>
        /// Fills the selected preset item rather than the CalculateNeedleDLL statics. If nothing is
        /// selected, or the selection is not a NeedleParamsSetDataItem, nothing happens.
        /// </summary>
        private void RFDataCapSetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (NeedleParamsSetDataItemFactory.SelectedNeedleParamsPreset is NeedleParamsSetDataItem nids)
                {
                    // Fields are parsed and assigned one at a time. If a box fails to parse, the
                    // fields before it keep their new values, the factory save is skipped, and the
                    // exception text is shown.
                    nids.L_S_E = double.Parse(LseTextBox.Text);
                    nids.NeedleLength = double.Parse(LengthTextBox.Text);
                    nids.Se = double.Parse(SeTextBox.Text);
                    nids.Sl = double.Parse(SlTextBox.Text);
                    nids.Lm = double.Parse(Lm_TextBox.Text);
                    nids.Lm2 = double.Parse(Lm2_TextBox.Text);
                    nids.Hd = double.Parse(HdTextBox.Text);
                    nids.Dh = double.Parse(DhTextBox.Text);
                    nids.Sd = double.Parse(SdTextBox.Text);
                    nids.NeedleLengthen= double.Parse(LengthenTextBox.Text);
                    NeedleParamsSetDataItemFactory.SaveNeedleSettingParams();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void StartEndPointTextBox_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Slider handlers change only the static value. They neither store it in preferences nor
        /// update the text boxes, so the value returns to the stored one when the page is next
        /// constructed.
        /// </summary>
        private void SESlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateNeedleDLL.Se = e.NewValue;
        }

        private void LMSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateNeedleDLL.Lm = e.NewValue;
        }


        private void SLSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateNeedleDLL.Sl = e.NewValue;
        }

        private void HDSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateNeedleDLL.Hd = e.NewValue;
        }

        private void DHSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateNeedleDLL.Dh = e.NewValue;
        }

        private void SDSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CalculateNeedleDLL.Sd = e.NewValue;
        }

        /// <summary>
        /// Copies the current static values, including any preset or slider changes, into all ten
        /// text boxes. These are the same boxes RFDataCapSetButton_Click reads.
        /// </summary>
        private void ReaddefaultButton_Click(object sender, RoutedEventArgs e)
        {
            LseTextBox.Text = CalculateNeedleDLL.L_S_E.ToString();
            LengthTextBox.Text = CalculateNeedleDLL.NeedleLength.ToString();
            SeTextBox.Text = CalculateNeedleDLL.Se.ToString();
            SlTextBox.Text = CalculateNeedleDLL.Sl.ToString();
            Lm_TextBox.Text = CalculateNeedleDLL.Lm.ToString();
            Lm2_TextBox.Text = CalculateNeedleDLL.Lm2.ToString();
            HdTextBox.Text = CalculateNeedleDLL.Hd.ToString();
            DhTextBox.Text = CalculateNeedleDLL.Dh.ToString();
            SdTextBox.Text = CalculateNeedleDLL.Sd.ToString();
            LengthenTextBox.Text = CalculateNeedleDLL.NeedleLengthen.ToString();
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, and the main window is set as its owner. The
        /// field is then cleared, so a new window is created on each click.
        /// </summary>
        private void Show3Sensors_Click(object sender, RoutedEventArgs e)
        {
            sensor3ValuesWindow = new Sensor3ValuesWindow();
            sensor3ValuesWindow.Owner = Application.Current.MainWindow;
            sensor3ValuesWindow.ShowDialog();
            sensor3ValuesWindow = null;
        }

        /// <summary>
        /// Any exception from the reload is shown in a message box instead of propagating.
        /// </summary>
        private void ReloadLocalParams_Click(object sender, RoutedEventArgs e)
        {
            string localDirFilePath = "";
            try
            {
                NKIxlaRio.ReloadLocalParams(localDirFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void ReloadLocalPositionsAndRotates_Click(object sender, RoutedEventArgs e)
        {
            string localDirFilePath = "";
            try
            {
                NKIxlaRio.ReloadLocalPositionsAndRotateParams(localDirFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the dialog modally without setting an owner, unlike Show3Sensors_Click.
        /// </summary>
        private void ViewInsideParams_Click(object sender, RoutedEventArgs e)
        {
            WindowInside windowInside = new WindowInside();
            windowInside.ShowDialog();
        }

        private void ViewPositionParams_Click(object sender, RoutedEventArgs e)
        {
            WindowPosition windowPosition = new WindowPosition();
            windowPosition.ShowDialog();
        }

        /// <summary>
        /// Both boxes are parsed before UpdateNeedleParams is called. If either parse fails,
        /// neither value changes and the exception text is shown.
        /// </summary>
        private void UpdateNeedleParamsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double local_lse = Double.Parse(this.LSETB.Text.ToString());
                double needle_length = Double.Parse(this.NeedleLengthTB.Text.ToString());
                UpdateNeedleParams(local_lse, needle_length);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Reuses the positions-and-rotates handler. Passing null for sender and args is acceptable
        /// because that handler reads neither.
        /// </summary>
        private void ReloadLocalOutsideParams_Click(object sender, RoutedEventArgs e)
        {
            ReloadLocalPositionsAndRotates_Click(null, null);
        }
    }
}
