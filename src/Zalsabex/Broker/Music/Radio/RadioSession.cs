/*
 * Builds a radio playlist session that picks tracks by similarity to a seed specification and
 * remembers feedback between runs. After construction, Init loads recent play history and calls
 * _Compute, which walks every seed item through a Builder into an Accumulator and keeps the result
 * as the similarity vector _sim_vec. _GetNextItems then scores candidate library tracks against
 * that vector, merges them into a persistent descending list, and picks among them with a weighted
 * random draw, skipping repeats and disliked artists. Thumbs, picks and flushes update the
 * already-swum, thumbs-up and thumbs-down sets, and _SaveState publishes them through the Persist
 * event so the constructor can restore them later. The public ISwimSession calls hand their work
 * to Post and deliver results back through the client context they are given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;
using Messaging;

namespace Zalsabex.Broker.Music.Radio {
    #region RadioSession

    /// <summary>
    /// Shallow-copyable shared object: Copy uses MemberwiseClone, so copies share every collection
    /// field, including the sets, queues and picked lists that picking mutates.
    /// </summary>
    internal class RadioSession : SharedObject<RadioSession, MediaThread>, ISwimSession, IDisposable {

        #region private data

        /// <summary>
        /// Static counter shared by every session; each new instance increments it once to get its
        /// own log tag.
        /// </summary>
        static long __sessionid = 0;

        /// <summary>
        /// The tag array carries the per-instance session number, so log lines from concurrent
        /// sessions can be told apart.
        /// </summary>
        Logger Log = new Logger(null, "radiodebug", Bits.Gate("zalsabex.broker.radiodebug"), new string[] { "radio", (++__sessionid).ToString() });
        /// <summary>
        /// Each trace, warning, error and info writer also appends to _logsb, the in-memory text
        /// that GetLog returns.
        /// </summary>
        void WriteTrace(string s) { Log.WriteTrace(s); _logsb.AppendLine(s); }
        void WriteTrace(string s, params object[] args) { Log.WriteTrace(s, args); _logsb.AppendFormatLine(s, args); }
        void WriteDebug(string s) { }
        void WriteDebug(string s, params object[] args) { }
        void WriteWarning(string s) { Log.WriteWarning(s); _logsb.AppendLine(s); }
        void WriteWarning(string s, params object[] args) { Log.WriteWarning(s, args); _logsb.AppendFormatLine(s, args); }
        void WriteError(string s) { Log.WriteError(s); _logsb.AppendLine(s); }
        void WriteError(string s, params object[] args) { Log.WriteError(s, args); _logsb.AppendFormatLine(s, args); }
        void WriteInfo(string s) { Log.WriteInfo(s); _logsb.AppendLine(s); }
        void WriteInfo(string s, params object[] args) { Log.WriteInfo(s, args); _logsb.AppendFormatLine(s, args); }

        Library _library;
        Sooid _profileid;
        SwimMediaSpec _spec;
        Sooid _zoneid;
        SwimDescription _description;

        /// <summary>
        /// Track ids the listener liked or disliked; both are persisted by _SaveState and restored
        /// in the constructor.
        /// </summary>
        HashSet<long> _thumbsup;
        HashSet<long> _thumbsdown;

        /// <summary>
        /// Tracks already offered or played in this session; CanPick rejects them, and flushed ids
        /// are removed again in _GetNextItems.
        /// </summary>
        HashSet<long> _alreadyswam;
        /// <summary>
        /// Tracks treated as repetitive: the last 500 history plays, plus seed album tracks and,
        /// for large seed sets, seed tracks.
        /// </summary>
        HashSet<long> _recentplays = new HashSet<long>();

        /// <summary>
        /// Track ids to hand out before any similarity pick; filled at most once per persisted
        /// session because _did_preplay is saved.
        /// </summary>
        Queue<long> _preplay = new Queue<long>();
        bool _did_preplay;

        /// <summary>
        /// Tracks still waiting to be scored; built lazily from the whole library and drained in
        /// time-limited batches across calls.
        /// </summary>
        CandidatePool<LibraryTrack> _pool;
        /// <summary>
        /// Budget for relationship lookups in the Walk methods; each lookup site decrements it
        /// before checking, so 50 allows 49 lookups and 0 allows none.
        /// </summary>
        int _related_quota_remaining;
        /// <summary>
        /// Running sum of adjusted scores of every track scored so far; it scales the random cutoff
        /// of the weighted pick.
        /// </summary>
        double _sim_total_weight;
        /// <summary>
        /// Seed similarity vector; only _Compute assigns it, so Init must finish before
        /// _GetNextItems runs.
        /// </summary>
        SparseVector _sim_vec;
        BuilderEnv _env;
        RadioGenreRules _genrerules;
        bool _debug;
        string _swim_type;
        string _swim_status;

        HashSet<LibraryPerformer> _thumbsdown_artists = new HashSet<LibraryPerformer>();
        /// <summary>
        /// Every scored track with its adjusted score, kept sorted from highest to lowest across
        /// calls so that later batches merge into it.
        /// </summary>
        List<Tuple<LibraryTrack, double>> _sim_sorted_picks = new List<Tuple<LibraryTrack, double>>();
        /// <summary>
        /// Raw similarity per track id before Adjust; cleared whenever _Compute rebuilds the
        /// vector.
        /// </summary>
        Dictionary<long, double> _sim_score_memo = new Dictionary<long, double>();

        /// <summary>
        /// Accumulated log text; see the Write* helpers above.
        /// </summary>
        StringBuilder _logsb = new StringBuilder();

        /// <summary>
        /// Tracks handed out in order; _IsRepetitive looks back over its tail to avoid close
        /// repeats.
        /// </summary>
        List<LibraryTrack> _picked = new List<LibraryTrack>();

        #endregion
        #region tunings

        /// <summary>
        /// Credit weights applied by WalkCredits: main, contributor and performer credits get 0.5,
        /// composers 0.3, producers 0.1, anything else 0.2.
        /// </summary>
        double CreditsMainPerformerWeight = 0.5;
        double CreditsComposerWeight = 0.3;
        double CreditsOtherPerformerWeight = 0.2;
        double CreditsProductionWeight = 0.1;

        double TrackWorkWeight = 0.3;
        double TrackCreditsWeight = 1.0;

        double AlbumCreditsWeight = 1.0;
        double AlbumMainPerformerWeight = 0.8;

        double MainPerformerSelfWeight = 1.0;
        double PerformerSelfWeight = 1.0;
        double ComposerWorkWeight = 0.5;
        double WorkComposerWeight = 0.5;

        double PerformanceWorkWeight = 1.0;
        double PerformanceTrackWeight = 1.0;

        /// <summary>
        /// Maximum number of contributing terms PrintTrack lists per track.
        /// </summary>
        int ShowViaCount = 40;
        /// <summary>
        /// Starting value for _related_quota_remaining when _Compute walks the seeds.
        /// </summary>
        int RelatedFetchQuota = 50;
        int LongDerepeatInterval;
        int ShortDerepeatInterval;

        /// <summary>
        /// The value of this bit, defaulting to 0.5, scales how far down the sorted list the
        /// weighted pick may start.
        /// </summary>
        Bit _bit_filter_randomness = Bits.Get("zalsabex.broker.radio_v2.randomness");

        /// <summary>
        /// Sets the derepeat windows from a clamped quadratic in the library statistic. For n = 0,
        /// p = 6.70 is raised to 8, giving 8 and 4; for n = 100000, p = 6.7037 + 16.6570 - 2.9666 =
        /// 20.39, giving 20 and 10.
        /// </summary>
        void ComputeDerepeatIntervals() {
            int n = _library.Index.Stats[1];
            double a = 6.70373479;
            double b = 1.665695457e-4;
            double c = -2.966562393e-10;
            double p = a + (b * (double)n) + (c * Math.Pow((double)n, 2));
            // Clamping keeps the long window between 8 and 30 and the short window between 4 and
            // 15.
            if (p < 8) p = 8;
            if (p > 30) p = 30;
            LongDerepeatInterval = (int)p;
            ShortDerepeatInterval = (int)(p / 2.0);
        }

        #endregion
        #region events

        /// <summary>
        /// Static event keys; the add and remove accessors register handlers through the base class
        /// for this instance.
        /// </summary>
        static Event<Action<ISwimSession>> ChangedEvent = new Event<Action<ISwimSession>>();
        public event Action<ISwimSession> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Raised by _SaveState with a SwimState message holding the sets needed to rebuild this
        /// session.
        /// </summary>
        static Event<Action<ISwimSession, IMessage>> PersistEvent = new Event<Action<ISwimSession, IMessage>>();
        public event Action<ISwimSession, IMessage> Persist
        {
            add { AddHandler(PersistEvent, value); }
            remove { RemoveHandler(PersistEvent, value); }
        }

        #endregion
        #region construction

        /// <summary>
        /// Restores saved state, queues an optional preplay track, and prepares the builder
        /// environment; the similarity vector is only built later in Init.
        /// </summary>
        public RadioSession(Sooid zoneid, Library library, Sooid profileid, IMessage state, SwimMediaSpec spec, string swim_type, string swim_status, RadioGenreRules genrerules) {
            WriteDebug("create session\n{0}", spec.ToString(library));
            _swim_type = swim_type;
            _swim_status = swim_status;
            _genrerules = genrerules;
            _debug = Log.IsDebugEnabled;
            _profileid = profileid;
            _library = library;
            _spec = spec;
            _zoneid = zoneid;
            _description = RadioUtils.MakeDescription(library, spec);
            _env = new BuilderEnv(Log, _library, genrerules);
            ComputeDerepeatIntervals();

            // Any state that is not a SwimState, including null, starts the session with empty
            // sets.
            var swim_state = state as TransportDb.SwimState;
            if (swim_state != null) {
                _alreadyswam = swim_state.AlreadySwamTrackIds.ToSet();
                _thumbsup = swim_state.ThumbsUpTrackIds.ToSet();
                _thumbsdown = swim_state.ThumbsDownTrackIds.ToSet();
                _did_preplay = swim_state.DidPreplay ?? false;
            } else {
                _alreadyswam = new HashSet<long>();
                _thumbsup = new HashSet<long>();
                _thumbsdown = new HashSet<long>();
                _did_preplay = false;
            }

            // The flag is set and saved before the preplay track is chosen, so a restored session
            // never queues a second preplay even if none was found.
            if (spec.PreplayTrackFromSeed && !_did_preplay) {
                _did_preplay = true;
                _SaveState();
                LibraryTrack preplay_track;
                // The preplay choice goes through CanPick, so it obeys the same filters as normal
                // picks.
                preplay_track = RadioUtils.GetPreplayTrack(spec, library, profileid, x => CanPick(x));
                if (preplay_track != null)
                    _preplay.Enqueue(preplay_track.TrackId);
            }

            // Max throws on an empty sequence when every genre list is empty; the catch keeps that
            // debug printout from failing construction.
            try {
                PrintGenreRules();
            } catch (Exception) { }
        }

        /// <summary>
        /// Must complete before GetNextItems. The history is read newest first and capped at 500
        /// plays, so only recent plays mark tracks as repetitive.
        /// </summary>
        public async Task Init() {
            var history = _library.GetHistory(_profileid.GuidData);
            await foreach (LibraryPlay play in history.GetPlaysInDescendingDateOrder().Take(500)) {
                if (play.Track is LibraryTrack) {
                    _recentplays.Add(play.Track.TrackId);
                }
            }

            // _Compute rebuilds the vector and resets the pool and memo; _ComputeThumbsDown then
            // turns the restored thumbs-down ids into the artist set used by _IsThumbsDown.
            _Compute();
            _ComputeThumbsDown();
        }

        #endregion

        #region logging

        /// <summary>
        /// Prints each rule list three names per row, each name padded to the longest name across
        /// all four lists.
        /// </summary>
        void PrintGenreRules() {
            void PrintGenres(IEnumerable<LibraryGenre> gs, int maxlen) {
                var sb = new StringBuilder();
                void Flush() {
                    WriteDebug("    " + sb?.ToString());
                    sb = new StringBuilder();
                }
                var i = 0;
                foreach (var g in gs) {
                    // A space goes before the second and third name of a row, not before the
                    // first.
                    if (i % 3 != 0) {
                        sb.Append(' ');
                    }
                    sb.Append(g.Name);
                    // Padding uses the overall maximum, so every column lines up across all four
                    // lists.
                    sb.Append(new string(' ', maxlen - g.Name.Length));
                    i++;
                    if (i % 3 == 0) {
                        Flush();
                    }
                }
                Flush();
            }

            var maxlen = _genrerules.DirectOnly
                .Concat(_genrerules.Broad)
                .Concat(_genrerules.Holiday)
                .Concat(_genrerules.Stratified)
                .Max(x => x.Name.Length);
            WriteDebug("using genre rules:");
            WriteDebug("  directonly:");
            PrintGenres(_genrerules.DirectOnly, maxlen);
            WriteDebug("  broad:");
            PrintGenres(_genrerules.Broad, maxlen);
            WriteDebug("  holiday:");
            PrintGenres(_genrerules.Holiday, maxlen);
            WriteDebug("  stratified:");
            PrintGenres(_genrerules.Stratified, maxlen);
        }

        #endregion
        #region internals

        /// <summary>
        /// Hard filter for candidates. perfmode is set only when expanding a whole performance,
        /// which lets non-first tracks of that performance through.
        /// </summary>
        bool CanPick(LibraryTrack track, bool perfmode = false) {
            if (_alreadyswam.Contains(track.TrackId))
                return false;
            if (_thumbsdown.Contains(track.TrackId))
                return false;
            // Outside perfmode only the first track of a multi-track performance can be a
            // candidate; TryMakeItem then adds the rest.
            if (!perfmode && track.Performance != null) {
                if (track.Performance.Tracks.First != track)
                    return false;
            }
            // Performances spanning more than 6 tracks are never played.
            if (track.Performance != null) {
                if (track.Performance.Tracks.Count > 6)
                    return false;
            }
            if( track is LibraryTrack && !RadioUtils.CanPlayTrack(track as LibraryTrack, _profileid, false, false))
                return false;
            if (track.IsAudioBook || track.IsPodcast || track.IsRadioBan)
                return false;
            // Allowed lengths run from 45 seconds up to 2700 seconds, which is 45 minutes; both
            // ends are inclusive.
            if (track.LengthSeconds > 2700)
                return false;
            if (track.LengthSeconds < 45) // no clips
                return false;
            // Titles are matched as whole words, so "Podcasts" in an album title does not match
            // but "The Podcast" does.
            if (_ContainsWord(track.Album.Title, "podcast")) // (includes podcasts)
                return false;
            if (_ContainsWord(track.Title, "podcast")) // (includes podcasts)
                return false;
            if (track.Album.Genres.Any(x => x.SortKey == "podcast"))
                return false;
            if (track.ContainsExplicitContent && _spec.FilterExplicit)
                return false;
            if (track.Album.ContainsExplicitContent && _spec.FilterExplicit)
                return false;
            // Short-track title words: a 200-second "Intro" is rejected, but a 300-second one
            // passes this block.
            if (track.LengthSeconds <= 240) {
                if (_ContainsWord(track.Title, "introduction"))
                    return false;
                if (_ContainsWord(track.Title, "skit"))
                    return false;
                if (_ContainsWord(track.Title, "intro"))
                    return false;
                if (_ContainsWord(track.Title, "interlude"))
                    return false;
            }
            if (_ContainsWord(track.Title, "interview"))
                return false;
            return true;
        }

        #endregion
        #region ISwimSession

        public string DebugId { get { return null; } }

        /// <summary>
        /// Case-insensitive whole-word test that only examines the first occurrence. "Introduction"
        /// does not contain "intro" as a word because the next char is a letter, and "Intros,
        /// intro" also gives false because only the first hit is checked.
        /// </summary>
        bool _ContainsWord(string s, string word) {
            int i = s.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            if (i == -1)
                return false;
            // A letter immediately before the match means it sits inside a longer word.
            if (i != 0 && Char.IsLetter(s[i - 1]))
                return false;
            // A letter immediately after the match also means a longer word; the end of the string
            // counts as a boundary.
            if (i + word.Length < s.Length && Char.IsLetter(s[i + word.Length]))
                return false;
            return true;
        }

        /// <summary>
        /// Turns a track into a playable item: a performance brings along all its playable tracks,
        /// other tracks go in alone. Every added track is marked already swum immediately. force
        /// skips CanPick, which the preplay path uses.
        /// </summary>
        bool TryMakeItem(LibraryTrack track, out SwimSessionItem item, bool force = false) {
            item = new SwimSessionItem();
            // For a performance the passed track is only the entry point; each of its tracks is
            // checked again in perfmode.
            if (track.Performance != null && track.Performance.Tracks.Count > 0) {
                foreach (var x in track.Performance.Tracks) {
                    if (force || CanPick(x, true)) {
                        item.Add(x);
                        _alreadyswam.Add(x.TrackId);
                    }
                }
            } else {
                item.Add(track);
                _alreadyswam.Add(track.TrackId);
            }
            // Happens when every track of the performance was filtered out; the caller then tries
            // the next candidate.
            if (item.Count == 0) {
                item = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Filled on first use after _Compute clears it, so the library-wide CanPick scan happens
        /// once per vector rebuild.
        /// </summary>
        void EnsureCandidatePool() {
            if (_pool == null) {
                _pool = new CandidatePool<LibraryTrack>(_library.AllTracksCount);
                foreach (var track in _library.Tracks) {
                    if (CanPick(track))
                        _pool.Add(track);
                }
            }
        }

        /// <summary>
        /// Returns up to nitems items through cb_result, possibly fewer. Preplay items come first;
        /// then a single scoring-and-picking round fills the rest and the loop ends.
        /// </summary>
        void _GetNextItems(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result) {
            // Zero quota means scoring candidates never follows album or performer relationships;
            // only _Compute walks them.
            _related_quota_remaining = 0;
            var sw = Stopwatch.StartNew();
            var items = new List<SwimSessionItem>();
            var score_acc = new Accumulator(_env);
            var score_b = new Builder(_env);

            // Flushed tracks were queued but not played, so they become eligible again and stop
            // counting toward derepeat.
            foreach (var id in flushed_trackids) {
                _alreadyswam.Remove(id);
            }
            _picked.RemoveAll(x => flushed_trackids.Contains(x.TrackId));

            var profileguid = _profileid.GuidData;
            var now = RealTime.UtcNow;
            var recent_ts = TimeSpan.FromDays(15);

            // Scores one track by walking it into a fresh accumulator and comparing against
            // _sim_vec; the raw result is memoized per track id.
            double Score(LibraryTrack t) {
                if (_sim_score_memo.TryGetValue(t.TrackId, out var memo))
                    return memo;
                score_acc.Clear();
                score_b.Clear();
                score_b.Begin(score_acc);
                WalkTrackDirect(score_b, t, 1.0);
                score_b.Flush();
                var score = score_acc.Score(_sim_vec);
                _sim_score_memo[t.TrackId] = score;
                return score;
            }

            // Each condition multiplies by 0.9: a track that is neither a pick nor a favorite,
            // played more than 4 times, and played within 15 days scores 0.729 of its raw value.
            double Adjust(LibraryTrack t, double score) {
                if (!t.IsPick && !t.GetIsFavorite(profileguid))
                    score *= 0.9;
                if (t.GetPlayCount(profileguid) > 4)
                    score *= 0.9;
                var lastplay = t.GetLastPlay(profileguid);
                if (lastplay.HasValue) {
                    if (now - lastplay.Value < recent_ts)
                        score *= 0.9;
                }
                return score;
            }

            // Debug printout of a picked track with the terms it shares with the seed vector,
            // ordered by their product.
            void PrintTrack(TrackLite t) {
                var acc = new Accumulator(_env);
                var b = new Builder(_env);
                b.Begin(acc);
                WalkTrackDirect(b, (LibraryTrack)t, 1.0);
                b.Flush();
                var vec = acc.SparseVector;
                var score = acc.Score(_sim_vec);
                WriteDebug("    [sim {2:0.0000}] Track {0} - {1}", t.Album.PerformedBy, t.Title, score);
                if (ShowViaCount > 0) {
                    var via = new List<Tuple<object, double, bool, bool>>();
                    foreach (var kvp in vec.Terms) {
                        if (_sim_vec.Terms.TryGetValue(kvp.Key, out var term))
                            via.Add(Tuple.Create(kvp.Key, kvp.Value.Value * term.Value, term.IsScoreOnly, term.RequireInSeed));
                    }
                    foreach (var v in via.OrderByDescending(e => e.Item2).Take(ShowViaCount)) {
                        WriteDebug("        via [{1:0.0000}] {0}{2}{3}", _env.Describe(v.Item1), v.Item2, v.Item3 ? " (score-only)" : "", v.Item4 ? " (require-in-seed)" : "");
                    }
                    if (via.Count > ShowViaCount)
                        WriteDebug("        (+ {0} others)", via.Count - ShowViaCount);
                }
            }

            // Outer loop: preplay items each take one iteration; after that one scoring round
            // always ends it through the break below.
            while (items.Count < nitems) {
                // Preplay tracks bypass scoring and filters via force; a track that no longer
                // exists is dropped silently.
                if (_preplay.Count > 0) {
                    var id = _preplay.Dequeue();
                    var _track = _library.GetTrackById(id, false, false);
                    if (_track != null && TryMakeItem(_track, out var _item, force: true)) {
                        items.Add(_item);
                        _picked.Add(_track);
                    }
                    continue;
                }

                // The pool is built only after preplay is exhausted.
                EnsureCandidatePool();
                // An empty seed vector gives nothing to score against, so only the preplay items
                // are returned.
                if (_sim_vec.NonZeroTermCount == 0) {
                    break;
                }

                WriteDebug("scoring...");
                // How many items this round still has to produce.
                var need = nitems - items.Count;
                List<Tuple<LibraryTrack, double>> sorted_picks = new List<Tuple<LibraryTrack, double>>();
                var t0 = DateTime.UtcNow;
                int it = 0;
                // Each scored track is removed from the pool, so no track is scored twice until
                // _Compute resets the pool.
                while (_pool.TryPick(out var track, out int index)) {
                    _pool.RemoveAt(index);
                    double sim = Score(track);
                    sim = Adjust(track, sim);
                    // NaN would break the sort and the running total, so it is treated as zero
                    // similarity.
                    if (Double.IsNaN(sim))
                        sim = 0;
                    sorted_picks.Add(Tuple.Create(track, sim));
                    _sim_total_weight += sim;
                    // Elapsed time is checked every 100 tracks; after one second the batch stops
                    // and the rest of the pool waits for later calls.
                    if (++it % 100 == 0 && (DateTime.UtcNow - t0) > TimeSpan.FromMilliseconds(1000))
                        break;
                }
                WriteDebug("scored {0} items. sorting...", sorted_picks.Count);
                // Sorts the new batch from highest to lowest score.
                sorted_picks.Sort((x, y) => y.Item2.CompareTo(x.Item2));

                WriteDebug("merging...");
                var _sorted_picks = _sim_sorted_picks;
                _sim_sorted_picks = new List<Tuple<LibraryTrack, double>>();
                int l = 0;
                // Standard two-way merge of the new batch into the kept list, both descending; on
                // equal scores the older entry goes first.
                for (int i = 0; l != _sorted_picks.Count || i != sorted_picks.Count; ) {
                    if (l == _sorted_picks.Count) 
                        _sim_sorted_picks.Add(sorted_picks[i++]);
                    else if (i == sorted_picks.Count)
                        _sim_sorted_picks.Add(_sorted_picks[l++]);
                    else {
                        var x = sorted_picks[i].Item2;
                        var y = _sorted_picks[l].Item2;
                        if (x > y)
                            _sim_sorted_picks.Add(sorted_picks[i++]);
                        else
                            _sim_sorted_picks.Add(_sorted_picks[l++]);
                    }
                }
                // Nothing has ever been scored, so the items gathered so far are returned and
                // state is not saved.
                if (_sim_sorted_picks.Count == 0) {
                    cb_result(items);
                    return;
                }

                WriteDebug("filtering ({0} items in sorted_picks)", _sim_sorted_picks.Count);
                var _itemretries = new List<SwimSessionItem>();
                var _retries = new List<LibraryTrack>();
                int _i = 0;
                // Repeats weighted picks until enough items are found, with a cap of need times
                // 100 attempts.
                while (_itemretries.Count < need && ++_i < need * 100) {
                    var excitement = Eldelin.Utils.Random.NextDouble();
                    // Cutoff example: scores 4, 3, 2, 1 with a total of 10, factor 0.5 and a draw
                    // of 0.6 give a cutoff of 3; subtracting 4 at index 0 leaves -1, so the scan
                    // starts at index 1.
                    var cutoff = excitement * _sim_total_weight * _bit_filter_randomness.GetDouble(0.5);
                    int i;
                    // Leaves i at the first index where the remaining cutoff is zero or less, so
                    // higher-scored tracks are more likely start points.
                    for (i = 0; i < _sim_sorted_picks.Count; i++) {
                        if (cutoff <= 0) break;
                        cutoff -= _sim_sorted_picks[i].Item2;
                    }
                    WriteDebug("weighted pick {0} => {1} / {2}", excitement, i, _sim_sorted_picks.Count);
                    // Scans downward from the start point to the first usable track; one item at
                    // most per attempt.
                    for (; i < _sim_sorted_picks.Count; i++) {
                        var _track = _sim_sorted_picks[i].Item1;
                        // Already-swum tracks stay in the sorted list but are skipped here.
                        if (_alreadyswam.Contains(_track.TrackId)) {
                            continue;
                        }
                        // Repetitive or disliked-artist tracks are held back as fallbacks rather
                        // than dropped.
                        if (_IsRepetitive(_track) || _IsThumbsDown(_track)) {
                            _retries.Add(_track);
                            continue;
                        }
                        // A performance whose tracks all fail the filters yields no item.
                        if (!TryMakeItem(_track, out var _item)) {
                            continue;
                        }
                        _itemretries.Add(_item);
                        WriteDebug("    => final pick index {0}", i);
                        _picked.Add(_track);
                        break;
                    }
                }
                // Reached only when the attempt cap, not the need, ended the loop.
                if (_i == need * 100)
                    WriteWarning("Broke endless loop. Uh Oh.");
                // Fallback takes the held-back tracks in score order and adds at most one item
                // before stopping.
                if (_itemretries.Count < need) {
                    WriteDebug("getting desperate...");
                    foreach (var track in _retries) {
                        if (_itemretries.Count == need) break;
                        if (TryMakeItem(track, out var item)) {
                            _itemretries.Add(item);
                            _picked.Add(track);
                            break;
                        }
                    }
                }
                // The round's items are appended and the outer loop ends, so a short result is
                // possible.
                items.AddAll(_itemretries);
                break;
            }
            // Saves state because TryMakeItem has marked new tracks already swum.
            _SaveState();
            WriteDebug("get next items nitems={0} flushed_trackids={1}", nitems, String.Join(",", flushed_trackids.Select(x => x.ToString())));
            foreach(var item in items) {
                if(item.Count > 1) {
                    WriteDebug("  Performance of {0} - {1}", String.Join(" / ", item[0].Performance.Work.Composers.Select(x => x.Name)), item[0].Performance.Work.Title);
                    foreach(var track in item) {
                        PrintTrack(track);
                    }
                } else {
                    foreach(var track in item) {
                        PrintTrack(track);
                    }
                }
            }
            WriteDebug("done in {0}ms", sw.ElapsedMilliseconds);
            cb_result(items);
            return;
        }

        /// <summary>
        /// Composers from the track's credits, then from its performance's work; duplicates are
        /// possible.
        /// </summary>
        IEnumerable<LibraryPerformer> GetComposers(LibraryTrack track) {
            foreach (var x in track.Credits)
                if (x.Type == CreditType.Composer)
                    yield return x.Performer;
            if (track.Performance != null)
                foreach (var p in track.Performance.Work.Composers)
                    yield return p;
        }

        /// <summary>
        /// Main and plain performers from the track credits, then the album main performers,
        /// leaving out various-artists and unknown-composer entries.
        /// </summary>
        IEnumerable<LibraryPerformer> GetMainArtists(LibraryTrack track) {
            foreach (var x in track.Credits)
                if (x.Type == CreditType.MainPerformer || x.Type == CreditType.Performer)
                    if (!x.Performer.IsVariousArtists && !x.Performer.IsUnknownComposer)
                        yield return x.Performer;
            foreach (var p in track.Album.MainPerformers)
                if (!p.IsVariousArtists && !p.IsUnknownComposer)
                    yield return p;
        }

        /// <summary>
        /// True when any main artist of the track is in the thumbs-down artist set.
        /// </summary>
        bool _IsThumbsDown(LibraryTrack track) {
            var artists = GetMainArtists(track);
            return _thumbsdown_artists.Intersect(artists).Any();
        }

        /// <summary>
        /// True for a recent play, or when recent picks share a work, album or exact title (long
        /// window) or a main artist or composer (short window).
        /// </summary>
        bool _IsRepetitive(LibraryTrack track) {
            if (_recentplays.Contains(track.TrackId)) {
                return true;
            }
            if (_picked.Count == 0)
                return false;
            // Window size is drawn afresh on each call from LongDerepeatInterval, so the lookback
            // varies between checks.
            var toconsider_n = Eldelin.Utils.Random.Next(LongDerepeatInterval) + LongDerepeatInterval;
            for (int i = Math.Max(0, _picked.Count - toconsider_n); i < _picked.Count; i++) {
                var p = _picked[i];
                if (p.Performance != null && track.Performance != null && track.Performance.Work == p.Performance.Work)
                    return true;
                if (p.Album == track.Album)
                    return true;
                if (p.Title == track.Title)
                    return true;
            }
            // The shorter window applies to the looser artist and composer matches.
            toconsider_n = Eldelin.Utils.Random.Next(ShortDerepeatInterval) + ShortDerepeatInterval;
            for (int i = Math.Max(0, _picked.Count - toconsider_n); i < _picked.Count; i++) {
                var p = _picked[i];
                if (GetMainArtists(p).Intersect(GetMainArtists(track)).Any())
                    return true;
                if (GetComposers(p).Intersect(GetComposers(track)).Any())
                    return true;
            }
            return false;
        }

        #endregion
        #region activation stuff (taking in media stuff)

        void _Add(SwimMediaSpec media) {
            WriteDebug("add\n{0}", media.ToString(_library));
        }

        #endregion
        #region compute and sim

        /// <summary>
        /// Returns true when every album genre is broad and not stratified, or when the album has
        /// no genres; callers pass this as include_genres, so such albums add their performers'
        /// genres.
        /// </summary>
        bool AreAlbumGenresBoring(LibraryAlbum album) {
            int n_boring_genres = 0;
            var year = album.Date;
            var wasstratified = true;
            foreach (var genre in album.Genres) {
                if (_genrerules.IsStratified(genre) && !wasstratified) continue;
                if (_genrerules.IsBroad(genre) && !_genrerules.IsStratified(genre)) continue;
                n_boring_genres += 1;
            }
            return n_boring_genres == 0;
        }

        /// <summary>
        /// Adds the track's own facets: its work, credits, album genres, album main performers,
        /// labels, dates and time-genres, then album credits. Weights apply only to the performer,
        /// composer and work walks; genres, labels and dates are added unweighted.
        /// </summary>
        void WalkTrackDirect(Builder b, LibraryTrack track, double weight = 1.0) {
            if (track == null)
                return;

            var track_is_classical = false;
            if (track.Performance != null) {
                // A work contributes at 0.3 of the track weight, and its composers at half of that
                // again.
                WalkWork(b, track.Performance.Work, weight * TrackWorkWeight);
                if (track.Performance.Work.IsClassicalWork)
                    track_is_classical = true;
            }

            // Example: a main performer credit at track weight 1.0 is added at 1.0 × 0.5 × 1.0 =
            // 0.5.
            WalkCredits(b, track.Credits, weight * TrackCreditsWeight);

            var album = track.Album;
            foreach (var genre in album.Genres) {
                b.AddGenre(genre);
                if (genre.Name == "Classical")
                    track_is_classical = true;
            }

            // Album main performers carry 0.8 of the track weight and pull in their relationships
            // while quota remains.
            foreach (var performer in album.MainPerformers) {
                WalkMainPerformerSemiDirect(b, performer, weight * AlbumMainPerformerWeight, AreAlbumGenresBoring(album));
            }

            b.AddIsClassical(track_is_classical);

            foreach (var label in album.Labels) {
                b.AddLabel(label);
            }

            b.AddReleased(album.Date);
            b.AddRecorded(album.RecordingStartDate, album.RecordingEndDate);

            // Each genre is dated by the recording span if either end is known, else the original
            // release, else the release date; undated albums add no time-genre.
            foreach (var genre in album.Genres) {
                if (album.RecordingStartDate.HasValue || album.RecordingEndDate.HasValue) {
                    b.AddTimeGenre(genre, album.RecordingStartDate, album.RecordingEndDate);
                } else if (album.OriginalReleaseDate.HasValue) {
                    b.AddTimeGenre(genre, album.OriginalReleaseDate);
                } else if (album.ReleaseDate.HasValue) {
                    b.AddTimeGenre(genre, album.ReleaseDate);
                }
            }

            // Compilation and radio albums contribute only main-type credits, so their many guest
            // credits do not dominate.
            if (album.IsCompilation || album.Type == AlbumType.Radio) {
                WalkCredits(b, album.Credits, weight * AlbumCreditsWeight, main_only: true);
            } else {
                WalkCredits(b, album.Credits, weight * TrackCreditsWeight);
            }

        }

        /// <summary>
        /// Dispatches each credit to a performer walk weighted by its type. With main_only,
        /// composers, producers and other credit types are skipped.
        /// </summary>
        void WalkCredits(Builder b, IEnumerable<LibraryCredit> credits, double weight, bool main_only = false) {
            foreach (var x in credits) {
                if (x.Type == CreditType.MainPerformer || x.Type == CreditType.Contributor || x.Type == CreditType.Performer)
                    WalkMainPerformer(b, x.Performer, weight * CreditsMainPerformerWeight);
                else if (x.Type == CreditType.Composer) {
                    if (!main_only)
                        WalkPerformer(b, x.Performer, weight * CreditsComposerWeight);
                } else if (x.Type == CreditType.Producer) {
                    if (!main_only)
                        WalkPerformer(b, x.Performer, weight * CreditsProductionWeight);
                }
                else if (!main_only)
                    WalkPerformer(b, x.Performer, weight * CreditsOtherPerformerWeight);
            }
        }

        /// <summary>
        /// Light album walk used for related albums: only main performers, with no relationship
        /// lookup.
        /// </summary>
        void WalkAlbum(Builder b, LibraryAlbum album, double weight = 1.0) {
            if (album == null) return;
            foreach (var x in album.MainPerformers)
                WalkMainPerformer(b, x, weight * AlbumMainPerformerWeight);
        }

        /// <summary>
        /// Full album walk for seeds: performers, genres, labels, dates, album credits and the
        /// credits and works of every track; related albums are walked at 0.25 while quota remains.
        /// </summary>
        void WalkAlbumDirect(Builder b, LibraryAlbum album, double weight = 1.0) {
            if (album == null) return;

            foreach (var x in album.MainPerformers) {
                WalkMainPerformerSemiDirect(b, x, weight * AlbumMainPerformerWeight, AreAlbumGenresBoring(album));
            }

            foreach (var genre in album.Genres) {
                b.AddGenre(genre);
            }

            foreach (var label in album.Labels) {
                b.AddLabel(label);
            }
            b.AddReleased(album.Date);
            b.AddRecorded(album.RecordingStartDate, album.RecordingEndDate);

            foreach (var genre in album.Genres) {
                if (album.RecordingStartDate.HasValue || album.RecordingEndDate.HasValue) {
                    b.AddTimeGenre(genre, album.RecordingStartDate, album.RecordingEndDate);
                } else if (album.OriginalReleaseDate.HasValue) {
                    b.AddTimeGenre(genre, album.OriginalReleaseDate);
                } else if (album.ReleaseDate.HasValue) {
                    b.AddTimeGenre(genre, album.ReleaseDate);
                }
            }

            // Album credits here include all credit types, unlike the compilation branch in
            // WalkTrackDirect.
            WalkCredits(b, album.Credits, weight * AlbumCreditsWeight);

            foreach (var track in album.Tracks) {
                WalkCredits(b, track.Credits, weight * AlbumCreditsWeight);
                if (track.Performance != null)
                    WalkWork(b, track.Performance.Work, weight * TrackWorkWeight);
            }

            // Decrement first: a quota of 1 yields 0 and performs no lookup.
            if (--_related_quota_remaining > 0) {
                if (_library.Database.TryGetValue(album.AlbumId, out AlbumData data, true)) {
                    foreach (var xalbum in data.Relationships)
                        if (RadioUtils.IsRelevantAlbumRelationship(xalbum))
                            if (_library.GetAlbumById(xalbum.AlbumId, true, false) is LibraryAlbum xx)
                                WalkAlbum(b, xx, 0.25);
                }
            }
        }

        /// <summary>
        /// Adds a performer with place data and, optionally, its non-direct-only, non-holiday
        /// genres; related performers follow at 0.25 for major and 0.1 for minor relationships.
        /// </summary>
        void WalkMainPerformerSemiDirect(Builder b, LibraryPerformer performer, double weight = 1.0, bool include_genres = true) {
            if (performer == null)
                return;
            if (performer.IsVariousArtists || performer.IsUnknownComposer)
                return;
            if (performer.IsVariousArtists || performer.IsUnknownComposer || performer.Name == "Traditional")
                return;
            b.AddMainPerformer(performer, weight * MainPerformerSelfWeight);
            // include_genres comes from AreAlbumGenresBoring, so performer genres are added only
            // when the album's own genres say little.
            if (include_genres) {
                foreach (var g in performer.Genres) {
                    if (_genrerules.IsDirectOnly(g) || _genrerules.IsHoliday(g))
                        continue;
                    b.AddGenre(g);
                }
            }

            if (performer.BirthPlace != null)
                b.AddPerformerPlace(performer.BirthPlace);
            if (performer.DeathPlace != null)
                b.AddPerformerPlace(performer.DeathPlace);
            if (performer.Country != null)
                b.AddPerformerCountry(performer.Country);

            // Only major and minor relationships count; any other kind is ignored.
            if (--_related_quota_remaining > 0) {
                if (_library.Database.TryGetValue(performer.PerformerId, out PerformerData data, true)) {
                    foreach (var xperformer in data.Relationships)
                        if (RadioUtils.IsMajorPerformerRelationship(xperformer) || RadioUtils.IsMinorPerformerRelationship(xperformer))
                            if (_library.GetPerformerById(xperformer.PerformerId, true, false) is LibraryPerformer xx)
                                if (RadioUtils.IsMajorPerformerRelationship(xperformer))
                                    WalkPerformer(b, xx, weight * 0.25);
                                else WalkPerformer(b, xx, weight * 0.1);
                }
            }

        }

        /// <summary>
        /// Seed performer walk: like the semi-direct walk, but it adds all performer genres and
        /// walks every main album's genres, dates, performers, labels and main credits.
        /// </summary>
        void WalkMainPerformerDirect(Builder b, LibraryPerformer performer, double weight = 1.0) {
            if (performer == null)
                return;
            if (performer.IsVariousArtists || performer.IsUnknownComposer)
                return;
            if (performer.IsVariousArtists || performer.IsUnknownComposer || performer.Name == "Traditional")
                return;
            b.AddMainPerformer(performer, weight * MainPerformerSelfWeight);
            foreach (var g in performer.Genres) {
                b.AddGenre(g);
            }
            // Album genres that are direct-only or holiday are skipped here, unlike the
            // performer's own genres above.
            foreach (var x in performer.MainAlbums) {
                foreach (var genre in x.Genres) {
                    if (_genrerules.IsDirectOnly(genre) || _genrerules.IsHoliday(genre))
                        continue;
                    b.AddGenre(genre);
                }
                b.AddReleased(x.Date);
                b.AddRecorded(x.RecordingStartDate, x.RecordingEndDate);

                foreach (var genre in x.Genres) {
                    if (x.RecordingStartDate.HasValue || x.RecordingEndDate.HasValue) {
                        b.AddTimeGenre(genre, x.RecordingStartDate, x.RecordingEndDate);
                    } else if (x.OriginalReleaseDate.HasValue) {
                        b.AddTimeGenre(genre, x.OriginalReleaseDate);
                    } else if (x.ReleaseDate.HasValue) {
                        b.AddTimeGenre(genre, x.ReleaseDate);
                    }
                }

                foreach (var p in x.MainPerformers)
                    WalkMainPerformer(b, p, weight * AlbumMainPerformerWeight);

                foreach (var label in x.Labels)
                    b.AddLabel(label);

                WalkCredits(b, x.Credits, weight * AlbumCreditsWeight, main_only: true);
            }
            if (performer.BirthPlace != null)
                b.AddPerformerPlace(performer.BirthPlace);
            if (performer.DeathPlace != null)
                b.AddPerformerPlace(performer.DeathPlace);
            if (performer.Country != null)
                b.AddPerformerCountry(performer.Country);

            if (--_related_quota_remaining > 0) {
                if (_library.Database.TryGetValue(performer.PerformerId, out PerformerData data, true)) {
                    foreach (var xperformer in data.Relationships)
                        if (RadioUtils.IsMajorPerformerRelationship(xperformer) || RadioUtils.IsMinorPerformerRelationship(xperformer))
                            if (_library.GetPerformerById(xperformer.PerformerId, true, false) is LibraryPerformer xx)
                                if (RadioUtils.IsMajorPerformerRelationship(xperformer))
                                    WalkPerformer(b, xx, weight * 0.25);
                                else WalkPerformer(b, xx, weight * 0.1);
                }
            }
        }

        /// <summary>
        /// Adds a performer as a main performer with no further expansion; various artists, unknown
        /// composers and "Traditional" add nothing.
        /// </summary>
        void WalkMainPerformer(Builder b, LibraryPerformer performer, double weight = 1.0) {
            if (performer == null)
                return;
            if (performer.IsVariousArtists || performer.IsUnknownComposer)
                return;
            if (performer.IsVariousArtists || performer.IsUnknownComposer || performer.Name == "Traditional")
                return;
            b.AddMainPerformer(performer, weight * MainPerformerSelfWeight);
        }

        /// <summary>
        /// Same exclusions as WalkMainPerformer, but adds the performer as a non-main performer.
        /// </summary>
        void WalkPerformer(Builder b, LibraryPerformer performer, double weight = 1.0) {
            if (performer == null)
                return;
            if (performer.IsVariousArtists || performer.IsUnknownComposer || performer.Name == "Traditional")
                return;
            b.AddPerformer(performer, weight * PerformerSelfWeight);
        }

        /// <summary>
        /// Seed composer walk: the composer's genres, periods and places, all its works at half
        /// weight, and related performers while quota remains.
        /// </summary>
        void WalkComposerDirect(Builder b, LibraryPerformer composer, double weight = 1.0) {
            if (composer == null)
                return;
            if (composer.IsVariousArtists || composer.IsUnknownComposer || composer.Name == "Traditional")
                return;
            b.AddComposer(composer, weight);
            foreach (var genre in composer.Genres) {
                b.AddGenre(genre);
            }
            foreach (var period in composer.Periods)
                b.AddPeriod(period);
            if (composer.BirthPlace != null)
                b.AddComposerPlace(composer.BirthPlace);
            if (composer.DeathPlace != null)
                b.AddComposerPlace(composer.DeathPlace);
            if (composer.Country != null)
                b.AddComposerCountry(composer.Country);
            // Each work also adds its composers at half weight again, so the composer appears once
            // more at 0.25 of this weight.
            foreach (var x in composer.Works)
                WalkWork(b, x, weight * ComposerWorkWeight);

            if (--_related_quota_remaining > 0) {
                if (_library.Database.TryGetValue(composer.PerformerId, out PerformerData data, true)) {
                    foreach (var xperformer in data.Relationships)
                        if (RadioUtils.IsMajorPerformerRelationship(xperformer) || RadioUtils.IsMinorPerformerRelationship(xperformer))
                            if (_library.GetPerformerById(xperformer.PerformerId, true, false) is LibraryPerformer xx)
                                if (RadioUtils.IsMajorPerformerRelationship(xperformer))
                                    WalkPerformer(b, xx, weight * 0.25);
                                else WalkPerformer(b, xx, weight * 0.1);
                }
            }
        }

        /// <summary>
        /// Adds only the composer term, without genres or works.
        /// </summary>
        void WalkComposer(Builder b, LibraryPerformer composer, double weight = 1.0) {
            if (composer == null)
                return;
            if (composer.IsVariousArtists || composer.IsUnknownComposer || composer.Name == "Traditional")
                return;
            b.AddComposer(composer, weight);
        }

        /// <summary>
        /// Adds a work, its composition dates and, for classical works only, instrumentation, form
        /// and period.
        /// </summary>
        void WalkWorkBasics(Builder b, LibraryWork work, double weight = 1.0) {
            if (work == null)
                return;
            b.AddWork(work);
            if (work.IsClassicalWork) {
                if (work.Instrumentation != null)
                    b.AddInstrumentation(work.Instrumentation);
                if (work.Form != null)
                    b.AddForm(work.Form);
                if (work.Period != null)
                    b.AddPeriod(work.Period);
            }
            b.AddComposed(work.CompositionStartDate, work.CompositionEndDate);
        }

        /// <summary>
        /// Seed work walk: basics, the classical flag and a full walk of each composer at half
        /// weight.
        /// </summary>
        void WalkWorkDirect(Builder b, LibraryWork work, double weight = 1.0) {
            if (work == null)
                return;
            WalkWorkBasics(b, work, weight);
            b.AddIsClassical(work.IsClassicalWork);
            foreach (var x in work.Composers)
                WalkComposerDirect(b, x, weight * WorkComposerWeight);
        }

        /// <summary>
        /// Used when a work is reached from a track: composers are added without walking their
        /// catalogues.
        /// </summary>
        void WalkWork(Builder b, LibraryWork work, double weight = 1.0) {
            if (work == null)
                return;
            WalkWorkBasics(b, work, weight);
            foreach (var x in work.Composers)
                WalkComposer(b, x, weight * WorkComposerWeight);
        }

        /// <summary>
        /// Walks the performance's work and then every one of its tracks.
        /// </summary>
        void WalkPerformanceDirect(Builder b, LibraryPerformance performance, double weight = 1.0) {
            if (performance == null)
                return;
            WalkWorkDirect(b, performance.Work, weight * PerformanceWorkWeight);
            foreach (var track in performance.Tracks)
                WalkTrackDirect(b, track, weight * PerformanceTrackWeight);
        }

        /// <summary>
        /// Stratified genres become time-genres dated from every library album that carries them;
        /// the rest are added as plain genres. Cost grows with library albums times stratified
        /// genres.
        /// </summary>
        void WalkGenresDirect(Builder b, IEnumerable<LibraryGenre> genres, double weight = 1.0, bool include_holidays = false) {
            var stratified = genres.Where(x => _genrerules.IsStratified(x)).ToList();
            if (stratified.Count > 0) {
                // Uses the same date fallback as album walks: recording span, then original
                // release, then release.
                foreach (var xalbum in _library.Albums) {
                    foreach (var g in stratified)
                        if (xalbum.Genres.Contains(g)) {
                            if (xalbum.RecordingStartDate.HasValue || xalbum.RecordingEndDate.HasValue) {
                                b.AddTimeGenre(g, xalbum.RecordingStartDate, xalbum.RecordingEndDate);
                            } else if (xalbum.OriginalReleaseDate.HasValue) {
                                b.AddTimeGenre(g, xalbum.OriginalReleaseDate);
                            } else if (xalbum.ReleaseDate.HasValue) {
                                b.AddTimeGenre(g, xalbum.ReleaseDate);
                            }
                        }
                }
            }
            // include_holidays is not consulted; every non-stratified genre is added.
            foreach (var x in genres.Where(g => !_genrerules.IsStratified(g))) {
                b.AddGenre(x);
            }
        }

        void WalkLabel(Builder b, LibraryLabel label, double weight = 1.0) {
            if (label == null)
                return;
            b.AddLabel(label);
        }

        /// <summary>
        /// Walks every track the tag accumulates for this profile, excluding duplicates and banned
        /// tracks.
        /// </summary>
        void WalkTag(Builder b, LibraryTag tag, double weight = 1.0) {
            if (tag == null)
                return;

            var tracks = new HashSet<LibraryTrack>();
            var accepted = new HashSet<TrackLite>();
            var badtags = new HashSet<LibraryTag>();
            // The profile comes from the library account state; bad tags are collected but not
            // used here.
            var p = new TagAccumulateSwimParameters
            {
                Profile = (Profile)_library.State.Accounts.GetProfile(_profileid),
                AllowDupes = false,
                AllowBanned = false,
            };
            tag.AccumulateSwimTracks(_library, p, accepted, badtags);

            foreach (var track_ in accepted) {
                var track = track_ as LibraryTrack;
                if (track != null)
                    WalkTrackDirect(b, track, weight);
            }
        }

        /// <summary>
        /// Walks each library track in the playlist; entries that are not library tracks are
        /// skipped.
        /// </summary>
        void WalkPlaylist(Builder b, Playlist playlist, double weight = 1.0) {
            if (playlist == null)
                return;
            foreach (var x in playlist.Items) {
                var track = x.Track as LibraryTrack;
                if (track != null)
                    WalkTrackDirect(b, track);
            }
        }

        /// <summary>
        /// Rebuilds the disliked-artist set from scratch; ids whose track is gone contribute
        /// nothing.
        /// </summary>
        void _ComputeThumbsDown() {
            _thumbsdown_artists.Clear();
            foreach (var id in _thumbsdown) {
                if (_library.GetTrackById(id, false, false) is LibraryTrack track) {
                    _thumbsdown_artists.AddAll(GetMainArtists(track));
                }
            }
        }

        /// <summary>
        /// Builds the seed vector from every part of the spec and resets scoring state, so all
        /// earlier scores, memo entries and pool contents are discarded.
        /// </summary>
        void _Compute() {
            var sw = Stopwatch.StartNew();

            // Seed walking may follow up to 49 relationship lookups in total.
            _related_quota_remaining = RelatedFetchQuota;
            _sim_score_memo.Clear();
            _pool = null;

            _sim_sorted_picks.Clear();

            var score_acc = new Accumulator(_env);
            var score_b = new Builder(_env);
            score_b.Begin(score_acc);

            // Seed tracks shape the vector and are kept from being replayed: with fewer than 500
            // seeds they are never picked, with more they only count as repetitive.
            foreach (var trackid in _spec.TrackIds) {
                var t = _library.GetTrackLite(trackid);
                if (t is LibraryTrack) {
                    WalkTrackDirect(score_b, (LibraryTrack)t, 1.0);
                    // The preplay track is left eligible so the queued preplay can still be handed
                    // out.
                    if (!_preplay.Contains(trackid)) {
                        if (_spec.TrackIds.Count < 500) {
                            _alreadyswam.Add(trackid);
                        } else {
                            _recentplays.Add(trackid);
                        }
                    }
                }
            }
            // Tracks of seed albums are marked as recent plays, which sends them to the fallback
            // list rather than excluding them.
            foreach (var albumid in _spec.AlbumIds) {
                var album = _library.GetAlbumById(albumid, false, false);
                if (album != null) {
                    WalkAlbumDirect(score_b, album, 1.0);
                    foreach (var track in album.Tracks) {
                        if (!_preplay.Contains(track.TrackId)) {
                            _recentplays.Add(track.TrackId);
                        }
                    }
                }
            }
            foreach (var composerid in _spec.ComposerIds) {
                WalkComposerDirect(score_b, _library.GetPerformerById(composerid, false, false), 1.0);
            }
            foreach (var performerid in _spec.PerformerIds) {
                WalkMainPerformerDirect(score_b, _library.GetPerformerById(performerid, false, false), 1.0);
            }
            foreach (var workid in _spec.WorkIds) {
                WalkWorkDirect(score_b, _library.GetWorkById(workid, false, false), 1.0);
            }
            foreach (var perfid in _spec.PerformanceIds) {
                WalkPerformanceDirect(score_b, _library.GetPerformanceById(perfid, false), 1.0);
            }
            // Unknown genre names are dropped before the genre walk.
            if (_spec.Genres.Count > 0) {
                WalkGenresDirect(score_b, _spec.Genres.Select(x => _library.GetGenre(x)).Where(x => x != null), 1.0);
            }
            foreach (var labelid in _spec.Labels) {
                WalkLabel(score_b, _library.GetLabel(labelid), 1.0);
            }
            foreach (var tagid in _spec.Tags) {
                WalkTag(score_b, _library.GetTag(tagid), 1.0);
            }
            foreach (var playlistid in _spec.Playlists) {
                WalkPlaylist(score_b, _library.PlaylistManager.GetPlaylistById(playlistid), 1.0);
            }
            if (_spec.AlbumCriteria != null) {
                foreach (var album in _spec.PerformAlbumQuery(_library, _profileid)) {
                    WalkAlbumDirect(score_b, album, 1.0);
                }
            }
            if (_spec.TrackCriteria != null) {
                foreach (var track in _spec.PerformTrackQuery(_library, _profileid)) {
                    WalkTrackDirect(score_b, track, 1.0);
                }
            }
            if (_spec.ComposerCriteria != null) {
                foreach (var composer in _spec.PerformComposerQuery(_library, _profileid)) {
                    WalkComposerDirect(score_b, composer, 1.0);
                }
            }
            if (_spec.PerformerCriteria != null) {
                foreach (var performer in _spec.PerformPerformerQuery(_library, _profileid)) {
                    WalkMainPerformerDirect(score_b, performer, 1.0);
                }
            }
            if (_spec.WorkCriteria != null) {
                foreach (var work in _spec.PerformWorkQuery(_library, _profileid)) {
                    WalkWorkDirect(score_b, work, 1.0);
                }
            }

            // Flush must run before reading the accumulator, or buffered terms would be missing
            // from the vector.
            score_b.Flush();
            _sim_vec = score_acc.SparseVector;
            WriteDebug("compute in {0}ms", sw.ElapsedMilliseconds);

            WriteDebug("criteria");
            foreach( var kvp in _sim_vec.Terms.OrderByDescending(x=>x.Value.Value) ) {
                WriteDebug("        term [{1:0.0000}] {0}", _env.Describe(kvp.Key), kvp.Value.Value);
            }
        }

        #endregion
        #region overrides

        /// <summary>
        /// Shallow copy for the shared-object base; see the note on the class.
        /// </summary>
        protected override RadioSession Copy() { return (RadioSession)MemberwiseClone(); }

        public void Dispose() {
            WriteDebug("dispose session");
        }

        #endregion

        #region ISwimSession

        bool ISwimSession.SupportsGetLog { get { return false; } }
        /// <summary>
        /// Reads the accumulated log on the session's context and hands it back through the
        /// caller's context.
        /// </summary>
        void ISwimSession.GetLog(ResultCallback<string> cb_log) {
            Post(clientcx => {
                var log = _logsb.ToString();
                clientcx.Post(() => {
                    cb_log(log);
                });
            });
        }

        /// <summary>
        /// Only a true value is handled; a false value changes nothing.
        /// </summary>
        internal void _ThumbsUp(IList<long> trackids, bool value) {
            if (!value)
                return;
            WriteDebug("thumbs up {0}", string.Join(",", trackids.Select(x => x.ToString())));
            bool any = false;
            foreach (var x in trackids) {
                if (_library.GetTrackLite(x) is TrackLite track) {
                    WriteDebug("    {0} - {1}", track.Album.PerformedBy, track.Title);
                    // Add runs before the OR, so every id is added even after an earlier one
                    // succeeded.
                    any = _thumbsup.Add(x) || any;
                }
            }
            // State is saved and Changed fires only if at least one existing track was newly
            // liked.
            if (any) {
                _SaveState();
                WriteBarrier();
                _description = RadioUtils.MakeDescription(_library, _spec);
                OnChanged();
            }
        }

        /// <summary>
        /// Records dislikes, then rebuilds the disliked-artist set so later picks avoid those
        /// artists.
        /// </summary>
        internal void _ThumbsDown(IList<long> trackids) {
            WriteDebug("thumbs down {0}", string.Join(",", trackids.Select(x => x.ToString())));
            bool any = false;
            foreach (var x in trackids) {
                if (_library.GetTrackLite(x) is TrackLite track) {
                    WriteDebug("    {0} - {1}", track.Album.PerformedBy, track.Title);
                    any = _thumbsdown.Add(x) || any;
                }
            }
            if (any) {
                _SaveState();
                _ComputeThumbsDown();
                WriteBarrier();
                _description = RadioUtils.MakeDescription(_library, _spec);
                OnChanged();
            }
        }

        /// <summary>
        /// Marks tracks as already swum even when the library no longer has them, and adds those it
        /// has to the picked history for derepeat checks.
        /// </summary>
        internal void _NotifyPicked(IList<long> trackids) {
            WriteDebug("notify picked {0} tracks", string.Join(",", trackids.Select(x => x.ToString())));
            foreach (var x in trackids) {
                _alreadyswam.Add(x);
                if (_library.GetTrackLite(x) is LibraryTrack track) {
                    WriteDebug("    {0} - {1}", track.Album.PerformedBy, track.Title);
                }
                if (_library.GetTrackLite(x) is LibraryTrack track_)
                    _picked.Add(track_);
            }
            _SaveState();
        }

        #endregion

        /// <summary>
        /// Runs on the session through Post; the result callback is posted back to the caller's
        /// context.
        /// </summary>
        void ISwimSession.GetNextItems(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result) {
            Post(clientcx => {
                _GetNextItems(nitems, flushed_trackids, result => clientcx.Post(() => cb_result(result)));
            });
        }
        void ISwimSession.ThumbsUp(IList<long> trackids, bool value) {
            Post(clientcx => {
                _ThumbsUp(trackids, value);
            });
        }
        void ISwimSession.ThumbsDown(IList<long> trackids) {
            Post(clientcx => {
                _ThumbsDown(trackids);
            });
        }
        /// <summary>
        /// Treated the same as a thumbs down.
        /// </summary>
        void ISwimSession.PickAnother(IList<long> trackids) {
            Post(clientcx => {
                _ThumbsDown(trackids);
            });
        }
        void ISwimSession.NotifyPicked(IList<long> trackids) {
            Post(clientcx => {
                _NotifyPicked(trackids);
            });
        }
        /// <summary>
        /// Read returns the current description, which the thumbs handlers replace after a change.
        /// </summary>
        SwimDescription ISwimSession.Description { get { return Read(self => self._description); } }

        internal void OnChanged() {
            FireEvent(ChangedEvent, h => h((ISwimSession)this));
        }

        public string SwimType { get { return _swim_type; } }
        public string SwimStatus { get { return _swim_status; } }
        public bool SupportsFeedback { get { return false; } }
        public void Feedback(IList<long> trackids, string feedback) { 
        }

        /// <summary>
        /// Snapshots the persisted sets as lists together with the preplay flag and raises Persist;
        /// these are the fields the constructor restores.
        /// </summary>
        internal void _SaveState() {
            var state = new TransportDb.SwimState
            {
                AlreadySwamTrackIds = _alreadyswam.ToList(),
                ThumbsUpTrackIds = _thumbsup.ToList(),
                ThumbsDownTrackIds = _thumbsdown.ToList(),
                DidPreplay = _did_preplay,
            };
            FireEvent(PersistEvent, h => h((ISwimSession)this, state));
        }
    }

    #endregion
}
