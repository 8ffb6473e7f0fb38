using System.Collections.Generic;
using Eldelin.Broker.Music;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class TitleStringComparerTests
    {
        /// <summary>
        /// The library's title order: digit runs compare by value ("Track 2" before "Track 10"),
        /// letters without regard to case, and a title that is a prefix of another comes first.
        /// </summary>
        [Fact]
        public void Titles_SortByNumberValue_IgnoringCase_PrefixFirst()
        {
            var titles = new List<string> { "track 10", "Track 2", "Track", "TRACK 1", "Album 3b", "album 3A" };
            titles.Sort(TitleStringComparer.Instance);

            Assert.Equal(new[] { "album 3A", "Album 3b", "Track", "TRACK 1", "Track 2", "track 10" }, titles);
            Assert.Equal(0, TitleStringComparer.Instance.Compare("Disc 07", "disc 7"));
        }
    }
}
