using InsightConnect.Common.Enums;

namespace InsightConnect.Interfaces.Services;

/// <summary>
/// Platform facts and the system apps and settings pages the app opens.
/// </summary>
public interface IAppServices
{
    PlatformType PlatformType { get; }

    string GetDisplayAppVersion();

    Task LaunchBrowser(string url);

    Task LaunchEmail(string subject, string body, string[] recipients);

    void LaunchAppSettings();

    void OpenBluetoothSettings();

    void TurnOnBluetooth();

    Task OpenLocationSettings();

    Task<bool> TurnOnWiFi();

    Task<bool> IsWiFiEnabled();

    bool IsAndroidBuildVersionGreaterThan31();
}
