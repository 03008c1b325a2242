/*
 * Turns a rendered WPF frame or an image file into an uncompressed 8-bit RGB DICOM file. SaveDICOM
 * copies the connection settings into CStoreSCU's static fields and reorders the bitmap's bytes.
 * It then fills in patient data from Patient.GetInstance and fixed study values, saves the file
 * under the application folder and hands it to CStoreSCU.CStore for sending. StoreDICOM only sends
 * a file it is given. ImportImage converts a picture on disk with GetPixels and writes the result
 * beside it without sending.
 */
using Dicom;
using Dicom.Imaging;
using Dicom.IO.Buffer;
using FenvoDex.Model;
using System;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;
using System.Windows;

namespace FenvoDex.USTools.PACS
{
    public class CStore
    {
        // GB18030 (patient name and ID) is not built into .NET: its code page provider is registered first.
        static CStore()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Any exception inside, including a failed send, ends in a message box and does not reach
        /// the caller. The file is saved before sending, so a failed send still leaves the .dcm on
        /// disk.
        /// </summary>
        public static void SaveDICOM(RenderTargetBitmap bitmap, string ip, int port, string scu, string scp)
        {
            // CStoreSCU.CStore reads these static fields, so they must be set before the send
            // below, and they keep these values for later calls.
            CStoreSCU.ip = ip;
            CStoreSCU.port = port;
            CStoreSCU.scu = scu;
            CStoreSCU.scp = scp;
            try
            {
                // The loop treats each pixel as four bytes in blue, green, red, alpha order, with
                // rows packed at width * 4 bytes, and the DICOM buffer keeps three bytes per
                // pixel.
                byte[] pix = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 4];
                byte[] dcmBytes = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 3];
                bitmap.CopyPixels(pix, bitmap.PixelWidth * 4, 0);

                int index = 0;
                for (int i = 0; i < pix.Length; i++)
                {
                    // Every fourth byte, the alpha, is skipped. When the third byte of an output
                    // triple is written, it is swapped with the first, so blue, green, red becomes
                    // red, green, blue: input 10, 20, 30, 255 gives 30, 20, 10.
                    if (i % 4 != 3)
                    {
                        dcmBytes[index] = pix[i];
                        if (index % 3 == 2)
                        {
                            byte temp = dcmBytes[index];
                            dcmBytes[index] = dcmBytes[index - 2];
                            dcmBytes[index - 2] = temp;
                        }
                        index++;
                    }

                }

                // Meta header and dataset both use SOP Class 1.2.840.10008.5.1.4.1.1.7 and a new
                // instance UID for each image; the two must match for the file to be read
                // consistently.
                string sopInstanceUID = DicomUIDGenerator.GenerateDerivedFromUUID().UID;
                var dicomfile = new DicomFile();
                dicomfile.FileMetaInfo.Add(DicomVR.OB, DicomTag.FileMetaInformationVersion, new byte[] { 0x01, 0x02 });
                dicomfile.FileMetaInfo.Add(DicomTag.MediaStorageSOPClassUID, "1.2.840.10008.5.1.4.1.1.7");
                dicomfile.FileMetaInfo.Add(DicomTag.MediaStorageSOPInstanceUID, sopInstanceUID);
                // The pixel bytes are written as they are, with no compression, under implicit VR
                // little endian.
                dicomfile.FileMetaInfo.Add(DicomTag.TransferSyntaxUID, DicomUID.ImplicitVRLittleEndian);


                // Declares the character set of the patient name and ID, which are encoded with
                // GB18030 further down.
                dicomfile.Dataset.Add(DicomTag.SpecificCharacterSet, "GB18030");
                DateTime currentTime = DateTime.Now;
                var currentDateTime = currentTime.Date;
                currentDateTime.ToString("yyyyMMdd");


                dicomfile.Dataset.Add(DicomTag.Modality, "US");
                dicomfile.Dataset.Add(DicomTag.ModalitiesInStudy, "US");
                dicomfile.Dataset.Add(DicomTag.SOPClassUID, "1.2.840.10008.5.1.4.1.1.7");
                dicomfile.Dataset.Add(DicomTag.SOPInstanceUID, sopInstanceUID);
                // Each DateTime.Now reads the clock again, so the series and study dates and times
                // can differ slightly from currentTime, which names the study UID.
                dicomfile.Dataset.Add(DicomTag.SeriesDate, DateTime.Now);
                dicomfile.Dataset.Add(DicomTag.SeriesTime, DateTime.Now);


                Patient patient = Patient.GetInstance();
                dicomfile.Dataset.Add(DicomTag.PatientName, System.Text.Encoding.GetEncoding("GB18030"), patient.Name);
                dicomfile.Dataset.Add(DicomTag.PatientID, System.Text.Encoding.GetEncoding("GB18030"), patient.UserId);
                // Gender is compared with the localized Male and Female resource strings, and any
                // other value, empty included, is written as O.
                dicomfile.Dataset.Add(DicomTag.PatientSex, patient.OnlyGender == Properties.Resources.Male ? "M" : patient.OnlyGender == Properties.Resources.Female ? "F" : "O");

                string StudyInstanceUIDbase = "2.25.24750964081129669684893010538051714816";
                // The date and the padded time are appended, so studies saved at different times
                // or on different days get different UIDs.
                var StudyInstanceUIDi = StudyInstanceUIDbase + currentTime.ToString("yyyyMMddHHmmss");

                dicomfile.Dataset.Add(DicomTag.StudyInstanceUID, StudyInstanceUIDi);
                dicomfile.Dataset.Add(DicomTag.ImagesInSeriesRETIRED, "498765");

                float pixelSpace = 0.363382f;
                // Two values, row and column spacing, are joined by a backslash, the DICOM
                // separator for multiple values, and both take the same fixed figure.
                dicomfile.Dataset.Add(DicomTag.ImagerPixelSpacing, pixelSpace + "\\" + pixelSpace);
                dicomfile.Dataset.Add(DicomTag.PixelSpacing, pixelSpace + "\\" + pixelSpace);
                // The patient's birthday without dashes, so "1990-01-02" becomes "19900102".
                dicomfile.Dataset.Add(DicomTag.PatientBirthDate, patient.Birthday.Replace("-", ""));
                dicomfile.Dataset.Add(DicomTag.StudyDate, DateTime.Now);
                dicomfile.Dataset.Add(DicomTag.StudyTime, DateTime.Now);

                // The accession number, physician, study, series and instance identifiers are
                // fixed values, the same in every file.
                dicomfile.Dataset.Add(DicomTag.AccessionNumber, "986756543");
                dicomfile.Dataset.Add(DicomTag.ReferringPhysicianName, "referringphysicianname");
                dicomfile.Dataset.Add(DicomTag.StudyID, "98765456789");
                dicomfile.Dataset.Add(DicomTag.SeriesInstanceUID, "12345678");
                dicomfile.Dataset.Add(DicomTag.SeriesNumber, "23");
                dicomfile.Dataset.Add(DicomTag.ConversionType, "WSD");
                dicomfile.Dataset.Add(DicomTag.InstanceNumber, "98765323");
                dicomfile.Dataset.Add(DicomTag.PatientOrientation, "");
                // All four buffers wrap the same dcmBytes array, and each becomes one frame below,
                // so the file holds four identical frames of Rows * Columns * 3 bytes.
                MemoryByteBuffer buffer1 = new MemoryByteBuffer(dcmBytes);
                MemoryByteBuffer buffer2 = new MemoryByteBuffer(dcmBytes);
                MemoryByteBuffer buffer3 = new MemoryByteBuffer(dcmBytes);
                MemoryByteBuffer buffer4 = new MemoryByteBuffer(dcmBytes);
                dicomfile.Dataset.Add(DicomTag.PhotometricInterpretation, PhotometricInterpretation.Rgb.Value);
                // Rows and Columns come from PixelHeight and PixelWidth, as the buffer does, so
                // they agree at any DPI.
                dicomfile.Dataset.Add(DicomTag.Rows, (ushort)bitmap.PixelHeight);
                dicomfile.Dataset.Add(DicomTag.Columns, (ushort)bitmap.PixelWidth);
                dicomfile.Dataset.Add(DicomTag.BitsAllocated, (ushort)8);


                DicomPixelData pixelData = DicomPixelData.Create(dicomfile.Dataset, true);

                // Eight of eight bits stored, high bit 7 and three interleaved samples per pixel
                // match the R, G, B byte order the loop above produces.
                pixelData.BitsStored = 8;
                pixelData.SamplesPerPixel = 3;
                pixelData.HighBit = 7;
                pixelData.PixelRepresentation = PixelRepresentation.Unsigned;

                pixelData.PlanarConfiguration = PlanarConfiguration.Interleaved;
                pixelData.AddFrame(buffer1);
                pixelData.AddFrame(buffer2);
                pixelData.AddFrame(buffer3);
                pixelData.AddFrame(buffer4);


                // Files go to a WirelessUSG folder under the application base directory, which is
                // created on first use.
                string executableDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
                if (!Directory.Exists(executableDir))
                {
                    Directory.CreateDirectory(executableDir);
                }
                // The name carries the save time to the second, in the form WirelessUSG plus
                // yyyyMMdd-HHmmss plus .dcm.
                string studyFileSavePath = executableDir + @"\WirelessUSG" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".dcm";
                dicomfile.Save(studyFileSavePath);



                CStoreSCU.CStore(dicomfile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Sends an existing DicomFile without saving it. Unlike SaveDICOM there is no catch here,
        /// so connection and send errors reach the caller.
        /// </summary>
        public static void StoreDICOM(DicomFile dcmfile, string ip, int port, string scu, string scp)
        {
            CStoreSCU.ip = ip;
            CStoreSCU.port = port;
            CStoreSCU.scu = scu;
            CStoreSCU.scp = scp;
            CStoreSCU.CStore(dcmfile);
        }

        /// <summary>
        /// Builds a bare dataset holding only the image and SOP attributes, with a different SOP
        /// Class UID from SaveDICOM and no patient data, and sends nothing.
        /// </summary>
        public static void ImportImage(string file)
        {
            var input = new Bitmap(file);

            byte[] dcmBytes = GetPixels(input);
            var buffer = new MemoryByteBuffer(dcmBytes);

            var dataset = new DicomDataset();
            dataset.Add(DicomTag.PhotometricInterpretation, PhotometricInterpretation.Rgb.Value);
            // Height and width come from the same Bitmap that GetPixels walks, so Rows * Columns *
            // 3 equals the buffer length.
            dataset.Add(DicomTag.Rows, (ushort)input.Height);
            dataset.Add(DicomTag.Columns, (ushort)input.Width);
            dataset.Add(DicomTag.BitsAllocated, (ushort)8);
            dataset.Add(DicomTag.SOPClassUID, "1.2.840.10008.5.1.4.1.1.2");
            dataset.Add(DicomTag.SOPInstanceUID, DicomUIDGenerator.GenerateDerivedFromUUID().UID);

            DicomPixelData pixelData = DicomPixelData.Create(dataset, true);
            pixelData.BitsStored = 8;
            pixelData.SamplesPerPixel = 3;
            pixelData.HighBit = 7;
            pixelData.PixelRepresentation = PixelRepresentation.Unsigned;
            pixelData.PlanarConfiguration = PlanarConfiguration.Interleaved;
            // NumberOfFrames starts at 0: each of the four AddFrame calls below, each adding the
            // same buffer, counts one frame, so it ends at 4.
            pixelData.NumberOfFrames = 0;
            pixelData.AddFrame(buffer);
            pixelData.AddFrame(buffer);
            pixelData.AddFrame(buffer);
            pixelData.AddFrame(buffer);

            var file1 = new DicomFile(dataset);
            // Written beside the imported picture, under its name: a.png gives a.dcm.
            file1.Save(Path.ChangeExtension(file, ".dcm"));
        }

        /// <summary>
        /// Walks the image row by row from the top and left to right within each row, writing R, G,
        /// B for every pixel and dropping alpha; a 2 x 1 image gives R0, G0, B0, R1, G1, B1, which
        /// is the interleaved layout ImportImage declares.
        /// </summary>
        public static byte[] GetPixels(Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            byte[] pix = new byte[width * height * 3];
            int index = 0;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    var c = bitmap.GetPixel(j, i);
                    pix[index] = c.R;
                    index++;
                    pix[index] = c.G;
                    index++;
                    pix[index] = c.B;
                    index++;
                }

            }
            return pix;
        }
    }
}
