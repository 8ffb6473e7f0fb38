/*
 * Keeps a per-source cache of lightweight album, track, performer, work and performance objects,
 * plus fuller album, performer and work details objects, all built from metadata service replies
 * and reused by Sooid. Contexts form a tree. A constructor given a parent adds the new context to
 * that parent's children. Most performer and work calls climb to the root, while album and track
 * creation in a context without a collection descends to the child named by the item's collection.
 * Cache misses fall back to Module.Database, whose TryConvert calls back into the GetOrCreate
 * methods. Objects built during a pass are held in _newobjects so OnThreadExit knows to refresh
 * cached objects before ending query updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Api;
using Base;
using MetadataService2 = Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.Broker.Metadata
{
    // Context holds all the session state for a particular source.  Right now it just holds a bunch of maps.
    public class Context
    {
        /// <summary>
        /// Each overload drops one details object from its list so OnThreadExit stops visiting it;
        /// the lite caches are not touched.
        /// </summary>
        public void NotifyDestroyed(MetadataAlbumDetails d) { _albums.Remove(d); }
        public void NotifyDestroyed(MetadataWorkDetails d) { _works.Remove(d); }
        public void NotifyDestroyed(MetadataPerformerDetails d) { _performers.Remove(d); }

        /// <summary>
        /// Lite caches keyed by Sooid. A GetOrCreate call on an existing key reloads that same
        /// object in place rather than replacing it, so earlier holders of the reference see the
        /// new data.
        /// </summary>
        readonly WeakValueDictionary<Sooid, AlbumLite> _albumlites = new WeakValueDictionary<Sooid, AlbumLite>();
        readonly WeakValueDictionary<Sooid, TrackLite> _tracklites = new WeakValueDictionary<Sooid, TrackLite>();
        readonly WeakValueDictionary<Sooid, PerformerLite> _performerlites = new WeakValueDictionary<Sooid, PerformerLite>();
        readonly WeakValueDictionary<Sooid, WorkLite> _worklites = new WeakValueDictionary<Sooid, WorkLite>();
        readonly WeakValueDictionary<Sooid, PerformanceLite> _performancelites = new WeakValueDictionary<Sooid, PerformanceLite>();
        /// <summary>
        /// Details objects recorded by CreateAlbum, CreatePerformer and CreateWork; OnThreadExit
        /// walks these lists.
        /// </summary>
        readonly WeakList<MetadataAlbumDetails> _albums = new WeakList<MetadataAlbumDetails>();
        readonly WeakList<MetadataPerformerDetails> _performers = new WeakList<MetadataPerformerDetails>();
        readonly WeakList<MetadataWorkDetails> _works = new WeakList<MetadataWorkDetails>();
        /// <summary>
        /// Child contexts, each added by its own constructor; walked by the Aggregate methods and
        /// searched by FindChildByCollection.
        /// </summary>
        List<Context> _children = new List<Context>();
        /// <summary>
        /// Every lite or details object created since the last OnThreadExit. A non-empty list
        /// forces the refresh pass there even when the library was not mutated.
        /// </summary>
        readonly List<object> _newobjects = new List<object>();
        /// <summary>
        /// Set only by the constructor. When non-null, performer calls and most work calls are
        /// forwarded to it, so those objects end up cached in the root context.
        /// </summary>
        Context _parent;

        /// <summary>
        /// Empties only this context's own caches and pending list; children, the parent link and
        /// the identity properties stay, and children's caches are left as they are.
        /// </summary>
        public void Clear()
        {
            _newobjects.Clear();
            _albumlites.Clear();
            _tracklites.Clear();
            _performerlites.Clear();
            _worklites.Clear();
            _performancelites.Clear();
            _albums.Clear();
            _performers.Clear();
            _works.Clear();
        }

        /// <summary>
        /// Identity of the context, fixed at construction except Collection, which SetCollection
        /// can change.
        /// </summary>
        public Guid LocationId { get; private set; }

        public MediaSource Source { get; private set; }

        public MediaSource ContentSource { get; private set; }

        public string Collection { get; private set; }

        public string KeyName { get; private set; }

        /// <summary>
        /// Each read builds a fresh list in pre-order: this context's collection if set, then each
        /// child's. E.g. a root with no collection and children A("a") and B(null), where B holds
        /// C("c"), yields a, c.
        /// </summary>
        public IList<string> Collections {
            get {
                var a = new List<string>();
                AggregateCollections(a);
                return a;
            }
        }

        void AggregateCollections(IList<string> collections)
        {
            if (Collection != null)
            {
                collections.Add(Collection);
            }
            foreach (var c in _children)
            {
                c.AggregateCollections(collections);
            }
        }

        /// <summary>
        /// Optional Sooid type tags given at construction; the aggregate properties below count
        /// them only for contexts that also have a collection.
        /// </summary>
        public byte? AlbumSooidType { get; private set; }

        public byte? TrackSooidType { get; private set; }

        public IList<byte> AlbumSooidTypes {
            get {
                var a = new List<byte>();
                AggregateAlbumSooidTypes(a);
                return a;
            }
        }

        /// <summary>
        /// Same pre-order walk as AggregateCollections, but a context adds its type only when both
        /// the type and Collection are set. A warning is logged for every context visited, whatever
        /// the outcome.
        /// </summary>
        void AggregateAlbumSooidTypes(IList<byte> types)
        {
            Base.Log.WriteWarning("[metadata_context.cs][{1}] AggregateAlbumSooidTypes, self.AlbumSooidType: {0}", AlbumSooidType == null ? -1 : AlbumSooidType.Value, KeyName);
            if (AlbumSooidType != null && Collection != null)
            {
                types.Add(AlbumSooidType.Value);
            }
            foreach (var c in _children)
            {
                c.AggregateAlbumSooidTypes(types);
            }
        }

        public IList<byte> TrackSooidTypes {
            get {
                var a = new List<byte>();
                AggregateTrackSooidTypes(a);
                return a;
            }
        }

        /// <summary>
        /// Mirrors AggregateAlbumSooidTypes for track types, without logging; equal types from
        /// several contexts are all kept.
        /// </summary>
        void AggregateTrackSooidTypes(IList<byte> types)
        {
            if (TrackSooidType != null && Collection != null)
            {
                types.Add(TrackSooidType.Value);
            }
            foreach (var c in _children)
            {
                c.AggregateTrackSooidTypes(types);
            }
        }

        public Module Module { get; private set; }
        public Music.Library Library { get; private set; }
        /// <summary>
        /// Reads the module's field directly, so it depends on Module, which the constructor always
        /// sets.
        /// </summary>
        public State State { get { return Module._state; } }

        /// <summary>
        /// Registration with the parent is the last step, so the new child is visible to the
        /// parent's aggregates and to FindChildByCollection as soon as construction finishes.
        /// </summary>
        public Context(Module module, string keyname, Music.Library library, string collection, MediaSource source, MediaSource contentsource, Guid locationid, byte? albumsooidtype = null, byte? tracksooidtype = null, Context parent = null)
        {
            Module = module;
            Collection = collection;
            KeyName = keyname;
            Source = source;
            ContentSource = contentsource;
            LocationId = locationid;
            Library = library;
            QueryManager = new QueryManager(false, false);
            AlbumSooidType = albumsooidtype;
            TrackSooidType = tracksooidtype;

            _parent = parent;
            if (_parent != null) {
                _parent._children.Add(this);
            }
        }

        /// <summary>
        /// Changing the collection later alters routing in the GetOrCreate methods, which child
        /// FindChildByCollection finds, and whether this context's Sooid types are aggregated. Each
        /// change is logged as a warning.
        /// </summary>
        internal void SetCollection(string collection)
        {
            Base.Log.WriteWarning("[metadata_context.cs][{1}] SetCollection 1, collection: {0}", collection ?? "<<null>>", KeyName);
            Collection = collection;
        }

        /// <summary>
        /// The refresh pass runs only if the library was mutated or objects were created since the
        /// last call. It clears the pending list first, then tells every cached album and track
        /// lite and every album, performer and work details object to update. Performer, work and
        /// performance lites are not visited.
        /// </summary>
        internal void OnThreadExit(bool did_mutate_library)
        {
            if (did_mutate_library || _newobjects.Count > 0) {
                _newobjects.Clear();

                // The casts rely on the cache holding Metadata subclasses, which is what the
                // GetOrCreate methods here store.
                foreach (AlbumLite album in _albumlites.Values)
                {
                    ((MetadataAlbumLite)album).OnThreadExit(this);
                }
                foreach (TrackLite track in _tracklites.Values)
                {
                    ((MetadataTrackLite)track).OnThreadExit(this);
                }
                foreach (MetadataAlbumDetails album in _albums)
                {
                    album.OnThreadExit(this);
                }
                foreach (MetadataPerformerDetails performer in _performers)
                {
                    performer.OnThreadExit(this);
                }
                foreach (MetadataWorkDetails work in _works)
                {
                    work.OnThreadExit(this);
                }
            }

            // Runs whether or not the refresh pass ran, so the query manager hears that updates
            // ended on every call.
            QueryManager.NotifyEndUpdates();
        }

        /// <summary>
        /// Only tracks with a non-empty _lastplay reload their profile changes; the rest are
        /// skipped.
        /// </summary>
        internal void ReloadTrackProfileChanges()
        {
            foreach (MetadataTrackLite tlite in _tracklites.Values) {
                if (tlite._lastplay.Length > 0) {
                    tlite.LoadProfileChanges();
                }
            }
        }


        /// <summary>
        /// Returns null for a null blob. Otherwise it copies the author and passes the text through
        /// LibraryUtils.TransformLinks with selfid and a resolver that returns null for every link.
        /// </summary>
        Review _GetReview(long selfid, MetadataService2.TextBlob review)
        {
            if (review != null)
            {
                return new Review
                {
                    Text = LibraryUtils.TransformLinks(review.text, selfid, dummy => null),
                    Author = review.author
                };
            }
            return null;
        }

        /// <summary>
        /// Includes Source, ContentSource, Collection and LocationId, but not KeyName.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Metadata.Context[Source={0}, ContentSource={1}, Collection={2}, LocationId={3}]", Source, ContentSource, Collection, LocationId);
        }

        public QueryManager QueryManager { get; private set; }

        /// <summary>
        /// Null deps are ignored. Entries are inflated kind by kind in a fixed order, performers
        /// first and tracks last, all with the same timestamp. An entry with several non-null kinds
        /// is inflated once for each kind.
        /// </summary>
        internal void InflateDependencies(IDictionary<string, MetadataService2.Dependency> deps, DateTime? timestamp = null)
        {
            if (deps == null) return;

            GetOrCreatePerformerLites(from x in deps.Values where x.performer != null select x.performer, timestamp);
            GetOrCreateAlbumLites(from x in deps.Values where x.album != null select x.album, timestamp);
            GetOrCreateWorkLites(from x in deps.Values where x.work != null select x.work, timestamp);
            GetOrCreatePerformanceLites(from x in deps.Values where x.performance != null select x.performance, timestamp);
            GetOrCreateTrackLites(from x in deps.Values where x.track != null select x.track, timestamp);
        }

        #region Album Methods

        /// <summary>
        /// The container's deps are inflated without the timestamp, then the albums with it; the
        /// result follows the reply's album order.
        /// </summary>
        internal IList<AlbumLite> GetOrCreateAlbumLites(MetadataService2.AlbumsContainer data, DateTime? timestamp = null)
        {
            InflateDependencies(data.deps);
            return GetOrCreateAlbumLites(data.albums, timestamp);
        }

        /// <summary>
        /// A context with no collection hands an album that names a collection to the matching
        /// descendant, so the album is cached there. If no descendant matches, it is cached here.
        /// </summary>
        internal AlbumLite GetOrCreateAlbumLite(MetadataService2.Album album, DateTime? timestamp = null)
        {
            // If we're the root point of a collection context and this album belongs to one of our children, then we're not really a root point.
            if (Collection == null && album.collection != null)
            {
                var child = FindChildByCollection(album.collection);
                if (child != null)
                {
                    return child.GetOrCreateAlbumLite(album, timestamp);
                }
            }

            AlbumLite lite;
            // On a cache hit the existing lite is reloaded in place. If loading throws, the entry
            // is evicted so the next call builds a fresh lite, and the exception propagates. The
            // reply goes to the database only after the reload succeeds.
            if (_albumlites.TryGetValue(new Sooid(album.albumId), out lite))
            {
                try
                {
                    ((MetadataAlbumLite)lite).Load(this, album);
                }
                catch
                {
                    _albumlites.Remove(new Sooid(album.albumId));
                    throw;
                }
                Module.Database.Put(this, album, timestamp);

                return lite;
            }
            // On a miss the reply is stored in the database before the lite is built. The new lite
            // is then recorded as pending and cached.
            Module.Database.Put(this, album, timestamp);

            // Create a MetadataAlbumLite from the reply data.
            var a = new MetadataAlbumLite(this, album);
            _newobjects.Add(a);
            _albumlites[new Sooid(album.albumId)] = a;
            return a;
        }

        /// <summary>
        /// ToList forces every album to be created or reloaded before returning, and an exception
        /// on one album stops the rest.
        /// </summary>
        internal IList<AlbumLite> GetOrCreateAlbumLites(IEnumerable<MetadataService2.Album> data, DateTime? timestamp = null)
        {
            return data.Select(x => GetOrCreateAlbumLite(x, timestamp)).ToList();
        }

        /// <summary>
        /// Looks in this context's cache, then asks the database. TryConvert gets a callback that
        /// builds the lite through GetOrCreateAlbumLite on whatever context it passes. Throws
        /// KeyNotFoundException when neither source yields a lite.
        /// </summary>
        internal AlbumLite GetAlbumLite(Sooid albumid)
        {
            AlbumLite alite;
            if (_albumlites.TryGetValue(albumid, out alite))
            {
                return alite;
            }
            Context ctx;
            MetadataService2.Album album;
            DateTime timestamp;
            if (Module.Database.TryGetValue(albumid, out ctx, out album, out timestamp)) {
                var q = Module.Database.TryConvert(albumid, this, album, timestamp, (cx, a, ts) => cx.GetOrCreateAlbumLite(a, ts));
                if (q != null) return q;
            }
            throw new KeyNotFoundException("album not found: " + albumid);
        }

        /// <summary>
        /// Uses the same routing as GetOrCreateAlbumLite. Deps of the album, tracks and credits are
        /// inflated here, but relationship deps go into Module.GenericContext, which is also the
        /// scope handed to NotifyContainment. The details object is recorded both as pending and in
        /// _albums, so OnThreadExit refreshes it.
        /// </summary>
        internal MetadataAlbumDetails CreateAlbum(MetadataService2.AlbumContainer albumdata, MetadataService2.TracksContainer tracksdata, MetadataService2.AlbumCreditsContainer creditsdata, MetadataService2.AlbumRelationshipsContainer relsdata = null)
        {
            // If we're the root point of a collection context and this album belongs to one of our children, then we're not really a root point.
            if (Collection == null && albumdata.album.collection != null)
            {
                var child = FindChildByCollection(albumdata.album.collection);
                if (child != null)
                {
                    return child.CreateAlbum(albumdata, tracksdata, creditsdata, relsdata);
                }
            }

            InflateDependencies(albumdata.deps);
            InflateDependencies(tracksdata.deps);
            InflateDependencies(creditsdata.deps);

            var scope = Module.GenericContext;
            if (relsdata != null)
            {
                scope.InflateDependencies(relsdata.deps);
            }

            var alite = (MetadataAlbumLite)GetOrCreateAlbumLite(albumdata.album);
            if (relsdata != null) alite.NotifyContainment(scope, relsdata.relationships);

            var a = new MetadataAlbumDetails(this, alite, tracksdata.tracks, creditsdata.credits, creditsdata.trackCredits);
            _newobjects.Add(a);

            _albums.Add(a);
            return a;
        }
        #endregion

        #region Performer Methods

        /// <summary>
        /// Deps are inflated in this context first. The call then climbs to the parent, which
        /// inflates the same deps again in its own context, and only the root builds the
        /// performers. No timestamp is passed on this path.
        /// </summary>
        internal IList<PerformerLite> GetOrCreatePerformerLites(MetadataService2.PerformersContainer data)
        {
            InflateDependencies(data.deps);

            if (_parent != null) return _parent.GetOrCreatePerformerLites(data);

            return GetOrCreatePerformerLites(data.performers);
        }

        /// <summary>
        /// Performers are cached only in the root. Unlike albums, a cached performer that reloads
        /// successfully is not written to the database again; only new performers are stored there.
        /// </summary>
        internal PerformerLite GetOrCreatePerformerLite(MetadataService2.Performer performer, DateTime? timestamp = null)
        {
            if (_parent != null) return _parent.GetOrCreatePerformerLite(performer, timestamp);

            PerformerLite plite;
            if (_performerlites.TryGetValue(new Sooid(performer.performerId), out plite))
            {
                try
                {
                    ((MetadataPerformerLite)plite).Load(this, performer);
                }
                catch
                {
                    _performerlites.Remove(new Sooid(performer.performerId));
                    throw;
                }
                return plite;
            }
            Module.Database.Put(this, performer, timestamp);

            var pr = new MetadataPerformerLite(this, performer);
            _newobjects.Add(pr);
            _performerlites[new Sooid(performer.performerId)] = pr;
            return pr;
        }

        internal IList<PerformerLite> GetOrCreatePerformerLites(IEnumerable<MetadataService2.Performer> data, DateTime? timestamp = null)
        {
            if (_parent != null) return _parent.GetOrCreatePerformerLites(data);
            return data.Select(x => GetOrCreatePerformerLite(x, timestamp)).ToList();
        }

        /// <summary>
        /// Built in the root. The performer must already be resolvable through GetPerformerLite, or
        /// KeyNotFoundException propagates. The role goes through Library.Dedupe and the type
        /// through _Convert.
        /// </summary>
        internal Credit GetCredit(MetadataService2.Credit credit)
        {
            if (_parent != null) return _parent.GetCredit(credit);
            return new Credit(GetPerformerLite(new Sooid(credit.performerId)), Library.Dedupe(credit.role), _Convert(credit.type));
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including null, maps to Unknown;
        /// e.g. "composer" gives Unknown.
        /// </summary>
        CreditType _Convert(string type)
        {
            switch (type)
            {
                case "Unknown": return CreditType.Unknown;
                case "Composer": return CreditType.Composer;
                case "Conductor": return CreditType.Conductor;
                case "MainPerformer": return CreditType.MainPerformer;
                case "Performer": return CreditType.Performer;
                case "Ensemble": return CreditType.Ensemble;
                case "Production": return CreditType.Production;
                default: return CreditType.Unknown;
            }
        }

        /// <summary>
        /// In the root the lookup order is the cache, then a synthesized performer for Sooid type
        /// 99, then the database. The error message names this context's collection, or default
        /// when it has none.
        /// </summary>
        internal PerformerLite GetPerformerLite(Sooid performerid)
        {
            if (_parent != null)
            {
                return _parent.GetPerformerLite(performerid);
            }
            PerformerLite plite;
            if (_performerlites.TryGetValue(performerid, out plite))
            {
                return plite;
            }

            // For this type no service data is used. A performer is made from the Sooid itself,
            // with its StringData as the name and its own id as the only source id. It is cached
            // but not added to the database or the pending list.
            if (performerid.Type == 99)
            {
                var ret = new MetadataPerformerLite(this, new MetadataService2.Performer
                {
                    performerId = performerid.ToString(),
                    name = performerid.StringData,
                    sourcePerformerIds = new string[] { performerid.ToString() }
                });
                _performerlites[performerid] = ret;
                return ret;
            }
            Context ctx;
            MetadataService2.Performer performer;
            DateTime timestamp;
            if (Module.Database.TryGetValue(performerid, out ctx, out performer, out timestamp)) {
                var q = Module.Database.TryConvert(performerid, this, performer, timestamp, (cx, p, ts) => cx.GetOrCreatePerformerLite(p, ts));
                if (q != null) return q;
            }
            throw new KeyNotFoundException("performer not found: " + performerid + " in context " + (Collection ?? "default"));
        }

        /// <summary>
        /// Runs in the root only. Relationship deps are inflated before the performer's own deps,
        /// then the lite is fetched or created and wrapped with refs and relationships. The details
        /// object is recorded as pending and in _performers.
        /// </summary>
        internal MetadataPerformerDetails CreatePerformer(MetadataService2.PerformerContainer performerdata, MetadataService2.PerformerRelationshipsContainer rels, MetadataService2.ReferencesContainer refs)
        {
            if (_parent != null) return _parent.CreatePerformer(performerdata, rels, refs);

            InflateDependencies(rels.deps);
            InflateDependencies(performerdata.deps);
            var pdetails = new MetadataPerformerDetails(this, (MetadataPerformerLite)GetOrCreatePerformerLite(performerdata.performer), refs.refs, rels.relationships);
            _newobjects.Add(pdetails);

            _performers.Add(pdetails);
            return pdetails;
        }
        #endregion

        #region Performance methods

        /// <summary>
        /// Performances are not forwarded to the parent, so each context keeps its own. Cache hits
        /// are reloaded in place and evicted if loading throws; only new performances go to the
        /// database.
        /// </summary>
        internal PerformanceLite GetOrCreatePerformanceLite(MetadataService2.Performance performance, DateTime? timestamp = null)
        {
            PerformanceLite plite;
            if (_performancelites.TryGetValue(new Sooid(performance.performanceId), out plite))
            {
                try
                {
                    ((MetadataPerformanceLite)plite).Load(this, performance);
                }
                catch
                {
                    _performancelites.Remove(new Sooid(performance.performanceId));
                    throw;
                }
                return plite;
            }
            Module.Database.Put(this, performance, timestamp);

            var pr = new MetadataPerformanceLite(this, performance);
            _newobjects.Add(pr);
            _performancelites[new Sooid(performance.performanceId)] = pr;
            return pr;
        }

        internal IList<PerformanceLite> GetOrCreatePerformanceLites(IEnumerable<MetadataService2.Performance> data, DateTime? timestamp = null)
        {
            return data.Select(x => GetOrCreatePerformanceLite(x, timestamp)).ToList();
        }

        /// <summary>
        /// Unlike the other getters, this returns null on a miss, including when the database has
        /// the entry but TryConvert yields null.
        /// </summary>
        internal PerformanceLite GetPerformanceLite(Sooid performanceid)
        {
            PerformanceLite plite;
            if (_performancelites.TryGetValue(performanceid, out plite))
            {
                return plite;
            }
            Context ctx;
            MetadataService2.Performance performance;
            DateTime timestamp;
            if (Module.Database.TryGetValue(performanceid, out ctx, out performance, out timestamp)) {
                return Module.Database.TryConvert(performanceid, this, performance, timestamp, (cx, p, ts) => cx.GetOrCreatePerformanceLite(p, ts));
            }
            return null;
        }
        #endregion

        #region work methods

        /// <summary>
        /// Forwards to the parent before inflating, so the deps are inflated once, in the root,
        /// unlike the performer container path.
        /// </summary>
        internal IList<WorkLite> GetOrCreateWorkLites(MetadataService2.WorksContainer data, DateTime? timestamp = null)
        {
            if (_parent != null) return _parent.GetOrCreateWorkLites(data, timestamp);
            InflateDependencies(data.deps);
            return GetOrCreateWorkLites(data.works, timestamp);
        }

        /// <summary>
        /// Does not forward on its own. Callers arriving through GetOrCreateWorkLites or CreateWork
        /// are already at the root, but a direct call on a child caches the work in that child.
        /// </summary>
        internal WorkLite GetOrCreateWorkLite(MetadataService2.Work work, DateTime? timestamp = null)
        {
            WorkLite wlite;
            if (_worklites.TryGetValue(new Sooid(work.workId), out wlite))
            {
                try
                {
                    ((MetadataWorkLite)wlite).Load(this, work);
                }
                catch
                {
                    _worklites.Remove(new Sooid(work.workId));
                    throw;
                }
                return wlite;
            }
            Module.Database.Put(this, work, timestamp);

            var w = new MetadataWorkLite(this, work);
            _newobjects.Add(w);
            _worklites[new Sooid(work.workId)] = w;
            return w;
        }

        internal IList<WorkLite> GetOrCreateWorkLites(IEnumerable<MetadataService2.Work> data, DateTime? timestamp = null)
        {
            if (_parent != null) return _parent.GetOrCreateWorkLites(data, timestamp);
            return data.Select(x => GetOrCreateWorkLite(x, timestamp)).ToList();
        }

        /// <summary>
        /// Runs in the root only: checks the cache, then the database, and otherwise throws
        /// KeyNotFoundException.
        /// </summary>
        internal WorkLite GetWorkLite(Sooid workid)
        {
            if (_parent != null)
            {
                return _parent.GetWorkLite(workid);
            }
            WorkLite wlite;
            if (_worklites.TryGetValue(workid, out wlite))
            {
                return wlite;
            }
            Context ctx;
            MetadataService2.Work work;
            DateTime timestamp;
            if (Module.Database.TryGetValue(workid, out ctx, out work, out timestamp)) {
                var q = Module.Database.TryConvert(workid, this, work, timestamp, (cx, w, ts) => cx.GetOrCreateWorkLite(w, ts));
                if (q != null) return q;
            }
            throw new KeyNotFoundException("work not found: " + workid);
        }

        /// <summary>
        /// Runs in the root only. Only the work container's deps are inflated; parts and sections
        /// are passed to the details object unchanged.
        /// </summary>
        internal MetadataWorkDetails CreateWork(MetadataService2.WorkContainer workdata, MetadataService2.PartsContainer partsdata)
        {
            if (_parent != null) return _parent.CreateWork(workdata, partsdata);
            InflateDependencies(workdata.deps);
            var details = new MetadataWorkDetails(this, (MetadataWorkLite)GetOrCreateWorkLite(workdata.work), partsdata.parts, partsdata.sections);
            _newobjects.Add(details);

            _works.Add(details);
            return details;
        }

        #endregion

        #region Track Methods

        /// <summary>
        /// Deps are inflated without the timestamp, then the tracks with it.
        /// </summary>
        internal IList<TrackLite> GetOrCreateTrackLites(MetadataService2.TracksContainer data, DateTime? timestamp = null)
        {
            InflateDependencies(data.deps);
            return GetOrCreateTrackLites(data.tracks, timestamp);
        }

        /// <summary>
        /// Uses the same collection routing as GetOrCreateAlbumLite.
        /// </summary>
        internal TrackLite GetOrCreateTrackLite(MetadataService2.Track track, DateTime? timestamp = null)
        {
            // If we're the root point of a collection context and this track belongs to one of our children, then we're not really a root point.
            if (Collection == null && track.collection != null)
            {
                var child = FindChildByCollection(track.collection);
                if (child != null)
                {
                    return child.GetOrCreateTrackLite(track, timestamp);
                }
            }

            TrackLite lite;
            // On a hit the database is updated before the reload, the reverse of the album order.
            // The database therefore holds the new reply even if Load throws and the entry is
            // evicted.
            if (_tracklites.TryGetValue(new Sooid(track.trackId), out lite))
            {
                Module.Database.Put(this, track, timestamp);
                try
                {
                    ((MetadataTrackLite)lite).Load(this, track);
                }
                catch
                {
                    _tracklites.Remove(new Sooid(track.trackId));
                    throw;
                }
                return lite;
            }
            Module.Database.Put(this, track, timestamp);

            var t = new MetadataTrackLite(this, track);
            _newobjects.Add(t);
            _tracklites[new Sooid(track.trackId)] = t;
            return t;
        }

        /// <summary>
        /// Checks direct children first, then descends only into children without a collection.
        /// E.g. root → A(null) → B("x"): no direct child has "x", so A is searched and B is
        /// returned. Returns null when nothing matches. Callers pass a non-null collection.
        /// </summary>
        Context FindChildByCollection(string collection)
        {
            var ret = _children.FirstOrDefault(x => x.Collection == collection);
            if (ret != null) return ret;
            foreach (var child in _children.Where(x => x.Collection == null))
            {
                ret = child.FindChildByCollection(collection);
                if (ret != null) return ret;
            }
            return null;
        }

        /// <summary>
        /// ToList forces every track to be built in order, and an exception on one track stops the
        /// rest.
        /// </summary>
        internal IList<TrackLite> GetOrCreateTrackLites(IEnumerable<MetadataService2.Track> data, DateTime? timestamp = null)
        {
            return data.Select(x => GetOrCreateTrackLite(x, timestamp)).ToList();
        }

        /// <summary>
        /// Non-throwing form of GetTrackLite: returns false when neither the cache nor the database
        /// yields a lite.
        /// </summary>
        internal bool TryGetTrackLite(Sooid trackid, out TrackLite ret)
        {
            if (_tracklites.TryGetValue(trackid, out ret)) {
                return true;
            }
            Context ctx;
            MetadataService2.Track track;
            DateTime ts;
            if (Module.Database.TryGetValue(trackid, out ctx, out track, out ts)) {
                ret = Module.Database.TryConvert(trackid, this, track, ts, (cx, t, tsx) => cx.GetOrCreateTrackLite(t, tsx));
                return (ret != null);
            }
            return false;
        }

        /// <summary>
        /// Same lookup as TryGetTrackLite, with no routing or parent forwarding; throws
        /// KeyNotFoundException on a miss.
        /// </summary>
        internal TrackLite GetTrackLite(Sooid trackid)
        {
            TrackLite ret;
            if (_tracklites.TryGetValue(trackid, out ret)) {
                return ret;
            }
            Context ctx;
            MetadataService2.Track track;
            DateTime timestamp;
            if (Module.Database.TryGetValue(trackid, out ctx, out track, out timestamp)) {
                var q = Module.Database.TryConvert(trackid, this, track, timestamp, (cx, t, ts) => cx.GetOrCreateTrackLite(t, ts));
                if (q != null) return q;
            }
            throw new KeyNotFoundException("track not found: " + trackid);
        }
        #endregion

        /// <summary>
        /// Compacts the album, track and performer lite maps and the album details list.
        /// </summary>
        internal void Compact()
        {
            _albumlites.Compact();
            _tracklites.Compact();
            _performerlites.Compact();
            _albums.Compact();
        }
    }
}
