/*
 * Builds and keeps current a detailed view of one library album: its tracks in order with
 * per-track and per-performance detail objects, its review, related albums, associated images and
 * documents, and alternate versions held locally or offered by streaming services. _Compute reads
 * the album's database record and rebuilds all of this; it runs in the constructor, in Retain, in
 * EndMutation after an OnDirty call has marked the album, and when service documents arrive.
 * ActivateFull turns on _RefreshStreamingData, whose asynchronous callbacks update the streaming
 * alternates and service documents. A reference count controls whether OnDirty and EndMutation do
 * anything. Changes are announced through the Changed event, and Deleted fires once when the album
 * loses its references.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using Base;
using long_index=System.Int64;
using Meltelio;
using Eldelin.Broker.Api;
using Eldelin.Broker.Db;
using Eldelin.Broker.Extensions;
using Eldelin.Broker.Image;
using Eldelin.Broker.Messsaging;
using Eldelin.Msg.Metadata;
using Eldelin.Msg.ZalsabexApi;
using Eldelin.Serialize;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Serialize;
using Eldelin.Audio.UPnP;
using Eldelin.Concurrency;
using Eldelin.Broker.Lyrics.Musixmatch.JsonDoggles;
using Eldelin.Library.Gracenote;
using Debug=System.Diagnostics.Debug;
using ImgImage = Meltelio.Image;
using ImgctxImage = Meltelio.Image<ulong>;
using Eldelin.Msg.Rpi;
using MusicDb;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Search.Utils;
using Zalsabex.Tidal;
using Zalsabex.Qobuz;
using Zalsabex.KKBOX;
using Zalsabex.Media;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Most properties forward to the album lite, the LibraryAlbum or the database record, while
    /// those wrapped in Read return fields that the recompute and callback paths replace.
    /// </summary>
    public class LibraryAlbumDetails : SharedObject<LibraryAlbumDetails, MediaThread>, Album, IToPersistentId<PersistentAlbumId, TinyPersistentAlbumId>
    {
        private readonly Library _library;
        private readonly LibraryAlbum _libraryalbum;
        private readonly AlbumLite _albumlite;
        /// <summary>
        /// Database record for this album, loaded through the out parameter in _Compute;
        /// RecordingStartDate, Version, ProductCode and the relationship lists come from it.
        /// </summary>
        private AlbumData _data;
        /// <summary>
        /// Static, so it counts dirty recomputes across all instances; EndMutation increments it
        /// once per recompute.
        /// </summary>
        internal static long Recomputes;

        /// <summary>
        /// Starts at 1 for the creator. Destroy lowers it but never below zero, and Retain raises
        /// it; at zero, OnDirty and EndMutation return without doing anything.
        /// </summary>
        private int _referencecount = 1;
        /// <summary>
        /// Set by the OnDirty overloads and cleared by EndMutation, so several changes during one
        /// mutation lead to a single recompute.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Only ever set to true, so Deleted fires at most once for this instance.
        /// </summary>
        private bool _deleted;
        
        /// <summary>
        /// Deleted handlers get this album and the album its tracks were voted into, or null.
        /// </summary>
        private static readonly Event<Action<Album, AlbumBase>> DeletedEvent = new Event<Action<Album, AlbumBase>>();
        private static readonly Event<Action<AlbumLite>> ChangedEvent = new Event<Action<AlbumLite>>();
        
        private DataList<Image> _images;
        /// <summary>
        /// Number of outstanding equivalent-album lookups; IsLoading is true while it is nonzero.
        /// </summary>
        private int _isloading;
        private Review _review;
        /// <summary>
        /// Null when no streaming alternate carries this album's service id; otherwise true when
        /// that alternate lists more tracks than are held locally.
        /// </summary>
        private bool? _ismissingtracks;
        /// <summary>
        /// Tracks in TracksInOrder order. The same LibraryTrackDetails can appear more than once,
        /// so _Compute applies Distinct before keying the entries by track.
        /// </summary>
        private SharedList<Track> _tracks_sorted_dups = new SharedList<Track>();
        /// <summary>
        /// Cached at construction and returned by both ToPersistentId and PersistentAlbumId.
        /// </summary>
        private PersistentAlbumId _persistent_id;
        private SharedList<AlbumLite> _seealso = new SharedList<AlbumLite>();
        private SharedList<AlbumLite> _similaralbums = new SharedList<AlbumLite>();
        private SharedList<AlbumLite> _wasinfluencedby = new SharedList<AlbumLite>();
        private SharedList<AlbumLite> _soundssimilar = new SharedList<AlbumLite>();
        private SharedList<AlbumLite> _wasinspiredby = new SharedList<AlbumLite>();
        private SharedList<AlbumLite> _issequelto = new SharedList<AlbumLite>();
        private SharedList<AlbumLite> _isparodyof = new SharedList<AlbumLite>();
        private Sooid? _externalalbumid;
        private SharedList<AuxFile> _associated_images = new SharedList<AuxFile>();
        private SharedList<AuxFile> _associated_documents = new SharedList<AuxFile>();
        /// <summary>
        /// Starts empty and is replaced by the service aux-file fetch; _Compute appends it after
        /// the album's own documents.
        /// </summary>
        private IList<AuxFile> _service_documents = EmptyArray<AuxFile>.Instance;
        private bool _alternate_versions_ready;
        /// <summary>
        /// Starts with empty lists so AlternateAlbumVersions never returns null before the first
        /// _UpdateAlternatesList.
        /// </summary>
        private AlternateAlbumVersions _alternate_album_versions = new AlternateAlbumVersions { LibraryGroupVersions = EmptyDataList<AlternateAlbumVersion>.Instance, LibraryOtherVersions = EmptyDataList<AlternateAlbumVersion>.Instance, StreamingVersions = EmptyDataList<AlternateAlbumVersion>.Instance };
        /// <summary>
        /// Versions returned by GetAlternateVersions with false, minus the group versions, so the
        /// two sets never overlap.
        /// </summary>
        private HashSet<LibraryAlbum> _library_other_alternates = new HashSet<LibraryAlbum>();
        private HashSet<LibraryAlbum> _library_group_alternates = new HashSet<LibraryAlbum>();
        /// <summary>
        /// Distinct streaming equivalents sorted with AlbumLiteQualityComparer; only a successful,
        /// current lookup replaces them.
        /// </summary>
        private List<AlbumLite> _streaming_alternates = new List<AlbumLite>();
        /// <summary>
        /// False until ActivateFull; while false, _RefreshStreamingData returns at once.
        /// </summary>
        private bool _full;
        /// <summary>
        /// Incremented for each lookup; a callback whose captured value no longer matches drops its
        /// result.
        /// </summary>
        private int _refresh_streaming_seq;
        /// <summary>
        /// Null until the first refresh, which lets the first call through the equality check.
        /// </summary>
        private HashSet<MediaSource> _last_services_loggedin;

        /// <summary>
        /// _albumlite is the same object as libraryalbum seen as an AlbumLite. _Compute throws
        /// InvalidOperationException if the album has no database record, so construction then
        /// fails.
        /// </summary>
        public LibraryAlbumDetails(Library library, LibraryAlbum libraryalbum)
        {
            _library = library;
            _libraryalbum = libraryalbum;
            _albumlite = libraryalbum;
            _persistent_id = libraryalbum.ToPersistentId();
            _Compute();
        }

        public void ActivateFull()
        {
            // Must be set before the refresh below, because _RefreshStreamingData does nothing
            // while _full is false.
            _full = true;
            Debug.WriteInfo("[library/albumdetails] Created album details screen for {0}", _libraryalbum);
            Debug.WriteInfo("[library/albumdetails] {0}", string.Join(", ", _libraryalbum.SourceIds.Select(x=> Sooid.Encode(TinySooid.Get(x)))));
            _RefreshStreamingData();
        }

        private void _RefreshStreamingData()
        {
            if (!_full) return;

            // Skips the lookup when the set of logged-in sources has not changed since the last
            // one. The first call has a null set, so `?? false` lets it through; a later
            // EndMutation with the same set returns here, and logging in to another service
            // triggers a new fetch.
            var servicesloggedin = LibraryUtils.GetLoggedInMediaSources(_library);
            if (_last_services_loggedin?.SetEquals(servicesloggedin) ?? false)
                return;
            _last_services_loggedin = servicesloggedin;

            // Streaming equivalents are only looked up when the recommendation context has
            // collections; otherwise the alternates are marked ready at once with only library
            // versions.
            if (_library.State.Metadata.RecommendationContext.Collections.Count > 0)
            {
                // The callback decrements even when its result is stale or failed, so every
                // increment here is matched.
                _SetLoading(+1);
                // Union of this album's source ids and those of every library alternate, so an
                // equivalent of any local version is found; the HashSet drops repeated ids.
                var sourceids = new HashSet<long>();
                sourceids.AddAll(_libraryalbum.SourceIds);
                foreach (var x in _library_group_alternates)
                    sourceids.AddAll(x.SourceIds);
                foreach (var x in _library_other_alternates)
                    sourceids.AddAll(x.SourceIds);

                var seq = ++_refresh_streaming_seq;
                _library.State.Metadata.GetEquivalentAlbumLites(sourceids, _library.State.Metadata.RecommendationContext, _library.LibraryApi.ContentPreferencesString, result =>
                {
                    _SetLoading(-1);
                    // If a later refresh started, the counter has moved on and this result is
                    // discarded. For example, refresh 1 captures 1, a login change starts refresh
                    // 2, and when result 1 arrives 1 != 2, so it is ignored.
                    if (seq != _refresh_streaming_seq) return;
                    // A failed lookup keeps the previous streaming alternates and ready flag.
                    if (result.IsSuccess)
                    {
                        WriteBarrier();
                        _streaming_alternates.Replace(result.Value.Distinct());
                        _streaming_alternates.Sort(AlbumLiteQualityComparer.Instance);
                        Debug.WriteInfo("[library/albumdetails] found {0} streaming service alternates", _streaming_alternates.Count);
                        // Only the version lists and _ismissingtracks depend on streaming results,
                        // so no full _Compute is needed.
                        _UpdateAlternatesList();
                        _alternate_versions_ready = true;
                        OnChanged();
                    }
                }
                );
            }
            else
            {
                WriteBarrier();
                _alternate_versions_ready = true;
                OnChanged();
            }

            // Runs in both branches above and is not sequence-checked. It requires State.Qobuz to
            // be logged in and the service album id to have TinySooid type 200, the same code
            // QobuzAlbumId tests.
            if ((_library.State.Qobuz?.IsLoggedIn ?? false) && _libraryalbum.ServiceAlbumId != null && TinySooid.GetType(_libraryalbum.ServiceAlbumId ?? 0) == 200)
                _library.State.Qobuz.GetAlbumAuxFiles(_libraryalbum.ServiceAlbumId ?? 0, result =>
                {
                    if (result.IsSuccess)
                    {
                        WriteBarrier();
                        _service_documents = result.Value;
                        // A full _Compute is needed because the associated documents list, which
                        // includes these documents, is only built there.
                        _Compute();
                        OnChanged();
                    }
                    else
                    {
                        Base.Log.WriteWarning("[music/albumdetails] failed to get auxfiles: " + result);
                    }
                });
        }

        /// <summary>
        /// Fires Changed on every change so that observers of IsLoading see both the start and the
        /// end of a lookup.
        /// </summary>
        private void _SetLoading(int inc)
        {
            WriteBarrier();
            _isloading += inc;
            OnChanged();
        }

        protected override LibraryAlbumDetails Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the lists, sets and review with the
            // original.
            return (LibraryAlbumDetails) MemberwiseClone();
        }

        /// <summary>
        /// Marks the album only while it is retained and the performer is one of its main
        /// performers; the recompute waits for EndMutation.
        /// </summary>
        internal void OnDirty(LibraryPerformer performer)
        {
            if (_referencecount > 0)
            {
                if (_libraryalbum.MainPerformers.Contains(performer))
                {
                    _dirty = true;
                }
            }
        }

        /// <summary>
        /// Marks the album when a changed track belongs to it.
        /// </summary>
        internal void OnDirty(LibraryTrack track)
        {
            if (_referencecount > 0)
            {
                if (track.Album == _libraryalbum)
                {
                    _dirty = true;
                }
            }
        }

        /// <summary>
        /// Marks the album when the changed album is this one, by reference.
        /// </summary>
        internal void OnDirty(LibraryAlbum album)
        {
            if (_referencecount > 0)
            {
                if (album == _libraryalbum)
                {
                    _dirty = true;
                }
            }
        }

        /// <summary>
        /// Refreshes streaming data at the end of every mutation, dirty or not, so login changes
        /// are picked up; the refresh itself returns early when nothing changed.
        /// </summary>
        internal void EndMutation()
        {
            if (_referencecount == 0) return;
            _RefreshStreamingData();
            if (_dirty)
            {
                WriteBarrier();
                _dirty = false;
                // True only when there is at least one track and every track's media location is
                // unavailable; an empty track list gives false.
                var allmissing = _tracks_sorted_dups.Count > 0 && _tracks_sorted_dups.All(x => !_library.State.GetIsMediaAvailable(x.ContentLocation.LocationId));
                // Treats the album as deleted when it has no references left, unless its tracks
                // are only offline.
                if (!_deleted && !_libraryalbum.HasReferences && !allmissing)
                {
                    _deleted = true;
                    // Tallies the albums that still-referenced tracks now belong to and passes the
                    // vote's Value, or null when no track voted, to the Deleted handlers.
                    var vote = new MajorityVote<LibraryAlbum>();
                    foreach (var x in _tracks_sorted_dups.Select(x => ((LibraryTrack)((LibraryTrackDetails)x).LibraryTrack)).Where(x => x.HasReferences && x.Album != null))
                        vote.Add(x.Album);
                    var newalbum = (vote.Count == 0) ? null : vote.Value;
                    FireEvent(DeletedEvent, h => h(this, newalbum));
                }

                // The recompute still runs after a deletion so the track lists and properties
                // reflect the new state.
                Recomputes++;
                _Compute();
                OnChanged();
            }
        }

        /// <summary>
        /// Orders by media number, then track number, then title (string.CompareTo, which is
        /// culture-sensitive), then track id. For example, disc 1 track 2 comes before disc 2 track
        /// 1.
        /// </summary>
        private int _CompareTracks(Track a, Track b)
        {
            int cmp;
            cmp = a.MediaNumber.CompareTo(b.MediaNumber);
            if (cmp != 0) return cmp;
            cmp = a.TrackNumber.CompareTo(b.TrackNumber);
            if (cmp != 0) return cmp;
            cmp = a.Title.CompareTo(b.Title);
            if (cmp != 0) return cmp;
            return a.TrackId.CompareTo(b.TrackId);
        }

        public TinyPersistentAlbumId ToTinyPersistentId()
        {
            return _libraryalbum.ToTinyPersistentId();
        }

        public PersistentAlbumId ToPersistentId()
        {
            return _persistent_id;
        }

        public PersistentAlbumId PersistentAlbumId => _persistent_id;

        private void _Compute()
        {
            // trace_errors only affects logging; a missing record still throws.
            if (!_library.Database.TryGetValue(_libraryalbum.AlbumId, out _data, trace_errors: true))
                throw new System.InvalidOperationException();

            if (_data.Review is not null)
            {
                // The converted review is shown at once, and the asynchronous link resolution
                // later replaces it and fires Changed.
                _review = LibraryUtils.ConvertReview(_library, AlbumId, _data.Review);
                LibraryUtils.ResolveReviewLinks(_library, AlbumId, _data.Review, (review) =>
                {
                    WriteBarrier();
                    _review = review;
                    OnChanged();
                });
            }
            else
            {
                _review = null;
            }

            // Keeps the existing detail objects keyed by their track, so holders of them keep the
            // same instances across recomputes; ToDictionary would throw on duplicate entries
            // without Distinct.
            var existing = _tracks_sorted_dups.Select(x => (LibraryTrackDetails)x).Distinct().ToDictionary(x => x.LibraryTrack);
            // Tracks that share a performance share one LibraryPerformanceDetails, reused from the
            // previous list when possible.
            var existing_performances = new Dictionary<LibraryPerformance,LibraryPerformanceDetails>();
            foreach (var x in _tracks_sorted_dups)
            {
                var libperf = (LibraryPerformanceDetails)((LibraryTrackDetails)x).PerformanceDetails;
                if (libperf != null)
                    existing_performances[libperf.LibraryPerformance] = libperf;
            }
            _tracks_sorted_dups.Replace(_libraryalbum.TracksInOrder.Select(x =>
            {
                LibraryPerformanceDetails performance_details = null;
                // A new performance details object is created only for a performance not yet seen
                // and is cached here, so a second track of the same performance reuses it.
                if (x.Performance != null && !existing_performances.TryGetValue(x.Performance, out performance_details))
                    existing_performances[x.Performance] = performance_details = new LibraryPerformanceDetails(_library, x.Performance);
                LibraryTrackDetails details;
                // Known tracks are updated in place; new ones get fresh details.
                if (existing.TryGetValue(x, out details))
                {
                    details.Update(_library, x, performance_details);
                    return (Track)details;
                }
                return new LibraryTrackDetails(_library, x, performance_details);
            }));

            //setup performance tracks before computing performance
            foreach (var grp in _tracks_sorted_dups.Where(x=>x.PerformanceDetails is not null).ToLookup(x => (LibraryPerformanceDetails)x.PerformanceDetails))
            {
                // Groups are keyed by details instance, and tracks without a performance are left
                // out.
                grp.Key.SetTracks(grp);
            }
            
            _images = _libraryalbum.Images.Select(x => (Image) x).ToDataList();
            _seealso.Replace(_GetRelationships(AlbumRelationshipType.SeeAlso));
            _similaralbums.Replace(_GetRelationships(AlbumRelationshipType.SimilarAlbum));
            _wasinfluencedby.Replace(_GetRelationships(AlbumRelationshipType.WasInfluencedBy));
            _soundssimilar.Replace(_GetRelationships(AlbumRelationshipType.SoundsSimilar));
            _wasinspiredby.Replace(_GetRelationships(AlbumRelationshipType.WasInspiredBy));
            _issequelto.Replace(_GetRelationships(AlbumRelationshipType.IsSequelTo));
            _isparodyof.Replace(_GetRelationships(AlbumRelationshipType.IsParodyOf));
            // Cover images are the image aux files, excluding any whose image id equals the main
            // album image.
            var covers = _libraryalbum.AuxFiles.Where(x => x.Type == MusicDb.AuxFileType.Image && !_IsSameAsMainImage(x)).ToList();
            if (covers.Count > 0)
            {
                // When every cover has a folder index and no two indices repeat, folder order
                // wins. For example, indices 2, 0, 1 are used as 0, 1, 2, while 0, 0, 1 fall
                // through to the type ordering below.
                if (covers.All(x=>x.ImageProperties.Value.FolderIndex is not null))
                {
                    if (covers.Select(x=>x.ImageProperties.Value.FolderIndex.Value).Distinct().Count() == covers.Count)
                    {
                        _associated_images.Replace(covers.OrderBy(x=>x.ImageProperties.Value.FolderIndex.Value));
                        // Jumps past the type ordering and the Clear, but documents, alternates
                        // and the external id are still computed.
                        goto dont_sort;
                    }
                }
                var cmp = new SmartComparer();
                // Within each image type, files are ordered by relative path with SmartComparer,
                // and a null path counts as an empty string.
                var backs = covers.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.BackCover).OrderBy(x => x.RelativePath ?? "", cmp).ToList();
                var liners = covers.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Liner).OrderBy(x => x.RelativePath ?? "", cmp).ToList();
                var inlays = covers.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Inlay).OrderBy(x => x.RelativePath ?? "", cmp).ToList();
                var discs = covers.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Disc).OrderBy(x => x.RelativePath ?? "", cmp).ToList();
                var photos = covers.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Photo).OrderBy(x => x.RelativePath ?? "", cmp).ToList();
                var fronts = covers.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.FrontCover).OrderBy(x => x.RelativePath ?? "", cmp).ToList();
                var unknowns = covers.Where(x => x.ImageProperties.Value.Type == AuxFileImageType.Unknown).OrderBy(x => x.RelativePath ?? "", cmp).ToList();

                // The back cover with the most pixels is moved to the front. Final order: that
                // back, liners, discs, inlays, photos, unknowns, fronts, then the other backs;
                // with backs of 600x600 and 1200x1200, the 1200 one is first and the 600 one is
                // last.
                var largest = backs.OrderByDescending(x => x.ImageProperties.Value.Width * x.ImageProperties.Value.Height).FirstOrDefault();
                var sorted = new List<AuxFile>();
                if (largest is not null)
                {
                    sorted.Add(largest);
                    backs.Remove(largest);
                }
                sorted.AddRange(liners);
                sorted.AddRange(discs);
                sorted.AddRange(inlays);
                sorted.AddRange(photos);
                sorted.AddRange(unknowns);
                sorted.AddRange(fronts);
                sorted.AddRange(backs);
                _associated_images.Replace(sorted);
            }
            else
            {
                _associated_images.Clear();
            }
            dont_sort:
            _associated_documents.Replace(_libraryalbum.AuxFiles.Where(x => x.Type == MusicDb.AuxFileType.Document).Select(x => (AuxFile)x).Concat(_service_documents));
            // Taken from the first source id, or null when the album has none.
            _externalalbumid = _libraryalbum.SourceIds.Count() == 0 ? (Sooid?)null : TinySooid.Get(_libraryalbum.SourceIds.First());
            _library_group_alternates.Replace(_library.GetAlternateVersions(_libraryalbum, true));
            // Group alternates are removed so an album shows up in only one list.
            _library_other_alternates.Replace(_library.GetAlternateVersions(_libraryalbum, false).Except(_library_group_alternates));

            Debug.WriteInfo("[library/albumdetails] found {0} ingroup alternates, {1} other alternates", _library_group_alternates.Count, _library_other_alternates.Count);

            _UpdateAlternatesList();
        }

        /// <summary>
        /// Recomputes _ismissingtracks and the three version lists from the current alternates;
        /// called by _Compute and by the streaming callback.
        /// </summary>
        private void _UpdateAlternatesList()
        {
            _ismissingtracks = null;
            foreach (var x in _streaming_alternates)
            {
                // Only the first streaming alternate with this album's service id decides. For
                // example, 10 local tracks against a TrackCount of 12 gives true, 12 against 12
                // gives false, and no match leaves null.
                if (_libraryalbum.ServiceAlbumId == x.AlbumId)
                {
                    if (_tracks_sorted_dups.Count() < ((Eldelin.Broker.Metadata.MetadataAlbumLite)x).TrackCount)
                    {
                        _ismissingtracks = true;
                        break;
                    }
                    else
                    {
                        _ismissingtracks = false;
                        break;
                    }
                }
            }

            // Service ids of the library alternates; streaming versions with these ids are left
            // out so an album held locally is not also listed as a streaming version.
            var ignores = _library_group_alternates.Concat(_library_other_alternates).Where(x => x.ServiceAlbumId != null).Select(x => x.ServiceAlbumId.Value).ToSet();
            // Group versions put non-duplicates first (false sorts before true), then higher
            // quality, then more tracks. Other versions use quality, then track count. Streaming
            // versions use quality, then TrackCount, which is 0 for entries that are not
            // MetadataAlbumLite.
            _alternate_album_versions = new AlternateAlbumVersions
            {
                LibraryGroupVersions = _library_group_alternates.OrderBy(x => x.IsDuplicate).ThenByDescending(x => x, AlbumLiteQualityComparer.Instance).ThenByDescending(x => x.Tracks.Count).Select(x => LibraryUtils.MakeAlternateAlbumVersion(_library, x)).ToDataList(),
                LibraryOtherVersions = _library_other_alternates.OrderByDescending(x => x, AlbumLiteQualityComparer.Instance).ThenByDescending(x => x.Tracks.Count).Select(x => LibraryUtils.MakeAlternateAlbumVersion(_library, x)).ToDataList(),
                StreamingVersions = _streaming_alternates.Where(x => !ignores.Contains(x.AlbumId)).OrderByDescending(x => x, AlbumLiteQualityComparer.Instance).ThenByDescending(x => (x as Eldelin.Broker.Metadata.MetadataAlbumLite)?.TrackCount ?? 0).Select(x => LibraryUtils.MakeAlternateAlbumVersion(x)).ToDataList()
            };
        }

        // It must be excluded because it is common in the audio file and the jacket image.
        private bool _IsSameAsMainImage(LibraryAuxFile af)
        {
            // True only when the album has a main image with an id equal to the aux file's image
            // id; a missing image or id gives false.
            if (Image == null) return false;
            if (Image.ImageId == null) return false;
            if (Image.ImageId != af.ImageProperties.Value.ImageId) return false;
            return true;
        }

        private IEnumerable<AlbumLite> _GetRelationships(AlbumRelationshipType type)
        {
            // Resolves each relationship of the given type to a library album and drops ids not
            // found; the lazy sequence is consumed by the Replace calls in _Compute.
            return _data.Relationships.Where(x => x.RelationshipType == type).Select(x => _library.GetAlbumById(x.AlbumId)).Where(x => x != null);
        }
        
        public long AlbumId=>_albumlite.AlbumId;
        public Broker.Api.Broker Broker=>Modules.Core.Api;
        public MediaSource Source=>MediaSource.Library;
        public MediaSource ContentSource=>_albumlite.ContentSource;
        internal LibraryAlbum LibraryAlbum=>_libraryalbum;
        public string Title=>_albumlite.Title;
        public LocalizedTextLookup LocalizedTitle=>_albumlite.LocalizedTitle;
        public AlbumType Type=>_albumlite.Type;
        /// <summary>
        /// Returns the service album id only when its TinySooid type is 166. Because the three
        /// properties test different codes (166, 200, 205), at most one of them is non-null.
        /// </summary>
        public long? TidalAlbumId=> _libraryalbum.SafeServiceAlbumId.HasValue && TinySooid.GetType(_libraryalbum.SafeServiceAlbumId.Value) == 166 ? _libraryalbum.SafeServiceAlbumId.Value : (long?)null;
        public long? QobuzAlbumId => _libraryalbum.SafeServiceAlbumId.HasValue && TinySooid.GetType(_libraryalbum.SafeServiceAlbumId.Value) == 200 ? _libraryalbum.SafeServiceAlbumId.Value : (long?)null;
        public long? KKBoxAlbumId => _libraryalbum.SafeServiceAlbumId.HasValue && TinySooid.GetType(_libraryalbum.SafeServiceAlbumId.Value) == 205 ? _libraryalbum.SafeServiceAlbumId.Value : (long?)null;
        public bool? IsMissingTracks => _ismissingtracks;
        public string FilterKey=>_albumlite.FilterKey;
        public string SortKey=>_albumlite.SortKey;
        public int? Rating=>_albumlite.Rating;
        /// <summary>
        /// Reads the first main performer, so it needs MainPerformers to be non-empty.
        /// </summary>
        public PerformerLite MainPerformer=>_albumlite.MainPerformers[0];
        public DataList<PerformerLite> MainPerformers=>_albumlite.MainPerformers;
        public LocalizedTextLookup LocalizedPerformedBy=>_albumlite.LocalizedPerformedBy;
        public string PerformedBy=>_albumlite.PerformedBy;
        public string PerformedByFilterKey=>_albumlite.PerformedByFilterKey;
        public string PerformedBySortKey=>_albumlite.PerformedBySortKey;
        public string LastFirstPerformedBySortKey=>_albumlite.LastFirstPerformedBySortKey;
        public bool IsVariousArtists=>_albumlite.IsVariousArtists;
        public NullDate OriginalReleaseDate=>_albumlite.OriginalReleaseDate;
        public NullDate ReleaseDate=>_albumlite.ReleaseDate;
        public NullDate RecordingStartDate=>_data.RecordingStartDate.ToNullDate();
        public NullDate RecordingEndDate=>_data.RecordingEndDate.ToNullDate();
        public DateTime? ImportDate=>_albumlite.ImportDate;
        public bool IsDuplicate=>_albumlite.IsDuplicate;
        public bool IsHidden=>_albumlite.IsHidden;
        public bool IsPick=>_albumlite.IsPick;
        public ProfileData<int?> ProfileRating=>_albumlite.ProfileRating;
        public ProfileData<bool> IsFavorite=>_albumlite.IsFavorite;
        public ProfileData<bool> IsBanned=>_albumlite.IsBanned;
        public ProfileData<bool> IsListenLater=>_albumlite.IsListenLater;
        public bool GetIsListenLater(Guid profileid)=> Read(self=>self._albumlite.GetIsListenLater(profileid));
        public bool IsIdentified=>_libraryalbum.SafeIsIdentified;
        public bool IsIdentificationInProgress=>_libraryalbum.SafeIsIdentificationInProgress;
        public int? MaxMediaNumber=>_albumlite.MaxMediaNumber;
        public int? MediaCount=>_albumlite.MediaCount;
        public double? LoudnessRange=>_albumlite.LoudnessRange;
        public ProfileData<PlayInfo> PlayInfo=>_libraryalbum.SafePlayInfo;
        public ProfileData<PlayInfo> PlayInfoAggregated=>_libraryalbum.SafePlayInfoAggregated;
        public bool IsAvailable=>_libraryalbum.SafeHasReferences;
        public string Version=>_data.Version;
        public AlbumFormat AlbumFormat=>_albumlite.AlbumFormat;
        /// <summary>
        /// Read wraps the fields that the refresh callbacks and recomputes replace.
        /// </summary>
        public bool IsLoading=>Read(self=>self._isloading != 0);
        public double? Popularity=>_albumlite.Popularity;        
        public DataList<Image> Images=>Read(self=>self._images);
        public Image Image=>_albumlite.Image;
        public DataList<string> Labels=>_libraryalbum.SafeLabels;
        public DataList<string> Genres=>_libraryalbum.SafeGenres;
        public DataList<GenreLite> GenreObjects=>_libraryalbum.SafeGenreObjects;
        public DataList<string> LocalGenres=>_libraryalbum.SafeLocalGenres;
        public DataList<string> MetadataGenres=>_libraryalbum.SafeMetadataGenres;
        public DataList<string> EditGenres=>_libraryalbum.SafeEditGenres;
        public DataList<TagLite> Tags =>_albumlite.Tags;
        public DataList<long> SourceAlbumIds=>_libraryalbum.SafeSourceIds;
        public Sooid? ExternalAlbumId=>_externalalbumid;
        public long? ZalsabexAlbumId=>_libraryalbum.ZalsabexAlbumId;
        public long? ZalsabexReleaseId=>_libraryalbum.ZalsabexReleaseId;
        public DataList<Credit> Credits=>_libraryalbum.SafeCredits;

        /// <summary>
        /// Returns the shared list itself, which _Compute refills in place.
        /// </summary>
        public DataList<Track> Tracks=>Read(self=>self._tracks_sorted_dups);
        public bool IsLive=>Read(self=>self._libraryalbum.SafeIsLive);
        public bool IsCompilation=>Read(self=>self._libraryalbum.SafeIsCompilation);
        public bool IsBootleg=>Read(self=>self._libraryalbum.SafeIsBootleg);
        public bool ContainsExplicitContent=>Read(self=>_libraryalbum.SafeContainsExplicitContent);

        public bool IsExportSupported=>_albumlite.IsExportSupported;
        public bool IsDownloadSupported=> _albumlite.IsDownloadSupported;

        public string ProductCode=>_data.ProductCode;
        public string Country=>_data.Country;
        public string CatalogNumber=>_data.CatalogNumber;
        public NullDate ShowPerformanceDate=>_albumlite.ShowPerformanceDate;
        public string ShowVenueName=>_albumlite.ShowVenueName;
        public string ShowVenueCity=>_albumlite.ShowVenueCity;
        public string ShowVenueState=>_albumlite.ShowVenueState;
        public string ShowVenueCountry=>_albumlite.ShowVenueCountry;
        public IList<string> ShowNotes=>_albumlite.ShowNotes;
        public bool HasShowData=>Read(self=>self._albumlite.HasShowData);
        public bool HasVenueData=>Read(self=>self._albumlite.HasVenueData);
        public event Action<Album, AlbumBase> Deleted
        {
            add => AddHandler(DeletedEvent, value);
            remove => RemoveHandler(DeletedEvent, value);
        }
        public event Action<AlbumLite> Changed
        {
            add => AddHandler(ChangedEvent, value);
            remove => RemoveHandler(ChangedEvent, value);
        }

        /// <summary>
        /// Called after each recompute, loading-count change and callback update.
        /// </summary>
        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
        /// <summary>
        /// The relationship lists are the shared instances refilled by _Compute.
        /// </summary>
        public DataList<AlbumLite> SeeAlso=>_seealso;
        public DataList<AlbumLite> SimilarAlbums=>_similaralbums;
        public DataList<AlbumLite> WasInfluencedBy=>_wasinfluencedby;
        public DataList<AlbumLite> SoundsSimilar=>_soundssimilar;
        public DataList<AlbumLite> WasInspiredBy=>_wasinspiredby;
        public DataList<AlbumLite> IsSequelTo=>_issequelto;
        public DataList<AlbumLite> IsParodyOf=>_isparodyof;
        public long? LibraryAlbumId=>_albumlite.LibraryAlbumId;
        public DataList<AuxFile> AssociatedImages=>_associated_images;
        public DataList<AuxFile> AssociatedDocuments => _associated_documents;
        public Review Review=>Read(self=>self._review);
        public bool AlternateVersionsReady=>Read(self=>self._alternate_versions_ready);
        /// <summary>
        /// Always the empty list; the alternates are exposed through AlternateAlbumVersions.
        /// </summary>
        public DataList<AlternateAlbumVersion> AlternateVersions => EmptyDataList<AlternateAlbumVersion>.Instance;
        public AlternateAlbumVersions AlternateAlbumVersions => Read(self=>self._alternate_album_versions);
        /// <summary>
        /// Gathers the distinct works of the tracks' performances, skipping tracks without a
        /// performance or work. The awaited counts are posted back through clientcx to invoke the
        /// callback.
        /// </summary>
        public void GetWorkCounts(GetWorkCountsMode mode, bool only_complete_performances, ResultCallback<DataList<WorkCounts>> cb_result)
        {
            Post(async (clientcx) =>
            {
                var x = await _library.LibraryApi.GetWorkCounts(mode, only_complete_performances, _tracks_sorted_dups.Select(x=>(x as LibraryTrackDetails).LibraryTrack?.Performance?.Work).Where(x=>x is not null).Distinct().ToList());
                clientcx.Post(() => cb_result(new Result<DataList<WorkCounts>>(x)));
            });
        }

        /// <summary>
        /// Stops at zero, so further calls after the last release have no effect.
        /// </summary>
        public void Destroy()
        {
            if (_referencecount == 0) return;
            _referencecount--;
        }

        /// <summary>
        /// Recomputes on every retain, so changes ignored while the count was zero are picked up.
        /// </summary>
        internal void Retain()
        {
            var cnt = _referencecount;
            _referencecount++;
            if (cnt >= 0) _Compute();
        }

        /// <summary>
        /// Recommended albums go to the library API when discovery is supported. Library queries
        /// build criteria from this album's main performers according to mode, and other sources
        /// get an empty query.
        /// </summary>
        public void GetAlbums(Sooid profileid, MediaSource source, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<AlbumLite>> cb_result)
        {
            if (mode == GetAlbumsMode.RecommendedAlbums)
            {
                if (!_library.State.Config.DiscoveryFeaturesSupported)
                {
                    cb_result(Status.NotSupported);
                    return;
                }
                _library.LibraryApi.GetRecommendedAlbums(_albumlite, profileid, source, mode, criteria, cb_result);
                return;
            }

            if (source == MediaSource.Library)
            {
                // Copies the language preferences, so later changes to the caller's list don't
                // affect this query.
                var lib_criteria = new AlbumQueryCriteria
                {
                    Ordering = criteria.Ordering,
                    IncludeHidden = criteria.IncludeHidden,
                    LanguagePreferences = new List<string>(criteria.LanguagePreferences),
                };

                switch (mode)
                {
                    // Albums whose main performers include this album's, limited to the album, EP,
                    // artist and single types. With no main performers, RequiresMissingItems is
                    // set instead.
                    case GetAlbumsMode.MyAlbums:
                        lib_criteria.RequireMainPerformers = _albumlite.MainPerformers.Select(x => x).ToList();
                        if (lib_criteria.RequireMainPerformers.Count == 0) lib_criteria.RequiresMissingItems = true;
                        lib_criteria.RequireTypes.Add(AlbumType.Album);
                        lib_criteria.RequireTypes.Add(AlbumType.Ep);
                        lib_criteria.RequireTypes.Add(AlbumType.Artist);
                        lib_criteria.RequireTypes.Add(AlbumType.Single);
                        break;
                    // The same performer rule as MyAlbums but with those four types excluded, so
                    // the two modes split one performer's albums between them.
                    case GetAlbumsMode.OtherAlbumsExtra:
                        lib_criteria.ExcludeTypes.Add(AlbumType.Album);
                        lib_criteria.ExcludeTypes.Add(AlbumType.Ep);
                        lib_criteria.ExcludeTypes.Add(AlbumType.Artist);
                        lib_criteria.ExcludeTypes.Add(AlbumType.Single);
                        lib_criteria.RequireMainPerformers = _albumlite.MainPerformers.Select(x => x).ToList();
                        if (lib_criteria.RequireMainPerformers.Count == 0) lib_criteria.RequiresMissingItems = true;
                        break;
                    // Albums where these performers appear without being main performers.
                    case GetAlbumsMode.Performances:
                        lib_criteria.RequirePerformers = _albumlite.MainPerformers.Select(x => x).ToList();
                        lib_criteria.ExcludeMainPerformers = _albumlite.MainPerformers.Select(x => x).ToList();
                        break;
                    case GetAlbumsMode.Production:
                        lib_criteria.RequireProduction = _albumlite.MainPerformers.Select(x => x).ToList();
                        break;
                    // Any other mode reports NotSupported without querying.
                    default:
                        cb_result(Status.NotSupported);
                        return;
                }

                _library.LibraryApi.AlbumQuery(profileid, lib_criteria, cb_result);
                return;
            }

            // Non-library sources get an empty result rather than an error status.
            cb_result(new EmptyQuery<AlbumLite>());
        }
    }
}
