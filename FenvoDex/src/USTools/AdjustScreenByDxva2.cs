/*
 * Reads and sets the brightness of the monitor showing a given window through the Windows monitor
 * configuration functions in dxva2.dll. Both methods take the same path: MonitorFromWindow gives
 * the display monitor, its physical monitors are counted and fetched, and only the first one is
 * read or changed. A zero window handle or an empty physical monitor list makes either method
 * return false.
 */
using System;
using System.Runtime.InteropServices;

namespace FenvoDex.USTools
{
    public class AdjustScreenByDxva2 : IAdjustScreen
    {
        /// <summary>
        /// Flag for MonitorFromWindow so that a window lying on no monitor maps to the primary
        /// monitor instead of to no handle.
        /// </summary>
        private const uint MONITOR_DEFAULTTOPRIMARY = 1;

        [DllImport("dxva2.dll")]
        public static extern bool SetMonitorBrightness(IntPtr hMonitor, Int16 brightness);


        [DllImport("dxva2.dll")]
        public static extern bool GetMonitorBrightness(IntPtr hMonitor, ref Int16 pdwMinimumBrightness, ref Int16 pdwCurrentBrightness, ref Int16 pdwMaximumBrightness);


        // 获取屏幕上的物理监控句柄, 参考<a >http://msdn.microsoft.com/en-us/library/dd692995(v=VS.85).aspx<a>
        [DllImport("dxva2.dll")]
        public static extern bool GetNumberOfPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, ref uint pdwNumberOfPhysicalMonitors);

        // 获取屏幕上的物理监控句柄, 参考<a>http://msdn.microsoft.com/en-us/library/dd692943(v=VS.85).aspx</a>
        [DllImport("dxva2.dll")]
        public static extern bool GetPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, uint dwPhysicalMonitorArraySize, [Out] PhysicalMonitor[] pPhysicalMonitorArray);

        // 参考<a>http://msdn.microsoft.com/en-us/library/dd144936(v=VS.85)</a>
        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow([In] IntPtr hwnd, uint dwFlags);

        /// <summary>
        /// Internal, so only code in this assembly, such as AdjustScreenBuilder, creates instances.
        /// </summary>
        internal AdjustScreenByDxva2()
        {}

        /// <summary>
        /// 设置屏幕亮度
        /// </summary>
        /// <param name="handle">活动窗口句柄</param>
        /// <param name="brightness">亮度参数</param>
        /// <returns>返回设置成功标记</returns>
        public bool SetBrightness(IntPtr handle, Int16 brightness)
        {
            if(handle == IntPtr.Zero)
            {
                return false;
            }
            uint num = 0;
            IntPtr monitor = MonitorFromWindow(handle, MONITOR_DEFAULTTOPRIMARY);           
            GetNumberOfPhysicalMonitorsFromHMONITOR(monitor, ref num);

            // The array is sized by the reported count; if the count call fails, num stays 0, the
            // array is empty and the check below returns false.
            PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[num];
            GetPhysicalMonitorsFromHMONITOR(monitor, num, physicalMonitorArray);

            if(physicalMonitorArray.Length == 0)
            {
                return false;
            }

            // Only the first physical monitor is changed, and the brightness is passed on as
            // given; GetBrightness reports the minimum and maximum it can take.
            return SetMonitorBrightness(physicalMonitorArray[0].hPhysicalMonitor, brightness);
        }      

        /// <summary>
        /// 获取屏幕亮度
        /// </summary>
        /// <param name="handle">活动窗口句柄</param>
        /// <param name="minBrightness">返回最小亮度</param>
        /// <param name="currentBrightness">返回当前亮度</param>
        /// <param name="maxBrightness">返回最大亮度</param>
        /// <returns></returns>
        public bool GetBrightness(IntPtr handle, ref Int16 minBrightness, ref Int16 currentBrightness, ref Int16 maxBrightness)
        {
            if (handle == IntPtr.Zero)
            {
                return false;
            }
            uint num = 0;
            IntPtr monitor = MonitorFromWindow(handle, MONITOR_DEFAULTTOPRIMARY);
            GetNumberOfPhysicalMonitorsFromHMONITOR(monitor, ref num);

            PhysicalMonitor[] physicalMonitorArray = new PhysicalMonitor[num];
            GetPhysicalMonitorsFromHMONITOR(monitor, num, physicalMonitorArray);

            if (physicalMonitorArray.Length == 0)
            {
                return false;
            }

            // The ref values are written only by this native call, so after either early return
            // they still hold what the caller passed in.
            return GetMonitorBrightness(physicalMonitorArray[0].hPhysicalMonitor, ref minBrightness, ref currentBrightness, ref maxBrightness);
        }
    }
}
