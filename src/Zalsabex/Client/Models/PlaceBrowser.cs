/*
 * Holds the filter state for browsing places and a browser that queries the library with it.
 * PlaceFocus saves its text filter into a bookmark map tagged "place" and restores it from one. On
 * each query, PlaceBrowser checks that the broker is ready, then passes the current profile's id
 * and the text filter to the library's place query.
 */
using System;

using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
public class PlaceFocus : ICloneable
{
	public string TextFilter { get; set; }

	public object method_clone()
	{
		return Clone();
	}

	public object Clone()
	{
		return new PlaceFocus { TextFilter = TextFilter };
	}

	public void save_for_bookmark(Action<ZendazoMap> cb)
	{
		JDictionary dd = new JDictionary();
		dd["type"]	= "place";
		// The key is written only when a filter is set, so a bookmark without one restores
		// TextFilter as null.
		if (TextFilter is not null) { dd["TextFilter"]	= (object)TextFilter; }
		cb(BrooJSON.Convert(dd));
	}

	public static void restore_from_bookmark(ZendazoMap dd, Action<PlaceFocus> cb)
	{
		var src = BrooJSON.Convert(dd);
		var focus	= new PlaceFocus();
		if (src.ContainsKey("TextFilter")) { focus.TextFilter     = Convert.ToString(src["TextFilter"]); }
			cb(focus);
	}
}

public class PlaceBrowser : Browser<PlaceLite, PlaceFocus>
{
	public PlaceBrowser(RootBase root) : base(root)
	{
		HookBrokerReady();
	}

	protected override QueryMethodDelegate QueryMethod
	{
		get { return cb => {
			// A broker that is not ready answers the callback with Status.NotLoggedIn and sends no
			// query.
			if (!_root.BrokerReady) {
				cb(Status.NotLoggedIn);
				return;
			}
			var focus	= Focus;
			var profile	= _root.Broker.Accounts.Account.GetCurrentProfile();
			_root.Broker.Library.PlaceQuery(profile.ProfileId, new PlaceQueryCriteria {
				TextFilter	= focus.TextFilter,
				}, cb);
		};}
	}

	protected override PlaceFocus CreateDefaultFocusRequest() { return new PlaceFocus { }; }
}
}
