// Stand-in for LLWiFiDirect.WiFiListener, the maker's WiFi Direct radio component.
// The radio is a folder that the listeners of this machine share (setting WiFiDirectFolder, default
// LLWiFiDirect under the temp folder): a published device is the file NAME.device holding its user
// data, and the folder NAME.inbox takes the connect and disconnect requests sent to it. The device
// name comes from the setting WiFiDirectDeviceName, else the machine name. A setting is read from the
// environment variable of that name, else from appSettings. Events are raised on the dispatcher queue.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Windows.System;

namespace LLWiFiDirect
{
    public class DeviceFoundArgs
    {
        public string DeviceName { get; set; }
        public string UserData { get; set; }
    }

    public class ConnectedEventArgs
    {
        public string DeviceName { get; set; }
        public string Session { get; set; }
        public string LocalAddress { get; set; }
        public string RemoteAddress { get; set; }
    }

    public class WiFiListener
    {
        // The device that connects is the group owner (.1); the one it connects to gets .2.
        private const string OwnerAddress = "127.0.0.1", ClientAddress = "127.0.0.2";

        private readonly DispatcherQueue _queue;
        private readonly string _folder;
        private readonly string _name;
        private string _userData = "";
        private Timer _inboxTimer;
        private Dictionary<string, string> _known = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();  // session -> peer

        public event EventHandler<string> ConnectionRequested;
        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<string> Disconnected;
        public event EventHandler<string> ConnectFailed;
        public event EventHandler<string> PublisherStatus;
        public event EventHandler<DeviceFoundArgs> DeviceFound;
        public event EventHandler<DeviceFoundArgs> DeviceLost;
        public event EventHandler<string> RemoteDisconnectNotification;

        public WiFiListener(DispatcherQueue queue, string logDir)
        {
            _queue = queue;
            _folder = Setting("WiFiDirectFolder") ?? Path.Combine(Path.GetTempPath(), "LLWiFiDirect");
            _name = Setting("WiFiDirectDeviceName") ?? Environment.MachineName;
        }

        private static string Setting(string key) =>
            Environment.GetEnvironmentVariable(key) is string value && value != "" ? value : ConfigurationManager.AppSettings[key];

        private string DeviceFile(string name) => Path.Combine(_folder, name + ".device");
        private string Inbox(string name) => Path.Combine(_folder, name + ".inbox");

        private void Raise(Action raise) => _queue.TryEnqueue(() => raise());

        public void SetUserData(string data) => _userData = data ?? "";

        /// <summary>Publishes this device and starts taking requests from the others.</summary>
        public void Start()
        {
            Directory.CreateDirectory(Inbox(_name));
            File.WriteAllText(DeviceFile(_name), _userData);
            _inboxTimer = new Timer(_ => Raise(ReadInbox), null, 100, 100);
            Raise(() => PublisherStatus?.Invoke(this, "Started"));
        }

        /// <summary>Raises DeviceFound for devices that appeared since the last call, DeviceLost for those gone.</summary>
        public void FindDevicesAsync()
        {
            Raise(() =>
            {
                var now = Directory.GetFiles(_folder, "*.device")
                    .Select(f => Path.GetFileNameWithoutExtension(f)).Where(n => n != _name)
                    .ToDictionary(n => n, n => File.ReadAllText(DeviceFile(n)));
                foreach (var gone in _known.Where(d => !now.ContainsKey(d.Key)))
                    DeviceLost?.Invoke(this, new DeviceFoundArgs { DeviceName = gone.Key, UserData = gone.Value });
                foreach (var found in now.Where(d => !_known.ContainsKey(d.Key)))
                    DeviceFound?.Invoke(this, new DeviceFoundArgs { DeviceName = found.Key, UserData = found.Value });
                _known = now;
            });
        }

        public void ConnectAsync(string deviceName)
        {
            Raise(() =>
            {
                if (!File.Exists(DeviceFile(deviceName)))
                {
                    ConnectFailed?.Invoke(this, deviceName);
                    return;
                }
                var session = Guid.NewGuid().ToString();
                _sessions[session] = deviceName;
                Send(deviceName, "connect", session);
                Connected?.Invoke(this, new ConnectedEventArgs { DeviceName = deviceName, Session = session, LocalAddress = OwnerAddress, RemoteAddress = ClientAddress });
            });
        }

        public void DisconnectAsync(string session)
        {
            Raise(() =>
            {
                if (session != null && _sessions.TryGetValue(session, out var peer))
                {
                    _sessions.Remove(session);
                    Send(peer, "disconnect", session);
                }
                Disconnected?.Invoke(this, session);
            });
        }

        /// <summary>Withdraws this device.</summary>
        public void Stop()
        {
            _inboxTimer?.Dispose();
            File.Delete(DeviceFile(_name));
            try { Directory.Delete(Inbox(_name), true); }
            catch (IOException) { }
        }

        // A request is one file, "KIND SESSION FROMDEVICE", moved into the inbox whole.
        private void Send(string device, string kind, string session)
        {
            var temp = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(temp, $"{kind} {session} {_name}");
            try { File.Move(temp, Path.Combine(Inbox(device), $"{DateTime.UtcNow.Ticks:D20}-{Path.GetFileName(temp)}")); }
            catch (IOException) { File.Delete(temp); }  // the device is gone
        }

        private void ReadInbox()
        {
            if (!Directory.Exists(Inbox(_name)))
                return;
            foreach (var file in Directory.GetFiles(Inbox(_name)).OrderBy(f => f))
            {
                var request = File.ReadAllText(file).Split(' ');
                File.Delete(file);
                string kind = request[0], session = request[1], from = request[2];
                if (kind == "connect")
                {
                    _sessions[session] = from;
                    ConnectionRequested?.Invoke(this, from);
                    Connected?.Invoke(this, new ConnectedEventArgs { DeviceName = from, Session = session, LocalAddress = ClientAddress, RemoteAddress = OwnerAddress });
                }
                else if (_sessions.Remove(session))
                {
                    RemoteDisconnectNotification?.Invoke(this, session);
                }
            }
        }
    }
}
