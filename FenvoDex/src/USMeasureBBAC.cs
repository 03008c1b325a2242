/*
 * Measures the circumference of an ellipse drawn from three anchors and turns it into a
 * gestational age and an expected delivery date. DrawResult gets a mm-per-pixel scale from
 * CalculateNewScale, computes the circumference and passes it to measureGaAC. measureGaAC looks
 * the value up in AC_GA through CalGA and fills stringGA and stringEDD, which the label then
 * shows. HitTest and Deselect handle label, anchor and result selection in the same way as the
 * area measurement.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ScanConversion.ScanConversionPackage;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    public class USMeasureBBAC : USMeasureBBArea
    {
        /// <summary>
        /// Label lines built by measureGaAC and shown by DrawResult. Each holds its prefix text and
        /// a colon, then either the value or "-" when no age is found.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;

        private const double r2d = 180 / Math.PI;

        private string Meas_info_GA = "";
        private string Meas_info_EDD = "";
        private string Meas_info_AC = "";

        /// <summary>
        /// The GA and EDD label texts are also passed to the base constructor.
        /// </summary>
        public USMeasureBBAC(string meas_info_GA, string meas_info_EDD, string meas_info_AC) : base(meas_info_GA, meas_info_EDD)
        {
            Meas_info_GA = meas_info_GA;
            Meas_info_EDD = meas_info_EDD;
            Meas_info_AC = meas_info_AC;
        }
 

        protected void measureGaAC(
            float AC)//在行users:table中查找并获取GA
        {
            String strGA = "-";
            long weeks = 0;
            long days = 0;
            // A negative CalGA result means no age was found, and both lines show "-". Otherwise
            // the result is read as weeks·10 + days, so 213 gives " 21w+3d".
            int GA = CalGA(AC, AC_GA);
            if (GA < 0)
            {
                stringGA = Meas_info_GA + ":-";
                stringEDD = Meas_info_EDD + ":-";
                return;
            }
            weeks = GA / 10;
            days = GA % 10;
            strGA = " " + weeks + "w+" + days + "d";

            // The due date is now plus ((40 − weeks)·7 − days) days, e.g. 21w+3d adds 130 days.
            // "Now" is taken as milliseconds since the Unix epoch converted to local time (ticks /
            // 10000), and the offset is added in ms.
            DateTime curdt = DateTime.Now;
            DateTime dt_1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            var pTiticks = curdt.Subtract(dt_1970);
            long predictedTime = (pTiticks.Ticks / 10000 + ((40 - weeks) * 7 - days) * 24 * 60 * 60 * 1000);//进行除一万这个换算，变成长整数 
            // Appending "0000" to the digits multiplies the millisecond count by 10000, turning it
            // back into ticks for the TimeSpan. This works the same for a negative count.
            long num = long.Parse(predictedTime.ToString() + "0000");

            TimeSpan toNow = new TimeSpan(num);
            System.DateTime targetDt = dt_1970.Add(toNow);

            // "yyyy-M-d" prints the month and day without leading zeros.
            string predictedDueDate = targetDt.ToString("yyyy-M-d");

            stringGA = Meas_info_GA + ":" + strGA;
            stringEDD = Meas_info_EDD + ":" + predictedDueDate;
        }

        protected override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(this.measureInfo, this.resultRect.left);
            Canvas.SetTop(this.measureInfo, this.resultRect.top + 0);
            // A negative scale means no scale is available. Only the AC line with "--" is shown,
            // and the z-index, colours and image below keep their earlier values.
            this.scale = this.CalculateNewScale(canvas);
            if (this.scale < 0)
            {
                this.measureInfo.Content = Meas_info_AC + ": --";
                this.Height = this.measureInfo.ActualHeight;
                return;
            }

            double a = 0, b = 0;
            if (this.ellipse.Width >= this.ellipse.Height)
            {
                a = ((double)this.ellipse.Width / 2);
                b = ((double)this.ellipse.Height / 2);
            }
            else
            {
                b = ((double)this.ellipse.Width / 2);
                a = ((double)this.ellipse.Height / 2);
            }
            // Uses the same circumference formula as the area measurement, in mm; this value, as a
            // float, is what measureGaAC looks up in AC_GA.
            double circum = ((2 * Math.PI * b) + 4 * (a - b)) * this.scale;
            float mm = Convert.ToSingle(circum);
            this.measureGaAC(mm);
            // The label shows three lines: the circumference, then the GA and EDD lines set by
            // measureGaAC.
            this.measureInfo.Content = Meas_info_AC + ":" + this.FormatDouble(circum) + "mm\r\n" + this.stringGA + "\r\n" + this.stringEDD;
            this.Height = this.measureInfo.ActualHeight;
            Panel.SetZIndex(this.measureInfo, -2);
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
            try
            {
                this.measureInfo.AnchorImage = this.AnchorBitmap.Source;
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// 判断结果或锚的点击事件
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override USMark HitTest(Point point)
        {
            // Uses the same order as the area measurement: label, then the third, second and first
            // anchor, then the result area. A label that has not been placed has a NaN position
            // and never hits.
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

            if (this.thirdAnchor != null)
            {
                this.SelectedAnchor = this.thirdAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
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

            if (this.ResultHitTest(point))
            {
                this.resultSelected = true;
                return this;
            }
            else
            {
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

        public void DrawPath()
        {
            PathGeometry pathGeometry = new PathGeometry();  //轮廓图形
            Path path = new Path();
            path.Stroke = Brushes.Red;        //轮廓颜色
            path.StrokeThickness = 1;   //轮廓线粗细
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            pathSegmentCollection.Add(new LineSegment(new Point(10, 10), true));
            pathSegmentCollection.Add(new LineSegment(new Point(10, 222), true));
            pathSegmentCollection.Add(new LineSegment(new Point(222, 222), true));
            pathSegmentCollection.Add(new LineSegment(new Point(222, 10), true));
            EllipseGeometry EllipseGeometry = new EllipseGeometry();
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
        /// measureGaAC reads as weeks·10 + days. The first and last rows carry -1.
        /// </summary>
        public static int[][] AC_GA =
        {
                 new int[]{86, -1},
                 new int[]{96, 150},
                 new int[]{104, 160},
                 new int[]{118, 170},
                 new int[]{128, 180},
                 new int[]{139, 190},
                 new int[]{150, 200},
                 new int[]{164, 210},
                 new int[]{174, 220},
                 new int[]{184, 230},
                 new int[]{194, 240},
                 new int[]{208, 250},
                 new int[]{218, 260},
                 new int[]{228, 270},
                 new int[]{238, 280},
                 new int[]{248, 290},
                 new int[]{258, 300},
                 new int[]{268, 310},
                 new int[]{278, 320},
                 new int[]{288, 330},
                 new int[]{298, 340},
                 new int[]{308, 350},
                 new int[]{318, 360},
                 new int[]{328, 370},
                 new int[]{338, 380},
                 new int[]{348, 390},
                 new int[]{358, 400},
                 new int[]{368, -1}
        };
    }
}
