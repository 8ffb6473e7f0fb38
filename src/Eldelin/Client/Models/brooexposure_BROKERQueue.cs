/*
 * Extends Queue with named properties and methods for the binding layer, and adds static methods
 * that adapt argument types and callbacks. Asynchronous Queue calls take a ResultCallback, and the
 * static methods pass its status string to the caller's Action. method_move_items turns a move
 * from index idx to newidx, in the order shown by a QueueItemBrowser, into one MoveItems call.
 * That call is anchored at the beginning, at the end, or before or after a neighbouring item.
 */
using Base;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Client.Models
{
    [Extension(typeof(Queue))]
    [ExposeProperty("length_seconds", "LengthSeconds")]
    [ExposeProperty("count", "Count")]
    [ExposeProperty("length_seconds_remaining", "LengthSecondsRemaining")]
    [ExposeProperty("track_count_remaining", "TrackCountRemaining")]
    [ExposeMethod("remove_all", "RemoveAll")]
    [ExposeMethod("remove_items", "RemoveItems")]
    public static class brooexposure_BROKERQueue
    {
        /// <summary>
        /// A null CurrentItemIndex maps to Count. For example, with 5 items it returns 5, one past
        /// the last index.
        /// </summary>
        public static int property_get_current_item_index(Queue self) => self.CurrentItemIndex ?? self.Count;

        public static void method_skip_to(Queue q, object o)
        {
            // TransportTrack is tested before TransportItem. Any other type throws
            // InvalidOperationException naming the type received.
            if (o is TransportTrack) { q.PlayFromHere((TransportTrack)o); }
            else if (o is TransportItem) { q.PlayFromHere((TransportItem)o); }
            else throw new InvalidOperationException("expected BROKER.TransportTrack or BROKER.TransportItem in skip_to, instead got: " + o.GetType());
        }

        public static void method_play_now(Queue q, object o)
        {
            if (o is TransportTrack) { q.Play((TransportTrack)o); }
            else if (o is TransportItem) { q.Play((TransportItem)o); }
            else throw new InvalidOperationException("expected BROKER.TransportTrack or BROKER.TransportItem in play_now, instead got: " + o.GetType());
        }

        public static void method_get_item_browser(Queue q, Action<string, QueueItemBrowser> cb)
        {
            // cb always gets the status string: with a browser over the query result on success,
            // and with null otherwise.
            q.ItemsQuery(new ResultCallback<Query<TransportItem>>(res =>
            {
                if (res.IsSuccess)
                {
                    cb(res.Status, new QueueItemBrowser(RootBase.Instance, q, res.Value));
                }
                else
                {
                    cb(res.Status, null);
                }
            }));
        }

        public static void method_move_item(Queue q, QueueItemBrowser browser, int idx, int newidx, Action<string> cb)
        {
            // A single-item move with movedtoend false.
            method_move_items(q, browser, idx, 1, newidx, false, cb);
        }

        public static void method_move_items(Queue q, QueueItemBrowser browser, int idx, int count, int newidx, bool movedtoend, Action<string> cb)
        {
            List<TransportItem> items = new();
            int i = idx;
            // Collects count consecutive browser entries starting at idx, in browser order.
            while (count-- != 0) { items.Add(browser[i++].Data); }

            Log.WriteWarning("moving {0} queue items from {1} to {2} (queue size is {3}, browser size is {4})", items.Count, idx, newidx, q.Count, browser.Count);
            // The branches are checked in order, so newidx 0 takes precedence over movedtoend.
            if (newidx == 0)
            {
                q.MoveItems(items, InsertionPoint.beginning, null, new ResultCallback(res => cb(res.Status)));
            }
            else if (movedtoend)
            {
                q.MoveItems(items, InsertionPoint.end, null, new ResultCallback(res => cb(res.Status)));
            }
            else if (newidx >= (q.Count - 1))
            {
                // Example: with 10 queued items, a newidx of 9 or more places the items after
                // browser[9], the last item.
                q.MoveItems(items, InsertionPoint.afteritemid, browser[q.Count-1].Data, new ResultCallback(res => cb(res.Status)));
            }
            else if (newidx < idx)
            {
                // Moving up: for example, idx 5 to newidx 2 inserts before browser[2].
                q.MoveItems(items, InsertionPoint.beforeitemid, browser[newidx].Data, new ResultCallback(res => cb(res.Status)));
            }
            else if (newidx >= (idx + 1))
            {
                // Moving down: the anchor is one past the target. For example, idx 2 to newidx 5
                // inserts before browser[6]. Item 2's slot closes, browser[6] shifts to index 5,
                // and the moved item lands at 5.
                q.MoveItems(items, InsertionPoint.beforeitemid, browser[newidx + 1].Data, new ResultCallback(res => cb(res.Status)));
            }
            else
            {
                Log.WriteWarning("unknown condition moving queue items from {0} to {1}", newidx, idx);
                // Reached only when newidx equals idx, for example 3 to 3, which anchors after
                // browser[2].
                q.MoveItems(items, InsertionPoint.afteritemid, browser[newidx - 1].Data, new ResultCallback(res => cb(res.Status)));
            }
        }
    }
}
