/*
 * Callbacks a driver uses to report connection, live state, images, probe refresh, menu changes
 * and string-valued miscellaneous commands to its owner.
 */
using System.Collections.Generic;

namespace TorriLin.OldUSKit
{
    /// <summary>
    /// driver的代理接口，包含探头通知和图像捕获通知
    /// </summary>
    internal interface IUSDriverDelegate
    {
        void OnProbeConnection(bool isConn);
        void OnUSLive(bool live);
        void OnUSImage(EVRELIORawImage rawImg);
        void OnRefreshProbe(int probeindex);
        void OnUSMenuChanged(int menu);
        void OnUSMiscs(Dictionary<string, string> saveCommand);
    }
}
