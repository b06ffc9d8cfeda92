// Stand-in for the Plugin.BLE abstractions (contracts, event arguments, exceptions) that BleCommunicator uses.
namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Only two states are defined here; Plugin.BLE's DeviceState also has Connecting and Limited.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// Only TurningOff is defined here; Plugin.BLE's BluetoothState also has On, Off and other
    /// states.
    /// </summary>
    public enum BluetoothState
    {
        TurningOff
    }

    public class ConnectParameters
    {
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    using Plugin.BLE.Abstractions.EventArgs;

    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
        bool IsOn { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        int ScanTimeout { get; set; }
        bool IsScanning { get; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        Task StartScanningForDevicesAsync(Guid[] serviceUuids);
        Task StopScanningForDevicesAsync();
        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters, CancellationToken cancellationToken);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        DeviceState State { get; }
        Task<IService> GetServiceAsync(Guid id);
        Task<int> RequestMtuAsync(int requestValue);
    }

    public interface IService
    {
        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        Guid Id { get; }
        byte[] Value { get; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task<(byte[] data, int resultCode)> ReadAsync();
        Task<int> WriteAsync(byte[] data);
        Task StartUpdatesAsync();
        Task StopUpdatesAsync();
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothState NewState { get; init; }
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public ICharacteristic Characteristic { get; init; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class CharacteristicReadException(string message) : Exception(message);

    public class DeviceConnectionException(string message) : Exception(message);
}
