/*
 * Turns measure keys into measure and annotation marks bound to a raw image, and builds the WPF
 * measure menu that creates them in the current viewer. GetMeasureByName maps each key, whether a
 * button name or a literal label, to a newly constructed measure with its resource labels, and
 * returns null for a key it does not know. MenuKeys lists the keys the menu offers by group
 * together with the viewer types each group fits. BuildMeasureMenu turns each key into an item
 * through MarkMenuItem and, each time the menu opens, hides the groups whose viewer list lacks the
 * current viewer's type. A click asks currentViewer for the viewer at that moment and hands it the
 * mark built from its generalImage.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using TorriLin.OldUSKit;
using FenvoDex.USViewers;
using FenvoDex.wirelessusg3.USArrowMeasures;
using FenvoDex.wirelessusg3.USBloodMeasures;
using FenvoDex.wirelessusg3.BBMeasures;
using FenvoDex.wirelessusg3;
using FenvoDex.Properties;
using USModels;

namespace FenvoDex.Factories
{
    /// <summary>
    /// Holds no state beyond the readonly tables, so its methods need no setup before use.
    /// </summary>
    internal static class USMeasureFactory
    {
        /// <summary>
        /// Each call builds a new object, so callers never share a measure; the raw image is
        /// attached after construction, and only the vessel measure also reads from it in its
        /// constructor.
        /// </summary>
        public static USMeasure GetMeasureByName(String measureName, EVRELIORawImage rawImage)
        {
            // Stays null when no case matches, e.g. for an empty or misspelled key, and that null
            // is returned.
            USMeasure measure = null;
            switch (measureName)
            {
                case "btnPWMeasureSDPI":
                    measure = new USMeasurePWSDPI();
                    break;
                // The PW blood measures are built as LoadImagesFromLocal rebuilds them.
                case "btnPWMeasureTAMAX":
                    measure = new USMeasureTAMAX(NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH, 4d);
                    break;
                case "btnPWMeasureVessel":
                    // The baseline index comes from the image only when it is a SUSPWExImage; any
                    // other image, or null, gives 2.
                    measure = new USMeasurePWVessel(NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH, (rawImage as SUSPWExImage)?.BaseLineIndex ?? 2);
                    break;
                case "btnPWMeasureVesselDia":
                    measure = new USMeasurePWVesselDia();
                    break;
                case "btnMeasureCardiac":
                    measure = new USMeasureCardiacAIEF(Resources.MeasureVolume, Resources.Meas_info_AREA);
                    break;
                case "btnMeasureLength":
                    measure = new USMeasureLength(Resources.Meas_info_LENGTH);
                    break;
                // This literal key, like the other literal keys that repeat a button key (the
                // angle, area and trace ones below) and the btnNoObstetrics keys, builds the same
                // class and labels as its button key and is not in MenuKeys, so the measure menu
                // never passes it.
                case "长度":
                    measure = new USMeasureLength(Resources.Meas_info_LENGTH);
                    break;
                case "btnMeasureVolumeLength":
                    measure = new USMeasureVolumeLength(Resources.MeasureVolumeLength, Resources.MeasureVolume);
                    break;
                case "btnMeasureVolumeThickness":
                    measure = new USMeasureVolumeThickness(Resources.Meas_info_LENGTH, Resources.MeasureVolume, Resources.MeasureVolumeThickness);
                    break;
                case "btnMeasureVolumeWidth":
                    measure = new USMeasureVolumeWidth(Resources.Meas_info_LENGTH, Resources.MeasureVolumeWidth, Resources.MeasureVolume);
                    break;
                case "btnNoObstetricsMeasureLength":
                    measure = new USMeasureLength(Resources.Meas_info_LENGTH);
                    break;
                case "btnMeasureAngle":
                    measure = new USMeasureAngle(Resources.Meas_info_ANGLE);
                    break;
                case "角度":
                    measure = new USMeasureAngle(Resources.Meas_info_ANGLE);
                    break;
                case "btnNoObstetricsMeasureAngle":
                    measure = new USMeasureAngle(Resources.Meas_info_ANGLE);
                    break;
                case "btnMeasureAreaCir":
                    measure = new USMeasureArea(Resources.Meas_info_AREA, Resources.Meas_info_CIRCUM);
                    break;
                case "面积/周长":
                    measure = new USMeasureArea(Resources.Meas_info_AREA, Resources.Meas_info_CIRCUM);
                    break;
                case "btnNoObstetricsMeasureAreaCir":
                    measure = new USMeasureArea(Resources.Meas_info_AREA, Resources.Meas_info_CIRCUM);
                    break;
                case "btnMeasureTrace":
                    measure = new USMeasureTrace(Resources.Meas_info_AREA);
					break;
                case "USMeasureTraceRatio":
                    measure = new USMeasureTraceRatio(Resources.Meas_info_AreaRatio);
                    break;
                case "btnNoObstetricsMeasureTraceRatio":
                    measure = new USMeasureTraceRatio(Resources.Meas_info_AreaRatio);
                    break;
                case "轨迹":
                    measure = new USMeasureTrace(Resources.Meas_info_AREA);
                    break;
                case "btnNoObstetricsMeasureTrace":
                    measure = new USMeasureTrace(Resources.Meas_info_AREA);
					break;
                case "btnMeasureCRL":
                    measure = new USMeasureCRL(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_CRL);
                    break;
                case "btnMeasureBPD":
                    measure = new USMeasureBPD(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_BPD);
                    break;
                case "btnMeasureGSD":
                    measure = new USMeasureGS(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_GS);
                    break;
                case "btnMeasureFL":
                    measure = new USMeasureFL(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_FL);
                    break;
                case "btnMeasureHC":
                    measure = new USMeasureHC(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_HC);
                    break;
                case "btnMeasureAC":
                    measure = new USMeasureAC(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_AC);
					break;
                case "btnMeasureBPD_EFW":
                    measure = new USMeasureBPD_EFW(Resources.Meas_info_GA_BPD, Resources.MeasureEFW);
                    break;
                case "btnMeasureFL_EFW":
                    measure = new USMeasureFL_EFW(Resources.Meas_info_GA_FL, Resources.MeasureEFW);
                    break;
                case "btnMeasureBBHeartRate":
                    measure = new USMeasureBBPWHeartRate(Resources.Heartbeat, Resources.MeasureHeartRate2);
                    break;
                case "btnMeasureBBSD":
                    measure = new USMeasureBBPWSD();
                    break;
                case "btnMeasureBBLVID":
					measure = new USMeasureBBBMLVID();
					break;
				case "btnPWMeasureVelocity":
					measure = new USMeasurePWSpeed(Resources.MeasureVelocity);
					break;
                case "btnBMMeasureDistance":
                    measure = new USMeasureBMDistance(Resources.Distance);
                    break;
                case "btnBMMeasureHeartRate":
					measure = new USMeasureBMHeartRate(Resources.Heartbeat);
					break;
                case "btnBMMeasureTime":
					measure = new USMeasureBMTime(Resources.Time);
					break;
                case "btnBMMeasureLVID":
                    measure = new USMeasureBMLVID();
                    break;
                case "btnPWMeasureHeartRate2":
					measure = new USMeasurePWHeartRate(Resources.MeasureVelocity, Resources.MeasureHeartRate2);
					break;
                case "btnPWMeasureSD":
					measure = new USMeasurePWSD(Resources.MeasureVelocity);
					break;
				case "BB长度":
					measure = new USMeasureBBLength(Resources.Meas_info_LENGTH);
					break;
				case "BB面积/周长":
					measure = new USMeasureBBArea(Resources.Meas_info_AREA, Resources.Meas_info_CIRCUM);
					break;
				case "BB角度":
					measure = new USMeasureAngle(Resources.Meas_info_ANGLE);
					break;
				case "BB子宫内膜厚度":
					// These BB keys pass measureName itself, BB prefix included, as the label,
					// while the matching plain keys further down pass their own literal.
					measure = new USMeasureBBZigongNeimoThickness(measureName);
					break;
				case "BB脏器移动距离":
					measure = new USMeasureBBVisceraMoveDistance(measureName);
					break;
				case "BB逼尿肌厚度":
					measure = new USMeasureBBBiniaojiThickness(measureName);
					break;
				case "BB腹直肌分离距离":
					measure = new USMeasureBBFuzhijiSeparationDistance(measureName);
					break;
				case "BB耻骨联合距离":
					measure = new USMeasureBBChiguUnionDistance(measureName);
					break;
				case "BB腹壁脂肪厚度":
					measure = new USMeasureBBFubiFatThickness(measureName);
					break;
				case "BB尿道倾斜角":
					// Builds the same class as the plain key below, with the same unprefixed
					// label.
					measure = new USMeasureNiaodaoSlantAngle("尿道倾斜角");
					break;
				case "BB肛直肠角":
					measure = new USMeasureGangzhichangAngle(Resources.Meas_info_ANGLE);
					break;
				case "BB残余尿量":
                    measure = new USMeasureBBCanniaoYuliang(Resources.Meas_info_LENGTH);
					break;
				case "BB轨迹":
					measure = new USMeasureBBTrace(Resources.Meas_info_AREA);
					break;

                case "脏器移动距离":
                    measure = new USMeasureVisceraMoveDistance("脏器移动距离");
                    break;
                case "子宫内膜厚度":
                    measure = new USMeasureZigongNeimoThickness("子宫内膜厚度");
                    break;
                case "逼尿肌厚度":
                    measure = new USMeasureBiniaojiThickness("逼尿肌厚度");
                    break;
                case "腹直肌分离距离":
                    measure = new USMeasureFuzhijiSeparationDistance("腹直肌分离距离");
                    break;
                case "耻骨联合距离":
                    measure = new USMeasureChiguUnionDistance("耻骨联合距离");
                    break;
                case "腹壁脂肪厚度":
                    measure = new USMeasureFubiFatThickness("腹壁脂肪厚度");
                    break;
                case "尿道倾斜角":
                    measure = new USMeasureNiaodaoSlantAngle("尿道倾斜角");
                    break;
                case "肛直肠角":
                    measure = new USMeasureGangzhichangAngle(Resources.Meas_info_ANGLE);
                    break;
                case "残余尿量":
                    measure = new USMeasureCanniaoYuliang(Resources.Meas_info_LENGTH);
                    break;

                case "BB体积":
                    measure = new USMeasureBBVolume(Resources.MeasureVolumeLength, Resources.MeasureVolumeWidth, Resources.MeasureVolumeThickness, Resources.MeasureVolume);
					break;
				case "BB头臀长":
					measure = new USMeasureBBCRL(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_CRL);
					break;
				case "BB双顶径":
					measure = new USMeasureBBBPD(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_BPD);
					break;
				case "BB孕囊直径":
					measure = new USMeasureBBGS(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_GS);
					break;
				case "BB股骨长":
					measure = new USMeasureBBFL(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_FL);
					break;
				case "BB头围":
					measure = new USMeasureBBHC(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_GA_HC);
					break;
				case "BB腹围":
					measure = new USMeasureBBAC(Resources.Meas_info_GA, Resources.Meas_info_EDD, Resources.Meas_info_AC);
			    break;
			    case "BB胎重_双顶径":
			        measure = new USMeasureBBBPD_EFW(Resources.Meas_info_GA_BPD, Resources.MeasureEFW);
				    break;
			    case "BB胎重_股骨长":
			        measure = new USMeasureBBFL_EFW(Resources.Meas_info_GA_FL, Resources.MeasureEFW);
				    break;
			}
			// Only a matched key gets the image; an unknown key returns null without touching
			// rawImage.
			if(measure != null)
			{
				measure.CurrentRawImage = rawImage;
			}
			return measure;
		}

		/// <summary>
		/// Annotations need no key; each call returns a new USAnnotate set on the given image.
		/// </summary>
		public static USAnnotate GetAnnotate(EVRELIORawImage rawImage)
		{
			USAnnotate annotate = new USAnnotate();
			annotate.CurrentRawImage = rawImage;
			return annotate;
		}

        /// <summary>
        /// The viewers of one B image whose code takes the single-image measures (the B/M viewer
        /// takes the M-mode ones on its M strip), and the PW viewers.
        /// </summary>
        private static readonly Type[] singleBViewers = { typeof(USMagEnhanceViewer), typeof(USColorViewer), typeof(USColorExViewer) };
        /// <summary>
        /// Viewers that take the basic PW measures; the TAMAX, vessel diameter, SDPI and vessel
        /// groups in MenuKeys list narrower sets.
        /// </summary>
        private static readonly Type[] pwViewers = { typeof(USPWExViewer), typeof(USPWViewer), typeof(USCDExViewer) };

        /// <summary>
        /// The keys the measure menu offers, one per tool, grouped by the image they fit, with the
        /// viewers whose code takes them: residual urine (canvas-pixel anchors) and cardiac AI
        /// (processed on creation) only in the B viewer, TAMAX and vessel diameter in the
        /// full-screen PW and duplex viewers, SDPI and the vessel measure in the full-screen one.
        /// </summary>
        public static readonly (string Group, Type[] Viewers, string[] Keys)[] MenuKeys =
        {
            ("B-mode", singleBViewers, new[] { "btnMeasureLength", "btnMeasureAngle", "btnMeasureAreaCir", "btnMeasureTrace", "USMeasureTraceRatio" }),
            ("Residual urine, cardiac", new[] { typeof(USMagEnhanceViewer) }, new[] { "残余尿量", "btnMeasureCardiac" }),
            ("Obstetrics", singleBViewers, new[] { "btnMeasureBPD", "btnMeasureHC", "btnMeasureAC", "btnMeasureFL", "btnMeasureCRL", "btnMeasureGSD",
                "btnMeasureBPD_EFW", "btnMeasureFL_EFW" }),
            ("Pelvic floor", singleBViewers, new[] { "逼尿肌厚度", "子宫内膜厚度", "脏器移动距离", "腹直肌分离距离", "耻骨联合距离", "腹壁脂肪厚度", "尿道倾斜角", "肛直肠角" }),
            ("Dual (BB)", new[] { typeof(USBBViewer) }, new[] { "BB长度", "BB角度", "BB面积/周长", "BB轨迹", "BB体积", "BB残余尿量", "BB双顶径", "BB头围", "BB腹围", "BB股骨长",
                "BB头臀长", "BB孕囊直径", "BB胎重_双顶径", "BB胎重_股骨长", "BB逼尿肌厚度", "BB子宫内膜厚度", "BB脏器移动距离",
                "BB腹直肌分离距离", "BB耻骨联合距离", "BB腹壁脂肪厚度", "BB尿道倾斜角", "BB肛直肠角",
                "btnMeasureBBHeartRate", "btnMeasureBBSD", "btnMeasureBBLVID",
                // Their scale is that of the half of a dual image that holds both anchors.
                "btnMeasureVolumeLength", "btnMeasureVolumeWidth", "btnMeasureVolumeThickness" }),
            ("M-mode", new[] { typeof(USBMHalfViewer) }, new[] { "btnBMMeasureDistance", "btnBMMeasureTime", "btnBMMeasureHeartRate", "btnBMMeasureLVID" }),
            ("PW", pwViewers, new[] { "btnPWMeasureVelocity", "btnPWMeasureSD", "btnPWMeasureHeartRate2" }),
            ("PW TAMAX", new[] { typeof(USPWExViewer), typeof(USCDExViewer) }, new[] { "btnPWMeasureTAMAX", "btnPWMeasureVesselDia" }),
            ("PW SDPI, vessel", new[] { typeof(USPWExViewer) }, new[] { "btnPWMeasureSDPI", "btnPWMeasureVessel" }),
        };

        /// <summary>
        /// The measure menu under menu: a submenu per MenuKeys group, then Annotate and Arrow. On
        /// opening it shows the groups the current viewer takes, Annotate always, and Arrow in the
        /// viewers that place one on the next click (B, B/M, dual B). A click builds the mark for
        /// the image of the viewer currentViewer gives and hands it to that viewer's CreatMark;
        /// with no viewer it does nothing.
        /// </summary>
        public static void BuildMeasureMenu(MenuItem menu, Func<USViewer> currentViewer)
        {
            // Maps each group item, and the Arrow item, to the viewer types it is shown for; items
            // left out of this map, such as Annotate, are never hidden.
            Dictionary<MenuItem, Type[]> viewersOf = new Dictionary<MenuItem, Type[]>();
            foreach (var group in MenuKeys)
            {
                MenuItem groupItem = new MenuItem { Header = group.Group };
                foreach (string key in group.Keys)
                {
                    // Every key in MenuKeys has a case in GetMeasureByName, so a click never
                    // passes a null mark, and a new key needs a case there too. Since C# 5 the
                    // foreach variable is fresh on each pass, so each lambda keeps its own key,
                    // and the measure is built anew on every click.
                    groupItem.Items.Add(MarkMenuItem(key, currentViewer, image => GetMeasureByName(key, image)));
                }
                // Visibility is decided per group submenu; the items inside a group are not
                // checked one by one.
                viewersOf[groupItem] = group.Viewers;
                menu.Items.Add(groupItem);
            }
            // Added after the groups and kept out of viewersOf, so Annotate stays visible with any
            // viewer, even none.
            menu.Items.Add(MarkMenuItem("Annotate", currentViewer, image => GetAnnotate(image)));
            MenuItem arrowItem = MarkMenuItem("Arrow", currentViewer, image => new USArrowAnnotate { CurrentRawImage = image });
            // Arrow is collapsed in every other viewer, including the PW ones.
            viewersOf[arrowItem] = new[] { typeof(USMagEnhanceViewer), typeof(USBMHalfViewer), typeof(USBBViewer) };
            menu.Items.Add(arrowItem);
            // Visibility is recomputed on every opening rather than once, because the viewer that
            // currentViewer returns can change between openings.
            menu.SubmenuOpened += (s, e) =>
            {
                // With no viewer this is null, which matches no array entry, so every group and
                // Arrow are collapsed and only Annotate remains.
                Type viewer = currentViewer()?.GetType();
                foreach (var pair in viewersOf)
                {
                    // Array.IndexOf compares types exactly, so a subclass of a listed viewer does
                    // not match; e.g. a USPWViewer shows the PW group but neither PW TAMAX nor PW
                    // SDPI, vessel.
                    pair.Key.Visibility = Array.IndexOf(pair.Value, viewer) >= 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            };
        }

        /// <summary>
        /// Shared builder for every menu item: the header becomes the item text, and build turns
        /// the chosen viewer's image into the mark.
        /// </summary>
        private static MenuItem MarkMenuItem(string header, Func<USViewer> currentViewer, Func<EVRELIORawImage, USMark> build)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += async (s, e) =>
            {
                // Read at click time, not when the menu is built, so the mark goes to whichever
                // viewer is current then; with none the click does nothing.
                USViewer viewer = currentViewer();
                if (viewer != null)
                {
                    // The mark is built from that viewer's generalImage, so its CurrentRawImage is
                    // the image the viewer shows, and the handler waits for CreatMark to finish.
                    await viewer.CreatMark(build(viewer.generalImage));
                }
            };
            return item;
        }
	}
}
