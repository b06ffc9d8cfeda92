/*
 * Lets the user edit one preventive-maintenance alarm, either a cycle-count alarm or a date alarm,
 * and write it back to the tool. The list page passes the alarm through query attributes, which
 * triggers InitialiseData. That reads the tool's lifetime cycle count and builds PmAlarmUiModel,
 * whose titles, range and validator all depend on the selected alarm type. Changing the type or
 * the count recomputes the start and expiry values shown. OnSave validates the count, converts the
 * UI model back into a deep copy of the alarm and sends it, then navigates back only on success.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;
using CommonEnums = InsightConnect.Common.Enums;

namespace InsightConnect.ViewModels.Utilities.PmAlarm;

public partial class PmAlarmDetailPageViewModel : BaseEditPageViewModel
{
    private readonly IAppToolState _appToolState;
    /// <summary>
    /// Used both to display and to parse the expiry date, so the two must stay in step for a saved
    /// date to round-trip.
    /// </summary>
    private const string _dateFormat = "dd/MM/yyyy";
    private const string _naString = "NA";
    /// <summary>
    /// The alarm received from the list page; it must be set before InitialiseData runs, because
    /// GetPMAlarmUiModel and GetPMAlarmFromUiModel both read it.
    /// </summary>
    private PMAlarm _pmAlarm;
    /// <summary>
    /// The tool's lifetime cycle count. When the type or count changes, new cycle alarms start from
    /// it.
    /// </summary>
    private uint _startCycle;

    [ObservableProperty]
    private PmAlarmUiModel? _pmAlarmUiModel;

    [ObservableProperty]
    private ObservableCollection<TitleId> _alarmTypes;

    [ObservableProperty]
    private RangeModel? _typeCountRange;

    public PmAlarmDetailPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        // These Ids are compared with the integer values of PmAlarmType in every switch and in the
        // cast back to the enum, so they must match those enum values.
        AlarmTypes = new ObservableCollection<TitleId>
        {
            new()
            {
                Id = 1,
                Title = LocalizationService.GetValue("PmAlarmDetailPage_Alarm_Type_Cycle")
            },
            new()
            {
                Id = 2,
                Title = LocalizationService.GetValue("PmAlarmDetailPage_Alarm_Type_Days")
            }
        };
    }

    [RelayCommand]
    private void AlarmTypeChanged()
    {
        // When editing is off, the type change is ignored and the shown values are left untouched.
        if (!CanEdit) return;

        AppLogger.InformationLog($"Alarm type selected : {PmAlarmUiModel.AlarmType.Title}");
        // AddRanges must run before AddValidationRules, because the validator copies its bounds
        // from TypeCountRange.
        AddRanges();
        AddValidationRules();
        UpdateTypeTitles();
        // Resets the count so a count valid for the old type isn't reused. With zero, cycles show
        // start and expiry both equal to _startCycle, and days show today for both.
        PmAlarmUiModel.TypeCount.Value = "0";
        UpdateTypeValues(0);
    }

    [RelayCommand]
    private void TypeCountTitleChanged()
    {
        // If parsing fails, result is 0, so the expiry falls back to the start value.
        int.TryParse(PmAlarmUiModel.TypeCount.Value, out var result);
        UpdateTypeValues(result);
    }

    private async Task InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");

        ToolDynamicInfo? dynamicInfo;
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            dynamicInfo = await ViewModelHelper.GetToolDynamicInfo(this, _appToolState, AppLogger,
                1000, CommonEnums.ToolMessageOption.DynamicInfo_10).ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        if (dynamicInfo == null)
        {
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }

        // PmAlarmUiModel is assigned before the title, range and rule steps, because all three
        // dereference it.
        _startCycle = dynamicInfo.LifeTimeCycleCount;
        PmAlarmUiModel = GetPMAlarmUiModel();
        UpdateTypeTitles();
        AddRanges();
        AddValidationRules();

        AppLogger.InformationLog("Initialise data ended");
    }

    private PmAlarmUiModel GetPMAlarmUiModel()
    {
        AppLogger.InformationLog("Getting UiModel started");
        var uiModel = new PmAlarmUiModel
        {
            IsAlarmEnabled = _pmAlarm.IsAlarmEnabled,
            IsToolDisabled = _pmAlarm.IsToolDisabled,
            AlarmType = AlarmTypes.FirstOrDefault(t => t.Id == (int)_pmAlarm.AlarmType)
        };

        // If the stored type matches no entry, the first entry is shown instead.
        if (uiModel.AlarmType == null)
            uiModel.AlarmType = AlarmTypes.First();

        switch (uiModel.AlarmType.Id)
        {
            case (int)CommonEnums.PmAlarmType.Cycle:
                // On load, the start comes from the stored alarm, not from _startCycle. For
                // example, start 500 and end 1500 show a count of 1000.
                uiModel.StartValue = $"{_pmAlarm.StartCycle}";
                uiModel.ExpireValue = $"{_pmAlarm.EndCycle}";
                uiModel.TypeCount.Value = $"{_pmAlarm.EndCycle - _pmAlarm.StartCycle}";
                break;

            case (int)CommonEnums.PmAlarmType.Days:
                uiModel.StartValue = _naString;
                uiModel.ExpireValue = $"{_pmAlarm.AlarmTime.Date.ToString(_dateFormat, CultureInfo.InvariantCulture)}";
                uiModel.TypeCount.Value = "0";
                break;
        }

        AppLogger.InformationLog("Getting UiModel ended");
        return uiModel;
    }

    private PMAlarm GetPMAlarmFromUiModel()
    {
        AppLogger.InformationLog("Getting PmAlarm from UiModel started");
        // Edits go into a deep copy, so _pmAlarm keeps the tool's values if the save fails.
        var pmAlarm = _pmAlarm.DeepCopy();
        pmAlarm.IsAlarmEnabled = PmAlarmUiModel.IsAlarmEnabled;
        pmAlarm.IsToolDisabled = PmAlarmUiModel.IsToolDisabled;
        pmAlarm.AlarmType = (CommonEnums.PmAlarmType)PmAlarmUiModel.AlarmType.Id;

        switch (pmAlarm.AlarmType)
        {
            case CommonEnums.PmAlarmType.Cycle:
                uint startCycle = 0;
                uint endCycle = 0;
                // A disabled cycle alarm is saved with start and end both 0. Unparsable text also
                // becomes 0.
                if (PmAlarmUiModel.IsAlarmEnabled)
                {
                    uint.TryParse(PmAlarmUiModel.StartValue, out startCycle);
                    uint.TryParse(PmAlarmUiModel.ExpireValue, out endCycle);
                }
                pmAlarm.StartCycle = startCycle;
                pmAlarm.EndCycle = endCycle;
                break;

            case CommonEnums.PmAlarmType.Days:
                // If parsing fails, alarmTime is DateTime.MinValue, and that value is sent.
                DateTime.TryParseExact(PmAlarmUiModel.ExpireValue, _dateFormat,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var alarmTime);
                pmAlarm.AlarmTime = alarmTime;
                break;
        }

        AppLogger.InformationLog("Getting PmAlarm from UiModel ended");
        return pmAlarm;
    }

    private void UpdateTypeTitles()
    {
        AppLogger.InformationLog("Updating UiModel titles");
        var typeCountTitle = string.Empty;
        var startTitle = string.Empty;
        var expireTitle = string.Empty;

        switch (PmAlarmUiModel.AlarmType.Id)
        {
            case (int)CommonEnums.PmAlarmType.Cycle:
                typeCountTitle = LocalizationService.GetValue("PmAlarmDetailPage_No_of_Cycles");
                startTitle = LocalizationService.GetValue("PmAlarmDetailPage_Cycle_Start_Count");
                expireTitle = LocalizationService.GetValue("PmAlarmDetailPage_Cycle_Expiration_Count");
                break;

            case (int)CommonEnums.PmAlarmType.Days:
                typeCountTitle = LocalizationService.GetValue("PmAlarmDetailPage_No_of_Days");
                startTitle = LocalizationService.GetValue("PmAlarmDetailPage_Start_Date");
                expireTitle = LocalizationService.GetValue("PmAlarmDetailPage_Expiration_Date");
                break;
        }

        PmAlarmUiModel.TypeCountTitle = typeCountTitle;
        PmAlarmUiModel.StartTitle = startTitle;
        PmAlarmUiModel.ExpireTitle = expireTitle;
    }

    private void UpdateTypeValues(int typeCountValue)
    {
        var startValue = string.Empty;
        var expireValue = string.Empty;
        switch (PmAlarmUiModel.AlarmType.Id)
        {
            case (int)CommonEnums.PmAlarmType.Cycle:
                startValue = $"{_startCycle}";
                // uint plus int is computed as long, so a typed 500 on _startCycle 12000 shows
                // 12500.
                expireValue = $"{_startCycle + typeCountValue}";
                break;

            case (int)CommonEnums.PmAlarmType.Days:
                var now = DateTime.Now.Date;
                startValue = now.ToString(_dateFormat, CultureInfo.InvariantCulture);
                try
                {
                    // AddDays throws when the result falls outside DateTime's range; the expiry
                    // then shows "NA" instead of failing the command.
                    expireValue = now.AddDays(typeCountValue).ToString(_dateFormat, CultureInfo.InvariantCulture);
                }
                catch (ArgumentOutOfRangeException)
                {
                    expireValue = _naString;
                }

                break;
        }

        PmAlarmUiModel.StartValue = startValue;
        PmAlarmUiModel.ExpireValue = expireValue;
    }

    protected override async Task OnSave()
    {
        // Invalid input stops the save before anything is sent, with no toast.
        if (!AreFieldsValid())
            return;

        AppLogger.InformationLog("Saving PmAlarm started");
        var isSuccess = false;
        var pmAlarm = GetPMAlarmFromUiModel();
        var pmAlarmParser = new PMAlarmParser();
        try
        {
            // A null response counts as a failure, the same as IsSuccess being false.
            var response = await this.SetToolMessage<BaseRtsSetResponse>(pmAlarmParser, pmAlarm, true, 1000, 3, CommonEnums.ToolMessageOption.DynamicInfo_10).ConfigureAwait(false);
            if (response != null)
                isSuccess = response.IsSuccess;
        }
        finally
        {
            // Runs even when the send throws, so no loader is left on screen.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        var message = isSuccess
            ? LocalizationService.GetValue("Common_SaveToolData_Success")
            : LocalizationService.GetValue("Common_SaveToolData_Failed");

        await AlertService.DisplayToast(message).ConfigureAwait(false);
        AppLogger.InformationLog("Saving PmAlarm completed toast message : " + message);

        // On failure the page stays open with the user's edits, so they can retry.
        if (isSuccess)
            await NavigationService.GoBackAsync().ConfigureAwait(false);
    }

    private bool AreFieldsValid()
    {
        AppLogger.InformationLog("Validating the fields started");
        var result = false;
        try
        {
            // A disabled alarm saves without checking the count.
            if (!PmAlarmUiModel.IsAlarmEnabled)
                return result = true;

            result = PmAlarmUiModel.TypeCount.Validate();
            return result;
        }
        finally
        {
            // Logs in every exit path, including the early return for a disabled alarm.
            AppLogger.InformationLog($"Validating the fields completed | Is valid : {result}");
        }
    }

    private void AddRanges()
    {
        AppLogger.InformationLog("Adding count range started");

        // Created once, then reused; only its bounds change per type: 100 to 1,000,000 for cycles,
        // 1 to 365 for days.
        TypeCountRange ??= new RangeModel();
        switch (PmAlarmUiModel.AlarmType.Id)
        {
            case (int)CommonEnums.PmAlarmType.Cycle:
                TypeCountRange.MinValue = 100;
                TypeCountRange.MaxValue = 1000000;
                break;

            case (int)CommonEnums.PmAlarmType.Days:
                TypeCountRange.MinValue = 1;
                TypeCountRange.MaxValue = 365;
                break;
        }
        AppLogger.InformationLog("Adding count range ended");
    }

    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding validation rules started");
        // Clearing first keeps rules from building up each time the type is switched.
        PmAlarmUiModel.TypeCount.Validations.Clear();
        PmAlarmUiModel.TypeCount.Validations.Add(new RangeValidator(LocalizationService)
        {
            MinimumValue = TypeCountRange.MinValue,
            MaximumValue = TypeCountRange.MaxValue,
            NoDecimal = true
        });
        AppLogger.InformationLog("Adding validation rules ended");
    }

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");
        if (query.ContainsKey("Title"))
            Title = (string)query["Title"];

        if (query.ContainsKey("PMAlarm"))
        {
            _pmAlarm = (PMAlarm)query["PMAlarm"];
            // InitialiseData is not awaited here; the Await extension is handed a callback that
            // rethrows any exception.
            InitialiseData().Await(ex => throw ex);
        }
    }
}
