/*
 * Stores a Phase2CensusMarker as one-line JSON holding latest_epoch and a history list of epoch,
 * completed_at and status objects, and parses it back. Read returns one of three outcomes. It
 * gives Absent when the key is missing or empty, and Unreadable when the text is not a JSON object
 * or lacks a usable latest_epoch or history list. Otherwise it gives Present. Write stores the
 * text and then reads it back; a mismatch is logged as a warning rather than thrown. Every access
 * opens a fresh registry handle, under the custom root when one was given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Base;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Keeps the completion proof in the registry as one JSON scalar under <see cref="RegistryKey"/>.
    /// </summary>
    internal sealed class RegistryPhase2CensusMarkerStore : IPhase2CensusMarkerStore
    {
        /// <summary>
        /// Public because LibraryPhase2Census deletes the marker with these names during a reset.
        /// </summary>
        public const string RegistryProduct = "Core";
        public const string RegistryKey = "phase2_census_completed";

        private const string LatestEpochField = "latest_epoch";
        private const string HistoryField = "history";
        private const string EpochField = "epoch";
        private const string CompletedAtField = "completed_at";
        private const string StatusField = "status";
        private const string CompletedValue = "completed";
        private const string MismatchValue = "mismatch";

        /// <summary>
        /// When non-null, every handle is opened under this root instead of the default location.
        /// </summary>
        private readonly string _root;
        private readonly IPhase2CensusLogger _log;

        public RegistryPhase2CensusMarkerStore()
            : this(null, new BasePhase2CensusLogger())
        {
        }

        public RegistryPhase2CensusMarkerStore(string root)
            : this(root, new BasePhase2CensusLogger())
        {
        }

        public RegistryPhase2CensusMarkerStore(string root, IPhase2CensusLogger log)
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

        public Phase2CensusMarkerState Read(out Phase2CensusMarker marker)
        {
            // The marker stays null for every outcome except Present.
            marker = null;
            EldelinRegistry registry = _Registry();
            if (!registry.Exists)
                return Phase2CensusMarkerState.Absent;
            string raw = registry.String;
            if (string.IsNullOrEmpty(raw))
                return Phase2CensusMarkerState.Absent;
            JDictionary doc = JSON.JsonDecode(raw) as JDictionary;
            if (doc == null)
            {
                _log.Warning("[phase2census] marker did not parse as JSON, treating as still due: " + RegistryKey);
                return Phase2CensusMarkerState.Unreadable;
            }
            int latest;
            // TryReadInt accepts anything Convert.ToInt32 can convert, so a numeric string such as
            // "7" also passes.
            if (!Phase2CensusJson.TryReadInt(doc, LatestEpochField, out latest))
            {
                _log.Warning("[phase2census] marker has no usable latest_epoch, treating as still due");
                return Phase2CensusMarkerState.Unreadable;
            }
            object history_value;
            // A missing or non-list history makes the whole marker Unreadable, even when
            // latest_epoch is valid.
            if (!doc.TryGetValue(HistoryField, out history_value) || !(history_value is JList))
            {
                _log.Warning("[phase2census] marker has no usable history, treating as still due");
                return Phase2CensusMarkerState.Unreadable;
            }
            List<Phase2CensusCompletion> history = new List<Phase2CensusCompletion>();
            // Entries that are not objects or lack a numeric epoch are dropped silently and the
            // rest are kept; a bad completed_at reads as the default DateTime.
            foreach (object item in (JList)history_value)
            {
                JDictionary entry = item as JDictionary;
                if (entry == null)
                    continue;
                int epoch;
                if (!Phase2CensusJson.TryReadInt(entry, EpochField, out epoch))
                    continue;
                Phase2CensusCompletion done = new Phase2CensusCompletion
                {
                    Epoch = epoch,
                    CompletedAtUtc = Phase2CensusJson.ReadTime(entry, CompletedAtField),
                    Status = _ReadStatus(entry)
                };
                history.Add(done);
            }
            // latest_epoch is kept as stored; it is not checked against the history entries.
            marker = new Phase2CensusMarker(latest, history);
            return Phase2CensusMarkerState.Present;
        }

        public void Write(Phase2CensusMarker marker)
        {
            JList history = new JList();
            foreach (Phase2CensusCompletion done in marker.History)
                history.Add(_Encode(done));
            JDictionary doc = new JDictionary();
            doc[LatestEpochField] = marker.LatestEpoch;
            doc[HistoryField] = history;
            // The whole marker is rewritten as one value on each write.
            string value = doc.ToOneLine();
            _Registry().String = value;
            // Confirmation is an exact string comparison with a fresh read; on mismatch the method
            // logs and returns without throwing.
            if (!_ReadsBackAs(value))
            {
                _log.Warning("[phase2census] marker write FAILED at epoch " + marker.LatestEpoch + ", core will re-run this epoch on next start");
                return;
            }
            _log.Info("[phase2census] success: marker written at epoch " + marker.LatestEpoch);
        }

        private bool _ReadsBackAs(string text)
        {
            try
            {
                // An exception while reading back counts as a failed write.
                return _Registry().String == text;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private JDictionary _Encode(Phase2CensusCompletion done)
        {
            JDictionary entry = new JDictionary();
            entry[EpochField] = done.Epoch;
            entry[CompletedAtField] = done.CompletedAtUtc.ToString("o", CultureInfo.InvariantCulture);
            // Any status other than Mismatch is written as "completed".
            entry[StatusField] = done.Status == Phase2CensusMarkerStatus.Mismatch ? MismatchValue : CompletedValue;
            return entry;
        }

        private static Phase2CensusMarkerStatus _ReadStatus(JDictionary e)
        {
            object value;
            // A missing or non-string status reads as Completed.
            if (!e.TryGetValue(StatusField, out value) || !(value is string))
                return Phase2CensusMarkerStatus.Completed;
            // Only the exact ordinal "mismatch" yields Mismatch; for example "Mismatch" reads as
            // Completed.
            if (!string.Equals((string)value, MismatchValue, StringComparison.Ordinal))
                return Phase2CensusMarkerStatus.Completed;
            return Phase2CensusMarkerStatus.Mismatch;
        }
    }
}
