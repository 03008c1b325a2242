/*
 * An angle measure, built through the USMeasureAngle base, with a fixed display label.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureNiaodaoSlantAngle : USMeasureAngle
    {

        public USMeasureNiaodaoSlantAngle(string Meas_info_ANGLE) : base("")
        {
            MeasureNameInfoName = "尿道倾斜角";
        }
    }
}
