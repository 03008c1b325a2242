/*
 * Clears selected samples of a raw image's byte buffer in place before further processing; the
 * shown entry point changes only EU-1C probes on USB.
 */
using TorriLin.OldUSKit;

namespace TorriLin.EVRELIOProcessers
{
    internal class ImagePixelProcessor
    {
        /// <summary>
        /// Zeros the first ResetCount bytes of every 512-byte line in place. For 1024 bytes and
        /// ResetCount 6, that is indices 0 to 5 and 512 to 517. A last line shorter than ResetCount
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static byte[] ModifyRowSample(byte[] rawData, int ResetCount)
        {
            int lineSampleCount = 512;
            int RowSampleIndex = 0;
            while (RowSampleIndex < rawData.Length)
            {
                for (var i = 0; i < ResetCount; i++)
                {
                    rawData[RowSampleIndex + i] = 0;
                }
                RowSampleIndex = RowSampleIndex + lineSampleCount;
            }
            return rawData;
        }

        /// <summary>
        /// Zeros the first and last 512 bytes in place; buffers under 512 bytes are left untouched,
        /// and for 512 to 1023 bytes the two ranges overlap.
        /// </summary>
        private static byte[] ModifyFirstLine(byte[] rawData)
        {
            if (rawData.Length < 512)
            {
                return rawData;
            }
            int lineSampleCount = 512;
            for (int i = 0; i < lineSampleCount; i++)
            {
                rawData[i] = 0;
            }
            var maxBuff = rawData.Length;
            for (int i = 1; i <= lineSampleCount; i++)
            {
                rawData[maxBuff - i] = 0;
            }
            return rawData;
        }

        internal static void ProcessRawData(EVRELIORawImage rawImage)
        {
            // The probe-type comparison is exact and case-sensitive; other probes and non-USB
            // images pass through unchanged.
            if (rawImage.ProbeCap.ProbeType == "EU-1C" && rawImage.IsUSB)
            {
                ModifyRowSample(rawImage.RawData, 6);
            }

        }

    }
}
