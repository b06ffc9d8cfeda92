/*
 * Lets the user edit the trace settings of one tool step. OnApplyQueryAttributes receives a step
 * id and a CommonSetting, then InitialiseData turns that setting into a CommonSettingUiModel and
 * attaches a threshold range and its validators. OnSave builds a CommonSetting, either from the UI
 * values or from fixed defaults, and sends it to the tool with a CommonSettingParser; on success
 * it navigates back. OnSave and the mapper methods use _commonSetting and CommonSettingUiModel, so
 * they depend on OnApplyQueryAttributes having run with both keys present.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.UiModels;
using InsightConnect.Models.UiModels.PSet;

namespace InsightConnect.ViewModels.PSet;

public partial class TraceSettingPageViewModel : BaseEditPageViewModel
{
    /// <summary>
    /// Ids of the curve-setting picker entries; IsCurveSettingsForAllCycle true maps to 1 and false
    /// maps to 2.
    /// </summary>
    private const int _curveSettingsForAllCycleId = 1;
    private const int _curveSettingsForFailCycleId = 2;
    private readonly IAppToolState _appToolState;

    /// <summary>
    /// Setting received from navigation. It serves as the base for deep copies, so fields this page
    /// does not edit keep their received values when saved.
    /// </summary>
    private CommonSetting _commonSetting;
    private int _stepId;
    /// <summary>
    /// Display unit taken from the setting's TorqueDisplayUnit. The threshold is shown in this unit
    /// and converted back to the root unit on save.
    /// </summary>
    private TorqueUnit _torqueUnit;

    #region UI Model Fields

    [ObservableProperty] private ObservableCollection<TitleId> _traceTimeTypes;

    [ObservableProperty] private ObservableCollection<TitleId> _tracePoints;

    [ObservableProperty] private ObservableCollection<TitleId> _traceTypes;

    [ObservableProperty] private ObservableCollection<TitleId> _curveSettingsTypes;

    [ObservableProperty] private CommonSettingUiModel _commonSettingUiModel;

    [ObservableProperty] private RangeModel _traceThresholdRange;

    [ObservableProperty]
    private bool _isTraceEnabled;

    [ObservableProperty]
    private bool _canEditTraceSettingFields;

    #endregion

    public TraceSettingPageViewModel(
        INavigationService navigationService,
        ICommunicator communicator,
        IAlertService alertService,
        IAppLogger appLogger,
        ILocalizationService localizationService,
        IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        InitialiseItemSource();
    }

    partial void OnIsTraceEnabledChanged(bool value)
    {
        UpdateCanEditTraceSettingFields();
    }

    private void UpdateCanEditTraceSettingFields()
    {
        // Trace fields are editable only while the page is in edit mode and tracing is switched
        // on.
        CanEditTraceSettingFields = CanEdit && IsTraceEnabled;
    }

    private void InitialiseItemSource()
    {
        AppLogger.InformationLog("Initialise item source started");

        TraceTimeTypes = new ObservableCollection<TitleId>();
        // Ids run from 1 up to and including ToolConstants.TraceTimeMaxValue, and each title is
        // the number itself.
        for (byte i = 1; i <= ToolConstants.TraceTimeMaxValue; i++) TraceTimeTypes.Add(new TitleId { Id = i, Title = $"{i}" });

        // Each Id equals the point count, so the stored TracePoints value can be matched against
        // Id directly.
        TracePoints = new ObservableCollection<TitleId>
        {
            new() { Id = 200, Title = "200" },
            new() { Id = 500, Title = "500" },
            new() { Id = 1000, Title = "1000" }
        };

        TraceTypes = new ObservableCollection<TitleId>
        {
            new() { Id = (int)TraceType.Torque_Time, Title = LocalizationService.GetValue("Common_Strategy_Torque") },
            new()
            {
                Id = (int)TraceType.Torque_Angle,
                Title = LocalizationService.GetValue("TraceSettingPage_TraceType_TorqueAngle")
            },
            new()
            {
                Id = (int)TraceType.Current_Time,
                Title = LocalizationService.GetValue("TraceSettingPage_TraceType_CurrentTime")
            },
            new()
            {
                Id = (int)TraceType.Torque_Current_Angle,
                Title = LocalizationService.GetValue("TraceSettingPage_TraceType_TorqueCurrentAngle")
            }
        };

        // Entry order matters because GetCommonSettingUiModel picks First() for all cycles and
        // Last() for fail cycles.
        CurveSettingsTypes = new ObservableCollection<TitleId>
        {
            new() { Id = _curveSettingsForAllCycleId, Title = LocalizationService.GetValue("TraceSettingPage_All_Cycles") },
            new() { Id = _curveSettingsForFailCycleId, Title = LocalizationService.GetValue("TraceSettingPage_Fail_Cycles") }
        };

        AppLogger.InformationLog("Initialise item source completed");
    }

    protected override async Task OnSave()
    {
        var areValidFields = AreFieldsValid();
        // With tracing on, invalid fields stop the save with no message from this method. With
        // tracing off, invalid fields do not block saving and defaults are sent instead.
        if (IsTraceEnabled && !areValidFields) return;

        AppLogger.InformationLog("Saving data is started");
        bool isSuccess;

        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);

            // Example: tracing off and TraceTime null, so the fields are invalid and
            // GetDefaultTraceSetting is sent. With tracing off and valid fields, the UI values are
            // still sent.
            var commonSettingForSave = areValidFields
                ? GetCommonSettingFromUiModel()
                : GetDefaultTraceSetting();
            // The step id from the query attributes tells the tool which page or step this setting
            // belongs to.
            commonSettingForSave.PageId = (ushort)_stepId;

            var result = await SetToolMessage(new CommonSettingParser(), commonSettingForSave, isSetPack: true).ConfigureAwait(false);
            // A null reply from SetToolMessage counts as a failed save.
            isSuccess = result != null;
        }
        finally
        {
            // The loader is dismissed even when SetToolMessage throws; the exception then
            // propagates and no toast is shown.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        if (isSuccess)
        {
            AppLogger.InformationLog("Successfully saved the data");
            await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Success"));
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog("Failed to save the data");
            await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Failed"));
        }
    }

    protected override void OnEdit()
    {
        base.OnEdit();
        // base.OnEdit runs first, so the combined flag is recomputed from the CanEdit value it
        // leaves.
        UpdateCanEditTraceSettingFields();
    }

    private bool AreFieldsValid()
    {
        AppLogger.InformationLog("Validating the fields");
        // TraceThreshold.Validate runs the rules added in AddValidationRules. The null checks
        // catch stored values that matched no picker entry.
        return CommonSettingUiModel.TraceTime != null && CommonSettingUiModel.TracePoints != null &&
               CommonSettingUiModel.TraceThreshold.Validate() && CommonSettingUiModel.TraceType != null &&
               CommonSettingUiModel.CurveSetting != null;
    }

    #region Initialise Data

    private void InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");

        _torqueUnit = (TorqueUnit)_commonSetting.TorqueDisplayUnit;
        CommonSettingUiModel = GetCommonSettingUiModel();
        // Assigning the property raises OnIsTraceEnabledChanged, which refreshes
        // CanEditTraceSettingFields.
        IsTraceEnabled = CommonSettingUiModel.IsTraceEnabled;

        // AddRanges must run before AddValidationRules because the min and max validators read
        // TraceThresholdRange.
        AddRanges();
        AddValidationRules();

        AppLogger.InformationLog("Initialise data completed");
    }

    private void AddRanges()
    {
        AppLogger.InformationLog("Adding the range values started");

        TraceThresholdRange = new RangeModel
        {
            MinValue = 0,
            MaxValue = GetConvertedTorqueValue(_appToolState.ToolMaxTorque)
        };

        AppLogger.InformationLog("Adding the range values completed");
    }

    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding the validation rules started");

        // Note: As a parameter we don't have any Range available, so the validation rules have to add one by one. Follow the below sequence
        var validationRules = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Required"),
                    LocalizationService.GetValue("TraceSettingPage_TorqueThresholdTo_CaptureTrace"))
            },
            new NumberValidator
            {
                ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number")
            },
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = TraceThresholdRange.MinValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"),
                    TraceThresholdRange.MinValue)
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = TraceThresholdRange.MaxValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"),
                    TraceThresholdRange.MaxValue)
            }
        };

        // Rules are appended to the freshly created model from GetCommonSettingUiModel, so each
        // InitialiseData call starts with a new list.
        CommonSettingUiModel.TraceThreshold.Validations.AddRange(validationRules,
            System.Collections.Specialized.NotifyCollectionChangedAction.Add);

        AppLogger.InformationLog("Adding the validation rules completed");
    }

    #endregion

    #region Mapper Methods

    private CommonSetting GetCommonSettingFromUiModel()
    {
        AppLogger.InformationLog("Get common setting from ui model is started");

        // Working on a deep copy keeps the received _commonSetting unchanged if the save fails.
        var commonSetting = _commonSetting.DeepCopy();
        commonSetting.IsTraceEnabled = IsTraceEnabled;
        commonSetting.IsCurveTransferEnabled = CommonSettingUiModel.IsCurveTransferEnabled;
        commonSetting.TraceTime = (byte)CommonSettingUiModel.TraceTime.Id;
        commonSetting.TracePoints = (ushort)CommonSettingUiModel.TracePoints.Id;
        // If parsing fails, traceThreshold stays 0 and 0 is saved.
        float.TryParse(CommonSettingUiModel.TraceThreshold.Value, out var traceThreshold);
        // Converts the value from the display unit back to the tool's root unit, the reverse of
        // GetConvertedTorqueValue.
        commonSetting.TraceThreshold = (float)TorqueUnitConverter.GetRootValue(traceThreshold, _torqueUnit);
        commonSetting.TraceType = (TraceType)CommonSettingUiModel.TraceType.Id;
        // Any curve-setting id other than 1 saves as fail cycles only.
        commonSetting.IsCurveSettingsForAllCycle = CommonSettingUiModel.CurveSetting.Id == _curveSettingsForAllCycleId;

        AppLogger.InformationLog("Get common setting from ui model is completed");
        return commonSetting;
    }

    private CommonSettingUiModel GetCommonSettingUiModel()
    {
        AppLogger.InformationLog("Get common setting ui model started");

        var commonSettingUiModel = new CommonSettingUiModel
        {
            IsTraceEnabled = _commonSetting.IsTraceEnabled,
            IsCurveTransferEnabled = _commonSetting.IsCurveTransferEnabled
        };

        // When tracing is off and the stored TraceTime is 0, 1 is shown so the picker has a valid
        // entry, since ids start at 1. When tracing is on, a stored 0 stays 0, matches nothing and
        // leaves TraceTime null, which fails validation.
        var traceTime = _commonSetting.IsTraceEnabled
            ? _commonSetting.TraceTime
            : _commonSetting.TraceTime == 0
                ? 1
                : _commonSetting.TraceTime;
        commonSettingUiModel.TraceTime = TraceTimeTypes.FirstOrDefault(t => t.Id == traceTime);
        // A stored value other than 200, 500 or 1000 leaves TracePoints null.
        commonSettingUiModel.TracePoints = TracePoints.FirstOrDefault(t => t.Id == _commonSetting.TracePoints);
        // The stored threshold is in the root unit and is shown converted into the display unit as
        // a string.
        commonSettingUiModel.TraceThreshold.Value = $"{GetConvertedTorqueValue(_commonSetting.TraceThreshold)}";
        commonSettingUiModel.TraceType = TraceTypes.FirstOrDefault(t => t.Id == (int)_commonSetting.TraceType);
        // Example: IsCurveSettingsForAllCycle true selects the "All cycles" entry (id 1), and
        // false selects "Fail cycles" (id 2).
        commonSettingUiModel.CurveSetting = _commonSetting.IsCurveSettingsForAllCycle
            ? CurveSettingsTypes.First()
            : CurveSettingsTypes.Last();

        AppLogger.InformationLog("Get common setting ui model completed");

        return commonSettingUiModel;
    }

    /// <summary>
    /// Builds the setting sent when tracing is off and the fields are invalid. All trace fields are
    /// reset, while the other fields come from the received setting.
    /// </summary>
    private CommonSetting GetDefaultTraceSetting()
    {
        AppLogger.InformationLog("Get default trace setting started");

        var defaultCommonSetting = _commonSetting.DeepCopy();
        defaultCommonSetting.IsTraceEnabled = false;
        defaultCommonSetting.IsCurveTransferEnabled = false;
        defaultCommonSetting.TraceTime = 1;
        defaultCommonSetting.TracePoints = 1000;
        defaultCommonSetting.TraceThreshold = 0;
        defaultCommonSetting.TraceType = TraceType.Torque_Time;
        defaultCommonSetting.IsCurveSettingsForAllCycle = true;

        AppLogger.InformationLog("Get default trace setting completed");
        return defaultCommonSetting;
    }

    #endregion

    /// <summary>
    /// Converts a root-unit torque into the current display unit.
    /// </summary>
    private double GetConvertedTorqueValue(float value)
    {
        return TorqueUnitConverter.GetConvertedValue(value, _torqueUnit);
    }

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");
        // Both keys are required; if either is missing, nothing is initialised. The casts throw if
        // the values are not an int and a CommonSetting.
        if (query.ContainsKey("StepId") && query.ContainsKey("CommonStepData"))
        {
            _stepId = (int)query["StepId"];
            _commonSetting = (CommonSetting)query["CommonStepData"];

            InitialiseData();
        }
    }
}
