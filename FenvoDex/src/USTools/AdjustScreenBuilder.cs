/*
 * Chooses a brightness backend for a window: the dxva2 one if its GetBrightness succeeds, else the
 * gdi32 one if its GetBrightness succeeds, else null. The brightness values read while trying each
 * backend are thrown away.
 */
using System;

namespace FenvoDex.USTools
{
    public class AdjustScreenBuilder
    {
        public static bool IsSupportDxva2;
        /// <summary>
        /// 返回实现了IAdjustScreen接口的实体
        /// </summary>
        /// <returns>接口实体</returns>
        public static IAdjustScreen CreateAdjustScreen(IntPtr handle)
        {
            

            AdjustScreenByDxva2 dxva2 = new AdjustScreenByDxva2();
            short minBrightness = 0;
            short currentBrightness = 0;
            short maxBrightness = 0;

            if (dxva2.GetBrightness(handle, ref minBrightness, ref currentBrightness, ref maxBrightness))
            {
                IsSupportDxva2 = true;
                return dxva2;
            }

            // Cleared before the gdi32 attempt, so it is also false when null is returned.
            IsSupportDxva2 = false;
            AdjustScreenByGdi32 gdi32 = new AdjustScreenByGdi32();
            if (gdi32.GetBrightness(handle, ref minBrightness, ref currentBrightness, ref maxBrightness))
            {
                return gdi32;
            }

            return null;
        }
    }
}
