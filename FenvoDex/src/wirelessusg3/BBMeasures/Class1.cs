/*
 * Declares an empty internal class with no members or behavior.
 */
namespace FenvoDex.wirelessusg3.BBMeasures
{
    class Class1
    {
    }
}
