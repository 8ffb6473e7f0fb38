/*
 * Extends IComparer<C> so the comparer also exposes a MutationAwareComparer through
 * CompiledComparer.
 */
using System.Collections.Generic;

namespace Zalsabex.Core.OrderedCache;

public interface IMutationAwareComparerProvider<C> : IComparer<C>
{
    MutationAwareComparer<C> CompiledComparer { get; }
}
