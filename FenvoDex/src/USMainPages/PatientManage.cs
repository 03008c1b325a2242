/*
 * Shows the current patient's details and saved ultrasound images and lets the user switch
 * patient. Construction and Page_Loaded call LoadPatients, which fills the form from the Patient,
 * USExamination and PatientReport singletons and advances a daily serial counter. Setting
 * SelectedDateTime rescans the Patients folder for .snpp files whose group folder carries that
 * date, and fills the bound nameAndPath list. Choosing an entry, or opening a file through the
 * dialog, refills the shared PatientReport image collection in place. The form is then refreshed
 * and the source is marked local.
 */
using Newtonsoft.Json.Linq;
using Panuon.UI.Silver;
using SmartUSControls.USControls;
using FenvoDex.Model;
using FenvoDex.SaveImagesToLocal;
using FenvoDex.USCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using USModels;

namespace FenvoDex.USMainPages
{
    /// <summary>
    /// Tree node holding display text, observation and tips. Children starts as an empty list, so
    /// nodes can be added without a null check.
    /// </summary>
    public class propertyNodeItem
    {
        public string Icon { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string Observation { get; set; }
        public string Tips { get; set; }
        public List<propertyNodeItem> Children { get; set; }

        public propertyNodeItem()
        {
            Children = new List<propertyNodeItem>();
        }
    }
    /// <summary>
    /// PatientManagePage.xaml 的交互逻辑
    /// </summary>
    public partial class PatientManagePage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound as the ItemsSource of SelectedDatePatients. ScreenSelectedDatePatients clears and
        /// refills it in place, so the list box updates without rebinding.
        /// </summary>
        private ObservableCollection<NameAndPath> nameAndPath = new ObservableCollection<NameAndPath>();
        public event PropertyChangedEventHandler? PropertyChanged;
        public PatientReport PatientReport { get => PatientReport.GetInstance(); }
        public DateTime SelectedDateTime
        {
            get => _selectedDateTime;
            set
            {
                // Equality is exact to the tick, so any new value triggers a rescan, even one on
                // the same day.
                if (Equals(_selectedDateTime, value))
                    return;

                _selectedDateTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedDateTime)));
                // The folder rescan runs after listeners are notified. The date picker binds here
                // because the constructor makes the page its DataContext.
                ScreenSelectedDatePatients();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedDateTime)));
            }
        }

        /// <summary>
        /// Valid before the constructor assigns SelectedDateTime. That later assignment has a newer
        /// timestamp, so it passes the equality check and scans.
        /// </summary>
        private DateTime _selectedDateTime = DateTime.Now;
        public PatientManagePage()
        {
            // Throws FormatException if the stored language preference is not numeric.
            int language = int.Parse(USPreferences.GetInstance().GetString("language", "0"));
            Panuon.UI.Silver.Calendar.CalendarCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;

            InitializeComponent();
            btnCancel.Content = FenvoDex.Properties.Resources.Cancel;
            btnOK.Content = FenvoDex.Properties.Resources.OK;
            CaseInfoLabel.Content = FenvoDex.Properties.Resources.PatientInformation;
            IDLabel.Content = FenvoDex.Properties.Resources.ID;
            NameLabel.Content = FenvoDex.Properties.Resources.Name;
            SexLabel.Content = FenvoDex.Properties.Resources.Sex;
            MaleRadioButton.ToolTip = FenvoDex.Properties.Resources.Male;
            FemaleRadioButton.ToolTip = FenvoDex.Properties.Resources.Female;
            SelectePatientBtn.Content = FenvoDex.Properties.Resources.SelectPatient;
            ExamIdLabel.Content = FenvoDex.Properties.Resources.ExamAccessionNumber + ":";
            ExamModalityLabel.Content = FenvoDex.Properties.Resources.ExamModality + ":";
            ExamBodyPartLabel.Content = FenvoDex.Properties.Resources.ExamBodyPart + ":";
            ObsLabel.Content = FenvoDex.Properties.Resources.ReportObs;
            TipsLabel.Content = FenvoDex.Properties.Resources.ReportTips;

            if (language == 2)
            {
                dateTimePicker.IsSundayFirst = true;
            }
            else
            {
                dateTimePicker.IsSundayFirst = false;
            }



            NameLabel.Content = FenvoDex.Properties.Resources.Name;
            SexLabel.Content = FenvoDex.Properties.Resources.Sex;
            MaleRadioButton.ToolTip = FenvoDex.Properties.Resources.Male;
            FemaleRadioButton.ToolTip = FenvoDex.Properties.Resources.Female;
            OtherRadioButton.Content = FenvoDex.Properties.Resources.Other;
            // The Other gender option is hidden only when the UI culture's language is Russian.
            if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "ru")
            {
                OtherRadioButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                OtherRadioButton.Visibility = Visibility.Visible;
            }
            AgeLabel.Content = FenvoDex.Properties.Resources.Age;
            RequestDoc.Content = FenvoDex.Properties.Resources.ReqDoc + ":";
            ExamineDoc.Content = FenvoDex.Properties.Resources.DiagDoc + ":";
            IDLabel.Content = FenvoDex.Properties.Resources.ID;
            IDNOLabel.Content = FenvoDex.Properties.Resources.IDNO + ":";


            // The form is filled before the binding is set up. Assigning SelectedDateTime last
            // triggers the first folder scan.
            LoadPatients();
            ExaminationDateLabel.Content = DateTime.Now.ToString("G");
            dateTimePicker.DataContext = this;
            SelectedDateTime = DateTime.Now;

        }

        /// <summary>
        /// Fills the form from the singletons and the report JSON, and advances the daily serial
        /// number kept in preferences on every call. The constructor, Page_Loaded and both
        /// patient-switching handlers call it, so each of them moves the counter.
        /// </summary>
        private void LoadPatients()
        {
            string language = USPreferences.GetInstance().GetString("language", "0");
            // For language values other than 0 and 1, the ID number panel is collapsed and grid
            // row 3 gets zero height, removing its space.
            if (language != "0" && language != "1")
            {
                IDNOStackPanel.Visibility = Visibility.Collapsed;
              
                infoGrid.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Star);

            }

            // Cleared first, so the boxes stay empty rather than keeping earlier text when the
            // report JSON lacks these entries or fails to parse.
            Tips_TXT.Text = "";
            Obs_TXT.Text = "";
            // Gender is matched by substring against the localised Male, Female and Other texts,
            // in that order. The first match wins; with no match the radio buttons keep their
            // previous state.
            if (Patient.GetInstance().Gender.Contains(FenvoDex.Properties.Resources.Male))
            {
                MaleRadioButton.IsChecked = true;
                FemaleRadioButton.IsChecked = false;
                OtherRadioButton.IsChecked = false;
            }
            else if (Patient.GetInstance().Gender.Contains(FenvoDex.Properties.Resources.Female))
            {
                MaleRadioButton.IsChecked = false;
                FemaleRadioButton.IsChecked = true;
                OtherRadioButton.IsChecked = false;
            }
            else if (Patient.GetInstance().Gender.Contains(FenvoDex.Properties.Resources.Other))
            {
                MaleRadioButton.IsChecked = false;
                FemaleRadioButton.IsChecked = false;
                OtherRadioButton.IsChecked = true;
            }
            // Each patient value starts with its localised label, which is cut off by its length.
            // With a 4-character label and a 10-character Name, Substring(4, 6) shows the last 6
            // characters. A value shorter than its label makes Substring throw.
            int indexOf = FenvoDex.Properties.Resources.Name.Length;
            int endOfName = Patient.GetInstance().Name.Length - indexOf;
            PatientNameTextBox.Text = Patient.GetInstance().Name.Substring(indexOf, endOfName);
            int indexOfID = FenvoDex.Properties.Resources.ID.Length;
            int endOfID = Patient.GetInstance().UserId.Length - indexOfID;
            ExaminationNOLabel.Text = Patient.GetInstance().UserId.Substring(indexOfID, endOfID);
            int indexOfAge = FenvoDex.Properties.Resources.Age.Length;
            int endOfAge = Patient.GetInstance().Age.Length - indexOfAge;
            Birthday.Text = Patient.GetInstance().Age.Substring(indexOfAge, endOfAge);
            ExaminationDoctorTextbox.Text = USExamination.GetInstance().diagDoc;
            VerificatonDoctorTextbox.Text = USExamination.GetInstance().applyDoc;
            IDNO.Text = USExamination.GetInstance().patient.idNO;

            // 流水号
            USPreferences prefs = USPreferences.GetInstance();

            // The fallback date has no zero padding, but the comparison below pads month and day.
            // A missing DATE therefore matches today only when both month and day already have two
            // digits.
            string date = prefs.GetString("DATE", DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString());
            string pn = prefs.GetString("NO", "001");
            // On the same day, NO is parsed and incremented with three-digit padding, so 007
            // becomes 008; int.Parse throws if NO is not numeric. Otherwise the counter restarts
            // at 001 and today's padded date is stored.
            if (date == DateTime.Now.Year.ToString() + (DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00")))
            {
                {
                    int i = int.Parse(pn);
                    i++;
                    pn = i.ToString("000");
                }
                prefs.PutString("NO", pn);
            }
            else
            {
                pn = "001";
                prefs.PutString("NO", pn);
                prefs.PutString("DATE", DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00"));
            }
            // The report takes the hospital name from preferences and defaults to the text
            // Hospital.
            USExamination.GetInstance().report.organization = prefs.GetString("Hospital", "Hospital");


            try
            {
                // Expects a page0 object holding Obs_TXT and Tips_TXT. Any exception, such as
                // page0 not being an object, is swallowed and leaves the boxes as cleared above.
                JObject Data = PatientReport.GetInstance().ReportJson;
                if (Data != null && Data.ContainsKey("page0"))
                {
                    JObject pageInfo = (JObject)Data["page0"];
                    if (pageInfo != null && pageInfo.ContainsKey("Obs_TXT"))
                    {
                        string content = pageInfo["Obs_TXT"].ToString();
                        {
                            Obs_TXT.Text = content;
                        }
                    }
                    if (pageInfo != null && pageInfo.ContainsKey("Tips_TXT"))
                    {
                        string content = pageInfo["Tips_TXT"].ToString();
                        {
                            Tips_TXT.Text = content;
                        }
                    }
                }
            }
            catch (Exception)
            { }



            {
                var scanInfo = USExamination.GetInstance();


                ExamId.Text = scanInfo.examinationID;
                ExamModality.Text = scanInfo.ExamModality;
                ExamBodyPart.Text = scanInfo.ExamBodyPart;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {


        }
        private void Button_Sure(object sender, RoutedEventArgs e)
        {
            string rootDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
            string rootDirectory2 = "\\Patients";
            DirectoryInfo root = new DirectoryInfo(rootDirectory + rootDirectory2);
            if (!root.Exists)
            {
                return;
            }
            foreach (DirectoryInfo item in root.GetDirectories())
            {
                string droot = item.FullName;
                string jsonfile = item.Name + ".json";
                bool isDirectroyExit = Directory.Exists(droot + jsonfile);
            }
            foreach (FileInfo item in root.GetFiles())
            {

            }

        }


        private void Button_Report(object sender, RoutedEventArgs e)
        {
        }

        private void Button_NewCreat(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Lets the user pick a .snpp file and loads its saved images into the shared report. The
        /// dialog runs on a pool thread through Task.Run. Loading runs on the UI thread through
        /// Dispatcher.Invoke, which blocks until it is done, so UltrasoundImages_Copy is set before
        /// the await resumes.
        /// </summary>
        private async void SelectePatientBtn_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<USSavedImage> UltrasoundImages_Copy=null;
            try
            {
                
                UltrasoundImages_Copy = null;
                Cursor = Cursors.Wait;
                await Task.Run(() =>
                {
                    try
                    {
                        // 配置openFileDialog控件的相关属性 
                        Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
                        {
                            Title = FenvoDex.Properties.Resources.SelectFile,
                            Filter = FenvoDex.Properties.Resources.AllFiles + "|*.snpp*"
                        };

                        // 启动openFileDialog控件   
                        if (openFileDialog.ShowDialog() == false) return;

                        // 检查文件是否存在
                        string filepath = openFileDialog.FileName;
                        if (!File.Exists(filepath)) { MessageBox.Show(filepath + " not exist!"); return; }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            Cursor = Cursors.Wait;
                            ObservableCollection<USSavedImage> savedList;
                            savedList = LoadImagesFromLocal.LoadSavedImageList(filepath);
                            PatientReport.CurrentPatientFilePath = filepath;
                            UltrasoundImages_Copy = savedList;
                        }));
                      
                        

                    }
                    catch (Exception) 
                    {
                        Cursor = Cursors.Arrow;
                       
                    }
                });
                // Stays null when the dialog is cancelled, the file is missing or loading throws,
                // so the page is left unchanged in those cases.
                if (UltrasoundImages_Copy == null) { return; }
                // The collection is cleared and refilled rather than replaced, keeping the same
                // instance that lstCategories and PatientReport share.
                PatientReport.UltrasoundSavedImages.Clear();
                foreach (USSavedImage usimage in UltrasoundImages_Copy) { PatientReport.UltrasoundSavedImages.Add(usimage); }
                lstCategories.ItemsSource = PatientReport.UltrasoundSavedImages;
                // Fields are refreshed after the images load and before the source is marked
                // local. The finally block restores the arrow cursor on every exit.
                LoadPatients();
                PatientReport.PatientInfoFromWhere = "local";
                Cursor = Cursors.Arrow;
                return;
            }
            catch (Exception) { return; }
            finally { Cursor = Cursors.Arrow; }

        }

        /// <summary>
        /// Setting SelectedIndex to -1 raises SelectionChanged with no selected item, and that
        /// handler ignores it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            lstCategories.ItemsSource = PatientReport.UltrasoundSavedImages;
            LoadPatients();
            SelectedDatePatients.SelectedIndex = -1;
            ScreenSelectedDatePatients();
        }
        /// <summary>
        /// Expects the layout Patients/&lt;group&gt;/&lt;patient&gt;/&lt;patient&gt;.snpp. The date
        /// comes from the group folder's name: the last underscore-separated segment, up to its
        /// first space, is passed to DateTime.Parse, so for a name shaped like A_B_D T only D is
        /// parsed. Within a group, patients are visited oldest last-write time first.
        /// </summary>
        private void ScreenSelectedDatePatients()
        {
            try
            {
                // Because the bound list is cleared first, a missing root folder or an exception
                // leaves it empty or only partly filled.
                nameAndPath.Clear();
                string rootDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
                string rootDirectory2 = "\\Patients";
                rootDirectory += rootDirectory2;
                if (!Directory.Exists(rootDirectory))
                {
                    return;
                }
                DirectoryInfo root = new DirectoryInfo(rootDirectory);

                foreach (DirectoryInfo item in root.GetDirectories())
                {
                    var partialPatients = item.GetDirectories().OrderBy<DirectoryInfo, DateTime>((u) => u.LastWriteTime).ToList<DirectoryInfo>();
                    foreach (DirectoryInfo patientInfo in partialPatients)
                    {
                        string jsonDir = patientInfo.FullName;
                        string jsonfile = patientInfo.Name + ".snpp";
                        if (!File.Exists(jsonDir + "\\" + jsonfile)) { continue; }

                        try
                        {
                            string[] stringSeparators = new string[] { "_" };
                            // The parsed date depends only on the group name. If that name does
                            // not parse, the inner catch skips every patient of the group.
                            string[] DateTimeStrings = item.Name.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries).Last().Split(' ');
                            DateTime fileDateTime = DateTime.Parse(DateTimeStrings.First());
                            // Time of day is ignored; only the calendar dates are compared.
                            if (_selectedDateTime.Year == fileDateTime.Year &&
                                _selectedDateTime.Month == fileDateTime.Month &&
                                 _selectedDateTime.Day == fileDateTime.Day)
                            {

                                nameAndPath.Add(new NameAndPath(patientInfo.Name, patientInfo.FullName + "\\" + patientInfo.Name + ".snpp"));
                            }
                        }
                        catch (Exception) { };



                    }
                }

                SelectedDatePatients.ItemsSource = nameAndPath;

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Loads the chosen patient's images into the shared report, then refreshes the form and
        /// records the file path and the local source. A null selection returns at once.
        /// </summary>
        private async void SelectedDatePatients_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null) return;
            ListBox patientListBox = (ListBox)sender;
            string path;

            if (patientListBox.SelectedItem == null)
            {
                return;
            }
            NameAndPath selectPatientAndPath = (NameAndPath)patientListBox.SelectedItem;
            path = selectPatientAndPath.Path;

            Cursor = Cursors.Wait;
            // Task.Run only marshals back through Dispatcher.Invoke, so the load and the
            // collection updates run on the UI thread, and the await resumes after they finish.
            await Task.Run(() =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ObservableCollection<USSavedImage> savedList = LoadImagesFromLocal.LoadSavedImageList(path);
                    PatientReport.UltrasoundSavedImages.Clear();
                    foreach (USSavedImage usimage in savedList)
                    {
                        PatientReport.UltrasoundSavedImages.Add(usimage);
                    }
                }
                ));

            });
            Cursor = Cursors.Arrow;

            lstCategories.ItemsSource = PatientReport.UltrasoundSavedImages;
            LoadPatients();
            GC.Collect();
            PatientReport.CurrentPatientFilePath = path;
            PatientReport.PatientInfoFromWhere = "local";
        }
        /// <summary>
        /// List entry that pairs a patient folder name with the full path of its .snpp file. The
        /// constructor sets the fields directly, so no change event fires on creation.
        /// </summary>
        private class NameAndPath
        {
            string path;
            public string Path { get { return path; } set { path = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Path))); } }
            string name;
            public string Name { get { return name; } set { name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); } }
            public NameAndPath(string name, string path)
            {
                this.name = name;
                this.path = path;
            }
            public event PropertyChangedEventHandler? PropertyChanged;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }


}
