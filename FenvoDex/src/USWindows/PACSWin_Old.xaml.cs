/*
 * Lists the .dcm files in the WirelessUSG folder under the application base, lets the user tick
 * some of them, and sends them to a PACS server with C-STORE; a separate button checks the
 * connection with a C-ECHO. Both network actions first call ValidatePacsString, which checks the
 * IP and port text boxes, copies the values into fields and saves all four settings under the
 * preference keys that Thiswindow_Loaded reads back. Network work runs on a background task while
 * the window is disabled and a wait window is shown, and UI updates go back through the
 * Dispatcher. Uploaded files are moved into an UploadedDicomFiles subfolder, and the list is then
 * rebuilt with the files that were not sent still ticked.
 */
using SmartUSControls;
using FenvoDex.Model;
using FenvoDex.Properties;
using FenvoDex.USTools.PACS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using USModels;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// PACSWin.xaml 的交互逻辑
    /// </summary>
    public partial class PACSWin_Old : Window
    {
        /// <summary>
        /// Static, so every instance of this window shares one list; RefreshDicomFiles clears and
        /// refills it, and Thiswindow_Loaded binds it to the list box.
        /// </summary>
        public static ObservableCollection<PACSDicomFile> DicomFileList = new ObservableCollection<PACSDicomFile>();
        /// <summary>
        /// Wait window for the ping; CloseLoadingWin closes it.
        /// </summary>
        LoadingWinNoProcess loadingWin;
        /// <summary>
        /// Wait window with a progress text for the upload; CloseUploadWin closes it.
        /// </summary>
        LoadingWinNoProcess uploadingWin;

        private string DicomFolder = "WirelessUSG";
        /// <summary>
        /// ValidatePacsString sets these four fields and the ping reads them; Port stays 4242 until
        /// a validation passes, and the upload reads the text boxes directly.
        /// </summary>
        string IP = "";
        int Port = 4242;
        string SCUAETitle = "";
        string SCPAETitle = "";
        /// <summary>
        /// These strings are the keys the settings are saved under, so changing one makes earlier
        /// saved values unreadable.
        /// </summary>
        const string SCU_AE_Title = "SCS_AE_Title";
        const string SCP_AE_Title = "SCP_AE_Title";
        const string PACS_IP = "PACS_IP";
        const string PACS_Port = "PACS_Port";
        USPreferences preferences = USPreferences.GetInstance();
        public PACSWin_Old()
        {
            InitializeComponent();
            this.Icon = AppInfo.ApplicationIcon;
        }

        private void Button_Close(object sender, RoutedEventArgs e)
        {
            // If the HideWindow resource is missing, sb is null and the button does nothing.
            Storyboard sb = (Storyboard)this.Resources["HideWindow"];
            if (sb != null)
            {
                // The window closes only after the animation finishes, so the hide animation is
                // seen.
                sb.Completed += (b, d) =>
                {
                    this.Close();
                };
                //根据添加的动画和属性修改界面
                sb.Begin(this);
            }
        }
        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async private void Button_Ping(object sender, RoutedEventArgs e)
        {
            // A passing validation also saves the current settings as defaults.
            if (!ValidatePacsString())
            {
                return;
            }
            loadingWin = new LoadingWinNoProcess();
            loadingWin.Show();
            // The window stays disabled until CloseLoadingWin runs, either from an association
            // event or after the task ends.
            this.IsEnabled = false;
            btnPing.IsEnabled = false;
            try
            {
                // The DICOM exchange runs off the UI thread; the association handlers return to it
                // through Dispatcher.Invoke.
                await Task.Factory.StartNew(new Action(() =>
                {
                    //建立DICOM网络客户端对象
                    var dclient = new Dicom.Network.DicomClient();
                    //注册关联接受事件
                    dclient.AssociationAccepted += new EventHandler<Dicom.Network.AssociationAcceptedEventArgs>(Client_AssociationAccepted);
                    //注册关联拒绝事件
                    dclient.AssociationRejected += new EventHandler<Dicom.Network.AssociationRejectedEventArgs>(Client_AssociationRejected);
                    //注册关联释放事件
                    dclient.AssociationReleased += new EventHandler(Client_AssociationReleased);

                    dclient.NegotiateAsyncOps(0, 0);
                    var dicom = new Dicom.DicomDataset();
                    // 1.2.840.10008.1.1 is the DICOM Verification SOP Class UID, the class a
                    // C-ECHO uses.
                    dicom.Add(Dicom.DicomTag.AffectedSOPClassUID, "1.2.840.10008.1.1");
                    dicom.Add(Dicom.DicomTag.CommandField, "48");
                    dicom.Add(Dicom.DicomTag.MessageID, "1");
                    dicom.Add(Dicom.DicomTag.CommandDataSetType, "257");
                    // The loop runs once, so a single echo request is queued.
                    for (var i = 0; i < 1; i++)
                        dclient.AddRequest(new Dicom.Network.DicomCEchoRequest(dicom));
                    // Uses no TLS, sends SCUAETitle as the calling AE title and SCPAETitle as the
                    // called one, and the last argument is the timeout in milliseconds.
                    dclient.Send(IP, Port, false, SCUAETitle, SCPAETitle, 3000);
                }));
            }
            catch (Exception ex)
            {
                CloseLoadingWin();
                MessageBox.Show(Properties.Resources.CannotConnetToServer);
            }
            // Runs after both success and failure, so the wait ends either way.
            CloseLoadingWin();
        }

        /// <summary>
        /// 上传DICOM文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async private void Button_Upload(object sender, RoutedEventArgs e)
        {
            if (!ValidatePacsString())
            {
                return;
            }
            // Validation has already passed, so the port text parses to a number from 1 to 65535
            // and int.Parse does not throw here.
            string ip = PacsIPTextBox.Text;
            int port = int.Parse(PacsPortTextBox.Text);
            string scu = ScuAeTitleTextBox.Text;
            string scp = ScpAeTitleTextBox.Text;
            // Holds only the files whose store call returned without an exception; only these are
            // moved afterwards.
            List<string> FilesForMove = new List<string>();
            uploadingWin = new LoadingWinNoProcess();
            uploadingWin.Show();
            uploadingWin.SetInfoVisible(Visibility.Visible);
            this.IsEnabled = false;
            int SelectedDicomFileCount = 0;
            // Snapshot of the ticked paths; each one is removed once stored, so at the end it
            // holds the files that were not sent, which are ticked again after the refresh.
            List<string> SelectedDicomFiles = DicomFileList.Where(t => t.IsSelected).Select(t => t.FullFilename).ToList();
            SelectedDicomFileCount = SelectedDicomFiles.Count();
            int uploadedIndex = 0;
            // Starts the progress text at "0/N", for example "0/3" when three files are ticked.
            uploadingWin.Text = uploadedIndex.ToString() + "/"+ SelectedDicomFileCount.ToString();
            try
            {
                await Task.Factory.StartNew(new Action(() =>
                {
                    // An exception from any store ends the loop, but the files stored before it
                    // are still moved below.
                    try
                    {
                        foreach (PACSDicomFile dicomFile in DicomFileList)
                        {
                            if (dicomFile.IsSelected)
                            {
                                // A ticked file that no longer exists is skipped; it stays in
                                // SelectedDicomFiles and counts as failed.
                                if (File.Exists(dicomFile.FullFilename))
                                {
                                    CStore.StoreDICOM(Dicom.DicomFile.Open(dicomFile.FullFilename), ip, port, scu, scp);
                                    FilesForMove.Add(dicomFile.FullFilename);
                                    SelectedDicomFiles.Remove(dicomFile.FullFilename);
                                    // The counter is changed on the UI thread, and the final
                                    // message reads the same counter.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        uploadingWin.Text = (++uploadedIndex).ToString() + "/" + SelectedDicomFileCount.ToString();
                                    }));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    // Files are moved only after the whole send loop has finished.
                    foreach (string fullName in FilesForMove)
                    {
                        FileInfo fi = new FileInfo(fullName);
                        // Target is WirelessUSG\UploadedDicomFiles under the application base,
                        // created if it is missing.
                        string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG" + "\\UploadedDicomFiles";
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        if (File.Exists(fullName))
                        {
                            try
                            {
                                string moveTo = path + "\\" + fi.Name;
                                // File.Move throws when the destination exists, so an earlier
                                // upload with the same name is deleted first.
                                if (File.Exists(moveTo))
                                {
                                    File.Delete(moveTo);
                                }
                                File.Move(fullName, moveTo);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }));
                // The refresh builds new, unticked entries, and the moved files drop out because
                // only the top folder is listed; the loop then ticks the files that were not sent.
                this.RefreshDicomFiles();
                foreach(PACSDicomFile file in DicomFileList)
                {
                    if (SelectedDicomFiles.Contains(file.FullFilename))
                    {
                        file.IsSelected = true;
                    }
                }
                CloseUploadWin();
                // For example, with five ticked files and three stored, this shows Success 3 and
                // Failed 2.
                MessageBox.Show(string.Format("{0}：{1}，{2}：{3}", 
                    Properties.Resources.Success, uploadedIndex, Properties.Resources.Failed, SelectedDicomFileCount - uploadedIndex));
            }
            catch(Exception exl)
            {
                // Same cleanup and report as the success path, so the user sees the partial counts
                // even when the task fails.
                this.RefreshDicomFiles();
                foreach (PACSDicomFile file in DicomFileList)
                {
                    if (SelectedDicomFiles.Contains(file.FullFilename))
                    {
                        file.IsSelected = true;
                    }
                }
                CloseUploadWin();
                MessageBox.Show(string.Format("{0}：{1}，{2}：{3}",
                    Properties.Resources.Success, uploadedIndex, Properties.Resources.Failed, SelectedDicomFileCount - uploadedIndex));
            }
        }


        private void PatientNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the button labels, fills the four boxes from saved preferences (empty when none are
        /// saved), then loads and binds the file list.
        /// </summary>
        private void Thiswindow_Loaded(object sender, RoutedEventArgs e)
        {
            btnClose.Content = Properties.Resources.Close;
            btnRefresh.Content = Properties.Resources.Refresh;
            btnUpload.Content = Properties.Resources.UploadDicomFile;
            string sCUAETitle = preferences.GetString(SCU_AE_Title, "");
            ScuAeTitleTextBox.Text = sCUAETitle;
            string sCPAETitle = preferences.GetString(SCP_AE_Title, "");
            ScpAeTitleTextBox.Text = sCPAETitle;
            string pacsIP = preferences.GetString(PACS_IP, "");
            PacsIPTextBox.Text = pacsIP;
            string pacsPort = preferences.GetString(PACS_Port, "");
            PacsPortTextBox.Text = pacsPort;
            RefreshDicomFiles();
            DicomFilesListbox.ItemsSource = DicomFileList;
        }

        /// <summary>
        /// 保存PACS信息作为默认
        /// </summary>
        private void SavePACSInfo()
        {
            // Saves the raw text of all four boxes; it is called only after both the IP and port
            // checks pass.
            string sCUAETitle = ScuAeTitleTextBox.Text;
            preferences.PutString(SCU_AE_Title, sCUAETitle);
            string sCPAETitle = ScpAeTitleTextBox.Text;
            preferences.PutString(SCP_AE_Title, sCPAETitle);
            string pacsIP = PacsIPTextBox.Text;
            preferences.PutString(PACS_IP, pacsIP);
            string pacsPort = PacsPortTextBox.Text;
            preferences.PutString(PACS_Port, pacsPort);
        }

        /// <summary>
        /// 检验PACS字符串信息是否符合规范
        /// </summary>
        /// <returns></returns>
        private bool ValidatePacsString()
        {
            SCUAETitle = ScuAeTitleTextBox.Text;
            SCPAETitle = ScpAeTitleTextBox.Text;
            string pacsIP = PacsIPTextBox.Text;
            Regex regEx = new Regex(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
            bool isMatch = regEx.IsMatch(pacsIP);
            Match M = regEx.Match(pacsIP);
            if (!isMatch)
            {
                // Marks the box red, and a background task sets it back to white about one second
                // later through the Dispatcher.
                PacsIPTextBox.Background = Brushes.Red;
                Task.Factory.StartNew(new Action(() =>
                {
                    Task.Delay(1000);
                    // The Sleep call is what makes the one-second pause.
                    System.Threading.Thread.Sleep(1000);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        PacsIPTextBox.Background = Brushes.White;
                    }));
                }));
                return false;
            }
            string pacsPort = PacsPortTextBox.Text;
            int port = -1;
            // A failed parse leaves port at 0, which the range check then rejects; valid ports are
            // 1 to 65535, so "70000" is refused.
            int.TryParse(pacsPort, out port);
            if (port <= 0 || port >= 65536)
            {
                PacsPortTextBox.Background = Brushes.Red;
                Task.Factory.StartNew(new Action(() =>
                {
                    Task.Delay(1000);
                    System.Threading.Thread.Sleep(1000);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        PacsPortTextBox.Background = Brushes.White;
                    }));
                }));
                return false;
            }
            // The fields change only when both checks pass, so a failed check leaves the previous
            // IP and port in place.
            IP = pacsIP;
            Port = port;

            SavePACSInfo();

            return true;
        }

        /// <summary>
        /// Association events come from the DICOM client, so the handlers use Dispatcher.Invoke to
        /// close the wait window on the UI thread.
        /// </summary>
        private void Client_AssociationReleased(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                CloseLoadingWin();
            }));
        }

        private void Client_AssociationRejected(object sender, Dicom.Network.AssociationRejectedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                CloseLoadingWin();
            }));
        }

        private void Client_AssociationAccepted(object sender, Dicom.Network.AssociationAcceptedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                CloseLoadingWin();
            }));
            // Shows the remote host and port once the server has accepted the association.
            MessageBox.Show("RemoteHost：" + e.Association.RemoteHost + "\r\nRemotePort：" + e.Association.RemotePort.ToString());
        }

        //关闭等待窗体
        private void CloseLoadingWin()
        {
            // Enables the window and the ping button again, and closes the wait window if one was
            // created.
            this.IsEnabled = true;
            btnPing.IsEnabled = true;
            if (loadingWin != null)
            {
                loadingWin.Close();
            }
        }
        //关闭等待窗体
        private void CloseUploadWin()
        {
            // Upload counterpart of CloseLoadingWin; it leaves btnPing as it is.
            this.IsEnabled = true; ;
            if (uploadingWin != null)
            {
                uploadingWin.Close();
            }
        }

        private void Thiswindow_Closed(object sender, EventArgs e)
        {
            // Closes any ping wait window that is still open when this window closes.
            CloseLoadingWin();
        }

        /// <summary>
        /// 刷新DICOM文件
        /// </summary>
        private void RefreshDicomFiles()
        {
            try
            {
                // Clears the list first, so it ends up empty when the folder does not exist or
                // listing fails.
                DicomFileList.Clear();
                string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
                if (!Directory.Exists(path))
                {
                    return;
                }
                DirectoryInfo dir = new DirectoryInfo(path);
                // Lists only the top folder, oldest first by last write time.
                foreach (FileInfo f in dir.GetFiles().OrderBy(u => u.LastWriteTime).ToList())
                {
                    // The extension check ignores case, so "SCAN.DCM" is listed.
                    if (f.Extension.ToLower() != ".dcm")
                    {
                        continue;
                    }
                    // Each refresh makes new, unticked entries.
                    DicomFileList.Add(new PACSDicomFile() { Filename = f.Name, FullFilename = f.FullName, IsSelected = false });
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 刷新列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilding the list clears every tick the user made.
            this.RefreshDicomFiles();
        }
    }
}
