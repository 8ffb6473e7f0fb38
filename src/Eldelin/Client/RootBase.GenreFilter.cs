using Zendazo;

using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;


using System.Text.RegularExpressions;

#pragma warning disable 0168

namespace Eldelin.Client
{
#pragma warning disable
    public abstract partial class RootBase
    {
		public class FilterKey
		{
			public Regex Key;
		}
		
		public void method_populate_genres(Action<IList<GenreLite>> cb)
		{
			LibraryService.GetGenres((Base.Result<Query<GenreLite>> res) => {
			    if (!res.IsSuccess)
				    cb(null);
			    else
			    {
				    // The set removes duplicates when several matched genres share ancestors.
				    var items = new HashSet<GenreLite>();
				    foreach (var g in res.Value.Where(g => constmethod_filter_match(Filter, constmethod_get_display_name(g))))
				    {
					    // Every ancestor of a match is added so a matching child still appears
					    // under its root.
					    for (var gp = g; gp != null; gp = gp.Parent)
						    items.Add(gp);
				    }

				    // Root levels sorted alphabetically
				    var sorted_names = new List<GenreLite>(items.Where(g => g.Level == 0).OrderBy(g => g.Name));
				    IComparer<string> val = Comparer<string>.Create((a, b) => String.Compare(a, b, LangCult, System.Globalization.CompareOptions.IgnoreCase));
				    // Within a given root, children show up right after their parents, sorted by display name
				    foreach (var child in items.Where(g => g.Level > 0).OrderBy(g => g.Level).ThenByDescending(g => constmethod_get_display_name(g), val))
				    {
					    var index = sorted_names.IndexOf(child.Parent);  // *should* never be negative...which would cause us to loose the item
					    if (index >= 0)
						    sorted_names.Insert(index + 1, child);
				    }
						// The callback runs before the query result is disposed, so the list is
						// built only from genres already read out of it.
						cb(sorted_names);
					    ((IDisposable) res.Value).Dispose();
				    }
			});
		}
	}
}
