/*
 * JSON shape that pairs one raw pset byte block with raw tool-info bytes.
 */
using System.Text.Json.Serialization;

namespace InsightConnect.Models.Files.Revolution
{
    public class RtsPsetConfiguration
    {
        [JsonPropertyName("Pset")] public byte[] Pset { get; set; }
        [JsonPropertyName("ToolInfo")] public byte[] ToolInfo { get; set; }
    }
}
