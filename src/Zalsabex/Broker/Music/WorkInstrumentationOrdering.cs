/*
 * Orders library works by the instrumentation sort key localized for env.Language, which is passed
 * as it is even when null, then registers the environment's work fallback comparer.
 */
using System.Linq.Expressions;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class WorkInstrumentationOrdering : MutationAwareOrdering<ISortableWork>
	{
		public WorkInstrumentationOrdering(SortEnv env, bool asc) : base(env, asc, Build(env, asc))
		{
		}

		static MutationAwareComparer<ISortableWork> Build(SortEnv env, bool asc)
		{
			var language = env.Language;
			return ComparerBuilderFactory<ISortableWork>.For<LibraryWork>()
				.ThenByString(w => w.GetLocalizedInstrumentationSortKey(language), env.LanguageStringCompare, !asc, asc)
				.Fallback(env.WorkFallbackComparer)
				.Compile();
		}
	}
}
