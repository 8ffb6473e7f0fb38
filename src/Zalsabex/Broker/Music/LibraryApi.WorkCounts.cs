/*
 * Counts how many performances of each requested work the library holds, and how many of those are
 * complete, then can add counts from the streaming browse service. GetWorkCounts starts a
 * hand-built async state machine. Its MoveNext does the library pass synchronously, collecting
 * service-media source ids from visible tracks and one source id per work. When mode is All and a
 * streaming collection exists, it awaits the service and merges the reply in CombineCounts.
 * Otherwise, or when the service reports failure, jaq builds a library-only list. Both count
 * dictionaries are state-machine fields, so they survive the await.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.BrowseService;
using Zalsabex;

namespace Zalsabex.Broker.Music;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
{
    /// <summary>
    /// A list that is keyed by a string, can be refreshed, and can be told that an item id was
    /// dismissed.
    /// </summary>
    private interface IRecommendationList
    {
        string Key { get; }

        void Update();

        void NotifyDismissed(long id);
    }

    /// <summary>
    /// Wraps the per-work library performance counts so jaq can take them by reference.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct cak
    {
        public Dictionary<WorkLite, int> librarycounts;
    }

    /// <summary>
    /// Counts each work's performances in the library and, when collection counts are asked for
    /// and a streaming collection exists, adds the service's counts for the same works. The
    /// complete counts come from the same pass, so only_complete_performances needs no pass of
    /// its own.
    /// </summary>
    public Task<DataList<WorkCounts>> GetWorkCounts(GetWorkCountsMode mode, bool only_complete_performances, IList<WorkLite> works)
    {
        // State -1 marks a fresh run, so the first MoveNext takes the synchronous library pass
        // rather than the resume path.
        var stateMachine = new cnk
        {
            yob = AsyncTaskMethodBuilder<DataList<WorkCounts>>.Create(),
            yoc = this,
            works = works,
            mode = mode,
            yoa = -1,
        };
        // Start runs MoveNext at once on this thread. The returned task is already finished unless
        // the service call is still pending.
        stateMachine.yob.Start(ref stateMachine);
        return stateMachine.yob.Task;
    }

    /// <summary>
    /// The library-only answer: one entry per work found in the library. With no streaming
    /// counts, a work's totals are its library counts.
    /// </summary>
    private static DataList<WorkCounts> jaq(ref cak counts)
    {
        // Works missing from the library have no key here, so they are left out of this list
        // entirely. All four figures take the work's count of visible performances.
        return counts.librarycounts.Select(x => new WorkCounts
        {
            Work = x.Key,
            LibraryCount = x.Value,
            TotalCount = x.Value,
            LibraryCompleteCount = x.Value,
            TotalCompleteCount = x.Value
        }).ToDataList();
    }

    private partial struct cnk : IAsyncStateMachine
    {
        /// <summary>
        /// -1 means running, 0 means suspended on the service call, and -2 means finished.
        /// </summary>
        public int yoa;
        public AsyncTaskMethodBuilder<DataList<WorkCounts>> yob;
        public LibraryApi yoc;
        public IList<WorkLite> works;
        public GetWorkCountsMode mode;
        /// <summary>
        /// Visible performance count per work found in the library.
        /// </summary>
        private cak yod;
        /// <summary>
        /// Complete performance count per work found in the library, used only when merging.
        /// </summary>
        private Dictionary<WorkLite, int> yoe;
        private TaskAwaiter<Result<CountableTracksBrowser>> yof;

        void IAsyncStateMachine.MoveNext()
        {
            int num = yoa;
            LibraryApi libraryApi = yoc;
            DataList<WorkCounts> result;
            try
            {
                TaskAwaiter<Result<CountableTracksBrowser>> awaiter;
                if (num != 0)
                {
                    List<long> list2 = new List<long>();
                    List<long> list3 = new List<long>();
                    // Both dictionaries are rebuilt on each fresh run, and CombineCounts reads
                    // them after the await.
                    yod.librarycounts = new Dictionary<WorkLite, int>();
                    yoe = new Dictionary<WorkLite, int>();
                    foreach (WorkLite work in works)
                    {
                        LibraryWork libraryWorkById = libraryApi._library.GetWorkById(work.WorkId, true, false);
                        // A work absent from the library gets no entry, so later TryGetValue calls
                        // read its counts as 0.
                        if ((object)libraryWorkById != null)
                        {
                            int num2 = 0;
                            int num3 = 0;
                            foreach (LibraryPerformance performance in libraryWorkById.Performances)
                            {
                                // All returns true for an empty track list, so a performance with
                                // no tracks is skipped just like one whose tracks are all hidden.
                                if (!performance.Tracks.All((LibraryTrack x) => x.IsHidden))
                                {
                                    foreach (LibraryTrack track in performance.Tracks)
                                    {
                                        foreach (long sourceId in track.SourceIds)
                                        {
                                            if (Broker.Api.Utils.IsServiceMedia(TinySooid.GetType(sourceId)))
                                            {
                                                list3.Add(sourceId);
                                            }
                                        }
                                    }
                                    num2++;
                                    bool? isComplete = performance.IsComplete;
                                    // A null IsComplete counts as not complete.
                                    if (isComplete.GetValueOrDefault())
                                    {
                                        num3++;
                                    }
                                }
                            }
                            // If a work appears twice in the input, the indexer overwrites its
                            // entry with the same values instead of throwing.
                            yod.librarycounts[work] = num2;
                            yoe[work] = num3;
                        }
                    }
                    foreach (WorkLite work2 in works)
                    {
                        // Only the first source id of each work goes into the request. A work with
                        // no source ids adds nothing.
                        foreach (long sourceId2 in work2.GetSourceIds())
                        {
                            list2.Add(sourceId2);
                            break;
                        }
                    }
                    // The service is called only when mode is All and at least one streaming
                    // collection exists.
                    if (mode == GetWorkCountsMode.All && libraryApi._state.Metadata.StreamingContext.Collections.Count > 0)
                    {
                        awaiter = libraryApi._browse.WorkCountableTracks(new WorkCountableTracksRequest
                        {
                            workIds = list2.Select((long x) => TinySooid.Get(x).ToString()).ToArray(),
                            libraryTrackIds = list3.Select((long x) => TinySooid.Get(x).ToString()).ToArray()
                        }, libraryApi._state.Metadata.StreamingContext.Collections, default(CancellationToken)).GetAwaiter();
                        // If the call is still pending, the state machine records state 0, keeps
                        // the awaiter and returns. The builder calls MoveNext again when the call
                        // completes.
                        if (!awaiter.IsCompleted)
                        {
                            num = (yoa = 0);
                            yof = awaiter;
                            yob.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                        result = CombineCounts(awaiter.GetResult());
                    }
                    else
                    {
                        result = jaq(ref yod);
                    }
                }
                else
                {
                    // Resume path: takes the stored awaiter back and clears the field before
                    // reading its result.
                    awaiter = yof;
                    yof = default(TaskAwaiter<Result<CountableTracksBrowser>>);
                    num = (yoa = -1);
                    result = CombineCounts(awaiter.GetResult());
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one from GetResult or CombineCounts, faults the
                // returned task. The dictionaries are released first.
                yoa = -2;
                yod = default(cak);
                yoe = null;
                yob.SetException(exception);
                return;
            }
            yoa = -2;
            yod = default(cak);
            yoe = null;
            yob.SetResult(result);
        }

        private DataList<WorkCounts> CombineCounts(Result<CountableTracksBrowser> result2)
        {
            // A non-success status from the service falls back to library-only counts instead of
            // failing.
            if (((Result)result2).Status != Status.Success)
            {
                return jaq(ref yod);
            }
            // ToDictionary throws if the reply repeats a work id. That exception reaches the catch
            // in MoveNext and faults the task.
            Dictionary<long, WorkCountableTracks> dictionary2 = ((IEnumerable<WorkCountableTracks>)result2.Value.counts).ToDictionary(
                (Func<WorkCountableTracks, long>)((WorkCountableTracks x) => TinySooid.Get(new System.Sooid(x.workId))),
                (Func<WorkCountableTracks, WorkCountableTracks>)((WorkCountableTracks x) => x)
            );
            List<WorkCounts> list4 = new List<WorkCounts>();
            // Unlike jaq, this loop emits one entry for every input work, including works that
            // only the service knows.
            foreach (WorkLite work3 in works)
            {
                int library_count;
                yod.librarycounts.TryGetValue(work3, out library_count);
                yoe.TryGetValue(work3, out var value);
                int streaming_count = 0;
                int num5 = 0;
                // The first of the work's source ids that the service answered for supplies both
                // streaming counts.
                foreach (long sourceId4 in work3.GetSourceIds())
                {
                    if (dictionary2.TryGetValue(sourceId4, out var value2))
                    {
                        streaming_count = value2.performanceCount;
                        num5 = value2.completePerformanceCount;
                        break;
                    }
                }
                // For example, 3 library performances with 0 complete, plus 5 streaming
                // performances with 2 complete, give TotalCount 8, LibraryCompleteCount 3 (0 falls
                // back to library_count) and TotalCompleteCount 2.
                list4.Add(new WorkCounts
                {
                    Work = work3,
                    LibraryCount = library_count,
                    TotalCount = library_count + streaming_count,
                    LibraryCompleteCount = ((value == 0) ? library_count : value),
                    TotalCompleteCount = value + num5
                });
            }
            return list4.ToDataList();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            // Passes the boxed state machine to the builder, as the async pattern requires.
            yob.SetStateMachine(stateMachine);
        }
    }
}
