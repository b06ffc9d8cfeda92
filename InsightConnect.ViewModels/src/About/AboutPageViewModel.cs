/*
 * Backs the About page by building a localized list of six sections and the version text, and
 * rebuilding both whenever the localization service raises PropertyChanged. A selected section is
 * dispatched by its Id to a browser launch, an email launch or page navigation. Taps on the
 * version text are counted, and the fifth tap within the timer's window opens the app logger page.
 * The tap count and the timer live in fields shared by the tap command and ResetTap.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Utils;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.UiModels;
using System.Collections.ObjectModel;

namespace InsightConnect.ViewModels.About
{
    public partial class AboutPageViewModel : BasePageViewModel
    {
        private readonly IAppServices _appServices;

        #region Fields
        /// <summary>
        /// These Ids link each entry built in InitialiseData to its case in OnSectionSelected, so
        /// changing one means changing the other.
        /// </summary>
        private const int _moreInfoId = 1;
        private const int _customerServiceId = 2;
        private const int _tecnicalSupportId = 3;
        private const int _termsId = 4;
        private const int _privacyId = 5;
        private const int _toolsHelpId = 6;
        /// <summary>
        /// Length in milliseconds of the window that starts at the first tap.
        /// </summary>
        private const int _autoResetTapDuration = 3000;
        private const int _tapsRequiredToOpenLog = 5;
        private int _tapCount;
        /// <summary>
        /// Created on the first tap and then reused, so later first taps only restart it.
        /// </summary>
        private TimerUtil? _logTapTimer;
        #endregion

        #region ObservableProperties
        [ObservableProperty]
        private ObservableCollection<TitleId> _sections;

        [ObservableProperty]
        private string _appVersion;
        #endregion

        #region Constructors
        public AboutPageViewModel(
            INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IAppServices appServices)
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            // Must be assigned before InitialiseData runs, because InitialiseData reads the
            // version through it.
            _appServices = appServices;
            InitialiseData();
            // Any localization property change rebuilds the sections and version, so titles follow
            // the current language.
            LocalizationService.PropertyChanged += (_, _) => InitialiseData();
        }
        #endregion

        #region Commands
        [RelayCommand]
        private async Task SectionSelected(TitleId section) => await OnSectionSelected(section).ConfigureAwait(false);

        [RelayCommand]
        private async Task NavigateAppLogger()
        {
            // Taps 2 to 4 only raise the count and don't restart the timer, so all five taps must
            // fall within 3000 ms of the first. For example, taps at 0, 0.5, 1, 1.5 and 2 seconds
            // reach 5 and open the log. If only three taps arrive before the timer fires ResetTap,
            // the count drops to 0 and the next tap counts as a first tap again.
            _tapCount++;

            if (_tapCount == 1)
            {
                AppLogger.InformationLog("Starting timer on first tap of version info");

                if (_logTapTimer == null)
                {
                    _logTapTimer = new TimerUtil(
                        TimeSpan.FromMilliseconds(_autoResetTapDuration),
                        ResetTap,
                        false);
                    _logTapTimer.Start();
                }
                else
                {
                    _logTapTimer.Stop();
                    _logTapTimer.Start();
                }
            }
            else if (_tapCount >= _tapsRequiredToOpenLog)
            {
                AppLogger.InformationLog($"Version info tapped {_tapCount} times");
                // Resetting before navigating stops the timer, and a return to this page starts
                // counting from zero.
                ResetTap();
                await NavigationService.NavigateAsync("AppLoggerPage").ConfigureAwait(false);
            }
        }
        #endregion

        #region Methods
        private void ResetTap()
        {
            AppLogger.InformationLog("Resetting tap count and stopping timer");
            _tapCount = 0;
            _logTapTimer?.Stop();
        }

        private void InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");

            // A new collection is assigned rather than the old one edited, so the generated setter
            // raises a change notification for the whole list.
            Sections = new ObservableCollection<TitleId>()
            {
                new TitleValue { Id = _moreInfoId, Title = LocalizationService.GetValue("AboutPage_More_Information"), Icon = "info.png" },
                new TitleValue { Id = _customerServiceId, Title = LocalizationService.GetValue("AboutPage_Customer_Service"), Icon = "mail.png" },
                new TitleValue { Id = _tecnicalSupportId, Title = LocalizationService.GetValue("AboutPage_Technical_Support"), Icon = "mail.png" },
                new TitleValue { Id = _termsId, Title = LocalizationService.GetValue("AboutPage_Terms_Service"), Icon = "term.png" },
                new TitleValue { Id = _privacyId, Title = LocalizationService.GetValue("AboutPage_Privacy_Policy"), Icon = "policy.png" },
                new TitleValue { Id = _toolsHelpId, Title = LocalizationService.GetValue("AboutPage_Tools_Help"), Icon = "help.png" },
            };

            AppVersion = _appServices.GetDisplayAppVersion();
            AppLogger.InformationLog("Initialise data ended");
        }

        private async Task OnSectionSelected(TitleId section)
        {
            AppLogger.InformationLog("Section selected : " + section.Title);
            // An Id that matches no case does nothing apart from the log line above.
            switch (section.Id)
            {
                case _moreInfoId: // Cordless Tool 
                    await LaunchBrowser("https://powertools.vendor.example/en-in/cordless-precision-fastening-systems").ConfigureAwait(false);
                    AppLogger.InformationLog("Opened the more info url on browser");
                    break;
                case _customerServiceId: // Support e-mail
                    // Passes two empty strings and a one-recipient array. Unlike the browser
                    // cases, no log line follows.
                    await _appServices.LaunchEmail(string.Empty, string.Empty, new[] { "techsupport@vendor.example" }).ConfigureAwait(false);
                    break;
                case _tecnicalSupportId: // Technical Support Tools
                    await NavigationService.NavigateAsync("TechnicalSupportPage").ConfigureAwait(false);
                    break;
                case _termsId: // Terms of Service Tools
                    await LaunchBrowser("https://www.vendor.example/en-in/terms").ConfigureAwait(false);
                    AppLogger.InformationLog("Opened the terms url on browser");
                    break;
                case _privacyId: // Privacy Policy Tools
                    await LaunchBrowser("https://www.vendor.example/en-in/terms").ConfigureAwait(false);
                    AppLogger.InformationLog("Opened the privacy policy url on browser");
                    break;
                case _toolsHelpId: // Help Tools
                    await LaunchBrowser("https://toolhelp.vendor.example/hc/en-usa").ConfigureAwait(false);
                    AppLogger.InformationLog("Opened the tools help url on browser");
                    break;
            }
        }

        /// <summary>
        /// ConfigureAwait(false) here and in the callers lets continuations run off the captured
        /// context.
        /// </summary>
        private async Task LaunchBrowser(string url) => await _appServices.LaunchBrowser(url).ConfigureAwait(false);
        #endregion
    }
}
