/*
 * Disposable player that is fed PW and PW-ex images, switched on or off, and released.
 */
using System;

namespace TorriLin.EVRELIOAudioPlayer
{
    internal interface ISUSAudioPlayer : IDisposable
    {
        void Release();
        void PutPWImage(OldUSKit.SUSPWImage pwImage);
        void PutPWImage(OldUSKit.SUSPWExImage pwImage);
        void EnablePlayer(bool enable);
    }
}
