/*
 * Page type deriving from BasePage whose only behaviour is loading its compiled XAML markup.
 */
namespace InsightConnect.Pages.About;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AboutPage : BasePage
{
    public AboutPage()
    {
        // Builds the controls declared in the XAML before the page is shown.
        InitializeComponent();
    }
}
