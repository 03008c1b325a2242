using System;
using System.Globalization;
using System.Windows.Data;
using FenvoDex.Model;

namespace FenvoDex.Converters
{
    /// <summary>
    /// Gives one end coordinate of a needle edge line: the needle end moved by half the needle
    /// width at right angles to the needle. The parameter is a LineStrModel naming the needle
    /// line and the wanted coordinate: "x1", "y1", "x2", "y2" for the left edge, "Rx1" .. "Ry2"
    /// for the right edge.
    /// </summary>
    public class PointOffsetConverter : IValueConverter
    {
        /// <summary>
        /// Needle width in pixels, shared by all instances (IntersectionPointPage.NeedleWidth).
        /// </summary>
        public static double StaticNeedleWidth = 30;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LineStrModel model = (LineStrModel)parameter;
            var line = model.Line;
            double dx = line.X2 - line.X1;
            double dy = line.Y2 - line.Y1;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length == 0)
            {
                return value;
            }
            // Unit normal of the needle, scaled to half the width; the right edge takes the other side.
            double half = StaticNeedleWidth / 2;
            double nx = -dy / length * half;
            double ny = dx / length * half;
            switch (model.DestName)
            {
                case "x1": return line.X1 + nx;
                case "y1": return line.Y1 + ny;
                case "x2": return line.X2 + nx;
                case "y2": return line.Y2 + ny;
                case "Rx1": return line.X1 - nx;
                case "Ry1": return line.Y1 - ny;
                case "Rx2": return line.X2 - nx;
                case "Ry2": return line.Y2 - ny;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
