/*
 * Describes one message shown to the user: display text and colour, timestamps, an optional
 * related item and list id, and a notification type. It derives from BindableBase, but its
 * auto-properties raise no change notifications, so bound views see only the values present when
 * they bind.
 */
using System;
using Prism.Mvvm;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Scripting;
using Item = VelbeRa.Fennofen.Core.Models.Item;
using VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter.Enums;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class MessageToDisplay : BindableBase
    {
        public string DisplayTitle { get; set; }

        public Color Color { get; set; }

        public string DisplayMessage { get; set; }

        public DateTime? ReceivedTime { get; set; }

        public DateTime RelativeTime { get; set; }

        /// <summary>
        /// The alias makes this the Core.Models Item, not the scripting Item.
        /// </summary>
        public Item Item { get; set; }

        public string FennofenListId { get; set; }

        public NotificationType MessageType { get; set; }

        public bool IsAlertProgressVisible { get; set; } = false;

        // used for the notifications sync from the server
        public int ItemId { get; set; }

        public bool IsNotificationClickable { get; set; } = false;
    }
}
