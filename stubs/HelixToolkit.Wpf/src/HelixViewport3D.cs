// Stands for HelixToolkit.Wpf's HelixViewport3D (no registry serves HelixToolkit.Wpf): a WPF
// Viewport3D whose Children the XAML and code fill, seen through a PerspectiveCamera that looks at
// the origin and backs off as the content grows, with ShowCoordinateSystem's small axis view in the
// lower left corner. There is no mouse camera control.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    [ContentProperty("Children")]
    public class HelixViewport3D : ContentControl
    {
        private static readonly Vector3D ViewDirection = new Vector3D(-2, -16, -20);

        private readonly Viewport3D viewport = new Viewport3D();
        private readonly Viewport3D axesViewport = new Viewport3D { Width = 80, Height = 80, IsHitTestVisible = false, Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom };
        private readonly PerspectiveCamera camera = CreateCamera(1);
        private readonly PerspectiveCamera axesCamera = CreateCamera(3);
        private double fittedRadius = 1;

        public HelixViewport3D()
        {
            viewport.Camera = camera;
            axesViewport.Camera = axesCamera;
            axesViewport.Children.Add(new LinesVisual3D { Color = Colors.Red, Thickness = 2, Points = new Point3DCollection { new Point3D(0, 0, 0), new Point3D(1, 0, 0) } });
            axesViewport.Children.Add(new LinesVisual3D { Color = Colors.Green, Thickness = 2, Points = new Point3DCollection { new Point3D(0, 0, 0), new Point3D(0, 1, 0) } });
            axesViewport.Children.Add(new LinesVisual3D { Color = Colors.Blue, Thickness = 2, Points = new Point3DCollection { new Point3D(0, 0, 0), new Point3D(0, 0, 1) } });
            Grid grid = new Grid();
            grid.Children.Add(viewport);
            grid.Children.Add(axesViewport);
            Content = grid;
            Loaded += (s, e) => CompositionTarget.Rendering += OnRendering;
            Unloaded += (s, e) => CompositionTarget.Rendering -= OnRendering;
        }

        public Visual3DCollection Children => viewport.Children;

        public bool ShowCoordinateSystem
        {
            get => axesViewport.Visibility == Visibility.Visible;
            set => axesViewport.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>The camera sits on ViewDirection's line through the origin, distance units away.</summary>
        private static PerspectiveCamera CreateCamera(double distance)
        {
            Vector3D look = ViewDirection;
            look.Normalize();
            return new PerspectiveCamera(new Point3D(0, 0, 0) - look * distance, look, new Vector3D(0, 0, 1), 45);
        }

        /// <summary>
        /// Each frame: move the camera back far enough that a sphere about the origin holding all
        /// content fits the view (it never moves closer, so a moving needle doesn't make the scene
        /// zoom in and out), then rebuild the screen-space lines and points for this camera.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            if (viewport.ActualWidth <= 0 || viewport.ActualHeight <= 0)
            {
                return;
            }
            double radius = 0;
            foreach (Visual3D child in viewport.Children)
            {
                Transform3D transform = child.Transform;
                if (child is ScreenSpaceVisual3D screenSpace)
                {
                    if (screenSpace.Points != null)
                    {
                        foreach (Point3D p in screenSpace.Points)
                        {
                            radius = Math.Max(radius, Radius(p, transform));
                        }
                    }
                }
                else if (child is BoxVisual3D box && box.Content != null)
                {
                    Rect3D b = box.Content.Bounds;
                    if (!b.IsEmpty)
                    {
                        for (int corner = 0; corner < 8; corner++)
                        {
                            Point3D p = new Point3D(b.X + ((corner & 4) != 0 ? b.SizeX : 0), b.Y + ((corner & 2) != 0 ? b.SizeY : 0), b.Z + ((corner & 1) != 0 ? b.SizeZ : 0));
                            radius = Math.Max(radius, Radius(p, transform));
                        }
                    }
                }
            }
            if (radius > fittedRadius)
            {
                fittedRadius = radius;
            }
            double halfAngle = Math.Atan(Math.Tan(camera.FieldOfView * Math.PI / 360) * Math.Min(1, viewport.ActualHeight / viewport.ActualWidth));
            camera.Position = new Point3D(0, 0, 0) - camera.LookDirection / camera.LookDirection.Length * (fittedRadius * 1.1 / Math.Sin(halfAngle));

            foreach (Visual3D child in viewport.Children)
            {
                if (child is ScreenSpaceVisual3D screenSpace && screenSpace.IsRendering)
                {
                    screenSpace.UpdateGeometry(camera, viewport.ActualWidth);
                }
            }
            if (ShowCoordinateSystem)
            {
                foreach (Visual3D child in axesViewport.Children)
                {
                    ((ScreenSpaceVisual3D)child).UpdateGeometry(axesCamera, axesViewport.Width);
                }
            }
        }

        private static double Radius(Point3D p, Transform3D transform)
        {
            return ((transform != null ? transform.Transform(p) : p) - new Point3D(0, 0, 0)).Length;
        }
    }
}
