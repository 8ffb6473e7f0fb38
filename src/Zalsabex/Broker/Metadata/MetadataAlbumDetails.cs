/*
 * Presents one album from a metadata service as a detail view, built from a lite album record plus
 * service track and credit lists. The constructor turns those records into track, credit and
 * performance objects, links performances to tracks by performance id, and for some albums starts
 * an asynchronous fetch of auxiliary documents. Most properties read through Read and delegate to
 * the lite record, while each mutation calls WriteBarrier before changing a field and OnChanged
 * after it. ActivateFull starts the alternate-version lookup, which OnThreadExit runs again when
 * the library album id changes. Destroy tears down the tracks and detaches from the lite record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Modules;
using Zalsabex.Broker.Music;
using Eldelin;
using Module = Zalsabex.Broker.Modules.Core;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.Metadata {
    using Image = Zalsabex.Broker.Api.Image;
    public class MetadataAlbumDetails : SharedObject<MetadataAlbumDetails, MediaThread>, Api.Album
    {
        /// <summary>
        /// Context captured at construction and used by properties and callbacks; OnThreadExit and
        /// _RefreshAlternateVersions also receive a context argument.
        /// </summary>
        private readonly Context _metacx;
        private long _albumid;
        private Api.AlbumType _albumtype;
        /// <summary>
        /// Built once in the constructor, and every element is a MetadataTrackDetails; the casts in
        /// OnThreadExit, GetWorkCounts and Destroy rely on that.
        /// </summary>
        private DataList<Track> _tracks;
        private DataList<Credit> _credits;
        /// <summary>
        /// Starts empty and is replaced only when the auxiliary file fetch started by the
        /// constructor succeeds.
        /// </summary>
        private DataList<AuxFile> _documents = EmptyDataList<AuxFile>.Instance;
        /// <summary>
        /// Stays null for an album with no tracks.
        /// </summary>
        private int? _maxmedianumber;
        private DataList<long> _sourcealbumids;
        /// <summary>
        /// Set from the first service source album id.
        /// </summary>
        private Sooid? _externalalbumid;
        private bool _isavailable;
        private bool _deleted;
        /// <summary>
        /// Filled lazily by _PerformedBySortKey.
        /// </summary>
        private string _performedby_sortkey;
        /// <summary>
        /// Library album id matching this service album, or null; OnThreadExit compares it against
        /// the library and updates it.
        /// </summary>
        private long? _libraryalbumid;
        private PersistentAlbumId _persistent_id;
        private MetadataAlbumFormat _format;
        /// <summary>
        /// Count of outstanding streaming lookups; IsLoading is true while it is nonzero.
        /// </summary>
        private int _isloading;
        /// <summary>
        /// Starts with all three lists empty, so readers get empty lists rather than null before
        /// any refresh.
        /// </summary>
        private AlternateAlbumVersions _alternate_album_versions =
            new AlternateAlbumVersions {
                LibraryGroupVersions = EmptyDataList<AlternateAlbumVersion>.Instance,
                LibraryOtherVersions = EmptyDataList<AlternateAlbumVersion>.Instance,
                StreamingVersions = EmptyDataList<AlternateAlbumVersion>.Instance,
            };
        /// <summary>
        /// Library albums treated as alternate versions; replaced in place on each refresh.
        /// </summary>
        private HashSet<LibraryAlbum> _library_alternates = new HashSet<LibraryAlbum>();
        /// <summary>
        /// Streaming lookup results, de-duplicated and sorted by quality when a lookup succeeds.
        /// </summary>
        private List<Api.AlbumLite> _streaming_alternates = new List<Api.AlbumLite>();
        private MetadataAlbumLite _metadataalbumlite;
        /// <summary>
        /// Holds the same record as _metadataalbumlite; this field is the one whose Changed event
        /// is subscribed and later unsubscribed.
        /// </summary>
        private MetadataAlbumLite _albumlite;
        /// <summary>
        /// Set by ActivateFull; OnThreadExit re-runs the alternate lookup only when this is true.
        /// </summary>
        private bool _full;
        /// <summary>
        /// Becomes true once a refresh finishes, on success or failure; nothing resets it.
        /// </summary>
        private bool _alternate_versions_ready;

        /// <summary>
        /// trackcredits is keyed by service track id, and a track with no entry gets an empty
        /// credit array.
        /// </summary>
        internal MetadataAlbumDetails(
            Context metacx,
            MetadataAlbumLite metadataalbumlite,
            IList<ServiceProxies.MetadataService2.Track> tracks,
            IList<ServiceProxies.MetadataService2.Credit> albumcredits,
            IDictionary<string, IList<ServiceProxies.MetadataService2.Credit>> trackcredits)
        {
            _metacx = metacx;
            _metadataalbumlite = metadataalbumlite;
            _albumlite = metadataalbumlite;
            _albumid = _albumlite.AlbumId;
            // Forwards changes of the lite record as this object's Changed; Destroy removes the
            // handler.
            _albumlite.Changed += ev_albumlite_changed;
            _libraryalbumid = metacx.Library.GetLibraryAlbumId(_albumid);

            // Only exact matches map to a named type, so null or any other string, e.g. "EP",
            // becomes Unknown.
            _albumtype = metadataalbumlite.MD2Album.albumType == null
                ? AlbumType.Unknown
                : metadataalbumlite.MD2Album.albumType == "Main"
                    ? AlbumType.Main
                    : metadataalbumlite.MD2Album.albumType == "Single"
                        ? AlbumType.Single
                        : metadataalbumlite.MD2Album.albumType == "ExtendedPlay"
                            ? AlbumType.ExtendedPlay
                            : metadataalbumlite.MD2Album.albumType == "Soundtrack"
                                ? AlbumType.Soundtrack
                                : metadataalbumlite.MD2Album.albumType == "Show"
                                    ? AlbumType.Show
                                    : metadataalbumlite.MD2Album.albumType == "Other"
                                        ? AlbumType.Other
                                        : AlbumType.Unknown;

            _credits =
                albumcredits
                    .Select(x => metacx.GetCredit(x))
                    .ToDataList();

            // When the service gives no format, _format stays null and every track receives a null
            // format.
            if (_metadataalbumlite.MD2Album.albumFormat != null)
            {
                _format = new MetadataAlbumFormat(_metadataalbumlite.MD2Album.albumFormat);
            }

            // Each track gets this album as parent and null in the performance slot; performances
            // are attached later by SetPerformance. The cast expects the context to return a
            // MetadataTrackLite.
            _tracks =
                tracks
                    .Select(md2track => new MetadataTrackDetails(
                        metacx,
                        (MetadataTrackLite)metacx.GetOrCreateTrackLite(md2track),
                        this,
                        null,
                        _format,
                        trackcredits.TryGetValue(md2track.trackId, out var val) ? val : Array.Empty<ServiceProxies.MetadataService2.Credit>()))
                    .ToDataList<Track>();

            // With no tracks the field stays null.
            if (_tracks.Count > 0)
            {
                _maxmedianumber = _tracks.Max(x => x.MediaNumber);
            }

            // Performances for all tracks.
            var performances = tracks
                .Select(x => x.performanceId)
                .Where(x => x != null)
                .Select(x => metacx.GetPerformanceLite(new Sooid(x)))
                .ToList();

            // Matching compares each track's raw performance id string with the encoded form of
            // the performance id. Every matching track is given the same details object. A
            // performance shared by several tracks appears once per track in the list, so those
            // tracks are reassigned once per occurrence and keep the object from the last pass.
            foreach (var perf in performances)
            {
                var perfidstring = TinySooid.Get(perf.PerformanceId).ToString();
                // This LINQ query is lazy, so it runs again each time it is enumerated.
                var trackmatch = _tracks.Where(x => ((MetadataTrackDetails)x).MetadataTrackLite.MD2Track.performanceId == perfidstring);
                var metadataperfdetails = new MetadataPerformanceDetails(metacx, perf, trackmatch, null);
                foreach (var track in trackmatch)
                {
                    ((MetadataTrackDetails)track).SetPerformance(metadataperfdetails);
                }
            }


            // Stores source ids in the long form produced by TinySooid.Get.
            _sourcealbumids =
                _metadataalbumlite.MD2Album.sourceAlbumIds
                    .Select(x => TinySooid.Get(new Sooid(x)))
                    .ToDataList();

            // First throws on an empty sequence, so construction requires at least one source
            // album id.
            _externalalbumid = new Sooid(_metadataalbumlite.MD2Album.sourceAlbumIds.First());

            // Lists this album's own id first, then the source ids; Distinct drops repeats, e.g.
            // own id A with sources [A, B] gives [A, B].
            _persistent_id = new PersistentAlbumId
            {
                BrokerId = Modules.Core.Api.BrokerId,
                ExternalAlbumIds = new[]
                {
                    TinySooid.Get(AlbumId)
                }
                .Concat(_metadataalbumlite.MD2Album.sourceAlbumIds.Select(x => new Sooid(x)))
                .Distinct()
                .ToList()
            };

                 // The fetch runs only while a Qobuz session is logged in and the album id's type
                 // code equals 200.
                 if (metacx.State.Qobuz?.IsLoggedIn == true && TinySooid.GetType(_albumid) == 200)
                {
                    metacx.State.Qobuz.GetAlbumAuxFiles(_albumid, result =>
                    {
                        // On success the documents are published and Changed is raised; on failure
                        // the list stays empty and only a warning is logged.
                        if (result.IsSuccess)
                    {
                        WriteBarrier();
                        _documents = result.Value.ToDataList();
                        OnChanged();
                    }
                        else
                    {
                        Log.WriteWarning("[metadata/albumdetails] failed to get auxfiles: " + result);
                    }
                    });
                }
        }

        /// <summary>
        /// Re-raises changes of the lite record as this album's Changed, since most properties read
        /// from that record.
        /// </summary>
        private void ev_albumlite_changed(AlbumLite albumlite)
        {
            WriteBarrier();
            OnChanged();
        }

        /// <summary>
        /// Marks the album as a full view, which lets later library id changes trigger a refresh,
        /// and then runs the first alternate lookup.
        /// </summary>
        public void ActivateFull()
        {
            _full = true;

            Debug.WriteInfo(
                "[metadata/albumdetails] Created album details screen for {0}", TinySooid.Get(_albumid).Encode());
            Debug.WriteInfo(
                "[metadata/albumdetails] {0}", string.Join(",", _sourcealbumids.Select(x => Sooid.Encode(TinySooid.Get(x)))));

            _RefreshAlternateVersions(_metacx);
        }

        /// <summary>
        /// Called with +1 before a streaming lookup and -1 in its callback. Each call raises
        /// Changed so IsLoading observers update.
        /// </summary>
        private void _SetLoading(int inc)
        {
            WriteBarrier();
            _isloading += inc;
            OnChanged();
        }

        public Api.PersistentAlbumId PersistentAlbumId => _persistent_id;

        /// <summary>
        /// Re-syncs with the library. Each track does the same first, then library album id,
        /// availability and deletion are checked in turn, and Changed fires only for values that
        /// differ.
        /// </summary>
        internal void OnThreadExit(Context metacx)
        {
            foreach (var track in _tracks)
            {
                ((MetadataTrackDetails)track).OnThreadExit(metacx);
            }

            var albumid = metacx.Library.GetLibraryAlbumId(_albumid);
            if (albumid != _libraryalbumid)
            {
                WriteBarrier();
                _libraryalbumid = albumid;

                if (_full)
                {
                    // A changed library album id can change which library albums count as
                    // alternates, so the lookup runs again for full views.
                    _RefreshAlternateVersions(metacx);
                }

                OnChanged();
            }

            // Availability is checked for the stored context's location, not the argument's.
            var isavailable = metacx.State.GetIsMediaAvailable(metacx.State.BrokerId, _metacx.LocationId);
            if (_isavailable != isavailable)
            {
                WriteBarrier();
                _isavailable = isavailable;
                OnChanged();
            }

            // The _deleted flag ensures Deleted fires at most once. The trigger is a library album
            // for this service id that has references and is identified, and it is passed as the
            // replacement.
            if (!_deleted)
            {
                var libalbum = metacx.Library.GetAlbumByServiceId(_albumid);
                if (libalbum != null && libalbum.HasReferences && libalbum.IsIdentified)
                {
                    // Set before firing, so a handler that reaches OnThreadExit again will not
                    // fire a second time.
                    _deleted = true;
                    OnDeleted(libalbum);
                }
            }
        }

        /// <summary>
        /// Rebuilds the alternates. Library alternates come from the loose library id, the
        /// library-only lists are published at once, and streaming equivalents are then looked up
        /// for this album plus the first source id of each library alternate.
        /// </summary>
        private void _RefreshAlternateVersions(Context metacx)
        {
            var library_albumid = metacx.Library.GetLibraryAlbumIdLoose(_albumid);
            if (library_albumid.HasValue)
            {
                _library_alternates.Replace(metacx.Library.GetAlternateVersions(
                    metacx.Library.GetAlbumById(library_albumid.Value), false));
            }
            else
            {
                _library_alternates.Clear();
            }

            // For example, album 10 with library alternates whose SourceIds are [20, 21] and []
            // yields the id set {10, 20}.
            var albumids = new HashSet<long>();
            albumids.Add(_albumid);
            foreach (var libalbum in _library_alternates)
            {
                if (libalbum.SourceIds.Count > 0)
                {
                    albumids.Add(libalbum.SourceIds[0]);
                }
            }

            // Publishing before the streaming call lets library alternates show without waiting
            // for the network result.
            _UpdateAlternatesList(metacx);

            // With no streaming collections no lookup is made, and the versions are marked ready
            // at once.
            if (metacx.Module.StreamingContext.Collections.Count > 0)
            {
                _SetLoading(1);
                metacx.Module.GetEquivalentAlbumLites(albumids, metacx.Module.StreamingContext, metacx.Library.LibraryApi.ContentPreferencesString, result =>
                {
                    // Decrements first so IsLoading drops whether the lookup succeeded or failed.
                    _SetLoading(-1);
                    WriteBarrier();

                    if (result.IsSuccess)
                    {
                        // Distinct removes repeated albums before the quality sort;
                        // _UpdateAlternatesList then applies its own ordering.
                        _streaming_alternates.Replace(result.Value.Distinct());
                        _streaming_alternates.Sort(AlbumLiteQualityComparer.Instance);
                        Debug.WriteInfo(
                            "[library/albumdetails] found {0} streaming service alternates",
                            _streaming_alternates.Count);
                        _UpdateAlternatesList(metacx);
                    }
                    else
                    {
                        Log.WriteWarning("[library/albumdetails] streaming alternates lookup failed: " + result);
                    }

                    // Ready is set even after a failed lookup, so observers stop waiting either
                    // way.
                    _alternate_versions_ready = true;
                    OnChanged();
                });
            }
            else
            {
                WriteBarrier();
                _alternate_versions_ready = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Builds the published version lists. Group versions are always empty. Library versions
        /// are ordered by descending quality, then descending track count. Streaming versions drop
        /// albums already represented in the library and use the same order, with albums that are
        /// not MetadataAlbumLite counting as zero tracks.
        /// </summary>
        private void _UpdateAlternatesList(Context metacx)
        {
            var library = _metacx.Module.State.Music.Library;
            // Service album ids of library alternates. A streaming album whose AlbumId is in this
            // set is left out, e.g. library alternate with service id 42 hides streaming album 42.
            var ignores = _library_alternates.Where(x => x.ServiceAlbumId != null).Select(x => x.ServiceAlbumId.Value).ToSet();

            _alternate_album_versions = new AlternateAlbumVersions
            {
                LibraryGroupVersions = EmptyDataList<AlternateAlbumVersion>.Instance,
                LibraryOtherVersions = _library_alternates
                    .OrderByDescending(x => x, AlbumLiteQualityComparer.Instance)
                    .ThenByDescending(x => x.Tracks.Count)
                    .Select(x => LibraryUtils.MakeAlternateAlbumVersion(library, x))
                    .ToDataList<AlternateAlbumVersion>(),
                StreamingVersions = _streaming_alternates
                    .Where(x => !ignores.Contains(x.AlbumId))
                    .OrderByDescending(x => x, AlbumLiteQualityComparer.Instance)
                    .ThenByDescending(x => (x as Zalsabex.Broker.Metadata.MetadataAlbumLite)?.TrackCount ?? 0)
                    .Select(x => LibraryUtils.MakeAlternateAlbumVersion(x))
                    .ToDataList<AlternateAlbumVersion>(),
            };
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the alternate set, the streaming list and
        /// all DataList references with the original.
        /// </summary>
        protected override MetadataAlbumDetails Copy()
        {
            return (MetadataAlbumDetails)MemberwiseClone();
        }
        /// <summary>
        /// Computed from PerformedBy on first use and cached; a null result would be recomputed on
        /// the next access.
        /// </summary>
        string _PerformedBySortKey => _performedby_sortkey ??= KeyNameHelper.DefaultSortKey(PerformedBy, false);

        #region Zalsabex.Broker.Api.Album Members

        /// <summary>
        /// Members in this region either delegate to the lite record inside Read or return fixed
        /// null, false, true or empty values.
        /// </summary>
        public long AlbumId => Read(self => self._metadataalbumlite.AlbumId);

        public string PerformedBySortKey => Read(self => self._metadataalbumlite.PerformedBySortKey);

        public string LastFirstPerformedBySortKey => Read(self => self._metadataalbumlite.LastFirstPerformedBySortKey);

        public LocalizedTextLookup LocalizedTitle => Read(self => self._metadataalbumlite.LocalizedTitle);

        public LocalizedTextLookup LocalizedPerformedBy => Read(self => self._metadataalbumlite.LocalizedPerformedBy);

        public Zalsabex.Broker.Api.Broker Broker => Modules.Core.Api;

        public MediaSource Source => _metacx.Source;

        public MediaSource ContentSource => _metacx.ContentSource;

        public string Title => Read(self => self._metadataalbumlite.Title);

        public string FilterKey => Read(self => self._metadataalbumlite.FilterKey);

        public string PerformedByFilterKey => Read(self => self._metadataalbumlite.PerformedByFilterKey);

        public string SortKey => Read(self => self._metadataalbumlite.SortKey);

        public bool IsAvailable => Read(self => self._isavailable);

        public Api.AlbumType Type => Read(self => self._albumtype);

        public int? Rating => Read(self => self._metadataalbumlite.Rating);

        /// <summary>
        /// Service-specific album ids are always null for this type.
        /// </summary>
        public long? TidalAlbumId => null;

        public long? QobuzAlbumId => null;

        public long? KKBoxAlbumId => null;

        public bool? IsMissingTracks => null;

        public Image Image => Read(self => self._metadataalbumlite.Image);

        public DataList<PerformerLite> MainPerformers => Read(self => self._metadataalbumlite.MainPerformers);

        public string PerformedBy => Read(self => self._metadataalbumlite.PerformedBy);

        /// <summary>
        /// Both identification flags are fixed at true.
        /// </summary>
        public bool IsIdentified => true;

        public bool IsIdentificationInProgress => true;

        public DataList<string> Labels => Read(self => self._metadataalbumlite.Labels);

        public bool IsPick => Read(self => self._metadataalbumlite.IsPick);

        public string Version => null;

        /// <summary>
        /// Read without Read and may be null when the service gave no format.
        /// </summary>
        public AlbumFormat AlbumFormat => _format;

        public ProfileData<int?> ProfileRating => Read(self => self._metadataalbumlite.ProfileRating);

        public ProfileData<bool> IsFavorite => Read(self => self._metadataalbumlite.IsFavorite);

        public ProfileData<bool> IsBanned => Read(self => self._metadataalbumlite.IsBanned);

        public ProfileData<bool> IsListenLater => Read(self => self._metadataalbumlite.IsListenLater);

        public bool GetIsListenLater(Guid profileid) => Read(self => self._metadataalbumlite.GetIsListenLater(profileid));

        public ProfileData<PlayInfo> PlayInfo => EmptyPlayInfoProfileData.Instance;

        public ProfileData<PlayInfo> PlayInfoAggregated => EmptyPlayInfoProfileData.Instance;

        public NullDate OriginalReleaseDate => Read(self => self._metadataalbumlite.OriginalReleaseDate.ToNullDate());

        public NullDate ReleaseDate => Read(self => self._metadataalbumlite.ReleaseDate.ToNullDate());

        public NullDate RecordingStartDate => Read(self => self._metadataalbumlite.RecordingStartDate.ToNullDate());

        public NullDate RecordingEndDate => Read(self => self._metadataalbumlite.RecordingEndDate.ToNullDate());

        public DateTime? ImportDate => null;

        public double? Popularity => Read(self => self._metadataalbumlite.Popularity);

        /// <summary>
        /// Taken from the lite record, not from the _maxmedianumber computed in the constructor.
        /// </summary>
        public int? MaxMediaNumber => Read(self => self._metadataalbumlite.MaxMediaNumber);

        public DataList<Disc> Discs => Read(self => self._metadataalbumlite.Discs);

        public int? MediaCount => null;

        public bool ContainsExplicitContent => Read(self => self._metadataalbumlite.ContainsExplicitContent);

        public bool IsDuplicate => false;

        public bool IsHidden => false;

        /// <summary>
        /// Yields a one-element list holding Image, or the shared empty list when Image is null.
        /// </summary>
        public DataList<Image> Images => Read(self => self.Image == null ? EmptyDataList<Image>.Instance : new[] { self.Image }.ToDataList());

        public DataList<Credit> Credits => Read(self => self._credits);

        public DataList<TagLite> Tags => Read(self => EmptyDataList<TagLite>.Instance);

        public DataList<string> Genres => Read(self => self._metadataalbumlite.Genres);

        /// <summary>
        /// Genre names are resolved through the library on every read, so each access builds a new
        /// list.
        /// </summary>
        public DataList<GenreLite> GenreObjects => Read(self => self._metacx.Library.GetGenreLites(self._metadataalbumlite.Genres).ToDataList());

        public long? LibraryAlbumId => Read(self => self._libraryalbumid);

        public bool IsLoading => Read(self => self._isloading != 0);

        public DataList<string> LocalGenres => EmptyDataList<string>.Instance;

        /// <summary>
        /// Returns the same value as Genres.
        /// </summary>
        public DataList<string> MetadataGenres => Genres;

        public DataList<string> EditGenres => EmptyDataList<string>.Instance;

        public double? LoudnessRange => null;

        public bool IsCompilation => Read(self => self._metadataalbumlite.IsCompilation);

        public bool IsLive => Read(self => self._metadataalbumlite.IsLive);

        public int? LossyBitRate => null;

        public int? MQASampleRate => null;

        public bool IsBootleg => Read(self => self._metadataalbumlite.IsBootleg);

        public bool IsVariousArtists => Read(self => self._metadataalbumlite.IsVariousArtists);

        public string ProductCode => Read(self => self._metadataalbumlite.ProductCode);

        public string Country => Read(self => self._metadataalbumlite.MD2Album.releaseCountry);

        public string CatalogNumber => Read(self => self._metadataalbumlite.MD2Album.releaseCatalogNumber);

        public NullDate ShowPerformanceDate => Read(self => self._metadataalbumlite.ShowPerformanceDate);

        public string ShowVenueName => Read(self => self._metadataalbumlite.ShowVenueName);

        public string ShowVenueCity => Read(self => self._metadataalbumlite.ShowVenueCity);

        public string ShowVenueState => Read(self => self._metadataalbumlite.ShowVenueState);

        public string ShowVenueCountry => Read(self => self._metadataalbumlite.ShowVenueCountry);

        public IList<string> ShowNotes => Read(self => self._metadataalbumlite.ShowNotes);

        public bool HasShowData => Read(self => self._metadataalbumlite.HasShowData);

        public bool HasVenueData => Read(self => self._metadataalbumlite.HasVenueData);

        /// <summary>
        /// Read without Read; the list is assigned once in the constructor.
        /// </summary>
        public DataList<Track> Tracks => _tracks;

        public Review Review => null;

        public DataList<long> SourceAlbumIds => Read(self => self._sourcealbumids);

        public long? ZalsabexAlbumId => Read(self => self._metadataalbumlite.ZalsabexAlbumId);

        public long? ZalsabexReleaseId => Read(self => self._metadataalbumlite.ZalsabexReleaseId);

        public bool IsExportSupported => false;

        public bool IsDownloadSupported => false;

        public Sooid? ExternalAlbumId => Read(self => self._externalalbumid);

        public DataList<Zalsabex.Broker.Api.AuxFile> AssociatedImages => EmptyDataList<Zalsabex.Broker.Api.AuxFile>.Instance;

        /// <summary>
        /// Read without Read; the list is replaced wholesale by the auxiliary file callback.
        /// </summary>
        public DataList<Zalsabex.Broker.Api.AuxFile> AssociatedDocuments => _documents;

        public DataList<Zalsabex.Broker.Api.AlbumLite> SeeAlso => EmptyDataList<Zalsabex.Broker.Api.AlbumLite>.Instance;

        public DataList<Zalsabex.Broker.Api.AlbumLite> SimilarAlbums => EmptyDataList<Zalsabex.Broker.Api.AlbumLite>.Instance;

        public DataList<Zalsabex.Broker.Api.AlbumLite> WasInfluencedBy => EmptyDataList<Zalsabex.Broker.Api.AlbumLite>.Instance;

        public DataList<Zalsabex.Broker.Api.AlbumLite> SoundsSimilar => EmptyDataList<Zalsabex.Broker.Api.AlbumLite>.Instance;

        public DataList<Zalsabex.Broker.Api.AlbumLite> WasInspiredBy => EmptyDataList<Zalsabex.Broker.Api.AlbumLite>.Instance;

        public DataList<Zalsabex.Broker.Api.AlbumLite> IsSequelTo => EmptyDataList<Zalsabex.Broker.Api.AlbumLite>.Instance;

        public DataList<Zalsabex.Broker.Api.AlbumLite> IsParodyOf => EmptyDataList<Zalsabex.Broker.Api.AlbumLite>.Instance;

        public bool AlternateVersionsReady => Read(self => self._alternate_versions_ready);
        /// <summary>
        /// Always empty; the populated lists are exposed through AlternateAlbumVersions.
        /// </summary>
        public DataList<AlternateAlbumVersion> AlternateVersions => EmptyDataList<AlternateAlbumVersion>.Instance;

        public AlternateAlbumVersions AlternateAlbumVersions => Read(self => self._alternate_album_versions);

        /// <summary>
        /// Gathers the distinct non-null works behind the tracks' performances, awaits their counts
        /// inside Post, then posts a success result back through clientcx to run the callback
        /// there.
        /// </summary>
        public void GetWorkCounts(GetWorkCountsMode mode, bool only_complete_performances, ResultCallback<DataList<Zalsabex.Broker.Api.WorkCounts>> cb_result)
        {
            Post(async clientcx =>
            {
                var counts = await _metacx.Module.State.Music.Library.LibraryApi.GetWorkCounts(
                    mode, only_complete_performances,
                    _tracks
                        .Select(x => (x as MetadataTrackDetails)?.Performance?.Work)
                        .Where(x => x != null)
                        .Distinct()
                        .ToList());

                clientcx.Post(() => cb_result(new Result<DataList<WorkCounts>>(counts)));
            });
        }

        /// <summary>
        /// Recommended mode needs discovery features and is handed to the library. A Qobuz source
        /// queries albums by the first main performer together with every source performer id. Any
        /// other combination reports NotSupported.
        /// </summary>
        public void GetAlbums(Sooid profileid, MediaSource source, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            if (mode == GetAlbumsMode.Recommended)
            {
                if (!_metacx.Module.State.Config.DiscoveryFeaturesSupported)
                {
                    cb_result(Status.NotSupported);
                    return;
                }
                _metacx.Module.State.Music.Library.LibraryApi.GetRecommendedAlbums(
                    this,
                    profileid,
                    source,
                    mode,
                    criteria,
                    cb_result);
                return;
            }
            else if (source == MediaSource.Qobuz)
            {
                // The cast expects each main performer to be a MetadataPerformerLite.
                var sourceids =
                    MainPerformers
                        .SelectMany(x => ((MetadataPerformerLite)x).SourcePerformerIds)
                        .ToList();
                // First throws when there are no main performers, so this path needs at least one.
                var performerid =
                    MainPerformers
                        .Select(x => x.PerformerId)
                        .First();
                _metacx.Module.PerformerAlbumQuery(_metacx.State.Metadata.StreamingContext, performerid, sourceids, profileid, mode, criteria, cb_result);
                return;
            }

            cb_result(Status.NotSupported);
        }
        #endregion

        #region Events

        /// <summary>
        /// A single static Event descriptor serves all instances, and handlers are registered
        /// through AddHandler and RemoveHandler.
        /// </summary>
        static Event<Action<Zalsabex.Broker.Api.AlbumLite>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.AlbumLite>>();

        public event Action<Zalsabex.Broker.Api.AlbumLite> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private void OnChanged()
        {
            // Handlers receive this album typed as AlbumLite.
            FireEvent(ChangedEvent, h => h((Zalsabex.Broker.Api.AlbumLite)this));
        }

        static Event<Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase>> DeletedEvent = new Event<Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase>>();

        /// <summary>
        /// other is the library album that now stands for this one, or null.
        /// </summary>
        private void OnDeleted(Zalsabex.Broker.Api.AlbumBase other = null)
        {
            FireEvent(DeletedEvent, h => h(this, other));
        }

        public event Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase> Deleted
        {
            add { AddHandler(DeletedEvent, value); }
            remove { RemoveHandler(DeletedEvent, value); }
        }
        #endregion

        /// <summary>
        /// All teardown runs inside Post. Tracks are destroyed first, then the lite record handler
        /// is removed, and the context is notified last.
        /// </summary>
        public void Destroy()
        {
            Post(() =>
            {
                foreach (var track in _tracks)
                {
                    ((MetadataTrackDetails)track).Destroy();
                }

                _albumlite.Changed -= ev_albumlite_changed;
                _metacx.NotifyDestroyed(this);
            });
        }

        /// <summary>
        /// The same list as SourceAlbumIds, returned without going through Read.
        /// </summary>
        internal IList<long> SourceIds => _sourcealbumids;
    }
}
