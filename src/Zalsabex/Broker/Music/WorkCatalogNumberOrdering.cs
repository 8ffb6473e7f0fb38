/*
 * Compares musical works by catalogue number for queries only, with parallel code paths for
 * library works and metadata works. Compare picks the path by runtime type and gets descending
 * order by swapping its arguments. _Compare looks up each work's number with _Get and compares
 * numbers through CatalogNumberUtils, then falls back to composition date, performance count and
 * work id. _Compare also reads _asc for missing values, so those rules hold after the swap.
 * CompiledComparer throws, so the type cannot back a sorted cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Metadata;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;
using CatalogNumberUtils = Eldelin.Broker.CatalogNumberUtils;

namespace Zalsabex.Broker.Music
{
	internal class WorkCatalogNumberOrdering : IMutationAwareComparerProvider<ISortableWork>, IComparer<ISortableWork>
	{
		readonly SortEnv _env;
		readonly bool _asc;
		readonly string _system;

		public WorkCatalogNumberOrdering(SortEnv env, bool asc, string system)
		{
			_env = env;
			_asc = asc;
			_system = system;
		}

		public int Compare(ISortableWork x, ISortableWork y)
		{
			// Both arguments must share one concrete type; a pair that mixes library and metadata
			// works, or uses any other ISortableWork type, throws NotSupportedException.
			if (x is LibraryWork && y is LibraryWork)
			{
				// Swapping the arguments reverses the catalogue-number and composition-date
				// comparisons, which _Compare does not flip itself.
				if (!_asc)
				{
					return _Compare((LibraryWork)y, (LibraryWork)x);
				}
				else
				{
					return _Compare((LibraryWork)x, (LibraryWork)y);
				}
			}
			else if (x is MetadataWorkLite && y is MetadataWorkLite)
			{
				if (!_asc)
				{
					return _Compare((MetadataWorkLite)y, (MetadataWorkLite)x);
				}
				else
				{
					return _Compare((MetadataWorkLite)x, (MetadataWorkLite)y);
				}
			}
			else
			{
				throw new NotSupportedException("this sort doesnt support mixed sources :(");
			}
		}

		/// <summary>
		/// With no configured system, picks the first distinct system name other than WoO across
		/// the catalogue numbers of every work by the work's First composer, and returns null if
		/// there is none. It then returns this work's number in that system, or null.
		/// </summary>
		string _Get(LibraryWork work, string system)
		{
			if (_system == null)
			{
				var systemnames = work.Composers.First.Works.SelectMany(x => x.CatalogNumbers).Select(x => x.SystemName).Distinct().Where(x => x != "WoO").ToList();
				if (systemnames.Count == 0)
					return null;
				system = systemnames[0];
			}
			if (system != null)
			{
				foreach (var catalognumber in work.CatalogNumbers)
				{
					if (catalognumber.SystemName == system)
						return catalognumber.Number;
				}
			}
			return null;
		}

		string _Get(MetadataWorkLite work, string system)
		{
			// Metadata works have no derivation step, so with no configured system each one lacks
			// a number and comparison falls through to composition date.
			if (_system == null)
				return null;

			if (system != null)
			{
				foreach (var catalognumber in work.CatalogNumbers)
				{
					if (catalognumber.SystemName == system)
						return catalognumber.Number;
				}
			}
			return null;
		}

		/// <summary>
		/// Trace for a descending sort where only x has a number: Compare calls _Compare(y, x), a
		/// is null and b is not, so it returns -1 and x still comes first. Works missing a number,
		/// and likewise works missing a composition date, sort last in both directions.
		/// </summary>
		int _Compare(MetadataWorkLite x, MetadataWorkLite y)
		{
			var c = 0;

			// Sort on Opus first
			if (_system == "Opus")
			{
				var a = _Get(x, "Opus");
				var b = _Get(y, "Opus");

				if (a != null && b == null)
				{
					return _asc ? -1 : 1;
				}
				else if (a == null && b != null)
				{
					return _asc ? 1 : -1;
				}
				else if (a != null && b != null)
				{
					c = CatalogNumberUtils.Compare(a, b, "Opus");
				}

				if (c != 0)
					return c;

				// Sort on WoO second
				var a1 = _Get(x, "WoO");
				var b1 = _Get(y, "WoO");

				if (a1 != null && b1 == null)
				{
					return _asc ? -1 : 1;
				}
				else if (a1 == null && b1 != null)
				{
					return _asc ? 1 : -1;
				}
				else if (a1 != null && b1 != null)
				{
					c = CatalogNumberUtils.Compare(a1, b1, "Opus");
				}

				if (c != 0)
					return c;
			}
			// Sort on Hob
			else if (_system == "Hob")
			{
				var a = _Get(x, "Hob");
				var b = _Get(y, "Hob");

				if (a != null && b == null)
				{
					return _asc ? -1 : 1;
				}
				else if (a == null && b != null)
				{
					return _asc ? 1 : -1;
				}
				else if (a != null && b != null)
				{
					c = CatalogNumberUtils.Compare(a, b, "Hob");
				}

				if (c != 0)
					return c;
			}
			// Sort on the chosen catalogue if it's not Opus or Hob
			else
			{
				var a = _Get(x, _system);
				var b = _Get(y, _system);

				if (a != null && b == null)
				{
					return _asc ? -1 : 1;
				}
				else if (a == null && b != null)
				{
					return _asc ? 1 : -1;
				}
				else if (a != null && b != null)
				{
					c = CatalogNumberUtils.Compare(a, b, _system);
				}

				if (c != 0)
					return c;
			}

			if (x.CompositionDate == null && y.CompositionDate == null)
			{
				c = 0;
			}
			else if (x.CompositionDate == null && y.CompositionDate != null)
			{
				c = _asc ? 1 : -1;
			}
			else if (x.CompositionDate != null && y.CompositionDate == null)
			{
				c = _asc ? -1 : 1;
			}
			else
			{
				c = x.CompositionDate.CompareTo(y.CompositionDate);
			}

			// A higher performance count comes first in both directions. Ascending, counts 5 and 3
			// give 1 * 3.CompareTo(5) = -1. Descending, the swapped call gives -1 * 5.CompareTo(3)
			// = -1, so the work with 5 still leads. A null count counts as 0.
			if (c == 0)
				c = (_asc ? 1 : -1) * (y.PerformanceCount ?? 0).CompareTo(x.PerformanceCount ?? 0);

			// The _asc factor cancels the argument swap, so the last tie-break is ascending WorkId
			// in both directions.
			if (c == 0)
				c = (_asc ? 1 : -1) * x.WorkId.CompareTo(y.WorkId);

			return c;
		}

		public int _Compare(LibraryWork x, LibraryWork y)
		{
			var c = 0;

			// Sort on Opus first
			if (_system == "Opus")
			{
				var a = _Get(x, "Opus");
				var b = _Get(y, "Opus");

				if (a != null && b == null)
				{
					return _asc ? -1 : 1;
				}
				else if (a == null && b != null)
				{
					return _asc ? 1 : -1;
				}
				else if (a != null && b != null)
				{
					c = CatalogNumberUtils.Compare(a, b, "Opus");
				}

				if (c != 0)
					return c;

				// Sort on WoO second
				var a1 = _Get(x, "WoO");
				var b1 = _Get(y, "WoO");

				if (a1 != null && b1 == null)
				{
					return _asc ? -1 : 1;
				}
				else if (a1 == null && b1 != null)
				{
					return _asc ? 1 : -1;
				}
				else if (a1 != null && b1 != null)
				{
					c = CatalogNumberUtils.Compare(a1, b1, "Opus");
				}

				if (c != 0)
					return c;
			}
			// Sort on Hob
			else if (_system == "Hob")
			{
				var a = _Get(x, "Hob");
				var b = _Get(y, "Hob");

				if (a != null && b == null)
				{
					return _asc ? -1 : 1;
				}
				else if (a == null && b != null)
				{
					return _asc ? 1 : -1;
				}
				else if (a != null && b != null)
				{
					c = CatalogNumberUtils.Compare(a, b, "Hob");
				}

				if (c != 0)
					return c;
			}
			// Sort on the chosen catalogue if it's not Opus or Hob
			else
			{
				var a = _Get(x, _system);
				var b = _Get(y, _system);

				if (a != null && b == null)
				{
					return _asc ? -1 : 1;
				}
				else if (a == null && b != null)
				{
					return _asc ? 1 : -1;
				}
				else if (a != null && b != null)
				{
					c = CatalogNumberUtils.Compare(a, b, _system);
				}

				if (c != 0)
					return c;
			}

			if (x.CompositionDate == null && y.CompositionDate == null)
			{
				c = 0;
			}
			else if (x.CompositionDate == null && y.CompositionDate != null)
			{
				c = _asc ? 1 : -1;
			}
			else if (x.CompositionDate != null && y.CompositionDate == null)
			{
				c = _asc ? -1 : 1;
			}
			else
			{
				c = x.CompositionDate.CompareTo(y.CompositionDate);
			}

			if (c == 0)
				c = (_asc ? 1 : -1) * y.PerformanceCount.CompareTo(x.PerformanceCount);

			if (c == 0)
				c = (_asc ? 1 : -1) * x.WorkId.CompareTo(y.WorkId);

			return c;
		}

		public MutationAwareComparer<ISortableWork> CompiledComparer =>
			throw new NotSupportedException("WorkCatalogNumberOrdering is query-only and does not support sorted cache operations.");

		/// <summary>
		/// Two instances with equal environment, direction and system are equal and hash alike.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(_env, _asc, _system);

		public override bool Equals(object other)
		{
			return other is WorkCatalogNumberOrdering wo
				&& wo._env.Equals(_env)
				&& wo._asc == _asc
				&& wo._system == _system;
		}
	}
}
