// Stands for fo-dicom 4's data set model (namespace Dicom, assembly Dicom.Core), which no registry
// here serves: DicomDataset with the Add and Get forms the program calls, its items (elements,
// sequences, encapsulated pixel data fragments), DicomUID and its generator, and DicomException.
// Values are encoded when added: numbers in the tag's binary VR, strings, dates and UIDs as text,
// text VRs in the data set's Specific Character Set (GB18030, UTF-8, else Latin-1).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using Dicom.IO.Buffer;

namespace Dicom
{
    public abstract class DicomItem
    {
        protected DicomItem(DicomTag tag)
        {
            Tag = tag;
        }

        public DicomTag Tag { get; }
    }

    /// <summary>An element with its value as the bytes that go into the stream (unpadded).</summary>
    public class DicomElement : DicomItem
    {
        internal DicomElement(DicomTag tag, DicomVR vr, byte[] data) : base(tag)
        {
            ValueRepresentation = vr;
            Data = data;
        }

        public DicomVR ValueRepresentation { get; }

        internal byte[] Data { get; }
    }

    public class DicomSequence : DicomItem
    {
        public DicomSequence(DicomTag tag, params DicomDataset[] items) : base(tag)
        {
            Items = new List<DicomDataset>(items);
        }

        public IList<DicomDataset> Items { get; }
    }

    /// <summary>Encapsulated (compressed) pixel data: one fragment per item, written with an empty offset table.</summary>
    public class DicomFragmentSequence : DicomItem
    {
        public DicomFragmentSequence(DicomTag tag) : base(tag)
        {
        }

        public IList<IByteBuffer> Fragments { get; } = new List<IByteBuffer>();
    }

    public class DicomOtherByteFragment : DicomFragmentSequence
    {
        public DicomOtherByteFragment(DicomTag tag) : base(tag)
        {
        }
    }

    public class DicomDataset : IEnumerable<DicomItem>
    {
        private readonly SortedDictionary<DicomTag, DicomItem> items = new SortedDictionary<DicomTag, DicomItem>();

        static DicomDataset()
        {
            // GB18030 and the other code pages are not built into .NET without this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>Adds items; like fo-dicom 4, a tag already present is an error.</summary>
        public DicomDataset Add(params DicomItem[] newItems)
        {
            foreach (DicomItem item in newItems)
            {
                if (items.ContainsKey(item.Tag))
                {
                    throw new ArgumentException("A DICOM item with tag " + item.Tag + " already exists in the data set");
                }
                AddOrUpdate(item);
            }
            return this;
        }

        public DicomDataset Add<T>(DicomTag tag, params T[] values)
        {
            return Add(tag.VR ?? DicomVR.UN, tag, values);
        }

        public DicomDataset Add<T>(DicomVR vr, DicomTag tag, params T[] values)
        {
            return Add(CreateItem(vr, tag, values));
        }

        public DicomDataset Add(DicomTag tag, Encoding encoding, params string[] values)
        {
            return Add(new DicomElement(tag, tag.VR ?? DicomVR.UN, encoding.GetBytes(string.Join("\\", values))));
        }

        public T Get<T>(DicomTag tag, T defaultValue)
        {
            if (!items.TryGetValue(tag, out DicomItem item) || !(item is DicomElement element) || element.Data.Length == 0)
            {
                return defaultValue;
            }
            DicomVR vr = element.ValueRepresentation;
            if (vr.IsString)
            {
                string text = (vr.IsText ? Charset() : Encoding.ASCII).GetString(element.Data).TrimEnd(' ', '\0');
                return typeof(T) == typeof(string) ? (T)(object)text : (T)Convert.ChangeType(text.Split('\\')[0].Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            List<object> values = ReadBinary(vr, element.Data);
            if (typeof(T) == typeof(string))
            {
                return (T)(object)string.Join("\\", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
            }
            return (T)Convert.ChangeType(values[0], typeof(T), CultureInfo.InvariantCulture);
        }

        public IEnumerator<DicomItem> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The data set a sequence item sits in, whose character set the item inherits.</summary>
        internal DicomDataset Parent { get; set; }

        internal void AddOrUpdate(DicomItem item)
        {
            if (item is DicomSequence sequence)
            {
                foreach (DicomDataset child in sequence.Items)
                {
                    child.Parent = this;
                }
            }
            items[item.Tag] = item;
        }

        public void AddOrUpdate<T>(DicomTag tag, params T[] values)
        {
            AddOrUpdate(CreateItem(tag.VR, tag, values));
        }

        internal bool Contains(DicomTag tag)
        {
            return items.ContainsKey(tag);
        }

        internal DicomItem GetItem(DicomTag tag)
        {
            return items.TryGetValue(tag, out DicomItem item) ? item : null;
        }

        internal Encoding Charset()
        {
            if (!items.ContainsKey(DicomTag.SpecificCharacterSet))
            {
                return Parent != null ? Parent.Charset() : Encoding.Latin1;
            }
            string name = Get(DicomTag.SpecificCharacterSet, "");
            return name.Contains("GB18030") ? Encoding.GetEncoding("GB18030") : name.Contains("ISO_IR 192") ? Encoding.UTF8 : Encoding.Latin1;
        }

        private DicomItem CreateItem<T>(DicomVR vr, DicomTag tag, T[] values)
        {
            if (vr == DicomVR.SQ)
            {
                return new DicomSequence(tag, values.Cast<DicomDataset>().ToArray());
            }
            if (values is byte[] bytes)
            {
                return new DicomElement(tag, vr, bytes);
            }
            if (vr.IsString)
            {
                string text = string.Join("\\", values.Select(v => Format(vr, v)));
                return new DicomElement(tag, vr, (vr.IsText ? Charset() : Encoding.ASCII).GetBytes(text));
            }
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            foreach (T value in values)
            {
                switch (vr.Code)
                {
                    case "US": writer.Write(Convert.ToUInt16(value, CultureInfo.InvariantCulture)); break;
                    case "SS": writer.Write(Convert.ToInt16(value, CultureInfo.InvariantCulture)); break;
                    case "UL": writer.Write(Convert.ToUInt32(value, CultureInfo.InvariantCulture)); break;
                    case "SL": writer.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture)); break;
                    case "FL": writer.Write(Convert.ToSingle(value, CultureInfo.InvariantCulture)); break;
                    case "FD": writer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture)); break;
                    // In this stub, values whose binary VR is not one of these six codes throw a
                    // DicomException. This includes ushort values for an OW tag and tag values for
                    // AT. fo-dicom 4 instead stores ushort values as OW and DicomTag values as AT.
                    // Only byte values, taken whole at the byte[] check above, reach OB or OW
                    // here.
                    default: throw new DicomException("Cannot encode " + typeof(T).Name + " values as " + vr.Code);
                }
            }
            return new DicomElement(tag, vr, stream.ToArray());
        }

        private static string Format(DicomVR vr, object value)
        {
            if (value is DateTime time)
            {
                return time.ToString(vr == DicomVR.DA ? "yyyyMMdd" : vr == DicomVR.TM ? "HHmmss" : "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";
        }

        private static List<object> ReadBinary(DicomVR vr, byte[] data)
        {
            List<object> values = new List<object>();
            for (int i = 0; i + vr.ValueSize <= data.Length; i += vr.ValueSize)
            {
                switch (vr.Code)
                {
                    case "US": values.Add(BitConverter.ToUInt16(data, i)); break;
                    case "SS": values.Add(BitConverter.ToInt16(data, i)); break;
                    case "UL": values.Add(BitConverter.ToUInt32(data, i)); break;
                    case "SL": values.Add(BitConverter.ToInt32(data, i)); break;
                    case "FL": values.Add(BitConverter.ToSingle(data, i)); break;
                    case "FD": values.Add(BitConverter.ToDouble(data, i)); break;
                    default: values.Add(data[i]); break;
                }
            }
            return values;
        }
    }

    public class DicomUID
    {
        public static readonly DicomUID ImplicitVRLittleEndian = new DicomUID("1.2.840.10008.1.2");
        public static readonly DicomUID ExplicitVRLittleEndian = new DicomUID("1.2.840.10008.1.2.1");
        public static readonly DicomUID JPEGBaseline1 = new DicomUID("1.2.840.10008.1.2.4.50");
        public static readonly DicomUID MediaStorageDirectoryStorage = new DicomUID("1.2.840.10008.1.3.10");
        public static readonly DicomUID ModalityWorklistInformationModelFIND = new DicomUID("1.2.840.10008.5.1.4.31");

        private DicomUID(string uid)
        {
            UID = uid;
        }

        public string UID { get; }

        public static DicomUID Parse(string s)
        {
            return new DicomUID(s.Trim().TrimEnd('\0'));
        }

        public override bool Equals(object obj)
        {
            return obj is DicomUID other && other.UID == UID;
        }

        public override int GetHashCode()
        {
            return UID.GetHashCode();
        }

        public override string ToString()
        {
            return UID;
        }
    }

    public class DicomUIDGenerator
    {
        private readonly Dictionary<string, DicomUID> generated = new Dictionary<string, DicomUID>();

        /// <summary>A new UID standing for the source UID; the same source gives the same UID from this generator.</summary>
        public DicomUID Generate(DicomUID source)
        {
            lock (generated)
            {
                if (!generated.TryGetValue(source.UID, out DicomUID uid))
                {
                    generated[source.UID] = uid = GenerateDerivedFromUUID();
                }
                return uid;
            }
        }

        /// <summary>A "2.25." UID: the decimal value of a random UUID (PS3.5 B.2).</summary>
        public static DicomUID GenerateDerivedFromUUID()
        {
            byte[] uuid = Guid.NewGuid().ToByteArray(true);
            return DicomUID.Parse("2.25." + new BigInteger(uuid, true, true).ToString(CultureInfo.InvariantCulture));
        }
    }

    public class DicomException : Exception
    {
        /// <summary>Raised for every DicomException created, as fo-dicom does.</summary>
        public static event EventHandler<DicomExceptionEventArgs> OnException;

        public DicomException(string message) : base(message)
        {
            OnException?.Invoke(this, new DicomExceptionEventArgs(this));
        }
    }

    public class DicomExceptionEventArgs : EventArgs
    {
        public DicomExceptionEventArgs(DicomException exception)
        {
            Exception = exception;
        }

        public DicomException Exception { get; }
    }

    /// <summary>Physical Units X/Y Direction (0018,6024)/(0018,6026) codes; the program uses centimetres (3).</summary>
    public enum PhysicalUnitsXDirection : ushort
    {
        cm = 3
    }
}
