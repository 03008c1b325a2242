/*
 * Turns a gestational sac length into an on-screen label. DrawResult gets the length from
 * CalcLength and passes it to measureGS, which works out a gestational age and an expected
 * delivery date. DrawResult then writes the length, age and date as three lines into the
 * measureInfo label. measureGS fills stringGA and stringEDD, so it must run before those strings
 * are read. HitTest tests the label, then the two anchors, then the result area, and stores what
 * it hit in IsHitlabel, SelectedAnchor and resultSelected; Deselect resets that state.
 */
using FenvoDex.USMeasures;
using USModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Media;

namespace FenvoDex
{
    public class USMeasureGS : USMeasureLength
    {
        //孕龄换算表
        public static int[][] GS_GA =
        {
            new int[] { 3, -1 }, new int[] { 4, 41 }, new int[] { 5, 42 }, new int[] { 6, 43 }, new int[] { 7, 44 },
            new int[] { 8, 45 }, new int[] { 9, 46 }, new int[] { 10, 50 }, new int[] { 11, 51 }, new int[] { 12, 52 },
            new int[] { 13, 53 }, new int[] { 14, 54 }, new int[] { 15, 55 }, new int[] { 16, 56 }, new int[] { 17, 60 },
            new int[] { 18, 61 }, new int[] { 19, 62 }, new int[] { 20, 63 }, new int[] { 21, 64 }, new int[] { 22, 65 },
            new int[] { 23, 66 }, new int[] { 24, 70 }, new int[] { 25, 71 }, new int[] { 26, 72 }, new int[] { 27, 73 },
            new int[] { 28, 74 }, new int[] { 29, 75 }, new int[] { 30, 76 }, new int[] { 31, 80 }, new int[] { 32, 81 },
            new int[] { 33, 82 }, new int[] { 34, 83 }, new int[] { 35, 84 }, new int[] { 36, 85 }, new int[] { 37, 86 },
            new int[] { 38, 90 }, new int[] { 39, 91 }, new int[] { 40, 92 }, new int[] { 41, 93 }, new int[] { 42, 94 },
            new int[] { 43, 95 }, new int[] { 44, 96 }, new int[] { 45, 100 }, new int[] { 46, 101 }, new int[] { 47, 102 },
            new int[] { 48, -1 }
        };

        /// <summary>
        /// Label prefixes set by the constructor; each one goes before a colon in the text built by
        /// measureGS and DrawResult.
        /// </summary>
        private string Meas_info_GA = "";
        private string Meas_info_EDD = "";
        private string Meas_info_GA_GS = "";
        /// <summary>
        /// Written by measureGS and read by DrawResult right after it; both end in a dash when no
        /// age is found.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;

        public USMeasureGS(string meas_info_GA, string meas_info_EDD, string meas_info_GA_GS)
            : base(typeof(USMeasureGS).ToString())
        {
            Meas_info_GA = meas_info_GA;
            Meas_info_EDD = meas_info_EDD;
            Meas_info_GA_GS = meas_info_GA_GS;
        }

        protected void measureGS(double GS)
        {
            //孕周
            string sGA = "-";
            long nWeek = 0;
            long nDay = 0;
            //GS_GA
            int nGA_Day = CalGA(GS, GS_GA);
            // A negative value from CalGA means no age was found, so both strings get the prefix
            // plus a dash and no date is worked out.
            if (nGA_Day < 0)
            {
                stringGA = Meas_info_GA + ":-";    //检查时的孕龄
                stringEDD = Meas_info_EDD + ":-";  //预产期
                return;
            }
            // Example: a value of 52 gives nWeek 5 and nDay 2, shown as " 5w+2d".
            nWeek = nGA_Day / 10;
            nDay = nGA_Day % 10;
            sGA = " " + nWeek + "w+" + nDay + "d";

            DateTime current = DateTime.Now;
            // timezoneTime is subtracted here and added back when dt is built, so the two cancel
            // and dt is simply the current time plus the days left to 40 weeks.
            DateTime timezoneTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan myspan = current.Subtract(timezoneTime);

            // Example for 5w+2d: (40 - 5) * 7 - 2 = 243 days, each day being 86,400,000 ms, added
            // to the milliseconds elapsed so far.
            long milliseconds = myspan.Ticks / 10000 + ((40 - nWeek) * 7 - nDay) * 24 * 3600 * 1000;
            // Appending four zeros multiplies the milliseconds by 10,000, the number of ticks in a
            // millisecond, because TimeSpan takes ticks.
            long ticks = Int64.Parse(milliseconds.ToString() + "0000");//毫秒加4个0
            TimeSpan sinceEpoch = new TimeSpan(ticks);
            DateTime dt = timezoneTime.Add(sinceEpoch);
            // Only the date is kept, without zero padding, so March shows as 3.
            string newStr = dt.ToString("yyyy-M-d");

            stringGA = Meas_info_GA + ":" + sGA;    //检查时的孕龄
            stringEDD = Meas_info_EDD + ":" + newStr;  //预产期
        }

        public override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);

            // The length is recomputed on every draw, so the label follows the anchors as they
            // move.
            double length = CalcLength();
            measureGS(length);
            measureInfo.Content = Meas_info_GA_GS + ":" + FormatDouble(length) + "mm\r\n" + stringGA + "\r\n" + stringEDD;
            // ActualHeight comes from the last layout pass. The group reads Height to place the
            // next member's result below this one.
            Height = measureInfo.ActualHeight;

            // A z-index of -2 draws the label behind canvas children with a higher z-index.
            Panel.SetZIndex(measureInfo, -2);
            // IsHitlabel is set by HitTest; a label that was hit is drawn green and shows its
            // close button.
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

            // Any exception while reading AnchorBitmap.Source leaves AnchorImage as it was, and
            // drawing carries on.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {

            }

            // One label is reused across draws, so it is added to the canvas only the first time.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }

        }

        public override USMark HitTest(Point point)
        {
            // The comparisons are strict, so a point exactly on the label's edge is not a hit. The
            // label is tested before the anchors, so it wins where they overlap.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;

            // The second anchor is tested before the first, so where both contain the point the
            // second one is selected.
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

            // When nothing is hit, all selection state is cleared. The group relies on this when
            // it probes with an out-of-range point.
            resultSelected = false;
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
        /// Every child after index 0 is removed except Grids (the viewer's own controls).
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // The loop runs backwards so that a removal does not shift children it has not yet
            // visited; index 0 is never examined.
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
