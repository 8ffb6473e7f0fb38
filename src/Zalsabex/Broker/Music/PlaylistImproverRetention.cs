namespace Zalsabex.Broker.Music {
	/// <summary>
	/// Retention/helper lifecycle state for playlist-improver source state.
	/// </summary>
	/// <remarks>
	/// This state is separate from the result-pass state.
	/// </remarks>
	internal readonly record struct PlaylistImproverRetention(
		bool Active,
		bool HelperExists,
		long Generation)
	{
		/// <summary>
		/// Initial, inactive retention state.
		/// </summary>
		public static readonly PlaylistImproverRetention Initial =
			new(false, false, 0);

		/// <summary>
		/// Activates retention and advances the generation.
		/// </summary>
		public PlaylistImproverRetentionDecision Activate()
		{
			// Already active with a helper means there is nothing to do and the generation does
			// not move.
			if (Active && HelperExists) return new PlaylistImproverRetentionDecision(this, PlaylistImproverRetentionAction.Nothing);
			var next = this with {
				Active = true,
				Generation = Generation + 1
			};
			// An existing helper is revalidated. Otherwise Refresh creates one, since next is
			// active.
			return HelperExists
				? new PlaylistImproverRetentionDecision(next, PlaylistImproverRetentionAction.RevalidateHelper)
				: Refresh(next);
		}

		/// <summary>
		/// Releases active retention and advances the generation so unused helpers can expire.
		/// </summary>
		public PlaylistImproverRetentionDecision Release()
		{
			var next = this with {
				Active = false,
				Generation = Generation + 1
			};
			return new PlaylistImproverRetentionDecision(next, HelperExists
				? PlaylistImproverRetentionAction.StartRetentionTimer
				: PlaylistImproverRetentionAction.Nothing);
		}

		/// <summary>
		/// Handles source-reference changes by releasing retention once no references remain.
		/// </summary>
		public PlaylistImproverRetentionDecision RefsChanged(int refTotal)
		{
			// Release runs only when the reference count reaches zero or below while retention is
			// active, so repeated zero counts are ignored.
			if (refTotal > 0 || !Active) return new PlaylistImproverRetentionDecision(this, PlaylistImproverRetentionAction.Nothing);
			return Release();
		}

		/// <summary>
		/// Handles source-item changes.
		/// </summary>
		public PlaylistImproverRetentionDecision ItemsChanged()
		{
			// An active state, or one without a helper, goes through Refresh: sync or create when
			// active, and nothing when inactive.
			if (Active || !HelperExists) return Refresh(this);
			// An inactive helper is disposed at once instead of being refreshed. Bumping
			// Generation makes any pending Expired call for it stale.
			var expired = this with {
				HelperExists = false,
				Generation = Generation + 1
			};
			return new PlaylistImproverRetentionDecision(expired, PlaylistImproverRetentionAction.DisposeHelper);
		}

		/// <summary>
		/// Expires a helper only when the generation still matches retention state.
		/// </summary>
		public PlaylistImproverRetentionDecision Expired(long generation)
		{
			// A stale generation means Activate, Release, ItemsChanged or Delete ran after the
			// expiry was scheduled. For example, an expiry scheduled at 3 is ignored once
			// Generation is 4.
			if (Active || generation != Generation) {
				return new PlaylistImproverRetentionDecision(this, PlaylistImproverRetentionAction.Nothing);
			}
			var expired = this with {
				HelperExists = false
			};
			return new PlaylistImproverRetentionDecision(expired, PlaylistImproverRetentionAction.DisposeHelper);
		}

		/// <summary>
		/// Removes retention state and disposes any helper.
		/// </summary>
		public PlaylistImproverRetentionDecision Delete()
		{
			// Generation advances even without a helper, so outstanding expiry callbacks become
			// stale.
			var deleted = this with {
				Active = false,
				Generation = Generation + 1,
				HelperExists = false
			};
			return new PlaylistImproverRetentionDecision(deleted, HelperExists
				? PlaylistImproverRetentionAction.DisposeHelper
				: PlaylistImproverRetentionAction.Nothing);
		}

		/// <summary>
		/// This reads the given state, not this, so Activate can pass in its already-advanced next
		/// state.
		/// </summary>
		private PlaylistImproverRetentionDecision Refresh(PlaylistImproverRetention state)
		{
			if (!state.Active) return new PlaylistImproverRetentionDecision(state, PlaylistImproverRetentionAction.Nothing);
			if (!state.HelperExists) {
				var helper = state with {
					HelperExists = true
				};
				return new PlaylistImproverRetentionDecision(helper, PlaylistImproverRetentionAction.CreateHelper);
			}
			return new PlaylistImproverRetentionDecision(state, PlaylistImproverRetentionAction.SyncHelper);
		}
	}

	internal readonly record struct PlaylistImproverRetentionDecision(
		PlaylistImproverRetention State,
		PlaylistImproverRetentionAction Action);
}
