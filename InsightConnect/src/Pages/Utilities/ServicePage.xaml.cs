using ViewModelLocator = InsightConnect.Services.ViewModelLocator;

namespace InsightConnect.Pages.Utilities;

/// <summary>
/// Standalone page to enable users to import files
/// </summary>
public partial class ServicePage : BasePage
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ServicePage"/> class.
	/// </summary>
	public ServicePage()
	{
		// Loads the XAML, where ViewModelLocator attaches the ServicePageViewModel that the
		// bindings use.
		InitializeComponent();
	}
}
