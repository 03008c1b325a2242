/*
 * Maps a point from one 3D frame into another by a fixed rotation followed by a translation, with
 * constants chosen by the current probe type. Transform reads the type through OperateProbe, picks
 * the translation and Euler angles, adds the OffsetX/Y/Z angle offsets, and passes the point to
 * CoordinateTransform. That method fills a three-element result array, which is then wrapped as a
 * Point3D.
 */
using System;
using System.Windows.Media.Media3D;

namespace FenvoDex.USTools
{
    class PointTransformer
    {
        /// <summary>
        /// Looked up from the EVRELIOManager singleton on every access, so each call sees the probe
        /// currently set there.
        /// </summary>
        static TorriLin.AbstractOperation.IOperateProbe OperateProbe
        {
            get
            {
                return TorriLin.OldUSKit.EVRELIOManager.GetInstance().OperateProbe;
            }
        }

        /// <summary>
        /// Angle offsets in radians, added to pitch, Head and Roll respectively; they start at 0.
        /// </summary>
        static double OffsetX { get; set; }
        static double OffsetY { get; set; }
        static double OffsetZ { get; set; }

        public static Point3D Transform(double x, double y, double z)
        {
            double dx = 36;
            double dy = 5.2;
            double dz = -15.4;
            double pitch = -Math.PI / 2;
            double Head = 0;
            double Roll = -Math.PI / 2;

            dx = 1.5;
            dy = -dy;
            dz = dz + 0.5;
            pitch = Math.PI / 2;
            Head = 0;
            Roll = Math.PI / 2;

            // Any type other than "SH-2P" keeps the values above: translation (1.5, -5.2, -14.9)
            // and angles (π/2, 0, π/2).
            string probe_type = OperateProbe.GetProbeType();
            if (probe_type == "SH-2P")
            {
                dx = 36;
                dy = 5.2;
                dz = -15.4;
                pitch = -Math.PI / 2;
                Head = 0;
                Roll = -Math.PI / 2;

                dx = 1.2;
                // For this probe the translation becomes (1.2, -4.85, -15.6), with the same angles
                // as the default.
                dy = -dy + 0.35;
                dz = dz - 0.2;
                pitch = Math.PI / 2;
                Head = 0;
                Roll = Math.PI / 2;
            }



            pitch += OffsetX;
            Head += OffsetY;
            Roll += OffsetZ;


            double[] before = new double[] { x, y, z };
            double[] after = new double[3];

            CoordinateTransform(before, after, dx, dy, dz, pitch, Head, Roll);

            Point3D newPoint = new Point3D(after[0], after[1], after[2]);



            double scale = 46.0 / 45;

            scale = 1;

            newPoint.X *= scale;
            newPoint.Y *= scale;
            newPoint.Z *= scale;

            if (IxlaRio.CalculateNeedleDLL.L_S_E > 0)
            {
                newPoint.Y += 0;
            }

            return newPoint;
        }


        /// <summary>
        /// Applies R = Rx(alpha)·Ry(beta)·Rz(gamma) to before, then adds (dx, dy, dz), writing into
        /// after; both arrays need at least three elements. With alpha = gamma = π/2 and beta = 0
        /// the matrix reduces, up to rounding, to (x, y, z) → (dx − y, dy − z, x + dz). With the
        /// default probe values, (10, 20, 30) maps to about (−18.5, −35.2, −4.9).
        /// </summary>
        private static void CoordinateTransform(double[] before, double[] after, double dx = 18, double dy = 0, double dz = -12, double alpha = -Math.PI / 2, double beta = 0, double gamma = -Math.PI / 2)
        {
            double u00 = Math.Cos(alpha);
            double u01 = Math.Sin(alpha);

            double u10 = Math.Cos(beta);
            double u11 = Math.Sin(beta);

            double u20 = Math.Cos(gamma);
            double u21 = Math.Sin(gamma);

            after[0] = u10 * u20 * before[0] + (-u10 * u21) * before[1] + u11 * before[2] + dx;
            after[1] = (u01 * u11 * u20 + u00 * u21) * before[0] + (-u01 * u11 * u21 + u00 * u20) * before[1] + (-u01 * u10) * before[2] + dy;
            after[2] = (-u00 * u11 * u20 + u01 * u21) * before[0] + (u00 * u11 * u21 + u01 * u20) * before[1] + u00 * u10 * before[2] + dz;
        }

        /// <summary>
        /// Uses the same rotation-then-translation formula as CoordinateTransform, written with
        /// named cosines and sines of pitch, Head and Roll in place of alpha, beta and gamma.
        /// </summary>
        private static void CoordinateTransformttttt(
            double[] before,
            double[] after,
            double dx = 18,
            double dy = 0,
            double dz = -12,
            double pitch = -Math.PI / 2,
            double Head = 0,
            double Roll = -Math.PI / 2)
        {

            double cosPitch = Math.Cos(pitch);
            double sinPitch = Math.Sin(pitch);

            double cosHead = Math.Cos(Head);
            double sinHead = Math.Sin(Head);

            double cosRoll = Math.Cos(Roll);
            double sinRoll = Math.Sin(Roll);

            after[0] = cosHead * cosRoll * before[0] + (-cosHead * sinRoll) * before[1] + sinHead * before[2] + dx;
            after[1] = (sinPitch * sinHead * cosRoll + cosPitch * sinRoll) * before[0] + (-sinPitch * sinHead * sinRoll + cosPitch * cosRoll) * before[1] + (-sinPitch * cosHead) * before[2] + dy;
            after[2] = (-cosPitch * sinHead * cosRoll + sinPitch * sinRoll) * before[0] + (cosPitch * sinHead * sinRoll + sinPitch * cosRoll) * before[1] + cosPitch * cosHead * before[2] + dz;
        }
    }
}
