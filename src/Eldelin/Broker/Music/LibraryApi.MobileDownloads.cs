/*
 * Serves the mobile client's playback, sync and download requests on the library's media thread
 * and hands results back to the caller's context. Each public or internal entry point queues its
 * work with Post, reads library, playlist and storage state inside that work, and then either
 * calls clientcx.Post with a callback or completes a TaskCompletionSource. The transcode rule in
 * _NeedsTranscode drives both the playback link choice and the download size estimates, so
 * changing it changes what the client streams and what sizes it is shown. Disk reads of file
 * lengths run under Task.Run, after the storage paths have been resolved on the media thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Eldelin.Concurrency;
using Eldelin.Broker.Api;
using Eldelin.Broker.Mobile;
using Eldelin.ChangeManagement;
using Eldelin.Database.Orm;
using Eldelin.Import;
using Eldelin.Storage;
using Base;
using Base.Improved;
using Base.IO;
using Base.Utils;
using MusicDb;
using Pdb = Eldelin.Database.Queries;
using IDatabaseQuery = Eldelin.Database.Queries.IDatabaseQuery;
using Pdbnames = Eldelin.Database.Orm.DatabaseColumnInfo;
using Zalsabex.KeyGen;
using Zalsabex.ServiceProxies.DiscoverService;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies;
using Calculations = Eldelin.Broker.Music.LibraryCalculations;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi
        : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Eldelin.Broker.Api.Library
    {
        /// <summary>
        /// Fetches an editorial playlist from the discover service and maps its tracks to library
        /// TrackLites. It reports NotFound without any network call when discovery is unsupported
        /// or the recommendation context has no collections. On success the mapped list is
        /// returned. On failure the Result is built from the failed response.
        /// </summary>
        internal void GetZalsabexEditorialPlaylistTracks( Sooid playlistid, ResultCallback<IList<TrackLite>> cb_result )
        {
            Post( async (clientcx) =>
            {
                if ( !_library.State.Config.DiscoveryFeaturesSupported )
                {
                    clientcx.Post( () =>
                    {
                        cb_result( Status.NotFound );
                    } );
                    return;
                }

                // The same Collections list is passed to the service and then used again to map
                // the response, so an empty list ends the request here.
                if ( _library.State.Metadata.RecommendationContext.Collections.Count == 0 )
                {
                    clientcx.Post( () =>
                    {
                        cb_result( Status.NotFound );
                    } );
                    return;
                }

                var svc = new Zalsabex.ServiceProxies.DiscoverService.Proxy();
                // The playlist id goes out as a string, together with the current content
                // preferences, so the service can filter its answer.
                var response = await svc.Playlist(playlistid.ToString(), _library.State.Metadata.RecommendationContext.Collections, ContentPreferencesString);
                if ( response.IsSuccess )
                {
                    var tracks = _library.MapToLibrary( _library.State.Metadata.GetTrackLites( _library.State.Metadata.RecommendationContext, response.Value ) );
                    clientcx.Post( () =>
                    {
                        cb_result( new Result<IList<TrackLite>>( tracks ) );
                    } );
                }
                else
                {
                    clientcx.Post( () =>
                    {
                        // Passing the failed response hands its status on to the caller instead of
                        // a track list.
                        cb_result( new Result<IList<TrackLite>>( response ) );
                    } );
                }
            } );
        }

        /// <summary>
        /// Round-trips a sync request as JSON. The JSON is converted and deserialized into a
        /// MobileSyncRequest, run through MobileSyncManager.Sync, and the response is serialized
        /// back to JSON for cb_result. No status path exists here, so a request that fails to parse
        /// never reaches cb_result as a result.
        /// </summary>
        public void MobileSync( string requestjson, ResultCallback<string> cb_result )
        {
            Post( async (clientcx) => 
            {
                var request = MessagePackSerializerSafe.Deserialize<MobileSyncRequest>(MessagePackSerializerSafe.FromJson(requestjson));
                
                var response = await _library.MobileSyncManager.Sync( request );
                
                var responsejson = MessagePackSerializerSafe.ToJson(response);
                
                clientcx.Post( () =>
                {
                    cb_result( responsejson );
                } );
            } );
        }

        /// <summary>
        /// Has the same JSON-in, JSON-out shape as MobileSync, but deserializes a
        /// DownloadSmartRequest and calls MobileSyncManager.DownloadSmart.
        /// </summary>
        public void DownloadSmart( string requestjson, ResultCallback<string> cb_result )
        {
            Post( async (clientcx) => 
            {
                var request = MessagePackSerializerSafe.Deserialize<DownloadSmartRequest>(MessagePackSerializerSafe.FromJson(requestjson));
                
                var response = await _library.MobileSyncManager.DownloadSmart( request );
                
                var responsejson = MessagePackSerializerSafe.ToJson(response);
                
                clientcx.Post( () =>
                {
                    cb_result( responsejson );
                } );
            } );
        }

    #region Internal methods
        // Note: we should only access the media thread via an async task. But some methods want stuff to be
        // initialized synchronously (e.g. start downloading at app start), so to support that we still
        // allow the client thread to use LibraryApi methods (even if they block on the media thread).
        // Access to internal data structures should still always be on the media thread unless they implement
        // their own locking.
        internal Task<Result<TrackLite>> GetPlaybackTrackLiteForZalsabexMobile( long trackid )
        {
            // The task completes from inside the posted work, so a caller can await it from any
            // thread while the lookups run on the media thread.
            var tcs = new TaskCompletionSource<Result<TrackLite>>();
            Post( (clientcx) =>
            {
                // The lookups run in order: library track (CD tracks included), then track by
                // service id, then a cached TrackLite. The first non-null hit wins.
                var track = _library.GetTrackById(trackid, true, true) ?? // Search CD tracks too.
                            _library.GetTrackByServiceId(trackid, true) ??
                            _library.GetTrackLite(trackid); // e.g. browse radio tracks.
                if ( track is null )
                {
                    // If all three lookups miss, the async GetTrackLite fetch supplies the result,
                    // so the task completes only when that callback fires. This fallback is the
                    // one difference from GetLibraryOrCachedTrackLite.
                    GetTrackLite(trackid, (result) =>
                    {
                        tcs.SetResult(result);
                    });
                    return;
                }

                tcs.SetResult( track );
            } );
            return tcs.Task;
        }

        // Similar to GetPlaybackTrackLiteForZalsabexMobile except this returns NotFound instead of looking
        // the track up further when it is not immediately available.
        internal Task<Result<TrackLite>> GetLibraryOrCachedTrackLite(long trackid)
        {
            var tcs = new TaskCompletionSource<Result<TrackLite>>();
            Post((clientcx) =>
            {
                var track = _library.GetTrackById(trackid, true, true) ?? // Search CD tracks too.
                            _library.GetTrackByServiceId(trackid, true) ??
                            _library.GetTrackLite(trackid); // e.g. browse radio tracks.

                if (track is null)
                {
                    // A miss is returned as a NotFound Result rather than a faulted task, so
                    // callers must check the status.
                    tcs.SetResult(new Result<TrackLite>(Status.NotFound));
                    return;
                }

                tcs.SetResult(track);
            });
            return tcs.Task;
        }

        /// <summary>
        /// Public wrapper that logs every transcode decision with the track's format fields. The
        /// size estimators call _NeedsTranscode directly, so per-track estimates are not logged.
        /// </summary>
        internal bool NeedsTranscode( LibraryTrack track, Quality quality )
        {
            var result = _NeedsTranscode(track, quality);
            Log.WriteInfo($"needstranscode format={track.ApiFileFormat} srate={track.SampleRate} bps={track.BitsPerSample} br={track.LossyBitRate} islossles={LibraryUtils.IsLossless(track.ApiFileFormat)}, quality={quality} => {result}");
            return result;
        }

        /// <summary>
        /// Decides per quality whether the source must be converted. Original converts only when
        /// there are more than 2 channels. CD also converts lossless files above 48000 Hz, so a
        /// 96000 Hz stereo FLAC converts and a 44100 Hz one does not. LossyHigh converts any
        /// lossless file. Lossy converts lossless files and lossy ones above 135 kbps, so 192
        /// converts and 128 does not. Any other quality value returns false.
        /// </summary>
        bool _NeedsTranscode( LibraryTrack track, Quality quality )
        {
            if ( quality == Quality.Original ) return track.Channels > 2;
            if ( quality == Quality.CD )
            {
                return (track.Channels > 2 || (LibraryUtils.IsLossless(track.ApiFileFormat) && track.SampleRate > 48000));
            }

            if ( quality == Quality.LossyHigh ) return LibraryUtils.IsLossless(track.ApiFileFormat);
            // A missing lossy bitrate counts as 0 and so never triggers a conversion on its own.
            if ( quality == Quality.Lossy ) return LibraryUtils.IsLossless(track.ApiFileFormat) || (track.LossyBitRate.GetValueOrDefault() > 135);

            return false;
        }

        /// <summary>
        /// Returns a pair of JSON descriptions: the source file, and the download when a conversion
        /// applies. Tracks whose content source is not Local succeed with both parts null. When no
        /// transcode is needed, the second part is null.
        /// </summary>
        internal Task<Result<(JDictionary source, JDictionary target)>> GetDownloadQualityInfoForZalsabexMobile( TrackLite track, Quality quality )
        {
            var tcs = new TaskCompletionSource<Result<(JDictionary source, JDictionary target)>>();
            Post( (clientcx) =>
            {
                if (track.ContentSource != MediaSource.Local )
                {
                    tcs.SetResult(((JDictionary)null, (JDictionary)null));
                    return;
                }
                // The cast relies on Local tracks being LibraryTrack instances. Any other type
                // with a Local source would throw here, inside the posted work.
                var dl = (LibraryTrack)track;
                
                // Missing format values become "Unknown", and a missing IsDts becomes false. Other
                // nullable fields go into the dictionary as they are.
                JDictionary info = new()
                {
                    ["format"] = dl.FileFormat?.ToString() ?? "Unknown",
                    ["quality"] = dl.IsLossless ? "lossless" : "low",
                    ["bitrate"] = dl.LossyBitRate,
                    ["sample_rate"] = dl.SampleRate,
                    ["bits_per_sample"] = dl.BitsPerSample,
                    ["channels"] = dl.Channels,
                    ["mqa_original_sample_rate"] = dl.MQASampleRate,
                    ["is_dts"] = dl.IsDts ?? false,
                };
                
                JDictionary playerInfo = info;
                
                if ( ! NeedsTranscode( dl, quality ) )
                {
                    tcs.SetResult((playerInfo, (JDictionary)null));
                    return;
                }
                
                // The second dictionary adds "type" and "content_source" to the same field set as
                // the first.
                JDictionary downloadInfo = new()
                {
                    ["type"] = "source",
                    ["format"] = dl.FileFormat?.ToString() ?? "Unknown",
                    ["content_source"] = dl.ContentSource.ToString(),
                    ["quality"] = dl.IsLossless ? "lossless" : "low",
                    ["bitrate"] = dl.LossyBitRate,
                    ["sample_rate"] = dl.SampleRate,
                    ["bits_per_sample"] = dl.BitsPerSample,
                    ["channels"] = dl.Channels,
                    ["mqa_original_sample_rate"] = dl.MQASampleRate,
                    ["is_dts"] = dl.IsDts ?? false
                };
                
                JDictionary dlInfo = downloadInfo;
                
                tcs.SetResult((playerInfo, dlInfo));
            } );
            return tcs.Task;
        }

        /// <summary>
        /// Chooses how the mobile player should get a track and answers with one of two JSON
        /// shapes: "streaming" (service id and type) or "link" (a url). DownloadInfo builds the
        /// answer for local files. Null tracks, non-LibraryTrack tracks and CD tracks get NotFound.
        /// </summary>
        internal void GetTrackPlaybackInfoForZalsabexMobile(TrackLite track, Eldelin.Broker.Mobile.Quality quality, Eldelin.Broker.Mobile.TranscodeManager transcodeManager, ResultCallback<JDictionary> cb_result)
        {
            Post((clientcx) =>
            {
                var dl = track as LibraryTrack;
                
                if ( dl is null || dl.ContentSource == MediaSource.CD )
                {
                    clientcx.Post( () =>
                    {
                        cb_result(Status.NotFound);
                    } );
                    return;
                }
                
                // Tracks carrying any of the four service flags are handled here, ahead of the
                // content-source branches below. A Local service track with a usable file is
                // therefore still caught by this branch.
                if ( dl.IsTidal || dl.IsQobuz || dl.IsKKBOX || dl.IsRadioParadise )
                {
                    // Converted once so the local-file answer and both streaming answers use the
                    // same id.
                    var serviceid = TinySooid.Get(dl.ServiceId);
                    // If a tidal track has been converted to local audio, point at the local file.
                    if (dl.ContentSource == MediaSource.Local && dl.ServiceId > 0 && _state.Storage.GetStorageBackendById(dl.StorageBackendId) is not null )
                    {
                        var filepath = _state.Storage.GetStorageBackendById(dl.StorageBackendId)
                                            .GetLocalPathSync(TinySooid.Get(dl.FileKey));

                        clientcx.Post( () => {
                            // The nested conditional maps the service flags to a key service type,
                            // with Qobuz as the value when no other flag is set.
                            cb_result( DownloadInfo( quality, dl.IsTidal ? MusicKeyServiceType.Tidal : dl.IsKKBOX ? MusicKeyServiceType.KKBox : dl.IsRadioParadise ? MusicKeyServiceType.RadioParadise : MusicKeyServiceType.Qobuz, serviceid, dl.FilePath, dl.FileFormat, filepath ) );
                        } );
                        return;
                    }
                    
                    clientcx.Post( () => {
                        // Only Original quality for a non-DTS track streams unchanged. Every other
                        // case adds an audio_transcode entry that names the requested quality.
                        if ( quality == Quality.Original && !dl.IsDts.GetValueOrDefault(false) )
                        {
                            // The service id is sent as a double, like the size values in
                            // FinishGetDownloadInfo.
                            cb_result( new JDictionary { { "streaming", new JDictionary { { "id", (double)serviceid }, { "type", dl.IsTidal ? "tidal" : dl.IsKKBOX ? "kkbox" : dl.IsRadioParadise ? "radioparadise" : "qobuz" } } } } );
                            return;
                        }
                        cb_result(new JDictionary { { "streaming", new JDictionary { { "id", (double)serviceid }, { "audio_transcode", new JDictionary { { "quality", quality.ToString() } } }, { "type", dl.IsTidal ? "tidal" : dl.IsKKBOX ? "kkbox" : dl.IsRadioParadise ? "radioparadise" : "qobuz" } } } });
                    } );
                }
                else if ( dl.IsSpotify )
                {
                    // Link trackkey for spotify, which looks like: "spotify:track:id"
                    clientcx.Post( () => cb_result(new JDictionary { { "link", new JDictionary { { "url", dl.TrackKey } } } } ) );
                }
                else if (dl.ContentSource == MediaSource.DLNA )
                {
                    // Points the player at the transcode manager's local /upnp route. Only the
                    // storage and file keys identify the item.
                    var url = $"http://127.0.0.1:{transcodeManager.Port}/upnp/{dl.StorageKey}/{dl.FileKey}";
                    if (NeedsTranscode(dl, quality))
                    {
                        // The quality goes into the query only when NeedsTranscode says so, so a
                        // file that plays as-is gets a bare URL.
                        url += "?quality=" + quality;
                    }

                    clientcx.Post( () => cb_result(new JDictionary { { "link", new JDictionary { { "url", url } } } }) );
                }
                else if (dl.ContentSource == MediaSource.Local )
                {
                    // Tries FileKey first and falls back to PrimaryFileKey. A missing storage
                    // backend makes both attempts null, which ends in NotFound.
                    var filepath = _state.Storage.GetStorageBackendById(dl.StorageBackendId)
                                        ?.GetLocalPathSync(TinySooid.Get(dl.FileKey)) ??
                                   _state.Storage.GetStorageBackendById(dl.StorageBackendId)
                                        ?.GetLocalPathSync(TinySooid.Get(dl.PrimaryFileKey));
                    if ( filepath is null )
                    {
                        clientcx.Post( () => 
                            cb_result( Status.NotFound )
                        );
                        return;
                    }

                    var mimetype = TranscodeManager.GetStaticMimetypeFromFilename(filepath);
                    // Whether the /tc transcode link or a direct DownloadInfo is used depends only
                    // on the file's mimetype being lossless, not on the requested quality.
                    var usetranscodejob = TranscodeManager.IsLossless( mimetype );
                    // For M4A, MP4, MKV, WEBM and DSD files that carry none of the IsTidal,
                    // IsSpotify or IsKKBOX flags, the stream uses PrimaryFileKey. All other files
                    // use FileKey.
                    var streamkey = (dl.FileFormat == FileFormat.M4A && !(dl.IsTidal || dl.IsSpotify || dl.IsKKBOX)) || (dl.FileFormat == FileFormat.MP4 && !(dl.IsTidal || dl.IsSpotify || dl.IsKKBOX)) || (dl.FileFormat == FileFormat.MKV && !(dl.IsTidal || dl.IsSpotify || dl.IsKKBOX)) || (dl.FileFormat == FileFormat.WEBM && !(dl.IsTidal || dl.IsSpotify || dl.IsKKBOX)) || (dl.FileFormat == FileFormat.DSD && !(dl.IsTidal || dl.IsSpotify || dl.IsKKBOX)) ? dl.PrimaryFileKey : dl.FileKey;
                    
                    // Local non-service files get MusicKeyServiceType.Unset and an id of -1, so
                    // DownloadInfo receives no service identity.
                    clientcx.Post( () => cb_result( usetranscodejob ? new JDictionary { { "link", new JDictionary { { "url", $"http://127.0.0.1:{transcodeManager.Port}/tc/{streamkey}.mp4" } } } } : DownloadInfo(quality, MusicKeyServiceType.Unset, -1, dl.FilePath, dl.FileFormat, filepath) ) );
                }
                else
                {
                    clientcx.Post( () => cb_result( Status.NotFound ) );
                }
            });
        }

        /// <summary>
        /// Resolves a track's local file path through its storage backend. Unlike the lookups
        /// above, it passes false for both flags of GetTrackById. NotFound covers a missing track,
        /// a non-Local source, a missing backend and an unresolved path.
        /// </summary>
        internal void GetTrackFilePathForZalsabexMobile( long trackid, ResultCallback<string> cb_result )
        {
            Post((clientcx) =>
            {
                var dl = _library.GetTrackById(trackid, false, false);
                if ( dl is null || dl.ContentSource != MediaSource.Local )
                {
                    clientcx.Post( () => cb_result( Status.NotFound ) );
                    return;
                }

                var storage = _state.Storage.GetStorageBackendById(dl.StorageBackendId);
                var id = TinySooid.Get(dl.FileKey);
                var filepath = storage?.GetLocalPathSync(id);
                if ( filepath is null )
                {
                    clientcx.Post( () => cb_result( Status.NotFound ) );
                    return;
                }

                clientcx.Post( () =>
                {
                    cb_result( filepath );
                } );
            });
        }

        /// <summary>
        /// Gathers per-track download sizes for a playlist. NotFound means the playlist is unknown,
        /// and NotAvailable means it has no downloadable LibraryTrack items. Otherwise
        /// FinishGetDownloadInfo completes the task.
        /// </summary>
        internal Task<Result<JDictionary>> GetDownloadPlaylistInfo( Sooid playlistid, Quality quality )
        {
            var tcs = new TaskCompletionSource<Result<JDictionary>>();
            Post(() =>
            {
                var playlist = _library.PlaylistManager.GetPlaylistById(playlistid);
                if ( playlist is null )
                {
                    Log.WriteTrace($"playlist {playlistid} not found");
                    tcs.SetResult( Status.NotFound );
                    return;
                }

                // Items whose Track is null or not a LibraryTrack are removed by the
                // cast-then-filter, together with tracks that do not support download.
                var tracks = playlist.Items.Select(x => x.Track).Select(x => x as LibraryTrack).Where(x => x is not null && x.IsDownloadSupported).ToList();
                if ( tracks.Count == 0 )
                {
                    Log.WriteTrace($"playlist {playlistid}: zero tracks available for downloading");
                    tcs.SetResult( Status.NotAvailable );
                    return;
                }

                FinishGetDownloadInfo( tcs, tracks, quality );
            } );
            return tcs.Task;
        }

        /// <summary>
        /// The album-level IsDownloadSupported check gates the whole album. Per-track filtering is
        /// left to FinishGetDownloadInfo, which skips tracks that do not support download.
        /// </summary>
        internal Task<Result<JDictionary>> GetDownloadAlbumInfo( long albumid, Quality quality )
        {
            var tcs = new TaskCompletionSource<Result<JDictionary>>();
            Post(() =>
            {
                var album = _library.GetAlbumById(albumid, true, true );
                if ( album is null || !album.IsDownloadSupported )
                {
                    Log.WriteTrace($"album {albumid} not found");
                    tcs.SetResult( Status.NotFound );
                    return;
                }

                var tracks = album.Tracks.ToList();
                FinishGetDownloadInfo(tcs, tracks, quality);
            });
            return tcs.Task;
        }

        // Quick estimate of album download size - no I/O.
        // Ideal would be to get this info straight from the files (with a av_get call), but it's too slow
        // for multiple tracks.
        internal (long[] sizes, long durationSeconds) GetDownloadAlbumQuickInfo( long albumid, Quality[] qualityTable)
        {
            _state.MediaThread.Check();
            var album = _library.GetAlbumById(albumid, true, true );
            long[] sizes = new long[Enum.GetNames(typeof(Quality)).Length];
            long albumDurationSeconds = 0L;
            if ( album is null || !album.IsDownloadSupported )
            {
                return (sizes, albumDurationSeconds);
            }

            var tracks = album.Tracks.ToList();
            foreach ( var track in tracks ) {
                if(track.IsDownloadSupported)
                {
                    // A negative length is treated as 0 in the duration total. The size formulas
                    // below use LengthSeconds unclamped.
                    long durationSeconds = track.LengthSeconds <= 0 ? 0 : track.LengthSeconds;
                    albumDurationSeconds += durationSeconds;

                    // Every counted track starts at 1024 bytes, even when its length is zero.
                    var size = (long)1024; // Add a small amount for metadata stuff.
                    var format = track.FileFormat;
                    if ( LibraryUtils.IsLossless( track.ApiFileFormat ) ) {
                        // Missing fields default to 2 channels, 44100 Hz and 16 bits. A DSD or DSF
                        // file with no bit depth uses 1 bit per sample instead.
                        var channels = track.Channels.GetValueOrDefault( 2 );
                        var speed = track.SampleRate.GetValueOrDefault( 44100 );
                        var bits = track.BitsPerSample.GetValueOrDefault( 16 );
                        if(track.BitsPerSample == null && (format == FileFormat.DSD || format == FileFormat.DSF )) bits = 1;
                        // Worked example: a 200 s stereo 44100 Hz 16-bit FLAC gives 200 * 1411200
                        // / 8 = 35,280,000 raw bytes. The 0.65 FLAC factor then brings it to
                        // 22,933,024 bytes with the 1024 added.
                        var rawsize = (long)track.LengthSeconds * (channels * speed * bits) / 8;
                        // Actual sizes vary depending on file format and content. We don't have accurate info
                        // from the library unless we actually look at the file itself. We have average bitrates
                        // from sample tests so I use those here.
                        switch (format) {
                            case FileFormat.AIFF: size += (long)(rawsize * 0.9); break;
                            case FileFormat.WAV: size += (long)(rawsize * 0.9); break;
                            case FileFormat.M4A: size += (long)(rawsize * 0.55); break;
                            case FileFormat.MP4: size += (long)(rawsize * 0.55); break;
                            case FileFormat.MKV: size += (long)(rawsize * 0.55); break;
                            case FileFormat.WEBM: size += (long)(rawsize * 0.55); break;
                            case FileFormat.FLAC: size += (long)(rawsize * 0.65); break;
                            case FileFormat.OggFlac: size += (long)(rawsize * 0.65); break;
                            case FileFormat.DSD: size += (long)(rawsize * 1); break;
                            case FileFormat.DSF: size += (long)(rawsize * 1); break;
                            default: size += (long)(rawsize * 0.9); break;
                        }
                    } else {
                        // Lossy files use their kbps value, or 256 when it is missing or
                        // non-positive. A 240 s track at the default is 240 * 256000 / 8 =
                        // 7,680,000 bytes plus 1024.
                        double bitratebps = (track.LossyBitRate ?? 256)*1000; // b/s
                        if ( bitratebps <= 0.0 )
                        {
                            bitratebps = 256*1000;
                        }
                        size += (track.LengthSeconds * (long)bitratebps)/8;
                    }
                    foreach ( var quality in qualityTable )
                    {
                        long estimate = GetEstimatedTranscodedDownloadSizeBytes(track, quality);
                        // The transcode estimate replaces the source-based size whenever it is
                        // non-negative. The source size is used only for qualities that need no
                        // conversion.
                        sizes[(int)quality] += estimate >= 0L ? estimate : size;
                    }
                }
            }
            return (sizes, albumDurationSeconds);
        }
        /// <summary>
        /// Sums the quick estimates of several albums for Original, CD, LossyHigh and Lossy. The
        /// whole loop runs inside one posted job, which satisfies the media-thread check in
        /// GetDownloadAlbumQuickInfo. Unknown ids add nothing.
        /// </summary>
        internal Task<(long[] sizes,long durationSeconds)> GetDownloadAlbumsQuickInfo( List<long> albumIdList) {
            var tcs = new TaskCompletionSource<(long[] sizes,long durationSeconds)>();
            Post( () => {
                long[] sizes= new long[Enum.GetNames(typeof(Quality)).Length];
                long fullDurationSeconds = 0L;

                var qualities = new[] { Quality.Original, Quality.CD, Quality.LossyHigh, Quality.Lossy };
                foreach( var albumId in albumIdList ) {
                    var res = GetDownloadAlbumQuickInfo( albumId, qualities );
                    foreach ( var quality in qualities ) {
                        sizes[(int)quality] += res.Item1[(int)quality];
                    }
                    fullDurationSeconds += res.Item2;
                }
                tcs.SetResult((sizes,fullDurationSeconds));
            } );
            return tcs.Task;
        }

        /// <summary>
        /// Lists the ids of every album in the library index whose IsDownloadSupported is true, in
        /// index order.
        /// </summary>
        internal Task<List<long>> GetDownloadableAlbums() {
            var tcs = new TaskCompletionSource<List<long>>();
            Post( () => {
                var res = new List<long>();
                foreach ( var album in _library.Index.Albums ) {
                    if ( album.IsDownloadSupported ) {
                        res.Add(album.AlbumId);
                    }
                }
                tcs.SetResult(res);
            } );
            return tcs.Task;
        }

        // Returns a size estimate in bytes, or -1 if no transcode is needed.
        internal long GetEstimatedTranscodedDownloadSizeBytes( LibraryTrack track, Quality quality )
        {
            // A result of -1 tells callers to use the real file size instead.
            if(!_NeedsTranscode(track, quality)) {
                return -1;
            }
            if(quality == Quality.Lossy || quality == Quality.LossyHigh) {
                // Lossy is estimated at 96000 b/s and LossyHigh at 256000 b/s. A 200 s track gives
                // 200 * 12000 + 1024 = 2,401,024 bytes, or 200 * 32000 + 1024 = 6,401,024 bytes.
                var rate = quality == Quality.Lossy ? 96000 : 256000;
                return track.LengthSeconds * (rate/8) + 1024; // add 1K for metadata stuff
            }
            // Original and CD conversions both use the AverageCDQualityFlacBytesPerSecond rate.
            return track.LengthSeconds * AverageCDQualityFlacBytesPerSecond + 1024;
        }
        // Disk I/O is required, so returns a Task.
        internal async Task<long> GetEstimatedDownloadSizeBytes( IList<LibraryTrack> tracks, Quality quality )
        {
            // Holds the tracks that will be sent unchanged. Their size is the real file length,
            // which needs disk access.
            var transcodesize = new List<LibraryTrack>();
            long size = 0L;
            foreach ( var track in tracks ) 
            {
                if (!track.IsDownloadSupported) continue;

                // First determine if it's an estimate or existing value.
                var estimate = GetEstimatedTranscodedDownloadSizeBytes(track, quality);
                if ( estimate < 0)
                {
                    transcodesize.Add( track );
                    continue;
                }
                size += estimate;
            }

            // Paths are resolved before the Task.Run, so storage lookups stay on the calling
            // thread and only the file-length reads move to the pool. A track whose backend or
            // path is missing adds nothing to the total.
            if ( transcodesize.Count > 0)
            {
                var paths = new List<string>();
                foreach ( var track in transcodesize ) 
                {
                    var storage = _state.Storage.GetStorageBackendById(track.StorageBackendId);
                    if ( storage is not null )
                    {
                        var id = TinySooid.Get(track.FileKey);
                        var filepath = storage.GetLocalPathSync(id);
                        if (filepath is not null)
                        {
                            paths.Add( filepath );
                        }
                    }
                }
                await Task.Run( () => {
                    foreach ( var path in paths ) {
                        try {
                            LongPathFileInfo file = new LongPathFileInfo(path);
                            size += file.Length;
                        } catch (Exception e) {
                            // A file that cannot be read is logged and skipped, so the total
                            // undercounts rather than failing.
                            Log.WriteWarning($"while getting downloadinfo for {path}: {e}");
                        }
                    }
                } );
            }

            return size;
        }
        internal async Task<long> GetEstimatedDownloadSizeBytes( LibraryAlbum a, Quality quality )
        {
            // Passes all album tracks. Those without download support are skipped inside the list
            // overload.
            var sorted_library_tracks =  a.Tracks.ToList<LibraryTrack>();
            return await GetEstimatedDownloadSizeBytes(sorted_library_tracks, quality);
        }

        internal async Task<long> GetEstimatedDownloadSizeBytes( Playlist p, Quality quality )
        {
            // Drops playlist items whose track is null, not downloadable, or not a LibraryTrack
            // before summing.
            return await GetEstimatedDownloadSizeBytes(p.Items.Where(x => x.Track is not null && x.Track.IsDownloadSupported ).Select(x => x.Track as LibraryTrack ).Where(x => x is not null).ToList(), quality);
        }

        /// <summary>
        /// Completes tcs either with NotFound, when no track has a resolvable path, or with a
        /// dictionary whose "tracks" list holds a trackId and estimatedSizeBytes for each existing
        /// file. It must start on the media thread. Because it is async void, the caller regains
        /// control at the first await, and the task is completed later from the continuation.
        /// </summary>
        async void FinishGetDownloadInfo( TaskCompletionSource<Result<JDictionary>> tcs, IList<LibraryTrack> tracks, Quality quality )
        {
            _state.MediaThread.Check();
            var jtracks = new JList();
            var jd = new JDictionary
            {
                ["tracks"] = jtracks
            };
            var paths = new List<(LibraryTrack track, string trackid, string path)>();
            var invalidpathcount = 0;
            foreach ( var track in tracks ) 
            {
                if (track.IsDownloadSupported)
                {
                    var storage = _state.Storage.GetStorageBackendById(track.StorageBackendId);
                    if ( storage is null )
                    {
                        invalidpathcount++;
                        continue;
                    }

                    var id = TinySooid.Get(track.FileKey);
                    var filepath = storage.GetLocalPathSync(id);
                    if ( filepath is null )
                    {
                        invalidpathcount++;
                        continue;
                    }
                    // The track id is converted to its API string form here, while still on the
                    // media thread.
                    paths.Add((track, track.TrackId.TinySooidToApi(), filepath));
                }
            }

            if ( invalidpathcount > 0 )
            {
                // Tracks skipped for a missing backend or path are only counted and logged, so the
                // returned list can be shorter than the input.
                Log.WriteInfo($"download info not available for {invalidpathcount} tracks out of {tracks.Count}");
            }
            if ( paths.Count == 0 )
            {
                tcs.SetResult( Status.NotFound );
                return;
            }
            
            await Task.Run( () => {
                foreach ( var tup in paths ) {
                    var (track, trackid, path) = tup;
                    try {
                        LongPathFileInfo file = new LongPathFileInfo(path);
                        // A path that resolves but whose file does not exist is left out of the
                        // list without being logged.
                        if ( file.Exists ) {
                            var estimate = GetEstimatedTranscodedDownloadSizeBytes( track, quality );
                            if ( estimate < 0 )
                            {
                                // JSON can't serialize int64s, switch to a double.
                                estimate = file.Length;
                            }
                            // The size is stored as a double. A 22,933,024-byte file appears as
                            // 22933024.0.
                            jtracks.Add( new JDictionary() { { "trackId", trackid }, { "estimatedSizeBytes", (double)estimate } } );
                        }
                    } catch (Exception e) {
                        Log.WriteWarning($"while getting downloadinfo for {path}: {e}");
                    }
                }
            } );
            // Set only after every file has been examined, including any that threw and were
            // logged.
            tcs.SetResult( jd );
        }

        /// <summary>
        /// Returns every tag whose IsAvailable is true. When EnsureLoaded returns false, the method
        /// returns without calling cb_result itself.
        /// </summary>
        public void GetAllTagLites(Profile p, ResultCallback<DataList<TagLite>> cb_result)
        {
            Post(clientcx =>
                 {
                     if (!EnsureLoaded(clientcx, cb_result))
                         return;

                     var ret = _library.TagManager.TagLites.Where(x => x.IsAvailable).ToDataList();

                     clientcx.Post(() => cb_result(ret));
                 }
            );
        }

        /// <summary>
        /// Forwards to the overload that takes a tag id, using the tag's TagId.
        /// </summary>
        public void GetTag(Profile p, TagBase tag, ResultCallback<Tag> cb_result)
        {
            GetTag(p, tag.TagId, cb_result);
        }
    #endregion
        
    }
}
