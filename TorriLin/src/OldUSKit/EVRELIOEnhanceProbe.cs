/*
 * Adds the enhance-mode table and its stored defaults to a probe. The getters read
 * EnhanceParameter and return 0 for any index outside its arrays instead of throwing. Each default
 * is read from Preferences under ExaminationMark plus an "_ENH_" suffix, with a fixed fallback.
 * Each setter reads the stored value through the matching getter before SaveDefault writes the new
 * one, so the driver key is sent only when the value changes.
 */
namespace TorriLin.OldUSKit
{
    /// <summary>
    /// A probe with the enhanced B-mode: focus table, compound steering, biopsy enhance angles
    /// (EnhanceParameter) and the enhance defaults (harmonic, dynamic range, focus, compound,
    /// enhance level).
    /// </summary>
    public class EVRELIOEnhanceProbe : EVRELIOProbe
    {
        /// <summary>
        /// The arrays start empty rather than null, so lookups on a new probe return 0.
        /// </summary>
        public class ENHANCE_PARAMETER
        {
            public int Version;
            public int FocusLevel;
            public int FocusCount;
            /// <summary>
            /// Focus depths per level: FocusPos[level][pos].
            /// </summary>
            public float[][] FocusPos = new float[0][];
            public float Pitch;
            public float CompoundAngle;
            public int CompoundLevel;
            public int[] CompoundSteer = new int[0];
            public float[] BiopsyEnhanceAngle = new float[0];
        }

        public ENHANCE_PARAMETER EnhanceParameter { get; set; } = new ENHANCE_PARAMETER();

        public EVRELIOEnhanceProbe(string ssid) : base(ssid)
        {
            // Set here so every enhance probe reports itself as one without the caller setting the
            // flag.
            IsEnhanceProbe = true;
        }

        public virtual int GetCompoundLevel()
        {
            return EnhanceParameter.CompoundLevel;
        }

        public virtual int GetCompoundSteer(int index)
        {
            int[] steers = EnhanceParameter.CompoundSteer;
            return index >= 0 && index < steers.Length ? steers[index] : 0;
        }

        public virtual int GetFocusLevel()
        {
            return EnhanceParameter.FocusLevel;
        }

        public virtual int GetFocusCount()
        {
            return EnhanceParameter.FocusCount;
        }

        public virtual float GetFocusPos(int level, int pos)
        {
            float[][] table = EnhanceParameter.FocusPos;
            // The table may be ragged: level is checked against the outer array, then pos against
            // that level's own row. With rows of 3 and 2 entries, GetFocusPos(1, 2) returns 0,
            // while GetFocusPos(0, 2) returns the third depth of row 0.
            if (level < 0 || level >= table.Length || pos < 0 || pos >= table[level].Length)
            {
                return 0;
            }
            return table[level][pos];
        }

        public virtual float GetPitch()
        {
            return EnhanceParameter.Pitch;
        }

        public virtual float GetCompoundAngle()
        {
            return EnhanceParameter.CompoundAngle;
        }

        public virtual float GetBiopsyEnhanceAngle(int index)
        {
            float[] angles = EnhanceParameter.BiopsyEnhanceAngle;
            return index >= 0 && index < angles.Length ? angles[index] : 0;
        }

        public virtual bool DefaultHarmonic()
        {
            return Preferences.GetBoolean(ExaminationMark + "_ENH_HARMONIC", false);
        }

        public virtual void SetDefaultHarmonic(bool harmonic)
        {
            // DefaultHarmonic() is evaluated before SaveDefault writes, so it yields the old
            // value. The bool goes to the driver as "1" or "0".
            SaveDefault("_ENH_HARMONIC", "harmonic", harmonic, DefaultHarmonic());
        }

        public virtual int DefaultDynamicRange()
        {
            return Preferences.GetInt(ExaminationMark + "_ENH_DYNAMIC_RANGE", 70);
        }

        public virtual void SetDefaultDynamicRange(int dr)
        {
            SaveDefault("_ENH_DYNAMIC_RANGE", "dr", dr, DefaultDynamicRange());
        }

        /// <summary>
        /// Falls back to 3 when nothing is stored under this examination mark.
        /// </summary>
        public virtual int DefaultFocusPos()
        {
            return Preferences.GetInt(ExaminationMark + "_ENH_FOCUS_POS", 3);
        }

        public virtual void SetDefaultFocusPos(int focusPos)
        {
            SaveDefault("_ENH_FOCUS_POS", "focus", focusPos, DefaultFocusPos());
        }

        public virtual bool DefaultCompound()
        {
            return Preferences.GetBoolean(ExaminationMark + "_ENH_COMPOUND", false);
        }

        public virtual void SetDefaultCompound(bool compound)
        {
            // "ENH_COMPOUND" is the key sent to SaveDriverParmeters; the stored key still gets the
            // examination mark prefix.
            SaveDefault("_ENH_COMPOUND", "ENH_COMPOUND", compound, DefaultCompound());
        }

        public virtual int GetDefaultEnhanceLevel()
        {
            return Preferences.GetInt(ExaminationMark + "_ENH_ENHANCE_LEVEL", 0);
        }

        public virtual void SetDefaultEnhanceLevel(int enhLevel)
        {
            // The enhance level falls back to 0 when unset, so the first save of 0 sends nothing
            // to the driver.
            SaveDefault("_ENH_ENHANCE_LEVEL", "enhance", enhLevel, GetDefaultEnhanceLevel());
        }
    }
}
