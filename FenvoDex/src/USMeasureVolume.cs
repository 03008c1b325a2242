/*
 * Base volume measurement: it multiplies three dimensions and exposes a spirit for the current
 * image, sized to the canvas. It keeps no anchors and does not count as a trace.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using FenvoDex.USMeasures;

namespace FenvoDex
{
    public class USMeasureVolume:USMeasure
    {
        public ScanConversion.ScanConversionPackage.SCSpirit CurrentSpirit
        {
            get
            {
                ScanConversion.ScanConversionPackage.SCSpirit _currentSpirit = OldUSKit.USDSC.USDscStudio
                    .sharedInstance().GetSpirit(CurrentRawImage);

                int tmp = (int)CurrentCanvasWidth;
                int tmpHeight = (int)CurrentCanvasHeight;

                _currentSpirit.setDestSize(tmp, tmpHeight);
                return _currentSpirit;
        } }




        public Action UpdateCalculateVolume;


        public override List<Anchor> GetAnchorList()
        {
            // Empties Anchors before returning it, so callers always receive an empty list.
            Anchors.Clear();
            return Anchors;
        }


        public override bool IsTrace()
        {
            return false;
        }
        public virtual double CalculateVolume(double length, double width, double thickness)
        {
            // A plain product, e.g. 2 x 3 x 4 gives 24; the method is virtual, so a subclass may
            // replace the formula.
            return length * width * thickness;
        }



        public override void SetPosition(double pxX, double pxY)
        {
            return;
        }
    }
}
