using System;
using System.IO;
using System.Reflection;
using System.Threading;
using FenvoDex.Examinations;
using Newtonsoft.Json.Linq;
using TorriLin.OldUSKit;
using Xunit;
using static Tests.ProbeObserver;

namespace Tests
{
    /// <summary>
    /// Examination presets per probe (USExamUSManager), joined to the simulated probe as
    /// UltrasoundPage joins them: a setting changed on the probe is saved for the selected
    /// examination in customexamination.json and comes back when the file is loaded again.
    /// </summary>
    [Collection("NKIxlaRio")]
    public class ExamPresetTests
    {
        private static string SavedGain(string mark, string exam)
        {
            try
            {
                return (string)JObject.Parse(File.ReadAllText("customexamination.json")).SelectToken(mark + ".0." + exam + ".gain");
            }
            catch (IOException)
            {
                return null;
            }
        }

        [Fact]
        public void GainChangedOnTheProbeIsSavedForTheExaminationAndReadBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "exam-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "examination.json"),
                "{ \"LinearProbe\": { \"vascular\": { \"gain\": \"80\" } }, \"NotLinearProbe\": { \"abdomen\": { \"gain\": \"80\" } } }");
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            EVRELIOManager manager = EVRELIOManager.GetInstance();
            try
            {
                USExamUSManager exams = USExamUSManager.GetInstance();
                TorriLin.NKManager.NKManager.GetInstance().SetsaveDriverParameters(exams.ExaminationModeParameters);
                if (manager.GetCurrentProbe() == null)
                {
                    manager.StartMonitoring("", false);
                    WaitFor(() => manager.GetCurrentProbe() != null);
                }
                EVRELIOProbe probe = manager.GetCurrentProbe();
                string exam = exams.MakeExaminationSettings(probe.ExaminationMark, probe.IsLinear)[0].examinationName;
                exams.ExaminationSelectedIndex = 0;

                manager.OperateProbe.SetGain(51);
                manager.OperateProbe.SetGain(52);
                WaitFor(() => SavedGain(probe.ExaminationMark, exam) == "52");

                // Loaded again from the file, the examination list carries the saved gain.
                typeof(USExamUSManager).GetMethod("LoadCustomParameters", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(exams, new object[] { SaveMode.EXAM_TYPE_USERS });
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
    }
}
