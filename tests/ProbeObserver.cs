using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using TorriLin.EVRELIOInterfaces;
using TorriLin.OldUSKit;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A host of the tests' own for EVRELIOManager: it keeps the frames and probe states it is told.
    /// </summary>
    internal class ProbeObserver : ISUSManagerObserver
    {
        public readonly BlockingCollection<EVRELIORawImage> Frames = new BlockingCollection<EVRELIORawImage>();
        public readonly ConcurrentQueue<string> Found = new ConcurrentQueue<string>();
        public volatile bool Connected;
        public volatile bool Live = true;

        public bool IsProbeConnected() { return Connected; }
        public void OnProbeFound(string probeSSID) { Found.Enqueue(probeSSID); }
        public void OnProbeConnection(bool conn) { Connected = conn; }
        public void OnProbeLive(bool live) { Live = live; }
        public void OnProbeMenu(int menuIndex) { }
        public void OnImageCaptured(EVRELIORawImage rawImage) { Frames.Add(rawImage); }
        public void OnRefreshProbe(int probeindex) { }
        public void OnMiscs(Dictionary<string, object> commands) { }

        /// <summary>Waits up to 5 s for the condition, then asserts it.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }
    }
}
