// Stands for HelixToolkit.Wpf's DefaultLights (no registry serves HelixToolkit.Wpf): a ModelVisual3D
// holding a key light from above, two weaker fill lights and a little ambient light.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            Model3DGroup lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Color.FromRgb(40, 40, 40)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(180, 180, 180), new Vector3D(-1, -1, -1)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(110, 110, 110), new Vector3D(1, -1, -0.2)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(60, 60, 60), new Vector3D(0.2, 1, 1)));
            Content = lights;
        }
    }
}
