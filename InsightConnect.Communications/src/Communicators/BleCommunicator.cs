/*
 * Manages a Bluetooth Low Energy link to a tool: it scans for devices advertising one service,
 * connects, sends bytes and relays incoming notifications. Connect binds that service's
 * characteristics by position for writing, a pairing check and notifications, reads a model string
 * from a second service to choose the tool family, then starts notifications and hooks the adapter
 * disconnect and Bluetooth state events. Each notification payload passes through
 * TrimTrailingBytes before DataReceived is raised, and empty results are dropped. The connected
 * device, the two characteristics and the event hooks are shared state that the disconnect paths
 * unhook and clear, so Connect must succeed again before SendDataAsync or Disconnect can work.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Responses;
using Microsoft.Maui.Devices;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;

namespace InsightConnect.Communications.Communicators;

internal class BleCommunicator : IBleCommunicator
{
    #region Constants

    /// <summary>
    /// Used both as the scan filter in GetDevices and as the service whose characteristics Connect
    /// binds.
    /// </summary>
    private const string _uuIdForScan = "0000dead-0000-1000-8000-00805f9b34fb";

    #endregion

    #region Fields

    private readonly IAdapter _adapter;
    private readonly IBluetoothLE _bluetoothLE;
    private readonly IAppLogger _appLogger;
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Set by Connect and reset to null by UnInitialise; the two characteristics below share this
    /// lifetime.
    /// </summary>
    private IDevice? _connectedDevice;
    private ICharacteristic? _writeCharacteristic;
    private ICharacteristic? _updateCharacteristic;
    private readonly Guid _uuId;

    #endregion

    #region Events

    public event EventHandler<byte[]>? DataReceived;
    public event EventHandler? DeviceDisconnected;

    #endregion Events

    #region Propeties

    public bool IsCurrentStateEnabled => CrossBluetoothLE.Current.IsOn;
    public CommunicationMode CommunicationMode => CommunicationMode.BLE;

    #endregion Propeties

    #region Constructor

    public BleCommunicator(IAppLogger appLogger, ILocalizationService localizationService)
    {
        _bluetoothLE = CrossBluetoothLE.Current;
        _adapter = _bluetoothLE.Adapter;
        _uuId = Guid.Parse(_uuIdForScan);
        _adapter.ScanTimeout = 5000;
        _appLogger = appLogger;
        _localizationService = localizationService;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// On any failure Value stays ToolFamily.Unknown and IsSuccess stays false; only the pairing
    /// and cancellation paths set ErrorMessage. Each failure path calls DisconnectAndUnInitialise,
    /// so no partial link or event hook is left behind.
    /// </summary>
    public async Task<Response<ToolFamily>> Connect(IRDevice device)
    {
        _appLogger.InformationLog("BLE connection process started");
        Response<ToolFamily> response = new() { Value = ToolFamily.Unknown };
        try
        {
            // A scan still running is stopped before the connect attempts begin.
            if (_adapter.IsScanning)
            {
                await _adapter.StopScanningForDevicesAsync().ConfigureAwait(false);
            }

            var tokenSource = new CancellationTokenSource();
            // One 10-second deadline covers all connect attempts together, not each one
            // separately.
            tokenSource.CancelAfter(10000);

            // Android gets two attempts and other platforms one; on Android, a first attempt that
            // is not Connected after the 500 ms pause leads to a second attempt.
            var retryCount = DeviceInfo.Platform == DevicePlatform.Android ? 2 : 1;
            var retry = 0;
            while (retry < retryCount)
            {
                _connectedDevice = await _adapter.ConnectToKnownDeviceAsync(device.DeviceId, new ConnectParameters(), tokenSource.Token).ConfigureAwait(false);
                await Task.Delay(500);
                if (_connectedDevice.State is DeviceState.Connected)
                {
                    break;
                }
                retry++;
            }

            // Characteristics are taken by position: index 0 for writes, 1 for the pairing check
            // and 2 for notifications. The returned list must therefore hold at least three
            // entries in this order.
            var servicesCharacteristics = await (await _connectedDevice!.GetServiceAsync(_uuId).ConfigureAwait(false)).GetCharacteristicsAsync().ConfigureAwait(false);

            _writeCharacteristic = servicesCharacteristics[0];
            _updateCharacteristic = servicesCharacteristics[2];

            await _connectedDevice.RequestMtuAsync(110).ConfigureAwait(false);

            var pairingDeclineMessage = _localizationService.GetValue("Common_Pairing_Declined");
            try
            {
                var pairingServiceResponse = await servicesCharacteristics[1].ReadAsync().ConfigureAwait(false);

                // A nonzero second element of the read result counts as a declined pairing, and
                // the link is torn down.
                if (pairingServiceResponse.Item2 is not 0)
                {
                    await DisconnectAndUnInitialise().ConfigureAwait(false);
                    response.ErrorMessage = pairingDeclineMessage;
                    return response;
                }
            }
            catch (CharacteristicReadException exception)
            {
                // A failed read of the pairing characteristic is handled the same way as a
                // declined pairing.
                _appLogger.ErrorLog($"BLE characteristic read exception : {exception}");
                await DisconnectAndUnInitialise().ConfigureAwait(false);
                response.ErrorMessage = pairingDeclineMessage;
                return response;
            }

            var deviceInfoServiceCharacteristics = await (await _connectedDevice.GetServiceAsync(Guid.Parse("0000180a-0000-1000-8000-00805f9b34fb")).ConfigureAwait(false)).GetCharacteristicsAsync().ConfigureAwait(false);

            // The characteristic is picked by id from the second service, and its bytes become the
            // string that GetToolFamilyType matches.
            var modelCharacteristics = deviceInfoServiceCharacteristics.FirstOrDefault(d => d.Id == Guid.Parse("00002a24-0000-1000-8000-00805f9b34fb"));
            var modelBytes = await modelCharacteristics!.ReadAsync().ConfigureAwait(false);

            await SubscribeForValueChange().ConfigureAwait(false);

            // Disconnect and state handlers are attached only after every read has succeeded.
            // Earlier failures therefore never leave them hooked.
            _adapter.DeviceDisconnected += OnBleDeviceDisconnected;
            _adapter.DeviceConnectionLost += OnBleDeviceConnectionLost;
            _bluetoothLE.StateChanged += Ble_StateChanged;

            _appLogger.InformationLog("BLE events are subscribed");

            response.IsSuccess = true;
            // For example, a model string starting with "RTS" yields Revolution. A string that
            // matches neither prefix still returns success, with Value Unknown.
            response.Value = GetToolFamilyType(modelBytes.Item1.GetValue<string>(0, modelBytes.Item1.Length, false));
            _appLogger.InformationLog("BLE connection process completed");
            return response;
        }
        catch (DeviceConnectionException ex)
        {
            // Connection failures return the default response without a message, so callers see
            // only IsSuccess false.
            _appLogger.ErrorLog($"BLE device connection exception : {ex}");
            await DisconnectAndUnInitialise().ConfigureAwait(false);
            return response;
        }
        catch (TaskCanceledException tcex)
        {
            _appLogger.ErrorLog($"BLE task canceled exception : {tcex}");
            await DisconnectAndUnInitialise().ConfigureAwait(false);
            response.ErrorMessage = _localizationService.GetValue("BluetoothToolPage_Error_Connect_PairedTool");
            return response;
        }
        catch (Exception ex)
        {
            _appLogger.ErrorLog($"BLE connect exception : {ex}");
            await DisconnectAndUnInitialise().ConfigureAwait(false);
            return response;
        }
    }

    /// <summary>
    /// Notifications stop and handlers are removed before the adapter disconnect, so
    /// OnBleDeviceDisconnected does not raise DeviceDisconnected for a disconnect the caller asked
    /// for. Any exception, including one from a null update characteristic when nothing is
    /// connected, returns false and skips UnInitialise.
    /// </summary>
    public async Task<bool> Disconnect()
    {
        try
        {
            _appLogger.InformationLog("BLE disconnection process started");

            await _updateCharacteristic!.StopUpdatesAsync().ConfigureAwait(false);
            UnSubscribe();
            await _adapter.DisconnectDeviceAsync(_connectedDevice).ConfigureAwait(false);
            UnInitialise();

            _appLogger.InformationLog("BLE disconnection process completed");
            return true;
        }
        catch (Exception ex)
        {
            _appLogger.ErrorLog($"BLE disconnect exception : {ex}");
            return false;
        }
    }

    /// <summary>
    /// Only devices advertising the scan service are reported, and a null device name is stored as
    /// an empty string.
    /// </summary>
    public async Task<IList<IRDevice>> GetDevices()
    {
        _appLogger.InformationLog("BLE get devices started");

        var devices = new List<IRDevice>();
        // A handler is added for this scan only and removed when the scan ends. The list fills
        // while the scan runs for up to ScanTimeout (5 seconds).
        EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs> onDiscovered = (s, args) => { devices.Add(new IRDevice { DeviceId = args.Device.Id, Name = args.Device.Name?.Trim() ?? string.Empty }); };
        _adapter.DeviceDiscovered += onDiscovered;
        try
        {
            await _adapter.StartScanningForDevicesAsync(new[] { _uuId }).ConfigureAwait(false);
        }
        finally
        {
            // Removing the handler in finally keeps later scans from adding to this list, even
            // when starting the scan throws.
            _adapter.DeviceDiscovered -= onDiscovered;
        }

        _appLogger.InformationLog("BLE get devices completed");

        return devices;
    }

    public bool UnPairDevice(IRDevice iRDevice)
    {
        return false;
    }

    /// <summary>
    /// Needs a successful Connect first, because Connect sets the write characteristic. Returns
    /// true only when WriteAsync returns 0.
    /// </summary>
    public async Task<bool> SendDataAsync(Byte[] data)
    {
        try
        {
            var writeResult = await _writeCharacteristic!.WriteAsync(data).ConfigureAwait(false);
            return writeResult == 0;
        }
        catch (CharacteristicReadException ex)
        {
            _appLogger.ErrorLog($"BLE send data exception : {ex}");
            return false;
        }
    }

    /// <summary>
    /// Ble_StateChanged is invoked for any Bluetooth state changes on the mobile device such as Bluetooth turn on/off.
    /// </summary>
    private void Ble_StateChanged(object? sender, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs e)
    {
        _appLogger.InformationLog("BLE StateChanged event raised");

        // Only a turn-off while a device is still Connected is acted on. It reuses the disconnect
        // handler, so listeners get DeviceDisconnected and the state is cleared.
        if (e.NewState is BluetoothState.TurningOff && _connectedDevice != null && _connectedDevice.State is DeviceState.Connected)
        {
            OnBleDeviceDisconnected(this, new Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs { Device = _connectedDevice });
        }
    }
    #endregion

    #region Private Methods

    private async Task SubscribeForValueChange()
    {
        // The handler is attached before StartUpdatesAsync, so it is in place when the first
        // notification arrives.
        _updateCharacteristic!.ValueUpdated += (obj, cargs) =>
        {
            var result = TrimTrailingBytes(cargs.Characteristic.Value);
            if (result.Length > 0)
            {
                DataReceived?.Invoke(this, result);
            }
        };
        await _updateCharacteristic.StartUpdatesAsync().ConfigureAwait(false);
    }

    private void UnSubscribe()
    {
        // Removing a handler that was never added does nothing in C#, so Connect's failure paths
        // can call this before any handler was attached.
        _bluetoothLE.StateChanged -= Ble_StateChanged;
        _adapter.DeviceDisconnected -= OnBleDeviceDisconnected;
        _adapter.DeviceConnectionLost -= OnBleDeviceConnectionLost;

        _appLogger.InformationLog("BLE events are unsubscribed");
    }

    private void UnInitialise()
    {
        // Once these are null, SendDataAsync and Disconnect need a new Connect to work.
        _connectedDevice = null;
        _updateCharacteristic = null;
        _writeCharacteristic = null;
        _appLogger.InformationLog("BLE properties are uninitialised");
    }

    /// <summary>
    /// Unhooks events, disconnects the current device if any, and clears references.
    /// </summary>
    private async Task DisconnectAndUnInitialise()
    {
        UnSubscribe();
        try
        {
            // Disconnect errors are logged and swallowed, so UnInitialise runs even when the
            // adapter call throws.
            if (_connectedDevice != null)
            {
                await _adapter.DisconnectDeviceAsync(_connectedDevice).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _appLogger.ErrorLog($"BLE disconnect exception : {ex}");
        }
        UnInitialise();
    }

    private void OnBleDeviceConnectionLost(object? sender, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
    {
        _appLogger.InformationLog("BLE DeviceConnectionLost event raised");

        // Listeners are told first. The handlers are then removed, so a second disconnect event
        // for the same device is not reported again.
        DeviceDisconnected?.Invoke(this, e);
        UnSubscribe();
        UnInitialise();
    }

    private void OnBleDeviceDisconnected(object? sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
    {
        _appLogger.InformationLog("BLE DeviceDisconnected event raised");

        // Also reached from Ble_StateChanged with an event built there when Bluetooth is turning
        // off.
        DeviceDisconnected?.Invoke(this, e);
        UnSubscribe();
        UnInitialise();
    }

    /// <summary>
    /// Matches on model number prefix, ignoring case; e.g. "QX-200" maps to QX.
    /// </summary>
    private ToolFamily GetToolFamilyType(string modelNumber)
    {
        if (modelNumber.StartsWith("rts", StringComparison.OrdinalIgnoreCase)) return ToolFamily.Revolution;
        if (modelNumber.StartsWith("qx", StringComparison.OrdinalIgnoreCase)) return ToolFamily.QX;
        return ToolFamily.Unknown;
    }

    /// <summary>
    /// Shortens a payload by dropping a count of bytes from its end. A payload starting with 0xAA
    /// is cut to the length in its second byte: 8 bytes with input[1] = 5 keep the first 5, while
    /// input[1] of 8 or more keeps all 8. Otherwise, payloads of 72 bytes or fewer are returned as
    /// the same array.
    /// </summary>
    private byte[] TrimTrailingBytes(in byte[] input)
    {
        if (input == null || input.Length == 0) // Check if the input is null or empty
        {
            _appLogger.InformationLog("Received response is null or empty");
            return Array.Empty<byte>();
        }

        var bytesToEliminate = 0;

        // The 0xAA check comes first, so it applies even to payloads longer than 72 bytes. A
        // single-byte 0xAA payload falls through to the else branch and is returned unchanged.
        if (input.Length > 1 && input[0] == 0xAA)
        {
            var length = input[1];
            if (input.Length > length)
            {
                bytesToEliminate = input.Length - length;
            }
        }
        else if (input.Length > 72)
        {
            // For longer payloads, the byte at index 4 picks how many trailing bytes to drop; a
            // 100-byte payload with input[4] = 0x05 keeps 85 bytes. The listed zero cases and any
            // unlisted value drop nothing but still produce a copy below.
            switch (input[4])
            {
                case 0x08:
                case 0x09:
                case 0x0A:
                case 0x0D:
                case 0x0F:
                case 0x10:
                    bytesToEliminate = 0;
                    break;
                case 0x05:
                case 0x0C:
                    bytesToEliminate = 15;
                    break;
                case 0x06:
                case 0x0B:
                case 0x0E:
                    bytesToEliminate = 79;
                    break;
                case 0x04:
                    bytesToEliminate = 17;
                    break;
                case 0x07:
                    bytesToEliminate = 80;
                    break;
                case 0x21:
                    bytesToEliminate = 76;
                    break;
                case 0x11:
                    bytesToEliminate = 73;
                    break;
                default:
                    break;
            }
        }
        else
        {
            return input;
        }

        // Calculate the new length
        int newLength = input.Length - bytesToEliminate;

        // Ensure the new length is valid
        if (newLength <= 0)
        {
            // For example, input[4] = 0x07 on a 73-byte payload gives 73 − 80 = −7. The method
            // then returns an empty array, and SubscribeForValueChange does not raise
            // DataReceived.
            _appLogger.InformationLog("Calculated new length is less than or equal to zero. Received response : " + string.Join(',', input));
            return Array.Empty<byte>(); // Return empty array if data to be eliminated is entire received response
        }

        // Create a new array with the new length
        byte[] result = new byte[newLength];

        // Copy the desired elements from input to result
        Array.Copy(input, 0, result, 0, newLength);

        // On this path the result is always a new array, unlike the unchanged array returned for
        // short payloads.
        return result;
    }

    #endregion
}
