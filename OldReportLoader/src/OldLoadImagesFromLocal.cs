/*
 * Builds image objects from JSON entries. Each Create method reads optional keys from a JObject,
 * decodes base64 payloads, attaches a probe through MakeProbe, and then returns one of two things:
 * the kit-level image (USRawImage and its subtypes), or the TorriLin.OldUSKit image made from it
 * by OldManager.ConvertUS2EVRELIO or the local Copy methods. Two dispatchers pick a builder from
 * an image-type string, and the BB and BCD builders re-parse nested JSON for their sub-images.
 * MakeProbe creates the probe by reflection through CreateProbe and GenerateProbeSSID. Most
 * builders catch every exception, show and log it, and return a partial or empty image. The
 * ColorEx and PWEx builders have no try block, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OldUSKit;
using OldUSKit.OldUSKit;
using System.IO;
using Newtonsoft.Json.Linq;
using OldUSKit.USImages;
using System.Windows.Threading;
using System.Windows;

namespace OldReportLoader
{
    /// <summary>
    /// Has only static members and keeps no state of its own. Every method works on the JObject and
    /// image objects passed in, so the only order between calls is where one builder calls another
    /// or a Copy method.
    /// </summary>
    public class OldLoadImagesFromLocal
    {
        /// <summary>
        /// Evaluated on every access, so each use calls GetInstance(null) again and this class
        /// keeps no reference. It supplies ConvertUS2EVRELIO and
        /// CopyUSRawImageParam2EVRELIORawImage, which turn the kit images built here into the
        /// TorriLin.OldUSKit types.
        /// </summary>
        static TorriLin.OldManager.OldManager OldManager => TorriLin.OldManager.OldManager.GetInstance(null);
        /// <summary>
        /// 根据Json创建SUSEnhanceImage图像对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static TorriLin.OldUSKit.EVRELIOEnhanceImage CreateEVRELIOEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Fills a USEnhanceImage from the JSON and converts it with ConvertUS2EVRELIO. The
            // keys read are imagedata (required), time, the probe keys through MakeProbe, zoom,
            // enhance, gain, focuspos, dynamic and harmonic. The evrelioEnhanceImage created here
            // is returned only when something throws, so a caller gets an empty object rather than
            // null. The cast at the end requires the conversion to yield an EVRELIOEnhanceImage
            // for this input.
            USEnhanceImage enhanceImage = new USEnhanceImage();
            TorriLin.OldUSKit.EVRELIOEnhanceImage evrelioEnhanceImage = new TorriLin.OldUSKit.EVRELIOEnhanceImage();
            try
            {
                // JObject's indexer yields null for a missing key, so an item without "imagedata"
                // fails here with a NullReferenceException and the method returns the empty image
                // after the catch. A JSON string value gives its text without the surrounding
                // quotes.
                string imagedataStr = item["imagedata"].ToString();

                // Text that is not valid base64 (a bad length or stray characters) makes the
                // decoder throw FormatException. The method then ends before any other field is
                // read.
                byte[] rawByte = base64ToBitmap(imagedataStr);

                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    // TryParse leaves timeCap at DateTime's default when the text is unreadable.
                    // The DateTime.Parse on the same key further down then throws, so an
                    // unreadable "time" ends in the catch and no default timestamp is kept.
                    DateTime.TryParse(item["time"].ToString(), out enhanceImage.timeCap);
                }
                // MakeProbe runs before the numeric settings. A probe whose construction throws,
                // an object that is not a USProbe, or a non-integer "transducerindex" therefore
                // ends the item before zoom, gain and the rest are read.
                MakeProbe(item, enhanceImage);
                // Key lookups are case-sensitive, so "Zoom" or "ZOOM" would not match and the
                // field keeps the value the image's constructor gave it.
                if (item.ContainsKey("zoom"))
                {
                    // int.Parse works on the token's text. A JSON integer 3 becomes "3" and
                    // parses; a fractional 3.5 or a word throws FormatException and leaves every
                    // later field unset.
                    enhanceImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    enhanceImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    enhanceImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    // The top-level "focuspos" sets the image's own focusPos. Builders that read a
                    // "rawcolor" or "rawpw" block take a separate focuspos key from inside that
                    // block for the block's field.
                    enhanceImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    enhanceImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    // A JSON true is rendered as "True", which bool.Parse accepts in any letter
                    // case. Values such as 1 or "yes" throw.
                    enhanceImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }

                if (item.ContainsKey("time"))
                {
                    enhanceImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                // rawData is assigned only after every optional key has parsed, so any earlier
                // failure leaves the image data off the object.
                enhanceImage.rawData = rawByte;

                return (TorriLin.OldUSKit.EVRELIOEnhanceImage)OldManager.ConvertUS2EVRELIO(enhanceImage);
            }
            catch (Exception ex)
            {
                // MessageBox.Show is modal, so the log entry is written only after the user
                // dismisses the dialog. A batch of bad items therefore shows one dialog per
                // failure.
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            // Reached only from the catch, because the try returns the converted image on success.
            return evrelioEnhanceImage;
        }

        private static USEnhanceImage CreateUSEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Kit-level twin of CreateEVRELIOEnhanceImage, with the same keys in the same order
            // and no conversion. CreateUSRawImageByJson reaches it for the "USEnhanceImage" type.
            USEnhanceImage enhanceImage = new USEnhanceImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    
                    DateTime.TryParse(item["time"].ToString(), out enhanceImage.timeCap);
                }
                MakeProbe(item, enhanceImage);
                if (item.ContainsKey("zoom"))
                {
                    enhanceImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    enhanceImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    enhanceImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    enhanceImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    enhanceImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    enhanceImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }

                if (item.ContainsKey("time"))
                {
                    enhanceImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                enhanceImage.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    string previewImagedataStr = item["previewimage"].ToString();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            // Success and failure both end here, so the caller gets the same object either way and
            // can tell them apart only by which fields are set.
            return enhanceImage;
        }
        private static USEnhanceImage CreateUSSavedImage_USEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            USEnhanceImage enhanceImage = new USEnhanceImage();
            try
            {
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }
                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return enhanceImage;
        }

        private static USRawImage CreateUSRawImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Raw-image variant that reads only imagedata, time, the probe keys, zoom and gain.
            // CreateUSRawImageByJson reaches it for "USRawImage".
            USRawImage rawImage = new USRawImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
                
                if (item.ContainsKey("time"))
                {
                    
                    DateTime.TryParse(item["time"].ToString(), out rawImage.timeCap);
                }
                MakeProbe(item, rawImage);
                if (item.ContainsKey("zoom"))
                {
                    rawImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    rawImage.gain = int.Parse(item["gain"].ToString());
                }

                if (item.ContainsKey("time"))
                {
                    rawImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                rawImage.rawData = rawByte;

                // The object is returned from inside the try on success and from the end on
                // failure; on failure it keeps whatever was set before the exception.
                return rawImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return rawImage;
        }


        /// <summary>
        /// 根据Json创建SUSRawImage对象的函数
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static TorriLin.OldUSKit.EVRELIORawImage CreateEVRELIORawImage(JObject item,DirectoryInfo directoryInfo)
        {
            // Builds a USRawImage the same way as CreateUSRawImage, then returns the result of
            // ConvertUS2EVRELIO. The EVRELIORawImage return type accepts that result without a
            // cast.
            OldUSKit.OldUSKit.USRawImage rawImage = new OldUSKit.OldUSKit.USRawImage(); 
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath=string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
               
                if (item.ContainsKey("time"))
                {
                    
                    DateTime.TryParse(item["time"].ToString(), out rawImage.timeCap);
                }
                MakeProbe(item, rawImage);
                if (item.ContainsKey("zoom"))
                {
                    rawImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    rawImage.gain = int.Parse(item["gain"].ToString());
                }

                if (item.ContainsKey("time"))
                {
                    rawImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                rawImage.rawData = rawByte;
                OldManager.ConvertUS2EVRELIO(rawImage);
                return OldManager.ConvertUS2EVRELIO(rawImage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }


            // A fresh EVRELIORawImage rather than a converted partial image, so none of the fields
            // parsed before the failure reach the caller.
            return new TorriLin.OldUSKit.EVRELIORawImage();
        }




        private static USRawImage CreateUSSavedImage_USRawImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Reads the same fields as CreateUSRawImage into rawImage and then goes on to the
            // preview keys. A failure in that later part still returns rawImage with everything
            // set so far, because the catch falls through to the final return.
            USRawImage rawImage = new USRawImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    
                    DateTime.TryParse(item["time"].ToString(), out rawImage.timeCap);
                }
                string imagepath = string.Empty;
                MakeProbe(item, rawImage);
                if (item.ContainsKey("zoom"))
                {
                    rawImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    rawImage.gain = int.Parse(item["gain"].ToString());
                }

                if (item.ContainsKey("time"))
                {
                    rawImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                rawImage.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();

                }
                // A "previewimage" that is present but malformed throws FormatException here,
                // after rawData has already been stored on rawImage.
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }
                return rawImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return rawImage;
        }

        private static USBMEnhanceImage CreateUSBMEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USBMEnhanceImage in three stages: the enhance settings as in
            // CreateUSEnhanceImage, then the short override keys, then the sample lines under
            // "rawbm". CreateUSRawImageByJson uses it for "USBMEnhanceImage". On failure the catch
            // returns bmEnhance as far as it got, including any sample lines already added.
            USBMEnhanceImage bmEnhance = new USBMEnhanceImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    
                    DateTime.TryParse(item["time"].ToString(), out bmEnhance.timeCap);
                }
                string imagepath = string.Empty;
                MakeProbe(item, bmEnhance);
                if (item.ContainsKey("zoom"))
                {
                    bmEnhance.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    bmEnhance.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    bmEnhance.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    bmEnhance.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    bmEnhance.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    bmEnhance.harmonic = bool.Parse(item["harmonic"].ToString());
                }

                if (item.ContainsKey("time"))
                {
                    bmEnhance.timeCap = DateTime.Parse(item["time"].ToString());
                }
                // The short keys are read after the long ones and overwrite them: DP sets zoom, GN
                // gain, DR dynamicRange, HMC harmonic, FP focusPos and ENH enhanceLevel. For
                // example, an item with "zoom": 3 and "DP": 5 ends with zoom 5.
                if (item.ContainsKey("DP"))
                {
                    bmEnhance.zoom = int.Parse(item["DP"].ToString());
                }
                if (item.ContainsKey("GN"))
                {
                    bmEnhance.gain = int.Parse(item["GN"].ToString());
                }
                if (item.ContainsKey("DR"))
                {
                    bmEnhance.dynamicRange = int.Parse(item["DR"].ToString());
                }
                if (item.ContainsKey("HMC"))
                {
                    bmEnhance.harmonic = bool.Parse(item["HMC"].ToString());
                }

                if (item.ContainsKey("FP"))
                {
                    bmEnhance.focusPos = int.Parse(item["FP"].ToString());
                }
                // FP
                if (item.ContainsKey("ENH"))
                {
                    bmEnhance.enhanceLevel = int.Parse(item["ENH"].ToString());
                } //ENH
                // rawData is stored before the preview decode and the rawbm lines, so a failure in
                // those later steps still leaves the image data on the returned object.
                bmEnhance.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();

                }
                // A malformed "previewimage" throws here. The catch then returns the image without
                // any rawbm sample lines, since they are parsed later.
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                // Set before the "rawbm" check, so an item without that key gets an empty line
                // list instead of a null rawBM.
                bmEnhance.rawBM = new USRawBM();
                if (item.ContainsKey("rawbm"))
                {
                    // The cast requires "rawbm" to be a JSON object. An array or string there
                    // throws InvalidCastException, which the outer catch handles.
                    if (((JObject)item["rawbm"]).ContainsKey("bmRawLines"))
                    {
                        // Each element needs timeCap, sampleline and sampleData. A missing one
                        // makes its indexer return null and the following call throws, which ends
                        // the loop and keeps the lines added so far.
                        foreach (JToken jtoken in item["rawbm"]["bmRawLines"])
                        {
                            // The Parent of the timeCap value is its JProperty, whose ToString
                            // renders the pair as "timeCap": "value" with quotes included. That is
                            // why the value text taken below starts with a quote character.
                            string timecap = jtoken["timeCap"].Parent.ToString();
                            string sampleline = jtoken["sampleline"].ToString();
                            string sampledata = jtoken["sampleData"].ToString();

                            // Splitting on ": " separates the property name from the value: the
                            // pieces are "\"timeCap\"" and "\"YYYY-MM-DDTHH:MM:SS.fffffff\"", and
                            // index 1 is the quoted timestamp. A value that itself contained ": "
                            // would be cut at that point.
                            string dateStr = timecap.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries)[1];

                            DateTime dt = new DateTime();
                            bool istime = false;
                            try
                            {
                                // TryParse needs the quotes stripped. On failure dt is left at
                                // DateTime's default value and the parsed fields below are used.
                                istime = DateTime.TryParse(dateStr.Replace("\"", ""), out dt);

                            }
                            catch (Exception ex)
                            {

                            }




                            // Offsets assume a quoted "YYYY-MM-DDTHH:MM:SS.fff..." layout: the
                            // quote is at 0, the year at 1..4, the month at 6..7, the day at
                            // 9..10, the hour at 12..13, the minute at 15..16, the second at
                            // 18..19, and the fraction from 21. Each Substring/int.Parse pair acts
                            // as a format check and as the fallback. A shorter or non-digit value
                            // throws and drops into the outer catch. When TryParse succeeded the
                            // parsed number is replaced by the matching dt component.
                            string datePart = dateStr.Substring(1, 4);
                            int numberLenth = dateStr.Length;
                            int year = int.Parse(datePart);
                            year = istime ? dt.Year : year;


                            datePart = dateStr.Substring(6, 2);
                            int monthpara = int.Parse(datePart);
                            monthpara = istime ? dt.Month : monthpara;

                            datePart = dateStr.Substring(9, 2);
                            int daypara = int.Parse(datePart);
                            daypara = istime ? dt.Day : daypara;

                            datePart = dateStr.Substring(12, 2);
                            int Hourpara = int.Parse(datePart);
                            Hourpara = istime ? dt.Hour : Hourpara;

                            datePart = dateStr.Substring(15, 2);
                            int Minutepara = int.Parse(datePart);
                            Minutepara = istime ? dt.Minute : Minutepara;

                            datePart = dateStr.Substring(18, 2);
                            int secondpara = int.Parse(datePart);
                            secondpara = istime ? dt.Second : secondpara;

                            // A quoted value with seven fractional digits is 29 characters long,
                            // so restofLen is 8 and the slice holds the digits plus the closing
                            // quote. A text of exactly 20 characters passes the slices above but
                            // makes restofLen -1, and Substring then throws
                            // ArgumentOutOfRangeException.
                            int restofLen = numberLenth - 21;
                            datePart = dateStr.Substring(21, restofLen);
                            int Millsecond = 0;
                            int subLen = datePart.Length;
                            int multiTimes = 1;
                            for (int i = 0; i < subLen; i++)
                            {
                                try
                                {
                                    Millsecond = int.Parse(datePart);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    datePart = datePart.Remove(datePart.Length - 1);
                                    multiTimes *= 10;
                                }
                            }
                            Millsecond *= multiTimes;
                            Millsecond = dt.Millisecond;

                            // A timeCap that TryParse rejected keeps the parsed date and time,
                            // with milliseconds 0.
                            DateTime timecapOut = new System.DateTime(year, monthpara, daypara, Hourpara, Minutepara, secondpara, Millsecond);
                            // sampleData must be valid base64 and sampleline an integer string. If
                            // either fails, the exception is thrown after timecapOut is built and
                            // this line is not added.
                            byte[] bmRawData = System.Convert.FromBase64String(sampledata);
                            // Lines are appended in the order they appear in bmRawLines. Nothing
                            // sorts them by timeCap or checks for a repeated sampleline.
                            bmEnhance.rawBM.bmRawLines.Add(new USRawBMSample(bmRawData, int.Parse(sampleline), timecapOut));

                        }
                    }


                }


            }
            catch (Exception ex)
            {
                // The catch covers every line of the item. A single bad sample line therefore
                // stops the loop, shows the error, and returns the image with rawData and the
                // earlier lines in place.
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            // The same object is returned on success and on failure.
            return bmEnhance;
        }

        /// <summary>
        /// 根据Json创建SUSBMEnhanceImage的函数
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static TorriLin.OldUSKit.SUSBMEnhanceImage CreateSUSBMEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Parses exactly like CreateUSBMEnhanceImage, but the conversion into
            // SUSBMEnhanceImage runs after the try/catch. It therefore runs even when parsing
            // failed, and exceptions thrown during the conversion are not caught in this method.
            USBMEnhanceImage bmEnhance = new USBMEnhanceImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {

                    DateTime.TryParse(item["time"].ToString(), out bmEnhance.timeCap);
                }
                string imagepath = string.Empty;
                MakeProbe(item, bmEnhance);
                if (item.ContainsKey("zoom"))
                {
                    bmEnhance.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    bmEnhance.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    bmEnhance.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    bmEnhance.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    bmEnhance.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    bmEnhance.harmonic = bool.Parse(item["harmonic"].ToString());
                }

                if (item.ContainsKey("time"))
                {
                    bmEnhance.timeCap = DateTime.Parse(item["time"].ToString());
                }
                if (item.ContainsKey("DP"))
                {
                    bmEnhance.zoom = int.Parse(item["DP"].ToString());
                }
                if (item.ContainsKey("GN"))
                {
                    bmEnhance.gain = int.Parse(item["GN"].ToString());
                }
                if (item.ContainsKey("DR"))
                {
                    bmEnhance.dynamicRange = int.Parse(item["DR"].ToString());
                }
                if (item.ContainsKey("HMC"))
                {
                    bmEnhance.harmonic = bool.Parse(item["HMC"].ToString());
                }

                if (item.ContainsKey("FP"))
                {
                    bmEnhance.focusPos = int.Parse(item["FP"].ToString());
                }
                // FP
                if (item.ContainsKey("ENH"))
                {
                    bmEnhance.enhanceLevel = int.Parse(item["ENH"].ToString());
                } //ENH
                bmEnhance.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();

                }
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                bmEnhance.rawBM = new USRawBM();
                if (item.ContainsKey("rawbm"))
                {
                    if (((JObject)item["rawbm"]).ContainsKey("bmRawLines"))
                    {
                        foreach (JToken jtoken in item["rawbm"]["bmRawLines"])
                        {
                            string timecap = jtoken["timeCap"].Parent.ToString();
                            string sampleline = jtoken["sampleline"].ToString();
                            string sampledata = jtoken["sampleData"].ToString();

                            string dateStr = timecap.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries)[1];

                            DateTime dt = new DateTime();
                            bool istime = false;
                            try
                            {
                                // The quotes must be removed for TryParse to succeed. On failure
                                // dt keeps the default DateTime, and the parsed fields below are
                                // used.
                                istime = DateTime.TryParse(dateStr.Replace("\"", ""), out dt);

                            }
                            catch (Exception ex)
                            {

                            }




                            // The fixed offsets expect a quoted "YYYY-MM-DDTHH:MM:SS.fff..." text,
                            // with the quote at index 0 and the fraction starting at 21. The
                            // int.Parse results are replaced by dt when TryParse succeeded; a
                            // malformed value throws.
                            string datePart = dateStr.Substring(1, 4);
                            int numberLenth = dateStr.Length;
                            int year = int.Parse(datePart);
                            year = istime ? dt.Year : year;


                            datePart = dateStr.Substring(6, 2);
                            int monthpara = int.Parse(datePart);
                            monthpara = istime ? dt.Month : monthpara;

                            datePart = dateStr.Substring(9, 2);
                            int daypara = int.Parse(datePart);
                            daypara = istime ? dt.Day : daypara;

                            datePart = dateStr.Substring(12, 2);
                            int Hourpara = int.Parse(datePart);
                            Hourpara = istime ? dt.Hour : Hourpara;

                            datePart = dateStr.Substring(15, 2);
                            int Minutepara = int.Parse(datePart);
                            Minutepara = istime ? dt.Minute : Minutepara;

                            datePart = dateStr.Substring(18, 2);
                            int secondpara = int.Parse(datePart);
                            secondpara = istime ? dt.Second : secondpara;

                            int restofLen = numberLenth - 21;
                            datePart = dateStr.Substring(21, restofLen);
                            int Millsecond = 0;
                            int subLen = datePart.Length;
                            int multiTimes = 1;
                            for (int i = 0; i < subLen; i++)
                            {
                                try
                                {
                                    Millsecond = int.Parse(datePart);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    datePart = datePart.Remove(datePart.Length - 1);
                                    multiTimes *= 10;
                                }
                            }
                            Millsecond *= multiTimes;
                            Millsecond = dt.Millisecond;

                            // An unparsable timeCap that still passed the substring checks keeps
                            // the parsed date and time, with milliseconds 0.
                            DateTime timecapOut = new System.DateTime(year, monthpara, daypara, Hourpara, Minutepara, secondpara, Millsecond);
                            byte[] bmRawData = System.Convert.FromBase64String(sampledata);
                            bmEnhance.rawBM.bmRawLines.Add(new USRawBMSample(bmRawData, int.Parse(sampleline), timecapOut));

                        }
                    }


                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            // Built unconditionally after the catch, so a parse failure still yields a
            // SUSBMEnhanceImage filled from the partly built bmEnhance.
            TorriLin.OldUSKit.SUSBMEnhanceImage evrelioBMEnhanceImage = new TorriLin.OldUSKit.SUSBMEnhanceImage();

            USRawImage enhanceImage = bmEnhance;
            if (enhanceImage != null)
            {
                // The implicit conversion shows that SUSBMEnhanceImage can be used as an
                // EVRELIORawImage. The manager copies the raw-image fields first.
                TorriLin.OldUSKit.EVRELIORawImage evrelioEnhanceImage = evrelioBMEnhanceImage;
                if (evrelioEnhanceImage != null)
                {
                    OldManager.CopyUSRawImageParam2EVRELIORawImage(enhanceImage, evrelioEnhanceImage);
                }
            }
            if (bmEnhance != null)
            {
                USBMEnhanceImage theEnhanceImage = bmEnhance;
                if (evrelioBMEnhanceImage != null)
                {
                    // Runs second, so the TimeCap, Gain, Zoom, RawData and other fields it writes
                    // replace whatever the manager's copy set for them. It casts probeCap to
                    // USEnhanceProbe, so a probe of another kind, or a missing probe, throws out
                    // of this method uncaught.
                    CopyUSBMEnhImageParam2SUSBMEnhImage(theEnhanceImage, evrelioBMEnhanceImage);
                }
            }
            // Returned even when parsing failed. CreateSUSBMImage differs here: it returns an
            // empty image in that case.
            return evrelioBMEnhanceImage;
        }


        private static void CopyUSBMEnhImageParam2SUSBMEnhImage(OldUSKit.OldUSKit.USBMEnhanceImage enhanceImage, TorriLin.OldUSKit.SUSBMEnhanceImage evrelioEnhanceImage)
        {
            // Hard cast: probeCap must be a USEnhanceProbe. A null probeCap passes the cast and
            // then fails on the frequency lookup below.
            USEnhanceProbe enhanceProbe = (USEnhanceProbe)enhanceImage.probeCap;
            bool isharmonic = enhanceImage.harmonic;

            evrelioEnhanceImage.Harmonic = enhanceImage.harmonic;
            evrelioEnhanceImage.FocusPos = enhanceImage.FocusList().ToList();

            evrelioEnhanceImage.EnhanceLevel = (int)enhanceImage.enhanceLevel;
            evrelioEnhanceImage.DynamicRange = (int)enhanceImage.dynamicRange;


            // harmonic decides which probe parameter becomes Frequency: harmonicFrequency when
            // true, frequency otherwise.
            if (enhanceImage.harmonic == true)
            {
                evrelioEnhanceImage.Frequency = enhanceProbe.enhanceParameter.harmonicFrequency;
            }
            else
            {
                evrelioEnhanceImage.Frequency = enhanceProbe.enhanceParameter.frequency;
            }


            evrelioEnhanceImage.SSID = enhanceImage.probeCap.probeSSID;
            evrelioEnhanceImage.PaEnable = enhanceImage.probeCap.GetCurrentProbe().buildInPAFunction();


            // TransducerIndex is 0 and PaEnable false unless the probe is a USDTColorExProbe. For
            // such a probe the transducer index is copied, and a current sub-probe that is a
            // USPAColorExProbe supplies the PA flag.
            evrelioEnhanceImage.TransducerIndex = 0;
            evrelioEnhanceImage.PaEnable = false;

            USDTColorExProbe dtProbe = enhanceImage.probeCap as USDTColorExProbe;
            if (dtProbe != null)
            {
                int index = dtProbe.transducerIndex;
                evrelioEnhanceImage.TransducerIndex = dtProbe.transducerIndex;
                USPAColorExProbe paSonoProbe = dtProbe.GetCurrentProbe() as USPAColorExProbe;
                if (paSonoProbe != null)
                {
                    evrelioEnhanceImage.PaEnable = paSonoProbe.getIsPAEnabled();
                }
            }

            evrelioEnhanceImage.RawData = enhanceImage.rawData;
            // MapTable comes from the image's GetMapTableArr. The line and sample counts below
            // come from the probe's imagingParameter, so they reflect the probe MakeProbe created,
            // not any value in the JSON.
            evrelioEnhanceImage.MapTable = enhanceImage.GetMapTableArr();

            evrelioEnhanceImage.TimeCap = enhanceImage.timeCap;
            evrelioEnhanceImage.Gain = enhanceImage.gain;
            evrelioEnhanceImage.NominalDepth = enhanceImage.NominalDepth;
            evrelioEnhanceImage.Zoom = enhanceImage.zoom;

            evrelioEnhanceImage.LineCount = enhanceImage.probeCap.imagingParameter.lineCount;
            evrelioEnhanceImage.SampleCount = enhanceImage.probeCap.imagingParameter.sampleCount;
            TorriLin.OldUSKit.EVRELIOEnhanceImage evrelioEnhanceImage2 = evrelioEnhanceImage;
            if (evrelioEnhanceImage2 != null)
            {
                List<double> focusPos = new List<double>();
                foreach (double item in enhanceImage.FocusList())
                {
                    focusPos.Add(item);
                }
                evrelioEnhanceImage2.FocusPos = focusPos;
            }



            // rawBM is replaced by a new TorriLin.OldUSKit.USRawBM and refilled line by line,
            // keeping the order, sampleline and timeCap of each sample. A null source rawBM leaves
            // the target list empty.
            evrelioEnhanceImage.rawBM = new TorriLin.OldUSKit.USRawBM();
            if (enhanceImage.rawBM != null)
            {
                foreach (var item in enhanceImage.rawBM.bmRawLines)
                {

                    TorriLin.OldUSKit.USRawBMSample bmline = new TorriLin.OldUSKit.USRawBMSample(item.sampleData, item.sampleline, item.timeCap);
                    evrelioEnhanceImage.rawBM.bmRawLines.Add(bmline);
                }
            }
        }

        private static void CopyUSBMImageParam2SUSBMImage(OldUSKit.OldUSKit.USBMImage enhanceImage,  TorriLin.OldUSKit.SUSBMImage evrelioEnhanceImage)
        {
            // Copies the probe, raw-data and rawBM fields as CopyUSBMEnhImageParam2SUSBMEnhImage
            // does, without the harmonic, focus, enhance-level, dynamic-range and frequency
            // fields.
            USGeneralProbe enhanceProbe = (USGeneralProbe)enhanceImage.probeCap;

            // probeCap must be non-null here: the SSID, PA and imagingParameter reads all
            // dereference it, and the exception is not caught in this method.
            evrelioEnhanceImage.SSID = enhanceImage.probeCap.probeSSID;
            evrelioEnhanceImage.PaEnable = enhanceImage.probeCap.GetCurrentProbe().buildInPAFunction();


            // As in the enhance copy, the index stays 0 and PA stays off unless a
            // USDTColorExProbe, and through it a USPAColorExProbe sub-probe, provides other
            // values.
            evrelioEnhanceImage.TransducerIndex = 0;
            evrelioEnhanceImage.PaEnable = false;

            USDTColorExProbe dtProbe = enhanceImage.probeCap as USDTColorExProbe;
            if (dtProbe != null)
            {
                int index = dtProbe.transducerIndex;
                evrelioEnhanceImage.TransducerIndex = dtProbe.transducerIndex;
                USPAColorExProbe paSonoProbe = dtProbe.GetCurrentProbe() as USPAColorExProbe;
                if (paSonoProbe != null)
                {
                    evrelioEnhanceImage.PaEnable = paSonoProbe.getIsPAEnabled();
                }
            }

            evrelioEnhanceImage.RawData = enhanceImage.rawData;
            evrelioEnhanceImage.MapTable = enhanceImage.GetMapTableArr();

            evrelioEnhanceImage.TimeCap = enhanceImage.timeCap;
            evrelioEnhanceImage.Gain = enhanceImage.gain;
            evrelioEnhanceImage.NominalDepth = enhanceImage.NominalDepth;
            evrelioEnhanceImage.Zoom = enhanceImage.zoom;

            evrelioEnhanceImage.LineCount = enhanceImage.probeCap.imagingParameter.lineCount;
            evrelioEnhanceImage.SampleCount = enhanceImage.probeCap.imagingParameter.sampleCount;
           



            // The target rawBM is rebuilt from the source lines in order. When the source rawBM is
            // null the new list stays empty.
            evrelioEnhanceImage.rawBM = new TorriLin.OldUSKit.USRawBM();
            if (enhanceImage.rawBM != null)
            {
                foreach (var item in enhanceImage.rawBM.bmRawLines)
                {

                    TorriLin.OldUSKit.USRawBMSample bmline = new TorriLin.OldUSKit.USRawBMSample(item.sampleData, item.sampleline, item.timeCap);
                    evrelioEnhanceImage.rawBM.bmRawLines.Add(bmline);
                }
            }




        }
        private static USBMImage CreateUSBMImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Like CreateUSBMEnhanceImage, but the only settings read are zoom and gain, which
            // "DP" and "GN" override when present. The rawbm sample lines are parsed the same way.
            // It is reached through CreateUSRawImageByJson ("USBMImage") and
            // CreateUSSavedImage_USBMImage.
            USBMImage bmEnhance = new USBMImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    
                    DateTime.TryParse(item["time"].ToString(), out bmEnhance.timeCap);
                }
                string imagepath = string.Empty;
                MakeProbe(item, bmEnhance);
                if (item.ContainsKey("zoom"))
                {
                    bmEnhance.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    bmEnhance.gain = int.Parse(item["gain"].ToString());
                }

               
                if (item.ContainsKey("time"))
                {
                    bmEnhance.timeCap = DateTime.Parse(item["time"].ToString());
                }
                // Example: "gain": 40 together with "GN": 55 leaves gain at 55, because the short
                // key is read later.
                if (item.ContainsKey("DP"))
                {
                    bmEnhance.zoom = int.Parse(item["DP"].ToString());
                }
                if (item.ContainsKey("GN"))
                {
                    bmEnhance.gain = int.Parse(item["GN"].ToString());
                }
               
                bmEnhance.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();

                }
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                bmEnhance.rawBM = new USRawBM();
                if (item.ContainsKey("rawbm"))
                {
                    if (((JObject)item["rawbm"]).ContainsKey("bmRawLines"))
                    {
                        foreach (JToken jtoken in item["rawbm"]["bmRawLines"])
                        {
                            string timecap = jtoken["timeCap"].Parent.ToString();
                            string sampleline = jtoken["sampleline"].ToString();
                            string sampledata = jtoken["sampleData"].ToString();

                            string dateStr = timecap.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries)[1];

                            DateTime dt = new DateTime();
                            bool istime = false;
                            try
                            {
                                // The quotes must be stripped for TryParse. On failure dt stays at
                                // the default DateTime and the parsed fields below are used.
                                istime = DateTime.TryParse(dateStr.Replace("\"", ""), out dt);

                            }
                            catch (Exception ex)
                            {

                            }




                            // Fixed offsets for a quoted "YYYY-MM-DDTHH:MM:SS.fff" value, with the
                            // quote at index 0. Each parsed part is replaced by dt when TryParse
                            // succeeded; bad text throws.
                            string datePart = dateStr.Substring(1, 4);
                            int numberLenth = dateStr.Length;
                            int year = int.Parse(datePart);
                            year = istime ? dt.Year : year;


                            datePart = dateStr.Substring(6, 2);
                            int monthpara = int.Parse(datePart);
                            monthpara = istime ? dt.Month : monthpara;

                            datePart = dateStr.Substring(9, 2);
                            int daypara = int.Parse(datePart);
                            daypara = istime ? dt.Day : daypara;

                            datePart = dateStr.Substring(12, 2);
                            int Hourpara = int.Parse(datePart);
                            Hourpara = istime ? dt.Hour : Hourpara;

                            datePart = dateStr.Substring(15, 2);
                            int Minutepara = int.Parse(datePart);
                            Minutepara = istime ? dt.Minute : Minutepara;

                            datePart = dateStr.Substring(18, 2);
                            int secondpara = int.Parse(datePart);
                            secondpara = istime ? dt.Second : secondpara;

                            int restofLen = numberLenth - 21;
                            datePart = dateStr.Substring(21, restofLen);
                            int Millsecond = 0;
                            int subLen = datePart.Length;
                            int multiTimes = 1;
                            for (int i=0;i<subLen;i++)
                            {
                                try
                                {
                                    Millsecond = int.Parse(datePart);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    datePart = datePart.Remove(datePart.Length - 1);
                                    multiTimes *= 10;
                                }
                            }
                            Millsecond *= multiTimes;
                            Millsecond = dt.Millisecond;

                            // A rejected timeCap keeps the parsed date and time, with
                            // milliseconds 0.
                            DateTime timecapOut = new System.DateTime(year, monthpara, daypara, Hourpara, Minutepara, secondpara, Millsecond);
                            // A sample line whose timestamp gives an impossible date, such as
                            // month 13, throws in the DateTime constructor above. That line is not
                            // added, and the catch returns the image with the earlier lines.
                            byte[] bmRawData = System.Convert.FromBase64String(sampledata);
                            bmEnhance.rawBM.bmRawLines.Add(new USRawBMSample(bmRawData, int.Parse(sampleline), timecapOut));

                        }
                    }


                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return bmEnhance;
        }

        public static TorriLin.OldUSKit.SUSBMImage CreateSUSBMImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Same parsing as CreateUSBMImage, but here the conversion into SUSBMImage is inside
            // the try. Any failure in parsing or copying therefore returns a new, empty SUSBMImage
            // rather than a partial one.
            USBMImage bmEnhance = new USBMImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {

                    DateTime.TryParse(item["time"].ToString(), out bmEnhance.timeCap);
                }
                string imagepath = string.Empty;
                MakeProbe(item, bmEnhance);
                if (item.ContainsKey("zoom"))
                {
                    bmEnhance.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    bmEnhance.gain = int.Parse(item["gain"].ToString());
                }


                if (item.ContainsKey("time"))
                {
                    bmEnhance.timeCap = DateTime.Parse(item["time"].ToString());
                }
                if (item.ContainsKey("DP"))
                {
                    bmEnhance.zoom = int.Parse(item["DP"].ToString());
                }
                if (item.ContainsKey("GN"))
                {
                    bmEnhance.gain = int.Parse(item["GN"].ToString());
                }

                bmEnhance.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();

                }
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                bmEnhance.rawBM = new USRawBM();
                if (item.ContainsKey("rawbm"))
                {
                    if (((JObject)item["rawbm"]).ContainsKey("bmRawLines"))
                    {
                        foreach (JToken jtoken in item["rawbm"]["bmRawLines"])
                        {
                            string timecap = jtoken["timeCap"].Parent.ToString();
                            string sampleline = jtoken["sampleline"].ToString();
                            string sampledata = jtoken["sampleData"].ToString();

                            string dateStr = timecap.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries)[1];

                            DateTime dt = new DateTime();
                            bool istime = false;
                            try
                            {
                                // On a failed TryParse, dt keeps the default DateTime, and the
                                // parsed components below are used.
                                istime = DateTime.TryParse(dateStr.Replace("\"", ""), out dt);

                            }
                            catch (Exception ex)
                            {

                            }




                            // The offsets assume a quote at index 0 followed by
                            // "YYYY-MM-DDTHH:MM:SS.fff". Each value is replaced from dt when
                            // TryParse succeeded.
                            string datePart = dateStr.Substring(1, 4);
                            int numberLenth = dateStr.Length;
                            int year = int.Parse(datePart);
                            year = istime ? dt.Year : year;


                            datePart = dateStr.Substring(6, 2);
                            int monthpara = int.Parse(datePart);
                            monthpara = istime ? dt.Month : monthpara;

                            datePart = dateStr.Substring(9, 2);
                            int daypara = int.Parse(datePart);
                            daypara = istime ? dt.Day : daypara;

                            datePart = dateStr.Substring(12, 2);
                            int Hourpara = int.Parse(datePart);
                            Hourpara = istime ? dt.Hour : Hourpara;

                            datePart = dateStr.Substring(15, 2);
                            int Minutepara = int.Parse(datePart);
                            Minutepara = istime ? dt.Minute : Minutepara;

                            datePart = dateStr.Substring(18, 2);
                            int secondpara = int.Parse(datePart);
                            secondpara = istime ? dt.Second : secondpara;

                            int restofLen = numberLenth - 21;
                            datePart = dateStr.Substring(21, restofLen);
                            int Millsecond = 0;
                            int subLen = datePart.Length;
                            int multiTimes = 1;
                            for (int i = 0; i < subLen; i++)
                            {
                                try
                                {
                                    Millsecond = int.Parse(datePart);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    datePart = datePart.Remove(datePart.Length - 1);
                                    multiTimes *= 10;
                                }
                            }
                            Millsecond *= multiTimes;
                            Millsecond = dt.Millisecond;

                            // An unparsable timestamp keeps the parsed date and time, with
                            // milliseconds 0.
                            DateTime timecapOut = new System.DateTime(year, monthpara, daypara, Hourpara, Minutepara, secondpara, Millsecond);
                            byte[] bmRawData = System.Convert.FromBase64String(sampledata);
                            bmEnhance.rawBM.bmRawLines.Add(new USRawBMSample(bmRawData, int.Parse(sampleline), timecapOut));

                        }
                    }


                }

                TorriLin.OldUSKit.SUSBMImage evrelioBMEnhanceImage = new TorriLin.OldUSKit.SUSBMImage();

                USRawImage enhanceImage = bmEnhance;
                if (enhanceImage != null)
                {
                    TorriLin.OldUSKit.EVRELIORawImage evrelioEnhanceImage = evrelioBMEnhanceImage;
                    if (evrelioEnhanceImage != null)
                    {
                        // The base raw-image fields go first. CopyUSBMImageParam2SUSBMImage then
                        // overwrites the fields the two copies share and adds the probe and rawBM
                        // data.
                        OldManager.CopyUSRawImageParam2EVRELIORawImage(enhanceImage, evrelioEnhanceImage);
                    }
                }
                if (bmEnhance != null)
                {
                    USBMImage theEnhanceImage = bmEnhance;
                    if (evrelioBMEnhanceImage != null)
                    {
                        CopyUSBMImageParam2SUSBMImage(theEnhanceImage, evrelioBMEnhanceImage);
                    }
                }
                // Reached only when parsing and both copies succeeded.
                return evrelioBMEnhanceImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            // Reached after any exception, including one thrown by either copy step.
            return new TorriLin.OldUSKit.SUSBMImage();
        }

        /// <summary>
        /// 获取降级的B+M图像数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private static USBMImage CreateUSSavedImage_USBMImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Delegates to CreateUSBMImage, which catches its own exceptions. The catch here only
            // sees a non-integer preview size, and even then the already built bmImage is
            // returned.
            USBMImage bmImage = new USBMImage();
            try
            {
                bmImage = CreateUSBMImage(item, directoryInfo);


                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return bmImage;
        }

        /// <summary>
        /// 创建USColorImage图像
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private static USColorImage CreateUSColorImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USColorImage in three steps: the enhance-style settings, then the colour
            // block under "rawcolor" into a fresh USRawColor, then rawData. It is reached from
            // CreateUSRawImageByJson ("USColorImage") and CreateUSSavedImage_USColorImage. On
            // failure the partly filled colorImage is returned.
            USColorImage colorImage = new USColorImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
                string imagepath = string.Empty;
                // This builder has no TryParse pre-fill of timeCap. Only the DateTime.Parse below
                // reads "time", and it throws on unreadable text.
                MakeProbe(item, colorImage);
                if (item.ContainsKey("zoom"))
                {
                    colorImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    colorImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    colorImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    colorImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    colorImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    colorImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    colorImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                // Assigned before the "rawcolor" check, so an item without that key keeps an empty
                // USRawColor rather than null.
                colorImage.rawColor = new USRawColor();
                if (item.ContainsKey("rawcolor"))
                {
                    if (((JObject)item["rawcolor"]).ContainsKey("colordata"))
                    {
                        string colordataStr = item["rawcolor"]["colordata"].ToString();
                        // Buffer.BlockCopy reinterprets the decoded bytes bit for bit as signed
                        // values: byte 200 becomes sbyte -56, and 127 stays 127. The array length
                        // does not change.
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        sbyte[] sbyteArr = new sbyte[decoded.Length];
                        Buffer.BlockCopy(decoded, 0, sbyteArr, 0, decoded.Length);
                        colorImage.rawColor.colorData = sbyteArr;
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                    {
                        colorImage.rawColor.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                    {
                        colorImage.rawColor.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                    {
                        colorImage.rawColor.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("lines"))
                    {
                        // Works on the token's text. An array [3,5,9] prints with brackets and
                        // line breaks; the brackets become spaces, and splitting on commas leaves
                        // pieces whose surrounding whitespace int.Parse ignores, giving {3, 5, 9}.
                        // A plain string "3,5,9" parses too. An empty array leaves one blank
                        // piece, which int.Parse rejects with FormatException.
                        string[] linesStr = item["rawcolor"]["lines"].ToString().Replace('[', ' ').Replace(']', ' ').Split(',');
                        int[] lines = new int[linesStr.Length];
                        for (int i = 0; i < linesStr.Length; i++)
                        {
                            lines[i] = int.Parse(linesStr[i]);
                        }
                        colorImage.rawColor.lines = lines;
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                    {
                        colorImage.rawColor.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                    {
                        colorImage.rawColor.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                    {
                        colorImage.rawColor.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                    {
                        colorImage.rawColor.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("interpolatecolordata"))
                    {
                        // Gets the same byte-to-sbyte treatment as "colordata" and is stored as
                        // interpolatedColorData.
                        string colordataStr = item["rawcolor"]["interpolatecolordata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        sbyte[] sbyteArr = new sbyte[decoded.Length];
                        Buffer.BlockCopy(decoded, 0, sbyteArr, 0, decoded.Length);
                        colorImage.rawColor.interpolatedColorData = sbyteArr;
                    }
                }
                // rawData is set after the colour block, so a bad colour payload leaves rawData
                // unset on the returned colorImage.
                colorImage.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();
                }
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                if(item.ContainsKey("previewimageindex"))
                {
                    string previewimageindex = item["previewimageindex"].ToString();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return colorImage;
        }

        /// <summary>
        /// 根据Json创建SUSColorImage的函数，相比CreateUSColorImage部分参数存储方式不同
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static TorriLin.OldUSKit.EVRELIOColorImage CreateEVRELIOColorImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Reads the same keys into a USColorImage as CreateUSColorImage does, then converts
            // it. It is the builder CreateEVRELIORawImageByJson uses for "USColorImage".
            USColorImage colorImage = new USColorImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
                string imagepath = string.Empty;
                MakeProbe(item, colorImage);
                if (item.ContainsKey("zoom"))
                {
                    colorImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    colorImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    colorImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    colorImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    colorImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    colorImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    colorImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                colorImage.rawColor = new USRawColor();
                if (item.ContainsKey("rawcolor"))
                {
                    // "rawcolor" must be a JSON object, or the cast throws and the method returns
                    // an empty EVRELIOColorImage.
                    if (((JObject)item["rawcolor"]).ContainsKey("colordata"))
                    {
                        string colordataStr = item["rawcolor"]["colordata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        sbyte[] sbyteArr = new sbyte[decoded.Length];
                        Buffer.BlockCopy(decoded, 0, sbyteArr, 0, decoded.Length);
                        colorImage.rawColor.colorData = sbyteArr;
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                    {
                        colorImage.rawColor.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                    {
                        colorImage.rawColor.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                    {
                        colorImage.rawColor.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("lines"))
                    {
                        string[] linesStr = item["rawcolor"]["lines"].ToString().Replace('[', ' ').Replace(']', ' ').Split(',');
                        int[] lines = new int[linesStr.Length];
                        for (int i = 0; i < linesStr.Length; i++)
                        {
                            lines[i] = int.Parse(linesStr[i]);
                        }
                        colorImage.rawColor.lines = lines;
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                    {
                        colorImage.rawColor.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                    {
                        colorImage.rawColor.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                    {
                        colorImage.rawColor.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                    {
                        colorImage.rawColor.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("interpolatecolordata"))
                    {
                        string colordataStr = item["rawcolor"]["interpolatecolordata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        sbyte[] sbyteArr = new sbyte[decoded.Length];
                        Buffer.BlockCopy(decoded, 0, sbyteArr, 0, decoded.Length);
                        colorImage.rawColor.interpolatedColorData = sbyteArr;
                    }
                }
                colorImage.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();
                }
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                if (item.ContainsKey("previewimageindex"))
                {
                    string previewimageindex = item["previewimageindex"].ToString();
                }

                // The direct cast throws if ConvertUS2EVRELIO returns a different image type. That is
                // caught, and an empty EVRELIOColorImage comes back.
                return (TorriLin.OldUSKit.EVRELIOColorImage)OldManager.ConvertUS2EVRELIO(colorImage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            // A new empty image, so nothing parsed before the failure reaches the caller.
            return new TorriLin.OldUSKit.EVRELIOColorImage();
        }

        /// <summary>
        /// 获取降级CD图像
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private static USColorImage CreateUSSavedImage_USColorImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Delegates to CreateUSColorImage, which catches its own errors. Only a non-integer
            // preview size reaches this catch, and colorImage is returned either way.
            USColorImage colorImage = new USColorImage();
            try
            {
                colorImage = CreateUSColorImage(item, directoryInfo);


                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return colorImage;
        }

        /// <summary>
        /// 根据Json创建简易版SUSPowerExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static TorriLin.OldUSKit.EVRELIOPowerExImage CreateEVRELIOPowerExImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USPowerExImage with a USRawExPower block and converts it. Here the
            // "rawcolor" key holds power fields (prf, wfindex, f0, focus, gain, line and sample
            // ranges, processed and raw power data) rather than colour samples.
            USPowerExImage powerExImage = new USPowerExImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
                string imagepath = string.Empty;
                MakeProbe(item, powerExImage);
                if (item.ContainsKey("zoom"))
                {
                    powerExImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    powerExImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    powerExImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    powerExImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    powerExImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    powerExImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    powerExImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                // Created before the "rawcolor" check, so the power block exists even when the
                // item has no such key.
                powerExImage.rawPower = new USRawExPower();
                if (item.ContainsKey("rawcolor"))
                {


                    if (((JObject)item["rawcolor"]).ContainsKey("prf"))
                    {
                        powerExImage.rawPower.PRF = int.Parse(item["rawcolor"]["prf"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("wfindex"))
                    {
                        powerExImage.rawPower.WFIndex = int.Parse(item["rawcolor"]["wfindex"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("f0"))
                    {
                        // float.Parse follows the current culture, so the decimal separator
                        // expected in f0's text depends on the machine's regional settings.
                        powerExImage.rawPower.f0 = float.Parse(item["rawcolor"]["f0"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                    {
                        powerExImage.rawPower.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                    {
                        powerExImage.rawPower.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                    {
                        powerExImage.rawPower.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                    {
                        powerExImage.rawPower.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("proceedpowerdata"))
                    {
                        // The JSON key is spelled "proceedpowerdata" and the value lands in
                        // procedPowerData. Both power payloads stay plain byte arrays, without the
                        // sbyte reinterpretation the colour builders use.
                        string powerdataStr = item["rawcolor"]["proceedpowerdata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(powerdataStr);
                        powerExImage.rawPower.procedPowerData = decoded;
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("rawpowerdata"))
                    {
                        string colordataStr = item["rawcolor"]["rawpowerdata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        powerExImage.rawPower.rawPowerData = decoded;
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                    {
                        powerExImage.rawPower.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                    {
                        powerExImage.rawPower.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                    {
                        powerExImage.rawPower.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }
                }
                // rawData is set after the power block, so a failure inside the block leaves it
                // unset.
                powerExImage.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();
                }
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                // The cast requires ConvertUS2EVRELIO to return a EVRELIOPowerExImage. Any failure yields
                // an empty EVRELIOPowerExImage after the error is shown.
                return (TorriLin.OldUSKit.EVRELIOPowerExImage)OldManager.ConvertUS2EVRELIO(powerExImage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            // Returned after any failure, including a cast mismatch on the conversion result.
            return new TorriLin.OldUSKit.EVRELIOPowerExImage();
        }
        /// <summary>
        /// 根据Json创建简易版USPowerExImage
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static USPowerExImage CreateUSPowerExImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Public kit-level version of CreateEVRELIOPowerExImage, with the same keys and no
            // conversion. CreateUSRawImageByJson uses it for "USPowerExImage". A failure returns
            // the partly filled object, just as a success returns the complete one.
            USPowerExImage powerExImage = new USPowerExImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
                string imagepath = string.Empty;
                MakeProbe(item, powerExImage);
                if (item.ContainsKey("zoom"))
                {
                    powerExImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    powerExImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    powerExImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    powerExImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    powerExImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    powerExImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    powerExImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                powerExImage.rawPower = new USRawExPower();
                if (item.ContainsKey("rawcolor"))
                {


                    if (((JObject)item["rawcolor"]).ContainsKey("prf"))
                    {
                        powerExImage.rawPower.PRF = int.Parse(item["rawcolor"]["prf"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("wfindex"))
                    {
                        powerExImage.rawPower.WFIndex = int.Parse(item["rawcolor"]["wfindex"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("f0"))
                    {
                        powerExImage.rawPower.f0 = float.Parse(item["rawcolor"]["f0"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                    {
                        powerExImage.rawPower.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                    {
                        powerExImage.rawPower.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                    {
                        powerExImage.rawPower.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                    {
                        powerExImage.rawPower.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("proceedpowerdata"))
                    {
                        string powerdataStr = item["rawcolor"]["proceedpowerdata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(powerdataStr);
                        powerExImage.rawPower.procedPowerData = decoded;
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("rawpowerdata"))
                    {
                        string colordataStr = item["rawcolor"]["rawpowerdata"].ToString();
                        byte[] decoded = Convert.FromBase64String(colordataStr);
                        powerExImage.rawPower.rawPowerData = decoded;
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                    {
                        powerExImage.rawPower.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                    {
                        powerExImage.rawPower.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                    {
                        powerExImage.rawPower.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }
                }
                powerExImage.rawData = rawByte;

                if (item.ContainsKey("previewimage"))
                {
                    imagepath = item["previewimage"].ToString();
                }
                byte[] bitmap = base64ToBitmap(imagepath);
                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                return powerExImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return powerExImage;
        }

        private static USPowerImage CreateUSPowerImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USPowerImage whose USRawPower block takes its bytes from "rawcolor":
            // "colordata" goes into powerData and "interpolatecolordata" into
            // interpolatedPowerData, without sbyte conversion. No preview keys are read. It is
            // reached from CreateUSRawImageByJson and CreateUSSavedImage_USPowerImage.
            USPowerImage powerImage = new USPowerImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();



                byte[] rawByte = base64ToBitmap(imagedataStr);


                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
                MakeProbe(item, powerImage);
                if (item.ContainsKey("zoom"))
                {
                    powerImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    powerImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    powerImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    powerImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    powerImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    powerImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    powerImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                powerImage.rawPower = new USRawPower();
                if (item.ContainsKey("rawcolor"))
                {
                    // The key name is "colordata", as in the colour builders, but the value is
                    // stored unsigned in powerData.
                    if (((JObject)item["rawcolor"]).ContainsKey("colordata"))
                    {
                        string colordataStr = item["rawcolor"]["colordata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        powerImage.rawPower.powerData = decoded;
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                    {
                        powerImage.rawPower.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                    {
                        powerImage.rawPower.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                    {
                        powerImage.rawPower.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                    {
                        powerImage.rawPower.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                    {
                        powerImage.rawPower.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("interpolatecolordata"))
                    {
                        string colordataStr = item["rawcolor"]["interpolatecolordata"].ToString();
                        byte[] decoded = Convert.FromBase64String(colordataStr);
                        powerImage.rawPower.interpolatedPowerData = decoded;
                    }


                    if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                    {
                        powerImage.rawPower.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                    {
                        powerImage.rawPower.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }
                }
                powerImage.rawData = rawByte;

                return powerImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return powerImage;
        }

        public static TorriLin.OldUSKit.EVRELIOPowerImage CreateEVRELIOPowerImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Same parsing as CreateUSPowerImage, followed by conversion.
            // CreateEVRELIORawImageByJson uses it for "USPowerImage".
            USPowerImage powerImage = new USPowerImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();



                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
                
                MakeProbe(item, powerImage);
                if (item.ContainsKey("zoom"))
                {
                    powerImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    powerImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    powerImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    powerImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    powerImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    powerImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    powerImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                powerImage.rawPower = new USRawPower();
                if (item.ContainsKey("rawcolor"))
                {
                    if (((JObject)item["rawcolor"]).ContainsKey("colordata"))
                    {
                        string colordataStr = item["rawcolor"]["colordata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        powerImage.rawPower.powerData = decoded;
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                    {
                        powerImage.rawPower.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                    {
                        powerImage.rawPower.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                    {
                        powerImage.rawPower.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                    {
                        powerImage.rawPower.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }
                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                    {
                        powerImage.rawPower.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("interpolatecolordata"))
                    {
                        string colordataStr = item["rawcolor"]["interpolatecolordata"].ToString();
                        byte[] decoded = Convert.FromBase64String(colordataStr);
                        powerImage.rawPower.interpolatedPowerData = decoded;
                    }


                    if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                    {
                        powerImage.rawPower.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                    }

                    if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                    {
                        powerImage.rawPower.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }
                }
                powerImage.rawData = rawByte;
                // If ConvertUS2EVRELIO does not return a EVRELIOPowerImage, the cast throws and an empty
                // EVRELIOPowerImage is returned.
                return (TorriLin.OldUSKit.EVRELIOPowerImage)OldManager.ConvertUS2EVRELIO(powerImage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return new TorriLin.OldUSKit.EVRELIOPowerImage();
        }

        private static USPowerImage CreateUSSavedImage_USPowerImage(JObject item, DirectoryInfo directoryInfo)
        {
            // CreateUSPowerImage catches its own errors, so this catch only sees a non-integer
            // preview size, and the built powerImage is still returned.
            USPowerImage powerImage = new USPowerImage();
            try
            {
                powerImage = CreateUSPowerImage(item, directoryInfo);


                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return powerImage;
        }

        private static USPWExImage CreateUSSavedImage_USPWExImage(JObject item, DirectoryInfo directoryInfo)
        {
            // CreateUSPWExImage has no try block, so its failures (bad base64, non-integer fields,
            // a failing probe) are caught here. In that case the result is the empty USPWExImage
            // created above, because the assignment never completes.
            USPWExImage pwExImage = new USPWExImage();
            try
            {
                pwExImage = CreateUSPWExImage(item, directoryInfo);


                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return pwExImage;
        }
        /// <summary>
        /// 根据Json创建USPWExImage对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private static USPWExImage CreateUSPWExImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USPWExImage from three sources: the enhance-style settings, baselineindex,
            // and a USRawExPw block from "rawpw" that holds pwdata, the audio and wave payloads
            // and their counts. Without a try block, any exception propagates to the caller. For
            // BCD items that caller is the surrounding builder's catch.
            USPWExImage pwExImage = new USPWExImage();
            string imagedataStr = item["imagedata"].ToString();
            string previewimagePath = string.Empty;
            byte[] rawByte = base64ToBitmap(imagedataStr);


            if (item.ContainsKey("probetype"))
            {
                string probetype = item["probetype"].ToString();
            }

            MakeProbe(item, pwExImage);
            if (item.ContainsKey("zoom"))
            {
                pwExImage.zoom = int.Parse(item["zoom"].ToString());
            }
            if (item.ContainsKey("enhance"))
            {
                pwExImage.enhanceLevel = int.Parse(item["enhance"].ToString());
            }
            if (item.ContainsKey("gain"))
            {
                pwExImage.gain = int.Parse(item["gain"].ToString());
            }
            if (item.ContainsKey("focuspos"))
            {
                pwExImage.focusPos = int.Parse(item["focuspos"].ToString());
            }
            if (item.ContainsKey("dynamic"))
            {
                pwExImage.dynamicRange = int.Parse(item["dynamic"].ToString());
            }
            if (item.ContainsKey("harmonic"))
            {
                pwExImage.harmonic = bool.Parse(item["harmonic"].ToString());
            }
            if (item.ContainsKey("time"))
            {
                pwExImage.timeCap = DateTime.Parse(item["time"].ToString());
            }
            // baselineindex is a top-level key, not part of the "rawpw" block.
            if (item.ContainsKey("baselineindex"))
            {
                pwExImage.BaseLineIndex = int.Parse(item["baselineindex"].ToString());
            }
            // Created before the "rawpw" check. Each sub-key is optional, and a missing one leaves
            // the field at its default.
            pwExImage.rawPW = new USRawExPw();
            if (item.ContainsKey("rawpw"))
            {
                if (((JObject)item["rawpw"]).ContainsKey("pwdata"))
                {
                    string colordataStr = item["rawpw"]["pwdata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);                   
                    pwExImage.rawPW.pwData = decoded;
                }
                if (((JObject)item["rawpw"]).ContainsKey("steerdegree"))
                {
                    pwExImage.rawPW.steerDegree = int.Parse(item["rawpw"]["steerdegree"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("linepos"))
                {
                    pwExImage.rawPW.linePos = int.Parse(item["rawpw"]["linepos"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("samplestart"))
                {
                    pwExImage.rawPW.sampleStart = int.Parse(item["rawpw"]["samplestart"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("sampleend"))
                {
                    pwExImage.rawPW.sampleEnd = int.Parse(item["rawpw"]["sampleend"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("samplevolume"))
                {
                    pwExImage.rawPW.sampleVolume = int.Parse(item["rawpw"]["samplevolume"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("angle"))
                {
                    pwExImage.rawPW.angle = int.Parse(item["rawpw"]["angle"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("gain"))
                {
                    pwExImage.rawPW.gain = int.Parse(item["rawpw"]["gain"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("focuspos"))
                {
                    pwExImage.rawPW.focusPos = int.Parse(item["rawpw"]["focuspos"].ToString());
                }

                // prf, waveprf and f0 are read here but not in CreateUSPWImage, whose USRawPw
                // block is filled from the other keys only.
                if (((JObject)item["rawpw"]).ContainsKey("prf"))
                {
                    pwExImage.rawPW.PRF = int.Parse(item["rawpw"]["prf"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("audiosamplerate"))
                {
                    pwExImage.rawPW.audioSampleRate = int.Parse(item["rawpw"]["audiosamplerate"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwaudiodata"))
                {
                    string colordataStr = item["rawpw"]["pwaudiodata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    pwExImage.rawPW.pwAudioData = decoded;
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwwavedata"))
                {
                    string colordataStr = item["rawpw"]["pwwavedata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    pwExImage.rawPW.pwWaveData = decoded;
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwlinecount"))
                {
                    pwExImage.rawPW.pwLineCount = int.Parse(item["rawpw"]["pwlinecount"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwlinelength"))
                {
                    pwExImage.rawPW.pwLineLength = int.Parse(item["rawpw"]["pwlinelength"].ToString());
                }

                if (((JObject)item["rawpw"]).ContainsKey("waveprf"))
                {
                    pwExImage.rawPW.wavePRF = int.Parse(item["rawpw"]["waveprf"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("f0"))
                {
                    pwExImage.rawPW.f0 = float.Parse(item["rawpw"]["f0"].ToString());
                }

            }
            // rawData is set last, so it is present only when every key above parsed.
            pwExImage.rawData = rawByte;

            return pwExImage;
        }

        /// <summary>
        /// 根据Json创建SUSPWExImage对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static TorriLin.OldUSKit.SUSPWExImage CreateSUSPWExImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Same parsing as CreateUSPWExImage, followed by conversion to SUSPWExImage. Nothing
            // is caught, and CreateEVRELIORawImageByJson calls it directly, so a malformed item
            // reaches that dispatcher's caller as an exception rather than as an empty image.
            USPWExImage pwExImage = new USPWExImage();
            string imagedataStr = item["imagedata"].ToString();
            string previewimagePath = string.Empty;
            byte[] rawByte = base64ToBitmap(imagedataStr);


            if (item.ContainsKey("probetype"))
            {
                string probetype = item["probetype"].ToString();
            }

            MakeProbe(item, pwExImage);
            if (item.ContainsKey("zoom"))
            {
                pwExImage.zoom = int.Parse(item["zoom"].ToString());
            }
            if (item.ContainsKey("enhance"))
            {
                pwExImage.enhanceLevel = int.Parse(item["enhance"].ToString());
            }
            if (item.ContainsKey("gain"))
            {
                pwExImage.gain = int.Parse(item["gain"].ToString());
            }
            if (item.ContainsKey("focuspos"))
            {
                pwExImage.focusPos = int.Parse(item["focuspos"].ToString());
            }
            if (item.ContainsKey("dynamic"))
            {
                pwExImage.dynamicRange = int.Parse(item["dynamic"].ToString());
            }
            if (item.ContainsKey("harmonic"))
            {
                pwExImage.harmonic = bool.Parse(item["harmonic"].ToString());
            }
            if (item.ContainsKey("time"))
            {
                pwExImage.timeCap = DateTime.Parse(item["time"].ToString());
            }
            if (item.ContainsKey("baselineindex"))
            {
                pwExImage.BaseLineIndex = int.Parse(item["baselineindex"].ToString());
            }
            pwExImage.rawPW = new USRawExPw();
            if (item.ContainsKey("rawpw"))
            {
                if (((JObject)item["rawpw"]).ContainsKey("pwdata"))
                {
                    string colordataStr = item["rawpw"]["pwdata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    pwExImage.rawPW.pwData = decoded;
                }
                if (((JObject)item["rawpw"]).ContainsKey("steerdegree"))
                {
                    pwExImage.rawPW.steerDegree = int.Parse(item["rawpw"]["steerdegree"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("linepos"))
                {
                    pwExImage.rawPW.linePos = int.Parse(item["rawpw"]["linepos"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("samplestart"))
                {
                    pwExImage.rawPW.sampleStart = int.Parse(item["rawpw"]["samplestart"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("sampleend"))
                {
                    pwExImage.rawPW.sampleEnd = int.Parse(item["rawpw"]["sampleend"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("samplevolume"))
                {
                    pwExImage.rawPW.sampleVolume = int.Parse(item["rawpw"]["samplevolume"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("angle"))
                {
                    pwExImage.rawPW.angle = int.Parse(item["rawpw"]["angle"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("gain"))
                {
                    pwExImage.rawPW.gain = int.Parse(item["rawpw"]["gain"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("focuspos"))
                {
                    pwExImage.rawPW.focusPos = int.Parse(item["rawpw"]["focuspos"].ToString());
                }

                if (((JObject)item["rawpw"]).ContainsKey("prf"))
                {
                    pwExImage.rawPW.PRF = int.Parse(item["rawpw"]["prf"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("audiosamplerate"))
                {
                    pwExImage.rawPW.audioSampleRate = int.Parse(item["rawpw"]["audiosamplerate"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwaudiodata"))
                {
                    string colordataStr = item["rawpw"]["pwaudiodata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    pwExImage.rawPW.pwAudioData = decoded;
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwwavedata"))
                {
                    string colordataStr = item["rawpw"]["pwwavedata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    pwExImage.rawPW.pwWaveData = decoded;
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwlinecount"))
                {
                    pwExImage.rawPW.pwLineCount = int.Parse(item["rawpw"]["pwlinecount"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("pwlinelength"))
                {
                    pwExImage.rawPW.pwLineLength = int.Parse(item["rawpw"]["pwlinelength"].ToString());
                }

                if (((JObject)item["rawpw"]).ContainsKey("waveprf"))
                {
                    pwExImage.rawPW.wavePRF = int.Parse(item["rawpw"]["waveprf"].ToString());
                }
                if (((JObject)item["rawpw"]).ContainsKey("f0"))
                {
                    pwExImage.rawPW.f0 = float.Parse(item["rawpw"]["f0"].ToString());
                }

            }
            pwExImage.rawData = rawByte;
            // The cast requires ConvertUS2EVRELIO to return a SUSPWExImage for a USPWExImage.
            // Otherwise InvalidCastException propagates.
            return (TorriLin.OldUSKit.SUSPWExImage)OldManager.ConvertUS2EVRELIO(pwExImage);
        }

        /// <summary>
        /// 从Json创建出SUSColorExImage对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static TorriLin.OldUSKit.EVRELIOColorExImage CreateEVRELIOColorExImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USColorExImage with a USRawExColor block and converts it. With no try
            // block, exceptions go to the caller, and CreateEVRELIORawImageByJson does not catch
            // them either.
            USColorExImage colorImage = new USColorExImage();
            string imagedataStr = item["imagedata"].ToString();
            string previewimagePath = string.Empty;
            byte[] rawByte = base64ToBitmap(imagedataStr);


            if (item.ContainsKey("probetype"))
            {
                string probetype = item["probetype"].ToString();
            }

            MakeProbe(item, colorImage);
            if (item.ContainsKey("zoom"))
            {
                colorImage.zoom = int.Parse(item["zoom"].ToString());
            }
            if (item.ContainsKey("enhance"))
            {
                colorImage.enhanceLevel = int.Parse(item["enhance"].ToString());
            }
            if (item.ContainsKey("gain"))
            {
                colorImage.gain = int.Parse(item["gain"].ToString());
            }
            if (item.ContainsKey("focuspos"))
            {
                colorImage.focusPos = int.Parse(item["focuspos"].ToString());
            }
            if (item.ContainsKey("dynamic"))
            {
                colorImage.dynamicRange = int.Parse(item["dynamic"].ToString());
            }
            if (item.ContainsKey("harmonic"))
            {
                colorImage.harmonic = bool.Parse(item["harmonic"].ToString());
            }
            if (item.ContainsKey("time"))
            {
                colorImage.timeCap = DateTime.Parse(item["time"].ToString());
            }
            // Created before the "rawcolor" check, so the block exists even for an item without
            // colour data.
            colorImage.rawColor = new USRawExColor();
            if (item.ContainsKey("rawcolor"))
            {


                if (((JObject)item["rawcolor"]).ContainsKey("prf"))
                {
                    colorImage.rawColor.PRF = int.Parse(item["rawcolor"]["prf"].ToString());
                }
                if (((JObject)item["rawcolor"]).ContainsKey("wfindex"))
                {
                    colorImage.rawColor.WFIndex = int.Parse(item["rawcolor"]["wfindex"].ToString());
                }
                if (((JObject)item["rawcolor"]).ContainsKey("f0"))
                {
                    colorImage.rawColor.f0 = float.Parse(item["rawcolor"]["f0"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                {
                    colorImage.rawColor.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                {
                    colorImage.rawColor.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                {
                    colorImage.rawColor.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                {
                    colorImage.rawColor.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                }

                // The processed colour data is reinterpreted as sbyte, so byte 255 becomes -1.
                if (((JObject)item["rawcolor"]).ContainsKey("proceedcolordata"))
                {
                    string colordataStr = item["rawcolor"]["proceedcolordata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    sbyte[] sbyteArr = new sbyte[decoded.Length];
                    Buffer.BlockCopy(decoded, 0, sbyteArr, 0, decoded.Length);
                    colorImage.rawColor.procedColorData = sbyteArr;
                }

                // The raw colour data is kept as unsigned bytes, unlike the processed data above.
                if (((JObject)item["rawcolor"]).ContainsKey("rawcolordata"))
                {
                    string colordataStr = item["rawcolor"]["rawcolordata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    colorImage.rawColor.rawColorData = decoded;
                }

                if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                {
                    colorImage.rawColor.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                {
                    colorImage.rawColor.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                {
                    colorImage.rawColor.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                }
            }
            colorImage.rawData = rawByte;
            // The cast requires the conversion to produce an EVRELIOColorExImage. A mismatch
            // throws InvalidCastException to the caller.
            return (TorriLin.OldUSKit.EVRELIOColorExImage)OldManager.ConvertUS2EVRELIO(colorImage);
        }

        /// <summary>
        /// 从Json创建出USColorExImage对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private static USColorExImage CreateUSColorExImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Kit-level twin of CreateEVRELIOColorExImage without the conversion. It also builds
            // the nested "ColorExImage" of BCD items, where the BCD builder's catch absorbs its
            // exceptions.
            USColorExImage colorImage = new USColorExImage();
            string imagedataStr = item["imagedata"].ToString();
            string previewimagePath = string.Empty;
            byte[] rawByte = base64ToBitmap(imagedataStr);


            if (item.ContainsKey("probetype"))
            {
                string probetype = item["probetype"].ToString();
            }

            MakeProbe(item, colorImage);
            if (item.ContainsKey("zoom"))
            {
                colorImage.zoom = int.Parse(item["zoom"].ToString());
            }
            if (item.ContainsKey("enhance"))
            {
                colorImage.enhanceLevel = int.Parse(item["enhance"].ToString());
            }
            if (item.ContainsKey("gain"))
            {
                colorImage.gain = int.Parse(item["gain"].ToString());
            }
            if (item.ContainsKey("focuspos"))
            {
                colorImage.focusPos = int.Parse(item["focuspos"].ToString());
            }
            if (item.ContainsKey("dynamic"))
            {
                colorImage.dynamicRange = int.Parse(item["dynamic"].ToString());
            }
            if (item.ContainsKey("harmonic"))
            {
                colorImage.harmonic = bool.Parse(item["harmonic"].ToString());
            }
            if (item.ContainsKey("time"))
            {
                colorImage.timeCap = DateTime.Parse(item["time"].ToString());
            }
            colorImage.rawColor = new USRawExColor();
            if (item.ContainsKey("rawcolor"))
            {


                if (((JObject)item["rawcolor"]).ContainsKey("prf"))
                {
                    colorImage.rawColor.PRF = int.Parse(item["rawcolor"]["prf"].ToString());
                }
                if (((JObject)item["rawcolor"]).ContainsKey("wfindex"))
                {
                    colorImage.rawColor.WFIndex = int.Parse(item["rawcolor"]["wfindex"].ToString());
                }
                if (((JObject)item["rawcolor"]).ContainsKey("f0"))
                {
                    colorImage.rawColor.f0 = float.Parse(item["rawcolor"]["f0"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                {
                    colorImage.rawColor.focusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                {
                    colorImage.rawColor.gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                {
                    colorImage.rawColor.lineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                {
                    colorImage.rawColor.lineStart = int.Parse(item["rawcolor"]["linestart"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("proceedcolordata"))
                {
                    string colordataStr = item["rawcolor"]["proceedcolordata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    sbyte[] sbyteArr = new sbyte[decoded.Length];
                    Buffer.BlockCopy(decoded, 0, sbyteArr, 0, decoded.Length);
                    colorImage.rawColor.procedColorData = sbyteArr;
                }

                if (((JObject)item["rawcolor"]).ContainsKey("rawcolordata"))
                {
                    string colordataStr = item["rawcolor"]["rawcolordata"].ToString();
                    byte[] decoded = System.Convert.FromBase64String(colordataStr);
                    colorImage.rawColor.rawColorData = decoded;
                }

                if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                {
                    colorImage.rawColor.sampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                {
                    colorImage.rawColor.sampleStart = int.Parse(item["rawcolor"]["samplestart"].ToString());
                }

                if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                {
                    colorImage.rawColor.steerDegree = int.Parse(item["rawcolor"]["steerdegree"].ToString());
                }
            }
            colorImage.rawData = rawByte;
            return colorImage;
        }




        private static USPWImage CreateUSPWImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USPWImage with a USRawPw block. Unlike CreateUSPWExImage, it wraps
            // everything in a try and returns the partly filled pwImage on failure.
            USPWImage pwImage = new USPWImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();



                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }
                
                MakeProbe(item, pwImage);
                if (item.ContainsKey("zoom"))
                {
                    pwImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    pwImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    pwImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    pwImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    pwImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    pwImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    pwImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                if (item.ContainsKey("baselineindex"))
                {
                    pwImage.BaseLineIndex = int.Parse(item["baselineindex"].ToString());
                }
                // Created before the "rawpw" check, so the block exists even without that key.
                pwImage.rawPW = new USRawPw();
                if (item.ContainsKey("rawpw"))
                {
                    if (((JObject)item["rawpw"]).ContainsKey("pwdata"))
                    {
                        string colordataStr = item["rawpw"]["pwdata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        pwImage.rawPW.pwData = decoded;
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("steerdegree"))
                    {
                        pwImage.rawPW.steerDegree = int.Parse(item["rawpw"]["steerdegree"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("linepos"))
                    {
                        pwImage.rawPW.linePos = int.Parse(item["rawpw"]["linepos"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("samplestart"))
                    {
                        pwImage.rawPW.sampleStart = int.Parse(item["rawpw"]["samplestart"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("sampleend"))
                    {
                        pwImage.rawPW.sampleEnd = int.Parse(item["rawpw"]["sampleend"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("samplevolume"))
                    {
                        pwImage.rawPW.sampleVolume = int.Parse(item["rawpw"]["samplevolume"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("angle"))
                    {
                        pwImage.rawPW.angle = int.Parse(item["rawpw"]["angle"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("gain"))
                    {
                        pwImage.rawPW.gain = int.Parse(item["rawpw"]["gain"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("focuspos"))
                    {
                        pwImage.rawPW.focusPos = int.Parse(item["rawpw"]["focuspos"].ToString());
                    }

                    if (((JObject)item["rawpw"]).ContainsKey("audiosamplerate"))
                    {
                        pwImage.rawPW.audioSampleRate = int.Parse(item["rawpw"]["audiosamplerate"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwaudiodata"))
                    {
                        string colordataStr = item["rawpw"]["pwaudiodata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);                       
                        pwImage.rawPW.pwAudioData = decoded;
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwwavedata"))
                    {
                        string colordataStr = item["rawpw"]["pwwavedata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        pwImage.rawPW.pwWaveData = decoded;
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwlinecount"))
                    {
                        pwImage.rawPW.pwLineCount = int.Parse(item["rawpw"]["pwlinecount"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwlinelength"))
                    {
                        pwImage.rawPW.pwLineLength = int.Parse(item["rawpw"]["pwlinelength"].ToString());
                    }

                }
                pwImage.rawData = rawByte;

                return pwImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return pwImage;
        }

        public static TorriLin.OldUSKit.SUSPWImage CreateSUSPWImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Same as CreateUSPWImage, plus conversion inside the try. A failure anywhere,
            // including a cast mismatch, returns a new empty SUSPWImage.
            USPWImage pwImage = new USPWImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();



                byte[] rawByte = base64ToBitmap(imagedataStr);



                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                MakeProbe(item, pwImage);
                if (item.ContainsKey("zoom"))
                {
                    pwImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    pwImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    pwImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    pwImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    pwImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    pwImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    pwImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                if (item.ContainsKey("baselineindex"))
                {
                    pwImage.BaseLineIndex = int.Parse(item["baselineindex"].ToString());
                }
                pwImage.rawPW = new USRawPw();
                if (item.ContainsKey("rawpw"))
                {
                    if (((JObject)item["rawpw"]).ContainsKey("pwdata"))
                    {
                        string colordataStr = item["rawpw"]["pwdata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        pwImage.rawPW.pwData = decoded;
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("steerdegree"))
                    {
                        pwImage.rawPW.steerDegree = int.Parse(item["rawpw"]["steerdegree"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("linepos"))
                    {
                        pwImage.rawPW.linePos = int.Parse(item["rawpw"]["linepos"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("samplestart"))
                    {
                        pwImage.rawPW.sampleStart = int.Parse(item["rawpw"]["samplestart"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("sampleend"))
                    {
                        pwImage.rawPW.sampleEnd = int.Parse(item["rawpw"]["sampleend"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("samplevolume"))
                    {
                        pwImage.rawPW.sampleVolume = int.Parse(item["rawpw"]["samplevolume"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("angle"))
                    {
                        pwImage.rawPW.angle = int.Parse(item["rawpw"]["angle"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("gain"))
                    {
                        pwImage.rawPW.gain = int.Parse(item["rawpw"]["gain"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("focuspos"))
                    {
                        pwImage.rawPW.focusPos = int.Parse(item["rawpw"]["focuspos"].ToString());
                    }

                    if (((JObject)item["rawpw"]).ContainsKey("audiosamplerate"))
                    {
                        pwImage.rawPW.audioSampleRate = int.Parse(item["rawpw"]["audiosamplerate"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwaudiodata"))
                    {
                        string colordataStr = item["rawpw"]["pwaudiodata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        pwImage.rawPW.pwAudioData = decoded;
                    }
                    if (((JObject) item["rawpw"]).ContainsKey("pwwavedata"))
                    {
                        string colordataStr = item["rawpw"]["pwwavedata"].ToString();
                        byte[] decoded = System.Convert.FromBase64String(colordataStr);
                        pwImage.rawPW.pwWaveData = decoded;
                    }
                    if (((JObject) item["rawpw"]).ContainsKey("pwlinecount"))
                    {
                        pwImage.rawPW.pwLineCount = int.Parse(item["rawpw"]["pwlinecount"].ToString());
                    }
                    if (((JObject)item["rawpw"]).ContainsKey("pwlinelength"))
                    {
                        pwImage.rawPW.pwLineLength = int.Parse(item["rawpw"]["pwlinelength"].ToString());
                    }

                }
                pwImage.rawData = rawByte;
                // The cast requires a SUSPWImage from the conversion. A mismatch is caught below.
                return (TorriLin.OldUSKit.SUSPWImage)OldManager.ConvertUS2EVRELIO(pwImage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return new TorriLin.OldUSKit.SUSPWImage();
        }

        private static USPWImage CreateUSSavedImage_USPWImage(JObject item, DirectoryInfo directoryInfo)
        {
            // imagedata is decoded here before delegating. A missing or malformed value therefore
            // ends in this catch, and the new empty USPWImage is returned without CreateUSPWImage
            // being called.
            USPWImage pwImage = new USPWImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();



                byte[] rawByte = base64ToBitmap(imagedataStr);



                // CreateUSPWImage catches its own errors, so from here on only a non-integer
                // preview size can reach this method's catch.
                pwImage = CreateUSPWImage(item, directoryInfo);


                if (item.ContainsKey("previewimage"))
                {
                }

                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }
            return pwImage;
        }



        /// <summary>
        /// 降级BCD图像函数
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private static USBCDImage CreateUSSavedImage_USBCDImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USBCDImage from the enhance-style top-level settings plus two sub-images
            // taken from the "ColorExImage" and "PWExImage" keys by the kit-level ColorEx and PWEx
            // builders. Those builders have no try block, so their failures land in this catch,
            // and the image is returned with whatever was set.
            USBCDImage theImage = new USBCDImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);

                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    
                    DateTime.TryParse(item["time"].ToString(), out theImage.timeCap);
                }
                MakeProbe(item, theImage);
                if (item.ContainsKey("zoom"))
                {
                    theImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    theImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    theImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    theImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    theImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    theImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    theImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                theImage.rawData = rawByte;

                if (item.ContainsKey("previewimageheight"))
                {
                    int.Parse(item["previewimageheight"].ToString());
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    int.Parse(item["previewimagewidth"].ToString());
                }

                string test = item.ToString();

                USColorExImage colorImage = new USColorExImage();

                if (item.ContainsKey("ColorExImage"))
                {
                    // Converting the token to text and parsing it again accepts two forms: a
                    // nested JSON object prints as JSON text, and a string that holds JSON is
                    // already that text. Either way the sub-builder gets a standalone JObject.
                    colorImage = CreateUSColorExImage(JObject.Parse(item[("ColorExImage")].ToString()), directoryInfo);
                }
                // Assigned even when the key is absent. Once this point is passed, both sub-image
                // fields hold objects, which are empty when their keys are missing.
                theImage.ColorExImage = colorImage;

                USPWExImage pwImage = new USPWExImage();
                if (item.ContainsKey("PWExImage"))
                {
                    // A "PWExImage" that fails to parse throws here after ColorExImage is already
                    // set. The catch then returns the image with PWExImage still unassigned.
                    pwImage = CreateUSPWExImage(JObject.Parse(item[("PWExImage")].ToString()), directoryInfo);
                }
                theImage.PWExImage = pwImage;
                // Returned from inside the try on success. The final return below serves the
                // failure path with the same object.
                return theImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }

            return theImage;
        }


        private static TorriLin.OldUSKit.SUSBCDImage ConvertBCD2SUSBCD(OldUSKit.USImages.USBCDImage BCD)
        {
            // Builds a SUSBCDImage from a parsed BCD in three steps: the base raw-image fields,
            // the same copy with enhance-typed views, then the two converted sub-images. It has no
            // try block of its own; Create_SUSBCDImage calls it inside its try.
            TorriLin.OldUSKit.SUSBCDImage evrelioBCDImage = new TorriLin.OldUSKit.SUSBCDImage();
            OldUSKit.OldUSKit.USRawImage enhanceImage = BCD;
            if (enhanceImage != null)
            {
                TorriLin.OldUSKit.EVRELIORawImage evrelioEnhanceImage = evrelioBCDImage;
                if (evrelioEnhanceImage != null)
                {
                    OldManager.CopyUSRawImageParam2EVRELIORawImage(enhanceImage, evrelioEnhanceImage);
                }
            }
            OldUSKit.OldUSKit.USEnhanceImage bcdEnhanceImage = BCD;
            if (bcdEnhanceImage != null)
            {
                TorriLin.OldUSKit.EVRELIOEnhanceImage susbcdEnhanceImage = evrelioBCDImage;
                if (susbcdEnhanceImage != null)
                {
                    // Passes the same two objects again, typed as USEnhanceImage and
                    // EVRELIOEnhanceImage. C# overload resolution picks a manager overload for
                    // those types if one exists; otherwise the raw-image overload runs again.
                    OldManager.CopyUSRawImageParam2EVRELIORawImage(bcdEnhanceImage, susbcdEnhanceImage);
                }
            }
            // Each cast requires ConvertUS2EVRELIO to return the named type for that sub-image. A
            // mismatch throws InvalidCastException to the caller.
            evrelioBCDImage.ColorExImage = (TorriLin.OldUSKit.EVRELIOColorExImage)OldManager.ConvertUS2EVRELIO(BCD.ColorExImage);
            evrelioBCDImage.PWExImage = (TorriLin.OldUSKit.SUSPWExImage)OldManager.ConvertUS2EVRELIO(BCD.PWExImage);
            return evrelioBCDImage;
        }
        /// <summary>
        /// 根据Json创建SUSBCDImage对象
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        public static TorriLin.OldUSKit.SUSBCDImage Create_SUSBCDImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Parses like CreateUSSavedImage_USBCDImage and converts inside the try. Any failure
            // in parsing, sub-image building or conversion returns a new empty SUSBCDImage.
            USBCDImage theImage = new USBCDImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);

                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {

                    DateTime.TryParse(item["time"].ToString(), out theImage.timeCap);
                }
                MakeProbe(item, theImage);
                if (item.ContainsKey("zoom"))
                {
                    theImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    theImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    theImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    theImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    theImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    theImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
           
                if (item.ContainsKey("time"))
                {
                    theImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                theImage.rawData = rawByte;
                string t1 = item.ToString();
                

                USColorExImage colorImage = new USColorExImage();
                if (item.ContainsKey("ColorExImage"))
                {
                    colorImage = CreateUSColorExImage(JObject.Parse(item[("ColorExImage")].ToString()), directoryInfo);
                }
                theImage.ColorExImage = colorImage;


                USPWExImage pwImage = new USPWExImage();
                if (item.ContainsKey("PWExImage"))
                {
                    pwImage = CreateUSPWExImage(JObject.Parse(item[("PWExImage")].ToString()), directoryInfo);
                }
                theImage.PWExImage = pwImage;
                // The conversion runs inside the try, so its cast failures are shown and logged
                // here like parse errors.
                return ConvertBCD2SUSBCD(theImage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }

            // An empty image, so no partial BCD data reaches the caller after a failure.
            return new TorriLin.OldUSKit.SUSBCDImage();
        }





        /// <summary>
        /// 降级BCD图像函数
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private static USBCDImage CreateEVRELIOSavedImage_USBCDImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Same parsing as CreateUSSavedImage_USBCDImage, returning the kit-level USBCDImage
            // without conversion.
            USBCDImage theImage = new USBCDImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);

               
                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    
                    DateTime.TryParse(item["time"].ToString(), out theImage.timeCap);
                }
                MakeProbe(item, theImage);
                if (item.ContainsKey("zoom"))
                {
                    theImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    theImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    theImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    theImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    theImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    theImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
               
                if (item.ContainsKey("time"))
                {
                    theImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                theImage.rawData = rawByte;
                string t1 = item.ToString();

                USColorExImage colorImage = new USColorExImage();
                if (item.ContainsKey("ColorExImage"))
                {
                    colorImage = CreateUSColorExImage(JObject.Parse(item[("ColorExImage")].ToString()), directoryInfo);
                }
                theImage.ColorExImage = colorImage;

                USPWExImage pwImage = new USPWExImage();

                if (item.ContainsKey("PWExImage"))
                {
                    pwImage = CreateUSPWExImage(JObject.Parse(item[("PWExImage")].ToString()), directoryInfo);
                }
                theImage.PWExImage = pwImage;
                // On success the image carries both sub-images. The final return below hands back
                // the partial object after a failure.
                return theImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }

            return theImage;
        }

        private  static USRawImage CreateUSRawImageByJson(string imageType, JObject item, DirectoryInfo directoryInfo)
        {
            // Maps an image-type name to its kit-level builder. Names are matched exactly and
            // case-sensitively. Any other name, including null, matches no case, and null is
            // returned. The BB builder calls this with each side image's "probetype" value.
            USRawImage rawimage = null;
            switch(imageType)
            {
                case "USRawImage":
                  rawimage= CreateUSRawImage(item,directoryInfo);
                    break;
                case "USEnhanceImage":
                    rawimage = CreateUSEnhanceImage(item, directoryInfo);
                    break;
                case "USBMImage":
                    rawimage = CreateUSBMImage(item, directoryInfo);
                    break;
                case "USBMEnhanceImage":
                    rawimage = CreateUSBMEnhanceImage(item, directoryInfo);
                    break;
                case "USColorExImage":
                    rawimage = CreateUSColorExImage(item, directoryInfo);
                    break;
                case "USColorImage":
                    rawimage = CreateUSColorImage(item, directoryInfo);
                    break;
                case "USPowerExImage":
                    rawimage = CreateUSPowerExImage(item, directoryInfo);
                    break;
                case "USPWExImage":
                    rawimage = CreateUSPWExImage(item, directoryInfo);
                    break;

                case "USPowerImage":
                    rawimage = CreateUSPowerImage(item, directoryInfo);
                    break;
                case "USPWImage":
                    rawimage = CreateUSPWImage(item, directoryInfo);
                    break;
            }
            // Null for an unknown name. The ColorEx and PWEx cases can also throw instead of
            // returning, since those builders do not catch.
            return rawimage;
        }
        public static TorriLin.OldUSKit.EVRELIORawImage CreateEVRELIORawImageByJson(string imageType, JObject item, DirectoryInfo directoryInfo)
        {
            // Public counterpart that maps the same ten names to the converting builders. An
            // unknown name returns null rather than an empty image. The ColorEx and PWEx builders
            // used here have no try block, so their exceptions pass through this method.
            TorriLin.OldUSKit.EVRELIORawImage rawimage = null;
            switch (imageType)
            {
                case "USRawImage":
                    rawimage = CreateEVRELIORawImage(item, directoryInfo);
                    break;
                case "USEnhanceImage":
                    rawimage = CreateEVRELIOEnhanceImage(item, directoryInfo);
                    break;
                case "USBMImage":
                    rawimage = CreateSUSBMImage(item, directoryInfo);
                    break;
                case "USBMEnhanceImage":
                    rawimage = CreateSUSBMEnhanceImage(item, directoryInfo);
                    break;
                case "USColorExImage":
                    rawimage = CreateEVRELIOColorExImage(item, directoryInfo);
                    break;
                case "USColorImage":
                    rawimage = CreateEVRELIOColorImage(item, directoryInfo);
                    break;
                case "USPowerExImage":
                    rawimage = CreateEVRELIOPowerExImage(item, directoryInfo);
                    break;
                case "USPWExImage":
                    rawimage = CreateSUSPWExImage(item, directoryInfo);
                    break;

                case "USPowerImage":
                    rawimage = CreateEVRELIOPowerImage(item, directoryInfo);
                    break;
                case "USPWImage":
                    rawimage = CreateSUSPWImage(item, directoryInfo);
                    break;
            }
            return rawimage;
        }
        /// <summary>
        /// 降级BB图像函数
        /// </summary>
        /// <param name="item"></param>
        /// <param name="directoryInfo"></param>
        /// <returns></returns>
        private static USBBImage CreateUSSavedImage_USBBImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Builds a USBBImage from the enhance-style top-level settings plus left and right
            // sub-images from "LeftImage" and "RightImage". Each side is built by
            // CreateUSRawImageByJson, using that sub-object's "probetype" value as the image-type
            // name.
            USBBImage theImage = new USBBImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);

            
                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    DateTime.TryParse(item["time"].ToString(), out theImage.timeCap);
                }
                MakeProbe(item, theImage);
                if (item.ContainsKey("zoom"))
                {
                    theImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    theImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    theImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    theImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    theImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    theImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
               
                if (item.ContainsKey("time"))
                {
                    theImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                theImage.rawData = rawByte;
                string t1 = item.ToString();
                

                USColorExImage colorImage = new USColorExImage();
                if (item.ContainsKey("LeftImage"))
                {
                    // Re-parsing the token's text accepts either a nested object or a string
                    // holding JSON, as in the BCD builders.
                    JObject leftImageItem = JObject.Parse(item[("LeftImage")].ToString());
                    if (leftImageItem.ContainsKey("probetype"))//修改为probetype判断
                    {
                        // Example: a LeftImage whose "probetype" is "USColorImage" is built by
                        // CreateUSColorImage. A value outside the ten names sets LImage to null,
                        // and a sub-object without "probetype" leaves LImage unassigned.
                        theImage.LImage = CreateUSRawImageByJson(leftImageItem["probetype"].ToString(), leftImageItem, directoryInfo);
                    }
                }
                if (item.ContainsKey("RightImage"))
                {
                    JObject rightImageItem = JObject.Parse(item[("RightImage")].ToString());
                    if (rightImageItem.ContainsKey("probetype"))//修改为probetype判断
                    {
                        // The right side follows the same rules. An exception from a ColorEx or
                        // PWEx side builder lands in this method's catch, leaving any side already
                        // built in place.
                        theImage.RImage = CreateUSRawImageByJson(rightImageItem["probetype"].ToString(), rightImageItem, directoryInfo);

                    }


                }
            
                return theImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }

            return theImage;
        }


        public static TorriLin.OldUSKit.EVRELIORawImage CreateBase_USBBImage(JObject item, DirectoryInfo directoryInfo)
        {
            // Parses the same top-level settings as CreateUSSavedImage_USBBImage and converts the
            // USBBImage with ConvertUS2EVRELIO.
            USBBImage theImage = new USBBImage();
            try
            {
                string imagedataStr = item["imagedata"].ToString();


                string previewimagePath = string.Empty;

                byte[] rawByte = base64ToBitmap(imagedataStr);

             
                if (item.ContainsKey("probetype"))
                {
                    string probetype = item["probetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                   
                    DateTime.TryParse(item["time"].ToString(), out theImage.timeCap);
                }
                MakeProbe(item, theImage);
                if (item.ContainsKey("zoom"))
                {
                    theImage.zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("enhance"))
                {
                    theImage.enhanceLevel = int.Parse(item["enhance"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    theImage.gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("focuspos"))
                {
                    theImage.focusPos = int.Parse(item["focuspos"].ToString());
                }
                if (item.ContainsKey("dynamic"))
                {
                    theImage.dynamicRange = int.Parse(item["dynamic"].ToString());
                }
                if (item.ContainsKey("harmonic"))
                {
                    theImage.harmonic = bool.Parse(item["harmonic"].ToString());
                }
               
                if (item.ContainsKey("time"))
                {
                    theImage.timeCap = DateTime.Parse(item["time"].ToString());
                }
                theImage.rawData = rawByte;
                
                // The return type is the base EVRELIORawImage, so whatever ConvertUS2EVRELIO produces for
                // a USBBImage is passed through uncast.
                return OldManager.ConvertUS2EVRELIO(theImage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                USModels.USLog.LogInfo(ex.ToString());
            }

            // The failure fallback is an empty EVRELIOEnhanceImage, not a BB-specific type.
            return new TorriLin.OldUSKit.EVRELIOEnhanceImage();
        }


        /// <summary>
        /// 通过Base64去识别出原始二进制流
        /// </summary>
        /// <param name="base64Data"></param>
        /// <returns></returns>
        private static byte[] base64ToBitmap(string base64Data)
        {
            // Convert.FromBase64CharArray skips whitespace, so line breaks inside the payload are
            // tolerated. The remaining characters must form a valid base64 length, or
            // FormatException follows. A null argument fails on ToCharArray with a
            // NullReferenceException. Example: "AQID" decodes to the bytes 1, 2, 3.
            char[] charsdata = base64Data.ToCharArray();
            return System.Convert.FromBase64CharArray(charsdata, 0, charsdata.Length);
        }
        /// <summary>
        /// 奇怪的BGCA001字符串是有来源的，在老版本中硬盘拷贝SSID感应文件的时候是使用这个字符串来拷贝的，所以这里也用到了这个模式去对应。
        /// </summary>
        /// <param name="probeName"></param>
        /// <returns></returns>
        private static String SSIDGenerator(String probeName)
        {
            return "SX-8CT GVBGCA001";
        }

        /// <summary>
        /// 根据调用反射机制创建探头对象的类型
        /// </summary>
        /// <param name="probestring"></param>
        /// <returns></returns>
        static object CreateProbe(string probestring)
        {
            //探头类型在USKit程序集中，需要先取得该程序集
            Assembly assembly = OldUSKit.OldUSKit.USManager.GetInstance(null).GetCurrentAssembly();
            // The single-element array becomes the argument list for the probe constructor, so the
            // probe class needs a constructor that takes one string.
            String[] ssid = GenerateProbeSSID(probestring);

            String eSSID = SSIDGenerator(probestring);

            string classname = probestring;
            // ignoreCase true lets the class name match in any letter case. If the assembly has no
            // such type, CreateInstance returns null and MakeProbe stores a null probeCap. If the
            // type exists without a matching constructor, MissingMethodException is thrown.
            Object probe = assembly.CreateInstance(classname, true, System.Reflection.BindingFlags.Default, null, ssid, null, null);


            return probe;
        }

        private static string[] GenerateProbeSSID(string probestring)
        {
            // The fallback array, returned whenever the name lacks the expected three
            // dot-separated parts with a usprobe-prefixed class name, or when the remaining serial
            // is two characters or fewer.
            string[] res = new string[] { "SX-8CT BGCA001" };
            String[] arry = probestring.Split('.');
            // MakeProbe always passes "OldUSKit.OldUSKit." plus one dot-free segment, so three
            // parts is the normal case from that caller. A probename ending in a dot gives an
            // empty third part, which fails the prefix test below.
            if (arry.Length != 3)
            {


                return res;
            }
            // The prefix test is case-insensitive because of ToLower, so "USProbe", "usprobe" and
            // "UsProbe" all pass.
            if (!arry[2].ToLower().StartsWith("usprobe"))
            {
                return res;
            }
            // Replace removes every occurrence of "usprobe" in the lower-cased name, not just the
            // leading one.
            string probeSN = arry[2].ToLower().Replace("usprobe", "");//B201944
            string suffix = " BGCA001";
            if (probeSN.Length <= 2)
            {
                return res;
            }
            // Example: the class name "USProbeAB1234" gives "ab1234", then "ab-1234", which is
            // upper-cased to "AB-1234", and the result is { "AB-1234 BGCA001" }. A name like
            // "USProbeC5" leaves only "c5", which is too short, so the fallback is returned.
            string SNPrefix = probeSN.Substring(0, 2) + "-" + probeSN.Substring(2, probeSN.Length - 2);
            SNPrefix = SNPrefix.ToUpper();
            res = new string[] { SNPrefix + suffix };
            return res;
        }

        /// <summary>
        /// 根据传进来的Json，找到其中的探头描述，然后通过描述的信息来创建
        /// </summary>
        /// <param name="item"></param>
        /// <param name="theImage"></param>
        private static void MakeProbe(JObject item, USRawImage theImage)
        {
            // Does nothing without "probename", so probeCap stays as the image's constructor set
            // it. Otherwise the probe is created, configured and stored on the image.
            if (item.ContainsKey("probename"))
            {
                string probestr = item["probename"].ToString();

                // Only the last dot-separated segment is used, prefixed with the OldUSKit.OldUSKit
                // namespace. "Some.Other.USProbeAB1234" and "USProbeAB1234" therefore request the
                // same class.
                string[] probearrary = probestr.Split('.');

                // The cast throws InvalidCastException when the created object is not a USProbe. A
                // null result from CreateProbe passes the cast and ends up as a null probeCap.
                var probe = (OldUSKit.OldUSKit.USProbe)CreateProbe("OldUSKit.OldUSKit." + (probearrary.Last()));
                if (probe is OldUSKit.OldUSKit.USDTColorExProbe)
                {
                    OldUSKit.OldUSKit.USDTColorExProbe probeitem = probe as OldUSKit.OldUSKit.USDTColorExProbe;
                    if (probeitem != null)
                    {
                        if (item.ContainsKey("transducerindex"))
                        {
                            // transducerindex is honoured only for USDTColorExProbe probes. The PA
                            // flag is then applied to whichever currentProbe is active after
                            // switchTransducer, so the switch has to come first.
                            int transducerIndex = int.Parse(item["transducerindex"].ToString());
                            probeitem.switchTransducer(transducerIndex);
                            if (probeitem.currentProbe is OldUSKit.OldUSKit.USPAColorExProbe)
                            {
                                OldUSKit.OldUSKit.USPAColorExProbe paProbeitem = (OldUSKit.OldUSKit.USPAColorExProbe)probeitem.currentProbe;
                                if (paProbeitem != null)
                                {
                                    // isPAEnabled is applied only when transducerindex is present
                                    // and the selected sub-probe is a USPAColorExProbe. Otherwise
                                    // the key is ignored. A non-boolean text throws from
                                    // Boolean.Parse.
                                    if (item.ContainsKey("isPAEnabled"))
                                    {
                                        Boolean isPAEnabled = Boolean.Parse(item["isPAEnabled"].ToString());
                                        paProbeitem.setIsPAEnabled(isPAEnabled);
                                    }

                                }
                            }
                        }
                    }
                }
                if (probe is OldUSKit.OldUSKit.USColorExProbe)
                {
                    USColorExProbe clprobeitem = probe as OldUSKit.OldUSKit.USColorExProbe;
                    if (clprobeitem.duplicate() == null)
                    {
                        probe.GetCurrentProbe();
                    }

                }

                // Assigned last, after any transducer and PA setup, so the image receives the
                // probe in its configured state.
                theImage.probeCap = probe;


            }
        }

    }
}
