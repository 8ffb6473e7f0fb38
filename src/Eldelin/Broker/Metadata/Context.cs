/*
 * Builds and caches the lightweight metadata objects for albums, tracks, performers, works and
 * performances from metadata service responses, and keeps a list of the richer detail objects
 * built on top of them. Contexts form a tree. The constructor registers each context with its
 * parent. Performer calls and most work calls are forwarded up to the root, and album and track
 * data carrying a collection is routed down from a collection-less context to the matching
 * descendant. Each GetOrCreate call either reloads a cached object or writes the data to
 * Module.Database and creates a new one, which is recorded as new. Get lookups fall back to
 * Module.Database. OnThreadExit then notifies cached objects and ends the QueryManager's update
 * batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Broker.Api;
using Credit = Eldelin.Broker.Api.Credit;
using MediaSource = Eldelin.Broker.Api.MediaSource;

namespace Eldelin.Broker.Metadata {
	public class Context {
		/// <summary>
		/// Set once by the constructor. When it is non-null, performer calls and most work calls
		/// are delegated to it, so those caches fill only in the root context.
		/// </summary>
		Context _parent;

		/// <summary>
		/// Removing the detail object here stops OnThreadExit from notifying it afterwards.
		/// </summary>
		public void NotifyDestroyed(MetadataAlbumDetails d) {
			_albums.Remove(d);
		}

		public void NotifyDestroyed(MetadataWorkDetails d) {
			_works.Remove(d);
		}

		public void NotifyDestroyed(MetadataPerformerDetails d) {
			_performers.Remove(d);
		}

		/// <summary>
		/// Empties the pending new-object list, every cache and every detail list. The parent and
		/// child links are left intact, so routing still works after a clear.
		/// </summary>
		public void Clear() {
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

		public Guid LocationId { get; private set; }
		public MediaSource Source { get; private set; }
		public MediaSource ContentSource { get; private set; }
		public string Collection { get; private set; }
		public string KeyName { get; private set; }
		public QueryManager QueryManager { get; private set; }

		/// <summary>
		/// The list is rebuilt on every read by a depth-first walk: this context's collection
		/// first, then each child's subtree in registration order. For example, a collection-less
		/// root with children "a" and "b" yields ["a", "b"].
		/// </summary>
		public IList<string> Collections {
			get {
				var ret = new List<string>();
				AggregateCollections(ret);
				return ret;
			}
		}

		void AggregateCollections(IList<string> collections) {
			if(Collection != null) {
				collections.Add(Collection);
			}
			foreach(var cctx in _children) {
				cctx.AggregateCollections(collections);
			}
		}

		public byte? AlbumSooidType { get; private set; }
		public byte? TrackSooidType { get; private set; }

		public IList<byte> AlbumSooidTypes {
			get {
				var ret = new List<byte>();
				AggregateAlbumSooidTypes(ret);
				return ret;
			}
		}

		/// <summary>
		/// A type is contributed only when the context also has a collection. A collection-less
		/// root therefore adds nothing even if it has a type, but its children are still visited.
		/// Each visit is logged, with -1 standing for no type.
		/// </summary>
		void AggregateAlbumSooidTypes(IList<byte> types) {
			Log.WriteWarning("[metadata_context.cs][{1}] AggregateAlbumSooidTypes, self.AlbumSooidType: {0}"
							 , AlbumSooidType != null ? (int) AlbumSooidType.Value : -1
							 , KeyName);

			if(AlbumSooidType != null && Collection != null) {
				types.Add(AlbumSooidType.Value);
			}

			foreach(var cctx in _children) {
				cctx.AggregateAlbumSooidTypes(types);
			}
		}

		public IList<byte> TrackSooidTypes {
			get {
				var ret = new List<byte>();
				AggregateTrackSooidTypes(ret);
				return ret;
			}
		}

		/// <summary>
		/// Same rule as the album variant: a context must have both a track type and a collection
		/// to contribute, and no logging is done.
		/// </summary>
		void AggregateTrackSooidTypes(IList<byte> types) {
			if (TrackSooidType != null && Collection != null) {
				types.Add(TrackSooidType.Value);
			}

			foreach (var cctx in _children) {
				cctx.AggregateTrackSooidTypes(types);
			}
		}

		public Module Module { get; private set; }

		/// <summary>
		/// Caches checked first by every lookup, keyed by a Sooid built from the service's id
		/// string. A hit reloads the cached object in place instead of creating a second one.
		/// </summary>
		readonly WeakValueDictionary<Sooid, AlbumLite> _albumlites = new WeakValueDictionary<Sooid, AlbumLite>();
		readonly WeakValueDictionary<Sooid, TrackLite> _tracklites = new WeakValueDictionary<Sooid, TrackLite>();
		readonly WeakValueDictionary<Sooid, PerformerLite> _performerlites = new WeakValueDictionary<Sooid, PerformerLite>();
		readonly WeakValueDictionary<Sooid, WorkLite> _worklites = new WeakValueDictionary<Sooid, WorkLite>();
		readonly WeakValueDictionary<Sooid, PerformanceLite> _performancelites = new WeakValueDictionary<Sooid, PerformanceLite>();
		/// <summary>
		/// Detail objects produced by the Create methods. They are notified in OnThreadExit and
		/// removed through NotifyDestroyed.
		/// </summary>
		readonly WeakList<MetadataAlbumDetails> _albums = new WeakList<MetadataAlbumDetails>();
		readonly WeakList<MetadataPerformerDetails> _performers = new WeakList<MetadataPerformerDetails>();
		readonly WeakList<MetadataWorkDetails> _works = new WeakList<MetadataWorkDetails>();

		/// <summary>
		/// Everything created since the last OnThreadExit or Clear. A non-empty list forces
		/// OnThreadExit's notifications even when the library did not change.
		/// </summary>
		readonly List<object> _newobjects = new List<object>();
		/// <summary>
		/// Filled only by child constructors registering themselves; this class never removes
		/// entries.
		/// </summary>
		IList<Context> _children = new List<Context>();

		public Music.Library Library { get; private set; }

		/// <summary>
		/// Reads the module's state, so Module must be set before this is used.
		/// </summary>
		public State State {
			get { return Module._state; }
		}

		internal void SetCollection(string collection) {
			Log.WriteWarning("[metadata_context.cs][{1}] SetCollection 1, collection: {0}", collection ?? "<<null>>", KeyName);

			Collection = collection;
		}

		/// <summary>
		/// Notifications run only if the library changed or this context created objects since the
		/// last call. The order is album lites, track lites, then album, performer and work
		/// details. Each value is cast to its Metadata subtype, so a different type would throw.
		/// NotifyEndUpdates is called in every case.
		/// </summary>
		internal void OnThreadExit(bool did_mutate_library) {
			if(did_mutate_library || _newobjects.Count > 0) {
				_newobjects.Clear();

				foreach(MetadataAlbumLite album in _albumlites.Values) {
					album.OnThreadExit(this);
				}

				foreach (MetadataTrackLite track in _tracklites.Values) {
					track.OnThreadExit(this);
				}

				foreach(MetadataAlbumDetails album in _albums) {
					album.OnThreadExit(this);
				}

				foreach(MetadataPerformerDetails performer in _performers) {
					performer.OnThreadExit(this);
				}

				foreach(MetadataWorkDetails work in _works) {
					work.OnThreadExit(this);
				}
			}

			QueryManager.NotifyEndUpdates();
		}

		/// <summary>
		/// Only track lites with a non-empty _lastplay reload their profile changes. _lastplay must
		/// be non-null because Length is read on it.
		/// </summary>
		internal void ReloadTrackProfileChanges() {
			foreach(MetadataTrackLite lite in _tracklites.Values) {
				if(lite._lastplay.Length != 0) {
					lite.LoadProfileChanges();
				}
			}
		}

		public override string ToString() {
			return string.Format("Metadata.Context[Source={0}, ContentSource={1}, Collection={2}, LocationId={3}]"
			                     , Source, ContentSource, Collection, LocationId);
		}

		/// <summary>
		/// Compacts the album, track and performer lite caches and the album detail list.
		/// </summary>
		internal void Compact() {
			_albumlites.Compact();
			_tracklites.Compact();
			_performerlites.Compact();
			_albums.Compact();
		}

		/// <summary>
		/// Every context gets its own QueryManager. Adding itself to the parent's child list is
		/// what makes this context reachable by FindChildByCollection and by the Aggregate walks.
		/// </summary>
		public Context(Module module, string keyname, Music.Library library, string collection, MediaSource source, MediaSource contentsource, Guid locationid, byte? albumsooidtype, byte? tracksooidtype, Context parent) {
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

			if(_parent != null) {
				_parent._children.Add(this);
			}
		}

		/// <summary>
		/// A null map is a no-op. Dependencies are created in a fixed order: performers, albums,
		/// works, performances, tracks. The receiving methods materialise each sequence with
		/// ToList, so every object is created during this call and not lazily.
		/// </summary>
		internal void InflateDependencies(
			IDictionary<string, Zalsabex.ServiceProxies.MetadataService2.Dependency> deps,
			DateTime? timestamp = null
		) {
			if (deps == null) {
				return;
			}

			GetOrCreatePerformerLites(
				deps.Values
					.Where(x => x.performer != null)
					.Select(x => x.performer),
				timestamp
			);

			GetOrCreateAlbumLites(
				deps.Values
					.Where(x => x.album != null)
					.Select(x => x.album),
				timestamp
			);

			GetOrCreateWorkLites(
				deps.Values
					.Where(x => x.work != null)
					.Select(x => x.work),
				timestamp
			);

			GetOrCreatePerformanceLites(
				deps.Values
					.Where(x => x.performance != null)
					.Select(x => x.performance),
				timestamp
			);

			GetOrCreateTrackLites(
				deps.Values
					.Where(x => x.track != null)
					.Select(x => x.track),
				timestamp
			);
		}

		// albums

		internal IList<AlbumLite> GetOrCreateAlbumLites(Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer data, DateTime? timestamp = null) {
			// Dependencies are inflated without the timestamp, and only the albums themselves
			// receive it.
			InflateDependencies(data.deps);

			return GetOrCreateAlbumLites(data.albums, timestamp);
		}

		/// <summary>
		/// Returns null for a missing blob. Link transformation is given a resolver that always
		/// returns null.
		/// </summary>
		Review _GetReview(long selfid, Zalsabex.ServiceProxies.MetadataService2.TextBlob review) {
			if (review != null) {
				return new Review {
				                  	Text = Music.LibraryUtils.TransformLinks(review.text, selfid, (_) => null), Author = review.author
				                  };
			}
			return null;
		}

		/// <summary>
		/// A context without a collection hands an album that names one to the matching descendant;
		/// if none matches, the album is cached here. On a cache hit the object is reloaded and
		/// then the data is stored. On a miss the data is stored first and the new lite is recorded
		/// as new before being cached.
		/// </summary>
		internal AlbumLite GetOrCreateAlbumLite(Zalsabex.ServiceProxies.MetadataService2.Album album, DateTime? timestamp = null) {
			if(Collection == null && album.collection != null) {
				var cctx = FindChildByCollection(album.collection);
				if(cctx != null) {
					return cctx.GetOrCreateAlbumLite(album, timestamp);
				}
			}

			AlbumLite ret;

			if(_albumlites.TryGetValue(new Sooid(album.albumId), out ret) == true) {
				((MetadataAlbumLite) ret).Load(this, album);

				Module.Database.Put(this, album, timestamp);

				return ret;
			}

			Module.Database.Put(this, album, timestamp);

			var newret = new MetadataAlbumLite(this, album);
			_newobjects.Add(newret);
			_albumlites[new Sooid(album.albumId)] = newret;
			return newret;
		}

		internal IList<AlbumLite> GetOrCreateAlbumLites(IEnumerable<Zalsabex.ServiceProxies.MetadataService2.Album> data, DateTime? timestamp = null) {
			return data.Select(x => GetOrCreateAlbumLite(x, timestamp)).ToList();
		}

		/// <summary>
		/// On a database hit the lite is built through GetOrCreateAlbumLite. That call may route it
		/// to a child context, so it would be cached there and not here. The stored context
		/// returned by the database is ignored.
		/// </summary>
		internal AlbumLite GetAlbumLite(Sooid albumid) {
			AlbumLite ret;

			if(_albumlites.TryGetValue(albumid, out ret) == true) {
				return ret;
			}

			Context storedctx;
			Zalsabex.ServiceProxies.MetadataService2.Album album;
			DateTime timestamp;

			if(Module.Database.TryGetValue(albumid, out storedctx, out album, out timestamp)) {
				return GetOrCreateAlbumLite(album, timestamp);
			}

			// Reached only when neither the cache nor Module.Database holds the id.
			throw new KeyNotFoundException("album not found: " + albumid);
		}

		/// <summary>
		/// Routed like GetOrCreateAlbumLite. All three containers must be non-null, and their
		/// dependencies are inflated before the album lite and the details are built.
		/// </summary>
		internal MetadataAlbumDetails CreateAlbum(
			Zalsabex.ServiceProxies.MetadataService2.AlbumContainer albumdata
			, Zalsabex.ServiceProxies.MetadataService2.TracksContainer tracksdata
			, Zalsabex.ServiceProxies.MetadataService2.AlbumCreditsContainer creditsdata) {

			if(Collection == null && albumdata.album.collection != null) {
				var cctx = FindChildByCollection(albumdata.album.collection);
				if(cctx != null) {
					return cctx.CreateAlbum(albumdata, tracksdata, creditsdata);
				}
			}

			InflateDependencies(albumdata.deps);
			InflateDependencies(tracksdata.deps);
			InflateDependencies(creditsdata.deps);

			var ret = new MetadataAlbumDetails(
				this,
				(MetadataAlbumLite) GetOrCreateAlbumLite(albumdata.album),
				tracksdata.tracks,
				creditsdata.credits,
				creditsdata.trackCredits);

			_newobjects.Add(ret);
			_albums.Add(ret);

			return ret;
		}

		// performers

		internal IList<PerformerLite> GetOrCreatePerformerLites(
			Zalsabex.ServiceProxies.MetadataService2.PerformersContainer data
		) {
			// Dependencies are inflated at this level before forwarding, so in a chain of contexts
			// each level inflates them again until the root builds the performers.
			InflateDependencies(data.deps);

			if (_parent != null) {
				return _parent.GetOrCreatePerformerLites(data);
			}

			return GetOrCreatePerformerLites(data.performers);
		}

		/// <summary>
		/// Performers are cached only in the root. A cache hit reloads the object without writing
		/// to Module.Database, unlike albums and tracks; only new performers are stored.
		/// </summary>
		internal PerformerLite GetOrCreatePerformerLite(Zalsabex.ServiceProxies.MetadataService2.Performer performer, DateTime? timestamp = null) {
			if(_parent != null) {
				return _parent.GetOrCreatePerformerLite(performer, timestamp);
			}

			PerformerLite ret;

			if(_performerlites.TryGetValue(new Sooid(performer.performerId), out ret) == true) {
				((MetadataPerformerLite) ret).Load(this, performer);
				return ret;
			}

			Module.Database.Put(this, performer, timestamp);

			var newret = new MetadataPerformerLite(this, performer);
			_newobjects.Add(newret);
			_performerlites[new Sooid(performer.performerId)] = newret;
			return newret;
		}

		internal IList<PerformerLite> GetOrCreatePerformerLites(IEnumerable<Zalsabex.ServiceProxies.MetadataService2.Performer> data, DateTime? timestamp = null) {
			if(_parent != null) {
				return _parent.GetOrCreatePerformerLites(data);
			}

			return data.Select(x => GetOrCreatePerformerLite(x, timestamp)).ToList();
		}

		/// <summary>
		/// The performer is resolved by id through GetPerformerLite, which throws if the id is
		/// unknown. The role is deduplicated through Library, and the type string is mapped by
		/// _Convert.
		/// </summary>
		internal Credit GetCredit(Zalsabex.ServiceProxies.MetadataService2.Credit credit) {
			if(_parent != null) {
				return _parent.GetCredit(credit);
			}

			return new Credit(GetPerformerLite(new Sooid(credit.performerId)), Library.Dedupe(credit.role), _Convert(credit.type));
		}

		/// <summary>
		/// Matching is exact and case-sensitive, and a null or unrecognised string falls to the
		/// default. For example, "composer" in lower case maps to CreditType.Unknown.
		/// </summary>
		CreditType _Convert(string type) {
			switch(type) {
				case "Unknown":
					return CreditType.Unknown;

				case "Composer":
					return CreditType.Composer;

				case "Conductor":
					return CreditType.Conductor;

				case "MainPerformer":
					return CreditType.MainPerformer;

				case "Performer":
					return CreditType.Performer;

				case "Ensemble":
					return CreditType.Ensemble;

				case "Production":
					return CreditType.Production;

				default:
					return CreditType.Unknown;
			}
		}

		internal PerformerLite GetPerformerLite(Sooid performerid) {
			if(_parent != null) {
				return _parent.GetPerformerLite(performerid);
			}

			PerformerLite ret;

			if(_performerlites.TryGetValue(performerid, out ret) == true) {
				return ret;
			}

			// For ids of type 99 a performer is synthesised from the id's own string data. It is
			// cached, but it is not stored in Module.Database or recorded as a new object.
			if(performerid.Type == 99) {
				var newperformer = new Zalsabex.ServiceProxies.MetadataService2.Performer {
					                                                           performerId = performerid.ToString(),
					                                                           name = performerid.StringData,
					                                                           sourcePerformerIds = new [] {performerid.ToString()}
				                                                           };

				var newret = new MetadataPerformerLite(this, newperformer);
				_performerlites[performerid] = newret;
				return newret;
			}

			Context storedctx;
			Zalsabex.ServiceProxies.MetadataService2.Performer performer;
			DateTime timestamp;

			if(Module.Database.TryGetValue(performerid, out storedctx, out performer, out timestamp)) {
				return GetOrCreatePerformerLite(performer, timestamp);
			}

			// "default" is printed when this context has no collection.
			throw new KeyNotFoundException("performer not found: " + performerid + " in context " + (Collection ?? "default"));
		}

		/// <summary>
		/// Forwarded to the root. The relationship dependencies are inflated before the performer's
		/// own, and all three containers must be non-null.
		/// </summary>
		internal MetadataPerformerDetails CreatePerformer(
			Zalsabex.ServiceProxies.MetadataService2.PerformerContainer performerdata
			, Zalsabex.ServiceProxies.MetadataService2.PerformerRelationshipsContainer rels
			, Zalsabex.ServiceProxies.MetadataService2.ReferencesContainer refs) {

			if(_parent != null) {
				return _parent.CreatePerformer(performerdata, rels, refs);
			}

			InflateDependencies(rels.deps);
			InflateDependencies(performerdata.deps);

			var ret = new MetadataPerformerDetails(this, (MetadataPerformerLite) GetOrCreatePerformerLite(performerdata.performer), refs.refs, rels.relationships);

			_newobjects.Add(ret);
			_performers.Add(ret);

			return ret;
		}

		// performances

		internal PerformanceLite GetOrCreatePerformanceLite(Zalsabex.ServiceProxies.MetadataService2.Performance performance, DateTime? timestamp = null) {
			// Performances are neither forwarded to the parent nor routed by collection, so each
			// context keeps its own performance cache.
			PerformanceLite ret;

			if(_performancelites.TryGetValue(new Sooid(performance.performanceId), out ret) == true) {
				((MetadataPerformanceLite) ret).Load(this, performance);
				return ret;
			}

			Module.Database.Put(this, performance, timestamp);

			var newret = new MetadataPerformanceLite(this, performance);
			_newobjects.Add(newret);
			_performancelites[new Sooid(performance.performanceId)] = newret;
			return newret;
		}

		internal IList<PerformanceLite> GetOrCreatePerformanceLites(IEnumerable<Zalsabex.ServiceProxies.MetadataService2.Performance> data, DateTime? timestamp = null) {
			return data.Select(x => GetOrCreatePerformanceLite(x, timestamp)).ToList();
		}

		/// <summary>
		/// Unlike the other Get lookups, a miss in both the cache and the database returns null
		/// instead of throwing.
		/// </summary>
		internal PerformanceLite GetPerformanceLite(Sooid performanceid) {
			PerformanceLite ret;

			if(_performancelites.TryGetValue(performanceid, out ret) == true) {
				return ret;
			}

			Context storedctx;
			Zalsabex.ServiceProxies.MetadataService2.Performance performance;
			DateTime timestamp;

			if(Module.Database.TryGetValue(performanceid, out storedctx, out performance, out timestamp)) {
				return GetOrCreatePerformanceLite(performance, timestamp);
			}

			return null;
		}

		// works

		internal IList<WorkLite> GetOrCreateWorkLites(Zalsabex.ServiceProxies.MetadataService2.WorksContainer data, DateTime? timestamp = null) {
			// Forwarding happens before inflation, so only the root inflates the dependencies.
			// Performers do this the other way round.
			if (_parent != null) {
				return _parent.GetOrCreateWorkLites(data, timestamp);
			}
			InflateDependencies(data.deps);

			return GetOrCreateWorkLites(data.works, timestamp);
		}

		/// <summary>
		/// Does not forward by itself. The callers in this class reach it only at the root, because
		/// CreateWork, GetWorkLite and GetOrCreateWorkLites forward first.
		/// </summary>
		internal WorkLite GetOrCreateWorkLite(Zalsabex.ServiceProxies.MetadataService2.Work work, DateTime? timestamp = null) {
			WorkLite ret;

			if(_worklites.TryGetValue(new Sooid(work.workId), out ret) == true) {
				((MetadataWorkLite) ret).Load(this, work);
				return ret;
			}

			Module.Database.Put(this, work, timestamp);

			var newret = new MetadataWorkLite(this, work);
			_newobjects.Add(newret);
			_worklites[new Sooid(work.workId)] = newret;
			return newret;
		}

		internal IList<WorkLite> GetOrCreateWorkLites(IEnumerable<Zalsabex.ServiceProxies.MetadataService2.Work> data, DateTime? timestamp = null) {
			if(_parent != null) {
				return _parent.GetOrCreateWorkLites(data, timestamp);
			}

			return data.Select(x => GetOrCreateWorkLite(x, timestamp)).ToList();
		}

		internal WorkLite GetWorkLite(Sooid workid) {
			if(_parent != null) {
				return _parent.GetWorkLite(workid);
			}

			WorkLite ret;

			if(_worklites.TryGetValue(workid, out ret) == true) {
				return ret;
			}

			Context storedctx;
			Zalsabex.ServiceProxies.MetadataService2.Work work;
			DateTime timestamp;

			if(Module.Database.TryGetValue(workid, out storedctx, out work, out timestamp)) {
				return GetOrCreateWorkLite(work, timestamp);
			}

			throw new KeyNotFoundException("work not found: " + workid);
		}

		/// <summary>
		/// Forwarded to the root. The work's dependencies are inflated before the lite and the part
		/// and section details are built.
		/// </summary>
		internal MetadataWorkDetails CreateWork(Zalsabex.ServiceProxies.MetadataService2.WorkContainer workdata, Zalsabex.ServiceProxies.MetadataService2.PartsContainer partsdata) {
			if(_parent != null) {
				return _parent.CreateWork(workdata, partsdata);
			}

			InflateDependencies(workdata.deps);

			var ret = new MetadataWorkDetails(this, (MetadataWorkLite) GetOrCreateWorkLite(workdata.work), partsdata.parts, partsdata.sections);

			_newobjects.Add(ret);
			_works.Add(ret);

			return ret;
		}

		// tracks

		internal IList<TrackLite> GetOrCreateTrackLites(Zalsabex.ServiceProxies.MetadataService2.TracksContainer data, DateTime? timestamp = null) {
			InflateDependencies(data.deps);

			return GetOrCreateTrackLites(data.tracks, timestamp);
		}

		/// <summary>
		/// Routed like albums. On a cache hit the data is written to Module.Database before the
		/// reload, where albums write after it.
		/// </summary>
		internal TrackLite GetOrCreateTrackLite(Zalsabex.ServiceProxies.MetadataService2.Track track, DateTime? timestamp = null) {
			if(Collection == null && track.collection != null) {
				var cctx = FindChildByCollection(track.collection);
				if(cctx != null) {
					return cctx.GetOrCreateTrackLite(track, timestamp);
				}
			}

			TrackLite ret;

			if(_tracklites.TryGetValue(new Sooid(track.trackId), out ret) == true) {
				Module.Database.Put(this, track, timestamp);
				((MetadataTrackLite) ret).Load(this, track);
				return ret;
			}

			Module.Database.Put(this, track, timestamp);

			var newtrack = new MetadataTrackLite(this, track);
			_newobjects.Add(newtrack);
			_tracklites[new Sooid(track.trackId)] = newtrack;
			return newtrack;
		}

		/// <summary>
		/// Direct children are checked first. The search then descends only through children
		/// without a collection, because a child with its own collection is never searched inside.
		/// The first match wins, so duplicate collection names resolve to the earliest registered
		/// child.
		/// </summary>
		Context FindChildByCollection(string collection) {
			var ret = _children.FirstOrDefault(x => x.Collection == collection);

			if(ret != null) {
				return ret;
			}
			
			foreach(var child in _children.Where(x => x.Collection == null)) {
				ret = child.FindChildByCollection(collection);
				if(ret != null) {
					return ret;
				}
			}

			return null;
		}

		internal IList<TrackLite> GetOrCreateTrackLites(IEnumerable<Zalsabex.ServiceProxies.MetadataService2.Track> data, DateTime? timestamp = null) {
			return data.Select(x => GetOrCreateTrackLite(x, timestamp)).ToList();
		}

		/// <summary>
		/// Same lookup as GetTrackLite but reports a miss by returning false. A database hit may
		/// leave the lite cached in a child context.
		/// </summary>
		internal bool TryGetTrackLite(Sooid trackid, out TrackLite ret) {
			if(_tracklites.TryGetValue(trackid, out ret) == true) {
				return true;
			}

			Context storedctx;
			Zalsabex.ServiceProxies.MetadataService2.Track track;
			DateTime timestamp;

			if(Module.Database.TryGetValue(trackid, out storedctx, out track, out timestamp)) {
				ret = GetOrCreateTrackLite(track, timestamp);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Throws KeyNotFoundException when neither the cache nor Module.Database knows the id.
		/// </summary>
		internal TrackLite GetTrackLite(Sooid trackid) {
			TrackLite ret;

			if(_tracklites.TryGetValue(trackid, out ret) == true) {
				return ret;
			}

			Context storedctx;
			Zalsabex.ServiceProxies.MetadataService2.Track track;
			DateTime timestamp;

			if(Module.Database.TryGetValue(trackid, out storedctx, out track, out timestamp)) {
				return GetOrCreateTrackLite(track, timestamp);
			}

			throw new KeyNotFoundException("track not found: " + trackid);
		}
	}
}
