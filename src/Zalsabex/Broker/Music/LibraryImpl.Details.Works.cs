/*
 * Mirrors one library work's database record as a detail object: parts sorted by sequence, a list
 * of performance detail objects, and the set of media sources that can supply the work. Changes
 * arrive through the OnDirty overloads, which only set a dirty flag; EndMutation then re-checks
 * streaming availability, recomputes from the database and fires Changed on the work and on each
 * of its performances. ActivateFull turns on the streaming availability check. GetPerformances
 * answers either from local performances or by fetching the streaming work once while queueing
 * other callers. A reference count, raised by Retain and lowered by Unsubscribe, decides whether
 * dirty notifications and mutation ends are acted on. LibrarySection and LibraryPart copy section
 * and part records from two message shapes into read-only objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Base;
using Eldelin;
using Zalsabex.Broker.Remoting;
using ResultCallback_ = System.Action<Base.Result<Zalsabex.Broker.Api.Work>>;
using Broker_Work = Zalsabex.Broker.Api.Work;
using Broker_Performance = Zalsabex.Broker.Api.Performance;

namespace Zalsabex.Broker.Music
{
    using Image = Zalsabex.Broker.Api.Image;
    /// <summary>
    /// Library-backed work detail object; reads of its own fields are posted to or read through the
    /// MediaThread-owned SharedObject base, and most WorkLite properties pass straight through to
    /// the wrapped library work.
    /// </summary>
    public class LibraryWorkDetails
        : SharedObject
          <
              LibraryWorkDetails,
              MediaThread
          >
            , Zalsabex.Broker.Api.Work
            , WorkLite
            , WorkBase
            , FavoriteLite
            , IToPersistentId<PersistentWorkId, TinyPersistentWorkId>
    {
        /// <summary>
        /// The event objects are static and act as keys for AddHandler, RemoveHandler and
        /// FireEvent; the handlers themselves are attached per instance through the event accessors
        /// below.
        /// </summary>
        private static readonly Event<
            Action<Broker_Work, WorkBase>
            > DeletedEvent
            = new Event
              <
                  Action<Broker_Work, WorkBase>
              >();

        /// <summary>
        /// Fired whenever _RefreshStreamingData settles on a new _availablesources list, whether
        /// after a metadata reply or straight away when no lookup is possible.
        /// </summary>
        private static readonly Event
            <
                Action<Broker_Work>
            > AvailableSourcesChangedEvent
            = new Event
              <
                  Action<Broker_Work>
              >();

        /// <summary>
        /// Fired by NotifyChanged, which runs after loading-state changes and recomputes, and
        /// directly by _RefreshStreamingData.
        /// </summary>
        private static readonly Event
            <
                Action<WorkLite>
            > ChangedEvent
            = new Event
              <
                Action<WorkLite>
              >();

        private readonly Library _library;
        /// <summary>
        /// _librarywork and _worklite hold the same object; _worklite only gives the WorkLite view
        /// used by the pass-through getters.
        /// </summary>
        private readonly LibraryWork _librarywork;
        private readonly WorkLite _worklite;

        /// <summary>
        /// Replaced on every _Compute by the database entry for the work's WorkId.
        /// </summary>
        private WorkData _data;
        /// <summary>
        /// Cleared and refilled in place by _Compute, so anyone holding the Parts list sees the new
        /// contents rather than a new list.
        /// </summary>
        private readonly SharedList<Part> _parts = new SharedList<Part>();

        /// <summary>
        /// Set by the OnDirty overloads and by _RefreshStreamingData; EndMutation clears it and
        /// recomputes.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Derived from loadingOpCount in _SetLoading: true while at least one metadata lookup is
        /// outstanding.
        /// </summary>
        private bool _isloading;

        /// <summary>
        /// Starts as Library only; the metadata service is added only after a successful streaming
        /// lookup.
        /// </summary>
        private DataList<MediaSource> _availablesources;

        /// <summary>
        /// Kept across recomputes: _Compute adds and removes entries by set difference instead of
        /// replacing the list, so the same objects receive NotifyChanged in EndMutation.
        /// </summary>
        private readonly List<LibraryPerformanceDetails> _performances
            = new List<LibraryPerformanceDetails>();

        // Need Reference counter because user may navigate off page but nav stack retains it.
        private int _referencecount = 1;

        // We only create the full version if we need to resolve a streaming work.
        private bool _full;

        /// <summary>
        /// Null until the first refresh, so the first refresh never short-circuits on the equality
        /// check.
        /// </summary>
        private HashSet<MediaSource> _last_services_loggedin;
        /// <summary>
        /// Captured once at construction and not recomputed later.
        /// </summary>
        private PersistentWorkId _persistent_id;
        private Sooid? _externalworkid;
        /// <summary>
        /// Both this and _externalworkid are refreshed in _Compute from the library work.
        /// </summary>
        private long? _roonworkid;

        /// <summary>
        /// Construction runs _Compute immediately, so it throws InvalidOperationException if the
        /// database has no record for the work.
        /// </summary>
        public LibraryWorkDetails(
            Library library,
            LibraryWork librarywork
            )
        {
            _library = library;
            _librarywork = librarywork;
            _worklite = librarywork;

            _persistent_id = librarywork.ToPersistentId();

            _Compute();

            _availablesources = new[] { MediaSource.Library }
                               .ToDataList();
        }

        /// <summary>
        /// Enables streaming lookups for this instance and runs the first one; before this call
        /// _RefreshStreamingData returns at once and only the library source is offered.
        /// </summary>
        public void ActivateFull()
        {
            _full = true;

            Debug.WriteInfo("[library/workdetails] Created work details screen for {0}", this._librarywork);
            Debug.WriteInfo("[library/workdetails] {0}", String.Join(", ", this._librarywork.SourceIds.Select(x => Sooid.Encode(TinySooid.Get(x)))));

            _RefreshStreamingData(initial: true);
        }

        /// <summary>
        /// Works out whether the metadata service can supply the work and updates
        /// _availablesources, firing AvailableSourcesChanged and Changed and marking the object
        /// dirty. Called from ActivateFull and from every EndMutation while referenced.
        /// </summary>
        private void _RefreshStreamingData( bool initial = false)
        {
            if (!_full)
            {
                return;
            }
            var logged_in = LibraryUtils.GetLoggedInMediaSources(_library);
            // If the logged-in set matches the last one seen, nothing is redone; for example, two
            // EndMutation calls with the same logged-in sources trigger at most one metadata
            // request.
            if (_last_services_loggedin?.SetEquals(logged_in) == true)
            {
                //The streaming source probably reported back a new list of services on failure,
                //but we don't need to do more work if nothing changed.
                return;
            }
            _last_services_loggedin = logged_in;

            // A lookup needs at least one logged-in service and at least one source id; only the
            // first source id is queried.
            if (_last_services_loggedin.Count > 0
                && _librarywork.SourceIds.Count > 0)
            {
                // Balanced by the _SetLoading(inc: -1) at the top of the callback, which runs
                // before the stale check so the counter still returns to zero for replies that are
                // dropped.
                _SetLoading(inc: 1);

                // Each request gets a new sequence number; a reply is applied only if no newer
                // request started. Example: requests 1 and 2 are issued, the reply to 1 arrives
                // with _refresh_streaming_seq at 2, so it is ignored.
                var seq = ++_refresh_streaming_seq;

                _library.State.Metadata.GetWorkLite(
                    _librarywork.SourceIds.First(),
                    _library.State.Metadata.RecommendationContext,
                    result =>
                        {
                            _SetLoading(inc: -1);

                            if (seq != _refresh_streaming_seq)
                            {
                                return;
                            }

                            // WriteBarrier precedes the field writes, following the same pattern
                            // as _SetLoading and EndMutation.
                            WriteBarrier();

                            // Any successful lookup counts as available on the metadata service;
                            // failure falls back to the library alone.
                            if (result.IsSuccess)
                            {
                                _availablesources = new[] { MediaSource.Library, MediaSource.MetadataService }.ToDataList();
                            }
                            else
                            {
                                _availablesources = new[] { MediaSource.Library }.ToDataList();
                            }

                            FireEvent(
                                AvailableSourcesChangedEvent,
                                h => h(this)
                                );

                            FireEvent(
                                ChangedEvent,
                                h => h(this)
                                );

                            // Makes the next EndMutation recompute and fire Changed again.
                            _dirty = true;
                        }
                    );
            }
            else
            {
                // With no logged-in service or no source ids, no request is made and availability
                // resets to the library alone.
                _availablesources = new[] { MediaSource.Library }.ToDataList();

                FireEvent(
                    AvailableSourcesChangedEvent,
                    h => h(this)
                    );

                FireEvent(
                    ChangedEvent,
                    h => h(this)
                    );

                _dirty = true;
            }
        }

        /// <summary>
        /// Adjusts the count of outstanding lookups by inc (+1 on start, -1 on reply) and fires
        /// Changed so IsLoading observers update; the flag goes false only when the count reaches
        /// zero.
        /// </summary>
        private void _SetLoading(int inc)
        {
            WriteBarrier();

            loadingOpCount += inc;
            _isloading = loadingOpCount > 0;

            NotifyChanged();
        }

        public TinyPersistentWorkId ToTinyPersistentId()
        {
            return _librarywork.ToTinyPersistentId();
        }

        public PersistentWorkId ToPersistentId()
        {
            return _librarywork.ToPersistentId();
        }


        public PersistentWorkId PersistentWorkId
        {
            get { return _persistent_id; }
        }

        /// <summary>
        /// Marks the work dirty only if the changed performer is among this work's composers, and
        /// only while referenced.
        /// </summary>
        internal void OnDirty(LibraryPerformer performer)
        {
            if (_referencecount > 0)
            {
                if (_librarywork.Composers.Contains(performer))
                {
                    _dirty = true;
                }
            }
        }

        /// <summary>
        /// Marks dirty only for a change to this exact library work.
        /// </summary>
        internal void OnDirty(LibraryWork work)
        {
            if ((_referencecount > 0) && (work == _librarywork))
            {
                _dirty = true;
            }
        }

        /// <summary>
        /// Marks dirty when the changed performance belongs to this work.
        /// </summary>
        internal void OnDirty(LibraryPerformance performance)
        {
            if ((_referencecount > 0) && (performance.Work == _librarywork))
            {
                _dirty = true;
            }
        }

        /// <summary>
        /// Applies pending changes at the end of a library mutation: streaming availability is
        /// checked first, since it can set _dirty, then a dirty object is recomputed and Changed
        /// fires on the work and on each retained performance.
        /// </summary>
        internal void EndMutation()
        {
            if (_referencecount == 0)
            {
                return;
            }

            _RefreshStreamingData();

            if (_dirty)
            {
                WriteBarrier();

                _dirty = false;

                _Compute();

                NotifyChanged();

                foreach (var performance in _performances)
                {
                    performance.NotifyChanged();
                }
            }
        }

        /// <summary>
        /// Rebuilds parts, performances and external ids from the current database record; also
        /// called from the constructor and on every Retain.
        /// </summary>
        private void _Compute()
        {
            if (!_library.Database.TryGetValue(
                     _librarywork.WorkId,
                     out _data
                     )
                )
            {
                // The work must exist in the database; a missing record throws.
                throw new InvalidOperationException();
            }

            _parts.Clear();

            // Sections are keyed by SectionId so each part can find its section; ToDictionary
            // throws on duplicate section ids.
            var sections = 
                _data
                    .Sections
                    .ToDictionary(
                        x => x.SectionId,
                        x => new LibrarySection(x)
                        );

            // Parts are ordered by SequenceNumber before being stored.
            _parts.Replace(
                _data
                    .Parts
                    .Select(x => new LibraryPart(x, sections))
                    .OrderBy(x => x.SequenceNumber)
                );

            // Fresh detail objects are built for every performance, then compared to the retained
            // list by equality, so only entries equal to an existing one keep the old object.
            var performances = _librarywork
                                .Performances
                                .Select(x => new LibraryPerformanceDetails(_library, x, build_tracks: true))
                                .ToList();

            // Entries equal to an existing one are skipped, so the retained objects stay in the
            // list; rms is a set so RemoveAll can test membership directly.
            var adds = performances.Except(_performances).ToList();
            var rms = _performances.Except(performances).ToSet();

            _performances.AddRange(adds);
            _performances.RemoveAll(x => rms.Contains(x));

            _roonworkid = _librarywork.ZalsabexWorkId;
            // Only the first source id is used; with none the external id is null.
            _externalworkid = _librarywork.SourceIds.Count > 0
                              ? TinySooid.Get(_librarywork.SourceIds.First())
                              : null;

            // The query manager is told about every performance added or removed, so live queries
            // over _performances can update.
            foreach (var performance in adds)
            {
                _library.QueryManager.NotifyBeginUpdate(performance);
            }

            foreach (var performance in rms)
            {
                _library.QueryManager.NotifyBeginUpdate(performance);
            }
        }

        /// <summary>
        /// Returns a query of performances for the given source, delivering the result through the
        /// caller's context. Library queries are built over the retained performance list;
        /// metadata-service queries delegate to the streaming work; any other source gets an
        /// EmptyQuery.
        /// </summary>
        public void GetPerformances(
            Sooid profileid,
            MediaSource source,
            GetPerformancesMode mode,
            WorkPerformanceQueryCriteria criteria,
            ResultCallback<Query<Performance>> cb_result
            )
        {
            // The work runs inside Post; clientcx is then used to hand results back on the
            // caller's side.
            Post(
                clientcx =>
                    {
                        if (source == MediaSource.Library)
                        {
                            var query = new Query<LibraryPerformanceDetails, Performance, MediaThread>(
                                new WorkPerformancesQuery(
                                    this,
                                    profileid,
                                    mode,
                                    criteria,
                                    _performances
                                    ),
                                clientcx.OwnerToken,
                                null,
                                null,
                                null
                                );

                            // Registered with the query manager so it receives the update
                            // notifications sent from _Compute.
                            _library.QueryManager.Manage(query);

                            clientcx.Post(
                                () =>
                                    cb_result(query)
                                );
                        }
                        else if (source == MediaSource.MetadataService)
                        {
                            // Shared continuation: once the streaming work is known, its own
                            // GetPerformances is asked with MetadataService as the source; a
                            // failed lookup is passed on as a failed query result.
                            ResultCallback_ workcb =
                                workresult =>
                                    {
                                        if (workresult.IsSuccess)
                                        {
                                            Debug.WriteInfo("workresult " + workresult);
                                            Debug.WriteInfo("workresult.Value " + workresult.Value);
                                            workresult.Value.GetPerformances(
                                                profileid,
                                                MediaSource.MetadataService,
                                                mode,
                                                criteria,
                                                result =>
                                                    clientcx.Post(
                                                        () =>
                                                            cb_result(result)
                                                        )
                                                );
                                        }
                                        else
                                        {
                                            clientcx.Post(
                                                () =>
                                                    cb_result(new Result<Query<Performance>>(workresult))
                                                );
                                        }
                                    };
                            // A previously fetched streaming work is reused without another
                            // request.
                            if( _streaming_work != null )
                            {
                                workcb( new Result<Broker_Work>( _streaming_work ) );
                                return;
                            }
                            // Callers that arrive while a fetch is in flight join the queue; only
                            // the first one starts GetWork. Example: three calls before the reply
                            // produce one request, and all three callbacks receive that same
                            // result.
                            _streaming_pending_work.Add( workcb );
                            if( _streaming_pending_work.Count == 1 )
                            {
                                _library.State.Metadata.GetWork( _librarywork.SourceIds.FirstOrDefault(),
                                    GetWorkMode.Basic,
                                    _library.State.Metadata.StreamingContext,
                                    (Result<Broker_Work> result) =>
                                    {
                                        // The queue is copied and cleared before callbacks run, so
                                        // a callback that calls GetPerformances again starts a new
                                        // queue. Only a successful result is cached, so a later
                                        // call retries after a failure.
                                        var cbs = _streaming_pending_work.ToArray();
                                        _streaming_pending_work.Clear();
                                        if( result.IsSuccess )
                                        {
                                            _streaming_work = result.Value;
                                        }
                                        foreach( var c in cbs )
                                        {
                                            c( result );
                                        }
                                    } );
                            }
                        }
                        else
                        {
                            cb_result(new EmptyQuery<Performance>());
                        }
                    }
                );
        }

        #region implementation

        /// <summary>
        /// Outstanding streaming lookups counted by _SetLoading.
        /// </summary>
        private int loadingOpCount;
        /// <summary>
        /// Incremented for each streaming lookup; compared in the callback to drop stale replies.
        /// </summary>
        private int _refresh_streaming_seq;
        /// <summary>
        /// Cached streaming work from the first successful GetWork in GetPerformances.
        /// </summary>
        private Broker_Work _streaming_work;
        /// <summary>
        /// Callbacks waiting on the in-flight GetWork; the request is issued when this goes from
        /// empty to one entry.
        /// </summary>
        private readonly List<Action<Result<Broker_Work>>> _streaming_pending_work = new List<Action<Result<Broker_Work>>>();
        

        #region Clone

        /// <summary>
        /// MemberwiseClone is a shallow copy: the list and event fields refer to the same objects
        /// in the copy and the original.
        /// </summary>
        protected override LibraryWorkDetails Copy()
        {
            return (LibraryWorkDetails)MemberwiseClone();
        }

        #endregion
        
        #region properties

        internal LibraryWork LibraryWork
        {
            get { return _librarywork; }
        }

        /// <summary>
        /// Replaced with a new list each time availability changes, rather than edited in place.
        /// </summary>
        public DataList<MediaSource> AvailableSources { get { return _availablesources; } }

        #region WorkLite

        public long WorkId
        {
            get { return _worklite.WorkId; }
        }

        public Zalsabex.Broker.Api.Broker Broker
        {
            // Returns the core module's API for every instance.
            get { return Zalsabex.Broker.Modules.Core.Api; }
        }

        public MediaSource Source
        {
            // Always Library, even when AvailableSources also contains the metadata service.
            get { return MediaSource.Library; }
        }

        public DataList<PerformerLite> Composers
        {
            get { return _worklite.Composers; }
        }

        public string Title
        {
            get { return _worklite.Title; }
        }

        public string SortKey
        {
            get { return _worklite.SortKey; }
        }

        public string FilterKey
        {
            get { return _worklite.FilterKey; }
        }

        public string Period
        {
            get { return _worklite.Period; }
        }

        public Api.Instrumentation Instrumentation
        {
            get { return _worklite.Instrumentation; }
        }

        public string Form
        {
            get { return _worklite.Form; }
        }

        public NullDate CompositionStartDate
        {
            get { return _worklite.CompositionStartDate; }
        }

        public NullDate CompositionEndDate
        {
            get { return _worklite.CompositionEndDate; }
        }

        public bool IsWorkInteresting
        {
            get { return _worklite.IsWorkInteresting; }
        }

        public bool IsExportSupported
        {
            get { return _worklite.IsExportSupported; }
        }

        public DataList<Image> Images
        {
            get { return _worklite.Images; }
        }
        
        public Description Description
        {
            // No correct implementation, for compatibility only.
            get { return null; }
        }
        #endregion

        /// <summary>
        /// Returns the same SharedList instance each time; its contents change in place on
        /// recompute.
        /// </summary>
        public DataList<Part> Parts
        {
            get
            {
                return _parts;
            }
        }

        public int? PerformanceCount
        {
            get { return _worklite.PerformanceCount; }
        }

        public int? PerformanceCountIncludingHidden
        {
            get { return _worklite.PerformanceCountIncludingHidden; }
        }

        public int? LengthSeconds
        {
            get { return _worklite.LengthSeconds; }
        }

        public bool HasWorkLevelMetadata
        {
            get { return _worklite.HasWorkLevelMetadata; }
        }

        public bool IsHidden
        {
            get { return _worklite.IsHidden; }
        }

        public ProfileData<bool> IsFavorite
        {
            get { return _worklite.IsFavorite; }
        }

        public ProfileData<bool> IsBanned
        {
            get { return _worklite.IsBanned; }
        }

        public ProfileData<bool> IsListenLater
        {
            get { return _worklite.IsListenLater; }
        }

        public DataList<TagLite> Tags
        {
            get { return _worklite.Tags; }
        }

        public DataList<CatalogNumber> CatalogNumbers
        {
            get { return _worklite.CatalogNumbers; }
        }

        /// <summary>
        /// Derived from the library work, not from _worklite.
        /// </summary>
        public bool IsAvailable
        {
            get { return _librarywork.SafeHasReferences; }
        }

        public DataList<long> SourceWorkIds
        {
            get { return _librarywork.SafeSourceIds; }
        }

        /// <summary>
        /// These getters use Read because their fields are written by _Compute and the streaming
        /// callback, unlike the pass-through properties.
        /// </summary>
        public Sooid? ExternalWorkId
        {
            get { return Read(self => self._externalworkid); }
        }

        public long? ZalsabexWorkId
        {
            get { return Read(self => self._roonworkid); }
        }

        public bool IsLoading
        {
            get { return Read(self => self._isloading); }
        }

        public double? Popularity
        {
            get { return _worklite.Popularity; }
        }
        #endregion

        #region events

        public event Action<Broker_Work, WorkBase> Deleted
        {
            add
            {
                AddHandler(DeletedEvent, value);
            }
            remove
            {
                RemoveHandler(DeletedEvent, value);
            }
        }

        public event Action<Broker_Work> AvailableSourcesChanged
        {
            add
            {
                AddHandler(AvailableSourcesChangedEvent, value);
            }
            remove
            {
                RemoveHandler(AvailableSourcesChangedEvent, value);
            }
        }

        public event Action<WorkLite> Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }

        internal void NotifyChanged()
        {
            FireEvent(
                ChangedEvent,
                h => h(this)
                );
        }

        #endregion

        #region support

        /// <summary>
        /// Drops one reference, never going below zero; at zero, dirty notifications and
        /// EndMutation are ignored.
        /// </summary>
        public void Unsubscribe()
        {
            if (_referencecount == 0)
            {
                return;
            }

            --_referencecount;
        }

        /// <summary>
        /// Adds a reference and recomputes. The count is never negative, so the check always
        /// passes; a work retained again after dropping to zero is recomputed, picking up changes
        /// that arrived while OnDirty was ignored.
        /// </summary>
        internal void Retain()
        {
            var temp = _referencecount++;

            if (temp >= 0)
            {
                _Compute();
            }
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Read-only copy of a metadata section, built from either the service proxy shape or the
    /// message shape.
    /// </summary>
    public class LibrarySection : Zalsabex.Broker.Api.Section
    {
        public LibrarySection(ServiceProxies.MetadataService2.Section section)
        {
            // The proxy shape holds the id in a form wrapped in Sooid first; both constructors
            // store the tiny form.
            _sectionid = TinySooid.Get(new Sooid(section.sectionId));
            _sequencenumber = section.sequenceNumber;
            _title = section.title;
            _firstline = section.firstLine;
            _role = section.role;
            _importance = section.sectionImportance;
        }

        public LibrarySection(Eldelin.Msg.Metadata.Section section)
        {
            _sectionid = TinySooid.Get(section.SectionId);
            _sequencenumber = section.SequenceNumber;
            _title = section.Title;
            _firstline = section.FirstLine;
            _role = section.Role;
            _importance = section.SectionImportance;
        }

        #region properties

        public long SectionId
        {
            get { return _sectionid; }
        }

        public int? SequenceNumber
        {
            get { return _sequencenumber; }
        }

        public string Title
        {
            get { return _title; }
        }

        public string FirstLine
        {
            get { return _firstline; }
        }

        public string Role
        {
            get { return _role; }
        }

        public int? Importance
        {
            get { return _importance; }
        }

        #endregion

        #region implementation

        private readonly long _sectionid;
        private readonly int? _sequencenumber;
        private readonly string _title;
        private readonly string _firstline;
        private readonly string _role;
        private readonly int? _importance;

        #endregion
    }

    /// <summary>
    /// Read-only copy of a metadata part, linked to its section through the lookup dictionary built
    /// in _Compute.
    /// </summary>
    public class LibraryPart : Part
    {
        public LibraryPart(ServiceProxies.MetadataService2.Part part, Dictionary<string, LibrarySection> sections)
        {
            // A part that names a section absent from the dictionary keeps a null Section and logs
            // a warning; a part with no section id gets a null Section silently.
            if (part.sectionId != null && !sections.TryGetValue(part.sectionId, out _section))
            {
                Debug.WriteWarning("[librarypart] failed to look up section {0} for part {1}", part.sectionId, part.partId);
            }
            _partid = TinySooid.Get(new Sooid(part.partId));
            _sequencenumber = part.sequenceNumber;
            _title = part.title;
            // A missing alternate flag is treated as false.
            _isalternate = part.isAlternate.GetValueOrDefault();
            _firstline = part.firstLine;
            _role = part.role;
            _importance = part.partImportance;
        }

        public LibraryPart(Eldelin.Msg.Metadata.Part part, Dictionary<Sooid, LibrarySection> sections)
        {
            if( part.SectionId.HasValue && !sections.TryGetValue( part.SectionId.Value, out _section ) )
            {
                Debug.WriteWarning("[librarypart] failed to look up section {0} for part {1}", part.SectionId.Value, part.PartId);
            }
            _partid = TinySooid.Get(part.PartId);
            _sequencenumber = part.SequenceNumber;
            _title = part.Title;
            _isalternate = part.IsAlternate.GetValueOrDefault();
            _firstline = part.FirstLine;
            _role = part.Role;
            _importance = part.PartImportance;
        }

        #region properties

        public long PartId
        {
            get { return _partid; }
        }

        public Section Section
        {
            get { return _section; }
        }

        /// <summary>
        /// Unlike the section's nullable sequence number, the part's is a plain int, used to order
        /// Parts in _Compute.
        /// </summary>
        public int SequenceNumber
        {
            get { return _sequencenumber; }
        }

        public string Title
        {
            get { return _title; }
        }

        public bool IsAlternate
        {
            get { return _isalternate; }
        }

        public string FirstLine
        {
            get { return _firstline; }
        }

        public string Role
        {
            get { return _role; }
        }

        public int? Importance
        {
            get { return _importance; }
        }

        #endregion

        #region implementation

        private readonly long _partid;
        private readonly LibrarySection _section;
        private readonly int _sequencenumber;
        private readonly string _title;
        private readonly bool _isalternate;
        private readonly string _firstline;
        private readonly string _role;
        private readonly int? _importance;

        #endregion
    }
}
