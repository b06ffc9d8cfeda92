/*
 * Shows the log files that the file service finds, each with a share switch, lets the user share
 * the switched-on files, and keeps the app-log on/off setting in preferences and in the logger.
 * Each navigation to the page rebuilds the list through InitialiseData, switching on the first
 * file. The _isInitialised flag keeps the load step, which copies the logger's current state into
 * IsAppLogEnabled, from being written back as if the user had changed it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.AppSetting
{
    public partial class AppLoggerPageViewModel : BasePageViewModel
    {
        #region Local Variables

        private readonly IFileService _fileService;
        private readonly IPreferenceService _preferenceService;
        /// <summary>
        /// Only false while InitialiseData runs, so OnIsAppLogEnabledChanged ignores the value
        /// loaded from the logger and reacts only to later changes.
        /// </summary>
        private bool _isInitialised = false;

        #endregion

        #region Observable Variables

        [ObservableProperty]
        private ObservableRangeCollection<TitleValueSwitch<FileDetail>> _logFiles;

        [ObservableProperty]
        private bool _isAppLogEnabled;

        #endregion

        #region Constructor

        public AppLoggerPageViewModel(INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService, 
            IFileService fileService,
            IPreferenceService preferenceService) 
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _fileService = fileService;
            _preferenceService = preferenceService;
            LogFiles = new ObservableRangeCollection<TitleValueSwitch<FileDetail>>();
        }

        #endregion

        #region Relay Commands

        [RelayCommand]
        public async Task Share()
        {
            AppLogger.InformationLog("Share button clicked");
            // With no file switched on, nothing is shared and no message is shown.
            if (!LogFiles.Any(p => p.SwitchValue))
            {
                return;
            }
            // The LINQ query is lazy, so the switches are read when the file service enumerates
            // it.
            var filePaths = LogFiles.Where(p => p.SwitchValue).Select(a => a.Value.FilePath);
            AppLogger.InformationLog("Sharing log files");
            await _fileService.ShareMultipleFiles(title: null!, filePaths).ConfigureAwait(false);
        }

        #endregion

        #region Methods

        private void InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");
            _isInitialised = false;
            // Setting this raises the generated change hook, which is ignored here because
            // _isInitialised was just reset.
            IsAppLogEnabled = AppLogger.IsLogEnabled;
            List<TitleValueSwitch<FileDetail>> switchDetails = new List<TitleValueSwitch<FileDetail>>();
            foreach (var file in _fileService.GetFileDetails("InsightConnectLog"))
            {
               switchDetails.Add(new TitleValueSwitch<FileDetail> { Value = file });
            }
            // The first file in the order the service returns is switched on by default; an empty
            // list leaves nothing selected, so Share does nothing.
            if (switchDetails.Any())
            {
                switchDetails[0].SwitchValue = true;
            }
            this.ClearAndAddObservableRangeCollection(LogFiles, switchDetails);
            _isInitialised = true;
            AppLogger.InformationLog("Initialise data ended");
        }
        #endregion

        #region Navigation Overrides

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            InitialiseData();
        }

        #endregion

        #region OnChange Events

        /// <summary>
        /// Generated change hook for IsAppLogEnabled: it stores the value under the "IsLogEnabled"
        /// preference key before applying it to the logger.
        /// </summary>
        partial void OnIsAppLogEnabledChanged(bool value)
        {
            if (!_isInitialised)
            {
                return;
            }
            _preferenceService.Set("IsLogEnabled", value);
            AppLogger.SetAppLogIsEnabled(value);
        }
        #endregion
    }
}
