/*
 * Keeps per-probe default imaging settings for gain, zoom, image enhancement, an eight-entry
 * vertical gain table and two colour groups prefixed BC and BD. It holds them in fields and
 * mirrors each one in the shared USPreferences store. GetInstance keeps one wrapper per key
 * string. The private constructor treats that key as the probe type and loads every setting from
 * preferences, falling back to a hard-coded default for each. Every preference key is the probe
 * type followed by a fixed suffix. Each setter checks the new value against the cached field and
 * raises SaveDriverParmetersEventHandler with a short name and the value as text only when they
 * differ; it then updates the field and writes preferences in every case.
 */
using System.Collections.Generic;
using System.Text;
using USModels;

namespace TorriLin.OldUSKit {
    public class EVRELIOParamsSaveWrapper
    {
        string _probeType;
        public string ProbeType
        {
            get { string.IsNullOrWhiteSpace(this._probeType);  return this._probeType; }
            set { this._probeType = value; }
        }

        /// <summary>
        /// Cached examination name. The constructor loads it from keyExamination(), and
        /// SetDefaultExamination replaces it and persists it.
        /// </summary>
        public string defaultExamination;

        /// <summary>
        /// Reads USPreferences.GetInstance() on each access rather than keeping a reference, so
        /// every load and store goes through whatever that call returns at the time.
        /// </summary>
        USPreferences Preferences
        {
            get { return USPreferences.GetInstance(); }
        }

        /// <summary>
        /// 总增益
        /// </summary>
        int defaultGain;
        /// <summary>
        /// Zoom value loaded by the constructor. Negative stored values are raised to 0 there, but
        /// SetDefaultZoom does not clamp.
        /// </summary>
        int defaultZoom;

        /// <summary> 动态范围 </summary>
        protected int defaultDynamicRange;
        /// <summary> （增强）聚焦点位置 </summary>
        protected int defaultFocusPos;
        /// <summary> 纵向增益 </summary>
        protected byte[] defaultVGain = new byte[8];
        /// <summary>
        /// Enhancement level. SetDefaultEnhanceLevel only accepts 0 to 4, and the value defaults to
        /// 0 when nothing is stored.
        /// </summary>
        protected int defaultEnhanceLevel;
        protected bool defaultHarmonic;

        /// <summary> 脉冲声强</summary>
        protected int defaultAcousticalPower;

        /// <summary> 复合处理</summary>
        protected bool defaultCompound;

        //BC
        /// <summary> 起始点 </summary>
        protected int bcDefaultStartPoint;
        /// <summary> 音量 </summary>
        protected int bcDefaultVolume;
        /// <summary> 范围，起始线  </summary>
        protected int bcDefaultLineStart;
        /// <summary> 范围，结束线 </summary>
        protected int bcDefaultLineEnd;
        /// <summary> 焦点  </summary>
        protected int bcDefaultFocusPos;
        /// <summary> 增益  </summary>
        protected int bcDefaultGain;
        /// <summary> 范围角度  </summary>
        protected int bcDefaultSteerIndex;
        /// <summary> 脉冲重复频率   </summary>
        protected int bcDefaultPRFIndex;
        /// <summary> 滤波器 </summary>
        protected int bcDefaultWFIndex;

        //BD
        /// <summary> 起始点 </summary>
        protected int bdDefaultStartPoint;
        /// <summary> 音量 </summary>
        protected int bdDefaultVolumeIndex;

        /// <summary> 线性位置 </summary>
        protected int bdDefaultLinePos;
        /// <summary> ROI范围角度 </summary>
        protected int bdDefaultAngle;
        /// <summary> 动态范围 </summary>
        protected int bdDefaultDynamicRange;
        /// <summary> 焦点 </summary>
        protected int bdDefaultFocusPos;
        /// <summary> 增益 </summary>
        protected int bdDefaultGain;
        /// <summary> 转向能 </summary>
        public int bdDefaultSteerIndex;
        /// <summary> 脉冲重复频率 </summary>
        protected int bdDefaultPRFIndex;

        /// <summary>
        /// Private, so instances come only from GetInstance. The handler and ProbeType are assigned
        /// first because every key below is built from ProbeType. The fields then load group by
        /// group, each from its own key with a fallback default. No notification is raised while
        /// loading.
        /// </summary>
        private EVRELIOParamsSaveWrapper(string transducerMark, EVRELIOSaveDriverParmetersDelegate saveDriverParmetersEventHandler)
        {
            this.SaveDriverParmetersEventHandler = saveDriverParmetersEventHandler;
            this.ProbeType = transducerMark;
            // Default 2 when no value is stored. A stored -3 becomes 0, and there is no upper
            // bound.
            this.defaultZoom = this.Preferences.GetInt(KeyZoom(ProbeType), 2);
            if (this.defaultZoom < 0) this.defaultZoom = 0;


            // 总增益
            KeyGain(ProbeType);
            // Gain falls back to 80 and is clamped to 30..105 only here, at load time. A stored 20
            // loads as 30 and a stored 120 loads as 105. Because SetDefaultGain persists unclamped
            // values, a saved 120 reads back as 105 in a new instance.
            this.defaultGain = this.Preferences.GetInt(KeyGain(ProbeType), 80);
            if (this.defaultGain < 30) this.defaultGain = 30;
            else if (this.defaultGain > 105) this.defaultGain = 105;
            // The key comes from keyExamination(), which a subclass may override. An absent value
            // loads as an empty string.
            this.defaultExamination = this.Preferences.GetString(keyExamination(), "");

            //图像增强
            this.defaultDynamicRange = this.Preferences.GetInt(KeyDynamicRange(ProbeType), 70);
            this.defaultEnhanceLevel = this.Preferences.GetInt(KeyEnhanceLevel(ProbeType), 0);
            this.defaultFocusPos = this.Preferences.GetInt(KeyFocusPos(ProbeType), 3);
            this.defaultHarmonic = this.Preferences.GetBoolean(KeyHarmonic(ProbeType), false);
            this.defaultCompound = this.Preferences.GetBoolean(KeyCompound(ProbeType), false);


            // Loads the eight vertical gain entries from keys with suffix _ENH_VGAIN_0 to
            // _ENH_VGAIN_7, each defaulting to 127. The byte cast keeps only the low eight bits,
            // so a stored 300 loads as 44.
            for (int i = 0; i < 8; i++)
            {
                this.defaultVGain[i] = (byte)this.Preferences.GetInt(KeyVGain(ProbeType, i), 127);
            }

            // BC
            this.bcDefaultStartPoint = this.Preferences.GetInt(keyBCStartPoint(ProbeType), 80);
            this.bcDefaultVolume = this.Preferences.GetInt(keyBCVolume(ProbeType), 128);

            // BC line range defaults to 34..94. The start and end are loaded independently, with
            // nothing checking their order.
            this.bcDefaultLineStart = this.Preferences.GetInt(keyBCLineStart(ProbeType), 34);
            this.bcDefaultLineEnd = this.Preferences.GetInt(keyBCLineEnd(ProbeType), 94);

            this.bcDefaultFocusPos = this.Preferences.GetInt(keyBCFocusPos(ProbeType), 3);
            this.bcDefaultGain = this.Preferences.GetInt(keyBCGain(ProbeType), 80);

            this.bcDefaultSteerIndex = this.Preferences.GetInt(keyBCSteerIndex(ProbeType), 0);
            this.bcDefaultPRFIndex = this.Preferences.GetInt(keyBCPRFIndex(ProbeType), 0);
            // The BC filter index defaults to 5, while the BC steer and PRF indices default to 0.
            this.bcDefaultWFIndex = this.Preferences.GetInt(keyBCWFIndex(ProbeType), 5);

            //BD    
            this.bdDefaultStartPoint = this.Preferences.GetInt(keyBDStartPoint(ProbeType),50);
            this.bdDefaultVolumeIndex = this.Preferences.GetInt(keyBDVolumeIndex(ProbeType), 0);

            // BD defaults: line position 64, gain 80, focus 2 and dynamic range 60. The B-mode
            // group uses focus 3 and dynamic range 70.
            this.bdDefaultLinePos = this.Preferences.GetInt(keyBDLinePos(ProbeType), 64);
            this.bdDefaultSteerIndex = this.Preferences.GetInt(keyBDSteer(ProbeType), 0);
            this.bdDefaultGain = this.Preferences.GetInt(keyBDGain(ProbeType), 80 );
            this.bdDefaultAngle = this.Preferences.GetInt(keyBDAngle(ProbeType), 0);
            this.bdDefaultFocusPos = this.Preferences.GetInt(keyBDFocusPos(ProbeType), 2);
            this.bdDefaultDynamicRange = this.Preferences.GetInt(keyBDDynamicRange(ProbeType), 60);
            this.bdDefaultPRFIndex = this.Preferences.GetInt(keyBDPRFIndex(ProbeType), 0);

        }
        
        //键名必须保证不与解析器子类的相同名称发生冲突
        protected virtual string keyExamination()
        {
            // Built from the stored ProbeType, so the exam key is fixed per instance.
            return ProbeType + "_EXAM";
        }

        /// <summary>
        /// Returns the cached exam string, either as loaded by the constructor or as last set.
        /// </summary>
        public virtual string DefaultExamination(string transMark)
        {
            return defaultExamination;
        }

        /// <summary>
        /// Updates the cached exam and persists it under keyExamination(). Unlike the other
        /// setters, it raises no notification.
        /// </summary>
        public virtual void SetDefaultExamination(string exam , string transMark)
        {
            this.defaultExamination = exam;
            this.Preferences.PutString(keyExamination(), defaultExamination);
        }


        /// <summary>
        /// Receives (name, value) string pairs from InvokeExamiantionDelegate. GetInstance
        /// reassigns it on every call.
        /// </summary>
        internal event EVRELIOSaveDriverParmetersDelegate SaveDriverParmetersEventHandler;

        /// <summary>
        /// Static cache keyed by the string given to GetInstance. That same string becomes the
        /// instance's ProbeType.
        /// </summary>
        private static Dictionary<string, EVRELIOParamsSaveWrapper> Instances = new Dictionary<string, EVRELIOParamsSaveWrapper>();
        /// <summary>
        /// The first call for a key builds the wrapper, which loads all its preferences. Later
        /// calls return the same object but replace its handler. After GetInstance("A", h1) and
        /// then GetInstance("A", h2), both callers hold one instance, and only h2 receives later
        /// change notifications.
        /// </summary>
        public static EVRELIOParamsSaveWrapper GetInstance(string key, EVRELIOSaveDriverParmetersDelegate saveDriverParmetersEventHandler)
        {
            if (Instances == null)
            {
                Instances = new Dictionary<string, EVRELIOParamsSaveWrapper>();
            }
            if (!Instances.ContainsKey(key))
            {
                Instances[key] = new EVRELIOParamsSaveWrapper(key, saveDriverParmetersEventHandler);
            }
            //更新委托参数，因为当前模型变了，需要使用新的模型。
            Instances[key].SaveDriverParmetersEventHandler = saveDriverParmetersEventHandler;
            return Instances[key];
        }
        /// <summary>
        /// Does nothing when no handler is attached. Otherwise the handler runs synchronously,
        /// before the calling setter updates its field or preferences.
        /// </summary>
        internal void InvokeExamiantionDelegate(string key, string value)
        {
            if (this.SaveDriverParmetersEventHandler != null)
            {
                this.SaveDriverParmetersEventHandler(key, value);
            }

        }
        #region Gain

        protected string KeyGain(string probeType)
        {
            return probeType + "_GAIN";
        }
        /// <summary>
        /// Example: the cached gain is 80. SetDefaultGain(p, 90) raises ("gain","90"), then stores
        /// 90 in the field and under p + "_GAIN". Calling it again with 90 raises nothing but still
        /// rewrites the preference. The probeType argument picks the key, and it may differ from
        /// ProbeType.
        /// </summary>
        public virtual void SetDefaultGain(string probeType, int gain)
        {
            if (this.defaultGain != gain)
            {
                this.InvokeExamiantionDelegate("gain", gain.ToString());
            }
            this.defaultGain = gain;
            this.Preferences.PutInt(KeyGain(probeType), gain);
        }

        public virtual int GetDefaultGain()
        {
            return this.defaultGain;
        }
        #endregion

        #region Zoom

        protected string KeyZoom(string probeType)
        {
            return probeType + "_ZOOM";
        }
        /// <summary>
        /// No clamping here. A negative zoom is stored as given and becomes 0 only when a new
        /// instance loads it.
        /// </summary>
        public virtual void SetDefaultZoom(string probeType, int zoom)
        {
            if (this.defaultZoom != zoom)
            {
                this.InvokeExamiantionDelegate("zoom", zoom.ToString());
            }
            this.defaultZoom = zoom;
            string key = KeyZoom(probeType);
            this.Preferences.PutInt(key, zoom);
        }

        public virtual int GetDefaultZoom()
        {
            return this.defaultZoom;
        }
        #endregion


        #region VGain
        /// <summary>
        /// Example key: probeType "X" with index 3 gives "X_ENH_VGAIN_3".
        /// </summary>
        protected string KeyVGain(string probeType, int index)
        {
            return probeType + "_ENH_VGAIN_" + index;
        }
        /// <summary>
        /// Walks the list in order and handles each index the same way a scalar setter would. The
        /// event name is "ENH_VGAIN_" plus the index. A list shorter than eight leaves the
        /// remaining entries unchanged. A ninth entry indexes past the eight-element array and
        /// throws after the first eight have been applied and saved.
        /// </summary>
        public virtual void SetDefaultVGain(string probeType, List<byte> vgains)
        {
            for (int i = 0; i < vgains.Count; ++i)
            {
                byte vgain = vgains[i];
                if (this.defaultVGain[i] != vgain)
                {
                    this.InvokeExamiantionDelegate("ENH_VGAIN_" + i, vgain.ToString());
                }
                this.defaultVGain[i] = vgain;
                this.Preferences.PutInt(KeyVGain(probeType, i), vgain);
            }
        }
        /// <summary>
        /// The index must be 0..7, the size of defaultVGain.
        /// </summary>
        public byte GetDefaultVGain(int index)
        {
            return this.defaultVGain[index];
        }
        #endregion

        #region 动态范围
        protected string KeyDynamicRange(string probeType)
        {
            return probeType + "_ENH_DYNAMIC_RANGE";
        }
        /// <summary>
        /// Raises "dr" on change. Unlike gain, the dynamic range has no clamping at load or at set.
        /// </summary>
        public virtual void SetDefaultDynamicRange(string probeType, int dr)
        {
            if (this.defaultDynamicRange != dr)
            {
                this.InvokeExamiantionDelegate("dr", dr.ToString());
            }
            this.defaultDynamicRange = dr;
            this.Preferences.PutInt(KeyDynamicRange(probeType), dr);
        }
        public virtual int DefaultDynamicRange()
        {
            return this.defaultDynamicRange;
        }
        #endregion

        #region (增强)聚焦点
        protected string KeyFocusPos(string probeType)
        {
            return probeType + "_ENH_FOCUS_POS";
        }
        /// <summary>
        /// Raises "focus" on change. This is the B-mode focus and is separate from the BC and BD
        /// focus fields.
        /// </summary>
        public virtual void SetDefaultFocusPos(string probeType, int fp)
        {
            if (this.defaultFocusPos != fp)
            {
                this.InvokeExamiantionDelegate("focus", fp.ToString());
            }
            this.defaultFocusPos = fp;
            this.Preferences.PutInt(KeyFocusPos(probeType), fp);
        }
        public virtual int DefaultFocusPos()
        {
            return this.defaultFocusPos;
        }
        #endregion

        #region 图像增强

        protected string KeyEnhanceLevel(string probeType)
        {
            return probeType + "_ENH_ENHANCE_LEVEL";
        }
        public virtual void SetDefaultEnhanceLevel(string probeType, int enhLevel)
        {
            // Levels outside 0..4 are dropped with no event and no persistence; a 5 leaves the
            // current level untouched.
            if (enhLevel < 0 || enhLevel > 4) return;

            if (this.defaultEnhanceLevel != enhLevel)
            {
                this.InvokeExamiantionDelegate("enhance", enhLevel.ToString());
            }
            this.defaultEnhanceLevel = enhLevel;
            this.Preferences.PutInt(KeyEnhanceLevel(probeType), enhLevel);
        }
        public virtual int GetDefaultEnhanceLevel()
        {
            return this.defaultEnhanceLevel;
        }
        #endregion

        #region Harmonic Key

        protected string KeyHarmonic(string probeType)
        {
            return probeType + "_ENH_HARMONIC";
        }
        /// <summary>
        /// The boolean is sent to the handler as "1" for true and "0" for false. Preferences store
        /// it through PutBoolean.
        /// </summary>
        public virtual void SetDefaultHarmonic(string probeType, bool harmonic)
        {
            if (this.defaultHarmonic != harmonic)
            {
                if (harmonic)
                {
                    this.InvokeExamiantionDelegate("harmonic", "1");
                }
                else
                {
                    this.InvokeExamiantionDelegate("harmonic", "0");
                }
            }
            this.defaultHarmonic = harmonic;
            this.Preferences.PutBoolean(KeyHarmonic(probeType), harmonic);
        }

        public virtual bool DefaultHarmonic()
        {
            return this.defaultHarmonic;
        }
        #endregion

        #region Acoustical Power Key

        protected string KeyAcousticalPower(string probeType)
        {
            return probeType + "_ENH_ACOUSTICAL";
        }
        /// <summary>
        /// 设置默认值，这个设置仅仅是设置一个值，而选择不同的声强时，而默认值是一个表。
        /// </summary>
        public virtual void SetDefaultAcousticalPower(string probeType, int fp)
        {
            // Raises "acousticalPower" on change, then updates the field and writes the value
            // under the "_ENH_ACOUSTICAL" key.
            if (this.defaultAcousticalPower != fp)
            {
                this.InvokeExamiantionDelegate("acousticalPower", fp.ToString());
            }
            this.defaultAcousticalPower = fp;
            this.Preferences.PutInt(KeyAcousticalPower(probeType), fp);
        }
        #endregion

        #region Compound Key
        protected string KeyCompound(string probeType)
        {
            return probeType + "_ENH_COMPOUND";
        }
        /// <summary>
        /// Same pattern as SetDefaultHarmonic, but the event name is "ENH_COMPOUND", with "1" or
        /// "0" as the value.
        /// </summary>
        public virtual void SetDefaultCompound(string probeType, bool compound)
        {
            if (this.defaultCompound != compound)
            {
                if (compound)
                {
                    this.InvokeExamiantionDelegate("ENH_COMPOUND", "1");
                }
                else
                {
                    this.InvokeExamiantionDelegate("ENH_COMPOUND", "0");
                }
            }
            this.defaultCompound = compound;
            this.Preferences.PutBoolean(KeyCompound(probeType), compound);
        }
        public virtual bool DefaultCompound()
        {
            return this.defaultCompound;
        }
        #endregion


        #region BC Color

        #region 起始点 StartPoint

        /// <summary>
        /// All BC preference keys put "_COLOR_BC_" between the probe type and the setting name.
        /// </summary>
        protected string keyBCStartPoint(string probeType)
        {
            return probeType + "_COLOR_BC_START_POINT";
        }

        /// <summary>
        /// Event names in the BC group mostly reuse the key suffix without the probe type, for
        /// example "COLOR_BC_START_POINT".
        /// </summary>
        public virtual void SetBcDefaultStartPoint(string probeType, int startPoint)
        {
            if (this.bcDefaultStartPoint != startPoint)
            {
                this.InvokeExamiantionDelegate("COLOR_BC_START_POINT", startPoint.ToString());
            }
            this.bcDefaultStartPoint = startPoint;
            this.Preferences.PutInt(this.keyBCStartPoint(probeType), this.bcDefaultStartPoint);
        }
        public virtual int BcDefaultStartPoint()
        {
            return this.bcDefaultStartPoint;
        }
        #endregion

        #region 音量 volume
        protected string keyBCVolume(string probeType)
        {
            return probeType + "_COLOR_BC_VOLUME";
        }
        public virtual void SetBcDefaultVolume(string probeType, int volume)
        {
            if (this.bcDefaultVolume != volume)
            {
                this.InvokeExamiantionDelegate("COLOR_BC_VOLUME", volume.ToString());
            }
            this.bcDefaultVolume = volume;
            this.Preferences.PutInt(keyBCVolume(probeType), this.bcDefaultVolume);
        }
        public virtual int BcDefaultVolume()
        {
            return this.bcDefaultVolume;
        }

        #endregion

        #region 范围的起始线 lineStart
        protected string keyBCLineStart(string probeType)
        {
            return probeType + "_COLOR_BC_LINE_START";
        }
        /// <summary>
        /// Sets only the start line. Nothing checks it against the stored end line.
        /// </summary>
        public virtual void SetBcDefaultLineStart(string probeType, int bcDefaultLineStart)
        {
            if (this.bcDefaultLineStart != bcDefaultLineStart)
            {
                this.InvokeExamiantionDelegate("COLOR_BC_LINE_START", bcDefaultLineStart.ToString());
            }
            this.bcDefaultLineStart = bcDefaultLineStart;
            this.Preferences.PutInt(keyBCLineStart(probeType), bcDefaultLineStart);
        }

        public virtual int BcDefaultLineStart()
        {
            return this.bcDefaultLineStart;
        }
        #endregion

        #region 范围的结束线 bcLineEnd

        protected string keyBCLineEnd(string probeType)
        {
            return probeType + "_COLOR_BC_LINE_END";
        }
        /// <summary>
        /// Sets only the end line. Nothing checks it against the stored start line.
        /// </summary>
        public virtual void SetBcDefaultLineEnd(string probeType, int bcDefaultLineEnd)
        {
            if (this.bcDefaultLineEnd != bcDefaultLineEnd)
            {
                this.InvokeExamiantionDelegate("COLOR_BC_LINE_END", bcDefaultLineEnd.ToString());
            }
            this.bcDefaultLineEnd = bcDefaultLineEnd;
            this.Preferences.PutInt(keyBCLineEnd(probeType), bcDefaultLineEnd);
        }

        public virtual int BcDefaultLineEnd()
        {
            return this.bcDefaultLineEnd;
        }
        #endregion


        #region 焦距区
        protected string keyBCFocusPos(string probeType)
        {
            return probeType + "_COLOR_BC_FOCUS_POS";
        }
        public virtual void SetBcDefaultFocusPos(string probeType, int bcDefaultFocusPos)
        {
            if (this.bcDefaultFocusPos != bcDefaultFocusPos)
            {
                this.InvokeExamiantionDelegate("COLOR_BC_FOCUS_POS", bcDefaultFocusPos.ToString());
            }
            this.bcDefaultFocusPos = bcDefaultFocusPos;
            this.Preferences.PutInt(keyBCFocusPos(probeType), bcDefaultFocusPos);
        }

        public virtual int BcDefaultFocusPos()
        {
            return this.bcDefaultFocusPos;
        }
        #endregion

        #region 增益
        protected string keyBCGain(string probeType)
        {
            return probeType + "_COLOR_BC_GAIN";
        }
        public virtual void SetBcDefaultGain(string probeType, int bcDefaultGain)
        {
            if (this.bcDefaultGain != bcDefaultGain)
            {
                this.InvokeExamiantionDelegate("COLOR_BC_GAIN", bcDefaultGain.ToString());
            }
            this.bcDefaultGain = bcDefaultGain;
            this.Preferences.PutInt(keyBCGain(probeType), bcDefaultGain);
        }

        public virtual int BcDefaultGain()
        {
            return this.bcDefaultGain;
        }
        #endregion
        #region 转向
        protected string keyBCSteerIndex(string probeType)
        {
            return probeType + "_COLOR_BC_STEER_INDEX";
        }
        /// <summary>
        /// Stores a steer index as given, with no range check.
        /// </summary>
        public virtual void SetBcDefaultSteerIndex(string probeType, int bcDefaultSteerIndex)
        {
            if (this.bcDefaultSteerIndex != bcDefaultSteerIndex)
            {
                this.InvokeExamiantionDelegate("COLOR_BC_STEER_INDEX", bcDefaultSteerIndex.ToString());
            }
            this.bcDefaultSteerIndex = bcDefaultSteerIndex;
            this.Preferences.PutInt(keyBCSteerIndex(probeType), bcDefaultSteerIndex);
        }

        public virtual int BcDefaultSteerIndex()
        {
            return this.bcDefaultSteerIndex;
        }
        #endregion


        #region PRF 脉冲重复频率
        protected string keyBCPRFIndex(string probeType)
        {
            return probeType + "_COLOR_BC_PRF_INDEX";
        }

        /// <summary>
        /// The event name is "bc_PRF" rather than a key-style name, so handlers have to match that
        /// exact string.
        /// </summary>
        public virtual void SetBCDefaultPRFIndex(string probeType, int prfIndex)
        {
            if (this.bcDefaultPRFIndex != prfIndex)
            {
                this.InvokeExamiantionDelegate("bc_PRF", prfIndex.ToString());
            }
            this.bcDefaultPRFIndex = prfIndex;
            this.Preferences.PutInt(keyBCPRFIndex(probeType), this.bcDefaultPRFIndex);
        }

        public virtual int BcDefaultPRFIndex()
        {
            return this.bcDefaultPRFIndex;
        }
        #endregion

        #region WF 滤波
        protected string keyBCWFIndex(string probeType)
        {
            return probeType + "_COLOR_BC_WF_INDEX";
        }

        /// <summary>
        /// Raises "bc_WF" on change. The loaded default for this index is 5.
        /// </summary>
        public virtual void SetBcDefaultWFIndex(string probeType, int wfIndex)
        {
            if (this.bcDefaultWFIndex != wfIndex)
            {
                this.InvokeExamiantionDelegate("bc_WF", wfIndex.ToString());
            }
            this.bcDefaultWFIndex = wfIndex;
            this.Preferences.PutInt(keyBCWFIndex(probeType), this.bcDefaultWFIndex);
        }

        public virtual int BcDefaultWFIndex()
        {
            return this.bcDefaultWFIndex;
        }
        #endregion
        #endregion

        #region BD Color
        #region 起始点 StartPoint

        /// <summary>
        /// All BD preference keys put "_COLOR_BD_" between the probe type and the setting name.
        /// </summary>
        protected string keyBDStartPoint(string probeType)
        {
            return probeType + "_COLOR_BD_START_POINT";
        }

        public virtual void SetBdDefaultStartPoint(string probeType, int bdDefaultStartPoint)
        {
            if (this.bdDefaultStartPoint != bdDefaultStartPoint)
            {
                this.InvokeExamiantionDelegate("COLOR_BD_START_POINT", bdDefaultStartPoint.ToString());
            }
            this.bdDefaultStartPoint = bdDefaultStartPoint;
            this.Preferences.PutInt(keyBDStartPoint(probeType), this.bdDefaultStartPoint);
        }

        public virtual int BdDefaultStartPoint()
        {
            return this.bdDefaultStartPoint;
        }
        #endregion


        #region 取样门音量索引 bdDefaultVolumeIndex
        protected string keyBDVolumeIndex(string probeType)
        {
            return probeType + "_COLOR_BD_VOLUME_INDEX";
        }
        /// <summary>
        /// Stores an index for the BD volume, not a raw volume as the BC group does. It is raised
        /// as "COLOR_BD_VOLUME_INDEX".
        /// </summary>
        public virtual void SetBdDefaultVolumeIndex(string probeType, int bdDefaultVolumeIndex)
        {
            if (this.bdDefaultVolumeIndex != bdDefaultVolumeIndex)
            {
                this.InvokeExamiantionDelegate("COLOR_BD_VOLUME_INDEX", bdDefaultVolumeIndex.ToString());
            }
            this.bdDefaultVolumeIndex = bdDefaultVolumeIndex;
            this.Preferences.PutInt(keyBDVolumeIndex(probeType), bdDefaultVolumeIndex);
        }

        public virtual int BdDefaultVolumeIndex()
        {
            return this.bdDefaultVolumeIndex;
        }
        #endregion 

        #region 线性位置 bdLinePos

        protected string keyBDLinePos(string probeType)
        {
            return probeType + "_COLOR_BD_LINE_POS";
        }
        public virtual void SetBdDefaultLinePos(string probeType, int bdDefaultLinePos)
        {
            if (this.bdDefaultLinePos != bdDefaultLinePos)
            {
                this.InvokeExamiantionDelegate("COLOR_BD_LINE_POS", bdDefaultLinePos.ToString());
            }
            this.bdDefaultLinePos = bdDefaultLinePos;
            this.Preferences.PutInt(keyBDLinePos(probeType), bdDefaultLinePos);
        }

        public virtual int BdDefaultLinePos()
        {
            return this.bdDefaultLinePos;
        }
        #endregion

        #region 角度 bdAngle
        protected string keyBDAngle(string probeType)
        {
            return probeType + "_COLOR_BD_ANGLE";
        }
        public virtual void SetBdDefaultAngle(string probeType, int bdDefaultAngle)
        {
            if (this.bdDefaultAngle != bdDefaultAngle)
            {
                this.InvokeExamiantionDelegate("COLOR_BD_ANGLE", bdDefaultAngle.ToString());
            }
            this.bdDefaultAngle = bdDefaultAngle;
            this.Preferences.PutInt(keyBDAngle(probeType), bdDefaultAngle);
        }

        public virtual int BdDefaultAngle()
        {
            return this.bdDefaultAngle;
        }
        #endregion

        #region 动态范围 bdDynamicRange
        protected string keyBDDynamicRange(string probeType)
        {
            return probeType + "_COLOR_BD_DYNAMIC_RANGE";
        }
        public virtual void SetBdDefaultDynamicRange(string probeType, int bdDefaultDynamicRange)
        {
            if (this.bdDefaultDynamicRange != bdDefaultDynamicRange)
            {
                this.InvokeExamiantionDelegate("COLOR_BD_DYNAMIC_RANGE", bdDefaultDynamicRange.ToString());
            }
            this.bdDefaultDynamicRange = bdDefaultDynamicRange;
            this.Preferences.PutInt(keyBDDynamicRange(probeType), bdDefaultDynamicRange);
        }

        public virtual int BdDefaultDynamicRange()
        {
            return this.bdDefaultDynamicRange;
        }
        #endregion


        #region 焦点区 
        protected string keyBDFocusPos(string probeType)
        {
            return probeType + "_COLOR_BD_FOCUS_POS";
        }
        public virtual void SetBdDefaultFocusPos(string probeType, int bdDefaultFocusPos)
        {
            if (this.bdDefaultFocusPos != bdDefaultFocusPos)
            {
                this.InvokeExamiantionDelegate("COLOR_BD_FOCUS_POS", bdDefaultFocusPos.ToString());
            }
            this.bdDefaultFocusPos = bdDefaultFocusPos;
            this.Preferences.PutInt(keyBDFocusPos(probeType), bdDefaultFocusPos);
        }

        public virtual int BdDefaultFocusPos()
        {
            return this.bdDefaultFocusPos;
        }
        #endregion

        #region 增益组
        protected string keyBDGain(string probeType)
        {
            return probeType + "_COLOR_BD_GAIN";
        }
        public virtual void SetBdDefaultGain(string probeType, int bdDefaultGain)
        {
            if (this.bdDefaultGain != bdDefaultGain)
            {
                this.InvokeExamiantionDelegate("COLOR_BD_GAIN", bdDefaultGain.ToString());
            }
            this.bdDefaultGain = bdDefaultGain;
            this.Preferences.PutInt(keyBDGain(probeType), bdDefaultGain);
        }

        public virtual int BdDefaultGain()
        {
            return this.bdDefaultGain;
        }
        #endregion


        #region 转向能力
        /// <summary>
        /// The helper's name differs from the suffix it builds, "_COLOR_BD_STEER_INDEX". That
        /// suffix is the key the constructor loads from.
        /// </summary>
        protected string keyBDSteer(string probeType)
        {
            return probeType + "_COLOR_BD_STEER_INDEX";
        }
        public virtual void SetBdDefaultSteerIndex(string probeType, int bdDefaultSteerIndex)
        {
            if (this.bdDefaultSteerIndex != bdDefaultSteerIndex)
            {
                this.InvokeExamiantionDelegate("COLOR_BD_STEER_INDEX", bdDefaultSteerIndex.ToString());
            }
            this.bdDefaultSteerIndex = bdDefaultSteerIndex;
            this.Preferences.PutInt(keyBDSteer(probeType), bdDefaultSteerIndex);
        }

        public virtual int BdDefaultSteerIndex()
        {
            return this.bdDefaultSteerIndex;
        }
        #endregion




        #region PRF 脉冲重复频率
        protected string keyBDPRFIndex(string probeType)
        {
            return probeType + "_COLOR_BD_PRF_INDEX";
        }

        /// <summary>
        /// Raises "bd_PRF" on change, mirroring "bc_PRF" in the BC group.
        /// </summary>
        public virtual void SetBdDefaultPRFIndex(string probeType, int bdDefaultPRFIndex)
        {
            if (this.bdDefaultPRFIndex != bdDefaultPRFIndex)
            {
                this.InvokeExamiantionDelegate("bd_PRF", bdDefaultPRFIndex.ToString());
            }
            this.bdDefaultPRFIndex = bdDefaultPRFIndex;
            this.Preferences.PutInt(keyBDPRFIndex(probeType), this.bdDefaultPRFIndex);
        }

        public virtual int BdDefaultPRFIndex()
        {
            return this.bdDefaultPRFIndex;
        }
        #endregion


        #endregion
    }
}
