using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.Database.DataStore;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Database;
using InsightConnect.Models.Responses;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.Bluetooth;

public partial class BluetoothToolPageViewModel : BasePageViewModel
{
  #region Fields

  private readonly IPermissionService _permissionService;
  private readonly IAppServices _appServices;
  private readonly IBluetoothToolDataStore _toolDataStore;

  private List<BluetoothTool> _recentTools;
  private List<BluetoothTool> _availableTools;

  private int _filterType = _defaultAllToolId;
  private const int _recentToolsIndex = 0;
  private const int _availableToolsIndex = 1;
  private const int _defaultAllToolId = -1;

  [ObservableProperty]
  private ObservableCollection<GroupedItem<string, BluetoothTool>> _allDevices;

  [ObservableProperty]
  private string _searchText = string.Empty;

  #endregion

  #region Constructor

  public BluetoothToolPageViewModel(
    INavigationService navigationService,
    ICommunicator communicator,
    IAlertService alertService,
    IAppLogger appLogger,
    ILocalizationService localizationService,
    IPermissionService permissionService,
    IAppServices appServices,
    IBluetoothToolDataStore dataStore) : base(navigationService, communicator, alertService, appLogger, localizationService)
  {
    _permissionService = permissionService;
    _appServices = appServices;
    _toolDataStore = dataStore;
    _availableTools = [];

    Communicator.Initialise(CommunicationMode.BLE);

    AllDevices = new ObservableCollection<GroupedItem<string, BluetoothTool>>
    {
      new(LocalizationService.GetValue("BluetoothToolPage_RecentlyUsed_Title"), new ObservableRangeCollection<BluetoothTool>()),
      new(LocalizationService.GetValue("BluetoothToolPage_Available_Title"), new ObservableRangeCollection<BluetoothTool>()),
    };
  }

  #endregion

  #region RelayCommands

  [RelayCommand]
  private async Task ScanAsync()
  {
    AppLogger.InformationLog(message: $"Scan button clicked");
    await OnScanCommandExecuted()
      .ConfigureAwait(continueOnCapturedContext: false);
  }

  [RelayCommand]
  private async Task ToolSelectedAsync(BluetoothTool device)
  {
    AppLogger.InformationLog(message: $"Bluetooth tool Selected : {device.Name}");
    await OnNewToolSelected(device)
      .ConfigureAwait(continueOnCapturedContext: false);
  }

  [RelayCommand]
  private async Task ToolSettingAsync(BluetoothTool bluetoothTool)
  {
    AppLogger.InformationLog($"Tool setting button clicked | Tool : {bluetoothTool.Name}");
    await NavigateToToolSetting(bluetoothTool)
      .ConfigureAwait(continueOnCapturedContext: false);
  }

  [RelayCommand]
  private async Task RecentToolSelectedAsync(BluetoothTool bluetoothTool)
  {
    AppLogger.InformationLog(message: $"Recent bluetooth tool selected : {bluetoothTool.Name}");

    if (!await CanProceedBleCommunication())
    {
      return;
    }

    await ConnectToTool(bluetoothTool, false)
      .ConfigureAwait(continueOnCapturedContext: false);
  }

  [RelayCommand]
  private async Task FilterAsync()
  {
    AppLogger.InformationLog(message: $"Filter button clicked");

    string selectedType = await AlertService.DisplayActionSheet(
      LocalizationService.GetValue("Common_Tool_Type"),
      LocalizationService.GetValue("Common_Cancel"),
      [
        LocalizationService.GetValue("Common_All"),
        LocalizationService.GetValue("Common_Tool_QX"),
        LocalizationService.GetValue("Common_Tool_RTS")
      ]);

    AppLogger.InformationLog(message: $"Filter type selected from action sheet : {selectedType ?? "Not Selected"}");

    if (selectedType is null || selectedType == LocalizationService.GetValue("Common_Cancel"))
    {
      return;
    }

    int selectedFilterType = GetSelectedFilterType(selectedType);

    if (selectedFilterType == _filterType)
    {
      return;
    }

    _filterType = selectedFilterType;

    if (string.IsNullOrEmpty(SearchText))
    {
      Search();
    }
    else
    {
      SearchText = string.Empty;
    }
  }

  [RelayCommand]
  private void Search()
  {
    if (ScanCommand.IsRunning)
    {
      return;
    }

    IEnumerable<BluetoothTool> recentResults = _recentTools;

    if (_filterType != _defaultAllToolId)
    {
      recentResults = _recentTools.Where(t => t.ToolType == _filterType);
    }

    string searchText = SearchText;

    if (string.IsNullOrWhiteSpace(searchText))
    {
      SetAllDevicesItemSource(_availableTools, recentResults);
      return;
    }

    AppLogger.InformationLog(message: $"Bluetooth tool searched | Input : {searchText}");

    searchText = searchText.Trim();

    IEnumerable<BluetoothTool> recentTools = GetSearchResults(searchText, recentResults);
    IEnumerable<BluetoothTool> availableTools = GetSearchResults(searchText, _availableTools);

    SetAllDevicesItemSource(availableTools, recentTools);
  }

  private IEnumerable<BluetoothTool> GetSearchResults(string input, IEnumerable<BluetoothTool> tools)
  {
    return tools.Where(t => t.Name.Contains(input, StringComparison.OrdinalIgnoreCase));
  }

  private int GetSelectedFilterType(string type)
  {
    int filterType = _defaultAllToolId;

    if (type == LocalizationService.GetValue("Common_All"))
    {
      filterType = _defaultAllToolId;
    }
    else if (type == LocalizationService.GetValue("Common_Tool_QX"))
    {
      filterType = (int)ToolFamily.QX;
    }
    else if (type == LocalizationService.GetValue("Common_Tool_RTS"))
    {
      filterType = (int)ToolFamily.Revolution;
    }

    return filterType;
  }

  private void SetRecentToolItemSource(IEnumerable<BluetoothTool> tools)
  {
    ClearAndAddObservableRangeCollection(AllDevices[_recentToolsIndex], tools);
  }

  private void SetAllDevicesItemSource(IEnumerable<BluetoothTool> availableTools, IEnumerable<BluetoothTool> recentTools)
  {
    SetRecentToolItemSource(recentTools);
    ClearAndAddObservableRangeCollection(AllDevices[_availableToolsIndex], availableTools);
  }

  #region ScanCommand

  private async ValueTask OnScanCommandExecuted()
  {
    if (ScanCommand.IsRunning)
    {
      return;
    }

    try
    {
      await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Scanning"))
        .ConfigureAwait(continueOnCapturedContext: false);
      _availableTools.Clear();

      if (await CanProceedBleCommunication())
      {
        AppLogger.InformationLog(message: $"Getting the bluetooth devices");

        IList<IRDevice> tools = await Communicator
          .GetDevices()
          .ConfigureAwait(continueOnCapturedContext: false);

        _recentTools.ForEach(r => r.IsInRange = false);

        foreach (IRDevice tool in tools)
        {
          BluetoothTool recentTool = _recentTools.Find(r => r.DeviceId == tool.DeviceId);

          if (recentTool is not null)
          {
            recentTool.IsInRange = true;
          }
          else
          {
            _availableTools.Add(
              item: new BluetoothTool { DeviceId = tool.DeviceId, Name = tool.Name });
          }
        }

        _recentTools = _recentTools
          .OrderByDescending(t => t.IsInRange)
          .ThenByDescending(t => t.LastUsed)
          .ToList();

        SearchText = string.Empty;
        SetAllDevicesItemSource(_availableTools, _recentTools);
      }
    }
    finally
    {
      await AlertService.DismissLoader()
        .ConfigureAwait(continueOnCapturedContext: false);
    }
  }

  #endregion

  #region Bluetooth Features

  private async Task<bool> CanProceedBleCommunication()
  {
    if (!await VerifyPermissions().ConfigureAwait(false))
    {
      return false;
    }

    if (!Communicator.IsCurrentStateEnabled)
    {
      await RequestTurnOnBluetooth()
        .ConfigureAwait(continueOnCapturedContext: false);

      await Task.Delay(millisecondsDelay: 500);
    }

    return Communicator.IsCurrentStateEnabled;
  }

  private async ValueTask RequestTurnOnBluetooth()
  {
    if (_appServices.PlatformType == PlatformType.Android)
    {
      AppLogger.InformationLog(message: $"Turn oning the bluetooth");
      _appServices.TurnOnBluetooth();
    }
    else
    {
      bool isSuccess = await AlertService.DisplayAlert(
        title: LocalizationService.GetValue("Common_Alert_Title"),
        message: LocalizationService.GetValue("BluetoothToolPage_Alert_Turnon"),
        accept: LocalizationService.GetValue("Common_Alert_Settings"),
        cancel: LocalizationService.GetValue("Common_Cancel"))
        .ConfigureAwait(continueOnCapturedContext: false);

      if (isSuccess)
      {
        AppLogger.InformationLog(message: $"Opening bluetooth settings to Turn On bluetooth");
        _appServices.OpenBluetoothSettings();
      }
    }
  }

  #endregion

  #region Connecting Bluetooth Devices

  private async Task OnNewToolSelected(BluetoothTool device)
  {
    if (!await CanProceedBleCommunication())
    {
      return;
    }

    string message =
      $"{LocalizationService.GetValue(resourceKey: "BluetoothToolPage_Alert_Steps_1")} " +
      $"{Environment.NewLine}" +
      $"{Environment.NewLine}" +
      $"{LocalizationService.GetValue(resourceKey: "BluetoothToolPage_Alert_Steps_2")}";

    await AlertService.DisplayAlert(
      title: LocalizationService.GetValue("BluetoothToolPage_Alert_Steps_Title"),
      message: message,
      cancel: LocalizationService.GetValue("Common_Alert_OK"))
      .ConfigureAwait(continueOnCapturedContext: false);

    await ConnectToTool(device, true)
      .ConfigureAwait(continueOnCapturedContext: false);
  }

  private async Task ConnectToTool(BluetoothTool device, bool isNewTool)
  {
    bool isSuccess = false;

    try
    {
      AppLogger.InformationLog(message: $"Connecting to tool is started");

      await AlertService.StartLoader(
        string.Format(LocalizationService.GetValue("BluetoothToolPage_Loader_Connecting_Title"), device.Name))
        .ConfigureAwait(continueOnCapturedContext: false);

      Response response = await Communicator.ConnectAsync(device)
        .ConfigureAwait(continueOnCapturedContext: false);

      if (response.IsSuccess)
      {
        AppLogger.InformationLog(message: $"Successfully connected to tool");
        isSuccess = true;

        await SaveToolInDb(device, isNewTool)
          .ConfigureAwait(continueOnCapturedContext: false);
      }

      AppLogger.InformationLog(message: $"Connecting to tool is completed");
      await DisplayConnectionStatus(response, device.Name).ConfigureAwait(continueOnCapturedContext: false);
    }
    finally
    {
      await AlertService.DismissLoader()
        .ConfigureAwait(continueOnCapturedContext: false);
    }

    if (isSuccess)
    {
      await NavigateToDashboard().ConfigureAwait(continueOnCapturedContext: false);
    }
  }

  private async Task DisplayConnectionStatus(Response response, string deviceName)
  {
    string message = response.IsSuccess
      ? string.Format(LocalizationService.GetValue("BluetoothToolPage_Connected_Success"), deviceName)
      : response.ErrorMessage;

    if (string.IsNullOrEmpty(message))
    {
      bool isSuccess = await AlertService.DisplayAlert(
        title: LocalizationService.GetValue("BluetoothToolPage_Alert_Connection_Error"),
        message: LocalizationService.GetValue("BluetoothToolPage_Alert_Forget_Message"),
        accept: LocalizationService.GetValue("BluetoothSettingPage_Forget"),
        cancel: LocalizationService.GetValue("Common_Cancel"))
        .ConfigureAwait(continueOnCapturedContext: false);

      if (isSuccess)
      {
        AppLogger.InformationLog(message: $"Opening bluetooth settings to forget the tool");
        _appServices.OpenBluetoothSettings();
      }
    }
    else
    {
      AppLogger.InformationLog(message: $"Connection status toast message : {message}");

      await AlertService.DisplayToast(message)
        .ConfigureAwait(continueOnCapturedContext: false);
    }
  }

  private Task SaveToolInDb(BluetoothTool bluetoothTool, bool isNewTool)
  {
    AppLogger.InformationLog(message: $"Saving bluetooth tool to data base");

    if (isNewTool)
    {
      bluetoothTool.ToolType = (int)Communicator.ToolFamily;
    }

    bluetoothTool.LastUsed = DateTime.UtcNow;

    return _toolDataStore.SaveBluetoothTool(bluetoothTool);
  }

  private Task NavigateToDashboard()
  {
    Dictionary<string, object> query = new()
    {
      { "IsNewToolConnected", true }
    };

    return NavigationService.NavigateAsync("DashboardPage", true, true, query);
  }

  private Task NavigateToToolSetting(BluetoothTool bluetoothTool)
  {
    Dictionary<string, object> query = new()
    {
      { "BluetoothTool", bluetoothTool.DeepCopy() }
    };

    return NavigationService.NavigateAsync("BluetoothSettingPage", query);
  }

  #endregion

  #region Initialise Data

  private async Task GetRecentlyUsedTools()
  {
    AppLogger.InformationLog(message: $"Get recently used tools started");
    if (_recentTools is null)
    {
      _recentTools = await _toolDataStore.GetBluetoothTools();
      SetRecentToolItemSource(_recentTools);
    }
    else
    {
      Search();
    }

    AppLogger.InformationLog(message: $"Get recently used tools completed");
  }

  private async Task<bool> VerifyPermissions()
  {
    bool isSuccess = await _permissionService.CheckAndRequestBluetoothPermissions()
      .ConfigureAwait(continueOnCapturedContext: false);

    if (isSuccess)
    {
      return true;
    }

    string permission = LocalizationService.GetValue("Common_Alert_Permission_Message");

    if (_appServices.PlatformType == PlatformType.Android)
    {
      permission = _appServices.IsAndroidBuildVersionGreaterThan31()
        ? LocalizationService.GetValue("BluetoothToolPage_Alert_Scan_Connect_Permission")
        : LocalizationService.GetValue("BluetoothToolPage_Alert_Location_Permission");
    }

    isSuccess = await AlertService.DisplayAlert(
      title: LocalizationService.GetValue("Permission_Alert_Title"),
      message: permission,
      accept: LocalizationService.GetValue("Common_Alert_Settings"),
      cancel: LocalizationService.GetValue("Common_Cancel"));

    if (isSuccess)
    {
      AppLogger.InformationLog(message: $"Opening the app settings");
      _appServices.LaunchAppSettings();
    }

    return false;
  }

  private async Task InitialiseData()
  {
    await GetRecentlyUsedTools()
      .ConfigureAwait(continueOnCapturedContext: true);

    await CanProceedBleCommunication()
      .ConfigureAwait(continueOnCapturedContext: false);
  }

  #endregion

  #endregion

  #region Lifecycle Events

  /// <summary>
  /// Fires when the page is navigating to
  /// </summary>
  /// <param name="query"> Navigation parameters that contains navigation data</param>
  public override void OnApplyQueryAttributes(IDictionary<string, object> query)
  {
    AppLogger.InformationLog(message: $"Query attributes received");

    if (query.ContainsKey("BluetoothTool"))
    {
      BluetoothTool deletedTool = (BluetoothTool)query["BluetoothTool"];
      BluetoothTool tool = _recentTools.Find(r => r.Id == deletedTool.Id);

      if (tool is not null)
      {
        _ = _recentTools.Remove(tool);

        AppLogger.InformationLog(message: $"Removed the bluetooth tool from recently used tools");

        SetRecentToolItemSource(_recentTools);
      }
    }
    else if (query.ContainsKey("UpdateBluetoothTool"))
    {
      BluetoothTool updatedTool = (BluetoothTool)query["UpdateBluetoothTool"];
      BluetoothTool tool = _recentTools.Find(r => r.Id == updatedTool.Id);

      if (tool is not null)
      {
        tool.TagName = updatedTool.TagName;
        tool.TagColor = updatedTool.TagColor;

        AppLogger.InformationLog(message: $"Updated the tag name and color of bluetooth tool");
      }
    }
  }

  /// <summary>
  /// Fires when the user is navigated to page
  /// </summary>
  [SuppressMessage(
    "Reliability", "VSTHRD110:Observe result of async calls",
    Justification = "Fire and forget")]
  public override void OnNavigatedTo()
  {
    base.OnNavigatedTo();

    InitialiseData().Await(ex => throw ex);
  }

  #endregion
}
