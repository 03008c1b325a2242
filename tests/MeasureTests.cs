using System;
using System.Runtime.CompilerServices;
using FenvoDex;
using FenvoDex.USMeasures;
using USMeasures.Tools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The obstetric rules of the measures. The measures build WPF shapes in their field
    /// initialisers, so they are made without running constructors; the rules read no WPF.
    /// </summary>
    public class MeasureTests
    {
        private static T Bare<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));

        private static Anchor At(double x, double y)
        {
            Anchor anchor = Bare<Anchor>();
            anchor.positionX = x;
            anchor.positionY = y;
            return anchor;
        }

        private class BPD : USMeasureBPD
        {
            public BPD() : base(null, null, null) { }
            public (string GA, string EDD) Run(double bpd) { measureGaBPD(bpd); return (stringGA, stringEDD); }
        }

        private class CRL : USMeasureCRL
        {
            public CRL() : base(null, null, null) { }
            public (string GA, string EDD) Run(double crl) { measureGaCRL(crl); return (stringGA, stringEDD); }
        }

        private class BPDEFW : USMeasureBPD_EFW
        {
            public BPDEFW() : base(null, null) { }
            public string Run(double bpd) { measureGaBPD_EFW(bpd); return stringEFW; }
        }

        private class FLEFW : USMeasureFL_EFW
        {
            public FLEFW() : base(null, null) { }
            public string Run(double fl) { measureGaBPD_EFW(fl); return stringEFW; }
        }

        private class BBResidualUrine : USMeasureBBCanniaoYuliang
        {
            public BBResidualUrine() : base(null) { }

            /// <summary>The axes at 0.5 mm a pixel, the anchors placed in AddAnchor's order: short, short, long, long.</summary>
            public (double Short, double Long) Run(double shortPixels, double longPixels)
            {
                (ShortAxis_FirstAnchor, ShortAxis_SecondAnchor) = (At(10, 10), At(10 + shortPixels, 10));
                (LongAxis_FirstAnchor, LongAxis_SecondAnchor) = (At(20, 20), At(20, 20 + longPixels));
                scale = 0.5;
                return (CalcShortAxis(), CalcLongAxis());
            }
        }

        private class PWHeartRate : USMeasurePWHeartRate
        {
            public PWHeartRate() : base(null, null) { }
            /// <summary>Two markers 200 px apart on a time axis of 100 px a second.</summary>
            public string Run() { (firstAnchor, secondAnchor, timeScale) = (At(10, 0), At(210, 0), 100); return calcHeartbeat().ToString("0bpm"); }
        }

        private class BBPWHeartRate : FenvoDex.wirelessusg3.BBMeasures.USMeasureBBPWHeartRate
        {
            public BBPWHeartRate() : base(null, null) { }
            public string Run() { (firstAnchor, secondAnchor, timeScale) = (At(10, 0), At(210, 0), 100); return calcPWHeartbeat(null).ToString("0bpm"); }
        }

        [Fact]
        public void PWHeartRateCountsTwoBeatsBetweenTheMarkers()
        {
            // 2 s for two beats: 60 bpm, in the single and the dual view.
            Assert.Equal("60bpm", Bare<PWHeartRate>().Run());
            Assert.Equal("60bpm", Bare<BBPWHeartRate>().Run());
        }

        [Fact]
        public void DualResidualUrineReadsEachAxisFromItsOwnAnchors()
        {
            Assert.Equal((30.0, 50.0), Bare<BBResidualUrine>().Run(60, 100));
        }

        private static string DueIn(int days) => DateTime.Now.AddDays(days).ToString("yyyy-M-d");

        [Fact]
        public void BpdGivesNearestTableAgeAndDueDateAt40Weeks()
        {
            // 49 mm is the 20w0d row; 50 mm is nearer 49 than 52.
            Assert.Equal((":20w0d", ":" + DueIn(140)), Bare<BPD>().Run(50));
            // Out of the table, and nearest the 23 mm row that marks "too small": no age.
            Assert.Equal((":-", ":-"), Bare<BPD>().Run(22));
        }

        [Fact]
        public void CrlIsLookedUpInTenthsOfMillimetres()
        {
            // 10.0 mm is the 100 row: 7w2d, due 280 - 51 days on.
            Assert.Equal((": 7w+2d", ":" + DueIn(229)), Bare<CRL>().Run(10.0));
        }

        [Fact]
        public void FetalWeightFromBpdAndFl()
        {
            // 900 g per cm of BPD less 5200 g; 747.42 g per cm of FL less 2232.56 g.
            Assert.EndsWith(":1100.0g", Bare<BPDEFW>().Run(70));
            Assert.EndsWith(":--", Bare<BPDEFW>().Run(55));
            Assert.EndsWith(":2252.0g", Bare<FLEFW>().Run(60));
            Assert.EndsWith(":--", Bare<FLEFW>().Run(29));
        }

        [Fact]
        public void BSplineSegmentsJoinAndKeepStraightLines()
        {
            double[] p = { 0, 4, 1, 7, 3 };
            // A segment ends where the next one begins.
            Assert.Equal(EMA.GetBSplinePoint(1, p[0], p[1], p[2], p[3]), EMA.GetBSplinePoint(0, p[1], p[2], p[3], p[4]), 9);
            Assert.Equal((p[0] + 4 * p[1] + p[2]) / 6, EMA.GetBSplinePoint(0, p[0], p[1], p[2], p[3]), 9);
            // Evenly spaced points on a line give the line: from the 2nd point to the 3rd.
            Assert.Equal(2 + 3 * 0.25, EMA.GetBSplinePoint(0.25, -1, 2, 5, 8), 9);
        }
    }
}
