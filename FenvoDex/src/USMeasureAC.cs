/*
 * Turns the ellipse inherited from USMeasureArea into a perimeter value, then into GA and EDD text
 * for the measurement label. DrawResult takes the long and short semi-axes, computes the perimeter
 * with the scale factor and passes it to measureGaAC. That method fills stringGA and stringEDD
 * from CalGA's result over the AC_GA table, and the label text is built only after that call so it
 * reads the new strings. HitTest checks the label first, then the anchors from third to first,
 * then the result area. Its IsHitlabel flag decides how DrawResult colours the label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Shapes;
using FenvoDex;
using ScanConversion.ScanConversionPackage;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using USModels;
using System.Windows;
using FenvoDex.USMeasures;
using OldUSKit.USDSC;

namespace FenvoDex
{
    public class USMeasureAC : USMeasureArea
    {
        /// <summary>
        /// Passed unchanged to CalGA by measureGaAC; being public and static, every instance reads
        /// the same rows, so a change here affects all of them.
        /// </summary>
        public static int[][] AC_GA = new int[][] { new int[] { 86, -1 }, new int[] { 96, 150 }, new int[] { 104, 160 }, new int[] { 118, 170 }, new int[] { 128, 180 }, new int[] { 139, 190 }, new int[] { 150, 200 }, new int[] { 164, 210 }, new int[] { 174, 220 }, new int[] { 184, 230 }, new int[] { 194, 240 }, new int[] { 208, 250 }, new int[] { 218, 260 }, new int[] { 228, 270 }, new int[] { 238, 280 }, new int[] { 248, 290 }, new int[] { 258, 300 }, new int[] { 268, 310 }, new int[] { 278, 320 }, new int[] { 288, 330 }, new int[] { 298, 340 }, new int[] { 308, 350 }, new int[] { 318, 360 }, new int[] { 328, 370 }, new int[] { 338, 380 }, new int[] { 348, 390 }, new int[] { 358, 400 }, new int[] { 368, -1 } };
        /// <summary>
        /// Label prefixes set by the constructor; each output line is the prefix, a colon and the
        /// value.
        /// </summary>
        private String Meas_info_GA = "";
        private String Meas_info_EDD = "";
        private String Meas_info_AC = "";
        /// <summary>
        /// Output of measureGaAC, read by DrawResult right after that call.
        /// </summary>
        protected string stringGA;
        protected string stringEDD;

        const double r2d = 360.0F / (2 * Math.PI);

        /// <summary>
        /// Stores the three label prefixes; the base receives the same fixed name for both of its
        /// arguments.
        /// </summary>
        public USMeasureAC(string meas_info_GA,string meas_info_EDD,string meas_info_AC) : base("USMeasureAC","USMeasureAC")
        {
            Meas_info_GA = meas_info_GA;
            Meas_info_EDD = meas_info_EDD;
            Meas_info_AC = meas_info_AC;
        }

        /// <summary>
        /// CalGA returns one number whose tens part counts weeks and whose units digit counts days,
        /// so 123 becomes " 12w+3d". A negative result means no match: both strings end in ":-" and
        /// no date is computed.
        /// </summary>
        protected void measureGaAC(float AC)
        {
            String strres = "-";
            {
                Int64 days = 0;
                Int64 weeks = 0;
                days = CalGA(AC, AC_GA);
                if (days < 0)
                {

                    stringEDD = Meas_info_EDD + ":-";
                    stringGA = Meas_info_GA + ":-";
                    return;
                }
                else
                {

                    weeks = days / 10;
                    days = days % 10;
                    strres = " " + weeks + "w" + "+" + days + "d";
                }

                // The due date is now plus the time left to 40 weeks: for 12w+3d that is 28 weeks
                // less 3 days, 193 days ahead. Now is taken as milliseconds since the local-time
                // 1970 epoch, the offset is added, and the sum is turned back into a date from
                // that epoch.
                DateTime d1 = System.DateTime.Now;
                DateTime d2 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                TimeSpan ts = d1.Subtract(d2);
                Int64 dueMilliseconds = ts.Ticks / 10000 + (40 - weeks) * 7 * 24 * 60 * 60 * 1000 - days * 24 * 60 * 60 * 1000;
                // Appending four zeros multiplies the millisecond count by 10000, giving the 100
                // ns ticks that TimeSpan expects.
                long ticks = long.Parse(dueMilliseconds.ToString() + "0000");
                TimeSpan toNow = new TimeSpan(ticks);
                System.DateTime targetDt = d2.Add(toNow);
                // Month and day are not zero-padded in this format.
                string str = targetDt.ToString("yyyy-M-d");

                stringGA = Meas_info_GA + ":" + strres;
                stringEDD = Meas_info_EDD + ":" + str;
            }
        }

        protected override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top);

            double long_axis = 0;
            double short_axis = 0;

            // The larger of the bounding width and height gives the long semi-axis, so the result
            // does not depend on the ellipse's orientation.
            if (ellipse.Width >= ellipse.Height)
            {
                long_axis = ellipse.Width / 2;
                short_axis = ellipse.Height / 2;
            }
            else
            {
                short_axis = ellipse.Width / 2;
                long_axis = ellipse.Height / 2;
            }

            // Perimeter approximation 2πb + 4(a−b): a circle with a = b = 10 gives 2π·10 ≈ 62.8,
            // and a flat ellipse with b = 0, a = 10 gives 40, twice its length. The screen value
            // times scale is shown with an mm unit.
            double ac = (2 * Math.PI * short_axis + 4 * (long_axis - short_axis))*scale;

            float ac_tmp = Convert.ToSingle(ac);

            // Must run before the label text is built, since it sets stringGA and stringEDD used
            // on the next line.
            measureGaAC(ac_tmp);
            measureInfo.Content = Meas_info_AC + ":" + FormatDouble(ac) + "mm\r\n" + stringGA + "\r\n" + stringEDD;
            // ActualHeight is the label's last laid-out height, so new content is reflected here
            // only after the next layout pass.
            Height = measureInfo.ActualHeight;
            Panel.SetZIndex(measureInfo, -2);
            // HitTest sets IsHitlabel; a hit label turns green and shows its close button.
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
            // An exception while reading the anchor bitmap is swallowed, and AnchorImage keeps its
            // previous value.
            try
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// The label box counts as hit only strictly inside its left/top and laid-out size. Anchors
        /// are tried from third to first, so a later anchor wins where they overlap, and then the
        /// result area. The first hit returns this; otherwise both selections are cleared and null
        /// is returned. IsHitlabel is reset before the anchor checks, so only a label hit leaves it
        /// set.
        /// </summary>
        public override USMark HitTest(Point point)
        {

            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }

            IsHitlabel = false;

            if (thirdAnchor != null)
            {
                this.SelectedAnchor = thirdAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (secondAnchor != null)
            {
                this.SelectedAnchor = secondAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (firstAnchor != null)
            {
                this.SelectedAnchor = firstAnchor.HitTest(point);
                if (this.SelectedAnchor != null)
                {
                    return this;
                }
            }

            if (ResultHitTest(point))
            {
                this.resultSelected = true;
                return this;
            }

            this.SelectedAnchor = null;
            this.resultSelected = false;
            return null;
        }
        /// <summary>
        /// Clears all three selection states that HitTest can set, without touching anchors or
        /// shapes.
        /// </summary>
        public override void Deselect()
        {
            this.IsHitlabel = false;
            this.SelectedAnchor = null;
            this.resultSelected = false;

        }

        #region 画线
        // Create the framework objects.
        public void DrawPath()
        {
            PathGeometry myPathGeometry = new PathGeometry();

            // Create a path to draw a geometry with.
            Path myPath = new Path();
            myPath.Stroke = Brushes.Red;
            myPath.StrokeThickness = 1;

            // Create a collection of PathFigure objects.
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();

            PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();



            LineSegment myLineSegment1 = new LineSegment(new Point(10, 10), true);
            myPathSegmentCollection.Add(myLineSegment1);

            LineSegment myLineSegment2 = new LineSegment(new Point(10, 222), true);
            myPathSegmentCollection.Add(myLineSegment2);

            LineSegment myLineSegment3 = new LineSegment(new Point(222, 222), true);
            myPathSegmentCollection.Add(myLineSegment3);

            LineSegment myLineSegment4 = new LineSegment(new Point(222, 10), true);
            myPathSegmentCollection.Add(myLineSegment4);


            EllipseGeometry ellipseGemetry = new EllipseGeometry();

        }
        #endregion

        #region 绘制标记
        /// <summary>
        /// Every child after index 0 is removed except Grids (the viewer's own controls).
        /// </summary>
        public override void Clear(Canvas canvas)
        {
            // Walks backwards so that a removal does not shift the indices still to be visited;
            // index 0 is never examined, so it always stays.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }
        #endregion
    }
}
