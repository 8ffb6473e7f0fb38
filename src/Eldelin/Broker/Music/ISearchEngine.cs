/*
 * Declares a disposable library search index. It adds documents for each kind (albums, works,
 * performers, genres, labels, tags and tracks), removes them by id, and answers text and voice
 * searches. Every indexing and search call is asynchronous and takes a cancellation token. The
 * engine also hears when a flush completes and says whether it reclaims space on its own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Eldelin.Broker.Music;
using Zalsabex.Broker.Music;
using Zalsabex.Broker;

namespace Eldelin.Broker.Music {

    public interface ISearchEngine : IDisposable
    {
        Task AddAlbumDocuments(IList<LibraryAlbumDocument> albums, CancellationToken cancellationToken);
        Task AddWorkDocuments(IList<LibraryWorkDocument> works, CancellationToken cancellationToken);
        Task AddPerformerDocuments(IList<LibraryPerformerDocument> performers, CancellationToken cancellationToken);
        Task AddGenreDocuments(IList<LibraryGenreDocument> genres, CancellationToken cancellationToken);
        Task AddLabelDocuments(IList<LibraryLabelDocument> labels, CancellationToken cancellationToken);
        Task AddTagDocuments(IList<LibraryTagDocument> tags, CancellationToken cancellationToken);
        Task AddTrackDocuments(IList<LibraryTrackDocument> tracks, CancellationToken cancellationToken);
        /// <summary>
        /// Removal takes plain string ids rather than documents, with one call for each kind,
        /// matching the Add calls above.
        /// </summary>
        Task RemoveTracks(IList<string> trackIds, CancellationToken cancellationToken);
        Task RemoveAlbums(IList<string> albumIds, CancellationToken cancellationToken);
        Task RemoveWorks(IList<string> workIds, CancellationToken cancellationToken);
        Task RemovePerformers(IList<string> performerIds, CancellationToken cancellationToken);
        Task RemoveGenres(IList<string> genreIds, CancellationToken cancellationToken);
        Task RemoveLabels(IList<string> labelIds, CancellationToken cancellationToken);
        Task RemoveTags(IList<string> tagIds, CancellationToken cancellationToken);
        /// <summary>
        /// Search and VoiceSearch take the same query, size and token, but each returns its own
        /// result type.
        /// </summary>
        Task<LibrarySearchResults> Search(string query, int size, CancellationToken cancellationToken);
        Task<LibraryVoiceSearchResults> VoiceSearch(string query, int size, CancellationToken cancellationToken);

        /// <summary>
        /// Called after pending index writes are flushed, with the number of documents they changed.
        /// </summary>
        void OnFlushCompleted(int changedDocs);

        /// <summary>
        /// True when the engine reclaims space itself after a large change.
        /// </summary>
        bool ReclaimsAfterLargeChange { get; }
    }
}
