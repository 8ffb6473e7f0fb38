using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Client.Models;

/// <summary>A validated queue move: the original queue positions and where to place them in the new order.</summary>
public sealed class QueueMovePlan
{
    internal QueueMovePlan(QueueMoveBlocked blocked, IEnumerable<int> indices, QueueMoveInsertion? insertion, int? anchorIndex)
    {
        this.Blocked = blocked;
        this.Indices = Array.AsReadOnly(indices.ToArray());
        this.Insertion = insertion;
        this.AnchorIndex = anchorIndex;
    }

    public QueueMoveBlocked Blocked { get; }
    public bool IsAllowed => Blocked == QueueMoveBlocked.None;

    public IReadOnlyList<int> Indices { get; }
    public QueueMoveInsertion? Insertion { get; }
    public int? AnchorIndex { get; }
}

/// <summary>
/// RealIndex is the queue position behind a display row. SkippedCount is how many queue items a
/// collapsed row stands for.
/// </summary>
public readonly record struct QueueDisplayRow(char QiType, int RealIndex, int SkippedCount, bool Expanded);

public static class QueueMovePlanner
{
    /// <param name="toRow">The display row the selection was dropped onto.</param>
    public static int DropBeforeIndex(IReadOnlyList<QueueDisplayRow> rows, int fromRow, int toRow)
    {
        if (toRow == fromRow)
        {
            return -1;
        }

        var row = rows[toRow];

        // A 'Z' row always inserts at its own index, whatever the drag direction.
        if (row.QiType == 'Z')
        {
            return row.RealIndex;
        }

        // When dragging downward, the items land after the target, so any collapsed items it hides
        // are stepped over. For example RealIndex 4 with SkippedCount 2 gives 7.
        if (toRow > fromRow)
        {
            // Land below the row's own items: after its skip group, else right behind it
            var afterGroup = (row.QiType == 'S' && row.Expanded) ? row.RealIndex : row.RealIndex + row.SkippedCount;

            return afterGroup + 1;
        }
        return row.RealIndex; // hover the top of a row and you're landing before it
    }

    public static QueueMoveBlocked ValidateSelection(int queueCount, int? currentIndex, IReadOnlyCollection<int> selected)
    {
        // Returns None when the selection passes every check, without building a plan.
        return ValidateSelection(queueCount, currentIndex, selected, null, out _)?.Blocked ?? QueueMoveBlocked.None;
    }

    /// <summary>
    /// A queue move plan that inserts the selection immediately before <paramref name="dropBeforeIndex"/>, or an inert one onto which
    /// you cannot drop. Used when the drop point is already known.
    /// </summary>
    public static QueueMovePlan ToDrop(int queueCount, int? currentIndex, IReadOnlyCollection<int> selected, int dropBeforeIndex)
    {
        var plan = ValidateSelection(queueCount, currentIndex, selected, dropBeforeIndex, out var indices);

        if (plan is not null)
        {
            return plan;
        }

        // Land in front of the first unselected item at or after the drop point
        // (`Array.BinarySearch<int>(indices, i) assumes the indices are sorted, which they are`)
        for (var i = dropBeforeIndex; i < queueCount; i++)
        {
            if (Array.BinarySearch(indices, i) < 0)
            {
                // If the selection is already one contiguous run ending just before the anchor,
                // the move would change nothing, so it is blocked as AlreadyInPlace.
                return EndsRightBefore(indices, i)
                         ? Blocked(QueueMoveBlocked.AlreadyInPlace)
                         : new QueueMovePlan(QueueMoveBlocked.None, indices, QueueMoveInsertion.Before, i);
            }
        }

        // Everything from here down is selected, so it lands at the bottom
        return EndsRightBefore(indices, queueCount)
                 ? Blocked(QueueMoveBlocked.AlreadyInPlace)
                 : new QueueMovePlan(QueueMoveBlocked.None, indices, QueueMoveInsertion.End, null);
    }

    /// <summary>
    /// Needs a non-empty, sorted, distinct array. Validation guarantees this before any plan
    /// reaches here.
    /// </summary>
    private static bool EndsRightBefore(int[] indices, int anchor)
        => indices[^1] == anchor - 1 && indices[^1] - indices[0] == indices.Length - 1;

    public static QueueMovePlan ToNext(int queueCount, int? currentIndex, IReadOnlyCollection<int> selected)
        => Plan(queueCount, currentIndex, selected, toNext: true);

    public static QueueMovePlan ToEnd(int queueCount, int? currentIndex, IReadOnlyCollection<int> selected)
        => Plan(queueCount, currentIndex, selected, toNext: false);

    private static QueueMovePlan Plan(int queueCount, int? currentIndex, IReadOnlyCollection<int> selected, bool toNext)
    {
        var plan = ValidateSelection(queueCount, currentIndex, selected, null, out var indices);

        if (plan is not null)
        {
            return plan;
        }

        // A move to play next needs a current item to anchor after. A move to the end does not.
        if (toNext && currentIndex is null)
        {
            return Blocked(QueueMoveBlocked.NoCurrent);
        }

        return toNext
                 ? new QueueMovePlan(QueueMoveBlocked.None, indices, QueueMoveInsertion.After, currentIndex)
                 : new QueueMovePlan(QueueMoveBlocked.None, indices, QueueMoveInsertion.End, null);
    }

    /// <summary>
    /// A non-null result means blocked. Null means valid, and in that case indices holds the
    /// sorted, distinct selection.
    /// </summary>
    private static QueueMovePlan ValidateSelection(int queueCount, int? currentIndex, IReadOnlyCollection<int> selected, int? dropBeforeIndex, out int[] indices)
    {
        indices = Array.Empty<int>();

        if (selected.Count == 0)
        {
            return Blocked(QueueMoveBlocked.EmptySelection);
        }

        // A drop index may equal queueCount, which means the end, but selected indices must be
        // below it.
        if (dropBeforeIndex is { } drop && (drop < 0 || drop > queueCount) || selected.Any(index => index < 0 || index >= queueCount))
        {
            return Blocked(QueueMoveBlocked.InvalidIndex);
        }

        indices = selected.ToArray();
        Array.Sort(indices);
        // Sorting comes first so BinarySearch works and Distinct keeps ascending order. Duplicate
        // selections collapse to one.
        indices = indices.Distinct().ToArray();

        // The playing item cannot be moved, so selecting it blocks the whole move.
        if (currentIndex is { } current && Array.BinarySearch(indices, current) >= 0)
        {
            return Blocked(QueueMoveBlocked.CurrentSelected);
        }

        return null;
    }

    private static QueueMovePlan Blocked(QueueMoveBlocked blocked) => new(blocked, Array.Empty<int>(), null, null);
}
