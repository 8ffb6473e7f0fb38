using System;
using System.Linq;
using Zalsabex.Broker.Music;
using Xunit;
using BrowseTrack = Zalsabex.ServiceProxies.BrowseService.TrackBrowserItem;
using TrackBrowserSpec = Zalsabex.Broker.Api.TrackBrowserSpec;

namespace Zalsabex.Tests.Music
{
    public class TrackBrowserOrderingTests
    {
        static TrackBrowserItem[] Items(TrackBrowserSpec spec, params string[] sortkeys)
        {
            var keyfn = TrackOrderingFactory.GetSortKey(spec);
            return sortkeys.Select((key, i) => new TrackBrowserItem(new BrowseTrack { trackId = "t" + i, sortKey = key, sources = Array.Empty<string>() }, keyfn, new SortEnv())).ToArray();
        }

        /// <summary>
        /// The track browser's date order lists newest first unless the spec asks otherwise; a
        /// track without a date goes last in either direction; equal dates keep their tie-break
        /// order; the grouping key is the date alone; an unknown ordering is refused.
        /// </summary>
        [Fact]
        public void DateOrder_NewestFirst_UndatedLast_UnknownOrderingRefused()
        {
            var spec = new TrackBrowserSpec { Ordering = "Date" };
            var items = Items(spec, "20190301\n7\t1", "\n3\t1", "20210704\n2\t2", "20210704\n2\t1");

            var sorted = items.OrderBy(x => x, TrackOrderingFactory.Create(spec)).Select(x => x.SortKey);
            Assert.Equal(new[] { "20210704\n2\t1", "20210704\n2\t2", "20190301\n7\t1", "\n3\t1" }, sorted);

            spec.OrderingIsAscending = true;
            sorted = items.OrderBy(x => x, TrackOrderingFactory.Create(spec)).Select(x => x.SortKey);
            Assert.Equal(new[] { "20190301\n7\t1", "20210704\n2\t1", "20210704\n2\t2", "\n3\t1" }, sorted);

            Assert.Equal("20210704", TrackOrderingFactory.GetPrimarySortKey(spec)(items[2]));

            var unknown = new TrackBrowserSpec { Ordering = "Mood" };
            Assert.Throws<InvalidOperationException>(() => TrackOrderingFactory.GetSortKey(unknown));
            Assert.Throws<InvalidOperationException>(() => TrackOrderingFactory.Create(unknown));
        }
    }
}
