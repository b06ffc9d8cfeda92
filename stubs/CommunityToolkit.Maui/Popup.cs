// Stand-in for CommunityToolkit.Maui popups: Popup and Popup<T> (views), IPopupResult<T> and the ShowPopupAsync
// extension, which shows a popup on a modal overlay page and completes with the value the popup closes with.
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Views;

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A view shown over the current page until it closes.</summary>
    public class Popup : ContentView
    {
        private TaskCompletionSource<object?>? _result;
        private Page? _overlay;

        public Popup()
        {
            var settings = Options.PopupSettings;
            CanBeDismissedByTappingOutsideOfPopup = settings.CanBeDismissedByTappingOutsideOfPopup;
            BackgroundColor = settings.BackgroundColor;
            HorizontalOptions = settings.HorizontalOptions;
            VerticalOptions = settings.VerticalOptions;
            Margin = settings.Margin;
            Padding = settings.Padding;
        }

        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; }

        /// <summary>Closes the popup without a result.</summary>
        public Task CloseAsync(CancellationToken token = default) => Close(null, token);

        private protected async Task Close(object? result, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var overlay = _overlay;
            _overlay = null;
            if (overlay is not null && overlay.Navigation.ModalStack.Contains(overlay))
            {
                await overlay.Navigation.PopModalAsync(false);
            }

            _result?.TrySetResult(result);
        }

        internal Task<object?> Open(Page overlay, CancellationToken token)
        {
            _overlay = overlay;
            _result = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            token.Register(() => _result.TrySetCanceled(token));
            return _result.Task;
        }
    }

    /// <summary>A popup that closes with a value of type T.</summary>
    public class Popup<T> : Popup
    {
        public Task CloseAsync(T result, CancellationToken token = default) => Close(result, token);
    }
}

namespace CommunityToolkit.Maui.Core
{
    public interface IPopupResult<out T>
    {
        T? Result { get; }
    }
}

namespace CommunityToolkit.Maui.Core.Views
{
    internal sealed record PopupResult<T>(T? Result) : IPopupResult<T>;
}

namespace CommunityToolkit.Maui.Extensions
{
    using CommunityToolkit.Maui.Views;

    public static class PopupExtensions
    {
        /// <summary>
        /// Pushes a modal overlay page holding the popup and waits until the popup closes (its value, or default when
        /// closed without one or by a tap outside it). Cancelling the token ends the wait with a TaskCanceledException
        /// and leaves the popup open.
        /// </summary>
        public static async Task<IPopupResult<T>> ShowPopupAsync<T>(this Page page, Popup popup, CancellationToken cancellationToken = default)
        {
            var options = Options.PopupOptions;
            var frame = new Border { Content = popup, Shadow = options.Shadow, StrokeShape = options.Shape, Padding = 0,
                HorizontalOptions = popup.HorizontalOptions, VerticalOptions = popup.VerticalOptions };
            var root = new Grid { BackgroundColor = options.PageOverlayColor, Children = { frame } };
            if (options.CanBeDismissedByTappingOutsideOfPopup && popup.CanBeDismissedByTappingOutsideOfPopup)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += (_, _) => popup.CloseAsync();
                root.GestureRecognizers.Add(tap);
            }

            var overlay = new ContentPage { Content = root, BackgroundColor = Colors.Transparent };
            var result = popup.Open(overlay, cancellationToken);
            await page.Navigation.PushModalAsync(overlay, false);
            var value = await result;
            return new PopupResult<T>(value is T typed ? typed : default);
        }
    }
}
