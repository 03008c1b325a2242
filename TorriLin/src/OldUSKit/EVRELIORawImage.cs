/*
 * Represents one captured frame: raw bytes, a 256-entry gray table, the probe SSID, and
 * acquisition values such as gain, zoom, line and sample counts, dead region, sector angle, sample
 * rate and frequency. Scan conversion inputs come from two places: GetScanMode and GetGrayMap use
 * the frame's own geometry or MapTable when set, and otherwise ask the probe manual that
 * ProbeManual picks from the first token of the SSID; both cache their result. The SSID setter
 * also derives IsUSB. Subclasses override the Is*Image checks and Frequency, and frames are
 * duplicated either with CopyGeneralParams, which clones the arrays, or Clone, which shares them.
 */
using System.Linq;
using TorriLin.EVRELIOProbeManuals;
using ScanConversion.ScanConversionPackage;
using System;
using USModels;
using System.Text;

namespace TorriLin.OldUSKit
{
    /// <summary>
    /// raw image。记录raw图的生成条件。
    /// 在获取最终USImage时可以使用。
    /// </summary>
    public class EVRELIORawImage
    {
        private bool? _isLinear = null;
        /// <summary>
        /// Reads as true until assigned; the first read stores that default in the backing field,
        /// so afterwards an unassigned image and one set to true cannot be told apart.
        /// </summary>
        public bool IsLinear
        {
            get
            {
                if (null == _isLinear)
                {
                    _isLinear = true;
                }
                return (bool)_isLinear;
            }

            set
            {
                _isLinear = value;
            }
        }

        public object SourceObject { get; set; }

        public bool IsColorProbe { get; set; }

        /// <summary>
        /// Copies acquisition values from this image into the given one, cloning RawData and
        /// MapTable so the two frames can be edited independently; a null array here throws
        /// NullReferenceException. Reading ProbeCap creates this image's probe capture if it had
        /// none, and assigning SSID first recomputes the target's IsUSB. The cached scan mode, gray
        /// map, USParam, SourceObject and dscValues are not carried over, so the target builds its
        /// own.
        /// </summary>
        public void CopyGeneralParams(EVRELIORawImage rawImage)
        {
            rawImage.SSID = SSID;
            rawImage.Gain = Gain;
            rawImage.ProbeCap = ProbeCap;
            rawImage.RawData = (byte[])RawData.Clone();
            rawImage.MapTable = (int[])MapTable.Clone();
            rawImage.TimeCap = TimeCap;
            rawImage.Zoom = Zoom;
            rawImage.NominalDepth = NominalDepth;
            rawImage.LineCount = LineCount;
            rawImage.SampleCount = SampleCount;
            rawImage.InvolvedSample = InvolvedSample;
            rawImage.DeadRegion = DeadRegion;
            rawImage.SectorAngle = SectorAngle;
            rawImage.SampleRate = SampleRate;
            rawImage.Frequency = Frequency;
            rawImage.IsLinear = IsLinear;
            rawImage.IsColorProbe = IsColorProbe;
            rawImage.TransducerIndex = TransducerIndex;
            rawImage.PaEnable = PaEnable;
            rawImage.ExaminationMark = ExaminationMark;
        }

        /// <summary>
        /// probe 的 ssid
        /// </summary>
        private string ssid;
        public string SSID
        {
            get
            {
                return ssid;
            }
            set
            {
                ssid = value;
                // Null or whitespace clears IsUSB. Otherwise the value is split on single spaces
                // and IsUSB is set when a second token of at most seven characters exists: "A
                // B1234567" gives true, "A B12345678" and "A" give false, and "A  B" gives true
                // because the double space yields an empty second token.
                if (string.IsNullOrWhiteSpace(ssid))
                {
                    _isusb = false;
                    return;
                }
                string[] strs = ssid.Split(' ');
                if (strs.Count() >= 2 && strs[1].Length <= 7)
                {
                    _isusb = true;
                }
                else
                {
                    _isusb = false;
                }
            }
        }

        private bool _isusb;
        public bool IsUSB
        {
            get
            {
                return _isusb;
            }
        }
        /// <summary>
        /// transducer index
        /// </summary>
        private int transducerIndex;
        public int TransducerIndex
        {
            get
            {
                return transducerIndex;
            }
            set
            {
                transducerIndex = value;
            }
        }
        private bool paEnable;
        /// <summary>
        /// PA是否打开。
        /// 如果protocol支持，此项可用。如188
        /// </summary>
        public bool PaEnable
        {
            get
            {
                return paEnable;
            }
            set
            {
                paEnable = value;
            }
        }
        /// <summary>
        /// raw image 的灰度图，256个int代表256个灰度。
        /// </summary>
        public int[] MapTable { get; set; }
        public string GetMapTableString()
        {
            StringBuilder sb = new StringBuilder();
            // Writes every entry followed by one space, leaving a trailing space that
            // ParseMaptableFromStr drops through RemoveEmptyEntries; a null MapTable throws.
            foreach (int m in MapTable)
            {
                sb.Append(m.ToString() + " ");
            }

            return sb.ToString();
        }

        public int[] ParseMaptableFromStr(string MTStr)
        {
            string[] mtList = MTStr.Split(new char[] { ' ' },
                System.StringSplitOptions.RemoveEmptyEntries);
            // MapTable is replaced with a fresh 256-entry array: fewer tokens leave the rest at
            // zero, more than 256 throw IndexOutOfRangeException, and a non-integer token makes
            // int.Parse throw with MapTable partly filled.
            MapTable = new int[256];
            for (int i = 0; i < mtList.Length; i++)
            {
                MapTable[i] = int.Parse(mtList[i]);
            }

            return MapTable;
        }

        /// <summary>
        /// raw image 的数据
        /// </summary>
        public byte[] RawData { get; set; }
        /// <summary>
        /// 所有raw image 共用一个探头捕获信息。
        /// </summary>
        private EVRELIOProbe probeCap;
        public EVRELIOProbe ProbeCap
        {
            get
            {
                // Created lazily from the SSID current at first read, so SSID has to be set before
                // anything touches ProbeCap; later SSID changes do not rebuild it.
                if (probeCap == null)
                {
                    probeCap = new EVRELIOProbe(SSID);
                    probeCap.EVRELIORawImage = this;
                }
                return probeCap;
            }
            set
            {
                probeCap = value;
            }
        }
        /// <summary>
        /// 这幅raw image的捕获时间。
        /// </summary>
        public System.DateTime TimeCap;
        /// <summary>
        /// 焦点量度：毫米前的深度。
        /// 每个raw image 都可以设置焦点量度。如此才能生成满足条件的最终USImage
        /// </summary>
        public double NominalDepth { get; set; }
        /// <summary>
        /// 放大比例
        /// </summary>
        public int Zoom { get; set; }
        /// <summary>
        /// 图像的增益。
        /// </summary>
        public int Gain { get; set; }
        /// <summary>
        /// 图像的发射频率
        /// </summary>
        private double currentFrequency = -1;
        public virtual double Frequency
        {
            get
            {
                return currentFrequency;
            }

            set
            {
                currentFrequency = value;
            }
        }

        private SCScanMode CurrentSCScanMode;
        public SCScanMode GetScanMode()
        {
            // Cached after the first non-null result; a null from the probe manual is retried on
            // the next call, and later changes to the geometry fields do not rebuild the cached
            // mode.
            if (null == CurrentSCScanMode)
            {
                // Each field starts at a sentinel (DeadRegion at Double.MaxValue, the rest at -1),
                // so this branch runs only when all six were assigned, and zero counts as
                // assigned. With only LineCount = 128 set, for example, the probe manual supplies
                // the mode.
                if (DeadRegion != System.Double.MaxValue && SectorAngle >= 0 && SampleRate >= 0 &&
                    LineCount >= 0 && SampleCount >= 0 && InvolvedSample >= 0)
                {
                    // 探头的ICD中设置了SampelCount后，传进来的SampleRate视频和ICD中不一致，
                    // 使用ICD中的SamepleRate设置扫描模型。
                    CurrentSCScanMode = SCScanModeFactory.makeScanModeWithDeadRadius(DeadRegion, SectorAngle, SampleRate,
                                                               LineCount, SampleCount, InvolvedSample);

                }
                else
                {
                    CurrentSCScanMode = ProbeManual?.GetScanMode(this);
                }
            }
            return CurrentSCScanMode;
        }

        private SCGrayMap CurrentSCGrayMap;
        public SCGrayMap GetGrayMap()
        {
            // Same caching as GetScanMode: MapTable wins when present, otherwise the probe manual
            // is asked, and a MapTable parsed after the map was built is not picked up.
            if (null == CurrentSCGrayMap)
            {
                if (MapTable != null)
                {
                    CurrentSCGrayMap = new SCGrayMap(MapTable);
                }
                else
                {
                    CurrentSCGrayMap = ProbeManual?.GetGrayMap(this);
                }
            }
            return CurrentSCGrayMap;
        }
        /// <summary>
        /// 图像模式描述
        /// </summary>
        /// <returns></returns>
        public virtual string Description()
        {
            return "Raw Image";
        }

        public virtual bool IsEnhanceImage()
        {
            return false;
        }

        public virtual bool IsColorImage()
        {
            return false;
        }

        public virtual bool IsColorExImage()
        {
            return false;
        }

        public virtual bool IsPowerImage()
        {
            return false;
        }

        public virtual bool IsPowerExImage()
        {
            return false;
        }

        public virtual bool IsPWImage()
        {
            return false;
        }

        public virtual bool IsPWExImage()
        {
            return false;
        }

        public virtual bool IsBMImage()
        {
            return false;
        }

        public virtual bool IsBCDImage()
        {
            return false;
        }

        public virtual bool IsKeyProbe()
        {
            return false;
        }

        private double deadRegion = System.Double.MaxValue;
        public double DeadRegion
        {
            get
            {
                return deadRegion;
            }
            set
            {
                deadRegion = value;
            }
        }

        private double sectorAngle = -1;
        public double SectorAngle
        {
            get
            {
                return sectorAngle;
            }
            set
            {
                sectorAngle = value;
            }
        }

        private double sampleRate = -1;
        public double SampleRate
        {
            get
            {
                return sampleRate;
            }
            set
            {
                sampleRate = value;
            }
        }

        private int involvedSample = -1;
        public int InvolvedSample
        {
            get
            {
                return involvedSample;
            }
            set
            {
                involvedSample = value;
            }
        }

        private int lineCount = -1;
        public int LineCount
        {
            get
            {
                return lineCount;
            }
            set
            {
                lineCount = value;
            }
        }
        private int sampleCount = -1;
        public int SampleCount
        {
            get
            {
                return sampleCount;
            }
            set
            {
                sampleCount = value;
            }
        }


        protected TorriLin.EVRELIOProbeManuals.ISUSProbeManual ProbeManual
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(SSID))
                {
                    // Only the first space-separated token is looked up: for SSID "P1 X" it is
                    // "P1". The NK list is checked before the US list, and an empty SSID or an
                    // unlisted token falls back to the manager's current manual.
                    var productSSID = SSID.Split(' ').First();
                    if (TorriLinConfig.NKSupportProbes.Contains(productSSID))
                    {
                        return NKProbeManual.GetInstance();
                    }
                    else if (TorriLinConfig.USSupportProbes.Contains(productSSID))
                    {
                        return OldProbeManual.GetInstance();
                    }
                }

                return EVRELIOManager.GetInstance(null).EVRELIOProbeManual;
            }
        }

        /// <summary>
        /// Frame header values: AdaptFocus is the PW focus depth in m (-0.001 when none).
        /// </summary>
        public EVRELIORawHeader RawHeader
        {
            // Built on every read rather than cached; a PW-ex focus value of 25 gives AdaptFocus
            // 0.025.
            get { return new EVRELIORawHeader { AdaptFocus = ProbeManual.GetPWExFocusPosition(this) / 1000 }; }
        }

        /// <summary>
        /// Size of the converter the image is shown with (USDSCor.GetDSCRefValues).
        /// </summary>
        public System.Drawing.Size dscValues;

        public EVRELIORawImage Clone()
        {
            // Shallow copy: the clone shares RawData, MapTable, the probe capture (whose back-link
            // still points at this image), the USParam and the cached scan mode and gray map,
            // unlike CopyGeneralParams, which clones the arrays.
            return (EVRELIORawImage)MemberwiseClone();
        }

        //用于operation获取扫查模式、灰度图
        private USParam param = new USParam();

        private bool? oldIsHarmonic = null;
        private ProbeMode? oldMode = null;
        /// <summary>
        /// Returns the same USParam instance on every call, recomputed in place only when mode or
        /// isHarmonic differs from the previous call, so a reference kept by a caller changes when
        /// another mode is requested. The first call always computes because the stored mode starts
        /// null.
        /// </summary>
        public USParam GetUSParam(ProbeMode mode, bool isHarmonic)
        {
            if (mode == oldMode && isHarmonic == oldIsHarmonic)
            {
                return param;
            }
            oldIsHarmonic = isHarmonic;
            oldMode = mode;
            // liver is fixed to false, so only the second value of each choice is used: CPW gives
            // MI 0.6 and TIS 0.1, PW or CW give 0.9 and 1.0, other modes 0.6 and 0.1, and an
            // enhance image with harmonic on gives 0.7 and 0.1.
            var liver = false;
            double mi = 0;
            double tis = 0;
            if (mode == ProbeMode.CPW)
            {
                mi = liver ? 0.3f : 0.6f;
                tis = 0.1f;
            }
            else if (mode == ProbeMode.PW || mode == ProbeMode.CW)
            {
                mi = liver ? 0.7f : 0.9f;
                tis = 1.0f;
            }
            else
            {
                mi = liver ? 0.7f : 0.6f;
                tis = 0.1f;
                if (IsEnhanceImage())
                {
                    if (isHarmonic)
                    {
                        mi = liver ? 0.9f : 0.7f;
                        tis = liver ? 0.2f : 0.1f;
                    }
                }
            }
            param.MI = mi;
            param.TIS = tis;
            param.Version = 1;
            return param;
        }

        private string _examinationMark = null;
        public string ExaminationMark
        {
            get
            {
                return _examinationMark;
            }

            set
            {
                _examinationMark = value;
            }
        }

    }

    public class EVRELIORawHeader
    {
        public double AdaptFocus;
    }
}
