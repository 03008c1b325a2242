/*
 * Holds string keys, grouped by the comment headings into image info, patient, examination,
 * measurement, PW and color sections, so that callers share one spelling of each key. Every member
 * is static, so no instance is needed. All but two are const, and the compiler copies their values
 * into any assembly that uses them. The two get-only static properties are read at run time
 * instead.
 */
using System;

namespace FenvoDex.SaveImagesToLocal
{
    public class DataManagerConstStrings
    {
        /// <summary>
        /// The constructor does nothing; an instance carries no state of its own.
        /// </summary>
        public DataManagerConstStrings()
		{
        }

        /// 关于Info
        public const string FileInfo = "FileInfo";
        public const string Version = "Version";
        public const string LeftImage = "LeftImage";
        public const string RightImage = "RightImage";
        public const string SSID = "ssid";
        public const string imagedata = "imagedata";
        public const string MapTable = "maptable"; //如果是数组则逗号分隔 二进制文件：图像显示矩阵
        /// <summary>
        /// Only the codes 1, 2 and 3 are described; any other stored number has no meaning given
        /// here.
        /// </summary>
        public const string SavedImageIsLinear = "islinear";//：UInt16   01：1 表示数据是线阵，2 表示数据是凸阵，3 表示数据是相控阵
        public const string SavedImageProbeName = "probename";//：字符串类型           探头名称
        public const string SavedImageZoom = "zoom";//：UInt16                  探头放大倍率
        public const string SavedImageNominalDepth = "nominaldepth";//：Double            图像标称深度
        public const string SavedImageFrequency = "frequency";//：Double               图像频率
        public const string SavedImageEnhanceLevel = "enhance";//：UInt16             图像增强等级
        /// <summary>
        /// The gain is kept within 0 to 100 inclusive, so a stored 100 is full gain and 0 is none.
        /// </summary>
        public const string SavedImageGain = "gain";//：UInt16               图像整体增益[0，100]
        public const string SavedImageFocusPos = "focuspos";//int              图像焦点位置
        public const string SavedImageDynamic = "dynamic";//：UInt16            图像动态范围
        public const string SavedImageHarmonic = "harmonic";//：double           图像谐波系数
        public const string SavedImageTime = "time";//：System.DateTime 图像创建时间
        /// <summary>
        /// The constant name says probe type, but the value written is "imagetype"; readers must
        /// match the value, not the name.
        /// </summary>
        public const string SavedImageProbeType = "imagetype";//：2D(0),D(1),PW(2),Auto(3),AutoInFreeze(4),CFM(5),CPW(6),CDP(7),M(8);
        public const string interpolatecolordata = "interpolatecolordata";//插值优化彩色数据
        /// <summary>
        /// This value, "probetype", is not the same as the current key "imagetype", so both strings
        /// can identify the same setting.
        /// </summary>
        public const string Old_SavedImageProbeType = "probetype";

        ///关于患者基本信息
        public const string Patient = "Patient";
        public const string patientname = "patientname";
        public const string patientgender = "patientgender";// : int
        public const string patientage = "patientage";
        public const string patientbirthady = "patientbirthady";
        public const string patientidno = "patientidno";
        public const string patientid = "patientid";
        /// <summary>
        /// The value "dicomstudyinstanceuuid" is longer than the constant name, so searching the
        /// stored text for the name alone will not find it.
        /// </summary>
        public const string dicomuuid = "dicomstudyinstanceuuid";//扫描同一患者时是同一个dicomStudyInstanceUID。

        ///关于检查信息
        public const string examinationpatientname = "examinationpatientname";
        public const string examinationpatientgender = "examinationpatientgender";// : int
        public const string examinationpatientage = "examinationpatientage";
        public const string examinationpatientidno = "examinationpatientidno";
        public const string examinationmodality = "examinationmodality";// : int
        public const string examinationbodypart = "examinationbodypart";// : int
        public const string examinationno = "examinationno";
        public const string examinationApplyDoc = "examinationApplyDoc";// : string 申请医师
        public const string examinationExaminationID = "examinationExaminationID";// : UInt16 检查ID
        public const string examinationDiagDoc = "examinationDiagDoc";// : string检查执行人

        public const string examinationDate = "examinationDate";
        public const string examinationObs = "examinationObs"; //：string诊断意见/诊断报告
        public const string examinationTips = "examinationTips";//：string注意事项
        public const string reportimage = "reportimage";

        public const string reportimages = "reportimages";
        public const string Examination = "Examination";
        public const string Report = "Report";
        /// <summary>
        /// This and the next member are get-only static properties rather than const, so their
        /// values cannot be used where C# requires a compile-time constant, such as a switch case
        /// label or an attribute argument.
        /// </summary>
        public static string NeedleLocationData { get; } = "needlelocationdata";
        public static string MagneticSensorData { get; } = "magneticsensordata";

        ///关于测量
        public const string baselineindex = "baselineindex";
        public const string curvedata = "curvedata";
        public const string usmeasures = "usmeasures";

        public const string SavedImageRawBM = "rawbm";
        public const string bmRawLines = "bmRawLines";
        /// <summary>
        /// The value is "Rawimage" with a capital R, which differs from the constant's own
        /// spelling.
        /// </summary>
        public const string Rawimge = "Rawimage";
        public const string previewimageheight = "previewimageheight";
        public const string previewimagewidth = "previewimagewidth";
        public const string positionX = "positionX";
        public const string positionY = "positionY";
        public const string areaIndex = "areaIndex";
        public const string colordata = "colordata";
        public const string samplestart = "samplestart";
        public const string rawcolor = "rawcolor";
        public const string previewimageindex = "previewimageindex";


        public const string pwdata = "pwdata";
        public const string steerdegree = "steerdegree";
        public const string linepos = "linepos";
        public const string linestart = "linestart";
        public const string lineend = "lineend";
        public const string rawpw = "rawpw";  //:原始 PW 回波数据数组
        public const string sampleend = "sampleend";
        public const string samplevolume = "samplevolume";
        public const string angle = "angle";  //:人体组织方向的校正角度
        /// <summary>
        /// The name has capitals, but the stored text is all lower case.
        /// </summary>
        public const string volumeInMM = "volumeinmm";
        /// <summary>
        /// The value "focuspos" is the same as SavedImageFocusPos, so a lookup by this string
        /// cannot tell the two constants apart.
        /// </summary>
        public const string focuspos = "focuspos";

        public const string prf = "prf";
        public const string audiosamplerate = "audiosamplerate"; //音频采样速率

        public const string pwaudiodata = "pwaudiodata";
        public const string pwwavedata = "pwwavedata";
        public const string pwlinecount = "pwlinecount";
        public const string pwlinelength = "pwlinelength";
        public const string waveprf = "waveprf";
        public const string f0 = "f0";
        public const string wfindex = "wfindex";

        ///关于彩色图像单帧的保存
        public const string colorgain = "colorgain";
        public const string proceedcolordata = "proceedcolordata"; //: 经过优化处理的彩色数据数组!
        public const string rawcolordata = "rawcolordata";          //: 彩色数据原始数组，作为参考比对使用。
        public const string proceedpowerdata = "proceedpowerdata"; //: 经过优化处理的彩色数据数组!
        public const string rawpowerdata = "rawpowerdata";          //: 彩色数据原始数组，作为参考比对使用。
        public const string transducerindex = "transducerindex";
        /// <summary>
        /// Unlike most keys here, this value keeps its mixed case.
        /// </summary>
        public const string isPAEnabled = "isPAEnabled";
        public const string deadradius = "deadradius";
        public const string scanangle = "scanangle";
        public const string samplerate = "samplerate";
        public const string linecount = "linecount";
        public const string samplecount = "samplecount";
        public const string involvedsample = "involvedsample";
    }
}
