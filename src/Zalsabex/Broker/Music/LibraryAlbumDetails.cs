/*
 * Builds and keeps current a detailed view of one library album: its tracks, images, documents,
 * relationship lists, review and alternate versions. The constructor retains a reference for its
 * creator and runs _Compute, which reloads the album record from the library database and rebuilds
 * every derived list, reusing existing track and performance detail objects. The library reports
 * changes through the OnDirty overloads, and EndMutation then recomputes, may fire Deleted with a
 * replacement album, and fires Changed. ActivateFull turns on service lookups for streaming
 * alternates and service documents; their callbacks pass through WriteBarrier before changing
 * state and then fire Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using MusicDb;
using Eldelin;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using D = Zalsabex.Broker.Api.Disc;
using Zalsabex.Broker.Metadata;
using A = Zalsabex.Broker.Api.AlbumLite;

using AuxFileImageType = Eldelin.Broker.Music.AuxFileImageType;
using AlbumRelationshipType = Eldelin.Msg.Metadata.AlbumRelationshipType;
using SmartComparer = Zendazo.Lib.SmartComparer;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.Music
{
	// Represents an album
	// Mutation will occur on the media thread and calls to EndMutation will notify all threads
	public class LibraryAlbumDetails : SharedObject<LibraryAlbumDetails,MediaThread>, Album, IToPersistentId<PersistentAlbumId, TinyPersistentAlbumId>, IConnectionScopedShared {

		/// <summary>
		/// Static event object; the Deleted accessor passes it and the handler to AddHandler, and
		/// EndMutation raises it through FireEvent.
		/// </summary>
		static Event<Action<Album,AlbumBase>> DeletedEvent = new Event<Action<Album,AlbumBase>>();
		/// <summary>
		/// Track details in the order of TracksInOrder, rebuilt by _Compute; it can hold the same
		/// LibraryTrackDetails more than once, which is why _Compute applies Distinct before
		/// building its lookup from it.
		/// </summary>
		readonly SharedList<Track> _tracks_sorted_dups = new SharedList<Track>();
		static Event<Action<AlbumLite>> ChangedEvent = new Event<Action<AlbumLite>>();

		readonly Library _library;
		readonly LibraryAlbum _libraryalbum;
		readonly AlbumLite _albumlite;
		/// <summary>
		/// Album record from the library database, reloaded by every _Compute; it backs Version,
		/// ProductCode, Country, CatalogNumber, the recording dates, the relationship lists and the
		/// review.
		/// </summary>
		AlbumData _data;
		readonly ConnectionScopedRefs<MediaThread> _refs;

		// Number of times _Compute has run.
		internal static long Recomputes;

		/// <summary>
		/// _dirty is set by OnDirty and cleared by EndMutation; _deleted latches, so Deleted fires
		/// at most once per instance.
		/// </summary>
		bool _dirty, _deleted;
		DataList<Broker.Api.Image> _images;
		/// <summary>
		/// Count of outstanding streaming lookups, changed only through _SetLoading; IsLoading is
		/// true while it is nonzero.
		/// </summary>
		int _isloading;
		Review _review;
		/// <summary>
		/// Stays null unless a streaming alternate has the same id as this album's service album
		/// id.
		/// </summary>
		bool? _ismissingtracks;

		SharedList<AlbumLite> _seealso = new SharedList<AlbumLite>();
		SharedList<AlbumLite> _similaralbums = new SharedList<AlbumLite>();
		SharedList<AlbumLite> _wasinfluencedby = new SharedList<AlbumLite>();
		SharedList<AlbumLite> _soundssimilar = new SharedList<AlbumLite>();
		SharedList<AlbumLite> _wasinspiredby = new SharedList<AlbumLite>();
		SharedList<AlbumLite> _issequelto = new SharedList<AlbumLite>();
		SharedList<AlbumLite> _isparodyof = new SharedList<AlbumLite>();

		SharedList<AuxFile> _associated_images = new SharedList<AuxFile>();
		SharedList<AuxFile> _associated_documents = new SharedList<AuxFile>();

		// Provided by services, such as Qobuz
		IList<AuxFile> _service_documents = Array.Empty<AuxFile>();

		PersistentAlbumId _persistent_id;
		/// <summary>
		/// Starts with empty lists so AlternateAlbumVersions is never null before
		/// _UpdateAlternatesList first runs.
		/// </summary>
		AlternateAlbumVersions _alternate_album_versions = new AlternateAlbumVersions {
			LibraryGroupVersions = EmptyDataList<AlternateAlbumVersion>.Instance,
			LibraryOtherVersions = EmptyDataList<AlternateAlbumVersion>.Instance,
			StreamingVersions = EmptyDataList<AlternateAlbumVersion>.Instance
		};

		/// <summary>
		/// Taken from the first source id in _Compute, or null when the album has none.
		/// </summary>
		Sooid? _externalalbumid;
		/// <summary>
		/// Set once a streaming lookup finishes, whether it succeeded or failed, or at once when
		/// there are no recommendation collections.
		/// </summary>
		bool _alternate_versions_ready;
		/// <summary>
		/// Set only by ActivateFull; while false, _RefreshStreamingData does nothing.
		/// </summary>
		bool _full;
		/// <summary>
		/// Each streaming request captures the incremented value; a callback whose captured value
		/// is no longer current drops its result.
		/// </summary>
		int _refresh_streaming_seq;
		HashSet<LibraryAlbum> _library_other_alternates = new HashSet<LibraryAlbum>();
		HashSet<LibraryAlbum> _library_group_alternates = new HashSet<LibraryAlbum>();
		List<AlbumLite> _streaming_alternates = new List<AlbumLite>();
		/// <summary>
		/// Null until the first full refresh, so that refresh always runs; later refreshes run only
		/// when the logged-in set differs.
		/// </summary>
		HashSet<MediaSource> _last_services_loggedin;

		public LibraryAlbumDetails(Library library, LibraryAlbum libraryalbum, object owner) {
			_library = library;
			_libraryalbum = libraryalbum;
			_albumlite = libraryalbum;
			_persistent_id = libraryalbum.ToPersistentId();
			var albumid = libraryalbum.AlbumId;
			// The label captures the local albumid, so building it later does not read this
			// object's fields.
			_refs = new ConnectionScopedRefs<MediaThread>(Post, () => $"LibraryAlbumDetails({albumid})");
			// We rely on the library to send us OnDirty() events so we don't need to re-get this.
			// Hold a reference on the behalf of the creator. The creator is responsible for disposal.
			_refs.Retain(owner);
			// _Compute throws InvalidOperationException when the album is not in the database, so
			// construction fails for an unknown album.
			_Compute();
		}

		// Only indicated for AlbumDetails created in the user"s context.  
		// We defer service requests until the user actually needs the details.
		public void ActivateFull(){
			// Must be set before _RefreshStreamingData, which returns early while _full is false.
			_full = true;
			Debug.WriteInfo("[library/albumdetails] Created album details screen for {0}", _libraryalbum);
			Debug.WriteInfo("[library/albumdetails] {0}", string.Join(", ", _libraryalbum.SourceIds.Select(x => Sooid.Encode(TinySooid.Get(x)))));
			_RefreshStreamingData();
			// Replaces the completed null task from the property initializer; callers awaiting it
			// get the disc list after membership has been ensured.
			DiscMembersResolved = _DiscsOnceMembersResolvedAsync();
		}

		// Completes once the membership write started by EnsureDiscMembersAsync lands.
		internal Task<IList<D>> DiscMembersResolved { get; private set; } = Task.FromResult<IList<D>>(null);

		async Task<IList<D>> _DiscsOnceMembersResolvedAsync() {

			// After the await, the method asserts it is back on the media thread before reading
			// library state.
			await DiscEnrichment.EnsureDiscMembersAsync(_library.State.Metadata, _library, _libraryalbum);
			SharedState<MediaThread>.RequireMutatorThread("LibraryAlbumDetails._DiscsOnceMembersResolvedAsync");
			// Looks the album up again by id so a replacement LibraryAlbum in the library is used,
			// falling back to the one this object was built for.
			return ((AlbumLite)(_library.GetAlbumById(_libraryalbum.AlbumId) ?? _libraryalbum)).Discs.ToList();
		}

		void _RefreshStreamingData() {

			if (!_full) {
				return;
			}

			var services_loggedin = LibraryUtils.GetLoggedInMediaSources(_library);
			// The == true comparison treats a null previous set as different. Example: logged in
			// to {A, B}, then {B, A}, gives SetEquals true and no new request.
			if (_last_services_loggedin?.SetEquals(services_loggedin) == true) {
				return;
			}
			_last_services_loggedin = services_loggedin;

			if (_library.State.Metadata.RecommendationContext.Collections.Count > 0) {

				_SetLoading(1);

				// Gathers source ids from this album and all in-library alternates so equivalents
				// of any of them are found; the set removes duplicates.
				var ids = new HashSet<long>();
				ids.AddAll(_libraryalbum.SourceIds);
				foreach (var alternate in _library_group_alternates) {
					ids.AddAll(alternate.SourceIds);
				}
				foreach (var alternate in _library_other_alternates) {
					ids.AddAll(alternate.SourceIds);
				}

				// Example: two refreshes take seq 1 and 2; if the first callback arrives after the
				// second request started, it still decrements the loading count but ignores its
				// result.
				var seq = ++_refresh_streaming_seq;
				_library.State.Metadata.GetEquivalentAlbumLites(ids, _library.State.Metadata.RecommendationContext, _library.LibraryApi.ContentPreferencesString, result => {
					// Decremented before the sequence check so every request balances its own
					// increment, stale or not.
					_SetLoading(-1);
					if (seq != _refresh_streaming_seq) {
						return;
					}
					WriteBarrier();

					if (result.IsSuccess) {
						// Duplicates are removed, then the list is sorted by
						// AlbumLiteQualityComparer before _UpdateAlternatesList reads it.
						_streaming_alternates.Replace(result.Value.Distinct());
						_streaming_alternates.Sort(AlbumLiteQualityComparer.Instance);
						Debug.WriteInfo("[library/albumdetails] found {0} streaming service alternates", _streaming_alternates.Count);
						_UpdateAlternatesList();
					} else {
						Log.WriteWarning("[library/albumdetails] streaming alternates lookup failed: " + result);
					}

					// Set on failure too, so AlternateVersionsReady becomes true once a lookup
					// completes.
					_alternate_versions_ready = true;
					OnChanged();
				});

			} else {
				// No collections to search, so versions are marked ready at once without touching
				// the loading count.
				WriteBarrier();
				_alternate_versions_ready = true;
				OnChanged();
			}

			// Service documents are fetched only when that service is logged in and the service
			// album id has the type this branch checks; on success they are stored and _Compute
			// reruns so _associated_documents includes them.
			if (_library.State.Qobuz?.IsLoggedIn == true) {
				if (_libraryalbum.ServiceAlbumId is { } serviceid) {
					if (TinySooid.GetType(serviceid) == 200) {
						_library.State.Qobuz.GetAlbumAuxFiles(serviceid, result => {
							if (result.IsSuccess) {
								WriteBarrier();
								_service_documents = result.Value;
								_Compute();
								OnChanged();
							} else {
								Log.WriteWarning("[music/albumdetails] failed to get auxfiles: " + result);
							}
						});
					}
				}
			}
		}

		/// <summary>
		/// Adds inc, +1 or -1, to the loading counter and fires Changed so IsLoading listeners see
		/// the new state.
		/// </summary>
		void _SetLoading(int inc) {
			WriteBarrier();
			_isloading += inc;
			OnChanged();
		}
		protected override LibraryAlbumDetails Copy() {
			// MemberwiseClone is shallow: the clone shares the same list, set and dictionary
			// instances as this object.
			return (LibraryAlbumDetails)MemberwiseClone();
		}

		/// <summary>
		/// Each OnDirty overload flags the album only while at least one reference is held; changes
		/// made while unreferenced are picked up by the _Compute that Retain runs.
		/// </summary>
		internal void OnDirty(LibraryPerformer performer) {
			if (_refs.Total > 0) {
				if (_libraryalbum.MainPerformers.Contains(performer)) {
					_dirty = true;
				}
			}
		}
		internal void OnDirty(LibraryTrack track) {
			if (_refs.Total > 0) {
				if (track.Album == _libraryalbum) {
					_dirty = true;
				}
			}
		}
		internal void OnDirty(LibraryAlbum album) {
			if (_refs.Total > 0) {
				if (album == _libraryalbum) {
					_dirty = true;
				}
			}
		}
		internal void EndMutation() {
			// Unreferenced instances skip both the streaming refresh and recomputation.
			if (_refs.Total == 0) {
				return;
			}

			// Runs on every mutation, dirty or not, so a change in logged-in services triggers new
			// lookups; it skips itself when nothing changed.
			_RefreshStreamingData();

			if (_dirty) {
				WriteBarrier();

				_dirty = false;
				// True only when the album has tracks and none of their locations is reported
				// available; an empty track list gives false.
				var haveavailabletrack = _tracks_sorted_dups.Count > 0 && _tracks_sorted_dups.All(x => !_library.State.GetIsMediaAvailable(x.ContentLocation.LocationId));
				// Deletion needs all three: not already deleted, no references on the library
				// album, and haveavailabletrack false.
				if (!_deleted && !_libraryalbum.HasReferences && !haveavailabletrack) {

					_deleted = true;

					// Each track that still has references and an album casts that album as a
					// vote; with no votes the handlers receive null.
					var vote = new MajorityVote<LibraryAlbum>();
					foreach (var track in _tracks_sorted_dups.Select(x => ((LibraryTrackDetails)x).LibraryTrack).Where(x => x.HasReferences && x.Album != null)) {
						vote.Add(track.Album);
					}

					var newalbum = vote.Count == 0 ? null : vote.Value;
					FireEvent(DeletedEvent, h => h(this, newalbum));
				}
				// Recomputes even after Deleted fires, so listeners still get a final Changed with
				// fresh data.
				_Compute();
				OnChanged();
			}
		}

		/// <summary>
		/// Orders tracks by media number, then track number, then title, then TrackId as the final
		/// tie-breaker. Example: disc 1 track 10 sorts before disc 2 track 1 because media numbers
		/// are compared first.
		/// </summary>
		int _CompareTracks(Track a, Track b) {
			var mediacmp = a.MediaNumber.CompareTo(b.MediaNumber);
			if (mediacmp != 0) {
				return mediacmp;
			}
			var tracknumcmp = a.TrackNumber.CompareTo(b.TrackNumber);
			if (tracknumcmp != 0) {
				return tracknumcmp;
			}
			var namecmp = a.Title.CompareTo(b.Title);
			if (namecmp != 0) {
				return namecmp;
			}
			return a.TrackId.CompareTo(b.TrackId);
		}

		public TinyPersistentAlbumId ToTinyPersistentId() {
			return _libraryalbum.ToTinyPersistentId();
		}
		public PersistentAlbumId ToPersistentId() {
			return _persistent_id;
		}
		public PersistentAlbumId PersistentAlbumId => _persistent_id;

		void _Compute() {
			// Counted so the number of full rebuilds can be observed through the static Recomputes
			// field.
			Recomputes += 1;

			if (!_library.Database.TryGetValue(_libraryalbum.AlbumId, out _data, true)) {
				throw new InvalidOperationException();
			}

			if (_data.Review != null) {
				// The review is converted at once and its links resolved afterward; the callback
				// swaps in the resolved review and fires Changed.
				_review = LibraryUtils.ConvertReview(_library, AlbumId, _data.Review);
				LibraryUtils.ResolveReviewLinks(_library, AlbumId, _data.Review,
					review => {
						WriteBarrier();
						_review = review;
						OnChanged();
					});
			} else {
				_review = null;
			}

			// Existing details are keyed by their LibraryTrack so tracks that survive a recompute
			// keep the same Track object and are updated in place.
			var existing = _tracks_sorted_dups.Select(x => (LibraryTrackDetails)x).Distinct().ToDictionary(x => x.LibraryTrack);
			var existing_performances = new Dictionary<LibraryPerformance,LibraryPerformanceDetails>();
			foreach (var track in _tracks_sorted_dups) {
				var details = (LibraryPerformanceDetails)((LibraryTrackDetails)track).PerformanceDetails;
				if (details != null) {
					existing_performances[details.LibraryPerformance] = details;
				}
			}
			// Tracks sharing a performance share one LibraryPerformanceDetails, reused from the
			// previous list when possible and otherwise created once and cached in the dictionary.
			_tracks_sorted_dups.Replace(_libraryalbum.TracksInOrder.Select(x => {
				LibraryPerformanceDetails temp = null;
				if (x.Performance != null && !existing_performances.TryGetValue(x.Performance, out temp)) {
					existing_performances[x.Performance] = temp = new LibraryPerformanceDetails(_library, x.Performance, false);
				}
				LibraryTrackDetails details;
				if (existing.TryGetValue(x, out details)) {
					details.Update(_library, x, temp);
					return (Track)details;
				}
				return new LibraryTrackDetails(_library, x, temp);
			}));

			// Groups tracks by their performance details and gives each performance its group, so
			// each performance knows which tracks on this album belong to it.
			foreach (var perf in _tracks_sorted_dups.Where(x => x.PerformanceDetails != null).ToLookup(x => (LibraryPerformanceDetails)x.PerformanceDetails)) {
				perf.Key.SetTracks(perf);
			}

			_images = _libraryalbum.Images.Select(x => (Broker.Api.Image)x).ToDataList();

			_seealso.Replace(_GetRelationships(AlbumRelationshipType.SeeAlso));
			_similaralbums.Replace(_GetRelationships(AlbumRelationshipType.SimilarAlbum));
			_wasinfluencedby.Replace(_GetRelationships(AlbumRelationshipType.WasInfluencedby));
			_soundssimilar.Replace(_GetRelationships(AlbumRelationshipType.SoundsSimilar));
			_wasinspiredby.Replace(_GetRelationships(AlbumRelationshipType.WasInspiredBy));
			_issequelto.Replace(_GetRelationships(AlbumRelationshipType.IsSequelTo));
			_isparodyof.Replace(_GetRelationships(AlbumRelationshipType.IsParodyOf));

			// Image aux files are kept unless their image id matches the album's main image.
			var auxfiles = _libraryalbum.AuxFiles.Where(x => x.Type == AuxFileType.Image && !_IsSameAsMainImage(x)).ToList();
			if (auxfiles.Count > 0) {
				// Folder order is used only when every image has a folder index and no two share
				// one. Example: indices 3, 1, 2 become 1, 2, 3; if two share 2, or one lacks an
				// index, the type-based order below is used.
				if (auxfiles.All(x => x.ImageProperties.Value.FolderIndex != null) && auxfiles.Select(x => x.ImageProperties.Value.FolderIndex.Value).Distinct().Count() == auxfiles.Count) {
					_associated_images.Replace(auxfiles.OrderBy(x => x.ImageProperties.Value.FolderIndex.Value));
				} else {
					// Within each type, images are ordered by relative path with SmartComparer, a
					// null path counting as empty.
					var comparer = new SmartComparer();
					var backcovers = auxfiles.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.BackCover).OrderBy(x => x.RelativePath ?? "", comparer).ToList();
					var liners = auxfiles.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Liner).OrderBy(x => x.RelativePath ?? "", comparer).ToList();
					var inlays = auxfiles.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Inlay).OrderBy(x => x.RelativePath ?? "", comparer).ToList();
					var disks = auxfiles.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Disc).OrderBy(x => x.RelativePath ?? "", comparer).ToList();
					var photos = auxfiles.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Photo).OrderBy(x => x.RelativePath ?? "", comparer).ToList();
					var fronts = auxfiles.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.FrontCover).OrderBy(x => x.RelativePath ?? "", comparer).ToList();
					var unknowns = auxfiles.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Unknown).OrderBy(x => x.RelativePath ?? "", comparer).ToList();
					// The largest back cover by width times height leads the list and is removed
					// from the remaining back covers.
					var albumcover = backcovers.OrderByDescending(x => x.ImageProperties.Value.Width * x.ImageProperties.Value.Height).FirstOrDefault();

					// Final order: that back cover, liners, discs, inlays, photos, unknowns,
					// fronts, remaining back covers; an image whose type is none of these seven is
					// left out of this list.
					var sorted = new List<AuxFile>();
					if (albumcover != null) {
						sorted.Add(albumcover);
						backcovers.Remove(albumcover);
					}
					sorted.AddRange(liners);
					sorted.AddRange(disks);
					sorted.AddRange(inlays);
					sorted.AddRange(photos);
					sorted.AddRange(unknowns);
					sorted.AddRange(fronts);
					sorted.AddRange(backcovers);
					_associated_images.Replace(sorted);
				}
			} else {
				_associated_images.Clear();
			}

			// Library documents come first, followed by whatever the service lookup stored in
			// _service_documents.
			_associated_documents.Replace(_libraryalbum.AuxFiles.Where(x => x.Type == AuxFileType.Document).Select(x => x).Concat(_service_documents));
			_externalalbumid = _libraryalbum.SourceIds.Count > 0 ? (Sooid?)TinySooid.Get(_libraryalbum.SourceIds.First()) : null;

			// Group alternates are fetched first so other alternates can exclude them; no album
			// appears in both sets.
			_library_group_alternates.Replace(_library.GetAlternateVersions(_libraryalbum, true));
			_library_other_alternates.Replace(_library.GetAlternateVersions(_libraryalbum, false).Except(_library_group_alternates));
			Debug.WriteInfo("[library/albumdetails] found {0} ingroup alternates, {1} other alternates", _library_group_alternates.Count, _library_other_alternates.Count);
			_UpdateAlternatesList();
		}

		void _UpdateAlternatesList() {
			// Example: this album has 10 tracks and the streaming alternate with its service album
			// id lists 12, so _ismissingtracks becomes true; with no match it stays null.
			_ismissingtracks = null;
			foreach (var alt in _streaming_alternates) {
				if (_libraryalbum.ServiceAlbumId == alt.AlbumId) {
					if (_tracks_sorted_dups.Count < ((MetadataAlbumLite)alt).TrackCount) {
						_ismissingtracks = true;
					} else {
						_ismissingtracks = false;
					}
					break;
				}
			}

			// Service ids of in-library alternates; streaming versions with these ids are left
			// out.
			var ignores = _library_group_alternates.Concat(_library_other_alternates).Where(x => x.ServiceAlbumId != null).Select(x => x.ServiceAlbumId.Value).ToSet();
			// Group versions list non-duplicates first, since false sorts before true, then higher
			// quality, then more tracks; other and streaming versions sort by quality, then track
			// count.
			_alternate_album_versions = new AlternateAlbumVersions {
				LibraryGroupVersions = _library_group_alternates
					.OrderBy(x => x.IsDuplicate)
					.ThenByDescending(x => x, AlbumLiteQualityComparer.Instance)
					.ThenByDescending(x => x.Tracks.Count)
					.Select(x => LibraryUtils.MakeAlternateAlbumVersion(_library, x))
					.ToDataList(),
				LibraryOtherVersions = _library_other_alternates
					.OrderByDescending(x => x, AlbumLiteQualityComparer.Instance)
					.ThenByDescending(x => x.Tracks.Count)
					.Select(x => LibraryUtils.MakeAlternateAlbumVersion(_library, x))
					.ToDataList(),
				StreamingVersions = _streaming_alternates
					.Where(x => !ignores.Contains(x.AlbumId))
					.OrderByDescending(x => x, AlbumLiteQualityComparer.Instance)
					.ThenByDescending(x => (x as MetadataAlbumLite)?.TrackCount ?? 0)
					.Select(x => LibraryUtils.MakeAlternateAlbumVersion(x))
					.ToDataList()
			};
		}

		bool _IsSameAsMainImage(LibraryAuxFile af) {
			// Returns false when there is no main image or its ImageId is null, so every image aux
			// file is then kept.
			if (this.Image == null) {
				return false;
			}
			var mainimageid = this.Image.ImageId;
			return mainimageid.HasValue && mainimageid == af.ImageProperties.Value.ImageId;
		}
		IEnumerable<AlbumLite> _GetRelationships(AlbumRelationshipType type) {
			// Related albums not found in the library are dropped; the query is lazy and runs when
			// Replace enumerates it.
			return _data.Relationships
				.Where(x => x.RelationshipType == type)
				.Select(x => _library.GetAlbumById(x.AlbumId))
				.Where(x => x != null);
		}


		#region Album

		public long AlbumId => _albumlite.AlbumId;

		public Broker.Api.Broker Broker => Zalsabex.Broker.Modules.Core.Api;
		public MediaSource Source => MediaSource.Library;
		public MediaSource ContentSource => _albumlite.ContentSource;

		internal LibraryAlbum LibraryAlbum => _libraryalbum;
		internal bool IsDeleted => _deleted;
		public string Title => _albumlite.Title;
		public LocalizedTextLookup LocalizedTitle => _albumlite.LocalizedTitle;
		public AlbumType Type => _albumlite.Type;
		/// <summary>
		/// Each of these three service id properties returns the service album id only when its
		/// TinySooid type equals the constant in that property, and null otherwise.
		/// </summary>
		public long? TidalAlbumId =>
			_libraryalbum.SafeServiceAlbumId is var serviceid && serviceid == null ? null :
				TinySooid.GetType(serviceid.Value) != 166 ? null :
					_libraryalbum.SafeServiceAlbumId;
		public long? QobuzAlbumId =>
			_libraryalbum.SafeServiceAlbumId is var serviceid && serviceid == null ? null :
				TinySooid.GetType(serviceid.Value) != 200 ? null :
					_libraryalbum.SafeServiceAlbumId;
		public long? KKBoxAlbumId =>
			_libraryalbum.SafeServiceAlbumId is var serviceid && serviceid == null ? null :
				TinySooid.GetType(serviceid.Value) != 205 ? null :
					_libraryalbum.SafeServiceAlbumId;

		public bool? IsMissingTracks => _ismissingtracks;
		public string FilterKey => _albumlite.FilterKey;
		public string SortKey => _albumlite.SortKey;
		public int? Rating => _albumlite.Rating;
		public PerformerLite MainPerformer => _albumlite.MainPerformers[0];
		public DataList<PerformerLite> MainPerformers => _albumlite.MainPerformers;
		public LocalizedTextLookup LocalizedPerformedBy => _albumlite.LocalizedPerformedBy;
		public string PerformedBy => _albumlite.PerformedBy;
		public string PerformedByFilterKey => _albumlite.PerformedByFilterKey;
		public string PerformedBySortKey => _albumlite.PerformedBySortKey;
		public string LastFirstPerformedBySortKey => _albumlite.LastFirstPerformedBySortKey;
		public bool IsVariousArtists => _albumlite.IsVariousArtists;
		public NullDate OriginalReleaseDate => _albumlite.OriginalReleaseDate;
		public NullDate ReleaseDate => _albumlite.ReleaseDate;
		public NullDate RecordingStartDate => _data.RecordingStartDate.ToNullDate();
		public NullDate RecordingEndDate => _data.RecordingEndDate.ToNullDate();
		public DateTime? ImportDate => _albumlite.ImportDate;
		public bool IsDuplicate => _albumlite.IsDuplicate;
		public bool IsHidden => _albumlite.IsHidden;
		public bool IsPick => _albumlite.IsPick;
		public ProfileData<int?> ProfileRating => _albumlite.ProfileRating;
		public ProfileData<bool> IsFavorite => _albumlite.IsFavorite;
		public ProfileData<bool> IsBanned => _albumlite.IsBanned;
		public ProfileData<bool> IsListenLater => _albumlite.IsListenLater;
		public bool GetIsListenLater(Guid profileid) => Read(self => self._albumlite.GetIsListenLater(profileid));

		public bool IsIdentified => _libraryalbum.SafeIsIdentified;
		public bool IsIdentificationInProgress => _libraryalbum.SafeIsIdentificationInProgress;
		public int? MaxMediaNumber => _albumlite.MaxMediaNumber;
		public DataList<D> Discs => _albumlite.Discs;
		public int? MediaCount => _albumlite.MediaCount;
		public double? LoudnessRange => _albumlite.LoudnessRange;
		public ProfileData<PlayInfo> PlayInfo => _libraryalbum.SafePlayInfo;
		public ProfileData<PlayInfo> PlayInfoAggregated => _libraryalbum.SafePlayInfoAggregated;

		public bool IsAvailable => _libraryalbum.SafeHasReferences;
		public string Version => _data.Version;
		public AlbumFormat AlbumFormat => _albumlite.AlbumFormat;
		/// <summary>
		/// True while any streaming lookup started by _RefreshStreamingData is still outstanding.
		/// </summary>
		public bool IsLoading => Read(self => self._isloading != 0);
		public double? Popularity => _albumlite.Popularity;
		public DataList<Broker.Api.Image> Images => Read(self => self._images);
		public Broker.Api.Image Image => _albumlite.Image;
		public DataList<string> Labels => _libraryalbum.SafeLabels;
		public DataList<string> Genres => _libraryalbum.SafeGenres;
		public DataList<GenreLite> GenreObjects => _libraryalbum.SafeGenreObjects;
		public DataList<string> LocalGenres => _libraryalbum.SafeLocalGenres;
		public DataList<string> MetadataGenres => _libraryalbum.SafeMetadataGenres;
		public DataList<string> EditGenres => _libraryalbum.SafeEditGenres;
		public DataList<TagLite> Tags => _albumlite.Tags;
		public DataList<long> SourceAlbumIds => _libraryalbum.SafeSourceIds;
		public Sooid? ExternalAlbumId => _externalalbumid;
		public long? ZalsabexAlbumId => _libraryalbum.ZalsabexAlbumId;
		public long? ZalsabexReleaseId => _libraryalbum.ZalsabexReleaseId;
		public DataList<Credit> Credits => _libraryalbum.SafeCredits;
		public DataList<Track> Tracks => Read(self => self._tracks_sorted_dups);
		public bool IsLive => Read(self => self._libraryalbum.SafeIsLive);
		public bool IsCompilation => Read(self => self._libraryalbum.SafeIsCompilation);
		public bool IsBootleg => Read(self => self._libraryalbum.SafeIsBootleg);
		public bool ContainsExplicitContent => Read(self => _libraryalbum.SafeContainsExplicitContent);
		public bool IsExportSupported => _albumlite.IsExportSupported;
		public bool IsDownloadSupported => _albumlite.IsDownloadSupported;

		// Show data
		public string ProductCode => _data.ProductCode;
		public string Country => _data.Country;
		public string CatalogNumber => _data.CatalogNumber;
		public NullDate ShowPerformanceDate => _albumlite.ShowPerformanceDate;
		public string ShowVenueName => _albumlite.ShowVenueName;
		public string ShowVenueCity => _albumlite.ShowVenueCity;
		public string ShowVenueState => _albumlite.ShowVenueState;
		public string ShowVenueCountry => _albumlite.ShowVenueCountry;
		public IList<string> ShowNotes => _albumlite.ShowNotes;
		public bool HasShowData => Read(self => self._albumlite.HasShowData);
		public bool HasVenueData => Read(self => self._albumlite.HasVenueData);

		// Services
		public DataList<A> SeeAlso => _seealso;
		public DataList<A> SimilarAlbums => _similaralbums;
		public DataList<A> WasInfluencedBy => _wasinfluencedby;
		public DataList<A> SoundsSimilar => _soundssimilar;
		public DataList<A> WasInspiredBy => _wasinspiredby;
		public DataList<A> IsSequelTo => _issequelto;
		public DataList<A> IsParodyOf => _isparodyof;
		public long? LibraryAlbumId => _albumlite.LibraryAlbumId;
		public DataList<AuxFile> AssociatedImages => _associated_images;
		public DataList<AuxFile> AssociatedDocuments => _associated_documents;

		public Review Review => Read(self => self._review);
		public bool AlternateVersionsReady => Read(self => self._alternate_versions_ready);
		/// <summary>
		/// Always empty; the grouped versions are exposed through AlternateAlbumVersions.
		/// </summary>
		public DataList<AlternateAlbumVersion> AlternateVersions => EmptyDataList<AlternateAlbumVersion>.Instance;
		public AlternateAlbumVersions AlternateAlbumVersions => Read(self => self._alternate_album_versions);
		
		public void GetWorkCounts(GetWorkCountsMode mode, bool only_complete_performances, ResultCallback<DataList<WorkCounts>> cb_result) {
			// The distinct works of the tracks' performances are sent to GetWorkCounts, and the
			// callback is posted back through clientcx.
			Post(async clientcx => {
				var res = await _library.LibraryApi.GetWorkCounts(mode, only_complete_performances,
					_tracks_sorted_dups.Select(x => (x as LibraryTrackDetails)?.LibraryTrack?.Performance?.Work).Where(x => x != null).Distinct().ToList<WorkLite>());
				var counts = res;
				clientcx.Post(() => cb_result(new Result<DataList<WorkCounts>>(counts)));
			});
		}

		public void GetAlbums(Sooid profileid, MediaSource source, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<AlbumLite>> cb_result) {

			// Recommended mode is handled before the source check and is answered NotSupported
			// when discovery features are off.
			if (mode == GetAlbumsMode.Recommended) {
				if (!_library.State.Config.DiscoveryFeaturesSupported) {
					cb_result(Status.NotSupported);
				} else {
					_library.LibraryApi.GetRecommendedAlbums(_albumlite, profileid, source, mode, criteria, cb_result);
				}
				return;
			}

			// Only the library source builds a query; any other source gets an empty query.
			if (source == MediaSource.Library) {

				var albumquery = new AlbumQueryCriteria {
					Ordering = criteria.Ordering,
					IncludeHidden = criteria.IncludeHidden,
					LanguagePreferences = new List<string>(criteria.LanguagePreferences)
				};

				switch (mode) {
				case GetAlbumsMode.MainAlbums:
					// With no main performers the query sets RequiresMissingItems instead;
					// MainAlbums requires the types Main, Show and Radio.
					albumquery.RequireMainPerformers = _albumlite.MainPerformers.Select(x => x).ToList();
					if (albumquery.RequireMainPerformers.Count == 0) {
						albumquery.RequiresMissingItems = true;
					}
					albumquery.RequireTypes.Add(AlbumType.Main);
					albumquery.RequireTypes.Add(AlbumType.Show);
					albumquery.RequireTypes.Add(AlbumType.Show);
					albumquery.RequireTypes.Add(AlbumType.Radio);
					break;
				case GetAlbumsMode.OtherAlbums:
					albumquery.RequireMainPerformers = _albumlite.MainPerformers.Select(x => x).ToList();
					if (albumquery.RequireMainPerformers.Count == 0) {
						albumquery.RequiresMissingItems = true;
					}
					// OtherAlbums excludes the same types that MainAlbums requires.
					albumquery.ExcludeTypes.Add(AlbumType.Main);
					albumquery.ExcludeTypes.Add(AlbumType.Show);
					albumquery.ExcludeTypes.Add(AlbumType.Show);
					albumquery.ExcludeTypes.Add(AlbumType.Radio);
					break;
				case GetAlbumsMode.AppearsOn:
					// Requires the main performers to appear on the album while excluding albums
					// where they are main performers.
					albumquery.RequirePerformers = _albumlite.MainPerformers.Select(x => x).ToList();
					albumquery.ExcludeMainPerformers = _albumlite.MainPerformers.Select(x => x).ToList();
					break;
				case GetAlbumsMode.Production:
					albumquery.RequireProduction = _albumlite.MainPerformers.Select(x => x).ToList();
					break;
				default:
					// Any other mode is answered NotSupported and no query is run.
					cb_result(Status.NotSupported);
					return;
				}

				_library.LibraryApi.AlbumQuery(profileid, albumquery, cb_result);

			} else {
				cb_result(new Result<Query<AlbumLite>>(new EmptyQuery<AlbumLite>()));
				return;
			}
		}

		public event Action<Album,AlbumBase> Deleted {
			add { AddHandler(DeletedEvent, value); }
			remove { RemoveHandler(DeletedEvent, value); }
		}
		public event Action<AlbumLite> Changed {
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}
		/// <summary>
		/// Fires Changed with this object as the argument; the mutators here call it after changing
		/// state.
		/// </summary>
		internal void OnChanged() {
			FireEvent(ChangedEvent, h => h(this));
		}

		// Notifies listeners that disc membership changed.
		internal void NotifyDiscMembersChanged() {
			WriteBarrier();
			OnChanged();
		}
		#endregion

		/// <summary>
		/// Releases only the current owner's reference; other owners keep theirs.
		/// </summary>
		public void Destroy() {
			// Only release the reference the creator holds.
			_refs.ReleaseForCurrentOwner();
		}

		internal void Retain(object owner) {
			_refs.Retain(owner);
			// Recomputes because OnDirty ignores changes while no references are held, so the data
			// may be out of date.
			_Compute();
		}

		public void ReleaseAllForOwner(object owner) {
			// Drops every reference this owner holds; once the total is zero, OnDirty and
			// EndMutation stop doing work.
			_refs.ReleaseAllForOwner(owner);
		}
	}
}
