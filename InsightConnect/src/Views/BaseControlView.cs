using InsightConnect.Interfaces.Services;
using InsightConnect.Localization.Strings;
using InsightConnect.Services;

namespace InsightConnect.Views;

/// <summary>
/// Base of the templated input rows (entry, dropdown, file pick, switch). It fills the template's
/// PART_TitleLabel with the title and, when set, the subtitle (a unit or a converted value) in
/// brackets, and shows PART_InfoButton only when there is an info message, which the button shows
/// as a tooltip and, when clicked, in an alert.
/// </summary>
public class BaseControlView : ContentView
{
    private const string _elementTitleLabel = "PART_TitleLabel";
    private const string _elementInfoButton = "PART_InfoButton";

    private readonly IMainThreadService? _mainThreadService;
    private ImageButton? _infoButton;

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(
        nameof(Title), typeof(string), typeof(BaseControlView), string.Empty,
        propertyChanged: (b, o, n) => (b as BaseControlView)?.UpdateTitle());

    public static readonly BindableProperty SubTitleProperty = BindableProperty.Create(
        nameof(SubTitle), typeof(string), typeof(BaseControlView), string.Empty,
        propertyChanged: (b, o, n) => (b as BaseControlView)?.UpdateTitle());

    public static readonly BindableProperty InfoMessageProperty = BindableProperty.Create(
        nameof(InfoMessage), typeof(string), typeof(BaseControlView), string.Empty,
        propertyChanged: (b, o, n) => (b as BaseControlView)?.UpdateInfoMessage());

    public BaseControlView()
    {
        _mainThreadService = ServicesProvider.GetService<IMainThreadService>();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string SubTitle
    {
        get => (string)GetValue(SubTitleProperty);
        set => SetValue(SubTitleProperty, value);
    }

    public string InfoMessage
    {
        get => (string)GetValue(InfoMessageProperty);
        set => SetValue(InfoMessageProperty, value);
    }

    protected Label? TitleLabel { get; private set; }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (_infoButton != null)
        {
            _infoButton.Clicked -= OnInfoButtonClicked;
        }

        TitleLabel = GetTemplateChild(_elementTitleLabel) as Label;
        _infoButton = GetTemplateChild(_elementInfoButton) as ImageButton;
        if (_infoButton != null)
        {
            _infoButton.Clicked += OnInfoButtonClicked;
        }

        UpdateTitle();
        UpdateInfoMessage();
    }

    /// <summary>
    /// Runs the action on the UI thread, at once when already there.
    /// </summary>
    protected void UpdateOnMainThread(Action action)
    {
        if (_mainThreadService is null)
        {
            action();
            return;
        }

        _mainThreadService.InvokeOnMainThread(action);
    }

    /// <summary>
    /// Limits the title label to the row width left after the grid's padding and column spacing
    /// and the other visible parts of the title's row, so a long title wraps instead of pushing
    /// them out.
    /// </summary>
    protected void SetTitleLabelMaxWidth(double width, Grid? grid)
    {
        var titleLabel = TitleLabel;
        if (titleLabel is null || grid is null || width <= 0)
        {
            return;
        }

        var titleRow = grid.GetRow(titleLabel);
        var othersWidth = grid.Children.OfType<View>()
            .Where(v => v != titleLabel && v.IsVisible && grid.GetRow(v) == titleRow)
            .Sum(v => Math.Max(v.Width, 0));
        var maxWidth = width - grid.Padding.HorizontalThickness
            - grid.ColumnSpacing * Math.Max(grid.ColumnDefinitions.Count - 1, 0) - othersWidth;
        UpdateOnMainThread(() => titleLabel.MaximumWidthRequest = Math.Max(maxWidth, 0));
    }

    private void UpdateTitle()
    {
        var titleLabel = TitleLabel;
        if (titleLabel is null)
        {
            return;
        }

        var text = string.IsNullOrEmpty(SubTitle) ? Title : $"{Title} ({SubTitle})";
        UpdateOnMainThread(() => titleLabel.Text = text);
    }

    private void UpdateInfoMessage()
    {
        var infoButton = _infoButton;
        if (infoButton is null)
        {
            return;
        }

        var infoMessage = InfoMessage;
        UpdateOnMainThread(() =>
        {
            infoButton.IsVisible = !string.IsNullOrEmpty(infoMessage);
            ToolTipProperties.SetText(infoButton, infoMessage);
        });
    }

    private void OnInfoButtonClicked(object? sender, EventArgs e)
    {
        ServicesProvider.GetService<IAlertService>()?
            .DisplayAlert(AppResource.Common_Tooltip_Title, InfoMessage, AppResource.Common_Alert_OK);
    }
}
