/*
 * Plain data holder with two lists of transport items and an optional cursor, and no behavior.
 */
using System.Collections.Generic;

namespace Eldelin.Broker.Transport
{
    class QueueUndoState
    {
        internal List<TransportItem> Items;
        internal List<TransportItem> ShuffleItems;
        internal int? Cursor;
    }
}
