/*
 * Holds one examination's data in a single shared instance: patient details, report header and
 * images, and the exam fields as public strings. The constructor is private, so callers reach the
 * object only through GetInstance. The instance is never replaced, so every caller reads and edits
 * the same patient, report and field values.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace FenvoDex.Model;

public class USExamination
{
    private static USExamination instance;

    /// <summary>
    /// Creates the instance on the first call and returns that same object on every later call.
    /// </summary>
    public static USExamination GetInstance()
    {
        if (instance == null)
        {
            instance = new USExamination();
        }

        return instance;
    }

    public USPatient patient = new();

    public USReport report = new();

    public string applyDoc = "";

    public string examinationID = "";

    public string patientID = "";

    public string ExamModality = "US";

    public string ExamBodyPart = "";

    public string diagDoc = "";

    public string date = "";

    public string obs = "";

    public string tips = "";

    public ObservableCollection<BitmapSource> ReportImages = new();

    private USExamination()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public class USPatient
    {
        public string name = "";

        public string age = "";

        public int gender = 1;

        /// <summary>
        /// ID number
        /// </summary>
        public string idNO = "";

        /// <summary>
        /// patient number
        /// </summary>
        public string patientNumber = "";
    }

    public class USReport
    {
        public string logo = "";

        public string organization { get; set; } = "";

        public ObservableCollection<RenderTargetBitmap> imageIndexiLst = new();
    }
}
