/*
 * Holds the worklist server's AE title, IP and port in one lazily created instance. The private
 * constructor loads each value from preferences through the same setters that write changes back.
 * Each setter ignores an ordinally equal value; otherwise it stores the value, saves it with
 * PutString and raises PropertyChanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenvoDex.USCommon;
using USModels;

namespace FenvoDex.Model;

/// <summary>
/// Shared worklist server settings: server AE title, IP and port, each written to preferences as
/// soon as it changes.
/// </summary>
internal class USPacsWorklistSetting : ViewModelBase
{
    private static USPacsWorklistSetting? Instance;

    private readonly USPreferences preferences = USPreferences.GetInstance();

    private string? worklistAET;

    private string? worklistServerIP;

    private string? port;

    /// <summary>
    /// Preference keys for each value; changing a key orphans what is already stored under the old
    /// one.
    /// </summary>
    private const string Pacs_Worklist_SCP_AE_Title = "Pacs_Worklist_SCP_AE_Title";
    private const string Pacs_Worklist_IP = "Pacs_Worklist_IP";
    private const string Pacs_Worklist_Port = "Pacs_Worklist_Port";

    private USPacsWorklistSetting()
    {
        // Loading runs through the setters. Each loaded value differs from the null field, so it
        // is written back under its key and raises a notification.
        LoadWorklistSettings();
    }

    public static USPacsWorklistSetting GetInstance()
    {
        Instance ??= new USPacsWorklistSetting();
        return Instance;
    }

    [Required]
    public string? WorklistAET
    {
        get => worklistAET;
        set
        {
            // An unchanged value, including null over null, neither rewrites preferences nor
            // notifies.
            if (string.Equals(worklistAET, value, StringComparison.Ordinal))
            {
                return;
            }

            worklistAET = value;
            preferences.PutString(Pacs_Worklist_SCP_AE_Title, worklistAET);

            RasiePropertyChanged(nameof(WorklistAET));
        }
    }

    [RegularExpression("^(\\d|[1-9]\\d|1\\d{2}|2[0-4]\\d|25[0-5])\\." + "(\\d|[1-9]\\d|1\\d{2}|2[0-4]\\d|25[0-5])\\." +
        "(\\d|[1-9]\\d|1\\d{2}|2[0-4]\\d|25[0-5])\\." + "(\\d|[1-9]\\d|1\\d{2}|2[0-4]\\d|25[0-5])$", ErrorMessage = "IP Error")]
    [Required]
    public string? WorklistServerIP
    {
        get => worklistServerIP;
        set
        {
            if (string.Equals(worklistServerIP, value, StringComparison.Ordinal))
            {
                return;
            }

            worklistServerIP = value;
            preferences.PutString(Pacs_Worklist_IP, worklistServerIP);

            RasiePropertyChanged(nameof(WorklistServerIP));
        }
    }

    /// <summary>
    /// Accepts 0 to 65535 without leading zeros: "104" passes, "65536" fails on the 6553[0-5]
    /// branch.
    /// </summary>
    [Required]
    [RegularExpression("^([0-9]|[1-9]\\d{1,3}|[1-5]\\d{4}|6[0-4]\\d{3}|65[0-4]\\d{2}|655[0-2]\\d|6553[0-5])$", ErrorMessage = "Port Error")]
    public string? Port
    {
        get => port;
        set
        {
            if (string.Equals(port, value, StringComparison.Ordinal))
            {
                return;
            }

            port = value;
            preferences.PutString(Pacs_Worklist_Port, port);

            RasiePropertyChanged(nameof(Port));
        }
    }

    private void LoadWorklistSettings()
    {
        // These defaults apply when preferences hold nothing. The empty IP default fails Required
        // until a server address is entered.
        this.WorklistAET = preferences.GetString(Pacs_Worklist_SCP_AE_Title, "WORKLISTSCP");
        this.WorklistServerIP = preferences.GetString(Pacs_Worklist_IP, "");
        this.Port = preferences.GetString(Pacs_Worklist_Port, "104");
    }
}
