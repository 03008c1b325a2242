/*
 * Lets the user test the configured PACS connections by sending a DICOM C-ECHO to the store server
 * or the worklist server. The view model exposes three singleton settings objects: Dicom1 supplies
 * this station's AE title, Dicom2 supplies the store server's address, port and AE title, and
 * WorklistSetting supplies the worklist server's. Each ping command first validates the address
 * and port and returns silently if they are invalid. It then shows a loading window and runs the
 * echo on a background task. Association events close that window and, on acceptance, report the
 * remote endpoint. A failure shows a "cannot connect" message.
 */
using Dicom;
using Dicom.Log;
using Dicom.Network;
using FenvoDex.Model;
using FenvoDex.Properties;
using FenvoDex.USCommon;
using FenvoDex.USWindows;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace FenvoDex.USViewModels
{
    class USPacsDicomSettingViewModel:ViewModelBase
    {
        #region 成员域
        /// <summary>
        /// The fields start as the shared GetInstance objects, so edits made through this view
        /// model change the same settings instances that the other code obtains from GetInstance.
        /// </summary>
        USPacsDicom1Setting dicom1 = USPacsDicom1Setting.GetInstance();

        USPacsDicom2Setting dicom2 = USPacsDicom2Setting.GetInstance();
        private USPacsWorklistSetting worklistSetting=USPacsWorklistSetting.GetInstance();


        #endregion

        #region 属性

        ///<summary>
        /// DICOM本机参数
        ///</summary>
        public USPacsDicom1Setting Dicom1
        {
            get
            {
                return dicom1;

            }
            // Change notification is raised only when a different object is assigned; assigning an
            // equal value does nothing.
            set
            {
                if (Object.Equals(this.dicom1, value))
                {
                    return;
                }
                this.dicom1 = value;
                this.RasiePropertyChanged("Dicom1");
            }
        }
        /// <summary>
        /// DICOM远端参数
        /// </summary>
        public USPacsDicom2Setting Dicom2
        {
            get
            {
                return dicom2;

            }
            set
            {
                if (Object.Equals(this.dicom2, value))
                {
                    return;
                }
                this.dicom2 = value;
                this.RasiePropertyChanged("Dicom2");
            }
        }
        /// <summary>
        /// Worklist服务器参数
        /// </summary>
        public USPacsWorklistSetting WorklistSetting
        {
            get
            {
                return worklistSetting;

            }
            set
            {
                if (Object.Equals(this.worklistSetting, value))
                {
                    return;
                }
                this.worklistSetting = value;
                this.RasiePropertyChanged("WorklistSetting");
            }
        }
        #endregion

        #region 事件

        /// <summary>
        /// Set once in the constructor; the setter's notification lets a binding pick the command
        /// up.
        /// </summary>
        USCommandBase storePingCommand;
        public USCommandBase StorePingCommand
        {
            get
            {
                return storePingCommand;
            }
            set
            {
                if(Object.Equals(storePingCommand, value))
                {
                    return;
                }
                storePingCommand = value;
                this.RasiePropertyChanged("StorePingCommand");
            }
        }
        USCommandBase worklistPingCommand;
        public USCommandBase WorklistPingCommand
        {
            get
            {
                return worklistPingCommand;
            }
            set
            {
                if(Object.Equals(worklistPingCommand, value))
                {
                    return;
                }
                worklistPingCommand = value;
                this.RasiePropertyChanged("WorklistPingCommand");
            }
        }

        /// <summary>
        /// Shared by both pings and the association handlers; each ping replaces it with a new
        /// window, so closing always targets the most recently shown one.
        /// </summary>
        private USWindows.LoadingWinNoProcess loadingWin;
        #endregion

        #region 构造
        /// <summary>
        /// Each command is wired to its ping method and reports itself as always executable, so the
        /// buttons stay enabled even while a ping is running.
        /// </summary>
        public USPacsDicomSettingViewModel()
        {
            {
                USCommandBase command = new USCommandBase();
                command.DoExecute = CStorePing;
                command.DoCanExecute = (o) => { return true; };
                StorePingCommand = command;
            }
            {
                USCommandBase command = new USCommandBase();
                command.DoExecute = WorklistPing;
                command.DoCanExecute = (o) => { return true; };
                WorklistPingCommand = command;
            }
        }
        #endregion
        #region execute
        /// <summary>
        /// Invalid input ends the command before any window is shown, with no message. A valid
        /// input leads to exactly one echo request being sent to Dicom2's store server.
        /// </summary>
        private async void CStorePing(object o)
        {
            if (!this.ValidateCStorePacsString())
            {
                return;
            }
            this.loadingWin = new LoadingWinNoProcess();
            loadingWin.Show();
            try
            {
                // The echo runs on a background task, as the worklist ping's does, so the waiting
                // window is drawn; an exception from Send reaches the catch below through the await.
                await Task.Factory.StartNew(() =>
                {
                    string ip = Dicom2.StoreServerIP;
                    // Cannot throw here for validated input, since ValidateCStorePacsString
                    // already required a number between 1 and 65535.
                    int port = int.Parse(Dicom2.StorePort);
                    // This handler takes both AE titles from the settings: Dicom1.ThisAET and
                    // Dicom2.StoreAET.
                    string calledAE = Dicom1.ThisAET;
                    string callingAE = Dicom2.StoreAET;
                    DicomClient verify = new DicomClient();

                    verify.AssociationAccepted += Client_AssociationAccepted;
                    verify.AssociationRejected += Client_AssociationRejected;
                    verify.AssociationReleased += Client_AssociationReleased;

                    // Zero for both invoked and performed operation counts; the echo is a single
                    // request, so only one operation is ever outstanding.
                    verify.NegotiateAsyncOps(0, 0);
                    var dcm = new DicomDataset();
                    dcm.Add(DicomTag.AffectedSOPClassUID, "1.2.840.10008.1.1");
                    dcm.Add(DicomTag.CommandField, "48");
                    dcm.Add(DicomTag.MessageID, "1");
                    dcm.Add(DicomTag.CommandDataSetType, "257");

                    for (int i = 0; i < 1; i++)
                    {
                        verify.AddRequest(new DicomCEchoRequest(dcm));
                    }
                    // The third argument false means no TLS, and 1000 is the timeout in
                    // milliseconds passed to the client.
                    verify.Send(ip, port, false, calledAE, callingAE, 1000);
                });
            }
            catch (Exception)
            {
                this.CloseLoadingWin();

                MessageBox.Show(Application.Current.MainWindow, Resources.CannotConnetToServer);
            }


            // Runs after success or failure, so the window is closed even when no association
            // event fired; it may already have been closed by a handler.
            CloseLoadingWin();

        }
        /// <summary>
        /// Mirrors CStorePing but reads the worklist server's address, port and AE title. The
        /// settings are read before the task starts, on the calling thread.
        /// </summary>
        private async void WorklistPing(object o)
        {
            if (!this.ValidateWorklistPacsString())
            {
                return;
            }
            this.loadingWin = new LoadingWinNoProcess();
            loadingWin.Show();
            try
            {

                string ip = WorklistSetting.WorklistServerIP;
                int port = int.Parse(WorklistSetting.Port);
                string scuAet = Dicom1.ThisAET;
                string calledAet = WorklistSetting.WorklistAET;

                // The echo runs on the background task, so a failure reaches the catch below
                // through the await; the association events go to the UI thread themselves.
                await Task.Factory.StartNew(() =>
                {
                    {
                        DicomClient verify = new DicomClient();
                        verify.AssociationAccepted += Client_AssociationAccepted;
                        verify.AssociationRejected += Client_AssociationRejected;
                        verify.AssociationReleased += Client_AssociationReleased;

                        verify.NegotiateAsyncOps(0, 0);
                        var dcm = new DicomDataset();
                        dcm.Add(DicomTag.AffectedSOPClassUID, "1.2.840.10008.1.1");
                        dcm.Add(DicomTag.CommandField, "48");
                        dcm.Add(DicomTag.MessageID, "1");
                        dcm.Add(DicomTag.CommandDataSetType, "257");

                        for (int i = 0; i < 1; i++)
                        {
                            verify.AddRequest(new DicomCEchoRequest(dcm));
                        }

                        // Here the AE titles come from Dicom1.ThisAET and
                        // WorklistSetting.WorklistAET.
                        verify.Send(ip, port, false, scuAet, calledAet, 1000);
                    }

                });
            }
            catch (Exception)
            {
                this.CloseLoadingWin();
                MessageBox.Show(Application.Current.MainWindow, Resources.CannotConnetToServer);
            }


            CloseLoadingWin();
        }
        /// <summary>
        /// Released, rejected and accepted all close the loading window. The window is a WPF
        /// object, so it is closed by marshaling to the UI thread instead of being touched from the
        /// client's thread.
        /// </summary>
        private void Client_AssociationReleased(object sender, EventArgs e)
        {
            DicomClient verify = (DicomClient)sender;
            USUIExecutor.OnUIThread(new Action(this.CloseLoadingWin));
            
        }
        private void Client_AssociationRejected(object sender, AssociationRejectedEventArgs e)
        {
            USUIExecutor.OnUIThread(new Action(this.CloseLoadingWin));

           
        }
        private void Client_AssociationAccepted(object sender, AssociationAcceptedEventArgs e)
        {
            USUIExecutor.OnUIThread(new Action(this.CloseLoadingWin));
            USUIExecutor.OnUIThread(() =>
             {
                 string msg = "RemoteHost：" + e.Association.RemoteHost + "\r\n" + "RemotePort：" + e.Association.RemotePort;
                 MessageBox.Show(Application.Current.MainWindow,msg);
             });
        }
        /// <summary>
        /// Tolerates being called before any ping has created a window.
        /// </summary>
        private void CloseLoadingWin()
        {
            if (this.loadingWin!= null )
            {
                this.loadingWin.Close();
                
            }
        }
        #endregion
        #region Validate
        private bool ValidateCStorePacsString()
        {
            string serverIP = Dicom2.StoreServerIP;
            Regex reg = new Regex(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
            bool matched = reg.IsMatch(serverIP);
            var v = reg.Match(serverIP);
            if (!matched)
            {
                return false;
            }


            string portString = Dicom2.StorePort;
            int port = -1;
            // TryParse leaves 0 on non-numeric input, so "abc" becomes 0 and is rejected by the
            // range check, as is an empty string.
            int.TryParse(portString, out port);
            // Valid ports are 1 to 65535: "104" passes, while "0" and "65536" fail.
            if (port <= 0 || port >= 65536)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same rules as ValidateCStorePacsString, applied to WorklistServerIP and Port; it is
        /// called by WorklistPing before any window is shown.
        /// </summary>
        private bool ValidateWorklistPacsString()
        {
            string ip = WorklistSetting.WorklistServerIP;
            Regex reg = new Regex(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
            bool matched = reg.IsMatch(ip);
            var v = reg.Match(ip);
            if (!matched)
            {
                return false;
            }
            string port  = WorklistSetting.Port;
            int p = -1;
            int.TryParse(port, out p);
            if (p <= 0 || p >= 65536)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
