using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenvoDex.Examinations;
using FenvoDex.Factories;
using FenvoDex.Model;
using FenvoDex.SaveImagesToLocal;
using FenvoDex.USMainPages;
using FenvoDex.USPages.Magnetism;
using FenvoDex.USTools;
using FenvoDex.USViewers;
using FenvoDex.USWindows;
using TorriLin.OldUSKit;
using USModels;

namespace FenvoDex
{
    /// <summary>
    /// The main window: the imaging screen, with one button for each job that has no other way in.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The report of the current exam; made at start because the patient, save and load jobs
        /// use it from then on.
        /// </summary>
        public static ReportMultipleStylePage reportPage;

        public MainWindow()
        {
            reportPage = new ReportMultipleStylePage();
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;
            MainFrame.Content = UltrasoundPage.GetInstance();
            FreezeButton.Command = UltrasoundPage.GetInstance().FreezeCommand;
            USMeasureFactory.BuildMeasureMenu(MeasureMenu, () => UltrasoundPage.GetInstance().CurrentViewer);
            // Saved M-mode and PW measures are scaled to the screen they are loaded into.
            MainFrame.SizeChanged += (s, a) =>
            {
                LoadImagesFromLocal.CanvasHeight = (int)a.NewSize.Height;
                LoadImagesFromLocal.GeneralWidth = LoadImagesFromLocal.BMWidth = (int)a.NewSize.Width;
            };
        }

        /// <summary>The probe's mode for each entry of the mode box.</summary>
        private static readonly ProbeMode[] probeModes = { ProbeMode.B, ProbeMode.B, ProbeMode.B, ProbeMode.MODE_COLOR, ProbeMode.MODE_PDI, ProbeMode.PW, ProbeMode.MODE_COLOR, ProbeMode.MODE_COLOR, ProbeMode.MODE_PDI, ProbeMode.PW };

        /// <summary>
        /// B/M is B frames that EVRELIOManager turns into M images; the dual views (B, colour,
        /// power, PW) put the probe's frames into the side USBBViewer chooses; duplex is colour
        /// that USCDExViewer switches to PW and back.
        /// </summary>
        private void ModeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            EVRELIOManager manager = EVRELIOManager.GetInstance(null);
            ProbeMode[] imageModes = { ProbeMode.B, ProbeMode.M, ProbeMode.MODE_BB, ProbeMode.MODE_COLOR, ProbeMode.MODE_PDI, ProbeMode.PW, ProbeMode.MODE_COLOR, ProbeMode.MODE_BB, ProbeMode.MODE_BB, ProbeMode.MODE_BB };
            int index = ModeBox.SelectedIndex;
            manager.OperateProbe.SetDriverMode(probeModes[index]);
            manager.CurrentDriverMode = imageModes[index];
            UltrasoundPage.GetInstance().DuplexMode = index == 6;
        }

        /// <summary>
        /// Sets the gain of the mode the probe is in: B (also B/M and dual B), colour and power,
        /// or PW, alone or in a dual view; in duplex the mode that USCDExViewer's colour and PW
        /// buttons last set.
        /// </summary>
        private void GainSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded)
            {
                return;
            }
            EVRELIOManager manager = EVRELIOManager.GetInstance(null);
            int gain = (int)e.NewValue;
            switch (UltrasoundPage.GetInstance().DuplexMode ? manager.CurrentDriverMode : probeModes[ModeBox.SelectedIndex])
            {
                case ProbeMode.MODE_COLOR:
                case ProbeMode.MODE_PDI:
                    manager.OperateProbe.SetBCGain(gain);
                    break;
                case ProbeMode.MODE_PW:
                    manager.OperateProbe.SetBDGain(gain);
                    break;
                default:
                    manager.OperateProbe.SetGain(gain);
                    break;
            }
        }

        /// <summary>
        /// Sets the B-mode focus, by index (the depths ChangeFocus steps through).
        /// </summary>
        private void FocusSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsLoaded)
            {
                EVRELIOManager.GetInstance(null).OperateProbe.SetFocusPos((int)e.NewValue);
            }
        }

        /// <summary>
        /// The biopsy guides, each with its adjust buttons (which the viewers' own buttons hide),
        /// and the image flips, which the viewers apply to the image and the guides.
        /// </summary>
        private void InPlaneGuide_Click(object sender, RoutedEventArgs e)
        {
            Biopsy.GetInstance().InPlaneVisible = Biopsy.GetInstance().InPlaneFivebuttonsVisible = ((ToggleButton)sender).IsChecked == true ? Visibility.Visible : Visibility.Hidden;
        }

        private void OutPlaneGuide_Click(object sender, RoutedEventArgs e)
        {
            Biopsy.GetInstance().OutPlaneVisible = Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = ((ToggleButton)sender).IsChecked == true ? Visibility.Visible : Visibility.Hidden;
        }

        private void FlipLeftRight_Click(object sender, RoutedEventArgs e)
        {
            Biopsy.GetInstance().HorizontalRevert = ((ToggleButton)sender).IsChecked == true;
        }

        private void FlipUpDown_Click(object sender, RoutedEventArgs e)
        {
            Biopsy.GetInstance().VerticalRevert = ((ToggleButton)sender).IsChecked == true;
        }

        /// <summary>
        /// Adds the shown image, with its measures and a picture of the viewer, to the exam, and
        /// makes a DICOM file of it for the PACS window's C-Store page.
        /// </summary>
        private void SaveImage_Click(object sender, RoutedEventArgs e)
        {
            USViewer viewer = UltrasoundPage.GetInstance().CurrentViewer;
            if (viewer?.generalImage == null || viewer.ActualWidth < 1 || viewer.ActualHeight < 1)
            {
                return;
            }
            RenderTargetBitmap picture = new RenderTargetBitmap((int)viewer.ActualWidth, (int)viewer.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            picture.Render(viewer);
            PatientReport.GetInstance().UltrasoundSavedImages.Add(new USSavedImage(viewer.generalImage, viewer.MarkView.TheMarkGroup, picture));
            wirelessusg3.DcmConverter.SaveDICOM(picture, viewer.generalImage);
        }

        private void Patient_Click(object sender, RoutedEventArgs e)
        {
            new PatientWindowdxl { Owner = this }.ShowDialog();
        }

        private void Patients_Click(object sender, RoutedEventArgs e)
        {
            new Window { Title = "Patients", Owner = this, Content = new PatientManagePage() }.Show();
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            Window window = new Window { Title = "Report", Owner = this, Content = reportPage };
            window.Closed += (s, a) => window.Content = null;
            window.Show();
        }

        private void SimpleReport_Click(object sender, RoutedEventArgs e)
        {
            new Window { Title = "Report", Owner = this, Content = new ReportDocPage() }.Show();
        }

        private void SaveExam_Click(object sender, RoutedEventArgs e)
        {
            reportPage.SaveReportButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void OpenExam_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "*.snpp|*.snpp" };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }
            var images = LoadImagesFromLocal.LoadSavedImageList(dialog.FileName);
            if (images == null)
            {
                return;
            }
            PatientReport.GetInstance().UltrasoundSavedImages.Clear();
            foreach (USSavedImage image in images)
            {
                PatientReport.GetInstance().UltrasoundSavedImages.Add(image);
            }
            PatientReport.CurrentPatientFilePath = dialog.FileName;
            PatientReport.PatientInfoFromWhere = PatientReport.Where_local;
        }

        private void Pacs_Click(object sender, RoutedEventArgs e)
        {
            new PACSWin { Owner = this }.ShowDialog();
        }

        private void WiFi_Click(object sender, RoutedEventArgs e)
        {
            new WiFiWindow { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// The needle view, which hosts the needle parameter page.
        /// </summary>
        private void Needle_Click(object sender, RoutedEventArgs e)
        {
            new Window { Title = "Needle", Owner = this, Width = 1280, Height = 800, Content = new Frame { NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden, Content = new NeedlePage() } }.Show();
        }

        private void Calibration_Click(object sender, RoutedEventArgs e)
        {
            new InsideCalibrationWindow { Owner = this }.Show();
        }

        private void Sensors_Click(object sender, RoutedEventArgs e)
        {
            new Sensor3ValuesWindow { Owner = this }.Show();
        }

        private void SaveLocation_Click(object sender, RoutedEventArgs e)
        {
            new Window { Title = "Save location", Owner = this, SizeToContent = SizeToContent.WidthAndHeight, Content = new CalroLin.Windowing.SaveLocationSetting { Width = 520 } }.ShowDialog();
        }

        /// <summary>
        /// The examinations of the connected probe, by their display names.
        /// </summary>
        private void ExamBox_DropDownOpened(object sender, EventArgs e)
        {
            USExamUSManager exams = USExamUSManager.GetInstance();
            ExamBox.ItemsSource = exams.examinations.Select(exam => exams.GenerateDisplayNameByExaminationName(exam.examinationName)).ToList();
            ExamBox.SelectedIndex = exams.ExaminationSelectedIndex;
        }

        /// <summary>
        /// The examination chosen is selected and its settings are sent to the probe.
        /// </summary>
        private void ExamBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            USExamUSManager exams = USExamUSManager.GetInstance();
            if (ExamBox.SelectedIndex >= 0 && ExamBox.SelectedIndex != exams.ExaminationSelectedIndex)
            {
                exams.SelectExamination(ExamBox.SelectedIndex);
            }
        }

        private IAdjustScreen adjustScreen;

        /// <summary>
        /// The brightness of this window's monitor (DXVA2, else the GDI32 gamma ramp); the slider
        /// stays off when neither works.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr handle = new WindowInteropHelper(this).Handle;
            IAdjustScreen screen = AdjustScreenBuilder.CreateAdjustScreen(handle);
            short minimum = 0, current = 0, maximum = 0;
            if (screen != null && screen.GetBrightness(handle, ref minimum, ref current, ref maximum))
            {
                BrightnessSlider.Minimum = minimum;
                BrightnessSlider.Maximum = maximum;
                BrightnessSlider.Value = current;
                BrightnessSlider.IsEnabled = true;
                adjustScreen = screen;
            }
        }

        private void BrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            adjustScreen?.SetBrightness(new WindowInteropHelper(this).Handle, (short)Math.Round(e.NewValue));
        }
    }
}
