using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace IxlaRio
{
    /// <summary>
    /// The needle's magnetic model behind CalculateNeedleDLL (in place of the maker's NeedleLocation.dll).
    /// Frame: the sensor frame of the Position tables, in mm. Sensor s has three single-axis elements;
    /// element i (x, y, z) sits at positions[9s+3i..9s+3i+2] and reads component i, in the sensor's own
    /// axes, of the field there. The sensor's axes are R = Rx(a)·Ry(b)·Rz(c) in the sensor frame, with
    /// (a, b, c) = directions[3s..3s+2] in radians (the order PointTransformer uses), so it reads (Rᵀ·B)[i].
    /// Field unit: calibrated counts, B_cal = K·(raw − b) with each sensor's 12 inside values.
    /// The needle is a point dipole at p (mm) with moment m (counts·mm³, μ0/4π folded in) pointing from
    /// its tail to its tip: B(r) = (3(m·r̂)r̂ − m)/|r|³, r = element − p.
    /// </summary>
    public static class NeedleSolver
    {
        private static double[] Field(double[] positions, double[][,] rotations, double[] magnet, double[] moment)
        {
            double[] field = new double[48];
            for (int s = 0; s < 16; s++)
            {
                double[,] r = rotations[s];
                for (int i = 0; i < 3; i++)
                {
                    double x = positions[9 * s + 3 * i] - magnet[0];
                    double y = positions[9 * s + 3 * i + 1] - magnet[1];
                    double z = positions[9 * s + 3 * i + 2] - magnet[2];
                    double d2 = x * x + y * y + z * z;
                    double d3 = d2 * Math.Sqrt(d2);
                    double mr = 3 * (moment[0] * x + moment[1] * y + moment[2] * z) / d2;
                    double bx = (mr * x - moment[0]) / d3, by = (mr * y - moment[1]) / d3, bz = (mr * z - moment[2]) / d3;
                    // Column i of R is the element's axis in the sensor frame.
                    field[3 * s + i] = r[0, i] * bx + r[1, i] * by + r[2, i] * bz;
                }
            }
            return field;
        }

        /// <summary>
        /// Per sensor Rx(a)·Ry(b)·Rz(c).
        /// </summary>
        private static double[][,] Rotations(double[] directions)
        {
            return Enumerable.Range(0, 16).Select(s => Rotation(directions[3 * s], directions[3 * s + 1], directions[3 * s + 2])).ToArray();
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

        /// <summary>
        /// For a dipole at magnet, the least-squares moment for field and the field that moment makes.
        /// </summary>
        private static Vector<double> Moment(double[] positions, double[][,] rotations, Vector<double> field, double[] magnet, out Vector<double> model)
        {
            Matrix<double> g = Matrix<double>.Build.Dense(48, 3);
            for (int k = 0; k < 3; k++)
            {
                double[] unit = new double[3];
                unit[k] = 1;
                g.SetColumn(k, Field(positions, rotations, magnet, unit));
            }
            Vector<double> moment = g.QR().Solve(field);
            model = g * moment;
            return moment;
        }

        /// <summary>
        /// Fits the dipole to 48 calibrated, earth-free values and returns the sum of squared residuals.
        /// The moment is solved linearly for each trial position; the position starts from start (the
        /// last fit, may be null) and a 20 mm grid about the sensors, and is refined by
        /// Levenberg–Marquardt.
        /// </summary>
        internal static double Fit(double[] positions, double[] directions, double[] field, double[] start, out double[] magnet, out double[] moment)
        {
            Vector<double> y = Vector<double>.Build.DenseOfArray(field);
            double[][,] rotations = Rotations(directions);
            double[] centre = new double[3];
            for (int e = 0; e < 48; e++)
            {
                centre[e % 3] += positions[e] / 48;
            }

            // Candidates: start and the grid points not next to an element (the field is singular there).
            List<double[]> candidates = new List<double[]>();
            if (start != null) { candidates.Add(start); }
            for (int n = 0; n < 125; n++)
            {
                double[] trial = { centre[0] + 20 * (n % 5 - 2), centre[1] + 20 * (n / 5 % 5 - 2), centre[2] + 20 * (n / 25 - 2) };
                bool nearElement = false;
                for (int e = 0; e < 48 && !nearElement; e++)
                {
                    double dx = positions[3 * e] - trial[0], dy = positions[3 * e + 1] - trial[1], dz = positions[3 * e + 2] - trial[2];
                    nearElement = dx * dx + dy * dy + dz * dz < 25;
                }
                if (!nearElement) { candidates.Add(trial); }
            }

            IObjectiveModel objective = ObjectiveFunction.NonlinearModel((p, x) =>
            {
                Moment(positions, rotations, y, p.ToArray(), out Vector<double> model);
                return model;
            }, Vector<double>.Build.Dense(48, i => i), y);
            // Levenberg–Marquardt from the three best candidates; the lowest residual wins.
            List<double[]> starts = candidates.OrderBy(c => Residual(positions, rotations, y, c)).Take(3).ToList();
            magnet = starts[0];
            double bestError = Residual(positions, rotations, y, magnet);
            foreach (double[] candidate in starts)
            {
                double[] refined = new LevenbergMarquardtMinimizer(stepTolerance: 1e-6, functionTolerance: 1e-9, maximumIterations: 100)
                    .FindMinimum(objective, Vector<double>.Build.DenseOfArray(candidate)).MinimizingPoint.ToArray();
                double error = Residual(positions, rotations, y, refined);
                if (error < bestError)
                {
                    bestError = error;
                    magnet = refined;
                }
            }
            moment = Moment(positions, rotations, y, magnet, out Vector<double> fitted).ToArray();
            return bestError;
        }

        private static double Residual(double[] positions, double[][,] rotations, Vector<double> y, double[] magnet)
        {
            Moment(positions, rotations, y, magnet, out Vector<double> model);
            return (y - model).DotProduct(y - model);
        }
    }
}
