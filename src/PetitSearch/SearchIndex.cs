/*
 * Keeps an in-memory, searchable index of one document type and answers ranked queries against it.
 * IndexDocuments runs under a write lock. It gives each document a fresh hash id, analyzes its
 * text properties into per-token positions for the trees, and records each field's token count and
 * the document's features. It can also stream the words to a spelling corrector through a channel.
 * SearchInternal runs under a read lock: it analyzes the query per field, keeps only postings
 * whose hash id is still live, and scores per query token position. It then filters by the search
 * operator, adds the field, phrase and feature bonuses, and sorts. A spelling-corrected search
 * runs one request per suggestion and merges them through MultiSearch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using PetitSearch.Analysis;
using Zalsabex.Search.PetitSearch.SpellingCorrection;

namespace PetitSearch
{
    /// <summary>
    /// In-memory full-text index of one document type. The text properties are analyzed into one
    /// ternary tree per field and analyzer; a search scores the matches with BM25 (or a field's
    /// ConstScore), phrase and all-match bonuses and the document's features. Removing or
    /// re-adding a document retires its old hash id; the tree keeps the dead postings, which
    /// searches skip.
    /// </summary>
    public sealed class SearchIndex<TDocument> : ISearchEngine<TDocument>
    {
        private readonly bool storeDocuments;
        private readonly bool useSpellingCorrection;
        private readonly PetitSpellingCorrector spellingCorrector;
        private readonly DocumentPropertyContainer<TDocument> propertyContainer;
        private readonly DocumentFeatureContainer<TDocument> featureContainer;

        /// <summary>
        /// Keyed by internal field name; PublicFieldName cuts the part after the last dot to get
        /// the property name that requests use.
        /// </summary>
        private readonly Dictionary<string, TernaryTree> treeByField = new();
        /// <summary>
        /// Token total of the live documents per field, kept in step by IndexField and
        /// RemoveDocument; SearchInternal divides it by the document count to get BM25's average
        /// field length.
        /// </summary>
        private readonly Dictionary<string, long> tokenCountByField = new();
        /// <summary>
        /// Maps a document id to its current hash id. A posting is live only while its hash id is a
        /// key of documentByHashId, so both maps must change together.
        /// </summary>
        private readonly Dictionary<string, int> hashIdById = new();
        private readonly Dictionary<int, IndexedDocument> documentByHashId = new();
        /// <summary>
        /// Index and Delete take the write lock; searches and DocumentCount take the read lock.
        /// </summary>
        private readonly ReaderWriterLockSlim indexLock = new();
        /// <summary>
        /// Used only to break ties between equal scores when a request sets ShuffleSameScores.
        /// </summary>
        private readonly Random shuffle = new();
        /// <summary>
        /// Only ever incremented, so a retired hash id is never reused and its dead postings can't
        /// come back to life.
        /// </summary>
        private int lastHashId;

        /// <summary>
        /// Per-document entry; TokenCountByField holds the field lengths that BM25 reads and that
        /// RemoveDocument subtracts from the totals.
        /// </summary>
        private sealed class IndexedDocument
        {
            public string Id;
            public TDocument Document;
            public readonly Dictionary<string, int> TokenCountByField = new();
        }

        /// <summary>
        /// Creates every text field's tree and a zero count up front, because indexing and
        /// searching index these dictionaries without checking for the key.
        /// </summary>
        private SearchIndex(bool storeDocuments, bool useSpellingCorrection, PetitSpellingCorrector spellingCorrector)
        {
            this.storeDocuments = storeDocuments;
            this.useSpellingCorrection = useSpellingCorrection;
            this.spellingCorrector = spellingCorrector;
            propertyContainer = DocumentPropertyContainer<TDocument>.Initialize();
            featureContainer = new DocumentFeatureContainer<TDocument>(propertyContainer);
            foreach (var field in propertyContainer.AllTextFields)
            {
                treeByField[field] = new TernaryTree(field);
                tokenCountByField[field] = 0;
            }
        }

        /// <summary>
        /// storeDocuments keeps each document so hits carry it (else Hit.Document is default).
        /// With useSpellingCorrection the indexed words feed the spelling corrector (a corrector
        /// of this index's own when none is given), which requests that ask for it then use.
        /// </summary>
        public static SearchIndex<TDocument> Create(bool storeDocuments, bool useSpellingCorrection = false, PetitSpellingCorrector spellingCorrector = null)
        {
            // A corrector is created here only when correction is on and none was passed; it is
            // named after the document type.
            if (useSpellingCorrection && spellingCorrector == null)
                spellingCorrector = new PetitSpellingCorrector(typeof(TDocument).Name);
            return new SearchIndex<TDocument>(storeDocuments, useSpellingCorrection, spellingCorrector);
        }

        /// <summary>
        /// Counts live documents only; a removed or replaced document's postings remain in the
        /// trees but are not counted.
        /// </summary>
        public int DocumentCount
        {
            get
            {
                indexLock.EnterReadLock();
                try { return documentByHashId.Count; }
                finally { indexLock.ExitReadLock(); }
            }
        }

        /// <summary>
        /// Returns one timing entry keyed by type name and batch size; a null or empty batch
        /// returns an empty dictionary and touches nothing.
        /// </summary>
        public async Task<Dictionary<string, long>> IndexDocuments(IList<TDocument> documents, CancellationToken cancellationToken = default)
        {
            var stats = new Dictionary<string, long>();
            if (documents == null || documents.Count == 0)
                return stats;

            var sw = Stopwatch.StartNew();
            // The words of this batch go through a channel of its own to the corrector, which
            // has learned all of them when this method returns.
            var feed = useSpellingCorrection ? Channel.CreateUnbounded<string[]>() : null;
            // The consumer is started before the lock is taken, so it reads words while the batch
            // is still being indexed.
            var consumer = feed != null ? spellingCorrector.ConsumeWords(feed.Reader, CancellationToken.None) : null;
            var feedAnalyzer = new DefaultAnalyser();

            // The whole batch is one write-locked step, so no search sees a batch half indexed.
            indexLock.EnterWriteLock();
            try
            {
                foreach (var document in documents)
                {
                    // Cancelling stops between documents: those already indexed stay, and the
                    // stats entry still uses the full batch size.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    var id = propertyContainer.GetId(document);
                    // Re-adding an id removes the old entry first, so its field counts and
                    // features are dropped and its old postings become dead.
                    if (hashIdById.TryGetValue(id, out var oldHashId))
                        RemoveDocument(oldHashId);

                    // The first document indexed gets 1; indexing the same id again gives it 2,
                    // and hash id 1 stays dead.
                    var hashId = ++lastHashId;
                    var entry = new IndexedDocument { Id = id, Document = storeDocuments ? document : default };
                    var fedFields = new HashSet<string>();

                    foreach (var accessor in propertyContainer.TextPropertiesAccessors)
                    {
                        var value = accessor.GetValue(document);
                        // A null value indexes no tokens but still records a length of 0 for the
                        // field.
                        IndexField(hashId, entry, accessor.FieldName, accessor.Analyzer, value == null ? [] : [value]);
                        Feed(feed, feedAnalyzer, fedFields, accessor.FieldName, value == null ? [] : [value]);
                    }

                    foreach (var accessor in propertyContainer.TextArrayPropertiesAccessors)
                    {
                        // A null array counts as empty, and null elements are dropped before
                        // analysis.
                        var values = accessor.GetValue(document)?.Where(x => x != null).ToList() ?? [];
                        IndexField(hashId, entry, accessor.FieldName, accessor.Analyzer, values);
                        Feed(feed, feedAnalyzer, fedFields, accessor.FieldName, values);
                    }

                    foreach (var accessor in propertyContainer.FeaturePropertiesAccessors)
                    {
                        // For example, with DefaultValue 1.0 and AcceptNegative false, a value of
                        // 0.3 is stored as 1.0.
                        var value = accessor.GetFeatureValue(document);
                        // Below the default only with AcceptNegative, as the Tantivy engine does.
                        if (!accessor.AcceptNegative && value < accessor.DefaultValue)
                            value = accessor.DefaultValue;
                        featureContainer.StoreFeature(hashId, accessor.FeatureName, value);
                    }

                    // The entry becomes live only here, after all its postings and features are in
                    // place.
                    hashIdById[id] = hashId;
                    documentByHashId[hashId] = entry;
                }
            }
            finally
            {
                indexLock.ExitWriteLock();
            }

            if (feed != null)
            {
                // Completing the writer ends the consumer's read loop; without it the await below
                // would never finish.
                feed.Writer.Complete();
                await consumer;
            }

            stats[$"Index_{typeof(TDocument).Name}_{documents.Count}"] = sw.ElapsedMilliseconds;
            return stats;
        }

        /// <summary>
        /// Builds one posting per distinct token, holding all its positions in this field, and
        /// records how many tokens the field had.
        /// </summary>
        private void IndexField(int hashId, IndexedDocument entry, string field, IAnalyzer analyzer, IList<string> values)
        {
            var positionsByToken = new Dictionary<string, List<byte>>();
            int count = 0, offset = 0;
            foreach (var value in values)
            {
                // The values of a text array follow one another with a gap of one position, so a
                // phrase never spans two values.
                int last = 0;
                foreach (var token in analyzer.Analyze(value))
                {
                    if (!positionsByToken.TryGetValue(token.TransformedToken, out var positions))
                        positionsByToken[token.TransformedToken] = positions = new List<byte>();
                    // Positions are bytes capped at 254, so every token past that point shares
                    // position 254.
                    positions.Add((byte)Math.Min(token.Position + offset, byte.MaxValue - 1));
                    last = Math.Max(last, token.Position);
                    // Every token occurrence is counted, repeats included; this count is the field
                    // length used by BM25.
                    count++;
                }
                offset += last + 1;
            }

            foreach (var kvp in positionsByToken)
            {
                var posting = new Posting(hashId, kvp.Value.ToArray());
                treeByField[field].Add(kvp.Key, hashId, ref posting);
            }

            entry.TokenCountByField[field] = count;
            tokenCountByField[field] += count;
        }

        /// <summary>
        /// Words always go through DefaultAnalyser, whatever analyzer the field is indexed with,
        /// and each value is fed as one array of tokens.
        /// </summary>
        private void Feed(Channel<string[]> feed, DefaultAnalyser analyzer, HashSet<string> fedFields, string field, IList<string> values)
        {
            // A property indexed by several analyzers is fed once.
            if (feed == null || !fedFields.Add(PublicFieldName(field)))
                return;
            foreach (var value in values)
                spellingCorrector.FeedWords(feed.Writer, analyzer.Analyze(value).Select(x => x.TransformedToken).ToArray());
        }

        /// <summary>
        /// An unknown hash id is ignored. The tree postings are left in place; removing the entry
        /// from documentByHashId is what makes them dead.
        /// </summary>
        private void RemoveDocument(int hashId)
        {
            if (!documentByHashId.Remove(hashId, out var entry))
                return;
            hashIdById.Remove(entry.Id);
            foreach (var kvp in entry.TokenCountByField)
                tokenCountByField[kvp.Key] -= kvp.Value;
            featureContainer.RemoveDocumentFeatures(hashId);
        }

        /// <summary>
        /// Unknown ids are ignored. The work is done synchronously under the write lock, and an
        /// already completed task is returned.
        /// </summary>
        public Task Delete(IEnumerable<string> documentIds)
        {
            indexLock.EnterWriteLock();
            try
            {
                foreach (var id in documentIds)
                {
                    if (hashIdById.TryGetValue(id, out var hashId))
                        RemoveDocument(hashId);
                }
            }
            finally
            {
                indexLock.ExitWriteLock();
            }
            return Task.CompletedTask;
        }

        public async Task<SearchResult<TDocument>> Search(SearchRequest request, CancellationToken cancellationToken = default)
        {
            // A null request, or a null, empty or whitespace query, gives the empty result without
            // taking the lock.
            if (request == null || string.IsNullOrWhiteSpace(request.Query?.Query))
                return SearchResult<TDocument>.Empty;

            if (request.UseSpellingCorrection)
                return await SpellingAdjustedSearch(request, cancellationToken);

            return SearchInternal(request, cancellationToken);
        }

        /// <summary>
        /// Passes null fields, so every text field is searched; the string becomes a QueryScore
        /// with weight 1 through the implicit conversion.
        /// </summary>
        public Task<SearchResult<TDocument>> Search(string query, int size = 10, SearchOperator searchOperator = SearchOperator.And, CancellationToken cancellationToken = default)
        {
            return Search(new SearchRequest(query, null, size, searchOperator), cancellationToken);
        }

        /// <summary>
        /// Searches the corrector's suggestions for the query (and the query itself), each
        /// weighted by its suggestion score, and merges the hits per document.
        /// </summary>
        private async Task<SearchResult<TDocument>> SpellingAdjustedSearch(SearchRequest initialRequest, CancellationToken cancellationToken)
        {
            // Thrown only on correction searches, when the index was created without a corrector.
            if (spellingCorrector == null)
                throw new InvalidOperationException("UseSpellingCorrection requires a PetitSpellingCorrector at construction time.");

            var initialQueryLowered = initialRequest.Query.Query.Trim().ToLowerInvariant();
            var suggestions = spellingCorrector.SuggestSentences(initialQueryLowered);
            var edit = new EditDistance(default(EditDistance.DistanceAlgorithm));
            var tolerance = PetitSpellingCorrector.GetMaxErrorTolerance(initialQueryLowered);
            var searchRequests = new List<SearchRequest>(suggestions.Count + 1);

            foreach (var s in suggestions)
            {
                // The comparison uses lowercase on both sides; a suggestion for which Compare
                // returns -1 is skipped.
                var distance = edit.Compare(s.Query.ToLowerInvariant(), initialQueryLowered, tolerance);
                if (distance == -1)
                    continue;
                // A corrected sentence is searched without partial matching.
                var fields = initialRequest.Fields?.Select(x => x.CloneWith(distance == 0 && x.UsePartialMatching)).ToArray();
                var request = initialRequest.CloneWith(new QueryScore { Query = s.Query, Score = s.Score, Distance = distance }, fields);
                searchRequests.Add(distance == 0 ? request : request with { UsePartialMatching = false });
            }

            // The typed query is added with its own weight unless a suggestion already has exactly
            // the same text; the comparison is case-sensitive.
            if (!searchRequests.Any(sr => sr.Query.Query == initialRequest.Query.Query))
                searchRequests.Add(initialRequest);

            if (cancellationToken.IsCancellationRequested)
                return SearchResult<TDocument>.Empty;

            return await MultiSearch(searchRequests, new MultiSearchOptions(initialRequest.Size, MultiSearchMergeScoreStrategy.TopScore, true), cancellationToken);
        }

        /// <summary>
        /// Throws ArgumentNullException both for a null list and for an empty one. Each request is
        /// searched under its own read lock, so indexing can take place between them.
        /// </summary>
        public Task<SearchResult<TDocument>> MultiSearch(List<SearchRequest> requests, MultiSearchOptions options, CancellationToken cancellationToken)
        {
            if (requests == null || requests.Count == 0)
                throw new ArgumentNullException(nameof(requests));

            // Each document keeps its best hit over all the queries.
            var finalHits = requests
                .SelectMany(r => SearchInternal(r, cancellationToken).Hits)
                .GroupBy(x => x.DocumentId)
                .Select(g => Hit<TDocument>.FromSortedHits(options.MultiSearchMergeScoreStrategy,
                    g.OrderBy(h => h.Score).ThenBy(h => h.SearchQuery.Query, StringComparer.Ordinal).ToArray()))
                .OrderByDescending(x => x.Score)
                .ThenBy(x => x.DocumentId, StringComparer.Ordinal)
                .Take(options.Size)
                .ToList();

            // The total is the number of merged hits after Take, not the number of documents
            // matched.
            return Task.FromResult(new SearchResult<TDocument>(finalHits, finalHits.Count));
        }

        /// <summary>
        /// Accumulates one document's matches, keyed by field and then by query token position;
        /// MatchedQueryPositions spans all fields.
        /// </summary>
        private sealed class DocumentMatches
        {
            // Best score of each query position in each field, and the field positions it matched.
            public readonly Dictionary<string, Dictionary<byte, double>> ScoreByField = new();
            public readonly Dictionary<string, Dictionary<byte, byte[]>> PositionsByField = new();
            public readonly HashSet<byte> MatchedQueryPositions = new();
        }

        private SearchResult<TDocument> SearchInternal(SearchRequest request, CancellationToken cancellationToken)
        {
            // The defaults are K 1.2 and B 0.2, as read by the BM25 formula below.
            var scoreConfig = request.ScoreConfiguration ?? new ScoreConfiguration(1.2, 0.2);
            var matches = new Dictionary<int, DocumentMatches>();
            var queryPositions = new SortedSet<byte>();

            indexLock.EnterReadLock();
            try
            {
                int documentCount = documentByHashId.Count;
                if (documentCount == 0)
                    return SearchResult<TDocument>.Empty;

                foreach (var (field, requested) in ResolveFields(request.Fields))
                {
                    var analyzer = propertyContainer.AnalyzerByField[field];
                    var tree = treeByField[field];
                    // At least 1, so a field without tokens can't cause a division by zero.
                    double averageLength = Math.Max(1.0, (double)tokenCountByField[field] / documentCount);

                    // The query is analyzed again with each field's analyzer, and queryPositions
                    // collects the union of their positions.
                    foreach (var token in analyzer.Analyze(request.Query.Query))
                    {
                        queryPositions.Add(token.Position);
                        // Prefix matching needs all four conditions: the request, the requested
                        // field, the analyzer and the token must each allow it.
                        bool usePartial = request.UsePartialMatching && requested.UsePartialMatching
                            && analyzer.SupportsPartialMatching() && token.UseForPrefixMatching;

                        foreach (var item in tree.Search(token.TransformedToken, usePartial))
                        {
                            // Dead postings are dropped before counting, so live.Count is the
                            // document frequency among live documents.
                            var live = item.Postings.Where(p => documentByHashId.ContainsKey(p.DocumentHashId)).ToList();
                            if (live.Count == 0)
                                continue;

                            // Example: with 10 documents and 1 match, idf is ln(1 + 9.5/1.5),
                            // about 1.99.
                            double idf = Math.Log(1 + (documentCount - live.Count + 0.5) / (live.Count + 0.5));
                            // A prefix match counts for the share of the indexed token it covers.
                            double partialFactor = item.IsFullMatch ? 1.0 : (double)token.TransformedToken.Length / item.FieldTokenLength;

                            foreach (var posting in live)
                            {
                                var document = documentByHashId[posting.DocumentHashId];
                                double length = document.TokenCountByField.GetValueOrDefault(field);
                                double tf = posting.TermFrequency;
                                // Example: with idf 1.99, tf 1 and a length equal to the average,
                                // the denominator is 1 + 1.2 × 1 = 2.2 and bm25 is 1.99. At twice
                                // the average length the denominator is 2.44, giving about 1.79.
                                double bm25 = idf * tf * (scoreConfig.K + 1)
                                    / (tf + scoreConfig.K * (1 - scoreConfig.B + scoreConfig.B * length / averageLength));
                                // When ConstScore is set it replaces bm25, but the prefix factor
                                // and the boost still apply.
                                double score = (requested.ConstScore ?? bm25) * partialFactor * requested.Boost;

                                if (!matches.TryGetValue(posting.DocumentHashId, out var documentMatches))
                                    matches[posting.DocumentHashId] = documentMatches = new DocumentMatches();
                                if (!documentMatches.ScoreByField.TryGetValue(field, out var scores))
                                {
                                    documentMatches.ScoreByField[field] = scores = new Dictionary<byte, double>();
                                    documentMatches.PositionsByField[field] = new Dictionary<byte, byte[]>();
                                }
                                // Only the best score per query position counts, so several prefix
                                // expansions of one query token don't add up; the positions kept
                                // are those of the best posting.
                                if (!scores.TryGetValue(token.Position, out var best) || score > best)
                                {
                                    scores[token.Position] = score;
                                    documentMatches.PositionsByField[field][token.Position] = posting.AllPositions.ToArray();
                                }
                                // The position counts as matched even when its score isn't the
                                // best seen.
                                documentMatches.MatchedQueryPositions.Add(token.Position);
                            }
                        }
                    }
                }

                // The number of distinct query positions across all searched fields; it drives the
                // operator and the all-match bonus.
                int termCount = queryPositions.Count;
                int required = RequiredMatches(request, termCount, matches.Values);
                var selectedFeatures = (request.Features ?? []).Where(f => f.FeatureName != null).ToDictionary(f => f.FeatureName);

                var hits = new List<Hit<TDocument>>();
                foreach (var (hashId, documentMatches) in matches)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    // Documents matching fewer query positions than the operator requires are
                    // dropped before scoring.
                    if (documentMatches.MatchedQueryPositions.Count < required)
                        continue;

                    double score = TextScore(request, documentMatches, queryPositions);
                    if (documentMatches.MatchedQueryPositions.Count == termCount)
                        score *= request.AllMatchBonusFactor;

                    if (selectedFeatures.Count > 0)
                    {
                        // Example: a text score of 2 with one feature whose factor is 1 and value
                        // 0.5 gives 3 with Multiply and 2.5 otherwise.
                        double boost = featureContainer.GetDocumentFeatureValueTuples(hashId, selectedFeatures)
                            .Sum(t => selectedFeatures[t.Item1].Factor * t.Item2);
                        score = request.ScoringOperator == ScoringOperator.Multiply ? score * (1 + boost) : score + boost;
                    }

                    var document = documentByHashId[hashId];
                    // The score is scaled by the query's weight, so a suggestion with weight 0.8
                    // keeps 80% of it.
                    hits.Add(new Hit<TDocument>(score * request.Query.Score, document.Document, document.Id, request.Query, null));
                }

                // If cancellation stopped the loop, the hits found so far are ranked and returned.
                var ordered = hits.OrderByDescending(h => h.Score);
                var ranked = request.ShuffleSameScores
                    ? ordered.ThenBy(_ => shuffle.Next())
                    : ordered.ThenBy(h => h.DocumentId, StringComparer.Ordinal);
                // The total counts all hits that passed the filter, before Size cuts the list.
                return new SearchResult<TDocument>(ranked.Take(request.Size).ToList(), hits.Count);
            }
            finally
            {
                indexLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The internal fields to search with the requested settings of each: all text fields when
        /// none are requested, else every analyzer's field of each requested property.
        /// </summary>
        private IEnumerable<(string Field, RequestedField Requested)> ResolveFields(RequestedField[] fields)
        {
            // With no requested fields, each distinct property name is searched with default
            // settings.
            var requested = fields ?? propertyContainer.AllTextFields.Select(PublicFieldName).Distinct()
                .Select(name => new RequestedField { FieldName = name }).ToArray();
            foreach (var rf in requested)
            {
                // A requested name that matches no property yields no fields and is silently left
                // out.
                foreach (var field in propertyContainer.AllTextFields.Where(f => PublicFieldName(f) == rf.FieldName))
                    yield return (field, rf);
            }
        }

        /// <summary>
        /// Returns how many distinct query positions a document must match.
        /// </summary>
        private static int RequiredMatches(SearchRequest request, int termCount, IEnumerable<DocumentMatches> matches)
        {
            switch (request.SearchOperator)
            {
                case SearchOperator.And:
                    return termCount;
                case SearchOperator.Or:
                    return 1;
                case SearchOperator.Msm:
                    // A count, or else half the terms rounded up ("auto").
                    return int.TryParse(request.MinimumShouldMatch, out var count) ? Math.Min(count, termCount) : (termCount + 1) / 2;
                case SearchOperator.AndIfAllTermsArePresent:
                    // All terms are required if any document matches them all; otherwise one is
                    // enough.
                    return matches.Any(m => m.MatchedQueryPositions.Count == termCount) ? termCount : 1;
                default:
                    throw new ArgumentOutOfRangeException(nameof(request), request.SearchOperator, "Unsupported SearchOperator");
            }
        }

        /// <summary>
        /// A field scores the sum of its best scores per position. The phrase bonus raises
        /// PhraseMatchCompoundRate to the number of adjacent pairs: rate 1.5 with 2 pairs
        /// multiplies by 2.25. Max is checked before best fields, and any other operator sums the
        /// fields.
        /// </summary>
        private static double TextScore(SearchRequest request, DocumentMatches matches, SortedSet<byte> queryPositions)
        {
            var fieldScores = new List<double>();
            foreach (var (field, scores) in matches.ScoreByField)
            {
                double fieldScore = scores.Values.Sum();
                if (request.IsPhraseMatchingActive)
                    fieldScore *= Math.Pow(request.PhraseMatchCompoundRate, AdjacentPairs(matches.PositionsByField[field], queryPositions));
                fieldScores.Add(fieldScore);
            }

            if (request.ScoringOperator == ScoringOperator.Max)
                return fieldScores.Max();

            if (request.IsBestFieldsActive)
            {
                // Each query token counts with its best field only.
                return queryPositions.Sum(q => matches.ScoreByField.Values.Select(s => s.GetValueOrDefault(q)).DefaultIfEmpty().Max());
            }

            return fieldScores.Sum();
        }

        /// <summary>How many neighbouring query tokens stand side by side, in order, in the field.</summary>
        private static int AdjacentPairs(Dictionary<byte, byte[]> positionsByQueryPosition, SortedSet<byte> queryPositions)
        {
            int pairs = 0;
            byte? previous = null;
            foreach (var q in queryPositions)
            {
                if (previous.HasValue
                    && positionsByQueryPosition.TryGetValue(previous.Value, out var before)
                    && positionsByQueryPosition.TryGetValue(q, out var after)
                    && before.Any(p => after.Contains((byte)(p + 1))))
                {
                    pairs++;
                }
                previous = q;
            }
            return pairs;
        }

        private static string PublicFieldName(string internalFieldName)
        {
            // For example, "Artist.Default" becomes "Artist"; a name without a dot is returned
            // unchanged.
            var dot = internalFieldName.LastIndexOf('.');
            return dot < 0 ? internalFieldName : internalFieldName[..dot];
        }

        public void Dispose()
        {
            // Disposing only releases the lock; any later call that takes the lock throws
            // ObjectDisposedException.
            indexLock.Dispose();
        }
    }
}
