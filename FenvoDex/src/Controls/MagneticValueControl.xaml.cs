/*
 * Plots three numeric streams as line series in an OxyPlot chart, shows each value as text, and
 * shows and returns their vector magnitude. The constructor seeds each series with six sample
 * points, builds the shared PlotModel and adds a PlotView to the XAML grid. UpdateValue is the
 * public entry point. It pushes each value into a rolling history of at most 100 samples, rebuilds
 * the bound point lists from that history and redraws the plot. A separate moving-average helper
 * keeps the last N sample arrays in GeomagneticFieldList.
 */
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


/// <summary>
/// MagneticValueControl.xaml 的交互逻辑
/// </summary>
namespace FenvoDex.Controls
{
    public partial class MagneticValueControl : UserControl
    {
        private PlotView plot1;

        public PlotModel MyModel { get; private set; }
        /// <summary>
        /// Each point list is bound as the ItemsSource of its series and is cleared and refilled in
        /// place by AddPoint, so the series keeps seeing the same list instance.
        /// </summary>
        public IList<DataPoint> XPoints { get; private set; }
        public IList<DataPoint> YPoints { get; private set; }
        public IList<DataPoint> ZPoints { get; private set; }

        // 添加三个LineSeries来绘制XYZ数值
        private LineSeries XLineSeries = new LineSeries();
        private LineSeries YLineSeries = new LineSeries();
        private LineSeries ZLineSeries = new LineSeries();

        /// <summary>
        /// Rolling histories of raw values, one per axis; a value's index in its list becomes its x
        /// coordinate on the plot.
        /// </summary>
        private List<double> Xlist = new List<double>();
        private List<double> Ylist = new List<double>();
        private List<double> Zlist = new List<double>();
        /// <summary>
        /// Window of recent sample arrays used only by GetRawSensorMean.
        /// </summary>
        private List<double[]> GeomagneticFieldList = new List<double[]>();

        public MagneticValueControl()
        {
            // Must run before the PlotView is added, because the named grid comes from the XAML.
            this.InitializeComponent();
            this.MyModel = new PlotModel();
            // Placeholder points shown until the first UpdateValue call replaces them.
            this.XPoints = new List<DataPoint>
            {
                new DataPoint(0, 4),
                new DataPoint(10, 13),
                new DataPoint(20, 15),
                new DataPoint(30, 16),
                new DataPoint(40, 12),
                new DataPoint(50, 12)
            };

            this.YPoints = new List<DataPoint>
            {
                new DataPoint(0, 4),
                new DataPoint(10, 13),
                new DataPoint(20, 33),
                new DataPoint(30, 16),
                new DataPoint(40, 12),
                new DataPoint(50, 12)
            };

            this.ZPoints = new List<DataPoint>
            {
                new DataPoint(0, 4),
                new DataPoint(10, 13),
                new DataPoint(20, 15),
                new DataPoint(30, 16),
                new DataPoint(40, 33),
                new DataPoint(50, 12)
            };

            // 初始化XYZ线段
            XLineSeries.StrokeThickness = 0.6;
            XLineSeries.Color = OxyColors.Red;
            // Binds the series to the list object itself; if XPoints were later reassigned, the
            // series would still read the old list.
            XLineSeries.ItemsSource = XPoints;
            this.MyModel.Series.Add(XLineSeries);

            YLineSeries.StrokeThickness = 0.6;
            YLineSeries.Color = OxyColors.Green;
            YLineSeries.ItemsSource = YPoints;
            this.MyModel.Series.Add(YLineSeries);

            ZLineSeries.StrokeThickness = 0.6;
            ZLineSeries.Color = OxyColors.Green;
            ZLineSeries.ItemsSource = ZPoints;
            this.MyModel.Series.Add(ZLineSeries);



            plot1 = new PlotView();
            plot1.Background = Brushes.Transparent; // 背影透明
            plot1.Model = this.MyModel;

            // 设置上左下右的边距
            MyModel.PlotMargins = new OxyThickness(20, 0, 0, 0);
            grid.Children.Add(plot1);
        }

        // 更新方法
        private void AddPoint(double x, double y, double z)
        {
            // 更新Xlist和XPoints
            AddPoint(x, Xlist, XLineSeries, XPoints);
            AddPoint(y, Ylist, YLineSeries, YPoints);
            AddPoint(z, Zlist, ZLineSeries, ZPoints);

            // After each update only the X series is drawn; Y and Z still receive their data.
            XLineSeries.IsVisible = true;
            YLineSeries.IsVisible = false;
            ZLineSeries.IsVisible = false;

            // Passing true makes OxyPlot re-read the ItemsSource data, so the rebuilt point lists
            // appear on screen.
            MyModel.InvalidatePlot(true);
        }

        /// <summary>
        /// 绘制xyz坐标波形
        /// </summary>
        /// <param name="x"></param>
        /// <param name="Xlist"></param>
        /// <param name="XLineSeries"></param>
        /// <param name="XPoints"></param>
        private void AddPoint(double x, List<double> Xlist, LineSeries XLineSeries, IList<DataPoint> XPoints)
        {
            // Append, then drop the oldest, so the list keeps the newest 100 samples; the 101st
            // value removes the first and shifts every index down by one.
            Xlist.Add(x);
            if (Xlist.Count > 100)
            {
                Xlist.RemoveAt(0);
            }

            // Rebuild the points from scratch as (i, Xlist[i]), so the x axis always runs from 0
            // to Count-1.
            XPoints.Clear();
            for (int i = 0; i < Xlist.Count; i++) {
                XPoints.Add(new DataPoint(i, Xlist[i]));
            }
        }

        string formatDouble(double dvalue) {
            // Two decimal places, formatted with the current culture.
            return dvalue.ToString("0.00");
        }

        public double UpdateValue(double x, double y, double z) {
            // 更新数值文本
           
            AddPoint(x, y, z);
            // Update the plot first, then the text, then the magnitude.
            XValue.Text = formatDouble(x);
            YValue.Text = formatDouble(y);
            ZValue.Text = formatDouble(z);

            // 计算 XYZ 外磁场强度
            double outerMagneticFieldMagnitude = Math.Sqrt(x * x + y * y + z * z);
            fanName.Text = formatDouble(outerMagneticFieldMagnitude);
            return outerMagneticFieldMagnitude;
        }

       

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the control's own Name as its caption.
            this.SensorName.Text = this.Name;
        }

        /// <summary>
        /// 滤波器
        /// </summary>
        /// <param name="sensorValueArr"></param>
        /// <param name="meadtimes"></param>
        /// <returns></returns>
        private List<double> GetRawSensorMean(List<double> sensorValueArr, int meadtimes = 10)
        {
            // Moving average over the last meadtimes sample arrays; values below 1 are treated as
            // 1.
            int meadtimesTemp = meadtimes;
            if (meadtimesTemp < 1) meadtimesTemp = 1;

            List<double> rawMaenSensor = new List<double>();

            // Store a copy of the input; until the window holds meadtimes arrays the method
            // returns null.
            this.GeomagneticFieldList.Add(sensorValueArr.ToArray());
            while (this.GeomagneticFieldList.Count < meadtimesTemp) return null;
            // Trim to the newest meadtimes arrays, for example with meadtimes 3, the 4th call
            // keeps calls 2 to 4.
            while (this.GeomagneticFieldList.Count > meadtimesTemp)
            {
                this.GeomagneticFieldList.RemoveAt(0);
            }

            // Average each component index across the window; a stored array shorter than the
            // current input throws IndexOutOfRangeException.
            for (int i = 0; i < sensorValueArr.Count; i++)
            {
                double total = 0.0; //某个值的总和
                foreach (double[] raw in this.GeomagneticFieldList)
                {
                    total += raw[i];
                }
                // For example, values 1, 2 and 3 at one index give 2.
                double meanValue = total / this.GeomagneticFieldList.Count;
                rawMaenSensor.Add(meanValue);
            }
            return rawMaenSensor;
        }
    }
}
