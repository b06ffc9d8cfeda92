namespace InsightConnect.Pages.Clone;

/// <summary>
///     Interaction logic for RestorePage.xaml
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RestorePage
{
    /// <summary>
    /// Binding context comes from ViewModelLocator in XAML, not set here.
    /// </summary>
    public RestorePage()
    {
        InitializeComponent();
    }
}
