/*
 * Holds a place text filter that can be cloned and saved to or restored from a bookmark map under
 * the type "place". The filter is stored only when it is non-null and read back only when its key
 * exists. The browser turns the filter into a library place query for the current profile, or
 * reports NotLoggedIn while the broker is not ready.
 */
using System;
using Base;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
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
			return new PlaceFocus{
				TextFilter = TextFilter,
			};
		}

		public void save_for_bookmark(Action<Zendazo.Runtime.ZendazoMap> cb)
		{
			JDictionary result = new JDictionary();

			result["type"] = "place";

			if (TextFilter != null)
				result["TextFilter"] = TextFilter;

			cb(BrooJSON.Convert(result));
		}

		public static void restore_from_bookmark(Zendazo.Runtime.ZendazoMap dd, Action<PlaceFocus> cb)
		{
			JDictionary gen = BrooJSON.Convert(dd);

			PlaceFocus res = new PlaceFocus();

			// A bookmark without the key yields a focus with no text filter.
			if (gen.ContainsKey("TextFilter"))
				res.TextFilter = Convert.ToString(gen["TextFilter"]);

			cb(res);
		}
	} // PlaceFocus


	public class PlaceBrowser : Browser<PlaceLite, PlaceFocus>
	{
		public PlaceBrowser(RootBase root) : base(root)
		{
			HookBrokerReady();
		}

		protected override Browser<PlaceLite, PlaceFocus>.QueryMethodDelegate QueryMethod
		{
			get
			{
				return cb => {
					if (!_root.BrokerReady) {
						cb(Status.NotLoggedIn);
						return;
					}
					var fr = Focus;
					var profileId = _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId;
					_root.Broker.Library.PlaceQuery(profileId, new PlaceQueryCriteria{TextFilter = fr.TextFilter}, cb);
				};
			}
		}

		protected override PlaceFocus CreateDefaultFocusRequest()
		{
			return new PlaceFocus();
		}
	}
}
