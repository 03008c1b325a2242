using System;
using System.Linq;
using FenvoDex.USTools;
using Xunit;

namespace Tests
{
    public class VFCalcCoreTests
    {
        // Peak flow speed in Doppler bins at cycle phase p (period 200 columns): systole at phase 30, 4 bins in diastole.
        private static double Speed(int p) => 4 + 16 * Math.Exp(-Math.Pow((p - 30) / 12.0, 2));

        // A spectrum as the viewers build rev: 128 rows a column, zero speed in row 63, flow toward the
        // probe above it. The speeds across a small gate in the middle of a vessel (parabolic profile)
        // each spread over a Gaussian of 1.5 bins, times speckle, over a noise floor 50 dB down, shown
        // over 60 dB; speed null is no flow.
        private static byte[] Spectrum(int columns, Func<int, double> speed, Random random)
        {
            byte[] rev = new byte[columns * 128];
            for (int t = 0; t < columns; t++)
                for (int r = 0; r < 128; r++)
                {
                    double power = 1e-5;
                    for (double a = -0.2; speed != null && a <= 0.2; a += 0.02)
                        power += 0.02 * Math.Exp(-Math.Pow(63 - r - speed(t) * (1 - a * a), 2) / 4.5);
                    double db = 10 * Math.Log10(power * -Math.Log(1 - random.NextDouble()));
                    rev[t * 128 + r] = (byte)Math.Clamp(255 * (1 + db / 60), 0, 255);
                }
            return rev;
        }

        [Fact]
        public void CurveImageFollowsEnvelopeAndFindsPeaksAndEndDiastole()
        {
            // 700 columns starting mid-diastole; the visible spectrum reaches about 4 bins past the fastest flow.
            byte[] rev = Spectrum(700, t => Speed((t + 100) % 200), new Random(1));
            int[] curve = new int[700], peaks = new int[3], sds = new int[2];

            Assert.Equal(1, VFCalcCore.GetCurveImage(rev, rev.Length, 64, curve, peaks, peaks.Length, sds, sds.Length));
            double[] error = Enumerable.Range(0, 700).Select(t => 64 - curve[t] - Speed((t + 100) % 200)).ToArray();
            Assert.All(error, e => Assert.InRange(e, -2, 2));
            Assert.InRange(error.Average(), -0.5, 0.5);
            // Whole peaks at phase 30: columns 130, 330, 530.
            for (int i = 0; i < 3; i++)
                Assert.InRange(peaks[i], 127 + 200 * i, 133 + 200 * i);
            // End-diastole in the first cycle's diastole (from column 155 to the second upstroke), at its 4 bins.
            Assert.Equal(peaks[0], sds[0]);
            Assert.InRange(sds[1], 155, 310);
            Assert.InRange(64 - curve[sds[1]], 3, 5);
        }

        [Fact]
        public void RoiFindsWallsAndAngleOfVessel()
        {
            // 200 x 200 region: a 40 px dark lumen along a line at 20 degrees (down to the right)
            // through (100, 100), 6 px bright walls, speckled tissue beyond.
            var random = new Random(2);
            double angle = 20 * Math.PI / 180;
            byte[] roi = new byte[200 * 200];
            for (int y = 0; y < 200; y++)
                for (int x = 0; x < 200; x++)
                {
                    double off = Math.Abs(-(x - 100) * Math.Sin(angle) + (y - 100) * Math.Cos(angle));
                    roi[y * 200 + x] = (byte)(off < 20 ? 5 + random.Next(15) : off < 26 ? 220 : 100 + random.Next(50));
                }
            float found = 0;
            int x1 = 0, y1 = 0, x2 = 0, y2 = 0;

            Assert.True(VFCalcCore.SetROI(roi, 200, 200, 100, 100, ref found, ref x1, ref y1, ref x2, ref y2));
            Assert.InRange(found, angle - 0.04, angle + 0.04);
            // Ends on the normal through the centre, 20 px up and down it.
            Assert.InRange(x1, 104, 110);
            Assert.InRange(y1, 79, 84);
            Assert.InRange(x2, 90, 96);
            Assert.InRange(y2, 116, 121);
        }

        [Fact]
        public void FeaturelessInputsAreNotFound()
        {
            // Callers take anything but 1 (remove the marks) and false (fallback diameter) as not found:
            // a PW gate off the vessel hears only noise.
            byte[] noise = Spectrum(300, null, new Random(3));
            Assert.Equal(0, VFCalcCore.GetCurveImage(noise, noise.Length, 64, new int[300], new int[3], 3, new int[2], 2));

            byte[] flat = new byte[100 * 100];
            Array.Fill(flat, (byte)90);
            float angle = 0;
            int a = 0, b = 0, c = 0, d = 0;
            Assert.False(VFCalcCore.SetROI(flat, 100, 100, 50, 50, ref angle, ref a, ref b, ref c, ref d));
        }
    }
}
