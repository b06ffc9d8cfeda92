/*
 * Page code-behind that only loads its XAML-declared layout on construction.
 */
namespace InsightConnect.Pages.Revolution.ToolSetup
{
    public partial class RtsGeneralSetupPage : BasePage
    {
        public RtsGeneralSetupPage()
        {
            InitializeComponent();
        }
    }
}
