/*
 * Groups one virtual mode's setup: a common setting, a step list that starts empty, a reverse
 * step, and tool type, rated torque and system choices.
 */
using InsightConnect.Models.PageParsers.QX.Pset;
using System.Collections.Generic;

namespace InsightConnect.Models.UiModels
{
    public class VirtualMode
    {
        public VirtualMode()
        {
            Steps = new List<PsetStep>();
        }

        public CommonSetting CommonSetting { get; set; }
        public List<PsetStep> Steps { get; set; }
        public PsetStep ReverseStep { get; set; }
        public TitleId ToolType { get; set; }
        public TitleId RatedTorque { get; set; }
        public TitleId System { get; set; }
    }
}
