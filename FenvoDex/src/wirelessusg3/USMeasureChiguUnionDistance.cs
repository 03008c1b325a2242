/*
 * A length measure that passes its full type name to the base class and sets a fixed display
 * label.
 */
namespace FenvoDex.wirelessusg3
{
    public class USMeasureChiguUnionDistance : USMeasureLength
    {
        public USMeasureChiguUnionDistance(string measuredisplayname) : base(typeof(USMeasureChiguUnionDistance).ToString())
        {
            MeasureNameInfoName = "耻骨联合距离";
        }
    }
}
