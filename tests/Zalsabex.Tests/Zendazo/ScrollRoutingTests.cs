/*
 * Checks which nearest-first scroll candidate ScrollRouting.FindIndex picks for a horizontal
 * request when exactAxis is false.
 */
using System.Collections.Generic;
using Xunit;
using Zendazo.Api;

namespace Zalsabex.Tests.ZendazoRuntime
{
    public class ScrollRoutingTests
    {
        [Fact]
        public void FindIndex_AfterANearerListRefusesOuterPanelsMatchOnlyOnTheirOwnAxis()
        {
            var nearestFirst = new List<ScrollCandidate>
            {
                new ScrollCandidate(ScrollKind.List, horizontal: false),
                new ScrollCandidate(ScrollKind.ScrollPanel, horizontal: false),
                new ScrollCandidate(ScrollKind.ScrollPanel, horizontal: true),
            };

            // The list at 0 and the vertical panel at 1 are passed over, and the horizontal panel
            // at 2 is chosen.
            Assert.Equal(2, ScrollRouting.FindIndex(nearestFirst, wantsHorizontal: true, exactAxis: false));
            // Without the refusing list, the nearest panel takes the request despite its axis.
            Assert.Equal(0, ScrollRouting.FindIndex(nearestFirst.GetRange(1, 2), wantsHorizontal: true, exactAxis: false));
        }
    }
}
