/*
 * Checks two numeric routines against data built from known answers. The first test makes raw
 * three-axis samples from a known symmetric matrix and offset over points spread on a sphere. It
 * expects CalInsideParam to return that offset and the scaled inverse matrix, and checks its
 * return codes for input that is too short or that fits no ellipsoid. The second test places 16
 * three-axis sensors in two layers and adds an earth field and a dipole's field to their readings.
 * It calibrates on the earth frames alone, then expects GetNeedleLocation to find both ends and
 * the strength of the dipole.
 */
using System;
using System.Linq;
using IxlaRio;
using Xunit;

namespace Tests
{
    [Collection("NKIxlaRio")]
    public class NeedleMathTests
    {
        [Fact]
        public void InsideFitRecoversHardAndSoftIron()
        {
            // raw = S·B + b for a 500-count field turned about; S symmetric, so K = S⁻¹ scaled so the field reads FieldLength.
            double[,] s = { { 1.10, 0.05, 0.02 }, { 0.05, 0.95, -0.03 }, { 0.02, -0.03, 1.02 } };
            double[] b = { 120, -80, 300 };
            const int count = 200;
            double[] raw = new double[count * 3];
            for (int n = 0; n < count; n++)
            {
                // Each z lies evenly between 1 - 1/count and -(1 - 1/count), and r is the radius
                // of the sphere's circle at that height. For n = 0, z = 0.995 and r is about
                // 0.0999. phi grows by a fixed 2.39996 rad each step, so the points spread around
                // the axis as well as along it.
                double z = 1 - (2 * n + 1.0) / count, r = Math.Sqrt(1 - z * z), phi = n * 2.39996;
                double[] field = { 500 * r * Math.Cos(phi), 500 * r * Math.Sin(phi), 500 * z };
                for (int i = 0; i < 3; i++)
                {
                    // Row i of s times the field, plus b[i]. This is the distortion the fit has to
                    // undo.
                    raw[3 * n + i] = b[i] + s[i, 0] * field[0] + s[i, 1] * field[1] + s[i, 2] * field[2];
                }
            }
            // The layout read back below is three offsets followed by the nine matrix entries, row
            // by row.
            double[] result = new double[12];
            Assert.Equal(1, CalInsideParameterDLL.CalInsideParam(count, raw, result));

            var inverse = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfArray(s).Inverse();
            // Scaling by FieldLength / 500 makes the corrected 500-count field read FieldLength.
            inverse *= CalInsideParameterDLL.FieldLength / 500;
            for (int i = 0; i < 3; i++) { Assert.Equal(b[i], result[i], 6); }
            // i / 3 and i % 3 walk the matrix row by row, so result[7] (i = 4) is checked against
            // inverse[1, 1].
            for (int i = 0; i < 9; i++) { Assert.Equal(inverse[i / 3, i % 3], result[3 + i], 6); }

            // An array of count values holds only a third of the count * 3 that the samples need,
            // and the call returns -1.
            Assert.Equal(-1, CalInsideParameterDLL.CalInsideParam(count, new double[count], result));
            // Samples on no ellipsoid: all alike, or on a circle.
            Assert.Equal(0, CalInsideParameterDLL.CalInsideParam(count, Enumerable.Repeat(b, count).SelectMany(v => v).ToArray(), result));
            // Every point has z = 40 and radius 500. With a step of 0.1 rad, the 200 points go
            // round the circle a little over three times.
            double[] circle = Enumerable.Range(0, count).SelectMany(n => new[] { 500 * Math.Cos(n * 0.1), 500 * Math.Sin(n * 0.1), 40.0 }).ToArray();
            Assert.Equal(0, CalInsideParameterDLL.CalInsideParam(count, circle, result));
        }

        [Fact]
        public void NeedleLocationFindsTipOfComputedDipole()
        {
            // Two layers (z 0 and -11, the lower one turned by pi about x) of 2 x 4 sensors, 11 x 12 mm apart.
            double[] positions = new double[144], directions = new double[48], inside = new double[192];
            double[] gains = { 1.05, 0.97, 0.98 };
            for (int s = 0; s < 16; s++)
            {
                double flip = s < 8 ? 1 : -1;
                for (int i = 0; i < 3; i++)
                {
                    // x is 11 for sensors 4–7 and 12–15 (s / 4 % 2). For s = 5: y = -12 and z = 0.
                    // Axes 1 and 2 of a sensor sit 0.58 off in y, on the other side in the lower
                    // layer.
                    positions[9 * s + 3 * i] = 11 * (s / 4 % 2);
                    positions[9 * s + 3 * i + 1] = -12 * (s % 4) + (i > 0 ? 0.58 * flip : 0);
                    positions[9 * s + 3 * i + 2] = s < 8 ? 0 : -11;
                    // Each sensor has 12 values: offsets at 0–2, then a 3 x 3 matrix at 3–11 whose
                    // diagonal (3, 7, 11) holds the gains. For s = 0 the offsets are 100, 60 and
                    // 20.
                    inside[12 * s + i] = 100 + 10 * s - 40 * i;
                    inside[12 * s + 3 + 4 * i] = gains[i];
                }
                // Three angles per sensor. Only the first one is set, to pi for the lower eight.
                directions[3 * s] = s < 8 ? 0 : Math.PI;
            }

            // Magnet at p, moment m (tail to tip); earth field e; B = (3(m.r)r/|r|^2 - m)/|r|^3, read in sensor axes.
            double[] p = { 30, -20, -6 }, m = { 0.6 * 3e6, -0.48 * 3e6, 0.64 * 3e6 }, e = { 150, -200, 350 };
            double[] earthRaw = new double[48], needleRaw = new double[48];
            for (int k = 0; k < 48; k++)
            {
                int s = k / 3, i = k % 3;
                double[] r = Enumerable.Range(0, 3).Select(j => positions[9 * s + 3 * i + j] - p[j]).ToArray();
                // mr is 3(m·r)/|r|², so (mr * r[i] - m[i]) / |r|³ below is component i of the
                // dipole field.
                double d2 = r.Sum(v => v * v), mr = 3 * (m[0] * r[0] + m[1] * r[1] + m[2] * r[2]) / d2;
                // A turn of pi about x negates y and z, so the lower sensors read those two axes
                // with the opposite sign.
                double axis = s >= 8 && i > 0 ? -1 : 1;
                // The field is divided by the gain and then offset, so subtracting the offset and
                // applying the gain diagonal gives back e[i].
                earthRaw[k] = axis * e[i] / gains[i] + inside[12 * s + i];
                needleRaw[k] = earthRaw[k] + axis * (mr * r[i] - m[i]) / (d2 * Math.Sqrt(d2)) / gains[i];
            }

            CalculateNeedleDLL.SetCalibrationParams(inside, positions, directions);
            // The same still earth frame is fed once for each calibration slot.
            for (int n = 0; n < NKIxlaRio.MaxCalibrationCount; n++)
            {
                CalculateNeedleDLL.SensorCalibrationData(ref earthRaw);
            }
            CalculateNeedleDLL.SetLocationParam(1, 50, 2, 10, 41, 27, 35, 0.1, 2, 2, -1, -1);
            double[] result = new double[8], sensorRes = new double[48];
            Assert.Equal(1, CalculateNeedleDLL.GetNeedleLocation(ref needleRaw, ref result, ref sensorRes));

            // m / 3e6 is (0.6, -0.48, 0.64), which has length 1 (0.36 + 0.2304 + 0.4096).
            double[] axisUnit = m.Select(v => v / 3e6).ToArray();
            for (int j = 0; j < 3; j++)
            {
                // The first point is expected 2 units along the moment from p, and the second 48
                // units back along it.
                Assert.Equal(p[j] + 2 * axisUnit[j], result[j], 3);
                Assert.Equal(p[j] - 48 * axisUnit[j], result[3 + j], 3);
            }
            // result[6] should equal |m| = 3e6, and result[7] should be near zero for this
            // noiseless field.
            Assert.Equal(1, result[6] / 3e6, 4);
            Assert.True(result[7] < 1e-6);
        }
    }
}
