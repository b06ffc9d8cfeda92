/*
 * Runs the app shell's menu: the tool title, the app version, whether the menu is shown, and the
 * list of menu sections. Sections arrive as AppSectionMessage through the weak-reference
 * messenger. Each message replaces the section list and rebuilds the title from a model number
 * read from the message parameter, using the current tool family. Connection changes come from the
 * communicator's ToolStateChanged event, which sets IsToolConnected but does not refresh the
 * title, so the title shows the connection state as of the last message. Picking a section
 * navigates to its route.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;


namespace InsightConnect.ViewModels
{
    /// <summary>
    /// AppShell ViewModel.
    /// </summary>
    public partial class AppShellViewModel : BasePageViewModel
    {
        /// <summary>
        /// ToolFamily on this state decides which parameter type GetModelNumber reads, and the
        /// state is uninitialised on disconnect.
        /// </summary>
        private readonly IAppToolState _appToolState;

        private readonly IAppServices _appServices;

        /// <summary>
        /// Set by NavigateAppSection each time a section is picked: true on Windows, false on other
        /// platforms.
        /// </summary>
        [ObservableProperty]
        private bool _isMenuPresented;

        [ObservableProperty]
        private string _toolTitle;

        [ObservableProperty]
        private string _appVersion;

        [ObservableProperty]
        private ObservableRangeCollection<AppSection> _appSections;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppShellViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Navigation Service</param>
        /// <param name="communicator">The Communicator.</param>
        /// <param name="alertService">Instance of alert service.</param>
        /// <param name="appLogger">Logger</param>
        /// <param name="localizationService">Localization Service</param>
        /// <param name="appToolState">App Tool State.</param>
        /// <param name="appServices">The App Services.</param>
        public AppShellViewModel(
            INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IAppToolState appToolState,
            IAppServices appServices) : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            _appServices = appServices;
            // Updates IsToolConnected, which SetToolTitle reads when the next section message
            // arrives.
            Communicator.ToolStateChanged += OnToolStateChanged;
            // Created before the messenger registration, so OnAppSectionsReceived always has a
            // collection to fill.
            AppSections = new ObservableRangeCollection<AppSection>();
            AppVersion = _appServices.GetDisplayAppVersion();
            // The messenger holds the recipient weakly, so this registration alone does not keep
            // the view model alive.
            WeakReferenceMessenger.Default.Register<AppSectionMessage>(this, (sender, e) =>
            {
                OnAppSectionsReceived(e);
            });
        }

        [RelayCommand]
        private async Task NavigateAppSection(AppSection appSection)
        {
            // Menu visibility is set before the navigation is awaited.
            IsMenuPresented = _appServices.PlatformType == PlatformType.Windows;
            await NavigationService
                .NavigateAsync(appSection.TargetTypeRoute, true, appSection.IsRootNavigator)
                .ConfigureAwait(false);
        }

        private void OnToolStateChanged(object sender, bool isConnected)
        {
            IsToolConnected = isConnected;

            // Only a disconnect clears the shared tool state. A connect changes nothing here
            // except IsToolConnected.
            if (!isConnected)
            {
                AppLogger.InformationLog("Uninitialising app tool state");

                _appToolState.UnInitializeState();
            }
        }

        private void SetToolTitle(bool isConnected, string modelNumber)
        {
            // When disconnected, the model number is ignored and the localized "not connected"
            // text is shown. When connected with model number "X", the title is "X".
            ToolTitle = isConnected is true
                ? modelNumber
                : LocalizationService.GetValue("Menu_Tool_Not_Connected");
        }

        private void SetAppSectionSource(IEnumerable<AppSection> appSections)
        {
            this.ClearAndAddObservableRangeCollection(AppSections, appSections);
        }

        private void OnAppSectionsReceived(AppSectionMessage appSectionMessage)
        {
            AppLogger.InformationLog("Updating the menu sections started");

            var parameter = appSectionMessage.Parameter;
            // A null parameter gives an empty model number, so a connected tool then gets an empty
            // title.
            string modelNumber = parameter is not null ? GetModelNumber(parameter) : string.Empty;

            SetAppSectionSource(appSectionMessage.AppSections);
            // Reads IsToolConnected as last set by OnToolStateChanged, not the connection state at
            // the time the message was sent.
            SetToolTitle(IsToolConnected, modelNumber);

            AppLogger.InformationLog("Updating the menu sections completed");
        }

        private string GetModelNumber(object parameter)
        {
            string modelNumber = string.Empty;

            // A family not listed here matches no case and returns the empty string.
            switch (_appToolState.ToolFamily)
            {
                case ToolFamily.QX:
                case ToolFamily.Accessory:
                    // QX and Accessory share one parameter type. If the parameter is not of the type the
                    // current family expects, the cast yields null and reading ModelNumber throws.
                    modelNumber = (parameter as FactoryA).ModelNumber;
                    break;
                case ToolFamily.Revolution:
                    modelNumber = (parameter as ToolInformation).ModelNumber;
                    break;
                case ToolFamily.ClutchTool:
                    modelNumber = (parameter as ClutchToolInformation).ModelNumber;
                    break;
            }

            return modelNumber;
        }
    }
}
