// Stands for the WiFi adapter behind NativeWifi (the managed wrapper of the Windows WLAN API) and
// WlanNative, which no registry serves. A plain stand-in adapter: one interface that sees a fixed
// list of networks (the simulated probes' among them), keeps the profiles it is given, connects to
// a network in range whose profile it holds and raises the connection notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace NativeWifi
{
    public static class Wlan
    {
        public enum WlanInterfaceState { Connected = 1, Disconnected = 4 }
        public enum WlanGetAvailableNetworkFlags { IncludeAllAdhocProfiles = 1 }
        public enum WlanProfileFlags { AllUser = 0 }
        public enum WlanConnectionMode { Profile = 0 }
        public enum Dot11BssType { Any = 3 }
        public enum Dot11AuthAlgorithm { IEEE80211_Open = 1, WPA = 3, WPA_PSK = 4, WPA_None = 5, RSNA = 6, RSNA_PSK = 7 }
        public enum Dot11CipherAlgorithm { None = 0, WEP40 = 1, TKIP = 2, CCMP = 4, WEP104 = 5, WEP = 0x101 }
        public enum WlanNotificationCode { Connected, ConnectionComplete, ConnectionAttemptFail, Disconnected }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
            public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
        }

        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public string profileName;
        }

        public struct WlanNotificationData
        {
            public WlanNotificationCode NotificationCode;
        }

        public struct WlanConnectionNotificationData
        {
            public string profileName;
        }
    }

    /// <summary>
    /// The simulated adapter that every WlanClient and WlanNative sees: the networks in range, the
    /// stored profiles and the current connection.
    /// </summary>
    internal static class SimulatedAdapter
    {
        internal static readonly object Lock = new object();
        // The simulated NewKit probes (stubs/NewKit NKMonitor), the simulated old probe (stubs/OldUSKit USManager) and a plain access point.
        internal static readonly string[] NetworksInRange = { "SC-1C 1A2B3C4D", "SL-6P 5E6F7A8B", "SX-1C 9C8D7E6F", "Clinic-Office" };
        internal static readonly HashSet<string> Profiles = new HashSet<string>();
        internal static string ConnectedProfile;
        internal static event Action<Wlan.WlanNotificationData, Wlan.WlanConnectionNotificationData> Notification;

        internal static void Raise(Wlan.WlanNotificationCode code, string profile)
        {
            var data = new Wlan.WlanNotificationData { NotificationCode = code };
            var conn = new Wlan.WlanConnectionNotificationData { profileName = profile };
            Notification?.Invoke(data, conn);
        }

        internal static Wlan.Dot11Ssid Ssid(string name)
        {
            byte[] bytes = new byte[32];
            byte[] text = Encoding.UTF8.GetBytes(name ?? "");
            Array.Copy(text, bytes, Math.Min(text.Length, 32));
            return new Wlan.Dot11Ssid { SSIDLength = (uint)Math.Min(text.Length, 32), SSID = bytes };
        }

        internal static void Disconnect()
        {
            string profile;
            lock (Lock)
            {
                profile = ConnectedProfile;
                ConnectedProfile = null;
            }
            if (profile != null)
                Raise(Wlan.WlanNotificationCode.Disconnected, profile);
        }
    }

    public class WlanClient : IDisposable
    {
        private readonly WlanInterface[] interfaces = { new WlanInterface() };

        public WlanInterface[] Interfaces { get { return interfaces; } }

        public void Dispose()
        {
            foreach (var item in interfaces)
                item.Dispose();
        }

        public class WlanInterface : IDisposable
        {
            public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            internal WlanInterface()
            {
                SimulatedAdapter.Notification += OnNotification;
            }

            private void OnNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
            {
                WlanConnectionNotification?.Invoke(notifyData, connNotifyData);
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { return SimulatedAdapter.ConnectedProfile != null ? Wlan.WlanInterfaceState.Connected : Wlan.WlanInterfaceState.Disconnected; }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    string profile = SimulatedAdapter.ConnectedProfile;
                    return new Wlan.WlanConnectionAttributes
                    {
                        isState = profile != null ? Wlan.WlanInterfaceState.Connected : Wlan.WlanInterfaceState.Disconnected,
                        profileName = profile ?? ""
                    };
                }
            }

            /// <summary>The list of networks in range is fixed, so a scan finds it unchanged.</summary>
            public void Scan()
            {
            }

            /// <summary>
            /// Every network reports RSNA_PSK with CCMP, and the flags are ignored. The WLAN API
            /// instead lists what the radio last saw, with each network's own security settings.
            /// </summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                lock (SimulatedAdapter.Lock)
                {
                    return SimulatedAdapter.NetworksInRange.Select(ssid => new Wlan.WlanAvailableNetwork
                    {
                        dot11Ssid = SimulatedAdapter.Ssid(ssid),
                        dot11DefaultAuthAlgorithm = Wlan.Dot11AuthAlgorithm.RSNA_PSK,
                        dot11DefaultCipherAlgorithm = Wlan.Dot11CipherAlgorithm.CCMP
                    }).ToArray();
                }
            }

            /// <summary>Keeps the profile under the name in its XML.</summary>
            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                // Only the name element is read. The flags and overwrite are ignored, and a name
                // already stored is simply kept, whereas the WLAN API fails when overwrite is
                // false and the profile already exists.
                XElement root = XElement.Parse(profileXml);
                string name = root.Element(root.Name.Namespace + "name").Value;
                lock (SimulatedAdapter.Lock)
                {
                    SimulatedAdapter.Profiles.Add(name);
                }
            }

            /// <summary>
            /// Connects when the profile is stored and its network is in range: Connected, then
            /// ConnectionComplete. Otherwise ConnectionAttemptFail, then ConnectionComplete.
            /// </summary>
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                bool ok;
                lock (SimulatedAdapter.Lock)
                {
                    // The profile name itself is matched against the SSIDs in range, whereas the
                    // WLAN API connects to the SSID given in the stored profile XML. The
                    // connectionMode and bssType arguments are ignored.
                    ok = SimulatedAdapter.Profiles.Contains(profile) && SimulatedAdapter.NetworksInRange.Contains(profile);
                }
                if (ok)
                {
                    // The notifications are raised synchronously on the calling thread before
                    // Connect returns. The WLAN API's connect call returns at once and reports the
                    // outcome through later notifications.
                    SimulatedAdapter.Disconnect();
                    lock (SimulatedAdapter.Lock)
                    {
                        SimulatedAdapter.ConnectedProfile = profile;
                    }
                    SimulatedAdapter.Raise(Wlan.WlanNotificationCode.Connected, profile);
                }
                else
                {
                    SimulatedAdapter.Raise(Wlan.WlanNotificationCode.ConnectionAttemptFail, profile);
                }
                SimulatedAdapter.Raise(Wlan.WlanNotificationCode.ConnectionComplete, profile);
            }

            public void Dispose()
            {
                SimulatedAdapter.Notification -= OnNotification;
            }
        }
    }
}

namespace WlanNative
{
    /// <summary>The second handle on the same simulated adapter, used to disconnect.</summary>
    public class WlanNative : IDisposable
    {
        public WlanInterface[] GetInterfaces()
        {
            return new[] { new WlanInterface() };
        }

        public void Dispose()
        {
        }
    }

    public class WlanInterface
    {
        public void Disconnect()
        {
            NativeWifi.SimulatedAdapter.Disconnect();
        }
    }
}
