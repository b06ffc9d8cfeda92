using System.Collections;
using System.Collections.ObjectModel;
using System.Net;
using System.Reflection;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.Base;

/// <summary>
/// Reads and writes one QX page model. The 64 data bytes hold the model's own properties (not the
/// <see cref="QXBasePage"/> header, not the raw Response) in the order the model declares them, packed from data byte 0:
/// byte 1, ushort 2, int/uint/float 4, long 8 (as <see cref="ConverterExtension"/> encodes them); an enum 1 byte;
/// Version and IPAddress 4; DateTime 7 (year ushort, hour, minute, second, day, month); a run of consecutive bool
/// properties shares one byte, one bit each from bit 0. Strings (UTF-8, zero-padded), byte arrays and lists (one byte
/// per item, 0xFF in an empty slot) take the width the parser gives (<see cref="GetWidth"/>); a property with width 0
/// is not in the page. Bytes after the last field keep what the model's Response held when a page is written back.
/// </summary>
public abstract class QxPageParser<TPage> : QxBaseParser<TPage> where TPage : QXBasePage
{
    private static readonly MethodInfo GetValueMethod = typeof(ToolResponseExtensions).GetMethod(nameof(ToolResponseExtensions.GetValueFromResponse))!;

    private List<(PropertyInfo Property, int Offset, int Width, int Bit)>? _fields;

    #region Public Methods

    public override object Parse(byte[] response, bool isSetPack)
    {
        var ctor = typeof(TPage).GetConstructor([typeof(ReadOnlyCollection<byte>)]);
        var page = ReadHeader(ctor is null ? Activator.CreateInstance<TPage>() : (TPage)ctor.Invoke([Array.AsReadOnly(response)]), response);
        if (DataStartIndex == ToolConstants.ResponseParseStartIndex && response.Length >= DataStartIndex)
            page.PageId = response.GetValueFromResponse<ushort>((HeaderSize, 2), 0);
        if (response.Length >= DataStartIndex + ToolConstants.PageDataSize)
            ReadData(page, response, DataStartIndex);
        return page;
    }

    #endregion Public Methods

    #region Protected Methods

    /// <summary>
    /// Where the page data starts in a reply.
    /// </summary>
    protected virtual int DataStartIndex => ToolConstants.ResponseParseStartIndex;

    protected override MessageId GetRequestId(bool isSetPack) => isSetPack ? MessageId.SetPage : MessageId.GetPage;

    protected override int GetResponseBodySize(bool isSetPack) => isSetPack ? 2 : 2 + ToolConstants.PageDataSize;

    protected override byte[] GetRequestBody(IToolPage page, bool isSetPack)
    {
        var model = (TPage)page;
        var body = new byte[isSetPack ? 2 + ToolConstants.PageDataSize : 2];
        body.SetValueToResponse(model.PageId, (0, 2), 0);
        if (!isSetPack)
            return body;

        if (typeof(TPage).GetProperty("Response")?.GetValue(model) is IReadOnlyList<byte> response
            && response.Count >= ToolConstants.ResponseParseStartIndex + ToolConstants.PageDataSize)
        {
            for (var i = 0; i < ToolConstants.PageDataSize; i++)
                body[2 + i] = response[ToolConstants.ResponseParseStartIndex + i];
        }
        WriteData(model, body, 2);
        return body;
    }

    protected override bool IsExpectedReply(byte[] response, IToolPage page) =>
        page is not IQXPage qxPage || response.GetValueFromResponse<ushort>((HeaderSize, 2), 0) == qxPage.PageId;

    /// <summary>
    /// Width of a property in the page; the default is the width of its type, 0 where the type has none.
    /// </summary>
    protected virtual int GetWidth(PropertyInfo property)
    {
        var type = property.PropertyType;
        return type.IsEnum ? 1 : Type.GetTypeCode(type) switch
        {
            TypeCode.Boolean or TypeCode.Byte => 1,
            TypeCode.UInt16 => 2,
            TypeCode.Int32 or TypeCode.UInt32 or TypeCode.Single => 4,
            TypeCode.Int64 => 8,
            TypeCode.DateTime => 7,
            _ => type == typeof(Version) || type == typeof(IPAddress) ? 4 : 0
        };
    }

    protected virtual void ReadData(TPage page, byte[] response, int startIndex) => ReadFields(page, response, startIndex);

    protected virtual void WriteData(TPage page, byte[] data, int startIndex) => WriteFields(page, data, startIndex);

    /// <summary>
    /// The layout of <paramref name="type"/> (the page type when null) by the rules above.
    /// </summary>
    protected List<(PropertyInfo Property, int Offset, int Width, int Bit)> GetFields(Type? type = null)
    {
        if (type is null && _fields is not null)
            return _fields;

        var fields = new List<(PropertyInfo, int, int, int)>();
        int offset = 0, bit = 8;
        foreach (var property in (type ?? typeof(TPage)).GetProperties()
                     .Where(p => p.DeclaringType != typeof(QXBasePage) && p.CanWrite && p.Name != "Response")
                     .OrderBy(p => p.MetadataToken))
        {
            var width = GetWidth(property);
            if (width == 0)
                continue;

            if (property.PropertyType == typeof(bool))
            {
                if (bit == 8)
                    (bit, offset) = (0, offset + 1);
                fields.Add((property, offset - 1, 1, bit++));
                continue;
            }

            fields.Add((property, offset, width, -1));
            (bit, offset) = (8, offset + width);
        }

        return type is null ? _fields = fields : fields;
    }

    protected void ReadFields(object target, byte[] response, int startIndex, Type? type = null)
    {
        foreach (var (property, offset, width, bit) in GetFields(type))
        {
            var propertyType = property.PropertyType;
            var first = response[startIndex + offset];
            object? value;
            if (bit >= 0)
                value = (first >> bit & 1) == 1;
            else if (propertyType.IsEnum)
                value = Enum.ToObject(propertyType, first);
            else if (propertyType.IsGenericType)
            {
                var itemType = propertyType.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType))!;
                foreach (var item in response.Skip(startIndex + offset).Take(width).Where(b => b != byte.MaxValue))
                    list.Add(itemType.IsEnum ? Enum.ToObject(itemType, item) : Convert.ChangeType(item, itemType));
                value = list;
            }
            else
                value = GetValueMethod.MakeGenericMethod(propertyType).Invoke(null, [response, (offset, width), startIndex, false]);
            property.SetValue(target, value);
        }
    }

    protected void WriteFields(object source, byte[] data, int startIndex, Type? type = null)
    {
        foreach (var (property, offset, width, bit) in GetFields(type))
        {
            var value = property.GetValue(source);
            if (bit >= 0)
            {
                var mask = (byte)(1 << bit);
                data[startIndex + offset] = (byte)(value is true ? data[startIndex + offset] | mask : data[startIndex + offset] & ~mask);
                continue;
            }

            if (value is Enum)
                value = Convert.ToByte(value);
            else if (property.PropertyType.IsGenericType)
                value = ((IEnumerable?)value ?? Array.Empty<byte>()).Cast<object>().Select(Convert.ToByte)
                    .Concat(Enumerable.Repeat(byte.MaxValue, width)).Take(width).ToArray();
            data.SetValueToResponse(value, (offset, width), startIndex);
        }
    }

    #endregion Protected Methods
}
