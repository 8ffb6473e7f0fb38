/*
 * Orders performances by date or by album. The date ordering keys each performance on
 * SortEnv.NullDateToInt of its date, or null when it has no date, and breaks ties on
 * PerformanceId. The album ordering compares the nested album with a fallback built for the
 * requested direction, then defers to the environment's performance fallback comparer.
 * PerformanceFallbackOrdering is a plain IComparer with no direction of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class PerformanceFallbackOrdering : IComparer<ISortablePerformance>
	{
		private readonly SortEnv _env;

		public PerformanceFallbackOrdering(SortEnv env)
		{
			_env = env;
		}

		/// <summary>
		/// Dated performances come before undated ones, and two undated ones tie on date. Any date
		/// tie is settled by ascending PerformanceId.
		/// </summary>
		public int Compare(ISortablePerformance x, ISortablePerformance y)
		{
			var c = 0;
			if (x.GetDate(_env) == null && y.GetDate(_env) == null)
			{
				c = 0;
			}
			else if (x.GetDate(_env) == null && y.GetDate(_env) != null)
			{
				c = 1;
			}
			else if (x.GetDate(_env) != null && y.GetDate(_env) == null)
			{
				c = -1;
			}
			else
			{
				c = x.GetDate(_env).CompareTo(y.GetDate(_env));
			}
			if (c != 0)
				return c;
			return c = x.PerformanceId.CompareTo(y.PerformanceId);
		}
	}

	internal class PerformanceDateOrdering : MutationAwareOrdering<ISortablePerformance>
	{
		public PerformanceDateOrdering(SortEnv env, bool asc) : base(env, asc, Build(env, asc))
		{
		}

		static MutationAwareComparer<ISortablePerformance> Build(SortEnv env, bool asc)
		{
			var dir = !asc;
			return ComparerBuilderFactory<ISortablePerformance>.For<LibraryPerformance>()
				.ThenBy(p => p.GetDate(env).HasValue ? (int?)SortEnv.NullDateToInt(p.GetDate(env)) : null, dir, !dir)
				.ThenBy(p => p.PerformanceId, dir)
				.Compile();
		}
	}

	internal class PerformanceAlbumOrdering : MutationAwareOrdering<ISortablePerformance>
	{
		public PerformanceAlbumOrdering(SortEnv env, bool asc) : base(env, asc, Build(env, asc))
		{
		}

		static MutationAwareComparer<ISortablePerformance> Build(SortEnv env, bool asc)
		{
			var desc = !asc;
			return ComparerBuilderFactory<ISortablePerformance>.For<LibraryPerformance>()
				.ThenByNested(p => p.Album, env.BuildAlbumFallback(desc))
				.Fallback(env.PerformanceFallbackComparer)
				.Compile();
		}
	}
}
