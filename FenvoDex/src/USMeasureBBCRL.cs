/*
 * Turns a length measurement into a three-line label: the length in mm, a gestational age looked
 * up in CRL_GA, and a due date derived from that age and the current clock. DrawResult gets a
 * scale from the base and converts it with CalcLength. It passes the length to measureGaCRL, which
 * fills the stringGA and stringEDD fields, and DrawResult then joins them under the length line.
 * HitTest and Deselect maintain the selection flags that DrawResult uses to choose the label
 * background.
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
    public class USMeasureBBCRL : USMeasureBBLength
    {
		private String Meas_info_GA = "";
		private String Meas_info_EDD = "";
		private String Meas_info_GA_CRL = "";

		//CRL与gestational age的对应表
		public static int[][] CRL_GA = new int[][]{
                new int[] {50, -1}, new int[] { 55, 62 }, new int[] { 60, 63 }, new int[] { 65, 64 }, new int[] { 75, 65 }, new int[] { 80, 66 }, new int[] { 90, 70 },
                new int[] {95, 71 }, new int[] { 100, 72 }, new int[] { 110, 73 }, new int[] { 120, 74 }, new int[] { 130, 75 }, new int[] { 140, 76 },
                new int[] {150, 80 }, new int[] { 160, 81 }, new int[] { 170, 82 }, new int[] { 180, 83 }, new int[] { 190, 84 }, new int[] { 200, 85 },
                new int[] {210, 86 }, new int[] { 220, 90 }, new int[] { 230, 91 }, new int[] { 240, 92 }, new int[] { 250, 93 }, new int[] { 260, 94 },
                new int[] {300, 100 }, new int[] { 320, 101 }, new int[] { 330, 102 }, new int[] { 340, 103 }, new int[] { 360, 104 }, new int[] { 370, 105 },
                new int[] {390, 106 }, new int[] { 400, 110 }, new int[] { 420, 111 }, new int[] { 430, 112 }, new int[] { 450, 113 }, new int[] { 460, 114 },
                new int[] {480, 115 }, new int[] { 500, 116 }, new int[] { 510, 120 }, new int[] { 530, 121 }, new int[] { 550, 122 }, new int[] { 570, 123 },
                new int[] {590, 124 }, new int[] { 610, 125 }, new int[] { 630, 126 }, new int[] { 640, 130 }, new int[] { 660, 131 }, new int[] { 680, 132 },
                new int[] {700, 133 }, new int[] { 720, 134 }, new int[] { 740, 135 }, new int[] { 760, 136 }, new int[] { 780, 140 }, new int[] {800, -1}
            };

		protected String stringGA;
		protected String stringEDD;

		// 构造函数1
		public USMeasureBBCRL(String meas_info_GA, String meas_info_EDD, String meas_info_GA_CRL) : base("USMeasureBBCRL")
        {
			this.Meas_info_GA = meas_info_GA;
			this.Meas_info_EDD = meas_info_EDD;
			this.Meas_info_GA_CRL = meas_info_GA_CRL;
		}

        /// <summary>
        /// Inside this method the unqualified stringGA is a local that shadows the field, and the
        /// field is written only through this.
        /// </summary>
        protected void measureGaCRL(float CRL)
        {
            //gestational age is ***w+***d
            String stringGA = "-";
            //gestational age is ***
            long gaNum = 0;
            //gestational age in day
            long gaDay = 0;

            //get the value of ga
            int gaTemp = CalGA(CRL * 10, CRL_GA);
            // The length is scaled by 10 before the lookup. The table's first and last rows hold
            // -1, and any negative result leaves both lines as "-" with no date computed.
            if (gaTemp < 0)
            {
                this.stringGA = Meas_info_GA + ":-";
                this.stringEDD = Meas_info_EDD + ":-";
                return;
            }

            // Table values pack the age as weeks*10 + days, so 73 splits into 7 weeks and 3 days
            // and is shown as " 7w+3d".
            gaNum = (long)(gaTemp / 10);
            gaDay = (long)(gaTemp % 10);
            stringGA = " " + gaNum + "w+" + gaDay + "d";

            // The due date is today plus the days left to 40 weeks. For example, 7w3d gives
            // (40-7)*7-3 = 228 days, so the date shown is 228 days after now. toNow is measured
            // from the local 1970 origin and is truncated to whole milliseconds before the days
            // are added.
            DateTime dtNow = DateTime.Now;
            DateTime dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            System.TimeSpan toNow = new TimeSpan(dtNow.Subtract(dt1970).Ticks);
            //估计的中孕剩余天数
            long remainingDays = (40 - gaNum) * 7 - gaDay;
            long MidGa = toNow.Ticks / 10000 + remainingDays * 24 * 60 * 60 * 1000;

            // Appending four zeros to the millisecond count multiplies it by 10000, turning it
            // into the 100-nanosecond ticks that TimeSpan expects. The result is then added back
            // to the same origin.
            long timestamp = long.Parse(MidGa.ToString() + "0000");
            System.TimeSpan span = new System.TimeSpan(timestamp);
            System.DateTime dtResult = dt1970.Add(span);
            // The pattern "yyyy-M-d" does not zero-pad the month or day.
            String edd = dtResult.ToString("yyyy-M-d");

            this.stringGA = Meas_info_GA + ":" + stringGA;
            this.stringEDD = Meas_info_EDD + ":" + edd;
        }

        public override void DrawResult(Canvas canvas)
		{
			// The label is added before the scale check, so it is on the canvas even when the
			// scale is unusable.
			if (!canvas.Children.Contains(measureInfo))
			{
				canvas.Children.Add(measureInfo);
			}
			//记录缩放信息至真实像素距离（计算公式）

			Canvas.SetLeft(measureInfo, resultRect.left);
			Canvas.SetTop(measureInfo, resultRect.top + 0);

			double flag = -1;

			flag = CalculateNewScale(canvas);
			// With no usable scale, all three lines show dashes and the method returns before the
			// z-index and background are set.
			if (flag < 0)
			{
				stringGA = Meas_info_GA + ":-";
				stringEDD = Meas_info_EDD + ":-";
				measureInfo.Content = Meas_info_GA_CRL + ":--" + "\r\n" + stringGA + "\r\n" + stringEDD;
				this.Height = measureInfo.ActualHeight;
				return;
			}
			else
			{
				measureGaCRL(CalcLength(flag));
				// The same scale feeds both the age lookup and the displayed mm value.
				measureInfo.Content = Meas_info_GA_CRL + ":" + FormatDouble(CalcLength(flag)) + "mm\r\n" + stringGA + "\r\n" + stringEDD;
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
				// Any exception from reading AnchorBitmap.Source is swallowed, leaving AnchorImage
				// unchanged.
				measureInfo.AnchorImage = AnchorBitmap.Source;
			}
			catch (Exception e)
			{

			}
		}

		public override USMark HitTest(Point point)
		{
			// The label box wins over the anchors: the second anchor is tried before the first,
			// and the result area is tried last.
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
				// The reverse walk from the end keeps each removal from shifting indices that are
				// still to be checked. Index 0 is never visited.
				if(!(canvas.Children[i] is Grid))
				{
					canvas.Children.Remove(canvas.Children[i]);
				}
			}
		}

	}
}
