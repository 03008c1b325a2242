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
        /// Arrays are assigned by reference, so focusPos, PRF and pwVolumeSampleCnt stay shared
        /// with the source object. bdHarmonicAvailable is not copied and keeps its default of
        /// false.
        /// </summary>
        public static SUSIMAGING_COLOR_PARAMETER GenerateBy(IMAGING_COLOR_PARAMETER mAGING_COLOR_PARAMETER)
        {
            return new SUSIMAGING_COLOR_PARAMETER()
            {
                focusCount = mAGING_COLOR_PARAMETER.focusCount,
                focusPos = mAGING_COLOR_PARAMETER.focusPos,
                audioSampleRate = mAGING_COLOR_PARAMETER.audioSampleRate,
                pwVolumeStep = mAGING_COLOR_PARAMETER.pwVolumeStep,
                pwVolumeSampleCnt = mAGING_COLOR_PARAMETER.pwVolumeSampleCnt,
                PRF = mAGING_COLOR_PARAMETER.PRF,
                bdWaveDiv = mAGING_COLOR_PARAMETER.bdWaveDiv,
                f0 = mAGING_COLOR_PARAMETER.f0,
                bcHarmonicAvailable = mAGING_COLOR_PARAMETER.bcHarmonicAvailable
            };
        }
    }
}
