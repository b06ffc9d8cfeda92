/*
 * Lets the user change the tool's user calibration values TR and ASC, either by typing new values
 * (manual mode) or by deriving TR from measured cycles (measured mode). On first navigation it
 * reads the user calibration page from the tool. Typed values are then checked against ranges set
 * as percentages of the factory values. In measured mode, starting calibration makes each new
 * passing end-of-run report open a popup asking for a measured value, which is stored as a cycle;
 * stopping averages the cycles into a resultant TR. Every write goes through SetCalibrateValue,
 * which copies the calibration read from the tool, replaces TR and ASC, and writes it back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX.Factory;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.UiModels;
using System.Collections.ObjectModel;

namespace InsightConnect.ViewModels.Utilities.Calibration;

public partial class CalibrationPageViewModel : BasePageViewModel
{
    /// <summary>
    /// Percentages of the factory TR that bound a new TR. The same percentages also bound the
    /// measured-value popup around each tool reading.
    /// </summary>
    private const int _trMinimumPercent = 60;
    private const int _trMaximumPercent = 140;
    /// <summary>
    /// Percentages of the factory ASC that bound a new ASC; this is a narrower band than the one
    /// for TR.
    /// </summary>
    private const int _ascMinimumPercent = 80;
    private const int _ascMaximumPercent = 120;
    /// <summary>
    /// Precision passed to RoundOff for tool readings, measured values and the resultant TR.
    /// </summary>
    private const int _precisionValue = 3;
    private const int _mode_ManualId = 1;
    /// <summary>
    /// Mode ids stored in CalibrationModes; SelectedMode.Id is compared with ModeMeasuredId to
    /// choose how TR is set.
    /// </summary>
    public const int ModeMeasuredId = 2;

    private readonly IAppToolState _appToolState;
    private readonly FactoryCalibrationParser _calibrationParser;

    /// <summary>
    /// Lifetime cycle count of the last report that opened a popup, so a repeated report for the
    /// same cycle is ignored.
    /// </summary>
    private uint _previousCycleCount;
    /// <summary>
    /// Set while a measure popup is open, so further reports do not stack more popups.
    /// </summary>
    private bool _isWaitingForUserInput;
    /// <summary>
    /// Stays false until the calibration page has been read successfully; OnNavigatedTo retries the
    /// read while it is false.
    /// </summary>
    private bool _isDataInitialised;
    /// <summary>
    /// Report behind the most recent popup, passed to the statistics page.
    /// </summary>
    private Eor? _lastEor;
    /// <summary>
    /// Full calibration page read from the tool, used as a template so that a write changes only TR
    /// and ASC.
    /// </summary>
    private FactoryCalibration _userCal;
    private CancellationTokenSource? _calibrateMeasurePopupCancelCts;
    /// <summary>
    /// Cleared while navigating to statistics so incoming reports do not open a popup over that
    /// page.
    /// </summary>
    private bool _canShowCalibrateMeasurePopup = true;

    [ObservableProperty]
    private FactoryCalibrationUiModel _factoryCalibration;

    [ObservableProperty]
    private FactoryCalibrationUiModel _userCalibration;

    [ObservableProperty]
    private ValidatableObject<string> _newTR;

    [ObservableProperty]
    private ValidatableObject<string> _newASC;

    [ObservableProperty]
    private ObservableCollection<TitleId> _calibrationModes;

    [ObservableProperty]
    private TitleId _selectedMode;

    [ObservableProperty]
    private double _minTR;

    [ObservableProperty]
    private double _maxTR;

    [ObservableProperty]
    private double _minASC;

    [ObservableProperty]
    private double _maxASC;

    [ObservableProperty]
    private bool _calibrationInProgress;

    [ObservableProperty]
    private bool _canShowResultantTR;

    [ObservableProperty]
    private float _resultantTR;

    [ObservableProperty]
    private ObservableCollection<CalibrateCycle> _calibrateCycles;

    [ObservableProperty]
    private bool _canShowStatistic;

    public CalibrationPageViewModel(
        INavigationService navigationService,
        ICommunicator communicator,
        IAlertService alertService,
        IAppLogger appLogger,
        ILocalizationService localizationService,
        IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _calibrationParser = new FactoryCalibrationParser();
        NewTR = new ValidatableObject<string>();
        NewASC = new ValidatableObject<string>();

        CalibrationModes = new ObservableCollection<TitleId>
        {
            new TitleId { Id = _mode_ManualId, Title = LocalizationService.GetValue("CalibrationPage_Mode_Manual") },
            new TitleId { Id = ModeMeasuredId, Title = LocalizationService.GetValue("CalibrationPage_Mode_Measured") }
        };

        _isDataInitialised = false;

        // Factory values come from the shared tool state and serve only as the basis for the
        // allowed ranges and for Reset.
        FactoryCalibration = new FactoryCalibrationUiModel
        {
            AscValue = _appToolState.FactoryCalibration.AscValue,
            TrValue = _appToolState.FactoryCalibration.TrValue
        };

        // The bounds must be set before AddValidationRules, because the validators copy MinTR,
        // MaxTR, MinASC and MaxASC when they are created and do not see later changes.
        MinTR = ToolValueConverter.GetValueInPercent(FactoryCalibration.TrValue, _trMinimumPercent);
        MaxTR = ToolValueConverter.GetValueInPercent(FactoryCalibration.TrValue, _trMaximumPercent);
        MinASC = ToolValueConverter.GetValueInPercent(FactoryCalibration.AscValue, _ascMinimumPercent);
        MaxASC = ToolValueConverter.GetValueInPercent(FactoryCalibration.AscValue, _ascMaximumPercent);

        AddValidationRules();
    }

    [RelayCommand]
    private async Task SetAsync(bool isTR)
    {
        await OnSetExecuted(isTR).ConfigureAwait(false);
    }

    [RelayCommand]
    private async Task ResetAsync(bool isTR)
    {
        // Reset writes the factory value back to the tool, keeping the current value of the other
        // quantity.
        if (isTR)
        {
            AppLogger.InformationLog("TR Reset button clicked");
            await SetTRValue(FactoryCalibration.TrValue).ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog("ASC Reset button clicked");
            await SetASCValue(FactoryCalibration.AscValue).ConfigureAwait(false);
        }
    }

    [RelayCommand]
    private void ModeChanged()
    {
        AppLogger.InformationLog($"Calibration mode changed : {SelectedMode.Title}");
        // Switching mode discards any collected cycles and ends a running measurement, so cycles
        // never carry over between modes.
        CalibrateCycles?.Clear();
        CanShowResultantTR = false;
        CalibrationInProgress = false;
        CanShowStatistic = false;
    }

    [RelayCommand]
    private async Task StartCalibration()
    {
        // The same command works as Start and Stop; stopping computes the resultant TR from the
        // cycles gathered so far.
        if (CalibrationInProgress)
        {
            AppLogger.InformationLog("Stop button clicked | Calibration process ended");
            CalibrationInProgress = false;
            CalculateResultantTR();
            return;
        }

        AppLogger.InformationLog("Start button clicked | Calibration process started");
        await StartCalibrationProcess().ConfigureAwait(false);
    }

    [RelayCommand]
    private async Task Delete(CalibrateCycle cycle)
    {
        AppLogger.InformationLog($"Delete icon clicked | Cycle# : {cycle.Cycle}");
        await OnDeleteExecuted(cycle).ConfigureAwait(false);
    }

    [RelayCommand]
    private async Task Statistic()
    {
        // Statistics need at least two cycles.
        if (!CanDisplayStatistics())
        {
            return;
        }

        try
        {
            // The popup is blocked and any open one is cancelled before navigating; the finally
            // block allows popups again once the navigation call returns, even if it throws.
            _canShowCalibrateMeasurePopup = false;
            CloseCalibrateMeasurePopup();

            AppLogger.InformationLog("Statistics icon clicked");
            var navigationData = new Dictionary<string, object>
            {
                { "CalibrateCycles", CalibrateCycles },
                { "Eor", _lastEor! }
            };

            await NavigationService.NavigateAsync("StatisticPage", navigationData).ConfigureAwait(false);
        }
        finally
        {
            _canShowCalibrateMeasurePopup = true;
        }
    }

    private async Task OnDeleteExecuted(CalibrateCycle cycle)
    {
        var accepted = await AlertService.DisplayAlert(
            LocalizationService.GetValue("CalibrationPage_Cycle_Delete_Alert"),
            string.Format(LocalizationService.GetValue("CalibrationPage_Cycle_Delete_Alert_Message"), cycle.Cycle),
            LocalizationService.GetValue("Common_Delete"),
            LocalizationService.GetValue("Common_Cancel")).ConfigureAwait(false);

        if (!accepted)
        {
            AppLogger.InformationLog("Delete action cancelled");
            return;
        }

        AppLogger.InformationLog("Delete action confirmed");
        // Cycle numbers match list positions (Cycle equals index + 1). Removing one shifts later
        // items down, so each is renumbered from the removed slot onward. Example: with cycles 1
        // to 5 and cycle 3 deleted, indices 2 and 3 (old cycles 4 and 5) become cycles 3 and 4.
        if (CalibrateCycles.Contains(cycle))
        {
            CalibrateCycles.Remove(cycle);
            AppLogger.InformationLog("Cycle deleted successfully");

            for (int i = cycle.Cycle - 1; i < CalibrateCycles.Count; i++)
            {
                CalibrateCycles[i].Cycle = i + 1;
            }
        }

        CanShowStatistic = CanDisplayStatistics();
    }

    private async Task OnSetExecuted(bool isTR)
    {
        if (isTR)
        {
            AppLogger.InformationLog("TR Set button clicked");
            // Measured mode writes the computed ResultantTR and leaves the page after a successful
            // write. Manual mode writes the typed NewTR and stays on the page.
            if (SelectedMode?.Id == ModeMeasuredId)
            {
                // The resultant is checked against the same TR range the manual validators use;
                // out-of-range values are reported and not written.
                if (ResultantTR >= MinTR && ResultantTR <= MaxTR)
                {
                    var success = await SetTRValue(ResultantTR).ConfigureAwait(false);
                    if (success)
                    {
                        await NavigationService.GoBackAsync().ConfigureAwait(false);
                    }
                }
                else
                {
                    AppLogger.InformationLog("Resultant TR is out of range");
                    await AlertService.DisplayAlert(
                        LocalizationService.GetValue("Common_Alert_Title"),
                        LocalizationService.GetValue("CalibrationPage_Error_ResultantTR"),
                        LocalizationService.GetValue("Common_Cancel")).ConfigureAwait(false);
                }
            }
            else
            {
                // Validation runs required, number and range rules, so once it passes the text
                // parses as a number and the TryParse result does not need checking.
                if (!NewTR.Validate())
                {
                    AppLogger.InformationLog("New TR is out of range");
                    return;
                }

                float.TryParse(NewTR.Value, out var value);
                await SetTRValue(value).ConfigureAwait(false);
            }
        }
        else
        {
            AppLogger.InformationLog("ASC Set button clicked");
            if (!NewASC.Validate())
            {
                AppLogger.InformationLog("New ASC is out of range");
                return;
            }

            float.TryParse(NewASC.Value, out var value);
            await SetASCValue(value).ConfigureAwait(false);
        }
    }

    private async Task StartCalibrationProcess()
    {
        // A fresh collection is created here, replacing any earlier cycles, before the instruction
        // alert is shown.
        CalibrateCycles = new ObservableCollection<CalibrateCycle>();

        await AlertService.DisplayAlert(
            LocalizationService.GetValue("Common_Alert_Title"),
            LocalizationService.GetValue("CalibrationPage_Measured_Instruction"),
            LocalizationService.GetValue("Common_Alert_OK")).ConfigureAwait(false);

        // Measurement starts only after the instruction alert completes; from then on
        // OnEorReceived accepts reports.
        CalibrationInProgress = true;
        ResultantTR = 0;
        CanShowResultantTR = false;
        CanShowStatistic = false;
    }

    protected override void OnEorReceived(object? sender, byte[] e)
    {
        base.OnEorReceived(sender, e);

        // End-of-run data is not shown on this page; it only drives calibration.
        CanShowEor = false;

        // A report is handled only while calibration runs, for a passing cycle, for a lifetime
        // count not already handled, with no popup open and popups allowed.
        if (!CalibrationInProgress || !Eor.IsPassCycle || Eor.LifetimeCycleCount == _previousCycleCount || _isWaitingForUserInput || !_canShowCalibrateMeasurePopup)
        {
            return;
        }

        _previousCycleCount = Eor.LifetimeCycleCount;
        _lastEor = Eor;

        // The tool's final torque, rounded, becomes the cycle's tool value, and the popup's limits
        // are that value scaled by the TR percentages.
        var toolValue = (float)NormaliseValue.RoundOff(Eor.FinalTorque, _precisionValue);
        AppLogger.InformationLog($"Calibration is in progress | Tool value : {toolValue}");

        var navigationData = new Dictionary<string, object>
        {
            { "ToolValue", toolValue },
            { "MinValue", ToolValueConverter.GetValueInPercent(toolValue, _trMinimumPercent) },
            { "MaxValue", ToolValueConverter.GetValueInPercent(toolValue, _trMaximumPercent) }
        };

        // The flag is raised before the popup opens and lowered in the completion callback, so
        // reports that arrive while it is open are skipped.
        _isWaitingForUserInput = true;
        AppLogger.InformationLog("Navigating to calibrate measure popup");

        // A new token source for each popup lets CloseCalibrateMeasurePopup cancel the one
        // currently open.
        _calibrateMeasurePopupCancelCts = new CancellationTokenSource();
        NavigationService.NavigatePopupAsync<string>("CalibrateMeasurePopup", navigationData, _calibrateMeasurePopupCancelCts.Token).Await(userInput =>
        {
            _isWaitingForUserInput = false;
            AppLogger.InformationLog($"User input received : {userInput}");
        
            // Input that does not parse as a float adds no cycle. A valid value is numbered by the
            // current count, which keeps Cycle equal to index + 1.
            if (float.TryParse(userInput, out var value))
            {
                CalibrateCycles.Add(new CalibrateCycle
                {
                    Cycle = CalibrateCycles.Count + 1,
                    ToolValue = toolValue,
                    MeasuredValue = (float)NormaliseValue.RoundOff(value, _precisionValue)
                });
            }

            CanShowStatistic = CanDisplayStatistics();
        },
        ex => { throw ex; });
    }

    private void CalculateResultantTR()
    {
        // Fewer than five cycles produces no resultant TR, and the display is hidden.
        if (CalibrateCycles?.Count < 5)
        {
            CanShowResultantTR = false;
            ResultantTR = 0;
            return;
        }

        AppLogger.InformationLog("Calculating resultant TR started");
        CanShowResultantTR = true;
        double sumToolValue = 0, sumMeasuredValue = 0;
        foreach (var cycle in CalibrateCycles!)
        {
            sumToolValue += cycle.ToolValue;
            sumMeasuredValue += cycle.MeasuredValue;
        }

        // The resultant scales the current user TR by the ratio of average measured value to
        // average tool value. Example: user TR 10, average tool value 20 and average measured
        // value 22 give 10 × 1.1 = 11, then rounded.
        double avgToolValue = sumToolValue / CalibrateCycles.Count;
        double avgMeasuredValue = sumMeasuredValue / CalibrateCycles.Count;
        ResultantTR = (float)NormaliseValue.RoundOff((UserCalibration.TrValue * (avgMeasuredValue / avgToolValue)), _precisionValue);
        AppLogger.InformationLog($"Calculating resultant TR completed | Value : {ResultantTR}");
    }

    private async Task<bool> SetTRValue(float tr)
    {
        AppLogger.InformationLog($"Updating TR value : {tr}");
        // Only TR changes; the current ASC is sent again unchanged. The UI model and text are
        // updated only after the tool accepts the write.
        var success = await SetCalibrateValue(tr, UserCalibration.AscValue).ConfigureAwait(false);
        if (success)
        {
            UserCalibration.TrValue = tr;
            NewTR.Value = $"{UserCalibration.TrValue}";
        }

        return success;
    }

    private async Task<bool> SetASCValue(float asc)
    {
        AppLogger.InformationLog($"Updating ASC value : {asc}");
        // Mirror of SetTRValue: only ASC changes and the current TR is sent again.
        var success = await SetCalibrateValue(UserCalibration.TrValue, asc).ConfigureAwait(false);
        if (success)
        {
            UserCalibration.AscValue = asc;
            NewASC.Value = $"{UserCalibration.AscValue}";
        }

        return success;
    }

    private async Task<bool> SetCalibrateValue(float tr, float asc)
    {
        AppLogger.InformationLog("Sending calibrated value to tool");
        // The read calibration is deep-copied so the other fields of the page are written back
        // unchanged and _userCal itself is not altered.
        var calibration = _userCal.DeepCopy();
        calibration.TrValue = tr;
        calibration.AscValue = asc;
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            var settingValue = await SetToolMessage(_calibrationParser, calibration, true, 1000, 3, ToolMessageOption.WriteUserCalibration).ConfigureAwait(false);

            // A non-null reply counts as success; either way a toast reports the result and the
            // finally block dismisses the loader.
            var isSuccess = settingValue is not null;
            var message = isSuccess ? LocalizationService.GetValue("Common_SaveToolData_Success") : LocalizationService.GetValue("Common_SaveToolData_Failed");

            AppLogger.InformationLog($"Sending calibrated value to tool toast message : {message}");
            await AlertService.DisplayToast(message).ConfigureAwait(false);
            return isSuccess;
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private bool CanDisplayStatistics()
    {
        return CalibrateCycles.Count > 1;
    }

    private async Task InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            CalibrationInProgress = false;
            // Each initialisation resets to the first mode (manual) with no measurement running.
            SelectedMode = CalibrationModes.First();

            var flashMemory = _appToolState.FlashMemory;
            // With no flash memory description there is no page id to read, so _userCal stays
            // unset and the failure path runs.
            if (flashMemory is not null)
            {
                _userCal = await SetToolMessage(_calibrationParser, new FactoryCalibration(null) { PageId = flashMemory.UserCalibrationPage }, false, 1000, 3, ToolMessageOption.ReadUserCalibration).ConfigureAwait(false);
            }

            // On failure _isDataInitialised stays false and the UI model is not built; the finally
            // block still dismisses the loader before returning.
            if (_userCal is null)
            {
                AppLogger.InformationLog("Factory calibration fetch failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            CanShowStatistic = false;
            _isDataInitialised = true;
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        // UserCalibration and the text fields are filled only after a successful read; SetTRValue,
        // SetASCValue and CalculateResultantTR all depend on it.
        UserCalibration = new FactoryCalibrationUiModel
        {
            AscValue = _userCal.AscValue,
            TrValue = _userCal.TrValue
        };

        NewTR.Value = $"{UserCalibration.TrValue}";
        NewASC.Value = $"{UserCalibration.AscValue}";

        AppLogger.InformationLog("Initialise data ended");
    }

    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding validation rules started");

        var numberValidationRule = new NumberValidator
        {
            ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number")
        };

        var requiredValidationRule = new RequiredValidator
        {
            ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("CalibrationPage_New_Value"))
        };

        // Both fields share the required and number rule instances; each gets its own range rules
        // built from the bounds computed in the constructor.
        var trValidationRules = new List<IValidationRule<string>>
        {
            requiredValidationRule,
            numberValidationRule,
            new GreaterThanOrEqualToValidator { MinimumValue = MinTR, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), MinTR) },
            new LesserThanOrEqualToValidator { MaximumValue = MaxTR, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), MaxTR) }
        };

        NewTR.Validations.AddRange(trValidationRules, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

        var ascValidationRules = new List<IValidationRule<string>>
        {
            requiredValidationRule,
            numberValidationRule,
            new GreaterThanOrEqualToValidator { MinimumValue = MinASC, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), MinASC) },
            new LesserThanOrEqualToValidator { MaximumValue = MaxASC, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), MaxASC) }
        };

        NewASC.Validations.AddRange(ascValidationRules, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

        AppLogger.InformationLog("Adding validation rules ended");
    }

    private void CloseCalibrateMeasurePopup()
    {
        // Cancels the token given to the open popup; if no popup has been opened yet, nothing
        // happens.
        _calibrateMeasurePopupCancelCts?.Cancel();
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // Data is read once. A failed read leaves the flag false, so the next visit to the page
        // tries again.
        if (!_isDataInitialised)
        {
            InitialiseData().Await(ex => { throw ex; });
        }
    }

    protected override void Communicator_ToolStateChanged(object? sender, bool isConnected)
    {
        // A disconnect cancels any open measure popup before the base class handles the state
        // change.
        if (!isConnected)
        {
            CloseCalibrateMeasurePopup();
        }

        base.Communicator_ToolStateChanged(sender, isConnected);
    }
}
