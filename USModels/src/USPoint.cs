namespace USModels
{
    /// <summary>
    /// A point in sample space (X = line, Y = sample) or in image pixels, as the caller uses it.
    /// </summary>
    public struct USPoint
    {
        public double X;
        public double Y;

        public USPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
