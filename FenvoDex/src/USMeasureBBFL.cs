/*
 * Displays a length measurement with a gestational age looked up in FL_GA and a due date counted
 * forward from today. DrawResult converts the base scale into a length, and measureFL turns that
 * length into the stringGA and stringEDD fields. DrawResult then joins them under the length line,
 * styles the label and adds it to the canvas. The selection flags set by HitTest and cleared by
 * Deselect decide the label's background and close button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FenvoDex;
using ScanConversion;
using TorriLin;
using System.Resources;
using USModels;
using System.Windows.Media;

namespace FenvoDex
{
    public class USMeasureBBFL : USMeasureBBLength
	{
		private String Meas_info_GA = "";
		private String Meas_info_EDD = "";
		private String Meas_info_GA_FL = "";
		//FL与gestational age的对应表
		public static int[][] FL_GA = new int[][]{
                new int[] {11, -1}, new int[] { 12, 130 }, new int[] { 14, 140 }, new int[] { 17, 150 }, new int[] { 21, 160 }, new int[] { 25, 170 }, new int[] { 27, 180 }, new int[] { 30, 190 }, new int[] { 33, 200 }, new int[] { 36, 210 },
                new int[] {39, 220 }, new int[] { 41, 230 }, new int[] { 44, 240 }, new int[] { 46, 250 }, new int[] { 48, 260 }, new int[] { 51, 270 }, new int[] { 53, 280 }, new int[] { 55, 290 }, new int[] { 57, 300 }, new int[] { 59, 310 },
                new int[] {61, 320 }, new int[] { 63, 330 }, new int[] { 65, 340 }, new int[] { 67, 350 }, new int[] { 69, 360 }, new int[] { 71, 370 }, new int[] { 72, 380 }, new int[] { 73, 390 }, new int[] { 74, 400 }, new int[] {75, -1},
            };

		protected String stringGA;
		protected String stringEDD;

		// 构造函数1
		public USMeasureBBFL(String meas_info_GA, String meas_info_EDD, String meas_info_GA_FL) : base(meas_info_GA)
        {
			this.Meas_info_GA = meas_info_GA;
			this.Meas_info_EDD = meas_info_EDD;
			this.Meas_info_GA_FL = meas_info_GA_FL;
		}

		/// <summary>
		/// The unqualified stringGA here is a local that shadows the field of the same name.
		/// </summary>
		protected void measureFL(float FL)
        {
            //gestational age is ***w+***d
            String stringGA = "-";
            //gestational age is ***
            long gaNum = 0;
            //gestational age in day
            long gaDay = 0;

            //get the value of ga
            int gaTemp = CalGA(FL, FL_GA);
			// The length goes to CalGA unscaled. The -1 rows at both ends of FL_GA mark the edges,
			// and any negative result shows "-" for the age and the date.
			if (gaTemp < 0)
			{
				this.stringGA = Meas_info_GA + ":-";
				this.stringEDD = Meas_info_EDD + ":-";
				return;
			}

			// Every non-negative FL_GA value is a multiple of 10, from 130 to 400, so the day part
			// is always 0. For example, 130 becomes 13 weeks 0 days, shown as "13w0d" with no
			// space or plus sign.
			gaNum = (long)(gaTemp / 10);
            gaDay = (long)(gaTemp % 10);
            stringGA = gaNum + "w" + gaDay + "d";

            // The due date is now plus (40 - weeks)*7 - days. For example, 13w0d adds 189 days,
            // while 40w0d adds 0 and shows today's date.
            DateTime dtNow = DateTime.Now;
            DateTime dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            System.TimeSpan toNow = new TimeSpan(dtNow.Subtract(dt1970).Ticks);
            //估计的中孕剩余天数
            long remainingDays = (40 - gaNum) * 7 - gaDay;
            long MidGa = toNow.Ticks / 10000 + remainingDays * 24 * 60 * 60 * 1000;

            // Appending "0000" to the millisecond total multiplies it by 10000, which gives
            // TimeSpan ticks.
            long timestamp = long.Parse(MidGa.ToString() + "0000");
            System.TimeSpan span = new System.TimeSpan(timestamp);
            System.DateTime dtResult = dt1970.Add(span);
            String edd = dtResult.ToString("yyyy-M-d");

            this.stringGA = Meas_info_GA + ":" + stringGA;
            this.stringEDD = Meas_info_EDD + ":" + edd;
        }

        public override void DrawResult(Canvas canvas)
		{
			//记录缩放信息至真实像素距离（计算公式）

			Canvas.SetLeft(measureInfo, resultRect.left);
			Canvas.SetTop(measureInfo, resultRect.top + 0);

			double flag = -1;

			flag = CalculateNewScale(canvas);
			// With no usable scale, only a single line is shown, and stringGA and stringEDD keep
			// their previous values. The method returns before the label is styled or added to the
			// canvas.
			if (flag < 0)
			{
				measureInfo.Content = Meas_info_GA_FL + ": --";
				this.Height = measureInfo.ActualHeight;
				return;
			}
			measureFL(CalcLength(flag));
			measureInfo.Content = Meas_info_GA_FL + ":" + FormatDouble(CalcLength(flag)) + "mm\r\n" + stringGA + "\r\n" + stringEDD;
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

			try
			{
				// Any exception thrown while reading the anchor bitmap is ignored, so drawing
				// continues.
				measureInfo.AnchorImage = AnchorBitmap.Source;
			}
			catch (Exception e)
			{

			}
			if (!canvas.Children.Contains(measureInfo))
			{
				canvas.Children.Add(measureInfo);
			}
		}

		public override USMark HitTest(Point point)
		{
			// Priority order is the label box, then the second anchor, then the first anchor, then
			// the result area. A miss everywhere clears every selection flag and returns null.
			if (point.X > Canvas.GetLeft(measureInfo) && point.X < (Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth)
					&& point.Y > Canvas.GetTop(measureInfo) && point.Y < (Canvas.GetTop(measureInfo) + measureInfo.ActualHeight))
			{
				IsHitlabel = true;
				return this;
			}
			else
			{
				IsHitlabel = false;
			}
			if (this.secondAnchor != null)
			{
				this.SelectedAnchor = this.secondAnchor.HitTest(point);
				if (this.SelectedAnchor != null)
				{
					return this;
				}
			}
			if (this.firstAnchor != null)
			{
				this.SelectedAnchor = this.firstAnchor.HitTest(point);
				if (this.SelectedAnchor != null)
				{
					return this;
				}
			}
			if (ResultHitTest(point))
			{
				resultSelected = true;
				return this;
			}
			else
			{
				resultSelected = false;
			}
			this.SelectedAnchor = null;
			resultSelected = false;
			return null;
		}

		public override void Deselect()
		{
			IsHitlabel = false;
			SelectedAnchor = null;
			resultSelected = false;
			return;
		}

		public override void Clear(Canvas canvas)
		{
			// Every child after index 0 is removed except Grids (the viewer's own controls).
			for (int i = canvas.Children.Count - 1; i >= 1; i--)
			{
				// Children are removed from the end down to index 1, so removals never shift the
				// ones still to be checked.
				if(!(canvas.Children[i] is Grid))
				{
					canvas.Children.Remove(canvas.Children[i]);
				}
			}
		}

	}
}
