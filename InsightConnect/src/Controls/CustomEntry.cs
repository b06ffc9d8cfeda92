using Microsoft.Maui.Handlers;

namespace InsightConnect.Controls;

/// <summary>
/// Custom Entry controls for the application.
/// </summary>
internal static class CustomEntry
{
    /// <summary>
    /// Initialises the custom entry handlers.
    /// </summary>
    public static void InitialiseCustomEntry()
    {
        BorderlessEntry();
    }

    private static void BorderlessEntry()
    {
        EntryHandler.Mapper.AppendToMapping("NoMoreBorders", (handler, view) =>
        {
#if WINDOWS
            handler.PlatformView.Padding = new Microsoft.UI.Xaml.Thickness(0);
#endif
        });
    }
}
