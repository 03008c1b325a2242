/*
 * Receives driver-level events; connection changes carry the EVRELIOProbe and miscellaneous values
 * are objects, unlike the string-only dictionary of IUSDriverDelegate.
 */
using TorriLin.OldUSKit;
using System.Collections.Generic;

namespace TorriLin.EVRELIOInterfaces
{
    public interface IUSManager
    {
        void NoticeProbeFound(string probeSSID);
        void OnProbeConnection(bool isConn, EVRELIOProbe probe);
        void OnUSLive(bool live);
        void OnUSImage(EVRELIORawImage rawImg);
        void OnRefreshProbe(int probeindex);
        void OnUSMenuChanged(int menu);
        void OnUSMiscs(Dictionary<string, object> saveCommand);
    }

}
