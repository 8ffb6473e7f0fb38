using System;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// One evaluation's worth of gate state. Built where the evaluation happens so
	/// it always matches the decision actually made, never a second read of a
	/// marker that could have changed in between.
	/// </summary>
	internal readonly struct Phase0CensusRunPlan
	{
		public Phase0CensusRunDecision Decision { get; }

		/// <remarks>
		/// default when the decision was made before the gate was captured.
		/// <c>default(Phase0CensusGate)</c> is safe to carry here: its
		/// <c>Enabled</c> is false.
		/// </remarks>
		public Phase0CensusGate Gate { get; }
		public int? PreviousEpoch { get; }
		public long LibraryTrackCount { get; }

		public Phase0CensusRunPlan(
			Phase0CensusRunDecision decision,
			Phase0CensusGate gate,
			int? previous_epoch,
			long library_track_count = 0)
		{
			Decision = decision;
			Gate = gate;
			PreviousEpoch = previous_epoch;
			LibraryTrackCount = library_track_count;
		}

		public static Phase0CensusRunPlan Skip(Phase0CensusRunDecision decision, int? previous_epoch = null)
		{
			// default(Phase0CensusGate) has Target null, not "stable", because the constructor
			// never ran.
			return new Phase0CensusRunPlan(decision, default(Phase0CensusGate), previous_epoch);
		}

		public bool ShouldRun
		{
			get { return Decision == Phase0CensusRunDecision.Run; }
		}
	}

	/// <summary>
	/// The pre-run decision for the background census, in full: where the
	/// user's background scheduling, the library load state and the census
	/// policy all meet, producing one verdict with one reason.
	///
	/// Evaluation order is deliberate: scheduling enabled first, then the
	/// window, then library load state, then the gate and the marker.
	///
	/// The library-loaded check is a snapshot taken at evaluation time, not a
	/// held handle for the pass.
	/// </summary>
	internal sealed class Phase0CensusRunGate
	{
		private readonly IPhase0CensusSchedule _schedule;
		private readonly IPhase0CensusMarkerStore _store;
		private readonly Func<bool> _library_loading;
		private readonly Func<Phase0CensusGate> _capture;
		private readonly Func<long> _library_track_count;
		// The library this gate runs for; the gate itself when none was given.
		private readonly object _library_identity;

		/// <summary>The library this gate runs for.</summary>
		internal object LibraryIdentity
		{
			get { return _library_identity; }
		}

		// Without a track count source the plan reports zero tracks.
		public Phase0CensusRunGate(
			IPhase0CensusSchedule schedule,
			IPhase0CensusMarkerStore store,
			Func<bool> library_loading,
			Func<Phase0CensusGate> capture,
			Func<long> library_track_count = null,
			object library_identity = null)
		{
			_schedule = schedule;
			_store = store;
			_library_loading = library_loading;
			_capture = capture;
			_library_track_count = library_track_count ?? (() => 0);
			// Falling back to this means two gates made without an identity never collide in
			// Phase0CensusInFlight.
			_library_identity = library_identity ?? this;
		}

		public Phase0CensusRunPlan Decide()
		{
			if (! _schedule.SchedulingEnabled)
				return Phase0CensusRunPlan.Skip(Phase0CensusRunDecision.SchedulingDisabled);
			if (! _schedule.IsWithinWindow)
				return Phase0CensusRunPlan.Skip(Phase0CensusRunDecision.OutsideWindow);
			// Skipping while the library is still loading keeps the census from counting a partial
			// library.
			if (_library_loading())
				return Phase0CensusRunPlan.Skip(Phase0CensusRunDecision.LibraryLoading);

			Phase0CensusGate gate = _capture();
			// The marker is read once, and that single read feeds both previous_epoch and the
			// decision.
			Phase0CensusMarker marker = _store.Read();
			// An Unreadable marker reports no previous epoch, the same as an Absent one.
			int? previous_epoch = marker.State == Phase0CensusMarkerState.Present
					? (int?)marker.LastEpoch
					: null;

			if (! gate.Enabled)
				return new Phase0CensusRunPlan(Phase0CensusRunDecision.Disabled, gate, previous_epoch);

			if (! gate.ShouldRun(marker))
				return new Phase0CensusRunPlan(Phase0CensusRunDecision.AlreadyCompleted, gate, previous_epoch);

			return new Phase0CensusRunPlan(
					Phase0CensusRunDecision.Run,
					gate,
					previous_epoch,
					_library_track_count());
		}
	}
}
