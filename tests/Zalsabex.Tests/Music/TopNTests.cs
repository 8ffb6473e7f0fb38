using System.Linq;
using Zalsabex.Broker.Music;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class TopNTests
    {
        [Fact]
        public void KeepsTheHighestScoresBestFirstAndATieDoesNotDisplaceAnEarlierValue()
        {
            var topn = new TopN<string>(3);
            topn.Add(5, "a");
            topn.Add(9, "b");
            topn.Add(1, "c");
            topn.Add(5, "d");
            Assert.Equal(new[] { "b", "a", "d" }, topn.ToArray());

            Assert.False(topn.WouldAdd(5));
            topn.Add(5, "e");
            Assert.True(topn.WouldAdd(6));
            topn.Add(7, "f");
            Assert.Equal(new[] { "b", "f", "a" }, topn.ToArray());

            var none = new TopN<string>(0);
            none.Add(1, "x");
            Assert.Empty(none);
        }
    }

    public class ConsensusVoteTests
    {
        [Fact]
        public void ValueIsSetOnlyWhileEveryVoteAgrees()
        {
            var vote = new ConsensusVote<string>();
            Assert.Null(vote.Value);
            vote.Add("x");
            vote.Add("x");
            Assert.Equal("x", vote.Value);
            vote.Add("y");
            vote.Add("x");
            Assert.Null(vote.Value);
        }
    }
}
