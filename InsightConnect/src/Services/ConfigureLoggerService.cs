using InsightConnect.Common.Constants;
using InsightConnect.Common.Logger;

namespace InsightConnect.Services;

/// <summary>
/// Sets up the app log before the service container exists.
/// </summary>
public static class ConfigureLoggerService
{
    /// <summary>
    /// Writes to &lt;app data&gt;/InsightConnectLog; each new file starts with the app, system and
    /// device header. Logging is on unless the user switched it off on the app logger page.
    /// </summary>
    public static void ConfigureLogger()
    {
        var logHeader = $"App version : {AppInfo.VersionString} ({AppInfo.BuildString}) | OS : {DeviceInfo.Platform} {DeviceInfo.VersionString} | Device : {DeviceInfo.Manufacturer} {DeviceInfo.Model}";
        AppLogger.Current.InitialiseLogger(logHeader, AppServices.GetPlatformType().ToString(), FileSystem.AppDataDirectory);
        AppLogger.Current.SetAppLogIsEnabled(Preferences.Get(PreferenceKeys.IsLogEnabled, true));
    }
}
