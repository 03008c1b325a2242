/*
 * Measures a head circumference from the drawn ellipse and turns it into a gestational age and a
 * due date shown in the result label. DrawResult gets the scale, estimates the perimeter from the
 * ellipse's semi-axes, then calls measureGaHC, which looks the value up in HC_GA through CalGA and
 * fills stringGA and stringEDD for the label text. HitTest checks the label before the anchors and
 * the result area, and sets IsHitlabel, which the next DrawResult uses to colour the label.
 */
using OldUSKit.USDSC;
using ScanConversion.ScanConversionPackage;
using FenvoDex.USMeasures;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using USModels;

namespace FenvoDex
{
	public class USMeasureBBHC : USMeasureBBArea
	{
		private const double r2d = 180.0 / Math.PI;

		/// <summary>
		/// Lookup pairs of circumference against age, the age coded as weeks times ten plus days,
		/// so 130 reads as 13w+0d; the first and last rows carry -1 as their age.
		/// </summary>
		public static int[][] HC_GA = new int[][] { new int[]{70, -1}, new int[]{80, 130}, new int[]{90, 140},
			new int[]{105, 150}, new int[]{121, 160}, new int[]{135, 170},new int[]{149, 180}, new int[]{163, 190}, new int[]{175, 200},
			new int[]{188, 210}, new int[]{199, 220}, new int[]{210, 230},new int[]{221, 240}, new int[]{231, 250}, new int[]{241, 260},
			new int[]{251, 270}, new int[]{261, 280}, new int[]{269, 290},new int[]{277, 300}, new int[]{285, 310}, new int[]{293, 320},
			new int[]{301, 330}, new int[]{309, 340}, new int[]{316, 350},new int[]{323, 360}, new int[]{330, 370}, new int[]{337, 380},
			new int[]{344, 390}, new int[]{350, 400}, new int[]{356, 410},new int[]{366, -1}};

		protected string stringGA = "";
		protected string stringEDD = "";
		protected string Meas_info_GA = "";
		protected string Meas_info_GA_HC = "";
		protected string Meas_info_EDD = "";

		public USMeasureBBHC(string meas_info_GA, string meas_info_EDD, string meas_info_GA_HC)
			: base(meas_info_GA,meas_info_GA_HC)
		{
			Meas_info_GA = meas_info_GA;
			Meas_info_GA_HC = meas_info_GA_HC;
			Meas_info_EDD = meas_info_EDD;
		}

		protected void measureGaHC(float HC)
		{
			int ga = CalGA(HC, HC_GA);
			// A negative age from CalGA shows a dash for both the age and the due date.
			if (ga < 0)
			{
				stringGA = Meas_info_GA + ":-";
				stringEDD = Meas_info_EDD + ":-";
				return;
			}
			// The age splits into weeks and days: ga 205 gives 20 weeks and 5 days.
			long gestationalWeek = ga/10;
			int gestationalDay = ga%10;
			string otherstr = " " + gestationalWeek + "w+" + gestationalDay + "d";
			DateTime now = DateTime.Now;
			DateTime start = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			TimeSpan ts = now.Subtract(start);
			// Adds the days left until 40 weeks, in milliseconds, to the milliseconds elapsed
			// since start: 20w+5d leaves 140 - 5 = 135 days. Ages past 40 weeks give a negative
			// term, which moves the date before today.
			long milliSeconds = (ts.Ticks / 10000) + ((40 - gestationalWeek) * 7 - gestationalDay) * 24 * 60 * 60 * 1000;
			// Appending four zeros multiplies by 10000 and turns milliseconds back into ticks.
			// Because start is both subtracted and added back, edd is today plus the remaining
			// days, with time below a millisecond dropped.
			long numberTicksStr = long.Parse(milliSeconds.ToString() + "0000");
			TimeSpan toNow2 = new TimeSpan(numberTicksStr);
			DateTime edd = start.Add(toNow2);
			string eddstr = edd.ToString("yyyy-M-d");
			stringGA = Meas_info_GA + ":" + otherstr;
			stringEDD = Meas_info_EDD + ":" + eddstr;
		}

		protected override void DrawResult(Canvas canvas)
		{
			Canvas.SetLeft(measureInfo, resultRect.left);
			Canvas.SetTop(measureInfo, resultRect.top + 0);
			scale = CalculateNewScale(canvas);
			// A negative scale shows "--" and skips the age and due-date lines.
			if (scale < 0)
			{
				measureInfo.Content = Meas_info_GA_HC + ": --";
				this.Height = measureInfo.ActualHeight;
				return;
			}
			double ellipticalMajorAxis = 0f;
			double ellipticalMinorAxis = 0f;
			// The larger of width and height is taken as the major diameter, so the ellipse's
			// orientation does not matter; halving each diameter gives the semi-axes.
			if (ellipse.Width >= ellipse.Height)
			{
				ellipticalMajorAxis = ellipse.Width / 2.0f;
				ellipticalMinorAxis = ellipse.Height / 2.0f;
			}
			else
			{
				ellipticalMinorAxis = ellipse.Width / 2.0f;
				ellipticalMajorAxis = ellipse.Height / 2.0f;
			}
			// Perimeter approximation 2πb + 4(a − b), which is exact for a circle: a = 50 and b =
			// 40 px give about 291.3 px, then scale converts it to mm.
			double ellipticalC = (2 * Math.PI * ellipticalMinorAxis + 4 * (ellipticalMajorAxis - ellipticalMinorAxis)) * scale;
			float result = Convert.ToSingle(ellipticalC);
			measureGaHC(result);
			measureInfo.Content = Meas_info_GA_HC + ":" + FormatDouble(ellipticalC) + "mm" + "\r\n" + stringGA + "\r\n" + stringEDD;
			this.Height = measureInfo.ActualHeight;
			Panel.SetZIndex(measureInfo, -2);
			if (IsHitlabel)
			{
				measureInfo.Background = Brushes.Green;
				measureInfo.IsShowClose = true;
			}
			else
			{
				measureInfo.Background = Brushes.Transparent;
				measureInfo.IsShowClose = false;
			}
			// Any exception from reading the bitmap source is swallowed, so the label is still
			// added below.
			try
			{
				measureInfo.AnchorImage = AnchorBitmap.Source;
			}
			catch (Exception)
			{
			}
			if ((!canvas.Children.Contains(measureInfo)))
			{
				canvas.Children.Add(measureInfo);
			}
		}

		public override USMark HitTest(Point point)
		{
			double x = point.X;
			double y = point.Y;
			// Strict bounds, so a point on the label's edge is not a hit.
			if (x > Canvas.GetLeft(measureInfo) && x < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
				&& y > Canvas.GetTop(measureInfo) && y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
			{
				IsHitlabel = true;
				return this;
			}
			else
			{
				IsHitlabel = false;
			}

			// Anchors are tried newest first, so where they overlap the third wins; each miss sets
			// SelectedAnchor to null.
			if (thirdAnchor != null)
			{
				SelectedAnchor = thirdAnchor.HitTest(point);
				if (SelectedAnchor != null)
				{
					return this;
				}
			}
			if (secondAnchor != null)
			{
				SelectedAnchor = secondAnchor.HitTest(point);
				if (SelectedAnchor != null)
				{
					return this;
				}
			}
			if (firstAnchor != null)
			{
				SelectedAnchor = firstAnchor.HitTest(point);
				if (SelectedAnchor != null)
				{
					return this;
				}
			}
			if (ResultHitTest(point))
			{
				resultSelected = true;
				return this;
			}
			SelectedAnchor = null;
			resultSelected = false;
			return null;
		}

		public override void Deselect()
		{
			IsHitlabel = false;
			SelectedAnchor = null;
			resultSelected = false;
		}

		public void DrawPath()
		{
			PathGeometry pathGeometry = new PathGeometry();
			Path path = new Path();
			path.Stroke = Brushes.Red;
			path.StrokeThickness = 1;

			PathFigureCollection myPathFigureCollection = new PathFigureCollection();
			PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();
			myPathSegmentCollection.Add(new LineSegment(new Point(10, 10), true));
			myPathSegmentCollection.Add(new LineSegment(new Point(10, 222), true));
			myPathSegmentCollection.Add(new LineSegment(new Point(222, 222), true));
			myPathSegmentCollection.Add(new LineSegment(new Point(222, 10), true));
			EllipseGeometry myEllipseGeometry = new EllipseGeometry();
		}

		public override void Clear(Canvas canvas)
		{
			// Walking backwards keeps the indices of unvisited children stable during removal;
			// index 0 is never touched.
			for (int i = canvas.Children.Count - 1; i >= 1; i--)
			{
				if (!(canvas.Children[i] is Grid))
				{
					canvas.Children.Remove(canvas.Children[i]);
				}
				// Every child after index 0 is removed except Grids (the viewer's own controls).
			}
		}
	}
}
