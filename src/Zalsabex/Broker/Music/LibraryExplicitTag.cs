/*
 * A hand-filled tag keeps a list of item objects built from stored tag rows plus optional user
 * rows, and hands most questions to those items. Loading rebuilds the list, keeps each item object
 * that still matches a row so that what it resolved survives a reload, and destroys the rest. The
 * alive, dead and compute passes walk the items in list order. Accumulation uses the visited set
 * to stop on cycles, and a tag accepts something when any one of its available items does.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;

    /// <summary>
    /// A tag the user fills by hand with albums, tracks, works, performers, composers, genres,
    /// playlists and other tags. It accepts what any of its available items accepts.
    /// </summary>
    public class LibraryExplicitTag : LibraryTag<LibraryExplicitTag>
    {
        /// <summary>
        /// A reload assigns a new list instead of changing this one, so a reference taken earlier
        /// from Items keeps showing the old items.
        /// </summary>
        List<LibraryTagItem> _items = new List<LibraryTagItem>();

        public LibraryExplicitTag(LibraryTagManager manager, LibraryMutationEnv env, MusicDb.Tag data, IEnumerable<MusicDb.TagItem> useritems = null)
            : base(manager, env, data, useritems)
        {
        }

        internal IReadOnlyList<LibraryTagItem> Items
        {
            get { return _items; }
        }

        public int ItemCount
        {
            get { return Read(self => self._items.Count(x => x.IsAvailable)); }
        }

        /// <summary>
        /// A tag made with IsShowWhenEmpty false stays hidden until it holds an available item.
        /// </summary>
        public override bool IsAvailable
        {
            // Any IsShowWhenEmpty value other than false keeps an undeleted tag available even
            // with no items. With false, a tag whose three items are all unavailable counts 0 and
            // stays hidden until one of them becomes available.
            get { return !IsDeleted && (IsShowWhenEmpty != false || ItemCount > 0); }
        }

        public bool IncludesTag(LibraryTag tag)
        {
            // Looks only at this tag's direct items, not at tags nested inside them, and counts an
            // item even when it is unavailable.
            return _items.OfType<LibraryTagTagItem>().Any(x => x.LibraryTag == tag);
        }

        /// <summary>
        /// The stored items, then the user items handed in beside them. An item that is already
        /// held is kept with what it resolved; one that is no longer stored lets go of its target.
        /// </summary>
        protected override void _LoadForType(LibraryMutationEnv env, MusicDb.Tag data, IEnumerable<MusicDb.TagItem> useritems = null)
        {
            var old = new List<LibraryTagItem>(_items);
            var items = new List<LibraryTagItem>();
            foreach (var tagitem in (data.Items ?? Enumerable.Empty<MusicDb.TagItem>()).Concat(useritems ?? Enumerable.Empty<MusicDb.TagItem>()))
            {
                // Stored rows come before user rows, so when both name the same target the first
                // row wins and only one item is kept.
                if (items.Any(x => x.Matches(tagitem)))
                    continue;

                var existing = old.FirstOrDefault(x => x.Matches(tagitem));
                if (existing != null)
                {
                    // Taken out of old so that it is not destroyed below and cannot be claimed by
                    // a second matching row.
                    old.Remove(existing);
                    items.Add(existing);
                    continue;
                }

                var item = _CreateItem(env, tagitem);
                // An unknown type yields null, so that row is dropped and the load goes on with
                // the remaining rows.
                if (item != null)
                    items.Add(item);
            }

            // Destruction waits until every row has had its chance to claim an old item; only
            // items no row matched are destroyed.
            foreach (var gone in old)
                gone.Destroy(env, this);

            _items = items;
        }

        LibraryTagItem _CreateItem(LibraryMutationEnv env, MusicDb.TagItem tagitem)
        {
            switch (tagitem.Type)
            {
            case MusicDb.TagItemType.Album:     return new LibraryTagAlbumItem(env, this, tagitem);
            case MusicDb.TagItemType.Track:     return new LibraryTagTrackItem(env, this, tagitem);
            case MusicDb.TagItemType.Work:      return new LibraryTagWorkItem(env, this, tagitem);
            case MusicDb.TagItemType.Performer: return new LibraryTagPerformerItem(env, this, tagitem);
            case MusicDb.TagItemType.Composer:  return new LibraryTagComposerItem(env, this, tagitem);
            case MusicDb.TagItemType.Genre:     return new LibraryTagGenreItem(env, this, tagitem);
            case MusicDb.TagItemType.Playlist:  return new LibraryTagPlaylistItem(env, this, tagitem);
            case MusicDb.TagItemType.Tag:       return new LibraryTagTagItem(env, this, tagitem);
            default:
                Log.WriteWarning("[library/tag] tag {0} holds an item of unknown type {1}; it is left out", TagId, tagitem.Type);
                return null;
            }
        }

        protected override void _OnAliveForType(LibraryMutationEnv env)
        {
            foreach (var item in _items)
            {
                item.OnAlive(env);
                item.Refresh(env, this);
            }
        }

        protected override void _OnDeadForType(LibraryMutationEnv env)
        {
            foreach (var item in _items)
            {
                item.OnDead(env);
                item.Destroy(env, this);
            }
        }

        protected override void _OnComputeForType(LibraryMutationEnv env)
        {
            if (!HasReferences)
                return;
            foreach (var item in _items)
                item.Refresh(env, this);
        }

        protected override LibraryTagDetails _GetDetailsForType(Library library, Profile profile)
        {
            return new LibraryExplicitTagDetails(library, profile, this);
        }

        public override void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<TrackLite> tracks, HashSet<LibraryTag> visited)
        {
            // Add returns false for a tag already seen, so with A containing B and B containing A
            // the walk stops at the second visit to A.
            if (!visited.Add(this))
                return;
            // Every item is asked here, unavailable ones included, unlike AccumulateImages below.
            foreach (var item in _items)
                item.AccumulateSwimTracks(library, ps, tracks, visited);
        }

        public override void AccumulateImages(Library library, Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag> visited)
        {
            if (!visited.Add(this))
                return;
            // The items read their resolved targets, so only available ones are asked.
            foreach (var item in _items.Where(x => x.IsAvailable))
                item.AccumulateImages(library, profile, images, visited);
        }

        public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
        {
            // visited is passed on unchanged; this method does not add the tag to it, and
            // unavailable items are never asked.
            return _items.Any(x => x.IsAvailable && x.AcceptsWork(visited, work));
        }

        public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
        {
            return _items.Any(x => x.IsAvailable && x.AcceptsTrack(visited, track));
        }

        public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
        {
            return _items.Any(x => x.IsAvailable && x.AcceptsAlbum(visited, album));
        }

        public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            return _items.Any(x => x.IsAvailable && x.AcceptsPerformer(visited, performer));
        }

        public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            return _items.Any(x => x.IsAvailable && x.AcceptsComposer(visited, performer));
        }
    }
}
