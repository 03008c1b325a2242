/*
 * Builds the DICOM fixtures the PACS tests use and drives dcmtk's command-line tools around them.
 * WriteUltrasoundJpegFile writes a 16×16 RGB frame as an uncompressed file and compresses it
 * through Run with dcmcjpeg. It then copies the resulting JPEG fragments into a second, hand-built
 * file that carries the ultrasound header. NewFolder gives each caller a new temporary folder to
 * write into. DcmtkServer takes a port from FreePort, starts a dcmtk listener with that port as
 * its last argument and polls until the port shows as listening; disposing it ends the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dicom;
using Dicom.Imaging;
using Dicom.IO.Buffer;
using Dicom.Network;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the PACS tests (PacsTests) share: the ultrasound file they send, dcmtk's tools, and a
    /// dcmtk server on 127.0.0.1.
    /// </summary>
    public class DicomTests
    {
        /// <summary>
        /// WriteUltrasoundJpegFile writes this as the patient name, encoded with GB18030, the
        /// character set the same file declares.
        /// </summary>
        internal const string PatientName = "张三^Li";

        /// <summary>
        /// An ultrasound image file the way DcmConverter.SaveDICOM builds one (GB18030 name, regions
        /// sequence, one JPEG Baseline fragment). The JPEG comes from dcmcjpeg, given a native RGB
        /// frame written the way CStore.SaveDICOM writes one.
        /// </summary>
        internal static string WriteUltrasoundJpegFile(string folder)
        {
            const int size = 16;
            byte[] rgb = new byte[size * size * 3];
            for (int i = 0; i < rgb.Length; i++)
            {
                // Byte i belongs to pixel i / 3, at column (i / 3) % 16 and row (i / 3) / 16; red
                // is column × 16, green is row × 16 and blue is fixed at 128. For example, bytes
                // 51 and 52 belong to pixel 17 (row 1, column 1), giving red 16 and green 16.
                // Values stay within 0 to 240, so the byte cast never wraps.
                rgb[i] = (byte)(i % 3 == 0 ? i / 3 % size * 16 : i % 3 == 1 ? i / 3 / size * 16 : 128);
            }
            // This uncompressed file exists only as input for dcmcjpeg. Its pixel attributes must
            // describe 8-bit, 3-sample interleaved data so that the 768-byte frame matches Rows ×
            // Columns × 3.
            DicomFile native = new DicomFile();
            native.FileMetaInfo.Add(DicomTag.TransferSyntaxUID, DicomUID.ImplicitVRLittleEndian);
            native.Dataset.Add(DicomTag.SOPClassUID, "1.2.840.10008.5.1.4.1.1.7");
            native.Dataset.Add(DicomTag.SOPInstanceUID, DicomUIDGenerator.GenerateDerivedFromUUID());
            native.Dataset.Add(DicomTag.PhotometricInterpretation, PhotometricInterpretation.Rgb.Value);
            native.Dataset.Add(DicomTag.Rows, (ushort)size);
            native.Dataset.Add(DicomTag.Columns, (ushort)size);
            native.Dataset.Add(DicomTag.BitsAllocated, (ushort)8);
            DicomPixelData pixelData = DicomPixelData.Create(native.Dataset, true);
            pixelData.BitsStored = 8;
            pixelData.SamplesPerPixel = 3;
            pixelData.HighBit = 7;
            pixelData.PixelRepresentation = PixelRepresentation.Unsigned;
            pixelData.PlanarConfiguration = PlanarConfiguration.Interleaved;
            pixelData.AddFrame(new MemoryByteBuffer(rgb));
            string nativePath = Path.Combine(folder, "native.dcm"), jpegPath = Path.Combine(folder, "jpeg.dcm");
            native.Save(nativePath);
            // Run must come before the GB18030 lookups further down, because it registers the
            // code-page provider. The zero exit code is asserted so that a missing or failing tool
            // stops the test before jpeg.dcm is opened.
            Assert.Equal(0, Run("dcmcjpeg", "+eb", nativePath, jpegPath).Item1);
            DicomFile jpeg = DicomFile.Open(jpegPath);

            // The final file is assembled by hand instead of reusing jpeg.dcm, so its header holds
            // only the attributes added here plus the copied fragments.
            DicomFile file = new DicomFile();
            file.FileMetaInfo.Add(DicomVR.OB, DicomTag.FileMetaInformationVersion, new byte[] { 0x01, 0x02 })
                .Add(DicomTag.MediaStorageSOPClassUID, "1.2.840.10008.5.1.4.1.1.6.1");
            file.FileMetaInfo.Add(DicomTag.MediaStorageSOPInstanceUID, new DicomUIDGenerator().Generate(DicomUID.MediaStorageDirectoryStorage));
            file.FileMetaInfo.Add(DicomTag.TransferSyntaxUID, DicomUID.JPEGBaseline1);
            file.FileMetaInfo.Add(DicomTag.ImplementationClassUID, "999.999");
            file.Dataset.Add(DicomTag.SpecificCharacterSet, new string[] { "GB18030" });
            file.Dataset.Add(DicomTag.SOPClassUID, new string[] { "1.2.840.10008.5.1.4.1.1.6.1" });
            file.Dataset.Add(DicomTag.SOPInstanceUID, new string[] { DicomUIDGenerator.GenerateDerivedFromUUID().UID });
            file.Dataset.Add(DicomTag.Modality, new string[] { "US" });
            file.Dataset.Add(DicomTag.PatientName, Encoding.GetEncoding("GB18030"), PatientName);
            file.Dataset.Add(DicomTag.PatientID, Encoding.GetEncoding("GB18030"), "ID1");
            file.Dataset.Add(DicomTag.StudyDate, DateTime.Now);
            DicomDataset region = new DicomDataset();
            region.Add<uint>(DicomTag.RegionLocationMaxX1, new uint[] { size });
            region.Add<int>(DicomTag.ReferencePixelX0, new int[] { 0 });
            region.Add(DicomTag.PhysicalUnitsXDirection, new ushort[] { (ushort)PhysicalUnitsXDirection.cm });
            // 0.2 / 10 gives 0.02 cm (0.2 mm) per pixel, so the 16-pixel-wide region spans 0.32
            // cm.
            region.Add(DicomTag.PhysicalDeltaX, new double[] { 0.2 / 10.0 });
            file.Dataset.Add<DicomDataset>(DicomTag.SequenceOfUltrasoundRegions, new DicomDataset[] { region });
            file.Dataset.Add(DicomTag.SamplesPerPixel, new ushort[] { 3 });
            file.Dataset.Add(DicomTag.NumberOfFrames, new int[] { 1 });
            // Copied from dcmcjpeg's output rather than set to RGB, so the header matches whatever
            // colour model the compressed fragments are declared in.
            file.Dataset.Add(DicomTag.PhotometricInterpretation, jpeg.Dataset.Get(DicomTag.PhotometricInterpretation, ""));
            file.Dataset.Add(DicomTag.PlanarConfiguration, new ushort[] { 0 });
            file.Dataset.Add(DicomTag.Rows, new ushort[] { size });
            file.Dataset.Add(DicomTag.Columns, new ushort[] { size });
            file.Dataset.Add(DicomTag.BitsAllocated, new ushort[] { 8 });
            file.Dataset.Add(DicomTag.BitsStored, new ushort[] { 8 });
            file.Dataset.Add(DicomTag.HighBit, new ushort[] { 7 });
            file.Dataset.Add(DicomTag.PixelRepresentation, new ushort[] { 0 });
            DicomFragmentSequence fragments = new DicomOtherByteFragment(DicomTag.PixelData);
            // Single throws unless the compressed dataset holds exactly one fragment sequence.
            // Only the fragments are copied; the source's offset table is not carried over.
            foreach (IByteBuffer fragment in jpeg.Dataset.OfType<DicomFragmentSequence>().Single().Fragments)
            {
                fragments.Fragments.Add(fragment);
            }
            file.Dataset.Add(fragments);
            string path = Path.Combine(folder, "us.dcm");
            file.Save(path);
            return path;
        }

        internal static string NewFolder()
        {
            // A GUID in the name keeps parallel callers apart. The folder is not deleted here.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dicomtests-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>Runs a dcmtk tool; its output is read as GB18030, the character set of the names written here.</summary>
        internal static (int, string) Run(string tool, params string[] args)
        {
            // Registering the code-page provider makes GB18030 available to Encoding.GetEncoding
            // on .NET Core. Registering again on every call does no harm.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ProcessStartInfo start = new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.GetEncoding("GB18030") };
            using (Process process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end, so a tool that fills one pipe cannot block while the other is being waited
                // on. Standard error is decoded with the default encoding, not GB18030.
                Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Output and error text are joined in that order, with no separator, into the
                // second item.
                return (process.ExitCode, output + error.Result);
            }
        }

        internal static int FreePort()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped again
            // so that the dcmtk tool can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A dcmtk server (storescp, wlmscpfs) on a free port of its own, reached at 127.0.0.1; Dispose stops it.</summary>
        internal sealed class DcmtkServer : IDisposable
        {
            private readonly Process process;

            public DcmtkServer(string tool, params string[] args)
            {
                Port = FreePort();
                // The port is appended as the tool's last argument, after the given ones. Output
                // is not redirected, so it goes to the test runner's console.
                process = Process.Start(new ProcessStartInfo(tool, args.Append(Port.ToString())));
                // Polls at most 100 times, 100 ms apart (about 10 s). If the port never appears,
                // the constructor still returns without error, and the first connection attempt is
                // what fails.
                for (int i = 0; i < 100 && !Listening(); i++)
                {
                    Thread.Sleep(100);
                }
            }

            public int Port { get; }

            private bool Listening()
            {
                // Fails the test as soon as the tool has exited, reporting its exit code, rather
                // than waiting out the remaining polls.
                Assert.False(process.HasExited, process.StartInfo.FileName + " stopped with exit code " + (process.HasExited ? process.ExitCode : 0));
                return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == Port);
            }

            public void Dispose()
            {
                // Kill is only called on a still-running process. WaitForExit then lets the port
                // and handles be released before Dispose.
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.WaitForExit();
                process.Dispose();
            }
        }
    }
}
