/*
 * Watches for a probe by SSID, over USB or not, given supported probe names, and notifies
 * registered IUSManager observers.
 */
namespace TorriLin.EVRELIOInterfaces
{
    interface IMonitor
    {
        void StartMonitoring(string ssid, bool isUSB);
        void StopMonitoring();
        void RegisteSupportProbes(string[] supportProbes);
        void RegisteObserver(IUSManager observer);
        void DeregisteObserver(IUSManager observer);
    }
}
