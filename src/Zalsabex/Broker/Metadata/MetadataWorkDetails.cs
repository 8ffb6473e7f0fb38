/*
 * Wraps a metadata-service work record, with its parts and sections, as a full work object. Most
 * properties read straight through the wrapped lite work, while the constructor computes fixed
 * values once: available sources, source and external ids, the persistent id, sorted parts and the
 * work-level-metadata flag. Changes on the lite work are re-fired as this object's Changed event
 * until Destroy posts the unsubscription. OnThreadExit refreshes media availability and fires
 * Deleted once, when a referenced library work matches one of the source work ids.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using System;
using System.Collections.Generic;
using System.Linq;
using MD2 = Zalsabex.ServiceProxies.MetadataService2;
using Debug = Eldelin.Debug;

namespace Zalsabex.Broker.Metadata {
    using Image = Zalsabex.Broker.Api.Image;
    using Instrumentation = Zalsabex.Broker.Api.Instrumentation;
    public class MetadataWorkDetails : SharedObject<MetadataWorkDetails, MediaThread>, Work {
        /// <summary>
        /// Handler subscribed to the lite work's Changed event in the constructor; it calls
        /// WriteBarrier before firing this object's own Changed.
        /// </summary>
        public void ev_lite_changed(WorkLite worklite) {
            WriteBarrier();
            OnChanged();
        }
        private static Event<Action<WorkLite>> ChangedEvent = new Event<Action<WorkLite>>();
        private static Event<Action<Work, WorkBase>> DeletedEvent = new Event<Action<Work, WorkBase>>();
        private static Event<Action<Work>> AvailableSourcesChangedEvent = new Event<Action<Work>>();
        internal MetadataWorkDetails(
            Context metacx,
            MetadataWorkLite work,
            IList<MD2.Part> parts,
            IList<MD2.Section> sections) {
            _metacx = metacx;
            _metadataworklite = work;
            _worklite = work;
            _worklite.Changed += ev_lite_changed;
            var sources = new List<MediaSource>();
            // MetadataService is listed as a source only when the library reports at least one
            // logged-in media source; otherwise the list stays empty.
            if (metacx.Library.GetLoggedInMediaSources().Count != 0)
                sources.Add(MediaSource.MetadataService);
            _availablesources = sources.ToDataList();

            // Each raw source id becomes a Sooid and then a long through TinySooid.Get, keeping
            // the service's order.
            _sourceworkids = _metadataworklite.MD2Work.sourceWorkIds.Select(x=>TinySooid.Get(new Sooid(x))).ToDataList();
            // The record must carry at least one source work id, since First() throws
            // InvalidOperationException on an empty sequence.
            _externalworkid =
                new System.Nullable<Sooid>(new Sooid(_metadataworklite.MD2Work.sourceWorkIds.First()));
            // This stays null when the service gives no zalsabexWorkId.
            _roonworkid =
                _metadataworklite.MD2Work.zalsabexWorkId == null ? null : new Nullable<long>(TinySooid.Get(new Sooid(_metadataworklite.MD2Work.zalsabexWorkId)));
            // ToDictionary throws if two sections share a sectionId; each LibraryPart resolves its
            // sections through this lookup.
            var sectionlookup = sections.ToDictionary(x => x.sectionId, x => new LibrarySection(x));
            // Parts are sorted by ascending SequenceNumber; OrderBy is stable, so parts with equal
            // numbers keep the service's order.
            _parts = parts.Select(x => new LibraryPart(x, sectionlookup)).OrderBy(x=>x.SequenceNumber).ToDataList<Part>();

            // The list starts with the work's own id turned back into a Sooid, followed by each
            // source id; Distinct keeps first occurrences, so a source id equal to the work id
            // appears only once, in front.
            _persistent_id = new PersistentWorkId {
                BrokerId = Broker.BrokerId,
                ExternalWorkIds =
                    new Sooid[] { TinySooid.Get(WorkId) }.Concat(
                        (from id in _metadataworklite.MD2Work.sourceWorkIds select new Sooid(id)))
                        .Distinct().ToList()
            };

            // These two fields are only used to compute the flag below; the public date properties
            // read from the lite work instead.
            _compositionstartdate = _metadataworklite.MD2Work.compositionStartDate.ToNullDateValue();
            _compositionenddate = _metadataworklite.MD2Work.compositionEndDate.ToNullDateValue();
            // For example, a work with no dates and no catalog numbers but one part still counts
            // as having work-level metadata.
            _hasworklevelmetadata = _compositionstartdate.HasValue || _compositionenddate.HasValue ||
                                    CatalogNumbers.Count > 0 || _parts.Count > 0;
        }
        /// <summary>
        /// Only logs the encoded work id and the comma-joined encoded source work ids.
        /// </summary>
        public void ActivateFull() {
            Debug.WriteInfo("[metadata/workdetails] Created work details screen for {0}", new Sooid(_metadataworklite.MD2Work.workId).Encode());
            Debug.WriteInfo("[metadata/workdetails] {0}", string.Join(",",_metadataworklite.MD2Work.sourceWorkIds.Select(x => Sooid.Encode(new Sooid(x)))));
        }

        public PersistentWorkId PersistentWorkId {
            get { return _persistent_id; }
        }

        /// <summary>
        /// Availability is looked up with the broker id from the passed context but the location of
        /// the context captured at construction; Changed fires only when the value flips.
        /// </summary>
        internal void OnThreadExit(Context metacx) {
            var isavailable = metacx.State.GetIsMediaAvailable(metacx.State.BrokerId, _metacx.LocationId);
            if (_isavailable != isavailable) {
                WriteBarrier();
                _isavailable = isavailable;
                OnChanged();
            }

            // Once _deleted is set, later calls skip this loop, so Deleted fires at most once for
            // this instance.
            if (!_deleted) {
                foreach (long id in _sourceworkids) {
                    Zalsabex.Broker.Music.LibraryWork work = metacx.Library.GetWorkById(id, true, false);
                    // A source id is skipped when the library has no such work or that work has no
                    // references; the first match ends the loop.
                    if (work == null || !work.HasReferences)
                        continue;

                    // delete this instance
                    _deleted = true;
                    OnDeleted(work);
                    break;
                }
            }
        }

        public void GetPerformances(
            Sooid profileid,
            MediaSource source,
            GetPerformancesMode mode,
            WorkPerformanceQueryCriteria criteria,
            ResultCallback<Query<Performance>> cb_result) {

            // Every request is answered with NotSupported, posted through the client context,
            // whatever the arguments.
            Post(clientcx => clientcx.Post(() => cb_result(Base.Status.NotSupported)));
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the lists, the lite work and the context
        /// with the original.
        /// </summary>
        protected override MetadataWorkDetails Copy() {
            return (MetadataWorkDetails)MemberwiseClone();
        }

        /// <summary>
        /// Like most properties below, this reads through the wrapped lite work, so it follows that
        /// object's current values.
        /// </summary>
        public long WorkId {
            get { return Read(self => self._metadataworklite.WorkId); }
        }

        public DataList<MediaSource> AvailableSources {
            get {  return _availablesources;  }
        }

        public Broker.Api.Broker Broker {
            get { return Zalsabex.Broker.Modules.Core.Api; }
        }

        public MediaSource Source {
            get { return _metacx.Source; }
        }

        public DataList<PerformerLite> Composers {
            get { return Read(self => self._metadataworklite.Composers); }
        }

        public string Title {
            get { return Read(self => self._metadataworklite.Title); }
        }

        public string FilterKey {
            get { return Read(self => self._metadataworklite.FilterKey); }
        }

        public string SortKey {
            get { return Read(self => self._metadataworklite.SortKey); }
        }

        public string Period {
            get { return Read(self => self._metadataworklite.Period); }
        }

        public NullDate CompositionStartDate {
            get { return Read(self => self._metadataworklite.CompositionStartDate); }
        }

        public NullDate CompositionEndDate {
            get { return Read(self => self._metadataworklite.CompositionEndDate); }
        }

        /// <summary>
        /// Description and Instrumentation are always null for works built from this source.
        /// </summary>
        public Description Description {
            get { return null; }
        }

        public DataList<Image> Images {
            get { return Read(self => self._metadataworklite.Images); }
        }

        public Instrumentation Instrumentation {
            get { return null; }
        }

        public string Form {
            get { return Read(self => self._metadataworklite.Form); }
        }

        public int? PerformanceCount {
            get { return Read(self => self._metadataworklite.PerformanceCount); }
        }

        public int? PerformanceCountIncludingHidden {
            get { return Read(self => self._metadataworklite.PerformanceCountIncludingHidden); }
        }

        public int? LengthSeconds {
            get { return Read(self => self._metadataworklite.LengthSeconds); }
        }

        public bool IsWorkInteresting {
            get { return Read(self => self._metadataworklite.IsWorkInteresting); }
        }

        public ProfileData<bool> IsFavorite {
            get { return Read(self => self._metadataworklite.IsFavorite); }
        }

        public ProfileData<bool> IsBanned {
            get { return Read(self => self._metadataworklite.IsBanned); }
        }

        public ProfileData<bool> IsListenLater {
            get { return Read(self => self._metadataworklite.IsListenLater); }
        }

        public DataList<long> SourceWorkIds {
            get { return Read(self => self._sourceworkids); }
        }

        public Sooid? ExternalWorkId {
            get { return Read(self => self._externalworkid); }
        }

        /// <summary>
        /// Backed by _roonworkid, which is null when the service record has no zalsabexWorkId.
        /// </summary>
        public long? ZalsabexWorkId {
            get { return Read(self => self._roonworkid); }
        }

        /// <summary>
        /// Export is reported as unsupported, and Tags and Performances are always empty lists.
        /// </summary>
        public bool IsExportSupported {
            get { return false; }
        }

        public DataList<TagLite> Tags {
            get { return Read(self => EmptyDataList<TagLite>.Instance); }
        }

        /// <summary>
        /// Computed once in the constructor; later changes to the lite work's catalog numbers do
        /// not update it.
        /// </summary>
        public bool HasWorkLevelMetadata {
            get { return _hasworklevelmetadata; }
        }

        public DataList<Part> Parts {
            get { return _parts; }
        }

        public bool IsLoading { get { return false; } }

        public bool IsHidden { get { return false; } }

        public double? Popularity {
            get { return Read(self => self._metadataworklite.Popularity); }
        }

        public DataList<CatalogNumber> CatalogNumbers {
            get { return Read(self => self._metadataworklite.CatalogNumbers); }
        }

        public DataList<Performance> Performances {
            get { return EmptyDataList<Performance>.Instance; }
        }

        public bool IsAvailable {
            get { return Read(self => self._isavailable); }
        }

        /// <summary>
        /// Handlers are registered against the static ChangedEvent key through the base class's
        /// AddHandler and RemoveHandler.
        /// </summary>
        public event Action<WorkLite> Changed {
            add    { AddHandler(ChangedEvent, value);    }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private void OnChanged() {
            FireEvent(ChangedEvent, h=>h((WorkLite)this));
        }

  
        /// <summary>
        /// The only caller passes the library work that caused the deletion; other defaults to
        /// null.
        /// </summary>
        private void OnDeleted(WorkBase other = null) {
            FireEvent(DeletedEvent, h => h(this, other));
        }

        public event Action<Work, WorkBase> Deleted {
            add { AddHandler(DeletedEvent, value); }
            remove { RemoveHandler(DeletedEvent, value); }
        }


        public event Action<Work> AvailableSourcesChanged {
            add { AddHandler(AvailableSourcesChangedEvent, value); }
            remove { RemoveHandler(AvailableSourcesChangedEvent, value); }
        }

        /// <summary>
        /// Both steps run inside the posted action, so lite-work changes keep re-firing Changed
        /// until it executes.
        /// </summary>
        public void Destroy() {
            Post(() => {
                _worklite.Changed -= ev_lite_changed;
                _metacx.NotifyDestroyed(this);
            });
        }

        private readonly Context _metacx;
        /// <summary>
        /// Both fields hold the same object: this typed one gives access to MD2Work, and _worklite
        /// is used to subscribe and unsubscribe from Changed.
        /// </summary>
        private MetadataWorkLite _metadataworklite;
        private WorkLite _worklite;
        /// <summary>
        /// Starts false and is only updated by OnThreadExit.
        /// </summary>
        private bool _isavailable;
        private DataList<MediaSource> _availablesources;
        private NullDateValue _compositionstartdate;
        private NullDateValue _compositionenddate;
        private DataList<Part> _parts;
        /// <summary>
        /// Set only in OnThreadExit, before OnDeleted, and never cleared.
        /// </summary>
        private bool _deleted;
        private DataList<long> _sourceworkids;
        private Sooid? _externalworkid;
        private long? _roonworkid;
        private PersistentWorkId _persistent_id;
        private bool _hasworklevelmetadata;
    }
}
