/*
 * Shared view model for worklist queries. It holds the scheduled date range, patient ID, patient
 * name and physician filters, each saved to USPreferences when it changes, plus the
 * WorklistItemList collection of results. The constructor loads the saved filters through the
 * setters with empty defaults; each loaded "" differs from the initial null and is written back.
 * No query runs in this class; other code fills or replaces WorklistItemList.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using FenvoDex.USCommon;
using USModels;

namespace FenvoDex.Model;

/// <summary>
/// Worklist Query
/// </summary>
internal class USPacsWorklistQuery : ViewModelBase
{
    private static USPacsWorklistQuery? Instance;

    private string? dateScheduledFrom = null;

    private string? dateScheduledTo = null;

    private string? patientID = null;

    private string? patientName = null;

    private string? physician = null;

    private ObservableCollection<PACSWorklistItem>? worklistItemList;

    /// <summary>
    /// preferences
    /// </summary>
    private readonly USPreferences preferences = USPreferences.GetInstance();

    private const string Pacs_WorklistQuery_DateScheduledFrom = "Pacs_WorklistQuery_DateScheduledFrom";
    private const string Pacs_WorklistQuery_DateScheduledTo = "Pacs_WorklistQuery_DateScheduledTo";
    private const string Pacs_WorklistQuery_PatientID = "Pacs_WorklistQuery_PatientID";
    private const string Pacs_WorklistQuery_PatientName = "Pacs_WorklistQuery_PatientName";
    private const string Pacs_WorklistQuery_Physician = "Pacs_WorklistQuery_Physician";

    private USPacsWorklistQuery()
    {
        LoadWorklistSettings();
    }

    public static USPacsWorklistQuery GetInstance()
    {
        Instance ??= new USPacsWorklistQuery();
        return Instance;
    }

    /// <summary>
    /// DateScheduledFrom
    /// </summary>
    [RegularExpression("^\\d{4}\\d{1,2}\\d{1,2}")]
    public string? DateScheduledFrom
    {
        // Only where validation runs, the pattern needs at least six leading digits and has no end
        // anchor, so trailing text is not checked: "12345678abc" passes and "12345" fails.
        get => dateScheduledFrom;
        set
        {
            // An ordinal match returns early, so an unchanged value is not saved again.
            if (string.Equals(dateScheduledFrom, value, StringComparison.Ordinal))
            {
                return;
            }

            dateScheduledFrom = value;
            OnPropertyChanged(nameof(DateScheduledFrom));

            preferences.PutString(Pacs_WorklistQuery_DateScheduledFrom, dateScheduledFrom);

            RasiePropertyChanged(nameof(DateScheduledFrom));
        }
    }

    /// <summary>
    /// DateScheduledTo
    /// </summary>
    [RegularExpression("^\\d{4}\\d{1,2}\\d{1,2}")]
    public string? DateScheduledTo
    {
        // Uses the same digits-only pattern as DateScheduledFrom. Nothing here checks that the end
        // date comes after the start date.
        get => dateScheduledTo;
        set
        {
            if (string.Equals(dateScheduledTo, value, StringComparison.Ordinal))
            {
                return;
            }

            dateScheduledTo = value;
            OnPropertyChanged(nameof(DateScheduledTo));

            preferences.PutString(Pacs_WorklistQuery_DateScheduledTo, dateScheduledTo);

            RasiePropertyChanged(nameof(DateScheduledTo));
        }
    }

    /// <summary>
    /// patientID
    /// </summary>
    public string? PatientID
    {
        // Has no validation attribute, so any text is accepted and saved.
        get => patientID;
        set
        {
            if (string.Equals(patientID, value, StringComparison.Ordinal))
            {
                return;
            }

            patientID = value;
            OnPropertyChanged(nameof(PatientID));

            preferences.PutString(Pacs_WorklistQuery_PatientID, patientID);

            RasiePropertyChanged(nameof(PatientID));
        }
    }

    /// <summary>
    /// PatientName
    /// </summary>
    [RegularExpression("^(?:[\\u4e00-\\u9fa5]+)(?:●[\\u4e00-\\u9fa5]+)*$" + "|^[a-zA-Z0-9]+\\s?[\\.·\\-()a-zA-Z]*[a-zA-Z]+$")]
    public string? PatientName
    {
        // Only where validation runs, accepts runs of characters in U+4E00–U+9FA5 joined by "●",
        // or a letter/digit run, at most one space, then letters or . · - ( ) ending in a letter.
        get => patientName;
        set
        {
            if (string.Equals(patientName, value, StringComparison.Ordinal))
            {
                return;
            }

            patientName = value;
            OnPropertyChanged(nameof(PatientName));

            preferences.PutString(Pacs_WorklistQuery_PatientName, patientName);

            RasiePropertyChanged(nameof(PatientName));
        }
    }

    /// <summary>
    /// Physician
    /// </summary>
    [RegularExpression("^(?:[\\u4e00-\\u9fa5]+)(?:●[\\u4e00-\\u9fa5]+)*$" + "|^[a-zA-Z0-9]+\\s?[\\.·\\-()a-zA-Z]*[a-zA-Z]+$")]
    public string? Physician
    {
        // Same pattern as PatientName; "Ab Cd" passes and "Ab Cd Ef" fails.
        get => physician;
        set
        {
            if (string.Equals(physician, value, StringComparison.Ordinal))
            {
                return;
            }

            physician = value;
            OnPropertyChanged(nameof(Physician));

            preferences.PutString(Pacs_WorklistQuery_Physician, physician);

            RasiePropertyChanged(nameof(Physician));
        }
    }

    /// <summary>
    /// PACSWorklistItem list
    /// </summary>
    public ObservableCollection<PACSWorklistItem> WorklistItemList
    {
        // Creates an empty collection on first read, so the getter never returns null. No change
        // handler is attached to it.
        get
        {
            if (worklistItemList == null)
            {
                worklistItemList = new ObservableCollection<PACSWorklistItem>();
            }

            return worklistItemList;
        }
        set
        {
            // ObservableCollection does not override Equals, so only assigning the same instance
            // is ignored.
            if (Equals(worklistItemList, value))
            {
                return;
            }

            worklistItemList = value;
            OnPropertyChanged(nameof(WorklistItemList));
            RasiePropertyChanged(nameof(WorklistItemList));
        }
    }

    /// <summary>
    /// save settings
    /// </summary>
    private void SaveWorklistSettings()
    {
    }

    /// <summary>
    /// load settings
    /// </summary>
    private void LoadWorklistSettings()
    {
        // Every filter defaults to "" when nothing is saved.
        var dateFrom = preferences.GetString(Pacs_WorklistQuery_DateScheduledFrom, "");
        this.DateScheduledFrom = dateFrom;

        var dateTo = preferences.GetString(Pacs_WorklistQuery_DateScheduledTo, "");
        this.DateScheduledTo = dateTo;

        var p_id = preferences.GetString(Pacs_WorklistQuery_PatientID, "");
        this.PatientID = p_id;

        var p_name = preferences.GetString(Pacs_WorklistQuery_PatientName, "");
        this.PatientName = p_name;

        var physician = preferences.GetString(Pacs_WorklistQuery_Physician, "");
        this.Physician = physician;
    }
}
