/*
 * Runs the page's frame path against whichever probe the manager has or finds. The test waits
 * until it is live and at least three frames are kept, freezes it, then steps back through the
 * kept frames and scan-converts one. Finally it deregisters the observer and sets the probe live
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FenvoDex.USMainPages;
using OldUSKit.USDSC;
using TorriLin.EVRELIOInterfaces;
using TorriLin.OldUSKit;
using USModels;
using Xunit;
using static Tests.ProbeObserver;

namespace Tests
{
    /// <summary>
    /// The start's frame path without WPF: EVRELIOManager hands the simulated probe's frames and
    /// live changes to an observer that keeps them as UltrasoundPage does (USCineBuffer, emptied
    /// when going live), and the shared USDSCor converts a kept frame at the viewer's size.
    /// </summary>
    [Collection("NKIxlaRio")]
    public class StartTests
    {
        private class PageObserver : ISUSManagerObserver
        {
            /// <summary>
            /// Keeps up to 100 frames.
            /// </summary>
            public readonly USCineBuffer Cine = new USCineBuffer(100);
            public volatile bool Connected;
            public volatile bool Live;

            public bool IsProbeConnected() { return Connected; }
            public void OnProbeFound(string probeSSID) { }
            public void OnProbeConnection(bool conn) { Connected = conn; }
            /// <summary>
            /// Frames are cleared only when going live, so frames kept while frozen stay.
            /// </summary>
            public void OnProbeLive(bool live) { if (live) { Cine.Clear(); } Live = live; }
            public void OnProbeMenu(int menuIndex) { }
            public void OnImageCaptured(EVRELIORawImage rawImage) { Cine.Add(rawImage); }
            public void OnRefreshProbe(int probeindex) { }
            public void OnMiscs(Dictionary<string, object> commands) { }
        }

        [Fact]
        public void FramesKeptWhileLivePageBackWhenFrozenAndScanConvert()
        {
            PageObserver page = new PageObserver();
            EVRELIOManager manager = EVRELIOManager.GetInstance(page);
            try
            {
                // Monitoring only starts when no probe is current yet, so a probe that is already
                // connected is reused.
                if (manager.GetCurrentProbe() == null)
                {
                    manager.StartMonitoring("", false);
                }
                WaitFor(() => manager.GetCurrentProbe() != null && manager.OperateProbe.IsLive());
                WaitFor(() => page.Cine.Count >= 3);
                manager.OperateProbe.ToggleLive();
                WaitFor(() => !manager.OperateProbe.IsLive());
                // The wait lets frames already in flight arrive, so the count read next no longer
                // moves.
                Thread.Sleep(200);

                int count = page.Cine.Count;
                // After each add, Index points at the newest frame.
                Assert.Equal(count - 1, page.Cine.Index);
                EVRELIORawImage newest = page.Cine.Step(0);
                EVRELIORawImage earlier = page.Cine.Step(-2);
                Assert.NotSame(newest, earlier);
                Assert.True(earlier.TimeCap <= newest.TimeCap);
                // Step(-2) moved the index back two places: for count 10, from 9 to 7.
                Assert.Equal(count - 3, page.Cine.Index);
                // Past the newest frame nothing is shown and the place stays.
                Assert.Null(page.Cine.Step(3));
                // From count - 3, Step(3) would reach count, one past the newest frame (count -
                // 1). It returns null and leaves the index where it was.
                Assert.Equal(count - 3, page.Cine.Index);

                USDSCor dsc = USDSCor.GetInstance();
                dsc.SetDestSize(320, 240);
                NKImageMetaBGRA image = dsc.DscImage(earlier);
                // 320 × 240 pixels at 4 bytes each is 307200 bytes.
                Assert.Equal(320 * 240 * 4, image.Pixels.Length);
                // i % 4 == 2 picks the R byte of each BGRA pixel, and a nonzero one shows the
                // frame produced some image.
                Assert.Contains(image.Pixels.Where((b, i) => i % 4 == 2), b => b > 0);

            }
            finally
            {
                manager.DeregisteObserver(page);
                // The probe is set live again only if it is frozen, so later tests find it live.
                if (!manager.OperateProbe.IsLive())
                {
                    manager.OperateProbe.ToggleLive();
                }
            }
        }
    }
}
