/*
 * An enhanced-image subtype that carries an EVRELIORawExPower payload and answers true from
 * IsPowerExImage.
 */
using OldUSKit.OldUSKit;

namespace TorriLin.OldUSKit
{
    public class EVRELIOPowerExImage : EVRELIOEnhanceImage
    {
        public EVRELIORawExPower rawPower;

        public override bool IsPowerExImage()
        {
            return true;
        }
    }
}
