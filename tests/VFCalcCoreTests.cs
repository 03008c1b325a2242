using System;
using FenvoDex.USTools;
using Xunit;

namespace Tests
{
    public class VFCalcCoreTests
    {
        // Speed in rows above the baseline at cycle phase p (period 100): upstroke 10 -> 50 over 20
        // columns, then a fall back to 10 over the diastole.
        private static int Speed(int p) => p < 20 ? 10 + 2 * p : 50 - 40 * (p - 20) / 80;

        [Fact]
        public void CurveImageFindsEnvelopePeaksAndEndDiastole()
        {
            // 400 columns of 128 rows, as the viewers build rev: flow above baseline 64, starting mid-diastole.
            var random = new Random(1);
            byte[] rev = new byte[400 * 128];
            for (int t = 0; t < 400; t++)
                for (int r = 0; r < 128; r++)
                    rev[t * 128 + r] = (byte)(r >= 64 - Speed((t + 50) % 100) && r < 64 ? 170 + random.Next(60) : random.Next(25));
            int[] curve = new int[400], peaks = new int[3], sds = new int[2];

            Assert.Equal(1, VFCalcCore.GetCurveImage(rev, rev.Length, 64, curve, peaks, peaks.Length, sds, sds.Length));
            for (int t = 0; t < 400; t++)
                Assert.InRange(curve[t] - (64 - Speed((t + 50) % 100)), -2, 2);
            // Whole peaks at phase 20; the one at 370 is cut off by the end.
            for (int i = 0; i < 3; i++)
                Assert.InRange(peaks[i], 67 + 100 * i, 73 + 100 * i);
            Assert.Equal(peaks[0], sds[0]);
            Assert.InRange(sds[1], 147, 153);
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
            // Callers take anything but 1 (remove the marks) and false (fallback diameter) as not found.
            var random = new Random(3);
            byte[] noise = new byte[300 * 128];
            for (int i = 0; i < noise.Length; i++) noise[i] = (byte)random.Next(12);
            Assert.Equal(0, VFCalcCore.GetCurveImage(noise, noise.Length, 64, new int[300], new int[3], 3, new int[2], 2));

            byte[] flat = new byte[100 * 100];
            Array.Fill(flat, (byte)90);
            float angle = 0;
            int a = 0, b = 0, c = 0, d = 0;
            Assert.False(VFCalcCore.SetROI(flat, 100, 100, 50, 50, ref angle, ref a, ref b, ref c, ref d));
        }
    }
}
