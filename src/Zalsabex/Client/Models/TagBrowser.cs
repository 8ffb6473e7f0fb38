/*
 * Browses tags through the library's tag query and sums up the tags on the selected items. When
 * the focus names no profiles, the query criteria fall back to the current profile.
 */
using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
public class TagBrowser : Browser<Tag, TagFocus>
{
	public TagBrowser(RootBase root) : base(root)
	{
		HookBrokerReady();
	}

	public TagQueryCriteria ToQueryCriteria()
	{
		var crit	= Focus.ToQueryCriteria();
		// An empty RequireProfiles list is filled with the current profile's id, so the query is
		// never sent without a profile.
		if (crit.RequireProfiles.Count == 0) {
			crit.RequireProfiles.Add(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId);
		}
		return crit;
	}

	protected override QueryMethodDelegate QueryMethod
	{
		get { return cb => {
			if (!_root.BrokerReady) {
				cb(Status.NotLoggedIn);
				return;
			}
			_root.Broker.Library.TagQuery(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ToQueryCriteria(),
				res => {
					cb(res);
				}
				);
		};}
	}

	protected override TagFocus CreateDefaultFocusRequest() { return new TagFocus { }; }

	public IList<TagRet> property_selection_tags
	{
		get {
			// Counts, for each tag, how many selected items carry it. With Count at 3, a tag on
			// all 3 items is "All" and a tag on 2 of them is "Some".
			var tags	= new Dictionary<TagLite, int>();
			foreach (var elem in SelectedItems) {
				foreach (var tag in elem.Tags) {
					int count;
					if (!tags.TryGetValue(tag, out count)) {
						count	= 0;
					}
					tags[tag]    = ++count;
				}
			}

			return tags.Select(kvp => new TagRet {
				Tag	= kvp.Key,
				Selected	= kvp.Value == Count ? "All" : "Some",
			}).ToList();
		}
	}
}
}
