// Stand-in for CommunityToolkit.Maui: UseMauiCommunityToolkit, its Options and the popup default settings it takes,
// and the toolkit's XAML namespace. The defaults set here are applied by Popup and PopupExtensions.ShowPopupAsync.
using Microsoft.Maui.Controls.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Layouts")]

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    /// <summary>Runs the caller's option setup; the options it sets hold for the whole process.</summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder, Action<Options>? options = null)
    {
        options?.Invoke(new Options());
        return builder;
    }
}

public class Options
{
    internal static DefaultPopupOptionsSettings PopupOptions { get; private set; } = new();
    internal static DefaultPopupSettings PopupSettings { get; private set; } = new();
    internal static bool ShouldEnableSnackbarOnWindows { get; private set; }

    public void SetPopupOptionsDefaults(DefaultPopupOptionsSettings settings) => PopupOptions = settings;

    public void SetPopupDefaults(DefaultPopupSettings settings) => PopupSettings = settings;

    public void SetShouldEnableSnackbarOnWindows(bool value) => ShouldEnableSnackbarOnWindows = value;
}

/// <summary>How the page behind a popup looks and reacts.</summary>
public record DefaultPopupOptionsSettings
{
    public bool CanBeDismissedByTappingOutsideOfPopup { get; init; } = true;
    public Color PageOverlayColor { get; init; } = Colors.Black.WithAlpha(0.3f);
    public Shadow? Shadow { get; init; }
    public Shape? Shape { get; init; }
}

/// <summary>The values every new popup starts with.</summary>
public record DefaultPopupSettings
{
    public bool CanBeDismissedByTappingOutsideOfPopup { get; init; } = true;
    public Color BackgroundColor { get; init; } = Colors.White;
    public LayoutOptions HorizontalOptions { get; init; } = LayoutOptions.Center;
    public LayoutOptions VerticalOptions { get; init; } = LayoutOptions.Center;
    public Thickness Margin { get; init; } = new(30);
    public Thickness Padding { get; init; } = new(15);
}
