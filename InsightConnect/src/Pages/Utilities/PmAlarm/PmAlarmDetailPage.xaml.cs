/*
 * Page code-behind whose only logic is building the elements declared in its XAML markup.
 */
using InsightConnect.ViewModels.Utilities.PmAlarm;

namespace InsightConnect.Pages.Utilities.PmAlarm;

public partial class PmAlarmDetailPage : BasePage
{
    public PmAlarmDetailPage() => InitializeComponent();
}
