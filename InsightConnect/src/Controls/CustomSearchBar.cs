using Microsoft.Maui.Handlers;

namespace InsightConnect.Controls;

/// <summary>
/// Custom SearchBar controls for the application.
/// </summary>
internal static class CustomSearchBar
{
    /// <summary>
    /// Customizes the SearchBar control.
    /// </summary>
    public static void CustomizeSearchBarControl()
    {
        SearchBarHandler.Mapper.AppendToMapping(
            "RoundedSearchBar",
            (handler, view) =>
        {
            Application.Current.Resources.TryGetValue("IRGray", out var irResource);
            Application.Current.Resources.TryGetValue("DarkGray", out var darkResource);
            Color borderColor = irResource as Color;
            Color backgroundColor = darkResource as Color;
            int borderThickness = 2;
#if WINDOWS
                   handler.PlatformView.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(15);
                   handler.PlatformView.BorderBrush = borderColor.ToPlatform();
                   handler.PlatformView.BorderThickness = new Microsoft.UI.Xaml.Thickness(borderThickness);
                   handler.PlatformView.Background = backgroundColor.ToPlatform();
#elif IOS || MACCATALYST
                   handler.PlatformView.Layer.BorderColor = borderColor.ToPlatform().CGColor;
                   handler.PlatformView.Layer.BorderWidth = (nfloat)borderThickness;
                   handler.PlatformView.BackgroundColor = backgroundColor.ToPlatform();
#elif ANDROID
                   handler.PlatformView.SetBackgroundResource(Resource.Drawable.utility_searchview_border);
                   Android.Graphics.PorterDuffColorFilter filter = new Android.Graphics.PorterDuffColorFilter(borderColor.ToPlatform(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                   handler.PlatformView.Background.SetColorFilter(filter);
#endif
        });
    }
}
