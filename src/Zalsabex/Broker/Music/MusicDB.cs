/*
 * Runs a list of batch partitions through an async sender with a bounded number of workers, and
 * provides lookups used when parsing music metadata. TranslateTrackBatchScheduler.RunAsync hands
 * out batch indices in order under one lock, stores each accepted result in its batch slot, and
 * stops starting new batches after the first failure, exception or cancellation. It packages the
 * outcome in a TranslateTrackBatchSchedule. KnownComposers builds its lookup table on first use,
 * and CatalogNumberMunge uses it to pick a composer before parsing catalog numbers from a title
 * and classification strings.
 */
using Zalsabex.Metadata;

using Eldelin;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music
{
    internal sealed class TranslateTrackBatchSchedule<TResult>
    {
        /// <summary>
        /// One slot per partition, in partition order; only consumed results are stored, so other
        /// slots keep default(TResult).
        /// </summary>
        internal IReadOnlyList<TResult> ResultsByBatch { get; }
        internal bool HasFailure { get; }
        internal bool IsCancelled { get; }
        /// <summary>
        /// Holds the first result flagged by isFailure, or default(TResult) if no such result was
        /// recorded.
        /// </summary>
        internal TResult Failure { get; }
        /// <summary>
        /// Peak count of batches claimed but not yet completed, never above min(maxConcurrency,
        /// partition count).
        /// </summary>
        internal int MaxInFlight { get; }

        internal TranslateTrackBatchSchedule(
            TResult[] resultsByBatch,
            bool hasFailure,
            bool isCancelled,
            TResult failure,
            int maxInFlight)
        {
            ResultsByBatch = resultsByBatch;
            HasFailure = hasFailure;
            IsCancelled = isCancelled;
            Failure = failure;
            MaxInFlight = maxInFlight;
        }
    }

    internal static class TranslateTrackBatchScheduler
    {
        internal const int PlaylistImproverMaxConcurrency = 4;

        /// <summary>
        /// Batches start in index order but may finish in any order. The method returns normally
        /// when every batch succeeds, a failing result stops the run, or cancellation stops it. Any
        /// exception from sendBatch or a callback is rethrown once all workers end.
        /// onBatchCompleted runs once per finished batch, with a flag telling whether its result
        /// was kept.
        /// </summary>
        internal static async Task<TranslateTrackBatchSchedule<TResult>> RunAsync<TPartition, TResult>(
            IReadOnlyList<TPartition> partitions,
            Func<TPartition, Task<TResult>> sendBatch,
            int maxConcurrency,
            Predicate<TResult> isFailure,
            Func<bool> isCancelled = null,
            Action onCancelled = null,
            Action<TResult> onFirstFailure = null,
            Action<int, TResult, bool> onBatchCompleted = null,
            Func<Action, Task> dispatch = null)
        {
            ArgumentNullException.ThrowIfNull(partitions);
            ArgumentNullException.ThrowIfNull(sendBatch);
            ArgumentNullException.ThrowIfNull(isFailure);
            ArgumentOutOfRangeException.ThrowIfLessThan(maxConcurrency, 1);

            // The locals below are shared by all workers and changed only while holding gate.
            var resultsByBatch = new TResult[partitions.Count];
            var gate = new object();
            var nextBatch = 0;
            var inFlight = 0;
            var maxInFlight = 0;
            var hasFailure = false;
            var hasCancellation = false;
            var failure = default(TResult);
            Exception firstException = null;

            // Decide under the scheduler gate, but do not dispatch or wait under
            // that gate.
            async Task CompleteOnDispatcherAsync(Action action)
            {
                // When dispatch is given, every locked decision and callback runs through it and
                // the worker awaits it; otherwise the action runs inline.
                if (dispatch != null)
                    await dispatch(action);
                else
                    action();
            }

            // Callers hold gate; the flag makes onCancelled fire at most once, however many
            // workers see isCancelled.
            void CancelUnstarted()
            {
                if (hasCancellation) return;
                hasCancellation = true;
                onCancelled?.Invoke();
            }

            async Task WorkerAsync()
            {
                while (true)
                {
                    // index stays -1 unless this pass claimed a batch, which tells the catch block
                    // whether an in-flight slot must be returned.
                    var index = -1;
                    Task<TResult> operation = null;
                    TResult result;
                    try {
                        await CompleteOnDispatcherAsync(() => {
                            lock (gate) {
                                if (hasFailure || hasCancellation ||
                                    nextBatch == partitions.Count) return;
                                // isCancelled is polled before each claim, so a cancellation
                                // leaves later partitions unstarted.
                                if (isCancelled?.Invoke() == true) {
                                    CancelUnstarted();
                                    return;
                                }
                                index = nextBatch;
                                nextBatch++;
                                inFlight++;
                                maxInFlight = Math.Max(maxInFlight, inFlight);
                            }

                            // If sendBatch throws synchronously, index is already set, so the
                            // catch block still releases the slot.
                            operation = sendBatch(partitions[index]);
                        }).ConfigureAwait(false);
                        if (index == -1) return;

                        result = await operation.ConfigureAwait(false);
                    } catch (Exception error) {
                        // With no batch claimed, the exception came from dispatch; rethrowing it
                        // faults Task.WhenAll.
                        if (index == -1) throw;
                        await CompleteOnDispatcherAsync(() => {
                            lock (gate) {
                                inFlight--;
                                if (!hasFailure && !hasCancellation) {
                                    // A batch that throws after cancellation is reported counts as
                                    // a cancellation, and its exception is dropped; otherwise only
                                    // the first exception is kept.
                                    if (isCancelled?.Invoke() == true)
                                        CancelUnstarted();
                                    else {
                                        hasFailure = true;
                                        firstException = error;
                                    }
                                }
                            }
                        }).ConfigureAwait(false);
                        // The worker whose batch threw stops; the others see hasFailure at their
                        // next claim and stop too.
                        return;
                    }

                    await CompleteOnDispatcherAsync(() => {
                        // The finally block gives back the in-flight slot even when isFailure or a
                        // callback throws.
                        lock (gate) try {
                            if (!hasFailure && !hasCancellation &&
                                isCancelled?.Invoke() == true) CancelUnstarted();
                            var failed = isFailure(result);
                            // Results that finish after a failure or cancellation are passed to
                            // onBatchCompleted with consumed false, but they are not stored.
                            var consumed = !hasFailure && !hasCancellation && !failed;
                            if (consumed) resultsByBatch[index] = result;
                            else if (!hasFailure && !hasCancellation) {
                                hasFailure = true;
                                failure = result;
                                onFirstFailure?.Invoke(result);
                            }
                            onBatchCompleted?.Invoke(index, result, consumed);
                        } catch (Exception error) {
                            if (firstException == null) {
                                hasFailure = true;
                                firstException = error;
                            }
                        } finally { inFlight--; }
                    }).ConfigureAwait(false);
                }
            }

            // With 10 partitions and maxConcurrency 4, four workers start; with 2 partitions, two
            // start; with 0 partitions, none start and an empty schedule is returned.
            var workers = new Task[Math.Min(maxConcurrency, partitions.Count)];
            for (var i = 0; i < workers.Length; i++)
                workers[i] = WorkerAsync();
            await Task.WhenAll(workers);
            // ExceptionDispatchInfo rethrows with the original stack trace, so no schedule is
            // returned in that case.
            if (firstException != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo
                    .Capture(firstException).Throw();
            return new TranslateTrackBatchSchedule<TResult>(
                resultsByBatch, hasFailure, hasCancellation, failure, maxInFlight);
        }
    }

    public static class KnownComposers
    {
        /// <summary>
        /// Maps both performer IDs and name-derived Sooids to their KnownComposer; it is null until
        /// the first lookup.
        /// </summary>
        private static Dictionary<Sooid, KnownComposer> _known_composers;

        private static void EnsureInit()
        {
            if (_known_composers != null)
                return;

            _known_composers = new Dictionary<Sooid, KnownComposer>();

            foreach (var ba in Zalsabex.Metadata.KnownComposers.LoadAll(null))
            {
                foreach (var performer_id in ba.PerformerIds)
                    _known_composers[performer_id] = ba;

                foreach (var name in ba.Names)
                {
                    // Names are keyed through DefaultMergeKey under SooidType.PerformerName, so a
                    // lookup matches only a Sooid built the same way; a repeated key keeps the
                    // last composer.
                    var creator_id = new Sooid(SooidType.PerformerName, KeyNameHelper.DefaultMergeKey(name));
                    _known_composers[creator_id] = ba;
                }
            }
        }

        public static bool IsKnownComposer(Sooid composerid)
        {
            EnsureInit();
            return _known_composers.ContainsKey(composerid);
        }

        /// <summary>
        /// Returns true at the first known id, and false for an empty sequence.
        /// </summary>
        public static bool IsKnownComposer(IEnumerable<Sooid> composerids)
        {
            EnsureInit();
            foreach (var sooid in composerids)
            {
                if (_known_composers.ContainsKey(sooid))
                    return true;
            }
            return false;
        }

        public static bool TryGetKnownComposer(Sooid id, out KnownComposer kc)
        {
            EnsureInit();
            return _known_composers.TryGetValue(id, out kc);
        }
    }

    public static class CatalogNumberMunge
    {
        /// <summary>
        /// Read once, when the class is first used; any value given for catalogmungetrace turns
        /// tracing on.
        /// </summary>
        private static readonly bool _catalogmungetrace = CommandLine.Get("catalogmungetrace") != null;

        public static CatalogNumberData[] Munge(
            IList<Sooid> composerids, 
            string title,
            string main_classification_number = null,
            string secondary_classification_number = null)
        {
            // TryGetValue sets kc to null on a miss, so kc ends as the first known composer, or
            // null if none match or the list is empty.
            KnownComposer kc = null;
            foreach (var id in composerids)
            {
                if (KnownComposers.TryGetKnownComposer(id, out kc))
                    break;
            }

            // All three sources feed one environment, so the numbers found in them are pooled
            // before deduplication.
            var environment = new CatalogParseEnv(false);

            if (main_classification_number != null)
                Zalsabex.Metadata.CatalogNumberMunge.Munge(environment, main_classification_number, kc);

            if (secondary_classification_number != null)
                Zalsabex.Metadata.CatalogNumberMunge.Munge(environment, secondary_classification_number, kc);

            Zalsabex.Metadata.CatalogNumberMunge.Munge(environment, title, kc);

            if (environment.IsEmpty)
                return Array.Empty<CatalogNumberData>();

            // Keyed by SystemName: among numbers sharing a system, the one enumerated last wins,
            // and the output is ordered by SystemName.
            var unique = new SortedDictionary<string, CatalogNumber>();
            foreach (var ca in environment)
                unique[ca.SystemName] = ca;

            if (_catalogmungetrace && unique.Count > 0)
            {
                Debug.WriteInfo(
                    "CATALOG NUMBERS PARSED {0} {1} ==>",
                    string.Join(", ", (new[] { title, main_classification_number, secondary_classification_number }).Where(x => x != null).Select(x => '\'' + x + '\'')), 
                    kc == null ? null : "[composer: " + kc + "]");
                // The trace lists every parsed number, including duplicates that were dropped.
                foreach (var ca in environment)
                    Debug.WriteInfo("    " + ca);
            }

            return unique.Values.Select(x => new CatalogNumberData(x)).ToArray();
        }
    }

    public class MusicDatabaseIncompatibleException : Exception
    {
        public DatabaseRefusal Refusal { get; }

        public MusicDatabaseIncompatibleException(DatabaseRefusal refusal, string message) : base(message)
        {
            // Values outside the declared DatabaseRefusal members, such as an arbitrary cast
            // integer, are rejected.
            if (!Enum.IsDefined(refusal))
                throw new ArgumentOutOfRangeException(nameof(refusal));
            this.Refusal = refusal;
        }
    }
}
