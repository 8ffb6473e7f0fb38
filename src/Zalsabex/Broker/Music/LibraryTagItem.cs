/*
 * Models the entries of a library tag, where each item points at an album, track or other library
 * object through stored ids and resolves that target against the current library. The generic base
 * keeps the data read from a MusicDb.TagItem (type, added timestamp, user flag) plus an ordinal
 * taken at construction, and gives null, false or no-op defaults that subclasses override. Refresh
 * looks the target up again and moves this tag's association from the old object to the new one,
 * and Destroy undoes it. The Accepts methods say whether the target covers a given work, track,
 * album, performer or composer, and Matches compares the stored ids with a database item.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Base=DalriVik;

using TimestampUtil = Eldelin.Broker.TimestampUtil;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    using Image = Zalsabex.Broker.Api.Image;
    /// <summary>
    /// T is the concrete subclass itself, so Copy can return that type; the same object also serves
    /// as its own realized form unless Realize is overridden.
    /// </summary>
    internal abstract class LibraryTagItem<T>: SharedObject<T,MediaThread>,LibraryTagItem,RealizedLibraryTagItem,TagItem where T: LibraryTagItem<T>
    {
        internal readonly LibraryTag _owner;
        /// <summary>
        /// Taken from the counter at construction and used by the orderings in TagItemsFocusQuery
        /// to break ties, so among otherwise equal items the earlier-created one sorts first.
        /// </summary>
        internal readonly long _ord;
        DateTime _timestamp;
        MusicDb.TagItemType _type;
        bool _isusertagitem;
        readonly SortEnv _sortEnv;

        /// <summary>
        /// As a static in a generic class there is one counter per concrete T, so an album item and
        /// a track item can get the same ordinal; ordinals are unique only within one subclass.
        /// </summary>
        static long __ordgen;

        protected LibraryTagItem(LibraryMutationEnv env,LibraryTag owner,MusicDb.TagItem item)
        {
            _owner=owner;
            // A missing database timestamp becomes the default value before conversion instead of
            // failing.
            _timestamp=TimestampUtil.ToUtcDateTime(item.Timestamp.GetValueOrDefault());
            _type=item.Type;
            // Pre-increment, so the first item created for each subclass gets ordinal 1.
            _ord=++__ordgen;
            // A missing flag counts as not a user tag item.
            _isusertagitem=item.IsUserTagItem.GetValueOrDefault(false);
        }

        public LibraryTag Owner
        {
            get{return _owner;}
        }
        public long Ordinal
        {
            get{return _ord;}
        }
        public SortEnv SortEnv
        {
            get{return _sortEnv;}
        }
        public MusicDb.TagItemType Type
        {
            get{return _type;}
        }
        public DateTime AddedTimestamp
        {
            get{return Read(self=>self._timestamp);}
        }
        public bool IsUserTagItem
        {
            get{return _isusertagitem;}
        }

        public abstract void Refresh(LibraryMutationEnv env,LibraryTag tag);
        public virtual void Destroy(LibraryMutationEnv env,LibraryTag tag)
        {
        }

        /// <summary>
        /// Each subclass here overrides only the getter for its own kind of target, and the rest
        /// stay null; TagItemTypeOrdering picks the getter to read from the item's Type.
        /// </summary>
        public virtual Tag Tag
        {
            get{return null;}
        }
        public virtual Api.Playlist Playlist
        {
            get{return null;}
        }
        public virtual WorkLite Work
        {
            get{return null;}
        }
        public virtual TrackLite Track
        {
            get{return null;}
        }
        public virtual AlbumLite Album
        {
            get{return null;}
        }
        public virtual PerformerLite Performer
        {
            get{return null;}
        }
        public virtual PerformerLite Composer
        {
            get{return null;}
        }
        public virtual BrowserGenre Genre
        {
            get{return null;}
        }

        public bool LastIsAvailable { get; set; }

        public virtual void OnDead(LibraryMutationEnv env)
        {
        }

        public virtual void OnAlive(LibraryMutationEnv env)
        {
        }

        public virtual void AccumulateImages(Library library,Profile profile,HashSet<Image> images,HashSet<LibraryTag> visited)
        {
        }

        public virtual void AccumulateSwimTracks(Library library,TagAccumulateSwimParameters ps,HashSet<TrackLite> tracks,HashSet<LibraryTag> visited)
        {
        }

        public abstract bool IsAvailable { get; }

        public abstract bool MatchesImp(MusicDb.TagItem item);

        /// <summary>
        /// Type is checked first so MatchesImp only compares ids between items of the same kind;
        /// for example, an album item with id 5 does not match a track item with id 5.
        /// </summary>
        public bool Matches(MusicDb.TagItem item)
        {
            return item.Type==_type && MatchesImp(item);
        }

        public abstract TagItemKey Key { get; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference fields such as the owner and the
        /// resolved target are shared with the original.
        /// </summary>
        protected override T Copy()
        {
            return (T)MemberwiseClone();
        }

        public virtual bool AcceptsWork(List<LibraryTag> visited,LibraryWork work)
        {
            return false;
        }

        public virtual bool AcceptsTrack(List<LibraryTag> visited,LibraryTrack track)
        {
            return false;
        }

        public virtual bool AcceptsAlbum(List<LibraryTag> visited,LibraryAlbum album)
        {
            return false;
        }

        public virtual bool AcceptsPerformer(List<LibraryTag> visited,LibraryPerformer performer)
        {
            return false;
        }

        public virtual bool AcceptsComposer(List<LibraryTag> visited,LibraryPerformer performer)
        {
            return false;
        }

        /// <summary>
        /// By default an item counts as already realized and returns itself, just as GetRealized
        /// yields only this item.
        /// </summary>
        public virtual RealizedLibraryTagItem Realize(Library library, Profile profile)
        {
            return this;
        }

        public virtual IEnumerable<TagItem> GetRealized()
        {
            yield return this;
        }

        public abstract bool MatchesTextFilter(Regex keytextfilter,SortEnv env);
    }

    internal class LibraryTagAlbumItem: LibraryTagItem<LibraryTagAlbumItem>
    {
        /// <summary>
        /// _albumid is the stored database id; _album is the resolved album, null until Refresh
        /// finds it and again after Destroy.
        /// </summary>
        long _albumid;
        LibraryAlbum _album;

        public LibraryTagAlbumItem(LibraryMutationEnv env,LibraryTag tag,MusicDb.TagItem item): base(env,tag,item)
        {
            // Value throws when the database item has no TinyItemId, so an album item cannot be
            // built without one.
            _albumid=item.TinyItemId.Value;
        }
        
        public override TagItemKey Key
        {
            // Only the type and tiny id are set, and the other key fields stay null.
            get{return new TagItemKey{Type=Type,TinyItemId=_albumid};}
        }

        public override bool MatchesImp(MusicDb.TagItem item)
        {
            // Also reads Value, so comparing against an item without a tiny id throws instead of
            // returning false.
            return item.TinyItemId.Value==_albumid;
        }

        /// <summary>
        /// Releases the association made by Refresh and clears the reference, so a second call does
        /// nothing.
        /// </summary>
        public override void Destroy(LibraryMutationEnv env,LibraryTag tag)
        {
            if(_album!=null)
            {
                _album.Disassociate(env,tag);
            }
            _album=null;
        }

        public override void Refresh(LibraryMutationEnv env,LibraryTag tag)
        {
            // Resolves the album again on every refresh; the result may be another object or null.
            var oalb=env.Library.GetAlbumById(_albumid,false,false);
            // When the same album object comes back nothing changes, so repeated refreshes do not
            // associate twice.
            if(oalb!=_album)
            {
                WriteBarrier();
                // The old album is disassociated before the new one is associated, so this item
                // keeps the tag attached to at most one album.
                if(_album!=null)
                {
                    _album.Disassociate(env,tag);
                }
                _album=oalb;
                if(_album!=null)
                {
                    _album.Associate(env,tag);
                }
            }
        }

        public override void AccumulateImages(Library library,Profile profile,HashSet<Image> images,HashSet<LibraryTag> visited)
        {
            if(_album.MainImage!=null)
            {
                images.Add((Image)_album.MainImage);
            }
        }

        public override void AccumulateSwimTracks(Library library,TagAccumulateSwimParameters ps,HashSet<TrackLite> tracks,HashSet<LibraryTag> visited)
        {
            if(!IsAvailable)
            {
                return;
            }
            // Playable tracks of the album for the profile come from RadioUtils with the banned
            // flag passed through; the dupes flag is not passed here, while the track item does
            // pass it.
            foreach(var tr in RadioUtils.GetPlaybackTracks(ps.ProfileId,new[]{_album},ps.AllowBanned))
            {
                tracks.Add((TrackLite)tr);
            }
        }

        public override bool IsAvailable
        {
            // Available only when an album is resolved and it still reports references.
            get{return _album!=null && _album.HasReferences;}
        }

        public override AlbumLite Album
        {
            get{return Read(self=>self._album);}
        }

        public override bool AcceptsWork(List<LibraryTag> visited,LibraryWork work)
        {
            // A work counts when any track on the album has a performance of that work.
            foreach(var tr in _album.Tracks)
            {
                if(tr.Performance!=null && tr.Performance.Work==work)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool AcceptsTrack(List<LibraryTag> visited,LibraryTrack track)
        {
            return track.Album==_album;
        }

        public override bool AcceptsAlbum(List<LibraryTag> visited,LibraryAlbum album)
        {
            return _album==album;
        }

        public override bool AcceptsPerformer(List<LibraryTag> visited,LibraryPerformer performer)
        {
            // A performer counts when listed among the album's main performers, or when holding a
            // MainPerformer credit on the album or on any of its tracks; other credit types are
            // ignored.
            if(_album.MainPerformers.Contains(performer))
            {
                return true;
            }
            foreach(var c in _album.Credits)
            {
                if(c.Performer==performer)
                {
                    switch(c.Type)
                    {
                    case CreditType.MainPerformer:
                        return true;
                    }
                }
            }
            foreach(var tr in _album.Tracks)
            {
                foreach(var c in tr.Credits)
                {
                    if(c.Performer==performer)
                    {
                        switch(c.Type)
                        {
                        case CreditType.MainPerformer:
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override bool AcceptsComposer(List<LibraryTag> visited,LibraryPerformer performer)
        {
            // A composer counts when credited as Composer on the album or any track, or when
            // listed among the composers of a work that a track performs.
            foreach(var c in _album.Credits)
            {
                if(c.Type==CreditType.Composer && c.Performer==performer)
                {
                    return true;
                }
            }
            foreach(var tr in _album.Tracks)
            {
                foreach(var c in tr.Credits)
                {
                    if(c.Type==CreditType.Composer && c.Performer==performer)
                    {
                        return true;
                    }
                }
                if(tr.Performance!=null)
                {
                    foreach(var c in tr.Performance.Work.Composers)
                    {
                        if(c==performer)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override string ToString()
        {
            return "LibraryTagAlbumItem[" + _album + "]";
        }

        public override bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            // An unresolved album never matches a text filter.
            if(_album==null)
            {
                return false;
            }
            return LibraryUtils.MatchKeyTextFilter(keytextfilter, _album, env);
        }
    }

    internal class LibraryTagTrackItem: LibraryTagItem<LibraryTagTrackItem>
    {
        /// <summary>
        /// A track is named either by a tiny item id or by a storage backend plus a file key, and
        /// any of these may be null.
        /// </summary>
        long? _trackid;
        long? _tinyfilekey;
        Guid? _storagebackendid;
        LibraryTrack _track;

        public LibraryTagTrackItem(LibraryMutationEnv env,LibraryTag tag,MusicDb.TagItem item): base(env,tag,item)
        {
            _trackid=item.TinyItemId;
            _tinyfilekey=item.TinyFileKey;
            _storagebackendid=item.StorageBackendId;
        }
        
        public override TagItemKey Key
        {
            get{return new TagItemKey{Type=Type,TinyItemId=_trackid,FileKey=_tinyfilekey,StorageBackendId=_storagebackendid};}
        }

        public override bool MatchesImp(MusicDb.TagItem item)
        {
            // The item id wins: when it is set the file key is ignored, and with neither an id nor
            // a full file key nothing matches.
            if(_trackid.HasValue)
            {
                return item.TinyItemId==_trackid;
            }
            else if(_storagebackendid.HasValue && _tinyfilekey.HasValue)
            {
                // Both parts must be equal; the same file key under another backend does not
                // match.
                return item.StorageBackendId==_storagebackendid && item.TinyFileKey==_tinyfilekey;
            }
            else
            {
                return false;
            }
        }

        public override void Destroy(LibraryMutationEnv env,LibraryTag tag)
        {
            if(_track!=null)
            {
                _track.Disassociate(env,tag);
            }
            _track=null;
        }

        public override void Refresh(LibraryMutationEnv env,LibraryTag tag)
        {
            LibraryTrack otrk=null;
            
            if(_trackid.HasValue)
            {
                otrk=env.Library.GetTrackById(_trackid.Value,false,false);
            }

            // Runs after the id lookup, so when both an id and a full file key are stored, the
            // file-key result replaces the id result, even when it is null.
            if(_tinyfilekey.HasValue && _storagebackendid.HasValue)
            {
                otrk=env.Library.Index.GetTrackByFileKey(_storagebackendid.Value,_tinyfilekey.Value);
            }

            // Same swap as the album item: only when the resolved object changed is the old track
            // disassociated and the new one associated.
            if(otrk!=_track)
            {
                WriteBarrier();

                if(_track!=null)
                {
                    _track.Disassociate(env,tag);
                }
                _track=otrk;
                if(_track!=null)
                {
                    _track.Associate(env,tag);
                }
            }
        }

        public override void AccumulateImages(Library library,Profile profile,HashSet<Image> images,HashSet<LibraryTag> visited)
        {
            // The image collected is the main image of the track's album.
            if(_track.Album.MainImage!=null)
            {
                images.Add((Image)_track.Album.MainImage);
            }
        }

        public override void AccumulateSwimTracks(Library library,TagAccumulateSwimParameters ps,HashSet<TrackLite> tracks,HashSet<LibraryTag> visited)
        {
            if(!IsAvailable)
            {
                return;
            }
            // The per-track check receives both the dupes and the banned flags.
            if(RadioUtils.CanPlayTrack(_track,ps.ProfileId,ps.AllowDupes,ps.AllowBanned))
            {
                tracks.Add((TrackLite)_track);
            }
        }

        public override bool IsAvailable
        {
            get{return _track!=null && _track.HasReferences;}
        }

        public override TrackLite Track
        {
            get{return Read(self=>self._track);}
        }

        public override bool MatchesTextFilter(Regex keytextfilter,SortEnv env)
        {
            if(_track==null)
            {
                return false;
            }
            return LibraryUtils.MatchKeyTextFilter(keytextfilter,_track,env,false);
        }

        public override bool AcceptsWork(List<LibraryTag> visited,LibraryWork work)
        {
            // A work counts only when the track has a performance of that work.
            return _track.Performance!=null && work==_track.Performance.Work;
        }

        public override bool AcceptsTrack(List<LibraryTag> visited,LibraryTrack track)
        {
            return _track==track;
        }

        public override bool AcceptsAlbum(List<LibraryTag> visited,LibraryAlbum album)
        {
            return album==_track.Album;
        }

        public override bool AcceptsPerformer(List<LibraryTag> visited,LibraryPerformer performer)
        {
            // Only MainPerformer credits on this track count; album-level credits are not checked.
            foreach(var c in _track.Credits)
            {
                if(c.Performer==performer)
                {
                    switch(c.Type)
                    {
                    case CreditType.MainPerformer:
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool AcceptsComposer(List<LibraryTag> visited,LibraryPerformer performer)
        {
            // Composer credits on the track are checked first, then the composers of the work the
            // track performs.
            foreach(var c in _track.Credits)
            {
                if(c.Type==CreditType.Composer && c.Performer==performer)
                {
                    return true;
                }
            }
            if(_track.Performance!=null)
            {
                foreach(var c in _track.Performance.Work.Composers)
                {
                    if(c==performer)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override string ToString()
        {
            return "LibraryTagTrackItem[" + _track + "]";
        }
    }
}
