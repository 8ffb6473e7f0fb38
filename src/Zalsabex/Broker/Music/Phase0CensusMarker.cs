using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// The persisted record that a census epoch was already completed and accepted:
	/// the suppression authority behind the one automatic run per census
	/// epoch.
	///
	/// It carries the append-only history of completions, with the most recent
	/// completed epoch kept separately as LastEpoch.
	/// </summary>
	internal sealed class Phase0CensusMarker
	{
		public Phase0CensusMarkerState State { get; }

		/// <summary>
		/// The most recent completed epoch. Meaningful only when State is
		/// Present; an Absent or Unreadable marker has no completions to report.
		/// </summary>
		public int LastEpoch { get; }

		/// <summary>Every completed epoch in the marker, oldest to newest.</summary>
		public IReadOnlyList<Phase0CensusCompletion> History { get; }

		private Phase0CensusMarker(Phase0CensusMarkerState state, int last_epoch, IReadOnlyList<Phase0CensusCompletion> history)
		{
			State = state;
			LastEpoch = last_epoch;
			// A null history becomes an empty list, so History is never null even for Absent and
			// Unreadable markers.
			History = history ?? Array.Empty<Phase0CensusCompletion>();
		}

		public static Phase0CensusMarker Absent()
		{
			// LastEpoch is zero here only as a filler; ProvesCompletedAt checks State first, so
			// epoch 0 is never proven by an Absent marker.
			return new Phase0CensusMarker(Phase0CensusMarkerState.Absent, 0, null);
		}

		public static Phase0CensusMarker Unreadable()
		{
			return new Phase0CensusMarker(Phase0CensusMarkerState.Unreadable, 0, null);
		}

		public static Phase0CensusMarker Present(int last_epoch, IReadOnlyList<Phase0CensusCompletion> history)
		{
			return new Phase0CensusMarker(Phase0CensusMarkerState.Present, last_epoch, history);
		}

		/// <summary>
		/// True if the most recent completed epoch in a usable marker is this epoch.
		/// An Absent or Unreadable marker proves nothing, which is exactly the
		/// fail-retry rule: when the marker cannot be read, the epoch is treated as
		/// still due.
		/// </summary>
		public bool ProvesCompletedAt(int epoch)
		{
			// Comparing with LastEpoch alone means an epoch found only deeper in History does not
			// count; moving to a newer epoch and back makes the older one due again.
			return State == Phase0CensusMarkerState.Present && LastEpoch == epoch;
		}
	}
}
