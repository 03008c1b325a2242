/*
 * Lets the user collect outside-parameter calibration samples per numbered sensor point, then
 * export them and run the calculation. A toolbar click enables calibration on the NKIxlaRio
 * singleton. Each point button sets CalOutsideParameterDLL.CurrentIndex and polls until that point
 * is captured. Cal_Click writes every point's samples to text files and then calls
 * CalOutsizeParameter. Freeze_Click forwards to the ultrasound page's freeze command.
 */
using IxlaRio;
using FenvoDex.USMainPages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using USModels;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// Interaction logic for OutsideCalibrationPage.xaml
    /// </summary>
    public partial class OutsideCalibrationPage : Page
    {
        /// <summary>
        /// Fetched through GetInstance on every access rather than stored.
        /// </summary>
        public NKIxlaRio NKIxlaRio => NKIxlaRio.GetInstance();
        /// <summary>
        /// Base directory under which the OutSrcData export tree is created.
        /// </summary>
        string AppFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

        public OutsideCalibrationPage()
        {
            InitializeComponent();

            // Points 0 to 36 are declared in XAML; this adds any further points up to
            // CalOutsideParameterDLL.SensorCount (37, so none), sharing the same click handler and
            // red start color. Points beyond SensorCount have no data slot.
            for (int i = 37; i < CalOutsideParameterDLL.SensorCount; i++)
            {
                Button button = new Button();
                button.Content = i.ToString();
                button.Click += Pos0_Click;
                button.Width = button.Height = 36;
                button.Background = Brushes.Red;
                wrappanel.Children.Add(button);
            }
        }

        /// <summary>
        /// Shared by every point button; the index comes from the button's Content text, so
        /// int.Parse throws if that text is not an integer.
        /// </summary>
        private async void Pos0_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                button.Background = Brushes.Yellow;
                int index = int.Parse(button.Content.ToString());
                CalOutsideParameterDLL.CurrentIndex = index;
                // Polling runs off the UI thread until this point reports captured or another
                // point is chosen (samples then go to that one); the button then shows lime or red.
                await Task.Run(() =>
                {
                    while (CalOutsideParameterDLL.CurrentIndex == index && !CalOutsideParameterDLL.GetCurrentState(index))
                    {
                        Thread.Sleep(100);
                    }
                });
                // The state is read again after the loop, so a point left before capture because
                // another was chosen turns red.
                button.Background = CalOutsideParameterDLL.GetCurrentState(index) ? Brushes.Lime : Brushes.Red;
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only forwards to the singleton; no page state changes here.
            NKIxlaRio.EnableOutsideParamsCalibration();
        }

        private void Cal_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Output layout is OutSrcData/<point index>/<triple number>.txt.
                string sourceDir = Path.Combine(AppFolder, "OutSrcData");
                for (int i = 0; i < CalOutsideParameterDLL.OutsideSourceData.Count; i++)
                {
                    string childDir = Path.Combine(sourceDir, i.ToString());
                    if (!Directory.Exists(childDir))
                    {
                        Directory.CreateDirectory(childDir);
                    }
                    List<double[]> lis = CalOutsideParameterDLL.OutsideSourceData[i];
                    // A point with null or empty data still gets its folder but no files.
                    if (lis == null || lis.Count == 0)
                    {

                        continue;
                    }                    
                    for (int j = 0; j < lis.Count; j++)
                    {
                        double[] record = lis[j];
                        // Each record is read as 16 consecutive triples and needs at least 48
                        // values; for example, k = 6 writes record[6..8] to 3.txt.
                        for (int k = 0; k < 16* 3; k += 3)
                        {
                            string fileName = childDir + "\\" + (k / 3 + 1).ToString() + ".txt";
                            USLog.AppendData(record[k] + "," + record[k + 1] + "," + record[k + 2] , fileName);
                        }
                    }
                    
                }
                // Runs only after every point is exported; an exception from either step shows its
                // full text instead of the completion message.
                CalOutsideParameterDLL.CalOutsizeParameter();
                SystemSounds.Beep.Play();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                // Skips the success message after an error.
                return;
            }
            MessageBox.Show("外参计算完成");
        }

        private void Freeze_Click(object sender, RoutedEventArgs e)
        {
            // Freezes through the UltrasoundPage singleton's command with a null parameter.
            UltrasoundPage.GetInstance().FreezeCommand.Execute(null);
        }
    }
}
