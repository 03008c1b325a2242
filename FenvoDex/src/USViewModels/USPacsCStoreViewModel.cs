/*
 * Lists the .dcm files in the WirelessUSG folder under the application base into the shared
 * USPacsCStore's DicomFileList, narrowed by the store's study date, patient ID, patient name and
 * physician fields, and sends the checked files to the storage server set in USPacsDicom2Setting.
 * The constructor wires the filter, send and select-all commands, registers FileterDicomFiles with
 * the store and asks it to refresh. CStoreFile validates the server address and sends files on a
 * worker thread while a progress window shows a sent/total counter. It then copies each sent file
 * into an UploadedDicomFiles subfolder, rescans, and re-checks the files that were not sent.
 */
using FenvoDex.Model;
using FenvoDex.USCommon;
using FenvoDex.USTools.PACS;
using FenvoDex.USWindows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.TextFormatting;
using Dicom;
using Dicom.Log;
using System.IO;
using Microsoft.Win32;
using System.Security.Policy;
using System.Text.RegularExpressions;

namespace FenvoDex.USViewModels
{
    class USPacsCStoreViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as the instance returned by USPacsCStore.GetInstance(), so the file list, filter
        /// fields and IsAllChecked used here are that same instance's state.
        /// </summary>
        USPacsCStore pacsCStore = USPacsCStore.GetInstance();
        public USPacsCStore PacsCStore
        {
            get
            {
                return pacsCStore;
            }
            set
            {
                if (Equals(pacsCStore, value)) return;
                pacsCStore = value;
                RasiePropertyChanged(() => PacsCStore);

                RasiePropertyChanged("PacsCStore");
            }
        }


        USCommandBase filterCommand;
        public USCommandBase FilterCommand
        {
            get
            {
                return filterCommand;
            }
            set
            {
                if (Equals(filterCommand, value)) return;
                filterCommand = value;
                RasiePropertyChanged(() => FilterCommand);
            }
        }



        USCommandBase cStoreCommand;
        public USCommandBase CStoreCommand
        {
            get
            {
                return cStoreCommand;
            }
            set
            {
                if (Equals(cStoreCommand, value)) return;
                cStoreCommand = value;
                RasiePropertyChanged(() => CStoreCommand);
            }
        }


        USCommandBase selectAllCommand;
        public USCommandBase SelectAllCommand
        {
            get
            {
                return selectAllCommand;
            }
            set
            {
                if (Equals(selectAllCommand, value)) return;
                selectAllCommand = value;
                RasiePropertyChanged(() => SelectAllCommand);
            }
        }

        /// <summary>
        /// dicom2 supplies the storage server's IP, port, AET and the IsDel choice; dicom1 supplies
        /// the AET this application calls from.
        /// </summary>
        USPacsDicom2Setting dicom2 = USPacsDicom2Setting.GetInstance();
        USPacsDicom1Setting dicom1 = USPacsDicom1Setting.GetInstance();

        public USPacsCStoreViewModel()
        {
            FilterCommand = new USCommandBase();
            FilterCommand.DoExecute = Filter;
            FilterCommand.DoCanExecute = o => { return true; };

            CStoreCommand = new USCommandBase();
            CStoreCommand.DoExecute = CStoreFile;
            CStoreCommand.DoCanExecute = o => { return true; };

            SelectAllCommand = new USCommandBase();
            SelectAllCommand.DoExecute = SelectAll;
            SelectAllCommand.DoCanExecute = o => { return true; };

            // Hands the folder scan to the store before asking it to refresh, so the store has the
            // filter to work with from the first refresh.
            PacsCStore.RegisterFilter(FileterDicomFiles);
            PacsCStore.RefreshDicomFiles();
        }

        /// <summary>
        /// Copies the select-all check box state onto every listed file; any IsAllChecked value
        /// other than true clears every item.
        /// </summary>
        private void SelectAll(object obj)
        {
            if (PacsCStore.IsAllChecked == true)
            {
                foreach (var item in PacsCStore.DicomFileList)
                {
                    item.IsSelected = true;
                }
            }
            else
            {
                foreach (var item in PacsCStore.DicomFileList)
                {
                    item.IsSelected = false;
                }
            }
        }


        /// <summary>
        /// Kept as a field so CloseUploadWin can close the same progress window from both the
        /// normal and the exception path of CStoreFile.
        /// </summary>
        USWindows.LoadingWinNoProcess uploadingWin;
        /// <summary>
        /// Runs when the send command fires. The per-file loop and the copy step run off the UI
        /// thread; the rescan, re-check and result message run after the await. The counter and
        /// SelectedDicomFiles tell the user how many were sent and which remain.
        /// </summary>
        private async void CStoreFile(object obj)
        {
            // An invalid IP or port returns without any message and without opening the progress
            // window.
            if (!ValidateCStorePacsString())
            {
                return;
            }

            string ip = dicom2.StoreServerIP;
            // Parsing cannot fail here because ValidateCStorePacsString has just accepted the same
            // string as an integer from 1 to 65535.
            int port = int.Parse(dicom2.StorePort);
            string scu = dicom1.ThisAET;
            string scp = dicom2.StoreAET;
            List<string> FilesForMove = new List<string>();

            uploadingWin = new LoadingWinNoProcess();
            uploadingWin.Show();
            uploadingWin.SetInfoVisible(Visibility.Visible);

            int SelectedDicomFileCount = 0;
            // Snapshot of the checked paths; each path is removed as soon as its send returns, so
            // afterwards it holds exactly the files not sent, used to restore their check marks
            // after the rescan.
            List<String> SelectedDicomFiles = PacsCStore.DicomFileList.Where(t => t.IsSelected).Select(t => t.FullFilename).ToList();
            SelectedDicomFileCount = SelectedDicomFiles.Count();
            int uploadedIndex = 0;
            uploadingWin.Text = uploadedIndex.ToString() + "/" + SelectedDicomFileCount.ToString();
            try
            {

                await Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // A checked file that no longer exists on disk is skipped and counted as
                        // failed. An exception from StoreDICOM ends the whole loop, so later files
                        // are not tried, but the inner catch lets the copy step still run for
                        // files already sent.
                        foreach (var files in PacsCStore.DicomFileList)
                        {
                            if (files.IsSelected && File.Exists(files.FullFilename))
                            {
                                CStore.StoreDICOM(DicomFile.Open(files.FullFilename), ip, port, scu, scp);
                                FilesForMove.Add(files.FullFilename);
                                SelectedDicomFiles.Remove(files.FullFilename);

                                uploadedIndex++;
                                // The counter text is set on the UI thread because the progress
                                // window belongs to it; with 3 files checked, it reads 0/3, then
                                // 1/3, 2/3, 3/3.
                                USUIExecutor.OnUIThread(() =>
                                {
                                    uploadingWin.Text = uploadedIndex.ToString() + "/" + SelectedDicomFileCount.ToString();
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    // Uploaded files are only deleted from the source folder when IsDel is set; a
                    // file of the same name already in UploadedDicomFiles is replaced by a copy of
                    // the uploaded file.
                    foreach (string file in FilesForMove)
                    {
                        FileInfo info = new FileInfo(file);
                        // The target is a subfolder of WirelessUSG; the rescan reads only the top
                        // level of WirelessUSG, so copies placed here never show up in the list.
                        string uploadedFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG\\UploadedDicomFiles";
                        if (!Directory.Exists(uploadedFolder))
                        {
                            Directory.CreateDirectory(uploadedFolder);
                        }
                        // A copy or delete failure for one file is swallowed and the loop moves on
                        // to the next file.
                        if (File.Exists(file))
                        {
                            try
                            {
                                string dest = uploadedFolder + "\\" + info.Name;
                                if (File.Exists(dest))
                                {
                                    File.Delete(dest);
                                }
                                File.Copy(file, dest);
                                if(USPacsDicom2Setting.GetInstance().IsDel == true)
                                {
                                    File.Delete(file);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                });

                // The rescan rebuilds the list with every item unchecked, so the loop below
                // re-checks the unsent paths and a retry only needs another press of the send
                // button.
                FileterDicomFiles();

                foreach (PACSDicomFile file in PacsCStore.DicomFileList)
                {
                    if (SelectedDicomFiles.Contains(file.FullFilename))
                    {
                        file.IsSelected = true;
                    }
                }
                
                CloseUploadWin();

                // Failed is checked minus sent; with 5 checked and 3 sent, it shows 3 successes
                // and 2 failures, including any checked files that were missing on disk.
                MessageBox.Show(string.Format("{0}：{1}，{2}：{3}", Properties.Resources.Success, uploadedIndex, Properties.Resources.Failed, SelectedDicomFileCount - uploadedIndex));

            }
            catch (Exception ex)
            {
                // Reached when something outside the inner try blocks throws, for example creating
                // the UploadedDicomFiles folder; recovery and the result message mirror the normal
                // path.
                FileterDicomFiles();

                foreach (PACSDicomFile file in PacsCStore.DicomFileList)
                {
                    if(SelectedDicomFiles.Contains(file.FullFilename))
                    {
                        file.IsSelected = true;
                    }
                }
                CloseUploadWin();
                MessageBox.Show(string.Format("{0}：{1}，{2}：{3}", Properties.Resources.Success, uploadedIndex, Properties.Resources.Failed, SelectedDicomFileCount - uploadedIndex));
            }
        }


        private void CloseUploadWin()
        {
            if (uploadingWin != null)
            {
                uploadingWin.Close();
            }
        }

        bool ValidateCStorePacsString()
        {
            string ip = dicom2.StoreServerIP;
            Regex regexIP = new Regex(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
            bool IsIP = regexIP.IsMatch(ip);
            Match match = regexIP.Match(ip);
            if(IsIP == false)
            {
                return false;
            }

            string portStr = dicom2.StorePort;
            int port = -1;
            int.TryParse(portStr, out port);
            if (port <= 0 || port >= 65536)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Re-runs the folder scan with the filter values currently held by the store.
        /// </summary>
        private void Filter(object obj)
        {
            FileterDicomFiles();
        }


        /// <summary>
        /// Rebuilds DicomFileList from scratch. The list is cleared first, so a missing folder or
        /// an exception leaves it empty or partly filled.
        /// </summary>
        private void FileterDicomFiles()
        {
            try
            {
                
                PacsCStore.DicomFileList.Clear();
                List<PACSDicomFile> listALL = new List<PACSDicomFile>();
                string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
                if (!Directory.Exists(path))
                {
                    return;
                }

                DirectoryInfo directoryInfo = new DirectoryInfo(path);

                
                // Files are taken oldest write time first, and only those whose extension is .dcm
                // in any letter case are kept.
                foreach (FileInfo info in directoryInfo.GetFiles().OrderBy(u => u.LastWriteTime).ToList())
                {
                    if (info.Extension.ToLower() != ".dcm")
                    {
                        continue;
                    }

                    listALL.Add(new PACSDicomFile()
                    {
                        Filename = info.Name,
                        FullFilename = info.FullName,
                        IsSelected = false
                    });
                }

                // Each filter splits the file name on '_' and needs field 0, 1, 2 or 3 to contain
                // the text; blank filters are skipped and the rest combine, so all given filters
                // must match. Contains is a case-sensitive substring test, and the last field
                // keeps the extension: in "X_1234_Y_Z.dcm" PatientID "23" matches field "1234" and
                // Physician "Z" matches "Z.dcm".
                if (!String.IsNullOrWhiteSpace(PacsCStore.StudyDate))
                {
                    listALL = listALL.Where(file => {
                        string[] collection = file.Filename.Split('_');
                        if(collection.Length >= 1 && collection[0].Contains(pacsCStore.StudyDate))
                        {
                            return true;
                        }
                        return false;
                    }).ToList();
                }
                if (!String.IsNullOrWhiteSpace(PacsCStore.PatientID))
                {
                    listALL = listALL.Where(file => {
                        string[] collection = file.Filename.Split('_');
                        if (collection.Length >= 2 && collection[1].Contains(pacsCStore.PatientID))
                        {
                            return true;
                        }
                        return false;
                    }
                    ).ToList();
                }

                if (!String.IsNullOrWhiteSpace(PacsCStore.PatientName))
                {
                    listALL = listALL.Where(file => {
                        string[] collection = file.Filename.Split('_');
                        if (collection.Length >= 3 && collection[2].Contains(pacsCStore.PatientName))
                        {
                            return true;
                        }
                        return false;
                    }).ToList();
                }
                if (!String.IsNullOrWhiteSpace(PacsCStore.Physician))
                {
                    listALL = listALL.Where(file => {
                        string[] collection = file.Filename.Split('_');
                        if (collection.Length >= 4 && collection[3].Contains(pacsCStore.Physician))
                        {
                            return true;
                        }
                        return false;
                    }).ToList();
                }

                // Items go into the shared list only after every filter has run.
                foreach (PACSDicomFile info in listALL)
                {
                    PacsCStore.DicomFileList.Add(info);
                }
            }
            catch(Exception ex)
            {

            }
        }


        
    }
}
