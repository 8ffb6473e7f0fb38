/*
 * Orders performances by conductor, ensemble or location sort key, each read through the sort
 * environment. All three use one shared ordinal string comparison, pass the inverse of asc and
 * true as the two ThenByString flags, and then register the environment's performance fallback
 * comparer.
 */
using System;
using System.Linq.Expressions;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class PerformanceConductorOrdering : MutationAwareOrdering<ISortablePerformance>
	{
		/// <summary>
		/// Ordinal comparison uses UTF-16 code units without culture rules, so "Zeta" sorts before
		/// "alpha" because 'Z' is 90 and 'a' is 97; the ensemble and location orderings reuse this
		/// delegate.
		/// </summary>
		internal static readonly Func<string, string, int> OrdinalCompare =
			(a, b) => string.Compare(a, b, StringComparison.Ordinal);

		public PerformanceConductorOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortablePerformance>.For<LibraryPerformance>()
			.ThenByString(p => p.GetConductorsSortKey(env), OrdinalCompare, !asc, true)
			.Fallback(env.PerformanceFallbackComparer).Compile())
		{
		}
	}

	internal class PerformanceEnsembleOrdering : MutationAwareOrdering<ISortablePerformance>
	{
		public PerformanceEnsembleOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortablePerformance>.For<LibraryPerformance>()
			.ThenByString(p => p.GetEnsemblesSortKey(env), PerformanceConductorOrdering.OrdinalCompare, !asc, true)
			.Fallback(env.PerformanceFallbackComparer).Compile())
		{
		}
	}

	internal class PerformanceLocationOrdering : MutationAwareOrdering<ISortablePerformance>
	{
		public PerformanceLocationOrdering(SortEnv env, bool asc) : base(env, asc,
			ComparerBuilderFactory<ISortablePerformance>.For<LibraryPerformance>()
			.ThenByString(p => p.GetLocationSortKey(env), PerformanceConductorOrdering.OrdinalCompare, !asc, true)
			.Fallback(env.PerformanceFallbackComparer).Compile())
		{
		}
	}
}
