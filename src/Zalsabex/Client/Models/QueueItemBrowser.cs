namespace Zalsabex.Client.Models
{
    using Zalsabex.Broker.Api;
    using Base;

    /// <summary>
    /// Browses the items of a zone's queue from the items query the queue answered
    /// (brooexposure_BROKERQueue.method_get_item_browser); moves are made on the queue by browser
    /// index.
    /// </summary>
    public class QueueItemBrowser : Browser<TransportItem, object>
    {
        private Query<TransportItem> _q;
        private Queue _queue;

        public QueueItemBrowser (RootBase root, Queue queue, Query<TransportItem> query) : base (root)
        {
            _queue = queue;
            _q = query;
            // Refresh runs only after both fields are set, because the query method returns _q.
            Refresh();
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get {
                return (cb) =>
                {
                    cb(new Result<Query<TransportItem>>(_q));
                };
            }
        }

        protected override object CreateDefaultFocusRequest()
        {
            // No focus request: this browser has no filters.
            return null;
        }
    }
}
