/*
 * Turns an on-screen ultrasound image and its raw image record into a single-frame DICOM file
 * saved in a folder under the application directory. SaveDICOM fills the file meta header and data
 * set from the examination and patient singletons, the preferences store and the raw image's probe
 * data, then resets the shared static fragment sequence and calls AddImageToDICOM, which
 * JPEG-encodes the image through CompressionImage and GetEncoder and appends it as encapsulated
 * pixel data. SOP instance and series UIDs come from GUID-based integers. SaveDICOM_Obsolete
 * writes uncompressed RGB bytes from GetPixels instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;

using System.Windows;
using System.Windows.Documents.Serialization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;

using Dicom;
using Dicom.IO.Buffer;
using TorriLin.OldUSKit;
using Dicom.IO;
using Dicom.Network;
using Dicom.Media;
using OldUSKit.USDSC;
using FenvoDex.ExtensionMethods;
using FenvoDex.Converters;

namespace FenvoDex.wirelessusg3
{
    public class DcmConverter
    {
        /// <summary>
        /// Pixel data of the save in progress: SaveDICOM replaces it with a new, empty fragment
        /// sequence, AddImageToDICOM appends to it, and SaveDICOM then adds it to the data set, so
        /// AddImageToDICOM must run after that reset.
        /// </summary>
        private static DicomFragmentSequence ImageFragmentSequence;

        // GB18030 (patient name and ID) is not built into .NET: its code page provider is registered first.
        static DcmConverter()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// 存储DICOM图片
        /// </summary>
        /// <param name="bitmap"></param>
        public static void SaveDICOM(BitmapSource bitmap, EVRELIORawImage rawImage)
        {
            // Any failure below is shown in a message box, so the user learns that no file was
            // saved.
            try
            {
                // Both singletons are read at save time, so the file takes whatever examination
                // and patient data are current when the user saves.
                FenvoDex.Model.USExamination us = FenvoDex.Model.USExamination.GetInstance();
                FenvoDex.Model.Patient patient = FenvoDex.Model.Patient.GetInstance();
                var dicomUid = new DicomUIDGenerator();


            byte[] pixels1 = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 4];
            //StrideHeight
            int stride = (bitmap.PixelWidth * System.Windows.Media.PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
            bitmap.CopyPixels(pixels1, stride, 0);

            // btm, a System.Drawing copy of the WPF image, is what AddImageToDICOM encodes; Rows,
            // Columns and the region bounds are taken from bitmap, not from btm.
            var btm = FenvoDex.Converters.USImageConverter.ImageSourceToBitmap(bitmap);
            pixels1 = GetPixels(btm);
            // 创建文件

            DicomFile dicFile = new DicomFile();
            // MediaStorageSOPClassUID here and SOPClassUID in the data set carry the same literal
            // UID; DICOM requires the meta header and the data set to agree, so change both
            // together.
            dicFile.FileMetaInfo.Add(DicomVR.OB, DicomTag.FileMetaInformationVersion, new byte[] { 0x01, 0x02 })
                .Add(DicomTag.MediaStorageSOPClassUID, "1.2.840.10008.5.1.4.1.1.6.1");

            // The first generated value is overwritten on the next line; the meta header's
            // instance UID is set to the data set's SOP instance UID once that is made.
            DicomUID directStorageUID = dicomUid.Generate(DicomUID.Parse("1.2.276.0.7230010.3.1.4.0.335.1589"));
            directStorageUID = dicomUid.Generate(DicomUID.MediaStorageDirectoryStorage);
            DicomDirectory dicomDirectory = new DicomDirectory();
            dicFile.FileMetaInfo.Add(DicomTag.MediaStorageSOPInstanceUID, directStorageUID);
            // JPEG Baseline as transfer syntax tells readers that pixel data arrives as
            // encapsulated JPEG fragments, which is what the fragment sequence built near the end
            // holds; LossyImageCompression "01" below states the same.
            dicFile.FileMetaInfo.Add(DicomTag.TransferSyntaxUID, DicomUID.JPEGBaseline1);
            dicFile.FileMetaInfo.Add(DicomTag.ImplementationClassUID, "999.999");

            USModels.USPreferences pre = USModels.USPreferences.GetInstance();
            // int.Parse throws on a value that is not a whole number; the outer catch then shows
            // its message and no file is written.
            string language = pre.GetString("language", "2");
            if (int.Parse(language) == 2)
            {
                dicFile.Dataset.Add(DicomTag.SpecificCharacterSet, new string[] { "GB18030" });
                
            }
            else
            {
                dicFile.Dataset.Add(DicomTag.SpecificCharacterSet, new string[] { "GB18030" });
            }

            // Series date and time come from the raw image's capture time, while the study and
            // content date and time below come from the clock at save time. Example: a capture at
            // 9:05:07 gives SeriesTime "090507", each part padded to two digits.
            string dateTime = rawImage.TimeCap.ToString("yyyyMMdd");
                // 用GenerateSOPInstanceUID生成SOPInstanceUID，保证SOPInstanceUid的唯一性
                string SOPInstanceUid = GenerateSOPInstanceUID();
                dicFile.Dataset.Add(DicomTag.SOPClassUID, new string[] { "1.2.840.10008.5.1.4.1.1.6.1" });
                dicFile.Dataset.Add(DicomTag.SOPInstanceUID, new string[] { SOPInstanceUid });
                dicFile.FileMetaInfo.AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, SOPInstanceUid);
                //#0008 0022 DA 序列图像采集日期
                dicFile.Dataset.Add(DicomTag.SeriesDate, new string[] { dateTime });
                //#0008 0032 TM 序列图像采集时间
                dicFile.Dataset.Add(DicomTag.SeriesTime, new string[] { rawImage.TimeCap.Hour.ToString("00") + rawImage.TimeCap.Minute.ToString("00") + rawImage.TimeCap.Second.ToString("00")});
                //#0008 1055 UI 数据集中该研究下的唯一标识
                dicFile.Dataset.Add(DicomTag.SeriesNumber, new string[] { us.examinationID });


                //序列唯一标识
                dicFile.Dataset.Add(DicomTag.SeriesDescription, new String[] { us.examinationID });
                //#0010 0010 PN 病人全名
                String name = patient.Name.Remove(0, FenvoDex.Properties.Resources.Name.Length);

                // name is patient.Name with as many leading characters removed as the localized
                // Name label has, so a five-character label drops the first five; a Name shorter
                // than the label makes Remove throw, which the outer catch reports. The explicit
                // GB18030 encoding matches the SpecificCharacterSet written above.
                dicFile.Dataset.Add(DicomTag.PatientName, Encoding.GetEncoding("GB18030"), name);
                //#0010 0020 PN 病人ID
                String id = patient.OnlyUserID;
                // The ID is OnlyUserID taken as it is, with no label removed, unlike the name and
                // the age.
                dicFile.Dataset.Add(DicomTag.PatientID, Encoding.GetEncoding("GB18030"), id);
                //#0010 1010 DS 病人年龄
                string age = patient.Age.Remove(0, FenvoDex.Properties.Resources.Age.Length);
                // Drops the last character (the year unit) of the age text after the label is
                // stripped; a patient with no age has no unit, and gives an empty age.
                String age2 = age.Substring(0, Math.Max(age.Length - 1, 0));
                // Age passes through the same label removal as the name before its last character
                // is dropped; a stripped text of "35" plus one unit character is written as "35".
                dicFile.Dataset.Add(DicomTag.PatientAge, age2);
                //#0010 0040 CS 病人生理性别
                if (patient.OnlyGender == FenvoDex.Properties.Resources.Male)
                {
                    // OnlyGender is compared by exact string equality with the localized Male and
                    // Female resources, so a value differing in case or spacing falls through to
                    // "O".
                    dicFile.Dataset.Add(DicomTag.PatientSex, new String[] { "M" });
                }
                else if (patient.OnlyGender == FenvoDex.Properties.Resources.Female)
                {
                    dicFile.Dataset.Add(DicomTag.PatientSex, new String[] { "F" });
                }
                else
                {
                    // Anything other than the localized male or female text is written as "O", the
                    // code for other.
                    dicFile.Dataset.Add(DicomTag.PatientSex, new string[] { "O" });
                }
                // dt is UTC, whereas the file name below uses local time, so near midnight the
                // study date can differ from the date in the file name.
                DateTime dt = DateTime.UtcNow;
                StringBuilder sb = new StringBuilder();
                sb.Append(dt.Year);
                sb.Append(dt.Month);
                sb.Append(dt.Day);
                sb.Append(dt.Hour);
                sb.Append(dt.Minute);
                sb.Append(dt.Second);
                sb.Append(dt.Millisecond);

                //#0020 000D UI 研究实例唯一标识
                dicFile.Dataset.Add(DicomTag.StudyInstanceUID, patient.StudyInstanceUID);
                


                // #0008 0020 DA 序列图像采集日期
                String studyDate = dt.Year.ToString() + dt.Month.ToString("00") + dt.Day.ToString("00");
                // #0008 0030 TM 研究开始时间
                String studyTime = dt.Hour.ToString("00") + dt.Minute.ToString("00") + dt.Second.ToString("00");

                // Example: month 3 and day 5 give a date ending in "0305", and 7:04:09 gives
                // "070409"; the same two values fill both the study and the content date and time.
                dicFile.Dataset.Add(DicomTag.StudyDate, new string[]{ studyDate});
                dicFile.Dataset.Add(DicomTag.ContentDate, new string[] { studyDate });
                dicFile.Dataset.Add(DicomTag.StudyTime, new string[] { studyTime });
                dicFile.Dataset.Add(DicomTag.ContentTime, new string[] { studyTime });


                //#0008 0060 CS 检查设备
                if (string.IsNullOrWhiteSpace(us.ExamModality))
                {
                    // A null, empty or whitespace ExamModality falls back to "US"; any other value
                    // is written as given.
                    dicFile.Dataset.Add(DicomTag.Modality, new string[] { "US" });
                }
                else {
                    dicFile.Dataset.Add(DicomTag.Modality, new string[] { us.ExamModality });
                }        //扫描模态
                                                           //#0008 0050 SH 域/检查室内财务号
                dicFile.Dataset.Add(DicomTag.AccessionNumber, new String[] { us.examinationID });
                //#0008 1030 LO 检查描述
                dicFile.Dataset.Add(DicomTag.StudyDescription, new String[] { "" });
                //#0020 0010 SH 研究ID
                dicFile.Dataset.Add(DicomTag.StudyID, new String[] { "" });

                //#0010 0030 DA 病人出生日期
                string birthDate = FenvoDex.Model.Patient.GetInstance().Birthday;
                // Dashes are removed, so a yyyy-MM-dd birthday becomes the eight-digit DICOM date
                // form; a blank value is written unchanged.
                if (!string.IsNullOrWhiteSpace(birthDate))
                {
                    birthDate = birthDate.Replace("-", "");
                }
                dicFile.Dataset.Add(DicomTag.PatientBirthDate, new String[] { birthDate });

                //#0018 0015 CS 身体部位
                //#BodyPartExamined
                dicFile.Dataset.Add(DicomTag.BodyPartExamined, new String[] { "" });
                //#0020 0013 IS 图像号
                dicFile.Dataset.Add(DicomTag.InstanceNumber, new String[] { "1" });
                //#0008 0080 LO 采集机构名称
                string institutionName = pre.GetString("Pacs_HostPital_Clinic", "");
                // Institution, requesting service and referring physician come from preferences
                // and default to empty strings.
                dicFile.Dataset.Add(DicomTag.InstitutionName, new String[] { institutionName });//医院
                //#0008 1032 ST 申请信息
                string RequestingService = pre.GetString("Pacs_Service", "");
                dicFile.Dataset.Add(DicomTag.RequestingService, new String[] { RequestingService });   // 科室
                //#0008 0090 SH 请求医师姓名
                string ReferringPhysicianName = pre.GetString("Pacs_Physician", "");
                dicFile.Dataset.Add(DicomTag.ReferringPhysicianName, new String[] { ReferringPhysicianName });  // 医生
                //#0008 0070 LO 设备厂商
                dicFile.Dataset.Add(DicomTag.Manufacturer, new String[] { "Seldedor" });
                //#0008 1090 LO 机构型号
                string modality = rawImage.ProbeCap.ProbeType;//探头类型
                // The probe's type and serial number fill the model name and the device serial
                // number.
                dicFile.Dataset.Add(DicomTag.ManufacturerModelName, new String[] { modality });
                //#0018 1000 LO 设备序列号
                string numberSeries = rawImage.ProbeCap.ProbeSN;//探头编号
                dicFile.Dataset.Add(DicomTag.DeviceSerialNumber, new String[] { numberSeries });
                //#0018 1020 LO 设备软件版本号
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // Only Major, Minor and Build of the executing assembly's version follow the fixed
                // prefix; the revision number is left out.
                string softwareVersion = "WirelessUSG " + version.Major + "." + version.Minor + "." + version.Build;
                dicFile.Dataset.Add(DicomTag.SoftwareVersions, new String[] { softwareVersion });


                // The nominal depth is written with three decimals, so a depth of 12.5 gives
                // "12.500".
                string depthOfScan = rawImage.GetNominalDepth().ToString("F3");
                dicFile.Dataset.Add(DicomTag.DepthOfScanField, new String[] { depthOfScan });
                // Every probe for which IsLinear is false is written as curved linear.
                if (rawImage.IsLinear)
                {
                    dicFile.Dataset.Add(DicomTag.TransducerType, new String[] { "LINEAR" });
                }
                else
                {
                    dicFile.Dataset.Add(DicomTag.TransducerType, new String[] { "CURVED LINEAR" });
                }

                // One scale from the USDSCor singleton is written twice, joined by a backslash, as
                // row and column spacing, and divided by ten for PhysicalDeltaX and
                // PhysicalDeltaY, which are in centimetres. Example: a scale of 0.2 gives
                // "0.2\0.2" and deltas of 0.02.
                float magicScalePixel = (float)(USDSCor.GetInstance().M_dbScalePixel);
                dicFile.Dataset.Add(DicomTag.ImagerPixelSpacing, new String[] { magicScalePixel.ToString() + "\\" + magicScalePixel.ToString()});
                dicFile.Dataset.Add(DicomTag.PixelSpacing, new String[] { magicScalePixel.ToString() + "\\" + magicScalePixel.ToString() });
                try
                {
                    // One ultrasound region is described, spanning the whole image from (0,0) to
                    // (PixelWidth, PixelHeight), with its reference pixel at the origin and
                    // centimetres as the physical unit in both directions.
                    DicomDataset ff = new DicomDataset();
                    
                    ff.Add<ushort>(DicomTag.RegionSpatialFormat, new ushort[] { 1 });
                    ff.Add<ushort>(DicomTag.RegionDataType, new ushort[] { 1 });
                    ff.Add<uint>(DicomTag.RegionFlags, new uint[] { 2 });
                    ff.Add<uint>(DicomTag.RegionLocationMinX0, new uint[] { 0 });
                    ff.Add<uint>(DicomTag.RegionLocationMinY0, new uint[] { 0 });
                    ff.Add<uint>(DicomTag.RegionLocationMaxX1, new uint[] { (uint)bitmap.PixelWidth });
                    ff.Add<uint>(DicomTag.RegionLocationMaxY1, new uint[] { (uint)bitmap.PixelHeight });
                    ff.Add<int>(DicomTag.ReferencePixelX0, new int[] { 0 });
                    ff.Add<int>(DicomTag.ReferencePixelY0, new int[] { 0 });
                    ushort pixelUnit = (ushort)PhysicalUnitsXDirection.cm;

                    ff.Add(DicomTag.PhysicalUnitsXDirection, new ushort[] { pixelUnit });
                    ff.Add(DicomTag.PhysicalUnitsYDirection, new ushort[] { pixelUnit });
                    // 这两个是估计的
                    double referencePixelPhysicalValue = 0.0;

                    ff.Add(DicomTag.ReferencePixelPhysicalValueX, new double[] { referencePixelPhysicalValue });
                    ff.Add(DicomTag.ReferencePixelPhysicalValueY, new double[] { referencePixelPhysicalValue});

                    // 注意这两个数据的单位都是厘米
                    ff.Add(DicomTag.PhysicalDeltaX, new double[] { magicScalePixel / 10.0 });
                    ff.Add(DicomTag.PhysicalDeltaY, new double[] { magicScalePixel / 10.0 });
                    if (rawImage.ProbeCap.IsEnhanceProbe()) {
                        // Frequency is scaled by 1000 and truncated to an unsigned integer, so 3.5
                        // gives 3500; TransducerFrequency is added only when IsEnhanceProbe is
                        // true.
                        uint magicFactor = (uint)(rawImage.Frequency * 1000);
                        // 这是给增强探头类型的增强探头信息
                        ff.Add(DicomTag.TransducerFrequency, new uint[] { magicFactor });
                    }
                    // The region sequence holds exactly one item, the data set built above.
                    dicFile.Dataset.Add<DicomDataset>(DicomTag.SequenceOfUltrasoundRegions, new DicomDataset[] { ff });
                } catch (Exception ge11) {
                    
                }
            // 0008,0008
            dicFile.Dataset.Add(DicomTag.ImageType, new string[] { "ORIGINAL\\PRIMARY\\EPICARDIAL" });
                // A new series UID is made on each call, so each saved image forms its own series,
                // whereas StudyInstanceUID above comes from the patient singleton and stays the
                // same for every image saved while that value does not change.
                String randomString = ConvertGuidToUuidInteger();
                dicFile.Dataset.Add(DicomTag.SeriesInstanceUID, new string[] { randomString });


                // These describe three unsigned 8-bit samples per pixel stored interleaved, which
                // must agree with the RGB photometric interpretation and the JPEG data added
                // below.
                dicFile.Dataset.Add(DicomTag.PixelRepresentation, new ushort[] { 0 });
                dicFile.Dataset.Add(DicomTag.PlanarConfiguration, new ushort[] { 0 });
                dicFile.Dataset.Add(DicomTag.SamplesPerPixel, new ushort[] { 3 }); 
                dicFile.Dataset.Add(DicomTag.NumberOfFrames, new int[] { 1 });

                dicFile.Dataset.Add(DicomTag.UltrasoundColorDataPresent, new ushort[] { 1 });
                dicFile.Dataset.Add(DicomTag.RescaleIntercept, new string[] { "0" });
                dicFile.Dataset.Add(DicomTag.RescaleSlope, new string[] { "1" });
                dicFile.Dataset.Add(DicomTag.PhotometricInterpretation, new string[] { "RGB" });
                // Rows and Columns are cast to ushort, so a dimension above 65535 would wrap to a
                // smaller number.
                dicFile.Dataset.Add(DicomTag.Rows, new ushort[] { (ushort)bitmap.PixelHeight });
                dicFile.Dataset.Add(DicomTag.Columns, new ushort[] { (ushort)bitmap.PixelWidth });
                dicFile.Dataset.Add(DicomTag.BitsAllocated, new ushort[] { 8 });
                dicFile.Dataset.Add(DicomTag.BitsStored, new ushort[] { 8 });
                dicFile.Dataset.Add(DicomTag.HighBit, new ushort[] { 7  });
                dicFile.Dataset.Add(DicomTag.LossyImageCompression, new string[] { "01" });

                // The static sequence is replaced before AddImageToDICOM fills it, so fragments
                // from an earlier save are not carried over; it joins the data set only after the
                // fragment is appended.
                ImageFragmentSequence = new DicomOtherByteFragment(DicomTag.PixelData);
                AddImageToDICOM(btm);
                dicFile.Dataset.Add(ImageFragmentSequence);

                dicFile.Dataset.Add(DicomTag.RecommendedDisplayFrameRate, new int[] { 2 });

                // Files go to a folder under the application base directory, created on first use.
                string folder = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder); //创建文件夹 
                }
                // The file name joins the local time as yyyyMMddHHmmss with the patient's user ID,
                // name and applying doctor; two saves in the same second for the same patient and
                // doctor produce the same name.
                DateTime now = DateTime.Now;
                // 在导出的DICOM文件名中加上受检人的userID和name
                String fileName = now.Year.ToString() + now.Month.ToString("00") + now.Day.ToString("00") + now.Hour.ToString("00") + now.Minute.ToString("00") + now.Second.ToString("00") + "_" + patient.OnlyUserID + "_" + patient.OnlyName + "_" + FenvoDex.Model.USExamination.GetInstance().applyDoc+ ".dcm";
                String dicomFile = folder + "\\" + fileName;
                    dicFile.Save(dicomFile);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Encodes the bitmap as JPEG at quality 100 and appends the bytes as one fragment to
        /// ImageFragmentSequence, which SaveDICOM must have set beforehand; while the field is
        /// still null the append throws a NullReferenceException.
        /// </summary>
        public static void AddImageToDICOM(Bitmap bitmap) {
            Bitmap2Byte(bitmap);
            // 叫做图片压缩的东西，用于DICOM编码（好像叫PixelData）
            IByteBuffer bb = new MemoryByteBuffer(CompressionImage(bitmap, 100));
            ImageFragmentSequence.Fragments.Add(bb);
        }
        /// <summary>
        /// 将位图转换为字节数组
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns>字节数组</returns>
        public static byte[] Bitmap2Byte(Bitmap bitmap)
        {
            // The copy reads Width*Height*4 bytes from Scan0, so the locked bitmap is expected to
            // use four bytes per pixel with no row padding; it is unlocked before the conversion
            // loop.
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
            var length = bitmap.Width * bitmap.Height * 4;       // RGB
            byte[] bytes = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, bytes, 0, length);
            bitmap.UnlockBits(bmpData);

            // The output keeps the first three bytes of each four-byte pixel in their memory order
            // and drops the fourth, so a 2x1 bitmap turns 8 input bytes into 6.
            var bytesRGB = new byte[bitmap.Width*bitmap.Height*3];
            int j = 0;
            for (int i = 0; i < bytes.Length; i = i + 4)
            {
                if ((i + 1) % 4 != 0)
                {
                    bytesRGB[j] = bytes[i];
                    j += 1;
                    bytesRGB[j] = bytes[i + 1];
                    j += 1;
                    bytesRGB[j] = bytes[i + 2];
                    j += 1;
                }
            }

            return bytesRGB;
        }
        /// <summary>
        /// Jpeg图像压缩方法
        /// </summary>
        /// <param name="bitmap">Bitmap格式图像</param>
        /// <param name="quality">压缩比</param>
        /// <returns>返回byte[]类型图像数据，不存储为文件</returns>
        /// 
        public static byte[] CompressionImage(Bitmap bitmap, long quality)
        {
            // The JPEG codec found by GetEncoder is given one Quality parameter set to the
            // caller's value; SaveDICOM passes 100.
            ImageCodecInfo jpegEncoder = GetEncoder(ImageFormat.Jpeg);

            // Create an Encoder object based on the GUID for the Quality parameter category.
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object.
            // An EncoderParameters object has an array of EncoderParameter objects. In this case, there is only one EncoderParameter object in the array.
            EncoderParameters myEncoderParameters = new EncoderParameters(1);

            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, quality);
            myEncoderParameters.Param[0] = myEncoderParameter;

            // The image is encoded into memory only, and the returned array is the whole JPEG
            // stream, which becomes one pixel data fragment.
            using (MemoryStream ms = new MemoryStream())
            {
                // Save the image using the Jpeg encoder with the specified quality.
                bitmap.Save(ms, jpegEncoder, myEncoderParameters);

                myEncoderParameters.Dispose();
                myEncoderParameter.Dispose();

                return ms.ToArray();
            }
        }
        /// <summary>
        /// Returns the first codec whose FormatID equals the format's GUID, or null when none in
        /// the list matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        #region 以下是老代码


        /// <summary>
        /// 存储DICOM图片
        /// </summary>
        /// <param name="bitmap"></param>
        /// 
        public static void SaveDICOM_Obsolete(BitmapSource bitmap, EVRELIORawImage rawImage)
        {
            byte[] pixels1 = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 4];
            //StrideHeight
            int stride = (bitmap.PixelWidth * System.Windows.Media.PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
            bitmap.CopyPixels(pixels1, stride, 0);


            // btm's pixels, read by GetPixels as three bytes per pixel, become the raw pixel data
            // of this file; nothing is JPEG-compressed here.
            var btm = FenvoDex.Converters.USImageConverter.ImageSourceToBitmap(bitmap);
            pixels1 = GetPixels(btm);
            // 创建文件

            DicomFile dicFile = new DicomFile();
            // This header declares implicit VR little endian, so the pixel bytes are stored
            // uncompressed, unlike SaveDICOM's JPEG output.
            dicFile.FileMetaInfo.Add(DicomVR.OB, DicomTag.FileMetaInformationVersion, new byte[] { 0x01, 0x02 })
                .Add(DicomTag.MediaStorageSOPClassUID, "1.2.840.10008.5.1.4.1.1.6.1")
                .Add(DicomTag.MediaStorageSOPInstanceUID, "1.2.840.2342.20170829.12.23")
                .Add(DicomTag.TransferSyntaxUID, DicomUID.ImplicitVRLittleEndian)
                .Add(DicomTag.ImplementationClassUID, "999.999");

            USModels.USPreferences pre = USModels.USPreferences.GetInstance();
            string language = pre.GetString("language", "2");
            if (int.Parse(language) == 2)
            {
                dicFile.Dataset.Add(DicomTag.SpecificCharacterSet, new string[] { "GB18030" });


            }
            else
            {
                dicFile.Dataset.Add(DicomTag.SpecificCharacterSet, new string[] { "GB18030" });
            }

            //#0008 0023 DA 图像获取日期
            String dateTime = rawImage.TimeCap.ToString("yyyyMMdd");
            dicFile.Dataset.Add(DicomTag.SOPClassUID, new string[] { "1.2.840.10008.5.1.4.1.1.6.1" });
            dicFile.Dataset.Add(DicomTag.SOPInstanceUID, new string[] { "1.234.222.11" });
            //#0008 0022 DA 序列图像采集日期
            dicFile.Dataset.Add(DicomTag.SeriesDate, new string[] { dateTime });
            //#0008 0032 TM 序列图像采集时间
            dicFile.Dataset.Add(DicomTag.SeriesTime, new string[] { rawImage.TimeCap.Hour.ToString() + rawImage.TimeCap.Minute.ToString() + rawImage.TimeCap.Second.ToString() });
            //#0010 0010 PN 病人全名
            String name = FenvoDex.Model.Patient.GetInstance().Name.Remove(0, FenvoDex.Properties.Resources.Name.Length);
            dicFile.Dataset.Add(DicomTag.PatientName, Encoding.GetEncoding("GB18030"), name);
            //#0010 0020 PN 病人ID
            String id = FenvoDex.Model.Patient.GetInstance().UserId.Remove(0, FenvoDex.Properties.Resources.ID.Length);
            // Here the ID is UserId with the localized ID label removed, and the age below keeps
            // its full text after its label.
            dicFile.Dataset.Add(DicomTag.PatientID, Encoding.GetEncoding("GB18030"), id);
            //#0010 1010 DS 病人年龄
            String age = FenvoDex.Model.Patient.GetInstance().Age.Remove(0, FenvoDex.Properties.Resources.Age.Length);
            dicFile.Dataset.Add(DicomTag.PatientAge, age);
            //#0010 0040 CS 病人生理性别
            if (FenvoDex.Model.Patient.GetInstance().Gender == FenvoDex.Properties.Resources.Male)
            {
                dicFile.Dataset.Add(DicomTag.PatientSex, new String[] { "M" });
            }
            else
            {
                dicFile.Dataset.Add(DicomTag.PatientSex, new String[] { "F" });
            }
            //#0020 000D UI 研究实例唯一标识
            dicFile.Dataset.Add(DicomTag.StudyInstanceUID, DicomUIDGenerator.GenerateDerivedFromUUID());
            //#0008 0060 CS 检查设备
            dicFile.Dataset.Add(DicomTag.Modality, new string[] { "US" });        //扫描模态

            // The ultrasound region below is built the same way as in SaveDICOM.
            float magicScalePixel = (float)(USDSCor.GetInstance().M_dbScalePixel);
            try
            {
                DicomDataset ff = new DicomDataset();
                ff.Add<ushort>(DicomTag.RegionSpatialFormat, new ushort[] { 1 });
                ff.Add<ushort>(DicomTag.RegionDataType, new ushort[] { 1 });
                ff.Add<uint>(DicomTag.RegionFlags, new uint[] { 2 });
                ff.Add<uint>(DicomTag.RegionLocationMinX0, new uint[] { 0 });
                ff.Add<uint>(DicomTag.RegionLocationMinY0, new uint[] { 0 });
                ff.Add<uint>(DicomTag.RegionLocationMaxX1, new uint[] { (uint)bitmap.PixelWidth});
                ff.Add<uint>(DicomTag.RegionLocationMaxY1, new uint[] { (uint)bitmap.PixelHeight });
                ff.Add<int>(DicomTag.ReferencePixelX0, new int[] { 0 });
                ff.Add<int>(DicomTag.ReferencePixelY0, new int[] { 0 });
                ushort pixelUnit = (ushort)PhysicalUnitsXDirection.cm;
                ff.Add(DicomTag.PhysicalUnitsXDirection, new ushort[] { pixelUnit });
                ff.Add(DicomTag.PhysicalUnitsYDirection, new ushort[] { pixelUnit });
                // 这两个是估计的
                double referencePixelPhysicalValue = 0.0;

                ff.Add(DicomTag.ReferencePixelPhysicalValueX, new double[] { referencePixelPhysicalValue });
                ff.Add(DicomTag.ReferencePixelPhysicalValueY, new double[] { referencePixelPhysicalValue});

                ff.Add(DicomTag.PhysicalDeltaX, new double[] { magicScalePixel / 10.0 });
                ff.Add(DicomTag.PhysicalDeltaY, new double[] { magicScalePixel / 10.0 });
                if (rawImage.ProbeCap.IsEnhanceProbe())
                {
                    uint magicFactor = (uint)(rawImage.Frequency * 1000);
                    ff.Add(DicomTag.TransducerFrequency, new uint[] { magicFactor });
                }
                dicFile.Dataset.Add<DicomDataset>(DicomTag.SequenceOfUltrasoundRegions, new DicomDataset[] { ff });
            }
            catch (Exception ge11)
            {
            }

            // 跟示包的ID暂不清楚
            string datasetid = "0";
            dicFile.Dataset.Add(DicomTag.SeriesInstanceUID, new String[] { datasetid });
            dicFile.Dataset.Add(DicomTag.SamplesPerPixel, new String[] { "3" });
            dicFile.Dataset.Add(DicomTag.BitsAllocated, new ushort[] { 8 });
            dicFile.Dataset.Add(DicomTag.BitsStored, new String[] { "24" });
            dicFile.Dataset.Add(DicomTag.HighBit, new ushort[] { 8 - 1 });

            // LossyImageCompression：0028，2110 有损压缩；
            dicFile.Dataset.Add(DicomTag.LossyImageCompression, new String[] { "01" });
            dicFile.Dataset.Add(DicomTag.PhotometricInterpretation, new String[] { "RGB" });
            // PhotometricInterpretation：0028，0004；光度学解释表示与灰度图或彩色图对应的问题
            dicFile.Dataset.Add(DicomTag.PixelRepresentation, new ushort[] { 0 });
            // PixelRepresentation：0028，0103；
            dicFile.Dataset.Add(DicomTag.PlanarConfiguration, new ushort[] { 0 });
            // PlanarConfiguration：0028，0006；
            dicFile.Dataset.Add(DicomTag.Rows, new ushort[] { (ushort)bitmap.PixelHeight });
            // pixels1 from GetPixels holds three bytes per pixel, so its length is Rows*Columns*3
            // when it is written as the OB pixel data element.
            dicFile.Dataset.Add(DicomTag.Columns, new ushort[] { (ushort)bitmap.PixelWidth });
            //#7FE0 0010 OW 图像实际数据
            dicFile.Dataset.Add(DicomVR.OB, DicomTag.PixelData, pixels1);

            string folder = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder); //创建文件夹 
            }
            // Only the local time to the second names the file, so two saves in the same second
            // produce the same path.
            String dicomFile = folder + "\\WirelessUSG" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".dcm";
            dicFile.Save(dicomFile);
        }
        /// <summary>
        /// 获取图片像素集
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private static byte[] GetPixels(Bitmap bitmap)
        {
            // Reads each pixel with GetPixel, rows outer and columns inner, and writes R, G and B
            // into pixel24, which is returned; in a 2x2 bitmap the pixel at column 1, row 0 starts
            // at offset 3, and the one at column 0, row 1 at offset 6.
            byte[] pixel32 = new byte[bitmap.Width * bitmap.Height * 4];
            byte[] pixel24 = new byte[bitmap.Width * bitmap.Height * 3];

            int index = 0;


            int width = bitmap.Width;


            int pixel24Index = 0;
            for (int j = 0, height = bitmap.Height; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {


                    System.Drawing.Color pixel = bitmap.GetPixel(i, j);
                    pixel32[index] = pixel.R;
                    pixel24[pixel24Index] = pixel.R;
                    pixel24Index++;
                    index++;

                    pixel32[index] = pixel.G;
                    pixel24[pixel24Index] = pixel.G;
                    pixel24Index++;
                    index++;

                    pixel32[index] = pixel.B;
                    pixel24[pixel24Index] = pixel.B;
                    pixel24Index++;
                    index++;

                    pixel32[index] = pixel.A;

                    index++;
                }

            }

            return pixel24;
        }
        /// <summary>
        /// 转化 UUID 的原因是DICOM规定，序列实例的标识符必须是一个整数，而不是一个字母数字组合的字符串标识符。
        /// </summary>
        /// <returns></returns>
        public static string ConvertGuidToUuidInteger() {
            // The result is "1.3." followed by at most 39 decimal digits, since 2^128-1 has 39
            // digits, so it stays within the 64 characters DICOM allows for a UID.
            Guid g = Guid.NewGuid();

            byte[] sysGuidBytes = g.ToByteArray();
            // BigInteger reads its array little-endian, and ToByteArray stores the GUID's first
            // three fields little-endian, so this order makes the integer equal the GUID read as a
            // 128-bit number in its printed hex order. The trailing 0x00 keeps the sign bit clear,
            // so the value is never negative.
            byte[] swappedSysGuidBytes = { sysGuidBytes[15], sysGuidBytes[14], sysGuidBytes[13], sysGuidBytes[12], sysGuidBytes[11], sysGuidBytes[10], sysGuidBytes[9], sysGuidBytes[8], sysGuidBytes[6], sysGuidBytes[7], sysGuidBytes[4], sysGuidBytes[5], sysGuidBytes[0], sysGuidBytes[1], sysGuidBytes[2], sysGuidBytes[3], 0x00 };

            // 使用无文化的格式，避免受当前文化影响
            return "1.3." + new System.Numerics.BigInteger(swappedSysGuidBytes).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Uses the same GUID-to-integer conversion as ConvertGuidToUuidInteger but with the prefix
        /// "1.4.", so UIDs from the two methods always differ in their second component.
        /// </summary>
        public static string GenerateSOPInstanceUID()
        {
            Guid g = Guid.NewGuid();
            byte[] sysGuidBytes = g.ToByteArray();
            byte[] swappedSysGuidBytes = { sysGuidBytes[15], sysGuidBytes[14], sysGuidBytes[13], sysGuidBytes[12], sysGuidBytes[11], sysGuidBytes[10], sysGuidBytes[9], sysGuidBytes[8], sysGuidBytes[6], sysGuidBytes[7], sysGuidBytes[4], sysGuidBytes[5], sysGuidBytes[0], sysGuidBytes[1], sysGuidBytes[2], sysGuidBytes[3], 0x00 };
            return "1.4." + new System.Numerics.BigInteger(swappedSysGuidBytes).ToString(System.Globalization.CultureInfo.InvariantCulture);

        }
        #endregion
    }
}
