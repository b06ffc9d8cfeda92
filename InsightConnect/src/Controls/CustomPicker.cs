using Microsoft.Maui.Handlers;

namespace InsightConnect.Controls;

/// <summary>
/// Custom Picker controls for the application.
/// </summary>
internal static class CustomPicker
{
    /// <summary>
    /// Initialises the custom picker handlers.
    /// </summary>
    public static void InitialiseCustomPicker()
    {
        BorderlessPicker();
    }

    private static void BorderlessPicker()
    {
        PickerHandler.Mapper.AppendToMapping("NoMoreBorders", (handler, view) =>
        {
#if WINDOWS
            handler.PlatformView.FontWeight = Microsoft.UI.Text.FontWeights.Thin;
            handler.PlatformView.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
            handler.PlatformView.Padding = new Microsoft.UI.Xaml.Thickness(0);
#elif IOS || MACCATALYST
            handler.PlatformView.BorderStyle = UIKit.UITextBorderStyle.None;
            handler.PlatformView.BackgroundColor = UIKit.UIColor.Clear;
#endif
        });
    }
}
