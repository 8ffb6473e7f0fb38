using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class LibrarySortTests
    {
        /// <summary>
        /// The library's named entries (labels, genres, places...) sort by their sort key: a
        /// leading article is passed over ("The Zombies" under Z, "A Tribe Called Quest" under T),
        /// a word that only begins like one is not ("Anthrax"), and accents and case do not count.
        /// </summary>
        [Fact]
        public void NamedEntries_SortPastLeadingArticle_IgnoringAccentsAndCase()
        {
            var env = new LibraryMutationEnv(null);
            var labels = new[] { "The Zombies", "yes", "A Tribe Called Quest", "Élan", "Anthrax", "blur" }
                .Select(name => new LibraryLabel(env, name)).ToList();

            labels.Sort();

            Assert.Equal(new[] { "Anthrax", "blur", "Élan", "A Tribe Called Quest", "yes", "The Zombies" }, labels.Select(x => x.Name));
        }

        /// <summary>
        /// A browser asked for no direction lists newest, most played and most popular first, and
        /// names and titles from A; an explicit direction wins over that default.
        /// </summary>
        [Fact]
        public void DefaultDirection_IsNewestAndMostPlayedFirst_NamesFromA()
        {
            Assert.False(ComparerFactory.GetAlbumComparerIsAscending(AlbumOrdering.ImportDate, OrderingDirection.Default));
            Assert.False(ComparerFactory.GetAlbumComparerIsAscending(AlbumOrdering.MostPlayed, OrderingDirection.Default));
            Assert.False(ComparerFactory.GetTrackComparerIsAscending(TrackOrdering.LastPlayed, OrderingDirection.Default));
            Assert.True(ComparerFactory.GetAlbumComparerIsAscending(AlbumOrdering.Title, OrderingDirection.Default));
            Assert.True(ComparerFactory.GetTrackComparerIsAscending(TrackOrdering.TrackTitle, OrderingDirection.Default));

            Assert.True(ComparerFactory.GetAlbumComparerIsAscending(AlbumOrdering.ImportDate, OrderingDirection.Ascending));
            Assert.False(ComparerFactory.GetAlbumComparerIsAscending(AlbumOrdering.Title, OrderingDirection.Descending));
        }
    }
}
