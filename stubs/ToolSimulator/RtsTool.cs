// Stands in for the torque tool: an RTS (Revolution) or Clutch tool, records behind the 0xAA…0x55 frame.
using System.Net;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Parsers.ClutchTool;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.Revolution;

namespace ToolSimulator;

/// <summary>
/// Keeps one payload per get id and selector (the payload of the get request: pset number, page number, alarm code,
/// log number, cycle location, or none). A set is stored under its get id and the selector the app's parser gives
/// for the written model; a get returns the stored payload, or a blank model where nothing is stored. Frames,
/// selectors and models all go through the app's own parsers and <see cref="RtsFrameCodec"/>.
/// </summary>
internal sealed class RtsTool : SimulatedTool
{
    private static readonly Dictionary<MessageId, MessageId> GetIdOfSet = new()
    {
        [MessageId.SetPset] = MessageId.GetPset,
        [MessageId.SetToolSettings] = MessageId.GetToolSettings,
        [MessageId.SetPmAlarm] = MessageId.GetPmAlarm,
        [MessageId.SetWifi] = MessageId.GetWifi,
    };

    private readonly bool _isClutch;
    private readonly Dictionary<MessageId, IToolMessageParser> _parsers;
    private readonly Dictionary<(MessageId Id, string Selector), byte[]> _records = [];

    /// <summary>
    /// The pages of the image (firmware or certificate) being loaded, by page number.
    /// </summary>
    private readonly Dictionary<ushort, byte[]> _imagePages = [];

    public RtsTool(ToolFamily family)
    {
        _isClutch = family == ToolFamily.ClutchTool;
        _parsers = _isClutch
            ? new()
            {
                [MessageId.ToolInfo] = new ClutchToolInformationParser(),
                [MessageId.ToolDynamicInfo] = new ClutchToolDynamicInfoParser(),
                [MessageId.GetToolSettings] = new ClutchToolSettingParser(),
                [MessageId.GetPset] = new ClutchPsetParser(),
                [MessageId.GetCycleLog] = new ClutchEorParser(),
            }
            : new()
            {
                [MessageId.ToolInfo] = new ToolInfoParser(),
                [MessageId.ToolDynamicInfo] = new ToolDynamicInfoParser(),
                [MessageId.GetToolSettings] = new RtsToolSettingParser(),
                [MessageId.GetPset] = new RtsPsetParser(),
                [MessageId.GetCycleLog] = new RtsEorParser(),
                [MessageId.GetToolLog] = new RtsToolLogParser(),
                [MessageId.GetPmAlarm] = new PMAlarmParser(),
                [MessageId.GetWifi] = new RtsWifiParser(),
            };
        Seed();
    }

    #region Requests

    protected override int GetRequestLength(List<byte> received) =>
        received[0] != ToolConstants.RTS_StartByte ? -1
        : received.Count < 2 ? 0
        : received[1] < 7 ? -1
        : received.Count >= received[1] ? received[1] : 0;

    protected override byte[]? Answer(byte[] request)
    {
        // A garbled frame is not answered, as a tool drops what it cannot read.
        if (RtsFrameCodec.GetErrorKey(request, request[3]) is not null)
            return null;

        var id = (MessageId)request[3];
        var payload = RtsFrameCodec.GetPayload(request);
        if (_parsers.ContainsKey(id))
            return Reply(id, Find(id, payload));

        if (GetIdOfSet.TryGetValue(id, out var getId))
        {
            _records[(getId, GetSelector(getId, Read(getId, payload)))] = payload;
            return Status(id);
        }

        switch (id)
        {
            case MessageId.HeartBeat:
                return Reply(id, []);
            case MessageId.SetToolInfo when !_isClutch:
                SetToolInfo(RtsFrameCodec.Read(new SetToolInfo(), request));
                return Status(id);
            case MessageId.McCommand:
                Run(RtsFrameCodec.Read(new McCommand(), request));
                return Status(id);
            case MessageId.FirmwareLoad or MessageId.CertificateLoad:
                var load = RtsFrameCodec.Read(new FirmwareLoad(), request);
                _imagePages[load.PageNumber] = load.FirmwareData;
                return Status(id);
            case MessageId.FirmwareAction or MessageId.CertificateAction:
                return Status(id, RunImageAction(id, RtsFrameCodec.Read(new FirmwareAction(), request)));
            case MessageId.CycleResultAck:
                // The acknowledgement of a cycle result gets no reply; the tool's console shows it.
                Console.WriteLine($"eor acknowledged: {Convert.ToHexString(payload)}");
                return null;
            default:
                // Ids the tool does not know get no reply.
                return null;
        }
    }

    private static byte[] Reply(MessageId requestId, byte[] payload) => RtsFrameCodec.Build((byte)((byte)requestId | 0x80), payload);

    private static byte[] Status(MessageId requestId, ushort status = 0) => Reply(requestId, status.GetBytes());

    /// <summary>
    /// An even action starts an image and the next odd one checks it: its pages must add up to the checksum. A firmware
    /// image (the marker 8 at byte 27) that passes brings its version (bytes 36 to 39). Gives the reply status.
    /// </summary>
    private ushort RunImageAction(MessageId id, FirmwareAction action)
    {
        if (action.Action % 2 == 0)
        {
            _imagePages.Clear();
            return 0;
        }

        var image = Enumerable.Range(1, action.ImageLength).SelectMany(page => _imagePages.GetValueOrDefault((ushort)page, [])).ToArray();
        var (isValid, version) = CheckImage(image, action.ImageCRC, action.ImageLength,
            image.Length == action.ImageLength * ToolConstants.PageDataSize);
        if (id == MessageId.FirmwareAction && version is not null)
            Update<ToolDynamicInfo>(MessageId.ToolDynamicInfo, info => info.FirmwareVersion = version);
        return (ushort)(isValid ? 0 : 1);
    }

    /// <summary>
    /// The app writes the serial and the model number (assembly).
    /// </summary>
    private void SetToolInfo(SetToolInfo request) => Update<ToolInformation>(MessageId.ToolInfo, info =>
    {
        if (request.InfoParameter == ToolInfoParameter.ToolSerialNumber)
            info.SerialNumber = request.Data;
        else if (request.InfoParameter == ToolInfoParameter.ToolModelNumber)
            info.ModelNumber = request.Data;
    });

    private void Run(McCommand command)
    {
        switch (command.Command)
        {
            case SpecificCommand.Configuration when !_isClutch:
                Update<ToolDynamicInfo>(MessageId.ToolDynamicInfo, info => info.ActivePset = (byte)command.Data);
                break;
            case SpecificCommand.ClearCycleLog:
                Forget(MessageId.GetCycleLog);
                if (!_isClutch)
                    Update<ToolDynamicInfo>(MessageId.ToolDynamicInfo, info => (info.CycleLogReference, info.CycleLogRolloverFlag) = (0, 0));
                break;
            case SpecificCommand.ClearToolLog:
                Forget(MessageId.GetToolLog);
                break;
            case SpecificCommand.FactoryReset or SpecificCommand.DevFactoryReset:
                Seed();
                break;
        }
    }

    #endregion Requests

    #region Store

    private byte[] Find(MessageId getId, byte[] selector) =>
        _records.TryGetValue((getId, Convert.ToHexString(selector)), out var payload) ? payload : GetPayload(getId, CreateBlank(getId));

    private IToolPage Read(MessageId getId, byte[] payload) =>
        (IToolPage)_parsers[getId].Parse(RtsFrameCodec.Build((byte)((byte)getId | 0x80), payload), false);

    private string GetSelector(MessageId getId, IToolPage model) =>
        Convert.ToHexString(RtsFrameCodec.GetPayload(_parsers[getId].GetMessagePacket(model, false)));

    /// <summary>
    /// The payload the tool sends for <paramref name="model"/>: the set packet's, or for a cycle result (whose set
    /// packet is its acknowledgement) the model itself.
    /// </summary>
    private byte[] GetPayload(MessageId getId, IToolPage model) => getId == MessageId.GetCycleLog
        ? RtsFrameCodec.Write(model)
        : RtsFrameCodec.GetPayload(_parsers[getId].GetMessagePacket(model, true));

    private IToolPage CreateBlank(MessageId getId) => (IToolPage)Activator.CreateInstance(_parsers[getId].GetType().GetInterfaces()
        .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IToolMessageParser<>)).GetGenericArguments()[0])!;

    private void Store(MessageId getId, IToolPage model) => _records[(getId, GetSelector(getId, model))] = GetPayload(getId, model);

    private void Update<T>(MessageId getId, Action<T> change) where T : IToolPage
    {
        var model = (T)Read(getId, Find(getId, []));
        change(model);
        Store(getId, model);
    }

    private void Forget(MessageId getId)
    {
        foreach (var key in _records.Keys.Where(k => k.Id == getId).ToList())
            _records.Remove(key);
    }

    #endregion Store

    #region Console

    public override byte[] PushEor(bool isPass)
    {
        IToolPage eor;
        if (_isClutch)
        {
            ClutchToolDynamicInfo info = null!;
            Update<ClutchToolDynamicInfo>(MessageId.ToolDynamicInfo, d => (d.CycleCount, d.LifeTimeCycleCount, info) = ((byte)(d.CycleCount + 1), d.LifeTimeCycleCount + 1, d));
            eor = new ClutchEor
            {
                Result = (ushort)(isPass ? 0 : 0x100), IsPassCycle = isPass, ToolLifeCycle = info.LifeTimeCycleCount,
                CycleLocationNumber = (ushort)((info.LifeTimeCycleCount - 1) % ToolConstants.ToolMaxCycleLogs + 1),
                PsetNumber = ((ClutchPset)Read(MessageId.GetPset, Find(MessageId.GetPset, []))).PsetNumber, DateTime = Now,
            };
        }
        else
        {
            ToolDynamicInfo info = null!;
            Update<ToolDynamicInfo>(MessageId.ToolDynamicInfo, d =>
            {
                (d.CycleCount, d.LifeTimeCycleCount, info) = (d.CycleCount + 1, d.LifeTimeCycleCount + 1, d);
                if (d.CycleLogReference == ToolConstants.ToolMaxCycleLogs)
                    d.CycleLogRolloverFlag = 1;
                d.CycleLogReference = (ushort)(d.CycleLogReference % ToolConstants.ToolMaxCycleLogs + 1);
            });
            var pset = (RtsPset)Read(MessageId.GetPset, Find(MessageId.GetPset, GetSelectorBytes(new RtsPset { PsetNumber = info.ActivePset })));
            eor = new RtsEor
            {
                IsPassCycle = isPass, ToolStatus = (ushort)(isPass ? 0 : 1), ToolLifeCycle = info.LifeTimeCycleCount, CycleCounter = info.CycleCount,
                PsetNumber = pset.PsetNumber, TorqueLevel = pset.TorqueLevel, FlushLevel = pset.FlushLevel, TotalBatchCount = pset.BatchCount,
                Location = info.ToolLocation, JobId = info.JobId, DateTime = Now, CycleLocationNumber = info.CycleLogReference,
                Direction = pset.TighteningDirection, IsFullPower = pset.PowerMode, FaultCodes = isPass ? [] : [MotorFaultCode.OverTorque],
            };
        }

        // Kept under its cycle location, and as the last result (a get without a location).
        Store(MessageId.GetCycleLog, eor);
        _records[(MessageId.GetCycleLog, string.Empty)] = GetPayload(MessageId.GetCycleLog, eor);
        return RtsFrameCodec.Build((byte)MessageId.CycleResult, GetPayload(MessageId.GetCycleLog, eor));
    }

    public override bool SetControllerPaired(bool isPaired)
    {
        if (!_isClutch)
            Update<ToolDynamicInfo>(MessageId.ToolDynamicInfo, info => info.IsToolPaired = isPaired);
        return !_isClutch;
    }

    public override bool SetPasscode(string? passcode)
    {
        if (!_isClutch)
            Update<RtsToolSetting>(MessageId.GetToolSettings, setting =>
            {
                setting.IsPasscodeEnabled = passcode is not null;
                if (passcode is not null)
                    setting.Passcode = passcode.ToCharArray();
            });
        return !_isClutch;
    }

    /// <summary>
    /// The model number the tool reports (for RTS its third character tells a Wi-Fi tool, e.g. RHWC0240CR5A0).
    /// </summary>
    public string SetModelNumber(string modelNumber)
    {
        if (_isClutch)
            Update<ClutchToolInformation>(MessageId.ToolInfo, info => info.ModelNumber = modelNumber);
        else
            Update<ToolInformation>(MessageId.ToolInfo, info => info.ModelNumber = modelNumber);
        return $"model number: {modelNumber}";
    }

    private byte[] GetSelectorBytes(RtsPset pset) => RtsFrameCodec.GetPayload(_parsers[MessageId.GetPset].GetMessagePacket(pset, false));

    #endregion Console

    #region Seed

    /// <summary>
    /// The first contents, built from the models: identity, live state, settings, psets (and for RTS PM alarms,
    /// the two Wi-Fi pages and one fault log entry). A factory reset comes back to them.
    /// </summary>
    private void Seed()
    {
        _records.Clear();
        if (_isClutch)
        {
            Store(MessageId.ToolInfo, new ClutchToolInformation
            {
                ModelNumber = "QEC45PT", SerialNumber = "C2400117", ToolFamily = ToolFamily.ClutchTool, ToolModels = 1,
                HardwareVersion = new Version(1, 0, 0, 0), ToolMinSpeed = 200, ToolMaxSpeed = 1200, ToolMaxTorque = 45, IsProgrammableTool = true,
            });
            Store(MessageId.ToolDynamicInfo, new ClutchToolDynamicInfo { FirmwareVersion = new Version(1, 2, 0, 0) });
            Store(MessageId.GetToolSettings, new ClutchToolSetting { Buzzer = true, CycleStatus = true });
            Store(MessageId.GetPset, new ClutchPset { PsetNumber = 1, RundownSpeed = 800, TighteningSpeed = 400, ShiftDownValue = 360 });
            return;
        }

        // The MAC address: 8 bytes within the RTS range the assembly page accepts.
        Store(MessageId.ToolInfo, new ToolInformation
        {
            ModelNumber = "RHTC0240CR5A0", SerialNumber = "R2400117", ToolFamily = ToolFamily.Revolution, ToolModels = 1,
            HardwareVersion = new Version(1, 0, 0, 0), MacAddress = [0x00, 0x00, 0x00, 0x02, 0x31, 0x49, 0x01, 0x17],
        });
        Store(MessageId.ToolDynamicInfo, new ToolDynamicInfo { FirmwareVersion = new Version(2, 1, 0, 0), ActivePset = 1, ToolLocation = 1 });
        Store(MessageId.GetToolSettings, new RtsToolSetting { SleepTime = 1, Location = 1, EORBufferCount = 10, Passcode = "0000".ToCharArray() });
        // Torque levels 10 to 40, twice over: within the app's level list (1 to 40).
        for (byte number = 1; number <= ToolUtil.GetMaxPset(ToolFamily.Revolution); number++)
            Store(MessageId.GetPset, new RtsPset { PsetNumber = number, TorqueLevel = (byte)(10 * ((number - 1) % 4 + 1)), FlushLevel = 5, BatchCount = 1 });
        for (byte code = 1; code <= 3; code++)
            Store(MessageId.GetPmAlarm, new PMAlarm { AlarmCode = code, AlarmTime = Now, EndCycle = 100000 });
        for (byte page = 1; page <= 2; page++)
            Store(MessageId.GetWifi, new RtsWifi
            {
                PageNumber = page,
                WiFiSetting =
                {
                    Ssid = "plant", WifiPassword = string.Empty, UserIdentity = string.Empty, UserKey = string.Empty,
                    DeviceIp = IPAddress.Parse("192.168.1.50"), GatewayIp = IPAddress.Parse("192.168.1.1"),
                    NetmaskIp = IPAddress.Parse("255.255.255.0"), ServerIp = IPAddress.Parse("192.168.1.10"), ServerPort = 4545,
                },
            });
        Store(MessageId.GetToolLog, new RtsToolLog { LogNumber = 1, ToolLog = new ToolLog { DateTime = Now.AddDays(-1), FaultType = 0xE, FaultCode = 1 } });
    }

    #endregion Seed
}
