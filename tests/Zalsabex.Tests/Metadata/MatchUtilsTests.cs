using Eldelin;
using Xunit;

namespace Zalsabex.Tests.Metadata
{
    public class MatchUtilsTests
    {
        /// <summary>
        /// "Pt. II" and "Pt 2" read as the same track; a bracketed note on one side still lets the
        /// album titles match exactly.
        /// </summary>
        [Fact]
        public void Titles_MatchAcrossPartNumeralsAndBracketedNotes()
        {
            Assert.Equal(100, MatchUtils.FuzzyTrackTitleMatch("Shine On, Pt. II", "shine on, pt 2"));
            Assert.Equal(100, MatchUtils.FuzzyAlbumTitleMatch("Blue Train (Remastered)", "Blue Train"));
            Assert.True(MatchUtils.FuzzyAlbumTitleMatch("Blue Train", "Giant Steps") < 50);
        }

        /// <summary>
        /// "Disc N" wins over an "N/M" number, the count comes from "N/M", and a count smaller than
        /// the disc number is dropped.
        /// </summary>
        [Fact]
        public void DiscNumber_TextBeatsPair_AndInconsistentCountIsDropped()
        {
            Assert.True(MatchUtils.FuzzyDiscNumberMatch("Box Set Disc 3 - 2/4", out var disc, out var total));
            Assert.Equal(3, disc);
            Assert.Equal(4, total);

            Assert.True(MatchUtils.FuzzyDiscNumberMatch("Album Disc 5 1/2", out disc, out total));
            Assert.Equal(5, disc);
            Assert.Null(total);

            Assert.False(MatchUtils.FuzzyDiscNumberMatch("Album Disc A", out disc, out _));
        }

        /// <summary>
        /// A closing bracket that ends the string, even behind several spaces, is stripped; one
        /// followed by more text is not.
        /// </summary>
        [Fact]
        public void StripLastParenthetical_OnlyStripsATrailingNote()
        {
            Assert.Equal("ab", MatchUtils.StripLastParenthetical("ab(cdef)   "));
            Assert.Equal("Song (Live) Again", MatchUtils.StripLastParenthetical("Song (Live) Again"));
        }
    }
}
