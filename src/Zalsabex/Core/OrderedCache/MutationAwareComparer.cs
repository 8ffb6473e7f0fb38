using System;
using System.Collections.Generic;

namespace Zalsabex.Core.OrderedCache;

/// <summary>
/// A pre-compiled comparer that knows which fields it compares.
/// Supports per-item HasChanged checks for mutation-aware sorting.
/// </summary>
public class MutationAwareComparer<T> : IComparer<T>
{
    private readonly Func<T, T, int> _compare;
    private readonly Func<T, bool> _hasChanged;

    /// <summary>
    /// The step definitions the delegates were compiled from, read by builders to nest or append
    /// this comparer's steps.
    /// </summary>
    internal readonly CompareStepDef[] Steps;

    internal MutationAwareComparer(
        CompareStepDef[] steps,
        Func<T, T, int> compare,
        Func<T, bool> hasChanged)
    {
        Steps = steps;
        _compare = compare;
        _hasChanged = hasChanged;
    }

    /// <summary>Compare two items. Satisfies IComparer&lt;T&gt; for use with List.Sort or binary search.</summary>
    public int Compare(T x, T y) => _compare(x, y);

    /// <summary>
    /// Check whether an item's current values differ from its stable version
    /// by any field in the sort set.
    /// </summary>
    public bool HasChanged(T item) => _hasChanged(item);

    /// <summary>Human-readable description of the sort steps for debugging.</summary>
    public override string ToString()
    {
        var parts = new System.Text.StringBuilder();
        parts.Append($"MutationAwareComparer<{typeof(T).Name}>({Steps.Length} steps)");
        // One line per step, in comparison order, with its index.
        for (int i = 0; i < Steps.Length; i++)
        {
            parts.Append($"\n  [{i}] {Steps[i].Description}");
        }
        return parts.ToString();
    }
}
