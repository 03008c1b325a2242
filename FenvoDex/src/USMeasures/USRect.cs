namespace FenvoDex
{
    /// <summary>
    /// A rectangle on the measure canvas, in canvas pixels: where a result label sits and the
    /// area in which a measure's anchors may move.
    /// </summary>
    public class USRect
    {
        public double left;
        public double top;
        public double width;
        public double height;

        public USRect(double left, double top, double width, double height)
        {
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// A copy moved by (x, y).
        /// </summary>
        public USRect Offset(double x, double y)
        {
            return new USRect(left + x, top + y, width, height);
        }

        public bool PointInRect(float x, float y)
        {
            return x >= left && x <= left + width && y >= top && y <= top + height;
        }
    }
}
