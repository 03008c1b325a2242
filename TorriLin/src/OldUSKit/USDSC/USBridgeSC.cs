/*
 * Bridges the app's raw image and point types to the scan-conversion library.
 * makeRawDataWithRawImage picks the library's raw-data kind from the image's runtime type. Color
 * flow and power images add their Doppler block and region to the B-mode samples, and any other
 * image becomes gray-scale data. makeScanModeWithProbe builds a scan mode from a probe's imaging
 * parameters, and the point helpers copy x and y between USPoint and SCPoint.
 */
using ScanConversion.ScanConversionPackage;
using System;
using TorriLin.OldUSKit;

namespace OldUSKit.USDSC
{
    public class USBridgeSC
    {


        /// <summary>
        /// 利用取到的RawImage创建DSCRawData
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public static SCRawData makeRawDataWithRawImage(EVRELIORawImage rawImage)
        {
            // Every branch passes these same B-mode bytes, line count and sample count; only the
            // Doppler part differs.
            byte[] sampleDataBlock = rawImage.RawData;
            int lineCount = rawImage.LineCount;
            int sampleCount = rawImage.SampleCount;

            SCRawData dscRawData = null;

            // The Ex type tests come before their base types, since EVRELIOColorExImage is also
            // matched by a later pattern and the first match wins; put any new derived image type
            // above its base.
            if (rawImage is EVRELIOColorExImage csUsColorExImage)
            {
                // Ex color images hand over their processed color data directly, while plain color
                // images below use their interpolated data.
                var csDopplerRawData = csUsColorExImage.RawColor;
                var flowDataBlock = csDopplerRawData.ProcedColorData;
                var steerDegree = csDopplerRawData.SteerDegree;
                var lineStart = csDopplerRawData.LineStart;
                var lineEnd = csDopplerRawData.LineEnd;
                var sampleStart = csDopplerRawData.SampleStart;
                var sampleEnd = csDopplerRawData.SampleEnd;
                dscRawData = SCRawDataFactory.makeDopplerFlowData(
                    flowDataBlock, steerDegree, lineStart, lineEnd, sampleStart, sampleEnd,
                    sampleDataBlock, lineCount, sampleCount);
            }
            else if (rawImage is EVRELIOColorImage colorImage)
            {
                // The interpolated color data is copied into a new sbyte array, so the library
                // gets its own buffer rather than the image's array.
                sbyte[] flowDataBlock = new sbyte[colorImage.RawColor.InterpolatedColorData.Length];

                System.Array.Copy(colorImage.RawColor.InterpolatedColorData, flowDataBlock, flowDataBlock.Length);

                var steerDegree = colorImage.RawColor.SteerDegree;
                var lineStart = colorImage.RawColor.LineStart;
                var lineEnd = colorImage.RawColor.LineEnd;
                var sampleStart = colorImage.RawColor.SampleStart;
                var sampleEnd = colorImage.RawColor.SampleEnd;

                dscRawData = SCRawDataFactory.makeDopplerFlowData(
                    flowDataBlock, steerDegree, lineStart, lineEnd, sampleStart, sampleEnd,
                    sampleDataBlock, lineCount, sampleCount);
            }
            else if (rawImage is EVRELIOPowerExImage psUsPowerExImage)
            {
                // Ex power images use processed power data and plain ones interpolated data; both
                // are copied into a fresh byte array before being handed over.
                var psPowerArray = psUsPowerExImage.rawPower.procedPowerData;
                var steerDegree = psUsPowerExImage.rawPower.steerDegree;
                var lineStart = psUsPowerExImage.rawPower.lineStart;
                var lineEnd = psUsPowerExImage.rawPower.lineEnd;
                var sampleStart = psUsPowerExImage.rawPower.sampleStart;
                var sampleEnd = psUsPowerExImage.rawPower.sampleEnd;
                var powerArray = new byte[psPowerArray.Length];
                Array.Copy(psPowerArray, powerArray, powerArray.Length);
                dscRawData = SCRawDataFactory.makeDopplerPowerData(
                    powerArray, steerDegree, lineStart, lineEnd, sampleStart, sampleEnd,
                    sampleDataBlock, lineCount, sampleCount);
            }
            else if (rawImage is EVRELIOPowerImage psUsPowerImage)
            {
                var psPowerArray = psUsPowerImage.rawPower.interpolatedPowerData;
                var steerDegree = psUsPowerImage.rawPower.steerDegree;
                var lineStart = psUsPowerImage.rawPower.lineStart;
                var lineEnd = psUsPowerImage.rawPower.lineEnd;
                var sampleStart = psUsPowerImage.rawPower.sampleStart;
                var sampleEnd = psUsPowerImage.rawPower.sampleEnd;
                var powerArray = new byte[psPowerArray.Length];
                Array.Copy(psPowerArray, powerArray, powerArray.Length);
                dscRawData = SCRawDataFactory.makeDopplerPowerData(
                    powerArray, steerDegree, lineStart, lineEnd, sampleStart, sampleEnd,
                    sampleDataBlock, lineCount, sampleCount);

            }
            else
            {
                // Reached by any image that is neither color nor power, including PW images.
                dscRawData = SCRawDataFactory.makeGrayScaleData(sampleDataBlock, lineCount, sampleCount);

            }
            return dscRawData;
        }

        /// <summary>
        /// 利用Probe取得ScanMode
        /// </summary>
        /// <param name="probe"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public static SCScanMode makeScanModeWithProbe(EVRELIOProbe probe, int zoom)
        {
            // Reads the probe's imaging parameters for the given zoom; the arguments follow the
            // same order as NKProbeManual.GetScanMode.
            TorriLin.ImageStructs.SUSIMAGING_PARAMETER parameter = probe.getImagingParameterWithZoom(zoom);

            return SCScanModeFactory.makeScanModeWithDeadRadius(parameter.deadRegion,
                parameter.sectorAngle,
                parameter.currentSampleRate,
                parameter.lineCount,
                parameter.sampleCount,
                parameter.currentUsingSample);
        }

        /// <summary>
        /// SCPoint转换为USPoint
        /// </summary>
        /// <param name="scPoint"></param>
        /// <returns></returns>
        public static USModels.USPoint SCPoint2USPoint(SCPoint scPoint)
        {
            // A null library point maps to the default USPoint instead of throwing.
            if (scPoint == null)
            {
                return default(USModels.USPoint);
            }
            return new USModels.USPoint(scPoint.x, scPoint.y);
        }

        /// <summary>
        /// USPoint转化为SCPoint
        /// </summary>
        /// <param name="usPoint"></param>
        /// <returns></returns>
        public static SCPoint USPoint2SCPoint(USModels.USPoint usPoint)
        {
            // Copies X and Y into a new SCPoint, the reverse of SCPoint2USPoint.
            return new SCPoint(usPoint.X, usPoint.Y);
        }

    }

}
