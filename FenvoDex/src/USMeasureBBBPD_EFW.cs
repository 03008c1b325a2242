/*
 * Shows a length measurement as a two-line label: the length in mm and a weight estimate computed
 * from it by a linear formula. DrawResult gets a scale from CalculateNewScale and turns it into a
 * length with CalcLength. It passes that length to measureGaBPD_EFW, which fills stringBPD and
 * stringEFW, and then styles the label and puts it on the canvas. HitTest and Deselect keep the
 * IsHitlabel, SelectedAnchor and resultSelected flags, and DrawResult reads IsHitlabel to pick the
 * label's background and close button.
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
    public class USMeasureBBBPD_EFW : USMeasureBBLength
    {
		private String Meas_info_GA_BPD = "";
		private String MeasureEFW = "";

		protected String stringBPD;
		protected String stringEFW;

		// 构造函数1
		public USMeasureBBBPD_EFW(String meas_info_GA_BPD, String measureEFW) : base(" ")
		{
			this.Meas_info_GA_BPD = meas_info_GA_BPD;
			this.MeasureEFW = measureEFW;
		}

		protected void measureGaBPD_EFW(float BPD)
        {
            String temp = calcEFW(BPD);
			this.stringBPD = Meas_info_GA_BPD + ":" + FormatDouble(BPD) + "mm";
			this.stringEFW = MeasureEFW + ":" + temp;
		}

        public override void DrawResult(Canvas canvas)
		{
			//记录缩放信息至真实像素距离（计算公式）

			Canvas.SetLeft(measureInfo, resultRect.left);
			Canvas.SetTop(measureInfo, resultRect.top + 0);

			// A negative scale means no usable length. Both lines then show "--" and the method
			// returns before the z-index, background and canvas insertion below, so a label not
			// yet on the canvas is not added here.
			double flag = -1;

			flag = CalculateNewScale(canvas);
			if (flag < 0)
			{
				stringBPD = Meas_info_GA_BPD + ": --";
				stringEFW = MeasureEFW + ": --";
				measureInfo.Content = stringBPD + "\r\n" + stringEFW;
				// ActualHeight comes from the last WPF layout pass, so it may not yet reflect the
				// content just assigned.
				this.Height = measureInfo.ActualHeight;
				return;
			}
			measureGaBPD_EFW(CalcLength(flag));
			measureInfo.Content = stringBPD + "\r\n" + stringEFW;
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
				// Any exception from reading AnchorBitmap.Source is swallowed, so AnchorImage
				// keeps its old value and the label is still added.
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
			// Checks run in a fixed order: the label box first (with strict bounds, so its edges
			// miss), then the second anchor, then the first anchor, then the result area. The
			// first match returns this; null means nothing was hit and every selection flag is
			// cleared.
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
				// Walking backward means each Remove shifts only children already visited, so none
				// is skipped.
				if(!(canvas.Children[i] is Grid)){
					canvas.Children.Remove(canvas.Children[i]);
				}
			}
		}

		private string calcEFW(float BPD)
        {
			// Example: a BPD of 80 mm gives 80/10*900-5200 = 2000, shown as "2000.0g" because the
			// g in the format is copied as a literal. A BPD at or below about 57.78 mm gives zero
			// or less and shows "--".
			float value = BPD / 10 * 900 - 5200;
			if(value <= 0)
            {
				return "--";
            }
			return value.ToString("0.0g");
        }

	}
}
