/*
 * Holds a color image as an enhance image that reports IsColorExImage as true, and carries its
 * color parameters and data in RawColor. EVRELIORawExColor.GenerateBy builds that data from the
 * kit's USRawExColor record. It copies the scalar settings one by one, looks up the focus position
 * in the imaging parameters, and copies both data arrays into new arrays.
 */
using System;

namespace TorriLin.OldUSKit
{
    public class EVRELIOColorExImage : EVRELIOEnhanceImage
    {
        public EVRELIORawExColor RawColor { get; set; }

        public override bool IsColorExImage()
        {
            return true;
        }
    }

    public class EVRELIORawExColor
    {

        /// <summary>
        /// FocusPos is not taken directly: rawExColor.focusPos is an index into
        /// COLOR_EX_PARAMETER.bcFocusPos, and the entry found there is cast to int. For example,
        /// index 2 holding 30.7 gives 30. An index outside bcFocusPos fails before anything is
        /// returned.
        /// </summary>
        public static EVRELIORawExColor GenerateBy(global::OldUSKit.OldUSKit. USRawExColor rawExColor, global::OldUSKit.OldUSKit.USColorExProbe.IMAGING_COLOR_EX_PARAMETER COLOR_EX_PARAMETER)
        {
            EVRELIORawExColor ret = new EVRELIORawExColor();
            ret.SampleStart = rawExColor.sampleStart;
            ret.SampleEnd = rawExColor.sampleEnd;
            ret.SteerDegree = rawExColor.steerDegree;
            ret.LineStart = rawExColor.lineStart;
            ret.LineEnd = rawExColor.lineEnd;
            ret.Gain = rawExColor.gain;
            ret.FocusPos = (int)COLOR_EX_PARAMETER.bcFocusPos[rawExColor.focusPos];
            ret.PRF = rawExColor.PRF;
            ret.F0 = rawExColor.f0;
            ret.WFIndex = rawExColor.WFIndex;

            // The arrays are allocated at the source's length and then filled with Array.Copy, so
            // later writes to the kit's buffers do not reach this object. A null source array
            // throws at .Length.
            ret.RawColorData = new byte[rawExColor.rawColorData.Length];
            Array.Copy(rawExColor.rawColorData, ret.RawColorData, ret.RawColorData.Length);

            ret.ProcedColorData = new sbyte[rawExColor.procedColorData.Length];
            Array.Copy(rawExColor.procedColorData, ret.ProcedColorData, ret.ProcedColorData.Length);

            return ret;
        }

        //
        // Summary:
        //     采样起始行
        public int SampleStart { get; set; }
        //
        // Summary:
        //     采样结束行
        public int SampleEnd { get; set; }
        //
        // Summary:
        //     偏转角度
        public int SteerDegree { get; set; }
        //
        // Summary:
        //     行起点
        public int LineStart { get; set; }
        //
        // Summary:
        //     行终点
        public int LineEnd { get; set; }
        //
        // Summary:
        //     增益
        public int Gain { get; set; }
        //
        // Summary:
        //     焦点位置
        public int FocusPos { get; set; }
        //
        // Summary:
        //     PRF
        public int PRF { get; set; }
        //
        // Summary:
        //     F方向中心频率
        public double F0 { get; set; }
        //
        // Summary:
        //     PRP时不同PRF滤波器组的组编号
        public int WFIndex { get; set; }

        public byte[] RawColorData { get; set; }
        public sbyte[] ProcedColorData { get; set; }
    }
}
