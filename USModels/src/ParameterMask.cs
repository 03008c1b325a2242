using System;

namespace USModels
{
    /// <summary>
    /// Signed byte flags per driver parameter group.
    /// </summary>
    public struct ParameterMask
    {
        public sbyte mode;             //B/M/CFM/PDI/PW 共用
        public sbyte PESupport;        //发射声波功率
        public sbyte Freq;              //中心频率
        public sbyte LinePRF;            //线扫重复频率
        public sbyte mIntraMFreq;        //M模式工作频率
        public sbyte cvPRFOffset;
        public sbyte vPRF;            //速度PRF
        public sbyte vGate;           //线性扫描门控
        public sbyte voutlineVel;      //扇形扫描门控
        public sbyte vPolarity;        //速度显示正负
        public sbyte vQitem_num;
        public sbyte PESmooth;         //发射声波平滑
        public sbyte u3_muleval; //灵敏度宏
        // Draw structure
        //以下各项为灰度马率
        public sbyte vTHI_par1;
        public sbyte vTHI_par2;
        public sbyte vTHI_par3;
        public sbyte vTHI_par4;
        public sbyte vTHI_par5;

        public sbyte vDL1;
        public sbyte vDL2;
        public sbyte vQDL1;
        public sbyte vQDL2;
    }
    /// <summary>
    /// 增加按位运算的界面控制参数面具结构体
    /// </summary>
    [Serializable]
    public class UIDriverParameterMask
    {
        #region 控制参数

        /// <summary>
        /// Counts are held in bytes, so each tops out at 255.
        /// </summary>
        private byte _activeCount;
        /**
		*@brief		主动参数数目
		*@note		主动参数数目，目前指基础参数的数目
		*/
        public byte Active
        {
            get { return _activeCount; }
            set
            {
                _activeCount = value;
            }
        }

        private byte _resetHardwareUsedCount;
        /**
		*@brief		复位硬件参数数目
		*@note		复位硬件参数数目，目前部分Ultra-IO参数的数目
		*/
        public byte forceUpdateHardware
        {
            get { return _resetHardwareUsedCount; }
            set
            {
                _resetHardwareUsedCount = value;
            }
        }

        private byte _inActiveCount;
        /**
		*@brief		被动参数数目
		*@note		被动参数数目，目前指探头对应参数的数目
		*/
        public byte InActive
        {
            get { return _inActiveCount; }
            set
            {
                _inActiveCount = value;
            }
        }
        #endregion

        #region 基础参数用值

        /**
		*@brief		使用主动参数的模式Mask
		*@note		不同模式用于计算的参数都可以在这个变量中使用
		*/
        public int u3_DrvControlParamUsedModeFlag;

        /**
		*@brief		灵敏度宏
		*@note		使用主动参数的模式Mask
		*控制灵敏度，耦合增益自动调节
		*/
        public byte u3_muleval;

        /**
		*@brief		PE值相关的偏移值
		*@note		使用主动参数的模式Mask
		*
		*/
        public ushort u3_PE;
        /**
		*@brief		对比度
		*@note		使用主动参数的模式Mask
		* ANBD相关   彩色相关
		*/
        public ushort u2_cbf;

        /**
		*@brief		目前参数作用存疑。
		*@note		使用主动参数的模式Mask	ANBD相关
		*/
        public ushort u3_dynamicrate;

        /**
		*@brief	目前用于频谱调节参数使用
		*@note		频谱多种功能都使用。
		*/
        public ushort u2_vel;

        /**
		*@brief		动态范围
		*@note		X Amplitude in dB
		*/
        public byte u3_dynamicrange;

        /**
		*@brief		M模式下中心频率设定Mask
		*@note		M模式下中心频率设定有两种可能，窄带和宽带
		*通过Flag决定用值。
		*/
        public byte u3_subm;

        /**
		*@brief		多点透射重复频率预留
		*@note		期望可以用来辅助解决PRF超声X1光电时造成的问题。
		*用于预处理放大PRF用值
		*/
        public double u3_prfexcessmod;

        //Draw

        /**
		*@brief		彩色多点透射重复频率
		*@note		彩色多点透射重复频率
		*@example	{0x0f, 0x07, 0x03,   0x02, 0x03},彩色PRF参数AB相同
		*/
        public int[] u2_cvPRF;

        #endregion

    }
}
