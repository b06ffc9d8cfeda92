using InsightConnect.ViewModels;

namespace InsightConnect.Pages;

/// <summary>
/// Dashboard page.
/// </summary>
public partial class DashboardPage : BasePage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DashboardPage"/> class.
    /// </summary>
    public DashboardPage()
    {
        // Builds the XAML tree; the ViewModelLocator attached property there supplies the binding
        // context.
        InitializeComponent();
    }
}
