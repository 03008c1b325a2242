/*
 * Runs the program's PACS calls against dcmtk programs that DicomTests.DcmtkServer starts on a
 * local port. Each test works in a new folder that is deleted at the end. The store test sends an
 * ultrasound JPEG file and inspects what storescp wrote. The failing store targets a port with no
 * listener. The worklist test writes three items as .wl files and queries one month, expecting
 * only the matching ultrasound item back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Dicom;
using FenvoDex.Model;
using FenvoDex.USTools.PACS;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's PACS jobs against dcmtk on 127.0.0.1, with the AE titles of its settings:
    /// C-STORE through CStore.StoreDICOM to storescp, the Modality Worklist query of CWorklist to wlmscpfs.
    /// </summary>
    public class PacsTests
    {
        [Fact]
        public void StoreDicomSendsAnUltrasoundFileThatStorescpKeeps()
        {
            string folder = DicomTests.NewFolder();
            string received = Directory.CreateDirectory(Path.Combine(folder, "received")).FullName;
            try
            {
                string path = DicomTests.WriteUltrasoundJpegFile(folder);
                // +xa makes storescp accept all the transfer syntaxes it supports, and -od sets
                // the folder it writes received files to.
                using (DicomTests.DcmtkServer storescp = new DicomTests.DcmtkServer("storescp", "+xa", "-od", received))
                {
                    // As USPacsCStoreViewModel.CStoreFile sends each selected file.
                    CStore.StoreDICOM(DicomFile.Open(path), "127.0.0.1", storescp.Port,
                        USPacsDicom1Setting.GetInstance().ThisAET, USPacsDicom2Setting.GetInstance().StoreAET);

                    (int exit, string dump) = DicomTests.Run("dcmdump", Directory.GetFiles(received).Single());
                    // Exit code 0 means dcmdump could parse the received file.
                    Assert.Equal(0, exit);
                    Assert.Contains(DicomTests.PatientName, dump);
                    // A PixelSequence shows that the pixel data arrived still encapsulated, not
                    // decompressed.
                    Assert.Contains("(7fe0,0010) OB (PixelSequence", dump);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StoreDicomToAPortWhereNothingListensThrows()
        {
            string folder = DicomTests.NewFolder();
            try
            {
                DicomFile file = DicomFile.Open(DicomTests.WriteUltrasoundJpegFile(folder));
                // A free port has nothing listening, so the association cannot open.
                Assert.ThrowsAny<SocketException>(() => CStore.StoreDICOM(file, "127.0.0.1", DicomTests.FreePort(), "WIRELESSUSG", "STORESCP"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WorklistReturnsTheUltrasoundStepsScheduledInTheDateRange()
        {
            string folder = DicomTests.NewFolder();
            try
            {
                string calledAE = USPacsWorklistSetting.GetInstance().WorklistAET;
                // wlmscpfs looks for items in a subfolder named after the called AE title under
                // the -dfp folder, and needs a lockfile in it.
                string aeFolder = Directory.CreateDirectory(Path.Combine(folder, calledAE)).FullName;
                File.WriteAllText(Path.Combine(aeFolder, "lockfile"), "");
                // Item a is US and in January. Item b is US but in March, and item c is in January
                // but MR. Only a should come back, so both the date and the modality are filtered.
                WriteWorklistItem(folder, aeFolder, "a", "王芳", "ACC1", "US", "20240105");
                WriteWorklistItem(folder, aeFolder, "b", "李雷", "ACC2", "US", "20240310");
                WriteWorklistItem(folder, aeFolder, "c", "赵敏", "ACC3", "MR", "20240110");

                using (DicomTests.DcmtkServer wlmscpfs = new DicomTests.DcmtkServer("wlmscpfs", "-s", "-csk", "-dfp", folder))
                {
                    // Result blocks until the query's task ends.
                    List<DicomDataset> items = CWorklist.GetWorlistItems("127.0.0.1", wlmscpfs.Port, USPacsDicom1Setting.GetInstance().ThisAET,
                        calledAE, "2024-01-01", "2024-01-31", "", "", "").Result;

                    DicomDataset item = Assert.Single(items);
                    Assert.Equal("王芳", item.Get(DicomTag.PatientName, ""));
                    Assert.Equal("ACC1", item.Get(DicomTag.AccessionNumber, ""));
                    // The start date is inside the first item of the scheduled step sequence, not
                    // at the top level of the dataset.
                    DicomDataset step = item.OfType<DicomSequence>().Single(s => s.Tag == DicomTag.ScheduledProcedureStepSequence).Items[0];
                    Assert.Equal("20240105", step.Get(DicomTag.ScheduledProcedureStepStartDate, ""));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>One scheduled procedure step as a .wl file of wlmscpfs (dump2dcm of a GB18030 dump).</summary>
        private static void WriteWorklistItem(string folder, string aeFolder, string name, string patient, string accession, string modality, string date)
        {
            // GB18030 is a code-page encoding that Encoding.GetEncoding only finds once this
            // provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string dump = Path.Combine(folder, name + ".dump");
            // The dump declares GB18030 as the character set and is written in that encoding, so
            // dump2dcm stores the Chinese names consistently with it.
            File.WriteAllLines(dump, new[]
            {
                "(0008,0005) CS [GB18030]",
                "(0008,0050) SH [" + accession + "]",
                "(0010,0010) PN [" + patient + "]",
                "(0010,0020) LO [ID-" + name + "]",
                "(0010,0040) CS [F]",
                "(0020,000d) UI [1.2.826.0.1.3680043.2.1125." + accession.Length + name[0] + "]",
                "(0032,1060) LO [exam]",
                "(0040,1001) SH [RP-" + name + "]",
                "(0040,0100) SQ (Sequence with undefined length)",
                "(fffe,e000) na (Item with undefined length)",
                "(0008,0060) CS [" + modality + "]",
                "(0040,0001) AE [WIRELESSUSG]",
                "(0040,0002) DA [" + date + "]",
                "(0040,0003) TM [0930]",
                "(0040,0006) PN [Perf^Doc]",
                "(0040,0007) LO [Abdomen]",
                "(0040,0009) SH [SPS-" + name + "]",
                "(fffe,e00d) na (ItemDelimitationItem)",
                "(fffe,e0dd) na (SequenceDelimitationItem)",
            }, Encoding.GetEncoding("GB18030"));
            // Item1 is dump2dcm's exit code.
            Assert.Equal(0, DicomTests.Run("dump2dcm", dump, Path.Combine(aeFolder, name + ".wl")).Item1);
        }
    }
}
