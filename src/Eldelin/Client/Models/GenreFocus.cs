/*
 * Holds genre browsing criteria, plus a browser that asks the library for genres by name in the
 * current UI language and then rebuilds the flat result into tree order on the client. Parent,
 * level and in-use limits go to the server query. The text filter is applied locally in
 * _TransformList, against either the raw genre name or its localization in TextFilterLanguage.
 * Each criterion is saved to a bookmark only when it is set and restored only when its key is
 * present, so unset values stay null through a round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
	public class GenreFocus : ICloneable
	{
		private string _textFilterLanguage;

		public string TextFilter { get; set; }

		public string TextFilterLanguage { get { return _textFilterLanguage; } set { _textFilterLanguage = value; } }
		public int? MaximumLevel { get; set; }
		public string LimitToParent { get; set; }
		public bool? RequireInUse { get; set; }
		public bool? RequireDirectlyInUse { get; set; }

		public object method_clone()
		{
			return Clone();
		}

		public object Clone()
		{
			return new GenreFocus{
				TextFilter = TextFilter,
				TextFilterLanguage = TextFilterLanguage,
				MaximumLevel = MaximumLevel,
				LimitToParent = LimitToParent,
				RequireInUse = RequireInUse,
				RequireDirectlyInUse = RequireDirectlyInUse,
			};
		}

		public void save_for_bookmark(Action<Zendazo.Runtime.ZendazoMap> cb)
		{
			JDictionary result = new JDictionary();

			result["type"] = "genre";

			if (LimitToParent != null)
				result["LimitToParent"] = LimitToParent;

			if (RequireInUse != null)
				result["RequireInUse"] = RequireInUse;

			if (RequireDirectlyInUse != null)
				result["RequireDirectlyInUse"] = RequireDirectlyInUse;

			if (MaximumLevel != null)
				result["MaximumLevel"] = MaximumLevel;

			if (TextFilter != null)
				result["TextFilter"] = TextFilter;

			if (TextFilterLanguage != null)
				result["TextFilterLanguage"] = TextFilterLanguage;

			cb(BrooJSON.Convert(result));
		}

		public static void restore_from_bookmark(Zendazo.Runtime.ZendazoMap dd, Action<GenreFocus> cb)
		{
			JDictionary gen = BrooJSON.Convert(dd);

			GenreFocus res = new GenreFocus();

			if (gen.ContainsKey("LimitToParent"))
				res.LimitToParent = Convert.ToString(gen["LimitToParent"]);

			// Convert.ToBoolean and Convert.ToInt32 throw when a stored value cannot be converted,
			// such as a non-numeric string.
			if (gen.ContainsKey("RequireInUse"))
				res.RequireInUse = Convert.ToBoolean(gen["RequireInUse"]);

			if (gen.ContainsKey("RequireDirectlyInUse"))
				res.RequireDirectlyInUse = Convert.ToBoolean(gen["RequireDirectlyInUse"]);

			if (gen.ContainsKey("MaximumLevel"))
				res.MaximumLevel = Convert.ToInt32(gen["MaximumLevel"]);

			if (gen.ContainsKey("TextFilter"))
				res.TextFilter = Convert.ToString(gen["TextFilter"]);

			if (gen.ContainsKey("TextFilterLanguage"))
				res.TextFilterLanguage = Convert.ToString(gen["TextFilterLanguage"]);

			cb(res);
		}
	} // GenreFocus


	public class GenreBrowser : Browser<GenreLite, GenreFocus>
	{
		public GenreBrowser(RootBase root) : base(root)
		{
			HookBrokerReady();
		}

		protected override IReadOnlyList<Element> _TransformList(IReadOnlyList<Element> elems, out bool changed)
		{
			var language = _root.Broo.CurrentLanguage?.Tag;
			// Sort labels use the UI language unless a text filter is active. In that case they
			// use TextFilterLanguage, even when it is null.
			var filterLang = language;
			IEnumerable<Element> filteredElements = elems;
			if (Focus.TextFilter != null) {
				filterLang = Focus.TextFilterLanguage;
				var textFilter = RootBase.Instance.method_make_filter_key(Focus.TextFilter);
				filteredElements = elems.Where(g =>
				{
					var n = Focus.TextFilterLanguage == null ? g.Data.Name : LocalizationDict.Instance.LookupLocalizedTerm(Focus.TextFilterLanguage, "genre", g.Data.Name, false);
					return RootBase.Instance.constmethod_filter_match(textFilter, n);
				});
			}

			// Each matching genre is collected together with every ancestor up to the root, so a
			// deep match still shows under its parents. The map keeps the original element for
			// each genre that came back from the query.
			var r = new HashSet<GenreLite>();
			var map = new Dictionary<GenreLite, Element>();

			foreach (var x in filteredElements) {
				map[x.Data] = x;
				var gg = x.Data;
				while (gg != null) {
					r.Add(gg);
					gg = gg.Parent;
				}
			}

			var localDict = LocalizationDict.Instance;
			var comp = GetStringComparerForLanguage(language, true);

			var list = r.Where(g => g.Level == 0)
				.OrderBy(g => localDict.LookupLocalizedGenre(filterLang, g.Name), comp)
				.ToList();


			// Genres are taken by ascending Level, and each is inserted right after its parent.
			// Siblings are taken by descending name so they end up ascending: for children B and A
			// of P, the list becomes [P, B], then [P, A, B]. A genre whose parent is not in the
			// list is left out.
			foreach (var x in r.Where(g => g.Level > 0).OrderBy(g => g.Level).ThenByDescending(g => localDict.LookupLocalizedGenre(filterLang, g.Name), comp)) {
				var i = list.IndexOf(x.Parent);
				if (i >= 0)
					list.Insert(i + 1, x);
			}

			changed = true;
			// Ancestors added only for structure have no element from the query, so CreateElement
			// builds one for each. changed is reported as true on every call.
			return list.Select(x => { Element result; return map.TryGetValue(x, out result) ? result : CreateElement(x); })
					.ToList();
		}

		protected override Browser<GenreLite, GenreFocus>.QueryMethodDelegate QueryMethod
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
					_root.Broker.Library.GenreQuery(
						profileId,
						new GenreQueryCriteria {
							UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag,
							Ordering = new GenreQueryOrdering{Ordering = GenreOrdering.Name},
							LimitToParent = fr.LimitToParent,
							MaximumLevel = fr.MaximumLevel,
							RequireInUse = fr.RequireInUse,
							RequireDirectlyInUse = fr.RequireDirectlyInUse,
						},
						cb);
				};
			}
		}

		protected override GenreFocus CreateDefaultFocusRequest()
		{
			return new GenreFocus();
		}
	}
}
