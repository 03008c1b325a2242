namespace USMeasures.Tools
{
    /// <summary>
    /// Curve helpers for the cardiac AI contour.
    /// </summary>
    public static class EMA
    {
        /// <summary>
        /// One coordinate of the uniform cubic B-spline segment over four control points, at u in [0, 1].
        /// </summary>
        public static double GetBSplinePoint(double u, double p0, double p1, double p2, double p3)
        {
            double u2 = u * u;
            double u3 = u2 * u;
            return ((1 - u) * (1 - u) * (1 - u) * p0
                + (3 * u3 - 6 * u2 + 4) * p1
                + (-3 * u3 + 3 * u2 + 3 * u + 1) * p2
                + u3 * p3) / 6;
        }
    }
}
