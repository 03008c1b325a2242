/*
 * A USMeasureBBLength that only sets MeasureNameInfoName to the Chinese text for abdominal wall
 * fat thickness.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureBBFubiFatThickness : USMeasureBBLength
    {
        public USMeasureBBFubiFatThickness(string Meas_info_LENGTH) : base(Meas_info_LENGTH)
        {
            MeasureNameInfoName = "腹壁脂肪厚度";
        }
    }
}
