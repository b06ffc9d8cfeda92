/*
 * Builds the utilities menu for the connected tool and routes each selection to a page, a toast or
 * a factory reset. The list is rebuilt from the tool state and communication type each time the
 * page is shown, and whenever the localization service raises PropertyChanged, so the titles
 * follow the current language. Choosing the reset entry asks for confirmation and sends a reset
 * command for the tool's family while a loader is shown. If the reset succeeds, the code removes a
 * Bluetooth tool record or disconnects USB before it confirms to the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.DataServices.Database.DataStore;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.Utilities
{
    public partial class UtilitiesLandingPageViewModel : BasePageViewModel, ILoader
    {
        readonly IAppToolState _appToolState;
        readonly IBluetoothToolDataStore _toolDataStore;
        readonly IAppServices _appServices;
        /// <summary>
        /// Built from the base class's localization service, and supplies the menu entries that
        /// InitialiseData turns into Utilities.
        /// </summary>
        readonly UtilitiesHelper _utilitiesHelper;

        /// <summary>
        /// The bound menu list is replaced as a whole on each rebuild rather than changed in place.
        /// </summary>
        [ObservableProperty]
        ObservableCollection<TitleValue> _utilities;

        [ObservableProperty]
        string _loaderTitle;

        public UtilitiesLandingPageViewModel(
            INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IAppToolState appToolState,
            IBluetoothToolDataStore dataStore,
            IAppServices appServices)
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            _toolDataStore = dataStore;
            _appServices = appServices;

            _utilitiesHelper = new UtilitiesHelper(LocalizationService);

            // Any property change on the localization service, whatever its name, rebuilds the
            // whole menu.
            LocalizationService.PropertyChanged += (_, _) =>
            {
                InitialiseData();
            };
        }

        /// <summary>
        /// The toolkit generates UtilSelectedCommand from this method, so the view binds to that
        /// name.
        /// </summary>
        [RelayCommand]
        async Task UtilSelectedAsync(TitleValue util)
        {
            AppLogger.InformationLog($"{util.Title} selected");

            // Id 3 runs an action instead of navigating, so it is handled before the route table.
            if (util.Id == 3)
            {
                await OnFactoryResetAsync().ConfigureAwait(false);
                return;
            }

            // Id 9 is decided when the entry is selected: it opens AssemblyPage only while the
            // static ServicePageViewModel.IsServiceLicenseAuthenticated is true, otherwise
            // ServicePage. Any id not listed, such as 0 or 11, yields null.
            string? destination = util.Id switch
            {
                1 => "ToolUsagePage",
                2 => "FirmwarePage",
                4 => "ErrorCodePage",
                5 => "ResultPage",
                6 => "CalibrationPage",
                7 => "WifiCertificatePage",
                8 => "PmAlarmPage",
                9 => ServicePageViewModel.IsServiceLicenseAuthenticated ? "AssemblyPage" : "ServicePage",
                10 => "ToolLicensePage",
                _ => null
            };

            // Unlisted ids reach this fixed English message, which is not localized.
            if (string.IsNullOrEmpty(destination))
            {
                const string unavailableMessage = "This feature is currently unavailable";
                AppLogger.InformationLog(unavailableMessage);
                await AlertService.DisplayToast(unavailableMessage).ConfigureAwait(false);
                return;
            }

            await NavigationService.NavigateAsync(destination).ConfigureAwait(false);
        }

        async Task OnFactoryResetAsync()
        {
            // Any result other than true cancels the reset before a command is sent.
            if (await AlertService.DisplayAlert(LocalizationService.GetValue("UtilitiesPage_FactoryReset"), LocalizationService.GetValue("FactoryReset_Alert_Description"), LocalizationService.GetValue("Common_Reset"), LocalizationService.GetValue("Common_Cancel"), true).ConfigureAwait(false) != true)
            {
                AppLogger.InformationLog("Factory reset cancelled");
                return;
            }

            AppLogger.InformationLog("Factory reset confirmed");

            var isSuccess = false;
            // This is read once, before the reset, so the cleanup below acts on the mode that was
            // in use when the command was sent.
            var communicationType = Communicator.CommunicationType;

            try
            {
                var toolFamily = _appToolState.ToolFamily;
                await AlertService.StartLoader().ConfigureAwait(false);
                // Rts and Clutch share the MC command path with the family passed through.
                // Accessory uses the QX path.
                var factoryResetActions = new Dictionary<ToolFamily, Func<Task<bool>>>
                {
                    {ToolFamily.QX , Fac1ForQx},
                    {ToolFamily.Revolution, () => Fac1ForRts(toolFamily)},
                    {ToolFamily.ClutchTool, () => Fac1ForRts(toolFamily)},
                    {ToolFamily.Accessory, Fac1ForQx}
                };
                // A family missing from the table leaves isSuccess false, so the user gets the
                // failure toast even though no command was sent.
                if (factoryResetActions.ContainsKey(toolFamily))
                {
                    isSuccess = await factoryResetActions[toolFamily]();
                }
            }
            finally
            {
                // The loader is dismissed even if the command throws. The exception then skips
                // both result messages.
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            if (isSuccess)
            {
                if (communicationType == CommunicationMode.BLE)
                {
                    // Only the first stored Bluetooth tool is deleted. A null or empty list leaves
                    // the store unchanged.
                    var toolDetail = (await _toolDataStore.GetBluetoothTools().ConfigureAwait(false))?.FirstOrDefault();
                    if (toolDetail != null)
                    {
                        AppLogger.InformationLog("Bluetooth tool deleted");
                        await _toolDataStore.DeleteBluetoothTool(toolDetail);
                    }
                }
                else if (communicationType == CommunicationMode.USB)
                {
                    await Communicator.DisconnectAsync();
                }

                // On Android only, the success alert waits 500 ms after the cleanup above.
                if (_appServices.PlatformType == PlatformType.Android)
                {
                    await Task.Delay(500);
                }
                AppLogger.InformationLog("Factory reset success");
                await AlertService.DisplayAlert(string.Empty, LocalizationService.GetValue("FactoryReset_Alert_Success_Note"), LocalizationService.GetValue("Common_Alert_OK"), false);
            }
            else
            {
                AppLogger.InformationLog("Factory reset failed");
                await AlertService.DisplayToast(LocalizationService.GetValue("FactoryReset_Alert_Failed"));
            }
        }

        /// <summary>
        /// Serves QX and Accessory tools. Older QX tools are sent the command without
        /// DoValidateByPacketType. The result counts as success when a non-null response comes
        /// back.
        /// </summary>
        async Task<bool> Fac1ForQx()
        {
            AppLogger.InformationLog($"Factory reset started | ToolFamily : {_appToolState.ToolFamily}");
            var isOldTool = false;
            if (ToolUtil.IsOldQxTool(_appToolState.ToolType))
            {
                isOldTool = true;
            }
            var toolMessageOption = ToolMessageOption.DoMultiCast | ToolMessageOption.DoValidateResponse | ToolMessageOption.AwaitIndefinitely;
            if (!isOldTool)
            {
                toolMessageOption |= ToolMessageOption.DoValidateByPacketType;
            }

            var request = new QXBaseCommandPage
            {
                Command = (byte)SpecificCommand.FactoryReset
            };
            // This passes 3000 and 3 to SetToolMessage, where the MC path below passes 1000 and 3.
            var isFactoryResetSuccess = await SetToolMessage(new QxBaseCommandParser(), request, true, 3000, 3, toolMessageOption).ConfigureAwait(false) != null;
            if (isOldTool)
            {
                // On an old tool, a reset that got no response still counts as success if the
                // stored password is 0 or write access is already authenticated. If GeneralSetting
                // is null, the password test is false, so only the authentication flag can make it
                // succeed.
                if (_appToolState.GeneralSetting?.Password == 0 || _appToolState.IsWriteAuthenticated)
                {
                    isFactoryResetSuccess = true;
                }
            }
            return isFactoryResetSuccess;
        }

        /// <summary>
        /// Shared by Revolution and ClutchTool, and the parser is built with the family that was
        /// passed in. A null result or one with IsSuccess false both return false.
        /// </summary>
        async Task<bool> Fac1ForRts(ToolFamily toolFamily)
        {
            AppLogger.InformationLog($"Factory reset started | ToolFamily : {toolFamily}");
            var toolMessageOption = ToolMessageOption.DoMultiCast | ToolMessageOption.DoValidateResponse | ToolMessageOption.AwaitIndefinitely | ToolMessageOption.DoValidateByPacketType;
            var request = new McCommand
            {
                Command = SpecificCommand.FactoryReset
            };
            var isFactoryResetSuccess = await SetToolMessage(new McCommandParser(toolFamily), request, true, 1000, 3, toolMessageOption).ConfigureAwait(false);
            return isFactoryResetSuccess is { IsSuccess: true };
        }

        void InitialiseData()
        {
            AppLogger.InformationLog($"Initialise data started");
            // The entries depend on both the current tool state and the communication type, so a
            // change to either shows up only on the next rebuild.
            Utilities = new ObservableCollection<TitleValue>(_utilitiesHelper.GetUtilitiesSections(_appToolState, Communicator.CommunicationType));
            AppLogger.InformationLog($"Initialise data ended");
        }

        public override void OnNavigatedTo()
        {
            // The base handling runs first, then the menu is rebuilt so it matches the tool
            // connected now.
            base.OnNavigatedTo();
            InitialiseData();
        }
    }
}
