/*
 * Describes which transport items count as upcoming for a single Swim. Perform copies that swim's
 * upcoming items into a new list, Accepts filters individual items, and the shared comparer sorts
 * by Index and then ItemId.
 */
using Eldelin.Broker;
namespace Zalsabex.Broker.Transport
{
    internal class UpcomingSwimItemsQuery : IQueryCriteria<TransportItem>
    {
        private class _Ordering : System.Collections.Generic.IComparer<TransportItem>
        {
            public int Compare(TransportItem x, TransportItem y)
            {
                int a = x.Index.CompareTo(y.Index);
                // Ties on Index fall back to ItemId, so Index 2 with ItemId 5 sorts before Index 2
                // with ItemId 7.
                if (a == 0)
                {
                    a = x.ItemId.CompareTo(y.ItemId);
                }
                return a;
            }
        }

        public System.Collections.Generic.List<TransportItem> Perform()
        {
            return new System.Collections.Generic.List<TransportItem>(_swim.UpcomingItems);
        }

        public bool Accepts(TransportItem item)
        {
            // The object cast forces a reference comparison against this exact swim, and an Index
            // of -1 is rejected.
            return item.Index != -1 && item.Owner == (object)_swim;
        }

        public System.Collections.Generic.IComparer<TransportItem> Ordering
        {
            get { return _ordering; }
        }

        public int? EstimatedMaximumCount
        {
            // Null gives no size estimate.
            get { return default(int?); }
        }

        public void NotifyEndUpdates()
        {
        }

        private readonly Swim _swim;
        /// <summary>
        /// The comparer holds no state, so one instance is shared by every query.
        /// </summary>
        private static _Ordering _ordering = new _Ordering();

        public UpcomingSwimItemsQuery(Swim swim)
        {
            _swim = swim;
        }
    }
}
