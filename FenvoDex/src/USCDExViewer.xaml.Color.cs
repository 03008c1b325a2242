using System;
using TorriLin.OldUSKit;
using USModels;
using Point = System.Windows.Point;

namespace FenvoDex
{
    public partial class USCDExViewer
    {
        /// <summary>
        /// The last power frame of the duplex colour side, set by the half colour viewer.
        /// </summary>
        internal EVRELIOPowerExImage powerExImage;

        /// <summary>
        /// Outlines the colour box of the current colour frame (lines lineStart..lineEnd, samples
        /// sampleStart..sampleEnd, steered) on ColorCanvas, with the resize handle on its
        /// bottom-right corner.
        /// </summary>
        private void DrawColorSampleRectangle(double lineStart, double lineEnd, double sampleStart, double sampleEnd)
        {
            var dsc = CDDsc;
            int steerDegree = colorExImage.RawColor.SteerDegree;
            USPoint lt = dsc.SteerDscMap(new USPoint(lineStart, sampleStart), steerDegree);
            USPoint rt = dsc.SteerDscMap(new USPoint(lineEnd, sampleStart), steerDegree);
            USPoint lb = dsc.SteerDscMap(new USPoint(lineStart, sampleEnd), steerDegree);
            USPoint rb = dsc.SteerDscMap(new USPoint(lineEnd, sampleEnd), steerDegree);
            USPoint centre = dsc.GetCenterPoint();
            double r1 = Math.Sqrt((lt.X - centre.X) * (lt.X - centre.X) + (lt.Y - centre.Y) * (lt.Y - centre.Y));
            double r2 = Math.Sqrt((lb.X - centre.X) * (lb.X - centre.X) + (lb.Y - centre.Y) * (lb.Y - centre.Y));
            DrawPath(ColorCanvas, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y), r1, r2, colorExImage.IsLinear, colorExImage.DeadRegion);
            DrawSizablerectangle(ColorCanvas, isSizeAdjustable, new Point(lt.X, lt.Y), new Point(lb.X, lb.Y), new Point(rb.X, rb.Y), new Point(rt.X, rt.Y));
        }
    }
}
