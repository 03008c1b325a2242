using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using NewKit.NewKit;
using TorriLin.AbstractOperation;
using TorriLin.EVRELIOImages;
using TorriLin.EVRELIOInterfaces;
using TorriLin.OldUSKit;
using USModels;
using USModels.Geomagnetic;
using Xunit;
using static Tests.ProbeObserver;

namespace Tests
{
    /// <summary>
    /// The imaging modes of the simulated probes through EVRELIOManager, switched as MainWindow's
    /// mode box switches them (the duplex viewer's NK_MODE_BC / NK_MODE_PW are the same modes).
    /// </summary>
    [Collection("NKIxlaRio")]
    public class ModeTests
    {
        private readonly ProbeObserver observer = new ProbeObserver();

        /// <summary>Runs a test on this model's simulated probe alone, then leaves it stopped in B mode.</summary>
        private void WithProbe(string model, Action<EVRELIOManager, IOperateProbe> test)
        {
            EVRELIOManager manager = EVRELIOManager.GetInstance(observer);
            manager.StopMonitoring();
            WaitFor(() => manager.GetCurrentProbe() == null);
            manager.StartMonitoring(model, false);
            WaitFor(() => manager.GetCurrentProbe() != null);
            try
            {
                test(manager, manager.OperateProbe);
            }
            finally
            {
                manager.OperateProbe.SetDriverMode(ProbeMode.B);
                manager.StopMonitoring();
                WaitFor(() => manager.GetCurrentProbe() == null);
                manager.DeregisteObserver(observer);
            }
        }

        private T Next<T>(Func<T, bool> wanted) where T : EVRELIORawImage
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (DateTime.Now < end)
            {
                if (observer.Frames.TryTake(out EVRELIORawImage frame, 500) && frame is T image && wanted(image))
                {
                    return image;
                }
            }
            throw new TimeoutException(typeof(T).Name);
        }

        /// <summary>The first frame of first's type taken at least seconds after it.</summary>
        private T FrameAfter<T>(double seconds, T first) where T : EVRELIORawImage
        {
            T last = first;
            while ((last.TimeCap - first.TimeCap).TotalSeconds < seconds)
            {
                last = Next<T>(f => true);
            }
            return last;
        }

        /// <summary>The sample at which the phantom's vessel crosses the middle line, 40 mm deep.</summary>
        private static int VesselSample(EVRELIORawImage frame) => (int)(40 * frame.SampleCount / frame.NominalDepth);

        [Fact]
        public void ColourAndPowerFramesCarryFlowInsideTheBoxThatWasSet()
        {
            WithProbe("SC-1C", (manager, probe) =>
            {
                int vessel = VesselSample(Next<EVRELIOEnhanceImage>(f => true));
                probe.SetBCGain(80);
                probe.SetColorRectangle(44, 84, 20, 51, false);
                probe.SetDriverMode(ProbeMode.MODE_COLOR);
                // Above the vessel the box holds no flow.
                Assert.All(Next<EVRELIOColorExImage>(f => f.RawColor.SampleStart == 20).RawColor.ProcedColorData, v => Assert.Equal(0, v));

                var box = probe.SetColorRectangle(44, 84, vessel - 60, vessel + 60, false);
                EVRELIOColorExImage colour = Next<EVRELIOColorExImage>(f => f.RawColor.SampleStart == box.Item3);
                Assert.Equal(box, (colour.RawColor.LineStart, colour.RawColor.LineEnd, colour.RawColor.SampleStart, colour.RawColor.SampleEnd));
                Assert.Equal((box.Item2 - box.Item1 + 1) * (box.Item4 - box.Item3 + 1), colour.RawColor.ProcedColorData.Length);
                Assert.Contains(colour.RawColor.ProcedColorData, v => v != 0);

                probe.SetDriverMode(ProbeMode.MODE_PDI);
                EVRELIOPowerExImage power = Next<EVRELIOPowerExImage>(f => true);
                Assert.Equal(box, (power.rawPower.lineStart, power.rawPower.lineEnd, power.rawPower.sampleStart, power.rawPower.sampleEnd));
                Assert.Contains(power.rawPower.procedPowerData, v => v != 0);
            });
        }

        [Fact]
        public void OldProbeSendsEachModeAsItsOldKitImage()
        {
            // As the WiFi window starts it after joining the old probe's network.
            WithProbe("SX-1C 9C8D7E6F", (manager, probe) =>
            {
                Assert.IsType<OldOperateProbe>(probe);
                Next<EVRELIORawImage>(f => f.GetType() == typeof(EVRELIOEnhanceImage));
                var box = probe.SetColorRectangle(40, 80, 150, 300, false);
                probe.SetDriverMode(ProbeMode.MODE_COLOR);
                EVRELIOColorImage colour = Next<EVRELIOColorImage>(f => true);
                Assert.Equal(box, (colour.RawColor.LineStart, colour.RawColor.LineEnd, colour.RawColor.SampleStart, colour.RawColor.SampleEnd));
                probe.SetDriverMode(ProbeMode.MODE_PDI);
                Next<EVRELIOPowerImage>(f => true);

                // The old kit's PW readers (USPWViewer, the PW heart-rate measure) take PRF / 16 columns a second.
                int vessel = VesselSample(colour);
                probe.SetBDLinePos(64);
                probe.SetBDStartPoint(vessel - 1);
                probe.SetDriverMode(ProbeMode.PW);
                SUSPWImage last = FrameAfter(1.9, Next<SUSPWImage>(f => f.rawPW.sampleStart == vessel - 1));
                // Speckle moves the column where each beat first nears its peak by up to about 8 columns (0.03 s at 250 a second) in each of the two beats.
                Assert.InRange(BeatSeconds(last.rawPW.pwWaveData, last.rawPW.PRF / 16.0), 60 / 72.0 - 0.06, 60 / 72.0 + 0.06);
            });
        }

        /// <summary>The highest bin of a spectrum line, either way, above the noise.</summary>
        private static int Shift(byte[] data, int line) => Enumerable.Range(0, 128).Where(k => data[line * 128 + k] > 200).Select(k => Math.Min(k, 128 - k)).DefaultIfEmpty(0).Max();

        /// <summary>The seconds between the last two systolic peaks of a spectrum history read at this many columns a second.</summary>
        private static double BeatSeconds(byte[] history, double columnsPerSecond)
        {
            int top = Enumerable.Range(0, history.Length / 128).Max(c => Shift(history, c));
            List<int> peakColumns = Enumerable.Range(0, history.Length / 128).Where(c => Shift(history, c) >= 0.8 * top).ToList();
            List<int> beatColumns = peakColumns.Where((c, i) => i == 0 || c - peakColumns[i - 1] > 0.3 * columnsPerSecond).ToList();
            return (beatColumns[^1] - beatColumns[^2]) / columnsPerSecond;
        }

        [Fact]
        public void PWHistoryHoldsEachSpectrumLineOnceAtTheWavePRF()
        {
            WithProbe("SC-1C", (manager, probe) =>
            {
                int vessel = VesselSample(Next<EVRELIOEnhanceImage>(f => true));
                probe.SetBDPRFIndex(3);
                probe.SetBDLinePos(64);
                probe.SetBDStartPoint(vessel - 1);
                probe.SetDriverMode(ProbeMode.PW);
                SUSPWExImage last = FrameAfter(1.9, Next<SUSPWExImage>(f => f.rawPW.sampleStart == vessel - 1));

                // The PW history (PWGenerator) ends with the frame's last spectrum line (before the 0xFF filler).
                Assert.Equal((64, vessel - 1), (last.rawPW.linePos, last.rawPW.sampleStart));
                int lines = Enumerable.Range(0, last.rawPW.pwData.Length / 128).Count(l => last.rawPW.pwData[l * 128] != 0xFF);
                byte[] history = last.rawPW.pwWaveData;
                Assert.Equal(last.rawPW.pwData.Skip((lines - 1) * 128).Take(128), history.Skip(history.Length - 128));

                // It holds each line once, wavePRF columns a second: the systolic peaks of the
                // probe's 72 beats a minute stand 60 / 72 s apart.
                Assert.InRange(BeatSeconds(history, last.rawPW.wavePRF), 60 / 72.0 - 0.03, 60 / 72.0 + 0.03);

                // At the highest PRF the history, 10000 / 8 * 4 lines, outgrows the first buffer and still comes.
                probe.SetBDPRFIndex(7);
                Assert.Equal(10000 / 8 * 4 * 128, Next<SUSPWExImage>(f => f.rawPW.PRF == 10000).rawPW.pwWaveData.Length);
            });
        }

        [Fact]
        public void BMLinesFollowTheChosenLineOnTheNeedleProbe()
        {
            WithProbe("SL-6P", (manager, probe) =>
            {
                // As MainWindow's B/M choice: the probe in B, the manager in M.
                probe.SetDriverMode(ProbeMode.B);
                probe.SetBMLineIndex(30);
                manager.CurrentDriverMode = ProbeMode.M;
                Next<SUSBMEnhanceImage>(f => f.rawBM.bmRawLines.Last().sampleline == 30);

                // Past the last line: the image's last line.
                probe.SetBMLineIndex(500);
                SUSBMEnhanceImage frame = Next<SUSBMEnhanceImage>(f => f.rawBM.bmRawLines.Last().sampleline == 127);
                Assert.Equal(new[] { 30, 127 }, frame.rawBM.bmRawLines.Select(l => l.sampleline).Distinct());
                Assert.Equal(frame.RawData.Skip(127 * frame.SampleCount).Take(frame.SampleCount), frame.rawBM.bmRawLines.Last().sampleData);
            });
        }

        [Fact]
        public void DualViewFramesRenewTheChosenSideAndKeepTheOther()
        {
            USBBImageFactory factory = USBBImageFactory.GetInstance();
            WithProbe("SC-1C", (manager, probe) =>
            {
                probe.SetDriverMode(ProbeMode.B);
                manager.CurrentDriverMode = ProbeMode.MODE_BB;
                factory.IsLeft = true;
                SUSBBImage left = Next<SUSBBImage>(f => f.LeftIsNew && !f.RightIsNew);
                Assert.Same(left.RawData, left.LImage.RawData);

                // As USBBViewer when the right half is picked: the left half stays as it was.
                factory.IsLeft = false;
                EVRELIORawImage frozen = left.LImage;
                SUSBBImage right = Next<SUSBBImage>(f => { if (f.LeftIsNew) { frozen = f.LImage; } return f.RightIsNew; });
                SUSBBImage later = Next<SUSBBImage>(f => true);
                Assert.Same(right.RawData, right.RImage.RawData);
                Assert.Same(frozen, right.LImage);
                Assert.Same(frozen, later.LImage);
                Assert.NotSame(right.RImage, later.RImage);

                // As "Dual colour" and "Dual PW" (the probe's mode, then the image mode): the probe's
                // colour or PW frames fill the chosen half.
                probe.SetDriverMode(ProbeMode.MODE_COLOR);
                manager.CurrentDriverMode = ProbeMode.MODE_BB;
                Assert.Same(frozen, Next<SUSBBImage>(f => f.RImage is EVRELIOColorExImage).LImage);
                probe.SetDriverMode(ProbeMode.PW);
                manager.CurrentDriverMode = ProbeMode.MODE_BB;
                Assert.Same(frozen, Next<SUSBBImage>(f => f.RImage is SUSPWExImage).LImage);
                factory.IsLeft = true;
            });
        }

        [Fact]
        public void NeedleSensorReadingsChangeWithTheNeedleAndCalibrationIsReadBack()
        {
            WithProbe("SL-6P", (manager, probe) =>
            {
                // The first 10 s after connecting the simulated hand holds the probe still, no needle near.
                List<double> still = Next<EVRELIOMagneticImage>(f => true).MagneticSensorData;
                Assert.Equal(48, still.Count);
                Assert.Equal(still, Next<EVRELIOMagneticImage>(f => true).MagneticSensorData);

                // 25 s into the hand's cycle the needle is going in.
                DateTime aged = DateTime.Now;
                typeof(NKDriver).GetField("connected", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(NKMonitor.SharedInstance().CurrentConnectedDriver(), aged.AddSeconds(-25));
                EVRELIOMagneticImage moving = Next<EVRELIOMagneticImage>(f => f.TimeCap > aged);
                EVRELIOMagneticImage later = Next<EVRELIOMagneticImage>(f => f.TimeCap > moving.TimeCap.AddMilliseconds(150));
                Assert.True(moving.MagneticSensorData.Zip(still, (a, b) => Math.Abs(a - b)).Max() > 100);
                Assert.True(later.MagneticSensorData.Zip(moving.MagneticSensorData, (a, b) => Math.Abs(a - b)).Max() > 10);

                // As InsideCalibrationPage: write the 1536-byte block, ask for a read, wait until done.
                byte[] block = Enumerable.Range(0, 1536).Select(i => (byte)(i * 7)).ToArray();
                probe.SetMagCalibrationData(block);
                probe.EnableMagRead(true);
                WaitFor(() => !probe.MagReadState());
                NKMagCalibrationDataModel read = probe.GetCalibrationDataFromDevice();
                Assert.Equal(block, read.MagCalibrationData);
                Assert.NotNull(read.MagCalibrationDataVersion);
            });
        }
    }
}
