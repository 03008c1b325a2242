/*
 * Queries a DICOM modality worklist server named in USPacsWorklistSetting, turns each returned
 * dataset into a PACSWorklistItem made of title/content pairs in the shared USPacsWorklistQuery
 * list, and on Select copies the chosen item's values into the Patient and USExamination
 * singletons. The constructor wires the two commands and reselects the first listed item already
 * marked IsSelected. Search clears the list before checking the settings, so bad settings leave
 * the list empty.
 */
using Dicom;
using FenvoDex.Model;
using FenvoDex.USCommon;
using FenvoDex.USTools.PACS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FenvoDex.USViewModels
{
    class USPacsWoklistQueryViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as the instance from USPacsWorklistQuery.GetInstance(), so the list and filter
        /// values shown here are that instance's state.
        /// </summary>
        USPacsWorklistQuery pacsWorklistQuery = USPacsWorklistQuery.GetInstance();

        public USPacsWoklistQueryViewModel()
        {
            SearchCommand = new USCommandBase();
            // A bool passed as the command parameter decides whether searching is allowed; any
            // other parameter, including null, allows it.
            SearchCommand.DoCanExecute = o => 
            {
                if(o is bool)
                {
                    return (bool)o;
                }
                return true;
            };
            SearchCommand.DoExecute = Search;
            SelectCommand = new USCommandBase();
            SelectCommand.DoCanExecute = o => { return true; };
            SelectCommand.DoExecute = Select;

            // Items built by Search start unchecked, so this only picks up an item whose
            // IsSelected was set to true after it was listed.
            if (PacsWorklistQuery != null)
            {
                foreach (PACSWorklistItem item in PacsWorklistQuery.WorklistItemList)
                {
                    if (item.IsSelected == true)
                    {
                        SelectedWorklistItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the selected worklist item into the patient and examination data; with no
        /// selection nothing changes.
        /// </summary>
        private void Select(object obj)
        {
            if(SelectedWorklistItem != null)
            {
                Patient.GetInstance().Name = SelectedWorklistItem.PatientName.Content;
                Patient.GetInstance().UserId = SelectedWorklistItem.PatientID.Content;

                // Sex is mapped to the localized Male or Female text for "M"/"F" and their Chinese
                // equivalents, compared case-insensitively for the Latin letters; any other value,
                // including empty, is stored unchanged.
                // A tag the server left out keeps the item's Content null, so it is read as empty.
                string sex = SelectedWorklistItem.Sex.Content ?? "";
                if (sex.ToUpper() == "M" || sex.ToUpper() == "男")
                {
                    Patient.GetInstance().Gender = Properties.Resources.Male;
                }
                else if (sex.ToUpper() == "F" || sex.ToUpper() == "女")
                {
                    Patient.GetInstance().Gender = Properties.Resources.Female;
                }
                else
                {
                    Patient.GetInstance().Gender = sex;
                }

                // A DICOM date of exactly eight characters, YYYYMMDD, is rewritten as YYYY-MM-DD;
                // any other length is stored as it came.
                string birthday = SelectedWorklistItem.BirthDate.Content;
                if (SelectedWorklistItem.BirthDate != null && SelectedWorklistItem.BirthDate.Content != null && SelectedWorklistItem.BirthDate.Content.Length == 8)
                {
                    string birthdayTmp = SelectedWorklistItem.BirthDate.Content;
                    birthday = birthdayTmp.Substring(0, 4) + "-" + birthdayTmp.Substring(4, 2) + "-" + birthdayTmp.Substring(6, 2);
                }
                Patient.GetInstance().Birthday = birthday;

                try
                {
                    // Age is whole days since the birth date divided by 365 and truncated, so 3700
                    // days gives 10; if the birthday does not parse, Age keeps its previous value.
                    if (DateTime.TryParse(Patient.GetInstance().Birthday, out DateTime birthdate))
                    {
                        int age = (int)((DateTime.Now - birthdate).TotalDays / 365);
                        Patient.GetInstance().Age = age.ToString();
                    }
                }
                catch (Exception)
                {

                }
                

                // The physician is copied from PerformingPhysician unconditionally; accession
                // number, body part and modality are copied only when the item has them, otherwise
                // the singleton keeps its earlier value.
                USExamination _ExaminationModel = USExamination.GetInstance();
                _ExaminationModel.diagDoc = SelectedWorklistItem.PerformingPhysician.Content;
                if (SelectedWorklistItem.AccessNumber != null)
                {
                    _ExaminationModel.examinationID = SelectedWorklistItem.AccessNumber.Content;
                }
                if(SelectedWorklistItem.BodyPartExamed != null)
                {
                    _ExaminationModel.ExamBodyPart = SelectedWorklistItem.BodyPartExamed.Content;
                }
                if (SelectedWorklistItem.Modality != null)
                {
                    _ExaminationModel.ExamModality = SelectedWorklistItem.Modality.Content;
                }
                if (SelectedWorklistItem.StudyInstanceUID != null)
                {
                    // Copied so that later work on this patient can refer to the study the
                    // worklist scheduled.
                    Patient.GetInstance().StudyInstanceUID = SelectedWorklistItem.StudyInstanceUID.Content;
                }
            }
            
        }

        /// <summary>
        /// The worklist row bound as selected in the view; Select reads from it.
        /// </summary>
        PACSWorklistItem selectedWorklistItem;
        public PACSWorklistItem SelectedWorklistItem
        {
            get
            {
                return selectedWorklistItem;
            }
            set
            {
                if (Equals(selectedWorklistItem, value)) return;
                selectedWorklistItem = value;
                RasiePropertyChanged(() => SelectedWorklistItem);
            }
        }


        /// <summary>
        /// Holds the first dataset of the most recent search that returned results.
        /// </summary>
        DicomDataset worklistitem;
        /// <summary>
        /// Runs the worklist query and fills the shared list. Any exception, such as a non-numeric
        /// port or a failed network call, is shown in a message box, and the list may be left
        /// partly filled.
        /// </summary>
        private async void Search(object obj)
        {
            try
            {
                string ip = USPacsWorklistSetting.GetInstance().WorklistServerIP;
                // A port that is not a number throws here and ends the search through the outer
                // catch.
                int port = int.Parse(USPacsWorklistSetting.GetInstance().Port);
                string app1Name = USPacsDicom1Setting.GetInstance().ThisAET;
                string serverAppName = USPacsWorklistSetting.GetInstance().WorklistAET;

                // Cleared before the settings are checked, so an early return still leaves an
                // empty list.
                PacsWorklistQuery.WorklistItemList.Clear();

                // Blank IP or AET values, or a port outside 0 to 65535, end the search without any
                // message.
                if (string.IsNullOrWhiteSpace(ip) || string.IsNullOrWhiteSpace(app1Name) || string.IsNullOrWhiteSpace(serverAppName) || port > 65535 || port < 0)
                {
                    return;
                }

                // Sends the scheduled date range and the patient ID, name and physician filters;
                // awaiting keeps the UI thread free while the server answers.
                List<DicomDataset> list = await CWorklist.GetWorlistItems(ip, port, app1Name, serverAppName,
                    PacsWorklistQuery.DateScheduledFrom, PacsWorklistQuery.DateScheduledTo,
                    PacsWorklistQuery.PatientID, PacsWorklistQuery.PatientName, PacsWorklistQuery.Physician);

                // An empty answer shows a message box and leaves the list empty.
                if (list.Count == 0)
                {
                    MessageBox.Show("获取到的worklistItem 数量为0！");
                    return;
                }

                if (list == null)
                {
                    return;
                }

                worklistitem = list.First();
                int count = 0;
                foreach (DicomDataset item in list)
                {
                    count++;

                    string patientName = "";

                    if (item != null)
                    {
                        patientName = patientName ?? "";
                        // Each dataset becomes one display item by walking its top-level elements
                        // and mapping known tags to named fields; unknown tags are read and
                        // discarded.
                        PACSWorklistItem displayItem = new PACSWorklistItem();
                        foreach (DicomItem dicomItem in item)
                        {
                            // Each element is read in its own try, so an element that fails leaves
                            // only its own field unset and the rest of the dataset is still
                            // mapped.
                            try
                            {
                                // Only the first item of the scheduled procedure step sequence is
                                // read; an empty sequence makes First throw, which the per-element
                                // catch swallows, leaving all step fields unset.
                                if (dicomItem.Tag == DicomTag.ScheduledProcedureStepSequence)
                                {
                                    dicomItem.GetType();
                                    DicomSequence sequence = (DicomSequence)dicomItem;
                                    var first = sequence.Items.First();
                                    foreach (DicomItem subitem in first)
                                    {
                                        // Get with string.Empty as default yields empty text
                                        // rather than an exception when the value is missing.
                                        string st = first?.Get<string>(subitem.Tag, string.Empty);
                                        if (subitem.Tag == DicomTag.Modality)
                                        {
                                            displayItem.Modality = new USDicomItemDisplay()
                                            {
                                                Title = "Modality",
                                                Content = st
                                            };
                                        }
                                        else if (subitem.Tag == DicomTag.ScheduledPerformingPhysicianName)
                                        {
                                            displayItem.PerformingPhysician = new USDicomItemDisplay()
                                            {
                                                Title = "PerformingPhysician",
                                                Content = st
                                            };
                                        }
                                        else if (subitem.Tag == DicomTag.ScheduledProcedureStepStartDate)
                                        {
                                            displayItem.StepStartDate = new USDicomItemDisplay()
                                            {
                                                Title = "StepStartDate",
                                                Content = st
                                            };
                                        }
                                        else if (subitem.Tag == DicomTag.ScheduledProcedureStepStartTime)
                                        {
                                            displayItem.StepStartTime = new USDicomItemDisplay()
                                            {
                                                Title = "StepStartTime",
                                                Content = st
                                            };
                                        }
                                        else if (subitem.Tag == DicomTag.ScheduledProcedureStepDescription)
                                        {
                                            displayItem.StepDescription = new USDicomItemDisplay()
                                            {
                                                Title = "StepDescription",
                                                Content = st
                                            };
                                        }
                                        else if (subitem.Tag == DicomTag.ScheduledProcedureStepID)
                                        {
                                            displayItem.StepID = new USDicomItemDisplay()
                                            {
                                                Title = "StepID",
                                                Content = st
                                            };
                                        }
                                        else if (subitem.Tag == DicomTag.ScheduledStationName)
                                        {
                                            displayItem.StationName = new USDicomItemDisplay()
                                            {
                                                Title = "StationName",
                                                Content = st
                                            };
                                        }
                                        else if (subitem.Tag == DicomTag.BodyPartExamined)
                                        {
                                            displayItem.BodyPartExamed = new USDicomItemDisplay()
                                            {
                                                Title = "StationName",
                                                Content = st
                                            };
                                        }
                                    }
                                }
                                else if (dicomItem.Tag == DicomTag.AccessionNumber)
                                {
                                    // Top-level tags take their value from the dataset itself, not
                                    // from the procedure step item.
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.AccessNumber = new USDicomItemDisplay()
                                    {
                                        Title = "AccesNumber",
                                        Content = st
                                    };
                                }
                                else if (dicomItem.Tag == DicomTag.PatientName)
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.PatientName = new USDicomItemDisplay()
                                    {
                                        Title = "PatientName",
                                        Content = st
                                    };
                                }
                                else if (dicomItem.Tag == DicomTag.PatientID)
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.PatientID = new USDicomItemDisplay()
                                    {
                                        Title = "PatientID",
                                        Content = st
                                    };
                                }
                                else if (dicomItem.Tag == DicomTag.PatientBirthDate)
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.BirthDate = new USDicomItemDisplay()
                                    {
                                        Title = "BirthDate",
                                        Content = st
                                    };
                                }
                                else if (dicomItem.Tag == DicomTag.PatientSex)
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.Sex = new USDicomItemDisplay()
                                    {
                                        Title = "Sex",
                                        Content = st
                                    };
                                }
                                else if (dicomItem.Tag == DicomTag.RequestingPhysician)
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.RequestingPhysician = new USDicomItemDisplay()
                                    {
                                        Title = "RequestingPhysician",
                                        Content = st
                                    };
                                }
                                else if (dicomItem.Tag == DicomTag.MedicalAlerts)
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.MedicalAlerts = new USDicomItemDisplay()
                                    {
                                        Title = "MedicalAlerts",
                                        Content = st
                                    };
                                }
                                else if (dicomItem.Tag == DicomTag.Allergies)
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.Allergies = new USDicomItemDisplay()
                                    {
                                        Title = "Allergies",
                                        Content = st
                                    };
                                }
                                else if (dicomItem.Tag == DicomTag.StudyInstanceUID)
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                    displayItem.StudyInstanceUID = new USDicomItemDisplay()
                                    {
                                        Title = "StudyInstanceUID",
                                        Content = st
                                    };
                                }
                                else
                                {
                                    string st = item?.Get<string>(dicomItem.Tag, string.Empty);
                                }
                                // The patient name is kept separately so it can become the item's
                                // WorklistItemName.
                                if (dicomItem.Tag == DicomTag.PatientName)
                                {
                                    patientName = item?.Get(dicomItem.Tag, string.Empty);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Datasets without a PatientName element get an empty WorklistItemName.
                        displayItem.WorklistItemName = patientName; 
                        displayItem.IsSelected = false;
                        // Items are added unchecked, in the order the server returned them.
                        PacsWorklistQuery.WorklistItemList.Add(displayItem);
                        patientName = "";
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Setting a different query object raises the change notice for this property.
        /// </summary>
        public USPacsWorklistQuery PacsWorklistQuery
        {
            get
            { 
                return pacsWorklistQuery;
            }
            set
            {
                if (Equals(pacsWorklistQuery, value)) return;
                pacsWorklistQuery = value;
                RasiePropertyChanged(() => PacsWorklistQuery);

                RasiePropertyChanged("PacsWorklistQuery");
            }
        }


        /// <summary>
        /// Bound to the search button; its can-execute depends on the command parameter.
        /// </summary>
        private USCommandBase searchCommand;
        public USCommandBase SearchCommand
        {
            get
            {
                return searchCommand;
            }
            set
            {
                if (Equals(searchCommand, value)) return;
                searchCommand = value;
                RasiePropertyChanged(() => SearchCommand);
            }
        }


        /// <summary>
        /// Bound to the button that applies the selected worklist item to the patient.
        /// </summary>
        private USCommandBase selectCommand;
        public USCommandBase SelectCommand
        {
            get
            {
                return selectCommand;
            }
            set
            {
                if (Equals(selectCommand, value)) return;
                selectCommand = value;
                RasiePropertyChanged(() => SelectCommand);
            }
        }
    }
}
