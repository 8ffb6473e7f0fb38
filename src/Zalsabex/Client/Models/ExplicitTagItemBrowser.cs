/*
 * Browses the items attached to one explicit tag. Each query goes through the tag, using criteria
 * from the current focus, and returns a not-logged-in status while the broker isn't ready. The
 * constructor hooks broker readiness and subscribes to the tag's Deleted event; the handler sets a
 * flag and raises a change notification, and Discard removes the subscription. Each _TransformList
 * call recounts the item kinds from which fields of each item are non-null, and returns the list
 * itself unchanged.
 */
using System.Collections.Generic;

using Zalsabex.Broker.Api;
using Zalsabex;
using Base;

namespace Zalsabex.Client.Models
{
    public class ExplicitTagItemBrowser : Browser<TagItem, TagItemFocus>
    {
        private bool _deleted;
        private ExplicitTag _t;
        private int _album_count;
        private int _track_count;
        private int _performer_count;
        private int _composer_count;
        private int _work_count;
        private int _playlist_count;
        private int _genre_count;
        private int _tag_count;

        public ExplicitTagItemBrowser(RootBase root, ExplicitTag t)
            : base(root)
        {
            _t = t;
            HookBrokerReady();

            t.Deleted += ev_tag_deleted;
        }

        void ev_tag_deleted(Tag a)
        {
            _deleted = true;
            OnChanged();
        }

        public override void
        Discard()
        {
            base.Discard();
            // The tag's event keeps a reference to this browser through the handler, so without
            // this the discarded browser would still get deletion callbacks.
            _t.Deleted -= ev_tag_deleted;
        }

        public TagItemQueryCriteria
        ToQueryCriteria()
        {
            return Focus.ToQueryCriteria();
        }

        protected override QueryMethodDelegate QueryMethod {
            get { return (cb) => {
                // Readiness is checked on every query rather than once, so a later login lets the
                // next query reach the tag.
                if (!_root.BrokerReady) {
                    cb(Status.NotLoggedIn);
                } else {
                    _t.GetItems(ToQueryCriteria(), cb);
                }
            }; }
        }

        protected override TagItemFocus
        CreateDefaultFocusRequest()
        {
            return new TagItemFocus();
        }

        public bool Deleted { get { return _deleted; } }

        public override void SelectRange(BrowserBase.ElementBase e1, BrowserBase.ElementBase e2, bool val) {}

        protected override IReadOnlyList<Element>
        _TransformList(IReadOnlyList<Element> elems, out bool changed)
        {
            // The list is never altered, so changed stays false; counts are zeroed so they
            // describe only this list, not a running total.
            changed = false;
            _album_count = 0;
            _track_count = 0;
            _performer_count = 0;
            _composer_count = 0;
            _work_count = 0;
            _playlist_count = 0;
            _genre_count = 0;
            _tag_count = 0;
            foreach (Element elem in elems) {
                // An item with both Album and Track set adds one to each count, so the counts can
                // sum to more than the list length.
                if (elem.Data.Album!=null) { _album_count++; }
                if (elem.Data.Track!=null) { _track_count++; }
                if (elem.Data.Performer!=null) { _performer_count++; }
                if (elem.Data.Composer!=null) { _composer_count++; }
                if (elem.Data.Work!=null) { _work_count++; }
                if (elem.Data.Playlist!=null) { _playlist_count++; }
                if (elem.Data.Genre!=null) { _genre_count++; }
                if (elem.Data.Tag!=null) { _tag_count++; }
            }
            return elems;
        }

        /// <summary>
        /// These hold the values from the latest _TransformList call and read zero before it first
        /// runs.
        /// </summary>
        public int AlbumCount { get { return _album_count; } }
        public int TrackCount { get { return _track_count; } }
        public int PerformerCount { get { return _performer_count; } }
        public int ComposerCount { get { return _composer_count; } }
        public int WorkCount { get { return _work_count; } }
        public int PlaylistCount { get { return _playlist_count; } }
        public int GenreCount { get { return _genre_count; } }
        public int TagCount { get { return _tag_count; } }

    }
}
