using System;
using System.Globalization;
using System.Windows.Data;
using FenvoDex.Model;

namespace FenvoDex.Converters
{
    /// <summary>
    /// Gives one end coordinate of the needle's trajectory line: the needle line extended from
    /// row 0 to row 1000, as IntersectionPointPage.UpdateTraceLine draws it. The
    /// parameter is a LineStrModel naming the needle line and "x1", "y1", "x2" or "y2".
    /// </summary>
    public class Needle2TraceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LineStrModel model = (LineStrModel)parameter;
            var line = model.Line;
            // Line A·u + B·v + C = 0 through both needle ends.
            double A = line.Y2 - line.Y1;
            double B = line.X1 - line.X2;
            double C = line.X2 * line.Y1 - line.X1 * line.Y2;
            if (A == 0 || B == 0)
            {
                return 0.0;
            }
            switch (model.DestName)
            {
                case "x1": return -C / A;
                case "y1": return 0.0;
                case "x2": return -(B * 1000 + C) / A;
                case "y2": return 1000.0;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
