/*
 * Sends one DicomFile to a storage server over a single association that carries an echo request
 * followed by the store request. The address, port and both AE titles are static fields shared
 * with CStore, which sets them before each call.
 */
using Dicom.Network;
using System;
using Dicom;
using Dicom.Imaging;
using Dicom.Imaging.Codec;
using Dicom.IO.Reader;
using System.Net.Sockets;

namespace FenvoDex.USTools.PACS
{
    internal class CStoreSCU
    {
		/// <summary>
		/// These defaults hold until CStore.SaveDICOM or StoreDICOM overwrites the fields.
		/// </summary>
		public static string ip = "127.0.0.1";

		public static int port = 11113;

		public static string scp = "STORESCP";

		public static string scu = "";
	
		public static void CStore(DicomFile dicomfile)
		{
			try
			{


				// Library exceptions are printed to the console in yellow, and the previous colour
				// is restored afterwards.
				DicomException.OnException += delegate (object sender, DicomExceptionEventArgs ea)
				{
					ConsoleColor foregroundColor = Console.ForegroundColor;
					Console.ForegroundColor = ConsoleColor.Yellow;
					Console.WriteLine(ea.Exception);
					Console.ForegroundColor = foregroundColor;
				};
				DicomClient dicomClient = new DicomClient();
				dicomClient.NegotiateAsyncOps(0, 0);
				DicomDataset rqdataset = new DicomDataset();
				rqdataset.Add(DicomTag.AffectedSOPClassUID, "1.2.840.10008.1.1");
				rqdataset.Add(DicomTag.CommandField, "48");
				rqdataset.Add(DicomTag.MessageID, "1");
				rqdataset.Add(DicomTag.CommandDataSetType, "257");
				// The loop runs once, so exactly one echo request goes ahead of the store request.
				for (int j = 0; j < 1; j++)
				{
					dicomClient.AddRequest(new DicomCEchoRequest(rqdataset));
				}

				DicomCStoreRequest request;

				request = new DicomCStoreRequest(dicomfile);

				dicomClient.AddRequest(request);
				dicomClient.AssociationAccepted += delegate (object association, AssociationAcceptedEventArgs w)
				{
				};
				dicomClient.AssociationRejected += delegate (object q, AssociationRejectedEventArgs b)
				{
				};
				dicomClient.AssociationReleased += delegate (object q, EventArgs b)
				{
				};
				// false turns TLS off; scu is the calling AE title and scp the called one.
				dicomClient.Send(ip, port, false, scu, scp);
				foreach (DicomPresentationContext pc in dicomClient.AdditionalPresentationContexts)
				{
					Console.WriteLine("PresentationContext: " + pc.AbstractSyntax + " Result: " + pc.Result);
				}
			}
			catch (SocketException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw e;
			}

		}
	}
}
