/*
 * Runs a WCF duplex service that wraps a WiFiListener. Client calls are forwarded to the listener,
 * and the listener's events go back to the caller through the IWiFiDirectCallbacks channel. Start
 * captures that channel, registers for Windows suspend and resume notifications, and creates the
 * listener on a dedicated dispatcher-queue thread. It then wires the listener's events and starts
 * a background loop that asks for discovery every 30 seconds. A ConnectState field tracks one
 * connection at a time, together with ConnectedDevice, ConnectedSession and ConnectedAddress.
 * Event handlers and client calls move it between states, retry failed connects and schedule
 * reconnects, and StopAsync cancels the shared token source and shuts the listener down.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.ServiceModel;
using System.Diagnostics;
using Windows.System;
using LLWiFiDirect;
using System.Runtime.InteropServices;

namespace WiFiServiceLib
{
    /// <summary>
    /// Duplex contract: each client session gets an IWiFiDirectCallbacks channel, which Start
    /// captures for all later notifications.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.elretra.com/WiFiDirect/1.0", CallbackContract = typeof(IWiFiDirectCallbacks))]
    public interface IWiFiDirectListener
    {
        /// <summary>
        /// The stored data reaches the listener only when Start runs, so it has to be set before
        /// Start to take effect.
        /// </summary>
        [OperationContract]
        void SetUserData(string data);
        [OperationContract]
        bool Start(string logDir);

        /// <summary>
        /// Returns as soon as the request is forwarded; results arrive later through OnDeviceFound
        /// and OnDeviceLost.
        /// </summary>
        [OperationContract]
        bool FindDevicesAsync();

        /// <summary>
        /// The outcome is reported later through OnConnected, OnConnectFailed or OnDisconnected
        /// rather than through the return value.
        /// </summary>
        [OperationContract]
        bool ConnectAsync(string deviceNanme);

        [OperationContract]
        bool DisconnectAsync(string sessionId);


        [OperationContract]
        Task<bool> StopAsync();
    }

    /// <summary>
    /// Every callback is one-way, so sending one does not wait for the client to process it.
    /// </summary>
    public interface IWiFiDirectCallbacks
    {

        [OperationContract(IsOneWay = true)]
        void OnConnected(string session, string deviceName, string address);

        [OperationContract(IsOneWay = true)]
        void OnDisconnected(string session);

        [OperationContract(IsOneWay = true)]
        void OnConnectFailed(string deviceName);

        [OperationContract(IsOneWay = true)]
        void OnPublisherStatus(string status);

        [OperationContract(IsOneWay = true)]
        void OnDeviceFound(string deviceName, string userData);

        [OperationContract(IsOneWay = true)]
        void OnDeviceLost(string deviceName, string userData);


        [OperationContract(IsOneWay = true)]
        void OnReconnecting(string deviceName);

    }

    /// <summary>
    /// Reentrant concurrency lets the instance be entered again while it is sending callbacks to
    /// the client.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, Namespace = "http://schemas.elretra.com/WiFiDirect/1.0")]
    public class WiFiDirectListener : IWiFiDirectListener
    {
        /// <summary>
        /// Tells PowerRegisterSuspendResumeNotification that its recipient points to a
        /// DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS block holding a callback.
        /// </summary>
        public const int DEVICE_NOTIFY_CALLBACK = 0x00000002;
        public const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
        public const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        public const int PBT_APMRESUMESUSPEND = 0x0007;
        public const int PBT_APMSUSPEND = 0x0004;
        public const int PBT_POWERSETTINGCHANGE = 0x8013;
        /// <summary>
        /// Keeps the delegate handed to native code reachable from this object so it is not
        /// collected while registered; StopPowerNotifications clears it.
        /// </summary>
        private DEVICE_NOTIFY_CALLBACK_ROUTINE PowerCallback;


        /// <summary>
        /// Combined in the discovery loop to keep the system running, in away mode if needed, for
        /// as long as that loop's thread holds the state.
        /// </summary>
        public const uint ES_AWAYMODE_REQUIRED = 0x00000040;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;



        public delegate uint DEVICE_NOTIFY_CALLBACK_ROUTINE(
            IntPtr Context,
            uint Type,
            IntPtr Setting);

        /// <summary>
        /// Marshalled by StartPowerNotifications into unmanaged memory as the recipient of the
        /// power registration.
        /// </summary>
        public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            public DEVICE_NOTIFY_CALLBACK_ROUTINE Callback;
            public IntPtr Context;
        }



        [DllImport("Powrprof.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "PowerRegisterSuspendResumeNotification")]
        public static extern uint PowerRegisterSuspendResumeNotification(uint Flags, IntPtr Recipient, out IntPtr RegistrationHandle);



        [DllImport("Powrprof.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "PowerUnregisterSuspendResumeNotification")]
        public static extern uint PowerUnregisterSuspendResumeNotification([In, Out] IntPtr RegistrationHandle);


        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint esFlags);


        /// <summary>
        /// Zero means not registered; StopPowerNotifications uses this to decide whether to
        /// unregister.
        /// </summary>
        private IntPtr PowerRegistrationHandle = IntPtr.Zero;

        /// <summary>
        /// Called by Windows for power events. PBT_APMSUSPEND parks an active connection and
        /// PBT_APMRESUMEAUTOMATIC tries to restore it; the other types are only logged.
        /// </summary>
        private uint DeviceNotifyCallbackRoutine(IntPtr Context, uint Type, IntPtr Setting)
        {
            // Written without a newline so that each case's WriteLine finishes the same log line.
            Trace.Write(String.Format("{1}: DeviceNotify, Type = 0x{0:X4}: ", Type, DateTime.Now));
            switch (Type)
            {
                case PBT_APMSUSPEND:
                    Suspend();
                    Trace.WriteLine(String.Format("{0}: PBT_APMSUSPEND", DateTime.Now));
                    break;
                case PBT_APMRESUMEAUTOMATIC:
                    Trace.WriteLine(String.Format("{0}: PBT_APMRESUMEAUTOMATIC", DateTime.Now));
                    Resume();
                    break;
                case PBT_APMRESUMESUSPEND:
                    Trace.WriteLine(String.Format("{0}: PBT_APMRESUMESUSPEND", DateTime.Now));
                    break;
                default:
                    Trace.WriteLine(String.Format("{0}: Unknown", DateTime.Now));
                    break;
            }

            // Zero is returned for every event type.
            return 0;
        }

        public void StartPowerNotifications()
        {
            // Storing the delegate in a field is what keeps it alive after this method returns.
            PowerCallback = DeviceNotifyCallbackRoutine;

            var desp = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS() { Callback = PowerCallback };

            // The structure is copied into a native buffer because the registration call takes a
            // raw pointer as its recipient.
            var pdesp = Marshal.AllocHGlobal(Marshal.SizeOf<DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS>(desp));

            Marshal.StructureToPtr(desp, pdesp, false);

            PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK, pdesp, out PowerRegistrationHandle);

            Marshal.FreeHGlobal(pdesp);

        }

        /// <summary>
        /// Acts only while registered, so a second call does nothing.
        /// </summary>
        public void StopPowerNotifications()
        {
            if (PowerRegistrationHandle != IntPtr.Zero)
            {
                PowerUnregisterSuspendResumeNotification(PowerRegistrationHandle);
                PowerRegistrationHandle = IntPtr.Zero;
                PowerCallback = null;
            }
        }

        /// <summary>
        /// Read by the discovery loop to skip FindDevicesAsync between suspend and resume; it is
        /// written outside _lock.
        /// </summary>
        private bool Suspended = false;


        /// <summary>
        /// Only CONNECTED and RECONNECTING become SUSPENDED. A connection still CONNECTING or
        /// ACCEPTING keeps its state, so Resume then returns early for it.
        /// </summary>
        public void Suspend()
        {
            Suspended = true;
            lock (_lock)
            {
                if (State == ConnectState.CONNECTED || State == ConnectState.RECONNECTING)
                {
                    State = ConnectState.SUSPENDED;
                }
            }

        }

        /// <summary>
        /// Example: CONNECTED to device "A", suspend gives SUSPENDED, and resume calls Reconnect,
        /// which gives RECONNECTING. With no recorded device, resume just gives DISCONNECTED.
        /// </summary>
        public void Resume()
        {
            Suspended = false;

            lock (_lock)
            {
                if (State != ConnectState.SUSPENDED)
                {
                    return;
                }
                if (string.IsNullOrEmpty(ConnectedDevice))
                {
                    State = ConnectState.DISCONNECTED;
                    return;
                }

                // Runs while _lock is held; the delayed reconnect it may schedule runs later on
                // another task, outside the lock.
                Reconnect();
            }
        }

                /// <summary>
                /// IDLE lasts until Start succeeds. ACCEPTING marks a connection requested by the
                /// remote side, and CONNECTING one requested through ConnectAsync.
                /// </summary>
                enum ConnectState
        {
            IDLE,
            DISCONNECTED,
            CONNECTING,
            ACCEPTING,
            CONNECTED,
            SUSPENDED,
            RECONNECTING,
            DISCONNECTING
        }

        /// <summary>
        /// Only Start leaves IDLE and nothing returns to it, so after the first successful Start,
        /// Start returns false.
        /// </summary>
        private ConnectState State = ConnectState.IDLE;
        private readonly object _lock = new object();

        /// <summary>
        /// A single source shared by the discovery loop, the retry tasks and the event handlers; it
        /// is readonly, so a cancellation by StopAsync cannot be undone on this instance.
        /// </summary>
        private readonly CancellationTokenSource Ts = new CancellationTokenSource();

        private WiFiDirectListener()
        {
            Trace.WriteLine(String.Format("{0}: WiFiServiceLib.WiFiDirectListener()", DateTime.Now));

        }

        /// <summary>
        /// Only a DISCONNECTED listener accepts. One attempt is allowed, so the first
        /// OnConnectFailed (1 decremented to 0) gives up instead of retrying.
        /// </summary>
        private void OnConnectionRequested(object sender, string deviceName)
        {
            Trace.WriteLine(String.Format("{0}: Connection requested, device: {1}", DateTime.Now, deviceName));
            if (State == ConnectState.DISCONNECTED)
            {
                State = ConnectState.ACCEPTING;
                ConnectAttempts = 1;
            }
        }

        private void OnConnected(object sender, ConnectedEventArgs args)
        {
            Trace.WriteLine(String.Format("{0}: Connected, device: {1}, session: {2}, addresses: {3}/{4}",
                                           DateTime.Now, args.DeviceName, args.Session, args.LocalAddress, args.RemoteAddress));


            // Reset before the cancellation check, so any later OnConnectFailed starts from 0,
            // decrements to -1 and gives up at once.
            ConnectAttempts = 0;
            if (Ts.IsCancellationRequested)
            {
                return;
            }

            switch (State)
            {
                case ConnectState.IDLE:
                case ConnectState.DISCONNECTED:
                case ConnectState.SUSPENDED:
                case ConnectState.DISCONNECTING:
                    // CONNECTED and the session are set first so that DisconnectAsync takes its
                    // CONNECTED branch. That branch matches the session, moves to DISCONNECTING
                    // and asks the listener to close the unexpected connection.
                    State = ConnectState.CONNECTED;
                    ConnectedSession = args.Session;
                    DisconnectAsync(args.Session);
                    ConnectedDevice = null;
                    ConnectedSession = null;
                    ConnectedAddress = null;
                    return;

                case ConnectState.CONNECTING:
                case ConnectState.ACCEPTING:
                case ConnectState.CONNECTED:
                case ConnectState.RECONNECTING:
                    State = ConnectState.CONNECTED;
                    ConnectedDevice = args.DeviceName;
                    ConnectedSession = args.Session;
                    ConnectedAddress = args.RemoteAddress;
                    // The client hears about a connection only when one was being made, accepted,
                    // kept or restored.
                    Callback?.OnConnected(args.Session, args.DeviceName, args.RemoteAddress);
                    return;
            }
        }

        private void OnDisconnected(object sender, string session)
        {
            Trace.WriteLine(String.Format("{0}: OnDisconnected, state: {1}, session: {2}", System.DateTime.Now, State, session));
            if (Ts.IsCancellationRequested)
            {
                return;
            }


            // A drop during connect, accept or disconnect ends in DISCONNECTED and is reported to
            // the client. A drop while CONNECTED with a known device starts Reconnect instead, so
            // the client gets OnReconnecting, not OnDisconnected. Other states ignore the event.
            switch (State)
            {
                case ConnectState.CONNECTING:
                case ConnectState.ACCEPTING:
                case ConnectState.DISCONNECTING:
                    State = ConnectState.DISCONNECTED;
                    ConnectedDevice = null;
                    ConnectedSession = null;
                    ConnectedAddress = null;
                    Callback?.OnDisconnected(session);
                    break;

                case ConnectState.CONNECTED:
                    if (ConnectedDevice != null)
                    {
                        Reconnect();
                    }
                    break;


            }


        }
        /// <summary>
        /// Handled like a client DisconnectAsync for that session, so it only acts in the states
        /// DisconnectAsync accepts.
        /// </summary>
        private void OnRemoteDisconnectNotification(object sender, string session)
        {
            Trace.WriteLine(String.Format("{0}: OnRemoteDisconnectNotification, state: {1}, session: {2}", System.DateTime.Now, State, session));
            DisconnectAsync(session);
        }


        /// <summary>
        /// Moves to RECONNECTING and tells the client. A retry is scheduled only when the recorded
        /// address does not end in ".1"; otherwise the state stays RECONNECTING.
        /// </summary>
        private void Reconnect()
        {
            State = ConnectState.RECONNECTING;
            Callback?.OnReconnecting(ConnectedDevice);
            if (!ConnectedAddress.EndsWith(".1"))
            {
                Task.Run(async () =>
                {
                    // Waits 30 seconds (2 × 15000 ms); cancellation by StopAsync ends the task
                    // here.
                    await Task.Delay(2 * 15000, Ts.Token);
                    // Checked again because a suspend, a disconnect or StopAsync may have changed
                    // things during the wait.
                    if (!Ts.IsCancellationRequested && State == ConnectState.RECONNECTING && !string.IsNullOrEmpty(ConnectedDevice))
                    {
                        Trace.WriteLine(String.Format("{0}: Reconnect: attempting reconnect to {1}", System.DateTime.Now, ConnectedDevice));
                        string device = ConnectedDevice;
                        ConnectedDevice = null;
                        ConnectedSession = null;
                        ConnectedAddress = null;
                        // Int32.MaxValue attempts mean each later OnConnectFailed retries every 5
                        // seconds for as long as the state stays CONNECTING or RECONNECTING.
                        ConnectAsync(device, Int32.MaxValue);
                    }

                });
            }
        }

        /// <summary>
        /// Each failure uses up one attempt. Example with the default 5: failures one to four leave
        /// 4, 3, 2 and 1 and retry, and the fifth reaches 0 and gives up.
        /// </summary>
        private void OnConnectFailed(object sender, string deviceName)
        {
            Trace.WriteLine(String.Format("{0}: OnConnectFailed, device: {1}", System.DateTime.Now, deviceName));

            if (Ts.IsCancellationRequested)
            {
                return;
            }

            if (--ConnectAttempts <= 0)
            {
                Trace.WriteLine(String.Format("{0}: Connect to {1} failed", System.DateTime.Now, deviceName));
                ConnectAttempts = 0;
                // A failed new or accepted connection is reported as a failed connect. In any
                // other state, the recorded session is dropped and reported as a disconnect.
                if (State == ConnectState.CONNECTING || State == ConnectState.ACCEPTING)
                {
                    State = ConnectState.DISCONNECTED;
                    Callback?.OnConnectFailed(deviceName);
                }
                else
                {
                    var sessionId = ConnectedSession;
                    ConnectedSession = null;
                    ConnectedDevice = null;
                    ConnectedAddress = null;
                    State = ConnectState.DISCONNECTED;
                    Callback?.OnDisconnected(sessionId);

                }
            }
            else
            {
                Task.Run(async () =>
                {
                    // Retries wait 5 seconds; cancellation ends the task here without retrying.
                    await Task.Delay(5000, Ts.Token);
                    if (Ts.IsCancellationRequested)
                    {
                        return;
                    }

                    // Calls the listener directly rather than ConnectAsync, so the remaining
                    // attempt count is kept and not reset.
                    if (State == ConnectState.CONNECTING || State == ConnectState.RECONNECTING)
                    {
                        Trace.WriteLine(String.Format("{0}: Retrying connection to {1}", DateTime.Now, deviceName));
                        listener?.ConnectAsync(deviceName);
                    }
                    else if (State != ConnectState.CONNECTED)
                    {
                        Trace.WriteLine(String.Format("{0}: Connection retry failing due to state: {1}", DateTime.Now, State));
                        var session = ConnectedSession;
                        ConnectedDevice = null;
                        ConnectedSession = null;
                        ConnectedAddress = null;
                        State = ConnectState.DISCONNECTED;
                        if (session != null)
                        {
                            Callback?.OnDisconnected(session);
                        }
                        else
                        {
                            Callback?.OnConnectFailed(deviceName);
                        }
                    }
                });
            }

        }

        /// <summary>
        /// Like OnDeviceFound and OnDeviceLost, it forwards to the client unless StopAsync has
        /// cancelled.
        /// </summary>
        private void OnPublisherStatus(object sender, string status)
        {
            Trace.WriteLine(String.Format("{0}: Publisher Status: {1}", System.DateTime.Now, status));
            if (Ts.IsCancellationRequested)
            {
                return;
            }

            Callback?.OnPublisherStatus(status);
        }

        private void OnDeviceFound(object sender, DeviceFoundArgs args)
        {
            Trace.WriteLine(String.Format("{0}: Device found: {1}", System.DateTime.Now, args.DeviceName));
            if (Ts.IsCancellationRequested)
            {
                return;
            }

            Callback?.OnDeviceFound(args.DeviceName, args.UserData);
        }

        private void OnDeviceLost(object sender, DeviceFoundArgs args)
        {
            Trace.WriteLine(String.Format("{0}: Device lost: {1}", System.DateTime.Now, args.DeviceName));
            if (Ts.IsCancellationRequested)
            {
                return;
            }
            Callback?.OnDeviceLost(args.DeviceName, args.UserData);
        }

        public void SetUserData(string data)
        {
            userData = data;
        }

        static TextWriterTraceListener _traceListener = null;

        /// <summary>
        /// Returns false if already started or if any setup step throws. The trace listener is
        /// static, so only the first Start in the process chooses the log file.
        /// </summary>
        public bool Start(string logDir)
        {
            if (_traceListener == null)
            {
                // A blank logDir falls back to a fixed directory, and a trailing backslash is
                // added so the file name can be appended.
                if (string.IsNullOrWhiteSpace(logDir))
                {
                    logDir = @"C:\ProgramData\Elretra\";
                }
                if (!logDir.EndsWith(@"\"))
                {
                    logDir += @"\";
                }
                var LogFileName = logDir + @"WiFiServiceHost.log";
                Trace.WriteLine(String.Format("{0}: WiFiDirectListener.Start() setting Log File to {1}", DateTime.Now, LogFileName));
                _traceListener = new TextWriterTraceListener(LogFileName);
                Trace.Listeners.Add(_traceListener);
            }

            Trace.WriteLine(String.Format("{0}: WiFiDirectListener.Start()", System.DateTime.Now));

            if (State != ConnectState.IDLE)
            {
                return false;
            }

            try
            {
                // Must run inside a service operation, since the channel comes from the current
                // operation context.
                Callback = OperationContext.Current.GetCallbackChannel<IWiFiDirectCallbacks>();

                StartPowerNotifications();

                // The listener is given the queue of a dedicated thread; StopAsync shuts that
                // queue down.
                Controller = DispatcherQueueController.CreateOnDedicatedThread();
                listener = new WiFiListener(Controller.DispatcherQueue, logDir);

                Trace.WriteLine(String.Format("{0}: WiFiDirectListener.Start(): LLWiFiDirect loaded", DateTime.Now));

                // Handlers are attached before listener.Start so events raised as soon as it
                // starts reach them.
                listener.ConnectionRequested += OnConnectionRequested;

                listener.Connected += OnConnected;
                listener.Disconnected += OnDisconnected;
                listener.ConnectFailed += OnConnectFailed;
                listener.PublisherStatus += OnPublisherStatus;
                listener.DeviceFound += OnDeviceFound;
                listener.DeviceLost += OnDeviceLost;
                listener.RemoteDisconnectNotification += OnRemoteDisconnectNotification;


                // The only place user data from SetUserData is handed to the listener.
                if (userData != null)
                {
                    listener.SetUserData(userData);
                }

                listener.Start();

                // Discovery loop: every 30 seconds it renews the execution state and, unless
                // suspended, asks for discovery. It runs until the token is cancelled.
                FindDevicesTask = Task.Run(() =>
                {
                    try
                    {
                        while (!Ts.IsCancellationRequested)
                        {
                            SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_AWAYMODE_REQUIRED | ES_CONTINUOUS);
                            if (!Suspended)
                            {
                                FindDevicesAsync();
                            }
                            Ts.Token.ThrowIfCancellationRequested();
                            Task.Delay(30000, Ts.Token).GetAwaiter().GetResult();  // waits on this thread: the execution state belongs to the thread that set it
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        Trace.WriteLine(String.Format("{0}: Find devices cancelled", System.DateTime.Now));

                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(String.Format("{0}: Find Devices unexpected exception: {1}", System.DateTime.Now, ex.Message));
                    }
                    // ES_CONTINUOUS alone clears the requirements this thread set when the loop
                    // ends.
                    SetThreadExecutionState(ES_CONTINUOUS);
                });

                // Leaving IDLE only after every step succeeded means a failed Start leaves the
                // state IDLE.
                State = ConnectState.DISCONNECTED;
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("{0}: StartAsync unexpected exception: {1}", System.DateTime.Now, ex.Message));

                return false;
            }

        }

        /// <summary>
        /// Returns true once past the IDLE check, even when there is no listener to forward to.
        /// </summary>
        public bool FindDevicesAsync()
        {
            try
            {
                if (State == ConnectState.IDLE)
                {
                    return false;
                }
                listener?.FindDevicesAsync();
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("{0}: FindDevicesAsync unexpected exception: {1}", System.DateTime.Now, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Client-initiated connects get 5 attempts in total, counting the first.
        /// </summary>
        public bool ConnectAsync(string deviceName)
        {
            return ConnectAsync(deviceName, 5);
        }

        /// <summary>
        /// Any state other than IDLE is overwritten with CONNECTING, and the attempt budget used by
        /// OnConnectFailed is replaced.
        /// </summary>
        public bool ConnectAsync(string deviceName, int attempts)
        {
            try
            {
                Trace.WriteLine(String.Format("{0}: ConnectAsync: Device Name {1}", DateTime.Now, deviceName));
                if (State == ConnectState.IDLE)
                {
                    return false;
                }

                ConnectAttempts = attempts;

                State = ConnectState.CONNECTING;
                listener?.ConnectAsync(deviceName);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("{0}: ConnectAsync unexpected exception: {1}", System.DateTime.Now, ex.Message));

                return false;
            }
        }

        public bool DisconnectAsync(string sessionId)
        {
            try
            {
                Trace.WriteLine(String.Format("{0}: DisconnectAsync SessionId {1}", System.DateTime.Now, sessionId));
                // IDLE and DISCONNECTED return false. Pending states only become DISCONNECTING, so
                // the pending attempt's later OnConnected or OnDisconnected finishes the teardown.
                // CONNECTED needs the matching session, and DISCONNECTING asks the listener again.
                switch (State)
                {
                    case ConnectState.IDLE:
                    case ConnectState.DISCONNECTED:
                        return false;

                    case ConnectState.CONNECTING:
                    case ConnectState.ACCEPTING:
                    case ConnectState.SUSPENDED:
                    case ConnectState.RECONNECTING:
                        State = ConnectState.DISCONNECTING;
                        break;

                    case ConnectState.CONNECTED:
                        if (ConnectedSession != sessionId)
                        {
                            return false;
                        }
                        State = ConnectState.DISCONNECTING;
                        ConnectedSession = null;
                        ConnectedDevice = null;
                        ConnectedAddress = null;
                        listener?.DisconnectAsync(sessionId);
                        break;

                    case ConnectState.DISCONNECTING:
                        listener?.DisconnectAsync(sessionId);
                        break;


                }
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: DisconnectAsync unexpected exception: {1}", System.DateTime.Now, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns true once the listener and queue are shut down, false if any step throws.
        /// </summary>
        async public Task<bool> StopAsync()
        {

            try
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: StopAsync", System.DateTime.Now));

                StopPowerNotifications();

                // Cancelled first so the discovery loop, the retry tasks and most event handlers
                // stop before the listener goes away.
                Ts.Cancel();
                await Task.Delay(0, Ts.Token)
                          .ContinueWith(_ => 0);  // Just to make the task not cancelled, so that awaiting it will work.

                // The listener is stopped and its dispatcher queue shut down on a pool thread,
                // which this method awaits.
                var t = Task.Run(async () =>
                    {
                        listener?.Stop();
                        listener = null;

                        if (Controller != null)
                        {
                            await Controller.ShutdownQueueAsync();
                            Controller = null;
                        }
                    });
                await Task.WhenAll(t);

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: StopAsync unexpected exception: {1}", System.DateTime.Now, ex.Message));

                return false;
            }
        }
        /// <summary>
        /// Set by Start from the caller's session; every client notification goes through it and is
        /// skipped while null.
        /// </summary>
        public IWiFiDirectCallbacks Callback;
        private WiFiListener listener;
        private DispatcherQueueController Controller;
        private string userData = null;
        private Task FindDevicesTask;
        /// <summary>
        /// Remaining connect tries; OnConnectFailed decrements it and gives up at zero or below.
        /// </summary>
        private int ConnectAttempts = 0;
        /// <summary>
        /// Together with ConnectedSession and ConnectedAddress, describes the current or last
        /// connection; Reconnect and Resume rely on these fields to restore it.
        /// </summary>
        string ConnectedDevice = null;
        string ConnectedSession = null;
        string ConnectedAddress = null;
    }
}
