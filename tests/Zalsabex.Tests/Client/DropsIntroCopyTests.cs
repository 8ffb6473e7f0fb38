/*
 * Pick chooses a deck's intro template from each card's album and year: all one album, mostly one
 * album, a span of years, or a fallback.
 */
using Xunit;
using Zalsabex.Client.Models;

namespace Zalsabex.Tests.Client
{
    public class DropsIntroCopyTests
    {
        [Fact]
        public void DeckIntroFollowsTheCardsAlbums()
        {
            var one = DropsIntroCopy.Pick(new[] { "A", "A", "A" }, new int?[] { 1990, 1990, 1990 });
            Assert.Equal(DropsIntroTemplate.OneAlbum, one.Template);
            Assert.Equal(0, one.First);

            var mostly = DropsIntroCopy.Pick(new[] { "B", "A", "A" }, new int?[] { 1970, 1990, 1990 });
            Assert.Equal(DropsIntroTemplate.MostlyOneAlbum, mostly.Template);
            // With B, A, A the majority album A first appears at index 1, which becomes First.
            Assert.Equal(1, mostly.First);

            var span = DropsIntroCopy.Pick(new[] { "A", "B", "C", "D" }, new int?[] { 1985, 1970, null, 2001 });
            Assert.Equal(DropsIntroTemplate.AlbumSpan, span.Template);
            // 1970 at index 1 and 2001 at index 3 bound the span; the card with a null year is
            // passed over.
            Assert.Equal((1, 3), (span.First, span.Last));

            var fallback = DropsIntroCopy.Pick(new[] { "A", "B" }, new int?[] { null, 1990 });
            Assert.Equal(DropsIntroTemplate.Fallback, fallback.Template);
        }
    }
}
