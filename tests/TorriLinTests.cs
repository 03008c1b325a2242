using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OldUSKit.USDSC;
using ScanConversion.ScanConversionPackage;
using TorriLin.EVRELIOInterfaces;
using TorriLin.OldUSKit;
using USModels;
using Xunit;
using static Tests.ProbeObserver;

namespace Tests
{
    /// <summary>
    /// The simulated NewKit probe through EVRELIOManager, as the program's host receives it.
    /// </summary>
    [Collection("NKIxlaRio")]
    public class TorriLinTests
    {
        private static readonly ProbeObserver observer = new ProbeObserver();

        private static EVRELIOManager Connect()
        {
            EVRELIOManager manager = EVRELIOManager.GetInstance(observer);
            if (!observer.Connected)
            {
                // Frames of another probe (NeedleTests' SL-6P) may still wait here.
                while (observer.Frames.TryTake(out _)) { }
                manager.StartMonitoring("", false);
                WaitFor(() => observer.Connected);
            }
            return manager;
        }

        private static EVRELIORawImage NextFrame(Func<EVRELIORawImage, bool> wanted)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (observer.Frames.TryTake(out EVRELIORawImage frame, 5000) && DateTime.Now < end)
            {
                if (wanted(frame))
                {
                    return frame;
                }
            }
            throw new TimeoutException();
        }

        private static double Mean(byte[] data) => data.Average(b => (double)b);

        [Fact]
        public void SimulatedProbeIsFoundConnectsAndSendsEnhanceFrames()
        {
            EVRELIOManager manager = Connect();

            EVRELIORawImage frame = NextFrame(f => true);
            Assert.Contains("SC-1C 1A2B3C4D", observer.Found);
            Assert.Equal("SC-1C 1A2B3C4D", manager.GetCurrentProbe().ProbeSSID);
            Assert.True(manager.OperateProbe.IsConnected);
            Assert.IsType<EVRELIOEnhanceImage>(frame);
            Assert.Equal(frame.LineCount * frame.SampleCount, frame.RawData.Length);
        }

        [Fact]
        public void ToggleLiveFreezesFramesAndResumesThem()
        {
            EVRELIOManager manager = Connect();

            manager.OperateProbe.ToggleLive();
            WaitFor(() => !observer.Live);
            while (observer.Frames.TryTake(out _)) { }
            Assert.False(observer.Frames.TryTake(out _, 300));

            manager.OperateProbe.ToggleLive();
            WaitFor(() => observer.Live);
            NextFrame(f => true);
        }

        [Fact]
        public void MoreGainGivesBrighterRawData()
        {
            EVRELIOManager manager = Connect();

            manager.OperateProbe.SetGain(40);
            double low = Mean(NextFrame(f => f.Gain == 40).RawData);
            manager.OperateProbe.SetGain(100);
            double high = Mean(NextFrame(f => f.Gain == 100).RawData);

            Assert.True(high > low + 10, $"gain 40: {low}, gain 100: {high}");
        }

        [Fact]
        public void ReceivedFrameScanConvertsToFan()
        {
            Connect();
            EVRELIORawImage frame = NextFrame(f => f is EVRELIOEnhanceImage);

            SCSpirit spirit = USDscStudio.sharedInstance().Convert(frame);
            spirit.setDestSize(400, 300);
            NKImageMetaBGRA image = SCPseudoColor.convert(spirit.getGrayImage(), 0);

            // A convex fan: black outside it at the top corners, echoes in the middle.
            Func<int, int, double> block = (x0, y0) =>
                Enumerable.Range(0, 10).SelectMany(dy => Enumerable.Range(0, 10).Select(dx =>
                    (double)image.Pixels[((y0 + dy) * image.Width + x0 + dx) * 4 + 2])).Average();
            Assert.Equal(image.Width * image.Height * 4, image.Pixels.Length);
            Assert.Equal(0, block(0, 0));
            Assert.Equal(0, block(image.Width - 10, 0));
            Assert.True(block(image.Width / 2 - 5, image.Height / 2) > 0);
        }

        [Fact]
        public void BMModeFramesCarryTheChosenLineHistory()
        {
            EVRELIOManager manager = Connect();
            manager.OperateProbe.SetBMLineIndex(70);
            manager.OperateProbe.SetDriverMode(ProbeMode.M);
            try
            {
                var first = (SUSBMEnhanceImage)NextFrame(f => f is SUSBMEnhanceImage);
                var next = (SUSBMEnhanceImage)NextFrame(f => f is SUSBMEnhanceImage);

                Assert.True(next.rawBM.GetbmRawLines() == USRawBM.COLUMNS || next.rawBM.GetbmRawLines() > first.rawBM.GetbmRawLines());
                USRawBMSample line = next.rawBM.bmRawLines.Last();
                Assert.Equal(70, line.sampleline);
                Assert.Equal(next.RawData.Skip(70 * next.SampleCount).Take(next.SampleCount), line.sampleData);
            }
            finally
            {
                manager.OperateProbe.SetDriverMode(ProbeMode.B);
            }
        }

        [Fact]
        public void PresetsSavedThroughParamsSaveWrapperComeBackOnReconnect()
        {
            EVRELIOManager manager = Connect();
            string mark = manager.OperateProbe.GetTransducerMark();
            int gain = USPreferences.GetInstance().GetInt(mark + "_GAIN", 80) == 95 ? 90 : 95;

            // The probe's gain change is saved as the preset (NKManager -> EVRELIOParamsSaveWrapper).
            manager.OperateProbe.SetGain(gain);
            WaitFor(() => USPreferences.GetInstance().GetInt(mark + "_GAIN", 0) == gain);

            manager.StopMonitoring();
            WaitFor(() => !observer.Connected);
            while (observer.Frames.TryTake(out _)) { }
            Connect();

            Assert.Equal(gain, NextFrame(f => true).Gain);
        }
    }
}
