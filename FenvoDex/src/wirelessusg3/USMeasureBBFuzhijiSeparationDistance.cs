/*
 * A USMeasureBBLength that only sets MeasureNameInfoName to the Chinese text for rectus abdominis
 * separation distance.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureBBFuzhijiSeparationDistance : USMeasureBBLength
    {
        public USMeasureBBFuzhijiSeparationDistance(string Meas_info_LENGTH) : base(Meas_info_LENGTH)
        {
            MeasureNameInfoName = "腹直肌分离距离";
        }
    }
}
