/*
 * Turns a value into bytes by matching its runtime type, with the byte order and text encoding
 * fixed per type so that GetValue can read them back. Unlisted types throw rather than fall back
 * to a generic encoding.
 */
using System;
using System.Net;
using System.Text;

namespace InsightConnect.Common.Extensions
{
    public static partial class ConverterExtension
    {
        /// <summary>
        /// Encodes a value the way <see cref="GetValue{T}"/> reads it back: integers in host byte
        /// order, floats little-endian, strings as UTF-8, Version and DateTime in the tool layout.
        /// </summary>
        public static byte[] GetBytes<T>(this T value)
        {
            switch (value)
            {
                // A null value gives an empty array, not an exception.
                case null:
                    return [];
                // A byte needs no ordering and is returned as one element.
                case byte byteVal:
                    return [byteVal];
                case bool boolVal:
                    return BitConverter.GetBytes(boolVal);
                case char charVal:
                    return BitConverter.GetBytes(charVal);
                case ushort ushortVal:
                    return BitConverter.GetBytes(ushortVal);
                case int intVal:
                    return BitConverter.GetBytes(intVal);
                case uint uintVal:
                    return BitConverter.GetBytes(uintVal);
                case long longVal:
                    return BitConverter.GetBytes(longVal);
                case float floatVal:
                    var floatBytes = BitConverter.GetBytes(floatVal);
                    // BitConverter follows the host's byte order. Only floats are reversed on
                    // big-endian hosts, so float output is little-endian on every host.
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(floatBytes);
                    return floatBytes;
                case string stringVal:
                    return Encoding.UTF8.GetBytes(stringVal);
                case Version versionVal:
                    return GetBytesFromVersion(versionVal);
                case DateTime dateTimeVal:
                    return GetBytesFromDateTime(dateTimeVal);
                // The caller's array itself is returned, so changing the result changes the input.
                case byte[] bytesVal:
                    return bytesVal;
                case IPAddress ipVal:
                    return ipVal.GetAddressBytes();
                case char[] charsVal:
                    return Encoding.UTF8.GetBytes(charsVal);
                default:
                    // Types such as short, ulong or double reach this case and throw.
                    throw new NotImplementedException($"of type {value.GetType()}");
            }
        }
    }
}
