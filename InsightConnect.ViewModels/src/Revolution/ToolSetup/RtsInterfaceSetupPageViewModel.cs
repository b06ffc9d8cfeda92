/*
 * Lets the user edit a tool's headlight, cycle status indicator, display, buzzer, keypad and
 * headlight timeout settings, then sends them to the tool. The constructor builds the option
 * lists. When the page is navigated to and CanEdit is false, InitialiseData deep-copies the shared
 * setting from the application tool state and maps its values onto the bound properties. OnSave
 * validates these properties and copies them into a second deep copy of the loaded setting. It
 * sends that copy through SetToolMessage with an RtsToolSettingParser, shows a success or failure
 * toast, and goes back only on success.
 */
#region Imports

using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using System.Collections.ObjectModel;
using InsightConnect.Common.Constants;

#endregion Imports

namespace InsightConnect.ViewModels.Revolution.ToolSetup
{
    /// <summary>
    /// Represents the View model for Rts Interface Setup page.
    /// </summary>
    public partial class RtsInterfaceSetupPageViewModel : BaseEditPageViewModel
    {
        #region Fields

        /// <summary>
        /// The application tool state.
        /// </summary>
        private readonly IAppToolState _appToolState;

        /// <summary>
        /// The Rts tool setting.
        /// </summary>
        private RtsToolSetting? _rtsToolSetting;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Bound as text, checked by the RangeValidator added in AddValidationRules, and parsed to
        /// an int in OnSave.
        /// </summary>
        [ObservableProperty]
        private ValidatableObject<string> _headlightTimeout = default!;

        /// <summary>
        /// Holds the inverse of the setting's IsToolKeypadEnabled, since both InitialiseData and
        /// OnSave negate it; true here means the model flag is false.
        /// </summary>
        [ObservableProperty]
        private bool _isKeypadEnable;

        [ObservableProperty]
        private TitleId _selectedMode = default!;

        /// <summary>
        /// Picked from Indicators; stays null if the tool value matches no item, which makes
        /// AreFieldsValid return false.
        /// </summary>
        [ObservableProperty]
        private TitleId _selectedHeadlight = default!;

        [ObservableProperty]
        private TitleId _selectedCycleStatus = default!;

        [ObservableProperty]
        private bool _isToolDisplayEnabled;

        /// <summary>
        /// Picked from Buzzers, with the same null behaviour as the indicator selections.
        /// </summary>
        [ObservableProperty]
        private TitleId _selectedBuzzer = default!;

        [ObservableProperty]
        private ObservableCollection<TitleId> _indicators = default!;

        [ObservableProperty]
        private ObservableCollection<TitleId> _buzzers = default!;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="RtsInterfaceSetupPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">The navigation Service.</param>
        /// <param name="communicator">The communicator.</param>
        /// <param name="alertService">The alert Service.</param>
        /// <param name="appLogger">The application logger.</param>
        /// <param name="localizationService">The localization service.</param>
        /// <param name="appToolState">The application tool state.</param>
        public RtsInterfaceSetupPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
            IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            // Created here so the bindings have an object before InitialiseData sets its value and
            // rules.
            HeadlightTimeout = new ValidatableObject<string>();

            // The same Off label is used in both lists, so it is looked up once.
            string offValue = LocalizationService.GetValue(LocalizationKeys.Common_Off);
            // Each Id is the integer value of the Indicator member, so InitialiseData can match a
            // setting to an item and OnSave can cast the Id back.
            Indicators =
            [
                new TitleId { Id = (int)Indicator.Off, Title = offValue },
                new TitleId { Id = (int)Indicator.Low, Title = LocalizationService.GetValue(LocalizationKeys.Common_Indicator_Low) },
                new TitleId { Id = (int)Indicator.Medium, Title = LocalizationService.GetValue(LocalizationKeys.Common_Indicator_Medium) },
                new TitleId { Id = (int)Indicator.High, Title = LocalizationService.GetValue(LocalizationKeys.Common_Indicator_High) }
            ];

            Buzzers =
            [
                new TitleId { Id = (int)AudibleAlert.Off, Title = offValue },
                new TitleId { Id = (int)AudibleAlert.FailedCycle, Title = LocalizationService.GetValue(LocalizationKeys.Common_AudibleAlert_FailedCycle) },
                new TitleId { Id = (int)AudibleAlert.BatchComplete, Title = LocalizationService.GetValue(LocalizationKeys.Common_AudibleAlert_BatchComplete) }
            ];
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Initialises the data.
        /// </summary>
        private async Task InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");
            // Deep copy keeps this page's model apart from the shared state object; it is null
            // when the state has no setting.
            _rtsToolSetting = _appToolState.RtsToolSetting?.DeepCopy();

            if (_rtsToolSetting == null)
            {
                AppLogger.InformationLog("Rts Tool Setting is null");
                // Returning here leaves the properties unset, so nothing is read from a missing
                // setting.
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            // The null-forgiving operator hides a miss: an enum value absent from Indicators gives
            // a null selection, which AreFieldsValid later rejects.
            SelectedHeadlight = Indicators.FirstOrDefault(i => i.Id == (int)_rtsToolSetting.HeadlightBrightness)!;
            SelectedCycleStatus = Indicators.FirstOrDefault(i => i.Id == (int)_rtsToolSetting.HeadlightCycleStatusIndicator)!;
            IsToolDisplayEnabled = _rtsToolSetting.ToolDisplayBrightness;
            SelectedBuzzer = Buzzers.FirstOrDefault(i => i.Id == (int)_rtsToolSetting.Buzzer)!;
            // Shows the number as text, for example 5 becomes "5".
            HeadlightTimeout.Value = $"{_rtsToolSetting.HeadlightTimeout}";
            IsKeypadEnable = !_rtsToolSetting.IsToolKeypadEnabled;
            // Rules are added after the value is set; AddValidationRules clears them first, so
            // navigating back to the page does not stack duplicate validators.
            AddValidationRules();

            AppLogger.InformationLog("Initialise data completed");
        }

        private void AddValidationRules()
        {
            HeadlightTimeout.Validations.Clear();
            // Configured with minimum 1, maximum 15 and NoDecimal set.
            HeadlightTimeout.Validations.Add(new RangeValidator(LocalizationService)
            {
                MinimumValue = 1,
                MaximumValue = 15,
                NoDecimal = true
            });
        }

        /// <summary>
        /// Determines whether the fields are valid.
        /// </summary>
        /// <returns>
        /// Returns true for valid; otherwise false.
        /// </returns>
        private bool AreFieldsValid()
        {
            AppLogger.InformationLog("Validating the fields started");
            // && short-circuits: HeadlightTimeout.Validate always runs first, so its messages
            // refresh, but when it fails the null checks are skipped.
            bool isValid = HeadlightTimeout.Validate() && SelectedHeadlight != null && SelectedCycleStatus != null && SelectedBuzzer != null;

            AppLogger.InformationLog($"Validating the fields completed | Is valid : {isValid}");
            return isValid;
        }

        protected override async Task OnSave()
        {
            // An invalid form returns without a toast; feedback comes only from the validator
            // state.
            if (!AreFieldsValid())
            {
                return;
            }

            AppLogger.InformationLog("Saving the Rts tool setting data");
            bool isSuccess = false;

            try
            {
                await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Saving)).ConfigureAwait(false);
                // Copies the loaded setting so fields this page does not show are sent unchanged,
                // while _rtsToolSetting stays as loaded; the null-forgiving operator assumes
                // InitialiseData succeeded.
                RtsToolSetting rtsToolSetting = _rtsToolSetting!.DeepCopy();
                rtsToolSetting.HeadlightBrightness = (Indicator)SelectedHeadlight.Id;
                rtsToolSetting.HeadlightCycleStatusIndicator = (Indicator)SelectedCycleStatus.Id;
                rtsToolSetting.ToolDisplayBrightness = IsToolDisplayEnabled;
                // The Id is narrowed to byte before the cast to AudibleAlert.
                rtsToolSetting.Buzzer = (AudibleAlert)(byte)SelectedBuzzer.Id;
                // The TryParse result is ignored; validation has already passed, and a failed
                // parse would leave headlightTimeout at 0.
                int.TryParse(HeadlightTimeout.Value, out int headlightTimeout);
                rtsToolSetting.HeadlightTimeout = headlightTimeout;
                rtsToolSetting.IsToolKeypadEnabled = !IsKeypadEnable;

                // A null response leaves isSuccess false, so the failure toast is shown.
                BaseRtsSetResponse? response = await SetToolMessage<BaseRtsSetResponse>(new RtsToolSettingParser(), rtsToolSetting, isSetPack: true);

                if (response != null)
                {
                    isSuccess = response.IsSuccess;
                }
            }
            finally
            {
                // Dismissing in finally removes the loader even if sending throws; that exception
                // then propagates, so no toast or navigation follows.
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            // The toast is shown after the loader is gone, for both success and failure.
            string message = isSuccess ? LocalizationService.GetValue(LocalizationKeys.Common_SaveToolData_Success) : LocalizationService.GetValue(LocalizationKeys.Common_SaveToolData_Failed);
            await AlertService.DisplayToast(message).ConfigureAwait(false);
            AppLogger.InformationLog($"Save Rts tool setting data toast message : {message}");

            if (isSuccess)
            {
                // On failure the page stays open with the entered values, so the user can retry.
                await NavigationService.GoBackAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Called when page is navigated to.
        /// </summary>
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            if (!CanEdit)
            {
                // Starts loading without awaiting it, and the handler rethrows any exception
                // raised during initialisation.
                InitialiseData().Await(ex => { throw ex; });
            }
        }

        #endregion Methods
    }
}
