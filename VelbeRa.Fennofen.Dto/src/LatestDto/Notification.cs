using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Dto.Attributes;

namespace VelbeRa.Fennofen.Dto.LatestDto
{
    /// <summary>
    /// A datatransferobject set with in-app notifications 
    /// </summary>
    [DtoVersion(typeof(NotificationDataDTO), 1)]
    public class NotificationDataDTO : BaseDto
    {
        /// <summary>
        /// A newly constructed instance starts with an empty list rather than null.
        /// </summary>
        public List<NotificationDTO> Notifications { get; set; } = new List<NotificationDTO>();
    }

    /// <summary>
    /// A datatransferobject with data on in-app notifications and how to display it in the user-interface
    /// </summary>
    [DtoVersion(typeof(NotificationDTO), 1)]
    public class NotificationDTO : BaseDto
    {
        public string Title { get; set; }
        public DateTime RaisedNotification { get; set; }
        /// <summary>
        /// Typed as object, so the runtime value depends on the JSON and the serializer settings
        /// rather than on a fixed class.
        /// </summary>
        public object NotificationType { get; set; }
        /// <summary>
        /// Nullable; it stays null when the JSON gives no item id.
        /// </summary>
        public int? ItemId { get; set; }
        public int NotificationId { get; set; }
    }
}
