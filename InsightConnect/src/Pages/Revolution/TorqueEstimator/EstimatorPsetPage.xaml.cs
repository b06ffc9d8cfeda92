/*
 * Page constructor loads the XAML-defined layout for this torque-estimator page.
 */
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.Revolution.TorqueEstimator;

namespace InsightConnect.Pages.Revolution.TorqueEstimator;

public partial class EstimatorPsetPage : BasePage
{
	public EstimatorPsetPage()
	{
		// Builds the markup's controls, which can't be used until this runs.
		InitializeComponent();
    }
}
