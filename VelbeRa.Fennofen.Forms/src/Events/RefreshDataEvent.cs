/*
 * Defines a Prism event whose payload tells subscribers who asked for a refresh, whether to fetch
 * from the server, and whether pull-to-refresh triggered it.
 */
using Prism.Events;

namespace VelbeRa.Fennofen.Forms.Events
{
    public class RefreshData
    {
        public object Sender { get; set; }
        
        public bool FetchFromServer { get; set; }

        public bool IsPullToRefresh { get; set; }

        public RefreshData()
        {
        }

        /// <summary>
        /// Both flags default to false, so new RefreshData(this) only names the sender.
        /// </summary>
        public RefreshData(object sender, bool fetchFromServer = false, bool isPullToRefresh = false)
        {
            Sender = sender;
            FetchFromServer = fetchFromServer;
            IsPullToRefresh = isPullToRefresh;
        }
    }

    public class RefreshDataEvent: PubSubEvent<RefreshData>
    {
    }
}
