/*
 * JSON backup shape for a whole tool: status, factory, general and radio settings as raw bytes,
 * plus a list of structured Pset objects.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace InsightConnect.Models.Files
{
    public class ToolBackup
    {
        [JsonPropertyName("CurrentStatus")] public byte[] CurrentStatus { get; set; }

        [JsonPropertyName("Psets")] public List<Pset> Psets { get; set; }

        [JsonPropertyName("FactoryA")] public byte[] FactoryA { get; set; }

        [JsonPropertyName("GeneralSettings")] public byte[] GeneralSettings { get; set; }

        [JsonPropertyName("RadioSettings")] public byte[] RadioSettings { get; set; }
    }
}
