/*
 * A mutable 3D vector of doubles with dot (*), difference (-) and cross (^) operators and in-place
 * normalization, used by the plane and line-intersection helpers.
 */
using System;

namespace IxlaRio
{
    public class NGlbVec3d
    {

        public double x;
        public double y;
        public double z;

        public NGlbVec3d() { }

        public NGlbVec3d(double vx, double vy, double vz)
        {
            this.x = vx;
            this.y = vy;
            this.z = vz;
        }

        //点乘
        public static double operator *(NGlbVec3d a, NGlbVec3d b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        //差值
        public static NGlbVec3d operator -(NGlbVec3d a, NGlbVec3d b)
        {
            // Builds a new vector, so neither operand changes.
            return new NGlbVec3d()
            {
                x = a.x - b.x,
                y = a.y - b.y,
                z = a.z - b.z
            };
        }
        //叉乘
        public static NGlbVec3d operator ^(NGlbVec3d a, NGlbVec3d b)
        {
            // Right-handed: (1,0,0)^(0,1,0) gives (0,0,1), and swapping the operands flips the
            // sign.
            return new NGlbVec3d()
            {
                x = a.y * b.z - a.z * b.y,
                y = a.z * b.x - a.x * b.z,
                z = a.x * b.y - a.y * b.x,
            };
        }




        public void set(double vx, double vy, double vz)
        {
            x = vx;
            y = vy;
            z = vz;
        }

        /// <summary>
        /// Scales this vector to length 1 in place; a zero-length vector is left unchanged, so
        /// callers can get a zero vector back.
        /// </summary>
        public void normalize()
        {
            double distance = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2) + Math.Pow(z, 2));
            if (distance == 0)
            {
                return;
            }
            x /= distance;
            y /= distance;
            z /= distance;
        }

    }
}
