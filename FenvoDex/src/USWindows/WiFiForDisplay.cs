/*
 * Holds a network SSID string and an integer counter as public fields.
 */
namespace FenvoDex.USWindows
{
    class WiFiForDisplay
    {
        public string SSID;
        public int TimesWasNotScaned;
        public void Contains(string ssid)
        {
        }
    }
}
