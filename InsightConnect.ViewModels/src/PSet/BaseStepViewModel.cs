/*
 * Drives the editing page for one step of a pset. A navigation query supplies the step, its common
 * settings and its id, and InitialiseData turns them into a StepUiModel of display strings, fixed
 * and dependent ranges, and validation rules built from those ranges. Each field-change command
 * first recomputes the ranges that depend on that field and then rebuilds the matching validators,
 * because validators take their bounds from a range when they are built. OnSave validates the
 * fields and converts the UI strings back into a deep copy of the step. It then either stores that
 * copy in the virtual mode state or sends it to the tool, and reports the outcome with a toast.
 * Subclasses hook in through OnNavigationParameterReceived, OnDataInitialised, AreFieldsValid,
 * SaveDataToTool and OnSaveSuccess.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.UiModels;
using InsightConnect.Models.UiModels.PSet;
using System.Diagnostics.CodeAnalysis;

namespace InsightConnect.ViewModels.PSet;

/// <summary>
/// The base viewmodel for all pset steps
/// </summary>
public partial class BaseStepViewModel : BaseEditPageViewModel
{
    #region Fields

    /// <summary>
    /// Tool maximum torque scaled by TorqueHighLimitPercent, computed once in the constructor from
    /// the unconverted tool value. It reaches the UI only through GetConvertedTorqueValue, as the
    /// upper bound of TorqueHighRange.
    /// </summary>
    private float _maxToolTorque_120percent;
    /// <summary>
    /// Display unit read from CommonSetting in InitialiseData. GetConvertedTorqueValue uses it, so
    /// any conversion made before InitialiseData runs uses the enum's default value.
    /// </summary>
    private TorqueUnit _unit;

    /// <summary>
    /// ETS torque ceiling, already passed through GetConvertedTorqueValue. It is set only when the
    /// tool reports ETS capability and otherwise stays 0; GetMaxValueForShiftDownPoint reads it
    /// only under that same capability check.
    /// </summary>
    private double _etsMaxTorque;

    /// <summary>
    /// Shared tool state, also used by subclasses: maximum torque, virtual mode storage, the
    /// tubenut flag and the current status are all read from it.
    /// </summary>
    protected readonly IAppToolState AppToolState;
    /// <summary>
    /// Status snapshot taken once in the constructor and possibly null. It supplies the tool type,
    /// the ETS capability and the motor maximum speed used by the speed percent conversions.
    /// </summary>
    private readonly CurrentStatus? _currentStatus;

    /// <summary>
    /// Set by OnApplyQueryAttributes. These stay unset until a query carrying all three step keys
    /// arrives, and every initialisation and save path reads them.
    /// </summary>
    protected int StepId;
    protected PsetStep PsetStep;
    protected CommonSetting CommonSetting;

    // Percentage values, required for settings this values to its limits
    protected const int AngleHighLimitPercent = 110;
    /// <summary>
    /// Percentages that UpdateTargetLimits applies to an angle target to pre-fill the angle high
    /// and low limits, truncated to whole numbers.
    /// </summary>
    protected const int AngleLowLimitPercent = 90;

    /// <summary>
    /// Percentages that UpdateTargetLimits applies to a torque target to pre-fill the limits, the
    /// threshold and the shift-down point; the high percent also scales the tool maximum for
    /// TorqueHighRange.
    /// </summary>
    protected const int TorqueHighLimitPercent = 120;
    protected const int TorqueLowLimitPercent = 80;

    protected const int ThresholdPercent = 50;
    protected const int ShiftDownPointPercent = 25;

    #endregion

    #region Constructors

    /// <summary>
    /// Builds the fixed picker lists and reads the tool state once. The step is not known yet, so
    /// everything that depends on it waits for OnApplyQueryAttributes.
    /// </summary>
    public BaseStepViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService,
        IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        AppToolState = appToolState;

        // Ids are the enum values cast to int, so GetStepUiModel can match the stored step's
        // Direction or Strategy by id and GetPsetStepFromUiModel can cast the selected id back.
        Directions = new ObservableCollection<TitleId>()
        {
            new() { Id = (int)Direction.CW, Title = LocalizationService.GetValue("Common_Direction_CW") },
            new() { Id = (int)Direction.CCW, Title = LocalizationService.GetValue("Common_Direction_CCW") }
        };

        // Only three strategies are listed; stored values such as AngleWithTare or TorqueWithTare
        // have no entry here.
        Strategies = new ObservableCollection<TitleId>()
        {
            new() { Id = (int)Strategy.Torque, Title = LocalizationService.GetValue("Common_Strategy_Torque") },
            new() { Id = (int)Strategy.Angle, Title = LocalizationService.GetValue("Common_Strategy_Angle") },
            new() { Id = (int)Strategy.Delay, Title = LocalizationService.GetValue("Common_Strategy_Delay") }
        };

        _maxToolTorque_120percent = (float)ToolValueConverter.GetValueInPercent(AppToolState.ToolMaxTorque,
            TorqueHighLimitPercent);
        _currentStatus = AppToolState.CurrentStatus;
    }


    #endregion

    #region Bindings

    /// <summary>
    /// Localised name of the display unit, bound by the view next to the torque fields.
    /// </summary>
    [ObservableProperty] private string? _torqueUnit;

    /// <summary>
    /// Holds every editable field as a string value with its own Validations list. It is created by
    /// GetStepUiModel, and all range, validation and save methods read it assuming it is not null.
    /// </summary>
    [ObservableProperty] private StepUiModel? _stepUiModel;
    /// <summary>
    /// Picks the layout and drives every range branch. SetStepStrategy sets it and folds the tare
    /// variants into Angle or Torque.
    /// </summary>
    [ObservableProperty] private Strategy _stepStrategy;
    /// <summary>
    /// Set from the navigation query. When true, GetPsetStepFromUiModel keeps the strategy already
    /// stored in the step instead of StepStrategy.
    /// </summary>
    [ObservableProperty] private bool _isPrevailingTorque;

    [ObservableProperty] private ObservableCollection<TitleId>? _directions;
    [ObservableProperty] private ObservableCollection<TitleId>? _strategies;

    /// <summary>
    /// Bounds bound to the view and read by the validators. Fixed ones come from AddRanges and
    /// dependent ones from the Update*Range methods, each created lazily with ??= and then changed
    /// in place.
    /// </summary>
    [ObservableProperty] private RangeModel? _freeSpeedRange;
    [ObservableProperty] private RangeModel? _targetRange;

    [ObservableProperty] private RangeModel? _angleHighRange;
    [ObservableProperty] private RangeModel? _angleLowRange;

    [ObservableProperty] private RangeModel? _torqueHighRange;
    [ObservableProperty] private RangeModel? _torqueLowRange;

    [ObservableProperty] private RangeModel? _thresholdRange;

    [ObservableProperty] private RangeModel? _accelerationRange;
    [ObservableProperty] private RangeModel? _timeoutRange;

    [ObservableProperty] private RangeModel? _sdPointRange;
    [ObservableProperty] private RangeModel? _sdSpeedRange;

    #endregion

    #region Relay Commands

    /// <summary>
    /// Generated as FreeSpeedChangedCommand. The shift-down speed ceiling follows free speed, so
    /// its range is refreshed and its rules are rebuilt.
    /// </summary>
    [RelayCommand]
    private void FreeSpeedChanged()
    {
        UpdateShiftDownSpeedRange();
        UpdateShiftDownSpeedValidations();
    }

    /// <summary>
    /// The target anchors the angle and torque limits, the threshold and the shift-down point. All
    /// their ranges are recomputed first and the validators rebuilt afterwards, so the new bounds
    /// reach the rules.
    /// </summary>
    [RelayCommand]
    private void TargetChanged()
    {
        UpdateAngleHighRange();
        UpdateAngleLowRange();

        UpdateTorqueHighRange();
        UpdateTorqueLowRange();

        UpdateThresholdRange();
        UpdateShiftDownPointRange();

        UpdateAngleHighValidations();
        UpdateAngleLowValidations();

        UpdateTorqueHighValidations();
        UpdateTorqueLowValidations();

        UpdateThresholdValidations();
        UpdateShiftDownPointValidations();

        // Only on an editable page that is not the reverse page are the limit fields overwritten
        // with percentages of the new target. The ranges computed above were based on the limit
        // values as they stood before this overwrite.
        if (CanEdit && this is not ReverseParameterPageViewModel)
        {
            UpdateTargetLimits();
        }
    }

    /// <summary>
    /// In the Angle strategy the angle high minimum depends on the low limit, moving up by 1 when
    /// the two match, so only the high side needs refreshing.
    /// </summary>
    [RelayCommand]
    private void AngleLowLimitChanged()
    {
        UpdateAngleHighRange();
        UpdateAngleHighValidations();
    }

    /// <summary>
    /// The angle low maximum depends on the high limit in both the Torque and the Angle strategy.
    /// </summary>
    [RelayCommand]
    private void AngleHighLimitChanged()
    {
        UpdateAngleLowRange();
        UpdateAngleLowValidations();
    }

    /// <summary>
    /// The torque high minimum uses the low limit: in the Torque strategy only when the low limit
    /// equals the target, and in the Angle strategy always.
    /// </summary>
    [RelayCommand]
    private void TorqueLowLimitChanged()
    {
        UpdateTorqueHighRange();
        UpdateTorqueHighValidations();
    }

    /// <summary>
    /// The high limit caps the torque low range, and in the Angle strategy also the threshold and
    /// shift-down point ranges, so all three are recomputed before their rules.
    /// </summary>
    [RelayCommand]
    private void TorqueHighLimitChanged()
    {
        UpdateTorqueLowRange();
        UpdateThresholdRange();
        UpdateShiftDownPointRange();

        UpdateTorqueLowValidations();
        UpdateThresholdValidations();
        UpdateShiftDownPointValidations();
    }

    /// <summary>
    /// In the Angle strategy the shift-down point feeds the torque high minimum; in the Torque
    /// strategy this refresh reads only the target and the low limit, so the result is unchanged.
    /// </summary>
    [RelayCommand]
    private void ShiftDownPointChanged()
    {
        UpdateTorqueHighRange();
        UpdateTorqueHighValidations();
    }

    /// <summary>
    /// The threshold feeds the Angle strategy torque high minimum, together with the low limit and
    /// the shift-down point.
    /// </summary>
    [RelayCommand]
    private void ThresholdChanged()
    {
        UpdateTorqueHighRange();
        UpdateTorqueHighValidations();
    }

    #endregion

    #region Override Methods

    /// <summary>
    /// Fixed save sequence: validate, show the loader, save, toast, then run OnSaveSuccess only
    /// when the save succeeded. Subclasses change the save itself through SaveDataToTool and the
    /// follow-up through OnSaveSuccess.
    /// </summary>
    protected override async Task OnSave()
    {
        // Validates all the view fields and returns ture only if all the fields are valid
        // Errors/warnings are handled within individual fields
        if (!AreFieldsValid())
        {
            return;
        }

        AppLogger.InformationLog(
            $"Saving data is started | Mode : {(AppToolState.IsVirtualModeEnabled == true ? "Virtual" : "Tool")}");

        var isSuccess = false;
        // The finally block closes the loader even if SaveDataToTool throws; the exception then
        // propagates and no toast is shown.
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving"))
                .ConfigureAwait(false);

            isSuccess = await SaveDataToTool().ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        if (isSuccess)
        {
            AppLogger.InformationLog("Successfully saved the data");

            await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Success"));

            // By default this navigates back. On failure the page stays open with the user's
            // edits.
            await OnSaveSuccess().ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog("Failed to save the data");

            await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Failed"));
        }
    }

    /// <summary>
    /// Runs at the end of InitialiseData, after the ranges and validation rules exist, so an
    /// override can adjust either of them.
    /// </summary>
    protected virtual void OnDataInitialised() { }

    protected virtual Task OnSaveSuccess() =>
        NavigationService.GoBackAsync();

    /// <summary>
    /// Receives the full query before InitialiseData, so an override can read extra keys or set
    /// state that initialisation relies on.
    /// </summary>
    protected virtual void OnNavigationParameterReceived(IDictionary<string, object> parameters) { }

    #endregion

    #region Private Methods

    /// <summary>
    /// Order matters. The unit must be set before any torque conversion, the strategy before
    /// GetStepUiModel and the ranges, and the ETS ceiling before the shift-down point range. The
    /// ranges must exist before the validation rules that read their bounds.
    /// </summary>
    private void InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");

        _unit = (TorqueUnit)CommonSetting.TorqueDisplayUnit;
        TorqueUnit = GetDisplayUnit(_unit);
        AppLogger.InformationLog($"Torque unit : {TorqueUnit}");

        SetStepStrategy();

        // Updates the UI Model from the data we have received
        StepUiModel = GetStepUiModel();

        // Consider the ETS max torque only when the tool is ETS capable
        if (_currentStatus is { IsEtsCapable: true })
        {
            // Pistol tools get 12 when the tool maximum torque is exactly 24 and 6.3 otherwise;
            // every other tool type gets 40. The chosen value then goes through
            // GetConvertedTorqueValue so it compares directly with the shown torques.
            var etsTorque = ToolUtil.IsPistolTool(_currentStatus.ToolType)
                ? (AppToolState.ToolMaxTorque == 24f ? 12f : 6.3f)
                : 40f;
            _etsMaxTorque = GetConvertedTorqueValue(etsTorque);
        }

        AddRanges();
        AddValidationRules();

        OnDataInitialised();

        AppLogger.InformationLog("Initialise data completed");
    }

    /// <summary>
    /// The reverse page ignores the stored strategy: tubenut tools use Torque and all other tools
    /// use Angle.
    /// </summary>
    private void SetStepStrategy()
    {
        if (this is ReverseParameterPageViewModel)
        {
            StepStrategy = AppToolState.IsTubenutTool ? Strategy.Torque : Strategy.Angle;
        }
        else
        {
            // AngleWithTare is edited as Angle and TorqueWithTare as Torque, so only the Torque,
            // Angle and Delay layouts are ever shown.
            StepStrategy = PsetStep.Strategy switch
            {
                Strategy.AngleWithTare => Strategy.Angle,
                Strategy.TorqueWithTare => Strategy.Torque,
                _ => PsetStep.Strategy
            };
        }

        AppLogger.InformationLog($"Step strategy : {StepStrategy}");
    }

    /// <summary>
    /// Saves the step to the virtual mode or sends it to the tool
    /// </summary>
    protected virtual async Task<bool> SaveDataToTool()
    {
        // Built from a deep copy, so PsetStep keeps its loaded values whatever the outcome.
        var step = GetPsetStepFromUiModel();

        // In virtual mode nothing is sent and the method returns true.
        if (AppToolState.IsVirtualModeEnabled)
        {
            if (this is ReverseParameterPageViewModel)
            {
                // The reverse page keeps a single step in the virtual mode state.
                AppToolState.VirtualMode.ReverseStep = step;
            }
            else
            {
                // Replace the actual virtual step with the values sent by UI
                var index = AppToolState.VirtualMode.Steps.FindIndex(s => s.StepId == step.StepId);
                // Only an existing step with the same StepId is replaced; nothing is appended when
                // there is no match.
                if (index != -1)
                {
                    AppToolState.VirtualMode.Steps[index] = step;
                }
            }

            return true;
        }
        else
        {
            // On the tool path the step is tagged with the id received in the query, narrowed to
            // ushort.
            step.PageId = (ushort)StepId;
            // Success means SetToolMessage returned a non-null response.
            return await SetToolMessage(new PsetStepParser(), step, isSetPack: true).ConfigureAwait(false) != null;
        }
    }

    /// <summary>
    /// Turns the stored step into display strings. Torques go through GetConvertedTorqueValue,
    /// speeds through GetSpeedInPercent, acceleration through the percent converter and the timeout
    /// from milliseconds to seconds; angles are shown as stored.
    /// </summary>
    private StepUiModel GetStepUiModel()
    {
        AppLogger.InformationLog("Get step ui model is started");

        // The strategy lookup uses the raw stored strategy rather than StepStrategy, so a tare
        // variant or any other value outside the three list entries yields null.
        var stepUiModel = new StepUiModel()
        {
            Strategy =
            {
                Value = Strategies!.FirstOrDefault(s => s.Id == (int)PsetStep.Strategy)
            },
            FreeSpeed =
            {
                Value = GetSpeedInPercent(PsetStep.FreeSpeed)
            },
            Direction = Directions!.FirstOrDefault(d => d.Id == (int)PsetStep.Direction),
            Target =
            {
                Value = GetTargetValue(StepStrategy, PsetStep.Target)
            },
            AngleHightLimit =
            {
                Value = $"{PsetStep.AngleHighLimit}"
            },
            AngleLowLimit =
            {
                Value = $"{PsetStep.AngleLowLimit}"
            },
            TorqueHightLimit =
            {
                Value = $"{GetConvertedTorqueValue(PsetStep.TorqueHightLimit)}"
            },
            TorqueLowLimit =
            {
                Value = $"{GetConvertedTorqueValue(PsetStep.TorqueLowLimit)}"
            },
            TorqueThreshold =
            {
                Value = $"{GetConvertedTorqueValue(PsetStep.Threshold)}"
            },
            Acceleration =
            {
                Value = $"{ToolValueConverter.ConvertToPercent(PsetStep.Acceleration)}"
            },
            ShiftDownPoint =
            {
                Value = $"{GetConvertedTorqueValue(PsetStep.ShiftDownPoint)}"
            },
            StepTimeOut =
            {
                Value = $"{TimeConverter.ConvertMillisecondToSeconds(PsetStep.StepTimeOut)}"
            },
            ShiftDownSpeed =
            {
                Value = GetSpeedInPercent(PsetStep.ShiftDownSpeed)
            }
        };

        AppLogger.InformationLog("Get step ui model is completed");

        return stepUiModel;
    }

    /// <summary>
    /// Takes the StepUiModel and update to the pset step based on the unit and UI Value
    /// </summary>
    protected PsetStep GetPsetStepFromUiModel()
    {
        AppLogger.InformationLog("Get pset step from ui model is started");

        // The deep copy keeps the fields this page does not edit and leaves PsetStep untouched.
        var pSetStep = PsetStep.DeepCopy();

        // If prevaling is enabled we don't need to set the strategy from the user
        if (!IsPrevailingTorque)
        {
            // When prevailing torque is off, the edited strategy replaces the stored one, so a
            // step loaded as AngleWithTare or TorqueWithTare is written back as Angle or Torque.
            pSetStep.Strategy = StepStrategy;
        }

        // A failed parse leaves 0 before the percent conversion; the Validate calls in
        // AreFieldsValid run before this on save.
        float.TryParse(StepUiModel!.Acceleration.Value, out var acceleration);
        pSetStep.Acceleration = ToolValueConverter.ConvertFromPercent(acceleration);

        pSetStep.FreeSpeed = SpeedPercentToRpm(StepUiModel!.FreeSpeed.Value!);

        pSetStep.Direction = (Direction)StepUiModel.Direction.Id;

        // The target is converted according to StepStrategy. A torque target is converted from the
        // display unit; an angle or delay target is parsed as a whole number.
        pSetStep.Target = GetTargetValueInRootUnit(StepUiModel.Target.Value!, StepStrategy);
        // Angle limits take the Angle branch, so text with a fraction parses as 0 rather than
        // being rounded.
        pSetStep.AngleHighLimit = (int)GetTargetValueInRootUnit(StepUiModel.AngleHightLimit.Value!, Strategy.Angle);
        pSetStep.AngleLowLimit = (int)GetTargetValueInRootUnit(StepUiModel.AngleLowLimit.Value!, Strategy.Angle);

        pSetStep.TorqueHightLimit =
            GetTargetValueInRootUnit(StepUiModel.TorqueHightLimit.Value!, Strategy.Torque);
        pSetStep.TorqueLowLimit = GetTargetValueInRootUnit(StepUiModel.TorqueLowLimit.Value!, Strategy.Torque);
        pSetStep.Threshold = GetTargetValueInRootUnit(StepUiModel.TorqueThreshold.Value!, Strategy.Torque);
        pSetStep.ShiftDownPoint = GetTargetValueInRootUnit(StepUiModel.ShiftDownPoint.Value!, Strategy.Torque);

        // The timeout text is parsed as a whole number of seconds; a fraction or empty text fails
        // to parse and gives 0.
        ushort.TryParse(StepUiModel.StepTimeOut.Value, out var stepTimeout);
        pSetStep.StepTimeOut = (ushort)TimeConverter.ConvertSecondsToMillisecond(stepTimeout);

        pSetStep.ShiftDownSpeed = SpeedPercentToRpm(StepUiModel.ShiftDownSpeed.Value!);

        AppLogger.InformationLog("Get pset step from ui model is completed");

        return pSetStep;
    }

    /// <summary>
    /// Because &amp;&amp; short-circuits, checking stops at the first field whose Validate fails.
    /// Fields after it are not validated on this attempt and show no new errors until a later one.
    /// Enum.IsDefined rejects only values outside the Strategy enum.
    /// </summary>
    protected virtual bool AreFieldsValid()
    {
        AppLogger.InformationLog("Validating the fields");

        if (Enum.IsDefined(StepStrategy)
            && StepUiModel!.FreeSpeed.Validate()
            && StepUiModel!.Target.Validate()
            && StepUiModel!.AngleHightLimit.Validate()
            && StepUiModel!.AngleLowLimit.Validate()
            && StepUiModel!.TorqueHightLimit.Validate()
            && StepUiModel!.TorqueLowLimit.Validate()
            && StepUiModel!.TorqueThreshold.Validate()
            && StepUiModel!.Acceleration.Validate()
            && StepUiModel!.ShiftDownPoint.Validate()
            && StepUiModel!.ShiftDownSpeed.Validate()
            && StepUiModel!.StepTimeOut.Validate()
            )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The three fixed ranges must exist before AddValidationRules reads them. The remaining ranges
    /// are derived from the current UI values, so StepUiModel must already be built.
    /// </summary>
    private void AddRanges()
    {
        AppLogger.InformationLog("Adding the range values started");

        // Free speed is entered as a percent, converted by SpeedPercentToRpm on save.
        FreeSpeedRange = new RangeModel()
        {
            MinValue = 10,
            MaxValue = 110
        };

        AccelerationRange = new RangeModel()
        {
            MinValue = 5,
            MaxValue = 100
        };

        TimeoutRange = new RangeModel()
        {
            MinValue = 1,
            MaxValue = 65
        };

        UpdateTargetRange();
        UpdateAngleHighRange();
        UpdateAngleLowRange();

        UpdateTorqueHighRange();
        UpdateTorqueLowRange();

        UpdateThresholdRange();
        UpdateShiftDownPointRange();

        UpdateShiftDownSpeedRange();

        AppLogger.InformationLog("Adding the range values completed");
    }

    /// <summary>
    /// Protected so subclasses can call it again. A strategy other than Torque, Angle or Delay
    /// leaves the previous bounds in place, or the defaults of a new RangeModel.
    /// </summary>
    protected void UpdateTargetRange()
    {
        TargetRange ??= new RangeModel();

        switch (StepStrategy)
        {
            case Strategy.Torque: //Torque
                // The minimum is 0.01 before conversion. The maximum is the plain tool maximum,
                // without the 120 percent margin that TorqueHighRange allows.
                TargetRange.MinValue = GetConvertedTorqueValue(0.01f);
                TargetRange.MaxValue = GetConvertedTorqueValue(AppToolState.ToolMaxTorque);
                break;

            case Strategy.Angle: //Angle
                TargetRange.MinValue = 1;
                TargetRange.MaxValue = 32000;
                break;

            case Strategy.Delay://Delay:
                TargetRange.MinValue = 100;
                TargetRange.MaxValue = 30000;
                break;
        }
    }

    /// <summary>
    /// In the Torque strategy the angle high limit is free within fixed bounds; in the Angle
    /// strategy it must be at least the target. For example, target 100 and low 90 give a minimum
    /// of 100, while target 100 and low 100 give 101, keeping high and low apart. A Delay strategy
    /// leaves the range unchanged.
    /// </summary>
    private void UpdateAngleHighRange()
    {
        AngleHighRange ??= new RangeModel();

        if (StepStrategy == Strategy.Torque) //Torque
        {
            AngleHighRange.MinValue = 1;
            AngleHighRange.MaxValue = 32000;
        }
        else if (StepStrategy == Strategy.Angle) //Angle
        {
            float.TryParse(StepUiModel!.Target.Value, out var targetValue);
            float.TryParse(StepUiModel.AngleLowLimit.Value, out var angleLowLimit);

            AngleHighRange.MinValue = targetValue == angleLowLimit ? targetValue + 1 : targetValue;
            AngleHighRange.MaxValue = 35200;
        }
    }

    /// <summary>
    /// Mirror of UpdateAngleHighRange. In the Torque strategy the maximum is the high limit capped
    /// at 31999: a high of 40000 gives 31999 and an unparseable high gives 0. In the Angle strategy
    /// the maximum is the target, or the target minus 1 when the high limit equals it: target 100
    /// and high 100 give 99.
    /// </summary>
    private void UpdateAngleLowRange()
    {
        AngleLowRange ??= new RangeModel();

        if (StepStrategy == Strategy.Torque) //Torque
        {
            float.TryParse(StepUiModel!.AngleHightLimit.Value, out var angleHighLimit);

            AngleLowRange.MinValue = 0;
            AngleLowRange.MaxValue = Math.Min(angleHighLimit, 31999);
        }
        else if (StepStrategy == Strategy.Angle) //Angle
        {
            float.TryParse(StepUiModel!.Target.Value, out var targetValue);
            float.TryParse(StepUiModel.AngleHightLimit.Value, out var angleHighLimit);

            AngleLowRange.MinValue = 0;
            AngleLowRange.MaxValue = targetValue == angleHighLimit ? targetValue - 1 : targetValue;
        }
    }

    /// <summary>
    /// Values are rounded to two places before the equality test, so they match as shown. Torque:
    /// target 5 and low 5 give a minimum of 5 plus one converted 0.01 step, and target 5 with low 3
    /// gives 5. Angle: low 2, shift-down 3 and threshold 4 give 4, while low 5 with shift-down 3
    /// gives 5.01. Both branches use the 120 percent tool torque as the maximum.
    /// </summary>
    private void UpdateTorqueHighRange()
    {
        TorqueHighRange ??= new RangeModel();

        if (StepStrategy == Strategy.Torque) //Torque
        {
            float.TryParse(StepUiModel!.Target.Value, out var target);
            float.TryParse(StepUiModel.TorqueLowLimit.Value, out var torqueLowLimit);

            target = (float)NormaliseValue.RoundOff(target, 2);
            torqueLowLimit = (float)NormaliseValue.RoundOff(torqueLowLimit, 2);

            TorqueHighRange.MinValue = NormaliseValue.RoundOff(target == torqueLowLimit
                ? torqueLowLimit + GetConvertedTorqueValue(0.01f)
                : target, 2);

            TorqueHighRange.MaxValue = GetConvertedTorqueValue(_maxToolTorque_120percent);
        }
        else if (StepStrategy == Strategy.Angle) //Angle
        {
            float.TryParse(StepUiModel!.TorqueLowLimit.Value, out var torqueLowLimit);
            float.TryParse(StepUiModel.ShiftDownPoint.Value, out var shiftDownPoint);
            float.TryParse(StepUiModel.TorqueThreshold.Value, out var torqueThreshold);

            var minValue = torqueLowLimit >= shiftDownPoint || torqueLowLimit >= torqueThreshold
                ? torqueLowLimit + 0.01f
                : Math.Max(torqueLowLimit, Math.Max(shiftDownPoint, torqueThreshold));

            TorqueHighRange.MinValue = NormaliseValue.RoundOff(minValue, 2);
            TorqueHighRange.MaxValue = GetConvertedTorqueValue(_maxToolTorque_120percent);
        }
    }

    /// <summary>
    /// Torque: the maximum is the target, lowered by one converted 0.01 step when the high limit
    /// equals it. Angle: the maximum is the high limit minus that step, or the converted tool
    /// maximum when the high limit exceeds it.
    /// </summary>
    private void UpdateTorqueLowRange()
    {
        TorqueLowRange ??= new RangeModel();

        TorqueLowRange.MinValue = 0;
        if (StepStrategy == Strategy.Torque) //Torque
        {
            float.TryParse(StepUiModel!.Target.Value, out var target);
            float.TryParse(StepUiModel.TorqueHightLimit.Value, out var torqueHighLimit);

            target = (float)NormaliseValue.RoundOff(target, 2);
            torqueHighLimit = (float)NormaliseValue.RoundOff(torqueHighLimit, 2);

            TorqueLowRange.MaxValue = NormaliseValue.RoundOff(target == torqueHighLimit
                ? torqueHighLimit - GetConvertedTorqueValue(0.01f)
                : target, 2);
        }
        else if (StepStrategy == Strategy.Angle) //Angle
        {
            float.TryParse(StepUiModel!.TorqueHightLimit.Value, out var torqueHighLimit);

            TorqueLowRange.MaxValue = NormaliseValue.RoundOff(torqueHighLimit > GetConvertedTorqueValue(AppToolState.ToolMaxTorque) ?
                GetConvertedTorqueValue(AppToolState.ToolMaxTorque) : torqueHighLimit - GetConvertedTorqueValue(0.01f), 2);
        }
    }

    /// <summary>
    /// The minimum is 0. In the Angle strategy the threshold may reach the high limit capped at the
    /// converted tool maximum; in every other strategy it may reach the target.
    /// </summary>
    private void UpdateThresholdRange()
    {
        ThresholdRange ??= new RangeModel();

        ThresholdRange.MinValue = 0;
        if (StepStrategy == Strategy.Angle) //Angle
        {
            float.TryParse(StepUiModel!.TorqueHightLimit.Value, out var torqueHighLimit);
            ThresholdRange.MaxValue = NormaliseValue.RoundOff(
                Math.Min(torqueHighLimit, GetConvertedTorqueValue(AppToolState.ToolMaxTorque)), 2);
        }
        else //Torque
        {
            float.TryParse(StepUiModel!.Target.Value, out var target);
            ThresholdRange.MaxValue = NormaliseValue.RoundOff(target, 2);
        }
    }

    /// <summary>
    /// Uses the same caps as the threshold range, then passes them through
    /// GetMaxValueForShiftDownPoint, which can lower them to the ETS ceiling.
    /// </summary>
    private void UpdateShiftDownPointRange()
    {
        SdPointRange ??= new RangeModel();

        SdPointRange.MinValue = 0;
        if (StepStrategy == Strategy.Angle) //Angle
        {
            float.TryParse(StepUiModel!.TorqueHightLimit.Value, out var torqueHighLimit);
            // For example, a capped torque of 15 with an ETS ceiling of 12 gives a maximum of 12,
            // and a capped torque of 10 gives 10.
            SdPointRange.MaxValue =
                GetMaxValueForShiftDownPoint(
                    NormaliseValue.RoundOff(Math.Min(torqueHighLimit,
                        GetConvertedTorqueValue(AppToolState.ToolMaxTorque)), 2));
        }
        else //Torque
        {
            float.TryParse(StepUiModel!.Target.Value, out var target);
            SdPointRange.MaxValue = GetMaxValueForShiftDownPoint(NormaliseValue.RoundOff(target, 2));
        }
    }

    /// <summary>
    /// Gets the maximum value based on the ETS configuration from the pset
    /// </summary>
    /// <param name="torqueValue"></param>
    /// <returns></returns>
    private double GetMaxValueForShiftDownPoint(double torqueValue)
    {
        // When ETS is disabled or ETS not capable then use the torque directly
        if (CommonSetting!.ETSMode != ETSMode.Direct && _currentStatus is { IsEtsCapable: true })
        {
            // Check the calculated shift down point torque is greater than ETS max torque
            return torqueValue < _etsMaxTorque ? torqueValue : _etsMaxTorque;
        }

        return torqueValue;
    }

    /// <summary>
    /// Shift-down speed may not exceed free speed or 100. A free speed of 80 gives 10 to 80, and
    /// 110 gives 10 to 100. Free speed is parsed as ushort, so a fractional or empty value gives a
    /// maximum of 0.
    /// </summary>
    private void UpdateShiftDownSpeedRange()
    {
        SdSpeedRange ??= new RangeModel();

        ushort.TryParse(StepUiModel!.FreeSpeed.Value, out var freeSpeed);

        SdSpeedRange.MinValue = 10;
        SdSpeedRange.MaxValue = NormaliseValue.RoundOff(Math.Min((ushort)100, freeSpeed), 2);
    }

    /// <summary>
    /// Fixed-range fields get their rules appended once, without Clear, which relies on
    /// GetStepUiModel having just created a fresh StepUiModel. Dependent fields go through the
    /// Update*Validations methods, which clear and rebuild. The number and decimal validator
    /// instances are shared between lists.
    /// </summary>
    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding the validation rules started");

        var validatorNumber = new NumberValidator()
        {
            ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number")
        };

        var validatorDecimal = new DecimalValidator()
        {
            ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal")
        };
        var required = LocalizationService.GetValue("Error_Common_Required");
        var greaterEqualMsg = LocalizationService.GetValue("Error_Common_GreaterEqual");
        var lesserEqualMsg = LocalizationService.GetValue("Error_Common_LesserEqual");

        // Required, then numeric format, then the whole-number rule, because SpeedPercentToRpm
        // parses with int.TryParse, then the bounds.
        var freespeedValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator() { ErrorMessage = string.Format(required!, LocalizationService.GetValue("ReverseParameterPage_Reverse_Speed"))
            },
            validatorNumber, validatorDecimal,
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = FreeSpeedRange!.MinValue,
                ErrorMessage = string.Format(greaterEqualMsg!, FreeSpeedRange!.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = FreeSpeedRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMsg!, FreeSpeedRange.MaxValue)
            }
        };

        StepUiModel!.FreeSpeed.Validations.AddRange(freespeedValidation, NotifyCollectionChangedAction.Add);

        // Acceleration is parsed as float on save, so this list has no whole-number rule.
        var accelerationValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator() { ErrorMessage =
                string.Format(required!, LocalizationService.GetValue("StepPage_Acceleration"))
            },
            validatorNumber,
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = AccelerationRange!.MinValue,
                ErrorMessage = string.Format(greaterEqualMsg!, AccelerationRange!.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = AccelerationRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMsg!, AccelerationRange.MaxValue)
            }
        };

        StepUiModel!.Acceleration.Validations.AddRange(accelerationValidation, NotifyCollectionChangedAction.Add);

        // The timeout is parsed as ushort on save, which is why the whole-number rule is included.
        var timeoutValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator() { ErrorMessage = string.Format(required!, LocalizationService.GetValue("StepPage_Step_Timeout"))
            },
            validatorNumber, validatorDecimal,
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = TimeoutRange!.MinValue,
                ErrorMessage = string.Format(greaterEqualMsg!, TimeoutRange!.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = TimeoutRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMsg!, TimeoutRange.MaxValue)
            }
        };

        StepUiModel!.StepTimeOut.Validations.AddRange(timeoutValidation, NotifyCollectionChangedAction.Add);

        UpdateTargetValidations();
        UpdateAngleHighValidations();
        UpdateAngleLowValidations();
        UpdateTorqueHighValidations();
        UpdateTorqueLowValidations();
        UpdateThresholdValidations();
        UpdateShiftDownPointValidations();
        UpdateShiftDownSpeedValidations();

        AppLogger.InformationLog("Adding the validation rules completed");
    }

    /// <summary>
    /// Protected and clears first, so it can be called again whenever TargetRange or StepStrategy
    /// changes.
    /// </summary>
    protected void UpdateTargetValidations()
    {
        StepUiModel!.Target.Validations.Clear();

        var targetValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator() { ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Required"),
                 LocalizationService.GetValue("StepPage_Target"))
            },
            new NumberValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") }
        };

        // GetTargetValueInRootUnit parses angle and delay targets with int.TryParse, so only they
        // get the whole-number rule; torque targets may carry decimals.
        if (StepStrategy == Strategy.Angle || StepStrategy == Strategy.Delay)
        {
            targetValidation.Add(new DecimalValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") });
        }

        targetValidation.Add(new GreaterThanOrEqualToValidator()
        {
            MinimumValue = TargetRange!.MinValue,
            ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), TargetRange.MinValue)
        });

        targetValidation.Add(new LesserThanOrEqualToValidator()
        {
            MaximumValue = TargetRange.MaxValue,
            ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), TargetRange.MaxValue)
        });


        StepUiModel!.Target.Validations.AddRange(targetValidation, NotifyCollectionChangedAction.Add);
    }

    /// <summary>
    /// Rebuilt whenever AngleHighRange changes. The whole-number rule matches the int parse applied
    /// to angle limits on save.
    /// </summary>
    private void UpdateAngleHighValidations()
    {
        StepUiModel!.AngleHightLimit.Validations.Clear();

        var angleHightValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator()
            { ErrorMessage =
                string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("StepPage_Angle_Hight"))
            },
            new NumberValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new DecimalValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") },
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = AngleHighRange!.MinValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), AngleHighRange.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = AngleHighRange.MaxValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), AngleHighRange.MaxValue)
            }
        };

        StepUiModel!.AngleHightLimit.Validations.AddRange(angleHightValidation, NotifyCollectionChangedAction.Add);
    }

    private void UpdateAngleLowValidations()
    {
        StepUiModel!.AngleLowLimit.Validations.Clear();

        var angleLowValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator()
            { ErrorMessage =
                string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("StepPage_Angle_Low"))
            },
            new NumberValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new DecimalValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") },
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = AngleLowRange!.MinValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), AngleLowRange.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = AngleLowRange.MaxValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), AngleLowRange.MaxValue)
            }
        };

        StepUiModel!.AngleLowLimit.Validations.AddRange(angleLowValidation, NotifyCollectionChangedAction.Add);
    }

    /// <summary>
    /// Torque fields have no whole-number rule because they are parsed as float. Protected so
    /// subclasses can rebuild the rules after changing TorqueHighRange.
    /// </summary>
    protected void UpdateTorqueHighValidations()
    {
        StepUiModel!.TorqueHightLimit.Validations.Clear();

        var torqueHightValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator()
            { ErrorMessage =
                string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("StepPage_Torque_Hight"))
            },
            new NumberValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = TorqueHighRange!.MinValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), TorqueHighRange.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = TorqueHighRange.MaxValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), TorqueHighRange.MaxValue)
            }
        };

        StepUiModel!.TorqueHightLimit.Validations.AddRange(torqueHightValidation, NotifyCollectionChangedAction.Add);
    }

    /// <summary>
    /// Same shape as the torque high rules, bounded by TorqueLowRange and rebuilt after the target
    /// or the torque high limit changes.
    /// </summary>
    private void UpdateTorqueLowValidations()
    {
        StepUiModel!.TorqueLowLimit.Validations.Clear();

        var torqueLowValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator()
            { ErrorMessage =
                string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("StepPage_Torque_Low"))
            },
            new NumberValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = TorqueLowRange!.MinValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), TorqueLowRange.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = TorqueLowRange.MaxValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), TorqueLowRange.MaxValue)
            }
        };

        StepUiModel!.TorqueLowLimit.Validations.AddRange(torqueLowValidation, NotifyCollectionChangedAction.Add);
    }

    /// <summary>
    /// Bounded by ThresholdRange and rebuilt after the target or the torque high limit changes.
    /// </summary>
    private void UpdateThresholdValidations()
    {
        StepUiModel!.TorqueThreshold.Validations.Clear();

        var thresholdValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator()
            { ErrorMessage =
                string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("StepPage_Torque_Threshold"))
            },
            new NumberValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = ThresholdRange!.MinValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), ThresholdRange.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = ThresholdRange.MaxValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), ThresholdRange.MaxValue)
            }
        };

        StepUiModel!.TorqueThreshold.Validations.AddRange(thresholdValidation, NotifyCollectionChangedAction.Add);
    }

    /// <summary>
    /// Bounded by SdPointRange, whose maximum may already be lowered to the ETS ceiling.
    /// </summary>
    private void UpdateShiftDownPointValidations()
    {
        StepUiModel!.ShiftDownPoint.Validations.Clear();

        var shiftDownPointValidation = new List<IValidationRule<string>>()
        {
            new RequiredValidator()
            { ErrorMessage =
                  string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("StepPage_Shift_Down_Point"))
            },
            new NumberValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new GreaterThanOrEqualToValidator()
            {
                MinimumValue = SdPointRange!.MinValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), SdPointRange.MinValue)
            },
            new LesserThanOrEqualToValidator()
            {
                MaximumValue = SdPointRange.MaxValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), SdPointRange.MaxValue)
            }
        };

        StepUiModel!.ShiftDownPoint.Validations.AddRange(shiftDownPointValidation, NotifyCollectionChangedAction.Add);
    }

    /// <summary>
    /// Bounded by SdSpeedRange and rebuilt after free speed changes; whole numbers only, because
    /// SpeedPercentToRpm parses with int.TryParse.
    /// </summary>
    private void UpdateShiftDownSpeedValidations()
    {
        StepUiModel!.ShiftDownSpeed.Validations.Clear();

        var shiftDownValidation = new List<IValidationRule<string>>()
        {
             new RequiredValidator()
             { ErrorMessage =
                 string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("StepPage_Shift_Down_Speed"))
             },
             new NumberValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
             new DecimalValidator() { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") },
             new GreaterThanOrEqualToValidator()
             {
                 MinimumValue = SdSpeedRange!.MinValue,
                 ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), SdSpeedRange.MinValue)
             },
             new LesserThanOrEqualToValidator()
             {
                 MaximumValue = SdSpeedRange.MaxValue,
                 ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), SdSpeedRange.MaxValue)
             }
        };

        StepUiModel!.ShiftDownSpeed.Validations.AddRange(shiftDownValidation, NotifyCollectionChangedAction.Add);
    }

    /// <summary>
    /// Pre-fills the limit fields from the new target using the percentage constants. A Delay
    /// strategy changes nothing, and an unparseable target counts as 0.
    /// </summary>
    private void UpdateTargetLimits()
    {
        float.TryParse(StepUiModel!.Target.Value, out var target);

        //Torque
        if (StepStrategy == Strategy.Torque)
        {
            // Torque results are written in the same unit as the target, since both come from the
            // display text.
            StepUiModel.TorqueHightLimit.Value = $"{ToolValueConverter.GetValueInPercent(target, TorqueHighLimitPercent)}";
            StepUiModel.TorqueLowLimit.Value = $"{ToolValueConverter.GetValueInPercent(target, TorqueLowLimitPercent)}";

            StepUiModel.TorqueThreshold.Value = $"{ToolValueConverter.GetValueInPercent(target, ThresholdPercent)}";
            StepUiModel.ShiftDownPoint.Value = $"{ToolValueConverter.GetValueInPercent(target, ShiftDownPointPercent)}";
        }
        else if (StepStrategy == Strategy.Angle)//Angle
        {
            // Angle results are truncated to int so they pass the whole-number rule and the int
            // parse on save.
            StepUiModel.AngleHightLimit.Value = $"{(int)ToolValueConverter.GetValueInPercent(target, AngleHighLimitPercent)}";
            StepUiModel.AngleLowLimit.Value = $"{(int)ToolValueConverter.GetValueInPercent(target, AngleLowLimitPercent)}";
        }
    }

    /// <summary>
    /// Converts the input value based on the torque unit
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private double GetConvertedTorqueValue(float value)
    {
        // Converts using the unit chosen in InitialiseData. It is applied to stored torques, fixed
        // torque bounds and the ETS ceiling.
        return TorqueUnitConverter.GetConvertedValue(value, _unit);
    }

    /// <summary>
    /// Returns the target value in string based on the strategy
    /// </summary>
    /// <param name="strategy"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    private string GetTargetValue(Strategy strategy, float value)
    {
        switch (strategy)
        {
            case Strategy.Torque:
                return $"{GetConvertedTorqueValue(value)}";

            case Strategy.Angle:
            case Strategy.Delay:
                return $"{value}"; //No unit conversion
        }

        // Any strategy other than Torque, Angle or Delay gives an empty target text.
        return string.Empty;
    }

    /// <summary>
    /// Converts based on the conversion based on the Strategy
    /// </summary>
    /// <param name="value"></param>
    /// <param name="strategy"></param>
    /// <returns></returns>
    /// <exception cref="NotImplementedException"></exception>
    private float GetTargetValueInRootUnit(string? value, Strategy strategy)
    {
        // Conversion used for saving. The torque branch reads the unit from CommonSetting, the
        // same source InitialiseData used for _unit.
        switch (strategy)
        {
            // Convert the value from the display unit to root unit
            case Strategy.Torque:

                // An unparseable value becomes 0 before conversion.
                float.TryParse(value, out var torque);
                return TorqueUnitConverter.GetRootValue(torque, (TorqueUnit)CommonSetting!.TorqueDisplayUnit);

            // This values are in fixed unit, no convertion needed
            case Strategy.Angle:
            case Strategy.Delay:

                int.TryParse(value, out var result);
                return result;

            default:
                // Any other strategy throws. GetPsetStepFromUiModel passes StepStrategy, which
                // SetStepStrategy has already folded from the tare variants.
                throw new NotImplementedException("strategy");
        }
    }

    private string GetSpeedInPercent(ushort value)
    {
        // The motor maximum speed is passed on even when the status is null.
        return $"{ToolValueConverter.SpeedInPercent(value, _currentStatus?.MotorMaxSpeed)}";
    }

    /// <summary>
    /// Text that fails int parsing counts as 0 percent; the result is narrowed to ushort.
    /// </summary>
    protected ushort SpeedPercentToRpm(string value)
    {
        int.TryParse(value, out var speed);

        // Convert `uint?` to `float?` by handling null propagation
        float? motorMaxSpeedFloat = _currentStatus?.MotorMaxSpeed is uint speedValue ? speedValue : null;

        return (ushort)ToolValueConverter.SpeedPercentToRpm(speed, motorMaxSpeedFloat);
    }

    protected string GetDisplayUnit(TorqueUnit unit)
    {
        return TorqueUnitConverter.GetDisplayUnit(unit, LocalizationService);
    }

    #endregion

    #region Interface Implementations

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");

        // Read even when the step keys are absent, and before InitialiseData, so
        // GetPsetStepFromUiModel sees the flag.
        if (query.ContainsKey("IsPrevailingTorque"))
        {
            IsPrevailingTorque = (bool)query["IsPrevailingTorque"];
        }

        // Initialisation runs only when all three step keys are present. Otherwise StepUiModel
        // stays null, and the commands and save path, which dereference it, must not run.
        if (query.ContainsKey("StepId") && query.ContainsKey("CommonStepData") && query.ContainsKey("StepData"))
        {
            // Get the data sent from the sequance page
            StepId = (int)query["StepId"];
            // These direct casts throw InvalidCastException if a value has another type.
            CommonSetting = (CommonSetting)query["CommonStepData"];
            PsetStep = (PsetStep)query["StepData"];

            // Runs before InitialiseData so overrides can act on extra query keys first.
            OnNavigationParameterReceived(query);

            InitialiseData();
        }
    }

    #endregion
}
