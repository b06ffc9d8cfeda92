/*
 * A templated text-entry control that keeps its bindable Value in step with a templated Entry and
 * shows validation state through a separator color and an error label. OnApplyTemplate looks up
 * the named template parts, reads the Separator and Error colors from application resources, hooks
 * the Entry's TextChanged event and pushes every current property value into the parts. After
 * that, each property change goes through its propertyChanged callback to an Update method. That
 * method skips any part that is missing and hands its write to UpdateOnMainThread. Text flows both
 * ways, and equality checks on each side stop the Entry and Value from echoing each other.
 */
using InsightConnect.Common;
using InsightConnect.Models;

namespace InsightConnect.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class IREntryView : BaseControlView
{
    /// <summary>
    /// These names must match the names given in the control template. A mismatch leaves the
    /// matching field null, and that part is then silently never updated.
    /// </summary>
    private const string _elementGrid       = "PART_Grid";
    private const string _elementEntry      = "PART_Entry";
    private const string _elementEditIcon   = "PART_EditIcon";
    private const string _elementSeparator  = "PART_Separator";
    private const string _elementErrorLabel = "PART_ErrorLabel";
    private Grid? _grid;
    private Entry? _entry;
    private Image? _editIcon;
    private BoxView? _separator;
    private Label? _errorLabel;
    /// <summary>
    /// Both colors stay null when the resource key is absent, and the separator is then never
    /// recolored.
    /// </summary>
    private Color? _separatorColor;
    private Color? _errorColor;

    public IREntryView()
    {
        InitializeComponent();
    }

    #region Control Properties

    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
        nameof(Placeholder),
        typeof(string),
        typeof(IREntryView),
        string.Empty,
        BindingMode.OneWay,
        propertyChanged: (b, o, n) => (b as IREntryView)?.UpdatePlaceholder((string)n)
    );

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    /// <summary>
    /// TwoWay, so text typed into the Entry flows back to whatever is bound to Value.
    /// </summary>
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(
        nameof(Value),
        typeof(string),
        typeof(IREntryView),
        string.Empty,
        BindingMode.TwoWay,
        propertyChanged: (b, o, n) => (b as IREntryView)?.UpdateValue((string)n)
    );

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(
        nameof(ErrorMessage),
        typeof(string),
        typeof(IREntryView),
        string.Empty,
        BindingMode.OneWay,
        propertyChanged: (b, o, n) => (b as IREntryView)?.UpdateErrorMessage((string)n)
    );

    public string ErrorMessage
    {
        get => (string)GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    /// <summary>
    /// Defaults to true, so the error label stays hidden and the separator keeps its normal color
    /// until a binding reports otherwise.
    /// </summary>
    public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
        nameof(IsValid),
        typeof(bool),
        typeof(IREntryView),
        true,
        BindingMode.OneWay,
        propertyChanged: (b, o, n) => (b as IREntryView)?.UpdateValidationState((bool)n)
    );

    public bool IsValid
    {
        get => (bool)GetValue(IsValidProperty);
        set => SetValue(IsValidProperty, value);
    }

    #endregion
    #region Initialize

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // _entry still refers to the previous template's Entry here, so a re-applied template
        // detaches the old handler before the fields are replaced.
        UnsubscribeEvents();

        _grid           = GetTemplateChild(_elementGrid) as Grid;
        _entry          = GetTemplateChild(_elementEntry) as Entry;
        _editIcon       = GetTemplateChild(_elementEditIcon) as Image;
        _separator      = GetTemplateChild(_elementSeparator) as BoxView;
        _errorLabel     = GetTemplateChild(_elementErrorLabel) as Label;

        InitializeColors();
        SubscribeEvents();
        // Runs last because property callbacks that fired before the template existed found null
        // parts and returned, so the current values have to be pushed in now.
        InitializeControls();
    }

    private void SubscribeEvents()
    {
        if (_entry != null)
        {
            _entry.TextChanged += OnEntryTextChanged;
        }
    }

    private void UnsubscribeEvents()
    {
        if (_entry != null)
        {
            _entry.TextChanged -= OnEntryTextChanged;
        }
    }

    private void InitializeColors()
    {
        if (Application.Current?.Resources == null) return;

        if (Application.Current.Resources.TryGetValue("Separator", out var separatorResource))
        {
            // The cast throws if the resource is not a Color.
            _separatorColor = (Color)separatorResource;
        }
        if (Application.Current.Resources.TryGetValue("Error", out var errorResource))
        {
            _errorColor = (Color)errorResource;
        }
    }

    private void InitializeControls()
    {
        UpdatePlaceholder(Placeholder);
        UpdateValue(Value);
        UpdateIsEnabled();
        UpdateErrorMessage(ErrorMessage);
        UpdateValidationState(IsValid);
    }

    private void UpdatePlaceholder(string placeholder)
    {
        if (_entry == null) return;
        UpdateOnMainThread(() =>
        {
            _entry.Placeholder = placeholder;
        });
    }

    private void UpdateValue(string value)
    {
        if (_entry == null) return;
        // Breaks the loop in which typing sets Value, Value's callback calls this method, and Text
        // is already equal, so nothing is written back.
        if (_entry.Text == value) return;
        UpdateOnMainThread(() =>
        {
            _entry.Text = value;
        });
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(IsEnabled))
        {
            UpdateIsEnabled();
        }
    }

    private void UpdateIsEnabled()
    {
        // Read here rather than inside the queued action, so the action applies the value as it
        // was when this method ran.
        var enabled = IsEnabled;
        UpdateOnMainThread(() =>
        {
            if (_grid != null) _grid.IsEnabled = enabled;
            if (_entry != null) _entry.IsEnabled = enabled;
            // The edit icon is hidden rather than disabled when the control is disabled.
            if (_editIcon != null) _editIcon.IsVisible = enabled;
        });
    }

    private void UpdateErrorMessage(string errorMessage)
    {
        if (_errorLabel != null)
        {
            UpdateOnMainThread(() =>
            {
                _errorLabel.Text = errorMessage;
            });
        }
    }

    private void UpdateValidationState(bool isValid)
    {
        UpdateOnMainThread(() =>
        {
            // All three must be present, or the separator keeps its template color. For example,
            // IsValid false with both colors loaded turns the separator to the Error color and
            // shows the label.
            if (_separator != null && _separatorColor != null && _errorColor != null)
            {
                _separator.Color = isValid ? _separatorColor : _errorColor;
            }
            if (_errorLabel != null)
            {
                _errorLabel.IsVisible = !isValid;
            }
        });
    }

    #endregion
    #region Events

    private void OnEntryTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Skipping an equal value avoids a redundant SetValue and property-change notification.
        if (Value != e.NewTextValue)
        {
            Value = e.NewTextValue;
        }
    }

    #endregion
    #region Layout / Template

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // _grid is null until the template has been applied.
        SetTitleLabelMaxWidth(width, _grid);
    }

    #endregion
}
