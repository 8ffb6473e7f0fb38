/*
 * Wraps a reference search engine and a test engine, forwarding each indexing, removal, flush and
 * dispose call to both with the same arguments. Add and remove calls start both engines' tasks
 * before waiting on either, then return one combined task. Search runs both queries at once and
 * writes debug lines that compare each hit category. It returns only the reference results, and
 * VoiceSearch does the same. Feeding both engines the same document stream is what lets the logged
 * comparison line up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PetitSearch;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    public class ComparisonLibrarySearchEngine : ISearchEngine
    {
        /// <summary>
        /// Source of every result returned to callers. The test engine's results are only logged or
        /// awaited and then dropped.
        /// </summary>
        private ISearchEngine _reference_engine;
        private ISearchEngine _test_engine;

        /// <summary>
        /// Neither argument is checked for null, yet every member dereferences both engines, so
        /// both are required. Dispose later disposes both.
        /// </summary>
        public ComparisonLibrarySearchEngine(ISearchEngine reference_engine, ISearchEngine test_engine)
        {
            _reference_engine = reference_engine;
            _test_engine = test_engine;
        }

        /// <summary>
        /// Both calls are started before anything is awaited, so the two engines index concurrently
        /// from the same list instance. Task.WhenAll completes only after both finish and faults if
        /// either one faults. Every Add and Remove method below follows this pattern.
        /// </summary>
        public Task AddAlbumDocuments(IList<LibraryAlbumDocument> albums, CancellationToken cancellationToken)
        {
            // If this call throws synchronously instead of returning a faulted task, the test
            // engine is never called for this batch.
            Task t1 = _reference_engine.AddAlbumDocuments(albums, cancellationToken);
            Task t2 = _test_engine.AddAlbumDocuments(albums, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task AddWorkDocuments(IList<LibraryWorkDocument> works, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.AddWorkDocuments(works, cancellationToken);
            Task t2 = _test_engine.AddWorkDocuments(works, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task AddPerformerDocuments(IList<LibraryPerformerDocument> performers, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.AddPerformerDocuments(performers, cancellationToken);
            Task t2 = _test_engine.AddPerformerDocuments(performers, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task AddGenreDocuments(IList<LibraryGenreDocument> genres, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.AddGenreDocuments(genres, cancellationToken);
            Task t2 = _test_engine.AddGenreDocuments(genres, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task AddLabelDocuments(IList<LibraryLabelDocument> labels, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.AddLabelDocuments(labels, cancellationToken);
            Task t2 = _test_engine.AddLabelDocuments(labels, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task AddTagDocuments(IList<LibraryTagDocument> tags, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.AddTagDocuments(tags, cancellationToken);
            Task t2 = _test_engine.AddTagDocuments(tags, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task AddTrackDocuments(IList<LibraryTrackDocument> tracks, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.AddTrackDocuments(tracks, cancellationToken);
            Task t2 = _test_engine.AddTrackDocuments(tracks, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        /// <summary>
        /// Removals use the same ids in both engines, so a document has to carry the same id in
        /// each for them to stay in step.
        /// </summary>
        public Task RemoveTracks(IList<string> trackIds, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.RemoveTracks(trackIds, cancellationToken);
            Task t2 = _test_engine.RemoveTracks(trackIds, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task RemoveAlbums(IList<string> albumIds, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.RemoveAlbums(albumIds, cancellationToken);
            Task t2 = _test_engine.RemoveAlbums(albumIds, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task RemoveWorks(IList<string> workIds, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.RemoveWorks(workIds, cancellationToken);
            Task t2 = _test_engine.RemoveWorks(workIds, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task RemovePerformers(IList<string> performerIds, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.RemovePerformers(performerIds, cancellationToken);
            Task t2 = _test_engine.RemovePerformers(performerIds, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task RemoveGenres(IList<string> genreIds, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.RemoveGenres(genreIds, cancellationToken);
            Task t2 = _test_engine.RemoveGenres(genreIds, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task RemoveLabels(IList<string> labelIds, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.RemoveLabels(labelIds, cancellationToken);
            Task t2 = _test_engine.RemoveLabels(labelIds, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        public Task RemoveTags(IList<string> tagIds, CancellationToken cancellationToken)
        {
            Task t1 = _reference_engine.RemoveTags(tagIds, cancellationToken);
            Task t2 = _test_engine.RemoveTags(tagIds, cancellationToken);

            return Task.WhenAll(t1, t2);
        }

        /// <summary>
        /// Both searches start before either is awaited, so the total wait is roughly the slower
        /// engine rather than the sum of the two.
        /// </summary>
        public async Task<LibrarySearchResults> Search(string query, int size, CancellationToken cancellationToken)
        {
            Task<LibrarySearchResults> t1 = _reference_engine.Search(query, size, cancellationToken);
            Task<LibrarySearchResults> t2 = _test_engine.Search(query, size, cancellationToken);

            // The reference task is awaited first. If it faults, its exception propagates and the
            // test task is left running. If only the test task faults, the second await throws and
            // the whole search fails even though r1 is ready.
            LibrarySearchResults r1 = await t1;
            LibrarySearchResults r2 = await t2;

            // The results are concatenated into the message through their ToString output.
            Base.Log.WriteDebug("[music/search/index] comparison search engine, query: " + query);
            Base.Log.WriteDebug("[music/search/index] comparison search engine, r1: " + r1);
            Base.Log.WriteDebug("[music/search/index] comparison search engine, r2: " + r2);

            // SequenceEqual checks both count and order, using the hit type's default equality.
            // For example, hits [a, b] against [b, a] log False. A null Hits list on either side
            // makes SequenceEqual throw, which fails the search.
            Base.Log.WriteDebug($"album hits sequenceequal? {r1.Albums.Hits.SequenceEqual(r2.Albums.Hits)}");
            Base.Log.WriteDebug($"track hits sequenceequal? {r1.Tracks.Hits.SequenceEqual(r2.Tracks.Hits)}");
            Base.Log.WriteDebug($"work hits sequenceequal? {r1.Works.Hits.SequenceEqual(r2.Works.Hits)}");
            Base.Log.WriteDebug($"performer hits sequenceequal? {r1.Performers.Hits.SequenceEqual(r2.Performers.Hits)}");
            Base.Log.WriteDebug($"composer hits sequenceequal? {r1.Composers.Hits.SequenceEqual(r2.Composers.Hits)}");
            Base.Log.WriteDebug($"genre hits sequenceequal? {r1.Genres.Hits.SequenceEqual(r2.Genres.Hits)}");
            Base.Log.WriteDebug($"label hits sequenceequal? {r1.Labels.Hits.SequenceEqual(r2.Labels.Hits)}");

            // The test results are discarded once logged, so callers only ever see the reference
            // engine's answer.
            return r1;
        }

        public async Task<LibraryVoiceSearchResults> VoiceSearch(string query, int size, CancellationToken cancellationToken)
        {
            Task<LibraryVoiceSearchResults> t1 = _reference_engine.VoiceSearch(query, size, cancellationToken);
            Task<LibraryVoiceSearchResults> t2 = _test_engine.VoiceSearch(query, size, cancellationToken);

            // The test result is thrown away. It is awaited only so the call waits for it and
            // surfaces any exception it raises.
            LibraryVoiceSearchResults r1 = await t1;
            await t2;

            return r1;
        }

        /// <summary>
        /// Passes the same changed-document count to both engines, the reference engine first.
        /// </summary>
        public void OnFlushCompleted(int changedDocs)
        {
            _reference_engine.OnFlushCompleted(changedDocs);
            _test_engine.OnFlushCompleted(changedDocs);
        }

        /// <summary>
        /// The library reclaims space itself unless both engines do it on their own.
        /// </summary>
        public bool ReclaimsAfterLargeChange { get { return _reference_engine.ReclaimsAfterLargeChange && _test_engine.ReclaimsAfterLargeChange; } }

        /// <summary>
        /// The reference engine is disposed first. If its Dispose throws, the test engine's Dispose
        /// is not reached.
        /// </summary>
        public void Dispose()
        {
            _reference_engine.Dispose();
            _test_engine.Dispose();
        }
    }
}
