/*
 * Loads the tool's general settings from the shared tool state into bindable fields and writes
 * edited values back to the tool. OnNavigatedTo copies the settings snapshot and then runs
 * InitialiseData, which converts timeouts from milliseconds to seconds, inverts the keypad and LED
 * flags for display, and only then adds validation rules. OnSave validates the fields, rebuilds a
 * copy of the snapshot from the fields, converts back to milliseconds and sends it with
 * GeneralSettingParser to the flash page held in the tool state. It shows a toast and navigates
 * back only when the send returns a result.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels;

namespace InsightConnect.ViewModels.ToolSetup
{
    /// <summary>
    /// Interface View Model class
    /// </summary>
    public partial class InterfaceSetupPageViewModel : BaseEditPageViewModel
    {
        /// <summary>
        /// Shared tool state that supplies the settings snapshot, the tool family and type, the
        /// tubenut flag and the flash memory layout used for the save address.
        /// </summary>
        private readonly IAppToolState _appToolState;

        /// <summary>
        /// Settings snapshot from the tool state, null until OnNavigatedTo copies it in; OnSave
        /// edits the value returned by DeepCopy instead of this field.
        /// </summary>
        private GeneralSetting? _generalSetting;

        [ObservableProperty]
        private bool _isHeadlightEnabled;

        [ObservableProperty]
        private ValidatableObject<string> _headlightTimeout;

        [ObservableProperty]
        private ValidatableObject<string> _sleepTimeout;

        /// <summary>
        /// True means the tool never sleeps; on both load and save this is the same as an
        /// IdleTimeout of 0.
        /// </summary>
        [ObservableProperty]
        private bool _keepAlive;


        /// <summary>
        /// Shown as the inverse of the tool's IsKeypadLockout flag.
        /// </summary>
        [ObservableProperty]
        private bool _isKeypadEnabled;

        /// <summary>
        /// Shown as the inverse of the tool's IsNormalLed flag.
        /// </summary>
        [ObservableProperty]
        private bool _isInvertLedEnabled;

        [ObservableProperty]
        private bool _isSimplifiedDisplay;

        [ObservableProperty]
        private bool _isTubenutTool;

        [ObservableProperty]
        private bool _canShowToolDisplayOptions;

        /// <summary>
        /// Its Id is cast straight to TriggerMode on save, so it must hold one of the entries in
        /// TriggerModes.
        /// </summary>
        [ObservableProperty]
        private TitleId _selectedMode;

        /// <summary>
        /// Its Id is written to the tool as a byte, and only when CanShowToolDisplayOptions is
        /// true.
        /// </summary>
        [ObservableProperty]
        private TitleId _selectedToolDisplayOption;

        [ObservableProperty]
        private ObservableCollection<TitleId>? _triggerModes;

        [ObservableProperty]
        private ObservableCollection<TitleId>? _toolDisplayOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="InterfaceSetupPageViewModel"/> class
        /// </summary>
        /// <param name="navigationService">the navigation service</param>
        /// <param name="communicator">the communicator</param>
        /// <param name="alertService">the alert service</param>
        /// <param name="appLogger">the app logger</param>
        /// <param name="localizationService">the localization service</param>
        /// <param name="appToolState">the app tool state</param>
        public InterfaceSetupPageViewModel(
            INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IAppToolState appToolState)
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            HeadlightTimeout = new ValidatableObject<string>();
            SleepTimeout = new ValidatableObject<string>();
            // The Ids 0 to 4 are matched against the numeric TriggerMode value on load and cast
            // back to TriggerMode on save, so each Id must equal the enum value of the mode its
            // title names.
            TriggerModes = new ObservableCollection<TitleId>
            {
                new TitleId { Id = 0, Title = LocalizationService.GetValue("InterfaceSetupPage_TriggerMode_MomentaryReverse") },
                new TitleId { Id = 1, Title = LocalizationService.GetValue("InterfaceSetupPage_TriggerMode_HandedReverse") },
                new TitleId { Id = 2, Title = LocalizationService.GetValue("InterfaceSetupPage_TriggerMode_TriggerOnly") },
                new TitleId { Id = 3, Title = LocalizationService.GetValue("InterfaceSetupPage_TriggerMode_MomentaryToggleDirection") },
                new TitleId { Id = 4, Title = LocalizationService.GetValue("InterfaceSetupPage_TriggerMode_Full2HandedOperation") },
            };
            // Ids 0 and 1 are the raw byte values stored in the tool's ToolDisplayOption.
            ToolDisplayOptions = new ObservableCollection<TitleId>
            {
                new TitleId { Id = 0, Title = LocalizationService.GetValue("InterfaceSetupPage_ToolDisplayOption_Default") },
                new TitleId { Id = 1, Title = LocalizationService.GetValue("InterfaceSetupPage_ToolDisplayOption_ConnectivityScreen") },
            };
        }

        /// <summary>
        /// Initialise data
        /// </summary>
        private async Task InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");
            // With no snapshot the failure handler runs and the method returns before
            // AddValidationRules, so the fields have no rules.
            if (_generalSetting is null)
            {
                AppLogger.InformationLog("General setting is null");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            // Display options apply only to QX tools of type Iproandplus; this flag also
            // decides whether that field is validated and saved.
            this.CanShowToolDisplayOptions = _appToolState.ToolFamily == ToolFamily.QX && _appToolState.ToolType == ToolType.Iproandplus;
            this.IsTubenutTool = _appToolState.IsTubenutTool;

            var sleepTimeoutInSeconds = TimeConverter.ConvertMillisecondToSeconds(_generalSetting.IdleTimeout);
            this.IsHeadlightEnabled = _generalSetting.IsHeadlightEnabled;
            this.HeadlightTimeout.Value = $"{TimeConverter.ConvertMillisecondToSeconds(_generalSetting.HeadlightTimeout)}";
            this.SleepTimeout.Value = $"{sleepTimeoutInSeconds}";
            // For example, an IdleTimeout of 0 converts to 0 seconds, so KeepAlive starts on and
            // the sleep field is skipped by validation and save.
            this.KeepAlive = sleepTimeoutInSeconds == 0;
            this.IsKeypadEnabled = !_generalSetting.IsKeypadLockout;
            this.IsInvertLedEnabled = !_generalSetting.IsNormalLed;
            this.IsSimplifiedDisplay = _generalSetting.IsSimplifiedDisplay;
            // A stored value with no matching Id leaves SelectedMode null, which makes
            // AreFieldsValid reject the save.
            this.SelectedMode = TriggerModes.FirstOrDefault(p => p.Id == (int)_generalSetting.TubenutModeSelection);
            this.SelectedToolDisplayOption = ToolDisplayOptions.FirstOrDefault(l => l.Id == _generalSetting.ToolDisplayOption);
            // Rules are added after the values are set and are rebuilt on each load.
            AddValidationRules();
            AppLogger.InformationLog("Initialise data completed");
        }

        /// <summary>
        /// on save
        /// </summary>
        /// <returns>the task</returns>
        protected override async Task OnSave()
        {
            // An invalid form returns without a loader or a toast; the per-field messages come
            // from the validators.
            if (!this.AreFieldsValid())
            {
                return;
            }

            AppLogger.InformationLog("Saving the general setting data");
            // Stays false when no flash page address is known, so the failure toast is shown.
            bool isSuccess = false;
            try
            {
                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);
                // Editing a copy leaves the snapshot unchanged if the send fails.
                var generalSetting = _generalSetting.DeepCopy();
                generalSetting.IsHeadlightEnabled = this.IsHeadlightEnabled;
                // Text that passed AreFieldsValid is a whole number from 0 to 999; for example
                // "45" is parsed as 45 seconds before conversion to milliseconds.
                uint.TryParse(HeadlightTimeout.Value, out uint headlightTimeoutResult);
                generalSetting.HeadlightTimeout = (uint)TimeConverter.ConvertSecondsToMillisecond(headlightTimeoutResult);
                // With KeepAlive on, the sleep text is ignored and 0 is written, which matches the
                // skipped sleep validation.
                if (this.KeepAlive)
                {
                    generalSetting.IdleTimeout = 0;
                }
                else
                {
                    uint.TryParse(SleepTimeout.Value, out uint sleepTimeoutResult);
                    generalSetting.IdleTimeout = (uint)TimeConverter.ConvertSecondsToMillisecond(sleepTimeoutResult);
                }

                generalSetting.IsKeypadLockout = !IsKeypadEnabled;
                generalSetting.IsNormalLed = !IsInvertLedEnabled;
                generalSetting.IsSimplifiedDisplay = IsSimplifiedDisplay;
                generalSetting.TubenutModeSelection = (TriggerMode)SelectedMode.Id;
                // When the option is hidden, the copy keeps the display option value already read
                // from the tool.
                if (CanShowToolDisplayOptions)
                {
                    generalSetting.ToolDisplayOption = (byte)this.SelectedToolDisplayOption.Id;
                }

                // Null when either the flash memory layout or its general setting start page is
                // missing; in that case nothing is sent.
                var generalSettingStartPageAddress = _appToolState.FlashMemory?.GeneralSettingStartPage;
                if (generalSettingStartPageAddress != null)
                {
                    generalSetting.PageId = generalSettingStartPageAddress.Value;
                    // The copy is addressed to the start page and sent as a set pack; any non-null
                    // result counts as success.
                    var result = await SetToolMessage(new GeneralSettingParser(), generalSetting, isSetPack: true).ConfigureAwait(false);
                    isSuccess = result != null;
                }
            }
            finally
            {
                // Runs in finally, so the loader is dismissed even if building or sending the
                // settings throws.
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            // The toast is shown on both success and failure, after the loader is gone.
            var toastMessage = isSuccess ? LocalizationService.GetValue("Common_SaveToolData_Success") : LocalizationService.GetValue("Common_SaveToolData_Failed");
            AppLogger.InformationLog($"Save general setting data toast message : {toastMessage}");
            await AlertService.DisplayToast(toastMessage).ConfigureAwait(false);

            // On failure the page stays open with the entered values, so the user can try again.
            if (isSuccess)
            {
                await NavigationService.GoBackAsync().ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Adds the validation rules.
        /// </summary>
        private void AddValidationRules()
        {
            // Clearing first keeps repeated loads from stacking duplicate rules on the same field.
            HeadlightTimeout.Validations.Clear();
            // These two validator instances are shared by both fields' rule lists.
            var numberValidator = new NumberValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") };
            var decimalValidator = new DecimalValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") };
            string requiredMessage = LocalizationService.GetValue("Error_Common_Required");
            string greaterEqualMessage = LocalizationService.GetValue("Error_Common_GreaterEqual");
            string lesserEqualMessage = LocalizationService.GetValue("Error_Common_LesserEqual");
            // Headlight timeout must be present, numeric, have no decimals, and lie from 0 to 999
            // seconds inclusive.
            var headlightTimeoutRules = new List<IValidationRule<string>>
            {
                new RequiredValidator { ErrorMessage = string.Format(requiredMessage, LocalizationService.GetValue("InterfaceSetupPage_Headlight_Timeout")) },
                numberValidator,
                decimalValidator,
                new GreaterThanOrEqualToValidator { MinimumValue = 0, ErrorMessage = string.Format(greaterEqualMessage, 0) },
                new LesserThanOrEqualToValidator { MaximumValue = 999, ErrorMessage = string.Format(lesserEqualMessage, 999) }
            };
            HeadlightTimeout.Validations.AddRange(headlightTimeoutRules, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            SleepTimeout.Validations.Clear();
            // Sleep timeout uses the same checks with a range of 5 to 9999 seconds, so 0 can only
            // be reached through KeepAlive.
            var sleepTimeoutRules = new List<IValidationRule<string>>
            {
                new RequiredValidator { ErrorMessage = string.Format(requiredMessage, LocalizationService.GetValue("InterfaceSetupPage_Sleep_Timeout")) },
                numberValidator,
                decimalValidator,
                new GreaterThanOrEqualToValidator { MinimumValue = 5, ErrorMessage = string.Format(greaterEqualMessage, 5) },
                new LesserThanOrEqualToValidator { MaximumValue = 9999, ErrorMessage = string.Format(lesserEqualMessage, 9999) }
            };
            SleepTimeout.Validations.AddRange(sleepTimeoutRules, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Validates all the required fields.
        /// </summary>
        /// <returns>True if valid</returns>
        private bool AreFieldsValid()
        {
            AppLogger.InformationLog("Validating the fields started");
            bool isValid = false;

            // The && chain short-circuits: if HeadlightTimeout fails, neither the display option
            // nor the sleep timeout is checked.
            isValid = HeadlightTimeout.Validate() && SelectedMode is not null;
            // The display option must be chosen only when it is shown.
            if (isValid && this.CanShowToolDisplayOptions)
            {
                isValid = SelectedToolDisplayOption is not null;
            }

            // Sleep timeout is validated only when KeepAlive is off, because otherwise its value
            // is not saved.
            if (isValid && !KeepAlive)
            {
                isValid = SleepTimeout.Validate();
            }

            AppLogger.InformationLog($"Validating the fields completed | Is valid : {isValid}");
            return isValid;
        }

        /// <inheritdoc/>
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // Settings are loaded into the fields only when CanEdit is false.
            if (!CanEdit)
            {
                _generalSetting = _appToolState.GeneralSetting;
                // InitialiseData is started through the Await extension, and the handler passed to
                // it rethrows any exception it receives.
                InitialiseData().Await(ex => throw ex);
            }
        }
    }
}
