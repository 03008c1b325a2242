/*
 * Keeps several copies of one BasicDriverParameters and lets callers change the first copy by
 * property name using string values. The constructor clones the template itemcount times, points
 * DriverParamListItem at index 0 and installs a handler. USSaveParmetersByNameAction forwards a
 * non-empty name and its text to that handler, which passes them on to ColectionPropertyAction.
 * That method picks the target with a switch on the name, converts scalars with Convert and arrays
 * from JSON, and writes only into DriverParamListItem, leaving the other copies as cloned.
 * Conversion errors are not caught and reach the caller.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace USModels
{
    /// <summary>
    /// Holds itemcount clones of one parameter set and applies updates by name to the current item,
    /// which is the first clone.
    /// </summary>
    public class BasicDriverParamsList
    {
        /// <summary>
        /// Filled only by the second constructor; each entry comes from its own Clone call on the
        /// template.
        /// </summary>
        public List<BasicDriverParameters> DriverParamList { get; set; }
        /// <summary>
        /// After construction this is the same reference as DriverParamList[0]. Assigning another
        /// object here redirects every later name-based write to that object.
        /// </summary>
        public BasicDriverParameters DriverParamListItem { get; set; }
        /// <summary>
        /// Holds a single lambda assigned in the constructor rather than added with +=. When set,
        /// it routes to this instance's ColectionPropertyAction.
        /// </summary>
        private event EVRELIOSaveDriverParmetersDelegate USSUSSaveDriverParmetersDelegate;
        /// <summary>
        /// Leaves DriverParamList, DriverParamListItem and the handler null until a caller assigns
        /// the public properties.
        /// </summary>
        public BasicDriverParamsList()
        {

        }
        /// <summary>
        /// itemcount must be at least 1, or reading the first element throws.
        /// </summary>
        public BasicDriverParamsList(int itemcount, BasicDriverParameters baseDriverParameters)
        {
            // With itemcount 3, the list gets three clones at indexes 0 to 2 and
            // DriverParamListItem is the one at 0. A null template throws NullReferenceException
            // on the first Clone call.
            DriverParamList = new List<BasicDriverParameters>();
            for (int i = 0; i < itemcount; i++)
            {
                // The cast throws InvalidCastException if Clone returns something that is not a
                // BasicDriverParameters.
                BasicDriverParameters one = (BasicDriverParameters)(baseDriverParameters.Clone());
                DriverParamList.Add(one);
            }

            DriverParamListItem = DriverParamList[0];
            //注：这是很漂亮的做法。
            USSUSSaveDriverParmetersDelegate = (string paramName, string value) =>
            {
                // Repeats the null-or-empty check made by USSaveParmetersByNameAction, so an empty
                // name is dropped on either path; the text value is passed on as an object.
                if (!string.IsNullOrEmpty(paramName))
                {
                    ColectionPropertyAction(paramName, value);
                }
            };
        }

        /// <summary>
        /// Does nothing when built with the parameterless constructor, since no handler is set
        /// there.
        /// </summary>
        public void USSaveParmetersByNameAction(string paramName, string value)
        {
            if (USSUSSaveDriverParmetersDelegate != null)
            {
                if (!string.IsNullOrEmpty(paramName))
                {
                    USSUSSaveDriverParmetersDelegate(paramName, value);
                }
            }
        }

        /// <summary>
        /// Scalar values are converted with Convert. Array entries are read as JSON int arrays and are
        /// copied only up to the target's existing length. Unknown names, and the two gate names,
        /// are ignored.
        /// </summary>
        private void ColectionPropertyAction(string paramName, object propertyValue)
        {
            // Receives the parsed JSON array in the four array cases.
            int[] temparr;

            // Each case string equals the name of the property it writes.
            switch (paramName)
            {
                case "DopplerAngle":
                    // Convert.ToInt32 parses the text. Null gives 0, text such as "12.5" or "abc"
                    // throws FormatException, and a number beyond the int range throws
                    // OverflowException.
                    DriverParamListItem.DopplerAngle=Convert.ToInt32(propertyValue);
                    break;
                case "DopplerDopGain":
                    DriverParamListItem.DopplerDopGain=Convert.ToInt32(propertyValue);
                    break;
                case "DopplerBSF":
                    DriverParamListItem.DopplerBSF=Convert.ToInt32(propertyValue);
                    break;
                case "DopplerSVSV":
                    DriverParamListItem.DopplerSVSV=Convert.ToInt32(propertyValue);
                    break;
                case "DopplerFocdest":
                    DriverParamListItem.DopplerFocdest=Convert.ToInt32(propertyValue);
                    break;
                case "DopplerQref":
                    DriverParamListItem.DopplerQref=Convert.ToInt32(propertyValue);
                    break;
                case "DopplerRejt":
                    DriverParamListItem.DopplerRejt=Convert.ToInt32(propertyValue); 
                    break;
                case "DopplerPRF":
                    DriverParamListItem.DopplerPRF=Convert.ToInt32(propertyValue); 
                    break;
                case "DopplerGatetx":
                    DriverParamListItem.DopplerGatetx=Convert.ToInt32(propertyValue); 
                    break;
                case "DopplerCFmod":
                    DriverParamListItem.DopplerCFmod=Convert.ToInt32(propertyValue); 
                    break;
                case "DopplerTGC":
                    DriverParamListItem.DopplerTGC=Convert.ToInt32(propertyValue); 
                    break;
                case "DopplerTGC_V":
                    // The value must be a JSON int array such as "[1,2,3]", or "null", which
                    // yields null and skips the copy. The copy uses the target's length: with a
                    // 4-slot target, "[1,2,3,4,5]" writes the first four and "[1,2]" throws
                    // ArgumentException because the source is too short.
                    temparr = propertyValue == null ? null : JsonConvert.DeserializeObject<int[]>((string)propertyValue);
                    if (temparr != null)
                        System.Array.Copy(temparr, DriverParamListItem.DopplerTGC_V, DriverParamListItem.DopplerTGC_V.Length);
                    break;
                case "DopplerFocuspoint":
                    // Same copy rule as DopplerTGC_V; while DopplerFocuspoint is still empty,
                    // nothing is written.
                    temparr = propertyValue == null ? null : JsonConvert.DeserializeObject<int[]>((string)propertyValue);
                    if (temparr != null)
                        System.Array.Copy(temparr, DriverParamListItem.DopplerFocuspoint, DriverParamListItem.DopplerFocuspoint.Length);
                    break;
                case "DopplerSVPRF":
                    DriverParamListItem.DopplerSVPRF=Convert.ToInt32(propertyValue); 
                    break;
                case "DopplerPolarity":
                    DriverParamListItem.DopplerPolarity=Convert.ToInt32(propertyValue); 
                    break;
                case "DopplerFocsize":
                    DriverParamListItem.DopplerFocsize=Convert.ToInt32(propertyValue); 
                    break;
                case "DopplerAvPRF":
                    DriverParamListItem.DopplerAvPRF=Convert.ToInt32(propertyValue); 
                    break;
                case "WallFilterStrength":
                    DriverParamListItem.WallFilterStrength = Convert.ToInt32(propertyValue);
                    break;
                case "WallBlewable":
                    DriverParamListItem.WallBlewable = Convert.ToInt32(propertyValue);
                    break;
                case "ActiveUsedCount":
                    // The three count cases write members inherited from BasdeParams, replacing
                    // the constructor's defaults of 1, 5 and 1.
                    DriverParamListItem.ActiveUsedCount=Convert.ToInt32(propertyValue); 
                    break;
                case "InActiveUsedCount":
                    DriverParamListItem.InActiveUsedCount = Convert.ToInt32(propertyValue);
                    break;
                case "ResetHardwareUsedCount":
                    DriverParamListItem.ResetHardwareUsedCount = Convert.ToInt32(propertyValue);
                    break;
                case "WfmxPos":
                    DriverParamListItem.WfmxPos = Convert.ToInt32(propertyValue);
                    break;
                case "TraceIndex":
                    DriverParamListItem.TraceIndex = Convert.ToInt32(propertyValue);
                    break;
                case "CrossX":
                    // CrossX is a long, so this case alone uses Convert.ToInt64.
                    DriverParamListItem.CrossX = Convert.ToInt64(propertyValue);
                    break;
                case "CrossY":
                    DriverParamListItem.CrossY = Convert.ToInt32(propertyValue);
                    break;
                case "UswpCCvalue":
                    DriverParamListItem.UswpCCvalue = Convert.ToInt32(propertyValue);
                    break;
                case "MiddleCCvalue":
                    DriverParamListItem.MiddleCCvalue=Convert.ToInt32(propertyValue); 
                    break;
                case "PDIFocuspoint":
                    // Same rule again. Because the target starts empty, this only takes effect
                    // after the item's array has been given a length.
                    temparr = propertyValue == null ? null : JsonConvert.DeserializeObject<int[]>((string)propertyValue);
                    if (temparr != null)
                        System.Array.Copy(temparr, DriverParamListItem.PDIFocuspoint, DriverParamListItem.PDIFocuspoint.Length);

                    break;
                case "PDIFocsize":
                    DriverParamListItem.PDIFocsize=Convert.ToInt32(propertyValue); 
                    break;
                case "PDIFPRF":
                    DriverParamListItem.PDIFPRF=Convert.ToInt32(propertyValue); 
                    break;
                case "PDICFmod":
                    DriverParamListItem.PDICFmod=Convert.ToInt32(propertyValue); 
                    break;
                case "PDIGatetx":
                    DriverParamListItem.PDIGatetx=Convert.ToInt32(propertyValue); 
                    break;
                case "PDITGC":
                    DriverParamListItem.PDITGC=Convert.ToInt32(propertyValue); 
                    break;
                case "PDITGC_V":
                    // Follows the same rule. Its backing field is protected, so a subclass can
                    // size it before updates arrive.
                    temparr = propertyValue == null ? null : JsonConvert.DeserializeObject<int[]>((string)propertyValue);
                    if (temparr != null)
                        System.Array.Copy(temparr, DriverParamListItem.PDITGC_V, DriverParamListItem.PDITGC_V.Length);
                    break;
                case "PDIFocdest":
                    DriverParamListItem.PDIFocdest=Convert.ToInt32(propertyValue); 
                    break;
                case "PDIGain":
                    DriverParamListItem.PDIGain=Convert.ToInt32(propertyValue); 
                    break;
                case "PDIRejt":
                    DriverParamListItem.PDIRejt=Convert.ToInt32(propertyValue); 
                    break;
                case "PDIQref":
                    DriverParamListItem.PDIQref=Convert.ToInt32(propertyValue); 
                    break;
                case "PDIAvPRF":
                    DriverParamListItem.PDIAvPRF=Convert.ToInt32(propertyValue); 
                    break;
                case "CD_CC_Power":
                    DriverParamListItem.CD_CC_Power = Convert.ToInt32(propertyValue);
                    break;
                case "PE0":
                    DriverParamListItem.PE0 = Convert.ToInt32(propertyValue);
                    break;
                case "PRF0":
                    DriverParamListItem.PRF0 = Convert.ToInt32(propertyValue);
                    break;
                case "QREF0":
                    DriverParamListItem.QREF0 = Convert.ToInt32(propertyValue);
                    break;
                case "REJT0":
                    DriverParamListItem.REJT0 = Convert.ToInt32(propertyValue);
                    break;
                case "RhochNow":
                    DriverParamListItem.RhochNow = Convert.ToInt32(propertyValue);
                    break;
                case "PWCurrentVela":
                    DriverParamListItem.PWCurrentVela = Convert.ToInt32(propertyValue);
                    break;
                case "PWPrfLevel":
                    DriverParamListItem.PWPrfLevel = Convert.ToInt32(propertyValue);
                    break;
                case "PWPgThrd":
                    DriverParamListItem.PWPgThrd = Convert.ToInt32(propertyValue);
                    break;
                case "PWPgGain":
                    DriverParamListItem.PWPgGain = Convert.ToInt32(propertyValue);
                    break;
                case "PWWallLevel":
                    DriverParamListItem.PWWallLevel = Convert.ToInt32(propertyValue);
                    break;
                case "PDITGCNegative":
                    // This goes through the linked setter, so PDITGC moves too: with the negative
                    // at 0 and PDITGC at 20, the text "4" leaves PDITGC at 16. A "PDITGC" update
                    // arriving afterwards overwrites that shift, while one arriving earlier gets
                    // shifted.
                    DriverParamListItem.PDITGCNegative = Convert.ToInt32(propertyValue);
                    break;
                case "SmoothingMethod":
                    DriverParamListItem.SmoothingMethod = Convert.ToInt32(propertyValue);
                    break;
                case "VideoMode":
                    // Stores the enum as a JSON string rather than as a number.
                    DriverParamListItem.VideoMode = JsonConvert.SerializeObject((VIDEO_MODE)Convert.ToInt32(propertyValue));
                    break;
                case "DopplerGateMode":
                    break;
                case "GateSize":
                    break;
                case "PWRHBStartX":
                    DriverParamListItem.PWRHBStartX = Convert.ToInt32(propertyValue);
                    break;
                case "PWRHBStartY":
                    DriverParamListItem.PWRHBStartY=Convert.ToInt32(propertyValue);
                    break;                
                // A name that differs only in case, such as "dopplerangle", also ends up here and
                // changes nothing.
                default:
                    break;
            }

        }
    }
}
