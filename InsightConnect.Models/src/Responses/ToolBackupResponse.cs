/*
 * Bundles one tool backup: current status, a list of Pset responses, a FactoryA, and general and
 * radio settings; Psets starts null, unlike PsetResponse.Steps.
 */
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using System.Collections.Generic;

namespace InsightConnect.Models.Responses
{
    public class ToolBackupResponse
    {
        public CurrentStatus CurrentStatus { get; set; }

        public List<PsetResponse> Psets { get; set; }

        public FactoryA FactoryA { get; set; }

        public GeneralSetting GeneralSetting { get; set; }

        public RadioSetting RadioSetting { get; set; }
    }
}
