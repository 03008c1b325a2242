/*
 * Turns an ellipse fitted to the fetal head into a head circumference in millimetres, then into a
 * gestational age and an expected due date using the HC_GA table. DrawResult reads the ellipse
 * size, estimates the perimeter, and hands it to measureGaHC, which fills stringGA and stringEDD.
 * DrawResult then writes all three into the measureInfo label. HitTest, Deselect and Clear follow
 * the same label-first selection and canvas clean-up pattern as the length measure, but HitTest
 * also checks a third anchor.
 */
using FenvoDex.USMeasures;

using USModels;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace FenvoDex
{
    /// <summary>
    /// Head circumference taken from a fitted ellipse, giving gestational age and due date.
    /// </summary>
    public class USMeasureHC : USMeasureArea
    {
        //孕龄换算表
        public static int[][] HC_GA =
        {
           new int[]{  70, -1 }, new int[]{ 80, 130 }, new int[]{ 90, 140 }, new int[]{ 105, 150 }, new int[]{ 121, 160 },
           new int[]{ 135, 170 }, new int[]{ 149, 180 }, new int[]{ 163, 190 }, new int[]{ 175, 200 }, new int[]{ 188, 210 },
           new int[]{ 199, 220 }, new int[]{ 210, 230 }, new int[]{ 221, 240 }, new int[]{ 231, 250 }, new int[]{ 241, 260 },
           new int[]{ 251, 270 }, new int[]{ 261, 280 }, new int[]{ 269, 290 }, new int[]{ 277, 300 }, new int[]{ 285, 310 },
           new int[]{ 293, 320 }, new int[]{ 301, 330 }, new int[]{ 309, 340 }, new int[]{ 316, 350 }, new int[]{ 323, 360 },
           new int[]{ 330, 370 }, new int[]{ 337, 380 }, new int[]{ 344, 390 }, new int[]{ 350, 400 }, new int[]{ 356, 410 },
           new int[]{ 366, -1 }
        };
        /// <summary>
        /// Number of degrees in one radian.
        /// </summary>
        const double r2d = 57.29577951308232;
        /// <summary>
        /// Filled by measureGaHC and read straight after by DrawResult, so they always describe the
        /// circumference from the current draw.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;

        /// <summary>
        /// Label prefixes passed in by the constructor; each shown line of the result starts with
        /// one of them and a colon.
        /// </summary>
        private string Meas_info_GA = "";
        private string Meas_info_EDD = "";
        private string Meas_info_GA_HC = "";

        public USMeasureHC(string meas_info_GA, string meas_info_EDD, string meas_info_GA_HC)
            : base("USMeasureHC", "USMeasureHC")
        {
            Meas_info_GA = meas_info_GA;
            Meas_info_EDD = meas_info_EDD;
            Meas_info_GA_HC = meas_info_GA_HC;
        }

        /// <summary>
        /// Takes a float because DrawResult converts the double circumference before the table
        /// lookup; CalGA's result is weeks*10+days, or negative when the circumference falls
        /// outside the usable table range.
        /// </summary>
        protected void measureGaHC(float HC)
        {
            //孕周
            string sGA = "-";
            long nWeek = 0;
            int nDay;
            //HC_GA
            int nGA_Day = CalGA(HC, HC_GA);
            if (nGA_Day < 0)
            {
                stringGA = Meas_info_GA + ":-";    //检查时的孕龄
                stringEDD = Meas_info_EDD + ":-";  //预产期
                return;
            }
            // For example, 175 gives 17 weeks and 5 days.
            nWeek = nGA_Day / 10;
            nDay = nGA_Day % 10;
            sGA = " " + nWeek + "w+" + nDay + "d";

            // Subtracting and re-adding the same 1970 base cancels out, so the due date is simply
            // now plus the remaining days, truncated to whole milliseconds.
            DateTime current = DateTime.Now;
            DateTime timezoneTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan myspan = current.Subtract(timezoneTime);

            // Days to 40 weeks. For example, at 17w+5d that is 23*7-5 = 156.
            long milliseconds = myspan.Ticks / 10000 + ((40 - nWeek) * 7 - nDay) * 24 * 3600 * 1000;
            // Milliseconds times 10000 gives ticks.
            long ticks = Int64.Parse(milliseconds.ToString() + "0000");//毫秒加4个0
            TimeSpan sinceEpoch = new TimeSpan(ticks);
            DateTime dt = timezoneTime.Add(sinceEpoch);
            // Month and day have no leading zero, for example 2025-3-7 style output.
            string newStr = dt.ToString("yyyy-M-d");

            stringGA = Meas_info_GA + ":" + sGA;    //检查时的孕龄
            stringEDD = Meas_info_EDD + ":" + newStr;  //预产期
        }

        protected override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            double a = 0;
            double b = 0;

            // a is always the longer semi-axis and b the shorter, so a - b is never negative.
            if (ellipse.Width >= ellipse.Height)
            {
                a = ellipse.Width / 2.0;
                b = ellipse.Height / 2.0;
            }
            else
            {
                b = ellipse.Width / 2.0;
                a = ellipse.Height / 2.0;
            }

            // Approximates the perimeter as 2*pi*b + 4*(a - b), then converts pixels to mm. For a
            // = 50 and b = 40 that is 251.3 + 40 = 291.3 px times scale.
            double HC = (2 * Math.PI * b + 4 * (a - b)) * scale;
            // The label below still shows the double value; only the age lookup uses the float.
            float fHC = Convert.ToSingle(HC);
            measureGaHC(fHC);

            measureInfo.Content = Meas_info_GA_HC + ":" + FormatDouble(HC) + "mm\r\n" + stringGA + "\r\n" + stringEDD;
            // ActualHeight comes from the last WPF layout pass, so after the text changes the new
            // height is seen only on a later draw; the group stacks labels from this value.
            Height = measureInfo.ActualHeight;

            // Z-index -2 keeps the label behind anything drawn at -1 or above, so anchors over it
            // can still be picked.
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
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Strict comparisons mean a point exactly on the label border counts as a miss.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            // Anchors are tried newest first, so the last one placed wins where they overlap.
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
            // Reached only when nothing matched, so no anchor stays selected for a later
            // SetPosition.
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

        /// <summary>
        /// Walks backwards so removing a child does not shift the indexes still to be visited; it
        /// removes every non-Grid child after index 0, not only this measure's own elements.
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }

        }

    }
}
