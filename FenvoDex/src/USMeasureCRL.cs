/*
 * Extends the inherited length measurement so that its on-canvas label shows the length, a GA text
 * in weeks and days, and an EDD date. DrawResult drives the flow. It passes the inherited
 * CalcLength to measureGaCRL, which looks the value up through CalGA against CRL_GA and stores the
 * two texts in stringGA and stringEDD. DrawResult then builds the label from those fields, so
 * measureGaCRL must run before the content is composed. HitTest, Deselect and DrawResult share the
 * IsHitlabel, SelectedAnchor and resultSelected flags, so a hit on the label turns it green with a
 * close button on the next draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvoDex
{
    public class USMeasureCRL : USMeasureLength
    {
        /// <summary>
        /// Label lines written by measureGaCRL and read by DrawResult: each is its prefix, a colon,
        /// and either a value or '-'.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;

        /// <summary>
        /// Prefixes from the constructor for the GA line, the EDD line and the length line of the
        /// label.
        /// </summary>
        private string Meas_info_GA = "";
        private string Meas_info_EDD = "";
        private string Meas_info_GA_CRL = "";
        /// <summary>
        /// Passes this class's full type name as the base constructor's string argument.
        /// </summary>
        public USMeasureCRL(string meas_info_GA, string meas_info_EDD, string meas_info_GA_CRL) : base(typeof(USMeasureCRL).ToString()) {
            Meas_info_GA = meas_info_GA;
            Meas_info_EDD = meas_info_EDD;
            Meas_info_GA_CRL = meas_info_GA_CRL;
        }

        /// <summary>
        /// Results go to stringGA and stringEDD rather than being returned. A negative CalGA result
        /// sets both to prefix plus ':-' and skips the date math.
        /// </summary>
        protected void measureGaCRL(double CRL)
        {
            string strGA = "-";
            long weekLong = 0;
            long dayLong = 0;
            // The length is scaled by ten before the lookup. The result is then read as weeks in
            // the tens and days in the units, e.g. 72 gives weekLong 7 and dayLong 2.
            int ga = CalGA(CRL * 10, CRL_GA);
            if (ga < 0) {
                stringGA = Meas_info_GA + ":-";
                stringEDD = Meas_info_EDD + ":-";
                return;
            }
            weekLong = ga / 10;
            dayLong = ga % 10;
            // Produces text such as ' 7w+2d'. The leading space sits after the colon added when
            // stringGA is built.
            strGA = " " + weekLong.ToString() + "w+" + dayLong.ToString() + "d"; ;
            // The date math works in milliseconds since 1970-01-01 converted to local time:
            // elapsed ticks divided by 10,000 give milliseconds, and the day offset is added to
            // that count.
            DateTime startTime = DateTime.Now;
            DateTime bgTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan ts = startTime.Subtract(bgTime);
            long currentTimeStamp = ts.Ticks / 10000 + (((40 - weekLong) * 7 - dayLong) * 24 * 60 * 60 * 1000);//(40-又是周+又是天)*一天的毫秒数
            // Appending '0000' to the decimal digits multiplies the millisecond count by 10,000,
            // turning it back into ticks. For ga = 72 the offset is (40 - 7) * 7 - 2 = 229 days,
            // so returnTime lands 229 days after now.
            Int64 Interval = long.Parse(currentTimeStamp + "0000");
            TimeSpan spanTime = new TimeSpan(Interval);
            DateTime returnTime = bgTime + spanTime;
            // The format has no leading zeros on month or day.
            string strEDD = returnTime.ToString("yyyy-M-d");
            stringGA = Meas_info_GA + ":" + strGA;
            stringEDD = Meas_info_EDD + ":" + strEDD;
        }

        /// <summary>
        /// CalcLength is evaluated twice: once for the lookup and once for the displayed
        /// millimetres.
        /// </summary>
        public override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top);
            measureGaCRL(CalcLength());
            measureInfo.Content = Meas_info_GA_CRL + ":" + FormatDouble(CalcLength()) + "mm" + "\r\n" + stringGA + "\r\n" + stringEDD;
            // ActualHeight comes from the last WPF layout pass of the label.
            Height = measureInfo.ActualHeight;
            // Z-index -2 puts the label behind canvas elements with higher indices.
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
            // Any exception while reading the anchor image is swallowed, leaving AnchorImage
            // unchanged.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception excep)
            {
            }
            // WPF throws when an element that already has a parent panel is added again, so the
            // label is added only on the first draw.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }

        }

        /// <summary>
        /// Checks the label first, then the second anchor, the first anchor and finally the result
        /// area. The first hit returns this, and a miss on all of them clears the selection state
        /// and returns null. The label test uses strict bounds, so a point exactly on its edge
        /// misses.
        /// </summary>
        public override USMark HitTest(Point point)
        {
            if (point.X > Canvas.GetLeft(measureInfo)
                    && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                    && point.Y > Canvas.GetTop(measureInfo)
                    && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }

            IsHitlabel = false;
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

            if (ResultHitTest(point) == true)
            {
                resultSelected = true;
                return this;
            }
            else
            {
                resultSelected = false;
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

        /// <summary>
        /// Counts down so each removal leaves the indices of children not yet checked unchanged.
        /// Index 0 and every Grid child stay.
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

        /// <summary>
        /// Rows passed to CalGA together with the length times ten. measureGaCRL reads CalGA's
        /// result as weeks times ten plus days, and treats a negative result as no value.
        /// </summary>
        public static int[][] CRL_GA = new int[][] {
            new int[]{50, -1},
            new int[]{55, 62},
            new int[]{60, 63},
            new int[]{ 65, 64},
            new int[]{ 75, 65},
            new int[]{ 80, 66},
            new int[]{ 90, 70},
            new int[]{ 95, 71},
            new int[]{ 100, 72},
            new int[]{ 110, 73},
            new int[]{ 120, 74},
            new int[]{ 130, 75},
            new int[]{ 140, 76},
            new int[]{ 150, 80},
            new int[]{ 160, 81},
            new int[]{ 170, 82},
            new int[]{ 180, 83},
            new int[]{ 190, 84},
            new int[]{ 200, 85},
            new int[]{ 210, 86},
            new int[]{ 220, 90},
            new int[]{ 230, 91},
            new int[]{ 240, 92},
            new int[]{ 250, 93},
            new int[]{ 260, 94},
            new int[]{ 300, 100},
            new int[]{ 320, 101},
            new int[]{ 330, 102},
            new int[]{ 340, 103},
            new int[]{ 360, 104},
            new int[]{ 370, 105},
            new int[]{ 390, 106},
            new int[]{ 400, 110},
            new int[]{ 420, 111},
            new int[]{ 430, 112},
            new int[]{ 450, 113},
            new int[]{ 460, 114},
            new int[]{ 480, 115},
            new int[]{ 500, 116},
            new int[]{ 510, 120},
            new int[]{ 530, 121},
            new int[]{ 550, 122},
            new int[]{ 570, 123},
            new int[]{ 590, 124},
            new int[]{ 610, 125},
            new int[]{ 630, 126},
            new int[]{ 640, 130},
            new int[]{ 660, 131},
            new int[]{ 680, 132},
            new int[]{ 700, 133},
            new int[]{ 720, 134},
            new int[]{ 740, 135},
            new int[]{ 760, 136},
            new int[]{ 780, 140},
            new int[]{ 800, -1},
        };

    }
}
