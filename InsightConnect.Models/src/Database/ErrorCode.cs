/*
 * Code and value pair stored in the ErrorCode table, read from JSON under the names Code and
 * Value.
 */
using System.Text.Json.Serialization;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.Models.Database
{
    public class ErrorCode : IBaseDbModel
    {
        public int Id { get; set; }

        [JsonPropertyName("Code")]
        public string Code { get; set; }

        [JsonPropertyName("Value")]
        public string Value { get; set; }

        public string GetInsertSql()
        {
            return "INSERT INTO ErrorCode (Code, Value) VALUES (?, ?)";
        }

        /// <summary>
        /// The order must match the placeholders: Code first, then Value.
        /// </summary>
        public object[] GetInsertParameters()
        {
            return [Code, Value];
        }

        /// <summary>
        /// Unlike insert, update rewrites both columns and binds Id last, to fill the third
        /// placeholder.
        /// </summary>
        public string GetUpdateSql()
        {
            return "UPDATE ErrorCode SET Code = ?, Value = ? WHERE Id = ?";
        }

        public object[] GetUpdateParameters()
        {
            return [Code, Value, Id];
        }
    }
}
