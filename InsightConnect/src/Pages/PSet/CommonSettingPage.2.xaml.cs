/*
 * Builds a page whose XAML bindings resolve against the view model passed to its constructor,
 * which also goes to the base page.
 */
namespace InsightConnect.Pages.PSet;

using InsightConnect.Models;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.PSet;
using InsightConnect.Models.UiModels;
using Microsoft.Maui.Controls.Shapes;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class CommonSettingPage : BasePage
{
    public CommonSettingPage(CommonSettingPageViewModel commonSettingPageViewModel)
         : base(commonSettingPageViewModel)
    {
        // XAML compilation is skipped, so this parses the markup at runtime.
        this.InitializeComponent();
        // Set after the markup loads, so all its bindings read from this view model.
        this.BindingContext = commonSettingPageViewModel;
    }
}
