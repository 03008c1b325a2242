/*
 * Turns raw images into display bitmaps and maps points between sample and display coordinates,
 * through the USDscStudio singleton and the spirit it produced last. Each image method converts
 * only when handed a different image object than last time. It then applies the destination size
 * from SetDestSize to the spirit and reads the gray, flow or power bitmap. Because the spirit
 * lives in the shared studio, a Setup or Convert made elsewhere changes what the bars, scale and
 * point mappings here return. The pseudo-color index is static and is saved to preferences on
 * every set.
 */
using ScanConversion.ScanConversionPackage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using TorriLin.OldUSKit;
using USModels;

namespace OldUSKit.USDSC
{
    public class USDSCor
    {
        /// <summary>
        /// Destination size in pixels; both stay 0 until SetDestSize gets positive values, and they
        /// are pushed to the spirit before each image read and point mapping.
        /// </summary>
        private double destWidth;
        private double destHeight;

        protected System.Windows.Media.Imaging.BitmapSource colorBar;

        /// <summary>
        /// Read through the studio on each access, so it follows the studio's current spirit, which
        /// Setup and Convert replace.
        /// </summary>
        public SCSpirit LatestSpirit => DscStudio.LatestSpirit;

        /// <summary>
        /// Shared by all converters; SetDscorDictionarySize adds or overwrites entries by key.
        /// </summary>
        public static Dictionary<String, Size?> DSCors_Size { get; set; } = new Dictionary<String, Size?>();

        public USDscStudio DscStudio => USDscStudio.sharedInstance();

        public static USPreferences Preferences => USPreferences.GetInstance();
        private static int _thePCIndex = 0;

        /// <summary>
        /// The image converted last; it is compared by reference to decide whether a new conversion
        /// is needed.
        /// </summary>
        public TorriLin.OldUSKit.EVRELIORawImage latestRawImage;

        /// <summary>
        /// 当前伪彩的索引值
        /// </summary>
        public static int ThePCIndex
        {
            get => USDSCor._thePCIndex;
            // Values outside 0 to 11 fall back to 0, so setting 12 or -1 stores 0. The stored
            // value is written to preferences under pseudoindex on every set, even when unchanged.
            set
            {
                if (value >= 0 && value < 12)
                {
                    _thePCIndex = value;
                }
                else
                {
                    _thePCIndex = 0;
                }

                Preferences.PutInt("pseudoindex", _thePCIndex);

            }
        }
        private static Object _lock = new Object();
        private static Object DSConverter_lock = new Object();

        public static USDSCor currentConverter;
        /// <summary>
        /// 单例
        /// </summary>
        /// <returns></returns>
        public static USDSCor GetInstance()
        {
            // Created lazily without a lock; because currentConverter is a public field, code that
            // assigns it changes what GetInstance returns.
            if (currentConverter == null)
            {
                currentConverter = new USDSCor();
            }
            return currentConverter;
        }
        /// <summary>
        /// DscWidth 的 mm/像素 单位像素宽度代表的毫米数
        /// </summary>
        public double M_dbScalePixel
        {
            get
            {
                // Millimetres per destination pixel from the latest spirit; it depends on the size
                // last pushed to that spirit.
                return LatestSpirit.mmPerPixel();

            }

        }

        /// <summary>
        /// Zoom index of the image converted last; the scale changes with it.
        /// </summary>
        public double M_scaleIndex
        {
            get { return latestRawImage == null ? -1 : latestRawImage.Zoom; }
        }

        /// <summary>
        /// Focus depth (m) of the image converted last.
        /// </summary>
        public double M_dbFocusInch
        {
            get { return latestRawImage == null ? -1 : latestRawImage.RawHeader.AdaptFocus; }
        }

        /// <summary>
        /// The destination size the images are converted to, for converting a copy of an image
        /// elsewhere at the same size.
        /// </summary>
        public Size GetDSCRefValues()
        {
            // The stored doubles are truncated, so 799.9 becomes 799; before SetDestSize both are
            // 0.
            return new Size((int)destWidth, (int)destHeight);
        }

        private Size ConstSize = new Size(-1, -1);
        private USDSCor()
        {
        }

        /// <summary>
        /// 设置图像区域的宽度和高度
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetDestSize(double width, double height)
        {
            // Zero or negative sizes are ignored and the previous size stays in force.
            if (width <= 0 || height <= 0) return;
            destWidth = width;
            destHeight = height;
        }

        /// <summary>
        /// 返回灰度的色标
        /// </summary>
        /// <returns></returns>
        public NKImageMetaBGRA GetGrayBar()
        {
            // Only the gray bar goes through pseudo-coloring with ThePCIndex; the flow and power
            // bars below are returned as the spirit gives them.
            return SCPseudoColor.convert(this.LatestSpirit.getGrayBar(), ThePCIndex);
        }

        /// <summary>
        ///  返回血流的色标
        /// </summary>
        /// <returns></returns>
        public NKImageMetaBGRA PseudoColorBar()
        {

            return this.LatestSpirit.getFlowBar();
        }
        /// <summary>
        /// 返回power的色标
        /// </summary>
        /// <returns></returns>
        public NKImageMetaBGRA PseudoPowerBar()
        {

            return this.LatestSpirit.getPowerBar();
        }

        /// <summary>
        ///  返回灰度的位图
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public NKImageMetaBGRA DscImage(TorriLin.OldUSKit.EVRELIORawImage rawImage)
        {

            // A new image object is converted at once; passing the same object again reuses the
            // spirit from its last conversion.
            if (latestRawImage != rawImage)
            {
                latestRawImage = rawImage;
                DscStudio.Convert(rawImage);
            }
            LatestSpirit.setDestSize(destWidth, destHeight);
            var bw = this.LatestSpirit.getGrayImage();
            // When the spirit yields no gray image, the image is set up and converted once more
            // before reading again; if that still yields null, the null goes on to
            // SCPseudoColor.convert.
            if (bw == null)
            {
                latestRawImage = rawImage;
                DscStudio.Setup(rawImage);
                DscStudio.Convert(rawImage);
                LatestSpirit.setDestSize(destWidth, destHeight);
                bw = this.LatestSpirit.getGrayImage();
            }

            // Pseudo-coloring with the current ThePCIndex runs on every call, including calls that
            // skipped conversion, so an index change shows on the next call.
            return SCPseudoColor.convert(bw, ThePCIndex);
        }
        /// <summary>
        /// The B image of a PW frame: bImage when given (the B frame shown with it), otherwise
        /// the PW frame's own B data.
        /// </summary>
        public NKImageMetaBGRA DscPWImage(TorriLin.OldUSKit.SUSPWExImage pwImage, TorriLin.OldUSKit.EVRELIORawImage bImage)
        {
            return DscImage(bImage ?? pwImage);
        }

        /// <summary>
        /// 返回血流的位图
        /// </summary>
        /// <param name="colorImage"></param>
        /// <returns></returns>
        public NKImageMetaBGRA DscColorImage(TorriLin.OldUSKit.EVRELIOColorImage colorImage)
        {

            return dscColorImage(colorImage, false);
        }

        /// <summary>
        /// Unlike DscImage, a new image goes through Setup before Convert, and a null flow image is
        /// returned without a retry.
        /// </summary>
        private NKImageMetaBGRA dscColorImage(TorriLin.OldUSKit.EVRELIOColorImage colorImage, bool reversal)
        {

            if (latestRawImage != colorImage)
            {
                latestRawImage = colorImage;
                DscStudio.Setup(latestRawImage);
                DscStudio.Convert(latestRawImage);

            }

            LatestSpirit.setDestSize(destWidth, destHeight);

            // Flow images come back without pseudo-coloring.
            return this.LatestSpirit.getFlowImage();

        }

        /// <summary>
        /// 返回血流的位图
        /// </summary>
        /// <param name="colorExImage"></param>
        /// <returns></returns>
        public NKImageMetaBGRA DscColorExImage(TorriLin.OldUSKit.EVRELIOColorExImage colorExImage)
        {
            return dscColorExImage(colorExImage, false);
        }
        private NKImageMetaBGRA dscColorExImage(TorriLin.OldUSKit.EVRELIOColorExImage colorExImage, bool reversal)
        {

            if (latestRawImage != colorExImage)
            {
                latestRawImage = colorExImage;
                DscStudio.Setup(latestRawImage);
                DscStudio.Convert(latestRawImage);

            }

            LatestSpirit.setDestSize(destWidth, destHeight);
            return this.LatestSpirit.getFlowImage();

        }

        /// <summary>
        /// 返回Power图像
        /// </summary>
        /// <param name="powerImage"></param>
        /// <returns></returns>
        public NKImageMetaBGRA DscPowerImage(TorriLin.OldUSKit.EVRELIOPowerImage powerImage)
        {

            // Same conversion rule as the color methods; the power bitmap is returned without
            // pseudo-coloring.
            if (latestRawImage != powerImage)
            {
                latestRawImage = powerImage;
                DscStudio.Setup(latestRawImage);
                DscStudio.Convert(latestRawImage);
            }

            LatestSpirit.setDestSize(destWidth, destHeight);
            return this.LatestSpirit.getPowerImage();

        }

        /// <summary>
        /// DscPowerImage 返回Power图像
        /// </summary>
        /// <param name="powerExImage"></param>
        /// <returns></returns>
        public NKImageMetaBGRA DscPowerExImage(TorriLin.OldUSKit.EVRELIOPowerExImage powerExImage)
        {

            // Same steps as DscPowerImage for the Ex image type.
            if (latestRawImage != powerExImage)
            {
                latestRawImage = powerExImage;
                DscStudio.Setup(latestRawImage);
                DscStudio.Convert(latestRawImage);

            }

            LatestSpirit.setDestSize(destWidth, destHeight);
            return this.LatestSpirit.getPowerImage();
        }

        /// <summary>
        /// resetCurrentDSConverterWithProbe 根据当前最新RawImage重置scanMode和Graymap
        /// </summary>
        /// <param name="rawImage"></param>
        public void resetCurrentDSConverterWithProbe(TorriLin.OldUSKit.EVRELIORawImage rawImage)
        {
            // Rebuilds the spirit from the image's scan mode and gray map without converting its
            // data. latestRawImage is left unchanged, so a later DscImage with that same image
            // object skips conversion.
            DscStudio.Setup(rawImage);
            LatestSpirit.setDestSize(destWidth, destHeight);
        }

        /// <summary>
        /// 返回当前中心点
        /// </summary>
        /// <returns></returns>
        public USPoint GetCenterPoint()
        {
            SCPoint scPoint = LatestSpirit.getCenterPoint();
            return new USPoint(scPoint.x, scPoint.y);
        }

        /// <summary>
        /// DscMap 返回当前Sample转换的点
        /// </summary>
        /// <param name="samplePoint"></param>
        /// <returns></returns>
        public USPoint DscMap(USPoint samplePoint)
        {
            // Maps a sample-space point to a display point with a steer of 0.
            SCPoint sampleSCPoint = USBridgeSC.USPoint2SCPoint(samplePoint);
            LatestSpirit.setDestSize(destWidth, destHeight);
            return USBridgeSC.SCPoint2USPoint(LatestSpirit.dscMap(sampleSCPoint, 0));
        }
        /// <summary>
        /// returnDest 返回目标尺寸
        /// </summary>
        /// <returns></returns>
        public int GetDestWidth()
        {
            return (int)destWidth;
        }

        /// <summary>
        /// SteerDscMap 返回steer位置的转换值
        /// </summary>
        /// <param name="imagePoint"></param>
        /// <param name="steer"></param>
        /// <returns></returns>
        public USPoint SteerReDSCMap(USPoint imagePoint, int steer)
        {
            // Maps a display point back to sample space for a steered image; SteerDscMap below
            // goes the other way and takes the steer as a double.
            SCPoint scPntImage = USBridgeSC.USPoint2SCPoint(imagePoint);
            LatestSpirit.setDestSize(destWidth, destHeight);
            SCPoint sampleSCPoint = LatestSpirit.reSteerDscMap(scPntImage, steer);
            USPoint sampleUSPoint = USBridgeSC.SCPoint2USPoint(sampleSCPoint);
            return sampleUSPoint;
        }
        /// <summary>
        /// SteerDscMap
        /// </summary>
        /// <param name="samplePoint"></param>
        /// <param name="steer"></param>
        /// <returns></returns>
        public USPoint SteerDscMap(USPoint samplePoint, double steer)
        {
            SCPoint sampleSCPoint = USBridgeSC.USPoint2SCPoint(samplePoint);
            LatestSpirit.setDestSize(destWidth, destHeight);
            return USBridgeSC.SCPoint2USPoint(LatestSpirit.steerDscMap(sampleSCPoint, steer));
        }
        /// <summary>
        /// returnDest 返回目标尺寸
        /// </summary>
        /// <returns></returns>
        public int GetDestHeight()
        {
            return (int)destHeight;
        }

        /// <summary>
        /// ReDSCMap
        /// </summary>
        /// <param name="imagePoint"></param>
        /// <returns></returns>
        public USPoint ReDSCMap(USPoint imagePoint)
        {
            // Maps a display point back to sample space, the inverse of DscMap for an unsteered
            // image.
            SCPoint scPntImage = USBridgeSC.USPoint2SCPoint(imagePoint);
            LatestSpirit.setDestSize(destWidth, destHeight);
            return USBridgeSC.SCPoint2USPoint(LatestSpirit.reDscMap(scPntImage));
        }

        /// <summary>
        /// Overload that wraps x and y in a USPoint.
        /// </summary>
        public USPoint ReDSCMap(double x, double y)
        {
            USPoint imagePoint = new USPoint(x, y);
            return ReDSCMap(imagePoint);

        }

        public double GetScaleExpand()
        {
            return LatestSpirit.getScaleExpand();
        }


        /// <summary>
        /// ResetCurrentDSConverter 前面转换后面也不用转换
        /// </summary>
        /// <param name="rawImage"></param>
        public void ResetCurrentDSConverter(TorriLin.OldUSKit.EVRELIORawImage rawImage)
        {
            // Same as resetCurrentDSConverterWithProbe.
            resetCurrentDSConverterWithProbe(rawImage);
        }


        public void SetDscorDictionarySize(String key, Size size)
        {
            // Adds the key or overwrites its size; keys compare with the default case-sensitive
            // string comparison.
            if (DSCors_Size.ContainsKey(key))
            {
                DSCors_Size[key] = size;
            }
            else
            {
                DSCors_Size.Add(key, size);
            }
        }



    }
}
