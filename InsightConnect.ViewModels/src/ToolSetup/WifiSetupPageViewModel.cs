/*
 * Drives the edit page for a tool's WiFi configuration. On first navigation it reads the setting
 * from the connected tool and merges what it reads into one WiFiSetting held in _setting: the QX
 * and Accessory families are read page by page, and Revolution is read as two RTS pages. That
 * setting is then mapped onto a WifiSettingUiModel whose pick lists are built per tool family. The
 * selection commands switch visibility flags, and AreFieldsValid uses the same flags to decide
 * which fields to check. On save, the UI model is folded back into a deep copy of _setting and
 * written to the tool with the same page scheme.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.PageParsers.Wifi;
using InsightConnect.Models.UiModels;
using InsightConnect.Models.UiModels.ToolSetup;
using WiFiSetting = InsightConnect.Models.PageParsers.Wifi.WiFiSetting;
using Wifi = InsightConnect.Common.Enums.Wifi;

namespace InsightConnect.ViewModels.ToolSetup;

/// <summary>
/// Provides the ViewModel for the WiFi Setup page.
/// </summary>
/// <seealso cref="InsightConnect.ViewModels.Base.BaseEditPageViewModel" />
public partial class WifiSetupPageViewModel : BaseEditPageViewModel
{
    /// <summary>
    /// Timeout passed to every QX page read and write; the RTS reads and writes pass their own
    /// literal timeouts instead.
    /// </summary>
    private const int _timeout = 3000;
    /// <summary>
    /// Retry count used only for QX page reads; QX saves and all RTS requests pass 3 instead.
    /// </summary>
    private const int _retryCount = 10;
    /// <summary>
    /// Used when the tool reports an RSSI threshold of 0 and when defaults are loaded; it lies
    /// inside the 55 to 85 range set in AddRanges, so it passes the RSSI validator.
    /// </summary>
    private const string _defaultRSSIThresholdValue = "70";

    /// <summary>
    /// Gives the connected tool's family, type, WiFi status version and static tool information; it
    /// is read in the constructor and for the Revolution MAC address.
    /// </summary>
    private readonly IAppToolState _appToolState;
    /// <summary>
    /// Passed unchanged to every SetToolMessage call, both reads and writes.
    /// </summary>
    private readonly ToolMessageOption _toolMessageOption = ToolMessageOption.RejectRequestWhenSetPageReceived;

    /// <summary>
    /// Parse version for WiFiSettingParser: taken from the tool status on QX, fixed at 2 on
    /// Accessory and left at 0 on Revolution, which never uses it.
    /// </summary>
    private readonly int _wifiParseVersion;
    /// <summary>
    /// Number of consecutive pages starting at ToolConstants.WifiPage_1 that are read and written;
    /// it stays 0 for Revolution, which uses the two RTS pages instead.
    /// </summary>
    private readonly int _wifiMaxPages;
    /// <summary>
    /// The two "make tool as" entries are shared instances, so Tools can be cleared and refilled
    /// with the same objects and lookups by Id (0 server, 1 client) keep working.
    /// </summary>
    private readonly TitleId _toolAsServer;
    private readonly TitleId _toolAsClient;
    private readonly ToolFamily _toolFamily;
    private readonly ToolType _toolType;

    /// <summary>
    /// The tool-side model: the QX or RTS initialiser fills it, GetWifiUiModel reads from it, the
    /// channel page edits its Channels, and each save starts from a deep copy of it.
    /// </summary>
    private WiFiSetting _setting;
    /// <summary>
    /// Set only after the initial fetch completes, so that navigating back to this page (for
    /// example, from the channel page) does not read the tool again.
    /// </summary>
    private bool _isDataInitialised;

    #region Observable Properties

    /// <summary>
    /// Bound to the form. It is replaced wholesale in InitialiseData, so validation rules must be
    /// attached after that replacement, not before.
    /// </summary>
    [ObservableProperty]
    private WifiSettingUiModel _wifiSetting;

    [ObservableProperty]
    private ObservableCollection<TitleId> _serverTypes;

    [ObservableProperty]
    private ObservableCollection<TitleId> _securityTypes;

    [ObservableProperty]
    private ObservableCollection<TitleId> _bandTypes;

    [ObservableProperty]
    private ObservableCollection<TitleId> _eapModes;

    /// <summary>
    /// A range collection so that ServerTypeChanged can swap the allowed tool roles in one step.
    /// </summary>
    [ObservableProperty]
    private ObservableRangeCollection<TitleId> _tools;

    [ObservableProperty]
    private ObservableCollection<TitleId> _ipModes;

    [ObservableProperty]
    private ObservableCollection<TitleId> _regions;

    [ObservableProperty]
    private ObservableCollection<TitleId> _roamingModes;

    /// <summary>
    /// These flags are set by the change commands and the constructor, and they also decide which
    /// field groups AreFieldsValid and GetWiFiSettingModels take into account.
    /// </summary>
    [ObservableProperty] private bool _isRouterPasswordVisible;
    [ObservableProperty] private bool _isEapVisible;
    [ObservableProperty] private bool _isToolClient;
    [ObservableProperty] private bool _isStaticIp;
    [ObservableProperty] private bool _canDisplayRegion;
    [ObservableProperty] private bool _canDisplayDirectPair;
    [ObservableProperty] private bool _isToolServerMode;
    [ObservableProperty] private string _deviceIpAddressTitle;
    [ObservableProperty] private string _devicePortNumberTitle;
    [ObservableProperty] private bool _canDisplayChannel;
    [ObservableProperty] private bool _canDisplayRoaming;

    /// <summary>
    /// Must be set before AddValidationRules runs, because the RSSI range validator reads its
    /// bounds from it.
    /// </summary>
    [ObservableProperty]
    private RangeModel _rssiRange;

    #endregion
        
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="WifiSetupPageViewModel"/> class.
    /// </summary>
    /// <param name="navigationService">The navigation service.</param>
    /// <param name="communicator">The communicator.</param>
    /// <param name="alertService">The alert service.</param>
    /// <param name="appLogger">The application logger.</param>
    /// <param name="localizationService">The localization service.</param>
    /// <param name="appToolState">The application tool state.</param>
    public WifiSetupPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger,
        ILocalizationService localizationService, IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger, localizationService)

    {
        // Only the family and type are cached here; CurrentStatus is read once in the QX branch
        // below.
        _appToolState = appToolState;

        _toolFamily = _appToolState.ToolFamily;
        _toolType = _appToolState.ToolType;

        // Only the three listed families are handled; for any other family the page count and
        // parse version stay 0 and all display flags stay false.
        switch (_toolFamily)
        {
            case ToolFamily.QX:
                _wifiParseVersion = WiFiSettingParser.KnowWifiParseVersion(appToolState.CurrentStatus.WifiVersion);
                // QX parse version 1 means two pages (WifiPage_1 and the next); any other version
                // means four pages.
                _wifiMaxPages = _wifiParseVersion == 1 ? 2 : 4;
                // Channel and roaming options are shown only for the QX_WIFI6 type of the QX
                // family, so Accessory tools never save roaming mode or RSSI.
                CanDisplayChannel = CanDisplayRoaming = _toolType == ToolType.QX_WIFI6;
                CanDisplayRegion = _wifiParseVersion != 1;
                break;
            case ToolFamily.Revolution:
                CanDisplayRegion = true;
                break;
            case ToolFamily.Accessory:
                _wifiParseVersion = 2;
                _wifiMaxPages = 4;
                break;
        }

        // An empty placeholder, so the bindings have an object before the tool data arrives;
        // InitialiseData replaces it.
        WifiSetting = new WifiSettingUiModel();

        _toolAsServer = new TitleId { Id = 0, Title = LocalizationService.GetValue("WifiSetupPage_ToolAs_Server") };
        _toolAsClient = new TitleId { Id = 1, Title = LocalizationService.GetValue("Common_Wifi_Client") };

        // Runs after the tool-role items are built, because it places them into Tools.
        InitialiseItemsSource();
    }

    #endregion
        
    #region Commands

    /// <summary>
    /// Server type changed.
    /// </summary>
    /// <param name="value">The Server type.</param>
    [RelayCommand]
    private void ServerTypeChanged(TitleId value)
    {
        AppLogger.InformationLog($"Server type selected : {value.Title}");

        // Reset first so that only the controller branch can turn direct pairing back on.
        CanDisplayDirectPair = false;

        switch ((Wifi.ServerType)value.Id)
        {
            case Wifi.ServerType.Qcx_Controller:
                // On QX only parse versions above 1 offer direct pairing; every other family
                // offers it with a controller.
                CanDisplayDirectPair = _toolFamily != ToolFamily.QX || _wifiParseVersion > 1;
                DeviceIpAddressTitle = LocalizationService.GetValue("WifiSetupPage_Controller_IP_Address");
                DevicePortNumberTitle = LocalizationService.GetValue("WifiSetupPage_Controller_Port_Number");
                // A controller server allows the tool only as a client, and VpgPlus allows it
                // only as a server. User-defined servers allow both roles.
                ClearAndAddObservableRangeCollection(Tools, [_toolAsClient]);

                if (CanEdit)
                {
                    // Direct pairing is turned on only while the page is editable, so a read-only
                    // view keeps the value read from the tool.
                    WifiSetting.CanDirectPair = true;
                }
                break;
            case Wifi.ServerType.OpenProtocol:
                DeviceIpAddressTitle = LocalizationService.GetValue("WifiSetupPage_Server_IP_Address");
                DevicePortNumberTitle = LocalizationService.GetValue("WifiSetupPage_ServerPortNumber");
                ClearAndAddObservableRangeCollection(Tools, [_toolAsServer, _toolAsClient]);
                break;
            case Wifi.ServerType.VpgPlus:
                DeviceIpAddressTitle = LocalizationService.GetValue("WifiSetupPage_Server_IP_Address");
                DevicePortNumberTitle = LocalizationService.GetValue("WifiSetupPage_ServerPortNumber");
                ClearAndAddObservableRangeCollection(Tools, [_toolAsServer]);
                break;
        }

        // Must run after the two titles above are set, because the Required messages are built
        // from DeviceIpAddressTitle and DevicePortNumberTitle.
        UpdatedDeviceIpPortValidations();

        if (CanEdit)
        {
            // Resets the role to the first allowed one whenever the page is editable, so a role
            // that is no longer in Tools cannot stay selected; for example, switching to VpgPlus
            // forces the server entry.
            WifiSetting.MakeToolAs = Tools.First();
        }
    }

    /// <summary>
    /// Security type changed.
    /// </summary>
    /// <param name="value">The security type.</param>
    [RelayCommand]
    private void SecurityTypeChanged(TitleId value)
    {
        AppLogger.InformationLog($"Security type selected : {value.Title}");

        // Both sections are hidden first; Ids 0 and 5 match no case, so both stay hidden for them.
        IsRouterPasswordVisible = false;
        IsEapVisible = false;

        switch (value.Id)
        {
            // Ids 1, 2 and 6 are the entries built from the PSK and WPA3 PSK keys in
            // InitialiseItemsSource, and Ids 3, 4 and 7 are the EAP ones; the two lists have to
            // agree.
            case 1:
            case 2:
            case 6:
                IsRouterPasswordVisible = true;
                break;
            case 3:
            case 4:
            case 7:
                IsEapVisible = true;
                break;
        }
    }

    /// <summary>
    /// Make Tool As changed.
    /// </summary>
    /// <param name="value">The make tool as.</param>
    [RelayCommand]
    private void MakeToolAsChanged(TitleId value)
    {
        // A null value can arrive while Tools is being cleared and refilled, and it is ignored
        // here.
        if (value == null)
            return;

        AppLogger.InformationLog($"ToolAs selected : {value.Title}");

        // Client mode needs a selected server type as well, because the client section asks for
        // that server's IP address and port.
        IsToolClient = WifiSetting.ServerType != null && value.Id == 1;
        IsToolServerMode = value.Id == 0;
    }

    /// <summary>
    /// IP Mode changed.
    /// </summary>
    /// <param name="value">The ip mode.</param>
    [RelayCommand]
    private void IpModeChanged(TitleId value)
    {
        AppLogger.InformationLog($"IP mode selected : {value.Title}");

        // Id 0 is the static entry in IpModes; only then are the device, gateway and netmask
        // fields validated.
        IsStaticIp = value.Id == 0;
    }
    #endregion

    [RelayCommand]
    private async Task ChannelSelectAsync()
    {
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            // Passes the tool-side _setting rather than the form; the channel page returns its
            // choice under the same key, which OnApplyQueryAttributes copies into
            // _setting.Channels.
            var navigationData = new Dictionary<string, object> { { "WifiSetting", _setting } };
            await NavigationService.NavigateAsync("WifiChannelPage", navigationData).ConfigureAwait(false);
        }
        finally
        {
            // Runs in finally so the loader is removed even if navigation throws.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private void InitialiseItemsSource()
    {
        AppLogger.InformationLog("Initialise items source started");

        // The Ids here are cast straight to the Wifi enums in GetWiFiSettingModels and are matched
        // against tool values in GetWifiUiModel, so they must equal the enum values.
        SecurityTypes = new ObservableCollection<TitleId>
        {
            new() { Id = 0, Title = LocalizationService.GetValue("Common_Open") },
            new() { Id = 1, Title = LocalizationService.GetValue("WifiSetupPage_SecurityType_Wpa_Psk") },
            new() { Id = 2, Title = LocalizationService.GetValue("WifiSetupPage_SecurityType_Wpa2_psk") },
            new() { Id = 3, Title = LocalizationService.GetValue("WifiSetupPage_SecurityType_Wpa_Eap") },
            new() { Id = 4, Title = LocalizationService.GetValue("WifiSetupPage_SecurityType_Wpa2_Eap") }
        };

        BandTypes = new ObservableCollection<TitleId>
        {
            new() { Id = 0, Title = LocalizationService.GetValue("WifiSetupPage_BandType_Two_Four_Ghz") },
            new() { Id = 1, Title = LocalizationService.GetValue("WifiSetupPage_BandType_Five_Ghz") },
            new() { Id = 2, Title = LocalizationService.GetValue("WifiSetupPage_BandType_Dual_Band") }
        };

        EapModes = new ObservableCollection<TitleId>
        {
            new() { Id = 0, Title = LocalizationService.GetValue("WifiSetupPage_EapMode_TLS") },
            new() { Id = 1, Title = LocalizationService.GetValue("WifiSetupPage_EapMode_PEAP") }
        };

        // Starts with both roles; ServerTypeChanged narrows the list once a server type is chosen.
        Tools = new ObservableRangeCollection<TitleId> { _toolAsServer, _toolAsClient };

        IpModes = new ObservableCollection<TitleId>
        {
            new() { Id = 0, Title = LocalizationService.GetValue("WifiSetupPage_IpMode_Static") },
            new() { Id = 1, Title = LocalizationService.GetValue("WifiSetupPage_IpMode_Dynamic") }
        };

        RoamingModes = new ObservableCollection<TitleId>
        {
            new() { Id = 0, Title = LocalizationService.GetValue("Common_Off") },
            new() { Id = 1, Title = LocalizationService.GetValue("WifiSetupPage_RoamingMode_Normal") },
            new() { Id = 2, Title = LocalizationService.GetValue("WifiSetupPage_RoamingMode_Fast") }
        };

        // WPA3 and TTLS are offered only on Accessory and QX_WIFI6 QX tools. Their Ids (6, 7 and EAP 2)
        // must stay in step with SecurityTypeChanged.
        if (_toolFamily == ToolFamily.Accessory || (_toolFamily == ToolFamily.QX && _toolType == ToolType.QX_WIFI6))
        {
            SecurityTypes.Add(new TitleId { Id = 6, Title = LocalizationService.GetValue("WifiSetupPage_SecurityType_Wpa3_Psk") });
            SecurityTypes.Add(new TitleId { Id = 7, Title = LocalizationService.GetValue("WifiSetupPage_SecurityType_Wpa3_Eap") });
            EapModes.Add(new TitleId { Id = 2, Title = LocalizationService.GetValue("WifiSetupPage_EapMode_TTLS") });

            AppLogger.InformationLog($"Wifi6 tool connected | Tool family : {_toolFamily}");
        }

        // WEP (Id 5) is offered only on Revolution tools and QX remote controllers, and it is
        // appended after any WPA3 entries.
        if (_toolFamily == ToolFamily.Revolution || (_toolFamily == ToolFamily.QX && _toolType == ToolType.RemoteController))
        {
            SecurityTypes.Add(new TitleId { Id = 5, Title = LocalizationService.GetValue("WifiSetupPage_SecurityType_Wep") });
        }

        InitialiseRegions();

        AppLogger.InformationLog("Initialise items source completed");
    }

    private void InitialiseRegions()
    {
        // Region Ids start at 1; a tool region with no matching Id leaves Region null, which
        // AreFieldsValid rejects when regions are shown.
        Regions = new ObservableCollection<TitleId>
        {
            new() { Id = 1, Title = LocalizationService.GetValue("WifiSetupPage_Region_USA") },
            new() { Id = 2, Title = LocalizationService.GetValue("WifiSetupPage_Region_Europe") },
            new() { Id = 3, Title = LocalizationService.GetValue("WifiSetupPage_Region_Japan") },
            new() { Id = 4, Title = LocalizationService.GetValue("WifiSetupPage_Region_Other") }
        };

        if (_toolFamily == ToolFamily.Revolution)
        {
            // Inserted at index 3, so on Revolution the order becomes USA, Europe, Japan, Korea,
            // Other.
            Regions.Insert(3, new TitleId { Id = 5, Title = LocalizationService.GetValue("WifiSetupPage_Region_Korea") });
        }
    }

    /// <summary>
    /// Reads the licenses from _setting, so it must run after the tool data has loaded and before
    /// GetWifiUiModel looks up ServerType.
    /// </summary>
    private void GetServerTypes()
    {
        List<TitleId> serverTypeItems = new()
        {
            new TitleId { Id = 0, Title = LocalizationService.GetValue("WifiSetupPage_ServerType_Qcx_Controller") }
        };

        // Only non-remote QX tools can offer the extra server types, and each one requires its
        // matching protocol license in the tool data.
        if (_toolFamily == ToolFamily.QX && _toolType != ToolType.RemoteController)
        {
            if (_setting.ToolProtocolLicenses.Contains(Wifi.ToolProtocolLicense.VPG))
            {
                serverTypeItems.Add(new TitleId { Id = 1, Title = LocalizationService.GetValue("WifiSetupPage_ServerType_Vpg") });
            }

            if (_setting.ToolProtocolLicenses.Contains(Wifi.ToolProtocolLicense.PFOP))
            {
                serverTypeItems.Add(new TitleId { Id = 2, Title = LocalizationService.GetValue("WifiSetupPage_ServerType_PFOP") });
            }

            AppLogger.InformationLog($"Tool Protocol Licenses - {(_setting.ToolProtocolLicenses.Count > 0 ? string.Join(", ", _setting.ToolProtocolLicenses) : "Not available")}");
        }

        ServerTypes = new ObservableCollection<TitleId>(serverTypeItems);
    }

    private async Task InitialiseData()
    {
        try
        {
            AppLogger.InformationLog("Initialise data started");

            var isSuccess = false;

            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            // Accessory tools share the QX page reader; a family missing from this map leaves
            // isSuccess false and takes the failure path.
            var initialiseActions = new Dictionary<ToolFamily, Func<Task<bool>>>
            {
                { ToolFamily.QX, InitialiseQxData },
                { ToolFamily.Revolution, InitialiseRtsData },
                { ToolFamily.Accessory, InitialiseQxData }
            };

            if (initialiseActions.ContainsKey(_toolFamily))
            {
                isSuccess = await initialiseActions[_toolFamily]().ConfigureAwait(false);
            }

            if (!isSuccess)
            {
                // The finally block still dismisses the loader after this early return.
                await OnInitialDataFetchFailed().ConfigureAwait(false);

                return;
            }

            LogWifiSetupData(nameof(InitialiseData), _setting);

            // The order matters: ServerTypes must exist before GetWifiUiModel maps the tool's
            // server type onto it.
            GetServerTypes();
            WifiSetting = GetWifiUiModel();

            // The blank-data check runs only for the QX and Accessory families. When defaults are
            // loaded, editing is forced on so the user can write a working configuration.
            if (_toolFamily is ToolFamily.QX or ToolFamily.Accessory)
            {
                // The alert is awaited before the defaults are written, so the form changes only
                // after the user has dismissed the message.
                if (AreToolDataInvalid())
                {
                    AppLogger.InformationLog("Invalid tool data, loading default wifi setting");
                    await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title"), LocalizationService.GetValue("WifiSetupPage_Alert_DefaultSetting"), LocalizationService.GetValue("Common_Alert_OK"));
                    SetDefaultWifiSetting();
                    CanEdit = true;
                }
            }

            // AddRanges must come first, because AddValidationRules reads RssiRange; both run
            // against the WifiSetting created above, not the constructor's placeholder.
            AddRanges();
            AddValidationRules();

            AppLogger.InformationLog("Initialise data completed");
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private async Task<bool> InitialiseQxData()
    {
        AppLogger.InformationLog($"Initialise {_toolFamily} tool data started");

        var isSuccess = false;

        // For parse version 1 this reads two pages; for version 2 or Accessory it reads four. Each
        // page uses a fresh parser and a request carrying only its PageId.
        for (var i = 0; i < _wifiMaxPages; i++)
        {
            var page = ToolConstants.WifiPage_1 + i;
            WiFiSettingParser parser = new(_wifiParseVersion, page);
            WiFiSetting getSetting = new(null) { PageId = (ushort)page };

            var result = await SetToolMessage<WiFiSetting>(parser, getSetting, false, _timeout, _retryCount, _toolMessageOption).ConfigureAwait(false);
            // A single page that fails aborts the whole read, so a partially merged _setting is
            // never reported as a success.
            if (result == null) return false;

            isSuccess = true;
            // The first page replaces _setting and later pages copy selected fields into it, so
            // page 1 must be read first.
            SetQxWiFiSetting(result, page);
        }

        AppLogger.InformationLog("Initialise tool data completed");

        // This stays false only when _wifiMaxPages is 0, since any failed page returns earlier.
        return isSuccess;
    }

    private void SetDefaultWifiSetting()
    {
        AppLogger.InformationLog("Set default wifi setting started");

        // Each choice is picked by Id from the current lists. First throws if an Id is absent, so
        // the Ids used here must exist in every family's lists.
        WifiSetting.ServerType = ServerTypes.First();
        WifiSetting.SecurityType = SecurityTypes.First(s => s.Id == 2);
        WifiSetting.BandType = BandTypes.First();
        WifiSetting.EapMode = EapModes.First(e => e.Id == 1);
        WifiSetting.MakeToolAs = Tools.First(m => m.Id == 1);
        WifiSetting.IpMode = IpModes.First(e => e.Id == 1);
        WifiSetting.Region = Regions.First();
        WifiSetting.RoamingMode = RoamingModes.First(r => r.Id == 1);

        #region Default Value

        // Fixed sample values fill each text field so that a tool with blank data gets a complete
        // configuration that can be edited.
        WifiSetting.Ssid.Value = "TP-Link_28EC";
        WifiSetting.WifiPassword.Value = "<wifi-password>";
        WifiSetting.UserIdentity.Value = "sample-identity";
        WifiSetting.UserKey.Value = "<user-key>";
        WifiSetting.ServerIp.Value = "192.168.0.192";
        WifiSetting.ServerPort.Value = "5599";
        WifiSetting.ToolPort.Value = "5001";
        WifiSetting.DeviceIp.Value = "0.0.0.0";
        WifiSetting.GatewayIp.Value = "0.0.0.0";
        WifiSetting.NetmaskIp.Value = "0.0.0.0";
        // The default RSSI threshold is shared with GetWifiUiModel's fallback for a tool value of
        // 0.
        WifiSetting.RssiThreshold.Value = _defaultRSSIThresholdValue;
        WifiSetting.CanDirectPair = true;

        #endregion

        AppLogger.InformationLog("Set default wifi setting completed");
    }

    private WifiSettingUiModel GetWifiUiModel()
    {
        AppLogger.InformationLog("Get wifi setting ui model started");

        WifiSettingUiModel wifiSettingUiModel = new()
        {
            ServerType = ServerTypes.FirstOrDefault(s => s.Id == (int)_setting.ServerType),
            SecurityType = SecurityTypes.FirstOrDefault(s => s.Id == (int)_setting.SecurityType),
            BandType = BandTypes.FirstOrDefault(s => s.Id == (int)_setting.BandType),
            EapMode = EapModes.FirstOrDefault(s => s.Id == (int)_setting.EapMode),
            MakeToolAs = Tools.FirstOrDefault(s => s.Id == (int)_setting.TcpFlag),
            IpMode = IpModes.FirstOrDefault(s => s.Id == (int)_setting.DhcpMode),
            RoamingMode = RoamingModes.FirstOrDefault(r => r.Id == (int)_setting.RoamingMode),
            Region = Regions.FirstOrDefault(r => r.Id == (int)_setting.Region)
        };

        // A missing EAP mode falls back to Id 1, so a tool using an open or PSK setup still has a
        // valid EAP selection.
        if (wifiSettingUiModel.EapMode == null)
        {
            wifiSettingUiModel.EapMode = EapModes.First(e => e.Id == 1);
        }

        wifiSettingUiModel.Ssid.Value = _setting.Ssid;
        wifiSettingUiModel.WifiPassword.Value = _setting.WifiPassword;
        wifiSettingUiModel.UserIdentity.Value = _setting.UserIdentity;
        wifiSettingUiModel.UserKey.Value = _setting.UserKey;
        wifiSettingUiModel.ServerIp.Value = _setting.ServerIp.ToString();
        wifiSettingUiModel.ServerPort.Value = _setting.ServerPort.ToString();
        wifiSettingUiModel.ToolPort.Value = _setting.ToolPort.ToString();
        wifiSettingUiModel.DeviceIp.Value = _setting.DeviceIp.ToString();
        wifiSettingUiModel.GatewayIp.Value = _setting.GatewayIp.ToString();
        wifiSettingUiModel.NetmaskIp.Value = _setting.NetmaskIp.ToString();
        // The MAC bytes are shown as hex separated by colons; the field is display-only and is not
        // read back on save.
        wifiSettingUiModel.MacAddress = StringConverter.GetHexString(_setting.MacAddress, ":");
        wifiSettingUiModel.CanDirectPair = _setting.DirectPairing;
        // A tool value of 0 shows the shared default of 70; any other value, such as 62, is shown
        // as "62".
        wifiSettingUiModel.RssiThreshold.Value = _setting.RssiThreshold == 0 ? _defaultRSSIThresholdValue : _setting.RssiThreshold.ToString();

        AppLogger.InformationLog("Get wifi setting ui model completed");

        return wifiSettingUiModel;
    }

    private WiFiSetting GetWiFiSettingModels()
    {
        AppLogger.InformationLog("Get wifi setting from ui model started");

        // Starts from a deep copy so that fields the form does not edit (channels, licenses, page
        // data) are carried into the save, while _setting itself stays unchanged if saving fails.
        var wiFiSetting = _setting.DeepCopy();
        wiFiSetting.ServerType = (Wifi.ServerType)WifiSetting.ServerType.Id;
        wiFiSetting.SecurityType = (Wifi.SecurityType)(byte)WifiSetting.SecurityType.Id;
        wiFiSetting.BandType = (Wifi.BandType)(byte)WifiSetting.BandType.Id;
        wiFiSetting.EapMode = (Wifi.EapMode)(byte)WifiSetting.EapMode.Id;
        wiFiSetting.TcpFlag = (Wifi.ToolAs)(byte)WifiSetting.MakeToolAs.Id;
        wiFiSetting.DhcpMode = (Wifi.IpMode)(byte)WifiSetting.IpMode.Id;
        wiFiSetting.Ssid = WifiSetting.Ssid.Value;
        wiFiSetting.WifiPassword = WifiSetting.WifiPassword.Value;
        // The results of TryParse are ignored: text that does not parse, such as "70000", leaves
        // the port at 0. The validators are what keep the saved values in range.
        ushort.TryParse(WifiSetting.ServerPort.Value, out ushort serverPort);
        wiFiSetting.ServerPort = serverPort;
        _ = IPAddress.TryParse(WifiSetting.ServerIp.Value, out var serverIp);
        _ = IPAddress.TryParse(WifiSetting.DeviceIp.Value, out var deviceIp);
        _ = IPAddress.TryParse(WifiSetting.GatewayIp.Value, out var gatewayIp);
        _ = IPAddress.TryParse(WifiSetting.NetmaskIp.Value, out var netmaskIp);
        wiFiSetting.ServerIp = serverIp ?? IPAddress.Any;
        wiFiSetting.DeviceIp = deviceIp ?? IPAddress.Any;
        wiFiSetting.GatewayIp = gatewayIp ?? IPAddress.Any;
        wiFiSetting.NetmaskIp = netmaskIp ?? IPAddress.Any;
        wiFiSetting.UserIdentity = WifiSetting.UserIdentity.Value;
        wiFiSetting.UserKey = WifiSetting.UserKey.Value;
        ushort.TryParse(WifiSetting.ToolPort.Value, out ushort toolPort);
        wiFiSetting.ToolPort = toolPort;

        // Region is written only where it is shown; otherwise the copied tool value stays.
        if (CanDisplayRegion)
        {
            wiFiSetting.Region = (Wifi.WifiRegion)WifiSetting.Region.Id;
        }

        // Direct pairing is saved as true only with a controller server type, whatever the
        // checkbox says for other types.
        wiFiSetting.DirectPairing = wiFiSetting.ServerType == Wifi.ServerType.Qcx_Controller && WifiSetting.CanDirectPair;
        
        if (CanDisplayRoaming)
        {
            wiFiSetting.RoamingMode = (Wifi.RoamingMode)WifiSetting.RoamingMode.Id;
            // Roaming Off skips RSSI validation, so a value such as "300" fails byte parsing here
            // and is saved as 0.
            byte.TryParse(WifiSetting.RssiThreshold.Value, out byte rssiThreshold);
            wiFiSetting.RssiThreshold = rssiThreshold;
        }

        AppLogger.InformationLog("Get wifi setting from ui model completed");
        return wiFiSetting;
    }

    private void AddRanges()
    {
        // These bounds feed both the RSSI validator and the view through RssiRange.
        RssiRange = new RangeModel { MinValue = 55, MaxValue = 85 };
    }

    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding the validation rules started");

        // For QX or Accessory with a parse version other than 1 or 2, the SSID, password and key
        // limits stay 0.
        int ssidMaxLength = 0, passwordMaxLength = 0, userIdentityMaxLength = 0, userKeyMaxLength = 0;

        switch (_toolFamily)
        {
            case ToolFamily.QX:
            case ToolFamily.Accessory:
                userIdentityMaxLength = 30;
                // Example: a QX tool using parse version 2 allows SSIDs up to 32 characters and
                // passwords up to 63.
                if (_wifiParseVersion == 1)
                {
                    ssidMaxLength = 20;
                    passwordMaxLength = 20;
                    userKeyMaxLength = 18;
                }
                else if (_wifiParseVersion == 2)
                {
                    ssidMaxLength = 32;
                    passwordMaxLength = 63;
                    userKeyMaxLength = 32;
                }
                break;
            case ToolFamily.Revolution:
                ssidMaxLength = 32;
                passwordMaxLength = 32;
                userIdentityMaxLength = 30;
                userKeyMaxLength = 30;
                break;
        }

        var requiredErrorMessage = LocalizationService.GetValue("Error_Common_Required");
        var maxLengthMessage = LocalizationService.GetValue("Error_Common_MaxLength_Allowed");
        // One IpValidator instance is shared by the device, gateway and netmask fields.
        var ipValidator = new IpValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_IpAddress") };

        // Rules are appended with AddRange, so calling this method twice on the same model would
        // stack duplicate rules.
        WifiSetting.Ssid.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, LocalizationService.GetValue("WifiSetupPage_SSID")) },
            new MaxLengthValidator { MaximumLength = ssidMaxLength, ErrorMessage = string.Format(maxLengthMessage, ssidMaxLength) }
        });

        WifiSetting.WifiPassword.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, LocalizationService.GetValue("WifiSetupPage_Network_Password")) },
            new MaxLengthValidator { MaximumLength = passwordMaxLength, ErrorMessage = string.Format(maxLengthMessage, passwordMaxLength) }
        });

        WifiSetting.UserIdentity.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, LocalizationService.GetValue("WifiSetupPage_UserIdentity")) },
            new MaxLengthValidator { MaximumLength = userIdentityMaxLength, ErrorMessage = string.Format(maxLengthMessage, userIdentityMaxLength) }
        });

        WifiSetting.UserKey.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, LocalizationService.GetValue("WifiSetupPage_UserPassword")) },
            new MaxLengthValidator { MaximumLength = userKeyMaxLength, ErrorMessage = string.Format(maxLengthMessage, userKeyMaxLength) }
        });

        // The tool port accepts only whole numbers from 0 to 65535, which matches the ushort that
        // GetWiFiSettingModels parses into.
        WifiSetting.ToolPort.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, LocalizationService.GetValue("WifiSetupPage_ToolPortNumber")) },
            new NumberValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new DecimalValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") },
            new GreaterThanOrEqualToValidator { MinimumValue = 0, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), 0) },
            new LesserThanOrEqualToValidator { MaximumValue = 65535, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), 65535) }
        });

        WifiSetting.DeviceIp.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, LocalizationService.GetValue("WifiSetupPage_Device_IP_Address")) },
            ipValidator
        });

        WifiSetting.GatewayIp.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, LocalizationService.GetValue("WifiSetupPage_Gateway_IP_Address")) },
            ipValidator
        });

        WifiSetting.NetmaskIp.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, LocalizationService.GetValue("WifiSetupPage_Netmask_IP_Address")) },
            ipValidator
        });
        // The RSSI rule takes its error text from the localization service and rejects decimals
        // inside the 55 to 85 range.
        WifiSetting.RssiThreshold.Validations.Add(new RangeValidator(LocalizationService) { MinimumValue = RssiRange.MinValue, MaximumValue = RssiRange.MaxValue, NoDecimal = true });

        AppLogger.InformationLog("Adding the validation rules completed");
    }

    private void UpdatedDeviceIpPortValidations()
    {
        var requiredErrorMessage = LocalizationService.GetValue("Error_Common_Required");

        // Rules exist after the first call; later calls only retitle the Required messages and
        // reset IsValid so that an error for the previous server type disappears.
        if (WifiSetting.ServerIp.Validations.Any() && WifiSetting.ServerPort.Validations.Any())
        {
            WifiSetting.ServerIp.IsValid = true;
            // The RequiredValidator is found by type, since it is the first rule added in the else
            // branch below.
            var requiredValidator = WifiSetting.ServerIp.Validations.First(a => a is RequiredValidator);
            requiredValidator.ErrorMessage = string.Format(requiredErrorMessage, DeviceIpAddressTitle);

            WifiSetting.ServerPort.IsValid = true;
            var portValidator = WifiSetting.ServerPort.Validations.First(a => a is RequiredValidator);
            portValidator.ErrorMessage = string.Format(requiredErrorMessage, DevicePortNumberTitle);
        }
        else
        {
            // The first call for this model adds both rule sets, with messages built from the
            // titles just set by ServerTypeChanged.
            WifiSetting.ServerIp.Validations.AddRange(new List<IValidationRule<string>>
            {
                new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, DeviceIpAddressTitle) },
                new IpValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_IpAddress") }
            });

            WifiSetting.ServerPort.Validations.AddRange(new List<IValidationRule<string>>
            {
                new RequiredValidator { ErrorMessage = string.Format(requiredErrorMessage, DevicePortNumberTitle) },
                new NumberValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
                new DecimalValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") },
                new GreaterThanOrEqualToValidator { MinimumValue = 0, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), 0) },
                new LesserThanOrEqualToValidator { MaximumValue = 65535, ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), 65535) }
            });
        }
    }

    private bool AreFieldsValid()
    {
        AppLogger.InformationLog("Validating the fields started");
        // Each later group runs only while isValid is still true, so validation stops at the first
        // failing group and the fields after it are not validated on that attempt.
        var isValid = WifiSetting.Ssid.Validate() && WifiSetting.ServerType != null && WifiSetting.SecurityType != null && WifiSetting.BandType != null && WifiSetting.MakeToolAs != null && WifiSetting.IpMode != null && WifiSetting.EapMode != null;
        // Visibility flags decide which sections count. For example, with an open network neither
        // the password nor the EAP fields are checked.
        if (isValid && IsRouterPasswordVisible)
        {
            isValid = WifiSetting.WifiPassword.Validate();
        }

        if (isValid && IsEapVisible)
        {
            isValid = WifiSetting.UserIdentity.Validate() && WifiSetting.UserKey.Validate();
        }

        if (isValid && IsToolClient)
        {
            isValid = WifiSetting.ServerIp.Validate() && WifiSetting.ServerPort.Validate();
        }

        if (isValid && IsToolServerMode)
        {
            isValid = WifiSetting.ToolPort.Validate();
        }

        if (isValid && IsStaticIp)
        {
            isValid = WifiSetting.DeviceIp.Validate() && WifiSetting.GatewayIp.Validate() && WifiSetting.NetmaskIp.Validate();
        }

        if (isValid && CanDisplayRegion)
        {
            isValid = WifiSetting.Region != null;
        }

        if (isValid && CanDisplayRoaming)
        {
            // Roaming Off (Id 0) needs no threshold; any other mode needs an RSSI value that
            // passes the range rule.
            isValid = WifiSetting.RoamingMode != null && (WifiSetting.RoamingMode.Id == 0 || WifiSetting.RssiThreshold.Validate());
        }

        AppLogger.InformationLog($"Validating the fields completed | Is valid : {isValid}");
        return isValid;
    }

    /// <summary>
    /// Ignores the first seven bytes and the last byte of the raw response; if every byte between
    /// them is 0 or 255, or there are none, the data counts as blank.
    /// </summary>
    private bool AreToolDataInvalid() => _setting.Response.Skip(7).SkipLast(1).All(a => a is 255 or 0);

    private async Task<bool> SaveQxSetting(WiFiSetting setting)
    {
        AppLogger.InformationLog($"Saving {_toolFamily} tool data");
        var isSuccess = false;
        for (var i = 0; i < _wifiMaxPages; i++)
        {
            // Each page gets its own copy with its PageId, so the shared setting passed in is
            // never changed.
            WiFiSetting pageSetting = setting.DeepCopy();
            var page = ToolConstants.WifiPage_1 + i;
            pageSetting.PageId = (ushort)page;
            // A write counts as successful when it returns a non-null response; writes retry 3
            // times, unlike reads, which retry _retryCount times.
            isSuccess = await SetToolMessage<WiFiSetting>(new WiFiSettingParser(_wifiParseVersion, page), pageSetting, true, _timeout, 3, _toolMessageOption).ConfigureAwait(false) != null;

            if (!isSuccess)
                return false;
        }

        return isSuccess;
    }

    private void SetQxWiFiSetting(WiFiSetting wiFiSetting, int page)
    {
        // Page 1 becomes the base object, so later pages must arrive after it, as InitialiseQxData
        // ensures.
        if (page == ToolConstants.WifiPage_1)
        {
            _setting = wiFiSetting;
            return;
        }

        switch (_wifiParseVersion)
        {
            // Version 1 takes the port, MAC, identity and key from the second page; any other page
            // is ignored.
            case 1:
            {
                // Page 621
                if (page == ToolConstants.WifiPage_2)
                {
                    _setting.ToolPort = wiFiSetting.ToolPort;
                    _setting.MacAddress = wiFiSetting.MacAddress;
                    _setting.UserIdentity = wiFiSetting.UserIdentity;
                    _setting.UserKey = wiFiSetting.UserKey;
                }
                break;
            }
            // Version 2 spreads the remaining fields over pages 2 to 4, including licenses and
            // region on page 2 and channels on page 4.
            case 2:
            {
                // Page 621
                if (page == ToolConstants.WifiPage_2)
                {
                    _setting.ToolPort = wiFiSetting.ToolPort;
                    _setting.MacAddress = wiFiSetting.MacAddress;
                    _setting.UserIdentity = wiFiSetting.UserIdentity;
                    _setting.ToolProtocolLicenses = wiFiSetting.ToolProtocolLicenses;
                    _setting.Region = wiFiSetting.Region;
                }

                // Page 622
                if (page == ToolConstants.WifiPage_3)
                {
                    _setting.WifiPassword = wiFiSetting.WifiPassword;
                }

                // Page 623
                if (page == ToolConstants.WifiPage_4)
                {
                    _setting.UserKey = wiFiSetting.UserKey;
                    _setting.Channels = wiFiSetting.Channels;
                }

                break;
            }
        }
    }

    private async Task<bool> InitialiseRtsData()
    {
        AppLogger.InformationLog("Initialise Rts tool data started");

        // The same request object is reused, with only PageNumber changed, for the second read.
        var getWifi = new RtsWifi { PageNumber = 1 };
        RtsWifiParser parser = new();

        // RTS reads use their own timeout of 1000 and 3 retries, instead of the QX constants.
        var rtsWifiPage1 = await SetToolMessage<RtsWifi>(parser, getWifi, false, 1000, 3, _toolMessageOption);
        RtsWifi rtsWifiPage2 = null;

        // Page 2 is requested only if page 1 answered; a failure on either page makes the whole
        // read fail.
        if (rtsWifiPage1 != null)
        {
            getWifi.PageNumber = 2;
            rtsWifiPage2 = await SetToolMessage<RtsWifi>(parser, getWifi, false, 1000, 3, _toolMessageOption);
        }

        if (rtsWifiPage1 == null || rtsWifiPage2 == null)
            return false;

        // Page 1 supplies the base setting, and page 2 adds region, EAP credentials and direct
        // pairing.
        _setting = rtsWifiPage1.WiFiSetting;
        _setting.Region = rtsWifiPage2.WiFiSetting.Region;
        _setting.UserIdentity = rtsWifiPage2.WiFiSetting.UserIdentity;
        _setting.UserKey = rtsWifiPage2.WiFiSetting.UserKey;
        _setting.DirectPairing = rtsWifiPage2.WiFiSetting.DirectPairing;
        // If ToolInformation is null, MacAddress stays null.
        _setting.MacAddress = _appToolState.ToolInformation?.MacAddress; // Not available in both the pages. Hence taking it from tool information static data.

        AppLogger.InformationLog("Initialise tool data completed");

        return true;
    }

    private async Task<bool> SaveRtsSetting(WiFiSetting wiFiSetting)
    {
        AppLogger.InformationLog("Saving Rts tool data");

        var isSuccess = false;

        var parser = new RtsWifiParser();

        // The same RtsWifi carries the full setting for both pages; only PageNumber changes
        // between the writes.
        RtsWifi rtsWifi = new()
        {
            PageNumber = 1,
            WiFiSetting = wiFiSetting
        };

        var response = await SetToolMessage<BaseRtsSetResponse>(parser, rtsWifi, true, 1000, 3, _toolMessageOption);

        // Page 2 is written only after page 1 reports IsSuccess, and the overall result is page
        // 2's IsSuccess.
        if (response != null && response.IsSuccess)
        {
            rtsWifi.PageNumber = 2;

            // The second page is given a longer timeout, 2000 instead of 1000.
            var secondPageResponse = await SetToolMessage<BaseRtsSetResponse>(parser, rtsWifi, true, 2000, 3, _toolMessageOption);

            if (secondPageResponse != null)
            {
                isSuccess = secondPageResponse.IsSuccess;
            }
        }

        return isSuccess;
    }

    /// <summary>
    /// Handles the save operation by validating the form and performing the save logic.
    /// </summary>
    protected override async Task OnSave()
    {
        // Invalid input returns before any loader or tool traffic, leaving the form as it is.
        if (!AreFieldsValid()) return;

        AppLogger.InformationLog("Saving the wifi setting data started");
        var isSuccess = false;

        // Get wifi setting from ui model
        WiFiSetting wiFiSetting = GetWiFiSettingModels();
        LogWifiSetupData(nameof(OnSave), wiFiSetting);

        // The lambdas capture wiFiSetting, so every family writes the same converted model.
        Dictionary<ToolFamily, Func<Task<bool>>> saveActions = new()
        {
            { ToolFamily.QX, () => SaveQxSetting(wiFiSetting) },
            { ToolFamily.Revolution, () => SaveRtsSetting(wiFiSetting) },
            { ToolFamily.Accessory, () => SaveQxSetting(wiFiSetting) }
        };

        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            if (saveActions.ContainsKey(_toolFamily))
            {
                // A family missing from the map leaves isSuccess false, which reports a failed
                // save.
                isSuccess = await saveActions[_toolFamily]();
            }
        }
        finally
        {
            // The loader is dismissed before the toast so that the two do not overlap.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        if (isSuccess)
        {
            AppLogger.InformationLog("Successfully saved the data");
            await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Success"));
            // The page is left only on success; after a failure the user stays on the form, with
            // the entered data, and can try again.
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog("Failed to save the data");
            await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Failed"));
        }
    }
    #region Logging

    /// <summary>
    /// Only the enum, flag and channel fields are logged; the SSID, passwords, keys and addresses
    /// are not written to the log.
    /// </summary>
    private void LogWifiSetupData(string dataType, WiFiSetting wiFiSetting)
    {
        const string format = "{0} : {1} | ";
        var data = new StringBuilder();

        data.Append($"{dataType} Parameters - ");
        data.AppendFormat(format, nameof(wiFiSetting.ServerType), wiFiSetting.ServerType);
        data.AppendFormat(format, nameof(wiFiSetting.SecurityType), wiFiSetting.SecurityType);
        data.AppendFormat(format, nameof(wiFiSetting.BandType), wiFiSetting.BandType);
        data.AppendFormat(format, nameof(wiFiSetting.EapMode), wiFiSetting.EapMode);
        data.AppendFormat(format, nameof(WifiSetting.MakeToolAs), wiFiSetting.TcpFlag);
        data.AppendFormat(format, nameof(WifiSetting.IpMode), wiFiSetting.DhcpMode);
        data.AppendFormat(format, nameof(wiFiSetting.RoamingMode), wiFiSetting.RoamingMode);
        data.AppendFormat(format, nameof(wiFiSetting.Region), wiFiSetting.Region);
        data.AppendFormat(format, nameof(wiFiSetting.RssiThreshold), wiFiSetting.RssiThreshold);
        data.AppendFormat(format, nameof(wiFiSetting.DirectPairing), wiFiSetting.DirectPairing);
        // An empty channel list is logged as "Auto selection".
        data.AppendFormat(format, nameof(wiFiSetting.Channels), wiFiSetting.Channels.Count > 0 ? string.Join(", ", wiFiSetting.Channels) : "Auto selection");

        AppLogger.InformationLog(data.ToString());
    }

    #endregion
        
    #region Base Overrides

    /// <inheritdoc/>
    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");

        // A picked WiFi device only fills the SSID. It is checked first, so if both keys are
        // present the channel data is ignored.
        if (query.ContainsKey("WifiDevice"))
        {
            var wifiDevice = (WifiDevice)query["WifiDevice"];
            WifiSetting.Ssid.Value = wifiDevice.Name;
        }
        else if (query.ContainsKey("WifiSetting"))
        {
            var wifiSetting = (WiFiSetting)query["WifiSetting"];
            // Only the chosen channels are taken from the returned setting; they reach the tool
            // because the next save deep-copies _setting.
            _setting.Channels = wifiSetting.Channels;
        }
    }

    /// <inheritdoc/>
    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();

        if (!_isDataInitialised)
        {
            // The flag is set only inside the callback handed to Await, so a later return to this
            // page skips the fetch once that callback has run.
            InitialiseData().Await(() => { _isDataInitialised = true; }, ex => { throw ex; });
        }
    }

    #endregion

}
