using IxlaRio;
using System;

namespace TorriLin.OldUSKit {
    /// <summary>
    /// Colour-flow (BC) and Doppler (BD) settings for a probe. Unlike EVRELIOColorProbe, the
    /// constructor does not load the stored defaults, so all default fields start at zero until
    /// set.
    /// </summary>
    public class EVRELIOColorExProbe : EVRELIOEnhanceProbe {
        /// <summary>
        /// Starts as a fresh instance with empty tables and every Level count at zero. The clamped
        /// table getters below need a Level of at least 1, so real parameters must be assigned
        /// before those getters are used.
        /// </summary>
        public EVRELIOColorExProbe.IMAGING_COLOR_EX_PARAMETER colorExParameter {
            get;
            set;
        } = new EVRELIOColorExProbe.IMAGING_COLOR_EX_PARAMETER();

        /// <summary>
        /// Backing fields for the BC defaults. In this class each is changed only by its setter,
        /// which also persists it to Preferences.
        /// </summary>
        protected int bcDefaultStartPoint;
        protected int bcDefaultVolume;
        protected int bcDefaultLineStart;
        protected int bcDefaultLineEnd;
        protected int bcDefaultFocusPos;
        protected int bcDefaultGain;
        protected int bcDefaultSteerIndex;
        protected int bcDefaultPRFIndex;
        protected int bcDefaultWFIndex;

        /// <summary>
        /// Backing fields for the BD defaults. Like the BC ones, they are changed here only through
        /// setters that also persist them.
        /// </summary>
        protected int bdDefaultStartPoint;
        protected int bdDefaultVolumeIndex;
        protected int bdDefaultLinePos;
        protected int bdDefaultSteerIndex;
        protected int bdDefaultGain;
        protected int bdDefaultAngle;
        protected int bdDefaultFocusPos;
        protected int bdDefaultDynamicRange;
        protected int bdDefaultPRFIndex;

        /// <summary>
        /// Returned by GetBCFocusPos for every index. This class never assigns it, so it stays 0
        /// until outside code sets it.
        /// </summary>
        public float CurrentBCFocusPos;

        /// <summary>
        /// Capability tables for BC and BD. The array properties have fixed lengths of 16 entries,
        /// or 9 for steer angles, and the matching Level properties say how many entries are in
        /// use. Nothing ties a Level to its array length, so whoever fills this object must keep
        /// each Level within its array.
        /// </summary>
        public class IMAGING_COLOR_EX_PARAMETER {
            public int Version {
                get;
                set;
            }

            public int BcFocusLevel {
                get;
                set;
            }

            public float[] BcFocusPos {
                get;
                set;
            } = new float[16];

            /// <summary>
            /// The same value is also reachable through GetBcDeadRegion and SetBcDeadRegion, which
            /// read and write this property directly.
            /// </summary>
            public int BcDeadRegion {
                get;
                set;
            }

            public int GetBcDeadRegion() {
                return this.BcDeadRegion;
            }

            public void SetBcDeadRegion(int value) {
                this.BcDeadRegion = value;
            }

            public int BcMinVolume {
                get;
                set;
            }

            public int BcMaxVolume {
                get;
                set;
            }

            /// <summary>
            /// Defaults to 16, and BcMaxLineCount below defaults to 64. These two start non-zero,
            /// while the other counts here start at 0.
            /// </summary>
            public int BcMinLineCount {
                get;
                set;
            } = 16;


            public int BcMaxLineCount {
                get;
                set;
            } = 64;

            public int BcPRFLevel {
                get;
                set;
            }

            public float BcF0 {
                get;
                set;
            }

            /// <summary>
            /// GetBCPRF reads only the first BcPRFLevel entries.
            /// </summary>
            public int[] BcPRF {
                get;
                set;
            } = new int[16];


            public int BcWFLevel {
                get;
                set;
            }

            public int BcSteerLevel {
                get;
                set;
            }

            /// <summary>
            /// Nine slots, of which GetBCSteer reads the first BcSteerLevel. When the enhance
            /// version is 0, GetCompoundSteer reads this table as well.
            /// </summary>
            public int[] BcSteerAngle {
                get;
                set;
            } = new int[9];


            public bool BcHarmonicAvailable {
                get;
                set;
            }

            public int BdFocusLevel {
                get;
                set;
            }

            public int BdPRFLevel {
                get;
                set;
            }

            public int BdWaveDiv {
                get;
                set;
            }

            /// <summary>
            /// GetBDPRF reads the first BdPRFLevel entries. BdPRFLevel also caps the index that
            /// SetBdDefaultPRFIndex stores.
            /// </summary>
            public int[] BdPRF {
                get;
                set;
            } = new int[16];


            /// <summary>
            /// Stored as ints; GetBDFocusPos returns the entry widened to float.
            /// </summary>
            public int[] BdFocusPos {
                get;
                set;
            } = new int[16];


            public float BdF0 {
                get;
                set;
            }

            public int BdSteerLevel {
                get;
                set;
            }

            public int[] BdSteerAngle {
                get;
                set;
            } = new int[9];


            public int BdVolumeLevel {
                get;
                set;
            }

            /// <summary>
            /// GetBDVolume reads only the first BdVolumeLevel entries.
            /// </summary>
            public int[] BdVolume {
                get;
                set;
            } = new int[16];


            public bool BdHarmonicAvailable {
                get;
                set;
            }
        }


        /// <summary>
        /// Only passes ssid to the base. colorExParameter keeps its empty initial tables until a
        /// caller assigns real ones.
        /// </summary>
        public EVRELIOColorExProbe(string ssid)
            : base(ssid) {
        }

        /// <summary>
        /// Preference keys are ExaminationMark plus a fixed suffix, so each examination keeps its
        /// own stored BC defaults. For example, a mark of "ABD" gives "ABD_COLOR_BC_START_POINT".
        /// </summary>
        protected string keyBCStartPoint() {
            return ExaminationMark + "_COLOR_BC_START_POINT";
        }

        protected string keyBCVolume() {
            return ExaminationMark + "_COLOR_BC_VOLUME";
        }

        protected string keyBCLineStart() {
            return ExaminationMark + "_COLOR_BC_LINE_START";
        }

        protected string keyBCLineEnd() {
            return ExaminationMark + "_COLOR_BC_LINE_END";
        }

        protected string keyBCFocusPos() {
            return ExaminationMark + "_COLOR_BC_FOCUS_POS";
        }

        protected string keyBCGain() {
            return ExaminationMark + "_COLOR_BC_GAIN";
        }

        protected string keyBCSteerIndex() {
            return ExaminationMark + "_COLOR_BC_STEER_INDEX";
        }

        protected string keyBCPRFIndex() {
            return ExaminationMark + "_COLOR_BC_PRF_INDEX";
        }

        protected string keyBCWFIndex() {
            return ExaminationMark + "_COLOR_BC_WF_INDEX";
        }

        /// <summary>
        /// The default getters return the in-memory field and never read Preferences. They show
        /// only what a setter or subclass has put there.
        /// </summary>
        public virtual int BcDefaultStartPoint() {
            return this.bcDefaultStartPoint;
        }

        public virtual int BcDefaultVolume() {
            return this.bcDefaultVolume;
        }

        public virtual int BcDefaultLineStart() {
            return this.bcDefaultLineStart;
        }

        public virtual int BcDefaultLineEnd() {
            return this.bcDefaultLineEnd;
        }

        public virtual int BcDefaultFocusPos() {
            return this.bcDefaultFocusPos;
        }

        public virtual int BcDefaultGain() {
            return this.bcDefaultGain;
        }

        public virtual int BcDefaultSteerIndex() {
            return this.bcDefaultSteerIndex;
        }

        public virtual int BcDefaultPRFIndex() {
            return this.bcDefaultPRFIndex;
        }

        public virtual int BcDefaultWFIndex() {
            return this.bcDefaultWFIndex;
        }

        /// <summary>
        /// Every setter follows this order: compare with the current field, and only if they differ
        /// raise the examination delegate with the name and the new value as text. It then assigns
        /// the field and writes it to Preferences, doing the write even when the value is
        /// unchanged. The compare must come before the assignment, or no change would ever be
        /// detected.
        /// </summary>
        public virtual void SetBcDefaultStartPoint(int startPoint) {
            if (this.bcDefaultStartPoint != startPoint) {
                InvokeExamiantionDelegate("COLOR_BC_START_POINT", startPoint.ToString());
            }

            this.bcDefaultStartPoint = startPoint;
            Preferences.PutInt(this.keyBCStartPoint(), this.bcDefaultStartPoint);
        }

        public virtual void SetBcDefaultVolume(int volume) {
            if (this.bcDefaultVolume != volume) {
                InvokeExamiantionDelegate("COLOR_BC_VOLUME", volume.ToString());
            }

            this.bcDefaultVolume = volume;
            Preferences.PutInt(this.keyBCVolume(), this.bcDefaultVolume);
        }

        public virtual void SetBcDefaultLineStart(int bcDefaultLineStart) {
            if (this.bcDefaultLineStart != bcDefaultLineStart) {
                InvokeExamiantionDelegate("COLOR_BC_LINE_START",
                    bcDefaultLineStart.ToString());
            }

            this.bcDefaultLineStart = bcDefaultLineStart;
            Preferences.PutInt(this.keyBCLineStart(), bcDefaultLineStart);
        }

        public virtual void SetBcDefaultLineEnd(int bcDefaultLineEnd) {
            if (this.bcDefaultLineEnd != bcDefaultLineEnd) {
                InvokeExamiantionDelegate("COLOR_BC_LINE_END",
                    bcDefaultLineEnd.ToString());
            }

            this.bcDefaultLineEnd = bcDefaultLineEnd;
            Preferences.PutInt(this.keyBCLineEnd(), bcDefaultLineEnd);
        }

        public virtual void SetBcDefaultFocusPos(int bcDefaultFocusPos) {
            if (this.bcDefaultFocusPos != bcDefaultFocusPos) {
                InvokeExamiantionDelegate("COLOR_BC_FOCUS_POS",
                    bcDefaultFocusPos.ToString());
            }

            this.bcDefaultFocusPos = bcDefaultFocusPos;
            Preferences.PutInt(this.keyBCFocusPos(), bcDefaultFocusPos);
        }

        public virtual void SetBcDefaultGain(int bcDefaultGain) {
            if (this.bcDefaultGain != bcDefaultGain) {
                InvokeExamiantionDelegate("COLOR_BC_GAIN", bcDefaultGain.ToString());
            }

            this.bcDefaultGain = bcDefaultGain;
            Preferences.PutInt(this.keyBCGain(), bcDefaultGain);
        }

        public virtual void SetBcDefaultSteerIndex(int bcDefaultSteerIndex) {
            if (this.bcDefaultSteerIndex != bcDefaultSteerIndex) {
                InvokeExamiantionDelegate("COLOR_BC_STEER_INDEX",
                    bcDefaultSteerIndex.ToString());
            }

            this.bcDefaultSteerIndex = bcDefaultSteerIndex;
            Preferences.PutInt(this.keyBCSteerIndex(), bcDefaultSteerIndex);
        }

        /// <summary>
        /// Spelled SetBCDefaultPRFIndex with upper-case BC. It reports the change as "bc_PRF"
        /// rather than the COLOR_BC_ form its preference key uses, so listeners must match that
        /// name.
        /// </summary>
        public virtual void SetBCDefaultPRFIndex(int prfIndex) {
            if (this.bcDefaultPRFIndex != prfIndex) {
                InvokeExamiantionDelegate("bc_PRF", prfIndex.ToString());
            }

            this.bcDefaultPRFIndex = prfIndex;
            Preferences.PutInt(this.keyBCPRFIndex(), this.bcDefaultPRFIndex);
        }

        /// <summary>
        /// Reports the change as "bc_WF", not in the COLOR_BC_ form used by the preference key.
        /// </summary>
        public virtual void SetBcDefaultWFIndex(int wfIndex) {
            if (this.bcDefaultWFIndex != wfIndex) {
                InvokeExamiantionDelegate("bc_WF", wfIndex.ToString());
            }

            this.bcDefaultWFIndex = wfIndex;
            Preferences.PutInt(this.keyBCWFIndex(), this.bcDefaultWFIndex);
        }

        /// <summary>
        /// Like the BC getters, these return only the in-memory BD fields.
        /// </summary>
        public virtual int BdDefaultStartPoint() {
            return this.bdDefaultStartPoint;
        }

        public virtual int BdDefaultVolumeIndex() {
            return this.bdDefaultVolumeIndex;
        }

        public virtual int BdDefaultLinePos() {
            return this.bdDefaultLinePos;
        }

        public virtual int BdDefaultAngle() {
            return this.bdDefaultAngle;
        }

        public virtual int BdDefaultDynamicRange() {
            return this.bdDefaultDynamicRange;
        }

        public virtual int BdDefaultFocusPos() {
            return this.bdDefaultFocusPos;
        }

        public virtual int BdDefaultGain() {
            return this.bdDefaultGain;
        }

        public virtual int BdDefaultSteerIndex() {
            return this.bdDefaultSteerIndex;
        }

        public virtual int BdDefaultPRFIndex() {
            return this.bdDefaultPRFIndex;
        }

        /// <summary>
        /// Same compare, notify, store and persist sequence as the BC setters, using the keyBD*
        /// keys.
        /// </summary>
        public virtual void SetBdDefaultStartPoint(int bdDefaultStartPoint) {
            if (this.bdDefaultStartPoint != bdDefaultStartPoint) {
                InvokeExamiantionDelegate("COLOR_BD_START_POINT",
                    bdDefaultStartPoint.ToString());
            }

            this.bdDefaultStartPoint = bdDefaultStartPoint;
            Preferences.PutInt(keyBDStartPoint(), bdDefaultStartPoint);
        }

        public virtual void SetBdDefaultVolumeIndex(int bdDefaultVolumeIndex) {
            if (this.bdDefaultVolumeIndex != bdDefaultVolumeIndex) {
                InvokeExamiantionDelegate("COLOR_BD_VOLUME_INDEX",
                    bdDefaultVolumeIndex.ToString());
            }

            this.bdDefaultVolumeIndex = bdDefaultVolumeIndex;
            Preferences.PutInt(keyBDVolumeIndex(), bdDefaultVolumeIndex);
        }

        public virtual void SetBdDefaultAngle(int bdDefaultAngle) {
            if (this.bdDefaultAngle != bdDefaultAngle) {
                InvokeExamiantionDelegate("COLOR_BD_ANGLE", bdDefaultAngle.ToString());
            }

            this.bdDefaultAngle = bdDefaultAngle;
            Preferences.PutInt(keyBDAngle(), bdDefaultAngle);
        }

        public virtual void SetBdDefaultDynamicRange(int bdDefaultDynamicRange) {
            if (this.bdDefaultDynamicRange != bdDefaultDynamicRange) {
                InvokeExamiantionDelegate("COLOR_BD_DYNAMIC_RANGE",
                    bdDefaultDynamicRange.ToString());
            }

            this.bdDefaultDynamicRange = bdDefaultDynamicRange;
            Preferences.PutInt(keyBDDynamicRange(), bdDefaultDynamicRange);
        }

        public virtual void SetBdDefaultFocusPos(int bdDefaultFocusPos) {
            if (this.bdDefaultFocusPos != bdDefaultFocusPos) {
                InvokeExamiantionDelegate("COLOR_BD_FOCUS_POS",
                    bdDefaultFocusPos.ToString());
            }

            this.bdDefaultFocusPos = bdDefaultFocusPos;
            Preferences.PutInt(keyBDFocusPos(), bdDefaultFocusPos);
        }

        public virtual void SetBdDefaultGain(int bdDefaultGain) {
            if (this.bdDefaultGain != bdDefaultGain) {
                InvokeExamiantionDelegate("COLOR_BD_GAIN", bdDefaultGain.ToString());
            }

            this.bdDefaultGain = bdDefaultGain;
            Preferences.PutInt(keyBDGain(), bdDefaultGain);
        }

        public virtual void SetBdDefaultLinePos(int bdDefaultLinePos) {
            if (this.bdDefaultLinePos != bdDefaultLinePos) {
                InvokeExamiantionDelegate("COLOR_BD_LINE_POS", bdDefaultLinePos.ToString());
            }

            this.bdDefaultLinePos = bdDefaultLinePos;
            Preferences.PutInt(keyBDLinePos(), bdDefaultLinePos);
        }

        /// <summary>
        /// The key comes from keyBDSteer, whose suffix _COLOR_BD_STEER_INDEX matches the
        /// notification name.
        /// </summary>
        public virtual void SetBdDefaultSteerIndex(int bdDefaultSteerIndex) {
            if (this.bdDefaultSteerIndex != bdDefaultSteerIndex) {
                InvokeExamiantionDelegate("COLOR_BD_STEER_INDEX",
                bdDefaultSteerIndex.ToString());
            }

            this.bdDefaultSteerIndex = bdDefaultSteerIndex;
            Preferences.PutInt(keyBDSteer(), bdDefaultSteerIndex);
        }

        /// <summary>
        /// Clamps against the current probe's BdPRFLevel, not this instance's, before comparing.
        /// For example, with BdPRFLevel 5 a request of 9 becomes 4, and both the delegate value and
        /// the stored value are 4. With a level of 0, any non-negative request becomes -1.
        /// </summary>
        public virtual void SetBdDefaultPRFIndex(int bdDefaultPRFIndex) {
            EVRELIOColorExProbe currentProbe = GetCurrentProbe() as EVRELIOColorExProbe;
            // Only the upper bound is capped. A negative index passes through unchanged, and
            // nothing is capped when the current probe is not a EVRELIOColorExProbe.
            if (currentProbe != null
                && bdDefaultPRFIndex >= currentProbe.colorExParameter.BdPRFLevel) {
                bdDefaultPRFIndex =
                    currentProbe.colorExParameter
                    .BdPRFLevel - 1;
            }

            // Fires "bd_PRF" using the clamped value, so a request that clamps to the value
            // already held raises nothing.
            if (this.bdDefaultPRFIndex != bdDefaultPRFIndex) {
                InvokeExamiantionDelegate("bd_PRF", bdDefaultPRFIndex.ToString());
            }

            this.bdDefaultPRFIndex = bdDefaultPRFIndex;
            Preferences.PutInt(keyBDPRFIndex(), bdDefaultPRFIndex);
        }

        /// <summary>
        /// BD preference keys follow the same ExaminationMark prefix scheme as the BC keys.
        /// </summary>
        protected string keyBDStartPoint() {
            return ExaminationMark + "_COLOR_BD_START_POINT";
        }

        protected string keyBDVolumeIndex() {
            return ExaminationMark + "_COLOR_BD_VOLUME_INDEX";
        }

        protected string keyBDLinePos() {
            return ExaminationMark + "_COLOR_BD_LINE_POS";
        }

        protected string keyBDSteer() {
            return ExaminationMark + "_COLOR_BD_STEER_INDEX";
        }

        protected string keyBDGain() {
            return ExaminationMark + "_COLOR_BD_GAIN";
        }

        protected string keyBDAngle() {
            return ExaminationMark + "_COLOR_BD_ANGLE";
        }

        protected string keyBDFocusPos() {
            return ExaminationMark + "_COLOR_BD_FOCUS_POS";
        }

        protected string keyBDDynamicRange() {
            return ExaminationMark + "_COLOR_BD_DYNAMIC_RANGE";
        }

        protected string keyBDPRFIndex() {
            return ExaminationMark + "_COLOR_BD_PRF_INDEX";
        }

        /// <summary>
        /// With enhance version 0, the compound level is the BC steer level, so compounding shares
        /// the colour steer table. Any other version uses the base class's value.
        /// </summary>
        public override int GetCompoundLevel() {
            if (this.EnhanceParameter.Version == 0) {
                return this.GetBCSteerLevel();
            }

            return base.GetCompoundLevel();
        }

        /// <summary>
        /// With enhance version 0, GetBCSteer supplies the angle, with its clamping; otherwise the
        /// base class does.
        /// </summary>
        public override int GetCompoundSteer(int index) {
            if (this.EnhanceParameter.Version == 0) {
                return this.GetBCSteer(index);
            }

            return base.GetCompoundSteer(index);
        }

        public virtual int GetBCFocusCount() {
            return this.colorExParameter.BcFocusLevel;
        }

        /// <summary>
        /// Ignores index and returns CurrentBCFocusPos. The BcFocusPos table is not read here, even
        /// though GetBCFocusCount reports BcFocusLevel.
        /// </summary>
        public virtual float GetBCFocusPos(int index) {
            return this.CurrentBCFocusPos;
        }

        public virtual int GetBCWFLevel() {
            return this.colorExParameter.BcWFLevel;
        }

        public virtual int GetBCPRFLevel() {
            return this.colorExParameter.BcPRFLevel;
        }

        /// <summary>
        /// Clamps index into 0..BcPRFLevel-1 before reading. With a level of 4, index -2 reads
        /// entry 0 and index 7 reads entry 3. The lower clamp runs first, so a level of 0 gives -1
        /// and the array read throws IndexOutOfRangeException. A level above 16 lets indexes past
        /// the array through.
        /// </summary>
        public virtual int GetBCPRF(int index) {
            if (index < 0) {
                index = 0;
            }

            if (index >= this.colorExParameter.BcPRFLevel) {
                index = this.colorExParameter.BcPRFLevel - 1;
            }

            return this.colorExParameter.BcPRF[index];
        }

        public virtual float GetBCF0() {
            return this.colorExParameter.BcF0;
        }

        public virtual int GetBCSteerLevel() {
            return this.colorExParameter.BcSteerLevel;
        }

        /// <summary>
        /// Same clamp as GetBCPRF, against BcSteerLevel over the nine-entry table.
        /// </summary>
        public virtual int GetBCSteer(int index) {
            if (index < 0) {
                index = 0;
            }

            if (index >= this.colorExParameter.BcSteerLevel) {
                index = this.colorExParameter.BcSteerLevel - 1;
            }

            return this.colorExParameter.BcSteerAngle[index];
        }

        public virtual int GetBCDeadRegion() {
            return this.colorExParameter.BcDeadRegion;
        }

        public virtual int GetBCMinVolume() {
            return this.colorExParameter.BcMinVolume;
        }

        public virtual int GetBCMaxVolume() {
            return this.colorExParameter.BcMaxVolume;
        }

        public virtual int GetBDFocusCount() {
            return this.colorExParameter.BdFocusLevel;
        }

        /// <summary>
        /// Clamped to BdFocusLevel the same way, then the int entry is returned as float.
        /// </summary>
        public virtual float GetBDFocusPos(int index) {
            if (index < 0) {
                index = 0;
            }

            if (index >= this.colorExParameter.BdFocusLevel) {
                index = this.colorExParameter.BdFocusLevel - 1;
            }

            return this.colorExParameter.BdFocusPos[index];
        }

        public virtual int GetBDSteerLevel() {
            return this.colorExParameter.BdSteerLevel;
        }

        /// <summary>
        /// Clamped to BdSteerLevel; the nine-entry table limits useful levels to 9.
        /// </summary>
        public virtual int GetBDSteer(int index) {
            if (index < 0) {
                index = 0;
            }

            if (index >= this.colorExParameter.BdSteerLevel) {
                index = this.colorExParameter.BdSteerLevel - 1;
            }

            return this.colorExParameter.BdSteerAngle[index];
        }

        public virtual int GetBDPRFLevel() {
            return this.colorExParameter.BdPRFLevel;
        }

        /// <summary>
        /// Clamped to BdPRFLevel, the same bound SetBdDefaultPRFIndex applies to the stored
        /// default.
        /// </summary>
        public virtual int GetBDPRF(int index) {
            if (index < 0) {
                index = 0;
            }

            if (index >= this.colorExParameter.BdPRFLevel) {
                index = this.colorExParameter.BdPRFLevel - 1;
            }

            return this.colorExParameter.BdPRF[index];
        }

        public virtual float GetBDF0() {
            return this.colorExParameter.BdF0;
        }

        public virtual int GetBDVolumeLevel() {
            return this.colorExParameter.BdVolumeLevel;
        }

        /// <summary>
        /// Clamped to BdVolumeLevel over the 16-entry volume table.
        /// </summary>
        public virtual int GetBDVolume(int index) {
            if (index < 0) {
                index = 0;
            }

            if (index >= this.colorExParameter.BdVolumeLevel) {
                index = this.colorExParameter.BdVolumeLevel - 1;
            }

            return this.colorExParameter.BdVolume[index];
        }

        /// <summary>
        /// Returns mode 0 here; being virtual, a probe type can supply another default.
        /// </summary>
        public virtual int defaultImageEnhaneMode() {
            return 0;
        }

        /// <summary>
        /// Keeps the low four bits of the code, giving 0 to 15. For example, 0x2B yields 11 and the
        /// upper bits are dropped.
        /// </summary>
        public virtual int compoundCodeToIndex(byte cmpdAngleCode) {
            return cmpdAngleCode & 15;
        }

        /// <summary>
        /// Returns false here; being virtual, a probe type can override it.
        /// </summary>
        public virtual bool needCorrectFlipOver() {
            return false;
        }
    }
}
