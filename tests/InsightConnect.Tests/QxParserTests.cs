/*
 * Drives each QX page parser against a simulated tool held inside the test class. Answer checks a
 * request frame's checksum, keeps set pages in _pages by area and page number, and replies to a
 * get with the stored bytes, so a set followed by a get reads back what was written. Fill and
 * Sample give every writable property of a model a distinct value by reflection, and
 * AssertSameValues compares the model with what the parser read back. Because xUnit builds a new
 * instance for each test, _pages starts empty each time.
 */
using System.Collections;
using System.Net;
using System.Reflection;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Enums.Wifi;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices.Parsers.Accessory;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.QX.Factory;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.Accessory;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.PageParsers.Wifi;

namespace InsightConnect.Tests;

public class QxParserTests
{
    /// <summary>
    /// The key-echoing localization makes each error message equal to its localization key, which
    /// the refusal tests compare against.
    /// </summary>
    private static readonly ILocalizationService Localization = KeyLocalization.Instance;

    /// <summary>
    /// The reply frames start with these bytes in little-endian order: 0x0D, 0x0C, 0x0B, 0x0A, as
    /// seen in the ack checked later.
    /// </summary>
    private const uint ToolLocation = 0x0A0B0C0D;

    /// <summary>
    /// Area 0 holds normal pages and area 1 extended pages, so the same page number can be stored
    /// in both areas without a clash.
    /// </summary>
    private readonly Dictionary<(byte Area, ushort Page), byte[]> _pages = [];

    /// <summary>
    /// The tool: stores set pages, answers gets with them and echoes everything else, each with its ack id.
    /// </summary>
    private byte[] Answer(byte[] request)
    {
        // The last byte of a frame is its checksum over all the bytes before it, so a malformed
        // packet fails here before any reply is built.
        Assert.Equal(QxBaseParser<QXBasePage>.GetChecksum(request, request.Length - 1), request[^1]);
        var id = (MessageId)request[4];
        // The body lies between the message id at byte 4 and the trailing checksum; its first two
        // bytes are the page number.
        var body = request[5..^1];
        var key = (Area: (byte)(id is MessageId.GetExtendedPage or MessageId.SetExtendedPage ? 1 : 0), Page: body.GetValue<ushort>(0, 2));
        // A get of a page never set is answered with a zeroed page of PageDataSize; a set keeps
        // everything after the page number and acks with only the page number.
        if (id is MessageId.GetPage or MessageId.GetExtendedPage)
            body = [.. body, .. _pages.GetValueOrDefault(key, new byte[ToolConstants.PageDataSize])];
        else if (id is MessageId.SetPage or MessageId.SetExtendedPage)
            (_pages[key], body) = (body[2..], body[..2]);
        // The ack id is the request id with its high bit cleared, for example 0x87 becomes 0x07.
        return QxBaseParser<QXBasePage>.BuildFrame(ToolLocation, (byte)(request[4] & 0x7F), body);
    }

    private T Exchange<T>(IToolMessageParser<T> parser, IToolPage? page, bool isSetPack)
    {
        var reply = Answer(parser.GetMessagePacket(page!, isSetPack));
        // The parser's error text is passed as the assertion message, so a refused reply shows
        // which check failed.
        Assert.True(parser.IsValidResponse(reply, isSetPack, page!, out var error, Localization), error);
        return (T)parser.Parse(reply, isSetPack);
    }

    /// <summary>
    /// Gives every property of the model its own non-default value.
    /// </summary>
    private static T Fill<T>(T model)
    {
        var seed = 0;
        // Properties declared on QXBasePage and Response are skipped; the seed counts up per
        // property, so no two properties get the same number.
        foreach (var property in model!.GetType().GetProperties().Where(p => p.CanWrite && p.DeclaringType != typeof(QXBasePage) && p.Name != "Response"))
            property.SetValue(model, Sample(property.PropertyType, ++seed));
        return model;
    }

    private static object? Sample(Type type, int seed)
    {
        // Non-byte arrays get four elements, each filled recursively, so the element type needs a
        // parameterless constructor.
        if (type.IsArray && type != typeof(byte[]))
        {
            var array = Array.CreateInstance(type.GetElementType()!, 4);
            for (var i = 0; i < 4; i++)
                array.SetValue(Fill(Activator.CreateInstance(type.GetElementType()!)), i);
            return array;
        }

        // Any generic property type is built as a List of its first type argument, holding one
        // sampled element.
        if (type.IsGenericType)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()))!;
            list.Add(Sample(type.GetGenericArguments()[0], seed));
            return list;
        }

        // Enums take their second declared value so it differs from the default; numbers get seed
        // times three, e.g. seed 5 gives 15; DateTime puts the seed in the seconds, so it must
        // stay below 60.
        return type == typeof(bool) ? seed % 2 == 0
            : type.IsEnum ? Enum.GetValues(type).GetValue(1)
            : type == typeof(string) ? $"S{seed}"
            : type == typeof(byte[]) ? new byte[] { (byte)seed, 1, 2, 3 }
            : type == typeof(Version) ? new Version(seed, 1, 2, 3)
            : type == typeof(IPAddress) ? new IPAddress([10, 0, 0, (byte)seed])
            : type == typeof(DateTime) ? new DateTime(2024, 5, 6, 7, 8, seed)
            : Convert.ChangeType(seed * 3, type);
    }

    private static void AssertSameValues(object expected, object actual, params string[] skipped)
    {
        Assert.IsType(expected.GetType(), actual);
        foreach (var property in expected.GetType().GetProperties()
                     .Where(p => p.DeclaringType != typeof(QXBasePage) && p.Name != "Response" && !skipped.Contains(p.Name)))
        {
            object? value = property.GetValue(expected), read = property.GetValue(actual);
            // A read byte array can be longer than the one written, e.g. padded to its field size,
            // so only its first bytes.Length bytes are compared.
            if (value is byte[] bytes)
                Assert.Equal(bytes, ((byte[])read!)[..bytes.Length]);
            else if (value is IEnumerable and not string)
                Assert.Equivalent(value, read, strict: true);
            else
                Assert.Equal(value, read);
        }
    }

    /// <summary>
    /// Each row is a parser, a blank model of its page and the names of properties the page does
    /// not carry; Eor's ToolLocation comes from the frame header instead.
    /// </summary>
    public static TheoryData<IToolMessageParser, QXBasePage, string[]> PageModels => new()
    {
        { new CurrentStatusParser(), new CurrentStatus(null), [] },
        { new GeneralSettingParser(), new GeneralSetting(), [] },
        { new RadioSettingParser(), new RadioSetting(), [] },
        { new FlashMemoryParser(), new FlashMemory(), [] },
        { new FlashImageParser(), new FlashImage(), [] },
        { new QxToolLogParser(), new QxToolLog(), [] },
        { new FactoryAParser(), new FactoryA(), [] },
        { new FactoryBParser(), new FactoryB(), [] },
        { new FactoryCalibrationParser(), new FactoryCalibration(), [] },
        { new CommonSettingParser(), new CommonSetting(), [] },
        { new PsetStepParser(), new PsetStep(), [] },
        { new EthernetParser(), new Ethernet(), [] },
        { new EorParser(true), new Eor(), [nameof(Eor.ToolLocation)] },
    };

    [Theory]
    [MemberData(nameof(PageModels))]
    public void PageModel_IsWrittenAndReadBackWithAllItsValues(IToolMessageParser parser, QXBasePage model, string[] notInPage)
    {
        // PageId is set after Fill, which leaves base-page properties alone, so the set and the
        // get both address page 120.
        Fill(model).PageId = 120;
        var setReply = Answer(parser.GetMessagePacket(model, true));
        Assert.True(parser.IsValidResponse(setReply, true, model, out _, Localization));

        var reply = Answer(parser.GetMessagePacket(model, false));
        Assert.True(parser.IsValidResponse(reply, false, model, out var error, Localization), error);
        var read = parser.Parse(reply, false);

        AssertSameValues(model, read, notInPage);
        // When the read model exposes Response it must hold the exact reply bytes; otherwise the
        // reply is compared with itself.
        Assert.Equal(reply, (read.GetType().GetProperty("Response")?.GetValue(read) as IEnumerable<byte>) ?? reply);
        // A saved set packet (backup, pset file) parses back the same way.
        AssertSameValues(model, parser.Parse(parser.GetMessagePacket(model), false), notInPage);
    }

    [Fact]
    public void WiFiPages_HoldOnlyTheirOwnFields()
    {
        var setting = new WiFiSetting(null)
        {
            Ssid = "plant-net", DeviceIp = IPAddress.Parse("10.1.2.3"), DirectPairing = true, ToolPort = 4545, Region = WifiRegion.Japan,
            ToolProtocolLicenses = [ToolProtocolLicense.PFOP], WifiPassword = new string('p', 63), UserKey = "key", Channels = [1, 36]
        };
        var read = new Dictionary<int, WiFiSetting>();
        // Pages 620 to 623 each carry only part of the Wi-Fi setting, so the same full model is
        // written to each page and read back into a blank one.
        for (var page = 620; page <= 623; page++)
        {
            setting.PageId = (ushort)page;
            Exchange(new WiFiSettingParser(2, page), setting, true);
            read[page] = Exchange(new WiFiSettingParser(2, page), new WiFiSetting(null) { PageId = (ushort)page }, false);
        }

        Assert.Equal(("plant-net", setting.DeviceIp, true), (read[620].Ssid, read[620].DeviceIp, read[620].DirectPairing));
        // Page 621 does not carry the SSID, so its read model keeps the default null.
        Assert.Null(read[621].Ssid);
        Assert.Equal(((ushort)4545, WifiRegion.Japan), (read[621].ToolPort, read[621].Region));
        Assert.Equal([ToolProtocolLicense.PFOP], read[621].ToolProtocolLicenses);
        Assert.Equal(setting.WifiPassword, read[622].WifiPassword);
        Assert.Equal("key", read[623].UserKey);
        Assert.Equal([1, 36], read[623].Channels);
        // A firmware version below 2.0 gives Wi-Fi parse version 1; 2.0 gives version 2.
        Assert.Equal((1, 2), (WiFiSettingParser.KnowWifiParseVersion(new Version(1, 9)), WiFiSettingParser.KnowWifiParseVersion(new Version(2, 0))));
    }

    [Fact]
    public void CommandsDateTimeEorAndFileLoads_AreFramedAndParsed()
    {
        var command = Exchange(new QxBaseCommandParser(), new QXBaseCommandPage { Command = 0xA6, Data = 0x1234 }, true);
        // Location is not set in the request; it comes from the location bytes of the reply frame.
        Assert.Equal(((byte)0xA6, (ushort)0x1234, ToolLocation), (command.Command, command.Data, command.Location));

        // The accessory answers a sub-command with the request id and the value read.
        var subCommandParser = new QxBaseSubCommandParser();
        var subCommandRequest = new QXBaseSubCommandPage { SubCommand = 0xB4 };
        // Location bytes are zero in a request; after id 0x87 the body holds the sub-command; the
        // checksum 0x3B is the low byte of 0x87 + 0xB4.
        Assert.Equal(new byte[] { 0, 0, 0, 0, 0x87, 0, 0xB4, 0, 0, 0x3B }, subCommandParser.GetMessagePacket(subCommandRequest, false));
        var subCommandReply = QxBaseParser<QXBasePage>.BuildFrame(ToolLocation, 0x87, [0, 0xB4, 4, 0]);
        Assert.True(subCommandParser.IsValidResponse(subCommandReply, false, subCommandRequest, out _, Localization));
        // Data is read from the last two body bytes, little-endian, so 4, 0 gives 4.
        Assert.Equal(4, ((QXBaseSubCommandPage)subCommandParser.Parse(subCommandReply, false)).Data);

        var dateTimeParser = new DateTimeParser();
        // The date-time request carries the phone's current time in 7 bytes at offset 5.
        Assert.InRange(dateTimeParser.GetMessagePacket(null!, false).GetValue<DateTime>(5, 7), DateTime.Now.AddMinutes(-1), DateTime.Now);
        Assert.IsType<QXBasePage>(Exchange(dateTimeParser, null, false));

        // A pushed result carries the cycle-log page data after a 5-byte header; its ack carries no data.
        var eor = Fill(new Eor());
        // Slicing [7..^1] drops the header, the two page-number bytes and the checksum, leaving
        // only the page data that a pushed result carries.
        var pushed = QxBaseParser<QXBasePage>.BuildFrame(ToolLocation, 4, new EorParser(true).GetMessagePacket(eor)[7..^1]);
        var pushParser = new EorParser(false);
        var readEor = (Eor)pushParser.Parse(pushed, false);
        AssertSameValues(eor, readEor, nameof(Eor.ToolLocation));
        Assert.Equal(ToolLocation, readEor.ToolLocation);
        // The ack is the four location bytes, id 8 and checksum 0x36, which is 0x0D + 0x0C + 0x0B
        // + 0x0A + 8.
        Assert.Equal(new byte[] { 0x0D, 0x0C, 0x0B, 0x0A, 8, 0x36 }, pushParser.GetMessagePacket(readEor, true));

        // Firmware pages go to flash pages; Wi-Fi 6 raw chunks to the separately numbered extended pages.
        byte[] chunk = [.. Enumerable.Range(0, 1024).Select(i => (byte)i)];
        var rawParser = new QXFileLoadParser(QxLoadFileType.FirmwareUpdate_Wifi6);
        Exchange(rawParser, new QXFileLoad { PageId = 0, Data = chunk }, true);
        Exchange(new QXFileLoadParser(QxLoadFileType.FirmwareUpdate_Tower), new QXFileLoad { PageId = 0, Data = [1] }, true);
        // The Wi-Fi 6 chunk landed in area 1 page 0 and the tower byte in area 0 page 0, so
        // neither write overwrote the other.
        Assert.Equal(chunk, _pages[(1, 0)]);
        Assert.Equal(1, _pages[(0, 0)][0]);

        // The firmware header the upload writes: image id at 0, page count at 20, checksum at 22.
        var header = new byte[ToolConstants.PageDataSize];
        header.SetValueToResponse(0x35323304, (0, 4), 0);
        header.SetValueToResponse((ushort)160, (20, 2), 0);
        header.SetValueToResponse((ushort)0xBEEF, (22, 2), 0);
        // Id 5 and two zero page-number bytes frame the header as a reply to a page read.
        var image = (FlashImage)new FlashImageParser().Parse(QxBaseParser<QXBasePage>.BuildFrame(0, 5, [0, 0, .. header]), false);
        Assert.Equal((0x35323304u, (ushort)160, (ushort)0xBEEF), (image.ImageId, image.ImageSize, image.FirmwareChecksum));

        var parser = new GeneralSettingParser();
        var identifiers = new[] { (60, false), (61, false), (60, true), (60, true) }
            .Select(r => parser.GetMessageIdentifier(new GeneralSetting { PageId = (ushort)r.Item1 }, r.Item2));
        // Two set requests for the same page must still get different identifiers, alongside the
        // get identifiers for pages 60 and 61.
        Assert.Equal(4, identifiers.Distinct().Count());
    }

    [Fact]
    public void IsValidResponse_RefusesMissingShortCorruptAndForeignReplies()
    {
        var parser = new GeneralSettingParser();
        var request = new GeneralSetting { PageId = 60 };
        var good = Answer(parser.GetMessagePacket(request, false));
        byte[] badChecksum = [.. good[..^1], (byte)(good[^1] + 1)];
        var wrongAck = QxBaseParser<QXBasePage>.BuildFrame(ToolLocation, (byte)MessageAckId.SetPageAck, good[5..^1]);
        var wrongPage = Answer(parser.GetMessagePacket(new GeneralSetting { PageId = 61 }, false));

        Assert.True(parser.IsValidResponse(good, false, request, out var message, Localization));
        // A valid reply leaves the message empty, not null.
        Assert.Equal(string.Empty, message);
        // Each case triggers one check: no reply, a cut frame, a wrong checksum, an ack id for
        // another message, and a reply for page 61 to a request for page 60.
        foreach (var (reply, key) in new[]
                 {
                     ((byte[]?)null, LocalizationKeys.Error_Response_NoResponse), (good[..20], LocalizationKeys.Error_Response_Invalid),
                     (badChecksum, LocalizationKeys.Error_Response_Checksum_Failed), (wrongAck, LocalizationKeys.Error_Response_Unrecognized),
                     (wrongPage, LocalizationKeys.Error_Response_Invalid)
                 })
        {
            Assert.False(parser.IsValidResponse(reply!, false, request, out message, Localization));
            Assert.Equal(key, message);
        }
    }
}
