using System.Collections.Generic;
using System.Linq;
using Zalsabex.Core.OrderedCache;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class OrderedCacheTests
    {
        sealed class Item : IRefCounted
        {
            public string Name { get; set; }
            public int Key { get; set; }
            public bool HasReferences => true;
        }

        /// <summary>
        /// An item already in the cache comes back in a flush beside a new item of the same sort
        /// key that sorts before it: the cache keeps it once, in order, as the library's index
        /// flushes it.
        /// </summary>
        [Fact]
        public void Flush_OfACachedItemBesideANewEqualOne_KeepsItOnce()
        {
            var cache = new BatchedCache<Item, Item>(new ComparerBuilder<Item>(x => x.Key).Compile(),
                (l, batch) => SortedCacheMerge.Reconcile(l, batch, true));
            var a = new Item { Key = 1 };
            var b = new Item { Key = 2 };
            cache.AddNewItems(new[] { a, b });
            cache.Flush();

            var n = new Item { Key = 2 };
            cache.AddNewItems(new[] { n, b });
            cache.Flush();

            Assert.Equal(new[] { a, b, n }, cache.ToArray());
        }

        /// <summary>
        /// A string key sorted descending with nulls first (as the work form ordering sorts Z to
        /// A) puts the items without a key first.
        /// </summary>
        [Fact]
        public void StringKey_DescendingWithNullsFirst_PutsNullsFirst()
        {
            var comparer = new ComparerBuilder<Item>()
                .ThenByString(x => x.Name, string.CompareOrdinal, descending: true, nullLast: false)
                .Compile();
            var items = new[] { "a", null, "b" }.Select(name => new Item { Name = name }).ToList();

            items.Sort(comparer);

            Assert.Equal(new[] { null, "b", "a" }, items.Select(x => x.Name));
        }
    }
}
