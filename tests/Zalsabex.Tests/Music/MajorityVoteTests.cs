/*
 * MajorityVote counts non-null values and reports the most frequent one. A tie goes to the value
 * that reached that count first, and Count leaves nulls out.
 */
using Zalsabex.Broker.Music;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class MajorityVoteTests
    {
        [Fact]
        public void MostVotesWinTiesGoToTheFirstToReachTheCountAndNullsAreNotCounted()
        {
            var vote = new MajorityVote<string>();
            Assert.Null(vote.Value);

            vote.Add("b");
            vote.Add("a");
            vote.Add(null);
            vote.Add("a");
            vote.Add("b");
            Assert.Equal(4, vote.Count);
            // After b, a, null, a, b, both values have two votes; a reached two on the fourth add,
            // b only on the fifth, so a wins.
            Assert.Equal("a", vote.Value);

            vote.Add("b");
            // A third b puts b ahead three to two.
            Assert.Equal("b", vote.Value);
        }
    }
}
