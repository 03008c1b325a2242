// Stands for HelixToolkit.Wpf's PointsVisual3D (no registry serves HelixToolkit.Wpf): each of the
// Points is drawn as a square facing the camera, Size pixels wide.
using System;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class PointsVisual3D : ScreenSpaceVisual3D
    {
        public double Size { get; set; } = 1;

        protected override void Build(MeshGeometry3D mesh, Func<Point3D, double> pixel, Vector3D look, Vector3D right, Vector3D up)
        {
            foreach (Point3D p in Points)
            {
                double half = Size * pixel(p) / 2;
                Vector3D r = right * half;
                Vector3D u = up * half;
                AddQuad(mesh, p - r - u, p + r - u, p + r + u, p - r + u);
            }
        }
    }
}
