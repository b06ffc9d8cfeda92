namespace InsightConnect.Pages.PSet;

using InsightConnect.ViewModels.PSet;

/// <summary>
/// Page to edit the reverse parameter.
/// </summary>
public partial class ReverseParameterPage : BasePage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReverseParameterPage"/> class.
    /// </summary>
    /// <param name="viewModel">
    /// The view model associated with this page.
    /// </param>
    public ReverseParameterPage(ReverseParameterPageViewModel viewModel)
        : base(viewModel) =>
#pragma warning disable MA0056 // Do not call overridable members in constructor
        this.InitializeComponent();
#pragma warning restore MA0056 // Do not call overridable members in constructor
}
