using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Computes deadlines for deferred maintenance work. A dirty flush never runs maintenance
	/// directly: it records pending work here.
	///
	/// The schedule is deliberately a pure clock value; this type only computes deadlines.
	/// </summary>
	internal sealed class MaintenanceSchedule
	{
		private readonly SpellingRebuildPolicy _policy;
		private TimeSpan _lastRebuild;
		private TimeSpan _lastFlush;
		private TimeSpan _firstPendingFlush;
		private int _pendingDocs;
		private int _pendingFlushes;
		private int _burstDocs;
		private bool _largeChangePending;
		private bool _compactionPending;

		public MaintenanceSchedule(SpellingRebuildPolicy policy, TimeSpan lastRebuild)
		{
			_policy = policy;
			_lastRebuild = lastRebuild;
		}

		public void RecordFlush(TimeSpan now, int changedDocs)
		{
			// Empty or negative batches record nothing, so they neither reset the quiet window nor
			// make compaction due.
			if (changedDocs <= 0) return;
			// Staleness is measured from the first flush still pending, not the latest, so steady
			// flushing cannot push the stale deadline back.
			if (_pendingFlushes == 0) _firstPendingFlush = now;
			// A gap of at least Quiet since the previous flush starts a new burst, so only flushes
			// arriving close together count toward LargeChangeDocs.
			if (now - _lastFlush >= _policy.Quiet) _burstDocs = 0;
			_lastFlush = now;
			_pendingDocs += changedDocs;
			_pendingFlushes++;
			_burstDocs += changedDocs;
			if (_burstDocs >= _policy.LargeChangeDocs) _largeChangePending = true;
			_compactionPending = true;
		}

		public TimeSpan? SpellingDueAt => _pendingFlushes == 0 ? null : SpellingDue(out _);
		public TimeSpan? CompactionDueAt => _compactionPending ? _lastFlush + _policy.Quiet : null;
		public TimeSpan? NextDueAt => Earliest(SpellingDueAt, CompactionDueAt);

		public bool TryTakeSpelling(TimeSpan now, out SpellingRebuildBatch batch)
		{
			batch = default(SpellingRebuildBatch);
			if (_pendingFlushes == 0) return false;
			var due = SpellingDue(out var reason);
			if (due > now) return false;
			batch = new SpellingRebuildBatch(reason, _pendingDocs, _pendingFlushes, now - _firstPendingFlush);
			_lastRebuild = now;
			_pendingDocs = 0;
			_pendingFlushes = 0;
			// Compaction is left pending; it is cleared only by TryTakeCompaction.
			_burstDocs = 0;
			_largeChangePending = false;
			return true;
		}

		public bool TryTakeCompaction(TimeSpan now)
		{
			// CompactionDueAt is non-null here, since _compactionPending was checked first.
			if (!_compactionPending || CompactionDueAt > now) return false;
			_compactionPending = false;
			return true;
		}

		private TimeSpan SpellingDue(out SpellingRebuildReason reason)
		{
			TimeSpan quiet = _lastFlush + _policy.Quiet;
			TimeSpan stale = _firstPendingFlush + _policy.MaxStaleness;
			if (_largeChangePending)
			{
				// A slow trickle must not starve a large import forever.
				reason = SpellingRebuildReason.LargeChange;
				// A large change skips MinInterval and runs at whichever comes first, quiet or
				// stale.
				return stale < quiet ? stale : quiet;
			}
			// Quiet is normal, but the interval protects the worst case. If quiet would land inside the minimum
			// interval after a previous success, the interval governs; if maximum staleness occurs first, it
			// governs.
			TimeSpan intervalDue = _lastRebuild + _policy.MinInterval;
			// Example: last flush 10s with Quiet 5s gives 15s, but a rebuild at 0s with
			// MinInterval 60s pushes this to 60s.
			TimeSpan effectiveQuiet = quiet > intervalDue ? quiet : intervalDue;
			if (stale < effectiveQuiet)
			{
				reason = SpellingRebuildReason.Staleness;
				return stale;
			}
			reason = SpellingRebuildReason.Quiet;
			return effectiveQuiet;
		}

		private static TimeSpan? Earliest(TimeSpan? a, TimeSpan? b) =>
			a == null ? b : b == null ? a : a.Value < b.Value ? a : b;
	}
}
