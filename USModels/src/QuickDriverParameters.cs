/*
 * Quick-adjust Doppler settings for XML serialization: each public property wraps a private field
 * and carries DriveParam and an explicit element name.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace USModels
{
	/// <summary>
	/// 超音波驱动参数基本结构，由用户类派生出来，扩充。
	///  快速参数便于用户观察下列参数arr，参考PW
	/// </summary>
	[Description("快速参数"), Serializable]
	public class QuickDriverParameters :BasdeParams
	{

		private long _sv_cor_cos;
		/*
		 *@brief	DAP角度
		 *@note	如果没有多普勒模块，可以考虑由彩色模式进行使用
		 */
		[XmlElement(ElementName = "_sv_cor_cos")]
		[DriveParam()]
		public long u3_dopangle
		{
			get { return _sv_cor_cos; }
			set
			{
				_sv_cor_cos = value;
			}
		}

		private int _dopGain;
		[XmlElement(ElementName = "_dopGain")]
		[DriveParam()]
		public int u3_dopgain
		{
			get { return _dopGain; }
			set
			{
				_dopGain = value;
			}
		}

		private int _pwoffset;
		/// <summary>
		/// The XML element is named _outlineVel rather than after the property, so stored files use
		/// that name, and a different ElementName would not match existing files.
		/// </summary>
		[XmlElement(ElementName = "_outlineVel")]
		[DriveParam()]
		public int u3_pwoffset
		{
			get { return _pwoffset; }
			set
			{
				_pwoffset = value;
			}
		}

		private int _doppolarity;
		[XmlElement(ElementName = "_doppolarity")]
		[DriveParam()]
		public int u3_doppolarity
		{
			get { return _doppolarity; }
			set
			{
				_doppolarity = value;
			}
		}

	}



}
