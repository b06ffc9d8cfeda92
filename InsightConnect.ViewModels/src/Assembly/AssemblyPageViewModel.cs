/*
 * Lets the user set the serial number and model number of a connected Revolution tool. On
 * navigation the page loads the tool's MAC address, model and serial from the shared tool state.
 * SaveAsync runs in order: field validation, a check that the MAC address lies in a fixed range,
 * then a confirmation alert. After confirmation, OnUpdateToolDetails sends the serial number, then
 * the model number, then a reboot command, each only if the previous one succeeded. Once all three
 * succeed it disconnects and opens the dashboard as root; any failure shows a toast. A loader is
 * shown while the messages are sent and is dismissed whatever happens.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Helpers;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.Assembly
{
    public partial class AssemblyPageViewModel : BasePageViewModel
    {
        #region Readonly Variables

        private readonly IAppToolState _appToolState;
        private readonly IAppServices _appServices;
        /// <summary>
        /// Enforced by the MaxLengthValidator added in AddValidationRules and quoted in its error
        /// message.
        /// </summary>
        private const int _serialNumberMaxLength = 16;
        /// <summary>
        /// Both bounds are exclusive in IsMacAddressInRange, so a value equal to either one is
        /// rejected.
        /// </summary>
        private const long _rtsMacRangeMinValue = 9416802304;
        private const long _rtsMacRangeMaxValue = 9416867839;

        #endregion

        #region Local Variables

        /// <summary>
        /// Raw MAC bytes from the tool state, kept for the range check; null when there is no tool
        /// information, and then saving is refused with the out-of-range toast.
        /// </summary>
        private byte[]? _macAddressBytes;

        #endregion

        #region Observable variables

        [ObservableProperty]
        private ObservableCollection<TitleId> _toolModels;

        [ObservableProperty]
        private string _macAddress;

        [ObservableProperty]
        private TitleId? _selectedToolModel;

        [ObservableProperty]
        private ValidatableObject<string> _serialNumber;

        #endregion

        #region Constructor

        public AssemblyPageViewModel(INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IAppToolState appToolState,
            IAppServices appServices)
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            _appServices = appServices;
            SerialNumber = new ValidatableObject<string>();
            // The model list is built once, only from the Revolution family, and does not change
            // afterwards.
            ToolModels = new ObservableCollection<TitleId>(ToolHelper.GetToolModels(ToolFamily.Revolution));
            // The error messages are formatted here, so they use the localized text available when
            // the view model is created.
            AddValidationRules();
        }

        #endregion

        #region Relay Commands

        [RelayCommand]
        private async Task SaveAsync()
        {
            if (!AreValidFields())
            {
                return;
            }

            if (!IsMacAddressInRange())
            {
                AppLogger.InformationLog("MAC address is out of range");
                await AlertService.DisplayToast(LocalizationService.GetValue("Error_Common_Mac_Not_In_Range")).ConfigureAwait(false);
                return;
            }

            // Only a true result from the alert goes on to write to the tool; cancelling leaves
            // the tool unchanged.
            var isOkay = await AlertService.DisplayAlert(string.Empty, LocalizationService.GetValue("AssemblyPage_Alert_Description"),
                                                LocalizationService.GetValue("Common_Alert_OK"), LocalizationService.GetValue("Common_Cancel")
                                                ).ConfigureAwait(false);
            if (isOkay)
            {
                await OnUpdateToolDetails().ConfigureAwait(false);
            }
        }

        #endregion

        #region Methods

        private void InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");
            // MacAddress is only assigned when bytes exist, written as hex pairs joined by ':'.
            _macAddressBytes = _appToolState.ToolInformation?.MacAddress;
            if (_macAddressBytes is not null)
            {
                MacAddress = StringConverter.GetHexString(_macAddressBytes, ":") ?? "";
            }
            // Matched by title against the tool's model number; no match leaves the selection
            // null, which AreValidFields then rejects.
            SelectedToolModel = ToolModels.FirstOrDefault(a => a.Title == _appToolState.ToolInformation?.ModelNumber);
            SerialNumber.Value = _appToolState.ToolInformation?.SerialNumber;

            LogToolInformation();
            AppLogger.InformationLog("Initialise data completed");
        }

        private async Task OnUpdateToolDetails()
        {
            AppLogger.InformationLog("Updating the tool details started");
            // Log
            LogToolInformation();
            // Stays false unless the serial write, the model write and the reboot all report
            // success.
            var isSuccess = false;
            try
            {
                await AlertService.StartLoader().ConfigureAwait(false);
                var setToolInfoParser = new InsightConnect.DataServices.Parsers.Revolution.SetToolInfoParser();
                //Set serial number
                var result = await this.SetToolMessage<BaseRtsSetResponse>(setToolInfoParser, new SetToolInfo
                {
                    InfoParameter = ToolInfoParameter.ToolSerialNumber,
                    Data = SerialNumber.Value!
                }, isSetPack: true).ConfigureAwait(false);

                // A null response counts as failure, and the model number is then not sent.
                if (result is not null && result.IsSuccess)
                {
                    //Set the model number
                    result = await this.SetToolMessage<BaseRtsSetResponse>(setToolInfoParser, new SetToolInfo
                    {
                        InfoParameter = ToolInfoParameter.ToolModelNumber,
                        Data = SelectedToolModel!.Title
                    }, isSetPack: true).ConfigureAwait(false);
                    isSuccess = result is not null && result.IsSuccess;
                }

                // The reboot is only sent after both set messages succeed.
                if (isSuccess)
                {
                    //Set to reboot Command
                    var command = new McCommand
                    {
                        Command = SpecificCommand.Reboot_Tool
                    };

                    var parser = new InsightConnect.DataServices.Parsers.Revolution.McCommandParser(ToolFamily.Revolution);
                    var rebootCommandResult = await this.SetToolMessage<McCommand>(parser, command, isSetPack: true).ConfigureAwait(false);
                    // A null reboot response makes this false, so the tool is not disconnected and
                    // the failure toast is shown.
                    isSuccess = rebootCommandResult?.IsSuccess == true;
                    if (isSuccess)
                    {
                        //Disconnect the tool
                        await Communicator.DisconnectAsync();
                    }
                }
            }
            finally
            {
                // Runs even if a send throws, so the loader never stays on screen; any exception
                // still propagates afterwards.
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            // The result is shown only after the loader is gone.
            if (isSuccess)
            {
                AppLogger.InformationLog("Successfully updated the tool details");
                if (_appServices.PlatformType == PlatformType.iOS)
                {
                    //Add some delay for iOS
                    await Task.Delay(500);
                }
                await AlertService.DisplayAlert(string.Empty, LocalizationService.GetValue("FactoryReset_Alert_Success_Note"), LocalizationService.GetValue("Common_Alert_OK"));
                // Root navigation to the dashboard, since the tool was rebooted and disconnected.
                await NavigationService.NavigateAsync("DashboardPage", animate: true, isRootNavigation: true).ConfigureAwait(false);
            }
            else
            {
                AppLogger.InformationLog("Failed to update the tool details");
                await AlertService.DisplayToast(LocalizationService.GetValue("Common_SaveToolData_Failed")).ConfigureAwait(false);
            }
        }

        private bool AreValidFields()
        {
            // With no model selected, && skips SerialNumber.Validate, so the serial number's
            // validation state is not refreshed in that case.
            var result = SelectedToolModel != null
                  && SerialNumber.Validate();
            AppLogger.InformationLog($"Validated the fields | Is valid : {result}");
            return result;
        }

        private bool IsMacAddressInRange()
        {
            if (_macAddressBytes is null)
            {
                return false;
            }
            // The whole address array is combined into one long, read with isReverseResponse set, before
            // comparing with the range.
            var  macAddressInLongFormat = _macAddressBytes.GetValue<long>(0, _macAddressBytes.Length, isReverseResponse: true);
            // Strict comparisons: the two bounds themselves count as out of range.
            return macAddressInLongFormat > _rtsMacRangeMinValue && macAddressInLongFormat < _rtsMacRangeMaxValue;
        }

        /// <summary>
        /// Adds a required rule and a maximum length rule of 16 characters to the serial number;
        /// SerialNumber.Validate runs them when saving.
        /// </summary>
        private void AddValidationRules()
        {
            //Serial Number
            SerialNumber.Validations.AddRange(new List<IValidationRule<string>>()
            {
                new InsightConnect.DataServices.Validators.RequiredValidator(){ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("ToolInfoPage_Serial_Number"))},
                new InsightConnect.DataServices.Validators.MaxLengthValidator(){MaximumLength = _serialNumberMaxLength, ErrorMessage=string.Format(LocalizationService.GetValue("Error_Common_MaxLength_Allowed"), _serialNumberMaxLength) }
            }, NotifyCollectionChangedAction.Add);
        }

        private void LogToolInformation()
        {
            AppLogger.InformationLog($"ToolSerialNumber: {SerialNumber.Value} | ModelNumber: {SelectedToolModel?.Title}");
        }

        #endregion

        #region Navigation Overrides

        /// <summary>
        /// Each navigation to the page reloads the fields from the tool state, replacing any
        /// unsaved edits.
        /// </summary>
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            InitialiseData();
        }
        #endregion
    }
}
