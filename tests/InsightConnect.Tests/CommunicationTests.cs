using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Communications.Communicators;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.QX.Factory;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Services;

namespace InsightConnect.Tests;

/// <summary>
/// The app's Communicator, built as ConfigureExtensions builds it, over the real USB and BLE communicators, talking to
/// the simulated tool (stubs/ToolSimulator, a child process on a pty). The test host runs with the modem-line shim
/// preloaded (the runsettings the csproj generates).
/// </summary>
public sealed class CommunicationTests : IDisposable
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
    private readonly Communicator _communicator = new(AppLogger.Current, new LocalizationService());
    private ToolProcess? _tool;

    /// <summary>
    /// Starts the simulated tool of <paramref name="family"/> and names its port as the attached tool.
    /// </summary>
    private async Task PlugToolAsync(string family)
    {
        _tool = await ToolProcess.StartAsync(family);
        Environment.SetEnvironmentVariable("INSIGHT_TOOL_PORT", _tool.PortPath);
        Environment.SetEnvironmentVariable("INSIGHT_TOOL_FAMILY", family);
    }

    private async Task ConnectAsync(CommunicationMode mode, ToolFamily family)
    {
        _communicator.Initialise(mode);
        var device = mode == CommunicationMode.BLE ? Assert.Single(await _communicator.GetDevices().WaitAsync(Timeout)) : null;
        var response = await _communicator.ConnectAsync(device).WaitAsync(Timeout);
        Assert.True(response.IsSuccess, response.ErrorMessage);
        Assert.True(_communicator.IsToolConnected);
        Assert.Equal(family, _communicator.ToolFamily);
    }

    private async Task<T> ExchangeAsync<T>(IToolMessageParser parser, IToolPage? page, bool isSetPack = false)
    {
        var response = await _communicator.SetToolMessage<T>(parser, page!, isSetPack).WaitAsync(Timeout);
        Assert.True(response.IsSuccess, response.ErrorMessage);
        return response.Value;
    }

    /// <summary>
    /// Has the tool push a cycle result and returns it as EorReceived raised it.
    /// </summary>
    private async Task<byte[]> PushEorAsync()
    {
        var received = new TaskCompletionSource<byte[]>();
        _communicator.EorReceived += (_, eor) => received.TrySetResult(eor);
        _tool!.Send("eor");
        return await received.Task.WaitAsync(Timeout);
    }

    [Fact]
    public async Task UsbQxToolPagesAreReadAndWrittenAndItsEorIsReceived()
    {
        await PlugToolAsync("qx");
        await ConnectAsync(CommunicationMode.USB, ToolFamily.QX);

        var map = await ExchangeAsync<FlashMemory>(new FlashMemoryParser(), new FlashMemory { PageId = ToolConstants.Page_10 });
        Assert.StartsWith("QX", (await ExchangeAsync<FactoryA>(new FactoryAParser(), new FactoryA { PageId = map.FactoryDataPage })).ModelNumber);
        var setting = await ExchangeAsync<GeneralSetting>(new GeneralSettingParser(), new GeneralSetting { PageId = map.GeneralSettingStartPage });
        setting.IdleTimeout += 60;
        await ExchangeAsync<GeneralSetting>(new GeneralSettingParser(), setting, isSetPack: true);
        var readBack = await ExchangeAsync<GeneralSetting>(new GeneralSettingParser(), new GeneralSetting { PageId = map.GeneralSettingStartPage });
        Assert.Equal(setting.IdleTimeout, readBack.IdleTimeout);

        // An unframed report with id 4.
        Assert.Equal(4, (await PushEorAsync())[4]);
    }

    [Fact]
    public async Task UsbRtsToolRecordsAreReadAndWrittenAndItsEorIsReceived()
    {
        await PlugToolAsync("rts");
        await ConnectAsync(CommunicationMode.USB, ToolFamily.Revolution);

        Assert.StartsWith("R", (await ExchangeAsync<ToolInformation>(new ToolInfoParser(), null)).ModelNumber);
        var pset = await ExchangeAsync<RtsPset>(new RtsPsetParser(), new RtsPset { PsetNumber = 2 });
        pset.TorqueLevel += 7;
        Assert.True((await ExchangeAsync<BaseRtsSetResponse>(new RtsPsetParser(), pset, isSetPack: true)).IsSuccess);
        Assert.Equal(pset.TorqueLevel, (await ExchangeAsync<RtsPset>(new RtsPsetParser(), new RtsPset { PsetNumber = 2 })).TorqueLevel);

        // A framed report, id 0x92.
        Assert.Equal((byte)MessageId.CycleResult, (await PushEorAsync())[3]);
    }

    /// <summary>
    /// Over USB on Linux SerialPort.IsOpen stays true after the pty hangs up, so UsbService's poll never sees a drop;
    /// the drop is seen over BLE, whose stand-in reports a lost connection.
    /// </summary>
    [Fact]
    public async Task BleToolDroppingTheLineIsReportedAsDisconnected()
    {
        await PlugToolAsync("qx");
        await ConnectAsync(CommunicationMode.BLE, ToolFamily.QX);
        var changed = new TaskCompletionSource<bool>();
        _communicator.ToolStateChanged += (_, isConnected) => changed.TrySetResult(isConnected);

        _tool!.Send("drop");

        Assert.False(await changed.Task.WaitAsync(Timeout));
        Assert.False(_communicator.IsToolConnected);
    }

    public void Dispose()
    {
        _communicator.DisconnectAsync().Wait(Timeout);
        _tool?.Dispose();
    }
}
