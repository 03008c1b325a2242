/*
 * Answers scan-conversion and probe questions about a raw ultrasound image for the NK-listed
 * probes: scan mode, gray map, frequency, nominal depth, PW sample volume, dead region and focus
 * positions. Values carried on the image are used first. When they are unset, the answer comes
 * from an NKProbeGuider built from the image's SSID through the shared NKProbeFactory. Guiders are
 * cached per SSID in one process-wide instance. So before reading a probe control, the methods
 * push the image's transducer index, and usually its PA flag, into the guider, because the cached
 * guider still holds what the previous image set.
 */
using NewKit.NewKit;
using ScanConversion.ScanConversionPackage;
using System;
using System.Collections.Generic;
using TorriLin.OldUSKit;

namespace TorriLin.EVRELIOProbeManuals
{
    /// <summary>
    /// NKProbeManual 新版探头的管理者
    /// </summary>
    public class NKProbeManual : ISUSProbeManual
    {
        /// <summary>
        /// Shared factory that GetProbeGuider builds probes from; GetBdVolume calls SharedInstance
        /// directly instead.
        /// </summary>
        protected NKProbeFactory NKProbeFactory => NKProbeFactory.SharedInstance();

        #region 实现单例访问

        private static NKProbeManual Instance = null;
        private static readonly Object InstanceLock = new Object();

        /// <summary>
        /// NKProbeManual 单例
        /// </summary>
        /// <returns></returns>
        public static NKProbeManual GetInstance()
        {
            // The first null test skips the lock once the instance exists; the second, inside the
            // lock, stops two threads that both passed the first test from creating two instances.
            if (Instance == null)
            {
                lock (InstanceLock)
                {
                    if (Instance == null)
                    {
                        Instance = new NKProbeManual();
                    }
                }
            }

            return Instance;
        }

        /// <summary>
        /// Private, so GetInstance is the only way to get a manual and every caller shares the one
        /// guider cache.
        /// </summary>
        private NKProbeManual() { }

        #endregion

        /// <summary>
        /// Guiders keyed by SSID, filled on first use by GetProbeGuider and never removed in this
        /// class; a guider's controls keep the transducer and PA state of the last image that used
        /// it.
        /// </summary>
        Dictionary<string, NKProbeGuider> ProbeGuiderDic = new Dictionary<string, NKProbeGuider>();

        /// <summary>
        /// Applies an image's transducer index and built-in PA flag to a guider; either step is
        /// skipped when the probe has no control under that key. Callers run it before reading
        /// GRAY_MAP, ZOOM or PW_VOLUME so those reads follow this image's settings rather than
        /// those of whichever image last used the cached guider.
        /// </summary>
        public static void ChangeTransducerAndPA(NKProbeGuider probeGuider, int TransducerIndex, Boolean paEnable)
        {
            if (probeGuider.controlForKey("TRANSDUCER") is NKTransducerControl transducer)
            {
                transducer.setTransducerIndex(TransducerIndex);
            }

            if (probeGuider.controlForKey("BUILD_IN_PA") is NKBuildInPAControl paControl)
            {
                paControl.enableBuildInPA(paEnable);
            }
        }

        /// <summary>
        /// 通过RawImage 获取 ScanMode
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public SCScanMode GetScanMode(EVRELIORawImage rawImage)
        {
            // Builds the scan mode from the image's own geometry only; no probe guider is
            // consulted. Each field falls back to a default when unset: DeadRegion
            // Double.MaxValue, SectorAngle 0, LineCount 256 and SampleCount 0 give dead region 60,
            // angle 30, 256 lines and 512 samples.
            SCScanMode scScanMode = null;
            if (scScanMode == null)
            {


                // 盲区半径 扇区角度 行数 采样数
                double deadParam = 60.0;
                double sectorAngle = 30.0;
                int lineCount = 128;
                int sampleCount = 512;

                // Double.MaxValue marks an unset dead region, so a real 0 is kept; the other
                // fields treat 0 or below as unset.
                if (rawImage.DeadRegion != Double.MaxValue)
                {
                    deadParam = rawImage.DeadRegion;
                }
                if (rawImage.SectorAngle > 0)
                {
                    sectorAngle = rawImage.SectorAngle;
                }
                if (rawImage.LineCount > 0)
                {
                    lineCount = rawImage.LineCount;
                }
                if (rawImage.SampleCount > 0)
                {
                    sampleCount = rawImage.SampleCount;
                }


                // Sample rate and zoomed sample count have no defaults: they reach the factory as
                // 0 when the image leaves them at 0 or below.
                double sampleRate = 0;
                int sampleCountWithZoom = 0;

                if (rawImage.SampleRate > 0)
                {
                    sampleRate = rawImage.SampleRate;
                }


                if (rawImage.InvolvedSample > 0)
                {
                    sampleCountWithZoom = rawImage.InvolvedSample;
                }

                // Argument order matches USBridgeSC.makeScanModeWithProbe: dead radius, sector
                // angle, sample rate, lines, samples, zoomed sample count.
                scScanMode = SCScanModeFactory.makeScanModeWithDeadRadius(deadParam, sectorAngle, sampleRate, lineCount, sampleCount, sampleCountWithZoom);
            }

            return scScanMode;
        }

        /// <summary>
        /// 利用ＳＳＩＤ　获取 ＳＣＧｒａｙＭａｐ
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public SCGrayMap GetGrayMap(EVRELIORawImage rawImage)
        {
            // 如果指定了 MapTable 就直接使用了，一般不指定，除非有特殊用途  比如EU-1C 强制提亮需要指定...
            if (rawImage.MapTable != null)
            {
                // A map table on the image skips the probe lookup, so transducer and PA are not
                // applied on this path.
                return new SCGrayMap(rawImage.MapTable);
            }

            var SSID = rawImage.SSID;
            var TransducerIndex = rawImage.TransducerIndex;
            var PaEnable = rawImage.PaEnable;

            NKProbeGuider probeGuider = GetProbeGuider(SSID);
            // Sets this image's transducer and PA on the cached guider before the GRAY_MAP control
            // is read below.
            ChangeTransducerAndPA(probeGuider, TransducerIndex, PaEnable);

            // Used as is when the probe has no GRAY_MAP control: a 256-entry table whose entries
            // stay 0.
            var mapTable = new int[256];
            if (probeGuider.controlForKey("GRAY_MAP") is NKGrayMapControl grayMapControl)
            {
                mapTable = grayMapControl.MapTable();
            }


            return new SCGrayMap(mapTable);
        }
        /// <summary>
        /// 获取LineCount
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public int GetLineCount(EVRELIORawImage rawImage)
        {
            // Returns the raw value without GetScanMode's fallback, so LineCount 0 gives 0 here
            // but 128 lines in the scan mode.
            return rawImage.LineCount;
        }

        /// <summary>
        /// 获取SampleCount
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public int GetSampleCount(EVRELIORawImage rawImage)
        {
            // Like GetLineCount: SampleCount 0 gives 0 here while the scan mode uses 512.
            return rawImage.SampleCount;
        }

        /// <summary>
        /// 获取 Frequency
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public double GetFrequency(EVRELIORawImage rawImage)
        {
            // Any non-negative frequency on the image wins. Otherwise the result stays -1 unless
            // the probe has a harmonic control and the image is a EVRELIOEnhanceImage.
            if (rawImage.Frequency >= 0) return rawImage.Frequency;

            var frequency = -1.0;
            var SSID = rawImage.SSID;
            var TransducerIndex = rawImage.TransducerIndex;

            NKProbeGuider probeGuider = GetProbeGuider(SSID);

            // Only the transducer index is applied here; the PA control keeps whatever state the
            // cached guider last had.
            if (probeGuider.controlForKey("TRANSDUCER") is NKTransducerControl transducer)
            {
                transducer.setTransducerIndex(TransducerIndex);
            }

            if (probeGuider.controlForKey("HARMONIC") is NKHarmonicControl harmonicControl)
            {
                if (rawImage is EVRELIOEnhanceImage enhanceImage)
                {
                    var isHarmonic = enhanceImage.Harmonic;
                    frequency = harmonicControl.frequencyWithHarmonic(isHarmonic);
                }
            }

            return frequency;
        }

        /// <summary>
        /// 获取 NominalDepth
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public double GetNominalDepth(EVRELIORawImage rawImage)
        {
            // 100 is the result only when NominalDepth is negative and the probe has no ZOOM
            // control.
            double nominalDepth = 100.0;
            // A depth of 0 or more on the image is returned with no guider lookup; a negative
            // value asks the probe's ZOOM control for the depth at the image's zoom index.
            if (rawImage.NominalDepth >= 0) return rawImage.NominalDepth;

            var SSID = rawImage.SSID;
            var TransducerIndex = rawImage.TransducerIndex;
            var PaEnable = rawImage.PaEnable;
            var ZoomIndex = rawImage.Zoom;

            NKProbeGuider probeGuider = GetProbeGuider(SSID);
            ChangeTransducerAndPA(probeGuider, TransducerIndex, PaEnable);

            if (probeGuider.controlForKey("ZOOM") is NKZoomControl zoomControl)
            {
                nominalDepth = zoomControl.nominalDepthWithZoomIndex(ZoomIndex);
            }

            return nominalDepth;
        }

        /// <summary>
        /// GetBdVolume 获取PW取样容积
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public int GetBdVolume(EVRELIORawImage rawImage)
        {
            // Index 0 is used for anything that is not an SUSPWExImage.
            int volumeIndex = 0;
            if (rawImage is SUSPWExImage tempRawImage)
            {
                volumeIndex = tempRawImage.VolumeIndex;
            }

            // Returned when the probe has no PW_VOLUME control.
            int volumeValue = 100;

            var SSID = rawImage.SSID;
            var TransducerIndex = rawImage.TransducerIndex;
            var PaEnable = rawImage.PaEnable;

            // Builds a new probe from file on every call instead of using the SSID cache, so the
            // transducer and PA set below touch only this probe's guider. The cast throws
            // InvalidCastException if the factory returns another probe type.
            NKProbe probe = (NKProbe)NKProbeFactory.SharedInstance().MakeProbeWithSSID_FromFile(SSID);

            NKProbeGuider probeGuider = probe.probeGuider();
            ChangeTransducerAndPA(probeGuider, TransducerIndex, PaEnable);

            if (probeGuider.controlForKey("PW_VOLUME") is NKPWVolumeControl volumeControl)
            {
                // Math.Round rounds halves to even by default: 2.5 mm gives 2, 3.5 mm gives 4, 2.6
                // mm gives 3.
                volumeValue = (int)Math.Round(volumeControl.volumeInMMForIndex(volumeIndex));
            }

            return volumeValue;
        }

        /// <summary>
        /// Builds a probe from file the first time an SSID is seen and caches its guider; later
        /// calls for the same SSID return that same object. A null SSID makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        private NKProbeGuider GetProbeGuider(string SSID)
        {
            if (!ProbeGuiderDic.ContainsKey(SSID))
            {
                NKProbe probe = (NKProbe)NKProbeFactory.MakeProbeWithSSID_FromFile(SSID);

                NKProbeGuider probeGuider = probe.probeGuider();

                ProbeGuiderDic[SSID] = probeGuider;
            }

            return ProbeGuiderDic[SSID];
        }

        /// <summary>
        /// 获取LinearProbe
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public bool IsLinearProbe(EVRELIORawImage rawImage)
        {
            return rawImage.IsLinear;
        }

        /// <summary>
        /// 获取探头的盲区
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public double GetDeadRegion(EVRELIORawImage rawImage)
        {
            // Uses the same sentinel and default as GetScanMode, so both report 60 for an unset
            // dead region; change them together.
            if (rawImage.DeadRegion == Double.MaxValue) return 60.0;
            return rawImage.DeadRegion;
        }

        /// <summary>
        /// 获取ColorExImage的FocusPosition
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public double GetColorExFocusPosition(EVRELIORawImage rawImage)
        {
            // Both type tests run, so an image matching both would report the power focus; any
            // other image reports -1. The int is widened to double on return.
            var focusPos = -1;

            if (rawImage is EVRELIOColorExImage colorExImage)
            {
                focusPos = colorExImage.RawColor.FocusPos;
            }

            if (rawImage is EVRELIOPowerExImage powerExImage)
            {
                focusPos = powerExImage.rawPower.focusPos;
            }


            return focusPos;
        }

        /// <summary>
        /// 获取PWEximage的FocusPosition
        /// </summary>
        /// <param name="rawImage"></param>
        /// <returns></returns>
        public double GetPWExFocusPosition(EVRELIORawImage rawImage)
        {
            var focusPos = -1;
            // PW is tested first and the power test runs only when it fails, so PW wins here,
            // while in GetColorExFocusPosition the later power test wins.
            if (rawImage is SUSPWExImage pwExImage)
            {
                focusPos = pwExImage.rawPW.focusPos;
            }
            else
            {
                if (rawImage is EVRELIOPowerExImage powerExImage)
                {
                    focusPos = powerExImage.rawPower.focusPos;
                }
            }
            return focusPos;
        }
    }
}
