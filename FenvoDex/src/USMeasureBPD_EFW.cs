/*
 * Measures biparietal diameter as a line length and shows it with an estimated fetal weight
 * computed from it. DrawResult takes the length from the base class, measureGaBPD_EFW builds the
 * two text lines, and calcEFW supplies the weight. The label is added to the canvas only when
 * missing, and HitTest, Deselect and Clear handle selection and cleanup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvoDex
{
    // BPD 和 EFW: 胎儿预估体重 (Estimated Fetal Weight, EFW)
    public class USMeasureBPD_EFW : USMeasureLength
    {
        /// <summary>
        /// Label lines rebuilt on each DrawResult, giving the length in millimeters and the weight
        /// in grams.
        /// </summary>
        protected string stringBPD; // mm
        protected string stringEFW; // g
        #region init
        /// <summary>
        /// The two strings are label prefixes; the base gets the type name
        /// FenvoDex.USMeasureBPD_EFW.
        /// </summary>
        public USMeasureBPD_EFW(string meas_info_GA_BPD, string measureEFW) : base(typeof(USMeasureBPD_EFW).ToString())
        {
            Meas_info_GA_BPD = meas_info_GA_BPD;
            MeasureEFW = measureEFW;
        }
        private string Meas_info_GA_BPD = "";
        private string MeasureEFW = "";
        #endregion


        /// <summary>
        /// 根据BPD计算预估胎儿体重EFW
        /// </summary>
        /// <param name="BPD"></param>
        protected void measureGaBPD_EFW(double BPD)
        {
            // The weight text comes from calcEFW and can be -- instead of a number.
            string efwText = calcEFW(BPD);
            stringBPD = Meas_info_GA_BPD + ":" + FormatDouble(BPD) + "mm";
            stringEFW = MeasureEFW + ":" + efwText;
        }

        /// <summary>
        /// 更新结果显示位置及内容
        /// </summary>
        /// <param name="canvas"></param>
        public override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);
            // The length is shown with an mm suffix and is the same value calcEFW divides by 10.
            measureGaBPD_EFW(CalcLength());
            measureInfo.Content = stringBPD + "\r\n" + stringEFW;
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
            try
            {
                // A missing AnchorBitmap throws here and is ignored, which leaves the label's
                // image unchanged.
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
            catch (Exception)
            {
            }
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
            // Checks the label, then the second anchor, then the first, then the result area; a
            // label hit sets IsHitlabel, which DrawResult turns into the green highlight.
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

        /// <summary>
        /// 计算EFW
        /// </summary>
        /// <param name="BPD"></param>
        /// <returns></returns>
        private string calcEFW(double BPD)
        {
            // Linear in BPD taken as mm and divided by 10: 90 mm gives 9 * 900 - 5200 = 2900,
            // shown as 2900.0g.
            double efw = BPD / 10 * 900 - 5200;
            // Any BPD at or below about 57.8 mm (5200 / 900 = 5.78 after the division) yields zero
            // or less and shows --.
            if (efw <= 0)
            {
                return "--";
            }
            return efw.ToString("0.0g");
        }
    }
}
