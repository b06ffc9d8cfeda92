/*
 * View model for a page that edits a tool's general settings: a sleep timeout with a keep-alive
 * switch, and a pset selection mode. On navigation, while CanEdit is false, it loads the tool
 * setting from the shared app tool state and fills the bound fields, treating a sleep time of 0 as
 * keep-alive. On save it checks the fields, writes them into a DeepCopy of the setting, and sends
 * that through SetToolMessage with an RtsToolSettingParser. It then shows a toast and goes back
 * only if the tool reports success.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.Revolution.ToolSetup;

public partial class RtsGeneralSetupPageViewModel(
    INavigationService navigationService,
    ICommunicator communicator,
    IAlertService alertService,
    Common.Logger.IAppLogger appLogger,
    ILocalizationService localizationService,
    IAppToolState appToolState)
    : BaseEditPageViewModel(navigationService, communicator, alertService, appLogger, localizationService)
{
    /// <summary>
    /// Read only in InitialiseData, as the source of the setting being edited.
    /// </summary>
    private readonly IAppToolState _appToolState = appToolState;

    /// <summary>
    /// Rts tool setting
    /// </summary>
    [ObservableProperty] private RtsToolSetting _rtsToolSetting;

    /// <summary>
    /// Sleep timeout with validations
    /// </summary>
    [ObservableProperty] private ValidatableObject<string> _sleepTimeout = new();

    /// <summary>
    /// Is keep alive enabled
    /// </summary>
    [ObservableProperty] private bool _keepAlive;

    /// <summary>
    /// Selected pset mode
    /// </summary>
    [ObservableProperty] private TitleId _selectedMode;

    /// <summary>
    /// Pset mode option
    /// </summary>
    [ObservableProperty] private ObservableCollection<TitleId> _psetModes = new()
    {
        new TitleId
        {
            // Ids match the ConfigSelectionMode values stored on the setting, and OnSave casts the
            // selected Id back to byte.
            Id = 0,
            Title = localizationService.GetValue("PsetMode_Any")
        },
        new TitleId
        {
            Id = 1,
            Title = localizationService.GetValue("PsetMode_External")
        },
        new TitleId
        {
            Id = 2,
            Title = localizationService.GetValue("PsetMode_Internal")
        }
    };

    private async Task InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");
        // If the state or its setting is null, the fetch-failed handler runs and no field below is
        // set.
        RtsToolSetting = _appToolState.RtsToolSetting?.DeepCopy();
        if (RtsToolSetting == null)
        {
            AppLogger.InformationLog("Rts Tool Setting is null");
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }

        // A sleep time of 0 means keep-alive; for example, 0 gives KeepAlive true and text "0",
        // while 30 gives false and "30".
        KeepAlive = RtsToolSetting.SleepTime == 0;
        SleepTimeout.Value = $"{RtsToolSetting.SleepTime}";
        // If no option has the stored id, SelectedMode stays null and AreFieldsValid later fails.
        SelectedMode = PsetModes.FirstOrDefault(p => p.Id == RtsToolSetting.ConfigSelectionMode);

        AddValidationRules();
        AppLogger.InformationLog("Initialise data completed");
    }

    private void AddValidationRules()
    {
        // Sleep timeout range validation
        SleepTimeout.Validations.Clear();
        // Clearing first keeps repeated initialisation from stacking rules; whole numbers from 5
        // to 9999 pass, so "4" or "5.5" fail.
        SleepTimeout.Validations.Add(new RangeValidator(LocalizationService)
        {
            MinimumValue = 5,
            MaximumValue = 9999,
            NoDecimal = true
        });
    }

    private bool AreFieldsValid()
    {
        AppLogger.InformationLog("Validating the fields started");
        var isValid = false;
        // The timeout is checked only when keep-alive is off, so the "0" shown with keep-alive on
        // does not fail the minimum of 5.
        isValid = SelectedMode != null;
        if (isValid && !KeepAlive)
        {
            isValid = SleepTimeout.Validate();
        }

        AppLogger.InformationLog($"Validating the fields completed | Is valid : {isValid}");
        return isValid;
    }

    protected override async Task OnSave()
    {
        // Returns before the loader starts, so invalid input gets no toast.
        if (!AreFieldsValid())
        {
            return;
        }

        AppLogger.InformationLog("Saving the Rts tool setting data");
        var isSuccess = false;
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving"))
                .ConfigureAwait(false);
            // Edits go onto the DeepCopy result, not onto the bound RtsToolSetting.
            var dataToSave = RtsToolSetting.DeepCopy();
            if (KeepAlive)
            {
                dataToSave.SleepTime = 0;
            }
            else
            {
                // The parse result is ignored; validated values (5 to 9999) fit a ushort, and a
                // failed parse leaves 0.
                ushort.TryParse(SleepTimeout.Value, out var sleepTime);
                dataToSave.SleepTime = sleepTime;
            }

            dataToSave.ConfigSelectionMode = (byte)SelectedMode.Id;

            // A null result leaves isSuccess false, so the failure toast is shown.
            var result = await SetToolMessage<BaseRtsSetResponse>(new RtsToolSettingParser(), dataToSave, isSetPack:
                true).ConfigureAwait(false);
            if (result != null)
            {
                isSuccess = result.IsSuccess;
            }
        }
        finally
        {
            // Runs even if sending throws; the exception then skips the toast and navigation.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        var message = isSuccess
            ? LocalizationService.GetValue("Common_SaveToolData_Success")
            : LocalizationService.GetValue("Common_SaveToolData_Failed");
        await AlertService.DisplayToast(message).ConfigureAwait(false);
        AppLogger.InformationLog($"Save Rts tool setting data toast message : {message}");

        // On failure the page stays open with the entered values, so the user can try again.
        if (isSuccess)
        {
            // Go back
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        if (!CanEdit)
        {
            // The Await extension is given a handler that rethrows any exception that reaches it.
            InitialiseData().Await(ex =>
            {
                // Exception should be till OnInitialDataFetchFailed. If it still throws, throw it back. 
                throw ex;
            });
        }
    }
}
