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
    }

    public delegate void EVRELIOSaveDriverParmetersDelegate(string key, string value);
}
