/*
 * Holds probe-level values: a pulse offset, dynamic range, PRF reserve, average PRF, colour-energy
 * settings, a focus point, a velocity value, a trace offset and display polarity. Every property
 * is a plain get/set with no checks, persisted by XmlSerializer under its element name.
 * BasicDriverParamsList writes only BasicDriverParameters, so these values change only through
 * their setters or by loading.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace USModels
{
    /// <summary>
    /// 使用建议：探头参数下较常用的参数
    /// 超音波驱动参数基本结构，由用户类派生出来，扩充。
    /// 组、彩色、频谱三种模式下的相关参数
    /// 彩色 - PE PRF QREF REJT omega
    /// 组 - 聚焦
    /// 频谱 - 分辨率 轨迹指数
    /// </summary>
    [Description("探头参数"), Serializable]
    public class ConstTransducerParameters : BasdeParams
    {
        /// <summary>
        /// Probe-level constants, serialised under the same element names the driver files use.
        /// </summary>
        private int _u3_pe;
        /**
		*@brief 发射声功时的偏移量，影响血流发射阀值
		*@note 部分探头使用，多普勒一类探头无用
		*		
		*/
        [XmlElement(ElementName = "_u3_pe")]
        [DriveParam()]
        public int U3_PE
        {
            get { return _u3_pe; }
            set
            {
                _u3_pe = value;
            }
        }



        /// <summary>
        /// _u3_dynamicrange and _u3_prfexcessmod are doubles, unlike the int fields around them, so
        /// they keep fractional values such as 0.5.
        /// </summary>
        private double _u3_dynamicrange;
        /**
* @brief		动态范围
* @note		期望可以作为压缩动态范围的基础
*/
        [XmlElement(ElementName = "_u3_dynamicrange")]
        [DriveParam()]
        [DisplayName("动态范围")]
        public double U3_DynamicRange
        {
            get { return _u3_dynamicrange; }
            set
            {
                _u3_dynamicrange = value;
            }
        }

        /// <summary>
        /// The property is U3_PPRFExcessMod while the key is "_u3_prfexcessmod"; stored files
        /// depend on the key alone.
        /// </summary>
        private double _u3_prfexcessmod;
        /**
* @brief		重复频率预留
*/
        [XmlElement(ElementName = "_u3_prfexcessmod")]
        [DriveParam()]
        public double U3_PPRFExcessMod
        {
            get { return _u3_prfexcessmod; }
            set
            {
                _u3_prfexcessmod = value;
            }
        }

        private int _u3_avprf;
        [XmlElement(ElementName = "_u3_avprf")]
        [DriveParam()]
        public int U3_AvPRF
        {
            get { return _u3_avprf; }
            set
            {
                _u3_avprf = value;
            }
        }

      
        #region 彩色能量
        /// <summary>
        /// These five share their keys and labels with the colour entries of BasicDriverParameters,
        /// but each object holds its own copy.
        /// </summary>
        private int _pe0;
        [XmlElement(ElementName = "_pe0")]
        [DriveParam]
        [DisplayName("大小")]
        public int PE0
        {
            get => _pe0;
            set => _pe0 = value;
        }
        private int _prf0;
        [XmlElement(ElementName = "_prf0")]
        [DriveParam]
        [DisplayName("重复频率")]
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

        private int _midfocp;
        [XmlElement(ElementName = "_midfocp")]
        [DriveParam()]
        public int MidFocP
        {
            get { return _midfocp; }
            set
            {
                _midfocp = value;
            }
        }
        private int _u2_vel;

        [XmlElement(ElementName = "_u2_vel")]
        [DriveParam()]
        public int U2_Vel
        {
            get { return _u2_vel; }
            set
            {
                _u2_vel = value;
            }
        }

        
        /// <summary>
        /// The property name starts with a lower-case u3 while the key omits it; XML uses the key.
        /// </summary>
        private int _trackingdatasvoffsetdb;
        [XmlElement(ElementName = "_trackingdatasvoffsetdb")]
        [DriveParam()]
        [DisplayName("轨迹指数表")]
        public int u3_trackingdatasvoffsetdb
        {
            get { return _trackingdatasvoffsetdb; }
            set
            {
                _trackingdatasvoffsetdb = value;
            }
        }
 

        /// <summary>
        /// Same key and display name as BasicDriverParameters.DopplerPolarity, but held separately
        /// in this class.
        /// </summary>
        private int _doppolarity;
        [XmlElement(ElementName = "_doppolarity")]
        [DriveParam]
        [DisplayName("显示极性")]
        public int DopplerPolarity
        {
            get => _doppolarity;
            set => _doppolarity=value;
        }
    }
}
