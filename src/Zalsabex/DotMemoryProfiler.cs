/*
 * When dotMemory is attached, asks it for a named snapshot and records the managed heap size with
 * it. Every record is kept in a list, and all of them are logged after each check. Check wraps
 * GetSnapshot and turns any exception into a warning, and a flag skips a snapshot requested while
 * another is being taken.
 */
using System;
using System.Collections.Generic;
using JetBrains.Profiler.Api;
using Base;

namespace Zalsabex
{
	public class MemoryUsageSnapshot {
		public DateTime Timestamp { get; set; }
		public long MemoryUsageMB { get; set; }
	}

	public class DotMemoryProfiler {

		public void Check()
		{
			try {
				var features = MemoryProfiler.GetFeatures();
				if(features == 0)  {
	                // Snapshot feature not available. You are running without dotMemory
	                // or using an unsupported dotMemory version
					return;
				}

				INFO("Taking snapshot of memory usage");
				GetSnapshot();

				INFO("Listing memory usage snapshots");
				foreach (var snapshot in _memory_usage_snapshots)
				{
					INFO($"Snapshot taken at {snapshot.Timestamp:yyyy-MM-dd HH:mm:ss} with {snapshot.MemoryUsageMB}MB of memory used");
				}
			}
			catch (Exception ex)
			{
				WARNING($"Exception in DotMemoryProfiler: {ex}");
				return;
			}
		}
		public void GetSnapshot()
		{
			if(_is_collecting)
				return;

			_is_collecting = true;

			DateTime now               = DateTime.Now;
			// Integer division by 1048576 truncates to whole megabytes, e.g. 157286400 bytes gives
			// 150. Passing false means no garbage collection is forced first.
			var      memory_usage_in_mb = GC.GetTotalMemory(false) / 1048576;

			string snapshot_name = $"{now:yyyy-MM-dd} {now:HH:mm:ss}";
			MemoryProfiler.GetSnapshot(snapshot_name);
			
			_memory_usage_snapshots.Add(new MemoryUsageSnapshot { Timestamp   = now, 
																 MemoryUsageMB = memory_usage_in_mb });
			_is_collecting = false;
		}

		/// <summary>
		/// Returns the live list itself, so callers also see snapshots taken later.
		/// </summary>
		public List<MemoryUsageSnapshot> MemoryUsageSnapshots
		{
			get
			{
				return _memory_usage_snapshots;
			}
		}

	    private void WARNING(string message) { Log.WriteWarning(LOG_PREFIX + " " + message); }
	    private void DEBUG  (string message) { Log.WriteDebug  (LOG_PREFIX + " " + message); }
	    private void INFO   (string message) { Log.WriteInfo   (LOG_PREFIX + " " + message); }

		List<MemoryUsageSnapshot> _memory_usage_snapshots = new List<MemoryUsageSnapshot>();
		private const string LOG_PREFIX = "[DotMemoryProfiler]";
		private bool _is_collecting = false;
	}
}
