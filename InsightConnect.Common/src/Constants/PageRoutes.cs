/*
 * Holds one compile-time string constant per page so that every place using a page route refers to
 * one shared value instead of retyping a literal. Each value comes from nameof on its own
 * constant, so the string always equals the identifier; for example, DashboardPage holds
 * "DashboardPage". The class has no state and no call order; it only supplies names.
 */
namespace InsightConnect.Common.Constants;

/// <summary>
/// Contains constant values representing the names of various pages registered in Shell.
/// </summary>
public static class PageRoutes
{
    /// <summary>
    /// The value comes from nameof, so renaming this constant also renames the route string, and
    /// any place that stored or compared the old text as a literal would stop matching. Because it
    /// is const, the string is copied into each assembly that uses it at compile time, so those
    /// assemblies must be rebuilt after a change.
    /// </summary>
    public const string DashboardPage = nameof(DashboardPage);
    public const string BluetoothToolPage = nameof(BluetoothToolPage);
    public const string ActivePsetPage = nameof(ActivePsetPage);
    /// <summary>
    /// Spelled PSetLandingPage with a capital S, unlike ActivePsetPage and MorePsetPage. The route
    /// text follows that spelling exactly, so callers should use the constant rather than retype
    /// the name.
    /// </summary>
    public const string PSetLandingPage = nameof(PSetLandingPage);
    public const string MorePsetPage = nameof(MorePsetPage);
    public const string ClonePage = nameof(ClonePage);
    public const string ToolLogLandingPage = nameof(ToolLogLandingPage);
    public const string UtilitiesPage = nameof(UtilitiesPage);
    public const string ToolSetupPage = nameof(ToolSetupPage);
    public const string AppSettingPage = nameof(AppSettingPage);
    public const string AboutPage = nameof(AboutPage);
    public const string BluetoothSettingPage = nameof(BluetoothSettingPage);
    public const string ErrorCodePage = nameof(ErrorCodePage);
    public const string ToolInfoPage = nameof(ToolInfoPage);
    public const string ResultPage = nameof(ResultPage);
    public const string PasscodeSetupPage = nameof(PasscodeSetupPage);
    public const string CommonSettingPage = nameof(CommonSettingPage);
    public const string ReverseParameterPage = nameof(ReverseParameterPage);
    public const string StepPage = nameof(StepPage);
    public const string BasicStepPage = nameof(BasicStepPage);
    public const string SavePsetPage = nameof(SavePsetPage);
    public const string LoadPsetPage = nameof(LoadPsetPage);
    public const string ModifyStepPage = nameof(ModifyStepPage);
    public const string BackupPage = nameof(BackupPage);
    public const string RestorePage = nameof(RestorePage);
    public const string ToolUsagePage = nameof(ToolUsagePage);
    public const string GeneralSetupPage = nameof(GeneralSetupPage);
    public const string InterfaceSetupPage = nameof(InterfaceSetupPage);
    public const string EorSetupPage = nameof(EorSetupPage);
    public const string WirelessSetupPage = nameof(WirelessSetupPage);
    public const string RetrieveCycleLogPage = nameof(RetrieveCycleLogPage);
    public const string FirmwarePage = nameof(FirmwarePage);
    public const string ToolConfiguratorPage = nameof(ToolConfiguratorPage);
    public const string WifiSetupPage = nameof(WifiSetupPage);
    public const string CalibrationPage = nameof(CalibrationPage);
    public const string StatisticPage = nameof(StatisticPage);
    public const string TechnicalSupportPage = nameof(TechnicalSupportPage);
    public const string PmAlarmPage = nameof(PmAlarmPage);
    public const string PmAlarmDetailPage = nameof(PmAlarmDetailPage);
    public const string AppLoggerPage = nameof(AppLoggerPage);
    public const string ToolLicensePage = nameof(ToolLicensePage);
    public const string AvailableWifiPage = nameof(AvailableWifiPage);
    public const string TraceSettingPage = nameof(TraceSettingPage);
    public const string WifiChannelPage = nameof(WifiChannelPage);
    public const string CycleLogPage = nameof(CycleLogPage);
    public const string ToolLogPage = nameof(ToolLogPage);
    /// <summary>
    /// RtsPsetPage through RtsVirtualPsetPage are routes separate from PSetLandingPage,
    /// GeneralSetupPage and InterfaceSetupPage above. Every identifier in the class is unique, so
    /// every route string is unique too.
    /// </summary>
    public const string RtsPsetPage = nameof(RtsPsetPage);
    public const string RtsGeneralSetupPage = nameof(RtsGeneralSetupPage);
    public const string RtsInterfaceSetupPage = nameof(RtsInterfaceSetupPage);
    public const string RtsVirtualModePage = nameof(RtsVirtualModePage);
    public const string RtsVirtualPsetPage = nameof(RtsVirtualPsetPage);
    public const string EstimatorPsetPage = nameof(EstimatorPsetPage);
    public const string TorqueEstimatorPage = nameof(TorqueEstimatorPage);
    public const string WifiCertificatePage = nameof(WifiCertificatePage);
    public const string AssemblyPage = nameof(AssemblyPage);
    public const string ServicePage = nameof(ServicePage);
    public const string ClutchPsetPage = nameof(ClutchPsetPage);
    public const string ClutchToolSetupPage = nameof(ClutchToolSetupPage);
    public const string NetworkSettingPage = nameof(NetworkSettingPage);
}
