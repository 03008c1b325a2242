/*
 * Adapts the probe operations that the rest of the program calls through IOperateProbe to named
 * controls on the ultrasound driver that NKMonitor reports as connected. Nearly every method looks
 * up a control by a string key on CurrentNKDriver, casts it (usually the object returned by
 * setter()) to the expected control type, then reads, clamps, steps or writes one value. When the
 * control is absent or of another type, setters do nothing and getters return a fixed default.
 * Shared state lives outside the driver as well: the BD angle is kept both here and in
 * EVRELIOManager, and the requested mode and BM line index are stored in EVRELIOManager. The
 * steer-changing methods pass a point through USDSCor's forward and reverse maps so that a sample
 * volume or color box stays in place when the steer angle changes.
 */
using NewKit.Control.Interfaces;
using NewKit.Interfaces;
using NewKit.NewKit;
using NewKit.NKModel;
using NewKit.NKUSB.UX2H;
using TorriLin.AbstractOperation;
using TorriLin.OldUSKit;
using OldUSKit;
using OldUSKit.USDSC;
using Oraycn.MPlayer;
using System;
using System.Collections.Generic;
using System.Linq;
using USModels;
using USModels.Geomagnetic;

namespace TorriLin.OldUSKit
{
    class NKOperateProbe : IOperateProbe
    {
        /// <summary>
        /// Holds the one shared instance. GetInstance creates it on the first call with a plain
        /// null check, and the constructor is private, so GetInstance is the only way to obtain
        /// one.
        /// </summary>
        private static NKOperateProbe instance;

        /// <summary>
        /// Each access returns whatever EVRELIOManager.GetInstance(null) gives. Nothing is cached
        /// on this object.
        /// </summary>
        public EVRELIOManager USManager
        {
            get
            {
                return EVRELIOManager.GetInstance(null);
            }
        }

        /// <summary>
        /// Each access returns the shared monitor. Every driver lookup in this class starts from
        /// it.
        /// </summary>
        public NKMonitor NKMonitor
        {
            get
            {
                return NewKit.NewKit.NKMonitor.SharedInstance();
            }
        }

        public USDSCor USDSCor
        {
            get
            {
                return USDSCor.GetInstance();
            }
        }

        /// <summary>
        /// Re-read from the monitor on every access rather than held in a field, so each method
        /// works on the driver that is connected at the moment it runs. A method that reads this
        /// property several times asks the monitor each time.
        /// </summary>
        public NKDriver CurrentNKDriver
        {
            get
            {
                return this.NKMonitor.CurrentConnectedDriver();
            }
        }

        /// <summary>
        /// Auto-property with no range check of its own. SetBDAngle keeps it within -85..85 and
        /// ChangeBDAngle steps it. Assigning it directly skips both the clamp and the copy into
        /// EVRELIOManager.
        /// </summary>
        public int BdAngle
        {
            get;
            set;
        }

        /// <summary>
        /// Both sides are cast to object, so == here is a reference comparison against the
        /// NKDriver.Null sentinel, not any overloaded equality.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return !((object)this.CurrentNKDriver == (object)NKDriver.Null);
            }
        }

        /// <summary>
        /// Returns three states: null when the driver has no LIVE control, true when that control
        /// is an NKLiveControlUSB, and false for any other LIVE control type. It tests the control
        /// itself, not its setter().
        /// </summary>
        public bool? IsUSB
        {
            get
            {
                NKControl nkcontrol = this.CurrentNKDriver.controlForKey("LIVE");
                if (nkcontrol != null)
                {
                    return new bool?(nkcontrol is NKLiveControlUSB);
                }
                return null;
            }
        }

        /// <summary>
        /// Falls back to 128 when there is no BASE control. SetBDLinePos uses this value as its
        /// upper bound. For example, with LinePerFrame() = 192 the valid line positions are 0 to
        /// 191.
        /// </summary>
        public int LineCount
        {
            get
            {
                int lineCount = 128;
                NKBaseControl nkbaseControl = this.CurrentNKDriver.controlForKey("BASE") as NKBaseControl;
                if (nkbaseControl != null)
                {
                    lineCount = nkbaseControl.LinePerFrame();
                }
                return lineCount;
            }
        }

        /// <summary>
        /// Falls back to 128 when there is no BASE control. SetBDStartPoint uses this value to cap
        /// the start of the BD sample volume.
        /// </summary>
        public int SampleCount
        {
            get
            {
                int sampleCount = 128;
                NKBaseControl nkbaseControl = this.CurrentNKDriver.controlForKey("BASE") as NKBaseControl;
                if (nkbaseControl != null)
                {
                    sampleCount = nkbaseControl.SamplePerLine();
                }
                return sampleCount;
            }
        }

        private NKOperateProbe() { }

        /// <summary>
        /// Lazily creates the instance. Repeated calls return the same object.
        /// </summary>
        public static NKOperateProbe GetInstance()
        {
            if (NKOperateProbe.instance == null)
            {
                NKOperateProbe.instance = new NKOperateProbe();
            }
            return NKOperateProbe.instance;
        }

        public int getAcousticalPower()
        {
            return 0;
        }

        public void DecreseZoom() //缩小
        {
            // Pattern used throughout the class: look the control up by key, call setter() on it,
            // and cast the result. A missing control short-circuits through ?. to null, and a
            // failed cast also gives null, so both cases take the same do-nothing path.
            NKZoomControl nkzoomControl = this.CurrentNKDriver.controlForKey("ZOOM")?.setter() as NKZoomControl;
            if (nkzoomControl != null)
            {
                // Steps one index down and stops at the minimum; there is no wrap. With a minimum
                // of 0 and a current index of 0, the index stays 0. ChangeZoom wraps instead.
                int newZoomIndex = nkzoomControl.zoomIndex() - 1;
                
                int minZoomIndex = nkzoomControl.minimumZoomIndex();
                if (newZoomIndex < minZoomIndex)
                {
                    newZoomIndex = minZoomIndex;
                }
                nkzoomControl.setZoomIndex(newZoomIndex);
            }
        }

        public void IncreseZoom()
        {
            NKZoomControl nkzoomControl = this.CurrentNKDriver.controlForKey("ZOOM")?.setter() as NKZoomControl;
            if (nkzoomControl != null)
            {
                int zoomIndex = nkzoomControl.zoomIndex();
                int maxZoomIndex = nkzoomControl.maximumZoomIndex();
                // Steps one index up and stops at the maximum. With a maximum of 5 and a current
                // index of 5, the value 6 is clamped back to 5.
                int newZoomIndex = zoomIndex + 1;
                
                if (newZoomIndex > maxZoomIndex)
                {
                    newZoomIndex = maxZoomIndex;
                }
                nkzoomControl.setZoomIndex(newZoomIndex);
            }
        }

        public void SetWifiChannel(int channel)
        {
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("WIFI_CHANNEL");
            // The result of setter() is not kept. The cast below is applied to the looked-up
            // control itself.
            nkcontrol?.setter();
            NKWiFiChannelControl nkwiFiChannelControl = nkcontrol as NKWiFiChannelControl;
            // A channel that the control does not list as available is ignored without any error,
            // and the current channel stays as it was.
            if (nkwiFiChannelControl != null && nkwiFiChannelControl.availableWiFiChannels().Contains(channel))
            {
                nkwiFiChannelControl.setWiFiChannel(channel);
            }
        }

        public List<int> GetSupportWiFiChannels()
        {
            // An empty list is returned when the driver has no WIFI_CHANNEL control. Otherwise the
            // method returns the list the control gives.
            List<int> list = new List<int>();
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("WIFI_CHANNEL");
            nkcontrol?.setter();
            NKWiFiChannelControl nkwiFiChannelControl = nkcontrol as NKWiFiChannelControl;
            if (nkwiFiChannelControl != null)
            {
                list = nkwiFiChannelControl.availableWiFiChannels();
            }
            return list;
        }

        public string GetTransducerMark()
        {
            // Returns "" when there is no TRANSDUCER control and null when the current transducer
            // key is blank. Otherwise it returns a mark built from the second and third
            // dot-separated parts of the key.
            string result = "";
            NKTransducerControl nktransducerControl = this.CurrentNKDriver.controlForKey("TRANSDUCER") as NKTransducerControl;
            if (nktransducerControl != null)
            {
                string transducerKey = nktransducerControl.transducerKeyWithTransducerIndex(nktransducerControl.transducerIndex());
                if (string.IsNullOrWhiteSpace(transducerKey))
                {
                    return null;
                }
                string[] parts = transducerKey.Split(new char[] { '.' });
                // A key with fewer than three dot-separated parts is replaced by the key of
                // transducer 0. parts[2] is then read without another check, so transducer 0's key
                // must have at least three parts.
                if (parts.Length < 3)
                {
                    transducerKey = nktransducerControl.transducerKeyWithTransducerIndex(0);
                    parts = transducerKey.Split(new char[] { '.' });
                }
                // Only the text after the last underscore in the third part is used as the suffix.
                // For an illustrative key "x.L10.std_DEFAULT", probeName is "L10", the suffix
                // "DEFAULT" is replaced by "A", and the result is "L10A".
                string[] suffixParts = parts[2].Split(new char[] { '_' });
                string probeName = parts[1];
                string suffix = suffixParts.Last<string>();
                if (!string.IsNullOrWhiteSpace(suffix) && suffix == "DEFAULT")
                {
                    suffix = "A";
                }
                result = parts[1] + suffix;
            }
            return result;
        }

        public List<ValueTuple<string, bool>> GetTransducerMarks()
        {
            // Each entry pairs a transducer key with an enabled flag. The control is type-tested
            // in a fixed order, and the first cast that succeeds decides the branch.
            List<ValueTuple<string, bool>> list = new List<ValueTuple<string, bool>>();
            NKControl control = this.CurrentNKDriver.controlForKey("TRANSDUCER");
            NKTransducerControlUSB_Flexible nktransducerControlUSB_Flexible = control as NKTransducerControlUSB_Flexible;
            if (nktransducerControlUSB_Flexible != null)
            {
                // The count is the maximum index plus one, because indices start at 0. A maximum
                // of 2 gives entries for indices 0, 1 and 2. TransducerEnable() is called again on
                // each pass and must have at least that many elements.
                int transducerCount = (int)nktransducerControlUSB_Flexible.maximumTransducerIndex() + 1;
                for (int i = 0; i < transducerCount; i++)
                {
                    string key = nktransducerControlUSB_Flexible.transducerKeyWithTransducerIndex(i);
                    bool enabled = nktransducerControlUSB_Flexible.TransducerEnable()[i];
                    list.Add(new ValueTuple<string, bool>(key, enabled));
                }
            }
            else
            {
                NKTransducerControlUSB_F800 nktransducerControlUSB_F = control as NKTransducerControlUSB_F800;
                if (nktransducerControlUSB_F != null)
                {
                    // The F800 variant lists its transducers directly, and every key is reported
                    // as enabled.
                    foreach (NKTransducerInner transducer in nktransducerControlUSB_F.transducers)
                    {
                        string key = transducer.key();
                        list.Add(new ValueTuple<string, bool>(key, true));
                    }
                }
                else
                {
                    NKTransducerControl nktransducerControl = control as NKTransducerControl;
                    if (nktransducerControl != null)
                    {
                        // For the general transducer control there are no per-index flags, so
                        // every key is marked enabled.
                        int transducerCount = (int)nktransducerControl.maximumTransducerIndex() + 1;
                        for (int j = 0; j < transducerCount; j++)
                        {
                            string key = nktransducerControl.transducerKeyWithTransducerIndex(j);
                            list.Add(new ValueTuple<string, bool>(key, true));
                        }
                    }
                }
            }
            return list;
        }

        public string GetProbeType()
        {
            // Returns only the second dot-separated part of the current transducer key, so "a.B.c"
            // gives "B". It falls back to transducer 0's key when the current one has fewer than
            // three parts, and returns "" when there is no control or the key has fewer than two
            // parts.
            string result = "";
            NKTransducerControl nktransducerControl = this.CurrentNKDriver.controlForKey("TRANSDUCER") as NKTransducerControl;
            if (nktransducerControl != null)
            {
                string[] parts = nktransducerControl.transducerKeyWithTransducerIndex(nktransducerControl.transducerIndex()).Split(new char[] { '.' });
                if (parts.Length < 3)
                {
                    parts = nktransducerControl.transducerKeyWithTransducerIndex(0).Split(new char[] { '.' });
                }
                if (parts.Length >= 2)
                {
                    result = parts[1];
                }
            }
            string.IsNullOrEmpty(result);
            return result;
        }

        public int GetBDGain()
        {
            NKPWGainControl nkpwgainControl = this.CurrentNKDriver.controlForKey("PW_GAIN")?.setter() as NKPWGainControl;
            if (nkpwgainControl != null)
            {
                return nkpwgainControl.gain();
            }
            // 80 is the value reported when the driver has no PW_GAIN control.
            return 80;
        }

        public void SetBDGain(int bdgain)
        {
            NKPWGainControl nkpwgainControl = this.CurrentNKDriver.controlForKey("PW_GAIN")?.setter() as NKPWGainControl;
            if (nkpwgainControl != null)
            {
                // Clamps to the maximum first and then to the minimum. With a range of 0..100, a
                // request of 130 becomes 100 and a request of -5 becomes 0.
                if (bdgain > nkpwgainControl.MaximumGain())
                {
                    bdgain = nkpwgainControl.MaximumGain();
                }
                if (bdgain < nkpwgainControl.MinimumGain())
                {
                    bdgain = nkpwgainControl.MinimumGain();
                }
                nkpwgainControl.setGain(bdgain);
            }
        }

        public void IncreseBdGain()
        {
            NKPWGainControl nkpwgainControl = this.CurrentNKDriver.controlForKey("PW_GAIN")?.setter() as NKPWGainControl;
            if (nkpwgainControl != null)
            {
                int gain = nkpwgainControl.gain();
                // Steps by 2 with only an upper cap. With a maximum of 100, a gain of 99 becomes
                // 101 and is capped at 100.
                gain += 2;
                if (gain > nkpwgainControl.MaximumGain())
                {
                    gain = nkpwgainControl.MaximumGain();
                }
                nkpwgainControl.setGain(gain);
            }
        }

        public void DecreseBdGain()
        {
            NKPWGainControl nkpwgainControl = this.CurrentNKDriver.controlForKey("PW_GAIN")?.setter() as NKPWGainControl;
            if (nkpwgainControl != null)
            {
                int gain = nkpwgainControl.gain();
                // Steps down by 2 and stops at the control's MinimumGain. With a minimum of 0, a
                // gain of 1 gives -1, which is set to 0.
                gain -= 2;
                if (gain <= nkpwgainControl.MinimumGain())
                {
                    gain = nkpwgainControl.MinimumGain();
                }
                nkpwgainControl.setGain(gain);
            }
        }

        public void SetBCGain(int bcGain)
        {
            NKColorPowerGainControl nkcolorPowerGainControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_GAIN")?.setter() as NKColorPowerGainControl;
            if (nkcolorPowerGainControl != null)
            {
                // Same clamp order as SetBDGain, applied to the COLOR_POWER_GAIN control.
                if (bcGain > nkcolorPowerGainControl.MaximumGain())
                {
                    bcGain = nkcolorPowerGainControl.MaximumGain();
                }
                if (bcGain < nkcolorPowerGainControl.MinimumGain())
                {
                    bcGain = nkcolorPowerGainControl.MinimumGain();
                }
                nkcolorPowerGainControl.setGain(bcGain);
            }
        }

        public void IncreseBcGain()
        {
            NKColorPowerGainControl nkcolorPowerGainControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_GAIN")?.setter() as NKColorPowerGainControl;
            if (nkcolorPowerGainControl != null)
            {
                int gain = nkcolorPowerGainControl.gain();
                // Steps by 2 and then clamps to both ends of the range, so a current value read
                // below the minimum is also raised to the minimum.
                gain += 2;
                if (gain > nkcolorPowerGainControl.MaximumGain())
                {
                    gain = nkcolorPowerGainControl.MaximumGain();
                }
                if (gain < nkcolorPowerGainControl.MinimumGain())
                {
                    gain = nkcolorPowerGainControl.MinimumGain();
                }
                nkcolorPowerGainControl.setGain(gain);
            }
        }

        public void DecreseBcGain()
        {
            NKColorPowerGainControl nkcolorPowerGainControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_GAIN")?.setter() as NKColorPowerGainControl;
            if (nkcolorPowerGainControl != null)
            {
                int gain = nkcolorPowerGainControl.gain();
                // The lower bound in this method is the literal 0; MinimumGain is not read here. A
                // gain of 1 becomes -1 and then 0.
                gain -= 2;
                if (gain <= 0)
                {
                    gain = 0;
                }
                nkcolorPowerGainControl.setGain(gain);
            }
        }

        public void SetBDFocusPos(int focuspos)
        {
            NKPWFocusControl nkpwfocusControl = this.CurrentNKDriver.controlForKey("PW_FOCUS")?.setter() as NKPWFocusControl;
            if (nkpwfocusControl != null)
            {
                // Clamps the requested PW_FOCUS index into the control's
                // Minimum..MaximumFocusIndex range before it is set.
                if (focuspos > nkpwfocusControl.MaximumFocusIndex())
                {
                    focuspos = nkpwfocusControl.MaximumFocusIndex();
                }
                if (focuspos < nkpwfocusControl.MinimumFocusIndex())
                {
                    focuspos = nkpwfocusControl.MinimumFocusIndex();
                }
                nkpwfocusControl.setFocusIndex(focuspos);
            }
        }
        public void SetBCFocusPos(int focuspos)
        {
            NKColorPowerFocusControl nkcolorPowerFocusControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_FOCUS")?.setter() as NKColorPowerFocusControl;
            if (nkcolorPowerFocusControl != null)
            {
                // Same clamp as SetBDFocusPos, applied to the COLOR_POWER_FOCUS control.
                if (focuspos > nkcolorPowerFocusControl.MaximumFocusIndex())
                {
                    focuspos = nkcolorPowerFocusControl.MaximumFocusIndex();
                }
                if (focuspos < nkcolorPowerFocusControl.MinimumFocusIndex())
                {
                    focuspos = nkcolorPowerFocusControl.MinimumFocusIndex();
                }
                nkcolorPowerFocusControl.setFocusIndex(focuspos);
            }
        }

        public void SetCompound(bool compound)
        {
            // The flag is passed through unchanged. Nothing happens when the driver has no
            // COMPOUND control.
            NKCompoundControl nkcompoundControl = this.CurrentNKDriver.controlForKey("COMPOUND")?.setter() as NKCompoundControl;
            if (nkcompoundControl != null)
            {
                nkcompoundControl.setCompound(compound);
            }
        }


        public int GetFocusPos()
        {
            NKFocusControl nkfocusControl = this.CurrentNKDriver.controlForKey("FOCUS")?.setter() as NKFocusControl;
            if (nkfocusControl != null)
            {
                // Reports NearFocusIndex(), while ChangeFocus steps from FocusIndex(), so the two
                // methods read different accessors of the same control. 0 is returned when there
                // is no FOCUS control.
                return nkfocusControl.NearFocusIndex();
            }
            return 0;
        }

        public void SetFocusPos(int focuspos)
        {
            NKFocusControl nkfocusControl = this.CurrentNKDriver.controlForKey("FOCUS")?.setter() as NKFocusControl;
            if (nkfocusControl != null)
            {
                // Clamps into the control's focus range and then writes through SetFocusIndex
                // (capital S), the same writer that ChangeFocus uses.
                if (focuspos > nkfocusControl.MaximumFocusIndex())
                {
                    focuspos = nkfocusControl.MaximumFocusIndex();
                }
                if (focuspos < nkfocusControl.MinimumFocusIndex())
                {
                    focuspos = nkfocusControl.MinimumFocusIndex();
                }
                nkfocusControl.SetFocusIndex(focuspos);
            }
        }


        public void ChangeFocus()
        {
            NKFocusControl nkfocusControl = this.CurrentNKDriver.controlForKey("FOCUS")?.setter() as NKFocusControl;
            if (nkfocusControl != null)
            {
                int focusIndex = nkfocusControl.FocusIndex();
                
                // Cycles through the fixed values 0, 1, 2, 3 and back to 0. The control's Minimum
                // and MaximumFocusIndex are not consulted, so the wrap happens after 3 whatever
                // the control's range is.
                focusIndex++;
                if (focusIndex > 3)
                {
                    focusIndex = 0;
                }
                nkfocusControl.SetFocusIndex(focusIndex);
            }
        }

        public void SetBDDynamicRange(int bddr)
        {
            NKPWDynamicRangeControl nkpwdynamicRangeControl = this.CurrentNKDriver.controlForKey("PW_DYNAMIC_RANGE")?.setter() as NKPWDynamicRangeControl;
            if (nkpwdynamicRangeControl != null)
            {
                // Clamps into the PW_DYNAMIC_RANGE control's range before it is set.
                if (bddr > nkpwdynamicRangeControl.MaximumDynamicRange())
                {
                    bddr = nkpwdynamicRangeControl.MaximumDynamicRange();
                }
                if (bddr < nkpwdynamicRangeControl.MinimumDynamicRange())
                {
                    bddr = nkpwdynamicRangeControl.MinimumDynamicRange();
                }
                nkpwdynamicRangeControl.setDynamicRange(bddr);
            }
        }

        public int GetDynamicRange()
        {
            NKDynamicRangeControl nkdynamicRangeControl = this.CurrentNKDriver.controlForKey("DYNAMIC_RANGE")?.setter() as NKDynamicRangeControl;
            if (nkdynamicRangeControl != null)
            {
                // Returns NearDynamicRange(), or 0 when there is no DYNAMIC_RANGE control.
                return nkdynamicRangeControl.NearDynamicRange();
            }
            return 0;
        }

        public void SetDynamicRange(int dr)
        {
            NKDynamicRangeControl nkdynamicRangeControl = this.CurrentNKDriver.controlForKey("DYNAMIC_RANGE")?.setter() as NKDynamicRangeControl;
            if (nkdynamicRangeControl != null)
            {
                // Clamps to the maximum and then the minimum of the DYNAMIC_RANGE control.
                if (dr > nkdynamicRangeControl.MaximumDynamicRange())
                {
                    dr = nkdynamicRangeControl.MaximumDynamicRange();
                }
                if (dr < nkdynamicRangeControl.MinimumDynamicRange())
                {
                    dr = nkdynamicRangeControl.MinimumDynamicRange();
                }
                nkdynamicRangeControl.setDynamicRange(dr);
            }
        }


        public void ChangeDynamic()
        {
            NKDynamicRangeControl nkdynamicRangeControl = this.CurrentNKDriver.controlForKey("DYNAMIC_RANGE")?.setter() as NKDynamicRangeControl;
            if (nkdynamicRangeControl != null)
            {
                int dynamicRange = nkdynamicRangeControl.dynamicRange();

                // Steps by 10 and wraps to 40 once the value passes 110, giving the cycle 40, 50,
                // …, 110, 40. A value off the 10-grid keeps its offset until it wraps: 105 becomes
                // 115 and then 40. The control's own range is not read.
                dynamicRange += 10;
                if (dynamicRange > 110)
                {
                    dynamicRange = 40;
                }
                nkdynamicRangeControl.setDynamicRange(dynamicRange);
            }
        }

        public bool IsDynamicAvailable()
        {
            NKDynamicRangeControl nkdynamicRangeControl = this.CurrentNKDriver.controlForKey("DYNAMIC_RANGE")?.setter() as NKDynamicRangeControl;
            // Counts as available only when the control exists and reports settable().
            return nkdynamicRangeControl != null && nkdynamicRangeControl.settable();
        }

        public List<byte> GetVGains()
        {
            // The fallback is eight entries of 127. It is returned only when there is no VGAIN
            // control; otherwise the control's NearVGains() list is returned, and its length is
            // whatever the control provides.
            List<byte> list = new List<byte>();
            for (int i = 0; i < 8; i++)
            {
                list.Add(127);
            }
            NKVGainControl nkvgainControl = this.CurrentNKDriver.controlForKey("VGAIN")?.setter() as NKVGainControl;
            if (nkvgainControl != null)
            {
                return nkvgainControl.NearVGains();
            }
            return list;
        }

        public byte GetVGain(int index)
        {
            // index must lie within the list returned by GetVGains (0..7 for the fallback). An
            // index outside it makes the List indexer throw ArgumentOutOfRangeException.
            List<byte> list = this.GetVGains();
            return list[index];
        }

        public void SetHarmonic(bool newHarmonic)
        {
            NKHarmonicControl nkharmonicControl = this.CurrentNKDriver.controlForKey("HARMONIC")?.setter() as NKHarmonicControl;
            if (nkharmonicControl != null)
            {
                // Writes the flag as given. Nothing happens without a HARMONIC control.
                nkharmonicControl.SetHarmonic(newHarmonic);
            }
        }

        public void ChangeHarmonic()
        {
            NKHarmonicControl nkharmonicControl = this.CurrentNKDriver.controlForKey("HARMONIC")?.setter() as NKHarmonicControl;
            if (nkharmonicControl != null)
            {
                // Reads the current state and writes its opposite.
                bool newHarmonic = !nkharmonicControl.harmonic();
                nkharmonicControl.SetHarmonic(newHarmonic);
            }
        }

        public int GetGain()
        {
            NKGainControl nkgainControl = this.CurrentNKDriver.controlForKey("GAIN")?.setter() as NKGainControl;
            if (nkgainControl != null)
            {
                // Returns nearGain(), or 0 when there is no GAIN control.
                return nkgainControl.nearGain();
            }
            return 0;
        }

        public void SetGain(int newgain)
        {
            NKGainControl nkgainControl = this.CurrentNKDriver.controlForKey("GAIN")?.setter() as NKGainControl;
            if (nkgainControl != null)
            {
                // Clamps with the lower-case maximumGain and minimumGain accessors of this control
                // type before it is set.
                if (newgain > nkgainControl.maximumGain())
                {
                    newgain = nkgainControl.maximumGain();
                }
                if (newgain < nkgainControl.minimumGain())
                {
                    newgain = nkgainControl.minimumGain();
                }
                nkgainControl.setGain(newgain);
            }
        }

        public int IncGain()
        {
            NKGainControl nkgainControl = this.CurrentNKDriver.controlForKey("GAIN")?.setter() as NKGainControl;
            if (nkgainControl != null)
            {
                // Adds 1 to nearGain() without clamping here. It returns gain() read after the
                // write, so the caller sees the value the control holds once the new gain has been
                // applied. 115 is returned when there is no GAIN control.
                int newgain = nkgainControl.nearGain() + 1;
                nkgainControl.setGain(newgain);
                return nkgainControl.gain();
            }
            return 115;
        }

        public int DecGain()
        {
            NKGainControl nkgainControl = this.CurrentNKDriver.controlForKey("GAIN")?.setter() as NKGainControl;
            if (nkgainControl != null)
            {
                // Mirror of IncGain: subtracts 1 without clamping and returns gain() after the
                // write, or 0 when there is no control.
                int newgain = nkgainControl.nearGain() - 1;
                nkgainControl.setGain(newgain);
                return nkgainControl.gain();
            }
            return 0;
        }

        public void ToggleLive()
        {
            NKLiveControl nkliveControl = this.CurrentNKDriver.controlForKey("LIVE")?.setter() as NKLiveControl;
            if (nkliveControl != null)
            {
                // Reads the live state and writes its inverse. Nothing happens when there is no
                // LIVE control.
                bool live = nkliveControl.live();
                nkliveControl.setLive(!live);
            }
        }

        public void TogglePA()
        {
            NKBuildInPAControl nkbuildInPAControl = this.CurrentNKDriver.controlForKey("BUILD_IN_PA")?.setter() as NKBuildInPAControl;
            if (nkbuildInPAControl != null)
            {
                // Flips the built-in PA state.
                bool paEnabled = nkbuildInPAControl.buildInPAEnabled();
                nkbuildInPAControl.enableBuildInPA(!paEnabled);
            }
        }

        public void EnablePA(bool enablepa)
        {
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("BUILD_IN_PA");
            this.CurrentNKDriver.controlForKey("TRANSDUCER");
            NKBuildInPAControl nkbuildInPAControl = nkcontrol?.setter() as NKBuildInPAControl;
            if (nkbuildInPAControl != null)
            {
                nkbuildInPAControl.buildInPAEnabled();
                // Sets the built-in PA state to the requested value rather than toggling it.
                nkbuildInPAControl.enableBuildInPA(enablepa);
            }
        }

        public void ChangeExBDVolumeIndex()
        {
            NKPWVolumeControl nkpwvolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            if (nkpwvolumeControl != null)
            {
                // Cycles the volume index modulo MaximumVolumeIndex()+1, so the index returns to 0
                // after the maximum. With a maximum of 3, index 3 becomes 0. MaximumVolumeIndex()
                // must be at least 0, or the modulo divides by zero.
                int count = nkpwvolumeControl.MaximumVolumeIndex() + 1;
                int newVolumeIndex = nkpwvolumeControl.volumeIndex();
                newVolumeIndex = (newVolumeIndex + 1) % count;
                nkpwvolumeControl.setVolumeIndex(newVolumeIndex);
            }
        }

        public void SetBDPRFIndex(int bdprf)
        {
            NKPWPRFControl nkpwPRFControl = this.CurrentNKDriver.controlForKey("PW_PRF")?.setter() as NKPWPRFControl;
            if (nkpwPRFControl != null)
            {
                // The index is passed through without clamping, unlike most setters in this class.
                nkpwPRFControl.setPRFIndex(bdprf);
            }
        }

        public int GetBDPRFIndex()
        {
            int index = 0;
            NKPWPRFControl nkpwPRFControl = this.CurrentNKDriver.controlForKey("PW_PRF")?.setter() as NKPWPRFControl;
            if (nkpwPRFControl != null)
            {
                // Returns PRFIndex(), or 0 when there is no PW_PRF control.
                index = nkpwPRFControl.PRFIndex();
            }
            return index;
        }

        public bool HarmonicAvailable()
        {
            bool result = false;
            NKHarmonicControl nkharmonicControl = this.CurrentNKDriver.controlForKey("HARMONIC")?.setter() as NKHarmonicControl;
            if (nkharmonicControl != null)
            {
                // True only when the HARMONIC control exists and reports settable().
                result = nkharmonicControl.settable();
            }
            return result;
        }

        public void ChangeBDPRF()
        {
            NKPWPRFControl nkpwPRFControl = this.CurrentNKDriver.controlForKey("PW_PRF")?.setter() as NKPWPRFControl;
            if (nkpwPRFControl != null)
            {
                // Cycles the PRF index modulo the count of indices from 0. With a maximum index of
                // 4, index 4 becomes 0.
                int count = nkpwPRFControl.MaximumPRFIndex() + 1;
                int newPrfIndex = (nkpwPRFControl.PRFIndex() + 1) % count;
                nkpwPRFControl.setPRFIndex(newPrfIndex);
            }
        }

        public void ChangeBDAngle()
        {
            int angle = this.BdAngle;
            // Integer division truncates toward zero, so the angle first snaps toward zero onto
            // the 5-degree grid and then steps by 5. For example, 42 gives 40 and then 45, -7
            // gives -5 and then 0, and 87 gives 85, then 90, which wraps to -85.
            angle = angle / 5 * 5;
            angle += 5;
            if (angle >= 90)
            {
                angle = -85;
            }
            this.BdAngle = angle;
            // The angle is kept both here and in EVRELIOManager. Readers of either one see the same
            // value only because both setters write to both.
            EVRELIOManager.GetInstance(null).BdAngle = this.BdAngle;
        }


        public void SetBDAngle(int angleS)
        {
            // Clamps to -85..85, the same range that ChangeBDAngle cycles through, and then writes
            // the value both here and into EVRELIOManager.
            if (angleS > 85)
            {
                angleS = 85;
            }
            else if (angleS < -85)
            {
                angleS = -85;
            }
            this.BdAngle = angleS;
            EVRELIOManager.GetInstance(null).BdAngle = this.BdAngle;
        }

        public int GetTransducerIndex()
        {
            // Reads the control itself rather than its setter(), and goes to NKMonitor directly
            // instead of CurrentNKDriver. Returns 0 when there is no TRANSDUCER control.
            int nearTransducerIndex = 0;
            NKTransducerControl nktransducerControl = this.NKMonitor.CurrentConnectedDriver().controlForKey("TRANSDUCER") as NKTransducerControl;
            if (nktransducerControl != null)
            {
                nearTransducerIndex = nktransducerControl.transducerIndex();
            }
            return nearTransducerIndex;
        }

        public void setTransducerIndex(int transducerIndex)
        {
            NKTransducerControl nktransducerControl = this.CurrentNKDriver.controlForKey("TRANSDUCER")?.setter() as NKTransducerControl;
            if (nktransducerControl != null)
            {
                // The index is passed through without a range check.
                nktransducerControl.setTransducerIndex(transducerIndex);
            }
        }
        public void ChangeEnhanceLevel()
        {
            int enhLevel = this.GetEnhanceLevel();
            // Cycles 0 to 4 and back to 0, then relies on SetEnhanceLevel to clamp into the
            // control's range. For a control whose maximum is below 4, the stepped value is
            // clamped to that maximum instead of wrapping.
            enhLevel++;
            if (enhLevel > 4)
            {
                enhLevel = 0;
            }
            this.SetEnhanceLevel(enhLevel);
        }

        public int GetEnhanceLevel()
        {
            NKImageEnhanceControl nkimageEnhanceControl = this.CurrentNKDriver.controlForKey("IMAGE_ENHANCE")?.setter() as NKImageEnhanceControl;
            if (nkimageEnhanceControl != null)
            {
                // Returns enhanceLevel(), or 0 when there is no IMAGE_ENHANCE control.
                return nkimageEnhanceControl.enhanceLevel();
            }
            return 0;
        }

        public void SetEnhanceLevel(int enhLevel)
        {
            NKImageEnhanceControl nkimageEnhanceControl = this.CurrentNKDriver.controlForKey("IMAGE_ENHANCE")?.setter() as NKImageEnhanceControl;
            if (nkimageEnhanceControl != null)
            {
                int max = nkimageEnhanceControl.MaximumEnhanceLevel();
                int min = nkimageEnhanceControl.MinimumEnhanceLevel();
                // Clamps to the minimum first and then to the maximum. If the control reported min
                // > max, the result would be max.
                if (enhLevel < min)
                {
                    enhLevel = min;
                }
                if (enhLevel > max)
                {
                    enhLevel = max;
                }
                nkimageEnhanceControl.setEnhanceLevel(enhLevel);
            }
        }

        public bool IsLive()
        {
            NKLiveControl nkliveControl = this.CurrentNKDriver.controlForKey("LIVE")?.setter() as NKLiveControl;
            // Returns false when there is no LIVE control, so a missing control reads as not live.
            return nkliveControl != null && nkliveControl.live();
        }

        public void ChangeZoom()
        {
            NKZoomControl nkzoomControl = this.CurrentNKDriver.controlForKey("ZOOM")?.setter() as NKZoomControl;
            if (nkzoomControl != null)
            {
                // Steps one index down and wraps from below the minimum to the maximum. With a
                // range of 0..4, index 0 becomes -1 and then 4, and index 3 becomes 2.
                int newZoomIndex = nkzoomControl.zoomIndex() - 1;
               
                int minZoomIndex = nkzoomControl.minimumZoomIndex();
                int maxZoomIndex = nkzoomControl.maximumZoomIndex();
                if (newZoomIndex < minZoomIndex)
                {
                    newZoomIndex = maxZoomIndex;
                }
                else if (newZoomIndex > maxZoomIndex)
                {
                    newZoomIndex = minZoomIndex;
                }
                nkzoomControl.setZoomIndex(newZoomIndex);
            }
        }

        public int GetZoom()
        {
            NKZoomControl nkzoomControl = this.CurrentNKDriver.controlForKey("ZOOM")?.setter() as NKZoomControl;
            if (nkzoomControl != null)
            {
                // Returns zoomIndex(). GetZoomIndex returns nearZoomIndex() from the control
                // itself instead.
                return nkzoomControl.zoomIndex();
            }
            return 0;
        }
        public void SetZoom(int zoom)
        {
            NKZoomControl nkzoomControl = this.CurrentNKDriver.controlForKey("ZOOM")?.setter() as NKZoomControl;
            if (nkzoomControl != null)
            {
                // Clamps into the control's zoom range before it is set.
                if (zoom > nkzoomControl.maximumZoomIndex())
                {
                    zoom = nkzoomControl.maximumZoomIndex();
                }
                if (zoom < nkzoomControl.minimumZoomIndex())
                {
                    zoom = nkzoomControl.minimumZoomIndex();
                }
                nkzoomControl.setZoomIndex(zoom);
            }
        }
       
        public int GetBCLineStart()
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                // Returns the left edge of the color box, or 0 without a COLOR_POWER_QUADRANGLE
                // control.
                return nkcolorPowerQuadrangleControl.Left();
            }
            return 0;
        }
        public int GetBCLineEnd()
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                // Returns the right edge of the color box, or 0 without the control.
                return nkcolorPowerQuadrangleControl.Right();
            }
            return 0;
        }

        public int GetBCStartPoint()
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                // Returns the top edge of the color box, or 0 without the control.
                return nkcolorPowerQuadrangleControl.Top();
            }
            return 0;
        }
  
        public int GetBDStartPoint()
        {
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            if (nkpwVolumeControl != null)
            {
                // Returns the start point of the BD sample volume, or 0 when there is no PW_VOLUME
                // control.
                return nkpwVolumeControl.startPoint();
            }
            return 0;
        }

        public int GetBDLinePos()
        {
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            if (nkpwVolumeControl != null)
            {
                nkpwVolumeControl.line();
                // Returns the line that the BD sample volume sits on, or 0 when there is no
                // PW_VOLUME control.
                return nkpwVolumeControl.line();
            }
            return 0;
        }

        public int GetBDVolumeIndex()
        {
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            if (nkpwVolumeControl != null)
            {
                // Returns nearVolumeIndex, which is read without a call, unlike volumeIndex() used
                // elsewhere in this class.
                return nkpwVolumeControl.nearVolumeIndex;
            }
            return 0;
        }

        public void SetBDVolumeIndex(int volumeIndex)
        {
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            if (nkpwVolumeControl != null)
            {
                // Clamps into the control's Minimum..MaximumVolumeIndex range before it is set.
                if (volumeIndex > nkpwVolumeControl.MaximumVolumeIndex())
                {
                    volumeIndex = nkpwVolumeControl.MaximumVolumeIndex();
                }
                if (volumeIndex < nkpwVolumeControl.MinimumVolumeIndex())
                {
                    volumeIndex = nkpwVolumeControl.MinimumVolumeIndex();
                }
                nkpwVolumeControl.setVolumeIndex(volumeIndex);
            }
        }
        
        public int SetBDLinePos(int linePos)
        {
            // The clamp to 0..LineCount-1 happens before the control lookup, and LineCount reads
            // BASE again on each use. With 128 lines, 200 becomes 127. The clamped value is
            // returned only when PW_VOLUME exists; otherwise 0 is returned.
            if (linePos < 0)
            {
                linePos = 0;
            }
            if (linePos >= this.LineCount)
            {
                linePos = this.LineCount - 1;
            }
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            if (nkpwVolumeControl != null)
            {
                nkpwVolumeControl.setLine(linePos);
                return linePos;
            }
            return 0;
        }

        public ValueTuple<int, int> SetBDStartPoint(int startPos)
        {
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            if (nkpwVolumeControl != null)
            {
                // The lower bound is the control's MinimumStartPoint().
                if (startPos <= nkpwVolumeControl.MinimumStartPoint())
                {
                    startPos = nkpwVolumeControl.MinimumStartPoint();
                }
                int maxSampleCount = this.SampleCount;
                // The upper bound is SampleCount minus MaximumVolumeIndex() minus 1. With 512
                // samples and a maximum volume index of 7, any start of 504 or more becomes 504.
                if (startPos >= maxSampleCount - nkpwVolumeControl.MaximumVolumeIndex() - 1)
                {
                    startPos = maxSampleCount - nkpwVolumeControl.MaximumVolumeIndex() - 1;
                }
                nkpwVolumeControl.setStartPoint(startPos);
                // endPoint() is read after the new start is set, so the returned pair holds the
                // clamped start and the end the control computed from it. (0, 0) is returned when
                // there is no control.
                int last = (int)nkpwVolumeControl.endPoint();
                return new ValueTuple<int, int>(startPos, last);
            }
            return new ValueTuple<int, int>(0, 0);
        }

        public int GetBCVolume()
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                int top = nkcolorPowerQuadrangleControl.Top();
                int bottom = nkcolorPowerQuadrangleControl.Bottom();
                // Height is inclusive of both edges. A top of 40 and a bottom of 103 give 64.
                int volume = bottom - top + 1;
                return volume;
            }
            return 0;
        }

        public int GetBDVolume()
        {
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            if (nkpwVolumeControl != null)
            {
                // Returns the origin sample for the current volume index, as reported by the
                // control, or 0 when there is no PW_VOLUME control.
                int volume = nkpwVolumeControl.volumeOriginSampleForIndex(nkpwVolumeControl.volumeIndex());
                return volume;
            }
            return 0;
        }
     
        public ValueTuple<int, int, int, int> SetColorRectangle(float lineStart, float lineEnd, float sampleStart, float sampleEnd, bool isMoving)
        {
            // The range checks use the control itself, while the final write goes through its
            // setter(). If the control is not an NKColorPowerQuadrangleControl, the requested
            // rectangle is passed on without any correction.
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE");
            NKControl baseControl = this.CurrentNKDriver.controlForKey("BASE");
            NKControl quadrangleSetter = nkcontrol?.setter();
            // 20 and 128 are fallbacks used only when the control or the BASE control is missing.
            int controlTopMinMargin = 20;
            int lineCount = 128;
            NKBaseControl nkbaseControl = baseControl as NKBaseControl;
            if (nkbaseControl != null)
            {
                lineCount = nkbaseControl.LinePerFrame();
            }
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = nkcontrol as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                controlTopMinMargin = nkcolorPowerQuadrangleControl.TopMargin();
                int minVolume = nkcolorPowerQuadrangleControl.MinimumHeight();
                int maxVolume = nkcolorPowerQuadrangleControl.MaximumHeight();
                // The box bottom is limited by this fixed 512-sample bound, not by SampleCount.
                int maxSampleNumber = 512;

                // The requested height is inclusive and truncated to an integer. The steps below
                // first fix the top and height, then the left and right edges.
                int oldVolume = (int)(sampleEnd - sampleStart + 1f);
                float oldBottom = (float)nkcolorPowerQuadrangleControl.Bottom();
                float oldTop = (float)nkcolorPowerQuadrangleControl.Top();
                // A box that starts above the top margin is moved down with its height kept. With
                // a margin of 20, a box at 10..73 (height 64) becomes 20..83.
                if (sampleStart < (float)controlTopMinMargin)
                {
                    sampleStart = (float)controlTopMinMargin;
                    sampleEnd = sampleStart + oldVolume - 1f;
                }
                // Height is forced into the control's Minimum..MaximumHeight range by moving only
                // the bottom edge; the top stays where it is.
                if (oldVolume < minVolume)
                {
                    oldVolume = minVolume;
                    sampleEnd = sampleStart + (float)minVolume - 1f;
                }
                else if (oldVolume > maxVolume)
                {
                    oldVolume = maxVolume;
                    sampleEnd = sampleStart + oldVolume - 1f;
                }
                // If the corrected box would reach sample 512, the vertical request is dropped and
                // the current Top and Bottom are kept. For example, a start of 480 with height 64
                // gives 544, so the old edges stay.
                if (sampleStart + oldVolume >= (float)maxSampleNumber)
                {
                    sampleStart = (float)nkcolorPowerQuadrangleControl.Top();
                    sampleEnd = (float)nkcolorPowerQuadrangleControl.Bottom();
                }
                int minWidth = nkcolorPowerQuadrangleControl.MinimumWidth();
                int maxWidth = nkcolorPowerQuadrangleControl.MaximumWidth();
                // A left edge below 0 is raised to 0 without moving the right edge.
                if (lineStart < 0f)
                {
                    lineStart = 0f;
                }
                // A right edge past the last line shifts the box left with its span kept. With 128
                // lines, 100..140 becomes 87..127.
                if (lineEnd >= (float)lineCount)
                {
                    lineStart = (float)lineCount - (lineEnd - lineStart) - 1;
                    lineEnd = (float)(lineCount - 1);

                }
                // Ensures left < right by swapping the two edges when they are reversed.
                if (lineEnd <= lineStart)
                {
                    float lineTemp = lineEnd;
                    lineEnd = lineStart;
                    lineStart = lineTemp;
                }
                // A box narrower than the minimum width grows to the right when it fits, otherwise
                // to the left. With a minimum of 16: 10..12 becomes 10..25, and 120..125 with 128
                // lines becomes 110..125. If neither direction fits, the width is left as it is.
                if (lineEnd - lineStart + 1f < (float)minWidth)
                {
                    if (lineStart + (float)minWidth <= (float)(lineCount - 1))
                    {
                        lineEnd = lineStart + (float)minWidth - 1f;
                    }
                    else if (lineEnd - (float)minWidth > 0f)
                    {
                        lineStart = lineEnd - (float)minWidth + 1f;
                    }
                }
                // A box wider than the maximum width keeps the control's current Left and takes
                // exactly the maximum width, so with a maximum of 64 the box becomes
                // Left..Left+63.
                if (lineEnd - lineStart + 1f > (float)maxWidth)
                {
                    lineStart = (float)nkcolorPowerQuadrangleControl.Left();
                    lineEnd = lineStart + (float)maxWidth - 1f;
                }
            }
            NKColorPowerQuadrangleControl quadrangleSetterControl = quadrangleSetter as NKColorPowerQuadrangleControl;
            if (quadrangleSetterControl != null)
            {
                float width = lineEnd - lineStart + 1f;
                float maxWidth2 = (float)quadrangleSetterControl.MaximumHeight();
                float minWidh = (float)quadrangleSetterControl.MinimumHeight();
                float height = sampleEnd - sampleStart + 1f;
                float maxHeight = (float)quadrangleSetterControl.MaximumHeight();
                float minHeight = (float)quadrangleSetterControl.MinimumHeight();
                // Float edges are truncated toward zero before they are sent to the control.
                int left = (int)lineStart;
                int right = (int)lineEnd;
                int top = (int)sampleStart;
                int bottom = (int)sampleEnd;
                quadrangleSetterControl.setQuadrangleWithLeft(left, right, top, bottom);
            }
            // The returned tuple is (left, right, top, bottom), truncated the same way as the
            // values written, so the caller sees the rectangle that was sent. When there is no
            // setter control, the corrected values are still returned but nothing is written.
            return new ValueTuple<int, int, int, int>((int)lineStart, (int)lineEnd, (int)sampleStart, (int)sampleEnd);
        }

        public void SetColor_Mode()
        {
            // Switches the driver to MODE_BC directly. Unlike SetDriverMode, it does not update
            // EVRELIOManager.CurrentDriverMode.
            NKModeControl nkmodeControl = this.CurrentNKDriver.controlForKey("MODE")?.setter() as NKModeControl;
            if (nkmodeControl != null)
            {
                nkmodeControl.setMode("MODE_BC");
            }
        }

        /// <summary>
        /// The requested mode is stored in EVRELIOManager first. If there is no MODE control, or the
        /// mode is not one of those below, only the stored mode changes.
        /// </summary>
        public void SetDriverMode(ProbeMode newmode)
        {
            this.USManager.CurrentDriverMode = newmode;
            // Casts the MODE control itself rather than its setter(), unlike SetColor_Mode,
            // SetPDI_Mode and SetPW_Mode.
            NKModeControl nkmodeControl = NKMonitor.CurrentConnectedDriver().controlForKey("MODE") as NKModeControl;
            if (nkmodeControl != null)
            {
                switch (newmode)
                {
                    // Both B variants map to the same driver mode string.
                    case ProbeMode.ProbeMode_B:
                    case ProbeMode.ProbeMode_B_NRM:
                        nkmodeControl.setMode("MODE_B");
                        return;
                    case ProbeMode.ProbeMode_BC:
                        nkmodeControl.setMode("MODE_BC");
                        return;
                    case ProbeMode.ProbeMode_BP:
                        nkmodeControl.setMode("MODE_BP");
                        return;
                    case ProbeMode.ProbeMode_BD:
                        nkmodeControl.setMode("MODE_BD");
                        return;
                    default:
                        break;
                }
            }
        }

        public void SetPDI_Mode()
        {
            // Switches the driver to MODE_BP without touching the stored mode.
            NKModeControl nkmodeControl = this.CurrentNKDriver.controlForKey("MODE")?.setter() as NKModeControl;
            if (nkmodeControl != null)
            {
                nkmodeControl.setMode("MODE_BP");
            }
        }

        public void SetPW_Mode()
        {
            // Switches the driver to MODE_BD without touching the stored mode.
            NKModeControl nkmodeControl = this.CurrentNKDriver.controlForKey("MODE")?.setter() as NKModeControl;
            if (nkmodeControl != null)
            {
                nkmodeControl.setMode("MODE_BD");
            }
        }
      
        public void SetBDSteerIndex(int steerindex)
        {
            // Casts the PW_STEER control itself, not its setter(), then clamps into the control's
            // steer range. The sample volume is not moved; ChangePwexSteer and SetPwexSteer do
            // that.
            NKPWSteerControl nkpwSteerControl = this.CurrentNKDriver.controlForKey("PW_STEER") as NKPWSteerControl;
            if (nkpwSteerControl != null)
            {
                if (steerindex > nkpwSteerControl.MaximumSteerIndex())
                {
                    steerindex = nkpwSteerControl.MaximumSteerIndex();
                }
                if (steerindex < nkpwSteerControl.MinimumSteerIndex())
                {
                    steerindex = nkpwSteerControl.MinimumSteerIndex();
                }
                nkpwSteerControl.setSteerIndex(steerindex);
              
            }
        }

        public void SetBDSample(int bdstartpoint, int bdvolumeindex)
        {
            // There are no null checks here, so the driver must have both a PW_VOLUME and a BASE
            // control of these types when this is called.
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME") as NKPWVolumeControl;
            NKBaseControl nkbaseControl = this.CurrentNKDriver.controlForKey("BASE") as NKBaseControl;
            int oldstart = nkpwVolumeControl.startPoint();
            int voluemInSamples = (int)nkpwVolumeControl.volumeInSampleForIndex(nkpwVolumeControl.volumeIndex());
            int linePos = nkpwVolumeControl.line();
            int levalLinePerFrame = nkbaseControl.LinePerFrame();
            int samplePerLine = nkbaseControl.SamplePerLine();
            USPoint oldstartPoint = new USPoint(linePos, oldstart + voluemInSamples / 2d);
            int startpoint = bdstartpoint;
            // The start is clamped using the size of the current volume index, not the requested
            // one. With 512 samples per line and a 16-sample volume, a request of 500 becomes 496.
            if (startpoint < 0)
            {
                startpoint = 0;
            }
            else if (startpoint + voluemInSamples >= samplePerLine)
            {
                startpoint = samplePerLine - voluemInSamples;
            }
            if (bdvolumeindex < (int)nkpwVolumeControl.MinimumVolumeIndex())
            {
                bdvolumeindex = (int)nkpwVolumeControl.MinimumVolumeIndex();
            }
            if (bdvolumeindex > (int)nkpwVolumeControl.MaximumVolumeIndex())
            {
                bdvolumeindex = (int)nkpwVolumeControl.MaximumVolumeIndex();
            }
            // The start point is written before the volume index, so the start is already in place
            // when the new volume index is applied.
            nkpwVolumeControl.setStartPoint(startpoint);
            nkpwVolumeControl.setVolumeIndex(bdvolumeindex);
        }

        public void ChangePwexSteer()
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE") as NKColorPowerQuadrangleControl;
            NKPWSteerControl nkpwSteerControl = this.CurrentNKDriver.controlForKey("PW_STEER") as NKPWSteerControl;
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME") as NKPWVolumeControl;
            NKBaseControl nkbaseControl = this.CurrentNKDriver.controlForKey("BASE") as NKBaseControl;
            // Does nothing unless the steer, volume and BASE controls all exist.
            if (nkpwSteerControl == null || nkpwVolumeControl == null || nkbaseControl == null)
            {
                return;
            }
            int steerIndex = nkpwSteerControl.steerIndex();
            int steerCount = (int)(nkpwSteerControl.MaximumSteerIndex() + 1);
            // Steps to the next steer index and wraps to 0 after the last, so with three indices,
            // 2 becomes 0.
            int nextSteerIndex = (steerIndex + 1) % steerCount;
            int nextSteerAngle = (int)nkpwSteerControl.steerForIndex(nextSteerIndex);
            int steerAngle = (int)nkpwSteerControl.steerForIndex(nkpwSteerControl.steerIndex());
            int startPoint = nkpwVolumeControl.startPoint();
            int volumeInSamples = (int)nkpwVolumeControl.volumeInSampleForIndex(nkpwVolumeControl.volumeIndex());
            int linePos = nkpwVolumeControl.line();
            int lines = nkbaseControl.LinePerFrame();
            int maxSampleCount = nkbaseControl.SamplePerLine();
            // The point tracked is the centre of the sample volume: its line and the sample
            // halfway through the volume.
            USPoint oldUSPoint = new USPoint((float)linePos, (float)(startPoint + volumeInSamples / 2d));
            // The centre is mapped out with the current steer angle and mapped back with the next
            // one. This keeps the volume at the same place in the image once the steer changes.
            USPoint DSCPoint = USDSCor.SteerDscMap(oldUSPoint, steerAngle);

            USPoint newUSPoint = USDSCor.SteerReDSCMap(DSCPoint, nextSteerAngle);
            // Adding 0.5 and truncating rounds non-negative values to the nearest integer; for
            // example, 12.6 gives 13. Negative results truncate toward zero and are caught by the
            // clamp below.
            int newLindPos = (int)(newUSPoint.X + 0.5);
            int newStartPoint = (int)(newUSPoint.Y - volumeInSamples / 2d + 0.5);
            // Keeps the line within 0..lines-1 and the volume fully inside 0..SamplePerLine.
            if (newLindPos < 0)
            {
                newLindPos = 0;
            }
            else if (newLindPos >= lines)
            {
                newLindPos = (int)lines - 1;
            }
            if (newStartPoint < 0)
            {
                newStartPoint = 0;
            }
            else if ((newStartPoint + volumeInSamples) >= maxSampleCount)
            {
                newStartPoint = maxSampleCount - volumeInSamples;
            }
            // The steer index is set before the start point and line, in the same order as
            // SetPwexSteer.
            nkpwSteerControl.setSteerIndex(nextSteerIndex);
            nkpwVolumeControl.setStartPoint(newStartPoint);
            nkpwVolumeControl.setLine(newLindPos);
        }

        public void SetPwexSteer(int steerIndex, int nextSteerIndex)
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE") as NKColorPowerQuadrangleControl;
            NKPWSteerControl nkpwSteerControl = this.CurrentNKDriver.controlForKey("PW_STEER") as NKPWSteerControl;
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME") as NKPWVolumeControl;
            NKBaseControl nkbaseControl = this.CurrentNKDriver.controlForKey("BASE") as NKBaseControl;
            // Same guard as ChangePwexSteer: all three controls must exist.
            if (nkpwSteerControl == null || nkpwVolumeControl == null || nkbaseControl == null)
            {
                return;
            }
            // The target index comes from the caller and is not range-checked. The starting angle
            // is taken from the control's current steer index.
            int nextSteerAngle = (int)nkpwSteerControl.steerForIndex(nextSteerIndex);
            int steerAngle = (int)nkpwSteerControl.steerForIndex(nkpwSteerControl.steerIndex());
            int startPoint = nkpwVolumeControl.startPoint();
            int volumeInSamples = (int)nkpwVolumeControl.volumeInSampleForIndex(nkpwVolumeControl.volumeIndex());
            int linePos = nkpwVolumeControl.line();
            int lines = nkbaseControl.LinePerFrame();
            int maxSampleCount = nkbaseControl.SamplePerLine();
            USPoint oldUSPoint = new USPoint((float)linePos, (float)(startPoint + volumeInSamples / 2d));
            USPoint DSCPoint = USDSCor.SteerDscMap(oldUSPoint, steerAngle);

            // Re-maps the volume centre to the target angle with the same rounding and clamps as
            // ChangePwexSteer.
            USPoint newUSPoint = USDSCor.SteerReDSCMap(DSCPoint, nextSteerAngle);
            int newLindPos = (int)(newUSPoint.X + 0.5);
            int newStartPoint = (int)(newUSPoint.Y - volumeInSamples / 2d + 0.5);
            if (newLindPos < 0)
            {
                newLindPos = 0;
            }
            else if (newLindPos >= lines)
            {
                newLindPos = (int)lines - 1;
            }
            if (newStartPoint < 0)
            {
                newStartPoint = 0;
            }
            else if ((newStartPoint + volumeInSamples) >= maxSampleCount)
            {
                newStartPoint = maxSampleCount - volumeInSamples;
            }
            nkpwSteerControl.setSteerIndex(nextSteerIndex);
            nkpwVolumeControl.setStartPoint(newStartPoint);
            nkpwVolumeControl.setLine(newLindPos);
        }


        public int GetBCSteerIndex()
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                // Returns NearSteerIndex(), or 0 without a COLOR_POWER_QUADRANGLE control.
                return nkcolorPowerQuadrangleControl.NearSteerIndex();
            }
            return 0;
        }

        public void SetBCSteerIndex(int steerIndex)
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                // Sets the steer index with no clamp and leaves the color box where it is.
                // ChangeColorexSteer and SetColorexSteerIndex move the box as well.
                nkcolorPowerQuadrangleControl.setSteerIndex(steerIndex);
            }
        }


        public void ChangeColorexSteer()
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                int steerIndex = nkcolorPowerQuadrangleControl.SteerIndex();
                int steerCount = nkcolorPowerQuadrangleControl.MaximumSteerIndex() + 1;
                // Steps to the next steer index and wraps to 0. The clamp that follows keeps the
                // result within the control's Minimum..MaximumSteerIndex range.
                int nextSteerIndex = (steerIndex + 1) % steerCount;
                int minSteerIndex = nkcolorPowerQuadrangleControl.MinimumSteerIndex();
                int maxSteerIndex = nkcolorPowerQuadrangleControl.MaximumSteerIndex();
                if (nextSteerIndex < minSteerIndex)
                {
                    nextSteerIndex = minSteerIndex;
                }
                if (nextSteerIndex > maxSteerIndex)
                {
                    nextSteerIndex = maxSteerIndex;
                }
                int subAngle = (int)nkcolorPowerQuadrangleControl.SteerForIndex(nextSteerIndex);
                int angle = (int)nkcolorPowerQuadrangleControl.SteerForIndex(steerIndex);
                int left = nkcolorPowerQuadrangleControl.Left();
                int right = nkcolorPowerQuadrangleControl.Right();
                int top = nkcolorPowerQuadrangleControl.Top();
                int height = nkcolorPowerQuadrangleControl.Bottom() - top;
                int maxLineCount = 160;
                // The box centre is taken as ((left+right+1)/2, top+(bottom-top)/2) and mapped
                // with the current angle and then the next one. Only the horizontal result is
                // used: top and bottom are written back unchanged.
                USPoint newDSCPoint = new USPoint((float)((left + right + 1) / 2d), (float)(top + height / 2d));
                USPoint oldDSCPoint = this.USDSCor.SteerDscMap(newDSCPoint, angle);
                USPoint newqdPoint = this.USDSCor.SteerReDSCMap(oldDSCPoint, subAngle);
                // The width right-left+1 is kept. For example, left 40 and right 71 (width 32)
                // with a mapped X of 60.3 give newLeft 44 and newRight 75.
                int newLeft = (int)((double)newqdPoint.X - (double)(right - left + 1) / 2.0 + 0.5);
                int newRight = newLeft + (right - left);
                if (newLeft < 0)
                {
                    newLeft = 0;
                    newRight = newLeft + (right - left);
                }
                // The right edge is limited by a fixed 160 lines, not by LineCount. A box that
                // would end at 170 becomes 128..159 when the box is 32 lines wide.
                if (newRight >= maxLineCount)
                {
                    newRight = maxLineCount - 1;
                    newLeft = newRight - (right - left);
                }
                // The steer index is set before the box is moved. Top() and Bottom() are read
                // again at the call.
                nkcolorPowerQuadrangleControl.setSteerIndex(nextSteerIndex);
                nkcolorPowerQuadrangleControl.setQuadrangleWithLeft(newLeft, newRight, nkcolorPowerQuadrangleControl.Top(), nkcolorPowerQuadrangleControl.Bottom());
            }
        }

        public void SetColorexSteerIndex(int steerIndex, int nextSteerIndex)
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                // Clamps the target index into the control's steer range. The steerIndex argument,
                // not the control, supplies the starting angle, so it must be the index the
                // current box was placed for.
                int minSteerIndex = nkcolorPowerQuadrangleControl.MinimumSteerIndex();
                int maxSteerIndex = nkcolorPowerQuadrangleControl.MaximumSteerIndex();
                if (nextSteerIndex < minSteerIndex)
                {
                    nextSteerIndex = minSteerIndex;
                }
                if (nextSteerIndex > maxSteerIndex)
                {
                    nextSteerIndex = maxSteerIndex;
                }
                int subAngle = (int)nkcolorPowerQuadrangleControl.SteerForIndex(nextSteerIndex);
                int angle = (int)nkcolorPowerQuadrangleControl.SteerForIndex(steerIndex);
                int left = nkcolorPowerQuadrangleControl.Left();
                int right = nkcolorPowerQuadrangleControl.Right();
                int top = nkcolorPowerQuadrangleControl.Top();
                int height = nkcolorPowerQuadrangleControl.Bottom() - top;
                int maxLineCount = 160;
                // Same centre mapping, rounding and clamps as ChangeColorexSteer, with the
                // 160-line bound.
                USPoint newDSCPoint = new USPoint((float)((left + right + 1) / 2d), (float)(top + height / 2d));
                USPoint oldDSCPoint = this.USDSCor.SteerDscMap(newDSCPoint, angle);
                USPoint newqdPoint = this.USDSCor.SteerReDSCMap(oldDSCPoint, subAngle);
                int newLeft = (int)((double)newqdPoint.X - (double)(right - left + 1) / 2.0 + 0.5);
                int newRight = newLeft + (right - left);
                if (newLeft < 0)
                {
                    newLeft = 0;
                    newRight = newLeft + (right - left);
                }
                if (newRight >= maxLineCount)
                {
                    newRight = maxLineCount - 1;
                    newLeft = newRight - (right - left);
                }
                nkcolorPowerQuadrangleControl.setSteerIndex(nextSteerIndex);
                nkcolorPowerQuadrangleControl.setQuadrangleWithLeft(newLeft, newRight, nkcolorPowerQuadrangleControl.Top(), nkcolorPowerQuadrangleControl.Bottom());
            }
        }



        public void SetBCPRFIndex(int prf)
        {
            NKColorPowerPRFControl nkcolorPowerPRFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_PRF")?.setter() as NKColorPowerPRFControl;
            if (nkcolorPowerPRFControl != null)
            {
                // Clamps into the control's Minimum..MaximumPRFIndex range before it is set.
                if (prf > nkcolorPowerPRFControl.MaximumPRFIndex())
                {
                    prf = nkcolorPowerPRFControl.MaximumPRFIndex();
                }
                if (prf < nkcolorPowerPRFControl.MinimumPRFIndex())
                {
                    prf = nkcolorPowerPRFControl.MinimumPRFIndex();
                }
                nkcolorPowerPRFControl.setPRFIndex(prf);
            }
        }

        public int GetBCPRFIndex()
        {
            NKColorPowerPRFControl nkcolorPowerPRFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_PRF")?.setter() as NKColorPowerPRFControl;
            if (nkcolorPowerPRFControl != null)
            {
                // Returns PRFIndex(), or 0 without a COLOR_POWER_PRF control.
                return nkcolorPowerPRFControl.PRFIndex();
            }
            return 0;
        }

        public int GetBCPRFLevel()
        {
            NKColorPowerPRFControl nkcolorPowerPRFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_PRF")?.setter() as NKColorPowerPRFControl;
            if (nkcolorPowerPRFControl != null)
            {
                // Counts the PRF indices inclusive of both ends, so a range of 0..9 gives 10. 0 is
                // returned without the control.
                return nkcolorPowerPRFControl.MaximumPRFIndex() - nkcolorPowerPRFControl.MinimumPRFIndex() + 1;
            }
            return 0;
        }

        public void ChangeBCPRF()
        {
            NKColorPowerPRFControl nkcolorPowerPRFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_PRF")?.setter() as NKColorPowerPRFControl;
            if (nkcolorPowerPRFControl != null)
            {
                int level = nkcolorPowerPRFControl.MaximumPRFIndex() - nkcolorPowerPRFControl.MinimumPRFIndex() + 1;
                // Wraps with modulo the count, so the next index after the last is 0 rather than
                // MinimumPRFIndex. With a range of 0..9, index 9 becomes 0.
                int newPrf = (nkcolorPowerPRFControl.PRFIndex() + 1) % level;
                nkcolorPowerPRFControl.setPRFIndex(newPrf);
            }
        }

        public int GetBCWFLevelCount()
        {
            NKColorPowerWFControl nkcolorPowerWFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_WF")?.setter() as NKColorPowerWFControl;
            if (nkcolorPowerWFControl != null)
            {
                // Counts from index 0 (maximum + 1); MinimumWFIndex is not read here.
                return nkcolorPowerWFControl.MaximumWFIndex() + 1;
            }
            return 0;
        }

        public int GetBCWFIndex()
        {
            NKColorPowerWFControl nkcolorPowerWFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_WF")?.setter() as NKColorPowerWFControl;
            if (nkcolorPowerWFControl != null)
            {
                // Returns NearWFIndex(), or 0 without a COLOR_POWER_WF control.
                return nkcolorPowerWFControl.NearWFIndex();
            }
            return 0;
        }

        public void SetBCWFIndex(int newPrf)
        {
            NKColorPowerWFControl nkcolorPowerWFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_WF")?.setter() as NKColorPowerWFControl;
            if (nkcolorPowerWFControl != null)
            {
                // Clamps to the minimum first, then to the maximum, before the WF index is
                // written.
                if (newPrf < nkcolorPowerWFControl.MinimumWFIndex())
                {
                    newPrf = nkcolorPowerWFControl.MinimumWFIndex();
                }
                if (newPrf > nkcolorPowerWFControl.MaximumWFIndex())
                {
                    newPrf = nkcolorPowerWFControl.MaximumWFIndex();
                }
                nkcolorPowerWFControl.setWFIndex(newPrf);
            }
        }

        public void ChangeWF()
        {
            NKColorPowerWFControl nkcolorPowerWFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_WF")?.setter() as NKColorPowerWFControl;
            if (nkcolorPowerWFControl != null)
            {
                // Cycles like ChangeBCPRF: the next index after the last is 0.
                int level = nkcolorPowerWFControl.MaximumWFIndex() - nkcolorPowerWFControl.MinimumWFIndex() + 1;
                int newWfIndex = (nkcolorPowerWFControl.wfIndex() + 1) % level;
                nkcolorPowerWFControl.setWFIndex(newWfIndex);
            }
        }

        public void SetVGain(int value, int index)
        {
            NKVGainControl nkvgainControl = this.CurrentNKDriver.controlForKey("VGAIN")?.setter() as NKVGainControl;
            if (nkvgainControl != null)
            {
                int maxValue = nkvgainControl.MaximumVGain();
                int minValue = nkvgainControl.MinimumVGain();
                // Clamps into the control's V-gain range, then narrows to byte when it is written.
                // The slot index is passed on unchecked.
                if (value > maxValue)
                {
                    value = maxValue;
                }
                if (value < minValue)
                {
                    value = minValue;
                }
                nkvgainControl.setVGain((byte)value, index);
            }
        }

        public void SetBMLineIndex(int lineIndex)
        {
            // Only stores the line index in EVRELIOManager; no driver control is touched.
            this.USManager.BmLineIndex = lineIndex;
        }

        public int GetBDPRFLevel()
        {
            if (this.CurrentNKDriver != null)
            {
                NKPWPRFControl nkpwPRFControl = this.CurrentNKDriver.controlForKey("PW_PRF")?.setter() as NKPWPRFControl;
                if (nkpwPRFControl != null)
                {
                    // Number of PW PRF indices counted from 0, or 0 when there is no control.
                    return (int)(nkpwPRFControl.MaximumPRFIndex() + 1);
                }
            }
            return 0;
        }

        public int GetBCSteerLevel()
        {
            // Defaults to 1 (a single steer position) when the color box control is missing.
            int steerCount = 1;
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE");
            nkcontrol?.setter();
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = nkcontrol as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                steerCount = nkcolorPowerQuadrangleControl.MaximumSteerIndex() + 1;
            }
            return steerCount;
        }

        public int GetBDSteerLevel()
        {
            int steerCount = 1;
            // Casts the PW_STEER control itself. Returns 1 when it is missing, otherwise the
            // number of steer indices from 0.
            NKPWSteerControl nkpwSteerControl = this.CurrentNKDriver.controlForKey("PW_STEER") as NKPWSteerControl;
            if (nkpwSteerControl != null)
            {
                return nkpwSteerControl.MaximumSteerIndex() + 1;

            }
            return steerCount;
        }

        public int GetBCMaxLineCount()
        {
            // 128 is the fallback maximum width in lines when there is no color box control.
            int maxLineCount = 128;
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE");
            nkcontrol?.setter();
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = nkcontrol as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                maxLineCount = nkcolorPowerQuadrangleControl.MaximumWidth();
            }
            return maxLineCount;
        }

        public int GetBCMinLineCount()
        {
            // 32 is the fallback minimum width in lines.
            int minLineCount = 32;
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE");
            nkcontrol?.setter();
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = nkcontrol as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                minLineCount = nkcolorPowerQuadrangleControl.MinimumWidth();
            }
            return minLineCount;
        }

        public int GetBcMaxVolume()
        {
            // 64 is the fallback maximum height in samples.
            int maxVolume = 64;
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE");
            nkcontrol?.setter();
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = nkcontrol as NKColorPowerQuadrangleControl;
            if (nkcolorPowerQuadrangleControl != null)
            {
                maxVolume = nkcolorPowerQuadrangleControl.MaximumHeight();
            }
            return maxVolume;
        }

        public int GetZoomIndex()
        {
            int zoomIndex = 0;
            // Reads nearZoomIndex() from the ZOOM control itself, whereas GetZoom reads
            // zoomIndex() through setter().
            NKZoomControl nkzoomControl = this.CurrentNKDriver.controlForKey("ZOOM") as NKZoomControl;
            if (nkzoomControl != null)
            {
                zoomIndex = nkzoomControl.nearZoomIndex();
            }
            return zoomIndex;
        }

        public bool DenoiseAvailable()
        {
            NKImageEnhanceControl nkimageEnhanceControl = this.CurrentNKDriver.controlForKey("IMAGE_ENHANCE")?.setter() as NKImageEnhanceControl;
            // Available only when the image-enhance control allows a level above 0.
            return nkimageEnhanceControl != null && nkimageEnhanceControl.MaximumEnhanceLevel() > 0;
        }

        public bool DepthAvailable()
        {
            // Availability here only means a ZOOM control of the right type exists; settable() is
            // not checked.
            return this.CurrentNKDriver.controlForKey("ZOOM")?.setter() is NKZoomControl;
        }

        public bool FocusAvailable()
        {
            // Availability means a FOCUS control of the right type exists.
            return this.CurrentNKDriver.controlForKey("FOCUS")?.setter() is NKFocusControl;
        }

        public bool BDSteerAvailable()
        {
            NKPWSteerControl nkpwSteerControl = this.CurrentNKDriver.controlForKey("PW_STEER") as NKPWSteerControl;
            // Needs settable() and a maximum index above 1, meaning at least three steer
            // positions. BCSteerAvailable needs only two.
            return nkpwSteerControl != null && nkpwSteerControl.settable() && nkpwSteerControl.MaximumSteerIndex() > 1;
        }

        public bool BCSteerAvailable()
        {
            NKColorPowerQuadrangleControl nkcolorPowerQuadrangleControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_QUADRANGLE")?.setter() as NKColorPowerQuadrangleControl;
            // A maximum steer index above 0 means at least two steer positions.
            return nkcolorPowerQuadrangleControl != null && nkcolorPowerQuadrangleControl.MaximumSteerIndex() > 0;
        }

        public bool WFAvailable()
        {
            NKColorPowerWFControl nkcolorPowerWFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_WF")?.setter() as NKColorPowerWFControl;
            // A maximum WF index above 0 means there is more than one WF setting to choose from.
            return nkcolorPowerWFControl != null && nkcolorPowerWFControl.MaximumWFIndex() > 0;
        }

        public bool BDVolumeAvailable()
        {
            NKPWVolumeControl nkpwVolumeControl = this.CurrentNKDriver.controlForKey("PW_VOLUME")?.setter() as NKPWVolumeControl;
            // Needs a maximum volume index above 1, meaning at least three volume sizes.
            return nkpwVolumeControl != null && nkpwVolumeControl.MaximumVolumeIndex() > 1;
        }

        public bool BDPRFAvailable()
        {
            NKPWPRFControl nkpwPRFControl = this.CurrentNKDriver.controlForKey("PW_PRF")?.setter() as NKPWPRFControl;
            // Needs more than one PW PRF index.
            return nkpwPRFControl != null && nkpwPRFControl.MaximumPRFIndex() > 0;
        }

        public bool BCPRFAvailable()
        {
            NKColorPowerPRFControl nkcolorPowerPRFControl = this.CurrentNKDriver.controlForKey("COLOR_POWER_PRF")?.setter() as NKColorPowerPRFControl;
            // Needs more than one color PRF index.
            return nkcolorPowerPRFControl != null && nkcolorPowerPRFControl.MaximumPRFIndex() > 0;
        }

        public void SetBCDarkPassFilter(bool enable, int gate)
        {
        }

        public void SetBCSimplify(bool enable)
        {
        }

        public void SetAcousticalPower(int acousticalPower)
        {
        }

        public double? GetBCF0()
        {
            double bcf = 0.0;
            // Returns null when the driver has no COLOR_F0 control of the IColorF0State type, so a
            // caller can tell a missing value from 0.0.
            IColorF0State colorF0State = this.CurrentNKDriver.controlForKey("COLOR_F0") as IColorF0State;
            if (colorF0State != null)
            {
                bcf = colorF0State.F0();
            }
            else
            {
                return default(double?);
            }
            return new double?(bcf);
        }

        public double? GetBDF0()
        {
            double bdf = 0.0;
            // Returns null when there is no PW_F0 control of the IPWF0State type.
            IPWF0State pwF0State = this.CurrentNKDriver.controlForKey("PW_F0") as IPWF0State;
            if (pwF0State != null)
            {
                bdf = pwF0State.F0();
            }
            else
            {
                return default(double?);
            }
            return new double?(bdf);
        }

        public void SetBiopsyEnhance(bool biopsy, double angle, double position)
        {
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("BIOPSY_ENHANCE");
            // The result of setter() is not kept. The control itself is cast and receives the
            // flag, angle and position unchanged.
            nkcontrol?.setter();
            NKBiopsyEnhanceControl nkbiopsyEnhanceControl = nkcontrol as NKBiopsyEnhanceControl;
            if (nkbiopsyEnhanceControl != null)
            {
                nkbiopsyEnhanceControl.SetBiopsyEnhance(biopsy, angle, position);
            }
        }

        public void EnableMagRead(bool enable)
        {
            NKControl nkcontrol = this.CurrentNKDriver.controlForKey("MAGNETICREAD");
            // Returns early when the driver has no MAGNETICREAD control.
            if (nkcontrol == null)
            {
                return;
            }
            NKMagneticReadControl nkmagneticReadControl = nkcontrol?.setter() as NKMagneticReadControl;
            if (nkmagneticReadControl != null)
            {
                nkmagneticReadControl.setMagEnableState(enable);
            }
        }

        public bool MagReadState()
        {
            NKMagneticReadControl nkmagneticReadControl = this.CurrentNKDriver.controlForKey("MAGNETICREAD")?.setter() as NKMagneticReadControl;
            // Reports false when the control is missing, otherwise nearMagReadEnable().
            return nkmagneticReadControl != null && nkmagneticReadControl.nearMagReadEnable();
        }

        public void SetMagCalibrationData(byte[] calibrationData)
        {
            NKMagneticCalibrationControl nkmagneticCalibrationControl = this.CurrentNKDriver.controlForKey("MAGNETICCALIBRATIONSET")?.setter() as NKMagneticCalibrationControl;
            if (nkmagneticCalibrationControl != null)
            {
                // The calibration bytes are handed to the control as given. Nothing happens
                // without a MAGNETICCALIBRATIONSET control.
                nkmagneticCalibrationControl.setMagCalibraData(calibrationData);
            }
        }

        public NKMagCalibrationDataModel GetCalibrationDataFromDevice()
        {
            // Always returns a model. When the driver or the control is missing, the two fields
            // keep whatever the model's constructor gave them.
            NKMagCalibrationDataModel nkmagCalibrationDataModel = new NKMagCalibrationDataModel();
            NKDriver currentNKDriver = this.CurrentNKDriver;
            // Uses ?. on the driver and casts the control itself, not its setter().
            NKMagneticCalibrationControl nkmagneticCalibrationControl = currentNKDriver?.controlForKey("MAGNETICCALIBRATIONSET") as NKMagneticCalibrationControl;
            if (nkmagneticCalibrationControl != null)
            {
                nkmagCalibrationDataModel.MagCalibrationDataVersion = nkmagneticCalibrationControl.RemoteCalibrationDataVersion;
                nkmagCalibrationDataModel.MagCalibrationData = nkmagneticCalibrationControl.RemoteCalibrationData;
            }
            return nkmagCalibrationDataModel;
        }

        public void setImageUnit(List<int> transducerIndex)
        {
            NKImageUnitCheckerControl nkimageUnitCheckerControl = this.CurrentNKDriver.controlForKey("IMAGEUNITCHECKER")?.setter() as NKImageUnitCheckerControl;
            if (nkimageUnitCheckerControl != null)
            {
                // Hands the list of transducer indices to the IMAGEUNITCHECKER control. Nothing
                // happens without the control.
                nkimageUnitCheckerControl.setImageUnitList(transducerIndex);
            }
        }

        public void SetControlTransIndex(int index)
        {
            // Only two driver types accept a control transducer index; they are tested in this
            // order, and any other driver ignores the call.
            NKDriverInnerNT2 nkdriverInnerNT = this.CurrentNKDriver as NKDriverInnerNT2;
            if (nkdriverInnerNT != null)
            {
                nkdriverInnerNT.setCurrentControlTransIndex(index);
                return;
            }
            NKDriverInnerUSB_UX2H nkdriverInnerUSB_UX2H = this.CurrentNKDriver as NKDriverInnerUSB_UX2H;
            if (nkdriverInnerUSB_UX2H != null)
            {
                nkdriverInnerUSB_UX2H.setCurrentControlTransIndex(index);
            }
        }
    }
}
