/*
 * Browses tracks through the library's track query and keeps a TrackFocusStats object built from
 * the same criteria. Hidden tracks are included according to the ShowHidden setting.
 */
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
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
		var crit	= Focus.ToQueryCriteria();
		// IncludeHidden is read from ShowHidden each time the criteria are built, so the setting
		// in force at query time is used.
		crit.IncludeHidden	= RootBase.Instance.ShowHidden;
		return crit;
	}

	protected override QueryMethodDelegate QueryMethod
	{
		get { return cb => {
			if (!_root.BrokerReady) {
				cb(Status.NotLoggedIn);
				return;
			}
			_root.Broker.Library.TrackQuery(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ToQueryCriteria(),
				cb
				);
			// On each query the existing stats are reset with the new criteria, and they are
			// created only on the first query.
			if (_stats is not null) {
				_stats.Init(ToQueryCriteria());
			} else {
				_stats	= new TrackFocusStats(_root, ToQueryCriteria());
			}
		};}
	}

	protected override TrackFocus CreateDefaultFocusRequest() { return new TrackFocus { }; }

	public override void Discard()
	{
		// The stats are disposed and cleared before base.Discard runs, so property_stats returns
		// null afterwards.
		if (_stats is not null) {
			_stats.Dispose();
			_stats	= null;
		}

		base.Discard();
	}

	public TrackFocusStats property_stats { get { return _stats; } }
}
}
