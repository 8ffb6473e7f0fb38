/*
 * Represents one entry of a library tag that refers to a playlist by id, and answers the tag's
 * questions about images, playable tracks and which works, tracks, albums, performers and
 * composers it accepts by scanning that playlist's items. The constructor records only the id.
 * Refresh looks up the live playlist, attaches it and keeps its association with the owning tag in
 * step, and Destroy detaches it. Every query first checks IsAvailable, so an entry whose playlist
 * is missing or deleted contributes nothing and accepts nothing.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using MusicDb;

namespace Zalsabex.Broker.Music
{
    internal class LibraryTagPlaylistItem : LibraryTagItem<LibraryTagPlaylistItem>
    {
        public LibraryTagPlaylistItem(LibraryMutationEnv env, LibraryTag tag, TagItem item) : base(env,tag,item)
        {
            // Only the id is stored here; _playlist stays null until Refresh resolves it, so
            // IsAvailable is false until then.
            _playlistid = item.ItemId.Value;            
        }

        public override TagItemKey Key
        {
            get
            {
                // The key is built from the stored id rather than the resolved playlist, so it
                // does not change when the playlist is missing or replaced.
                return new TagItemKey() { Type = Type, ItemId = _playlistid };
            }
        }

        public override bool MatchesImp(TagItem item)
        {
            // Matching is by id alone, so an incoming TagItem with the same id counts as this
            // entry even before the playlist has been resolved.
            return item.ItemId == _playlistid;
        }

        public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
        {
            // When Refresh never found a playlist there is nothing to disassociate, and the
            // reference is cleared either way.
            if(_playlist != null)
                _playlist.Disassociate(env, tag);
            _playlist = null;
        }

        public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
        {
            // The playlist is looked up again on every refresh, so one that was created, removed
            // or replaced since the last call is picked up here.
            Playlist playlist = env.Library.PlaylistManager.GetPlaylistById(_playlistid);
            // When the same object comes back nothing changes, so repeated refreshes do not
            // associate the playlist twice.
            if (playlist != _playlist)
            {
                // WriteBarrier runs before any field is changed, ahead of the swap below.
                WriteBarrier(false);

                // The old playlist is disassociated before the new one is associated, so the tag
                // is linked to at most one of them; if the lookup returned null it ends up linked
                // to none.
                if (_playlist != null)
                    _playlist.Disassociate(env, tag);

                _playlist = playlist;

                if (_playlist != null)
                    _playlist.Associate(env, tag);
            }
        }

        public override void AccumulateImages(Library library, Zalsabex.Broker.Api.Profile profile, HashSet<Zalsabex.Broker.Api.Image> images, HashSet<LibraryTag> visited)
        {
            // Adds nothing when the playlist was never found or has been deleted.
            if (!IsAvailable)
                return;

            // Items without a track or without an album image are skipped, and the HashSet drops
            // an image already added. The visited set is not used because this entry leads to no
            // other tag.
            foreach (PlaylistItem item in _playlist.Items)
                if (item.Track != null && item.Track.Album.Image != null)
                    images.Add(item.Track.Album.Image);
        }


        public override void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<Zalsabex.Broker.Api.TrackLite> tracks, HashSet<LibraryTag> visited)
        {
            if (!IsAvailable)
                return; 

            foreach (PlaylistItem item in _playlist.Items)
            {
                Zalsabex.Broker.Api.TrackLite track = item.Track;

                // Whether a track counts depends on the profile and on the dupes and banned flags
                // in ps, checked per item.
                bool canplay = RadioUtils.CanPlayTrack(library, track, ps.ProfileId, ps.AllowDupes, ps.AllowBanned);
                
                if (canplay)
                    tracks.Add(track);
            }
        }        

        public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
        {
            if (!IsAvailable)
                return false;
            // The scan returns true at the first track whose performance belongs to the given
            // work, and false for an empty playlist.
            foreach (PlaylistItem item in _playlist.Items)
            {
                Zalsabex.Broker.Api.TrackLite track = item.Track;

                if (track != null && track.Performance != null && work == track.Performance.Work)
                    return true;
            }

            return false;
        }

        public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack mtrack)
        {
            if (!IsAvailable)
                return false;
            foreach (PlaylistItem item in _playlist.Items)
            {
                Zalsabex.Broker.Api.TrackLite track = item.Track;
                // The LibraryTrack is compared with each item's TrackLite by ==.
                if (track != null && mtrack == track)
                    return true;
            }

            return false;
        }

        public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
        {
            if (!IsAvailable)
                return false;
            foreach (PlaylistItem item in _playlist.Items)
            {
                Zalsabex.Broker.Api.TrackLite track = item.Track;
                if (track != null && album == track.Album)
                    return true;
            }

            return false;
        }

        public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            if (!IsAvailable)
                return false;
            // Only credits of the listed performing types count here; a composer credit for the
            // same performer is handled by AcceptsComposer.
            foreach (PlaylistItem item in _playlist.Items)
                if (item.Track != null)
                    foreach(Zalsabex.Broker.Api.Credit credit in item.Track.Credits)
                        if (credit.Performer == performer)
                            if (credit.Type == Zalsabex.Broker.Api.CreditType.Performer ||
                                credit.Type == Zalsabex.Broker.Api.CreditType.Conductor ||
                                credit.Type == Zalsabex.Broker.Api.CreditType.Ensemble ||
                                credit.Type == Zalsabex.Broker.Api.CreditType.Performer)
                                return true;
            

            return false;
        }

        public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
        {
            if (!IsAvailable)
                return false;
            foreach (PlaylistItem item in _playlist.Items)
            {
                Zalsabex.Broker.Api.TrackLite track = item.Track;
                if (track != null)
                {
                    // A performer counts as composer either through a Composer credit on the track
                    // or as one of the composers of the performed work; either match returns true.
                    foreach (Zalsabex.Broker.Api.Credit credit in track.Credits) 
                        if (credit.Type == Zalsabex.Broker.Api.CreditType.Composer && credit.Performer == performer)
                            return true;

                    if (track.Performance != null)
                        foreach (Zalsabex.Broker.Api.PerformerLite composer in track.Performance.Work.Composers)
                            if (composer == performer)
                                return true;                    
                }
            }

            return false;
        }

        public override bool IsAvailable
        {
            get
            {
                // A playlist that was resolved and later marked deleted is treated the same as one
                // never found.
                return _playlist != null && !_playlist.IsDeleted;
            }
        }

        /// <summary>
        /// Gives the resolved library object directly: null before Refresh or after Destroy.
        /// Playlist below goes through Read instead.
        /// </summary>
        public Playlist LibraryPlaylist => _playlist;

        public override Zalsabex.Broker.Api.Playlist Playlist
        {
            get
            {
                return Read(self => self._playlist);
            }
        }

        public override bool MatchesTextFilter(Regex keytextfilter, SortEnv env)
        {
            // Only null is checked, so a deleted playlist that is still held can still match the
            // text filter by its SortKey.
            if (_playlist == null)
                return false;

            return LibraryUtils.MatchKeyTextFilter(keytextfilter, _playlist.SortKey);            
        }

        public override string ToString()
        {
            return String.Format("LibraryTagPlaylistItem[{0}]", _playlist);
        }

        /// <summary>
        /// Set once in the constructor; _playlist is the only field that Refresh and Destroy
        /// replace.
        /// </summary>
        private Sooid _playlistid;
        private Playlist _playlist;
    }
}
