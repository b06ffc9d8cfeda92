/*
 * Defines a page on the shared base page whose constructor loads its XAML layout.
 */
namespace InsightConnect.Pages.Utilities.PmAlarm;

public partial class PmAlarmPage : InsightConnect.Pages.BasePage
{
    public PmAlarmPage()
    {
        InitializeComponent();
    }
}
