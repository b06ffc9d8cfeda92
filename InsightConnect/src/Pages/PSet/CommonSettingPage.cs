using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.PSet;

[XamlCompilation (XamlCompilationOptions.Compile)]
public partial class CommonSettingPage : global::InsightConnect.Pages.BasePage
{
}
