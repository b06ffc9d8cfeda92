/*
 * JSON backup shape that holds tool-info bytes, one byte array per pset, and a tool-settings byte
 * array.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace InsightConnect.Models.Files.Revolution
{
    public class RtsToolBackup
    {
        [JsonPropertyName("ToolInfo")] public byte[] ToolInfo { get; set; }
        [JsonPropertyName("Psets")] public IEnumerable<byte[]> Psets { get; set; }
        [JsonPropertyName("ToolSetting")] public byte[] ToolSetting { get; set; }
    }
}
