#region

using Newtonsoft.Json.Linq;
using IxlaRio;
using TorriLin;
using TorriLin.OldUSKit;
using OldReportLoader;
using OldUSKit.USDSC;
using FenvoDex.Controls;
using FenvoDex.Converters;
using FenvoDex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using USModels;

#endregion

namespace FenvoDex.SaveImagesToLocal
{
    public partial class LoadImagesFromLocal
    {
        /// <summary>
        /// Binds the measure's info click to the delete handler of the viewer that shows this kind
        /// of image. A null image returns before CurrentRawImage is set. Any exception is
        /// swallowed, which leaves the measure with no delete handler.
        /// </summary>
        private static void RegistDeleteFunctionForMeasure(EVRELIORawImage rawImage, USMeasure measure)
        {
            try
            {
                if (rawImage == null)
                {
                    return;
                }

                // CurrentRawImage is set before any viewer is looked up, so the measure keeps its
                // image even if a later type test or GetInstance call throws and the catch below
                // swallows it.
                measure.CurrentRawImage = rawImage;

                // Key-probe BM has to be tested before plain BM, because IsBMImage alone would
                // also match it and send it to the wrong viewer.
                if (rawImage.IsBMImage() && rawImage.IsKeyProbe())
                {
                    // Both BM branches subscribe the same handler, RemoveCurrentMeasure of the BM
                    // half viewer fetched with the key "FullScreen". Because += is used,
                    // registering the same measure twice makes one click run the handler twice.
                    measure.measureInfo.Click += USBMHalfViewer.GetInstance("FullScreen").RemoveCurrentMeasure;
                }
                else if (rawImage.IsBMImage())
                {
                    measure.measureInfo.Click += USBMHalfViewer.GetInstance("FullScreen").RemoveCurrentMeasure;
                }
                else if (rawImage.IsPWExImage())
                {
                    // PWEx images use the "FullScreen" instance of their viewer, not a default
                    // one.
                    measure.measureInfo.Click += USPWExViewer.GetInstance("FullScreen").RemoveCurrentMeasure;
                }
                else if (rawImage.IsColorImage() || rawImage.IsPowerImage())
                {
                    // The first branch that matches wins. An image that reports both colour and PW
                    // takes this branch and never reaches the PW test below.
                    measure.measureInfo.Click += USColorViewer.GetInstance().RemoveCurrentMeasure;
                }
                else if (rawImage.IsPWImage())
                {
                    // Plain PW images use the default instance of USPWViewer, not the "FullScreen"
                    // instance that PWEx images use.
                    measure.measureInfo.Click += USPWViewer.GetInstance().RemoveCurrentMeasure;
                }
                else if (rawImage.IsColorExImage() || rawImage.IsPowerExImage())
                {
                    // Colour EX and power EX images share the default USColorExViewer instance,
                    // just as plain colour and power share USColorViewer.
                    measure.measureInfo.Click += USColorExViewer.GetInstance().RemoveCurrentMeasure;
                }
                else if (rawImage.IsEnhanceImage() && rawImage.IsKeyProbe())
                {
                    // Enhanced key-probe images are tested before the SUSBBImage type test. An
                    // enhanced image that is also an SUSBBImage therefore goes to the enhance
                    // viewer when it is key-probe, and to USBBViewer when it is not.
                    measure.measureInfo.Click += USMagEnhanceViewer.GetInstance().RemoveCurrentMeasure;
                }
                else if (rawImage is SUSBBImage)
                {
                    // This is the only branch that tests the runtime type instead of calling an
                    // Is* method on the image.
                    measure.measureInfo.Click += USBBViewer.GetInstance().RemoveCurrentMeasure;
                }
                else if (rawImage.IsEnhanceImage())
                {
                    measure.measureInfo.Click += USMagEnhanceViewer.GetInstance().RemoveCurrentMeasure;
                }
                else
                {
                    // Every kind not matched above falls back to the enhance viewer, so each
                    // non-null image gets a handler unless a call throws.
                    measure.measureInfo.Click += USMagEnhanceViewer.GetInstance().RemoveCurrentMeasure;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Same dispatch as for measures, but for annotations. The handler is added with +=, so
        /// each call on the same annotation adds one more subscription. Exceptions are swallowed.
        /// </summary>
        private static void RegistDeleteFunctionForAnnotate(EVRELIORawImage rawImage, ANNOTATE AnnotateEdit)
        {
            try
            {
                if (rawImage == null)
                {
                    return;
                }

                // The branch order and viewer choice match RegistDeleteFunctionForMeasure. This
                // version sets nothing on the annotation except its Click subscription.
                if (rawImage.IsBMImage() && rawImage.IsKeyProbe())
                {
                    AnnotateEdit.Click += USBMHalfViewer.GetInstance("FullScreen").RemoveCurrentAnnotate;
                }
                else if (rawImage.IsBMImage())
                {
                    AnnotateEdit.Click += USBMHalfViewer.GetInstance("FullScreen").RemoveCurrentAnnotate;
                }
                else if (rawImage.IsPWExImage())
                {
                    // PWEx annotations also use the "FullScreen" instance, so a measure and an
                    // annotation on the same PWEx image are removed through the same viewer
                    // object.
                    AnnotateEdit.Click += USPWExViewer.GetInstance("FullScreen").RemoveCurrentAnnotate;
                }
                else if (rawImage.IsColorImage() || rawImage.IsPowerImage())
                {
                    AnnotateEdit.Click += USColorViewer.GetInstance().RemoveCurrentAnnotate;
                }
                else if (rawImage.IsPWImage())
                {
                    AnnotateEdit.Click += USPWViewer.GetInstance().RemoveCurrentAnnotate;
                }
                else if (rawImage.IsColorExImage() || rawImage.IsPowerExImage())
                {
                    AnnotateEdit.Click += USColorExViewer.GetInstance().RemoveCurrentAnnotate;
                }
                else if (rawImage.IsEnhanceImage() && rawImage.IsKeyProbe())
                {
                    AnnotateEdit.Click += USMagEnhanceViewer.GetInstance().RemoveCurrentAnnotate;
                }
                else if (rawImage is SUSBBImage)
                {
                    // An SUSBBImage that is not enhanced lands here. The dual viewer then removes
                    // the annotation from whichever side it currently shows.
                    AnnotateEdit.Click += USBBViewer.GetInstance().RemoveCurrentAnnotate;
                }
                else if (rawImage.IsEnhanceImage())
                {
                    AnnotateEdit.Click += USMagEnhanceViewer.GetInstance().RemoveCurrentAnnotate;
                }
                else
                {
                    // The fallback matches the measure version, so unknown kinds still get a
                    // remove handler on the enhance viewer.
                    AnnotateEdit.Click += USMagEnhanceViewer.GetInstance().RemoveCurrentAnnotate;
                }
            }
            catch (Exception e)
            {
            }
        }
                
        #region USBMEnhance 解析BMe报告
        /// <summary>
        /// Rebuilds an enhanced BM image from its JSON record. This never returns null. If any step
        /// throws, a message is shown and the partly filled image is returned. Common raw-image
        /// fields load first, then the enhance fields.
        /// </summary>
        private static SUSBMEnhanceImage CreateUSBMEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            // The image is created before the try so that the catch path can still return it.
            // Callers always get an object, never null.
            SUSBMEnhanceImage susbmEnhanceImage = new SUSBMEnhanceImage();
            try
            {
                // 公共信息
                LoadUSRawImageData(item, susbmEnhanceImage);

                //EnhanceImage
                LoadUSEnhanceImageData(item, susbmEnhanceImage);

                // Raw image
                var base64str_imagedata = item["imagedata"].ToString();
                // A missing "imagedata" key makes the indexer return null, and ToString then
                // throws. The load stops with only the common and enhance fields filled.
                byte[] rawdata = base64ToBitmap(base64str_imagedata);
                // The image type is read but does not affect which object is built; the type is
                // fixed by which builder the caller chose.
                if (item.ContainsKey("imagetype"))
                {
                    var str_imagetype = item["imagetype"].ToString();
                }

                //PreviewImage data
                string str_previewimage = "";
                // Without "previewimage", an empty string goes to base64ToBitmap.
                if (item.ContainsKey("previewimage"))
                {
                    str_previewimage = item["previewimage"].ToString();
                }
                byte[] previewimage = base64ToBitmap(str_previewimage);


                //previewimageindex
                string str_previewimageindex = "";
                // The index is a file name relative to the record directory's parent, not an
                // embedded image.
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }
                // The preview is looked up in the parent of the record's directory. If there is no
                // index, the path ends at that parent directory.
                var previewsource = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.BM_DSCOR, susbmEnhanceImage);

                // rawbm数据解析
                susbmEnhanceImage.rawBM = new USRawBM();
                // "rawbm" is cast to JObject. A non-object value there throws and ends the load.
                if (item.ContainsKey("rawbm") && ((JObject)item["rawbm"]).ContainsKey("bmRawLines"))
                {
                    // "bmRawLines" is enumerated as an array of objects, each needing "timeCap",
                    // "sampleline" and "sampleData". A missing key gives a null token, and
                    // ToString on it throws.
                    var rawbm = item["rawbm"]["bmRawLines"];
                    // Lines are appended in the order they appear in the file, so bmRawLines keeps
                    // that order.
                    foreach (var data in rawbm)
                    {
                        //处理timecap                                
                        var timecaptext = data["timeCap"].Parent.ToString();

                        //处理sampleline
                        var samplelinetext_str = data["sampleline"].ToString();
                        //处理samplatdata
                        var sampledata = data["sampleData"].ToString();

                        // Index [1] needs the ": " separator to be present. Without it this throws
                        // and no more lines are read.
                        var aspart = timecaptext.Split(new[] { ": " }, StringSplitOptions.RemoveEmptyEntries)[1];
                        //remove double quote

                        //if it is time
                        DateTime sampledatatime = new DateTime();
                        // The time text comes from the timeCap property (Parent), not its value. A
                        // property printed as "timeCap": "V" splits into "V" with its quotes still
                        // on, which is why TryParse strips the quotes and the fixed offsets below
                        // start at 1.
                        bool istime = false;
                        try
                        {
                            // Quotes are stripped before parsing. When parsing succeeds, the
                            // fixed-offset path below is skipped.
                            istime = DateTime.TryParse(aspart.Replace("\"", ""), out sampledatatime);
                        }
                        catch (Exception ex)
                        {
                        }

                        // Only a value that TryParse rejects is read by position, so a normally
                        // formatted time never needs the 21-character layout here.
                        if (!istime)
                        {
                            // The fixed offsets need the quoted value to be at least 21 characters
                            // long. A shorter value throws in Substring and aborts the remaining
                            // lines.
                            var strDateInfo = aspart.Substring(1, 4);

                            // The layout is a quote at 0, then year at 1–4, month at 6–7, day at
                            // 9–10, hour at 12–13, minute at 15–16, second at 18–19, and the
                            // fraction from 21 to the end, closing quote included. The separators
                            // at 5, 8, 11, 14, 17 and 20 are skipped without being checked.
                            var aspart_Length = aspart.Length;
                            // Each two- or four-character slice must be all digits (int.Parse
                            // allows surrounding spaces and a sign), or the throw ends the whole
                            // rawbm loop.
                            var year = int.Parse(strDateInfo);
                            strDateInfo = aspart.Substring(6, 2);
                            var month = int.Parse(strDateInfo);
                            strDateInfo = aspart.Substring(9, 2);
                            var day = int.Parse(strDateInfo);
                            strDateInfo = aspart.Substring(12, 2);
                            var hour = int.Parse(strDateInfo);
                            strDateInfo = aspart.Substring(15, 2);
                            var minute = int.Parse(strDateInfo);
                            strDateInfo = aspart.Substring(18, 2);
                            var second = int.Parse(strDateInfo);
                            // The fraction length is the full length minus 21. A 21-character
                            // value gives length 0 and an empty fraction, and then the trimming
                            // loop does not run.
                            var substrlen = aspart_Length - 21;
                            strDateInfo = aspart.Substring(21, substrlen);
                            var MicroSecond = 0;
                            MicroSecond = sampledatatime.Millisecond;
                            var strMicroSecond = strDateInfo.Length;
                            // tens grows by a factor of ten for each character dropped. With the
                            // fraction "4567\"", one drop leaves 4567 and tens ends at 10.
                            int tens = 1;
                            // Drops one trailing character per failed parse until the rest is
                            // numeric. tens counts the dropped characters: "123Z\"" loses two
                            // characters and gives 123 with tens = 100.
                            for (int i = 0; i < strMicroSecond; i++)
                            {
                                try
                                {
                                    // An all-non-numeric fraction loses one character per pass
                                    // until the loop count runs out, leaving MicroSecond as it was
                                    // before the loop.
                                    MicroSecond = int.Parse(strDateInfo);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    strDateInfo = strDateInfo.Remove(strDateInfo.Length - 1);
                                    tens *= 10;
                                }
                            }

                            MicroSecond *= tens;
                            MicroSecond = sampledatatime.Millisecond;
                            // The DateTime constructor throws if a component is out of range
                            // (month 13, day 32, or a millisecond outside 0–999), which ends the
                            // load at this line.
                            sampledatatime = new DateTime(year, month, day, hour, minute, second, MicroSecond);
                        }

                        //将sampdedata从string 转为byte
                        byte[] samplelinedata = Convert.FromBase64String(sampledata);

                        // Each sample line number must be an integer string, or int.Parse throws.
                        susbmEnhanceImage.rawBM.bmRawLines.Add(new USRawBMSample(
                            samplelinedata,
                            int.Parse(samplelinetext_str),
                            sampledatatime
                        ));
                    }
                }
            }
            catch (Exception e)
            {
                // The error is shown to the user and logged. The caller still gets the image with
                // whatever was loaded before the failure.
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
            }

            // This line is reached both after a full load and after the catch, so success and
            // failure return the same object.
            return susbmEnhanceImage;
        }

        /// <summary>
        /// Older-format enhanced BM record. Returns null if building the image, the preview or the
        /// marks throws.
        /// </summary>
        private static USSavedImage CreateOld_USSavedImage_USBMEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            // usSavedImage stays null unless the USSavedImage constructor below finishes, so every
            // failure in this wrapper returns null.
            USSavedImage usSavedImage = null;
            SUSBMEnhanceImage susbmEnhanceImage = new SUSBMEnhanceImage();
            try
            {
                // Replaces the empty instance created above. That instance is only kept if the
                // call throws.
                susbmEnhanceImage = OldLoadImagesFromLocal.CreateSUSBMEnhanceImage(item, directoryInfo);



                //previewimageindex
                string str_previewimageindex = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }
                // The preview is loaded separately from whatever the older builder read, and only
                // this one is placed into the saved image.
                var previewsource =
                    USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.BM_DSCOR, susbmEnhanceImage);

                //使用哪一版的测量数据解析？
                USMarkGroup markgroup = new USMarkGroup();
                // If "usmeasures" is missing, the cast passes null to GenerateUSMarkGroup.
                markgroup = GenerateUSMarkGroup((JObject)item["usmeasures"], specificDSC, susbmEnhanceImage);

                // The raw image, the measures mapped through BM_DSCOR and the preview are paired
                // here. The caller gets them as one unit or gets nothing.
                usSavedImage = new USSavedImage(susbmEnhanceImage, markgroup, previewsource);
                return usSavedImage;
            }
            catch (Exception e)
            {
                // Only failures in the older builder, the preview, the DSC or the marks reach this
                // catch.
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
                return usSavedImage;
            }
        }




        /// <summary>
        /// Current-format enhanced BM record, paired with its preview and measures. Returns null on
        /// failure.
        /// </summary>
        private static USSavedImage CreateUSSavedImage_USBMEnhanceImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage usSavedImage = null;
            SUSBMEnhanceImage susbmEnhanceImage = new SUSBMEnhanceImage();
            try
            {
                // CreateUSBMEnhanceImage catches its own errors, so a broken rawbm section still
                // produces a saved image here, holding whatever lines were read before the
                // failure.
                susbmEnhanceImage = CreateUSBMEnhanceImage(item, directoryInfo);



                //previewimageindex
                string str_previewimageindex = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }
                // Same preview lookup as inside the builder. The bitmap is read from disk a second
                // time for this wrapper.
                var previewsource =
                    USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.BM_DSCOR, susbmEnhanceImage);

                //使用哪一版的测量数据解析？
                USMarkGroup markgroup = new USMarkGroup();
                // The marks use the DSC from the enhanced image just built, so they are placed by
                // that image's own geometry.
                markgroup = GenerateUSMarkGroup((JObject)item["usmeasures"], specificDSC, susbmEnhanceImage);

                usSavedImage = new USSavedImage(susbmEnhanceImage, markgroup, previewsource);
                return usSavedImage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
                return usSavedImage;
            }
        }
        #endregion



        #region USBM 解析BM图像

        /// <summary>
        /// Rebuilds a BM image from its JSON record. Like the enhanced loader, it returns a partly
        /// filled image after showing and logging any exception.
        /// </summary>
        private static SUSBMImage CreateUSBMImage(JObject item, DirectoryInfo directoryInfo)
        {
            // As in the enhanced loader, the object exists before the try so that the catch can
            // return it.
            SUSBMImage susbmImage = new SUSBMImage();
            try
            {
                // 公共信息
                LoadUSRawImageData(item, susbmImage);

                // Raw image
                var base64str_imagedata = item["imagedata"].ToString();
                // The decoded pixels are held in a local and stored on RawData only after the map
                // table, zoom, gain and time fields. A throw in between leaves RawData unset.
                byte[] rawdata = base64ToBitmap(base64str_imagedata);
                if (item.ContainsKey("imagetype"))
                {
                    var str_imagetype = item["imagetype"].ToString();
                }

                // maptable
                if (item.ContainsKey("maptable"))
                {
                    // ParseMaptableFromStr receives the token's JSON text. If it throws, the rest
                    // of the record, raw data included, is not loaded.
                    var str_maptable = item["maptable"].ToString();
                    // The map table is only replaced when the key exists. Otherwise the default
                    // from the constructor stays.
                    susbmImage.MapTable = susbmImage.ParseMaptableFromStr(str_maptable);
                }


                // time
                if (item.ContainsKey("time"))
                {
                    var str_time = item["time"].ToString();
                    // An unparsable "time" leaves TimeCap at default here. The second read below
                    // uses DateTime.Parse, which throws for the same text.
                    DateTime.TryParse(str_time, out susbmImage.TimeCap);
                }

                //probe zoom
                string str_probezoom = "";
                if (item.ContainsKey("zoom"))
                {
                    str_probezoom = item["zoom"].ToString();
                    // Zoom and gain must be integer strings. A fractional value throws and stops
                    // the load.
                    susbmImage.Zoom = int.Parse(str_probezoom);
                }

                // gain
                if (item.ContainsKey("gain"))
                {
                    var str_imagegain = item["gain"].ToString();
                    // The gain is stored as an integer, so a value written as "5.0" throws here.
                    susbmImage.Gain = int.Parse(str_imagegain);
                }

                // time
                if (item.ContainsKey("time"))
                {
                    // This second read overwrites the TimeCap from the first one with a value
                    // parsed from the same text, so a value that parses ends up the same both
                    // times.
                    var str_imgtime = item["time"].ToString();
                    susbmImage.TimeCap = DateTime.Parse(str_imgtime);
                }

                // dynamic probezoom
                if (item.ContainsKey("DP"))
                {
                    // "DP" and "GN" are read after "zoom" and "gain", so they win when both are
                    // present. With zoom 2 and DP 3, Zoom ends at 3.
                    var str_imagedp = item["DP"].ToString();
                    susbmImage.Zoom = int.Parse(str_imagedp);
                }

                // dynamic gain
                if (item.ContainsKey("GN"))
                {
                    var str_imagegn = item["GN"].ToString();
                    susbmImage.Gain = int.Parse(str_imagegn);
                }

                //Raw image data
                susbmImage.RawData = rawdata;

                //PreviewImage data
                string str_previewimage = "";
                if (item.ContainsKey("previewimage"))
                {
                    str_previewimage = item["previewimage"].ToString();
                }

                // The preview is decoded here even though the saved image's preview comes from the
                // file named by previewimageindex.
                var previewimage = base64ToBitmap(str_previewimage);


                if (item.ContainsKey("previewimageheight"))
                {
                    var str_previewimageheight = item["previewimageheight"].ToString();
                    // The parsed height is not stored. A non-integer value still throws and ends
                    // the load.
                    int.Parse(str_previewimageheight);
                }

                if (item.ContainsKey("previewimagewidth"))
                {
                    var str_previewimageWidth = item["previewimagewidth"].ToString();
                    int.Parse(str_previewimageWidth);
                }

                //previewimageindex
                string str_previewimageindex = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }

                // A missing index leaves an empty name, so the path is the parent directory
                // followed by a backslash.
                var previewsource =
                    USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.BM_DSCOR, susbmImage);

                // rawbm数据解析
                susbmImage.rawBM = new USRawBM();
                // rawBM is replaced before the check, so a record without "rawbm" gets an empty
                // USRawBM instead of keeping one from the constructor.
                if (item.ContainsKey("rawbm") && ((JObject)item["rawbm"]).ContainsKey("bmRawLines"))
                {
                    var rawbm = item["rawbm"]["bmRawLines"];
                    foreach (var data in rawbm)
                    {
                        //处理timecap                                
                        var timecaptext = data["timeCap"].Parent.ToString();

                        //处理sampleline
                        var samplelinetext_str = data["sampleline"].ToString();
                        //处理samplatdata
                        var sampledata = data["sampleData"].ToString();

                        // Unlike the enhanced loader, the fixed-offset date path below runs even
                        // when TryParse succeeds. The value must therefore always be at least 21
                        // characters long.
                        var aspart = timecaptext.Split(new[] { ": " }, StringSplitOptions.RemoveEmptyEntries)[1];
                        //remove double quote

                        DateTime sampledatatime = new DateTime();
                        // aspart is the quoted text, as in the enhanced loader, and TryParse sees
                        // it with the quotes removed.
                        bool istime = false;
                        try
                        {
                            istime = DateTime.TryParse(aspart.Replace("\"", ""), out sampledatatime);
                        }
                        catch (Exception ex)
                        {
                        }

                        // This fixed-offset read runs for every line, so each timeCap value must
                        // fit the 21-character layout even when TryParse has already succeeded.
                        var strDateInfo = aspart.Substring(1, 4);

                        var aspart_Length = aspart.Length;
                        var year = int.Parse(strDateInfo);
                        // When TryParse succeeded, each component is replaced by the parsed one,
                        // but the slice before it must still parse as an integer.
                        year = istime ? sampledatatime.Year : year;
                        strDateInfo = aspart.Substring(6, 2);
                        var month = int.Parse(strDateInfo);
                        month = istime ? sampledatatime.Month : month;
                        strDateInfo = aspart.Substring(9, 2);
                        var day = int.Parse(strDateInfo);
                        day = istime ? sampledatatime.Day : day;
                        strDateInfo = aspart.Substring(12, 2);
                        var hour = int.Parse(strDateInfo);
                        hour = istime ? sampledatatime.Hour : hour;
                        strDateInfo = aspart.Substring(15, 2);
                        var minute = int.Parse(strDateInfo);
                        minute = istime ? sampledatatime.Minute : minute;
                        strDateInfo = aspart.Substring(18, 2);
                        var second = int.Parse(strDateInfo);
                        second = istime ? sampledatatime.Second : second;
                        // The fraction covers everything from offset 21 onward, including the
                        // closing quote, so at least one trailing character is usually trimmed.
                        var substrlen = aspart_Length - 21;
                        strDateInfo = aspart.Substring(21, substrlen);
                        var MicroSecond = 0;
                        var strMicroSecond = strDateInfo.Length;
                        int tens = 1;
                        // Trims trailing non-numeric characters the same way as the enhanced
                        // loader, counting them in tens.
                        for (int i = 0; i < strMicroSecond; i++)
                        {
                            try
                            {
                                MicroSecond = int.Parse(strDateInfo);
                                break;
                            }
                            catch (Exception ex)
                            {
                                strDateInfo = strDateInfo.Remove(strDateInfo.Length - 1);
                                tens *= 10;
                            }
                        }

                        MicroSecond *= tens;
                        MicroSecond = sampledatatime.Millisecond;
                        // When TryParse succeeded, the year-to-second fields come from the parsed
                        // value; otherwise they come from the fixed slices.
                        sampledatatime = new DateTime(year, month, day, hour, minute, second, MicroSecond);

                        //将sampdedata从string 转为byte
                        byte[] samplelinedata = Convert.FromBase64String(sampledata);

                        // sampleline must be an integer string. Its base64 sample data is decoded
                        // just above, and invalid base64 throws FormatException.
                        susbmImage.rawBM.bmRawLines.Add(new USRawBMSample(
                            samplelinedata,
                            int.Parse(samplelinetext_str),
                            sampledatatime
                        ));
                    }
                }

                // A complete load returns from inside the try; the return after the catch serves
                // only the failure path.
                return susbmImage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
            }

            return susbmImage;
        }

        /// <summary>
        /// Current-format BM record. The common raw-image fields are loaded a second time after
        /// CreateUSBMImage, so the record's values are applied again over what that call set.
        /// </summary>
        private static USSavedImage CreateUSSavedImage_USBMImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage usSavedImage = null;
            SUSBMImage susbmImage = new SUSBMImage();
            try
            {
                // CreateUSBMImage already ran LoadUSRawImageData and handles its own exceptions.
                // The call right after this one applies the record's common fields over the
                // returned image a second time.
                susbmImage = CreateUSBMImage(item, directoryInfo);
                // 公共信息
                LoadUSRawImageData(item, susbmImage);

                //previewimageindex
                string str_previewimageindex = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }
                var previewsource =
                    USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.BM_DSCOR, susbmImage);

                //使用哪一版的测量数据解析？
                USMarkGroup markgroup = new USMarkGroup();
                // An empty mark group is created first and then replaced by the parsed one.
                markgroup = GenerateUSMarkGroup((JObject)item["usmeasures"], specificDSC, susbmImage);

                // The saved image takes the BM image just built. If CreateUSBMImage failed
                // partway, that image is still partly filled.
                usSavedImage = new USSavedImage(susbmImage, markgroup, previewsource);
                return usSavedImage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
                return usSavedImage;
            }
        }


        /// <summary>
        /// Older-format BM record, built by OldLoadImagesFromLocal. Returns null on failure.
        /// </summary>
        private static USSavedImage CreateOld_USSavedImage_USBMImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage usSavedImage = null;
            SUSBMImage susbmImage = new SUSBMImage();
            try
            {
                // The older builder's error handling is its own; whatever it returns is used here
                // as the BM image.
                susbmImage = OldLoadImagesFromLocal.CreateSUSBMImage(item, directoryInfo);

                //previewimageindex
                string str_previewimageindex = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }
                var previewsource =
                    USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.BM_DSCOR, susbmImage);

                //使用哪一版的测量数据解析？
                USMarkGroup markgroup = new USMarkGroup();
                // BM images use BM_DSCOR to map measures, while colour images use
                // GENERAL_VIEWER_DSCOR.
                markgroup = GenerateUSMarkGroup((JObject)item["usmeasures"], specificDSC, susbmImage);

                // Reached only when the preview, DSC and marks all succeeded.
                usSavedImage = new USSavedImage(susbmImage, markgroup, previewsource);
                return usSavedImage;
            }
            catch (Exception e)
            {
                // The message box is modal, so loading the next record waits until the user closes
                // it.
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
                return usSavedImage;
            }
        }
        #endregion

        #region USColorEx 解析彩色（EX）图像

        /// <summary>
        /// Colour EX record. The preview height and width are only checked to be integers: a
        /// non-integer throws, and null is returned.
        /// </summary>
        private static USSavedImage CreateUSSavedImage_USColorExImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage usSavedImage = null;
            try
            {
                // This empty instance is replaced at once by the builder's result.
                EVRELIOColorExImage evrelioColorExImage = new EVRELIOColorExImage();
                evrelioColorExImage = CreateUSColorExImage(item, directoryInfo);

                //previewimageheight
                if (item.ContainsKey("previewimageheight"))
                {
                    var str_previewimageheight = item["previewimageheight"].ToString();
                    // The parse only checks the value. Neither dimension is passed on to the
                    // preview or the image.
                    int.Parse(str_previewimageheight);
                }

                //previewimagewidth
                if (item.ContainsKey("previewimagewidth"))
                {
                    var str_previewimageWidth = item["previewimagewidth"].ToString();
                    int.Parse(str_previewimageWidth);
                }
                //previewimageindex
                string str_previewimageindex = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }
                var previewsource =
                    USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, evrelioColorExImage);

                //使用哪一版的测量数据解析？
                USMarkGroup markgroup = new USMarkGroup();
                // Because of the explicit cast, a "usmeasures" value that is not an object throws,
                // and this wrapper then returns null.
                markgroup = GenerateUSMarkGroup((JObject)item["usmeasures"], specificDSC, evrelioColorExImage);

                usSavedImage = new USSavedImage(evrelioColorExImage, markgroup, previewsource);

                return usSavedImage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
                return usSavedImage;
            }
        }


        /// <summary>
        /// Older-format colour EX record. Identical to the current path except for the image
        /// builder.
        /// </summary>
        private static USSavedImage CreateOld_USSavedImage_USColorExImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage usSavedImage = null;
            try
            {
                EVRELIOColorExImage evrelioColorExImage = new EVRELIOColorExImage();
                // Apart from this builder call, every step matches the current-format colour EX
                // wrapper, so a change to one usually has to be made in both.
                evrelioColorExImage = OldLoadImagesFromLocal.CreateEVRELIOColorExImage(item, directoryInfo);

                //previewimageheight
                if (item.ContainsKey("previewimageheight"))
                {
                    var str_previewimageheight = item["previewimageheight"].ToString();
                    int.Parse(str_previewimageheight);
                }

                //previewimagewidth
                if (item.ContainsKey("previewimagewidth"))
                {
                    var str_previewimageWidth = item["previewimagewidth"].ToString();
                    int.Parse(str_previewimageWidth);
                }
                //previewimageindex
                string str_previewimageindex = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }
                var previewsource =
                    USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, evrelioColorExImage);

                //使用哪一版的测量数据解析？
                USMarkGroup markgroup = new USMarkGroup();
                // The marks are built against the image from the older builder, using the same
                // GENERAL_VIEWER_DSCOR mapping as the current-format path.
                markgroup = GenerateUSMarkGroup((JObject)item["usmeasures"], specificDSC, evrelioColorExImage);

                usSavedImage = new USSavedImage(evrelioColorExImage, markgroup, previewsource);

                return usSavedImage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
                return usSavedImage;
            }
        }
        #endregion

        #region USColor 解析彩色图像

        /// <summary>
        /// Rebuilds a colour Doppler image. Every RawColor field is read only when a "rawcolor"
        /// object exists. Inside that block, nested keys are read first and top-level keys second,
        /// so a top-level key overrides its nested twin.
        /// </summary>
        private static EVRELIOColorImage CreateUSColorImage(JObject item, DirectoryInfo directoryInfo)
        {
            // The object is created outside the try so that the catch still returns a usable
            // colour image with whatever was read before the failure.
            EVRELIOColorImage evrelioColorImage = new EVRELIOColorImage();
            try
            {
                // 公共信息
                LoadUSRawImageData(item, evrelioColorImage);

                // EnhancedImage: 只负责提取方法，没有数据
                LoadUSEnhanceImageData(item, evrelioColorImage);

                // The image type is read and dropped, as in the BM loaders.
                if (item.ContainsKey("imagetype"))
                {
                    var str_imagetype = item["imagetype"].ToString();
                }

                //previewimageindex
                string str_previewimageindex = "";
                // The preview index read here is not used by this builder; the wrapper reads it
                // again for the preview.
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }

                //RawColor
                string str_previewimage = "";
                // RawColor is always replaced, so an image without "rawcolor" ends up with an
                // empty EVRELIORawColor rather than null.
                evrelioColorImage.RawColor = new EVRELIORawColor();
                if (item.ContainsKey("rawcolor"))
                {
                    //colordata
                    if (((JObject)item["rawcolor"]).ContainsKey("colordata"))
                    {
                        // Missing or invalid base64 throws FormatException, and the remaining
                        // colour fields are skipped.
                        byte[] byte_colordata =
                            Convert.FromBase64String(item["rawcolor"]["colordata"].ToString());
                        // The signed copy has the same length as the decoded bytes. Each value
                        // keeps its bits, so a negative result shows a high byte.
                        sbyte[] sbyte_colordata = new sbyte[byte_colordata.Length];
                        // BlockCopy copies the bits unchanged. Byte 200 becomes sbyte -56, and 127
                        // stays 127.
                        Buffer.BlockCopy(byte_colordata, 0, sbyte_colordata, 0, byte_colordata.Length);
                        evrelioColorImage.RawColor.ColorData = sbyte_colordata;
                    }

                    //samplestart
                    if (((JObject)item["rawcolor"]).ContainsKey("samplestart"))
                    {
                        // samplestart, sampleend, steerdegree, colorgain, focuspos, linestart,
                        // lineend and prf must all be integer strings. A fractional or empty value
                        // throws at its field.
                        evrelioColorImage.RawColor.SampleStart =
                            int.Parse(item["rawcolor"]["samplestart"].ToString());
                    }


                    //sampleend
                    if (((JObject)item["rawcolor"]).ContainsKey("sampleend"))
                    {
                        evrelioColorImage.RawColor.SampleEnd = int.Parse(item["rawcolor"]["sampleend"].ToString());
                    }

                    //steerdegree
                    if (((JObject)item["rawcolor"]).ContainsKey("steerdegree"))
                    {
                        evrelioColorImage.RawColor.SteerDegree =
                            int.Parse(item["rawcolor"]["steerdegree"].ToString());
                    }

                    //lines
                    if (((JObject)item["rawcolor"]).ContainsKey("lines"))
                    {
                        var strlines = item["rawcolor"]["lines"].ToString();
                        // "[1, 2, 3]" becomes " 1, 2, 3 ", which splits into three parts.
                        // int.Parse accepts the surrounding whitespace and newlines. "[]" gives
                        // one blank part, int.Parse throws, and the load ends.
                        var strlinessplit = strlines.Replace('[', ' ').Replace(']', ' ').Split(',');
                        // One entry per comma-separated part, so "[4, 5]" gives an array of length
                        // 2 holding 4 and 5.
                        int[] int_lines = new int[strlinessplit.Length];
                        for (int i = 0; i < strlinessplit.Length; i++)
                        {
                            // A trailing comma, as in "[1,2,]", leaves a blank last part, and
                            // parsing it throws.
                            int_lines[i] = int.Parse(strlinessplit[i]);
                        }

                        evrelioColorImage.RawColor.Lines = int_lines;
                    }

                    //colorgain
                    if (((JObject)item["rawcolor"]).ContainsKey("colorgain"))
                    {
                        evrelioColorImage.RawColor.Gain = int.Parse(item["rawcolor"]["colorgain"].ToString());
                    }


                    //focuspos
                    if (((JObject)item["rawcolor"]).ContainsKey("focuspos"))
                    {
                        evrelioColorImage.RawColor.FocusPos = int.Parse(item["rawcolor"]["focuspos"].ToString());
                    }

                    //linestart
                    if (((JObject)item["rawcolor"]).ContainsKey("linestart"))
                    {
                        evrelioColorImage.RawColor.LineStart =
                            int.Parse(item["rawcolor"]["linestart"].ToString());
                    }

                    //lineend
                    if (((JObject)item["rawcolor"]).ContainsKey("lineend"))
                    {
                        evrelioColorImage.RawColor.LineEnd = int.Parse(item["rawcolor"]["lineend"].ToString());
                    }

                    //prf
                    if (((JObject)item["rawcolor"]).ContainsKey("prf"))
                    {
                        // PRF is read as an int, unlike F0 just below, which is read as a double.
                        evrelioColorImage.RawColor.PRF = int.Parse(item["rawcolor"]["prf"].ToString());
                    }

                    //f0
                    if (((JObject)item["rawcolor"]).ContainsKey("f0"))
                    {
                        // double.Parse uses the current culture. A decimal separator that does not
                        // match it throws or misreads F0.
                        evrelioColorImage.RawColor.F0 = double.Parse(item["rawcolor"]["f0"].ToString());
                    }

                    //interpolatecolordata
                    if (((JObject)item["rawcolor"]).ContainsKey("interpolatecolordata"))
                    {
                        // The interpolated data goes through the same unsigned-to-signed copy as
                        // ColorData, so both arrays share one signed byte format.
                        byte[] byte_colordata =
                            Convert.FromBase64String(item["rawcolor"]["interpolatecolordata"].ToString());
                        sbyte[] sbyte_colordata = new sbyte[byte_colordata.Length];
                        Buffer.BlockCopy(byte_colordata, 0, sbyte_colordata, 0, byte_colordata.Length);
                        evrelioColorImage.RawColor.InterpolatedColorData = sbyte_colordata;
                    }

                    //imagedata
                    if (item.ContainsKey("colordata"))
                    {
                        // These top-level keys are only looked at when "rawcolor" exists. A record
                        // with top-level colour fields but no "rawcolor" keeps an empty RawColor.
                        byte[] byte_colordata =
                            Convert.FromBase64String(item["colordata"].ToString());
                        sbyte[] sbyte_colordata = new sbyte[byte_colordata.Length];
                        Buffer.BlockCopy(byte_colordata, 0, sbyte_colordata, 0, byte_colordata.Length);
                        evrelioColorImage.RawColor.ColorData = sbyte_colordata;
                    }

                    //samplestart
                    if (item.ContainsKey("samplestart"))
                    {
                        // As with every top-level key in this block, this overwrites the nested
                        // value set above when both are present.
                        evrelioColorImage.RawColor.SampleStart = int.Parse(item["samplestart"].ToString());
                    }


                    //sampleend
                    if (item.ContainsKey("sampleend"))
                    {
                        evrelioColorImage.RawColor.SampleEnd = int.Parse(item["sampleend"].ToString());
                    }

                    //steerdegree
                    if (item.ContainsKey("steerdegree"))
                    {
                        evrelioColorImage.RawColor.SteerDegree = int.Parse(item["steerdegree"].ToString());
                    }

                    //lines
                    if (item.ContainsKey("lines"))
                    {
                        // Top-level lines are split the same way as the nested ones, and a blank
                        // part throws in the same way.
                        var strlines = item["lines"].ToString();
                        var strlinessplit = strlines.Replace('[', ' ').Replace(']', ' ').Split(',');
                        int[] int_lines = new int[strlinessplit.Length];
                        for (int i = 0; i < strlinessplit.Length; i++)
                        {
                            int_lines[i] = int.Parse(strlinessplit[i]);
                        }

                        evrelioColorImage.RawColor.Lines = int_lines;
                    }

                    //colorgain
                    if (item.ContainsKey("colorgain"))
                    {
                        // The top-level key for the colour gain is "colorgain", and it sets
                        // RawColor.Gain, not the image's own gain from the common fields.
                        evrelioColorImage.RawColor.Gain = int.Parse(item["colorgain"].ToString());
                    }


                    //focuspos
                    if (item.ContainsKey("focuspos"))
                    {
                        evrelioColorImage.RawColor.FocusPos = int.Parse(item["focuspos"].ToString());
                    }

                    //linestart
                    if (item.ContainsKey("linestart"))
                    {
                        evrelioColorImage.RawColor.LineStart = int.Parse(item["linestart"].ToString());
                    }

                    //lineend
                    if (item.ContainsKey("lineend"))
                    {
                        evrelioColorImage.RawColor.LineEnd = int.Parse(item["lineend"].ToString());
                    }

                    //prf
                    if (item.ContainsKey("prf"))
                    {
                        evrelioColorImage.RawColor.PRF = int.Parse(item["prf"].ToString());
                    }

                    //f0
                    if (item.ContainsKey("f0"))
                    {
                        evrelioColorImage.RawColor.F0 = double.Parse(item["f0"].ToString());
                    }

                    //interpolatecolordata
                    if (item.ContainsKey("interpolatecolordata"))
                    {
                        // The top-level interpolated data likewise replaces the nested copy.
                        byte[] byte_colordata =
                            Convert.FromBase64String(item["interpolatecolordata"].ToString());
                        sbyte[] sbyte_colordata = new sbyte[byte_colordata.Length];
                        Buffer.BlockCopy(byte_colordata, 0, sbyte_colordata, 0, byte_colordata.Length);
                        evrelioColorImage.RawColor.InterpolatedColorData = sbyte_colordata;
                    }
                }

                //PreviewImage data
                if (item.ContainsKey("previewimage"))
                {
                    // The preview is read after all RawColor fields, so a bad preview string does
                    // not undo the colour data already set.
                    str_previewimage = item["previewimage"].ToString();
                }

                // The decoded preview is not stored on the image; the wrapper loads the preview
                // file separately.
                var previewimage = base64ToBitmap(str_previewimage);

                // A complete load returns here; the return after the catch covers the failure path
                // with the same object.
                return evrelioColorImage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
            }

            return evrelioColorImage;
        }

        /// <summary>
        /// Current-format colour record with preview and measures. Returns null if anything throws.
        /// </summary>
        private static USSavedImage CreateUSSavedImage_USColorImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage usSavedImage = null;
            try
            {
                EVRELIOColorImage evrelioColorImage = new EVRELIOColorImage();
                // CreateUSColorImage handles its own exceptions, so this call itself does not
                // reach the catch below.
                evrelioColorImage = CreateUSColorImage(item, directoryInfo);

                //previewimageindex
                string str_previewimageindex = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    str_previewimageindex = item["previewimageindex"].ToString();
                }
                var previewsource =
                    USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + @"\" + str_previewimageindex);

                // dsc 解析
                var specificDSC = GetDSC(NKDscKeys.GENERAL_VIEWER_DSCOR, evrelioColorImage);

                //使用哪一版的测量数据解析？
                USMarkGroup markgroup = new USMarkGroup();
                // A colour image whose RawColor stayed empty still gets its measures mapped
                // through GENERAL_VIEWER_DSCOR.
                markgroup = GenerateUSMarkGroup((JObject)item["usmeasures"], specificDSC, evrelioColorImage);

                // Reached only when the preview, DSC and marks all succeeded. Any earlier throw
                // leaves usSavedImage null for the caller.
                usSavedImage = new USSavedImage(evrelioColorImage, markgroup, previewsource);

                return usSavedImage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
                return usSavedImage;
            }
        }
        #endregion
    }
}
