/*
 * Browses tags through a library query whose criteria fall back to the current profile. It also
 * summarises how the selected items share tags.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
	public class TagBrowser : Browser<Tag, TagFocus>
	{
		public TagBrowser(RootBase root) : base(root)
		{
			HookBrokerReady();
		}

		public TagQueryCriteria ToQueryCriteria()
		{
			var c = Focus.ToQueryCriteria();

			// An empty profile requirement is replaced by the current profile. A focus that
			// already names profiles keeps them.
			if (c.RequireProfiles.Count == 0)
				c.RequireProfiles.Add(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId);

			return c;
		}

		protected override Browser<Tag, TagFocus>.QueryMethodDelegate QueryMethod
		{
			get
			{
				return cb => {
					if (!_root.BrokerReady) {
						cb(Base.Status.NotLoggedIn);
						return;
					}
					_root.Broker.Library.TagQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), res => cb(res));
				};
			}
		}

		protected override TagFocus CreateDefaultFocusRequest()
		{
			return new TagFocus();
		}

		public IList<TagRet> property_selection_tags {
			get {
				var counts = new Dictionary<TagLite, int>();

				// Counts, for each tag, how many selected items carry it.
				foreach (var x in SelectedItems) {
					foreach (var t in x.Tags) {
						int num;
						if (!counts.TryGetValue(t, out num))
							num = 0;
						counts[t] = ++num;
					}
				}

				return counts
					.Select(kvp => new TagRet{
						Tag = kvp.Key,
						Selected = kvp.Value == Count ? "All" : "Some",
					})
					.ToList();
			}
		}
	}
}
