using InsightConnect.ViewModels.ToolLog;

namespace InsightConnect.Pages.ToolLog;

/// <summary>
/// This class contains all the functionality related to the Tool log Page.
/// </summary>
public partial class ToolLogPage : BasePage
{
    /// <summary>
    /// Binding context comes from ViewModelLocator in the XAML, not from this constructor.
    /// </summary>
    public ToolLogPage()
    {
        InitializeComponent();
    }
}
