using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Helpers;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.Wifi;
using InsightConnect.Models.UiModels;
using System.Collections.ObjectModel;

namespace InsightConnect.ViewModels.ToolSetup;

public partial class WifiChannelPageViewModel : BaseEditPageViewModel
{
    #region Initialisations

    public WifiChannelPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger,
        ILocalizationService localizationService, IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _toolFamily = appToolState.ToolFamily;
        _wifiHelper = new WifiHelper();
    }

    #endregion

    #region Variables

    private WiFiSetting _wiFiSetting = null!;

    private readonly WifiHelper _wifiHelper;

    private readonly ToolFamily _toolFamily;

    [ObservableProperty] private ObservableCollection<GroupedItem<string, TitleValueSwitch>>? _channels;

    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [ObservableProperty]
    private bool _isAuto;

    #endregion

    #region Command Methods

    /// <summary>
    /// Switch toggles change no property the save command watches, so the view invokes this to
    /// re-evaluate whether save is allowed.
    /// </summary>
    [RelayCommand]
    private void ChannelSelected()
    {
        SaveCommand.NotifyCanExecuteChanged();
    }

    #endregion

    #region Methods

    private void InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");
        IsAuto = _wiFiSetting.Channels.Count == 0;
        // Only tool families with an entry here get a channel list; for any other family Channels
        // stays null and only automatic can be saved.
        var toolFamilySetupActions = new Dictionary<ToolFamily, Action>
        {
            {ToolFamily.QX, InitialiseQxData},
        };
        if (toolFamilySetupActions.ContainsKey(_toolFamily))
        {
            toolFamilySetupActions[_toolFamily].Invoke();
        }
        AppLogger.InformationLog("Initialise data completed");
    }

    /// <summary>
    /// Initialise the Qx data to channels collection.
    /// </summary>
    /// <remarks>
    /// The available channels for the Qx tool are fetched from _wifiHelper.
    /// Each channel is then compared with the channel in _wiFiSetting.Channels.
    /// If a match is found, the SwitchValue of that channel is set to true.
    /// Finally, the Channels property is reassigned with a new instance of GroupedItem for 2.4GHz and 5GHz bands, each containing the channels with the switch value updated.
    /// </remarks>
    private void InitialiseQxData()
    {
        AppLogger.InformationLog("Initialise Qx tool data started");
        var twoPointFourGhzChannels = _wifiHelper.GetWifiChannels(ToolFamily.QX)
            .Select(c => new TitleValueSwitch { Id = c }).ToList();
        var fiveGhzChannels = _wifiHelper.GetWifiChannels(ToolFamily.QX, Common.Enums.Wifi.BandType.Five_Ghz)
            .Select(c => new TitleValueSwitch { Id = c }).ToList();

        // A stored channel is matched against the 2.4 GHz list first and only then the 5 GHz list,
        // so an Id present in both bands is switched on only in 2.4 GHz. Stored channels found in
        // neither list are dropped silently.
        foreach (var channel in _wiFiSetting.Channels)
        {
            var twoPointFourGhzChannel = twoPointFourGhzChannels.FirstOrDefault(t => t.Id == channel);
            if (twoPointFourGhzChannel != null)
            {
                twoPointFourGhzChannel.SwitchValue = true;
            }
            else
            {
                var fiveGhzChannel = fiveGhzChannels.FirstOrDefault(t => t.Id == channel);
                if (fiveGhzChannel != null) fiveGhzChannel.SwitchValue = true;
            }
        }

        // Channels is replaced as a whole so the bound list refreshes once after all switches are
        // set.
        Channels =
        [
            new GroupedItem<string, TitleValueSwitch>(LocalizationService.GetValue("WifiSetupPage_BandType_Two_Four_Ghz"),
                new ObservableRangeCollection<TitleValueSwitch>(twoPointFourGhzChannels)),
            new GroupedItem<string, TitleValueSwitch>(LocalizationService.GetValue("WifiSetupPage_BandType_Five_Ghz"),
                new ObservableRangeCollection<TitleValueSwitch>(fiveGhzChannels))
        ];
        AppLogger.InformationLog("Initialise Qx tool data completed");
    }

    #endregion

    #region Save Methods

    /// <summary>
    /// Saves the Qx tool WiFi patch.
    /// </summary>
    /// <param name="wiFiSetting">The WiFi setting to be saved.</param>
    /// <returns>A task representing the asynchronous operation. The task result indicates whether the patch was saved successfully.</returns>
    private async Task<bool> SaveQxSetting(WiFiSetting wiFiSetting)
    {
        AppLogger.InformationLog("Saving Qx tool data");
        var option = Common.Enums.ToolMessageOption.WiFiSetting;
        // The page id is written into the copy before sending and uses the same value as the
        // parser below.
        wiFiSetting.PageId = ToolConstants.WifiPage_4;
        var response = await SetToolMessage(new WiFiSettingParser(2, ToolConstants.WifiPage_4), wiFiSetting, true,
            timeOutMs: 3000, options: option).ConfigureAwait(false);
        // A null response is treated as a failed save.
        return response != null;
    }

    #endregion

    #region BaseEditPage Overrides

    /// <summary>
    /// Executes the save of the edit Wifi Channels CMD.
    /// </summary>
    /// <remarks>
    /// This method is called when the save button is pressed. It performs the following operations:
    /// 1. Logs the start of the saving operation.
    /// 2. Determines if the channel setting is auto or manual.
    /// 3. Writes the output to the log including the channel setting.
    /// 4. Starts a loader for the save operation.
    /// 5. Sends the WiFi setting to the tool.
    /// 6. Dismisses the loader for the save operation.
    /// 7. If the save operation is successful, performs the following operations:
    /// 8. Logs the success of the save operation.
    /// 9. Displays a success toast notification.
    /// 10. Prepares the parameters to be passed to the previous page.
    /// 11. Navigates back to the previous page with the parameters.
    /// 12. If the save operation fails, performs the following operations:
    /// 13. Logs the failure of the save operation.
    /// 14. Displays a failure toast notification.
    /// </remarks>
    protected override async Task OnSave()
    {
        AppLogger.InformationLog("Saving data is started");
        var isSuccess = false;
        // Work on a copy so a failed send leaves the original setting untouched; only the saved
        // copy is handed back to the previous page.
        var wiFiSetting = _wiFiSetting.DeepCopy();

        // An empty list stands for automatic selection, which matches InitialiseData treating zero
        // channels as IsAuto. Otherwise the switched-on Ids from both bands are flattened into one
        // list, 2.4 GHz first, for example [1, 6, 36].
        wiFiSetting.Channels = IsAuto ? [] : Channels!.SelectMany(g => g.Where(t => t.SwitchValue)).Select(t => t.Id).ToList();
        AppLogger.InformationLog(
            $"OnSave Channels - {(IsAuto ? "Auto selection" : string.Join(", ", wiFiSetting.Channels))}");
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            // Families without an entry leave isSuccess false, so saving reports failure without
            // sending anything.
            var saveToolDataDict = new Dictionary<ToolFamily, Func<Task<bool>>>
            {
                {
                    ToolFamily.QX, () => SaveQxSetting(wiFiSetting)
                },
            };
            if (saveToolDataDict.ContainsKey(_toolFamily))
            {
                isSuccess = await saveToolDataDict[_toolFamily].Invoke();
            }
        }
        finally
        {
            // The loader is dismissed in finally so it closes even when sending throws; the
            // exception then propagates and no toast is shown.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        if (isSuccess)
        {
            AppLogger.InformationLog("Successfully saved the data");
            await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Success"));

            var dict = new Dictionary<string, object> { { "WifiSetting", wiFiSetting } };
            // The saved copy is returned under the same "WifiSetting" key this page reads in
            // OnApplyQueryAttributes.
            await NavigationService.GoBackAsync(dict).ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog("Failed to save the data");
            await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Failed"));
        }
    }

    protected override bool CanExecuteSaveButton()
    {
        // With automatic on, save is allowed regardless of switches; with no channel list loaded
        // and automatic off, save stays disabled.
        if (Channels == null || IsAuto)
        {
            return IsAuto;
        }

        // Manual mode needs at least one channel switched on in either band.
        return Channels.Any(c => c.Any(t => t.SwitchValue));
    }

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");
        if (query.ContainsKey("WifiSetting"))
        {
            // The value under this key must be a WiFiSetting, otherwise the cast throws. Without
            // the key the setting is never loaded and the page is not initialised.
            _wiFiSetting = (WiFiSetting)query["WifiSetting"];
            InitialiseData();
        }
    }

    #endregion
}
