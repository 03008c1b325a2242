/*
 * Holds colour and Doppler imaging parameters and builds them field by field from an
 * IMAGING_COLOR_PARAMETER.
 */
using USModels;

namespace TorriLin.ImageStructs
{
    public class SUSIMAGING_COLOR_PARAMETER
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

        /// <summary>
        /// No array is cloned here, so focusPos, pwVolumeSampleCnt and PRF are the source's own
        /// arrays. bdHarmonicAvailable is not assigned, so a generated instance keeps its default
        /// of false.
        /// </summary>
        public static SUSIMAGING_COLOR_PARAMETER GenerateBy(IMAGING_COLOR_PARAMETER colorParameter)
        {
            return new SUSIMAGING_COLOR_PARAMETER()
            {
                focusCount = colorParameter.focusCount,
                focusPos = colorParameter.focusPos,
                audioSampleRate = colorParameter.audioSampleRate,
                pwVolumeStep = colorParameter.pwVolumeStep,
                pwVolumeSampleCnt = colorParameter.pwVolumeSampleCnt,
                PRF = colorParameter.PRF,
                bdWaveDiv = colorParameter.bdWaveDiv,
                f0 = colorParameter.f0,
                bcHarmonicAvailable = colorParameter.bcHarmonicAvailable
            };
        }
    }
}
