using System.Collections;
using System.Net;
using System.Reflection;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// The one frame codec of the RTS and Clutch tools; every parser of both families and the simulated
/// tool build and read their bytes here.
/// <para/>
/// Frame: <c>0xAA · length · version · id · packet id · payload · crc · 0x55</c>.
/// <list type="bullet">
/// <item>[0] <see cref="ToolConstants.RTS_StartByte"/>; [^1] <see cref="ToolConstants.RTS_EndByte"/>.</item>
/// <item>[1] length of the whole frame, start and end bytes included (payload + 7, at most 255).</item>
/// <item>[2] <see cref="MessageVersion"/>; [4] <see cref="PacketId"/>: every message fits one frame.</item>
/// <item>[3] the <c>MessageId</c>; the reply carries the same id with the high bit set (<c>MessageAckId</c>).</item>
/// <item>[5..^2] payload, from <see cref="ToolConstants.EorResponseParseStartIndex"/>.</item>
/// <item>[^2] checksum: the 8-bit sum of bytes [1] to the last payload byte, truncated to one byte.</item>
/// </list>
/// Payloads: a get request carries its selector (pset number, page number, alarm code, log number,
/// cycle location) or nothing; a set request and a get reply carry the whole model; a set reply carries
/// <c>ushort Status</c>, 0 meaning success.
/// <para/>
/// Model layout: the properties the model class itself declares, in declaration order, that have a
/// public setter. Widths are those of their .NET types (bool and byte 1, ushort 2, int, uint and float 4,
/// long 8, an enum its underlying type, Version 4, DateTime 8, IPAddress 4), encoded as
/// <see cref="ConverterExtension"/> does; string, char[] and byte[] are one length byte and their UTF-8
/// or raw bytes; a list is one count byte and its items; any other class (ToolLog, WiFiSetting) is its own
/// fields in place.
/// </summary>
public static class RtsFrameCodec
{
    public const byte MessageVersion = 1;
    public const byte PacketId = 0;

    /// <summary>
    /// Start, length, version, id and packet id before the payload; checksum and end byte after it.
    /// </summary>
    private const int FrameOverhead = 7;

    private static readonly Dictionary<Type, (int Width, Func<byte[], int, object> Read)> FixedWidthTypes = new()
    {
        [typeof(bool)] = (1, (bytes, index) => bytes.GetValue<bool>(index, 1)),
        [typeof(byte)] = (1, (bytes, index) => bytes.GetValue<byte>(index, 1)),
        [typeof(ushort)] = (2, (bytes, index) => bytes.GetValue<ushort>(index, 2)),
        [typeof(int)] = (4, (bytes, index) => bytes.GetValue<int>(index, 4)),
        [typeof(uint)] = (4, (bytes, index) => bytes.GetValue<uint>(index, 4)),
        [typeof(float)] = (4, (bytes, index) => bytes.GetValue<float>(index, 4)),
        [typeof(long)] = (8, (bytes, index) => bytes.GetValue<long>(index, 8)),
        [typeof(Version)] = (4, (bytes, index) => bytes.GetValue<Version>(index, 4)),
        [typeof(DateTime)] = (8, (bytes, index) => bytes.GetValue<DateTime>(index, 8)),
        [typeof(IPAddress)] = (4, (bytes, index) => bytes.GetValue<IPAddress>(index, 4)),
    };

    public static byte[] Build(byte messageId, byte[] payload)
    {
        var frame = new byte[payload.Length + FrameOverhead];
        frame[0] = ToolConstants.RTS_StartByte;
        frame[1] = checked((byte)frame.Length);
        frame[2] = MessageVersion;
        frame[3] = messageId;
        frame[4] = PacketId;
        payload.CopyTo(frame, ToolConstants.EorResponseParseStartIndex);
        frame[^2] = GetChecksum(frame);
        frame[^1] = ToolConstants.RTS_EndByte;
        return frame;
    }

    public static byte GetChecksum(byte[] frame)
    {
        byte checksum = 0;
        for (var i = 1; i < frame.Length - 2; i++)
            checksum += frame[i];
        return checksum;
    }

    public static byte[] GetPayload(byte[] frame) => frame[ToolConstants.EorResponseParseStartIndex..^2];

    /// <summary>
    /// Gives the localization key of the first fault of a reply, or null for a well-formed reply with the expected id.
    /// </summary>
    public static string? GetErrorKey(byte[]? response, byte expectedId)
    {
        if (response is null)
            return LocalizationKeys.Error_Response_NoResponse;
        if (response.Length < FrameOverhead || response[0] != ToolConstants.RTS_StartByte
            || response[1] != response.Length || response[^1] != ToolConstants.RTS_EndByte)
            return LocalizationKeys.Error_Response_Invalid;
        if (response[^2] != GetChecksum(response))
            return LocalizationKeys.Error_Response_Checksum_Failed;
        return response[3] == expectedId ? null : LocalizationKeys.Error_Response_Unrecognized;
    }

    /// <summary>
    /// Copies the frame fields of <paramref name="frame"/> into <paramref name="message"/>.
    /// </summary>
    public static T SetFrameFields<T>(T message, byte[] frame) where T : BaseRtsMessage
    {
        message.StartByte = frame[0];
        message.MessageLength = frame[1];
        message.MessageVersion = frame[2];
        message.MessageId = frame[3];
        message.PacketId = frame[4];
        message.Crc = frame[^2];
        message.EndByte = frame[^1];
        return message;
    }

    /// <summary>
    /// Reads the status of a set reply; <see cref="BaseRtsSetResponse.IsSuccess"/> is a zero status.
    /// </summary>
    public static T ReadStatus<T>(T response, byte[] frame) where T : BaseRtsSetResponse
    {
        response.Status = frame.GetValue<ushort>(ToolConstants.EorResponseParseStartIndex, 2);
        response.IsSuccess = response.Status == 0;
        return SetFrameFields(response, frame);
    }

    public static byte[] Write(object model, Func<PropertyInfo, bool>? isField = null)
    {
        List<byte> payload = [];
        WriteFields(payload, model, isField ?? (_ => true));
        return [.. payload];
    }

    public static T Read<T>(T model, byte[] frame, Func<PropertyInfo, bool>? isField = null) where T : BaseRtsMessage
    {
        var index = ToolConstants.EorResponseParseStartIndex;
        ReadFields(model, frame, ref index, isField ?? (_ => true));
        return SetFrameFields(model, frame);
    }

    private static IEnumerable<PropertyInfo> GetFields(Type type, Func<PropertyInfo, bool> isField) =>
        type == typeof(BaseRtsMessage) || type == typeof(BaseRtsSetResponse)
            ? []
            : type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                  .Where(p => p.SetMethod?.IsPublic == true && isField(p))
                  .OrderBy(p => p.MetadataToken);

    private static void WriteFields(List<byte> payload, object model, Func<PropertyInfo, bool> isField)
    {
        foreach (var property in GetFields(model.GetType(), isField))
            WriteValue(payload, property.PropertyType, property.GetValue(model), isField);
    }

    private static void WriteValue(List<byte> payload, Type type, object? value, Func<PropertyInfo, bool> isField)
    {
        if (type.IsEnum)
        {
            type = Enum.GetUnderlyingType(type);
            value = Convert.ChangeType(value, type);
        }

        if (FixedWidthTypes.TryGetValue(type, out var fixedWidth))
        {
            // Null (a Version or IPAddress not set) is written as zeros.
            var bytes = new byte[fixedWidth.Width];
            var encoded = value.GetBytes();
            Array.Copy(encoded, bytes, Math.Min(encoded.Length, bytes.Length));
            payload.AddRange(bytes);
        }
        else if (type == typeof(string) || type == typeof(char[]) || type == typeof(byte[]))
        {
            var encoded = value.GetBytes();
            payload.Add(checked((byte)encoded.Length));
            payload.AddRange(encoded);
        }
        else if (typeof(IEnumerable).IsAssignableFrom(type))
        {
            var items = ((IEnumerable?)value ?? Array.Empty<object>()).Cast<object>().ToList();
            payload.Add(checked((byte)items.Count));
            foreach (var item in items)
                WriteValue(payload, type.GetGenericArguments()[0], item, isField);
        }
        else
        {
            WriteFields(payload, value ?? Activator.CreateInstance(type)!, isField);
        }
    }

    private static void ReadFields(object model, byte[] frame, ref int index, Func<PropertyInfo, bool> isField)
    {
        foreach (var property in GetFields(model.GetType(), isField))
            property.SetValue(model, ReadValue(property.PropertyType, frame, ref index, property.GetValue(model), isField));
    }

    private static object? ReadValue(Type type, byte[] frame, ref int index, object? current, Func<PropertyInfo, bool> isField)
    {
        if (type.IsEnum)
            return Enum.ToObject(type, ReadValue(Enum.GetUnderlyingType(type), frame, ref index, null, isField)!);

        if (FixedWidthTypes.TryGetValue(type, out var fixedWidth))
        {
            var value = fixedWidth.Read(frame, index);
            index += fixedWidth.Width;
            return value;
        }

        if (type == typeof(string) || type == typeof(char[]) || type == typeof(byte[]))
        {
            int length = frame[index++];
            index += length;
            return type == typeof(string) ? frame.GetValue<string>(index - length, length)
                : type == typeof(char[]) ? frame.GetValue<char[]>(index - length, length)
                : frame.GetValue<byte[]>(index - length, length);
        }

        if (typeof(IEnumerable).IsAssignableFrom(type))
        {
            var itemType = type.GetGenericArguments()[0];
            var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType))!;
            for (int count = frame[index++]; count > 0; count--)
                items.Add(ReadValue(itemType, frame, ref index, null, isField));
            return items;
        }

        var nested = current ?? Activator.CreateInstance(type)!;
        ReadFields(nested, frame, ref index, isField);
        return nested;
    }
}
