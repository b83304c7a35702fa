/*
 * Holds one notification's title, body, numeric ids and NotifyTime as plain settable properties
 * with no behaviour.
 */
using System;

// ReSharper disable once CheckNamespace
namespace VelbeRa.Fennofen.Forms.Data.Models
{
    public class NotificationMessage
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public int Id { get; set; }
        public int IconId { get; set; }

        public DateTime NotifyTime { get; set; }
    }
}
