/*
 * A length measure that passes its full type name to the base and sets a fixed display label.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureBiniaojiThickness : USMeasureLength
    {
        public USMeasureBiniaojiThickness(string measureDisplayName) : base(typeof(USMeasureBiniaojiThickness).ToString())
        {
            MeasureNameInfoName = "逼尿肌厚度";
        }
    }
}
