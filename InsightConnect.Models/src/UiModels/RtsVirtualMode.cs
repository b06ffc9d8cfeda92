/*
 * Groups a tool type choice, tool information and an RTS Pset into one object.
 */
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Models.UiModels
{
    public class RtsVirtualMode
    {
        public TitleId ToolType { get; set; }
        public ToolInformation ToolInformation { get; set; }
        public RtsPset RtsPset { get; set; }
    }
}
