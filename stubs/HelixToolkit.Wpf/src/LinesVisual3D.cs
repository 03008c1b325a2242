// Stands for HelixToolkit.Wpf's LinesVisual3D (no registry serves HelixToolkit.Wpf): each pair of
// Points is one segment, drawn as a flat band facing the camera, Thickness pixels wide.
using System;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class LinesVisual3D : ScreenSpaceVisual3D
    {
        public double Thickness { get; set; } = 1;

        protected override void Build(MeshGeometry3D mesh, Func<Point3D, double> pixel, Vector3D look, Vector3D right, Vector3D up)
        {
            for (int i = 0; i + 1 < Points.Count; i += 2)
            {
                Point3D p0 = Points[i];
                Point3D p1 = Points[i + 1];
                Vector3D side = Vector3D.CrossProduct(p1 - p0, look);
                if (side.Length < 1e-12)
                {
                    side = right;
                }
                side.Normalize();
                Vector3D s0 = side * (Thickness * pixel(p0) / 2);
                Vector3D s1 = side * (Thickness * pixel(p1) / 2);
                AddQuad(mesh, p0 - s0, p1 - s1, p1 + s1, p0 + s0);
            }
        }
    }
}
