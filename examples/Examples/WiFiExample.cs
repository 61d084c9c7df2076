// The wifi verb: a client of the WiFi Direct service, which it hosts over net.tcp on 127.0.0.1 (Mono's
// WCF client cannot open a duplex channel over the host's net.pipe). Two devices, Laptop and Desktop,
// share a new stand-in radio folder; the service's callbacks are printed as they come.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using WiFiServiceLib;

namespace Examples
{
    /// <summary>
    /// UseSynchronizationContext = false keeps callbacks from being marshalled to a synchronization
    /// context. ConcurrencyMode.Multiple lets them overlap, which is why Print and Seen take a lock
    /// on _seen.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class WiFiDevice : IWiFiDirectCallbacks
    {
        private readonly string _name;
        /// <summary>
        /// Set by every callback. Being auto-reset, several callbacks between two waits may wake
        /// WaitFor only once, which is why the names are also kept in _seen.
        /// </summary>
        private readonly AutoResetEvent _called = new AutoResetEvent(false);
        private readonly HashSet<string> _seen = new HashSet<string>();  // the callbacks since the last wait
        public IWiFiDirectListener Service;
        public string Session;

        /// <summary>
        /// The environment variable is process-wide and is set just before this device's Start.
        /// Devices must therefore be built one after another, and after both constructors in Run it
        /// holds "Laptop".
        /// </summary>
        public WiFiDevice(string name, string address, string logDir)
        {
            _name = name;
            // The callback instance is this device, so events on this channel reach its On…
            // methods. SetUserData and Start are then called on the new channel in that order.
            Service = new DuplexChannelFactory<IWiFiDirectListener>(this, new NetTcpBinding(SecurityMode.None), address).CreateChannel();
            Service.SetUserData(name + "'s user data");
            Environment.SetEnvironmentVariable("WiFiDirectDeviceName", name);  // the stand-in radio's device name
            Console.WriteLine($"{name}: Start -> {Service.Start(logDir)}");
        }

        private void Print(string callback, params string[] values)
        {
            Console.WriteLine($"{_name}: {callback}({string.Join(", ", values)})");
            lock (_seen) _seen.Add(callback);
            _called.Set();
        }

        /// <summary>Waits for the named callback (OnConnectFailed comes after five tries, 5 s apart).</summary>
        public bool WaitFor(string callback, int seconds = 40)
        {
            // The loop exits as soon as the name is seen, or when one wait gets no signal for the
            // given seconds. The timeout restarts on every callback, so unrelated callbacks can
            // stretch the total wait beyond 40 s.
            while (!Seen(callback) && _called.WaitOne(TimeSpan.FromSeconds(seconds))) { }
            var called = Seen(callback);
            // All names are cleared, not only the one waited for. For example, if OnDeviceFound
            // and OnConnected both arrive, WaitFor("OnDeviceFound") returns true and OnConnected
            // is forgotten.
            lock (_seen) _seen.Clear();
            return called;
        }

        private bool Seen(string callback)
        {
            lock (_seen) return _seen.Contains(callback);
        }

        /// <summary>
        /// Session is stored before Print signals, so when WaitFor("OnConnected") returns, Session
        /// is already set for the DisconnectAsync call in Run.
        /// </summary>
        public void OnConnected(string session, string deviceName, string address) { Session = session; Print(nameof(OnConnected), session, deviceName, address); }
        public void OnDisconnected(string session) => Print(nameof(OnDisconnected), session);
        public void OnConnectFailed(string deviceName) => Print(nameof(OnConnectFailed), deviceName);
        public void OnPublisherStatus(string status) => Print(nameof(OnPublisherStatus), status);
        public void OnDeviceFound(string deviceName, string userData) => Print(nameof(OnDeviceFound), deviceName, userData);
        public void OnDeviceLost(string deviceName, string userData) => Print(nameof(OnDeviceLost), deviceName, userData);
        public void OnReconnecting(string deviceName) => Print(nameof(OnReconnecting), deviceName);
    }

    internal static class WiFiExample
    {
        // The power API stand-in (stubs/powrprof) delivers a notification as Windows would.
        [DllImport("libpowrprof.so")]
        private static extern int PowerDeliverNotification(uint type);

        /// <summary>
        /// The steps run in a fixed order: the first ConnectAsync(Desktop) needs OnDeviceFound, and
        /// the disconnect needs the session from OnConnected. A WaitFor that returns false does not
        /// stop the sequence.
        /// </summary>
        public static void Run(int port)
        {
            // The "N" format gives 32 hex digits with no dashes, so each run gets its own radio
            // folder. It is set in the environment before the host opens and before either device
            // starts.
            var radio = Path.Combine(Path.GetTempPath(), "wifi-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(radio);
            Environment.SetEnvironmentVariable("WiFiDirectFolder", radio);
            Trace.AutoFlush = true;  // the service's log (Start) is complete as it runs
            var address = $"net.tcp://127.0.0.1:{port}/LLWiFiDirectService";
            // Unlike the radio folder, the log folder has a fixed name and is not deleted in the
            // finally block, so logs from several runs share it.
            var logDir = Path.Combine(Path.GetTempPath(), "wifi-example");  // Start logs to logDir + "\\WiFiServiceHost.log"
            // The endpoint's relative address "WiFiDirectListener" is appended to the base
            // address, giving the address + "/WiFiDirectListener" that both devices connect to.
            var host = new ServiceHost(typeof(WiFiDirectListener), new Uri(address));
            host.AddServiceEndpoint(typeof(IWiFiDirectListener), new NetTcpBinding(SecurityMode.None), "WiFiDirectListener");
            host.Open();
            Console.WriteLine($"Service at {address}, radio folder {radio}, log {logDir}\\WiFiServiceHost.log");
            try
            {
                // Desktop is built first, so the environment variable is set to "Desktop" while
                // its Start runs.
                var desktop = new WiFiDevice("Desktop", address + "/WiFiDirectListener", logDir);
                var laptop = new WiFiDevice("Laptop", address + "/WiFiDirectListener", logDir);
                Console.WriteLine($"Laptop: FindDevicesAsync -> {laptop.Service.FindDevicesAsync()}");
                laptop.WaitFor("OnDeviceFound");
                Console.WriteLine($"Laptop: ConnectAsync(Desktop) -> {laptop.Service.ConnectAsync("Desktop")}");
                laptop.WaitFor("OnConnected");
                desktop.WaitFor("OnConnected");
                Console.WriteLine($"Laptop: DisconnectAsync -> {laptop.Service.DisconnectAsync(laptop.Session)}");
                laptop.WaitFor("OnDisconnected");
                desktop.WaitFor("OnDisconnected");
                Console.WriteLine($"Laptop: ConnectAsync(Nobody) -> {laptop.Service.ConnectAsync("Nobody")}");
                laptop.WaitFor("OnConnectFailed");
                Console.WriteLine($"Laptop: ConnectAsync(Desktop) -> {laptop.Service.ConnectAsync("Desktop")}");
                laptop.WaitFor("OnConnected");
                Console.WriteLine("Suspend and resume");
                // Suspend and resume are delivered back to back. The laptop is then expected to
                // report OnReconnecting for its connection.
                PowerDeliverNotification(WiFiDirectListener.PBT_APMSUSPEND);
                PowerDeliverNotification(WiFiDirectListener.PBT_APMRESUMEAUTOMATIC);
                laptop.WaitFor("OnReconnecting");
                // Mono's WCF has no task-based operations: the service stops, but the client's Task never completes.
                desktop.Service.StopAsync();
                Console.WriteLine("Desktop: StopAsync");
                // The laptop keeps searching, waiting 1 s after each search, until it gets
                // OnDeviceLost for the stopped Desktop.
                do Console.WriteLine($"Laptop: FindDevicesAsync -> {laptop.Service.FindDevicesAsync()}");
                while (!laptop.WaitFor("OnDeviceLost", 1));
                laptop.Service.StopAsync();
                Console.WriteLine("Laptop: StopAsync");
            }
            finally
            {
                // Runs even when a step throws: it closes the host and removes the radio folder
                // with its contents.
                host.Close();
                Directory.Delete(radio, true);
            }
        }
    }
}
