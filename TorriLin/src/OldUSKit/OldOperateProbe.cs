/*
 * Implements the IOperateProbe operations by forwarding each call to whatever driver and probe
 * USManager reports as current at that moment, so no driver reference is kept between calls. Most
 * methods try the driver with `as` casts, usually as USColorExDriver and USColorDriver or as
 * USEnhanceDriver, act on every cast that succeeds, and return a fixed default when none does.
 * "Change" methods read a setting, step it and write it back, wrapping at a limit, while many
 * "Set" methods clamp their argument first. Steering changes move the Doppler gate or colour box
 * through USDSCor's SteerDscMap and SteerReDSCMap so it stays over the same spot. Outside the
 * driver, only the cached BdAngle and, through EVRELIOManager, the requested mode and M-line index
 * are stored.
 */
using TorriLin;
using TorriLin.AbstractOperation;
using TorriLin.OldUSKit;
using System.Collections.Generic;
using System;
using System.Linq;
using OldUSKit.OldUSKit;
using OldUSKit.USDSC;
using USModels;
using System.Windows.Threading;
using System.Windows;
using USModels.Geomagnetic;


namespace TorriLin.OldUSKit
{
    /// <summary>
    /// Single shared instance reached through GetInstance; the private constructor prevents other
    /// instances, and the only state held here is BdAngle.
    /// </summary>
    public class OldOperateProbe : IOperateProbe
    {
        /// <summary>
        /// Created by GetInstance on the first call and reused afterwards.
        /// </summary>
        private static OldOperateProbe instance;
        /// <summary>
        /// Each access calls GetInstance again rather than using a reference captured at
        /// construction; USDSCor and USManager below work the same way.
        /// </summary>
        public EVRELIOManager EVRELIOManager => EVRELIOManager.GetInstance();
        
        public USDSCor USDSCor => USDSCor.GetInstance();
        public USManager USManager => USManager.GetInstance();
        /// <summary>
        /// Re-queried on every access, so LineCount and SampleCount each look it up twice, once for
        /// the null test and once for the value.
        /// </summary>
        private USProbe CurrentProbe => USManager.GetCurrentProbe();
        

        /// <summary>
        /// Cached Doppler angle, written by SetBDAngle and ChangeBDAngle, which also copy it into
        /// EVRELIOManager; assigning it directly changes neither the driver nor EVRELIOManager.
        /// </summary>
        public int BdAngle { get;set;}
        /// <summary>
        /// 对应no-oop8超声探头连接状态
        /// </summary>
        public bool IsConnected => USManager.IsConnection;
        /// <summary>
        /// 对应no-oop8超声的LineCount
        /// </summary>
        public int LineCount
        {
            get
            {
                // Falls back to 128 lines when USManager has no current probe.
                int count = 128;
                if (CurrentProbe != null)
                {
                    // Reads lineCount from the imaging parameters of the probe that the current
                    // probe reports as its own current one.
                    count = CurrentProbe.GetCurrentProbe().imagingParameter.lineCount;
                }
                return count;
            }
        }

        /// <summary>
        /// 对应no-oop8超声的SampleCount
        /// </summary>
        public int SampleCount
        {
            get
            {
                // Same 128 fallback as LineCount, here for the sample count.
                int count = 128;
                if (CurrentProbe != null)
                {
                    count = CurrentProbe.GetCurrentProbe().imagingParameter.sampleCount;
                }
                return count;
            }
        }
        
        /// <summary>
        /// Three-state result: null when no driver is current, true when the driver is a
        /// USUsbDriver or a type derived from it, and false for every other driver.
        /// </summary>
        public bool? IsUSB 
        { 
            get
            {
                USDriver drv = USManager.GetCurrentDriver();
                if (drv != null)
                {
                    if (drv is USUsbDriver)
                    {
                        return true;
                    }
                    return false;
                }
                return null;
            }
        }
        private OldOperateProbe()
        {
            
        }
        /// <summary>
        /// Creates the instance on first use; later calls return the same object.
        /// </summary>
        public static OldOperateProbe GetInstance()
        {
            if(instance == null )
            {
                instance = new OldOperateProbe(); 
            }
            return instance;
        }
        
        /// <summary>
        /// Returns the enhance driver's acoustical power, or 0 when the current driver is missing
        /// or is not a USEnhanceDriver.
        /// </summary>
        public int getAcousticalPower() {
            USEnhanceDriver enhance = USManager.GetCurrentDriver() as USEnhanceDriver;
            if (enhance != null)
            {
                return (enhance.getAcousticalPower());
            }
            return 0;
        }

        /// <summary>
        /// Both zoom steps delegate to the driver's own DecZoom or IncZoom; nothing happens when no
        /// driver is current.
        /// </summary>
        public void DecreseZoom()
        {
            USDriver drv = USManager.GetCurrentDriver();
            if (drv != null)
            {
                drv.DecZoom();
            }
        }
        public void IncreseZoom()
        {
            USDriver drv = USManager.GetCurrentDriver();
            if (drv != null)
            {
                drv.IncZoom();
            }
        }


        /// <summary>
        /// The channel is passed to the driver without being checked against
        /// GetSupportWiFiChannels.
        /// </summary>
        public void SetWifiChannel(int channel)
        {
            USDriver drv = USManager.GetCurrentDriver();
            if (drv != null)
            {
                drv.SetWifiChannel(channel);
            }
        }
       /// <summary>
       /// Builds the channel list offered for the current probe. A USUsbProbe yields null, not a
       /// list, so callers must handle null. Any exception while the probe is inspected is
       /// swallowed and leaves is5g false. A probe whose Is5GProbe returns true gets 21 entries,
       /// the eight from the first block followed by 1 to 13; every other case, including no probe,
       /// gets the 13 entries alone.
       /// </summary>
       public List<int> GetSupportWiFiChannels()
        {
            
            List<int> channels = new List<int>();
            bool is5g = false;

            try
            {
                var probe = USManager.GetInstance().GetCurrentProbe();

                // Returns before the list is filled, so a USB probe gets null rather than an empty
                // list.
                if (probe is USUsbProbe) return null;
                
                if (probe != null)
                {
                  is5g = probe.Is5GProbe();
                }

            }
            catch (Exception e)
            {

            }
            // The list is still empty at this point; the eight values below come before channels 1
            // to 13 only for a probe reported as 5G.
            channels.Clear();
            if (is5g)
            {
                channels.Add(40);
                channels.Add(44);
                channels.Add(48);
                channels.Add(149);
                channels.Add(153);
                channels.Add(157);
                channels.Add(161);
                channels.Add(165);
               
               
            }
                // Channels 1 to 13 are appended for every non-USB outcome, including when no probe
                // is current or the probe check threw.
                channels.Add(1);
                channels.Add(2);
                channels.Add(3);
                channels.Add(4);
                channels.Add(5);
                channels.Add(6);
                channels.Add(7);
                channels.Add(8);
                channels.Add(9);
                channels.Add(10);
                channels.Add(11);
                channels.Add(12);
                channels.Add(13);
            return channels;
        }
        /// <summary>
        /// 获取探头的代号
        /// </summary>
        /// <returns></returns>
        public string GetTransducerMark() {
            // Keeps the text before the first underscore of the mark, so "AB_12" gives "AB" and a
            // mark without an underscore is returned whole. CurrentProbe is dereferenced without a
            // check, so a NullReferenceException follows when no probe is current.
            return CurrentProbe.GetCurrentProbe().GetCurrentProbe().TransducerMark().Split('_').First();
        }
        /// <summary>
        /// 获取所有的探头的型号
        /// </summary>
        /// <returns></returns>
        public List<(string,bool)> GetTransducerMarks() {
            string marks = CurrentProbe.GetCurrentProbe().GetCurrentProbe().TransducerMark();
            marks = marks.Split('_').First();
            // Returns a one-element list pairing the trimmed mark with true, using the same
            // underscore rule as GetTransducerMark.
            return new List<(string, bool)>() { (marks, true) };
        }

        public string GetProbeType()
        {
            // Gives an empty string when no probe is current; the ?. only covers CurrentProbe
            // itself, so a null from the inner GetCurrentProbe would still throw.
            return CurrentProbe?.GetCurrentProbe().probeType ?? "";
        }
        /// <summary>
        /// The colour driver is tried before the colour-ex driver, and 80 is returned when neither
        /// cast succeeds.
        /// </summary>
        public int GetBDGain()
        {
            USDriver drv = USManager.GetCurrentDriver() ;
            USColorDriver colorDrv = drv as USColorDriver;
            if (colorDrv != null)
            {
                return colorDrv.GetBDGain();
            }
            USColorExDriver colorExDrv = drv as USColorExDriver;
            if (colorExDrv != null)
            {
                return colorExDrv.GetBDGain();
            }
            return 80;
        }
        /// <summary>
        /// Both casts are tried independently, so any driver matching either type receives the
        /// value; without a colour driver of either kind the call does nothing.
        /// </summary>
        public void SetBDGain(int bdgain)
        {
            USDriver drv = USManager.GetCurrentDriver();
            USColorDriver colorDrv = drv as USColorDriver;
            if (colorDrv != null)
            {
                colorDrv.SetBDGain(bdgain);
            }
            USColorExDriver colorExDrv = drv as USColorExDriver;
            if (colorExDrv != null)
            {
                colorExDrv.SetBDGain(bdgain);
            }
        }

        /// <summary>
        /// The mode, not the method name, decides which gain moves: in M_PW or M_PA_COLOR the BD
        /// gain rises, otherwise the BC gain. Each step adds 4 and caps at 200, so 198 becomes 202
        /// and is cut to 200.
        /// </summary>
        public void IncreseBdGain()
        {
            // The mode is read once from USManager.DriverCurrentMode and used for both driver
            // types below.
            ProbeMode curMode = USManager.DriverCurrentMode;
            USColorDriver colorDrv = USManager.GetCurrentDriver() as USColorDriver;
            if(colorDrv != null)
            {
                if (curMode == ProbeMode.M_PW || curMode == ProbeMode.M_PA_COLOR)
                {

                    int bdgain = colorDrv.GetBDGain();
                    bdgain += 4;
                    if (bdgain > 200)
                    {
                        bdgain = 200;
                    }
                    colorDrv.SetBDGain(bdgain);
                }
                else
                {
                    int bdgain = colorDrv.GetBCGain();
                    bdgain += 4;
                    if (bdgain > 200)
                    {
                        bdgain = 200;
                    }
                    colorDrv.SetBCGain(bdgain);
                }
            }

            // The colour-ex driver is handled after the colour driver, independently, with the
            // same step of 4 and cap of 200.
            USColorExDriver exDrv = USManager.GetCurrentDriver() as USColorExDriver;
            if (exDrv != null)
            {
                if (curMode == ProbeMode.M_PW|| curMode == ProbeMode.M_PA_COLOR)
                {

                    int bdgain = exDrv.GetBDGain();
                    bdgain += 4;
                    if (bdgain > 200)
                    {
                        bdgain = 200;
                    }
                    exDrv.SetBDGain(bdgain);
                }
                else
                {
                    int bdgain = exDrv.GetBCGain();
                    bdgain += 4;
                    if (bdgain > 200)
                    {
                        bdgain = 200;
                    }
                    exDrv.SetBCGain(bdgain);
                }
            }
        }

        /// <summary>
        /// Mirror of IncreseBdGain: in M_PW or M_PA_COLOR the BD gain falls, otherwise the BC gain.
        /// For a colour driver each step takes off 4 with a floor of 32, so 34 becomes 30 and is
        /// raised back to 32.
        /// </summary>
        public void DecreseBdGain()
        {
            ProbeMode curMode = USManager.DriverCurrentMode;
            USColorDriver colorDrv = USManager.GetCurrentDriver() as USColorDriver;
            if (colorDrv != null&&colorDrv!=null)
            {
                if (curMode == ProbeMode.M_PW|| curMode == ProbeMode.M_PA_COLOR)
                {

                    int bdgain = colorDrv.GetBDGain();
                    bdgain -= 4;
                    if (bdgain < 32)
                    {
                        bdgain = 32;
                    }
                    colorDrv.SetBDGain(bdgain);
                }
                else
                {
                    int bdgain = colorDrv.GetBCGain();
                    bdgain -= 4;
                    if (bdgain < 32)
                    {
                        bdgain = 32;
                    }
                    colorDrv.SetBCGain(bdgain);
                }
            }

            // For a colour-ex driver the step is 2 and no floor is applied here, so the driver
            // receives whatever the subtraction yields.
            USColorExDriver exDrv = USManager.GetCurrentDriver() as USColorExDriver;
            if (exDrv != null && exDrv != null)
            {
                if (curMode == ProbeMode.M_PW || curMode == ProbeMode.M_PA_COLOR)
                {

                    int bdgain = exDrv.GetBDGain();
                    bdgain -= 2;
                    exDrv.SetBDGain(bdgain);
                }
                else
                {
                    int bdgain = exDrv.GetBCGain();
                    bdgain -= 2;
                    exDrv.SetBCGain(bdgain);
                }
            }
        }

        /// <summary>
        /// Forwards the BC gain unchanged to each colour driver type the current driver matches.
        /// </summary>
        public void SetBCGain(int bcGain)
        {
            var drv = USManager.GetCurrentDriver();
            var colorDrv =  drv as USColorDriver;
            if (colorDrv != null)
            {
                colorDrv.SetBCGain(bcGain);
            }
            var colorExDrv = drv as USColorExDriver;
            if (colorExDrv != null)
            {
                colorExDrv.SetBCGain(bcGain);
            }
        }

        /// <summary>
        /// Same logic as IncreseBdGain: the mode selects whether BD or BC gain rises, by 4 up to a
        /// cap of 200, on each matching driver type.
        /// </summary>
        public void IncreseBcGain()
        {
            ProbeMode curMode = USManager.DriverCurrentMode;
            USColorDriver colorDrv = USManager.GetCurrentDriver() as USColorDriver;
            if (colorDrv != null && colorDrv != null)
            {
                if (curMode == ProbeMode.M_PW || curMode == ProbeMode.M_PA_COLOR)
                {

                    int bdgain = colorDrv.GetBDGain();
                    bdgain += 4;
                    if (bdgain > 200)
                    {
                        bdgain = 200;
                    }
                    colorDrv.SetBDGain(bdgain);
                }
                else
                {
                    int bdgain = colorDrv.GetBCGain();
                    bdgain += 4;
                    if (bdgain > 200)
                    {
                        bdgain = 200;
                    }
                    colorDrv.SetBCGain(bdgain);
                }
            }

            USColorExDriver exDrv = USManager.GetCurrentDriver() as USColorExDriver;
            if (exDrv != null && exDrv != null)
            {
                if (curMode == ProbeMode.M_PW || curMode == ProbeMode.M_PA_COLOR)
                {

                    int bdgain = exDrv.GetBDGain();
                    bdgain += 4;
                    if (bdgain > 200)
                    {
                        bdgain = 200;
                    }
                    exDrv.SetBDGain(bdgain);
                }
                else
                {
                    int bdgain = exDrv.GetBCGain();
                    bdgain += 4;
                    if (bdgain > 200)
                    {
                        bdgain = 200;
                    }
                    exDrv.SetBCGain(bdgain);
                }
            }
        }

        /// <summary>
        /// Same logic as DecreseBdGain: colour drivers step down by 4 with a floor of 32, and the
        /// mode picks BD or BC gain.
        /// </summary>
        public void DecreseBcGain()
        {
            ProbeMode curMode = USManager.DriverCurrentMode;
            USColorDriver colorDrv = USManager.GetCurrentDriver() as USColorDriver;
            if (colorDrv != null)
            {
                if (curMode == ProbeMode.M_PW || curMode == ProbeMode.M_PA_COLOR)
                {

                    int bdgain = colorDrv.GetBDGain();
                    bdgain -= 4;
                    if (bdgain < 32)
                    {
                        bdgain = 32;
                    }
                    colorDrv.SetBDGain(bdgain);
                }
                else
                {
                    int bdgain = colorDrv.GetBCGain();
                    bdgain -= 4;
                    if (bdgain < 32)
                    {
                        bdgain = 32;
                    }
                    colorDrv.SetBCGain(bdgain);
                }
            }

            // As in DecreseBdGain, the colour-ex driver steps by 2 without a floor.
            USColorExDriver exDrv = USManager.GetCurrentDriver() as USColorExDriver;
            if (exDrv != null && exDrv != null)
            {
                if (curMode == ProbeMode.M_PW || curMode == ProbeMode.M_PA_COLOR)
                {

                    int bdgain = exDrv.GetBDGain();
                    bdgain -= 2;
                    exDrv.SetBDGain(bdgain);
                }
                else
                {
                    int bdgain = exDrv.GetBCGain();
                    bdgain -= 2;
                    exDrv.SetBCGain(bdgain);
                }
            }
        }

        /// <summary>
        /// Here the colour-ex driver is tried first and then the colour driver; either receives the
        /// focus position without clamping.
        /// </summary>
        public void SetBDFocusPos(int focuspos)
        {
            USColorExDriver exdrv = USManager.GetCurrentDriver() as USColorExDriver;
            if (exdrv != null)
            {
                exdrv.SetBDFocusPos(focuspos);
            }
            USColorDriver colordrv = USManager.GetCurrentDriver() as USColorDriver;
            if (colordrv != null)
            {
                colordrv.SetBDFocusPos(focuspos);
            }
        }

        /// <summary>
        /// Same order and behaviour as SetBDFocusPos, applied to the colour-box focus.
        /// </summary>
        public void SetBCFocusPos(int focuspos)
        {
            USColorExDriver exdrv = USManager.GetCurrentDriver() as USColorExDriver;
            if (exdrv != null)
            {
                exdrv.SetBCFocusPos(focuspos);
            }
            USColorDriver colordrv = USManager.GetCurrentDriver() as USColorDriver;
            if (colordrv != null)
            {
                colordrv.SetBCFocusPos(focuspos);
            }
        }

        /// <summary>
        /// Only a USEnhanceDriver receives the compound setting; for any other driver, or none, the
        /// call has no effect.
        /// </summary>
        public void SetCompound(bool compound)
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                if(drv!=null)
                    drv.SetCompound(compound);
            }
        }

        /// <summary>
        /// Returns the enhance driver's focus position, or 0 when no enhance driver is current.
        /// </summary>
        public int GetFocusPos()
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return (drv.GetFocusPos());
            }
            return 0;
        }

        /// <summary>
        /// Clamps to 0..3 before sending, so -1 becomes 0 and 5 becomes 3; nothing is sent without
        /// an enhance driver.
        /// </summary>
        public void SetFocusPos(int focuspos)
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                if(focuspos <0)
                {
                    focuspos = 0;
                }
                if(focuspos >=4)
                {
                    focuspos = 3;
                }
                if(drv!=null)
                    drv.SetFocusPos(focuspos);
            }
        }

        /// <summary>
        /// Cycles the focus 0, 1, 2, 3 and back to 0; a driver value already above 3 also restarts
        /// at 0 after the increment.
        /// </summary>
        public void ChangeFocus()
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                int focuspos = drv.GetFocusPos();
                focuspos++;
                if(focuspos >3)
                {
                    focuspos = 0;
                }
                if(drv!=null)
                    drv.SetFocusPos(focuspos);
            }
        }

        /// <summary>
        /// Colour-ex first, then colour; the BD dynamic range is passed without the 40..110 clamp
        /// that SetDynamicRange applies.
        /// </summary>
        public void SetBDDynamicRange(int bddr) {
            USColorExDriver exdrv = USManager.GetCurrentDriver() as USColorExDriver;
            if (exdrv != null)
            {
                exdrv.SetBDDynamicRange(bddr);
            }
            USColorDriver colordrv = USManager.GetCurrentDriver() as USColorDriver;
            if (colordrv != null)
            {
                colordrv.SetBDDynamicRange(bddr);
            }
        }

        public int GetDynamicRange()
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return (drv.GetDynamicRange());
            }
            return 0;
        }

        /// <summary>
        /// Clamps to 40..110, so 30 becomes 40 and 120 becomes 110.
        /// </summary>
        public void SetDynamicRange(int dr)
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                if(drv!=null)
                {
                    int newDR = dr;
                    if(newDR <=40)
                    {
                        newDR = 40;
                    }
                    if(newDR >=110)
                    {
                        newDR = 110;
                    }
                    drv.SetDynamicRange(newDR);
                }
            }
        }

        /// <summary>
        /// Adds 10 and wraps anything past 110 back to 40: 100 gives 110, 110 gives 120 and then
        /// 40, and 105 gives 115 and then 40. There is no lower clamp, so a driver value of 20
        /// becomes 30.
        /// </summary>
        public void ChangeDynamic()
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                int dr = drv.GetDynamicRange();
                dr+= 10;
                if (dr > 110)
                {
                    dr = 40;
                }
                drv.SetDynamicRange(dr);
            }
       
        }

        /// <summary>
        /// True for any USEnhanceDriver; a null driver gives false because the `as` cast yields
        /// null.
        /// </summary>
        public bool IsDynamicAvailable()
        {
            USDriver drv = USManager.GetCurrentDriver();
            if(drv as USEnhanceDriver!= null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns eight entries. Without an enhance driver each is 127; with one, entry i
        /// comes from GetVGain(i) and is cast to byte, which in the default unchecked context keeps
        /// only the low eight bits.
        /// </summary>
        public List<byte> GetVGains()
        {
            List<byte> gains = new List<byte>();
            for(int i=0;i<8;i++)
            {
                gains.Add(127);
            }
            USEnhanceDriver enhanceDrv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(enhanceDrv!= null)
            {
                for(int i=0;i<gains.Count;i++)
                {
                    gains[i] = (byte)enhanceDrv.GetVGain(i);
                }
            }
            return gains;
        }

        /// <summary>
        /// Rebuilds all eight gains on each call; an index outside 0..7 makes the list indexer
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public byte GetVGain(int index)
        {
            return GetVGains()[index];
        }

        /// <summary>
        /// When the driver reports harmonic as unavailable, harmonic is switched off whatever the
        /// argument says.
        /// </summary>
        public void SetHarmonic(bool newHarmonic)
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                if(drv.isHarmonicAvailable())
                {
                    drv.SetHarmonic(newHarmonic);
                }
                else
                {
                    drv.SetHarmonic(false);
                }
            }
        }

        /// <summary>
        /// Flips the harmonic state. The direct cast throws InvalidCastException for a driver that
        /// is not a USEnhanceDriver; that and any error from the driver are caught and logged. A
        /// null driver casts to null and is skipped.
        /// </summary>
        public void ChangeHarmonic()
        {
            try
            {
                USEnhanceDriver drv = (USEnhanceDriver)USManager.GetCurrentDriver();
                if (drv != null)
                {
                    Boolean harmonic = false;
                    if (drv.GetHarmonic())
                    {
                        harmonic = false;
                        drv.SetHarmonic(harmonic);
                    }
                    else
                        {
                        harmonic = true;
                        drv.SetHarmonic(harmonic);
                    }
                }
            }
            catch(Exception e)
            {
                USLog.LogInfo(e.ToString());
            }
        }



            /// <summary>
            /// Returns the driver's gain, or 0 when no driver is current.
            /// </summary>
            public int GetGain()
        {
            USDriver drv = USManager.GetCurrentDriver();
            if(drv != null)
            {
                return (drv.GetGain());
            }
            return 0;
        }

        /// <summary>
        /// Gains below 30 are logged and dropped before reaching the driver; 30 and above are
        /// forwarded unchanged.
        /// </summary>
        public void SetGain(int newgain)
        {
            if(newgain <30) {
                USLog.LogInfo("增益设置过小："+newgain);
                return;
            }
             USDriver drv = USManager.GetCurrentDriver();
            if(drv != null)
            {
                drv.SetGain(newgain);
            }
        }

        /// <summary>
        /// Steps through the driver and returns the gain read back afterwards, so the caller sees
        /// any limit the driver applied; returns 0 when no driver is current.
        /// </summary>
        public int IncGain()
        {
            USDriver drv = USManager.GetCurrentDriver();
            if(drv != null)
            {
                drv.IncGain();
                return (drv.GetGain());
            }
            return 0;
        }

        /// <summary>
        /// Same as IncGain in the downward direction, again returning the gain read back from the
        /// driver.
        /// </summary>
        public int DecGain()
        {
            USDriver drv = USManager.GetCurrentDriver();
            if(drv != null)
            {
                drv.DecGain();
                return (drv.GetGain());
            }
            return 0;
        }

        public void ToggleLive()
        {
            USDriver drv = USManager.GetInstance().GetCurrentDriver();
            if (drv != null)
            {
                drv.ToggleLive();
            }
        }

        /// <summary>
        /// Flips the PA state on the four driver types that expose it, but only when the probe's
        /// own current probe reports buildInPAFunction. The driver and its theProbe are used
        /// without null checks, so a connected driver is required. The type tests run in order and
        /// the first match wins; other driver types are left unchanged.
        /// </summary>
        public void TogglePA()
        {
            USDriver tmpDrv = USManager.GetCurrentDriver();
            if(tmpDrv.theProbe.GetCurrentProbe().buildInPAFunction())
            {
                if(tmpDrv is USPAColorExDriver )
                {
                    USPAColorExDriver tmpdrv =(USPAColorExDriver)tmpDrv;
                    bool enable = tmpdrv.IsPAEnable();
                    tmpdrv.enablePA(!enable);
                }
                else if(tmpDrv is USDTPAColorExDriver)
                {
                    USDTPAColorExDriver tmpdrv = (USDTPAColorExDriver)tmpDrv;
                    Boolean enable = tmpdrv.IsPAEnabled();
                    tmpdrv.enablePA(!enable);
                }else if (tmpDrv is USUsbXDriver)
                {
                    USUsbXDriver tmpdrv = (USUsbXDriver)tmpDrv;
                    bool enable = tmpdrv.isPAEnable();
                    tmpdrv.enablePA(!enable);
                }else if(tmpDrv is USUsbPADriver)
                {
                    USUsbPADriver tmpdrv = (USUsbPADriver)tmpDrv;
                    bool enable =  tmpdrv.isPAEnable();
                    tmpdrv.enablePA(!enable); 
                }
            }

           
        }
        /// <summary>
        /// Returns the line number in the calling method: StackTrace(1, true) skips this frame, so
        /// frame 0 is the caller. GetFileLineNumber yields 0 when no symbol information is
        /// available.
        /// </summary>
        public static int GetLineNum()
        {
            var t = new System.Diagnostics.StackTrace(1, true);
            return t.GetFrame(0).GetFileLineNumber();
        }
        /// <summary>
        /// Sets the PA state to the given value instead of toggling it, and returns early when
        /// there is no driver or the driver has no probe.
        /// </summary>
        public  void EnablePA(bool enablepa)
        {
            USDriver tmpDrv = USManager.GetCurrentDriver();
            if (tmpDrv == null || tmpDrv.theProbe == null)
            {
                return;
            }
            // With built-in PA, all four driver types can be switched; without it, only
            // USUsbXDriver and USDTPAColorExDriver are, tested in that order.
            if (tmpDrv.theProbe.GetCurrentProbe().buildInPAFunction())
            {
                if (tmpDrv is USPAColorExDriver)
                {
                    USPAColorExDriver tmpdrv = (USPAColorExDriver)tmpDrv;
                    tmpdrv.enablePA(enablepa);
                }
                else if (tmpDrv is USDTPAColorExDriver)
                {
                    USDTPAColorExDriver tmpdrv = (USDTPAColorExDriver)tmpDrv;
                    tmpdrv.enablePA(enablepa);
                }
                else if ( tmpDrv is USUsbXDriver)
                {
                    USUsbXDriver tmpdrv = (USUsbXDriver)tmpDrv;
                    tmpdrv.enablePA(enablepa);
                }
                else if( tmpDrv is USUsbPADriver)
                {
                    USUsbPADriver tmpdrv = (USUsbPADriver)tmpDrv;
                    tmpdrv.enablePA(enablepa);
                }
            }
            else
            {
               
                // Without built-in PA, the USB-PA and PA colour-ex driver types are left
                // unchanged.
                if (tmpDrv is USUsbXDriver)
                {
                    USUsbXDriver tmpdrv = (USUsbXDriver)tmpDrv;
                    tmpdrv.enablePA(enablepa);
                }
                else if (tmpDrv is USDTPAColorExDriver)
                {
                    USDTPAColorExDriver tmpdrv = (USDTPAColorExDriver)tmpDrv;
                    tmpdrv.enablePA(enablepa);
                }
            }
        }

        /// <summary>
        /// Cycles the Doppler sample volume. The current probe is dereferenced without a check. For
        /// a colour-ex probe the index advances modulo the driver's level count. Otherwise a colour
        /// driver in M_PW mode steps the volume 64, 128, 255 and back to 64, any other value
        /// restarts at 64, and the start point is resent unchanged.
        /// </summary>
        public void ChangeExBDVolumeIndex()
        {
            if (USManager.GetCurrentProbe().IsColorExProbe())
            {
                USColorExDriver exDrv = USManager.GetCurrentDriver() as USColorExDriver;
                if (exDrv != null)
                {
                    int bdVolumeIndex = exDrv.GetBDVolumeIndex();
                    // With 3 levels, index 2 becomes (1 + 2) % 3 = 0; a level count of zero would
                    // make the modulo throw DivideByZeroException.
                    bdVolumeIndex = (1 + bdVolumeIndex) % exDrv.GetBDVolumeLeves();
                    exDrv.SetBDVolumeIndex(bdVolumeIndex);
                }
            }else { 
                
                USColorDriver colDrv = USManager.GetCurrentDriver() as USColorDriver;
                if(colDrv!= null)
                {
                    ProbeMode mode = colDrv.GetMode() ;
            
                    if(mode == ProbeMode.M_PW)
                    {
                        int volumn = colDrv.GetBDVolume();
                        int startPoint = colDrv.GetBDStartPoint();
                        // Only the exact values 64 and 128 advance; every other volume, including
                        // 255, restarts at 64.
                        if (volumn == 64)
                        {
                            volumn = 128;
                        }
                        else if (volumn == 128)
                        {
                            volumn = 255;
                        }
                        else
                        {
                            volumn = 64;
                        }
                        colDrv.SetBDSample(startPoint, volumn);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards only to a colour-ex driver; other drivers ignore the call.
        /// </summary>
        public void SetBDPRFIndex(int bdprf) {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    drv.SetBDPRFIndex(bdprf);
            }
        }

        /// <summary>
        /// Returns 0 unless the current driver is a colour-ex driver.
        /// </summary>
        public int GetBDPRFIndex()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return (drv.GetBDPRFIndex());
            }
            return 0;
        }

        /// <summary>
        /// False for a null or non-enhance driver, since `is` fails on null; otherwise it mirrors
        /// the driver's isHarmonicAvailable.
        /// </summary>
        public bool HarmonicAvailable()
        {
            Boolean isAvailable = false;
            USProbe probe = USManager.GetCurrentProbe();
            USDriver drv = USManager.GetCurrentDriver();
            if (!(drv is USEnhanceDriver))
            {
                return false;
            }
            USEnhanceDriver enHDrv = (USEnhanceDriver)drv;
            if (enHDrv != null)
            {
                if (!enHDrv.isHarmonicAvailable())
                {
                    return false;
                }

        }

            return true;
        }

        /// <summary>
        /// Advances the BD PRF index modulo the probe's level count, so index 4 with 5 levels gives
        /// 0. Both a colour-ex driver and a colour-ex probe are needed, and the level count must be
        /// above zero for the modulo.
        /// </summary>
        public void ChangeBDPRF()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
                if(probe != null)
                {
                    int bdprf = (drv.GetBDPRFIndex() + 1) % probe.GetBDPRFLevel();
                    int level = probe.GetBDPRFLevel();
                    drv.SetBDPRFIndex(bdprf);
                }
            }
        }

        /// <summary>
        /// Steps the Doppler angle by 5 on the driver and, separately, on the cached BdAngle. The
        /// current probe is dereferenced without a check. On a colour-ex driver, 42 gives 45 and
        /// anything at or above 85 wraps to -85. On a colour driver 5 is added first and 90 or more
        /// wraps, so 87 becomes 85, then 90, then -85.
        /// </summary>
        public void ChangeBDAngle()
        {
            int angle ;
            if (USManager.GetCurrentProbe().IsColorExProbe())
            {
                USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
                if (drv != null)
                {
                    int angle0 = drv.GetBDAngle();
                    // Integer division truncates toward zero, so 42 becomes 40 and -7 becomes -5
                    // before the step.
                    angle0 = (angle0 / 5) * 5;
                    if (angle0 < 85)
                    {
                        angle0 = angle0 + 5;

                    }
                    else
                    {
                        angle0 = -85;
                    }
                    drv.SetBDAngle(angle0);
                }
            } else
            {
                USColorDriver drv = USManager.GetCurrentDriver() as USColorDriver;
                if (drv != null)
                {
                    int angle0 = drv.GetBDAngle();
                    angle0 = (angle0 / 5) * 5;
                    angle0 = angle0 + 5;
                    if (angle0 >= 90)
                    {
                        angle0 = -85;

                    }
                    drv.SetBDAngle(angle0);
                }
            }

            // The cached BdAngle is advanced on its own using the same rule, starting from its
            // last stored value rather than from the driver's angle. It is then copied into
            // EVRELIOManager.
            angle = this.BdAngle;
            angle = angle / 5 * 5;
            angle = angle + 5;
            if (angle >= 90)
            {
                angle = -85;

            }
            this.BdAngle = angle;
            EVRELIOManager.GetInstance().BdAngle = this.BdAngle;

            
        }

        /// <summary>
        /// A USDTColorExDriver takes the index directly; otherwise a USUsbXDriver switches
        /// transducer, and any other driver ignores the call.
        /// </summary>
        public void setTransducerIndex(int transducerIndex) {
            USDTColorExDriver drv = USManager.GetCurrentDriver() as USDTColorExDriver;
            if(drv != null)
            {
                drv.setTransducerIndex(transducerIndex);
            }
            else
            {
               USUsbXDriver usbDriver = USManager.GetCurrentDriver() as USUsbXDriver;
               if(usbDriver != null)
               {
                    usbDriver.SwitchTransducer(transducerIndex);
               }
            }
            return;
        }

        /// <summary>
        /// Cycles 0 to 4 and back to 0 through GetEnhanceLevel and SetEnhanceLevel, so the clamp in
        /// SetEnhanceLevel also applies. Without an enhance driver, GetEnhanceLevel returns 0 and
        /// the set has no effect.
        /// </summary>
        public void ChangeEnhanceLevel()
        {
            int enhanceLevel =GetEnhanceLevel();
            enhanceLevel +=1;
            if(enhanceLevel >4)
            {
                enhanceLevel = 0;
            }
            SetEnhanceLevel(enhanceLevel);
        }

        public int GetEnhanceLevel()
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return (drv.GetEnhanceLevel());
            }
            return 0;
        }

        /// <summary>
        /// Clamps to 0..4 before the driver is looked up, so 7 becomes 4.
        /// </summary>
        public void SetEnhanceLevel(int enhLevel)
        {
            if(enhLevel < 0)
            {
                enhLevel = 0;
            }
            if(enhLevel > 4)
            {
                enhLevel = 4;
            }
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                drv.SetEnhanceLevel(enhLevel);
            }
        }
        
        /// <summary>
        /// Returns false when no driver is current, otherwise the driver's own IsLive.
        /// </summary>
        public Boolean IsLive()
        {
            USDriver drv = USManager.GetCurrentDriver();
            if(drv == null )
            {
                return false;
            }else
            {
                return (drv.IsLive());
            }
        }

        /// <summary>
        /// Steps the zoom down with wraparound over four levels; any exception from the driver is
        /// caught and logged.
        /// </summary>
        public void ChangeZoom()
        {
            try
            {
                USDriver drv = USManager.GetInstance().GetCurrentDriver();
                if (drv != null)
                {
                    // 2 gives (2 - 1 + 4) % 4 = 1 and 0 gives 3. The +4 keeps the left operand
                    // non-negative, because C# % keeps the sign of the dividend.
                    int zoom = drv.GetZoom() - 1 + 4;
                    zoom = zoom % 4;
                    drv.SetZoom(zoom);
                }

            }
            catch (Exception e)
            {
                USLog.LogInfo(e.ToString());
            }
        }
        /// <summary>
        /// 获取当前成像频率的下标
        /// </summary>
        /// <returns></returns>
        public  int GetZoom()
        {
            // The driver is looked up twice; both the explicit null test and the ?. fallback yield
            // 0 without a driver.
            if(USManager.GetCurrentDriver()==null)
            {
                return 0;
            }
            return (USManager.GetCurrentDriver()?.GetZoom() ?? 0);
            
        }

        /// <summary>
        /// Clamps to 0..3, the same four levels ChangeZoom cycles through; a missing driver is
        /// skipped by the ?. call.
        /// </summary>
        public void SetZoom(int zoom)
        {
            if(zoom <0)
            {
                zoom = 0;
            }
            if(zoom >= 4)
            {
                zoom = 3;
            }
            USManager.GetCurrentDriver()?.SetZoom(zoom);
        }
        /// <summary>
        /// The BC and BD getters from here on share one pattern: colour-ex driver first, then
        /// colour driver, then 0. Each returns from the first match.
        /// </summary>
        public  int GetBCLineStart()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return (drv.GetBCLineStart() );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                    return (drv2.GetBCLineStart() );
            }
            return 0;
        }
        
        /// <summary>
        /// For a colour-ex driver the end line is kept within the probe's box-width limits,
        /// measured from the start line. Colour drivers return their end line unchanged, and 0 is
        /// returned without a colour driver.
        /// </summary>
        public int GetBCLineEnd()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if (drv != null)
            {
                int ret = drv.GetBCLineEnd();
                int start = drv.GetBCLineStart();
                USColorExProbe colorExProbe = drv.theColorProbe();
                if (colorExProbe != null)
                {
                    int minLineCount = colorExProbe.colorParameter.bcMinLineCount;
                    int maxLineCount = colorExProbe.colorParameter.bcMaxLineCount;
                    // With start 10, min 32 and max 128 lines, the allowed end is 41 to 137, so a
                    // driver value of 150 reads as 137 and 20 reads as 41. The max test runs
                    // first, so the min limit wins if the two overlap.
                    int maxEnd = (int)(start + maxLineCount - 1);
                    int minEnd = (int)(start + minLineCount - 1);
                    if (ret > maxEnd)
                    {
                        ret = maxEnd;
                    }
                    if (ret < minEnd)
                    {
                        ret = minEnd;
                    }
                }
                return ret;
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if (drv2 != null)
            {
                if (drv2 != null)
                    return (drv2.GetBCLineEnd());
            }
            return 0;
        }
        
        /// <summary>
        /// The driver's start point is cast to int; 0 without a colour driver.
        /// </summary>
        public  int GetBCStartPoint()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return((int)drv.GetBCStartPoint() );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                    return((int)drv2.GetBCStartPoint() );
            }
            return 0;
        }
        
        public  int GetBDStartPoint()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return((int)drv.GetBDStartPoint() );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                    return((int)drv2.GetBDStartPoint() );
            }
            return 0;
        }
        
        public  int GetBDLinePos()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null )
            {
                if(drv!=null)
                    return ((int)drv.GetBDLinePos() );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                    return ((int)drv2.GetBDLinePos() );
            }
            return 0;
        }
        
        /// <summary>
        /// Returns an index into the three volume sizes. A colour-ex driver reports its own index;
        /// for a colour driver, volume 64, 128 or 255 maps to 0, 1 or 2, and any other volume maps
        /// to 0.
        /// </summary>
        public  int GetBDVolumeIndex()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return ((int)drv.GetBDVolumeIndex() );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                {
                    drv2.GetBDStartPoint();
                    int[] indices = { 64, 128, 255 };
                    int volumn = drv2.GetBDVolume();
                    if(volumn==64)
                    {
                        return 0;
                    }else if(volumn==128)
                    {
                        return 1;
                    }else if(volumn==255)
                    {
                        return 2;
                    }
                    return  0;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// For a colour driver the index is clamped to 0..2 and turned into volume 64, 128 or 255,
        /// then resent with the current start point; 5 becomes 2 and gives 255. A colour-ex driver
        /// receives the index unclamped.
        /// </summary>
        public  void SetBDVolumeIndex(int volumeIndex)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    drv.SetBDVolumeIndex(volumeIndex );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                {
                    int start = drv2.GetBDStartPoint();
                    int[] indices = { 64, 128, 255 };
                    int volumderIndex = volumeIndex;
        
                    if(volumderIndex <=0)
                    {
                        volumderIndex = 0;
                    }
                    if(volumderIndex >=2)
                    {
                        volumderIndex = 2;
                    }
                    drv2.SetBDSample(start, indices[volumderIndex] );
                }
            }
        }
        
        /// <summary>
        /// Returns the result from the first matching driver type, or 0 when none matches.
        /// </summary>
        public  int SetBDLinePos(int linePos)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return (drv.SetBDLinePos(linePos ));
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                    return (drv2.SetBDLinePos(linePos ));
            }
            return 0;
        }
        
        /// <summary>
        /// Each matching colour driver type receives the angle without rounding or clamping.
        /// </summary>
        public  void SetBDAngle(int angle)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    drv.SetBDAngle(angle );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                    drv2.SetBDAngle(angle );
            }
            // The angle is cached and mirrored into EVRELIOManager even when no colour driver is
            // connected.
            this.BdAngle = angle;
            EVRELIOManager.GetInstance().BdAngle = this.BdAngle;
        }
        
        /// <summary>
        /// Returns the pair the driver reports. For a colour driver the new start is sent together
        /// with its current volume through SetBDSample. (-1, -1) means no colour driver is current.
        /// </summary>
        public (int,int) SetBDStartPoint(int startPos)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return (drv.SetBDStartPoint(startPos ));
            }
            USColorDriver drv2 =USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                {
                    int volumn = drv2.GetBDVolume();
                    return  (drv2.SetBDSample(startPos, volumn ));
                }
            }
            return  (-1 ,-1);
        }
        
        /// <summary>
        /// For a colour-ex driver the volume is limited to the probe's bcMinVolume..bcMaxVolume
        /// range; with limits 16..64, a driver value of 80 reads as 64. Colour drivers return the
        /// raw value.
        /// </summary>
        public  int GetBCVolume()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                int ret = drv.GetBCVolume();
                USColorExProbe colorExProbe = drv.theColorProbe();
                if (colorExProbe != null)
                {
                    int bcMinVolume = colorExProbe.colorParameter.bcMinVolume;
                    int bcMaxVolume = colorExProbe.colorParameter.bcMaxVolume;
                    if (ret > bcMaxVolume)
                    {
                        ret = bcMaxVolume;
                    }
                    if (ret < bcMinVolume)
                    {
                        ret = bcMinVolume;
                    }
                }
                return ret;
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                    return (drv2.GetBCVolume());
            }
            return 0;
        }
        
        public int GetBDVolume()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                if(drv!=null)
                    return (drv.GetBDVolume());
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                if(drv2!=null)
                    return (drv2.GetBDVolume());
            }
            return 0;
        }
        
        /// <summary>
        /// Applies a colour box given as floats and returns the box the driver accepted, truncated
        /// to int. Only one driver is used: colour-ex when available, otherwise colour. The sample
        /// range is sent as a start and a volume, so 20.7 to 80.2 sends start 20 and volume 59
        /// (59.5 truncated). Without a colour driver the inputs come back truncated.
        /// </summary>
        public  (int,int,int,int) SetColorRectangle(float lineStart,float lineEnd,float sampleStart,float sampleEnd,bool isMoving)
        {
           USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                    var  start = drv.SetBCLines((int)lineStart,(int)lineEnd ,false);
                    lineStart = start.Item1;
                    lineEnd = start.Item2;
                    float sampleVolume = sampleEnd - sampleStart;
                    // The pair the driver returns replaces sampleStart and sampleEnd, so the
                    // returned rectangle reflects any adjustment the driver made.
                    var  start2 = drv.SetBCSample((int)sampleStart, (int)sampleVolume ,false);
                    sampleStart = start2.Item1;
                    sampleEnd = start2.Item2;
            }
            else
            {
                USColorDriver drv2 =  USManager.GetCurrentDriver() as USColorDriver;
                if(drv2 != null)
                {
                    var result = drv2.SetBCLines((int)lineStart, (int)lineEnd);
                    lineStart = result.Item1;
                    lineEnd = result.Item2;
                    float sampleVolume = sampleEnd - sampleStart;

                    var result2 = drv2.SetBCSample((int)sampleStart, (int)sampleVolume);
                    sampleStart = result2.Item1;
                    sampleEnd = result2.Item2;
                }
            }
             return ((int)lineStart,(int)lineEnd,(int)sampleStart,(int)sampleEnd);
        }
        /// <summary>
        /// Does nothing when no driver is current; the same holds for SetPDI_Mode and SetPW_Mode.
        /// </summary>
        public  void SetColor_Mode()
        {
            USManager.GetInstance().GetCurrentDriver()?.SetMode(ProbeMode.M_COLOR);
        }

        public void SetDriverMode(ProbeMode newmode) {
            // The requested mode is stored in EVRELIOManager before the driver is touched. The driver
            // is dereferenced without a check, so this requires a connected driver.
            EVRELIOManager.CurrentDriverMode = newmode;
            USDriver drv = USManager.GetInstance().GetCurrentDriver();
            switch (newmode) {
                case ProbeMode.M_NONE:
                    drv.SetMode(ProbeMode.M_NONE);
                    break;
                // M_2D is sent to the driver as M_NONE, while EVRELIOManager keeps M_2D.
                case ProbeMode.M_2D:
                    drv.SetMode(ProbeMode.M_NONE);
                    break;
                case ProbeMode.M_COLOR:
                    drv.SetMode(ProbeMode.M_COLOR);
                    break;
                case ProbeMode.M_PDI:
                    drv.SetMode(ProbeMode.M_PDI);
                    break;

                case ProbeMode.M_PW:
                    drv.SetMode(ProbeMode.M_PW);
                    break;
                // Any other mode, such as M_PA_COLOR, is only recorded in EVRELIOManager and is not
                // forwarded to the driver.
                default:
                    break;
            }
        }
        
        public void SetPDI_Mode()
        {
            USManager.GetInstance().GetCurrentDriver()?.SetMode(ProbeMode.M_PDI);
        }
        
        public void SetPW_Mode()
        {
            USManager.GetInstance().GetCurrentDriver()?.SetMode(ProbeMode.M_PW);
        }

        public int LimitZoom(USDriver drv, int zoom = 0)
        {
            return zoom;
        }
        
        /// <summary>
        /// A colour-ex driver takes the index as given. A colour driver steers by angle: the index
        /// is clamped to 0..2 and mapped to -7, 0 or 7, so 1 gives 0 and 9 gives 7.
        /// </summary>
        public void SetBDSteerIndex(int steerindex)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as  USColorExDriver;
            if(drv != null)
            {
                drv.SetBDSteerIndex(steerindex );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                int[] angles = { -7, 0, 7 };
                int angleIndex = steerindex;
                if(steerindex <=0)
                {
                    angleIndex = 0;
                }else if(steerindex >=2)
                {
                    angleIndex = 2;
                }
                drv2.SetBDSteer(angles[angleIndex] );
            }
        }
        
        /// <summary>
        /// The colour-ex driver gets the start point before the volume index; the colour driver
        /// gets both arguments in one SetBDSample call.
        /// </summary>
        public void SetBDSample(int bdstartpoint,int bdvolumeindex)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                drv.SetBDStartPoint(bdstartpoint );
                drv.SetBDVolumeIndex(bdvolumeindex );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                drv2.SetBDSample(bdstartpoint, bdvolumeindex );
            }
        }
        
        /// <summary>
        /// Moves the Doppler gate to a new steer while keeping it over the same spot. For a
        /// colour-ex driver, the gate centre (linePos, startPoint + volume/2) is mapped out of the
        /// current angle with SteerDscMap and into the next with SteerReDSCMap. It is then rounded,
        /// and half the volume is taken off Y to give the new start. The colour-driver block below
        /// also runs whenever that cast succeeds.
        /// </summary>
        public void SetPwexSteer(int steerIndex,int nextSteerIndex)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
                if(probe != null)
                {
                    int nextSteerAngle = probe.GetBDSteer(nextSteerIndex);
                    int steerAngle = drv.getBDSteer();
                    int startPoint = drv.GetBDStartPoint();
                    int volumn = drv.GetBDVolumeInBScan();
                    int linePos = drv.GetBDLinePos();
                    int lineCount = probe.LineCount();
                    int sampCount = probe.SampleCount();
                    USPoint dscPointSrc = new USPoint((float)linePos, (float)(startPoint + volumn / 2.0));
                    USPoint tmpPoint = USDSCor.GetInstance().SteerDscMap(dscPointSrc, steerAngle);
                    USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmpPoint, nextSteerAngle);
                    int pointFinalX = (int)(currPoint.X + 0.5);
                    int pointFinalY = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                    // X is clamped to 0..lineCount-1 and Y so the gate fits. With lineCount 128,
                    // sampCount 512, volume 32 and mapped centre (130.4, 505), X 130 becomes 127,
                    // and Y = (int)(505 - 16 + 0.5) = 489; since 489 + 32 >= 512, Y is pulled to
                    // 480.
                    if (pointFinalX < 0)
                    {
                        pointFinalX = 0;
                    }
                    else if (pointFinalX >= lineCount)
                    {
                        pointFinalX = lineCount - 1;
                    }
                    if (pointFinalY < 0)
                    {
                        pointFinalY = 0;
                    }
                    else if (pointFinalY + volumn >= sampCount)
                    {
                        pointFinalY = sampCount - volumn;
                    }
                    // The steer index is set before the start point and line position that were
                    // computed for it.
                    drv.SetBDSteerIndex(nextSteerIndex);
                    drv.SetBDStartPoint(pointFinalY);
                    drv.SetBDLinePos(pointFinalX);
                }
                }
                USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
                if(drv2 != null)
                {
                    // For a colour driver the steer values are angles and nextSteerIndex is
                    // overwritten: the passed steerIndex maps 0 to -7 and -7 to 7, and anything
                    // else goes to 0.
                    if (steerIndex == 0)
                {
                    nextSteerIndex = -7;
                }
                else if (steerIndex == -7)
                {
                    nextSteerIndex = 7;
                }
                else
                {
                    nextSteerIndex = 0;
                }
                int linePos = drv2.GetBDLinePos();
                int startPoint = drv2.GetBDStartPoint();
                int volumn = drv2.GetBDVolumeInSample();
                // The centre uses integer division volume / 2 and the new position is not clamped
                // on this path; the volume resent is GetBDVolume, not the in-sample value used for
                // the centre.
                USPoint dscPointSrc = new USPoint((int)linePos, (int)(startPoint + volumn / 2));
                USPoint tmp = USDSCor.GetInstance().SteerDscMap(dscPointSrc, steerIndex);
                USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmp, nextSteerIndex);
                int pointFinalX = (int)(currPoint.X + 0.5);
                int pointFinalY = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                int volumnInSample = drv2.GetBDVolume();
                drv2.SetBDSteer((int)(nextSteerIndex));
                drv2.SetBDLinePos((int)(pointFinalX));
                drv2.SetBDSample(pointFinalY, volumnInSample);
            }
        }
        
        /// <summary>
        /// Advances the Doppler steer by one step. On a colour-ex driver the index rises modulo the
        /// driver's level count, and the gate is remapped and clamped as in SetPwexSteer. On a
        /// colour driver the current angle is read and cycled 0, -7, 7, 0 with the same unclamped
        /// remap.
        /// </summary>
        public void ChangePwexSteer()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                // With 3 levels, index 2 gives 0; a level count of zero would make the modulo
                // throw.
                int bdSteerIndex = (drv.getBDSteerIndex() + 1) % drv.getBDSteerLevels();
                USColorExProbe probe = USManager.GetCurrentProbe()as USColorExProbe;
                if(probe != null)
                {
                    int nextSteerAngle = probe.GetBDSteer(bdSteerIndex);
                    int steerAngle = drv.getBDSteer();
                    int startPoint = drv.GetBDStartPoint();
                    int volumn = drv.GetBDVolumeInBScan();
                    int linePos = drv.GetBDLinePos();
                    int lineCount = probe.LineCount();
                    int sampCount = probe.SampleCount();
                    USPoint dscPointSrc = new USPoint((float)linePos, (float)(startPoint + volumn / 2.0));
                    USPoint tmpPoint = USDSCor.GetInstance().SteerDscMap(dscPointSrc, steerAngle);
                    USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmpPoint, nextSteerAngle);
                    int pointFinalX = (int)(currPoint.X + 0.5);
                    int pointFinalY = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                    if (pointFinalX < 0)
                    {
                        pointFinalX = 0;
                    }
                    else if (pointFinalX >= lineCount)
                    {
                        pointFinalX = lineCount - 1;
                    }
                    if (pointFinalY < 0)
                    {
                        pointFinalY = 0;
                    }
                    else if (pointFinalY + volumn >= sampCount)
                    {
                        pointFinalY = sampCount - volumn;
                    }
                    drv.SetBDSteerIndex(bdSteerIndex);
                    drv.SetBDStartPoint(pointFinalY);
                    drv.SetBDLinePos(pointFinalX);
                }
                }
                USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
                if(drv2 != null)
                {
                    // Despite the variable names, this is the driver's current angle, and
                    // steerIndex below becomes the next angle.
                    int nextSteerIndex = drv2.GetBDSteer();
                int steerIndex = nextSteerIndex;
                if (nextSteerIndex == 0)
                {
                    steerIndex = -7;
                }
                else if (nextSteerIndex == -7)
                {
                    steerIndex = 7;
                }
                else
                {
                    steerIndex = 0;
                }
                int linePos = drv2.GetBDLinePos();
                int startPoint = drv2.GetBDStartPoint();
                int volumn = drv2.GetBDVolumeInSample();
                USPoint dscPointSrc = new USPoint((int)linePos, (int)(startPoint + volumn / 2));
                USPoint tmp = USDSCor.GetInstance().SteerDscMap(dscPointSrc, nextSteerIndex);
                USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmp, steerIndex);
                int pointFinalX = (int)(currPoint.X + 0.5);
                int pointFinalY = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                int volumnInSample = drv2.GetBDVolume();
                drv2.SetBDSteer((int)steerIndex);
                drv2.SetBDLinePos((int)(pointFinalX));
                drv2.SetBDSample(pointFinalY, volumnInSample);
            }
        }

        /// <summary>
        /// Same index-to-angle mapping as SetBDSteerIndex, applied to the colour-box steer; the
        /// colour-ex driver takes the index unchanged.
        /// </summary>
        public void SetBCSteerIndex(int steerIndex)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                drv.SetBCSteerIndex(steerIndex );
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                int[] angles = { -7, 0, 7 };
                int angleIndex = steerIndex;
                if(steerIndex <=0)
                {
                    angleIndex = 0;
                }else if(steerIndex >=2)
                {
                    angleIndex = 2;
                }
                drv2.SetBCSteer(angles[angleIndex] );
            }
        }
        
        /// <summary>
        /// A colour-ex driver reports its steer index; a colour driver returns GetBCSteer as it is.
        /// </summary>
        public int GetBCSteerIndex()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                return drv.GetBCSteerIndex();
            }
            USColorDriver drv2 = USManager.GetCurrentDriver() as USColorDriver;
            if(drv2 != null)
            {
                return (drv2.GetBCSteer() );
            }
            return 0;
        }
        
        /// <summary>
        /// Same gate remap and clamp as the colour-ex path of SetPwexSteer. The current angle comes
        /// from the driver, so the steerIndex argument is not read. lineCount and sampCount come
        /// from the base probe reference.
        /// </summary>
        internal  void ChangePWexSteer(int steerIndex,int nextSteerIndex)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                USProbe probe = USManager.GetCurrentProbe();
                USColorExProbe colorExProbe = probe as USColorExProbe;
                if(colorExProbe != null)
                {
                    int nextSteerAngle = colorExProbe.GetBDSteer(nextSteerIndex);
                    int steerAngle = drv.getBDSteer();
                    int startPoint = drv.GetBDStartPoint();
                    int volumn = drv.GetBDVolumeInBScan();
                    int linePos = drv.GetBDLinePos();
                    int lineCount = probe.LineCount();
                    int sampCount = probe.SampleCount();
                    USPoint dscPointSrc = new USPoint((float)linePos, (float)(startPoint + volumn / 2.0));
                    USPoint tmpPoint = USDSCor.GetInstance().SteerDscMap(dscPointSrc, steerAngle);
                    USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmpPoint, nextSteerAngle);
                    int pointFinalX = (int)(currPoint.X + 0.5);
                    int pointFinalY = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                    if (pointFinalX < 0)
                    {
                        pointFinalX = 0;
                    }
                    else if (pointFinalX >= lineCount)
                    {
                        pointFinalX = lineCount - 1;
                    }
                    if (pointFinalY < 0)
                    {
                        pointFinalY = 0;
                    }
                    else if (pointFinalY + volumn >= sampCount)
                    {
                        pointFinalY = sampCount - volumn;
                    }
                    drv.SetBDSteerIndex(nextSteerIndex);
                    drv.SetBDStartPoint(pointFinalY);
                    drv.SetBDLinePos(pointFinalX);
                }
                }
        }
        
        /// <summary>
        /// Shifts the colour box for a new steer while keeping its width. The new start is the
        /// mapped centre X minus half the width, rounded, and the end keeps the old span. Only the
        /// lines change; the sample start stays as it was.
        /// </summary>
        internal  void ChangeColorExSteer(int steerIndex,int nextSteerIndex)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                USProbe probe = USManager.GetCurrentProbe();
                USColorExProbe colorExProbe = probe as USColorExProbe;
                if(colorExProbe != null)
                {
                    int nextSteerAngle = colorExProbe.GetBCSteer(nextSteerIndex);
                    int steerAngle = drv.GetBCSteer();
                    int startLine = drv.GetBCLineStart();
                    int endLine = drv.GetBCLineEnd();
                    int start = drv.GetBCStartPoint();
                    int volumn = drv.GetBCVolume();
                    int lineCount = probe.LineCount();
                    USPoint dscPointSrc = new USPoint((float)((startLine + endLine + 1) / 2.0), (float)(start + volumn / 2.0));
                    USPoint tmpPoint = USDSCor.GetInstance().SteerDscMap(dscPointSrc, steerAngle);
                    USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmpPoint, nextSteerAngle);
                    int startFinal = (int)(currPoint.X - (endLine - startLine + 1) / 2.0 + 0.5);
                    int endFinal = startFinal + (endLine - startLine);
                    if (startFinal < 0)
                    {
                        startFinal = 0;
                        endFinal = startFinal + (endLine - startLine);
                    }
                    // When the end passes lineCount - 1, the box is shifted left by the same
                    // amount and the width is kept.
                    if (endFinal >= lineCount)
                    {
                        endFinal = lineCount - 1;
                        startFinal = endFinal - (endLine - startLine);
                    }
                    drv.SetBCSteerIndex(nextSteerIndex);
                    drv.SetBCLines(startFinal, endFinal, false);
                }
        }
        }
        
        /// <summary>
        /// Cycles the steer for whichever part is active. The mode is read from
        /// USManager.CurrentMode, while the colour-ex branch tests the driver's own GetMode for
        /// M_PW. The current probe is dereferenced without a check.
        /// </summary>
        public  void ChangeColorexSteer()
        {
            ProbeMode curMode = USManager.CurrentMode;
            if(USManager.GetCurrentProbe().IsColorExProbe())
            {
                USColorExDriver Drv = USManager.GetCurrentDriver() as USColorExDriver;
                if(Drv!= null)
                {
                    if (Drv.GetMode() == ProbeMode.M_PW)
                    {
                        int bdSteerIndex = Drv.getBDSteerIndex();
                        int nbdSteerIndex = (bdSteerIndex + 1) % Drv.getBDSteerLevels();
                        ChangePWexSteer(bdSteerIndex, nbdSteerIndex);
                        // In M_PA_COLOR the colour-box steer index is set to the new Doppler
                        // index, so both move together.
                        if (curMode == ProbeMode.M_PA_COLOR)
                        {
                            int tmpIndex = Drv.getBDSteerIndex();
                            Drv.SetBCSteerIndex(tmpIndex);
                            int linePos = Drv.GetBDStartPoint();
                        }

                    }
                    else
                    {
                        int bcSteerIndex = Drv.GetBCSteerIndex();
                        int nbcSteerIndex = (bcSteerIndex + 1) % Drv.GetBCSteerLevels();
                        ChangeColorExSteer(bcSteerIndex, nbcSteerIndex);
                    }
                }
            }else if (USManager.GetCurrentProbe().IsColorProbe())
            {
                // Direct cast: a driver of another type throws InvalidCastException, while null
                // passes through to the check below.
                USColorDriver Drv = (USColorDriver)USManager.GetCurrentDriver();
                if(Drv != null)
                {
                    // The Doppler angle cycles 0, -7, 7, 0, and the gate is remapped as in
                    // SetPwexSteer's colour path, without clamping.
                    if(curMode == ProbeMode.M_PW || curMode == ProbeMode.M_PA_COLOR)
                    {
                        int bdSteer = Drv.GetBDSteer();
                        int steerIndex = bdSteer;
                        if (bdSteer == 0)
                        {
                            steerIndex = -7;
                        }
                        else if (bdSteer == -7)
                        {
                            steerIndex = 7;
                        }
                        else
                        {
                            steerIndex = 0;
                        }
                        int linePos = Drv.GetBDLinePos();
                        int startPoint = Drv.GetBDStartPoint();
                        int volumn = Drv.GetBDVolumeInSample();
                        USPoint dscPointSrc = new USPoint((int)linePos, (int)(startPoint + volumn / 2));
                        USPoint tmp = USDSCor.GetInstance().SteerDscMap(dscPointSrc, bdSteer);
                        USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmp, steerIndex);
                        int pointFinalX = (int)(currPoint.X + 0.5);
                        int pointFinalY = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                        int volumnInSample = Drv.GetBDVolume();
                        Drv.SetBDSteer((int)(steerIndex));
                        Drv.SetBDLinePos((int)(pointFinalX));
                        Drv.SetBDSample(pointFinalY, volumnInSample);
                    }
                    else
                    {
                        // The BC steer goes from 0 to -7 and from -7 to 7; any other value,
                        // including 7, keeps the initial 0. The new steer is set on the driver
                        // before the box is remapped.
                        int bcSteer = Drv.GetBCSteer();
                        int lstart = Drv.GetBCLineStart();
                        int lend = Drv.GetBCLineEnd();
                        int start = Drv.GetBCStartPoint();
                        int volumn = Drv.GetBCVolume();
                        int steerIndex = 0;
                        if (bcSteer == 0)
                        {
                            steerIndex = -7;
                        }
                        else if (bcSteer == -7)
                        {
                            steerIndex = 7;
                        }

                        Drv.SetBCSteer((int)(steerIndex));
                        USPoint dscPointSrc = new USPoint((lstart + lend) / 2f, start + volumn / 2f);
                        USPoint tmpPoint = USDSCor.GetInstance().SteerDscMap(dscPointSrc, bcSteer);
                        USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmpPoint, steerIndex);
                        int startFinal = (int)(currPoint.X - (lend - lstart) / 2.0 + 0.5);
                        int endFinal = (int)(currPoint.X + (lend - lstart) / 2.0 + 0.5);
                        int startSampFinal = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                        Drv.SetBCLines((int)(startFinal), (int)(endFinal));
                        Drv.SetBCSample((int)(startSampFinal), volumn);
                    }
                }
            }
        }
        /// <summary>
        /// Works like ChangeColorexSteer, but the colour-ex branch uses the given indices. For a
        /// colour probe both arguments are ignored, and the steer cycles from the driver's current
        /// angle.
        /// </summary>
        public  void SetColorexSteerIndex(int steerIndex,int nextSteerIndex)
        {
            ProbeMode curMode = USManager.CurrentMode;
            if(USManager.GetCurrentProbe().IsColorExProbe())
            {
                USColorExDriver Drv = USManager.GetCurrentDriver() as USColorExDriver;
                if(Drv!= null)
                {
                    if (Drv.GetMode() == ProbeMode.M_PW)
                    {
                        ChangePWexSteer(steerIndex, nextSteerIndex);
                        if (curMode == ProbeMode.M_PA_COLOR)
                        {
                            int tmpIndex = Drv.getBDSteerIndex();
                            Drv.SetBCSteerIndex(tmpIndex);
                            int linePos = Drv.GetBDStartPoint();
                        }

                    }
                    else
                    {
                        ChangeColorExSteer(steerIndex, nextSteerIndex);
                    }
                }
            }else if (USManager.GetCurrentProbe().IsColorProbe())
            {
                USColorDriver Drv =(USColorDriver) USManager.GetCurrentDriver();
                if(Drv != null)
                {
                    if(curMode == ProbeMode.M_PW || curMode == ProbeMode.M_PA_COLOR)
                    {
                        int bdSteer = Drv.GetBDSteer();
                        int nextbdSteerIndex = bdSteer;
                        if (bdSteer == 0)
                        {
                            nextbdSteerIndex = -7;
                        }
                        else if (bdSteer == -7)
                        {
                            nextbdSteerIndex = 7;
                        }
                        else
                        {
                            nextbdSteerIndex = 0;
                        }
                        int linePos = Drv.GetBDLinePos();
                        int startPoint = Drv.GetBDStartPoint();
                        int volumn = Drv.GetBDVolumeInSample();
                        USPoint dscPointSrc = new USPoint((int)linePos, (int)(startPoint + volumn / 2));
                        USPoint tmp = USDSCor.GetInstance().SteerDscMap(dscPointSrc, bdSteer);
                        USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmp, nextbdSteerIndex);
                        int pointFinalX = (int)(currPoint.X + 0.5);
                        int pointFinalY = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                        int volumnInSample = Drv.GetBDVolume();
                        Drv.SetBDSteer((int)(nextbdSteerIndex));
                        Drv.SetBDLinePos((int)(pointFinalX));
                        Drv.SetBDSample(pointFinalY, volumnInSample);
                    }
                    else
                    {
                        int bcSteer = Drv.GetBCSteer();
                        int lstart = Drv.GetBCLineStart();
                        int lend = Drv.GetBCLineEnd();
                        int start = Drv.GetBCStartPoint();
                        int volumn = Drv.GetBCVolume();
                        int newsteerIndex = 0;
                        if (bcSteer == 0)
                        {
                            newsteerIndex = -7;
                        }
                        else if (bcSteer == -7)
                        {
                            newsteerIndex = 7;
                        }

                        Drv.SetBCSteer((int)(newsteerIndex));
                        USPoint dscPointSrc = new USPoint((lstart + lend) / 2f, start + volumn / 2f);
                        USPoint tmpPoint = USDSCor.GetInstance().SteerDscMap(dscPointSrc, bcSteer);
                        USPoint currPoint = USDSCor.GetInstance().SteerReDSCMap(tmpPoint, newsteerIndex);
                        int startFinal = (int)(currPoint.X - (lend - lstart) / 2.0 + 0.5);
                        int endFinal = (int)(currPoint.X + (lend - lstart) / 2.0 + 0.5);
                        int startSampFinal = (int)(currPoint.Y - volumn / 2.0 + 0.5);
                        Drv.SetBCLines((int)(startFinal), (int)(endFinal));
                        Drv.SetBCSample((int)(startSampFinal), volumn);
                    }
                }
            }
        }
        
        /// <summary>
        /// Colour-ex only; the index is passed without a range check.
        /// </summary>
        public void SetBCPRFIndex(int prf)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                drv.setBCPRFIndex(prf );
            }
        }
        
        public int GetBCPRFIndex()
        {
            USColorExDriver drv =USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                return (drv.GetBCPRFIndex() );
            }
            return 0;
        }
        
        /// <summary>
        /// Returns 0 unless both the driver and the probe are colour-ex.
        /// </summary>
        public  int GetBCPRFLevel()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
                if(probe != null)
                {
                    return (probe.GetBCPRFLevel() );
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Advances modulo the probe's level count, so 2 with 3 levels gives 0.
        /// </summary>
        public  void ChangeBCPRF()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
                if(probe != null)
                {
                    int prf = (drv.GetBCPRFIndex() + 1) % probe.GetBCPRFLevel();
                    drv.setBCPRFIndex(prf );
                }
            }
        }
        
        public int GetBCWFLevelCount()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                return (drv.GetBCWFLevels() );
            }
            return 0;
        }
        
        public int GetBCWFIndex()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                return (drv.GetBCWFIndex() );
            }
            return 0;
        }
        
        /// <summary>
        /// Clamps to 0..levels-1, so with 4 levels 7 becomes 3 and -2 becomes 0.
        /// </summary>
        public void SetBCWFIndex(int newPrf)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                int prf = newPrf;
                if(prf <=0)
                {
                    prf = 0;
                }
                if(prf >= (drv.GetBCWFLevels()-1) )
                {
                    prf = drv.GetBCWFLevels()-1;
                }
                drv.setBCWFIndex(prf );
            }
        }
        
        /// <summary>
        /// Cycles the WF index modulo the driver's level count; with 4 levels, 3 gives 0.
        /// </summary>
        public  void ChangeWF()
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                int wf =(drv.GetBCWFIndex() + 1) % drv.GetBCWFLevels();
                drv.setBCWFIndex(wf );
            }
        }
        
        /// <summary>
        /// Forwards the value and the index, in that order, to an enhance driver only.
        /// </summary>
        public  void SetVGain(int value,int index)
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                drv.SetVGain(value,index );
            }
        }
        
        /// <summary>
        /// Only recorded in EVRELIOManager; no driver call is made.
        /// </summary>
        public  void SetBMLineIndex(int lineIndex)
        {
            EVRELIOManager.BmLineIndex = lineIndex;
        }
        
        /// <summary>
        /// The level getters read the colour-ex probe's colorParameter and fall back to 1 when the
        /// current probe is not colour-ex.
        /// </summary>
        public  int GetBDPRFLevel()
        {
            int level = 1;
            USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
            if(probe != null)
            {
                level= probe.colorParameter.bdPRFLevel;
            }
            return level;
        }

        public int GetBCSteerLevel()
        {
            int level = 1;
            USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
            if (probe != null)
            {
                level = probe.colorParameter.bcSteerLevel;
            }
            return level;
        }
        
        public  int GetBDSteerLevel()
        {
            int level = 1;
            USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
            if(probe != null)
            {
                level= probe.colorParameter.bdSteerLevel;
            }
            return level;
        }

        /// <summary>
        /// The defaults 128, 32 and 64 in this getter and the two below apply when no colour-ex
        /// probe is current.
        /// </summary>
        public int GetBCMaxLineCount()
        {
            int level = 128;
            USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
            if(probe != null)
            {
                level = probe.colorParameter.bcMaxLineCount;
            }
            return level;
        }

        public int GetBCMinLineCount()
        {
            int level = 32;
            USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
            if (probe != null)
            {
                level = probe.colorParameter.bcMinLineCount;
            }
            return level;
            
        }

        public int GetBcMaxVolume()
        {
            int level = 64;
            USColorExProbe probe = USManager.GetCurrentProbe() as USColorExProbe;
            if (probe != null)
            {
                level = probe.colorParameter.bcMaxVolume;
            }
            return level;
        }

        /// <summary>
        /// Reads destTransducerIndex from a USDTColorExDriver; gives 0 for any other driver, or
        /// when an exception is caught and logged.
        /// </summary>
        public int GetTransducerIndex()
        {
            int index = 0;
            try
            {
                USDriver drv = USManager.GetCurrentDriver();
                USDTColorExDriver exDrv = USManager.GetCurrentDriver() as USDTColorExDriver;
                if (exDrv != null)
                {
                    index = exDrv.destTransducerIndex;
                }
            }catch(Exception e)
            {
                USLog.LogInfo("old gettransIndex,"+e.Message);
            }
            return index;
        }
        /// <summary>
        /// No null check, so a current driver is required; otherwise a NullReferenceException
        /// follows.
        /// </summary>
        public int GetZoomIndex()
        {
            return (USManager.GetCurrentDriver().GetZoom());
        }

        /// <summary>
        /// True for any USEnhanceDriver, and false for null or any other driver.
        /// </summary>
        public bool DenoiseAvailable()
        {
            USDriver drv = USManager.GetCurrentDriver();
            if(drv is USEnhanceDriver)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True whenever any driver is current.
        /// </summary>
        public bool DepthAvailable()
        {
            try{
                USDriver drv = USManager.GetCurrentDriver();
                if (drv != null)
                {
                    return true;
                }
            }catch(Exception e)
            {
                USLog.LogInfo(e.ToString());
            }
            return false ;
        }
        
        /// <summary>
        /// Same test as DenoiseAvidable's enhance check; the extra null test changes nothing, since
        /// `is` already fails on null.
        /// </summary>
        public bool FocusAvailable()
        {
          
            USDriver drv = USManager.GetCurrentDriver();
            if(drv != null && drv is USEnhanceDriver)
            {
                return true;
            }
            return false;
        }
        
         /// <summary>
         /// Checks the probe's own current probe. A colour-ex probe needs bdSteerLevel above 1; one
         /// with 1 or less returns false, because the USColorProbe test runs only when the
         /// colour-ex cast fails. Any other USColorProbe returns true.
         /// </summary>
         public bool BDSteerAvailable() {
            bool result = false;
                USProbe probe = USManager.GetCurrentProbe();
                if (probe != null)
                {
                    USProbe current = probe.GetCurrentProbe();
                    USColorExProbe colorExProbe = current as USColorExProbe;
                    if (colorExProbe != null)
                    {
                        if (colorExProbe.colorParameter.bdSteerLevel > 1)
                        {

                            return true;
                        }
                    }
                    else if (current is USColorProbe)
                    {
                        return true;
                    }
                }
            
            return result;
        }
        /// <summary>
        /// 是否支持彩色偏转
        /// </summary>
        /// <returns></returns>
        public bool BCSteerAvailable() {
            // Unlike BDSteerAvailable, a colour-ex probe with bcSteerLevel of 1 or less still
            // falls through to the USColorProbe test.
            bool result = false;
                USProbe probe = USManager.GetCurrentProbe();
                if (probe != null)
                {
                    USProbe current = probe.GetCurrentProbe();
                    USColorExProbe colorExProbe = current as USColorExProbe;
                    if (colorExProbe != null && colorExProbe.colorParameter.bcSteerLevel > 1)
                    {

                        return true;
                    }
                    else if (current is USColorProbe)
                    {
                        return true;
                    }
                }
            
            return result;
        }
        /// <summary>
        /// 是否支持焦群
        /// </summary>
        /// <returns></returns>
        public bool WFAvailable() {
            // The WF, BD volume, BD PRF and BC PRF checks all require a colour-ex probe whose
            // matching colorParameter level is above 1; no other probe type qualifies.
            bool result = false;
                USProbe probe = USManager.GetCurrentProbe();
                if (probe != null)
                {
                    USColorExProbe colorExProbe = probe.GetCurrentProbe() as USColorExProbe;
                    if (colorExProbe != null && colorExProbe.colorParameter.bcWFLevel > 1)
                    {

                        return true;
                    }
                }
            
            return result;
        }

        public bool BDVolumeAvailable() {
            bool result = false;
            
                USProbe probe = USManager.GetCurrentProbe();
                if (probe != null)
                {
                    USColorExProbe colorExProbe = probe.GetCurrentProbe() as USColorExProbe;
                    if (colorExProbe != null && colorExProbe.colorParameter.bdVolumeLevel > 1)
                    {

                        return true;
                    }
                }
            
            return result;
        }
        
        public  bool BDPRFAvailable() {
            bool result = false;
            
                USProbe probe = USManager.GetCurrentProbe();
                if (probe != null)
                {
                    USColorExProbe colorExProbe = probe.GetCurrentProbe() as USColorExProbe;
                    if (colorExProbe != null && colorExProbe.colorParameter.bdPRFLevel > 1)
                    {

                        return true;
                    }
                }
            
            return result;
        }
        
        public  bool BCPRFAvailable() {
            bool result = false;
            
                USProbe probe = USManager.GetCurrentProbe();
                if (probe != null)
                {
                    USColorExProbe colorExProbe = probe.GetCurrentProbe() as USColorExProbe;
                    if (colorExProbe != null && colorExProbe.colorParameter.bcPRFLevel > 1)
                    {

                        return true;
                    }
                }
            
            return result;
        }
        /// <summary>
        /// Both filter settings are passed only to a colour-ex driver.
        /// </summary>
        public  void SetBCDarkPassFilter(bool enable,int gate)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                drv.setBCDarkPassFilter(enable,gate );
            }
        }
        public  void SetBCSimplify(bool enable)
        {
            USColorExDriver drv = USManager.GetCurrentDriver() as USColorExDriver;
            if(drv != null)
            {
                drv.setBCSimplify(enable );
            }
        }
        /// <summary>
        /// Only an enhance driver receives the acoustical power; the value is passed unchanged.
        /// </summary>
        public void SetAcousticalPower(int acousticalPower)
        {
            USEnhanceDriver drv = USManager.GetCurrentDriver() as USEnhanceDriver;
            if(drv != null)
            {
                drv.setAcousticalPower(acousticalPower );
            }
        }
        /// <summary>
        /// Colour-ex probes report bcF0 and colour probes f0; null is returned when neither type
        /// matches or no probe is current.
        /// </summary>
        public  double? GetBCF0()
        {
            USColorExProbe colorExProbe = USManager.GetCurrentProbe() as USColorExProbe;
            if(colorExProbe != null)
            {
                return colorExProbe.colorParameter.bcF0 ;
            }
            
            USColorProbe colorprobe = USManager.GetCurrentProbe() as USColorProbe;
            if(colorprobe != null)
            {
                return (colorprobe.colorParameter.f0 );
            }
            return null;
        }
        
        /// <summary>
        /// Only colour-ex probes report bdF0; every other case returns null.
        /// </summary>
        public  double? GetBDF0()
        {
            USColorExProbe colorExProbe = USManager.GetCurrentProbe() as USColorExProbe;
            if(colorExProbe != null)
            {
                return (colorExProbe.colorParameter.bdF0 );
            }
            
            return null;
        }
        
        public  void SetBiopsyEnhance(bool biopsy,double angle,double position)
        {
            
        }
        
        public  void EnableMagRead(bool enable)
        {
            
        }

        public void SetMagCalibrationData(byte[] calibrationData) {
        }

        public NKMagCalibrationDataModel GetCalibrationDataFromDevice() {
            return null;
        }
        public bool MagReadState()
        {
            return false;
        }

        public void setImageUnit(List<int> transducerIndex)
        {
         
        }

        public void SetControlTransIndex(int index)
        {
            
        }
    }
}
