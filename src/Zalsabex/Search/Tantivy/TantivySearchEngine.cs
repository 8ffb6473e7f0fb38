/*
 * Indexes and searches documents of a generic type through a native Tantivy index wrapper. The
 * constructor reads text, text-array and feature accessors from a property container, builds field
 * and feature name lists and a serialization plan of pre-encoded JSON names, and opens the index
 * in a caller-given or fresh temporary directory. Indexing, deletion and compaction all pass
 * through a one-slot semaphore and work on native batches; each document is written as UTF-8 JSON
 * into a reused buffer and added with its UTF-8 id. Searches map a request onto a native request.
 * Spelling correction turns one query into several, which MultiSearch runs and merges by document
 * id; hits carry ids and scores but no document objects.
 */
using System.Buffers;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using PetitSearch;
using Zalsabex.Search.PetitSearch.SpellingCorrection;
using Zalsabex.Search.Tantivy.Bindings;

namespace Zalsabex.Search.Tantivy;

/// <summary>
/// Owns both the native index and the write gate, and disposes them in Dispose.
/// </summary>
public sealed class TantivySearchEngine<TDocument> : ISearchEngine<TDocument>, ISupportsCompaction
{
    private readonly bool _useMmap;

    /// <summary>
    /// Backing directory: the caller's path only when useMmap is true and a path was given,
    /// otherwise a new directory under the system temp path.
    /// </summary>
    private readonly string _indexPath;
    private readonly DocumentPropertyContainer<TDocument> _propertyContainer;
    /// <summary>
    /// Distinct public names of text and text-array properties, sent to the native index as its
    /// field list; they come from a HashSet, so their order is not guaranteed.
    /// </summary>
    private readonly string[] _fieldNames;
    private readonly string[] _featureNames;

    // Serialization plan: pre-encoded JSON property names with their value accessors.
    private readonly (JsonEncodedText Name, Func<TDocument, string> Get)[] _textFields;
    private readonly (JsonEncodedText Name, Func<TDocument, IEnumerable<string>> Get)[] _textArrayFields;
    /// <summary>
    /// When AcceptNegative is false, values below Default are raised to Default during
    /// serialization.
    /// </summary>
    private readonly (JsonEncodedText Name, Func<TDocument, double> Get, double Default, bool AcceptNegative)[] _featureFields;

    // Precomputed feature config sent with every search request when the caller
    // doesn't supply request-specific features. Null when the type has no
    // Feature properties.
    private readonly TantivyFeatureConfig[]? _defaultFeatures;
    /// <summary>
    /// Required when a request sets UseSpellingCorrection; otherwise SpellingAdjustedSearch throws.
    /// </summary>
    private readonly PetitSpellingCorrector? _spellingCorrector;
    private readonly TantivyIndex _index;
    /// <summary>
    /// Only Dispose reads this flag, so a second Dispose call does nothing.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// One-slot gate, so at most one write, delete or compaction batch is open at a time; searches
    /// never take it.
    /// </summary>
    private readonly SemaphoreSlim _writeGate = new(1, 1);

    /// <summary>
    /// The order matters here: the property container must exist before the field names, feature
    /// names and serialization plan are derived from it.
    /// </summary>
    public TantivySearchEngine(
        bool useMmap,
        string? indexPath = null,
        PetitSpellingCorrector? spellingCorrector = null)
    {
        _useMmap = useMmap;

        _propertyContainer = DocumentPropertyContainer<TDocument>.Initialize();
        _fieldNames = GetSearchableFieldNames();
        _featureNames = _propertyContainer.FeaturePropertiesAccessors.Select(f => f.FeatureName).ToArray();
        (_textFields, _textArrayFields, _featureFields) = BuildSerializationPlan();
        // Each feature gets factor 1.0; for example, two feature properties give two configs with
        // Factor 1.0.
        _defaultFeatures = _featureNames.Length == 0
            ? null
            : _featureNames.Select(name => new TantivyFeatureConfig { Name = name, Factor = 1.0 }).ToArray();
        _spellingCorrector = spellingCorrector;

        // When useMmap is false, any indexPath passed in is ignored.
        if (useMmap && indexPath is not null)
        {
            _indexPath = indexPath;
        }
        else
        {
            // The "N" format gives the GUID as 32 hex digits without dashes, so each engine gets
            // its own directory.
            _indexPath = Path.Combine(Path.GetTempPath(),
                "tantivy_" + typeof(TDocument).Name + "_" + Guid.NewGuid().ToString("N"));
        }

        // Has no effect if the directory already exists.
        Directory.CreateDirectory(_indexPath);
        try
        {
            _index = TantivyIndex.Open(new TantivyIndexOptions
            {
                FieldNames = _fieldNames,
                FeatureNames = _featureNames,
                Path = _indexPath,
                UseMmap = useMmap
            });
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException (including its subclasses) is wrapped with the type
            // name; other exceptions pass through unchanged.
            throw new InvalidOperationException("Failed to create Tantivy index for " + typeof(TDocument).Name, ex);
        }
    }

    public int DocumentCount
    {
        get
        {
            // Reports 0 after the index has been disposed instead of throwing.
            try { return _index.DocCount; }
            catch (ObjectDisposedException) { return 0; }
        }
    }

    /// <summary>
    /// List overload: all documents go into one native transaction. The result holds one timing
    /// entry, keyed by type name and list count.
    /// </summary>
    public async Task<Dictionary<string, long>> IndexDocuments(IList<TDocument> documents, CancellationToken cancellationToken = default)
    {
        if (documents == null || documents.Count == 0)
            return new Dictionary<string, long>();

        // If the wait is cancelled, the exception is raised before the try block, so the finally
        // never releases a slot that was not taken.
        await _writeGate.WaitAsync(cancellationToken);
        TantivyBatch? batch = null;
        try
        {
            var stats = new Dictionary<string, long>();
            var sw = Stopwatch.StartNew();

            // No commit interval: one native transaction for the whole list.
            batch = BeginBatch();

            // Serialize each document straight to a UTF-8 byte buffer and hand the
            // byte span to the native writer.
            var jsonBuffer = new ArrayBufferWriter<byte>(4096);
            // One writer and buffer are shared by all documents; SerializeDocumentToBuffer resets
            // them for each document.
            using var jsonWriter = new Utf8JsonWriter(jsonBuffer);

            // Reusable byte buffer for the document id - grown only when a longer id
            // is seen.
            byte[] idBuffer = new byte[256];

            foreach (var doc in documents)
            {
                // On cancellation the loop stops, but the documents added so far are still
                // committed. The stats key still uses documents.Count.
                if (cancellationToken.IsCancellationRequested)
                    break;

                var docId = _propertyContainer.GetId(doc);
                AddDocument(batch, doc, docId, jsonBuffer, jsonWriter, ref idBuffer);
            }

            batch.Commit();

            sw.Stop();
            stats[$"Index_{typeof(TDocument).Name}_{documents.Count}"] = sw.ElapsedMilliseconds;
            return stats;
        }
        finally
        {
            // The batch is disposed whether or not Commit was reached, and then the gate is
            // released.
            batch?.Dispose();
            ReleaseWriteSlot();
        }
    }

    /// <summary>
    /// Streaming overload: a null sequence returns empty stats without taking the gate, and
    /// batchSize below 1 is treated as 1.
    /// </summary>
    public async Task<Dictionary<string, long>> IndexDocuments(IEnumerable<TDocument> documents, int batchSize = 500_000, CancellationToken cancellationToken = default)
    {
        if (documents == null)
            return new Dictionary<string, long>();

        await _writeGate.WaitAsync(cancellationToken);
        TantivyBatch? batch = null;
        try
        {
            var stats = new Dictionary<string, long>();
            var sw = Stopwatch.StartNew();
            var totalIndexed = 0;

            // commitEvery bounds each native transaction for arbitrarily large
            // streams - the native writer commits and opens a fresh transaction
            // whenever the counter reaches batchSize.
            batch = BeginBatch("", Math.Max(batchSize, 1));

            var jsonBuffer = new ArrayBufferWriter<byte>(4096);
            using var jsonWriter = new Utf8JsonWriter(jsonBuffer);
            // Reusable byte buffer for the document id - grown only when a longer id
            // is seen.
            byte[] idBuffer = new byte[256];

            foreach (var doc in documents)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;

                var docId = _propertyContainer.GetId(doc);
                try
                {
                    // Add can raise a begin-batch failure, because the streaming batch opens a new
                    // transaction after every commitEvery documents. It is converted the same way
                    // as a failure from BeginBatch, but without context text.
                    AddDocument(batch, doc, docId, jsonBuffer, jsonWriter, ref idBuffer);
                }
                catch (TantivyBeginBatchException ex)
                {
                    throw BeginBatchFailure(ex);
                }
                // Counted only after a successful add, so the stats key reflects the documents
                // actually sent, even after cancellation.
                totalIndexed++;
            }

            batch.Commit();

            sw.Stop();
            stats[$"Index_{typeof(TDocument).Name}_{totalIndexed}"] = sw.ElapsedMilliseconds;
            return stats;
        }
        finally
        {
            batch?.Dispose();
            ReleaseWriteSlot();
        }
    }

    /// <summary>
    /// End-to-end search: optional sentence spelling correction, then
    /// <see cref="SearchInternal"/>. <see cref="SearchRequest.UseSpellingCorrection"/>
    /// is the only switch.
    /// </summary>
    public async Task<SearchResult<TDocument>> Search(SearchRequest request, CancellationToken cancellationToken = default)
    {
        // A null request or a blank query returns Empty without reaching the index.
        if (request == null || string.IsNullOrWhiteSpace(request.Query.Query))
            return SearchResult<TDocument>.Empty;

        if (request.UseSpellingCorrection)
            return await SpellingAdjustedSearch(request, cancellationToken);

        return await SearchInternal(request, cancellationToken);
    }

    private async Task<SearchResult<TDocument>> SpellingAdjustedSearch(SearchRequest initialRequest, CancellationToken cancellationToken)
    {
        if (_spellingCorrector == null)
        {
            throw new InvalidOperationException("UseSpellingCorrection requires a PetitSpellingCorrector at construction time.");
        }

        // Suggestions and distances work on the trimmed, lowered query, but the identity check
        // below compares the original text.
        var initialQueryLowered = initialRequest.Query.Query.Trim().ToLowerInvariant();
        var suggestions = _spellingCorrector.SuggestSentences(initialQueryLowered);
        var edit = new EditDistance(default(EditDistance.DistanceAlgorithm));
        var tolerance = PetitSpellingCorrector.GetMaxErrorTolerance(initialQueryLowered);
        var searchRequests = new List<SearchRequest>(suggestions.Count + 1);

        foreach (var s in suggestions)
        {
            // A result of -1 is treated as outside the tolerance, and that suggestion is dropped.
            var distance = edit.Compare(s.Query.ToLowerInvariant(), initialQueryLowered, tolerance);
            if (distance == -1)
                continue;
            // Only a suggestion identical to the lowered query (distance 0) keeps each field's
            // partial matching; corrected queries use exact matching. Null fields stay null.
            var fields = initialRequest.Fields?.Select(x => x.CloneWith(distance == 0 && x.UsePartialMatching)).ToArray();
            // The suggestion's own score becomes the query score of its request.
            searchRequests.Add(initialRequest.CloneWith(new QueryScore { Query = s.Query, Score = s.Score }, fields));
        }

        // Keep the user's own query unless a correction already matches it exactly.
        if (searchRequests.Count == 0
            || !searchRequests.Any(sr => sr.Query.Query == initialRequest.Query.Query))
        {
            // The comparison is ordinal and case-sensitive. For example, a typed "Shoes" with the
            // suggestion "shoes" at distance 0 still adds the original request, so both run.
            searchRequests.Add(initialRequest);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return SearchResult<TDocument>.Empty;
        }

        // Runs the queries in parallel and merges them with TopScore, capped at the user's
        // requested size.
        return await MultiSearch(searchRequests,
            new MultiSearchOptions(initialRequest.Size, MultiSearchMergeScoreStrategy.TopScore, false),
            cancellationToken);
    }

    private async Task<SearchResult<TDocument>> SearchInternal(SearchRequest request, CancellationToken cancellationToken)
    {
        // Without a request configuration, BM25 uses k = 1.2 and b = 0.2.
        var scoreConfig = request.ScoreConfiguration ?? new ScoreConfiguration(1.2, 0.2);
        // Any operator outside And, Or and Msm throws rather than falling back to a default.
        var searchOperatorString = request.SearchOperator switch
        {
            SearchOperator.And => "and",
            SearchOperator.Or => "or",
            SearchOperator.Msm => "msm",
            _ => throw new ArgumentOutOfRangeException(nameof(request), request.SearchOperator, $"Unsupported SearchOperator: {request.SearchOperator}")
        };

        // Any ScoringOperator other than Multiply is sent as "add". Fields may be null, and
        // request features replace the defaults only when at least one is given.
        var tantivyRequest = new TantivySearchRequest
        {
            Query = request.Query.Query,
            MaxResults = request.Size,
            BestFields = request.IsBestFieldsActive,
            ScoringOperator = request.ScoringOperator == ScoringOperator.Multiply ? "multiply" : "add",
            AllMatchBonus = request.AllMatchBonusFactor,
            PhraseMatching = request.IsPhraseMatchingActive,
            PhraseCompoundRate = request.PhraseMatchCompoundRate,
            Bm25K = scoreConfig.K,
            Bm25B = scoreConfig.B,
            SearchOperator = searchOperatorString,
            QueryScore = request.Query.Score,
            MinimumShouldMatch = request.MinimumShouldMatch,

            Fields = MapFields(request.Fields),

            // Request-specific features replace the precomputed default config.
            Features = request.Features is { Length: > 0 }
                ? Array.ConvertAll(request.Features, f => new TantivyFeatureConfig { Name = f.FeatureName, Factor = f.Factor })
                : _defaultFeatures
        };

        TantivySearchResults results;
        try
        {
            results = _index.Search(tantivyRequest);
        }
        catch (ObjectDisposedException)
        {
            // A disposed native index surfaces as an ObjectDisposedException named after this
            // engine.
            throw DisposedEngineException();
        }

        var hits = new List<Hit<TDocument>>(results.Hits.Length);
        foreach (var h in results.Hits)
        {
            // Cancellation cuts the hit list short, but Total is still the native total.
            if (cancellationToken.IsCancellationRequested)
                break;
            // The document slot is left as default; callers get the id, score and originating
            // query only.
            hits.Add(new Hit<TDocument>(h.Score, default, h.Id, request.Query, null));
        }

        return new SearchResult<TDocument>(hits, results.Total);
    }

    private static TantivyFieldConfig[]? MapFields(RequestedField[]? fields)
    {
        // Null stays null. Otherwise each requested field is copied one-to-one with its boost,
        // partial matching and constant-score settings.
        if (fields is null) return null;
        return Array.ConvertAll(fields, rf => new TantivyFieldConfig
        {
            Name = rf.FieldName,
            Boost = rf.Boost,
            UsePartialMatching = rf.UsePartialMatching,
            ConstScore = rf.ConstScore
        });
    }

    public Task<SearchResult<TDocument>> Search(string query, int size = 10, SearchOperator searchOperator = SearchOperator.And, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(query))
            return Task.FromResult(SearchResult<TDocument>.Empty);

        // Wraps the string in a SearchRequest with no field list, and goes through the full Search
        // path.
        return Search(new SearchRequest((QueryScore)query, null, size, searchOperator), cancellationToken);
    }

    public async Task<SearchResult<TDocument>> MultiSearch(List<SearchRequest> requests, CancellationToken cancellationToken)
    {
        // Size comes from the first request, or 100 for an empty list, which the overload below
        // then rejects.
        return await MultiSearch(requests, new MultiSearchOptions(requests.FirstOrDefault()?.Size ?? 100, MultiSearchMergeScoreStrategy.TopScore, false), cancellationToken);
    }

    public async Task<SearchResult<TDocument>> MultiSearch(
        List<SearchRequest> requests,
        MultiSearchOptions options,
        CancellationToken cancellationToken)
    {
        // An empty list is rejected with ArgumentNullException, the same as null.
        if (requests == null || requests.Count == 0)
            throw new ArgumentNullException(nameof(requests));

        if (cancellationToken.IsCancellationRequested)
        {
            return SearchResult<TDocument>.Empty;
        }

        var searchTasks = new List<Task<SearchResult<TDocument>>>(requests.Count);
        foreach (var searchRequest in requests)
        {
            // In single-threaded mode each request is awaited in order before the next starts;
            // otherwise each one runs on the thread pool and all are awaited together.
            if (options.ForceSingleThreaded)
            {
                var searchTask = SearchInternal(searchRequest, cancellationToken);
                await searchTask;
                searchTasks.Add(searchTask);
            }
            else
            {
                searchTasks.Add(Task.Run(() => SearchInternal(searchRequest, cancellationToken)));
            }
        }

        if (!options.ForceSingleThreaded)
        {
            await Task.WhenAll(searchTasks);
        }

        // Hits from all queries are grouped by document id. Each group is sorted by ascending
        // score, then ordinal query text, and combined by the strategy. Results are then ordered
        // by descending score, with ties broken by ordinal id, and cut to options.Size.
        var finalHits = searchTasks
            .SelectMany(x => x.Result.Hits)
            .GroupBy(x => x.DocumentId)
            .Select(g =>
                Hit<TDocument>.FromSortedHits(options.MultiSearchMergeScoreStrategy,
                    g.OrderBy(h => h.Score)
                        .ThenBy(h => h.SearchQuery.Query, StringComparer.Ordinal)
                        .ToArray()))
            .OrderByDescending(x => x.Score)
            .ThenBy(x => x.DocumentId, StringComparer.Ordinal)
            .Take(options.Size)
            .ToList();

        // Total is the merged hit count, not the sum of the native totals.
        return new SearchResult<TDocument>(finalHits, finalHits.Count);
    }

    public async Task Delete(IEnumerable<string> documentIds)
    {
        // The ids are materialized before the gate is taken, and an empty set returns without
        // locking. All deletes share one batch and one commit.
        var ids = documentIds.ToArray();
        if (ids.Length == 0) return;

        await _writeGate.WaitAsync();
        TantivyBatch? batch = null;
        try
        {
            batch = BeginBatch(" for Delete");

            foreach (var id in ids)
            {
                batch.Delete(id);
            }

            batch.Commit();
        }
        finally
        {
            batch?.Dispose();
            ReleaseWriteSlot();
        }
    }

    public int Compact(double minDeadRatio)
    {
        // Blocks synchronously on the same gate as the writers, so compaction never overlaps an
        // open batch.
        _writeGate.Wait();
        try
        {
            return _index.Compact(minDeadRatio);
        }
        catch (ObjectDisposedException)
        {
            throw DisposedEngineException();
        }
        finally
        {
            ReleaseWriteSlot();
        }
    }

    public SegmentStats GetSegmentStats()
    {
        // ObjectDisposedException derives from InvalidOperationException, so a disposed index also
        // yields default here.
        try { return _index.GetSegmentStats(); }
        catch (InvalidOperationException) { return default; }
    }

    public string[] AnalyzeText(string text)
    {
        // A null input or any InvalidOperationException, including one from a disposed index,
        // gives an empty array.
        if (text == null)
            return Array.Empty<string>();
        try { return _index.AnalyzeText(text); }
        catch (InvalidOperationException) { return Array.Empty<string>(); }
    }

    public void Dispose()
    {
        // Runs only once. The index is disposed before the gate.
        if (_disposed) return;
        _disposed = true;
        _index?.Dispose();
        _writeGate.Dispose();
    }

    /// <summary>
    /// Exports the word unigram and bigram counts from the index in a single
    /// native call. Native analysis failures are re-raised with the document
    /// type name.
    /// </summary>
    public (IReadOnlyDictionary<string, long> Unigrams, IReadOnlyDictionary<(string Left, string Right), long> Bigrams) EnumerateSpellingData()
    {
        SpellingCounts counts;
        try
        {
            // Both count tables arrive from a single native call.
            counts = _index.EnumerateSpellingData();
        }
        catch (ObjectDisposedException)
        {
            throw DisposedEngineException();
        }
        catch (InvalidOperationException ex)
        {
            throw WithDocumentType(ex);
        }

        return (counts.Unigrams, counts.Bigrams);
    }

    /// <inheritdoc />
    public void EnumerateSpellingDataBatched(
        int batchSize,
        Action<IReadOnlyDictionary<string, long>, IReadOnlyDictionary<(string Left, string Right), long>> onChunk)
    {
        // Sizes below 1 behave as 1.
        if (batchSize < 1)
            batchSize = 1;

        // The cursor streams the same counts in chunks, so large exports need not be held in
        // memory at once.
        SpellingCursor cursor;
        try
        {
            cursor = _index.OpenSpellingCursor();
        }
        catch (ObjectDisposedException)
        {
            throw DisposedEngineException();
        }
        catch (InvalidOperationException ex)
        {
            throw WithDocumentType(ex);
        }

        // The cursor is disposed even if onChunk throws. Chunks are pulled until TryNext reports
        // no more.
        using (cursor)
        {
            while (TryNextSpellingChunk(cursor, batchSize, out var chunk))
                onChunk(chunk.Unigrams, chunk.Bigrams);
        }
    }

    /// <summary>
    /// Wraps a failure while advancing the cursor. Because ObjectDisposedException is an
    /// InvalidOperationException, it also ends up wrapped here.
    /// </summary>
    private bool TryNextSpellingChunk(SpellingCursor cursor, int batchSize, out SpellingCounts chunk)
    {
        try
        {
            return cursor.TryNext(batchSize, out chunk);
        }
        catch (InvalidOperationException ex)
        {
            throw WithDocumentType(ex);
        }
    }

    /// <summary>
    /// Re-raises a native spelling-export failure with the document type name;
    /// InnerException preserves the original reason.
    /// </summary>
    private static InvalidOperationException WithDocumentType(InvalidOperationException ex) =>
        new(ex.Message + " for " + typeof(TDocument).Name, ex);

    /// <summary>
    /// nameof on the generic type gives "TantivySearchEngine", without the type argument.
    /// </summary>
    private static ObjectDisposedException DisposedEngineException() =>
        new(nameof(TantivySearchEngine<TDocument>));

    /// <summary>
    /// seenFields is shared by text and text-array accessors, so the first accessor with a given
    /// public name wins, and text properties win over arrays. For example, "Title.en" and
    /// "Title.raw" both become "Title", and only the first is serialized. Features are not
    /// deduplicated.
    /// </summary>
    private (
        (JsonEncodedText Name, Func<TDocument, string> Get)[] Text,
        (JsonEncodedText Name, Func<TDocument, IEnumerable<string>> Get)[] TextArray,
        (JsonEncodedText Name, Func<TDocument, double> Get, double Default, bool AcceptNegative)[] Features)
        BuildSerializationPlan()
    {
        var seenFields = new HashSet<string>();

        var textFields = new List<(JsonEncodedText, Func<TDocument, string>)>();
        foreach (var field in _propertyContainer.TextPropertiesAccessors)
        {
            var publicName = ExtractPublicFieldName(field.FieldName);
            if (!seenFields.Add(publicName))
            {
                continue;
            }
            // Names are encoded once here, so no document write has to escape them again.
            textFields.Add((JsonEncodedText.Encode(publicName), field.GetValue));
        }

        var textArrayFields = new List<(JsonEncodedText, Func<TDocument, IEnumerable<string>>)>();
        foreach (var field in _propertyContainer.TextArrayPropertiesAccessors)
        {
            var publicName = ExtractPublicFieldName(field.FieldName);
            if (!seenFields.Add(publicName))
            {
                continue;
            }
            textArrayFields.Add((JsonEncodedText.Encode(publicName), field.GetValue));
        }

        var featureFields = new List<(JsonEncodedText, Func<TDocument, double>, double, bool)>();
        foreach (var field in _propertyContainer.FeaturePropertiesAccessors)
        {
            featureFields.Add((JsonEncodedText.Encode(field.FeatureName), field.GetFeatureValue, field.DefaultValue, field.AcceptNegative));
        }

        return (textFields.ToArray(), textArrayFields.ToArray(), featureFields.ToArray());
    }

    /// <summary>
    /// The returned span points into jsonBuffer and stays valid only until the next call clears it.
    /// </summary>
    private ReadOnlySpan<byte> SerializeDocumentToBuffer(
        TDocument doc,
        ArrayBufferWriter<byte> jsonBuffer,
        Utf8JsonWriter jsonWriter)
    {
        jsonBuffer.Clear();
        jsonWriter.Reset(jsonBuffer);

        jsonWriter.WriteStartObject();

        foreach (var (name, get) in _textFields)
        {
            var value = get(doc);
            // A null text value leaves the key out; a null array likewise leaves out its whole
            // array.
            if (value is null) continue;
            jsonWriter.WriteString(name, value);
        }

        foreach (var (name, get) in _textArrayFields)
        {
            var values = get(doc);
            if (values is null) continue;

            jsonWriter.WriteStartArray(name);
            // Null items are written as JSON null.
            foreach (var value in values)
            {
                if (value is null)
                    jsonWriter.WriteNullValue();
                else
                    jsonWriter.WriteStringValue(value);
            }
            jsonWriter.WriteEndArray();
        }

        foreach (var (name, get, defaultValue, acceptNegative) in _featureFields)
        {
            var value = get(doc);
            // For example, with Default 0 and AcceptNegative false, -3 is written as 0 and 5 stays
            // 5.
            if (!acceptNegative && value < defaultValue) value = defaultValue;
            jsonWriter.WriteNumber(name, value);
        }

        jsonWriter.WriteEndObject();
        // Flushing moves the writer's pending bytes into jsonBuffer; without it, WrittenSpan could
        // be incomplete.
        jsonWriter.Flush();

        return jsonBuffer.WrittenSpan;
    }

    private void AddDocument(
        TantivyBatch batch,
        TDocument doc,
        string id,
        ArrayBufferWriter<byte> jsonBuffer,
        Utf8JsonWriter jsonWriter,
        ref byte[] idBuffer)
    {
        // Serialization happens before the id is encoded; the id step does not touch jsonBuffer,
        // so jsonBytes stays valid until Add.
        var jsonBytes = SerializeDocumentToBuffer(doc, jsonBuffer, jsonWriter);

        var wantBytes = Encoding.UTF8.GetByteCount(id);
        // The buffer grows only to the exact size needed, and the caller's variable is updated
        // through ref. For example, "abc" needs 3 bytes and fits; a 300-byte id replaces the
        // buffer with a 300-byte array.
        if (idBuffer.Length < wantBytes) idBuffer = new byte[wantBytes];
        _ = Encoding.UTF8.GetBytes(id.AsSpan(), idBuffer.AsSpan());

        // Only the first wantBytes bytes are passed on, because the buffer may be longer than this
        // id.
        batch.Add(idBuffer.AsSpan(0, wantBytes), jsonBytes);
    }

    private static string ExtractPublicFieldName(string internalFieldName)
    {
        // Strip the last dot-separated suffix to get the public field name.
        var dot = internalFieldName.LastIndexOf('.');
        // "Title.en" becomes "Title", "a.b.c" becomes "a.b", and a name with no dot is returned
        // unchanged.
        return dot < 0 ? internalFieldName : internalFieldName[..dot];
    }

    private string[] GetSearchableFieldNames()
    {
        // Uses the same name mapping as BuildSerializationPlan, so the index schema and the JSON
        // keys line up.
        var names = new HashSet<string>();
        foreach (var field in _propertyContainer.TextPropertiesAccessors)
        {
            names.Add(ExtractPublicFieldName(field.FieldName));
        }
        foreach (var field in _propertyContainer.TextArrayPropertiesAccessors)
        {
            names.Add(ExtractPublicFieldName(field.FieldName));
        }
        return names.ToArray();
    }

    private TantivyBatch BeginBatch(string context = "", int commitEvery = 0)
    {
        try
        {
            // A positive commitEvery opens a streaming batch that commits every that many
            // documents; zero opens one batch for the whole operation.
            return commitEvery > 0 ? _index.BeginStreamingBatch(commitEvery) : _index.BeginBatch();
        }
        catch (ObjectDisposedException)
        {
            throw DisposedEngineException();
        }
        catch (TantivyBeginBatchException ex)
        {
            throw BeginBatchFailure(ex, context);
        }
    }

    private static InvalidOperationException BeginBatchFailure(TantivyBeginBatchException ex, string context = "")
    {
        // For example, context " for Delete" with no reason gives "Failed to begin Tantivy batch
        // for Delete (no reason reported by the native layer)." The native exception is not
        // attached as the inner exception.
        return new InvalidOperationException(string.IsNullOrEmpty(ex.Reason)
            ? "Failed to begin Tantivy batch" + context + " (no reason reported by the native layer)."
            : "Failed to begin Tantivy batch" + context + ": " + ex.Reason);
    }

    /// <summary>
    /// Called from finally blocks, once for each successful gate wait.
    /// </summary>
    private void ReleaseWriteSlot() => _writeGate.Release();
}
