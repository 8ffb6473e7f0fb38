/*
 * Builds a ternary tree over the tokens of three titles, then checks an exact lookup, a prefix
 * lookup and a miss. Each token goes in lowercased, with the index of its title as the document id
 * and its position as the only posting position.
 */
using System.Linq;
using PetitSearch;
using PetitSearch.Analysis;
using Xunit;

namespace Zalsabex.Tests.Search
{
    public class TernaryTreeSearchTests
    {
        [Fact]
        public void IndexedDocumentsAreFoundByWholeTokenAndByPrefix()
        {
            var tree = new TernaryTree("Name");
            // Add is reached through the IPostingTarget view of the tree, while Search is called
            // on the tree itself.
            IPostingTarget target = tree;
            var documents = new[] { "Kind of Blue", "Blue Train", "Bluebird" };
            for (int id = 0; id < documents.Length; id++)
            {
                foreach (var token in DefaultTokenizer.Tokenize(documents[id]))
                {
                    // The tokens are lowercased before they are stored, which is what lets the
                    // lowercase query "blue" match the "Blue" in titles 0 and 1.
                    target.Add(token.TransformedToken.ToLowerInvariant(), id, new[] { token.Position });
                }
            }

            var exact = tree.Search("blue", usePartialMatching: false).ToList();
            Assert.Single(exact);
            Assert.True(exact[0].IsFullMatch);
            // Title 2 is left out because its token is "bluebird", and an exact match needs the
            // whole token.
            Assert.Equal(new[] { 0, 1 }, exact[0].Postings.Select(p => p.DocumentHashId).OrderBy(x => x));

            // With partial matching left at its default, "blu" reaches ids 0 and 1 through "blue"
            // and id 2 through "bluebird".
            var prefix = tree.Search("blu").SelectMany(r => r.Postings).Select(p => p.DocumentHashId).OrderBy(x => x);
            Assert.Equal(new[] { 0, 1, 2 }, prefix);

            // "train1" runs past the stored token "train", so a prefix of a longer query gives no
            // result.
            Assert.Empty(tree.Search("train1"));
        }
    }
}
