/*
 * Callbacks for a consumer of the probe manager: discovered SSIDs, connection and live changes,
 * menu index, captured raw images, probe refresh by index and a dictionary of miscellaneous
 * commands, plus a connection query.
 */
using TorriLin.OldUSKit;
using System.Collections.Generic;

namespace TorriLin.EVRELIOInterfaces
{
    public interface ISUSManagerObserver
    {
        /// <summary>
        /// 只有在注册该Observer后调用其中的方法有效
        /// </summary>
        bool IsProbeConnected();
        /// <summary>
        /// 发现支持的探头
        /// </summary>
        /// <param name="probeSSID"></param>
        void OnProbeFound(string probeSSID);
        void OnProbeConnection(bool conn);
        void OnProbeLive(bool live);
        void OnProbeMenu(int menuIndex);
        void OnImageCaptured(EVRELIORawImage rawImage);
        void OnRefreshProbe(int probeindex);
        void OnMiscs(Dictionary<string, object> commands);
    }

}
