using System.Reflection;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    public class UniverseTests
    {
        static PerformerQueryCriteria ComposerQuery(UContext cx) =>
            (PerformerQueryCriteria)typeof(Universe).GetMethod("DefaultComposerQuery", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Universe(null), new object[] { cx });

        /// <summary>
        /// The composer list is ordered by the composers' sort setting (last name first by default),
        /// not by the artists' (first name first by default), and follows it when it is toggled.
        /// </summary>
        [Fact]
        public void DefaultComposerQuery_FollowsTheComposerSortSetting()
        {
            var cx = new UContext();
            Assert.True(ComposerQuery(cx).Ordering.OrderByLastFirstName);

            cx.ComposersSortByLastFirst = false;
            cx.ArtistsSortByLastFirst = true;
            Assert.False(ComposerQuery(cx).Ordering.OrderByLastFirstName);
        }
    }
}
