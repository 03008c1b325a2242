namespace TorriLin.OldUSKit
{
    /// <summary>
    /// B/M frame: the B image and the M-mode line history (rawBM).
    /// </summary>
    public class SUSBMImage : EVRELIORawImage
    {
        public USRawBM rawBM;

        public override bool IsBMImage()
        {
            return true;
        }
    }

    /// <summary>
    /// B/M frame of an enhance probe.
    /// </summary>
    public class SUSBMEnhanceImage : EVRELIOEnhanceImage
    {
        public USRawBM rawBM;

        public override bool IsBMImage()
        {
            return true;
        }
    }
}
