// Part of the simulated NewKit probe (see NKMonitor.cs): the needle sensor of the SL-6P, 16
// tri-axis magnetometers, each three single-axis elements. Its readings are computed from the
// earth's field and a magnetised needle (a point dipole) by the sensors' true geometry (the
// SL-6P factory table, IxlaRio's: mm in the sensor frame, x down toward the skin at x = 14.9, y along the
// array, the image plane at z = -5.2) and each sensor's own hard and soft iron (made up, mild).
// The simulated hand repeats a 40 s cycle from the connection: 0-10 s the probe is held still
// with no needle near (for the earth-field calibration); 10-20 s it is turned round in the hand,
// still with no needle (the field sweeps over all directions, for the sensors' own calibration);
// 20-40 s it is held still and a needle goes in in the image plane from the left edge at 30
// degrees, its tip reaching 25 mm deep after 10 s and coming back out by 20 s.
using System;

namespace NewKit.NewKit
{
    internal static class NKNeedleSensor
    {
        /// <summary>
        /// Per sensor its x, y and z elements' x, y, z (mm), and the angles (a, b, c), radians, of its
        /// axes Rx(a)·Ry(b)·Rz(c): the SL-6P factory table that the outside calibration writes.
        /// </summary>
        private static readonly double[] Positions = IxlaRio.CalOutsideParameterDLL.BuiltInPositions, Directions = IxlaRio.CalOutsideParameterDLL.BuiltInRotations;

        /// <summary>The earth's field in the sensor frame while the probe is held still, counts.</summary>
        private static readonly double[] Earth = { 120, 200, -330 };
        /// <summary>The needle's magnetic moment, counts·mm³ (about 200 counts at 30 mm).</summary>
        private const double Moment = 3e6;
        /// <summary>The dipole's distance behind the needle tip, mm.</summary>
        private const double TipToMagnet = 1.1;

        /// <summary>
        /// needle_data for a time (seconds since connection): per sensor its x, y, z reading, each
        /// as an int32, little-endian, of four times the reading (the app divides by 4).
        /// </summary>
        internal static byte[] NeedleData(double seconds)
        {
            double t = seconds % 40;
            double[] earth = Earth, magnet = null, moment = null;
            if (t >= 10 && t < 20)
            {
                // Turned round: the field's direction spirals from pole to pole.
                double u = (t - 10) / 10, polar = Math.PI * u, azimuth = 16 * Math.PI * u;
                earth = new[] { 400 * Math.Sin(polar) * Math.Cos(azimuth), 400 * Math.Sin(polar) * Math.Sin(azimuth), 400 * Math.Cos(polar) };
            }
            else if (t >= 20)
            {
                // In the image (mm from the left edge across, depth down) the needle enters at
                // (-8, 0) heading (cos 30, sin 30); its tip is length mm along.
                double length = 30 - 20 * Math.Cos(2 * Math.PI * (t - 20) / 20), along = Math.Cos(Math.PI / 6), down = Math.Sin(Math.PI / 6);
                double across = -8 + (length - TipToMagnet) * along, depth = (length - TipToMagnet) * down;
                magnet = new[] { 14.9 + depth, 1.5 - across, -5.2 };
                moment = new[] { Moment * down, -Moment * along, 0 };
            }

            var data = new byte[192];
            for (int s = 0; s < 16; s++)
            {
                double[,] r = Rotation(Directions[3 * s], Directions[3 * s + 1], Directions[3 * s + 2]);
                // True field along each element's axis (column i of R), earth plus needle.
                var field = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    double[] b = (double[])earth.Clone();
                    if (magnet != null)
                    {
                        double x = Positions[9 * s + 3 * i] - magnet[0], y = Positions[9 * s + 3 * i + 1] - magnet[1], z = Positions[9 * s + 3 * i + 2] - magnet[2];
                        double d2 = x * x + y * y + z * z, d3 = d2 * Math.Sqrt(d2);
                        double mr = 3 * (moment[0] * x + moment[1] * y + moment[2] * z) / d2;
                        b[0] += (mr * x - moment[0]) / d3;
                        b[1] += (mr * y - moment[1]) / d3;
                        b[2] += (mr * z - moment[2]) / d3;
                    }
                    field[i] = r[0, i] * b[0] + r[1, i] * b[1] + r[2, i] * b[2];
                }
                // Soft iron (a symmetric matrix near identity) and hard iron (an offset) of this sensor.
                for (int row = 0; row < 3; row++)
                {
                    double reading = 40 * Math.Sin(0.9 * s + 2 * row);
                    for (int col = 0; col < 3; col++)
                        reading += (row == col ? 1 + 0.03 * Math.Sin(1.7 * s + row) : 0.02 * Math.Cos(2.3 * s + row + col)) * field[col];
                    int value = (int)Math.Round(4 * reading);
                    for (int k = 0; k < 4; k++)
                        data[12 * s + 4 * row + k] = (byte)(value >> (8 * k));
                }
            }
            return data;
        }

        private static double[,] Rotation(double a, double b, double c)
        {
            double ca = Math.Cos(a), sa = Math.Sin(a), cb = Math.Cos(b), sb = Math.Sin(b), cc = Math.Cos(c), sc = Math.Sin(c);
            return new double[,]
            {
                { cb * cc, -cb * sc, sb },
                { sa * sb * cc + ca * sc, -sa * sb * sc + ca * cc, -sa * cb },
                { -ca * sb * cc + sa * sc, ca * sb * sc + sa * cc, ca * cb },
            };
        }
    }
}
