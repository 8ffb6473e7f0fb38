/*
 * Bridges mobile client requests to the media-thread library. JSON requests for sync and smart
 * downloads are converted to MessagePack objects and handed to the sync manager, and the JSON
 * responses are posted back to the caller's client context. Other members look up tracks, decide
 * whether a track must be transcoded for a requested quality, and build stream descriptions or
 * start HLS transcodes. They also resolve local file paths and estimate download sizes for albums
 * and playlists, using either file lengths or bitrate formulas. Most library lookups run inside
 * Post callbacks or after a MediaThread check, while file-size reads run on the thread pool. Drop
 * playback starts and ends are paired per connection, and each report is sent only after the
 * provider behind it is resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Mobile;
using Zalsabex.Concurrency;
using Base;
using Base.IO;
using Meltelio;
using MusicDb;
using Zalsabex.Storage;
using Sqlite.Kv;

using FileFormat = MusicDb.FileFormat;

namespace Zalsabex.Broker.Music;
using Quality = Eldelin.Broker.Mobile.Quality;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
{
    /// <summary>
    /// The JSON is converted to MessagePack and deserialized on the media thread, and the sync
    /// manager is awaited there. The response goes back as JSON through the client context's Post,
    /// so the callback runs on the caller's context. If deserialization or Sync throws, this code
    /// never invokes the callback.
    /// </summary>
    public void MobileSync(string requestjson, ResultCallback<string> cb_result)
    {
        Post(async (ClientContext clientcx) =>
        {
            var request = MessagePack.MessagePackSerializer.Deserialize<MobileSyncRequest>(MessagePack.MessagePackSerializer.ConvertFromJson(requestjson));
            MobileSyncResponse response = await _library.MobileSyncManager.Sync(request);

            var responsejson = MessagePack.MessagePackSerializer.SerializeToJson(response);

            clientcx.Post(() =>
            {
                cb_result((string)responsejson);
            });
        });
    }

    /// <summary>
    /// Uses the same JSON-to-MessagePack round trip as MobileSync, but routes the request to the
    /// sync manager's DownloadSmart.
    /// </summary>
    public void DownloadSmart(string requestjson, ResultCallback<string> cb_result)
    {
        Post(async (ClientContext clientcx) =>
        {
            var request = MessagePack.MessagePackSerializer.Deserialize<DownloadSmartRequest>(MessagePack.MessagePackSerializer.ConvertFromJson(requestjson));
            DownloadSmartResponse response = await _library.MobileSyncManager.DownloadSmart(request);

            var responsejson = MessagePack.MessagePackSerializer.SerializeToJson(response);

            clientcx.Post(() =>
            {
                cb_result((string)responsejson);
            });
        });
    }

    /// <summary>
    /// Resolves the track in three steps on the media thread: first by library track id, then by
    /// service id, then through the lite-track lookup. The first non-null result wins. Only when
    /// all three miss does it fall back to the asynchronous GetTrackLite, whose result, failure
    /// included, completes the task unchanged.
    /// </summary>
    internal Task<Result<TrackLite>> GetPlaybackTrackLiteForZalsabexMobile(long trackid)
    {
        var tcs = new TaskCompletionSource<Result<TrackLite>>();

        Post((ClientContext clientcx) =>
        {
            TrackLite track = _library.GetTrackById(trackid, true, true) ??
                (_library.GetTrackByServiceId(trackid, true) ?? (TrackLite)_library.GetTrackLite(trackid));
            if (track == null)
            {
                // GetTrackLite completes the task from its own callback. The return below is
                // needed because a second SetResult on the same source would throw.
                this.GetTrackLite(trackid, (result) =>
                {
                    tcs.SetResult(result);
                });
                return;
            }

            tcs.SetResult(new(track));
        });

        return tcs.Task;
    }

    /// <summary>
    /// Uses the same three-step lookup as the playback variant but has no remote fallback, so a
    /// miss completes with NotFound.
    /// </summary>
    internal Task<Result<TrackLite>> GetLibraryOrCachedTrackLite(long trackid)
    {
        var tcs = new TaskCompletionSource<Result<TrackLite>>();

        Post((ClientContext clientcx) =>
        {
            TrackLite track = _library.GetTrackById(trackid, true, true) ??
                (_library.GetTrackByServiceId(trackid, true) ?? (TrackLite)_library.GetTrackLite(trackid));
            if (track == null)
            {
                tcs.SetResult(new(Status.NotFound));
                return;
            }

            tcs.SetResult(new(track));
        });

        return tcs.Task;
    }

    /// <summary>
    /// Wraps _NeedsTranscode and logs every input of the decision together with its result.
    /// GetEstimatedTranscodedDownloadSizeBytes calls _NeedsTranscode directly, so size estimates
    /// produce no log lines.
    /// </summary>
    internal bool NeedsTranscode(LibraryTrack track, Quality quality)
    {
        var r = _NeedsTranscode(track, quality);
        Log.WriteInfo($"needstranscode format={track.ApiFileFormat} srate={track.SampleRate} bps={track.BitsPerSample} br={track.LossyBitRate} islossles={LibraryUtils.IsLossless(track.ApiFileFormat)}, quality={quality} => {r}");
        return r;
    }

    /// <summary>
    /// Decides per quality. Original transcodes only tracks with more than two channels. CD
    /// transcodes multichannel tracks and lossless tracks above 48 kHz, so a 96 kHz stereo FLAC is
    /// transcoded while a 44.1 kHz one is not. LossyHigh transcodes every lossless file and keeps
    /// lossy ones. Lossy keeps lossy files up to 135 kbps and transcodes everything else. Any other
    /// quality never transcodes. A null channel count, sample rate or bitrate compares false, so
    /// missing metadata leads to no transcode.
    /// </summary>
    private bool _NeedsTranscode(LibraryTrack track, Quality quality)
    {
        if (quality == Quality.Original)
        {
            return track.Channels > 2;
        }
        else if (quality == Quality.CD)
        {
            if (track.Channels > 2)
            {
                return true;
            }
            else if (LibraryUtils.IsLossless(track.ApiFileFormat))
            {
                return track.SampleRate > 48_000;
            }

            return false;
        }

        else if (quality == Quality.LossyHigh)
        {
            return LibraryUtils.IsLossless(track.ApiFileFormat);
        }
        else if (quality == Quality.Lossy)
        {
            // For lossy input, a 128 kbps file is kept and a 192 kbps one is transcoded; a null
            // bitrate is kept.
            return !LibraryUtils.IsLossless(track.ApiFileFormat) ? track.LossyBitRate > 135 : true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Completes the task on the media thread with a pair of stream descriptions. Non-library
    /// tracks give two nulls as a successful result. A library track that needs no transcode gives
    /// only the first dictionary, and one that needs a transcode gives both.
    /// </summary>
    internal Task<Result<(JDictionary, JDictionary)>> GetDownloadQualityInfoForZalsabexMobile(TrackLite track, Quality quality)
    {
        var tcs = new TaskCompletionSource<Result<(JDictionary, JDictionary)>>();

        Post((ClientContext clientcx) =>
        {
            // Only tracks whose content source is Library reach the LibraryTrack cast below.
            if (track.ContentSource != MediaSource.Library)
            {
                Result<(JDictionary, JDictionary)> result = ((JDictionary)null, (JDictionary)null);
                tcs.SetResult(result);
                return;
            }

            LibraryTrack libtrack = (LibraryTrack)track;

            JDictionary originalstream = new JDictionary();
            originalstream["format"] = libtrack.FileFormat?.ToString() ?? "Unknown";
            originalstream["quality"] = libtrack.IsLossless ? "lossless" : "low"; // this comes from the stringmapper
            originalstream["bitrate"] = libtrack.LossyBitRate;
            originalstream["sample_rate"] = libtrack.SampleRate;
            originalstream["bits_per_sample"] = libtrack.BitsPerSample;
            originalstream["channels"] = libtrack.Channels;
            originalstream["mqa_original_sample_rate"] = libtrack.MQASampleRate;
            originalstream["is_dts"] = libtrack.IsDts ?? false;

            if (!NeedsTranscode(libtrack, quality))
            {
                Result<(JDictionary, JDictionary)> result = (originalstream, (JDictionary)null);
                tcs.SetResult(result);
                return;
            }

            // The second dictionary repeats the source fields and adds type and content_source, so
            // it describes the source's properties rather than the target's.
            JDictionary transformedstream = new JDictionary();
            transformedstream["type"] = "source";
            transformedstream["format"] = libtrack.FileFormat?.ToString() ?? "Unknown";
            transformedstream["content_source"] = libtrack.ContentSource.ToString();
            transformedstream["quality"] = libtrack.IsLossless ? "lossless" : "low"; // this comes from the stringmapper
            transformedstream["bitrate"] = libtrack.LossyBitRate;
            transformedstream["sample_rate"] = libtrack.SampleRate;
            transformedstream["bits_per_sample"] = libtrack.BitsPerSample;
            transformedstream["channels"] = libtrack.Channels;
            transformedstream["mqa_original_sample_rate"] = libtrack.MQASampleRate;
            transformedstream["is_dts"] = libtrack.IsDts ?? false;

            Result<(JDictionary, JDictionary)> result2 = (originalstream, transformedstream);
            tcs.SetResult(result2);
        });

        return tcs.Task;
    }

    /// <summary>
    /// Starts or reuses an HLS transcode only when a transcode manager is passed, the track comes
    /// from the library and the quality requires a transcode. In every other case the callback
    /// receives null through the client context.
    /// </summary>
    internal void GetTrackPlaybackInfoForZalsabexMobile(TrackLite track, Quality quality, TranscodeManager transcodeManager, ResultCallback<JDictionary> cb_result)
    {
        Post((ClientContext clientcx) =>
        {
            if (transcodeManager != null && track.ContentSource == MediaSource.Library && NeedsTranscode((LibraryTrack)track, quality))
            {
                var libtrack = (LibraryTrack)track;
                // The transcode runs in the mobile transcode manager, as for the now playing
                // extra data; its result is handed back to the client context before the callback
                // is run.
                var file_backend = _state.Storage.GetStorageBackendById(libtrack.StorageBackendId);
                // Without a storage backend the file cannot be located, so the callback gets
                // NotFound and no transcode is started.
                if (file_backend == null)
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                    return;
                }
                var localfilepath = file_backend.GetLocalPathSync(TinySooid.Get(libtrack.FileKey));
                var sourceitem = new JDictionary
                {
                    { "type", "source" },
                    { "format", libtrack.FileFormat?.ToString() ?? "Unknown" },
                    { "content_source", libtrack.ContentSource.ToString() },
                    { "quality", libtrack.IsLossless ? "lossless" : "low" },
                    { "bitrate", libtrack.LossyBitRate },
                    { "sample_rate", libtrack.SampleRate },
                    { "bits_per_sample", libtrack.BitsPerSample },
                    { "channels", libtrack.Channels },
                    { "mqa_original_sample_rate", libtrack.MQASampleRate },
                    { "is_dts", libtrack.IsDts == true },
                };
                // The continuation may run on any thread. It therefore posts to this object's
                // thread and then to the client context before HandleResult runs, so the callback
                // reaches the caller on its own context.
                transcodeManager.GetOrCreateTranscode(libtrack.TrackId, quality, localfilepath, sourceitem)
                    .ContinueWith(t => Post(() => clientcx.Post(() => HandleResult(t))));
            }
            else
            {
                clientcx.Post(() =>
                {
                    cb_result((Base.JDictionary?)null);
                });
            }

            // Success needs both a successfully completed task and a non-null HLS playlist; the
            // signal path is passed along unchecked. A faulted or cancelled transcode, or one
            // without a playlist, reports UnexpectedError.
            void HandleResult(Task<TranscodeOperation> result)
            {
                if (result.IsCompletedSuccessfully && result.Result.HlsPlaylist != null)
                {
                    JDictionary dict = new JDictionary();
                    dict["hlsPlaylist"] = result.Result.HlsPlaylist;
                    dict["sourceSignalPath"] = result.Result.SignalPath;
                    cb_result(dict);
                }
                else
                {
                    cb_result(Status.UnexpectedError);
                }
            }
        });
    }

    /// <summary>
    /// Returns the local file path of a library-sourced track. An unknown track, a non-library
    /// track, a missing backend or a backend without a local path all report NotFound through the
    /// client context.
    /// </summary>
    internal void GetTrackFilePathForZalsabexMobile(long trackid, ResultCallback<string> cb_result)
    {
        Post((ClientContext clientcx) =>
        {
            LibraryTrack libtrack = _library.GetTrackById(trackid, false, false);
            if (libtrack == null || libtrack.ContentSource != MediaSource.Library)
            {
                clientcx.Post(() =>
                {
                    cb_result(Status.NotFound);
                });

                return;
            }

            IStorageBackend storagebackend = _state.Storage.GetStorageBackendById(libtrack.StorageBackendId);
            Sooid fileid = TinySooid.Get(libtrack.FileKey);
            // The null-conditional folds a missing backend into the same null-path case as a
            // backend that returns no path.
            var localpath = storagebackend?.GetLocalPathSync(fileid);
            if (localpath == null)
            {
                clientcx.Post(() =>
                {
                    cb_result(Status.NotFound);
                });

                return;
            }

            clientcx.Post(() =>
            {
                cb_result(localpath);
            });
        });
    }

    /// <summary>
    /// Collects the playlist's downloadable library tracks on the media thread, and
    /// FinishGetDownloadInfo completes the task. An unknown playlist reports NotFound, while a
    /// playlist with no downloadable tracks reports NotAvailable.
    /// </summary>
    internal Task<Result<JDictionary>> GetDownloadPlaylistInfo(Sooid playlistid, Quality quality)
    {
        var tcs = new TaskCompletionSource<Result<JDictionary>>();

        Post(() =>
        {
            var playlist = _library.PlaylistManager.GetPlaylistById(playlistid);
            if (playlist is null)
            {
                Log.WriteTrace($"playlist {playlistid} not found");
                tcs.SetResult(Status.NotFound);
                return;
            }

            // Non-library items drop out because the as-cast yields null and the property pattern
            // rejects null.
            var tlist = playlist.Items
            .Select(x => x.Track)
            .Select(x => x as LibraryTrack)
            .Where(x => x is { IsDownloadSupported: true })
            .ToList();

            if (tlist.Count == 0)
            {
                Log.WriteTrace($"playlist {playlistid}: zero tracks available for downloading");
                tcs.SetResult(Status.NotAvailable);
                return;
            }

            FinishGetDownloadInfo(tcs, tlist, quality);
        });

        return tcs.Task;
    }

    /// <summary>
    /// An unknown album, or one not downloadable as a whole, reports NotFound. Per-track
    /// IsDownloadSupported filtering is left to FinishGetDownloadInfo.
    /// </summary>
    internal Task<Result<JDictionary>> GetDownloadAlbumInfo(long albumid, Quality quality)
    {
        var tcs = new TaskCompletionSource<Result<JDictionary>>();

        Post(() =>
        {
            var album = _library.GetAlbumById(albumid, true, true);
            if (album is null || !album.IsDownloadSupported)
            {
                tcs.SetResult(Status.NotFound);
                return;
            }

            IList<LibraryTrack> tlist = album.Tracks.ToList();
            FinishGetDownloadInfo(tcs, tlist, quality);
        });

        return tcs.Task;
    }

    /// <summary>
    /// Must be called on the media thread, which is checked first. Sums size estimates per quality
    /// and the total playing time for an album's downloadable tracks. The size table has one slot
    /// per Quality name and is indexed by the enum value, so only the qualities listed in
    /// qualityTable are filled and the rest stay zero. An unknown or non-downloadable album returns
    /// all zeros.
    /// </summary>
    internal (long[] SizeTable, long TotalSeconds) GetDownloadAlbumQuickInfo(long albumid, Quality[] qualityTable)
    {
        _state.MediaThread.Check();

        var album = _library.GetAlbumById(albumid, true, true);
        var sizeTable = new long[Enum.GetNames(typeof(Quality)).Length];
        long totalSeconds = 0;

        if (album is null || !album.IsDownloadSupported)
        {
            return (sizeTable, totalSeconds);
        }

        List<LibraryTrack> tlist = album.Tracks.ToList();
        foreach (var t in tlist)
        {
            if (t.IsDownloadSupported)
            {
                // Negative lengths count as zero toward the total time.
                var trackSeconds = t.LengthSeconds <= 0 ? 0 : t.LengthSeconds;
                totalSeconds += trackSeconds;

                // Overhead for a file header or similar, rarely big but it should be there
                long actualSize = 1024;

                // Technically the content is allowed to be multilayered so not every byte is affected by the samplerate etc, meaning this can still be inaccurate
                FileFormat? format = t.FileFormat;
                // The lossless estimate is the raw PCM size times a per-format ratio. For example,
                // a 240-second stereo 44.1 kHz 16-bit FLAC gives 240 × 2 × 44100 × 16 / 8 =
                // 42,336,000 raw bytes; times 0.65 that is 27,518,400, plus the 1024 header
                // allowance.
                if (LibraryUtils.IsLossless(t.ApiFileFormat))
                {
                    var channels = t.Channels ?? 2;
                    var sampleRate = t.SampleRate ?? 44100;

                    // Since we don't receive this, assume it's 16 bits only for pure formats where this is a property
                    var bitDepth = t.BitsPerSample ?? 16;
                    // DSF and DFF files without a stated bit depth count as one bit per sample
                    // instead of the 16-bit default.
                    if (!t.BitsPerSample.HasValue && (format == FileFormat.Dsf || format == FileFormat.Dff))
                    {
                        bitDepth = 1;
                    }

                    // LengthSeconds is widened to long before the multiplication by the per-second
                    // bit count.
                    long byteSize = (long)t.LengthSeconds * (channels * sampleRate * bitDepth) / 8;
                    // The default label shares the 0.9 ratio with Aiff and Ape, so any unlisted
                    // lossless format, and a null format, uses it.
                    switch (format)
                    {
                        case FileFormat.Aiff:
                        case FileFormat.Ape:
                        default:
                            actualSize += (long)(byteSize * 0.9);
                            break;
                        case FileFormat.Flac:
                        case FileFormat.Wav:
                            actualSize += (long)(byteSize * 0.65);
                            break;
                        case FileFormat.Alac:
                            actualSize += (long)(byteSize * 0.55);
                            break;
                        case FileFormat.WavPack:
                        case FileFormat.Wma:
                        case FileFormat.Dsf:
                        case FileFormat.Dff:
                            // WavPack doesn't seem to actually compress
                            actualSize += byteSize;
                            break;
                    }
                }
                else
                {
                    // The lossy estimate treats the bitrate as kbps and defaults to 256 when it is
                    // unknown. For example, 240 s at 320 kbps gives 240 × 320000 / 8 = 9,600,000
                    // bytes, plus 1024.
                    double bitrate = (t.LossyBitRate ?? 256) * 1000;
                    // A zero or negative stored bitrate also falls back to 256 kbps.
                    if (bitrate <= 0)
                    {
                        // Unlikely but just in case something weird on media thread...
                        bitrate = 256_000;
                    }

                    // Perfect for MP3/OGG/AAC because this is technically exact but it's only an estimate for others, but it's "good enough"
                    actualSize += t.LengthSeconds * (long)bitrate / 8;
                }

                // For each requested quality, a transcode estimate replaces the source estimate
                // when one applies. A result of -1 means no transcode, and then the source
                // estimate is added.
                for (int i = 0; i < qualityTable.Length; i++)
                {
                    var quality = qualityTable[i];
                    var transcodeSize = GetEstimatedTranscodedDownloadSizeBytes(t, quality);
                    sizeTable[(int)quality] += transcodeSize >= 0 ? transcodeSize : actualSize;
                }
            }
        }

        return (sizeTable, totalSeconds);
    }

    /// <summary>
    /// Runs the album quick info for every id on the media thread and adds up each listed quality
    /// slot and the total seconds. Unknown albums contribute zeros, and the Sync slot stays zero.
    /// </summary>
    internal Task<(long[] SizeTable, long TotalSeconds)> GetDownloadAlbumsQuickInfo(List<long> albumIdList)
    {
        var tcs = new TaskCompletionSource<(long[], long)>();
        Post(() =>
        {
            var sizeTable = new long[Enum.GetNames(typeof(Quality)).Length];
            long totalSeconds = 0;

            // All but Sync (cloud)
            var qualityTable = new Quality[] { Quality.Original, Quality.CD, Quality.LossyHigh, Quality.Lossy };
            foreach (var albumid in albumIdList)
            {
                var (albumSizeTable, albumTotalSeconds) = GetDownloadAlbumQuickInfo(albumid, qualityTable);
                foreach (var q in qualityTable)
                {
                    sizeTable[(int)q] += albumSizeTable[(int)q];
                }

                totalSeconds += albumTotalSeconds;
            }

            tcs.SetResult((sizeTable, totalSeconds));
        });

        return tcs.Task;
    }

    /// <summary>
    /// Reads the library index on the media thread and returns the ids of albums whose
    /// IsDownloadSupported is true, in index order.
    /// </summary>
    internal Task<List<long>> GetDownloadableAlbums()
    {
        var tcs = new TaskCompletionSource<List<long>>();

        Post(() =>
        {
            var list = new List<long>();
            foreach (var album in _library.Index.Albums)
            {
                if (album.IsDownloadSupported)
                {
                    list.Add(album.AlbumId);
                }
            }

            tcs.SetResult(list);
        });

        return tcs.Task;
    }

    /// <summary>
    /// Returns -1 when no transcode is needed, and callers read that as "use the source size".
    /// Lossy targets 96 kbps and LossyHigh 256 kbps, so 240 s at LossyHigh gives 240 × 32000 + 1024
    /// = 7,681,024 bytes. Other qualities use length times the average CD-quality FLAC byte rate
    /// plus 1024.
    /// </summary>
    internal long GetEstimatedTranscodedDownloadSizeBytes(LibraryTrack track, Quality quality)
    {
        if (!_NeedsTranscode(track, quality))
        {
            return -1;
        }

        // Unable to know for sure but this is very likely to be true due to ffmpeg doing mess
        if (quality == Quality.Lossy || quality == Quality.LossyHigh)
        {
            int bitrate = quality == Quality.Lossy ? 96000 : 256000;
            return track.LengthSeconds * (bitrate / 8) + 1024;
        }
        else
        {
            // Yeah not very accurate but it's an estimation anyway
            return track.LengthSeconds * AverageCDQualityFlacBytesPerSecond + 1024;
        }
    }

    /// <summary>
    /// Adds transcode estimates directly and, for tracks needing no transcode, the actual file
    /// length on disk. Backends and paths are resolved on the calling thread before the file reads
    /// move to the thread pool. Tracks with a missing backend or path add nothing; unreadable files
    /// add nothing and log a warning. Tracks not downloadable are skipped.
    /// </summary>
    internal async Task<long> GetEstimatedDownloadSizeBytes(IList<LibraryTrack> tracks, Quality quality)
    {
        var nonorignaltracks = new List<LibraryTrack>();
        var size = 0L;
        foreach (var t in tracks)
        {
            if (t.IsDownloadSupported)
            {
                var tsize = GetEstimatedTranscodedDownloadSizeBytes(t, quality);
                if (tsize >= 0)
                {
                    size += tsize;
                }
                else
                {
                    nonorignaltracks.Add(t);
                }
            }
        }

        if (nonorignaltracks.Count > 0)
        {
            var paths = new List<string>();
            foreach (var t in nonorignaltracks)
            {
                IStorageBackend storagebackend = _state.Storage.GetStorageBackendById(t.StorageBackendId);
                if (storagebackend is not null)
                {
                    Sooid fileid = TinySooid.Get(t.FileKey);
                    var localpath = storagebackend.GetLocalPathSync(fileid);
                    if (localpath is not null)
                    {
                        paths.Add(localpath);
                    }
                }
            }

            // The pool task updates the captured size, which is read again only after the await.
            await Task.Run(() =>
            {
                foreach (var localpath in paths)
                {
                    try
                    {
                        LongPathFileInfo f = new (localpath);
                        size += f.Length;
                    }
                    catch (Exception ee)
                    {
                        Log.WriteWarning($"while getting downloadinfo for {localpath}: {ee}");
                    }
                }
            });
        }

        return size;
    }

   /// <summary>
   /// Filters the album to downloadable tracks before delegating to the list overload.
   /// </summary>
   internal async Task<long> GetEstimatedDownloadSizeBytes(LibraryAlbum a, Quality quality)
    {
        var tracks = a.Tracks.Where(x => x.IsDownloadSupported).ToList();
        return await GetEstimatedDownloadSizeBytes(tracks, quality);
    }

    /// <summary>
    /// Playlist items without a track, non-downloadable tracks and non-library tracks (null after
    /// the as-cast) are dropped before delegating.
    /// </summary>
    internal async Task<long> GetEstimatedDownloadSizeBytes(Playlist p, Quality quality)
    {
        var tracks = p.Items.Where(x => x.Track is not null && x.Track.IsDownloadSupported).Select(x => x.Track as LibraryTrack).Where(x => x is not null).ToList();
        return await GetEstimatedDownloadSizeBytes(tracks, quality);
    }

    /// <summary>
    /// Must start on the media thread, where each downloadable track's local path is resolved. File
    /// checks then run on the thread pool, and the task completes with a "tracks" list of trackId
    /// and estimatedSizeBytes entries. If no track has a path, the result is NotFound. Missing
    /// files are left out silently and failing ones with a warning, so the list may be shorter than
    /// the input, or empty, and still succeed.
    /// </summary>
    private async void FinishGetDownloadInfo(TaskCompletionSource<Result<JDictionary>> tcs, IList<LibraryTrack> tracks, Quality quality)
    {
        _state.MediaThread.Check();

        JList jtracks = new JList();
        JDictionary jd = new() { ["tracks"] = jtracks };

        var paths = new List<(LibraryTrack, string, string)>();
        int unavailablecount = 0;
        foreach (var track in tracks)
        {
            if (track.IsDownloadSupported)
            {
                IStorageBackend storagebackend = _state.Storage.GetStorageBackendById(track.StorageBackendId);
                if (storagebackend is null)
                {
                    unavailablecount++;
                }
                else
                {
                    Sooid fileid = TinySooid.Get(track.FileKey);
                    var localpath = storagebackend.GetLocalPathSync(fileid);
                    if (localpath is null)
                    {
                        unavailablecount++;
                    }
                    else
                    {
                        // The track id is converted to its API form here on the media thread, so
                        // the pool loop only reads prepared values.
                        paths.Add((track, track.TrackId.TinySooidToApi(), localpath));
                    }
                }
            }
        }

        if (unavailablecount > 0)
        {
            Log.WriteInfo($"download info not available for {unavailablecount} tracks out of {tracks.Count}");
        }

        if (paths.Count == 0)
        {
            tcs.SetResult(Status.NotFound);
            return;
        }

        await Task.Run(() =>
        {
            foreach (var p in paths)
            {
                var (track, trackid, localpath) = p;
                try
                {
                    LongPathFileInfo f = new (localpath);
                    if (f.Exists)
                    {
                        var estimatedSize = GetEstimatedTranscodedDownloadSizeBytes(track, quality);
                        // A negative estimate means no transcode applies, so the file's own length
                        // is used; the size is stored as a double in the entry.
                        if (estimatedSize < 0)
                        {
                            estimatedSize = f.Length;
                        }

                        jtracks.Add(new JDictionary
                        {
                            ["trackId"] = trackid,
                            ["estimatedSizeBytes"] = (double)estimatedSize
                        });
                    }
                }
                catch (Exception ee)
                {
                    Log.WriteWarning($"while getting downloadinfo for {localpath}: {ee}");
                }
            }
        });

        // jd holds jtracks by reference, so the entries added inside the pool task appear in the
        // result.
        tcs.SetResult(jd);
    }

    /// <summary>
    /// Resolve the provider and the mapped id behind a drops accounting report, then hand
    /// both on. A provider that is stated by the report is reported as it stands; a track
    /// that cannot be resolved reports `None`.
    /// </summary>
    private void _ResolveDropVariant(bool collectionstated, string collection, string mediatrackid, string roontrackid, string what, Action<DropsLicensingProvider, string> report)
    {
        // The signed-in collections are read once and used both for the stated-provider check and
        // for the variant pick.
        IReadOnlyList<string> signedin = _DropsCollections();

        var statedprovider = DropsLicensingRoute.StatedProvider(collectionstated, collection, mediatrackid, signedin);
        // A provider stated by the report skips the lookup entirely and is reported with the media
        // track id as given.
        if (statedprovider is not DropsLicensingProvider.None)
        {
            report(statedprovider, mediatrackid);
            return;
        }

        Sooid zalsabex;
        // A blank or unparseable id is reported as None with a null id, and no track lookup is
        // attempted.
        if (string.IsNullOrWhiteSpace(roontrackid)
            || !Sooid.TryParse(roontrackid, out zalsabex))
        {
            Log.WriteWarning("[Drops][licensing] {0} not reported: no usable track id ('{1}' / '{2}')", what, mediatrackid, roontrackid);
            report(DropsLicensingProvider.None, null);
            return;
        }

        // The report delegate is called from this lookup's callback, so the result arrives
        // asynchronously.
        this.GetDropsStreamingTrack(roontrackid, signedin, true, res =>
        {
            if (!res.IsSuccess || res.Value is null)
            {
                Log.WriteWarning("[Drops][licensing] {0} not reported: could not resolve track '{1}' (status={2}, collections={3})", what, roontrackid, res.Status, string.Join(",", signedin));
                report(DropsLicensingProvider.None, null);
                return;
            }

            // Library tracks resolve to their service track id and other tracks to their own
            // TrackId. The type of that id then decides the provider.
            long resolved = (res.Value as LibraryTrack)?.ServiceTrackId ?? ((TrackBase)res.Value).TrackId;
            var id = TinySooid.Get(resolved);

            string providermediaid;
            string providerroonid;
            // The variant must match one of the signed-in collections. The id that is reported is
            // the providerroonid out value, not the media id.
            if (!DropsLicensingRoute.TryPickVariant(id.Type, id.IsString ? id.StringData : null, signedin, out providermediaid, out providerroonid))
            {
                Log.WriteInfo("[Drops][licensing] {0} not reported: '{1}' resolved to {2} (type {3}), which is none of {4}", what, roontrackid, id, id.Type, string.Join(",", signedin));
                report(DropsLicensingProvider.None, null);
                return;
            }

            report(DropsLicensingRoute.ProviderForTrackType(id.Type), providerroonid);
        });
    }

    /// <summary>
    /// Records the start of a drop playback on this connection and reports it once the
    /// provider behind it is resolved.
    /// </summary>
    public void ReportDropPlaybackStarted(Zalsabex.Broker.Api.DropPlaybackStartedRequest req)
    {
        if (req is null)
        {
            return;
        }

        // The request fields are copied before Post, so the posted work uses the values read at
        // call time.
        var collectionStated = req.CollectionStated;
        var collection = req.Collection;
        var mediaTrackId = req.MediaTrackId;
        var zalsabexTrackId = req.ZalsabexTrackId;

        Post((ClientContext clientcx) =>
        {
            var connection = clientcx.OwnerToken;
            // The slot is opened before resolution starts, so the end of the same playback can
            // already find it.
            var slot = _droppairing.Start(connection, zalsabexTrackId);
            _ResolveDropVariant(collectionStated, collection, mediaTrackId, zalsabexTrackId, "started", (provider, trackid) =>
            {
                // The resolution result is posted through Post before Resolved touches
                // _droppairing.
                Post((ClientContext _) =>
                {
                    _SendDropReports(_droppairing.Resolved(slot, provider, trackid));
                });
            });
        });
    }

    /// <summary>
    /// Records the end of a drop playback on this connection and sends whatever reports
    /// the pairing with its start yields.
    /// </summary>
    public void ReportDropPlaybackEnded(Zalsabex.Broker.Api.DropPlaybackEndedRequest req)
    {
        if (req is null)
        {
            return;
        }

        var zalsabexTrackId = req.ZalsabexTrackId;
        var accountingSeconds = req.AccountingSeconds;

        Post((ClientContext clientcx) =>
        {
            var connection = clientcx.OwnerToken;
            IReadOnlyList<DropsLicensingReport> reports;
            // A NoStart result is only logged; whatever reports End returned are still sent.
            if (_droppairing.End(connection, zalsabexTrackId, accountingSeconds, out reports) == DropsLicensingEndResult.NoStart)
            {
                Log.WriteWarning("[Drops][licensing] ended not reported: no start for '{0}' on this connection", zalsabexTrackId);
            }

            _SendDropReports(reports);
        });
    }
}
