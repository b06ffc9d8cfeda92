/*
 * Shows a tool's lifetime cycle count and, for QX tools, its pulse count, the average pulses per
 * cycle since the previous refresh and the localized ETS mode. Data is loaded under a loader each
 * time the page is shown, and refreshed after every OnEorReceived event. The QX path fetches the
 * current status through ViewModelHelper and then reads it from _appToolState.CurrentStatus. The
 * Revolution path reads only the lifetime cycle count from the tool's dynamic info.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.Utilities;

public partial class ToolUsagePageViewModel : BasePageViewModel
{
    #region Private Variables

    private readonly IAppToolState _appToolState;
    /// <summary>
    /// These hold the counts from before the latest QX refresh and are used only by
    /// GetLastCyclePulseCount.
    /// </summary>
    private uint _oldPulseCount;
    private uint _oldLifetimeCycleCount;

    #endregion

    #region Public Variables

    [ObservableProperty]
    private uint _lifetimeCycleCount;

    [ObservableProperty]
    private uint _pulseCount;

    [ObservableProperty]
    private uint _pulseCountLastCycle;

    [ObservableProperty]
    private string _etsMode;

    #endregion

    #region Constructor

    public ToolUsagePageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, 
        IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger,
        localizationService)
    {
        _appToolState = appToolState;
    }

    #endregion

    #region Private Method

    private async Task InitialiseData()
    {
        try
        {
            AppLogger.InformationLog("Initialise data started");
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            if (ToolFamily == ToolFamily.QX)
            {
                // The returned status is not used here; GetEtsMode and UpdateQxUIData read
                // _appToolState.CurrentStatus, the state object handed to the helper.
                await GetCurrentStatus().ConfigureAwait(false);
                var etsMode = await GetEtsMode().ConfigureAwait(false);
                EtsMode = etsMode;
                UpdateQxUIData();
            }
            else if (ToolFamily == ToolFamily.Revolution)
            {
                await UpdateRtsUiData().ConfigureAwait(false);
            }
            
            AppLogger.InformationLog("Initialise data ended");
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private async Task<CurrentStatus> GetCurrentStatus()
    {
        AppLogger.InformationLog("Fetching QX tool status");
        return await ViewModelHelper.GetCurrentStatus(this, _appToolState,
            AppLogger, 1000, ToolMessageOption.Ack | ToolMessageOption.Timeout | ToolMessageOption.Nak);
    }
    
    private void UpdateQxUIData()
    {
        var currentStatus = _appToolState.CurrentStatus;
        if (currentStatus is null)
        {
            return;
        }
        AppLogger.InformationLog("Updating QX UI data");
        
        // Copied before being overwritten, so the fields hold the previous refresh's values; on
        // the first refresh they are 0.
        _oldPulseCount = PulseCount;
        _oldLifetimeCycleCount = LifetimeCycleCount;
        LifetimeCycleCount = currentStatus.LifetimeCycleCount;
        PulseCount = currentStatus.ETS_PulseCount;
        PulseCountLastCycle = GetLastCyclePulseCount();
    }

    private async Task<string> GetEtsMode()
    {
        var currentStatus = _appToolState.CurrentStatus;
        if (currentStatus is null)
        {
            return string.Empty;
        }
        // The active pset's start page is requested with isSetPack false, a 1000 ms timeout and 3
        // retries.
        var activePsetPageId = ToolValueConverter.GetPsetStartPage(currentStatus.ActivePset);
        var parser = new CommonSettingParser();
        var commonSetting = new CommonSetting
        {
            PageId = (ushort)activePsetPageId
        };
        var messageType = ToolMessageOption.Ack | ToolMessageOption.Timeout |ToolMessageOption.Nak;
        var result = await this.SetToolMessage(parser, commonSetting,false,1000,3, 
            messageType).ConfigureAwait(false);

        if (result is not null)
        {
            AppLogger.InformationLog("Getting Ets mode");
            // An unknown mode, like a missing response, gives an empty string.
            return result.ETSMode switch
            {
                ETSMode.Direct => LocalizationService.GetValue("Common_ETSMode_Direct"),
                ETSMode.Ergonomic => LocalizationService.GetValue("Common_ETSMode_Ergonomic"),
                ETSMode.Performance => LocalizationService.GetValue("Common_ETSMode_Performance"),
                ETSMode.Productivity => LocalizationService.GetValue("Common_ETSMode_Productivity"),
                _ => string.Empty
            };
        }

        return string.Empty;
    }

    /// <summary>
    /// Average pulses per cycle since the previous refresh, using integer division: old 100 cycles
    /// and 5000 pulses, then new 102 and 5060, gives 60 / 2 = 30. Returns 0 when there is no
    /// earlier count or no new cycle, which also avoids dividing by zero.
    /// </summary>
    private uint GetLastCyclePulseCount()
    {
        if (_oldLifetimeCycleCount > 0 && (LifetimeCycleCount - _oldLifetimeCycleCount) > 0)
        {
            return (PulseCount - _oldPulseCount) / (LifetimeCycleCount - _oldLifetimeCycleCount);
        }

        return 0;
    }

    /// <summary>
    /// Revolution tools update only LifetimeCycleCount; a null reply leaves the display unchanged.
    /// </summary>
    private async Task UpdateRtsUiData()
    {
        AppLogger.InformationLog("Fetching Rts tool dynamic info");
        var toolDynamicInfo = await ViewModelHelper.GetToolDynamicInfo(this, _appToolState,
            AppLogger, 1000, ToolMessageOption.Ack | ToolMessageOption.Timeout | ToolMessageOption.Nak)
            .ConfigureAwait(false);
        if (toolDynamicInfo is null)
        {
            return;
        }
        AppLogger.InformationLog("Updating Rts UI data");
        LifetimeCycleCount = toolDynamicInfo.LifeTimeCycleCount;
    }

    /// <summary>
    /// Waits 500 ms, then refreshes without a loader; the ETS mode is read only in InitialiseData.
    /// </summary>
    private async Task UpdateUiData()
    {
        await Task.Delay(500);
        if (ToolFamily == ToolFamily.QX)
        {
            await GetCurrentStatus().ConfigureAwait(false);
            UpdateQxUIData();
        }
        else if (ToolFamily == ToolFamily.Revolution)
        {
            await UpdateRtsUiData().ConfigureAwait(false);
        }
    }

    #endregion

    #region Base Method

    protected override void OnEorReceived(object sender, byte[] e)
    {
        base.OnEorReceived(sender, e);
        // The refresh is not awaited by the event handler; the callback given to Await rethrows
        // any exception it receives.
        UpdateUiData().Await(ex =>
        {
            throw ex;
        });
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        InitialiseData().Await(ex =>
        {
            throw ex;
        });
    }

    #endregion
}
