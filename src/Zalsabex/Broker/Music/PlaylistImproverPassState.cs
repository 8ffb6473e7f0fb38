using System;

namespace Zalsabex.Broker.Music {
	/// <summary>
	/// Immutable lifecycle state for one playlist-improver result computation.
	/// </summary>
	/// <remarks>
	/// Each transition returns a new state. A sequence number identifies the live pass,
	/// so stale work cannot mutate a newer operation.
	/// </remarks>
	internal readonly record struct PlaylistImproverPassState(
		bool Loading,
		PlaylistImproverResultsKey? PendingKey,
		bool PublishedComplete,
		int Sequence,
		bool Disposed,
		bool Revalidating,
		PlaylistImproverResultsKey? PublishedKey)
	{
		/// <summary>
		/// Initial, unpublished pass state.
		/// </summary>
		public static readonly PlaylistImproverPassState Initial =
			new PlaylistImproverPassState(
				Loading: false,
				PendingKey: null,
				PublishedComplete: false,
				Sequence: 0,
				Disposed: false,
				Revalidating: false,
				PublishedKey: null);

		/// <summary>
		/// Version of <see cref="PendingKey"/>'s item collection, or -1 without a pending key.
		/// </summary>
		public long PendingVersion => PendingKey?.ItemsVersion ?? -1;

		/// <summary>
		/// Version of the published complete result, or -1 when no complete result is published.
		/// </summary>
		public long ResultsVersion =>
			PublishedComplete ? PublishedKey?.ItemsVersion ?? -1 : -1;

		/// <summary>
		/// Whether UI should display loading; revalidation keeps current results visible.
		/// </summary>
		public bool IsLoading => Loading && !Revalidating;

		/// <summary>
		/// Whether <paramref name="sequence"/> still belongs to the live operation.
		/// </summary>
		public bool IsCurrent(int sequence) => !Disposed && sequence == Sequence;

		/// <summary>
		/// Publishes a completed pass, or preserves current results when a pass fails.
		/// A successful candidate with no rows yields no results.
		/// </summary>
		public static T ChoosePublished<T>(T current, T candidate, bool succeeded, bool keepCurrent,
				Func<T, bool> hasRows) where T : class
		{
			// A successful pass always replaces current results, so an empty success clears them
			// instead of leaving older rows in view.
			if (succeeded) return candidate is not null && hasRows(candidate) ? candidate : null;
			// A failed pass keeps current results when asked to and any exist; otherwise a partial
			// candidate with rows is still shown rather than nothing.
			return keepCurrent && current is not null ? current : candidate is not null && hasRows(candidate) ? candidate : null;
		}

		/// <summary>
		/// Reuses a loading or published key, or starts a new pass for a changed key.
		/// </summary>
		public PlaylistImproverPassDecision Sync(PlaylistImproverResultsKey key)
		{
			if (Disposed) return new PlaylistImproverPassDecision(this, PlaylistImproverPassAction.Nothing);
			// The same key already published complete, or already loading, needs no new pass. A
			// partial publish never counts, so syncing its key starts over.
			if (PublishedComplete && PublishedKey == key || Loading && PendingKey == key) {
				return new PlaylistImproverPassDecision(this, PlaylistImproverPassAction.Reuse);
			}
			return Restart(key);
		}

		/// <summary>
		/// Revalidates <paramref name="key"/> without replacing current results.
		/// </summary>
		public PlaylistImproverPassDecision Revalidate(PlaylistImproverResultsKey key)
		{
			if (Disposed) return new PlaylistImproverPassDecision(this, PlaylistImproverPassAction.Nothing);
			if (Loading && PendingKey == key) {
				return new PlaylistImproverPassDecision(this, PlaylistImproverPassAction.Reuse);
			}
			// A key other than the published one cannot be revalidated in place and gets a normal
			// restart, which also clears the complete flag.
			if (PublishedKey != key) return Restart(key);
			// PublishedComplete and PublishedKey stay as they are, so the old results remain
			// visible and IsLoading stays false while the pass runs.
			var start = this with {
				Loading = true,
				PendingKey = key,
				Sequence = Sequence + 1,
				Revalidating = true
			};
			return new PlaylistImproverPassDecision(start, PlaylistImproverPassAction.StartPass);
		}

		/// <summary>
		/// Drops pending and published results, cancelling an active pass.
		/// </summary>
		public PlaylistImproverPassDecision Invalidate()
		{
			if (Disposed) return new PlaylistImproverPassDecision(this, PlaylistImproverPassAction.Nothing);
			// With no pass running there is nothing to cancel, so Sequence stays the same.
			if (!Loading) return new PlaylistImproverPassDecision(
				this with {
					PendingKey = null,
					PublishedComplete = false,
					PublishedKey = null
				},
				PlaylistImproverPassAction.Nothing);
			// Bumping Sequence makes the cancelled pass's later Complete or Threw call stale. For
			// example, a pass started at 4 finds Sequence 5 and is discarded.
			var invalidated = this with {
				Loading = false,
				PendingKey = null,
				PublishedComplete = false,
				PublishedKey = null,
				Sequence = Sequence + 1,
				Revalidating = false
			};
			return new PlaylistImproverPassDecision(invalidated, PlaylistImproverPassAction.Cancel);
		}

		/// <summary>
		/// Begins a new pass for <paramref name="key"/>, invalidating an older pass.
		/// </summary>
		public PlaylistImproverPassDecision Restart(PlaylistImproverResultsKey key)
		{
			if (Disposed) return new PlaylistImproverPassDecision(this, PlaylistImproverPassAction.Nothing);
			// Sequence + 1 turns every earlier pass into stale work. PublishedKey is kept, so
			// Threw can still match it against PendingKey.
			var start = this with {
				Loading = true,
				PendingKey = key,
				PublishedComplete = false,
				Sequence = Sequence + 1,
				Revalidating = false
			};
			return new PlaylistImproverPassDecision(start, PlaylistImproverPassAction.StartPass);
		}

		/// <summary>
		/// Completes a pass. Stale sequences are discarded; current results are published.
		/// </summary>
		public PlaylistImproverPassDecision Complete(int sequence,
				PlaylistImproverResultsKey key, bool allSucceeded)
		{
			// Disposal or a newer Sequence both make this result stale, and the state is returned
			// unchanged.
			if (!IsCurrent(sequence)) {
				return new PlaylistImproverPassDecision(this, PlaylistImproverPassAction.Discard);
			}
			// PublishedKey is set even when allSucceeded is false. ResultsVersion then reads -1,
			// and Sync restarts the key later.
			var complete = this with {
				Loading = false,
				PendingKey = null,
				PublishedComplete = allSucceeded,
				PublishedKey = key,
				Revalidating = false
			};
			return new PlaylistImproverPassDecision(complete, PlaylistImproverPassAction.Publish);
		}

		/// <summary>
		/// Restores available state after an exception from the live operation.
		/// </summary>
		public PlaylistImproverPassDecision Threw(int sequence)
		{
			// Unlike Complete, stale or disposed callers get Nothing rather than Discard, so there
			// is nothing for them to publish or drop.
			if (Disposed || sequence != Sequence) {
				return new PlaylistImproverPassDecision(this, PlaylistImproverPassAction.Nothing);
			}
			// Equal keys mean the thrown pass was revalidating the published key, so that key
			// stays recorded. Any other pass loses the published key.
			var activeRevalidation = PendingKey == PublishedKey;
			var superseded = this with {
				Loading = false,
				PendingKey = null,
				PublishedComplete = false,
				PublishedKey = activeRevalidation ? PublishedKey : null,
				Revalidating = false
			};
			return new PlaylistImproverPassDecision(superseded,
				PlaylistImproverPassAction.Nothing);
		}

		/// <summary>
		/// Marks the state disposed and invalidates active loading/revalidation.
		/// </summary>
		public PlaylistImproverPassDecision Dispose()
		{
			// Sequence is left as it is, and IsCurrent rejects every later completion through the
			// Disposed flag alone.
			var disposed = this with {
				Disposed = true,
				Loading = false,
				Revalidating = false
			};
			return new PlaylistImproverPassDecision(disposed, PlaylistImproverPassAction.Nothing);
		}
	}
}
