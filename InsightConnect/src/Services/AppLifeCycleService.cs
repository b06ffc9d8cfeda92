using Microsoft.Maui.LifecycleEvents;
#if WINDOWS
using InsightConnect.Common.Logger;
#endif

namespace InsightConnect.Services;

/// <summary>
/// Platform lifecycle hooks. On Windows the buffered app log is flushed when the window closes,
/// since entries still in memory are lost otherwise; other platforms register nothing.
/// </summary>
public static class AppLifeCycleService
{
    public static void ConfigureEvents(ILifecycleBuilder events)
    {
#if WINDOWS
        events.AddWindows(windows => windows.OnClosed((window, args) => AppLogger.Current.LoggerCloseAndFlush()));
#endif
    }
}
