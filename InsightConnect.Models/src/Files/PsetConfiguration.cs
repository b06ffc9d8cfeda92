/*
 * JSON shapes that hold a tool's pset data as raw byte arrays. PsetConfiguration wraps one Pset
 * with status and FactoryA bytes, and ToolBackup reuses Pset in a list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace InsightConnect.Models.Files
{

    public class Pset
    {
        [JsonPropertyName("StartPageId")] public int StartPageId { get; set; }
        [JsonPropertyName("Common")] public byte[] Common { get; set; }
        /// <summary>
        /// Each step is its own byte array, unlike the single Common and Reverse blocks.
        /// </summary>
        [JsonPropertyName("Steps")] public IEnumerable<byte[]> Steps { get; set; }
        [JsonPropertyName("Reverse")] public byte[] Reverse { get; set; }
    }

    public class PsetConfiguration
    {
        [JsonPropertyName("CurrentStatus")] public byte[] CurrentStatus { get; set; }
        [JsonPropertyName("Pset")] public Pset Pset { get; set; }
        [JsonPropertyName("FactoryA")] public byte[] FactoryA { get; set; }
    }
}
