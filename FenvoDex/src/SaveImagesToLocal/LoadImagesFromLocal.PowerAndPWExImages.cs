/*
 * Turns one JSON image entry and its directory into a USSavedImage for the color, power, power-ex
 * and PW-ex modes. Each builder follows the same path. A parser turns the entry into an image
 * object, and a preview bitmap is read from the directory's parent using previewimageindex. GetDSC
 * then supplies a DSC for that image, and GenerateUSMarkGroup converts the usmeasures object into
 * a mark group. Builders named Old take the image from OldReportLoader.OldLoadImagesFromLocal
 * instead of the parsers here. Every builder catches any exception, shows it in a MessageBox, logs
 * it and returns null.
 */
using TorriLin.OldUSKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenvoDex.Converters;
using FenvoDex.Model;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using USModels;
using USDSC = OldUSKit.USDSC;

namespace FenvoDex.SaveImagesToLocal {
    public partial class LoadImagesFromLocal {
        #region +++++++++++++++++  Old Images  ++++++++++++++++


        /// <summary>
        /// 内部封装方法:生成 Old_USColorImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static USSavedImage CreateOld_USSavedImage_USColorImage(JObject item, DirectoryInfo directoryInfo) {
            // Stays null until the final constructor call succeeds, so an exception at any earlier
            // step makes the catch block return null.
            USSavedImage returnImage = null;
            try {
                EVRELIOColorImage evrelioColorImage = new EVRELIOColorImage();
                // The image comes entirely from
                // OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIOColorImage, and the instance
                // created on the line above is replaced by its result.
                evrelioColorImage = OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIOColorImage(item, directoryInfo);
                string previewImageIndex = "";
                // JObject key lookups are case-sensitive, so only the exact lowercase key
                // previewimageindex is read; when it is absent the index stays an empty string.
                if (item.ContainsKey("previewimageindex")) {
                    previewImageIndex = item["previewimageindex"].ToString();
                }
                // The preview file is looked up in the parent of directoryInfo, not inside it: for
                // directoryInfo D:\exam\img and index p3.png the path is D:\exam\p3.png. A
                // directoryInfo with no parent makes Parent null, and the resulting exception ends
                // in the catch below with a null result.
                BitmapSource previewImage = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewImageIndex);

                // Color and power images use the GENERAL_VIEWER_DSCOR key, while both PW-ex
                // builders use BM_DSCOR; the DSC returned here is what GenerateUSMarkGroup
                // receives together with the same image.
                USDSC.USDSCor dsc = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, evrelioColorImage);
                USMarkGroup usmg = new USMarkGroup();
                // A missing usmeasures key makes the indexer return null, which the cast passes on
                // unchanged; a usmeasures value that is not a JSON object makes the cast throw
                // InvalidCastException, which the catch turns into a null result.
                usmg = GenerateUSMarkGroup((JObject)item["usmeasures"], dsc, evrelioColorImage);
                // The result bundles the parsed image, the mark group built against that image and
                // its DSC, and the preview bitmap; it is assigned only after every earlier step
                // has succeeded.
                returnImage = new USSavedImage(evrelioColorImage, usmg, previewImage);
                return returnImage;
            } catch (Exception ex) {
                // The full exception text is shown to the user and then logged; nothing is
                // rethrown, so callers learn of the failure only through the null return.
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
                return returnImage;
            }
        }


        /// <summary>
        /// 内部封装方法:生成 USPowerExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static EVRELIOPowerExImage CreateUSPowerExImage(JObject item, DirectoryInfo directoryInfo) {
            // Created before the try block so that the fallback return after the catch can hand
            // back this instance: on failure the caller receives a partly filled image, not null.
            EVRELIOPowerExImage evrelioPowerExImage = new EVRELIOPowerExImage();
            try {
                // The shared loaders run on the same entry and image before any mode-specific key
                // is read; an exception from either skips everything below and goes to the catch.
                LoadUSRawImageData(item, evrelioPowerExImage);
                LoadUSEnhanceImageData(item, evrelioPowerExImage);
                if (item.ContainsKey("imagetype")) {
                    item["imagetype"].ToString();
                }
                string previewImageStr = "";
                // rawPower gets a fresh object before the rawcolor check, so an entry without
                // rawcolor still returns a non-null rawPower whose fields keep the constructor's
                // values.
                evrelioPowerExImage.rawPower = new EVRELIORawExPower();
                // Every key inside rawcolor is optional and read on its own, so a missing key
                // leaves that field untouched. A rawcolor that is present but not a JSON object,
                // such as a JSON null, makes the first cast throw InvalidCastException.
                if (item.ContainsKey("rawcolor")) {

                    if (((JObject)item["rawcolor"]).ContainsKey("prf")) {
                        // int.Parse reads the token's text, so an integer such as 4000 parses,
                        // while a fractional value such as 4000.5 throws FormatException and stops
                        // the parse at this field.
                        evrelioPowerExImage.rawPower.PRF = int.Parse(item["rawcolor"]["prf"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("wfindex")) {
                        evrelioPowerExImage.rawPower.WFIndex = int.Parse(item["rawcolor"]["wfindex"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("f0")) {
                        // f0 is the only floating-point value in this block; double.Parse reads
                        // the token text with the current culture's number format.
                        evrelioPowerExImage.rawPower.f0 = double.Parse(item["rawcolor"]["f0"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos")) {
                        evrelioPowerExImage.rawPower.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain")) {
                        // The JSON key colorgain fills the gain field; every other key maps to the
                        // member with the matching name.
                        evrelioPowerExImage.rawPower.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("lineend")) {
                        evrelioPowerExImage.rawPower.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("linestart")) {
                        evrelioPowerExImage.rawPower.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("proceedpowerdata")) {
                        // proceedpowerdata holds Base64 text that is decoded into raw bytes for
                        // procedPowerData; malformed Base64 throws FormatException, and the fields
                        // set so far remain on the returned image.
                        byte[] binaryValueList = Convert.FromBase64String(item["rawcolor"]["proceedpowerdata"].ToString());
                        evrelioPowerExImage.rawPower.procedPowerData = (binaryValueList);
                    }

                    // rawpowerdata is decoded the same way, into a separate byte array from the
                    // processed data above.
                    if (((JObject)item["rawcolor"]).ContainsKey("rawpowerdata")) {
                        byte[] binaryValueList = Convert.FromBase64String(item["rawcolor"]["rawpowerdata"].ToString());
                        evrelioPowerExImage.rawPower.rawPowerData = (binaryValueList);
                    }

                    // Each key writes its own field, so the order of the sample and line keys has
                    // no effect on the result.
                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend")) {
                        evrelioPowerExImage.rawPower.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart")) {
                        evrelioPowerExImage.rawPower.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree")) {
                        evrelioPowerExImage.rawPower.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }
                }

                // previewimage is Base64 text passed to base64ToBitmap below; when the key is
                // missing, an empty string is passed instead.
                if (item.ContainsKey("previewimage")) {
                    previewImageStr = item["previewimage"].ToString();
                }
                base64ToBitmap(previewImageStr);
                return evrelioPowerExImage;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            // Reached only through the catch; it returns the same instance with whatever fields
            // were set before the exception.
            return evrelioPowerExImage;

        }


        /// <summary>
        /// 内部封装方法:生成 USSavedImage_USPowerExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static USSavedImage CreateUSSavedImage_USPowerExImage(JObject item, DirectoryInfo directoryInfo) {
            USSavedImage returnImage = null;
            try {
                EVRELIOPowerExImage evrelioPowerExImage = new EVRELIOPowerExImage();
                // CreateUSPowerExImage catches its own exceptions, so a bad rawcolor field gives a
                // partly filled image here rather than a null USSavedImage.
                evrelioPowerExImage = CreateUSPowerExImage(item, directoryInfo);
                int previewImageHeight = 0;
                int previewImageWidth = 0;
                // A previewimageheight or previewimagewidth that is not a whole number makes
                // int.Parse throw, and the whole builder then returns null.
                if (item.ContainsKey("previewimageheight")) {
                    previewImageHeight = int.Parse(item["previewimageheight"].ToString());
                }
                if (item.ContainsKey("previewimagewidth")) {
                    previewImageWidth = int.Parse(item["previewimagewidth"].ToString());
                }
                string previewImageIndex = "";
                if (item.ContainsKey("previewimageindex")) {
                    previewImageIndex = item["previewimageindex"].ToString();
                }
                BitmapSource previewImage = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewImageIndex);

                // Power-ex images use the GENERAL_VIEWER_DSCOR key, the same key the color and
                // power builders use.
                USDSC.USDSCor dsc = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, evrelioPowerExImage);
                USMarkGroup usmg = new USMarkGroup();
                usmg = GenerateUSMarkGroup((JObject)item["usmeasures"], dsc, evrelioPowerExImage);
                returnImage = new USSavedImage(evrelioPowerExImage, usmg, previewImage);
                return returnImage;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
                return returnImage;
            }
        }


        /// <summary>
        /// 内部封装方法:生成 Old_USSavedImage_USPowerExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static USSavedImage CreateOld_USSavedImage_USPowerExImage(JObject item, DirectoryInfo directoryInfo) {
            USSavedImage returnImage = null;
            try {
                EVRELIOPowerExImage evrelioPowerExImage = new EVRELIOPowerExImage();
                // OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIOPowerExImage builds the
                // image, so its fields follow that parser's key set rather than
                // CreateUSPowerExImage's; any exception it lets out reaches the catch below.
                evrelioPowerExImage = OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIOPowerExImage(item, directoryInfo);
                int previewImageHeight = 0;
                int previewImageWidth = 0;
                if (item.ContainsKey("previewimageheight")) {
                    previewImageHeight = int.Parse(item["previewimageheight"].ToString());
                }
                if (item.ContainsKey("previewimagewidth")) {
                    previewImageWidth = int.Parse(item["previewimagewidth"].ToString());
                }
                string previewImageIndex = "";
                if (item.ContainsKey("previewimageindex")) {
                    previewImageIndex = item["previewimageindex"].ToString();
                }
                BitmapSource previewImage = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewImageIndex);

                // From here on the method matches CreateUSSavedImage_USPowerExImage, so a change
                // to the preview, DSC or measure handling has to be made in both.
                USDSC.USDSCor dsc = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, evrelioPowerExImage);
                USMarkGroup usmg = new USMarkGroup();
                usmg = GenerateUSMarkGroup((JObject)item["usmeasures"], dsc, evrelioPowerExImage);
                returnImage = new USSavedImage(evrelioPowerExImage, usmg, previewImage);
                return returnImage;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
                return returnImage;
            }
        }


        /// <summary>
        /// 内部封装方法:生成 USPowerImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static EVRELIOPowerImage CreateUSPowerImage(JObject item, DirectoryInfo directoryInfo) {
            // Created before the try block so the return after the catch can hand back whatever
            // was filled before a failure.
            EVRELIOPowerImage evrelioPowerImage = new EVRELIOPowerImage();
            try {
                LoadUSRawImageData(item, evrelioPowerImage);
                LoadUSEnhanceImageData(item, evrelioPowerImage);
                if (item.ContainsKey("imagetype")) {
                    item["imagetype"].ToString();
                }


                // Plain power images use EVRELIORawPower, which reads a different key set from the
                // ex form: colordata fills powerData, and prf, wfindex and f0 are not read.
                evrelioPowerImage.rawPower = new EVRELIORawPower();
                if (item.ContainsKey("rawcolor")) {

                    // colordata is decoded from Base64 into powerData; malformed text throws
                    // FormatException, which the catch below reports before the partly filled
                    // image is returned.
                    if (((JObject)item["rawcolor"]).ContainsKey("colordata")) {
                        byte[] binaryValueList = Convert.FromBase64String(item["rawcolor"]["colordata"].ToString());
                        evrelioPowerImage.rawPower.powerData = (binaryValueList);
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart")) {
                        evrelioPowerImage.rawPower.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend")) {
                        evrelioPowerImage.rawPower.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree")) {
                        evrelioPowerImage.rawPower.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain")) {
                        evrelioPowerImage.rawPower.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos")) {
                        evrelioPowerImage.rawPower.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }
                    // interpolatecolordata may sit inside rawcolor or at the top level of the
                    // entry. The top-level check runs second, so when both exist the top-level
                    // bytes overwrite the nested ones. The top-level key is read only when
                    // rawcolor exists, because the check is nested inside the rawcolor block.
                    if (((JObject)item["rawcolor"]).ContainsKey("interpolatecolordata")) {
                        byte[] binaryValueList = Convert.FromBase64String(item["rawcolor"]["interpolatecolordata"].ToString());
                        evrelioPowerImage.rawPower.interpolatedPowerData = (binaryValueList);
                    }
                    if (item.ContainsKey("interpolatecolordata")) {
                        byte[] binaryValueList = Convert.FromBase64String(item["interpolatecolordata"].ToString());
                        evrelioPowerImage.rawPower.interpolatedPowerData = (binaryValueList);
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("linestart")) {
                        evrelioPowerImage.rawPower.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("lineend")) {
                        evrelioPowerImage.rawPower.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }


                }

                return evrelioPowerImage;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return evrelioPowerImage;

        }


        /// <summary>
        /// 内部封装方法:生成 USSavedImage_USPowerImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static USSavedImage CreateUSSavedImage_USPowerImage(JObject item, DirectoryInfo directoryInfo) {
            USSavedImage returnImage = null;
            try {
                EVRELIOPowerImage evrelioPowerImage = new EVRELIOPowerImage();
                // CreateUSPowerImage catches its own errors, so a bad rawcolor field gives a
                // partly filled image here instead of a null result.
                evrelioPowerImage = CreateUSPowerImage(item, directoryInfo);
                int previewImageHeight = 0;
                int previewImageWidth = 0;
                if (item.ContainsKey("previewimageheight")) {
                    previewImageHeight = int.Parse(item["previewimageheight"].ToString());
                }
                if (item.ContainsKey("previewimagewidth")) {
                    previewImageWidth = int.Parse(item["previewimagewidth"].ToString());
                }
                string previewImageIndex = "";
                if (item.ContainsKey("previewimageindex")) {
                    previewImageIndex = item["previewimageindex"].ToString();
                }
                BitmapSource previewImage = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewImageIndex);

                // Plain power images also use the GENERAL_VIEWER_DSCOR key, the same as the
                // power-ex and color builders.
                USDSC.USDSCor dsc = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, evrelioPowerImage);
                USMarkGroup usmg = new USMarkGroup();
                usmg = GenerateUSMarkGroup((JObject)item["usmeasures"], dsc, evrelioPowerImage);
                returnImage = new USSavedImage(evrelioPowerImage, usmg, previewImage);
                return returnImage;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
                return returnImage;
            }
        }


        /// <summary>
        /// 内部封装方法:生成 Old_USSavedImage_USPowerImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static USSavedImage CreateOld_USSavedImage_USPowerImage(JObject item, DirectoryInfo directoryInfo) {
            USSavedImage returnImage = null;
            try {
                EVRELIOPowerImage evrelioPowerImage = new EVRELIOPowerImage();
                // OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIOPowerImage builds the image.
                // The rest matches CreateUSSavedImage_USPowerImage, so preview, DSC and measure
                // changes belong in both methods.
                evrelioPowerImage = OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIOPowerImage(item, directoryInfo);
                int previewImageHeight = 0;
                int previewImageWidth = 0;
                if (item.ContainsKey("previewimageheight")) {
                    previewImageHeight = int.Parse(item["previewimageheight"].ToString());
                }
                if (item.ContainsKey("previewimagewidth")) {
                    previewImageWidth = int.Parse(item["previewimagewidth"].ToString());
                }
                string previewImageIndex = "";
                if (item.ContainsKey("previewimageindex")) {
                    previewImageIndex = item["previewimageindex"].ToString();
                }
                BitmapSource previewImage = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewImageIndex);

                USDSC.USDSCor dsc = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, evrelioPowerImage);
                USMarkGroup usmg = new USMarkGroup();
                usmg = GenerateUSMarkGroup((JObject)item["usmeasures"], dsc, evrelioPowerImage);
                returnImage = new USSavedImage(evrelioPowerImage, usmg, previewImage);
                return returnImage;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
                return returnImage;
            }
        }


        /// <summary>
        /// 内部封装方法:生成 USSavedImage_USPWExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static USSavedImage CreateUSSavedImage_USPWExImage(JObject item, DirectoryInfo directoryInfo) {
            USSavedImage returnImage = null;
            try {
                SUSPWExImage evrelioPWExImage = new SUSPWExImage();
                // CreateUSPWExImage has no try block, so a parse or Base64 error inside it reaches
                // this method's catch and produces a null result, unlike the power builders.
                evrelioPWExImage = CreateUSPWExImage(item, directoryInfo);
                int previewImageHeight = 0;
                int previewImageWidth = 0;
                if (item.ContainsKey("previewimageheight")) {
                    previewImageHeight = int.Parse(item["previewimageheight"].ToString());
                }
                if (item.ContainsKey("previewimagewidth")) {
                    previewImageWidth = int.Parse(item["previewimagewidth"].ToString());
                }
                string previewImageIndex = "";
                if (item.ContainsKey("previewimageindex")) {
                    previewImageIndex = item["previewimageindex"].ToString();
                }
                BitmapSource previewImage = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewImageIndex);

                // PW-ex images look up their DSC under BM_DSCOR, unlike the color and power
                // builders, which use GENERAL_VIEWER_DSCOR.
                USDSC.USDSCor dsc = GetDSC(NKDscKeys.BM_DSCOR, evrelioPWExImage);
                USMarkGroup usmg = new USMarkGroup();
                usmg = GenerateUSMarkGroup((JObject)item["usmeasures"], dsc, evrelioPWExImage);
                returnImage = new USSavedImage(evrelioPWExImage, usmg, previewImage);
                return returnImage;
            } catch (Exception ex) {
                // The text shown here also covers failures raised inside CreateUSPWExImage,
                // because that parser does not catch its own errors.
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
                return returnImage;
            }
        }


        /// <summary>
        /// 内部封装方法:生成 Old_USSavedImage_USPWExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static USSavedImage CreateOld_USSavedImage_USPWExImage(JObject item, DirectoryInfo directoryInfo) {
            USSavedImage returnImage = null;
            try {
                SUSPWExImage evrelioPWExImage = new SUSPWExImage();
                // OldReportLoader.OldLoadImagesFromLocal.CreateSUSPWExImage builds the image; the
                // DSC key stays BM_DSCOR, as in the builder that uses this class's parser.
                evrelioPWExImage = OldReportLoader.OldLoadImagesFromLocal.CreateSUSPWExImage(item, directoryInfo);
                int previewImageHeight = 0;
                int previewImageWidth = 0;
                if (item.ContainsKey("previewimageheight")) {
                    previewImageHeight = int.Parse(item["previewimageheight"].ToString());
                }
                if (item.ContainsKey("previewimagewidth")) {
                    previewImageWidth = int.Parse(item["previewimagewidth"].ToString());
                }
                string previewImageIndex = "";
                if (item.ContainsKey("previewimageindex")) {
                    previewImageIndex = item["previewimageindex"].ToString();
                }
                BitmapSource previewImage = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewImageIndex);

                USDSC.USDSCor dsc = GetDSC(NKDscKeys.BM_DSCOR, evrelioPWExImage);
                USMarkGroup usmg = new USMarkGroup();
                usmg = GenerateUSMarkGroup((JObject)item["usmeasures"], dsc, evrelioPWExImage);
                returnImage = new USSavedImage(evrelioPWExImage, usmg, previewImage);
                return returnImage;
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
                return returnImage;
            }
        }

        /// <summary>
        /// 内部封装方法:生成 USPWExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static SUSPWExImage CreateUSPWExImage(JObject item, DirectoryInfo directoryInfo) {
            // No exception handling of its own: any error reaches the caller, and in
            // CreateUSSavedImage_USPWExImage it becomes a null result.
            SUSPWExImage evrelioPWExImage = new SUSPWExImage();
            LoadUSRawImageData(item, evrelioPWExImage);
            LoadUSEnhanceImageData(item, evrelioPWExImage);
            if (item.ContainsKey("imagetype")) {
                item["imagetype"].ToString();
            }

            // baselineindex sits at the top level of the entry, not inside rawpw, so it is read
            // even when rawpw is missing.
            if (item.ContainsKey("baselineindex")) {
                evrelioPWExImage.BaseLineIndex = int.Parse(item["baselineindex"].ToString());
            }
            // rawPW gets a fresh EVRELIORawExPw before the rawpw check, so it is non-null whenever
            // parsing completes; a missing key leaves that field at the constructor's value.
            evrelioPWExImage.rawPW = new EVRELIORawExPw();
            if (item.ContainsKey("rawpw")) {
                if (((JObject)item["rawpw"]).ContainsKey("pwdata")) {
                    // pwdata, pwaudiodata and pwwavedata are Base64 byte blocks, and f0 is parsed
                    // as a double; every other rawpw key goes through int.Parse.
                    byte[] binaryValueList = Convert.FromBase64String(item["rawpw"]["pwdata"].ToString());
                    evrelioPWExImage.rawPW.pwData = (binaryValueList);
                }
                if (((JObject)item["rawpw"]).ContainsKey("steerdegree")) {
                    evrelioPWExImage.rawPW.steerDegree = int.Parse(item["rawpw"]["steerdegree"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("linepos")) {
                    evrelioPWExImage.rawPW.linePos = int.Parse(item["rawpw"]["linepos"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("samplestart")) {
                    evrelioPWExImage.rawPW.sampleStart = int.Parse(item["rawpw"]["samplestart"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("sampleend")) {
                    evrelioPWExImage.rawPW.sampleEnd = int.Parse(item["rawpw"]["sampleend"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("samplevolume")) {
                    evrelioPWExImage.rawPW.sampleVolume = int.Parse(item["rawpw"]["samplevolume"].ToString());
                }
                // angle is read as an integer, so a JSON value such as 60 parses, while 60.5
                // throws FormatException.
                if (((JObject)item["rawpw"]).ContainsKey("angle")) {
                    evrelioPWExImage.rawPW.angle = int.Parse(item["rawpw"]["angle"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("volumeinmm")) {
                    // The key volumeinmm goes to VolumeInMM through int.Parse, so a fractional
                    // millimetre value such as 1.5 throws FormatException rather than being
                    // rounded.
                    evrelioPWExImage.rawPW.VolumeInMM = int.Parse(item["rawpw"]["volumeinmm"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("gain")) {
                    evrelioPWExImage.rawPW.gain = int.Parse(item["rawpw"]["gain"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("focuspos")) {
                    evrelioPWExImage.rawPW.focusPos = int.Parse(item["rawpw"]["focuspos"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("prf")) {
                    evrelioPWExImage.rawPW.PRF = int.Parse(item["rawpw"]["prf"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("audiosamplerate")) {
                    // audiosamplerate is stored next to the Base64 pwaudiodata read just below;
                    // the two keys are independent, and either one may be absent.
                    evrelioPWExImage.rawPW.audioSampleRate = int.Parse(item["rawpw"]["audiosamplerate"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwaudiodata")) {
                    byte[] binaryValueList = Convert.FromBase64String(item["rawpw"]["pwaudiodata"].ToString());
                    evrelioPWExImage.rawPW.pwAudioData = (binaryValueList);
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwwavedata")) {
                    byte[] binaryValueList = Convert.FromBase64String(item["rawpw"]["pwwavedata"].ToString());
                    evrelioPWExImage.rawPW.pwWaveData = (binaryValueList);
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwlinecount")) {
                    evrelioPWExImage.rawPW.pwLineCount = int.Parse(item["rawpw"]["pwlinecount"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwlinelength")) {
                    evrelioPWExImage.rawPW.pwLineLength = int.Parse(item["rawpw"]["pwlinelength"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("waveprf")) {
                    // waveprf fills wavePRF, a field separate from the PRF set by the prf key
                    // above.
                    evrelioPWExImage.rawPW.wavePRF = int.Parse(item["rawpw"]["waveprf"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("f0")) {
                    // double.Parse reads the token text using the current culture's number format.
                    evrelioPWExImage.rawPW.f0 = double.Parse(item["rawpw"]["f0"].ToString());
                }



            }
            return evrelioPWExImage;
        }


        /// <summary>
        /// 内部封装方法:生成 USColorExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        static EVRELIOColorExImage CreateUSColorExImage(JObject item, DirectoryInfo directoryInfo) {
            // Reads the same rawcolor keys as CreateUSPowerExImage, but with proceedcolordata and
            // rawcolordata in place of the power data keys. It has no try block, so parse errors
            // reach the caller.
            EVRELIOColorExImage evrelioColorExImage = new EVRELIOColorExImage();
            LoadUSRawImageData(item, evrelioColorExImage);
            LoadUSEnhanceImageData(item, evrelioColorExImage);

            // RawColor gets a fresh object before the check, so it is non-null on return even when
            // the entry has no rawcolor key.
            evrelioColorExImage.RawColor = new EVRELIORawExColor();
            if (item.ContainsKey("rawcolor")) {

                if (((JObject)item["rawcolor"]).ContainsKey("prf")) {
                    evrelioColorExImage.RawColor.PRF = int.Parse(item["rawcolor"]["prf"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("wfindex")) {
                    evrelioColorExImage.RawColor.WFIndex = int.Parse(item["rawcolor"]["wfindex"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("f0")) {
                    evrelioColorExImage.RawColor.F0 = double.Parse(item["rawcolor"]["f0"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("focuspos")) {
                    evrelioColorExImage.RawColor.FocusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("colorgain")) {
                    evrelioColorExImage.RawColor.Gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("lineend")) {
                    evrelioColorExImage.RawColor.LineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("linestart")) {
                    evrelioColorExImage.RawColor.LineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("proceedcolordata")) {
                    byte[] binaryValueList = Convert.FromBase64String(item["rawcolor"]["proceedcolordata"].ToString());
                    // ProcedColorData is an sbyte array, so the decoded bytes are copied bit for
                    // bit into signed form: 200 becomes -56, 255 becomes -1, and 0 to 127 stay the
                    // same. Buffer.BlockCopy counts in bytes, which equals the element count here
                    // because both types are one byte wide.
                    sbyte[] signedByteArray = new sbyte[binaryValueList.Length];
                    System.Buffer.BlockCopy(binaryValueList, 0, signedByteArray, 0, binaryValueList.Length);
                    evrelioColorExImage.RawColor.ProcedColorData = signedByteArray;
                }

                if (((JObject)item["rawcolor"]).ContainsKey("rawcolordata")) {
                    // rawcolordata stays as unsigned bytes, unlike the processed color data above,
                    // which is converted to signed form.
                    byte[] binaryValueList = Convert.FromBase64String(item["rawcolor"]["rawcolordata"].ToString());
                    evrelioColorExImage.RawColor.RawColorData = (binaryValueList);
                }

                if (((JObject)item["rawcolor"]).ContainsKey("sampleend")) {
                    evrelioColorExImage.RawColor.SampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("samplestart")) {
                    evrelioColorExImage.RawColor.SampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("steerdegree")) {
                    evrelioColorExImage.RawColor.SteerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                }
            }


            return evrelioColorExImage;

        }


        #endregion
    }
}
