// Stands for fo-dicom 4's Dicom.Imaging and Dicom.Imaging.Codec namespaces (assembly Dicom.Core),
// which no registry here serves: DicomPixelData for native (uncompressed) pixel data, whose frames
// are appended to the data set's Pixel Data element, the photometric and pixel layout values, and
// which transfer syntaxes carry encapsulated (compressed) pixel data.
using System.Linq;
using Dicom.IO.Buffer;

namespace Dicom.Imaging
{
    public class PhotometricInterpretation
    {
        public static readonly PhotometricInterpretation Rgb = new PhotometricInterpretation("RGB");

        private PhotometricInterpretation(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public enum PixelRepresentation : ushort
    {
        Unsigned = 0,
        Signed = 1
    }

    public enum PlanarConfiguration : ushort
    {
        Interleaved = 0,
        Planar = 1
    }

    public class DicomPixelData
    {
        private readonly DicomDataset dataset;

        private DicomPixelData(DicomDataset dataset)
        {
            this.dataset = dataset;
        }

        /// <summary>With newPixelData, starts an empty Pixel Data element (OB for 8-bit samples, else OW) and zero frames.</summary>
        public static DicomPixelData Create(DicomDataset dataset, bool newPixelData = false)
        {
            DicomPixelData pixelData = new DicomPixelData(dataset);
            if (newPixelData)
            {
                DicomVR vr = dataset.Get(DicomTag.BitsAllocated, (ushort)8) > 8 ? DicomVR.OW : DicomVR.OB;
                dataset.AddOrUpdate(new DicomElement(DicomTag.PixelData, vr, new byte[0]));
                pixelData.NumberOfFrames = 0;
            }
            return pixelData;
        }

        public ushort BitsStored
        {
            get => dataset.Get(DicomTag.BitsStored, (ushort)0);
            set => dataset.AddOrUpdate(DicomTag.BitsStored, value);
        }

        public ushort SamplesPerPixel
        {
            get => dataset.Get(DicomTag.SamplesPerPixel, (ushort)1);
            set => dataset.AddOrUpdate(DicomTag.SamplesPerPixel, value);
        }

        public ushort HighBit
        {
            get => dataset.Get(DicomTag.HighBit, (ushort)0);
            set => dataset.AddOrUpdate(DicomTag.HighBit, value);
        }

        public PixelRepresentation PixelRepresentation
        {
            get => (PixelRepresentation)dataset.Get(DicomTag.PixelRepresentation, (ushort)0);
            set => dataset.AddOrUpdate(DicomTag.PixelRepresentation, (ushort)value);
        }

        public PlanarConfiguration PlanarConfiguration
        {
            get => (PlanarConfiguration)dataset.Get(DicomTag.PlanarConfiguration, (ushort)0);
            set => dataset.AddOrUpdate(DicomTag.PlanarConfiguration, (ushort)value);
        }

        public int NumberOfFrames
        {
            get => dataset.Get(DicomTag.NumberOfFrames, 1);
            set => dataset.AddOrUpdate(DicomTag.NumberOfFrames, value);
        }

        /// <summary>Appends one frame to the Pixel Data and counts it in Number of Frames.</summary>
        public void AddFrame(IByteBuffer data)
        {
            DicomElement pixels = (DicomElement)dataset.GetItem(DicomTag.PixelData);
            dataset.AddOrUpdate(new DicomElement(DicomTag.PixelData, pixels.ValueRepresentation, pixels.Data.Concat(data.Data).ToArray()));
            NumberOfFrames++;
        }
    }
}

namespace Dicom.Imaging.Codec
{
    internal static class Encapsulation
    {
        /// <summary>Every transfer syntax but the uncompressed and deflated ones keeps its pixel data in fragments.</summary>
        internal static bool IsEncapsulated(string uid)
        {
            return !new[] { "1.2.840.10008.1.2", "1.2.840.10008.1.2.1", "1.2.840.10008.1.2.2", "1.2.840.10008.1.2.1.99" }.Contains(uid);
        }
    }
}
