using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

#if ANDROID
using Android.Views;
#elif IOS || MACCATALYST
#endif

namespace InsightConnect.Controls.Overlays;

/// <summary>
/// Represents a reusable overlay instance that can be displayed on top of the application.
/// Each instance manages its own visibility state and content.
/// </summary>
public sealed partial class PopupOverlay
{
    private Grid? _overlayGrid;
    private View? _content;
    private TaskCompletionSource<object?>? _resultTcs;

#if WINDOWS
    private Microsoft.UI.Xaml.FrameworkElement? _nativeOverlay;
    private Microsoft.UI.Xaml.Controls.Panel? _hostPanel;
#elif ANDROID
    private Android.Views.View? _nativeOverlayAnchor;
    private Android.Views.ViewGroup? _nativeOverlayParent;
    private Android.Views.View? _nativeOverlayView;
#elif IOS || MACCATALYST
    private UIKit.UIView? _nativeOverlayAnchor;
    private UIKit.UIView? _nativeOverlayParent;
    private UIKit.UIView? _nativeOverlayView;
#endif

    /// <summary>
    /// Gets a value indicating whether this overlay is currently visible.
    /// </summary>
    public bool IsVisible => _overlayGrid != null;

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
    /// Occurs when the overlay is dismissed.
    /// </summary>
    public event EventHandler? Dismissed;

    /// <summary>
    /// Shows the overlay with the specified content.
    /// </summary>
    /// <param name="content">The content to display in the overlay.</param>
    public void Show(View content)
    {
        if (IsVisible)
        {
            return;
        }

        _content = content;
        ShowOverlay();
    }

    /// <summary>
    /// Shows the overlay with the specified content and returns a task that completes when it is dismissed.
    /// </summary>
    /// <typeparam name="TResult">The type of result to return when the overlay is dismissed.</typeparam>
    /// <param name="content">The content to display in the overlay.</param>
    /// <returns>A task that completes with the result when the overlay is dismissed.</returns>
    public Task<TResult?> ShowAsync<TResult>(View content)
    {
        if (IsVisible)
        {
            return Task.FromResult<TResult?>(default);
        }

        _content = content;
        _resultTcs = new TaskCompletionSource<object?>();
        ShowOverlay();

        return _resultTcs.Task.ContinueWith(t => t.Result is TResult result ? result : default);
    }

    /// <summary>
    /// Dismisses the overlay and optionally returns a result.
    /// </summary>
    /// <param name="result">The result to return if this overlay was shown with ShowAsync.</param>
    public void Dismiss(object? result = null)
    {
        if (!IsVisible)
        {
            return;
        }

        try
        {
            RemoveNativeOverlay();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error dismissing overlay: {ex.Message}");
        }
        finally
        {
            _overlayGrid = null;
            _content = null;

#if WINDOWS
            _nativeOverlay = null;
            _hostPanel = null;
#elif ANDROID
            _nativeOverlayAnchor = null;
            _nativeOverlayParent = null;
            _nativeOverlayView = null;
#elif IOS || MACCATALYST
            _nativeOverlayAnchor = null;
            _nativeOverlayParent = null;
            _nativeOverlayView = null;
#endif

            _resultTcs?.TrySetResult(result);
            _resultTcs = null;
            Dismissed?.Invoke(this, EventArgs.Empty);
        }
    }

    private void ShowOverlay()
    {
        var mauiWindow = Application.Current?.Windows.FirstOrDefault();
        var nativeContext = mauiWindow?.Handler?.MauiContext;

        if (nativeContext == null || _content == null)
        {
            System.Diagnostics.Debug.WriteLine("Cannot show overlay: missing context or content");
            _resultTcs?.TrySetResult(null);
            _resultTcs = null;
            return;
        }

        try
        {
            _overlayGrid = CreateOverlayGrid(_content);

#if WINDOWS
            ShowWindowsOverlay(mauiWindow, nativeContext);
#elif ANDROID
            ShowAndroidOverlay(nativeContext);
#elif IOS || MACCATALYST
            ShowIosOverlay(nativeContext);
#endif

            System.Diagnostics.Debug.WriteLine("Overlay shown successfully");
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error showing overlay: {ex.Message}");
            _overlayGrid = null;
            _content = null;
            _resultTcs?.TrySetResult(null);
            _resultTcs = null;
        }
    }

    private Grid CreateOverlayGrid(View content)
    {
        content.HorizontalOptions = LayoutOptions.Center;
        content.VerticalOptions = LayoutOptions.Center;

        var grid = new Grid
        {
            BackgroundColor = BackgroundColor,
            InputTransparent = false,
            CascadeInputTransparent = false,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
        };

        if (DismissOnBackgroundTap)
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, e) => Dismiss();
            grid.GestureRecognizers.Add(tapGesture);

            var contentTapGesture = new TapGestureRecognizer();
            contentTapGesture.Tapped += (s, e) =>
            {
                // Prevent tap from propagating to background
            };
            content.GestureRecognizers.Add(contentTapGesture);
        }

        grid.Children.Add(content);
        return grid;
    }

#if WINDOWS
    /// <summary>
    /// Gets or creates a suitable host panel that can contain an overlay as a sibling of the MAUI content.
    /// This is critical: we need a panel that has both the MAUI content AND our overlay as siblings,
    /// so the overlay can render on top without covering the entire window.
    /// </summary>
    private static Microsoft.UI.Xaml.Controls.Panel? GetOrCreateHostPanel(Microsoft.UI.Xaml.Window nativeWindow)
    {
        // Strategy 1: If content is already a Grid (common), use it directly
        if (nativeWindow.Content is Microsoft.UI.Xaml.Controls.Grid grid)
        {
            System.Diagnostics.Debug.WriteLine("Using existing root Grid as host");
            return grid;
        }

        // Strategy 2: If content is already a Panel, use it directly
        if (nativeWindow.Content is Microsoft.UI.Xaml.Controls.Panel panel)
        {
            return panel;
        }

        // Strategy 3: Search the visual tree for any existing panel we can use
        var foundPanel = FindPanelInVisualTree(nativeWindow.Content, maxDepth: 10);
        if (foundPanel != null)
        {
            System.Diagnostics.Debug.WriteLine($"Found panel in visual tree: {foundPanel.GetType().Name}");
            return foundPanel;
        }

        // Strategy 4: Create a wrapper Grid that will be our host for overlays
        var content = nativeWindow.Content;
        if (content != null)
        {
            var wrapperGrid = new Microsoft.UI.Xaml.Controls.Grid();
            nativeWindow.Content = null;
            wrapperGrid.Children.Add(content);
            nativeWindow.Content = wrapperGrid;
            System.Diagnostics.Debug.WriteLine("Created wrapper Grid as host panel");
            return wrapperGrid;
        }

        // No suitable host found
        System.Diagnostics.Debug.WriteLine("ERROR: No suitable host panel found for overlay");
        return null;
    }

    /// <summary>
    /// Searches the visual tree for the first Panel we can add overlay children to.
    /// Prefers Grid but accepts any Panel type.
    /// </summary>
    private static Microsoft.UI.Xaml.Controls.Panel? FindPanelInVisualTree(
        Microsoft.UI.Xaml.DependencyObject? root,
        int maxDepth)
    {
        if (maxDepth <= 0 || root == null)
        {
            return null;
        }

        // First pass: look for Grid (preferred)
        var childCount = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < childCount; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            if (child is Microsoft.UI.Xaml.Controls.Grid grid)
            {
                return grid;
            }
        }

        // Second pass: look for any Panel
        for (var i = 0; i < childCount; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            if (child is Microsoft.UI.Xaml.Controls.Panel panel)
            {
                return panel;
            }
        }

        // Third pass: recurse into children
        for (var i = 0; i < childCount; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            var foundPanel = FindPanelInVisualTree(child, maxDepth - 1);
            if (foundPanel != null)
            {
                return foundPanel;
            }
        }

        return null;
    }
#endif

    private void RemoveNativeOverlay()
    {
#if WINDOWS
        if (_nativeOverlay != null && _hostPanel != null)
        {
            _hostPanel.Children.Remove(_nativeOverlay);
            System.Diagnostics.Debug.WriteLine("Windows overlay removed from visual tree");
        }
#elif ANDROID
        if (_nativeOverlayView != null && _nativeOverlayParent != null)
        {
            _nativeOverlayParent.RemoveView(_nativeOverlayView);
            System.Diagnostics.Debug.WriteLine("Android overlay removed from view hierarchy");
        }
#elif IOS || MACCATALYST
        if (_nativeOverlayView != null && _nativeOverlayParent != null)
        {
            _nativeOverlayView.RemoveFromSuperview();
            System.Diagnostics.Debug.WriteLine("iOS overlay removed from superview");
        }
#endif
    }
}
