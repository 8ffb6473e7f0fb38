/*
 * Represents a tag entry that points at another library tag, so that one tag can include the
 * contents of another. Refresh finds the target by id and moves the association between the owning
 * tag and the target. Queries about images, playable tracks and acceptance of works, tracks,
 * albums, performers and composers are forwarded to the target tag. The visited list passed
 * through the Accepts methods stops endless recursion between tags that include each other.
 * Realize returns one RealizedLibraryTagTagItem per profile, which exposes this entry through the
 * API TagItem interface with only Tag set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using MusicDb;
using Base;

namespace Zalsabex.Broker.Music
{
    internal class LibraryTagTagItem : LibraryTagItem<LibraryTagTagItem>
    {
        public LibraryTagTagItem(LibraryMutationEnv env, LibraryTag tag, TagItem item) : base(env, tag, item)
        {
            // Only the id is stored; _librarytag stays null until Refresh finds the tag.
            _tagid = item.ItemId.Value;            
        }

        public override TagItemKey Key
        {
            get
            {
                return new TagItemKey() { Type = Type, ItemId = _tagid };
            }
        }

        public override bool MatchesImp(TagItem item)
        {
            return item.ItemId == _tagid;
        }

        public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
        {
            if (_librarytag != null)
                _librarytag.Disassociate(env, tag);
            _librarytag = null;
        }

        public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
        {
            // The target is looked up on each refresh, so a tag that appears, disappears or is
            // replaced is noticed; an unchanged result leaves everything as it is.
            LibraryTag librarytag = env.Library.GetTag(_tagid);
            if (librarytag != _librarytag)
            {
                WriteBarrier(false);

                // Disassociating the old target before associating the new one keeps the owning
                // tag registered with at most one target.
                if (_librarytag != null)
                    _librarytag.Disassociate(env, tag);

                _librarytag = librarytag;

                if (_librarytag != null)
                    _librarytag.Associate(env, tag);
            }
        }

        public override bool IsAvailable
        {
            get
            {
                return _librarytag != null && !_librarytag.IsDeleted;
            }
        }

        public LibraryTag LibraryTag => _librarytag;

        public override void AccumulateImages(Library library, Zalsabex.Broker.Api.Profile profile, HashSet<Zalsabex.Broker.Api.Image> images, HashSet<LibraryTag> visited)
        {
            if (!IsAvailable)
                return;

            // The visited set is passed on as given; unlike the Accepts methods, this entry does
            // not add the target to it itself.
            _librarytag.AccumulateImages(library, profile, images, visited);
        }

        public override bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            if (_librarytag == null)
                return false;

            // Only null is checked, so a deleted target that is still held can still match; the
            // cast reads SortKey through the TagLite view of the tag.
            return LibraryUtils.MatchKeyTextFilter(keytextfilter, ((Zalsabex.Broker.Api.TagLite)_librarytag).SortKey);            
        }

        public override void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<Zalsabex.Broker.Api.TrackLite> tracks, HashSet<LibraryTag> visited)
        {
            if (!IsAvailable)
                return;

            _librarytag.AccumulateSwimTracks(library, ps, tracks, visited);            
        }

        public override RealizedLibraryTagItem Realize(Library library, Zalsabex.Broker.Api.Profile profile)
        {
            // Realized items are cached per profile, compared with ==; a new one is made and added
            // only when none is found.
            foreach (var realized in _realized)
                if (realized._profile == profile)
                    return realized;

            // The target and its details are captured now and held read-only, so a later Refresh
            // does not change this realized item; with no target resolved, both are null and its
            // Tag is null.
            RealizedLibraryTagTagItem item = new RealizedLibraryTagTagItem(this, _librarytag, _librarytag?.GetDetails(library, profile), profile);

            _realized.Add(item);
            return item;
        }

        public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
        {
            // Visited entries are never removed, so during one query each tag is searched at most
            // once. Example: A includes B and B includes A. Asking A adds B and asks B, B adds A
            // and asks A, and A finds B already visited and returns false.
            if (_librarytag == null || visited.Contains(_librarytag))
                return false;

            visited.Add(_librarytag);
            return _librarytag.AcceptsWork(visited, work);
        }

        public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
        {
            if (_librarytag == null || visited.Contains(_librarytag))
                return false;

            visited.Add(_librarytag);
            return _librarytag.AcceptsTrack(visited, track);
        }

        public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
        {
            if (_librarytag == null || visited.Contains(_librarytag))
                return false;

            visited.Add(_librarytag);
            return _librarytag.AcceptsAlbum(visited, album);
        }

        public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            if (_librarytag == null || visited.Contains(_librarytag))
                return false;

            visited.Add(_librarytag);
            return _librarytag.AcceptsPerformer(visited, performer);
        }

        public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            if (_librarytag == null || visited.Contains(_librarytag))
                return false;

            visited.Add(_librarytag);
            return _librarytag.AcceptsComposer(visited, performer);
        }

        public override IEnumerable<Zalsabex.Broker.Api.TagItem> GetRealized()
        {
            // Yields each realized item still held in the list; Realize adds at most one per
            // profile.
            foreach (RealizedLibraryTagTagItem realized in _realized)
                yield return realized;
        }

        private Sooid _tagid;
        private LibraryTag _librarytag;

        readonly WeakList<RealizedLibraryTagTagItem> _realized = new WeakList<RealizedLibraryTagTagItem>();
    }

    /// <summary>
    /// API-facing view of a LibraryTagTagItem for one profile. Availability, type, ordinal, owner
    /// and timestamp are read live from the entry, while the target tag and its details are fixed
    /// when Realize creates it.
    /// </summary>
    public class RealizedLibraryTagTagItem : RealizedLibraryTagItem, Zalsabex.Broker.Api.TagItem
    {
        readonly LibraryTagTagItem _item;        
        readonly Zalsabex.Broker.Api.Tag _tag;
        internal readonly Zalsabex.Broker.Api.Profile _profile;
        readonly LibraryTag _librarytag;

        public LibraryTag LibraryTag => _librarytag;

        internal RealizedLibraryTagTagItem(LibraryTagTagItem item, LibraryTag librarytag, Zalsabex.Broker.Api.Tag tag, Zalsabex.Broker.Api.Profile profile)
        {
            _item = item;
            _tag = tag;
            _profile = profile;
            _librarytag = librarytag;
        }

        public bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            return _item.MatchesTextFilter(keytextfilter, env);
        }

        public bool IsAvailable => _item.IsAvailable;        
        public MusicDb.TagItemType Type => _item.Type;        
        public long Ordinal => _item.Ordinal;        
        public LibraryTag Owner => _item.Owner;        
        public DateTime AddedTimestamp => _item.AddedTimestamp;        
        /// <summary>
        /// A tag entry refers to no album, track, performer, composer, work, playlist or genre, so
        /// these all return null and only Tag carries a value.
        /// </summary>
        public Zalsabex.Broker.Api.AlbumLite Album => null;                
        public Zalsabex.Broker.Api.TrackLite Track => null;        
        public Zalsabex.Broker.Api.PerformerLite Performer => null;        
        public Zalsabex.Broker.Api.PerformerLite Composer => null;        
        public Zalsabex.Broker.Api.WorkLite Work => null;        
        public Zalsabex.Broker.Api.Playlist Playlist => null;        
        public Zalsabex.Broker.Api.BrowserGenre Genre => null;
        public Zalsabex.Broker.Api.Tag Tag => _tag;
    }
}
