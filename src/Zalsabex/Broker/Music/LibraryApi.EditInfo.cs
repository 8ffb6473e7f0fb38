using Base;

using MusicDb;
using Zalsabex.Analytics;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex.Http;
using System.Collections.Immutable;

using ApiTrack = Zalsabex.Broker.Api.Track;
using ApiWork = Zalsabex.Broker.Api.Work;
using ApiGenre = Zalsabex.Broker.Api.Genre;
using ApiTrackEditInfo = Zalsabex.Broker.Api.TrackEditInfo;
using ApiGenreEditInfo = Zalsabex.Broker.Api.GenreEditInfo;
using ApiWorkEditInfo = Zalsabex.Broker.Api.WorkEditInfo;
using ApiPerformance = Zalsabex.Broker.Api.Performance;
using ApiPerformanceEditInfo = Zalsabex.Broker.Api.PerformanceEditInfo;
using ApiPerformer = Zalsabex.Broker.Api.Performer;
using ApiPerformerLite = Zalsabex.Broker.Api.PerformerLite;
using ApiPerformerEditInfo = Zalsabex.Broker.Api.PerformerEditInfo;
using ApiPerformerMappingEditInfo = Zalsabex.Broker.Api.PerformerMappingEditInfo;
using ApiAlbumBase = Zalsabex.Broker.Api.AlbumBase;
using ApiAlbum = Zalsabex.Broker.Api.Album;
using ApiAlbumEditInfo = Zalsabex.Broker.Api.AlbumEditInfo;
using ApiAlbumEditInfoParameters = Zalsabex.Broker.Api.AlbumEditInfoParameters;
using ApiTrackBase = Zalsabex.Broker.Api.TrackBase;
using ApiWorkBase = Zalsabex.Broker.Api.WorkBase;
using ApiPerformanceBase = Zalsabex.Broker.Api.PerformanceBase;
using ApiPerformerBase = Zalsabex.Broker.Api.PerformerBase;

using Playlist = Zalsabex.Broker.Api.Playlist;
using PlaylistType = Zalsabex.Broker.Api.PlaylistType;
using ApiPlaylistItem = Zalsabex.Broker.Api.PlaylistItem;
using Result = Base.Result;
using Debug = Eldelin.Debug;
using ApiGenreMappingEditInfo = Zalsabex.Broker.Api.GenreMappingEditInfo;
using ApiGenreMapping = Zalsabex.Broker.Api.GenreMapping;
using Zalsabex.Broker.Api;

using RescorePlaylistResults = System.Collections.Generic.List<PetitSearch.Hit<Zalsabex.Broker.Music.RescorePlaylistDocument>>;
using Zalsabex.Search;

namespace Zalsabex.Broker.Music
{
	using Event = Zalsabex.Analytics.Event;
	/// <summary>
	/// The main API the Broker uses for handling user requests.
	/// </summary>
	public partial class LibraryApi:SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
	{
		#region Genre Mapping & Organization

		/// <summary>
		/// Builds a fresh in-memory index over every playlist on each call and returns at most ten
		/// hits, best first. Nothing is cached, so the cost grows with the number of playlists each
		/// time this runs.
		/// </summary>
		private async Task<RescorePlaylistResults> ComputePlaylists(string query, bool useSpellingCorrection)
		{
			var allPlaylists = _library.PlaylistManager.AllPlaylists;

			// ItemCountScore uses the natural log of one plus the item count, so larger playlists
			// rank a little higher but with shrinking gains. A playlist with no items or an
			// unknown count scores 0, one with 9 items scores about 2.30, and one with 99 items
			// scores about 4.61.
			var playlistDocs =
				allPlaylists
					.Select(playlist => new RescorePlaylistDocument
						{
							Id = playlist.PlaylistId.ToString(),
							Name = playlist.Name,
							ItemCountScore = Math.Log(1 + (playlist.ItemCount ?? 0)),
							 Playlist = playlist
						}
					).ToList()
				;

			var playlistIndex = PetitSearch.SearchIndex<RescorePlaylistDocument>.Create(true, useSpellingCorrection);
			await playlistIndex.IndexDocuments(playlistDocs, CancellationToken.None);

			// The spelling-correction flag is passed both when the index is created and in the
			// request, so the two settings always match.
			var response = await
				playlistIndex.Search(new PetitSearch.SearchRequest(query, Size: 10, UseSpellingCorrection: useSpellingCorrection));

			return response.Hits.ToList();
		}


		/// <summary>
		/// Initializes the instant search event for analytics from the API results.
		/// </summary>
		/// <param name="searchResults">The search results being served to the user.</param>
		/// <param name="clientTrace">The timings for that search.</param>
		/// <param name="apiResult">The API response object.</param>
		/// <returns>An initialized InstantSearchEvent for reporting.</returns>
		private InstantSearchEvent InitInstantSearchEvent(string terms, UnifiedAutocompleteSearchResults searchResults, SearchTrace clientTrace, InstantSearchResult apiResult)
		{
			// StartTimeUtc is taken when the event is built, not when the search started.
			// ResponseTimeInMs comes from the client trace instead.
			return new InstantSearchEvent
			{
				Query = terms,
				Collections = _library.State.Metadata.StreamingContext.Collections.ToArray(),
				IsClassical = apiResult.ApiResponse.IsClassical,
				StartTimeUtc = DateTime.UtcNow,
				ResponseTimeInMs = clientTrace.TotalElapsedInMs,
				ClientTrace = clientTrace,
				TestGroup = apiResult.ApiResponse.TestGroup,
				Results = searchResults.AutocompleteResults.Select((x, position) => 
					new Api.InstantSearchResult
					{
						AutocompleteResult = x,
						Position = position,
						Queries = x.Queries?.ToList() ?? new List<string>()
					}).
					ToArray()
					,
			};
		}

		/// <summary>
		/// Returns a new, empty instance on every read, so callers may change it without affecting
		/// each other.
		/// </summary>
		private static UnifiedAutocompleteSearchResults EmptyAutocompleteResults
		{
			get
			{
				return new UnifiedAutocompleteSearchResults
					{
						AutocompleteResults = new List<AutocompleteResult>().ToDataList(),
					};
			}
		}

		#endregion

		#region Performer-performance mapping

		public bool IsPerformerMappingSupported
		{
			get { return true; }
		}

		public void GetPerformerMappingEditInfo(Base.ResultCallback<ApiPerformerMappingEditInfo> cb_result)
		{
			Post(clientcx =>
				{
					var ret = new ApiPerformerMappingEditInfo();

					foreach (var mapping in _library.GetExplicitPerformerMappings())
					{
						ret.Mappings.Add(new Zalsabex.Broker.Api.PerformerMappingInfo
						{
							SourcePerformer = mapping.Item1,
							TargetPerformer = mapping.Item2
						});
					}

					clientcx.Post(() => cb_result.Invoke(ret));
				});
		}

		public void EditPerformerMappings(PerformerMappingEdit edit, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				// Each count is reported as null when its list is empty rather than as 0, so an
				// edit that only adds or only removes leaves the other property unset.
				EventManager.Instance.Report(new Analytics.Event
				{
					Type = "core.library.edit",
					Properties =
					{
						{ "n_performer_mappings_added", edit.AddMappings.Count == 0 ? (int?) null : edit.AddMappings.Count },
						{ "n_performer_mappings_removed", edit.RemoveMappings.Count == 0 ? (int?) null : edit.RemoveMappings.Count }
					}
				});

				// Removals run before additions. A mapping that is removed and added again in the
				// same edit therefore ends up added.
				foreach (var performerId in edit.RemoveMappings)
				{
					var performer = _library._GetPerformerByIdUnmapped(performerId.PerformerId, false);

					// If not found, something greatly changed since the client
					// received the edit info.  Just skip this mapping edit.
					if (performer == null) continue;

					{
						MusicDb.PerformerOverlay overlay;

						var tsooid = TinySooid.Get(performerId.PerformerId);

						if (_library.Database.TryGetValue(tsooid, out overlay, true))
						{
							// The stored overlay is cloned before it is changed, so the database
							// copy is only replaced through UpdatePerformer and never edited in
							// place.
							overlay = (MusicDb.PerformerOverlay)overlay.Clone();
							overlay.PerformerMapping = null;

							_library.UpdatePerformer(null, null, overlay, true);
							Debug.WriteInfo($"[rm] update overlay {overlay}");
						}

						// Clears the mapping on every other source id of the same performer as
						// well, so no alias keeps pointing at the old target. The requested id is
						// skipped because it was handled above.
						foreach (var id in performer.SourceIds)
						{
							if (id == performerId.PerformerId) continue;

							// Source ids that no longer resolve to a performer are skipped, and so
							// are ids that have no stored overlay.
							if (_library._GetPerformerByIdUnmapped(id, false) != null)
							{
								var overlay_id = TinySooid.Get(id);

								if (_library.Database.TryGetValue(overlay_id, out overlay, true))
								{
									overlay = (MusicDb.PerformerOverlay)overlay.Clone();
									overlay.PerformerMapping = null;

									_library.UpdatePerformer(null, null, overlay, true);
									Debug.WriteInfo($"[rm] update overlay {overlay}");
								}
							}
						}
					}
				}

				foreach (var mapping in edit.AddMappings)
				{
					var originalPerformer = _library._GetPerformerByIdUnmapped(mapping.SourcePerformer.PerformerId, false);
					var newPerformer = _library._GetPerformerByIdUnmapped(mapping.TargetPerformer.PerformerId, false);

					// Likewise, here, if either is not found, something greatly changed for the
					// better, and this edit isn't relevant any more - just ignore it.
					if (originalPerformer == null || newPerformer == null) continue;

					var originalPerformerTSooid = TinySooid.Get(mapping.SourcePerformer.PerformerId);
					var newPerformerTSooid = TinySooid.Get(mapping.TargetPerformer.PerformerId);

					MusicDb.PerformerOverlay overlay;

					// Reuses a clone of the existing overlay so its other fields are kept. Only
					// when there is none is a new overlay created, carrying nothing but the id and
					// the mapping.
					if (_library.Database.TryGetValue(originalPerformerTSooid, out overlay, true))
					{
						overlay = (MusicDb.PerformerOverlay)overlay.Clone();
					}
					else
					{ 
						overlay = new MusicDb.PerformerOverlay { PerformerId = originalPerformerTSooid };
					}

					overlay.PerformerMapping = newPerformerTSooid;

					Debug.WriteInfo($"[add] update overlay {overlay}");
					_library.UpdatePerformer(null, null, overlay, true);
				}
				// Reports success even when some mapping edits were skipped because a performer
				// could not be found.
				clientcx.Post(() => cb_result.Invoke(Base.Status.Success));
			});
		}

		#endregion //Performer-performance mapping

		#region Work-performance mapping

		public bool IsWorkMappingSupported
		{
			get { return true; }
		}

		public void GetWorkMappingEditInfo(Base.ResultCallback<WorkMappingEditInfo> cb_result)
		{
			Post(clientcx =>
			{
				var ret = new WorkMappingEditInfo();

				foreach (var mapping in _library.GetExplicitWorkMappings())
				{
					ret.Mappings.Add(new WorkMappingInfo
					{
						SourceWork = mapping.Item1,
						TargetWork = mapping.Item2
					});
				}

				clientcx.Post(() => cb_result.Invoke(ret));
			});
		}

		public void EditWorkMappings(WorkMappingEdit edit, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				EventManager.Instance.Report(new Analytics.Event
				{
					Type = "core.library.edit",
					Properties =
					{
						{ "n_work_mappings_added", edit.AddMappings.Count == 0 ? (int?) null : edit.AddMappings.Count },
						{ "n_work_mappings_removed", edit.RemoveMappings.Count == 0 ? (int?) null : edit.RemoveMappings.Count }
					}
				});

				// Same rules as the performer mappings: removals first, aliases cleared too,
				// overlays cloned before they are changed.
				foreach (var sourceWorkId in edit.RemoveMappings)
				{
					var sourceWork = _library._GetWorkByIdUnmapped(sourceWorkId.WorkId, false);

					// If not found, something greatly changed since the client
					// received the edit info.  Just skip this mapping edit.
					if (sourceWork == null) continue;

					{ // remove the mapping from the source work and any of its aliases
						MusicDb.WorkOverlay overlay;

						var tsooid = TinySooid.Get(sourceWorkId.WorkId);

						if (_library.Database.TryGetValue(tsooid, out overlay, true))
						{
							overlay = (MusicDb.WorkOverlay)overlay.Clone();
							overlay.WorkMapping = null;

							_library.UpdateWork(null, null, overlay);
						}

						foreach (var id in sourceWork.SourceIds)
						{
							if (id == sourceWorkId.WorkId) continue;

							if (_library._GetWorkByIdUnmapped(id, false) != null)
							{
								var overlay_id = TinySooid.Get(id);

								if (_library.Database.TryGetValue(overlay_id, out overlay, true))
								{
									overlay = (MusicDb.WorkOverlay)overlay.Clone();
									overlay.WorkMapping = null;

									_library.UpdateWork(null, null, overlay);
								}
							}
						}
					}
				}

				// A new WorkOverlay holds only the id and the mapping. An existing one keeps its
				// other fields.
				foreach (var mapping in edit.AddMappings)
				{
					var originalWork = _library._GetWorkByIdUnmapped(mapping.SourceWork.WorkId, false);
					var newWork = _library._GetWorkByIdUnmapped(mapping.TargetWork.WorkId, false);

					// Likewise, here, if either is not found, something greatly changed for the
					// better, and this edit isn't relevant any more - just ignore it.
					if (originalWork == null || newWork == null) continue;

					var originalWorkTSooid = TinySooid.Get(mapping.SourceWork.WorkId);
					var newWorkTSooid = TinySooid.Get(mapping.TargetWork.WorkId);

					MusicDb.WorkOverlay overlay;

					if (_library.Database.TryGetValue(originalWorkTSooid, out overlay, true))
					{
						overlay = (MusicDb.WorkOverlay)overlay.Clone();
					}
					else
					{
						overlay = new MusicDb.WorkOverlay { WorkId = originalWorkTSooid };
					}

					overlay.WorkMapping = newWorkTSooid;

					_library.UpdateWork(null, null, overlay);
				}
				// Success is reported even if every entry in the edit was skipped.
				clientcx.Post(() => cb_result.Invoke(Base.Status.Success));
			});
		}

		#endregion //Work-performance mapping

		#region Local genre mapping

		/// <summary>
		/// The caller must pass a box whose ZalsabexAlbumId has a value, because Value is read
		/// without a check. The replaced_* properties are added only when a previous link is given.
		/// </summary>
		static Event _DiscIdentifiedEvent(LibraryAlbum box, int medianumber, long linkedalbumid, DiscLinkInfo? before)
		{
			var ev = new Event
			{
				Type = "core.library.boxset_disc_identified",
				Properties =
				{
					{ "box_zalsabex_album_id", TinySooid.Get(box.ZalsabexAlbumId.Value).ToString() },
					{ "box_album_ids", String.Join(",", box.SourceIds.Select(x => TinySooid.Get(x).ToString())) },
					{ "media_number", medianumber },
					{ "disc_count", box.DiscList.Count },
					{ "linked_album_id", TinySooid.Get(linkedalbumid).ToString() }
				}
			};

			if (before.HasValue)
			{
				ev.Properties["replaced_album_id"] = TinySooid.Get(before.Value.AlbumId).ToString();
				ev.Properties["replaced_link_source"] = before.Value.Source.ToString();
			}

			return ev;
		}


		/// <summary>
		/// Does any work that should happen at the end of a mutation after the transaction
		/// has been completed.
		/// </summary>
		private void EditEndMutation()
		{
			// The flag is written and OnChanged raised only when the supported state actually
			// changes, so repeated mutations with no change send no notifications.
			bool isSupported = _library.IsAvailable && _library.Settings.UseLocalGenres;

			if (isSupported != _is_genre_mapping_supported)
			{
				// The barrier comes before the field write, so readers going through Read see a
				// consistent value.
				WriteBarrier();
				_is_genre_mapping_supported = isSupported;
				OnChanged();
			}
		}

		/// <summary>
		/// True if the current library supports user-level genre mapping.
		/// </summary>
		public bool IsGenreMappingSupported
		{
			get { return Read(self => self._is_genre_mapping_supported); }
		}

		/// <summary>
		/// Retrieves the available genre names for mapping to native genres.
		/// </summary>
		/// <remarks>
		/// This includes all the unmapped local genre names found on albums and genre names from
		/// the mapping database that have not otherwise been used yet.
		/// </remarks>
		/// <param name="cb_result">The callback for the response.</param>
		public void GetGenreMappingEditInfo(Base.ResultCallback<ApiGenreMappingEditInfo> cb_result)
		{
			Post(clientcx =>
			{
				var ret = new ApiGenreMappingEditInfo();

				// Record where we've added a genre name to the ret list so we don't add duplicates.
				var retset = new HashSet<string>(LibraryGenre.NameComparer);

				// All genre names that we add the to the mapping names list go in an extra list
				// so we can sort the list before returning it to the caller.
				var retlist = new List<string>();

				// Go through every album in the library and gather up all the unmapped local genre names.
				foreach (var album in _library.Index.Albums)
				{
					foreach (var unmapped in album.UnmappedLocalGenres)
					{
						// Blank names are dropped, and the set uses the genre name comparer, so
						// names that differ only in ways that comparer ignores appear once. The
						// first spelling met is the one kept.
						if (!String.IsNullOrWhiteSpace(unmapped) && retset.Add(unmapped))
						{
							retlist.Add(unmapped);
						}
					}
				}

				// Add genre names in the mapping database that aren't already in the list.
				foreach (var mapping in _library.GenreMappings.AllMappings)
				{
					if (!String.IsNullOrWhiteSpace(mapping.LocalGenre) && retset.Add(mapping.LocalGenre))
					{
						retlist.Add(mapping.LocalGenre);
					}
				}

				// Sort the list before we generate the edit info list entries.

				retlist.Sort(LibraryGenre.NameComparer);

				// Assemble the returned list entry.  Note that the "mapped" list entry might be
				// null if there's mapping missing for the genre name.

				foreach (var localname in retlist)
				{
					// Try to map what we have.  If the mapping returns true,
					// it means that the name was found in the mapping database.
					// Otherwise we can use the local genre to find a native
					// genre that might have a direct name match.

					var localGenre = _library.GetGenre(localname);

					Api.GenreLite mappedGenre;
					string mappedNative;

					// A name counts as edited only when the mapping database knows it. A known
					// mapping whose native name is null gives a null Genre, meaning it was
					// explicitly left unmapped rather than falling back to the local genre.
					bool isMapped = _library.GenreMappings.TryMapGenre(localname, out mappedNative);

					if (!isMapped)
					{
						mappedGenre = localGenre;
					}
					else
					{
						mappedGenre = mappedNative == null ? null : _library.GetGenre(mappedNative);
					}

					var info = new GenreMappingInfo
					{
						LocalGenre = localGenre,
						Genre = mappedGenre,
						IsEdited = isMapped
					};

					ret.Mappings.Add(info);
				}

				clientcx.Post(() => cb_result.Invoke(ret));
			});
		}

		/// <summary>
		/// Edits the currently downloaded library's genre mappings.
		/// </summary>
		public void EditGenreMappings(GenreMappingEdit edit, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				EventManager.Instance.Report(new Analytics.Event
				{
					Type = "core.library.edit",
					Properties =
					{
						{ "n_genre_mappings_added", edit.AddMappings.Count == 0 ? (int?) null : edit.AddMappings.Count },
						{ "n_genre_mappings_removed", edit.RemoveMappings.Count == 0 ? (int?) null : edit.RemoveMappings.Count }
					}
				});

				// Additions run before removals here, the reverse of the performer and work edits.
				// A mapping listed in both is therefore handled by Remove last.
				foreach (var mapping in edit.AddMappings)
				{
					_library.GenreMappings.Add(mapping.ToMusicDb());
				}

				foreach (var mapping in edit.RemoveMappings)
				{
					_library.GenreMappings.Remove(mapping.ToMusicDb());
				}

				clientcx.Post(() => cb_result.Invoke(Base.Status.Success));
			});
		}

		#endregion

		/// <summary>
		/// Wraps a single album into the V2 parameters. No language preferences are set on this
		/// path.
		/// </summary>
		public void GetAlbumEditInfo(ApiAlbumBase albumid, Base.ResultCallback<ApiAlbumEditInfo> cb_result)
		{
			var parameters = new ApiAlbumEditInfoParameters
			{
				Albums = new List<ApiAlbumBase> { albumid }
			};
			GetAlbumEditInfoV2(parameters, cb_result);
		}

		public bool SupportsGetAlbumEditInfoV2 { get { return true; } }

		public void GetAlbumEditInfoV2(ApiAlbumEditInfoParameters p, Base.ResultCallback<ApiAlbumEditInfo> cb_result)
		{
			Post(clientcx =>
				{
					// When the library is not loaded, EnsureLoaded has already answered the
					// callback, so this returns without posting anything more.
					if (!EnsureLoaded(clientcx, cb_result)) return;

					// Only the first album in the parameters is used, and any further entries are
					// ignored.
					var album = _library.GetAlbumById(p.Albums.FirstOrDefault(), false, false);
					if (album == null)
					{
						clientcx.Post(() => cb_result.Invoke(Base.Status.NotFound));
						return;
					}

					var albuminfo = LibraryEditInfo.Compute(_library, album, p.LanguagePreferences);

					clientcx.Post(() => cb_result.Invoke(albuminfo));
				});
		}

		#region track

		public void GetTrackEditInfo(ApiAlbumBase albumid, Base.ResultCallback<IList<ApiTrackEditInfo>> cb_result)
		{
			Post(clientcx =>
				{
					if (!EnsureLoaded(clientcx, cb_result)) return;

					var album = _library.GetAlbumById(albumid, false, false);
					if (album == null)
					{
						clientcx.Post(() => cb_result.Invoke(Base.Status.NotFound));
						return;
					}

					var ret = new List<ApiTrackEditInfo>();
					// Returns one entry for each of the album's tracks, in play order. An album
					// with no tracks gives an empty list rather than NotFound.
					foreach (var t in album.TracksInOrder)
					{
						var trackinfo = LibraryEditInfo.Compute(_library, t);
						ret.Add(trackinfo);
					}

					clientcx.Post(() => cb_result.Invoke(ret));
				});
		}

		public void GetTrackEditInfo(ApiTrackBase trackid, Base.ResultCallback<ApiTrackEditInfo> cb_result)
		{
			Post(clientcx =>
				{
					if (!EnsureLoaded(clientcx, cb_result)) return;

					var track = _library.GetTrackById(trackid, false, false);
					if (track == null)
					{
						clientcx.Post(() => cb_result.Invoke(Base.Status.NotFound));
						return;
					}

					var trackinfo = LibraryEditInfo.Compute(_library, track);

					clientcx.Post(() => cb_result.Invoke(trackinfo));
				});
		}

		#endregion

		#region work

		public void GetWorkEditInfo(ApiWorkBase workid, Base.ResultCallback<ApiWorkEditInfo> cb_result)
		{
			Post(clientcx =>
				{
					if (!EnsureLoaded(clientcx, cb_result)) return;

					var work = _library.GetWorkById(workid, false, false);
					if (work == null)
					{
						clientcx.Post(() => cb_result.Invoke(Base.Status.NotFound));
						return;
					}

					var workinfo = LibraryEditInfo.Compute(_library, work);

					clientcx.Post(() => cb_result.Invoke(workinfo));
				});
		}

		#endregion

		#region performance

		public void GetPerformanceEditInfo(ApiPerformanceBase performanceid, Base.ResultCallback<ApiPerformanceEditInfo> cb_result)
		{
			Post(clientcx =>
				{
					if (!EnsureLoaded(clientcx, cb_result)) return;

					var performance = _library.GetPerformanceById(performanceid, false);
					if (performance == null)
					{
						clientcx.Post(() => cb_result.Invoke(Base.Status.NotFound));
						return;
					}

					var performanceinfo = LibraryEditInfo.Compute(_library, performance);

					clientcx.Post(() => cb_result.Invoke(performanceinfo));
				});
		}

		#endregion

		#region performer

		public void GetPerformerEditInfo(ApiPerformerBase performerid, Base.ResultCallback<ApiPerformerEditInfo> cb_result)
		{
			// Wraps a single performer into the V2 parameters with no language preferences.
			var p = new PerformerEditInfoParameters { Performers = new List<PerformerBase> { performerid } };
			GetPerformerEditInfoV2(p, cb_result);
		}

		public bool SupportsGetPerformerEditInfoV2 { get { return true; } }

		public void GetPerformerEditInfoV2(PerformerEditInfoParameters p, Base.ResultCallback<ApiPerformerEditInfo> cb_result)
		{
			Post(clientcx =>
				{
					if (!EnsureLoaded(clientcx, cb_result)) return;

					// Only the first performer in the parameters is looked up.
					var performer = _library.GetPerformerById(p.Performers.FirstOrDefault(), false, false);
					if (performer == null)
					{
						clientcx.Post(() => cb_result.Invoke(Base.Status.NotFound));
						return;
					}

					ApiPerformerEditInfo performerinfo = LibraryEditInfo.Compute(_library, performer, p.LanguagePreferences);

					clientcx.Post(() => cb_result.Invoke(performerinfo));
				});
		}

		#endregion

		#region genre

		public void GetGenreEditInfo(string genreid, Base.ResultCallback<ApiGenreEditInfo> cb_result)
		{
			Post(clientcx =>
				{
					if (!EnsureLoaded(clientcx, cb_result)) return;

					var genre = _library.GetGenre(genreid);
					if (genre == null)
					{
						clientcx.Post(() => cb_result.Invoke(Base.Status.NotFound));
						return;
					}

					var genreinfo = LibraryEditInfo.Compute(_library, genre);

					clientcx.Post(() => cb_result.Invoke(genreinfo));
				});
		}

		#endregion

		public void GetAlbumEditInfo(IEnumerable<ApiAlbumBase> albumids, Base.ResultCallback<IList<ApiAlbumEditInfo>> cb_result)
		{
			// The ids are copied into a list right away, so a lazy sequence is enumerated once, on
			// the calling thread.
			var p = new ApiAlbumEditInfoParameters { Albums = albumids.ToList() };
			GetMultiAlbumEditInfo(p, cb_result);
		}
	}
}
