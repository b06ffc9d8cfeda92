/*
 * Code-behind for the technical support page; construction only loads its compiled XAML.
 */
using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.About;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TechnicalSupportPage : BasePage
{
    public TechnicalSupportPage()
    {
        InitializeComponent();
    }
}
