// Stands for fo-dicom 4's Dicom.Network namespace (assembly Dicom.Core), which no registry here
// serves: a DICOM upper layer client over TCP (PS3.8: A-ASSOCIATE request/accept/reject,
// P-DATA-TF, A-RELEASE, A-ABORT) carrying the DIMSE requests the program sends (PS3.7): C-ECHO,
// C-STORE, and C-FIND with its pending responses. Requests run one after the other on one
// association; commands go in implicit VR little endian, data sets in the accepted transfer syntax.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dicom.Imaging.Codec;
using Dicom.IO;
using Dicom.IO.Reader;

namespace Dicom.Network
{
    public enum DicomPriority : ushort
    {
        Medium = 0,
        High = 1,
        Low = 2
    }

    /// <summary>
    /// Only Worklist is declared here; fo-dicom's enum also has the Patient, Study, Series and
    /// Image levels.
    /// </summary>
    public enum DicomQueryRetrieveLevel
    {
        Worklist
    }

    public enum DicomState
    {
        Success,
        Cancel,
        Pending,
        Warning,
        Failure
    }

    public enum DicomPresentationContextResult : byte
    {
        Accept = 0,
        RejectUser = 1,
        RejectNoReason = 2,
        RejectAbstractSyntaxNotSupported = 3,
        RejectTransferSyntaxesNotSupported = 4,
        Proposed = 255
    }

    public class DicomStatus
    {
        /// <summary>
        /// Only two named statuses exist here, while fo-dicom's DicomStatus defines many more, such
        /// as ProcessingFailure.
        /// </summary>
        public static readonly DicomStatus Success = new DicomStatus(0x0000);
        public static readonly DicomStatus Pending = new DicomStatus(0xFF00);

        internal DicomStatus(ushort code)
        {
            Code = code;
        }

        public ushort Code { get; }

        /// <summary>The status class of PS3.7 Annex C.</summary>
        public DicomState State
        {
            get
            {
                if (Code == 0x0000)
                {
                    return DicomState.Success;
                }
                if (Code == 0xFE00)
                {
                    return DicomState.Cancel;
                }
                if (Code == 0xFF00 || Code == 0xFF01)
                {
                    return DicomState.Pending;
                }
                return Code == 0x0001 || (Code & 0xF000) == 0xB000 ? DicomState.Warning : DicomState.Failure;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is DicomStatus other && other.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code;
        }

        public static bool operator ==(DicomStatus a, DicomStatus b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(DicomStatus a, DicomStatus b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("{0} [0x{1:X4}]", State, Code);
        }
    }

    public abstract class DicomMessage
    {
        protected DicomMessage(DicomDataset command)
        {
            Command = command;
        }

        public DicomDataset Command { get; }

        public DicomDataset Dataset { get; set; }

        public bool HasDataset => Dataset != null;
    }

    public abstract class DicomRequest : DicomMessage
    {
        private static int lastMessageId;

        protected DicomRequest(DicomDataset command) : base(command)
        {
        }

        internal DicomRequest(ushort commandField, DicomUID sopClass, DicomPriority priority) : base(new DicomDataset())
        {
            Command.Add(DicomTag.AffectedSOPClassUID, sopClass)
                .Add(DicomTag.CommandField, commandField)
                .Add(DicomTag.MessageID, (ushort)Interlocked.Increment(ref lastMessageId))
                .Add(DicomTag.Priority, (ushort)priority);
        }

        internal DicomPresentationContext PresentationContext { get; set; }

        /// <summary>The transfer syntaxes proposed for this request's data set.</summary>
        internal virtual string[] TransferSyntaxes => new[] { DicomUID.ExplicitVRLittleEndian.UID, DicomUID.ImplicitVRLittleEndian.UID };

        internal virtual void PostResponse(DicomDataset command, DicomDataset dataset)
        {
        }
    }

    public abstract class DicomResponse : DicomMessage
    {
        protected DicomResponse(DicomDataset command) : base(command)
        {
        }

        public DicomStatus Status => new DicomStatus(Command.Get(DicomTag.Status, (ushort)0));
    }

    /// <summary>
    /// Only the constructor from a ready command set exists here; fo-dicom also has one taking a
    /// priority that builds the command itself.
    /// </summary>
    public sealed class DicomCEchoRequest : DicomRequest
    {
        /// <summary>A C-ECHO-RQ from its command set (Affected SOP Class = Verification, Command Field 0x0030).</summary>
        public DicomCEchoRequest(DicomDataset command) : base(command)
        {
        }
    }

    public sealed class DicomCStoreRequest : DicomRequest
    {
        private readonly string transferSyntax;

        /// <summary>Stores the file's data set under its SOP Class and Instance UIDs, in the file's transfer syntax.</summary>
        public DicomCStoreRequest(DicomFile file)
            : base(0x0001, DicomUID.Parse(file.Dataset.Get(DicomTag.SOPClassUID, "")), DicomPriority.Medium)
        {
            Command.Add(DicomTag.AffectedSOPInstanceUID, file.Dataset.Get(DicomTag.SOPInstanceUID, ""));
            Dataset = file.Dataset;
            transferSyntax = file.TransferSyntax;
        }

        internal override string[] TransferSyntaxes => Encapsulation.IsEncapsulated(transferSyntax) ? new[] { transferSyntax } : base.TransferSyntaxes;
    }

    public sealed class DicomCFindRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCFindRequest request, DicomCFindResponse response);

        /// <summary>A query on the Modality Worklist model (the program's only level); the identifier goes in Dataset.</summary>
        public DicomCFindRequest(DicomQueryRetrieveLevel level, DicomPriority priority = DicomPriority.Medium)
            : base(0x0020, DicomUID.ModalityWorklistInformationModelFIND, priority)
        {
            Dataset = new DicomDataset();
        }

        /// <summary>Called for each response: every pending one with a match, then the final one.</summary>
        public ResponseDelegate OnResponseReceived;

        internal override void PostResponse(DicomDataset command, DicomDataset dataset)
        {
            OnResponseReceived?.Invoke(this, new DicomCFindResponse(command) { Dataset = dataset });
        }
    }

    public sealed class DicomCFindResponse : DicomResponse
    {
        internal DicomCFindResponse(DicomDataset command) : base(command)
        {
        }
    }

    public class DicomPresentationContext
    {
        internal DicomPresentationContext(byte id, DicomUID abstractSyntax, string[] transferSyntaxes)
        {
            ID = id;
            AbstractSyntax = abstractSyntax;
            TransferSyntaxes = transferSyntaxes;
        }

        public byte ID { get; internal set; }

        public DicomUID AbstractSyntax { get; }

        public DicomPresentationContextResult Result { get; internal set; } = DicomPresentationContextResult.Proposed;

        public DicomUID AcceptedTransferSyntax { get; internal set; }

        internal string[] TransferSyntaxes { get; }
    }

    /// <summary>
    /// Only the remote host and port are kept here; fo-dicom's association also carries the AE
    /// titles, presentation contexts and maximum PDU length.
    /// </summary>
    public class DicomAssociation
    {
        internal DicomAssociation(string remoteHost, int remotePort)
        {
            RemoteHost = remoteHost;
            RemotePort = remotePort;
        }

        public string RemoteHost { get; }

        public int RemotePort { get; }
    }

    public class AssociationAcceptedEventArgs : EventArgs
    {
        internal AssociationAcceptedEventArgs(DicomAssociation association)
        {
            Association = association;
        }

        public DicomAssociation Association { get; }
    }

    /// <summary>The A-ASSOCIATE-RJ fields: result (1 permanent, 2 transient), source and reason (PS3.8 9.3.4).</summary>
    public class AssociationRejectedEventArgs : EventArgs
    {
        internal AssociationRejectedEventArgs(byte result, byte source, byte reason)
        {
            Result = result;
            Source = source;
            Reason = reason;
        }

        /// <summary>
        /// These are raw bytes in this stub, where fo-dicom's event arguments give the enums
        /// DicomRejectResult, DicomRejectSource and DicomRejectReason.
        /// </summary>
        public byte Result { get; }

        public byte Source { get; }

        public byte Reason { get; }
    }

    public class DicomAssociationRejectedException : DicomException
    {
        internal DicomAssociationRejectedException(AssociationRejectedEventArgs e)
            : base(string.Format("Association rejected: result {0}, source {1}, reason {2}", e.Result, e.Source, e.Reason))
        {
        }
    }

    public class DicomClient
    {
        private const string ApplicationContext = "1.2.840.10008.3.1.1.1";
        private const int MaxPduLength = 65536;

        private readonly List<DicomRequest> requests = new List<DicomRequest>();
        private int? asyncInvoked, asyncPerformed;
        private int peerMaxPduLength;

        public List<DicomPresentationContext> AdditionalPresentationContexts { get; } = new List<DicomPresentationContext>();

        public event EventHandler<AssociationAcceptedEventArgs> AssociationAccepted;

        public event EventHandler<AssociationRejectedEventArgs> AssociationRejected;

        public event EventHandler AssociationReleased;

        /// <summary>The asynchronous operations window proposed in the association (0 = unlimited).</summary>
        public void NegotiateAsyncOps(int invoked = 0, int performed = 0)
        {
            asyncInvoked = invoked;
            asyncPerformed = performed;
        }

        public void AddRequest(DicomRequest request)
        {
            requests.Add(request);
        }

        /// <summary>
        /// This stub never reads useTls and always uses a plain TCP stream, unlike fo-dicom's
        /// client, which opens a TLS stream when it is true.
        /// </summary>
        public Task SendAsync(string host, int port, bool useTls, string callingAe, string calledAe, int millisecondsTimeout = 5000)
        {
            return Task.Run(() => Send(host, port, useTls, callingAe, calledAe, millisecondsTimeout));
        }

        /// <summary>
        /// Opens an association, runs the queued requests and releases it. The timeout applies to the
        /// connection and to each wait for the peer. A refused connection throws SocketException, a
        /// rejected association DicomAssociationRejectedException (after AssociationRejected).
        /// </summary>
        public void Send(string host, int port, bool useTls, string callingAe, string calledAe, int millisecondsTimeout = 5000)
        {
            List<DicomPresentationContext> contexts = new List<DicomPresentationContext>();
            foreach (DicomRequest request in requests)
            {
                DicomUID sopClass = DicomUID.Parse(request.Command.Get(DicomTag.AffectedSOPClassUID, ""));
                request.PresentationContext = contexts.FirstOrDefault(c => c.AbstractSyntax.Equals(sopClass) && c.TransferSyntaxes.SequenceEqual(request.TransferSyntaxes));
                if (request.PresentationContext == null)
                {
                    request.PresentationContext = new DicomPresentationContext((byte)(contexts.Count * 2 + 1), sopClass, request.TransferSyntaxes);
                    contexts.Add(request.PresentationContext);
                }
            }
            foreach (DicomPresentationContext context in AdditionalPresentationContexts)
            {
                context.ID = (byte)(contexts.Count * 2 + 1);
                contexts.Add(context);
            }

            using (TcpClient tcp = new TcpClient())
            {
                tcp.ConnectAsync(host, port).WaitAsync(TimeSpan.FromMilliseconds(millisecondsTimeout)).GetAwaiter().GetResult();
                tcp.ReceiveTimeout = millisecondsTimeout;
                // The program never asks for TLS (useTls is always false).
                Stream stream = tcp.GetStream();

                WritePdu(stream, 0x01, AssociateRequest(callingAe, calledAe, contexts));
                (byte type, byte[] body) = ReadPdu(stream);
                if (type == 0x03)
                {
                    AssociationRejectedEventArgs rejected = new AssociationRejectedEventArgs(body[1], body[2], body[3]);
                    AssociationRejected?.Invoke(this, rejected);
                    throw new DicomAssociationRejectedException(rejected);
                }
                if (type != 0x02)
                {
                    throw new DicomException("Association request answered with PDU type " + type);
                }
                ReadAssociateAccept(body, contexts);
                AssociationAccepted?.Invoke(this, new AssociationAcceptedEventArgs(new DicomAssociation(host, port)));

                foreach (DicomRequest request in requests)
                {
                    Run(stream, request);
                }

                WritePdu(stream, 0x05, new byte[4]);
                while (ReadPdu(stream).Item1 != 0x06)
                {
                }
                AssociationReleased?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Run(Stream stream, DicomRequest request)
        {
            DicomPresentationContext context = request.PresentationContext;
            if (context.Result != DicomPresentationContextResult.Accept)
            {
                // Nothing is sent; the request gets the status "SOP Class not supported".
                DicomDataset refused = new DicomDataset();
                refused.Add(DicomTag.Status, (ushort)0x0122);
                request.PostResponse(refused, null);
                return;
            }
            bool explicitVR = context.AcceptedTransferSyntax.UID != DicomUID.ImplicitVRLittleEndian.UID;
            request.Command.AddOrUpdate(DicomTag.CommandDataSetType, (ushort)(request.HasDataset ? 0x0000 : 0x0101));
            SendPdvs(stream, context.ID, DicomWriter.EncodeGroup(request.Command, DicomTag.CommandGroupLength, false), true);
            if (request.HasDataset)
            {
                SendPdvs(stream, context.ID, DicomWriter.Encode(request.Dataset, explicitVR), false);
            }
            DicomStatus status;
            do
            {
                MemoryStream commandBytes = new MemoryStream(), dataBytes = new MemoryStream();
                DicomDataset command = null, dataset = null;
                while (dataset == null && (command == null || command.Get(DicomTag.CommandDataSetType, (ushort)0x0101) != 0x0101))
                {
                    (byte type, byte[] body) = ReadPdu(stream);
                    if (type != 0x04)
                    {
                        throw new DicomException(type == 0x07 ? "Association aborted by the peer" : "Unexpected PDU type " + type);
                    }
                    for (int i = 0; i < body.Length; i += 4 + BigEndian(body, i, 4))
                    {
                        int length = BigEndian(body, i, 4);
                        byte control = body[i + 5];
                        ((control & 1) != 0 ? commandBytes : dataBytes).Write(body, i + 6, length - 2);
                        if ((control & 2) != 0 && (control & 1) != 0)
                        {
                            command = DicomReader.Parse(commandBytes.ToArray(), false);
                        }
                        else if ((control & 2) != 0)
                        {
                            dataset = DicomReader.Parse(dataBytes.ToArray(), explicitVR);
                        }
                    }
                }
                request.PostResponse(command, dataset);
                status = new DicomStatus(command.Get(DicomTag.Status, (ushort)0));
            }
            while (status.State == DicomState.Pending);
        }

        private byte[] AssociateRequest(string callingAe, string calledAe, List<DicomPresentationContext> contexts)
        {
            MemoryStream body = new MemoryStream();
            body.Write(new byte[] { 0, 1, 0, 0 });
            body.Write(AeTitle(calledAe));
            body.Write(AeTitle(callingAe));
            body.Write(new byte[32]);
            Item(body, 0x10, Encoding.ASCII.GetBytes(ApplicationContext));
            foreach (DicomPresentationContext context in contexts)
            {
                MemoryStream sub = new MemoryStream();
                sub.Write(new byte[] { context.ID, 0, 0, 0 });
                Item(sub, 0x30, Encoding.ASCII.GetBytes(context.AbstractSyntax.UID));
                foreach (string syntax in context.TransferSyntaxes)
                {
                    Item(sub, 0x40, Encoding.ASCII.GetBytes(syntax));
                }
                Item(body, 0x20, sub.ToArray());
            }
            MemoryStream user = new MemoryStream();
            Item(user, 0x51, new byte[] { 0, MaxPduLength >> 16, 0, 0 });
            Item(user, 0x52, Encoding.ASCII.GetBytes(DicomFile.ImplementationClassUID));
            if (asyncInvoked.HasValue)
            {
                Item(user, 0x53, new byte[] { (byte)(asyncInvoked >> 8), (byte)asyncInvoked, (byte)(asyncPerformed >> 8), (byte)asyncPerformed });
            }
            Item(body, 0x50, user.ToArray());
            return body.ToArray();
        }

        private void ReadAssociateAccept(byte[] body, List<DicomPresentationContext> contexts)
        {
            // Items follow the 68-byte fixed part (version, reserved, AE titles, reserved).
            for (int i = 68; i < body.Length; i += 4 + BigEndian(body, i + 2, 2))
            {
                if (body[i] == 0x21)
                {
                    DicomPresentationContext context = contexts.FirstOrDefault(c => c.ID == body[i + 4]);
                    if (context != null)
                    {
                        context.Result = (DicomPresentationContextResult)body[i + 6];
                        context.AcceptedTransferSyntax = DicomUID.Parse(Encoding.ASCII.GetString(body, i + 12, BigEndian(body, i + 10, 2)));
                    }
                }
                else if (body[i] == 0x50)
                {
                    for (int j = i + 4; j < i + 4 + BigEndian(body, i + 2, 2); j += 4 + BigEndian(body, j + 2, 2))
                    {
                        if (body[j] == 0x51)
                        {
                            peerMaxPduLength = BigEndian(body, j + 4, 4);
                        }
                    }
                }
            }
        }

        /// <summary>Sends a command or data set as P-DATA-TF PDUs within the peer's maximum PDU length.</summary>
        private void SendPdvs(Stream stream, byte contextId, byte[] data, bool command)
        {
            int chunk = (peerMaxPduLength == 0 ? MaxPduLength : Math.Min(peerMaxPduLength, MaxPduLength)) - 6;
            int offset = 0;
            do
            {
                int count = Math.Min(chunk, data.Length - offset);
                bool last = offset + count == data.Length;
                byte[] pdv = new byte[6 + count];
                WriteBigEndian(pdv, 0, count + 2);
                pdv[4] = contextId;
                pdv[5] = (byte)((command ? 1 : 0) | (last ? 2 : 0));
                Array.Copy(data, offset, pdv, 6, count);
                WritePdu(stream, 0x04, pdv);
                offset += count;
            }
            while (offset < data.Length);
        }

        private static byte[] AeTitle(string title)
        {
            return Encoding.ASCII.GetBytes((title ?? "").PadRight(16).Substring(0, 16));
        }

        private static void Item(Stream stream, byte type, byte[] value)
        {
            stream.Write(new byte[] { type, 0, (byte)(value.Length >> 8), (byte)value.Length });
            stream.Write(value);
        }

        private static void WritePdu(Stream stream, byte type, byte[] body)
        {
            byte[] header = new byte[6];
            header[0] = type;
            WriteBigEndian(header, 2, body.Length);
            stream.Write(header);
            stream.Write(body);
            stream.Flush();
        }

        private static (byte, byte[]) ReadPdu(Stream stream)
        {
            byte[] header = new byte[6];
            stream.ReadExactly(header);
            byte[] body = new byte[BigEndian(header, 2, 4)];
            stream.ReadExactly(body);
            return (header[0], body);
        }

        private static int BigEndian(byte[] data, int offset, int size)
        {
            int value = 0;
            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        private static void WriteBigEndian(byte[] data, int offset, int value)
        {
            for (int i = 0; i < 4; i++)
            {
                data[offset + i] = (byte)(value >> (24 - 8 * i));
            }
        }
    }
}
