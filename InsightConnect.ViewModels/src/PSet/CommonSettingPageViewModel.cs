/*
 * Lets the user edit the settings shared by all steps of one pset and writes them back either to
 * the connected tool or to the in-memory virtual-mode state. Navigation delivers the pset's common
 * setting, its steps, its reverse step and a prevailing-torque flag through
 * OnApplyQueryAttributes, which then calls InitialiseData. InitialiseData fills an editable UI
 * model, then AddRanges, then AddValidationRules. On save, OnSave validates the fields and
 * SaveDataToTool sends the common setting, then the tubenut reverse step if it changed, then each
 * pset step if a shared step field changed. The original common setting is kept unchanged so later
 * comparisons can detect edits.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Constants;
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
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.UiModels;
using InsightConnect.Models.UiModels.PSet;
using CommonSetting = InsightConnect.Models.PageParsers.QX.Pset.CommonSetting;

namespace InsightConnect.ViewModels.PSet;

public partial class CommonSettingPageViewModel : BaseEditPageViewModel
{
    /// <summary>
    /// Source of tool type, virtual-mode switch and data, tool limits and current status.
    /// </summary>
    private readonly IAppToolState _appToolState;

    /// <summary>
    /// Read once in the constructor; the speed conversions in InitialiseData and
    /// GetCommonSettingFromUiModel use this captured value and accept it being null.
    /// </summary>
    private readonly CurrentStatus _currentStatus;

    /// <summary>
    /// Base page id of the pset. The pset steps are written to the pages after it, and the reverse
    /// step to a page offset by ToolConstants.ReverseStepId.
    /// </summary>
    private int _stepId;

    /// <summary>
    /// The setting as received from navigation. Saving works on a deep copy, so this stays the
    /// reference for CanUpdateTubenutReverseStep.
    /// </summary>
    private CommonSetting _commonSetting = null!;

    /// <summary>
    /// Steps of the pset, cast with `as`, so any page that is not a PsetStep becomes a null entry.
    /// GetStepData reads one representative step from this list.
    /// </summary>
    private List<PsetStep> _steps = null!;

    /// <summary>
    /// Reverse step of a tubenut pset. InitialiseData shows its values, and SaveDataToTool
    /// overwrites its fields before sending it.
    /// </summary>
    private PsetStep _reverseStep = null!;

    /// <summary>
    /// The generated properties drive which groups of fields are shown and which groups
    /// AreFieldsValid checks.
    /// </summary>
    [ObservableProperty]
    private bool _isTubenutTool;

    [ObservableProperty]
    private bool _isEtsTool;

    [ObservableProperty]
    private bool _canShowControllerParameters;

    [ObservableProperty]
    private bool _autoJumpPset;

    /// <summary>
    /// Chooses the representative step (index 1 instead of 0) and makes the save rewrite the
    /// strategies of steps 0 to 2. When true, the list needs at least three steps.
    /// </summary>
    [ObservableProperty]
    private bool _isPrevailingTorque;

    /// <summary>
    /// Replaced by InitialiseData, and all validation rules are attached to that new instance.
    /// </summary>
    [ObservableProperty]
    private CommonSettingUiModel _commonSettingUiModel = null!;

    /// <summary>
    /// Pickers match their items to stored values by Id, which is the integer value of the matching
    /// enum.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<TitleId> _units = null!;

    [ObservableProperty]
    private ObservableCollection<TitleId> _audibleAlerts = null!;

    [ObservableProperty]
    private ObservableCollection<TitleId> _tareCompensations = null!;

    [ObservableProperty]
    private ObservableCollection<TitleId> _etsModes = null!;

    /// <summary>
    /// False for old QX tool types, which hides the current plausibility fields and keeps them out
    /// of validation and saving.
    /// </summary>
    [ObservableProperty]
    private bool _canDisplayCurrentPlausibility;
    
    /// <summary>
    /// Each range supplies both the bounds and the bound values in the error messages of the
    /// validators built in AddValidationRules.
    /// </summary>
    [ObservableProperty]
    private RangeModel _batchCountRange = null!;

    [ObservableProperty]
    private RangeModel _cycleDelayRange = null!;

    [ObservableProperty]
    private RangeModel _configRange = null!;

    [ObservableProperty]
    private RangeModel _reverseTorqueRange = null!;

    [ObservableProperty]
    private RangeModel _reverseForwardSpeedRange = null!;

    [ObservableProperty]
    private RangeModel _resetConfigRange = null!;

    [ObservableProperty]
    private RangeModel _socketSelectionRange = null!;

    [ObservableProperty]
    private RangeModel _currentPlausibilityRange = null!;

    public CommonSettingPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger,
        localizationService)
    {
        // The option lists below are built once per view model. InitialiseData selects entries
        // from them by Id, so an unknown stored value gives a null selection.
        _appToolState = appToolState;
        Units = new ObservableCollection<TitleId>
        {
            new()
            {
                // Each torque unit's title is the display text from TorqueUnitConverter. Its Id
                // must equal the byte stored in TorqueDisplayUnit, which
                // GetCommonSettingFromUiModel casts back.
                Id = (int)TorqueUnit.Nm,
                Title = TorqueUnitConverter.GetDisplayUnit(TorqueUnit.Nm, LocalizationService),
            },
            new()
            {
                Id = (int)TorqueUnit.Ft_lbs,
                Title = TorqueUnitConverter.GetDisplayUnit(TorqueUnit.Ft_lbs, LocalizationService),
            },
            new()
            {
                Id = (int)TorqueUnit.In_lbs,
                Title = TorqueUnitConverter.GetDisplayUnit(TorqueUnit.In_lbs, LocalizationService),
            },
            new()
            {
                Id = (int)TorqueUnit.d_Nm,
                Title = TorqueUnitConverter.GetDisplayUnit(TorqueUnit.d_Nm, LocalizationService),
            },
        };
        // The same localized "Off" text labels the Off entry of both the audible alert and the
        // tare compensation lists.
        var offTitle = LocalizationService.GetValue("Common_Off");
        AudibleAlerts = new ObservableCollection<TitleId>
        {
            new()
            {
                Id = (int)AudibleAlert.Off,
                Title = offTitle,
            },
            new()
            {
                Id = (int)AudibleAlert.FailedCycle,
                Title = LocalizationService.GetValue("Common_AudibleAlert_FailedCycle"),
            },
            new()
            {
                Id = (int)AudibleAlert.BatchComplete,
                Title = LocalizationService.GetValue("Common_AudibleAlert_BatchComplete"),
            },
        };
        // Index 0 is the Off entry. InitialiseData falls back to it when a non-prevailing-torque
        // pset has no matching tare value.
        TareCompensations = new ObservableCollection<TitleId>
        {
            new()
            {
                Id = (int)TareCompensation.Off,
               Title = offTitle,
            },
            new()
            {
                Id = (int)TareCompensation.Average,
                Title = LocalizationService.GetValue("Tare_Compensation_Average"),
            },
            new()
            {
                Id = (int)TareCompensation.Peak,
                Title = LocalizationService.GetValue("Tare_Compensation_Peak")
            },
        };
        // Only shown and validated when the tool reports ETS capability.
        EtsModes = new ObservableCollection<TitleId>
        {
            new()
            {
                Id = (int)ETSMode.Direct,
                Title = LocalizationService.GetValue("Common_ETSMode_Direct"),
            },
            new()
            {
                Id = (int)ETSMode.Ergonomic,
                Title = LocalizationService.GetValue("Common_ETSMode_Ergonomic"),
            },
            new()
            {
                Id = (int)ETSMode.Performance,
                Title = LocalizationService.GetValue("Common_ETSMode_Performance"),
            },
            new()
            {
                Id = (int)ETSMode.Productivity,
                Title = LocalizationService.GetValue("Common_ETSMode_Productivity"),
            },
        };
        // Captured after the lists so the field is set before any navigation data arrives.
        _currentStatus = _appToolState.CurrentStatus;
    }

    /// <summary>
    /// Invalid input returns at once with no loader and no message. The field validators are
    /// expected to show the reason themselves.
    /// </summary>
    protected override async Task OnSave()
    {
        if (!AreFieldsValid())
        {
            return;
        }

        // The log entry records whether the save goes to the virtual-mode state or to the physical
        // tool.
        AppLogger.InformationLog(
            $"Saving data is started | Mode : {(_appToolState.IsVirtualModeEnabled ? "Virtual" : "Tool")}");
        var isSuccess = false;
        try
        {
            // The finally block dismisses the loader even when SaveDataToTool throws, and the
            // exception still propagates after that.
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving"))
                .ConfigureAwait(false);
            isSuccess = await SaveDataToTool().ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        // Only a successful save leaves the page. On failure the user stays on the page with the
        // edited values intact and can retry.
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

    /// <summary>
    /// Needs _commonSetting, _steps, _reverseStep and IsPrevailingTorque set first, because the
    /// representative step and the reverse step values are read here.
    /// </summary>
    private void InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");
        // Null when there are no steps. The step-based fields then keep their defaults, and the
        // tare entry may still be defaulted below.
        var psetStep = GetStepData();
        CommonSettingUiModel = new CommonSettingUiModel
        {
            TorqueUnit = Units.FirstOrDefault(u => u.Id == _commonSetting.TorqueDisplayUnit),
            BatchCount = { Value = $"{_commonSetting.TotalGang}" },
            CycleDelay =
            {
                Value = $"{TimeConverter.ConvertMillisecondToSeconds(_commonSetting.CycleDelay)}",
            },
            Config = { Value = $"{_commonSetting.NextConfiguration}" },
            ReverseTargetTorque =
                {
                    Value =
                        $"{TorqueUnitConverter.GetConvertedValue(_reverseStep.Target, (TorqueUnit)_commonSetting.TorqueDisplayUnit)}",
                },
            ReverseForwardSpeed =
                {
                    Value =
                        $"{ToolValueConverter.SpeedInPercent((int)_reverseStep.FreeSpeed, _currentStatus?.MotorMaxSpeed)}",
                },
            IsAssemblyComplete = _commonSetting.IsAssemblyComplete,
            ResetConfigTo = { Value = $"{_commonSetting.ResetConfigId}" },
            SocketSelection = { Value = $"{_commonSetting.IoInterlock}" },
            EtsMode = EtsModes.FirstOrDefault(e => e.Id == (int)_commonSetting.ETSMode)
        };
        // A stored next configuration of 0 means auto-jump is off. For example, 5 turns it on and
        // the Config field shows "5".
        AutoJumpPset = _commonSetting.NextConfiguration > 0;
        IsTubenutTool = _appToolState.IsTubenutTool;
        // Controller parameters are only for ControllerQG6, which also limits the Config range to
        // 8 instead of 32 in AddRanges.
        CanShowControllerParameters = _appToolState.ToolType == ToolType.ControllerQG6;
        IsEtsTool = _currentStatus?.IsEtsCapable == true;
        // The batch decrement, audible alert and tare compensation values are shared by all steps,
        // so they are read from the single representative step.
        if (psetStep is not null)
        {
            CommonSettingUiModel.IsBatchDecrement = psetStep.IsBatchDecrementEnabled;
            CommonSettingUiModel.AudibleAlert = AudibleAlerts.FirstOrDefault(a => a.Id == (int)psetStep.AudibleAlert);
            CommonSettingUiModel.TareCompensation =
                TareCompensations.FirstOrDefault(t => t.Id == (int)psetStep.TareCompensation);
        }
        // For non-prevailing-torque psets the tare choice is not validated. Defaulting it to Off
        // here keeps the non-null reads in the save loop and in CanUpdateStepData valid.
        // Prevailing-torque psets keep a null and must pick a value.
        if (!IsPrevailingTorque && CommonSettingUiModel.TareCompensation is null)
        {
            CommonSettingUiModel.TareCompensation = TareCompensations[0];
        }

        CanDisplayCurrentPlausibility = !ToolUtil.IsOldQxTool(_appToolState.ToolType);
        // The plausibility values are loaded even when the section is hidden, but they are saved
        // only when it is shown.
        CommonSettingUiModel.IsCPEnabled = _commonSetting.IsCPEnabled;
        CommonSettingUiModel.CPLowLimit.Value = $"{_commonSetting.CPLowLimit}";
        CommonSettingUiModel.CPHighLimit.Value = $"{_commonSetting.CPHighLimit}";

        // Ranges must exist before the validation rules, which read their bounds.
        AddRanges();
        AddValidationRules();
        AppLogger.InformationLog("Initialise data completed");
    }

    /// <summary>
    /// Returns false at once if the common setting write to the tool fails, so no step is sent
    /// after that failure.
    /// </summary>
    private async Task<bool> SaveDataToTool()
    {
        // Saving common setting
        var commonSetting = GetCommonSettingFromUiModel();
        bool isSuccess;
        // In virtual mode the edited setting replaces the stored one directly, and no page id is
        // assigned.
        if (_appToolState.IsVirtualModeEnabled)
        {
            _appToolState.VirtualMode.CommonSetting = commonSetting;
            isSuccess = true;
        }
        else
        {
            commonSetting.PageId = (ushort)_stepId;
            // A null reply from SetToolMessage counts as a failed write.
            isSuccess = await SetToolMessage(new CommonSettingParser(), commonSetting, isSetPack: true)
                            .ConfigureAwait(false)
                        is not null;
            if (!isSuccess)
            {
                return false;
            }
        }

        // Saving Tubenut reverse step
        var stepParser = new PsetStepParser();
        // Runs only for tubenut tools whose reverse torque or speed text differs from the stored
        // threshold or speed formatted as text.
        if (CanUpdateTubenutReverseStep())
        {
            // Example: with ToolConstants.ReverseStepId as R, the reverse step of pset page 10
            // goes to page 10 + R.
            _reverseStep.PageId = (ushort)(_stepId + ToolConstants.ReverseStepId);
            // One converted speed is used for both the shift-down and free speed of the reverse
            // step.
            var speed = (ushort)commonSetting.TubenutReverseSpeed;
            _reverseStep.Target = commonSetting.TubenutTorqueThreshold;
            // The high limit is derived from the new threshold through GetValueInPercent with 120.
            _reverseStep.TorqueHightLimit =
                (float)ToolValueConverter.GetValueInPercent(commonSetting.TubenutTorqueThreshold, 120);
            _reverseStep.ShiftDownSpeed = speed;
            _reverseStep.FreeSpeed = speed;
            // These two values are fixed here regardless of what the user entered.
            _reverseStep.AngleHighLimit = 400;
            _reverseStep.Acceleration = 0.9f;
            isSuccess = await SetToolMessage(stepParser, _reverseStep, isSetPack: true)
                .ConfigureAwait(false)
                is not null;
        }

        // If no shared step field changed, the steps are not resent. The result of the earlier
        // writes, including the reverse step, is then returned.
        if (!CanUpdateStepData())
        {
            return isSuccess;
        }

        // Needs at least three steps. Example: tare Off gives Angle, Angle, Torque; Average or
        // Peak gives AngleWithTare, AngleWithTare, TorqueWithTare.
        if (IsPrevailingTorque)
        {
            // Non-null here because AreFieldsValid requires a tare choice for prevailing-torque
            // psets.
            var tareId = CommonSettingUiModel.TareCompensation!.Id;
            var tareStrategy1 = Strategy.Angle;
            var tareStrategy2 = Strategy.Torque;
            if (tareId != (int)TareCompensation.Off)
            {
                tareStrategy1 = Strategy.AngleWithTare;
                tareStrategy2 = Strategy.TorqueWithTare;
            }

            _steps[0].Strategy = tareStrategy1;
            _steps[1].Strategy = tareStrategy1;
            _steps[2].Strategy = tareStrategy2;
        }

        // Saving Pset steps data
        for (var i = 0; i < _steps.Count; i++)
        {
            var step = _steps[i];
            // Pages follow the base id. Example: _stepId 10 with three steps writes pages 11, 12
            // and 13.
            step.PageId = (ushort)(i + _stepId + 1);
            step.IsBatchDecrementEnabled = CommonSettingUiModel.IsBatchDecrement;
            // Every step gets the same batch decrement, alert and tare values. AudibleAlert is
            // non-null because AreFieldsValid requires it.
            step.AudibleAlert = (AudibleAlert)CommonSettingUiModel.AudibleAlert!.Id;
            step.TareCompensation = (TareCompensation)CommonSettingUiModel.TareCompensation!.Id;
            if (_appToolState.IsVirtualModeEnabled)
            {
                // Virtual mode replaces the step at the same index in the stored step list.
                _appToolState.VirtualMode.Steps[i] = step;
                isSuccess = true;
            }
            else
            {
                isSuccess = await SetToolMessage(stepParser, step, isSetPack: true)
                    .ConfigureAwait(false)
                    is not null;
                // The first failed step write stops the loop, so later steps keep their old values
                // on the tool.
                if (!isSuccess)
                {
                    break;
                }
            }
        }

        return isSuccess;
    }

    /// <summary>
    /// Compares the representative step with the three shared UI fields. With no steps it returns
    /// false, so the save loop never runs on an empty list.
    /// </summary>
    private bool CanUpdateStepData()
    {
        var psetStep = GetStepData();
        if (psetStep is null)
        {
            return false;
        }

        return psetStep.IsBatchDecrementEnabled != CommonSettingUiModel.IsBatchDecrement ||
               (int)psetStep.AudibleAlert != CommonSettingUiModel.AudibleAlert!.Id ||
               (int)psetStep.TareCompensation != CommonSettingUiModel.TareCompensation!.Id;
    }

    /// <summary>
    /// Compares text forms, so a value that formats differently (for example "5" against "5.0")
    /// counts as changed.
    /// </summary>
    private bool CanUpdateTubenutReverseStep()
    {
        return IsTubenutTool && ($"{_commonSetting.TubenutTorqueThreshold}" !=
                                 CommonSettingUiModel.ReverseTargetTorque.Value ||
                                 $"{_commonSetting.TubenutReverseSpeed}" !=
                                 CommonSettingUiModel.ReverseForwardSpeed.Value);
    }

    /// <summary>
    /// Picks the step whose values represent the shared fields: the first step normally, and the
    /// second step (index 1) for prevailing-torque psets.
    /// </summary>
    private PsetStep? GetStepData()
    {
        // Null or empty lists both give null, which callers treat as "no step data".
        if (_steps == null || _steps?.Count == 0)
        {
            return null;
        }

        if (!IsPrevailingTorque)
        {
            return _steps.First();
        }

        return _steps[1];
    }

    /// <summary>
    /// Builds the setting to save from a deep copy, so _commonSetting keeps the loaded values for
    /// comparison. Each TryParse result is ignored, and a failed parse yields 0. The fields were
    /// validated first, so this only happens for hidden groups, which are skipped anyway.
    /// </summary>
    private CommonSetting GetCommonSettingFromUiModel()
    {
        AppLogger.InformationLog("Get common setting from ui model is started");
        var setting = _commonSetting.DeepCopy();
        // Example: "12" gives 12. Text over 255 fails the byte parse and would give 0, but
        // validation already caps the batch count at 99.
        _ = byte.TryParse(CommonSettingUiModel.BatchCount.Value, out var batchCount);
        setting.TorqueDisplayUnit = (byte)CommonSettingUiModel.TorqueUnit!.Id;
        setting.TotalGang = batchCount;
        _ = double.TryParse(CommonSettingUiModel.CycleDelay.Value, out var seconds);
        // Seconds, which may be fractional, are stored as whole milliseconds in a uint.
        setting.CycleDelay = (uint)TimeConverter.ConvertSecondsToMillisecond(seconds);
        // Next Configuration
        if (AutoJumpPset)
        {
            _ = byte.TryParse(CommonSettingUiModel.Config.Value, out var pset);
            setting.NextConfiguration = pset;
        }
        else
        {
            // Turning auto-jump off clears the next configuration to 0, which InitialiseData reads
            // back as "off".
            setting.NextConfiguration = 0;
        }

        // Tubenut Setting
        if (IsTubenutTool)
        {
            // The torque is entered in the selected display unit and stored in the root unit. The
            // speed is entered as a percent and stored as rpm of the captured motor maximum.
            _ = float.TryParse(CommonSettingUiModel.ReverseTargetTorque.Value, out var torque);
            _ = int.TryParse(CommonSettingUiModel.ReverseForwardSpeed.Value, out var percentage);
            setting.TubenutTorqueThreshold =
                TorqueUnitConverter.GetRootValue(torque, (TorqueUnit)setting.TorqueDisplayUnit);
            setting.TubenutReverseSpeed =
                (ushort)ToolValueConverter.SpeedPercentToRpm(percentage, _currentStatus?.MotorMaxSpeed);
        }

        // Controller Setting
        if (CanShowControllerParameters)
        {
            setting.IsAssemblyComplete = CommonSettingUiModel.IsAssemblyComplete;
            _ = byte.TryParse(CommonSettingUiModel.ResetConfigTo.Value, out var resetConfigTo);
            setting.ResetConfigId = resetConfigTo;
            _ = byte.TryParse(CommonSettingUiModel.SocketSelection.Value, out var socketSelection);
            setting.IoInterlock = socketSelection;
        }

        if (IsEtsTool)
        {
            // Non-null because AreFieldsValid requires an ETS mode whenever IsEtsTool is true.
            setting.ETSMode = (ETSMode)CommonSettingUiModel.EtsMode!.Id;
        }

        if (CanDisplayCurrentPlausibility)
        {
            setting.IsCPEnabled = CommonSettingUiModel.IsCPEnabled;
            if (CommonSettingUiModel.IsCPEnabled)
            {
                _ = float.TryParse(CommonSettingUiModel.CPHighLimit.Value, out var high);
                setting.CPHighLimit = high;
                _ = float.TryParse(CommonSettingUiModel.CPLowLimit.Value, out var low);
                setting.CPLowLimit = low;
            }
            else
            {
                // With plausibility disabled, both limits are reset to the shared default instead
                // of keeping the user's values.
                setting.CPHighLimit = setting.CPLowLimit = ToolConstants.DefaultCurrentPlausibilityValue;
            }
        }

        AppLogger.InformationLog("Get common setting from ui model is completed");
        return setting;
    }

    /// <summary>
    /// The batch count, cycle delay, torque unit and audible alert are always required. The other
    /// groups are checked only when visible or enabled. The checks stop at the first group that
    /// fails, so later groups are not validated in that pass.
    /// </summary>
    private bool AreFieldsValid()
    {
        AppLogger.InformationLog("Validating the fields started");
        var isValid = false;
        if (CommonSettingUiModel.BatchCount.Validate()
            && CommonSettingUiModel.CycleDelay.Validate()
            && CommonSettingUiModel.TorqueUnit is not null
            && CommonSettingUiModel.AudibleAlert is not null)
        {
            isValid = true;
            if (AutoJumpPset)
            {
                // Config is validated only when auto-jump is on, because otherwise it is saved as
                // 0 regardless of its text.
                isValid = CommonSettingUiModel.Config.Validate();
            }

            if (isValid && IsTubenutTool)
            {
                isValid = CommonSettingUiModel.ReverseTargetTorque.Validate() &&
                          CommonSettingUiModel.ReverseForwardSpeed.Validate();
            }

            if (isValid && CanShowControllerParameters)
            {
                isValid = CommonSettingUiModel.ResetConfigTo.Validate() &&
                          CommonSettingUiModel.SocketSelection.Validate();
            }

            if (isValid && CanDisplayCurrentPlausibility && CommonSettingUiModel.IsCPEnabled)
            {
                isValid = CommonSettingUiModel.CPHighLimit.Validate() && CommonSettingUiModel.CPLowLimit.Validate();
            }
            
            if (isValid && IsEtsTool)
            {
                isValid = CommonSettingUiModel.EtsMode is not null;
            }

            // Tare is required only for prevailing torque. For other psets InitialiseData already
            // defaulted it.
            if (isValid && IsPrevailingTorque)
            {
                isValid = CommonSettingUiModel.TareCompensation is not null;
            }
        }

        AppLogger.InformationLog($"Validating the fields completed | Fields are valid : {isValid}");
        return isValid;
    }

    /// <summary>
    /// Bounds are fixed except Config, which allows 1 to 8 on ControllerQG6 and 1 to 32 otherwise,
    /// and the reverse torque, which is derived from the tool's maximum torque.
    /// </summary>
    private void AddRanges()
    {
        AppLogger.InformationLog("Adding the range values started");
        BatchCountRange = new RangeModel
        {
            MinValue = 0.0,
            MaxValue = 99.0,
        };
        CycleDelayRange = new RangeModel
        {
            MinValue = 0.0,
            MaxValue = 10.0,
        };
        ConfigRange = new RangeModel
        {
            MinValue = 1.0,
            MaxValue = _appToolState.ToolType == ToolType.ControllerQG6 ? 8 : 32,
        };
        // Both reverse torque bounds come from ToolMaxTorque through GetValueInPercent, with 1 for
        // the minimum and 10 for the maximum.
        var maxTorque = _appToolState.ToolMaxTorque;
        var minValue = ToolValueConverter.GetValueInPercent(maxTorque, 1);
        var maxValue = ToolValueConverter.GetValueInPercent(maxTorque, 10);
        ReverseTorqueRange = new RangeModel
        {
            MinValue = minValue,
            MaxValue = maxValue,
        };
        // Reverse speed is a percentage of motor speed, limited to 10–30.
        ReverseForwardSpeedRange = new RangeModel
        {
            MinValue = 10.0,
            MaxValue = 30.0,
        };
        ResetConfigRange = new RangeModel
        {
            MinValue = 1.0,
            MaxValue = 8.0,
        };
        SocketSelectionRange = new RangeModel
        {
            MinValue = 1.0,
            MaxValue = 8.0
        };
        CurrentPlausibilityRange = new RangeModel
        {
            MinValue = 0.0,
            MaxValue = 100.0,
        };
        AppLogger.InformationLog("Adding the range values completed");
    }

    /// <summary>
    /// Appends rules to the fields of the current UI model. The order within each list is required,
    /// then number, then optional whole-number, then minimum, then maximum.
    /// </summary>
    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding the validation rules started");
        // One number validator instance is shared by every field's list.
        var numberValidator = new NumberValidator
        {
            ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number"),
        };
        // Added only to fields stored as whole numbers. Cycle delay, reverse torque and the
        // plausibility limits leave it out and accept fractions.
        var decimalValidator = new DecimalValidator
        {
            ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal"),
        };
        var requiredMessage = LocalizationService.GetValue("Error_Common_Required");
        var greaterEqualMessage = LocalizationService.GetValue("Error_Common_GreaterEqual");
        var lesserEqualMessage = LocalizationService.GetValue("Error_Common_LesserEqual");
        // Batch count validations
        var batchCountValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                // The required message takes the localized field name. The minimum and maximum
                // messages take the bound value.
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Batch_Count"))
            },
            numberValidator,
            decimalValidator,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = BatchCountRange.MinValue,
                ErrorMessage = string.Format(greaterEqualMessage, BatchCountRange.MinValue),
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = BatchCountRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMessage, BatchCountRange.MaxValue),
            }
        };
        CommonSettingUiModel.BatchCount.Validations.AddRange(batchCountValidations);
        // Cycle delay validations
        var cycleDelayValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Cycle_Delay")),
            },
            numberValidator,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = CycleDelayRange.MinValue,
                ErrorMessage = string.Format(greaterEqualMessage, CycleDelayRange.MinValue),
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = CycleDelayRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMessage, CycleDelayRange.MaxValue),
            }
        };
        CommonSettingUiModel.CycleDelay.Validations.AddRange(cycleDelayValidations);
        // Config validations
        var configValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Config")),
            },
            numberValidator,
            decimalValidator,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = ConfigRange.MinValue,
                ErrorMessage = string.Format(greaterEqualMessage, ConfigRange.MinValue),
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = ConfigRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMessage, ConfigRange.MaxValue),
            }
        };
        CommonSettingUiModel.Config.Validations.AddRange(configValidations);
        // Reverse target torque validations
        var reverseTorqueValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Reverse_Target_Torque")),
            },
            numberValidator,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = ReverseTorqueRange.MinValue,
                ErrorMessage = string.Format(greaterEqualMessage, ReverseTorqueRange.MinValue),
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = ReverseTorqueRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMessage, ReverseTorqueRange.MaxValue),
            }
        };
        CommonSettingUiModel.ReverseTargetTorque.Validations.AddRange(reverseTorqueValidations);
        // Reverse forward speed validations
        var reverseForwardSpeedValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Reverse_Forward_Speed")),
            },
            numberValidator,
            decimalValidator,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = ReverseForwardSpeedRange.MinValue,
                ErrorMessage = string.Format(greaterEqualMessage, ReverseForwardSpeedRange.MinValue),
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = ReverseForwardSpeedRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMessage, ReverseForwardSpeedRange.MaxValue),
            }
        };
        CommonSettingUiModel.ReverseForwardSpeed.Validations.AddRange(reverseForwardSpeedValidations);
        // Reset config to validations
        var resetConfigValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Reset_Config_To")),
            },
            numberValidator,
            decimalValidator,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = ResetConfigRange.MinValue,
                ErrorMessage = string.Format(greaterEqualMessage, ResetConfigRange.MinValue),
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = ResetConfigRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMessage, ResetConfigRange.MaxValue),
            }
        };
        CommonSettingUiModel.ResetConfigTo.Validations.AddRange(resetConfigValidations);
        // Socket selection validations
        var socketSelectionValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Socket_Selection")),
            },
            numberValidator,
            decimalValidator,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = SocketSelectionRange.MinValue,
                ErrorMessage = string.Format(greaterEqualMessage, SocketSelectionRange.MinValue),
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = SocketSelectionRange.MaxValue,
                ErrorMessage = string.Format(lesserEqualMessage, SocketSelectionRange.MaxValue),
            }
        };
        CommonSettingUiModel.SocketSelection.Validations.AddRange(socketSelectionValidations);
        // Current plausibility high limit
        var cpMinValidator = new GreaterThanOrEqualToValidator
        {
            MinimumValue = CurrentPlausibilityRange.MinValue,
            ErrorMessage = string.Format(greaterEqualMessage, CurrentPlausibilityRange.MinValue),
        };
        var cpMaxValidator = new LesserThanOrEqualToValidator
        {
            MaximumValue = CurrentPlausibilityRange.MaxValue,
            ErrorMessage = string.Format(lesserEqualMessage, CurrentPlausibilityRange.MaxValue),
        };
        var cpHighLimitValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Current_Plausibility_High_Limit")),
            },
            numberValidator,
            cpMinValidator,
            cpMaxValidator
        };
        CommonSettingUiModel.CPHighLimit.Validations.AddRange(cpHighLimitValidations);
        // Current plausibility low limit
        var cpLowLimitValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredMessage,
                    LocalizationService.GetValue("PsetCommonPage_Current_Plausibility_Low_Limit")),
            },
            numberValidator,
            cpMinValidator,
            cpMaxValidator
        };
        CommonSettingUiModel.CPLowLimit.Validations.AddRange(cpLowLimitValidations);
        AppLogger.InformationLog("Adding the validation rules completed");
    }

    /// <summary>
    /// Initialises only when all five keys are present; otherwise the page keeps its uninitialised
    /// fields. A value of the wrong type throws when it is cast.
    /// </summary>
    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");
        if (query.ContainsKey("StepId") && query.ContainsKey("CommonStepData") &&
            query.ContainsKey("PsetSteps") && query.ContainsKey("IsPrevailingTorque") &&
            query.ContainsKey("StepData"))
        {
            _stepId = (int)query["StepId"];
            _commonSetting = (CommonSetting)query["CommonStepData"];
            var steps = (IEnumerable<IToolPage>)query["PsetSteps"];
            _steps = steps.Select(p => p as PsetStep).ToList();
            // Set before InitialiseData because GetStepData and the tare default read it.
            IsPrevailingTorque = (bool)query["IsPrevailingTorque"];
            _reverseStep = (PsetStep)query["StepData"];
            InitialiseData();
        }
    }
}
