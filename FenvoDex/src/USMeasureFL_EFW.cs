/*
 * Turns a femur length into an estimated fetal weight shown on a two-line label. DrawResult passes
 * CalcLength to measureGaBPD_EFW, which formats the length and gets the weight text from calcEFW.
 * The two strings are then joined into the label. Unlike the age-based measures, the label shows
 * no gestational age or due date. Hit testing, deselection and canvas clearing use the same
 * label-first, anchors-next, result-area-last scheme.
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
    /// Femur-based fetal weight measure: the label shows FL and an estimated weight.
    /// </summary>
    public class USMeasureFL_EFW : USMeasureLength
    {
        /// <summary>
        /// Both strings are overwritten on every DrawResult before they are read.
        /// </summary>
        protected string stringFL;
        protected string stringEFW;

        /// <summary>
        /// Meas_info_GA_FL captions the length line and MeasureEFW captions the weight line.
        /// </summary>
        private string Meas_info_GA_FL = "";
        private string MeasureEFW = "";
        public USMeasureFL_EFW(string meas_info_GA_FL, string measureEFW) : base(typeof(USMeasureFL_EFW).ToString()) {
            Meas_info_GA_FL = meas_info_GA_FL;
            MeasureEFW = measureEFW;
        }
        
        /// <summary>
        /// Builds both label lines from a single FL value in millimetres.
        /// </summary>
        protected void measureGaBPD_EFW(double FL)
        {
            // calcEFW returns text that is already formatted, or "--" when the weight is not
            // positive.
            string EFW = calcEFW(FL);
            stringFL = Meas_info_GA_FL + ":" + FormatDouble(FL) + "mm";
            stringEFW = MeasureEFW + ":" + EFW;
        }

        public override void DrawResult(Canvas canvas)
        {
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top);
            // The weight follows the live anchor distance, so dragging an anchor updates it on the
            // next draw.
            measureGaBPD_EFW(CalcLength());
            measureInfo.Content = stringFL + "\r\n" + stringEFW;
            // ActualHeight is from the previous layout pass, so it can lag the new label text by
            // one draw.
            Height = measureInfo.ActualHeight;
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
            catch (Exception excep)
            {
            }
            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }

        }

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
            // secondAnchor takes precedence over firstAnchor where both contain the point.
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

            // The result area is tested only after both anchors miss.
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

        public override void Clear(Canvas canvas)
        {
            // Iterates from the end down to index 1, so removals don't skip children; child 0 and
            // every Grid remain.
            for (int i = canvas.Children.Count - 1; i >= 1; i--)
            {
                if (!(canvas.Children[i] is Grid))
                {
                    canvas.Children.Remove(canvas.Children[i]);
                }
            }
        }

        /// <summary>
        /// estimate fetal weight (EFW) with FL
        /// </summary>
        private string calcEFW(double FL)
        {
            // EFW = 747.42 × FL(cm) − 2232.56, with FL converted from mm by /10; e.g. 60mm gives
            // 4484.5 − 2232.56 ≈ 2252.0. Lengths under about 29.9mm give a result of 0 or less.
            double efw = 747.42f * FL / 10 - 2232.56f;
            // A non-positive weight shows "--"; e.g. 25mm gives 1868.55 − 2232.56 ≈ −364.0, which
            // falls here.
            if (efw <= 0)
            {
                return "--";
            }
            // In a custom .NET format string the "g" is a literal character, so the result reads
            // like "2252.0g".
            return efw.ToString("0.0g");
        }
    }
}
