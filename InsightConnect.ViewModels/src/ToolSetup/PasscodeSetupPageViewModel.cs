/*
 * Lets the user change the passcode stored on the connected tool. The old passcode is checked
 * against settings already held in the shared IAppToolState, and the new one must be typed twice.
 * SaveAsync first runs AreFieldsValid, then picks SaveQxPasscode or SaveRtsPasscode by ToolFamily
 * while a loader is shown. On success it clears write authentication and navigates back.
 * IsAuthenticated and IsNewPasscodeMatched are raised again whenever the passcode fields change,
 * so bindings re-evaluate them as the user types. A passing old-passcode check also marks the tool
 * state as write-authenticated.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.ViewModels.ToolSetup;

public partial class PasscodeSetupPageViewModel : BasePageViewModel
{
    /// <summary>
    /// Shared tool state: it gives the tool family and the cached settings that the old passcode is
    /// checked against, and it receives the updated settings.
    /// </summary>
    private readonly IAppToolState _appToolState;


    /// <summary>
    /// Each change also raises IsAuthenticated, which re-runs IsPasscodeAuthenticated and may set
    /// the write-authenticated flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAuthenticated))]
    private string _oldPasscode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNewPasscodeMatched))]
    private string _newPasscode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNewPasscodeMatched))]
    private string _confirmPasscode;

    [ObservableProperty] private string _passcodeRegex;

    /// <summary>
    /// Computed on every read rather than stored, so each binding refresh repeats the check and its
    /// side effect.
    /// </summary>
    public bool IsAuthenticated => IsPasscodeAuthenticated();

    public bool IsNewPasscodeMatched => IsPasscodeMatched();

    public PasscodeSetupPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;

        PasscodeRegex = "^([A-Fa-f0-9])$";
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Validation stops at the first failing check; AreFieldsValid sets the order.
        var validationResponse = AreFieldsValid();

        if (!validationResponse.isValid)
        {
            AppLogger.InformationLog($"Validated the fields error message : {validationResponse.errorMessage}");
            await AlertService.DisplayToast(validationResponse.errorMessage).ConfigureAwait(false);

            return;
        }

        // Stays false for any ToolFamily other than QX and Revolution, so those tools end in the
        // failure toast.
        var isSuccess = false;

        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);

            switch (_appToolState.ToolFamily)
            {
                case ToolFamily.QX:
                    isSuccess = await SaveQxPasscode().ConfigureAwait(false);
                    break;

                case ToolFamily.Revolution:
                    isSuccess = await SaveRtsPasscode().ConfigureAwait(false);
                    break;
            }
        }
        finally
        {
            // Runs even if a save throws, so the loader is always dismissed; an exception then
            // skips the result handling below.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        if (isSuccess)
        {
            AppLogger.InformationLog($"Successfully updated the passcode");

            // Clears the flag that a passing IsPasscodeAuthenticated check set.
            _appToolState.SetWriteAuthenticated(false);

            await AlertService.DisplayToast(LocalizationService.GetValue("PasscodeSetupPage_Save_Success")).ConfigureAwait(false);

            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog($"Failed to updated the passcode");

            await AlertService.DisplayToast(LocalizationService.GetValue("PasscodeSetupPage_Save_Failed")).ConfigureAwait(false);
        }
    }

    private async Task<bool> SaveQxPasscode()
    {
        AppLogger.InformationLog($"Saving the Qx tool passcode");

        var isSuccess = false;

        // The shared GeneralSetting is replaced through SetGeneralSetting only after the tool
        // answers, so a failed write leaves the cached setting in place.
        var settings = _appToolState.GeneralSetting?.DeepCopy();
        var flashMemory = _appToolState.FlashMemory;

        if (settings is null || flashMemory is null)
        {
            return false;
        }

        // The passcode is hex text held as a 16-bit number, so "1A2F" parses to 0x1A2F = 6703. A
        // value above FFFF, such as "10000", or any non-hex character makes TryParse fail, and the
        // save then reports failure.
        if (!ushort.TryParse(NewPasscode, NumberStyles.HexNumber, null, out var passcode))
        {
            return false;
        }

        settings.Password = passcode;
        // Addresses the write to the flash page where the general settings start.
        settings.PageId = flashMemory.GeneralSettingStartPage;

        var expectedResponse = await SetToolMessage(new GeneralSettingParser(),
            settings, true).ConfigureAwait(false);

        // For QX, any non-null response counts as success; its content is not inspected.
        if (expectedResponse is not null)
        {
            isSuccess = true;
            _appToolState.SetGeneralSetting(settings);
        }

        return isSuccess;
    }

    private async Task<bool> SaveRtsPasscode()
    {
        AppLogger.InformationLog($"Saving the Rts tool passcode");

        var isSuccess = false;

        var settings = _appToolState.RtsToolSetting?.DeepCopy();

        if (settings is null)
        {
            return false;
        }

        // Stored as upper-case characters, so "ab12" becomes 'A','B','1','2', which matches how
        // IsPasscodeAuthenticated compares.
        settings.Passcode = NewPasscode.ToUpper().ToCharArray();

        var expectedResponse = await SetToolMessage<BaseRtsSetResponse>(new RtsToolSettingParser(),
            settings, true).ConfigureAwait(false);

        if (expectedResponse is not null)
        {
            // Unlike the QX path, the response's own IsSuccess flag decides the outcome.
            isSuccess = expectedResponse.IsSuccess;
        }

        if (isSuccess)
        {
            _appToolState.SetRtsToolSetting(settings);
        }

        return isSuccess;
    }

    /// <summary>
    /// Checks run in this order: old passcode, non-empty new passcode, then the confirmation match.
    /// The first failure supplies the localized message, and on success the message is empty.
    /// </summary>
    private (bool isValid, string errorMessage) AreFieldsValid()
    {
        var isValid = false;
        var errorMessage = string.Empty;

        if (!IsPasscodeAuthenticated())
        {
            errorMessage = LocalizationService.GetValue("PasscodeSetupPage_Auth_Failed");
        }
        else if (string.IsNullOrEmpty(NewPasscode))
        {
            errorMessage = LocalizationService.GetValue("PasscodeSetupPage_Invalid_New_Passcode");
        }
        else if (!IsPasscodeMatched())
        {
            errorMessage = LocalizationService.GetValue("PasscodeSetupPage_Passcode_Match_Failed");
        }
        else
        {
            isValid = true;
        }

        return (isValid, errorMessage);
    }

    /// <summary>
    /// QX compares the old passcode as a hex number, so "0a" and "A" both equal 10. Revolution
    /// compares upper-cased characters one by one, so the lengths must match exactly. Empty or
    /// unparsable input, missing settings or another tool family give false.
    /// </summary>
    private bool IsPasscodeAuthenticated()
    {
        var isValid = false;

        switch (_appToolState.ToolFamily)
        {
            case ToolFamily.QX:

                if (ushort.TryParse(OldPasscode, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var oldPasscode))
                {
                    isValid = _appToolState.GeneralSetting?.Password == oldPasscode;
                }

                break;

            case ToolFamily.Revolution:

                var settings = _appToolState.RtsToolSetting;

                if (!string.IsNullOrEmpty(OldPasscode) && settings is not null)
                {
                    isValid = settings.Passcode.SequenceEqual(OldPasscode.ToUpper().ToCharArray());
                }

                break;
        }

        // A passing check sets the tool state's write-authenticated flag; within this class, only
        // SaveAsync clears it.
        if (isValid && !_appToolState.IsWriteAuthenticated)
        {
            _appToolState.SetWriteAuthenticated(true);
        }

        return isValid;
    }

    private bool IsPasscodeMatched()
    {
        // Both fields must be non-empty, and case is ignored, so "ab12" matches "AB12"; both save
        // paths treat the passcode without regard to case.
        if (string.IsNullOrEmpty(NewPasscode) || string.IsNullOrEmpty(ConfirmPasscode))
        {
            return false;
        }

        return string.Equals(NewPasscode, ConfirmPasscode, System.StringComparison.OrdinalIgnoreCase);
    }
}
