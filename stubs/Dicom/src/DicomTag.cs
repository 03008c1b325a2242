// Stands for fo-dicom 4's DicomTag and DicomVR (namespace Dicom, assembly Dicom.Core), which no
// registry here serves: the tags the program names (plus the DIMSE command and file meta tags the
// replacement writes itself), each with the VR the DICOM data dictionary gives it, so that values
// added by tag are encoded and implicit-VR data read back is typed.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dicom
{
    /// <summary>
    /// Only the VRs named below exist as fields here, whereas fo-dicom's DicomVR also has fields
    /// for OD, OF, OL, UC and UR.
    /// </summary>
    public sealed class DicomVR
    {
        private static readonly Dictionary<string, DicomVR> all = new Dictionary<string, DicomVR>();

        public static readonly DicomVR AE = Make("AE"), AS = Make("AS"), CS = Make("CS"), DA = Make("DA"), DS = Make("DS"),
            DT = Make("DT"), FD = Make("FD"), FL = Make("FL"), IS = Make("IS"), LO = Make("LO"), LT = Make("LT"), OB = Make("OB"),
            OW = Make("OW"), PN = Make("PN"), SH = Make("SH"), SL = Make("SL"), SQ = Make("SQ"), SS = Make("SS"), ST = Make("ST"),
            TM = Make("TM"), UI = Make("UI"), UL = Make("UL"), UN = Make("UN"), US = Make("US"), UT = Make("UT");

        public string Code { get; }

        private DicomVR(string code)
        {
            Code = code;
        }

        private static DicomVR Make(string code)
        {
            return all[code] = new DicomVR(code);
        }

        /// <summary>VRs this replacement has no name for (OF, OD, UC, UR ...) keep their code and are carried as bytes.</summary>
        internal static DicomVR Parse(string code)
        {
            // An unknown code gives a new VR object here, whereas fo-dicom's DicomVR.Parse throws
            // for a code it does not know.
            return all.TryGetValue(code, out DicomVR vr) ? vr : new DicomVR(code);
        }

        internal bool IsString => "AE AS CS DA DS DT IS LO LT PN SH ST TM UC UI UR UT".Contains(Code);

        /// <summary>Text that the Specific Character Set applies to; the other string VRs are plain ASCII.</summary>
        internal bool IsText => "LO LT PN SH ST UC UT".Contains(Code);

        /// <summary>Explicit VR encoding gives these a 2-byte reserved field and a 4-byte length.</summary>
        internal bool HasLongLength => "OB OD OF OL OV OW SQ SV UC UN UR UT UV".Contains(Code);

        internal int ValueSize => Code == "US" || Code == "SS" ? 2 : Code == "UL" || Code == "SL" || Code == "FL" ? 4 : Code == "FD" ? 8 : 1;

        internal byte PadByte => IsString && Code != "UI" ? (byte)' ' : (byte)0;

        public override string ToString()
        {
            return Code;
        }
    }

    /// <summary>
    /// Only the tags listed below exist as fields here, whereas fo-dicom's DicomTag has a field for
    /// every tag in its data dictionary.
    /// </summary>
    public sealed class DicomTag : IComparable<DicomTag>
    {
        private static Dictionary<uint, DicomTag> known;

        public ushort Group { get; }

        public ushort Element { get; }

        /// <summary>The dictionary VR; null for a tag the replacement does not know.</summary>
        internal DicomVR VR { get; }

        /// <summary>
        /// The constructor is private, so a tag comes only from the fields or from Lookup, whereas
        /// fo-dicom's DicomTag has a public constructor that takes the group and element.
        /// </summary>
        private DicomTag(ushort group, ushort element, DicomVR vr)
        {
            Group = group;
            Element = element;
            // A tag not named here gets a null VR, unless its element is 0, which gets UL.
            // fo-dicom's dictionary instead gives a tag it does not know the VR UN.
            VR = vr ?? (element == 0 ? DicomVR.UL : null);
        }

        private uint Key => ((uint)Group << 16) | Element;

        /// <summary>The named tag of that number (so its VR is known), or a new unnamed one.</summary>
        internal static DicomTag Lookup(ushort group, ushort element)
        {
            if (known == null)
            {
                Dictionary<uint, DicomTag> tags = new Dictionary<uint, DicomTag>();
                foreach (FieldInfo field in typeof(DicomTag).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    DicomTag tag = (DicomTag)field.GetValue(null);
                    tags[tag.Key] = tag;
                }
                known = tags;
            }
            return known.TryGetValue(((uint)group << 16) | element, out DicomTag found) ? found : new DicomTag(group, element, null);
        }

        public int CompareTo(DicomTag other)
        {
            return Key.CompareTo(other.Key);
        }

        public override bool Equals(object obj)
        {
            return obj is DicomTag other && other.Key == Key;
        }

        public override int GetHashCode()
        {
            return (int)Key;
        }

        public static bool operator ==(DicomTag a, DicomTag b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(DicomTag a, DicomTag b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("({0:X4},{1:X4})", Group, Element);
        }

        private static DicomTag T(ushort group, ushort element, DicomVR vr)
        {
            return new DicomTag(group, element, vr);
        }

        // DIMSE command group
        public static readonly DicomTag CommandGroupLength = T(0x0000, 0x0000, DicomVR.UL);
        public static readonly DicomTag AffectedSOPClassUID = T(0x0000, 0x0002, DicomVR.UI);
        public static readonly DicomTag CommandField = T(0x0000, 0x0100, DicomVR.US);
        public static readonly DicomTag MessageID = T(0x0000, 0x0110, DicomVR.US);
        public static readonly DicomTag MessageIDBeingRespondedTo = T(0x0000, 0x0120, DicomVR.US);
        public static readonly DicomTag Priority = T(0x0000, 0x0700, DicomVR.US);
        public static readonly DicomTag CommandDataSetType = T(0x0000, 0x0800, DicomVR.US);
        public static readonly DicomTag Status = T(0x0000, 0x0900, DicomVR.US);
        public static readonly DicomTag ErrorComment = T(0x0000, 0x0902, DicomVR.LO);
        public static readonly DicomTag AffectedSOPInstanceUID = T(0x0000, 0x1000, DicomVR.UI);

        // File meta information
        public static readonly DicomTag FileMetaInformationGroupLength = T(0x0002, 0x0000, DicomVR.UL);
        public static readonly DicomTag FileMetaInformationVersion = T(0x0002, 0x0001, DicomVR.OB);
        public static readonly DicomTag MediaStorageSOPClassUID = T(0x0002, 0x0002, DicomVR.UI);
        public static readonly DicomTag MediaStorageSOPInstanceUID = T(0x0002, 0x0003, DicomVR.UI);
        public static readonly DicomTag TransferSyntaxUID = T(0x0002, 0x0010, DicomVR.UI);
        public static readonly DicomTag ImplementationClassUID = T(0x0002, 0x0012, DicomVR.UI);

        public static readonly DicomTag SpecificCharacterSet = T(0x0008, 0x0005, DicomVR.CS);
        public static readonly DicomTag ImageType = T(0x0008, 0x0008, DicomVR.CS);
        public static readonly DicomTag SOPClassUID = T(0x0008, 0x0016, DicomVR.UI);
        public static readonly DicomTag SOPInstanceUID = T(0x0008, 0x0018, DicomVR.UI);
        public static readonly DicomTag StudyDate = T(0x0008, 0x0020, DicomVR.DA);
        public static readonly DicomTag SeriesDate = T(0x0008, 0x0021, DicomVR.DA);
        public static readonly DicomTag ContentDate = T(0x0008, 0x0023, DicomVR.DA);
        public static readonly DicomTag StudyTime = T(0x0008, 0x0030, DicomVR.TM);
        public static readonly DicomTag SeriesTime = T(0x0008, 0x0031, DicomVR.TM);
        public static readonly DicomTag ContentTime = T(0x0008, 0x0033, DicomVR.TM);
        public static readonly DicomTag AccessionNumber = T(0x0008, 0x0050, DicomVR.SH);
        public static readonly DicomTag QueryRetrieveLevel = T(0x0008, 0x0052, DicomVR.CS);
        public static readonly DicomTag Modality = T(0x0008, 0x0060, DicomVR.CS);
        public static readonly DicomTag ModalitiesInStudy = T(0x0008, 0x0061, DicomVR.CS);
        public static readonly DicomTag ConversionType = T(0x0008, 0x0064, DicomVR.CS);
        public static readonly DicomTag Manufacturer = T(0x0008, 0x0070, DicomVR.LO);
        public static readonly DicomTag InstitutionName = T(0x0008, 0x0080, DicomVR.LO);
        public static readonly DicomTag ReferringPhysicianName = T(0x0008, 0x0090, DicomVR.PN);
        public static readonly DicomTag StudyDescription = T(0x0008, 0x1030, DicomVR.LO);
        public static readonly DicomTag SeriesDescription = T(0x0008, 0x103E, DicomVR.LO);
        public static readonly DicomTag ManufacturerModelName = T(0x0008, 0x1090, DicomVR.LO);
        public static readonly DicomTag RecommendedDisplayFrameRate = T(0x0008, 0x2144, DicomVR.IS);

        public static readonly DicomTag PatientName = T(0x0010, 0x0010, DicomVR.PN);
        public static readonly DicomTag PatientID = T(0x0010, 0x0020, DicomVR.LO);
        public static readonly DicomTag PatientBirthDate = T(0x0010, 0x0030, DicomVR.DA);
        public static readonly DicomTag PatientSex = T(0x0010, 0x0040, DicomVR.CS);
        public static readonly DicomTag PatientAge = T(0x0010, 0x1010, DicomVR.AS);
        public static readonly DicomTag MedicalAlerts = T(0x0010, 0x2000, DicomVR.LO);
        public static readonly DicomTag Allergies = T(0x0010, 0x2110, DicomVR.LO);

        public static readonly DicomTag BodyPartExamined = T(0x0018, 0x0015, DicomVR.CS);
        public static readonly DicomTag DeviceSerialNumber = T(0x0018, 0x1000, DicomVR.LO);
        public static readonly DicomTag SoftwareVersions = T(0x0018, 0x1020, DicomVR.LO);
        public static readonly DicomTag ImagerPixelSpacing = T(0x0018, 0x1164, DicomVR.DS);
        public static readonly DicomTag DepthOfScanField = T(0x0018, 0x5050, DicomVR.IS);
        public static readonly DicomTag SequenceOfUltrasoundRegions = T(0x0018, 0x6011, DicomVR.SQ);
        public static readonly DicomTag RegionSpatialFormat = T(0x0018, 0x6012, DicomVR.US);
        public static readonly DicomTag RegionDataType = T(0x0018, 0x6014, DicomVR.US);
        public static readonly DicomTag RegionFlags = T(0x0018, 0x6016, DicomVR.UL);
        public static readonly DicomTag RegionLocationMinX0 = T(0x0018, 0x6018, DicomVR.UL);
        public static readonly DicomTag RegionLocationMinY0 = T(0x0018, 0x601A, DicomVR.UL);
        public static readonly DicomTag RegionLocationMaxX1 = T(0x0018, 0x601C, DicomVR.UL);
        public static readonly DicomTag RegionLocationMaxY1 = T(0x0018, 0x601E, DicomVR.UL);
        public static readonly DicomTag ReferencePixelX0 = T(0x0018, 0x6020, DicomVR.SL);
        public static readonly DicomTag ReferencePixelY0 = T(0x0018, 0x6022, DicomVR.SL);
        public static readonly DicomTag PhysicalUnitsXDirection = T(0x0018, 0x6024, DicomVR.US);
        public static readonly DicomTag PhysicalUnitsYDirection = T(0x0018, 0x6026, DicomVR.US);
        public static readonly DicomTag ReferencePixelPhysicalValueX = T(0x0018, 0x6028, DicomVR.FD);
        public static readonly DicomTag ReferencePixelPhysicalValueY = T(0x0018, 0x602A, DicomVR.FD);
        public static readonly DicomTag PhysicalDeltaX = T(0x0018, 0x602C, DicomVR.FD);
        public static readonly DicomTag PhysicalDeltaY = T(0x0018, 0x602E, DicomVR.FD);
        public static readonly DicomTag TransducerFrequency = T(0x0018, 0x6030, DicomVR.UL);
        public static readonly DicomTag TransducerType = T(0x0018, 0x6031, DicomVR.CS);

        public static readonly DicomTag StudyInstanceUID = T(0x0020, 0x000D, DicomVR.UI);
        public static readonly DicomTag SeriesInstanceUID = T(0x0020, 0x000E, DicomVR.UI);
        public static readonly DicomTag StudyID = T(0x0020, 0x0010, DicomVR.SH);
        public static readonly DicomTag SeriesNumber = T(0x0020, 0x0011, DicomVR.IS);
        public static readonly DicomTag InstanceNumber = T(0x0020, 0x0013, DicomVR.IS);
        public static readonly DicomTag PatientOrientation = T(0x0020, 0x0020, DicomVR.CS);
        public static readonly DicomTag ImagesInSeriesRETIRED = T(0x0020, 0x1003, DicomVR.IS);

        public static readonly DicomTag SamplesPerPixel = T(0x0028, 0x0002, DicomVR.US);
        public static readonly DicomTag PhotometricInterpretation = T(0x0028, 0x0004, DicomVR.CS);
        public static readonly DicomTag PlanarConfiguration = T(0x0028, 0x0006, DicomVR.US);
        public static readonly DicomTag NumberOfFrames = T(0x0028, 0x0008, DicomVR.IS);
        public static readonly DicomTag Rows = T(0x0028, 0x0010, DicomVR.US);
        public static readonly DicomTag Columns = T(0x0028, 0x0011, DicomVR.US);
        public static readonly DicomTag UltrasoundColorDataPresent = T(0x0028, 0x0014, DicomVR.US);
        public static readonly DicomTag PixelSpacing = T(0x0028, 0x0030, DicomVR.DS);
        public static readonly DicomTag BitsAllocated = T(0x0028, 0x0100, DicomVR.US);
        public static readonly DicomTag BitsStored = T(0x0028, 0x0101, DicomVR.US);
        public static readonly DicomTag HighBit = T(0x0028, 0x0102, DicomVR.US);
        public static readonly DicomTag PixelRepresentation = T(0x0028, 0x0103, DicomVR.US);
        public static readonly DicomTag RescaleIntercept = T(0x0028, 0x1052, DicomVR.DS);
        public static readonly DicomTag RescaleSlope = T(0x0028, 0x1053, DicomVR.DS);
        public static readonly DicomTag LossyImageCompression = T(0x0028, 0x2110, DicomVR.CS);

        public static readonly DicomTag RequestingPhysician = T(0x0032, 0x1032, DicomVR.PN);
        public static readonly DicomTag RequestingService = T(0x0032, 0x1033, DicomVR.LO);
        public static readonly DicomTag ScheduledStationAETitle = T(0x0040, 0x0001, DicomVR.AE);
        public static readonly DicomTag ScheduledProcedureStepStartDate = T(0x0040, 0x0002, DicomVR.DA);
        public static readonly DicomTag ScheduledProcedureStepStartTime = T(0x0040, 0x0003, DicomVR.TM);
        public static readonly DicomTag ScheduledPerformingPhysicianName = T(0x0040, 0x0006, DicomVR.PN);
        public static readonly DicomTag ScheduledProcedureStepDescription = T(0x0040, 0x0007, DicomVR.LO);
        public static readonly DicomTag ScheduledProcedureStepID = T(0x0040, 0x0009, DicomVR.SH);
        public static readonly DicomTag ScheduledStationName = T(0x0040, 0x0010, DicomVR.SH);
        public static readonly DicomTag ScheduledProcedureStepSequence = T(0x0040, 0x0100, DicomVR.SQ);

        public static readonly DicomTag PixelData = T(0x7FE0, 0x0010, DicomVR.OB);
    }
}
