using Microsoft.Maui.Handlers;

namespace InsightConnect.Controls;

/// <summary>
/// Custom Switch controls for the application.
/// </summary>
internal static class CustomSwitch
{
    /// <summary>
    /// Customizes the Switch control.
    /// </summary>
    public static void CustomizeSwitchControl()
    {
#if WINDOWS
        SwitchHandler.Mapper.AppendToMapping(
            "NoLabel",
            (handler, View) =>
        {
            handler.PlatformView.OnContent = null;
            handler.PlatformView.OffContent = null;
            handler.PlatformView.MinWidth = 0;
        });
#endif
    }
}
