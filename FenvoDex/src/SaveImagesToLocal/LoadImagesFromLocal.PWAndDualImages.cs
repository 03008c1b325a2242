/*
 * Turns saved-report JSON items into ultrasound image objects for the partial LoadImagesFromLocal
 * class, with one builder per image layout. A CreateUSSavedImage_* method copies the item's
 * settings and base64 payloads into a raw image and loads a preview bitmap from the folder above
 * directoryInfo, named by previewimageindex. It then passes a DSC converter from GetDSC, or none
 * in the new BB builder, with the item's usmeasures to GenerateUSMarkGroup. Finally it wraps the
 * raw image, the marks and the preview in a USSavedImage. The CreateOld_* variants get their raw
 * images from OldReportLoader.OldLoadImagesFromLocal, and CreateUSRawImageByJson picks a builder
 * by type name so BB items can rebuild their left and right children. Each builder catches its own
 * failures, shows them in a message box and logs them.
 */
using Oraycn;
using FenvoDex.Converters;
using System;
using System.IO;
using System.Windows;
using USModels;
using Newtonsoft.Json.Linq;
using FenvoDex.Model;
using TorriLin.OldUSKit;
using System.Numerics;
using Dicom;
using OldUSKit.USDSC;
using IxlaRio;
using USMeasures;

namespace FenvoDex.SaveImagesToLocal
{
    public partial class LoadImagesFromLocal
    {
        /// <summary>
        /// Builds the raw image for a PW item in a fixed order: shared raw and enhance data first,
        /// then each optional top-level setting, then the nested rawpw object. An absent key leaves
        /// its field at the default. A parse error skips the remaining keys and is shown and
        /// logged. The partly filled image is still returned, so callers get an object rather than
        /// null.
        /// </summary>
        private static SUSPWImage CreateUSPWImage(JObject item, DirectoryInfo directoryInfo)
        {
            var USImage = new SUSPWImage();
            try
            {
                LoadUSRawImageData(item, USImage);
                LoadUSEnhanceImageData(item, USImage);

                if (item.ContainsKey("imagetype"))
                {
                    string imagetype = item["imagetype"].ToString();
                }
                if (item.ContainsKey("zoom"))
                {
                    // Values go through ToString and then int.Parse, so both a JSON number 3 and a
                    // JSON string "3" load. A value of 3.5 or an empty string throws and jumps to
                    // the catch.
                    USImage.Zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("maptable"))
                {
                    USImage.MapTable = USImage.ParseMaptableFromStr(item["maptable"].ToString());
                }

                if (item.ContainsKey("enhance"))
                {
                    USImage.EnhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    USImage.Gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    // ParseFocusList receives the whole item, not just the focuspos value.
                    USImage.FocusPos = ParseFocusList(item);
                }
                if (item.ContainsKey("dynamic"))
                {
                    USImage.DynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    // A JSON boolean becomes True or False after ToString, which bool.Parse
                    // accepts in any letter case. A value such as 1 or yes throws.
                    USImage.Harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    USImage.TimeCap = DateTime.Parse(item["time"].ToString());
                }
                if (item.ContainsKey("baselineindex"))
                {
                    USImage.BaseLineIndex = int.Parse(item["baselineindex"].ToString());
                }


                // rawPW is replaced with a fresh object before the key check, so an item without
                // rawpw still ends with a non-null rawPW holding defaults.
                USImage.rawPW = new EVRELIORawPw();
                if (item.ContainsKey("rawpw"))
                {
                    // The cast requires rawpw to be a JSON object. Any other value throws
                    // InvalidCastException here, and every later rawpw field stays unset.
                    if (((JObject)item["rawpw"]).ContainsKey("pwdata"))
                    {
                        // pwdata, pwaudiodata and pwwavedata hold base64 text decoded into byte
                        // arrays. Text that is not valid base64 throws FormatException.
                        var pwdata = Convert.FromBase64String(item["rawpw"]["pwdata"].ToString());
                        USImage.rawPW.pwData = pwdata;
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("steerdegree"))
                    {
                        USImage.rawPW.steerDegree = int.Parse(item["rawpw"]["steerdegree"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("linepos"))
                    {
                        USImage.rawPW.linePos = int.Parse(item["rawpw"]["linepos"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("samplestart"))
                    {
                        USImage.rawPW.sampleStart = int.Parse(item["rawpw"]["samplestart"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("sampleend"))
                    {
                        USImage.rawPW.sampleEnd = int.Parse(item["rawpw"]["sampleend"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("samplevolume"))
                    {
                        USImage.rawPW.sampleVolume = int.Parse(item["rawpw"]["samplevolume"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("angle"))
                    {
                        USImage.rawPW.angle = int.Parse(item["rawpw"]["angle"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("gain"))
                    {
                        USImage.rawPW.gain = int.Parse(item["rawpw"]["gain"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("focuspos"))
                    {
                        USImage.rawPW.focusPos = int.Parse(item["rawpw"]["focuspos"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("audiosamplerate"))
                    {
                        USImage.rawPW.audioSampleRate = int.Parse(item["rawpw"]["audiosamplerate"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwaudiodata"))
                    {
                        var pwaudiodata = Convert.FromBase64String(item["rawpw"]["pwaudiodata"].ToString());
                        USImage.rawPW.pwAudioData = pwaudiodata;
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwwavedata"))
                    {
                        var pwwavedata = Convert.FromBase64String(item["rawpw"]["pwwavedata"].ToString());
                        USImage.rawPW.pwWaveData = pwwavedata;
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwlinecount"))
                    {
                        USImage.rawPW.pwLineCount = int.Parse(item["rawpw"]["pwlinecount"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwlinelength"))
                    {
                        USImage.rawPW.pwLineLength = int.Parse(item["rawpw"]["pwlinelength"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("prf"))
                    {
                        USImage.rawPW.PRF = int.Parse(item["rawpw"]["prf"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("f0"))
                    {
                        // f0 is the only rawpw value parsed as double; every other numeric rawpw
                        // field is parsed as int.
                        USImage.rawPW.f0 = double.Parse(item["rawpw"]["f0"].ToString());
                    }

                }

                return USImage;
            }
            catch (Exception ex)
            {
                // MessageBox.Show blocks until the dialog is dismissed, and the exception is
                // logged only after that.
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return USImage;
        }

        /// <summary>
        /// Builds a saved PW image. The raw image comes from CreateUSPWImage, the measurements are
        /// mapped through a converter reset for that image, and the preview is read from disk. Any
        /// exception inside the try makes the method return null.
        /// </summary>
        private static FenvoDex.Model.USSavedImage CreateUSSavedImage_USPWImage(JObject item, DirectoryInfo directoryInfo)
        {
            FenvoDex.Model.USSavedImage USImage = null;
            TorriLin.OldUSKit.SUSPWImage raw = new TorriLin.OldUSKit.SUSPWImage();
            try {
                var imageData = CreateUSPWImage(item, directoryInfo);
                // A missing imagedata key makes the indexer return null, so ToString throws.
                // Non-base64 text makes the decoder throw. Either way the item ends in the catch
                // with a null result.
                var bitmaparray = base64ToBitmap(item["imagedata"].ToString());
                TorriLin.OldUSKit.SUSPWImage raw2 = new TorriLin.OldUSKit.SUSPWImage();
                // raw2 is the instance that feeds the converter, the mark group and the saved
                // image below.
                raw2 = CreateUSPWImage(item, directoryInfo);

                if (item.ContainsKey("previewimage"))
                {
                }

                if (item.ContainsKey("previewimageheight"))
                {
                    var pImageHeight = int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    var pImageWidth = int.Parse(item["previewimagewidth"].ToString());
                }

                // Without previewimageindex the path below is just the parent folder plus a
                // trailing backslash.
                string pIIPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    pIIPath = item["previewimageindex"].ToString();
                }

                // The preview sits one folder above directoryInfo. For example, D:\exam\images
                // with previewimageindex p1.png gives D:\exam\p1.png. Parent is null for a drive
                // root, so the concatenation would throw there.
                var ppImageData = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + pIIPath);

                // The converter must be sized from the BM_DSCOR entry and reset against raw2
                // before GenerateUSMarkGroup uses it, so these steps keep this order.
                USDSCor dsCor = GetDSC(NKDscKeys.BM_DSCOR, raw2);
                USMarkGroup usMarkGroup = new USMarkGroup();
                // A missing usmeasures key passes null on, because the JObject indexer returns
                // null and casting null succeeds. A value that is not an object throws
                // InvalidCastException.
                usMarkGroup = GenerateUSMarkGroup((JObject)item["usmeasures"], dsCor, raw2);


                USImage = new FenvoDex.Model.USSavedImage((EVRELIORawImage)raw2, usMarkGroup, ppImageData);

                return USImage;
            }
            catch (Exception ex)
            {
                // Unlike CreateUSPWImage, this path returns null, because USImage is assigned only
                // at the end of the try.
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return USImage;
        }

        /// <summary>
        /// Follows the same flow as CreateUSSavedImage_USPWImage, except that the old report loader
        /// builds the raw image from the same item and folder. That result then feeds the
        /// converter, the marks and the saved image.
        /// </summary>
        private static FenvoDex.Model.USSavedImage CreateOld_USSavedImage_USPWImage(JObject item, DirectoryInfo directoryInfo)
        {
            FenvoDex.Model.USSavedImage USImage = null;
            TorriLin.OldUSKit.SUSPWImage raw = new TorriLin.OldUSKit.SUSPWImage();
            try
            {
                raw = OldReportLoader.OldLoadImagesFromLocal.CreateSUSPWImage(item, directoryInfo);
                // A missing or non-base64 imagedata still throws here, so such an item returns
                // null even though the old loader built the raw image.
                var bitmaparray = base64ToBitmap(item["imagedata"].ToString());

                string pIIPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    pIIPath = item["previewimageindex"].ToString();
                }

                var ppImageData = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + pIIPath);

                USDSCor dsCor = GetDSC(NKDscKeys.BM_DSCOR, raw);
                USMarkGroup usMarkGroup = new USMarkGroup();
                usMarkGroup = GenerateUSMarkGroup((JObject)item["usmeasures"], dsCor, raw);


                USImage = new FenvoDex.Model.USSavedImage((EVRELIORawImage)raw, usMarkGroup, ppImageData);

                return USImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return USImage;
        }

        /// <summary>
        /// Builds a saved BCD image that carries a colour sub-image and a PW sub-image. Top-level
        /// settings are copied onto an SUSBCDImage and the decoded imagedata becomes its RawData.
        /// Shared raw and enhance data are then loaded, and the ColorExImage and PWExImage children
        /// are rebuilt from their own JSON. Any exception yields null.
        /// </summary>
        private static FenvoDex.Model.USSavedImage CreateUSSavedImage_USBCDImage(JObject item, DirectoryInfo directoryInfo)
        {
            FenvoDex.Model.USSavedImage USImage = null;
            try
            {
                var bitmaparray = base64ToBitmap(item["imagedata"].ToString());
                var USRawImage = new SUSBCDImage();
                if (item.ContainsKey("imagetype"))
                {
                    string imagetype = item["imagetype"].ToString();
                }

                // TimeCap is passed as an out argument, so it must be a field. When TryParse
                // fails, it is set to DateTime.MinValue.
                if (item.ContainsKey("time")) DateTime.TryParse(item["time"].ToString(), out USRawImage.TimeCap);

                if (item.ContainsKey("zoom")) USRawImage.Zoom = int.Parse(item["zoom"].ToString());


                if (item.ContainsKey("enhance")) USRawImage.EnhanceLevel = int.Parse(item["enhance"].ToString());
                if (item.ContainsKey("gain")) USRawImage.Gain = int.Parse(item["gain"].ToString());
                if (item.ContainsKey("focuspos")) USRawImage.FocusPos = ParseFocusList(item);
                if (item.ContainsKey("dynamic")) USRawImage.DynamicRange = int.Parse(item["dynamic"].ToString());
                if (item.ContainsKey("harmonic")) USRawImage.Harmonic = bool.Parse(item["harmonic"].ToString());
                // This second read of time uses DateTime.Parse. It overwrites the value set above
                // and throws on text that TryParse rejected, which sends the item to the catch.
                if (item.ContainsKey("time")) USRawImage.TimeCap = DateTime.Parse(item["time"].ToString());

                if (item.ContainsKey("maptable")) USRawImage.MapTable = USRawImage.ParseMaptableFromStr(item["maptable"].ToString());

                USRawImage.RawData = bitmaparray;
                LoadUSRawImageData(item, USRawImage);
                LoadUSEnhanceImageData(item, USRawImage);
                var str = item.ToString();

                // An empty colour image is kept when ColorExImage is absent, so the property is
                // not left null.
                var colorExImage = new EVRELIOColorExImage();
                // JObject.Parse over ToString accepts the child either as a nested object or as a
                // string holding JSON, because a string token's ToString is its raw text. The
                // parsed object is a separate copy of the child.
                if (item.ContainsKey("ColorExImage"))
                    colorExImage = CreateUSColorExImage(JObject.Parse(item["ColorExImage"].ToString()), directoryInfo);

                USRawImage.ColorExImage = colorExImage;


                // In the same way, an empty SUSPWExImage is kept when PWExImage is absent, so that
                // property is not null either.
                var pwExImage = new SUSPWExImage();
                if (item.ContainsKey("PWExImage"))
                    pwExImage = CreateUSPWExImage(JObject.Parse(item["PWExImage"].ToString()), directoryInfo);

                USRawImage.PWExImage = pwExImage;

                string pIIPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    pIIPath = item["previewimageindex"].ToString();
                }

                var ppImageData = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + pIIPath);

                // The converter is sized from BM_DSCOR and reset against the BCD image itself.
                USDSCor dsCor = GetDSC(NKDscKeys.BM_DSCOR, USRawImage);
                USMarkGroup usMarkGroup = new USMarkGroup();
                usMarkGroup = GenerateUSMarkGroup((JObject)item["usmeasures"], dsCor, USRawImage);
                USImage = new FenvoDex.Model.USSavedImage((EVRELIORawImage)USRawImage, usMarkGroup, ppImageData);

                return USImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return USImage;
        }
        /// <summary>
        /// Builds an old-format BCD image. The raw image comes whole from the old loader's
        /// Create_SUSBCDImage, and only the preview, the converter and the marks are handled here.
        /// Any exception yields null.
        /// </summary>
        private static FenvoDex.Model.USSavedImage CreateOld_USSavedImage_USBCDImage(JObject item, DirectoryInfo directoryInfo)
        {
            FenvoDex.Model.USSavedImage USImage = null;
            try
            {
                SUSBCDImage USRawImage = new TorriLin.OldUSKit.SUSBCDImage();
                USRawImage = OldReportLoader.OldLoadImagesFromLocal.Create_SUSBCDImage(item, directoryInfo);

                string pIIPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    pIIPath = item["previewimageindex"].ToString();
                }

                var ppImageData = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + pIIPath);

                USDSCor dsCor = GetDSC(NKDscKeys.BM_DSCOR, USRawImage);
                USMarkGroup usMarkGroup = new USMarkGroup();
                usMarkGroup = GenerateUSMarkGroup((JObject)item["usmeasures"], dsCor, (EVRELIORawImage)USRawImage);
                USImage = new FenvoDex.Model.USSavedImage((EVRELIORawImage)USRawImage, usMarkGroup, ppImageData);

                return USImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return USImage;
        }

        /// <summary>
        /// Maps a stored type name to its builder, with two accepted names per image kind; for
        /// example, USBMImage and SUSBMImage both go to CreateUSBMImage. Matching is
        /// case-sensitive. Any other name, including null, matches no case and returns null.
        /// Nothing is caught here, so builder exceptions reach the caller.
        /// </summary>
        private static EVRELIORawImage CreateUSRawImageByJson(string imageType, JObject item, DirectoryInfo directoryInfo)
        {
            EVRELIORawImage USRawImage = null;
            switch (imageType)
            {
                case "USRawImage":
                    USRawImage = CreateUSRawImage(item, directoryInfo);
                    break;
                case "EVRELIORawImage":
                    USRawImage = CreateUSRawImage(item, directoryInfo);
                    break;
                case "USEnhanceImage":
                    USRawImage = CreateUSEnhanceImage(item, directoryInfo);
                    break;
                case "EVRELIOEnhanceImage":
                    USRawImage = CreateUSEnhanceImage(item, directoryInfo);
                    break;
                case "USBMImage":
                    USRawImage = CreateUSBMImage(item, directoryInfo);
                    break;
                case "SUSBMImage":
                    USRawImage = CreateUSBMImage(item, directoryInfo);
                    break;
                case "USBMEnhanceImage":
                    USRawImage = CreateUSBMEnhanceImage(item, directoryInfo);
                    break;
                case "SUSBMEnhanceImage":
                    USRawImage = CreateUSBMEnhanceImage(item, directoryInfo);
                    break;
                case "USColorExImage":
                    USRawImage = CreateUSColorExImage(item, directoryInfo);
                    break;
                case "EVRELIOColorExImage":
                    USRawImage = CreateUSColorExImage(item, directoryInfo);
                    break;
                case "USColorImage":
                    USRawImage = CreateUSColorImage(item, directoryInfo);
                    break;
                case "EVRELIOColorImage":
                    USRawImage = CreateUSColorImage(item, directoryInfo);
                    break;
                case "USPowerExImage":
                    USRawImage = CreateUSPowerExImage(item, directoryInfo);
                    break;
                case "EVRELIOPowerExImage":
                    USRawImage = CreateUSPowerExImage(item, directoryInfo);
                    break;
                case "USPWExImage":
                    USRawImage = CreateUSPWExImage(item, directoryInfo);
                    break;
                case "SUSPWExImage":
                    USRawImage = CreateUSPWExImage(item, directoryInfo);
                    break;
                case "USPowerImage":
                    USRawImage = CreateUSPowerImage(item, directoryInfo);
                    break;
                case "EVRELIOPowerImage":
                    USRawImage = CreateUSPowerImage(item, directoryInfo);
                    break;
                case "USPWImage":
                    USRawImage = CreateUSPWImage(item, directoryInfo);
                    break;
                case "SUSPWImage":
                    USRawImage = CreateUSPWImage(item, directoryInfo);
                    break;
            }
            return USRawImage;
        }

        /// <summary>
        /// Builds a saved BB image that holds a left and a right child image. Top-level settings,
        /// frequency and the LoadImageScanModeData step fill an SUSBBImage, and imagedata becomes
        /// its RawData. Each child present under LeftImage or RightImage is rebuilt through
        /// CreateUSRawImageByJson using the child's own imagetype. No converter is built, so
        /// GenerateUSMarkGroup receives a null dsCor.
        /// </summary>
        private static FenvoDex.Model.USSavedImage CreateUSSavedImage_USBBImage(JObject item, DirectoryInfo directoryInfo)
        {
            FenvoDex.Model.USSavedImage USImage = null;
            try
            {
                var bitmaparray = base64ToBitmap(item["imagedata"].ToString());
                var USRawImage = new SUSBBImage();
                if (item.ContainsKey("imagetype"))
                {
                    string imagetype = item["imagetype"].ToString();
                }

                if (item.ContainsKey("ssid"))
                {
                    // ssid is copied as text with no parsing.
                    string ssid = item["ssid"].ToString();
                    USRawImage.SSID = ssid;
                }

                if (item.ContainsKey("time")) DateTime.TryParse(item["time"].ToString(), out USRawImage.TimeCap);

                if (item.ContainsKey("zoom")) USRawImage.Zoom = int.Parse(item["zoom"].ToString());


                if (item.ContainsKey("enhance")) USRawImage.EnhanceLevel = int.Parse(item["enhance"].ToString());
                if (item.ContainsKey("gain")) USRawImage.Gain = int.Parse(item["gain"].ToString());
                if (item.ContainsKey("focuspos")) USRawImage.FocusPos = ParseFocusList(item);
                if (item.ContainsKey("dynamic")) USRawImage.DynamicRange = int.Parse(item["dynamic"].ToString());
                if (item.ContainsKey("harmonic")) USRawImage.Harmonic = bool.Parse(item["harmonic"].ToString());
                if (item.ContainsKey("time")) USRawImage.TimeCap = DateTime.Parse(item["time"].ToString());

                if (item.ContainsKey("maptable")) USRawImage.MapTable = USRawImage.ParseMaptableFromStr(item["maptable"].ToString());
                // frequency is parsed as double, so fractional values are kept.
                if (item.ContainsKey("frequency")) USRawImage.Frequency = double.Parse(item["frequency"].ToString());

                // This helper takes the image first and the item second, the reverse of
                // LoadUSRawImageData.
                LoadImageScanModeData(USRawImage, item);

                USRawImage.RawData = bitmaparray;
                var str = item.ToString();

                var colorExImage = new EVRELIOColorExImage();

                if (item.ContainsKey("LeftImage"))
                {
                    JObject leftData = JObject.Parse(item["LeftImage"].ToString());
                    // A child without imagetype is skipped and LImage stays as constructed. An
                    // unrecognised imagetype sets LImage to null through the dispatcher.
                    if (leftData.ContainsKey("imagetype"))
                    {
                        USRawImage.LImage = CreateUSRawImageByJson(leftData["imagetype"].ToString(), leftData, directoryInfo);
                    }

                }

                if (item.ContainsKey("RightImage"))
                {
                    JObject rightData = JObject.Parse(item["RightImage"].ToString());
                    if (rightData.ContainsKey("imagetype"))
                    {
                        USRawImage.RImage = CreateUSRawImageByJson(rightData["imagetype"].ToString(), rightData, directoryInfo);

                    }
                }

                string pIIPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    pIIPath = item["previewimageindex"].ToString();
                }

                var ppImageData = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + pIIPath);

                USDSCor dsCor = null;
                USMarkGroup usMarkGroup = new USMarkGroup();
                usMarkGroup = GenerateUSMarkGroup((JObject)item["usmeasures"], dsCor, USRawImage);
                USImage = new FenvoDex.Model.USSavedImage((EVRELIORawImage)USRawImage, usMarkGroup, ppImageData);

                return USImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return USImage;
        }
        /// <summary>
        /// Builds an old-format BB image. Settings and RawData are read as in the new builder, but
        /// the children are dispatched by probetype through the old loader. Geometry fields are
        /// then copied from the old loader's base BB image.
        /// </summary>
        private static FenvoDex.Model.USSavedImage CreateOld_USSavedImage_USBBImage(JObject item, DirectoryInfo directoryInfo)
        {
            FenvoDex.Model.USSavedImage USImage = null;
            try
            {
                var bitmaparray = base64ToBitmap(item["imagedata"].ToString());
                var USRawImage = new SUSBBImage();
                if (item.ContainsKey("imagetype"))
                {
                    string imagetype = item["imagetype"].ToString();
                }

                if (item.ContainsKey("ssid"))
                {
                    string ssid = item["ssid"].ToString();
                    USRawImage.SSID = ssid;
                }

                if (item.ContainsKey("time")) DateTime.TryParse(item["time"].ToString(), out USRawImage.TimeCap);

                if (item.ContainsKey("zoom")) USRawImage.Zoom = int.Parse(item["zoom"].ToString());


                if (item.ContainsKey("enhance")) USRawImage.EnhanceLevel = int.Parse(item["enhance"].ToString());
                if (item.ContainsKey("gain")) USRawImage.Gain = int.Parse(item["gain"].ToString());
                if (item.ContainsKey("focuspos")) USRawImage.FocusPos = ParseFocusList(item);
                if (item.ContainsKey("dynamic")) USRawImage.DynamicRange = int.Parse(item["dynamic"].ToString());
                if (item.ContainsKey("harmonic")) USRawImage.Harmonic = bool.Parse(item["harmonic"].ToString());
                if (item.ContainsKey("time")) USRawImage.TimeCap = DateTime.Parse(item["time"].ToString());

                if (item.ContainsKey("maptable")) USRawImage.MapTable = USRawImage.ParseMaptableFromStr(item["maptable"].ToString());

                USRawImage.RawData = bitmaparray;
                var str = item.ToString();

                var colorExImage = new EVRELIOColorExImage();

                if (item.ContainsKey("LeftImage"))
                {
                    JObject leftData = JObject.Parse(item["LeftImage"].ToString());
                    // Children are selected by probetype here, not by imagetype. A child without
                    // probetype leaves LImage as constructed.
                    if (leftData.ContainsKey("probetype"))
                    {
                        USRawImage.LImage = OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIORawImageByJson(leftData["probetype"].ToString(), leftData, directoryInfo);
                    }

                }

                if (item.ContainsKey("RightImage"))
                {
                    JObject rightData = JObject.Parse(item["RightImage"].ToString());
                    if (rightData.ContainsKey("probetype"))
                    {
                        USRawImage.RImage = OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIORawImageByJson(rightData["probetype"].ToString(), rightData, directoryInfo);

                    }
                }

                // CreateBase_USBBImage receives the same item and folder. Its geometry values and
                // its SSID overwrite what was set above, so the SSID read from the ssid key does
                // not survive.
                var OldUSBBImage = OldReportLoader.OldLoadImagesFromLocal.CreateBase_USBBImage(item, directoryInfo);
                USRawImage.DeadRegion = OldUSBBImage.DeadRegion;
                USRawImage.IsLinear = OldUSBBImage.IsLinear;
                USRawImage.LineCount = OldUSBBImage.LineCount;
                USRawImage.DeadRegion = OldUSBBImage.DeadRegion;
                USRawImage.SectorAngle = OldUSBBImage.SectorAngle;
                USRawImage.SampleRate = OldUSBBImage.SampleRate;
                USRawImage.InvolvedSample = OldUSBBImage.InvolvedSample;
                USRawImage.SampleCount = OldUSBBImage.SampleCount;
                USRawImage.SSID = OldUSBBImage.SSID;

                string pIIPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    pIIPath = item["previewimageindex"].ToString();
                }

                var ppImageData = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + pIIPath);

                // The converter uses the GENERAL_VIEWER_DSCOR size and is reset against the left
                // child, not the combined image. When no left child was built, LImage keeps what
                // the new SUSBBImage held.
                USDSCor dsCor = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, USRawImage.LImage);
                USMarkGroup usMarkGroup = new USMarkGroup();
                usMarkGroup = GenerateUSMarkGroup((JObject)item["usmeasures"], dsCor, USRawImage);
                USImage = new FenvoDex.Model.USSavedImage((EVRELIORawImage)USRawImage, usMarkGroup, ppImageData);

                return USImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USLog.LogInfo(ex.ToString());
            }
            return USImage;
        }

        /// <summary>
        /// Decodes base64 text to bytes; for example, AQID gives 1, 2, 3, and whitespace in the
        /// text is ignored. A null argument throws at ToCharArray and invalid text throws
        /// FormatException, and callers rely on their own catch blocks for both.
        /// </summary>
        private static byte[] base64ToBitmap(string base64Data)
        {
            char[] arr = base64Data.ToCharArray();
            return Convert.FromBase64CharArray(arr, 0, arr.Length);
        }


        /// <summary>
        /// Returns the capture time of the BM column under a horizontal position, or DateTime.Now
        /// when no BM image is given. The position is scaled by USRawBM.COLUMNS, so it is treated
        /// as a fraction of the width.
        /// </summary>
        private static DateTime GetTimeSpan(double currentpositon, TorriLin.OldUSKit.USRawBM bmImage, int CanvasWidth)
        {
            string heartbeatstr = FenvoDex.Properties.Resources.Heartbeat + "--bpm";
            if (bmImage != null)
            {
                // Adding 0.5 before the int cast rounds non-negative positions to the nearest
                // column. For example, with 512 columns, 0.251 gives 128.512 + 0.5 = 129.012, so
                // the index is 129. A position above 1 gives an index past the last column, which
                // is passed to GetTime as is.
                int index = (int)(currentpositon * USRawBM.COLUMNS + 0.5);
                return bmImage.GetTime(index);
            }
            return DateTime.Now;

        }

        /// <summary>
        /// 获取DSC
        /// </summary>
        /// <param name="key"></param>
        /// <param name="rawImage"></param>
        private static OldUSKit.USDSC.USDSCor GetDSC(string key, EVRELIORawImage rawImage)
        {
            // GetInstance supplies the converter object; this method only reconfigures and returns
            // it.
            var DSCor = OldUSKit.USDSC.USDSCor.GetInstance();
            // An unknown key leaves the destination size as the object already had it.
            if (OldUSKit.USDSC.USDSCor.DSCors_Size.ContainsKey(key))
            {
                var dsc = OldUSKit.USDSC.USDSCor.DSCors_Size[key];
                DSCor.SetDestSize(dsc.Value.Width, dsc.Value.Height);
            }

            // The reset comes after SetDestSize, so both the size and rawImage are in place when
            // the converter is returned.
            DSCor.ResetCurrentDSConverter(rawImage);
            return DSCor;
        }


        /// <summary>
        /// Reads a point's coordinates and region index, defaulting to 0, 0 and "0" for absent
        /// keys. For example, {positionX: 12.5, areaIndex: 2} gives (12.5, 0, "2"). A present
        /// coordinate that is not a number makes double.Parse throw, and nothing is caught here.
        /// </summary>
        private static (double x, double y, string regionIndex) GetDscPosition(JObject pointJson)
        {
            double x = 0;
            if (pointJson.ContainsKey("positionX")) x = double.Parse(pointJson["positionX"].ToString());

            double y = 0;
            if (pointJson.ContainsKey("positionY")) y = double.Parse(pointJson["positionY"].ToString());

            string regionIndex = "0";
            if (pointJson.ContainsKey("areaIndex")) regionIndex = pointJson["areaIndex"].ToString();

            return (x, y, regionIndex);
        }

        /// <summary>
        /// Forwards unchanged to GetDscPosition, so both names return the same tuple.
        /// </summary>
        private static (double x, double y, string regionIndex) GetDSCPoint(JObject pointJson)
        {
            return GetDscPosition(pointJson);
        }
    }
}
