/*
 * Tests five separate pieces of the foundation code. The image enhancer returns its input
 * untouched at level 0, leaves a flat field flat and sharpens edges at higher levels.
 * Parameter-list entries are independent copies that can be set by name. Needle calibration moves
 * between states and loads its inside parameters from a folder. A line meets a plane unless the
 * two are parallel. Save folders follow their rules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CalroLin.Windowing;
using IxlaRio;
using USModels;
using USModels.Enhance;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs classes of the same collection one after another, so these tests never overlap
    /// with others that share the NKIxlaRio singleton and its static calibration lists.
    /// </summary>
    [Collection("NKIxlaRio")]
    public class FoundationTests
    {
        [Fact]
        public void EnhancerLeavesLevelZeroAloneAndSharpensAtHigherLevels()
        {
            // Lines (of height samples) in bands of 8 at level 60 and 8 at level 160.
            const int width = 128, height = 256;
            byte[] frame = new byte[width * height];
            for (int i = 0; i < frame.Length; i++)
            {
                frame[i] = (byte)(i / height % 16 < 8 ? 60 : 160);
            }
            // The enhancer is a shared instance, so the mode and level set here stay in force for
            // every later EnhanceImage call.
            CSParallelEI enhancer = CSParallelEI.GetInstance();
            enhancer.SetEnhanceMode(1);
            enhancer.SetEnhanceLevel(0);
            // Assert.Same checks that level 0 hands back the very same array, not an equal copy.
            Assert.Same(frame, enhancer.EnhanceImage(frame, width, height));

            enhancer.SetEnhanceLevel(2);
            // A flat field has no detail to sharpen: it comes back at its level.
            byte[] flat = Enumerable.Repeat((byte)100, width * height).ToArray();
            Assert.All(enhancer.EnhanceImage(flat, width, height), b => Assert.Equal(100, b));
            // At an edge (lines 7 | 8) the dark side is pushed below 60 and the bright side above 160.
            byte[] enhanced = enhancer.EnhanceImage(frame, width, height);
            Assert.InRange(enhanced[7 * height + 100], 0, 59);
            Assert.InRange(enhanced[8 * height + 100], 161, 255);
        }

        [Fact]
        public void DriverParamsListClonesAreIndependentAndSetByName()
        {
            BasicDriverParameters source = new BasicDriverParameters();
            source.DopplerTGC_V = new int[] { 1, 2, 3 };
            // Both entries are built from source; the later asserts show each one gets its own
            // DopplerTGC_V array.
            BasicDriverParamsList list = new BasicDriverParamsList(2, source);

            list.USSaveParmetersByNameAction("DopplerPRF", "42");
            list.DriverParamList[0].DopplerTGC_V[0] = 9;
            // The value strings are parsed into the property's type: "42" becomes an int and
            // "[7,8,9]" becomes an int array.
            list.USSaveParmetersByNameAction("DopplerTGC_V", "[7,8,9]");

            Assert.Equal(42, list.DriverParamListItem.DopplerPRF);
            Assert.Equal(new[] { 7, 8, 9 }, list.DriverParamListItem.DopplerTGC_V);
            Assert.NotEqual(42, list.DriverParamList[1].DopplerPRF);
            // Writing 9 into entry 0's array changed neither entry 1 nor source, so the arrays are
            // not shared.
            Assert.Equal(1, list.DriverParamList[1].DopplerTGC_V[0]);
            Assert.Equal(1, source.DopplerTGC_V[0]);
        }

        [Fact]
        public void NeedleCalibrationStatesAndFolderLoading()
        {
            NKIxlaRio needle = NKIxlaRio.GetInstance();
            needle.EnableInsideParamsCalibration();
            int before = CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Count;
            needle.Parse(Enumerable.Repeat(1.0, 48).ToList());
            Assert.Equal(Geomagnetic.CalibrateInside, needle.CurrentNeedleState);
            // One Parse of 48 readings adds one entry, but the list stops growing at 2000. If it
            // already held 2000, the count stays 2000.
            Assert.Equal(Math.Min(before + 1, 2000), CalculateNeedleDLL.SensorParamsForInsideCalibrationList.Count);

            needle.EnableGeomagneticFieldCalibration();
            Assert.False(needle.EnableReady());
            Assert.Equal(Geomagnetic.Unknown, needle.CurrentNeedleState);

            // A fresh Guid keeps this folder from clashing with leftovers from earlier runs.
            string ssid = "TEST " + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(NKIxlaRio.basedirectory, ssid, "InsideParam");
            Directory.CreateDirectory(folder);
            try
            {
                // Files are written from 16 down to 1, so the loader must order them by sensor
                // number, not by write order. Each file yields three values, giving 48 in all.
                for (int sensor = 16; sensor >= 1; sensor--)
                {
                    File.WriteAllText(Path.Combine(folder, sensor + ".txt"), sensor + ",0.5\n" + (sensor + 100));
                }
                // The files hold dot decimals; a comma-decimal culture reads them the same.
                CultureInfo culture = CultureInfo.CurrentCulture;
                // de-DE uses a comma as its decimal separator, so parsing "0.5" with the current
                // culture would not give 0.5.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    NKIxlaRio.ReloadInsideCalibrationDataFromLocal(ssid);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                double[] expected = Enumerable.Range(1, 16).SelectMany(s => new double[] { s, 0.5, s + 100 }).ToArray();
                Assert.Equal(expected, NKIxlaRio.InsideParas);
                // A file that does not exist reads as null.
                Assert.Null(NKIxlaRio.ReadDataFromFile(Path.Combine(folder, "missing")));
            }
            finally
            {
                Directory.Delete(Path.Combine(NKIxlaRio.basedirectory, ssid), true);
            }
        }

        [Fact]
        public void LineMeetsPlaneUnlessParallel()
        {
            NGlbPlane plane = new NGlbPlane(new NGlbVec3d(0, 0, 5), new NGlbVec3d(1, 0, 5), new NGlbVec3d(0, 1, 5));
            NGlbVec3d hit = new NGlbVec3d();
            Assert.True(NGlbTool.IsLineInterPlane(new[] { new NGlbVec3d(2, 3, 0), new NGlbVec3d(2, 3, 1) }, plane, hit));
            // Rounding to nine places absorbs floating-point error in the computed hit.
            Assert.Equal(new[] { 2.0, 3.0, 5.0 }, new[] { hit.x, hit.y, hit.z }.Select(v => Math.Round(v, 9)));
            // This line lies in z = 0, parallel to the plane at z = 5.
            Assert.False(NGlbTool.IsLineInterPlane(new[] { new NGlbVec3d(0, 0, 0), new NGlbVec3d(1, 1, 0) }, plane, hit));
        }

        [Fact]
        public void SaveLocationFolderRules()
        {
            string defaultFolder = SaveLocationManager.DefaultFolder;
            Assert.Throws<IOException>(() => SaveLocationManager.SetSaveFolder(Path.Combine(defaultFolder, "inner")));
            // The refused call has still created "inner"; Directory.Delete would throw if it were
            // absent.
            Directory.Delete(Path.Combine(defaultFolder, "inner"));

            Directory.CreateDirectory(defaultFolder);
            string kept = Path.Combine(defaultFolder, "kept.txt");
            File.WriteAllText(kept, "exam");
            string elsewhere = Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N"));
            try
            {
                // A file in the current folder counts as saved data, so moving the folder
                // elsewhere is refused and the file stays where it was.
                Assert.Throws<ExistingSaveDataException>(() => SaveLocationManager.SetSaveFolder(elsewhere));
                Assert.True(File.Exists(kept));
            }
            finally
            {
                File.Delete(kept);
                if (Directory.Exists(elsewhere))
                {
                    Directory.Delete(elsewhere, true);
                }
            }

            // The '/' and ':' in the name are not treated as path parts: the result is one folder
            // directly under CurrentFolder, and it is created.
            string sub = SaveLocationManager.GetSaveFolderPath("patients/2024:01");
            Assert.Equal(SaveLocationManager.CurrentFolder, Path.GetDirectoryName(sub));
            Assert.DoesNotContain("/", Path.GetFileName(sub));
            Assert.True(Directory.Exists(sub));
            Directory.Delete(sub);
        }
    }
}
