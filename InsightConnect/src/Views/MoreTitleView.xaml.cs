/*
 * Shows an optional icon and a title and runs a command when tapped, using parts looked up by name
 * in the control template. Bindable properties hold the values, and OnPropertyChanged sends each
 * change to a matching Update method that copies it onto the template part. Each Update method
 * does nothing until OnApplyTemplate has found the parts, so InitializeControls pushes all current
 * values once the template is applied. Icon and title writes go through the main-thread service,
 * while command writes are made directly.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using InsightConnect.Interfaces.Services;
using InsightConnect.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace InsightConnect.Views;

public partial class MoreTitleView : ContentView
{
    /// <summary>
    /// Names that the control template must use for its parts; any part not found, or of the wrong
    /// type, stays null and its updates are skipped.
    /// </summary>
    private const string _elementIcon = "PART_Icon";
    private const string _elementTitleLabel = "PART_TitleLabel";
    private const string _elementTapGesture = "PART_TapGesture";

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(MoreTitleView));

    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MoreTitleView));

    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MoreTitleView));

    public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(MoreTitleView));

    /// <summary>
    /// Can be null when the service is not registered; the icon and title updates then silently do
    /// nothing.
    /// </summary>
    private readonly IMainThreadService _mainThreadService;

    public MoreTitleView()
	{
		InitializeComponent();

        _mainThreadService = ServicesProvider.Current.GetService<IMainThreadService>();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    private Image _iconImage;
    private Label _titleLabel;
    private TapGestureRecognizer _tapGesture;

    /// <summary>
    /// Called after template lookup so that values set before the template existed still reach the
    /// parts.
    /// </summary>
    private void InitializeControls()
    {
        UpdateIcon();

        UpdateTitle();

        UpdateCommand();

        UpdateCommandParameter();
    }

    private void UpdateIcon()
    {
        if (_iconImage is null)
        {
            return;
        }

        // The null-conditional call means nothing is applied when the service is missing.
        _mainThreadService?.InvokeOnMainThread(() =>
        {
            _iconImage.Source = Icon;
            // Hides the image for both null and empty strings so an unset icon takes no space.
            _iconImage.IsVisible = !string.IsNullOrEmpty(Icon);
        });
    }

    private void UpdateTitle()
    {
        if (_titleLabel is null)
        {
            return;
        }

        _mainThreadService?.InvokeOnMainThread(() =>
        {
            _titleLabel.Text = Title;
        });
    }

    private void UpdateCommand()
    {
        if (_tapGesture is null)
        {
            return;
        }

        // Set directly on the gesture, not through the main-thread service.
        _tapGesture.Command = Command;
    }

    private void UpdateCommandParameter()
    {
        if (_tapGesture is null)
        {
            return;
        }

        _tapGesture.CommandParameter = CommandParameter;
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _iconImage = GetTemplateChild(_elementIcon) as Image;
        _titleLabel = GetTemplateChild(_elementTitleLabel) as Label;
        _tapGesture = GetTemplateChild(_elementTapGesture) as TapGestureRecognizer;

        InitializeControls();
    }

    /// <summary>
    /// Setting a bindable property raises this override with its name, which is how property
    /// changes reach the template parts.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(Icon):
                UpdateIcon();
                break;
            case nameof(Title):
                UpdateTitle();
                break;
            case nameof(Command):
                UpdateCommand();
                break;
            case nameof(CommandParameter):
                UpdateCommandParameter();
                break;
        }
    }
}
