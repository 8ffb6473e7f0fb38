/*
 * Translates music-library ids into playable track lists and playback details for the broker's
 * playback layer, and raises zone alerts when media turns out to be corrupt or too slow. Each
 * lookup method posts its work through SharedState<MediaThread>.Post, reads the library there, and
 * sends the result back through the client context that Post supplies, so callbacks never run
 * inside the library read. GetPlaybackInfo either hands service media to the state's playback
 * manager or resolves a local path and URL from a storage backend. CreatePerformance falls back to
 * streaming sources when the library has no matching performance, trying them one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Media;
using Base;
using MusicDb;
using Zalsabex.Broker;
using Eldelin.Broker;
using Status = Base.Status;
using Utils = Zalsabex.Broker.Api.Utils;
using FileFormat = MusicDb.FileFormat;

namespace Zalsabex.Broker.Transport.Music
{
    /// <summary>
    /// Music-specific playback manager built on the broker's base class; every method reads
    /// library, storage and service state through the State it is given at construction.
    /// </summary>
    public class PlaybackManager : Zalsabex.Broker.PlaybackManager
    {
        /// <summary>
        /// Shared broker state that supplies the library, storage backends, alert sink, streaming
        /// services and the playback manager used for service media.
        /// </summary>
        private readonly State _state;

        /// <summary>
        /// Internal, so only code in this assembly can create one; the state is stored without a
        /// null check.
        /// </summary>
        internal PlaybackManager(State state)
        {
            _state = state;
        }

        /// <summary>
        /// A new array is built on each access, so callers can change their copy without affecting
        /// later reads.
        /// </summary>
        public override byte[] TrackSooidTypes => 
            new byte[] { 50, 47, 49, 192, 123, 97, 195, 121, 62, 191, 122, 94, 99, 193, 116, 124, 174, 100, 194, 117, 126, 175, 102 };

        /// <summary>
        /// Records the track as corrupt by its playback media id before raising the alert on the
        /// zone, and returns false so the caller carries on.
        /// </summary>
        public override bool NotifyCorruptMedia(Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            _state.Music.MarkTrackCorrupt(info.PlaybackMediaId);
            _state.Alert(new Alert(AlertType.Error, AppEnvironment.AppTitle, "music_corrupt_error", null, zone.ZoneId));
            return false;   // not fatal
        }

        /// <summary>
        /// Only raises an error alert on the zone; the track is not marked in the library, unlike
        /// the corrupt-media case.
        /// </summary>
        public override void NotifyMediaTooSlow(Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            _state.Alert(new Alert(AlertType.Error, AppEnvironment.AppTitle, "music_media_slow", null, zone.ZoneId));
        }

        /// <summary>
        /// Reads the track on the media thread, snapshots every field it needs, then continues on
        /// the client context to build the AudioPlaybackInfo; an unknown mediaid yields NotFound.
        /// </summary>
        public override void GetPlaybackInfo(Sooid zoneid, IPlayable media, long mediaid, ResultCallback<AudioPlaybackInfo> cb_result)
        {
            SharedState<MediaThread>.Post(clientcx =>
            {
                LibraryTrack track = _state.Music.Library.GetTrackById(mediaid);
                if (track == null)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }
                // capture everything in a closure in case the track is instantly
                // deleted from the DB.
                long contenttrackid = track.TrackId;
                Guid locationid = track.StorageBackendId;
                long tinyfilekey = track.FileKey;
                // The stored file key is a compact long, and it is expanded to a Sooid once here
                // so the local branch can use it for both the path lookup and the URL.
                Sooid filekey = TinySooid.Get(tinyfilekey);
                int basems = 0;
                int lengthms = track.LengthMs;
                // Missing noise boundaries become -1, because the AudioPlaybackInfo fields take
                // plain ints rather than nullable values.
                int noisestartms = track.NoiseStartMs ?? -1;
                int noiseendms = track.NoiseEndMs ?? -1;
                double? track_peak = track.TrackPeak;
                double? track_gain = track.TrackGain;
                double? album_peak = track.AlbumPeak;
                double? album_gain = track.AlbumGain;
                bool isdts = track.IsDts ?? false;
                FileFormat? fileformat = track.FileFormat;
                // The signature is copied to a byte array only when present; otherwise
                // FileSignature stays null.
                byte[] filesignature = track.Signature.HasValue ? track.Signature.Value.ToByteArray() : null;
                int? bitrate = track.BitRate;
                int? mqa_sample_rate = track.MQASampleRate;
                Sooid? contentsooid = TinySooid.Get(track.ServiceTrackId);
                Sooid? metadatasooid = TinySooid.Get(track.EditionId);
                Sooid librarysooid = TinySooid.Get(track.TrackId);

                // Wraps a callback so that a successful result gets this library track's
                // LibrarySooid stamped on it before delivery, which tells the receiver which
                // library entry the service media came from.
                Func<ResultCallback<AudioPlaybackInfo>, ResultCallback<AudioPlaybackInfo>> _FixLibraryId = cb => l_res =>
                {
                    if(l_res.IsSuccess)
                    {
                        l_res.Value.LibrarySooid = librarysooid;
                        cb_result(l_res);
                    }
                    else
                        cb(l_res);
                };

                clientcx.Post(() =>
                {
                    // Service-backed tracks keep no local file, so the lookup is delegated to the
                    // state's playback manager using the file key as the media id.
                    if (Utils.IsServiceMedia(tinyfilekey))
                    {

                        _state.PlaybackManager.GetPlaybackInfo(zoneid, media, tinyfilekey, _FixLibraryId(cb_result));
                    }
                    else
                    {
                        // A track whose storage backend is no longer registered reports NotFound
                        // instead of producing a path.
                        var backend = _state.Storage.GetStorageBackendById(locationid);
                        if (backend == null)
                        {
                            cb_result(Status.NotFound);
                            return;
                        }
                        // The info object is built only after the backend supplies the local path,
                        // so cb_result fires from inside the backend's callback.
                        backend.GetLocalPath(filekey, (string path) =>
                        {
                            // The URL takes the form "/file/{backend id}/{encoded file
                            // key}{extension}". The library format is mapped to the API enum by
                            // matching its name; when the track has no format or the name has no
                            // API counterpart, null is passed for the extension.
                            string url = String.Format("/file/{0}/{1}{2}", track.StorageBackendId.ToString(), Sooid.Encode(filekey), BrokerUtils.FakeFileExtension(fileformat is FileFormat f && Enum.TryParse(f.ToString(), out Zalsabex.Broker.Api.FileFormat api_format) ? api_format : null));

                            cb_result(new AudioPlaybackInfo(contenttrackid, locationid, path, metadatasooid, contentsooid, librarysooid)
                            {
                                StorageBackend = backend,
                                FileKey = filekey,
                                BaseMs = basems,
                                LengthMs = lengthms,
                                NoiseStartMs = noisestartms,
                                NoiseEndMs = noiseendms,
                                AlbumGainDb = album_gain,
                                AlbumPeakDb = album_peak,
                                TrackGainDb = track_gain,
                                TrackPeakDb = track_peak,
                                IsDts = isdts,
                                RemoteUrl = url,
                                FileSignature = filesignature,
                                BitRate = bitrate,
                                MQASampleRate = mqa_sample_rate
                            });
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Lists the tracks of every work credited to a performer, either every performance or only
        /// each work's best one, and hidden tracks are left out unless includehidden is set.
        /// </summary>
        public override void CreateComposer(Sooid profileid, long mediaid, bool includehidden, bool includeallperformances, ResultCallback<IList<TrackMedia>> cb_result)
        {
            SharedState<MediaThread>.Post(clientcx =>
            {
                LibraryPerformer performer = _state.Music.Library.GetPerformerById(mediaid, false);
                if (performer != null)
                {
                    // A performer that exists but has no works reports NotFound, the same as an
                    // unknown id.
                    if (performer.Works.Count > 0)
                    {
                        IEnumerable<LibraryTrack> tracks = includeallperformances
                                                                ? performer.Works.SelectMany(x => x.Performances.SelectMany(p => p.Tracks.Where(t => includehidden || !t.IsTrackHidden)))
                                                                : performer.Works.SelectMany(x => x.BestPerformance.Tracks.Where(t => includehidden || !t.IsTrackHidden));

                        TrackMedia[] ret = tracks.Select(x => new TrackMedia(x)).ToArray();
                        clientcx.Post(() => cb_result(ret));
                        return;
                    }
                }
                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// Lists the tracks of one work, using either all of its performances or only its best
        /// performance; a work with no performances reports NotFound.
        /// </summary>
        public override void CreateWork(Sooid profileid, long mediaid, bool includehidden, bool includeallperformances, ResultCallback<IList<TrackMedia>> cb_result)
        {
            SharedState<MediaThread>.Post(clientcx =>
            {
                LibraryWork work = _state.Music.Library.GetWorkById(mediaid, false);
                if (work != null)
                {
                    if (work.Performances.Count > 0)
                    {
                        IEnumerable<LibraryTrack> tracks = includeallperformances
                                                                ? work.Performances.SelectMany(p => p.Tracks.Where(t => includehidden || !t.IsTrackHidden))
                                                                : work.BestPerformance.Tracks.Where(t => includehidden || !t.IsTrackHidden);

                        TrackMedia[] ret = tracks.Select(x => new TrackMedia(x)).ToArray();
                        clientcx.Post(() => cb_result(ret));
                        return;
                    }
                }
                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// Looks for the performance in the local library first and, if that yields no visible
        /// tracks, asks the logged-in streaming sources in turn.
        /// </summary>
        public override void CreatePerformance(Sooid profileid, MediaSource? source_hint, long mediaid, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            SharedState<MediaThread>.Post(clientcx =>
            {
                LibraryPerformance performance = _state.Music.Library.GetPerformanceById(mediaid, false);
                if(performance != null)
                {
                    var tracks = performance.Tracks.Where(x => includehidden || !x.IsTrackHidden).ToList();
                    // Only tracks on the same album as the first visible track are kept, so a
                    // performance spread across several albums plays from one. On an empty list
                    // the predicate never runs.
                    tracks = tracks.Where(x => x.Album == tracks[0].Album).ToList();
                    TrackMedia[] ret = tracks.Select(x => new TrackMedia(x)).ToArray();
                    if(ret.Length > 0)
                    {
                        clientcx.Post(() => cb_result(ret));
                        return;
                    }
                }
                var sources = LibraryUtils.GetLoggedInMediaSources(_state.Music.Library);
                var cbusers = new List<MediaSource>();

                // A hint that matches a logged-in source limits the search to that source alone;
                // otherwise every logged-in source is tried, in the order the library returns
                // them.
                if (source_hint != null && sources.Contains(source_hint.Value))
                {
                    cbusers.Add(source_hint.Value);
                }
                else
                {
                    foreach (var s in sources)
                    {
                        cbusers.Add(s);
                    }
                }
                Invoke(cbusers.Select((s) => TrackGetterForMedia(s)).ToList());

                // On success, narrows the result to the first track's album and sorts it, then
                // posts it; on failure, the error status is passed on as a TrackMedia result.
                void HandleResult(Result<IList<TrackLite>> result)
                {
                    if (result.IsSuccess)
                    {
                        var tracks = result.Value.ToList();
                        if (tracks.Count > 0)
                        {
                            // Sorts by disc, then track: disc 1 track 12 gives 10012 and disc 2
                            // track 3 gives 20003, so all of disc 1 comes first. This holds while
                            // track numbers stay below 10000.
                            tracks = tracks.Where(x => x.Album == tracks[0].Album).OrderBy(x => x.MediaNumber * 10000 + x.TrackNumber).ToList();
                        }
                        TrackMedia[] ret = tracks.Select(x => new TrackMedia(x)).ToArray();
                        clientcx.Post(() => cb_result(ret));
                        return;
                    }
                    clientcx.Post(() => cb_result(new Result<IList<TrackMedia>>(result)));
                }
                // Calls the getters one at a time and stops at the first success. Once the list
                // runs out, the result is NotFound, not the last source's error.
                void Invoke(IEnumerable<PerformanceTracksGetter> getters)
                {
                    if (!getters.Any())
                    {
                        HandleResult(Status.NotFound);
                        return;
                    }
                    getters.First()(mediaid, result =>
                     {
                         if (result.IsSuccess)
                         {
                             HandleResult(result);
                             return;
                         }
                         // A failed source is skipped and the rest are tried in order.
                         Invoke(getters.Skip(1));
                     });
                }
            });

            // Maps a source to its performance-track lookup; any source other than Tidal or Qobuz
            // throws InvalidOperationException while the getter list is being built.
            PerformanceTracksGetter TrackGetterForMedia(MediaSource source)
            {
                switch (source)
                {
                    case MediaSource.Tidal:
                        return _state.Tidal.GetPerformanceTrackLites;
                    case MediaSource.Qobuz:
                        return _state.Qobuz.GetPerformanceTrackLites;
                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Returns an album's tracks in album order. Tracks banned for this profile are always
        /// removed, only the profile's favourites are kept when favoritesonly is set, and hidden
        /// tracks are kept only with includehidden.
        /// </summary>
        public override void CreateAlbum(Sooid profileid, long mediaid, bool favoritesonly, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            SharedState<MediaThread>.Post(clientcx =>
            {
                LibraryAlbum performer = _state.Music.Library.GetAlbumById(mediaid, false);
                if (performer != null)
                {
                    IEnumerable<LibraryTrack> tracks = performer.TracksInOrder
                                                            .Where(x => !x.GetIsBanned(profileid.ToProfileGuid()))
                                                            .Where(x => !favoritesonly || x.GetIsFavorite(profileid.ToProfileGuid()))
                                                            .Where(x => includehidden || !x.IsTrackHidden);

                    TrackMedia[] ret = tracks.Select(x => new TrackMedia(x)).ToArray();
                    clientcx.Post(() => cb_result(ret));
                    return;
                }
                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// Returns a performer's tracks in order. Without includehidden, a track is dropped if
        /// either the track itself or its album is hidden.
        /// </summary>
        public override void CreatePerformer(Sooid profileid, long mediaid, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            SharedState<MediaThread>.Post(clientcx =>
            {
                LibraryPerformer performer = _state.Music.Library.GetPerformerById(mediaid, false, false);
                if (performer != null)
                {
                    IEnumerable<LibraryTrack> tracks = performer.TracksInOrder
                                                            .Where(x => includehidden || (!x.Album.IsHidden && !x.IsHidden));

                    TrackMedia[] ret = tracks.Select(x => new TrackMedia(x)).ToArray();
                    clientcx.Post(() => cb_result(ret));
                    return;
                }
                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// Wraps a single library track, carrying the optional playlist item id so the media stays
        /// tied to its playlist entry.
        /// </summary>
        public override void CreateTrack(Sooid profileid, long mediaid, long? playlistitemid, ResultCallback<IList<TrackMedia>> cb_result)
        {
            SharedState<MediaThread>.Post(clientcx =>
            {
                LibraryTrack track = _state.Music.Library.GetTrackById(mediaid);
                if (track != null)
                {
                    clientcx.Post(() => cb_result(new TrackMedia[] { new TrackMedia(track, playlistitemid) }));
                    return;
                }
                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// Rebuilds a TrackMedia from serialized data synchronously, on the calling thread, rather
        /// than through the media thread.
        /// </summary>
        public override TrackMedia DeserializeTrack(TrackMediaData media)
        {
            // Only ids whose type byte is 50 are looked up in the library; any other type throws
            // InvalidOperationException, and an id not found there throws MediaNotFoundException.
            if (TinySooid.GetType(media.TrackId) == 50)
            {
                var track = _state.Music.Library.GetTrackLite(media.TrackId);
                if (track == null)
                    throw new MediaNotFoundException();
                return new TrackMedia(track, media.PlaylistItemId);
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Shape shared by the streaming services' performance lookups, which lets
        /// CreatePerformance treat them as an ordered list of interchangeable sources.
        /// </summary>
        private delegate void PerformanceTracksGetter(long performanceid, ResultCallback<IList<TrackLite>> cb_result);
    }
}
