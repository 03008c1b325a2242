/*
 * Rebuilds a USMarkGroup of measurements and annotations from one saved JSON object and attaches
 * each restored item to the raw image it was drawn on. GenerateUSMarkGroup walks the top-level
 * keys, each naming a measure or annotation type. For every entry under a key it builds that type,
 * registers delete handling against rawImage, sets a scale, adds the item to the group, restores
 * its anchors and finally deselects or closes it. Most 2D cases only need dscor.M_dbScalePixel.
 * M-mode and PW cases derive their scales from rawImage itself (LineCount, SampleCount, rawBM,
 * rawPW). Keys the switch does not list are skipped, so a saved type without a case here is
 * dropped on load.
 */
using TorriLin.OldUSKit;
using Newtonsoft.Json.Linq;
using OldUSKit.USDSC;
using Panuon.UI.Silver;
using FenvoDex.Factories;
using FenvoDex.wirelessusg3;
using FenvoDex.wirelessusg3.BBMeasures;
using FenvoDex.wirelessusg3.USArrowMeasures;
using FenvoDex.wirelessusg3.USBloodMeasures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using USMeasures;
using USModels;

namespace FenvoDex.SaveImagesToLocal
{
    public partial class LoadImagesFromLocal
    {
        /// <summary>
        /// 生成用户测量组
        /// </summary>
        /// <param name="item">测量组jobject</param>
        /// <param name="dscor">dscor</param>
        /// <param name="rawImage">测量组对应的图像</param>
        private static USMarkGroup GenerateUSMarkGroup(JObject item, USDSCor dscor, EVRELIORawImage rawImage = null)
        {
            // group1 is the only result. Measures go into its MeasureGroup, text annotations into
            // AnnotateGroup and arrows into ArrowGroup. It is returned even when no key matched,
            // and in that case it holds nothing.
            USMarkGroup group1 = new USMarkGroup();
            //文件中有没有测量
            foreach (KeyValuePair<string, JToken> type in item)
            {
                // Each top-level value must itself be a JSON object of entries. A scalar or array
                // value makes this cast throw InvalidCastException, and the exception leaves the
                // method without returning a group.
                JObject typeJson = (JObject)type.Value;
                // The key is the saved type name. The switch below compares it exactly and
                // case-sensitively, so files saved under an earlier key stop restoring that
                // measure if the case label changes.
                var strType = type.Key.ToString();
                switch (strType)
                {
                    // This is the generic 2D pattern that most cases below repeat. Each property
                    // of typeJson is one saved measure: its key is ignored and its value holds the
                    // anchors. The measure is built with resource strings, registered for
                    // deletion, scaled by the scan converter's pixel scale, added to the group,
                    // given its anchor bitmap, filled with anchors and deselected.
                    case "USMeasureAC":  //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                // Every entry value must be an object. A stray scalar property
                                // under this type key throws here, because these loops do not
                                // filter entries the way the USMeasurePWSDPI case does.
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // The AC measure takes the same GA and EDD resource strings that
                                // BPD, CRL, FL, GS and HC take, plus its own third string.
                                USMeasureAC measure = new USMeasureAC(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_AC);
                                // Every case calls this with the same rawImage, so all restored
                                // items are registered against one image. rawImage defaults to
                                // null when the caller omits it, and that null is passed through
                                // unchanged for the 2D cases.
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                // M_dbScalePixel is read from the same dscor for every 2D measure
                                // in this group, so all of them share one pixel scale.
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                // In every case SetAnchorBitmap comes after AddMeasure and before
                                // any anchor is restored. New cases should keep that order.
                                measure.SetAnchorBitmap();
                                // Anchors come back through AddScreenPointAnchorFromJObject. The
                                // M-mode distance, LVID and PW vessel cases use
                                // AddDscAnchorFromJObject instead.
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                // Deselect ends the restore and leaves the item unselected. The
                                // trace cases end with ClosePath instead.
                                measure.Deselect();
                            }
                            break;
                        }
                    // Angle measures receive no SetScale call, unlike the length-based cases
                    // around them. Apart from that, the steps follow the generic 2D order.
                    case "USMeasureAngle":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                JObject unitjson = (JObject)unit.Value;
                                // The only constructor argument is the angle resource string.
                                USMeasureAngle newUnit = new USMeasureAngle(Properties.Resources.Meas_info_ANGLE);
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);
                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(newUnit, unitjson);
                                newUnit.Deselect();
                            }
                            break;
                        }
                    case "USMeasureCardiacAIEF":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;
                                // This case is built with the volume and area resource strings and
                                // then follows the generic 2D order, including SetScale before
                                // AddMeasure.
                                USMeasureCardiacAIEF measure = new USMeasureCardiacAIEF(Properties.Resources.MeasureVolume, Properties.Resources.Meas_info_AREA);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureArea":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // Area measures take the area and circumference strings. Their
                                // restore order matches USMeasureAC.
                                USMeasureArea measure = new USMeasureArea(Properties.Resources.Meas_info_AREA, Properties.Resources.Meas_info_CIRCUM);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);

                                measure.Deselect();
                            }
                            break;
                        }
                    // M-mode distance replaces the plain pixel scale with one derived from the
                    // imaging depth and the M-mode drawing height. The same derivation appears in
                    // the LVID and heart-rate cases below.
                    case "USMeasureBMDistance":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                JObject unitjson = (JObject)unit.Value;
                                USMeasureBMDistance newUnit = new USMeasureBMDistance(Properties.Resources.Distance);
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);

                                // These lines map the top (sample 0) and the bottom (sample
                                // SampleCount) of the middle scan line through the scan converter.
                                // The Y difference is the full depth in converted-image pixels.
                                // rawImage has to be supplied for this case, because LineCount and
                                // SampleCount are read from it directly.
                                USPoint dsc1 = dscor.DscMap(new USPoint(rawImage.LineCount / 2, 0));
                                USPoint dsc2 = dscor.DscMap(new USPoint(rawImage.LineCount / 2, rawImage.SampleCount));
                                // The depth span is divided by the M-mode drawing height, which is
                                // two fifths of CanvasHeight, and then multiplied by the pixel
                                // scale. Example: a Y span of 480 with CanvasHeight 600 gives 480
                                // / 240 = 2, so the scale is 2 × M_dbScalePixel. Math.Abs keeps
                                // the result positive if the mapped bottom lies above the mapped
                                // top.
                                newUnit.SetScale(Math.Abs(dsc2.Y - dsc1.Y) / (CanvasHeight / 5 * 2) * dscor.M_dbScalePixel);

                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                // Anchors are restored in scan-converted form here, after the
                                // scale is set.
                                AddDscAnchorFromJObject(newUnit, unitjson);
                                newUnit.Deselect();
                            }
                            break;
                        }
                    // LVID uses the same depth-based scale as M-mode distance. It also sets
                    // CurrentRawImage before the points are mapped.
                    case "USMeasureBMLVID":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                JObject unitjson = (JObject)unit.Value;
                                // Unlike most measures, this type is constructed without a
                                // resource string.
                                USMeasureBMLVID newUnit = new USMeasureBMLVID();
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);

                                newUnit.CurrentRawImage = rawImage;
                                USPoint dsc1 = dscor.DscMap(new USPoint(rawImage.LineCount / 2, 0));
                                USPoint dsc2 = dscor.DscMap(new USPoint(rawImage.LineCount / 2, rawImage.SampleCount));
                                // The scale is the same as in the distance case: depth span /
                                // (CanvasHeight / 5 × 2) × M_dbScalePixel.
                                newUnit.SetScale(Math.Abs(dsc2.Y - dsc1.Y) / (CanvasHeight / 5 * 2) * dscor.M_dbScalePixel);

                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                AddDscAnchorFromJObject(newUnit, unitjson);
                                newUnit.Deselect();
                            }
                            break;
                        }
                    // The heart-rate restore combines the depth-based scale with an inline anchor
                    // loop. That loop also turns each anchor's x into a start or end time.
                    case "USMeasureBMHeartRate":
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                JObject unitjson = (JObject)unit.Value;
                                USMeasureBMHeartRate newUnit = new USMeasureBMHeartRate(Properties.Resources.Heartbeat);
                                // CurrentRawImage is assigned before delete registration here,
                                // while BMDistance never assigns it and BMTime assigns it after
                                // AddMeasure.
                                newUnit.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);

                                USPoint dsc1 = dscor.DscMap(new USPoint(rawImage.LineCount / 2, 0));
                                USPoint dsc2 = dscor.DscMap(new USPoint(rawImage.LineCount / 2, rawImage.SampleCount));
                                // The scale derivation is identical to the distance and LVID
                                // cases. For example, CanvasHeight 600 and a depth span of 240
                                // give 240 / 240 × M_dbScalePixel.
                                newUnit.SetScale(Math.Abs(dsc2.Y - dsc1.Y) / (CanvasHeight / 5 * 2) * dscor.M_dbScalePixel);

                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                // Anchors are read property by property in JSON order rather than
                                // through a helper, so that each anchor's x can also be converted
                                // to a time.
                                foreach (KeyValuePair<string, JToken> kvp in unitjson)
                                {
                                    // A "value" property ends the scan. Its text is read and then
                                    // discarded, and any anchor properties that follow it in the
                                    // object are never restored.
                                    if ("value".Equals(kvp.Key.ToString()))
                                    {
                                        var data = kvp.Value.ToString();
                                        break;
                                    }
                                    else
                                    {

                                        (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                        // Every property before "value" must be an object that
                                        // GetDSCPoint can read. The x, y and anchor type are
                                        // passed to AddAnchor as separate values.
                                        newUnit.AddAnchor(xx, yy, anchortype);

                                        // rawBM is taken from whichever M-mode image type rawImage
                                        // is. For any other image type, or for a null rawImage, it
                                        // stays null and GetTimeSpan receives null.
                                        USRawBM rawBM = null;
                                        if (rawImage as SUSBMImage != null)
                                        {
                                            rawBM = ((SUSBMImage)rawImage).rawBM;
                                        }
                                        // Both checks always run. If rawImage were both types, the
                                        // enhanced image's rawBM would be the one kept, because it
                                        // is assigned last.
                                        if (rawImage as SUSBMEnhanceImage != null)
                                        {
                                            rawBM = ((SUSBMEnhanceImage)rawImage).rawBM;
                                        }
                                        // The time field that gets set depends on secondAnchor
                                        // right after AddAnchor. While secondAnchor is still null
                                        // the x becomes start; once it is set the x becomes end.
                                        // Example: anchors at x 100 and 300 yield start from 100
                                        // and end from 300, provided the first AddAnchor leaves
                                        // secondAnchor null.
                                        if (newUnit.secondAnchor == null)
                                        {
                                            // GetTimeSpan receives the anchor's x, the raw M-mode
                                            // data and BMWidth, and its result is stored as the
                                            // measure's start.
                                            newUnit.start = GetTimeSpan(xx, rawBM, BMWidth);
                                        }
                                        else
                                        {
                                            newUnit.end = GetTimeSpan(xx, rawBM, BMWidth);
                                        }
                                    }
                                }

                                newUnit.Deselect();
                            }
                            break;
                        }
                    // The time measure repeats the heart-rate anchor-and-time loop but keeps the
                    // plain pixel scale. Because of that, it does not read LineCount or
                    // SampleCount.
                    case "USMeasureBMTime":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                JObject unitjson = (JObject)unit.Value;
                                USMeasureBMTime newUnit = new USMeasureBMTime(Properties.Resources.Time);
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);
                                newUnit.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(newUnit);

                                // CurrentRawImage is set after AddMeasure but before any anchor,
                                // so GetTimeSpan and the anchors both see the image already
                                // attached.
                                newUnit.CurrentRawImage = rawImage;
                                newUnit.SetAnchorBitmap();
                                foreach (KeyValuePair<string, JToken> kvp in unitjson)
                                {
                                    // As in the heart-rate case, a "value" key stops the loop, and
                                    // anchors stored after it are skipped.
                                    if ("value".Equals(kvp.Key.ToString()))
                                    {
                                        var data = kvp.Value.ToString();
                                        break;
                                    }
                                    else
                                    {

                                        (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                        newUnit.AddAnchor(xx, yy, anchortype);

                                        USRawBM rawBM = null;
                                        if (rawImage as SUSBMImage != null)
                                        {
                                            rawBM = ((SUSBMImage)rawImage).rawBM;
                                        }
                                        if (rawImage as SUSBMEnhanceImage != null)
                                        {
                                            rawBM = ((SUSBMEnhanceImage)rawImage).rawBM;
                                        }
                                        // Start and end are chosen by secondAnchor exactly as in
                                        // the heart-rate case, so the first restored anchor
                                        // supplies start.
                                        if (newUnit.secondAnchor == null)
                                        {
                                            newUnit.start = GetTimeSpan(xx, rawBM, BMWidth);
                                        }
                                        else
                                        {
                                            newUnit.end = GetTimeSpan(xx, rawBM, BMWidth);
                                        }
                                    }
                                }

                                newUnit.Deselect();
                            }
                            break;
                        }
                    // BPD follows the generic 2D pattern with GA, EDD and GA_BPD strings.
                    case "USMeasureBPD":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;
                                USMeasureBPD measure = new USMeasureBPD(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_BPD);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // BPD_EFW sets CurrentRawImage after AddMeasure. The BB cases set it before
                    // delete registration, so both orders appear in this file.
                    case "USMeasureBPD_EFW":
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;
                                // Two strings are passed here: GA_BPD and MeasureEFW.
                                USMeasureBPD_EFW measure = new USMeasureBPD_EFW(Properties.Resources.Meas_info_GA_BPD, Properties.Resources.MeasureEFW);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.CurrentRawImage = rawImage;
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // CRL follows the generic 2D pattern with GA, EDD and GA_CRL strings.
                    case "USMeasureCRL":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureCRL measure = new USMeasureCRL(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_CRL);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // FL follows the generic 2D pattern with GA, EDD and GA_FL strings.
                    case "USMeasureFL":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureFL measure = new USMeasureFL(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_FL);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // Unlike BPD_EFW, the FL_EFW case never assigns CurrentRawImage.
                    case "USMeasureFL_EFW":
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureFL_EFW measure = new USMeasureFL_EFW(Properties.Resources.Meas_info_GA_FL, Properties.Resources.MeasureEFW);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // GS follows the generic 2D pattern with GA, EDD and GA_GS strings.
                    case "USMeasureGS":
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureGS measure = new USMeasureGS(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_GS);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // HC follows the generic 2D pattern with GA, EDD and GA_HC strings.
                    case "USMeasureHC":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureHC measure = new USMeasureHC(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_HC);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // A plain length measure takes only the length string and follows the generic
                    // 2D order.
                    case "USMeasureLength":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureLength measure = new USMeasureLength(Properties.Resources.Meas_info_LENGTH);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // The BB-prefixed measures share one shape: CurrentRawImage is assigned first,
                    // then delete registration, AddMeasure, bitmap, anchors and Deselect. None of
                    // them calls SetScale in this loader.
                    case "USMeasureBBArea":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBArea measure = new USMeasureBBArea(Properties.Resources.Meas_info_AREA, Properties.Resources.Meas_info_CIRCUM);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBVolume":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // BBVolume takes four strings: length, width, thickness and
                                // volume.
                                USMeasureBBVolume measure = new USMeasureBBVolume(Properties.Resources.MeasureVolumeLength, Properties.Resources.MeasureVolumeWidth, Properties.Resources.MeasureVolumeThickness, Properties.Resources.MeasureVolume);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBAC":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // BBAC is built with the same three strings as USMeasureAC, only
                                // with the BB ordering of steps.
                                USMeasureBBAC measure = new USMeasureBBAC(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_AC);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBHC":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBHC measure = new USMeasureBBHC(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_HC);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBBiniaojiThickness":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // The label argument is the type's own name as a literal, not a
                                // resource string.
                                USMeasureBBBiniaojiThickness measure = new USMeasureBBBiniaojiThickness("USMeasureBBBiniaojiThickness");
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBCanniaoYuliang":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // This measure is built with the length resource string.
                                USMeasureBBCanniaoYuliang measure = new USMeasureBBCanniaoYuliang(Properties.Resources.Meas_info_LENGTH);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBChiguUnionDistance":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // The label argument here is a fixed literal rather than a
                                // resource string.
                                USMeasureBBChiguUnionDistance measure = new USMeasureBBChiguUnionDistance("占位");
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBFubiFatThickness":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // This case also uses a fixed literal label, the same one as the
                                // separation-distance and viscera cases.
                                USMeasureBBFubiFatThickness measure = new USMeasureBBFubiFatThickness("zhanwei");
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBFuzhijiSeparationDistance":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBFuzhijiSeparationDistance measure = new USMeasureBBFuzhijiSeparationDistance("zhanwei");
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBFL_EFW":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // BBFL_EFW mirrors FL_EFW's strings but assigns CurrentRawImage,
                                // which FL_EFW does not.
                                USMeasureBBFL_EFW measure = new USMeasureBBFL_EFW(Properties.Resources.Meas_info_GA_FL, Properties.Resources.MeasureEFW);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBBPD_EFW":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBBPD_EFW measure = new USMeasureBBBPD_EFW(Properties.Resources.Meas_info_GA_BPD, Properties.Resources.MeasureEFW);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBFL":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBFL measure = new USMeasureBBFL(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_FL);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBGS":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBGS measure = new USMeasureBBGS(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_GS);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBBPD":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBBPD measure = new USMeasureBBBPD(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_BPD);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBCRL":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBCRL measure = new USMeasureBBCRL(Properties.Resources.Meas_info_GA, Properties.Resources.Meas_info_EDD, Properties.Resources.Meas_info_GA_CRL);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBLength":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBLength measure = new USMeasureBBLength(Properties.Resources.Meas_info_LENGTH);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // Like USMeasureTrace, the BB trace ends with ClosePath rather than Deselect.
                    case "USMeasureBBTrace":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureBBTrace measure = new USMeasureBBTrace(Properties.Resources.Meas_info_AREA);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.ClosePath();
                            }
                            break;
                        }
                    case "USMeasureBBVisceraMoveDistance":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // This measure uses the same fixed literal label as the other BB
                                // distance and thickness cases.
                                USMeasureBBVisceraMoveDistance measure = new USMeasureBBVisceraMoveDistance("zhanwei");
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureBBZigongNeimoThickness":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // The label argument is the type's own name as a literal.
                                USMeasureBBZigongNeimoThickness measure = new USMeasureBBZigongNeimoThickness("USMeasureBBZigongNeimoThickness");
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // PW entries can sit next to an optional "baselineindex" property inside
                    // typeJson. That property is skipped as an entry and, when present, supplies
                    // the baseline index for every entry; otherwise "2" is used.
                    case "USMeasureBBPWHeartRate":
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                string baselineindex = "2";
                                if ("baselineindex".Equals(unit.Key.ToString())) continue;
                                if (typeJson.ContainsKey("baselineindex"))
                                {
                                    // The value is read again on every iteration, so all entries
                                    // of this type share one baseline index. If the stored text is
                                    // not an integer, int.Parse throws when the index is applied
                                    // below.
                                    baselineindex = typeJson["baselineindex"].ToString();
                                }

                                // Any other non-object property under this key throws on this
                                // cast.
                                JObject unitjson = (JObject)unit.Value;
                                USMeasureBBPWHeartRate newUnit = new USMeasureBBPWHeartRate(Properties.Resources.Heartbeat, Properties.Resources.MeasureHeartRate2);
                                newUnit.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);

                                // The velocity and time scales depend on the Doppler image type.
                                // When rawImage is neither SUSPWImage nor SUSPWExImage, this case
                                // sets no scale at all.
                                if (rawImage is SUSPWImage)
                                {
                                    SUSPWImage pwRawImage = (SUSPWImage)rawImage;
                                    int zoom = pwRawImage.Zoom;

                                    //速度刻度
                                    double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                    // f0 is multiplied by 1000000 before it enters the velocity
                                    // formula, together with c and PRF.
                                    double fo = pwRawImage.rawPW.f0 * 1000000;
                                    double c = 154000;
                                    // theta holds the cosine of the Doppler angle after a
                                    // degree-to-radian conversion. At 60 degrees it is 0.5, which
                                    // doubles the span; near 90 degrees it approaches zero and the
                                    // span grows very large.
                                    double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                    // rulerSpan applies the Doppler relation c·PRF / (4·f0·cosθ),
                                    // the largest velocity the spectrum can show without aliasing.
                                    // Example at angle 0: PRF 4000 and f0 2.5, scaled to 2.5e6,
                                    // give 154000 × 4000 / (4 × 2.5e6) = 61.6.
                                    double rulerSpan = (c * PRF) / (4 * fo * theta);
                                    int h = (int)(CanvasHeight * 0.4);
                                    // The spectrum height h is 40 percent of CanvasHeight, and
                                    // half of h is taken to span rulerSpan, so MScale is velocity
                                    // per pixel. Example: CanvasHeight 600 gives h = 240 and h / 2
                                    // = 120 with integer division, so 61.6 / 120 ≈ 0.513.
                                    double MScale = (double)(rulerSpan / (h / 2));
                                    newUnit.SetScale(MScale);

                                    //时间刻度
                                    double pwWidth = BMWidth / 2d - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                    // Length / 128 is integer division, so the count is truncated
                                    // before it becomes a double. For example, 32768 values give
                                    // 256 and 32800 also give 256.
                                    double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                    double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                    double viewWaveCount = PRF / 16; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                    double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                    // newRate works out to pwWidth × viewWaveCount / pwWaveCount.
                                    // Example: pwWidth 800 and PRF 4000 give viewWaveCount 250,
                                    // then 256 / 250 = 1.024 pages and newRate = 800 / 1.024 =
                                    // 781.25. A PRF of 0 makes viewPageCount infinite and newRate
                                    // 0.
                                    double newRate = pwWidth / viewPageCount;
                                    newUnit.setTimeScale(newRate);
                                }

                                // SUSPWExImage uses the same velocity formula, but the count per
                                // page comes from rawPW.wavePRF instead of PRF / 16. Both type
                                // checks run, so an image matching both would take this second
                                // scale.
                                if (rawImage is SUSPWExImage)
                                {
                                    SUSPWExImage pwRawImage = (SUSPWExImage)rawImage;
                                    //速度刻度
                                    double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                    double fo = pwRawImage.rawPW.f0 * 1000000;
                                    double c = 154000;
                                    double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                    double rulerSpan = (c * PRF) / (4 * fo * theta);
                                    int h = (int)(CanvasHeight * 0.4);
                                    double MScale = (double)(rulerSpan / (h / 2));
                                    newUnit.SetScale(MScale);

                                    //时间刻度
                                    double pwWidth = BMWidth / 2d - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                    double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                    double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                    double viewWaveCount = pwRawImage.rawPW.wavePRF; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                    // With wavePRF 250 and 256 stored spectra, viewPageCount is
                                    // 1.024, the same result the PRF / 16 path gives for PRF 4000.
                                    double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                    double newRate = pwWidth / viewPageCount;
                                    newUnit.setTimeScale(newRate);
                                }


                                // The baseline index is applied after scaling and before anchors
                                // are added, which is the order every PW case uses.
                                newUnit.setBaseLineIndex(int.Parse(baselineindex));
                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                // Anchors are read inline. Every property except "baselineindex"
                                // must be an object holding a point, and this case passes a
                                // System.Windows.Point to AddAnchor instead of separate
                                // coordinates.
                                foreach (KeyValuePair<string, JToken> kvp in unitjson)
                                {
                                    if ("baselineindex".Equals(kvp.Key.ToString()))
                                    {
                                        continue;
                                    }
                                    (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                    newUnit.AddAnchor(new System.Windows.Point(xx, yy), anchortype);
                                }
                                newUnit.Deselect();
                            }
                            break;
                        }
                    // This case uses the same baselineindex handling as the PW cases, but it sets
                    // no scale and does not look at the image type.
                    case "USMeasureBBBMLVID":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                string baselineindex = "2";
                                if ("baselineindex".Equals(unit.Key.ToString())) continue;
                                if (typeJson.ContainsKey("baselineindex"))
                                {
                                    baselineindex = typeJson["baselineindex"].ToString();
                                }
                                JObject unitjson = (JObject)unit.Value;
                                USMeasureBBBMLVID newUnit = new USMeasureBBBMLVID();
                                newUnit.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);
                                // The shared baseline index is applied before AddMeasure, and a
                                // non-integer value throws here.
                                newUnit.setBaseLineIndex(int.Parse(baselineindex));
                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                foreach (KeyValuePair<string, JToken> kvp in unitjson)
                                {
                                    if ("baselineindex".Equals(kvp.Key.ToString()))
                                    {
                                        continue;
                                    }
                                    (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                    // Anchors are passed as System.Windows.Point, as in the BB
                                    // heart-rate case.
                                    newUnit.AddAnchor(new System.Windows.Point(xx, yy), anchortype);
                                }
                                newUnit.Deselect();
                            }
                            break;
                        }
                    // BBPWSD restores with a baseline index and point anchors only. Like the other
                    // BB cases it computes no scale, and its constructor takes no string.
                    case "USMeasureBBPWSD":
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                string baselineindex = "2";
                                if ("baselineindex".Equals(unit.Key.ToString())) continue;
                                if (typeJson.ContainsKey("baselineindex"))
                                {
                                    baselineindex = typeJson["baselineindex"].ToString();
                                }
                                JObject unitjson = (JObject)unit.Value;
                                USMeasureBBPWSD newUnit = new USMeasureBBPWSD();

                                newUnit.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);

                                // The default "2" applies when typeJson has no "baselineindex"
                                // property.
                                newUnit.setBaseLineIndex(int.Parse(baselineindex));

                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                foreach (KeyValuePair<string, JToken> kvp in unitjson)
                                {
                                    if ("baselineindex".Equals(kvp.Key.ToString()))
                                    {
                                        continue;
                                    }

                                    (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                    newUnit.AddAnchor(new System.Windows.Point(xx, yy), anchortype);
                                }
                                newUnit.Deselect();
                            }
                            break;
                        }
                    // The volume parts restore like a length measure, but they also assign
                    // CurrentRawImage before registration and keep SetScale with the pixel scale.
                    case "USMeasureVolumeLength":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                USMeasureVolumeLength measure = new USMeasureVolumeLength(Properties.Resources.MeasureVolumeLength, Properties.Resources.MeasureVolume);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureVolumeThickness":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // The thickness part takes the length, volume and thickness
                                // strings, in that order.
                                USMeasureVolumeThickness measure = new USMeasureVolumeThickness(Properties.Resources.Meas_info_LENGTH, Properties.Resources.MeasureVolume, Properties.Resources.MeasureVolumeThickness);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    case "USMeasureVolumeWidth":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                // The width part takes the length, width and volume strings.
                                USMeasureVolumeWidth measure = new USMeasureVolumeWidth(Properties.Resources.Meas_info_LENGTH, Properties.Resources.MeasureVolumeWidth, Properties.Resources.MeasureVolume);
                                measure.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // This has the same structure as the BB heart-rate case, except that the time
                    // scale uses PWWidth as the drawable width and anchors are passed as separate
                    // x and y values.
                    case "USMeasurePWHeartRate":
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                string baselineindex = "2";
                                if ("baselineindex".Equals(unit.Key.ToString())) continue;
                                if (typeJson.ContainsKey("baselineindex"))
                                {
                                    baselineindex = typeJson["baselineindex"].ToString();
                                }
                                JObject unitjson = (JObject)unit.Value;
                                USMeasurePWHeartRate newUnit = new USMeasurePWHeartRate(Properties.Resources.MeasureVelocity, Properties.Resources.MeasureHeartRate2);
                                newUnit.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);

                                // The velocity scale for SUSPWImage matches the derivation
                                // explained in the BB heart-rate case, and the count per page is
                                // PRF / 16.
                                if (rawImage is SUSPWImage)
                                {
                                    SUSPWImage pwRawImage = (SUSPWImage)rawImage;
                                    int zoom = pwRawImage.Zoom;

                                    //速度刻度
                                    double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                    double fo = pwRawImage.rawPW.f0 * 1000000;
                                    double c = 154000;
                                    double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                    double rulerSpan = (c * PRF) / (4 * fo * theta);
                                    int h = (int)(CanvasHeight * 0.4);
                                    double MScale = (double)(rulerSpan / (h / 2));
                                    newUnit.SetScale(MScale);

                                    //时间刻度
                                    double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                    double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                    double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                    double viewWaveCount = PRF / 16; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                    double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                    double newRate = pwWidth / viewPageCount;
                                    newUnit.setTimeScale(newRate);
                                }

                                // For SUSPWExImage the count per page comes from wavePRF, while
                                // the velocity scale is unchanged.
                                if (rawImage is SUSPWExImage)
                                {
                                    SUSPWExImage pwRawImage = (SUSPWExImage)rawImage;
                                    //速度刻度
                                    double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                    double fo = pwRawImage.rawPW.f0 * 1000000;
                                    double c = 154000;
                                    double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                    double rulerSpan = (c * PRF) / (4 * fo * theta);
                                    int h = (int)(CanvasHeight * 0.4);
                                    double MScale = (double)(rulerSpan / (h / 2));
                                    newUnit.SetScale(MScale);

                                    //时间刻度
                                    double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                    double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                    double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                    double viewWaveCount = pwRawImage.rawPW.wavePRF; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                    double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                    double newRate = pwWidth / viewPageCount;
                                    newUnit.setTimeScale(newRate);
                                }

                                // The baseline index is set after both scale blocks and before
                                // AddMeasure.
                                newUnit.setBaseLineIndex(int.Parse(baselineindex));
                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                foreach (KeyValuePair<string, JToken> kvp in unitjson)
                                {
                                    if ("baselineindex".Equals(kvp.Key.ToString()))
                                    {
                                        continue;
                                    }

                                    (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                    // The stored anchor type is passed through unchanged, whereas
                                    // TAMAX replaces it.
                                    newUnit.AddAnchor(xx, yy, anchortype);
                                }
                                newUnit.Deselect();
                            }
                            break;
                        }

                    // This measure subscribes to the full-screen USPWExViewer instance's
                    // UpdateCorrectingAngle, so raising its UpdateAngleEventHandler runs that
                    // viewer's handler. GetInstance("FullScreen") is called once for each entry.
                    case "USMeasurePWVesselDia":
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23

                                USMeasurePWVesselDia measure = new USMeasurePWVesselDia();

                                // The subscription happens before registration and AddMeasure, so
                                // the handler is already attached when the anchors are restored.
                                measure.UpdateAngleEventHandler += USPWExViewer.GetInstance("FullScreen").UpdateCorrectingAngle;

                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                // Vessel diameter keeps the plain pixel scale instead of a
                                // Doppler-derived one.
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.CurrentRawImage = rawImage;
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.Deselect();


                            }
                            break;
                        }

                    // The vessel measure combines a Doppler correction value, curve data and
                    // scan-converted anchors.
                    case "USMeasurePWVessel":
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23

                                // correctAngle defaults to 2 and is replaced by the image's
                                // BaseLineIndex only when rawImage is a SUSPWExImage. It is passed
                                // to the constructor together with the ruler width.
                                int correctAngle = 2;
                                if (rawImage is SUSPWExImage pwRawImage)
                                {
                                    correctAngle = pwRawImage.BaseLineIndex;
                                }

                                USMeasurePWVessel measure = new USMeasurePWVessel(NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH, correctAngle);
                                // This case is hooked to the same full-screen viewer handler as
                                // the vessel diameter case.
                                measure.UpdateAngleEventHandler += USPWExViewer.GetInstance("FullScreen").UpdateCorrectingAngle;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.CurrentRawImage = rawImage;
                                measure.SetAnchorBitmap();
                                // curvedata is a space-separated list of integers, and a single
                                // trailing space is removed before splitting. Example: "3 5 8 "
                                // becomes [3, 5, 8]. An empty string, a double space or any
                                // non-integer token makes int.Parse throw, which ends the load.
                                if (onejson.ContainsKey("curvedata"))
                                {
                                    var data = onejson["curvedata"].ToString();
                                    if (data.EndsWith(" "))
                                    {
                                        // Only one trailing space is removed, so with two trailing
                                        // spaces an empty token remains and int.Parse throws.
                                        data = data.Remove(data.Length - 1);
                                    }
                                    var datashu = data.Split(' ');
                                    int[] lst = new int[datashu.Length];
                                    for (int n = 0; n < datashu.Length; n++)
                                    {
                                        var last = datashu.Last();
                                        lst[n] = int.Parse(datashu[n]);
                                    }
                                    //设置轨迹振幅
                                    measure.SetCurveData(lst);
                                }
                                // The anchors are restored after the curve data has been set.
                                AddDscAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // The whole TAMAX loop sits inside a try block whose catch discards every
                    // exception. A bad entry therefore stops the remaining TAMAX entries silently,
                    // while the entries restored before it stay in the group.
                    case "USMeasureTAMAX":   //新测量项要在这里加
                        {

                            try
                            {

                                foreach (KeyValuePair<string, JToken> kpair in typeJson)
                                {
                                    string baselineindex = "2";
                                    if ("baselineindex".Equals(kpair.Key.ToString())) continue;
                                    if (typeJson.ContainsKey("baselineindex"))
                                    {
                                        baselineindex = typeJson["baselineindex"].ToString();
                                    }

                                    // Every type-level property other than "baselineindex" reaches
                                    // this cast, including "curvedata". A non-object value throws
                                    // here, and the catch below then ends the TAMAX loop.
                                    JObject onejson = (JObject)kpair.Value;  //2022-05-23
                                    // The measure is built with the ruler width and 4d. The
                                    // baseline index is applied right away and applied again
                                    // before AddMeasure.
                                    USMeasureTAMAX measure = new USMeasureTAMAX(NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH, 4d);
                                    measure.setBaseLineIndex(int.Parse(baselineindex));
                                    // For this type the curve data is read from typeJson, the
                                    // type-level object, not from the entry. Every TAMAX entry
                                    // therefore receives the same curve.
                                    if (typeJson.ContainsKey("curvedata"))
                                    {
                                        var data = typeJson["curvedata"].ToString();
                                        if (data.EndsWith(" "))
                                        {
                                            data = data.Remove(data.Length - 1);
                                        }
                                        var datashu = data.Split(' ');
                                        int[] lst = new int[datashu.Length];
                                        for (int n = 0; n < datashu.Length; n++)
                                        {
                                            var last = datashu.Last();
                                            lst[n] = int.Parse(datashu[n]);
                                        }
                                        //设置轨迹振幅
                                        measure.SetCurveData(lst);
                                    }
                                    // Delete registration comes after the curve data here, whereas
                                    // the vessel cases register before setting it.
                                    RegistDeleteFunctionForMeasure(rawImage, measure);

                                    // The SUSPWImage scale uses PRF / 16 per page and PWWidth as
                                    // the drawable width.
                                    if (rawImage is SUSPWImage)
                                    {
                                        SUSPWImage pwRawImage = (SUSPWImage)rawImage;
                                        int zoom = pwRawImage.Zoom;

                                        //速度刻度
                                        double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                        double fo = pwRawImage.rawPW.f0 * 1000000;
                                        double c = 154000;
                                        double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                        double rulerSpan = (c * PRF) / (4 * fo * theta);
                                        int h = (int)(CanvasHeight * 0.4);
                                        double MScale = (double)(rulerSpan / (h / 2));
                                        measure.SetScale(MScale);

                                        //时间刻度
                                        double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                        double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                        double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                        double viewWaveCount = PRF / 16; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                        double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                        double newRate = pwWidth / viewPageCount;
                                        measure.setTimeScale(newRate);
                                    }


                                    // For SUSPWExImage the page count comes from wavePRF.
                                    if (rawImage is SUSPWExImage)
                                    {
                                        SUSPWExImage pwRawImage = (SUSPWExImage)rawImage;
                                        //速度刻度
                                        double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                        double fo = pwRawImage.rawPW.f0 * 1000000;
                                        double c = 154000;
                                        double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                        double rulerSpan = (c * PRF) / (4 * fo * theta);
                                        int h = (int)(CanvasHeight * 0.4);
                                        double MScale = (double)(rulerSpan / (h / 2));
                                        measure.SetScale(MScale);

                                        //时间刻度
                                        double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                        double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                        double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                        double viewWaveCount = pwRawImage.rawPW.wavePRF; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                        double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                        double newRate = pwWidth / viewPageCount;
                                        measure.setTimeScale(newRate);
                                    }

                                    // TAMAX also accepts a combined SUSBCDImage and takes its PW
                                    // parameters from the image's PWExImage, using the
                                    // SUSPWExImage formulas. If PWExImage is null, reading rawPW
                                    // throws, and the catch ends the loop.
                                    if (rawImage as SUSBCDImage != null)
                                    {
                                        SUSBCDImage susbcdImage = (SUSBCDImage)rawImage;
                                        SUSPWExImage evrelioPWImage = susbcdImage.PWExImage;
                                        //速度刻度
                                        double PRF = evrelioPWImage.rawPW.PRF;//K=IRF
                                        double fo = evrelioPWImage.rawPW.f0 * 1000000;
                                        double c = 154000;
                                        double theta = Math.Cos((evrelioPWImage.rawPW.angle / 180f) * Math.PI);
                                        double rulerSpan = (c * PRF) / (4 * fo * theta);
                                        int h = (int)(CanvasHeight * 0.4);
                                        double MScale = (double)(rulerSpan / (h / 2));
                                        measure.SetScale(MScale);

                                        //时间刻度
                                        double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                        double pwWaveCount = evrelioPWImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                        double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                        double viewWaveCount = evrelioPWImage.rawPW.wavePRF; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                        double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                        double newRate = pwWidth / viewPageCount;
                                        measure.setTimeScale(newRate);
                                    }


                                    // Applying the baseline index a second time here leaves the
                                    // same value set before AddMeasure.
                                    measure.setBaseLineIndex(int.Parse(baselineindex));
                                    group1.MeasureGroup.AddMeasure(measure);
                                    measure.SetAnchorBitmap();
                                    foreach (KeyValuePair<string, JToken> kvp in onejson)
                                    {
                                        if ("baselineindex".Equals(kvp.Key.ToString())) continue;
                                        (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                        // The saved x is a fraction of the spectrum width, so it
                                        // is scaled by the converted width minus the velocity
                                        // ruler. Example: a width of 1000 and a ruler of 60 turn x
                                        // = 0.5 into 470. y is used as stored.
                                        xx = xx * (dscor.GetDestWidth() - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH);

                                        // The stored anchor type is ignored, and every TAMAX
                                        // anchor is added with type "0".
                                        measure.AddAnchor(new System.Windows.Point(xx, yy), "0");
                                    }

                                    measure.Deselect();

                                }
                            }
                            catch (Exception) { }

                            break;
                        }
                    // Entries are filtered by value type instead of by key. Any non-object
                    // property, such as a baselineindex value, is skipped, and no baseline index
                    // is applied in this case.
                    case "USMeasurePWSDPI":
                        {
                            foreach (var valuePair in typeJson)
                            {
                                if (valuePair.Value is JObject jestValue == false)
                                {
                                    continue;
                                }

                                JObject onejson = (JObject)valuePair.Value;
                                if (onejson == null)
                                {
                                    continue;
                                }
                                int correctAngle = 2;
                                // correctAngle is chosen the same way as in the vessel case, from
                                // BaseLineIndex when rawImage is a SUSPWExImage.
                                if (rawImage is SUSPWExImage pwRawImage)
                                {
                                    correctAngle = pwRawImage.BaseLineIndex;
                                }

                                USMeasurePWSDPI measure = new USMeasurePWSDPI();
                                // This case is also hooked to the full-screen viewer's angle
                                // handler.
                                measure.UpdateAngleEventHandler += USPWExViewer.GetInstance("FullScreen").UpdateCorrectingAngle;
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.CurrentRawImage = rawImage;
                                measure.SetAnchorBitmap();
                                // The curvedata here comes from the entry itself, parsed with the
                                // same trailing-space rule as the vessel case.
                                if (onejson.ContainsKey("curvedata"))
                                {
                                    var data = onejson["curvedata"].ToString();
                                    if (data.EndsWith(" "))
                                    {
                                        data = data.Remove(data.Length - 1);
                                    }
                                    var datashu = data.Split(' ');
                                    int[] lst = new int[datashu.Length];
                                    for (int n = 0; n < datashu.Length; n++)
                                    {
                                        var last = datashu.Last();
                                        lst[n] = int.Parse(datashu[n]);
                                    }
                                    //设置轨迹振幅
                                    measure.SetCurveData(lst);
                                }
                                // Scan-converted anchors are restored last, after the curve.
                                AddDscAnchorFromJObject(measure, onejson);
                                measure.Deselect();
                            }
                            break;
                        }
                    // PWSD takes the velocity string and the shared PW scaling, and then passes
                    // its anchors as separate x and y values.
                    case "USMeasurePWSD":
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                string baselineindex = "2";
                                if ("baselineindex".Equals(unit.Key.ToString())) continue;
                                if (typeJson.ContainsKey("baselineindex"))
                                {
                                    baselineindex = typeJson["baselineindex"].ToString();
                                }
                                JObject unitjson = (JObject)unit.Value;
                                USMeasurePWSD newUnit = new USMeasurePWSD(Properties.Resources.MeasureVelocity);
                                newUnit.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);

                                if (rawImage is SUSPWImage)
                                {
                                    SUSPWImage pwRawImage = (SUSPWImage)rawImage;
                                    int zoom = pwRawImage.Zoom;

                                    //速度刻度
                                    double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                    double fo = pwRawImage.rawPW.f0 * 1000000;
                                    double c = 154000;
                                    double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                    double rulerSpan = (c * PRF) / (4 * fo * theta);
                                    int h = (int)(CanvasHeight * 0.4);
                                    double MScale = (double)(rulerSpan / (h / 2));
                                    newUnit.SetScale(MScale);

                                    //时间刻度
                                    double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                    double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                    double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                    double viewWaveCount = PRF / 16; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                    double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                    double newRate = pwWidth / viewPageCount;
                                    newUnit.setTimeScale(newRate);
                                }

                                if (rawImage is SUSPWExImage)
                                {
                                    SUSPWExImage pwRawImage = (SUSPWExImage)rawImage;
                                    //速度刻度
                                    double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                    double fo = pwRawImage.rawPW.f0 * 1000000;
                                    double c = 154000;
                                    double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                    double rulerSpan = (c * PRF) / (4 * fo * theta);
                                    int h = (int)(CanvasHeight * 0.4);
                                    double MScale = (double)(rulerSpan / (h / 2));
                                    newUnit.SetScale(MScale);

                                    //时间刻度
                                    double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                    double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                    double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                    double viewWaveCount = pwRawImage.rawPW.wavePRF; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                    double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                    double newRate = pwWidth / viewPageCount;
                                    newUnit.setTimeScale(newRate);
                                }

                                // The baseline index from typeJson, or "2" by default, is applied
                                // before AddMeasure.
                                newUnit.setBaseLineIndex(int.Parse(baselineindex));
                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                foreach (KeyValuePair<string, JToken> kvp in unitjson)
                                {
                                    if ("baselineindex".Equals(kvp.Key.ToString()))
                                    {
                                        continue;
                                    }

                                    (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                    newUnit.AddAnchor(xx, yy, anchortype);
                                }
                                newUnit.Deselect();
                            }
                            break;
                        }

                    // PWSpeed is identical in structure to PWSD, including the default baseline
                    // index of "2" and the skipping of "baselineindex".
                    case "USMeasurePWSpeed":
                        {
                            foreach (KeyValuePair<string, JToken> unit in typeJson)
                            {
                                string baselineindex = "2";
                                if ("baselineindex".Equals(unit.Key.ToString())) continue;
                                if (typeJson.ContainsKey("baselineindex"))
                                {
                                    baselineindex = typeJson["baselineindex"].ToString();
                                }

                                JObject unitjson = (JObject)unit.Value;
                                USMeasurePWSpeed newUnit = new USMeasurePWSpeed(Properties.Resources.MeasureVelocity);
                                newUnit.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForMeasure(rawImage, newUnit);

                                if (rawImage is SUSPWImage)
                                {
                                    SUSPWImage pwRawImage = (SUSPWImage)rawImage;
                                    int zoom = pwRawImage.Zoom;

                                    //速度刻度
                                    double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                    double fo = pwRawImage.rawPW.f0 * 1000000;
                                    double c = 154000;
                                    double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                    double rulerSpan = (c * PRF) / (4 * fo * theta);
                                    int h = (int)(CanvasHeight * 0.4);
                                    double MScale = (double)(rulerSpan / (h / 2));
                                    newUnit.SetScale(MScale);

                                    //时间刻度
                                    double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                    double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                    double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                    // When PRF is 4000, each page holds 250 spectra, as in the
                                    // worked example above.
                                    double viewWaveCount = PRF / 16; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                    double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                    double newRate = pwWidth / viewPageCount;
                                    newUnit.setTimeScale(newRate);
                                }

                                if (rawImage is SUSPWExImage)
                                {
                                    SUSPWExImage pwRawImage = (SUSPWExImage)rawImage;
                                    //速度刻度
                                    double PRF = pwRawImage.rawPW.PRF;//K=IRF
                                    double fo = pwRawImage.rawPW.f0 * 1000000;
                                    double c = 154000;
                                    double theta = Math.Cos((pwRawImage.rawPW.angle / 180f) * Math.PI);
                                    double rulerSpan = (c * PRF) / (4 * fo * theta);
                                    int h = (int)(CanvasHeight * 0.4);
                                    double MScale = (double)(rulerSpan / (h / 2));
                                    newUnit.SetScale(MScale);

                                    //时间刻度
                                    double pwWidth = PWWidth; //PW频谱区域可绘制宽度(去掉左侧一侧坐标轴宽度)
                                    double pwWaveCount = pwRawImage.rawPW.pwWaveData.Length / 128; //频谱数组长度
                                    double rate = pwWidth / pwWaveCount; //旧代码像素比例(应该一个频谱数据一个像素)
                                    double viewWaveCount = pwRawImage.rawPW.wavePRF; //当前显示频谱图每页频谱个数 PRF为每秒产生的速度值个数除以16像素为滚动一次个数即每页显示频谱个数
                                    double viewPageCount = pwWaveCount / viewWaveCount; //可省略 =128/16
                                    double newRate = pwWidth / viewPageCount;
                                    newUnit.setTimeScale(newRate);
                                }

                                // A non-integer stored baselineindex throws here, and nothing
                                // catches it in this case.
                                newUnit.setBaseLineIndex(int.Parse(baselineindex));
                                group1.MeasureGroup.AddMeasure(newUnit);
                                newUnit.SetAnchorBitmap();
                                foreach (KeyValuePair<string, JToken> kvp in unitjson)
                                {
                                    if ("baselineindex".Equals(kvp.Key.ToString()))
                                    {
                                        continue;
                                    }

                                    (double xx, double yy, string anchortype) = GetDSCPoint((JObject)kvp.Value);
                                    newUnit.AddAnchor(xx, yy, anchortype);
                                }
                                newUnit.Deselect();
                            }
                            break;
                        }


                    // Area traces get the pixel scale and are closed with ClosePath after their
                    // points are restored, rather than being deselected.
                    case "USMeasureTrace":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23

                                USMeasureTrace measure = new USMeasureTrace(Properties.Resources.Meas_info_AREA);

                                RegistDeleteFunctionForMeasure(rawImage, measure);

                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                measure.ClosePath();
                            }
                            break;
                        }
                    case "USMeasureTraceRatio":   //新测量项要在这里加
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23

                                // The ratio trace takes the area-ratio string.
                                USMeasureTraceRatio measure = new USMeasureTraceRatio(Properties.Resources.Meas_info_AreaRatio);
                                RegistDeleteFunctionForMeasure(rawImage, measure);
                                measure.SetScale(dscor.M_dbScalePixel);
                                group1.MeasureGroup.AddMeasure(measure);
                                measure.SetAnchorBitmap();
                                var datajson = onejson.ToString();
                                // When APathCount is present, it is set before the anchors are
                                // restored. A non-integer value throws on int.Parse.
                                if (onejson.ContainsKey("APathCount"))
                                {
                                    measure.APathCount = int.Parse(onejson["APathCount"].ToString());
                                }
                                AddScreenPointAnchorFromJObject(measure, onejson);
                                // ClosePath is called twice for the ratio trace, while the
                                // single-area trace calls it once.
                                measure.ClosePath();
                                measure.ClosePath();
                            }
                            break;
                        }
                    // Text annotations come from USMeasureFactory.GetAnnotate for the given image
                    // and go into AnnotateGroup, not MeasureGroup. Delete registration uses the
                    // annotation's AnnotateEdit.
                    case "USAnnotate":
                        {
                            foreach (KeyValuePair<string, JToken> kpair in typeJson)
                            {
                                JObject onejson = (JObject)kpair.Value;  //2022-05-23

                                USAnnotate ua = USMeasureFactory.GetAnnotate(rawImage);
                                ua.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForAnnotate(rawImage, ua.AnnotateEdit);
                                group1.AnnotateGroup.AddAnnotate(ua);

                                // A missing "content" property leaves the text empty instead of
                                // failing.
                                var strcontent = "";
                                if (onejson.ContainsKey("content"))
                                {
                                    strcontent = onejson["content"].ToString();
                                }
                                (double xx, double yy, string anchortype) = GetDSCPoint((JObject)onejson);
                                // The entry object itself carries the point that GetDSCPoint
                                // reads, alongside its optional content.
                                ua.AddAnchor(xx, yy, anchortype);

                                // The text is applied after the anchor is placed.
                                ua.setString(strcontent);
                            }
                            break;
                        }
                    // Arrows are created directly rather than through the factory and are
                    // collected in ArrowGroup. The content and anchor restore mirrors the text
                    // annotation case.
                    case "USArrowAnnotate":
                        {
                            foreach (KeyValuePair<string, JToken> type2 in typeJson)
                            {
                                JObject onejson = (JObject)type2.Value;
                                USArrowAnnotate ua = new USArrowAnnotate();
                                ua.CurrentRawImage = rawImage;
                                RegistDeleteFunctionForAnnotate(rawImage, ua.AnnotateEdit);
                                group1.ArrowGroup.AddArrow(ua);

                                var strcontent = "";
                                if (onejson.ContainsKey("content"))
                                {
                                    strcontent = onejson["content"].ToString();
                                }
                                (double xx, double yy, string anchortype) = GetDSCPoint((JObject)onejson);
                                ua.AddAnchor(xx, yy, anchortype);

                                ua.setString(strcontent);
                            }
                            break;
                        }
                }
            }
            // Only the TAMAX case swallows exceptions. A failure in any other case propagates out
            // of this method, and no group is returned.
            return group1;
        }
    }
}
