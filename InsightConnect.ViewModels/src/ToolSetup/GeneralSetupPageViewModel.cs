/*
 * Shows the tool's general settings on an editable page, checks the location id, and writes the
 * edited settings back to the tool. When CanEdit is false, OnNavigatedTo copies the general
 * setting from the shared tool state and fills the observable fields from it. OnSave checks the
 * fields, copies that stored setting, applies the edited values and sends it with SetToolMessage,
 * using the start page id from flash memory. OnSave expects OnNavigatedTo to have stored a setting
 * first.
 */
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;

using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.ToolSetup;

public partial class GeneralSetupPageViewModel : BaseEditPageViewModel
{
    private readonly IAppToolState _appToolState;
    /// <summary>
    /// Taken from the shared tool state on navigation; when it is null, InitialiseData reports a
    /// failed data fetch instead of filling the fields.
    /// </summary>
    private GeneralSetting? _generalSetting;

    [ObservableProperty]
    private ValidatableObject<string> _locationId;

    [ObservableProperty]
    private bool _isEtsTool;

    [ObservableProperty]
    private bool _isEtsEnabled;

    [ObservableProperty]
    private bool _isInterlockEnabled;

    [ObservableProperty]
    private bool _isSmartSocketEnabled;

    [ObservableProperty]
    private TitleId _selectedMode;

    [ObservableProperty]
    private ObservableCollection<TitleId> _psetModes;

    public GeneralSetupPageViewModel(
        INavigationService navigationService,
        ICommunicator communicator,
        IAlertService alertService,
        IAppLogger appLogger,
        ILocalizationService localizationService,
        IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        LocationId = new ValidatableObject<string>();
        // InitialiseData matches these ids against the numeric ConfigSelectionType, and OnSave
        // casts them back to PsetMode, so each id must equal its enum value.
        PsetModes =
        [
            new TitleId { Id = 0, Title = LocalizationService.GetValue("PsetMode_Internal") },
            new TitleId { Id = 1, Title = LocalizationService.GetValue("PsetMode_External") },
            new TitleId { Id = 2, Title = LocalizationService.GetValue("PsetMode_Any") }
        ];
    }

    private async Task InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");
        if (_generalSetting is null)
        {
            AppLogger.InformationLog("General setting is null");
            await OnInitialDataFetchFailed().ConfigureAwait(false);

            return;
        }

        // The "0000" format pads to four digits, so 42 is shown as "0042", which fits the 0 to
        // 9999 range checked below.
        LocationId.Value = _generalSetting.ToolLocationId.ToString("0000");
        // If no entry has the stored mode's id, SelectedMode becomes null and AreFieldsValid
        // rejects any save.
        SelectedMode = PsetModes.FirstOrDefault(p => p.Id == (int)_generalSetting.ConfigSelectionType);
        // Defaults to false when there is no current status.
        IsEtsTool = _appToolState.CurrentStatus?.IsEtsCapable ?? false;
        IsEtsEnabled = _generalSetting.IsEtsEnabled;
        IsInterlockEnabled = _generalSetting.IsInterlockEnabled;
        IsSmartSocketEnabled = _generalSetting.IsSmartSocketEnabled;
        AddValidationRules();
        AppLogger.InformationLog("Initialise data completed");
    }

    private void AddValidationRules()
    {
        // Clearing first stops a second navigation, which reruns InitialiseData, from adding the
        // same rules again.
        LocationId.Validations.Clear();
        List<IValidationRule<string>> locationIdValidationRules =
        [
            new RequiredValidator { ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("GeneralSetupPage_Location_Id")) },
            new NumberValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new DecimalValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") },
            new GreaterThanOrEqualToValidator { MinimumValue = 0, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), 0) },
            new LesserThanOrEqualToValidator { MaximumValue = 9999, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), 9999) },
        ];

        LocationId.Validations.AddRange(locationIdValidationRules);
    }

    protected override async Task OnSave()
    {
        if (!AreFieldsValid())
        {
            return;
        }

        AppLogger.InformationLog("Saving the general setting data");
        var isSuccess = false;
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);
            var toolSetting = _generalSetting!.DeepCopy();
            // Validation has already required a whole number from 0 to 9999, so the parse result
            // is discarded; a failed parse would leave locationId as 0.
            _ = uint.TryParse(LocationId.Value, out var locationId);
            toolSetting.ToolLocationId = locationId;
            // The selected id goes through byte into PsetMode, so "Any" (id 2) becomes
            // (PsetMode)2.
            toolSetting.ConfigSelectionType = (PsetMode)(byte)SelectedMode!.Id;
            toolSetting.IsEtsEnabled = IsEtsEnabled;
            toolSetting.IsInterlockEnabled = IsInterlockEnabled;
            toolSetting.IsSmartSocketEnabled = IsSmartSocketEnabled;
            // If flash memory or its start page is missing, nothing is sent, isSuccess stays false
            // and the failure toast is shown.
            var startPageId = _appToolState.FlashMemory?.GeneralSettingStartPage;
            if (startPageId.HasValue)
            {
                toolSetting.PageId = startPageId.Value;
                var savedGeneralSetting = await this.SetToolMessage(new GeneralSettingParser(), toolSetting, isSetPack: true).ConfigureAwait(false);
                // The save counts as a success only when SetToolMessage returns a non-null
                // setting.
                isSuccess = savedGeneralSetting is not null;
            }
        }
        finally
        {
            // The loader is closed even when the send throws; the exception then propagates and
            // skips the toast.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        var message = isSuccess
            ? LocalizationService.GetValue("Common_SaveToolData_Success")
            : LocalizationService.GetValue("Common_SaveToolData_Failed");
        AppLogger.InformationLog($"Save general setting data toast message : {message}");
        await AlertService.DisplayToast(message).ConfigureAwait(false);

        // After a failure the page stays open, so the user keeps their entries and can try again.
        if (isSuccess)
        {
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
    }

    private bool AreFieldsValid()
    {
        var isValid = LocationId.Validate()
                      && SelectedMode is not null;
        AppLogger.InformationLog($"Validated the fields | Is valid : {isValid}");
        return isValid;
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // Data is loaded only when CanEdit is false; otherwise the stored setting and the field
        // values are left as they are.
        if (!CanEdit)
        {
            _generalSetting = _appToolState.GeneralSetting;
            // The handler passed to Await rethrows any exception from InitialiseData.
            InitialiseData().Await(ex => { throw ex; });
        }
    }
}
