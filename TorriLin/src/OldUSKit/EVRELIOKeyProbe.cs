namespace TorriLin.OldUSKit
{
    /// <summary>
    /// Adds nothing to EVRELIOEnhanceProbe; the ssid goes straight to the base constructor.
    /// </summary>
    public class EVRELIOKeyProbe : EVRELIOEnhanceProbe
    {
        public EVRELIOKeyProbe(string ssid) : base(ssid)
        {
        }
    }
}
