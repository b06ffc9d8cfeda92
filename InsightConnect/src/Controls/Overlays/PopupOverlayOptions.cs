using Microsoft.Maui.Graphics;

namespace InsightConnect.Controls.Overlays;

/// <summary>
/// Configuration options for creating an overlay instance.
/// </summary>
public sealed class PopupOverlayOptions
{
    /// <summary>
    /// Gets or sets a value indicating whether tapping the background should dismiss the overlay.
    /// Default value is false.
    /// </summary>
    public bool DismissOnBackgroundTap { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the back button should dismiss the overlay.
    /// Default value is false.
    /// </summary>
    public bool DismissOnBackButton { get; set; }

    /// <summary>
    /// Gets or sets the background color for the overlay.
    /// Default is a semi-transparent black.
    /// </summary>
    public Color BackgroundColor { get; set; } = Colors.Black.WithAlpha(0.5f);

    /// <summary>
    /// Creates a default options instance for a blocking overlay.
    /// </summary>
    public static PopupOverlayOptions Blocking => new()
    {
        DismissOnBackgroundTap = false,
        DismissOnBackButton = false,
    };

    /// <summary>
    /// Creates a default options instance for a dismissible overlay.
    /// </summary>
    public static PopupOverlayOptions Dismissible => new()
    {
        DismissOnBackgroundTap = true,
        DismissOnBackButton = true,
    };
}
