/*
 * Applies a JSON object of examination settings to the probe held by the EVRELIOManager singleton,
 * turning each key that is present into a setter call on its IOperateProbe. The current driver
 * mode is read once and chooses which colour (BC) or Doppler (BD) keys are read, in two passes
 * with a dark-pass filter reset between them. General imaging keys are applied afterwards in every
 * mode. Values go through Int32.Parse on the token's text, so a value that is not a plain integer
 * throws and stops the method, and any setters already called stay in effect.
 */
using System;
using Newtonsoft.Json.Linq;
using TorriLin.OldUSKit;
using USModels;

namespace TorriLin.Examination 
{
    public static class ExaminationSender
    {
        /// <summary>
        /// Re-fetched from the singleton on every access, so each setter call goes to whichever
        /// probe the manager holds at that moment, not one captured at the start.
        /// </summary>
        private static TorriLin.AbstractOperation.IOperateProbe OperateProbe 
        {
            get 
            {
                return TorriLin.OldUSKit.EVRELIOManager.GetInstance().OperateProbe;
            }
        }

        private static TorriLin.OldUSKit.EVRELIOManager USManager 
        {
            get 
            {
                return TorriLin.OldUSKit.EVRELIOManager.GetInstance();
            }
        }

        /// <summary>
        /// Settings are applied in a fixed order: mode-specific geometry first, then the dark-pass
        /// reset, mode-specific filters and PRF, then power, harmonic, dynamic range, enhance,
        /// focus, the eight V-gains, gain and zoom last. An absent key leaves that setting as the
        /// probe already has it, except for the dark-pass filter and the V-gains, which are reset.
        /// </summary>
        public static void ExaminationSetting(JObject settings) 
        {
            ProbeMode Mode = 0;
            
            // Any mode other than these three skips both mode blocks and only gets the dark-pass
            // reset and the general keys.
            Mode = USManager.CurrentDriverMode;
            if (Mode == ProbeMode.COLOR_DOPPLER)
            {

                if (settings.ContainsKey("COLOR_BC_GAIN"))
                {
                    int h_COLOR_BC_GAIN = Int32.Parse(settings["COLOR_BC_GAIN"].ToString());
                    OperateProbe.SetBCGain(h_COLOR_BC_GAIN);
                }
                // The colour rectangle needs all four keys, and if any one is missing none of them
                // is sent. The call takes the start point before the volume, which is the reverse
                // of the key order checked here.
                if (settings.ContainsKey("COLOR_BC_LINE_START") && settings.ContainsKey("COLOR_BC_LINE_END") && settings.ContainsKey("COLOR_BC_VOLUME") && settings.ContainsKey("COLOR_BC_START_POINT"))
                {
                    int h_COLOR_BC_LINE_START = Int32.Parse(settings["COLOR_BC_LINE_START"].ToString());
                    int h_COLOR_BC_LINE_END = Int32.Parse(settings["COLOR_BC_LINE_END"].ToString());
                    int h_COLOR_BC_VOLUME = Int32.Parse(settings["COLOR_BC_VOLUME"].ToString());
                    int h_COLOR_BC_START_POINT = Int32.Parse(settings["COLOR_BC_START_POINT"].ToString());
                    OperateProbe.SetColorRectangle(h_COLOR_BC_LINE_START, h_COLOR_BC_LINE_END, h_COLOR_BC_START_POINT, h_COLOR_BC_VOLUME, false);
                }
                if (settings.ContainsKey("COLOR_BC_STEER"))
                {
                    int h_COLOR_BC_STEER = Int32.Parse(settings["COLOR_BC_STEER"].ToString());
                    OperateProbe.SetBCSteerIndex(h_COLOR_BC_STEER);
                }
            }
            else if (Mode == ProbeMode.PW_DOPPLER || Mode == ProbeMode.CW_DOPPLER)
            {

                if (settings.ContainsKey("COLOR_BD_STEER_INDEX"))
                {
                    int h_COLOR_BD_STEER_INDEX = Int32.Parse(settings["COLOR_BD_STEER_INDEX"].ToString());
                    OperateProbe.SetBDSteerIndex(h_COLOR_BD_STEER_INDEX);
                }

                // With both keys present, start point and volume go in one SetBDSample call. The
                // second pass below sends COLOR_BD_START_POINT again on its own through
                // SetBDStartPoint, so a start point given without a volume still reaches the probe
                // there.
                if (settings.ContainsKey("COLOR_BD_START_POINT") && settings.ContainsKey("COLOR_BD_VOLUME"))
                {
                    int h_COLOR_BD_START_POINT = Int32.Parse(settings["COLOR_BD_START_POINT"].ToString());
                    int h_COLOR_BD_VOLUME = Int32.Parse(settings["COLOR_BD_VOLUME"].ToString());
                    OperateProbe.SetBDSample(h_COLOR_BD_START_POINT, h_COLOR_BD_VOLUME);
                }

                if (settings.ContainsKey("COLOR_BD_LINE_POS"))
                {
                    int h_COLOR_BD_LINE_POS = Int32.Parse(settings["COLOR_BD_LINE_POS"].ToString());
                    OperateProbe.SetBDLinePos(h_COLOR_BD_LINE_POS);
                }

                if (settings.ContainsKey("COLOR_BD_GAIN"))
                {
                    int h_COLOR_BD_GAIN = Int32.Parse(settings["COLOR_BD_GAIN"].ToString());
                    OperateProbe.SetBDGain(h_COLOR_BD_GAIN);
                }

                if (settings.ContainsKey("COLOR_BD_ANGLE"))
                {
                    int h_COLOR_BD_ANGLE = Int32.Parse(settings["COLOR_BD_ANGLE"].ToString());
                    OperateProbe.SetBDAngle(h_COLOR_BD_ANGLE);
                }

                if (settings.ContainsKey("COLOR_BD_DYNAMIC_RANGE"))
                {
                    int h_COLOR_BD_DYNAMIC_RANGE = Int32.Parse(settings["COLOR_BD_DYNAMIC_RANGE"].ToString());
                    OperateProbe.SetBDDynamicRange(h_COLOR_BD_DYNAMIC_RANGE);
                }

                if (settings.ContainsKey("COLOR_BD_FOCUS_POS"))
                {
                    int h_COLOR_BD_FOCUS_POS = Int32.Parse(settings["COLOR_BD_FOCUS_POS"].ToString());
                    OperateProbe.SetBDFocusPos(h_COLOR_BD_FOCUS_POS);
                }
            }

            // Turns the dark-pass filter off in every mode when the key is missing, so an earlier
            // exam's filter does not carry over. The colour pass below sets it again either way.
            if (settings != null && settings.ContainsKey("bc_darkPassFilter") == false)
            {
                OperateProbe.SetBCDarkPassFilter(false, -1);
            }

            if (Mode == ProbeMode.COLOR_DOPPLER)
            {
                // Only the integer 1 turns the filter on, and any other integer, such as 0 or 2,
                // turns it off. The filter is first switched on with gate -1, so it is on even
                // when no gate key is given.
                if (settings.ContainsKey("bc_darkPassFilter"))
                {
                    if (int.Parse(settings["bc_darkPassFilter"].ToString()) == 1)
                    {
                        OperateProbe.SetBCDarkPassFilter(true, -1);
                        if (settings.ContainsKey("bc_darkPassFilter_Gate"))
                        {
                            // Any exception in this block is swallowed, so a gate such as "abc"
                            // leaves the earlier (true, -1) call as the last one made.
                            try
                            {
                                int bbc_darkPassFilter_Gate = int.Parse(settings["bc_darkPassFilter_Gate"].ToString());
                                OperateProbe.SetBCDarkPassFilter(true, bbc_darkPassFilter_Gate);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        OperateProbe.SetBCDarkPassFilter(false, -1);
                    }
                }
                else
                {
                    OperateProbe.SetBCDarkPassFilter(false, -1);
                }


                if (settings.ContainsKey("bc_simplify"))
                {
                    if (int.Parse(settings["bc_simplify"].ToString()) == 1)
                    {
                        OperateProbe.SetBCSimplify(true);
                    }
                    else
                    {
                        OperateProbe.SetBCSimplify(false);
                    }
                }

                if (settings.ContainsKey("bc_PRF"))
                {
                    int h_bc_PRF = Int32.Parse(settings["bc_PRF"].ToString());
                    OperateProbe.SetBCPRFIndex(h_bc_PRF);
                }
                if (settings.ContainsKey("bc_WF"))
                {
                    int h_bc_WF = Int32.Parse(settings["bc_WF"].ToString());
                    OperateProbe.SetBCWFIndex(h_bc_WF);
                }
                // COLOR_BC_STEER in the first pass also calls SetBCSteerIndex, and when both keys
                // are present this call is made later.
                if (settings.ContainsKey("COLOR_BC_STEER_INDEX"))
                {
                    int h_COLOR_BC_STEER_INDEX = Int32.Parse(settings["COLOR_BC_STEER_INDEX"].ToString());
                    OperateProbe.SetBCSteerIndex(h_COLOR_BC_STEER_INDEX);
                }
            }
            else if (Mode == ProbeMode.PW_DOPPLER || Mode == ProbeMode.CW_DOPPLER)
            {
                // Steer, line position, angle, dynamic range and focus were already sent in the
                // first pass. They are sent again here, with bd_PRF in between, so each of these
                // setters can be called twice in one invocation.
                if (settings.ContainsKey("COLOR_BD_STEER_INDEX"))
                {
                    int h_COLOR_BD_STEER_INDEX = Int32.Parse(settings["COLOR_BD_STEER_INDEX"].ToString());
                    OperateProbe.SetBDSteerIndex(h_COLOR_BD_STEER_INDEX);
                }
                if (settings.ContainsKey("bd_PRF"))
                {
                    int h_bd_PRF = Int32.Parse(settings["bd_PRF"].ToString());
                    OperateProbe.SetBDPRFIndex(h_bd_PRF);
                }
                if (settings.ContainsKey("COLOR_BD_START_POINT"))
                {
                    int h_COLOR_BD_START_POINT = Int32.Parse(settings["COLOR_BD_START_POINT"].ToString());
                    OperateProbe.SetBDStartPoint(h_COLOR_BD_START_POINT);
                }
                if (settings.ContainsKey("COLOR_BD_LINE_POS"))
                {
                    int h_COLOR_BD_LINE_POS = Int32.Parse(settings["COLOR_BD_LINE_POS"].ToString());
                    OperateProbe.SetBDLinePos(h_COLOR_BD_LINE_POS);
                }
                if (settings.ContainsKey("COLOR_BD_ANGLE"))
                {
                    int h_COLOR_BD_ANGLE = Int32.Parse(settings["COLOR_BD_ANGLE"].ToString());
                    OperateProbe.SetBDAngle(h_COLOR_BD_ANGLE);
                }
                if (settings.ContainsKey("COLOR_BD_DYNAMIC_RANGE"))
                {
                    int h_COLOR_BD_DYNAMIC_RANGE = Int32.Parse(settings["COLOR_BD_DYNAMIC_RANGE"].ToString());
                    OperateProbe.SetBDDynamicRange(h_COLOR_BD_DYNAMIC_RANGE);
                }
                if (settings.ContainsKey("COLOR_BD_FOCUS_POS"))
                {
                    int h_COLOR_BD_FOCUS_POS = Int32.Parse(settings["COLOR_BD_FOCUS_POS"].ToString());
                    OperateProbe.SetBDFocusPos(h_COLOR_BD_FOCUS_POS);
                }
                if (settings.ContainsKey("COLOR_BD_VOLUME_INDEX"))
                {
                    int h_COLOR_BD_VOLUME_INDEX = Int32.Parse(settings["COLOR_BD_VOLUME_INDEX"].ToString());
                    OperateProbe.SetBDVolumeIndex(h_COLOR_BD_VOLUME_INDEX);
                }
            }

            if (settings.ContainsKey("acousticalPower"))
            {

                int h_acousticalPower = Int32.Parse(settings["acousticalPower"].ToString());
                OperateProbe.SetAcousticalPower(h_acousticalPower);
            }


            if (settings.ContainsKey("harmonic"))
            {

                int h_harmonic = Int32.Parse(settings["harmonic"].ToString());
                bool bh_harmonic = false;
                // Only 1 enables harmonic imaging, and 0, 2 or any other integer disables it.
                if (h_harmonic == 1)
                {
                    bh_harmonic = true;
                }
                OperateProbe.SetHarmonic(bh_harmonic);
            }

            if (settings.ContainsKey("dr"))
            {

                int h_dr = Int32.Parse(settings["dr"].ToString());
                OperateProbe.SetDynamicRange(h_dr);

            }

            if (settings.ContainsKey("enhance"))
            {

                int h_enhance = Int32.Parse(settings["enhance"].ToString());
                OperateProbe.SetEnhanceLevel(h_enhance);
            }

            if (settings.ContainsKey("focus"))
            {

                int h_focus = Int32.Parse(settings["focus"].ToString());
                OperateProbe.SetFocusPos(h_focus);

            }



            // All eight indices, 0 to 7, are sent on every call. A missing ENH_VGAIN_i resets that
            // index to 127, so settings holding only ENH_VGAIN_3 = 100 give index 3 the value 100
            // and the other seven 127.
            for (int i = 0; i < 8; i++)
            {

                if (settings.ContainsKey("ENH_VGAIN_" + i))
                {
                        int h_ENH_VGAIN = Int32.Parse(settings["ENH_VGAIN_" + i].ToString());
                        OperateProbe.SetVGain(h_ENH_VGAIN, i);
                }
                else
                {
                    OperateProbe.SetVGain(127, i);
                }
            }

            if (settings.ContainsKey("gain"))
            {
                int h_gain = 0;
                h_gain = Int32.Parse(settings["gain"].ToString());
                OperateProbe.SetGain(h_gain);
            }

            if (settings.ContainsKey("zoom"))
            {

                int h_zoom = Int32.Parse(settings["zoom"].ToString());
                OperateProbe.SetZoom(h_zoom);

            }
        }
    }
}
