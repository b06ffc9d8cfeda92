/*
 * Groups one Pset's start page, common setting, ordered step list and a separate reverse step.
 */
using InsightConnect.Models.PageParsers.QX.Pset;
using System.Collections.Generic;

namespace InsightConnect.Models.Responses
{
    public class PsetResponse
    {
        public PsetResponse()
        {
            // Steps starts as an empty list, so callers can add to it without a null check.
            Steps = new List<PsetStep>();
        }

        public int StartPage { get; set; }
        public CommonSetting CommonSetting { get; set; }
        public List<PsetStep> Steps { get; set; }
        public PsetStep Reverse { get; set; }
    }
}
