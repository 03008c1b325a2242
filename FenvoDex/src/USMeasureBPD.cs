/*
 * Measures biparietal diameter as a line length and estimates gestational age and an expected
 * delivery date from it. DrawResult takes the length from the base class and passes it to
 * measureGaBPD. That method gets an age from CalGA over the BPD_GA table and fills stringGA and
 * stringEDD. All three lines are then shown in the result label, while HitTest, Deselect and Clear
 * handle selection and canvas cleanup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvoDex
{
    // BPD = 双顶径（Biparietal Diameter, BPD），是最常见的测量方法。
    public class USMeasureBPD : USMeasureLength
    {
        /// <summary>
        ///  序列，BPD：双顶径mm，GA：孕周（周*10+天）
        /// </summary>
        public static int[][] BPD_GA = new int[][] {
            new int[]{23, -1},
            new int[]{26, 130},
            new int[]{29, 140},
            new int[]{32, 150},
            new int[]{36, 160},
            new int[]{39, 170},
            new int[]{43, 180},
            new int[]{46, 190},
            new int[]{49, 200},
            new int[]{52, 210},
            new int[]{55, 220},
            new int[]{58, 230},
            new int[]{61, 240},
            new int[]{64, 250},
            new int[]{67, 260},
            new int[]{70, 270},
            new int[]{72, 280},
            new int[]{75, 290},
            new int[]{78, 300},
            new int[]{80, 310},
            new int[]{82, 320},
            new int[]{84, 330},
            new int[]{86, 340},
            new int[]{87, 350},
            new int[]{88, 360},
            new int[]{89, 370},
            new int[]{90, 380},
            new int[]{91, 390},
            new int[]{92, 400},
            new int[]{93, -1}
        };

        /// <summary>
        /// Result text for gestational age and expected delivery date, rebuilt by measureGaBPD on
        /// each DrawResult.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;
        #region init
        /// <summary>
        /// Stores the three label prefixes; the base receives the full type name,
        /// FenvoDex.USMeasureBPD.
        /// </summary>
        public USMeasureBPD(string meas_info_GA, string meas_info_EDD, string meas_info_GA_BPD) : base(typeof(USMeasureBPD).ToString())
        {
            Meas_info_GA = meas_info_GA;
            Meas_info_EDD = meas_info_EDD;
            Meas_info_GA_BPD = meas_info_GA_BPD;
        }
        private string Meas_info_GA = "";
        private string Meas_info_EDD = "";
        private string Meas_info_GA_BPD = "";
        #endregion

        /// <summary>
        /// 根据测得的BPD，计算预估出孕周和预计产期
        /// </summary>
        /// <param name="BPD"></param>
        protected void measureGaBPD(double BPD)
        {

            string GA = "-";
            long weeks = 0;
            long days = 0;

            // CalGA's result is read as weeks times ten plus days, and a negative result leaves
            // both lines showing a dash.
            int gad = CalGA(BPD, BPD_GA);
            if (gad < 0)
            {
                stringGA = Meas_info_GA + ":-";
                stringEDD = Meas_info_EDD + ":-";
                return;
            }
            // Example: 213 splits into 21 weeks and 3 days and is shown as 21w3d.
            weeks = gad / 10;
            days = gad % 10;
            GA = weeks.ToString() + "w" + days.ToString() + "d";
            DateTime now1 = DateTime.Now;
            // Now is measured from a local-time epoch, and the total is added back to that same
            // epoch. The epoch therefore cancels, and the due date is now plus the remaining days,
            // truncated to whole milliseconds.
            DateTime d2 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan span1 = now1.Subtract(d2);
            long nowMilliseconds = span1.Ticks / 10000;
            // Time left to 40 weeks: at 21w3d, (40 - 21) * 7 - 3 = 130 days. Past 40 weeks the
            // value turns negative and the date falls before today.
            long remainingMilliseconds = ((40L - weeks) * 7 - days) * 24 * 60 * 60 * 1000;
            long dueMilliseconds = nowMilliseconds + remainingMilliseconds;
            // Appending four zeros multiplies milliseconds by 10,000, which gives DateTime ticks
            // of 100 ns; a negative value keeps its sign through the parse.
            string dueTicksText = dueMilliseconds.ToString() + "0000";
            long dueTicks = long.Parse(dueTicksText);
            TimeSpan t3 = new TimeSpan(dueTicks);
            DateTime d3 = d2.Add(t3);

            // Date only, with month and day not zero-padded.
            string s = d3.ToString("yyyy-M-d");
            stringGA = Meas_info_GA + ":" + GA;
            stringEDD = Meas_info_EDD + ":" + s;
        }

        /// <summary>
        /// 更新结果显示位置及内容
        /// </summary>
        /// <param name="canvas"></param>
        public override void DrawResult(Canvas canvas)
        {

            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            // CalcLength is called twice, once for the age lookup and once for the length text.
            measureGaBPD(CalcLength());
            measureInfo.Content = Meas_info_GA_BPD + ":" + FormatDouble(CalcLength()) + "mm\r\n" + stringGA + "\r\n" + stringEDD;
            Height = measureInfo.ActualHeight;
            Panel.SetZIndex(measureInfo, -2);
            if (IsHitlabel == true)
            {
                measureInfo.Background = Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else
            {
                measureInfo.Background = Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }
            // If AnchorBitmap is not set, the exception is swallowed and the label keeps whatever
            // image it had.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {
            }
            // The label is added only when missing, since an element can have only one parent.
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
        }

        /// <summary>
        /// 给定屏幕上的点，判断是否落在结果标签、锚点或结果区域上
        /// 落在锚点上时设置当前Measure选中的Anchor
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override USMark HitTest(Point point)
        {
            // Hit order is label, second anchor, first anchor, then result area, and unlike the
            // time measure no line colors change on an anchor hit.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
                && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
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
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            else
            {
                resultSelected = false;
                SelectedAnchor = null;
                resultSelected = false;
                return null;
            }
        }

        /// <summary>
        /// 所做的反向操作 Select
        /// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// 清除本对象所绘制出来的所有图像.
        /// </summary>
        /// <param name="canvas"></param>
        public override void Clear(Canvas canvas)
        {
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (canvas.Children[i] is Grid == false)
                    canvas.Children.Remove(canvas.Children[i]);
            }
        }
    }
}
