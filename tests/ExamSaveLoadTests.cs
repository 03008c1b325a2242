/*
 * Checks that ultrasound image records survive a round trip through the saved-exam format.
 * ImageRecord reaches SaveImagesToLocal's private record builder by reflection. SetCommon fills
 * the fields every image type shares, using a seed so that two images differ, and AssertCommon
 * compares those fields one by one. The round-trip test writes a two-image exam with
 * JsonFileHelper, reads it back and feeds each record to the LoadImagesFromLocal loaders. The
 * remaining tests cover a B/M image with no lines and a focus stored as a single number.
 */
using System;
using System.IO;
using System.Reflection;
using FenvoDex.SaveImagesToLocal;
using FenvoDex.USTools;
using Newtonsoft.Json.Linq;
using TorriLin.OldUSKit;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Saved exams (.snpp): the image records as SaveImagesToLocal writes them and
    /// LoadImagesFromLocal reads them back. The rest of both paths (previews, measures, report,
    /// patient) goes through WPF types and is not run here.
    /// </summary>
    public class ExamSaveLoadTests
    {
        // SaveImagesToLocal.SaveFile builds each "Rawimage" entry with this private method.
        private static JObject ImageRecord(EVRELIORawImage image)
        {
            // The method is found by name. If it is renamed or stops being static, GetMethod
            // returns null and Invoke throws a NullReferenceException.
            MethodInfo save = typeof(SaveImagesToLocal).GetMethod("GetUSImageDataJson", BindingFlags.NonPublic | BindingFlags.Static);
            return (JObject)save.Invoke(null, new object[] { image });
        }

        /// <summary>
        /// The seed changes RawData[0], MapTable[255] and Gain. For example, seed 7 gives RawData
        /// {7, 2, 3, 250}, MapTable[255] = 207 and Gain = 67, so records saved from different seeds
        /// cannot be mistaken for each other.
        /// </summary>
        private static void SetCommon(EVRELIORawImage image, byte seed)
        {
            image.SSID = "SC-1C 1A2B3C4D";
            image.IsLinear = false;
            image.TransducerIndex = 1;
            image.RawData = new byte[] { seed, 2, 3, 250 };
            image.MapTable = new int[256];
            image.MapTable[255] = 200 + seed;
            image.TimeCap = new DateTime(2024, 3, 5, 10, 20, 30);
            image.Zoom = 2;
            image.NominalDepth = 120.5;
            image.Frequency = 3.5;
            image.Gain = 60 + seed;
            image.DeadRegion = 40.25;
            image.SectorAngle = 1.1;
            image.SampleRate = 20.5;
            image.LineCount = 128;
            image.SampleCount = 512;
            image.InvolvedSample = 480;
        }

        /// <summary>
        /// Only the fields SetCommon sets are compared; subclass fields are checked by each test.
        /// </summary>
        private static void AssertCommon(EVRELIORawImage expected, EVRELIORawImage actual)
        {
            Assert.Equal(expected.SSID, actual.SSID);
            Assert.Equal(expected.IsLinear, actual.IsLinear);
            Assert.Equal(expected.TransducerIndex, actual.TransducerIndex);
            Assert.Equal(expected.RawData, actual.RawData);
            Assert.Equal(expected.MapTable, actual.MapTable);
            Assert.Equal(expected.TimeCap, actual.TimeCap);
            Assert.Equal(expected.Zoom, actual.Zoom);
            Assert.Equal(expected.NominalDepth, actual.NominalDepth);
            Assert.Equal(expected.Frequency, actual.Frequency);
            Assert.Equal(expected.Gain, actual.Gain);
            Assert.Equal(expected.DeadRegion, actual.DeadRegion);
            Assert.Equal(expected.SectorAngle, actual.SectorAngle);
            Assert.Equal(expected.SampleRate, actual.SampleRate);
            Assert.Equal(expected.LineCount, actual.LineCount);
            Assert.Equal(expected.SampleCount, actual.SampleCount);
            Assert.Equal(expected.InvolvedSample, actual.InvolvedSample);
        }

        [Fact]
        public void ExamWithTwoImagesLoadsBackWithTheSameValues()
        {
            // Non-default enhance settings, plus two focus positions, so the enhance loader has to
            // restore every one of them and a list rather than a single value.
            var bmode = new EVRELIOEnhanceImage { Harmonic = true, EnhanceLevel = 2, DynamicRange = 80 };
            bmode.FocusPos.Add(30.5);
            bmode.FocusPos.Add(60);
            SetCommon(bmode, 1);
            var raw = new EVRELIORawImage();
            SetCommon(raw, 7);

            // The file layout SaveFile writes: FileInfo, then "0", "1" ... each holding Rawimage.
            var exam = new JObject { ["FileInfo"] = new JObject { ["Version"] = "1" } };
            exam["0"] = new JObject { ["Rawimage"] = ImageRecord(bmode) };
            exam["1"] = new JObject { ["Rawimage"] = ImageRecord(raw) };
            string file = Path.Combine(Path.GetTempPath(), "exam-" + Guid.NewGuid() + ".snpp");
            // The helper's third argument is passed as true, as the test requires.
            JsonFileHelper.WriteNewFile(file, exam.ToString(), true);
            // ReloadFile joins the file's lines without separators before parsing.
            JObject loaded = JObject.Parse(string.Join("", File.ReadAllLines(file)));
            // Deleted before the assertions, so a failing assertion does not leave the file behind
            // in the temp folder.
            File.Delete(file);

            JObject first = (JObject)loaded["0"]["Rawimage"];
            // The imagetype field records the concrete class that was saved, which decides which
            // loaders apply.
            Assert.Equal("EVRELIOEnhanceImage", first["imagetype"].ToString());
            var bmodeBack = new EVRELIOEnhanceImage();
            // An enhance image needs both loaders: the raw loader restores the common fields and
            // the enhance loader restores Harmonic, EnhanceLevel, DynamicRange and FocusPos.
            LoadImagesFromLocal.LoadUSRawImageData(first, bmodeBack);
            LoadImagesFromLocal.LoadUSEnhanceImageData(first, bmodeBack);
            AssertCommon(bmode, bmodeBack);
            Assert.True(bmodeBack.Harmonic);
            Assert.Equal(2, bmodeBack.EnhanceLevel);
            Assert.Equal(80, bmodeBack.DynamicRange);
            Assert.Equal(new[] { 30.5, 60 }, bmodeBack.FocusPos);

            JObject second = (JObject)loaded["1"]["Rawimage"];
            // The plain raw image is saved under its own type name and gets only the raw loader.
            Assert.Equal("EVRELIORawImage", second["imagetype"].ToString());
            var rawBack = new EVRELIORawImage();
            LoadImagesFromLocal.LoadUSRawImageData(second, rawBack);
            AssertCommon(raw, rawBack);
        }

        [Fact]
        public void BMImageWithNoLinesIsStillSaved()
        {
            // rawBM is given but holds no lines, and the record must still build, with an empty
            // bmRawLines array.
            var bm = new SUSBMImage { rawBM = new USRawBM() };
            SetCommon(bm, 3);
            JObject record = ImageRecord(bm);
            Assert.Equal("SUSBMImage", record["imagetype"].ToString());
            Assert.Empty(record["rawbm"]["bmRawLines"]);
        }

        [Fact]
        public void SingleFocusNumberOfOlderFilesLoadsAsOneFocus()
        {
            var image = new EVRELIOEnhanceImage();
            // focuspos is given as a bare number rather than an array, and the loader turns it
            // into a one-element FocusPos list.
            LoadImagesFromLocal.LoadUSEnhanceImageData(new JObject { ["focuspos"] = 2 }, image);
            Assert.Equal(new[] { 2.0 }, image.FocusPos);
        }
    }
}
