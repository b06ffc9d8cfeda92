/*
 * Opens a serial link to a recognised USB tool on Windows, passes incoming bytes on through
 * DataReceived and reports unplugging through DeviceDisconnected. Connect first calls
 * GetToolPorts, which lists serial devices and matches their IDs against the vendor/product table.
 * That fills both a flat port list and the per-family map _toolFamilyPorts. Connect then opens the
 * first port that can be opened, starts a background worker that polls the port once a second, and
 * calls GetToolFamilyType to name the family of the opened port. Each enumeration rebuilds the
 * family map, and it is cleared once the family has been read.
 */
using System.ComponentModel;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Models.Responses;
using System.IO.Ports;

namespace InsightConnect.Communications.Platforms.Windows.USB
{
    internal class UsbService : IUsbService
    {
        /// <summary>
        /// IDs are four hex digits, matched inside Windows device ID strings as
        /// VID_xxxx&amp;PID_yyyy.
        /// </summary>
        private const string _qxVendorId = "1B7B";
        private const string _qxProductId = "0012";
        private const string _rtsProductId = "0022";
        private const string _clutchToolVendorId = "067B";
        private const string _clutchToolProductId = "23A3";
        private const string _accessoryVendorId = "0525";
        private const string _accessoryProductId = "A4A7";
        /// <summary>
        /// Write timeout in milliseconds applied to each SerialPort created by Connect.
        /// </summary>
        private const int _writeWaitMillis = 200;
        /// <summary>
        /// Port settings used with no parity and one stop bit.
        /// </summary>
        private const int _baudRate = 115200;
        private const int _dataBits = 8;

        /// <summary>
        /// Replaced on every port attempt in Connect and set to null by Disconnect, so the worker
        /// and SendData check it for null before use.
        /// </summary>
        private SerialPort _serialPort;
        private BackgroundWorker _backgroundWorker;
        public event EventHandler<byte[]> DataReceived;
        private readonly IAppLogger _appLogger;

        /// <summary>
        /// Ports found per family during the last enumeration. GetToolPorts fills it and
        /// GetToolFamilyType clears it after the lookup.
        /// </summary>
        private readonly Dictionary<ToolFamily, List<string>> _toolFamilyPorts = new();
        /// <summary>
        /// Each family maps to one vendor/product pair; QX and Revolution share a
        /// vendor and differ only by product ID.
        /// </summary>
        private readonly Dictionary<ToolFamily, (string vendorId, string productId)> _toolConfigurations = new()
        {
            { ToolFamily.QX, (_qxVendorId, _qxProductId) },
            { ToolFamily.Revolution, (_qxVendorId, _rtsProductId) },
            { ToolFamily.ClutchTool, (_clutchToolVendorId, _clutchToolProductId) },
            { ToolFamily.Accessory, (_accessoryVendorId, _accessoryProductId) }
        };

        /// <summary>
        /// Lazy creates one shared instance on first access, but the public constructor still
        /// allows other instances, each with its own port and worker.
        /// </summary>
        private static readonly Lazy<UsbService> _lazyInstance = new(() => new UsbService());
        public static UsbService Instance => _lazyInstance.Value;
        public event EventHandler DeviceDisconnected;

        public UsbService()
        {
            _appLogger = AppLogger.Current;
        }

        /// <summary>
        /// Returns IsSuccess true only when a port ended up open. Value then carries the family of
        /// that port, or Unknown if the port is not in the map.
        /// </summary>
        public async Task<Response<ToolFamily>> Connect()
        {
            _appLogger.InformationLog(message: $"Windows USB connection process started");

            // Unknown is the "no tool" value returned on every failed path.
            var response = new Response<ToolFamily>
            {
                Value = ToolFamily.Unknown
            };

            var toolPorts = await GetToolPorts().ConfigureAwait(false);

            // Ports are tried in enumeration order and the first that opens ends the loop. A
            // missing port is logged and the next one is tried, but any other exception abandons
            // the whole attempt and returns the failed response.
            foreach (var selectedPort in toolPorts)
            {
                try
                {
                    if(selectedPort is null)
                    {
                        continue;
                    }

                    // The previous port object is disposed before each attempt, so only the most
                    // recently created one is kept.
                    _serialPort?.Dispose();
                    _serialPort = new SerialPort(selectedPort, _baudRate, Parity.None, _dataBits, StopBits.One)
                    {
                        WriteTimeout = _writeWaitMillis,
                        RtsEnable = true,
                    };

                    if (_serialPort.IsOpen)
                    {
                        _serialPort.DiscardInBuffer();
                        _serialPort.Close();
                        _serialPort.Dispose();
                        await Task.Delay(300);
                        _serialPort.Open();
                        break;
                    }

                    _serialPort.PortName = selectedPort;
                    // Waits 300 ms before opening. The input buffer is discarded after opening so
                    // stale bytes are not raised as data.
                    await Task.Delay(300);
                    _serialPort.Open();
                    _serialPort.DiscardInBuffer();

                    break;
                }
                catch (FileNotFoundException)
                {
                    _appLogger.ErrorLog(message: $"Could not find com port : {selectedPort}");
                }
                catch (Exception ex)
                {
                    _appLogger.ErrorLog(message: $"Windows USB connect exception : {ex}");

                    return response;
                }
            }

            // If every attempt failed, the last port object can still exist while closed, so
            // openness is checked and not just null.
            if (_serialPort is null || !_serialPort.IsOpen)
            {
                return response;
            }

            // Handlers are attached only after a successful open. OnDataReceived reads whatever is
            // buffered when the event fires.
            _serialPort.DataReceived += (s, e) =>
            {
                var serialPort = s as SerialPort;

                OnDataReceived(serialPort);
            };

            _serialPort.ErrorReceived += (s, e) =>
            {
                _appLogger.ErrorLog(message: $"Error from Windows USB {e.EventType}");
            };

            // The worker is created once and reused across connections; a busy worker is cancelled
            // and awaited until it stops before it is restarted.
            if (_backgroundWorker is null)
            {
                _backgroundWorker = new BackgroundWorker();
                _backgroundWorker.DoWork += BackgroundWorker_DoWork;
                _backgroundWorker.WorkerReportsProgress = false;
                _backgroundWorker.WorkerSupportsCancellation = true;
            }
            else if (_backgroundWorker.IsBusy)
            {
                _backgroundWorker.CancelAsync();
                while (_backgroundWorker.IsBusy)
                {
                    await Task.Delay(100);
                }
            }

            _backgroundWorker.RunWorkerAsync();

            response.IsSuccess = true;
            // Must run after GetToolPorts has filled the map. Because it clears the map, a second
            // call without a new enumeration would return Unknown.
            response.Value = GetToolFamilyType();

            _appLogger.InformationLog(message: $"Windows USB connection process completed");

            return response;
        }

        /// <summary>
        /// Runs on a worker thread and checks once a second whether the port has closed. When it
        /// has, it raises the disconnect event and requests its own cancellation, so the loop ends
        /// at the next check. While the port is null it just keeps waiting.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            _appLogger.InformationLog(message: $"Windows USB background worker started");

            var loopDelay = 1000;

            while (!_backgroundWorker.CancellationPending)
            {
                if (_serialPort is not null && !_serialPort.IsOpen)
                {
                    DeviceDetached();
                    _backgroundWorker.CancelAsync();
                }

                Thread.Sleep(loopDelay);
            }
        }

        public void DeviceAttached()
        {
        }

        public void DeviceDetached()
        {
            _appLogger.InformationLog(message: $"Windows USB device is detached");

            DeviceDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes and releases the port, then asks the worker to stop without waiting for it. Since
        /// the port is set to null first, the worker's next check does not treat this as a detach.
        /// Returns false only when an exception is thrown and logged.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                _appLogger.InformationLog(message: $"Windows USB disconnection process started");

                if (_serialPort is not null)
                {
                    _serialPort.Close();
                    _serialPort.Dispose();
                    _serialPort = null;
                }

                if (_backgroundWorker?.IsBusy == true)
                {
                    _backgroundWorker.CancelAsync();
                }

                _appLogger.InformationLog(message: $"Windows USB disconnection process completed");

                return true;
            }
            catch (Exception ex)
            {
                _appLogger.ErrorLog(message: $"Windows USB disconnect exception : {ex}");

                return false;
            }
        }

        /// <summary>
        /// Writes synchronously. False means no open port, while a write that exceeds the 200 ms
        /// timeout throws instead of returning false.
        /// </summary>
        public bool SendData(byte[] data)
        {
            if (_serialPort is not null && _serialPort.IsOpen)
            {
                _serialPort.Write(data, 0, data.Length);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sizes the buffer from BytesToRead, so when nothing is waiting no event is raised.
        /// </summary>
        private void OnDataReceived(SerialPort serialPort)
        {
            var data = new byte[serialPort.BytesToRead];

            if (data.Any())
            {
                serialPort.Read(data, 0, data.Length);
                DataReceived?.Invoke(this, data);
            }
        }

        /// <summary>
        /// Finds the family whose port list contains the open port's name, ignoring case. For
        /// example, if COM3 was found under Revolution and COM3 is open, Revolution is returned.
        /// </summary>
        private ToolFamily GetToolFamilyType()
        {
            // An unmatched search yields the default pair with a null list, which is mapped to
            // Unknown below.
            var (type, ports) = _toolFamilyPorts
                .FirstOrDefault(tp => tp.Value.Contains(_serialPort?.PortName, StringComparer.OrdinalIgnoreCase));
            type = ports is not null ? type : ToolFamily.Unknown;

            _toolFamilyPorts.Clear();

            return type;
        }

        /// <summary>
        /// Lists serial devices and tests each ID against every family pattern in table order. The
        /// first matching family whose device yields a port name gets that port, and the inner loop
        /// stops. An error opening one device is logged and the next family is tried. Any other
        /// failure returns the ports gathered so far, and no devices gives an empty list.
        /// </summary>
        private async Task<IEnumerable<string>> GetToolPorts()
        {
            _toolFamilyPorts.Clear();
            var toolPorts = new List<string>();
            try
            {
                _appLogger.InformationLog(message: "Get COM ports started");

                var devices = await global::Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(global::Windows.Devices.SerialCommunication.SerialDevice.GetDeviceSelector());

                if (devices == null || devices.Count == 0)
                {
                    return [];
                }

                _appLogger.InformationLog(message: $"Found {devices.Count} serial device(s)");

                foreach (var device in devices)
                {
                    if (string.IsNullOrEmpty(device.Id))
                    {
                        continue;
                    }

                    foreach (var (type, vidPid) in _toolConfigurations)
                    {
                        var (vendorId, productId) = vidPid;
                        var deviceIdPattern = $"VID_{vendorId}&PID_{productId}";

                        if (!device.Id.Contains(deviceIdPattern, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        try
                        {
                            // The SerialDevice is opened only to read its port name and is
                            // disposed when this try block ends, before Connect reopens the port
                            // through SerialPort.
                            using var comDevice = await global::Windows.Devices.SerialCommunication.SerialDevice.FromIdAsync(device.Id);
                            if (comDevice?.PortName is not null)
                            {
                                if (!_toolFamilyPorts.ContainsKey(type))
                                {
                                    _toolFamilyPorts[type] = new List<string>();
                                }

                                toolPorts.Add(comDevice.PortName);
                                _toolFamilyPorts[type].Add(comDevice.PortName);
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            _appLogger.InformationLog(message: $"Device Id : {device.Id}");
                            _appLogger.ErrorLog(message: $"Get serial device exception : {ex}");
                        }
                    }
                }

                _appLogger.InformationLog(message: $"Get COM ports completed. Found {toolPorts.Count} compatible port(s)");
            }
            catch (Exception ex)
            {
                _appLogger.ErrorLog(message: $"Windows get tool ports exception : {ex}");
            }

            return toolPorts;
        }
    }
}
