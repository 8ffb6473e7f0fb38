/*
 * Holds the filter state for browsing credit roles, plus a browser that queries the library with
 * it. The focus keeps a text filter and an optional performer list. The browser orders the roles
 * by precedence relative to those performers and asks for unreferenced roles too. Only the text
 * filter goes through Clone and the bookmark map, so Performers is lost on both paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
public class CreditRoleFocus : ICloneable
{
	public string TextFilter { get; set; }

	public object method_clone()
	{
		return Clone();
	}

	public object Clone()
	{
		return new CreditRoleFocus { TextFilter = TextFilter };
	}

	public IList<PerformerLite> Performers { get; set; }
	public IList<PerformerLite> property_performers
	{
		get { return Performers; }
		set
		{
			// FakePerformer entries are dropped, so a list holding two real performers and one
			// fake one is stored as the two real ones. A null value stays null.
			Performers = value?.Where(x => x is not FakePerformer).ToList();
		}
	}

	public void save_for_bookmark(Action<ZendazoMap> cb)
	{
		JDictionary dd = new JDictionary();
		dd["type"]	= "creditrole";
		if (TextFilter is not null) { dd["TextFilter"]	= (object)TextFilter; }
		cb(BrooJSON.Convert(dd));
	}

	public static void restore_from_bookmark(ZendazoMap dd, Action<CreditRoleFocus> cb)
	{
		var src = BrooJSON.Convert(dd);
		var focus	= new CreditRoleFocus();
		if (src.ContainsKey("TextFilter")) { focus.TextFilter     = Convert.ToString(src["TextFilter"]); }
			cb(focus);
	}
}

public class CreditRoleBrowser : Browser<CreditRoleLite, CreditRoleFocus>
{
	public CreditRoleBrowser(RootBase root) : base(root)
	{
		HookBrokerReady();
	}

	protected override QueryMethodDelegate QueryMethod
	{
		get { return cb => {
			// A broker that is not ready ends the query at once with Status.NotLoggedIn.
			if (!_root.BrokerReady) {
				cb(Status.NotLoggedIn);
				return;
			}
			var focus	= Focus;
			var profile	= _root.Broker.Accounts.Account.GetCurrentProfile();
			_root.Broker.Library.CreditRoleQuery(profile.ProfileId, new CreditRoleQueryCriteria {
				Ordering = new CreditRoleQueryOrdering
				{
					Ordering = CreditRoleOrdering.Precedence,
					Performers = focus.Performers,
				},
				TextFilter	= focus.TextFilter,
				IncludeUnreferenced = true // We want everything seeing as we are browsing the role library in the roles app
				}, cb);
		};}
	}

	protected override CreditRoleFocus CreateDefaultFocusRequest() { return new CreditRoleFocus { }; }
}
}
