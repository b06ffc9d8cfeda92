/*
 * Edits three EOR settings stored in a QX general-setting page: a retry switch, a buffering switch
 * and a buffer count. A GeneralSetting arrives through query attributes and is stored. Its
 * IsArchivingEnabled, IsTheftLockEnabled and TheftLockCounter are then copied into the bound
 * properties, and the buffer-count validation rules are installed. Saving validates the count and
 * writes the three values into a copy of the setting. That copy is sent to the tool at the
 * general-setting start page of flash memory, and the outcome is shown as a toast. The page goes
 * back only after a successful save.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.ToolSetup
{

    public partial class EorSetupPageViewModel : BaseEditPageViewModel
    {
        #region Services

        /// <summary>
        /// Supplies FlashMemory, whose GeneralSettingStartPage becomes the PageId of the saved
        /// setting.
        /// </summary>
        private readonly IAppToolState _appToolState;

        #endregion

        #region Variables

        /// <summary>
        /// Set only from query attributes; InitialiseData and OnSave dereference it without a null
        /// check, so both require it to have arrived first.
        /// </summary>
        private Models.PageParsers.QX.GeneralSetting? _generalSetting;

        #endregion

        #region Properties

        [ObservableProperty]
        public partial bool IsEorRetryEnabled { get; set; }

        [ObservableProperty]
        public partial bool IsEorBufferingEnabled { get; set; }

        /// <summary>
        /// Kept as a string so the user's raw text can be validated before OnSave parses it into a
        /// ushort.
        /// </summary>
        [ObservableProperty]
        public partial ValidatableObject<string> EorBufferCount { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EorSetupPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Service required for navigation between the pages.</param>
        /// <param name="communicator">Communicator instance to initialize sdk for communicator objects</param>
        /// <param name="alertService">Service required to show alert, progress loader, etc</param>
        /// <param name="appLogger">Service required for logging.</param>
        /// <param name="localizationService">Service required to get the localize string for the corresponding key.</param>
        /// <param name="appToolState">Service to get the global tool data</param>
        public EorSetupPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            EorBufferCount = new ValidatableObject<string>();
        }

        #endregion

        #region Methods

        private void InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");

            // The pairing is IsArchivingEnabled to the retry switch and IsTheftLockEnabled to the
            // buffering switch, the same pairs OnSave writes back.
            IsEorRetryEnabled = _generalSetting!.IsArchivingEnabled;
            IsEorBufferingEnabled = _generalSetting!.IsTheftLockEnabled;
            // A stored counter of 250 shows as "250" in the entry.
            EorBufferCount.Value = $"{_generalSetting!.TheftLockCounter}";

            AddValidationRules();

            AppLogger.InformationLog("Initialise data completed");
        }

        private void AddValidationRules()
        {
            // Cleared first because InitialiseData runs on every query that carries a setting;
            // without it each arrival would add another copy of the same rules.
            EorBufferCount.Validations.Clear();

            // The bounds 1 and ushort.MaxValue (65535) match the ushort that OnSave parses the
            // text into, so any value that passes fits the counter.
            var validations = new List<Models.Interfaces.IValidationRule<string>>
            {
                new DataServices.Validators.RequiredValidator { ErrorMessage=string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("EorSetupPage_Eor_Buffer_Count")) },
                new DataServices.Validators.NumberValidator { ErrorMessage= LocalizationService.GetValue("Error_Common_Invalid_Number") },
                new DataServices.Validators.DecimalValidator { ErrorMessage= LocalizationService.GetValue("Error_Common_NoDecimal") },
                new DataServices.Validators.GreaterThanOrEqualToValidator { MinimumValue=1, ErrorMessage=string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"), 1) },
                new DataServices.Validators.LesserThanOrEqualToValidator { MaximumValue = ushort.MaxValue, ErrorMessage=string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"), ushort.MaxValue) }
            };

            EorBufferCount.Validations.AddRange(validations, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Validate runs the rules on the current text; a false result stops OnSave before the
        /// loader or any tool message.
        /// </summary>
        private bool AreFieldsValid()
        {
            var isValid = EorBufferCount.Validate();

            AppLogger.InformationLog($"Validated the fields | Is valid : {isValid}");

            return isValid;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Raises when the save button is clicked.
        /// </summary>
        protected override async Task OnSave()
        {
            if (!AreFieldsValid())
                return;

            AppLogger.InformationLog("Saving the general setting data");

            var isSuccess = false;

            try
            {
                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);

                // The edits go to the object DeepCopy returns, so _generalSetting is left as
                // received if the save fails.
                var updatedGeneralSetting = _generalSetting!.DeepCopy();

                updatedGeneralSetting.IsArchivingEnabled = IsEorRetryEnabled;
                updatedGeneralSetting.IsTheftLockEnabled = IsEorBufferingEnabled;

                // The TryParse result is not checked; after validation the text is an integer in
                // 1..65535, and a failed parse would leave counter at 0.
                ushort.TryParse(EorBufferCount.Value, out var counter);
                updatedGeneralSetting.TheftLockCounter = counter;

                var pageNumber = _appToolState.FlashMemory?.GeneralSettingStartPage;

                // Without a known start page nothing is sent, isSuccess stays false and the
                // failure toast is shown.
                if (pageNumber != null)
                {
                    updatedGeneralSetting.PageId = pageNumber.Value;

                    var result = await this.SetToolMessage(new DataServices.Parsers.QX.GeneralSettingParser(), updatedGeneralSetting, true, 1000, 3, Common.Enums.ToolMessageOption.Fpw).ConfigureAwait(false);
                    // A null result counts as failure, any non-null result as success.
                    isSuccess = result != null;
                }
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            // Reached only when SetToolMessage did not throw; an exception propagates after the
            // loader is dismissed, with no toast.
            var message = isSuccess ? LocalizationService.GetValue("Common_SaveToolData_Success") : LocalizationService.GetValue("Common_SaveToolData_Failed");

            AppLogger.InformationLog($"Save general setting data toast message : {message}");

            await AlertService.DisplayToast(message).ConfigureAwait(false);

            if (isSuccess)
                await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Query attributes received from the parent viewmodel.
        /// </summary>
        /// <param name="query">Dictionary object which contains the value for the declared key in corresponding viewmodel.</param>
        public override void OnApplyQueryAttributes(IDictionary<string, object> query)
        {
            AppLogger.InformationLog("Query attributes received");

            // The key is nameof(GeneralSetting), i.e. "GeneralSetting"; without it the fields keep
            // their earlier values. The direct cast throws InvalidCastException if the value has
            // another type.
            if (query.ContainsKey(nameof(Models.PageParsers.QX.GeneralSetting)))
            {
                _generalSetting = (Models.PageParsers.QX.GeneralSetting)query[nameof(Models.PageParsers.QX.GeneralSetting)];
                InitialiseData();
            }
        }

        #endregion
    }

}
