/*
 * Builds the chip in code: the constructor puts the title label inside a rounded border, hooks a
 * tap recognizer on the border and paints the first colours. Title changes write straight to the
 * label, while each IsSelected change, a tap's own included, repaints the border through
 * UpdateSelection. Colours are looked up by key in the application's resources when each repaint
 * runs.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace InsightConnect.Views;

/// <summary>
/// A rounded, selectable label. A tap on an enabled chip toggles IsSelected (two-way) and runs
/// StateChangedCommand with the new state; a selected chip has the Secondary outline.
/// </summary>
public class ChipView : ContentView
{
    private readonly Label _titleLabel;
    private readonly Border _border;

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(
        nameof(Title), typeof(string), typeof(ChipView), string.Empty,
        propertyChanged: (b, o, n) => ((ChipView)b)._titleLabel.Text = (string)n);

    /// <summary>
    /// Two-way by default, so the toggle a tap makes also flows back to a bound view-model property
    /// without Mode being set in XAML.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
        nameof(IsSelected), typeof(bool), typeof(ChipView), false, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((ChipView)b).UpdateSelection());

    public static readonly BindableProperty StateChangedCommandProperty = BindableProperty.Create(
        nameof(StateChangedCommand), typeof(ICommand), typeof(ChipView));

    public ChipView()
    {
        _titleLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        _border = new Border
        {
            Padding = new Thickness(15, 5),
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 15 },
            Content = _titleLabel
        };
        var tapGesture = new TapGestureRecognizer();
        tapGesture.Tapped += OnTapped;
        _border.GestureRecognizers.Add(tapGesture);
        Content = _border;
        // A property's changed callback does not run for its default value, so the unselected
        // colours are set here, after _border exists.
        UpdateSelection();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public ICommand? StateChangedCommand
    {
        get => (ICommand?)GetValue(StateChangedCommandProperty);
        set => SetValue(StateChangedCommandProperty, value);
    }

    private void OnTapped(object? sender, TappedEventArgs e)
    {
        if (!IsEnabled)
        {
            return;
        }

        // The state flips before the command runs, so the command gets the new state: tapping an
        // unselected chip makes IsSelected true, repaints it, then calls Execute(true). When
        // CanExecute is false the toggle still stands and only the command is skipped.
        IsSelected = !IsSelected;
        if (StateChangedCommand?.CanExecute(IsSelected) == true)
        {
            StateChangedCommand.Execute(IsSelected);
        }
    }

    private void UpdateSelection()
    {
        var resources = Application.Current?.Resources;
        // No application, a missing key or a value that is not a Color gives null, so the chip
        // gets no stroke or background colour instead of throwing.
        Color? GetColor(string key) => resources != null && resources.TryGetValue(key, out var color) ? color as Color : null;

        _border.Stroke = GetColor(IsSelected ? "Secondary" : "MidGray");
        _border.BackgroundColor = GetColor(IsSelected ? "IRGray" : "Black");
    }
}
