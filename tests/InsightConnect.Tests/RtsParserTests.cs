/*
 * Checks the RTS and clutch tool message parsers through the frame codec, with the tool's replies
 * built right in the test. Record takes the payload of a model's saved packet, Get sends a read,
 * checks its message id and selector and answers with that record, and Set checks that a status of
 * 0 reads as success and 4 as failure. Each model is read back and compared field by field, and
 * several models are also parsed from their saved packets as a backup would be. A faulty-reply
 * theory changes one part of a good frame at a time and checks which error key is returned.
 */
using System.Net;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Enums.Wifi;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices.Parsers.ClutchTool;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Tests;

public class RtsParserTests
{
    /// <summary>
    /// The key-echoing localization makes the error returned equal to the localization key itself.
    /// </summary>
    private static readonly ILocalizationService Localization = KeyLocalization.Instance;

    /// <summary>
    /// The tool's reply: the request id with the high bit set, carrying the payload given.
    /// </summary>
    private static byte[] Answer(byte[] request, byte[] payload) => RtsFrameCodec.Build((byte)(request[3] | 0x80), payload);

    /// <summary>
    /// The record a tool stores for a model: the payload of its set packet (for read-only messages, of the reply).
    /// </summary>
    private static byte[] Record(IToolMessageParser parser, IToolPage model) => RtsFrameCodec.GetPayload(parser.GetMessagePacket(model));

    /// <summary>
    /// The request's byte 3 is the message id, and its payload is the selector, such as the pset
    /// number; the reply then carries the given record.
    /// </summary>
    private static T Get<T>(IToolMessageParser<T> parser, IToolPage? page, byte id, byte[] selector, byte[] record)
    {
        var request = parser.GetMessagePacket(page, false);
        Assert.Equal(id, request[3]);
        Assert.Equal(selector, RtsFrameCodec.GetPayload(request));
        var reply = Answer(request, record);
        Assert.True(parser.IsValidResponse(reply, false, page, out var error, Localization), error);
        return Assert.IsType<T>(parser.Parse(reply, false));
    }

    private static T Set<T>(IToolMessageParser parser, IToolPage page, byte id, bool isSetPack = true)
    {
        var request = parser.GetMessagePacket(page, isSetPack);
        Assert.Equal(id, request[3]);
        // A status of 0 in two bytes must be accepted as a valid reply.
        Assert.True(parser.IsValidResponse(Answer(request, ((ushort)0).GetBytes()), isSetPack, page, out _, Localization));
        // Status 4 still parses but must report failure, so a refused write is not taken as saved.
        Assert.False(((BaseRtsSetResponse)parser.Parse(Answer(request, ((ushort)4).GetBytes()), isSetPack)).IsSuccess);
        var result = Assert.IsType<T>(parser.Parse(Answer(request, ((ushort)0).GetBytes()), isSetPack));
        Assert.True(((BaseRtsSetResponse)(object)result!).IsSuccess);
        return result;
    }

    [Fact]
    public void FrameCarriesLengthVersionIdPacketIdPayloadAndAByteSum()
    {
        // Frame layout: start 0xAA, total length 8, version 1, id 38, packet id 0, payload 3, then
        // the sum 8 + 1 + 38 + 3 = 50 and end 0x55.
        Assert.Equal(new byte[] { 0xAA, 8, 1, 38, 0, 3, 8 + 1 + 38 + 3, 0x55 },
            new RtsPsetParser().GetMessagePacket(new RtsPset { PsetNumber = 3 }, false));
        // With two payload bytes the frame is 9 bytes long; 9 + 1 + 3 × 0xF0 = 730, which wraps to
        // 0xDA in one byte.
        Assert.Equal(unchecked((byte)(9 + 1 + 0xF0 * 3)), RtsFrameCodec.Build(0xF0, [0xF0, 0xF0])[^2]);
    }

    [Theory]
    [InlineData("none", LocalizationKeys.Error_Response_NoResponse)]
    [InlineData("short", LocalizationKeys.Error_Response_Invalid)]
    [InlineData("length", LocalizationKeys.Error_Response_Invalid)]
    [InlineData("end", LocalizationKeys.Error_Response_Invalid)]
    [InlineData("checksum", LocalizationKeys.Error_Response_Checksum_Failed)]
    [InlineData("ack", LocalizationKeys.Error_Response_Unrecognized)]
    public void FaultyRepliesAreRefused(string fault, string expectedKey)
    {
        var parser = new RtsPsetParser();
        var page = new RtsPset { PsetNumber = 2 };
        // The base reply answers the set packet with a zero status; each fault case below changes
        // one thing in it.
        var reply = Answer(parser.GetMessagePacket(page), [0, 0]);
        reply = fault switch
        {
            "none" => null!,
            "short" => reply[..5],
            "length" => [reply[0], (byte)(reply[1] + 1), .. reply[2..]],
            "end" => [.. reply[..^1], 0],
            "checksum" => [.. reply[..^2], (byte)(reply[^2] + 1), reply[^1]],
            _ => Answer(parser.GetMessagePacket(page, false), [0, 0]),
        };

        Assert.False(parser.IsValidResponse(reply, true, page, out var error, Localization));
        Assert.Equal(expectedKey, error);
    }

    [Fact]
    public void RtsRecordsAreReadWrittenAndReadBackFromBackups()
    {
        var psetParser = new RtsPsetParser();
        var pset = new RtsPset { PsetNumber = 3, TorqueLevel = 7, SnugDetectDelayTime = 300, FeatureFlags = 0x1234, TighteningDirection = Direction.CW, RehitDetection = true };
        // A pset read uses id 38 with the pset number as its selector.
        var readPset = Get(psetParser, new RtsPset { PsetNumber = 3 }, 38, [3], Record(psetParser, pset));
        Assert.Equal((7, 300, 0x1234, Direction.CW, true), (readPset.TorqueLevel, readPset.SnugDetectDelayTime, readPset.FeatureFlags, readPset.TighteningDirection, readPset.RehitDetection));
        // Re-encoding the read pset and parsing that saved packet must give the same record, as a
        // backup restore does.
        Assert.Equal(Record(psetParser, pset), Record(psetParser, (RtsPset)psetParser.Parse(psetParser.GetMessagePacket(readPset), false)));
        // A pset write uses id 37.
        Set<BaseRtsSetResponse>(psetParser, pset, 37);
        // Identifiers must differ by pset number and between a read and a write of the same pset.
        Assert.NotEqual(psetParser.GetMessageIdentifier(pset, false), psetParser.GetMessageIdentifier(new RtsPset { PsetNumber = 4 }, false));
        Assert.NotEqual(psetParser.GetMessageIdentifier(pset, false), psetParser.GetMessageIdentifier(pset, true));

        var settingParser = new RtsToolSettingParser();
        // SleepTime 0xFFFF tests the top of its two-byte range.
        var setting = new RtsToolSetting { SleepTime = 0xFFFF, Passcode = "1234".ToCharArray(), Buzzer = AudibleAlert.BatchComplete, HeadlightBrightness = Indicator.High, HeadlightTimeout = 5000 };
        // Tool settings are read with id 41 and no selector, and written with id 40.
        var readSetting = Get(settingParser, null, 41, [], Record(settingParser, setting));
        Assert.Equal(("1234", AudibleAlert.BatchComplete, Indicator.High, 5000), (new string(readSetting.Passcode), readSetting.Buzzer, readSetting.HeadlightBrightness, readSetting.HeadlightTimeout));
        Set<BaseRtsSetResponse>(settingParser, setting, 40);

        var alarmParser = new PMAlarmParser();
        var alarm = new PMAlarm { AlarmCode = 2, AlarmType = PmAlarmType.Days, AlarmTime = new DateTime(2025, 1, 2, 3, 4, 5), EndCycle = 100000, IsToolDisabled = true };
        // Alarms are read with id 50 using the alarm code as selector, and written with id 49.
        var readAlarm = Get(alarmParser, new PMAlarm { AlarmCode = 2 }, 50, [2], Record(alarmParser, alarm));
        Assert.Equal((PmAlarmType.Days, alarm.AlarmTime, 100000u, true), (readAlarm.AlarmType, readAlarm.AlarmTime, readAlarm.EndCycle, readAlarm.IsToolDisabled));
        Set<BaseRtsSetResponse>(alarmParser, alarm, 49);

        var wifiParser = new RtsWifiParser();
        var wifi = new RtsWifi { PageNumber = 1 };
        (wifi.WiFiSetting.Ssid, wifi.WiFiSetting.DeviceIp, wifi.WiFiSetting.UserKey, wifi.WiFiSetting.Region) = ("plant", IPAddress.Parse("10.0.0.7"), "secret", WifiRegion.Japan);
        // Wi-Fi is read with id 52 using the page number as selector and written with id 51; page
        // 1 carries SSID and IP, page 2 the user key and region.
        var page1 = Get(wifiParser, new RtsWifi { PageNumber = 1 }, 52, [1], Record(wifiParser, wifi)).WiFiSetting;
        Set<BaseRtsSetResponse>(wifiParser, wifi, 51);
        wifi.PageNumber = 2;
        var page2 = Get(wifiParser, new RtsWifi { PageNumber = 2 }, 52, [2], Record(wifiParser, wifi)).WiFiSetting;
        // Fields that belong to the other Wi-Fi page read back as null or default.
        Assert.Equal(("plant", IPAddress.Parse("10.0.0.7"), null, default), (page1.Ssid, page1.DeviceIp, page1.UserKey, page1.Region));
        Assert.Equal((null, "secret", WifiRegion.Japan), (page2.Ssid, page2.UserKey, page2.Region));
    }

    [Fact]
    public void ReadOnlyMessagesParseTheirRepliesAndTheirBackups()
    {
        // The heartbeat is id 36 with an empty request and an empty reply.
        Get(new HeartBeatParser(), null, 36, [], []);

        var infoParser = new ToolInfoParser();
        var info = new ToolInformation { ModelNumber = "RTS-20", SerialNumber = "A123", ToolFamily = ToolFamily.Revolution, HardwareVersion = new Version(1, 2, 3, 4), MacAddress = [1, 2, 3, 4, 5, 6] };
        // Tool information is read-only: id 32 with no selector.
        var readInfo = Get(infoParser, null, 32, [], Record(infoParser, info));
        Assert.Equal(("RTS-20", "A123", ToolFamily.Revolution, info.HardwareVersion), (readInfo.ModelNumber, readInfo.SerialNumber, readInfo.ToolFamily, readInfo.HardwareVersion));
        // The saved packet parsed as a set packet must still give back all six MAC bytes.
        Assert.Equal(info.MacAddress, ((ToolInformation)infoParser.Parse(infoParser.GetMessagePacket(info), true)).MacAddress);

        var dynamicParser = new ToolDynamicInfoParser();
        // Dynamic information is id 33 with no selector.
        var dynamicInfo = Get(dynamicParser, null, 33, [], Record(dynamicParser, new ToolDynamicInfo { CycleCount = 42, CycleLogReference = 17, IsToolPaired = true }));
        Assert.Equal((42u, 17, true), (dynamicInfo.CycleCount, dynamicInfo.CycleLogReference, dynamicInfo.IsToolPaired));

        var logParser = new RtsToolLogParser();
        var log = new RtsToolLog { LogNumber = 12, ToolLog = new ToolLog { DateTime = new DateTime(2024, 5, 6, 7, 8, 9), FaultType = 2, FaultCode = 9 } };
        // The log number goes as two little-endian bytes, so 12 is sent as 12, 0.
        var readLog = Get(logParser, new RtsToolLog { LogNumber = 12 }, 48, [12, 0], Record(logParser, log)).ToolLog;
        Assert.Equal((log.ToolLog.DateTime, 2, 9), (readLog.DateTime, readLog.FaultType, readLog.FaultCode));
    }

    [Fact]
    public void CycleResultsArePushedAcknowledgedAndReadFromTheLog()
    {
        var parser = new RtsEorParser();
        var eor = new RtsEor { CycleCounter = 77, PsetNumber = 4, DateTime = new DateTime(2025, 6, 1, 12, 0, 0), CycleLocationNumber = 1200, IsPassCycle = true, FaultCodes = [MotorFaultCode.Battery] };
        // A pushed cycle result is a frame with the CycleResult id whose payload is the written
        // result record.
        var pushed = RtsFrameCodec.Build((byte)MessageId.CycleResult, RtsFrameCodec.Write(eor));
        var readEor = Assert.IsType<RtsEor>(parser.Parse(pushed, true));
        Assert.Equal((77u, 4, eor.DateTime, 1200, true, MotorFaultCode.Battery), (readEor.CycleCounter, readEor.PsetNumber, readEor.DateTime, readEor.CycleLocationNumber, readEor.IsPassCycle, readEor.FaultCodes.Single()));
        // The ack carries the cycle location number, 1200 = 0x04B0, as little-endian bytes 0xB0,
        // 0x04.
        Assert.Equal(RtsFrameCodec.Build((byte)MessageId.CycleResultAck, [0xB0, 0x04]), parser.GetMessagePacket(readEor, true));
        // Reading a result from the log uses id 43 with the same location bytes as selector.
        Assert.Equal(77u, Get(parser, new RtsEor { CycleLocationNumber = 1200 }, 43, [0xB0, 0x04], RtsFrameCodec.Write(eor)).CycleCounter);

        var clutchParser = new ClutchEorParser();
        var clutchEor = new ClutchEor { Result = 0x0200, CycleLocationNumber = 5, IsPassCycle = false };
        pushed = RtsFrameCodec.Build((byte)MessageId.CycleResult, RtsFrameCodec.Write(clutchEor));
        Assert.Equal((ushort)0x0200, Assert.IsType<ClutchEor>(clutchParser.Parse(pushed, true)).Result);
        // The clutch ack carries its location number 5 as 5, 0.
        Assert.Equal(RtsFrameCodec.Build((byte)MessageId.CycleResultAck, [5, 0]), clutchParser.GetMessagePacket(clutchEor, true));
        // The clutch log read uses id 43 with no selector, even though its ack carries a location.
        Assert.Equal(5, Get(clutchParser, null, 43, [], RtsFrameCodec.Write(clutchEor)).CycleLocationNumber);
    }

    [Fact]
    public void CommandsSendTheirModelAndParseTheirStatus()
    {
        var command = new McCommand { Command = SpecificCommand.ClearCycleLog, Data = 7 };
        var mcParser = new McCommandParser(ToolFamily.Revolution);
        // The payload is the command code byte followed by Data 7 as four little-endian bytes.
        Assert.Equal(new byte[] { 159, 7, 0, 0, 0 }, RtsFrameCodec.GetPayload(mcParser.GetMessagePacket(command, false)));
        // Commands are sent with id 2 and isSetPack false, and their status is parsed like a
        // write.
        Set<McCommand>(mcParser, command, 2, isSetPack: false);

        var action = new FirmwareAction { Action = 1, ImageId = 0x36333201, ImageLength = 10, ImageCRC = 0xBEEF, ImageBytesLength = 640 };
        var actionParser = new FirmwareActionParser(MessageId.CertificateAction, true);
        // With the certificate flag set the action record is 11 bytes; without it, 9.
        Assert.Equal(11, Record(actionParser, action).Length);
        Assert.Equal(9, Record(new FirmwareActionParser(MessageId.FirmwareAction, false), action).Length);
        Set<FirmwareAction>(actionParser, action, 55);

        var load = new FirmwareLoad { PageNumber = 3 };
        // A firmware load record is 67 bytes and is sent with id 4.
        Assert.Equal(67, Record(new FirmwareLoadParser(MessageId.FirmwareLoad), load).Length);
        Set<FirmwareLoad>(new FirmwareLoadParser(MessageId.FirmwareLoad), load, 4);

        var info = new SetToolInfo { InfoParameter = ToolInfoParameter.ToolSerialNumber, Data = "B77" };
        // The record is the parameter as four little-endian bytes, a length byte of 3, then the
        // ASCII text "B77".
        Assert.Equal(new byte[] { 1, 0, 0, 0, 3, (byte)'B', (byte)'7', (byte)'7' }, Record(new SetToolInfoParser(), info));
        // Tool information is written with id 42 and isSetPack false.
        Set<BaseRtsSetResponse>(new SetToolInfoParser(), info, 42, isSetPack: false);
    }

    [Fact]
    public void ClutchRecordsAreReadAndWritten()
    {
        var psetParser = new ClutchPsetParser();
        var pset = new ClutchPset { PsetNumber = 1, ShiftDownValue = 720, RundownSpeed = 900, RundownDirection = Direction.CW, IsRestartDelayFailCycle = true };
        // A clutch pset is read with id 38 and no selector, and written with id 37.
        var readPset = Get(psetParser, null, 38, [], Record(psetParser, pset));
        Assert.Equal((720u, 900, Direction.CW, true), (readPset.ShiftDownValue, readPset.RundownSpeed, readPset.RundownDirection, readPset.IsRestartDelayFailCycle));
        Set<BaseRtsSetResponse>(psetParser, pset, 37);

        var settingParser = new ClutchToolSettingParser();
        var setting = new ClutchToolSetting { Buzzer = true, Headlight = Indicator.Medium };
        // Clutch settings use id 41 to read and 40 to write, like the RTS settings.
        Assert.Equal(Indicator.Medium, Get(settingParser, null, 41, [], Record(settingParser, setting)).Headlight);
        Set<BaseRtsSetResponse>(settingParser, setting, 40);

        var infoParser = new ClutchToolInformationParser();
        var info = new ClutchToolInformation { ModelNumber = "QEC-45", ToolFamily = ToolFamily.ClutchTool, ToolMaxTorque = 4.5f, IsProgrammableTool = true };
        // Clutch tool information is id 32; the float maximum torque must read back exactly as
        // 4.5.
        var readInfo = Get(infoParser, null, 32, [], Record(infoParser, info));
        Assert.Equal(("QEC-45", ToolFamily.ClutchTool, 4.5f, true), (readInfo.ModelNumber, readInfo.ToolFamily, readInfo.ToolMaxTorque, readInfo.IsProgrammableTool));

        var dynamicParser = new ClutchToolDynamicInfoParser();
        Assert.Equal(9, Get(dynamicParser, null, 33, [], Record(dynamicParser, new ClutchToolDynamicInfo { CycleCount = 9 })).CycleCount);
    }
}
