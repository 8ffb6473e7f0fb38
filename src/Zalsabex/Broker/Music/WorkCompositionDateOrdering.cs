using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class WorkCompositionDateOrdering : MutationAwareOrdering<ISortableWork>
	{
		/// <summary>
		/// Works without a composition date go last when ascending; ties fall to the shared work
		/// fallback comparer.
		/// </summary>
		public WorkCompositionDateOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableWork>.For<LibraryWork>()
			.ThenBy(work => work.CompositionDate.HasValue ? SortEnv.NullDateToInt(work.CompositionDate) : (int?)null, descending: !asc, nullLast: asc)
			.Fallback(env.WorkFallbackComparer).Compile())
		{
		}
	}
}
