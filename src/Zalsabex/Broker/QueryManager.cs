/*
 * Keeps weak references to registered queries and forwards update notifications to the ones still
 * alive. Callers send NotifyBeginUpdate per changed item and then NotifyEndUpdates; after
 * Invalidate, begin notifications are dropped and the next end call rebuilds every query instead.
 * Otherwise each query decides whether to update, and its resort counts feed work totals that
 * DrainQueryWorkStats hands out and clears. Update timing is averaged and, when analytics and the
 * bit flag allow, reported at randomized intervals.
 */
using Zalsabex.Broker;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using Zalsabex.Analytics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Eldelin.Broker;
using Event = Zalsabex.Analytics.Event;

namespace Zalsabex.Broker
{
    public class QueryManager
    {
        /// <summary>
        /// True when CommandLine.Get returns non-null for "querytrace"; tracing also needs the
        /// instance's can_trace flag.
        /// </summary>
        internal static bool Trace = CommandLine.Get("querytrace") != null;

        private int _total_update_count = 0;
        private int _slow_update_count = 0;
        private double _avg_update_ms = 0;
        private double _avg_query_count = 0;
        private Stopwatch _next_report_sw = null;
        private int _next_report_interval_minutes = 0;

        private bool _can_trace = false;
		private bool _report_analytics = false;
		private long _modified_items_since_stats = 0;
		private long _query_rebuilds_since_stats = 0;
        /// <summary>
        /// Updates longer than this many milliseconds count as slow in the aggregated report.
        /// </summary>
        private int _slow_update_threshold_ms = 20;

        public QueryManager(bool can_trace = false, bool report_analytics = false)
        {
            _can_trace = can_trace;
			_report_analytics = report_analytics;
        }

        public void Manage(IQuery q)
        {
            // A weak reference lets a query be collected without being canceled; dead entries are
            // swept out by later RemoveAll calls.
            _queries.Add(new WeakReference(q));
            q.Canceled += ev_canceled;
        }

        void ev_canceled(IQuery q)
        {
            q.Canceled -= ev_canceled;

            // Drops the canceled query together with any entries whose targets were already
            // collected.
            _queries.RemoveAll(x => !x.IsAlive || x.Target == q); // O(n)
        }

		public int GetLiveQueryCount()
		{
			_queries.RemoveAll(x => !x.IsAlive);
			return _queries.Count;
		}

		public (long modifiedItems, long rebuilds) DrainQueryWorkStats()
		{
			// Snapshot then zero, so each counted item or rebuild is handed out by one drain only.
			var r = (_modified_items_since_stats, _query_rebuilds_since_stats);
			_modified_items_since_stats = 0;
			_query_rebuilds_since_stats = 0;
			return r;
		}

		public string LiveQueryTypeBreakdown()
		{
			_queries.RemoveAll(x => !x.IsAlive);
			var counts = new Dictionary<string, int>();
			foreach(var wr in _queries)
			{
				var t = wr.Target?.GetType();
				if(t == null) continue;
				string key;
				if(t.IsGenericType)
				{
					var args = t.GetGenericArguments();
					// Only the first generic argument is kept, so a type named Foo`1 with argument
					// Bar becomes "Foo<Bar>".
					key = t.Name.Split('`')[0] + "<" + (args.Length > 0 ? args[0].Name : "?") + ">";
				}
				else
				{
					key = t.Name;
				}
				counts.TryGetValue(key, out int c);
				counts[key] = c + 1;
			}
			// Yields text such as "Foo<Bar>:3, Baz:1", highest count first.
			return string.Join(", ", counts.OrderByDescending(kv => kv.Value).Select(kv => kv.Key + ":" + kv.Value));
		}

        void _ForEachQuery(Action<IQuery> a)
        {
            if(_queries.Count == 0)
            {
                return;
            }

            foreach(WeakReference wr in _queries)
            {
                // Target is read once into a local, so the query cannot be collected between the
                // null check and the call.
                IQuery q = (IQuery)wr.Target;
                if(q != null)
                {
                    a(q);
                }
            }

            // Dead entries are swept after the loop, because removing items during the foreach
            // would throw.
            _queries.RemoveAll(x => !x.IsAlive); // O(n)
        }

        public void Invalidate()
        {
            // Stays set until the next NotifyEndUpdates, which clears it and rebuilds every live
            // query.
            _invalidate = true;
        }

        public void NotifyBeginUpdate(object inode)
        {
            if(!_invalidate)
            {
                _ForEachQuery(q =>
                {
                    q.NotifyBeginUpdate(inode);
                });
            }
        }

        public void NotifyEndUpdates()
        {
            if(QueryManager.Trace && _can_trace)
            {
                Dictionary<string, int> count = new Dictionary<string, int>();
                int querycount = 0;
                _ForEachQuery(query =>
                {
                    querycount++;

                    var get_query = query as IDiagnosticQuery;
                    var get_query_desc = get_query?.DiagDescription;
                    var key = String.Concat("", query.GetType(), " [", get_query?.DiagKey ?? "-", "]", get_query_desc != null ? " " + get_query_desc : "");
                    
                    count.TryGetValue(key, out int cur);
                    count[key] = cur+1;
                });

				var lines = new System.Text.StringBuilder();
				lines.AppendFormat("========================================================================================\n");
				lines.AppendFormat("{0} living queries, invalidate={1}\n", querycount, _invalidate);
                foreach(var k in count)
				{
					// A star marks a key seen more than once that carries a DiagKey, i.e. does not
					// end in "[-]".
					lines.AppendFormat("   {0}{1}: {2}\n", k.Value > 1 && !k.Key.EndsWith("[-]") ? "* " : "  ", k.Key, k.Value);
                }
                lines.AppendFormat("========================================================================================");

                var status = lines.ToString();
                // Only changed snapshots are written, so identical consecutive passes produce no
                // output.
                if(status != last_status)
                {
                    last_status = status;
                    Eldelin.Debug.WriteDebug($"[broker/query]\n{status}");
                }
			}


			if(_invalidate)
            {
				_invalidate = false;
                _ForEachQuery(q =>
                {
                    q.Rebuild();
                });
            }
            else
            {
                int querycount = 0;
                Stopwatch sw = Stopwatch.StartNew();
                _ForEachQuery(q =>
                {
                    // Each query gets the milliseconds already spent in this pass; querycount
                    // still counts queries that skip their update.
                    if(q.ShouldUpdate(sw.ElapsedMilliseconds))
                    {
						var rs = q as IQueryResortStats;
						int pendingBefore = rs != null ? rs.PendingResortCount : 0;
                        q.NotifyEndUpdates();
						if(rs != null)
						{
							// Pending resorts that drop across the update count as modified items,
							// e.g. 7 before and 2 after adds 5.
							int deltaModified = pendingBefore - rs.PendingResortCount;
							if(deltaModified > 0) _modified_items_since_stats += deltaModified;
							if(rs.LastUpdateRebuilt) _query_rebuilds_since_stats += 1;
						}
                    }
                    querycount++;
                });

                sw.Stop();

                // Converting raw ticks keeps sub-millisecond precision, which the 0.1 ms cutoff
                // below relies on.
                double update_ms = sw.ElapsedTicks * 1000.0 / Stopwatch.Frequency;
				// The first qualifying pass only starts the report stopwatch, so no report is sent
				// before one full interval has passed.
				if(querycount != 0 && update_ms >= 0.1 && _report_analytics && Bits.Get("zalsabex.broker.core.enable_query_perf_reports").GetBool(false))
				{
					bool send_report = false;
					
					// This is a randomized reporting between 5.5 and 6.5 hours
					if(_next_report_sw == null)
					{
						_next_report_sw = System.Diagnostics.Stopwatch.StartNew();
						// Next(60) yields 0 to 59, so the interval is 330 to 389 minutes.
						_next_report_interval_minutes = 5*60 + 30 + System.Random.Shared.Next(60);
					}
					else
					{
						if(_next_report_sw.Elapsed.TotalMinutes >= _next_report_interval_minutes)
						{
							_next_report_sw.Restart();
							_next_report_interval_minutes = 5*60 + 30 + System.Random.Shared.Next(60);
							send_report = true;
						}
					}

                    _total_update_count++;

					if(update_ms > _slow_update_threshold_ms)
					{
						_slow_update_count++;
					}

					// Running mean: an average of 10 ms over 3 updates plus a new 18 ms gives
					// (10*3+18)/4 = 12. When the count is 1 the old value is multiplied by zero,
					// so both means start fresh.
					_avg_update_ms = (_avg_update_ms * (_total_update_count - 1) + update_ms) / _total_update_count;
					_avg_query_count = (_avg_query_count * (_total_update_count - 1) + querycount) / _total_update_count;

					if(send_report)
					{
						EventManager.Instance.Report(new Event { Type = "core.library.performance.queryupdate_total_time_aggregated", Properties =
							{
								{ "total_update_count", _total_update_count },
								{ "slow_update_count", _slow_update_count },
								{ "average_update_milliseconds", _avg_update_ms},
								{ "average_query_count", _avg_query_count},
							}
						});

						// The counts restart after each report, so every report covers one
						// interval.
						_total_update_count = _slow_update_count = 0;
						_avg_update_ms = _avg_update_ms = 0;
					}
				}
			}
        }

        List<WeakReference> _queries = new List<WeakReference>();
        bool _invalidate;

        string last_status;
    }
}
