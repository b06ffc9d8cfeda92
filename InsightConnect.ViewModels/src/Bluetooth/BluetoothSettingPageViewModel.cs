/*
 * Backs a page for editing one stored Bluetooth tool: its tag name, its tag color and, for a
 * connected QX or Revolution tool, a keep-alive toggle. On navigation, InitialiseData uses the
 * tool passed in through query attributes, or else loads the first stored tool while connected,
 * and reads the current keep-alive state from the cached tool settings in IAppToolState. Save
 * first persists the tool, then writes the keep-alive change to the device through the matching
 * family method. Forget deletes and unpairs the tool. Both commands go back with the tool under
 * different query keys.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.Database.DataStore;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Database;
using InsightConnect.Models.PageParsers.Revolution;
using System.Collections.ObjectModel;

namespace InsightConnect.ViewModels.Bluetooth
{
    public partial class BluetoothSettingPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Six tag color choices, put into TagColors in the order declared here; the page binds to
        /// that list and passes the chosen string to TagColorSelect.
        /// </summary>
        const string _blueColor = "#113F8C";
        const string _skyBlueColor = "#00A1CB";
        const string _yellowColor = "#D0D102";
        const string _pinkColor = "#D70060";
        const string _purpleColor = "#93278F";
        const string _greenColor = "#32742C";

        #region Private Readonly Fields
        readonly IBluetoothToolDataStore _toolDataStore;
        readonly IAppServices _appServices;
        /// <summary>
        /// Shared tool state: ToolFamily picks the keep-alive path, and its cached general,
        /// flash-memory and RTS settings are read here and replaced only after the tool accepts a
        /// write.
        /// </summary>
        readonly IAppToolState _appToolState;
        #endregion

        #region Public Properties

        [ObservableProperty]
        private BluetoothTool _bluetoothTool;

        [ObservableProperty]
        private bool _keepAlive;

        /// <summary>
        /// True only while a tool is connected and its family is QX or Revolution; it also gates
        /// the device write in OnSaveExecuted.
        /// </summary>
        [ObservableProperty]
        private bool _canDisplayKeepAlive;

        [ObservableProperty]
        private ObservableCollection<string> _tagColors;

        #endregion

        #region Commands

        /// <summary>
        /// Only changes the in-memory tool; nothing is persisted until Save runs.
        /// </summary>
        [RelayCommand]
        private void TagColorSelect(string color)
        {
            AppLogger.InformationLog("Tag color selected");

            BluetoothTool.TagColor = color;
        }

        [RelayCommand]
        private async Task Save()
        {
            AppLogger.InformationLog("Save button clicked");

            await OnSaveExecuted().ConfigureAwait(false);
        }

        [RelayCommand]
        private async Task ForgetAsync()
        {
            AppLogger.InformationLog("Forget button clicked");

            await OnForgetExecuted().ConfigureAwait(false);
        }

        private async Task OnForgetExecuted()
        {
            // The confirm button label depends on platform: Android gets the OK text, other
            // platforms get the Settings text.
            string positiveButton = _appServices.PlatformType == PlatformType.Android ? LocalizationService.GetValue("Common_Alert_OK") : LocalizationService.GetValue("Common_Alert_Settings");
            if (!await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title"), LocalizationService.GetValue("BluetoothSettingPage_Forget_AlertMessage"),
                                                              positiveButton, LocalizationService.GetValue("Common_Cancel")))
            {
                return;
            }

            AppLogger.InformationLog("Forgetting device");

            // The stored record is deleted before unpairing is attempted, so it is gone even when
            // the unpair fails.
            await _toolDataStore.DeleteBluetoothTool(BluetoothTool);

            // When UnPairDevice returns false, the system Bluetooth settings are opened so the
            // user can remove the pairing there.
            if (!Communicator.UnPairDevice(BluetoothTool))
            {
                AppLogger.InformationLog("Opening bluetooth settings to forget the device");

                _appServices.OpenBluetoothSettings();
            }

            // The "BluetoothTool" key marks a forgotten tool; OnSaveExecuted sends
            // "UpdateBluetoothTool" instead, so the previous page can tell the two apart.
            var queryAttr = new Dictionary<string, object>
            {
                { "BluetoothTool", BluetoothTool }
            };

            await NavigationService.GoBackAsync(queryAttr).ConfigureAwait(false);
        }


        private async Task OnSaveExecuted()
        {
            AppLogger.InformationLog("Saving the bluetooth tool");

            // Trims stray whitespace from the tag name; a null name stays null.
            BluetoothTool.TagName = BluetoothTool.TagName?.Trim();

            var isSuccess = await _toolDataStore.SaveBluetoothTool(BluetoothTool).ConfigureAwait(false);

            if (isSuccess && CanDisplayKeepAlive)
            {
                // Maps each family that supports keep-alive to its writer; each writer returns the
                // flag it was given when the device already matches the toggle.
                var actions = new Dictionary<ToolFamily, Func<bool, Task<bool>>>
                {
                    { ToolFamily.QX, SetKeepAliveForQx },
                    { ToolFamily.Revolution, SetKeepAliveForRts }
                };
                // A family with no entry makes the save count as failed even though the database
                // write worked. The delegate always receives true here, because this branch needs
                // isSuccess.
                isSuccess = actions.ContainsKey(_appToolState.ToolFamily) && await actions[_appToolState.ToolFamily].Invoke(isSuccess).ConfigureAwait(false);
            }

            if (isSuccess)
            {
                AppLogger.InformationLog("Successfully saved the bluetooth tool");

                await AlertService.DisplayToast(LocalizationService.GetValue("BluetoothSettingPage_Save_Success")).ConfigureAwait(false);

                var queryAttr = new Dictionary<string, object>
                {
                    { "UpdateBluetoothTool", BluetoothTool }
                };

                await NavigationService.GoBackAsync(queryAttr).ConfigureAwait(false);
            }
            else
            {
                AppLogger.InformationLog("Failed to save the bluetooth tool");

                await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Failed")).ConfigureAwait(false);
            }
        }

        private async Task<bool> SetKeepAliveForQx(bool isSuccess)
        {
            // The edits go to the DeepCopy result; _appToolState gets them only through
            // SetGeneralSetting once the tool has answered.
            var settings = _appToolState.GeneralSetting?.DeepCopy();
            var flashMemory = _appToolState.FlashMemory;

            if (settings == null || flashMemory == null)
            {
                return false;
            }

            // The write is addressed to the general-setting page taken from the cached
            // flash-memory layout, which is why a missing layout also returns false.
            settings.PageId = flashMemory.GeneralSettingStartPage;

            // Writes only when the device disagrees with the toggle; for QX, keep-alive means
            // IdleTimeout 0. Example: KeepAlive true with IdleTimeout 60000 takes this branch and
            // sets 0, while KeepAlive true with IdleTimeout 0 skips it and returns the incoming
            // true.
            if (KeepAlive && settings.IdleTimeout != 0 || !KeepAlive && settings.IdleTimeout == 0)
            {
                AppLogger.InformationLog("Setting keep alive for QX tool started");

                // Turning keep-alive off restores a timeout built from 60 through
                // ConvertSecondsToMillisecond.
                settings.IdleTimeout = KeepAlive ? 0 : (uint)TimeConverter.ConvertSecondsToMillisecond(60);
                try
                {
                    await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);

                    // Sent with three retries and a 1000 ms timeout each, and with the message
                    // queue disabled.
                    var result = await SetToolMessage(new GeneralSettingParser(),
                                                      settings,
                                                      isSetPack: true,
                                                      timeOutMs: 1000,
                                                      retryCount: 3,
                                                      options: ToolMessageOption.DisableMessageQueue).ConfigureAwait(false);
                    // For QX, any non-null response counts as success; the RTS path also checks
                    // IsSuccess on the response.
                    isSuccess = result != null;

                    // Waits 500 ms after the response before the cached state is updated and the
                    // loader is dismissed.
                    await Task.Delay(500);

                    if (isSuccess)
                    {
                        AppLogger.InformationLog("Set keep alive success");

                        _appToolState.SetGeneralSetting(settings);
                    }
                }
                finally
                {
                    // Runs even when SetToolMessage throws, so the loader is never left on screen;
                    // the exception still propagates to Save.
                    await AlertService.DismissLoader().ConfigureAwait(false);
                }

                AppLogger.InformationLog("Setting keep alive for QX tool completed");
            }

            return isSuccess;
        }

        private async Task<bool> SetKeepAliveForRts(bool isSuccess)
        {
            var settings = _appToolState.RtsToolSetting?.DeepCopy();

            if (settings == null)
            {
                return false;
            }

            // Same mismatch test as the QX path, with SleepTime 0 meaning keep-alive. KeepAlive
            // false with SleepTime 0 writes 300, and KeepAlive false with SleepTime 300 is
            // skipped.
            if (KeepAlive && settings.SleepTime != 0 || !KeepAlive && settings.SleepTime == 0)
            {
                AppLogger.InformationLog("Setting keep alive for RTS tool started");

                settings.SleepTime = (ushort)(KeepAlive ? 0 : 300);
                try
                {
                    await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);

                    var result = await SetToolMessage<BaseRtsSetResponse>(new RtsToolSettingParser(),
                                                     settings,
                                                     isSetPack: true,
                                                     timeOutMs: 1000,
                                                     retryCount: 3,
                                                     options: ToolMessageOption.DisableMessageQueue).ConfigureAwait(false);
                    // A null response or IsSuccess false both count as failure, and the cached RTS
                    // settings are then left untouched.
                    isSuccess = result?.IsSuccess ?? false;

                    if (isSuccess)
                    {
                        AppLogger.InformationLog("Set keep alive success");

                        _appToolState.SetRtsToolSetting(settings);
                    }
                }
                finally
                {
                    await AlertService.DismissLoader().ConfigureAwait(false);
                }

                AppLogger.InformationLog("Setting keep alive for RTS tool completed");
            }

            return isSuccess;
        }


        #endregion

        #region Constructors

        public BluetoothSettingPageViewModel(INavigationService navigationService,
                                             ICommunicator communicator,
                                             IAlertService alertService,
                                             IAppLogger appLogger,
                                             ILocalizationService localizationService,
                                             IAppServices appServices,
                                             IAppToolState appToolState,
                                             IBluetoothToolDataStore dataStore) : base(navigationService,
                                                                          communicator,
                                                                          alertService,
                                                                          appLogger,
                                                                          localizationService)
        {
            _toolDataStore = dataStore;
            _appServices = appServices;
            _appToolState = appToolState;

            // Fills the picker with the six constants above.
            TagColors = [_blueColor, _skyBlueColor, _yellowColor, _pinkColor, _purpleColor, _greenColor];
        }


        #endregion

        #region Private Method

        private async Task InitialiseData()
        {
            // Skipped when a tool came in through OnApplyQueryAttributes, or when no tool is
            // connected.
            if (BluetoothTool == null && IsToolConnected) // If BluetoothTool is null and still connected to the Tool
            {
                var result = await _toolDataStore.GetBluetoothTools().ConfigureAwait(false);

                // Takes the first stored tool, which is null when the store is empty.
                BluetoothTool = result.FirstOrDefault();

                // Reflects what the device currently has: QX keep-alive is IdleTimeout 0 and
                // Revolution keep-alive is SleepTime 0. Missing cached settings compare null with
                // 0 and give false.
                KeepAlive = _appToolState.ToolFamily switch
                {
                    ToolFamily.QX => _appToolState.GeneralSetting?.IdleTimeout == 0,
                    ToolFamily.Revolution => _appToolState.RtsToolSetting?.SleepTime == 0,
                    _ => false
                };
            }

            // Worked out again on every navigation, outside the load branch, so it follows the
            // current connection even when the tool came from query attributes.
            CanDisplayKeepAlive = IsToolConnected && (_appToolState.ToolFamily == ToolFamily.QX || _appToolState.ToolFamily == ToolFamily.Revolution);
        }

        #endregion

        #region Public Overrides

        public override void OnApplyQueryAttributes(IDictionary<string, object> query)
        {
            AppLogger.InformationLog("Query attributes received");

            if (query.ContainsKey("BluetoothTool"))
            {
                // Direct cast: a value under this key that is not a BluetoothTool throws
                // InvalidCastException.
                BluetoothTool = (BluetoothTool)query["BluetoothTool"];
            }
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            // Starts InitialiseData from this synchronous override through the Await extension and
            // passes a callback that rethrows any exception it reports.
            InitialiseData().Await(ex => throw ex);
        }

        #endregion

    }
}
