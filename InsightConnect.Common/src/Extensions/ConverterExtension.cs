/*
 * Converts between raw byte fields of tool messages and .NET values. GetValue copies a slice of a
 * reply, can reverse its byte order, and decodes it according to the requested type. The private
 * GetBytesFrom helpers build the Version and DateTime byte layouts that GetValue reads back, so
 * each pair has to change together.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace InsightConnect.Common.Extensions
{
    public static partial class ConverterExtension
    {
        /// <summary>
        /// Copies length bytes starting at sourceIndex, so the slice must lie inside response or
        /// Array.Copy throws; fixed-size types also need enough bytes for their decoder, e.g. 4 for
        /// int or Version and 7 for DateTime.
        /// </summary>
        public static T GetValue<T>(this byte[] response, int sourceIndex, int length, bool isReverseResponse = false)
        {
            var bytes = new byte[length];
            Array.Copy(response, sourceIndex, bytes, 0, length);
            object convertedValue = default(T);

            // Flips the whole slice before decoding: on a little-endian host, bytes 34 12 read as
            // ushort 0x1234 normally and 0x3412 when reversed.
            if (isReverseResponse)
            {
                bytes = Enumerable.Reverse(bytes).ToArray();
            }

            if (typeof(T) == typeof(byte))
            {
                // Only the first byte is used, whatever length is.
                convertedValue = bytes[0];
            }
            else if (typeof(T) == typeof(bool))
            {
                convertedValue = BitConverter.ToBoolean(bytes, 0);
            }
            else if (typeof(T) == typeof(char))
            {
                convertedValue = BitConverter.ToChar(bytes, 0);
            }
            else if (typeof(T) == typeof(ushort))
            {
                convertedValue = BitConverter.ToUInt16(bytes, 0);
            }
            else if (typeof(T) == typeof(int))
            {
                convertedValue = BitConverter.ToInt32(bytes, 0);
            }
            else if (typeof(T) == typeof(uint))
            {
                convertedValue = BitConverter.ToUInt32(bytes, 0);
            }
            else if (typeof(T) == typeof(float))
            {
                // Floats are always read as little-endian, reversed only on a big-endian host,
                // while the integer branches follow host byte order.
                convertedValue = BitConverter.ToSingle(BitConverter.IsLittleEndian ? bytes : Enumerable.Reverse(bytes).ToArray(), 0);
            }
            else if (typeof(T) == typeof(string))
            {
                // Strips the trailing NUL padding of fixed-width text fields; other whitespace
                // stays.
                convertedValue = Encoding.UTF8.GetString(bytes).TrimEnd('\0');
            }
            else if (typeof(T) == typeof(Version))
            {
                // Byte 3 becomes Major and byte 0 becomes Revision, the reverse of the order
                // GetBytesFromVersion writes.
                convertedValue = new Version(bytes[3], bytes[2], bytes[1], bytes[0]);
            }
            else if (typeof(T) == typeof(DateTime))
            {
                try
                {
                    // Layout: bytes 0-1 hold the year as a ushort, then 2 hour, 3 minute, 4
                    // second, 5 day, 6 month; an eighth byte, if present, is not read.
                    convertedValue = new DateTime(
                        GetValue<ushort>(bytes, 0, 2),
                        bytes[6],
                        bytes[5],
                        bytes[2],
                        bytes[3],
                        bytes[4]);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Impossible field values, such as month 13, give DateTime.MinValue instead of
                    // an exception.
                    convertedValue = DateTime.MinValue;
                }
            }
            else if (typeof(T) == typeof(byte[]))
            {
                convertedValue = bytes;
            }
            else if (typeof(T) == typeof(IPAddress))
            {
                // Four bytes give an IPv4 address and sixteen an IPv6 one; IPAddress rejects other
                // lengths.
                convertedValue = new IPAddress(bytes);
            }
            else if (typeof(T) == typeof(char[]))
            {
                convertedValue = Encoding.UTF8.GetString(bytes).ToCharArray();
            }
            else if (typeof(T) == typeof(long))
            {
                convertedValue = BitConverter.ToInt64(bytes, 0);
            }
            else
                throw new NotImplementedException($"of type {convertedValue?.GetType()}");
            // Every branch has already stored a value of type T, boxed as object, so this only
            // hands it back as T.
            return (T)Convert.ChangeType(convertedValue, typeof(T));
        }

        /// <summary>
        /// Writes Revision, Build, Minor, Major, the order GetValue&lt;Version&gt; reads from bytes
        /// 0 to 3.
        /// </summary>
        private static byte[] GetBytesFromVersion(Version versionVal)
        {
            return new byte[]
            {
                (byte)versionVal.Revision, (byte)versionVal.Build, (byte)versionVal.Minor, (byte)versionVal.Major
            };
        }

        /// <summary>
        /// Produces the eight-byte layout GetValue&lt;DateTime&gt; reads: year in the first two
        /// bytes, then hour, minute, second, day, month, and a last byte set to 255.
        /// </summary>
        private static byte[] GetBytesFromDateTime(DateTime dateTime)
        {
            var year = GetBytes((ushort)dateTime.Year);

            return new byte[]
            {
                year[0], year[1], (byte)dateTime.Hour, (byte)dateTime.Minute, (byte)dateTime.Second,
                (byte)dateTime.Day, (byte)dateTime.Month, byte.MaxValue
            };
        }
    }
}
