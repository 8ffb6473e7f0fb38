/*
 * Holds one performer's list of track items on the media thread and loads their data a page at a
 * time. The constructor copies the tracks into a shared list. Load runs on the owning thread,
 * fetches the page through BrowserHelpers using library lookups and cached metadata, then posts
 * the result back to the caller's context. Discard makes later loads report Canceled, and
 * OnChanged raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Concurrency;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    public class PerformerTracksGroup : SharedObject<PerformerTracksGroup, MediaThread>, Zalsabex.Broker.Api.PerformerTracksGroup
    {
        readonly Library _library;
        readonly bool _iscompleteperformance;

        bool _isdead;

        public DataList<Api.TrackBrowserItem> Items { get { return _items; } }
        /// <summary>
        /// Drops every item already backed by a library track and returns true when nothing is
        /// left, so a caller can remove the whole group; for example a group of three items that
        /// are all local ends empty and yields true.
        /// </summary>
        internal bool ExcludeInLibrary()
        {
            _items.RemoveAll(x => ((TrackBrowserItem)x).LibraryTrack != null);
            return _items.Count == 0;
        }
        readonly SharedList<Api.TrackBrowserItem> _items = new SharedList<Api.TrackBrowserItem>();

        internal PerformerTracksGroup(Library library, IList<TrackBrowserItem> tracks, bool iscompleteperformance = false)
        {
            _library = library;
            _items.Replace(tracks.ToDataList());
            _iscompleteperformance = iscompleteperformance;
        }

        public void Load(int offset, int count, ResultCallback cb_result)
        {
            Post(async clientcx =>
            {
                // Checked when the posted work runs, not when Load is called, so a Discard made in
                // between still yields Canceled.
                if (_isdead)
                {
                    clientcx.Post(() => cb_result(Status.Canceled));
                    return;
                }

                // The cutoff handed to the cached metadata lookup is four hours before now.
                var max_age = DateTime.UtcNow - TimeSpan.FromHours(4);
                var result = await BrowserHelpers.Load(offset, count, _items.Select(x => (TrackBrowserItem)x).ToList(), ids => _library.LoadBrowserTracks(ids), id => _library.State.Metadata.GetCachedTrackLite(id, max_age));
                clientcx.Post(() => cb_result(result));
            });
        }

        public bool IsCompletePerformance { get { return _iscompleteperformance; } }

        public void Discard()
        {
            _isdead = true;
        }

        public void OnChanged()
        {
            WriteBarrier(false);
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Api.PerformerTracksGroup> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        static Event<Action<Api.PerformerTracksGroup>> ChangedEvent = new Event<Action<Api.PerformerTracksGroup>>();
    }
}
