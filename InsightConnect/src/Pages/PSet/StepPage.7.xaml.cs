using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

/// <summary>
/// Page for editing a single step.
/// </summary>
public partial class StepPage : BasePage
{
    /// <summary>
    /// Parameterless constructor, so the page can be created without arguments.
    /// </summary>
    public StepPage() : base()
    {
        // Loads the XAML layout; the named elements are unset until this runs.
        InitializeComponent();
    }
}
