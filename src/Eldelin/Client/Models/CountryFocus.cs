/*
 * Holds a country text filter that can be cloned and round-tripped through a bookmark map, plus a
 * browser that turns that filter into a library country query. save_for_bookmark writes a "type"
 * tag and writes TextFilter only when it is set. restore_from_bookmark reads TextFilter back.
 * While the broker is not ready, the browser passes NotLoggedIn to the callback and sends no
 * query.
 */
using System;
using Base;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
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
			return new CountryFocus{
				TextFilter = TextFilter,
			};
		}

		public void save_for_bookmark(Action<Zendazo.Runtime.ZendazoMap> cb)
		{
			JDictionary result = new JDictionary();

			result["type"] = "country";

			if (TextFilter != null)
				result["TextFilter"] = TextFilter;

			cb(BrooJSON.Convert(result));
		}

		public static void restore_from_bookmark(Zendazo.Runtime.ZendazoMap dd, Action<CountryFocus> cb)
		{
			JDictionary gen = BrooJSON.Convert(dd);

			CountryFocus res = new CountryFocus();

			// A missing key leaves TextFilter null, the same state it had when the bookmark was
			// saved.
			if (gen.ContainsKey("TextFilter"))
				res.TextFilter = Convert.ToString(gen["TextFilter"]);

			cb(res);
		}
	} // CountryFocus


	public class CountryBrowser : Browser<CountryLite, CountryFocus>
	{
		public CountryBrowser(RootBase root) : base(root)
		{
			HookBrokerReady();
		}

		protected override Browser<CountryLite, CountryFocus>.QueryMethodDelegate QueryMethod
		{
			get
			{
				return cb => {
					if (!_root.BrokerReady) {
						cb(Status.NotLoggedIn);
						return;
					}
					// The focus is read once, so the criteria are built from one focus object for
					// the whole query.
					var fr = Focus;
					var profileId = _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId;
					_root.Broker.Library.CountryQuery(profileId, new CountryQueryCriteria{TextFilter = fr.TextFilter}, cb);
				};
			}
		}

		protected override CountryFocus CreateDefaultFocusRequest()
		{
			return new CountryFocus();
		}
	}
}
