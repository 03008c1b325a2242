// Part of the simulated NewKit probe (see NKMonitor.cs): the needle sensor of the SL-6P, 16
// tri-axis magnetometers, each three single-axis elements. Its readings are computed from the
// earth's field and a magnetised needle (a point dipole) by the sensors' true geometry (the
// SL-6P factory table: mm in the sensor frame, x down toward the skin at x = 14.9, y along the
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
        /// <summary>Per sensor its x, y and z elements' x, y, z (mm).</summary>
        private static readonly double[] Positions =
        {
            0, 0, 0, 0.00112881, 0.581532, 0.0109292, 0.00918734, 0.554177, 0.0601135,
            -0.00144158, -12.0546, -0.345828, -0.00296053, -11.4731, -0.331094, 0.00532208, -11.5007, -0.282106,
            -0.00415436, -24.0919, -0.766152, -0.000578126, -23.5106, -0.746425, 0.00766402, -23.5387, -0.697711,
            -0.000240089, -36.046, -1.24481, 0.00759341, -35.4648, -1.22419, 0.0155823, -35.493, -1.17551,
            11.0359, -36.0796, -1.2717, 11.0432, -35.4984, -1.24878, 11.0511, -35.5269, -1.20019,
            10.9966, -24.0662, -0.832173, 11.0048, -23.485, -0.811618, 11.0129, -23.5133, -0.762963,
            11.0246, -12.049, -0.425638, 11.029, -11.4677, -0.404542, 11.0374, -11.496, -0.355932,
            11.0297, -0.0355088, -0.0863815, 11.0343, 0.546008, -0.0755777, 11.0429, 0.518614, -0.0265114,
            0.0903238, -35.0431, -12.2245, 0.0966571, -35.6246, -12.2323, 0.104949, -35.5975, -12.2815,
            0.073043, -23.0771, -11.9429, 0.0798052, -23.6587, -11.9492, 0.0876955, -23.6316, -11.9985,
            0.0376216, -11.0564, -11.537, 0.0421358, -11.6377, -11.5559, 0.0504677, -11.6097, -11.6046,
            0.0481432, 0.962419, -11.0372, 0.0575996, 0.38113, -11.0549, 0.0655293, 0.409172, -11.1037,
            11.0498, 0.965449, -10.9541, 11.0578, 0.384271, -10.9758, 11.066, 0.412625, -11.0244,
            11.0818, -11.0266, -11.4212, 11.0882, -11.6077, -11.4453, 11.0967, -11.5791, -11.4937,
            11.0977, -23.0305, -11.8317, 11.0969, -23.6118, -11.8503, 11.1056, -23.5838, -11.899,
            11.1169, -34.997, -12.1393, 11.1221, -35.5785, -12.149, 11.1307, -35.5512, -12.1981,
        };

        /// <summary>Per sensor the angles (a, b, c), radians, of its axes Rx(a)·Ry(b)·Rz(c).</summary>
        private static readonly double[] Directions =
        {
            6.93889E-18, -1.38778E-17, 8.67362E-19, 0.00653742, 0.00200484, 0.00459075,
            0.0151672, 0.00601546, -0.00409567, 0.0167287, 0.00495806, -0.0114367,
            0.0206597, 0.00200123, -0.010578, 0.0166724, 0.00819375, -0.0120545,
            0.0175644, 0.0104832, -0.00533084, -0.000102584, 0.014616, -0.00566258,
            3.13617, 0.00963266, -0.00876937, 3.13356, 0.00195621, -0.00965064,
            -3.12781, 0.00871486, -0.00565795, -3.12984, 0.00530884, -0.0142212,
            -3.12302, 0.0088148, -0.0115739, -3.11883, 0.0146673, -0.00877878,
            -3.12846, 0.0105282, 0.00348566, 3.13958, 0.0153691, -0.00662631,
        };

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
