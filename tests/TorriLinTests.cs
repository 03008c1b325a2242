/*
 * Drives the simulated probe end to end through EVRELIOManager. One static ProbeObserver is shared
 * by every test and collects the connection state, the names of found probes and the received
 * frames. Connect starts monitoring only when the observer is not yet connected, so tests reuse
 * one live connection, and NextFrame pulls frames from the observer's queue. The preset test
 * writes settings through the probe, waits for them in USPreferences, then reconnects and checks
 * the gain of the first frame.
 */
using System;
using System.Linq;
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
            // Each take waits up to 5 s, and the loop also stops once 5 s have passed in total, so
            // a stream of unwanted frames cannot keep it running past the deadline; either way it
            // ends in TimeoutException.
            while (observer.Frames.TryTake(out EVRELIORawImage frame, 5000) && DateTime.Now < end)
            {
                if (wanted(frame))
                {
                    return frame;
                }
            }
            throw new TimeoutException();
        }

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
        public void PresetsSavedThroughParamsSaveWrapperComeBackOnReconnect()
        {
            EVRELIOManager manager = Connect();
            string mark = manager.OperateProbe.GetTransducerMark();
            // Picks a gain different from the stored one so that the wait below sees a fresh
            // write: a stored 95 gives 90, and anything else (default 80) gives 95.
            int gain = USPreferences.GetInstance().GetInt(mark + "_GAIN", 80) == 95 ? 90 : 95;

            // The probe's gain change is saved as the preset (NKManager -> EVRELIOParamsSaveWrapper).
            manager.OperateProbe.SetGain(gain);
            WaitFor(() => USPreferences.GetInstance().GetInt(mark + "_GAIN", 0) == gain);
            // The same toggle for the colour focus position: a stored 1 gives 2, otherwise 1.
            int colorFocus = USPreferences.GetInstance().GetInt(mark + "_COLOR_BC_FOCUS_POS", 3) == 1 ? 2 : 1;
            manager.OperateProbe.SetBCFocusPos(colorFocus);
            WaitFor(() => USPreferences.GetInstance().GetInt(mark + "_COLOR_BC_FOCUS_POS", 0) == colorFocus);

            manager.StopMonitoring();
            WaitFor(() => !observer.Connected);
            // Drops frames sent before the disconnect, so the next frame comes from the new
            // connection with the reloaded preset.
            while (observer.Frames.TryTake(out _)) { }
            Connect();

            Assert.Equal(gain, NextFrame(f => true).Gain);
        }

        [Fact]
        public void ParamsSaveWrapperReadsBackStoredCompoundAndPWPRF()
        {
            // As after a restart: the stored presets of a probe not seen yet in this run.
            string mark = "READBACK-TEST";
            USPreferences.GetInstance().PutBoolean(mark + "_ENH_COMPOUND", true);
            USPreferences.GetInstance().PutInt(mark + "_COLOR_BD_PRF_INDEX", 5);
            EVRELIOParamsSaveWrapper wrapper = EVRELIOParamsSaveWrapper.GetInstance(mark, null);
            Assert.True(wrapper.DefaultCompound());
            Assert.Equal(5, wrapper.BdDefaultPRFIndex());
        }
    }
}
