using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PetitSearch;
using Xunit;
using Zalsabex.Broker.Music;

namespace Zalsabex.Tests.Music
{
    /// <summary>
    /// The rescoring that orders the internet radio search's track sets: more of the terms first,
    /// a document's boost among equal matches, a partial match kept, a set matching no term out.
    /// </summary>
    public class RescorerTests
    {
        public class Doc
        {
            public string DocId { get; set; }
            public string Title { get; set; }
            [Feature(0)]
            public double LibraryBoost { get; set; }
        }

        [Fact]
        public async Task TermsThenBoostOrderTheSetsAndNonMatchesAreLeftOut()
        {
            var docs = new List<Doc>
            {
                new Doc { DocId = "a", Title = "blue train", LibraryBoost = 0 },
                new Doc { DocId = "d", Title = "blue note", LibraryBoost = 0 },
                new Doc { DocId = "b", Title = "blue train", LibraryBoost = 2 },
                new Doc { DocId = "c", Title = "giant steps", LibraryBoost = 5 },
            };

            var result = await Rescorer.Rescore(docs, "blue train");

            Assert.Equal(new[] { "b", "a", "d" }, result.Hits.Select(h => h.Document.DocId));
        }
    }
}
