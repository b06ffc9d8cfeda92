/*
 * Runs the dashboard page: it connects or disconnects a tool, reads the tool's initial data, and
 * rebuilds the list of app sections shown to the user. Connecting goes from ConnectionAsync
 * through ConnectTool and OnSelectedCommunicationMode, either to the Bluetooth page or to
 * ConnectToUsb. ConnectToUsb calls FetchInitialToolData, which picks a per-family fetch by tool
 * family. Each fetch sends a fixed sequence of tool messages, stores every result in the shared
 * _appToolState, picks an _appSectionParameter and calls UpdateAppSections. UpdateAppSections
 * refills AppSections and the connect button text, and broadcasts the sections to other view
 * models. The tool state event, language changes and OnNavigatedTo also refresh or patch the
 * sections.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Exceptions;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Parsers.ClutchTool;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.QX.Factory;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Communications;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.Responses;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;

#endregion

namespace InsightConnect.ViewModels
{
    public partial class DashboardPageViewModel : BasePageViewModel
    {
        #region Private Members

        /// <summary>
        /// Shared tool state that the fetch methods write into in a fixed order; LogToolDetails,
        /// DisplayDefaultPasscode, GetAccessoryToolTypeTitle and OnNavigatedTo later read from it,
        /// so they see only what the last fetch stored.
        /// </summary>
        private readonly IAppToolState _appToolState;
        private readonly IPreferenceService _preferenceService;
        private readonly IAppServices _appServices;

        #endregion

        #region Observable Members

        /// <summary>
        /// Bound list of sections for display; SetAppSectionSource replaces its whole contents,
        /// while AddOrRemoveAppSection patches single entries in place.
        /// </summary>
        [ObservableProperty]
        private ObservableRangeCollection<AppSection> _appSections;

        [ObservableProperty]
        private string _connectButtonText;

        [ObservableProperty]
        private string _toolTypeTitle;

        #endregion

        #region Private Members

        private readonly AppSectionHelper _appSectionHelper;
        /// <summary>
        /// Last data object read from the tool (ToolInformation for Revolution, FactoryA for QX and
        /// Accessory, ClutchToolInformation for ClutchTool); passed to the section helper and the
        /// broadcast message, and reset to null when the tool disconnects.
        /// </summary>
        private object _appSectionParameter;
        /// <summary>
        /// Gate for the navigate command; it starts true so sections can be opened before any tool
        /// is connected, and FetchInitialToolData holds it false while data is being read.
        /// </summary>
        private bool _isDataInitialised = true;

        #endregion

        #region Constructors

        public DashboardPageViewModel(
            INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IAppToolState appToolState,
            IPreferenceService preferenceService,
            IAppServices appServices
        ) : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            _preferenceService = preferenceService;
            _appServices = appServices;

            // The helper gets the base LocalizationService so the section titles it builds are
            // already localized.
            _appSectionHelper = new AppSectionHelper(LocalizationService);

            // The collection must exist before UpdateAppSections, because SetAppSectionSource
            // clears and refills this instance rather than replacing it.
            AppSections = [];
            UpdateAppSections();

            // Connect and disconnect events both arrive here, but only a disconnect rebuilds the
            // sections; after a connect, the sections are rebuilt by the fetch path instead.
            Communicator.ToolStateChanged += Communicator_ToolStateChanged;

            // Any property change on the localization service triggers a full refresh, whatever
            // the property name.
            LocalizationService.PropertyChanged += (_, _) =>
            {
                OnLanguageChanged();
            };
        }

        #endregion

        #region Commands

        [RelayCommand(CanExecute = nameof(CanNavigateToAppSection))]
        private async Task NavigateAppSection(AppSection appSection)
        {
            // Uses the section's own route and its root-navigator flag; the middle argument is
            // always true for every section.
            await NavigationService.NavigateAsync(appSection.TargetTypeRoute, true, appSection.IsRootNavigator).ConfigureAwait(false);
        }

        [RelayCommand]
        private async Task ConnectionAsync()
        {
            // With virtual mode on, both connecting and disconnecting are blocked, and the user
            // gets only a toast.
            if (_appToolState.IsVirtualModeEnabled)
            {
                await AlertService.DisplayToast(LocalizationService.GetValue("Dashboard_Virtual_Enabled")).ConfigureAwait(false);
                return;
            }

            // IsToolConnected is kept current by Communicator_ToolStateChanged and by
            // FetchInitialToolData, so this picks the toggle direction of the button.
            if (IsToolConnected)
            {
                await DisconnectTool().ConfigureAwait(false);
            }
            else
            {
                await ConnectTool().ConfigureAwait(false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method determines whether the user can navigate to the selected app section or not
        /// </summary>
        /// <returns></returns>
        private bool CanNavigateToAppSection()
        {
            return _isDataInitialised;
        }

        /// <summary>
        /// This method displays the communication type selection based on the mode parameter
        /// and navigate to the appropriate bluetooth/usb paired device list page accordingly
        /// </summary>
        /// <returns></returns>
        private async Task ConnectTool()
        {
            AppLogger.InformationLog("Connect button clicked");

            // With more than one mode the user picks one from an action sheet; with exactly one it
            // is used directly; with none, First() at the else branch throws
            // InvalidOperationException.
            var communicationModes = Communicator.SupportedCommunicationModes();

            if (communicationModes.Count > 1)
            {
                var titledModes = new List<TitledEnum<CommunicationMode>>();

                foreach (var mode in communicationModes)
                {
                    var titledMode = new TitledEnum<CommunicationMode>
                    {
                        EnumValue = mode
                    };

                    // Each mode is paired with a localized title; a mode outside BLE and USB
                    // throws NotImplementedException, so adding a mode needs a case here and in
                    // OnSelectedCommunicationMode.
                    switch (mode)
                    {
                        case CommunicationMode.BLE:
                            titledMode.Title = LocalizationService.GetValue("Common_Bluetooth");
                            break;
                        case CommunicationMode.USB:
                            titledMode.Title = LocalizationService.GetValue("Common_USB");
                            break;
                        default:
                            throw new NotImplementedException(nameof(mode));
                    }

                    titledModes.Add(titledMode);
                }

                // Titles keep the order of the supported modes, so the sheet lists them in the
                // order the communicator returns them.
                var communicationModesText = titledModes.Select(q => q.Title).ToArray();

                var type = await AlertService.DisplayActionSheet(
                    LocalizationService.GetValue("Dashboard_Connect_Selection_Title"),
                    LocalizationService.GetValue("Common_Cancel"),
                    communicationModesText
                ).ConfigureAwait(false);

                // A null result means the sheet was dismissed without a choice and is logged as
                // not selected.
                AppLogger.InformationLog($"Connect mode selected from action sheet: { type ?? "Not Selected" }");

                // The result is matched back to a mode by its title text. For example, tapping the
                // Bluetooth title finds the BLE entry. Single would throw if two modes had the
                // same localized title.
                if (type != null && type != LocalizationService.GetValue("Common_Cancel"))
                {
                    await OnSelectedCommunicationMode(titledModes.Single(e => e.Title == type).EnumValue).ConfigureAwait(false);
                }
            }
            else
            {
                // This is reached when the list has at most one mode.
                await OnSelectedCommunicationMode(communicationModes.First()).ConfigureAwait(false);
            }

            // Logged whether a mode was chosen or the sheet was cancelled.
            AppLogger.InformationLog($"Connect button clicked process completed");
        }

        /// <summary>
        /// This method handles the logic based on the selected communication mode
        /// </summary>
        /// <param name="communicationMode"></param>
        /// <returns></returns>
        private async Task OnSelectedCommunicationMode(CommunicationMode communicationMode)
        {
            // BLE only opens the Bluetooth page and does no connecting or data fetch here; USB
            // connects in place and fetches data right away.
            switch (communicationMode)
            {
                case CommunicationMode.BLE:
                    AppLogger.InformationLog("BLE communication mode is selected and navigating to BluetoothToolPage");

                    await NavigationService.NavigateAsync("BluetoothToolPage").ConfigureAwait(false);
                    break;
                case CommunicationMode.USB:
                    AppLogger.InformationLog("USB communication mode is selected");

                    await ConnectToUsb().ConfigureAwait(false);
                    break;
                default:
                    throw new NotImplementedException(nameof(communicationMode));
            }
        }

        /// <summary>
        /// This method displays the toast message based on the USB connection response
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private Task DisplayConnectionToast(Response response)
        {
            // Success gives the success text; a failure with a null or empty ErrorMessage gives
            // the generic failure text; any other failure shows the communicator's ErrorMessage as
            // is.
            var message = response.IsSuccess ? LocalizationService.GetValue("Dashboard_Usb_Connected_Success") :
                                string.IsNullOrEmpty(response.ErrorMessage) ? LocalizationService.GetValue("Dashboard_Usb_Connected_Failed")
                                                                            : response.ErrorMessage;

            AppLogger.InformationLog("USB connection toast message : " + message);

            // On iOS, a failed connection shows a snack bar that offers the possible causes,
            // instead of the plain toast.
            if ((_appServices.PlatformType == PlatformType.iOS) && !response.IsSuccess)
            {
                return DisplayConnectionFailedNotification(message);
            }

            return AlertService.DisplayToast(message);
        }

        /// <summary>
        /// This method displays the failed notification for USB connection due to specific iOS environment.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private Task DisplayConnectionFailedNotification(string message)
        {
            // Three localized causes, joined with newlines into the alert body when the snack bar
            // action runs.
            string[] failureCauses =
            [
                LocalizationService.GetValue("Dashboard_USB_Causes_Driver"),
                LocalizationService.GetValue("Dashboard_USB_Causes_Port"),
                LocalizationService.GetValue("Dashboard_USB_Causes_ToolFirmware")
            ];

            // Wrapping the async lambda in an Action makes it async void, so whoever invokes the
            // snack bar action cannot await the alert or the browser launch.
            var action = new Action(async () =>
            {
                AppLogger.InformationLog("Possible causes failure action triggered");

                var isDownloadDriversSelected = await AlertService.DisplayAlert(
                    LocalizationService.GetValue("Dashboard_USB_Causes_Title"),
                    string.Join(Environment.NewLine, failureCauses),
                    LocalizationService.GetValue("Common_Download_Drivers"),
                    LocalizationService.GetValue("Common_Cancel")
                ).ConfigureAwait(false);

                if (isDownloadDriversSelected)
                {
                    AppLogger.InformationLog("Download Drivers selected from possible causes display alert");

                    // The help page opens only when the user picks the download button; picking
                    // cancel ends the action with nothing else done.
                    await _appServices.LaunchBrowser("https://toolhelp.example/hc/en-us/articles/Get-Windows-Drivers").ConfigureAwait(false);

                    AppLogger.InformationLog("Opened the drivers url on browser");
                }
            });

            return AlertService.DisplaySnackBar(message, LocalizationService.GetValue("Dashboard_USB_Causes_Title"), action);
        }

        /// <summary>
        /// This method starts the USB connection and on success fetches the tool data
        /// </summary>
        /// <returns></returns>
        private async Task ConnectToUsb()
        {
            AppLogger.InformationLog("Connecting the tool via USB is started");

            // Initialise must come before ConnectAsync so the connection uses the USB transport.
            Communicator.Initialise(CommunicationMode.USB);

            var response = await Communicator.ConnectAsync().ConfigureAwait(false);

            // The toast is shown before any data is read, whatever the outcome; a failed response
            // ends the method after it.
            await DisplayConnectionToast(response).ConfigureAwait(false);

            if (response.IsSuccess)
            {
                // Fixed half-second pause between a successful connect and the first tool request.
                await Task.Delay(500);

                // The fetch sets IsToolConnected and rebuilds AppSections, and OnNavigatedTo below
                // depends on both.
                await FetchInitialToolData().ConfigureAwait(false); // Should be called before calling OnNavigatedTo

                AppLogger.InformationLog("USB connection is success. Calling NavigatedTo");

                // Re-runs the page's navigated-to logic now that the connection state is updated;
                // while the tool reads as connected, the virtual-mode and torque patches in it are
                // skipped.
                OnNavigatedTo();

                AppLogger.InformationLog("Connecting the tool via USB is completed");
            }
        }

        /// <summary>
        /// This method disconnects the connected tool
        /// </summary>
        /// <returns></returns>
        private async Task DisconnectTool()
        {
            // The finally block dismisses the loader even if DisconnectAsync throws; sections are
            // not rebuilt here but in Communicator_ToolStateChanged when it reports false.
            try
            {
                AppLogger.InformationLog("Disconnect button clicked");

                await AlertService.StartLoader(LocalizationService.GetValue("Dashboard_Loader_Disconnect_Tool")).ConfigureAwait(false);

                await Communicator.DisconnectAsync().ConfigureAwait(false);
            }
            finally
            {
                AppLogger.InformationLog("Disconnect button clicked process completed");

                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This method fetches the initial tool data from the connected tool
        /// </summary>
        /// <returns></returns>
        private async Task FetchInitialToolData()
        {
            // Disables navigation while reading. If a family fetch rethrows, the reset at the end
            // is skipped and the flag stays false.
            _isDataInitialised = false;

            AppLogger.InformationLog("Initiating the fetch tool data");

            // Copies the communicator's state before the family fetch, so each UpdateAppSections
            // call inside it builds connected sections.
            IsToolConnected = Communicator.IsToolConnected;

            var toolFamily = Communicator.ToolFamily;

            // The family is stored first; the dispatch below reads it back from _appToolState, not
            // from the communicator.
            _appToolState.SetToolFamily(toolFamily);

            // The title is set here from the communicator's family; for Accessory it falls back to
            // the generic title until FactoryA is read, so FetchAccessoryToolData sets it again.
            SetToolTypeTitle();

            // Maps each family to its fetch method. Only the Accessory, QX and Revolution fetches
            // end in UpdateAppSections without an interrupt; an interrupt leaves the sections as
            // they were before.
            var tasksMapping = new Dictionary<ToolFamily, Func<Task>>
            {
                { ToolFamily.QX, FetchQxToolData },
                { ToolFamily.Revolution, FetchRtsToolData },
                { ToolFamily.ClutchTool, FetchClutchToolData },
                { ToolFamily.Accessory, FetchAccessoryToolData },
                { ToolFamily.Unknown, FetchUnknownToolData }
            };

            // A family missing from the map runs no fetch, but the navigation gate is still
            // reopened.
            if (tasksMapping.TryGetValue(_appToolState.ToolFamily, out var func))
            {
                await func.Invoke().ConfigureAwait(false);
            }

            _isDataInitialised = true;
        }

        /// <summary>
        /// This method updates all the available app sections after data initialisation
        /// </summary>
        private void UpdateAppSections()
        {
            AppLogger.InformationLog($"Updating the app sections started | ToolFamily : {ToolFamily}");

            // One snapshot feeds both the helper and the button text so they agree even if the
            // event handler changes IsToolConnected meanwhile.
            var isToolConnected = IsToolConnected;

            // The helper returns every section, which is broadcast to other view models, and the
            // subset shown on this page.
            var (allSections, sourceSections) = _appSectionHelper.GetAppSections(
                                                isToolConnected,
                                                ToolFamily,
                                                Communicator.CommunicationType,
                                                _appSectionParameter
                                            );

            SetAppSectionSource(sourceSections);

            SetConnectButtonText(isToolConnected);

            // Notify this to other view models
            WeakReferenceMessenger.Default.Send(new AppSectionMessage(allSections, _appSectionParameter));

            AppLogger.InformationLog("Updating the app sections completed");
        }

        /// <summary>
        /// This method fetches the initial RTS tool data from the connected tool
        /// </summary>
        /// <returns></returns>
        private async Task FetchRtsToolData()
        {
            try
            {
                AppLogger.InformationLog("RTS tool initial data fetch started");

                await AlertService.StartLoader(LocalizationService.GetValue("Dashboard_Loader_Fetching")).ConfigureAwait(false);

                // Every family fetch uses the same base option set; only the first heartbeat here
                // adds IgnoreInitialHeartBeatCheck.
                var toolMessageOptions = ToolMessageOption.CanDoRetry |
                                         ToolMessageOption.IgnoreQXTool |
                                         ToolMessageOption.ForceRetry;

                // The heartbeat response is discarded; only success matters here. With
                // ForceRetry set, losing the tool aborts the rest of the fetch
                // before any settings are read.
                _ = await SetToolMessage<BaseRtsMessage>(
                                   parser: new HeartBeatParser(),
                                   timeOutMs: 1000,
                                   retryCount: 3,
                                   options: toolMessageOptions | ToolMessageOption.IgnoreInitialHeartBeatCheck
                               );

                // Each request gets a 1000 ms timeout and 3 retries, the same as every other
                // request in this class.
                var toolInformation = await SetToolMessage<ToolInformation>(
                                                  parser: new ToolInfoParser(),
                                                  timeOutMs: 1000,
                                                  retryCount: 3,
                                                  options: toolMessageOptions
                                              );

                // Each result is stored on the shared state right after it is read, so later
                // helpers such as GetToolDynamicInfo can use it from _appToolState.
                _appToolState.SetToolInformation(toolInformation);

                var rtsToolSetting = await SetToolMessage<RtsToolSetting>(
                                               parser: new RtsToolSettingParser(),
                                               timeOutMs: 1000,
                                               retryCount: 3,
                                               options: toolMessageOptions
                                           );

                _appToolState.SetRtsToolSetting(rtsToolSetting);

                // The dynamic info is not kept here; it is passed to LogToolDetails, which takes
                // the firmware version from it.
                var toolDynamicInfo = await ViewModelHelper.GetToolDynamicInfo(this, _appToolState, AppLogger, 1000, toolMessageOptions).ConfigureAwait(false);

                // For Revolution tools, the tool information drives which sections the helper
                // builds.
                _appSectionParameter = toolInformation;

                LogToolDetails(ToolFamily.Revolution, toolDynamicInfo);

                UpdateAppSections();

                AppLogger.InformationLog("RTS tool initial data fetch completed");
            }
            catch (ToolInterruptException)
            {
                // An interrupt skips the section rebuild and the controller alert; the finally
                // block still dismisses the loader.
                AppLogger.ErrorLog("ToolInterrupt Exception has thrown : RTS");

                return; // No need to proceed any further
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            // Runs only after a fetch with no interrupt, and after the loader is gone.
            await DisplayAlertIfControllerPaired().ConfigureAwait(false);
        }

        /// <summary>
        /// This method fetches the initial QX tool data from the connected tool
        /// </summary>
        /// <returns></returns>
        private async Task FetchQxToolData()
        {
            try
            {
                AppLogger.InformationLog("QX tool initial data fetch started");

                await AlertService.StartLoader(LocalizationService.GetValue("Dashboard_Loader_Fetching")).ConfigureAwait(false);

                // QX and Accessory fetches start with a date-time sync, which shows its own
                // success or failure toast, then pause half a second.
                await SetDateTimeToTool().ConfigureAwait(false);

                await Task.Delay(500);

                var toolMessageOptions = ToolMessageOption.CanDoRetry |
                                         ToolMessageOption.IgnoreQXTool |
                                         ToolMessageOption.ForceRetry;

                // Flash memory is read from a fixed page, and its fields give the page ids for
                // every later read, so it must come first.
                var flashMemory = await SetToolMessage<FlashMemory>(
                                            parser: new FlashMemoryParser(),
                                            page: new FlashMemory { PageId = ToolConstants.Page_10 },
                                            timeOutMs: 1000,
                                            retryCount: 3,
                                            options: toolMessageOptions
                                        ).ConfigureAwait(false);

                _appToolState.SetFlashMemory(flashMemory);

                // The general setting stored here is what DisplayDefaultPasscode later reads the
                // password from.
                var generalSetting = await SetToolMessage<GeneralSetting>(
                                               parser: new GeneralSettingParser(),
                                               page: new GeneralSetting { PageId = flashMemory.GeneralSettingStartPage },
                                               timeOutMs: 1000,
                                               retryCount: 3,
                                               options: toolMessageOptions
                                           ).ConfigureAwait(false);

                _appToolState.SetGeneralSetting(generalSetting);

                var factoryA = await SetToolMessage<FactoryA>(
                                         parser: new FactoryAParser(),
                                         page: new FactoryA { PageId = flashMemory.FactoryDataPage },
                                         timeOutMs: 1000,
                                         retryCount: 3,
                                         options: toolMessageOptions
                                     ).ConfigureAwait(false);

                _appToolState.SetFactoryA(factoryA);

                // The result is not assigned here; LogToolDetails later reads CurrentStatus from
                // _appToolState.
                await ViewModelHelper.GetCurrentStatus(this, _appToolState, AppLogger, 1000, toolMessageOptions).ConfigureAwait(false);

                // FactoryB sits on the page after the factory data page: for FactoryDataPage 20 it
                // reads page 21. The unchecked ushort cast turns 65535 + 1 into 0.
                var factoryB = await SetToolMessage<FactoryB>(
                                         parser: new FactoryBParser(),
                                         page: new FactoryB { PageId = (ushort)(flashMemory.FactoryDataPage + 1) },
                                         timeOutMs: 1000,
                                         retryCount: 3,
                                         options: toolMessageOptions
                                     ).ConfigureAwait(false);

                // Of FactoryB, only the pole count is kept on the shared state.
                _appToolState.SetNumberofPoles(factoryB.NumberofPoles);

                var factoryCalibration = await SetToolMessage<FactoryCalibration>(
                                                   parser: new FactoryCalibrationParser(),
                                                   page: new FactoryCalibration { PageId = flashMemory.FactoryCalibrationPage },
                                                   timeOutMs: 1000,
                                                   retryCount: 3,
                                                   options: toolMessageOptions
                                               ).ConfigureAwait(false);

                _appToolState.SetFactoryCalibration(factoryCalibration);

                // For QX tools, FactoryA drives which sections the helper builds.
                _appSectionParameter = factoryA;

                LogToolDetails(ToolFamily.QX);

                UpdateAppSections();

                AppLogger.InformationLog("QX tool initial data fetch completed");
            }
            catch (ToolInterruptException)
            {
                AppLogger.ErrorLog("ToolInterrupt Exception has thrown : QX");

                return; // No need to proceed any further
            }
            catch (NullReferenceException ex)
            {
                // A null reference is ignored when the tool has meanwhile disconnected; otherwise
                // it is logged and rethrown after the loader is dismissed, and it leaves
                // FetchInitialToolData with the navigation gate still closed.
                if (IsToolConnected == false) return;

                AppLogger.ErrorLog($"QX tool initial data fetch exception : { ex }");

                throw;
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            // The controller alert is awaited before the passcode check, so the two prompts never
            // overlap.
            await DisplayAlertIfControllerPaired().ConfigureAwait(false);
            await DisplayDefaultPasscode().ConfigureAwait(false);
        }

        /// <summary>
        /// This method fetches the initial Clutch tool data from the connected tool
        /// </summary>
        /// <returns></returns>
        private async Task FetchClutchToolData()
        {
            try
            {
                AppLogger.InformationLog("Clutch tool initial data fetch started");

                await AlertService.StartLoader(LocalizationService.GetValue("Dashboard_Loader_Fetching")).ConfigureAwait(false);

                var toolMessageOptions = ToolMessageOption.CanDoRetry |
                                         ToolMessageOption.IgnoreQXTool |
                                         ToolMessageOption.ForceRetry;

                // Unlike the Revolution fetch, this heartbeat does not set
                // IgnoreInitialHeartBeatCheck; its response is discarded.
                _ = await SetToolMessage<BaseRtsMessage>(
                                   parser: new HeartBeatParser(),
                                   timeOutMs: 1000,
                                   retryCount: 3,
                                   options: toolMessageOptions
                               );

                var clutchToolInformation = await SetToolMessage<ClutchToolInformation>(
                                                            parser: new ClutchToolInformationParser(),
                                                            timeOutMs: 1000,
                                                            retryCount: 3,
                                                            options: toolMessageOptions
                                                        ).ConfigureAwait(false);

                _appToolState.SetClutchToolInformation(clutchToolInformation);

                // For clutch tools, the clutch information drives which sections the helper
                // builds.
                _appSectionParameter = clutchToolInformation;

                LogToolDetails(ToolFamily.ClutchTool);

                UpdateAppSections();

                AppLogger.InformationLog("Clutch tool initial data fetch completed");
            }
            catch (ToolInterruptException)
            {
                AppLogger.ErrorLog("ToolInterrupt Exception has thrown : ClutchTool");

                return; // No need to proceed any further
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This method updates the app sections for an unknown tool
        /// </summary>
        /// <returns></returns>
        private Task FetchUnknownToolData()
        {
            // Sends no tool messages and shows no loader; sections are rebuilt with whatever
            // _appSectionParameter currently holds, which may be null or left from an earlier
            // tool.
            UpdateAppSections();

            return Task.CompletedTask;
        }

        /// <summary>
        /// This method fetches the initial Accessory tool data from the connected tool
        /// </summary>
        /// <returns></returns>
        private async Task FetchAccessoryToolData()
        {
            try
            {
                AppLogger.InformationLog("Accessory initial data fetch started");

                await AlertService.StartLoader(LocalizationService.GetValue("Dashboard_Loader_Fetching")).ConfigureAwait(false);

                await SetDateTimeToTool().ConfigureAwait(false);

                await Task.Delay(500);

                var toolMessageOptions = ToolMessageOption.CanDoRetry |
                                         ToolMessageOption.IgnoreQXTool |
                                         ToolMessageOption.ForceRetry;

                var flashMemory = await SetToolMessage<FlashMemory>(
                                            parser: new FlashMemoryParser(),
                                            page: new FlashMemory { PageId = ToolConstants.Page_10 },
                                            timeOutMs: 1000,
                                            retryCount: 3,
                                            options: toolMessageOptions
                                        ).ConfigureAwait(false);

                _appToolState.SetFlashMemory(flashMemory);

                var factoryA = await SetToolMessage<FactoryA>(
                                         parser: new FactoryAParser(),
                                         page: new FactoryA { PageId = flashMemory.FactoryDataPage },
                                         timeOutMs: 1000,
                                         retryCount: 3,
                                         options: toolMessageOptions
                                     ).ConfigureAwait(false);

                _appToolState.SetFactoryA(factoryA);

                await ViewModelHelper.GetCurrentStatus(this, _appToolState, AppLogger, 1000, toolMessageOptions).ConfigureAwait(false);

                // Marked as an accessory only after the status read has completed; an interrupt
                // before this point leaves the mark unset.
                _appToolState.SetAccessory();

                _appSectionParameter = factoryA;

                LogToolDetails(ToolFamily.Accessory);

                UpdateAppSections();

                // Set again because the accessory title depends on the FactoryA model number,
                // which did not exist yet when FetchInitialToolData first set the title.
                SetToolTypeTitle();

                AppLogger.InformationLog("Accessory initial data fetch completed");
            }
            catch (ToolInterruptException)
            {
                AppLogger.ErrorLog("ToolInterrupt Exception has thrown : Accessory");

                return; // No need to proceed any further
            }
            catch (NullReferenceException ex)
            {
                // Same handling as in the QX fetch. This fetch shows neither the controller alert
                // nor the passcode popup.
                if (IsToolConnected == false) return;

                AppLogger.ErrorLog($"Accessory initial data fetch exception : { ex }");

                throw;
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This method displays the alert if the tool is paired with a controller
        /// </summary>
        /// <returns></returns>
        private Task DisplayAlertIfControllerPaired()
        {
            // Decided from the shared state as filled by the preceding fetch.
            if (_appToolState.IsControllerPaired)
            {
                AppLogger.InformationLog("Tool is paired with controller");

                // Passes a trailing true flag to the alert service's DisplayAlert overload.
                return AlertService.DisplayAlert(
                                        LocalizationService.GetValue("Common_Alert_Title"),
                                        LocalizationService.GetValue("Error_Pair_To_Controller"),
                                        LocalizationService.GetValue("Common_Alert_OK"),
                                        true
                                   );
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// This method displays the default passcode popup
        /// </summary>
        /// <returns></returns>
        private async Task DisplayDefaultPasscode()
        {
            // Only tools that ToolUtil does not class as old QX are checked.
            if (ToolUtil.IsOldQxTool(_appToolState.ToolType) == false)
            {
                var password = _appToolState.GeneralSetting?.Password;

                // A null GeneralSetting makes password null, so the comparison with 0 is false and
                // no popup shows; the preference defaults to true when it has never been stored.
                if (password == 0 && _preferenceService.Get("CanShowDefaultPopup", true))
                {
                    AppLogger.InformationLog("Navigating to DefaultPasscodePopup");

                    // The popup returns a bool; true opens passcode setup, and false ends here.
                    var shouldChangePasscode = await NavigationService.NavigatePopupAsync<bool>(
                                                       "DefaultPasscodePopup").ConfigureAwait(false);

                    if (shouldChangePasscode)
                    {
                        await NavigationService.NavigateAsync("PasscodeSetupPage").ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// This method syncs the date time to the tool
        /// </summary>
        /// <returns></returns>
        private async Task SetDateTimeToTool()
        {
            // Uses fewer options than the data fetches: no CanDoRetry and no IgnoreQXTool, only
            // ForceRetry and skipping the initial heartbeat check.
            var toolMessageOptions = ToolMessageOption.ForceRetry |
                                     ToolMessageOption.IgnoreInitialHeartBeatCheck;

            var dateTimeResponse = await SetToolMessage<QXBasePage>(
                                              parser: new DateTimeParser(),
                                              timeOutMs: 1000,
                                              retryCount: 3,
                                              options: toolMessageOptions
                                          ).ConfigureAwait(false);

            // A null response counts as a failed sync. A request error still throws because
            // ForceRetry is set.
            var message = dateTimeResponse != null ? LocalizationService.GetValue("Common_Time_Sync_Success")
                                                   : LocalizationService.GetValue("Common_Time_Sync_Fail");

            await AlertService.DisplayToast(message).ConfigureAwait(false);

            AppLogger.InformationLog("Set date time to tool message : " + message);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// This method handles the tool state change event raised by communicator. It is subscribed
        /// for the view model's lifetime and hides the base handler, which runs only while the page
        /// is shown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="isConnected"></param>
        private new void Communicator_ToolStateChanged(object sender, bool isConnected)
        {
            // Updates the shared flag first, so the rebuild below builds disconnected sections.
            IsToolConnected = isConnected;

            if (isConnected == false)
            {
                // Clearing the parameter keeps the previous tool's data out of the disconnected
                // sections and the broadcast message.
                _appSectionParameter = null;
                UpdateAppSections();
            }

            AppLogger.InformationLog($"Communicator ToolStateChanged event is raised | IsToolConnected : {IsToolConnected}");
        }

        #endregion

        #region View Model Utilities

        /// <summary>
        /// Sets the AppSectionCollection as the main Data Source for displaying AppSection
        /// </summary>
        /// <param name="sections"></param>
        private void SetAppSectionSource(IEnumerable<AppSection> sections)
        {
            // All entries are replaced, so patches from AddOrRemoveAppSection are lost until
            // OnNavigatedTo applies them again.
            this.ClearAndAddObservableRangeCollection(AppSections, sections);
        }

        /// <summary>
        /// This method sets the text for the Connect button depending on the tool state
        /// </summary>
        /// <param name="isConnected"></param>
        private void SetConnectButtonText(bool isConnected)
        {
            ConnectButtonText = isConnected ? LocalizationService.GetValue("Dashboard_Disconnect_Tool")
                                            : LocalizationService.GetValue("Dashboard_Connect_Tool");

            AppLogger.InformationLog("Connect button text : " + ConnectButtonText);
        }

        /// <summary>
        /// This method sets the text for Tool type 
        /// </summary>
        private void SetToolTypeTitle()
        {
            // Reads the family from the communicator, not from _appToolState.
            var toolFamily = Communicator.ToolFamily;

            // Example: for ClutchTool the result is the localized type label, then " - ", then the
            // clutch title; any family not listed gets the unknown title.
            var toolTypeValue = toolFamily switch
            {
                ToolFamily.QX => LocalizationService.GetValue("Common_Tool_QX"),
                ToolFamily.Revolution => LocalizationService.GetValue("Common_Tool_RTS"),
                ToolFamily.ClutchTool => LocalizationService.GetValue("Common_Tool_Clutch"),
                ToolFamily.Accessory => GetAccessoryToolTypeTitle(),
                _ => LocalizationService.GetValue("Common_Unkown"),
            };

            ToolTypeTitle = LocalizationService.GetValue("Common_Tool_Type") + " - " + toolTypeValue;

            AppLogger.InformationLog("Tool type title : " + ToolTypeTitle);
        }

        /// <summary>
        /// This method returns the tool type title used for accessory tools based on the model number
        /// </summary>
        /// <returns></returns>
        private string GetAccessoryToolTypeTitle()
        {
            var factoryA = _appToolState.FactoryA;

            // A null FactoryA or an empty model number falls through to the generic accessory
            // title.
            if (string.IsNullOrEmpty(factoryA?.ModelNumber) == false)
            {
                // Prefixes are compared case-insensitively; a model number matching neither prefix
                // also gets the generic accessory title.
                if (factoryA.ModelNumber.StartsWith("QC-STKL-", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizationService.GetValue("Common_Accessory_Stack_Light");
                }
                else if (factoryA.ModelNumber.StartsWith("QC-SELECTOR-", StringComparison.OrdinalIgnoreCase))
                {
                    return LocalizationService.GetValue("Common_Accessory_Socket_Tray");
                }
            }

            return LocalizationService.GetValue("Common_Tool_Accessory");
        }

        /// <summary>
        /// This method updates all the UI texts on language change
        /// </summary>
        private void OnLanguageChanged()
        {
            AppLogger.InformationLog("Updating the strings on language change is started");

            // Rebuilding the sections also refreshes the connect button text, and the section
            // titles come back from the helper in the new language.
            UpdateAppSections();

            SetToolTypeTitle();

            AppLogger.InformationLog("Updating the strings on language change is completed");
        }

        /// <summary>
        /// Logs the tool details of the specified tool family
        /// </summary>
        /// <param name="toolFamily"></param>
        /// <param name="parameter"></param>
        private void LogToolDetails(ToolFamily toolFamily, object parameter = null)
        {
            // Each field becomes "name : value | ". A null value prints as nothing, for example
            // "Model Number :  | ".
            var delimeter = "{0} : {1} | ";
            var modelNumberString = "Model Number";
            var serialNumberString = "Serial Number";
            var firmwareVersionString = "Firmware Version";
            var motorFirmwareString = "Motor Firmware";

            var builder = new StringBuilder();

            builder.Append("Tool details - ")
                   .AppendFormat(delimeter, "Tool family", toolFamily);

            // Families without a case, such as Unknown, log only the tool family.
            switch (toolFamily)
            {
                case ToolFamily.QX:
                    builder.AppendFormat(delimeter, modelNumberString, _appToolState.FactoryA?.ModelNumber)
                           .AppendFormat(delimeter, serialNumberString, _appToolState.FactoryA?.ToolSerialNumber)
                           .AppendFormat(delimeter, firmwareVersionString, _appToolState.CurrentStatus?.DisplayVersion)
                           .AppendFormat(delimeter, motorFirmwareString, _appToolState.CurrentStatus?.MCEVersion)
                           .AppendFormat(delimeter, "Wi-Fi Version", _appToolState.CurrentStatus?.WifiVersion)
                           .AppendFormat(delimeter, "Is Tubenut tool", _appToolState.IsTubenutTool)
                           .AppendFormat(delimeter, "Is ETS capable", _appToolState.CurrentStatus?.IsEtsCapable);
                    break;
                case ToolFamily.Revolution:
                    // The firmware version is available only when the caller passes a
                    // ToolDynamicInfo; any other parameter gives an empty value.
                    var toolDynamicInfo = parameter as ToolDynamicInfo;

                    builder.AppendFormat(delimeter, modelNumberString, _appToolState.ToolInformation?.ModelNumber)
                           .AppendFormat(delimeter, serialNumberString, _appToolState.ToolInformation?.SerialNumber)
                           .AppendFormat(delimeter, firmwareVersionString, toolDynamicInfo?.FirmwareVersion)
                           .AppendFormat(delimeter, motorFirmwareString, _appToolState.ToolInformation?.HardwareVersion);
                    break;
                case ToolFamily.ClutchTool:
                    builder.AppendFormat(delimeter, modelNumberString, _appToolState.ClutchToolInformation?.ModelNumber)
                           .AppendFormat(delimeter, serialNumberString, _appToolState.ClutchToolInformation?.SerialNumber)
                           .AppendFormat(delimeter, "Hardware Version", _appToolState.ClutchToolInformation?.HardwareVersion);
                    break;
                case ToolFamily.Accessory:
                    builder.AppendFormat(delimeter, modelNumberString, _appToolState.FactoryA?.ModelNumber)
                           .AppendFormat(delimeter, serialNumberString, _appToolState.FactoryA?.ToolSerialNumber)
                           .AppendFormat(delimeter, firmwareVersionString, _appToolState.CurrentStatus?.WifiVersion);
                    break;
            }

            AppLogger.InformationLog(builder.ToString());
        }

        /// <summary>
        /// This method adds or removes the app section based on the conditions
        /// </summary>
        /// <param name="appSection"></param>
        /// <param name="canAddSection"></param>
        /// <param name="index"></param>
        /// <param name="forceUpdateRoute"></param>
        private void AddOrRemoveAppSection(AppSection appSection, bool canAddSection, int index = -1, bool forceUpdateRoute = false)
        {
            // Sections are matched by their localized Title, so a title change between calls makes
            // an existing section count as missing.
            var section = AppSections.FirstOrDefault(a => a.Title == appSection.Title);

            if (canAddSection)
            {
                if (section == null)
                {
                    // An index of -1 appends; any other index inserts at that position, and the
                    // insert throws ArgumentOutOfRangeException if the index is greater than the
                    // count.
                    if (index == -1)
                        AppSections.Add(appSection);
                    else
                        AppSections.Insert(index, appSection);
                    AppLogger.InformationLog("Added " + appSection.Title + " section to app sections");
                }

                // Refreshes the route on the matched entry, whether it already existed or was just
                // added, so the route follows the current tool family.
                if (forceUpdateRoute)
                {
                    AppSections.First(a => a.Title == appSection.Title).TargetTypeRoute = appSection.TargetTypeRoute;
                }
            }
            else if (section != null)
            {
                AppSections.Remove(section);
                AppLogger.InformationLog("Removed " + appSection.Title + " section from app sections");
            }
        }

        #endregion

        #region Base Overrides

        public override void OnApplyQueryAttributes(IDictionary<string, object> query)
        {
            // Only the key's presence matters; its value is never read.
            if (query.ContainsKey("IsNewToolConnected"))
            {
                AppLogger.InformationLog("New tool is connected");

                // The fetch is started without this method waiting for it; the callback given to
                // the Await extension rethrows any exception it receives.
                FetchInitialToolData().Await(ex =>
                {
                    throw ex;
                });
            }
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            // Patches apply only while disconnected: the virtual mode section is kept at index 0
            // with its route refreshed for the family, or removed, and the torque estimator
            // section is kept only for Revolution.
            if (IsToolConnected == false)
            {
                AddOrRemoveAppSection(_appSectionHelper.GetVirtualModeSection(_appToolState.ToolFamily), _appToolState.IsVirtualModeEnabled, 0, true);
                AddOrRemoveAppSection(_appSectionHelper.GetTorqueEstimatorSection(), _appToolState.ToolFamily == ToolFamily.Revolution);
            }
        }

        #endregion
    }
}
