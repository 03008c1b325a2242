using System.Linq;
using TorriLin.ImageStructs;
using USModels;

namespace TorriLin.OldUSKit
{
    /// <summary>
    /// A probe as the program knows it: its SSID ("MODEL SERIAL"), serial number, model, the
    /// examination mark its settings are kept under, what it can do, and its stored defaults.
    /// Defaults live in USPreferences under the examination mark, with the keys that
    /// EVRELIOParamsSaveWrapper uses; a changed default is also passed to SaveDriverParmeters.
    /// </summary>
    public class EVRELIOProbe
    {
        public EVRELIOProbe(string ssid) : this(ssid, null)
        {
        }

        public EVRELIOProbe(string ssid, string examinationMark)
        {
            ProbeSSID = ssid;
            ProbeType = string.IsNullOrWhiteSpace(ssid) ? "" : ssid.Split(' ').First();
            ExaminationMark = string.IsNullOrWhiteSpace(examinationMark) ? ProbeType : examinationMark;
            defaultExamination = Preferences.GetString(ExaminationMark + "_EXAM", "");
        }

        public string ProbeSSID { get; set; }
        public string ProbeSN { get; set; }
        /// <summary>
        /// The model, the first word of the SSID unless set otherwise.
        /// </summary>
        public string ProbeType { get; set; }
        public string ExaminationMark { get; set; }
        public string defaultExamination;

        public bool IsEnhanceProbe { get; set; }
        public bool IsColorProbe { get; set; }
        public bool Is5GProbe { get; set; }
        public bool IsLinear { get; set; }

        /// <summary>
        /// The image this probe was made for; its geometry is the probe's imaging parameter.
        /// </summary>
        public EVRELIORawImage EVRELIORawImage { get; set; }

        public EVRELIOSaveDriverParmetersDelegate SaveDriverParmeters { get; set; }

        protected USPreferences Preferences => USPreferences.GetInstance();

        public void MakeProbeSN(string sn)
        {
            ProbeSN = sn;
        }

        private SUSIMAGING_PARAMETER _imagingParameter;
        public SUSIMAGING_PARAMETER imagingParameter
        {
            get
            {
                if (_imagingParameter == null)
                {
                    _imagingParameter = new SUSIMAGING_PARAMETER { RawImage = EVRELIORawImage, SSID = ProbeSSID, isLinear = IsLinear };
                }
                return _imagingParameter;
            }
            set { _imagingParameter = value; }
        }

        /// <summary>
        /// The imaging parameter with the sector angle, sample rate and samples in use of the
        /// image, which was taken at its own zoom.
        /// </summary>
        public virtual SUSIMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            SUSIMAGING_PARAMETER parameter = imagingParameter;
            if (EVRELIORawImage != null)
            {
                parameter.sectorAngle = EVRELIORawImage.SectorAngle;
                parameter.currentSampleRate = EVRELIORawImage.SampleRate;
                parameter.currentUsingSample = EVRELIORawImage.InvolvedSample;
            }
            return parameter;
        }

        public virtual EVRELIOProbe GetCurrentProbe()
        {
            return this;
        }

        public virtual string TransducerMark()
        {
            return ProbeType;
        }

        public virtual bool buildInPAFunction()
        {
            return false;
        }

        public virtual int LineCount()
        {
            return imagingParameter.lineCount;
        }

        public virtual int SampleCount()
        {
            return imagingParameter.sampleCount;
        }

        protected void InvokeExamiantionDelegate(string key, string value)
        {
            SaveDriverParmeters?.Invoke(key, value);
        }

        /// <summary>
        /// Stores a default under ExaminationMark + name; the driver key and value go to
        /// SaveDriverParmeters when the value changes.
        /// </summary>
        protected void SaveDefault(string name, string driverKey, int value, int oldValue)
        {
            if (value != oldValue)
            {
                InvokeExamiantionDelegate(driverKey, value.ToString());
            }
            Preferences.PutInt(ExaminationMark + name, value);
        }

        protected void SaveDefault(string name, string driverKey, bool value, bool oldValue)
        {
            if (value != oldValue)
            {
                InvokeExamiantionDelegate(driverKey, value ? "1" : "0");
            }
            Preferences.PutBoolean(ExaminationMark + name, value);
        }

        public virtual string DefaultExamination(string transMark)
        {
            return defaultExamination;
        }

        public virtual void SetDefaultExamination(string exam, string transMark)
        {
            defaultExamination = exam;
            Preferences.PutString(transMark + "_EXAM", exam);
        }

        public virtual int GetDefaultGain()
        {
            return Preferences.GetInt(ExaminationMark + "_GAIN", 80);
        }

        public virtual void SetDefaultGain(int gain)
        {
            SaveDefault("_GAIN", "gain", gain, GetDefaultGain());
        }

        public virtual int GetDefaultZoom()
        {
            return Preferences.GetInt(ExaminationMark + "_ZOOM", 2);
        }

        public virtual void SetDefaultZoom(int zoom)
        {
            SaveDefault("_ZOOM", "zoom", zoom, GetDefaultZoom());
        }

        public virtual int GetDefaultVGain(int index)
        {
            return Preferences.GetInt(ExaminationMark + "_ENH_VGAIN_" + index, 127);
        }

        public virtual void SetDefaultVGain(int vgain, int index)
        {
            SaveDefault("_ENH_VGAIN_" + index, "ENH_VGAIN_" + index, vgain, GetDefaultVGain(index));
        }
    }
}
