/*
 * Page whose XAML is parsed at runtime, since build-time compilation is skipped.
 */
namespace InsightConnect.Pages.VirtualMode
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ToolConfiguratorPage : BasePage
    {
        public ToolConfiguratorPage()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
