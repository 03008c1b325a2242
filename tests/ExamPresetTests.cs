/*
 * Both tests work on the same singletons (EVRELIOManager, USExamUSManager, NKManager), so they
 * share the collection with the other tests that use the simulated probe. Each test runs in its
 * own temporary working directory, writes the preset file examination.json there and loads presets
 * by reflection. It then connects the examination parameters to NKManager's save path and starts
 * monitoring if no probe is connected. Settings are changed through OperateProbe, and the test
 * polls with WaitFor until they reach the kit or customexamination.json. Each finally block undoes
 * these steps in reverse order.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using FenvoDex.Examinations;
using NewKit.NewKit;
using Newtonsoft.Json.Linq;
using TorriLin.OldUSKit;
using Xunit;
using static Tests.ProbeObserver;

namespace Tests
{
    /// <summary>
    /// Examination presets per probe (USExamUSManager), joined to the simulated probe as
    /// UltrasoundPage joins them: a setting changed on the probe is saved for the selected
    /// examination in customexamination.json and comes back when the file is loaded again, or
    /// when the examination is chosen again.
    /// </summary>
    [Collection("NKIxlaRio")]
    public class ExamPresetTests
    {
        /// <summary>
        /// Reads the value at mark.0.exam.key in customexamination.json from the current directory.
        /// It gives null while the file is missing, locked or not valid JSON, so a WaitFor polling
        /// this keeps trying rather than throwing. A missing key also gives null.
        /// </summary>
        private static string Saved(string mark, string exam, string key)
        {
            try
            {
                return (string)JObject.Parse(File.ReadAllText("customexamination.json")).SelectToken(mark + ".0." + exam + "." + key);
            }
            catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>Loads customexamination.json again, as the program does at start in the users' mode.</summary>
        private static void LoadCustomParameters(USExamUSManager exams)
        {
            // The method is non-public and looked up by its string name, so renaming it makes
            // GetMethod return null and this call throw at run time.
            typeof(USExamUSManager).GetMethod("LoadCustomParameters", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(exams, new object[] { SaveMode.EXAM_TYPE_USERS });
        }

        [Fact]
        public void GainChangedOnTheProbeIsSavedForTheExaminationAndReadBack()
        {
            // A fresh folder per run keeps files from other runs out of the relative reads made by
            // the program code and by Saved.
            string folder = Path.Combine(Path.GetTempPath(), "exam-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // One preset set for each probe kind, so the probe's first examination exists
            // whichever value IsLinear has.
            File.WriteAllText(Path.Combine(folder, "examination.json"),
                "{ \"LinearProbe\": { \"vascular\": { \"gain\": \"80\" } }, \"NotLinearProbe\": { \"abdomen\": { \"gain\": \"80\" } } }");
            string cwd = Environment.CurrentDirectory;
            // CurrentDirectory is process-wide. The finally block restores it before the folder is
            // deleted.
            Environment.CurrentDirectory = folder;
            EVRELIOManager manager = EVRELIOManager.GetInstance();
            try
            {
                USExamUSManager exams = USExamUSManager.GetInstance();
                // A half-written settings file is loaded: the save below rewrites it, and it is kept aside.
                string halfWritten = "{ \"SC-1C\": { \"0\": {";
                File.WriteAllText("customexamination.json", halfWritten);
                LoadCustomParameters(exams);
                // Without this, probe changes are not saved per examination. It is reset to null
                // in finally so later tests start unhooked.
                TorriLin.NKManager.NKManager.GetInstance().SetsaveDriverParameters(exams.ExaminationModeParameters);
                // An earlier test in the collection may have left the probe connected. If not, an
                // empty SSID starts monitoring over WiFi.
                if (manager.GetCurrentProbe() == null)
                {
                    manager.StartMonitoring("", false);
                    WaitFor(() => manager.GetCurrentProbe() != null);
                }
                EVRELIOProbe probe = manager.GetCurrentProbe();
                string exam = exams.MakeExaminationSettings(probe.ExaminationMark, probe.IsLinear)[0].examinationName;
                exams.ExaminationSelectedIndex = 0;

                // The test waits for 51 to reach the save wrapper before sending 52, and the file
                // is checked only for 52.
                manager.OperateProbe.SetGain(51);
                WaitFor(() => TorriLin.NKManager.NKManager.GetInstance().USParamsSaveWrapper.GetDefaultGain() == 51);
                manager.OperateProbe.SetGain(52);
                WaitFor(() => Saved(probe.ExaminationMark, exam, "gain") == "52");
                // The save keeps the file it replaces as .bak, here the half-written text loaded
                // above.
                Assert.Equal(halfWritten, File.ReadAllText("customexamination.json.bak"));

                // Loaded again from the file, the examination list carries the saved gain.
                LoadCustomParameters(exams);
                var examinations = exams.MakeExaminationSettings(probe.ExaminationMark, probe.IsLinear);
                Assert.Equal(exam, examinations[0].examinationName);
                Assert.Equal("52", (string)examinations[0].getExaminationSettings()["gain"]);
            }
            finally
            {
                TorriLin.NKManager.NKManager.GetInstance().SetsaveDriverParameters(null);
                manager.StopMonitoring();
                WaitFor(() => manager.GetCurrentProbe() == null);
                Environment.CurrentDirectory = cwd;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ChosenExaminationSendsItsSavedColourGainInColourMode()
        {
            string folder = Path.Combine(Path.GetTempPath(), "exam-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string exams2 = "{ \"first\": { \"COLOR_BC_GAIN\": \"50\" }, \"second\": { \"COLOR_BC_GAIN\": \"70\" } }";
            File.WriteAllText(Path.Combine(folder, "examination.json"), "{ \"LinearProbe\": " + exams2 + ", \"NotLinearProbe\": " + exams2 + " }");
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            EVRELIOManager manager = EVRELIOManager.GetInstance();
            TorriLin.NKManager.NKManager kit = TorriLin.NKManager.NKManager.GetInstance();
            try
            {
                USExamUSManager exams = USExamUSManager.GetInstance();
                // The private default loader is invoked by name, with no arguments, before the
                // custom file is read.
                typeof(USExamUSManager).GetMethod("LoadDefaultParameters", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(exams, null);
                LoadCustomParameters(exams);
                kit.SetsaveDriverParameters(exams.ExaminationModeParameters);
                if (manager.GetCurrentProbe() == null)
                {
                    manager.StartMonitoring("", false);
                    WaitFor(() => manager.GetCurrentProbe() != null);
                }
                // The mode is set on both the probe driver and the manager. The colour gain
                // control is then taken from the connected driver by key and read after each
                // selection.
                manager.OperateProbe.SetDriverMode(USModels.ProbeMode.MODE_COLOR);
                manager.CurrentDriverMode = USModels.ProbeMode.MODE_COLOR;
                var colourGain = (NKColorPowerGainControl)NKMonitor.SharedInstance().CurrentConnectedDriver().controlForKey("COLOR_POWER_GAIN");

                // The sequence runs as follows. Choosing first sends its preset 50. BC gain 41 is
                // set and the test waits for it to reach the wrapper, then 42 is set and the test
                // waits for it to be saved under first. Choosing second sends 70. Choosing first
                // again sends 42, so the saved value replaces the preset 50.
                exams.SelectExamination(0);
                Assert.Equal(50, colourGain.gain());
                manager.OperateProbe.SetBCGain(41);
                WaitFor(() => kit.USParamsSaveWrapper.BcDefaultGain() == 41);
                manager.OperateProbe.SetBCGain(42);
                WaitFor(() => Saved(manager.GetCurrentProbe().ExaminationMark, "first", "COLOR_BC_GAIN") == "42");
                exams.SelectExamination(1);
                Assert.Equal(70, colourGain.gain());
                exams.SelectExamination(0);
                Assert.Equal(42, colourGain.gain());
            }
            finally
            {
                // B mode is restored before monitoring stops, so a probe reused by later tests
                // does not start in colour mode.
                manager.OperateProbe.SetDriverMode(USModels.ProbeMode.B);
                manager.CurrentDriverMode = USModels.ProbeMode.B;
                kit.SetsaveDriverParameters(null);
                manager.StopMonitoring();
                WaitFor(() => manager.GetCurrentProbe() == null);
                Environment.CurrentDirectory = cwd;
                Directory.Delete(folder, true);
            }
        }
    }
}
