/*
 * Turns a femur length in millimetres into a label showing the length, gestational age and due
 * date. DrawResult passes CalcLength to measureFL, which gets a packed age code from CalGA and
 * FL_GA and fills stringGA and stringEDD. The label text is then built from those two strings, so
 * measureFL must run before the label is assembled on each draw. HitTest, Deselect and Clear
 * handle the label, anchor and result-area selection, and the removal of canvas children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvoDex
{
    /// <summary>
    /// Femur length measure: shows length, gestational age and due date from the FL_GA table.
    /// </summary>
    public class USMeasureFL : USMeasureLength
    {
        /// <summary>
        /// Set only by measureFL and rebuilt on every DrawResult, so they always reflect the
        /// current anchor positions and clock.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;

        /// <summary>
        /// The three captions from the constructor; each one prefixes a label line, followed by
        /// ":".
        /// </summary>
        private string Meas_info_GA = "";
        private string Meas_info_EDD = "";
        private string Meas_info_GA_FL = "";
        /// <summary>
        /// typeof(...).ToString() hands the base class the namespace-qualified name
        /// "FenvoDex.USMeasureFL".
        /// </summary>
        public USMeasureFL(string meas_info_GA, string meas_info_EDD, string meas_info_GA_FL) : base(typeof(USMeasureFL).ToString()) {
            Meas_info_GA = meas_info_GA;
            Meas_info_EDD = meas_info_EDD;
            Meas_info_GA_FL = meas_info_GA_FL;
        }

        protected void measureFL(double FL)
        {
            string strGA = "-";
            long weekLong = 0;
            long dayLong = 0;
            // FL is passed in millimetres without scaling, unlike CRL, because the FL_GA keys are
            // whole millimetres.
            int ga = CalGA(FL, FL_GA);
            // Any negative code from CalGA ends here, leaving both lines as "caption:-" with no
            // date arithmetic.
            if (ga < 0) {
                stringGA = Meas_info_GA + ":-";
                stringEDD = Meas_info_EDD + ":-";
                return;
            }
            // The code splits into weeks and days; e.g. 215 gives 21 weeks and 5 days.
            weekLong = ga / 10;
            dayLong = ga % 10;
            // The format here is "13w0d", with no "+" and no leading space as in the CRL label.
            strGA = weekLong.ToString() + "w" + dayLong.ToString() + "d";
            DateTime startTime = DateTime.Now;
            // The epoch is subtracted and then added back, so only the current time plus the
            // remaining gestation decides the result.
            DateTime bgTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan ts = startTime.Subtract(bgTime);
            // Same due-date arithmetic as CRL: 40 weeks minus the age, in days, converted to
            // milliseconds; e.g. 20w0d gives 140 days.
            long currentTimeStamp = ts.Ticks / 10000 + (((40 - weekLong) * 7 - dayLong) * 24 * 60 * 60 * 1000);//(40-又是周+又是天)*一天的毫秒数
            // Parsing the digits back yields ticks; e.g. 1500 ms becomes "15000000", which is 1.5
            // seconds as a TimeSpan.
            Int64 Interval = long.Parse(currentTimeStamp + "0000");
            TimeSpan spanTime = new TimeSpan(Interval);
            DateTime returnTime = bgTime + spanTime;
            // The "M" and "d" specifiers print the month and day without leading zeros.
            string strEDD = returnTime.ToString("yyyy-M-d");
            stringGA = Meas_info_GA + ":" + strGA;
            stringEDD = Meas_info_EDD + ":" + strEDD;
        }

        /// <summary>
        /// Places the label at the top-left of resultRect and recomputes the age text. It then
        /// styles the label by hit state and adds it to the canvas once.
        /// </summary>
        public override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top);
            // CalcLength is called twice, here and for the length line; both calls read the same
            // anchors, so the values agree.
            measureFL(CalcLength());
            measureInfo.Content = Meas_info_GA_FL + ":" + FormatDouble(CalcLength()) + "mm" + "\r\n" + stringGA + "\r\n" + stringEDD;
            // ActualHeight comes from the last layout pass, so it may not yet match the text just
            // set.
            Height = measureInfo.ActualHeight;
            Panel.SetZIndex(measureInfo, -2);
            // When the label itself is hit, it turns green and shows its close control.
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
            catch (Exception excep)
            {
            }
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }

        }

        /// <summary>
        /// Tests in this order: the label, then secondAnchor, then firstAnchor, then the result
        /// area. It returns this on the first hit and null otherwise.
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
            // secondAnchor is checked first, so it wins when a point falls inside both anchors.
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

            // When nothing is hit, both the anchor selection and the result selection are cleared.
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
        /// Walks backwards, so a removal never shifts an index still to be checked. Stopping at 1
        /// keeps child 0 and every Grid.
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
        /// 孕周对应数值
        /// </summary>
        public static int[][] FL_GA =
            {
                new int[] {11, -1},
                new int[] {12, 130},
                new int[] {14, 140},
                new int[] {17, 150},
                new int[] {21, 160},
                new int[] {25, 170},
                new int[] {27, 180},
                new int[] {30, 190},
                new int[] {33, 200},
                new int[] {36, 210},
                new int[] {39, 220},
                new int[] {41, 230},
                new int[] {44, 240},
                new int[] {46, 250},
                new int[] {48, 260},
                new int[] {51, 270},
                new int[] {53, 280},
                new int[] {55, 290},
                new int[] {57, 300},
                new int[] {59, 310},
                new int[] {61, 320},
                new int[] {63, 330},
                new int[] {65, 340},
                new int[] {67, 350},
                new int[] {69, 360},
                new int[] {71, 370},
                new int[] {72, 380},
                new int[] {73, 390},
                new int[] {74, 400},
                new int[] {75, -1}
            };
    }
}
