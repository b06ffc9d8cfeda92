/*
 * View model for a clutch tool setup page. Each time the page is shown, it reads the tool's
 * current setting through ClutchToolSettingParser and exposes the buzzer, headlight and cycle
 * status flags as bindable properties. On save, it writes an edited copy of that setting back to
 * the tool. The headlight choices come from Indicators, which is built from the Indicator enum
 * with localized titles and rebuilt when the language changes. Both the read and the write run
 * behind a loader that a finally block dismisses.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.ClutchTool;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using System.Collections.ObjectModel;
using InsightConnect.Common.Constants;

namespace InsightConnect.ViewModels.ClutchTool;

public partial class ClutchToolSetupPageViewModel : BaseEditPageViewModel
{
    #region Services and Private Variables

    /// <summary>
    /// Last setting read from the tool, null until InitialiseData succeeds. OnSave dereferences it
    /// with a null-forgiving operator, so a successful load must come first.
    /// </summary>
    private ClutchToolSetting? _clutchToolSetting;
    /// <summary>
    /// One parser instance serves both the read (null payload, false flag) and the write (setting
    /// payload, true flag).
    /// </summary>
    private readonly ClutchToolSettingParser _clutchToolSettingParser;

    #endregion

    #region Observable Properties

    [ObservableProperty]
    private bool _isBuzzerEnabled;

    [ObservableProperty]
    private TitleId? _selectedHeadlight;

    [ObservableProperty]
    private bool _isCycleStatusEnabled;

    /// <summary>
    /// Headlight options. SelectedHeadlight is matched against these by Id.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<TitleId> _indicators;

    #endregion

    #region Constructor

    public ClutchToolSetupPageViewModel(INavigationService navigationService,
        ICommunicator communicator,
        IAlertService alertService,
        IAppLogger appLogger,
        ILocalizationService localizationService)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _clutchToolSettingParser = new ClutchToolSettingParser();

        InitialiseItemsSource();

        LocalizationService.PropertyChanged -= (_, _) => OnLanguageChanged();
        // Rebuilds the localized titles whenever the localization service raises any property
        // change.
        LocalizationService.PropertyChanged += (_, _) => OnLanguageChanged();
    }

    #endregion

    #region Private and protected

    private void InitialiseItemsSource()
    {
        // Assigns a whole new collection rather than editing titles in place, so the setter raises
        // a change notification for Indicators.
        Indicators =
        [
            new TitleId { Id = (int)Indicator.Off, Title = LocalizationService.GetValue(LocalizationKeys.Common_Off) },
            new TitleId { Id = (int)Indicator.Low, Title = LocalizationService.GetValue(LocalizationKeys.Common_Indicator_Low) },
            new TitleId { Id = (int)Indicator.Medium, Title = LocalizationService.GetValue(LocalizationKeys.Common_Indicator_Medium) },
            new TitleId { Id = (int)Indicator.High, Title = LocalizationService.GetValue(LocalizationKeys.Common_Indicator_High) }
        ];
    }

    private void OnLanguageChanged()
    {
        AppLogger.InformationLog("Updating the strings on language change started");

        InitialiseItemsSource();
        SetSaveButtonTitle();

        AppLogger.InformationLog("Updating the strings on language change completed");
    }

    private async Task InitialiseData()
    {
        try
        {
            AppLogger.InformationLog("Initialise data started");

            await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Title)).ConfigureAwait(false);

            // A null payload with a false flag makes this a read. A null result means the fetch
            // failed.
            _clutchToolSetting = await SetToolMessage<ClutchToolSetting>(_clutchToolSettingParser, null, false).ConfigureAwait(false);

            if (_clutchToolSetting is null)
            {
                AppLogger.InformationLog("Clutch tool setting fetch failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            // The page opens read-only once data has loaded.
            SetCanEdit(false);
            IsBuzzerEnabled = _clutchToolSetting.Buzzer;
            // For example, a Headlight of Indicator.Medium selects the TitleId whose Id is
            // (int)Indicator.Medium. A value with no match leaves SelectedHeadlight null, which
            // then fails AreFieldsValid.
            SelectedHeadlight = Indicators.FirstOrDefault(i => i.Id == (int)_clutchToolSetting.Headlight);
            IsCycleStatusEnabled = _clutchToolSetting.CycleStatus;

            AppLogger.InformationLog("Initialise data completed");
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private bool AreFieldsValid()
    {
        // Only the headlight needs checking, because the two bool flags always hold a value.
        bool isValid = SelectedHeadlight is not null;

        AppLogger.InformationLog($"Validated the fields | Is valid : {isValid}");
        return isValid;
    }

    protected override async Task OnSave()
    {
        if (!AreFieldsValid())
            return;

        AppLogger.InformationLog("Saving the clutch tool setting data");

        bool isSuccess = false;
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Saving)).ConfigureAwait(false);

            // Edits go on a deep copy, so _clutchToolSetting keeps the values last read from the
            // tool. Fields this page does not show are sent back unchanged.
            ClutchToolSetting clutchToolSetting = _clutchToolSetting!.DeepCopy();
            clutchToolSetting.Buzzer = IsBuzzerEnabled;
            clutchToolSetting.Headlight = (Indicator)SelectedHeadlight!.Id;
            clutchToolSetting.CycleStatus = IsCycleStatusEnabled;

            // A payload with a true flag makes this a write. A null response is treated as a
            // failure.
            BaseRtsSetResponse? response = await SetToolMessage<BaseRtsSetResponse>(_clutchToolSettingParser, clutchToolSetting, true).ConfigureAwait(false);
            if (response is not null)
            {
                isSuccess = response.IsSuccess;
            }
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        // The toast is shown only after the loader is dismissed, whether the save succeeded or
        // not.
        string message = isSuccess ? LocalizationService.GetValue(LocalizationKeys.Common_SaveToolData_Success)
                                            : LocalizationService.GetValue(LocalizationKeys.Common_SaveToolData_Failed);

        await AlertService.DisplayToast(message).ConfigureAwait(false);
        AppLogger.InformationLog("Save clutch tool setting data toast message : " + message);

        // After a failure CanEdit is left as it was, so the user can retry without re-entering
        // edit mode.
        if (isSuccess)
        {
            SetCanEdit(false);
        }
    }

    private void SetCanEdit(bool canEdit)
    {
        CanEdit = canEdit;
        AppLogger.InformationLog($"Can edit set to : {canEdit}");
    }

    protected override async Task OnInitialDataFetchFailed()
    {
        await AlertService.DisplayToast(LocalizationService.GetValue(LocalizationKeys.Common_Fetch_Failed));
        // Leaves for the dashboard, since the page has no setting to display.
        await NavigationService.NavigateAsync(PageRoutes.DashboardPage, false, true).ConfigureAwait(false);
    }

    #endregion

    #region Public

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // Starts the load without awaiting it here. Any exception is rethrown from the handler
        // passed to Await.
        InitialiseData().Await(ex => throw ex);
    }

    #endregion
}
