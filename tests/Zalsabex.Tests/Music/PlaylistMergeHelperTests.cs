using System.Collections.Generic;
using Zalsabex.Broker.Music;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class PlaylistMergeHelperTests
    {
        static List<string> Merge(string[] current, string[] old, string[] @new)
            => PlaylistMergeHelper.Merge(current, old, @new, EqualityComparer<string>.Default);

        /// <summary>
        /// The improver's replacement: the new entry takes the place of the one it replaces, and
        /// entries the client never saw stay where they are.
        /// </summary>
        [Fact]
        public void Replacement_TakesThePlaceOfTheOldEntry()
        {
            Assert.Equal(new[] { "a", "b2", "c", "d" }, Merge(new[] { "a", "b", "c", "d" }, new[] { "b", "d" }, new[] { "b2", "d" }));
        }

        /// <summary>
        /// A client's edit of an older copy: its removal and its addition (after the entry it
        /// follows) apply, and what the server added since is kept.
        /// </summary>
        [Fact]
        public void ClientEdits_ApplyOnTopOfServerChanges()
        {
            Assert.Equal(new[] { "x", "z", "w", "q" }, Merge(new[] { "x", "y", "z", "q" }, new[] { "x", "y", "z" }, new[] { "x", "z", "w" }));
            Assert.Equal(new[] { "n", "x" }, Merge(new[] { "x" }, new[] { "x" }, new[] { "n", "x" }));
        }
    }
}
