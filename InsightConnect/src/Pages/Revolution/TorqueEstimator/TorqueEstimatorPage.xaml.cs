using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Revolution.TorqueEstimator;

namespace InsightConnect.Pages.Revolution.TorqueEstimator;

/// <summary>
///     Estimates torque levels for a tool model, bolt size and target torque and applies the chosen level to the tool.
/// </summary>
public partial class TorqueEstimatorPage : BasePage
{
    /// <summary>
    /// The binding context comes from ViewModelLocator in the XAML, so none is assigned here.
    /// </summary>
    public TorqueEstimatorPage()
    {
        InitializeComponent();
    }
}
