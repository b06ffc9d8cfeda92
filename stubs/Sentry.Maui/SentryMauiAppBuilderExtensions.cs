// Stand-in for Sentry.Maui: UseSentry and SentryMauiOptions, handing on to the served Sentry package. The SDK is
// started when the app is built, and only on an operating system MAUI has a platform for (Windows, Android, iOS,
// Mac Catalyst): on Linux (headless, CI) it is not started, so no event is sent anywhere.

namespace Sentry.Maui;

public class SentryMauiOptions : SentryOptions
{
    internal List<Action<Scope>> ScopeConfigurations { get; } = [];

    /// <summary>Scope setup that runs once the SDK has started.</summary>
    public void ConfigureScope(Action<Scope> configureScope) => ScopeConfigurations.Add(configureScope);

    /// <summary>Breadcrumb flags of the MAUI integration; the core SDK has no UI events to record them for.</summary>
    public bool IncludeTextInBreadcrumbs { get; set; }
    public bool IncludeTitleInBreadcrumbs { get; set; }
    public bool IncludeBackgroundingStateInBreadcrumbs { get; set; }
}

public static class SentryMauiAppBuilderExtensions
{
    public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
    {
        builder.Services.AddSingleton<IMauiInitializeService>(new SentryInitializer(configureOptions));
        return builder;
    }

    private sealed class SentryInitializer(Action<SentryMauiOptions> configureOptions) : IMauiInitializeService
    {
        public void Initialize(IServiceProvider services)
        {
            if (!(OperatingSystem.IsWindows() || OperatingSystem.IsAndroid() || OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst()))
            {
                return;
            }

            var options = new SentryMauiOptions();
            configureOptions(options);
            SentrySdk.Init(options);
            options.ScopeConfigurations.ForEach(SentrySdk.ConfigureScope);
        }
    }
}
