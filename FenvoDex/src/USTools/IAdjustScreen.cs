/*
 * Brightness control for a window's screen: both methods take its handle and return success.
 */
using System;

namespace FenvoDex.USTools
{
    /// <summary>
    /// 屏幕亮度调节接口
    /// </summary>
    public interface IAdjustScreen
    {
        bool SetBrightness(IntPtr handle, Int16 brightness);

        bool GetBrightness(IntPtr handle, ref Int16 minBrightness, ref Int16 currentBrightness, ref Int16 maxBrightness);
    }
}
