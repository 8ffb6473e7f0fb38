/*
 * Checks QuerySortedMerge on int lists under the default comparer. Reconcile takes the current
 * list, the added or moved items, the removed items and a list of flagged items. It returns the
 * new elements, or null when nothing changed, and counts kept items found out of order that nobody
 * flagged.
 */
using System.Collections.Generic;
using Zalsabex.Broker;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    public class QuerySortedMergeTests
    {
        /// <summary>
        /// The key-changed predicate holds for members of keychanged; 100 and the final null go
        /// straight to the constructor.
        /// </summary>
        static QuerySortedMerge<int> Merge(HashSet<int> keychanged, bool positionstable = true)
        {
            return new QuerySortedMerge<int>(Comparer<int>.Default, x => keychanged.Contains(x), positionstable, 100, null);
        }

        [Fact]
        public void Reconcile_DropsRemovedAndPlacesAddedAndMovedItems()
        {
            var merge = Merge(new HashSet<int>());
            // Trace: removing 3 leaves 1 5 7, and inserting 6 and 2 in order gives 1 2 5 6 7.
            var stats = merge.Reconcile(new List<int> { 1, 3, 5, 7 }, new List<int> { 6, 2 }, new HashSet<int> { 3 }, new List<int>());

            Assert.Equal(new[] { 1, 2, 5, 6, 7 }, stats.Elements);
            Assert.Equal(0, stats.UnflaggedInversions);
        }

        [Fact]
        public void ShouldReconcile_FlagsOnlyMembersWhoseSortKeyChanged()
        {
            var merge = Merge(new HashSet<int> { 5 });
            var force = new List<int>();

            Assert.False(merge.ShouldReconcile(false, new List<int> { 3 }, force));
            // Only a member for which the predicate holds triggers a reconcile, and that member is
            // appended to force.
            Assert.True(merge.ShouldReconcile(false, new List<int> { 3, 5 }, force));
            Assert.Equal(new[] { 5 }, force);
        }

        [Fact]
        public void Reconcile_UnchangedListGivesNoNewElements()
        {
            var stats = Merge(new HashSet<int>()).Reconcile(new List<int> { 1, 2 }, new List<int>(), new HashSet<int>(), new List<int>());

            Assert.Null(stats.Elements);
        }

        [Fact]
        public void Reconcile_OutOfOrderKeptItemsAreCountedAndSortedAgain()
        {
            // 9 before 4 is one inversion that nobody flagged; the kept items are sorted again and
            // 5 is merged in.
            var stats = Merge(new HashSet<int>()).Reconcile(new List<int> { 1, 9, 4 }, new List<int> { 5 }, new HashSet<int>(), new List<int>());

            Assert.Equal(1, stats.UnflaggedInversions);
            Assert.Equal(new[] { 1, 4, 5, 9 }, stats.Elements);
        }
    }
}
