using System;

namespace ScanConversion.ScanConversionPackage
{
    /// <summary>
    /// Geometry of one scan: lineCount lines spread over sectorAngle (radians) around an apex
    /// deadRadius mm above the probe face, sampleCount samples per line, 780000 / sampleRate mm
    /// per sample (sound speed 1560 m/s, there and back). Only the first usingSample samples are
    /// shown (all of them when usingSample is 0). A sector angle of 5 degrees or less is a linear
    /// probe: its lines are parallel, deadRadius * sectorAngle mm wide in all.
    /// </summary>
    public class SCScanMode
    {
        internal readonly double deadRadius;
        internal readonly double sectorAngle;
        internal readonly double sampleRate;
        internal readonly int lineCount;
        internal readonly int sampleCount;
        internal readonly int usingSample;

        internal SCScanMode(double deadRadius, double sectorAngle, double sampleRate, int lineCount, int sampleCount, int usingSample)
        {
            this.deadRadius = deadRadius;
            this.sectorAngle = sectorAngle;
            this.sampleRate = sampleRate;
            this.lineCount = lineCount;
            this.sampleCount = sampleCount;
            this.usingSample = usingSample;
        }

        internal bool isLinear => sectorAngle <= 5 * Math.PI / 180;
        internal double mmPerSample => 780000 / sampleRate;
        internal int shownSamples => usingSample > 0 ? usingSample : sampleCount;
        internal double linePitch => lineCount > 1 ? sectorAngle / (lineCount - 1) : 0;

        internal bool sameAs(SCScanMode other)
        {
            return other != null && deadRadius == other.deadRadius && sectorAngle == other.sectorAngle &&
                   sampleRate == other.sampleRate && lineCount == other.lineCount &&
                   sampleCount == other.sampleCount && usingSample == other.usingSample;
        }
    }

    public static class SCScanModeFactory
    {
        public static SCScanMode makeScanModeWithDeadRadius(double deadRadius, double sectorAngle, double sampleRate,
            int lineCount, int sampleCount, int usingSample)
        {
            return new SCScanMode(deadRadius, sectorAngle, sampleRate, lineCount, sampleCount, usingSample);
        }
    }
}
