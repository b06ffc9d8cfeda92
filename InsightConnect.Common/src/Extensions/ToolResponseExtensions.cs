/*
 * Reads and writes fields in tool message buffers, where each field is given as an
 * offset-and-length tuple measured from a start index.
 */
using System;
using InsightConnect.Common.Extensions;

namespace InsightConnect.Common.Extensions
{
    public static class ToolResponseExtensions
    {
        /// <summary>
        /// The value's bytes go into a zero-filled buffer of the field's width, so shorter
        /// encodings are padded with zeros and longer ones are cut; e.g. tuple (2, 4) with
        /// startIndex 7 writes bytes 9 to 12.
        /// </summary>
        public static void SetValueToResponse<T>(this byte[] destinationArray, in T value,
            in (int SourceIndex, int Length) tuple, in int startIndex)
        {
            var byteValue = new byte[tuple.Length];
            var bytes = ConverterExtension.GetBytes(value);

            Array.Copy(bytes, 0, byteValue, 0, Math.Min(tuple.Length, bytes.Length));
            Array.Copy(byteValue, 0, destinationArray, tuple.SourceIndex + startIndex, tuple.Length);
        }

        public static T GetValueFromResponse<T>(this byte[] response, in (int SourceIndex, int Length) tuple,
            in int startIndex, bool isReverseResponse = false)
        {
            // Reads from the same offset SetValueToResponse writes to, so one tuple describes a
            // field in both directions.
            return response.GetValue<T>(tuple.SourceIndex + startIndex, tuple.Length, isReverseResponse);
        }
    }
}
