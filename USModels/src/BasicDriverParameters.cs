/*
 * Holds driver settings for the spectrum, dot-line, CC, colour, blood-flow, PDI, Doppler,
 * colour-energy and B-mode regions as plain fields behind properties, on top of the usage counts
 * kept by BasdeParams. No setter checks range or sign, so any int is stored as given (any long for
 * CrossX). XmlSerializer writes and reads each persisted property under its XmlElement name.
 * PDITGCNegative is excluded from XML and travels through PDITGCNegativeStored instead.
 * BasicDriverParamsList clones an instance and writes into the first clone by property name, so
 * the property names here must match the strings in its switch. PDITGCNegative is the only setter
 * with a side effect: it moves PDITGC along with it.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using USModels.Drv;

namespace USModels
{
    /// <summary>
    /// 使用建议：基础参数下较常用参数
    /// 超音波驱动参数基本结构，由用户类派生出来，扩充。
    /// </summary>
    [Description("基础参数"), Serializable]
    public class BasicDriverParameters : BasdeParams
    {
        /// <summary>
        /// Default usage counts for the base parameter set: one active, five inactive, one hardware
        /// reset.
        /// </summary>
        public BasicDriverParameters()
        {
            // XmlSerializer builds objects through a public parameterless constructor, so these
            // counts remain for any count the loaded data does not set.
            ActiveUsedCount = 1;
            InActiveUsedCount = 5;
            ResetHardwareUsedCount = 1;
        }

        #region 频谱

        /// <summary>
        /// The XML key happens to repeat the field name. Renaming the field alone leaves stored
        /// files readable; changing ElementName does not.
        /// </summary>
        private int _wfmxpos;

        /// <summary>
        /// The XML element names are the stored keys; renaming one breaks loading of existing
        /// files.
        /// </summary>
        [XmlElement(ElementName = "_wfmxpos")]
        [DriveParam]
        [DisplayName("左移")]
        public int WfmxPos
        {
            get => _wfmxpos;
            set => _wfmxpos = value;
        }

        /// <summary>
        /// This shares its display name with u3_trackingdatasvoffsetdb in
        /// ConstTransducerParameters, but it is a separate value stored under a different key.
        /// </summary>
        private int _traceind;
        [XmlElement(ElementName = "_traceind")]
        [DriveParam]
        [DisplayName("轨迹指数表")]
        public int TraceIndex
        {
            get => _traceind;
            set => _traceind = value;
        }
        #endregion

        #region 点线

        /// <summary>
        /// CrossX is the only long in this class. BasicDriverParamsList converts it with
        /// Convert.ToInt64, so values beyond the int range survive a name-based update.
        /// </summary>
        private long _crossx;
        /// <summary>
        /// There is no DisplayName here, so a property grid labels this entry CrossX.
        /// </summary>
        [XmlElement(ElementName = "_crossx")]
        [DriveParam]
        public long CrossX
        {
            get => _crossx;
            set => _crossx = value;
        }
        /// <summary>
        /// This is an int, unlike CrossX, so name-based updates beyond the int range throw instead
        /// of being stored.
        /// </summary>
        private int _crossy;
        [XmlElement(ElementName = "_crossy")]
        [DriveParam]
        [DisplayName("Y偏移")]
        public int CrossY
        {
            get => _crossy;
            set => _crossy = value;
        }
        #endregion

        #region CC设置
        /// <summary>
        /// The value is stored as given; nothing here limits it to a grey-scale range.
        /// </summary>
        private int _uswpccvalue;
        [XmlElement(ElementName = "_uswpccvalue")]
        [DriveParam]
        [DisplayName("菜单灰度值")]
        public int UswpCCvalue
        {
            get => _uswpccvalue;
            set => _uswpccvalue = value;
        }

        /// <summary>
        /// The MIDDLE dynamic-range value is a plain int with no link to the other CC value.
        /// </summary>
        private int _middleccvalue;
        [XmlElement(ElementName = "_middleccvalue")]
        [DriveParam]
        [DisplayName("动态范围(MIDDLE)")]
        public int MiddleCCvalue
        {
            get => _middleccvalue;
            set => _middleccvalue = value;
        }
        #endregion
        #region 彩色
        /// <summary>
        /// PE0, PRF0, QREF0, REJT0 and RhochNow use the same XML keys as the like-named properties
        /// of ConstTransducerParameters. Each object still holds its own fields, so setting one
        /// does not change the other.
        /// </summary>
        private int _pe0;
        [XmlElement(ElementName = "_pe0")]
        [DriveParam]
        [DisplayName("大小/PE")]
        public int PE0
        {
            get => _pe0;
            set => _pe0 = value;
        }
        private int _prf0;
        [XmlElement(ElementName = "_prf0")]
        [DriveParam]
        [DisplayName("重复频率/PRF")]
        public int PRF0
        {
            get => _prf0;
            set => _prf0 = value;
        }
        private int _qref0;
        [XmlElement(ElementName = "_qref0")]
        [DriveParam]
        [DisplayName("灵敏度")]
        public int QREF0
        {
            get => _qref0;
            set => _qref0 = value;
        }
        private int _rejt0;
        [XmlElement(ElementName = "_rejt0")]
        [DriveParam]
        [DisplayName("彩色抑制")]
        public int REJT0
        {
            get => _rejt0;
            set => _rejt0 = value;
        }

        private int _rhochNow;
        [XmlElement(ElementName = "_rhochNow")]
        [DriveParam]
        [DisplayName("Rho数值")]
        public int RhochNow
        {
            get => _rhochNow;
            set => _rhochNow = value;
        }
        #endregion

        #region 血流

        /// <summary>
        /// The key is "_vela" although the property is PWCurrentVela. Files hold the key, while
        /// name-based updates use the string "PWCurrentVela".
        /// </summary>
        private int _vela;
        [XmlElement(ElementName = "_vela")]
        [DriveParam]
        [DisplayName("灵敏度")]
        public int PWCurrentVela
        {
            get => _vela;
            set => _vela = value;
        }

        /// <summary>
        /// Shares the display name "PRF值" with PDIAvPRF; the two are separate values.
        /// </summary>
        private int _prflevel;
        [XmlElement(ElementName = "_prflevel")]
        [DriveParam]
        [DisplayName("PRF值")]
        public int PWPrfLevel
        {
            get => _prflevel;
            set => _prflevel = value;
        }
        private int _pgthrd;
        [XmlElement(ElementName = "_pgthrd")]
        [DriveParam]
        [DisplayName("PG值")]
        public int PWPgThrd
        {
            get => _pgthrd;
            set => _pgthrd = value;
        }
        private int _pggain;
        [XmlElement(ElementName = "_pggain")]
        [DriveParam]
        [DisplayName("PG")]
        public int PWPgGain
        {
            get => _pggain;
            set => _pggain = value;
        }


        /// <summary>
        /// The blood-flow wall level is independent of WallFilterStrength and WallBlewable in the
        /// Doppler region.
        /// </summary>
        private int _walllevel;
        [XmlElement(ElementName = "_walllevel")]
        [DriveParam]
        [DisplayName("壁滤波")]
        public int PWWallLevel
        {
            get => _walllevel;
            set => _walllevel = value;
        }
        #endregion

        #region PDI设置
        /// <summary>
        /// Carries the same DriveParam flags as DopplerGatetx: doProcess and doAddOne set,
        /// doMultValue cleared.
        /// </summary>
        private int _pdigatetx;
        [XmlElement(ElementName = "_pdigatetx")]
        [DriveParam(doProcess = true, doAddOne = true, doMultValue = false)]
        [NeedProcessDelta]
        public int PDIGatetx
        {
            get => _pdigatetx;
            set => _pdigatetx = value;
        }
        /// <summary>
        /// Besides direct writes, this changes by the difference whenever PDITGCNegative is set.
        /// </summary>
        private int _pditgc;
        [XmlElement(ElementName = "_pditgc")]
        [DriveParam(doProcess = true)]
        [NeedProcessDelta]
        public int PDITGC
        {
            get => _pditgc;
            set => _pditgc = value;
        }

        /// <summary>
        /// Starts empty. Name-based updates copy into the array at its current length, so it must
        /// be sized before values arrive.
        /// </summary>
        protected int[] _pditgc_v = new int[0];
        /// <summary>
        /// With XmlElement on an array, each entry is written as its own _pditgcEX element with no
        /// wrapper. Loading builds an array with one slot per element, and that length sets how
        /// many entries later name-based updates copy.
        /// </summary>
        [XmlElement(ElementName = "_pditgcEX")]
        [DriveParam(doProcess = true)]
        [NeedProcessDelta]
        public int[] PDITGC_V
        {
            get => _pditgc_v;
            set => _pditgc_v = value;
        }



        /// <summary>
        /// Shared by PDITGCNegative and PDITGCNegativeStored; only writes through PDITGCNegative
        /// move PDITGC.
        /// </summary>
        private int _pditgcnegative;
        [XmlIgnore]
        [DriveParam]
        [DisplayName("肝脾模式")]
        public int PDITGCNegative
        {
            get => _pditgcnegative;
            // Changing this value shifts PDITGC by the old value minus the new one, so the two
            // stay linked.
            set
            {
                // For example, with the field at 2 and PDITGC at 10, setting 5 gives d1 = -3 and
                // PDITGC becomes 7; setting 2 again restores 10.
                int d1 = _pditgcnegative - value;
                // PDITGC is shifted before the new value is stored, so d1 uses the old value.
                // Storing first would make d1 always zero.
                PDITGC += d1;
                _pditgcnegative = value;
            }
        }

        /// <summary>
        /// Stored form of PDITGCNegative. The saved PDITGC already includes this value, so loading
        /// sets the field directly without shifting PDITGC.
        /// </summary>
        [XmlElement(ElementName = "_pditgcnegative")]
        [Browsable(false)]
        public int PDITGCNegativeStored
        {
            get => _pditgcnegative;
            set => _pditgcnegative = value;
        }
        /// <summary>
        /// Despite the 肝脾 label shared with PDITGCNegative, this setter has no side effects.
        /// </summary>
        private int _pdigain;
        [XmlElement(ElementName = "_pdigain")]
        [DriveParam]
        [DisplayName("肝脾数值")]
        public int PDIGain
        {
            get => _pdigain;
            set => _pdigain = value;
        }


        /// <summary>
        /// Focus destination for PDI. It is a single int, separate from the PDIFocuspoint array.
        /// </summary>
        private int _pdifocdest;
        [XmlElement(ElementName = "_pdifocdest")]
        [DriveParam(doProcess = true)]
        [NeedProcessDelta]
        public int PDIFocdest
        {
            get => _pdifocdest;
            set => _pdifocdest = value;
        }

        /// <summary>
        /// Unlike its neighbours, this has no DriveParam attribute, only NeedProcessDelta. It
        /// starts empty, so name-based JSON updates copy nothing until it has a length, for example
        /// from loading.
        /// </summary>
        private int[] _pdifocuspoint = new int[0];
        [XmlElement(ElementName = "_pdifocuspointEX")]
        [NeedProcessDelta]
        public int[] PDIFocuspoint
        {
            get => _pdifocuspoint;
            set => _pdifocuspoint = value;
        }


        /**		@brief	FOCUS GATE大小。		*/
        private int _u3_pdifocsize;
        /// <summary>
        /// The key is "_pdifocsize" while the field is _u3_pdifocsize; files depend only on the
        /// key.
        /// </summary>
        [XmlElement(ElementName = "_pdifocsize")]
        [DriveParam]
        [DisplayName("焦点大小")]
        public int PDIFocsize
        {
            get => _u3_pdifocsize;
            set => _u3_pdifocsize = value;
        }

        /// <summary>
        /// Only doAddOne is set here, the same flags as DopplerPRF.
        /// </summary>
        private int _pdifprf;
        [XmlElement(ElementName = "_pdifprf")]
        [DriveParam(doAddOne = true)]
        [NeedProcessDelta]
        public int PDIFPRF
        {
            get => _pdifprf;
            set => _pdifprf = value;
        }

        /// <summary>
        /// Same flags as DopplerCFmod in the Doppler region.
        /// </summary>
        private int _pdicfmod;
        [XmlElement(ElementName = "_pdicfmod")]
        [DriveParam(doProcess = true)]
        [NeedProcessDelta]
        public int PDICFmod
        {
            get => _pdicfmod;
            set => _pdicfmod = value;
        }

        /// <summary>
        /// The averaged PRF is separate from PDIFPRF and is stored without processing flags.
        /// </summary>
        private int _pdiavprf;
        [XmlElement(ElementName = "_pdiavprf")]
        [DriveParam]
        [DisplayName("PRF值")]
        public int PDIAvPRF
        {
            get => _pdiavprf;
            set => _pdiavprf = value;
        }
        private int _pdiqref;
        [XmlElement(ElementName = "_pdiqref")]
        [DriveParam]
        [DisplayName("灵敏度")]
        public int PDIQref
        {
            get => _pdiqref;
            set => _pdiqref = value;
        }
        /// <summary>
        /// Shares the display name "细节抑制" with DopplerRejt.
        /// </summary>
        private int _pdirejt;
        [XmlElement(ElementName = "_pdirejt")]
        [DriveParam]
        [DisplayName("细节抑制")]
        public int PDIRejt
        {
            get => _pdirejt;
            set => _pdirejt = value;
        }
        //彩色透明度 彩色粒子调优
        private int _smoothing = 0;
        /// <summary>
        /// SmoothingMethod, WallBlewable and WallFilterStrength are keyed by names without the
        /// leading underscore, unlike the fields around them.
        /// </summary>
        [XmlElement(ElementName = "SmoothingMethod")]
        [DriveParam(doProcess = true)]
        public int SmoothingMethod
        {
            get => _smoothing;
            set => _smoothing = value;
        }

        #endregion

        #region Doppler
        /// <summary>
        /// Same flag set as PDIGatetx.
        /// </summary>
        private int _dopgatetx;
        [XmlElement(ElementName = "_dopgatetx")]
        [DriveParam(doProcess = true, doAddOne = true, doMultValue = false)]
        [NeedProcessDelta]
        public int DopplerGatetx
        {
            get => _dopgatetx;
            set => _dopgatetx = value;
        }

        /// <summary>
        /// DopplerTGC and DopplerTGC_V mirror PDITGC and PDITGC_V, but no negative offset is linked
        /// to this value.
        /// </summary>
        private int _dopTGC;
        [XmlElement(ElementName = "_dopTGC")]
        [DriveParam(doProcess = true)]
        [NeedProcessDelta]
        public int DopplerTGC
        {
            get => _dopTGC;
            set => _dopTGC = value;
        }
        /// <summary>
        /// Written as one _dopTGCEX element per entry. It is empty until loaded or replaced, and
        /// JSON updates fill at most its current length.
        /// </summary>
        private int[] _dopTGC_V = new int[0];
        [XmlElement(ElementName = "_dopTGCEX")]
        [DriveParam(doProcess = true)]
        [NeedProcessDelta]
        public int[] DopplerTGC_V
        {
            get => _dopTGC_V;
            set => _dopTGC_V = value;
        }
        private int _dopgain;
        [XmlElement(ElementName = "_dopgain")]
        [DriveParam]
        [DisplayName("增益")]
        public int DopplerDopGain
        {
            get => _dopgain;
            set => _dopgain = value;
        }

        /// <summary>
        /// Single focus destination, separate from the DopplerFocuspoint array.
        /// </summary>
        private int _dopfocdest;
        [XmlElement(ElementName = "_dopfocdest")]
        [DriveParam(doProcess = true)]
        [NeedProcessDelta]
        public int DopplerFocdest
        {
            get => _dopfocdest;
            set => _dopfocdest = value;
        }
        /// <summary>
        /// Like PDIFocuspoint, it has no DriveParam and starts empty, so name-based updates write
        /// nothing into it until it has a length.
        /// </summary>
        private int[] _dopfocuspoint = new int[0];
        [XmlElement(ElementName = "_dopfocuspointEX")]
        [NeedProcessDelta]
        public int[] DopplerFocuspoint
        {
            get => _dopfocuspoint;
            set => _dopfocuspoint = value;
        }

        /**		@brief	PRF。		*/
        private int _u3_dopavprf;
        /// <summary>
        /// The key is "_dopavprf", not the field name _u3_dopavprf.
        /// </summary>
        [XmlElement(ElementName = "_dopavprf")]
        [DriveParam]
        [DisplayName("重复频率")]
        public int DopplerAvPRF
        {
            get => _u3_dopavprf;
            set => _u3_dopavprf = value;
        }

        /**		@brief	FOCUS GATE大小。		*/
        private int _u3_dopfocsize;
        /// <summary>
        /// The key is "_dopfocsize", not the field name _u3_dopfocsize.
        /// </summary>
        [XmlElement(ElementName = "_dopfocsize")]
        [DriveParam]
        [DisplayName("焦点大小")]
        public int DopplerFocsize
        {
            get => _u3_dopfocsize;
            set => _u3_dopfocsize = value;
        }

        /// <summary>
        /// Has DriveParam with default flags plus NeedProcessDelta, and no DisplayName.
        /// </summary>
        private int _dopsvprf;
        [XmlElement(ElementName = "_dopsvprf")]
        [DriveParam]
        [NeedProcessDelta]
        public int DopplerSVPRF
        {
            get => _dopsvprf;
            set => _dopsvprf = value;
        }

        private int _dopprf;
        [XmlElement(ElementName = "_dopprf")]
        [DriveParam(doAddOne = true)]
        [NeedProcessDelta]
        public int DopplerPRF
        {
            get => _dopprf;
            set => _dopprf = value;
        }

        private int _dopcfmod;
        [XmlElement(ElementName = "_dopcfmod")]
        [DriveParam(doProcess = true)]
        [NeedProcessDelta]
        public int DopplerCFmod
        {
            get => _dopcfmod;
            set => _dopcfmod = value;
        }

        /// <summary>
        /// ConstTransducerParameters also stores a DopplerPolarity under "_doppolarity", but each
        /// object keeps its own value.
        /// </summary>
        private int _doppolarity;
        [XmlElement(ElementName = "_doppolarity")]
        [DriveParam]
        [DisplayName("显示极性")]
        public int DopplerPolarity
        {
            get { return _doppolarity; }
            set
            {
                _doppolarity = value;
            }
        }


        /// <summary>
        /// The angle is any int; no degree range is enforced here.
        /// </summary>
        private int _dopangle;
        [XmlElement(ElementName = "_dopangle")]
        [DriveParam]
        [DisplayName("角度")]
        public int DopplerAngle
        {
            get => _dopangle;
            set => _dopangle = value;
        }
        private int _dopsvsv;
        [XmlElement(ElementName = "_dopsvsv")]
        [DriveParam]
        [DisplayName("取样次数")]
        public int DopplerSVSV
        {
            get => _dopsvsv;
            set => _dopsvsv = value;
        }
        private int _dopbsf;
        [XmlElement(ElementName = "_dopbsf")]
        [DriveParam]
        [DisplayName("超声波频率")]
        public int DopplerBSF
        {
            get => _dopbsf;
            set => _dopbsf = value;
        }

        private int _dopqref;
        [XmlElement(ElementName = "_dopqref")]
        [DriveParam]
        [DisplayName("灵敏度")]
        public int DopplerQref
        {
            get => _dopqref;
            set => _dopqref = value;
        }
        private int _doprejt;
        [XmlElement(ElementName = "_doprejt")]
        [DriveParam]
        [DisplayName("细节抑制")]
        public int DopplerRejt
        {
            get => _doprejt;
            set => _doprejt = value;
        }
        /// <summary>
        /// Neither wall entry has a DisplayName, so a property grid shows the property names.
        /// </summary>
        private int _wallble;
        [XmlElement(ElementName = "WallBlewable")]
        [DriveParam]
        public int WallBlewable
        {
            get => _wallble;
            set => _wallble = value;
        }
        private int _wallstrength;
        [XmlElement(ElementName = "WallFilterStrength")]
        [DriveParam]
        public int WallFilterStrength
        {
            get => _wallstrength;
            set => _wallstrength = value;
        }
        #endregion

        #region 彩色能量
        /// <summary>
        /// This is the only value in the colour-energy region.
        /// </summary>
        private int _cd_cc_power;
        [XmlElement(ElementName = "_cd_cc_power")]
        [DriveParam]
        [DisplayName("对比度")]
        public int CD_CC_Power
        {
            get => _cd_cc_power;
            set => _cd_cc_power = value;
        }
        #endregion


        #region B 模式


        /// <summary>
        /// PWRHBStartX and PWRHBStartY are the last two entries that the name-based switch sets.
        /// </summary>
        private int _pwrhbstartx;
        [XmlElement(ElementName = "_pwrhbstartx")]
        [DriveParam]
        [DisplayName("平均值")]
        public int PWRHBStartX
        {
            get => _pwrhbstartx;
            set => _pwrhbstartx = value;
        }

        /// <summary>
        /// Stored without checks, like its X counterpart.
        /// </summary>
        private int _pwrhbstarty;
        [XmlElement(ElementName = "_pwrhbstarty")]
        [DriveParam]
        [DisplayName("垂直值")]
        public int PWRHBStartY
        {
            get => _pwrhbstarty;
            set => _pwrhbstarty = value;
        }

        #endregion

    }
}
