/*
 * Registers the app's pages, view models, platform services, communicators, data stores and logger
 * with the MAUI dependency-injection container through extension methods on MauiAppBuilder. Each
 * method adds to builder.Services and returns the same builder, so the calls can be chained at
 * startup. Most services are built by factory lambdas that resolve their dependencies from the
 * container only when first requested. The order in which these methods run therefore does not
 * matter, as long as all of them run before the app is built. Singletons are shared for the app's
 * lifetime, and transients are created anew on every resolve.
 */
using CommunityToolkit.Maui.Alerts;
using InsightConnect.Common.Logger;
using InsightConnect.Communications.Communicators;
using InsightConnect.DataServices.Database;
using InsightConnect.DataServices.Database.DataStore;
using InsightConnect.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.Database;
using InsightConnect.Interfaces.DataServices.Database.DataStore;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Pages.Utilities;
using InsightConnect.Services;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.About;
using InsightConnect.ViewModels.Accessory;
using InsightConnect.ViewModels.AppSetting;
using InsightConnect.ViewModels.Assembly;
using InsightConnect.ViewModels.Bluetooth;
using InsightConnect.ViewModels.Clone;
using InsightConnect.ViewModels.ClutchTool;
using InsightConnect.ViewModels.PSet;
using InsightConnect.ViewModels.Revolution;
using InsightConnect.ViewModels.Revolution.TorqueEstimator;
using InsightConnect.ViewModels.Revolution.ToolSetup;
using InsightConnect.ViewModels.Revolution.VirtualMode;
using InsightConnect.ViewModels.ToolInfo;
using InsightConnect.ViewModels.ToolLog;
using InsightConnect.ViewModels.ToolSetup;
using InsightConnect.ViewModels.Utilities;
using InsightConnect.ViewModels.Utilities.Calibration;
using InsightConnect.ViewModels.Utilities.Firmware;
using InsightConnect.ViewModels.Utilities.PmAlarm;
using InsightConnect.ViewModels.VirtualMode;

namespace InsightConnect
{
    public static class ConfigureExtensions
    {
        /// <summary>
        /// Only ResultPage is registered here, as a singleton, so every resolve returns the same
        /// page instance and whatever it shows stays between navigations.
        /// </summary>
        public static MauiAppBuilder ConfigurePages(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<ResultPage>();
            return builder;
        }

        /// <summary>
        /// Singleton view models (AppShellViewModel, DashboardPageViewModel, ResultPageViewModel,
        /// AboutPageViewModel) keep their state for the whole session and are shared by every
        /// consumer. Each transient one is constructed fresh whenever a page asks for it and starts
        /// from its initial state.
        /// </summary>
        public static MauiAppBuilder ConfigureViewModels(this MauiAppBuilder builder)
        {
             builder.Services.AddSingleton<AppShellViewModel>();
             builder.Services.AddSingleton<DashboardPageViewModel>();
             builder.Services.AddTransient<BluetoothToolPageViewModel>();
             builder.Services.AddTransient<BluetoothSettingPageViewModel>();
             builder.Services.AddTransient<PasscodeSetupPageViewModel>();
             builder.Services.AddTransient<PSetLandingPageViewModel>();
             builder.Services.AddTransient<CommonSettingPageViewModel>();
             builder.Services.AddTransient<ReverseParameterPageViewModel>();
             builder.Services.AddTransient<StepPageViewModel>();
             builder.Services.AddTransient<BasicStepPageViewModel>();
             builder.Services.AddTransient<SavePsetPageViewModel>();
             builder.Services.AddTransient<LoadPsetPageViewModel>();
             builder.Services.AddTransient<ModifyStepPageViewModel>();
             builder.Services.AddTransient<ToolInfoPageViewModel>();
             // ResultPageViewModel is a singleton like ResultPage in ConfigurePages, so the page
             // and its view model both live for the app's lifetime.
             builder.Services.AddSingleton<ResultPageViewModel>();
             builder.Services.AddTransient<MorePsetPageViewModel>();
             builder.Services.AddTransient<CloneLandingPageViewModel>();
             builder.Services.AddTransient<BackupPageViewModel>();
             builder.Services.AddTransient<RestorePageViewModel>();
             builder.Services.AddTransient<UtilitiesLandingPageViewModel>();
             builder.Services.AddTransient<ToolUsagePageViewModel>();
             builder.Services.AddTransient<ErrorCodePageViewModel>();
             builder.Services.AddTransient<ToolSetupLandingPageViewModel>();
             builder.Services.AddTransient<GeneralSetupPageViewModel>();
             builder.Services.AddTransient<InterfaceSetupPageViewModel>();
             builder.Services.AddTransient<EorSetupPageViewModel>();
             builder.Services.AddTransient<WirelessSetupPageViewModel>();
             builder.Services.AddTransient<ToolLogLandingPageViewModel>();
             builder.Services.AddTransient<RetrieveCycleLogPageViewModel>();
             builder.Services.AddTransient<AppSettingPageViewModel>();
             builder.Services.AddSingleton<AboutPageViewModel>();
             builder.Services.AddTransient<FirmwarePageViewModel>();
             builder.Services.AddTransient<ToolConfiguratorPageViewModel>();
             builder.Services.AddTransient<WifiSetupPageViewModel>();
             builder.Services.AddTransient<CalibrationPageViewModel>();
             builder.Services.AddTransient<StatisticPageViewModel>();
             builder.Services.AddTransient<PmAlarmPageViewModel>();
             builder.Services.AddTransient<PmAlarmDetailPageViewModel>();
             builder.Services.AddTransient<AppLoggerPageViewModel>();
             builder.Services.AddTransient<AvailableWifiPageViewModel>();
             builder.Services.AddTransient<ToolLicensePageViewModel>();
             builder.Services.AddTransient<TraceSettingPageViewModel>();
             builder.Services.AddTransient<WifiChannelPageViewModel>();
             builder.Services.AddTransient<CycleLogPageViewModel>();
             builder.Services.AddTransient<ToolLogPageViewModel>();

            //RTS Pages
            builder.Services.AddTransient<RtsPsetPageViewModel>();
            builder.Services.AddTransient<RtsGeneralSetupPageViewModel>();
            builder.Services.AddTransient<RtsInterfaceSetupPageViewModel>();
            builder.Services.AddTransient<RtsVirtualModePageViewModel>();
            builder.Services.AddTransient<RtsVirtualPsetPageViewModel>();
            builder.Services.AddTransient<EstimatorPsetPageViewModel>();
            builder.Services.AddTransient<TorqueEstimatorPageViewModel>();

            builder.Services.AddTransient<WifiCertificatePageViewModel>();

            builder.Services.AddTransient<AssemblyPageViewModel>();
            builder.Services.AddTransient<ServicePageViewModel>();
            
            //clutch tool
            builder.Services.AddTransient<ClutchPsetPageViewModel>();
            builder.Services.AddTransient<ClutchToolSetupPageViewModel>();
            
            builder.Services.AddTransient<NetworkSettingPageViewModel>();
            
            return builder;
        }

        /// <summary>
        /// Each platform service here is a singleton built by a factory. Most take
        /// IMainThreadService, which is resolved from the same container, so they all share one
        /// main-thread service instance.
        /// </summary>
        public static MauiAppBuilder ConfigureServices(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IMainThreadService>(sp => new MainThreadService());
            builder.Services.AddSingleton<IAlertService>(sp => new AlertService(sp.GetService<IMainThreadService>()));
            builder.Services.AddSingleton<INavigationService>(sp => new NavigationService(sp.GetService<IMainThreadService>()));
            builder.Services.AddSingleton<IPermissionService>(sp => new PermissionService(sp.GetService<IMainThreadService>()));
            builder.Services.AddSingleton<IAppServices>(sp => new AppServices(sp.GetService<IMainThreadService>()));
            builder.Services.AddSingleton<IPreferenceService>(sp => new PreferenceService());
            builder.Services.AddSingleton<IFileService>(sp => new FileService(sp.GetService<IMainThreadService>()));
            // FileCreatorService depends on two singletons registered above. Resolving it first
            // forces IFileService and IAppServices, and through them IMainThreadService, to be
            // created.
            builder.Services.AddSingleton<IFileCreatorService>(sp => new FileCreatorService(sp.GetService<IFileService>(), sp.GetService<IAppServices>()));
            builder.Services.AddSingleton<ILocalizationService>(sp => new LocalizationService());

            return builder;
        }

        public static MauiAppBuilder ConfigureCommunications(this MauiAppBuilder builder)
        {
            // The factory runs once, and the container keeps whatever WifiCommunicator.Instance
            // returned at that moment as the IWifiCommunicator singleton.
            builder.Services.AddSingleton<IWifiCommunicator>(sp => WifiCommunicator.Instance);
            // Communicator needs IAppLogger, registered in ConfigureCommon, and
            // ILocalizationService, registered in ConfigureServices. GetService yields null for an
            // unregistered type, so both of those methods must also be called before the app is
            // built.
            builder.Services.AddSingleton<ICommunicator>(sp => new Communicator(sp.GetService<IAppLogger>(), sp.GetService<ILocalizationService>()));

            return builder;
        }

        public static MauiAppBuilder ConfigureDataServices(this MauiAppBuilder builder)
        {
            // DatabaseManager is a singleton over the file and app services, so every data store
            // below works through one shared manager.
            builder.Services.AddSingleton<IDatabaseManager>(sp => new DatabaseManager(sp.GetService<IFileService>(), sp.GetService<IAppServices>()));
            // Data stores are transient: each resolve gets a new store object, but every one wraps
            // the same singleton IDatabaseManager.
            builder.Services.AddTransient<IBluetoothToolDataStore>(sp => new BluetoothToolDataStore(sp.GetService<IDatabaseManager>()));
            builder.Services.AddTransient<IErrorCodeDataStore>(sp => new ErrorCodeDataStore(sp.GetService<IDatabaseManager>()));
            // One AppToolState object is shared by all consumers for the app's lifetime.
            builder.Services.AddSingleton<IAppToolState>(sp => new AppToolState());
            return builder;
        }

        public static MauiAppBuilder ConfigureCommon(this MauiAppBuilder builder)
        {
            // The logger comes from the static AppLogger.Current. It is read on first resolve and
            // then returned by the container for every later request.
            builder.Services.AddSingleton<IAppLogger>(sp => AppLogger.Current);
            return builder;
        }
    }
}
