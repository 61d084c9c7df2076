using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using WiFiServiceLib;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The WiFi Direct service as a client reaches it: hosted over net.tcp on 127.0.0.1 (Mono's WCF client
    /// has no duplex net.pipe), its devices sharing a new stand-in radio folder.
    /// </summary>
    public class WiFiServiceTests : IDisposable
    {
        [DllImport("libpowrprof.so")]
        private static extern int PowerDeliverNotification(uint type);

        [DllImport("libpowrprof.so")]
        private static extern int PowerSystemRequiredThreads();

        /// <summary>
        /// Callbacks run on their own threads instead of posting to a context, because the test
        /// thread sits blocked in Next while they arrive.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class Device : IWiFiDirectCallbacks
        {
            /// <summary>
            /// Callbacks may arrive concurrently, so they are queued here for the test thread to
            /// take in order.
            /// </summary>
            private readonly BlockingCollection<string[]> _calls = new BlockingCollection<string[]>();
            public IWiFiDirectListener Service;

            /// <summary>The next call of that callback (others before it are passed over), or null.</summary>
            public string[] Next(string callback, int seconds = 20)
            {
                // Each call taken restarts the wait, so skipped callbacks are consumed and lost,
                // and the whole search can run longer than the given seconds.
                while (_calls.TryTake(out var call, seconds * 1000))
                    if (call[0] == callback)
                        return call;
                return null;
            }

            public void OnConnected(string session, string deviceName, string address) => _calls.Add(new[] { nameof(OnConnected), session, deviceName, address });
            public void OnDisconnected(string session) => _calls.Add(new[] { nameof(OnDisconnected), session });
            public void OnConnectFailed(string deviceName) => _calls.Add(new[] { nameof(OnConnectFailed), deviceName });
            public void OnPublisherStatus(string status) => _calls.Add(new[] { nameof(OnPublisherStatus), status });
            public void OnDeviceFound(string deviceName, string userData) => _calls.Add(new[] { nameof(OnDeviceFound), deviceName, userData });
            public void OnDeviceLost(string deviceName, string userData) => _calls.Add(new[] { nameof(OnDeviceLost), deviceName, userData });
            public void OnReconnecting(string deviceName) => _calls.Add(new[] { nameof(OnReconnecting), deviceName });
        }

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _radio = Path.Combine(Path.GetTempPath(), "wifi-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _address;
        private readonly ServiceHost _host;
        private readonly List<Device> _started = new List<Device>();

        public WiFiServiceTests()
        {
            Directory.CreateDirectory(_radio);
            // The service reads this folder from the environment, so it is set before any device
            // starts.
            Environment.SetEnvironmentVariable("WiFiDirectFolder", _radio);
            // Port 0 asks the system for an unused port; it is freed so the host can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _address = $"net.tcp://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/LLWiFiDirectService";
            free.Stop();
            _host = new ServiceHost(typeof(WiFiDirectListener), new Uri(_address));
            _host.AddServiceEndpoint(typeof(IWiFiDirectListener), new NetTcpBinding(SecurityMode.None), "");
            _host.Open();
        }

        public void Dispose()
        {
            // Stopping withdraws the device and its power callback; Mono's client gets no result from StopAsync.
            _started.ForEach(d => d.Service.StopAsync());
            _host.Close();
            try { Directory.Delete(_radio, true); }
            catch (IOException) { }
        }

        private Device Open()
        {
            var device = new Device();
            device.Service = new DuplexChannelFactory<IWiFiDirectListener>(device, new NetTcpBinding(SecurityMode.None), _address).CreateChannel();
            return device;
        }

        private Device Start(string name)
        {
            var device = Open();
            device.Service.SetUserData("data of " + name);
            // The name is passed through a process-wide variable, so it must be set right before
            // each Start, and devices must start one at a time.
            Environment.SetEnvironmentVariable("WiFiDirectDeviceName", name);
            Assert.True(device.Service.Start(Path.Combine(Path.GetTempPath(), "wifi-tests")));
            _started.Add(device);
            // Waiting for "Started" ensures later discovery and connect calls see this device.
            Assert.Equal("Started", device.Next("OnPublisherStatus")[1]);
            return device;
        }

        [Fact]
        public void FindsConnectsDisconnectsAndStops()
        {
            var peer = Start("Peer");
            var here = Start("Here");
            Assert.True(here.Service.FindDevicesAsync());
            Assert.Equal(new[] { "OnDeviceFound", "Peer", "data of Peer" }, here.Next("OnDeviceFound"));

            Assert.True(here.Service.ConnectAsync("Peer"));
            var connected = here.Next("OnConnected");
            // connected[1] is the session id both sides share; each side sees the other's loopback
            // address.
            Assert.Equal(new[] { "Peer", "127.0.0.2" }, new[] { connected[2], connected[3] });
            Assert.Equal(new[] { "OnConnected", connected[1], "Here", "127.0.0.1" }, peer.Next("OnConnected"));

            Assert.True(here.Service.DisconnectAsync(connected[1]));
            Assert.Equal(connected[1], here.Next("OnDisconnected")[1]);
            Assert.Equal(connected[1], peer.Next("OnDisconnected")[1]);

            peer.Service.StopAsync();
            // Already stopped, so Dispose must not stop it again.
            _started.Remove(peer);
            string[] lost;
            // Loss is only reported by a later discovery, so search in 1 s rounds until it
            // appears.
            do Assert.True(here.Service.FindDevicesAsync());
            while ((lost = here.Next("OnDeviceLost", 1)) == null);
            Assert.Equal("Peer", lost[1]);
        }

        [Fact]
        public void ConnectToAnAbsentDeviceFailsAfterItsRetries()
        {
            var here = Start("Here");
            var watch = Stopwatch.StartNew();
            Assert.True(here.Service.ConnectAsync("Nobody"));
            Assert.Equal("Nobody", here.Next("OnConnectFailed", 30)[1]);
            // Five tries 5 s apart leave four gaps, 20 s in all; 19 s allows for timer slack, and
            // the 30 s wait above covers the whole run.
            Assert.True(watch.Elapsed > TimeSpan.FromSeconds(19), "five tries, 5 s apart");
        }

        [Fact]
        public void CallsBeforeStartReturnFalse()
        {
            var here = Open();
            Assert.False(here.Service.FindDevicesAsync());
            Assert.False(here.Service.ConnectAsync("Peer"));
            Assert.False(here.Service.DisconnectAsync("session"));
        }

        [Fact]
        public void DisconnectReturnsFalseWhenIdleOrForAnotherSession()
        {
            Start("Peer");
            var here = Start("Here");
            Assert.False(here.Service.DisconnectAsync("session"));
            Assert.True(here.Service.ConnectAsync("Peer"));
            var session = here.Next("OnConnected")[1];
            Assert.False(here.Service.DisconnectAsync("another session"));
            Assert.True(here.Service.DisconnectAsync(session));
        }

        [Fact]
        public void ResumeLeavesAnIdleServiceReadyAndReconnectsAConnectedOne()
        {
            Start("Peer");
            var here = Start("Here");
            Assert.Equal(2, PowerDeliverNotification(WiFiDirectListener.PBT_APMSUSPEND));
            PowerDeliverNotification(WiFiDirectListener.PBT_APMRESUMEAUTOMATIC);
            Assert.True(here.Service.ConnectAsync("Peer"));
            Assert.Equal("Peer", here.Next("OnConnected")[2]);

            // This time a session is open, so resume must report a reconnect rather than stay
            // idle.
            PowerDeliverNotification(WiFiDirectListener.PBT_APMSUSPEND);
            PowerDeliverNotification(WiFiDirectListener.PBT_APMRESUMEAUTOMATIC);
            Assert.Equal(new[] { "OnReconnecting", "Peer" }, here.Next("OnReconnecting"));
        }

        [Fact]
        public void AConnectionThatCompletesWhileSuspendedIsTakenDown()
        {
            Start("Peer");
            var here = Start("Here");
            var other = Start("Other");
            Assert.True(here.Service.ConnectAsync("Peer"));
            Assert.NotNull(here.Next("OnConnected"));
            PowerDeliverNotification(WiFiDirectListener.PBT_APMSUSPEND);

            // Here is suspended, so this connection completes but must be dropped within 5 s.
            Assert.True(other.Service.ConnectAsync("Here"));
            var session = other.Next("OnConnected")[1];
            // ?[1] turns a missing callback into a failed Equal rather than a
            // NullReferenceException.
            Assert.Equal(session, other.Next("OnDisconnected", 5)?[1]);
        }

        [Fact]
        public void StopReleasesTheKeepAwakeStateThatDiscoveryHeld()
        {
            // The count is compared against this baseline, so keep-awake state held before the
            // test does not matter.
            int before = PowerSystemRequiredThreads();
            var here = Start("Here");
            // Discovery takes the keep-awake state asynchronously, so poll for up to 5 s.
            Assert.True(SpinWait.SpinUntil(() => PowerSystemRequiredThreads() == before + 1, 5000));
            here.Service.StopAsync();
            _started.Remove(here);
            Assert.True(SpinWait.SpinUntil(() => PowerSystemRequiredThreads() == before, 5000));
        }
    }
}
