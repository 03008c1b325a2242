namespace USModels
{
    /// <summary>
    /// Colour/Doppler imaging facts of a probe, as the driver kit gives them. TorriLin copies them
    /// into SUSIMAGING_COLOR_PARAMETER.
    /// </summary>
    public class IMAGING_COLOR_PARAMETER
    {
        public int focusCount;
        public double[] focusPos;
        public int[] PRF { get; set; }
        public double f0 { get; set; }
        public int audioSampleRate;
        public int pwVolumeStep;
        public int[] pwVolumeSampleCnt;
        public int bdWaveDiv;
        public bool bcHarmonicAvailable;
        public bool bdHarmonicAvailable;
    }
}
