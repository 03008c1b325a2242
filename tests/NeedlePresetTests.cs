/*
 * Saves a custom needle preset to the factory's JSON file and loads it back. The test starts the
 * file with an empty preset list, adds one item and saves. It checks the saved JSON, then swaps
 * the item for one parsed from the saved text. That item must be editable and keep its numbers,
 * and saving again must write the same text. At the end the item is removed and the file deleted.
 */
using System.IO;
using System.Linq;
using AsyncCommandWpfApp.CustomNeedleSelectComboboxResource;
using FenvoDex.Factories;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // In ExamPresetTests' collection: that test moves the working directory, this one writes a relative path.
    [Collection("NKIxlaRio")]
    public class NeedlePresetTests
    {
        [Fact]
        public void CustomPresetsSaveAndLoadBackEditable()
        {
            string file = NeedleParamsSetDataItemFactory.CustomNeedlePresetJsonFile;
            string folder = Path.GetDirectoryName(file);
            // A bare file name has an empty directory, and Directory.CreateDirectory rejects an
            // empty path, so the folder is only made when there is one.
            if (folder != "") { Directory.CreateDirectory(folder); }
            File.WriteAllText(file, "{\"custompresets\":[]}");
            NeedleParamsSetDataItemFactory factory = NeedleParamsSetDataItemFactory.GetInstance();

            // As USNeedlePresetEditWin adds one from NeedleParamsAddPage.
            NeedleParamsSetDataItem added = new NeedleParamsSetDataItem { NeedleLength = 77, Display = "77mm", L_S_E = 1, Lm = 39, Sd = 1, Model = "T77", NeedleRef = "T77-22", GValue = "22G", LengthValue = "77mm" };
            factory.NeedleParamsDataForSetList.Add(added);
            factory.SaveNeedleSettingParams();
            string saved = File.ReadAllText(file);
            JArray presets = (JArray)JObject.Parse(saved)["custompresets"];
            Assert.Equal(77, (double)Assert.Single(presets)["needleParam_needlelength"]);

            // Next start: the file's presets come back, still editable, and the next save keeps them.
            factory.NeedleParamsDataForSetList.Remove(added);
            factory.AddNeedleParamItemFromString(saved);
            NeedleParamsSetDataItem loaded = factory.NeedleParamsDataForSetList.Last();
            Assert.True(loaded.AllowEdit);
            Assert.Equal(new double[] { 77, 1, 39, 1 }, new[] { loaded.NeedleLength, loaded.L_S_E, loaded.Lm, loaded.Sd });
            factory.SaveNeedleSettingParams();
            // Comparing the whole text means that saving a loaded preset writes every field back
            // unchanged.
            Assert.Equal(saved, File.ReadAllText(file));
            // Removing the item leaves the shared factory's list as it was for other tests.
            factory.NeedleParamsDataForSetList.Remove(loaded);
            File.Delete(file);
        }
    }
}
