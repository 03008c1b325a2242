/*
 * Holds one frame's raw colour-flow samples and the settings they were acquired with. GenerateBy
 * builds an instance from a USRawColor and copies each field across under the same name, except
 * FocusPos. FocusPos is resolved through the colour parameters.
 */
using TorriLin.OldUSKit;
using OldUSKit.OldUSKit;
using USModels;

namespace TorriLin.OldUSKit {
    public class EVRELIORawColor {
        /// <summary>
        /// uSRawColor.focusPos is used as an index into colorParameter.focusPos, and the looked-up
        /// value cast to int is stored, not the index. That index must be valid for the focusPos
        /// table. PRF and F0 are not set here and stay 0 until assigned.
        /// </summary>
        public static EVRELIORawColor GenerateBy(global::OldUSKit.OldUSKit.USRawColor uSRawColor,
            USModels.IMAGING_COLOR_PARAMETER colorParameter) {
            return new EVRELIORawColor {
                ColorData = uSRawColor.colorData,
                SampleStart = uSRawColor.sampleStart,
                SampleEnd = uSRawColor.sampleEnd,
                SteerDegree = uSRawColor.steerDegree,
                Gain = uSRawColor.gain,
                FocusPos = (int)colorParameter.focusPos[uSRawColor.focusPos],
                LineStart = uSRawColor.lineStart,
                LineEnd = uSRawColor.lineEnd,
                Lines = uSRawColor.lines,
                InterpolatedColorData = uSRawColor.interpolatedColorData
            };
        }

        public sbyte[] ColorData {
            get;
            set;
        }

        public int SampleStart {
            get;
            set;
        }

        public int SampleEnd {
            get;
            set;
        }

        public int SteerDegree {
            get;
            set;
        }

        public int Gain {
            get;
            set;
        }

        public int FocusPos {
            get;
            set;
        }

        public int LineStart {
            get;
            set;
        }

        public int LineEnd {
            get;
            set;
        }

        /// <summary>
        /// GenerateBy replaces this 16-entry default with the source frame's Lines.
        /// </summary>
        public int[] Lines {
            get;
            set;
        } = new int[16];


        public sbyte[] InterpolatedColorData {
            get;
            set;
        }

        public int PRF {
            get;
            set;
        }

        public double F0 {
            get;
            set;
        }
    }
}
