/*
 * Declares the operations a caller can run against one probe: connection and link queries, line
 * and sample counts, gain, focus, dynamic range, zoom, harmonic and enhance settings, the BC and
 * BD parameter groups with their PRF, steer, volume and sample positions, mode switches, Wi-Fi
 * channel choice, acoustic power, and reading and calibration of the geomagnetic sensor. The
 * interface holds no state and fixes no order of calls; each implementation decides both, and only
 * names, argument types and return shapes are fixed here.
 */
using System.Collections.Generic;
using USModels;
using USModels.Geomagnetic;

namespace TorriLin.AbstractOperation
{
    public interface IOperateProbe
    {
        int BdAngle { get; set; }
        bool IsConnected { get; }
        /// <summary>
        /// Nullable, so a caller has to handle a third state besides true and false rather than
        /// treating the value as a plain flag.
        /// </summary>
        bool? IsUSB { get; }
        int LineCount { get; }
        int SampleCount { get; }
        /// <summary>
        /// Most settings appear in up to three forms: a Set taking an explicit value with a
        /// matching Get, Increse and Decrese step methods, and a Change method with no argument
        /// whose next value is left entirely to the implementation.
        /// </summary>
        int GetGain();
        int getAcousticalPower();
        void DecreseZoom();
        void IncreseZoom();
        void SetWifiChannel(int channel);
        List<int> GetSupportWiFiChannels();
        int GetTransducerIndex();
        string GetTransducerMark();
        List<(string, bool)> GetTransducerMarks();
        string GetProbeType();
        int GetBDGain();
        void SetBDGain(int bdgain);
        void IncreseBdGain();
        void DecreseBdGain();
        void SetBCGain(int bcGain);
        void IncreseBcGain();
        void DecreseBcGain();
        void SetBDFocusPos(int focuspos);
        void SetBCFocusPos(int focuspos);
        void SetCompound(bool compound);
        void SetFocusPos(int focuspos);
        int GetFocusPos();
        void ChangeFocus();
        void SetBDDynamicRange(int bddr);
        int GetDynamicRange();
        void SetDynamicRange(int dr);
        void ChangeDynamic();
        /// <summary>
        /// Several settings have a matching availability query (dynamic range, harmonic, BD and BC
        /// PRF, BD volume, denoise, depth, focus, steer, WF), which callers can check before
        /// offering the setting.
        /// </summary>
        bool IsDynamicAvailable();
        List<byte> GetVGains();
        byte GetVGain(int index);
        void SetHarmonic(bool newHarmonic);
        void ChangeHarmonic();
        void SetGain(int newgain);
        /// <summary>
        /// Unlike the void Increse and Decrese methods, these gain steps return an int to the
        /// caller.
        /// </summary>
        int IncGain();
        int DecGain();
        void ToggleLive();
        void TogglePA();
        void EnablePA(bool enablepa);
        void SetBDPRFIndex(int bdprf);
        int GetBDPRFIndex();
        bool HarmonicAvailable();
        void ChangeBDPRF();
        void ChangeBDAngle();
        void setTransducerIndex(int transducerIndex);
        void setImageUnit(List<int> transducerIndex);
        void ChangeEnhanceLevel();
        int GetEnhanceLevel();
        void SetEnhanceLevel(int enhLevel);
        bool IsLive();
        void ChangeZoom();
        int GetZoom();
        void SetZoom(int zoom);
        int GetBCLineStart();
        int GetBCLineEnd();
        int GetBCStartPoint();
        int GetBDStartPoint();
        int GetBDLinePos();
        int GetBDVolume();
        int GetBDVolumeIndex();
        void SetBDVolumeIndex(int volumeIndex);
        void ChangeExBDVolumeIndex();
        bool BDVolumeAvailable();
        void SetBDSample(int bdstartpoint, int bdvolumeindex);
        int SetBDLinePos(int linePos);
        void SetBDAngle(int angle);
        (int, int) SetBDStartPoint(int startPos);
        int GetBCVolume();
        (int, int, int, int) SetColorRectangle(float lineStart, float lineEnd, float sampleStart, float sampleEnd, bool isMoving);
        void SetColor_Mode();
        void SetDriverMode(ProbeMode newmode);
        void SetPDI_Mode();
        void SetPW_Mode();
        void SetBDSteerIndex(int steerindex);
        void ChangePwexSteer();
        void SetPwexSteer(int steerIndex, int nextSteerIndex);
        int GetBCSteerIndex();
        void SetBCSteerIndex(int steerIndex);
        void ChangeColorexSteer();
        void SetColorexSteerIndex(int steerIndex, int nextSteerIndex);
        bool BCPRFAvailable();
        void SetBCPRFIndex(int prf);
        int GetBCPRFIndex();
        int GetBCPRFLevel();
        void ChangeBCPRF();
        int GetBCWFLevelCount();
        int GetBCWFIndex();
        /// <summary>
        /// Nullable return, so callers must cope with no value being available.
        /// </summary>
        double? GetBCF0();
        void SetBCWFIndex(int newBcWF);
        void ChangeWF();
        void SetVGain(int value, int index);
        void SetBMLineIndex(int lineIndex);
        int GetBDPRFLevel();
        bool BDPRFAvailable();
        int GetBCSteerLevel();
        int GetBDSteerLevel();
        int GetBCMaxLineCount();
        int GetBCMinLineCount();
        int GetBcMaxVolume();
        int GetZoomIndex();
        bool DenoiseAvailable();
        bool DepthAvailable();
        bool FocusAvailable();
        bool BDSteerAvailable();
        bool BCSteerAvailable();
        double? GetBDF0();
        bool WFAvailable();
        void SetBCDarkPassFilter(bool enable, int gate);
        void SetBCSimplify(bool enable);
        void SetAcousticalPower(int acousticalPower);
        void EnableMagRead(bool enable);
        bool MagReadState();
        void SetMagCalibrationData(byte[] calibrationData);
        NKMagCalibrationDataModel GetCalibrationDataFromDevice();
        void SetBiopsyEnhance(bool biopsy, double angle, double position);
        void SetControlTransIndex(int index);
    }
}
