/*
 * Checks how QueryDecorator turns a flat list into a tree. A name split on '|' acts as a path, so
 * an entry nests under the entry named by its prefix. Excluded entries are dropped and each level
 * is sorted, while a failed null source yields an empty tree that reports its error.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zalsabex.Client;

namespace Zalsabex.Tests.Client
{
    public class QueryDecoratorTests
    {
        [Fact]
        public void ToTree_NestsByNamePath_DropsExcluded_SortsEachLevel()
        {
            var genres = new List<string> { "Rock", "Classical|Baroque", "Classical", "Classical|Romantic", "Jazz" };
            var tree = new QueryDecorator<string>(genres).AddNullProvider().ToTree(
                l => l.OrderBy(x => x).ToList(),
                t => t == "Jazz",
                t => t ?? "",
                n => !n.HasValue);

            // Jazz matches the exclusion predicate, and both "Classical|" names sit under
            // Classical, so only two roots remain, in sorted order.
            Assert.Equal(new[] { "Classical", "Rock" }, tree.ToArray());
            Assert.Equal(new[] { "Classical|Baroque", "Classical|Romantic" }, tree[0].Children.ToArray());
            Assert.Empty(tree[1].Children);
        }

        [Fact]
        public void ToTree_FailedQuery_IsEmptyAndReportsError()
        {
            // A null source with AddHasError gives no entries at all, yet HasError is still set.
            var tree = new QueryDecorator<string>(null).AddHasError().ToTree(l => l, t => false, t => t, n => false);
            Assert.Empty(tree);
            Assert.True(tree.HasError);
        }
    }
}
