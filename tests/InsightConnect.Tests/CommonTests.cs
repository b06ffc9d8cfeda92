/*
 * Exercises the byte-conversion extensions, the response-page field helpers and the tool
 * classification rules through direct xUnit assertions, with no state shared between tests. Each
 * round trip turns a value into bytes and reads it back from index 0 over an explicit length. The
 * response test writes fields into a page and checks both the raw bytes and the typed read-back.
 */
using System.Net;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Utils;

namespace InsightConnect.Tests;

public class CommonTests
{
    [Fact]
    public void GetBytesAndGetValueRoundTrip()
    {
        Assert.Equal(0x1234, ((ushort)0x1234).GetBytes().GetValue<ushort>(0, 2));
        Assert.Equal(-5, (-5).GetBytes().GetValue<int>(0, 4));
        Assert.Equal(3000000000u, 3000000000u.GetBytes().GetValue<uint>(0, 4));
        Assert.Equal(12.5f, 12.5f.GetBytes().GetValue<float>(0, 4));
        // A Version comes back whole from just four bytes.
        Assert.Equal(new Version(1, 2, 3, 4), new Version(1, 2, 3, 4).GetBytes().GetValue<Version>(0, 4));
        var date = new DateTime(2025, 3, 9, 14, 30, 15);
        // A DateTime is read back over seven bytes, and the seconds must survive the round trip.
        Assert.Equal(date, date.GetBytes().GetValue<DateTime>(0, 7));
        Assert.Equal(IPAddress.Parse("10.1.2.3"), IPAddress.Parse("10.1.2.3").GetBytes().GetValue<IPAddress>(0, 4));
    }

    [Fact]
    public void ResponseFieldsAreWrittenPaddedAndReadBackAtTheirOffset()
    {
        var page = new byte[20];
        // The field lands at SourceIndex plus the last argument: 3 + 7 = 10. The 8-byte field then
        // spans bytes 10 to 17, so the zero at byte 17 shows that a shorter string is padded.
        page.SetValueToResponse("QXN", (SourceIndex: 3, Length: 8), 7);
        page.SetValueToResponse((ushort)513, (SourceIndex: 0, Length: 2), 1);

        Assert.Equal((byte)'Q', page[10]);
        Assert.Equal(0, page[17]);
        Assert.Equal("QXN", page.GetValueFromResponse<string>((3, 8), 7));
        Assert.Equal(513, page.GetValueFromResponse<ushort>((0, 2), 1));
        // Seven zero bytes read as a DateTime give DateTime.MinValue rather than throwing.
        Assert.Equal(DateTime.MinValue, new byte[7].GetValue<DateTime>(0, 7));
    }

    [Fact]
    public void ToolRulesFollowToolTypeAndModel()
    {
        Assert.Equal(ToolType.Tower, ToolUtil.GetToolType(new Version(125, 1)));
        Assert.Equal(ToolType.Unknown, ToolUtil.GetToolType(new Version(150, 0)));
        Assert.Equal(1, ToolUtil.GetMaxPset("QXN123", ToolType.Legacy, false));
        Assert.Equal(8, ToolUtil.GetMaxPset("QXC123", ToolType.Legacy, false));
        Assert.Equal(34, ToolUtil.GetMaxPset("QXX", ToolType.Tower, false));
        // With the same model and tool type, setting the flag lowers the capacity from 34 to 32.
        Assert.Equal(32, ToolUtil.GetMaxPset("QXX", ToolType.Tower, true));
        Assert.Equal(0, ToolUtil.GetMaxPset(string.Empty, ToolType.Tower, false));
        Assert.Equal(8, ToolUtil.GetMaxPset(ToolFamily.Revolution));
        Assert.True(ToolUtil.IsWifiTool("QXW2"));
        Assert.False(ToolUtil.IsWifiTool(null));
        Assert.True(ToolUtil.IsOldQxTool(ToolType.Tower));
        Assert.False(ToolUtil.IsOldQxTool(ToolType.Limitless));
        // For these inputs the prefix keeps three characters of the model and five of the serial,
        // and the two-letter model on the next line gives an empty name.
        Assert.StartsWith("QXW-12345-", ToolUtil.GetDefaultToolFileName("QXWX", "123456"));
        Assert.Equal(string.Empty, ToolUtil.GetDefaultToolFileName("QX", "123456"));
    }
}
