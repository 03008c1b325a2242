/*
 * A length measure that passes its own full type name to the base class and sets a fixed display
 * label.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureFuzhijiSeparationDistance : USMeasureLength
    {
        public USMeasureFuzhijiSeparationDistance(string measureDispalyName) : base(typeof(USMeasureFuzhijiSeparationDistance).ToString())
        {
            MeasureNameInfoName = "腹直肌分离距离";
        }
    }
}
