/*
 * Persists Phase2Checkpoint as one-line JSON under one key and a per-epoch fresh-snapshot attempt
 * count under a second key. Each write is read back to confirm it. TryRead is strict: a missing or
 * empty value returns false quietly, and a malformed document or a bad required field returns
 * false through _Corrupt. _Corrupt warns once until a confirmed write or Clear resets its flag.
 * The attempt count is lenient: anything unreadable, negative or stored for another epoch reads as
 * 0. Phase2CensusJson supplies the numeric and time parsing that both registry stores use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Base;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The paused position of the census in the registry, as one JSON scalar. Skip counters ride along: they are
    /// explanatory and epoch scoped. The fresh snapshot retry allowance lives next to it as its own scalar keyed by epoch,
    /// so it can be cleared independently.
    /// </summary>
    internal sealed class RegistryPhase2CheckpointStore : IPhase2CheckpointStore
    {
        public const string RegistryProduct = "Core";
        public const string RegistryKey = "phase2_census_checkpoint";
        /// <summary>
        /// A separate key lets Clear and ClearFreshAttempts remove the checkpoint and the count
        /// independently; a reset calls both.
        /// </summary>
        public const string FreshAttemptsKey = "phase2_census_fresh_attempts";

        private const string AttemptsField = "attempts";

        private const string SnapshotIdField = "snapshot_id";
        private const string CensusEpochField = "census_epoch";
        private const string NextBatchIndexField = "next_batch_index";
        private const string CursorTrackIdField = "cursor_track_id";
        private const string TrackCountField = "snapshot_track_count";
        private const string FilesOpenedField = "files_opened";
        private const string FilesSkippedField = "files_skipped";
        private const string SkippedByReasonField = "skipped_by_reason";
        private const string StartedAtField = "started_at";

        private readonly string _root;
        private readonly IPhase2CensusLogger _log;
        /// <summary>
        /// Kept per instance, so a new store instance warns again on the same bad value.
        /// </summary>
        private bool _logged_corrupt;

        public RegistryPhase2CheckpointStore()
            : this(null, new BasePhase2CensusLogger())
        {
        }

        public RegistryPhase2CheckpointStore(string root)
            : this(root, new BasePhase2CensusLogger())
        {
        }

        public RegistryPhase2CheckpointStore(string root, IPhase2CensusLogger log)
        {
            _root = root;
            _log = log;
        }

        private EldelinRegistry _Registry()
        {
            if (_root != null)
                return new EldelinRegistry(_root, RegistryProduct, RegistryKey);
            return new EldelinRegistry(RegistryProduct, RegistryKey);
        }

        /// <summary>
        /// Uses the same root rule as _Registry, for the attempt-count key.
        /// </summary>
        private EldelinRegistry _FreshRegistry()
        {
            if (_root != null)
                return new EldelinRegistry(_root, RegistryProduct, FreshAttemptsKey);
            return new EldelinRegistry(RegistryProduct, FreshAttemptsKey);
        }

        public bool TryRead(out Phase2Checkpoint cp)
        {
            // cp stays default on every false return, so callers must test the result before using
            // it.
            cp = default(Phase2Checkpoint);
            EldelinRegistry registry = _Registry();
            if (!registry.Exists)
                return false;
            string raw = registry.String;
            if (string.IsNullOrEmpty(raw))
                return false;
            JDictionary doc = JSON.JsonDecode(raw) as JDictionary;
            if (doc == null)
                return _Corrupt(raw);
            object id_value;
            // snapshot_id must be a non-empty string; a number or an empty string in that field
            // counts as corrupt.
            if (!doc.TryGetValue(SnapshotIdField, out id_value) || !(id_value is string))
                return _Corrupt(raw);
            string id = (string)id_value;
            if (string.IsNullOrEmpty(id))
                return _Corrupt(raw);
            int epoch;
            if (!Phase2CensusJson.TryReadInt(doc, CensusEpochField, out epoch))
                return _Corrupt(raw);
            int next_batch;
            if (!Phase2CensusJson.TryReadInt(doc, NextBatchIndexField, out next_batch))
                return _Corrupt(raw);
            long cursor;
            // The cursor and file counters are read as long, the epoch, batch index and track
            // count as int; an int field beyond int range fails as corrupt.
            if (!Phase2CensusJson.TryReadLong(doc, CursorTrackIdField, out cursor))
                return _Corrupt(raw);
            int track_count;
            if (!Phase2CensusJson.TryReadInt(doc, TrackCountField, out track_count))
                return _Corrupt(raw);
            long files_opened;
            if (!Phase2CensusJson.TryReadLong(doc, FilesOpenedField, out files_opened))
                return _Corrupt(raw);
            long files_skipped;
            if (!Phase2CensusJson.TryReadLong(doc, FilesSkippedField, out files_skipped))
                return _Corrupt(raw);
            // skipped_by_reason and started_at are optional: a bad map gives an empty dictionary
            // and a bad time gives the default DateTime, and neither makes the checkpoint corrupt.
            cp = new Phase2Checkpoint(
                id,
                epoch,
                next_batch,
                cursor,
                track_count,
                files_opened,
                files_skipped,
                _ReadReasons(doc),
                Phase2CensusJson.ReadTime(doc, StartedAtField));
            return true;
        }

        public void Write(Phase2Checkpoint cp)
        {
            JDictionary reasons = new JDictionary();
            // Counters are copied into a JSON object keyed by reason, so the same names come back
            // through _ReadReasons.
            foreach (KeyValuePair<string, long> entry in cp.SkippedByReason)
                reasons[entry.Key] = entry.Value;
            JDictionary doc = new JDictionary();
            doc[SnapshotIdField] = cp.SnapshotId;
            doc[CensusEpochField] = cp.CensusEpoch;
            doc[NextBatchIndexField] = cp.NextBatchIndex;
            doc[CursorTrackIdField] = cp.CursorTrackId;
            doc[TrackCountField] = cp.SnapshotTrackCount;
            doc[FilesOpenedField] = cp.FilesOpened;
            doc[FilesSkippedField] = cp.FilesSkipped;
            doc[SkippedByReasonField] = reasons;
            // The round-trip "o" format keeps the UTC kind, which ReadTime restores with
            // RoundtripKind.
            doc[StartedAtField] = cp.StartedAtUtc.ToString("o", CultureInfo.InvariantCulture);
            string value = doc.ToOneLine();
            _Registry().String = value;
            // On a failed read-back the corrupt flag is left as it is, so an earlier warning is
            // not repeated or reset.
            if (!_ReadsBackAs(value))
            {
                _log.Warning("[phase2census] checkpoint write FAILED at batch index " + cp.NextBatchIndex + ", a restart will start this epoch over");
                return;
            }
            // Only a confirmed write re-arms the one-time corrupt warning.
            _logged_corrupt = false;
        }

        public void Clear()
        {
            // Removes only the checkpoint; the fresh-attempt count is left in place.
            _Registry().Delete();
            _logged_corrupt = false;
        }

        public int ReadFreshAttempts(int epoch)
        {
            EldelinRegistry registry = _FreshRegistry();
            if (!registry.Exists)
                return 0;
            string raw = registry.String;
            if (string.IsNullOrEmpty(raw))
                return 0;
            JDictionary doc = JSON.JsonDecode(raw) as JDictionary;
            if (doc == null)
                return 0;
            int stored_epoch;
            // Example: a stored value of census_epoch 9 and attempts 2, read for epoch 10, gives
            // 0, so a new epoch starts counting from zero without deleting the old value.
            if (!Phase2CensusJson.TryReadInt(doc, CensusEpochField, out stored_epoch) || stored_epoch != epoch)
                return 0;
            int attempts;
            // A negative or non-numeric count also reads as 0.
            if (!Phase2CensusJson.TryReadInt(doc, AttemptsField, out attempts) || attempts < 0)
                return 0;
            return attempts;
        }

        /// <summary>
        /// Overwrites the whole value with the total the caller passes; no increment happens here.
        /// </summary>
        public void WriteFreshAttempts(int epoch, int attempts)
        {
            JDictionary doc = new JDictionary();
            doc[CensusEpochField] = epoch;
            doc[AttemptsField] = attempts;
            string value = doc.ToOneLine();
            _FreshRegistry().String = value;
            // A failed read-back only warns; the caller is not told.
            if (!_ReadsBackAs(new Func<EldelinRegistry>(_FreshRegistry), value))
                _log.Warning("[phase2census] fresh-attempt counter write FAILED at epoch " + epoch + ", a restart may allow more than " + attempts + " fresh snapshots");
        }

        public void ClearFreshAttempts()
        {
            _FreshRegistry().Delete();
        }

        private bool _ReadsBackAs(string text)
        {
            return _ReadsBackAs(new Func<EldelinRegistry>(_Registry), text);
        }

        /// <summary>
        /// Shared by both keys; an exception while reading back counts as a mismatch.
        /// </summary>
        private static bool _ReadsBackAs(Func<EldelinRegistry> registry, string text)
        {
            try
            {
                return registry.Invoke().String == text;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs only the length of the raw text, and always returns false so callers can write
        /// return _Corrupt(raw).
        /// </summary>
        private bool _Corrupt(string raw)
        {
            if (!_logged_corrupt)
            {
                _logged_corrupt = true;
                _log.Warning("[phase2census] checkpoint did not parse, starting this epoch fresh: " + raw.Length + " bytes");
            }
            return false;
        }

        private static IReadOnlyDictionary<string, long> _ReadReasons(JDictionary doc)
        {
            Dictionary<string, long> reasons = new Dictionary<string, long>();
            object value;
            JDictionary map;
            // A missing map, or a value that is not a JSON object, gives an empty dictionary.
            if (!doc.TryGetValue(SkippedByReasonField, out value) || !((map = value as JDictionary) != null))
                return reasons;
            foreach (KeyValuePair<object, object> entry in map)
            {
                string reason = entry.Key as string;
                long count;
                // Entries are dropped one by one: a non-string key or a non-numeric count is
                // skipped. For example, {"io": 3, "x": "a"} gives only io = 3.
                if (reason != null && Phase2CensusJson.TryReadLong(map, reason, out count))
                    reasons[reason] = count;
            }
            return reasons;
        }
    }

    /// <summary>
    /// JSON scalar helpers shared by the marker and checkpoint stores. A field that is missing or not a number reads as
    /// absent, and the stores then refuse the whole document rather than guess.
    /// </summary>
    internal static class Phase2CensusJson
    {
        /// <summary>
        /// A missing or null field returns false with value 0; a failed conversion, such as a
        /// non-numeric string or a number beyond int range, is caught and also returns false.
        /// </summary>
        public static bool TryReadInt(JDictionary d, string field, out int value)
        {
            value = 0;
            object raw;
            if (!d.TryGetValue(field, out raw) || raw == null)
                return false;
            try
            {
                // Convert rounds a fractional number to the nearest even integer, for example 2.5
                // gives 2, so a fractional field still reads as present.
                value = Convert.ToInt32(raw, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same rules as TryReadInt, over the long range.
        /// </summary>
        public static bool TryReadLong(JDictionary d, string field, out long value)
        {
            value = 0L;
            object raw;
            if (!d.TryGetValue(field, out raw) || raw == null)
                return false;
            try
            {
                value = Convert.ToInt64(raw, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing, non-string or unparsable field gives default(DateTime) rather than failing
        /// the document.
        /// </summary>
        public static DateTime ReadTime(JDictionary d, string field)
        {
            object raw;
            if (!d.TryGetValue(field, out raw) || !(raw is string))
                return default(DateTime);
            try
            {
                return DateTime.Parse((string)raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            catch (Exception)
            {
                return default(DateTime);
            }
        }
    }
}
