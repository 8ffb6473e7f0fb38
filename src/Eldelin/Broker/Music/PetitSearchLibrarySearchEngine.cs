/*
 * Wraps seven PetitSearch indexes, one per kind of library document, behind ISearchEngine. The Add
 * and Remove methods hand documents or IDs straight to the matching index. Search and VoiceSearch
 * build one request per category, each with its own fields, weights, popularity features and
 * scoring operator, then start every search before awaiting them together. All indexes share the
 * one spelling corrector made in the constructor. The performer index answers both performer and
 * composer lookups through two requests that differ only in their popularity feature.
 */
using PetitSearch;
using Zalsabex.Search.PetitSearch.SpellingCorrection;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music;

public class PetitSearchLibrarySearchEngine : ISearchEngine
{
    /// <summary>
    /// One index per document kind; the performer index is also searched for composers, so no
    /// separate composer index exists.
    /// </summary>
    readonly SearchIndex<LibraryTrackDocument> _trackIndex;
    readonly SearchIndex<LibraryAlbumDocument> _albumIndex;
    readonly SearchIndex<LibraryWorkDocument> _workIndex;
    readonly SearchIndex<LibraryPerformerDocument> _performerIndex;
    readonly SearchIndex<LibraryGenreDocument> _genreIndex;
    readonly SearchIndex<LibraryLabelDocument> _labelIndex;
    readonly SearchIndex<LibraryTagDocument> _tagIndex;
    /// <summary>
    /// Declared nullable but always assigned in the constructor, so every index receives the same
    /// non-null corrector instance.
    /// </summary>
    readonly PetitSpellingCorrector? spellingCorrector;

    public PetitSearchLibrarySearchEngine(bool useSharedTree = false)
    {
        // The test group read here sets up both the corrector and the analytics override. The
        // request builders below pass their own fixed testGroup value instead of this one.
        var testGroup = SearchApiConverter.GetTestGroup();

        spellingCorrector = new PetitSpellingCorrector("shared", testGroup);
        SearchApiConverter.SetTestGroupAnalyticsOverride(testGroup);

        // Album, track and work indexes pass false as the first Create argument, while performer,
        // genre, label and tag indexes pass true. All seven share the second argument, the
        // useSharedTree flag and the corrector.
        _albumIndex = SearchIndex<LibraryAlbumDocument>.Create(false, true, useSharedTree, spellingCorrector);
        _trackIndex = SearchIndex<LibraryTrackDocument>.Create(false, true, useSharedTree, spellingCorrector);
        _workIndex = SearchIndex<LibraryWorkDocument>.Create(false, true, useSharedTree, spellingCorrector);
        _performerIndex = SearchIndex<LibraryPerformerDocument>.Create(true, true, useSharedTree, spellingCorrector);
        _genreIndex = SearchIndex<LibraryGenreDocument>.Create(true, true, useSharedTree, spellingCorrector);
        _labelIndex = SearchIndex<LibraryLabelDocument>.Create(true, true, useSharedTree, spellingCorrector);
        _tagIndex = SearchIndex<LibraryTagDocument>.Create(true, true, useSharedTree, spellingCorrector);
    }

    /// <summary>
    /// Used for genres and labels. It names no fields, adds no popularity features and passes a
    /// null spellingCorrector, whereas the other builders pass "auto". The OR operator, BM25 with k
    /// 1.05 and the Top scoring operator are repeated unchanged in every builder.
    /// </summary>
    static SearchRequest BuildGenericSearchRequest(string query, int size)
    {
        return new SearchRequest(
            queryScore: query,
            requestedFields: null,
            size: size,
            requestMatchOperator: SearchOperator.OperatorOR,
            useStoredPositions: false,
            useBM25Scoring: true,
            bM25KParameter: 1.05,
            interestMetadata: false,
            scoreConfiguration: null,
            comparision: true,
            scoringOperator: ScoringOperator.ScoringOperatorTop,
            features: null,
            spellingCorrector: null,
            useLogging: true,
            useBacklogSearch: false,
            testGroup: 2
        );
    }

    /// <summary>
    /// The isPerformer flag only changes which popularity feature is applied: true gives
    /// PerformerPopularity and false gives ComposerPopularity, each with factor 6.0. Name matches
    /// get boost 2. AlsoKnownAs turns partial matching off, so only whole-term matches on alternate
    /// names count.
    /// </summary>
    static SearchRequest BuildPerformerSearchRequest(string query, int size, bool isPerformer)
    {
        return new SearchRequest(
            queryScore: query,
            requestedFields: new RequestedField[]
            {
                new RequestedField { FieldName = "Name", Boost = 2 },
                new RequestedField { FieldName = "AlsoKnownAs", UsePartialMatching = false },
            },
            size: size * 2,
            requestMatchOperator: SearchOperator.OperatorOR,
            useStoredPositions: false,
            useBM25Scoring: true,
            bM25KParameter: 1.05,
            interestMetadata: false,
            scoreConfiguration: null,
            comparision: true,
            scoringOperator: ScoringOperator.ScoringOperatorTop,
            features: new Feature[]
            {
                new Feature
                {
                    // Search calls this builder twice on the same index, once with each flag
                    // value, to fill Performers and Composers from one set of documents.
                    FeatureName = isPerformer ? "PerformerPopularity" : "ComposerPopularity",
                    Factor = 6.0
                }
            },
            spellingCorrector: "auto",
            useLogging: true,
            useBacklogSearch: false,
            testGroup: 2
        );
    }

    /// <summary>
    /// Catalog numbers get boost 3 and composers boost 2, so a query matching a catalog number
    /// ranks a work above one matching only the title at the default weight. No popularity feature
    /// is used.
    /// </summary>
    static SearchRequest BuildWorkSearchRequest(string query, int size)
    {
        return new SearchRequest(
            queryScore: query,
            requestedFields: [new RequestedField { FieldName = "Title" }, new RequestedField { FieldName = "CatalogNumbers", Boost = 3 }, new RequestedField { FieldName = "Composers", Boost = 2 }],
            size: size,
            requestMatchOperator: SearchOperator.OperatorOR,
            useStoredPositions: false,
            useBM25Scoring: true,
            bM25KParameter: 1.05,
            interestMetadata: false,
            scoreConfiguration: null,
            comparision: true,
            scoringOperator: ScoringOperator.ScoringOperatorTop,
            features: null,
            spellingCorrector: "auto",
            useLogging: true,
            useBacklogSearch: false,
            testGroup: 2
        );
    }

    /// <summary>
    /// Uses ConstScore per field rather than Boost, combined with the Sum operator rather than Top.
    /// A track matching both Title (5) and CatalogNumbers (2) therefore collects from both fields,
    /// where Top would keep only the best field. The three features add popularity, favourite and
    /// unidentified signals, with FavoriteBoost (8) weighted highest.
    /// </summary>
    static SearchRequest BuildTrackSearchRequest(string query, int size)
    {
        return new SearchRequest(
            queryScore: query,
            requestedFields: [
                new RequestedField { FieldName = "Title", ConstScore = 5 },
                new RequestedField { FieldName = "AlbumPerformedBy", ConstScore = 1 },
                new RequestedField { FieldName = "WorkTitle", ConstScore = 1.1},
                new RequestedField { FieldName = "CatalogNumbers", ConstScore = 2},
                new RequestedField { FieldName = "AlbumTitle", ConstScore = 1},
                new RequestedField { FieldName = "SecondaryPerformers", ConstScore = 1},
                new RequestedField { FieldName = "ClassicalComposers", ConstScore = 1}
            ],
            size: size,
            requestMatchOperator: SearchOperator.OperatorOR,
            useStoredPositions: false,
            useBM25Scoring: true,
            bM25KParameter: 1.05,
            interestMetadata: false,
            scoreConfiguration: null,
            comparision: true,
            scoringOperator: ScoringOperator.ScoringOperatorSum,
            features: new Feature[]
            {
                new Feature {FeatureName = "Popularity", Factor = 6.0},
                new Feature {FeatureName = "UnidentifiedBoost", Factor = 5.0},
                new Feature {FeatureName = "FavoriteBoost", Factor = 8.0},
            },
            spellingCorrector: "auto",
            useLogging: true,
            useBacklogSearch: false,
            testGroup: 2
        );
    }

    /// <summary>
    /// Title and CatalogNumbers share the top ConstScore of 10, then Version 8, PerformedBy 5,
    /// MainPerformers 4 and Credits 1. Under Sum, a title and performer match gives 10 + 5 before
    /// features. FavoriteBoost (8) outweighs Popularity (5) among the features.
    /// </summary>
    static SearchRequest BuildAlbumSearchRequest(string query, int size)
    {
        return new SearchRequest(
            queryScore: query,
            requestedFields: [
                new RequestedField { FieldName = "Title", ConstScore = 10 },
                new RequestedField { FieldName = "CatalogNumbers", ConstScore = 10 },
                new RequestedField { FieldName = "Version", ConstScore = 8 },
                new RequestedField { FieldName = "PerformedBy", ConstScore = 5 },
                new RequestedField { FieldName = "MainPerformers", ConstScore = 4 },
                new RequestedField { FieldName = "Credits", ConstScore = 1 }
            ],
            size: size,
            requestMatchOperator: SearchOperator.OperatorOR,
            useStoredPositions: false,
            useBM25Scoring: true,
            bM25KParameter: 1.05,
            interestMetadata: false,
            scoreConfiguration: null,
            comparision: true,
            scoringOperator: ScoringOperator.ScoringOperatorSum,
            features: new Feature[]
            {
                new Feature {FeatureName = "FavoriteBoost", Factor = 8},
                new Feature {FeatureName = "Popularity", Factor = 5},
                new Feature {FeatureName = "UndefinedBoost", Factor = 3}
            },
            spellingCorrector: "auto",
            useLogging: true,
            useBacklogSearch: false,
            testGroup: 2
        );
    }

    /// <summary>
    /// Deletion is keyed by document ID. The cancellation token is not forwarded to Delete, so
    /// cancelling does not reach it. The same holds for every Remove method below.
    /// </summary>
    public async Task RemoveTracks(IList<string> trackIds, CancellationToken cancellationToken)
    {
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
    /// Search in the index for all the occurences of the query in all
    /// the categories
    /// </summary>
    public async Task<LibrarySearchResults> Search(string query, int size, CancellationToken cancellationToken)
    {
        // Each Search call starts its task at once without awaiting, so all seven category
        // searches run concurrently. Each receives a freshly built request.
        var albumTask = _albumIndex.Search(BuildAlbumSearchRequest(query, size), cancellationToken);
        var trackTask = _trackIndex.Search(BuildTrackSearchRequest(query, size), cancellationToken);
        var workTask = _workIndex.Search(BuildWorkSearchRequest(query, size), cancellationToken);
        var genreTask = _genreIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);
        var labelTask = _labelIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);
        var performerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, true), cancellationToken);
        // The same performer index is queried a second time with isPerformer false, so composers
        // are ranked by ComposerPopularity. Both requests ask for size * 2 hits, e.g. size 10
        // requests 20 performers and 20 composers.
        var composerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, false), cancellationToken);

        // If any search faults or is cancelled, awaiting WhenAll throws and no partial results are
        // returned. Otherwise every task has completed by this point, so reading .Result below
        // does not block.
        await Task.WhenAll([albumTask, trackTask, workTask, genreTask, labelTask, performerTask, composerTask]);
        return new LibrarySearchResults
        {
            Albums = albumTask.Result,
            Tracks = trackTask.Result,
            Works = workTask.Result,
            Performers = performerTask.Result,
            Composers = composerTask.Result,
            Genres = genreTask.Result,
            Labels = labelTask.Result,
        };
    }

    /// <summary>
    /// Search in the index for all the occurences of the query in all the relevant categories
    /// for voice assistants.
    /// </summary>
    public async Task<LibraryVoiceSearchResults> VoiceSearch(string query, int size, CancellationToken cancellationToken)
    {
        // Only four categories are searched here: albums, tracks, performers and genres. Works,
        // labels and composers are left out.
        var albumTask = _albumIndex.Search(BuildAlbumSearchRequest(query, size), cancellationToken);
        var trackTask = _trackIndex.Search(BuildTrackSearchRequest(query, size), cancellationToken);
        // Only the performer variant is run here, with PerformerPopularity. Its results are
        // returned as Artists.
        var performerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, true), cancellationToken);
        var genreTask = _genreIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);

        // As in Search, one failed task makes this await throw, and .Result is read only after all
        // four tasks have finished.
        await Task.WhenAll([albumTask, trackTask, performerTask, genreTask]);
        return new LibraryVoiceSearchResults
        {
            Albums = albumTask.Result,
            Tracks = trackTask.Result,
            Artists = performerTask.Result,
            Genres = genreTask.Result,
        };
    }

    /// <summary>
    /// Unlike the Remove methods, each Add method passes the cancellation token to IndexDocuments.
    /// </summary>
    public async Task AddAlbumDocuments(IList<LibraryAlbumDocument> albums, CancellationToken cancellationToken)
    {
        await _albumIndex.IndexDocuments(albums, cancellationToken);
    }

    public async Task AddWorkDocuments(IList<LibraryWorkDocument> works, CancellationToken cancellationToken)
    {
        await _workIndex.IndexDocuments(works, cancellationToken);
    }

    /// <summary>
    /// Performer documents added here feed both the performer and the composer searches.
    /// </summary>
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

    public async Task AddTrackDocuments(IList<LibraryTrackDocument> tracks, CancellationToken cancellationToken)
    {
        await _trackIndex.IndexDocuments(tracks, cancellationToken);
    }
}
