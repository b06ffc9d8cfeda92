/*
 * Sets up the app's Shell: it takes its view model and two services from the service provider and
 * registers route names for page types so pages can be opened by name. It also replaces the
 * hardware back button behaviour. Pushed pages are popped normally. At the root of the stack, the
 * dashboard asks the user to confirm before quitting. Any other root page may handle back itself,
 * and otherwise the app returns to the dashboard.
 */
using CommunityToolkit.Maui.Core.Views;
using CommunityToolkit.Maui.Extensions;
using InsightConnect.Common.Extensions;
using InsightConnect.Interfaces.Services;
using InsightConnect.Pages.AppSetting;
using InsightConnect.Pages.Bluetooth;
using InsightConnect.Pages.ToolSetup;
using InsightConnect.Pages.Utilities;
using InsightConnect.Services;
using InsightConnect.ViewModels;

namespace InsightConnect;

public partial class AppShell : Shell
{
    /// <summary>
    /// Used to return to the dashboard when back is pressed at the root of a non-dashboard page.
    /// </summary>
    readonly INavigationService _navigationService;
    /// <summary>
    /// Used to show the exit confirmation when back is pressed on the dashboard.
    /// </summary>
    readonly IAlertService _alertService;
    public AppShell()
    {
        InitializeComponent();
        BindingContext = ServicesProvider.GetService<AppShellViewModel>();
        // Routes are registered in the constructor so they exist before any navigation by name
        // happens.
        RegisterPageRoutes();

        // These fields are read by OnBackButtonPressed, so they must be set here rather than
        // lazily.
        _navigationService = ServicesProvider.GetService<INavigationService>();
        _alertService = ServicesProvider.GetService<IAlertService>();
    }

    /// <summary>
    /// Route names are plain strings, so a name passed to navigation must match one of these
    /// exactly. Page types are given with full namespaces where the using directives do not cover
    /// them.
    /// </summary>
    void RegisterPageRoutes()
    {
        Routing.RegisterRoute("BluetoothToolPage", typeof(BluetoothToolPage));
        Routing.RegisterRoute("BluetoothSettingPage", typeof(BluetoothSettingPage));
        Routing.RegisterRoute("PasscodeSetupPage", typeof(PasscodeSetupPage));
        Routing.RegisterRoute("CommonSettingPage", typeof(Pages.PSet.CommonSettingPage));
        Routing.RegisterRoute("ReverseParameterPage", typeof(Pages.PSet.ReverseParameterPage));
        Routing.RegisterRoute("StepPage", typeof(Pages.PSet.StepPage));
        Routing.RegisterRoute("BasicStepPage", typeof(Pages.PSet.BasicStepPage));
        Routing.RegisterRoute("SavePsetPage", typeof(Pages.PSet.SavePsetPage));
        Routing.RegisterRoute("LoadPsetPage", typeof(Pages.PSet.LoadPsetPage));
        Routing.RegisterRoute("ModifyStepPage", typeof(Pages.PSet.ModifyStepPage));
        Routing.RegisterRoute("ToolInfoPage", typeof(Pages.ToolInfo.ToolInfoPage));
        Routing.RegisterRoute("ResultPage", typeof(ResultPage));
        Routing.RegisterRoute("PSetLandingPage", typeof(Pages.PSet.PSetLandingPage));
        Routing.RegisterRoute("BackupPage", typeof(Pages.Clone.BackupPage));
        Routing.RegisterRoute("RestorePage", typeof(Pages.Clone.RestorePage));
        Routing.RegisterRoute("ToolUsagePage", typeof(Pages.Utilities.ToolUsagePage));
        Routing.RegisterRoute("ErrorCodePage", typeof(ErrorCodePage));
        Routing.RegisterRoute("GeneralSetupPage", typeof(Pages.ToolSetup.GeneralSetupPage));
        Routing.RegisterRoute("InterfaceSetupPage", typeof(Pages.ToolSetup.InterfaceSetupPage));
        Routing.RegisterRoute("EorSetupPage", typeof(Pages.ToolSetup.EorSetupPage));
        Routing.RegisterRoute("WirelessSetupPage", typeof(Pages.ToolSetup.WirelessSetupPage));
        Routing.RegisterRoute("RetrieveCycleLogPage", typeof(Pages.ToolLog.RetrieveCycleLogPage));
        Routing.RegisterRoute("FirmwarePage", typeof(Pages.Utilities.Firmware.FirmwarePage));
        Routing.RegisterRoute("ToolConfiguratorPage", typeof(Pages.VirtualMode.ToolConfiguratorPage));
        Routing.RegisterRoute("WifiSetupPage", typeof(Pages.ToolSetup.WifiSetupPage));
        Routing.RegisterRoute("CalibrationPage", typeof(Pages.Utilities.Calibration.CalibrationPage));
        Routing.RegisterRoute("StatisticPage", typeof(Pages.Utilities.Calibration.StatisticPage));
        Routing.RegisterRoute("TechnicalSupportPage", typeof(Pages.About.TechnicalSupportPage));
        Routing.RegisterRoute("RtsGeneralSetupPage", typeof(Pages.Revolution.ToolSetup.RtsGeneralSetupPage));
        Routing.RegisterRoute("RtsInterfaceSetupPage", typeof(Pages.Revolution.ToolSetup.RtsInterfaceSetupPage));
        Routing.RegisterRoute("RtsVirtualModePage", typeof(Pages.Revolution.VirtualMode.RtsVirtualModePage));
        Routing.RegisterRoute("RtsVirtualPsetPage", typeof(Pages.Revolution.VirtualMode.RtsVirtualPsetPage));
        Routing.RegisterRoute("PmAlarmPage", typeof(Pages.Utilities.PmAlarm.PmAlarmPage));
        Routing.RegisterRoute("PmAlarmDetailPage", typeof(Pages.Utilities.PmAlarm.PmAlarmDetailPage));
        Routing.RegisterRoute("EstimatorPsetPage", typeof(Pages.Revolution.TorqueEstimator.EstimatorPsetPage));
        Routing.RegisterRoute("TorqueEstimatorPage", typeof(Pages.Revolution.TorqueEstimator.TorqueEstimatorPage));
        Routing.RegisterRoute("WifiCertificatePage", typeof(Pages.Utilities.WifiCertificatePage));
        Routing.RegisterRoute("AssemblyPage", typeof(Pages.Assembly.AssemblyPage));
        Routing.RegisterRoute("ServicePage", typeof(Pages.Utilities.ServicePage));
        Routing.RegisterRoute("AppLoggerPage", typeof(AppLoggerPage));
        Routing.RegisterRoute("NetworkSettingPage", typeof(Pages.Accessory.NetworkSettingPage));
        Routing.RegisterRoute("AvailableWifiPage", typeof(AvailableWifiPage));
        Routing.RegisterRoute("ToolLicensePage", typeof(Pages.Utilities.ToolLicensePage));
        Routing.RegisterRoute("TraceSettingPage", typeof(Pages.PSet.TraceSettingPage));
        Routing.RegisterRoute("WifiChannelPage", typeof(Pages.ToolSetup.WifiChannelPage));
        Routing.RegisterRoute("CycleLogPage", typeof(Pages.ToolLog.CycleLogPage));
        Routing.RegisterRoute("ToolLogPage", typeof(Pages.ToolLog.ToolLogPage));
    }

    /// <summary>
    /// Every branch except the first returns true, which marks the back press as consumed so the
    /// platform does not apply its own default.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // A count above one means pages were pushed above the root, so the base behaviour pops the
        // top page.
        if (Current.Navigation.NavigationStack.Count > 1)
        {
            return base.OnBackButtonPressed();
        }

        if (IsOnDashboard())
        {
            // The dialog's answer arrives asynchronously through Await while this method returns
            // true at once. The app therefore stays open until the user answers, and it quits only
            // on Yes.
            _alertService.DisplayAlert(
                Localization.Strings.AppResource.Common_Alert_Title,
                Localization.Strings.AppResource.Common_Alert_AppExit_Message,
                Localization.Strings.AppResource.Common_Yes,
                Localization.Strings.AppResource.Common_No,
                true, false)
                .Await(canExit =>
                {
                    if (canExit)
                    {
                        Application.Current?.Quit();
                    }
                }, ex => { throw ex; }, true);
        }
        else
        {
            // This lets the current page handle back first. The result is null when there is no
            // current page, which is treated the same as not handled.
            var handled = Current.CurrentPage?.SendBackButtonPressed();
            if (handled != null && handled.Value)
            {
                return true;
            }

            // This is only reached when the page did not handle back. It is started without
            // waiting, and an error from navigation is rethrown inside the callback.
            _navigationService.NavigateAsync("DashboardPage", true, true)
                .Await(errorCallback: ex => { throw ex; });
        }
        return true;
    }

    /// <summary>
    /// Matches any location containing "DashboardPage", ignoring case. For example,
    /// "//DashboardPage" gives true and "//dashboardpage/x" also gives true.
    /// </summary>
    private bool IsOnDashboard()
    {
        var routeString = Current.CurrentState?.Location?.OriginalString;
        // With no known location the page counts as not the dashboard, so back goes to the page or
        // to dashboard navigation instead of the exit prompt.
        if (routeString == null) return false;
        return routeString.Contains("DashboardPage", StringComparison.OrdinalIgnoreCase);
    }
}
