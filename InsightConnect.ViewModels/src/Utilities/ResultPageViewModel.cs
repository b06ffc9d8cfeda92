/*
 * Shows the result of a tool's most recent tightening cycle for three tool families: QX,
 * Revolution (RTS) and clutch tools. The result either arrives ready-made in the navigation query,
 * is pushed later through OnEorReceived, or is read back from the tool by a family-specific fetch
 * method. Each path ends in one of the InitialiseData overloads. These choose the visible
 * sub-view, fill the bound status, value, colour and fault properties, and finally set
 * IsViewVisible. Fault texts come from a localised map that is rebuilt whenever the localisation
 * service raises PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.ClutchTool;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.Utilities;

public partial class ResultPageViewModel : BasePageViewModel
{
    /// <summary>
    /// Supplies the tool family used to pick a fetch or receive path, and the flash memory layout
    /// used to find QX log pages. It is also passed to the helper calls that read status from the
    /// tool.
    /// </summary>
    private readonly IAppToolState _appToolState;

#region Constants
    /// <summary>
    /// Hex colour strings bound by the view. The pass colour is used for the cards of a passed
    /// cycle, high and low for cards whose value broke a limit, and neutral for a card in limits on
    /// a failed cycle. Black is the default limit-label colour, and white marks the limit that was
    /// broken.
    /// </summary>
    private const string _passColor = "#61AE24";
    private const string _highColor = "#FB3838";
    private const string _lowColor = "#F18D05";
    private const string _neutralColor = "#3399FF";
    private const string _blackColor = "#4F4F4F";
    private const string _whiteColor = "#FFFFFF";

    /// <summary>
    /// These are expression-bodied, so each read fetches the text for the current language and a
    /// language switch takes effect at the next initialisation.
    /// </summary>
    private string _passText => LocalizationService.GetValue("Common_Alert_OK");
    private string _failText => LocalizationService.GetValue("ResultPage_Status_NOk");
#endregion

    /// <summary>
    /// Replaced as a whole rather than changed in place, so each lookup sees either the old
    /// complete map or the new one.
    /// </summary>
    private ReadOnlyDictionary<MotorFaultCode, string> _localisedFaults;

    /// <summary>
    /// Starts false when query attributes arrive, is set true once an InitialiseData overload
    /// finishes, and is set false again when the tool reports no cycles yet.
    /// </summary>
    [ObservableProperty]
    private bool _isViewVisible;

#region Common Properties
    [ObservableProperty]
    private string _cycleStatus;

    [ObservableProperty]
    private string _step;

    [ObservableProperty]
    private string _batchStatus;
#endregion

#region Target Properties
    [ObservableProperty]
    private string _targetStatus;

    [ObservableProperty]
    private string _targetTitle;

    /// <summary>
    /// Final, high, low and target values are stored in display units: converted torque, or angle
    /// as it comes from the result.
    /// </summary>
    [ObservableProperty]
    private float _finalTargetValue;

    [ObservableProperty]
    private float _targetHighValue;

    [ObservableProperty]
    private float _targetValue;

    [ObservableProperty]
    private float _targetLowValue;

    [ObservableProperty]
    private string _targetHighColor;

    [ObservableProperty]
    private string _targetLowColor;

    [ObservableProperty]
    private string _targetCardColor;
#endregion

#region NonTarget Properties
    [ObservableProperty]
    private string _nonTargetStatus;

    [ObservableProperty]
    private string _nonTargetTitle;

    [ObservableProperty]
    private float _finalNonTargetValue;

    [ObservableProperty]
    private float _nonTargetHighValue;

    [ObservableProperty]
    private float _nonTargetLowValue;

    [ObservableProperty]
    private string _nonTargetHighColor;

    [ObservableProperty]
    private string _nonTargetLowColor;
    [ObservableProperty]
    private string _nonTargetCardColor;
#endregion

#region Fault Properties
    [ObservableProperty]
    private string _fault1;

    [ObservableProperty]
    private string _fault2;

    [ObservableProperty]
    private string _fault3;
#endregion

#region Qx Properties
    [ObservableProperty]
    private bool _isQxViewVisible;
#endregion

#region Rts Properties
    [ObservableProperty]
    private bool _isRtsViewVisible;

    /// <summary>
    /// Copied from the app tool state in OnApplyQueryAttributes and read by UpdateViewVisibility.
    /// The fetch and receive dispatchers read the app state directly instead.
    /// </summary>
    [ObservableProperty]
    private ToolFamily _toolFamily;

    [ObservableProperty]
    private RtsEor _rtsEor;
#endregion

#region Clutch Properties
    [ObservableProperty]
    private bool _isClutchViewVisible;
#endregion

    public ResultPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _localisedFaults = new(GetLocalisedFaults());
        // A snapshot taken at construction; the constructor does nothing to update it.
        IsToolConnected = communicator.IsToolConnected;

        // Removing the handler before adding it keeps this instance from being subscribed twice.
        LocalizationService.PropertyChanged -= OnLanguageChanged;
        LocalizationService.PropertyChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Any property change on the localisation service rebuilds the whole map, not only a change of
    /// language.
    /// </summary>
    private void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
    {
        _localisedFaults = new(GetLocalisedFaults());
    }

    /// <summary>
    /// Each call reads every string in the current language. A fault code without an entry here is
    /// not found by the lookups in InitialiseData, and the matching Fault property becomes null.
    /// </summary>
    private Dictionary<MotorFaultCode, string> GetLocalisedFaults()
    {
        return new Dictionary<MotorFaultCode, string>
        {
            { MotorFaultCode.Battery, LocalizationService.GetValue("MotorFault_Battery") },
            { MotorFaultCode.InvalidHallState, LocalizationService.GetValue("MotorFault_InvalidHallState") },
            { MotorFaultCode.I2T, LocalizationService.GetValue("MotorFault_I2T") },
            { MotorFaultCode.MotorStall, LocalizationService.GetValue("MotorFault_MotorStall") },
            { MotorFaultCode.OverCurrent, LocalizationService.GetValue("MotorFault_OverCurrent") },
            { MotorFaultCode.OverTemperature, LocalizationService.GetValue("MotorFault_OverTemperature") },
            { MotorFaultCode.CurrentOffsetFault, LocalizationService.GetValue("MotorFault_CurrentOffsetFault") },
            { MotorFaultCode.ShuntCal, LocalizationService.GetValue("MotorFault_ShuntCal") },
            { MotorFaultCode.TorqueOffsetFault, LocalizationService.GetValue("MotorFault_TorqueOffsetFault") },
            { MotorFaultCode.TransducerFault, LocalizationService.GetValue("MotorFault_TransducerFault") },
            { MotorFaultCode.StepTimeOut, LocalizationService.GetValue("StepPage_Step_Timeout") },
            { MotorFaultCode.ConfigurationTimeout, LocalizationService.GetValue("MotorFault_ConfigurationTimeout") },
            { MotorFaultCode.OverTorque, LocalizationService.GetValue("MotorFault_OverTorque") },
            { MotorFaultCode.OverAngle, LocalizationService.GetValue("MotorFault_OverAngle") },
            { MotorFaultCode.UnderTorque, LocalizationService.GetValue("MotorFault_UnderTorque") },
            { MotorFaultCode.UnderAngle, LocalizationService.GetValue("MotorFault_UnderAngle") },
            { MotorFaultCode.EarlyTriggerRelease, LocalizationService.GetValue("MotorFault_EarlyTriggerRelease")},
            { MotorFaultCode.Watchdog, LocalizationService.GetValue("MotorFault_Watchdog") },
            { MotorFaultCode.MissedRunSteps, LocalizationService.GetValue("MotorFault_MissedRunSteps") },
            { MotorFaultCode.Core, LocalizationService.GetValue("MotorFault_Core") },
            { MotorFaultCode.ShortInput, LocalizationService.GetValue("MotorFault_ShortInput") },
            { MotorFaultCode.DirSet, LocalizationService.GetValue("MotorFault_DirSet") },
            { MotorFaultCode.McuHot, LocalizationService.GetValue("MotorFault_McuHot") },
            { MotorFaultCode.MosHot, LocalizationService.GetValue("MotorFault_MosHot") },
            { MotorFaultCode.Adok, LocalizationService.GetValue("MotorFault_Adok") },
            { MotorFaultCode.UnderVoltage, LocalizationService.GetValue("MotorFault_UnderVoltage") },
            { MotorFaultCode.OverDischarge, LocalizationService.GetValue("MotorFault_OverDischarge") },
            { MotorFaultCode.RehitDetection, LocalizationService.GetValue("RtsPsetPage_Rehit_Detection") },
        };
    }

    /// <summary>
    /// Must run after ToolFamily is set, because UpdateViewVisibility switches on it. Values and
    /// limits are placed on the target or non-target card by strategy, colours are set per card,
    /// and a passed cycle then overrides those colours and statuses.
    /// </summary>
    private void InitialiseData(Eor eor)
    {
        AppLogger.InformationLog("Initialising QX Eor started");
        UpdateViewVisibility();

        Eor = eor;
        Step = string.Format(LocalizationService.GetValue("PsetLandingPage_Step"), eor.StepId);
        // For example, a GangCount of 3 and a TotalGang of 10 give "3 / 10". A TotalGang of 0
        // hides the batch text.
        BatchStatus = eor.TotalGang > 0 ? $"{eor.GangCount} / {eor.TotalGang}" : string.Empty;
        var torqueUnit = (TorqueUnit)eor.TorqueDisplayUnit;

        var angleText = LocalizationService.GetValue("Common_Strategy_Angle") + " (°)";
        var torqueText = LocalizationService.GetValue("Common_Strategy_Torque") + " (" +
                          TorqueUnitConverter.GetDisplayUnit(torqueUnit, LocalizationService) + ")";

        // Under a torque strategy, the target card shows torque converted to the display unit and
        // the other card shows angle. Otherwise angle is the target, and only the torque figures
        // go through GetTorqueValue.
        if (GetStrategy(eor) == Strategy.Torque)
        {
            TargetTitle = torqueText;
            NonTargetTitle = angleText;

            FinalTargetValue = GetTorqueValue(eor.FinalTorque, torqueUnit);
            TargetHighValue = GetTorqueValue(eor.TorqueHighLimit, torqueUnit);
            TargetLowValue = GetTorqueValue(eor.TorqueLowLimit, torqueUnit);
            TargetValue = GetTorqueValue(eor.Target, torqueUnit);

            FinalNonTargetValue = eor.FinalAngle;
            NonTargetHighValue = eor.AngleHighLimit;
            NonTargetLowValue = eor.AngleLowLimit;
        }
        else
        {
            TargetTitle = angleText;
            NonTargetTitle = torqueText;

            FinalTargetValue = eor.FinalAngle;
            TargetHighValue = eor.AngleHighLimit;
            TargetLowValue = eor.AngleLowLimit;
            TargetValue = eor.Target;

            FinalNonTargetValue = GetTorqueValue(eor.FinalTorque, torqueUnit);
            NonTargetHighValue = GetTorqueValue(eor.TorqueHighLimit, torqueUnit);
            NonTargetLowValue = GetTorqueValue(eor.TorqueLowLimit, torqueUnit);
        }

        // Both colour methods start from failed, black-labelled defaults, so they must run before
        // the pass check below, which overwrites them.
        SetTargetColors(eor);
        SetNonTargetColors(eor);

        // Cleared first, so faults from an earlier result do not remain when this one has fewer
        // codes or none.
        Fault1 = string.Empty;
        Fault2 = string.Empty;
        Fault3 = string.Empty;

        // A passed cycle gives both cards the pass colour and status and resets all limit labels
        // to black, whatever the colour methods chose.
        if (eor.IsPassCycle)
        {
            TargetCardColor = _passColor;
            NonTargetCardColor = _passColor;
            CycleStatus = _passText;
            TargetStatus = _passText;
            NonTargetStatus = _passText;
            TargetHighColor = _blackColor;
            TargetLowColor = _blackColor;
            NonTargetHighColor = _blackColor;
            NonTargetLowColor = _blackColor;
        }
        else
        {
            CycleStatus = _failText;

            // Only the first three fault codes are shown; any further ones are read but not
            // assigned. For example, codes [OverTorque, Battery] fill Fault1 and Fault2 and leave
            // Fault3 empty.
            for (var i = 0; i < eor.FaultCodes.Count(); i++)
            {
                _localisedFaults.TryGetValue(eor.FaultCodes[i], out var fault);

                switch (i)
                {
                    case 0:
                        Fault1 = fault;
                        break;
                    case 1:
                        Fault2 = fault;
                        break;
                    case 2:
                        Fault3 = fault;
                        break;
                }
            }
        }

        IsViewVisible = true;
        AppLogger.InformationLog("Initialising QX Eor ended");
    }

    /// <summary>
    /// The under-limit fault is checked before the over-limit one, so when both are present the
    /// card shows as low. For example, a torque strategy with UnderTorque gives the low colour and
    /// a white low label, while the status stays failed.
    /// </summary>
    private void SetTargetColors(Eor eor)
    {
        var strategy = GetStrategy(eor);
        AppLogger.InformationLog($"Updating target view colors | Strategy : {strategy}");

        TargetLowColor = _blackColor;
        TargetHighColor = _blackColor;
        TargetStatus = _failText;

        var underFault = strategy == Strategy.Torque
            ? MotorFaultCode.UnderTorque
            : MotorFaultCode.UnderAngle;

        var overFault = strategy == Strategy.Torque
            ? MotorFaultCode.OverTorque
            : MotorFaultCode.OverAngle;

        if (eor.FaultCodes.Contains(underFault))
        {
            TargetCardColor = _lowColor;
            TargetLowColor = _whiteColor;
        }
        else if (eor.FaultCodes.Contains(overFault))
        {
            TargetCardColor = _highColor;
            TargetHighColor = _whiteColor;
        }
        else
        {
            TargetStatus = _passText;
            TargetCardColor = _neutralColor;
        }
    }

    /// <summary>
    /// Uses the same precedence as SetTargetColors, where under is checked before over and neither
    /// means passed with the neutral colour.
    /// </summary>
    private void SetNonTargetColors(Eor eor)
    {
        AppLogger.InformationLog($"Updating non target colors");
        NonTargetLowColor = _blackColor;
        NonTargetHighColor = _blackColor;
        NonTargetStatus = _failText;

        var strategy = GetStrategy(eor);

        // The mapping is the reverse of SetTargetColors. Under a torque strategy the non-target
        // value is angle, and otherwise it is torque.
        var underFault = strategy == Strategy.Torque
            ? MotorFaultCode.UnderAngle
            : MotorFaultCode.UnderTorque;

        var overFault = strategy == Strategy.Torque
            ? MotorFaultCode.OverAngle
            : MotorFaultCode.OverTorque;

        if (eor.FaultCodes.Contains(underFault))
        {
            NonTargetCardColor = _lowColor;
            NonTargetLowColor = _whiteColor;
        }
        else if (eor.FaultCodes.Contains(overFault))
        {
            NonTargetCardColor = _highColor;
            NonTargetHighColor = _whiteColor;
        }
        else
        {
            NonTargetStatus = _passText;
            NonTargetCardColor = _neutralColor;
        }
    }

    private Strategy GetStrategy(Eor eor) => eor.Strategy;

    /// <summary>
    /// Converts a raw torque reading into the chosen display unit, narrowing the converter's result
    /// to float.
    /// </summary>
    private float GetTorqueValue(float value, TorqueUnit unit)
    {
        return (float)TorqueUnitConverter.GetConvertedValue(value, unit);
    }

    /// <summary>
    /// Makes two requests to the tool: the current status, then the log page for the latest cycle.
    /// Any failure calls OnInitialDataFetchFailed and returns without initialising, while a tool
    /// with no cycles only hides the view.
    /// </summary>
    private async Task FetchQxLastCycleResult()
    {
        AppLogger.InformationLog("Fetching QX last cycle result started");

        var currentStatus = await ViewModelHelper.GetCurrentStatus(this, _appToolState, AppLogger)
            .ConfigureAwait(false);
        if (currentStatus is null)
        {
            AppLogger.InformationLog("Failed to fetch current status");
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }

        if (currentStatus.CycleCount < 1)
        {
            IsViewVisible = false;
            return;
        }

        Eor? eor = null;
        var flashMemory = _appToolState.FlashMemory;

        // Without flash memory layout there is no page to read, so eor stays null and the failure
        // path below runs.
        if (flashMemory is not null)
        {
            // The cycle log reference is one-based, which is why one is subtracted. For example, a
            // start page of 100 and a reference of 1 give page 100, and a reference of 5 gives
            // page 104.
            var logReference = flashMemory.CycleLogStartPage + (int)currentStatus.CycleLogReference - 1;
            var cParser = new EorParser(true);
            var qxEor = new Eor { PageId = (ushort)logReference };
            eor = await this.SetToolMessage(cParser, qxEor, false).ConfigureAwait(false);
        }

        if (eor is null)
        {
            AppLogger.InformationLog("Failed to fetch last result cycle");
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }

        AppLogger.InformationLog("Fetching QX last cycle result ended");
        InitialiseData(eor);
    }

    /// <summary>
    /// Must run after ToolFamily is set. Only Fault1 is used for this family, filled from the first
    /// fault code of a failed cycle.
    /// </summary>
    private void InitialiseData(RtsEor rtsEor)
    {
        AppLogger.InformationLog("Initialising Rts Eor started");
        UpdateViewVisibility();

        RtsEor = rtsEor;
        // A cycle in the CW direction shows no pass or fail text; any other direction shows pass
        // or fail from IsPassCycle.
        CycleStatus = rtsEor.Direction == Direction.CW ? string.Empty
                : rtsEor.IsPassCycle ? _passText : _failText;
        BatchStatus = rtsEor.TotalBatchCount > 0 ? $"{rtsEor.CurrentBatchCount} / {rtsEor.TotalBatchCount}" : string.Empty;
        Fault1 = string.Empty;

        if (!rtsEor.IsPassCycle)
        {
            // With no fault codes, FirstOrDefault yields the enum's default value, and that value
            // is what gets looked up.
            _localisedFaults.TryGetValue(rtsEor.FaultCodes.FirstOrDefault(), out var fault);
            Fault1 = fault;
        }

        IsViewVisible = true;
        AppLogger.InformationLog("Initialising Rts Eor ended");
    }

    /// <summary>
    /// Reads the tool's dynamic info to find where the latest cycle is logged, then requests that
    /// log entry by location number.
    /// </summary>
    private async Task FetchRtsLastCycleResult()
    {
        AppLogger.InformationLog("Fetching Rts last cycle result started");

        var toolDynamicInfo =
            await ViewModelHelper.GetToolDynamicInfo(this, _appToolState, AppLogger).ConfigureAwait(false);
        if (toolDynamicInfo is null)
        {
            AppLogger.InformationLog("Failed to fetch tool dynamic info");
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }

        if (toolDynamicInfo.CycleCount < 1)
        {
            IsViewVisible = false;
            return;
        }

        // When the log has rolled over and the reference reads 0, the maximum log count is used as
        // the location instead. For example, flag 1 with reference 0 gives ToolMaxCycleLogs, while
        // flag 1 with reference 7 gives 7.
        var cycleReference = toolDynamicInfo.CycleLogRolloverFlag == 1 && toolDynamicInfo.CycleLogReference == 0
                ? (ushort)ToolConstants.ToolMaxCycleLogs
                : toolDynamicInfo.CycleLogReference;

        var rtsEor = new RtsEor { CycleLocationNumber = cycleReference };
        var eor = await this.SetToolMessage(new RtsEorParser(), rtsEor, false).ConfigureAwait(false);
        if (eor is null)
        {
            AppLogger.InformationLog("Failed to fetch last result cycle");
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }

        AppLogger.InformationLog("Fetching Rts last cycle result ended");
        InitialiseData(eor);
    }

    /// <summary>
    /// Sets only the cycle status. Batch text and fault fields keep whatever values they already
    /// held.
    /// </summary>
    private void InitialiseData(ClutchEor clutchEor)
    {
        AppLogger.InformationLog("Initialising Clutch Eor started");
        UpdateViewVisibility();

        ClutchEor = clutchEor;
        CycleStatus = clutchEor.IsPassCycle ? _passText : _failText;
        IsViewVisible = true;

        AppLogger.InformationLog("Initialising Clutch Eor ended");
    }

    /// <summary>
    /// Unlike the QX and Revolution paths, the result request carries no page or location; the
    /// parser is sent on its own after the cycle count check.
    /// </summary>
    private async Task FetchClutchLastCycleResult()
    {
        AppLogger.InformationLog("Fetching Clutch last cycle result started");

        var toolDynamicInfo = await this.SetToolMessage(new ClutchToolDynamicInfoParser()).ConfigureAwait(false);
        if (toolDynamicInfo is null)
        {
            AppLogger.InformationLog("Failed to fetch tool dynamic info");
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }

        if (toolDynamicInfo.CycleCount < 1)
        {
            IsViewVisible = false;
            return;
        }

        var eor = await this.SetToolMessage(new ClutchEorParser()).ConfigureAwait(false);
        if (eor is null)
        {
            AppLogger.InformationLog("Failed to fetch last result cycle");
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }

        AppLogger.InformationLog("Fetching Clutch last cycle result ended");
        InitialiseData(eor);
    }

    /// <summary>
    /// A family other than the three listed leaves all three visibility flags unchanged.
    /// </summary>
    private void UpdateViewVisibility()
    {
        switch (ToolFamily)
        {
            case ToolFamily.QX:
                IsQxViewVisible = true;
                IsRtsViewVisible = false;
                IsClutchViewVisible = false;
                break;
            case ToolFamily.Revolution:
                IsQxViewVisible = false;
                IsRtsViewVisible = true;
                IsClutchViewVisible = false;
                break;
            case ToolFamily.ClutchTool:
                IsQxViewVisible = false;
                IsRtsViewVisible = false;
                IsClutchViewVisible = true;
                break;
        }
    }

    /// <summary>
    /// The loader is dismissed in the finally block, so it closes even when a fetch throws. An
    /// unlisted tool family skips the fetch, but the loader still opens and closes.
    /// </summary>
    private async Task FetchLastCycleResult()
    {
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            var toolFamilyStrategies = new Dictionary<ToolFamily, Func<Task>>
            {
                { ToolFamily.QX, FetchQxLastCycleResult },
                { ToolFamily.Revolution, FetchRtsLastCycleResult },
                { ToolFamily.ClutchTool, FetchClutchLastCycleResult }
            };

            if (toolFamilyStrategies.TryGetValue(_appToolState.ToolFamily, out var strategy))
            {
                await strategy();
            }
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Base handling runs first, and the lambdas below then read the Eor, base RtsEor and ClutchEor
    /// properties after it returns. The Revolution entry reads the base class's RtsEor, not the
    /// observable RtsEor declared in this class.
    /// </summary>
    protected override void OnEorReceived(object sender, byte[] e)
    {
        base.OnEorReceived(sender, e);

        CanShowEor = false;

        var toolFamilyStrategies = new Dictionary<ToolFamily, Action>
        {
            { ToolFamily.QX, () => InitialiseData(Eor) },
            { ToolFamily.Revolution, () => InitialiseData(base.RtsEor) },
            { ToolFamily.ClutchTool, () => InitialiseData(ClutchEor) }
        };

        if (toolFamilyStrategies.TryGetValue(_appToolState.ToolFamily, out var strategy))
        {
            strategy();
        }
    }

    /// <summary>
    /// The view is hidden before any data is applied. Keys are checked in order Eor, RtsEor,
    /// ClutchEor, so the first one present wins. A value of the wrong type makes its cast throw.
    /// </summary>
    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");

        ToolFamily = _appToolState.ToolFamily;
        IsViewVisible = false;

        if (query.ContainsKey("Eor"))
        {
            var eor = (Eor)query["Eor"];
            InitialiseData(eor);
        }
        else if (query.ContainsKey("RtsEor"))
        {
            var rtsEor = (RtsEor)query["RtsEor"];
            InitialiseData(rtsEor);
        }
        else if (query.ContainsKey("ClutchEor"))
        {
            var clutchEor = (ClutchEor)query["ClutchEor"];
            InitialiseData(clutchEor);
        }
        else
        {
            // With no result in the query, the last cycle is read from the tool. The task goes to
            // the Await extension with a handler that rethrows any exception passed to it.
            FetchLastCycleResult().Await(ex => throw ex);
        }
    }
}
