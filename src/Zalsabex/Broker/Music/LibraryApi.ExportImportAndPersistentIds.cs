/*
 * Each method posts its work to the library's own thread with Post and hands the result back by
 * posting the callback to the caller's ClientContext, so callbacks never run on the library
 * thread. All of them except ImportTracks first call EnsureLoaded and return early when it fails.
 * Export builds a local file path and an HTTP path for each library track. The extended-info
 * methods wait on _GetPath and then join tags and lite data read from the database. The
 * persistent-ID methods map batches of library objects to persistent IDs, dropping any entry that
 * cannot be resolved.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using MusicDb;
using System.Linq;

namespace Zalsabex.Broker.Music
{
	public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
	{
		/// <summary>
		/// Every element of tracks must be a LibraryTrack, since it is cast directly. The result
		/// keeps input order after entries with neither path are removed.
		/// </summary>
		void LocalLibrary.ExportTracks(IEnumerable<TrackBase> tracks, string target_prefix, Service<BrokerService> service, ResultCallback<IList<TrackExportInfo>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				//one to one naming
				List<TrackExportInfo> ret = new List<TrackExportInfo>();
				foreach (TrackBase utrack in tracks)
				{
					LibraryTrack libtrack = (LibraryTrack)utrack;
					// The backend lookup may return null. FilePath is then null through the ?.
					// operator, while HttpPath is still built from the backend id alone.
					var storage = _state.Storage.GetStorageBackendById(libtrack.StorageBackendId);
					var sooid = TinySooid.Get(libtrack.FileKey);

					// HttpPath is a plain concatenation, for example "/file/" + 3 + "/" + the
					// encoded key + the fake extension, so it is always a non-null string whether
					// or not the backend exists.
					var info = new TrackExportInfo
					{
						Track = libtrack,
						FilePath = storage?.GetLocalPathSync(sooid),
						HttpPath = "/file/" + libtrack.StorageBackendId + "/" + Sooid.Encode(sooid) + _FakeFileExtension(libtrack.FileFormat),
					};

					//one to many naming if we want to handle repeat tracks nicer.
					foreach (TrackExportInfo dupe in info.DuplicateTracks)
					{
						// Each duplicate gets its paths built the same way as the main track, but
						// from its own backend and file key.
						LibraryTrack duplibtrack = (LibraryTrack)dupe.Track;
						IStorageBackend dupestorage = _state.Storage.GetStorageBackendById(duplibtrack.StorageBackendId);
						var dupesooid = TinySooid.Get(duplibtrack.FileKey);
						dupe.FilePath = dupestorage?.GetLocalPathSync(dupesooid);
						dupe.HttpPath = "/file/" + duplibtrack.StorageBackendId + "/" + Sooid.Encode(dupesooid) + _FakeFileExtension(duplibtrack.FileFormat);
					}
					// Duplicates are filtered here, before the main entry is added, so the later
					// RemoveAll only has to look at top-level entries.
					info.DuplicateTracks = info.DuplicateTracks.Where(x => (x.FilePath != null || x.HttpPath != null)).ToList();

					ret.Add(info);
				}

				//remove export infos that do not have either a file path or a backup httppath.
				ret.RemoveAll(x => x.FilePath == null && x.HttpPath == null);
				// The list is handed over to the client context, and the library thread does not
				// touch it afterwards.
				clientcx.Post(delegate()
				{
					cb_result(ret);
				});
			});
		}

		/// <summary>
		/// No EnsureLoaded check is made here. Each candidate gets one status in input order, with
		/// Success set to false.
		/// </summary>
		void LocalLibrary.ImportTracks(IEnumerable<ImportCandidate> tracks, ResultCallback<IList<ImportCandidateStatus>> cb_result)
		{
			Post(delegate(ClientContext rcx)
			{
				List<ImportCandidateStatus> ret = new List<ImportCandidateStatus>();
				foreach (ImportCandidate candidate in tracks)
					ret.Add(new ImportCandidateStatus
					{
						Candidate = candidate,
						Success = false,
					});

				rcx.Post(delegate()
				{
					cb_result(ret);
				});
			});
		}

		/// <summary>
		/// The NotFound or success callback is posted from inside the _GetPath callback, so the
		/// reply waits until _GetPath completes.
		/// </summary>
		void GetExtendedTrack(Int64 trackid, ExtendedTrackInfoIntent intent, ResultCallback<ExtendedTrackInfo> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;


				var librarytrack = _library.GetTrackById(trackid);
				if (librarytrack != null)
				{
					this._GetPath(librarytrack, delegate(string display_path, string local_path)
					{
						MultiDictionary<string, string> tags = null;
						// Display intent returns display-cleaned tags for file-sourced tracks
						// only; any other intent returns raw tags whatever the source.
						if (intent == ExtendedTrackInfoIntent.Display)
						{
							// Tags are keyed by TinySooid.Get(TrackId), while lite data below is
							// keyed by the raw TrackId. With Display intent, a track that is not
							// Local gets null tags.
							if (librarytrack.ContentSource == MediaSource.Local && _library.Database.TryGetTags(TinySooid.Get(librarytrack.TrackId), out tags))
								tags = Zalsabex.Extensions.CleanFileTagsForDisplay(tags);
							else
								tags = null;
						}
						else
						{
							if (!_library.Database.TryGetTags(TinySooid.Get(librarytrack.TrackId), out tags))
								tags = null;
						}

						TrackLiteData litedata;
						// A track with no lite data still yields NotFound, even though the track
						// itself was found.
						if (_library.Database.TryGetValue(librarytrack.TrackId, out litedata))
						{
							var extinfo = new LibraryTrackExtendedInfo(librarytrack
								, display_path
								, local_path
								, litedata
								, tags
							);
							clientcx.Post(delegate()
							{
								cb_result(extinfo);
							});
						}
						else
							clientcx.Post(delegate()
							{
								cb_result(Status.NotFound);
							});
					});
				}
				else
				{
					clientcx.Post(delegate()
					{
						cb_result(Status.NotFound);
					});
				}
			});
		}

		void LocalLibrary.GetExtendedTracks(Int64[] trackids, ExtendedTrackInfoIntent intent, ResultCallback<IList<ExtendedTrackInfo>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				// The extra count stops the callback from firing until the loop has finished, even
				// if _GetPath completes synchronously. With two ids, remaining starts at 3. The
				// two per-track finish calls bring it to 1, and the final finish at the end brings
				// it to 0 and posts. With no ids, it starts at 1 and posts an empty list at once.
				var remaining = trackids.Count() + 1;//+1 for the final callback
				var ret = new List<ExtendedTrackInfo>();

				Thunk finish = delegate()
				{
					--remaining;
					if (remaining == 0)
					{
						clientcx.Post(delegate()
						{
							cb_result(ret);
						});
					}
				};

				foreach (var trackid in trackids)
				{
					var librarytrack = _library.GetTrackById(trackid);
					if (librarytrack != null)
					{
						_GetPath(librarytrack, delegate(string display_path, string local_path)
						{
							// Unlike the single-track version, missing tags become an empty
							// dictionary rather than null.
							MultiDictionary<string, string> tags = null;
							if (intent == ExtendedTrackInfoIntent.Display)
							{
								if (librarytrack.ContentSource == MediaSource.Local && _library.Database.TryGetTags(TinySooid.Get(librarytrack.TrackId), out tags))
									tags = Zalsabex.Extensions.CleanFileTagsForDisplay(tags);
								else
									tags = new MultiDictionary<string, string>();
							}
							else
							{
								if (!_library.Database.TryGetTags(TinySooid.Get(librarytrack.TrackId), out tags))
									tags = new MultiDictionary<string, string>();
							}

							TrackLiteData litedata;
							if (_library.Database.TryGetValue(librarytrack.TrackId, out litedata))
							{
								var extinfo = new LibraryTrackExtendedInfo(librarytrack
									, display_path
									, local_path
									, litedata
									, tags
								);
								// Tracks without lite data, and unknown ids, are left out. The
								// list can therefore be shorter than trackids, and entries appear
								// in the order the _GetPath callbacks run.
								ret.Add(extinfo);
							}

							finish();
						});
					}
					else
					{
						// An unknown id still has to call finish, or remaining would never reach
						// zero and the callback would never fire.
						finish();
					}
				}

				// This is the extra decrement reserved by the +1 above.
				finish();
			});
		}

		void LocalLibrary.GetTracksForAlbum(AlbumBase albumid, ResultCallback<IList<TrackLite>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				var album = _library.GetAlbumById(albumid.AlbumId);
				if (album == null)
				{
					clientcx.Post(delegate()
					{
						cb_result(Status.NotFound);
					});
				}
				else
				{
					// Null slots in TracksInOrder are dropped here. GetTracksForAlbumFull keeps
					// them, so its list can contain null entries.
					var tracks = album.TracksInOrder.Where(x => x != null).Select(x => (TrackLite)x).ToList();
					clientcx.Post(delegate()
					{
						cb_result(tracks);
					});
				}
			});
		}

		void LocalLibrary.GetTracksForAlbumFull(AlbumBase albumid, ResultCallback<IList<TrackLite>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				var album = _library.GetAlbumById(albumid.AlbumId);
				if (album == null)
				{
					clientcx.Post(delegate()
					{
						cb_result(Status.NotFound);
					});
				}
				else
				{
					// Casting a null slot yields a null TrackLite, so gaps keep their position in
					// the list.
					var tracks = album.TracksInOrder.Select(x => (TrackLite)x).ToList();
					clientcx.Post(delegate()
					{
						cb_result(tracks);
					});
				}
			});
		}

		void Api.Library.GetTrackEditInfo(AlbumBase albumid, ResultCallback<IList<TrackEditInfo>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				var album = _library.GetAlbumById(albumid);
				if (album == null)
				{
					clientcx.Post(delegate()
					{
						cb_result(Status.NotFound);
					});
				}
				else
				{
					var ret = new List<TrackEditInfo>();
					// This iterates album.Tracks, not TracksInOrder, so nothing here forces album
					// order.
					foreach (var t in album.Tracks)
					{
						// Edit info is computed for each track against the whole library.
						var tedit = LibraryEditInfo.Compute(_library, t);
						ret.Add(tedit);
					}

					clientcx.Post(delegate()
					{
						cb_result(ret);
					});
				}
			});
		}

		void GetGenres(IEnumerable<string> genres, ResultCallback<IList<GenreLite>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				// results stays null only when the query throws, and that case reports NotFound.
				// Names with no matching genre are filtered out, so an input of unknown names
				// still succeeds with an empty array.
				GenreLite[] results = null;
				try
				{
					results = genres
						.Select(x => _library.GetGenre(x))
						.Where(x => x != null)
						.ToArray();
				}
				catch (Exception ex)
				{
					Base.Log.WriteException("Exception when trying to get genres: " + string.Join(", ", genres), ex);
				}

				if (results != null)
				{
					clientcx.Post(delegate()
					{
						cb_result(results);
					});
				}
				else
					clientcx.Post(delegate()
					{
						cb_result(Status.NotFound);
					});
			});
		}

		void Api.Library.GetPersistentAlbumIds(IEnumerable<AlbumBase> albums, ResultCallback<IList<PersistentAlbumId>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				// Null inputs are skipped and unresolved albums are dropped. Distinct then merges
				// equal IDs, so the output may be shorter than the input and is not aligned with
				// it by index.
				var ret = SkipNullBatchElements(albums)
					.Select(x => _GetPersistentAlbumId(x))
					.Where(x => x != null)
					.Distinct()
					.ToList();

				clientcx.Post(delegate()
				{
					cb_result(ret);
				});
			});
		}

		void Api.Library.GetPersistentTrackIds(IEnumerable<TrackBase> tracks, ResultCallback<IList<PersistentTrackId>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				// The same pipeline as for albums. Two tracks that map to an equal persistent ID
				// produce a single entry.
				var ret = SkipNullBatchElements(tracks)
					.Select(x => _GetPersistentTrackId(x))
					.Where(x => x != null)
					.Distinct()
					.ToList();

				clientcx.Post(delegate()
				{
					cb_result(ret);
				});
			});
		}

		void Api.Library.GetPersistentPerformerIds(IEnumerable<PerformerBase> performers, ResultCallback<IList<PersistentPerformerId>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				// The same pipeline again, using _GetPersistentPerformerId, with unresolved and
				// duplicate results removed.
				var ret = SkipNullBatchElements(performers)
					.Select(x => _GetPersistentPerformerId(x))
					.Where(x => x != null)
					.Distinct()
					.ToList();

				clientcx.Post(delegate()
				{
					cb_result(ret);
				});
			});
		}

		void Api.Library.GetPersistentWorkIds(IEnumerable<WorkBase> works, ResultCallback<IList<PersistentWorkId>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				// The same pipeline again, using _GetPersistentWorkId.
				var ret = SkipNullBatchElements(works)
					.Select(x => _GetPersistentWorkId(x))
					.Where(x => x != null)
					.Distinct()
					.ToList();

				clientcx.Post(delegate()
				{
					cb_result(ret);
				});
			});
		}

		void Api.Library.GetPersistentPerformanceIds(IEnumerable<PerformanceBase> performances, ResultCallback<IList<PersistentPerformanceId>> cb_result)
		{
			Post(delegate(ClientContext clientcx)
			{
				if (!this.EnsureLoaded(clientcx, cb_result))
					return;

				// Performances are first looked up in the library and skipped if missing.
				// ToPersistentId can itself return null, so a second null filter follows before
				// Distinct.
				var ret = SkipNullBatchElements(performances)
					.Select(x => _library.GetPerformanceById(x.PerformanceId, true))
					.Where(x => x != null)
					.Select(x => x.ToPersistentId())
					.Where(x => x != null)
					.Distinct()
					.ToList();

				clientcx.Post(delegate()
				{
					cb_result(ret);
				});
			});
		}
	}
}
