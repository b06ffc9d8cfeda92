/*
 * Checks firmware helpers directly, with no app or tool running: padding content to whole pages,
 * turning Intel HEX text into a flat image and rejecting a bad checksum. One test also checks the
 * dashboard entry built for a Bluetooth clutch tool.
 */
using System.Text;
using InsightConnect.Common.Enums;
using InsightConnect.ViewModels.Helpers;
using InsightConnect.ViewModels.Helpers.Firmware;

namespace InsightConnect.Tests;

public class ViewModelHelperTests
{
    [Fact]
    public void ContentIsPaddedWithZerosToWholePages()
    {
        var content = Enumerable.Range(1, 130).Select(i => (byte)i).ToArray();

        // Lengths round up to a multiple of 64: 130 bytes become 3 pages (192), padded with zeros,
        // and 128 stays 128.
        var padded = ViewModelHelper.GetContentWithModZero(content, 64);

        Assert.Equal(192, padded.Length);
        Assert.Equal(content, padded[..130]);
        Assert.All(padded[130..], b => Assert.Equal(0, b));
        Assert.Equal(128, ViewModelHelper.GetContentWithModZero(content[..128], 64).Length);
    }

    [Fact]
    public void HexFileBecomesImageWithErasedGaps()
    {
        // Extended linear address 0x0001, 4 bytes at 0x10000, 2 bytes at 0x10006, end of file.
        var hex = ":020000040001F9\r\n:0400000001020304F2\r\n:020006000506ED\r\n:00000001FF\r\n";

        var image = new DisplayHexFirmware().ParseDisplaySoftware(Encoding.ASCII.GetBytes(hex));

        // The 0xFF bytes fill the unwritten addresses 0x10004 and 0x10005.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF, 0xFF, 5, 6 }, image);
    }

    [Fact]
    public void HexRecordWithWrongChecksumIsRejected()
    {
        // The checksum byte is one more than the valid F2 of the same record.
        var hex = ":0400000001020304F3\n:00000001FF\n";

        Assert.Throws<FormatException>(() => new DisplayHexFirmware().ParseDisplaySoftware(Encoding.ASCII.GetBytes(hex)));
    }

    [Fact]
    public void BluetoothEntryIsOnTheDashboardOfAClutchToolWhoseInformationIsNotRead()
    {
        // The null argument means the tool information was not read.
        var (_, dashboard) = new AppSectionHelper(KeyLocalization.Instance).GetAppSections(true, ToolFamily.ClutchTool, CommunicationMode.BLE, null);

        Assert.Equal("BluetoothSettingPage", Assert.Single(dashboard).TargetTypeRoute);
    }
}
