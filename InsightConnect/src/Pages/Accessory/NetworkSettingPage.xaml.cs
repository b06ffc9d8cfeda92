/*
 * Page code-behind that only builds the page from its XAML markup.
 */
namespace InsightConnect.Pages.Accessory
{
    public partial class NetworkSettingPage
    {
        public NetworkSettingPage()
        {
            // Creates the XAML-declared elements, so code using them must come after.
            InitializeComponent();
        }
    }
}
