namespace FenvoDex.Model
{
    /// <summary>
    /// Which trace a magnetic value chart shows: one axis, or the field magnitude.
    /// </summary>
    public enum XAxisShow
    {
        X,
        Y,
        Z,
        Sqrt
    }
}
