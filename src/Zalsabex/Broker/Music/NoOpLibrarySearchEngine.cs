/*
 * Supplies an ISearchEngine that does no work: every add and remove is accepted and dropped, and
 * every search returns a new, empty results object. The file also declares the timing policy used
 * to schedule spelling-corrector rebuilds, with its default values, and a small record that
 * describes one rebuild for logging.
 */
using Zalsabex.Search.PetitSearch;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music;

public sealed class NoOpLibrarySearchEngine : ISearchEngine, IDisposable
{
    /// <summary>
    /// Each add and remove method returns the already-completed task without reading its list, so
    /// nothing is stored and the cancellation token is never checked.
    /// </summary>
    public Task AddAlbumDocuments(IList<LibraryAlbumDocument> albums, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task AddWorkDocuments(IList<LibraryWorkDocument> works, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task AddPerformerDocuments(IList<LibraryPerformerDocument> performers, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task AddGenreDocuments(IList<LibraryGenreDocument> genres, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task AddLabelDocuments(IList<LibraryLabelDocument> labels, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task AddTagDocuments(IList<LibraryTagDocument> tags, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task AddTrackDocuments(IList<LibraryTrackDocument> tracks, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task RemoveTracks(IList<string> trackIds, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task RemoveAlbums(IList<string> albumIds, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task RemoveWorks(IList<string> workIds, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task RemovePerformers(IList<string> performerIds, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task RemoveGenres(IList<string> genreIds, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task RemoveLabels(IList<string> labelIds, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task RemoveTags(IList<string> tagIds, CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Query and size are ignored, and every call builds a fresh default results object rather than
    /// sharing one.
    /// </summary>
    public Task<LibrarySearchResults> Search(string query, int size, CancellationToken cancellationToken)
        => Task.FromResult(new LibrarySearchResults());

    public Task<LibraryVoiceSearchResults> VoiceSearch(string query, int size, CancellationToken cancellationToken)
        => Task.FromResult(new LibraryVoiceSearchResults());

    /// <summary>
    /// Flush reports are dropped, so no maintenance is ever scheduled.
    /// </summary>
    public void OnFlushCompleted(int changedDocs)
    {
    }

    /// <summary>
    /// Always false, because no reclaim step exists here.
    /// </summary>
    public bool ReclaimsAfterLargeChange => false;
    public void Dispose()
    {
    }
}

/// <summary>
/// Timing policy for spelling corrector rebuilds.
/// </summary>
internal readonly record struct SpellingRebuildPolicy(
    TimeSpan Quiet,
    TimeSpan MinInterval,
    TimeSpan MaxStaleness,
    int LargeChangeDocs)
{
    /// <summary>
    /// Defaults are a 5-minute quiet period, 1 hour for both the minimum interval and the maximum
    /// staleness, and a large-change threshold of 2,000 documents.
    /// </summary>
    public static SpellingRebuildPolicy Default { get; } = new(
        Quiet: TimeSpan.FromMinutes(5),
        MinInterval: TimeSpan.FromHours(1),
        MaxStaleness: TimeSpan.FromHours(1),
        LargeChangeDocs: 2_000);
}

/// <summary>What one scheduled spelling rebuild carries, for the log line.</summary>
internal readonly record struct SpellingRebuildBatch(
    SpellingRebuildReason Reason, int ChangedDocs, int Flushes, TimeSpan OldestChangeAge);
