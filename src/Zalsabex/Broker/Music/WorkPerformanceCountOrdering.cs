/*
 * Orders library works by the performance count GetPerformanceCount reports for the environment,
 * counting null as 0, then applies the work fallback comparer.
 */
using System.Linq.Expressions;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class WorkPerformanceCountOrdering : MutationAwareOrdering<ISortableWork>
	{
		public WorkPerformanceCountOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortableWork>.For<LibraryWork>(w => w.GetPerformanceCount(env) ?? 0, !asc)
			.Fallback(env.WorkFallbackComparer).Compile())
		{
		}
	}
}
