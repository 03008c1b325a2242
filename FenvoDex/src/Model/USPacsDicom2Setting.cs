/*
 * Shared settings holder for the storage target: the SCP AE title, the server IP, the port and the
 * delete-after-upload flag. Each is saved to USPreferences when it changes. Loading uses the
 * defaults "STORESCP", "", "4242" and false, and goes through the setters, so each value is
 * written back on first load. IsDel is saved as its ToString text through PutString and read back
 * with GetBoolean.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenvoDex.USCommon;
using USModels;

namespace FenvoDex.Model;

internal class USPacsDicom2Setting : ViewModelBase
{
    private static USPacsDicom2Setting? Instance;

    /// <summary>
    /// preferences
    /// </summary>
    private readonly USPreferences preferences = USPreferences.GetInstance();

    private string? storeAET;

    private string? storeServerIP;

    private string? storePort;

    private bool? isDel = null;

    private const string Pacs_CStore_SCP_AE_Title = "Pacs_CStore_SCP_AE_Title";
    private const string Pacs_CStore_IP = "Pacs_CStore_IP";
    private const string Pacs_CStore_Port = "Pacs_CStore_Port";

    private const string Pacs_DeleteDicomFilesAfterUpload = "Pacs_DeleteDicomFilesAfterUpload";

    private USPacsDicom2Setting()
    {
        LoadDicom2Settings();
    }

    public static USPacsDicom2Setting GetInstance()
    {
        Instance ??= new USPacsDicom2Setting();
        return Instance;
    }

    [Required]
    public string? StoreAET
    {
        get => storeAET;
        set
        {
            // An unchanged value returns early, so preferences are not rewritten.
            if (string.Equals(storeAET, value, StringComparison.Ordinal))
            {
                return;
            }

            storeAET = value;
            OnPropertyChanged(nameof(StoreAET));

            preferences.PutString(Pacs_CStore_SCP_AE_Title, storeAET);

            RasiePropertyChanged(nameof(StoreAET));
        }
    }

    /// <summary>
    /// [Ip Adress]
    /// 
    /// <para>
    /// eg:192.168.0.0  SUCCESS;
    /// </para>
    /// <para>
    /// 192.168.0.x     FAIL;
    /// </para>
    /// <para>
    /// x.168.0.0       FAIL;
    /// </para>
    /// </summary>
    [RegularExpression("^(\\d|[1-9]\\d|1\\d{2}|2[0-4]\\d|25[0-5])\\." + "(\\d|[1-9]\\d|1\\d{2}|2[0-4]\\d|25[0-5])\\." +
        "(\\d|[1-9]\\d|1\\d{2}|2[0-4]\\d|25[0-5])\\." + "(\\d|[1-9]\\d|1\\d{2}|2[0-4]\\d|25[0-5])$", ErrorMessage = "IP Error")]
    [Required]
    public string? StoreServerIP
    {
        get => storeServerIP;
        set
        {
            if (string.Equals(storeServerIP, value, StringComparison.Ordinal))
            {
                return;
            }

            storeServerIP = value;
            OnPropertyChanged(nameof(StoreServerIP));

            preferences.PutString(Pacs_CStore_IP, storeServerIP);

            RasiePropertyChanged(nameof(StoreServerIP));
        }
    }

    /// <summary>
    /// 4242
    /// 
    /// <para>
    /// port value should between 0~65535;
    /// </para>
    /// </summary>
    [Required]
    [RegularExpression("^([0-9]|[1-9]\\d{1,3}|[1-5]\\d{4}|6[0-4]\\d{3}|65[0-4]\\d{2}|655[0-2]\\d|6553[0-5])$", ErrorMessage = "Port Error")]
    public string? StorePort
    {
        // Accepts 0–65535 without leading zeros: "65535" passes, while "65536" and "04242" fail.
        // The setter does not enforce this.
        get => storePort;
        set
        {
            if (string.Equals(storePort, value, StringComparison.Ordinal))
            {
                return;
            }

            storePort = value;
            OnPropertyChanged(nameof(StorePort));

            preferences.PutString(Pacs_CStore_Port, storePort);

            RasiePropertyChanged(nameof(StorePort));
        }
    }

    /// <summary>
    /// IsDel
    /// </summary>
    public bool? IsDel
    {
        get => isDel;
        set
        {
            // Nullable comparison: null, false and true are distinct, so a move from null to false
            // counts as a change.
            if (Equals(isDel, value))
            {
                return;
            }

            isDel = value;
            OnPropertyChanged(nameof(IsDel));

            // A null IsDel is saved as "", because Nullable<bool>.ToString returns an empty string
            // when there is no value.
            preferences.PutString(Pacs_DeleteDicomFilesAfterUpload, isDel.ToString());

            RasiePropertyChanged(nameof(IsDel));
        }
    }

    /// <summary>
    /// save settings
    /// </summary>
    private void SaveDicom2Settings()
    {
    }

    /// <summary>
    /// load settings
    /// </summary>
    private void LoadDicom2Settings()
    {
        var aet = preferences.GetString(Pacs_CStore_SCP_AE_Title, "STORESCP");
        this.StoreAET = aet;

        var ip = preferences.GetString(Pacs_CStore_IP, "");
        this.StoreServerIP = ip;

        var port = preferences.GetString(Pacs_CStore_Port, "4242");
        this.StorePort = port;

        // With no saved entry this yields false, which differs from the initial null, so "False"
        // is written to preferences.
        var isDel = preferences.GetBoolean(Pacs_DeleteDicomFilesAfterUpload, false);
        this.IsDel = isDel;
    }
}
