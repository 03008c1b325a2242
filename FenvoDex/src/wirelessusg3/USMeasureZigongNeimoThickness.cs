/*
 * A length measure that passes its full type name to the base class and sets a fixed display
 * label.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureZigongNeimoThickness : USMeasureLength
    {
        public USMeasureZigongNeimoThickness(string measureDispalyName) : base(typeof(USMeasureZigongNeimoThickness).ToString())
        {
            MeasureNameInfoName = "子宫内膜厚度";
        }
    }
}
