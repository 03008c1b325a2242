/*
 * Holds a plane A·x + B·y + C·z + D = 0, either given directly or fitted through three points.
 */
namespace IxlaRio
{
    public class NGlbPlane
    {
        public double A;
        public double B;
        public double C;
        public double D;

        public NGlbPlane() { }

        public NGlbPlane(double a, double b, double c, double d)
        {
            this.A = a;
            this.B = b;
            this.C = c;
            this.D = d;
        }

        //三点求平面
        public NGlbPlane(NGlbVec3d v1, NGlbVec3d v2, NGlbVec3d v3)
        {
            // For (0,0,0),(1,0,0),(0,1,0) the normal is (0,0,−1) and D = 0; collinear points give
            // all-zero coefficients.
            NGlbVec3d normal = (v3 - v1) ^ (v2 - v1);
            normal.normalize();

            A = normal.x;
            B = normal.y;
            C = normal.z;
            D = -(A * v1.x + B * v1.y + C * v1.z);
        }



    }
}
