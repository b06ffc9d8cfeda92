/*
 * Page class whose constructor builds its XAML-declared visual tree.
 */
namespace InsightConnect.Pages.ToolSetup
{
    public partial class PasscodeSetupPage : BasePage
    {
        public PasscodeSetupPage()
        {
            // Must run before any code touches elements named in XAML.
            InitializeComponent();
        }
    }
}
