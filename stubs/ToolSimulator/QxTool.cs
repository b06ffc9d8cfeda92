// Stands in for the torque tool: a QX or Accessory tool, a store of 64-byte pages.
using System.Net;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Enums.Wifi;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.Accessory;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.QX.Factory;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Models.PageParsers;
using InsightConnect.Models.PageParsers.Accessory;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.PageParsers.Wifi;
using QxFrame = InsightConnect.DataServices.Parsers.Base.QxBaseParser<InsightConnect.Models.PageParsers.QX.QXBasePage>;

namespace ToolSimulator;

/// <summary>
/// Keeps every page (plain and extended pages apart) as the app last wrote it; a page never written reads as erased
/// flash (0xFF). Frames are the app's own (<see cref="QxBaseParser{TResult}"/>); the first contents, the cycle results
/// and the console's changes are models written and read with the app's page parsers.
/// </summary>
internal sealed class QxTool : SimulatedTool
{
    /// <summary>
    /// The id of a pushed cycle result (Communicator tells one by 4 at this place).
    /// </summary>
    private const byte CycleResultId = 4;
    private const byte ReadCommunicationType = 0xB4, WriteCommunicationType = 0xB3;
    private const string QxModelNumber = "QXX2PT20PFH10";

    /// <summary>
    /// The QX tool is the 20 V pistol that virtual mode knows (VirtualModeHelper): a 20000 rpm motor with 6 poles, rated
    /// at 12 Nm.
    /// </summary>
    private const uint MotorMaxSpeed = 20000;
    private const byte NumberOfPoles = 6;
    private const float RatedTorque = 12;

    /// <summary>
    /// Location and message id come before the body of every frame.
    /// </summary>
    private const int BodyStart = ToolConstants.EorResponseParseStartIndex;

    private readonly bool _isAccessory;
    private readonly Dictionary<(bool IsExtended, ushort Page), byte[]> _pages = [];
    private uint _location;
    private ushort _communicationType;

    public QxTool(ToolFamily family)
    {
        _isAccessory = family == ToolFamily.Accessory;
        Seed();
    }

    private FlashMemory Map => Read(new FlashMemoryParser(), ToolConstants.Page_10);

    #region Requests

    protected override int GetRequestLength(List<byte> received)
    {
        if (received.Count <= BodyStart)
            return 0;

        int[] lengths = (MessageId)received[4] switch
        {
            MessageId.GetPage or MessageId.GetExtendedPage => [BodyStart + 3],
            MessageId.SetPage or MessageId.SetExtendedPage => [.. Enumerable.Range(1, 16).Select(n => BodyStart + 3 + n * ToolConstants.PageDataSize)],
            MessageId.SpecificCommand => [BodyStart + 4, BodyStart + 5],
            MessageId.SetDateTime => [BodyStart + 9],
            MessageId.QxCycleResultAck => [BodyStart + 1],
            _ => [],
        };
        var bytes = received.ToArray();
        bool IsFrame(int length) => length <= bytes.Length && bytes[length - 1] == QxFrame.GetChecksum(bytes, length - 1);

        // A frame is cut by its checksum; the whole of what came in is tried first, as the app writes one request at a time.
        return lengths.Length == 0 ? -1
            : lengths.Contains(bytes.Length) && IsFrame(bytes.Length) ? bytes.Length
            : lengths.FirstOrDefault(IsFrame) is > 0 and var length ? length
            : bytes.Length < lengths.Max() ? 0 : -1;
    }

    protected override byte[]? Answer(byte[] request)
    {
        var body = request[BodyStart..^1];
        switch ((MessageId)request[4])
        {
            case MessageId.GetPage:
                return Reply(MessageAckId.GetPageAck, [.. body[..2], .. GetData((false, GetPageId(request)))]);
            case MessageId.GetExtendedPage:
                return Reply(MessageAckId.GetExtendedPageAck, [.. body[..2], .. GetData((true, GetPageId(request)))]);
            case MessageId.SetPage:
                _pages[(false, GetPageId(request))] = request[ToolConstants.ResponseParseStartIndex..^1];
                return Reply(MessageAckId.SetPageAck, body[..2]);
            case MessageId.SetExtendedPage:
                _pages[(true, GetPageId(request))] = request[ToolConstants.ResponseParseStartIndex..^1];
                return Reply(MessageAckId.SetExtendedPageAck, body[..2]);
            case MessageId.SpecificCommand when _isAccessory && body.Length == 4:
                var subCommand = (QXBaseSubCommandPage)new QxBaseSubCommandParser().Parse(request, true);
                if (subCommand.SubCommand == WriteCommunicationType)
                    _communicationType = subCommand.Data;
                else if (subCommand.SubCommand == ReadCommunicationType)
                    subCommand.Data = _communicationType;
                return Reply(MessageAckId.AccessorySubCommand, [subCommand.Command, subCommand.SubCommand, .. subCommand.Data.GetBytes()]);
            case MessageId.SpecificCommand:
                Run((QXBaseCommandPage)new QxBaseCommandParser().Parse(request, true));
                return Reply(MessageAckId.SpecificCommandAck, body);
            case MessageId.SetDateTime:
                ClockOffset = request.GetValue<DateTime>(BodyStart, 8) - DateTime.Now;
                return Reply(MessageAckId.SetDateTimeAck, body);
            case MessageId.QxCycleResultAck:
                // The acknowledgement of a cycle result gets no reply; the tool's console shows it.
                Console.WriteLine("eor acknowledged");
                return null;
            default:
                return null;
        }
    }

    private static ushort GetPageId(byte[] request) => request.GetValueFromResponse<ushort>((BodyStart, 2), 0);

    private byte[] GetData((bool, ushort) page) =>
        _pages.TryGetValue(page, out var data) ? data[..ToolConstants.PageDataSize] : [.. Enumerable.Repeat(byte.MaxValue, ToolConstants.PageDataSize)];

    private byte[] Reply(MessageAckId ackId, byte[] body) => QxFrame.BuildFrame(_location, (byte)ackId, body);

    private void Run(QXBaseCommandPage command)
    {
        switch ((SpecificCommand)command.Command)
        {
            case SpecificCommand.Configuration:
                // The command names the pset from one; the status counts from zero.
                Update(new CurrentStatusParser(), ToolConstants.Page_0, status => status.ActivePset = (byte)(command.Data - 1));
                break;
            case SpecificCommand.ClearCycleLog:
                Erase(Map.CycleLogStartPage, ToolConstants.ToolMaxCycleLogs);
                Update(new CurrentStatusParser(), ToolConstants.Page_0, status => (status.CycleLogReference, status.CycleLogRolloverFlag) = (0, 0));
                break;
            case SpecificCommand.ClearToolLog:
                Erase(Map.EventLogStartPage, 25);
                break;
            case SpecificCommand.FactoryReset or SpecificCommand.DevFactoryReset:
                Seed();
                break;
            case SpecificCommand.UpdateDisplaySoftware:
                InstallImage(Map.FlashImageStartPage);
                break;
            case SpecificCommand.WifiCertificateUpdate:
                InstallImage(ToolConstants.FlashWifiCertificateStartPage);
                break;
        }
    }

    /// <summary>
    /// Runs the flash image (firmware, or the Wi-Fi certificate) whose header is at <paramref name="startPage"/> when its
    /// pages add up to the header's checksum: a firmware image (the marker 8 at byte 27) brings its version (bytes 36 to
    /// 39) as the display version (an accessory's as its Wi-Fi version).
    /// </summary>
    private void InstallImage(ushort startPage)
    {
        var header = Read(new FlashImageParser(), startPage);
        var image = Enumerable.Range(startPage + 1, header.ImageSize).SelectMany(page => GetData((false, (ushort)page))).ToArray();
        if (CheckImage(image, header.FirmwareChecksum, header.ImageSize).Version is { } version)
            Update(new CurrentStatusParser(), ToolConstants.Page_0, status =>
            {
                // The app reads an accessory's firmware version from the Wi-Fi version.
                if (_isAccessory)
                    status.WifiVersion = version;
                else
                    status.DisplayVersion = version;
            });
    }

    #endregion Requests

    #region Store

    private T Read<T>(QxPageParser<T> parser, ushort pageId) where T : QXBasePage =>
        (T)parser.Parse(Reply(MessageAckId.GetPageAck, [.. pageId.GetBytes(), .. GetData((false, pageId))]), false);

    /// <summary>
    /// Stores <paramref name="page"/> as the app's write of it would.
    /// </summary>
    private void Write<T>(QxPageParser<T> parser, T page) where T : QXBasePage => Answer(parser.GetMessagePacket(page, true));

    private void Update<T>(QxPageParser<T> parser, ushort pageId, Action<T> change) where T : QXBasePage
    {
        var page = Read(parser, pageId);
        change(page);
        Write(parser, page);
    }

    private void Erase(ushort firstPage, int count)
    {
        for (var page = firstPage; page < firstPage + count; page++)
            _pages.Remove((false, page));
    }

    #endregion Store

    #region Console

    public override byte[] PushEor(bool isPass)
    {
        CurrentStatus status = null!;
        Update(new CurrentStatusParser(), ToolConstants.Page_0, s =>
        {
            (s.CycleCount, s.LifetimeCycleCount, status) = (s.CycleCount + 1, s.LifetimeCycleCount + 1, s);
            if (s.CycleLogReference == ToolConstants.ToolMaxCycleLogs)
                s.CycleLogRolloverFlag = 1;
            s.CycleLogReference = s.CycleLogReference % ToolConstants.ToolMaxCycleLogs + 1;
        });
        var psetPage = (ushort)ToolValueConverter.GetPsetStartPage(status.ActivePset);
        var common = Read(new CommonSettingParser(), psetPage);
        var step = Read(new PsetStepParser(), (ushort)(psetPage + 1));
        var eor = new Eor
        {
            PageId = (ushort)(Map.CycleLogStartPage + status.CycleLogReference - 1), LifetimeCycleCount = status.LifetimeCycleCount,
            CycleCount = status.CycleCount, PsetId = (byte)(status.ActivePset + 1), StepId = step.StepId, TorqueDisplayUnit = common.TorqueDisplayUnit,
            TighteningMode = common.TighteningMode, TotalGang = common.TotalGang, GangCount = common.GangCount, Strategy = step.Strategy,
            Target = step.Target, TorqueHighLimit = step.TorqueHightLimit, TorqueLowLimit = step.TorqueLowLimit,
            AngleHighLimit = step.AngleHighLimit, AngleLowLimit = step.AngleLowLimit, FinalAngle = 90,
            FinalTorque = isPass ? step.Target : step.TorqueHightLimit + 1, DateTime = Now, IsPassCycle = isPass, FaultCodes = isPass ? [] : [MotorFaultCode.OverTorque],
        };

        // The result goes to its cycle-log page and is pushed with that page's data.
        Write(new EorParser(true), eor);
        return QxFrame.BuildFrame(_location, CycleResultId, GetData((false, eor.PageId)));
    }

    public override bool SetControllerPaired(bool isPaired)
    {
        Update(new CurrentStatusParser(), ToolConstants.Page_0, status => status.IsControllerPaired = isPaired);
        return true;
    }

    /// <summary>
    /// The passcode in hex, as the app reads what the user types.
    /// </summary>
    public override bool SetPasscode(string? passcode)
    {
        if (!_isAccessory)
            Update(new GeneralSettingParser(), Map.GeneralSettingStartPage,
                setting => setting.Password = passcode is null ? (ushort)0 : ushort.Parse(passcode, System.Globalization.NumberStyles.HexNumber));
        return !_isAccessory;
    }

    /// <summary>
    /// The display firmware's major version, by which the app tells the tool's type (120-129 Tower, 130-139 Limitless …).
    /// </summary>
    public string SetDisplayVersion(int major)
    {
        Update(new CurrentStatusParser(), ToolConstants.Page_0, status => status.DisplayVersion = new Version(major, 1, 0, 0));
        return $"display version: {major}";
    }

    /// <summary>
    /// The model number the tool reports (its third character tells a Wi-Fi tool, e.g. QXW2PT20PFH10).
    /// </summary>
    public string SetModelNumber(string modelNumber)
    {
        Update(new FactoryAParser(), Map.FactoryDataPage, factory => factory.ModelNumber = modelNumber);
        return $"model number: {modelNumber}";
    }

    #endregion Console

    #region Seed

    /// <summary>
    /// The first contents, built from the models: flash map (page 10), current status (page 0), factory pages, and for QX
    /// the general settings, calibration, Wi-Fi pages, every pset and one fault log entry; for Accessory its Ethernet page;
    /// for both the radio settings.
    /// A factory reset comes back to them.
    /// </summary>
    private void Seed()
    {
        _pages.Clear();
        _communicationType = 2;
        _location = 1;
        var map = new FlashMemory
        {
            PageId = ToolConstants.Page_10, FirmwareDataPage = 20, FactoryDataPage = 30, FactoryCalibrationPage = 40, UserCalibrationPage = 41,
            PmAlarmsStartPage = 45, RadioSettingStartPage = 50, GeneralSettingStartPage = 60, EventLogStartPage = 70,
            PsetStartPage = (ushort)ToolValueConverter.GetPsetStartPage(0), Pset_33_Page = (ushort)ToolValueConverter.GetPsetStartPage(32),
            CycleLogStartPage = 3000, FlashImageStartPage = 5000, CurrentStatusExPage = 1,
        };
        Write(new FlashMemoryParser(), map);
        Write(new CurrentStatusParser(), new CurrentStatus(null)
        {
            PageId = ToolConstants.Page_0, ToolLocation = _location, DisplayVersion = new Version(_isAccessory ? 1 : 125, 1, 0, 0),
            MCEVersion = new Version(3, 2, 0, 0), RadioVersion = new Version(1, 0, 0, 0), WifiVersion = new Version(2, 0, 0, 0),
            ToolMaxTorque = RatedTorque, MotorMaxSpeed = MotorMaxSpeed, ToolType = ToolConstants.Virtual_20vPistolId, ActivePset = 0, IsToolEnabled = true,
            IsValidConfigBitMap = true, WirelessPresentFlag = !_isAccessory,
        });
        Write(new FactoryAParser(), new FactoryA
        {
            PageId = map.FactoryDataPage, ModelNumber = _isAccessory ? ToolConstants.StackLightModelName + "4" : QxModelNumber,
            ToolSerialNumber = _isAccessory ? "A2400117" : "Q2400117", TransducerSerialNumber = "T2400117",
        });
        Write(new RadioSettingParser(), new RadioSetting
        {
            PageId = map.RadioSettingStartPage, MacAddress = [0, 0x1B, 0x7B, 0, 0, 0x24, 0x01, 0x17], RemoteMacAddress = new byte[8],
            RadioVersion = [1, 0, 0, 0], PanId = 0x1234, RfChannel = 11,
        });
        if (_isAccessory)
        {
            Write(new EthernetParser(), new Ethernet
            {
                PageId = ToolConstants.EthernetPage, DhcpMode = IpMode.Static, DeviceIp = IPAddress.Parse("192.168.1.60"),
                GatewayIp = IPAddress.Parse("192.168.1.1"), NetmaskIp = IPAddress.Parse("255.255.255.0"),
            });
            return;
        }

        Write(new GeneralSettingParser(), new GeneralSetting
        {
            PageId = map.GeneralSettingStartPage, ToolLocationId = _location, IdleTimeout = 300_000, HeadlightTimeout = 10_000, IsHeadlightEnabled = true,
        });
        Write(new FactoryBParser(), new FactoryB { PageId = (ushort)(map.FactoryDataPage + 1), NumberofPoles = NumberOfPoles });
        foreach (var page in new[] { map.FactoryCalibrationPage, map.UserCalibrationPage })
            Write(new FactoryCalibrationParser(), new FactoryCalibration { PageId = page, TrValue = 2.5f, AscValue = 1 });
        // The Wi-Fi module's four pages (layout 2), licensed for Open Protocol only.
        for (var page = ToolConstants.WifiPage_1; page <= ToolConstants.WifiPage_4; page++)
            Write(new WiFiSettingParser(2, page), new WiFiSetting(null)
            {
                PageId = (ushort)page, Ssid = "plant", SecurityType = SecurityType.WPA2_PSK, WifiPassword = "plant-key", DhcpMode = IpMode.Dynamic,
                DeviceIp = IPAddress.Any, GatewayIp = IPAddress.Any, NetmaskIp = IPAddress.Any, ServerIp = IPAddress.Parse("192.168.1.10"),
                ServerPort = 4545, TcpFlag = ToolAs.Client, ToolPort = 5001, UserIdentity = string.Empty, UserKey = string.Empty,
                MacAddress = [0, 0x1B, 0x7B, 0x24, 0x01, 0x18], Region = WifiRegion.Europe, RoamingMode = RoamingMode.Normal, RssiThreshold = 70,
                ToolProtocolLicenses = [ToolProtocolLicense.PFOP],
            });
        for (var pset = 0; pset < ToolUtil.GetMaxPset(QxModelNumber, ToolType.Tower, false); pset++)
        {
            var startPage = (ushort)ToolValueConverter.GetPsetStartPage(pset);
            // Psets 9 to 32 are left empty (no tightening step), ready to be created.
            Write(new CommonSettingParser(), new CommonSetting
            {
                PageId = startPage, ConfigurationId = (byte)(pset + 1), NumberOfTighteningSteps = (byte)(pset < 8 || ToolUtil.IsBasicMode(pset + 1) ? 1 : 0), TotalGang = 1,
            });
            // Basic-mode psets have one step and no reverse step; the basic angle pset's step is an angle step.
            var isAngle = pset + 1 == ToolConstants.BasicAnglePsetId;
            for (byte step = 1; step <= (ToolUtil.IsBasicMode(pset + 1) ? 1 : ToolConstants.ReverseStepId); step++)
                Write(new PsetStepParser(), new PsetStep
                {
                    PageId = (ushort)(startPage + step), StepId = step, Strategy = isAngle ? Strategy.Angle : Strategy.Torque, StepTimeOut = 5000,
                    Threshold = 2, ShiftDownPoint = 8, Target = isAngle ? 360 : 10, TorqueHightLimit = 11, TorqueLowLimit = 9,
                    AngleHighLimit = isAngle ? 396 : 720, AngleLowLimit = isAngle ? 324 : 0, MotorSpeed = 10000, ShiftDownSpeed = 4000,
                    FreeSpeed = 16000, Acceleration = 0.9f, Direction = step == ToolConstants.ReverseStepId ? Direction.CCW : Direction.CW,
                });
        }
        Write(new QxToolLogParser(), new QxToolLog
        {
            PageId = map.EventLogStartPage, ToolLogs = [new ToolLog { DateTime = Now.AddDays(-1), FaultType = 6, FaultCode = 1 }, new(), new(), new()],
        });
    }

    #endregion Seed
}
