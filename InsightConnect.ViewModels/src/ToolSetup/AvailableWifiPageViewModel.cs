/*
 * Lists Wi-Fi devices for the user to pick and returns the chosen one to the previous page. Each
 * time the page is shown or refreshed, InitialiseData shows a scanning loader and checks that
 * Wi-Fi is on and then that location permission is granted. Only if both pass does it fetch
 * devices from the Wi-Fi communicator into WifiDevices. Selecting a device sends it back through
 * navigation under the key "WifiDevice". The loader is dismissed in a finally block, so it goes
 * away whatever the checks or the scan do.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;

namespace InsightConnect.ViewModels.ToolSetup
{

    public partial class AvailableWifiPageViewModel : BasePageViewModel
    {
        #region Services

        /// <summary>
        /// Source of the scanned device list; its results are cast to WifiDevice, so every item it
        /// returns must be of that type.
        /// </summary>
        private readonly IWifiCommunicator _wifiCommunicator;
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// Checks whether Wi-Fi is on, switches it on, and opens the location settings screen when
        /// permission is refused.
        /// </summary>
        private readonly IAppServices _appServices;

        #endregion

        #region Properties

        /// <summary>
        /// Never reassigned after the constructor; each scan passes this same instance to
        /// ClearAndAddObservableRangeCollection.
        /// </summary>
        [ObservableProperty]
        public partial ObservableRangeCollection<Models.Communications.WifiDevice> WifiDevices { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AvailableWifiPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Service required for navigation between the pages.</param>
        /// <param name="communicator">Communicator instance to initialize sdk for communicator objects</param>
        /// <param name="alertService">Service required to show alert, progress loader, etc</param>
        /// <param name="appLogger">Service required for logging.</param>
        /// <param name="localizationService">Service required to get the localize string for the corresponding key.</param>
        /// <param name="wifiCommunicator">Service required to do the wifi communicator operations</param>
        /// <param name="permissionService">Service required to handle the platform permission.</param>
        /// <param name="appServices">Service required to enable the device features - wifi</param>
        public AvailableWifiPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IWifiCommunicator wifiCommunicator, IPermissionService permissionService, IAppServices appServices) : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _wifiCommunicator = wifiCommunicator;
            _permissionService = permissionService;
            _appServices = appServices;
            WifiDevices = new ObservableRangeCollection<Models.Communications.WifiDevice>();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Exposed by the toolkit as WifiDeviceSelectedCommand; the parameter must be non-null
        /// because its Name is read for the log.
        /// </summary>
        [RelayCommand]
        private async Task WifiDeviceSelectedAsync(Models.Communications.WifiDevice wifiDevice)
        {
            AppLogger.InformationLog($"Wifi selected : {wifiDevice.Name}");

            // The key is nameof(WifiDevice), i.e. "WifiDevice"; the receiving page has to look the
            // device up under that same string.
            var navigationParameter = new Dictionary<string, object> { { nameof(Models.Communications.WifiDevice), wifiDevice! } };

            await NavigationService.GoBackAsync(navigationParameter).ConfigureAwait(false);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Runs on every navigation to the page and on refresh; when either check fails,
        /// WifiDevices keeps whatever the previous scan put in it.
        /// </summary>
        private async Task InitialiseData()
        {
            try
            {
                AppLogger.InformationLog("Initialise data started");

                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Scanning")).ConfigureAwait(false);

                if (await CanProceedToScanWiFi().ConfigureAwait(false))
                {
                    // Cast is lazy, so an item of another type throws InvalidCastException only
                    // when the sequence is enumerated while the list is filled.
                    var devices = (await _wifiCommunicator.GetDevices().ConfigureAwait(false)).Cast<Models.Communications.WifiDevice>();
                    ClearAndAddObservableRangeCollection(WifiDevices, devices);

                    AppLogger.InformationLog("Initialise data completed");
                }
            }
            finally
            {
                // In finally so the loader goes away also when a check is refused or the scan
                // throws.
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Order matters: location permission is requested only once Wi-Fi is on, so a user who
        /// refuses Wi-Fi never sees the permission prompt.
        /// </summary>
        private async Task<bool> CanProceedToScanWiFi()
        {
            if (!await VerifyAndRequestWiFiTurnOn().ConfigureAwait(false))
                return false;

            if (await VerifyLocationPermission().ConfigureAwait(false))
                return true;

            return false;
        }

        private async Task<bool> VerifyAndRequestWiFiTurnOn()
        {
            if (await _appServices.IsWiFiEnabled())
                return true;

            // Shown only when Wi-Fi is off; the alert returns true for Allow.
            var isAccepted = await AlertService.DisplayAlert(string.Empty, LocalizationService.GetValue("AvailableWifiPage_Alert_Turnon"), LocalizationService.GetValue("Common_Alert_Allow"), LocalizationService.GetValue("Common_Alert_Deny")).ConfigureAwait(false);
            // Short-circuit: TurnOnWiFi is attempted only after Allow; Deny or a failed switch-on
            // returns false and stops the scan.
            if (isAccepted && await _appServices.TurnOnWiFi())
                return true;

            return false;
        }

        private async Task<bool> VerifyLocationPermission()
        {
            if (await _permissionService.CheckAndRequestLocationPermission())
                return true;

            // Reached only when permission is still not granted after the request.
            var isSettingsAccepted = await AlertService.DisplayAlert(LocalizationService.GetValue("Permission_Alert_Title"), LocalizationService.GetValue("BluetoothToolPage_Alert_Location_Permission"), LocalizationService.GetValue("Common_Alert_Settings"), LocalizationService.GetValue("Common_Cancel")).ConfigureAwait(false);

            if (isSettingsAccepted)
                await _appServices.OpenLocationSettings().ConfigureAwait(false);

            // False even after opening settings, so no scan happens in this pass; the checks rerun
            // on the next refresh or navigation to the page.
            return false;
        }

        #endregion

        #region Overrides

        protected override async Task OnRefresh()
        {
            AppLogger.InformationLog("Refresh initialise data started");

            await InitialiseData().ConfigureAwait(false);

            AppLogger.InformationLog("Refresh initialise data completed");
        }

        /// <summary>
        /// This method will be called when this page is about to show by the ui.
        /// </summary>
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            // The handler rethrows any exception from InitialiseData that Await passes to it.
            InitialiseData().Await(ex => { throw ex; });
        }
        #endregion
    }

}
