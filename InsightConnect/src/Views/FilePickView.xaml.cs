/*
 * A templated control that shows a chosen file's name, an action button that either opens a file
 * picker or clears the current choice, and a separator and error label that reflect validation.
 * OnApplyTemplate looks up the template parts, reads two colors from application resources,
 * resolves the file service, then pushes the current bindable property values into those parts.
 * Later property changes reach the same Update methods, which do nothing until the parts have been
 * found. Visual changes are routed through UpdateOnMainThread, and a busy flag keeps the picker
 * from being opened twice at once.
 */
namespace InsightConnect.Views;

using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Services;
using static InsightConnect.Common.Extensions.TaskExtensions;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class FilePickView : BaseControlView
{
    // Template children name
    const string _elementGrid = "PART_Grid";
    const string _elementFileNameLabel = "PART_FileNameLabel";
    const string _elementActionButton = "PART_ActionButton";
    const string _elementSeparator = "PART_Separator";
    const string _elementErrorLabel = "PART_ErrorLabel";

    // Services
    IFileService _fileService;

    // Template children object
    Grid _grid;
    Label _fileNameLabel;
    ImageButton _actionButton;
    BoxView _separator;
    Label _errorLabel;

    // Colors
    Color _separatorColor;
    Color _errorColor;

    // Fields
    bool _isBusy; // Check if the PickFile method is called while an operation is pending

    public FilePickView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// TwoWay, so the value set by PickFileAsync, whether a picked file or null, flows back to the
    /// bound source, and the callback refreshes the label and button icon.
    /// </summary>
    public static readonly BindableProperty FileDetailProperty = BindableProperty.Create(nameof(FileDetail), typeof(FileDetail), typeof(FilePickView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (b, o, n) => (b as FilePickView)?.UpdateFileDetail((FileDetail)n));
    public FileDetail FileDetail { get => (FileDetail)GetValue(FileDetailProperty); set => SetValue(FileDetailProperty, value); }

    public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(FilePickView), defaultBindingMode: BindingMode.OneWay, defaultValue: string.Empty, propertyChanged: (b, o, n) => (b as FilePickView)?.UpdateErrorMessage((string)n));
    public string ErrorMessage { get => (string)GetValue(ErrorMessageProperty); set => SetValue(ErrorMessageProperty, value); }

    /// <summary>
    /// Defaults to true, so the separator keeps its normal color and the error label stays hidden
    /// until a binding sets this to false.
    /// </summary>
    public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(FilePickView), defaultBindingMode: BindingMode.OneWay, defaultValue: true, propertyChanged: (b, o, n) => (b as FilePickView)?.UpdateValidationState((bool)n));
    public bool IsValid { get => (bool)GetValue(IsValidProperty); set => SetValue(IsValidProperty, value); }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Find the elements we want to change
        _grid = GetTemplateChild(_elementGrid) as Grid;
        _fileNameLabel = GetTemplateChild(_elementFileNameLabel) as Label;
        _actionButton = GetTemplateChild(_elementActionButton) as ImageButton;
        _separator = GetTemplateChild(_elementSeparator) as BoxView;
        _errorLabel = GetTemplateChild(_elementErrorLabel) as Label;

        // Setup remaining
        InitializeColors();
        InitialiseServices();
        InitializeControls();
    }

    /// <summary>
    /// Property callbacks that fired before the template was applied returned early on null parts,
    /// so the current values are replayed here.
    /// </summary>
    void InitializeControls()
    {
        UpdateFileDetail(FileDetail);
        UpdateIsEnabled();
        UpdateErrorMessage(ErrorMessage);
        UpdateValidationState(IsValid);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // IsEnabled has no callback of its own in this class, so its changes are caught here and
        // copied to the inner grid.
        if (propertyName == nameof(IsEnabled))
        {
            UpdateIsEnabled();
        }
    }

    void UpdateFileDetail(FileDetail fileDetail)
    {
        if (_fileNameLabel is null || _actionButton is null)
            return;

        // A null detail or an empty name counts as no file and shows the upload icon; any
        // non-empty name shows the delete icon.
        bool hasFile = !string.IsNullOrEmpty(fileDetail?.Name);
        UpdateOnMainThread(() =>
        {
            _fileNameLabel.Text = fileDetail?.Name ?? string.Empty;
            _actionButton.Source = hasFile ? "delete.png" : "upload.png";
        });
    }

    void UpdateIsEnabled()
    {
        if (_grid is not null)
        {
            UpdateOnMainThread(() => _grid.IsEnabled = IsEnabled);
        }
    }

    void UpdateErrorMessage(string errorMessage)
    {
        if (_errorLabel is null)
            return;

        UpdateOnMainThread(() => _errorLabel.Text = errorMessage);
    }

    void UpdateValidationState(bool isValid)
    {
        UpdateOnMainThread(() =>
        {
            // Either color stays null if its resource was missing, and then the separator color is
            // left unchanged.
            if (_separator is not null && _separatorColor is not null && _errorColor is not null)
            {
                _separator.Color = isValid ? _separatorColor : _errorColor;
            }

            if (_errorLabel is not null)
            {
                _errorLabel.IsVisible = !isValid;
            }
        });
    }

    void OnActionButtonClicked(object sender, EventArgs e)
    {
        // The error callback passed to Await rethrows whatever exception it receives.
        PickFileAsync().Await(ex => throw ex);
    }

    /// <summary>
    /// Pick a file using the file service, or clear the selected one
    /// </summary>
    async Task PickFileAsync()
    {
        // A click that arrives while a pick is still pending is ignored.
        if (_isBusy)
            return;

        try
        {
            _isBusy = true;

            if (FileDetail is null)
            {
                // With ConfigureAwait(false) the assignment below may run off the captured
                // context, which is why UpdateFileDetail routes its UI work through
                // UpdateOnMainThread.
                FileDetail fileDetail = await _fileService.PickFile(Title).ConfigureAwait(continueOnCapturedContext: false);
                FileDetail = fileDetail;
            }
            else
            {
                // Clear the selected file
                FileDetail = null;
            }
        }
        finally
        {
            // Cleared in finally so the button works again even if PickFile throws.
            _isBusy = false;
        }
    }

    void InitialiseServices()
    {
        // Only set in OnApplyTemplate, so _fileService is null until the template has been
        // applied.
        _fileService = ServicesProvider.GetService<IFileService>();
    }

    void InitializeColors()
    {
        // Without application resources both colors stay null and validation leaves the separator
        // color unchanged.
        if (Application.Current?.Resources is null)
            return;

        if (Application.Current.Resources.TryGetValue("Separator", out object separatorValue))
        {
            // The direct cast throws InvalidCastException if the resource under this key is not a
            // Color.
            _separatorColor = (Color)separatorValue;
        }

        if (Application.Current.Resources.TryGetValue("Error", out object errorObj))
        {
            _errorColor = (Color)errorObj;
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Runs on every size allocation; _grid is still null if this happens before the template
        // is applied.
        SetTitleLabelMaxWidth(width, _grid);
    }
}
