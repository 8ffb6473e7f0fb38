/*
 * Builds delete previews for library tracks, carries out the deletions they describe, lists more
 * albums by an album's artist, and forwards daily-picks requests. DeletePreview asks each track's
 * storage backend what a delete would do and turns the answer into one preview per file, track or
 * album. Those previews go into MultiDelete, which groups them by backend, deletes the files,
 * reports analytics and, after a short timer, removes the deleted tracks from the library
 * database. Each public method does its work in a delegate passed to Post and returns its result
 * through clientcx.Post.
 */
using Base;
using MusicDb;
using MessagePack;
using Zalsabex.Analytics;
using Zalsabex.Audio;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.Media;
using Zalsabex.Metadata;
using Eldelin;
using Zalsabex.Storage;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using Debug = Eldelin.Debug;
using DeleteStatus = Zalsabex.Broker.Api.DeleteStatus;
using Status = Base.Status;
using Event = Zalsabex.Analytics.Event;

namespace Zalsabex.Broker.Music;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary
{
	public void DeletePreview(ResultCallback<IList<DeletePreview>> cb_result, IEnumerable<long> mediaids = null)
	{
		Post(delegate (ClientContext clientcx)
		{
			// When EnsureLoaded returns false, nothing further is posted from here, so that call
			// alone decides the reply.
			if (EnsureLoaded(clientcx, cb_result))
			{
				List<DeletePreview> ret = new List<DeletePreview>();
				// These two sets are used only for favorites output, so that a track or album
				// named on several lines is previewed once.
				HashSet<TrackLite> tracksSeen = new HashSet<TrackLite>();
				HashSet<AlbumLite> albumsSeen = new HashSet<AlbumLite>();

				foreach (var libtrack in _library.GetTracks(mediaids))
				{
					// Tracks with no references or no file key have nothing to delete, so they get
					// no preview.
					if (!libtrack.HasReferences || libtrack.FileKey == 0)
					{
						continue;
					}

					var storagebackend = _state.Storage.GetStorageBackendById(libtrack.StorageBackendId);
					if (storagebackend is null)
					{
						continue;
					}

					DeletePreviewStatus status = storagebackend.PreviewDelete(TinySooid.Get(libtrack.FileKey), out var outputs);
					// A "path" output from an Ok preview means a real file would be removed.
					if (status == DeletePreviewStatus.Ok && outputs != null && outputs.ContainsKey("path"))
					{
						ret.Add(new DeletePreview()
						{
							Action = DeleteAction.DeleteFile,
							Track = libtrack,
						});
						continue;
					}

					// An iTunes track can't be deleted from here, and is listed as such; any other
					// backend that refuses leaves the track out.
					if (status == DeletePreviewStatus.NotSupported)
					{
						if (storagebackend.Type == StorageBackendType.ITunes)
						{
							ret.Add(new DeletePreview()
							{
								Action = DeleteAction.ITunesTrackCantDelete,
								Track = libtrack,
							});
						}
						continue;
					}

					// Any status other than Ok means the track cannot be deleted and gets no
					// preview.
					if (status != DeletePreviewStatus.Ok)
					{
						continue;
					}

					// Only Tidal, Qobuz and KKBox set a favorites output key here; any other
					// backend type leaves it null and falls back to a plain file delete below.
					string favoritesOutputAlbum = null!;
					DeleteAction deleteAction = DeleteAction.DeleteFile;
					switch (storagebackend.Type)
					{
						case StorageBackendType.Tidal:
							favoritesOutputAlbum = "tidalremovefavorites";
							deleteAction = DeleteAction.RemoveFromTidal;
							break;
						case StorageBackendType.Qobuz:
							favoritesOutputAlbum = "qobuzremovefavorites";
							deleteAction = DeleteAction.RemoveFromQobuz;
							break;
						case StorageBackendType.KKBox:
							favoritesOutputAlbum = "kkboxremovefavorites";
							deleteAction = DeleteAction.RemoveFromKKBox;
							break;
					}

					if (favoritesOutputAlbum == null)
					{
						ret.Add(new DeletePreview()
						{
							Action = DeleteAction.DeleteFile,
							Track = libtrack,
						});
						continue;
					}

					// Each line of the favorites output is split on NUL characters, and its first
					// column names the item kind. Lines that are neither "track" nor "album" are
					// skipped.
					foreach (string line in outputs[favoritesOutputAlbum].Split('\n'))
					{
						string[] cols = line.Split('\0');

						switch (cols[0])
						{
							case "track":
								{
									// A "track" line always previews the current library track,
									// not an item parsed from the line.
									if (tracksSeen.Add(libtrack))
									{
										ret.Add(new DeletePreview
										{
											Action = deleteAction,
											Track = libtrack
										});
									}

									continue;
								}
							case "album":
								{
									LibraryAlbum? libalbum = null;
									Sooid serviceid = default;

									// The fourth column carries the service album id. It is looked
									// up among library albums by service id; a short or
									// unparseable line only logs a warning.
									if (cols.Length > 3 && Sooid.TryParse(cols[3], out serviceid))
									{
										libalbum = _library.GetAlbumByServiceId(TinySooid.Get(serviceid), false);
									}
									else
									{
										Debug.WriteWarning("[music/edit] {0} returned an unparseable delete preview line: {1}", storagebackend.DisplayName, line);
									}

									// When no library album matches, the removal is shown as the
									// current track, so the user still sees an entry.
									if (libalbum is null)
									{
										if (tracksSeen.Add(libtrack))
										{
											ret.Add(new DeletePreview
											{
												Action = deleteAction,
												Track = libtrack
											});
										}
									}
									else if (albumsSeen.Add(libalbum))
									{
										ret.Add(new DeletePreview
										{
											Action = deleteAction,
											Album = libalbum
										});
									}
								}
								continue;
						}
					}
				}

				clientcx.Post(delegate
				{
					cb_result.Invoke(ret);
				});
			}
		});
	}

	public void AlbumMoreFromArtist(Zalsabex.Broker.Api.AlbumLite album, Sooid profileid, ResultCallback<AlbumMoreFromArtist> cb_result)
	{
		Post(async delegate (ClientContext clientcx)
		{
			// With discovery features off, the call answers NotFound without checking the library.
			if (!_library.State.Config.DiscoveryFeaturesSupported)
			{
				clientcx.Post(delegate
				{
					cb_result(Status.NotFound);
				});
				return;
			}

			AlbumMoreFromArtist ret = new AlbumMoreFromArtist();
			LibraryAlbum? libraryalbum = _library.GetAlbumById(((AlbumBase)album).AlbumId);

			// Various-artists albums and albums not in the library get an empty in-library list,
			// because there is no single artist to match on.
			if (libraryalbum is not null && !libraryalbum.IsVariousArtists)
			{
				// Date order defaults to ascending, as for a browser's Date ordering.
				var order = new AlbumDateOrdering(new SortEnv
				{
					AlbumDatePreference = AlbumDatePreference.ReleaseDate,
				}, true);

				// An album matches when its main performers include the first main performer of
				// this album and it is neither hidden nor banned for this profile.
				List<LibraryAlbum> inLibrary = _library.Albums
					.Where((x) => x.MainPerformers.Contains(libraryalbum.MainPerformers.First()) && !x.IsHidden && !x.GetIsBanned(profileid.GuidData))
					.ToList();
				inLibrary.Sort(order);
				ret.InLibrary = inLibrary
					.Select<LibraryAlbum, AlbumLite>((x) => x)
					.ToDataList();
			}
			else
			{
				ret.InLibrary = EmptyDataList<AlbumLite>.Instance;
			}

			// The timeline lookup runs only when the recommendation context has collections;
			// otherwise the reply depends only on the in-library list.
			if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
			{
				long albumId = album.GetSourceIds().FirstOrDefault();
				// A source id of 0 cannot be looked up, so the reply falls back to the in-library
				// list.
				if (albumId == 0)
				{
					if (ret.InLibrary.Count > 0)
					{
						clientcx.Post(delegate
						{
							cb_result(ret);
						});
					}
					else
					{
						clientcx.Post(delegate
						{
							cb_result(Status.NotFound);
						});
					}
					return;
				}

				var result = await _library.State.Metadata.Discover_AlbumTimelineAlbums(_library.State.Metadata.RecommendationContext, albumId, profileid, ContentPreferencesString);

				if (result.IsSuccess)
				{
					ret.Timeline = result.Value;

					// Timeline albums are mapped onto library albums and filtered by
					// IsRecommendable. Any entry whose source ids include the requested album's id
					// is replaced by the album object the caller passed in.
					ret.Timeline.Albums = _library.MapToLibrary(ret.Timeline.Albums)
						.Where(a => IsRecommendable(profileid, a))
						.Select(a => a.GetSourceIds().Any(x => x == ((AlbumBase)album).AlbumId) ? album : a)
						.ToDataList();

					// The reply succeeds if either list has entries. It is NotFound only when both
					// are empty.
					if (ret.InLibrary.Count > 0 || ret.Timeline.Albums.Count > 0)
					{
						clientcx.Post(delegate
						{
							cb_result(ret);
						});
					}
					else
					{
						clientcx.Post(delegate
						{
							cb_result(Status.NotFound);
						});
					}
				}
				else
				{
					// A failed timeline lookup is not passed on; the in-library list alone decides
					// the reply.
					if (ret.InLibrary.Count > 0)
					{
						clientcx.Post(delegate
						{
							cb_result(ret);
						});
					}
					else
					{
						clientcx.Post(delegate
						{
							cb_result(Status.NotFound);
						});
					}
				}

				return;
			}

			if (ret.InLibrary.Count > 0)
			{
				clientcx.Post(delegate
				{
					cb_result(ret);
				});
			}
			else
			{
				clientcx.Post(delegate
				{
					cb_result(Status.NotFound);
				});
			}
		});
	}

	/// <summary>
	/// Deletes the previewed items, grouped by storage backend, and returns one result per item;
	/// unusable previews are reported as FailedOther.
	/// </summary>
	public void MultiDelete(ResultCallback<IList<DeleteResult>> cb_result, IList<DeletePreview> todelete)
	{
		Post(delegate (ClientContext clientcx)
		{
			if (EnsureLoaded(clientcx, cb_result))
			{
				List<DeleteResult> ret = new List<DeleteResult>();
				Dictionary<IStorageBackend, List<DeletePreview>> deleteMap = new Dictionary<IStorageBackend, List<DeletePreview>>();
				// Counts come from the previews as passed in, so items that later turn out
				// FailedOther are still counted.
				EventManager.Instance.Report(new Event[]
				{
					new Event
					{
						Type = "core.library.tracks_deleted",
						Properties =
						{
							{ "n_tracks", todelete.Count },
							{ "n_tidal_tracks", todelete.Where((d) => d.Track?.ContentSource == MediaSource.Tidal).Count() },
							{ "n_qobuz_tracks", todelete.Where((d) => d.Track?.ContentSource == MediaSource.Qobuz).Count() },
							{ "n_kkbox_tracks", todelete.Where((d) => d.Track?.ContentSource == MediaSource.KKBox).Count() },
							{ "n_local_tracks", todelete.Where((d) => d.Track?.ContentSource == MediaSource.Local).Count() },
							{ "n_tidal_albums", todelete.Where((d) => d.Album?.ContentSource == MediaSource.Tidal).Count() },
							{ "n_qobuz_albums", todelete.Where((d) => d.Album?.ContentSource == MediaSource.Qobuz).Count() },
							{ "n_kkbox_albums", todelete.Where((d) => d.Album?.ContentSource == MediaSource.KKBox).Count() },
							{ "n_local_albums", todelete.Where((d) => d.Album?.ContentSource == MediaSource.Local).Count() }
						}
					}
				});
				foreach (DeletePreview del in todelete)
				{
					// Album previews are grouped under the backend of the album's first track. A
					// preview with neither a library track nor a library album gets no backend, so
					// it is not added to the map.
					IStorageBackend? storagebackend = null;
					if (del.Track is LibraryTrack libtrack)
					{
						storagebackend = _state.Storage.GetStorageBackendById(libtrack.StorageBackendId);
						if (!libtrack.HasReferences || libtrack.FileKey == 0L || storagebackend is null)
						{
							ret.Add(new DeleteResult
							{
								Preview = del,
								Status = DeleteStatus.FailedOther
							});
							continue;
						}
					}
					else if (del.Album is LibraryAlbum libalbum && (!libalbum.HasReferences || libalbum.Tracks.Count == 0 || (storagebackend = _state.Storage.GetStorageBackendById(libalbum.Tracks.First.StorageBackendId)) is null))
					{
						ret.Add(new DeleteResult
						{
							Preview = del,
							Status = DeleteStatus.FailedOther
						});
						continue;
					}

					if (storagebackend != null)
					{
						if (!deleteMap.TryGetValue(storagebackend, out List<DeletePreview> to_delete))
						{
							to_delete = new List<DeletePreview>();
							deleteMap[storagebackend] = to_delete;
						}

						to_delete.Add(del);
					}
				}

				List<long> trackids_to_delete = new List<long>();
				foreach (var kv in deleteMap)
				{
					List<Sooid> files_to_delete = new List<Sooid>();
					IStorageBackend backend = kv.Key;
					List<DeletePreview> previews = kv.Value;
					List<DeletePreview> delete_previews = new List<DeletePreview>();
					List<long> delete_trackids = new List<long>();
					foreach (DeletePreview preview in previews)
					{
						// An album preview expands through GetTracks into its tracks. Each file
						// found adds one entry at the same index to files_to_delete,
						// delete_trackids and delete_previews.
						List<long> mediaids = new List<long>();
						if (preview.Album != null)
						{
							mediaids.Add(preview.Album.AlbumId);
						}

						if (preview.Track != null)
						{
							mediaids.Add(preview.Track.TrackId);
						}

						foreach (LibraryTrack libtrack2 in _library.GetTracks(mediaids))
						{
							if (libtrack2.FileKey != 0)
							{
								files_to_delete.Add(TinySooid.Get(libtrack2.FileKey));
								delete_trackids.Add(libtrack2.TrackId);
								delete_previews.Add(preview);
							}
						}
					}

					Debug.WriteDebug("[library] deleting {0} files from {1}", files_to_delete.Count, backend.DisplayName);
					// di pairs the n-th status from backend.Delete with the n-th file, track id
					// and preview collected above, so those three lists must stay in step.
					int di = 0;
					List<Sooid> backend_successful_deletions = new List<Sooid>();
					// Because this is a set of previews, an album whose several tracks were
					// deleted is reported to analytics once, not once per track.
					HashSet<DeletePreview> backend_albums_deleted = new HashSet<DeletePreview>();
					foreach (Zalsabex.Storage.DeleteStatus res in backend.Delete(files_to_delete))
					{
						ret.Add(new DeleteResult
						{
							Preview = delete_previews[di],
							Status = _Convert(backend, res)
						});
						if (res == Zalsabex.Storage.DeleteStatus.Deleted)
						{
							backend_successful_deletions.Add(files_to_delete[di]);
							backend_albums_deleted.Add(delete_previews[di]);
							trackids_to_delete.Add(delete_trackids[di]);
						}

						di++;
					}

					foreach (DeletePreview album in backend_albums_deleted)
					{
						string? analyticsItemType;
						Sooid? contentId;
						if (album.Album is LibraryAlbum libAlbum2 && libAlbum2.SafeServiceAlbumId != null)
						{
							analyticsItemType = "album";
							contentId = TinySooid.Get(libAlbum2.SafeServiceAlbumId.Value);
						}
						else if (album.Track is LibraryTrack libTrack && libTrack.ServiceTrackId != null)
						{
							analyticsItemType = "track";
							contentId = TinySooid.Get(libTrack.ServiceTrackId.Value);
						}
						else
						{
							continue;
						}

						// Only content from Tidal, Qobuz or KKBox is reported as removed. Other
						// sources are skipped.
						string? analyticsStreamingService = contentId.Value.GetMediaSource() switch
						{
							MediaSource.Tidal => "tidal",
							MediaSource.Qobuz => "qobuz",
							MediaSource.KKBox => "kkbox",
							_ => null
						};

						if (analyticsStreamingService is null)
							continue;

						AnalyticsContextManager.Instance?.Report("library.content_changed", new Dictionary<string, PropertyValue>
						{
							["action"] = "removed",
							["content_type"] = analyticsItemType,
							[$"{analyticsItemType}_id"] = contentId.Value.ToString(),
							["library_source"] = "in_app",
							["streaming_service"] = analyticsStreamingService
						}, AnalyticsSurface.Core);
					}

					// Only files the backend confirmed as Deleted are passed to FakeDelete.
					_storagemanager.FakeDelete(backend.UniqueId, backend_successful_deletions);
				}

				if (trackids_to_delete.Count > 0)
				{
					// Database removal runs in a one-shot timer 50 ms later, after the callback
					// below has been posted.
					CallingThread.Current.AddOneShotTimer(50L, delegate
					{
						int count = 0;
						_library.Env.ForceDirty();
						foreach (long trackid in trackids_to_delete)
						{
							// Only ids of type BrokerTrack are removed from the database and the
							// in-memory library. Other ids still count toward the flush batch.
							if (TinySooid.GetType(trackid) == SooidType.BrokerTrack)
							{
								LibraryTrack trackById = _library.GetTrackById(trackid);
								_library.Database.DeleteTrack(TinySooid.Get(trackid));
								trackById?.Delete(_library.Env);
							}

							count++;
							// The database is flushed every 2000 ids. For example, 4500 ids give
							// flushes after the 2000th and 4000th, and the last 500 are left to
							// later writes.
							if (count == 2000)
							{
								count = 0;
								_library.Database.Flush();
							}
						}
					});
				}

				clientcx.Post(delegate
				{
					cb_result(ret);
				});
			}
		});
	}

	/// <summary>
	/// The daily picks boxes, as GetDailyPicks builds them.
	/// </summary>
	public void DailyPicks(ResultCallback<DataList<DailyPicksBox>> cb_result, DailyPicksParameters parameters, Sooid profileid)
	{
		// The callback is passed straight through, so this method posts nothing itself and the
		// reply comes from GetDailyPicks.
		GetDailyPicks(profileid, parameters, cb_result);
	}
}
