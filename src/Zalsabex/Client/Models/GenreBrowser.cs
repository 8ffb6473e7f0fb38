/*
 * Holds the filter state for browsing genres and a browser that shows the matching genres as an
 * indented hierarchy. The broker query covers the parent limit, maximum level and in-use flags.
 * The text filter is applied on the client in _TransformList, which then adds every ancestor of
 * each match and orders the result so that each genre follows its parent. GenreFocus saves each
 * non-null field into a bookmark map tagged "genre" and restores only the keys it finds there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
public class GenreFocus : ICloneable
{
	private string	 _textFilterLanguage;

	public string TextFilter { get; set; }
	public string TextFilterLanguage {
		get {
			return _textFilterLanguage;
		}
		set {
			_textFilterLanguage	= value;
		}
	}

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
		return new GenreFocus { TextFilter = TextFilter, TextFilterLanguage = TextFilterLanguage, MaximumLevel = MaximumLevel, LimitToParent = LimitToParent, RequireInUse = RequireInUse, RequireDirectlyInUse = RequireDirectlyInUse };
	}

	public void save_for_bookmark(Action<ZendazoMap> cb)
	{
		JDictionary dd = new JDictionary();
		dd["type"]	= "genre";
		if (LimitToParent is not null) { dd["LimitToParent"]	= (object)LimitToParent; }
		if (RequireInUse is not null) { dd["RequireInUse"]	= (object)RequireInUse; }
		if (RequireDirectlyInUse is not null) { dd["RequireDirectlyInUse"]	= (object)RequireDirectlyInUse; }
		if (MaximumLevel is not null) { dd["MaximumLevel"]	= (object)MaximumLevel; }
		if (TextFilter is not null) { dd["TextFilter"]	= (object)TextFilter; }
		if (TextFilterLanguage is not null) { dd["TextFilterLanguage"]	= (object)TextFilterLanguage; }
		cb(BrooJSON.Convert(dd));
	}

	public static void restore_from_bookmark(ZendazoMap dd, Action<GenreFocus> cb)
	{
		var src = BrooJSON.Convert(dd);
		var focus	= new GenreFocus();
		if (src.ContainsKey("LimitToParent")) { focus.LimitToParent = Convert.ToString(src["LimitToParent"]); }
		// Convert.ToBoolean and Convert.ToInt32 turn the stored values back into typed values.
		// Keys that are absent leave the nullable fields null.
		if (src.ContainsKey("RequireInUse")) { focus.RequireInUse    = Convert.ToBoolean(src["RequireInUse"]); }
		if (src.ContainsKey("RequireDirectlyInUse")) { focus.RequireDirectlyInUse    = Convert.ToBoolean(src["RequireDirectlyInUse"]); }
		if (src.ContainsKey("MaximumLevel")) { focus.MaximumLevel    = Convert.ToInt32(src["MaximumLevel"]); }
		if (src.ContainsKey("TextFilter")) { focus.TextFilter     = Convert.ToString(src["TextFilter"]); }
		if (src.ContainsKey("TextFilterLanguage")) { focus.TextFilterLanguage     = Convert.ToString(src["TextFilterLanguage"]); }
			cb(focus);
	}
}

public class GenreBrowser : Browser<GenreLite, GenreFocus>
{
	public GenreBrowser(RootBase root) : base(root)
	{
		HookBrokerReady();
	}

	protected override IReadOnlyList<Element> _TransformList (IReadOnlyList<Element> elems, out bool changed)
	{
		var uiLanguage  = _root.Broo.CurrentLanguage?.Tag;
		var filterLang	= uiLanguage;

		var stream			= (IEnumerable<Element>)elems;

		// When a text filter is set, names are matched and sorted in TextFilterLanguage. Otherwise
		// they are sorted in the UI language.
		if (Focus.TextFilter is not null) {
			filterLang		= Focus.TextFilterLanguage;

			var filterKey	= RootBase.Instance.method_make_filter_key(Focus.TextFilter);
			stream			= elems.Where(g => {
				// With no filter language the raw genre name is matched. Otherwise the localized
				// term for the "genre" category is matched.
				var text	= (Focus.TextFilterLanguage is null) ? g.Data.Name : LocalizationDict.Instance.LookupLocalizedTerm(Focus.TextFilterLanguage, "genre", g.Data.Name, false);

				return RootBase.Instance.constmethod_filter_match(filterKey, text);
			});
		}

		var hierarchy	= new HashSet<GenreLite>();
		var map			= new Dictionary<GenreLite, Element>();
		// Walking up Parent adds every ancestor of a match to the hierarchy, even when the
		// ancestor did not match itself. Only the matched genres are recorded in map.
		foreach (var elem in stream) {
			var genre	= (GenreLite)elem.Data;
			map[genre]		= elem;
			while (genre is not null) {
				hierarchy.Add(genre);
				genre	= genre.Parent;
			}
		}

		var	localDict	= LocalizationDict.Instance;
		var	cmp			= GetStringComparerForLanguage(uiLanguage, allowNumericSorting: true);
		var	list		= hierarchy.Where(g => g.Level == 0).OrderBy(g => localDict.LookupLocalizedGenre(filterLang, g.Name), cmp).ToList();
		// Children are handled in increasing level, so each parent is already placed. Each child
		// is inserted right after its parent, so siblings are visited in descending name order and
		// end up ascending. For parent A with children B and C, C is inserted first (A, C), then B
		// (A, B, C). A genre whose parent is not in the list is left out.
		foreach (var g in hierarchy.Where(g => g.Level > 0).OrderBy(g => g.Level).ThenByDescending(g => localDict.LookupLocalizedGenre(filterLang, g.Name), cmp)) {
			var index	= list.IndexOf((GenreLite)g.Parent);
			if (index >= 0) {
				list.Insert(index + 1, g);
			}
		}

		changed	= true;
		// Ancestors that were added only for context have no element in map, so a new one is
		// created for them with CreateElement.
		return list.Select(x => map.TryGetValue(x, out var elem) ? elem : CreateElement(x)).ToList();
	}

	protected override QueryMethodDelegate QueryMethod
	{
		get { return cb => {
			if (!_root.BrokerReady) {
				cb(Status.NotLoggedIn);
				return;
			}
			var focus	= Focus;
			var profile	= _root.Broker.Accounts.Account.GetCurrentProfile();
			_root.Broker.Library.GenreQuery(profile.ProfileId, new GenreQueryCriteria {
				UiLanguage		= RootBase.Instance.Languages.CurrentLanguage.Tag,
				Ordering		= new GenreQueryOrdering { Ordering = GenreOrdering.Name },
				LimitToParent	= focus.LimitToParent,
				MaximumLevel	= focus.MaximumLevel,
				RequireInUse	= focus.RequireInUse,
				RequireDirectlyInUse	= focus.RequireDirectlyInUse,
				}, cb);
		};}
	}

	protected override GenreFocus CreateDefaultFocusRequest() { return new GenreFocus { }; }
}
}
