/*
 * An enhanced-image subtype that carries an EVRELIORawPower payload and answers true from
 * IsPowerImage.
 */
using OldUSKit.OldUSKit;

namespace TorriLin.OldUSKit
{
    public class EVRELIOPowerImage : EVRELIOEnhanceImage
    {
        public EVRELIORawPower rawPower;

        public override bool IsPowerImage()
        {
            return true;
        }

    }
}
