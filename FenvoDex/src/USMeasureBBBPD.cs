/*
 * Obstetric BPD measurement: a two-anchor length whose value in mm is shown with a gestational age
 * and an expected delivery date. DrawResult makes sure the label is on the canvas, gets a scale
 * from CalculateNewScale, takes the length from CalcLength and passes it to measureGaBPD.
 * measureGaBPD looks the length up in BPD_GA through CalGA and fills stringGA and stringEDD for
 * the label. HitTest checks the label, then the second and first anchors, then the result area.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    /// <summary>
    /// 产科的BPD双轨迹线测量
    /// </summary>
    public class USMeasureBBBPD : USMeasureBBLength
    {
        /// <summary>
        /// GA and EDD lines built by measureGaBPD and shown by DrawResult, each as its prefix text,
        /// a colon and a value or "-".
        /// </summary>
        protected string stringGA;

        protected string stringEDD;
        private string Meas_info_GA = "";
        private string Meas_info_EDD = "";
        private string Meas_info_GA_BPD = "";

        /// <summary>
        /// 产科的BPD双轨迹线测量
        /// </summary>
        public USMeasureBBBPD(string meas_info_GA, string meas_info_EDD, string meas_info_GA_BPD) : base("")
        {
            // The base receives an empty label text; the BPD label text is kept here and used by
            // DrawResult.
            Meas_info_GA = meas_info_GA;
            Meas_info_EDD = meas_info_EDD;
            Meas_info_GA_BPD = meas_info_GA_BPD;
        }

        /// <summary>
        /// 在行users:table中查找并获取GA和EDD
        /// </summary>
        /// <param name="BPD"></param>
        protected void measureGaBPD(float BPD)
        {
            String strGA = "-";
            long weeks = 0;
            long days = 0;
            // A negative CalGA result gives "-" for both lines. Otherwise the result is read as
            // weeks·10 + days and written without the "+" that the AC measurement uses, so 213
            // gives "21w3d".
            int GA = CalGA(BPD, BPD_GA);
            if (GA < 0)
            {
                this.stringGA = Meas_info_GA + ":-";
                this.stringEDD = Meas_info_EDD + ":-";
                return;
            }
            weeks = GA / 10;
            days = GA % 10;
            strGA = weeks + "w" + days + "d";

            // The due date is now plus ((40 − weeks)·7 − days) days. Both are handled as
            // milliseconds since the Unix epoch converted to local time, e.g. 21w3d adds 130 days.
            DateTime curdt = DateTime.Now;
            DateTime dt_1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            var pTiticks = curdt.Subtract(dt_1970);
            long predictedTime = (pTiticks.Ticks / 10000 + ((40 - weeks) * 7 - days) * 24 * 60 * 60 * 1000);//进行除一万这个换算，变成长整数 
            // Appending "0000" multiplies the millisecond count by 10000, turning it back into
            // ticks for the TimeSpan.
            long num = long.Parse(predictedTime.ToString() + "0000");

            TimeSpan toNow = new TimeSpan(num);
            System.DateTime targetDt = dt_1970.Add(toNow);

            string predictedDueDate = targetDt.ToString("yyyy-M-d");

            stringGA = Meas_info_GA + ":" + strGA;
            stringEDD = Meas_info_EDD + ":" + predictedDueDate;
        }

        /// <summary>
        /// 绘制产科的结果
        /// </summary>
        /// <param name="canvas"></param>
        public override void DrawResult(Canvas canvas)
        {
            // Adding the label first means the early return below still leaves it on the canvas.
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
            Canvas.SetLeft(this.measureInfo, this.resultRect.left);
            Canvas.SetTop(this.measureInfo, this.resultRect.top + 0);
            double scale = -1;
            scale = this.CalculateNewScale(canvas);
            // A negative scale means no scale is available. All three lines show dashes, and the
            // method returns before the z-index, colours and image are set.
            if (scale < 0)
            {
                this.stringGA = Meas_info_GA + ":-";
                this.stringEDD = Meas_info_EDD + ":-";
                this.measureInfo.Content = Meas_info_GA_BPD + ":--\r\n" + this.stringGA + "\r\n" + this.stringEDD;
                this.Height = this.measureInfo.ActualHeight;
                return;
            }
            // CalcLength(scale) gives the length in mm. It is evaluated once for the lookup and
            // again for the label text.
            this.measureGaBPD(CalcLength(scale));
            this.measureInfo.Content = this.Meas_info_GA_BPD + ":" + this.FormatDouble(this.CalcLength(scale)) + "mm\r\n" + this.stringGA + "\r\n" + this.stringEDD;
            this.Height = this.measureInfo.ActualHeight;

            Panel.SetZIndex(this.measureInfo, -2);

            // When HitTest has marked the label as hit, it gets a green background and its close
            // button.
            if (this.IsHitlabel == true)
            {
                this.measureInfo.Background = Brushes.Green;
                this.measureInfo.IsShowClose = true;
            }
            else
            {
                this.measureInfo.Background = Brushes.Transparent;
                this.measureInfo.IsShowClose = false;
            }
            // Any exception while reading AnchorBitmap.Source is caught and ignored, so the label
            // keeps the text and colours set above.
            try
            {
                this.measureInfo.AnchorImage = this.AnchorBitmap.Source;
            }
            catch (Exception exception)
            {
            }
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
        }

        /// <summary>
        /// 判断结果或锚的点击事件
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override USMark HitTest(Point point)
        {
            // Only two anchors exist. The second is tested before the first, so it wins where they
            // overlap, and each test overwrites SelectedAnchor.
            double left = Canvas.GetLeft(this.measureInfo);
            double right = Canvas.GetLeft(this.measureInfo) + this.measureInfo.ActualWidth;
            double heightTop = Canvas.GetTop(this.measureInfo);
            double heightBottom = Canvas.GetTop(this.measureInfo) + this.measureInfo.ActualHeight;
            if ((point.X > left) && (point.X < right) && (point.Y > heightTop) && (point.Y < heightBottom))
            {
                this.IsHitlabel = true;
                return this;
            }
            else
            {
                this.IsHitlabel = false;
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


            // With nothing hit, the selection and result flag are cleared, and null tells the
            // caller this measurement was missed.
            if (this.ResultHitTest(point))
            {
                this.resultSelected = true;
                return this;
            }
            else
            {
                this.resultSelected = false;
                this.SelectedAnchor = null;
                this.resultSelected = false;
            }
            return null;
        }

        /// <summary>
        /// 释放
        /// </summary>
        public override void Deselect()
        {
            this.IsHitlabel = false;
            this.SelectedAnchor = null;
            this.resultSelected = false;
        }

        /// <summary>
        /// 清空画布
        /// </summary>
        /// <param name="canvas"></param>
        public override void Clear(Canvas canvas)
        {
            // Every child after index 0 is removed except Grids (the viewer's own controls).
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                // Walking from the end means a removal never shifts a child that has not yet been
                // visited.
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);

                }
            }
        }

        /// <summary>
        /// Each row pairs a first-column value, rising row by row, with a second-column age that
        /// measureGaBPD reads as weeks·10 + days. The first and last rows carry -1.
        /// </summary>
        public static int[][] BPD_GA =
            {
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
    }
}
