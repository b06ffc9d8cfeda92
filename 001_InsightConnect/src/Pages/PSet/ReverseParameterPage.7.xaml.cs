namespace InsightConnect.Pages.PSet;

public partial class ReverseParameterPage : BasePage
{
}
