using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;


namespace InsightConnect.ViewModels
{
    /// <summary>
    /// Base Edit Page ViewModel.
    /// </summary>
    public partial class BaseEditPageViewModel : BasePageViewModel
    {
        #region Observable properties

        [ObservableProperty]
        private bool _canEdit;

        [ObservableProperty]
        private string _saveButtonTitle;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseEditPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Instance of Navigation Service.</param>
        /// <param name="communicator">Instance of communicator.</param>
        /// <param name="alertService">Instance of ALert Service.</param>
        /// <param name="appLogger">Instance of App Logger.</param>
        /// <param name="localizationService">Instance of Localization Service.</param>
        protected BaseEditPageViewModel(
            INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService)
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            // Runs during base construction, before any derived constructor body, so an override
            // must not depend on fields the derived constructor sets.
            SetSaveButtonTitle();
        }

        #endregion

        #region Commands

        [RelayCommand]
        private void Edit()
        {
            OnEdit();
        }

        /// <summary>
        /// Save is enabled by CanExecuteSaveButton; a derived class that changes what it depends on
        /// must raise SaveCommand's can-execute notification itself, or the button keeps its old
        /// state.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteSaveButton))]
        protected virtual async Task SaveAsync()
        {
            await OnSave().ConfigureAwait(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes any implemented logic when <see cref="SaveCommand"/> is invoked, in a derived class.
        /// </summary>
        protected virtual Task OnSave()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Executes any implemented logic when <see cref="EditCommand"/> is invoked, in a derived class.
        /// </summary>
        protected virtual void OnEdit()
        {
            CanEdit = true;
        }

        /// <summary>
        /// Method to determine if Save button is enabled,
        /// </summary>
        /// <returns>Returns default of true, override in derived class as required.</returns>
        protected virtual bool CanExecuteSaveButton()
        {
            return true;
        }

        /// <summary>
        /// Sets the Button title.
        /// </summary>
        protected virtual void SetSaveButtonTitle()
        {
            SaveButtonTitle = LocalizationService.GetValue("Common_Save");
        }

        #endregion
    }
}
