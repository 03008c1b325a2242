/*
 * An angle measure that passes its argument to the base and sets a fixed label.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureGangzhichangAngle : USMeasureAngle
    {
        public USMeasureGangzhichangAngle(string Meas_info_ANGLE) : base(Meas_info_ANGLE)
        {
            MeasureNameInfoName = "肛直肠角";
        }
    }
}
