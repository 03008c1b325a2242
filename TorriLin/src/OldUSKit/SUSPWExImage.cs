namespace TorriLin.OldUSKit
{
    /// <summary>
    /// PW Doppler frame of the newer probes: the B image with its spectrum data.
    /// </summary>
    public class SUSPWExImage : EVRELIOEnhanceImage
    {
        public EVRELIORawExPw rawPW;
        public int BaseLineIndex = 2;
        public int VolumeIndex;

        public override bool IsPWExImage()
        {
            return true;
        }
    }
}
