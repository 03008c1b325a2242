/*
 * A window lists nearby Wi-Fi networks whose SSID begins with a known model prefix followed by a
 * space, and joins or leaves them. Window_Loaded starts a background thread that calls SacnWifi
 * every two seconds until stopScan is set. ScanWiFi uses a shared WlanClient to refresh the static
 * TeltadorWifiList, marshals changes to the bound list box through the Dispatcher, and drops
 * networks that stay unseen. Selecting an item starts a thread that derives a password in
 * ConnectWifi and writes and connects a profile in Connect2Wifi. Connection notifications then
 * update the selection and restart EVRELIOManager monitoring, and disconnecting goes through
 * WlanNative on its own thread.
 */
using NativeWifi;
using FenvoDex.Model;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Security.RightsManagement;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using USModels;
using USMeasures;
using WlanNative;
using FenvoDex.Properties;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Threading;
using System.ComponentModel.Design;
using System.Diagnostics.Eventing;
using System.Diagnostics.PerformanceData;
namespace FenvoDex.USWindows
{
    /// <summary>
    /// WiFiWindow.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class WiFiWindow : Window
    {

        /// <summary>
        /// Static, so the same collection is shared by every window instance and survives between
        /// them. Window_Loaded clears it and binds it as the list box source, and the code marshals
        /// its changes to the UI thread through the Dispatcher.
        /// </summary>
        public static ObservableCollection<TeltadorWiFi> TeltadorWifiList = new ObservableCollection<TeltadorWiFi>();

        #region WIFI连接
        // The probe models whose WiFi password ConnectWifi derives, and the scanners with a fixed one.
         internal static string[] supportWifis = new string[] {
            "EQ-1", "EQ-2", "EQ-3", "SV-1", "SV-1S", "SV-1A", "SV-1SA", "SV-2", "SV-3", "HD-1A", "HD-2", "SS-1S", "SS-1SA", "SS-2S",
            "SS-1A", "SS-1", "SS-3S", "SS-3C", "SS-3T", "SS-5C", "SS-3H", "SS-3HS", "SS-5H", "SA-1C", "SS-5HS", "SS-5CS", "SS-6H", "SS-6CT",
            "SC-1S", "SC-2S", "SC-2C", "SC-1C", "EU-1C", "EU-5C", "SL-1", "SL-2", "SL-1S", "SL-2S", "SL-2C", "SL-2T", "SL-2H", "SL-5C",
            "SL-5H", "SL-5CS", "SL-6C", "SL-6P", "SL-5P", "SL-3H", "SL-6H", "SL-3", "SL-3S", "SL-3V", "SL-3T", "SL-3C", "SH-1C", "SL-7C",
            "SH-2C", "SH-3C", "SH-4C", "SL-7H", "SH-2P", "SH-2S", "S9HLA", "S9HLB", "UX-8H", "UX-8HS", "UX-8L", "UX-2L", "ST-1C", "SU-3",
            "SU-3A", "PA-1C", "EX-32", "PA-2C", "PA-3C", "SX-1T", "SX-1C", "SX-1", "SX-2C", "SX-3C", "SX-4C", "SX-5C", "SX-1CS", "SX-2CS",
            "SX-4CS", "SX-8CT", "SX-1CT", "SX-2CT", "SX-7C", "SX-7T", "SX-7L", "SX-5H", "SX-1CSS", "SX-1CTS", "SX-6C", "SX-6CT", "SX-1CH", "KC-3C",
            "KC-1C", "KC-2C", "KC-3CS", "KL-3C", "KL-1", "KL-2", "KC-1", "KL-4C", "KW-1C", "KX-1CT", "SW-1C", "SW-5C", "SW-2C", "PL-1C",
            "AS200", "UL-1C", "UL-3C", "UL-1H", "UL-1E", "UL-1HS", "US-1C", "US-2C", "US-3C", "US-2T", "US-1E", "US-1H", "UW-1C", "XR-1C",
            "XR-2C", "XR-8C", "UX-2C", "UX-1C", "UX-8C", "UX-2D", "UX-8P", "UX-5C", "WMScanner-A", "WSScanner", "WSScanner-A", "KCScanner-A", "WTScanner" };
        /// <summary>
        /// Holds the last disconnect thread so DisconnectWIFI can tell whether one is still
        /// running.
        /// </summary>
        private Thread DisconnectWIFIThread;
        private Thread ConnectWIFIThread;
        private Thread ScanWIFIThread;
        /// <summary>
        /// Volatile because Window_Closing sets it on the UI thread while the scan loop reads it on
        /// its own thread.
        /// </summary>
        private volatile bool stopScan;
        /// <summary>
        /// Shared across instances and created lazily by ScanWiFi, FetchSSID or Connect2Wifi,
        /// whichever runs first. It is disposed and set to null after a general scan failure or on
        /// closing, so the next user builds a fresh one.
        /// </summary>
        private static NativeWifi.WlanClient client;
        /// <summary>
        /// Supported SSIDs found in the current scan pass only. ScanWiFi clears it at the start of
        /// each pass and then compares it against WiFiForDisplayDic to age out networks.
        /// </summary>
        private List<String> wifilist = new List<string>();
        /// <summary>
        /// Keyed by SSID, each entry counts consecutive scan passes in which that network was
        /// missing.
        /// </summary>
        private Dictionary<string, WiFiForDisplay> WiFiForDisplayDic = new Dictionary<string, WiFiForDisplay>();
        /// <summary>
        /// Text of the previous notification code. The handler needs it because a
        /// ConnectionComplete notification alone does not say whether the attempt succeeded.
        /// </summary>
        private string LastWiFiState = "";
        /// <summary>
        /// Created on the scan thread in Window_Loaded and used only by Disconnect.
        /// </summary>
        private static WlanNative.WlanNative native = null;

        public WiFiWindow()
        {
            InitializeComponent();
            this.Icon = AppInfo.ApplicationIcon;
        }
        /// <summary>
        /// Picks a three-letter code from the SSID prefix, builds the password from that code and
        /// the SSID suffix, and hands both to Connect2Wifi. Connect2Wifi's result string is
        /// discarded, so the method returns 1 whatever the outcome.
        /// </summary>
        public int ConnectWifi(string SSID)
        {
            string Pwd = null; 
            string ProduceName = null;
            string subSN = null;
            // The branches are tested in order and the first match wins. StartsWith also matches
            // longer model names, so "SL-1" catches "SL-1S …". Likewise "SL-3H …" gets WLP,
            // because that branch lists SL-3H and comes before the WHP branch that tests "SL-3".
            if (SSID.StartsWith("EQ-1") || SSID.StartsWith("EQ-2") || SSID.StartsWith("EQ-3"))
            {
                ProduceName = "EQC";
            }
            else if (SSID.StartsWith("SV-1") || SSID.StartsWith("SV-1S") || SSID.StartsWith("SV-1A")
                || SSID.StartsWith("SV-1SA") || SSID.StartsWith("SV-2") || SSID.StartsWith("SV-3") || SSID.StartsWith("HD-1A") || SSID.StartsWith("HD-2"))
            {
                ProduceName = "WMP";
            }
            else if (SSID.StartsWith("SS-1S") || SSID.StartsWith("SS-1SA") || SSID.StartsWith("SS-2S")
                || SSID.StartsWith("SS-1A") || SSID.StartsWith("SS-1") || SSID.StartsWith("SV-1"))
            {
                ProduceName = "WSP";
            }
            else if (SSID.StartsWith("SS-3S") || SSID.StartsWith("SS-3C") || SSID.StartsWith("SS-3T") || SSID.StartsWith("SS-5C") || SSID.StartsWith("SS-3H")
                || SSID.StartsWith("SS-3HS") || SSID.StartsWith("SS-5H") || SSID.StartsWith("SA-1C") || SSID.StartsWith("SS-5HS")
                || SSID.StartsWith("SS-5CS") || SSID.StartsWith("SS-6H") || SSID.StartsWith("SS-6CT"))
            {
                ProduceName = "WAP";
            }
            else if (SSID.StartsWith("SC-1S") || SSID.StartsWith("SC-2S") || SSID.StartsWith("SC-2C")
                || SSID.StartsWith("SC-1C"))
            {
                ProduceName = "WCP";
            }
            else if (SSID.StartsWith("EU-1C") || SSID.StartsWith("EU-5C"))
            {
                ProduceName = "WEP";
            }
            else if (SSID.StartsWith("SL-1") || SSID.StartsWith("SL-2") || SSID.StartsWith("SL-1S") || SSID.StartsWith("SL-2S")
                || SSID.StartsWith("SL-2C") || SSID.StartsWith("SL-2T") || SSID.StartsWith("SL-2H") || SSID.StartsWith("SL-5C") || SSID.StartsWith("SL-5H") || SSID.StartsWith("SL-5CS") || SSID.StartsWith("SL-6C")
                || SSID.StartsWith("SL-6P") || SSID.StartsWith("SL-5P") || SSID.StartsWith("SL-3H") || SSID.StartsWith("SL-6H"))
            {
                ProduceName = "WLP";
            }
            else if (SSID.StartsWith("SL-3") || SSID.StartsWith("SL-3S") || SSID.StartsWith("SL-3V")
                 || SSID.StartsWith("SL-3T") || SSID.StartsWith("SL-3C") || SSID.StartsWith("SH-1C") || SSID.StartsWith("SL-7C")
                 || SSID.StartsWith("SH-2C")|| SSID.StartsWith("SH-3C")|| SSID.StartsWith("SH-4C") || SSID.StartsWith("SL-7H")
                 || SSID.StartsWith("SH-2P") || SSID.StartsWith("SH-2S"))
            {
                ProduceName = "WHP";
            }
            else if (SSID.StartsWith("SS-1SA"))
            {
                ProduceName = "WSP";
            }
            else if (SSID.StartsWith("S9HLA"))
            {
                ProduceName = "S9A";
            }
            else if (SSID.StartsWith("S9HLB"))
            {
                ProduceName = "S9B";
            }
            else if (SSID.StartsWith("UX-8H") || SSID.StartsWith("UX-8HS"))
            {
                ProduceName = "UXH";
            }
            else if (SSID.StartsWith("UX-8L") || SSID.StartsWith("UX-2L"))
            {
                ProduceName = "UXL";
            }
            else if (SSID.StartsWith("ST-1C")) {
                ProduceName = "WTP";
            }
            else if (SSID.StartsWith("SU-3 ") || SSID.StartsWith("SU-3A "))
            {
                ProduceName = "WUP";
            }
            else if (SSID.StartsWith("PA-1C"))
            {
                ProduceName = "WPA";
            }
            else if (SSID.StartsWith("EX-32"))
            {
                ProduceName = "EXP";
            }
            else if (SSID.StartsWith("PA-2C") || SSID.StartsWith("PA-3C"))
            {
                ProduceName = "PAC";
            }
            else if (SSID.StartsWith("SX-1T") || SSID.StartsWith("SX-1C") || SSID.StartsWith("SX-1")
               || SSID.StartsWith("SX-2C") || SSID.StartsWith("SX-3C") || SSID.StartsWith("SX-4C") || SSID.StartsWith("SX-5C")
            || SSID.StartsWith("SX-1CS") || SSID.StartsWith("SX-2CS") || SSID.StartsWith("SX-4CS") || SSID.StartsWith("SX-8CT")
            || SSID.StartsWith("SX-1CT") || SSID.StartsWith("SX-2CT") || SSID.StartsWith("SX-1T") || SSID.StartsWith("SX-7C") 
            || SSID.StartsWith("SX-7T ") || SSID.StartsWith("SX-7L ") || SSID.StartsWith("SX-5H")
            || SSID.StartsWith("SX-1CSS")  || SSID.StartsWith("SX-1CTS") || SSID.StartsWith("SX-6C") || SSID.StartsWith("SX-6CT")
            || SSID.StartsWith("SX-1CH"))
            {
                ProduceName = "WXP";
            }
            else if (SSID.StartsWith("KC-3C") || SSID.StartsWith("KC-1C") || SSID.StartsWith("KC-2C")
                || SSID.StartsWith("KC-3CS"))
            {
                ProduceName = "KCB";
            }
            else if (SSID.StartsWith("KL-3C"))
            {
                ProduceName = "KLB";
            }
            else if (SSID.StartsWith("KL-1"))
            {
                ProduceName = "KLA";
            }
            else if (SSID.StartsWith("KL-2"))
            {
                ProduceName = "KHA";
            }
            else if (SSID.StartsWith("KC-1"))
            {
                // Only "KC-1" SSIDs that the earlier KC-1C test did not claim reach this branch,
                // for example "KC-1 …" with a space after the 1.
                ProduceName = "KCA";
            }
            else if (SSID.StartsWith("KL-4C"))
            {
                ProduceName = "KHB";
            }
            else if (SSID.StartsWith("KW-1C"))
            {
                ProduceName = "KWA";
            }
            else if (SSID.StartsWith("KX-1CT")) {
                ProduceName = "KXA";
            }
            else if (SSID.StartsWith("SW-1C")||SSID.StartsWith("SW-5C")
                || SSID.StartsWith("SW-2C"))
            {
                ProduceName = "WWP";
            }
            else if (SSID.StartsWith("PL-1C"))
            {
                ProduceName = "PLC";
            }
            else if (SSID.StartsWith("AS200"))
            {
                ProduceName = "ASP";
            }
            else if (SSID.StartsWith("UL-1C") || SSID.StartsWith("UL-3C") || SSID.StartsWith("UL-1H")
                || SSID.StartsWith("UL-1E") || SSID.StartsWith("UL-1HS"))
            {
                ProduceName = "ULC";
            }
            else if (SSID.StartsWith("US-1C")|| SSID.StartsWith("US-2C")
                || SSID.StartsWith("US-3C") || SSID.StartsWith("US-2T") || SSID.StartsWith("US-1E")
                || SSID.StartsWith("US-1H"))
            {
                ProduceName = "USC";
            }
            else if (SSID.StartsWith("UW-1C"))
            {
                ProduceName = "UWP";
            }
            else if (SSID.StartsWith("XR-1C")||SSID.StartsWith("XR-2C") || SSID.StartsWith("XR-8C"))
            {
                ProduceName = "XRC";
            }
            else if (SSID.StartsWith("UX-2C")||SSID.StartsWith("UX-1C") || SSID.StartsWith("UX-8C")
                || SSID.StartsWith("UX-2D") || SSID.StartsWith("UX-8P") || SSID.StartsWith("UX-5C"))
            {
                ProduceName = "UXC";
            }
            else if (SSID.StartsWith("UX-8H"))
            {
                ProduceName = "UXH";
            }

            // Scanner SSIDs take a fixed password, and any code chosen above is not used for them.
            if (SSID.StartsWith("WMScanner-A") ||  SSID.StartsWith("WSScanner") || SSID.StartsWith("WSScanner-A")|| SSID.StartsWith("KCScanner-A"))
            {
                Pwd = "<scanner-wifi-password>";
            }
            else if (SSID.StartsWith("WTScanner"))
            {
                Pwd = "<scanner-wifi-password-2>";
            }
            else
            {
                // The suffix starts two characters after the first space. For "SL-2 AB12345",
                // IndexOf gives 4, so Ssidindex is 7 and num is 12 − 7 = 5. That makes subSN
                // "12345" and the password "wlp12345". With no space, IndexOf returns −1 and the
                // suffix starts at index 2.
                int Ssidindex = SSID.IndexOf(" ") + 3;
                int num = SSID.Length - Ssidindex;
                subSN = SSID.Substring(Ssidindex, num);
                // If no prefix branch matched, ProduceName stays null and concatenation treats it
                // as empty, so the password is just the lowered suffix.
                Pwd = ProduceName + subSN;
                Pwd = Pwd.ToLower();
            }
            Connect2Wifi(SSID, Pwd);
            return 1;
        }

        /// <summary>
        /// Called by the scan loop with null arguments. It first clears the spinner on the item
        /// that has become the current connection, then runs a full scan pass.
        /// </summary>
        private void SacnWifi(object sender, EventArgs e)
        {
            string currentconnect = FetchSSID();
            if (TeltadorWifiList.Count > 0)
            {
                foreach (TeltadorWiFi item in TeltadorWifiList)
                {
                    // Only an item whose connection attempt is shown as in progress, and that now
                    // matches the connected profile name, gets its spinner hidden.
                    if (item.Connecting == Visibility.Visible && currentconnect != null && item.SSID == currentconnect)
                    {
                        item.Connecting = Visibility.Hidden;
                    }
                }
            }
            ScanWiFi();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DisconnectWiFibtn.Content = Properties.Resources.WiFiDisconnect;
            OKbtn.Content = Properties.Resources.OK;
            // The shared list may still hold entries from an earlier window, so it is emptied
            // before being bound again.
            TeltadorWifiList.Clear();
            AvailableWifis.ItemsSource = TeltadorWifiList;
            // The loop runs off the UI thread because the WLAN calls block. Every UI change inside
            // it goes through Dispatcher.Invoke.
            ScanWIFIThread = new Thread(() =>
            {
                if (native == null)
                {
                    native = new WlanNative.WlanNative();
                }
                // Gives the window half a second to finish loading before the first pass.
                Thread.Sleep(500);
                while (!stopScan)
                {
                    SacnWifi(null, null);
                    // stopScan is checked once per pass, so closing can wait for the current pass
                    // plus up to two seconds of sleep.
                    Thread.Sleep(2000);
                }
            });
            ScanWIFIThread.Start();
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch blocks below also receive
        /// corrupted-state exceptions raised from the native WLAN calls.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void ScanWiFi()
        {
            try
            {
                wifilist.Clear();
                if (client == null) { client = new WlanClient(); }
                // When no adapter is present, the cached interface is dropped and the lists are
                // emptied, so they refill once an adapter comes back.
                if (client.Interfaces.Length  == 0)
                {
                    this.wlaninterface = null;
                    if (this.WiFiForDisplayDic.Count >0 || TeltadorWifiList.Count>0) { ResetTeltadorWifiList(); }
                }
                // wlaninterface works as the marker that notification handlers are attached. While
                // it is null, the handler is hooked to every current interface once, and the pass
                // ends early if there are none.
                if (this.wlaninterface == null)
                {
                    if(client.Interfaces.Length > 0)
                    {
                        this.wlaninterface = client.Interfaces[0];
                        foreach (WlanClient.WlanInterface item in client.Interfaces)
                        {
                            item.WlanConnectionNotification += MainWindow_WlanConnectionNotification;
                        }
                    }
                    else { return; }
                }
                foreach (WlanClient.WlanInterface item in client.Interfaces)
                {
                    try
                    {
                        // A failing scan request on one interface ends the interface loop, but the
                        // aging step below still runs for this pass.
                        item.Scan();
                    }
                    catch(Exception ex) 
                    {
                        break;
                    }
                    Wlan.WlanAvailableNetwork[] availableNetworkList = item.GetAvailableNetworkList(0);
                    // The label shows the count of every visible network, not only supported ones.
                    this.Dispatcher.Invoke(() => {
                        wificount.Content = availableNetworkList.Count(); });
                    foreach (Wlan.WlanAvailableNetwork network in availableNetworkList)
                    {
                        Wlan.WlanAvailableNetwork mynetwork = network;
                        {
                            // Only the first SSIDLength bytes of the fixed SSID buffer are
                            // meaningful, so just those are copied and decoded as UTF-8.
                            byte[] ssids = new byte[mynetwork.dot11Ssid.SSIDLength];
                            for (int i = 0; i < ssids.Length; i++)
                            {
                                ssids[i] = mynetwork.dot11Ssid.SSID[i];//取得SSID的每一个字符
                            }
                            String ssid = System.Text.Encoding.UTF8.GetString(ssids);//将SSID转换成string9
                            if (this.IsSupportedWifi(ssid))
                            {
                                if (!this.WiFiForDisplayDic.ContainsKey(ssid))//新wifi
                                {
                                    // A new network starts at a count of 1. It is then removed
                                    // after five more passes without being seen, unless a later
                                    // scan resets the count to 0.
                                    this.WiFiForDisplayDic.Add(ssid, new WiFiForDisplay() //每个新wifi建一个wifi显示类
                                    {
                                        SSID = ssid,
                                        TimesWasNotScaned = 1
                                    });
                                    // The bound list is checked on the UI thread, and a row is
                                    // added only if no row with this SSID exists yet. This keeps
                                    // duplicates out when the dictionary and the list differ.
                                    this.Dispatcher.Invoke(() => {
                                        bool apear = false;
                                        foreach (TeltadorWiFi item1 in TeltadorWifiList)
                                        {
                                            if (item1.SSID == ssid)
                                            {
                                                apear = true;
                                            }
                                        }
                                        if (!apear)
                                        {
                                            TeltadorWifiList.Add(new TeltadorWiFi() { SSID = ssid,Connecting = Visibility.Hidden,IsSelected = false });
                                        }
                                        
                                    });
                                }
                                else//重复的wifi就重置计数
                                {
                                    // Seen again, so its missed-pass count starts over.
                                    this.WiFiForDisplayDic[ssid].TimesWasNotScaned = 0;
                                }
                                if (!this.wifilist.Contains(ssid))
                                {
                                    this.wifilist.Add(ssid);//wifilist里装wifi名  wifilist一直清零重新记录
                                }
                            }
                        }
                    }
                }
                // A copy of the keys is iterated so entries can be removed inside the loop.
                // Example: a network last seen at count 0 reaches 6 on its sixth missed pass and
                // is then removed from both the dictionary and the bound list.
                foreach (string ssid in this.WiFiForDisplayDic.Keys.ToList<string>())
                {
                    if (!this.wifilist.Contains(ssid.ToString()))
                    {
                        this.WiFiForDisplayDic[ssid].TimesWasNotScaned++;
                        if (this.WiFiForDisplayDic[ssid].TimesWasNotScaned > 5)
                        {
                            this.WiFiForDisplayDic.Remove(ssid);
                            int index = 0;
                            // Finds the row position of the expired SSID before the removal is
                            // sent to the UI thread.
                            for (int i = 0; i < TeltadorWifiList.Count; i++)
                            {
                                if (TeltadorWifiList[i].SSID == ssid)
                                {
                                    index = i;
                                    break;
                                }
                            }
                            this.Dispatcher.Invoke(() => {
                                TeltadorWifiList.RemoveAt(index);
                            });
                        }
                    }
                }
                // Shows the current profile name and syncs the list selection, then enables
                // Disconnect only when some connection is reported.
                Dispatcher.Invoke(new System.Action(() => { ConnectstatLabel.Content = FetchSSID(); UpdateAvailableWifisSelected(); if (ConnectstatLabel.Content.ToString() != "") { DisconnectWiFibtn.IsEnabled = true; } else { DisconnectWiFibtn.IsEnabled = false; } }));

                // Turns Disconnect on again if the connected SSID is one of the listed probe
                // networks. The loop stops at the first match.
                foreach (TeltadorWiFi item in TeltadorWifiList)
                {
                    bool canbreak = false;
                    this.Dispatcher.Invoke((() => {
                        if (ConnectstatLabel.Content != null && item.SSID == ConnectstatLabel.Content.ToString())
                        {
                            this.DisconnectWiFibtn.IsEnabled = true;
                            canbreak = true;
                        }
                    }));
                    if (canbreak) { break; }
                }
            }
            catch(System.ComponentModel.Win32Exception ex)
            {
                // A Win32 failure empties the list and the label, and the following pass rebuilds
                // them.
                this.ResetTeltadorWifiList();
            }
            catch(System.Exception e)
            {
                // Any other failure discards the client. The next SacnWifi call recreates it in
                // FetchSSID, which also attaches the notification handler.
                if (client != null)
                {
                    ((IDisposable)client).Dispose();
                    client = null;
                }
            }
        }
        #endregion
        private void DisconnectWiFibtn_Click(object sender, RoutedEventArgs e)
        {
            DisconnectWIFI();
        }

        private void DisconnectWIFI()
        {
            // The button stays off until a scan pass or a notification finds a current connection
            // again.
            this.DisconnectWiFibtn.IsEnabled = false;
            // A new thread is started only when none exists yet or the previous one has finished,
            // so repeated clicks do not pile up disconnect threads.
            if(this.DisconnectWIFIThread == null)
            {
                this.DisconnectWIFIThread = new System.Threading.Thread(this.thredwifidisconnect);
                this.DisconnectWIFIThread.Start();
            }
            if(this.DisconnectWIFIThread != null && !this.DisconnectWIFIThread.IsAlive)
            {
                this.DisconnectWIFIThread = new System.Threading.Thread(this.thredwifidisconnect);
                this.DisconnectWIFIThread.Start();
            }
        }

        private void thredwifidisconnect()
        {
            Disconnect();
        }

        /// <summary>
        /// Disconnects every interface that WlanNative reports. Until the scan thread has created
        /// native, the call fails inside the try and nothing happens.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                foreach (WlanNative.WlanInterface item in native.GetInterfaces())
                {
                    if (item != null) {
                        item.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Accepts an SSID only if it has at least one space and the text before the first space is
        /// an exact entry of supportWifis. "SL-2 A1" passes, "SL-2" has no space and fails, and
        /// "SL-22 A" fails because "SL-22" is not listed.
        /// </summary>
        private bool IsSupportedWifi(string ssid)
        {
            string[] ssidarr = ssid.Split(new char[] { ' ' });//ssid名字包含空格的去掉  通过空格拆分成数组
            if (ssidarr.Length < 2)//不是我需要的wifi名
            {
            }
            else
            {
                if (supportWifis.Contains(ssidarr.First()))//支持的wifi名
                {
                    if (ssid.StartsWith(ssidarr.First() + " "))//wifi名前缀跟设备前缀一样
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The window closes only after the HideWindow storyboard finishes, and only if that
            // resource exists.
            Storyboard sb = (Storyboard)this.Resources["HideWindow"];
            if (sb != null)
            {
                sb.Completed += (object a, EventArgs b) =>
                {
                    Close();
                };
                sb.Begin(this);
            }
        }

        /// <summary>
        /// The first interface found in a scan. It is set back to null when the adapters disappear
        /// or the list is reset, which makes the next pass attach the handlers again.
        /// </summary>
        private WlanClient.WlanInterface wlaninterface { get; set; }


        /// <summary>
        /// Runs on the WLAN notification thread, so all UI work goes through the Dispatcher. The
        /// outcome is judged from the code that came before ConnectionComplete, which is kept in
        /// LastWiFiState.
        /// </summary>
        private void MainWindow_WlanConnectionNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            try
            {
                // The enum is compared by its name text.
                if (notifyData.NotificationCode.ToString() == "ConnectionComplete") //连接wifi完成
                {
                    // A failed attempt clears every selection and spinner and shows the failure
                    // text.
                    if (LastWiFiState == "ConnectionAttemptFail")
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => {
                            AvailableWifis.SelectedIndex = -1;
                            foreach (TeltadorWiFi item in TeltadorWifiList)
                            {
                                item.Connecting = Visibility.Hidden;
                                item.IsSelected = false;
                            }
                            ConnectstatLabel.Content = Properties.Resources.WifiConnectFailed;
                        }));
                    }
                    // On success, only the item matching the connected profile stays selected, and
                    // all spinners are hidden.
                    if (LastWiFiState == "Connected")
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => {
                            string currentssid = FetchSSID();
                            foreach (TeltadorWiFi item in TeltadorWifiList)
                            {
                                if (currentssid == item.SSID)
                                {
                                    item.Connecting = Visibility.Hidden;
                                    item.IsSelected = true;
                                }
                                else
                                {
                                    item.Connecting = Visibility.Hidden;
                                    item.IsSelected = false;
                                }
                            }
                            // Monitoring is restarted and Disconnect enabled only when a
                            // connection name was actually found.
                            if (currentssid != "")
                            {
                                ConnectstatLabel.Content = currentssid;
                                DisconnectWiFibtn.IsEnabled = true;
                                // The probe of the network joined is the one the program looks for.
                                TorriLin.OldUSKit.EVRELIOManager.GetInstance(null).StopMonitoring();
                                TorriLin.OldUSKit.EVRELIOManager.GetInstance(null).StartMonitoring(currentssid, false);
                                // index tracks the list position alongside the foreach, so the
                                // matching row can be selected in the list box.
                                int index = 0;
                                foreach (TeltadorWiFi item in TeltadorWifiList)
                                {
                                    if (ConnectstatLabel.Content.ToString() == item.SSID.ToString()) //和当前显示的wifi一致
                                    {
                                        AvailableWifis.SelectedIndex = index;
                                        TeltadorWifiList[index].Connecting = Visibility.Hidden;
                                        TeltadorWifiList[index].IsSelected = true;
                                        index++;
                                    }
                                    else
                                    {
                                        TeltadorWifiList[index].IsSelected = false;
                                        index++;
                                    }
                                }
                            }
                        }));
                    }
                }
            }
            catch(System.Exception e)
            {
                // Errors are only logged, and the state below is still recorded, so the next
                // notification is judged correctly.
                USLog.LogInfo(e.ToString());
            }
            LastWiFiState = notifyData.NotificationCode.ToString();
        }
        /// <summary>
        /// Returns the profile name of a connected interface, or "" if none is connected or the
        /// query throws.
        /// </summary>
        public string FetchSSID()
        {
            string ssid = "";
            try
            {
                // Creating the client here also hooks the notification handler to each interface.
                // This is how a client discarded after a scan error regains its handler.
                if (client == null) { client = new WlanClient(); foreach (var item in client.Interfaces) { item.WlanConnectionNotification += MainWindow_WlanConnectionNotification; } }
                if (client.Interfaces != null)
                {
                    foreach (var wlaninterface in client.Interfaces)
                    {
                        // Both the interface state and the state of its current connection must
                        // read Connected.
                        if ((wlaninterface.InterfaceState == Wlan.WlanInterfaceState.Connected
                            && wlaninterface.CurrentConnection.isState == Wlan.WlanInterfaceState.Connected))
                        {
                            // This is a profile name, and Connect2Wifi always names its profiles
                            // after the SSID.
                            ssid = wlaninterface.CurrentConnection.profileName;
                            string[] ssidarr = ssid.Split(new char[] { ' ' });
                            // The search stops at a probe network. Otherwise it goes on, so with
                            // several connected adapters the last connected profile name is
                            // returned.
                            if (supportWifis.Contains(ssidarr.First()))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ssid = "";
            }

            return ssid;
        }
        /// <summary>
        /// Writes a WPA-style profile for the SSID and password, then asks the first interface that
        /// accepts it to connect. It returns "success", the no-adapter message, or the text of an
        /// outer exception.
        /// </summary>
        public string Connect2Wifi(string ssid, string password)
        {
            try
            {
                if (client == null) { client = new WlanClient(); foreach (var item in client.Interfaces) { item.WlanConnectionNotification += MainWindow_WlanConnectionNotification; } }
                // Returns a message instead of throwing when there is no wireless adapter.
                if (client.Interfaces.Count() <= 0)
                {
                    return "No Availabel NetInterface";
                }
                string name = ssid;//无线网名称
                string hex = StringToHex(name);//无线网名称转换为 HEX 进制  
                string key = password;//无线网密码   
                // These defaults stay in force when the target SSID is not in the available list
                // or its algorithms match no case below.
                string authentication = "WPAPSK";//无线网加密方式  这里也可以设置为 WEPOPEN、WEPSHARED、WPAPSK、WPA2、WPA2PSK 等认证方式
                string encryption = "TKIP";//密码类型 这里可以设置为 none、WEP、WEP104 等等    
                string MRSeed = "2153700126";//MAC 地址随机值  随意

                foreach (var WlanInt in client.Interfaces)
                {
                    try
                    {
                        // The target network is looked up only to copy its advertised
                        // authentication and cipher into the profile.
                        foreach (Wlan.WlanAvailableNetwork network in WlanInt.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles))
                        {
                            Wlan.WlanAvailableNetwork mynetwork = network;

                            byte[] ssids = new byte[mynetwork.dot11Ssid.SSIDLength];
                            for (int i = 0; i < ssids.Length; i++)
                            {
                                ssids[i] = mynetwork.dot11Ssid.SSID[i];//取得SSID的每一个字符
                            }
                            if (System.Text.Encoding.UTF8.GetString(ssids) == ssid)//看当前wifi列表里是否存在目标wifi名
                            {
                                Wlan.Dot11AuthAlgorithm authAlgorithm = mynetwork.dot11DefaultAuthAlgorithm;
                                // Example: a network advertising RSNA_PSK with CCMP yields WPA2PSK
                                // and AES. An unlisted algorithm leaves the previous value in
                                // place.
                                switch (authAlgorithm.ToString())
                                {
                                    case "IEEE80211_Open"://开放式，无认证
                                        authentication = "open";
                                        break;
                                    case "RSNA"://IEEE 802.11 RSNA(WPA2)企业范围认证
                                        authentication = "WPA2PSK";
                                        break;
                                    case "RSNA_PSK"://IEEE 802.11 RSNA 基于预共享密钥，WPA2-Personal
                                        authentication = "WPA2PSK";
                                        break;
                                    case "WPA"://Microsoft 需要 802.11 身份验证；IEEE 802.1X (EAP)验证；和 Wi-Fi 保护访问 (WPA) 企业许可
                                        authentication = "WPAPSK";
                                        break;
                                    case "WPA_None"://Microsoft 不需要 802.11 身份验证；802.1X (EAP)身份验证；和 WPA 的密钥素材。
                                        authentication = "WPAPSK";
                                        break;
                                    case "WPA_PSK"://Microsoft 基于预共享密钥的需要采用 802.11 身份验证和 WPA。
                                        authentication = "WPAPSK";
                                        break;
                                    default:
                                        break;
                                }
                                Wlan.Dot11CipherAlgorithm cipherAlgorithm = mynetwork.dot11DefaultCipherAlgorithm;
                                switch (cipherAlgorithm.ToString())
                                {
                                    case "CCMP"://加密所有单播流量使用 CCMP 密码
                                        encryption = "AES";
                                        break;
                                    case "TKIP"://加密所有单播流量使用 TKIP 密码
                                        encryption = "TKIP";
                                        break;
                                    case "None"://不对单播流量进行加密
                                        encryption = "none";
                                        break;
                                    case "WEP"://WEP 密码加密单播流量
                                        encryption = "WEP";
                                        break;
                                    case "WEP40"://64 位 WEP 加密所有单播流量
                                        encryption = "WEP";
                                        break;
                                    case "WEP104"://104 位 WEP 加密所有单播流量
                                        encryption = "WEP";
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        // The name is XML-escaped twice in the profile, and the SSID hex comes
                        // from StringToHex. The key is stored as an unprotected passphrase, the
                        // connection mode is manual, and MAC randomization is turned off.
                        string profileXml = string.Format("<?xml version=\"1.0\"?>\r\n" +
                                        "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">\r\n" +
                                        "\t<name>" + SecurityElement.Escape(name) + "</name>\r\n" +
                                        "\t<SSIDConfig>\r\n" +
                                        "\t\t<SSID>\r\n" +
                                        "\t\t\t<hex>" + hex + "</hex>\r\n" +
                                        "\t\t\t<name>" + SecurityElement.Escape(name) + "</name>\r\n" +
                                        "\t\t</SSID>\r\n" +
                                        "\t</SSIDConfig>\r\n" +
                                        "\t<connectionType>ESS</connectionType>\r\n" +
                                        "\t<connectionMode>manual</connectionMode>\r\n" +
                                        "\t<MSM>\r\n" +
                                        "\t\t<security>\r\n" +
                                        "\t\t\t<authEncryption>\r\n" +
                                        "\t\t\t\t<authentication>" + authentication + "</authentication>\r\n" +
                                        "\t\t\t\t<encryption>" + encryption + "</encryption>\r\n" +
                                        "\t\t\t\t<useOneX>false</useOneX>\r\n" +
                                        "\t\t\t</authEncryption>\r\n" +
                                        "\t\t\t<sharedKey>\r\n" +
                                        "\t\t\t\t<keyType>passPhrase</keyType>\r\n" +
                                        "\t\t\t\t<protected>false</protected>\r\n" +
                                        "\t\t\t\t<keyMaterial>" + SecurityElement.Escape(key) + "</keyMaterial>\r\n" +
                                        "\t\t\t</sharedKey>\r\n" +
                                        "\t\t</security>\r\n" +
                                        "\t</MSM>\r\n" +
                                        "\t<MacRandomization xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v3\">\r\n" +
                                        "\t\t<enableRandomization>false</enableRandomization>\r\n" +
                                        "\t\t<randomizationSeed>" + MRSeed + "</randomizationSeed>\r\n" +
                                        "\t</MacRandomization>\r\n" +
                                        "</WLANProfile>\r\n");

                        // The profile is stored for all users and overwrites any existing profile
                        // with the same name.
                        WlanInt.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true);
                        // The connection request is asynchronous. Its outcome arrives later
                        // through the notification handler.
                        WlanInt.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, name);
                        // Only the first interface that accepts the profile is used. An exception
                        // on one interface is swallowed and the next one is tried.
                        break;
                    }
                    catch (Exception e) { }
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // Outer failures empty the list and return the exception text to the caller.
                ResetTeltadorWifiList();
                return e.ToString();
            }
            catch (Exception e)
            {
                ResetTeltadorWifiList();

                e.GetType();
                return e.ToString();
            }

            return "success";
        }
        private void ResetTeltadorWifiList()
        {
            // BeginInvoke lets any thread call this without waiting for the UI. Clearing
            // wlaninterface makes the next scan reattach the notification handlers.
            Dispatcher.BeginInvoke(new System.Action(() => {
                TeltadorWifiList.Clear();
                WiFiForDisplayDic.Clear();
                AvailableWifis.SelectedIndex = -1;
                ConnectstatLabel.Content = "";
                wlaninterface = null;
                DisconnectWiFibtn.IsEnabled = false;
            }));
        }

        /// <summary>
        /// 字符串 轉化成字符串16進制
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string StringToHex(string str)
        {
            StringBuilder sb = new StringBuilder();
            // The string is turned into bytes with Encoding.Default, then each byte is written in
            // base 16.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                // Bytes are not zero-padded. "SL" gives 0x53, 0x4C and becomes "534C", while a
                // byte below 0x10 adds a single digit.
                sb.Append(Convert.ToString(bytes[i], 16));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// 
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Thread.Abort is not supported on .NET: the scan loop is told to stop, and the
            // connect/disconnect threads end by themselves.
            stopScan = true;

            // The wait runs on its own thread. Joining on the UI thread could block forever,
            // because the scan thread calls Dispatcher.Invoke and would wait for that same UI
            // thread.
            Thread closeThread = new Thread(() =>
            {
                // The client is disposed only after the scan loop has ended, so no pass can use it
                // during disposal.
                this.ScanWIFIThread?.Join();
                if (client != null)
                {
                    ((IDisposable)client).Dispose();
                    client = null;
                }
                if (native != null)
                {
                    ((IDisposable)native).Dispose();
                    native = null;
                }
            });

            closeThread.Start();

        }

        /// <summary>
        /// Marks the chosen network as connecting and, unless it is already the current connection,
        /// starts a connect thread for its SSID.
        /// </summary>
        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            CurrentListBoxItem = (ListBoxItem)sender;
            TeltadorWiFi item = (TeltadorWiFi)CurrentListBoxItem.Content;
            string content = CurrentListBoxItem.Content.ToString();

            // Clears every selection and spinner first, so only the clicked row shows progress.
            foreach (TeltadorWiFi item2 in TeltadorWifiList) { item2.IsSelected = false; item2.Connecting = Visibility.Hidden; }
            item.Connecting = Visibility.Visible;
            content = item.SSID;
            // Nothing is started when the chosen network is already connected.
            if (FetchSSID() != content.ToString())
            {
                this.DisconnectWiFibtn.IsEnabled = false;
                ConnectstatLabel.Content = "";
                ConnectWIFIThread = new Thread(new ParameterizedThreadStart(tConnectwifi));
                ConnectWIFIThread.Start(content.ToString());
            }
        }
        private void ListBoxItem_Unselected(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Connects only when the first interface is plainly Connected or Disconnected, not in a
        /// transitional state. Otherwise nothing happens, and the spinner stays until a scan or a
        /// notification clears it.
        /// </summary>
        private void tConnectwifi(object ssid)
        {
            bool ready = false;
            try
            {
                WlanClient wlanClient = client;
                WlanClient.WlanInterface[] interfaces = wlanClient != null ? wlanClient.Interfaces : null;
                // Reads the shared client once into a local. A missing client or an exception also
                // counts as not ready.
                ready = interfaces != null && interfaces.Length > 0
                    && (interfaces[0].InterfaceState == Wlan.WlanInterfaceState.Connected || interfaces[0].InterfaceState == Wlan.WlanInterfaceState.Disconnected);
            }
            catch (Exception)
            {
                ready = false;
            }
            if (ready)
            {
                ConnectWifi(ssid.ToString());
            }
        }
        private ListBoxItem CurrentListBoxItem;
        /// <summary>
        /// Selects the list row whose SSID equals the current connection and unselects the rest. If
        /// no row matches, the selection is cleared.
        /// </summary>
        private void UpdateAvailableWifisSelected()
        {
            // The SSIDs are copied first so the comparison below walks a fixed snapshot while
            // indexing the live list.
            List<string> currentlist = new List<string>();
            for (int i = 0; i < TeltadorWifiList.Count; i++)
            {
                currentlist.Add(TeltadorWifiList[i].SSID);
            }
            int index = 0;
            bool WiFilistCotainsCurrentConnection = false;
            // Runs on the UI thread. When called from the dispatcher action in ScanWiFi, Invoke
            // executes it directly.
            this.Dispatcher.Invoke(new System.Action(() => {
                string currentconnect = FetchSSID();
                foreach (string item in currentlist)
                {
                    if (currentconnect == item.ToString())
                    {
                        AvailableWifis.SelectedIndex = index;
                        TeltadorWifiList[index].Connecting = Visibility.Hidden;
                        TeltadorWifiList[index].IsSelected = true;
                        WiFilistCotainsCurrentConnection = true;
                        index++;
                    }
                    else
                    {
                        TeltadorWifiList[index].IsSelected = false;
                        index++;
                    }
                }
            }));
            // No listed network is the current connection, so the list box selection is cleared.
            if (!WiFilistCotainsCurrentConnection)
            {
                this.Dispatcher.Invoke((() => {
                    AvailableWifis.SelectedIndex = -1;
                }));
            }
        }
    }
}
