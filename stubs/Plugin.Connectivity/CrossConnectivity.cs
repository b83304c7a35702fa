// Stands in for Xam.Plugin.Connectivity (CrossConnectivity, IConnectivity, the event args): a plain device stand-in whose
// network is up until SetConnected(false) is called; reachability checks open a real TCP connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType { Cellular, WiFi, Desktop, Wimax, Other, Bluetooth }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);
    public delegate void ConnectivityTypeChangedEventHandler(object sender, ConnectivityTypeChangedEventArgs e);

    public interface IConnectivity : IDisposable
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        Task<bool> IsReachable(string host, int msTimeout = 5000);
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
        event ConnectivityChangedEventHandler ConnectivityChanged;
        event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation : IConnectivity
    {
        private bool _isConnected = true;

        public bool IsConnected => _isConnected;

        public IEnumerable<ConnectionType> ConnectionTypes => _isConnected ? new[] { ConnectionType.WiFi } : Enumerable.Empty<ConnectionType>();

        public event ConnectivityChangedEventHandler ConnectivityChanged;
        public event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;

        /// <summary>What the phone does when its network goes down or comes back: raises both events on a change.</summary>
        public void SetConnected(bool isConnected)
        {
            if (_isConnected == isConnected) return;
            _isConnected = isConnected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = isConnected });
            ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = isConnected, ConnectionTypes = ConnectionTypes });
        }

        /// <summary>A new phone process: the network is up and no app listens to it yet.</summary>
        public void Reset()
        {
            _isConnected = true;
            ConnectivityChanged = null;
            ConnectivityTypeChanged = null;
        }

        public Task<bool> IsReachable(string host, int msTimeout = 5000) => IsRemoteReachable(host, 80, msTimeout);

        /// <summary>True when a TCP connection to host:port opens within the timeout (host may also be a URL).</summary>
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (!_isConnected || string.IsNullOrWhiteSpace(host)) return false;
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && uri.Host.Length > 0) host = uri.Host;
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    _ = connect.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                    return await Task.WhenAny(connect, Task.Delay(msTimeout)).ConfigureAwait(false) == connect && client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Dispose() { }
    }

    public static class CrossConnectivity
    {
        private static readonly Lazy<ConnectivityImplementation> _current = new Lazy<ConnectivityImplementation>(() => new ConnectivityImplementation());

        public static bool IsSupported => true;

        public static IConnectivity Current => _current.Value;

        /// <summary>The device side of Current, to switch the network on or off.</summary>
        public static ConnectivityImplementation Device => _current.Value;

        public static void Dispose() { }
    }
}
