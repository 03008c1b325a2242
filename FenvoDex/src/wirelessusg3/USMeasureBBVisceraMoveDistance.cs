/*
 * A USMeasureBBLength that only sets MeasureNameInfoName to the Chinese text for organ movement
 * distance.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureBBVisceraMoveDistance : USMeasureBBLength
    {
        public USMeasureBBVisceraMoveDistance(string Meas_info_LENGTH) : base(Meas_info_LENGTH)
        {
            MeasureNameInfoName = "脏器移动距离";
        }
    }
}
