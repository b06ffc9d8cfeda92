namespace InsightConnect.Pages.Utilities;

using ViewModels.Utilities;

/// <summary>Displays the functionality associated with the <see cref="WifiCertificatePageViewModel"/>.</summary>
public partial class WifiCertificatePage
{
    /// <summary>Initializes a new instance of the <see cref="WifiCertificatePage"/> class.</summary>
    public WifiCertificatePage()
    {
        // Builds the markup tree; the binding context is set by ViewModelLocator in the XAML.
        InitializeComponent();
    }
}
