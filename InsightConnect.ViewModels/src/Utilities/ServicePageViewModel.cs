/*
 * Checks an uploaded license file and, when it is a valid service license, sets the static
 * IsServiceLicenseAuthenticated flag and navigates to the assembly page. UploadAsync first runs
 * IsValidLicenseFile, which checks that a path is present and then applies the .dat rule added in
 * the constructor. Only then does it run IsValidServiceLicenseFile, which decrypts the file,
 * parses it as XML and checks license type, expiry and features. Every rejection goes through
 * SetLicenseFileError, which leaves the message on LicenseFile.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Helpers;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.Utilities;

public partial class ServicePageViewModel : BasePageViewModel
{
    #region Private Variables

    private readonly LicenseHelper _licenseHelper;
    /// <summary>
    /// Static, so every instance shares it; it is set to true after a successful upload and nothing
    /// in this class sets it back to false.
    /// </summary>
    public static bool IsServiceLicenseAuthenticated { get; set; } = false;
    private const string _passphrase = "<license-passphrase>";

    #endregion

    #region Public Variables

    [ObservableProperty]
    private ValidatableObject<FileDetail> _licenseFile;

    #endregion

    #region Constructor

    public ServicePageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService,
        IAppLogger appLogger, ILocalizationService localizationService) : base(navigationService, communicator,
        alertService, appLogger, localizationService)
    {
        _licenseHelper = new LicenseHelper();
        // Must exist before AddValidationRules runs, since that method adds to its Validations
        // list.
        LicenseFile = new ValidatableObject<FileDetail>();
        AddValidationRules();
    }

    #endregion

    #region Commands

    [RelayCommand]
    private async Task UploadAsync()
    {
        AppLogger.InformationLog("Upload button clicked");
        if (!IsValidLicenseFile())
        {
            return;
        }
        
        // Runs only after the path check, because the content check uses the file path through a
        // null-forgiving operator.
        if (IsValidServiceLicenseFile())
        {
            AppLogger.InformationLog("Valid license file uploaded");
            IsServiceLicenseAuthenticated = true;
            await NavigationService.NavigateAsync("../AssemblyPage").ConfigureAwait(false);
        }
    }

    #endregion

    #region Validations

    private bool IsValidLicenseFile()
    {
        AppLogger.InformationLog("Validating license file started");
        var isValid = false;
        try
        {
            // A null Value or an empty path gives the required-field error without running the
            // validators.
            if (string.IsNullOrEmpty(LicenseFile.Value?.FilePath))
            {
                return SetLicenseFileError(string.Format(LocalizationService.GetValue("Error_Common_Required"),
                    LocalizationService.GetValue("Common_License_Title")));
            }
            
            isValid = LicenseFile.Validate();
            return isValid;
        }
        finally
        {
            AppLogger.InformationLog($"Validating license file completed | Is valid : {isValid}");
        }
    }

    private bool IsValidServiceLicenseFile()
    {
        AppLogger.InformationLog("Validating license file contents started");
        var invalidLicenseFileError = string.Format(LocalizationService.GetValue("Error_Invalid_Common_File"),
            LocalizationService.GetValue("Common_License_Title"));
        var isValid = false;
        try
        {
            // Any exception from here to the feature check, such as malformed XML or a missing
            // element dereferenced with !, goes to the catch and is reported as an invalid file.
            var decryptedContent = _licenseHelper.DecryptFile(LicenseFile.Value!.FilePath, _passphrase);

            var licenseContent = Encoding.UTF8.GetString(decryptedContent);
            if (string.IsNullOrEmpty(licenseContent))
            {
                return SetLicenseFileError(invalidLicenseFileError);
            }

            var licenseDocument = XDocument.Parse(licenseContent);
            if (!licenseDocument.Root!.Element("LicenseType")!.Value.Equals("Service", 
                StringComparison.OrdinalIgnoreCase))
            {
                return SetLicenseFileError(invalidLicenseFileError);
            }
            
            var date = licenseDocument.Root.Element("DateOfCreation")!.Value;
            var expiryDate = licenseDocument.Root.Element("ExpiryDate")!.Value;
            // Only the first space-separated token of ExpiryDate is taken as a day count, e.g. "30
            // days" gives 30, so the license ends 30 days after DateOfCreation; a failed parse
            // leaves 0 days or DateTime.MinValue instead of stopping the check.
            _ = int.TryParse(expiryDate.Split(" ")[0], out var validDays);
            _ = DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var createdDate);
            var licenseEndDate = createdDate.AddDays(validDays);
            var currentDate = DateTime.Now;
            if (licenseEndDate < currentDate)
            {
                return SetLicenseFileError(LocalizationService.GetValue("Error_Common_License_Expired"));
            }

            // Accepts the license if any element at any depth under Features has text equal to the
            // app service name, ignoring case.
            var isServiceLicense = licenseDocument.Root.Element("Features")!.Descendants().Any(f =>
                f.Value.Equals("Insight Connect App Service", StringComparison.OrdinalIgnoreCase));
            if (isServiceLicense)
            {
                isValid = true;
                return isValid;
            }

            return SetLicenseFileError(invalidLicenseFileError);
        }
        catch (Exception ex)
        {
            AppLogger.ErrorLog($"Validating license file contents exception : {ex}");
            return SetLicenseFileError(invalidLicenseFileError);
        }
        finally
        {
            AppLogger.InformationLog($"Validating license file contents completed | Is valid : {isValid}");
        }
    }

    /// <summary>
    /// Sets the message and marks LicenseFile invalid, then returns false so each failing branch
    /// can end in a single return.
    /// </summary>
    private bool SetLicenseFileError(string message)
    {
        LicenseFile.ErrorMessage = message;
        LicenseFile.IsValid = false;
        return false;
    }

    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding validation rules to the LicenseFile");
        // One validator accepts only the .dat extension and reports the same invalid-file message
        // as the content check.
        LicenseFile.Validations.Add(new FileDetailValidator
        {
            FileExtension = ".dat",
            ErrorMessage = string.Format(LocalizationService.GetValue("Error_Invalid_Common_File"),
                LocalizationService.GetValue("Common_License_Title"))
        });
    }

    #endregion
}
