/*
 * Wraps two sub-probes, ProbeA and ProbeB, behind one probe object and passes nearly every
 * parameter getter and setter to whichever one is selected as CurrentProbe. SwitchTransducer makes
 * the selection by index. It then assigns the selected probe's imaging, enhance and
 * default-examination fields to this object and clamps that probe's BC default line range. The
 * sub-probes must be assigned first, and a probe must be selected before the forwarding members
 * are used. Those members dereference CurrentProbe without a null check; only TransducerMark falls
 * back to the base value.
 */
using TorriLin.OldUSKit;

namespace TorriLin.OldUSKit
{
    public class SUSDTColorExProbe : EVRELIOColorExProbe
    {
        public SUSDTColorExProbe(string ssid) : base(ssid)
        {
        }

        /// <summary>
        /// Holds the last index passed to SwitchTransducer. Only 0 maps to ProbeA; any other value,
        /// including negatives, maps to ProbeB.
        /// </summary>
        public int TransducerIndex { get; set; }
        //双探头
        internal EVRELIOColorExProbe ProbeA { get; set; }
        /// <summary>
        /// Both sub-probes can only be set from inside the assembly, and SwitchTransducer reads
        /// them at the moment it is called. A sub-probe assigned later is not picked up until the
        /// next switch.
        /// </summary>
        internal EVRELIOColorExProbe ProbeB { get; set; }
        /// <summary>
        /// Assigning this directly bypasses the field assignment and line clamping that
        /// SwitchTransducer performs.
        /// </summary>
        public EVRELIOColorExProbe CurrentProbe { get; set; }
        /// <summary>
        /// Returns the selected sub-probe rather than this wrapper, and returns null if none has
        /// been selected.
        /// </summary>
        public override EVRELIOProbe GetCurrentProbe()
        {
            return CurrentProbe;
        }

        public void SwitchTransducer(int transIndex)
        {
            this.TransducerIndex = transIndex;
            RefreshSubprobeParams();

            // Any non-zero index selects ProbeB, so for example 1 and -1 behave the same.
            if (transIndex == 0)
            {
                CurrentProbe = ProbeA;
            }
            else
            {
                CurrentProbe = ProbeB;
            }

            // Makes code that reads these fields directly on the wrapper see the selected
            // sub-probe's values instead of the wrapper's own.
            if (CurrentProbe != null)
            {
                this.imagingParameter = CurrentProbe.imagingParameter;
                this.EnhanceParameter = CurrentProbe.EnhanceParameter;
                this.defaultExamination = CurrentProbe.defaultExamination;
            }
            // If the selected slot is null, the wrapper keeps the fields from the previous
            // selection and no clamping happens.
            if (CurrentProbe == null)
            {
                return;
            }
            // Keeps the BC default line range inside 0 to lineCount - 1 and makes start lower than
            // end.
            var lineCount = CurrentProbe.LineCount();
            var lineS = CurrentProbe.BcDefaultLineStart();
            var lineE = CurrentProbe.BcDefaultLineEnd();
            if (lineS < 0)
            {
                lineS = 0;
            }
            if (lineE > lineCount - 1)
            {
                lineE = lineCount - 1;
            }
            // When the range is empty or inverted, start is placed 32 lines below end. For
            // example, with lineCount 128, start 130 and end 200: end becomes 127, start stays
            // 130, and because 130 >= 127 start becomes 95. Start is not clamped again after this
            // step, so an end of 20 gives a start of -12.
            if (lineS >= lineE)
            {
                lineS = lineE - 32;
            }
            // The clamped values are written back to the sub-probe. BcDefaultLineStart and
            // BcDefaultLineEnd on this wrapper then return them through forwarding.
            CurrentProbe.SetBcDefaultLineStart(lineS);
            CurrentProbe.SetBcDefaultLineEnd(lineE);
        }
        void RefreshSubprobeParams()
        {
        }


        /// <summary>
        /// Every override from here on delegates to CurrentProbe, and each throws
        /// NullReferenceException if SwitchTransducer has not selected a non-null probe.
        /// </summary>
        public override float GetBiopsyEnhanceAngle(int index)
        {
            return CurrentProbe.GetBiopsyEnhanceAngle(index);
        }
        /// <summary>
        /// The compound angle code is interpreted by the selected sub-probe, so the same code can
        /// give different indices after a switch.
        /// </summary>
        public override int compoundCodeToIndex(byte cmpdAngleCode)
        {
            return CurrentProbe.compoundCodeToIndex(cmpdAngleCode);
        }
        public override int GetFocusLevel()
        {
            return CurrentProbe.GetFocusLevel();
        }
        public override int GetFocusCount()
        {
            return CurrentProbe.GetFocusCount();
        }
        public override float GetFocusPos(int level, int pos)
        {
            return CurrentProbe.GetFocusPos(level, pos);
        }

        public override bool DefaultHarmonic()
        {
            return CurrentProbe.DefaultHarmonic();
        }

        public override int DefaultDynamicRange()
        {
            return CurrentProbe.DefaultDynamicRange();
        }

        public override int DefaultFocusPos()
        {
            return CurrentProbe.DefaultFocusPos();
        }

        public override bool DefaultCompound()
        {
            return CurrentProbe.DefaultCompound();
        }

        public override void SetDefaultHarmonic(bool harmonic)
        {
            CurrentProbe.SetDefaultHarmonic(harmonic);
        }

        public override void SetDefaultDynamicRange(int dr)
        {
            CurrentProbe.SetDefaultDynamicRange(dr);
        }

        public override void SetDefaultFocusPos(int focusPos)
        {
            CurrentProbe.SetDefaultFocusPos(focusPos);
        }

        public override void SetDefaultCompound(bool compound)
        {
            CurrentProbe.SetDefaultCompound(compound);
        }

        /// <summary>
        /// The wrapper's own defaultExamination field was assigned at switch time, and this call
        /// goes only to the sub-probe. The two can differ until the next SwitchTransducer.
        /// </summary>
        public override void SetDefaultExamination(string exam, string transMark)
        {
            CurrentProbe.SetDefaultExamination(exam, transMark);
        }

        public override string DefaultExamination(string transMark)
        {
            return CurrentProbe.DefaultExamination(transMark);
        }

        /// <summary>
        /// Zoomed imaging parameters come from the sub-probe on each call, not from the
        /// imagingParameter field assigned during the switch.
        /// </summary>
        public override TorriLin.ImageStructs.SUSIMAGING_PARAMETER getImagingParameterWithZoom(int zoom)
        {
            return CurrentProbe.getImagingParameterWithZoom(zoom);
        }

        /// <summary>
        /// The gain index is passed through unchanged, so its valid range is whatever the selected
        /// sub-probe accepts.
        /// </summary>
        public override int GetDefaultVGain(int index)
        {
            return CurrentProbe.GetDefaultVGain(index);
        }

        public override void SetDefaultVGain(int vgain, int index)
        {
             CurrentProbe.SetDefaultVGain(vgain, index);
        }

        public override int GetDefaultEnhanceLevel()
        {
            return CurrentProbe.GetDefaultEnhanceLevel();
        }

        public override void SetDefaultEnhanceLevel(int enhLevel)
        {
             CurrentProbe.SetDefaultEnhanceLevel(enhLevel);
        }

        /// <summary>
        /// The only override here that tolerates no selection. It starts from the base mark and
        /// replaces it with the sub-probe's mark when one is selected.
        /// </summary>
        public override string TransducerMark()
        {
            var mark = base.TransducerMark();
            if (CurrentProbe != null)
            {
                mark = CurrentProbe.TransducerMark();
            }
            return mark;
        }

        /// <summary>
        /// Zoom and gain defaults are stored on the sub-probe, so each transducer keeps its own
        /// values across switches.
        /// </summary>
        public override void SetDefaultZoom(int zoom)
        {
            CurrentProbe.SetDefaultZoom(zoom);
        }

        public override int GetDefaultZoom()
        {
            return CurrentProbe.GetDefaultZoom();
        }

        public override void SetDefaultGain(int gain)
        {
            CurrentProbe.SetDefaultGain(gain);
        }

        public override int GetDefaultGain()
        {
            return CurrentProbe.GetDefaultGain();
        }

        /// <summary>
        /// BC queries all describe the selected transducer. Callers that cache these values need to
        /// re-read them after SwitchTransducer.
        /// </summary>
        public override int GetBCFocusCount()
        {
            return CurrentProbe.GetBCFocusCount();
        }

        public override float GetBCFocusPos(int index)
        {
            return CurrentProbe.GetBCFocusPos(index);
        }

        public override int GetBCWFLevel()
        {
            return CurrentProbe.GetBCWFLevel();
        }

        public override int GetBCPRFLevel()
        {
            return CurrentProbe.GetBCPRFLevel();
        }

        public override int GetBCPRF(int level)
        {
            return CurrentProbe.GetBCPRF(level);
        }

        public override float GetBCF0()
        {
            return CurrentProbe.GetBCF0();
        }

        public override int GetBCSteerLevel()
        {
            return CurrentProbe.GetBCSteerLevel();
        }

        public override int GetBCSteer(int level)
        {
            return CurrentProbe.GetBCSteer(level);
        }

        public override int GetBCDeadRegion()
        {
            return CurrentProbe.GetBCDeadRegion();
        }

        public override int GetBCMinVolume()
        {
            return CurrentProbe.GetBCMinVolume();
        }

        public override int GetBCMaxVolume()
        {
            return CurrentProbe.GetBCMaxVolume();
        }

        public override int GetBDFocusCount()
        {
            return CurrentProbe.GetBDFocusCount();
        }

        public override float GetBDFocusPos(int index)
        {
            return CurrentProbe.GetBDFocusPos(index);
        }

        public override int GetBDSteerLevel()
        {
            return CurrentProbe.GetBDSteerLevel();
        }

        public override int GetBDSteer(int level)
        {
            return CurrentProbe.GetBDSteer(level);
        }

        public override int GetBDPRFLevel()
        {
            return CurrentProbe.GetBDPRFLevel();
        }

        public override int GetBDPRF(int level)
        {
            return CurrentProbe.GetBDPRF(level);
        }

        public override float GetBDF0()
        {
            return CurrentProbe.GetBDF0();
        }

        public override int GetBDVolumeLevel()
        {
            return CurrentProbe.GetBDVolumeLevel();
        }

        public override int GetBDVolume(int level)
        {
            return CurrentProbe.GetBDVolume(level);
        }

        /// <summary>
        /// BC default getters read the sub-probe each time. Line start and end reflect the clamping
        /// from the last switch unless they were set since.
        /// </summary>
        public override int BcDefaultStartPoint()
        {
            return CurrentProbe.BcDefaultStartPoint();
        }

        public override int BcDefaultVolume()
        {
            return CurrentProbe.BcDefaultVolume();
        }

        public override int BcDefaultLineStart()
        {
            return CurrentProbe.BcDefaultLineStart();
        }

        public override int BcDefaultLineEnd()
        {
            return CurrentProbe.BcDefaultLineEnd();
        }

        public override int BcDefaultFocusPos()
        {
            return CurrentProbe.BcDefaultFocusPos();
        }

        public override int BcDefaultGain()
        {
            return CurrentProbe.BcDefaultGain();
        }

        public override int BcDefaultSteerIndex()
        {
            return CurrentProbe.BcDefaultSteerIndex();
        }

        public override int BcDefaultPRFIndex()
        {
            return CurrentProbe.BcDefaultPRFIndex();
        }

        public override int BcDefaultWFIndex()
        {
            return CurrentProbe.BcDefaultWFIndex();
        }

        public override void SetBcDefaultStartPoint(int startPoint)
        {
             CurrentProbe.SetBcDefaultStartPoint(startPoint);
        }

        public override void SetBcDefaultVolume(int volume)
        {
             CurrentProbe.SetBcDefaultVolume(volume);
        }

        /// <summary>
        /// Values set here are forwarded as given. The 0 to lineCount - 1 clamp in SwitchTransducer
        /// is applied only on the next switch.
        /// </summary>
        public override void SetBcDefaultLineStart(int bcDefaultLineStart)
        {
             CurrentProbe.SetBcDefaultLineStart(bcDefaultLineStart);
        }

        public override void SetBcDefaultLineEnd(int bcDefaultLineEnd)
        {
             CurrentProbe.SetBcDefaultLineEnd(bcDefaultLineEnd);
        }

        public override void SetBcDefaultFocusPos(int bcDefaultFocusPos)
        {
             CurrentProbe.SetBcDefaultFocusPos(bcDefaultFocusPos);
        }

        public override void SetBcDefaultGain(int bcDefaultGain)
        {
             CurrentProbe.SetBcDefaultGain(bcDefaultGain);
        }

        public override void SetBcDefaultSteerIndex(int bcDefaultSteerIndex)
        {
             CurrentProbe.SetBcDefaultSteerIndex(bcDefaultSteerIndex);
        }

        /// <summary>
        /// Forwards to the sub-probe's SetBCDefaultPRFIndex; this setter name uses "BC" where the
        /// neighbouring setters use "Bc".
        /// </summary>
        public override void SetBCDefaultPRFIndex(int prfIndex)
        {
             CurrentProbe.SetBCDefaultPRFIndex(prfIndex);
        }

        public override void SetBcDefaultWFIndex(int wfIndex)
        {
             CurrentProbe.SetBcDefaultWFIndex(wfIndex);
        }

        /// <summary>
        /// BD defaults are forwarded the same way as BC defaults. No range checks are applied by
        /// the wrapper.
        /// </summary>
        public override int BdDefaultStartPoint()
        {
            return CurrentProbe.BdDefaultStartPoint();
        }

        public override int BdDefaultVolumeIndex()
        {
            return CurrentProbe.BdDefaultVolumeIndex();
        }

        public override int BdDefaultLinePos()
        {
            return CurrentProbe.BdDefaultLinePos();
        }

        public override int BdDefaultAngle()
        {
            return CurrentProbe.BdDefaultAngle();
        }

        public override int BdDefaultDynamicRange()
        {
            return CurrentProbe.BdDefaultDynamicRange();
        }

        public override int BdDefaultFocusPos()
        {
            return CurrentProbe.BdDefaultFocusPos();
        }

        public override int BdDefaultGain()
        {
            return CurrentProbe.BdDefaultGain();
        }

        public override int BdDefaultSteerIndex()
        {
            return CurrentProbe.BdDefaultSteerIndex();
        }

        public override int BdDefaultPRFIndex()
        {
            return CurrentProbe.BdDefaultPRFIndex();
        }

        public override void SetBdDefaultStartPoint(int bdDefaultStartPoint)
        {
             CurrentProbe.SetBdDefaultStartPoint(bdDefaultStartPoint);
        }

        /// <summary>
        /// The volume index is stored on the sub-probe and read back through BdDefaultVolumeIndex
        /// on the same selection.
        /// </summary>
        public override void SetBdDefaultVolumeIndex(int bdDefaultVolumeIndex)
        {
             CurrentProbe.SetBdDefaultVolumeIndex(bdDefaultVolumeIndex);
        }

        public override void SetBdDefaultAngle(int bdDefaultAngle)
        {
             CurrentProbe.SetBdDefaultAngle(bdDefaultAngle);
        }

        public override void SetBdDefaultDynamicRange(int bdDefaultDynamicRange)
        {
             CurrentProbe.SetBdDefaultDynamicRange(bdDefaultDynamicRange);
        }

        public override void SetBdDefaultFocusPos(int bdDefaultFocusPos)
        {
             CurrentProbe.SetBdDefaultFocusPos(bdDefaultFocusPos);
        }

        public override void SetBdDefaultGain(int bdDefaultGain)
        {
             CurrentProbe.SetBdDefaultGain(bdDefaultGain);
        }

        public override void SetBdDefaultLinePos(int bdDefaultLinePos)
        {
             CurrentProbe.SetBdDefaultLinePos(bdDefaultLinePos);
        }

        public override void SetBdDefaultSteerIndex(int bdDefaultSteerIndex)
        {
             CurrentProbe.SetBdDefaultSteerIndex(bdDefaultSteerIndex);
        }

        public override void SetBdDefaultPRFIndex(int bdDefaultPRFIndex)
        {
             CurrentProbe.SetBdDefaultPRFIndex(bdDefaultPRFIndex);
        }

        /// <summary>
        /// Pitch and compound angle are geometry of the selected transducer and change when
        /// SwitchTransducer picks the other sub-probe.
        /// </summary>
        public override float GetPitch()
        {
            return CurrentProbe.GetPitch();
        }

        public override float GetCompoundAngle()
        {
            return CurrentProbe.GetCompoundAngle();
        }
    }
}
