/*
 * Wraps a native search index behind safe handles. Open builds the index from field names, feature
 * names and a path. Queries, text analysis, compaction, statistics and spelling export each make
 * one native call and read back JSON or numbers. Strings go to native code as NUL-terminated
 * UTF-8, pinned only for the length of the call. Writes go through TantivyBatch, which opens a
 * native writer and takes a reference on the index handle, so the index stays open until that
 * writer is committed or abandoned. Spelling data comes either whole from EnumerateSpellingData or
 * in chunks from a SpellingCursor; SpellingCounts.Parse decodes both.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zalsabex.Search.Tantivy.Bindings;

public sealed record TantivyIndexOptions
{
	public required string[] FieldNames { get; init; }
	public required string[] FeatureNames { get; init; }
	public required string Path { get; init; }
	public bool UseMmap { get; init; }
}

/// <summary>
/// The native layer could not open a write batch; Reason is its own text, empty when it gave none.
/// </summary>
public sealed class TantivyBeginBatchException : Exception
{
	public TantivyBeginBatchException(string reason)
		: base(string.IsNullOrEmpty(reason) ? "Failed to begin Tantivy batch" : "Failed to begin Tantivy batch: " + reason)
	{
		Reason = reason;
	}

	public string Reason { get; }
}

/// <summary>Word counts and counts of neighbouring word pairs from an index's text.</summary>
public sealed record SpellingCounts(
	IReadOnlyDictionary<string, long> Unigrams,
	IReadOnlyDictionary<(string Left, string Right), long> Bigrams)
{
	private sealed record Wire(
		[property: JsonPropertyName("unigrams")] Dictionary<string, long>? Unigrams,
		[property: JsonPropertyName("bigrams")] List<WirePair>? Bigrams);

	private sealed record WirePair(
		[property: JsonPropertyName("left")] string Left,
		[property: JsonPropertyName("right")] string Right,
		[property: JsonPropertyName("count")] long Count);

	/// <summary>
	/// Reads {"unigrams":{"word":count,...},"bigrams":[{"left":..,"right":..,"count":..},...]}.
	/// </summary>
	internal static SpellingCounts Parse(string? json)
	{
		// Null or empty text yields empty dictionaries rather than an error.
		var wire = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<Wire>(json);
		var bigrams = new Dictionary<(string Left, string Right), long>();
		foreach (var pair in wire?.Bigrams ?? [])
			bigrams[(pair.Left, pair.Right)] = pair.Count;
		return new SpellingCounts(wire?.Unigrams ?? new Dictionary<string, long>(), bigrams);
	}
}

/// <summary>
/// One native index opened by path, with the fields and features of its documents.
/// </summary>
public sealed class TantivyIndex : IDisposable
{
	private static readonly JsonSerializerOptions ResultOptions = new() { PropertyNameCaseInsensitive = true };

	private readonly TantivyHandle _handle;

	private TantivyIndex(TantivyHandle handle)
	{
		_handle = handle;
	}

	public static unsafe TantivyIndex Open(TantivyIndexOptions options)
	{
		var fields = TantivyNative.MarshalStringArray(options.FieldNames);
		var features = TantivyNative.MarshalStringArray(options.FeatureNames);
		try
		{
			// The appended "\0" terminates the path for the native side, and fixed pins the bytes
			// only for the duration of the call.
			var path = Encoding.UTF8.GetBytes(options.Path + "\0");
			nint handle;
			fixed (byte* pathPtr = path)
			{
				handle = TantivyNative.tantivy_create_index_v2(fields, fields.Length, features, features.Length, pathPtr, options.UseMmap);
			}
			if (handle == nint.Zero)
				throw new InvalidOperationException("tantivy_create_index_v2 failed for " + options.Path);
			return new TantivyIndex(new TantivyHandle(handle));
		}
		finally
		{
			// The marshalled arrays are freed on every path, including when the native call
			// returns zero and Open throws.
			TantivyNative.FreeStringArray(fields);
			TantivyNative.FreeStringArray(features);
		}
	}

	public int DocCount => TantivyNative.tantivy_get_doc_count(Handle);

	/// <summary>One transaction, committed by Commit.</summary>
	public TantivyBatch BeginBatch() => new(this, commitEvery: 0);

	/// <summary>Commits by itself after every commitEvery adds, and again at Commit.</summary>
	public TantivyBatch BeginStreamingBatch(int commitEvery) => new(this, commitEvery);

	public unsafe TantivySearchResults Search(TantivySearchRequest request)
	{
		var json = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(request) + "\0");
		int rc;
		nint results;
		fixed (byte* jsonPtr = json)
		{
			rc = TantivyNative.tantivy_search_v2(Handle, jsonPtr, out results);
		}
		// The result text is taken before rc is checked so that it can serve as the error message
		// on failure. Empty text means no results.
		var text = TantivyNative.TakeUtf8(results);
		if (rc != 0)
			throw new InvalidOperationException("Tantivy search failed: " + text);
		return string.IsNullOrEmpty(text)
			? TantivySearchResults.Empty
			: JsonSerializer.Deserialize<TantivySearchResults>(text, ResultOptions) ?? TantivySearchResults.Empty;
	}

	public unsafe string[] AnalyzeText(string text)
	{
		var bytes = Encoding.UTF8.GetBytes(text + "\0");
		int rc;
		nint results;
		fixed (byte* textPtr = bytes)
		{
			rc = TantivyNative.tantivy_analyze_text(Handle, textPtr, out results);
		}
		var json = TantivyNative.TakeUtf8(results);
		if (rc != 0)
			throw new InvalidOperationException("Tantivy text analysis failed: " + json);
		// Default options are enough here because the result is a plain array of strings.
		return string.IsNullOrEmpty(json) ? [] : JsonSerializer.Deserialize<string[]>(json) ?? [];
	}

	/// <summary>Rewrites the segments whose share of deleted documents reaches minDeadRatio.</summary>
	public int Compact(double minDeadRatio)
	{
		var rewritten = TantivyNative.tantivy_compact(Handle, minDeadRatio);
		// A negative return is a native error code and goes into the message; zero or more is the
		// number of segments rewritten.
		if (rewritten < 0)
			throw new InvalidOperationException("Tantivy compaction failed (" + rewritten + ")");
		return rewritten;
	}

	public SegmentStats GetSegmentStats()
	{
		if (TantivyNative.tantivy_segment_stats(Handle, out var segments, out var maxDoc, out var numDocs) != 0)
			throw new InvalidOperationException("Tantivy segment statistics failed");
		return new SegmentStats((long)segments, (long)maxDoc, (long)numDocs);
	}

	public SpellingCounts EnumerateSpellingData()
	{
		var rc = TantivyNative.tantivy_enumerate_spelling_data(Handle, out var json);
		// The text is taken before rc is checked so that a failure can report it.
		var text = TantivyNative.TakeUtf8(json);
		if (rc != 0)
			throw new InvalidOperationException("Tantivy spelling export failed: " + text);
		return SpellingCounts.Parse(text);
	}

	public SpellingCursor OpenSpellingCursor()
	{
		var cursor = TantivyNative.tantivy_spelling_begin(Handle);
		if (cursor.IsInvalid)
			throw new InvalidOperationException("Tantivy spelling cursor could not be opened");
		return new SpellingCursor(cursor);
	}

	internal TantivyHandle SafeHandle => _handle;

	/// <summary>The raw handle; after Dispose every use throws ObjectDisposedException.</summary>
	private nint Handle
	{
		get
		{
			ObjectDisposedException.ThrowIf(_handle.IsClosed, this);
			return _handle.DangerousGetHandle();
		}
	}

	public void Dispose() => _handle.Dispose();
}

/// <summary>
/// An open native write transaction. Disposing it without Commit abandons what was added.
/// </summary>
public sealed class TantivyBatch : IDisposable
{
	private readonly TantivyIndex _index;
	private readonly int _commitEvery;
	private TantivyWriterHandle _writer;
	private int _added;

	internal TantivyBatch(TantivyIndex index, int commitEvery)
	{
		_index = index;
		_commitEvery = commitEvery;
		_writer = Begin();
	}

	private TantivyWriterHandle Begin()
	{
		var index = _index.SafeHandle;
		ObjectDisposedException.ThrowIf(index.IsClosed, _index);
		var writer = TantivyNative.tantivy_begin_batch(index.DangerousGetHandle());
		if (writer == nint.Zero)
			throw new TantivyBeginBatchException(TantivyNative.TakeUtf8(TantivyNative.tantivy_last_begin_batch_error()) ?? "");

		// The writer keeps the index open until it is committed or abandoned.
		bool added = false;
		// DangerousAddRef raises the index handle's reference count, so disposing the TantivyIndex
		// cannot release the native index while this writer is alive. CommitWriter balances it
		// with DangerousRelease.
		index.DangerousAddRef(ref added);
		var handle = new TantivyWriterHandle();
		handle.SetWriter(writer, index);
		return handle;
	}

	public unsafe void Add(ReadOnlySpan<byte> id, ReadOnlySpan<byte> json)
	{
		int rc;
		fixed (byte* idPtr = id)
		fixed (byte* jsonPtr = json)
		{
			// The id and the document go as a pointer plus a length and are not NUL-terminated. An
			// empty span pins to a null pointer with length 0.
			rc = TantivyNative.tantivy_add_document_bytes(_writer, idPtr, (nuint)id.Length, jsonPtr, (nuint)json.Length);
		}
		if (rc != 0)
			throw new InvalidOperationException("Tantivy add document failed (" + rc + ")");

		// With commitEvery 3, the third Add commits, opens a new writer and resets the count, so
		// adds 4 to 6 go to the second writer. With 0 the count is never incremented.
		if (_commitEvery > 0 && ++_added >= _commitEvery)
		{
			CommitWriter();
			_added = 0;
			_writer = Begin();
		}
	}

	public unsafe void Delete(string id)
	{
		// Unlike Add, Delete sends the id as a NUL-terminated string.
		var bytes = Encoding.UTF8.GetBytes(id + "\0");
		int rc;
		fixed (byte* idPtr = bytes)
		{
			rc = TantivyNative.tantivy_queue_delete(_writer, idPtr);
		}
		if (rc != 0)
			throw new InvalidOperationException("Tantivy delete failed (" + rc + ")");
	}

	public void Commit() => CommitWriter();

	private void CommitWriter()
	{
		var writer = _writer.Consume(out var index);
		try
		{
			if (TantivyNative.tantivy_commit_batch(writer, index.DangerousGetHandle()) != 0)
				throw new InvalidOperationException("Tantivy commit failed");
		}
		finally
		{
			// Runs even when the commit fails, balancing the DangerousAddRef that Begin took for
			// this writer.
			index.DangerousRelease();
		}
	}

	public void Dispose() => _writer.Dispose();
}

/// <summary>Reads an index's spelling data chunk by chunk.</summary>
public sealed class SpellingCursor : IDisposable
{
	private readonly SpellingCursorHandle _cursor;

	internal SpellingCursor(SpellingCursorHandle cursor)
	{
		_cursor = cursor;
	}

	/// <summary>
	/// False once the cursor is drained; else chunk holds at most max entries.
	/// </summary>
	public bool TryNext(int max, out SpellingCounts chunk)
	{
		var rc = TantivyNative.tantivy_spelling_next(_cursor, max, out var json);
		var text = TantivyNative.TakeUtf8(json);
		// A value of rc below 0 is a failure. A value of 0 means the cursor is drained and gives
		// an empty chunk. A positive value means text holds a chunk.
		if (rc < 0)
			throw new InvalidOperationException("Tantivy spelling export failed: " + text);
		chunk = rc == 0 ? SpellingCounts.Parse(null) : SpellingCounts.Parse(text);
		return rc > 0;
	}

	public void Dispose() => _cursor.Dispose();
}
