/*
 * Shows three readings and their magnitude as two-decimal text and plots each as a rolling OxyPlot
 * line, with one of the four lines visible at a time. The constructor builds one model with four
 * series bound to point lists, adds a PlotView to the grid and selects the X line. Each
 * UpdateValue call computes the magnitude, then AddPoint appends the four values to their
 * histories, trims each to MaxPointCount and rebuilds the bound point lists before one redraw.
 * Show only switches which series is visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using USMeasures;


using System.Collections;

using FenvoDex.Model;

using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace FenvoDex.Controls
{
	/// <summary>
	/// Magnetic3ValueControl.xaml 的交互逻辑
	/// </summary>
	public partial class Magnetic3ValueControl : UserControl
	{
		private PlotView plot1;

		/// <summary>
		/// Length of each rolling history; when a 223rd value arrives the oldest is dropped, so the
		/// x axis spans 0 to 221.
		/// </summary>
		public int MaxPointCount { get; } = 222;

		public PlotModel MyModel { get; private set; }

		/// <summary>
		/// Each list is the ItemsSource of its series; AddPoint clears and refills it, so the
		/// series picks up the new points on the next redraw.
		/// </summary>
		public IList<DataPoint> XPoints { get; private set; }
		public IList<DataPoint> YPoints { get; private set; }
		public IList<DataPoint> ZPoints { get; private set; }
		public IList<DataPoint> SqrtPoints { get; private set; }

		/// <summary>
		/// Series for X, Y, Z and the magnitude, drawn as 0.6-thick red, green, blue and deep pink
		/// lines by the constructor.
		/// </summary>
		private OxyPlot.Series.LineSeries XLineSeries = new OxyPlot.Series.LineSeries();
		private OxyPlot.Series.LineSeries YLineSeries = new OxyPlot.Series.LineSeries();
		private OxyPlot.Series.LineSeries ZLineSeries = new OxyPlot.Series.LineSeries();
		private OxyPlot.Series.LineSeries SqrtLineSeries = new OxyPlot.Series.LineSeries();

		/// <summary>
		/// Raw value histories, oldest first; the plotted point lists are rebuilt from these on
		/// every update.
		/// </summary>
		List<double> Xlist = new List<double>();
		List<double> Ylist = new List<double>();
		List<double> Zlist = new List<double>();
		List<double> Sqrtlist = new List<double>();

		public Magnetic3ValueControl()
		{
			InitializeComponent();

			MyModel = new PlotModel();

			// Seed points shown until the first update; the first AddPoint clears them and leaves
			// a single point at index 0.
			XPoints = new List<DataPoint> {
				new DataPoint(0d,4),
				new DataPoint(10d,13),
				new DataPoint(20d,15),
				new DataPoint(30d,16),
				new DataPoint(40d,12),
				new DataPoint(50d,12),
			};

			YPoints = new List<DataPoint> {
				new DataPoint(0d,4),
				new DataPoint(10d,13),
				new DataPoint(20d,33),
				new DataPoint(30d,16),
				new DataPoint(40d,12),
				new DataPoint(50d,12),
			};

			ZPoints = new List<DataPoint> {
				new DataPoint(0d,4),
				new DataPoint(10d,13),
				new DataPoint(20d,15),
				new DataPoint(30d,16),
				new DataPoint(40d,33),
				new DataPoint(50d,12),
			};

			SqrtPoints = new List<DataPoint> {
				new DataPoint(0d,4),
				new DataPoint(10d,13),
				new DataPoint(20d,15),
				new DataPoint(30d,16),
				new DataPoint(40d,33),
				new DataPoint(50d,12),
			};

			XLineSeries.StrokeThickness = 0.6;
			XLineSeries.Color = OxyColors.Red;

			XLineSeries.ItemsSource = XPoints;
			MyModel.Series.Add(XLineSeries);

			YLineSeries.StrokeThickness = 0.6;
			YLineSeries.Color = OxyColors.Green;

			YLineSeries.ItemsSource = YPoints;
			MyModel.Series.Add(YLineSeries);

			ZLineSeries.StrokeThickness = 0.6;
			ZLineSeries.Color = OxyColors.Blue;

			ZLineSeries.ItemsSource = ZPoints;
			MyModel.Series.Add(ZLineSeries);

			SqrtLineSeries.StrokeThickness = 0.6;
			SqrtLineSeries.Color = OxyColors.DeepPink;

			SqrtLineSeries.ItemsSource = SqrtPoints;
			MyModel.Series.Add(SqrtLineSeries);


			plot1 = new PlotView();
			plot1.Background = System.Windows.Media.Brushes.Transparent;
			plot1.Model = this.MyModel;
			MyModel.PlotMargins = new OxyThickness(36, 0, 0, 0);
			this.grid.Children.Add(plot1);

			// Starts with only the X line visible.
			this.Show(XAxisShow.X);
		}

		private void AddPoint(double x, double y, double z, double sqrt)
		{
			AddPoint(x, Xlist, XLineSeries, XPoints);
			AddPoint(y, Ylist, YLineSeries, YPoints);
			AddPoint(z, Zlist, ZLineSeries, ZPoints);
			AddPoint(sqrt, Sqrtlist, SqrtLineSeries, SqrtPoints);

			// One redraw after all four series are refilled; passing true makes OxyPlot re-read
			// the ItemsSource data.
			this.MyModel.InvalidatePlot(true);
		}

		/// <summary>
		/// The checks are independent; a value matching none of the four leaves visibility as it
		/// was but still redraws.
		/// </summary>
		public void Show(XAxisShow xAxis)
		{
			if(xAxis==XAxisShow.X)
			{
				XLineSeries.IsVisible = true;
				YLineSeries.IsVisible = false;
				ZLineSeries.IsVisible = false;
				SqrtLineSeries.IsVisible = false;
			}

			if (xAxis == XAxisShow.Y)
			{
				XLineSeries.IsVisible = false;
				YLineSeries.IsVisible = true;
				ZLineSeries.IsVisible = false;
				SqrtLineSeries.IsVisible = false;
			}

			if (xAxis == XAxisShow.Z)
			{
				XLineSeries.IsVisible = false;
				YLineSeries.IsVisible = false;
				ZLineSeries.IsVisible = true;
				SqrtLineSeries.IsVisible = false;
			}

			if (xAxis == XAxisShow.Sqrt)
			{
				XLineSeries.IsVisible = false;
				YLineSeries.IsVisible = false;
				ZLineSeries.IsVisible = false;
				SqrtLineSeries.IsVisible = true;
			}

			this.MyModel.InvalidatePlot(true);
		}

		/// <summary>
		/// The parameters shadow the fields of the same names, so the caller decides which history
		/// and point list are changed.
		/// </summary>
		void AddPoint(double x, List<double> Xlist, OxyPlot.Series.LineSeries XLineSeries, IList<DataPoint> XPoints)
		{
			Xlist.Add(x);
			// Only one value is added per call, so removing one item keeps the count at or below
			// MaxPointCount.
			if (Xlist.Count > MaxPointCount)
			{
				Xlist.RemoveAt(0);
			}

			// Points are renumbered from 0 on each call, so x is a sample index, not a time; after
			// a trim every point shifts left by one.
			XPoints.Clear();
			for (int i = 0; i < Xlist.Count; i++)
			{
				XPoints.Add(new DataPoint(i, Xlist[i]));
			}
		}

		/// <summary>
		/// Always two decimals in the current culture, e.g. 3.14159 becomes "3.14".
		/// </summary>
		string formatDouble(double dvalue)
		{
			return dvalue.ToString("0.00");
		}

		double offsetX = 0,offsetY =0,offsetZ=0;

		/// <summary>
		/// 显示数值
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		public void UpdateValue(double x,double y,double z)
		{
			this.XValue.Text = formatDouble(x);
			this.YValue.Text = formatDouble(y);
			this.ZValue.Text = formatDouble(z);

			// Euclidean magnitude of the three components, e.g. x=3, y=4, z=0 gives 5, shown as
			// "5.00" and plotted on the fourth line.
			double d = Math.Sqrt(x * x + y * y + z * z);

			this.AddPoint(x, y, z, d);

			this.fanName.Text = formatDouble(d);
		}

		/// <summary>
		/// Shows the control's Name as the sensor label once the control has loaded.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.SensorName.Text = this.Name;
		}

		/// <summary>
		/// Sliding window of past samples for GetRawSensorMean, oldest first; each entry is an
		/// array copy of the list passed in.
		/// </summary>
		List<double[]> GeomagneticFieldList = new List<double[]>();

		/// <summary>
		/// 计算连续meadtimes 次的数值平均
		/// </summary>
		/// <param name="sensorValueArr">当前一次磁力计数据</param>
		/// <param name="meadtimes"></param>
		/// <returns></returns>
		private List<double> GetRawSensorMean(List<double> sensorValueArr, int meadtimes = 10)
		{
			// A window below one is raised to one, so a single sample is returned as its own mean.
			int mtimes = meadtimes;
			if (mtimes < 1)
			{
				mtimes = 1;
			}
			List<double> rawsensorvalues = new List<double>();
			GeomagneticFieldList.Add(sensorValueArr.ToArray());
			// Until the window is full the method returns null; with meadtimes 10 the first nine
			// calls give null.
			if (GeomagneticFieldList.Count < mtimes) { return null; }
			// A loop rather than one removal, so passing a smaller meadtimes than before shrinks
			// the window at once.
			while (GeomagneticFieldList.Count > mtimes)
			{
				GeomagneticFieldList.RemoveAt(0);
			}
			//计算平均值
			for (int i = 0; i < sensorValueArr.Count; i++)
			{
				// Each stored sample needs at least as many entries as the current one; e.g. with
				// a window of 2, samples [1, 2] and [3, 4] average to [2, 3].
				double sumvalue = 0;
				foreach (double[] m in GeomagneticFieldList)
				{
					sumvalue += m[i];
				}
				double avg = sumvalue / GeomagneticFieldList.Count;
				rawsensorvalues.Add(avg);
			}
			return rawsensorvalues;
		}
	}
}
