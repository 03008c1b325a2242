// Stands for HelixToolkit.Wpf's ScreenSpaceVisual3D (no registry serves HelixToolkit.Wpf), the base
// of LinesVisual3D and PointsVisual3D: a ModelVisual3D whose mesh is rebuilt for the camera on each
// frame by the HelixViewport3D that holds it, so that sizes given in pixels stay the same on screen.
// The colour is drawn unlit, so it shows with or without lights.
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class ScreenSpaceVisual3D : ModelVisual3D
    {
        private Color color = Colors.Black;
        private Material material = CreateMaterial(Colors.Black);

        public Color Color
        {
            get => color;
            set { color = value; material = CreateMaterial(value); }
        }

        public Point3DCollection Points { get; set; } = new Point3DCollection();

        /// <summary>While false the viewport leaves the geometry as it is.</summary>
        public bool IsRendering { get; set; } = true;

        private static Material CreateMaterial(Color color)
        {
            MaterialGroup group = new MaterialGroup();
            group.Children.Add(new DiffuseMaterial(Brushes.Black));
            group.Children.Add(new EmissiveMaterial(new SolidColorBrush(color)));
            group.Freeze();
            return group;
        }

        internal void UpdateGeometry(PerspectiveCamera camera, double viewportWidth)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            if (Points != null)
            {
                Vector3D look = camera.LookDirection;
                look.Normalize();
                Vector3D right = Vector3D.CrossProduct(look, camera.UpDirection);
                right.Normalize();
                Vector3D up = Vector3D.CrossProduct(right, look);
                double tan = Math.Tan(camera.FieldOfView * Math.PI / 360);
                Transform3D transform = Transform;
                // The size in world units of one pixel at the depth of p.
                Func<Point3D, double> pixel = p =>
                {
                    Point3D world = transform != null ? transform.Transform(p) : p;
                    return 2 * Math.Max(Vector3D.DotProduct(world - camera.Position, look), 1e-6) * tan / viewportWidth;
                };
                Build(mesh, pixel, look, right, up);
            }
            mesh.Freeze();
            Content = new GeometryModel3D(mesh, material) { BackMaterial = material };
        }

        protected abstract void Build(MeshGeometry3D mesh, Func<Point3D, double> pixel, Vector3D look, Vector3D right, Vector3D up);

        /// <summary>Adds the quad a, b, c, d as two triangles.</summary>
        protected static void AddQuad(MeshGeometry3D mesh, Point3D a, Point3D b, Point3D c, Point3D d)
        {
            int i = mesh.Positions.Count;
            mesh.Positions.Add(a);
            mesh.Positions.Add(b);
            mesh.Positions.Add(c);
            mesh.Positions.Add(d);
            foreach (int k in new[] { 0, 1, 2, 0, 2, 3 })
            {
                mesh.TriangleIndices.Add(i + k);
            }
        }
    }
}
