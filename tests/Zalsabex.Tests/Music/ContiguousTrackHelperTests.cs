/*
 * Pins down when ContiguousTrackHelper counts a set of (disc, track) numbers as one unbroken run.
 * Order does not matter. Each disc's track numbers must follow on without gaps or repeats, disc
 * numbers must follow on too, and every number must be present. An empty set is not a run. When
 * the constructor flag is true, both disc and track numbering must also begin at one.
 */
using Xunit;

namespace Zalsabex.Tests.Music
{
    /// <summary>
    /// The numbering rule the library's clumping and the playlist-as-album check rest on.
    /// </summary>
    public class ContiguousTrackHelperTests
    {
        /// <summary>
        /// Adds every pair, then reads IsContiguous once at the end.
        /// </summary>
        static bool Contiguous(bool muststartatone, params (int? disc, int? track)[] items)
        {
            var helper = new ContiguousTrackHelper(muststartatone);
            foreach (var (disc, track) in items)
                helper.Add(disc, track);
            return helper.IsContiguous;
        }

        [Fact]
        public void CompleteDiscsInAnyOrderAreContiguous()
        {
            Assert.True(Contiguous(true, (2, 2), (1, 1), (2, 1), (1, 2), (1, 3)));
        }

        [Fact]
        public void GapsRepeatsAndMissingNumbersBreakTheRun()
        {
            Assert.False(Contiguous(false, (1, 1), (1, 3)));
            Assert.False(Contiguous(false, (1, 1), (1, 1), (1, 2)));
            Assert.False(Contiguous(false, (1, 1), (3, 1)));
            // A null disc number breaks the run even when the track numbers follow on.
            Assert.False(Contiguous(false, (null, 1), (null, 2)));
            // A null track number breaks the run.
            Assert.False(Contiguous(false, (1, 1), (1, null)));
            // Adding nothing at all is not contiguous.
            Assert.False(Contiguous(false));
        }

        [Fact]
        public void StartingAtOneIsRequiredOnlyWhenAsked()
        {
            // Without the flag, disc 2 can start at track 5 and disc 3 at track 4; only continuity
            // is checked.
            Assert.True(Contiguous(false, (2, 5), (2, 6), (3, 4)));
            Assert.False(Contiguous(true, (1, 2), (1, 3)));
            // With the flag, a disc numbering that starts at 2 fails even though its tracks start
            // at one.
            Assert.False(Contiguous(true, (2, 1), (2, 2)));
        }

        [Fact]
        public void ClearStartsAFreshSet()
        {
            var helper = new ContiguousTrackHelper(true);
            helper.Add(1, 5);
            // Clear drops track 5, so the later track 1 is judged on its own.
            helper.Clear();
            helper.Add(1, 1);
            Assert.True(helper.IsContiguous);
        }
    }
}
