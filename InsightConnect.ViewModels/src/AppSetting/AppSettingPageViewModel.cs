/*
 * Backs an app settings page with a language choice, a virtual-mode switch with a tool-family
 * pick, and a flag for showing a default popup. Each time the page is navigated to, InitialiseData
 * loads stored preferences and the shared tool state into the bound properties while a guard flag
 * is down, so the change handlers and commands ignore those assignments. After that, user changes
 * flow outward. Language goes to the localization service and preferences, and the popup flag goes
 * to preferences. Virtual-mode and tool-type changes go into the shared tool state.
 */
using InsightConnect.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using System.Collections.ObjectModel;
using InsightConnect.Models.UiModels;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using System.Globalization;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.DataServices.Helpers;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Common.Enums;

namespace InsightConnect.ViewModels.AppSetting
{
    public partial class AppSettingPageViewModel : BasePageViewModel
    {
        private readonly IPreferenceService _preferenceService;
        private readonly IAppToolState _appToolState;

        /// <summary>
        /// Stays false until InitialiseData finishes. Every command and change handler returns
        /// early while it is false, so loading values neither writes them back nor resets tool
        /// state.
        /// </summary>
        private bool _isInitialised;

        #region Observable properties

        [ObservableProperty] 
        private ObservableCollection<TitleValue> _languages;

        [ObservableProperty] 
        private TitleValue _selectedLanguage;

        [ObservableProperty] 
        private bool _isVirtualModeEnabled;

        [ObservableProperty] 
        private bool _canShowDefaultPopup;

        [ObservableProperty] 
        private ObservableCollection<TitleValue> _toolTypes;

        [ObservableProperty] 
        private TitleValue _selectedToolType;

        [ObservableProperty] 
        private bool _isDefaultPopupSwitchEnabled;

        #endregion

        #region Constructor

        public AppSettingPageViewModel(INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IPreferenceService preferenceService,
            IAppToolState appToolState)
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _preferenceService = preferenceService;
            _appToolState = appToolState;

            // Each Value is a culture name passed to CultureInfo and stored under
            // "SelectedLanguage". InitialiseData looks the stored code up with First, so a stored
            // code missing from this list throws.
            Languages = new ObservableCollection<TitleValue>
            {
                new TitleValue{Id = 1, Title ="English", Value= "en"},
                new TitleValue{Id = 2, Title ="Français", Value= "fr"},
                new TitleValue{Id = 3, Title ="Español", Value= "es"},
                new TitleValue{Id = 4, Title ="Deutsch", Value= "de"},
                new TitleValue{Id = 5, Title ="繁體中文", Value= "zh-Hant"},
                new TitleValue{Id = 6, Title ="简体中文", Value= "zh-Hans"},
                new TitleValue{Id = 7, Title ="日本", Value= "ja"},
                new TitleValue{Id = 8, Title ="Italiana", Value= "it"},
                new TitleValue{Id = 9, Title ="čeština", Value= "cs"},
                new TitleValue{Id = 10, Title ="Português", Value= "pt"},
                new TitleValue{Id = 11, Title ="Polski", Value= "pl"},
                new TitleValue{Id = 12, Title ="Русский", Value= "ru"},
                new TitleValue{Id = 13, Title ="한국인", Value= "ko"}
            };

            // Ids stand for ToolFamily values. ToolTypeSelected casts Id to ToolFamily, and
            // InitialiseData matches Id against (int)_appToolState.ToolFamily. Titles are
            // localized once, at construction.
            ToolTypes = new ObservableCollection<TitleValue>
            {
                new TitleValue{Id = 0, Title = LocalizationService.GetValue("Common_Tool_QX")},
                new TitleValue{Id = 1, Title = LocalizationService.GetValue("Common_Tool_RTS")}
            };
        }
        #endregion

        #region Commands

        [RelayCommand]
        private void LanguageSelected(TitleValue section)
        {
            if (!_isInitialised) return;

            AppLogger.InformationLog("Language selected : " + section.Title);
            // The culture is applied before the value is persisted. If CultureInfo rejects the
            // name, it throws and nothing is stored.
            LocalizationService.CurrentCulture = new CultureInfo(section.Value);
            _preferenceService.Set("SelectedLanguage", section.Value);
        }

        [RelayCommand]
        private void ToolTypeSelected(TitleValue section)
        {
            if (!_isInitialised || section is null)
            {
                return;
            }

            // An Id with no matching case falls through and leaves the tool state unchanged.
            switch ((ToolFamily)section.Id)
            {
                case ToolFamily.QX:
                    AppLogger.InformationLog("ToolFamily selected : QX");
                    // The QX path loads the default virtual-mode object and status plus the
                    // factory calibration, pole count and factory A data into the shared state,
                    // then records the family.
                    var virtualMode = VirtualModeHelper.GetDefaultVirtualMode(LocalizationService);
                    var virtualModeFactories = VirtualModeHelper.GetVirtualModeFactories();
                    _appToolState.SetVirtualMode(virtualMode.VirtualMode);
                    _appToolState.SetToolStatus(virtualMode.CurrentStatus);

                    _appToolState.SetFactoryCalibration(virtualModeFactories.FactoryCalibration);
                    _appToolState.SetNumberofPoles(virtualModeFactories.FactoryB.NumberofPoles);
                    _appToolState.SetFactoryA(virtualModeFactories.FactoryA);
                    _appToolState.SetToolFamily(ToolFamily.QX);
                    break;
                case ToolFamily.Revolution:
                    AppLogger.InformationLog("ToolFamily selected : Revolution");
                    // The Revolution path stores the default mode object and its tool information
                    // only, with no factory data.
                    var rtsVirtualMode = VirtualModeHelper.GetDefaultRtsVirtualMode();
                    _appToolState.SetVirtualMode(rtsVirtualMode);
                    _appToolState.SetToolInformation(rtsVirtualMode.ToolInformation);
                    _appToolState.SetToolFamily(ToolFamily.Revolution);
                    break;
            }
        }
        #endregion

        #region Private methods
        private void InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");
            _isInitialised = false;
            // Falls back to "en" when no language has been stored.
            var selectedLanguageCode = _preferenceService.Get("SelectedLanguage", "en");
            SelectedLanguage = Languages.First(l => l.Value == selectedLanguageCode);
            IsVirtualModeEnabled = _appToolState.IsVirtualModeEnabled;
            CanShowDefaultPopup = _preferenceService.Get("CanShowDefaultPopup", true);
            // The popup switch is editable when no tool is connected, or when the current family
            // is QX. For example, a connected Revolution tool disables it.
            IsDefaultPopupSwitchEnabled = !IsToolConnected || _appToolState.ToolFamily == ToolFamily.QX;

            if(IsVirtualModeEnabled)
            {
                // The tool type is restored only in virtual mode. FirstOrDefault yields null if
                // the family has no entry. Outside virtual mode, SelectedToolType keeps whatever
                // value it already had.
                SelectedToolType = ToolTypes.FirstOrDefault(t => t.Id == (int)_appToolState.ToolFamily);
            }
            // The guard is raised only after every assignment above, so none of them triggers
            // persistence or tool-state changes.
            _isInitialised = true;
            AppLogger.InformationLog("Initialise data ended");
        }
        #endregion

        #region Override methods
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            InitialiseData();
        }
        #endregion

        #region ObservableProperty methods

        partial void OnIsVirtualModeEnabledChanged(bool value)
        {
            if (!_isInitialised) return;

            AppLogger.InformationLog($"Is virtual mode enabled : {value}");
            _appToolState.SetVirtualModeStatus(value);

            // Enabling selects the first tool type in the list. Disabling clears the selection and
            // uninitializes the shared state after the status has been set to false.
            if (value)
            {
                SelectedToolType = ToolTypes.First();
            }
            else
            {
                SelectedToolType = null;
                _appToolState.UnInitializeState();
            }
        }

        partial void OnCanShowDefaultPopupChanged(bool value)
        {
            if (!_isInitialised) return;
            AppLogger.InformationLog($"Can show default passcode popup : {value}");
            // Saved under the same key InitialiseData reads, where the default is true.
            _preferenceService.Set("CanShowDefaultPopup", value);
        }
        #endregion
    }
}
