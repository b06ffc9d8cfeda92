/*
 * Lists the tool's preventive-maintenance alarms and opens the detail page for the one the user
 * picks. Every time the page is shown it reloads: only the Revolution tool family has a loader,
 * and for that family three fixed alarms are requested from the tool one by one. Each fetched
 * PMAlarm is kept in _pmAlarms, and its enabled flag is copied onto the matching row in Alarms.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using CommonEnums = InsightConnect.Common.Enums;

namespace InsightConnect.ViewModels.Utilities.PmAlarm;

public partial class PmAlarmPageViewModel : BasePageViewModel
{
    private readonly IAppToolState _appToolState;
    private ToolFamily _toolFamily;
    /// <summary>
    /// Holds the alarms fetched from the tool; selection looks them up by AlarmCode.
    /// </summary>
    private List<PMAlarm> _pmAlarms;

    [ObservableProperty]
    ObservableCollection<PmAlarmUiModel> _alarms;

    public PmAlarmPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _pmAlarms = new List<PMAlarm>();
        Alarms = new ObservableCollection<PmAlarmUiModel>();
    }

    [RelayCommand]
    private async Task AlarmSelectedAsync(PmAlarmUiModel alarmUiModel)
    {
        // If the alarm was not fetched, for example after a failed load, the selection is ignored.
        var selectedPmAlarm = _pmAlarms.FirstOrDefault(a => a.AlarmCode == alarmUiModel.AlarmId);
        if (selectedPmAlarm == null)
            return;

        AppLogger.InformationLog($"Alarm selected : {alarmUiModel.Title}");

        // These keys are the ones PmAlarmDetailPageViewModel reads in OnApplyQueryAttributes.
        var parameters = new Dictionary<string, object>
        {
            {"Title", alarmUiModel.Title},
            {"PMAlarm", selectedPmAlarm }
        };
        await NavigationService.NavigateAsync("PmAlarmDetailPage", parameters).ConfigureAwait(false);
    }

    private async Task InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");

        _toolFamily = _appToolState.ToolFamily;

        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            var taskCollection = new Dictionary<ToolFamily, Func<Task>>
            {
                { ToolFamily.Revolution, InitialiseRtsData }
            };

            // Families without an entry load nothing, so the list stays empty.
            if (taskCollection.ContainsKey(_toolFamily))
                await taskCollection[_toolFamily]().ConfigureAwait(false);

            AppLogger.InformationLog("Initialise data ended");
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private async Task InitialiseRtsData()
    {
        AppLogger.InformationLog("Fetching Rts tool PmAlarms started");

        // Cleared on every reload so alarms from an earlier visit aren't duplicated.
        _pmAlarms.Clear();
        var custom = LocalizationService.GetValue("Common_Custom");

        Alarms = new ObservableCollection<PmAlarmUiModel>
        {
            new() { AlarmId = 1, Title = LocalizationService.GetValue("PmAlarmPage_Lubricate_Drivetrain") },
            new() { AlarmId = 2, Title = $"{custom} 1" },
            new() { AlarmId = 3, Title = $"{custom} 2" }
        };

        var parser = new PMAlarmParser();
        for (var i = 0; i < Alarms.Count; i++)
        {
            // The request carries only the alarm code; the tool's reply fills in the rest.
            var getPmAlarm = new PMAlarm { AlarmCode = Alarms[i].AlarmId };
            var pmAlarm = await this.SetToolMessage<PMAlarm>(parser, getPmAlarm, false, 1000, 3, CommonEnums.ToolMessageOption.DynamicInfo_10).ConfigureAwait(false);
            if (pmAlarm == null)
            {
                // The first failed fetch stops the loop, so _pmAlarms holds only the alarms
                // fetched before it and later rows keep their default enabled state.
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            _pmAlarms.Add(pmAlarm);
            Alarms[i].IsAlarmEnabled = pmAlarm.IsAlarmEnabled;
        }

        AppLogger.InformationLog("Fetching Rts tool PmAlarms ended");
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // Reloading on every visit refreshes the enabled flags after returning from a save on the
        // detail page.
        InitialiseData().Await(ex => throw ex);
    }
}
