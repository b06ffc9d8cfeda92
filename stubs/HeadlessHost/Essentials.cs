// Stands in for the platform implementations of the MAUI Essentials APIs the app calls (Preferences, FileSystem,
// AppInfo, DeviceInfo, MainThread, Launcher, Browser, Share, FilePicker, Email, Connectivity, Permissions), which plain
// net10.0 leaves unimplemented. Install() puts them in through the Essentials classes' internal SetDefault/SetCurrent/
// SetCustomImplementation; Permissions has none, so its platform check is patched (Harmony). VersionTracking needs no stand-in: its own implementation runs on these Preferences and
// AppInfo. Data lives under one folder (see Program).
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Networking;

namespace HeadlessHost;

static class Essentials
{
    public static void Install(string root, UiThread ui, Assembly app)
    {
        Directory.CreateDirectory(root);
        static void Set(Type type, string method, params object[] args)
            => type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, args);

        Set(typeof(MainThread), "SetCustomImplementation", () => ui.IsCurrent, (Action<Action>)(a => ui.Dispatch(a)));
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo(app));
        Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        Set(typeof(Preferences), "SetDefault", new HostPreferences(Path.Combine(root, "preferences.json")));
        Set(typeof(FileSystem), "SetCurrent", new HostFileSystem(root));
        Set(typeof(Launcher), "SetDefault", new HostLauncher());
        Set(typeof(Browser), "SetDefault", new HostLauncher());
        Set(typeof(Email), "SetDefault", new HostLauncher());
        Set(typeof(Share), "SetDefault", new HostLauncher());
        Set(typeof(FilePicker), "SetDefault", new HostFilePicker());
        Set(typeof(Connectivity), "SetCurrent", new HostConnectivity());
        new Harmony(nameof(HeadlessHost)).Patch(typeof(Permissions.BasePlatformPermission).GetMethod(nameof(Permissions.BasePermission.CheckStatusAsync)),
            prefix: new HarmonyMethod(typeof(HostPermissions).GetMethod(nameof(HostPermissions.CheckStatusAsync))));
    }
}

/// <summary>The user has allowed what the app asks for (the location, to scan for Wi-Fi networks).</summary>
static class HostPermissions
{
    public static bool CheckStatusAsync(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }
}

/// <summary>The app as installed: its name and version come from the app assembly.</summary>
sealed class HostAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => app.GetName().Name!;
    public string Name => PackageName;
    public Version Version => app.GetName().Version ?? new Version(1, 0);
    public string VersionString => Version.ToString(3);
    public string BuildString => Version.Revision.ToString();
    public void ShowSettingsUI() => Screen.Say("[settings] the system settings would open here");
    public AppTheme RequestedTheme => AppTheme.Dark;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>A Windows desktop, the platform the app is written for, so its desktop code paths run.</summary>
sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Headless";
    public string Manufacturer => "Headless";
    public string Name => Environment.MachineName;
    public string VersionString => Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>Preferences kept in a JSON file: shared name → key → value.</summary>
sealed class HostPreferences(string path) : IPreferences
{
    readonly Dictionary<string, Dictionary<string, JsonElement>> _stores = File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(path))!
        : [];
    readonly Lock _lock = new();

    Dictionary<string, JsonElement> Store(string? sharedName)
        => _stores.TryGetValue(sharedName ?? "", out var s) ? s : _stores[sharedName ?? ""] = [];

    void Save() => File.WriteAllText(path, JsonSerializer.Serialize(_stores));

    public bool ContainsKey(string key, string? sharedName) { lock (_lock) return Store(sharedName).ContainsKey(key); }
    public void Remove(string key, string? sharedName) { lock (_lock) { Store(sharedName).Remove(key); Save(); } }
    public void Clear(string? sharedName) { lock (_lock) { Store(sharedName).Clear(); Save(); } }

    /// <summary>A null value removes the key, as the platform stores do.</summary>
    public void Set<T>(string key, T value, string? sharedName)
    {
        lock (_lock)
        {
            if (value is null) Store(sharedName).Remove(key);
            else Store(sharedName)[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName)
    {
        lock (_lock)
            return Store(sharedName).TryGetValue(key, out var value) ? value.Deserialize<T>()! : defaultValue;
    }
}

/// <summary>App data and cache folders under the data root; packaged files are read from beside the program.</summary>
sealed class HostFileSystem(string root) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(root, "AppData")).FullName;
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(root, "Cache")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename)
        => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename)
        => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>Files, links, mails and shares the system would hand to another program are shown on the screen.</summary>
sealed class HostLauncher : ILauncher, IBrowser, IEmail, IShare
{
    static Task<bool> Show(string what)
    {
        Screen.Say($"[open] {what}");
        return Task.FromResult(true);
    }

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Show(uri.ToString());
    public Task<bool> OpenAsync(OpenFileRequest request) => Show(request.File.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => Show(uri.ToString());
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Show(uri.ToString());
    public bool IsComposeSupported => true;
    public Task ComposeAsync(EmailMessage message)
        => Show($"mail to {string.Join(", ", message.To ?? [])}: {message.Subject}");
    public Task RequestAsync(ShareTextRequest request) => Show($"share {request.Text ?? request.Uri}");
    public Task RequestAsync(ShareFileRequest request) => Show($"share {request.File.FullPath}");
    public Task RequestAsync(ShareMultipleFilesRequest request)
        => Show($"share {string.Join(", ", request.Files.Select(f => f.FullPath))}");
}

/// <summary>The file dialog: asks for a path at the console; an empty answer cancels.</summary>
sealed class HostFilePicker : IFilePicker
{
    public async Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        var path = await Screen.Ask($"[pick file] {options?.PickerTitle} - type a path (empty = cancel)",
            answer => answer.Length == 0 || File.Exists(answer));
        return path.Length == 0 ? null : new FileResult(Path.GetFullPath(path));
    }

    public async Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null)
        => await PickAsync(options) is { } file ? [file] : [];
}

/// <summary>
/// The simulated machine's network: on Wi-Fi when it has a Wi-Fi adapter, which is when INSIGHT_WIFI_NETWORKS names
/// its setting file (as for the Windows stand-in's WiFiAdapter).
/// </summary>
sealed class HostConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles
        => File.Exists(Environment.GetEnvironmentVariable("INSIGHT_WIFI_NETWORKS") ?? "") ? [ConnectionProfile.WiFi] : [];
    public NetworkAccess NetworkAccess => ConnectionProfiles.Any() ? NetworkAccess.Local : NetworkAccess.None;
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}
