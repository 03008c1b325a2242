namespace USModels
{
    /// <summary>
    /// Integer index record for compound lookup, with line and sample positions plus fractional
    /// parts.
    /// </summary>
    public struct COMPOUND_INDEX
    {
        public short covered;
        public short line;
        public short sample;
        public short @partial;
        public short linePartial;
        public short samplePartial;
    }

    public struct DSC_INDEX
    {
        public ushort uiAlpha;
        public ushort uiLine;
        public ushort uiSample;
        public ushort uiPartLine;
        public ushort uiPartSample;
    }

    /// <summary>
    /// Values are fixed integers and may be matched by number elsewhere.
    /// </summary>
    public enum ProbeMode : int
    {
        MODE_B = 0,
        MODE_BM = 1,
        MODE_COLOR = 2,
        MODE_PDI = 3,
        MODE_PW = 4,
        MODE_CD = 5,
        MODE_BB = 6,

        // Names the kits and viewers use. A name meaning the same imaging mode as another shares
        // its value, so a mode stored by one kit compares equal to the other kit's name for it.
        B = MODE_B,
        M = MODE_BM,
        CPW = MODE_CD,
        PW = MODE_PW,
        CW = 7,
        M_NONE = 8,
        M_2D = MODE_B,
        M_COLOR = MODE_COLOR,
        M_PDI = MODE_PDI,
        M_PW = MODE_PW,
        M_PA_COLOR = 9,
        ProbeMode_B = MODE_B,
        ProbeMode_B_NRM = 10,
        ProbeMode_BC = MODE_COLOR,
        ProbeMode_BP = MODE_PDI,
        ProbeMode_BD = MODE_PW,
        NK_MODE_BC = MODE_COLOR,
        NK_MODE_PW = MODE_PW,
        COLOR_DOPPLER = MODE_COLOR,
        PW_DOPPLER = MODE_PW,
        CW_DOPPLER = CW,
    }

    public delegate void EVRELIOSaveDriverParmetersDelegate(string key, string value);
}
