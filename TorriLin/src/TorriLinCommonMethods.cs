/*
 * Chooses which probe manual handles an SSID from the probe name before its first space.
 */
using System.Linq;

namespace TorriLin
{
    public static class TorriLinCommonMethods
    {

        public static EVRELIOProbeManuals.ISUSProbeManual GetProbeManual(string SSID) {
            if (!string.IsNullOrWhiteSpace(SSID))
            {
                // The text before the first space is the name: "SL-6C 0012" gives "SL-6C". The NK
                // list is checked first, so a name on both lists would get the NK manual. Empty,
                // blank or unlisted names give null.
                var ss = SSID.Split(' ').First();
                if (TorriLinConfig.NKSupportProbes.Contains(ss))
                {
                    return EVRELIOProbeManuals.NKProbeManual.GetInstance();
                }
                else if (TorriLinConfig.USSupportProbes.Contains(ss))
                {
                    return EVRELIOProbeManuals.OldProbeManual.GetInstance();
                }
            }
            
            return null;
        }


    }
}
