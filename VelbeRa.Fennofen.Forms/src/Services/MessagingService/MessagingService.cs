/*
 * Queues alert messages and shows them one at a time as popups. A background thread takes messages
 * from a blocking queue. For each one it waits on a reset event, resets it, and posts the display
 * work to the main thread. The event is set again when the popup disappears or when showing it
 * fails, so the next message waits until the current popup is gone. A separate history list keeps
 * messages for later retrieval and raises NewMessageReceived. Tapping a popup closes it and opens
 * the activity center unless that is already on the popup stack.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism;
using Prism.Events;
using Rg.Plugins.Popup.Services;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Forms.Events;
using VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter;
using VelbeRa.Fennofen.Forms.UI.Popups.Messaging;
using Xamarin.Forms;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;

namespace VelbeRa.Fennofen.Forms.Services.MessagingService
{
    /// <summary>
    /// One alert with an optional related item and list id; CreationTime is stamped with local time
    /// when the object is built.
    /// </summary>
    public class AlertMessage
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public MessageType MessageType { get; set; }
        public DateTime CreationTime { get; set; }
        public Item Item { get; set; }
        public string FennofenListId { get; set; }

        public AlertMessage(string title, string message, Item item, string fennofenListId, MessageType messageType = MessageType.Info)
        {
            Title = title;
            Message = message;
            MessageType = messageType;
            Item = item;
            CreationTime = DateTime.Now;
            FennofenListId = fennofenListId;
        }

        /// <summary>
        /// Leaves Item and FennofenListId null.
        /// </summary>
        public AlertMessage(string title, string message, MessageType messageType = MessageType.Info)
        {
            Title = title;
            Message = message;
            MessageType = messageType;
            CreationTime = DateTime.Now;
        }
    }

    public static class AlertMessageExtensions
    {
        /// <summary>
        /// Maps error to Error and warning to Warning; any other value falls back to Info.
        /// </summary>
        public static MessageType GetMessageType(this FeedbackMessageType messageType)
        {
            switch (messageType)
            {
                case FeedbackMessageType.error:
                    return MessageType.Error;
                case FeedbackMessageType.warning:
                    return MessageType.Warning;
                default:
                    return MessageType.Info;
            }
        }
    }

    /// <inheritdoc />
    public class MessagingService : IMessagingService
    {
        /// <summary>
        /// Gate for the display thread: it starts signaled so the first message shows at once, and
        /// it stays reset while a popup is on screen.
        /// </summary>
        private readonly ManualResetEventSlim _canShowMessage = new ManualResetEventSlim(true);
        /// <summary>
        /// Unbounded producer-consumer queue: AddMessage adds to it and the background thread
        /// consumes it.
        /// </summary>
        private readonly BlockingCollection<AlertMessage> _messages = new BlockingCollection<AlertMessage>();
        private readonly List<AlertMessage> _messagesHistory = new List<AlertMessage>();
        private readonly IEventAggregator _eventAggregator;
        private readonly IAnalytics _analytics;

        /// <summary>
        /// Replaced for each shown message; the instance built in the constructor gives CloseAlert
        /// a target before any message has been shown.
        /// </summary>
        private MessagePopupPage _messagePopup;

        /// <inheritdoc />
        public event EventHandler NewMessageReceived;

        /// <summary>
        /// The consumer thread is a background thread, so it does not keep the process alive.
        /// Nothing in this class calls CompleteAdding, so the thread blocks in
        /// GetConsumingEnumerable for the life of the service.
        /// </summary>
        public MessagingService(IEventAggregator eventAggregator, IAnalytics analytics)
        {
            _eventAggregator = eventAggregator;
            _analytics = analytics;
            _messagePopup = new MessagePopupPage();
            var messageThread = new Thread(ShowMessagesFromQueue)
            {
                IsBackground = true
            };
            messageThread.Start();
        }

        /// <summary>
        /// Every message is queued for display. Only when keepInHistory is true is it recorded and
        /// NewMessageReceived raised, on the caller's thread.
        /// </summary>
        public void AddMessage(AlertMessage message, bool keepInHistory = true)
        {
            _messages.Add(message);

            if (keepInHistory)
            {
                _messagesHistory.Add(message);
                NewMessageReceived?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so later adds and clears show up in it.
        /// </summary>
        public List<AlertMessage> GetAllMessages()
        {
            return _messagesHistory;
        }

        public void ClearMessageHistory()
        {
            _messagesHistory.Clear();
        }

        /// <summary>
        /// Drops pending messages without showing them; the popup on screen and the history are
        /// left untouched.
        /// </summary>
        public void ClearMessageQueue()
        {
            while (_messages.Count > 0)
            {
                _messages.TryTake(out var removedMessage);
            }
        }

        public async Task CloseAlert()
        {
            await _messagePopup.Close();
        }

        /// <summary>
        /// Runs on the main thread and builds a fresh popup for each message. If anything throws,
        /// no Disappearing handler is attached and nothing would release the gate, so the catch
        /// reports the exception and sets the gate itself.
        /// </summary>
        private async void ShowMessage(AlertMessage message)
        {
            try
            {
                _messagePopup = new MessagePopupPage
                {
                    PopupTitle =
                    {
                        Text = message.Title?.ToUpperInvariant(),
                        IsVisible = !string.IsNullOrWhiteSpace(message.Title)
                    }
                };

                _messagePopup.Message.Text = message.Message;
                _messagePopup.Message.AutomationId = $"AutomationId_Notification_{message.MessageType}";
                _messagePopup.Color.BackgroundColor = GetMessageColor(message.MessageType);

                await PopupNavigation.Instance.PushAsync(_messagePopup);

                var gesture = new TapGestureRecognizer();
                gesture.Tapped += TapGestureRecognizer_Tapped;
                _messagePopup.Content.GestureRecognizers.Add(gesture);
                _messagePopup.Disappearing += MessagePopup_Disappearing;
            }
            catch(Exception ex)
            {
                _analytics.Exception(ex);
                _canShowMessage.Set();
            }
        }

        /// <summary>
        /// Error maps to RedColor, Warning to YellowColor, and everything else to GreenColor, all
        /// read from the application resources.
        /// </summary>
        private static Color GetMessageColor(MessageType messagType)
        {
            Color color;

            switch (messagType)
            {
                case MessageType.Error:
                    color = (Color)Prism.PrismApplicationBase.Current.Resources["RedColor"];
                    break;
                case MessageType.Warning:
                    color = (Color)Prism.PrismApplicationBase.Current.Resources["YellowColor"];
                    break;
                default:
                    color = (Color)Prism.PrismApplicationBase.Current.Resources["GreenColor"];
                    break;
            }

            return color;
        }

        /// <summary>
        /// Wait blocks while a popup is showing, and Reset claims the gate before dispatching. The
        /// next loop therefore blocks until Disappearing or the catch in ShowMessage sets the gate
        /// again.
        /// </summary>
        private void ShowMessagesFromQueue()
        {
            foreach (var message in _messages.GetConsumingEnumerable())
            {
                _canShowMessage.Wait();
                _canShowMessage.Reset();

                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowMessage(message);
                });
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            OpenActivityCenterPopup();
        }

        /// <summary>
        /// Closes the current popup first, then skips navigation if an ActivityCenterPopup is
        /// already on the popup stack, so a second one is not opened.
        /// </summary>
        private async Task OpenActivityCenterPopup()
        {
            await _messagePopup.Close();

            if (PopupNavigation.Instance.PopupStack.Any(p => p is ActivityCenterPopup))
                return;

            _eventAggregator.NavigateTo<ActivityCenterPopupViewModel>(true);
        }

        /// <summary>
        /// Detaches itself so the handler does not run again for this popup, then releases the gate
        /// so the consumer thread can show the next queued message.
        /// </summary>
        private void MessagePopup_Disappearing(object sender, EventArgs e)
        {
            _messagePopup.Disappearing -= MessagePopup_Disappearing;
            _canShowMessage.Set();
        }
    }
}
