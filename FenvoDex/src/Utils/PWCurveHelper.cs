namespace FenvoDex.Utils
{
    public static class PWCurveHelper
    {
        /// <summary>
        /// Velocity (cm/s) that half the spectrum height stands for in the PW frame drawn last:
        /// the Nyquist velocity c * PRF / (4 * f0 * cos angle).
        /// </summary>
        public static double ResolutionRatio { get; set; }
    }
}
