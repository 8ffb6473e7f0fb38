/*
 * Gathers library data for clients and hands it back on the caller's ClientContext through Post:
 * discovery playlists, per-track playback details, album download info, delete previews and
 * filtered recents lists. GetFilePath reads gain, peak and format data from a different place for
 * each media source and always answers with the same ten keys, leaving unknown values null.
 * GetDownloadInfo does its lookup on MediaThread and turns the callback into a Task.
 * GetDeletePreview works out, for each track's storage backend, whether deleting means removing a
 * file, removing a library entry or unfavoriting on a streaming service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Base;
using Eldelin.Concurrency;
using Eldelin.Storage;
using Eldelin.Broker.Api;
using Eldelin.Broker.Transport;
using Eldelin.Broker.Mobile;
using DiscoverService = Zalsabex.ServiceProxies.DiscoverService;

namespace Eldelin.Broker.Music
{
	public partial class LibraryApi
		: SharedObject<LibraryApi, MediaThread>, LocalLibrary, Library
	{
		/// <summary>
		/// Answers with an empty list when discovery is unsupported or there are no recommendation
		/// collections, so the remote call is made only when there is something to ask for.
		/// Otherwise it maps the service's playlists to library playlists, or passes the failed
		/// result on as an error Result.
		/// </summary>
		async void FinishGetPlaylists(Base.ResultCallback<DataList<Playlist>> cb_result, ClientContext clientcx, Profile profileid)
		{
			if (!_library.State.Config.DiscoveryFeaturesSupported)
			{
				clientcx.Post(() => cb_result(new DataList<Playlist>()));
				return;
			}

			if (_library.State.Metadata.RecommendationContext.Collections.Count == 0)
			{
				clientcx.Post(() => cb_result(new DataList<Playlist>()));
				return;
			}

			var res = await new DiscoverService.Proxy().ZalsabexEditorialPlaylists(profileid.GuidData.ToString(), _library.State.Metadata.RecommendationContext.Collections, ContentPreferencesString);
			if (res.IsSuccess)
			{
				var ret = res.Value.playlists.Select(t => t.ToLibraryPlaylist()).ToDataList();
				clientcx.Post(() => cb_result(ret));
			}
			else
			{
				clientcx.Post(() => cb_result(new Result<DataList<Playlist>>(res)));
			}
		}

		/// <summary>
		/// Builds a playback descriptor with a fixed key set (playbackTrackId, noise bounds, track
		/// and album gain and peak, hlsPlaylist, sourceSignalPath, lossyBitrate). Each branch fills
		/// only the values its source can supply, and the rest stay null.
		/// </summary>
		public async void GetFilePath(TrackLite track, TranscodeManager transcodeManager, Quality quality, ClientContext clientcx, ResultCallback<JDictionary> cb_result)
		{
			double? trackGainDb = null;
			double? trackPeakDb = null;
			double? albumGainDb = null;
			double? albumPeakDb = null;
			int? noiseStartMs = null;
			int? noiseEndMs = null;
			int? lossyBitrate = null;
			string hlsPlaylist = null;
			JList sourceSignalPath = null;

			if (track.ContentSource == MediaSource.Tidal)
			{
				var libtrack = (track as LibraryTrack);
				// A LibraryTrack uses its ServiceTrackId, which must have a value or .Value
				// throws; any other TrackLite uses its own TrackId.
				var id = TinySooid.Get(libtrack == null ? track.TrackId : libtrack.ServiceTrackId.Value);

				// Wraps the callback-based GetTrack in a TaskCompletionSource so the result can be
				// awaited.
				var tcs = new TaskCompletionSource<Result<global::Zalsabex.Tidal.Track>>();
				_state.Tidal.Proxy.GetTrack(id.StringData, (trackresult) =>
				{
					tcs.SetResult(trackresult);
				});

				var trackresult = await tcs.Task;
				// A failed lookup leaves gain and peak null, but the descriptor is still posted
				// with the playback id.
				if (trackresult.IsSuccess)
				{
					if (trackresult.Value.ReplayGain.HasValue)
					{
						// The reported replay gain is shifted down by 5.0; for example, a
						// ReplayGain of -3.2 gives trackGainDb -8.2.
						trackGainDb = trackresult.Value.ReplayGain.Value - 5.0;
					}
					if (trackresult.Value.Peak.HasValue)
					{
						trackPeakDb = trackresult.Value.Peak.Value;
					}
				}

				var playbackTrackId = id.ToString();
				clientcx.Post(() => cb_result(new JDictionary
				{
					{ "playbackTrackId", playbackTrackId },
					{ "noiseStartMs", noiseStartMs },
					{ "noiseEndMs", noiseEndMs },
					{ "trackGainDb", trackGainDb },
					{ "trackPeakDb", trackPeakDb },
					{ "albumGainDb", albumGainDb },
					{ "albumPeakDb", albumPeakDb },
					{ "hlsPlaylist", hlsPlaylist },
					{ "sourceSignalPath", sourceSignalPath },
					{ "lossyBitrate", lossyBitrate }
				}));
			}
			else if (track.ContentSource == MediaSource.Qobuz || track.ContentSource == MediaSource.KKBOX || track.ContentSource == MediaSource.Zalsabex)
			{
				var libtrack = (track as LibraryTrack);
				var id = TinySooid.Get(libtrack == null ? track.TrackId : libtrack.ServiceTrackId.Value);

				// metadataTrack is read only when the cached track was found.
				var internalTrack = _state.Metadata.GetCachedTrackLite(TinySooid.Get(id), out var metadataTrack);
				if (internalTrack != null)
				{
					if (metadataTrack.trackGain.HasValue)
					{
						trackGainDb = metadataTrack.trackGain.Value;
					}

					if (metadataTrack.trackPeak.HasValue)
					{
						// Gains are used as stored, while peaks go through LinearGainToDbGain
						// before being reported.
						trackPeakDb = metadataTrack.trackPeak.Value.LinearGainToDbGain();
					}

					// Album gain and peak are filled only when the track's album is also in the
					// metadata cache.
					if (_state.Metadata.GetCachedAlbumLite(internalTrack.Album.AlbumId, out var metadataAlbum) != null)
					{
						if (metadataAlbum.albumGain.HasValue)
						{
							albumGainDb = metadataAlbum.albumGain.Value;
						}
						if (metadataAlbum.albumPeak.HasValue)
						{
							albumPeakDb = metadataAlbum.albumPeak.Value.LinearGainToDbGain();
						}
					}
				}

				var playbackTrackId = id.ToString();
				clientcx.Post(() => cb_result(new JDictionary
				{
					{ "playbackTrackId", playbackTrackId },
					{ "noiseStartMs", noiseStartMs },
					{ "noiseEndMs", noiseEndMs },
					{ "trackGainDb", trackGainDb },
					{ "trackPeakDb", trackPeakDb },
					{ "albumGainDb", albumGainDb },
					{ "albumPeakDb", albumPeakDb },
					{ "hlsPlaylist", hlsPlaylist },
					{ "sourceSignalPath", sourceSignalPath },
					{ "lossyBitrate", lossyBitrate }
				}));
			}
			else if (track.ContentSource == MediaSource.MyMedia)
			{
				// A direct cast, so a MyMedia track that is not a LibraryTrack throws
				// InvalidCastException here.
				var libtrack = (LibraryTrack)track;

				noiseStartMs = libtrack.NoiseStartMs;
				noiseEndMs = libtrack.NoiseEndMs;

				trackPeakDb = libtrack.TrackPeak;
				trackGainDb = libtrack.TrackGain;

				albumPeakDb = libtrack.AlbumPeak;
				albumGainDb = libtrack.AlbumGain;

				lossyBitrate = libtrack.LossyBitRate;

				var playbackTrackId = libtrack.TrackId.TinySooidToApi();
				// Describes the source file's format, and it becomes the first stage of the signal
				// path.
				var deviceProfileData = new JDictionary();
				deviceProfileData["type"] = "source";
				// A missing file format is reported as "Unknown", and a null IsDts below as false.
				deviceProfileData["format"] = libtrack.FileFormat?.ToString() ?? "Unknown";
				deviceProfileData["content_source"] = libtrack.ContentSource.ToString();
				deviceProfileData["quality"] = libtrack.IsLossless ? "lossless" : "low";
				deviceProfileData["bitrate"] = libtrack.LossyBitRate;
				deviceProfileData["sample_rate"] = libtrack.SampleRate;
				deviceProfileData["bits_per_sample"] = libtrack.BitsPerSample;
				deviceProfileData["channels"] = libtrack.Channels;
				deviceProfileData["mqa_original_sample_rate"] = libtrack.MQASampleRate;
				deviceProfileData["is_dts"] = libtrack.IsDts ?? false;

				var result = deviceProfileData;

				// Transcoding happens only when a manager is supplied and NeedsTranscode asks for
				// it; otherwise the signal path is just the source entry.
				if (transcodeManager != null && NeedsTranscode(libtrack, quality))
				{
					var backend = this._state.Storage.GetStorageBackendById(libtrack.StorageBackendId);
					// With no storage backend the whole call answers NotFound and no descriptor is
					// sent.
					if (backend == null)
					{
						clientcx.Post(() => cb_result(Base.Status.NotFound));
						return;
					}
					var path = backend.GetLocalPathSync(TinySooid.Get(libtrack.FileKey));

					// The transcode gets the source description, and its HLS playlist and signal
					// path replace the defaults.
					var transcodeResult = await transcodeManager.GetOrCreateTranscode(libtrack.TrackId, quality, path, result);
					hlsPlaylist = transcodeResult.HlsPlaylist;
					sourceSignalPath = transcodeResult.SignalPath;
				}
				else
				{
					sourceSignalPath = new JList { result };
				}
				clientcx.Post(() => cb_result(new JDictionary
				{
					{ "playbackTrackId", playbackTrackId },
					{ "noiseStartMs", noiseStartMs },
					{ "noiseEndMs", noiseEndMs },
					{ "trackGainDb", trackGainDb },
					{ "trackPeakDb", trackPeakDb },
					{ "albumGainDb", albumGainDb },
					{ "albumPeakDb", albumPeakDb },
					{ "hlsPlaylist", hlsPlaylist },
					{ "sourceSignalPath", sourceSignalPath },
					{ "lossyBitrate", lossyBitrate }
				}));
			}
			else
			{
				// Sources not handled above get NotFound.
				clientcx.Post(() => cb_result(Base.Status.NotFound));
				return;
			}
		}

		/// <summary>
		/// The album lookup runs on MediaThread, and the returned task completes from there:
		/// NotFound when the album is missing or not downloadable, otherwise through
		/// FinishGetDownloadInfo, which must set tcs.
		/// </summary>
		public Task<Result<JDictionary>> GetDownloadInfo(long albumid, Quality quality)
		{
			var tcs = new TaskCompletionSource<Result<JDictionary>>();

			MediaThread.Post(() =>
			{
				var album = _library.GetAlbumById(albumid, true, true);
				if (album == null || !album.IsDownloadSupported)
				{
					tcs.SetResult(Base.Status.NotFound);
					return;
				}

				// Copies the tracks into a list before passing them on.
				var localTracks = album.Tracks.ToList();
				FinishGetDownloadInfo(tcs, localTracks, quality);
			});

			return tcs.Task;
		}

		public void GetDeletePreview(IEnumerable<long> mediaids, ClientContext clientcx,
			ResultCallback<IList<DeletePreview>> cb_result)
		{
			if (!EnsureLoaded(clientcx, cb_result))
				return;

			var ret = new List<DeletePreview>();
			var queriedTracks = new HashSet<TrackLite>();
			var queriedAlbums = new HashSet<AlbumLite>();

			foreach (var track in _library.GetTracks(mediaids))
			{
				// Tracks without references, or with FileKey 0, have no file to preview and are
				// skipped silently, as are tracks whose backend is unknown.
				if (!track.HasReferences || track.FileKey == 0)
					continue;

				var backend = this._state.Storage.GetStorageBackendById(track.StorageBackendId);
				if (backend == null)
					continue;

				// PreviewDelete returns a status plus a dictionary, whose token entries are read
				// only in the DeletePrevented case.
				var status = backend.PreviewDelete(TinySooid.Get(track.FileKey), out var dict);

				if (status == DeletePreviewStatus.FileDeleted)
				{
					ret.Add(new DeletePreview { Action = DeleteAction.DeleteFile, Track = track });
				}
				else if (status == DeletePreviewStatus.DeleteDenied)
				{
					// A denied delete yields an entry only on removable storage; on any other
					// backend the track produces no preview.
					if (backend.Type == StorageBackendType.Removable)
					{
						ret.Add(new DeletePreview { Action = DeleteAction.RemoveFromLibrary, Track = track });
					}
				}
				else if (status == DeletePreviewStatus.DeletePrevented)
				{
					// Qobuz and Tidal both map to RemoveFromCatalogFavorites, and KKBOX has its
					// own action; any other backend type gets DeleteAction.None.
					string tokensKey = null;
					var removeAction = DeleteAction.RemoveFromCatalogFavorites;

					if (backend.Type == StorageBackendType.Qobuz)
					{
						tokensKey = "qobuzremovefavorites";
						removeAction = DeleteAction.RemoveFromCatalogFavorites;
					}
					else if (backend.Type == StorageBackendType.KKBOX)
					{
						tokensKey = "kkboxremovefavorites";
						removeAction = DeleteAction.RemoveFromKKBOXFavorites;
					}
					else if (backend.Type == StorageBackendType.Tidal)
					{
						tokensKey = "tidalremovefavorites";
						removeAction = DeleteAction.RemoveFromCatalogFavorites;
					}

					if (tokensKey == null)
					{
						ret.Add(new DeletePreview { Action = DeleteAction.None, Track = track });
						continue;
					}

					// Each token line names a favorited track or album on the streaming service;
					// every track and album is reported at most once for the whole batch.
					foreach (var tokenLine in dict[tokensKey].Split('\n'))
					{
						// Parts are separated by NUL; the first part gives the kind, and an album
						// line carries its service id in the fourth part.
						var tokenParts = tokenLine.Split('\0');
						switch (tokenParts[0])
						{
							case "track":
								// A track line always refers to the track being processed, so
								// repeated track lines add it only once.
								if (queriedTracks.Add(track))
								{
									ret.Add(new DeletePreview { Action = removeAction, Track = track });
								}
								break;
							case "album":
								var albumServiceId = TinySooid.Get(new System.Sooid(tokenParts[3]));
								var album = _library.GetAlbumByServiceId(albumServiceId, false);
								// Albums not found in the library are skipped, and token kinds
								// other than track or album are ignored.
								if (album != null && queriedAlbums.Add(album))
								{
									ret.Add(new DeletePreview { Action = removeAction, Album = album });
								}
								break;
						}
					}
				}
			}

			// The callback is posted once, after every track has been examined.
			clientcx.Post(() => cb_result(ret));
		}

		/// <summary>
		/// Recents must be initialized before the list is built; the list holds at most 100 items
		/// for the given mode and is added to _recents_lists before it is handed to the client.
		/// </summary>
		public void GetRecentsFiltered(Profile profile, string mode, ClientContext clientcx, ResultCallback<DataList<RecentItem>> cb_result)
		{
			if (!EnsureLoaded(clientcx, cb_result))
				return;

			EnsureRecentsInitialized();
			var ret = new RecentsList(_library, profile, 100, mode);
			_recents_lists.Add(ret);
			clientcx.Post(() => cb_result(ret));
		}

		public void GetRecentsFilteredProgressive(Profile profile, string mode, IList<string> langPreferences,
			ClientContext clientcx, ResultCallback<DataList<RecentItem>> cb_result)
		{
			if (!EnsureLoaded(clientcx, cb_result))
				return;

			EnsureRecentsInitialized();
			// Same as GetRecentsFiltered, but the language preferences are also passed to the
			// RecentsList.
			var ret = new RecentsList(_library, profile, 100, mode, langPreferences);
			_recents_lists.Add(ret);
			clientcx.Post(() => cb_result(ret));
		}
	}
}
