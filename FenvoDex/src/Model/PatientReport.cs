/*
 * Holds shared state for the current patient report. A single PatientReport is created lazily and
 * reached through GetInstance; it carries the report JSON, a FixedDocument, saved ultrasound
 * images and a map from names to bitmaps waiting to be saved. Static settings record where the
 * patient info came from and which file was loaded. ReportClass is a separate plain holder that
 * pairs report JSON with three path strings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace FenvoDex.Model
{
    public class PatientReport
    {
        public ObservableCollection<USSavedImage> UltrasoundSavedImages { get; set; } = new ObservableCollection<USSavedImage>();
        JObject reportJson = new JObject();
        FixedDocument fixedDocument = new FixedDocument();

        public Dictionary<string, BitmapSource> ImagesForSave = new Dictionary<string, BitmapSource>();

        public const string PatientDataFilenameSeparator = "_"; //文件名分隔符

        /// <summary>
        /// The constructor is private, so GetInstance is the only way to obtain an instance.
        /// </summary>
        private PatientReport()
        {
        }

        private static PatientReport instance;

        /// <summary>
        /// Defaults to Where_new. The constants below can be used before their declaration because
        /// const values are fixed at compile time.
        /// </summary>
        public static string PatientInfoFromWhere { get; set; } = Where_new;

        public const string Where_recent = "recent";
        public const string Where_local = "local";
        public const string Where_new = "new";


        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static PatientReport GetInstance()
        {
            if (instance == null)
            {
                instance = new PatientReport();
            }
            return instance;
        }


        //患者数据类型，包含了患者信息和图像等参数
        public JObject ReportJson
        {
            get
            {
                return reportJson;
            }
            set
            {
                reportJson = value;
            }
        }

        public FixedDocument FixedDocument
        {
            get
            {
                return fixedDocument;
            }
            set
            {
                fixedDocument = value;
            }
        }

        /// <summary>
        /// Starts as an empty string, not null, and is static, so it is shared by every user of the
        /// class.
        /// </summary>
        public static string CurrentPatientFilePath = ""; //读取时候的文件信息
    }

    public class ReportClass
    {
        public JObject ReportJson { get; set; } = new JObject();

        private string xamlPath;
        public string XamlPath
        {
            get
            {
                return xamlPath;
            }
            set
            {
                xamlPath = value;
            }
        }

        private string dataPath;
        public string DataPath
        {
            get
            {
                return dataPath;
            }
            set
            {
                dataPath = value;
            }
        }

        private string reportFolderPath;
        public string ReportFolderPath
        {
            get
            {
                return reportFolderPath;
            }
            set
            {
                reportFolderPath = value;
            }
        }
    }
}
