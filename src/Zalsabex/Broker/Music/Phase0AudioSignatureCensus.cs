/*
 * Counts the local audio library for a census pass and reports the result.
 * Phase0CensusBytesPass.Run captures identity, epoch and target, then posts a walk onto the media
 * thread, where the catalog feeds every track and sidecar file into a Phase0CensusAccumulator. The
 * accumulator's figures are copied into an immutable Phase0CensusTotals and handed to a background
 * task. That task reads the storage backup size, builds a Phase0CensusReport and submits it
 * through the completion recorder, then logs a pass-end line. A callback set beforehand with
 * SetCompletion is invoked once per walk whichever way it ends, and Phase0CensusBits reads
 * enablement, epoch and target from Bits flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MusicDb;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using System;
using Eldelin;
using FileFormat = MusicDb.FileFormat;

namespace Zalsabex.Broker.Music {
    /// <summary>
    /// Maps file formats onto a fixed set of counting buckets and their log keys. Count must equal
    /// the number of Phase0FormatBucket values, and those values must run from 0 to Count-1,
    /// because the accumulator and the totals index arrays by the bucket's integer value and
    /// FormatSummary casts every index in that range back to a bucket.
    /// </summary>
    internal static class Phase0FormatBuckets {

        /// <summary>
        /// Ten named formats plus Unknown.
        /// </summary>
        public const int Count = 11;

        /// <summary>
        /// A null format and any format not listed here both fall into Unknown, so every local
        /// track lands in some bucket.
        /// </summary>
        public static Phase0FormatBucket Of(FileFormat? format) {
            if (format.HasValue)
                switch (format.GetValueOrDefault()) {
                case FileFormat.Flac: return Phase0FormatBucket.Flac;
                case FileFormat.Mp3: return Phase0FormatBucket.Mp3;
                case FileFormat.Alac: return Phase0FormatBucket.Alac;
                case FileFormat.Aac: return Phase0FormatBucket.Aac;
                case FileFormat.Dsf: return Phase0FormatBucket.Dsf;
                case FileFormat.Dff: return Phase0FormatBucket.Dff;
                case FileFormat.Wav: return Phase0FormatBucket.Wav;
                case FileFormat.Aiff: return Phase0FormatBucket.Aiff;
                case FileFormat.Ogg: return Phase0FormatBucket.Ogg;
                case FileFormat.Wma: return Phase0FormatBucket.Wma;
                }
            return Phase0FormatBucket.Unknown;
        }

        /// <summary>
        /// Out-of-range values throw instead of returning a key, so a bucket added to the enum
        /// without a case here fails the first FormatSummary that reaches it.
        /// </summary>
        public static string KeyOf(Phase0FormatBucket bucket) {
            switch (bucket) {
            case Phase0FormatBucket.Flac: return "flac";
            case Phase0FormatBucket.Mp3: return "mp3";
            case Phase0FormatBucket.Alac: return "alac";
            case Phase0FormatBucket.Aac: return "aac";
            case Phase0FormatBucket.Dsf: return "dsf";
            case Phase0FormatBucket.Dff: return "dff";
            case Phase0FormatBucket.Wav: return "wav";
            case Phase0FormatBucket.Aiff: return "aiff";
            case Phase0FormatBucket.Ogg: return "ogg";
            case Phase0FormatBucket.Wma: return "wma";
            case Phase0FormatBucket.Unknown: return "unknown";
            default: throw new ArgumentOutOfRangeException(nameof(bucket));
            }
        }
    }

    internal sealed class LoggingPhase0CensusProgress : IPhase0CensusProgress {

        readonly IPhase0CensusLogger _log;

        public LoggingPhase0CensusProgress(IPhase0CensusLogger log) {
            _log = log;
        }

        /// <summary>
        /// A negative expected count, such as the accumulator's default of -1, is logged as
        /// "unknown".
        /// </summary>
        public void Report(int epoch, long tracks_visited, long expected_tracks) {
            _log.Info("[phase0census] progress epoch=" + epoch + " tracks_visited=" + tracks_visited
                + " expected_tracks=" + (expected_tracks >= 0 ? expected_tracks.ToString() : "unknown")
                + " state=running");
        }
    }

    internal sealed class Phase0CensusAccumulator {

        /// <summary>
        /// With an interval of 10000, progress is reported at the 10000th, 20000th and later
        /// visits; the pass itself reports 0 before the walk starts.
        /// </summary>
        const long ProgressInterval = 10000;

        readonly int _epoch;
        readonly long _expected_tracks;
        readonly IPhase0CensusProgress _progress;
        /// <summary>
        /// Local track count and bytes summed across all buckets, kept alongside the per-bucket
        /// arrays.
        /// </summary>
        long _local_track_count;
        long _local_audio_bytes;
        long _aux_count_image;
        long _aux_bytes_image;
        long _aux_count_document;
        long _aux_bytes_document;
        /// <summary>
        /// Counts every visited track, local or not, so it can exceed the local track count.
        /// </summary>
        long _tracks_visited;
        readonly long[] _counts = new long[Phase0FormatBuckets.Count];
        readonly long[] _bytes = new long[Phase0FormatBuckets.Count];

        public Phase0CensusAccumulator(int epoch = 0, long expected_tracks = -1, IPhase0CensusProgress progress = null) {
            _epoch = epoch;
            _expected_tracks = expected_tracks;
            _progress = progress;
        }

        /// <summary>
        /// This counter alone drives progress reports, and tracks that are not local still advance
        /// it.
        /// </summary>
        public void TrackVisited() {
            _tracks_visited++;
            if (_progress != null && (_tracks_visited % ProgressInterval) == 0)
                _progress.Report(_epoch, _tracks_visited, _expected_tracks);
        }

        /// <summary>
        /// A missing file size adds zero bytes but still counts the track, so counts stay exact
        /// while bytes can come out lower.
        /// </summary>
        public void AddLocalTrack(FileFormat? format, long? filesize) {
            int bucket = (int)Phase0FormatBuckets.Of(format);
            long bytes = filesize.GetValueOrDefault();
            _counts[bucket]++;
            _bytes[bucket] += bytes;
            _local_track_count++;
            _local_audio_bytes += bytes;
        }

        /// <summary>
        /// Every type other than Document is added to the image totals.
        /// </summary>
        public void AddAuxFile(AuxFileType type, long filesize) {
            if (type == AuxFileType.Document) {
                _aux_count_document++;
                _aux_bytes_document += filesize;
            } else {
                _aux_count_image++;
                _aux_bytes_image += filesize;
            }
        }

        /// <summary>
        /// The totals constructor clones the arrays, so the snapshot stays fixed even if the
        /// accumulator keeps counting.
        /// </summary>
        public Phase0CensusTotals Totals() {
            return new Phase0CensusTotals(_counts, _bytes, _local_track_count, _local_audio_bytes,
                _aux_count_image, _aux_bytes_image, _aux_count_document, _aux_bytes_document);
        }
    }

    internal sealed class Phase0CensusTotals {

        readonly long[] _counts;
        readonly long[] _bytes;

        public long LocalTrackCount { get; }
        public long LocalAudioBytes { get; }
        public long AuxFileCountImage { get; }
        public long AuxBytesImage { get; }
        public long AuxFileCountDocument { get; }
        public long AuxBytesDocument { get; }

        internal Phase0CensusTotals(long[] counts, long[] bytes, long local_track_count, long local_audio_bytes,
            long aux_count_image, long aux_bytes_image, long aux_count_document, long aux_bytes_document) {
            // These copies decouple the snapshot from the accumulator's live arrays; the
            // background submission reads only this copy.
            _counts = (long[])counts.Clone();
            _bytes = (long[])bytes.Clone();
            LocalTrackCount = local_track_count;
            LocalAudioBytes = local_audio_bytes;
            AuxFileCountImage = aux_count_image;
            AuxBytesImage = aux_bytes_image;
            AuxFileCountDocument = aux_count_document;
            AuxBytesDocument = aux_bytes_document;
        }

        /// <summary>
        /// Sums of the image and document figures, computed on each read.
        /// </summary>
        public long AuxFileCount { get { return AuxFileCountImage + AuxFileCountDocument; } }
        public long AuxBytes { get { return AuxBytesImage + AuxBytesDocument; } }

        public long CountOf(Phase0FormatBucket bucket) {
            return _counts[(int)bucket];
        }

        public long BytesOf(Phase0FormatBucket bucket) {
            return _bytes[(int)bucket];
        }

        /// <summary>
        /// Emits one entry per bucket in bucket order, separated by semicolons, and includes
        /// buckets with zero counts; each entry looks like name(count=3,bytes=900).
        /// </summary>
        public string FormatSummary() {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < Phase0FormatBuckets.Count; ++i) {
                if (i > 0) sb.Append(';');
                var bucket = (Phase0FormatBucket)i;
                sb.Append(Phase0FormatBuckets.KeyOf(bucket)).Append("(count=").Append(CountOf(bucket))
                    .Append(",bytes=").Append(BytesOf(bucket)).Append(')');
            }
            return sb.ToString();
        }
    }

    internal sealed class LibraryPhase0CensusCatalog : IPhase0CensusCatalog {

        readonly Library _library;

        public LibraryPhase0CensusCatalog(Library library) {
            _library = library;
        }

        /// <summary>
        /// Tracks are walked first, then sidecar files. Each track counts as visited before the
        /// local check, and only local tracks are cast to FolderItem to read their file size.
        /// </summary>
        public void Walk(Phase0CensusAccumulator acc) {
            foreach (LibraryTrack track in _library.Tracks) {
                acc.TrackVisited();
                if (!track.IsLocal) continue;
                acc.AddLocalTrack(track.FileFormat, ((FolderItem)track).FileSize);
            }
            foreach (LibraryAuxFile aux in _library.AuxFiles)
                acc.AddAuxFile(aux.Type, aux.FileSize);
        }
    }

    internal sealed class MediaThreadPhase0CensusThread : IPhase0CensusThread {

        readonly State _state;

        public MediaThreadPhase0CensusThread(State state) {
            _state = state;
        }

        public void Run(Action work) {
            // Posts the work instead of running it, so Run returns before the work executes on the
            // media thread.
            _state.MediaThread.Post(work);
        }
    }

    internal sealed class ThreadPoolPhase0CensusBackground : IPhase0CensusBackground {

        public void Run(Action work) {
            // The returned task is not observed, so the work must handle its own exceptions, as
            // _SubmitThenMark does.
            Task.Run(work);
        }
    }

    internal readonly struct Phase0CensusIdentity {

        public string MachineId { get; }
        public string Token { get; }

        public Phase0CensusIdentity(string machine_id, string token) {
            MachineId = machine_id;
            Token = token;
        }

        /// <summary>
        /// True only when both the machine id and the token are non-empty.
        /// </summary>
        public bool IsComplete {
            get { return !string.IsNullOrEmpty(MachineId) && !string.IsNullOrEmpty(Token); }
        }
    }

    internal sealed class BrokerPhase0CensusIdentitySource : IPhase0CensusIdentitySource {

        readonly State _state;

        public BrokerPhase0CensusIdentitySource(State state) {
            _state = state;
        }

        public Phase0CensusIdentity Capture() {
            // The token is null when the current account is not an Account, which leaves the
            // identity incomplete.
            return new Phase0CensusIdentity(_state.Accounts.MachineId, (_state.Accounts.Account as Account)?.Token);
        }
    }

    /// <summary>
    /// Pairs the sizes with a flag so that not measured stays distinct from a measured zero; the
    /// private constructor forces callers through the two factories.
    /// </summary>
    internal readonly struct Phase0StorageBackupSize {

        public bool IsMeasured { get; }
        public long TotalBytes { get; }
        public long IgnoredBytes { get; }

        Phase0StorageBackupSize(bool measured, long total_bytes, long ignored_bytes) {
            IsMeasured = measured;
            TotalBytes = total_bytes;
            IgnoredBytes = ignored_bytes;
        }

        public static Phase0StorageBackupSize NotMeasured() {
            return new Phase0StorageBackupSize(false, 0, 0);
        }

        public static Phase0StorageBackupSize Measured(long total_bytes, long ignored_bytes) {
            return new Phase0StorageBackupSize(true, total_bytes, ignored_bytes);
        }
    }

    internal sealed class UnmeasuredStorageBackupSizeSource : IPhase0StorageBackupSizeSource {

        public Phase0StorageBackupSize Read() {
            return Phase0StorageBackupSize.NotMeasured();
        }
    }

    internal sealed class BitGatedPhase0StorageBackupSizeSource : IPhase0StorageBackupSizeSource {

        readonly Func<bool> _enabled;
        readonly Func<IPhase0StorageBackupSizeSource> _walk;

        public BitGatedPhase0StorageBackupSizeSource(Func<bool> enabled, Func<IPhase0StorageBackupSizeSource> walk) {
            _enabled = enabled;
            _walk = walk;
        }

        public Phase0StorageBackupSize Read() {
            // The enable callback is checked on every Read, and the walk factory is called only
            // when it returns true, so no walking source is built while the flag is off.
            if (!_enabled())
                return Phase0StorageBackupSize.NotMeasured();
            return _walk().Read();
        }
    }

    internal sealed class Phase0CensusReport {

        public const int LayoutVersion = 2;

        public Phase0CensusIdentity Identity { get; }
        public int CensusEpoch { get; }
        public string Target { get; }
        public Phase0CensusTotals Totals { get; }
        public Phase0StorageBackupSize StorageBackupSize { get; }

        /// <summary>
        /// Defaults the target to stable.
        /// </summary>
        public Phase0CensusReport(Phase0CensusIdentity identity, int census_epoch, Phase0CensusTotals totals,
            Phase0StorageBackupSize storage_backup_size)
            : this(identity, census_epoch, totals, storage_backup_size, CensusTarget.Stable) { }

        public Phase0CensusReport(Phase0CensusIdentity identity, int census_epoch, Phase0CensusTotals totals,
            Phase0StorageBackupSize storage_backup_size, string target) {
            Identity = identity;
            CensusEpoch = census_epoch;
            // Any target other than the test token, null included, is stored as stable.
            Target = target == CensusTarget.Test ? CensusTarget.Test : CensusTarget.Stable;
            Totals = totals;
            StorageBackupSize = storage_backup_size;
        }
    }

    internal sealed class Phase0CensusBytesPass {

        readonly IPhase0CensusThread _thread;
        readonly IPhase0CensusCatalog _catalog;
        readonly IPhase0CensusIdentitySource _identity;
        readonly IPhase0StorageBackupSizeSource _storage;
        readonly IPhase0CensusSubmission _submission;
        readonly Phase0CensusCompletionRecorder _recorder;
        readonly IPhase0CensusBackground _background;
        readonly Func<DateTime> _now;
        readonly IPhase0CensusLogger _log;
        readonly IPhase0CensusProgress _progress;
        /// <summary>
        /// Completion callback for the next walk; _Walk takes it and clears it, so one
        /// SetCompletion call serves one walk.
        /// </summary>
        Action _oncomplete;

        // Production wiring: the UTC clock and the census logger.
        public Phase0CensusBytesPass(IPhase0CensusThread thread, IPhase0CensusCatalog catalog,
            IPhase0CensusIdentitySource identity, IPhase0StorageBackupSizeSource storage,
            IPhase0CensusSubmission submission, Phase0CensusCompletionRecorder recorder, IPhase0CensusBackground background) {
            _thread = thread;
            _catalog = catalog;
            _identity = identity;
            _storage = storage;
            _submission = submission;
            _recorder = recorder;
            _background = background;
            _now = () => DateTime.UtcNow;
            _log = new BasePhase0CensusLogger();
            _progress = new LoggingPhase0CensusProgress(_log);
        }

        public Phase0CensusBytesPass(IPhase0CensusThread thread, IPhase0CensusCatalog catalog,
            IPhase0CensusIdentitySource identity, IPhase0StorageBackupSizeSource storage,
            IPhase0CensusSubmission submission, Phase0CensusCompletionRecorder recorder, IPhase0CensusBackground background,
            Func<DateTime> now, IPhase0CensusLogger log, IPhase0CensusProgress progress = null) {
            _thread = thread;
            _catalog = catalog;
            _identity = identity;
            _storage = storage;
            _submission = submission;
            _recorder = recorder;
            _background = background;
            _now = now;
            _log = log;
            // A null progress sink falls back to logging through the supplied logger.
            _progress = progress ?? new LoggingPhase0CensusProgress(log);
        }

        // Every path out of the pass ends in exactly one completion call.
        public void Run(Phase0CensusGate gate, long library_track_count = -1) {
            Phase0CensusIdentity identity;
            // Identity, epoch, target and start time are read on the calling thread before
            // posting, so the pass uses these values even if the account or gate changes before
            // the walk runs.
            identity = _identity.Capture();
            int epoch = gate.Epoch;
            string target = gate.Target;
            DateTime started = _now();
            // Run only posts the walk; the completion is released later by _Walk or by the
            // background body, never by Run.
            _thread.Run(() => _Walk(epoch, target, identity, library_track_count, started));
        }

        /// <summary>
        /// Must be set before the posted walk runs, because _Walk reads the field as its first
        /// step; a callback set later waits for the next walk.
        /// </summary>
        internal void SetCompletion(Action on_complete) {
            _oncomplete = on_complete;
        }

        void _Walk(int epoch, string target, Phase0CensusIdentity identity, long library_track_count, DateTime started) {
            // Taking and clearing the field gives this walk sole ownership of the callback, so a
            // later walk cannot invoke it a second time.
            var on_complete = _oncomplete;
            _oncomplete = null;
            // Becomes true only once the background item is dispatched; from then on the
            // background body owns the completion call.
            bool physically = false;
            try {
                Phase0CensusTotals totals;
                try {
                    var acc = new Phase0CensusAccumulator(epoch, library_track_count, _progress);
                    // The report at zero marks the start of the walk in the progress log.
                    _progress.Report(epoch, 0, library_track_count);
                    _catalog.Walk(acc);
                    totals = acc.Totals();
                } catch (Exception e) {
                    // Returning here skips submission, so the marker stays unwritten for this
                    // epoch; the pass-end line gets null totals, so formats and sidecars log as
                    // unavailable with failed=1.
                    _log.Warning("[phase0census] catalog walk threw at epoch " + epoch
                        + ", marker left unwritten so the next run retries: " + e);
                    _LogPassEnd(epoch, started, null, Phase0StorageBackupSize.NotMeasured(), false, true);
                    return;
                }
                _log.Info("[phase0census] catalog complete epoch=" + epoch
                    + " local_tracks=" + totals.LocalTrackCount
                    + " local_audio_bytes=" + totals.LocalAudioBytes
                    + " sidecars=" + totals.AuxFileCount);
                // Storage measurement and submit-then-mark move off the media thread. The exact
                // catalog totals are copied by Phase0CensusAccumulator.Totals() into an immutable
                // Phase0CensusTotals; catalog state is not read again during submission.
                var storage = _storage;
                // The fields are copied to locals and passed in, so the static background body
                // never reads this instance.
                var submission = _submission;
                var recorder = _recorder;
                var log = _log;
                var now = _now;
                _background.Run(() => _SubmitThenMark(epoch, target, identity, totals, started,
                    storage, submission, recorder, log, now, on_complete));
                // Set only after dispatch returns normally; if _background.Run throws, the flag
                // stays false and the finally block still releases the completion.
                physically = true;
            } finally {
                // Without a dispatched background item nothing else would release the completion.
                if (!physically)
                    on_complete?.Invoke();
            }
        }

        // The off-media-thread body: storage measurement, then submission and the marker.
        static void _SubmitThenMark(int epoch, string target, Phase0CensusIdentity identity,
            Phase0CensusTotals totals, DateTime started, IPhase0StorageBackupSizeSource storage,
            IPhase0CensusSubmission submission, Phase0CensusCompletionRecorder recorder,
            IPhase0CensusLogger log, Func<DateTime> now, Action on_complete) {
            // Starts as not measured, so a throw from storage.Read logs not-measured, while a
            // throw after Read logs the measured size.
            var storage_backup_size = Phase0StorageBackupSize.NotMeasured();
            try {
                storage_backup_size = storage.Read();
                var report = new Phase0CensusReport(identity, epoch, totals, storage_backup_size, target);
                // The result drives both flags: false logs submitted=0 and failed=1.
                bool submitted = recorder.SubmitThenMark(epoch, () => submission.Submit(report));
                _LogPassEnd(log, now() - started, epoch, totals, storage_backup_size, submitted, !submitted);
            } catch (Exception e) {
                // A storage-walk or submission throw leaves the marker unwritten, so the next run
                // retries the same epoch.
                log.Warning("[phase0census] submission threw at epoch " + epoch
                    + ", marker left unwritten so the next run retries: " + e);
                _LogPassEnd(log, now() - started, epoch, totals, storage_backup_size, false, true);
            } finally {
                // Runs after success and after a handled throw alike, so a dispatched pass
                // releases its completion exactly once.
                on_complete?.Invoke();
            }
        }

        // The failure arms leave every figure absent and failed=1 (never a zero that reads as a measurement).
        void _LogPassEnd(int epoch, DateTime started, Phase0CensusTotals totals,
            Phase0StorageBackupSize storage, bool submitted, bool failed) {
            // Measures the duration with the instance clock and forwards it to the static
            // overload.
            _LogPassEnd(_log, _now() - started, epoch, totals, storage, submitted, failed);
        }

        // Static twin for the background path, which runs off this instance.
        static void _LogPassEnd(IPhase0CensusLogger log, TimeSpan duration, int epoch, Phase0CensusTotals totals,
            Phase0StorageBackupSize storage, bool submitted, bool failed) {
            // A negative duration, from a clock that moved backwards, is clamped to zero; F0 with
            // the invariant culture rounds to whole milliseconds, so 1234.6 becomes "1235".
            string duration_ms = Math.Max(0.0, duration.TotalMilliseconds).ToString("F0", CultureInfo.InvariantCulture);
            // Null totals, as after a failed walk, log formats and sidecars as "unavailable"
            // instead of zeros.
            string formats = totals == null ? "unavailable" : totals.FormatSummary();
            string sidecars = totals == null
                ? "unavailable"
                : "count=" + totals.AuxFileCount + ",bytes=" + totals.AuxBytes
                + ",image_count=" + totals.AuxFileCountImage + ",image_bytes=" + totals.AuxBytesImage
                + ",document_count=" + totals.AuxFileCountDocument + ",document_bytes=" + totals.AuxBytesDocument;
            // Unmeasured storage logs as "not-measured" instead of zero byte counts.
            string storage_text = storage.IsMeasured
                ? "measured,total_bytes=" + storage.TotalBytes + ",ignored_bytes=" + storage.IgnoredBytes
                : "not-measured";
            log.Info("[phase0census] pass end epoch=" + epoch
                + " duration_ms=" + duration_ms
                + " submitted=" + (submitted ? 1 : 0) + " failed=" + (failed ? 1 : 0)
                + " formats=" + formats + " sidecars=" + sidecars + " storage=" + storage_text);
        }
    }

    /// <summary>The census target token, stable or test.</summary>
    internal static class CensusTarget {

        public const string BitName = "zalsabex.broker.music.census_target.prod";
        public const string Stable = "stable";
        public const string Test = "test";

        public static string Read(Func<string> value, Action<string> warning = null) {
            return Resolve(value(), warning);
        }

        /// <summary>
        /// Null, which is what ConfiguredTarget passes when the flag has no string, yields stable
        /// with no warning. The two known tokens pass through unchanged. Any other value, for
        /// example "beta", yields stable and a warning when a warning callback is given.
        /// </summary>
        public static string Resolve(string value, Action<string> warning = null) {
            if (value == null)
                return Stable;
            if (value == Stable || value == Test)
                return value;
            if (warning != null)
                warning("[census] unrecognized census target value '" + value + "', using stable");
            return Stable;
        }
    }

    internal static class Phase0CensusBits {

        public const string BytesEnabledBit = "zalsabex.broker.music.phase0_audio_signature_census_bytes_enabled.prod";
        public const string StorageBackupSizeEnabledBit = "zalsabex.broker.music.phase0_storage_backup_size_census_enabled.prod";
        public const string EpochBit = "zalsabex.broker.music.phase0_census_epoch.prod";
        /// <summary>Named token: stable or test.</summary>
        public const string TargetBit = CensusTarget.BitName;
        /// <summary>
        /// Epoch used when the epoch flag supplies no integer.
        /// </summary>
        public const int DefaultEpoch = 10;

        public static bool BytesCensusEnabled() {
            // Both census switches pass true as the default value when reading their flags.
            return Bits.Get(BytesEnabledBit).GetBool(true);
        }

        public static bool StorageBackupSizeCensusEnabled() {
            return Bits.Get(StorageBackupSizeEnabledBit).GetBool(true);
        }

        public static int ConfiguredEpoch() {
            return Bits.Get(EpochBit).GetInt(DefaultEpoch);
        }

        public static string ConfiguredTarget(IPhase0CensusLogger log) {
            // A null logger passes no warning callback, so unrecognized values fall back to stable
            // with no log line.
            return CensusTarget.Read(() => Bits.Get(TargetBit).GetString(null),
                log == null ? null : (Action<string>)log.Warning);
        }
    }
}
