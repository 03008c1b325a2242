/*
 * Builds and edits a multi-page report from XAML Grid templates and keeps it in step with a JSON
 * object. Each page exists twice: an edited Grid in the shown FixedDocument, tracked in GridList,
 * and a second copy in the saved FixedDocument. Both copies are named "pageN", and their children
 * are renamed "pageN_Field_Kind". Recursive walkers over Grid, StackPanel, Expander and
 * ScrollViewer children rename controls, fill them from CurrentReport.ReportJson, collect exam
 * image slots and read values back. Fields listed in SingletonInfos live at the top level of the
 * JSON, and all others live under "pageN". The constructor loads templates and phrase menus before
 * it builds the first page, and SaveReportData hands the JSON, images and saved document to the
 * shared PatientReport instance.
 */
using Dicom.IO.Buffer;
using Microsoft.Win32;
using TorriLin;
using Newtonsoft.Json.Linq;

using Oraycn;
using Panuon.UI.Silver;
using FenvoDex.Converters;
using FenvoDex.Model;
using FenvoDex.USTools;
using FenvoDex.USWindows;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using USModels;

using USMeasures;



namespace FenvoDex.USMainPages
{
    /// <summary>
    /// Interaction logic for ReportMultipleStylePage.xaml
    /// </summary>
    public partial class ReportMultipleStylePage : Page
    {
        #region 私有属性
        /// <summary>
        /// Position in GridList of the page the user selected. DeleteOnePageBtn_Click deletes this
        /// page. It is set by a page click, by adding a page (last page), by loading a report
        /// (first page) and after a delete (last page).
        /// </summary>
        private int CurrentPageIndex = 0;
        /// <summary>
        /// Grid of the selected page in the shown document. Double-clicked images go into its first
        /// empty exam slot, and tree selections write observation and tips into its fields. It is
        /// null until the first page is built.
        /// </summary>
        private Grid CurrentGrid;
        /// <summary>
        /// Parsed content of ReportTemplate_USDb.json. It is kept after LoadJsonFile has turned it
        /// into the side tree.
        /// </summary>
        private JObject ReportTemplateJson;
        /// <summary>
        /// Set to true only after LoadJsonFile has built the tree successfully. If reading or
        /// parsing fails, the flag stays false, so the next Page_Loaded tries again.
        /// </summary>
        private bool ObsTemplateIsloaded = false;
        #endregion
        #region 私有属性
        /// <summary>
        /// Templates in the order LoadTemplates found them. Custom templates come first and
        /// localized ones after, and each entry's TemplateIndex equals its position. Window_Loaded
        /// and AddOnePageBtn_Click always use entry 0. The list view binds to this collection.
        /// </summary>
        private ObservableCollection<ReportTemplateGrid> TemplateGrids { get; set; } = new ObservableCollection<ReportTemplateGrid>();
        /// <summary>
        /// The default is replaced in the constructor. The value selects the
        /// ReportTemplates\ReportMenu\&lt;language&gt; folder used for the phrase menus.
        /// </summary>
        private  string currentlanguage { get; set; } = "zh-cn";
        /// <summary>
        /// FixedPage most recently given the Lime highlight. Every path that selects a page
        /// reassigns it.
        /// </summary>
        private FixedPage fixedPage = new FixedPage();

        /// <summary>
        /// Holds the shown and saved documents. LoadReport, ResetReport and DeleteOnePage replace
        /// both documents with new FixedDocument objects instead of clearing their pages.
        /// </summary>
        private ReportFixedDocument reportFixedDocument = new ReportFixedDocument();

        /// <summary>
        /// Field names ("Field_Kind", without the page prefix) whose values are shared by the whole
        /// report. SaveDataFromPages writes them at the top level of the JSON rather than inside a
        /// page object. SetContentForName reads the top-level key first, so these fields show the
        /// same value on every page.
        /// </summary>
        private string[] SingletonInfos = {
            "InstitutionLogo_IMG", "InstitutionName_TXT", "PatientName_TXT",
            "PatientGender_TXT", "PatientAge_TXT", "PatientNO_TXT", "PatientIDNO_TXT",
            "Physician_TXT", "Doctor_TXT", "Date_TXT",
        };

        /// <summary>
        /// Page order of the report. The grid at index N is named "pageN" after renaming, and
        /// SaveDataFromPages writes it under the JSON key "pageN".
        /// </summary>
        private List<DetailedGrid> GridList { get; set; } = new List<DetailedGrid>();
        private string applicationPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        /// <summary>
        /// Current report: folder path, report.xaml path and the JSON of field values. Every walker
        /// reads from it, and TextChanged keeps its JSON updated.
        /// </summary>
        private ReportClass CurrentReport = new ReportClass();
        /// <summary>
        /// Phrase list for observation boxes. Each element must be a JSON object, and only elements
        /// with a "Content" key become menu entries. It stays an empty array when no obs.json
        /// exists.
        /// </summary>
        private JArray ObsJson = new JArray();
        /// <summary>
        /// Phrase list for tips boxes. It has the same shape and rules as ObsJson and is read from
        /// tips.json.
        /// </summary>
        private JArray TipsJson = new JArray();

        /// <summary>
        /// Exam image slots of each page, keyed by "pageN", in the order the tree walk meets them.
        /// ResortImages compacts one of these lists after an image is removed.
        /// </summary>
        private Dictionary<string, List<Image>> PageImageListDic = new Dictionary<string, List<Image>>();
        #endregion

        #region 构造函数
        public ReportMultipleStylePage()
        {
            // The named controls used below exist only after InitializeComponent has run.
            InitializeComponent();

            currentlanguage = MultiLanguageHelper.GetLanguageRegionStr();
            // The observation/tips tab is hidden for every language region other than these two.
            if (currentlanguage != "zh-cn" && currentlanguage != "zh-tw") {
                ObsTipsTabItem.Visibility = Visibility.Hidden;
            }

            ReportTemplateTextBlock.Text = Properties.Resources.ReportTemplates;
            // Chooses which of the two header controls to show by comparing the localized resource
            // text with the literal "TEMPLATES".
            if (Properties.Resources.ReportTemplates == "TEMPLATES")
            {
                ReportTemplateTextBlock.Visibility = Visibility.Hidden;
                ReportTemplateEnglish.Visibility = Visibility.Visible;


            }
            else
            {
                ReportTemplateTextBlock.Visibility = Visibility.Visible;
                ReportTemplateEnglish.Visibility = Visibility.Hidden;
            }
            SaveReportButton.Content = Properties.Resources.Save;
            DeleteOnePageBtn.Content = Properties.Resources.DeleteSelectedPage;
            SetreportButton.Content = Properties.Resources.Settings;
            PatientImagesTabItem.Header = Properties.Resources.PatientImages;
            ObsTipsTabItem.Header = Properties.Resources.ReportTemplate;

            // Templates must be loaded before Window_Loaded below, which reads
            // TemplateGrids.First() to build the first page.
            LoadTemplates(); 

            ReportTemplateListView.ItemsSource = TemplateGrids;


            #region  加载菜单栏选项

            // The phrase lists are loaded before the first page is built, because
            // AddGridForGridList attaches context menus built from ObsJson and TipsJson.
            LoadMenuFromLocal();
            #endregion
            // Builds page 0 directly at construction, so the document is not empty before the page
            // is shown. Both arguments are null because the handler does not read them.
            Window_Loaded(null, null);
        }
        #endregion


        #region 公有方法
        /// <summary>
        /// 设置当前报告的文件夹路径
        /// </summary>
        /// <param name="ReportFolderPath"></param>
        private void SetCurrentReportReportFolderPath_Obsolete(string ReportFolderPath)
        {
            CurrentReport.ReportFolderPath = ReportFolderPath;
        }

        /// <summary>
        /// 保存报告
        /// </summary>
        /// <param name="ReportFolderPath"></param>
        public void SaveReportData(string ReportFolderPath)
        {
            // Serializes every page in GridList order into one JObject. Example with two pages:
            // {"InstitutionName_TXT": …, "page0": {…}, "page1": {…}}. Singleton fields sit at the
            // top level, and the last page visited wins for each of them.
            int PageIndex = 0;
            Newtonsoft.Json.Linq.JObject AllReportJson = new Newtonsoft.Json.Linq.JObject();
            // The shared image dictionary is emptied first, so it ends up holding only images that
            // currently sit in slots on these pages.
            PatientReport.GetInstance().ImagesForSave.Clear();
            foreach (DetailedGrid dgrid in GridList)
            {
                #region
                JObject ChildJson = new JObject();
                SaveDataFromPages(dgrid.Grid.Children, ref CurrentReport, ref AllReportJson, ref ChildJson);
                // The key comes from the loop position, not from the grid's name. The two agree
                // because every page-building path names grid N "pageN".
                AllReportJson.Add("page" + PageIndex.ToString(), ChildJson);
                PageIndex++;
                #endregion
            }

            // The JSON, the image dictionary filled during the walk and the saved document all
            // land on the same PatientReport instance. Writing them to disk is left to that
            // instance's users.
            PatientReport.GetInstance().ReportJson = AllReportJson;
            // The saved document holds the renamed template copies, not the edited grids. Field
            // values therefore travel only through ReportJson and ImagesForSave.
            PatientReport.GetInstance().FixedDocument = reportFixedDocument.FixedDocumentForSave;
        }

        /// <summary>
        /// 重置报告
        /// </summary>
        public void ResetReport()
        {
            // Clears the shared JSON as well as this page's report, so a later SaveReportData
            // starts from nothing.
            PatientReport.GetInstance().ReportJson = new JObject();
            CurrentReport = new ReportClass();
            PageImageListDic = new Dictionary<string, List<Image>>();
            #region  重置显示报告文档

            // New documents are created rather than clearing the old ones, so pages from the
            // previous report keep their parents and are simply dropped.
            reportFixedDocument.FixedDocumentForShow = new FixedDocument();
            reportFixedDocument.FixedDocumentForSave = new FixedDocument();

            GridList.Clear();
            // With GridList empty, Page_Loaded rebuilds the first page from the first template the
            // next time the page is loaded.
            CurrentPageIndex = 0;
            // The viewer is pointed at the new empty document. Otherwise it would go on showing
            // the previous report's pages.
            documentViewer.Document = reportFixedDocument.FixedDocumentForShow;
            PageImageListDic.Clear();
            #endregion

        }


        /// <summary>
        /// 设置报告
        /// </summary>
        /// <param name="reportFolderPath"></param>
        /// <param name="reportJson"></param>
        public void SetReport(string reportFolderPath, JObject reportJson)
        {
            #region

            // Only the folder path, the derived report.xaml path and the JSON are replaced.
            // LoadReport then rebuilds all pages from these values.
            CurrentReport.ReportFolderPath = reportFolderPath;
            // Saved images are resolved against this folder as ReportFolderPath + "\" + value. The
            // layout must be in report.xaml inside it.
            CurrentReport.XamlPath = reportFolderPath + "\\report.xaml";
            CurrentReport.ReportJson = reportJson;

            #endregion

            // If report.xaml is missing, LoadXamlFile starts a one-page report from the first
            // template and fills it from reportJson.
            LoadReport(CurrentReport);
        }
        #endregion



        #region 页面加载
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The side list shows the processed images. Double-clicking one (SavedImage_MouseDown)
            // puts it into the selected page.
            lstCategories.ItemsSource = PatientReport.UltrasoundSavedImages;
            // GridList is empty after ResetReport. In that case the first page is rebuilt here
            // before patient data is written into it.
            if (GridList != null && GridList.Count == 0)
            {
                Window_Loaded(null, null);
            }
            // Patient data runs after the pages exist, because it writes into every page as well
            // as into the JSON.
            LoadReportInfo();
            // The side tree is built only on the first successful load. See the flag check inside.
            LoadJsonFile();
        }


        /// <summary>
        /// 加载报告的个人信息
        /// </summary>
        private void LoadReportInfo()
        {
            #region
            // The same three steps repeat for each patient field: put the value at the top level
            // of ReportJson under its singleton key, then write it into every matching TextBox or
            // Label on every page. The top-level key matters because SetContentForName looks there
            // first for pages added later.
            string Title = "PatientName_TXT";
            // These values come from the shared examination instance and overwrite whatever a
            // loaded report held for the same keys.
            string Content = USExamination.GetInstance().patient.name;

            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }

            Title = "PatientGender_TXT";
            // Gender codes: 0 maps to the Female resource text, 1 to Male, and any other value to
            // Other.
            if (USExamination.GetInstance().patient.gender == 0)
            {
                Content = Properties.Resources.Female;
            }
            else if (USExamination.GetInstance().patient.gender == 1)
            {
                Content = Properties.Resources.Male;
                ;
            }
            else
            {
                Content = Properties.Resources.Other;
            }
            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }

            // The age is copied as it is held on the patient, with no formatting here.
            Content = USExamination.GetInstance().patient.age;
            Title = "PatientAge_TXT";
            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }


            // The examination ID fills the patient-number field.
            Content =  USExamination.GetInstance().examinationID;
            Title = "PatientNO_TXT";
            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }


            Content = USExamination.GetInstance().patient.idNO;
            Title = "PatientIDNO_TXT";
            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }


            // The applying physician goes into Physician_TXT, and the diagnosing doctor below goes
            // into Doctor_TXT.
            Content = USExamination.GetInstance().applyDoc;
            Title = "Physician_TXT";
            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }


            Content = USExamination.GetInstance().diagDoc;
            Title = "Doctor_TXT";
            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }


            // The examination date string is shown as it is. SaveReportButton_Click parses the
            // same string to name folders.
            Content = USExamination.GetInstance().date;
            Title = "Date_TXT";
            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }
            //从配置中读取医院名称
            USModels.USPreferences preferences = USModels.USPreferences.GetInstance();
            // Stores the hospital name from preferences, falling back to the localized default, on
            // the examination's report. This method does not write it into the pages;
            // Setreportbtn_Click reads it later and writes it into InstitutionName_TXT.
            USExamination.GetInstance().report.organization = preferences.GetString("Hospital", Properties.Resources.ReportTemplate_Hospital);
            #endregion
        }

        /// <summary>
        /// 用第一个模板初始化报告的第一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds page 0 from the first template and makes the application folder the report
            // folder, with report.xaml directly inside it.
            string ReportFolderPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            CurrentReport.ReportFolderPath = ReportFolderPath;
            CurrentReport.XamlPath = ReportFolderPath + "report.xaml";
            // Without templates nothing can be built. The count is logged and the document stays
            // empty.
            if (TemplateGrids.Count <= 0)
            {
                USLog.LogInfo(string.Format("TemplateGrids.Count={0}", TemplateGrids.Count));
                return;
            }
            // The first template's size sets the document's page size, and the grid below is
            // fitted inside it.
            Grid gridTemp = TemplateGrids.First().SourceGrid;
            double width = gridTemp.Width;
            double height = gridTemp.Height;
            Size pageSize = new Size(width, height);
            reportFixedDocument.FixedDocumentForShow.DocumentPaginator.PageSize = pageSize;
            documentViewer.Document = reportFixedDocument.FixedDocumentForShow;

            FixedPage fixedPagetmp = new FixedPage();
            fixedPagetmp.Width = width;
            fixedPagetmp.Height = height;
            // A copy is used so that the template in TemplateGrids stays untouched and can be
            // copied again for later pages.
            Grid gridtmpcopy = DeeplyCopy(gridTemp);
            // The grid is added first, so GridList.Count - 1 below is its own index. It is also
            // where its context menus are attached.
            AddGridForGridList(gridtmpcopy, 0);
            // Both the page copy and the saved copy are named "pageN" and their children
            // "pageN_Field_Kind", where N is the index this grid received in GridList. For
            // example, the third page gets "page2" and "page2_Obs_TXT". Lookups by temp[0], such
            // as PageImageListDic and the per-page JSON objects, depend on this prefix.
            string pageName = string.Format("page{0}", GridList.Count - 1);
            string pagePrefix = string.Format("page{0}_", GridList.Count - 1);

            ////设置Grid的边距等等
            gridtmpcopy.Width = width - 4;
            // Here the grid shrinks to fit the template-sized page, with 2 units of margin on each
            // side. Example: a 600 × 800 template gives a 596 × 796 grid. The other building paths
            // instead make the page 4 units larger than the grid.
            gridtmpcopy.Height = height - 4;
            gridtmpcopy.Margin = new Thickness(2);
            gridtmpcopy.VerticalAlignment = VerticalAlignment.Center;
            gridtmpcopy.HorizontalAlignment = HorizontalAlignment.Center;

            fixedPagetmp.Children.Add(gridtmpcopy);
            PageContent pageContendTmp = new PageContent();
            // Marks clicks on the page as handled so the viewer does not act on them. Selection
            // still happens in the PreviewMouseDown handler attached below.
            pageContendTmp.MouseDown += Doc_MouseDown;
            pageContendTmp.Child = fixedPagetmp;
            reportFixedDocument.FixedDocumentForShow.Pages.Add(pageContendTmp);
            pageContendTmp.PreviewMouseDown += CurrentPageContent_PreviewMouseDown;

            ///将保存报告加入到处理报告文档中
            FixedPage fixedPagetmp_ = new FixedPage();
            // A second, separate copy goes into the saved document. The two documents never share
            // controls.
            Grid gridtmpcopy_ = DeeplyCopy(gridTemp);
            gridtmpcopy_.Name = pageName;
            fixedPagetmp_.Children.Add(gridtmpcopy_);
            PageContent pageContendTmp_ = new PageContent();
            pageContendTmp_.Child = fixedPagetmp_;
            reportFixedDocument.FixedDocumentForSave.Pages.Add(pageContendTmp_);

            ////为项目进行重命名，不同页面要求不同名字
            gridtmpcopy.Name = pageName;
            // Both copies get identical control names, so a field name means the same thing in
            // either document.
            RenameForControls(gridtmpcopy.Children, CurrentReport, pagePrefix);
            RenameForControls(gridtmpcopy_.Children, CurrentReport, pagePrefix);
            // Only the shown copy's exam slots are recorded. Image reordering works on the shown
            // page.
            YieldImage(gridtmpcopy.Children, PageImageListDic);
            // Fills the new page from ReportJson and attaches the TextChanged and image
            // double-click handlers.
            SetContentForName(gridtmpcopy.Children, CurrentReport);

            // Clears the highlight on every page, so that only the page chosen below is shown in
            // Lime.
            RestoreFixedDocumentPages(true);
            if (GridList != null && GridList.Count > 0)
            {
                // The page just built becomes the selected page, so image double-clicks and tree
                // selections target it.
                CurrentGrid = GridList.Last().Grid;
                CurrentPageIndex = GridList.Count - 1;
                ////更正样式
                DependencyObject fixedPageTemp = CurrentGrid.Parent;
                if (fixedPageTemp != null)
                {
                    if (fixedPageTemp is FixedPage)
                    {
                        fixedPage = (FixedPage)(fixedPageTemp);
                        fixedPage.Background = Brushes.Lime;
                    }
                }
            }
            // Zooms so that a whole page height fits in the viewer.
            documentViewer.FitToHeight();
        }

        /// <summary>
        /// 从本地文件加载右键菜单中的超声表现与建议
        /// </summary>
        private void LoadMenuFromLocal()
        {
            // Default phrase lists come from ReportTemplates\ReportMenu\<language>\. A file of the
            // same name in CustomReportTemplates replaces the default for all languages.
            string CurrentTemplatesPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ReportTemplates\\ReportMenu\\" + currentlanguage + "\\";
            string ObsPath = CurrentTemplatesPath + "obs.json";
            string AdvanceTemplatePath = applicationPath + "CustomReportTemplates\\obs.json";
            if (File.Exists(AdvanceTemplatePath))
            {
                ObsPath = AdvanceTemplatePath;
            }
            StringBuilder sb = new StringBuilder();
            if (File.Exists(ObsPath))
            {
                // The file is opened with FileShare.ReadWrite, so it can be read while the editor
                // window or another process has it open.
                using (FileStream fs = new FileStream(ObsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Lines are joined with no separator between them, which does not
                            // change the JSON tokens.
                            sb.Append(line);
                        }
                    }
                }
                // A malformed file makes JArray.Parse throw, and nothing here catches it. If
                // neither file exists, ObsJson keeps its previous value.
                ObsJson = JArray.Parse(sb.ToString());
            }

            string TipsPath = CurrentTemplatesPath + "tips.json";
            AdvanceTemplatePath = applicationPath + "CustomReportTemplates\\tips.json";
            if (File.Exists(AdvanceTemplatePath))
            {
                TipsPath = AdvanceTemplatePath;
            }
            sb = new StringBuilder();
            if (File.Exists(TipsPath))
            {
                using (FileStream fs = new FileStream(TipsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            sb.Append(line);
                        }
                    }
                }
                // Tips are read the same way as observations. A missing file leaves TipsJson
                // unchanged.
                TipsJson = JArray.Parse(sb.ToString());
            }
        }
        #endregion








        #region 加载文件

        /// <summary>
        /// 加载目录下的模板文件
        /// </summary>
        private void LoadTemplates()
        {
            // Custom templates are read from CustomReportTemplates first. The folder is created if
            // it is absent, so GetFiles below does not throw.
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "CustomReportTemplates\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string[] pathes = Directory.GetFiles(path);

            //加载自定义的模板文件，模板不再区分语言
            foreach (string file in pathes)
            {
                try
                {
                    // Only .xaml files are read here. Any other file is skipped.
                    if (file.EndsWith(".xaml"))
                    {

                        if (File.Exists(file))  //若报告模板存在则打开
                        {
                            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                // A file whose root is not a Grid gives null. DeeplyCopy(null)
                                // then throws, and the catch skips the file, so such files never
                                // reach TemplateGrids.
                                Grid grid = XamlReader.Load(fs) as Grid;
                                Grid gridcopy = DeeplyCopy(grid);
                                // TemplateIndex equals the template's position. Because custom
                                // templates are added first, a custom template becomes entry 0 and
                                // is used for default pages.
                                TemplateGrids.Add(new ReportTemplateGrid() { SourceGrid = grid, TemplateIndex = TemplateGrids.Count });
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    continue;
                }
            }


            ///加载本地化的模板

            CultureInfo info =  Thread.CurrentThread.CurrentUICulture;
            // The suffix selects the localized template files below: only names ending in suffix +
            // ".xaml" are loaded.
            string suffixStr = MultiLanguageHelper.GetReportSuffixStr();

            path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ReportTemplates\\";
            // The language resource dictionary is merged into the list view only once, even if
            // this method runs again.
            if (ReportTemplateListView.Resources.MergedDictionaries.Count <= 0)
            {
                ResourceDictionary ResDic = MultiLanguageHelper.GetLanguageRes();
                ReportTemplateListView.Resources.MergedDictionaries.Add(ResDic);
            }

            pathes = Directory.GetFiles(path);
            foreach (string file in pathes)
            {
                try
                {
                    
                    if (file.EndsWith( suffixStr + ".xaml"))
                    {

                        if (File.Exists(file))  //若报告模板存在则打开
                        {
                            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                Grid grid = XamlReader.Load(fs) as Grid;
                                // Null roots are skipped explicitly here, before DeeplyCopy is
                                // reached.
                                if (grid == null) continue;
                                Grid gridcopy = DeeplyCopy(grid);
                                TemplateGrids.Add(new ReportTemplateGrid() { SourceGrid = grid, TemplateIndex = TemplateGrids.Count });
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    continue;
                }
            }
            //加载模板文件
            if(TemplateGrids.Count == 0)
            {
                foreach (string file in pathes)
                {
                    try
                    {
                        if (file.EndsWith("reportlanguage"))
                        {

                            if (File.Exists(file))  //若报告模板存在则打开
                            {
                                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    Grid grid = XamlReader.Load(fs) as Grid;
                                    if (grid == null) continue;
                                    Grid gridcopy = DeeplyCopy(grid);
                                    TemplateGrids.Add(new ReportTemplateGrid() { SourceGrid = grid, TemplateIndex = TemplateGrids.Count });
                                }
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                }
            }


        }

        /// <summary>
        /// 选择当前页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentPageContent_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every page's background, effect and focus is reset first, so exactly one page is
            // highlighted after the click.
            RestoreFixedDocumentPages(true);
            FixedPage SelectedFixedPage = (sender as PageContent).Child;
            // Only this page is highlighted. RestoreFixedDocumentPages just before has reset every
            // page's background to Transparent.
            SelectedFixedPage.Background = Brushes.Lime;
            // This assumes each FixedPage holds exactly one Grid as Children[0], which is how
            // every page built by this class is laid out.
            CurrentGrid = SelectedFixedPage.Children[0] as Grid;
            // PageIndex follows the loop position. CurrentPageIndex changes only if the clicked
            // grid is found in GridList.
            int PageIndex = -1;
            foreach (var singleGrid in GridList)
            {
                PageIndex++;
                if (CurrentGrid == singleGrid.Grid)
                {
                    CurrentPageIndex = PageIndex;
                }
                // Text box borders are set back to 1 on every page, not only on the clicked one.
                SetTextBoxBorderthickness(singleGrid.Grid.Children,new Thickness(1));
            }
            // The event is left unhandled, so the click still reaches the TextBox or Image under
            // the cursor after the page is selected.
            e.Handled = false;
        }

        //防止在第一页左键双击图元时，文件被点击
        private void Doc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region
            // Marking MouseDown handled stops the DocumentViewer from acting on the click as well,
            // for example a double click on an image on the page.
            e.Handled = true;
            #endregion
        }
        #endregion




        #region 页面辅助函数
        /// <summary>
        /// 设置所有文本框不可编辑
        /// </summary>
        /// <param name="uiControls"></param>
        private void SetNotEditable(UIElementCollection uiControls)
        {
            // Disables every TextBox in the tree. Like the other walkers in this class, it
            // descends into Grids, StackPanels, an Expander's StackPanel or Grid content, and a
            // ScrollViewer's content, which must be a StackPanel.
            foreach (UIElement uiElement in uiControls)
            {
                if (uiElement is TextBox)
                {
                    (uiElement as TextBox).IsEnabled = false;
                }
                else if (uiElement is Grid)
                {
                    #region
                    var uiGrid = uiElement as Grid;
                    SetNotEditable(uiGrid.Children);
                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region
                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        SetNotEditable(childStackPanel.Children);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        SetNotEditable(childGrid.Children);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region
                    var uiStackPanel = uiElement as StackPanel;
                    SetNotEditable(uiStackPanel.Children);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;


                    SetNotEditable(CurrentStackPanel.Children);


                    #endregion
                }

            }
        }

        /// <summary>
        /// 在页面的图片数组中查找所有图片
        /// </summary>
        /// <param name="uiControls"></param>
        /// <param name="pageImageListDic"></param>
        private void YieldImage(UIElementCollection uiControls, Dictionary<string, List<Image>> pageImageListDic)
        {
            // Walks the tree and appends each exam image slot to the list for its "pageN" key,
            // creating the list when first needed. A slot can be an Image placed directly in a
            // container or the child of a Border.
            foreach (UIElement uiElement in uiControls)
            {
                if(uiElement is Border && (uiElement as Border).Child is Image) {
                    Image img = (uiElement as Border).Child as Image;
                    // Only names that split into exactly three parts "pageN_…Exam…_IMG" are
                    // collected, and they are grouped by their "pageN" part. Logos and other
                    // singleton images fall outside that pattern.
                    string[] temp = img.Name.ToString().Split('_');
                    if (temp.Length == 3 && temp[1] != null &&  temp[1].Contains("Exam") && temp[2].ToString() == "IMG")
                    {
                        if (!pageImageListDic.ContainsKey(temp[0]))
                        {
                            pageImageListDic.Add(temp[0], new List<Image>());
                        }
                        // The order of each list is the tree order. ResortImages shifts sources
                        // along that order. Calling this twice on the same grid without clearing
                        // the dictionary adds the same images again.
                        pageImageListDic[temp[0]].Add(img);
                    }
                }
                // A Border matches none of the checks from here on, so an image inside a Border is
                // counted only once, by the branch above.
                if (uiElement is Image)
                {
                    #region
                    var uiElementTemp = uiElement as Image;
                    string[] temp = uiElementTemp.Name.ToString().Split('_');
                    if (temp.Length == 3 && temp[1] != null && temp[1].Contains("Exam") && temp[2].ToString() == "IMG")
                    {
                        if(!pageImageListDic.ContainsKey(temp[0]))
                        {
                            pageImageListDic.Add(temp[0],new List<Image>());
                        }
                        pageImageListDic[temp[0]].Add(uiElementTemp);
                    }
                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    YieldImage(uiGrid.Children, pageImageListDic);

                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region
                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        YieldImage(childStackPanel.Children, pageImageListDic);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        YieldImage(childGrid.Children, pageImageListDic);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region
                    var uiStackPanel = uiElement as StackPanel;
                    YieldImage(uiStackPanel.Children, pageImageListDic);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;


                    YieldImage(CurrentStackPanel.Children, pageImageListDic);


                    #endregion
                }

            }
        }

        /// <summary>
        /// 取消所有元素的焦点
        /// </summary>
        /// <param name="uiControls"></param>
        private void ClearFocus(UIElementCollection uiControls)
        {
            // Drops keyboard focus whenever a TextBox appears in the tree. Keyboard.ClearFocus is
            // global, so several calls act like one.
            foreach (UIElement uiElement in uiControls)
            {
                if (uiElement is TextBox)
                {
                    Keyboard.ClearFocus();
                }
                if (uiElement is Image)
                {
                    #region

                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    ClearFocus(uiGrid.Children);
                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region

                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        ClearFocus(childStackPanel.Children);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        ClearFocus(childGrid.Children);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region

                    var uiStackPanel = uiElement as StackPanel;
                    ClearFocus(uiStackPanel.Children);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                    ClearFocus(CurrentStackPanel.Children);
                    #endregion
                }

              

            }
        }

        /// <summary>
        ///  重置TestBox边界
        /// </summary>
        /// <param name="uiControls"></param>
        private void ResetBorderThickness(UIElementCollection uiControls)
        {
            // Resets every TextBox border to 1 and drops keyboard focus, walking the same
            // container types as the other helpers.
            foreach (UIElement uiElement in uiControls)
            {
                if (uiElement is TextBox)
                {
                    #region
                    (uiElement as TextBox).BorderThickness = new Thickness(1);
                    Keyboard.ClearFocus();
                    #endregion
                }
                if (uiElement is Image)
                {
                    #region

                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    ResetBorderThickness(uiGrid.Children);
                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region

                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        ResetBorderThickness(childStackPanel.Children);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        ResetBorderThickness(childGrid.Children);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region

                    var uiStackPanel = uiElement as StackPanel;
                    ResetBorderThickness(uiStackPanel.Children);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                    ResetBorderThickness(CurrentStackPanel.Children);
                    #endregion
                }
            }
        }
        
        //获取第一张Source为null的图片
        private UIElement GetNotnullImage(UIElementCollection uiControls,ref Image newImage)
        {
            // Looks for an exam slot ("pageN_…Exam…_IMG") with no Source. A slot that is a direct
            // child is returned at once and also written to newImage. Callers read only newImage,
            // because matches inside nested containers arrive only through it.
            foreach (UIElement uiElement in uiControls)
            {
                #region  超声影像
                if (uiElement is Border && (uiElement as Border).Child is Image)
                {
                    Image img_ = (uiElement as Border).Child as Image;
                    string[] temp = img_.Name.ToString().Split('_');
                    // This returns at the first named image whose name does not have three parts.
                    // It stops the search of this collection early, without going on to later
                    // siblings.
                    if(temp.Length != 3)
                    {
                        // An unnamed image also stops the search here, because an empty name
                        // splits into a single part.
                        return null;
                    }
                    bool isPage = temp[0].Contains("page");
                    bool IsExam = temp[1].Contains("Exam");
                    bool IsIMG = temp[2].Contains("IMG");
                    // All three name parts are checked by substring, so "page", "Exam" and "IMG"
                    // may appear anywhere within their parts.
                    if(img_.Name !=null &&  img_.Source == null && temp.Length == 3 && temp[0].Contains("page") && temp[1].Contains("Exam") && temp[2].Contains("IMG"))
                    {
                        newImage = img_;
                        return img_;
                    }
                }
                if (uiElement is Image)
                {
                    #region
                    var iself = uiElement as Image;
                    string[] temp = iself.Name.ToString().Split('_');
                    if (temp.Length != 3)
                    {
                        return null;
                    }
                    bool isPage = temp[0].Contains("page");
                    bool IsExam = temp[1].Contains("Exam");
                    bool IsIMG = temp[2].Contains("IMG");
                    if (iself.Name != null && iself.Source == null && temp.Length == 3 && temp[0].Contains("page") && temp[1].Contains("Exam") && temp[2].Contains("IMG"))
                    {
                        newImage= iself;
                        return iself;
                    }
                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    // The return value of the recursive call is ignored. A match inside a nested
                    // container reaches the caller only through newImage, and the loop keeps
                    // running, so a later match in the same collection can overwrite it.
                    GetNotnullImage(uiGrid.Children, ref newImage);

                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region
                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        GetNotnullImage(childStackPanel.Children,ref newImage);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        GetNotnullImage(childGrid.Children, ref newImage);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region
                    var uiStackPanel = uiElement as StackPanel;
                    GetNotnullImage(uiStackPanel.Children, ref newImage);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region

                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;

                    GetNotnullImage(CurrentStackPanel.Children,ref newImage);

                    #endregion
                }
                #endregion

            }
            // Example: children [Grid holding empty slot X, Border holding empty slot Y]. The
            // recursion sets newImage to X, then the Border returns Y and sets newImage to Y.
            return null;
        }

        /// <summary>
        /// 设置TextBox边框大小
        /// </summary>
        /// <param name="uiControls"></param>
        private void SetTextBoxBorderthickness(UIElementCollection uiControls,Thickness thickness)
        {
            foreach (UIElement uiElement in uiControls)
            {
                #region  设置textbox的边框大小
                // Only TextBox borders are changed by this method. The image checks below set no
                // property.
                if (uiElement is TextBox)
                {
                    #region
                    TextBox textBox=uiElement as TextBox;
                    if(textBox!=null)
                    {
                        if(textBox.Name!=null)
                        {
                            textBox.BorderThickness = thickness;
                            // A zero thickness also scrolls the box into view and drops keyboard
                            // focus.
                            if(thickness==new Thickness(0))
                            {
                                //borderthickness设置完，想要定位到相关区域在映象上进行修改
                                textBox.BringIntoView();
                                Keyboard.ClearFocus();
                            }
                        }
                    }

                    
                    #endregion
                }
                if (uiElement is Border && (uiElement as Border).Child is Image)
                {
                    Image img = (uiElement as Border).Child as Image;
                    if(img!=null)
                    {
                        string[] temp = img.Name.ToString().Split('_');
                        bool isPage = temp[0].Contains("page");
                        bool IsExam = temp.Length == 3 && temp[1].Contains("Exam");
                        bool IsIMG = temp.Length == 3 && temp[2].Contains("IMG");
                        if (img.Name != null && img.Source == null && temp.Length == 3 && temp[0].Contains("page") && temp[1].Contains("Exam") && temp[2].Contains("IMG"))
                        {
                            
                        }
                    }
                    
                }
                if (uiElement is Image)
                {
                    #region
                    var img_ = uiElement as Image;
                    string[] temp = img_.Name.ToString().Split('_');
                    bool isPage = temp[0].Contains("page");
                    bool IsExam = temp.Length == 3 && temp[1].Contains("Exam");
                    bool IsIMG = temp.Length == 3 && temp[2].Contains("IMG");
                    if (img_.Name != null && img_.Source == null && temp.Length == 3 && temp[0].Contains("page") && temp[1].Contains("Exam") && temp[2].Contains("IMG"))
                    {

                    }
                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    // The same thickness is passed down through every nested container.
                    SetTextBoxBorderthickness(uiGrid.Children, thickness);
                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region

                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        SetTextBoxBorderthickness(childStackPanel.Children,thickness);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        SetTextBoxBorderthickness(childGrid.Children,thickness);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region

                    var uiStackPanel = uiElement as StackPanel;
                    SetTextBoxBorderthickness(uiStackPanel.Children, thickness);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                    SetTextBoxBorderthickness(CurrentStackPanel.Children,thickness);
                    #endregion
                }
                #endregion

            }
        }

        /// <summary>
        /// 通过报告单文件设置页面中的相关项目
        /// </summary>
        /// <param name="uiControls"></param>
        /// <param name="report"></param>
        private void SetContentForName(UIElementCollection uiControls, ReportClass report)
        {
            // Fills each named control from report.ReportJson and attaches event handlers. A
            // three-part name "pageN_Field_Kind" is looked up as top-level "Field_Kind" first and
            // then as "Field_Kind" inside ReportJson["pageN"]. Example: "page1_Obs_TXT" reads
            // ReportJson["page1"]["Obs_TXT"] unless a top-level "Obs_TXT" exists.
            foreach (UIElement uiElement in uiControls)
            {
                if (uiElement is TextBox)
                {
                    #region

                    var textBox = uiElement as TextBox;
                    // An unnamed TextBox splits into [""]. Neither lookup matches it unless
                    // ReportJson has an empty key.
                    string[] temp = textBox.Name.ToString().Split('_');
                    int count = GridList.Count();
                    // Singleton fields are stored at the top level of ReportJson under
                    // "Field_Kind". Per-page fields are stored inside ReportJson["pageN"]. The
                    // top-level key is checked first.
                    if (temp.Length == 3 && report.ReportJson.ContainsKey(temp[1] + "_" + temp[2]))
                    {
                        string content = report.ReportJson[temp[1] + "_" + temp[2]].ToString();
                        textBox.Text = content;
                    }
                    else if (report.ReportJson.ContainsKey(temp[0]))
                    {
                        // This cast throws if a top-level "pageN" entry is not a JObject.
                        JObject parentContent = (JObject)report.ReportJson[temp[0]];
                        if (parentContent.ContainsKey(temp[1] + "_" + temp[2]))
                        {
                            textBox.Text = parentContent[temp[1] + "_" + temp[2]].ToString();
                        }
                        
                        
                    }
                    // Split always returns at least one element, so this condition always holds
                    // and the handler is attached to every TextBox reached.
                    if (temp.Count() > 0)
                    {
                        // Each call attaches the handler again. A TextBox that goes through this
                        // method more than once (on reload or after a delete) raises the update
                        // once per subscription.
                        textBox.TextChanged += Textbox_TextChanged;
                    }

                    #endregion
                }
                // Labels follow the same two-level lookup. They also receive pagination text and
                // the hospital fallback below.
                if (uiElement is System.Windows.Controls.Label)
                {
                    #region
                    var CurrentLabel = uiElement as System.Windows.Controls.Label;
                    string[] temp = CurrentLabel.Name.ToString().Split('_');
                    //如果为单例项目则
                    if (temp.Length == 3 && report.ReportJson.ContainsKey(temp[1] + "_" + temp[2]))
                    {
                        string content = report.ReportJson[temp[1] + "_" + temp[2]].ToString();
                        CurrentLabel.Content = content;
                    }
                    else if (report.ReportJson.ContainsKey(temp[0]))
                    {
                        JObject parentContent = (JObject)report.ReportJson[temp[0]];
                        if (parentContent.ContainsKey(temp[1] + "_" + temp[2]))
                        {
                            CurrentLabel.Content = parentContent[temp[1] + "_" + temp[2]].ToString();
                        }
                    }
                    else if (temp.Length == 3 && CurrentLabel.Name.Contains("Pagination_TXT"))
                    {
                        // This builds the "pageN" number as a 1-based "n/total" label. For
                        // example, "page1_Pagination_TXT" with 3 pages reads "2/3". int.Parse
                        // throws if the first part is not "page" followed by digits.
                        string temp_ = (int.Parse(temp[0].Remove(0, 4)) + 1).ToString();
                        string GridCount_ = GridList.Count().ToString();
                        CurrentLabel.Content = (temp_ + "/" + GridCount_);
                    }

                    // If the report has no saved institution name, the hospital name from the
                    // preferences is shown.
                    if (temp.Length == 3 && !report.ReportJson.ContainsKey(temp[1] + "_" + temp[2]))
                    {
                        if (temp[1] + "_" + temp[2] == "InstitutionName_TXT")
                        {
                            CurrentLabel.Content = USModels.USPreferences.GetInstance().GetString("Hospital", Properties.Resources.ReportTemplate_Hospital);
                        }
                    }
                    #endregion
                }
                if (uiElement is Border && (uiElement as Border).Child is Image)
                {
                    #region
                    var img_ = (uiElement as Border).Child as Image;
                    string[] temp = img_.Name.ToString().Split('_');
                    //如果为单例项目则
                    if (temp.Length == 3 && report.ReportJson.ContainsKey(temp[1] + "_" + temp[2]))
                    {
                        string content = report.ReportJson[temp[1] + "_" + temp[2]].ToString();
                        // Image values are file names relative to the report folder. For example,
                        // "InstitutionLogo_IMG.png" loads from ReportFolderPath +
                        // "\InstitutionLogo_IMG.png".
                        img_.Source = USImageConverter.GetBitmapSource(report.ReportFolderPath + "\\" + content.ToString());
                    }
                    else if (report.ReportJson.ContainsKey(temp[0]))
                    {
                        JObject parentContent = (JObject)report.ReportJson[temp[0]];
                        // Inside a page object, the key is tried both as the full control name and
                        // as the short "Field_Kind" name. When both exist, the short name is
                        // applied last and wins.
                        if (parentContent.ContainsKey(img_.Name.ToString()))
                        {
                            img_.Source = USImageConverter.GetBitmapSource(report.ReportFolderPath + "\\" + parentContent[img_.Name.ToString()].ToString());
                        }
                        if (parentContent.ContainsKey(temp[1] + "_" + temp[2]))
                        {
                            img_.Source = USImageConverter.GetBitmapSource(report.ReportFolderPath + "\\" + parentContent[temp[1] + "_" + temp[2]].ToString());
                        }
                    }
                    // If the report has no saved logo, the application's logo.png is used.
                    if (temp.Length == 3 && !report.ReportJson.ContainsKey(temp[1] + "_" + temp[2]))
                    {
                        if (temp[1] + "_" + temp[2] == "InstitutionLogo_IMG")
                        {
                            string logoPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "logo.png";
                            img_.Source = USImageConverter.GetBitmapSource(logoPath);
                        }
                    }
                    // Only exam slots get the double-click handler that removes their image.
                    if (temp.Length == 3 && temp[1].Contains("Exam") && temp[2] == "IMG")
                    {
                        img_.MouseDown += Image_MouseDown;
                    }
                    #endregion
                }
                // Images placed directly in a container get the same treatment as Border-wrapped
                // images above.
                if (uiElement is Image)
                {
                    #region
                    var img__ = uiElement as Image;
                    string[] temp = img__.Name.ToString().Split('_');
                    //如果为单例项目则
                    if (temp.Length == 3 && report.ReportJson.ContainsKey(temp[1] + "_" + temp[2]))
                    {
                        string content = report.ReportJson[temp[1] + "_" + temp[2]].ToString();
                        img__.Source = USImageConverter.GetBitmapSource(report.ReportFolderPath + "\\" + content.ToString());
                    }
                    else if (report.ReportJson.ContainsKey(temp[0]))
                    {
                        JObject parentContent = (JObject)report.ReportJson[temp[0]];
                        if (parentContent.ContainsKey(img__.Name.ToString()))
                        {
                            img__.Source = USImageConverter.GetBitmapSource(report.ReportFolderPath + "\\" + parentContent[img__.Name.ToString()].ToString());
                        }
                        if (parentContent.ContainsKey(temp[1] + "_" + temp[2]))
                        {
                            img__.Source = USImageConverter.GetBitmapSource(report.ReportFolderPath + "\\" + parentContent[temp[1] + "_" + temp[2]].ToString());
                        }
                    }
                    if (temp.Length == 3 && !report.ReportJson.ContainsKey(temp[1] + "_" + temp[2]))
                    {
                        if (temp[1] + "_" + temp[2] == "InstitutionLogo_IMG")
                        {
                            string logoPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "logo.png";
                            img__.Source = USImageConverter.GetBitmapSource(logoPath);
                        }
                    }
                    if (temp.Length == 3 && temp[1].Contains("Exam") && temp[2] == "IMG")
                    {
                        img__.MouseDown += Image_MouseDown;
                    }
                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    // Grids are walked by this branch. The Border check below lets the remaining
                    // containers be walked as well.
                    SetContentForName(uiGrid.Children, report);

                    #endregion
                }
                // A Border is skipped here, so an image inside a Border is handled only by the
                // Border branch above.
                if (!(uiElement is Border))
                {
                    if (uiElement is Expander)
                    {
                        #region

                        if ((uiElement as Expander).Content is StackPanel)
                        {
                            StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                            SetContentForName(childStackPanel.Children, report);
                        }
                        else if ((uiElement as Expander).Content is Grid)
                        {
                            Grid childGrid = (uiElement as Expander).Content as Grid;
                            SetContentForName(childGrid.Children, report);
                        }
                        #endregion
                    }
                    else if (uiElement is StackPanel)
                    {
                        #region

                        var uiStackPanel = uiElement as StackPanel;
                        SetContentForName(uiStackPanel.Children, report);
                        #endregion
                    }
                    else if (uiElement is ScrollViewer)
                    {
                        #region


                        StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                        SetContentForName(CurrentStackPanel.Children, report);

                        #endregion
                    }
                }

            }
        }
        /// <summary>
        /// 更新页数信息
        /// </summary>
        /// <param name="uiControls"></param>
        /// <param name="report"></param>
        private void UpdatePagination(UIElementCollection uiControls, ReportClass report)
        {
            // Rewrites every "pageN_Pagination_TXT" label as "n/total" after the page count
            // changes. Example: adding a third page turns "1/2" and "2/2" into "1/3" and "2/3",
            // and the new page shows "3/3".
            foreach (UIElement uiElement in uiControls)
            {
                if (uiElement is Label)
                {
                    #region
                    var CurrentLabel = uiElement as Label;
                    string[] temp = CurrentLabel.Name.ToString().Split('_');
                    if (temp.Length == 3 && CurrentLabel.Name.Contains("Pagination_TXT"))
                    {
                        // The label's own page number comes from its name, so the label must
                        // already carry the renamed "pageN" prefix.
                        string temp_ = (int.Parse(temp[0].Remove(0, 4)) + 1).ToString();
                        string GridCount_ = GridList.Count().ToString();
                        CurrentLabel.Content = (temp_ + "/" + GridCount_);
                    }
                    #endregion
                }
                if (uiElement is Image)
                {
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    UpdatePagination(uiGrid.Children, report);

                    #endregion
                }
                if (!(uiElement is Border))
                {
                    if (uiElement is Expander)
                    {
                        #region

                        if ((uiElement as Expander).Content is StackPanel)
                        {
                            StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                            UpdatePagination(childStackPanel.Children, report);
                        }
                        else if ((uiElement as Expander).Content is Grid)
                        {
                            Grid childGrid = (uiElement as Expander).Content as Grid;
                            UpdatePagination(childGrid.Children, report);
                        }
                        #endregion
                    }
                    else if (uiElement is StackPanel)
                    {
                        #region

                        var uiStackPanel = uiElement as StackPanel;
                        UpdatePagination(uiStackPanel.Children, report);
                        #endregion
                    }
                    else if (uiElement is ScrollViewer)
                    {
                        #region


                        StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                        UpdatePagination(CurrentStackPanel.Children, report);

                        #endregion
                    }
                }

            }
        }

        /// <summary>
        /// 更新文本框对应的字段到结构体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rewrites from the whole page list, not just the sender, so the JSON always mirrors
            // every TextBox after any edit.
            foreach (DetailedGrid dgrid in GridList)
            {
                // Every TextBox on every page is rewritten into ReportJson on any single
                // keystroke.
                UpdateTextBoxOfPages(dgrid.Grid.Children, ref CurrentReport);
            }
        }
        /// <summary>
        /// for each control name insert prefix
        /// </summary>
        /// <param name="uiControls"></param>
        /// <param name="report"></param>
        /// <param name="prefix"></param>
        private void RenameForControls(UIElementCollection uiControls, ReportClass report, string prefix)
        {
            // Gives controls page-specific names. A two-part template name gets the prefix in
            // front: "Obs_TXT" with "page1_" becomes "page1_Obs_TXT". A three-part name starting
            // with "page" has its first part replaced: "page3_Obs_TXT" with "page2_" becomes
            // "page2_Obs_TXT". Any other name is left as it is.
            foreach (UIElement uiElement in uiControls)
            {
                if (uiElement is TextBox)
                {
                    #region

                    var textBox = uiElement as TextBox;
                    // Unnamed controls are skipped, so they never take part in the JSON.
                    if (textBox.Name != null && textBox.Name != "")
                    {
                        string[] temp = textBox.Name.ToString().Split('_');
                        if (temp.Length == 3)
                        {
                            if(temp[0].Contains("page"))
                            {
                                // A name that already has a page prefix has its first part
                                // replaced, so a renumbered page keeps only the new prefix. A
                                // two-part template name "Field_Kind" gets the prefix added in
                                // front.
                                textBox.Name = prefix + temp[1] + "_" + temp[2];
                            }
                        }
                        else if (temp.Length == 2)
                        {
                            textBox.Name = prefix + textBox.Name ;
                        }
                    }

                    #endregion
                }
                if (uiElement is Label)
                {
                    #region
                    var CurrentLabel = uiElement as Label;
                    if (CurrentLabel.Name != null && CurrentLabel.Name != "")
                    {
                        string[] temp = CurrentLabel.Name.ToString().Split('_');
                        if (temp.Length == 3)
                        {
                            if (temp[0].Contains("page"))
                            {
                                 CurrentLabel.Name = prefix  +  temp[1] + "_" + temp[2];
                            }
                        }
                        else if (temp.Length == 2)
                        {
                             CurrentLabel.Name = prefix +  CurrentLabel.Name ;
                        }
                    }
                    #endregion
                }
                // Border-wrapped images are renamed here. The Border check further down stops the
                // walker from treating the Border as a container.
                if (uiElement is Border && (uiElement as Border).Child is Image)
                {
                    #region
                    var img_ = (uiElement as Border).Child as Image;
                    //如果为单例项目则
                    if (img_.Name != null && img_.Name != "")
                    {
                        string[] temp = img_.Name.ToString().Split('_');
                        if (temp.Length == 3)
                        {
                            if (temp[0].Contains("page"))
                            {
                                img_.Name = prefix + temp[1] + "_" + temp[2];
                            }
                        }
                        else if (temp.Length == 2)
                        {
                            img_.Name = prefix + img_.Name ;
                        }
                    }
                    #endregion
                }
                if (uiElement is Image)
                {
                    #region
                    var img__ = uiElement as Image;
                    //如果为单例项目则
                    if (img__.Name != null && img__.Name != "")
                    {
                        string[] temp = img__.Name.ToString().Split('_');
                        if (temp.Length == 3)
                        {
                            if (temp[0].Contains("page"))
                            {
                                img__.Name = prefix + temp[1] + "_" + temp[2];
                            }
                        }
                        else if (temp.Length == 2)
                        {
                            img__.Name = prefix + img__.Name ;
                        }
                    }
                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    // Grids nested in the page are renamed with the same prefix, so every field on
                    // a page shares it.
                    RenameForControls(uiGrid.Children, report, prefix);

                    #endregion
                }
                if (!(uiElement is Border))
                {
                    if (uiElement is Expander)
                    {
                        #region

                        if ((uiElement as Expander).Content is StackPanel)
                        {
                            StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                            RenameForControls(childStackPanel.Children, report, prefix);
                        }
                        else if ((uiElement as Expander).Content is Grid)
                        {
                            Grid childGrid = (uiElement as Expander).Content as Grid;
                            RenameForControls(childGrid.Children, report, prefix);
                        }
                        #endregion
                    }
                    else if (uiElement is StackPanel)
                    {
                        #region

                        var uiStackPanel = uiElement as StackPanel;
                        RenameForControls(uiStackPanel.Children, report, prefix);
                        #endregion
                    }
                    else if (uiElement is ScrollViewer)
                    {
                        #region


                        StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                        RenameForControls(CurrentStackPanel.Children, report, prefix);

                        #endregion
                    }
                }

            }
        }

        /// <summary>
        /// 双击移除报告中的图片并重新排列本页图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region
            // Only a double click removes an image. Single clicks pass through to page selection.
            if (e.ClickCount == 2)
            {
                if (sender == null || !(sender is Image))
                {
                    return;
                }
                Image item = (Image)sender;

                // Clicking an empty slot does nothing.
                if (item.Source == null)
                {
                    return;
                }
                if (item.Name == null || (!item.Name.ToString().Contains("Exam")) || (!item.Name.ToString().Contains("IMG")))
                {
                    return;
                }
                string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
                string FilePath = CurrentReport.ReportFolderPath + "\\" + item.Name + ".png";
                // The file name is the slot's full name plus ".png", the same name
                // SaveDataFromPages uses for exam images. Example: "page0_Exam2_IMG" maps to
                // ReportFolderPath\page0_Exam2_IMG.png.
                if (File.Exists(FilePath))
                {
                    // The saved PNG for this image slot is removed from the report folder before
                    // the slot is cleared.
                    File.Delete(FilePath);
                }
                if (!Directory.Exists(CurrentReport.ReportFolderPath))
                {
                    Directory.CreateDirectory(path);
                }
                // The slot is already empty from here on. The returns below only skip the
                // reordering of the remaining images.
                item.Source = null;
                // Finds the Grid holding the image, either directly or through a Border. The
                // placeholder Grid has no parent, so the check below returns when neither case
                // applies.
                Grid parentgrid = new Grid();
                if (item.Parent is Grid)
                {
                    parentgrid = item.Parent as Grid;
                }
                else if (item.Parent is Border)
                {
                    var item_ = item.Parent as Border;
                    if (item_.Parent is Grid)
                    {
                        parentgrid = item_.Parent as Grid;
                    }
                }
                if (parentgrid.Parent == null)
                {
                    return;
                }
                List<Grid> ancestorGrids = new List<Grid>();

                // This collects every ancestor Grid in the visual tree, from the inside out. The
                // first one whose name contains "page" identifies the page, and its name is used
                // as the PageImageListDic key.
                GetParentObject<Grid>(item, "page0", ancestorGrids);
                string PageStr = "0";
                foreach (var item1 in ancestorGrids)
                {
                    if (item1.Name.Contains("page"))
                    {
                        PageStr = item1.Name.ToString();
                        break;
                    }

                }
                // "0" means no page-named ancestor was found. In that case the images are not
                // reordered.
                if (PageStr == "0")
                {
                    return;
                }
                // Shifts the page's later images up to close the gap that was just made.
                if (PageImageListDic.ContainsKey(PageStr))
                {
                    ResortImages(PageImageListDic[PageStr]);
                }
                string pageStr = item.Name;
                e.Handled = true;
            }
            #endregion
        }

        /// <summary>
        /// Walks up the visual tree to the root and adds every ancestor of type T to grids, nearest
        /// first. It is called with T set to Grid, which the cast requires. It always returns null,
        /// and the name argument is not read.
        /// </summary>
        private T GetParentObject<T>(DependencyObject obj, string name, List<Grid> grids) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                if (parent is T)
                {
                    grids.Add((Grid)parent);
                }

                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }


        /// <summary>
        /// 恢复FixedDocument的颜色和操作边框
        /// </summary>
        private void RestoreFixedDocumentPages(bool isClearFocus)
        {
            #region
            // Resets every page of the shown document. It expects each FixedPage to hold a Grid as
            // its first child.
            foreach (PageContent pageContent in reportFixedDocument.FixedDocumentForShow.Pages)
            {
                FixedPage fp_ = pageContent.Child;
                // Each page is assumed to hold a single Grid as its first child.
                Grid grid = (Grid)fp_.Children[0];
                fp_.Background = Brushes.Transparent;
                // Removes any visual effect from the page grid as well as the highlight.
                grid.Effect = null;
                ClearFocus(grid.Children);
            }
            #endregion
        }
        /// <summary>
        /// 重置所有项目的背景色与边框颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RestorePageStyle(object sender, RoutedEventArgs e)
        {
            #region
            // Clears highlight and focus, then puts all text box borders back to 1 on every page.
            RestoreFixedDocumentPages(true);
            foreach (DetailedGrid dgrid in GridList)
            {
                SetTextBoxBorderthickness(dgrid.Grid.Children, new Thickness(1));
            }
            #endregion
        }

        /// <summary>
        /// 将页面中输数据保存到Json文件
        /// 从FixedDocument中获得
        /// </summary>
        /// <param name="uiControls"></param>
        /// <param name="reportClass"></param>
        /// <param name="parentJson"></param>
        /// <param name="jObject"></param>
        private void SaveDataFromPages(UIElementCollection uiControls, ref ReportClass reportClass, ref JObject parentJson, ref JObject jObject)
        {
            // Reads one page's named TextBoxes, Labels and images into JSON: singleton fields go
            // into parentJson and all other three-part fields into jObject. Images with a source
            // are also added to PatientReport.ImagesForSave under their file name. Names that do
            // not have three parts are not written to the JSON.
            foreach (UIElement uiElement in uiControls)
            {
                //保存数据若为单例数据则送存至
                #region  提取报告的文本数据
                if (uiElement is TextBox)
                {
                    #region
                    TextBox textBox = (TextBox)uiElement;
                    if (textBox.Name != "")
                    {
                        string[] temp = textBox.Name.ToString().Split('_');
                        // Singleton fields go to the top-level object and are overwritten on later
                        // pages, so the last page's value wins. All other three-part fields go
                        // into this page's object. Add throws on a duplicate key, so each field
                        // name may appear only once per page.
                        if (temp.Length == 3 && SingletonInfos.Contains(temp[1] + "_" + temp[2]))
                        {
                            string content = temp[1] + "_" + temp[2];
                            //重名
                            if (parentJson.ContainsKey(content))
                            {
                                parentJson[content] = textBox.Text.ToString();
                            }
                            else
                            {
                                parentJson.Add(content, textBox.Text.ToString());
                            }
                        }
                        else if (temp.Length == 3)
                        {
                            string content = temp[1] + "_" + temp[2];
                            jObject.Add(content, textBox.Text.ToString());
                        }
                    }
                    #endregion
                }
                if (uiElement is Label)
                {
                    #region
                    Label label = uiElement as Label;
                    if (label.Name != "")
                    {
                        string[] temp = label.Name.ToString().Split('_');
                        if (temp.Length == 3 && SingletonInfos.Contains(temp[1] + "_" + temp[2]))
                        {
                            string content = temp[1] + "_" + temp[2];
                            if (temp.Length == 3 && parentJson.ContainsKey(content) )
                            {
                                // A null Label content is replaced with "" on the control itself,
                                // so the value written is an empty string.
                                if(label.Content == null)
                                {
                                    label.Content = "";
                                }
                                parentJson[content] = label.Content.ToString();
                            }
                            else
                            {
                                if (label.Content == null)
                                {
                                    label.Content = "";
                                }
                                parentJson.Add(content, label.Content.ToString());
                            }
                        }
                        else if (temp.Length == 3)
                        {
                            string content = temp[1] + "_" + temp[2];
                            if (label.Content == null)
                            {
                                label.Content = "";
                            }
                            jObject.Add(content, label.Content.ToString());
                        }
                    }
                    #endregion
                }
                if (uiElement is Border && (uiElement as Border).Child is Image)
                {
                    #region
                    var imgElement = (uiElement as Border).Child as Image;
                    // Empty slots are skipped, so they have no JSON entry. When the report is
                    // loaded again, such a slot keeps the template's source.
                    if (imgElement.Name != null && imgElement.Source != null)
                    {
                        string[] temp = imgElement.Name.ToString().Split('_');
                        // The image is saved as "<full name>.png". Logos drop the page prefix, so
                        // all pages share one "InstitutionLogo_IMG.png". The first image stored
                        // under a file name is kept.
                        string temp_ = imgElement.Name.ToString() + ".png";
                        if (imgElement.Name.ToString().Contains("InstitutionLogo"))
                        {
                            temp_ = temp[1] + "_" + temp[2] + ".png";
                        }
                        if (!PatientReport.GetInstance().ImagesForSave.ContainsKey(temp_))
                        {
                            // The source must be a BitmapSource. Any other ImageSource type makes
                            // this cast throw.
                            PatientReport.GetInstance().ImagesForSave.Add(temp_, (BitmapSource)imgElement.Source);
                        }

                        string SaveUri = reportClass.ReportFolderPath + "\\" + temp_;

                        string temp_key = imgElement.Name.ToString();
                        if (temp_key.Contains("InstitutionLogo") && temp.Length == 3)
                        {
                            temp_key = temp[1] + "_" + temp[2];
                        }
                        // Examples: "page1_Exam2_IMG" is stored in the page1 object as
                        // "Exam2_IMG": "page1_Exam2_IMG.png". "page0_InstitutionLogo_IMG" is
                        // stored at the top level as "InstitutionLogo_IMG":
                        // "InstitutionLogo_IMG.png".
                        string temp_value = temp_key + ".png";
                        //如果为单例项目则
                        if (temp.Length == 3 && SingletonInfos.Contains(temp[1] + "_" + temp[2]))
                        {
                            string content = temp[1] + "_" + temp[2];
                            //重名
                            if (parentJson.ContainsKey(content))
                            {
                                parentJson[content] = temp_value;
                            }
                            else
                            {
                                parentJson.Add(content, temp_value);
                            }
                        }
                        else if (temp.Length == 3)
                        {
                            string content = temp[1] + "_" + temp[2];
                            // As with text fields, Add throws if two images on one page share the
                            // same last two name parts.
                            jObject.Add(content, temp_value);
                        }
                    }

                    #endregion
                }
                if (uiElement is Image)
                {
                    #region
                    var imgElement = uiElement as Image;
                    if (imgElement.Name != null && imgElement.Source != null)
                    {
                        string[] temp = imgElement.Name.ToString().Split('_');
                        string temp_ = imgElement.Name.ToString() + ".png";
                        if (imgElement.Name.ToString().Contains("InstitutionLogo"))
                        {
                            temp_ = temp[1] + "_" + temp[2] + ".png";
                        }
                        if (!PatientReport.GetInstance().ImagesForSave.ContainsKey(temp_))
                        {
                            PatientReport.GetInstance().ImagesForSave.Add(temp_, (BitmapSource)imgElement.Source);
                        }

                        string SaveUri = reportClass.ReportFolderPath + "\\" + temp_;

                        string temp_key = imgElement.Name.ToString();
                        if (temp_key.Contains("InstitutionLogo") && temp.Length == 3)
                        {
                            temp_key = temp[1] + "_" + temp[2];
                        }
                        string temp_value = temp_key + ".png";
                        //如果为单例项目则
                        if (temp.Length == 3 && SingletonInfos.Contains(temp[1] + "_" + temp[2]))
                        {
                            string content = temp[1] + "_" + temp[2];
                            //重名
                            if (parentJson.ContainsKey(content))
                            {
                                parentJson[content] = temp_value;
                            }
                            else
                            {
                                parentJson.Add(content, temp_value);
                            }
                        }
                        else if (temp.Length == 3)
                        {
                            string content = temp[1] + "_" + temp[2];
                            jObject.Add(content, temp_value);
                        }
                    }
                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    SaveDataFromPages(uiGrid.Children, ref reportClass, ref parentJson, ref jObject);

                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region

                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        SaveDataFromPages(childStackPanel.Children, ref reportClass, ref parentJson, ref jObject);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        SaveDataFromPages(childGrid.Children, ref reportClass, ref parentJson, ref jObject);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region

                    var uiStackPanel = uiElement as StackPanel;
                    SaveDataFromPages(uiStackPanel.Children, ref reportClass, ref parentJson, ref jObject);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                    SaveDataFromPages(CurrentStackPanel.Children, ref reportClass, ref parentJson, ref jObject);

                    #endregion
                }
                #endregion


            }
        }
        /// <summary>
        /// 将页面中输入的数据保存到结构体中
        /// </summary>
        /// <param name="uiControls"></param>
        /// <param name="reportClass"></param>
        private void UpdateTextBoxOfPages(UIElementCollection uiControls, ref ReportClass reportClass)
        {
            // Writes each three-part TextBox into ReportJson["pageN"]["Field_Kind"], creating the
            // page object when it is missing. Singleton fields are written into the page object
            // too. Their top-level copy, which SetContentForName reads first, is not changed here.
            foreach (UIElement uiElement in uiControls)
            {
                #region  更新textbox的内容
                if (uiElement is TextBox)
                {
                    #region

                    TextBox textBox = (TextBox)uiElement;
                    if (textBox.Name != "")
                    {
                        string[] temp = textBox.Name.ToString().Split('_');
                        if (temp.Length == 3)
                        {
                            string content = temp[1] + "_" + temp[2];
                            var k = reportClass.ReportJson.ToString();
                            //如果已经有重名的，但是重名是为了存储结构，所以只需要重写一遍
                            if (reportClass.ReportJson.ContainsKey(temp[0]))
                            {
                                // This cast throws if the "pageN" entry is not a JSON object.
                                JObject parentContent = (JObject)(reportClass.ReportJson[temp[0]]);
                                if (parentContent.ContainsKey(content))
                                {
                                    parentContent[content] = textBox.Text;
                                }
                                else
                                {
                                    parentContent.Add(content, textBox.Text);
                                }
                            }
                            else
                            {
                                JObject parentContent = new JObject();
                                parentContent.Add(content, textBox.Text);
                                reportClass.ReportJson.Add(temp[0], parentContent);
                            }


                        }
                        if (temp.Length == 3 && SingletonInfos.Contains(temp[1] + "_" + temp[2]))
                        {
                            string content = temp[1] + "_" + temp[2];
                        }
                        else if (temp.Length == 3)
                        {
                            string content = temp[1] + "_" + temp[2];

                        }
                    }

                  

                    #endregion
                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    UpdateTextBoxOfPages(uiGrid.Children, ref reportClass);

                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region

                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        UpdateTextBoxOfPages(childStackPanel.Children, ref reportClass);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        UpdateTextBoxOfPages(childGrid.Children, ref reportClass);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region

                    var uiStackPanel = uiElement as StackPanel;
                    UpdateTextBoxOfPages(uiStackPanel.Children, ref reportClass);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                    UpdateTextBoxOfPages(CurrentStackPanel.Children, ref reportClass);
                    #endregion
                }
                #endregion

            }
        }
        #endregion





       
        /// <summary>
        /// 报告页面在重新加载的时候s排序布局
        /// </summary>
        /// <param name="images"></param>
        private void ResortImages(List<Image>images)
        {
            #region

            // An empty or null list needs no reordering.
            if (images == null || images.Count <= 0)
            {
                return;
            }
            // This is a single forward pass that moves each empty slot's successor up by one. For
            // example, sources [null, A, B] become [A, B, null]. Two adjacent empty slots are not
            // fully closed up in one call.
            for (int i = 0; i < images.Count-1; i++)
            {
              if(images[i].Source == null)
                {
                    // Example with sources [null, null, A]: i=0 moves the second slot's null up,
                    // giving [null, null, A]; i=1 gives [null, A, null]. One gap stays at the
                    // front after this call.
                    images[i].Source = images[i + 1].Source;
                    images[i + 1].Source = null;
                }
  
            }

            #endregion
        }

        /// <summary>
        /// 双击按钮将其中的图片放入当前页第一个空白图片位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Places the double-clicked button's image into the selected page. Nothing happens
            // until a page exists.
            if (CurrentGrid == null)
            {
                return;
            }
            Image image = null;
            // The first empty "pageN_…Exam…_IMG" slot on the selected page receives the image. If
            // no slot is empty, nothing happens.
            GetNotnullImage(CurrentGrid.Children, ref image);
            if (image == null)
            {
                return;
            }
            // The button's content must be an Image whose source is a BitmapSource, or these casts
            // throw.
            Image imageSource = (Image)((Button)sender).Content;
            BitmapSource bitmapSource = (BitmapSource)(imageSource.Source);
            image.Source = bitmapSource;
            e.Handled = true;
        }

        #region 加载编辑完成的报告
        /// <summary>
        /// 加载编辑完成的报告
        /// </summary>
        /// <param name="reportClass"></param>
        private void LoadReport(ReportClass reportClass)
        {
            #region
            // Both documents and the slot dictionary are replaced before loading, so nothing from
            // the previous report survives. GridList is cleared inside LoadXamlFile.
            PageImageListDic = new Dictionary<string, List<Image>>();
            #region  重置显示报告文档

            reportFixedDocument.FixedDocumentForShow = new FixedDocument();
            reportFixedDocument.FixedDocumentForSave = new FixedDocument();
            #endregion
            // The fields are passed as arguments. The parameters in LoadXamlFile shadow the fields
            // but refer to the same objects.
            LoadXamlFile(reportClass.XamlPath, GridList, PageImageListDic, reportFixedDocument, CurrentReport);


            #endregion
        }
        #endregion




        #region 图片文档
        /// <summary>
        /// 从目录中读取数据并且加载文档
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="GridList"></param>
        /// <param name="PageImageListDic"></param>
        /// <param name="reportFixedDocument"></param>
        /// <param name="CurrentReport"></param>
        private void LoadXamlFile(string filepath, List<DetailedGrid> GridList, Dictionary<string, List<Image>> PageImageListDic, ReportFixedDocument reportFixedDocument, ReportClass CurrentReport)
        {

            #region
            // All pages are dropped before either loading branch runs.
            GridList.Clear();
            if(!File.Exists(filepath))
            {
                // If no saved report.xaml exists, the report starts with one page built from the
                // first template.
                AddOnePageBtn_Click(null, null);
                return;
            }
            if (File.Exists(filepath))
            {

                //加载FixedDocument
                using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The file's root must be a FixedDocument. Any other root gives null, and
                    // DeeplyCopy then throws.
                    var fixedDocument = XamlReader.Load(fs) as FixedDocument;
                    
                    #region  初始化保存及显示的报告
                    // The loaded document becomes the saved copy. The shown document is a XAML
                    // round-trip copy of it, so editing one never changes the other's controls.
                    reportFixedDocument.FixedDocumentForSave = fixedDocument;
                    reportFixedDocument.FixedDocumentForShow = DeeplyCopy(fixedDocument);

                    // The same handler is attached twice, once here and once below. It only sets
                    // Handled, so running it twice has the same effect as once.
                    reportFixedDocument.FixedDocumentForShow.MouseDown += Doc_MouseDown;
                    // The page size is read and written back unchanged.
                    var originalSize =  reportFixedDocument.FixedDocumentForShow.DocumentPaginator.PageSize;
                    double width = originalSize.Width;
                    double height = originalSize.Height;
                    Size pageSize = new Size(width, height);
                    reportFixedDocument.FixedDocumentForShow.DocumentPaginator.PageSize = pageSize;
                    reportFixedDocument.FixedDocumentForShow.MouseDown += Doc_MouseDown;
                    documentViewer.Document = reportFixedDocument.FixedDocumentForShow;
                    #endregion
                    #region  显示报告的每一页
                    //加载所有图片信息
                    foreach (PageContent pagecontent in reportFixedDocument.FixedDocumentForShow.Pages)
                    {
                        // Pages loaded from the file get the selection handler. Each page's grid
                        // must be its first child.
                        pagecontent.PreviewMouseDown += CurrentPageContent_PreviewMouseDown;
                        FixedPage fixedPageTemp = pagecontent.Child;
                        Grid gridTmp = (Grid)(fixedPageTemp.Children[0]);//每页必须只有一个grid
                        // The page is 4 units larger than its grid, with a 2-unit margin on each
                        // side.
                        fixedPageTemp.Width = gridTmp.Width + 4;
                        fixedPageTemp.Height = gridTmp.Height + 4;
                        gridTmp.Margin = new Thickness(2);
                        gridTmp.VerticalAlignment = VerticalAlignment.Center;
                        gridTmp.HorizontalAlignment = HorizontalAlignment.Center;
                        // A TypeIndex of -1 marks a page whose template is unknown.
                        // ReloadPagesAfterDelete maps it to the first template.
                        AddGridForGridList(gridTmp, -1);
                        // Exam slots are collected from the shown copy. The saved document keeps
                        // the names that are stored in the file.
                        YieldImage(gridTmp.Children, PageImageListDic);
                    }
                    #endregion
                }
                #region 设置页面中所有项目数据
                //设置Grid中的报告
                foreach (var singleGrid in GridList)
                {
                    // Values come from CurrentReport.ReportJson, which SetReport set before the
                    // load.
                    SetContentForName(singleGrid.Grid.Children, CurrentReport);
                }
                #endregion
                #region  设置页面的样式
                RestoreFixedDocumentPages(true);
                if (GridList != null && GridList.Count > 0)
                {
                    // After loading, the first page is selected, while adding a page selects the
                    // last.
                    CurrentGrid = GridList.First().Grid;
                    CurrentPageIndex = 0;
                    ////更正样式
                    DependencyObject fixedPageTemp = CurrentGrid.Parent;
                    if (fixedPageTemp != null)
                    {
                        if (fixedPageTemp is FixedPage)
                        {
                            fixedPage = (FixedPage)(fixedPageTemp);
                            fixedPage.Background = Brushes.Lime;
                        }
                    }
                }
                #endregion

            }
            documentViewer.FitToHeight();
            #endregion
        }


        #endregion

        #region 文字容器
        /// <summary>
        /// Writes destinationValue into every TextBox and Label whose last two name parts equal
        /// destinationName, whatever page prefix they carry. Example: "Obs_TXT" matches both
        /// "page0_Obs_TXT" and "page2_Obs_TXT" in the collection given.
        /// </summary>
        private void SetContentForDestinationName(UIElementCollection uiControls,string destinationName,string destinationValue)
        {
            foreach (UIElement uiElement in uiControls)
            {
                if (uiElement is TextBox)
                {
                    #region

                    var textBox = uiElement as TextBox;
                    string[] temp = textBox.Name.ToString().Split('_');
                    if (temp.Length == 3 && temp[1] + "_" + temp[2] == destinationName)
                    {
                        // Setting Text raises TextChanged, so the JSON is updated through
                        // Textbox_TextChanged as well.
                        textBox.Text = destinationValue;
                        
                    }

                    #endregion
                }
                if (uiElement is System.Windows.Controls.Label)
                {
                    #region
                    var CurrentLabel = uiElement as System.Windows.Controls.Label;
                    string[] temp = CurrentLabel.Name.ToString().Split('_');
                    //如果为单例项目则
                    if (temp.Length == 3 && temp[1] + "_" + temp[2] == destinationName)
                    {
                        CurrentLabel.Content = destinationValue;
                    }
                   
                    #endregion
                }
                if (uiElement is Image)
                {

                }
                else if (uiElement is Grid)
                {
                    #region

                    var uiGrid = uiElement as Grid;
                    SetContentForDestinationName(uiGrid.Children, destinationName, destinationValue);

                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region

                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        SetContentForDestinationName(childStackPanel.Children, destinationName, destinationValue);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        SetContentForDestinationName(childGrid.Children, destinationName, destinationValue);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region

                    var uiStackPanel = uiElement as StackPanel;
                    SetContentForDestinationName(uiStackPanel.Children, destinationName, destinationValue);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                    SetContentForDestinationName(CurrentStackPanel.Children, destinationName, destinationValue);

                    #endregion
                }

            }
        }

        /// <summary>
        /// 加入到报告列表
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="TemplateTypeIndex"></param>
        private void AddGridForGridList(Grid grid,int TemplateTypeIndex)
        {
            // Context menus are attached before the grid is added to GridList.
            SetRightClickMenuForControl(grid.Children);
          
            // TypeIndex records which template built the page, and ReloadPagesAfterDelete uses it
            // to rebuild the saved copy. A value of 0 is passed for the default first template.
            GridList.Add(new DetailedGrid() { Grid = grid,TypeIndex =  TemplateTypeIndex });
        }


        /// <summary>
        /// 为Grid上所有项目添加鼠标右键
        /// </summary>
        /// <param name="uiControls"></param>
        private void SetRightClickMenuForControl(UIElementCollection uiControls)
        {
            #region
            // Gives observation and tips text boxes a context menu listing the loaded phrases plus
            // a "..." entry that opens the phrase editor. It walks the same containers as the
            // other helpers.
            foreach (UIElement uiElement in uiControls)
            {
                if(uiElement is TextBox)
                {
                    var textBox = uiElement as TextBox;
                    string[] temp = textBox.Name.ToString().Split('_');
                    // Only boxes whose names contain "Obs_TXT" or "Tips_TXT" get the phrase menu.
                    // Choosing an entry appends its "Content" to the box and moves the caret to
                    // the end.
                    if (textBox.Name.Contains("Obs_TXT") && ObsJson != null)
                    {
                        ContextMenu TextCM = new ContextMenu();
                        //添加自定义的超声表现字段
                        if (ObsJson != null){
                            // Each element of the array must be a JSON object, or the foreach cast
                            // throws.
                            foreach (JObject item in ObsJson){
                                if (item.ContainsKey("Content"))
                                {
                                    MenuItem CurrentMenuItem = new MenuItem();
                                    CurrentMenuItem.Header = item["Content"].ToString();
                                    CurrentMenuItem.Click += (object sender, RoutedEventArgs e) => {
                                        MenuItem mi = (MenuItem)sender;
                                        TextBox targetBox = (TextBox)mi.Tag;
                                        targetBox.Text += mi.Header.ToString();
                                        targetBox.SelectionStart = targetBox.Text.Length;
                                    };
                                    // The target box is kept in Tag and read back in the click
                                    // handler, so every menu item appends to its own box.
                                    CurrentMenuItem.Tag = textBox;
                                    TextCM.Items.Add(CurrentMenuItem);
                                }

                            }
                        }
                        //添加更多按钮
                        MenuItem CustomMenuItem = new MenuItem();
                        CustomMenuItem.Header = "...";
                        CustomMenuItem.Click += (object sender, RoutedEventArgs e) => {
                            #region

                            // The editor receives three paths: the language default, the path
                            // actually in use, and the custom override. The custom override wins
                            // when it exists.
                            string CurrentTemplatesPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ReportTemplates\\ReportMenu\\"+ currentlanguage+ "\\";
                            string jsonName = "obs.json";
                            string CurrentTemplatePath = CurrentTemplatesPath + jsonName;
                            string AdvanceTemplatePath = applicationPath + "CustomReportTemplates\\" + jsonName;
                            if (File.Exists(AdvanceTemplatePath))
                            {
                                // A custom list in CustomReportTemplates takes priority over the
                                // language-specific default list.
                                CurrentTemplatesPath = AdvanceTemplatePath;
                            }
                            else
                            {
                                CurrentTemplatesPath = CurrentTemplatePath;
                            }


                            ObsTipsEditWin obstipseditWin = new ObsTipsEditWin(CurrentTemplatePath, CurrentTemplatesPath, AdvanceTemplatePath);

                            // After the editor saves, the menus are reloaded from disk and rebuilt
                            // on every page.
                            obstipseditWin.OnSaveChangesEvent += ObsTipsEditWin_OnSaveChangesEvent;

                            obstipseditWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            // The editor is modal. If it saves, the reload handler runs before
                            // ShowDialog returns.
                            obstipseditWin.ShowDialog();
                            #endregion
                        };
                        TextCM.Items.Add(CustomMenuItem);
                        textBox.ContextMenu = TextCM;
                    }
                    if (textBox.Name.Contains("Tips_TXT") && TipsJson != null)
                    {
                        ContextMenu TextCM = new ContextMenu();
                        //添加自定义的超声建议字段
                        if (TipsJson != null){
                            foreach (JObject item in TipsJson){
                                if (item.ContainsKey("Content"))
                                {
                                    MenuItem CurrentMenuItem = new MenuItem();
                                    CurrentMenuItem.Header = item["Content"].ToString();
                                    CurrentMenuItem.Click += (object sender, RoutedEventArgs e) => {
                                        MenuItem mi = (MenuItem)sender;
                                        TextBox targetBox = (TextBox)mi.Tag;
                                        targetBox.Text += mi.Header.ToString();
                                        targetBox.SelectionStart = targetBox.Text.Length;
                                    };
                                    CurrentMenuItem.Tag = textBox;
                                    TextCM.Items.Add(CurrentMenuItem);
                                }
                               
                            }
                        }

                        //添加更多按钮
                        MenuItem CustomMenuItem = new MenuItem();
                        CustomMenuItem.Header = "...";
                        CustomMenuItem.Click += (object sender, RoutedEventArgs e) => {
                            #region
                            string CurrentTemplatesPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ReportTemplates\\ReportMenu\\" + currentlanguage + "\\";
                            string jsonName = "tips.json";
                            string CurrentTemplatePath = CurrentTemplatesPath + jsonName;
                            string AdvanceTemplatePath = applicationPath + "CustomReportTemplates\\" + jsonName;
                            if (File.Exists(AdvanceTemplatePath))
                            {
                                 CurrentTemplatesPath = AdvanceTemplatePath;
                            }
                            else
                            {
                                CurrentTemplatesPath = CurrentTemplatePath;
                            }


                            ObsTipsEditWin obstipseditWin = new ObsTipsEditWin(CurrentTemplatePath, CurrentTemplatesPath, AdvanceTemplatePath);
                            obstipseditWin.OnSaveChangesEvent += ObsTipsEditWin_OnSaveChangesEvent;

                            obstipseditWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            obstipseditWin.ShowDialog();
                            #endregion
                        };
                        TextCM.Items.Add(CustomMenuItem);
                        textBox.ContextMenu = TextCM;
                    }
                }
                if (uiElement is Label)
                {
                    var CurrentLabel = uiElement as Label;
                    string[] temp = CurrentLabel.Name.ToString().Split('_');
                }
                if (uiElement is Image)
                {
                }
                else if (uiElement is Grid)
                {
                    var uiGrid = uiElement as Grid;

                    #region
                    SetRightClickMenuForControl(uiGrid.Children);
                    #endregion
                }
                else if (uiElement is Expander)
                {
                    #region

                    if ((uiElement as Expander).Content is StackPanel)
                    {
                        StackPanel childStackPanel = (uiElement as Expander).Content as StackPanel;
                        SetRightClickMenuForControl(childStackPanel.Children);
                    }
                    else if ((uiElement as Expander).Content is Grid)
                    {
                        Grid childGrid = (uiElement as Expander).Content as Grid;
                        SetRightClickMenuForControl(childGrid.Children);
                    }
                    #endregion
                }
                else if (uiElement is StackPanel)
                {
                    #region

                    var uiStackPanel = uiElement as StackPanel;
                    SetRightClickMenuForControl(uiStackPanel.Children);
                    #endregion
                }
                else if (uiElement is ScrollViewer)
                {
                    #region


                    StackPanel CurrentStackPanel = (uiElement as ScrollViewer).Content as StackPanel;
                    SetRightClickMenuForControl(CurrentStackPanel.Children);

                    #endregion
                }

            }
            #endregion
        }

        private void ObsTipsEditWin_OnSaveChangesEvent()
        {
            // Reloads both phrase lists from disk, custom files first, before the menus are
            // rebuilt from them.
            LoadMenuFromLocal();
            foreach (var singleGrid in GridList)
            {
                // Setting ContextMenu replaces the previous menu, so a rebuild does not pile up
                // entries.
                SetRightClickMenuForControl(singleGrid.Grid.Children);
            }
        }

        #endregion

        #region

        /// <summary>
        /// 从内存复制一个对象，实现深度复制
        /// </summary>
        /// <param name="obj">被复制的对象</param>
        /// <returns>复制出来的新对象</returns>
        private object DeeplyCopy_老版本(Object obj)
        {
            if (obj == null)
            {
                throw new Exception("拷贝对象为空！");
            }
            // The copy is made by writing the object to XAML and reading it back. Event handlers
            // and non-serialisable state are not carried over.
            string str = System.Windows.Markup.XamlWriter.Save(obj);

            object deepcopy = new object();
            using (StringReader sr = new StringReader(str))
            {
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(sr))
                {
                    deepcopy = System.Windows.Markup.XamlReader.Load(xmlReader);
                }
            }
            return deepcopy;
        }

        /// <summary>
        /// 从内存复制一个对象，实现深度复制
        /// </summary>
        /// <typeparam name="T">对象类型，必须为引用类型</typeparam>
        /// <param name="obj">被复制的对象</param>
        /// <returns>复制出来的新对象</returns>
        /// <exception cref="ArgumentNullException">当输入对象为null时抛出</exception>
        /// <exception cref="InvalidOperationException">当序列化或反序列化失败时抛出</exception>
        public static T DeeplyCopy<T>(T obj) where T : class
        {
            // 检查输入对象是否为null
            if (obj == null)
            {
                // The null check comes before the try, so a null argument throws
                // ArgumentNullException rather than being wrapped.
                throw new ArgumentNullException(nameof(obj), "拷贝对象不能为空！");
            }

            // Named values, sizes and child controls survive the XAML round trip. Handlers
            // attached in code, such as TextChanged and MouseDown, do not, which is why every page
            // path attaches them after copying. Any failure, including the cast to T, is rethrown
            // as InvalidOperationException with the original as its inner exception.
            try
            {
                // 1. 将对象序列化为XAML字符串
                string xamlStr = System.Windows.Markup.XamlWriter.Save(obj);

                // 2. 使用using语句确保资源正确释放
                using (StringReader stringReader = new StringReader(xamlStr))
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader))
                {
                    // 3. 反序列化为新对象并返回
                    return (T)System.Windows.Markup.XamlReader.Load(xmlReader);
                }
            }
            catch (Exception ex)
            {
                // 处理序列化/反序列化过程中的异常
                throw new InvalidOperationException($"深度复制失败: {ex.Message}", ex);
            }
        }


        /// <summary>
        /// 添加报告模板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddOnePageBtn_Click(object sender, RoutedEventArgs e)
        {
            // A report holds at most 4 pages. Further requests are ignored.
            if(GridList.Count >= 4)
            {
                return;
            }
            // This throws if no templates were loaded.
            Grid gridTemp = TemplateGrids.First().SourceGrid;
            FixedPage fixedPagetmp = new FixedPage();
            // The template is copied twice, once for the shown page and once for the saved page,
            // so neither shares controls with TemplateGrids.
            Grid gridtmpcopy = DeeplyCopy(gridTemp);
            // Adding the grid first makes GridList.Count - 1 its own index for the names below.
            AddGridForGridList(gridtmpcopy, 0);
            string pageName = string.Format("page{0}", GridList.Count - 1);
            string pagePrefix = string.Format("page{0}_", GridList.Count - 1);


            ////设置Grid的边距等等
            double ww = gridtmpcopy.Width;
            double hh = gridtmpcopy.Height;
            // Here the page is made 4 units larger than the grid, with 2 units of margin on each
            // side. Example: a 600 × 800 grid sits on a 604 × 804 page.
            fixedPagetmp.Width = ww + 4;
            fixedPagetmp.Height = hh + 4;
            gridtmpcopy.Margin = new Thickness(2);
            gridtmpcopy.VerticalAlignment = VerticalAlignment.Center;
            gridtmpcopy.HorizontalAlignment = HorizontalAlignment.Center;

            fixedPagetmp.Children.Add(gridtmpcopy);
            PageContent pageContendTmp = new PageContent();
            // Stops the viewer from acting on clicks, as on the first page.
            pageContendTmp.MouseDown += Doc_MouseDown;
            pageContendTmp.Child = fixedPagetmp;
            //将处理报告加入到FixedDocumnet队列
            reportFixedDocument.FixedDocumentForShow.Pages.Add(pageContendTmp);
            pageContendTmp.PreviewMouseDown += CurrentPageContent_PreviewMouseDown;

            ///将保存报告加入到处理报告文档中
            #region

            FixedPage fixedPagetmp_ = new FixedPage();
            Grid gridtmpcopy_ = DeeplyCopy(gridTemp);
            gridtmpcopy_.Name = pageName;
            fixedPagetmp_.Children.Add(gridtmpcopy_);
            PageContent pageContendTmp_ = new PageContent();
            pageContendTmp_.Child = fixedPagetmp_;
            reportFixedDocument.FixedDocumentForSave.Pages.Add(pageContendTmp_);

            #endregion
            #region 重命名所有子项目
            ////为项目进行重命名，不同页面要求不同名字
            gridtmpcopy.Name = pageName;
            // The shown and saved copies get identical names.
            RenameForControls(gridtmpcopy.Children, CurrentReport, pagePrefix);
            RenameForControls(gridtmpcopy_.Children, CurrentReport, pagePrefix);
            YieldImage(gridtmpcopy.Children, PageImageListDic);
            // Fills the new page from ReportJson. Singleton values such as patient data therefore
            // appear on it at once.
            SetContentForName(gridtmpcopy.Children, CurrentReport);

            //更新页数信息，可能已经出现页数信息
            foreach (DetailedGrid dgrid in GridList)
            {
                // Every page's pagination label is refreshed because the total has changed.
                UpdatePagination(dgrid.Grid.Children, CurrentReport);
            }
            #endregion

            #region
            if (GridList != null && GridList.Count > 0)
            {
                // The new page becomes the selected one.
                CurrentGrid = GridList.Last().Grid;
                CurrentPageIndex = GridList.Count - 1;
                ////更正样式
                DependencyObject fixedPageTemp = CurrentGrid.Parent;
                if (fixedPageTemp != null)
                {
                    if (fixedPageTemp is FixedPage)
                    {
                        fixedPage = (FixedPage)(fixedPageTemp);
                        fixedPage.Background = Brushes.Lime;
                    }
                }
            }

            #endregion
            // The viewer is pointed at the document again, then scrolls to the new last page.
            documentViewer.Document = reportFixedDocument.FixedDocumentForShow;
            documentViewer.LastPage();
        }

        /// <summary>
        /// 删除一个Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteOnePageBtn_Click(object sender, RoutedEventArgs e)
        {
            // An out-of-range selection, or a report with no pages, makes the button do nothing.
            if(CurrentPageIndex < 0 || CurrentPageIndex>= GridList.Count || GridList.Count <= 0)
            {
                return;
            }
            DeleteOnePage(CurrentPageIndex);


        }
        /// <summary>
        /// 删除一个页面
        /// </summary>
        /// <param name="index"></param>
        private void DeleteOnePage(int index)
        {
            #region
            // Deletes page index: its JSON is removed, the later pages' JSON moves down one index,
            // and both documents are rebuilt from the remaining grids. Example with three pages,
            // deleting index 1: "page1" is removed. At i=1, "page2" is moved to "page1". At i=2,
            // neither "page2" nor "page3" exists, so nothing changes.
            var PageNameForDelete = String.Format("page{0}", index);
            //删除数据
            if (CurrentReport.ReportJson.ContainsKey(PageNameForDelete))
            {
                CurrentReport.ReportJson.Remove(PageNameForDelete);
            }
            for (int i = 0; i < GridList.Count; i++)
            {
                var CurrentPageName = String.Format("page{0}", i);
                var NextPageName = String.Format("page{0}", i + 1);
                if (!PageImageListDic.ContainsKey(CurrentPageName))
                {
                    // If "pageN" is missing from the dictionary, "pageN+1" is renamed to "pageN".
                    // This shifts image groups down after a deletion. The dictionary is rebuilt in
                    // ReloadPagesAfterDelete anyway.
                    PageImageListDic = PageImageListDic.ToDictionary(k => k.Key == String.Format("page{0}", i + 1) ? String.Format("page{0}", i) : k.Key, k => k.Value);
                }
                // JSON data of later pages is moved down one index, so "pageN+1" becomes "pageN"
                // and the keys stay in step with GridList positions.
                if (!CurrentReport.ReportJson.ContainsKey(CurrentPageName)
                    && CurrentReport.ReportJson.ContainsKey(NextPageName))
                {
                    // The later page's object is moved, not copied, so only one key holds it
                    // afterwards.
                    var para = (JObject)CurrentReport.ReportJson.GetValue(NextPageName);
                    CurrentReport.ReportJson.Add(CurrentPageName, para);
                    CurrentReport.ReportJson.Remove(NextPageName);
                }
            }


            // Pages are removed only after the JSON is shifted. Before that, index still points at
            // the deleted page's data.
            GridList.RemoveAt(index);




            // New documents are created because every surviving grid is moved onto a new FixedPage
            // in ReloadPagesAfterDelete.
            reportFixedDocument.FixedDocumentForShow = new FixedDocument();
            reportFixedDocument.FixedDocumentForSave = new FixedDocument();
            ReloadPagesAfterDelete();
            // After a delete, the last remaining page becomes the selected page.
            CurrentPageIndex = GridList.Count - 1;


            if (GridList != null && GridList.Count > 0)
            {
                CurrentGrid = GridList.Last().Grid;
                ////更正样式
                DependencyObject fixedPageTemp = CurrentGrid.Parent;
                if (fixedPageTemp != null)
                {
                    if (fixedPageTemp is FixedPage)
                    {
                        fixedPage = (FixedPage)(fixedPageTemp);
                        fixedPage.Background = Brushes.Lime;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// 删除页面后重新生成显示与保存的报告文档
        /// </summary>
        private void ReloadPagesAfterDelete()
        {
            // Rebuilds both documents from the surviving grids in GridList order and renumbers
            // them from page0. Each edited grid is moved onto a new shown page, and a new template
            // copy is made for the saved page.
            int index = 0;
            PageImageListDic.Clear();
            foreach (DetailedGrid dgrid in GridList)
            {
                Grid gridTemp = dgrid.Grid;
                Grid gridTemp2 = TemplateGrids.First().SourceGrid;
                // A TypeIndex of -1 (a page loaded from a file) or an index outside the list falls
                // back to the first template.
                if (dgrid.TypeIndex < 0 || dgrid.TypeIndex >= TemplateGrids.Count)
                {
                    gridTemp2 = TemplateGrids.First().SourceGrid;
                }
                else
                {
                    gridTemp2 = TemplateGrids[dgrid.TypeIndex].SourceGrid;
                }

                FixedPage fixedPagetmp = new FixedPage();
                double ww = gridTemp.Width;
                double hh = gridTemp.Height;

                string pageName = string.Format("page{0}", index);
                string pagePrefix = string.Format("page{0}_", index);
                // The page is sized 4 units larger than the grid, as on other added pages.
                fixedPagetmp.Width = ww + 4;
                fixedPagetmp.Height = hh + 4;

                gridTemp.Margin = new Thickness(2);
                gridTemp.VerticalAlignment = VerticalAlignment.Center;
                gridTemp.HorizontalAlignment = HorizontalAlignment.Center;

                // The grid must be detached from its old FixedPage before it is added to the new
                // one, because a WPF element can have only one parent.
                var fixedPageTemp = (FixedPage)(gridTemp.Parent);
                fixedPageTemp.Children.Remove(gridTemp);//不释放的话GridList会加2
                fixedPagetmp.Children.Add(gridTemp);


                PageContent pageContendTmp = new PageContent();
                pageContendTmp.Child = fixedPagetmp;
                reportFixedDocument.FixedDocumentForShow.Pages.Add(pageContendTmp);
                // Rebuilt shown pages get the selection handler again. Their selection is handled
                // by CurrentPageContent_PreviewMouseDown.
                pageContendTmp.PreviewMouseDown += CurrentPageContent_PreviewMouseDown;

                FixedPage fixedPagetmp_ = new FixedPage();
                // The saved copy is rebuilt from a clean template copy, not from the edited grid.
                // Its field values are restored from the JSON when the report is loaded.
                Grid gridtmpcopy_ = DeeplyCopy(gridTemp2);

                gridtmpcopy_.Name = pageName;

                fixedPagetmp_.Children.Add(gridtmpcopy_);
                PageContent pageContendTmp_ = new PageContent();
                pageContendTmp_.Child = fixedPagetmp_;

                // The surviving grids are renumbered from 0, so names and pagination match their
                // new positions.
                gridTemp.Name = pageName;
                // Renaming rewrites each "pageK_" prefix to this grid's new position, for example
                // "page2_Obs_TXT" to "page1_Obs_TXT". The JSON keys were already shifted to match
                // in DeleteOnePage.
                RenameForControls(gridTemp.Children, CurrentReport, pagePrefix);
                RenameForControls(gridtmpcopy_.Children, CurrentReport, pagePrefix);

                reportFixedDocument.FixedDocumentForSave.Pages.Add(pageContendTmp_);
                // The slot dictionary was cleared at the start and is rebuilt here under the new
                // page keys.
                YieldImage(gridTemp.Children, PageImageListDic);
                // Fields are refilled from the shifted JSON. This also attaches another
                // TextChanged subscription to each box.
                SetContentForName(gridTemp.Children, CurrentReport);


                index++;
            }

            documentViewer.Document = reportFixedDocument.FixedDocumentForShow;
        }
        #endregion




        /// <summary>
        /// 展开或隐藏报告模板列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            #region
            // The template list is toggled open or closed. It also closes when the mouse leaves
            // it.
            if (TemplatesStackPanel.Visibility == Visibility.Hidden)
            {
                TemplatesStackPanel.Visibility = Visibility.Visible;
            }
            else
            {
                TemplatesStackPanel.Visibility = Visibility.Hidden;
            }
            #endregion
        }
     
     

       /// <summary>
       /// 打开报告设置窗口并更新机构名称
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        private void Setreportbtn_Click(object sender, RoutedEventArgs e)
        {
            #region
            // The settings window is modal. The organization is read only after it has closed.
            USWindows.ReportSettingWin settingWin = new USWindows.ReportSettingWin();
            settingWin.ShowDialog();
            string Title = "InstitutionName_TXT";
            string Content = USExamination.GetInstance().report.organization;
            // The organization goes to the top-level InstitutionName_TXT key, which
            // SetContentForName reads for pages added later. It is also written into every page
            // already present.
            if (CurrentReport.ReportJson.ContainsKey(Title))
            {
                CurrentReport.ReportJson[Title] = Content;
            }
            else
            {
                CurrentReport.ReportJson.Add(Title, Content);
            }

            foreach (var singleGrid in GridList)
            {
                SetContentForDestinationName(singleGrid.Grid.Children, Title, Content);
            }
#endregion
        }

        /// <summary>
        /// 离开指定区域后，菜单栏隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
       private void TemplatesStackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
         
                TemplatesStackPanel.Visibility = Visibility.Hidden;
          
        }

        /// <summary>
        /// 在选定的位置加入模板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            #region
            // The button's Tag must hold a template index as text. int.Parse throws on anything
            // else.
            string arg = ((Button)sender).Tag.ToString();
            int index = 0;
            //调整模板
            index = int.Parse(arg);
            // Out-of-range indexes and a report that already has four pages are ignored inside.
            AddOneReporttemplate(index);



            TemplatesStackPanel.Visibility = Visibility.Hidden;

            //将滚动条滑动到底部，实现快捷操作
            documentViewer.ScrollPageDown();
            #endregion
        }

        /// <summary>
        /// 加载指定索引模板报告
        /// </summary>
        /// <param name="reportTemplareIndex"></param>
        private void AddOneReporttemplate(int reportTemplareIndex) {
            // Adds a page built from the template at reportTemplareIndex. Unlike
            // AddOnePageBtn_Click, it records that index as the page's TypeIndex, so a later
            // delete rebuilds the saved copy from the same template.
            if (reportTemplareIndex >= TemplateGrids.Count || reportTemplareIndex  <0 )
            {
                return;
            }
            // The same four-page limit applies as for the default add button.
            if (GridList.Count >= 4)
            {
                return;
            }
            Grid gridTemp2 = TemplateGrids[reportTemplareIndex].SourceGrid;
            FixedPage fixedPagetmp_ = new FixedPage();
            Grid gridtmpcopy_ = DeeplyCopy(gridTemp2);
            // Adding first makes the new grid's index equal to GridList.Count - 1, which the names
            // below use.
            AddGridForGridList(gridtmpcopy_, reportTemplareIndex);
            string pageName = string.Format("page{0}", GridList.Count - 1);
            string pagePrefix = string.Format("page{0}_", GridList.Count - 1);


            ////设置Grid的边距等等
            double ww = gridtmpcopy_.Width;
            double hh = gridtmpcopy_.Height;
            fixedPagetmp_.Width = ww + 4;
            fixedPagetmp_.Height = hh + 4;
            gridtmpcopy_.Margin = new Thickness(2);
            gridtmpcopy_.VerticalAlignment = VerticalAlignment.Center;
            gridtmpcopy_.HorizontalAlignment = HorizontalAlignment.Center;

            fixedPagetmp_.Children.Add(gridtmpcopy_);
            // The page itself is also centred within its container.
            fixedPagetmp_.VerticalAlignment = VerticalAlignment.Center;
            fixedPagetmp_.HorizontalAlignment = HorizontalAlignment.Center;
            PageContent pageContendTmp = new PageContent();
            pageContendTmp.MouseDown += Doc_MouseDown;
            pageContendTmp.Child = fixedPagetmp_;
            //将处理报告加入到FixedDocumnet队列
            reportFixedDocument.FixedDocumentForShow.Pages.Add(pageContendTmp);
            pageContendTmp.PreviewMouseDown += CurrentPageContent_PreviewMouseDown;

            ///将保存报告加入到处理报告文档中
            #region

            FixedPage fixedPagetmp_2 = new FixedPage();
            Grid gridtmpcopy_2 = DeeplyCopy(gridTemp2);
            gridtmpcopy_2.Name = pageName;
            fixedPagetmp_2.Children.Add(gridtmpcopy_2);
            PageContent pageContendTmp_ = new PageContent();
            pageContendTmp_.Child = fixedPagetmp_2;
            reportFixedDocument.FixedDocumentForSave.Pages.Add(pageContendTmp_);

            #endregion
            #region 重命名所有子项目
            ////为项目进行重命名，不同页面要求不同名字
            gridtmpcopy_.Name = pageName;
            RenameForControls(gridtmpcopy_.Children, CurrentReport, pagePrefix);
            // Both copies get the same page prefix.
            RenameForControls(gridtmpcopy_2.Children, CurrentReport, pagePrefix);
            YieldImage(gridtmpcopy_.Children, PageImageListDic);
            SetContentForName(gridtmpcopy_.Children, CurrentReport);

            //更新页数信息，可能已经出现页数信息
            foreach (DetailedGrid dgrid in GridList)
            {
                // Every page's pagination is recomputed for the new total.
                UpdatePagination(dgrid.Grid.Children, CurrentReport);
            }
            #endregion

            #region
            // Other pages' highlight is cleared so only the new page shows Lime.
            RestoreFixedDocumentPages(true);
            if (GridList != null && GridList.Count > 0)
            {
                CurrentGrid = GridList.Last().Grid;
                CurrentPageIndex = GridList.Count - 1;
                ////更正样式
                DependencyObject fixedPageTemp = CurrentGrid.Parent;
                if (fixedPageTemp != null)
                {
                    if (fixedPageTemp is FixedPage)
                    {
                        fixedPage = (FixedPage)(fixedPageTemp);
                        fixedPage.Background = Brushes.Lime;
                    }
                }
            }
            #endregion
            documentViewer.LastPage();
            // After jumping to the last page, its page view is also scrolled into view when the
            // viewer has created one.
            if (documentViewer.PageViews.Count > 0)
            {
                documentViewer.PageViews.Last().BringIntoView();
            }

        }


        /// <summary>
        /// 删除文件夹及其所有文件
        /// </summary>
        /// <param name="file">要删除的文件夹的路径</param>
        private void DeleteDir(string file)
        {
            // Deletes a folder tree depth first: files are deleted and subfolders are handled by a
            // recursive call before the folder itself is removed.
            try
            {
                //去除文件夹和子文件的只读属性
                //去除文件夹的只读属性
                System.IO.DirectoryInfo fileInfo = new DirectoryInfo(file);
                // ANDing Normal with Directory gives 0, so this assignment clears every attribute
                // flag.
                fileInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;

                //去除文件的只读属性
                System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);

                //判断文件夹是否还存在
                if (Directory.Exists(file))
                {
                    // GetFileSystemEntries returns files and folders together. File.Exists tells
                    // them apart.
                    foreach (string f in Directory.GetFileSystemEntries(file))
                    {
                        if (File.Exists(f))
                        {
                            //如果有子文件删除文件
                            File.Delete(f);
                        }
                        else
                        {
                            //循环递归删除子文件夹
                            DeleteDir(f);
                        }
                    }

                    //删除空文件夹
                    Directory.Delete(file);
                }
            }
            catch (Exception ex) // 异常处理
            {
                // Errors are only written to the console. A failure partway leaves the entries
                // that were not yet deleted in place.
                Console.WriteLine(ex.Message.ToString());// 异常信息
            }
        }


        /// <summary>
        /// 提交成功后直接保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveReportButton_Click(object sender, RoutedEventArgs e)
        {
            #region
            try
            {
                // Saves the patient's images and examination data. The patient must have a
                // non-empty name, which is also part of the file name.
                USExamination userEaminationInfo = USExamination.GetInstance();
                string name = userEaminationInfo.patient.name;
                if (name == "")
                {
                    MessageBox.Show(Properties.Resources.PatientNameCannotbBeEmpty);
                    return;
                }
                string date = userEaminationInfo.date;


                // The file name is the patient name and the date string joined by "_". Example: a
                // date like "Y/M/D H:M" gives "name_Y-M-D H-M" after the replacements below.
                string fileName = name + "_" + date;
                // '/' and ':' from the date would be invalid in a file name, so they are replaced
                // with '-'.
                fileName = fileName.Replace('/', '-').Replace(':', '-');
                string yearMonthDay = "";
                DateTime CurrentDateTime = new DateTime();
                // If parsing fails, CurrentDateTime stays at DateTime.MinValue, and the folder
                // date becomes "1-1-1".
                DateTime.TryParse(date, out CurrentDateTime);
                // Month and day are not zero-padded, so a single-digit month gives one digit in
                // the folder date.
                yearMonthDay = CurrentDateTime.Year.ToString() + "-" + CurrentDateTime.Month.ToString() + "-" + CurrentDateTime.Day.ToString();




                //PatientReport.UltrasoundSavedImages是处理后图像，
                if (PatientReport.PatientInfoFromWhere == "recent")
                {
                    string patientFolderPath = AppInfo.GeneratePatientFolder(yearMonthDay, fileName);
                    string patientFilePath = patientFolderPath + "\\" + fileName + ".snpp";

                    SaveImagesToLocal.SaveImagesToLocal.SavePatientData(PatientReport.UltrasoundSavedImages, USExamination.GetInstance(), patientFolderPath, patientFilePath);

                    //保存串后删除目标文件
                    string Temp = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG\\Patients\\recent\\" + fileName;
                    DeleteDir(Temp);
                }
                else if (PatientReport.CurrentPatientFilePath != "")
                {
                    string patientFilePath = PatientReport.CurrentPatientFilePath;
                    DirectoryInfo dire = new DirectoryInfo(PatientReport.CurrentPatientFilePath);
                    string patientFolderPath = dire.Parent.FullName.ToString();
                    SaveImagesToLocal.SaveImagesToLocal.SavePatientData(PatientReport.UltrasoundSavedImages, USExamination.GetInstance(), patientFolderPath, patientFilePath);
                }
                else
                {
                    // Any other patient gets a new dated folder and a .snpp file named after the
                    // patient and date.
                    string patientFolderPath = AppInfo.GeneratePatientFolder(yearMonthDay, fileName);
                    string patientFilePath = patientFolderPath + "\\" + fileName + ".snpp";
                    SaveImagesToLocal.SaveImagesToLocal.SavePatientData(PatientReport.UltrasoundSavedImages, USExamination.GetInstance(), patientFolderPath, patientFilePath);
                }

                MessageBox.Show(Properties.Resources.SaveSuccess);
                // After the first save, later saves take the CurrentPatientFilePath or new-folder
                // branch, not the recent branch.
                PatientReport.PatientInfoFromWhere = "local";
            }
            catch (Exception e1)
            {
                // Any failure is logged and reported with a message box. Data written before the
                // failure is not rolled back.
                USLog.LogInfo(e1.ToString());
                MessageBox.Show(Properties.Resources.SaveFailed);
            }
            #endregion
        }



        private void SavedImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region
            // Only a double click on a saved image places it. Single clicks do nothing.
            if(e.ClickCount != 2)
            {
                return;
            }
            
            {
                if (CurrentGrid == null)
                {
                    return;
                }
                Image image = null;
                // The first empty exam slot on the selected page receives the image. If the page
                // has no empty slot, nothing happens.
                GetNotnullImage(CurrentGrid.Children, ref image);
                if (image == null)
                {
                    return;
                }
                // The sender must be an Image whose source is a BitmapSource, or these casts
                // throw.
                Image imageSource = (Image)sender;
                BitmapSource bitmapSource = (BitmapSource)(imageSource.Source);
                image.Source = bitmapSource;
                e.Handled = true;

            }
            #endregion
        }

        /// <summary>
        /// Pairs the document shown for editing with the document handed to PatientReport on save.
        /// The two never share controls.
        /// </summary>
        private class ReportFixedDocument
        {
            public FixedDocument FixedDocumentForShow { get; set; } = new FixedDocument();

            public FixedDocument FixedDocumentForSave { get; set; } = new FixedDocument();
        }

        /// <summary>
        /// One page of the report: its Grid in the shown document and the template index it was
        /// built from. The index is -1 when the page was loaded from a file.
        /// </summary>
        private class DetailedGrid
        {
            public Grid Grid { get; set; }

            public int TypeIndex { get; set; }
        }

        /// <summary>
        /// A loaded template and its position in TemplateGrids. It raises PropertyChanged so that
        /// list items bound to it update when either value changes.
        /// </summary>
        private class ReportTemplateGrid : INotifyPropertyChanged
        {
            private Grid sourcegrid;
            private int templateIndex;

            public event PropertyChangedEventHandler PropertyChanged;

            public Grid SourceGrid
            {
                get { return sourcegrid; }
                set
                {
                    // Grid equality is identity for WPF elements, so change notification happens
                    // only when a different Grid object is assigned.
                    if (Equals(sourcegrid, value))
                    {
                        return;
                    }
                    sourcegrid = value;
                    // OnPropertyChanged already raises PropertyChanged, so listeners receive the
                    // change twice.
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SourceGrid)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SourceGrid"));
                }
            }

            public int TemplateIndex
            {
                get { return templateIndex; }
                set
                {
                    if (templateIndex == value)
                    {
                        return;
                    }
                    templateIndex = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(TemplateIndex)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TemplateIndex"));
                }
            }

            protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
            {
                // The handler is copied to a local, so the null check and the call use the same
                // delegate even if a subscriber detaches in between.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler.Invoke(this, eventArgs);
                }
            }
        }
    }



    public partial class ReportMultipleStylePage
    {
        #region  侧面导航栏
        /// <summary>
        /// Returns the shared instance on every read. Because the property has the same name as its
        /// type, PatientReport.GetInstance() elsewhere in the class still resolves to the static
        /// method.
        /// </summary>
        public PatientReport PatientReport
        {
            get { return PatientReport.GetInstance(); }
        }
        #endregion




        #region  侧面标签页


        /// <summary>
        /// 触发两次展开事件，属性节点更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HierarchicalDataTemplate_Selected(object sender, RoutedEventArgs e)
        {
           // Toggles the clicked node open or closed and deselects it, so clicking it again raises
           // Selected again. Marking the event handled stops the same toggle from running for each
           // parent item the event bubbles through.
           TreeViewItem item = e.OriginalSource as TreeViewItem;
        if(item==null||e.Handled)
            {
                return;
            }
            item.IsExpanded = !item.IsExpanded;
            item.IsSelected = false;
            e.Handled = true;
        }

        private void TvProperty_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void TvProperty_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (object propertyNode_ in tvProperty.Items)
                {

                }
                // Selections that are not property nodes are ignored.
                propertyNodeItem SelectedNodeItem = tvProperty.SelectedItem as propertyNodeItem;
                if (SelectedNodeItem != null)
                {
                    // Category nodes only expand or collapse. Leaf nodes write their observation
                    // and tips into the selected page's Obs_TXT and Tips_TXT fields.
                    if (SelectedNodeItem.Children.Count > 0)
                    {
                        TreeViewItem item = e.OriginalSource as TreeViewItem;
                        if (item == null || e.Handled)
                        {
                            return;
                        }
                        item.IsExpanded = !item.IsExpanded;
                        item.IsSelected = false;
                        e.Handled = true;
                    }
                    else if(CurrentGrid !=null && CurrentGrid.Children != null)
                    {
                        // Writes the chosen entry into every Obs_TXT and Tips_TXT field on the
                        // selected page. The TextChanged handlers then copy the values into
                        // ReportJson.
                        SetContentForDestinationName(CurrentGrid.Children, "Obs_TXT", SelectedNodeItem.Observation);
                        SetContentForDestinationName(CurrentGrid.Children, "Tips_TXT", SelectedNodeItem.Tips);
                    }
                }

            }
            catch (System.Exception)
            {
                return;
            }
        }

        /// <summary>
        /// 加载侧面模板文件
        /// </summary>
        private void LoadJsonFile()
        {
            try
            {
                // The tree is built once per page instance. Later Loaded events reuse it.
                if (ObsTemplateIsloaded)
                {
                    return;
                }
                // The path is relative, so it is resolved against the process's current directory,
                // not the application folder.
                string path = "ReportTemplate_USDb.json";
                StringBuilder sb = new StringBuilder();
                using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            sb.Append(line);
                        }
                    }
                }
                // The expected shape is {"Category": [{"name": …, "observation": …, "tips": …},
                // …], …}. Each category becomes a parent node and each object becomes a leaf node,
                // and a missing key leaves that property unset.
                ReportTemplateJson = JObject.Parse(sb.ToString());
                List<propertyNodeItem> parentNodes = new List<propertyNodeItem>();
                foreach (var item in ReportTemplateJson)
                {
                    propertyNodeItem parentNode_ = new propertyNodeItem() { DisplayName = item.Key, Name = item.Key };
                    // Each top-level key is a category, and its value must be an array of objects.
                    // Any other shape throws, and the catch leaves the tree empty.
                    foreach (JObject item_ in item.Value)
                    {
                        propertyNodeItem childNode = new propertyNodeItem();
                        if (item_.ContainsKey("name"))
                        {
                            childNode.Name = (item_.SelectToken("name")).ToString();
                            childNode.DisplayName = (item_.SelectToken("name")).ToString();
                        }
                        if (item_.ContainsKey("observation"))
                        {

                            childNode.Observation = (item_.SelectToken("observation")).ToString();
                        }
                        if (item_.ContainsKey("tips"))
                        {
                            childNode.Tips = (item_.SelectToken("tips")).ToString();
                        }
                        parentNode_.Children.Add(childNode);
                    }

                    parentNodes.Add(parentNode_);
                }
                // The tree shows categories in file order. Selecting a leaf runs
                // TvProperty_Selected.
                tvProperty.ItemsSource = parentNodes;
                this.ObsTemplateIsloaded = true;
            }
            catch (Exception e)
            {
                return;
            }
        }
        #endregion




    }
}
