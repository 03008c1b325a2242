/*
 * Holds one shared calibration state, moving among Unknown through Ready.
 */
namespace USModels.Geomagnetic
{
    internal enum Geomagnetic
    {
        Unknown,
        UpdateGeomagneticFieldSize,
        CalibrateInside,
        CalibrateOutside,
        Ready
    }

    /// <summary>
    /// 校准针数据解析
    /// </summary>
    internal static class IxlaRio
    {
        /// <summary>
        /// Static field that defaults to Unknown.
        /// </summary>
        public static Geomagnetic CurrentState;
    }

}
