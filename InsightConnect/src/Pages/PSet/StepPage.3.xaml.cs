/*
 * Loads the page's XAML components, then binds them to a view model that holds this page.
 */
using InsightConnect.Common;
using InsightConnect.Interfaces;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

public partial class StepPage
{
    public StepPage(IBaseSetupValidationUtils baseSetupUtils)
    {
        InitializeComponent();
        // XAML bindings without an explicit source resolve against this view model.
        BindingContext = new StepPageViewModel(this);
    }
}
