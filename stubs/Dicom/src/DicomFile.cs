// Stands for fo-dicom 4's DicomFile (namespace Dicom), DicomDirectory (Dicom.Media) and the
// Dicom.Log namespace (assembly Dicom.Core), which no registry here serves. A DicomFile is a
// DICOM Part 10 file: 128-byte preamble, "DICM", the file meta group in explicit VR little endian,
// then the data set in the transfer syntax the meta group names.
using System.IO;
using Dicom.IO;
using Dicom.IO.Reader;

namespace Dicom
{
    public class DicomFile
    {
        // Implementation Class UID of this replacement (a "2.25." UUID-derived UID).
        internal const string ImplementationClassUID = "2.25.287195500853870637164029441248976968046";

        public DicomFile() : this(new DicomDataset())
        {
        }

        public DicomFile(DicomDataset dataset)
        {
            Dataset = dataset;
        }

        public DicomDataset FileMetaInfo { get; } = new DicomDataset();

        public DicomDataset Dataset { get; }

        /// <summary>Writes the file; meta elements the caller left out are filled from the data set first.</summary>
        public void Save(string fileName)
        {
            if (!FileMetaInfo.Contains(DicomTag.FileMetaInformationVersion))
            {
                FileMetaInfo.AddOrUpdate(DicomTag.FileMetaInformationVersion, (byte)0, (byte)1);
            }
            if (!FileMetaInfo.Contains(DicomTag.MediaStorageSOPClassUID))
            {
                FileMetaInfo.AddOrUpdate(DicomTag.MediaStorageSOPClassUID, Dataset.Get(DicomTag.SOPClassUID, ""));
            }
            if (!FileMetaInfo.Contains(DicomTag.MediaStorageSOPInstanceUID))
            {
                FileMetaInfo.AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, Dataset.Get(DicomTag.SOPInstanceUID, ""));
            }
            if (!FileMetaInfo.Contains(DicomTag.TransferSyntaxUID))
            {
                FileMetaInfo.AddOrUpdate(DicomTag.TransferSyntaxUID, DicomUID.ExplicitVRLittleEndian);
            }
            if (!FileMetaInfo.Contains(DicomTag.ImplementationClassUID))
            {
                FileMetaInfo.AddOrUpdate(DicomTag.ImplementationClassUID, ImplementationClassUID);
            }
            using (FileStream stream = File.Create(fileName))
            {
                DicomWriter.WriteFile(stream, this);
            }
        }

        public static DicomFile Open(string fileName)
        {
            return DicomReader.ReadFile(File.ReadAllBytes(fileName));
        }

        internal string TransferSyntax => FileMetaInfo.Get(DicomTag.TransferSyntaxUID, DicomUID.ExplicitVRLittleEndian.UID);
    }
}

namespace Dicom.Media
{
    /// <summary>A DICOMDIR file; the program only constructs one and never fills or saves it.</summary>
    public class DicomDirectory : DicomFile
    {
    }
}

namespace Dicom.Log
{
    // fo-dicom's logging namespace: the program imports it but calls nothing in it, so the
    // replacement only keeps the namespace in being.
    internal static class LogNamespace
    {
    }
}
