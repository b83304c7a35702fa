/*
 * Builds the activity-center entry for a group of jobs. The first job in the group decides the
 * entry's title, description, color, notification type and time, and the group's size fills in the
 * counts. Scripting and calculation jobs keep their own title. Every other job type gets a text
 * chosen by status. GetColorByJobStatus maps the status to a color from the application resources.
 */
using System.Linq;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter.Enums;

namespace VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter
{
    public static class ActivityCenterExtensions
    {
        public static MessageToDisplay CreateJobToDisplay(this IGrouping<string, JobInfo> jobs)
        {
            var message = new MessageToDisplay();

            // The first job stands for the whole group, so its type, status and creation date
            // drive the message. First() throws on an empty sequence.
            var job = jobs.First();

            // Scripting and calculation jobs are handled before the status checks, so they never
            // show a count, whatever their status.
            if (job.JobType == JobType.Scripting || job.JobType == JobType.Calculation)
            {
                message.DisplayTitle = job.DisplayTitle;
                message.DisplayMessage = LocalizationResources.AppResources.ScriptInProgressDescription;
            }
            else if (job.Status == JobStatus.Done)
            {
                // For example, three finished download jobs give a title and an attachments-saved
                // text, each formatted with 3.
                message.DisplayTitle = string.Format(LocalizationResources.AppResources.DisplayTitle, jobs.Count());
                message.DisplayMessage = job.JobType == JobType.DownloadAttachment
                    ? string.Format(LocalizationResources.AppResources.NrOfAttachmentsSaved, jobs.Count())
                    : string.Format(LocalizationResources.AppResources.FinishedItemsDescription, jobs.Count());
            }
            else if (job.Status == JobStatus.Failed)
            {
                message.DisplayTitle = string.Format(LocalizationResources.AppResources.DisplayTitle, jobs.Count());
                message.DisplayMessage = string.Format(LocalizationResources.AppResources.FailedItemsDescription, jobs.Count());
            }
            else
            {
                message.DisplayTitle = string.Format(LocalizationResources.AppResources.DisplayTitle, jobs.Count());
                message.DisplayMessage = string.Format(LocalizationResources.AppResources.InProgressItemsDescription, jobs.Count());
            }

            message.Color = GetColorByJobStatus(job.Status);
            message.MessageType = job.Status == JobStatus.Completed
                ? NotificationType.Finished
                : NotificationType.InProgress;

            // This runs after the status-based choice and overrides it, so download groups always
            // get this type.
            if (job.JobType == JobType.DownloadAttachment)
            {
                message.MessageType = NotificationType.DownloadAttachment;
            }

            message.RelativeTime = job.DateCreated;

            return message;
        }

        /// <summary>
        /// Blue is the fallback for any status other than Done or Failed. The colors are read from
        /// Application.Current's resources, so the application must exist and define these keys.
        /// </summary>
        private static Xamarin.Forms.Color GetColorByJobStatus(JobStatus status)
        {
            var color = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["BlueColor"];

            if (status == JobStatus.Done)
            {
                color = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["GreenColor"];
            }
            else if (status == JobStatus.Failed)
            {
                color = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["RedColor"];
            }

            return color;
        }
    }
}
