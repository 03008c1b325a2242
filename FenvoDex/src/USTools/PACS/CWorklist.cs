using Dicom;
using Dicom.Network;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace FenvoDex.USTools.PACS
{
    /// <summary>
    /// Modality Worklist query (C-FIND, 1.2.840.10008.5.1.4.31) for the ultrasound exams scheduled
    /// on a worklist server.
    /// </summary>
    public class CWorklist
    {
        /// <summary>
        /// Asks the server for the scheduled US procedure steps between the two dates (either may be
        /// empty for an open range) that match the patient ID, patient name and performing physician
        /// (empty = any), and returns one data set per match.
        /// </summary>
        public static async Task<List<DicomDataset>> GetWorlistItems(string ip, int port, string callingAE, string calledAE,
            string dateFrom, string dateTo, string patID, string patName, string physician)
        {
            List<DicomDataset> items = new List<DicomDataset>();

            DicomCFindRequest request = new DicomCFindRequest(DicomQueryRetrieveLevel.Worklist);
            request.Dataset.Add(DicomTag.SpecificCharacterSet, "GB18030");
            request.Dataset.Add(DicomTag.AccessionNumber, "");
            request.Dataset.Add(DicomTag.PatientName, patName ?? "");
            request.Dataset.Add(DicomTag.PatientID, patID ?? "");
            request.Dataset.Add(DicomTag.PatientBirthDate, "");
            request.Dataset.Add(DicomTag.PatientSex, "");
            request.Dataset.Add(DicomTag.MedicalAlerts, "");
            request.Dataset.Add(DicomTag.Allergies, "");
            request.Dataset.Add(DicomTag.RequestingPhysician, "");
            request.Dataset.Add(DicomTag.StudyInstanceUID, "");

            string from = ToDicomDate(dateFrom), to = ToDicomDate(dateTo);
            DicomDataset step = new DicomDataset();
            step.Add(DicomTag.Modality, "US");
            step.Add(DicomTag.ScheduledProcedureStepStartDate, from == "" && to == "" ? "" : from + "-" + to);
            step.Add(DicomTag.ScheduledProcedureStepStartTime, "");
            step.Add(DicomTag.ScheduledPerformingPhysicianName, physician ?? "");
            step.Add(DicomTag.ScheduledProcedureStepDescription, "");
            step.Add(DicomTag.ScheduledProcedureStepID, "");
            step.Add(DicomTag.ScheduledStationName, "");
            request.Dataset.Add(DicomTag.ScheduledProcedureStepSequence, step);

            request.OnResponseReceived = (rq, rsp) =>
            {
                if (rsp.Status.State == DicomState.Pending && rsp.HasDataset)
                {
                    items.Add(rsp.Dataset);
                }
            };

            DicomClient client = new DicomClient();
            client.AddRequest(request);
            await client.SendAsync(ip, port, false, callingAE, calledAE);
            return items;
        }

        /// <summary>"2024-01-05" or "2024/1/5" becomes "20240105"; a value already in DICOM form stays as it is.</summary>
        private static string ToDicomDate(string date)
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                return "";
            }
            if (DateTime.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed))
            {
                return parsed.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }
            return date.Trim();
        }
    }
}
