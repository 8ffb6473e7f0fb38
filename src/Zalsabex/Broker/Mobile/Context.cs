using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Mobile {
	/// <summary>
	/// Per-request state. SentMetadataObjects and the cached sort environment live only as long as
	/// this context.
	/// </summary>
	public class Context {
		public State State { get; private set; }
		public Root Api { get; private set; }

		private Sooid? _profileid;
		/// <summary>
		/// Throws when the context was built without a profile; the Profile property behaves the
		/// same way.
		/// </summary>
		public Sooid ProfileId
		{
			get
			{
				if (!_profileid.HasValue)
					throw new InvalidOperationException("this context has no profile");
				return _profileid.Value;
			}
		}

		private Profile _profile;
		/// <summary>
		/// Null for a context built with a profile id when there is no account: the library's
		/// readers of a profile take null as no profile.
		/// </summary>
		public Profile Profile
		{
			get
			{
				if (!_profileid.HasValue)
					throw new InvalidOperationException("this context has no profile");
				return _profile;
			}
		}

		public HashSet<long> SentMetadataObjects { get; } = new HashSet<long>();

		public Context(State state) {
			State = state;
			Api = state.ApiRoot;
		}

		public Context(State state, Sooid profileid) : this(state)
		{
			_profileid = profileid;
			// First throws when the account has no profile with this id; with no account there is no
			// profile, as the library's other readers of the account's profiles take it.
			_profile = (Profile)state.Accounts.Account?.Profiles.Where(x => x.ProfileId == profileid).First();
		}

		/// <summary>
		/// The sort environment is cached together with the settings it was built from, so a change
		/// of settings can be detected.
		/// </summary>
		internal SortEnv CachedSortEnv = null;
		internal BrowseSettings CachedSortEnvSettings = null;
	}
}
