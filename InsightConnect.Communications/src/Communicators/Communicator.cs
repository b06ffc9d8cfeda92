/*
 * Routes request and reply traffic between callers and whichever transport Initialise selects (BLE
 * or USB), with one outstanding request at a time. Initialise must run before ConnectAsync, which
 * subscribes to the transport's data and disconnect events and records the connection state and
 * the reported tool family. SendDataAsync stores a pending TaskCompletionSource tagged with the
 * request's task state, sends the packet and retries on timeout. OnDataReceived then completes
 * that source, raises EorReceived for end-of-report frames, or raises ToolResponseReceived when
 * nothing is waiting. Revolution replies are first gathered for 100 ms and judged as one frame,
 * and a device disconnect unsubscribes and drops the transport, so Initialise must be called
 * again.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.Responses;
using Polly;

namespace InsightConnect.Communications.Communicators
{
    /// <summary>
    /// Initialize the Communicator(ex, BLE)
    /// Register events of communicator
    /// </summary>
    public class Communicator : ICommunicator
    {
        #region Private Members

        /// <summary>
        /// Null until Initialise runs, and null again after a device disconnect; every member that
        /// dereferences it without a check needs Initialise first.
        /// </summary>
        private IBaseCommunicator? _deviceCommunicator;
        /// <summary>
        /// The single pending request; each new send replaces it, so only the latest request can be
        /// completed by an incoming reply, and its AsyncState holds that request's task state.
        /// </summary>
        private TaskCompletionSource<byte[]>? _taskCompletionSource;
        private readonly IAppLogger _appLogger;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// True while a 100 ms collection window for Revolution packets is open; packets arriving
        /// during it only append to the buffer.
        /// </summary>
        private bool _isSegmentDelayed = false;
        private readonly List<byte> _segmentedResponseBytes = [];
        /// <summary>
        /// Task state of the latest send; a reply is accepted only when the pending task's
        /// AsyncState is this same object.
        /// </summary>
        private object? _state = -1;
        /// <summary>
        /// Task states, stored as strings, whose replies are logged by length only.
        /// </summary>
        private readonly HashSet<string> _nonLoggingTaskStates = [];
        /// <summary>
        /// Set on each send; LogResponse turns it back to true after hiding one reply.
        /// </summary>
        private bool _canLogPacket = true;

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Specifies whether tool is connected or not
        /// </summary>
        public bool IsToolConnected { get; private set; }

        /// <summary>
        /// Specifies family name of connected tool
        /// </summary>
        public ToolFamily ToolFamily { get; private set; } = ToolFamily.Unknown;

        /// <summary>
        /// Specifies current communication mode of connected tool
        /// </summary>
        public CommunicationMode CommunicationType { get; private set; }

        /// <summary>
        /// False while no transport is initialised.
        /// </summary>
        public bool IsCurrentStateEnabled => _deviceCommunicator?.IsCurrentStateEnabled ?? false;

        #endregion Public Members

        #region Events

        /// <summary>
        /// Triggers when the response from tool is OK of ERROR.
        /// It is used for Set methods to identify the device is ready to process next command.
        /// </summary>
        public event EventHandler<byte[]>? ToolResponseReceived;

        /// <summary>
        /// Triggers when the response from tool is EOR(End Of Report)
        /// It is used for Output methods to get the report from the device
        /// </summary>
        public event EventHandler<byte[]>? EorReceived;
        /// <summary>
        /// Raised with the new value only when the connected flag actually changes.
        /// </summary>
        public event EventHandler<bool>? ToolStateChanged;

        #endregion Events

        #region Constructor

        public Communicator(IAppLogger appLogger, ILocalizationService localizationService)
        {
            _appLogger = appLogger;
            _localizationService = localizationService;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Initialize the communication mode(ex,BLE, Bluetooth or USB).
        /// </summary>
        public void Initialise(CommunicationMode mode)
        {
            // No need to initialise the same mode again
            if (_deviceCommunicator is not null && _deviceCommunicator.CommunicationMode == mode)
                return;

            _appLogger.InformationLog($"Initialisation of communication mode : {mode}");
            // Any mode other than BLE or USB throws NotImplementedException and leaves the
            // previous transport in place.
            _deviceCommunicator = mode switch
            {
                CommunicationMode.BLE => new BleCommunicator(_appLogger, _localizationService),
                CommunicationMode.USB => new UsbCommunicator(),
                _ => throw new NotImplementedException(nameof(mode)),
            };
        }

        /// <summary>
        /// Requires Initialise first. Handlers are attached before Connect so that data arriving
        /// during or right after connection is already routed; the USB transport also copies only
        /// the handlers present at connect time.
        /// </summary>
        public async Task<Response> ConnectAsync(IRDevice? device = null)
        {
            _appLogger.InformationLog("Connection process is started");
            _deviceCommunicator.DataReceived += OnDataReceived;
            _deviceCommunicator.DeviceDisconnected += OnDeviceDisconnected;
            _appLogger.InformationLog("Events are subscribed");
            Response<ToolFamily> response = await _deviceCommunicator.Connect(device).ConfigureAwait(false);
            // On failure the handlers are removed again, so a later attempt does not attach them
            // twice.
            if (!response.IsSuccess)
                UnSubscribe();

            // On success the reported ToolFamily is stored. Revolution selects the segmented reply
            // path in OnDataReceived.
            SetToolConnectedState(response.IsSuccess, response.Value);
            _appLogger.InformationLog($"Connection process is completed | ToolFamily : {ToolFamily}");
            return response;
        }

        public async Task<bool> DisconnectAsync()
        {
            // With no transport there is nothing to close, so this counts as success.
            if (_deviceCommunicator is null)
                return true;

            _appLogger.InformationLog("Disconnection process is started");
            bool disconnectionStatus = await _deviceCommunicator.Disconnect().ConfigureAwait(false);
            // If the transport reports failure, the connection state and the subscriptions are
            // left as they were.
            if (disconnectionStatus)
            {
                SetToolConnectedState(false);
                UnSubscribe();
            }

            _appLogger.InformationLog("Disconnection process is completed");
            return disconnectionStatus;
        }

        /// <summary>
        /// Get the list of available devices for the selected communication mode
        /// </summary>
        public Task<IList<IRDevice>> GetDevices() => _deviceCommunicator.GetDevices();

        /// <summary>
        /// Like GetDevices, this needs an initialised transport.
        /// </summary>
        public bool UnPairDevice(IRDevice iRDevice) => _deviceCommunicator.UnPairDevice(iRDevice);

        public async Task<byte[]> SendDataAsync(byte[] data, object taskState, int timeOutMs = 1000, int retryCount = 3, bool canLogPacket = true)
        {
            try
            {
                // WaitAsync throws TimeoutException when no reply arrives within timeOutMs, and
                // only that exception is retried. With the defaults (1000 ms, 3 retries) there are
                // up to 4 attempts with 1 s pauses, about 7 s in total before giving up.
                PolicyBuilder timeout = Policy.Handle<TimeoutException>();
                return await timeout.WaitAndRetryAsync(
                        retryCount: retryCount,
                        sleepDurationProvider: i => TimeSpan.FromSeconds(1))
                    .ExecuteAsync(() => SendDataAsync(data, taskState, timeOutMs, canLogPacket).WaitAsync(TimeSpan.FromMilliseconds(timeOutMs)))
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any failure, including the final timeout or a send exception, ends here, and the
                // caller gets null instead of an exception.
                _appLogger.ErrorLog($"Communicator SendDataAsync exception : {ex}");
                return null!;
            }
        }



        /// <summary>
        /// Builds the packet and task state from the parser, sends them, and converts the parsed
        /// reply to TOut with Convert.ChangeType, which throws if the parsed value cannot be
        /// converted. When validation fails, Value keeps its default, IsSuccess stays false and
        /// ErrorMessage carries the parser's message.
        /// </summary>
        public async Task<Response<TOut>> SetToolMessage<TOut>(IToolMessageParser parser, IToolPage page, bool isSetPack, int timeOutMs = 1000, int retryCount = 3, bool canLogPacket = true)
        {
            Response<TOut> response = new();
            byte[] packet = parser.GetMessagePacket(page, isSetPack);
            object taskState = parser.GetMessageIdentifier(page, isSetPack);

            byte[] result = await SendDataAsync(packet, taskState, timeOutMs, retryCount, canLogPacket).ConfigureAwait(false);

            if (parser.IsValidResponse(result, isSetPack, page, out string errorMessage, _localizationService))
            {
                response.Value = (TOut)Convert.ChangeType(parser.Parse(result, isSetPack), typeof(TOut));
                response.IsSuccess = true;
            }
            response.ErrorMessage = errorMessage;
            return response;
        }

        public IList<CommunicationMode> SupportedCommunicationModes()
        {
            List<CommunicationMode> modes = [CommunicationMode.BLE];
            modes.Clear();
            modes.Add(CommunicationMode.USB);
            return modes;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Send a packet to tool and wait for response
        /// </summary>
        private Task<byte[]> SendDataAsync(byte[] data, object taskState, int timeOutMs, bool canLogPacket)
        {
            // LogResponse reads this flag when the reply to this send arrives.
            _canLogPacket = canLogPacket;
            //Adding into the list which are non log state
            if (!canLogPacket)
                _nonLoggingTaskStates.Add($"{taskState}");

            //Fix for the late response coming from device.
            //If the previous attempt of the same task state is already completed, its response is reused.
            if (_taskCompletionSource?.Task is not null && _taskCompletionSource.Task.IsCompletedSuccessfully && object.Equals(_taskCompletionSource.Task.AsyncState, taskState))
            {
                // On a retry, the timed-out attempt's task is still the stored source; a reply
                // that arrived during the 1 s pause has completed it, so that result is returned
                // without sending again.
                _appLogger.InformationLog($"** Task state - {taskState} | Late response from previous attempt captured");
                return Task.FromResult(_taskCompletionSource.Task.Result);
            }

            _appLogger.InformationLog($"** Task state - {taskState} | {(canLogPacket ? "packet : " + string.Join(',', data) : $"packet length : {data.Length}")}");
            // RunContinuationsAsynchronously keeps the awaiting caller's continuation from running
            // inline inside the receive callback that calls TrySetResult. Replacing the source
            // abandons any earlier pending request.
            _taskCompletionSource = new(taskState, TaskCreationOptions.RunContinuationsAsynchronously);
            _state = taskState;

            // Not awaited here; the returned task completes when SetResponseToSource accepts a
            // reply, or is faulted through the callback when the send throws.
            _deviceCommunicator!.SendDataAsync(data)
                .Await(ex => _taskCompletionSource.TrySetException(ex));

            return _taskCompletionSource.Task;
        }

        private void OnDeviceDisconnected(object? sender, EventArgs e)
        {
            _appLogger.InformationLog("Device is disconnected");
            // Order matters: UnSubscribe needs the transport, so it runs before the transport is
            // dropped.
            SetToolConnectedState(false);
            UnSubscribe();
            _deviceCommunicator = null;
        }

        private void UnSubscribe()
        {
            // Removing a handler that is not attached does nothing, so repeated calls have no
            // further effect.
            if (_deviceCommunicator == null) { return; }

            _deviceCommunicator.DataReceived -= OnDataReceived;
            _deviceCommunicator.DeviceDisconnected -= OnDeviceDisconnected;
            _appLogger.InformationLog("Events are unSubscribed");
        }

        private void SetToolConnectedState(bool isConnected, ToolFamily toolFamily = ToolFamily.Unknown)
        {
            // Because of this early return, ToolFamily and CommunicationType change only together
            // with the connected flag.
            if (IsToolConnected == isConnected)
                return;

            IsToolConnected = isConnected;
            ToolFamily = toolFamily;
            // The mode is read from the transport, so the transport must still be set;
            // OnDeviceDisconnected clears it only after this runs.
            CommunicationType = isConnected && _deviceCommunicator is not null
                                ? _deviceCommunicator.CommunicationMode
                                : CommunicationMode.None;
            ToolStateChanged?.Invoke(this, IsToolConnected);
            _appLogger.InformationLog($"Connection status : {IsToolConnected}");
            _appLogger.InformationLog($"Communication mode : {CommunicationType}");
        }

        #region Response

        private void OnDataReceived(object? sender, byte[] e)
        {
            // Revolution replies may arrive split across several packets, so they are buffered before
            // any framing checks.
            if (ToolFamily == ToolFamily.Revolution)
            {
                AddDelayForSegmentedResponse(e);
                return;
            }
            LogResponse(e);

            // && binds tighter than ||, so two shapes count as end of report: longer than 4 bytes,
            // framed by 0xAA…0x55, with byte 3 equal to 0x92; or longer than 5 bytes, not starting
            // with 0xAA, with byte 4 equal to 4. For example, a 6-byte packet starting 0x01 with
            // byte 4 = 4 goes to EorReceived.
            if (e.Length > 4 && e[0] == 0xAA && e.Last() == 0x55 && e[3] == 0x92 ||
                       e.Length > 5 && e[0] != 0xAA && e[4] == 4)
            {
                EorReceived?.Invoke(this, e);
                return;
            }

            // Everything else is treated as the reply to the pending request.
            SetResponseToSource(e);
        }

        /// <summary>
        /// The first packet opens a 100 ms window, and packets arriving before it ends are
        /// appended. For example, [AA 01 02] then [92 05 55] within 100 ms become the 6-byte frame
        /// [AA 01 02 92 05 55]; its byte 3 is 0x92, so EorReceived fires.
        /// </summary>
        private void AddDelayForSegmentedResponse(byte[] e)
        {
            _segmentedResponseBytes.AddRange(e);
            if (_isSegmentDelayed)
                return;

            _isSegmentDelayed = true;
            Task.Delay(100).Await(() =>
            {
                byte[] data = [.. _segmentedResponseBytes];
                LogResponse(data);
                // Frames that do not start with 0xAA and end with 0x55 are logged but dropped.
                if (data[0] == 0xAA && data.Last() == 0x55)
                {
                    if (data.Length > 4 && data[3] == 0x92)
                    {
                        EorReceived?.Invoke(this, data);
                    }
                    else
                    {
                        SetResponseToSource(data);
                    }
                }

                // The buffer is cleared and the window reset for every outcome, so the next packet
                // starts a fresh frame.
                _segmentedResponseBytes.Clear();
                _isSegmentDelayed = false;
            });
        }

        private void SetResponseToSource(byte[] response)
        {
            // WaitingForActivation is the status of a source-backed task that is not yet
            // completed, so only a still-pending request takes the reply.
            if (_taskCompletionSource is not null && _taskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
            {
                // == on object compares references; both values come from the same taskState in
                // SendDataAsync.
                if (_taskCompletionSource.Task.AsyncState == _state)
                    _taskCompletionSource.TrySetResult(response);
                else
                    _appLogger.WarningLog($"Data missmatch found {_taskCompletionSource?.Task?.AsyncState} != {_state}");
            }
            else
            {
                // When the pending task has already completed or none exists, the reply is raised
                // as ToolResponseReceived instead.
                _appLogger.WarningLog($"Data missed | {_taskCompletionSource?.Task?.AsyncState} | {_taskCompletionSource?.Task?.Status}");
                ToolResponseReceived?.Invoke(this, response);
            }
        }

        private void LogResponse(byte[] response)
        {
            string data;
            //Check whether the packet can be logged or not
            if (!_canLogPacket && _nonLoggingTaskStates.Contains($"{_taskCompletionSource?.Task?.AsyncState}"))
            {
                // Only the reply to a send that asked for no logging is hidden; logging is then
                // turned back on, so later replies are logged in full.
                _canLogPacket = true;
                // Once the set holds more than 20 entries, one entry is removed per hidden reply,
                // which keeps it from growing without bound.
                data = $"response length : {response.Length}";
                //Remove the first element if the list holds more than 20
                if (_nonLoggingTaskStates.Count > 20)
                    _nonLoggingTaskStates.Remove(_nonLoggingTaskStates.ElementAt(0));
            }
            else
                data = "response : " + string.Join(',', response);

            // Tagged with the latest sent task state.
            _appLogger.InformationLog($"** Task state - {_state} | {data}");
        }

        #endregion Response

        #endregion Private Methods
    }
}
