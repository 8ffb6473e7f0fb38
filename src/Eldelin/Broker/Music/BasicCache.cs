/*
 * Keeps one live album, performer or track object per id, backed by BasicDb. Each lookup first
 * tries a weak-reference map that all three kinds share. On a miss, or when the target has been
 * collected, it decodes the stored load record and caches the new object. The GetOrCreate variants
 * write metadata through BasicDb before building or refreshing an object. State's
 * media-availability events and EndMutation calls are passed on to the tracks still alive in the
 * map, and Dispose unhooks the event and releases the store.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music {
    using AlbumLite = Zalsabex.Broker.Api.AlbumLite;
    using TrackLite = Zalsabex.Broker.Api.TrackLite;
    using PerformerLite = Zalsabex.Broker.Api.PerformerLite;
    using Library = Zalsabex.Broker.Music.Library;

    public class BasicCache
        : IDisposable
    {
        private readonly State _state;
        private readonly Library _library;
        private readonly BasicDb _basicdb;

        /// <summary>
        /// One map serves albums, performers and tracks, keyed by their long id. Weak references
        /// let unused objects be collected; after that Target is null and the next lookup rebuilds
        /// the object from the database. Entries whose target is gone stay in the map until that id
        /// is stored again.
        /// </summary>
        private readonly Dictionary<long, WeakReference> _basic_cache = new Dictionary<long, WeakReference>();

        public BasicCache(State state, Library library, Database brokerdb)
        {
            _state = state;
            _library = library;

            // BasicDb retains brokerdb itself and releases it in its own Dispose, which Dispose
            // below calls.
            _basicdb = new BasicDb(brokerdb);

            // The handler is removed in Dispose; until then the delegate held by State keeps this
            // cache reachable.
            _state.IsMediaAvailableChanged += ev_ismediaavailable_changed;
        }

        public void Dispose()
        {
            _state.IsMediaAvailableChanged -= ev_ismediaavailable_changed;

            _basicdb.Dispose();
        }

        /// <summary>
        /// Only entries that are live BasicTrack objects get the notification; albums, performers
        /// and collected targets are skipped.
        /// </summary>
        private void ev_ismediaavailable_changed(State state)
        {
            foreach (var w in _basic_cache.Values) {
                var track = w.Target as BasicTrack;
                if (track != null) {
                    track.NotifyMediaAvailableChanged(state);
                }
            }
        }

        /// <summary>
        /// Passes the end of a mutation, with the library, to every live cached track; albums and
        /// performers are not touched.
        /// </summary>
        public void EndMutation()
        {
            foreach (var w in _basic_cache.Values) {
                var track = w.Target as BasicTrack;
                if (track != null) {
                    track.EndMutation(_library);
                }
            }
        }

        public BasicAlbum GetBasicAlbum(Sooid albumsooid)
        {
            return GetBasicAlbum(albumsooid.Get());
        }

        /// <summary>
        /// Returns the cached album if its weak target is still a live BasicAlbum. Otherwise it
        /// reads the load record from BasicDb, caches and returns a new album, or returns null when
        /// the store has no record. If the entry for this id holds a track or performer, the cast
        /// gives null and the entry is replaced by the loaded album.
        /// </summary>
        public BasicAlbum GetBasicAlbum(long albumid)
        {
            WeakReference w;

            var album = default(BasicAlbum);

            if (_basic_cache.TryGetValue(albumid, out w)) {
                album = w.Target as BasicAlbum;
            }

            if (album != null) return album;

            LoadBasicAlbum load;
            if (_basicdb.TryGetValue(albumid, out load)) {
                // The assignment inside the constructor call sets the return value and stores it
                // weakly in one step.
                _basic_cache[albumid] = new WeakReference(album = new BasicAlbum(_library.Env, load));
            }

            return album;
        }

        /// <summary>
        /// Finds or stores the album for metadata.AlbumId. An existing object is returned unchanged
        /// unless forceupdate is true. In that case the metadata is written and the same instance
        /// is reloaded in place, so callers already holding it see the new values. On a miss the
        /// metadata is written first, and the new album is cached under the id taken from the load
        /// record.
        /// </summary>
        public BasicAlbum GetOrCreateBasicAlbum(Eldelin.Msg.Metadata.BasicAlbumMetadata metadata, bool forceupdate = false)
        {
            var cache_album = GetBasicAlbum(metadata.AlbumId);
            if (cache_album != null) {
                if (forceupdate) {
                    var load = _basicdb.Put(metadata);
                    cache_album.Load(_library.Env, load);
                }
            } else {
                var load = _basicdb.Put(metadata);
                cache_album = new BasicAlbum(_library.Env, load);
                _basic_cache[load.AlbumId] = new WeakReference(cache_album);
            }
            return cache_album;
        }

        /// <summary>
        /// Builds an album stamped with this broker's id; it is neither cached nor written to the
        /// store.
        /// </summary>
        public BasicAlbum CreateBasicAlbum(BasicAlbumMetadata metadata)
        {
            return new BasicAlbum(_library.Env, _state.BrokerId, metadata);
        }

        public BasicPerformer GetBasicPerformer(Sooid performersooid)
        {
            return GetBasicPerformer(performersooid.Get());
        }

        /// <summary>
        /// Same lookup order as GetBasicAlbum: a live weak target first, then the stored load
        /// record, else null.
        /// </summary>
        public BasicPerformer GetBasicPerformer(long performerid)
        {
            WeakReference w;

            var performer = default(BasicPerformer);

            if (_basic_cache.TryGetValue(performerid, out w)) {
                performer = w.Target as BasicPerformer;
            }

            if (performer != null) return performer;

            LoadBasicPerformer load;
            if (_basicdb.TryGetValue(performerid, out load)) {
                _basic_cache[performerid] = new WeakReference(performer = new BasicPerformer(_library.Env, load));
            }

            return performer;
        }

        /// <summary>
        /// Works like GetOrCreateBasicAlbum for performers. With forceupdate, the store is
        /// rewritten and the existing instance is reloaded; on a miss, a new performer is written
        /// and cached.
        /// </summary>
        public BasicPerformer GetOrCreateBasicPerformer(Eldelin.Msg.Metadata.BasicPerformerMetadata metadata, bool forceupdate = false)
        {
            var cache_performer = GetBasicPerformer(metadata.PerformerId);
            if (cache_performer != null) {
                if (forceupdate) {
                    var load = _basicdb.Put(metadata);
                    cache_performer.Load(_library.Env, load);
                }
            } else {
                var load = _basicdb.Put(metadata);
                cache_performer = new BasicPerformer(_library.Env, load);
                _basic_cache[load.PerformerId] = new WeakReference(cache_performer);
            }
            return cache_performer;
        }

        public BasicPerformer CreateBasicPerformer(BasicPerformerMetadata metadata)
        {
            return new BasicPerformer(_library.Env, _state.BrokerId, metadata);
        }

        public BasicTrack GetBasicTrack(Sooid tracksooid)
        {
            return GetBasicTrack(tracksooid.Get());
        }

        /// <summary>
        /// Same lookup order as the album and performer getters, here keyed by track id.
        /// </summary>
        public BasicTrack GetBasicTrack(long trackid)
        {
            WeakReference w;

            var track = default(BasicTrack);

            if (_basic_cache.TryGetValue(trackid, out w)) {
                track = w.Target as BasicTrack;
            }

            if (track != null) return track;

            LoadBasicTrack load;
            if (_basicdb.TryGetValue(trackid, out load)) {
                _basic_cache[trackid] = new WeakReference(track = new BasicTrack(_library.Env, load));
            }

            return track;
        }

        /// <summary>
        /// Same find-or-store rules as the album and performer variants, keyed by metadata.TrackId.
        /// </summary>
        public BasicTrack GetOrCreateBasicTrack(Eldelin.Msg.Metadata.BasicTrackMetadata metadata, bool forceupdate = false)
        {
            var cache_track = GetBasicTrack(metadata.TrackId);
            if (cache_track != null) {
                if (forceupdate) {
                    var load = _basicdb.Put(metadata);
                    cache_track.Load(_library.Env, load);
                }
            } else {
                var load = _basicdb.Put(metadata);
                cache_track = new BasicTrack(_library.Env, load);
                _basic_cache[load.TrackId] = new WeakReference(cache_track);
            }
            return cache_track;
        }

        /// <summary>
        /// Like the other Create methods, but it also takes the media id; the result is not cached
        /// or stored.
        /// </summary>
        public BasicTrack CreateBasicTrack(long mediaid, BasicTrackMetadata metadata)
        {
            return new BasicTrack(_library.Env, _state.BrokerId, mediaid, metadata);
        }

        /// <summary>
        /// Stores the track's album, with that album's main performers, before the track record
        /// itself. A BasicTrack is skipped entirely, including its album.
        /// </summary>
        public void EnsurePersistent(TrackLite track)
        {
            if (track is BasicTrack) return;

            EnsurePersistent(track.Album);
            _basicdb.Put(track.ToBasicMetadata());
        }

        /// <summary>
        /// Stores each main performer before the album; a BasicAlbum is skipped along with its
        /// performers.
        /// </summary>
        public void EnsurePersistent(AlbumLite album)
        {
            if (album is BasicAlbum) return;

            foreach (var performer in album.MainPerformers) {
                EnsurePersistent(performer);
            }

            _basicdb.Put(album.ToBasicMetadata());
        }

        /// <summary>
        /// Nothing is written for a BasicPerformer.
        /// </summary>
        public void EnsurePersistent(PerformerLite performer)
        {
            if (performer is BasicPerformer) return;

            _basicdb.Put(performer.ToBasicMetadata());
        }
    }

}
