/*
 * Holds the filter state for browsing countries and a browser that turns that state into a broker
 * country query. CountryFocus saves its text filter into a bookmark map tagged "country" and
 * rebuilds it from one. On each query, CountryBrowser checks that the broker is ready, then sends
 * the current profile's id and the focus text filter to the library's country query.
 */
using System;

using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
public class CountryFocus : ICloneable
{
	public string TextFilter { get; set; }

	public object method_clone()
	{
		return Clone();
	}

	public object Clone()
	{
		return new CountryFocus { TextFilter = TextFilter };
	}

	public void save_for_bookmark(Action<ZendazoMap> cb)
	{
		JDictionary dd = new JDictionary();
		dd["type"]	= "country";
		// The key is written only when a filter is set, so restoring such a bookmark leaves
		// TextFilter null.
		if (TextFilter is not null) { dd["TextFilter"]	= (object)TextFilter; }
		cb(BrooJSON.Convert(dd));
	}

	public static void restore_from_bookmark(ZendazoMap dd, Action<CountryFocus> cb)
	{
		var src = BrooJSON.Convert(dd);
		var focus	= new CountryFocus();
		if (src.ContainsKey("TextFilter")) { focus.TextFilter     = Convert.ToString(src["TextFilter"]); }
			cb(focus);
	}
}

public class CountryBrowser : Browser<CountryLite, CountryFocus>
{
	public CountryBrowser(RootBase root) : base(root)
	{
		HookBrokerReady();
	}

	protected override QueryMethodDelegate QueryMethod
	{
		get { return cb => {
			// When the broker is not ready, the callback gets Status.NotLoggedIn and no query is
			// sent.
			if (!_root.BrokerReady) {
				cb(Status.NotLoggedIn);
				return;
			}
			var focus	= Focus;
			var profile	= _root.Broker.Accounts.Account.GetCurrentProfile();
			_root.Broker.Library.CountryQuery(profile.ProfileId, new CountryQueryCriteria {
				TextFilter	= focus.TextFilter,
				}, cb);
		};}
	}

	protected override CountryFocus CreateDefaultFocusRequest() { return new CountryFocus { }; }
}
}
