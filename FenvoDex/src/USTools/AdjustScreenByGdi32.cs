/*
 * Changes screen brightness by writing a gamma ramp to the device context of the given window's
 * display, and reads it back from that ramp. SetBrightness clamps the level to 0-100 and fills
 * identical red, green and blue ramps that scale linearly from half to full output; GetBrightness
 * reverses that formula from the top red entry. Each call gets and releases its own device
 * context, and nothing is kept between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace FenvoDex.USTools
{
    /// <summary>
    /// Controls brightness through the display's gamma ramp (0 = half, 100 = normal), for monitors
    /// without DDC/CI.
    /// </summary>
    public class AdjustScreenByGdi32 : IAdjustScreen
    {
        private const Int16 MIN_BRIGHTNESS = 0;
        private const Int16 MAX_BRIGHTNESS = 100;

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern bool SetDeviceGammaRamp(IntPtr hDC, ushort[] lpRamp);

        [DllImport("gdi32.dll")]
        public static extern bool GetDeviceGammaRamp(IntPtr hDC, ushort[] lpRamp);

        internal AdjustScreenByGdi32()
        {}

        public bool SetBrightness(IntPtr handle, Int16 brightness)
        {
            if (handle == IntPtr.Zero)
            {
                return false;
            }
            // Out-of-range levels are clamped, so -5 is taken as 0 and 150 as 100.
            brightness = Math.Max(MIN_BRIGHTNESS, Math.Min(MAX_BRIGHTNESS, brightness));
            // Red, green and blue ramps of 256 entries each.
            ushort[] ramp = new ushort[3 * 256];
            for (int i = 0; i < 256; i++)
            {
                // Entry i scales i * 257 (the full 0-65535 range) by (brightness + 100) / 200: at
                // brightness 0, entry 255 is 65535 * 100 / 200 = 32767; at 100 it is 65535.
                int value = i * 257 * (brightness + MAX_BRIGHTNESS) / (2 * MAX_BRIGHTNESS);
                ramp[i] = ramp[256 + i] = ramp[512 + i] = (ushort)Math.Min(value, ushort.MaxValue);
            }
            IntPtr hdc = GetDC(handle);
            bool result = SetDeviceGammaRamp(hdc, ramp);
            // The context is released whatever SetDeviceGammaRamp returned.
            ReleaseDC(handle, hdc);
            return result;
        }

        public bool GetBrightness(IntPtr handle, ref Int16 minBrightness, ref Int16 currentBrightness, ref Int16 maxBrightness)
        {
            if (handle == IntPtr.Zero)
            {
                return false;
            }
            ushort[] ramp = new ushort[3 * 256];
            IntPtr hdc = GetDC(handle);
            bool result = GetDeviceGammaRamp(hdc, ramp);
            ReleaseDC(handle, hdc);
            if (!result)
            {
                return false;
            }
            minBrightness = MIN_BRIGHTNESS;
            maxBrightness = MAX_BRIGHTNESS;
            // The top entry of the red ramp gives the scale: 255 * 257 is normal brightness. It is
            // rounded, since SetBrightness rounded the entry down.
            currentBrightness = (Int16)Math.Max(MIN_BRIGHTNESS, Math.Min(MAX_BRIGHTNESS, (ramp[255] * 2 * MAX_BRIGHTNESS + 255 * 257 / 2) / (255 * 257) - MAX_BRIGHTNESS));
            return true;
        }
    }
}
