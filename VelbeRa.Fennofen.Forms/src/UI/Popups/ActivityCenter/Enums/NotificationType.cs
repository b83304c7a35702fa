namespace VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter.Enums
{
    /// <summary>
    /// Kind of an activity-center row. The first eight are the server's notification types (sent
    /// as their numbers); the rest describe local jobs.
    /// </summary>
    public enum NotificationType
    {
        Alerts = 0,
        ItemDueDate = 1,
        ItemCreated = 2,
        ItemOwnerChanged = 3,
        ItemChanged = 4,
        TimesheetDueDate = 5,
        TimesheetRejected = 6,
        ItemStatusChanged = 7,
        ItemCommentCreated = 8,
        InProgress = 100,
        Finished = 101,
        Failed = 102,
        DownloadAttachment = 103
    }
}
