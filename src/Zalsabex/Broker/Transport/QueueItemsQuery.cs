/*
 * Exposes a queue's items as query criteria. Perform returns the queue's own item list. Accepts
 * admits only items owned by this exact queue whose index is not -1. Ordering sorts items by
 * shuffle index when the zone has shuffle on, otherwise by index. Item id breaks ties. No
 * estimated maximum count is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker;

namespace Zalsabex.Broker.Transport
{
    class QueueItemsQuery : IQueryCriteria<TransportItem>
    {

        readonly Queue _queue;
        private readonly QueueItemOrdering _ordering;

        public QueueItemsQuery(Queue queue)
        {
            _queue = queue;
            _ordering = new QueueItemOrdering(_queue);
        }

        public List<TransportItem> Perform()
        {
            return _queue.Items;
        }

        public bool Accepts(TransportItem item)
        {
            // ReferenceEquals requires the very same queue instance, not an equal one.
            return item.Index != -1 && ReferenceEquals(item.Owner, _queue);
        }

        public IComparer<TransportItem> Ordering
        {
            get
            {
                return _ordering;
            }
        }

        public int? EstimatedMaximumCount
        {
            get
            {
                // Null here gives no upper bound on the result size.
                return null;
            }
        }

        public void NotifyEndUpdates()
        {
            // do nothing
        }

        class QueueItemOrdering : IComparer<TransportItem>
        {
            readonly Queue _queue;

            public QueueItemOrdering(Queue queue)
            {
                _queue = queue;
            }

            /// <summary>
            /// The shuffle flag is read on every comparison, so the order follows its current
            /// value. For example, items with equal index 4 and ids 10 and 12 compare as -1,
            /// putting id 10 first.
            /// </summary>
            public int Compare(TransportItem x, TransportItem y)
            {
                int r;
                if (_queue._zone._shuffle)
                {
                    r = x.ShuffleIndex.CompareTo(y.ShuffleIndex);
                }
                else
                {
                    r = x.Index.CompareTo(y.Index);
                }

                if (r == 0)
                {
                    return x.ItemId.CompareTo(y.ItemId);
                }
                else
                {
                    return r;
                }
            }
        }
    }
}
