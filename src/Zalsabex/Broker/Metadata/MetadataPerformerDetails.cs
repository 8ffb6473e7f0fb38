/*
 * Presents one performer from the metadata service as a full Performer by wrapping its
 * MetadataPerformerLite together with the references and relationship records handed in at
 * construction. The constructor derives the type, source ids, years active, related URLs,
 * persistent id and every relationship list once. After that, state changes only through
 * _RefreshStreamingData, OnThreadExit and _FakeWorkData, each of which calls WriteBarrier before
 * assigning and then raises events. OnThreadExit is the recurring hook: it refreshes streaming
 * sources and availability, checks whether a library performer has taken this one's place, and
 * then ends query updates. Album and work queries are served for a single streaming source, and a
 * successful work query feeds periods and numbering systems back into this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Base;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.Metadata
{
    using Performer = Zalsabex.Broker.Api.Performer;
    using Image = Zalsabex.Broker.Api.Image;
    using Core=Zalsabex.Broker.Api;

    /// <summary>
    /// A SharedObject bound to MediaThread. Properties read fields through Read, and work that must
    /// run on the owning thread is queued with Post.
    /// </summary>
    public class MetadataPerformerDetails : SharedObject<MetadataPerformerDetails, MediaThread>,
                                  Performer
    {
        /// <summary>
        /// These event tables are static and shared by every instance. The public Changed, Deleted
        /// and AvailableSourcesChanged events add and remove handlers through them, and FireEvent
        /// raises them with this instance as the argument.
        /// </summary>
        static Event<Action<PerformerLite>> ChangedEvent = new Event<Action<PerformerLite>>();
        static Event<Action<Performer, PerformerBase>> DeletedEvent = new Event<Action<Performer, PerformerBase>>();
        static Event<Action<Performer>> AvailableSourcesChangedEvent = new Event<Action<Performer>>();

        /// <summary>
        /// Owns the combined album-version queries built by the multi-source GetAlbums.
        /// OnThreadExit calls NotifyEndUpdates on it as its final step.
        /// </summary>
        private readonly QueryManager _querymanager = new QueryManager(false, false);

        private readonly Context      _metacx;
        /// <summary>
        /// _performerlite and _metadataperformerlite refer to the same object. The interface-typed
        /// field is used for the Changed subscription, and the concrete one gives access to
        /// MD2Performer and the forwarded values.
        /// </summary>
        private readonly PerformerLite _performerlite;
        private readonly MetadataPerformerLite _metadataperformerlite;

        PerformerType _performertype;
        bool          _isavailable;
        /// <summary>
        /// Assigned only in _RefreshStreamingData, so it has no value until the first refresh has
        /// run.
        /// </summary>
        DataList<MediaSource> _availablesources;
        YearRangeValue _yearsactive;
        DataList<long> _sourceperformerids;
        Sooid? _externalperformerid;
        /// <summary>
        /// Assigned only in _FakeWorkData after a successful work query.
        /// </summary>
        DataList<string> _periods;
        DataList<string> _numberingsystems;
        DataList<RelatedUrl> _relatedurls;
        DataList<PerformerLite> _memberof;
        DataList<PerformerLite> _members;
        DataList<PerformerLite> _conducted;
        DataList<PerformerLite> _conductors;
        DataList<PerformerLite> _founded;
        DataList<PerformerLite> _founders;
        DataList<PerformerLite> _alsoperformedas;
        DataList<PerformerLite> _similarto;
        DataList<PerformerLite> _composersimilarto;
        DataList<PerformerLite> _influenced;
        DataList<PerformerLite> _followed;
        DataList<PerformerLite> _collaboratorwith;
        DataList<PerformerLite> _isassociatedwith;
        DataList<PerformerLite> _studiedwith;
        DataList<PerformerLite> _relativeof;
        DataList<PerformerLite> _siblingof;
        DataList<PerformerLite> _childof;
        DataList<PerformerLite> _parentof;
        DataList<PerformerLite> _grandparentof;
        DataList<PerformerLite> _grandchildof;
        DataList<PerformerLite> _marriedto;

        bool           _deleted;
        PersistentPerformerId _persistent_id;

        /// <summary>
        /// Raw relationship records kept for _GetRelationships, which filters them by type string.
        /// </summary>
        IList<Zalsabex.ServiceProxies.MetadataService2.PerformerRelationship> _rels;
        /// <summary>
        /// Snapshot of the logged-in media sources from the last refresh. It lets
        /// _RefreshStreamingData return early when nothing has changed.
        /// </summary>
        HashSet<MediaSource> _last_services_loggedin;

        /// <summary>
        /// _rels and _metadataperformerlite must be assigned before any _GetRelationships call,
        /// because that method reads both.
        /// </summary>
        internal MetadataPerformerDetails(Context      metacx,
                                          MetadataPerformerLite performer,
                                          IList<Zalsabex.ServiceProxies.MetadataService2.Reference> references,
                                          IList<Zalsabex.ServiceProxies.MetadataService2.PerformerRelationship> rels)
        {
            _metacx              = metacx;
            _metadataperformerlite = performer;
            _performerlite       = performer;
            _rels = rels;

            // Forwards changes from the wrapped lite as this object's own Changed event. Destroy
            // removes this subscription.
            _performerlite.Changed += ev_lite_changed;

            var data = performer.MD2Performer;
            // Only the exact strings "Individual" and "Group" are recognised. Any other value,
            // including a different letter case, maps to PerformerType.Unknown.
            switch (data.performerType)
            {
                case "Individual": _performertype = PerformerType.Individual; break;
                case "Group":      _performertype = PerformerType.Group; break;
                default:           _performertype = PerformerType.Unknown; break;
            }

            // Each raw source id is wrapped in a Sooid and passed through TinySooid.Get.
            // OnThreadExit and the album and work queries use the resulting list.
            _sourceperformerids   = data.sourcePerformerIds.Select(x => TinySooid.Get(new Sooid(x))).ToDataList();
            _yearsactive          = Eldelin.Broker.BrokerUtils.ConvertYearsActive(data.yearsActive);
            _numberingsystems     = new EmptyDataList<string>();
            // Produces one RelatedUrl per reference, in input order.
            _relatedurls          = references.Select(x => new RelatedUrlData(x).ToApi()).ToDataList();

            // Each list keeps only records whose type equals the given string exactly. Ids that
            // _metacx cannot resolve to a PerformerLite are dropped, so a list can be shorter than
            // its matching records. The "Founder" type fills _founded.
            _memberof            = _GetRelationships("MemberOf").ToDataList();
            _conducted           = _GetRelationships("Conducted").ToDataList();
            _conductors          = new EmptyDataList<PerformerLite>();
            _founded             = _GetRelationships("Founder").ToDataList();
            _founders            = new EmptyDataList<PerformerLite>();
            _members             = new EmptyDataList<PerformerLite>();
            _alsoperformedas     = _GetRelationships("AlsoPerformedAs").ToDataList();
            _similarto           = _GetRelationships("ArtistSimilarTo").ToDataList();
            _composersimilarto   = _GetRelationships("ComposerSimiliarTo").ToDataList();
            _influenced          = _GetRelationships("Influenced").ToDataList();
            _followed            = _GetRelationships("Followed").ToDataList();
            _collaboratorwith    = _GetRelationships("CollaboratorWith").ToDataList();
            _isassociatedwith    = _GetRelationships("IsAssociatedWith").ToDataList();
            _studiedwith         = _GetRelationships("StudiedWith").ToDataList();
            _relativeof          = _GetRelationships("RelativeOf").ToDataList();
            _siblingof           = _GetRelationships("SiblingOf").ToDataList();
            _childof             = _GetRelationships("ChildOf").ToDataList();
            _parentof            = _GetRelationships("ParentOf").ToDataList();
            _grandparentof       = _GetRelationships("GrandparentOf").ToDataList();
            _grandchildof        = _GetRelationships("GrandchildOf").ToDataList();
            _marriedto           = _GetRelationships("MarriedTo").ToDataList();
            // The external id prefers the Zalsabex performer id. When that is null it falls back to
            // the first source id, and First() throws if sourcePerformerIds is empty.
            _externalperformerid = new Sooid(data.zalsabexPerformerId ?? data.sourcePerformerIds.First());
            // ExternalPerformerIds starts with the id derived from PerformerId, followed by the
            // source ids, and Distinct removes repeats. For example, performer id p with source
            // ids [a, b, a] gives [p, a, b].
            _persistent_id       = new PersistentPerformerId
            {
                BrokerId            = Modules.Core.Api.BrokerId,
                ExternalPerformerIds = new[]{TinySooid.Get(PerformerId)}.Concat(data.sourcePerformerIds.Select(x => new Sooid(x))).Distinct().ToList()
            };
        }

        /// <summary>
        /// Sets the available sources from the library's logged-in media sources. It returns early
        /// when the set equals the previous snapshot, regardless of order. On the first call the
        /// snapshot is null, the ?. yields null, ?? turns it into false, and the refresh proceeds.
        /// </summary>
        void _RefreshStreamingData()
        {
            var sources = _metacx.Library.GetLoggedInMediaSources();

            if (_last_services_loggedin?.SetEquals(sources) ?? false)
            {
                return;
            }

            // Precedes the snapshot and list assignments, as every mutation in this class does.
            WriteBarrier();
            _last_services_loggedin = sources;

            var list = new List<MediaSource>();

            // Any logged-in source makes the list hold exactly one entry, the one streaming source
            // this class serves. With none logged in the list is empty. For example, {A, B} gives
            // one entry and {} gives an empty list.
            if (_last_services_loggedin.Count > 0)
            {
                list.Add(MediaSource.Tidal);
            }

            _availablesources = list.ToDataList();
            // AvailableSourcesChanged fires before Changed, and both fire only when the snapshot
            // differs.
            FireEvent(AvailableSourcesChangedEvent, y => y(this));
            FireEvent(ChangedEvent, y => y(this));
        }

        /// <summary>
        /// Only writes diagnostics: the encoded performer id, then the encoded source ids joined by
        /// commas.
        /// </summary>
        public void ActivateFull()
        {
            Debug.WriteInfo("[metadata/performerdetails] Created performer details screen for {0}", new Sooid(_metadataperformerlite.MD2Performer.performerId).Encode());
            Debug.WriteInfo("[metadata/performerdetails] {0}", string.Join(",", _metadataperformerlite.MD2Performer.sourcePerformerIds.Select(x => new Sooid(x).Encode())));
        }

        /// <summary>
        /// Raises Changed on this details object whenever the wrapped lite changes, so subscribers
        /// here see the lite's updates.
        /// </summary>
        void ev_lite_changed(PerformerLite performerlite)
        {
            WriteBarrier();
            OnChanged();
        }

        public PersistentPerformerId PersistentPerformerId => _persistent_id;

        /// <summary>
        /// Returns a lazy sequence that the constructor turns into lists straight away. If the lite
        /// or its MD2Performer is null, the result is empty.
        /// </summary>
        IEnumerable<PerformerLite> _GetRelationships(string reltype)
        {
            if (_metadataperformerlite == null || _metadataperformerlite.MD2Performer == null)
            {
                return Array.Empty<PerformerLite>();
            }

            return _rels
                .Where(x => x.type == reltype)
                .Select(x => _metacx.GetPerformerLite(new Sooid(x.performerId)))
                .Where(x => x != null);
        }

        /// <summary>
        /// The order matters. Availability is read for the broker id at this object's own context
        /// location, the streaming refresh runs next, the deletion check follows, and
        /// NotifyEndUpdates comes last, after any events those steps raise.
        /// </summary>
        internal void OnThreadExit(Context metacx)
        {
            var isavailable = metacx.State.GetIsMediaAvailable(metacx.State.BrokerId, _metacx.LocationId);

            _RefreshStreamingData();

            // Changed fires only when availability actually flips.
            if (_isavailable != isavailable)
            {
                WriteBarrier();
                _isavailable = isavailable;
                OnChanged();
            }

            // Once _deleted is set this loop never runs again, so Deleted fires at most once per
            // object.
            if (!_deleted)
            {
                foreach (var sourceid in _sourceperformerids)
                {
                    var performer = metacx.Library.GetPerformerById(sourceid, true, false);
                    // The first source id whose library performer has references ends the search.
                    // That performer is passed to Deleted subscribers as the other party.
                    if (performer != null && performer.HasReferences)
                    {
                        _deleted = true;
                        OnDeleted(performer);
                        break;
                    }
                }
            }

            _querymanager.NotifyEndUpdates();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares the DataList instances, the
        /// query manager, the lite and the relationship records with the original.
        /// </summary>
        protected override MetadataPerformerDetails Copy()
        {
            return (MetadataPerformerDetails) MemberwiseClone();
        }

        #region CommonPerformer properties

        /// <summary>
        /// Most properties forward to the wrapped lite inside Read. The rest return this object's
        /// own derived fields or fixed values.
        /// </summary>
        public long PerformerId            { get { return Read(self => self._metadataperformerlite.PerformerId); } }
        public long? ZalsabexPerformerId       { get { return Read(self => self._metadataperformerlite.ZalsabexPerformerId); } }
        public Zalsabex.Broker.Api.Broker Broker               { get { return Modules.Core.Api; } }
        public MediaSource Source          { get { return MediaSource.MetadataService; } }
        public string Name                 { get { return Read(self => self._metadataperformerlite.Name); } }
        public string LastFirstName        { get { return Read(self => self._metadataperformerlite.LastFirstName); } }
        public string LastFirstSortKey    { get { return Read(self => self._metadataperformerlite.LastFirstSortKey); } }
        public string FilterKey             { get { return Read(self => self._metadataperformerlite.FilterKey); } }
        public string SortKey              { get { return Read(self => self._metadataperformerlite.SortKey); } }
        public LocalizedTextLookup LocalizedName { get { return Read(self => self._metadataperformerlite.LocalizedName); } }
        public string Description { get { return Read(self => self._metadataperformerlite.Description); } }
        /// <summary>
        /// Always 0. The including-hidden variant returns this same value.
        /// </summary>
        public int? MainPerformerAlbumCount { get { return 0; } }
        public int? MainPerformerAlbumCountIncludingHidden { get { return MainPerformerAlbumCount; } }
        public int?  WorkCount             { get { return Read(self => self._metadataperformerlite.WorkCount); } }
        public int?  InterestingWorkCount  { get { return Read(self => self._metadataperformerlite.InterestingWorkCount); } }
        public DataList<MediaSource> AvailableSources { get { return Read(self => self._availablesources); } }
        public bool  IsIdentified          { get { return true; } }
        public bool  IsComposerInteresting { get { return Read(self => self._metadataperformerlite.IsComposerInteresting); } }
        public bool  IsAvailable           { get { return Read(self => self._isavailable); } }
        public bool  IsPerformerInteresting { get { return true; } }
        public bool  IsProductionInteresting { get { return true; } }
        public Image Avatar                { get { return Read(self => self._metadataperformerlite.Avatar); } }
        public int? AvatarCount            { get { return Read(self => self._metadataperformerlite.AvatarCount); } }
        public Image Photo                 { get { return Read(self => self._metadataperformerlite.Photo); } }
        public int? PhotoCount             { get { return Read(self => self._metadataperformerlite.PhotoCount); } }
        public bool  HasLegacyImage        { get { return Read(self => self._metadataperformerlite.HasLegacyImage); } }
        public ProfileData<bool> IsFavorite { get { return Read(self => self._metadataperformerlite.IsFavorite); } }
        public ProfileData<bool> IsBanned  { get { return Read(self => self._metadataperformerlite.IsBanned); } }
        public ProfileData<bool> IsListenLater { get { return Read(self => self._metadataperformerlite.IsListenLater); } }
        public ProfileData<bool> IsDiscoveryStripHidden { get { return Read(self => self._metadataperformerlite.IsDiscoveryStripHidden); } }
        /// <summary>
        /// Fixed empty values: this object tracks no play info, favourite count or tags.
        /// </summary>
        public ProfileData<PlayInfo> PlayInfo { get { return EmptyPlayInfoProfileData.Instance; } }
        public ProfileData<int> FavoriteCount { get { return EmptyProfileData<int>.Instance; } }
        public DataList<string> Tags       { get { return EmptyDataList<string>.Instance; } }
        public PerformerType Type          { get { return Read(self => self._performertype); } }

        #endregion

        #region Performer properties

        public Biography Biography => null;
        public Biography ClassicalBiography => null;
        public string BirthPlace           { get { return Read(self => self._metadataperformerlite.BirthPlace); } }
        public string DeathPlace           { get { return Read(self => self._metadataperformerlite.DeathPlace); } }
        public NullDate BirthDate          { get { return Read(self => self._metadataperformerlite.BirthDate); } }
        public NullDate DeathDate          { get { return Read(self => self._metadataperformerlite.DeathDate); } }
        /// <summary>
        /// Read straight from the raw MD2Performer instead of from a lite property.
        /// </summary>
        public string Country              { get { return Read(self => self._metadataperformerlite.MD2Performer.country); } }
        /// <summary>
        /// Converted to a YearRange on every read, not cached.
        /// </summary>
        public YearRange YearsActive       { get { return Read(self => self._yearsactive.ToYearRange()); } }
        public DataList<long> SourcePerformerIds { get { return Read(self => self._sourceperformerids); } }
        public Sooid? ExternalPerformerId  { get { return Read(self => self._externalperformerid); } }
        public bool IsExportSupported      { get { return false; } }
        public bool IsComposerExportSupported { get { return false; } }
        public DataList<string> Periods    { get { return Read(self => self._periods); } }
        /// <summary>
        /// Builds a new DataList from the raw genres on every read. MetadataGenres returns the same
        /// values.
        /// </summary>
        public DataList<string> Genres     { get { return Read(self => self._metadataperformerlite.MD2Performer.genres.ToDataList()); } }
        public DataList<string> LocalGenres { get { return EmptyDataList<string>.Instance; } }
        public DataList<string> MetadataGenres { get { return Genres; } }
        public DataList<string> EditGenres { get { return EmptyDataList<string>.Instance; } }
        public DataList<RelatedUrl> RelatedUrls { get { return Read(self => self._relatedurls); } }
        /// <summary>
        /// Compares against fixed library ids, so both checks depend only on PerformerId.
        /// </summary>
        public bool IsVariousArtists       { get { return PerformerId == LibraryUtils.VariousArtistsId; } }
        public bool IsUnknownComposer      { get { return PerformerId == LibraryUtils.UnknownComposerId; } }
        public bool IsNameOnly             { get { return Read(self => self._metadataperformerlite.IsNameOnly); } }
        public bool IsClassicalComposer    { get { return Read(self => self._metadataperformerlite.IsClassicalComposer); } }
        public DataList<string> CatalogNumberingSystemNames { get { return Read(self => self._numberingsystems); } }
        public DataList<TagLite> PerformerTags { get { return EmptyDataList<TagLite>.Instance; } }
        public DataList<TagLite> ComposerTags { get { return EmptyDataList<TagLite>.Instance; } }
        public bool IsLoading => false;
        public double? PerformerPopularity { get { return Read(self => self._metadataperformerlite.PerformerPopularity); } }
        public double? ComposerPopularity { get { return Read(self => self._metadataperformerlite.ComposerPopularity); } }
        public double? Classicalness { get { return Read(self => self._metadataperformerlite.Classicalness); } }
        public double? Composerness { get { return Read(self => self._metadataperformerlite.Composerness); } }
        public double? Conductorness { get { return Read(self => self._metadataperformerlite.Conductorness); } }
        public double? Ensembleness { get { return Read(self => self._metadataperformerlite.Ensembleness); } }
        public double? Producerness { get { return Read(self => self._metadataperformerlite.Producerness); } }
        public double? AlbumArtistness { get { return Read(self => self._metadataperformerlite.AlbumArtistness); } }
        public double? Performerness { get { return Read(self => self._metadataperformerlite.Performerness); } }

        #endregion

        #region PerformerLite properties

        /// <summary>
        /// Always true, because the constructor builds every relationship list.
        /// </summary>
        public bool            RelationshipsReady  => true;
        public DataList<PerformerLite> MemberOf      { get { return Read(self => self._memberof); } }
        public DataList<PerformerLite> Members       { get { return Read(self => self._members); } }
        public DataList<PerformerLite> Conducted     { get { return Read(self => self._conducted); } }
        public DataList<PerformerLite> Conductors    { get { return Read(self => self._conductors); } }
        public DataList<PerformerLite> Founded       { get { return Read(self => self._founded); } }
        public DataList<PerformerLite> Founders      { get { return Read(self => self._founders); } }
        public DataList<PerformerLite> AlsoPerformedAs { get { return Read(self => self._alsoperformedas); } }
        public DataList<PerformerLite> SimilarTo     { get { return Read(self => self._similarto); } }
        public DataList<PerformerLite> ComposerSimilarTo { get { return Read(self => self._composersimilarto); } }
        public DataList<PerformerLite> Influenced    { get { return Read(self => self._influenced); } }
        public DataList<PerformerLite> Followed      { get { return Read(self => self._followed); } }
        public DataList<PerformerLite> CollaboratorWith { get { return Read(self => self._collaboratorwith); } }
        public DataList<PerformerLite> IsAssociatedWith { get { return Read(self => self._isassociatedwith); } }
        public DataList<PerformerLite> StudiedWith   { get { return Read(self => self._studiedwith); } }
        public DataList<PerformerLite> RelativeOf    { get { return Read(self => self._relativeof); } }
        public DataList<PerformerLite> SiblingOf     { get { return Read(self => self._siblingof); } }
        public DataList<PerformerLite> ChildOf       { get { return Read(self => self._childof); } }
        public DataList<PerformerLite> ParentOf      { get { return Read(self => self._parentof); } }
        public DataList<PerformerLite> GrandparentOf { get { return Read(self => self._grandparentof); } }
        public DataList<PerformerLite> GrandchildOf  { get { return Read(self => self._grandchildof); } }
        public DataList<PerformerLite> MarriedTo     { get { return Read(self => self._marriedto); } }

        #endregion

        #region PerformerLite methods

        /// <summary>
        /// Forwarded to the lite for the given profile.
        /// </summary>
        public bool GetIsListenLater(Guid profileid)
        {
            return Read(self => self._metadataperformerlite.GetIsListenLater(profileid));
        }

        /// <summary>
        /// Only the streaming source is served, by a query over PerformerId and the source ids. Any
        /// other source gets NotSupported, delivered synchronously on the caller's thread.
        /// </summary>
        public void GetAlbums(Sooid profileid, MediaSource source, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<AlbumLite>> cb_result)
        {
            if (source == MediaSource.Tidal)
            {
                _metacx.Module.PerformerAlbumQuery(_metacx.State.Metadata.StreamingContext, PerformerId, _sourceperformerids, profileid, mode, criteria, cb_result);
            }
            else
            {
                cb_result(Status.NotSupported);
            }
        }

        /// <summary>
        /// Runs on this object's thread and combines the per-source queries into one versioned
        /// query. left starts at sources.Count + 1 so that the trailing done() after the loop holds
        /// the result back until every source has been requested, even if callbacks complete
        /// synchronously. For example, two sources give left = 3; two successes bring it to 1, and
        /// the trailing call brings it to 0.
        /// </summary>
        public void GetAlbums(Sooid profileid, IList<MediaSource> sources, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<Core.AlbumLiteVersions>> cb_result)
        {
            Post(clientcx => {
                var left = sources.Count+1;
                var queries = new List<Query<AlbumLite>>();

                Action done = () => {
                    if (--left == 0)
                    {
                        // The combined query is built only once every source has succeeded or
                        // returned NotFound. A source that fails with any other status posts that
                        // error and never calls done, so no combined result is built.
                        var versions = new AlbumLiteVersionsQuery(profileid, queries, criteria, _metacx.Library);
                        var query = new Query<Eldelin.Broker.AlbumLiteVersions, Core.AlbumLiteVersions, MediaThread>(versions,
                                                                                                       clientcx.OwnerToken);
                        _querymanager.Manage(query);
                        foreach (var q in queries)
                        {
                            // Any change in a per-source query rebuilds the combined query.
                            q.Changed += _=>query.Rebuild();
                        }
                        // The result is delivered on the client's context, not on this object's
                        // thread.
                        clientcx.Post(()=>cb_result(new Result<Query<Core.AlbumLiteVersions>>(query)));
                    }
                };

                foreach (var source in sources)
                {
                    GetAlbums(profileid, source, mode, criteria, result => {
                        if (result.IsSuccess)
                        {
                            queries.Add(result.Value);
                            done();
                        } else if (result.Status == Status.NotFound){
                            done();
                        } else {
                            clientcx.Post(()=>cb_result(new Result<Query<Core.AlbumLiteVersions>>((Result)result)));
                        }
                    });
                }

                done();
            });
        }

        /// <summary>
        /// The caller receives the result first. On success, _FakeWorkData is then queued on this
        /// object's thread to update derived fields from the returned works.
        /// </summary>
        public virtual void GetWorks(Sooid profileid, MediaSource source, GetWorksMode mode, PerformerWorkQueryCriteria criteria, ResultCallback<Query<WorkLite>> cb_result)
        {
            if (source == MediaSource.Tidal)
            {
                _metacx.Module.PerformerWorkQuery(_metacx.Module.StreamingContext,
                                                          PerformerId,
                                                          _sourceperformerids,
                                                          profileid,
                                                          mode,
                                                          criteria,
                                                          result => {
                    cb_result(result);
                    if (result.IsSuccess)
                    {
                        Post(()=>{
                            _FakeWorkData(result.Value);
                        });
                    }
                });
            }
            else
            {
                cb_result(Status.NotSupported);
            }
        }

        /// <summary>
        /// Sets periods to the distinct non-null work periods, and numbering systems to the
        /// distinct catalog system names other than "WoO". For example, periods [X, null, X] give
        /// [X], and systems [A, A, WoO] give [A].
        /// </summary>
        void _FakeWorkData(Query<WorkLite> works)
        {
            WriteBarrier();
            _periods = works.Select(x => x.Period).Where(x => x != null).Distinct().ToDataList();
            _numberingsystems.Replace(works.SelectMany(x => x.CatalogNumbers).Select(x => x.SystemName).Distinct().Where(x => x != "WoO"));

            // A single Changed event covers both updates.
            OnChanged();
        }

        #endregion

        #region Nontrivial events

        /// <summary>
        /// All internal change notifications go through this method.
        /// </summary>
        private void OnChanged()
        {
            FireEvent(ChangedEvent, y => y(this));
        }

        public event Action<PerformerLite> Changed {
            add    { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// other defaults to null when no replacing performer is known. OnThreadExit passes the
        /// library performer it found.
        /// </summary>
        private void OnDeleted(PerformerBase other = null)
        {
            FireEvent(DeletedEvent, y => y(this, other));
        }

        public event Action<Performer, PerformerBase> Deleted {
            add    { AddHandler(DeletedEvent, value); }
            remove { RemoveHandler(DeletedEvent, value); }
        }

        public event Action<Performer> AvailableSourcesChanged {
            add    { AddHandler(AvailableSourcesChangedEvent, value); }
            remove { RemoveHandler(AvailableSourcesChangedEvent, value); }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Queued on this object's thread. It undoes the constructor's subscription to the lite and
        /// then tells the context this object is gone.
        /// </summary>
        public void Destroy()
        {
            Post(()=>{
                _performerlite.Changed -= ev_lite_changed;
                _metacx.NotifyDestroyed(this);
            });
        }

        #endregion
    }
}
