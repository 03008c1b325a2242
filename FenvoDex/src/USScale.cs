namespace FenvoDex
{
    /// <summary>
    /// The scale mark among a picture's marks, which the PW half viewer redraws when the depth
    /// scale changes. No part of the program creates one, so a mark group holds none.
    /// </summary>
    public class USScale : USMark
    {
    }

    public static class USMarkGroupScaleExtensions
    {
        /// <summary>
        /// The group's scale mark: none, since the group keeps only measures, annotations and arrows.
        /// </summary>
        public static USMark getScaleMark(this USMarkGroup group)
        {
            return null;
        }
    }
}
