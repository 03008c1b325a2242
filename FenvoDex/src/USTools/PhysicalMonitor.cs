/*
 * Sequential Unicode layout matches the native record: a monitor handle, then a fixed
 * 128-character description buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace FenvoDex.USTools
{
    /// <summary>
    /// PHYSICAL_MONITOR of dxva2.dll.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PhysicalMonitor
    {
        public IntPtr hPhysicalMonitor;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szPhysicalMonitorDescription;
    }
}
