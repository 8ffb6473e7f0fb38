/*
 * Checks three small Base types: MultiDictionary, which keeps several values per key, the CheapSet
 * struct, whose default value is already a usable empty set, and SHA1Hash's text and byte forms.
 */
using System.Linq;
using Base;
using Xunit;

namespace Zalsabex.Tests.Foundation
{
    public class CollectionTests
    {
        [Fact]
        public void MultiDictionary_GroupsValuesByKeyInInsertionOrder()
        {
            var tags = new MultiDictionary<string, string>();
            tags.Add("artist", "A");
            tags.Add("album", "X");
            tags.Add("artist", "B");
            // Groups follow each key's first Add, and values keep their Add order within a key.
            Assert.Equal(new[] { "artist:A,B", "album:X" }, tags.Select(g => g.Key + ":" + string.Join(",", g)));
            // Count is the number of keys; ValueCount counts every value.
            Assert.Equal(2, tags.Count);
            Assert.Equal(3, tags.ValueCount);
            Assert.Equal("A", tags.First("artist"));
            // A missing key gives an empty sequence instead of throwing.
            Assert.Empty(tags["missing"]);

            // The copy is independent, so the edits below leave tags unchanged.
            var copy = new MultiDictionary<string, string>(tags);
            copy.Replace("artist", "C");
            // Removing album's only value drops the key from enumeration.
            copy.Remove("album", "X");
            Assert.Equal(new[] { "artist:C" }, copy.Select(g => g.Key + ":" + string.Join(",", g)));
            Assert.Equal(new[] { "A", "B" }, tags.GetValues("artist"));
        }

        [Fact]
        public void CheapSet_DefaultIsEmptyAndCopiesAreIndependent()
        {
            CheapSet<string> set = default;
            Assert.True(set.IsEmpty);
            // Add returns false for a duplicate.
            Assert.True(set.Add("a"));
            Assert.False(set.Add("a"));
            set.Add("c");
            set.Add("b");
            var copy = set.Copy();
            copy.Remove("a");
            copy.Sort();
            // set keeps insertion order a, c, b, since only the copy was sorted.
            Assert.Equal(new[] { "a", "c", "b" }, set.ToArray());
            Assert.Equal(new[] { "b", "c" }, copy.ToArray());
            Assert.True(set.Intersects(new[] { "z", "b" }));
            Assert.False(copy.Intersects(new[] { "a" }));
            Assert.Equal("a", set.First);
        }

        [Fact]
        public void SHA1Hash_WritesAndReadsTheTwentyBytes()
        {
            var h = SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", h.ToString());
            // The 22-byte array at offset 1 checks WriteTo and the offset constructor away from
            // index 0.
            var buf = new byte[22];
            h.WriteTo(buf, 1);
            Assert.Equal(h, new SHA1Hash(buf, 1));
            // Get turns null input into null rather than a hash.
            Assert.Null(SHA1Hash.Get(null));
            Assert.Equal(h, SHA1Hash.Get(h.ToByteArray()));
        }
    }
}
