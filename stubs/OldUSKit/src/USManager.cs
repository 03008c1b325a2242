// Stand-in for the old probe kit's USManager (OldUSKit.dll): the old probes' WiFi/USB link is a
// device that is not here, so scanning finds no probe and no driver is ever connected.
using System;
using System.Collections.Generic;
using System.Reflection;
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
        private static USManager instance;
        private static readonly object _lock = new object();
        private readonly List<IUSManagerObserver> observers = new List<IUSManagerObserver>();
        private string[] supportProbes = new string[0];
        private USDriver currentDriver;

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
            if (observer != null && !observers.Contains(observer))
            {
                observers.Add(observer);
            }
        }

        public void RegisteSupportProbes(string[] probes)
        {
            supportProbes = probes ?? new string[0];
        }

        /// <summary>
        /// Starts or stops looking for an old probe (one of the supported models, by WiFi SSID or
        /// on USB). No old probe can be attached here, so a scan finds nothing and no observer is
        /// called.
        /// </summary>
        public void ScanProbe(bool scan, string ssid, bool isUSB)
        {
        }

        public USDriver GetCurrentDriver() => currentDriver;

        public USProbe GetCurrentProbe() => currentDriver?.theProbe;

        public bool IsConnection => currentDriver != null;

        public ProbeMode DriverCurrentMode => currentDriver?.GetMode() ?? ProbeMode.M_NONE;

        public ProbeMode CurrentMode => DriverCurrentMode;

        /// <summary>The assembly that holds the probe classes, for creating them by name.</summary>
        public Assembly GetCurrentAssembly() => typeof(USManager).Assembly;
    }
}
