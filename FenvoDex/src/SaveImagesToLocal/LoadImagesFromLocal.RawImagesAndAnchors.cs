/*
 * Rebuilds saved ultrasound images from JSON items stored in a local folder. The three
 * USSavedImage builders each turn one JObject into an image object, load a preview bitmap from the
 * folder's parent directory, derive a DSC from that image with GENERAL_VIEWER_DSCOR, and pass
 * item["usmeasures"] with that DSC to GenerateUSMarkGroup before wrapping image, marks and preview
 * together. The DSC is requested only after the image's fields are filled, because GetDSC reads
 * that image. The two anchor helpers walk a measure's JSON object and add one anchor per point
 * entry through GetDSCPoint.
 */
using Newtonsoft.Json.Linq;
using TorriLin;
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using FenvoDex.Converters;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using USMeasures;
using FenvoDex.Model;
using static USModels.NKDscKeys;
using USModels;
using Panuon.UI.Silver;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using TorriLin.EVRELIOImages;
using Dicom;
using System.Security.AccessControl;
using System.IO.Compression;


namespace FenvoDex.SaveImagesToLocal
{
    public partial class LoadImagesFromLocal
    {
        /// <summary>
        /// Builds a saved image from a magnetic-image item: CreateEVRELIOMagneticImage fills the
        /// image, and then the DSC, the marks and the preview follow in that order; any exception
        /// is shown, logged and turned into a null result.
        /// </summary>
        private static USSavedImage CreateUSSavedImage_EVRELIOMagneticImage(JObject item, DirectoryInfo directoryInfo)
        {
            USSavedImage usSavedimage = null;
            try
            {
                EVRELIOMagneticImage evrelioMagneticImage = new EVRELIOMagneticImage();
                evrelioMagneticImage = CreateEVRELIOMagneticImage(item, directoryInfo);


                USDSCor currentUSDSCor = GetDSC(GENERAL_VIEWER_DSCOR, evrelioMagneticImage);

                USMarkGroup usMarkGroup1 = new USMarkGroup();

                // The cast requires "usmeasures" to be a JSON object; any other token type throws
                // InvalidCastException, which lands in the catch block.
                usMarkGroup1 = GenerateUSMarkGroup((JObject)item["usmeasures"], currentUSDSCor, evrelioMagneticImage);
                string previewPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    previewPath = item["previewimageindex"].ToString();
                }
                // The preview path is relative to the parent of directoryInfo. For example,
                // C:\data\case1\images with previewimageindex "preview\0.png" gives
                // C:\data\case1\preview\0.png. Without the key, the path is the parent folder
                // followed by a trailing backslash.
                BitmapSource bitmapImgOld = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewPath);

                usSavedimage = new USSavedImage(evrelioMagneticImage, usMarkGroup1, bitmapImgOld);

                return usSavedimage;
            }
            catch (Exception e)
            {
                // The full exception text is shown to the user and logged, and the method falls
                // through to return null.
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());

            }
            return usSavedimage;
        }

        /// <summary>
        /// Decodes the base64 "imagedata" into RawData and copies the optional acquisition fields.
        /// On failure it returns the partly filled object rather than null, so callers get no
        /// signal beyond the message box.
        /// </summary>
        private static EVRELIORawImage CreateUSRawImage(JObject item, DirectoryInfo directoryInfo)
        {
            EVRELIORawImage evrelioRawImage = new EVRELIORawImage();
            try
            {
                // A missing "imagedata" key makes item["imagedata"] null, and ToString then
                // throws. The exception is caught below.
                byte[] buffers = base64ToBitmap(item["imagedata"].ToString());

                if (item.ContainsKey("imagetype"))
                {
                    item["imagetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    // TryParse never throws, but the same key is read again further down with
                    // DateTime.Parse, so a malformed time still ends in the catch block.
                    DateTime.TryParse(item["time"].ToString(), out evrelioRawImage.TimeCap);
                }
                if (item.ContainsKey("zoom"))
                {
                    // int.Parse rejects values such as "1.5" with a FormatException. Fields
                    // assigned before the failing key keep their values in the returned object.
                    evrelioRawImage.Zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("maptable"))
                {
                    evrelioRawImage.MapTable = evrelioRawImage.ParseMaptableFromStr(item["maptable"].ToString());
                }
                if (item.ContainsKey("nominaldepth"))
                {
                    evrelioRawImage.NominalDepth = double.Parse(item["nominaldepth"].ToString());
                }
                if (item.ContainsKey("frequency"))
                {
                    evrelioRawImage.Frequency = double.Parse(item["frequency"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    evrelioRawImage.Gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    evrelioRawImage.TimeCap = DateTime.Parse(item["time"].ToString());
                }

                // RawData is assigned last, so if any earlier parse throws, the returned object
                // has no raw data.
                evrelioRawImage.RawData = buffers;
                return evrelioRawImage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
            }
            return evrelioRawImage;
        }

        /// <summary>
        /// Builds a saved image from a raw-image item in the current format. LoadUSRawImageData
        /// runs first, and the explicit keys below are then copied onto the same object before the
        /// preview, DSC and marks are produced.
        /// </summary>
        private static USSavedImage CreateUSSavedImage_USRawImage(JObject item, DirectoryInfo directoryInfo)
        {

            USSavedImage usSavedimage = null;
            try
            {
                byte[] buffers = base64ToBitmap(item["imagedata"].ToString());



                EVRELIORawImage evrelioRawImage = new EVRELIORawImage();


                // Where LoadUSRawImageData sets the same fields, the assignments below run after
                // it and overwrite them, so the keys read here take effect.
                LoadUSRawImageData(item, evrelioRawImage);

                if (item.ContainsKey("imagetype"))
                {
                    item["imagetype"].ToString();
                }

                if (item.ContainsKey("time"))
                {
                    DateTime.TryParse(item["time"].ToString(), out evrelioRawImage.TimeCap);
                }
                if (item.ContainsKey("ssid"))
                {
                    string ssid = item["ssid"].ToString();

                    // Among the builders shown, "ssid" is copied only in this one.
                    evrelioRawImage.SSID = ssid;
                }
                if (item.ContainsKey("zoom"))
                {
                    evrelioRawImage.Zoom = int.Parse(item["zoom"].ToString());
                }
                if (item.ContainsKey("maptable"))
                {
                    evrelioRawImage.MapTable = evrelioRawImage.ParseMaptableFromStr(item["maptable"].ToString());
                }

                if (item.ContainsKey("nominaldepth"))
                {
                    evrelioRawImage.NominalDepth = double.Parse(item["nominaldepth"].ToString());
                }
                if (item.ContainsKey("frequency"))
                {
                    evrelioRawImage.Frequency = double.Parse(item["frequency"].ToString());
                }
                if (item.ContainsKey("gain"))
                {
                    evrelioRawImage.Gain = int.Parse(item["gain"].ToString());
                }
                if (item.ContainsKey("time"))
                {
                    evrelioRawImage.TimeCap = DateTime.Parse(item["time"].ToString());
                }

                evrelioRawImage.RawData = buffers;
                string previewPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    previewPath = item["previewimageindex"].ToString();
                }
                BitmapSource bitmapImgOld = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewPath);


                CreateUSRawImage(item, directoryInfo);

                USDSCor currentUSDSCor = GetDSC(GENERAL_VIEWER_DSCOR, evrelioRawImage);

                USMarkGroup usMarkGroup1 = new USMarkGroup();

                // The marks use the DSC built from evrelioRawImage after all its fields, including
                // zoom and depth, are applied.
                usMarkGroup1 = GenerateUSMarkGroup((JObject)item["usmeasures"], currentUSDSCor, evrelioRawImage);


                usSavedimage = new USSavedImage(evrelioRawImage, usMarkGroup1, bitmapImgOld);

                return usSavedimage;
            }
            catch (Exception e)
            {
                // On any failure the user sees the exception, it is logged, and null is returned
                // instead of a partial saved image.
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());

            }

            return usSavedimage;
        }

        /// <summary>
        /// Handles the older raw-image format by delegating image construction to
        /// OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIORawImage. The preview, DSC and mark
        /// steps are the same as in the current-format builder.
        /// </summary>
        private static USSavedImage CreateOld_USSavedImage_USRawImage(JObject item, DirectoryInfo directoryInfo)
        {

            USSavedImage usSavedimage = null;
            try
            {
                EVRELIORawImage evrelioRawImage = new EVRELIORawImage();

                evrelioRawImage = OldReportLoader.OldLoadImagesFromLocal.CreateEVRELIORawImage(item, directoryInfo);

                //兼容旧格式
                string previewPath = "";
                if (item.ContainsKey("previewimageindex"))
                {
                    previewPath = item["previewimageindex"].ToString();
                }
                BitmapSource bitmapImgOld = USImageConverter.GetBitmapSource(directoryInfo.Parent.FullName + "\\" + previewPath);


                // The DSC comes from the image returned by the old loader, so marks are placed
                // using whatever fields that loader filled.
                USDSCor currentUSDSCor = GetDSC(GENERAL_VIEWER_DSCOR, evrelioRawImage);


                USMarkGroup usMarkGroup1 = new USMarkGroup();
                usMarkGroup1 = GenerateUSMarkGroup((JObject)item["usmeasures"], currentUSDSCor, evrelioRawImage);


                usSavedimage = new USSavedImage(evrelioRawImage, usMarkGroup1, bitmapImgOld);

                return usSavedimage;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                USLog.LogInfo(e.ToString());
            }
            return usSavedimage;
        }

        /// <summary>
        /// Adds one anchor for every property whose key parses as an integer, in the JSON property
        /// order. For example, {"value":…, "0":{…}, "1":{…}, "label":…} adds two anchors, and
        /// "label" is ignored because it is neither skipped explicitly nor numeric.
        /// </summary>
        private static void AddScreenPointAnchorFromJObject(USMeasure currentMeasure, JObject currentmeasureJObject)
        {
            foreach (var anchorItem in currentmeasureJObject)
            {
                if (anchorItem.Key.ToString() == "value")
                {
                    var ssss = anchorItem.Value.ToString();
                    continue;
                }

                if (anchorItem.Key.ToString() == "APathCount")
                {
                    var ssss = anchorItem.Value.ToString();
                    continue;
                }

                int index;
                if (int.TryParse(anchorItem.Key.ToString(), out index))
                {
                    // There is no try block here, so a numeric key whose value is not a JSON
                    // object throws at this cast and the exception propagates to the caller.
                    var point = GetDSCPoint((JObject)anchorItem.Value);
                    double x = point.Item1;
                    double y = point.Item2;
                    string dscID = point.Item3;
                    // GetDSCPoint returns the x, y and DSC id as a tuple; the anchor is stored
                    // with the id of the DSC its coordinates belong to.
                    currentMeasure.AddAnchor(x, y, dscID);

                }
            }

        }

        /// <summary>
        /// Treats every property except "value", "curvedata" and "baselineindex" as a point. Unlike
        /// the screen-point variant, keys do not need to be numeric, so any other non-object
        /// property makes the cast throw.
        /// </summary>
        private static void AddDscAnchorFromJObject(USMeasure currentMeasure, JObject currentmeasureJObject)
        {
            foreach (var anchorItem in currentmeasureJObject)
            {
                if (anchorItem.Key.ToString() == "value" || anchorItem.Key.ToString() == "curvedata" || anchorItem.Key.ToString() == "baselineindex")
                {
                    continue;
                }

                var point = GetDSCPoint((JObject)anchorItem.Value);
                double x = point.Item1;
                double y = point.Item2;
                string dscID = point.Item3;

                // Anchors are added in the order the properties appear in the JSON object, so that
                // order decides the anchor sequence on the measure.
                currentMeasure.AddAnchor(x, y, dscID);
            }
        }

    }
}
