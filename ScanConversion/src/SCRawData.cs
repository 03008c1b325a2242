/*
 * Holds one frame's input for scan conversion. The factory methods fill an SCRawData with the gray
 * echo block and, for Doppler frames, the box bounds, steering and either the flow or the power
 * bytes. Flow and power frames share makeBox, so they differ only in which of the two arrays is
 * set; the other stays null. A gray-only frame leaves every box field at zero. The arrays are kept
 * by reference, not copied.
 */
namespace ScanConversion.ScanConversionPackage
{
    /// <summary>
    /// One frame: the gray echo block (line x sample, line-major) and, for colour or power
    /// frames, the box data (line-major, lines lineStart..lineEnd by samples
    /// sampleStart..sampleEnd, both ends included) steered by steerDegree.
    /// </summary>
    public class SCRawData
    {
        internal byte[] gray;
        internal int lineCount;
        internal int sampleCount;
        /// <summary>
        /// Signed flow values, set only by makeDopplerFlowData; power is the unsigned counterpart,
        /// set only by makeDopplerPowerData.
        /// </summary>
        internal sbyte[] flow;
        internal byte[] power;
        internal int steerDegree;
        internal int lineStart;
        internal int lineEnd;
        internal int sampleStart;
        internal int sampleEnd;
    }

    public static class SCRawDataFactory
    {
        public static SCRawData makeGrayScaleData(byte[] sampleData, int lineCount, int sampleCount)
        {
            return new SCRawData { gray = sampleData, lineCount = lineCount, sampleCount = sampleCount };
        }

        public static SCRawData makeDopplerFlowData(sbyte[] flowData, int steerDegree, int lineStart, int lineEnd,
            int sampleStart, int sampleEnd, byte[] sampleData, int lineCount, int sampleCount)
        {
            var raw = makeBox(steerDegree, lineStart, lineEnd, sampleStart, sampleEnd, sampleData, lineCount, sampleCount);
            raw.flow = flowData;
            return raw;
        }

        public static SCRawData makeDopplerPowerData(byte[] powerData, int steerDegree, int lineStart, int lineEnd,
            int sampleStart, int sampleEnd, byte[] sampleData, int lineCount, int sampleCount)
        {
            var raw = makeBox(steerDegree, lineStart, lineEnd, sampleStart, sampleEnd, sampleData, lineCount, sampleCount);
            raw.power = powerData;
            return raw;
        }

        /// <summary>
        /// Fills the fields that flow and power frames have in common, leaving both Doppler arrays
        /// null for the caller to set.
        /// </summary>
        private static SCRawData makeBox(int steerDegree, int lineStart, int lineEnd, int sampleStart, int sampleEnd,
            byte[] sampleData, int lineCount, int sampleCount)
        {
            return new SCRawData
            {
                gray = sampleData, lineCount = lineCount, sampleCount = sampleCount, steerDegree = steerDegree,
                lineStart = lineStart, lineEnd = lineEnd, sampleStart = sampleStart, sampleEnd = sampleEnd
            };
        }
    }
}
