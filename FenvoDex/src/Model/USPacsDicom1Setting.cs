/*
 * Shared settings holder for this station's DICOM values: its own AE title, hospital/clinic,
 * service and physician. Each setter saves a changed value in USPreferences under one of the
 * public key constants. The constructor loads saved values through the setters, defaulting to
 * "WIRELESSUSG" for the AE title and "" otherwise. Because the fields start null, every loaded
 * value counts as a change and is written back to preferences.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenvoDex.USCommon;
using USModels;

namespace FenvoDex.Model;

internal class USPacsDicom1Setting : ViewModelBase
{
    private static USPacsDicom1Setting? Instance;

    /// <summary>
    /// preferences
    /// </summary>
    private readonly USPreferences preferences = USPreferences.GetInstance();

    private string? thisAET = null;

    private string? hospitalClinic = null;

    private string? service = null;

    private string? physician = null;

    /// <summary>
    /// These keys are public, so code outside this class can refer to the same preference entries.
    /// </summary>
    public const string Pacs_This_AE_Title = "Pacs_This_AE_Title";
    public const string Pacs_HostPital_Clinic = "Pacs_HostPital_Clinic";
    public const string Pacs_Service = "Pacs_Service";
    public const string Pacs_Physician = "Pacs_Physician";

    private USPacsDicom1Setting()
    {
        LoadDicom1Settings();
    }

    /// <summary>
    /// Creates the instance on first use, which also loads the saved settings.
    /// </summary>
    public static USPacsDicom1Setting GetInstance()
    {
        Instance ??= new USPacsDicom1Setting();
        return Instance;
    }

    /// <summary>
    /// Marked required, but an empty string saved in preferences is still assigned; the
    /// attribute only matters where validation runs.
    /// </summary>
    [Required]
    public string? ThisAET
    {
        get => thisAET;
        set
        {
            // Ordinal comparison; an identical value skips both notifications and the preference
            // write.
            if (string.Equals(thisAET, value, StringComparison.Ordinal))
            {
                return;
            }

            thisAET = value;
            OnPropertyChanged(nameof(ThisAET));

            preferences.PutString(Pacs_This_AE_Title, thisAET);

            RasiePropertyChanged(nameof(ThisAET));
        }
    }

    public string? HospitalClinic
    {
        get => hospitalClinic;
        set
        {
            if (string.Equals(hospitalClinic, value, StringComparison.Ordinal))
            {
                return;
            }

            hospitalClinic = value;
            OnPropertyChanged(nameof(HospitalClinic));

            preferences.PutString(Pacs_HostPital_Clinic, hospitalClinic);

            RasiePropertyChanged(nameof(HospitalClinic));
        }
    }

    public string? Service
    {
        get => service;
        set
        {
            if (string.Equals(service, value, StringComparison.Ordinal))
            {
                return;
            }

            service = value;
            OnPropertyChanged(nameof(Service));

            preferences.PutString(Pacs_Service, service);

            RasiePropertyChanged(nameof(Service));
        }
    }

    /// <summary>
    /// Only where validation runs, accepts runs of characters in U+4E00–U+9FA5 joined by "●", or a
    /// letter/digit run with at most one space followed by letters or . · - ( ) and ending in a
    /// letter.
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

            preferences.PutString(Pacs_Physician, physician);

            RasiePropertyChanged(nameof(Physician));
        }
    }

    /// <summary>
    /// save settings
    /// </summary>
    private void SaveDicom1Settings()
    {
    }

    /// <summary>
    /// load settings
    /// </summary>
    private void LoadDicom1Settings()
    {
        // "WIRELESSUSG" is used only when no AE title has been saved.
        var aet = preferences.GetString(Pacs_This_AE_Title, "WIRELESSUSG");
        this.ThisAET = aet;

        this.HospitalClinic = preferences.GetString(Pacs_HostPital_Clinic, "");

        this.Service = preferences.GetString(Pacs_Service, "");

        this.Physician = preferences.GetString(Pacs_Physician, "");
    }
}
