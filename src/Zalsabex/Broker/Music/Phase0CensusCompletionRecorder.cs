using Base;
using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Records that a census epoch was completed and accepted, so that the gate
	/// can keep the automatic collector from running again at that epoch.
	///
	/// A completion is recorded only when the report was accepted: any other
	/// outcome is retried on a later startup.
	/// </summary>
	internal sealed class Phase0CensusCompletionRecorder
	{
		private readonly IPhase0CensusMarkerStore _store;
		private readonly Func<DateTime> _now;
		private readonly IPhase0CensusLogger _log;

		public Phase0CensusCompletionRecorder(IPhase0CensusMarkerStore store)
			: this(store, () => DateTime.UtcNow, new BasePhase0CensusLogger()) { }

		public Phase0CensusCompletionRecorder(IPhase0CensusMarkerStore store, Func<DateTime> now)
			: this(store, now, new BasePhase0CensusLogger()) { }

		public Phase0CensusCompletionRecorder(IPhase0CensusMarkerStore store, Func<DateTime> now, IPhase0CensusLogger log)
		{
			_store = store;
			_now = now;
			_log = log;
		}

		/// <summary>
		/// Calls <paramref name="submit"/> and, only if it returns true, records
		/// the epoch as completed. A false result leaves the marker untouched, so
		/// the next startup still sees the epoch as incomplete and tries again.
		///
		/// The marker is re-read after the write rather than trusting that no
		/// exception means it landed.
		/// </summary>
		public bool SubmitThenMark(int epoch, Func<bool> submit)
		{
			// An exception from submit escapes before any marker write, so the epoch stays due.
			bool accepted = submit();
			if (! accepted)
			{
				_log.Info("[phase0census] submission failed at epoch " + epoch + ", marker left unwritten so the next run retries");
				return false;
			}

			DateTime completed_utc = _now();
			// Exceptions from Write are not caught here and reach the caller; only the read-back
			// is guarded.
			_store.Write(epoch, completed_utc);

			bool persisted = _Persisted(epoch);
			if (! persisted)
			{
				// The report was accepted but nothing that proves completion is
				// readable back.
				_log.Warning("[phase0census] marker write FAILED at epoch " + epoch + ", core will resubmit on next start");
				return false;
			}

			_log.Info("[phase0census] success: marker written at epoch " + epoch);
			return true;
		}

		private bool _Persisted(int epoch)
		{
			try
			{
				// Proof means latest_epoch equals this epoch, so a concurrent write of another
				// epoch also reads as not persisted.
				return _store.Read().ProvesCompletedAt(epoch);
			}
			catch (Exception)
			{
				// A read that throws proves nothing, which is the retry rule.
				return false;
			}
		}
	}
}
