using System.Runtime.InteropServices;


namespace FenvoDex.USTools
{
	public class VFCalcCore
	{
		/// <summary>
		/// Native curve calculation; array lengths are passed alongside each array because the
		/// native side cannot read a managed array's length.
		/// </summary>
		[DllImport("BloodMeasure.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int GetCurveImage(byte[] rawData, int rawDataLength, int baseLine, int[] curveData, int[] peaks, int peakCount, int[] sds, int sdCount);

		/// <summary>
		/// Results come back through the ref parameters, which are only meaningful when the call
		/// returns true.
		/// </summary>
		[DllImport("BloodMeasure.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		internal static extern bool SetROI(byte[] roi, int sizewidth, int sizeheight, int centerx, int centery, ref float result_angle, ref int result_start_x, ref int result_start_y, ref int result_end_x, ref int result_end_y);
	}
}
