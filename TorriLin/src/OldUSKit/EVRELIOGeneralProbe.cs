using TorriLin.OldUSKit;

namespace TorriLin.OldUSKit
{
    /// <summary>
    /// Adds nothing to EVRELIOProbe; the ssid goes straight to the base constructor.
    /// </summary>
    public class EVRELIOGeneralProbe : EVRELIOProbe
    {
        public EVRELIOGeneralProbe(string ssid) : base(ssid)
        {
        }

    }

}
