/*
 * Page whose constructor builds its XAML-declared interface through InitializeComponent.
 */
using InsightConnect.ViewModels.ToolSetup;

namespace InsightConnect.Pages.ToolSetup
{
    public partial class AvailableWifiPage : BasePage
    {
        public AvailableWifiPage()
        {
            InitializeComponent();
        }
    }
}
