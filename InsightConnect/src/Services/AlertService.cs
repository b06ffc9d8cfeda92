/*
 * Routes all alerts, action sheets, toasts, snackbars and loading overlays through the main-thread
 * service, so callers on any thread can show UI through Shell.Current or the toolkit. The loader
 * methods share the overlay reference and a pending flag, both guarded by one lock, so StartLoader
 * and DismissLoader work as a pair around one overlay. DisplayMoreAction builds on
 * DisplayActionSheet and maps the chosen title back to its item.
 */
using CommunityToolkit.Maui.Alerts;
using InsightConnect.Controls.Overlays;
using InsightConnect.Interfaces;
using InsightConnect.Interfaces.Services;
using InsightConnect.Localization.Strings;
using InsightConnect.Models.UiModels;
using InsightConnect.Views.Popups;

namespace InsightConnect.Services;
// ReSharper disable once ClassNeverInstantiated.Global
internal class AlertService(IMainThreadService mainThreadService) : IAlertService
{
    public Task DisplayAlert(string title, string message, string cancel, bool defaultAlert = true, bool isDestructive = false)
    {
        return _mainThreadService.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlertAsync(title, message, cancel));
    }

    /// <summary>
    /// Returns true when the accept button is tapped and false for cancel.
    /// </summary>
    public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel, bool defaultAlert = true, bool isDestructive = false)
    {
        return await _mainThreadService.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlertAsync(title, message, accept, cancel));
    }

    public Task<string> DisplayActionSheet(string title, string cancel, params string[] buttons)
    {
        // Passing null as the destruction text shows no destructive button.
        return _mainThreadService.InvokeOnMainThreadAsync(() => Shell.Current.DisplayActionSheetAsync(title, cancel, null, buttons));
    }

    public Task DisplayToast(string message)
    {
        // WinUI gets a short toast and other platforms a long one; the 14 passed to Toast.Make is
        // the text size.
        var duration = DeviceInfo.Platform == DevicePlatform.WinUI ? CommunityToolkit.Maui.Core.ToastDuration.Short : CommunityToolkit.Maui.Core.ToastDuration.Long;
        return _mainThreadService.InvokeOnMainThreadAsync(() => Toast.Make(message, duration, 14).Show());
    }

    public Task DisplaySnackBar(string message, string actionText, Action? action = null, TimeSpan? duration = default)
    {
        // The action button text uses the same color as the message text.
        Color snackBarColor = Color.FromArgb("#EE3124");
        var snackbarOptions = new CommunityToolkit.Maui.Core.SnackbarOptions()
        {
            BackgroundColor = snackBarColor,
            TextColor = Colors.White,
            ActionButtonTextColor = Colors.White,
            CornerRadius = new CornerRadius(10),

            Font = Microsoft.Maui.Font.SystemFontOfSize(14),
            ActionButtonFont = Microsoft.Maui.Font.SystemFontOfSize(14)
        };
        // The options built above are applied to this snackbar only.
        return _mainThreadService.InvokeOnMainThreadAsync(() => Snackbar.Make(message, action, actionText, duration, snackbarOptions).Show());
    }

    public Task StartLoader(string? message = null)
    {
        lock (_lockObject)
        {
            // Only one loader overlay at a time: while one is visible, further calls return at
            // once and the message is ignored. The field is assigned later on the UI thread; until
            // then a pending flag makes further calls return at once as well.
            if (_loaderStarting || (_loaderOverlay?.IsVisible ?? false))
            {
                return Task.CompletedTask;
            }
            // Set while still holding the lock, so the check above and this assignment cannot
            // interleave between two callers.
            _loaderStarting = true;
            return _mainThreadService.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    var loaderView = new LoaderPopup(message);
                    _loaderOverlay = PopupOverlayService.Show(loaderView, PopupOverlayOptions.Blocking);
                }
                finally
                {
                    // Runs later on the UI thread, after the outer lock is released, so it takes
                    // the lock again; the finally clears the flag even if building or showing the
                    // popup throws, otherwise every later StartLoader would return at once.
                    lock (_lockObject) { _loaderStarting = false; }
                }
            });
        }
    }

    /// <summary>
    /// Same flow as the message overload; only the popup is built from the loader object.
    /// </summary>
    public Task StartLoader(ILoader loader)
    {
        lock (_lockObject)
        {
            if (_loaderStarting || (_loaderOverlay?.IsVisible ?? false))
            {
                return Task.CompletedTask;
            }
            _loaderStarting = true;
            return _mainThreadService.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    var loaderView = new LoaderPopup(loader);
                    _loaderOverlay = PopupOverlayService.Show(loaderView, PopupOverlayOptions.Blocking);
                }
                finally
                {
                    lock (_lockObject) { _loaderStarting = false; }
                }
            });
        }
    }

    public Task DismissLoader()
    {
        lock (_lockObject)
        {
            // A dismiss that arrives while a start is still pending finds the field null and does
            // nothing.
            if (_loaderOverlay == null || !_loaderOverlay.IsVisible)
            {
                return Task.CompletedTask;
            }

            // The field is copied and cleared under the lock, so a second DismissLoader returns at
            // once and the lambda dismisses this overlay even if a new one is stored before the UI
            // thread runs.
            var overlayToDismiss = _loaderOverlay;
            _loaderOverlay = null;
            return _mainThreadService.InvokeOnMainThreadAsync(() => PopupOverlayService.Dismiss(overlayToDismiss));
        }
    }

    public async Task<TitleId?> DisplayMoreAction(IList<TitleId> items)
    {
        string cancel = AppResource.Common_Cancel;
        string[] options = items.Select(i => i.Title).ToArray();
        // Passing null as the title shows the sheet without one.
        string? selected = await DisplayActionSheet(null!, cancel, options).ConfigureAwait(false);
        // With titles Edit and Delete, tapping Delete returns that item; cancel or a null result
        // returns null, and with duplicate titles the first match wins.
        return selected is not null && selected != cancel
            ? items.FirstOrDefault(i => i.Title == selected)
            : null;
    }

    private readonly IMainThreadService _mainThreadService = mainThreadService;
    /// <summary>
    /// Set only on the UI thread inside StartLoader and cleared by DismissLoader.
    /// </summary>
    private PopupOverlay? _loaderOverlay;
    /// <summary>
    /// True from the check in StartLoader until the UI-thread work finishes.
    /// </summary>
    private bool _loaderStarting;
    private readonly Lock _lockObject = new();
}
