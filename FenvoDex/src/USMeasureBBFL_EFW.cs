/*
 * Shows a length measurement in mm together with a weight estimate from a linear formula, as a
 * two-line label. DrawResult stores the base scale in the scale member, converts it with
 * CalcLength, and passes the length to measureGaBPD_EFW. That method fills the stringFL and
 * stringEFW fields, which DrawResult joins into the label before styling it and adding it to the
 * canvas. HitTest and Deselect manage the selection flags that choose the label's background and
 * close button.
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
    public class USMeasureBBFL_EFW : USMeasureBBLength
    {
        private String Meas_info_GA_FL = "";
        private String MeasureEFW = "";

        protected String stringFL;
        protected String stringEFW;

        // 构造函数1
        public USMeasureBBFL_EFW(String meas_info_GA_FL, String measureEFW) : base("USMeasureBBFL_EFW")
        {
            this.Meas_info_GA_FL = meas_info_GA_FL;
            this.MeasureEFW = measureEFW;
        }

        /// <summary>
        /// Despite its name, this takes the FL length and fills stringFL and stringEFW.
        /// </summary>
        protected void measureGaBPD_EFW(float FL)
        {
            String temp = calcEFW(FL);
            this.stringFL = Meas_info_GA_FL + ":" + FormatDouble(FL) + "mm";
            this.stringEFW = MeasureEFW + ":" + temp;
        }

        public override void DrawResult(Canvas canvas)
        {
            //记录缩放信息至真实像素距离（计算公式）

            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            // scale is not declared in this class, so the value just computed stays on the object,
            // even when it is negative.
            scale = CalculateNewScale(canvas);
            // A negative scale shows "--" on both lines and returns before the label is styled or
            // added to the canvas.
            if (scale < 0)
            {
                stringFL = Meas_info_GA_FL + ": --";
                stringEFW = MeasureEFW + ": --";
                measureInfo.Content = stringFL + "\r\n" + stringEFW;
                this.Height = measureInfo.ActualHeight;
                return;
            }
            measureGaBPD_EFW(CalcLength(scale));
            measureInfo.Content = stringFL + "\r\n" + stringEFW;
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
                // keeps its prior value.
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception e)
            {

            }
            // The label is added only once, and later calls just update its position and content.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        public override USMark HitTest(Point point)
        {
            // Hits are tried in order: label box, second anchor, first anchor, result area. The
            // first match returns this.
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
                // Iterating backward means each removal shifts only children that were already
                // checked. Index 0 is always kept.
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }

        private string calcEFW(float FL)
        {
            // Example: an FL of 50 mm gives 747.42*5 - 2232.56 = 1504.54, shown as "1504.5g"
            // because the g is a literal character. An FL at or below about 29.87 mm gives zero or
            // less and shows "--".
            float value = 747.42f * FL / 10 - 2232.56f;
            if (value <= 0)
            {
                return "--";
            }
            return value.ToString("0.0g");
        }

    }
}
