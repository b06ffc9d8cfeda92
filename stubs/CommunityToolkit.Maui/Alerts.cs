// Stand-in for CommunityToolkit.Maui alerts: Toast and Snackbar with their duration and visual options. Without a
// platform view to draw them on, Show writes the message to the standard output, which is the headless app's screen.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long
    }

    public class SnackbarOptions
    {
        public Color BackgroundColor { get; set; } = Colors.LightGray;
        public Color TextColor { get; set; } = Colors.Black;
        public Color ActionButtonTextColor { get; set; } = Colors.Black;
        public CornerRadius CornerRadius { get; set; } = new(4);
        public Microsoft.Maui.Font Font { get; set; } = Microsoft.Maui.Font.SystemFontOfSize(14);
        public Microsoft.Maui.Font ActionButtonFont { get; set; } = Microsoft.Maui.Font.SystemFontOfSize(14);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast
    {
        private Toast(string text, ToastDuration duration, double textSize) => (Text, Duration, TextSize) = (text, duration, textSize);

        public string Text { get; }
        public ToastDuration Duration { get; }
        public double TextSize { get; }

        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new(message, duration, textSize);

        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            Console.WriteLine($"[toast] {Text}");
            return Task.CompletedTask;
        }
    }

    public class Snackbar
    {
        private Snackbar(string text, Action? action, string actionButtonText, TimeSpan duration, SnackbarOptions options)
            => (Text, Action, ActionButtonText, Duration, VisualOptions) = (text, action, actionButtonText, duration, options);

        public string Text { get; }
        public Action? Action { get; }
        public string ActionButtonText { get; }
        public TimeSpan Duration { get; }
        public SnackbarOptions VisualOptions { get; }

        /// <summary>A null duration shows the snackbar for three seconds, as the toolkit does.</summary>
        public static Snackbar Make(string message, Action? action = null, string actionButtonText = "OK",
            TimeSpan? duration = null, SnackbarOptions? visualOptions = null)
            => new(message, action, actionButtonText, duration ?? TimeSpan.FromSeconds(3), visualOptions ?? new SnackbarOptions());

        /// <summary>
        /// Action is never invoked here; the toolkit's snackbar runs it when its action button is
        /// tapped.
        /// </summary>
        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            Console.WriteLine($"[snackbar] {Text} [{ActionButtonText}]");
            return Task.CompletedTask;
        }
    }
}
