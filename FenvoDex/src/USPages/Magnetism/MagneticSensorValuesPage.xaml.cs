/*
 * Displays 16 magnetic sensors with MagneticValueControl and reports how widely their values
 * spread. UpdateValues splits 48 numbers into x, y, z per sensor and hands each triple to the
 * control named "Sen1" to "Sen16". It stores the value each control returns in SumSqrtList. It
 * then computes max minus min for the first eight sensors, the last eight and all sixteen, and
 * writes the results to two labels.
 */
using FenvoDex.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace FenvoDex.USPages.Magnetism
{
    /// <summary>
    /// MagneticSensorValuesPage.xaml 的交互逻辑
    /// </summary>
    public partial class MagneticSensorValuesPage : Page
    {
        public MagneticSensorValuesPage()
        {
            InitializeComponent();
            // Pre-filling 16 zeros lets UpdateValues assign by index, and it keeps Min and Max
            // from failing on an empty list.
            for (int i = 0; i < 16; i++)
            {
                SumSqrtList.Add(0);
            }
        }

        /// <summary>
        /// Index 0 holds the last value returned for "Sen1". An entry with no matching control
        /// stays at its previous value and still counts in the ranges.
        /// </summary>
        private List<double> SumSqrtList = new List<double>();

        private List<MagneticValueControl> controls;
        /// <summary>
        /// Built once from the direct children of ControlGrid, keeping only MagneticValueControl
        /// items.
        /// </summary>
        public List<MagneticValueControl> SensorControls
        {
            get
            {
                if (controls == null)
                {
                    controls = new List<MagneticValueControl>();
                    foreach (var item in ControlGrid.Children)
                    {
                        var control = item as MagneticValueControl;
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
            // Only an array of exactly 48 values (16 × 3) is processed, and the labels are left
            // unchanged otherwise.
            if (sensorValues == null || sensorValues.Length != 48)
            {
                return;
            }
            string baseName = "Sen";
            for (int i = 0; i < 16; i++)
            {
                double x = sensorValues[i * 3];
                double y = sensorValues[i * 3 + 1];
                double z = sensorValues[i * 3 + 2];
                string controlName = baseName + (i + 1).ToString();
                foreach (var control in SensorControls)
                {
                    if (control.Name.ToString() == controlName)
                    {
                        // The value that UpdateValue returns becomes this sensor's entry for the
                        // spread calculations below.
                        var sqrt = control.UpdateValue(x, y, z);
                        SumSqrtList[i] = sqrt;
                    }
                }
            }
            // Sensors Sen1 to Sen8; for example, a minimum of 1.20 and a maximum of 3.50 give
            // "前8：2.30".
            var first8 = SumSqrtList.Take(8).ToList();
            var frontMin = first8.Min();
            var frontMax = first8.Max();
            var frontDif = frontMax - frontMin;
            this.FrontDifferenceLabel.Content = "前8：" + frontDif.ToString("0.00");

            // Entries 8 to 15, which are sensors Sen9 to Sen16.
            var last8 = SumSqrtList.Skip(8).Take(8).ToList();
            var behindmin = last8.Min();
            var behindmax = last8.Max();
            var behindDif = behindmax - behindmin;
            this.BehindDifferenceLabel.Content = behindDif.ToString("0.00");

            var min = SumSqrtList.Min();
            var max = SumSqrtList.Max();
            var dif = max - min;
            // The label's final text joins the range of the last eight with the range over all
            // sixteen. Each part starts with a semicolon.
            this.BehindDifferenceLabel.Content = ";后8：" + behindDif.ToString("0.00") + ";All：" + dif.ToString("0.00");
        }
    }
}
