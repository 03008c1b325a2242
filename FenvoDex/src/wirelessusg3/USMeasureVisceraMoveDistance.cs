/*
 * A length measure that passes its full type name to the base class and sets a fixed display
 * label.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureVisceraMoveDistance : USMeasureLength
    {
        public USMeasureVisceraMoveDistance(string measureDispalyName) : base(typeof(USMeasureVisceraMoveDistance).ToString())
        {
            MeasureNameInfoName = "脏器移动距离";
        }
    }
}
