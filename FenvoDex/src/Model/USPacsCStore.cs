/*
 * Shared view model that lists the .dcm files in the WirelessUSG folder under the application base
 * directory. It also keeps four filter values (study date, physician, patient ID, patient name),
 * saved in USPreferences. Construction fills the file list first, then loads the saved filters
 * through their setters. Each setter saves the changed value and then invokes the one filter
 * action registered through RegisterFilter. IsAllChecked is recomputed whenever the list changes
 * or an item reports a selection change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using FenvoDex.USCommon;
using USModels;

namespace FenvoDex.Model;

internal class USPacsCStore : ViewModelBase
{
    /// <summary>
    /// Keeps only the first registration. A later call leaves the existing action in place and
    /// returns the already-registered message instead of the success message.
    /// </summary>
    public string RegisterFilter(Action filterAction)
    {
        if (FileFilter == null)
        {
            FileFilter = filterAction;
            return "事件注册成功";
        }
        return "事件已经注册过";
    }

    private static USPacsCStore? Instance;

    /// <summary>
    /// preferences
    /// </summary>
    private readonly USPreferences preferences = USPreferences.GetInstance();

    /// <summary>
    /// Holds at most one action, set only by RegisterFilter; each of the four filter setters
    /// invokes it after saving.
    /// </summary>
    private event Action? FileFilter;

    private string? studyDate = null;
    private string? physician = null;
    private string? patientID = null;
    private string? patientName = null;
    private ObservableCollection<PACSDicomFile>? dicomFileList = null;
    private bool? isAllChecked = false;
    private const string Pacs_CStore_StudyDate = "Pacs_CStore_StudyDate";
    private const string Pacs_CStore_PatientID = "Pacs_CStore_PatientID";
    private const string Pacs_CStore_PatientName = "Pacs_CStore_PatientName";
    private const string Pacs_CStore_Physician = "Pacs_CStore_Physician";

    private USPacsCStore()
    {
        // No filter can be registered yet during construction, so the FileFilter?.Invoke calls
        // made while loading settings do nothing.
        RefreshDicomFiles();
        LoadCStoreSettings();
    }

    public static USPacsCStore GetInstance()
    {
        Instance ??= new USPacsCStore();
        return Instance;
    }

    public string? StudyDate
    {
        get => studyDate;
        set
        {
            // An unchanged value returns early, so preferences are not rewritten and the filter is
            // not rerun.
            if (string.Equals(studyDate, value, StringComparison.Ordinal))
            {
                return;
            }

            studyDate = value;
            OnPropertyChanged(nameof(StudyDate));

            // Saves on every change; no separate save step exists for these values.
            preferences.PutString(Pacs_CStore_StudyDate, studyDate);

            // Runs after the new value is stored, so the filter action reads the updated
            // StudyDate.
            FileFilter?.Invoke();

            RasiePropertyChanged(nameof(StudyDate));
        }
    }

    /// <summary>
    /// Only where validation runs, this accepts either runs of characters in U+4E00–U+9FA5 joined
    /// by "●", or a letter/digit run, at most one space, then letters or . · - ( ) ending in a
    /// letter. For example, "Ab Cd" passes and "Ab Cd Ef" fails.
    /// </summary>
    [RegularExpression("^(?:[\\u4e00-\\u9fa5]+)(?:●[\\u4e00-\\u9fa5]+)*$" + "|^[a-zA-Z0-9]+\\s?[\\.·\\-()a-zA-Z]*[a-zA-Z]+$")]
    public string? Physician
    {
        get => physician;
        set
        {
            if (string.Equals(physician, value, StringComparison.Ordinal))
            {
                return;
            }

            physician = value;
            OnPropertyChanged(nameof(Physician));

            preferences.PutString(Pacs_CStore_Physician, physician);

            FileFilter?.Invoke();

            RasiePropertyChanged(nameof(Physician));
        }
    }

    public string? PatientID
    {
        get => patientID;
        set
        {
            if (string.Equals(patientID, value, StringComparison.Ordinal))
            {
                return;
            }

            patientID = value;
            OnPropertyChanged(nameof(PatientID));

            preferences.PutString(Pacs_CStore_PatientID, patientID);

            FileFilter?.Invoke();

            RasiePropertyChanged(nameof(PatientID));
        }
    }

    [RegularExpression("^(?:[\\u4e00-\\u9fa5]+)(?:●[\\u4e00-\\u9fa5]+)*$" + "|^[a-zA-Z0-9]+\\s?[\\.·\\-()a-zA-Z]*[a-zA-Z]+$")]
    public string? PatientName
    {
        get => patientName;
        set
        {
            if (string.Equals(patientName, value, StringComparison.Ordinal))
            {
                return;
            }

            patientName = value;
            OnPropertyChanged(nameof(PatientName));

            preferences.PutString(Pacs_CStore_PatientName, patientName);

            FileFilter?.Invoke();

            RasiePropertyChanged(nameof(PatientName));
        }
    }

    /// <summary>
    /// The CollectionChanged handler is attached only here, to the collection created on first
    /// read. A collection passed to the setter is used as given.
    /// </summary>
    public ObservableCollection<PACSDicomFile>? DicomFileList
    {
        get
        {
            if (dicomFileList == null)
            {
                dicomFileList = new ObservableCollection<PACSDicomFile>();
                dicomFileList.CollectionChanged += DicomFileList_CollectionChanged;
            }

            return dicomFileList;
        }
        set
        {
            if (Equals(dicomFileList, value))
            {
                return;
            }

            dicomFileList = value;
            RasiePropertyChanged(nameof(DicomFileList));
            OnPropertyChanged(nameof(DicomFileList));
        }
    }
    /// <summary>
    /// On every list change, gives each item without a SelectAction the ItemSelectionChanged
    /// handler; ??= keeps any existing one. IsAllChecked is then false for an empty list or when
    /// any item is unselected, and true only when all are selected. With 3 files and 2 selected, it
    /// is false.
    /// </summary>
    private void DicomFileList_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (sender is ObservableCollection<PACSDicomFile> filesCollection)
        {
            foreach (var item in filesCollection)
            {
                item.SelectAction ??= ItemSelectionChanged;
            }

            if (filesCollection.Count == 0)
            {
                IsAllChecked = false;
                return;
            }

            var first = filesCollection.FirstOrDefault(df => !df.IsSelected);
            if (first != null)
            {
                IsAllChecked = false;
                return;
            }

            IsAllChecked = true;
        }
    }

    /// <summary>
    /// refresh
    /// </summary>
    public void RefreshDicomFiles()
    {
        // Any exception ends the refresh silently, keeping whatever entries were added before the
        // failure.
        try
        {
            // Clearing first stops repeated refreshes from duplicating entries. Clear also raises
            // CollectionChanged on an empty list, which sets IsAllChecked to false.
            DicomFileList!.Clear();
            // ApplicationBase is joined directly to the folder name, with no separator added.
            var directoryPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
            if (!Directory.Exists(directoryPath))
            {
                return;
            }

            var dir = new DirectoryInfo(directoryPath);
            // Files are listed oldest write first.
            var fileSystemInfos = dir.GetFiles().OrderBy(u => u.LastWriteTime).ToList();
            foreach (var fileInfo in fileSystemInfos)
            {
                // ToLower makes the check case-insensitive, so ".DCM" files are included too.
                if (fileInfo.Extension.ToLower() != ".dcm")
                {
                    continue;
                }

                // Each Add raises CollectionChanged, which wires the new item's SelectAction.
                DicomFileList!.Add(new PACSDicomFile
                {
                    Filename = fileInfo.Name,
                    FullFilename = fileInfo.FullName,
                    IsSelected = false,
                });
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// item selection changed
    /// </summary>
    /// <param name="obj"></param>
    private void ItemSelectionChanged(bool? obj)
    {
        // Ignores the passed value and rescans the whole list, so the result matches
        // DicomFileList_CollectionChanged except that an empty list yields true.
        var first = DicomFileList!.FirstOrDefault(df => !df.IsSelected);
        if (first != null)
        {
            IsAllChecked = false;
            return;
        }

        IsAllChecked = true;
    }

    /// <summary>
    /// save settings
    /// </summary>
    private void SaveCStoreSettings()
    {
    }

    /// <summary>
    /// load settings
    /// </summary>
    private void LoadCStoreSettings()
    {
        // Missing keys give "". Since the fields start null, "" still counts as a change, so each
        // setter writes the value back.
        this.StudyDate = preferences.GetString(Pacs_CStore_StudyDate, "");

        this.PatientID = preferences.GetString(Pacs_CStore_PatientID, "");

        this.PatientName = preferences.GetString(Pacs_CStore_PatientName, "");

        this.Physician = preferences.GetString(Pacs_CStore_Physician, "");
    }

    public bool? IsAllChecked
    {
        get => isAllChecked;
        set
        {
            // Compares the nullable values, so null, false and true are three distinct states.
            if (Equals(isAllChecked, value))
            {
                return;
            }

            isAllChecked = value;
            OnPropertyChanged(nameof(IsAllChecked));

            RasiePropertyChanged(nameof(IsAllChecked));
        }
    }
}
