namespace FenvoDex
{
    /// <summary>
    /// The kind of a mark on a frozen image; USMarkGroup keeps one list per kind.
    /// </summary>
    public enum MarkTypeEnum
    {
        MARK_UNKOWN,
        MARK_MEASURE,
        MARK_ANNOTATE,
        MARK_ARROW
    }

    /// <summary>
    /// Anchor icon types beyond the measures' 0-4 (USViewerTools.GetAnchorBitmap).
    /// </summary>
    public enum _AnchorType
    {
        箭头 = 5
    }
}
