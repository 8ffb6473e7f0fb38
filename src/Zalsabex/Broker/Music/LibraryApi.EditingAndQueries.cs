/*
 * Serves edit, delete and query requests from client contexts against the loaded library. Each
 * public method posts its work through Post, checks EnsureLoaded, and in most cases hands its
 * result back through clientcx.Post. Edits go into a queue that runs one at a time: _edit_progress
 * counts queued against finished edits, and UpdateEditStatus mirrors that count into a background
 * operation. Queries pass through _FinishQuery and _SharedOrNew, which hand back a live query
 * already registered under the same share key (built by _SafeKey) before constructing a new one.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Zalsabex.Broker.Api;
using Zalsabex.Storage;
using Zalsabex.Media;
using Zalsabex.Metadata;
using Zalsabex.Concurrency;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
	using M = MediaThread;
	using C = ClientContext;
	using DeleteStatus = Zalsabex.Broker.Api.DeleteStatus;

	public partial class LibraryApi : SharedObject<LibraryApi, M>, LocalLibrary
	{
		#region Edit queue

		// the edit queue completes asynchronously, but just one edit
		// edit is processes at a time, in the order they were received

		public void GetMultiAlbumEditInfo(AlbumEditInfoParameters p, ResultCallback<IList<AlbumEditInfo>> cb_result)
		{
			Post(delegate (C clientcx) {
				// If the library is not loaded, EnsureLoaded is left to answer cb_result and
				// nothing else runs.
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				clientcx.Post(delegate() {
					// Ids whose album lookup returns null are dropped, so the list keeps input
					// order but can be shorter than p.Albums. For example, three ids with one
					// unknown give two entries, and positions no longer match the input.
					cb_result(new Result<IList<AlbumEditInfo>>(p.Albums.Select(x => _library.GetAlbumById(x, false, false)).Where(x => x != null).Select(x => LibraryEditInfo.Compute(_library, x, p.LanguagePreferences)).ToList()));
				});
			});
		}

		public void GetTrackEditInfo(IEnumerable<TrackBase> trackids, ResultCallback<IList<TrackEditInfo>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				clientcx.Post(delegate() {
					// The lookups and Compute calls run inside the delegate posted to the client
					// context, not directly in the outer Post delegate.
					var trackedits = new List<TrackEditInfo>();
					foreach (var trackid in trackids)
					{
						var t = _library.GetTrackById(trackid, false, false);
						// Unknown track ids are skipped rather than reported, so callers cannot
						// assume one entry per requested id.
						if (t == null)
							continue;
						trackedits.Add(LibraryEditInfo.Compute(_library, t));
					}
					cb_result(new Result<IList<TrackEditInfo>>(trackedits));
				});
			});
		}

		public void GetWorkEditInfo(IEnumerable<WorkBase> workids, ResultCallback<IList<WorkEditInfo>> cb_result)
		{
			Post(delegate (C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				clientcx.Post(delegate () {
					var workedits = new List<WorkEditInfo>();
					foreach (var workid in workids)
					{
						var w = _library.GetWorkById(workid, false, false);
						// Same skip rule as for tracks: a work id that resolves to null
						// contributes no entry.
						if (w == null)
							continue;
						workedits.Add(LibraryEditInfo.Compute(_library, w));
					}
					cb_result(new Result<IList<WorkEditInfo>>(workedits));
				});
			});
		}

		public void GetPerformanceEditInfo(IEnumerable<PerformanceBase> performanceids, ResultCallback<IList<PerformanceEditInfo>> cb_result)
		{
			Post(clientcx => Get_PerformanceEditInfos(clientcx, performanceids, cb_result));
		}


		public void GetPerformerEditInfo(IEnumerable<PerformerBase> performerids, ResultCallback<IList<PerformerEditInfo>> cb_result)
		{
            // The bare id list is wrapped into parameters with only Performers set, so both entry
            // points share one code path.
            var p = new PerformerEditInfoParameters() { Performers = performerids.ToList() };
            GetMultiPerformerEditInfo(p, cb_result);
        }

		public void GetMultiPerformerEditInfo(PerformerEditInfoParameters p, ResultCallback<IList<PerformerEditInfo>> cb_result)
		{
			Post(clientcx => Get_PerformerEditInfos(clientcx, p, cb_result));
		}

		public void GetGenreEditInfo(IEnumerable<string> genreids, ResultCallback<IList<GenreEditInfo>> cb_result)
		{
			Post(clientcx => Get_GenreEditInfos(clientcx, genreids, cb_result));
		}

		private void UpdateEditStatus()
		{
			// Settle runs first so that the Total and Completed values read below are current.
			_edit_progress.Settle();
			// A non-zero total means edits are pending or running. The first such call opens the
			// "editing_library" operation, and later calls only update its counts.
			if (_edit_progress.Total != 0)
			{
				if (null == _edit_bg_op)
				{
					_edit_bg_op = _state.BackgroundWork.BeginBackgroundOperation("editing_library", _edit_progress.Total, _edit_progress.Completed);
				}
				else
				{
					_edit_bg_op.Update(_edit_progress.Total, _edit_progress.Completed);
				}
			}
			else
			{
				// Once the total is zero, the operation is ended and the field cleared, so the
				// next charged edit opens a new operation.
				if (null != _edit_bg_op)
				{
					_state.BackgroundWork.EndBackgroundOperation(_edit_bg_op);
					_edit_bg_op = null;
				}
			}
		}

		private void EnqueueEdit(Action<Action> edit)
		{
			// The charge and status update come before the enqueue, so progress already counts
			// this edit when the timer starts draining.
			_edit_progress.Charge(1);
			UpdateEditStatus();
			_edit_q.Enqueue(edit);
			// this const delay is to allow batching of edits when we have lots of data, prevents us spinning the status indefinitely
			// 10ms is a sweet-spot for the UI to become informative,
			// but no so move so as to be distracting
			CallingThread.Current.AddOneShotTimer(10, delegate () {
				// Every enqueue schedules its own timer, but the busy check here and in
				// _SpinEditQueue means at most one edit runs at once. For example, five edits
				// queued within 10ms all wait, and the first timer to fire starts draining them.
				if (!_edit_q_busy)
					_SpinEditQueue();
			});
		}

		/// <summary>
		/// basically the goal is to process each edit, serially, until we run out of edits.
		/// edits are processed serialy since edits in general can trigger other edits, and we dont guarantee that the triggered edits are all linked to the parent edit.
		/// we allow the calling request to queue several edits before we go into overdrive, but once the queue is seeded it makes sure tat it'll get drained.
		/// </summary>
		private void _SpinEditQueue()
		{
			// A spin that arrives while an edit (or its 10ms yield) is still in progress does
			// nothing; the running chain picks up the remaining edits itself.
			if (_edit_q_busy)
				return;
			if (0 == _edit_q.Count)
				return;

			var edit = _edit_q.Dequeue();
			// The flag is set before the edit runs and stays set until the post-completion timer
			// fires. An edit that never calls its completion delegate therefore leaves the queue
			// stalled.
			_edit_q_busy = true;
			edit(delegate {
				// One credit matches the single charge made in EnqueueEdit, so Total can settle
				// back to zero when the queue is empty.
				_edit_progress.Credit(1);
				UpdateEditStatus();
				// we dont want to steal DB resources away from anything like import.
				// so we yield, allowing any pending timer tasks to also execute, before draining more edits.
				CallingThread.Current.AddOneShotTimer(10, delegate {
					// The busy flag is cleared and the spin re-entered from the timer, which
					// continues the chain until Count reaches zero.
					_edit_q_busy = false;
					_SpinEditQueue();
				});
			});
		}
		#endregion

		public void Edit(LibraryEdit edit, ResultCallback cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				// Each count is reported as null when zero, so only the kinds of object actually
				// present in the edit carry a value.
				Analytics.EventManager.Instance.Report(new Analytics.Event[]{new Analytics.Event {
					Type = "core.library.edit",
					Properties = {
						{"n_albums", edit.Albums.Count != 0 ? edit.Albums.Count : (int?)null},
						{"n_performers", edit.Performers.Count != 0 ? edit.Performers.Count : (int?)null},
						{"n_works", edit.Works.Count != 0 ? edit.Works.Count : (int?)null},
						{"n_tracks", edit.Tracks.Count != 0 ? edit.Tracks.Count : (int?)null},
						{"n_performances", edit.Performances.Count != 0 ? edit.Performances.Count : (int?)null},
						{"n_genres", edit.Genres.Count != 0 ? edit.Genres.Count : (int?)null},
					}
				}});

				EnqueueEdit(delegate(Action cb_done) {
					// A new EditState is built for each edit, so no edit state carries over
					// between queued edits.
					var estate = new EditState(this, _library);
					estate._EnsureMetadata(edit, delegate(Result result) {
						if (result.IsSuccess) {
							// _FinishEdit runs only after _EnsureMetadata succeeds; on failure,
							// the metadata result itself goes back to the caller.
							estate._FinishEdit(edit, delegate(Result finishresult) {
								clientcx.Post(delegate() {
									cb_result(finishresult);
								});
								// cb_done runs after the client callback is posted, not after it
								// executes, so the queue advances without waiting for the client.
								// Both branches call it, so failed edits release the queue too.
								cb_done();
							});
						} else {
							clientcx.Post(delegate() {
								cb_result(result);
							});
							cb_done();
						}
					});
				});
			});
		}

		/// <summary>
		/// The previews are built by DeletePreview, one per track or favourite album.
		/// </summary>
		public void PreviewDelete(IEnumerable<long> mediaids, ResultCallback<IList<DeletePreview>> cb_result)
		{
			DeletePreview(cb_result, mediaids);
		}

		/// <summary>
		/// The deletes run through MultiDelete, grouped by storage backend. cb_result is optional:
		/// with no callback, deletes still run and nothing is reported.
		/// </summary>
		public void Delete(IList<DeletePreview> todelete, ResultCallback<IList<DeleteResult>> cb_result = null)
		{
			// A null callback is replaced with a discarding lambda, so MultiDelete always receives
			// a callable delegate.
			MultiDelete(cb_result ?? (_ => { }), todelete);
		}

		DeleteStatus _Convert(IStorageBackend storagebackend, Zalsabex.Storage.DeleteStatus status)
		{
			// Translates a storage-level delete status into the API's status. For example, Aborted
			// becomes StorageConflict and DependenciesExist becomes LibraryError.
			switch (status) {
			case Zalsabex.Storage.DeleteStatus.Deleted:
				return DeleteStatus.Deleted;
			case Zalsabex.Storage.DeleteStatus.StorageError:
				return DeleteStatus.FailedNotAvailable;
			case Zalsabex.Storage.DeleteStatus.DependenciesExist:
				return DeleteStatus.LibraryError;
			case Zalsabex.Storage.DeleteStatus.FailedOther:
				return DeleteStatus.FailedOther;
			case Zalsabex.Storage.DeleteStatus.Aborted:
				return DeleteStatus.StorageConflict;
			case Zalsabex.Storage.DeleteStatus.FailedNotSupported:
				// The backend is dereferenced only for FailedNotSupported (a read-only backend). Read-only cloud storage maps to
				// CloudReadonly, and any other read-only backend maps to FailedOther.
				if (storagebackend.Type is StorageBackendType.Tidal or StorageBackendType.Qobuz or StorageBackendType.KKBox)
					return DeleteStatus.CloudReadonly;
				else
					return DeleteStatus.FailedOther;
			// Any status not listed above falls back to FailedOther.
			default:
				return DeleteStatus.FailedOther;
			}
		}

		#region Query

		void _FinishQuery<CONCRETEDATATYPE, DATATYPE>(IQueryCriteria<CONCRETEDATATYPE> criteria, ResultCallback<Query<DATATYPE>> cb_result, ClientContext clientcx, IEqualityComparer<CONCRETEDATATYPE> eq = null) where CONCRETEDATATYPE : class, DATATYPE
		{
			// This overload wraps a ready-made criteria object in a lambda and passes no share
			// key, so only the eq comparer carries over.
			_FinishQuery(() => criteria, cb_result, clientcx, eq);
		}

		void _FinishQuery<CONCRETEDATATYPE, DATATYPE>(Func<IQueryCriteria<CONCRETEDATATYPE>> makecriteria, ResultCallback<Query<DATATYPE>> cb_result, ClientContext clientcx, IEqualityComparer<CONCRETEDATATYPE> eq = null, byte[] sharekey = null) where CONCRETEDATATYPE : class, DATATYPE
		{
			// makecriteria is invoked only inside the create delegate, so on a shared hit no
			// criteria object is built at all.
			Query<CONCRETEDATATYPE, DATATYPE, M> query = _SharedOrNew(sharekey, clientcx.OwnerToken, delegate {
				// The query computes its contents when it is constructed; eq, when given, decides
				// which items count as the same on later updates.
				return new Query<CONCRETEDATATYPE, DATATYPE, M>(makecriteria(), clientcx.OwnerToken, eq);
			});

			// The query is handed to the client context whether it was shared or newly created.
			clientcx.Post(delegate() {
				cb_result(query);
			});
		}

		// important so that we can avoid starting up the same query repeatedly
		Query<CONCRETEDATATYPE, DATATYPE, M> _SharedOrNew<CONCRETEDATATYPE, DATATYPE>
		(
			byte[] sharekey,
			object owner,
			Func<Query<CONCRETEDATATYPE, DATATYPE, M>> create
		)
		where CONCRETEDATATYPE : class, DATATYPE
		{
			// A registered entry counts as a match only if it is a query of the same generic type
			// and not yet disposed; anything else falls through to creation.
			var sharedquery = (Query<CONCRETEDATATYPE, DATATYPE, M>)_library.SharedQueries.Lookup(sharekey, delegate(object o) {
				var candidate = o as Query<CONCRETEDATATYPE, DATATYPE, M>;
				return candidate != null && !candidate.IsDisposed;
			});

			if (null != sharedquery) {
				// On a hit, the query is retained for the new owner, so it stays alive while any
				// owner still holds it.
				sharedquery.Retain(owner);
				Log.WriteTrace("[music/query] shared query hit, {0} {1}(s)", sharedquery.Count, typeof(DATATYPE).ToString());
				return sharedquery;
			} else {
				var query = create();
				Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count, typeof(DATATYPE).ToString());

				// A new query is put under QueryManager and registered under the share key, so
				// later requests with the same key can find it.
				_library.QueryManager.Manage(query);
				_library.SharedQueries.Register(sharekey, query);

				return query;
			}
		}

		// Computes a share key if eligible, or null otherwise.
		// Any exception while building the key returns null,
		// disabling sharing for that one query.
		byte[] _SafeKey(string kind, Func<byte[]> build)
		{
			// With sharing disabled, no key is built, and each query is created fresh.
			if (!_library.SharedQueries.Enabled)
				return null;
			try {
				return build();
			} catch (Exception e) {
				Eldelin.Debug.WriteWarning("[music/query] share-key build failed (" + kind + "): " + e.Message);
				return null;
			}
		}

		byte[] _TrackShareKey(Sooid profileid, TrackQueryCriteria criteria)
		{
			return _SafeKey("track",
				() => MusicQueryShareKeys.Track(_library, profileid, criteria));
		}

		byte[] _AlbumShareKey(string kind, Sooid profileid, AlbumQueryCriteria criteria)
		{
			// kind is passed both to the key builder and to the warning text, which lets album and
			// track-by-album-criteria callers use the same builder.
			return _SafeKey(kind,
				() => MusicQueryShareKeys.Album(_library, kind, profileid, criteria));
		}

		byte[] _PerformerShareKey(Sooid profileid, PerformerQueryCriteria criteria)
		{
			return _SafeKey("performer",
				() => MusicQueryShareKeys.Performer(_library, profileid, criteria));
		}

		byte[] _WorkShareKey(Sooid profileid, WorkQueryCriteria criteria)
		{
			return _SafeKey("work",
				() => MusicQueryShareKeys.Work(_library, profileid, criteria));
		}

		byte[] _TagShareKey(Sooid profileid, TagQueryCriteria criteria)
		{
			return _SafeKey("tag",
				() => MusicQueryShareKeys.Tag(_library, profileid, criteria));
		}

		public void CountryQuery(Sooid profileid, CountryQueryCriteria criteria, ResultCallback<Query<CountryLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing country query");

				// The focus query is built right away and goes through the overload with no share
				// key, so country queries are never shared. The same holds for credit roles,
				// places, labels, periods, forms and genres.
				var mediaquery = new LibraryCountryFocusQuery(_library, profileid, criteria);
				_FinishQuery(mediaquery, cb_result, clientcx);
			});
		}

		public void CreditRoleQuery(Sooid profileid, CreditRoleQueryCriteria criteria, ResultCallback<Query<CreditRoleLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing creditrole query");

				var mediaquery = new LibraryCreditRoleFocusQuery(_library, profileid, criteria);
				_FinishQuery(mediaquery, cb_result, clientcx);
			});
		}

		public void PlaceQuery(Sooid profileid, PlaceQueryCriteria criteria, ResultCallback<Query<PlaceLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing place query");

				var mediaquery = new LibraryPlaceFocusQuery(_library, profileid, criteria);
				_FinishQuery(mediaquery, cb_result, clientcx);
			});
		}

		public void TagQuery(Sooid profileid, TagQueryCriteria criteria, ResultCallback<Query<Tag>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing tag query");

				// Tag queries pass a details comparer plus a share key. The focus query is built
				// lazily, only when no live shared query matches.
				_FinishQuery<LibraryTagDetails, Tag>(() => new LibraryTagFocusQuery(_library, profileid, criteria), cb_result, clientcx, LibraryTagDetailsEqualityComparer.Instance, _TagShareKey(profileid, criteria));
			});
		}

		public void LabelQuery(Sooid profileid, LabelQueryCriteria criteria, ResultCallback<Query<LabelLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing label query");

				var mediaquery = new LibraryLabelFocusQuery(_library, profileid, criteria);
				_FinishQuery(mediaquery, cb_result, clientcx);
			});
		}

		public void PeriodQuery(Sooid profileid, PeriodQueryCriteria criteria, ResultCallback<Query<PeriodLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing period query");

				var mediaquery = new LibraryPeriodFocusQuery(_library, profileid, criteria);
				_FinishQuery(mediaquery, cb_result, clientcx);
			});
		}

		public void FormQuery(Sooid profileid, FormQueryCriteria criteria, ResultCallback<Query<FormLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing form query");

				var mediaquery = new LibraryFormFocusQuery(_library, profileid, criteria);
				_FinishQuery(mediaquery, cb_result, clientcx);
			});
		}

		public void GenreQuery(Sooid profileid, GenreQueryCriteria criteria, ResultCallback<Query<GenreLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing genre query");

				var mediaquery = new LibraryGenresQuery(_library, profileid, criteria);
				_FinishQuery(mediaquery, cb_result, clientcx);
			});
		}

		public void AlbumQuery(Sooid profileid, AlbumQueryCriteria criteria, ResultCallback<Query<AlbumLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing album query");

				// Album queries use the default comparer (null) but are shareable under the
				// "album" kind.
				_FinishQuery<LibraryAlbum, AlbumLite>(() => new LibraryAlbumFocusQuery(_library, profileid, criteria), cb_result, clientcx, null, _AlbumShareKey("album", profileid, criteria));
			});
		}

		public void GetAlbumQueryInfo(Sooid profileid, AlbumQueryCriteria criteria, ResultCallback<Api.AlbumQueryInfo> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing albumqueryinfo query");

				// The info object is built and cb_result called directly in the posted delegate,
				// not through clientcx.Post as the query methods do.
				cb_result(new Result<Api.AlbumQueryInfo>(new AlbumQueryInfo(_library, profileid, criteria)));
			});
		}

		public void PerformerQuery(Sooid profileid, PerformerQueryCriteria criteria, ResultCallback<Query<PerformerLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing performer query");

				// The key is computed before the lambda is built, so any key failure has already
				// been logged and turned into null.
				var key = _PerformerShareKey(profileid, criteria);
				_FinishQuery<LibraryPerformer, PerformerLite>(() => new LibraryPerformerFocusQuery(_library, profileid, criteria), cb_result, clientcx, null, key);
			});
		}

		public void GetPerformerQueryInfo(Sooid profileid, PerformerQueryCriteria criteria, ResultCallback<Api.PerformerQueryInfo> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing performerqueryinfo query");

				cb_result(new Result<Api.PerformerQueryInfo>(new PerformerQueryInfo(_library, profileid, criteria)));
			});
		}

		public void TrackQuery(Sooid profileid, TrackQueryCriteria criteria, ResultCallback<Query<TrackLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing track query");

				// Track queries are keyed by the track criteria and profile; the focus query is
				// created only if no live shared query matches.
				_FinishQuery<LibraryTrack, TrackLite>(() => new LibraryTrackFocusQuery(_library, profileid, criteria), cb_result, clientcx, null, _TrackShareKey(profileid, criteria));
			});
		}

		public void TrackQuery(Sooid profileid, AlbumQueryCriteria criteria, ResultCallback<Query<TrackLite>> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing track query");

				// This overload selects tracks using album criteria and keys them through the
				// album builder, under the separate kind "track/albumcriteria".
				_FinishQuery<LibraryTrack, TrackLite>(() => new LibraryTrackFocusQuery(_library, profileid, criteria), cb_result, clientcx, null, _AlbumShareKey("track/albumcriteria", profileid, criteria));
			});
		}

		public void GetTrackQueryInfo(Sooid profileid, TrackQueryCriteria criteria, ResultCallback<Api.TrackQueryInfo> cb_result)
		{
			Post(delegate(C clientcx) {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing trackqueryinfo query");

				// As with the other info requests, the result is delivered straight from the
				// posted delegate.
				cb_result(new Result<Api.TrackQueryInfo>(new TrackQueryInfo(_library, profileid, criteria)));
			});
		}
		#endregion
	}
}
