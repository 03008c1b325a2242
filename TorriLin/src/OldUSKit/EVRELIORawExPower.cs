/*
 * Snapshot of extended raw power frame data. GenerateBy copies the scalar fields from a
 * USRawExPower and duplicates both byte buffers into new arrays, so later writes to the source
 * buffers do not reach the snapshot. The focus position is translated through the colour parameter
 * table instead of being kept as an index.
 */
using IxlaRio;
using OldUSKit.OldUSKit;
using System;

namespace TorriLin.OldUSKit
{
    public class EVRELIORawExPower
    {
        static public EVRELIORawExPower GenerateBy(USRawExPower rawExPower, USColorExProbe.IMAGING_COLOR_EX_PARAMETER COLOR_EX_PARAMETER)
        {
            var evrelioRawExPower = new EVRELIORawExPower();
        
            evrelioRawExPower.sampleStart = rawExPower.sampleStart;
            evrelioRawExPower.sampleEnd = rawExPower.sampleEnd;
            evrelioRawExPower.steerDegree = rawExPower.steerDegree;
            evrelioRawExPower.lineStart = rawExPower.lineStart;
            evrelioRawExPower.lineEnd = rawExPower.lineEnd;
            evrelioRawExPower.gain = rawExPower.gain;
            evrelioRawExPower.focusPos = rawExPower.focusPos;
            // The final focusPos is the bcFocusPos table entry at the source's focus index, cast
            // to int. For example, index 2 yields (int)bcFocusPos[2]. An index outside the table
            // throws.
            evrelioRawExPower.focusPos = (int)COLOR_EX_PARAMETER.bcFocusPos[rawExPower.focusPos];
            evrelioRawExPower.PRF = rawExPower.PRF;
            evrelioRawExPower.f0 = rawExPower.f0;
            evrelioRawExPower.WFIndex = rawExPower.WFIndex;
            // Allocates arrays of the source lengths and copies them, so each copy is exactly as
            // long as its source.
            evrelioRawExPower.rawPowerData = new byte[rawExPower.rawPowerData.Length];
            Array.Copy(rawExPower.rawPowerData, evrelioRawExPower.rawPowerData, evrelioRawExPower.rawPowerData.Length);

            evrelioRawExPower.procedPowerData = new byte[rawExPower.procedPowerData.Length];
            Array.Copy(rawExPower.procedPowerData, evrelioRawExPower.procedPowerData, evrelioRawExPower.procedPowerData.Length);

            return evrelioRawExPower;
        }

        public int sampleStart;
        public int sampleEnd;
        public int steerDegree;
        public int lineStart;
        public int lineEnd;
        public int gain;
        public int focusPos;
        public int PRF;
        public double f0 {get; set;}
        public int WFIndex;
        public byte[] rawPowerData;
        public byte[] procedPowerData;
    }
}
