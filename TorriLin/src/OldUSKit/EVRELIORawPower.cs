/*
 * Snapshot of raw colour power frame data. GenerateBy copies the scalar fields from a USRawPower
 * and copies both power buffers into freshly allocated arrays. The focus index is replaced by the
 * matching entry of the colour parameter's focusPos table.
 */
using IxlaRio;
using OldUSKit.OldUSKit;
using System;
using USModels;

namespace TorriLin.OldUSKit
{
    public class EVRELIORawPower
    {
        static public EVRELIORawPower GenerateBy(USRawPower rawPower , IMAGING_COLOR_PARAMETER colorParameter)
        {
            var evrelioRawPower = new EVRELIORawPower();

            evrelioRawPower.sampleStart = rawPower.sampleStart;
            evrelioRawPower.sampleEnd = rawPower.sampleEnd;
            evrelioRawPower.steerDegree = rawPower.steerDegree;
            evrelioRawPower.gain = rawPower.gain;
            // The stored focus is the table value at the source's index, cast to int. For example,
            // index 1 gives (int)colorParameter.focusPos[1]. An out-of-range index throws.
            evrelioRawPower.focusPos = (int)colorParameter.focusPos[rawPower.focusPos];

            // The 16-element array from the field initializer is replaced here by whatever the
            // source holds.
            evrelioRawPower.lines = rawPower.lines;

            // Copies both buffers at their full source lengths.
            evrelioRawPower.powerData = new byte[rawPower.powerData.Length];
            Array.Copy(rawPower.powerData, evrelioRawPower.powerData, evrelioRawPower.powerData.Length);

            evrelioRawPower.interpolatedPowerData = new byte[rawPower.interpolatedPowerData.Length];
            Array.Copy(rawPower.interpolatedPowerData, evrelioRawPower.interpolatedPowerData, evrelioRawPower.interpolatedPowerData.Length);

            evrelioRawPower.lineStart = rawPower.lineStart;
            evrelioRawPower.lineEnd = rawPower.lineEnd;
           
            return evrelioRawPower;
        }

        public int sampleStart;
        public int sampleEnd;
        public int steerDegree;
        public int gain;
        public int focusPos;
        public int[] lines = new int[16];
        public byte[] powerData;
        public byte[] interpolatedPowerData;
        public int lineStart;
        public int lineEnd;
    }
}
