/*
 * Keeps a zone's rolling buffer of upcoming radio-style items, fed by an ISwimSession created
 * through the zone's music state. Init restores a saved spec and session state, and StartSession
 * fetches the first batch. Advance and AdvanceMedia consume the head of the buffer and ask for
 * replacements, while _FlushBuffer refetches the whole buffer. Every mutation calls Dirty, which
 * takes a write barrier and marks the zone and queue dirty. EndMutation then renumbers item
 * indexes, registers new items with the query manager and fires Changed. Async callbacks compare a
 * captured session with _session to drop stale replies, and load ids let only the latest
 * SetLoading clear the loading flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using MusicDb;
using Messaging;
using Zalsabex.Logging;
using Eldelin;
using IMessage = global::Messaging.IMessage;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// Public mutators hand their work to Post and public getters go through Read. Copy is a
	/// memberwise clone, so the list fields are shared between a copy and the original rather than
	/// duplicated.
	/// </summary>
	public sealed class Swim : SharedObject<Swim, TransportThread>, Api.Swim
	{                                                                          
		private readonly Zone _zone;
		
		/// <summary>
		/// Logging goes through the owning zone's logger.
		/// </summary>
		private Logger Log { get { return this._zone.Log; } }
		
		//
		// There are a few complicating circumstances that complicate the swim
		// algorithm
		// 
		// The items in the buffer are non-persistent so we need to be able to
		// recover them (using GetNextItem with the track ids) in the event of a
		// restart.  To simplify this placeholder items that don't have a 
		// complete track list go into the buffer
		// 
		private const int BufferDepth = 15;
		
		//
		// Persistent State
		//
		private Api.SwimDescription _description;
		
		/// <summary>
		/// Stays Sooid.Empty until StartSession. It becomes the profile of every
		/// TransportTrackRecord built here and of the saved SwimRecord.
		/// </summary>
		private Sooid _profileid = Sooid.Empty;
		
		/// <summary>
		/// Set by the first Dirty call in a mutation and cleared by EndMutation, so the barrier and
		/// the zone and queue dirtying happen once per cycle.
		/// </summary>
		private bool _dirty;
		/// <summary>
		/// Set by _SwimFinished. While true, _FlushBuffer and _GetMoreTracks send no further
		/// requests.
		/// </summary>
		private bool _done;
		/// <summary>
		/// A snapshot of whether a session exists, taken only in EndMutation and read by IsEnabled.
		/// </summary>
		private bool _apiisenabled;
		
		/// <summary>
		/// The ordered buffer whose head is the next item to play. After EndMutation each item's
		/// Index equals its position in this list.
		/// </summary>
		private List<TransportItem> _items = new List<TransportItem>();
		
		/// <summary>
		/// Items created since the last EndMutation. They get their owner and their first query
		/// notification there.
		/// </summary>
		private List<TransportItem> _newitems = new List<TransportItem>();
		
		//
		// Runtime variables
		//
		private ISwimSession _session;
		
		/// <summary>
		/// Opaque session state from the Persist event or from the saved record. It is written out
		/// with the spec, and a non-null value handed to StartSession makes it request a full
		/// buffer.
		/// </summary>
		private IMessage _swim_state;
		
		/// <summary>
		/// True while _FlushBuffer waits for its reply. IsRecomputing reports it.
		/// </summary>
		private bool _isrecomputing;
		
		/// <summary>
		/// The merged seed spec. It is null whenever ClearSession has run, and _Persist then
		/// deletes the saved record.
		/// </summary>
		private SwimMediaSpec _spec;
		
		private bool _explicit_filter;
		
		private bool _library_only;
		
		/// <summary>
		/// A counter bumped by each SetLoading call. Only the holder of the latest id can clear
		/// _is_loading.
		/// </summary>
		private int _last_load;
		
		private bool _is_loading;
		
		public Swim( Zone zone )
		{
			this._zone = zone;
		}
		
		
		/// <summary>
		/// Reads the zone's explicit and library-only settings and the saved swim record. rec is
		/// left as TryGetSwim set it, and Init treats a null record as nothing saved.
		/// </summary>
		internal SwimLoadData LoadData()
		{
			SwimRecord rec;
			this._zone.Database.TryGetSwim( out rec );
			return new SwimLoadData()
			{
				ExplicitFilter = this._zone.Database.RadioExplicitFilter,
				LibraryOnly = this._zone.Database.RadioLibraryOnly,
				SwimRecord = rec,
			};
		}
		
		/// <summary>
		/// Copies both filter flags, then, if a record exists, rebuilds the spec, creates a session
		/// with the saved state and starts it. cb_done runs once that attempt succeeds or fails,
		/// but not if the zone has been disposed by the time a callback arrives.
		/// </summary>
		internal void Init( SwimLoadData data, Action cb_done )
		{
			this._explicit_filter = data.ExplicitFilter;
			this._library_only = data.LibraryOnly;
			if (data.SwimRecord != null)
			{
				// Restore the last saved state
				var rec = data.SwimRecord;
				// Null LimitToLibrary and IncludeHidden fall back to false. FilterExplicit comes
				// from the current zone setting, not from the record.
				var spec = new SwimMediaSpec()
				{
					TrackIds = rec.SwimMediaSpec.TrackIds,
					AlbumIds = rec.SwimMediaSpec.AlbumIds,
					PerformerIds = rec.SwimMediaSpec.PerformerIds,
					ComposerIds = rec.SwimMediaSpec.ComposerIds,
					Genres = rec.SwimMediaSpec.Genres,
					Tags = rec.SwimMediaSpec.TagIds,
					Labels = rec.SwimMediaSpec.Labels,
					Playlists = rec.SwimMediaSpec.Playlists,
					PerformanceIds = rec.SwimMediaSpec.PerformanceIds,
					WorkIds = rec.SwimMediaSpec.WorkIds,
					LimitToSeed = rec.SwimMediaSpec.LimitToSeed,
					LimitToLibrary = rec.SwimMediaSpec.LimitToLibrary ?? false,
					PreplayTrackFromSeed = rec.SwimMediaSpec.PreplayTrackFromSeed,
					AlbumCriteria = rec.SwimMediaSpec.AlbumCriteria,
					TrackCriteria = rec.SwimMediaSpec.TrackCriteria,
					ComposerCriteria = rec.SwimMediaSpec.ComposerCriteria,
					PerformerCriteria = rec.SwimMediaSpec.PerformerCriteria,
					WorkCriteria = rec.SwimMediaSpec.WorkCriteria,
					IncludeHidden = rec.SwimMediaSpec.IncludeHidden ?? false,
					FilterExplicit = this._explicit_filter,
				};
				
				Debug.WriteInfo("[swim] Loaded Swim : " + rec.SwimMediaSpec);
				// Takes its own load id so that this restore clears the loading flag only if no
				// later load has started.
				var load_id = this.SetLoading();
				// PrepareSpec shapes only the copy sent to the music state. StartSession receives
				// the unprepared spec and keeps that as _spec.
				this._zone._state.Music.CreateSwimSession( this._zone.ZoneId, rec.ProfileId, this.PrepareSpec(spec), rec.State, delegate( Result<ISwimSession> result ) {
					try
					{
						if (this._zone.IsDisposed)
						{
							return;
						}
						if (result.IsSuccess)
						{
							// Passing rec.State makes StartSession ask for BufferDepth items
							// instead of one.
							this.StartSession( rec.ProfileId, spec, result.Value, delegate( Base.Result result2 ) {
								if (this._zone.IsDisposed)
								{
									return;
								}
								if (!result2.IsSuccess)
								{
									Debug.WriteWarning("[swim] Failed to start persisted swim session: {0}", result2 );
								}
								cb_done();
							}, rec.State );
						}
						else
						{
							Debug.WriteWarning("[swim] Failed to load persisted swim session: {0}", result );
							cb_done();
						}
					}
					finally
					{
						// StartSession takes a newer id. For example, this call holds id 1,
						// StartSession takes 2, so ClearLoading(1) leaves the flag for
						// StartSession's own callback to clear.
						this.ClearLoading(load_id);
					}
				});
			}
			else
			{
				cb_done();
			}
		}
		
		/// <summary>
		/// Each item drops the deleted tracks. Items left with no tracks are removed, which also
		/// requests as many replacements through _GetMoreTracks, and the whole buffer is then
		/// refetched.
		/// </summary>
		internal void NotifyTracksDeleted( HashSet<TransportTrackKey> keys )
		{
			this.Dirty();
			List<TransportItem> deleted = new List<TransportItem>();
			foreach (var item in this._items)
			{
				item.NotifyTracksDeleted(keys);
				if (item.Tracks.Count == 0)
				{
					deleted.Add(item);
				}
			}
			if (deleted.Count > 0)
			{
				this._RemoveItems(deleted);
				this._FlushBuffer();
			}
		}
		
		/// <summary>
		/// Maps the spec's computed swim type to an auto-swim mode. A null spec and any unlisted
		/// type give Track, and "performance" maps to Work as well.
		/// </summary>
		private TransportAutoSwimMode GetAutoSwimMode( SwimMediaSpec spec )
		{
			if (spec == null)
			{
				return TransportAutoSwimMode.Track;
			}
			else
			{
				switch(spec.ComputeSwimType())
				{
				case "artist":
					return TransportAutoSwimMode.Performer;
				case "composer":
					return TransportAutoSwimMode.Composer;
				case "album":
					return TransportAutoSwimMode.Album;
				case "track":
					return TransportAutoSwimMode.Track;
				case "work":
					return TransportAutoSwimMode.Work;
				case "performance":
					return TransportAutoSwimMode.Work;
				case "genre":
					return TransportAutoSwimMode.Genre;
				case "queue":
					// For "queue" the type is recomputed on a shallow clone with IsAutoSwim off,
					// so the caller's spec is left unchanged.
					spec = spec.ShallowClone();
					spec.IsAutoSwim = false;
					return this.GetAutoSwimMode(spec);
				default:
					return TransportAutoSwimMode.Track;
				}
			}
		}
		
		/// <summary>
		/// Turns each SwimSessionItem into a TransportItem with a fresh zone item id, wrapping each
		/// track as TrackMedia and then TransportTrack keyed by _profileid and track id. The
		/// callback runs synchronously before this method returns.
		/// </summary>
		private void _GetZoneItemsFromTracks( IList<SwimSessionItem> sitems, Action<IList<TransportItem>> cb_result )
		{
			// The mode is computed once per batch from the current _spec and stamped on every item
			// in it.
			var autoswimmode = this.GetAutoSwimMode(this._spec);
			var items = sitems.Select(delegate( SwimSessionItem sitem ) {
				// The TrackBase cast means every track of a session item must be a TrackBase.
				var tracks = sitem.Select(x => new TrackMedia(x)).Select(media => new TransportTrack(new TransportTrackRecord(this._profileid, ((TrackBase)media.Track).TrackId), media)).ToArray();
				return new TransportItem(
					this._zone.GetNextItemId(),
					new TransportItemRecord(
						tracks.Select(x => x.ToTransportTrackRecord()).ToArray(),
						DateTime.Now,
						!sitem.IsPreplayTrack,
						false,
						-1,
						-1,
						0,
						false,
						autoswimmode,
						null
					),
					tracks,
					new Dictionary<string, string>() { { "item_type", sitem.IsPreplayTrack ? this._spec.ComputeSwimType() : "shuffle" } }
				);
			}).ToList();
			// New items join _newitems here, and the callback then places them in _items.
			// EndMutation gives them an owner and a query notification.
			this._newitems.AddRange(items);
			cb_result(items);
		}
		
		internal ISwimSession Session
		{
			get
			{
				return this._session;
			}
		}
		
		/// <summary>
		/// Marks the swim dirty, raises the loading flag and returns a new id. For example, if two
		/// loads take ids 3 and 4, then ClearLoading(3) leaves the flag set until ClearLoading(4)
		/// runs.
		/// </summary>
		internal int SetLoading()
		{
			this.Dirty();
			this._is_loading = true;
			return ++this._last_load;
		}
		
		/// <summary>
		/// Lowers the flag only when load_id is still the latest one handed out.
		/// </summary>
		internal void ClearLoading( int load_id )
		{
			if (this._last_load == load_id)
			{
				this.Dirty();
				this._is_loading = false;
			}
		}
		
		/// <summary>
		/// Merges spec into _spec, so _spec must already be set, as StartSession does through
		/// _NewSpec. Id lists are concatenated and deduplicated, for example TrackIds [1,2] plus
		/// [2,3] gives [1,2,3]. The Boolean limits are OR'd, and any non-null criteria from spec
		/// replace the current ones.
		/// </summary>
		private void _AddSpec(SwimMediaSpec spec)
		{
			this._spec.TrackIds = this._spec.TrackIds.Concat(spec.TrackIds).Distinct().ToList();
			this._spec.AlbumIds = this._spec.AlbumIds.Concat(spec.AlbumIds).Distinct().ToList();
			this._spec.PerformerIds = this._spec.PerformerIds.Concat(spec.PerformerIds).Distinct().ToList();
			this._spec.ComposerIds = this._spec.ComposerIds.Concat(spec.ComposerIds).Distinct().ToList();
			this._spec.Genres = this._spec.Genres.Concat(spec.Genres).Distinct().ToList();
			this._spec.Tags = this._spec.Tags.Concat(spec.Tags).Distinct().ToList();
			this._spec.Labels = this._spec.Labels.Concat(spec.Labels).Distinct().ToList();
			this._spec.Playlists = this._spec.Playlists.Concat(spec.Playlists).Distinct().ToList();
			this._spec.WorkIds = this._spec.WorkIds.Concat(spec.WorkIds).Distinct().ToList();
			this._spec.PerformanceIds = this._spec.PerformanceIds.Concat(spec.PerformanceIds).Distinct().ToList();
			
			this._spec.LimitToSeed = this._spec.LimitToSeed || spec.LimitToSeed;
			this._spec.LimitToLibrary = this._spec.LimitToLibrary || spec.LimitToLibrary;
			this._spec.PreplayTrackFromSeed = this._spec.PreplayTrackFromSeed || spec.PreplayTrackFromSeed;
			
			this._spec.AlbumCriteria = spec.AlbumCriteria ?? this._spec.AlbumCriteria;
			this._spec.TrackCriteria = spec.TrackCriteria ?? this._spec.TrackCriteria;
			this._spec.PerformerCriteria = spec.PerformerCriteria ?? this._spec.PerformerCriteria;
			this._spec.ComposerCriteria = spec.ComposerCriteria ?? this._spec.ComposerCriteria;
			this._spec.WorkCriteria = spec.WorkCriteria ?? this._spec.WorkCriteria;
			
			// IncludeHidden is not merged: the incoming spec's value replaces the current one.
			this._spec.IncludeHidden = spec.IncludeHidden;
		}
		
		private void _NewSpec()
		{
			this._spec = new SwimMediaSpec();
		}

		/// <summary>
		/// With no spec the stored swim is deleted. Otherwise the profile, every spec field and the
		/// latest session state are written. FilterExplicit is not part of the stored spec, and
		/// Init takes it from the zone setting.
		/// </summary>
		private void _Persist()
		{
			if (this._spec == null)
			{
				this._zone.Database.DeleteSwim();
			}
			else
			{
				this._zone.Database.PutSwim(
					new SwimRecord(
						this._profileid,
						new TransportDb.SwimMediaSpec(){
							TrackIds = this._spec.TrackIds,
							AlbumIds = this._spec.AlbumIds,
							PerformerIds = this._spec.PerformerIds,
							ComposerIds = this._spec.ComposerIds,
							Genres = this._spec.Genres,
							TagIds = this._spec.Tags,
							Labels = this._spec.Labels,
							Playlists = this._spec.Playlists,
							PerformanceIds = this._spec.PerformanceIds,
							WorkIds = this._spec.WorkIds,
							LimitToSeed = this._spec.LimitToSeed,
							LimitToLibrary = this._spec.LimitToLibrary,
							PreplayTrackFromSeed = this._spec.PreplayTrackFromSeed,
							
							AlbumCriteria = this._spec.AlbumCriteria,
							TrackCriteria = this._spec.TrackCriteria,
							ComposerCriteria = this._spec.ComposerCriteria,
							PerformerCriteria = this._spec.PerformerCriteria,
							WorkCriteria = this._spec.WorkCriteria,
							
							IncludeHidden = this._spec.IncludeHidden,
						},
						this._swim_state
					)
				);
			}
		}
		
		/// <summary>
		/// Replaces any running session with session, resets the runtime state, rebuilds _spec from
		/// spec and saves it, then requests the first items. cb_result gets NotFound when nothing
		/// comes back, and the session is cleared in that case.
		/// </summary>
		internal void StartSession( Sooid profileid, SwimMediaSpec spec, ISwimSession session, ResultCallback cb_result, IMessage state = null )
		{
			Debug.WriteTrace("[swim] session started");
			var load_id = this.SetLoading();
			this.Dirty();
			// ClearSession disposes the previous session and deletes the stored record. The
			// _Persist call below writes the new one.
			this.ClearSession();
			this._session = session;
			this._swim_state = state;
			this._profileid = profileid;
			this._done = false;
			this._isrecomputing = false;
			this._NewSpec();
			this._AddSpec(spec);
			this._Persist();
			
			// A fresh session asks for one item. Restoring saved state asks for BufferDepth so the
			// whole buffer is rebuilt.
			this._session.GetNextItems( state == null ? 1 : BufferDepth, new long[]{}, delegate( Result<IList<SwimSessionItem>> result ) {
				// A later StartSession or ClearSession has replaced the session, so this reply is
				// ignored.
				if (session != this._session)
				{
					return;
				}
				try
				{
					if (this._zone.IsDisposed)
					{
						return;
					}
					this.Dirty();
					if (result.IsSuccess)
					{
						this._GetZoneItemsFromTracks(result.Value, delegate( IList<TransportItem> items ) {
							if (this._zone.IsDisposed)
							{
								return;
							}
							this.Dirty();
							foreach (var zoneitem in items)
							{
								this._items.Add(zoneitem);
							}
							// An empty buffer after adding means the session produced nothing, so
							// it is dropped and the caller gets NotFound.
							if (this._items.Count == 0)
							{
								this.ClearSession();
								cb_result(Status.NotFound);
							}
							else
							{
								cb_result(Status.Success);
							}
						});
					}
					else if (result.Status == Base.Status.NotFound)
					{
						// Can't seem to get any more tracks
						this.ClearSession();
						cb_result(result);
					}
					else
					{
						cb_result(result);
					}
				}
				finally
				{
					this.ClearLoading(load_id);
				}
			});
			
			// The description is taken from the new session, and both events are hooked so later
			// changes and state snapshots reach the handlers below.
			this._description = this._session.Description;
			this._session.Changed += this.ev_session_changed;
			this._session.Persist += this.ev_session_persist;
		}
		
		/// <summary>
		/// Keeps the newest session state and rewrites the stored record, so that Init restores
		/// from it after a restart.
		/// </summary>
		private void ev_session_persist( ISwimSession session, IMessage state )
		{
			if (session != this._session)
			{
				return;
			}
			this.Dirty();
			this._swim_state = state;
			this._Persist();
		}
		
		/// <summary>
		/// Refreshes the cached description that Description returns.
		/// </summary>
		private void ev_session_changed( ISwimSession session )
		{
			if (session != this._session)
			{
 				return;
			}
			this.Dirty();
			this._description = this._session.Description;
		}
		
		/// <summary>
		/// Unhooks and disposes the session, resets all runtime state, and detaches every buffered
		/// item. The final _Persist deletes the stored swim because _spec is now null.
		/// </summary>
		internal void ClearSession()
		{
			if (this._session != null)
			{
				Debug.WriteTrace("[swim] session cleared");
			}
			this.Dirty();
			if (this._session != null)
			{
				this._session.Changed -= this.ev_session_changed;
				this._session.Persist -= this.ev_session_persist;
				this._session.Dispose();
			}
			this._session = null;
			this._swim_state = null;
			this._spec= null;
			this._done = false;
			this._description = null;
			this._is_loading = false;
			this._isrecomputing = false;
			this._ClearItems();
			this._Persist();
		}
		
		/// <summary>
		/// Only detaches and disposes the session. It does not mark the swim dirty, touch the
		/// buffer or change the stored record.
		/// </summary>
		public void Dispose()
		{
			if (this._session != null)
			{             
				this._session.Changed -= this.ev_session_changed;
				this._session.Persist -= this.ev_session_persist;
				this._session.Dispose();
				this._session = null;
			}
		}
		
		/// <summary>
		/// IsEnabled reads the snapshot taken in EndMutation. When it is set, the buffer is
		/// refetched 500 ms later on the calling thread.
		/// </summary>
		internal void NotifyMediaIsAvailableChanged()
		{
			if (this.IsEnabled)
			{
				CallingThread.Current.AddOneShotTimer(500, delegate () { 
					this._FlushBuffer();
				});
			}
		}
		
		/// <summary>
		/// Logs NotFound as a normal end and any other status as a warning, then sets _done. In
		/// Loop mode it creates a new session from the same profile and spec and starts it.
		/// </summary>
		private void _SwimFinished( Result finish_result )
		{                                                      
			if (finish_result.Status == Status.NotFound)
			{
				Debug.WriteInfo("[swim] swim is done");
			}
			else
			{
				Debug.WriteWarning("[swim] swim failed to return a track: " + finish_result );
			}
			
			this._done = true;
			if (this._zone._loop == LoopMode.Loop)
			{
				var session = this._session;
				var load_id = this.SetLoading();
				this._zone._state.Music.CreateSwimSession( this._zone.ZoneId, this._profileid, this.PrepareSpec(this._spec), null, ( Result<ISwimSession> sessionresult ) => {
					try
					{
						if (this._zone.IsDisposed)
						{
							return;
						}
						// The session changed while the new one was being created, so the restart
						// is skipped.
						if (session != this._session)
						{
							return;
						}
						if (sessionresult.IsSuccess)
						{
							this.StartSession( this._profileid, this._spec, sessionresult.Value, delegate( Result result ) {
								this._zone.Dirty();
							} );
						}
						else
						{
							Debug.WriteWarning("[swim] failed to restart swim for loop");
						}
					}
					finally
					{
						this.ClearLoading(load_id);
					}
				} );
			}
		}
		
		/// <summary>
		/// Each item is given Index -1 and no owner before the query manager is notified, so
		/// queries see it leave the buffer.
		/// </summary>
		private void _ClearItems()
		{
			foreach (var item in this._items)
			{
				item.Index = -1;
				item.SetOwner(null);
				this._zone.QueryManager.NotifyBeginUpdate(item);
			}
			this._items.Clear();
		}
		
		protected override Swim Copy()
		{
			return (Swim) this.MemberwiseClone();
		}
		
		/// <summary>
		/// Pops the head item, tells the session its tracks were picked, detaches it and asks for
		/// one replacement. With no session or an empty buffer it only marks the swim dirty.
		/// </summary>
		public void AdvanceMedia( bool killtrack = false )
		{
			this.Dirty();
			if (this._session == null || this._items.Count == 0)
			{
				return;
			}
			var item = this._items[0];
			this._items.RemoveAt(0);
			this._session.NotifyPicked(item.Tracks.Select(x => ((TrackBase)x.Track).TrackId).ToList());
			item.Index = -1;
			item.SetOwner(null);
			this._zone.QueryManager.NotifyBeginUpdate(item);
			
			this._GetMoreTracks(1);
		}
		
		/// <summary>
		/// Requests a full BufferDepth batch, passing the track ids of every buffered item. A
		/// non-empty reply replaces the whole buffer. An empty or failed reply empties it and
		/// finishes the swim.
		/// </summary>
		private void _FlushBuffer()
		{
			if (this._done || this._session == null)
			{
				return;
			}
			this.Dirty();
			// Stays true until the reply is handled, so IsRecomputing reports "loading" in
			// between.
			this._isrecomputing = true;
			var session = this._session;
			this._session.GetNextItems(BufferDepth, this._items.SelectMany(x => x.Tracks).Select(x => ((TrackBase)x.Track).TrackId).ToList(), delegate( Result<IList<SwimSessionItem>> result ) {
				if (session != this._session)
				{
					return;
				}
				if (this._zone.IsDisposed)
				{
					return;
				}
				if (result.IsSuccess && result.Value.Count > 0)
				{
					this._GetZoneItemsFromTracks(result.Value, delegate( IList<TransportItem> items ) {
						if (this._zone.IsDisposed)
						{
							return;
						}
						this.Dirty();
						// We need to do this before we replace them with new equivalents becuase the session will GetNextItem back to the first missing entry
						this._RemoveItems(this._items.Select(x => x), false);
						foreach (var item in items)
						{
							this._items.Add(item);
						}
						if (this._items.Count == 0)
						{
							this.ClearSession();
						}
						this._isrecomputing = false;
					});
				}
				else
				{
					// No more tracks
					this.Dirty();
					// We need to do this before we replace them with new equivalents becuase the session will GetNextItem back to the first missing entry
					this._RemoveItems(this._items.Select(x => x), false);
					// An empty or failed reply marks the swim finished, which in loop mode
					// restarts it; otherwise the session is cleared.
					this._SwimFinished(result);
					if (this._zone._loop != LoopMode.Loop)
					{
						this.ClearSession();
					}
					this._isrecomputing = false;
				}
			});
		}
		
		/// <summary>
		/// Asks the session for ntracks more with no excluded ids and appends whatever comes back.
		/// An empty reply finishes the swim only when the buffer is already empty, and a failure
		/// always finishes it. ntracks of 0, for example when _RemoveItems removed nothing, returns
		/// at once.
		/// </summary>
		private void _GetMoreTracks( int ntracks, bool setloading = false )
		{
			if (ntracks == 0)
			{
				return;
			}
			int load_id = -1;
			// Only Advance on an emptied buffer passes setloading, so that IsRecomputing shows the
			// refill.
			if (setloading)
			{
				load_id = this.SetLoading();
			}
			// Once _done is set, no request is sent.
			if (!this._done)
			{
				var session = this._session;
				this._session.GetNextItems( ntracks, new long[]{}, delegate( Result<IList<SwimSessionItem>> result ) {
					if (session != this._session)
					{
						return;
					}
			        try
			        {
						if (this._zone.IsDisposed)
						{
							return;
						}
						if (result.IsSuccess)
						{
							if (result.Value.Count > 0)
							{
								this._GetZoneItemsFromTracks(result.Value, delegate( IList<TransportItem> items ) {
									this.Dirty();
									foreach (var item in items)
									{
										this._items.Add(item);
									}
								} );
							}
							else if (this._items.Count == 0)
							{
								this.Dirty();
								this._SwimFinished(result);
								if (this._zone._loop != LoopMode.Loop)
								{
									this.ClearSession();
								}
								this._isrecomputing = false;
							}
						}
						else
						{
							this._SwimFinished(result);
						}
			        }
					finally
					{
						if (setloading)
						{
							this.ClearLoading(load_id);
						}
					}
				});
			}
		}

		/// <summary>
		/// A shallow copy of the spec is changed and returned. FilterExplicit always follows the zone
		/// setting, while LimitToLibrary can only be turned on here, never off.
		/// </summary>
		internal SwimMediaSpec PrepareSpec( SwimMediaSpec spec )
		{
			if (spec != null)
			{
				spec = spec.ShallowClone();
				spec.FilterExplicit = this._explicit_filter;
				spec.LimitToLibrary = spec.LimitToLibrary || this._library_only;
			}
			return spec;
		}
		
		/// <summary>
		/// When the setting changes, it is stored in the database and Changed fires. A running swim
		/// is then recreated from the current spec with the new setting through PrepareSpec. The
		/// caller always gets Success on its own context, even when nothing changed.
		/// </summary>
		public void SetLibraryOnly( bool library_only, ResultCallback cb_result )
		{
			Post(clientcx =>
			{
				if (library_only != this._library_only)
				{
					// As in Dirty, the write barrier is taken before the field changes.
					this.WriteBarrier(false);
					this._zone.Database.RadioLibraryOnly = this._library_only = library_only;
					this.OnChanged();
					
					if (this._session != null && this._spec != null)
					{
						var session = this._session;
						var load_id = this.SetLoading();
						//
						// The swim's preplay track while rendering is calculated
						// from the seed specifically to support this scenario.
						// 
						// We block updates to the seed when the user is in the
						// middle of playing the first track's score.  This
						// means that the new swim WILL start with the correct
						// preplayed track
						// 
						this._spec.PreplayTrackFromSeed = false;
						// PreplayTrackFromSeed was cleared on _spec itself, so both the new
						// session and the record saved by StartSession carry false.
						this._zone._state.Music.CreateSwimSession( this._zone.ZoneId, this._profileid, this.PrepareSpec(this._spec), null, ( Result<ISwimSession> sessionresult ) => {
							try
							{
								if (this._zone.IsDisposed)
								{
									return;
								}
								// The session was replaced or cleared while the new one was being
								// created, so it is not started.
								if (session != this._session)
								{
									return;
								}
								if (sessionresult.IsSuccess)
								{
									this.StartSession( this._profileid, this._spec, sessionresult.Value, delegate( Result result ) {
										this._zone.Dirty();
									} );
								}
								else
								{
									Debug.WriteWarning("[swim] failed to restart swim for loop");
								}
							}
							finally
							{
								this.ClearLoading(load_id);
							}
						} );
					}
				}
				clientcx.Post(delegate () { cb_result(Status.Success); } );
			});
		}
		
		/// <summary>
		/// Follows the same steps as SetLibraryOnly for the explicit-content setting.
		/// </summary>
		public void SetExplicitFilter( bool explicit_filter, ResultCallback cb_result )
		{
			Post(clientcx =>
			{
				if (explicit_filter != this._explicit_filter)
				{
					this.WriteBarrier(false);
					this._zone.Database.RadioExplicitFilter = this._explicit_filter = explicit_filter;
					this.OnChanged();
					
					if (this._session != null && this._spec != null)
					{
						var session = this._session;
						var load_id = this.SetLoading();
						
						//
						// The swim's preplay track while rendering is calculated
						// from the seed specifically to support this scenario.
						// 
						// We block updates to the seed when the user is in the
						// middle of playing the first track's score.  This
						// means that the new swim WILL start with the correct
						// preplayed track
						// 
						this._spec.PreplayTrackFromSeed = false;
						
						this._zone._state.Music.CreateSwimSession( this._zone.ZoneId, this._profileid, this.PrepareSpec(this._spec), null, ( Result<ISwimSession> sessionresult ) => {
							try
							{
								if (this._zone.IsDisposed)
								{
									return;
								}
								if (session != this._session)
								{
									return;
								}
								if (sessionresult.IsSuccess)
								{
									this.StartSession( this._profileid, this._spec, sessionresult.Value, delegate( Result result ) {
										this._zone.Dirty();
									} );
								}
								else
								{
									Debug.WriteWarning("[swim] failed to restart swim for loop");
								}
							}
							finally
							{
								this.ClearLoading(load_id);
							}
						} );
					}
				}
				clientcx.Post(delegate () { cb_result(Status.Success); } );
			});
		}
		
		/// <summary>
		/// Only items still in the swim buffer are moved. They are removed without a refill,
		/// appended to the zone queue, reported to the session as picked, and then refilled by
		/// items.Count. NotFound is posted when none were buffered or all were trackless, and also
		/// when there is no session, after the move to the queue has already happened.
		/// </summary>
		public void AddToQueue( IList<Api.TransportItem> items, ResultCallback cb_result )
		{
			Post((ClientContext clientcx) =>
			{
				// A disposed zone returns without calling cb_result.
				if (this._zone.IsDisposed)
				{
					return;
				}
				this.Dirty();
				
				//
				// If the user added the song we were on to the queue (or where thumbing up
				// the track that was in the swim) remove it from the swim and advance the
				// session so that it doesn't come back.
				// 
				if (this._RemoveItems(items, false) > 0)
				{
					// We want the queue to be a user controlled list.  But there are edge cases
					// where we need it to still be a playlist -- when it should contain no tracks.
					// In that case we do nothing
					if (items.Sum(x => x.Tracks.Count) > 0)
					{
						this._zone.Queue.InsertEnd(items.Select(x => (TransportItem)x).ToList(), false);
						if (this._session != null)
						{
							var computedkeys =  items.SelectMany(i => i.Tracks.Select(x => ((TrackBase)x.Track).TrackId)).ToList();
							this._session.NotifyPicked(computedkeys);
							this._GetMoreTracks(items.Count);
							clientcx.Post(delegate () { cb_result(Status.Success); });
							return;
						}
					}
				}
				
				//
				// If no tracks were in the queue to remove tell the caller there's
				// nothing to do
				// 
				clientcx.Post(delegate() { cb_result(Status.NotFound); });
			});
		}
		
		/// <summary>
		/// Removes the buffered items as AddToQueue does, but calls the session's PickAnother
		/// instead of queueing them. NotFound is posted when nothing was removed, the items hold no
		/// tracks, or there is no session.
		/// </summary>
		public void PickAnother( IList<Api.TransportItem> items, ResultCallback cb_result )
		{
			Post((ClientContext clientcx) =>
			{
				if (this._zone.IsDisposed)
				{
					return;
				}
				this.Dirty();
				
				//
				// If the user added the song we were on to the queue (or where thumbing up
				// the track that was in the swim) remove it from the swim and advance the
				// session so that it doesn't come back.
				// 
				if (this._RemoveItems(items, false) > 0)
				{
					// We want the queue to be a user controlled list.  But there are edge cases
					// where we need it to still be a playlist -- when it should contain no tracks.
					// In that case we do nothing
					if (items.Sum(x => x.Tracks.Count) > 0 && this._session != null)
					{
						var computedkeys =  items.SelectMany(i => i.Tracks.Select(x => ((TrackBase)x.Track).TrackId)).ToList();
						this._session.PickAnother(computedkeys);
						this._GetMoreTracks(items.Count);
						clientcx.Post(delegate () { cb_result(Status.Success); });
						return;
					}
				}

				//
				// If no tracks were in the queue to remove tell the caller there's
				// nothing to do
				// 
				clientcx.Post(delegate() { cb_result(Status.NotFound); });
			});
		}
		
		/// <summary>
		/// Returns when the flag already matches. Otherwise it sets the flag on the item and
		/// forwards it to the session if there is one, and no result is reported.
		/// </summary>
		public void SetThumbsUp(Api.TransportItem item, bool value)
		{
			Post((ClientContext clientcx) =>
			{
				if (item.IsThumbsUp == value)
				{
					return; // no change
				}
				this.Dirty();

				((TransportItem)item).IsThumbsUp = value;
				var computedkeys =  item.Tracks.Select(x => ((TrackBase)x.Track).TrackId).ToList();
				this._session?.ThumbsUp(computedkeys, value);
			});
		}
		
		/// <summary>
		/// An item still in the swim buffer is moved to the queue. Any other item has its thumbs-up
		/// flag toggled, so a second call clears it.
		/// </summary>
		public void ThumbsUp(Api.TransportItem item)
		{
			Post((ClientContext clientcx) =>
			{
				if (this._zone.IsDisposed)
				{
					return;
				}
				if (this._items.Contains((TransportItem)item))
				{
					this.AddToQueue(new Api.TransportItem[]{item}, _ => {});
				}
				else
				{
					this.SetThumbsUp(item, !item.IsThumbsUp);
				}
			});
		}
		
		/// <summary>
		/// Forwards feedback only when the session supports it; otherwise the call is silently
		/// dropped.
		/// </summary>
		public void Feedback( Api.TransportItem item, string feedback )
		{
			Post((clientcx) =>
			{
				if (this._session != null && this._session.SupportsFeedback)
				{
					var computedkeys = item.Tracks.Select(x => ((TrackBase)x.Track).TrackId).ToList();
					this._session.Feedback(computedkeys, feedback);
				}
			});
		}
		
		public bool SupportsFeedback
		{
			get
			{
				var session = this._session;
				return session != null && session.SupportsFeedback;
			}
		} 
		
		/// <summary>
		/// An item still in the buffer is replaced through PickAnother. For any other item, the
		/// session gets a thumbs-down and the zone moves on with _Next.
		/// </summary>
		public void ThumbsDown(Api.TransportItem item)
		{
			Post((ClientContext clientcx) =>
			{
				if (this._zone.IsDisposed)
				{
					return;
				}
				if (this._items.Contains((TransportItem)item))
				{
					this.PickAnother(new Api.TransportItem[]{item}, _ => {});
				}
				else
				{
					var computedkeys =  item.Tracks.Select(x => ((TrackBase)x.Track).TrackId).ToList();
					this._session?.ThumbsDown(computedkeys);
					this._zone._Next();
				}
			});
		}
		
		//
		// Play backend requirement
		//
		public TransportItem Advance()
		{
			// Throws when there is no session or the buffer is empty. The head is removed without
			// an automatic refill, then BufferDepth items are requested with the loading flag when
			// the buffer is now empty, and one item otherwise. Unlike AdvanceMedia, it does not
			// call NotifyPicked.
			var item = this.NextItem;
            if (item == null)
            {
                throw new System.InvalidOperationException();
            }
			this._RemoveItems(new Api.TransportItem[]{this._items[0]}, false);
			if (this._items.Count == 0)
			{
				this._GetMoreTracks(BufferDepth, setloading: true);
			}
			else
			{
				this._GetMoreTracks(1);
			}
			return item;
		}
		
		public TransportItem NextItem
		{
			get
			{
				// With no session this is null even if items remain in the buffer.
				if (this._session == null)
				{
					return null;
				}
				if (this._items.Count == 0)
				{
					return null;
				}
				return this._items[0];
			}
		}
		
		/// <summary>
		/// Detaches every buffered item that appears in apiitems and ignores the rest. By default
		/// it then asks for as many new items as it removed. For example, with buffer [A,B,C] and
		/// {A,B}: A is removed at i=0, i steps back so B, now at 0, is checked next and removed,
		/// and C stays; the method returns 2.
		/// </summary>
		private int _RemoveItems(IEnumerable<Api.TransportItem> apiitems, bool getmore = true)
		{
		    int removed = 0;
			// The cast requires every given item to be this transport's own TransportItem.
			var items = apiitems.Select(x => (TransportItem)x).ToSet();
		    for (int i = 0; i < this._items.Count; i++)
		    {
		        if (items.Contains(this._items[i]))
		        {
		            var item = this._items[i];
					item.Index = -1;
					item.SetOwner(null);
					this._zone.QueryManager.NotifyBeginUpdate(item);
		            removed++;
		            this._items.RemoveAt(i--);
		        }
		    }
			if (getmore)
			{
		    	this._GetMoreTracks(removed);
			}
		    return removed;
		}

		/// <summary>
		/// Items are copied with fresh item ids. The session, spec, state and description are
		/// captured as references, so the snapshot shares the live session object.
		/// </summary>
		internal SwimUndoState SnapshotForUndo()
		{
			return new SwimUndoState
			{
				Items = this._items.Select(x => x.WithItemId(this._zone.GetNextItemId())).ToArray(),
				Description = this._description,
				Session = this._session,
				ProfileId = this._profileid,
				Done = this._done,
				SwimState = this._swim_state,
				Spec = this._spec,
			};
		}

		/// <summary>
		/// Detaches the current items and reinstates the snapshot. Restored items also go into
		/// _newitems so that EndMutation gives them an owner and a query notification.
		/// </summary>
		internal void Undo( SwimUndoState state )
		{
			this.Dirty();
			this._ClearItems();
			this._items.AddRange(state.Items);
			this._newitems.AddAll(state.Items);
			this._description = state.Description;
			this._session = state.Session;
			this._profileid = state.ProfileId;
			this._done = state.Done;
			this._swim_state = state.SwimState;
			this._spec = state.Spec;
		}

		/// <summary>
		/// After the first call in a cycle, further calls do nothing until EndMutation clears
		/// _dirty.
		/// </summary>
		private void Dirty()
		{
			if (this._dirty)
			{
				return;
			}
			this.WriteBarrier(false);
			this._dirty = true;
			this._zone.Dirty();
			this._zone.Queue.Dirty();
		}
		
		/// <summary>
		/// Runs only after a Dirty call. It refreshes the enabled snapshot, renumbers items,
		/// registers new ones and fires Changed. For example, after [A,B,C] loses A, B goes from
		/// Index 1 to 0 and C from 2 to 1, and each is notified.
		/// </summary>
		internal void EndMutation()
		{
			if (this._dirty)
			{
				this._dirty = false;
				this._apiisenabled = this._session != null;
				//
				// Update depends on your index being correct, compute here on
				// the server so we don't need to transmit the indexes separately
				//
				for (int i = 0; i < this._items.Count; i++)
				{
					var item = this._items[i];
					if (item.Index != i)
					{
						// New items are skipped here because they get their notification below,
						// after their owner is set.
						if (!this._newitems.Contains(item))
						{
							this._zone.QueryManager.NotifyBeginUpdate(item);
						}
						item.Index = i;
					}
				}
				//
				// Put the items in the query AFTER they've updated to the right
				// index.  Query ordering is only documented to apply if the
				// predicate is active (the items exist in the query) and the
				// items are added in order.  By using this order we can add
				// them in the right order and then reorder them when their
				// index is assigned.
				// 
				if (this._newitems.Count > 0)
				{
					foreach (var item in this._newitems)
					{
						item.SetOwner(this);
						this._zone.QueryManager.NotifyBeginUpdate(item);
					}
					this._newitems.Clear();
				}
				
				this.OnChanged();
			}
		}
		
		/// <summary>
		/// Returns the live buffer list itself, not a copy.
		/// </summary>
		internal IList<TransportItem> UpcomingItems
		{
			get
			{
				return this._items;
			}
		}
		
		public Api.Zone Zone { get { return this._zone; } }

		public Api.SwimDescription Description { get { return this.Read ((Swim self) => (self._description)); } }
		
		public bool IsEnabled { get { return this.Read (self => self._apiisenabled); } }
		
		/// <summary>
		/// True during a buffer refetch or while any load id is outstanding.
		/// </summary>
		public bool IsRecomputing { get { return this.Read (self => (self._isrecomputing || self._is_loading)); } }
        
		public string DebugId { get { return this._session?.DebugId; } }
		
		public bool SupportsGetLog { get { return this._session?.SupportsGetLog ?? false; } }
		
		public void GetLog( ResultCallback<string> cb_result )
		{
			Post(clientcx =>
			{
				if (this._session == null || !this._session.SupportsGetLog)
				{
					clientcx.Post(delegate () { cb_result( Status.NotSupported ); } );
					return;
				}
				this._session.GetLog((result) => clientcx.Post(delegate () { cb_result( result ); } ));
			});
		}
		
		/// <summary>
		/// Depends only on the zone module's flag, read through this rather than self.
		/// </summary>
		public bool SupportsExplicitFilter { get { return this.Read (self => this._zone._module.SupportsMLSwim); } }
		
		public bool ExplicitFilter { get { return this.Read (self => self._explicit_filter); } }
		
		public bool SupportsLibraryOnly { get { return this.Read (self => this._zone._module.SupportsMLSwim); } }
		
		public bool LibraryOnly { get { return this.Read (self => self._library_only); } }
		
		public string SwimType { get { return this._session?.SwimType; } }

		/// <summary>
		/// "loading" takes precedence over the session's own status. With no session the value is
		/// null.
		/// </summary>
		public string SwimStatus
		{
			get
			{
				var session = this._session;
				if (this.IsRecomputing)
				{
					return "loading";
				}
				return session?.SwimStatus;
			}
		}

		void Api.Swim.Clear() { Post((ClientContext clientcx) => { this.ClearSession(); }); }

		/// <summary>
		/// Posted removal that requests replacements for the removed items.
		/// </summary>
		void Api.Swim.RemoveItems(IEnumerable<Api.TransportItem> items) { Post(delegate( ClientContext clientcx )
        {
            this._RemoveItems(items);
        }); }
		
		void Api.Swim.UpcomingItemsQuery(ResultCallback<Api.Query<Api.TransportItem>> cb_result)
		{
			// The connection identity is read before Post, so the query carries the caller's
			// identity.
			var conn = ConnectionIdentity.Current;
			Post(clientcx =>
			{
				var criteria = new UpcomingSwimItemsQuery(this);
				var query = new Query<TransportItem, Api.TransportItem, TransportThread>(criteria, conn, null, null, null);
				this._zone.QueryManager.Manage(query);
				clientcx.Post( () => cb_result(query));
			});
		}
		
		//
		// Events
		// 
		
		private static Event<Action<Api.Swim>> ChangedEvent = new Event<Action<Api.Swim>>();
		
		/// <summary>
		/// Handlers are stored per instance under the shared static event key.
		/// </summary>
		public event Action<Api.Swim> Changed
			{ add { this.AddHandler(ChangedEvent, value); } remove { this.RemoveHandler(ChangedEvent, value); } }
		
		/// <summary>
		/// Raised from EndMutation and from both filter setters.
		/// </summary>
		internal void OnChanged()
		{
			this.FireEvent(ChangedEvent, h => h(this));
		}
		
		/// <summary>
		/// Carries what LoadData reads from the database into Init.
		/// </summary>
		internal class SwimLoadData
		{
			public bool ExplicitFilter;
			
			public bool LibraryOnly;
			
			public SwimRecord SwimRecord;
		}
	}
}
