/*
 * Holds a credit-role text filter and an optional performer list, plus a browser that queries
 * credit roles from the library using both. Clone and the bookmark methods carry TextFilter. The
 * performer list is used in the query ordering. While the broker is not ready, the browser passes
 * NotLoggedIn to the callback and sends no query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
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
			return new CreditRoleFocus{
				TextFilter = TextFilter,
			};
		}

		public IList<PerformerLite> Performers { get; set; }

		public IList<PerformerLite> property_performers {
			get { return Performers; }
			// Every FakePerformer is dropped and the rest is stored as a new list. A null value
			// stores null, so the query ordering then gets null Performers.
			set {
				Performers = value == null ? null : value.Where(x => !(x is FakePerformer)).ToList();
			}
		}

		public void save_for_bookmark(Action<Zendazo.Runtime.ZendazoMap> cb)
		{
			JDictionary result = new JDictionary();

			result["type"] = "creditrole";

			if (TextFilter != null)
				result["TextFilter"] = TextFilter;

			cb(BrooJSON.Convert(result));
		}

		public static void restore_from_bookmark(Zendazo.Runtime.ZendazoMap dd, Action<CreditRoleFocus> cb)
		{
			JDictionary gen = BrooJSON.Convert(dd);

			CreditRoleFocus res = new CreditRoleFocus();

			if (gen.ContainsKey("TextFilter"))
				res.TextFilter = Convert.ToString(gen["TextFilter"]);

			cb(res);
		}
	} // CreditRoleFocus


	public class CreditRoleBrowser : Browser<CreditRoleLite, CreditRoleFocus>
	{
		public CreditRoleBrowser(RootBase root) : base(root)
		{
			HookBrokerReady();
		}

		protected override Browser<CreditRoleLite, CreditRoleFocus>.QueryMethodDelegate QueryMethod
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
					// Results are ordered randomly, with the focus performers attached to the
					// ordering. Roles are returned even when nothing references them.
					_root.Broker.Library.CreditRoleQuery(profileId, new CreditRoleQueryCriteria{
						Ordering = new CreditRoleQueryOrdering{
							Ordering = CreditRoleOrdering.Random,
							Performers = fr.Performers,
						},
						TextFilter = fr.TextFilter,
						IncludeUnreferenced = true,
					}, cb);
				};
			}
		}

		protected override CreditRoleFocus CreateDefaultFocusRequest()
		{
			return new CreditRoleFocus();
		}
	}
}
