// Stands for the drivers of the NewKit probe kit (the link to a connected probe: NKDriver, its
// WiFi driver NKDriverInnerNT2 and USB driver NKDriverInnerUSB_UX2H), which no registry serves.
// Part of the simulated probe: a driver holds the probe's controls, collects the keys of the
// controls that changed, carries out the probe's side of requests (a needle sensor calibration
// read) and computes the frames from the controls (NKFrameMaker).
using System;
using System.Collections.Generic;

namespace NewKit.NewKit
{
    public class NKDriver
    {
        /// <summary>The driver when no probe is connected: no probe, no controls.</summary>
        public static readonly NKDriver Null = new NKDriver();

        public NKProbe probe { get; private set; }

        private readonly Dictionary<string, NKControl> controls = new Dictionary<string, NKControl>();
        private readonly List<string> changedKeys = new List<string>();

        /// <summary>When the probe connected; the simulated hand's needle timeline starts here.</summary>
        internal readonly DateTime connected = DateTime.Now;
        /// <summary>The probe's running PW spectrum and sound.</summary>
        internal readonly NKPWMaker pwMaker = new NKPWMaker();

        private NKDriver() { }

        internal NKDriver(NKProbeInner probe, bool isUSB)
        {
            this.probe = probe;
            controls = NKProbeTable.MakeControls(probe.model);
            controls.Remove("GRAY_MAP");
            if (isUSB)
                controls["LIVE"] = new NKLiveControlUSB { key = "LIVE" };
            foreach (var control in controls.Values)
                control.driver = this;
        }

        public NKControl controlForKey(string key)
        {
            NKControl control;
            return controls.TryGetValue(key, out control) ? control : null;
        }

        internal void controlChanged(string key)
        {
            lock (changedKeys)
            {
                if (!changedKeys.Contains(key))
                    changedKeys.Add(key);
            }
        }

        /// <summary>The keys changed since the last call.</summary>
        internal List<string> takeChangedKeys()
        {
            lock (changedKeys)
            {
                var keys = new List<string>(changedKeys);
                changedKeys.Clear();
                return keys;
            }
        }

        /// <summary>Called every frame tick: a requested calibration read completes.</summary>
        internal void serviceRequests()
        {
            var read = controlForKey("MAGNETICREAD") as NKMagneticReadControl;
            if (read != null && read.nearMagReadEnable())
            {
                ((NKMagneticCalibrationControl)controlForKey("MAGNETICCALIBRATIONSET")).readFromProbe();
                read.setMagEnableState(false);
            }
        }

        internal virtual NKRawImage captureImage()
        {
            return NKFrameMaker.MakeFrame(this);
        }
    }

    /// <summary>The driver of a probe on WiFi.</summary>
    public class NKDriverInnerNT2 : NKDriver
    {
        /// <summary>Parameters of the last frame; "tag" is its transducer index.</summary>
        public Dictionary<string, object> frame_param_dic = new Dictionary<string, object>();

        internal NKDriverInnerNT2(NKProbeInner probe) : base(probe, false) { }

        /// <summary>Picks the transducer that the controls act on: the simulated probes have one.</summary>
        public void setCurrentControlTransIndex(int index)
        {
        }

        internal override NKRawImage captureImage()
        {
            NKRawImage image = base.captureImage();
            frame_param_dic["tag"] = ((NKTransducerControl)controlForKey("TRANSDUCER")).transducerIndex();
            return image;
        }
    }
}

namespace NewKit.NKUSB.UX2H
{
    using global::NewKit.NewKit;

    /// <summary>The driver of a probe on USB.</summary>
    public class NKDriverInnerUSB_UX2H : NKDriver
    {
        internal NKDriverInnerUSB_UX2H(NKProbeInner probe) : base(probe, true) { }

        /// <summary>Picks the transducer that the controls act on: the simulated probes have one.</summary>
        public void setCurrentControlTransIndex(int index)
        {
        }
    }
}
