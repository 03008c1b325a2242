// Stands for HelixToolkit.Wpf's BoxVisual3D (no registry serves HelixToolkit.Wpf): a closed box about
// Center, Length along X, Width along Y and Height along Z, its outer faces painted with Fill (lit by
// the scene's lights).
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class BoxVisual3D : ModelVisual3D
    {
        // Corners are numbered 4*x + 2*y + z (0 = low side, 1 = high side); each face lists its
        // corners counter-clockwise seen from outside: -X, +X, -Y, +Y, -Z, +Z.
        private static readonly int[][] Faces =
        {
            new[] { 0, 1, 3, 2 }, new[] { 4, 6, 7, 5 }, new[] { 0, 4, 5, 1 },
            new[] { 2, 3, 7, 6 }, new[] { 0, 2, 6, 4 }, new[] { 1, 5, 7, 3 },
        };

        private Brush fill;
        private Point3D center;
        private double width = 1;
        private double height = 1;
        private double length = 1;

        public BoxVisual3D()
        {
            Update();
        }

        public Brush Fill { get => fill; set { fill = value; Update(); } }
        public Point3D Center { get => center; set { center = value; Update(); } }
        public double Width { get => width; set { width = value; Update(); } }
        public double Height { get => height; set { height = value; Update(); } }
        public double Length { get => length; set { length = value; Update(); } }

        private void Update()
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            foreach (int[] face in Faces)
            {
                int i = mesh.Positions.Count;
                foreach (int corner in face)
                {
                    mesh.Positions.Add(new Point3D(
                        center.X + ((corner & 4) != 0 ? 0.5 : -0.5) * length,
                        center.Y + ((corner & 2) != 0 ? 0.5 : -0.5) * width,
                        center.Z + ((corner & 1) != 0 ? 0.5 : -0.5) * height));
                }
                foreach (int k in new[] { 0, 1, 2, 0, 2, 3 })
                {
                    mesh.TriangleIndices.Add(i + k);
                }
            }
            Content = new GeometryModel3D(mesh, fill != null ? new DiffuseMaterial(fill) : null);
        }
    }
}
