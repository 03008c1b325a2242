namespace FenvoDex.USMeasures
{
    /// <summary>
    /// Gives the screen position of an anchor from its stored (scan or canvas-fraction) location.
    /// </summary>
    public delegate (double X, double Y) Convert2NoPixelCoordinateDelegte(Anchor anchor);
}
