/*
 * Covers three ranking helpers. TopN keeps the N highest-scored values best first, and an equal
 * score never pushes out a value already held. ConsensusVote has a value only while every vote so
 * far agrees. LibraryMostPlayed answers whether an item is in the top N even when the item itself
 * was left out of its collection.
 */
using System;
using System.Collections.Generic;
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
            // With capacity 3, c at score 1 falls out. d ties a at 5 and is ranked after it, since
            // it came later.
            Assert.Equal(new[] { "b", "a", "d" }, topn.ToArray());

            // When the set is full its lowest score is 5, so another 5 would not enter and e is
            // not kept.
            Assert.False(topn.WouldAdd(5));
            topn.Add(5, "e");
            Assert.True(topn.WouldAdd(6));
            // A score of 7 enters and drops d, the later of the two values at 5.
            topn.Add(7, "f");
            Assert.Equal(new[] { "b", "f", "a" }, topn.ToArray());

            // A capacity of zero keeps nothing.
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
            // One disagreeing vote clears Value, and a later matching vote does not restore it.
            Assert.Null(vote.Value);
        }
    }

    public class LibraryMostPlayedTests
    {
        /// <summary>
        /// Reports the same play count for any profile, and its hidden flag can be set.
        /// </summary>
        sealed class Played : ILibraryNormalizedPlayCount
        {
            public int Count;
            public bool IsHidden { get; set; }
            public int GetNormalizedPlayCount(Guid profileid) => Count;
        }

        /// <summary>
        /// A hidden item is left out of the collection, so its play-count bucket is absent; asked
        /// whether it is in the top 2 with one item ranked ahead of it and one behind, it is.
        /// </summary>
        [Fact]
        public void AnItemWithoutABucketIsInTheTopNWhenFewerThanNRankAhead()
        {
            // The comparer orders items by Count, lowest first.
            var mostplayed = new LibraryMostPlayed<Played>(Guid.Empty, false, Comparer<Played>.Create((a, b) => a.Count.CompareTo(b.Count)));
            mostplayed.AddAll(new[] { new Played { Count = 9 }, new Played { Count = 1 } });
            var hidden = new Played { Count = 5, IsHidden = true };
            mostplayed.Add(hidden);

            Assert.True(mostplayed.IsInTopN(hidden, 2));
            // With N = 1, the item at 9 ahead of it already fills the top slot.
            Assert.False(mostplayed.IsInTopN(hidden, 1));
        }
    }
}
