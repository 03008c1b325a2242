/*
 * Converts a length measurement into a three-line label: the length in mm, a gestational age
 * looked up in GS_GA, and a due date counted forward from today. DrawResult gets the scale from
 * the base and turns it into a length with CalcLength. measureGS uses that length to fill the
 * stringGA and stringEDD fields, which DrawResult appends under the length line. HitTest and
 * Deselect keep the selection flags that control the label's background and close button.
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
    public class USMeasureBBGS : USMeasureBBLength
	{
		private String Meas_info_GA = "";
		private String Meas_info_EDD = "";
		private String Meas_info_GA_GS = "";
		//GS与gestational age的对应表
		public static int[][] GS_GA = new int[][]{
                new int[] {3, -1}, new int[] { 4, 41 }, new int[] { 5, 42 }, new int[] { 6, 43 }, new int[] { 7, 44 }, new int[] { 8, 45 }, new int[] { 9, 46 }, new int[] { 10, 50 }, new int[] { 11, 51 }, new int[] { 12, 52 }, new int[] { 13, 53 }, new int[] { 14, 54 }, new int[] { 15, 55 },
                new int[] {16, 56 }, new int[] { 17, 60 }, new int[] { 18, 61 }, new int[] { 19, 62 }, new int[] { 20, 63 }, new int[] { 21, 64 }, new int[] { 22, 65 }, new int[] { 23, 66 }, new int[] { 24, 70 }, new int[] { 25, 71 }, new int[] { 26, 72 }, new int[] { 27, 73 }, new int[] { 28, 74 }, new int[] { 29, 75 },
                new int[] {30, 76 }, new int[] { 31, 80 }, new int[] { 32, 81 }, new int[] { 33, 82 }, new int[] { 34, 83 }, new int[] { 35, 84 }, new int[] { 36, 85 }, new int[] { 37, 86 }, new int[] { 38, 90 }, new int[] { 39, 91 }, new int[] { 40, 92 }, new int[] { 41, 93 }, new int[] { 42, 94 }, new int[] { 43, 95 },
                new int[] {44, 96 }, new int[] { 45, 100 }, new int[] { 46, 101 }, new int[] { 47, 102 }, new int[] { 48, -1 }
            };

		protected String stringGA;
		protected String stringEDD;

		// 构造函数1
		public USMeasureBBGS(String meas_info_GA, String meas_info_EDD, String meas_info_GA_GS) : base("USMeasureBBGS")
        {
			this.Meas_info_GA = meas_info_GA;
			this.Meas_info_EDD = meas_info_EDD;
			this.Meas_info_GA_GS = meas_info_GA_GS;
		}

		/// <summary>
		/// Within this method the unqualified stringGA refers to a local that shadows the field.
		/// </summary>
		protected void measureGS(float GS)
        {
            //gestational age is ***w+***d
            String stringGA = "-";
            //gestational age is ***
            long gaNum = 0;
            //gestational age in day
            long gaDay = 0;

            //get the value of ga
            int gaTemp = CalGA(GS, GS_GA);
			// The length is passed to CalGA unscaled. The table's first and last rows hold -1, and
			// any negative result leaves the age and the date as "-".
			if (gaTemp < 0)
			{
				this.stringGA = Meas_info_GA + ":-";
				this.stringEDD = Meas_info_EDD + ":-";
				return;
			}

			// Table values encode weeks*10 + days, so 52 becomes 5 weeks 2 days and is displayed
			// as " 5w+2d".
			gaNum = (long)(gaTemp / 10);
            gaDay = (long)(gaTemp % 10);
            stringGA = " " + gaNum + "w+" + gaDay + "d";

            // The date is now plus the days left to 40 weeks. For example, 5w2d adds (40-5)*7-2 =
            // 243 days.
            DateTime dtNow = DateTime.Now;
            DateTime dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            System.TimeSpan toNow = new TimeSpan(dtNow.Subtract(dt1970).Ticks);
            //估计的中孕剩余天数
            long remainingDays = (40 - gaNum) * 7 - gaDay;
            long MidGa = toNow.Ticks / 10000 + remainingDays * 24 * 60 * 60 * 1000;

            // The millisecond total gets "0000" appended, which multiplies it by 10000 into ticks.
            // It is then added to the local 1970 origin and formatted without zero padding.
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
			// With no usable scale, the label shows dashes on all three lines and returns before
			// it is styled or added to the canvas.
			if (flag < 0)
			{
				stringGA = Meas_info_GA + ":-";
				stringEDD = Meas_info_EDD + ":-";
				measureInfo.Content = Meas_info_GA_GS + ":--" + "\r\n" + stringGA + "\r\n" + stringEDD;
				this.Height = measureInfo.ActualHeight;
				return;
			}
			else
			{
				measureGS(CalcLength(flag));
				// The same scale drives both the age lookup and the displayed mm value.
				measureInfo.Content = Meas_info_GA_GS + ":" + FormatDouble(CalcLength(flag)) + "mm\r\n" + stringGA + "\r\n" + stringEDD;
				this.Height = measureInfo.ActualHeight;
			}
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
				// Any exception thrown while reading AnchorBitmap.Source is ignored, so the label
				// is still added below.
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
			// The label box is tested first with strict bounds, then the second anchor, the first
			// anchor and the result area. A complete miss clears the selection and returns null.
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
				// The backward loop lets a child be removed without skipping the next one. Index 0
				// is never removed.
				if(!(canvas.Children[i] is Grid)){
					canvas.Children.Remove(canvas.Children[i]);
				}
			}
		}
	}
}
