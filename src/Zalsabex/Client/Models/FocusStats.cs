/*
 * Base for stats that load on demand and are kept in step with a whole-library set of the same
 * type T. Callers pair Load and Unload as a reference count, and the first outstanding Load runs
 * _Query. Once both the query result and the whole stats exist, _Compute runs and any work queued
 * through DoGetWork is released. Later Changed events on the whole stats trigger recomputation,
 * and late results from superseded queries are disposed by checking a sequence number.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// Stats - base class for the implementation of FocusStats
	/// </summary>
	public abstract class FocusStats<T> : IDisposable
		where T: IDisposable, IChanged<T>
	{
		// ---- context

		public FocusStats(RootBase root)
		{
			_root = root;
		}

		/// <summary>
		/// Forces a query while at least one Load is outstanding, for instance after an earlier
		/// Load returned early because HasCriteria was false.
		/// </summary>
		protected void _Init()
		{
			if(_needsload>0) {
				Load(true);
			}
		}

		// ---- protected members

		protected RootBase _root;
		bool _disposed;
		bool _statsloading;
		protected T _stats;
		protected T _wholestats;
		int _needsload;
		/// <summary>
		/// Bumped for each query and on the final Unload, so a callback whose captured value no
		/// longer matches is stale.
		/// </summary>
		int _queryseq;

		protected abstract void _Compute(Action cb);
		protected abstract bool HasCriteria();
		protected abstract void _Query(ResultCallback<T> cb);
		protected abstract T _GetWholeStats();
		protected abstract void _ConnectWholeLoaded(Action cb);
		protected abstract void _DisconnectWholeLoaded(Action cb);

		List<Action<bool>> _gets = new List<Action<bool>>();

		public bool IsLoaded 
		{
			get {
				return _needsload!=0;
			}
		}
		// ---- implementation

		public void Load()
		{
			_Load();
			_needsload++;
			Load(false);
			RootBase.Instance.NotifyChanged(this);
		}

		void Load(bool force)
		{
			// Only the step up to exactly one outstanding Load starts a query, unless forced.
			if(!force && _needsload!=1) {
				return;
			}

			if(!HasCriteria()) {
				// can't do anything yet
				return;
			}

			if(_disposed) {
				return;
			}

			_statsloading = true;
			RootBase.Instance.NotifyChanged(this);

			int queryseq = ++_queryseq;
			_Query(res => {
				// A stale result, such as query 1 arriving after query 2 began, is disposed and
				// ignored.
				if(_queryseq!=queryseq) {
					if(res.IsSuccess) { res.Value.Dispose(); }
					return;
				}
				if(_disposed) {
					if(res.IsSuccess) { res.Value.Dispose(); }
					return;
				}
				if(!res.IsSuccess) {
					Debug.WriteError("focus returned error: {0}",res.Status);
					Dispose();
					return;
				}
				CleanStats();
				_stats = res.Value;
				// Computation needs the whole stats, so if they don't exist yet, ev_loaded is
				// hooked to continue once they load.
				if(_GetWholeStats()==null) {
					_ConnectWholeLoaded(ev_loaded);
				} else {
					// need to rerun any filters etc UI-side.
					ev_loaded2();
				}
			});
		}

		public void Unload()
		{
			_Unload();
			_needsload--;

			// At zero everything is released, but _disposed is cleared afterwards so a later Load
			// can query again.
			if(_needsload==0) {
				_queryseq++; // so if a load is in progress, it will be disposed at the end
				Dispose();
				_disposed = false; // in case it was disposed from setting the criteria
			}
		}

		protected virtual void _Load() {
		}
		protected virtual void _Unload() {
		}

		void ev_loaded()
		{
			_DisconnectWholeLoaded(ev_loaded);
			ev_loaded2();
		}

		void ev_loaded2()
		{
			_wholestats = _GetWholeStats();

			// If disposed while waiting, Dispose runs again so the newly stored stats are released
			// too.
			if(_disposed) {
				Dispose();
				return;
			}

			_statsloading = false;
			_ComputeStats();
			_wholestats.Changed		+= ev_changed;
		}

		public bool LoadingFirst {
			get {
				// True only while the very first query is in flight.
				return _statsloading && _queryseq==1;
			}
		}

		public bool Loading {
			get {
				return _statsloading;
			}
		}

		void ev_changed(T qi)
		{
			_ComputeStats();
		}

		public void Dispose()
		{
			_disposed = true;
			CleanStats();
			// Queued DoGetWork callers get their failure path.
			foreach(var cb in _gets) {
				cb(false);
			}
			_gets.Clear();
		}

		void CleanStats()
		{
			if(_wholestats!=null) {
				_wholestats.Changed		-= ev_changed;
			}
			if(_stats!=null) {
				_stats.Dispose();
				_stats = default(T);
			}
		}

		protected void _ComputeStats()
		{
			if(_stats==null || _wholestats==null) {
				return;
			}

			_Compute(() => {
				// Seq comes from a counter shared by all instances with the same T, so each
				// recompute gets a new, larger value.
				_changeseq = ++__changeseq;
				RootBase.Instance.NotifyChanged(this);

				foreach(var cb in _gets) {
					cb(true);
				}
				_gets.Clear();
			});
		}

		protected void DoGetWork(Action work, Action nogood)
		{
			// With no stats yet, work waits for the next compute, which runs work, or for Dispose,
			// which runs nogood.
			if(_stats==null) {
				_gets.Add(good => {
					if(good) {
						work();
					} else {
						nogood();
					}
				});
				return;
			}
			work();
		}

		static int __changeseq;
		int _changeseq;
		public long Seq {
			get {
				return _changeseq;
			}
		}

		protected void BuildIntersection<TValue>(IEnumerable<HistogramItem<TValue>> whole, IEnumerable<HistogramItem<TValue>> part, ref List<HistogramItem> dest, ref int peak, Func<TValue,object> cb_sortkey=null, bool filterByLibraryCount=false)
			where TValue: class
		{
			var l = new List<HistogramItem>();
			peak = 1;
			int c = 0;

			// Tracks values already emitted, so a value repeated in either list keeps only its
			// first entry.
			var addedvalues = new HashSet<TValue>();

			// first pass - turn the source lists into local lists with intersection statistics
			foreach(var wg in whole) {

				if(addedvalues.Add(wg.Value)) {
					var pg = part.Where(x => x.Value.Equals(wg.Value)).FirstOrDefault();
					var him = new HistogramItem {
						Value			= wg.Value,
						FocusCount		= pg==null?0:pg.Count,
						LibraryCount	= wg==null?0:wg.Count,
						IsPriority		= (pg?.IsPriority ?? false) || (wg?.IsPriority ?? false),
					};
					l.Add(him);
					// Peak is taken over all items before filtering and is at least 1.
					peak = Math.Max(peak, him.FocusCount);
				}
			}

			// Then adds values found only in part, with LibraryCount 0. For example, whole {A:10,
			// B:4} and part {A:3, C:2} give A (3/10), B (0/4) and C (2/0), and the filter keeps A
			// and C by FocusCount or A and B by LibraryCount.
			foreach(var pg in part) {
				if(addedvalues.Add(pg.Value)) {
					var wg = whole.Where(x => x.Value.Equals(pg.Value)).FirstOrDefault();
					var him = new HistogramItem {
						Value			= pg.Value,
						FocusCount		= pg==null?0:pg.Count,
						LibraryCount	= wg==null?0:wg.Count,
						IsPriority		= (pg?.IsPriority ?? false) || (wg?.IsPriority ?? false),
					};
					l.Add(him);
					peak = Math.Max(peak, him.FocusCount);
				}
			}

			if(cb_sortkey==null) {
				cb_sortkey = x => x;
			}

			Func<HistogramItem,bool> filter =
				filterByLibraryCount
					? (Func<HistogramItem,bool>) (hi => hi.LibraryCount>0)
					: (Func<HistogramItem,bool>) (hi => hi.FocusCount>0);

			// second pass - a sort order and some filtering
			dest = l
				.Where(filter)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(x => cb_sortkey((TValue)x.Value))
				.ToList();

			// third - indices
			c = 0;
			foreach(var hi in dest) {
				hi.Index = c++;
			}
		}
	}
}
