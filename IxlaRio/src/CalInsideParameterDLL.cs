using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace IxlaRio
{
    /// <summary>
    /// Static holder and the inside-parameter maths (formerly the maker's native library); every member
    /// is shared process-wide.
    /// </summary>
    public class CalInsideParameterDLL
    {
        public static List<List<int>> SensorParams { get; set; } = new List<List<int>>();

        /// <summary>
        /// Stood for the native library's own "main", a whole program whose inputs the code does not
        /// show; nothing calls it, so it does nothing and returns -1.
        /// </summary>
        public static int CalInsideParameter()
        {
            return -1;
        }

        /// <summary>
        /// The length, in counts, that every sensor's K gives the field it was turned about in, so
        /// that the 16 sensors read in one unit whatever their own gains.
        /// </summary>
        public const double FieldLength = 400;

        /// <summary>
        /// Reads DataNum x,y,z samples of one sensor turned about in a steady field and fits the
        /// ellipsoid they lie on (hard and soft iron). result[0..2] = offset b, result[3..11] = K
        /// (3×3 row-major, diagonal at 3, 7, 11) so that K·(raw − b) has the length FieldLength for
        /// every turn: K is the symmetric root of the ellipsoid's matrix times FieldLength.
        /// Returns 1; -1 for fewer than 9 samples or arrays too short; 0 when the samples lie on no
        /// ellipsoid (all alike, or in one plane, as on a circle). result is written only on 1.
        /// Safe to call from several threads at once.
        /// </summary>
        public static int CalInsideParam(int DataNum, double[] Sensor, double[] result)
        {
            if (DataNum < 9 || Sensor.Length < DataNum * 3 || result.Length < 12) { return -1; }
            // Centred and scaled first so the quadric fit stays well conditioned with raw counts.
            Vector<double> mean = Vector<double>.Build.Dense(3, k => Enumerable.Range(0, DataNum).Average(n => Sensor[3 * n + k]));
            double scale = Math.Sqrt(Enumerable.Range(0, DataNum * 3).Average(i => Math.Pow(Sensor[i] - mean[i % 3], 2)));
            if (!(scale > 0)) { return 0; }
            // a·x² + b·y² + c·z² + 2d·xy + 2e·xz + 2f·yz + 2g·x + 2h·y + 2i·z = 1
            Matrix<double> design = Matrix<double>.Build.Dense(DataNum, 9, (n, j) =>
            {
                double x = (Sensor[3 * n] - mean[0]) / scale, y = (Sensor[3 * n + 1] - mean[1]) / scale, z = (Sensor[3 * n + 2] - mean[2]) / scale;
                return new[] { x * x, y * y, z * z, 2 * x * y, 2 * x * z, 2 * y * z, 2 * x, 2 * y, 2 * z }[j];
            });
            Svd<double> svd = design.Svd();
            if (svd.Rank < 9) { return 0; }
            Vector<double> q = svd.Solve(Vector<double>.Build.Dense(DataNum, 1.0));
            Matrix<double> quadric = Matrix<double>.Build.DenseOfArray(new double[,] { { q[0], q[3], q[4] }, { q[3], q[1], q[5] }, { q[4], q[5], q[2] } });
            Vector<double> centre = -quadric.Solve(q.SubVector(6, 3));
            // (u − centre)ᵀ·quadric·(u − centre) = 1 + centreᵀ·quadric·centre
            Evd<double> evd = (quadric / (1 + centre * (quadric * centre))).Evd(Symmetricity.Symmetric);
            if (evd.EigenValues.Any(v => !(v.Real > 0))) { return 0; }
            Matrix<double> root = evd.EigenVectors * Matrix<double>.Build.DiagonalOfDiagonalArray(evd.EigenValues.Select(v => Math.Sqrt(v.Real)).ToArray()) * evd.EigenVectors.Transpose();
            root *= FieldLength / scale;

            Vector<double> offset = mean + centre * scale;
            for (int k = 0; k < 3; k++)
            {
                result[k] = offset[k];
            }
            for (int i = 0; i < 9; i++)
            {
                result[3 + i] = root[i / 3, i % 3];
            }
            return 1;
        }

        public static double[] NeedleLocation { get; set; }

    }
}
