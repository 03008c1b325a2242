using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using OldReportLoader;
using OldUSKit.OldUSKit;
using TorriLin.OldUSKit;
using Xunit;

namespace Tests
{
    public class OldReportTests
    {
        // The loaders' Create* methods show a MessageBox in their catch blocks, so they cannot be
        // compiled without WPF; this goes through the two steps they join: the probe made from the
        // saved class name, and the conversion to the viewers' image.
        [Fact]
        public void VersionZeroProbeIsMadeByItsSavedNameAndTheImageConverts()
        {
            JObject record = new JObject { ["probename"] = "SmartUS.USProbeSX8CT", ["transducerindex"] = 1 };
            USEnhanceImage image = new USEnhanceImage { zoom = 2, gain = 70, enhanceLevel = 3, rawData = Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray() };
            typeof(OldLoadImagesFromLocal).GetMethod("MakeProbe", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { record, image });

            USProbeSX8CT probe = Assert.IsType<USProbeSX8CT>(image.probeCap);
            Assert.NotSame(probe, probe.currentProbe);

            EVRELIOEnhanceImage converted = Assert.IsType<EVRELIOEnhanceImage>(TorriLin.OldManager.OldManager.GetInstance(null).ConvertUS2EVRELIO(image));
            Assert.Equal(new object[] { 2, 70, 3 }, new object[] { converted.Zoom, converted.Gain, converted.EnhanceLevel });
            Assert.Same(image.rawData, converted.RawData);
            Assert.Equal(image.probeCap.imagingParameter.lineCount, converted.LineCount);
            Assert.Equal(image.NominalDepth, converted.NominalDepth);
        }
    }
}
