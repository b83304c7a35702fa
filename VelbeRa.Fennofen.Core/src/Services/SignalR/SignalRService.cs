using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.Feedback
{
    /// <summary>Hands the messages the server pushes to the screens that listen.</summary>
    public class FeedbackService : IFeedbackServiceBase
    {
        private readonly Subject<FeedbackMessage> _messages = new Subject<FeedbackMessage>();

        public IObservable<FeedbackMessage> MessageReceived => _messages.AsObservable();

        public void Publish(FeedbackMessage message) => _messages.OnNext(message);

        /// <summary>
        /// The messages of a pushed FeedbackMessageDto: its error and its error and warning infos as
        /// alerts, and the action in Data (a FeedbackMessage as JSON: UpdateItem, NavigateToListPage,
        /// OpenFile); ItemId alone tells that the item changed.
        /// </summary>
        public static List<FeedbackMessage> FromDto(FeedbackMessageDto dto)
        {
            var messages = new List<FeedbackMessage>();
            if (!string.IsNullOrEmpty(dto.Error))
            {
                messages.Add(new FeedbackMessage { Type = FeedbackMessageType.error, Message = dto.Error, ItemId = dto.ItemId });
            }

            messages.AddRange(dto.Messages.Where(m => m.Level >= LogLevel.Warning).Select(m => new FeedbackMessage
            {
                Type = m.Level == LogLevel.Warning ? FeedbackMessageType.warning : FeedbackMessageType.error, Message = m.Message, ItemId = dto.ItemId
            }));
            if (!string.IsNullOrEmpty(dto.Data))
            {
                messages.Add(JsonConvert.DeserializeObject<FeedbackMessage>(dto.Data));
            }
            else if (messages.Count == 0 && dto.ItemId > 0)
            {
                messages.Add(new FeedbackMessage { Type = FeedbackMessageType.UpdateItem, ItemId = dto.ItemId });
            }

            return messages;
        }
    }
}

namespace VelbeRa.Fennofen.Core.Services.SignalRService
{
    /// <summary>
    /// The connection to the feedback hub of the current profile's server (WebSockets, signed in
    /// with the profile's token, through the proxy and stored proxy credentials the REST client uses);
    /// what the hub pushes goes to the feedback service. CheckConnection connects when there is no
    /// live connection to that server, and closes the connection when no one is signed in.
    /// </summary>
    public class SignalRService : ISignalRService
    {
        public const string HubPath = "fennofen/hubs/feedback";
        public const string FeedbackMethod = "FeedbackMessage";

        private readonly IProfileService _profileService;
        private readonly FeedbackService _feedback;
        private readonly IHttpClientSettings _httpClientSettings;
        private readonly IApplicationSettingsService _applicationSettings;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private HubConnection _connection;
        private string _url;

        public SignalRService(IProfileService profileService, IFeedbackServiceBase feedback, IHttpClientSettings httpClientSettings,
            IApplicationSettingsService applicationSettings)
        {
            _profileService = profileService;
            _feedback = (FeedbackService)feedback;
            _httpClientSettings = httpClientSettings;
            _applicationSettings = applicationSettings;
        }

        public bool IsConnected => _connection?.State == HubConnectionState.Connected;
        public bool IsConnecting => _connection?.State == HubConnectionState.Connecting || _connection?.State == HubConnectionState.Reconnecting;
        public string TransportName => IsConnected ? nameof(HttpTransportType.WebSockets) : null;

        public void CheckConnection() => _ = Connect();

        /// <summary>Connects to the hub unless connected to it already; a failed try is repeated at the next check.</summary>
        public async Task Connect()
        {
            // After a logout no one is signed in: the connection is closed and no new one made.
            var profile = _profileService.CurrentProfile;
            var url = _profileService.UserIsLoggedIn && !string.IsNullOrEmpty(profile.ApiInfo?.ApiUrl)
                ? profile.ApiInfo.ApiUrl.TrimEnd('/') + "/" + HubPath
                : null;
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_connection != null && _url == url && _connection.State != HubConnectionState.Disconnected)
                {
                    return;
                }

                if (_connection != null)
                {
                    await _connection.DisposeAsync().ConfigureAwait(false);
                    _connection = null;
                }

                if (url == null)
                {
                    return;
                }

                var proxy = RestClient.RestClient.Proxy(_httpClientSettings, _applicationSettings);
                _url = url;
                _connection = new HubConnectionBuilder()
                    .WithUrl(url, HttpTransportType.WebSockets, o =>
                    {
                        o.AccessTokenProvider = () => Task.FromResult(_profileService.CurrentProfile?.ProfileInfo?.Token);
                        o.Proxy = proxy;
                    })
                    .WithAutomaticReconnect()
                    .Build();
                _connection.On<string>(FeedbackMethod, json =>
                    FeedbackService.FromDto(DtoConfigurator.DtoConverter.JsonToDto<FeedbackMessageDto>(json)).ForEach(_feedback.Publish));
                await _connection.StartAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Out of reach or refused: CheckConnection (on resume, at sign-in) tries again.
            }
            finally
            {
                _lock.Release();
            }
        }
    }
}
