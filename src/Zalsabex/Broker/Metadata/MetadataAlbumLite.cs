/*
 * Builds a read-mostly album object from a metadata service Album record and serves it to browse
 * and sort code through the AlbumLite and ISortableAlbum interfaces. _Load copies the record and
 * derives titles, performer text, keys, dates, flags and show data from it, and Load reruns it on
 * a live object. NotifyHasTrack and NotifyContainment feed per-disc facts that _BuildDiscs merges
 * into the Discs array, while OnThreadExit and LoadProfileChanges refresh library and profile
 * state. Load, NotifyHasTrack, NotifyContainment, LoadProfileChanges and the library-id path of
 * OnThreadExit call WriteBarrier(false) before writing and OnChanged after, and most public
 * getters read through Read. Localized filter and sort keys are computed lazily and cached per
 * language preference key.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using Zalsabex.Concurrency; 
using Zalsabex.Broker.Api; 
using Zalsabex.ServiceProxies.MetadataService2; 
using Zalsabex.Broker.Music;
using static Zalsabex.Broker.Music.DiscEnrichment;
using AlbumRelationship = Zalsabex.ServiceProxies.MetadataService2.AlbumRelationship;
using DiscEnrichment     = Zalsabex.Broker.Music.DiscEnrichment;
using ShowNote = Zalsabex.ServiceProxies.MetadataService2.ShowNote; 
using LocalizedText = Zalsabex.Broker.Api.LocalizedText; 

namespace Zalsabex.Broker.Metadata
{
    using Album = Zalsabex.ServiceProxies.MetadataService2.Album;
    using Image = Zalsabex.Broker.Api.Image;
    using Disc = Zalsabex.Broker.Api.Disc;
    using AlbumFormat = Zalsabex.Broker.Api.AlbumFormat;
    /// <summary>
    /// Instances come only from the internal constructor. Copy makes a shallow MemberwiseClone, so
    /// a copy shares its arrays, dictionaries and disc accumulators with the original.
    /// </summary>
    public class MetadataAlbumLite
        : SharedObject<MetadataAlbumLite, MediaThread>,
        AlbumLite,
        IComparable<MetadataAlbumLite>,
        Music.ISortableAlbum
    {
        // immutable
        private readonly long                _albumid;
        /// <summary>
        /// Both sources are taken from the context at construction and are not reassigned
        /// afterwards, not even by Load.
        /// </summary>
        private readonly MediaSource         _contentsource;
        private readonly MediaSource         _source;
        /// <summary>
        /// The context of the most recent _Load. LoadProfileChanges and IsBanned reach the library
        /// through it, so _Load must have run before either is used.
        /// </summary>
        private Context                 _metacx;
        /// <summary>
        /// The raw service record from the last _Load, exposed unchanged through MD2Album.
        /// </summary>
        private Album                   _md2album;

        // mutable
        // volatile members are used for the cheap read operations exposed by the API
        // if the volatile operations will ever change the value during a mutable operation that stretches
        // over a barrier and while the object is in play, there is a danger that someone sees a value that
        // mismatches things such as keys to the sorted or filtered lists.  The object is not ready.

        // this particular DB (at time of writing) does not require a full persistent set
        private string                  _performedby;
        private string                  _title;
        /// <summary>
        /// Starts as the default filter key of _title. GetFilterKey replaces it with a localized
        /// key, and FilterKey then returns that replacement too; _sortkey behaves the same way with
        /// GetLocalizedSortKey.
        /// </summary>
        private string                  _filterkey;
        private string                  _performedby_filterkey;
        /// <summary>
        /// Each *_source field holds the LanguagePreferencesKey its key was last computed for. A
        /// match lets the matching Get*Key method return the cached key without recomputing it.
        /// </summary>
        private string                  _filterkey_source;
        private string                  _performedby_filterkey_source;
        private string                  _sortkey;
        private string                  _sortkey_source;
        private string                  _performedby_sortkey_source;
        private string                  _performedby_sortkey;
        /// <summary>
        /// Set in _Load from either a localized performer sort key or the record, and overwritten
        /// by GetPerformedBySortKey. It may be null, in which case callers fall back to the plain
        /// performed-by sort key.
        /// </summary>
        private string                  _lastfirst_performedby_sortkey;
        private int?                    _rating;
        private Image                   _image;
        private PerformerLite[]         _mainperformers;
        private string[]                _labels;
        private string[]                _genres;
        private GenreLite[]             _genreobjects;
        private bool                    _ispick;
        private bool                    _islive;
        private bool                    _iscompilation;
        private bool                    _isbootleg;
        private NullDateValue           _releasedate;
        private NullDateValue           _originalreleasedate;
        private NullDateValue           _recordingstartdate;
        private NullDateValue           _recordingenddate;
        private bool                    _containsexplicitcontent;
        /// <summary>
        /// Highest media number reported to NotifyHasTrack; null until the first track arrives.
        /// </summary>
        private int?                    _maxmedianumber;

        // accumulated per-disc facts from the reference stream.  never persisted, never goes through
        // the string intern table.
        internal LibraryProfileFavoriteBanData[] _profilefavoritebandata = Array.Empty <LibraryProfileFavoriteBanData> ();
        /// <summary>
        /// Filled by LoadProfileChanges and read by the GetIs* helpers and by the IsBanned and
        /// IsListenLater properties.
        /// </summary>
        internal LibraryProfileListenLaterData[] _profilelistenlaterdata = Array.Empty <LibraryProfileListenLaterData> ();

        /// <summary>
        /// Per-disc accumulators keyed by media number, created on the first NotifyHasTrack. While
        /// this is null, _BuildDiscs returns no discs.
        /// </summary>
        private Dictionary<int, DiscAccumulator>? _discacc;
        /// <summary>
        /// The placeable Contains edges from the last NotifyContainment, and below, their resolved
        /// targets keyed by the edge's target id. Both stay null until that call.
        /// </summary>
        private IList<ContainmentEdge>?       _discedges;
        private Dictionary<Sooid, DiscMember>?   _edgemembers;
        /// <summary>
        /// The built disc snapshot. It is replaced by a new array on each rebuild rather than
        /// edited in place.
        /// </summary>
        private Disc[] _discs = Array.Empty <Disc> ();

        private AlbumType               _albumtype;
        private bool                    _isvariousartists;
        /// <summary>
        /// Refreshed by OnThreadExit from the library's loose lookup and read without Read through
        /// IsInLibraryLoose.
        /// </summary>
        private bool                    _isinlibraryloose;
        /// <summary>
        /// Whatever metacx.Library.GetLibraryAlbumId returned at the last OnThreadExit.
        /// </summary>
        private long?                    _libraryalbumid;

        private MetadataAlbumFormat?    _format;
        /// <summary>
        /// Source ids are kept in Sooid form and converted to long on first use by SourceAlbumIds.
        /// _sourceids is that cache, and _Load clears it to null.
        /// </summary>
        private Sooid[]                 _sourceidsooids;
        private long[]          _sourceids;
        /// <summary>
        /// Each long id here caches TinySooid.Get applied to the Sooid beside it. _Load resets the
        /// caches to null, and the ZalsabexAlbumId and ZalsabexReleaseId getters fill them again.
        /// </summary>
        private long?                    _roonalbumid;
        private Sooid?   _roonalbumidsooid;
        private long?                    _roonreleaseid;
        private Sooid?   _roonreleaseidsooid;
        private int?                    _trackcount;
        private double?                 _popularity;
        private string                  _productcode;
        /// <summary>
        /// Localized variants converted in _Load. Both the language fallbacks in _Load and the
        /// localized key methods read them.
        /// </summary>
        private LocalizedTextLookup?    _localizedTitle;
        private LocalizedTextLookup?    _localizedPerformedBy;

        // show data fields (only populated for show albums)
        private NullDateValue           _showPerformanceDate;
        /// <summary>
        /// _Load assigns the venue fields only when the record carries a venue, and nulls them when
        /// the record carries no show data at all.
        /// </summary>
        private string?                 _showVenueName;
        private string?                 _showVenueCity;
        private string?                 _showVenueState;
        private string?                 _showVenueCountry;
        private string[]                _showNotes;



        /// <summary>
        /// One static Event for the class. Changed adds and removes handlers on it through
        /// AddHandler and RemoveHandler, and OnChanged fires it with the album as the argument.
        /// </summary>
        private static Event<Action<AlbumLite>>    ChangedEvent = new Event<Action<AlbumLite>> ();



        // only called by metadataart
        internal MetadataAlbumLite (Context metacx, Album album)
        {
            // _albumid is the TinySooid.Get form of the record's album id. _Load ends with
            // LoadProfileChanges, so construction already performs a WriteBarrier and fires
            // OnChanged.
            _albumid = TinySooid.Get (new Sooid (album.albumId));
            _source = metacx.Source;
            _contentsource = metacx.ContentSource;
            _Load (metacx, album);
        }


        /// <summary>
        /// Converts the stored Sooid on first read and caches the long. When the record had no such
        /// id it returns null without converting.
        /// </summary>
        public long? ZalsabexAlbumId => Read(self =>
        {
            if (!self._roonalbumidsooid.HasValue)
                return null;
            if (self._roonalbumid.HasValue)
                return self._roonalbumid;
            self._roonalbumid = TinySooid.Get (self._roonalbumidsooid.Value);
            return self._roonalbumid;
        });

        public long? ZalsabexReleaseId => Read(self =>
        {
            if (!self._roonreleaseidsooid.HasValue)
                return null;
            if (self._roonreleaseid.HasValue)
                return self._roonreleaseid;
            self._roonreleaseid = TinySooid.Get (self._roonreleaseidsooid.Value);
            return self._roonreleaseid;
        });

        /// <summary>
        /// Not routed through Read. It converts _sourceidsooids once with TinySooid.Get and returns
        /// the cached array until the next _Load clears it.
        /// </summary>
        internal long[] SourceAlbumIds
        {
            get
            {
                if (_sourceids != null)
                    return _sourceids;

                return _sourceids = _sourceidsooids.Select (x => TinySooid.Get (x)).ToArray ();
            }
        }


        /// <summary>
        /// Reloads a live object from a new record: a barrier, then a full _Load (which already
        /// raises Changed through LoadProfileChanges), then one more Changed for the reloaded
        /// fields.
        /// </summary>
        internal void Load (Context metacx, Album album)
        {
            // already locked because it's _Get'ed and pulled back from Changed
            WriteBarrier (false);
            _Load (metacx, album);
            OnChanged ();
        }

        // at an enumeration stage.  we are told how many tracks there are and what each track's levels are
        internal void NotifyHasTrack (int medianumber, int tracknumber, string? mediatitle, int lengthseconds)
        {
            // Keeps a running maximum of media numbers. For example, a stored 2 and a report for
            // disc 3 give 3, which counts as a change, while a report for disc 1 keeps 2.
            int? maxmedianumber;
            if (_maxmedianumber.HasValue)
                maxmedianumber = Math.Max (_maxmedianumber.Value, medianumber);
            else
                maxmedianumber = medianumber;

            var changed = maxmedianumber != _maxmedianumber;

            _discacc ??= new Dictionary <int, DiscAccumulator> ();

            DiscAccumulator? disc;
            // The first track on a new media number creates that disc's accumulator and always
            // counts as a change, so a new disc is published even when its title is empty.
            if (!_discacc.TryGetValue (medianumber, out disc))
            {
                disc = new DiscAccumulator ();
                _discacc.Add (medianumber, disc);
                changed = true;
            }

            // a non-empty title replaces the one stored for the disc
            if (!string.IsNullOrWhiteSpace (mediatitle) && disc.Title != mediatitle)
            {
                disc.Title = mediatitle;
                changed    = true;
            }

            // Lengths are keyed by track number, so a repeated report overwrites instead of
            // adding. For example, track 4 reported as 200 and then 210 leaves one entry of 210,
            // and TrackCount does not change.
            if (!disc.LengthByTrack.TryGetValue (tracknumber, out var existing) || existing != lengthseconds)
            {
                disc.LengthByTrack[tracknumber] = lengthseconds;
                changed                     = true;
            }

            // Only a real change takes the barrier, rebuilds the whole disc array from the current
            // accumulators, edges and members, and raises Changed. An identical repeat returns
            // without doing any of this.
            if (changed)
            {
                WriteBarrier (false);
                _maxmedianumber = maxmedianumber;
                _discs          = _BuildDiscs (_discacc, _discedges, _edgemembers);
                OnChanged ();
            }
        }


        /// <summary>
        /// Replaces the containment state as a whole with the placeable edges for this release and
        /// one member per distinct target the context can resolve. The discs are rebuilt and
        /// Changed is raised even when no target resolves.
        /// </summary>
        internal void NotifyContainment(Context metacx, IList<AlbumRelationship>? rels)
        {
            // PlaceableContainment receives the relationships and this album's release Sooid. Its
            // result is the edge list used by the rest of this method and by _BuildDiscs.
            var placed  = PlaceableContainment (rels, _roonreleaseidsooid);
            var members = new Dictionary < Sooid, DiscMember> ();
            _LogContainment(rels, placed);

            foreach (var e in placed)
            {
                // Several edges may share a target. The first one that resolves is kept, and later
                // edges to the same target reuse that member.
                if (members.ContainsKey (e.AlbumId))
                    continue;
                AlbumLite target;
                try
                {
                    // A target the context cannot supply throws KeyNotFoundException. That edge is
                    // logged and gets no member, so its discs come out unlocated.
                    target = metacx.GetAlbumLite (e.AlbumId);

                }
                catch (KeyNotFoundException)
                {
                    DiscEnrichment.Log.WriteDebug ($"[browse] {_albumid}: disc {e.FirstDisc}-{e.LastDisc} " +
                                                   $"target {e.AlbumId} is not among the dependencies");
                    continue;
                }

                // The member's AlbumId comes from the resolved AlbumLite, while the dictionary
                // stays keyed by the edge's Sooid for lookups in _BuildDiscs. For example, an
                // original release year of 1975 and a release year of 1990 give Year 1975.
                members[e.AlbumId] = new DiscMember
                {
                    AlbumId = target.AlbumId,
                    // prefer the original release year, then the release year
                    Year    = _YearOf (target.OriginalReleaseDate) ?? _YearOf (target.ReleaseDate),
                    Image   = target.Image,
                };
            }

            // The three fields are assigned together after one barrier, and _discs is rebuilt from
            // them at once.
            WriteBarrier (false);
            _discedges   = placed;
            _edgemembers = members;
            _discs       = _BuildDiscs (_discacc, _discedges, _edgemembers);
            if (DiscEnrichment.Log.IsDebugEnabled)
                DiscEnrichment.Log.WriteDebug ($"[browse] {_albumid}: discs=[{(_discacc == null ? "" :
                               string.Join (",", _discacc.Keys.OrderBy (x => x)))}] " +
                               $"members found {members.Count} of {placed.Count} edges, " +
                               $"discs with a member {_discs.Count (d => d.MemberAlbumId.HasValue)}");

            OnChanged ();
        }

        /// <summary>
        /// Writes a debug-only trace of the raw relationships next to the placeable set. It does
        /// nothing unless debug logging is on, and it writes a single line when rels is null.
        /// </summary>
        private void _LogContainment(IList<AlbumRelationship>? rels,List <ContainmentEdge > placed)
        {
            if (!DiscEnrichment.Log.IsDebugEnabled)
                return;

            if (rels == null)
            {
                DiscEnrichment.Log.WriteDebug ($"[browse] {_albumid}: no relationships in the response");
                return;
            }

            // one line per Contains edge on the browse album, whether or not it was placeable.
            // this is the usual route to diagnosis: leftover discs and gaps should be reducible
            // to a missing, unplaceable, or duplicated Contains edge.
            var contains = rels.Where (r => r?.type == "Contains").ToList();
            // Reports three counts: all relationships, the Contains subset (type compared exactly,
            // null entries skipped) and the placeable edges. A missing disc bound prints as a
            // question mark.
            DiscEnrichment.Log.WriteDebug (
                $"[browse] {_albumid}: {rels.Count} relationships, {contains.Count} Contains, " +
                $"{placed.Count} placeable; " +
                $"release checked against {_roonreleaseidsooid?.ToString () ?? "none"}");
            foreach (var r in contains)
                DiscEnrichment.Log.WriteDebug (
                    $"[browse] {_albumid}:   edge {r.albumId} discs {r.firstDisc?.ToString () ?? "?"}-" +
                    $"{r.lastDisc?.ToString () ?? "?"} authored on {r.authoringReleaseId ?? "none"}");
        }

        // the year of a date, or null when there is none
        private static int? _YearOf (NullDate? d)
        {
            // A missing date, or a year of 0 or less, maps to null. For example, year 1999 gives
            // 1999 and an absent date gives null.
            var year = d?.Year ?? 0;
            return year > 0 ? year : null;
        }

        /// <summary>
        /// Produces one Disc per accumulator key, ordered by media number, from the three sources.
        /// </summary>
        private static Disc[] _BuildDiscs(
            Dictionary <int, DiscAccumulator>? acc,
            IList<ContainmentEdge>?           edges,
            Dictionary <Sooid, DiscMember>?   members)
        {
            // Without any track reports there are no discs, even if containment edges exist.
            if (acc == null)
                return Array.Empty <Disc> ();

            // a disc has a member when an edge covers it and the edge's target was found.  with no
            // matching edges at all every disc is an ordinary disc, not an unplaced bonus.
            var bydisc = new Dictionary <int, DiscMember> ();
            // EdgeByDisc maps media numbers to edges. A disc gets a member only when its edge's
            // target was resolved in NotifyContainment.
            if (edges != null && members != null)
                foreach (var x in DiscEnrichment.EdgeByDisc (edges, acc.Keys))
                    if (members.TryGetValue (x.Value.AlbumId, out var member))
                        bydisc[x.Key] = member;

            // titles and relationship links are independent sources.  withhold either one when it
            // carries nothing.
            var named   = DiscEnrichment.TitlesSaySomething (acc.Values.Select (x => x.Title));
            // named and located apply to the whole album. If TitlesSaySomething is false, no disc
            // gets a title; if LinksSaySomething is false, no disc gets a member, year, image or
            // member id.
            var located = DiscEnrichment.LinksSaySomething (bydisc.Values.Select (x => x.AlbumId));

            return acc.OrderBy (kv => kv.Key)
                      .Select (kv =>
                      {
                          // Track count and length always come from the accumulator. For example,
                          // tracks of 200 and 210 seconds give TrackCount 2 and LengthSeconds 410.
                          DiscMember? member = null;  // null leaves it unlocated
                          if (located)
                              bydisc.TryGetValue (kv.Key, out member);
                          return new Disc
                          {
                              MediaNumber   = kv.Key,
                              Title         = named ? kv.Value.Title : null,
                              Year          = member?.Year,
                              TrackCount    = kv.Value.TrackCount,
                              LengthSeconds = kv.Value.LengthSeconds,
                              Image         = member?.Image,   // a real packshot, when there is one
                              MemberAlbumId = member?.AlbumId,
                          };
                      })
                      .ToArray ();
        }


        /// <summary>
        /// Compares library state with the stored values. A changed library album id goes through
        /// the barrier and raises Changed. A changed loose flag notifies the QueryManager before
        /// the flag is written and raises no Changed.
        /// </summary>
        internal void OnThreadExit(Context metacx)
        {
            var libid = metacx.Library.GetLibraryAlbumId (_albumid);

            if (libid != _libraryalbumid)
            {
                WriteBarrier (false);
                _libraryalbumid = libid;
                OnChanged ();
            }

            // refresh the loose membership flag
            var loose = metacx.Library.GetLibraryAlbumIdLoose (_albumid) != null;

            if (loose != _isinlibraryloose)
            {
                metacx.QueryManager.NotifyBeginUpdate (this);
                _isinlibraryloose = loose;
            }
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, so arrays, dictionaries, accumulators and profile
        /// data are shared between the copy and this object.
        /// </summary>
        protected override MetadataAlbumLite Copy ()
        {
            return (MetadataAlbumLite) MemberwiseClone ();
        }


        /// <summary>
        /// True when any external album id in the persistent id equals _albumid; an empty list
        /// gives false.
        /// </summary>
        public bool Matches(TinyPersistentAlbumId tpid)
        {
            foreach (var id in tpid.ExternalAlbumIds)
                if (id == _albumid)
                    return true;
            return false;
        }


        /// <summary>
        /// For example, preference OriginalReleaseDate with no original date returns the release
        /// date. With neither date set, the unset release date is returned.
        /// </summary>
        internal NullDateValue GetDate(AlbumDatePreference pref)
        {
            // public date is either release or original release of an album
            // depending on album date preference, but defaulting to the other
            // date value if the preferred choice is not set.
            return (pref == AlbumDatePreference.OriginalReleaseDate)
                ? (_originalreleasedate.HasValue ? _originalreleasedate : _releasedate)
                : (_releasedate.HasValue ? _releasedate : _originalreleasedate);
        }

        /// <summary>
        /// Copies and derives every record-based field; it is called by the constructor and by
        /// Load, and ends with LoadProfileChanges. Disc and containment state and the library
        /// fields are not touched here, so they survive a reload.
        /// </summary>
        private void _Load(Context metacx, Album album)
        {
            _metacx = metacx;
            _md2album = album;

            _localizedTitle = LibraryUtils.ConvertLocalizedTextToApi(album.localizedTitle,
                "albumTitle",
                false);

            _localizedPerformedBy = LibraryUtils.ConvertLocalizedTextToApi(album.localizedAlbumArtist,
                "albumArtist",
                true);

            // Picks display text in the order English, then the latn tag, then the * tag; within
            // each tag, the first entry whose Languages contains it wins. The same chain runs for
            // performers just below.
            var engtitle = _localizedTitle?.List.FirstOrDefault(x => x.Languages.Contains("en"));
            var latntitle = engtitle ?? _localizedTitle?.List.FirstOrDefault(x => x.Languages.Contains("latn"));
            var anytitle = latntitle ?? _localizedTitle?.List.FirstOrDefault(x => x.Languages.Contains("*"));

            var engperfby = _localizedPerformedBy?.List.FirstOrDefault(x => x.Languages.Contains("en"));
            var latnperfby = engperfby ?? _localizedPerformedBy?.List.FirstOrDefault(x => x.Languages.Contains("latn"));
            var anyperfby = latnperfby ?? _localizedPerformedBy?.List.FirstOrDefault(x => x.Languages.Contains("*"));

            // A show's venue name comes before every title, then the picked localization, then the
            // plain title. Each stored string goes through DedupeNoPersist.
            _title = metacx.Library.DedupeNoPersist(album.showData?.venue?.name ?? (anytitle?.Text ?? album.title));
            _performedby = metacx.Library.DedupeNoPersist(anyperfby?.Text ?? album.performedBy);
            // The default keys are built from the chosen title, so a show named after its venue
            // sorts and filters by venue.
            _filterkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultFilterKey(_title));
            _sortkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultSortKey(_title));
            _rating = album.rating;

            // The cover is fetched only when the record says it has one; otherwise Image is null.
            _image = album.hasCover
                ? metacx.Library.Images.GetMetadataAlbumCover(new Sooid(album.albumId))
                : null;

            // One PerformerLite per main performer id, in record order. MainPerformer takes the
            // first entry, which requires this list to be non-empty.
            _mainperformers = album.mainPerformerIds.Select(x => metacx.GetPerformerLite(new Sooid(x))).ToArray();

            _releasedate = album.releaseDate.ToNullDateValue();
            _originalreleasedate = album.originalReleaseDate.ToNullDateValue();

            _ispick = album.isPick ?? false;
            _islive = album.isLive ?? false;
            _iscompilation = album.isCompilation ?? false;
            _isbootleg = album.isBootleg ?? false;
            _containsexplicitcontent = album.containsExplicitContent ?? false;

            _albumtype = _Convert(album.albumType);

            // The album counts as various artists when the raw performer text is a various-artists
            // string, or the picked localized performer text is one, or, when there is no raw
            // performer text, any main performer is flagged as various artists.
            _isvariousartists = (((album.performedBy != null) && Munge.IsVariousArtistsString(album.performedBy))
                                 || ((anyperfby != null) && Munge.IsVariousArtistsString(anyperfby.Text))
                                 || ((album.performedBy == null) && _mainperformers.Any(x => x.IsVariousArtists)));

            // With a localized performer, the last-first key is derived from its sort key and the
            // main performer set; otherwise the record's own last-first key is used.
            _lastfirst_performedby_sortkey = (anyperfby != null)
                ? PerformedByMunge.GetLocalizedLastFirstSortKey(KeyNameHelper.DefaultSortKey(anyperfby.SortKey), _mainperformers.ToCheapSet())
                : album.lastFirstPerformedBySortKey;

            _recordingstartdate = album.recordingStartDate.ToNullDateValue();
            _recordingenddate = album.recordingEndDate.ToNullDateValue();

            _labels = album.labels.ToArray();
            // Labels are copied as given, while a null genre list becomes empty before the
            // GenreLite lookup.
            _genres = album.genres?.ToArray() ?? Array.Empty<string>();
            _genreobjects = metacx.Library.GetGenreLites(_genres).ToArray();

            _trackcount = album.trackCount;
            _popularity = album.popularity;
            _format = (album.albumFormat != null) ? new MetadataAlbumFormat(album.albumFormat) : null;
            _productcode = album.releaseProductCode;

            // Ids stay in Sooid form, and the long caches are cleared so the getters convert again
            // from this record.
            _sourceidsooids = album.sourceAlbumIds.Select(x => new Sooid(x)).ToArray();
            _sourceids = null;

            _roonalbumidsooid = (album.zalsabexAlbumId != null) ? new Sooid(album.zalsabexAlbumId) : (Sooid?) null;
            _roonalbumid = null;
            _roonreleaseidsooid = (album.zalsabexReleaseId != null) ? new Sooid(album.zalsabexReleaseId) : (Sooid?) null;
            _roonreleaseid = null;

            // show data
            if (album.showData != null)
            {
                // The performance date and notes are taken whenever show data exists. A null notes
                // list becomes an empty array.
                _showPerformanceDate = album.showData.performanceDate.ToNullDateValue();
                if (album.showData.venue != null)
                {
                    _showVenueName = album.showData.venue.name;
                    _showVenueCity = album.showData.venue.city;
                    _showVenueState = album.showData.venue.state;
                    _showVenueCountry = album.showData.venue.country;
                }
                _showNotes = album.showData.notes?.Select(n => n.text).ToArray() ?? Array.Empty<string>();
            }
            else
            {
                _showVenueName = null;
                _showVenueCity = null;
                _showVenueState = null;
                _showVenueCountry = null;
                _showNotes = Array.Empty<string>();
            }

            // Runs last so that the profile lookups use the _metacx just stored.
            LoadProfileChanges();
        }

        /// <summary>
        /// Reloads the favorite/ban and listen-later rows for _albumid through the stored context,
        /// replacing both arrays under a barrier, and raises Changed.
        /// </summary>
        public void LoadProfileChanges()
        {
            WriteBarrier(false);
            _profilefavoritebandata = _metacx!.Library.LoadProfileFavoriteBanData(_albumid, new ShortList <long> ());
            _profilelistenlaterdata = _metacx!.Library.LoadProfileListenLaterData (_albumid, new ShortList <long> ());
            OnChanged();
        }

        internal int? TrackCount => _trackcount;

        internal Album MD2Album => _md2album;

        public NullDateValue NarrowRecordedDate => LibraryUtils.GetNarrowRecordedDate (_recordingstartdate, _recordingenddate);

        /// <summary>
        /// Null or empty text maps to Unknown; any other text is parsed into AlbumType by
        /// Base.Utils.Parse.
        /// </summary>
        private AlbumType _Convert(string type)
        {
            return (string.IsNullOrEmpty (type)) ? AlbumType.Unknown : Base.Utils.Parse<AlbumType> (type);
        }

        public int GetPlayCount(Guid profileguid)
        {
            return 0;
        }


        public long AlbumId => _albumid;
        public Api.Broker Broker => Modules.Core.Api;
        public MediaSource Source => _source;
        public MediaSource ContentSource => _contentsource;

        public string? Title => Read(self => self._title);
        public LocalizedTextLookup? LocalizedTitle => Read(self => self._localizedTitle);
        public LocalizedTextLookup? LocalizedPerformedBy => Read(self => self._localizedPerformedBy);

        /// <summary>
        /// Unescapes backslash-escaped brackets in the stored text. With no text it joins the main
        /// performer names with " / ", so performers A and B give "A / B".
        /// </summary>
        public string PerformedBy => Read(self =>
        {
            var l = self._performedby?.Replace("\\[", "[").Replace("\\]", "]");
            return l ?? string.Join(" / ", MainPerformers.Select(x => x.Name));
        });


        /// <summary>
        /// Computed from PerformedBy on first use and then cached. GetPerformedBySortKey and
        /// GetPerformedByFilterKey may later overwrite the same fields with localized keys.
        /// </summary>
        private string _PerformedBySortKey => _performedby_sortkey ?? (_performedby_sortkey = KeyNameHelper.DefaultSortKey(PerformedBy));
        private string _PerformedByFilterKey => _performedby_filterkey ?? (_performedby_filterkey = KeyNameHelper.DefaultFilterKey(PerformedBy));

        public string FilterKey => Read(self => self._filterkey);
        public string PerformedByFilterKey => Read(self => self._PerformedByFilterKey);
        public string SortKey => Read(self => self._sortkey);
        public string PerformedBySortKey => Read(self => self._PerformedBySortKey);
        public string LastFirstPerformedBySortKey => Read(self => self._lastfirst_performedby_sortkey);

        public AlbumType Type => Read(self => self._albumtype);

        public int? Rating => Read(self => self._rating);

        public bool IsDuplicate => false;
        public bool IsHidden => false;

        public Image? Image => Read(self => self._image);

        public PerformerLite MainPerformer => Read(self => self._mainperformers.First());
        public DataList<PerformerLite> MainPerformers => Read(self => self._mainperformers.ToDataList());
        public DataList<string> Labels => Read(self => self._labels.ToDataList());
        public DataList<string> Genres => Read(self => self._genres.ToDataList());
        public DataList<GenreLite> GenreObjects => Read(self => self._genreobjects.ToDataList());
        public DataList<TagLite> Tags => Read(self => EmptyDataList<TagLite>.Instance);

        public bool IsPick => Read(self => self._ispick);
        public bool IsLive => Read(self => self._islive);
        public bool IsCompilation => Read(self => self._iscompilation);
        public bool IsBootleg => Read(self => self._isbootleg);
        public bool IsIdentified => true;
        public bool ContainsExplicitContent => Read(self => self._containsexplicitcontent);

        /// <summary>
        /// The explicit interface dates return NullDate forms of the stored values, while the
        /// public NullDateValue members read the fields directly.
        /// </summary>
        NullDate AlbumLite.ReleaseDate => Read(self => self.ReleaseDate.ToNullDate());
        NullDate AlbumLite.OriginalReleaseDate => Read(self => self.OriginalReleaseDate.ToNullDate());
        NullDate AlbumLite.RecordingStartDate => Read(self => self._recordingstartdate.ToNullDate());
        NullDate AlbumLite.RecordingEndDate => Read(self => self._recordingenddate.ToNullDate());

        /// <summary>
        /// Prefers the original release date and falls back to the release date, whatever the
        /// AlbumDatePreference is; GetDate is the variant that follows the preference.
        /// </summary>
        public NullDateValue Date => Read(self => self._originalreleasedate.HasValue ? self._originalreleasedate : self._releasedate);
        public NullDateValue OriginalReleaseDate => Read(self => self._originalreleasedate);
        public NullDateValue ReleaseDate => Read(self => self._releasedate);
        public NullDateValue RecordingStartDate => Read(self => self._recordingstartdate);
        public NullDateValue RecordingEndDate => Read(self => self._recordingenddate);

        public ProfileData<int?> ProfileRating => EmptyProfileData<int?>.Instance;
        public ProfileData<bool> IsFavorite => EmptyProfileData<bool>.Instance;

        // ban on an album is profile specific, it's just going by the data that has been found
        public ProfileData<bool> IsBanned => _metacx.Library.LibraryApi.SupportsGlobalBans
            ? Read (self => new IsBannedProfileData (_profilefavoritebandata))
            : EmptyProfileData <bool>.Instance;

        /// <summary>
        /// Both properties wrap the current profile array in a ProfileData view. IsBanned returns
        /// the empty instance when the library API does not support global bans.
        /// </summary>
        public ProfileData<bool> IsListenLater => Read (self => new IsListenLaterPendingData (_profilelistenlaterdata));

        public DateTime? ImportDate => null;
        public int? MaxMediaNumber => Read(self => self._maxmedianumber);
        public DataList<Disc> Discs => Read(self => self._discs.ToDataList());
        public int? MediaCount => null;

        public bool IsExportSupported => false;
        public bool IsDownloadSupported => false;

        public ProfileData<PlayInfo> PlayInfo => EmptyPlayInfoProfileData.Instance;
        public ProfileData<PlayInfo> PlayInfoAggregated => EmptyPlayInfoProfileData.Instance;

        public bool IsVariousArtists => Read(self => self._isvariousartists);

        internal bool IsInLibraryLoose => _isinlibraryloose;

        public long? LibraryAlbumId => Read(self => self._libraryalbumid);

        public AlbumFormat? AlbumFormat => _format;

        public string? Version => null;

        public double? LoudnessRange => null;

        public double? Popularity => _popularity;

        public string? ProductCode => _productcode;

        public NullDate ShowPerformanceDate => Read(self => self._showPerformanceDate.ToNullDate());

        public string? ShowVenueName => Read(self => self._showVenueName);        
        public string? ShowVenueCity => Read(self => self._showVenueCity);

        public string? ShowVenueState => Read(self => self._showVenueState);

        public string? ShowVenueCountry => Read(self => self._showVenueCountry);

        public IList<string> ShowNotes => Read(self => self._showNotes);

        /// <summary>
        /// Venue data counts when any of the four venue strings is non-empty. HasShowData adds the
        /// performance date and a non-empty notes array.
        /// </summary>
        public bool HasVenueData => Read(self =>
            !string.IsNullOrEmpty(self._showVenueName) || !string.IsNullOrEmpty(self._showVenueCity) ||
            !string.IsNullOrEmpty(self._showVenueState) || !string.IsNullOrEmpty(self._showVenueCountry));

        public bool HasShowData => HasVenueData || Read(self =>
            self._showPerformanceDate.HasValue || (self._showNotes != null && self._showNotes.Length > 0));
        
        // implementation specific

        public override string ToString()
        {
            return (MainPerformers.Count == 0)
                    ? "MetadataAlbumLite[" + _albumid + ", <nomainperformer> - " + (Title ?? "<notitle>") + "]"
                    : "MetadataAlbumLite[" + _albumid + ", " + string.Join(", ", MainPerformers.Select(x => x.Name)) + " - " + Title + "]";
        }

        /// <summary>
        /// Raises Changed with this object as the AlbumLite.
        /// </summary>
        internal void OnChanged()
        {
            FireEvent (ChangedEvent, h => h ((AlbumLite) this));
        }

        public event Action<AlbumLite> Changed
        {
            add { AddHandler (ChangedEvent, value); }
            remove { RemoveHandler (ChangedEvent, value); }
        }


        // sorting
        public int CompareTo(MetadataAlbumLite n)
        {
            // order by main performer first
            var a = (MainPerformers.Count == 0) ? null : MainPerformers[0] as MetadataPerformerLite;
            // Compares first main performers when both are MetadataPerformerLite. A side without
            // one sorts first: this album with none against n with one gives 0 - 1 = -1. A first
            // performer of another type counts as none.
            var b = (n.MainPerformers.Count == 0) ? null : n.MainPerformers[0] as MetadataPerformerLite;
            var ncomparison = (a == null || b == null)
                ? (a == null ? 0 : 1) - (b == null ? 0 : 1)
                : a.CompareTo(b);
            if (ncomparison != 0)
                return ncomparison;

            // dates?
            if (Date.HasValue)
                if (!n.Date.HasValue)
                    return 1;
            // Together with the check above, a dated album sorts after an undated one, whichever
            // side it is on.
            if (!Date.HasValue)
                if (n.Date.HasValue)
                    return -1;
            if (Date.HasValue && n.Date.HasValue)
            {
                // For example, years 1990 and 1985 give 5, so the 1990 album sorts later. Equal
                // years fall through to the id.
                ncomparison = Date.Year - n.Date.Year;
                if (ncomparison != 0)
                    return ncomparison;
            }

            // The album id breaks any remaining tie, so two albums compare equal only when their
            // ids match.
            return AlbumId.CompareTo(n.AlbumId);
        }

        /// <summary>
        /// Returns the stored key when LibraryUtils.ShouldLocalize says no. Otherwise it computes
        /// the key once per LanguagePreferencesKey and overwrites _filterkey.
        /// </summary>
        public string GetFilterKey(SortEnv sortEnv)
        {
            if (!LibraryUtils.ShouldLocalize (sortEnv, LocalizedTitle))
                return _filterkey;  // don't localize based on preference

            if (_filterkey_source == sortEnv.LanguagePreferencesKey)
                return _filterkey;  // already computed for the current language

            _filterkey_source = sortEnv.LanguagePreferencesKey;
            var locval = LocalizationPicker.PickLocalization (LocalizedTitle, sortEnv.LanguagePreferences);

            // filter key is the pick plus the native.  this covers artists
            // where the native script differs from the current localization,
            // so that searching for the name in the native script still matches
            // even if the artist has a current localization.  if the pick is
            // the native, this is just as it was; just filter on the pick.
            var native = LocalizationPicker.GetNativeLocalization(LocalizedTitle)?.Text;

            // For example, a pick in one script with a different native text gives a combined key
            // that matches either text; equal texts give the plain key.
            if (native != locval.Text)
            {
                _filterkey = KeyNameHelper.CombinedFilterKey (locval.Text, native);
            }
            else
            {
                _filterkey = KeyNameHelper.DefaultFilterKey (locval.Text);
            }

            return _filterkey;
        }

        /// <summary>
        /// Uses the same caching scheme as GetFilterKey, but builds the key from performer sort
        /// keys instead of display text, then unescapes the brackets.
        /// </summary>
        public string GetPerformedByFilterKey(SortEnv sortEnv)
        {
            if (!LibraryUtils.ShouldLocalize (sortEnv, LocalizedPerformedBy))
                return _PerformedByFilterKey;  // don't localize based on preference

            if (_performedby_filterkey_source == sortEnv.LanguagePreferencesKey)
                return _PerformedByFilterKey;  // already computed for the current language

            _performedby_filterkey_source = sortEnv.LanguagePreferencesKey;
            var pick = LocalizationPicker.PickLocalization (LocalizedPerformedBy, sortEnv.LanguagePreferences);

            // filter key is the pick plus the native.  this covers artists
            // where the native script differs from the current localization,
            // so that searching for the name in the native script still matches
            // even if the artist has a current localization.  if the pick is
            // the native, this is just as it was; just filter on the pick.
            var native = LocalizationPicker.GetNativeLocalization (LocalizedPerformedBy)?.SortKey;

            if (native != pick.SortKey)
            {
                _performedby_filterkey = KeyNameHelper.CombinedFilterKey (pick.SortKey, native);
            }
            else
            {
                _performedby_filterkey = KeyNameHelper.DefaultFilterKey (pick.SortKey);
            }

            _performedby_filterkey = _performedby_filterkey.Replace ("\\[", "[").Replace ("\\]", "]");
            return _performedby_filterkey;
        }

        /// <summary>
        /// Uses the unlocalized key when localization does not apply; otherwise regenerates once
        /// per LanguagePreferencesKey into _sortkey, which SortKey then also returns.
        /// </summary>
        public string GetLocalizedSortKey(SortEnv sortEnv)
        {
            // NOTE: skipping dedupe which requires locking
            if (!LibraryUtils.ShouldLocalize (sortEnv, LocalizedTitle))
                return _sortkey;

            if (_sortkey_source == sortEnv.LanguagePreferencesKey)
                return _sortkey;

            _sortkey_source = sortEnv.LanguagePreferencesKey;
            _sortkey = GenerateSortKey (sortEnv);
            // NOT DEDUPING because the album isn't editable, it comes from the library and metadata
            return _sortkey;
        }

        /// <summary>
        /// Every branch chooses between the plain key and the last-first key by
        /// OrderByLastFirstName, and falls back to the plain key when the last-first key is null.
        /// </summary>
        public string GetPerformedBySortKey(SortEnv sortEnv)
        {
            if (!LibraryUtils.ShouldLocalize (sortEnv, LocalizedPerformedBy))
            {
                if (!sortEnv.OrderByLastFirstName)
                    return _PerformedBySortKey;
                return _lastfirst_performedby_sortkey ?? _PerformedBySortKey;
            }

            if (_performedby_sortkey_source == sortEnv.LanguagePreferencesKey)
            {
                if (!sortEnv.OrderByLastFirstName)
                    return _PerformedBySortKey;
                return _lastfirst_performedby_sortkey ?? _PerformedBySortKey;
            }

            // A new language preference regenerates both keys and overwrites the cached fields
            // that PerformedBySortKey and LastFirstPerformedBySortKey read.
            _performedby_sortkey_source = sortEnv.LanguagePreferencesKey;
            (_performedby_sortkey, _lastfirst_performedby_sortkey) = GeneratePerformedBySortKeys (sortEnv);
            // NOT DEDUPING because the album isn't editable, it comes from the library and metadata
            if (!sortEnv.OrderByLastFirstName)
                return _performedby_sortkey;
            return _lastfirst_performedby_sortkey ?? _performedby_sortkey;
        }

        public string GenerateSortKey(SortEnv sortEnv)
        {
            var title = LocalizationPicker.PickLocalization (LocalizedTitle, sortEnv.LanguagePreferences).Text;
            // NOT DEDUPING because the album isn't editable, it comes from the library and metadata
            return KeyNameHelper.DefaultSortKey (title);
        }

        /// <summary>
        /// The first key sorts the picked display text with links stripped; the second sorts the
        /// pick's own sort key.
        /// </summary>
        public (string sortkey, string? lastfirst_sortkey) GeneratePerformedBySortKeys(SortEnv sortEnv)
        {
            var l = LocalizationPicker.PickLocalization (LocalizedPerformedBy, sortEnv.LanguagePreferences);
            var stripped = LibraryUtils.StripLinks (l.Text);
            // NOT DEDUPING because the album isn't editable, it comes from the library and metadata
            return (KeyNameHelper.DefaultSortKey (stripped), KeyNameHelper.DefaultSortKey (l.SortKey));
        }

        /// <summary>
        /// Gives one key per localized title variant when there are any, or else just the stored
        /// sort key. Duplicate keys are kept.
        /// </summary>
        public IList<string> GetAllSortKeys()
        {
            List<string> keys = new List <string> { };
            if ((_localizedTitle == null) || (_localizedTitle.List.Count == 0))
            {
                keys.Add(_sortkey);
            }
            else
            {
                keys.AddRange (_localizedTitle.List.Select (lt => KeyNameHelper.DefaultSortKey (lt.Text)).ToList ());
            }
            return keys;
        }

        /// <summary>
        /// Works like GetAllSortKeys, but for performers and built from each variant's SortKey.
        /// </summary>
        public IList<string> GetAllPerformedBySortKeys()
        {
            List<string> keys = new List<string> { };
            if ((_localizedPerformedBy == null) || (_localizedPerformedBy.List.Count == 0))
            {
                keys.Add(_PerformedBySortKey);
            }
            else
            {
                keys.AddRange (_localizedPerformedBy.List.Select (lt => KeyNameHelper.DefaultSortKey (lt.SortKey)).ToList ());
            }
            return keys;
        }

        /// <summary>
        /// Scans the profile array linearly; a profile with no row counts as not favorite.
        /// </summary>
        internal bool GetIsFavorite(Guid profileid)
        {
            return _profilefavoritebandata.Any (x => (x.ProfileId == profileid) && x.IsFavorite);
        }

        internal bool GetIsFavoriteAnyProfile()
        {
            return _profilefavoritebandata.Any (x => x.IsFavorite);
        }

        internal bool GetIsBanned(Guid profileid)
        {
            return _profilefavoritebandata.Any (x => (x.ProfileId == profileid) && x.IsBanned);
        }

        public bool GetIsListenLater(Guid profileid)
        {
            return _profilelistenlaterdata.Any (x => (x.ProfileId == profileid) && x.IsPending);
        }

        // ISortableAlbum

        string Music.ISortableAlbum.FilterKey => FilterKey;
        string Music.ISortableAlbum.PerformedByFilterKey => PerformedByFilterKey;

        string Music.ISortableAlbum.SortKey => SortKey;

        long Music.ISortableAlbum.AlbumId => _albumid;

        DateTime? Music.ISortableAlbum.ImportDate => null;

        NullDateValue Music.ISortableAlbum.GetDate(SortEnv env)
        {
            return GetDate(env.AlbumDatePreference);
        }

        int Music.ISortableAlbum.GetPlayCount(SortEnv env)
        {
            return 0;
        }

        string Music.ISortableAlbum.GetLocalizedSortKey(SortEnv env)
        {
            return GetLocalizedSortKey(env);
        }
        string Music.ISortableAlbum.GetPerformedBySortKey(SortEnv env)
        {
            // A various-artists album takes the environment's shared key when one is set, so such
            // albums sort together; other albums use the normal performer key.
            if (IsVariousArtists && env.VariousArtistsSortKey != null)
                return env.VariousArtistsSortKey;
            return GetPerformedBySortKey(env);
        }
        string Music.ISortableAlbum.GetFilterKey(SortEnv env)
        {
            return GetFilterKey(env);
        }
        string Music.ISortableAlbum.GetPerformedByFilterKey(SortEnv env)
        {
            return GetPerformedByFilterKey(env);
        }
        IList<string> Music.ISortableAlbum.GetAllSortKeys()
        {
            return GetAllSortKeys();
        }
        IList<string> Music.ISortableAlbum.GetAllPerformedBySortKeys()
        {
            return GetAllPerformedBySortKeys();
        }

        // per-disc facts gathered from track notifications.
        private sealed class DiscAccumulator
        {
            /// <summary>
            /// Last non-blank title reported for the disc; null when none was reported.
            /// </summary>
            public string?                  Title;
            public int                      TrackCount => LengthByTrack.Count;
            /// <summary>
            /// Both totals are derived from LengthByTrack, so entries {1:200, 3:180} give
            /// TrackCount 2 and LengthSeconds 380.
            /// </summary>
            public int                      LengthSeconds => LengthByTrack.Values.Sum ();

            // the per-track lengths, held sparse so a missing track stays missing.
            public Dictionary<int, int>     LengthByTrack = new Dictionary<int, int>();
        }

        // one Contains edge's target, as the browse path uses it.
        //
        // Year prefers the original release date over the release date.  Image is the target's
        // own artwork and may be null.
        private sealed class DiscMember
        {
            /// <summary>
            /// AlbumId is the resolved target's id and becomes Disc.MemberAlbumId; Year and Image
            /// become the disc's year and image.
            /// </summary>
            public long             AlbumId;
            public int?             Year;
            public Image?           Image;
        }

    }
}
