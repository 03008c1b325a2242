/*
 * Displays live readings from 16 three-axis magnetic sensors, one Magnetic3ValueControl per sensor
 * inside ControlGrid, through a single shared page instance. UpdateValues takes a flat array of 48
 * numbers, splits it into x, y, z triples and sends each triple to the control named "Sen1" to
 * "Sen16". The radio-button handlers switch every control to show X, Y, Z or the Sqrt view. The
 * freeze button forwards to the ultrasound page's freeze command.
 */
using FenvoDex.Controls;
using FenvoDex.Model;
using FenvoDex.USMainPages;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// MagneticSensor3ValuesPage.xaml 的交互逻辑
    /// </summary>
    public partial class MagneticSensor3ValuesPage : Page
    {
        /// <summary>
        /// The instance is created when the class is first used, so the null branch in GetInstance
        /// runs only if this field becomes null.
        /// </summary>
        private static MagneticSensor3ValuesPage Instance = new MagneticSensor3ValuesPage();
        private static object Lock = new object();
        private MagneticSensor3ValuesPage()
        {
            InitializeComponent();
        }

        public static MagneticSensor3ValuesPage GetInstance()
        {
            if (Instance == null)
                lock (Lock)
                {
                    Instance = new MagneticSensor3ValuesPage();
                }
            return Instance;
        }

        private void Freeze_Click(object sender, RoutedEventArgs e)
        {
            // Freezing uses the UltrasoundPage shared instance and passes no command parameter.
            UltrasoundPage.GetInstance().FreezeCommand.Execute(null);
        }

        private List<Magnetic3ValueControl> controls;
        /// <summary>
        /// The list is built once from the direct children of ControlGrid, keeping only
        /// Magnetic3ValueControl items, and is never rebuilt, so later children are not included.
        /// </summary>
        public List<Magnetic3ValueControl> SensorControls
        {
            get
            {
                if (controls == null)
                {
                    controls = new List<Magnetic3ValueControl>();
                    foreach (var item in ControlGrid.Children)
                    {
                        var control = item as Magnetic3ValueControl;
                        if (control != null)
                        {
                            controls.Add(control);
                        }
                    }
                }
                return controls;
            }
        }
        public void UpdateValues(double[] sensorValues)
        {
            // Any input other than exactly 48 values (16 sensors × 3 axes) is ignored, and the
            // shown values stay unchanged.
            if (sensorValues == null || sensorValues.Length != 48)
            {
                return;
            }
            string baseName = "Sen";
            for (int i = 0; i < 16; i++)
            {
                // Values are packed x, y, z per sensor; for example, i = 2 reads indices 6, 7 and
                // 8 and targets the control named "Sen3".
                double x = sensorValues[i * 3];
                double y = sensorValues[i * 3 + 1];
                double z = sensorValues[i * 3 + 2];
                string controlName = baseName + (i + 1).ToString();
                // Controls are matched by name, so a sensor with no matching control is skipped,
                // and every control with the same name gets the triple.
                foreach (var control in SensorControls)
                {
                    if (control.Name.ToString() == controlName)
                    {
                        control.UpdateValue(x,y,z);
                    }
                }
            }
        }
        /// <summary>
        /// The same axis choice is applied to every cached control.
        /// </summary>
        private void SetDisplayAxis(XAxisShow xAxisShow)
        {
            foreach (var control in SensorControls)
            {
                control.Show(xAxisShow);
            }
        }
        private void RbX_Click(object sender, RoutedEventArgs e)
        {
            SetDisplayAxis(XAxisShow.X);
        }

        private void RbY_Click(object sender, RoutedEventArgs e)
        {
            SetDisplayAxis(XAxisShow.Y);
        }

        private void RbZ_Click(object sender, RoutedEventArgs e)
        {
            SetDisplayAxis(XAxisShow.Z);
        }

        private void RbSqrt_Click(object sender, RoutedEventArgs e)
        {
            SetDisplayAxis(XAxisShow.Sqrt);
        }
    }
}
