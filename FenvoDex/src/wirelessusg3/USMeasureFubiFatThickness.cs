/*
 * A length measure that passes its full type name to the base and sets a fixed display label.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureFubiFatThickness : USMeasureLength
    {
        public USMeasureFubiFatThickness(string measureDisplayName) : base(typeof(USMeasureFubiFatThickness).ToString())
        {
            MeasureNameInfoName = "腹壁脂肪厚度";
        }
    }
}
