/*
 * One log row for display: event code, date-time text and description, all stored as strings.
 */
namespace InsightConnect.Models.UiModels
{
    public class ToolLogUiModel
    {
        public string EventCode { get; set; }
        public string DateTime { get; set; }
        public string Description { get; set; }
    }
}
