using Zalsabex.Client.Models;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class QueueMovePlannerTests
    {
        [Fact]
        public void DraggingDownOntoAnExpandedSkipRow_LandsBehindIt()
        {
            // The 'S' row at queue position 2 is expanded, so its two skipped items are rows of
            // their own below it; item 1 dropped onto it goes behind it, before item 3.
            var rows = new[]
            {
                new QueueDisplayRow('T', 0, 0, false),
                new QueueDisplayRow('T', 1, 0, false),
                new QueueDisplayRow('S', 2, 2, true),
                new QueueDisplayRow('T', 3, 0, false),
                new QueueDisplayRow('T', 4, 0, false),
            };

            var plan = QueueMovePlanner.ToDrop(5, null, new[] { 1 }, QueueMovePlanner.DropBeforeIndex(rows, 1, 2));

            Assert.True(plan.IsAllowed);
            Assert.Equal(QueueMoveInsertion.Before, plan.Insertion);
            Assert.Equal(3, plan.AnchorIndex);
        }
    }
}
