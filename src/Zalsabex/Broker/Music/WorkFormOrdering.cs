/*
 * Orders library works by form sort key, using the key localized for env.Language when a language
 * is set and FormSortKey otherwise. Keys are compared with the environment's language string
 * comparison, then the work fallback comparer is registered.
 */
using System.Linq.Expressions;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class WorkFormOrdering : MutationAwareOrdering<ISortableWork>
	{
		public WorkFormOrdering(SortEnv env, bool asc) : base(env, asc, Build(env, asc))
		{
		}

		static MutationAwareComparer<ISortableWork> Build(SortEnv env, bool asc)
		{
			var language = env.Language;
			var b = ComparerBuilderFactory<ISortableWork>.For<LibraryWork>();
			if (language != null)
				b.ThenByString(w => w.GetLocalizedFormSortKey(language), env.LanguageStringCompare, !asc, asc);
			else
				b.ThenByString(w => w.FormSortKey, env.LanguageStringCompare, !asc, asc);
			return b.Fallback(env.WorkFallbackComparer).Compile();
		}
	}
}
