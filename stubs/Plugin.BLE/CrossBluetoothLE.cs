// Stand-in for Plugin.BLE.CrossBluetoothLE and the platform's Bluetooth radio: always on, with one device in range,
// the simulated tool, whose characteristics are relayed to and from the tool's serial port.
using System.IO.Ports;
using System.Security.Cryptography;
using System.Text;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE;

public static class CrossBluetoothLE
{
    private static readonly Lazy<IBluetoothLE> _current = new(() => new BluetoothLE());

    public static IBluetoothLE Current => _current.Value;
}

internal sealed class BluetoothLE : IBluetoothLE
{
    public IAdapter Adapter { get; } = new BluetoothAdapter();
    public bool IsOn => true;
    public event EventHandler<BluetoothStateChangedArgs>? StateChanged;
}

internal sealed class BluetoothAdapter : IAdapter
{
    private CancellationTokenSource? _scan;

    public int ScanTimeout { get; set; } = 10000;
    public bool IsScanning => _scan is not null;
    public event EventHandler<DeviceEventArgs>? DeviceDiscovered;
    public event EventHandler<DeviceEventArgs>? DeviceDisconnected;
    public event EventHandler<DeviceErrorEventArgs>? DeviceConnectionLost;

    /// <summary>
    /// Reports the tool when it advertises one of the given services; the scan ends after ScanTimeout or on stop.
    /// </summary>
    public async Task StartScanningForDevicesAsync(Guid[] serviceUuids)
    {
        using var scan = _scan = new CancellationTokenSource(ScanTimeout);
        if (ToolDevice.InRange() is { } tool && serviceUuids.Contains(ToolDevice.ToolServiceId))
            DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = tool });
        await Task.Delay(Timeout.Infinite, scan.Token).ContinueWith(_ => { });
        _scan = null;
    }

    public Task StopScanningForDevicesAsync()
    {
        _scan?.Cancel();
        return Task.CompletedTask;
    }

    public Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters, CancellationToken cancellationToken)
    {
        if (ToolDevice.InRange() is not { } tool || tool.Id != deviceGuid)
            throw new DeviceConnectionException($"Device {deviceGuid} is not in range");

        tool.Open(() => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = tool }));
        return Task.FromResult<IDevice>(tool);
    }

    public Task DisconnectDeviceAsync(IDevice device)
    {
        ((ToolDevice)device).Close();
        DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
        return Task.CompletedTask;
    }
}

/// <summary>
/// The simulated tool: INSIGHT_TOOL_PORT names its serial port (the pty link), INSIGHT_TOOL_FAMILY (qx, rts, clutch,
/// accessory) is what its Model Number characteristic reads. Its tool service holds, in this order, the write
/// characteristic (bytes go to the port), the pairing characteristic (reads result code 0: pairing accepted) and the
/// notify characteristic (bytes from the port).
/// </summary>
internal sealed class ToolDevice : IDevice
{
    public static readonly Guid ToolServiceId = Guid.Parse("0000dead-0000-1000-8000-00805f9b34fb");
    private static readonly Guid _deviceInformationServiceId = Guid.Parse("0000180a-0000-1000-8000-00805f9b34fb");
    private static readonly Guid _modelNumberId = Guid.Parse("00002a24-0000-1000-8000-00805f9b34fb");

    private readonly string _portPath;
    private readonly Characteristic _write, _pairing, _notify, _modelNumber;
    private SerialPort? _port;

    private ToolDevice(string portPath, string family)
    {
        _portPath = portPath;
        Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(portPath)));
        Name = Path.GetFileName(portPath);
        _write = new(Guid.Parse("0000dea1-0000-1000-8000-00805f9b34fb"), write: Write);
        _pairing = new(Guid.Parse("0000dea2-0000-1000-8000-00805f9b34fb"), read: () => Read([]));
        _notify = new(Guid.Parse("0000dea3-0000-1000-8000-00805f9b34fb"));
        _modelNumber = new(_modelNumberId, read: () => Read(Encoding.ASCII.GetBytes(family)));
    }

    public Guid Id { get; }
    public string Name { get; }
    public DeviceState State { get; private set; }

    public static ToolDevice? InRange() =>
        Environment.GetEnvironmentVariable("INSIGHT_TOOL_PORT") is { Length: > 0 } port && File.Exists(port)
            ? new ToolDevice(port, Environment.GetEnvironmentVariable("INSIGHT_TOOL_FAMILY") ?? string.Empty)
            : null;

    public Task<IService> GetServiceAsync(Guid id) => Task.FromResult<IService>(
        id == ToolServiceId ? new Service([_write, _pairing, _notify])
        : id == _deviceInformationServiceId ? new Service([_modelNumber])
        : null!);

    public Task<int> RequestMtuAsync(int requestValue) => Task.FromResult(requestValue);

    public void Open(Action connectionLost)
    {
        try
        {
            _port = new SerialPort(_portPath, 115200);
            _port.Open();
        }
        catch (Exception ex)
        {
            throw new DeviceConnectionException($"Cannot reach {Name}: {ex.Message}");
        }

        State = DeviceState.Connected;
        _ = RelayAsync(_port, connectionLost);
    }

    public void Close()
    {
        State = DeviceState.Disconnected;
        var port = _port;
        _port = null;
        port?.Close();
    }

    /// <summary>
    /// Notifies every chunk the port delivers; a read that fails while still connected means the line dropped.
    /// </summary>
    private async Task RelayAsync(SerialPort port, Action connectionLost)
    {
        var buffer = new byte[512];
        try
        {
            while (true)
            {
                var count = await port.BaseStream.ReadAsync(buffer);
                _notify.Update(buffer[..count]);
            }
        }
        catch (Exception)
        {
            if (_port != port)
                return;

            Close();
            connectionLost();
        }
    }

    private (byte[], int) Read(byte[] value) =>
        State == DeviceState.Connected ? (value, 0) : throw new CharacteristicReadException($"{Name} is not connected");

    /// <summary>
    /// Result code 0 when the bytes went to the port, 1 when the tool is not connected.
    /// </summary>
    private int Write(byte[] data)
    {
        if (_port is not { IsOpen: true } port)
            return 1;

        port.Write(data, 0, data.Length);
        return 0;
    }
}

internal sealed class Service(IReadOnlyList<ICharacteristic> characteristics) : IService
{
    public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync() => Task.FromResult(characteristics);
}

internal sealed class Characteristic(Guid id, Func<(byte[], int)>? read = null, Func<byte[], int>? write = null) : ICharacteristic
{
    private bool _isUpdating;

    public Guid Id => id;
    public byte[] Value { get; private set; } = [];
    public event EventHandler<CharacteristicUpdatedEventArgs>? ValueUpdated;

    public Task<(byte[] data, int resultCode)> ReadAsync() =>
        Task.FromResult(read?.Invoke() ?? throw new CharacteristicReadException($"Characteristic {id} cannot be read"));

    public Task<int> WriteAsync(byte[] data) =>
        Task.FromResult(write?.Invoke(data) ?? throw new InvalidOperationException($"Characteristic {id} cannot be written"));

    public Task StartUpdatesAsync()
    {
        _isUpdating = true;
        return Task.CompletedTask;
    }

    public Task StopUpdatesAsync()
    {
        _isUpdating = false;
        return Task.CompletedTask;
    }

    public void Update(byte[] value)
    {
        Value = value;
        if (_isUpdating)
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs { Characteristic = this });
    }
}
