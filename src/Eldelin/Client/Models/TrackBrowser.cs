/*
 * Browses tracks through a library query whose criteria add the global show-hidden setting to the
 * focus criteria. Each query also passes those criteria to a TrackFocusStats object. That object
 * is created on the first query, re-initialised on later ones, and disposed by Discard.
 */
using Base;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
	public class TrackBrowser : Browser<TrackLite, TrackFocus>
	{
		private TrackFocusStats _stats;

		public TrackBrowser(RootBase root) : base(root)
		{
			HookBrokerReady();
			HookShowHidden();
		}

		public TrackQueryCriteria ToQueryCriteria()
		{
			var x = Focus.ToQueryCriteria();
			x.IncludeHidden = RootBase.Instance.ShowHidden;
			return x;
		}

		protected override Browser<TrackLite, TrackFocus>.QueryMethodDelegate QueryMethod
		{
			get
			{
				return cb => {
					if (!_root.BrokerReady) {
						cb(Status.NotLoggedIn);
						return;
					}
					_root.Broker.Library.TrackQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), cb);
					// property_stats stays null until the first query made while the broker is
					// ready.
					if (_stats == null)
						_stats = new TrackFocusStats(_root, ToQueryCriteria());
					else
						_stats.Init(ToQueryCriteria());
				};
			}
		}

		protected override TrackFocus CreateDefaultFocusRequest()
		{
			return new TrackFocus();
		}

		public override void Discard()
		{
			if (_stats != null) {
				_stats.Dispose();
				_stats = null;
			}

			base.Discard();
		}

		public TrackFocusStats property_stats { get { return _stats; } }
	}
}
