/*
 * Exposes a Swim tied to a Zone: its type, status and description, feedback on TransportItems,
 * queue actions, and explicit and library-only filters, each declared next to a Supports flag.
 * Changed passes the Swim itself, so a handler can reread any property.
 */
using Zalsabex.Broker.Remoting;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface Swim
    {
        string SwimType { get; }
        string SwimStatus { get; }
        bool IsEnabled { get; }
        bool IsRecomputing { get; }
        Zone Zone { get; }
        SwimDescription Description { get; }
        void Clear();
        void ThumbsUp(TransportItem item);
        void AddToQueue(IList<TransportItem> items, ResultCallback cb_result);
        void PickAnother(IList<TransportItem> items, ResultCallback cb_result);
        /// <summary>
        /// Unlike ThumbsUp, this takes the desired state explicitly, so false can also be passed.
        /// </summary>
        void SetThumbsUp (TransportItem item, bool value);

        void ThumbsDown(TransportItem item);
        bool SupportsFeedback { get; }
        void Feedback(TransportItem item, string feedback);
        void RemoveItems(IEnumerable<TransportItem> items);

        // Get log from Talent
        bool SupportsGetLog { get; }
        void GetLog(ResultCallback<string> cb_log);

        // Non-clean tracks filter
        bool SupportsExplicitFilter { get; }

        /// <summary>
        /// Paired with SupportsExplicitFilter above and SetExplicitFilter below, which reports its
        /// outcome through cb_result.
        /// </summary>
        bool ExplicitFilter { get; }

        void SetExplicitFilter(bool explicit_filter, ResultCallback cb_result);

        // whether talent is allowed to use non-library content
        bool SupportsLibraryOnly { get; }
       
        bool LibraryOnly { get; }

        void SetLibraryOnly(bool library_only, ResultCallback cb_result);

        // debugging
        string DebugId { get; }

        /// <summary>
        /// Upcoming items arrive as a Query of TransportItem, not as a fixed list.
        /// </summary>
        void UpcomingItemsQuery(ResultCallback<Query<TransportItem>> cb_result);

        event System.Action<Swim> Changed;
    }
}
