/*
 * Code-behind for a BasePage-derived page; its constructor only loads the paired XAML markup.
 */
namespace InsightConnect.Pages.Revolution.VirtualMode
{
    public partial class RtsVirtualPsetPage : InsightConnect.Pages.BasePage
    {
        public RtsVirtualPsetPage()
        {
            InitializeComponent();
        }
    }
}
