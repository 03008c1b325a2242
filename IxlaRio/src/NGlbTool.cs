/*
 * Intersects the infinite line through two points with a plane and writes the point into a vector
 * the caller supplies.
 */
namespace IxlaRio
{
    public class NGlbTool
    {
        public static bool IsLineInterPlane(NGlbVec3d[] ln, NGlbPlane plane, NGlbVec3d interPt)
        {
            NGlbVec3d lnStart = ln[0];
            NGlbVec3d lnDir = ln[1] - ln[0];

            lnDir.normalize();
            NGlbVec3d planeNormal = new NGlbVec3d(plane.A, plane.B, plane.C);
            double planeD = plane.D;


            double denominator = planeNormal * lnDir;
            if (denominator == 0.0f)
            {
                //直线与平面平行
                return false;
            }
            // k is the signed distance from ln[0] along the unit direction: from (0,0,5) towards
            // (0,0,4) against z = 0, k = 5.
            double k = (-planeD - planeNormal * lnStart) / denominator;

            interPt.x = (double)(lnStart.x + k * lnDir.x);
            interPt.y = (double)(lnStart.y + k * lnDir.y);
            interPt.z = (double)(lnStart.z + k * lnDir.z);
            return true;
        }


    }
}
