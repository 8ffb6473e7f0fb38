/*
 * Wraps one track for browsing. The track can come from a browse-service item, a library track or
 * both, with an optional metadata track as a fallback. The two shorter constructors pass nulls on
 * to the full constructor. That constructor merges media sources from both inputs into one list
 * without duplicates and picks the library track over the metadata track as the wrapped item. It
 * then calls a caller-supplied callback to produce the sort key, which is stored next to the sort
 * environment and the sources.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Eldelin.Broker.Extensions;
using System.Linq;
using Eldelin.Broker.Music;
using System.CodeDom.Compiler;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// A track browser item is an object which can be displayed by BrowseService.
    /// It can have an associated library track (or metadata track)
    /// object, but if not, it is assumed to come pre-built from a service proxy
    /// (because the metadata objects are not compatible with BrowseService.) 
    /// </summary>
	public class TrackBrowserItem : BrowserItemBase<TrackBrowserItem, TrackLite>, Eldelin.Broker.Api.TrackBrowserItem
    {
        /// <summary>
        /// Holds the media sources, built once in the constructor from a set, so each source
        /// appears only once.
        /// </summary>
        private readonly DataList<MediaSource> _sources;
        internal LibraryTrack LibraryTrack;
        internal Zalsabex.ServiceProxies.BrowseService.TrackBrowserItem BrowseItem;
        internal TrackLite _tracklite;
        private readonly string _sortkey;
        private readonly SortEnv _sortEnv;

        public TrackBrowserItem(
            Zalsabex.ServiceProxies.BrowseService.TrackBrowserItem browseitem,
            Func<TrackBrowserItem, string> cb_sortkey, SortEnv sortEnv)
            : this(browseitem, null, null, cb_sortkey, sortEnv)
        {

        }

        public TrackBrowserItem(
            LibraryTrack librarytrack,
            Func<TrackBrowserItem, string> cb_sortkey, SortEnv sortEnv)
            : this(null, librarytrack, null, cb_sortkey, sortEnv)
        {

        }

        public TrackBrowserItem(
            Zalsabex.ServiceProxies.BrowseService.TrackBrowserItem browseitem,
            LibraryTrack librarytrack, TrackLite mdtrack,
            Func<TrackBrowserItem, string> cb_sortkey, SortEnv sortEnv)
        {
            LibraryTrack = librarytrack;
            BrowseItem = browseitem;
            _sortEnv = sortEnv;
            // At least one of the two inputs is required. The metadata track alone is not enough,
            // because the sort key functions read either BrowseItem or LibraryTrack.
            if (librarytrack == null && browseitem == null)
                throw new InvalidOperationException("must have library track or browse item");

            // A set, so a source named both in the browse item's strings and as the library
            // track's ContentSource is listed only once.
            var sources = new HashSet<MediaSource>();

            if (browseitem != null)
            {
                foreach (var sourceString in browseitem.sources)
                {
                    var source = LibraryUtils.StringToMediaSource(sourceString);
                    sources.Add(source);
                }
            }

            if (librarytrack != null)
            {
                sources.Add(librarytrack.ContentSource);
                // The library track takes precedence. The metadata track is used only when no
                // library track was given.
                _item = _tracklite = LibraryTrack;
            }
            else if (mdtrack != null)
            {
                _item = _tracklite = mdtrack;
            }

            _sources = sources.ToDataList();

            // Must come last, because the callback receives this. For example,
            // TrackOrderingFactory's key functions read BrowseItem, LibraryTrack and SortEnv,
            // which are all assigned above.
            _sortkey = cb_sortkey(this);
        }

        protected override Sooid ItemId { get { return new Sooid(BrowseItem.trackId); } }
        protected override TrackLite LibraryItem { get { return LibraryTrack; } }
        public string SortKey { get { return _sortkey; } }
        public SortEnv SortEnv { get { return _sortEnv; } }
        public DataList<MediaSource> Sources { get { return _sources; } }
        public TrackLite Track { get { return Value; } }
    }
}
