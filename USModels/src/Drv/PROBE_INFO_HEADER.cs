using System;
using System.Runtime.InteropServices;

namespace USModels.Drv
{
	/// <summary>
	/// Probe file header: version words, type and record count.
	/// </summary>
	public class PROBE_INFO_HEADER
	{

		/*
		 *	File version (X.yy, 11.10형식)
		 */
		[MarshalAs(UnmanagedType.I4, SizeConst = 4)]
		public Int32[] version;            /* character  4      */
		/*
		 *	File type
		 */
		public Int32 type;                   /* character  1      */
		   /*
		 *	The number of data (record count)
		 */
		public Int32 cDOMAIN;                  /* unsigned   2      */
	};
}
