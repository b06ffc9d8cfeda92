using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.Services;

namespace InsightConnect.Services;

/// <summary>
/// App version, platform, browser, e-mail and system-settings helpers on MAUI Essentials; the
/// launches run on the UI thread. Settings pages open through Windows "ms-settings:" URIs.
/// </summary>
internal class AppServices : IAppServices
{
    private readonly IMainThreadService _mainThreadService;

    public AppServices(IMainThreadService mainThreadService)
    {
        _mainThreadService = mainThreadService;
    }

    public PlatformType PlatformType => GetPlatformType();

    /// <summary>
    /// An unknown platform counts as Windows, the platform the app is written for.
    /// </summary>
    internal static PlatformType GetPlatformType()
    {
        var platform = DeviceInfo.Platform;
        if (platform == DevicePlatform.Android) return PlatformType.Android;
        if (platform == DevicePlatform.iOS) return PlatformType.iOS;
        if (platform == DevicePlatform.MacCatalyst) return PlatformType.MacCatalyst;
        return PlatformType.Windows;
    }

    /// <summary>
    /// For example "Version 2.1.0 (215)".
    /// </summary>
    public string GetDisplayAppVersion() => $"Version {AppInfo.VersionString} ({AppInfo.BuildString})";

    public Task LaunchBrowser(string url)
        => _mainThreadService.InvokeOnMainThreadAsync(() => Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred));

    public Task LaunchEmail(string subject, string body, string[] recipients)
        => _mainThreadService.InvokeOnMainThreadAsync(async () =>
        {
            // Without a mail client the compose request throws; the mail address is then opened
            // as a mailto link instead.
            if (Email.Default.IsComposeSupported)
            {
                await Email.Default.ComposeAsync(new EmailMessage(subject, body, recipients));
            }
            else
            {
                await Launcher.Default.OpenAsync($"mailto:{string.Join(',', recipients)}");
            }
        });

    public void LaunchAppSettings() => _mainThreadService.InvokeOnMainThread(() => AppInfo.Current.ShowSettingsUI());

    public void OpenBluetoothSettings()
        => OpenSettings("ms-settings:bluetooth").Await(ex => AppLogger.Current.ErrorLog($"Bluetooth settings not opened : {ex.Message}"));

    /// <summary>
    /// An app cannot switch the radio on itself, so the user is taken to the Bluetooth settings.
    /// </summary>
    public void TurnOnBluetooth() => OpenBluetoothSettings();

    public Task OpenLocationSettings() => OpenSettings("ms-settings:privacy-location");

    /// <summary>
    /// Opens the Wi-Fi settings for the user to switch it on, then reports whether it is on.
    /// </summary>
    public async Task<bool> TurnOnWiFi()
    {
        await OpenSettings("ms-settings:network-wifi").ConfigureAwait(false);
        return await IsWiFiEnabled().ConfigureAwait(false);
    }

    /// <summary>
    /// Wi-Fi counts as on when it is one of the active connection profiles.
    /// </summary>
    public Task<bool> IsWiFiEnabled()
        => Task.FromResult(Connectivity.Current.ConnectionProfiles.Contains(ConnectionProfile.WiFi));

    public bool IsAndroidBuildVersionGreaterThan31() => OperatingSystem.IsAndroidVersionAtLeast(32);

    private Task OpenSettings(string uri)
        => _mainThreadService.InvokeOnMainThreadAsync(() => Launcher.Default.OpenAsync(uri));
}
