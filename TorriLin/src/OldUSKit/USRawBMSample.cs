/*
 * Holds one captured BM sample line with its line number and capture time. The constructor copies
 * the sample into a new array, so later changes to the caller's buffer do not affect it. A null
 * sample throws at .Length.
 */
using System;

namespace TorriLin.OldUSKit
{
    public class USRawBMSample
    {
        public DateTime timeCap;
        public int sampleline;
        public byte[] sampleData;
        public USRawBMSample(byte[] sample, int line, DateTime time)
        {
            this.timeCap = time;
            this.sampleline = line;
            this.sampleData = new byte[sample.Length];
            Array.Copy(sample, this.sampleData, this.sampleData.Length);

        }
        public DateTime GetCapTime()
        {
            return this.timeCap;
        }
        /// <summary>
        /// Returns the stored array itself, so writes to it change this sample.
        /// </summary>
        public byte[] GetSampleData()
        {
            return this.sampleData;
        }
        public int GetSampleLine()
        {
            return this.sampleline;
        }
    }
}
