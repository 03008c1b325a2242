/*
 * Reads a saved examination file (a JSON object on disk) and rebuilds from it the patient and
 * examination singletons, the report shown by the report page, and a list of saved ultrasound
 * images. LoadSavedImageList checks that the file exists and hands it to ReloadFile, which reads
 * and parses the text. If the file holds an Examination section but no Report, ReloadFile first
 * turns that section into report JSON, copying the template, logo and report images into the
 * file's folder. It then reads FileInfo.Version and walks the top-level keys, filling Patient or
 * USExamination, loading a stored Report, or passing Rawimage entries to InitSourceImages.
 * InitSourceImages picks a builder by probetype for version 0 and by imagetype otherwise, and
 * IsInFolder keeps every file name taken from the JSON inside the saved file's folder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorriLin.OldUSKit;
using TorriLin.EVRELIOImages;
using OldReportLoader;
using OldUSKit.USDSC;
using FenvoDex.Converters;
using FenvoDex.Model;
using FenvoDex.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using USMeasures;
using USModels;

namespace FenvoDex.SaveImagesToLocal
{
    public partial class LoadImagesFromLocal
    {
        /// <summary>
        /// Layout sizes kept in static properties, so they are shared process-wide and the last
        /// value set applies to every caller.
        /// </summary>
        public static int CanvasHeight { get; set; }
        public static int GeneralWidth { get; set; }
        public static int BMWidth { get; set; }
        /// <summary>
        /// Derived on each read rather than stored. For example, with BMWidth at 800 and a ruler
        /// width of 60, PWWidth is 740; the cast to int drops any fractional part of the
        /// difference.
        /// </summary>
        public static int PWWidth
        {
            get
            {
                return (int)(BMWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH);
            }
        }

        /// <summary>
        /// 从本地加载已存储的文件
        /// </summary>
        public static ObservableCollection<USSavedImage> LoadSavedImageList(string filepath)
        {
            // Any exception from reading, parsing or building the images is logged here and turned
            // into a null result. Callers must therefore treat null as meaning a missing file, an
            // empty JSON object or a failed load.
            try
            {
                // A missing file shows a message box, which needs a UI thread, and returns null
                // without throwing.
                if (!File.Exists(filepath))
                {
                    MessageBox.Show(filepath + " not exist!");
                    return null;
                }

                return ReloadFile(filepath);
            }
            catch (Exception ex)
            {
                USLog.LogInfo(ex.ToString());
            }
            return null;
        }


        /// <summary>
        /// Reads the whole file, converts an Examination-only file into report JSON, fills the
        /// Patient and USExamination singletons, and collects one USSavedImage for each top-level
        /// entry that carries a buildable Rawimage. It returns null for an empty JSON object. Every
        /// other exception propagates to LoadSavedImageList.
        /// </summary>
        private static ObservableCollection<USSavedImage> ReloadFile(string filepath)
        {
            // Only Parent and Parent.Name are used from this object, so every relative file name
            // in the JSON is resolved against the folder that holds the saved file.
            var fileInfo = new DirectoryInfo(filepath);
            ObservableCollection<USSavedImage> theImageList = new ObservableCollection<USSavedImage>();
            StringBuilder sb = new StringBuilder();
            // FileShare.ReadWrite lets the file be read even while another handle has it open for
            // writing.
            using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    string tmp;
                    // ReadLine strips line breaks and the lines are joined with no separator. The
                    // result still parses because whitespace between JSON tokens carries no
                    // meaning.
                    while ((tmp = sr.ReadLine()) != null)
                    {
                        sb.Append(tmp);
                    }
                }
            }

            // JObject.Parse throws if the text is malformed or its root is not an object.
            // LoadSavedImageList catches that and returns null.
            JObject allJson = JObject.Parse(sb.ToString());

            // A file containing only {} returns null here, before the report JSON is reset below.
            if (allJson.Count <= 0)
            {
                return null;
            }

            // The report JSON is cleared before any branch runs, so a report from a previously
            // loaded file does not survive when this file has no report.
            PatientReport.GetInstance().ReportJson=new JObject();
            var ReportImagesFolder = fileInfo.Parent.FullName.ToString();
            // Applies to files with an Examination section but no Report. Their report JSON is
            // assembled here from examination fields. Files that do have a Report key skip this
            // block and load the stored report inside the loop below.
            if (allJson.ContainsKey("Examination") && !allJson.ContainsKey("Report"))
            {
                // The template follows the UI culture. Only "en-us", compared in lower case, picks
                // the English template; every other culture gets the default one.
                string ReportTempletePath = AppInfo.GetAppPath() + "\\ReportTemplates\\report.xaml";
                if (Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "en-us")
                {
                    ReportTempletePath = AppInfo.GetAppPath() + "\\ReportTemplates\\report-en.xaml";
                }
                // The template overwrites any report.xaml already in the examination folder. If
                // the template is absent, nothing is copied, but SetReport is still called with
                // this folder.
                if (File.Exists(ReportTempletePath))
                {
                    File.Copy(ReportTempletePath, ReportImagesFolder + "\\report.xaml", true);
                }

                // The cast throws InvalidCastException if Examination is not a JSON object, and
                // the whole load then returns null.
                var oldItem = (JObject)allJson["Examination"];
                JObject myjson = new JObject();

                // The application logo is copied into the examination folder under a fixed name.
                // InstitutionLogo_IMG is added to the JSON whether or not the copy took place.
                string logoPathOld = AppInfo.GetAppPath() + "\\logo.png";
                string logoPathNew = fileInfo.Parent.FullName + "\\InstitutionLogo_IMG.png";
                if (File.Exists(logoPathOld))
                {

                    File.Copy(logoPathOld, logoPathNew, true);

                }

                // Report values ending in _IMG are file names relative to the folder passed to
                // SetReport; values ending in _TXT are display text.
                myjson.Add("InstitutionLogo_IMG", "InstitutionLogo_IMG.png");

                string institutionName = "";
                // The institution name comes from the preferences, with the given default used
                // when no Hospital entry is set.
                institutionName = (USPreferences.GetInstance().GetString("Hospital", "医院"));

                myjson.Add("InstitutionName_TXT", institutionName);

                string patientName = "";
                if (oldItem.ContainsKey("examinationpatientname"))
                {
                    patientName = oldItem["examinationpatientname"].ToString();
                }
                myjson.Add("PatientName_TXT", patientName);

                // When the gender key is missing, the literal "1" is written to the report
                // unchanged. Values "0", "1" and "2" become localized text. Any other value, for
                // example "5", is copied as it stands.
                string gender = "1";
                if (oldItem.ContainsKey("examinationpatientgender"))
                {
                    gender = oldItem["examinationpatientgender"].ToString();
                    if (gender == "0")
                        gender = Resources.Female; //女
                    if (gender == "1")
                        gender = Resources.Male; //男
                    if (gender == "2")
                        gender = Resources.Other; //其他
                }
                myjson.Add("PatientGender_TXT", gender);

                string age = "";
                if (oldItem.ContainsKey("examinationpatientage"))
                {
                    age = oldItem["examinationpatientage"].ToString();
                }
                myjson.Add("PatientAge_TXT", age);

                // In the report, the patient number is taken from the examination ID field, not
                // from a patient ID field.
                string patientID = "";
                if (oldItem.ContainsKey("examinationExaminationID"))
                {
                    patientID = oldItem["examinationExaminationID"].ToString();
                }
                myjson.Add("PatientNO_TXT", patientID);

                string idNO = "";
                if (oldItem.ContainsKey("examinationpatientidno"))
                {
                    idNO = oldItem["examinationpatientidno"].ToString();
                }
                myjson.Add("PatientIDNO_TXT", idNO);

                string applyDoc = "";
                if (oldItem.ContainsKey("examinationApplyDoc"))
                {
                    applyDoc = oldItem["examinationApplyDoc"].ToString();
                }
                myjson.Add("Physician_TXT", applyDoc);

                string diagDoc = "";
                if (oldItem.ContainsKey("examinationDiagDoc"))
                {
                    diagDoc = oldItem["examinationDiagDoc"].ToString();
                }
                myjson.Add("Doctor_TXT", diagDoc);

                string date = "";
                if (oldItem.ContainsKey("examinationDate"))
                {
                    date = oldItem["examinationDate"].ToString();
                }
                myjson.Add("Date_TXT", date);

                // Only one page is built, so pagination is always "1/1". All per-page text and
                // image fields go into this page0 object.
                JObject page0 = new JObject();


                string obs = "";
                if (oldItem.ContainsKey("examinationObs"))
                {
                    obs = oldItem["examinationObs"].ToString();
                }
                page0.Add("Obs_TXT", obs);

                string tips = "";
                if (oldItem.ContainsKey("examinationTips"))
                {
                    tips = oldItem["examinationTips"].ToString();
                }
                page0.Add("Tips_TXT", tips);

                // Each report image is copied to a name based on its enumeration position, not on
                // its key. For example, {"reportimage0":"a.png","reportimage1":"b.png"} gives
                // page1_Exam0_IMG.png and page1_Exam1_IMG.png, with keys Exam0_IMG and Exam1_IMG.
                if (oldItem.ContainsKey("reportimages"))
                {
                    var reportimages = (JObject)oldItem["reportimages"];

                    int reportimage = 0;
                    foreach (var img in reportimages)
                    {
                        string OLDFileName = img.Value.ToString();
                        string OLDFullFileName = fileInfo.Parent.FullName + "\\" + OLDFileName;
                        string NEWFileName = "page1_Exam" + reportimage.ToString() + "_IMG.png";
                        string NEWFullFileName = fileInfo.Parent.FullName + "\\" + NEWFileName;
                        // The copy happens only when the resolved source lies inside the
                        // examination folder and exists. The Exam key is added in either case, so
                        // the report refers to the new name even when no file was copied.
                        if (IsInFolder(fileInfo.Parent.FullName, OLDFullFileName) && File.Exists(OLDFullFileName))
                        {
                            File.Copy(OLDFullFileName, NEWFullFileName, true);
                        }
                        page0.Add("Exam" + reportimage.ToString() + "_IMG", NEWFileName);
                        reportimage++;
                    }
                }
                page0.Add("Pagination_TXT", "1/1");
                myjson.Add("page0", page0);
                // The singleton is set before SetReport, which receives the examination folder
                // where report.xaml and the images were just placed.
                PatientReport.GetInstance().ReportJson = myjson;

                string ReportTemplatePath = ReportImagesFolder;
                MainWindow.reportPage.SetReport(ReportTemplatePath, PatientReport.GetInstance().ReportJson);
            }

            // Version stays 0 when FileInfo or Version is missing or cannot be parsed. Version 0
            // sends images to the probetype-based builders in InitSourceImages.
            int version = 0;
            try
            {
                if (allJson.ContainsKey("FileInfo"))
                {
                    // Re-parsing the text of FileInfo throws if it is not an object, and so does
                    // int.Parse on a non-numeric Version. Both are swallowed here, leaving the
                    // version at 0.
                    JObject fileInfoJson = JObject.Parse(allJson["FileInfo"].ToString());
                    if (fileInfoJson.ContainsKey("Version"))
                    {
                        version = int.Parse(fileInfoJson["Version"].ToString());
                    }
                }
            }
            catch (Exception)
            { }





            // Entries are handled in file order. Patient and Examination fill singletons. Every
            // other key, including Report and FileInfo, falls to the final branch, which tries to
            // read a Rawimage from it.
            foreach (var item in allJson)
            {
                if (item.Key.ToString() == "Patient")
                {
                    var patientJson = JObject.Parse(item.Value.ToString());
                    // Each patient field is reset before its optional assignment, so a value from
                    // a previous patient does not survive a missing key. Gender is not reset: if
                    // its key is missing or its value is not 0, 1 or 2, the earlier gender
                    // remains.
                    Patient.GetInstance().Name = "";
                    if (patientJson.ContainsKey("patientname"))
                    {
                        Patient.GetInstance().Name = patientJson["patientname"].ToString();
                    }
                    if (patientJson.ContainsKey("patientgender"))
                    {
                        string gender = patientJson["patientgender"].ToString();
                        if (gender == "0")
                            Patient.GetInstance().Gender = Resources.Female;//女
                        if (gender == "1")
                            Patient.GetInstance().Gender = Resources.Male;//男
                        if (gender == "2")
                            Patient.GetInstance().Gender = Resources.Other;//其他
                    }

                    Patient.GetInstance().Age = "";
                    if (patientJson.ContainsKey("patientage"))
                    {
                        Patient.GetInstance().Age = patientJson["patientage"].ToString();
                    }
                    Patient.GetInstance().Birthday = "";
                    if (patientJson.ContainsKey("patientbirthady"))
                    {
                        Patient.GetInstance().Birthday = patientJson["patientbirthady"].ToString();
                    }
                    Patient.GetInstance().UserId = "";
                    if (patientJson.ContainsKey("patientid"))
                    {
                        Patient.GetInstance().UserId = patientJson["patientid"].ToString();
                    }
                    Patient.GetInstance().StudyInstanceUID = "";
                    if (patientJson.ContainsKey("dicomstudyinstanceuuid"))
                    {
                        Patient.GetInstance().StudyInstanceUID = patientJson["dicomstudyinstanceuuid"].ToString();
                    }
                }
                else if (item.Key.ToString() == "Examination")
                {
                    // This branch also runs for legacy files converted above; the conversion only
                    // built report JSON and did not fill USExamination.
                    var ExaminationJson = JObject.Parse(item.Value.ToString());
                    USExamination.GetInstance().patient.name = "";
                    if (ExaminationJson.ContainsKey("examinationpatientname"))
                    {
                        USExamination.GetInstance().patient.name = ExaminationJson["examinationpatientname"].ToString();
                    }
                    if (ExaminationJson.ContainsKey("examinationpatientgender"))
                    {
                        // Gender is stored here as a number. A non-numeric value throws
                        // FormatException, and the whole load then returns null. A missing key
                        // leaves the previous gender in place.
                        USExamination.GetInstance().patient.gender = int.Parse(ExaminationJson["examinationpatientgender"].ToString());
                    }

                    USExamination.GetInstance().patient.age = "";
                    if (ExaminationJson.ContainsKey("examinationpatientage"))
                    {
                        USExamination.GetInstance().patient.age = ExaminationJson["examinationpatientage"].ToString();
                    }
                    USExamination.GetInstance().patient.idNO = "";
                    if (ExaminationJson.ContainsKey("examinationpatientidno"))
                    {
                        USExamination.GetInstance().patient.idNO = ExaminationJson["examinationpatientidno"].ToString();
                    }

                    USExamination.GetInstance().applyDoc = "";
                    if (ExaminationJson.ContainsKey("examinationApplyDoc"))
                    {
                        USExamination.GetInstance().applyDoc = ExaminationJson["examinationApplyDoc"].ToString();
                    }

                    USExamination.GetInstance().patientID = "";
                    // Here the patient ID comes from the "patientid" key, while the report built
                    // above used the examination ID as the patient number.
                    if (ExaminationJson.ContainsKey("patientid"))
                    {
                        USExamination.GetInstance().patientID =
                            ExaminationJson["patientid"].ToString();
                    }
                    USExamination.GetInstance().examinationID = "";
                    if (ExaminationJson.ContainsKey("examinationExaminationID"))
                    {
                        USExamination.GetInstance().examinationID = ExaminationJson["examinationExaminationID"]
                            .ToString();
                    }
                    USExamination.GetInstance().ExamModality = "";
                    if (ExaminationJson.ContainsKey("examinationmodality"))
                    {
                        USExamination.GetInstance().ExamModality = ExaminationJson["examinationmodality"]
                            .ToString();
                    }
                    USExamination.GetInstance().ExamBodyPart = "";
                    if (ExaminationJson.ContainsKey("examinationbodypart"))
                    {
                        USExamination.GetInstance().ExamBodyPart = ExaminationJson["examinationbodypart"]
                            .ToString();
                    }
                    USExamination.GetInstance().diagDoc = "";
                    if (ExaminationJson.ContainsKey("examinationDiagDoc"))
                    {
                        USExamination.GetInstance().diagDoc = ExaminationJson["examinationDiagDoc"].ToString();
                    }
                    USExamination.GetInstance().date = "";
                    if (ExaminationJson.ContainsKey("examinationDate"))
                    {
                        USExamination.GetInstance().date = ExaminationJson["examinationDate"].ToString();
                    }


                    USExamination.GetInstance().obs = "";
                    if (ExaminationJson.ContainsKey("examinationObs"))
                    {
                        USExamination.GetInstance().obs = ExaminationJson["examinationObs"].ToString();
                    }
                    USExamination.GetInstance().tips = "";
                    if (ExaminationJson.ContainsKey("examinationTips"))
                    {
                        USExamination.GetInstance().tips = ExaminationJson["examinationTips"].ToString();
                    }

                    // The list is cleared, then gets one entry per property in reportimages. Each
                    // entry is looked up by "reportimage" plus the running counter rather than by
                    // the enumerated key. So keys reportimage0 and reportimage2 make the second
                    // pass look for reportimage1, leaving its name empty.
                    int reportimage = 0;
                    USExamination.GetInstance().ReportImages.Clear();
                    if (ExaminationJson.ContainsKey("reportimages"))
                    {
                        JObject reportimages =
                            JObject.Parse(ExaminationJson["reportimages"].ToString());
                        foreach (var img in reportimages)
                        {
                            string reportImageIndex = "";
                            if (reportimages.ContainsKey("reportimage" + reportimage.ToString()))
                            {
                                reportImageIndex = reportimages["reportimage" + reportimage.ToString()].ToString();
                            }
                            string reportImagePath = fileInfo.Parent.FullName + "\\" + reportImageIndex;
                            // A path outside the folder adds null instead of an image, which keeps
                            // the list length equal to the property count.
                            BitmapSource reportImage = IsInFolder(fileInfo.Parent.FullName, reportImagePath)
                                ? USImageConverter.GetBitmapSource(reportImagePath)
                                : null;
                            USExamination.GetInstance().ReportImages.Add(reportImage);
                            reportimage++;
                        }
                    }
                }
                else
                {
                    // A stored report replaces the report JSON. The examination folder is copied
                    // into the temp directory, and the report is rendered from that copy.
                    // Execution then continues below, where the Report value is also checked for a
                    // Rawimage key.
                    if (item.Key.ToString() == "Report")
                    {
                        PatientReport.GetInstance().ReportJson = (JObject)item.Value;
                        var path = AppInfo.GetTempDirectory() + fileInfo.Parent.Name + "temp";
                        AppInfo.CopyDir(ReportImagesFolder, path);
                        MainWindow.reportPage.SetReport(path, PatientReport.GetInstance().ReportJson);
                    }

                    // A top-level value that is not a JSON object makes this parse throw, and the
                    // outer handler then turns the whole load into a null result.
                    var rawImageJson = JObject.Parse(item.Value.ToString());

                    if (rawImageJson.ContainsKey("Rawimage"))
                    {
                        // Parsing the text of Rawimage accepts either an embedded object or a
                        // string that holds JSON, because ToString on a string token yields its
                        // content.
                        var rawImage = JObject.Parse(JObject.Parse(rawImageJson["Rawimage"].ToString()).ToString());
                        // A null result, from an unknown type or a failed builder, is skipped. The
                        // list therefore holds only built images, in file order.
                        var usSavedImage = InitSourceImages(rawImage, fileInfo, version);
                        if (usSavedImage != null)
                        {
                            theImageList.Add(usSavedImage);
                        }
                    }
                }
            }
            return theImageList;
        }

        /// <summary>
        /// Checks that a path, after resolution, lies inside a folder. The folder's trailing
        /// separators are trimmed and exactly one is appended, so "C:\exam" does not match
        /// "C:\exam2\a.png". Because GetFullPath resolves "..", "C:\exam\..\a.png" becomes
        /// "C:\a.png" and fails the check. The comparison ignores case. A path GetFullPath rejects
        /// returns false instead of throwing.
        /// </summary>
        private static bool IsInFolder(string folder, string path)
        {
            try
            {
                string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 从本地加载源ultrasound图像
        /// </summary>
        private static USSavedImage InitSourceImages(JObject item, DirectoryInfo directoryInfo, int fileVersion)
        {
            // savedImage is set only after a builder returns, so the catch below returns null
            // unless a builder had already completed.
            USSavedImage savedImage = null;
            try
            {
                // imagetype is read for every file, but it is used only when the version is not 0.
                string imageType = "";
                if (item.ContainsKey("imagetype"))
                {
                    imageType = (item["imagetype"]).ToString();
                }

                // Version-0 files choose a builder by probetype. A missing or unknown probetype
                // leaves savedImage null.
                if (fileVersion == 0)
                {
                    string probeType = "";
                    if (item.ContainsKey("probetype"))
                    {
                        probeType = (item["probetype"]).ToString();
                    }
                    switch (probeType)
                    {
                        case "USRawImage":
                            savedImage = CreateOld_USSavedImage_USRawImage(item, directoryInfo);
                            break;
                        case "USEnhanceImage":
                            savedImage = CreateOld_USSavedImage_USEnhanceImage(item, directoryInfo);
                            break;
                        case "USBMImage":
                            savedImage = CreateOld_USSavedImage_USBMImage(item, directoryInfo);
                            break;
                        case "USBMEnhanceImage":
                            savedImage = CreateOld_USSavedImage_USBMEnhanceImage(item, directoryInfo);
                            break;
                        case "USColorExImage":
                            savedImage = CreateOld_USSavedImage_USColorExImage(item, directoryInfo);
                            break;
                        case "USColorImage":
                            savedImage = CreateOld_USSavedImage_USColorImage(item, directoryInfo);
                            break;
                        case "USPowerExImage":
                            savedImage = CreateOld_USSavedImage_USPowerExImage(item, directoryInfo);
                            break;
                        case "USPWExImage":
                            savedImage = CreateOld_USSavedImage_USPWExImage(item, directoryInfo);
                            break;
                        case "USPowerImage":
                            savedImage = CreateOld_USSavedImage_USPowerImage(item, directoryInfo);
                            break;
                        case "USPWImage":
                            savedImage = CreateOld_USSavedImage_USPWImage(item, directoryInfo);
                            break;
                        case "USBCDImage":
                            savedImage = CreateOld_USSavedImage_USBCDImage(item, directoryInfo);
                            break;
                        case "USBBImage":
                            savedImage = CreateOld_USSavedImage_USBBImage(item, directoryInfo);
                            break;
                    }
                    return savedImage;
                }
                // Versioned files choose a builder by imagetype. The EVRELIO-prefixed and
                // S-prefixed names share the builders of the matching US names, except
                // EVRELIOMagneticImage, which has its own. Any other value returns null.
                switch (imageType)
                {
                    case "USRawImage":
                        savedImage = CreateUSSavedImage_USRawImage(item, directoryInfo);
                        break;
                    case "EVRELIORawImage":
                        savedImage = CreateUSSavedImage_USRawImage(item, directoryInfo);
                        break;
                    case "USEnhanceImage":
                        savedImage = CreateUSSavedImage_USEnhanceImage(item, directoryInfo);
                        break;
                    case "EVRELIOEnhanceImage":
                        savedImage = CreateUSSavedImage_USEnhanceImage(item, directoryInfo);
                        break;
                    case "EVRELIOMagneticImage":
                        savedImage = CreateUSSavedImage_EVRELIOMagneticImage(item, directoryInfo);
                        break;
                    case "USBMImage":
                        savedImage = CreateUSSavedImage_USBMImage(item, directoryInfo);
                        break;
                    case "SUSBMImage":
                        savedImage = CreateUSSavedImage_USBMImage(item, directoryInfo);
                        break;
                    case "USBMEnhanceImage":
                        savedImage = CreateUSSavedImage_USBMEnhanceImage(item, directoryInfo);
                        break;
                    case "SUSBMEnhanceImage":
                        savedImage = CreateUSSavedImage_USBMEnhanceImage(item, directoryInfo);
                        break;
                    case "USColorExImage":
                        savedImage = CreateUSSavedImage_USColorExImage(item, directoryInfo);
                        break;
                    case "EVRELIOColorExImage":
                        savedImage = CreateUSSavedImage_USColorExImage(item, directoryInfo);
                        break;
                    case "USColorImage":
                        savedImage = CreateUSSavedImage_USColorImage(item, directoryInfo);
                        break;
                    case "EVRELIOColorImage":
                        savedImage = CreateUSSavedImage_USColorImage(item, directoryInfo);
                        break;
                    case "USPowerExImage":
                        savedImage = CreateUSSavedImage_USPowerExImage(item, directoryInfo);
                        break;
                    case "EVRELIOPowerExImage":
                        savedImage = CreateUSSavedImage_USPowerExImage(item, directoryInfo);
                        break;
                    case "USPWExImage":
                        savedImage = CreateUSSavedImage_USPWExImage(item, directoryInfo);
                        break;
                    case "SUSPWExImage":
                        savedImage = CreateUSSavedImage_USPWExImage(item, directoryInfo);
                        break;
                    case "USPowerImage":
                        savedImage = CreateUSSavedImage_USPowerImage(item, directoryInfo);
                        break;
                    case "EVRELIOPowerImage":
                        savedImage = CreateUSSavedImage_USPowerImage(item, directoryInfo);
                        break;
                    case "USPWImage":
                        savedImage = CreateUSSavedImage_USPWImage(item, directoryInfo);
                        break;
                    case "SUSPWImage":
                        savedImage = CreateUSSavedImage_USPWImage(item, directoryInfo);
                        break;
                    case "USBCDImage":
                        savedImage = CreateUSSavedImage_USBCDImage(item, directoryInfo);
                        break;
                    case "SUSBCDImage":
                        savedImage = CreateUSSavedImage_USBCDImage(item, directoryInfo);
                        break;
                    case "USBBImage":
                        savedImage = CreateUSSavedImage_USBBImage(item, directoryInfo);
                        break;
                    case "SUSBBImage":
                        savedImage = CreateUSSavedImage_USBBImage(item, directoryInfo);
                        break;
                }
                return savedImage;
            }
            catch (Exception ex)
            {
                // A failure shows the full exception in a message box, then returns so that
                // ReloadFile skips this entry and continues with the next.
                MessageBox.Show(ex.ToString());
                return savedImage;
            }
        }

        /// <summary>
        /// Copies each optional key onto the image, and a missing key leaves that property
        /// unchanged. Parse errors such as a non-boolean islinear or a non-numeric zoom throw to
        /// the caller; CreateUSEnhanceImage catches them and keeps the fields set so far.
        /// </summary>
        public static void LoadUSRawImageData(JObject item, TorriLin.OldUSKit.EVRELIORawImage theImage)
        {
            if (item.ContainsKey("ssid"))
            {
                theImage.SSID = item["ssid"].ToString();
            }
            if (item.ContainsKey("islinear"))
            {
                theImage.IsLinear = bool.Parse(item["islinear"].ToString());
            }
            if (item.ContainsKey("transducerindex"))
            {
                theImage.TransducerIndex = int.Parse(item["transducerindex"].ToString());
            }
            if (item.ContainsKey("imagedata"))
            {
                // The bytes that base64ToBitmap returns for the imagedata text are stored as the
                // image's RawData.
                byte[] rawdata = base64ToBitmap(item["imagedata"].ToString());
                theImage.RawData = rawdata;
            }
            if (item.ContainsKey("time"))
            {
                DateTime.TryParse(item["time"].ToString(), out theImage.TimeCap);
            }
            if (item.ContainsKey("time"))
            {
                theImage.TimeCap = DateTime.Parse(item["time"].ToString());
            }
            if (item.ContainsKey("zoom"))
            {
                theImage.Zoom = int.Parse(item["zoom"].ToString());
            }
            if (item.ContainsKey("maptable"))
            {
                string imageStr = item["maptable"].ToString();
                // The maptable string is turned into a map table by the image's own
                // ParseMaptableFromStr.
                theImage.MapTable = theImage.ParseMaptableFromStr(imageStr);
            }
            if (item.ContainsKey("nominaldepth"))
            {
                theImage.NominalDepth = double.Parse(item["nominaldepth"].ToString());
            }
            if (item.ContainsKey("frequency"))
            {
                theImage.Frequency = double.Parse(item["frequency"].ToString());
            }
            if (item.ContainsKey("gain"))
            {
                theImage.Gain = int.Parse(item["gain"].ToString());
            }

            // Scan geometry and sampling counts are loaded last, after the capture settings.
            LoadImageScanModeData(theImage, item);
        }
        /// <summary>
        /// The JSON key names differ from the property names: deadradius fills DeadRegion and
        /// scanangle fills SectorAngle. Missing keys leave defaults, and malformed numbers throw to
        /// the caller.
        /// </summary>
        private static void LoadImageScanModeData(TorriLin.OldUSKit.EVRELIORawImage theImage, JObject item)
        {
            if (item.ContainsKey("deadradius"))
            {
                theImage.DeadRegion = Double.Parse(item["deadradius"].ToString());
            }
            if (item.ContainsKey("scanangle"))
            {
                theImage.SectorAngle = double.Parse(item["scanangle"].ToString());
            }

            #region modeData
            // Sampling layout: line count, samples per line, involved samples and sample rate,
            // each parsed with the current culture.
            if (item.ContainsKey("samplerate"))
            {
                theImage.SampleRate = double.Parse(item["samplerate"].ToString());
            }
            if (item.ContainsKey("linecount"))
            {
                theImage.LineCount = int.Parse(item["linecount"].ToString());
            }
            if (item.ContainsKey("samplecount"))
            {
                theImage.SampleCount = int.Parse(item["samplecount"].ToString());
            }
            if (item.ContainsKey("involvedsample"))
            {
                theImage.InvolvedSample = int.Parse(item["involvedsample"].ToString());
            }
            #endregion
        }


        /// <summary>
        /// Accepts focuspos either as a single integer or as a JSON array of numbers. For example,
        /// "2" gives [2] and "[10.5,20]" gives [10.5, 20]. A missing key gives an empty list. A
        /// bare "1.5" has no '[', so int.Parse throws FormatException.
        /// </summary>
        private static List<double> ParseFocusList(JObject focusPosItem)
        {
            List<double> ret = new List<double>();
            if (focusPosItem.ContainsKey("focuspos"))
            {
                string tmp = focusPosItem["focuspos"].ToString();
                List<double> myFocusList;
                // Any text without '[' takes this branch, including the listed digits, so only
                // bracketed text is deserialized as a list.
                if (tmp == "0" || tmp == "1" || tmp == "2" || tmp == "3" || !tmp.Contains("["))
                {
                    ret.Add(int.Parse(focusPosItem["focuspos"].ToString()));
                }
                else
                {
                    myFocusList = JsonConvert.DeserializeObject<List<double>>(tmp);
                    if (myFocusList != null)
                    {
                        ret = myFocusList;
                    }
                    else
                    {
                        ret.Add(int.Parse(focusPosItem["focuspos"].ToString()));
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Loads the enhance-only settings: harmonic flag, dynamic range, focus positions and
        /// enhance level. It is called after LoadUSRawImageData on the same object, and malformed
        /// values throw to that caller.
        /// </summary>
        public static void LoadUSEnhanceImageData(JObject item, TorriLin.OldUSKit.EVRELIOEnhanceImage theImage)
        {
            if (item.ContainsKey("harmonic"))
            {
                theImage.Harmonic = bool.Parse(item["harmonic"].ToString());
            }
            if (item.ContainsKey("dynamic"))
            {
                theImage.DynamicRange = int.Parse(item["dynamic"].ToString());
            }
            if (item.ContainsKey("focuspos"))
            {
                theImage.FocusPos = ParseFocusList(item);
            }
            if (item.ContainsKey("enhance"))
            {
                theImage.EnhanceLevel = int.Parse(item["enhance"].ToString());
            }
        }

        /// <summary>
        /// Fills a new enhance image with raw data and then enhance data. On an exception it shows
        /// and logs the error, then still returns the object, holding whatever fields were set
        /// before the failure.
        /// </summary>
        private static TorriLin.OldUSKit.EVRELIOEnhanceImage CreateUSEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            TorriLin.OldUSKit.EVRELIOEnhanceImage enhanceSource = new TorriLin.OldUSKit.EVRELIOEnhanceImage();
            try
            {
                LoadUSRawImageData(item, enhanceSource);
                LoadUSEnhanceImageData(item, enhanceSource);
                return enhanceSource;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return enhanceSource;
        }

        /// <summary>
        /// Splits comma-separated numbers into a list. For example, "1.5,2,3" gives [1.5, 2, 3],
        /// and null or whitespace gives null. An empty piece, as in "1,,2", makes double.Parse
        /// throw. Values are parsed with the current culture's number format.
        /// </summary>
        private static List<double> DoubleStringToDoubleArray(string doubleString)
        {
            if (string.IsNullOrWhiteSpace(doubleString))
                return null;

            string[] doubleArray = doubleString.Split(new char[] { ',' });
            List<double> doubleList = new List<double>();
            foreach (string doubleItem in doubleArray)
            {
                doubleList.Add(double.Parse(doubleItem));
            }
            return doubleList;
        }

        /// <summary>
        /// Loads the same raw and enhance fields as CreateUSEnhanceImage, then adds the magnetic
        /// sensor and needle location lists under keys taken from DataManagerConstStrings. On
        /// failure it shows and logs the error and returns the partly filled image.
        /// </summary>
        private static TorriLin.EVRELIOImages.EVRELIOMagneticImage CreateEVRELIOMagneticImage(JObject item, DirectoryInfo directoryInfo)
        {
            EVRELIOMagneticImage enhanceSource = new EVRELIOMagneticImage();
            try
            {
                LoadUSRawImageData(item, enhanceSource);
                LoadUSEnhanceImageData(item, enhanceSource);

                if (item.ContainsKey(DataManagerConstStrings.MagneticSensorData))
                {
                    enhanceSource.MagneticSensorData = DoubleStringToDoubleArray(item[DataManagerConstStrings.MagneticSensorData].ToString());
                }
                if (item.ContainsKey(DataManagerConstStrings.NeedleLocationData))
                {
                    // NeedleLocationData is stored as an array, while MagneticSensorData is stored
                    // as a list.
                    enhanceSource.NeedleLocationData = DoubleStringToDoubleArray(item[DataManagerConstStrings.NeedleLocationData].ToString()).ToArray();
                }

                return enhanceSource;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return enhanceSource;
        }

        /// <summary>
        /// Builds a USSavedImage for a version-0 enhance entry. It loads the source with the older
        /// loader, makes the general viewer DSC from it, rebuilds the measurement marks from
        /// "usmeasures" using that DSC, and attaches the preview image. Any exception shows a
        /// message, is logged, and returns null.
        /// </summary>
        private static USSavedImage CreateOld_USSavedImage_USEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage savedImage = null;
            try
            {
                var enhanceSource = OldLoadImagesFromLocal.CreateEVRELIOEnhanceImage(item, directoryInfo);
                // The DSC must be created before the marks, because GenerateUSMarkGroup takes it
                // as an argument.
                USDSCor usEnhanceDsc = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, enhanceSource);
                USMarkGroup markGroup = new USMarkGroup();
                markGroup = GenerateUSMarkGroup((JObject)item["usmeasures"], usEnhanceDsc, enhanceSource);
                string imagePreview = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    imagePreview = item["previewimageindex"].ToString();
                }
                string previewPath = directoryInfo.Parent.FullName + "\\" + imagePreview;
                // The preview is loaded only when its resolved path lies inside the examination
                // folder; otherwise the saved image gets a null preview.
                BitmapSource previewImage = IsInFolder(directoryInfo.Parent.FullName, previewPath)
                    ? USImageConverter.GetBitmapSource(previewPath)
                    : null;
                savedImage = new USSavedImage(enhanceSource, markGroup, previewImage);
                return savedImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
                return savedImage;
            }
        }

        /// <summary>
        /// Builds a USSavedImage for a versioned enhance entry. It follows the same steps as the
        /// version-0 builder, but takes its source from CreateUSEnhanceImage in this class. That
        /// method catches its own errors, so a partly loaded source can still reach the DSC and
        /// marks here.
        /// </summary>
        private static USSavedImage CreateUSSavedImage_USEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage savedImage = null;
            try
            {
                TorriLin.OldUSKit.EVRELIOEnhanceImage enhanceSource = new TorriLin.OldUSKit.EVRELIOEnhanceImage();
                enhanceSource = CreateUSEnhanceImage(item, directoryInfo);
                USDSCor usEnhanceDsc = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, enhanceSource);
                USMarkGroup markGroup = new USMarkGroup();
                markGroup = GenerateUSMarkGroup((JObject)item["usmeasures"], usEnhanceDsc, enhanceSource);
                string imagePreview = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    imagePreview = item["previewimageindex"].ToString();
                }
                string previewPath = directoryInfo.Parent.FullName + "\\" + imagePreview;
                BitmapSource previewImage = IsInFolder(directoryInfo.Parent.FullName, previewPath)
                    ? USImageConverter.GetBitmapSource(previewPath)
                    : null;
                savedImage = new USSavedImage(enhanceSource, markGroup, previewImage);
                return savedImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
                return savedImage;
            }
        }
    }
}
