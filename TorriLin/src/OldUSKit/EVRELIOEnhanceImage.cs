using System.Collections.Generic;
using System.Linq;

namespace TorriLin.OldUSKit
{
    /// <summary>
    /// B-mode image of an enhance probe: the raw image plus the settings it was taken with.
    /// </summary>
    public class EVRELIOEnhanceImage : EVRELIORawImage
    {
        public bool Harmonic { get; set; }

        /// <summary>
        /// Focus depths in mm.
        /// </summary>
        public List<double> FocusPos { get; set; } = new List<double>();

        public int EnhanceLevel { get; set; }
        public int DynamicRange { get; set; }
        public float BiopsyEnhanceAngle { get; set; }

        /// <summary>
        /// Position of this image in the list it is shown from.
        /// </summary>
        public EVRELIOLocalPara LocalPara { get; set; } = new EVRELIOLocalPara();

        public double[] FocusList()
        {
            return FocusPos == null ? new double[0] : FocusPos.ToArray();
        }

        public override bool IsEnhanceImage()
        {
            return true;
        }
    }

    /// <summary>
    /// Where an image stands among the images shown: its index, how many there are, and the UID
    /// of the image it belongs with (empty when none).
    /// </summary>
    public class EVRELIOLocalPara
    {
        public string CorresPondenceUID { get; set; } = string.Empty;
        public int CurrentIndex { get; set; }
        public int Count { get; set; }
    }
}
