using System;
using System.Globalization;
using System.Windows.Data;

namespace FenvoDex.Converters
{
    /// <summary>
    /// Turns a needle end coordinate into the Canvas.Left/Top of the tip dot so that the dot is
    /// centred on it (Dimension2Needle draws the dot 2 px wide).
    /// </summary>
    public class EllipsePositionConverter : IValueConverter
    {
        private const double TipRadius = 1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value - TipRadius;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
