namespace InsightConnect.Controls.Overlays;

/// <summary>
/// Service for creating and managing multiple overlay instances.
/// Maintains a stack-based management system that allows overlays to be shown and dismissed independently.
/// </summary>
public static class PopupOverlayService
{
    /// <summary>
    /// The most recently created overlay is on top; Dismiss with no argument closes that one.
    /// </summary>
    private static readonly Stack<PopupOverlay> _overlayStack = new();
    /// <summary>
    /// The lock guards only the stack; overlay Show and Dismiss calls run outside it.
    /// </summary>
    private static readonly Lock _lock = new();

    /// <summary>
    /// Gets a value indicating whether any overlay is currently visible.
    /// </summary>
    public static bool IsVisible => _overlayStack.Count > 0;

    /// <summary>
    /// Gets the number of currently visible overlays.
    /// </summary>
    public static int Count => _overlayStack.Count;

    /// <summary>
    /// Creates and shows a new overlay with the specified content.
    /// </summary>
    /// <param name="content">The content to display in the overlay.</param>
    /// <param name="options">Options for configuring this overlay instance.</param>
    public static PopupOverlay Show(Microsoft.Maui.Controls.View content, PopupOverlayOptions? options = null)
    {
        // Show defaults to a blocking overlay, while ShowAsync defaults to a dismissible one.
        var overlay = CreateAndRegisterOverlay(options ?? PopupOverlayOptions.Blocking);
        overlay.Show(content);
        return overlay;
    }

    /// <summary>
    /// Creates and shows a new overlay with the specified content, returning a task that completes when dismissed.
    /// </summary>
    /// <typeparam name="TResult">The type of result to return when the overlay is dismissed.</typeparam>
    /// <param name="content">The content to display in the overlay.</param>
    /// <param name="options">Options for configuring this overlay instance.</param>
    /// <returns>A task that completes with the result when the overlay is dismissed.</returns>
    public static Task<TResult?> ShowAsync<TResult>(Microsoft.Maui.Controls.View content, PopupOverlayOptions? options = null)
    {
        var overlay = CreateAndRegisterOverlay(options ?? PopupOverlayOptions.Dismissible);
        return overlay.ShowAsync<TResult>(content);
    }

    /// <summary>
    /// Dismisses the topmost overlay.
    /// </summary>
    /// <param name="result">The result to return if this overlay was shown with ShowAsync.</param>
    public static void Dismiss(object? result = null)
    {
        PopupOverlay? overlay;

        using (_lock.EnterScope())
        {
            if (_overlayStack.Count == 0)
            {
                return;
            }

            // The overlay is taken under the lock but dismissed after it is released, because
            // dismissing raises Dismissed, whose handler takes the same lock.
            overlay = _overlayStack.Peek();
        }

        overlay?.Dismiss(result);
    }

    /// <summary>
    /// Dismisses a specific overlay instance.
    /// </summary>
    /// <param name="overlay">The overlay instance to dismiss.</param>
    /// <param name="result">The result to return if this overlay was shown with ShowAsync.</param>
    public static void Dismiss(PopupOverlay overlay, object? result = null)
    {
        overlay.Dismiss(result);
    }

    /// <summary>
    /// Dismisses all currently visible overlays.
    /// </summary>
    public static void DismissAll()
    {
        List<PopupOverlay> overlaysToDismiss;

        using (_lock.EnterScope())
        {
            // A snapshot is taken because each dismissal removes its overlay from the stack while
            // the loop runs.
            overlaysToDismiss = _overlayStack.ToList();
        }

        foreach (var overlay in overlaysToDismiss)
        {
            overlay.Dismiss();
        }
    }

    private static PopupOverlay CreateAndRegisterOverlay(PopupOverlayOptions options)
    {
        var overlay = new PopupOverlay
        {
            DismissOnBackgroundTap = options.DismissOnBackgroundTap,
            DismissOnBackButton = options.DismissOnBackButton,
            BackgroundColor = options.BackgroundColor,
        };

        // Subscribing here is what removes the overlay from the stack once it is dismissed.
        overlay.Dismissed += OnOverlayDismissed;

        using (_lock.EnterScope())
        {
            // An overlay is pushed before it is shown, so one that fails to show stays counted
            // until it is dismissed.
            _overlayStack.Push(overlay);
        }

        return overlay;
    }

    private static void OnOverlayDismissed(object? sender, EventArgs e)
    {
        if (sender is not PopupOverlay overlay)
        {
            return;
        }

        // Unsubscribing keeps a later dismissal from running this removal again.
        overlay.Dismissed -= OnOverlayDismissed;

        using (_lock.EnterScope())
        {
            // Stack has no remove-by-item, so the stack is drained, the dismissed overlay is
            // dropped, and the rest are pushed back in their original order.
            var tempStack = new Stack<PopupOverlay>();

            while (_overlayStack.Count > 0)
            {
                var item = _overlayStack.Pop();
                if (item != overlay)
                {
                    tempStack.Push(item);
                }
            }

            while (tempStack.Count > 0)
            {
                _overlayStack.Push(tempStack.Pop());
            }
        }
    }
}
