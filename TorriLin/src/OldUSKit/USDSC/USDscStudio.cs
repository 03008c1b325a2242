/*
 * Keeps the one SCStudio-backed converter the app uses and the spirit it produced last. Setup
 * configures the studio from a raw image's scan mode and gray map and stores the resulting spirit.
 * Convert configures it again, converts the image's data and stores the converted spirit.
 * GetSpirit configures it without storing anything.
 */
using ScanConversion.ScanConversionPackage;
using System;

namespace OldUSKit.USDSC
{
    public class USDscStudio
    {
        private static USDscStudio Instance = null;
        private static readonly object mylock = new object();

        public SCSpirit LatestSpirit
        {
            get
            {
                return latestSpirit;
            }
            set
            {
                latestSpirit = value;
            }
        }

        public SCStudio CurrentScStudio => SCStudio.sharedInstance();

        private SCSpirit latestSpirit;

        /// <summary>
        /// 单例模式获取
        /// </summary>
        /// <returns></returns>
        public static USDscStudio sharedInstance()
        {
            // The outer test skips the lock once the instance exists; the inner one stops two
            // racing threads from each creating an instance.
            if (Instance == null)
            {
                lock (mylock)
                {
                    if (Instance == null)
                    {
                        Instance = new USDscStudio();
                        // Creates the library's shared studio along with this one; LatestSpirit
                        // starts as SCSpirit.NULL, so width and height reads made before any Setup
                        // do not hit null.
                        SCStudio.sharedInstance();
                        Instance.LatestSpirit = SCSpirit.NULL;
                    }
                }
            }
            return Instance;
        }




        /// <summary>
        /// 返回灰度图像的宽度
        /// </summary>
        /// <returns></returns>
        public double GetDscWidth()
        {
            return LatestSpirit.getGrayWidth();
        }

        /// <summary>
        /// 返回灰度图像的高度
        /// </summary>
        /// <returns></returns>
        public double GetDscHeight()
        {
            return LatestSpirit.getGrayHeight();
        }

        /// <summary>
        /// Setup  取得SCspirit变量,完成初始化
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public SCSpirit Setup(TorriLin.OldUSKit.EVRELIORawImage rawImage)
        {
            var scanMode = rawImage.GetScanMode();
            var graymap = rawImage.GetGrayMap();
            LatestSpirit = CurrentScStudio.setup(scanMode, graymap);

            return LatestSpirit;
        }
        /// <summary>
        /// 取得LatestSpirit对象, 完成图像转换操作
        /// </summary>
        /// <param name="rawImage"></param>
        public SCSpirit Convert(TorriLin.OldUSKit.EVRELIORawImage rawImage)
        {
            var scGrayMap = rawImage.GetGrayMap();
            var scScanMode = rawImage.GetScanMode();
            // The spirit returned by this setup is discarded; only the one from convert is stored.
            CurrentScStudio.setup(scScanMode, scGrayMap);
            var scRawData = USBridgeSC.makeRawDataWithRawImage(rawImage);
            SCSpirit spirit = CurrentScStudio.convert(scRawData);
            LatestSpirit = spirit;
            return spirit;
        }

        /// <summary>
        /// 根据图像信息获取出SCSpirit的变量，将这个Spirit传给转换器
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public SCSpirit GetSpirit(TorriLin.OldUSKit.EVRELIORawImage rawImage)
        {
            // Returns null for a null image; unlike Setup, the spirit it returns is not stored in
            // LatestSpirit.
            if (rawImage == null)
            {
                return null;
            }
            var scGrayMap = rawImage.GetGrayMap();
            var scScanMode = rawImage.GetScanMode();
            return CurrentScStudio.setup(scScanMode, scGrayMap);
        }

    }
}
