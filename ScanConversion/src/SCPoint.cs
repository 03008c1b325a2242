namespace ScanConversion.ScanConversionPackage
{
    /// <summary>
    /// A point either in raw scan space (x = line, y = sample) or in destination pixels.
    /// </summary>
    public class SCPoint
    {
        public double x { get; set; }
        public double y { get; set; }

        public SCPoint()
        {
        }

        public SCPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
