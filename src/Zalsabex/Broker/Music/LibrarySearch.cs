/*
 * Keeps a music library's search index in step with library changes and runs searches against it.
 * Callers queue album, track, work, performer, genre, label and tag documents to add or remove,
 * and each such call only records the document in a locked pending set; nothing reaches the engine
 * until Flush drains every set, cancels documents that are both added and removed, and posts the
 * batch to a dedicated index thread. Searches and voice searches are posted to that same thread,
 * and their outcome is handed back to the caller through a TaskCompletionSource. The engine is
 * chosen once in the constructor, with fallbacks. After a flush that adds many documents, a
 * one-shot memory reclaim may be scheduled on the index thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using PetitSearch;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Search.Utils;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    using ISearchEngine = Eldelin.Broker.Music.ISearchEngine;
    /// <summary>
    /// Owns the chosen engine and the index thread started in the constructor; disposing stops that
    /// thread and then disposes the engine.
    /// </summary>
    public class LibrarySearch : IDisposable
    {
        static readonly Logger Log = new Logger("music/searchindex", "searchdebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.music.search.debug"));
        readonly State _libraryState;
        /// <summary>
        /// Assigned once in the constructor and never null: when no real engine can be built it
        /// holds a no-op engine, so later calls need no null checks.
        /// </summary>
        private readonly ISearchEngine _searchEngine;

        /// <summary>
        /// Dedicated thread with its own synchronization context. Flush batches, searches and the
        /// reclaim check are posted to it rather than run on the caller's thread, and the reclaim
        /// fields below are touched only from it.
        /// </summary>
        private readonly Eldelin.SynchronizationContextThread _cx = new Eldelin.SynchronizationContextThread("Search:Index");
        /// <summary>
        /// Genres and labels already turned into documents during this object's lifetime. An equal
        /// genre or label passed to Add again queues nothing. These two sets are not locked, and
        /// Remove does not take entries out of them.
        /// </summary>
        HashSet<LibraryGenre> _genres_added = new HashSet<LibraryGenre>();
        HashSet<LabelLite> _labels_added = new HashSet<LabelLite>();
        /// <summary>
        /// Pending changes, with one add set and one remove set per document type. Each set is
        /// guarded by locking the set object itself: Add and Remove take one lock, and Flush takes
        /// the add lock and then the remove lock of a pair. Duplicates collapse according to the
        /// document type's equality.
        /// </summary>
        HashSet<LibraryAlbumDocument> _album_documents_adds = new HashSet<LibraryAlbumDocument>();
        HashSet<LibraryAlbumDocument> _album_documents_removes = new HashSet<LibraryAlbumDocument>();
        HashSet<LibraryTrackDocument> _track_documents_adds = new HashSet<LibraryTrackDocument>();
        HashSet<LibraryTrackDocument> _track_documents_removes = new HashSet<LibraryTrackDocument>();
        HashSet<LibraryWorkDocument> _work_documents_adds = new HashSet<LibraryWorkDocument>();
        HashSet<LibraryWorkDocument> _work_documents_removes = new HashSet<LibraryWorkDocument>();
        HashSet<LibraryPerformerDocument> _performer_documents_adds = new HashSet<LibraryPerformerDocument>();
        HashSet<LibraryPerformerDocument> _performer_documents_removes = new HashSet<LibraryPerformerDocument>();
        HashSet<LibraryGenreDocument> _genre_documents_adds = new HashSet<LibraryGenreDocument>();
        HashSet<LibraryGenreDocument> _genre_documents_removes = new HashSet<LibraryGenreDocument>();
        HashSet<LibraryLabelDocument> _label_documents_adds = new HashSet<LibraryLabelDocument>();
        HashSet<LibraryLabelDocument> _label_documents_removes = new HashSet<LibraryLabelDocument>();
        HashSet<LibraryTagDocument> _tag_documents_adds = new HashSet<LibraryTagDocument>();
        HashSet<LibraryTagDocument> _tag_documents_removes = new HashSet<LibraryTagDocument>();

        /// <summary>
        /// Picks the engine, then starts the index thread and opens shared media state access on
        /// it. The nosearchindex flag forces the no-op engine, nospelling turns off spelling
        /// correction, and searchengine overrides the bit value.
        /// </summary>
        public LibrarySearch(State libraryState)
        {
            _libraryState = libraryState;
            // Both flags only need to be present on the command line; their values are ignored.
            var noSearchIndex = CommandLine.Get("nosearchindex") != null;
            var enableSpelling = CommandLine.Get("nospelling") == null;
            if (noSearchIndex)
            {
                // With nosearchindex set, no real engine is tried at all.
                _searchEngine = new NoOpLibrarySearchEngine();
            }
            else
            {
                // Engine selection via `--searchengine=tantivy-mmap` (or `tantivy`),
                // defaulting to the engine bit. Anything else falls through to PetitSearch.
                string? engineArg = CommandLine.Get("searchengine");
                var bits = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.search.engine.prod");
                // The command-line value wins over the bit, and the bit's own default is
                // tantivy-mmap. The choice is lowercased, so TANTIVY selects the same engine as
                // tantivy.
                string engineChoice = (engineArg ?? bits.GetString("tantivy-mmap")).ToLowerInvariant();
                // Any other value, for example petit, leaves requestedEngine null, so control goes
                // straight to the PetitSearch adapter below.
                PetitSearch.SearchEngine? requestedEngine =
                    (engineChoice == "tantivy-mmap" || engineChoice == "tantivy")
                        ? PetitSearch.SearchEngine.TantivyMemoryMapped
                        : (PetitSearch.SearchEngine?)null;

                ISearchEngine? candidate = null;
                if (requestedEngine == PetitSearch.SearchEngine.TantivyMemoryMapped)
                {
                    // A constructor failure is logged and leaves candidate null, which sends
                    // control to the PetitSearch fallback.
                    try
                    {
                        // Use the default index path.
                        candidate = new TantivyLibrarySearchAdapter(
                            indexBasePath: null,
                            useSpellingCorrection: enableSpelling);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException("[search-index] Tantivy engine init failed, falling back to PetitSearch", ex);
                    }
                }

                if (candidate == null)
                {
                    try
                    {
                        candidate = new PetitSearchLibrarySearchAdapter(enableSpelling);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException("[search-index] PetitSearch engine init failed, library search will be unavailable", ex);
                        // Last resort, so the constructor does not throw and _searchEngine is
                        // never null.
                        candidate = new NoOpLibrarySearchEngine();
                    }
                }

                _searchEngine = candidate;
            }


            // Logs the concrete type name, which shows which of the fallbacks was taken.
            Log.WriteInfo("[search-index] Initialized engine: " + _searchEngine.GetType().Name);

            // Start comes before Send so that the setup lambda has a thread to run on.
            _cx.Start();
            // Runs once on the index thread. It registers that thread for shared media state,
            // opens one access that has no matching EndAccess, and installs the entry and exit
            // hooks.
            _cx.Send(() =>
            {
                SharedState<MediaThread>.InitAccess("search-index");
                // Keep access open on MediaThread permanently.
                SharedState<MediaThread>.BeginAccess();
                SharedState<MediaThread>.FlushEvents();

                // Each later entry into the thread opens another access and delivers pending
                // events, and each exit closes that same access. The access opened during setup
                // therefore stays open underneath every entry and exit pair.
                _cx.BeforeEntry += () =>
                {
                    SharedState<MediaThread>.BeginAccess();
                    SharedState<MediaThread>.FlushEvents();
                };
                _cx.AfterExit += SharedState<MediaThread>.EndAccess;
            });
        }


        /// <summary>
        /// Stops and joins the index thread before disposing the engine, so the engine is not
        /// disposed while that thread is still running.
        /// </summary>
        public void Dispose()
        {
            _cx.Stop();
            _cx.Join();
            _searchEngine.Dispose();
        }

        /// <summary>
        /// Builds the album document and queues it. A factory failure is logged and swallowed, so
        /// the caller does not see the exception.
        /// </summary>
        public void Add(LibraryAlbum album)
        {
            Log.WriteDebug($"add {album}");

            try
            {
                var albumDocument = LibraryAlbumDocumentFactory.Create(album);

                Add(albumDocument);

            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add album to search index", ex);
                return;
            }
        }


        /// <summary>
        /// Only records the document; the engine sees it at the next Flush. Adding an equal
        /// document again before then changes nothing, because the set keeps one copy.
        /// </summary>
        public void Add(LibraryAlbumDocument albumDocument)
        {
            Log.WriteDebug($"add album document {albumDocument}");

            try
            {
                lock (_album_documents_adds)
                {
                    _album_documents_adds.Add(albumDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add album document to search index", ex);
                return;
            }
        }

        /// <summary>
        /// A removal needs a full document because Flush matches pending removals against pending
        /// adds by document equality, and only then reduces each removal to its AlbumId.
        /// </summary>
        public void Remove(LibraryAlbum album)
        {
            Log.WriteDebug($"remove {album}");

            try
            {
                var albumDocument = LibraryAlbumDocumentFactory.Create(album);

                Remove(albumDocument);
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove album from search index", ex);
                return;
            }
        }

        /// <summary>
        /// A queued removal that equals a queued add cancels out in Flush, and neither of them
        /// reaches the engine.
        /// </summary>
        public void Remove(LibraryAlbumDocument albumDocument)
        {
            Log.WriteDebug($"remove album document {albumDocument}");
            try
            {
                lock (_album_documents_removes)
                {
                    _album_documents_removes.Add(albumDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove album document from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Gathers everything the track document needs from the track and its album before queuing
        /// it. Any failure while reading those values or building the document is logged and
        /// swallowed.
        /// </summary>
        public void Add(LibraryTrack libraryTrack)
        {
            Log.WriteDebug($"add {libraryTrack}");

            try
            {
                // Only composers flagged as classical go into the classicalComposers list. Every
                // credit's performer name goes in as a secondary performer.
                var classicalComposers = libraryTrack.Composers
                    .Where(x => x.IsClassicalComposer)
                    .ToList();

                // With no album, albumPopularity is 0.0 and performerPopularities is null rather
                // than empty, because the ?. chain stops at Album. A main performer with no
                // popularity counts as 0.0: popularities 0.7 and null become [0.7, 0.0].
                var trackDocument = LibraryTrackDocumentFactory.Create(
                    track: libraryTrack,
                    secondaryPerformers: libraryTrack.Credits.ToList().Select(x => x.Performer.Name).ToList(),
                    classicalComposers: classicalComposers.Select(x => x.Name).ToList(),
                    isIdentified: libraryTrack.IsIdentified,
                    isFavorite: libraryTrack.GetIsFavoriteAnyProfile(),
                    albumPopularity: libraryTrack.Album?.Popularity ?? 0.0,
                    performerPopularities: libraryTrack.Album?.MainPerformers.Select(x => x.PerformerPopularity ?? 0.0).ToArray()
                );
                Add(trackDocument);

            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add track to search index", ex);
                return;
            }
        }

        /// <summary>
        /// Builds the removal document from the track alone, with both flags false and popularity
        /// 0.0. Flush sends only its TrackId to the engine.
        /// </summary>
        public void Remove(LibraryTrack track)
        {
            Log.WriteDebug($"remove {track}");

            try
            {
                var trackDocument = LibraryTrackDocumentFactory.Create(
                    track: track,
                    isIdentified: false,
                    isFavorite: false,
                    albumPopularity: 0.0);

                Remove(trackDocument);
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove track from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Same pattern as albums: a work document is built by the factory and queued, and a
        /// failure is logged and swallowed.
        /// </summary>
        public void Add(LibraryWork work)
        {
            Log.WriteDebug($"add {work}");

            try
            {
                var workDocument = LibraryWorkDocumentFactory.Create(work);

                Add(workDocument);
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add work to search index", ex);
                return;
            }
        }

        /// <summary>
        /// Rebuilds the work document so that Flush can cancel it against a pending add of an equal
        /// document.
        /// </summary>
        public void Remove(LibraryWork work)
        {
            Log.WriteDebug($"remove {work}");

            try
            {
                var workDocument = LibraryWorkDocumentFactory.Create(work);

                Remove(workDocument);
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove work from search index", ex);
                return;
            }
        }

        /// <summary>
        /// The performer's also-known-as names go into the document together with the performer
        /// itself.
        /// </summary>
        public void Add(LibraryPerformer performer)
        {
            Log.WriteDebug($"add {performer}");

            try
            {
                var performerDocument = LibraryPerformerDocumentFactory.Create(performer, performer.AlsoKnownAs);

                Add(performerDocument);
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add performer to search index", ex);
                return;
            }
        }

        /// <summary>
        /// Builds the document the same way as Add, so the removal can cancel against an equal
        /// pending add.
        /// </summary>
        public void Remove(LibraryPerformer performer)
        {
            Log.WriteDebug($"remove {performer}");

            try
            {
                var performerDocument = LibraryPerformerDocumentFactory.Create(performer, performer.AlsoKnownAs);

                Remove(performerDocument);
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove performer from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Converts and queues a genre at most once per LibrarySearch, because HashSet.Add returns
        /// false for an equal genre that was already seen. A factory exception here is not caught
        /// and reaches the caller.
        /// </summary>
        public void Add(LibraryGenre genre)
        {
            Log.WriteDebug($"add {genre}");

            if (_genres_added.Add(genre))
            {
                var genreDocument = LibraryGenreDocumentFactory.Create(genre);

                Add(genreDocument);
            }
        }

        /// <summary>
        /// Queues the removal whether or not the genre was ever added; the genre stays in the seen
        /// set.
        /// </summary>
        public void Remove(LibraryGenre genre)
        {
            Log.WriteDebug($"remove {genre}");
            try
            {
                var genreDocument = LibraryGenreDocumentFactory.Create(genre);

                Remove(genreDocument);
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove genre from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Same once-only rule as genres, tracked in the label set.
        /// </summary>
        public void Add(LibraryLabel label)
        {
            Log.WriteDebug($"add {label}");

            if (_labels_added.Add(label))
            {
                var labelDocument = LibraryLabelDocumentFactory.Create(label);

                Add(labelDocument);
            }
        }

        /// <summary>
        /// Queues the removal whether or not the label was ever added; the label stays in the seen
        /// set.
        /// </summary>
        public void Remove(LibraryLabel label)
        {
            Log.WriteDebug($"remove {label}");
            try
            {
                var labelDocument = LibraryLabelDocumentFactory.Create(label);

                Remove(labelDocument);
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove label from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Same queueing as the album document overloads. The track set has its own lock, so track
        /// traffic does not wait on the other types.
        /// </summary>
        public void Add(LibraryTrackDocument trackDocument)
        {
            Log.WriteDebug($"add track document {trackDocument}");

            try
            {
                lock (_track_documents_adds)
                {
                    _track_documents_adds.Add(trackDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add track document to search index", ex);
                return;
            }
        }

        /// <summary>
        /// Pending track removals are turned into TrackId strings during Flush.
        /// </summary>
        public void Remove(LibraryTrackDocument trackDocument)
        {
            Log.WriteDebug($"remove track document {trackDocument}");
            try
            {
                lock (_track_documents_removes)
                {
                    _track_documents_removes.Add(trackDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove track document from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Queued work documents are sent to the engine at the next Flush.
        /// </summary>
        public void Add(LibraryWorkDocument workDocument)
        {
            Log.WriteDebug($"add work document {workDocument}");

            try
            {
                lock (_work_documents_adds)
                {
                    _work_documents_adds.Add(workDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add work document to search index", ex);
                return;
            }
        }

        public void Remove(LibraryWorkDocument workDocument)
        {
            Log.WriteDebug($"remove work document {workDocument}");
            try
            {
                lock (_work_documents_removes)
                {
                    _work_documents_removes.Add(workDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove work document from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Queued performer documents are sent to the engine at the next Flush; removals go by
        /// PerformerId.
        /// </summary>
        public void Add(LibraryPerformerDocument performerDocument)
        {
            Log.WriteDebug($"add performer document {performerDocument}");

            try
            {
                lock (_performer_documents_adds)
                {
                    _performer_documents_adds.Add(performerDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add performer document to search index", ex);
                return;
            }
        }

        public void Remove(LibraryPerformerDocument performerDocument)
        {
            Log.WriteDebug($"remove performer document {performerDocument}");
            try
            {
                lock (_performer_documents_removes)
                {
                    _performer_documents_removes.Add(performerDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove performer document from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Genre and label documents are keyed by Id when removed during Flush.
        /// </summary>
        public void Add(LibraryGenreDocument genreDocument)
        {
            Log.WriteDebug($"add genre document {genreDocument}");

            try
            {
                lock (_genre_documents_adds)
                {
                    _genre_documents_adds.Add(genreDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add genre document to search index", ex);
                return;
            }
        }

        public void Remove(LibraryGenreDocument genreDocument)
        {
            Log.WriteDebug($"remove genre document {genreDocument}");
            try
            {
                lock (_genre_documents_removes)
                {
                    _genre_documents_removes.Add(genreDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove genre document from search index", ex);
                return;
            }
        }

        public void Add(LibraryLabelDocument labelDocument)
        {
            Log.WriteDebug($"add label document {labelDocument}");

            try
            {
                lock (_label_documents_adds)
                {
                    _label_documents_adds.Add(labelDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add label document to search index", ex);
                return;
            }
        }

        public void Remove(LibraryLabelDocument labelDocument)
        {
            Log.WriteDebug($"remove label document {labelDocument}");
            try
            {
                lock (_label_documents_removes)
                {
                    _label_documents_removes.Add(labelDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove label document from search index", ex);
                return;
            }
        }

        /// <summary>
        /// Tag documents can only be queued as documents, because there is no higher-level tag
        /// overload; removals go by Id.
        /// </summary>
        public void Add(LibraryTagDocument tagDocument)
        {
            Log.WriteDebug($"add tag document {tagDocument}");

            try
            {
                lock (_tag_documents_adds)
                {
                    _tag_documents_adds.Add(tagDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to add tag document to search index", ex);
                return;
            }
        }

        public void Remove(LibraryTagDocument tagDocument)
        {
            Log.WriteDebug($"remove tag document {tagDocument}");
            try
            {
                lock (_tag_documents_removes)
                {
                    _tag_documents_removes.Add(tagDocument);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Failed to remove tag document from search index", ex);
                return;
            }
        }

        // Number of added documents in a flush required before scheduling a
        // one-shot post-flush reclaim.
        private const int PostBuildReclaimMinDocsToArm = 2000;

        // Debounce window — if another flush lands within this many ms, the
        // pending reclaim is superseded by the newly scheduled one.
        private const int PostBuildReclaimSettleMs = 60000;

        // Once-per-session latch — after the first reclaim has run, later
        // flushes no longer schedule one.
        private bool _postBuildReclaimRan;
        /// <summary>
        /// Generation token that is read and written only on the index thread. Each scheduling
        /// bumps it, and a delayed reclaim runs only if the value it captured is still current.
        /// </summary>
        private long _postBuildReclaimGeneration;

        /// <summary>
        /// Schedule a debounced reclaim after the hidden search-ready boundary.
        /// Callers must be on the SearchIndex SynchronizationContextThread.
        /// </summary>
        private void SchedulePostBuildReclaim()
        {
            // Bump generation token so any in-flight delay task becomes a no-op.
            // Only the latest scheduled trim survives; it fires once the settle
            // window has passed after the last qualifying flush.
            long generation = ++_postBuildReclaimGeneration;

            // The delay runs on the thread pool. The continuation posts back to the index thread,
            // so the latch and the generation are read there without a lock.
            Task.Delay(PostBuildReclaimSettleMs).ContinueWith(_ =>
            {
                _cx.Post(() =>
                {
                    // If a newer flush landed during the delay, superseded us — bail.
                    if (_postBuildReclaimRan || generation != _postBuildReclaimGeneration)
                    {
                        return;
                    }
                    // The latch is set before compacting, so even if CompactAndTrim throws, no
                    // later flush schedules another reclaim.
                    _postBuildReclaimRan = true;

                    var result = GcCompactor.CompactAndTrim();
                    // Integer division by 1,048,576 truncates, so 3,500,000,000 bytes logs as
                    // 3337MB. The reclaimed figure is before minus after, and it goes negative if
                    // the working set grew.
                    long beforeMb = result.WorkingSetBeforeBytes / (1024 * 1024);
                    long afterMb = result.WorkingSetAfterBytes / (1024 * 1024);

                    Log.WriteInfo(
                        $"[search-index] post-build reclaim: process memory {beforeMb}MB → {afterMb}MB (reclaimed {beforeMb - afterMb}MB, malloc_trim={result.Trimmed}, pause={result.PauseMs:F0}ms)");
                });
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Drains all pending sets under their locks, turns removals into ID strings, and posts one
        /// batch to the index thread, returning without waiting for the engine. Each type is
        /// drained separately, so an Add or Remove running at the same time lands in this batch or
        /// the next depending on whether its type was drained yet.
        /// </summary>
        public void Flush()
        {
            // These counts are read without the locks, so they are only a rough snapshot for the
            // debug log.
            Log.WriteDebug($"flush, counts before filtering, adds: {_album_documents_adds.Count}, {_track_documents_adds.Count}, {_work_documents_adds.Count}, {_performer_documents_adds.Count}, {_genre_documents_adds.Count}, {_label_documents_adds.Count}, {_tag_documents_adds.Count}, removes: {_album_documents_removes.Count}, {_track_documents_removes.Count}, {_work_documents_removes.Count}, {_performer_documents_removes.Count}, {_genre_documents_removes.Count}, {_label_documents_removes.Count}, {_tag_documents_removes.Count}");

            // After clearing, each set is trimmed back to room for about 1024 entries. A
            // 50,000-document build then does not leave large empty tables behind, while a small
            // steady stream of changes keeps its capacity.
            const int reclaimThreshold = 1024;

            LibraryAlbumDocument[] albumDocumentAdds;
            string[] albumDocumentRemoves;

            LibraryTrackDocument[] trackDocumentAdds;
            string[] trackDocumentRemoves;

            LibraryWorkDocument[] workDocumentAdds;
            string[] workDocumentRemoves;

            LibraryPerformerDocument[] performerDocumentAdds;
            string[] performerDocumentRemoves;

            LibraryGenreDocument[] genreDocumentAdds;
            string[] genreDocumentRemoves;

            LibraryLabelDocument[] labelDocumentAdds;
            string[] labelDocumentRemoves;

            LibraryTagDocument[] tagDocumentAdds;
            string[] tagDocumentRemoves;

            // Exclude documents that have already been removed from the add set
            lock (_album_documents_adds) lock (_album_documents_removes)
            {
            // Set difference in both directions: with adds {A, B} and removes {B, C}, the engine
            // gets add A and remove C, and B is dropped from both lists whatever order the calls
            // came in. Cancelling works on document equality, not on ID.
            albumDocumentAdds = _album_documents_adds
                .Except(_album_documents_removes)
                .ToArray();

            // The engine removes by ID only, so the remove list becomes AlbumId strings.
            albumDocumentRemoves = _album_documents_removes
                .Except(_album_documents_adds)
                .Select(x => x.AlbumId.ToString())
                .ToArray();

            // Cleared inside the locks, so nothing queued after the snapshot is lost or sent
            // twice.
            _album_documents_adds.Clear();
            _album_documents_adds.TrimExcess(reclaimThreshold);
            _album_documents_removes.Clear();
            _album_documents_removes.TrimExcess(reclaimThreshold);
            }

            // Exclude documents that have already been removed from the add set
            lock (_track_documents_adds) lock (_track_documents_removes)
            {
            // Same cancellation as for albums; removals are keyed by TrackId.
            trackDocumentAdds = _track_documents_adds
                .Except(_track_documents_removes)
                .ToArray();

            trackDocumentRemoves = _track_documents_removes
                .Except(_track_documents_adds)
                .Select(x => x.TrackId.ToString())
                .ToArray();

            _track_documents_adds.Clear();
            _track_documents_adds.TrimExcess(reclaimThreshold);
            _track_documents_removes.Clear();
            _track_documents_removes.TrimExcess(reclaimThreshold);
            }

            lock (_work_documents_adds) lock (_work_documents_removes)
            {
            // Works follow the same rule, keyed by WorkId.
            workDocumentAdds = _work_documents_adds
                .Except(_work_documents_removes)
                .ToArray();

            workDocumentRemoves = _work_documents_removes
                .Except(_work_documents_adds)
                .Select(x => x.WorkId.ToString())
                .ToArray();

            _work_documents_adds.Clear();
            _work_documents_adds.TrimExcess(reclaimThreshold);
            _work_documents_removes.Clear();
            _work_documents_removes.TrimExcess(reclaimThreshold);
            }

            // Exclude documents that have already been removed from the add set
            lock (_performer_documents_adds) lock (_performer_documents_removes)
            {
            // Performers follow the same rule, keyed by PerformerId.
            performerDocumentAdds = _performer_documents_adds
                .Except(_performer_documents_removes)
                .ToArray();

            performerDocumentRemoves = _performer_documents_removes
                .Except(_performer_documents_adds)
                .Select(x => x.PerformerId.ToString())
                .ToArray();

            _performer_documents_adds.Clear();
            _performer_documents_adds.TrimExcess(reclaimThreshold);
            _performer_documents_removes.Clear();
            _performer_documents_removes.TrimExcess(reclaimThreshold);
            }

            lock (_genre_documents_adds) lock (_genre_documents_removes)
            {
            // Genres, labels and tags below are keyed by their Id property.
            genreDocumentAdds = _genre_documents_adds
                .Except(_genre_documents_removes)
                .ToArray();

            genreDocumentRemoves = _genre_documents_removes
                .Except(_genre_documents_adds)
                .Select(x => x.Id.ToString())
                .ToArray();

            _genre_documents_adds.Clear();
            _genre_documents_adds.TrimExcess(reclaimThreshold);
            _genre_documents_removes.Clear();
            _genre_documents_removes.TrimExcess(reclaimThreshold);
            }

            lock (_label_documents_adds) lock (_label_documents_removes)
            {
            labelDocumentAdds = _label_documents_adds
                .Except(_label_documents_removes)
                .ToArray();

            labelDocumentRemoves = _label_documents_removes
                .Except(_label_documents_adds)
                .Select(x => x.Id.ToString())
                .ToArray();

            _label_documents_adds.Clear();
            _label_documents_adds.TrimExcess(reclaimThreshold);
            _label_documents_removes.Clear();
            _label_documents_removes.TrimExcess(reclaimThreshold);
            }

            lock (_tag_documents_adds) lock (_tag_documents_removes)
            {
            tagDocumentAdds = _tag_documents_adds
                .Except(_tag_documents_removes)
                .ToArray();

            tagDocumentRemoves = _tag_documents_removes
                .Except(_tag_documents_adds)
                .Select(x => x.Id.ToString())
                .ToArray();

            _tag_documents_adds.Clear();
            _tag_documents_adds.TrimExcess(reclaimThreshold);
            _tag_documents_removes.Clear();
            _tag_documents_removes.TrimExcess(reclaimThreshold);
            }

            // These totals decide whether there is anything to post, and the posted lambda uses
            // them for OnFlushCompleted.
            var totalAddedCount = albumDocumentAdds.Length + trackDocumentAdds.Length + workDocumentAdds.Length + performerDocumentAdds.Length + genreDocumentAdds.Length + labelDocumentAdds.Length + tagDocumentAdds.Length;
            var totalRemovedCount = albumDocumentRemoves.Length + trackDocumentRemoves.Length + workDocumentRemoves.Length + performerDocumentRemoves.Length + genreDocumentRemoves.Length + labelDocumentRemoves.Length + tagDocumentRemoves.Length;

            Log.WriteDebug($"flush, counts after filtering, adds: {albumDocumentAdds.Length}, {trackDocumentAdds.Length}, {workDocumentAdds.Length}, {performerDocumentAdds.Length}, {genreDocumentAdds.Length}, {labelDocumentAdds.Length}, {tagDocumentAdds.Length}, removes: {albumDocumentRemoves.Length}, {trackDocumentRemoves.Length}, {workDocumentRemoves.Length}, {performerDocumentRemoves.Length}, {genreDocumentRemoves.Length}, {labelDocumentRemoves.Length}, {tagDocumentRemoves.Length}");

            // An empty batch posts nothing, so no engine call, reclaim or benchmark happens.
            if (totalAddedCount == 0 && totalRemovedCount == 0)
            {
                return;
            }


            // The batch arrays are captured by this closure from here on. The pending sets are
            // already empty, so if anything below throws, the batch is only logged and is not
            // queued again.
            _cx.Post(async () =>
            {
                try
                {
                    // Measure how long we spend applying the deletions
                    var deletionStopwatch = Stopwatch.StartNew();

                    // All seven removals run together and finish before any addition starts, so an
                    // updated document whose ID is in both lists is removed first and then added.
                    // If any removal faults, WhenAll throws, and this batch's additions,
                    // OnFlushCompleted and reclaim are skipped.
                    await Task.WhenAll(
                        _searchEngine.RemoveAlbums(albumDocumentRemoves, CancellationToken.None),
                        _searchEngine.RemoveTracks(trackDocumentRemoves, CancellationToken.None),
                        _searchEngine.RemoveWorks(workDocumentRemoves, CancellationToken.None),
                        _searchEngine.RemovePerformers(performerDocumentRemoves, CancellationToken.None),
                        _searchEngine.RemoveGenres(genreDocumentRemoves, CancellationToken.None),
                        _searchEngine.RemoveLabels(labelDocumentRemoves, CancellationToken.None),
                        _searchEngine.RemoveTags(tagDocumentRemoves, CancellationToken.None));

                    deletionStopwatch.Stop();
                    Log.WriteTrace($"[search-index]  removed in {deletionStopwatch.ElapsedMilliseconds}ms: {albumDocumentRemoves.Length} album documents, {trackDocumentRemoves.Length} track documents, {workDocumentRemoves.Length} work documents, {performerDocumentRemoves.Length} performer documents, {genreDocumentRemoves.Length} genre documents, {labelDocumentRemoves.Length} label documents, {tagDocumentRemoves.Length} tag documents");

                    // Measure how long we spend applying the additions
                    var indexingStopwatch = Stopwatch.StartNew();

                    // When searchdocumentswritepath is given, the added documents are appended to
                    // files in that folder on every flush, before the engine sees them.
                    var writePath = CommandLine.Get("searchdocumentswritepath");
                    if (writePath != null)
                    {
                        await WriteAdds(writePath, trackDocumentAdds, albumDocumentAdds, performerDocumentAdds, workDocumentAdds, genreDocumentAdds, labelDocumentAdds, tagDocumentAdds);
                    }

                    // The seven additions also run together; the next step waits for all of them.
                    await Task.WhenAll(
                        _searchEngine.AddAlbumDocuments(albumDocumentAdds, CancellationToken.None),
                        _searchEngine.AddTrackDocuments(trackDocumentAdds, CancellationToken.None),
                        _searchEngine.AddWorkDocuments(workDocumentAdds, CancellationToken.None),
                        _searchEngine.AddPerformerDocuments(performerDocumentAdds, CancellationToken.None),
                        _searchEngine.AddGenreDocuments(genreDocumentAdds, CancellationToken.None),
                        _searchEngine.AddLabelDocuments(labelDocumentAdds, CancellationToken.None),
                        _searchEngine.AddTagDocuments(tagDocumentAdds, CancellationToken.None)
                    );

                    indexingStopwatch.Stop();
                    Log.WriteTrace($"[search-index] added in {indexingStopwatch.ElapsedMilliseconds}ms: {albumDocumentAdds.Length} album documents, {trackDocumentAdds.Length} track documents, {workDocumentAdds.Length} work documents, {performerDocumentAdds.Length} performer documents, {genreDocumentAdds.Length} genre documents, {labelDocumentAdds.Length} label documents, {tagDocumentAdds.Length} tag documents");

                    // Equals totalAddedCount computed before posting, because both sum the same
                    // seven arrays.
                    var totalAdded = albumDocumentAdds.Length + trackDocumentAdds.Length + workDocumentAdds.Length + performerDocumentAdds.Length + genreDocumentAdds.Length + labelDocumentAdds.Length + tagDocumentAdds.Length;

                    // Reports adds plus removes after filtering; for example, 120 adds and 5
                    // removes report 125.
                    _searchEngine.OnFlushCompleted(totalAddedCount + totalRemovedCount);

                    // A reclaim is armed only for a flush adding at least 2000 documents, only
                    // until the first reclaim has run, and only for engines that do not reclaim by
                    // themselves. For example, 1500 track adds plus 600 album adds (2100) arm it,
                    // but 1999 adds do not.
                    if (totalAdded >= PostBuildReclaimMinDocsToArm
                        && !_postBuildReclaimRan
                        && !_searchEngine.ReclaimsAfterLargeChange)
                    {
                        SchedulePostBuildReclaim();
                    }

                    // With searchbenchmark set, the benchmark runs after every flush that added
                    // documents, and it is awaited as part of this batch's work.
                    var benchPath = CommandLine.Get("searchbenchmark");
                    if (benchPath != null && totalAdded > 0)
                    {
                        await RunSearchBenchmark(benchPath);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteException("[search] EndMutation", ex);
                }
            });
        }

        /// <summary>
        /// Async search method for Library (AsyncL)
        /// </summary>
        public Task<LibrarySearchResults> SearchLibrary2(string query, int size, SearchTrace trace, CancellationToken cancellationToken)
        {
            // Building the search task is deferred until the lambda runs on the index thread, so
            // the engine is queried from there rather than from the caller's thread.
            Func<Task<LibrarySearchResults>> internalTask = () => SearchLibrary2Internal(query, size, trace, cancellationToken);

            return WrapTask(internalTask, cancellationToken);
        }

        /// <summary>
        /// Async voice search method for Library (AsyncL)
        /// </summary>
        public Task<LibraryVoiceSearchResults> VoiceSearchLibrary(string mediaName, string artistName, string albumTitle, string[] genreNames, string[] moodNames, string type, int size, SearchTrace trace, CancellationToken cancellationToken)
        {
            // Same deferral as SearchLibrary2, for the voice search path.
            Func<Task<LibraryVoiceSearchResults>> internalTask = () => VoiceSearchInternal(mediaName, artistName, albumTitle, genreNames, moodNames, type, size, trace, cancellationToken);

            return WrapTask(internalTask, cancellationToken);
        }


        /// <summary>
        /// Transports the task results from another thread to the current thread.
        /// </summary>
        /// <typeparam name="TSearchResult"></typeparam>
        /// <returns></returns>
        Task<TSearchResult> WrapTask<TSearchResult>(Func<Task<TSearchResult>> internalTask, CancellationToken cancellationToken)
        {
            // The caller gets this task at once, and it completes when the inner search does, with
            // the same outcome.
            var tcs = new TaskCompletionSource<TSearchResult>();

            _cx.Post(() =>
            {
                internalTask.Invoke()
                .ContinueWith(t =>
                {
                    // Only the first inner exception is passed on, taken out of the
                    // AggregateException, so callers catch the engine's own exception type.
                    if (t.IsFaulted && t.Exception != null)
                    {
                        tcs.TrySetException(t.Exception.InnerException!);
                    }
                    else if (t.IsCanceled)
                    {
                        // A cancelled inner task cancels the caller's task instead of faulting it.
                        tcs.TrySetCanceled();
                    }
                    else
                    {
                        tcs.TrySetResult(t.Result);
                    }
                }, CancellationToken.None);
            });

            return tcs.Task;
        }


        /// <summary>
        /// Searches across a multitude documents that represent a single music library
        /// </summary>
        /// <param name="query"></param>
        /// <param name="size"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<LibrarySearchResults> SearchLibrary2Internal(string query, int size, SearchTrace trace, CancellationToken cancellationToken)
        {
            // An invalid query returns an empty result without touching the engine or the trace.
            if (!QueryValidator.IsValidQuery(query))
            {
                return new LibrarySearchResults();
            }

            trace.Start("LibrarySearchTotal");
            // The trace timer brackets only the engine call. Cancellation is logged but not thrown
            // here, so the caller gets whatever the engine returned or threw.
            var candidateCounts = await _searchEngine.Search(query, size, cancellationToken);
            trace.Finish("LibrarySearchTotal");

            Log.WriteTrace("[search] LibrarySearchTotal Query '{0}': {1}ms. IsCancelled: {2}. CandidateCounts: {3}",
                query,
                trace["LibrarySearchTotal"],
                cancellationToken.IsCancellationRequested,
                candidateCounts);

            return candidateCounts;
        }

        private async Task<LibraryVoiceSearchResults> VoiceSearchInternal(string mediaName, string artistName, string albumTitle, string[] genreNames, string[] moodNames, string type, int size, SearchTrace trace, CancellationToken cancellationToken)
        {
            // A text field counts as present when it is not blank. For the genre and mood arrays
            // at least one entry must be non-empty, so null, an empty array or {"", null} count as
            // absent, while {" "} counts as present.
            var queryHasMedia = !string.IsNullOrWhiteSpace(mediaName);
            var queryHasArtist = !string.IsNullOrWhiteSpace(artistName);
            var queryHasAlbum = !string.IsNullOrWhiteSpace(albumTitle);
            var queryHasGenres = genreNames != null && !genreNames.All(string.IsNullOrEmpty);
            var queryHasMoods = moodNames != null && !moodNames.All(string.IsNullOrEmpty);

            // With nothing to search for, an empty voice result is returned without calling the
            // engine.
            if (!queryHasMedia && !queryHasArtist && !queryHasAlbum && !queryHasGenres && !queryHasMoods)
            {
                return EmptyLibraryVoiceSearchResults;
            }

            trace.Start("LibraryVoiceSearchTotal");
            // Only mediaName and size are passed to the engine; the artist, album, genre, mood and
            // type values only decide whether the search runs.
            var candidateCounts = await _searchEngine.VoiceSearch(mediaName, size, cancellationToken);
            trace.Finish("LibraryVoiceSearchTotal");

            Log.WriteTrace("LibrarySearchTotal Query '{0}': {1}ms. IsCancelled: {2}. CandidateCounts: {3}",
                mediaName,
                trace["LibraryVoiceSearchTotal"],
                cancellationToken.IsCancellationRequested,
                candidateCounts);

            return candidateCounts;
        }


        /// <summary>
        /// Built fresh on every read, so one caller changing its instance cannot affect another.
        /// Albums, artists, genres and tracks are set to their Empty results, and the other members
        /// keep their defaults.
        /// </summary>
        static LibraryVoiceSearchResults EmptyLibraryVoiceSearchResults
        {
            get
            {
                var candidateCounts = new LibraryVoiceSearchResults();
                candidateCounts.Albums = SearchResult<LibraryAlbumDocument>.Empty;
                candidateCounts.Artists = SearchResult<LibraryPerformerDocument>.Empty;
                candidateCounts.Genres = SearchResult<LibraryGenreDocument>.Empty;
                candidateCounts.Tracks = SearchResult<LibraryTrackDocument>.Empty;

                return candidateCounts;
            }
        }
        /// <summary>
        /// Runs only when the searchbenchmark flag is set and a flush added documents. Any error is
        /// logged, and none propagates into the flush.
        /// </summary>
        private async Task RunSearchBenchmark(string queriesFile)
        {
            try
            {
                if (!File.Exists(queriesFile))
                {
                    Log.WriteWarning($"[search-benchmark] queries file not found: {queriesFile}");
                    return;
                }

                // Blank lines are skipped; each remaining line is one query, used as it stands.
                var queries = File.ReadAllLines(queriesFile).Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
                if (queries.Length == 0)
                {
                    Log.WriteWarning("[search-benchmark] no queries found in file");
                    return;
                }

                // Results go next to the queries file with its extension replaced, so queries.txt
                // becomes queries.results.csv. The file is overwritten on each run.
                var resultsFile = Path.ChangeExtension(queriesFile, ".results.csv");
                Log.WriteInfo($"[search-benchmark] starting: {queries.Length} queries, 3 passes, results -> {resultsFile}");

                // GC counters
                var process = Process.GetCurrentProcess();
                // Collection counts for generations 0 to 2 are recorded so that the number of
                // collections during the run can be logged at the end.
                var gcBefore = new[] { System.GC.CollectionCount(0), System.GC.CollectionCount(1), System.GC.CollectionCount(2) };
                var memBefore = process.WorkingSet64 / (1024 * 1024);

                using var csv = new StreamWriter(resultsFile);
                csv.WriteLine("Pass,Query,ResultCount,ElapsedUs");

                // Pass 0 = cold, pass 1 = warm, pass 2 = warm again
                for (int pass = 0; pass < 3; pass++)
                {
                    // Pass 0 is named cold and passes 1 and 2 are named warm1 and warm2 in the CSV
                    // and the log.
                    var passName = pass == 0 ? "cold" : $"warm{pass}";
                    var passTimings = new List<double>();

                    foreach (var query in queries)
                    {
                        var sw = Stopwatch.StartNew();
                        // Each query asks for 20 results and is timed around the direct engine
                        // call alone, so posting to the index thread is not included.
                        var result = await _searchEngine.Search(query, 20, CancellationToken.None);
                        sw.Stop();

                        var elapsedUs = sw.Elapsed.TotalMicroseconds;
                        passTimings.Add(elapsedUs);

                        // The count is the sum of the totals of seven result categories.
                        var resultCount = result.Tracks.Total + result.Albums.Total +
                            result.Performers.Total + result.Composers.Total +
                            result.Works.Total + result.Genres.Total + result.Labels.Total;

                        csv.WriteLine($"{passName},{query},{resultCount},{elapsedUs:F0}");
                    }

                    // Pass summary
                    var avg = passTimings.Average();
                    // Percentiles are taken by index into the sorted timings: with 20 queries, p50
                    // is element 10 and p95 is element 19, the largest. The index stays in range
                    // because Count*0.95 is below Count and the list is never empty here.
                    var p50 = passTimings.OrderBy(t => t).ElementAt(passTimings.Count / 2);
                    var p95 = passTimings.OrderBy(t => t).ElementAt((int)(passTimings.Count * 0.95));
                    Log.WriteInfo($"[search-benchmark] {passName}: avg={avg:F0}us p50={p50:F0}us p95={p95:F0}us ({queries.Length} queries)");
                }

                // Repeat the "the the" query
                var theTheTimes = new List<double>();
                // Repeats one fixed query ten times and logs the average, minimum and maximum in
                // microseconds.
                for (int t = 0; t < 10; t++)
                {
                    var sw = Stopwatch.StartNew();
                    await _searchEngine.Search("the the", 20, CancellationToken.None);
                    sw.Stop();
                    theTheTimes.Add(sw.Elapsed.TotalMicroseconds);
                }
                Log.WriteInfo($"[search-benchmark] \"the the\" x10: avg={theTheTimes.Average():F0}us min={theTheTimes.Min():F0}us max={theTheTimes.Max():F0}us");

                // GC counters after
                var gcAfter = new[] { System.GC.CollectionCount(0), System.GC.CollectionCount(1), System.GC.CollectionCount(2) };
                var memAfter = process.WorkingSet64 / (1024 * 1024);
                // Logs how many collections of each generation happened between the two snapshots.
                Log.WriteInfo($"[search-benchmark] GC: gen0={gcAfter[0] - gcBefore[0]} gen1={gcAfter[1] - gcBefore[1]} gen2={gcAfter[2] - gcBefore[2]}");
                Log.WriteInfo($"[search-benchmark] Memory: before={memBefore}MB after={memAfter}MB");
                Log.WriteInfo($"[search-benchmark] results written to {resultsFile}");
            }
            catch (Exception ex)
            {
                Log.WriteException("[search-benchmark]", ex);
            }
        }

        /// <summary>
        /// Appends each added document as one JSON object per line, with one file per type under
        /// writePath. The work, genre, label and tag arrays are optional and a null array writes no
        /// file, but Flush always passes all seven.
        /// </summary>
        private async Task WriteAdds(string writePath, LibraryTrackDocument[] trackDocumentAdds, LibraryAlbumDocument[] albumDocumentAdds, LibraryPerformerDocument[] performerDocumentAdds, LibraryWorkDocument[] workDocumentAdds = null, LibraryGenreDocument[] genreDocumentAdds = null, LibraryLabelDocument[] labelDocumentAdds = null, LibraryTagDocument[] tagDocumentAdds = null)
        {
            // Preserve makes the serializer emit $id and $ref metadata, so shared or cyclic
            // references serialize instead of failing.
            var json_options = new JsonSerializerOptions
            {
                ReferenceHandler = ReferenceHandler.Preserve,
            };

            // The true argument opens the file in append mode, so repeated flushes add lines
            // instead of overwriting. The album and performer files are named albums2 and
            // performers2.
            using (var sw = new StreamWriter(Path.Combine(writePath, "tracks.ndjson"), true))
            {
                foreach (var track in trackDocumentAdds)
                {
                    // A document that fails to serialize is skipped silently, and the rest are
                    // still written.
                    try
                    {
                        var jsonString = JsonSerializer.Serialize(track, json_options);

                        sw.WriteLine(jsonString);
                    }
                    catch { }
                }

                await sw.FlushAsync();
            }

            using (var sw = new StreamWriter(Path.Combine(writePath, "performers2.ndjson"), true))
            {
                foreach (var performer in performerDocumentAdds)
                {
                    try
                    {
                        var jsonString = JsonSerializer.Serialize(performer, json_options);

                        sw.WriteLine(jsonString);
                    }
                    catch { }
                }

                await sw.FlushAsync();
            }

            using (var sw = new StreamWriter(Path.Combine(writePath, "albums2.ndjson"), true))
            {
                foreach (var album in albumDocumentAdds)
                {
                    try
                    {
                        var jsonString = JsonSerializer.Serialize(album, json_options);

                        sw.WriteLine(jsonString);
                    }
                    catch { }
                }

                await sw.FlushAsync();
            }

            // Each optional type gets its own file only when its array is given; an empty array
            // still opens the file but writes no lines.
            if (workDocumentAdds != null)
            {
                using (var sw = new StreamWriter(Path.Combine(writePath, "works.ndjson"), true))
                {
                    foreach (var work in workDocumentAdds)
                    {
                        try
                        {
                            sw.WriteLine(JsonSerializer.Serialize(work, json_options));
                        }
                        catch { }
                    }

                    await sw.FlushAsync();
                }
            }

            if (genreDocumentAdds != null)
            {
                using (var sw = new StreamWriter(Path.Combine(writePath, "genres.ndjson"), true))
                {
                    foreach (var genre in genreDocumentAdds)
                    {
                        try
                        {
                            sw.WriteLine(JsonSerializer.Serialize(genre, json_options));
                        }
                        catch { }
                    }

                    await sw.FlushAsync();
                }
            }

            if (labelDocumentAdds != null)
            {
                using (var sw = new StreamWriter(Path.Combine(writePath, "labels.ndjson"), true))
                {
                    foreach (var label in labelDocumentAdds)
                    {
                        try
                        {
                            sw.WriteLine(JsonSerializer.Serialize(label, json_options));
                        }
                        catch { }
                    }

                    await sw.FlushAsync();
                }
            }

            if (tagDocumentAdds != null)
            {
                using (var sw = new StreamWriter(Path.Combine(writePath, "tags.ndjson"), true))
                {
                    foreach (var tag in tagDocumentAdds)
                    {
                        try
                        {
                            sw.WriteLine(JsonSerializer.Serialize(tag, json_options));
                        }
                        catch { }
                    }

                    await sw.FlushAsync();
                }
            }
        }
    }
}
