/*
 * Maps ultrasound raw images to the imaging parameters that later processing needs, and plays
 * pulsed-wave audio. OldProbeManual is a lazily created singleton. Each getter reads from the live
 * probe in the image's SourceObject when it is a USRawImage. Otherwise it rebuilds a probe from
 * the image's SSID, transducer index and PaEnable flag through GetExactProbe. EVRELIOMagneticImage
 * adds sensor data with a validity check. OraycnAudioPlayer keeps one player per audio sample rate
 * in a static dictionary and only sends audio after EnablePlayer(true) has been called.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Timers;
using System.Windows;
using TorriLin.OldUSKit;
using OldUSKit.OldUSKit;
using Oraycn.MPlayer;

namespace TorriLin
{
    #region 探头配置类



    namespace EVRELIOProbeManuals
    {

        /// <summary>
        /// 保管所有API接口中不一定会用到的参数
        /// </summary>
        public class OldProbeManual : ISUSProbeManual
        {
            /// <summary>
            /// Created by the first GetInstance call; the constructor is private, so GetInstance is
            /// the only way to obtain an instance.
            /// </summary>
            private static OldProbeManual Instance;
            private static readonly object InstanceLock = new object();
            private OldProbeManual() { }

            /// <summary>
            /// For a USRawImage this returns the zoomed imaging parameter's lineCount. For an
            /// SUSPWExImage without a USRawImage source it computes a value from the sample volume
            /// and the rebuilt probe's sample rate. Anything else, including null, gets 100.
            /// </summary>
            public int GetBdVolume(EVRELIORawImage evrelioRawImage)
            {
                int volume = 100;
                var image = evrelioRawImage?.SourceObject as USRawImage;
                if (image != null)
                    return image.probeCap.getImagingParameterWithZoom(image.zoom).lineCount;
                else //不是原始图像，则可能是脉冲波，那么波门从探头类别里面获取
                {
                    if (evrelioRawImage != null && evrelioRawImage is SUSPWExImage spw)
                    {
                        var volu = spw.rawPW.sampleVolume;
                        var samplateRate = GetExactProbe(evrelioRawImage).imagingParameter.sampleRate(spw.Zoom);
                        // The +0.5 before the int cast rounds a positive result to the nearest
                        // integer. For example, volu 2 and rate 1000 give 2/1000*1560/2*1000 =
                        // 1560, plus 0.5, which truncates to 1560.
                        return (int)((volu / samplateRate) * 1560 / 2 * 1000 + 0.5);
                    }
                }
                return volume;
            }

            /// <summary>
            /// 延时获取实例
            /// </summary>
            /// <returns></returns>
            public static OldProbeManual GetInstance()
            {
                // Double-checked locking: the unlocked check avoids taking the lock once the
                // instance exists. The second check inside the lock keeps two racing threads from
                // each constructing one.
                if (Instance == null)
                {
                    lock (InstanceLock)
                    {
                        if (Instance == null)
                        {
                            Instance = new OldProbeManual();
                        }
                    }
                }
                return Instance;
            }
            public double GetDeadRegion(EVRELIORawImage evrelioRawImage)
            {
                // A live source image wins over the rebuilt probe; a null image returns 0.
                var image = evrelioRawImage?.SourceObject as USRawImage;
                if(image!=null)
                    return image.probeCap.getImagingParameterWithZoom(image.zoom).deadRegion;
                else if (evrelioRawImage != null)
                    return GetExactProbe(evrelioRawImage).imagingParameter.deadRegion;
                return 0;
            }
            public double GetFrequency(EVRELIORawImage evrelioRawImage)
            {
                // A USRawImage source yields a frequency only when it is a USEnhanceImage. The
                // harmonic flag chooses between harmonicFrequency and frequency, and any other raw
                // image gives 0.
                var image = evrelioRawImage?.SourceObject as USRawImage;
                if (image != null)
                {
                    if(image is USEnhanceImage eh)
                    {
                        // The direct cast assumes an enhance image always carries a
                        // USEnhanceProbe; a different probe type would throw InvalidCastException
                        // here.
                        var probe = (USEnhanceProbe)eh.probeCap;
                        if (eh.harmonic)
                            return probe.enhanceParameter.harmonicFrequency;
                        else
                            return probe.enhanceParameter.frequency;
                    }
                    else
                        return 0;
                }
                else if (evrelioRawImage != null)
                {
                    // Without a source image the probe is rebuilt, but only an EVRELIOEnhanceImage
                    // whose probe is a USEnhanceProbe gets a frequency from enhanceParameter.
                    var probe = GetExactProbe(evrelioRawImage);
                    if (evrelioRawImage is EVRELIOEnhanceImage image1)
                    {
                        if (probe is USEnhanceProbe uSEnhanceProbe)
                        {
                            if (image1.Harmonic)
                                return uSEnhanceProbe.enhanceParameter.harmonicFrequency;
                            else
                                return uSEnhanceProbe.enhanceParameter.frequency;
                        }
                    }
                    else
                        return 0;
                    return probe.imagingParameter.deadRegion;
                }
                return 0;
            }
            /// <summary>
            /// Wraps the image's MapTable in a new gray map on every call; null input gives null.
            /// </summary>
            public ScanConversion.ScanConversionPackage.SCGrayMap GetGrayMap(EVRELIORawImage evrelioRawImage)
            {
                if (evrelioRawImage != null)
                    return new ScanConversion.ScanConversionPackage.SCGrayMap(evrelioRawImage.MapTable);
                return null;
            }
            /// <summary>
            /// Falls back to 128 lines when the image is null.
            /// </summary>
            public int GetLineCount(EVRELIORawImage evrelioRawImage)
            {
                var image = evrelioRawImage?.SourceObject as USRawImage;
                if (image != null)
                    return image.probeCap.getImagingParameterWithZoom(image.zoom).lineCount;
                else if (evrelioRawImage != null)
                    return GetExactProbe(evrelioRawImage).imagingParameter.lineCount;
                return 128;
            }
            /// <summary>
            /// Falls back to 512 samples when the image is null.
            /// </summary>
            public int GetSampleCount(EVRELIORawImage evrelioRawImage)
            {
                var image = evrelioRawImage?.SourceObject as USRawImage;
                if (image != null)
                    return image.probeCap.getImagingParameterWithZoom(image.zoom).sampleCount;
                else if (evrelioRawImage != null)
                    return GetExactProbe(evrelioRawImage).imagingParameter.sampleCount;
                return 512;
            }
            public ScanConversion.ScanConversionPackage.SCScanMode GenerateScanMode(USProbe probe, int zoom)
            {
                return makeScanModeWithProbe(probe, zoom);
            }
            /// <summary>
            /// The zoom selects the imaging parameter set and also indexes usingSample, so it must
            /// be a valid index into that array.
            /// </summary>
            public static ScanConversion.ScanConversionPackage.SCScanMode makeScanModeWithProbe(USProbe probe, int zoom)
            {
                USProbe.IMAGING_PARAMETER imgpara = probe.getImagingParameterWithZoom(zoom);

                return ScanConversion.ScanConversionPackage.SCScanModeFactory.makeScanModeWithDeadRadius(
                    imgpara.deadRegion,
                    imgpara.sectorAngle,
                    imgpara.sampleRate(zoom),
                    imgpara.lineCount,
                    imgpara.sampleCount, imgpara.usingSample[zoom]);
            }
            /// <summary>
            /// Rebuilds the probe state the image was captured with. The factory makes a probe from
            /// the SSID, and a USDTColorExProbe is switched to the recorded transducer. The current
            /// probe is then taken, and a USPAColorExProbe gets the recorded PaEnable flag. The
            /// switch has to happen before GetCurrentProbe, or the wrong transducer's probe would
            /// be returned.
            /// </summary>
            private USProbe GetExactProbe(EVRELIORawImage evrelioRawImage)
            {
                var SSID = evrelioRawImage.SSID;
                var TransducerIndex = evrelioRawImage.TransducerIndex;
                var PaEnable = evrelioRawImage.PaEnable;
                USProbe uSProbeBase = global::OldUSKit.SmartUSTools.USProbeFactory.MakeProbeWithSSID(SSID);
                var probeBase = uSProbeBase as USDTColorExProbe;
                if (probeBase != null)
                {
                    probeBase.switchTransducer(TransducerIndex);
                }
                // Dereferences the factory result without a null check, so an SSID the factory
                // cannot map would make this throw.
                var uSProbe = uSProbeBase.GetCurrentProbe();
                if (uSProbe is USPAColorExProbe paProb)
                {
                    paProb.setIsPAEnabled(PaEnable);
                }
                return uSProbe;
            }
            /// <summary>
            /// Uses the source image's own zoom when it has one, otherwise the EVRELIORawImage Zoom
            /// with the rebuilt probe; null gives null.
            /// </summary>
            public ScanConversion.ScanConversionPackage.SCScanMode GetScanMode(EVRELIORawImage evrelioRawImage)
            {
                var image = evrelioRawImage?.SourceObject as USRawImage;
                if (image != null)
                    return GenerateScanMode(image.probeCap, image.zoom);
                else if (evrelioRawImage != null)
                {
                    var uSProbe = GetExactProbe(evrelioRawImage);
                    return GenerateScanMode(uSProbe, evrelioRawImage.Zoom);
                }
                return null;
            }
            /// <summary>
            /// Null input returns the default depth of 100; otherwise the image's own NominalDepth
            /// is used.
            /// </summary>
            public double GetNominalDepth(EVRELIORawImage evrelioRawImage)
            {
                double depth = 100;
                if (evrelioRawImage != null)
                    return evrelioRawImage.NominalDepth;
                return depth;
            }
            public bool IsLinearProbe(EVRELIORawImage evrelioRawImage)
            {
                bool linear = false;
                if (evrelioRawImage != null)
                    return evrelioRawImage.IsLinear;
                return linear;
            }

            #region 探头返回值依赖于图像类型
            /// <summary>
            /// Type tests run in order ColorEx, PowerEx, Color, Power, and the first match supplies
            /// the focus position; other image types, and null, get 0.
            /// </summary>
            public double GetColorExFocusPosition(EVRELIORawImage evrelioRawImage)
            {
                if (evrelioRawImage is EVRELIOColorExImage ex)
                {
                    return ex.RawColor.FocusPos;
                }
                if (evrelioRawImage is EVRELIOPowerExImage powerExImage)
                {
                    return powerExImage.rawPower.focusPos;
                }
                if (evrelioRawImage is EVRELIOColorImage colorImage)
                {
                    return colorImage.RawColor.FocusPos;
                }
                if (evrelioRawImage is EVRELIOPowerImage powerImage)
                {
                    return powerImage.rawPower.focusPos;
                }
                return 0;
            }
            /// <summary>
            /// SUSPWExImage is tested before SUSPWImage; unmatched types and null give 0.
            /// </summary>
            public double GetPWExFocusPosition(EVRELIORawImage evrelioRawImage)
            {
                if (evrelioRawImage is SUSPWExImage spw)
                {
                    return spw.rawPW.focusPos;
                }
                if (evrelioRawImage is SUSPWImage spwimg)
                {
                    return spwimg.rawPW.focusPos;
                }
                return 0;
            }
            #endregion
        }
        #endregion

    }

    #region 图像


    namespace EVRELIOImages
    {
        #region 磁控影像
        /// <summary>
        /// An enhance image that also carries magnetic sensor readings and an optional needle
        /// location derived from them.
        /// </summary>
        public class EVRELIOMagneticImage : EVRELIOEnhanceImage
        {
            /// <summary>
            /// 传感器实时获取的数据
            /// </summary>
            public List<double> MagneticSensorData { get; set; }
            /// <summary>
            /// 数据情况
            /// </summary>
            public (bool, string) IsMagneticSensorDataValid
            {
                // Returns a flag with a reason message; the reason is empty only when the data is
                // valid.
                get
                {
                    if (MagneticSensorData == null)
                        return (false, "传感器数据为null");
                    // Exactly 48 values are accepted; a null list is reported first, and any other
                    // length is rejected before the value check.
                    if (MagneticSensorData.Count != 48)
                        return (false, "传感器数据长度错误");
                    else
                    {
                        var isEqual = true;//后续获取时，是否临近值都相等
                        // Compares each neighbouring pair without stopping early. A single
                        // differing pair is enough to count as varied data, for example 1,1,2
                        // gives isEqual false.
                        for (int i = 0; i < MagneticSensorData.Count - 1; i++)
                        {
                            if (MagneticSensorData[i] != MagneticSensorData[i + 1])
                                isEqual = false;
                        }
                        // When all 48 values are identical the message quotes the last one, so 48
                        // zeros give "传感器参数都相同:0".
                        if (isEqual)//只要都相同，那么就认为不行
                            return (false, $"传感器参数都相同:{MagneticSensorData.Last()}");
                    }
                    return (true, "");
                }
            }
            /// <summary>
            /// 从传感器数据解析出来的针尖位置，可以同于后处理使用，如果为空则没有后处理
            /// </summary>
            public double[] NeedleLocationData { get; set; }
        }

        #endregion
    }
    #endregion

    #region 音频播放

    namespace EVRELIOAudioPlayer
    {
        /// <summary>
        /// Plays pulsed-wave audio from SUSPWImage and SUSPWExImage frames, using one Oraycn player
        /// per audio sample rate.
        /// </summary>
        public class OraycnAudioPlayer : ISUSAudioPlayer, IDisposable
        {
            /// <summary>
            /// Created on the first GetInstance call, with no lock around the null check.
            /// </summary>
            protected static OraycnAudioPlayer instance;

            protected static int FIRST_BUFFER_LENGTH = 4000;
            protected static int AUDIO_BUFFER_LENGTH = 32768;

            protected bool playerEnabled = false;

            /// <summary>
            /// Static, so every instance shares it. Keys are audio sample rates, and a player is
            /// added the first time a frame with that rate arrives.
            /// </summary>
            private static Dictionary<int, IAudioPlayer> audioPlayers = new Dictionary<int, IAudioPlayer>();

            protected int audioBufferLen = 0;

            protected bool isAlreadyStarted = false;

            protected int sampleRate = 0;

            protected int playerSampleRate = 0;

            private readonly object mylock = new object();


            internal static OraycnAudioPlayer GetInstance()
            {
                if (instance == null)
                {
                    instance = new OraycnAudioPlayer();
                }
                return instance;
            }

            protected int multiCopy = 1;
            protected short[] prevAudio = new short[8];
            protected OraycnAudioPlayer()
            {
            }

            /// <summary>
            /// The attribute lets the catch below also catch corrupted-state exceptions such as
            /// access violations on .NET Framework. All exceptions are then discarded, so a failed
            /// start is silent.
            /// </summary>
            [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
            private void Start(object pwImage, int rate)
            {
                try
                {
                    // A zero or negative rate skips both player creation and playback.
                    if (rate > 0)
                    {
                        // Creating the player here before PlayPWAudio means the indexer lookups
                        // there always find the key for this rate.
                        if (!audioPlayers.ContainsKey(rate))
                        {
                            IAudioPlayer player = PlayerFactory.CreateAudioPlayer(0, rate, 2, 16, 1);
                            audioPlayers.Add(rate, player);
                        }
                        //播放
                        PlayPWAudio(pwImage, rate);
                    }
                }
                catch (Exception e)
                {

                }
            }
            /// <summary>
            /// Clears the queued audio of every player but keeps the players in the dictionary for
            /// reuse.
            /// </summary>
            public void Release()
            {
                foreach (var item in audioPlayers)
                {
                    if (item.Value != null)
                        item.Value.Clear();
                }
            }

            /// <summary>
            /// 放入脉冲图片数据
            /// </summary>
            /// <param name="pwImage"></param>
            public void PutPWImage(SUSPWImage pwImage)
            {
                // Both overloads pass the frame's own audio sample rate, which selects the player.
                var rate = pwImage.rawPW.audioSampleRate;
                Start(pwImage, rate);
            }
            public void PutPWImage(SUSPWExImage pwImage)
            {
                var rate = pwImage.rawPW.audioSampleRate;
                Start(pwImage, rate);
            }
            [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
            private void PlayPWAudio(object state, int rate)
            {
                // The SUSPWExImage and SUSPWImage branches are identical apart from the image
                // type.
                if (state is SUSPWExImage)
                {
                    var image = (SUSPWExImage)state;
                    if (audioPlayers[rate] != null)
                    {
                        try
                        {
                            // Frames that arrive while playback is disabled are dropped, not
                            // queued.
                            if (playerEnabled) //此处如果 playerEnabled 改变则停止
                            {
                                // Players for other rates that still have queued frames are
                                // cleared first. This way only audio at the current rate is heard
                                // after the rate changes.
                                foreach (var item in audioPlayers)
                                {
                                    if (item.Key != rate)
                                    {
                                        //如果其他播放器有，就说明没有播放完，就继续播放，确保停止
                                        if(item.Value.FrameCountInQueue>0)
                                            item.Value.Clear();
                                    }
                                }
                                audioPlayers[rate].Play(image.rawPW.pwAudioData);
                            }
                        }
                        catch (Exception e)
                        {
                            // If playback throws, the player for this rate is replaced with a new
                            // one made with the same arguments as in Start. The frame that failed
                            // is not played again.
                            audioPlayers[rate] = PlayerFactory.CreateAudioPlayer(0, rate, 2, 16, 1);
                        }
                    }
                }

                if (state is SUSPWImage)
                {
                    var image = (SUSPWImage)state;
                    if (audioPlayers[rate] != null)
                    {
                        try
                        {
                            if (playerEnabled) //此处如果 playerEnabled 改变则停止
                            {
                                foreach (var item in audioPlayers)
                                {
                                    if (item.Key != rate)
                                    {
                                        //如果其他播放器有，就说明没有播放完，就继续播放，确保停止
                                        if (item.Value.FrameCountInQueue > 0)
                                            item.Value.Clear();
                                    }
                                }
                                audioPlayers[rate].Play(image.rawPW.pwAudioData);
                            }
                        }
                        catch (Exception e)
                        {
                            audioPlayers[rate] = PlayerFactory.CreateAudioPlayer(0, rate, 2, 16, 1);
                        }
                    }
                }
            }

            /// <summary>
            /// Disabling clears all queued audio before the flag is turned off; enabling only sets
            /// the flag, and sound resumes with the next frame that arrives.
            /// </summary>
            public void EnablePlayer(bool enable)
            {
                if (!enable)
                {
                    Release();
                }
                playerEnabled = enable;
            }

            /// <summary>
            /// Clears and disposes every player, then empties the shared dictionary, so later
            /// frames create fresh players. An exception part way through stops the loop and is
            /// discarded.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    //释放的时候清空所有音频
                    foreach (var item in audioPlayers)
                    {
                        item.Value.Clear();
                        item.Value.Dispose();
                    }
                    //清掉所有记录
                    audioPlayers.Clear();
                }
                catch (Exception e)
                {

                }
            }
        }
    }

    #endregion
}
