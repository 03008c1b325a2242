using TorriLin.OldUSKit;
using ScanConversion.ScanConversionPackage;

namespace TorriLin.EVRELIOProbeManuals
{
    /// <summary>
    /// Per-probe defaults used when a raw image lacks explicit geometry or a grey map.
    /// </summary>
    public interface ISUSProbeManual
    {
        /// <summary>
        /// 获得基于此探头的扫描模式
        /// </summary>
        /// <returns></returns>
        SCScanMode GetScanMode(EVRELIORawImage rawImage);

        /// <summary>
        /// 获得基于此探头的灰度线性变化图
        /// </summary>
        /// <returns></returns>
        SCGrayMap GetGrayMap(EVRELIORawImage rawImage);

        /// <summary>
        /// 获得线数
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        int GetLineCount(EVRELIORawImage rawImage);

        /// <summary>
        /// 获得采样数
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        int GetSampleCount(EVRELIORawImage rawImage);

        /// <summary>
        /// 获得这幅图的发射频率
        /// </summary>
        /// <returns></returns>
        double GetFrequency(EVRELIORawImage rawImage);

        /// <summary>
        /// 是否为线阵探头
        /// </summary>
        /// <returns></returns>
        bool IsLinearProbe(EVRELIORawImage rawImage);

        /// <summary>
        /// 获得死区深度
        /// </summary>
        /// <returns></returns>
        double GetDeadRegion(EVRELIORawImage rawImage);

        /// <summary>
        /// 获得焦点量度
        /// </summary>
        /// <returns></returns>
        double GetNominalDepth(EVRELIORawImage rawImage);

        int GetBdVolume(EVRELIORawImage evrelioRawImage);

        double GetColorExFocusPosition(EVRELIORawImage evrelioRawImage);

        double GetPWExFocusPosition(EVRELIORawImage evrelioRawImage);
    }
}
