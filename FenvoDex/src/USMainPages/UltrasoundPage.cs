using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using FenvoDex.Examinations;
using FenvoDex.Model;
using FenvoDex.USCommon;
using FenvoDex.USViewers;
using TorriLin.EVRELIOInterfaces;
using TorriLin.OldUSKit;

namespace FenvoDex.USMainPages
{
    /// <summary>
    /// The imaging screen. It looks for a probe, takes the frames and live/freeze changes from
    /// EVRELIOManager and shows each frame in the viewer made for its kind; frames received
    /// while live are kept so that, frozen, the viewers' swipes page through them.
    /// </summary>
    public class UltrasoundPage : Page, ISUSManagerObserver
    {
        private static UltrasoundPage instance;

        public static UltrasoundPage GetInstance()
        {
            if (instance == null)
            {
                instance = new UltrasoundPage();
            }
            return instance;
        }

        private readonly ContentControl viewArea = new ContentControl();
        private readonly USCineBuffer cine = new USCineBuffer(Preset.GetInstance().ImageMaxAmount);
        private USViewer currentViewer;
        private bool connected;

        /// <summary>
        /// The viewer on screen; the measure menu hands its measures to it.
        /// </summary>
        public USViewer CurrentViewer => currentViewer;

        /// <summary>
        /// Duplex (colour and PW on one screen): colour, power and PW frames go to USCDExViewer.
        /// </summary>
        public bool DuplexMode { get; set; }

        /// <summary>
        /// The newest frame not yet shown; frames arriving faster than the screen draws replace it.
        /// </summary>
        private EVRELIORawImage pendingImage;

        /// <summary>
        /// Freezes the probe when live and makes it live when frozen.
        /// </summary>
        public ICommand FreezeCommand { get; }

        private UltrasoundPage()
        {
            Content = viewArea;
            FreezeCommand = new DelegateCommand(o => EVRELIOManager.GetInstance(null).OperateProbe.ToggleLive());
            ShowViewer(USMagEnhanceViewer.GetInstance());
            // Settings changed on the probe are kept for the selected examination.
            TorriLin.NKManager.NKManager.GetInstance().SetsaveDriverParameters(USExamUSManager.GetInstance().ExaminationModeParameters);
            EVRELIOManager.GetInstance(this).StartMonitoring("", false);
        }

        /// <summary>
        /// The viewer for a kind of image.
        /// </summary>
        private USViewer ViewerFor(EVRELIORawImage image)
        {
            if (DuplexMode && (image.IsPWExImage() || image.IsColorExImage() || image.IsPowerExImage()))
            {
                return USCDExViewer.GetInstance();
            }
            if (image.IsBMImage())
            {
                return USBMHalfViewer.GetInstance("FullScreen");
            }
            if (image.IsPWExImage())
            {
                return USPWExViewer.GetInstance("FullScreen");
            }
            if (image.IsColorImage() || image.IsPowerImage())
            {
                return USColorViewer.GetInstance();
            }
            if (image.IsPWImage())
            {
                return USPWViewer.GetInstance();
            }
            if (image.IsColorExImage() || image.IsPowerExImage())
            {
                return USColorExViewer.GetInstance();
            }
            if (image is SUSBBImage)
            {
                return USBBViewer.GetInstance();
            }
            return USMagEnhanceViewer.GetInstance();
        }

        private void ShowViewer(USViewer viewer)
        {
            if (viewer == currentViewer)
            {
                return;
            }
            USBBViewer.ChangeViewer(viewArea, viewer);
            currentViewer = viewer;
            viewer.UpdateState(USViewer.IsLive ? ViewerState.Live : ViewerState.Freeze);
        }

        private void ShowImage(EVRELIORawImage image)
        {
            USViewer viewer = ViewerFor(image);
            ShowViewer(viewer);
            viewer.SetRawImage(image);
        }

        /// <summary>
        /// Frozen: shows the frame step frames on (back when negative) in the cine.
        /// </summary>
        public void ShowCineImage(int step)
        {
            if (USViewer.IsLive)
            {
                return;
            }
            EVRELIORawImage image = cine.Step(step);
            if (image == null)
            {
                return;
            }
            ShowImage(image);
            currentViewer.UpdateCount(cine.Index, cine.Count);
        }

        #region ISUSManagerObserver (called on the kit's threads)

        public bool IsProbeConnected()
        {
            return connected;
        }

        public void OnProbeFound(string probeSSID)
        {
        }

        /// <summary>
        /// On connection the probe's examination presets are built and the first is selected and
        /// sent to the probe, so that settings changed on the probe are kept for it.
        /// </summary>
        public void OnProbeConnection(bool conn)
        {
            connected = conn;
            if (conn)
            {
                USExamUSManager.GetInstance().SelectExamination(0);
            }
        }

        public void OnProbeLive(bool live)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (live)
                {
                    cine.Clear();
                }
                USViewer.RaiseLiveStateChanged(live);
                currentViewer.UpdateState(live ? ViewerState.Live : ViewerState.Freeze);
                if (!live && cine.Count > 0)
                {
                    currentViewer.UpdateCount(cine.Index, cine.Count);
                }
            }));
        }

        public void OnProbeMenu(int menuIndex)
        {
        }

        public void OnImageCaptured(EVRELIORawImage rawImage)
        {
            cine.Add(rawImage);
            if (System.Threading.Interlocked.Exchange(ref pendingImage, rawImage) != null)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                EVRELIORawImage image = System.Threading.Interlocked.Exchange(ref pendingImage, null);
                if (image != null)
                {
                    ShowImage(image);
                }
            }));
        }

        public void OnRefreshProbe(int probeindex)
        {
        }

        public void OnMiscs(Dictionary<string, object> commands)
        {
        }

        #endregion
    }
}
