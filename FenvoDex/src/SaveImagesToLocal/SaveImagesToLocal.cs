/*
 * Writes one patient's examination to a folder. Each saved ultrasound image becomes a numbered PNG
 * preview plus a JSON entry holding its raw scan data and measurements. Report screenshots and
 * report images become further PNGs, and the report layout becomes report.xaml. Everything is tied
 * together in one JSON file that is written last. SavePatientData is the entry point; SaveFile
 * runs the steps in that order, calling GetUSImageDataJson (which picks a per-type serializer by
 * the image's exact runtime type) and SaveMeasures for the marks. The per-type serializers share
 * SaveUSRawImageData, SaveUSEnhanceImageData and AttachScanModeParams, which update a key if
 * present and add it otherwise; the savers that use plain JObject.Add instead depend on those keys
 * not being present yet.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorriLin.OldUSKit;
using TorriLin.EVRELIOImages;
using OldUSKit.USDSC;
using FenvoDex.Model;
using FenvoDex.USMeasures;
using FenvoDex.USTools;
using FenvoDex.wirelessusg3.USArrowMeasures;
using FenvoDex.wirelessusg3.USBloodMeasures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using USModels;

namespace FenvoDex.SaveImagesToLocal
{
    /// <summary>
    /// Holds only static methods and no fields of its own. Its output still depends on outside
    /// state read at call time: MainWindow.reportPage and the Patient, PatientReport and USDSCor
    /// singletons.
    /// </summary>
    public class SaveImagesToLocal
    {
        #region 用来保存到本地文件夹

        /// <summary>
        /// Saves one examination. patientFolder receives every PNG, report.xaml and the report
        /// page's data. patientFullName is handed to SaveFile as the JSON file path and is never
        /// combined with patientFolder, so it must be a complete path of its own. Any exception,
        /// whether from the report page or from SaveFile, reaches the caller.
        /// </summary>
        public static void SavePatientData(ObservableCollection<USSavedImage> ultrasoundImages, USExamination examination, string patientFolder, string patientFullName)
        {
            try
            {
                //保存患者报告信息
                string savepatientfolder = patientFolder;

                // This runs before the folder check below, so on a first save the folder may not
                // exist yet when the report page receives its path.
                MainWindow.reportPage.SaveReportData(savepatientfolder);
                // The folder must exist before SaveFile, because every FileStream there opens a
                // file directly inside it and would throw DirectoryNotFoundException otherwise.
                if (!Directory.Exists(patientFolder))
                    Directory.CreateDirectory(patientFolder);
                SaveFile(ultrasoundImages, examination, patientFolder, patientFullName);
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace. Nothing is rolled back, so files written
                // before the failure remain in the folder.
                throw;
            }
        }

        /// <summary>
        /// Builds the whole patient JSON in memory, writes the image files as it goes, and writes
        /// the JSON file only at the very end. The top-level keys are "FileInfo", one key per saved
        /// image ("0", "1", ...), "Patient", "Examination" and, when available, "Report". Failures
        /// writing previews, report screenshots or report.xaml are swallowed. A failure in an image
        /// serializer or while writing a PatientReport image propagates instead, before the JSON is
        /// written.
        /// </summary>
        static void SaveFile(ObservableCollection<USSavedImage> ultrasoundImages, USExamination examination, string folderpath, string filefullname)
        {
            JObject rssJson = new JObject();
            JObject FileInfo = new JObject();
            // The version is stored as the string "1", not a number, so a reader that compares
            // versions has to parse it first.
            FileInfo.Add("Version", "1");
            rssJson.Add(new JProperty("FileInfo", FileInfo));
            int usImageCount = 0;  //系统使用中的索引值，用于保存在患者文件夹中的图片名字
            foreach (var image in ultrasoundImages)
            {
                JObject jObject = new JObject();
                JObject usimag = new JObject();
                //保存图片的特征值和参数值
                jObject = GetUSImageDataJson(image.SavedUSImage.RawImage);
                // Returns measurement, annotation and arrow data grouped by class name; an image
                // with no marks gives an empty object.
                usimag = SaveMeasures(image.SavedUSImage.RawImage, image.SavedUSImage.TheMarks);
                // usImageCount grows by one on every pass, so this key is never present yet and a
                // fresh empty object is always added; the check only keeps JObject.Add from
                // meeting a duplicate key.
                if (!rssJson.ContainsKey(usImageCount.ToString()))
                    rssJson.Add(new JProperty(usImageCount.ToString(), new JObject()));
                // Each image entry ends up shaped as {"Rawimage": {image keys..., "usmeasures":
                // {...}, "previewimageindex": "n.png"}}.
                jObject.Add(new JProperty("usmeasures", usimag));
                JObject currentImageJson = (JObject)rssJson.SelectToken(usImageCount.ToString());
                // jObject has no parent yet, so Json.NET attaches this very object. That is why
                // the previewimageindex added after the PNG write still appears in the final JSON.
                currentImageJson.Add(new JProperty("Rawimage", jObject));
                //保存原始图片
                try
                {

                    // The index doubles as the file name. For example, the third image
                    // (usImageCount 2) is written to folderpath + "\2.png" and listed as "2.png".
                    string imagepath = folderpath + "\\" + usImageCount.ToString() + ".png";
                    // The delete matters because FileMode.OpenOrCreate does not truncate. A
                    // shorter PNG written over a longer old file would otherwise keep the old
                    // file's trailing bytes.
                    if (File.Exists(imagepath))
                    {
                        File.Delete(imagepath);
                    }
                    using (FileStream fs = new FileStream(imagepath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        // The preview is the rendered bitmap (SavedRenderTargetBitmap). The raw
                        // scan data goes into the JSON as base64 instead.
                        encoder.Frames.Add(BitmapFrame.Create(image.SavedRenderTargetBitmap));
                        encoder.Save(fs);
                    }
                    // This key is added only after a successful encode. If the write throws, the
                    // entry simply lacks previewimageindex and the loop moves on to the next
                    // image.
                    jObject.Add(new JProperty("previewimageindex", (usImageCount.ToString() + ".png")));
                }
                catch (Exception)
                {

                }
                // The counter advances even when the PNG write failed, so JSON keys and file names
                // stay tied to each image's position in ultrasoundImages.
                usImageCount++;
            }

            //保存报告信息
            JObject patient = new JObject();

            // Name, gender and age come from examination.patient, while birthday and the DICOM
            // study UID come from the Patient singleton. The result mixes both sources.
            patient.Add("patientname", examination.patient.name);
            patient.Add("patientgender", examination.patient.gender);
            patient.Add("patientage", examination.patient.age);
            // The key is written with the exact spelling "patientbirthady", and any reader must
            // look it up under that spelling.
            patient.Add("patientbirthady", Patient.GetInstance().Birthday);
            patient.Add("patientidno", examination.patientID);//身份证号
            // Both "patientidno" and "patientid" carry examination.patientID. The Examination
            // block's "patientid" uses patient.patientNumber instead, so the two "patientid"
            // values can differ.
            patient.Add("patientid", examination.patientID);//身份证号
            patient.Add("dicomstudyinstanceuuid", Patient.GetInstance().StudyInstanceUID);//dicom
            rssJson.Add(new JProperty("Patient", patient));

            // Repeats the patient fields under examination-prefixed keys. "examinationno" and
            // "examinationExaminationID" both carry examinationID.
            JObject examreport = new JObject();
            examreport.Add("examinationpatientname", examination.patient.name);
            examreport.Add("examinationpatientgender", examination.patient.gender);
            examreport.Add("examinationpatientage", examination.patient.age);
            examreport.Add("examinationpatientidno", examination.patient.idNO);
            examreport.Add("patientid", examination.patient.patientNumber);
            examreport.Add("examinationno", examination.examinationID);
            examreport.Add("examinationmodality", examination.ExamModality);
            examreport.Add("examinationbodypart", examination.ExamBodyPart);
            examreport.Add("examinationApplyDoc", examination.applyDoc);
            examreport.Add("examinationExaminationID", examination.examinationID);
            examreport.Add("examinationDiagDoc", examination.diagDoc);
            examreport.Add("examinationDate", examination.date);
            // Values are added as whatever types the examination fields have. A null string
            // becomes a JSON null value rather than a missing key.
            examreport.Add("examinationObs", examination.obs);//诊断意见
            examreport.Add("examinationTips", examination.tips);

            //保存报告截图
            JObject reportimages = new JObject();
            // Unlike usImageCount, this counter advances only after a successful write; see the
            // increment below.
            int reportImageCount = 0;  //系统使用中的索引值，用于保存在患者文件夹中的图片名字
            foreach (BitmapSource image in examination.ReportImages)
            {
                try
                {

                    // Files are named reportimage0.png, reportimage1.png and so on. Each is
                    // deleted first for the same OpenOrCreate truncation reason as the previews.
                    string imagepath = folderpath + "\\reportimage" + reportImageCount.ToString() + ".png";
                    if (File.Exists(imagepath))
                    {
                        File.Delete(imagepath);
                    }
                    using (FileStream fs = new FileStream(imagepath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(image));
                        encoder.Save(fs);
                    }
                    // The JSON maps "reportimageN" to its file name, so readers load the
                    // screenshots through this object, not by scanning the folder.
                    reportimages.Add(new JProperty("reportimage" + reportImageCount.ToString(), "reportimage" + reportImageCount.ToString() + ".png"));
                    // Because the increment happens only on success, a failed screenshot leaves no
                    // gap. If the second of three fails, the third is written as reportimage1.png
                    // and listed under "reportimage1".
                    reportImageCount++;
                }
                catch (Exception)
                {

                }
            }
            // reportimages is added even when empty, so "Examination" always contains this key.
            examreport.Add("reportimages", reportimages);
            rssJson.Add(new JProperty("Examination", examreport));
            //==获取报告界面的json数据==
            if (PatientReport.GetInstance().ReportJson != null)
                rssJson.Add(new JProperty("Report", PatientReport.GetInstance().ReportJson));
            //==保存Report，用于下次打开读取表格==
            FixedDocument reportContent = PatientReport.GetInstance().FixedDocument;
            // A report that is not loaded leaves no report.xaml. A failing XamlWriter.Save is
            // swallowed too, so the JSON can exist without this file.
            if (reportContent != null)
            {
                string pathAndFileExt = folderpath + "\\report.xaml";
                try
                {
                    // FileMode.Create truncates an existing file, so no delete is needed here.
                    using (FileStream fs = new FileStream(pathAndFileExt, FileMode.Create))
                    {
                        XamlWriter.Save(reportContent, fs);
                    }
                }
                catch (Exception)
                {

                }
            }
            //==保存报告中使用到的图片==
            foreach (KeyValuePair<string, BitmapSource> keyValuePair in PatientReport.GetInstance().ImagesForSave)
            {
                // Each key is used as a file name inside the folder; a key "a.png" becomes
                // folderpath + "\a.png". This loop has no try block, so any exception here aborts
                // SaveFile before the JSON is written.
                string path = folderpath + "\\" + keyValuePair.Key;
                BitmapSource bitmapImage = keyValuePair.Value;
                using (var fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                    encoder.Save(fileStream);
                }
            }

            // JObject.ToString produces indented JSON by default.
            string patientData = rssJson.ToString();
            // The JSON is written last, so every file it names has already been attempted by this
            // point.
            JsonFileHelper.WriteNewFile(filefullname, patientData, true);

        }

        /// <summary>
        /// Chooses a serializer by comparing the exact runtime type, so a subclass of a listed type
        /// does not reach its base's branch, and the order of the branches does not matter. An
        /// unmatched type is logged and gets an empty object, never null. A null argument throws in
        /// GetType. SaveUSBBImage calls this method again for its left and right sub-images.
        /// </summary>
        private static JObject GetUSImageDataJson(EVRELIORawImage rawimageForSave)
        {
            JObject itemData = new JObject();
            Type originalTy = rawimageForSave.GetType();
            // Exact matching also keeps SUSBMEnhanceImage from being handled by the SUSBMImage
            // branch, even where one type derives from the other.
            if (originalTy == typeof(SUSBBImage))
            {
                itemData = SaveUSBBImage((SUSBBImage)rawimageForSave);
            }
            else if (originalTy == typeof(SUSBMEnhanceImage))
            {
                itemData = SaveUSBMEnhanceImage((SUSBMEnhanceImage)rawimageForSave);
            }
            else if (originalTy == typeof(SUSBMImage))
            {
                itemData = SaveUSBMImage((SUSBMImage)rawimageForSave);
                // The result is never used. It is null if the BM stream has no lines, because
                // there is no first line then.
                var firstLineJson = itemData["rawbm"]["bmRawLines"].FirstOrDefault()?["timeCap"]?.Parent?.ToString();
            }
            else if (originalTy == typeof(EVRELIOColorImage))
            {
                itemData = SaveUSColorImage((EVRELIOColorImage)rawimageForSave);
            }
            else if (originalTy == typeof(EVRELIOColorExImage))
            {
                itemData = SaveUSColorExImage((EVRELIOColorExImage)rawimageForSave);
            }
            else if (originalTy == typeof(EVRELIOPowerImage))
            {
                itemData = SaveUSPowerImage((EVRELIOPowerImage)rawimageForSave);
            }
            else if (originalTy == typeof(EVRELIOPowerExImage))
            {
                itemData = SaveUSPowerExImage((EVRELIOPowerExImage)rawimageForSave);
            }
            else if (originalTy == typeof(SUSPWImage))
            {
                itemData = SaveUSPWImage((SUSPWImage)rawimageForSave);
            }
            else if (originalTy == typeof(SUSPWExImage))
            {
                itemData = SaveUSPWExImage((SUSPWExImage)rawimageForSave);
            }
            else if (originalTy == typeof(SUSBCDImage))
            {
                itemData = SaveUSBCPDImage((SUSBCDImage)rawimageForSave);
            }
            else if (originalTy == typeof(EVRELIOMagneticImage))
            {
                itemData = SaveEVRELIOMagneticImage((EVRELIOMagneticImage)rawimageForSave);
            }
            else if (originalTy == typeof(EVRELIOEnhanceImage))
            {
                itemData = SaveUSEnhanceImage((EVRELIOEnhanceImage)rawimageForSave);
            }
            else if (originalTy == typeof(EVRELIORawImage))
            {
                // Only an object whose exact type is EVRELIORawImage reaches this branch.
                itemData = SaveUSRawImage(rawimageForSave);
            }
            else
            {
                // Logs the unmatched type name and leaves itemData as the empty object created
                // above.
                USLog.LogInfo(string.Format("没有找到图片类型：{0}", originalTy));
            }

            return itemData;
        }       

        /// <summary>
        /// Formats to whole seconds on a 24-hour clock and drops milliseconds. In a .NET custom
        /// format, "/" and ":" become the current culture's date and time separators. BM line times
        /// use the round-trip "O" format instead.
        /// </summary>
        private static string ConvertDatetime2String(DateTime dateTime)
        {
            return dateTime.ToString("yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>
        /// Writes the fields shared by most image types: ssid, islinear, transducerindex,
        /// imagedata, maptable, time, zoom, nominaldepth, frequency, gain and probename, then the
        /// scan geometry. Every key updates an existing value or adds a new one, so calling this
        /// after other code has set the same keys overwrites them without error. RawData must be
        /// non-null, because Convert.ToBase64String throws ArgumentNullException on null.
        /// </summary>
        private static void SaveUSRawImageData(JObject RawImageJson, EVRELIORawImage RawImage)
        {
            SetProbeForJson(RawImage, RawImageJson);//探头名字

            if (RawImageJson.ContainsKey("ssid"))
                RawImageJson["ssid"] = RawImage.SSID;
            else
                RawImageJson.Add(new JProperty("ssid", RawImage.SSID));

            // bool.ToString stores "True" or "False" as a string, not as a JSON boolean, and
            // readers parse it back.
            if (RawImageJson.ContainsKey("islinear"))
                RawImageJson["islinear"] = RawImage.IsLinear.ToString();
            else
                RawImageJson.Add(new JProperty("islinear", RawImage.IsLinear.ToString()));
            if (RawImageJson.ContainsKey("transducerindex"))
                RawImageJson["transducerindex"] = RawImage.TransducerIndex;
            else
                RawImageJson.Add(new JProperty("transducerindex", RawImage.TransducerIndex));
            //==保存灰图数据==
            byte[] rowData = RawImage.RawData;
            // The grey image is stored as base64. Every 3 bytes become 4 characters, so a
            // 300,000-byte frame becomes 400,000 characters.
            if (RawImageJson.ContainsKey("imagedata"))
                RawImageJson["imagedata"] = Convert.ToBase64String(rowData);
            else
                RawImageJson.Add(new JProperty("imagedata", Convert.ToBase64String(rowData)));

            if (RawImageJson.ContainsKey("maptable"))
                RawImageJson["maptable"] = RawImage.GetMapTableString();
            else
                RawImageJson.Add(new JProperty("maptable", RawImage.GetMapTableString()));

            // The capture time goes through ConvertDatetime2String in both branches, so it is
            // saved at whole-second resolution.
            if (RawImageJson.ContainsKey("time"))
            {
                string dateTimeStr = ConvertDatetime2String(RawImage.TimeCap);
                RawImageJson["time"] = dateTimeStr;
            }
            else
            {
                string dateTimeStr = ConvertDatetime2String(RawImage.TimeCap);
                RawImageJson.Add(new JProperty("time", dateTimeStr));
            }
            //==保存前处理系数==
            if (RawImageJson.ContainsKey("zoom"))
                RawImageJson["zoom"] = RawImage.Zoom;
            else
                RawImageJson.Add(new JProperty("zoom", RawImage.Zoom));

            if (RawImageJson.ContainsKey("nominaldepth"))
                RawImageJson["nominaldepth"] = RawImage.NominalDepth;
            else
                RawImageJson.Add(new JProperty("nominaldepth", RawImage.NominalDepth));

            if (RawImageJson.ContainsKey("frequency"))
                RawImageJson["frequency"] = RawImage.Frequency;
            else
                RawImageJson.Add(new JProperty("frequency", RawImage.Frequency));

            if (RawImageJson.ContainsKey("gain"))
                RawImageJson["gain"] = RawImage.Gain;
            else
                RawImageJson.Add(new JProperty("gain", RawImage.Gain));
            // GetNameOfProbe returns the SSID, so "probename" and "ssid" hold the same value.
            string probename = GetNameOfProbe(RawImage);
            if (RawImageJson.ContainsKey("probename"))
                RawImageJson["probename"] = probename;
            else
                RawImageJson.Add(new JProperty("probename", probename));

            // Adds the scan geometry last. Its keys are not among those above, so the order does
            // not change the result.
            AttachScanModeParams(RawImageJson, RawImage);
        }

        /// <summary>
        /// 保存 EVRELIOEnhanceImage 的基本数值
        /// </summary>
        /// <param name="RawImageJson"></param>
        /// <param name="RawImage"></param>
        static void SaveUSEnhanceImageData(JObject RawImageJson, EVRELIOEnhanceImage RawImage)
        {
            //==保存基本数据==
            int enhanceLvl = 0;
            int dynamicLvl = 0;
            bool isharmonic = false;
            EVRELIOEnhanceImage enhanceImage = RawImage;
            enhanceLvl = enhanceImage.EnhanceLevel;
            // enhance and dynamic are stored as JSON numbers, while harmonic below is stored as a
            // "True" or "False" string.
            if (RawImageJson.ContainsKey("enhance"))
                RawImageJson["enhance"] = enhanceLvl;
            else
                RawImageJson.Add(new JProperty("enhance", enhanceLvl));

            dynamicLvl = enhanceImage.DynamicRange;
            if (RawImageJson.ContainsKey("dynamic"))
                RawImageJson["dynamic"] = dynamicLvl;
            else
                RawImageJson.Add(new JProperty("dynamic", dynamicLvl));

            isharmonic = enhanceImage.Harmonic;
            if (RawImageJson.ContainsKey("harmonic"))
                RawImageJson["harmonic"] = isharmonic.ToString();
            else
                RawImageJson.Add(new JProperty("harmonic", isharmonic.ToString()));

            if (RawImageJson.ContainsKey("focuspos"))
            {
                // Wrapping the value in a JProperty turns FocusPos into a JToken, which the
                // indexer needs, so the stored token has the same form as in the Add branch.
                JProperty property = new JProperty("focuspos", RawImage.FocusPos);
                RawImageJson["focuspos"] = property.Value;
            }
            else
            {
                RawImageJson.Add(new JProperty("focuspos", RawImage.FocusPos));
            }
        }

        /// <summary>
        /// 保存 USEnhanceImage 类型图片
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSEnhanceImage(EVRELIOEnhanceImage RawImage)
        {
            JObject imageItemData = new JObject();

            SaveUSRawImageData(imageItemData, RawImage);
            SaveUSEnhanceImageData(imageItemData, RawImage);

            if (imageItemData.ContainsKey("imagetype"))
                imageItemData.Add(new JProperty("imagetype", "EVRELIOEnhanceImage"));
            else
                imageItemData["imagetype"] = "EVRELIOEnhanceImage";
            return imageItemData;

        }

        /// <summary>
        /// 把 double 数组转换为逗号分隔的字符串
        /// </summary>
        /// <param name="doubles"></param>
        /// <returns></returns>
        static string DoubleArrayToString(double[] doubles)
        {
            if (doubles == null)
                return "";
            StringBuilder builder = new StringBuilder();
            foreach (double value in doubles)
            {
                if (builder.Length == 0)
                    builder.Append(value.ToString());
                else
                    builder.Append("," + value.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// 保存 EVRELIOMagneticImage 类型图片
        /// </summary>
        /// <param name="MagneticImage"></param>
        /// <returns></returns>
        static JObject SaveEVRELIOMagneticImage(EVRELIOMagneticImage MagneticImage)
        {
            JObject imageItemData = new JObject();

            SaveUSRawImageData(imageItemData, MagneticImage);
            SaveUSEnhanceImageData(imageItemData, MagneticImage);
            // MagneticSensorData is read without a null check, so it must be present.
            // NeedleLocationData below is checked and may be missing.
            if (imageItemData.ContainsKey(DataManagerConstStrings.MagneticSensorData))
                imageItemData.Add(new JProperty(DataManagerConstStrings.MagneticSensorData, DoubleArrayToString(MagneticImage.MagneticSensorData.ToArray())));
            else
                imageItemData[DataManagerConstStrings.MagneticSensorData] = DoubleArrayToString(MagneticImage.MagneticSensorData.ToArray());

            // When there is no needle data the key is left out entirely, so readers must treat it
            // as optional.
            if (MagneticImage.NeedleLocationData != null)
            {
                if (imageItemData.ContainsKey(DataManagerConstStrings.NeedleLocationData))
                    imageItemData.Add(new JProperty(DataManagerConstStrings.NeedleLocationData, DoubleArrayToString(MagneticImage.NeedleLocationData.ToArray())));
                else
                    imageItemData[DataManagerConstStrings.NeedleLocationData] = DoubleArrayToString(MagneticImage.NeedleLocationData.ToArray());
            }

            // Reached only through the exact-type dispatcher, so this name is
            // "EVRELIOMagneticImage".
            Type originalTy = MagneticImage.GetType();

            if (imageItemData.ContainsKey("imagetype"))
                imageItemData.Add(new JProperty("imagetype", originalTy.Name));
            else
                imageItemData["imagetype"] = originalTy.Name;

            return imageItemData;
        }

        /// <summary>
        /// 设置值到 JObject ，如果不存在就新增
        /// </summary>
        /// <param name="jObject"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        static bool SetKeyValueForJson(JObject jObject, string key, string value)
        {
            try
            {
                if (jObject.ContainsKey(key))
                    jObject[key] = value;
                else
                    jObject.Add(new JProperty(key, value));
                return true;
            }
            catch (Exception ex)
            {
                USLog.LogInfo(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Overload for nested objects, such as the "rawcolor" object of a color image; same
        /// update-or-add rule and logging.
        /// </summary>
        static bool SetKeyValueForJson(JObject jObject, string key, JObject value)
        {
            try
            {
                if (jObject.ContainsKey(key))
                    jObject[key] = value;
                else
                    jObject.Add(new JProperty(key, value));
                return true;
            }
            catch (Exception ex)
            {
                USLog.LogInfo(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Overload for numbers; the value is stored as a JSON integer.
        /// </summary>
        static bool SetKeyValueForJson(JObject jObject, string key, int value)
        {
            try
            {
                if (jObject.ContainsKey(key))
                    jObject[key] = value;
                else
                    jObject.Add(new JProperty(key, value));
                return true;
            }
            catch (Exception ex)
            {
                USLog.LogInfo(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// 保存 USRawImage 类型图片
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSRawImage(EVRELIORawImage RawImage)
        {
            JObject imageItemData = new JObject();

            SaveUSRawImageData(imageItemData, RawImage);
            SetProbeForJson(RawImage, imageItemData);

            if (imageItemData.ContainsKey("ssid"))
                imageItemData["ssid"] = RawImage.SSID;
            else
                imageItemData.Add(new JProperty("ssid", RawImage.SSID));

            //==保存灰图数据==
            byte[] rowData = RawImage.RawData;
            if (imageItemData.ContainsKey("imagedata"))
                imageItemData["imagedata"] = Convert.ToBase64String(rowData);
            else
                imageItemData.Add(new JProperty("imagedata", Convert.ToBase64String(rowData)));

            if (imageItemData.ContainsKey("maptable"))
                imageItemData["maptable"] = RawImage.GetMapTableString();
            else
                imageItemData.Add(new JProperty("maptable", RawImage.GetMapTableString()));
            string probename = GetNameOfProbe(RawImage);
            if (imageItemData.ContainsKey("probename"))
                imageItemData["probename"] = probename;
            else
                imageItemData.Add(new JProperty("probename", probename));
            if (imageItemData.ContainsKey("zoom"))
                imageItemData["zoom"] = RawImage.Zoom;
            else
                imageItemData.Add(new JProperty("zoom", RawImage.Zoom));
            if (imageItemData.ContainsKey("nominaldepth"))
                imageItemData["nominaldepth"] = RawImage.NominalDepth;
            else
                imageItemData.Add(new JProperty("nominaldepth", RawImage.NominalDepth));
            if (imageItemData.ContainsKey("frequency"))
                imageItemData["frequency"] = RawImage.Frequency;
            else
                imageItemData.Add(new JProperty("frequency", RawImage.Frequency));

            //==保存基本数据==
            int enhanceLvl = 0;
            int dynamicLvl = 0;
            bool isharmonic = false;
            // The enhance keys are added only for enhance images. Only an exact EVRELIORawImage
            // reaches this method, so it takes this branch only if EVRELIORawImage itself derives from
            // EVRELIOEnhanceImage.
            if (RawImage is EVRELIOEnhanceImage enhanceImage)
            {
                enhanceLvl = enhanceImage.EnhanceLevel;
                SetKeyValueForJson(imageItemData, "enhance", enhanceLvl);
                dynamicLvl = enhanceImage.DynamicRange;
                SetKeyValueForJson(imageItemData, "dynamic", dynamicLvl);
                isharmonic = enhanceImage.Harmonic;
                SetKeyValueForJson(imageItemData, "harmonic", isharmonic.ToString());
            }

            // Gain goes through the int overload, so it must be convertible to int for this call
            // to compile.
            SetKeyValueForJson(imageItemData, "gain", RawImage.Gain);


            // Same whole-second format as the shared writer, so "time" matches what
            // SaveUSRawImageData stored.
            string dateTimeStr = ConvertDatetime2String(RawImage.TimeCap);
            SetKeyValueForJson(imageItemData, "time", dateTimeStr);

            SetKeyValueForJson(imageItemData, "imagetype", "EVRELIORawImage");

            return imageItemData;
        }

        /// <summary>
        /// 保存 USColorImage 特有的数据
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSColorImage(EVRELIOColorImage RawImage)
        {
            JObject imageItemData = new JObject();

            SaveUSRawImageData(imageItemData, RawImage);
            SaveUSEnhanceImageData(imageItemData, RawImage);

            //==保存彩色模式下的参数==
            SetKeyValueForJson(imageItemData, "imagetype", "EVRELIOColorImage");

            SetProbeForJson(RawImage, imageItemData);

            JObject rawColorjObject = new JObject();

            //==保存彩色的原始数据==  
            byte[] colorData = new byte[RawImage.RawColor.ColorData.Length];
            Buffer.BlockCopy(RawImage.RawColor.ColorData, 0, colorData, 0, RawImage.RawColor.ColorData.Length);
            SetKeyValueForJson(imageItemData, "colordata", Convert.ToBase64String(colorData));

            //==单线数据==
            SetKeyValueForJson(imageItemData, "samplestart", RawImage.RawColor.SampleStart.ToString());
            SetKeyValueForJson(imageItemData, "sampleend", RawImage.RawColor.SampleEnd.ToString());
            SetKeyValueForJson(imageItemData, "steerdegree", RawImage.RawColor.SteerDegree.ToString());

            // The line data is serialized to JSON text and stored as a string value. A reader has
            // to parse the file and then parse "lines" a second time.
            string linedata = JsonConvert.SerializeObject(RawImage.RawColor.Lines);
            SetKeyValueForJson(imageItemData, "lines", linedata);

            SetKeyValueForJson(imageItemData, "colorgain", RawImage.RawColor.Gain);
            // This replaces the "focuspos" written by SaveUSEnhanceImageData. The saved value
            // becomes RawColor.FocusPos as a string, not the image's own FocusPos.
            SetKeyValueForJson(imageItemData, "focuspos", RawImage.RawColor.FocusPos.ToString());
            SetKeyValueForJson(imageItemData, "lineend", RawImage.RawColor.LineEnd.ToString());
            SetKeyValueForJson(imageItemData, "linestart", RawImage.RawColor.LineStart.ToString());
            SetKeyValueForJson(imageItemData, "prf", RawImage.RawColor.PRF.ToString());
            SetKeyValueForJson(imageItemData, "f0", RawImage.RawColor.F0.ToString());

            // The interpolated color buffer is copied and encoded the same way as the raw color
            // buffer above.
            byte[] interpolatecolorData = new byte[RawImage.RawColor.InterpolatedColorData.Length];
            Buffer.BlockCopy(RawImage.RawColor.InterpolatedColorData, 0, interpolatecolorData, 0, RawImage.RawColor.InterpolatedColorData.Length);
            SetKeyValueForJson(imageItemData, "interpolatecolordata", Convert.ToBase64String(interpolatecolorData));




            string probename = GetNameOfProbe(RawImage);

            if (RawImage is EVRELIOEnhanceImage enhanceImage)
            {
                int enhancelvl = enhanceImage.EnhanceLevel;
                int dynrangelvl = enhanceImage.DynamicRange;
                bool isharmonic = enhanceImage.Harmonic;
            }

            SetKeyValueForJson(imageItemData, "rawcolor", rawColorjObject);

            return imageItemData;
        }

        /// <summary>
        /// 保存 USPowerImage 特有的数据
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSPowerImage(EVRELIOPowerImage RawImage)
        {
            JObject imageItemData = new JObject();

            SaveUSRawImageData(imageItemData, RawImage);
            SaveUSEnhanceImageData(imageItemData, RawImage);

            //==保存Power模式下的参数==
            imageItemData.Add(new JProperty("imagetype", "EVRELIOPowerImage"));

            SetProbeForJson(RawImage, imageItemData);

            JObject rawColorjObject = new JObject();

            //==保存Power的原始数据==  
            byte[] powerData = new byte[RawImage.rawPower.powerData.Length];
            Buffer.BlockCopy(RawImage.rawPower.powerData, 0, powerData, 0, RawImage.rawPower.powerData.Length);
            rawColorjObject.Add("colordata", Convert.ToBase64String(powerData));
            //==单线数据==
            rawColorjObject.Add("samplestart", RawImage.rawPower.sampleStart.ToString());
            rawColorjObject.Add("sampleend", RawImage.rawPower.sampleEnd.ToString());
            rawColorjObject.Add("steerdegree", RawImage.rawPower.steerDegree.ToString());
            // Gain is added with its own type, while the neighbouring values are converted to
            // strings.
            rawColorjObject.Add("colorgain", RawImage.rawPower.gain);
            rawColorjObject.Add("focuspos", RawImage.rawPower.focusPos.ToString());


            byte[] interpolatecolorData = new byte[RawImage.rawPower.interpolatedPowerData.Length];
            Buffer.BlockCopy(RawImage.rawPower.interpolatedPowerData, 0, interpolatecolorData, 0, RawImage.rawPower.interpolatedPowerData.Length);
            rawColorjObject.Add("interpolatecolordata", Convert.ToBase64String(interpolatecolorData));

            rawColorjObject.Add("linestart", RawImage.rawPower.lineStart.ToString());
            rawColorjObject.Add("lineend", RawImage.rawPower.lineEnd.ToString());

            imageItemData.Add("rawcolor", rawColorjObject);

            return imageItemData;
        }

        /// <summary>
        /// 保存 USPWImage 特有的数据
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSPWImage(SUSPWImage RawImage)
        {
            JObject imageItemData = new JObject();

            SaveUSRawImageData(imageItemData, RawImage);
            SaveUSEnhanceImageData(imageItemData, RawImage);

            //==保存PW模式下的参数==
            imageItemData.Add(new JProperty("imagetype", "SUSPWImage"));

            SetProbeForJson(RawImage, imageItemData);

            JObject rawpwJson = new JObject();

            // pwdata is optional and left out when null, so readers must check for it.
            if (RawImage.rawPW.pwData != null)
            {
                rawpwJson.Add("pwdata", Convert.ToBase64String(RawImage.rawPW.pwData));
            }

            rawpwJson.Add("steerdegree", RawImage.rawPW.steerDegree.ToString());
            rawpwJson.Add("linepos", RawImage.rawPW.linePos.ToString());
            rawpwJson.Add("sampleend", RawImage.rawPW.sampleEnd.ToString());
            rawpwJson.Add("samplestart", RawImage.rawPW.sampleStart.ToString());
            rawpwJson.Add("samplevolume", RawImage.rawPW.sampleVolume.ToString());
            rawpwJson.Add("angle", RawImage.rawPW.angle.ToString());
            rawpwJson.Add("gain", RawImage.rawPW.gain.ToString());
            rawpwJson.Add("focuspos", RawImage.rawPW.focusPos.ToString());
            rawpwJson.Add("audiosamplerate", RawImage.rawPW.audioSampleRate.ToString());
            // The audio and wave buffers are encoded without null checks. A null buffer throws
            // ArgumentNullException, which is not caught on its way out of SaveFile.
            rawpwJson.Add("pwaudiodata", Convert.ToBase64String(RawImage.rawPW.pwAudioData));
            rawpwJson.Add("pwwavedata", Convert.ToBase64String(RawImage.rawPW.pwWaveData));
            rawpwJson.Add("pwlinecount", RawImage.rawPW.pwLineCount.ToString());
            rawpwJson.Add("pwlinelength", RawImage.rawPW.pwLineLength.ToString());
            rawpwJson.Add("prf", RawImage.rawPW.PRF.ToString());
            rawpwJson.Add("f0", RawImage.rawPW.f0.ToString());

            // The baseline index belongs to the image, not to the raw PW block, so it sits at the
            // top level next to imagetype.
            imageItemData.Add(new JProperty("baselineindex", RawImage.BaseLineIndex.ToString()));

            imageItemData.Add("rawpw", rawpwJson);

            return imageItemData;
        }

        /// <summary>
        /// 保存 USColorExImage 特有的数据
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSColorExImage(EVRELIOColorExImage RawImage)
        {
            JObject imageItemData = new JObject();

            SaveUSRawImageData(imageItemData, RawImage);
            SaveUSEnhanceImageData(imageItemData, RawImage);

            imageItemData.Add(new JProperty("imagetype", "EVRELIOColorExImage"));

            SetProbeForJson(RawImage, imageItemData);

            JObject rawcolorJson = new JObject();

            rawcolorJson.Add("prf", RawImage.RawColor.PRF.ToString());
            rawcolorJson.Add("wfindex", RawImage.RawColor.WFIndex.ToString());

            rawcolorJson.Add("f0", RawImage.RawColor.F0.ToString());
            rawcolorJson.Add("focuspos", RawImage.RawColor.FocusPos.ToString());
            rawcolorJson.Add("colorgain", RawImage.RawColor.Gain);
            rawcolorJson.Add("lineend", RawImage.RawColor.LineEnd.ToString());
            rawcolorJson.Add("linestart", RawImage.RawColor.LineStart.ToString());

            // The processed buffer is copied before encoding, while rawcolordata below is encoded
            // straight from the source array; both give the same base64 text as the arrays' bytes.
            byte[] proceedcolorData = new byte[RawImage.RawColor.ProcedColorData.Length];
            Buffer.BlockCopy(RawImage.RawColor.ProcedColorData, 0, proceedcolorData, 0, RawImage.RawColor.ProcedColorData.Length);
            rawcolorJson.Add("proceedcolordata", Convert.ToBase64String(proceedcolorData));
            rawcolorJson.Add("rawcolordata", Convert.ToBase64String(RawImage.RawColor.RawColorData));

            rawcolorJson.Add("sampleend", RawImage.RawColor.SampleEnd.ToString());
            rawcolorJson.Add("samplestart", RawImage.RawColor.SampleStart.ToString());
            rawcolorJson.Add("steerdegree", RawImage.RawColor.SteerDegree.ToString());

            imageItemData.Add(new JProperty("rawcolor", rawcolorJson));

            return imageItemData;
        }

        /// <summary>
        /// 保存 USPowerExImage 特有的数据
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSPowerExImage(EVRELIOPowerExImage RawImage)
        {
            JObject imageItemData = new JObject();

            SaveUSRawImageData(imageItemData, RawImage);
            SaveUSEnhanceImageData(imageItemData, RawImage);

            imageItemData.Add(new JProperty("imagetype", "EVRELIOPowerExImage"));

            SetProbeForJson(RawImage, imageItemData);

            JObject rawpowerJson = new JObject();

            rawpowerJson.Add("prf", RawImage.rawPower.PRF.ToString());
            rawpowerJson.Add("wfindex", RawImage.rawPower.WFIndex.ToString());


            rawpowerJson.Add("f0", RawImage.rawPower.f0.ToString());
            rawpowerJson.Add("focuspos", RawImage.rawPower.focusPos.ToString());
            rawpowerJson.Add("colorgain", RawImage.rawPower.gain);
            rawpowerJson.Add("lineend", RawImage.rawPower.lineEnd.ToString());
            rawpowerJson.Add("linestart", RawImage.rawPower.lineStart.ToString());


            byte[] procedpowerData = new byte[RawImage.rawPower.procedPowerData.Length];
            Buffer.BlockCopy(RawImage.rawPower.procedPowerData, 0, procedpowerData, 0, RawImage.rawPower.procedPowerData.Length);
            rawpowerJson.Add("proceedpowerdata", Convert.ToBase64String(procedpowerData));
            rawpowerJson.Add("rawpowerdata", Convert.ToBase64String(RawImage.rawPower.rawPowerData));


            rawpowerJson.Add("sampleend", RawImage.rawPower.sampleEnd.ToString());
            rawpowerJson.Add("samplestart", RawImage.rawPower.sampleStart.ToString());
            rawpowerJson.Add("steerdegree", RawImage.rawPower.steerDegree.ToString());

            imageItemData.Add("rawcolor", rawpowerJson);

            return imageItemData;
        }

        /// <summary>
        /// 保存 USPWExImage 特有的数据
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSPWExImage(SUSPWExImage RawImage)
        {
            JObject imageItemData = new JObject();
            Type iType = RawImage.GetType();
            imageItemData.Add(new JProperty("imagetype", iType.Name));
            imageItemData.Add(new JProperty("baselineindex", RawImage.BaseLineIndex.ToString()));
            SaveUSRawImageData(imageItemData, RawImage);
            SaveUSEnhanceImageData(imageItemData, RawImage);
            SetProbeForJson(RawImage, imageItemData);



            JObject rawpwJson = new JObject();

            // As in the plain PW saver, pwdata is optional, while the audio and wave buffers below
            // must be non-null.
            if (RawImage.rawPW.pwData != null)
            {
                rawpwJson.Add("pwdata", Convert.ToBase64String(RawImage.rawPW.pwData));
            }

            rawpwJson.Add("steerdegree", RawImage.rawPW.steerDegree.ToString());
            rawpwJson.Add("linepos", RawImage.rawPW.linePos.ToString());
            rawpwJson.Add("samplestart", RawImage.rawPW.sampleStart.ToString());
            rawpwJson.Add("sampleend", RawImage.rawPW.sampleEnd.ToString());
            rawpwJson.Add("samplevolume", RawImage.rawPW.sampleVolume.ToString());
            rawpwJson.Add("angle", RawImage.rawPW.angle.ToString());
            rawpwJson.Add("volumeinmm", RawImage.rawPW.VolumeInMM.ToString());
            rawpwJson.Add("gain", RawImage.rawPW.gain.ToString());
            rawpwJson.Add("focuspos", RawImage.rawPW.focusPos.ToString());
            rawpwJson.Add("prf", RawImage.rawPW.PRF.ToString());
            rawpwJson.Add("audiosamplerate", RawImage.rawPW.audioSampleRate.ToString());
            rawpwJson.Add("pwaudiodata", Convert.ToBase64String(RawImage.rawPW.pwAudioData));
            rawpwJson.Add("pwwavedata", Convert.ToBase64String(RawImage.rawPW.pwWaveData));
            rawpwJson.Add("pwlinecount", RawImage.rawPW.pwLineCount.ToString());
            rawpwJson.Add("pwlinelength", RawImage.rawPW.pwLineLength.ToString());
            rawpwJson.Add("waveprf", RawImage.rawPW.wavePRF.ToString());
            rawpwJson.Add("f0", RawImage.rawPW.f0.ToString());

            imageItemData.Add("rawpw", rawpwJson);
            return imageItemData;
        }

        /// <summary>
        /// 保存 BM 流数据
        /// </summary>
        /// <param name="rawBM"></param>
        /// <returns></returns>
        static JObject SerializeUSRawBM(USRawBM rawBM)
        {
            JObject itemJson = new JObject();
            JArray tmJsonArray = new JArray();

            for (int i = 0; i < rawBM.bmRawLines.Count; i++)
            {
                JObject tmjOb = new JObject();
                string timeCap = rawBM.bmRawLines[i].timeCap.ToString("O");
                tmjOb.Add("timeCap", timeCap);
                tmjOb.Add("sampleline", rawBM.bmRawLines[i].sampleline);
                tmjOb.Add("sampleData", Convert.ToBase64String(rawBM.bmRawLines[i].sampleData));
                tmJsonArray.Add(tmjOb);
            }

            itemJson.Add("bmRawLines", tmJsonArray);
            return itemJson;
        }



        /// <summary>
        /// 保存 USBMEnhanceImage 类型图片
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSBMEnhanceImage(SUSBMEnhanceImage RawImage)
        {
            JObject itemData = new JObject();

            SaveUSRawImageData(itemData, RawImage);

            SetProbeForJson(RawImage, itemData);

            // The line data is serialized before the other keys are added, but it is attached
            // last, under "rawbm".
            JObject rawbm = SerializeUSRawBM(RawImage.rawBM);

            int enhanceLvl = 0;
            int dynamicLvl = 0;
            bool isharmonic = false;

            // RawImage has already been dereferenced above, so this check is always true here. The
            // cast only succeeds because SUSBMEnhanceImage is used as a EVRELIOEnhanceImage.
            if (RawImage != null)
            {
                EVRELIOEnhanceImage enhanceImage = RawImage as EVRELIOEnhanceImage;
                enhanceLvl = enhanceImage.EnhanceLevel;
                dynamicLvl = enhanceImage.DynamicRange;
                isharmonic = enhanceImage.Harmonic;
            }

            itemData.Add(new JProperty("enhance", enhanceLvl));
            itemData.Add(new JProperty("focuspos", RawImage.FocusPos));
            itemData.Add(new JProperty("dynamic", dynamicLvl));
            itemData.Add(new JProperty("harmonic", isharmonic.ToString()));
            itemData.Add(new JProperty("imagetype", "SUSBMEnhanceImage"));

            itemData.Add(new JProperty("rawbm", rawbm));
            return itemData;
        }

        /// <summary>
        /// 保存 USBMImage 类型图片
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSBMImage(SUSBMImage RawImage)
        {
            JObject itemData = new JObject();

            SaveUSRawImageData(itemData, RawImage);
            SetProbeForJson(RawImage, itemData);

            // See SerializeUSRawBM for the shape of this object.
            JObject rawbm = SerializeUSRawBM(RawImage.rawBM);

            byte[] rowData = RawImage.RawData;
            if (itemData.ContainsKey("imagedata"))
                itemData["imagedata"] = Convert.ToBase64String(rowData);
            else
                itemData.Add(new JProperty("imagedata", Convert.ToBase64String(rowData)));

            if (itemData.ContainsKey("maptable"))
                itemData["maptable"] = RawImage.GetMapTableString();
            else
                itemData.Add(new JProperty("maptable", RawImage.GetMapTableString()));
            string probename = GetNameOfProbe(RawImage);
            if (itemData.ContainsKey("probename"))
                itemData["probename"] = probename;
            else
                itemData.Add(new JProperty("probename", probename));
            if (itemData.ContainsKey("imagetype"))
                itemData["imagetype"] = "SUSBMImage";
            else
                itemData.Add(new JProperty("imagetype", "SUSBMImage"));
            if (itemData.ContainsKey("rawbm"))
                itemData["rawbm"] = rawbm;
            else
                itemData.Add(new JProperty("rawbm", rawbm));
            return itemData;
        }

        /// <summary>
        /// 保存 USBBImage 特有的数据
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSBBImage(SUSBBImage RawImage)
        {
            JObject itemData = new JObject();

            SetProbeForJson(RawImage, itemData);

            //==保存灰图数据==
            byte[] rowData = RawImage.RawData;
            // Every key added with Add here must be unique, since a repeated Add throws
            // ArgumentException.
            itemData.Add(new JProperty("imagedata", Convert.ToBase64String(rowData)));

            string probename = GetNameOfProbe(RawImage);
            itemData.Add(new JProperty("probename", probename));
            itemData.Add(new JProperty("ssid", RawImage.SSID));
            itemData.Add(new JProperty("maptable", RawImage.GetMapTableString()));


            itemData.Add(new JProperty("zoom", RawImage.Zoom));
            itemData.Add(new JProperty("nominaldepth", RawImage.NominalDepth));
            itemData.Add(new JProperty("frequency", RawImage.Frequency));

            int enhanceLvl = 0;
            int dynamicLvl = 0;
            bool isharmonic = false;

            if (RawImage != null)
            {
                // If SUSBBImage does not derive from EVRELIOEnhanceImage, the "as" gives null and the
                // next line throws.
                EVRELIOEnhanceImage enhanceImage = RawImage as EVRELIOEnhanceImage;
                enhanceLvl = enhanceImage.EnhanceLevel;
                dynamicLvl = enhanceImage.DynamicRange;
                isharmonic = enhanceImage.Harmonic;
            }

            itemData.Add(new JProperty("enhance", enhanceLvl));
            itemData.Add(new JProperty("gain", RawImage.Gain));
            itemData.Add(new JProperty("focuspos", RawImage.FocusPos));
            itemData.Add(new JProperty("dynamic", dynamicLvl));
            itemData.Add(new JProperty("harmonic", isharmonic.ToString()));

            string dateTimeStr = ConvertDatetime2String(RawImage.TimeCap);
            itemData.Add(new JProperty("time", dateTimeStr));

            itemData.Add(new JProperty("imagetype", "SUSBBImage"));

            // Adds the scan geometry keys, none of which were added above, so none of the Add
            // calls here can collide with them.
            AttachScanModeParams(itemData, RawImage);

            // Calls the dispatcher again, so a sub-image of any supported type gets its full
            // serialization. An unsupported type gives an empty object, and a null LImage or
            // RImage throws in GetType.
            JObject jObject = GetUSImageDataJson(RawImage.LImage);
            itemData.Add("LeftImage", jObject);

            JObject jObject2 = GetUSImageDataJson(RawImage.RImage);
            itemData.Add("RightImage", jObject2);

            return itemData;
        }

        /// <summary>
        /// 把多线成像通用的扫描参数附加到图像JSON里
        /// 包含：DeadRadius、ScanAngle、SampleRate、LineCount、SampleCount、InvolvedSample
        /// </summary>
        /// <param name="RawImageJson"></param>
        /// <param name="RawImage"></param>
        static void AttachScanModeParams(JObject RawImageJson, EVRELIORawImage RawImage)
        {
            if (RawImageJson == null || RawImage == null)
                return;

            if (RawImageJson.ContainsKey("deadradius"))
                RawImageJson["deadradius"] = RawImage.DeadRegion;
            else
                RawImageJson.Add(new JProperty("deadradius", RawImage.DeadRegion));

            if (RawImageJson.ContainsKey("scanangle"))
                RawImageJson["scanangle"] = RawImage.SectorAngle;
            else
                RawImageJson.Add(new JProperty("scanangle", RawImage.SectorAngle));

            if (RawImageJson.ContainsKey("samplerate"))
                RawImageJson["samplerate"] = RawImage.SampleRate;
            else
                RawImageJson.Add(new JProperty("samplerate", RawImage.SampleRate));

            if (RawImageJson.ContainsKey("linecount"))
                RawImageJson["linecount"] = RawImage.LineCount;
            else
                RawImageJson.Add(new JProperty("linecount", RawImage.LineCount));

            if (RawImageJson.ContainsKey("samplecount"))
                RawImageJson["samplecount"] = RawImage.SampleCount;
            else
                RawImageJson.Add(new JProperty("samplecount", RawImage.SampleCount));

            if (RawImageJson.ContainsKey("involvedsample"))
                RawImageJson["involvedsample"] = RawImage.InvolvedSample;
            else
                RawImageJson.Add(new JProperty("involvedsample", RawImage.InvolvedSample));
        }

        /// <summary>
        /// 保存 USBCPDImage 特有的数据
        /// </summary>
        /// <param name="RawImage"></param>
        /// <returns></returns>
        static JObject SaveUSBCPDImage(SUSBCDImage RawImage)
        {
            JObject itemData = new JObject();

            SetProbeForJson(RawImage, itemData);

            //==保存灰图数据==
            byte[] rowData = RawImage.RawData;

            itemData.Add(new JProperty("imagedata", Convert.ToBase64String(rowData)));

            string probename = GetNameOfProbe(RawImage);
            itemData.Add(new JProperty("probename", probename));
            itemData.Add(new JProperty("maptable", RawImage.GetMapTableString()));

            itemData.Add(new JProperty("zoom", RawImage.Zoom));
            itemData.Add(new JProperty("nominaldepth", RawImage.NominalDepth));
            itemData.Add(new JProperty("frequency", RawImage.Frequency));

            int enhanceLvl = 0;
            int dynamicLvl = 0;
            bool isharmonic = false;

            if (RawImage != null)
            {
                EVRELIOEnhanceImage enhanceImage = RawImage as EVRELIOEnhanceImage;
                enhanceLvl = enhanceImage.EnhanceLevel;
                dynamicLvl = enhanceImage.DynamicRange;
                isharmonic = enhanceImage.Harmonic;
            }

            itemData.Add(new JProperty("enhance", enhanceLvl));
            itemData.Add(new JProperty("gain", RawImage.Gain));
            itemData.Add(new JProperty("focuspos", RawImage.FocusPos));
            itemData.Add(new JProperty("dynamic", dynamicLvl));
            itemData.Add(new JProperty("harmonic", isharmonic.ToString()));

            string dateTimeStr = ConvertDatetime2String(RawImage.TimeCap);
            itemData.Add(new JProperty("time", dateTimeStr));

            itemData.Add(new JProperty("imagetype", "SUSBCDImage"));

            //==保存成分图里的彩图部分==
            string colorImageName = "ColorExImage";
            // The color part is optional, and "ColorExImage" is left out when it is missing. It is
            // serialized with the same saver the dispatcher uses for EVRELIOColorExImage.
            if (RawImage.ColorExImage != null)
            {
                JObject imageCJson = SaveUSColorExImage(RawImage.ColorExImage);
                itemData.Add(colorImageName, imageCJson);
            }

            //==保存成分图里的频谱图部分==
            string pwImageName = "PWExImage";
            // Likewise optional; "PWExImage" holds the extended PW serialization when present.
            if (RawImage.PWExImage != null)
            {
                JObject imagePJson = SaveUSPWExImage(RawImage.PWExImage);
                itemData.Add(pwImageName, imagePJson);
            }

            // Adds islinear, transducerindex, ssid and the scan geometry, and rewrites the keys
            // added above from the same properties.
            SaveUSRawImageData(itemData, RawImage);
            SaveUSEnhanceImageData(itemData, RawImage);

            return itemData;
        }




        /// <summary>
        /// 保存图像上的测量信息
        /// </summary>
        /// <param name="rawImage"></param>
        /// <param name="TheMarks"></param>
        /// <returns></returns>
        static JObject SaveMeasures(EVRELIORawImage rawImage, USMarkGroup TheMarks)
        {
            JObject imageData = new JObject();
            foreach (var tmpmeasure in TheMarks.MeasureList)
            {
                string mType = tmpmeasure.GetType().Name;
                if (!imageData.ContainsKey(mType))
                    imageData.Add(mType, new JObject());
                // twotype is the number of entries already stored under this class name, so it is
                // the next free index. With two distance measures and one area measure, the keys
                // are distance "0" and "1" and area "0".
                int twotype = imageData.SelectToken(mType.ToString()).Count();
                if (tmpmeasure is object)
                {
                    if (!((JObject)imageData.SelectToken(mType.ToString())).ContainsKey(twotype.ToString()))
                        ((JObject)imageData.SelectToken(mType.ToString())).Add(twotype.ToString(), new JObject());
                    int ancount = 0;
                    // Anchors give the measure's control points; their display-space coordinates
                    // are taken through GetDscPoint.
                    List<Anchor> anchorlist = tmpmeasure.GetAnchorList();
                    Type originalTy = tmpmeasure.GetType();
                    foreach (Anchor p in anchorlist)
                    {
                        // Null anchors are skipped without advancing ancount, so indices stay
                        // dense: anchors [A, null, B] are saved as "0" and "1".
                        if (p != null)
                        {
                            USPoint location = GetDscPoint(p);
                            if (!((JObject)imageData[mType][twotype.ToString()]).ContainsKey(ancount.ToString()))
                            {
                                var doubleConverter = new DoubleConverter();
                                // DoubleConverter turns the coordinates into text, so positions
                                // are saved as strings, not numbers.
                                string positionx = doubleConverter.ConvertToString(location.X);
                                string positiony = doubleConverter.ConvertToString(location.Y);

                                ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString())).Add(new JProperty(ancount.ToString(), new JObject(new JProperty("positionX", positionx))));
                                ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString()).SelectToken(ancount.ToString())).Add(new JProperty("positionY", positiony));
                                ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString()).SelectToken(ancount.ToString())).Add(new JProperty("areaIndex", p.Location.AreaIndex));
                                imageData.ToString();
                            }
                            ancount++;
                        }
                    }
                    // Curve-based measures also save their curve under "curvedata", in the same
                    // numbered entry as their anchors.
                    if (originalTy == typeof(USMeasurePWSDPI))
                    {
                        USMeasurePWSDPI curvemeasure = (USMeasurePWSDPI)tmpmeasure;
                        if (!imageData.ContainsKey(mType))
                            imageData.Add(mType, new JObject());
                        if (!((JObject)imageData.SelectToken(mType.ToString())).ContainsKey(twotype.ToString()))
                            ((JObject)imageData.SelectToken(mType.ToString())).Add(twotype.ToString(), new JObject());

                        // If GetCurveData returns null, no "curvedata" key is written and only the
                        // anchors remain.
                        int[] cdatai = curvemeasure.GetCurveData();

                        if (cdatai != null)
                        {
                            StringBuilder cdats = new StringBuilder();
                            foreach (int temp in cdatai)
                            {
                                // Values are joined by spaces with one trailing space: {3, 5, 8}
                                // becomes "3 5 8 ".
                                cdats.Append(temp.ToString() + " ");
                            }

                            JObject curveimageData = (JObject)imageData.SelectToken(mType.ToString());
                            if (!((JObject)imageData[mType][twotype.ToString()]).ContainsKey("curvedata"))
                            {
                                ((JObject)imageData.SelectToken(mType.ToString()).SelectToken(twotype.ToString())).Add("curvedata".ToString(), cdats.ToString());
                                imageData.ToString();
                            }
                        }
                    }
                    else if (originalTy == typeof(USMeasurePWVessel))
                    {
                        USMeasurePWVessel vesselcurvemeasure = (USMeasurePWVessel)tmpmeasure;
                        if (!imageData.ContainsKey(mType))
                            imageData.Add(mType, new JObject());
                        if (!((JObject)imageData.SelectToken(mType.ToString())).ContainsKey(twotype.ToString()))
                            ((JObject)imageData.SelectToken(mType.ToString())).Add(twotype.ToString(), new JObject());
                        int[] vesseldata = vesselcurvemeasure.GetCurveData();
                        if (vesseldata != null)
                        {
                            StringBuilder cdats = new StringBuilder();
                            foreach (int temp in vesseldata)
                            {
                                cdats.Append(temp.ToString() + " ");
                            }

                            JObject curveimageData = (JObject)imageData.SelectToken(mType.ToString());
                            if (!((JObject)imageData[mType][twotype.ToString()]).ContainsKey("curvedata"))
                            {
                                ((JObject)imageData.SelectToken(mType.ToString()).SelectToken(twotype.ToString())).Add("curvedata".ToString(), cdats.ToString());
                                imageData.ToString();
                            }
                        }
                    }
                    else if (originalTy == typeof(USMeasureTraceRatio))
                    {
                        USMeasureTraceRatio PwTracingMeasure = (USMeasureTraceRatio)tmpmeasure;
                        if (!imageData.ContainsKey(mType))
                            imageData.Add(mType, new JObject());
                        if (!((JObject)imageData.SelectToken(mType.ToString())).ContainsKey(twotype.ToString()))
                            ((JObject)imageData.SelectToken(mType.ToString())).Add(twotype.ToString(), new JObject());
                        imageData.ToString();
                        // For trace-ratio measures the path count is saved as a string under
                        // "APathCount", next to the anchors.
                        int trait = PwTracingMeasure.APathCount;
                        ((JObject)imageData.SelectToken(mType.ToString()).SelectToken(twotype.ToString())).Add("APathCount", trait.ToString());
                        imageData.ToString();
                    }
                }
            }

            //==添加注释到本地文件==
            if (TheMarks.AnnotateGroup.AnnotateList != null)
            {
                foreach (var tmpAnnotate in TheMarks.AnnotateGroup.AnnotateList)
                {
                    string strmemo = tmpAnnotate.AnnotateEdit.Text;
                    Anchor firstAnchor = tmpAnnotate.getRect();
                    string mType = tmpAnnotate.GetType().Name;
                    if (!imageData.ContainsKey(mType))
                        imageData.Add(mType, new JObject());
                    // The same next-free-index rule as for measurements, counted separately for
                    // each annotation class.
                    int twotype = imageData.SelectToken(mType.ToString()).Count();
                    if (!((JObject)imageData.SelectToken(mType.ToString())).ContainsKey(twotype.ToString()))
                    {
                        ((JObject)imageData.SelectToken(mType.ToString())).Add(twotype.ToString(), new JObject());
                        Anchor pt = firstAnchor;
                        if (!((JObject)imageData[mType.ToString()][twotype.ToString()]).ContainsKey("0"))
                        {
                            ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString())).Add(new JProperty("content", strmemo));
                            var doubleConverter = new DoubleConverter();
                            string positionx = doubleConverter.ConvertToString(firstAnchor.Location.DscX);
                            string positiony = doubleConverter.ConvertToString(firstAnchor.Location.DscY);
                            ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString())).Add(new JProperty("positionX", positionx));
                            ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString())).Add(new JProperty("positionY", positiony));
                            imageData.ToString();
                        }
                    }
                }
            }

            //==添加箭头线到本地文件==
            if (TheMarks.ArrowGroup.ArrowList != null)
            {
                foreach (var arrowmeasure in TheMarks.ArrowGroup.ArrowList)
                {
                    // Only placed USArrowAnnotate items are saved; other entries of the arrow list,
                    // and an arrow still waiting for its click, are skipped.
                    var arrowAnnotate = arrowmeasure as USArrowAnnotate;
                    if (arrowAnnotate?.FirstAnchor != null)
                    {
                        string strmemo = arrowAnnotate.AnnotateEdit.Text;
                        string mType = arrowAnnotate.MeasureName;
                        // The JSON key comes from the runtime class name, as it does for
                        // measurements and annotations.
                        mType = arrowAnnotate.GetType().Name;
                        if (!imageData.ContainsKey(mType))
                            imageData.Add(mType, new JObject());
                        int twotype = imageData.SelectToken(mType.ToString()).Count();
                        if (!((JObject)imageData.SelectToken(mType.ToString())).ContainsKey(twotype.ToString()))
                        {
                            ((JObject)imageData.SelectToken(mType.ToString())).Add(twotype.ToString(), new JObject());
                            Anchor pt = arrowAnnotate.FirstAnchor;
                            if (!((JObject)imageData[mType.ToString()][twotype.ToString()]).ContainsKey("0"))
                            {
                                ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString())).Add(new JProperty("content", strmemo));
                                var doubleConverter = new DoubleConverter();


                                // Only the first anchor's position is saved, so a reader
                                // rebuilding the arrow has this one point to place it.
                                string positionx = doubleConverter.ConvertToString(pt.Location.DscX);
                                string positiony = doubleConverter.ConvertToString(pt.Location.DscY);
                                ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString())).Add(new JProperty("positionX", positionx));
                                ((JObject)imageData.SelectToken(mType).SelectToken(twotype.ToString())).Add(new JProperty("positionY", positiony));
                                imageData.ToString();
                            }
                        }
                    }
                }
            }
            return imageData;
        }



        /// <summary>
        /// The "probe name" stored in the JSON is the image's SSID; a null image throws here.
        /// </summary>
        static string GetNameOfProbe(EVRELIORawImage probe)
        {
            return probe.SSID;
        }

        /// <summary>
        /// Returns the shared USDSCor singleton after reconfiguring it for rawImage, so every
        /// caller gets the same object and each call replaces the previous configuration. When the
        /// key has no entry in DSCors_Size, the destination size from an earlier call stays in
        /// effect.
        /// </summary>
        static USDSCor GetDSC(string key, EVRELIORawImage rawImage)
        {
            USDSCor dSCor = USDSCor.GetInstance();
            if (USDSCor.DSCors_Size.ContainsKey(key))
            {
                var size = USDSCor.DSCors_Size[key];
                dSCor.SetDestSize(size.Value.Width, size.Value.Height);
            }
            dSCor.ResetCurrentDSConverter(rawImage);
            return dSCor;
        }

        /// <summary>
        /// Copies the anchor's display-space coordinates (DscX, DscY) into a new USPoint, which
        /// SaveMeasures writes as positionX and positionY.
        /// </summary>
        static USPoint GetDscPoint(Anchor point)
        {
            return new USPoint(point.Location.DscX, point.Location.DscY);
        }

        static void SetProbeForJson(EVRELIORawImage RawImage, JObject RawImageJson)
        {
        }
        #endregion
    }
}
