// Stands for fo-dicom 4's IO namespaces (Dicom.IO, Dicom.IO.Buffer, Dicom.IO.Reader; assembly
// Dicom.Core), which no registry here serves: byte buffers, and the writer and reader of DICOM
// streams in implicit or explicit VR little endian, with sequences and encapsulated pixel data.
using System;
using System.IO;
using System.Text;
using Dicom.IO.Buffer;

namespace Dicom.IO.Buffer
{
    /// <summary>
    /// Only Data is declared here, while fo-dicom's IByteBuffer has further members such as Size
    /// and IsMemory.
    /// </summary>
    public interface IByteBuffer
    {
        byte[] Data { get; }
    }

    public class MemoryByteBuffer : IByteBuffer
    {
        public MemoryByteBuffer(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}

namespace Dicom.IO
{
    internal static class DicomWriter
    {
        private const uint UndefinedLength = 0xFFFFFFFF;

        internal static void WriteFile(Stream stream, DicomFile file)
        {
            stream.Write(new byte[128], 0, 128);
            stream.Write(Encoding.ASCII.GetBytes("DICM"), 0, 4);
            byte[] meta = EncodeGroup(file.FileMetaInfo, DicomTag.FileMetaInformationGroupLength, true);
            stream.Write(meta, 0, meta.Length);
            // Any transfer syntax other than implicit VR is written as explicit VR little endian,
            // so a big endian or deflated syntax named in the meta group is not honoured; fo-dicom
            // byte-swaps or deflates the data set to match its transfer syntax.
            byte[] data = Encode(file.Dataset, file.TransferSyntax != DicomUID.ImplicitVRLittleEndian.UID);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>A group (file meta or DIMSE command) preceded by its group length element.</summary>
        internal static byte[] EncodeGroup(DicomDataset group, DicomTag lengthTag, bool explicitVR)
        {
            byte[] body = Encode(group, explicitVR);
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            Header(writer, lengthTag, DicomVR.UL, 4, explicitVR);
            writer.Write((uint)body.Length);
            writer.Write(body);
            return stream.ToArray();
        }

        /// <summary>The data set's items in tag order; group lengths are left out, sequences and fragments use undefined lengths.</summary>
        internal static byte[] Encode(DicomDataset dataset, bool explicitVR)
        {
            MemoryStream stream = new MemoryStream();
            Write(new BinaryWriter(stream), dataset, explicitVR);
            return stream.ToArray();
        }

        private static void Write(BinaryWriter writer, DicomDataset dataset, bool explicitVR)
        {
            foreach (DicomItem item in dataset)
            {
                if (item.Tag.Element == 0)
                {
                    continue;
                }
                if (item is DicomElement element)
                {
                    byte[] data = Pad(element.Data, element.ValueRepresentation.PadByte);
                    Header(writer, item.Tag, element.ValueRepresentation, (uint)data.Length, explicitVR);
                    writer.Write(data);
                }
                else if (item is DicomSequence sequence)
                {
                    Header(writer, item.Tag, DicomVR.SQ, UndefinedLength, explicitVR);
                    foreach (DicomDataset child in sequence.Items)
                    {
                        Delimiter(writer, 0xE000, UndefinedLength);
                        Write(writer, child, explicitVR);
                        Delimiter(writer, 0xE00D, 0);
                    }
                    Delimiter(writer, 0xE0DD, 0);
                }
                else if (item is DicomFragmentSequence fragments)
                {
                    Header(writer, item.Tag, DicomVR.OB, UndefinedLength, explicitVR);
                    Delimiter(writer, 0xE000, 0);
                    foreach (IByteBuffer fragment in fragments.Fragments)
                    {
                        byte[] data = Pad(fragment.Data, 0);
                        Delimiter(writer, 0xE000, (uint)data.Length);
                        writer.Write(data);
                    }
                    Delimiter(writer, 0xE0DD, 0);
                }
            }
        }

        private static void Header(BinaryWriter writer, DicomTag tag, DicomVR vr, uint length, bool explicitVR)
        {
            writer.Write(tag.Group);
            writer.Write(tag.Element);
            if (!explicitVR)
            {
                writer.Write(length);
                return;
            }
            writer.Write(Encoding.ASCII.GetBytes(vr.Code));
            if (vr.HasLongLength)
            {
                writer.Write((ushort)0);
                writer.Write(length);
            }
            else
            {
                writer.Write((ushort)length);
            }
        }

        private static void Delimiter(BinaryWriter writer, ushort element, uint length)
        {
            writer.Write((ushort)0xFFFE);
            writer.Write(element);
            writer.Write(length);
        }

        private static byte[] Pad(byte[] data, byte pad)
        {
            if (data.Length % 2 == 0)
            {
                return data;
            }
            byte[] padded = new byte[data.Length + 1];
            Array.Copy(data, padded, data.Length);
            padded[data.Length] = pad;
            return padded;
        }
    }
}

namespace Dicom.IO.Reader
{
    internal class DicomReader
    {
        private readonly byte[] data;
        private readonly bool explicitVR;
        private int position;

        private DicomReader(byte[] data, int position, bool explicitVR)
        {
            this.data = data;
            this.position = position;
            this.explicitVR = explicitVR;
        }

        internal static DicomFile ReadFile(byte[] data)
        {
            if (data.Length < 144 || Encoding.ASCII.GetString(data, 128, 4) != "DICM")
            {
                throw new DicomException("Not a DICOM Part 10 file");
            }
            // The meta group starts with its group length (0002,0000) UL, whose value ends at byte 144.
            int metaEnd = 144 + BitConverter.ToInt32(data, 140);
            DicomFile file = new DicomFile();
            foreach (DicomItem item in new DicomReader(data, 132, true).ReadDataset(metaEnd))
            {
                file.FileMetaInfo.AddOrUpdate(item);
            }
            string syntax = file.TransferSyntax;
            // The explicit VR big endian and deflated transfer syntaxes are refused here, whereas
            // fo-dicom reads both.
            if (syntax == "1.2.840.10008.1.2.2" || syntax == "1.2.840.10008.1.2.1.99")
            {
                throw new DicomException("Transfer syntax " + syntax + " is not supported");
            }
            foreach (DicomItem item in new DicomReader(data, metaEnd, syntax != DicomUID.ImplicitVRLittleEndian.UID).ReadDataset(data.Length))
            {
                file.Dataset.AddOrUpdate(item);
            }
            return file;
        }

        internal static DicomDataset Parse(byte[] data, bool explicitVR)
        {
            return new DicomReader(data, 0, explicitVR).ReadDataset(data.Length);
        }

        /// <summary>Reads up to end, or, with end -1, up to the item delimitation item.</summary>
        private DicomDataset ReadDataset(int end)
        {
            DicomDataset dataset = new DicomDataset();
            while (end < 0 || position < end)
            {
                ushort group = U16(), element = U16();
                if (group == 0xFFFE)
                {
                    position += 4;
                    break;
                }
                DicomTag tag = DicomTag.Lookup(group, element);
                DicomVR vr;
                uint length;
                if (explicitVR)
                {
                    vr = DicomVR.Parse(Encoding.ASCII.GetString(data, position, 2));
                    position += 2;
                    if (vr.HasLongLength)
                    {
                        position += 2;
                        length = U32();
                    }
                    else
                    {
                        length = U16();
                    }
                }
                else
                {
                    vr = tag.VR ?? DicomVR.UN;
                    length = U32();
                }
                if (length == 0xFFFFFFFF && tag == DicomTag.PixelData)
                {
                    dataset.AddOrUpdate(ReadFragments(tag));
                }
                else if (length == 0xFFFFFFFF || vr == DicomVR.SQ)
                {
                    dataset.AddOrUpdate(ReadSequence(tag, length == 0xFFFFFFFF ? -1 : position + (int)length));
                }
                else
                {
                    dataset.AddOrUpdate(new DicomElement(tag, vr, Bytes((int)length)));
                }
            }
            return dataset;
        }

        private DicomSequence ReadSequence(DicomTag tag, int end)
        {
            DicomSequence sequence = new DicomSequence(tag);
            while (end < 0 || position < end)
            {
                position += 2;
                ushort element = U16();
                uint length = U32();
                if (element == 0xE0DD)
                {
                    break;
                }
                sequence.Items.Add(ReadDataset(length == 0xFFFFFFFF ? -1 : position + (int)length));
            }
            return sequence;
        }

        private DicomFragmentSequence ReadFragments(DicomTag tag)
        {
            DicomFragmentSequence fragments = new DicomOtherByteFragment(tag);
            bool offsetTable = true;
            while (true)
            {
                position += 2;
                ushort element = U16();
                uint length = U32();
                if (element == 0xE0DD)
                {
                    return fragments;
                }
                byte[] bytes = Bytes((int)length);
                if (!offsetTable)
                {
                    fragments.Fragments.Add(new MemoryByteBuffer(bytes));
                }
                offsetTable = false;
            }
        }

        private ushort U16()
        {
            position += 2;
            return BitConverter.ToUInt16(data, position - 2);
        }

        private uint U32()
        {
            position += 4;
            return BitConverter.ToUInt32(data, position - 4);
        }

        private byte[] Bytes(int length)
        {
            byte[] bytes = new byte[length];
            Array.Copy(data, position, bytes, 0, length);
            position += length;
            return bytes;
        }
    }
}
