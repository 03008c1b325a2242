using System;
using System.Collections.Generic;
using NewKit.NewKit;
using TorriLin.AbstractOperation;
using TorriLin.EVRELIOInterfaces;
using TorriLin.EVRELIOProbeManuals;
using TorriLin.EVRELIOProcessers;
using USModels;

namespace TorriLin.OldUSKit
{
    /// <summary>
    /// The program's one door to the probe. It listens to both kit adapters (NKManager for the
    /// newer probes, OldManager for the old ones), knows which kit's probe is connected and hands
    /// out that kit's OperateProbe and probe manual. Frames and probe states go on to the
    /// registered ISUSManagerObserver(s); in B/M mode a B frame becomes a SUSBMEnhanceImage with
    /// the M-mode line history, in dual-B mode a SUSBBImage, and PW frames also go to the PW
    /// sound player.
    /// </summary>
    public class EVRELIOManager : IUSManager
    {
        private static EVRELIOManager instance;
        private static readonly object _lock = new object();

        private readonly List<ISUSManagerObserver> observers = new List<ISUSManagerObserver>();
        private EVRELIOProbe currentProbe;
        private bool isNKProbe = true;

        /// <summary>
        /// The first call sets up both kit adapters and the supported probe lists. A given
        /// observer is registered.
        /// </summary>
        public static EVRELIOManager GetInstance(ISUSManagerObserver observer = null)
        {
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new EVRELIOManager();
                        TorriLinConfig.InitConfiguration();
                        NKManager.NKManager.GetInstance().RegisteObserver(instance);
                        OldManager.OldManager.GetInstance().RegisteObserver(instance);
                    }
                }
            }
            instance.RegisteObserver(observer);
            return instance;
        }

        private EVRELIOManager()
        {
        }

        public void RegisteObserver(ISUSManagerObserver observer)
        {
            lock (observers)
            {
                if (observer != null && !observers.Contains(observer))
                {
                    observers.Add(observer);
                }
            }
        }

        public void DeregisteObserver(ISUSManagerObserver observer)
        {
            lock (observers)
            {
                observers.Remove(observer);
            }
        }

        private void Notify(Action<ISUSManagerObserver> call)
        {
            ISUSManagerObserver[] targets;
            lock (observers)
            {
                targets = observers.ToArray();
            }
            foreach (ISUSManagerObserver observer in targets)
            {
                call(observer);
            }
        }

        /// <summary>
        /// Looks for the probe with this SSID (any when empty) on WiFi or USB, with both kits.
        /// </summary>
        public void StartMonitoring(string ssid, bool isUSB)
        {
            NKManager.NKManager.GetInstance().StartMonitoring(ssid, isUSB);
            OldManager.OldManager.GetInstance().StartMonitoring(ssid, isUSB);
        }

        public void StopMonitoring()
        {
            NKManager.NKManager.GetInstance().StopMonitoring();
            OldManager.OldManager.GetInstance().StopMonitoring();
        }

        /// <summary>
        /// The commands of the kit whose probe connected last (the newer kit's before any).
        /// </summary>
        public IOperateProbe OperateProbe
        {
            get
            {
                if (isNKProbe)
                {
                    return NKOperateProbe.GetInstance();
                }
                return OldOperateProbe.GetInstance();
            }
        }

        public ISUSProbeManual EVRELIOProbeManual
        {
            get
            {
                if (isNKProbe)
                {
                    return NKProbeManual.GetInstance();
                }
                return OldProbeManual.GetInstance();
            }
        }

        /// <summary>
        /// The connected probe, null when none.
        /// </summary>
        public EVRELIOProbe GetCurrentProbe()
        {
            return currentProbe;
        }

        /// <summary>
        /// PW spectrum baseline position, 1 (top) to 4.
        /// </summary>
        public int Baseline { get; set; } = 2;

        /// <summary>
        /// PW angle correction in degrees.
        /// </summary>
        public int BdAngle { get; set; }

        public ProbeMode CurrentDriverMode { get; set; } = ProbeMode.MODE_B;

        /// <summary>
        /// The line that B/M mode samples, kept (and limited to the image) by the connected
        /// kit's adapter.
        /// </summary>
        public int BmLineIndex
        {
            get
            {
                if (isNKProbe)
                {
                    return NKManager.NKManager.GetInstance().BmLineIndex;
                }
                return OldManager.OldManager.GetInstance().BmLineIndex;
            }
            set
            {
                if (isNKProbe)
                {
                    NKManager.NKManager.GetInstance().BmLineIndex = value;
                }
                else
                {
                    OldManager.OldManager.GetInstance().BmLineIndex = value;
                }
            }
        }

        #region IUSManager: call-backs of the kit adapters

        public void NoticeProbeFound(string probeSSID)
        {
            Notify(o => o.OnProbeFound(probeSSID));
        }

        public void OnProbeConnection(bool isConn, EVRELIOProbe probe)
        {
            if (isConn)
            {
                isNKProbe = NKMonitor.SharedInstance().CurrentConnectedDriver() != NKDriver.Null;
            }
            currentProbe = isConn ? probe : null;
            BMGenerator.GetInstance().Reset();
            Notify(o => o.OnProbeConnection(isConn));
        }

        public void OnUSLive(bool live)
        {
            Notify(o => o.OnProbeLive(live));
        }

        public void OnUSImage(EVRELIORawImage rawImg)
        {
            ImagePixelProcessor.ProcessRawData(rawImg);
            EVRELIORawImage image = rawImg;
            if (CurrentDriverMode == ProbeMode.M && (rawImg.GetType() == typeof(EVRELIOEnhanceImage) || rawImg is EVRELIOImages.EVRELIOMagneticImage))
            {
                image = MakeBMImage((EVRELIOEnhanceImage)rawImg);
            }
            else if (CurrentDriverMode == ProbeMode.MODE_BB && rawImg is EVRELIOEnhanceImage)
            {
                image = USBBImageFactory.GetInstance().CreateUSBCDImage(rawImg);
            }

            if (rawImg is SUSPWExImage pwExImage)
            {
                PWAudioPlayer.GetInstance().PutPWImage(pwExImage);
            }
            else if (rawImg is SUSPWImage pwImage)
            {
                PWAudioPlayer.GetInstance().PutPWImage(pwImage);
            }
            Notify(o => o.OnImageCaptured(image));
        }

        public void OnRefreshProbe(int probeindex)
        {
            Notify(o => o.OnRefreshProbe(probeindex));
        }

        public void OnUSMenuChanged(int menu)
        {
            Notify(o => o.OnProbeMenu(menu));
        }

        public void OnUSMiscs(Dictionary<string, object> saveCommand)
        {
            Notify(o => o.OnMiscs(saveCommand));
        }

        #endregion

        /// <summary>
        /// Adds the B/M line of this frame to the M-mode history and returns the frame with the
        /// history.
        /// </summary>
        private SUSBMEnhanceImage MakeBMImage(EVRELIOEnhanceImage enhanceImage)
        {
            BMGenerator generator = BMGenerator.GetInstance();
            generator.FlushRawImage(enhanceImage, BmLineIndex, enhanceImage.LineCount, enhanceImage.SampleCount);

            SUSBMEnhanceImage bmImage = new SUSBMEnhanceImage();
            enhanceImage.CopyGeneralParams(bmImage);
            bmImage.Harmonic = enhanceImage.Harmonic;
            bmImage.FocusPos = enhanceImage.FocusPos;
            bmImage.EnhanceLevel = enhanceImage.EnhanceLevel;
            bmImage.DynamicRange = enhanceImage.DynamicRange;
            bmImage.rawBM = generator.SnapShot();
            return bmImage;
        }
    }
}
