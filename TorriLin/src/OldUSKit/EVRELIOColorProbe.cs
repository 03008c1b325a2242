/*
 * Keeps per-examination colour-flow (BC) and Doppler (BD) default settings for a probe, plus a
 * capability table whose focus positions ColorFocusList reads. The constructor reads each default
 * from Preferences under a key made of ExaminationMark and a fixed suffix, falling back to a
 * built-in value. After that, each getter returns its field. Each setter notifies listeners if the
 * value changed, updates the field and writes the value back under the same key. The key methods
 * must therefore give the same string in the constructor and in the setters, or stored values stop
 * being found.
 */
using IxlaRio;
using OldUSKit.OldUSKit;

namespace TorriLin.OldUSKit {
    /// <summary>
    /// The older colour probe. Per-examination defaults are loaded from preferences in the
    /// constructor and written back on each set.
    /// </summary>
    public class EVRELIOColorProbe : EVRELIOEnhanceProbe {
        /// <summary>
        /// The only reader here is ColorFocusList, which indexes FocusPos directly. Assigning a new
        /// object replaces every table at once. Assigning null makes ColorFocusList throw
        /// NullReferenceException.
        /// </summary>
        public EVRELIOColorProbe.IMAGING_COLOR_PARAMETER colorParameter {
            get;
            set;
        } = new EVRELIOColorProbe.IMAGING_COLOR_PARAMETER();

        /// <summary>
        /// These fields mirror the stored values for the ExaminationMark in effect at construction.
        /// Nothing in this class reloads them, so if ExaminationMark later changes, the fields keep
        /// the old examination's values while the setters write under the new examination's keys.
        /// </summary>
        protected int BCDefaultStartPoint;
        protected int BCDefaultVolume;
        protected int BCDefaultLineStart;
        protected int BCDefaultLineEnd;
        protected int BCDefaultFocusPos;
        protected int BCDefaultGain;
        protected int BCDefaultSteer;

        protected int BDDefaultStartPoint;
        protected int BDDefaultVolume;
        protected int BDDefaultLinePos;
        protected int BDDefaultSteer;
        protected int BDDefaultGain;
        protected int BDDefaultAngle;
        protected int BDDefaultFocusPos;
        protected int BDDefaultDynamicRange;

        /// <summary>
        /// The array sizes below hold only until a property setter assigns a different array.
        /// Nothing here checks the length of a replacement.
        /// </summary>
        public class IMAGING_COLOR_PARAMETER {
            public int FocusCount {
                get;
                set;
            }

            /// <summary>
            /// FocusCount is not used to bound reads of this table. ColorFocusList accepts any
            /// index from 0 to 15, whatever FocusCount says.
            /// </summary>
            public float[] FocusPos {
                get;
                set;
            } = new float[16];


            public int AudioSampleRate {
                get;
                set;
            }

            /// <summary>
            /// Sixteen entries. Nothing in this class bounds-checks reads of this table.
            /// </summary>
            public int[] PwVolumeSampleCnt {
                get;
                set;
            } = new int[16];


            public int PwVolumeStep {
                get;
                set;
            }

            public float F0 {
                get;
                set;
            }

            /// <summary>
            /// Only four entries, unlike the sixteen-entry tables elsewhere.
            /// </summary>
            public int[] PRF {
                get;
                set;
            } = new int[4];


            /// <summary>
            /// Nothing in this class reads either harmonic flag. They are only carried in the
            /// parameter object for other code.
            /// </summary>
            public bool BcHarmonicAvailable {
                get;
                set;
            }

            public bool BdHarmonicAvailable {
                get;
                set;
            }
        }


        /// <summary>
        /// ExaminationMark must already be valid when base(ssid) returns, because the keys are
        /// built from it here. The second argument to each GetInt is the value used when nothing
        /// has been stored yet.
        /// </summary>
        public EVRELIOColorProbe(string ssid)
            : base(ssid) {
            // The constructor assigns the fields directly instead of calling the setters, so
            // loading fires no listener notifications and writes nothing back. For example, on
            // first use of an examination, the BC start point becomes 50. After
            // SetBCDefaultStartPoint(70), the next construction for that examination reads 70.
            this.BCDefaultStartPoint = Preferences.GetInt(KeyBCStartPoint(), 50);
            this.BCDefaultVolume = Preferences.GetInt(KeyBCVolume(), 100);
            this.BCDefaultLineStart = Preferences.GetInt(KeyBCLineStart(), 48);
            this.BCDefaultLineEnd = Preferences.GetInt(KeyBCLineEnd(), 80);
            this.BCDefaultFocusPos = Preferences.GetInt(KeyBCFocusPos(), 0);
            this.BCDefaultGain = Preferences.GetInt(KeyBCGain(), 160);
            this.BCDefaultSteer = Preferences.GetInt(KeyBCSteer(), 0);
            this.BDDefaultStartPoint = Preferences.GetInt(KeyBDStartPoint(), 50);
            this.BDDefaultVolume = Preferences.GetInt(KeyBDVolume(), 64);
            this.BDDefaultLinePos = Preferences.GetInt(KeyBDLinePos(), 64);
            this.BDDefaultSteer = Preferences.GetInt(KeyBDSteer(), 0);
            this.BDDefaultGain = Preferences.GetInt(KeyBDGain(), 140);
            this.BDDefaultAngle = Preferences.GetInt(KeyBDAngle(), 0);
            this.BDDefaultFocusPos = Preferences.GetInt(KeyBDFocusPos(), 0);
            this.BDDefaultDynamicRange = Preferences.GetInt(KeyBDDynamicRange(), 60);
        }

        /// <summary>
        /// These suffixes match the ones EVRELIOColorExProbe uses for start point, volume, line
        /// start, line end, focus position and gain. For the same ExaminationMark, both classes
        /// therefore build identical key strings for those settings.
        /// </summary>
        protected string KeyBCStartPoint() {
            return this.ExaminationMark + "_COLOR_BC_START_POINT";
        }

        protected string KeyBCVolume() {
            return this.ExaminationMark + "_COLOR_BC_VOLUME";
        }

        protected string KeyBCLineStart() {
            return this.ExaminationMark + "_COLOR_BC_LINE_START";
        }

        protected string KeyBCLineEnd() {
            return this.ExaminationMark + "_COLOR_BC_LINE_END";
        }

        protected string KeyBCFocusPos() {
            return this.ExaminationMark + "_COLOR_BC_FOCUS_POS";
        }

        protected string KeyBCGain() {
            return this.ExaminationMark + "_COLOR_BC_GAIN";
        }

        /// <summary>
        /// This key ends in _COLOR_BC_STEER, not _STEER_INDEX as in EVRELIOColorExProbe, so the two
        /// classes keep separate stored values.
        /// </summary>
        protected string KeyBCSteer() {
            return this.ExaminationMark + "_COLOR_BC_STEER";
        }

        public int GetBCDefaultStartPoint() {
            return this.BCDefaultStartPoint;
        }

        public int GetBCDefaultVolume() {
            return this.BCDefaultVolume;
        }

        public int GetBCDefaultLineStart() {
            return this.BCDefaultLineStart;
        }

        public int GetBCDefaultLineEnd() {
            return this.BCDefaultLineEnd;
        }

        public int GetBCDefaultFocusPos() {
            return this.BCDefaultFocusPos;
        }

        public int GetBCDefaultGain() {
            return this.BCDefaultGain;
        }

        public int GetBCDefaultSteer() {
            return this.BCDefaultSteer;
        }

        /// <summary>
        /// Listeners are notified before the field is updated. If the delegate calls them
        /// synchronously, GetBCDefaultStartPoint still returns the old value inside the callback.
        /// The write to Preferences happens on every call, even when the value is unchanged. The
        /// notification name is the key suffix without the ExaminationMark prefix.
        /// </summary>
        public void SetBCDefaultStartPoint(int startPoint) {
            if (this.BCDefaultStartPoint != startPoint) {
                InvokeExamiantionDelegate("COLOR_BC_START_POINT", startPoint.ToString());
            }

            this.BCDefaultStartPoint = startPoint;
            Preferences.PutInt(KeyBCStartPoint(), startPoint);
        }

        public void SetBCDefaultVolume(int volume) {
            if (this.BCDefaultVolume != volume) {
                InvokeExamiantionDelegate("COLOR_BC_VOLUME", volume.ToString());
            }

            this.BCDefaultVolume = volume;
            Preferences.PutInt(KeyBCVolume(), volume);
        }

        public void SetBCDefaultLineStart(int lineStart) {
            if (this.BCDefaultLineStart != lineStart) {
                InvokeExamiantionDelegate("COLOR_BC_LINE_START", lineStart.ToString());
            }

            this.BCDefaultLineStart = lineStart;
            Preferences.PutInt(KeyBCLineStart(), lineStart);
        }

        public void SetBCDefaultLineEnd(int lineEnd) {
            if (this.BCDefaultLineEnd != lineEnd) {
                InvokeExamiantionDelegate("COLOR_BC_LINE_END", lineEnd.ToString());
            }

            this.BCDefaultLineEnd = lineEnd;
            Preferences.PutInt(KeyBCLineEnd(), lineEnd);
        }

        public void SetBCDefaultFocusPos(int focusPos) {
            if (this.BCDefaultFocusPos != focusPos) {
                InvokeExamiantionDelegate("COLOR_BC_FOCUS_POS", focusPos.ToString());
            }

            this.BCDefaultFocusPos = focusPos;
            Preferences.PutInt(KeyBCFocusPos(), focusPos);
        }

        public void SetBCDefaultGain(int gain) {
            if (this.BCDefaultGain != gain) {
                InvokeExamiantionDelegate("COLOR_BC_GAIN", gain.ToString());
            }

            this.BCDefaultGain = gain;
            Preferences.PutInt(KeyBCGain(), gain);
        }

        /// <summary>
        /// Listeners see the name "COLOR_BC_STEER" here, while EVRELIOColorExProbe reports steering
        /// as "COLOR_BC_STEER_INDEX". A listener matching one name does not receive the other.
        /// </summary>
        public void SetBCDefaultSteer(int steer) {
            if (this.BCDefaultSteer != steer) {
                InvokeExamiantionDelegate("COLOR_BC_STEER", steer.ToString());
            }

            this.BCDefaultSteer = steer;
            Preferences.PutInt(KeyBCSteer(), steer);
        }


        protected string KeyBDStartPoint() {
            return this.ExaminationMark + "_COLOR_BD_START_POINT";
        }

        /// <summary>
        /// This suffix ends in _COLOR_BD_VOLUME, while EVRELIOColorExProbe stores its Doppler
        /// volume index under _COLOR_BD_VOLUME_INDEX. The two classes therefore keep separate
        /// stored values for this setting.
        /// </summary>
        protected string KeyBDVolume() {
            return this.ExaminationMark + "_COLOR_BD_VOLUME";
        }

        protected string KeyBDLinePos() {
            return this.ExaminationMark + "_COLOR_BD_LINE_POS";
        }

        /// <summary>
        /// The same-named method in EVRELIOColorExProbe returns a _COLOR_BD_STEER_INDEX key. Values
        /// stored by one class are not found by the other.
        /// </summary>
        protected string KeyBDSteer() {
            return this.ExaminationMark + "_COLOR_BD_STEER";
        }

        protected string KeyBDGain() {
            return this.ExaminationMark + "_COLOR_BD_GAIN";
        }

        protected string KeyBDAngle() {
            return this.ExaminationMark + "_COLOR_BD_ANGLE";
        }

        protected string KeyBDFocusPos() {
            return this.ExaminationMark + "_COLOR_BD_FOCUS_POS";
        }

        protected string KeyBDDynamicRange() {
            return this.ExaminationMark + "_COLOR_BD_DYNAMIC_RANGE";
        }

        public int GetBDDefaultStartPoint() {
            return this.BDDefaultStartPoint;
        }

        public int GetBDDefaultVolume() {
            return this.BDDefaultVolume;
        }

        public int GetBDDefaultLinePos() {
            return this.BDDefaultLinePos;
        }

        public int GetBDDefaultAngle() {
            return this.BDDefaultAngle;
        }

        public int GetBDDefaultDynamicRange() {
            return this.BDDefaultDynamicRange;
        }

        public int GetBDDefaultFocusPos() {
            return this.BDDefaultFocusPos;
        }

        public int GetBDDefaultGain() {
            return this.BDDefaultGain;
        }

        public int GetBDDefaultSteer() {
            return this.BDDefaultSteer;
        }

        /// <summary>
        /// Unlike SetBdDefaultPRFIndex in EVRELIOColorExProbe, no BD setter here clamps its input
        /// against a table. Any int, negative ones included, is notified, kept and stored exactly
        /// as given.
        /// </summary>
        public void SetBDDefaultStartPoint(int startPoint) {
            if (this.BDDefaultStartPoint != startPoint) {
                InvokeExamiantionDelegate("COLOR_BD_START_POINT", startPoint.ToString());
            }

            this.BDDefaultStartPoint = startPoint;
            Preferences.PutInt(KeyBDStartPoint(), startPoint);
        }

        /// <summary>
        /// The volume is not checked against PwVolumeSampleCnt or any other table. Whatever is
        /// passed in becomes the value that the next construction loads.
        /// </summary>
        public void SetBDDefaultVolume(int volume) {
            if (this.BDDefaultVolume != volume) {
                InvokeExamiantionDelegate("COLOR_BD_VOLUME", volume.ToString());
            }

            this.BDDefaultVolume = volume;
            Preferences.PutInt(KeyBDVolume(), volume);
        }

        public void SetBDDefaultAngle(int angle) {
            if (this.BDDefaultAngle != angle) {
                InvokeExamiantionDelegate("COLOR_BD_ANGLE", angle.ToString());
            }

            this.BDDefaultAngle = angle;
            Preferences.PutInt(KeyBDAngle(), angle);
        }

        public void SetBDDefaultDynamicRange(int dr) {
            if (this.BDDefaultDynamicRange != dr) {
                InvokeExamiantionDelegate("COLOR_BD_DYNAMIC_RANGE", dr.ToString());
            }

            this.BDDefaultDynamicRange = dr;
            Preferences.PutInt(KeyBDDynamicRange(), dr);
        }

        public void SetBDDefaultFocusPos(int fp) {
            if (this.BDDefaultFocusPos != fp) {
                InvokeExamiantionDelegate("COLOR_BD_FOCUS_POS", fp.ToString());
            }

            this.BDDefaultFocusPos = fp;
            Preferences.PutInt(KeyBDFocusPos(), fp);
        }

        public void SetBDDefaultGain(int gain) {
            if (this.BDDefaultGain != gain) {
                InvokeExamiantionDelegate("COLOR_BD_GAIN", gain.ToString());
            }

            this.BDDefaultGain = gain;
            Preferences.PutInt(KeyBDGain(), gain);
        }

        public void SetBDDefaultLinePos(int linePos) {
            if (this.BDDefaultLinePos != linePos) {
                InvokeExamiantionDelegate("COLOR_BD_LINE_POS", linePos.ToString());
            }

            this.BDDefaultLinePos = linePos;
            Preferences.PutInt(KeyBDLinePos(), linePos);
        }

        public void SetBDDefaultSteer(int steer) {
            if (this.BDDefaultSteer != steer) {
                InvokeExamiantionDelegate("COLOR_BD_STEER", steer.ToString());
            }

            this.BDDefaultSteer = steer;
            Preferences.PutInt(KeyBDSteer(), steer);
        }

        /// <summary>
        /// The focus index is used without clamping. Values outside 0 to 15 throw
        /// IndexOutOfRangeException.
        /// </summary>
        public float[] ColorFocusList(int focusPos) {
            // A new one-element array is built on every call, so a caller that modifies the result
            // does not change FocusPos. For example, with FocusPos[2] set to 30.5,
            // ColorFocusList(2) returns {30.5}.
            return new float[] {
                this.colorParameter.FocusPos[focusPos]
            };
        }
    }
}
