/*
 * A USMeasureBBLength that only sets MeasureNameInfoName to the Chinese text for endometrial
 * thickness.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureBBZigongNeimoThickness : USMeasureBBLength
    {
        public USMeasureBBZigongNeimoThickness(string Meas_info_LENGTH) : base(Meas_info_LENGTH)
        {
            MeasureNameInfoName = "子宫内膜厚度";
        }
    }
}
