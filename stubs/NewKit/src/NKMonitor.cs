// Stands for the probe monitor of the NewKit probe kit (the maker's driver kit for its newer
// probes, which no registry serves). The probe hardware is a device, so this is a plain stand-in:
// two simulated probes, the convex SC-1C, SSID "SC-1C 1A2B3C4D" on WiFi ("SC-1C 2B3C4D" on USB,
// whose second word is short, as the app tells USB by), and the linear SL-6P with the needle
// sensor, "SL-6P 5E6F7A8B" ("SL-6P 6F7A8B" on USB). startMonitoring finds the one whose SSID
// begins with the given ssid (SC-1C when none is given), reports it found and connected, then
// every 50 ms on a timer thread completes the probe's pending requests, reports control changes
// and, while live, sends a frame computed from the controls (NKFrameMaker).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NewKit.Interfaces;

namespace NewKit.Interfaces
{
    using global::NewKit.NewKit;

    public interface INKMonitorObserver
    {
        void onMonitorProbeDiscovered(NKConnStub stub);
        void onMonitorProbeConnected(bool isConn, NKDriver driver);
        void onMonitorProbeLive(bool isLive);
        void onMonitorImageCaptured(NKRawImage rawImage);
        void onMonitorMiscNotice(Dictionary<string, object> notice);
        void onMonitorDriverUpdated(List<string> keys);
    }
}

namespace NewKit.NewKit
{
    /// <summary>How a probe is reached; its text is the probe's SSID, empty when none.</summary>
    public class NKConnStub
    {
        private readonly string text;

        internal NKConnStub(string text) { this.text = text; }

        public string stubString() { return text; }
    }

    public class NKMonitor
    {
        private const int FramePeriod = 50;

        private static readonly NKMonitor instance = new NKMonitor();

        private readonly List<INKMonitorObserver> observers = new List<INKMonitorObserver>();
        private readonly object tickLock = new object();
        private readonly object stateLock = new object();
        private Timer timer;
        private string wantedSSID;
        private bool wantUSB;
        private NKDriver driver = NKDriver.Null;
        private NKConnStub stub = new NKConnStub("");
        private bool reportedLive;

        public static NKMonitor SharedInstance() { return instance; }

        /// <summary>Models that may be connected; null allows all.</summary>
        public string[] SupportProbes { get; set; }

        public void delegateRegister(INKMonitorObserver observer)
        {
            lock (observers)
            {
                if (!observers.Contains(observer))
                    observers.Add(observer);
            }
        }

        public NKDriver CurrentConnectedDriver() { return driver; }

        public NKConnStub currentConnStub() { return stub; }

        /// <summary>
        /// Looks for the probe whose SSID is ssid (or begins with it); a null or empty ssid takes
        /// the first, the SC-1C. Does nothing while monitoring already runs.
        /// </summary>
        public void startMonitoring(string ssid, bool isUSB)
        {
            lock (stateLock)
            {
                if (timer != null)
                    return;
                wantedSSID = ssid;
                wantUSB = isUSB;
                timer = new Timer(tick, null, FramePeriod, FramePeriod);
            }
        }

        /// <summary>Stops looking and sending, and disconnects the probe.</summary>
        public void stopMonitoring()
        {
            NKDriver oldDriver;
            lock (stateLock)
            {
                timer?.Dispose();
                timer = null;
                oldDriver = driver;
                driver = NKDriver.Null;
                stub = new NKConnStub("");
            }
            if (oldDriver != NKDriver.Null)
                notify(o => o.onMonitorProbeConnected(false, oldDriver));
        }

        private void tick(object state)
        {
            Tick(tickLock, () =>
            {
                NKDriver current = driver;
                if (timer == null)
                    return;
                if (current == NKDriver.Null)
                    connect();
                else
                    run(current);
            });
        }

        /// <summary>
        /// One timer tick of a simulated probe link (this one and the old kit's USManager): a tick
        /// still running when the next is due makes that one skip, and an exception must not end
        /// the timer thread (it would end the program).
        /// </summary>
        internal static void Tick(object tickLock, Action body)
        {
            if (!Monitor.TryEnter(tickLock))
                return;
            try
            {
                body();
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(tickLock);
            }
        }

        private void connect()
        {
            string ssid = NKProbeTable.Models.Select(m => NKProbeTable.SSID(m, wantUSB))
                .FirstOrDefault(s => string.IsNullOrEmpty(wantedSSID) || s.StartsWith(wantedSSID));
            if (ssid == null)
                return;
            if (SupportProbes != null && !SupportProbes.Contains(ssid.Split(' ')[0]))
                return;

            var connStub = new NKConnStub(ssid);
            notify(o => o.onMonitorProbeDiscovered(connStub));

            var probe = new NKProbeInner(ssid);
            NKDriver newDriver = wantUSB ? new global::NewKit.NKUSB.UX2H.NKDriverInnerUSB_UX2H(probe) : (NKDriver)new NKDriverInnerNT2(probe);
            lock (stateLock)
            {
                if (timer == null)
                    return;
                driver = newDriver;
                stub = connStub;
            }
            reportedLive = false;
            notify(o => o.onMonitorProbeConnected(true, newDriver));
        }

        private void run(NKDriver driver)
        {
            driver.serviceRequests();
            List<string> keys = driver.takeChangedKeys();
            if (keys.Count > 0)
                notify(o => o.onMonitorDriverUpdated(keys));

            bool live = ((NKLiveControl)driver.controlForKey("LIVE")).live();
            if (live != reportedLive)
            {
                reportedLive = live;
                notify(o => o.onMonitorProbeLive(live));
            }
            if (live)
            {
                NKRawImage image = driver.captureImage();
                notify(o => o.onMonitorImageCaptured(image));
            }
        }

        private void notify(Action<INKMonitorObserver> call) => Notify(observers, call);

        /// <summary>
        /// Calls call on each observer registered now (this link's and the old kit's USManager's);
        /// one failing observer must not keep the others from their call-backs.
        /// </summary>
        internal static void Notify<T>(List<T> observers, Action<T> call)
        {
            T[] targets;
            lock (observers)
            {
                targets = observers.ToArray();
            }
            foreach (var observer in targets)
            {
                try
                {
                    call(observer);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
