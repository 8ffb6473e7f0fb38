/*
 * Tests SearchIndex over a few album documents: ranking, prefix matching, deletion, operators,
 * feature weighting, reindexing, spelling correction and the schema check. IndexWith creates an
 * index, indexes the given albums and returns it ready to search, and each test disposes it.
 * AlbumDocument has exactly one id property plus a numeric feature. TwoIdDocument has two id-like
 * properties and must be rejected as soon as an index is created for it.
 */
using System.Linq;
using System.Threading.Tasks;
using PetitSearch;
using Xunit;

namespace Zalsabex.Tests.Search
{
    public class PetitSearchIndexTests
    {
        public class AlbumDocument
        {
            public string AlbumId { get; set; }
            public string Title { get; set; }
            public string[] Performers { get; set; }
            /// <summary>
            /// Marks Popularity as a feature that a request can name to weight ranking, as the
            /// second test does.
            /// </summary>
            [Feature(0.0)]
            public double Popularity { get; set; }
        }

        public class TwoIdDocument
        {
            public string AlbumId { get; set; }
            public string TrackId { get; set; }
            public string Title { get; set; }
        }

        private static AlbumDocument Album(string id, string title, string performer, double popularity = 0) =>
            new AlbumDocument { AlbumId = id, Title = title, Performers = new[] { performer }, Popularity = popularity };

        private static async Task<SearchIndex<AlbumDocument>> IndexWith(bool useSpellingCorrection, params AlbumDocument[] albums)
        {
            // The second argument enables spelling correction in the index; a search must still
            // request correction itself.
            var index = SearchIndex<AlbumDocument>.Create(true, useSpellingCorrection);
            await index.IndexDocuments(albums);
            return index;
        }

        [Fact]
        public async Task IndexedDocumentsAreFoundAndRankedByHowWellTheyMatch()
        {
            using var index = await IndexWith(false,
                Album("1", "Kind of Blue", "Miles Davis"),
                Album("2", "Blue Train", "John Coltrane"),
                Album("3", "A Love Supreme", "John Coltrane"));

            // Blue Train matches both words in order and Kind of Blue only "blue", so Blue Train
            // ranks first. A Love Supreme matches neither and is not returned.
            var result = await index.Search(new SearchRequest("blue train", Size: 10, SearchOperator: SearchOperator.Or, PhraseMatchCompoundRate: 1.5));

            Assert.Equal(new[] { "2", "1" }, result.Hits.Select(h => h.DocumentId));
            Assert.Equal("Blue Train", result.Hits[0].Document.Title);
            Assert.True(result.Hits[0].Score > result.Hits[1].Score);

            // A prefix finds the longer token; a removed document is no longer found.
            Assert.Equal(new[] { "2", "3" }, (await index.Search("coltr", 10, SearchOperator.And)).Hits.Select(h => h.DocumentId).OrderBy(x => x));
            // After album 2 is deleted, only album 3 still matches.
            await index.Delete(new[] { "2" });
            Assert.Equal(new[] { "3" }, (await index.Search("coltrane", 10, SearchOperator.And)).Hits.Select(h => h.DocumentId));
        }

        [Fact]
        public async Task OperatorsFeaturesAndReindexingDecideWhichDocumentsComeBack()
        {
            using var index = await IndexWith(false,
                Album("1", "Blue Moods", "Miles Davis", popularity: 1),
                Album("2", "Blue Moods", "Miles Davis", popularity: 9),
                Album("3", "Moods", "Someone Else"));

            // And keeps only documents with every term; AndIfAllTermsArePresent falls back to Or
            // when no document has them all.
            Assert.Equal(2, (await index.Search(new SearchRequest("blue moods", SearchOperator: SearchOperator.And))).Total);
            // Three documents contain "moods" and none contains "unknown". The fallback therefore
            // returns all three, while plain And returns none.
            Assert.Equal(3, (await index.Search(new SearchRequest("moods unknown", SearchOperator: SearchOperator.AndIfAllTermsArePresent))).Total);
            Assert.Equal(0, (await index.Search(new SearchRequest("moods unknown", SearchOperator: SearchOperator.And))).Total);

            // Equal text matches are ranked by the requested feature.
            var byPopularity = await index.Search(new SearchRequest("blue", Features: new[] { new Feature { FeatureName = "Popularity", Factor = 2 } }));
            // Both "Blue Moods" documents tie on text, so popularity 9 against 1 puts document 2
            // first.
            Assert.Equal(new[] { "2", "1" }, byPopularity.Hits.Select(h => h.DocumentId));

            // Indexing a document again replaces its old text.
            await index.IndexDocuments(new[] { Album("3", "Sketches of Spain", "Someone Else") });
            // Document 3 no longer holds "moods", so the count drops from 3 to 2.
            Assert.Equal(2, (await index.Search(new SearchRequest("moods"))).Total);
            Assert.Equal(new[] { "3" }, (await index.Search(new SearchRequest("spain"))).Hits.Select(h => h.DocumentId));
        }

        [Fact]
        public async Task MisspelledQueryFindsTheDocumentsOfItsCorrection()
        {
            using var index = await IndexWith(true,
                Album("1", "Giant Steps", "John Coltrane"),
                Album("2", "A Love Supreme", "John Coltrane"),
                Album("3", "Kind of Blue", "Miles Davis"));

            // With partial matching off, the misspelling cannot reach "coltrane" as a prefix, so
            // without correction nothing matches.
            var plain = await index.Search(new SearchRequest("coltrame", UsePartialMatching: false));
            Assert.Empty(plain.Hits);

            var corrected = await index.Search(new SearchRequest("coltrame", UsePartialMatching: false, UseSpellingCorrection: true));
            Assert.Equal(new[] { "1", "2" }, corrected.Hits.Select(h => h.DocumentId).OrderBy(x => x));
            // Each hit carries the corrected query it was found with.
            Assert.All(corrected.Hits, h => Assert.Equal("coltrane", h.SearchQuery.Query));
        }

        [Fact]
        public void DocumentTypeWithoutOneClearIdIsRejected()
        {
            // Both AlbumId and TrackId look like ids, so creation throws and the message names
            // both.
            var ex = Assert.Throws<InvalidDocumentSchemaException>(() => SearchIndex<TwoIdDocument>.Create(false));
            Assert.Contains("AlbumId", ex.Message);
            Assert.Contains("TrackId", ex.Message);
        }
    }
}
