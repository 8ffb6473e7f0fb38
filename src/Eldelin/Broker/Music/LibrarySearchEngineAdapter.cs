/*
 * Routes indexing, deletion and search for seven library document types to seven per-type search
 * engines that a subclass must assign before any call. Add and Remove methods forward to
 * IndexDocuments or Delete on the matching engine. Search builds a request for each type with its
 * own field weights and feature boosts, starts seven queries at once, awaits them all and gathers
 * the results. The performer index is queried twice, once for performers and once for composers.
 * VoiceSearch does the same for four seed types, and tags are indexed and removed but are not part
 * of either search.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Search.PetitSearch.Concurrency;
using Zalsabex.Search.PetitSearch.SpellingCorrection;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Abstract base class for search adapters that provides the common implementation
    /// for all library document types. Subclasses only need to create the 7 search index instances.
    /// </summary>
    public abstract class LibrarySearchEngineAdapter : ISearchEngine, IDisposable
    {
        /// <summary>
        /// These stay null until a subclass constructor assigns them, and every method below
        /// dereferences them without a check.
        /// </summary>
        private protected ISearchEngine<LibraryTrackDocument> _trackIndex;
        private protected ISearchEngine<LibraryAlbumDocument> _albumIndex;
        private protected ISearchEngine<LibraryWorkDocument> _workIndex;
        private protected ISearchEngine<LibraryPerformerDocument> _performerIndex;
        private protected ISearchEngine<LibraryGenreDocument> _genreIndex;
        private protected ISearchEngine<LibraryLabelDocument> _labelIndex;
        private protected ISearchEngine<LibraryTagDocument> _tagIndex;
        /// <summary>
        /// Init-only, so it can only be set while a subclass is being constructed; every request
        /// builder copies it into its SearchRequest.
        /// </summary>
        private protected bool UseSpellingCorrection { get; init; }

        /// <summary>
        /// The base class owns nothing to release; subclasses whose engines hold resources override
        /// this.
        /// </summary>
        public virtual void Dispose() { }

        /// <summary>
        /// Passes no field list and adds no features, combining terms with OR, with partial
        /// matching off and equal scores shuffled; genre and label searches both use this request.
        /// </summary>
        private SearchRequest BuildGenericSearchRequest(string query, int size)
        {
            return new SearchRequest(query, null, size, SearchOperator.OR, UsePartialMatching: false, ShuffleSameScores: true, UseSpellingCorrection: UseSpellingCorrection);
        }

        /// <summary>
        /// Name carries boost 2 over AlsoKnownAs, and twice the requested size is asked for, so a
        /// size of 10 asks for 20 hits. The popularity feature is chosen by isPerformer, so one
        /// index serves both performer and composer queries.
        /// </summary>
        private SearchRequest BuildPerformerSearchRequest(string query, int size, bool isPerformer)
        {
            return new SearchRequest(query,
                [
                    new RequestedField() { FieldName = "Name", Boost = 2 },
                    new RequestedField() { FieldName = "AlsoKnownAs", UsePartialMatching = false }
                ],
                size * 2,
                SearchOperator.OR,
                UsePartialMatching: false,
                ShuffleSameScores: true,
                Features: [new Feature() { FeatureName = isPerformer ? "PerformerPopularity" : "ComposerPopularity", Factor = 6.0 }],
                ExactPhrase: "auto",
                UseSpellingCorrection: UseSpellingCorrection);
        }

        /// <summary>
        /// Catalog numbers are boosted 3 and composers 2 over the unboosted title, so a
        /// catalog-number match outranks a title match.
        /// </summary>
        private SearchRequest BuildWorkSearchRequest(string query, int size)
        {
            return new SearchRequest(query,
                [
                    new RequestedField() { FieldName = "Title" },
                    new RequestedField() { FieldName = "CatalogNumbers", Boost = 3 },
                    new RequestedField() { FieldName = "Composers", Boost = 2 },
                ],
                size,
                SearchOperator.OR,
                UsePartialMatching: false,
                ShuffleSameScores: true,
                ExactPhrase: "auto",
                UseSpellingCorrection: UseSpellingCorrection);
        }

        /// <summary>
        /// Each field adds a constant score rather than a relevance score, and Multiply combines
        /// that with the three features. Title at 5 dominates, catalog numbers at 2 come next, and
        /// work title at 1.1 slightly beats the fields at 1.
        /// </summary>
        private SearchRequest BuildTrackSearchRequest(string query, int size)
        {
            return new SearchRequest(query,
                [
                    new RequestedField() { FieldName = "Title", ConstScore = 5 },
                    new RequestedField() { FieldName = "AlbumPerformedBy", ConstScore = 1 },
                    new RequestedField() { FieldName = "WorkTitle", ConstScore = 1.1 },
                    new RequestedField() { FieldName = "CatalogNumbers", ConstScore = 2 },
                    new RequestedField() { FieldName = "AlbumTitle", ConstScore = 1 },
                    new RequestedField() { FieldName = "SecondaryPerformers", ConstScore = 1 },
                    new RequestedField() { FieldName = "ClassicalComposers", ConstScore = 1 },
                ],
                size,
                SearchOperator.OR,
                UsePartialMatching: false,
                ShuffleSameScores: true,
                ScoringOperator: ScoringOperator.Multiply,
                Features:
                [
                    new Feature() { FeatureName = "Popularity", Factor = 6.0 },
                    new Feature() { FeatureName = "UnidentifiedBoost", Factor = 5.0 },
                    new Feature() { FeatureName = "FavoriteBoost", Factor = 8.0 },
                ],
                ExactPhrase: "auto",
                UseSpellingCorrection: UseSpellingCorrection);
        }

        /// <summary>
        /// Title and catalog numbers tie at 10, ahead of version at 8, performed-by at 5, main
        /// performers at 4 and credits at 1. Among the features, favorites weigh most at 8.
        /// </summary>
        private SearchRequest BuildAlbumSearchRequest(string query, int size)
        {
            return new SearchRequest(query,
                [
                    new RequestedField() { FieldName = "Title", ConstScore = 10 },
                    new RequestedField() { FieldName = "CatalogNumbers", ConstScore = 10 },
                    new RequestedField() { FieldName = "Version", ConstScore = 8 },
                    new RequestedField() { FieldName = "PerformedBy", ConstScore = 5 },
                    new RequestedField() { FieldName = "MainPerformers", ConstScore = 4 },
                    new RequestedField() { FieldName = "Credits", ConstScore = 1 },
                ],
                size,
                SearchOperator.OR,
                UsePartialMatching: false,
                ShuffleSameScores: true,
                ScoringOperator: ScoringOperator.Multiply,
                Features:
                [
                    new Feature() { FeatureName = "FavoriteBoost", Factor = 8.0 },
                    new Feature() { FeatureName = "Popularity", Factor = 5.0 },
                    new Feature() { FeatureName = "UndefinedBoost", Factor = 3.0 },
                ],
                ExactPhrase: "auto",
                UseSpellingCorrection: UseSpellingCorrection);
        }

        /// <summary>
        /// Protected, so the adapter is only created through a subclass, which fills in the index
        /// fields.
        /// </summary>
        protected LibrarySearchEngineAdapter() { }

        // --- ISearchEngine implementation ---

        public async Task AddAlbumDocuments(IList<LibraryAlbumDocument> albums, CancellationToken cancellationToken)
        {
            // The cancellation token is passed through, so indexing can be cancelled mid-batch.
            await _albumIndex.IndexDocuments(albums, cancellationToken);
        }

        public async Task AddTrackDocuments(IList<LibraryTrackDocument> tracks, CancellationToken cancellationToken)
        {
            await _trackIndex.IndexDocuments(tracks, cancellationToken);
        }

        public async Task AddWorkDocuments(IList<LibraryWorkDocument> works, CancellationToken cancellationToken)
        {
            await _workIndex.IndexDocuments(works, cancellationToken);
        }

        public async Task AddPerformerDocuments(IList<LibraryPerformerDocument> performers, CancellationToken cancellationToken)
        {
            await _performerIndex.IndexDocuments(performers, cancellationToken);
        }

        public async Task AddGenreDocuments(IList<LibraryGenreDocument> genres, CancellationToken cancellationToken)
        {
            await _genreIndex.IndexDocuments(genres, cancellationToken);
        }

        public async Task AddLabelDocuments(IList<LibraryLabelDocument> labels, CancellationToken cancellationToken)
        {
            await _labelIndex.IndexDocuments(labels, cancellationToken);
        }

        public async Task AddTagDocuments(IList<LibraryTagDocument> tags, CancellationToken cancellationToken)
        {
            await _tagIndex.IndexDocuments(tags, cancellationToken);
        }

        public async Task RemoveTracks(IList<string> trackIds, CancellationToken cancellationToken)
        {
            // Delete receives only the ids, so the cancellation token does not reach the removal.
            await _trackIndex.Delete(trackIds);
        }

        public async Task RemoveAlbums(IList<string> albumIds, CancellationToken cancellationToken)
        {
            await _albumIndex.Delete(albumIds);
        }

        public async Task RemoveWorks(IList<string> workIds, CancellationToken cancellationToken)
        {
            await _workIndex.Delete(workIds);
        }

        public async Task RemovePerformers(IList<string> performerIds, CancellationToken cancellationToken)
        {
            await _performerIndex.Delete(performerIds);
        }

        public async Task RemoveGenres(IList<string> genreIds, CancellationToken cancellationToken)
        {
            await _genreIndex.Delete(genreIds);
        }

        public async Task RemoveLabels(IList<string> labelIds, CancellationToken cancellationToken)
        {
            await _labelIndex.Delete(labelIds);
        }

        public async Task RemoveTags(IList<string> tagIds, CancellationToken cancellationToken)
        {
            await _tagIndex.Delete(tagIds);
        }

        /// <summary>
        /// All seven searches start before the first await, so they run concurrently. If any one
        /// faults, the await on WhenAll throws and no partial results are returned. Reading Result
        /// afterwards does not block, because every task has completed by then.
        /// </summary>
        public async Task<LibrarySearchResults> Search(string query, int size, CancellationToken cancellationToken)
        {
            // Start all searches in parallel
            var albumTask = _albumIndex.Search(BuildAlbumSearchRequest(query, size), cancellationToken);
            var trackTask = _trackIndex.Search(BuildTrackSearchRequest(query, size), cancellationToken);
            var workTask = _workIndex.Search(BuildWorkSearchRequest(query, size), cancellationToken);
            var genreTask = _genreIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);
            var labelTask = _labelIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);
            var performerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, isPerformer: true), cancellationToken);
            // This is the same performer index as above, now ranked by composer popularity; its
            // hits fill Composers.
            var composerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, isPerformer: false), cancellationToken);

            // Wait for all to complete
            await Task.WhenAll(albumTask, trackTask, workTask, genreTask, labelTask, performerTask, composerTask);

            // Collect results
            return new LibrarySearchResults
            {
                Albums = albumTask.Result,
                Tracks = trackTask.Result,
                Works = workTask.Result,
                Performers = performerTask.Result,
                Composers = composerTask.Result,
                Genres = genreTask.Result,
                Labels = labelTask.Result
            };
        }

        /// <summary>
        /// Search specifically for voice radio seeds (albums, performers, tracks).
        /// </summary>
        public async Task<LibraryVoiceSearchResults> VoiceSearch(string query, int size, CancellationToken cancellationToken)
        {
            // Start searches for voice radio seeds
            var albumTask = _albumIndex.Search(BuildAlbumSearchRequest(query, size), cancellationToken);
            var trackTask = _trackIndex.Search(BuildTrackSearchRequest(query, size), cancellationToken);
            // Only the performer-popularity query runs here, and its hits are returned as Artists.
            var performerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, isPerformer: true), cancellationToken);
            var genreTask = _genreIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);

            await Task.WhenAll(albumTask, trackTask, performerTask, genreTask);

            return new LibraryVoiceSearchResults
            {
                Albums = albumTask.Result,
                Tracks = trackTask.Result,
                Artists = performerTask.Result,
                Genres = genreTask.Result
            };
        }

        /// <summary>
        /// A no-op in the base class; the Tantivy adapter overrides it to schedule background
        /// maintenance.
        /// </summary>
        public virtual void OnFlushCompleted() { }
    }
}
