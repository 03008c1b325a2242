/*
 * Transducer settings for XML serialization: a CW frequency int and the double
 * u3_overrateexcessmod, each a field-backed property tagged DriveParam.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace USModels
{
	/// <summary>
	/// 超音波驱动参数基本结构，由用户类派生出来，扩充。
	/// </summary>
	[Description("探头参数"), Serializable]
	public class TransducerParameters : BasdeParams
	{

		/// <summary>
		/// Element names equal the private field names, so renaming the public property leaves the
		/// XML format unchanged.
		/// </summary>
		private int _u3_CWCF;
		/**
		*@brief CW调节频率 目前底层控制无效
		*@note CW调节频率 目前底层控制无效
		*		
		*/
		[XmlElement(ElementName = "_u3_CWCF")]
		[DriveParam()]
		public int u3_CWCF
		{
			get { return _u3_CWCF; }
			set
			{
				_u3_CWCF = value;
			}
		}


		private double _u3_overrateexcessmod;
		/**
* @brief		超采样预留
* @note		期望可以作为压缩动态范围的基础
*/
		[XmlElement(ElementName = "_u3_overrateexcessmod")]
		[DriveParam()]
		public double u3_overrateexcessmod
		{
			get { return _u3_overrateexcessmod; }
			set
			{
				_u3_overrateexcessmod = value;
			}
		}
	}
}
