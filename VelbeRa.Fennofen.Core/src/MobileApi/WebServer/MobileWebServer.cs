using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using EmbedIO;
using VelbeRa.Fennofen.Core.MobileApi.Controllers.Interfaces;

namespace VelbeRa.Fennofen.Core.MobileApi.WebServer
{
    /// <summary>
    /// The app's own HTTP server on the loopback address, for its web views: each controller's
    /// routes under the controller's base route, and the embedded web app from the site root.
    /// </summary>
    public class MobileWebServer : IDisposable
    {
        private readonly IMobileController[] _controllers;
        private EmbedIO.WebServer _server;
        private CancellationTokenSource _cancellation;

        public MobileWebServer(IItemsController itemsController, INavigationController navigationController)
            : this(MobileApiParameters.Port, itemsController, navigationController)
        {
        }

        public MobileWebServer(int port, params IMobileController[] controllers)
        {
            Port = port;
            _controllers = controllers.Where(c => c != null).ToArray();
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}";

        /// <summary>Builds a new server with the controllers' routes; it serves nothing until Start.</summary>
        public void Init()
        {
            Dispose();
            _server = new EmbedIO.WebServer(o => o.WithUrlPrefix(Url).WithMode(HttpListenerMode.EmbedIO));
            foreach (var controller in _controllers)
            {
                _server.WithWebApi(controller.BaseRoute, controller.RegisterController);
            }
        }

        /// <summary>
        /// Serves the assembly's resources whose names start with resourcePrefix under urlPath
        /// ("/index.html" is the resource "prefix.index.html"). Called after Init, so the API
        /// routes are tried first.
        /// </summary>
        public void RegisterEmbeddedResources(string urlPath, Assembly assembly, string resourcePrefix)
        {
            Server.WithEmbeddedResources(urlPath, assembly, resourcePrefix);
        }

        public void Start()
        {
            _cancellation = new CancellationTokenSource();
            Server.Start(_cancellation.Token);
        }

        public void Stop()
        {
            _cancellation?.Cancel();
        }

        public void Dispose()
        {
            Stop();
            _cancellation?.Dispose();
            _cancellation = null;
            _server?.Dispose();
            _server = null;
        }

        private EmbedIO.WebServer Server => _server ?? throw new InvalidOperationException("Init the mobile web server first.");
    }
}
