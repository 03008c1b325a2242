// Stand-in for the old probe kit's USManager (OldUSKit.dll). The old probes' WiFi/USB link is a
// device, so this is a plain stand-in with one simulated old probe: the colour probe SX-1C
// (USProbeSX1C, B, colour, power and PW), SSID "SX-1C 9C8D7E6F", on WiFi only. A scan for its
// network (an SSID it begins with) finds it and connects its driver; every 50 ms on a timer thread
// the probe then reports live/freeze changes and, while live, sends a frame that the driver
// computes from its settings (Drivers.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using NewKit.NewKit;
using OldUSKit.SmartUSTools;
using USModels;

namespace OldUSKit.OldUSKit
{
    public interface IUSManagerObserver
    {
        void OnProbeFound(USProbe probe);
        void OnProbeConnection(bool conn);
        void OnProbeLive(bool live);
        void OnProbeMenu(int menuIndex);
        void OnImageCaptured(USRawImage rawImage);
        void OnRefreshProbe(int probeindex);
        void OnMiscs(Dictionary<String, Object> commands);
    }

    public class USManager
    {
        /// <summary>The simulated old probe's SSID; its second word is long, as WiFi probes' are.</summary>
        internal const string SimulatedSSID = "SX-1C 9C8D7E6F";
        private const int FramePeriod = 50;

        private static USManager instance;
        private static readonly object _lock = new object();
        private readonly List<IUSManagerObserver> observers = new List<IUSManagerObserver>();
        private readonly object tickLock = new object();
        private readonly object stateLock = new object();
        private string[] supportProbes = new string[0];
        private USDriver currentDriver;
        private Timer timer;
        private string wantedSSID;
        private bool wantUSB;
        private bool reportedLive;

        /// <summary>disp is the program's WPF Dispatcher; nothing here needs it.</summary>
        public static USManager GetInstance(object disp = null)
        {
            lock (_lock)
            {
                if (instance == null)
                {
                    instance = new USManager();
                }
                return instance;
            }
        }

        public void RegisteObserver(IUSManagerObserver observer)
        {
            lock (observers)
            {
                if (observer != null && !observers.Contains(observer))
                {
                    observers.Add(observer);
                }
            }
        }

        public void RegisteSupportProbes(string[] probes)
        {
            supportProbes = probes ?? new string[0];
        }

        /// <summary>
        /// Starts looking for the old probe whose SSID begins with ssid, on WiFi or USB (does
        /// nothing while a scan runs), or stops looking and disconnects the probe. Only the
        /// simulated probe's own network finds it: an empty SSID or USB finds none.
        /// </summary>
        public void ScanProbe(bool scan, string ssid, bool isUSB)
        {
            if (scan)
            {
                lock (stateLock)
                {
                    if (timer == null)
                    {
                        wantedSSID = ssid;
                        wantUSB = isUSB;
                        timer = new Timer(Tick, null, FramePeriod, FramePeriod);
                    }
                }
                return;
            }
            USDriver oldDriver;
            lock (stateLock)
            {
                timer?.Dispose();
                timer = null;
                oldDriver = currentDriver;
                currentDriver = null;
            }
            if (oldDriver != null)
            {
                Notify(o => o.OnProbeConnection(false));
            }
        }

        private void Tick(object state)
        {
            NKMonitor.Tick(tickLock, () =>
            {
                USDriver driver = currentDriver;
                if (timer == null)
                {
                    return;
                }
                if (driver == null)
                {
                    Connect();
                }
                else
                {
                    Run((USEnhanceDriver)driver);
                }
            });
        }

        private void Connect()
        {
            if (wantUSB || string.IsNullOrEmpty(wantedSSID) || !SimulatedSSID.StartsWith(wantedSSID) || !supportProbes.Contains(SimulatedSSID.Split(' ')[0]))
            {
                return;
            }
            USProbe probe = USProbeFactory.MakeProbeWithSSID(SimulatedSSID);
            Notify(o => o.OnProbeFound(probe));
            var driver = new USColorDriver(probe);
            lock (stateLock)
            {
                if (timer == null)
                {
                    return;
                }
                currentDriver = driver;
            }
            reportedLive = false;
            Notify(o => o.OnProbeConnection(true));
        }

        private void Run(USEnhanceDriver driver)
        {
            bool live = driver.IsLive();
            if (live != reportedLive)
            {
                reportedLive = live;
                Notify(o => o.OnProbeLive(live));
            }
            if (live)
            {
                USRawImage image = driver.CaptureImage();
                Notify(o => o.OnImageCaptured(image));
            }
        }

        private void Notify(Action<IUSManagerObserver> call) => NKMonitor.Notify(observers, call);

        public USDriver GetCurrentDriver() => currentDriver;

        public USProbe GetCurrentProbe() => currentDriver?.theProbe;

        public bool IsConnection => currentDriver != null;

        public ProbeMode DriverCurrentMode => currentDriver?.GetMode() ?? ProbeMode.M_NONE;

        public ProbeMode CurrentMode => DriverCurrentMode;

        /// <summary>The assembly that holds the probe classes, for creating them by name.</summary>
        public Assembly GetCurrentAssembly() => typeof(USManager).Assembly;
    }
}
