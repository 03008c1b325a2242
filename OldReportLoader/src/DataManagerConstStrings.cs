/*
 * Holds the string keys that name saved data: image slots and per-image settings, patient and
 * examination fields, report parts, and raw and processed spectrum and color data. Every member is
 * a public const string, so the C# compiler copies each value into its callers at compile time. A
 * changed value reaches other assemblies only after they are rebuilt.
 */
namespace OldReportLoader
{
    public class DataManagerConstStrings
    {
        public const string LeftImage = "LeftImage";//左屏图像名
        public const string RightImage = "RightImage";//右屏图像名
        public const string imagedata = "imagedata";
        public const string SavedImageProbeName = "probename";
        public const string SavedImageZoom = "zoom";
        public const string SavedImageEnhance = "enhance";
        public const string SavedImageGain = "gain";
        /// <summary>
        /// SavedImageFocusPos and focuspos further down both hold "focuspos", so the two
        /// identifiers yield the same key. Editing one of them does not change the other.
        /// </summary>
        public const string SavedImageFocusPos = "focuspos";
        public const string SavedImageDynamic = "dynamic";
        public const string SavedImageHarmonic = "harmonic";
        public const string SavedImageTime = "time";
        public const string SavedImageProbeType = "probetype";

        public const string Patient = "Patient";//病人信息字段
        public const string patientname = "patientname";//病人姓名
        public const string patientgender = "patientgender";//病人性别
        public const string patientage = "patientage";//病人年龄
        /// <summary>
        /// Only the value is the key text, so the identifier can be renamed without changing the
        /// "patientbirthady" string itself.
        /// </summary>
        public const string patientbirthady = "patientbirthady";//病人生日
        public const string patientidno = "patientidno";//病人住院号
		public const string patientid = "patientid";//病人身份证号
        /// <summary>
        /// The value here differs from the identifier: dicomuuid maps to "dicomstudyinstanceuuid".
        /// </summary>
        public const string dicomuuid = "dicomstudyinstanceuuid";

        /// <summary>
        /// These keys are distinct strings from the patient keys above, for example
        /// "examinationpatientname" versus "patientname". Both sets can therefore sit side by side
        /// without colliding.
        /// </summary>
        public const string examinationpatientname = "examinationpatientname";//检查者姓名
        public const string examinationpatientgender = "examinationpatientgender";//检测者性别
        public const string examinationpatientage = "examinationpatientage";//检测者年龄
        public const string examinationpatientidno = "examinationpatientidno";//检测者住院号
        public const string examinationmodality = "examinationmodality";//检测模式
        public const string examinationbodypart = "examinationbodypart";//身体部位
        public const string examinationno = "examinationno";//影像号
        public const string examinationApplyDoc = "examinationApplyDoc";//申请医生
        public const string examinationExaminationID = "examinationExaminationID";//检查医生
        public const string examinationDiagDoc = "examinationDiagDoc";//诊断医生
        public const string examinationDate = "examinationDate";//检查日期
        public const string examinationObs = "examinationObs";//检查描述
        public const string examinationTips = "examinationTips";//提示词
        
        public const string reportimage = "reportimage";
        public const string reportimages = "reportimages";
        public const string Examination = "Examination";
        public const string Report = "Report";
        public const string baselineindex = "baselineindex";//红外线位置
        public const string curvedata = "curvedata";//曲线数据
        public const string usmeasures = "usmeasures";//测量数据
        public const string SavedImageRawBM = "rawbm";//原始二维图像
        public const string bmRawLines = "bmRawLines";
        /// <summary>
        /// The identifier Rawimge and its value "Rawimage" are spelled differently, so code must
        /// refer to the identifier exactly as written.
        /// </summary>
        public const string Rawimge = "Rawimage";
        public const string previewimageheight = "previewimageheight";
        public const string previewimagewidth = "previewimagewidth";
        public const string positionX = "positionX";
        public const string positionY = "positionY";
        public const string colordata = "colordata";
        public const string samplestart = "samplestart";
        public const string rawcolor = "rawcolor";
        public const string previewimageindex = "previewimageindex";//预览界面显示的图片在保存图片中的索引
        

        /// <summary>
        /// The keys from pwdata down to wfindex cover spectrum data: image and raw data, audio and
        /// wave samples, line positions and sampling settings such as prf.
        /// </summary>
        public const string pwdata = "pwdata";//频普imagedata
        public const string steerdegree = "steerdegree";//频普扇扫角度
        public const string linepos = "linepos";
        public const string linestart = "linestart";
        public const string lineend = "lineend";
        public const string rawpw = "rawpw";//频谱rawdata
        public const string sampleend = "sampleend";
        public const string samplevolume = "samplevolume";
        public const string angle = "angle";
        public const string focuspos = "focuspos";
        public const string prf = "prf";//频谱PRF
        public const string audiosamplerate = "audiosamplerate";
        public const string pwaudiodata = "pwaudiodata";
        public const string pwwavedata = "pwwavedata";
        public const string pwlinecount = "pwlinecount";
        public const string pwlinelength = "pwlinelength";
        public const string waveprf = "waveprf";
        public const string f0 = "f0";
        public const string wfindex = "wfindex";

        /// <summary>
        /// The color keys come in processed and raw pairs: proceedcolordata/rawcolordata for color
        /// images and proceedpowerdata/rawpowerdata for power images. All of them are separate
        /// strings from colordata and rawcolor above.
        /// </summary>
        public const string colorgain = "colorgain";//彩色增益
        public const string proceedcolordata = "proceedcolordata";//彩色图像
        public const string rawcolordata = "rawcolordata";//彩色rawdata
        public const string proceedpowerdata = "proceedpowerdata";//彩色能量图像
        public const string rawpowerdata = "rawpowerdata";//彩色能量Raw
        public const string transducerindex = "transducerindex";//探头模式
        /// <summary>
        /// Unlike most keys here, this value keeps mixed case, exactly as "isPAEnabled".
        /// </summary>
        public const string isPAEnabled = "isPAEnabled";
    }
}
