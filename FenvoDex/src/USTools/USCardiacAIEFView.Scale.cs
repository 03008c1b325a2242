using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenvoDex.USTools
{
    partial class USCardiacAIEFView
    {
        /// <summary>
        /// The volume ruler left of the curve: a vertical line at Xoffset over the curve's band
        /// (the lower 40% of the canvas) and a tick at every quarter of MaxVolume, placed as
        /// GetLinePostionByVolumeIndex places the samples.
        /// </summary>
        private void DrawScale(Canvas canvas)
        {
            double bottom = canvas.ActualHeight - YTopOffset;
            double band = 0.4 * canvas.ActualHeight;
            verticalLine.Stroke = Brushes.White;
            verticalLine.StrokeThickness = 1;
            verticalLine.X1 = verticalLine.X2 = Xoffset;
            verticalLine.Y1 = bottom;
            verticalLine.Y2 = bottom - band;
            AddControl(canvas, verticalLine);
            for (int i = 0; i <= 4; i++)
            {
                if (!HoriTickLineList.TryGetValue(i, out Line tick))
                {
                    tick = new Line { Stroke = Brushes.White, StrokeThickness = 1 };
                    HoriTickLineList[i] = tick;
                }
                tick.X1 = Xoffset - 5;
                tick.X2 = Xoffset;
                tick.Y1 = tick.Y2 = bottom - band * i / 4;
                AddControl(canvas, tick);
            }
            NeedRedrawRuler = false;
        }
    }
}
