/*
 * A WPF dialog that shows and edits the current patient and examination, which live in the
 * process-wide singletons Patient, USExamination and PatientReport rather than in the window. The
 * constructor localizes the labels and calls LoadPatients. LoadPatients copies the singleton
 * values into the controls and advances a per-day examination counter kept in USPreferences.
 * UpdateControlsState then allows editing only when PatientReport.PatientInfoFromWhere is "new".
 * Confirming writes the controls back into the singletons and may create a patient folder;
 * starting a new case or picking a recent patient first saves the open case under "recent", then
 * clears or reloads the shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SmartUSControls.USControlModels;
using SmartUSControls.USControls;
using FenvoDex.Model;

using FenvoDex.SaveImagesToLocal;
using USModels;


namespace FenvoDex.USWindows
{
    public partial class PatientWindowdxl : Window, IComponentConnector
    {
        /// <summary>
        /// Returns the shared PatientReport singleton on every read, so every part of the window
        /// sees the same report state.
        /// </summary>
        public PatientReport PatientReport
        {
            get {
                return PatientReport.GetInstance();
            }
        }

        /// <summary>
        /// Gains one entry, holding the folder name and its .snpp path, for each recent patient
        /// file found by Window_Loaded, alongside the combo box items.
        /// </summary>
        private ObservableCollection<NameAndPath> nameAndPath = new ObservableCollection<NameAndPath>();

        public PatientWindowdxl()
        {
            InitializeComponent();
            
            this.Icon = AppInfo.ApplicationIcon;
            this.btnCancel.Content = Properties.Resources.Cancel;
            this.btnOK.Content = Properties.Resources.OK;
            this.CaseInfoLabel.Content = Properties.Resources.PatientInformation;
            this.IDLabel.Content = Properties.Resources.ID;
            this.NameLabel.Content = Properties.Resources.Name;
            this.SexLabel.Content = Properties.Resources.Sex;
            this.MaleRadioButton.Content = Properties.Resources.Male;
            this.FemaleRadioButton.Content = Properties.Resources.Female;
            this.OtherRadioButton.Content = Properties.Resources.Other;
            // The Other gender choice is hidden whenever the UI culture's two-letter language is
            // Russian; every other language shows it.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "ru")
            {
                this.OtherRadioButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.OtherRadioButton.Visibility = Visibility.Visible;
            }
            this.btnCreateNewCase.Content = Properties.Resources.CreateNewCase;
            this.RecentExamination.Content = Properties.Resources.RecentExamination + ":";
            this.AgeLabel.Content = Properties.Resources.Birthday;
            this.RequestDoc.Content = Properties.Resources.ReqDoc + ":";
            this.ExamineDoc.Content = Properties.Resources.DiagDoc + ":";
            this.IDNOLabel.Content = Properties.Resources.IDNO + ":";
            this.ExamIdLabel.Content = Properties.Resources.ExamAccessionNumber + ":";
            this.ExamModalityLabel.Content = Properties.Resources.ExamModality + ":";
            this.ExamBodyPartLabel.Content = Properties.Resources.ExamBodyPart + ":";
            // Fills the controls from the singletons. The examination date label is set after this
            // call, so it shows the time the dialog opened, not a stored examination date.
            LoadPatients();
            this.ExaminationDateLabel.Content=  DateTime.Now.ToString("G");

            // Row 4 of infoGrid keeps its star height only for the language preference values "0"
            // and "1". Any other value collapses that row to zero height.
            var language = USModels.USPreferences.GetInstance().GetString("language", "0");
            if (language == "0" || language == "1")
            {
                this.infoGrid.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                this.infoGrid.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Star);
            }


        }

        private void LoadPatients()
        {
           
            // Gender is matched with Contains against the localized strings in the order Male,
            // Female, Other, and the first match wins. If none matches, the radio buttons keep
            // their current state.
            if (Patient.GetInstance().Gender.Contains(Properties.Resources.Male))
            {
                this.MaleRadioButton.IsChecked = true;
                this.FemaleRadioButton.IsChecked = false;
                this.OtherRadioButton.IsChecked = false;

            }
            else if (Patient.GetInstance().Gender.Contains(Properties.Resources.Female))
            {
                this.MaleRadioButton.IsChecked = false;
                this.FemaleRadioButton.IsChecked = true;
                this.OtherRadioButton.IsChecked = false;
            }
            else if (Patient.GetInstance().Gender.Contains(Properties.Resources.Other))
            {
                this.MaleRadioButton.IsChecked = false;
                this.FemaleRadioButton.IsChecked = false;
                this.OtherRadioButton.IsChecked = true;
            }
            // The stored Name carries the localized Name label as a prefix, and the prefix is
            // removed by length. For example, with a 4-character label and the stored value
            // "NameAnna", Substring(4, 4) gives "Anna". Name must be at least as long as the
            // label, or Substring throws.
            int i_name_lenth = Properties.Resources.Name.Length;
            int j_name_lenth = Patient.GetInstance().Name.Length - i_name_lenth;
            this.PatientNameTextBox.Text = Patient.GetInstance().Name.Substring(i_name_lenth, j_name_lenth);
          


            int i_ID_length = Properties.Resources.ID.Length;
            int j_ID_length = Patient.GetInstance().UserId.Length - i_ID_length;
            this.patientID.Text = Patient.GetInstance().UserId.Substring(i_ID_length, j_ID_length);
            // The ID box ends up showing OnlyUserID, which replaces the prefix-stripped UserId
            // assigned just above. That Substring still runs, so UserId must be at least as long
            // as the ID label.
            this.patientID.Text= Patient.GetInstance().OnlyUserID;

            // A birthday that DateTime.Parse cannot read is ignored. The text box keeps the stored
            // string and SelectedDateTime keeps its previous value.
            try
            {
                this.Birthday.Text = Patient.GetInstance().Birthday;
                this.Birthday.SelectedDateTime = DateTime.Parse(this.Birthday.Text);
            }
            catch(Exception e)
            {
            }

            this.ExaminationDoctorTextbox.Text = USExamination.GetInstance().diagDoc;
            this.VerificatonDoctorTextbox.Text = USExamination.GetInstance().applyDoc;
            this.IDNO.Text = USExamination.GetInstance().patient.idNO;
            USPreferences pre = USPreferences.GetInstance();
            // Per-day examination counter. If the stored DATE equals today as zero-padded year,
            // month and day, NO goes up by one ("007" becomes "008"). Otherwise NO restarts at
            // "001" and DATE is set to today. The default DATE is built without padding, so when
            // no DATE is stored and the month or day has one digit, the default never matches and
            // the counter restarts.
            String date = pre.GetString("DATE", DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString());
            string ex_no = pre.GetString("NO", "001");
            if (date == DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00"))
            {
                // A stored NO that is not numeric makes int.Parse throw here, and nothing in this
                // method catches it.
                int no = int.Parse(ex_no);
                no++;
                ex_no = no.ToString("000");
                pre.PutString("NO", ex_no);
            }
            else
            {
                ex_no = "001";
                pre.PutString("NO", ex_no);
                pre.PutString("DATE", DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00"));
            }

            // The report organization always comes from the Hospital preference, and the literal
            // "Hospital" is used when none is stored.
            USExamination.GetInstance().report.organization = pre.GetString("Hospital",  "Hospital");
            this.ExamId.Text = USExamination.GetInstance().examinationID;

            this.ExamModality.Text = USExamination.GetInstance().ExamModality;
            this.ExamBodyPart.Text = USExamination.GetInstance().ExamBodyPart;

            // Runs last so the enabled state reflects PatientReport.PatientInfoFromWhere as it
            // stands after the fields are filled.
            this.UpdateControlsState();

        }


        /// <summary>
        /// Only the source value "new" enables the patient and examination fields. "recent" and
        /// every other value, including "local", leave all of them read-only.
        /// </summary>
        void UpdateControlsState()
        {
            if (PatientReport.PatientInfoFromWhere == "new")
            {
                this.PatientNameTextBox.IsEnabled = true;
                this.sp.IsEnabled = true;
                this.Birthday.IsEnabled = true;
                this.IDNO.IsEnabled = true;
                this.VerificatonDoctorTextbox.IsEnabled = true;
                this.ExaminationDoctorTextbox.IsEnabled = true;
                this.patientID.IsEnabled = true;

                this.ExamId.IsEnabled = true;
                this.ExamModality.IsEnabled = true;
                this.ExamBodyPart.IsEnabled = true;
            }
            else if (PatientReport.PatientInfoFromWhere == "recent")
            {
                this.PatientNameTextBox.IsEnabled = false;
                this.sp.IsEnabled = false;
                this.Birthday.IsEnabled = false;
                this.IDNO.IsEnabled = false;
                this.VerificatonDoctorTextbox.IsEnabled = false;
                this.ExaminationDoctorTextbox.IsEnabled = false;
                this.patientID.IsEnabled = false;

                this.ExamId.IsEnabled = false;
                this.ExamModality.IsEnabled = false;
                this.ExamBodyPart.IsEnabled = false;

            }
            else // local
            {
                this.PatientNameTextBox.IsEnabled = false;
                this.sp.IsEnabled = false;
                this.Birthday.IsEnabled = false;
                this.IDNO.IsEnabled = false;
                this.VerificatonDoctorTextbox.IsEnabled = false;
                this.ExaminationDoctorTextbox.IsEnabled = false;
                this.patientID.IsEnabled = false;

                this.ExamId.IsEnabled = false;
                this.ExamModality.IsEnabled = false;
                this.ExamBodyPart.IsEnabled = false;

            }
        }

        /// <summary>
        /// Cancel writes nothing back to the singletons. The window closes only when the HideWindow
        /// storyboard finishes, so if that resource is missing the window stays open.
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
           
            Storyboard storyboard = (Storyboard)this.Resources["HideWindow"];
            if (storyboard != null)
            {
                storyboard.Completed += (object s, EventArgs e1) => {
                    Close();
                };
                storyboard.Begin(this);
            }
        }



        void Button_Sure(object sender, RoutedEventArgs e)
        {

            try
            {
                // Underscores become spaces so the name cannot add separators to the name_date
                // folder name built further down.
                String name = this.PatientNameTextBox.Text.ToString().Replace("_", " ");
                this.PatientNameTextBox.Text = name;
                // The name is checked as a path segment under ApplicationBase\WirelessUSG. A
                // rejected name is cleared and a message is shown, but saving continues with the
                // empty name, and any exception from the check is swallowed.
                if (!IsCorrectPath(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG" + "\\" + name))
                {
                    this.PatientNameTextBox.Text = "";
                    MessageBox.Show(Properties.Resources.NameCannotContainsCharacters  );
                }
            }
            catch (Exception e1)
            {

            }

           
            // A new patient folder is skipped only when the singleton already holds a non-empty
            // OnlyName equal to the text now in the box.
            bool new_created_patient_folder_is_needed = true;
            if (Patient.GetInstance().OnlyName != "")
            {
                if (Patient.GetInstance().OnlyName == this.PatientNameTextBox.Text)
                {
                    new_created_patient_folder_is_needed = false;
                }
            }
          
            Patient.GetInstance().Name = this.PatientNameTextBox.Text;
            Patient.GetInstance().UserId = this.patientID.Text;
            // Age in whole years is total days divided by 365, truncated. For example, 3650 days
            // gives 10, and 3649 days gives 9.
            int ageInt = (int)((DateTime.Now.Subtract(this.Birthday.SelectedDateTime)).TotalDays / 365);
            // The checks run independently, so if more than one radio button reported checked, the
            // last one (Other) would win.
            if (MaleRadioButton.IsChecked.GetValueOrDefault())
            {
                Patient.GetInstance().Gender = Properties.Resources.Male;
            }
            if (FemaleRadioButton.IsChecked.GetValueOrDefault())
            {
                Patient.GetInstance().Gender = Properties.Resources.Female;
            }
            if (OtherRadioButton.IsChecked.GetValueOrDefault())
            {
                Patient.GetInstance().Gender = Properties.Resources.Other;
            }
            Patient.GetInstance().Birthday = this.Birthday.Text;
            Patient.GetInstance().Age = ageInt.ToString();

            USExamination.GetInstance().patient.name = this.PatientNameTextBox.Text.ToString();
            USExamination.GetInstance().patient.idNO = this.IDNO.Text.ToString();
            // Numeric gender codes are 1 for male, 0 for female and 2 for other. With none
            // checked, patient.gender keeps its previous value. IsChecked.Value needs a non-null
            // state; Button_NewCreat sets false, not null.
            if (this.MaleRadioButton.IsChecked.Value == true)
            {
                USExamination.GetInstance().patient.gender = 1;
            }
            else if (this.FemaleRadioButton.IsChecked.Value == true)
            {
                USExamination.GetInstance().patient.gender = 0;
            }else if (this.OtherRadioButton.IsChecked.Value == true)
            {
                USExamination.GetInstance().patient.gender = 2;
            }
            try
            {
                // If reading OnlyAge throws, the exception is swallowed and patient.age keeps its
                // old value.
                USExamination.GetInstance().patient.age = Patient.GetInstance().OnlyAge;
            }
            catch(Exception e1)
            {

            }
            USExamination.GetInstance().examinationID = this.ExamId.Text.ToString();
            USExamination.GetInstance().patientID = this.patientID.Text.ToString();
            USExamination.GetInstance().applyDoc = this.VerificatonDoctorTextbox.Text.ToString();
            USExamination.GetInstance().diagDoc = this.ExaminationDoctorTextbox.Text.ToString();
            // The examination date is stamped only for new cases, from the label set when the
            // dialog opened or when Button_NewCreat ran. A recent case keeps its stored date.
            if(PatientReport.PatientInfoFromWhere == "new")
            {
                USExamination.GetInstance().date = this.ExaminationDateLabel.Content.ToString();
            }
            

            USExamination ins = USExamination.GetInstance();
            ins.examinationID = this.ExamId.Text;
            ins.ExamModality = this.ExamModality.Text;
            ins.ExamBodyPart = this.ExamBodyPart.Text;

            USExamination examination = USExamination.GetInstance();
            string name_0 = examination.patient.name;
            if (name_0 != "")
            {
               

                // The folder name joins patient name and date with "_", then replaces '/' and ':'
                // with '-', so a date text like 3/5 10:15 becomes 3-5 10-15.
                string date_0 = examination.date;
                String str = name_0 + "_" + date_0;
                str = str.Replace('/', '-').Replace(':', '-');

                String yearmonthday = "";
                DateTime dt;
                // If the date does not parse, dt stays DateTime.MinValue and the folder date
                // becomes "1-1-1". Month and day are not zero-padded.
                DateTime.TryParse(date_0, out dt);

                yearmonthday = dt.Year.ToString() +"-"
                    + dt.Month.ToString() + "-" 
                    + dt.Day.ToString();

                // A recent patient that already has a file path reuses its folder. Otherwise a
                // folder is generated only when the name changed, and the report page (if one
                // exists) is reset to match the new patient.
                if (!(PatientReport.PatientInfoFromWhere == "recent" && PatientReport.CurrentPatientFilePath != ""))
                {
                    if (new_created_patient_folder_is_needed)
                    {
                        AppInfo.GeneratePatientFolder(yearmonthday, str);
                        MainWindow.reportPage?.ResetReport();

                    }
                   
                }
            }



            // The window closes only after the hide animation completes, the same way Cancel does.
            Storyboard storyboard = (Storyboard)this.Resources["HideWindow"];
            if (storyboard != null)
            {
                storyboard.Completed += (object s, EventArgs e1) => {
                    Close();
                };
                storyboard.Begin(this);
            }

        }


       /// <summary>
       /// After the user confirms, the open case is archived under "recent" unless its source is
       /// "local". Then every field and singleton value is cleared, the source is set to "new" and
       /// editing is re-enabled.
       /// </summary>
       void Button_NewCreat(object sender, RoutedEventArgs e)
        {
            MessageBoxResult dialogResult = MessageBox.Show(FenvoDex.Properties.Resources.DeleteExamInfo, FenvoDex.Properties.Resources.Tips, MessageBoxButton.OKCancel);
            if (dialogResult == MessageBoxResult.OK)
            {
                PatientReport.GetInstance().ReportJson = new JObject();

                USExamination examination = USExamination.GetInstance();
                string name = examination.patient.name;
                if (name != "")
                {
                    string date = examination.date;
                    String str = name + "_" + date;
                    str = str.Replace('/', '-').Replace(':', '-');

                    // Cases opened from "local" are not written again. Other cases are saved as
                    // folder\name_date.snpp, the layout Window_Loaded looks for.
                    if (PatientReport.PatientInfoFromWhere != "local")
                    {
                        string folderName = AppInfo.GeneratePatientFolder("recent", str);
                        string filePath = folderName + "\\" + str + ".snpp";
                        SaveImagesToLocal.SaveImagesToLocal.SavePatientData(PatientReport.UltrasoundSavedImages, USExamination.GetInstance(), folderName, filePath);

                    }
                }


                // The images are cleared only after SavePatientData has had them, so they are part
                // of the archived case.
                PatientReport.UltrasoundSavedImages.Clear();
                this.PatientNameTextBox.Text ="";
                this.MaleRadioButton.IsChecked= false;
                this.FemaleRadioButton.IsChecked= false;
                this.OtherRadioButton.IsChecked= false;
                this.patientID.Text= "";
                this.IDNO.Text= "";
                this.VerificatonDoctorTextbox.Text="";
                this.ExaminationDoctorTextbox.Text="";

                this.ExamBodyPart.Text = "";
                this.ExamId.Text = "";

                this.Birthday.Text = "";
                USExamination.GetInstance().applyDoc= "";
                USExamination.GetInstance().examinationID= "";
                USExamination.GetInstance().diagDoc= "";
                USExamination.GetInstance().date = "";
                USExamination.GetInstance().obs = "";
                USExamination.GetInstance().tips = "";
                USExamination.GetInstance().ExamBodyPart= "";
                USExamination.GetInstance().examinationID = "";
                USExamination.GetInstance().patient.name = "";
                USExamination.GetInstance().patient.age = "";
                USExamination.GetInstance().patient.gender = 0;
                USExamination.GetInstance().patient.idNO = "";
                USExamination.GetInstance().patient.patientNumber = "";

                USExamination.GetInstance().ReportImages.Clear();


                Patient.GetInstance().Age= "";
                Patient.GetInstance().Gender  = "";

                Patient.GetInstance().Name  = "";
                Patient.GetInstance().UserId= "";

                // A fresh timestamp is set for the new case; Button_Sure copies it into the
                // examination date on confirm.
                this.ExaminationDateLabel.Content = DateTime.Now.ToString("G");

                PatientReport.CurrentPatientFilePath = "";
                PatientReport.PatientInfoFromWhere = "new";

                // Called after the source becomes "new", so every input becomes editable again.
                UpdateControlsState();

                MainWindow.reportPage.ResetReport();
            }
        }


        /// <summary>
        /// Holds a recent patient's display name and .snpp path. The setters raise PropertyChanged
        /// with the property name, but the constructor assigns the fields directly, so no event
        /// fires on construction.
        /// </summary>
        class NameAndPath
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public NameAndPath(string name, string path)
            {
                this.name = name;
                this.path = path;
            }


            private string path;
            public string Path
            {
                get
                {
                    return path;
                }
                set
                {
                    path = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Path"));
                    }
                }
            }

            private string name;

            public string Name
            {
                get { return name; }
                set {
                    name = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                    }
                }
            }
        }

        /// <summary>
        /// Scans ApplicationBase\WirelessUSG\Patients\recent. A subfolder is listed only if it
        /// contains a file named after itself, so folder X needs X\X.snpp. If the directory is
        /// missing, the combo box keeps its current items.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
          
            String directory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG" + "\\Patients\\recent";
            if (!System.IO.Directory.Exists(directory)) return;

            System.IO.DirectoryInfo folder = new DirectoryInfo(directory);
            ObservableCollection<USComboBoxItemModel> itemList = new ObservableCollection<USComboBoxItemModel>();
            foreach (System.IO.DirectoryInfo subfolder in folder.GetDirectories())
            {
                string subfolderPath = subfolder.FullName;
                string subfilename = subfolder.Name + ".snpp";
                if (System.IO.File.Exists(subfolderPath + "\\" + subfilename))
                {
                    nameAndPath.Add(new NameAndPath(subfolder.Name, subfolder.FullName + "\\" + subfolder.Name + ".snpp"));
                    itemList.Add(new USComboBoxItemModel
                    {
                        Header = subfolder.Name,
                        Value = subfolder.FullName + "\\" + subfolder.Name + ".snpp"

                    });
                }
            }
            // The item's Header is the folder name and its Value is the full .snpp path, which
            // RecentPatients_SelectionChanged reads back.
            this.RecentPatients.BindingItems = itemList;
        }

        /// <summary>
        /// Switching patients first saves the open case exactly as Button_NewCreat does. It then
        /// loads the chosen .snpp images into the shared list and marks the source "recent", so the
        /// reloaded fields are read-only.
        /// </summary>
        private async void RecentPatients_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null != sender)
            {
                ComboBox cb = (ComboBox)sender;
                if (null != cb.SelectedItem)
                {
                    // The report JSON is replaced with an empty object before the switch, so no
                    // report content from the previous patient remains.
                    PatientReport.GetInstance().ReportJson = new JObject();

                    USExamination examination = USExamination.GetInstance();
                    string name = examination.patient.name;
                    if (name != "")
                    {
                        string date = examination.date;
                        String str = name + "_" + date;
                        str = str.Replace('/', '-').Replace(':', '-');

                        if (PatientReport.PatientInfoFromWhere != "local")
                        {
                            string folderName = AppInfo.GeneratePatientFolder("recent", str);
                            string filePath = folderName + "\\" + str + ".snpp";
                            SaveImagesToLocal.SaveImagesToLocal.SavePatientData(PatientReport.UltrasoundSavedImages, USExamination.GetInstance(), folderName, filePath);

                        }
                    }



                    PatientReport.UltrasoundSavedImages.Clear();



                    USComboBoxItem SelectedItem = (USComboBoxItem)cb.SelectedItem;
                    string path = (string)SelectedItem.Value;

                    this.Cursor = Cursors.Wait;
                    // Task.Run only waits 50 ms. The load itself is marshalled back through
                    // Dispatcher.Invoke and runs on the UI thread, which keeps the collection
                    // changes on the thread that owns them while the wait cursor shows.
                    await Task.Run(() =>
                    {
                        Thread.Sleep(50);
                        Dispatcher.Invoke(() =>
                        {
                            var list = SaveImagesToLocal.LoadImagesFromLocal.LoadSavedImageList(path);
                            PatientReport.UltrasoundSavedImages.Clear();
                            foreach (var it in list)
                            {
                                PatientReport.UltrasoundSavedImages.Add(it);
                            }
                        });
                    }
                    );
                    this.Cursor = Cursors.Arrow;
                    // Forces a collection after the previous image list has been replaced.
                    GC.Collect();

                    // The path and source are set before LoadPatients, so UpdateControlsState sees
                    // "recent" and Button_Sure later reuses this path instead of making a folder.
                    PatientReport.CurrentPatientFilePath = path;
                    PatientReport.PatientInfoFromWhere = "recent";


                    this.LoadPatients();
                }
            }
        }

        /// <summary>
        /// Applies the same underscore replacement and path check as Button_Sure when the name box
        /// loses focus, so a bad name is cleared before it is confirmed.
        /// </summary>
        private void PatientNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                String name = this.PatientNameTextBox.Text.ToString().Replace("_", " ");
                this.PatientNameTextBox.Text = name;
                if (!IsCorrectPath(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG" + "\\" + name))
                {
                    this.PatientNameTextBox.Text = "";
                    MessageBox.Show(FenvoDex.Properties.Resources.NameCannotContainsCharacters );
                }
            }
            catch (Exception e1)
            {

            }


        }


        /// <summary>
        /// Returns false for an empty string. Otherwise the pattern allows an optional drive prefix
        /// such as C:\ and then any characters except / : * ? " &lt; &gt; | and comma; backslashes
        /// are allowed. Callers pass the full path, so the drive colon is consumed by the prefix,
        /// and a name like "Anna:Lee" fails because of its second colon.
        /// </summary>
        public static bool IsCorrectPath(string path)
        {
            if (path == string.Empty)
                return false;
            Regex r = new Regex(@"^([a-zA-Z]:\\)?[^\/\:\*\?\""\<\>\|\,]*$");
            return r.IsMatch(path);
        }
    }
}
