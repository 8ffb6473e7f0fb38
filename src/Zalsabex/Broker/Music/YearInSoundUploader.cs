using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    // The year in sound upload.  Store, target and identity reads run on the broker
    // owner.  It waits until the library is stable, reads the year, builds one core
    // row and uploads it through the service's three steps (start, chunks, complete).
    // The server says when the next upload is due, and a check-in asks the server
    // whether something changed.  Nothing is sent while the target is off, and an
    // upload stops before its next step when the target goes off inside it.
    internal sealed class YearInSoundUploader
    {
        private readonly IYearInSoundOwner _owner;
        private readonly IYearInSoundClock _clock;
        private readonly IPhase2CensusRandom _random;
        private readonly YearInSoundHttpClient _http;
        private readonly IYearInSoundStore _store;
        private readonly IYearInSoundRowSource _rows;
        private readonly IYearInSoundIdentitySource _identity;
        private readonly Func<string> _target;
        private readonly Func<string> _server;
        private readonly IPhase2CensusLogger _log;
        private readonly YearInSoundOptions _options;
        private readonly IYearInSoundSourceProbe _probe;
        private readonly DateTime _started;
        private volatile bool _cancelled;
        private bool _off_logged;

        public YearInSoundUploader(IYearInSoundOwner owner, IYearInSoundClock clock,
            IPhase2CensusRandom random, YearInSoundHttpClient http, IYearInSoundStore store,
            IYearInSoundRowSource rows, IYearInSoundIdentitySource identity,
            Func<string> target, IPhase2CensusLogger log, YearInSoundOptions options,
            IYearInSoundSourceProbe probe, Func<string>? server = null)
        {
            _owner = owner;
            _clock = clock;
            _random = random;
            _http = http;
            _store = store;
            _rows = rows;
            _identity = identity;
            _target = target;
            _server = server ?? YearInSoundBits.ReadServer;
            _log = log;
            _options = options;
            // Only the probe is checked for null at construction; it is required, while a null
            // server function falls back to YearInSoundBits.ReadServer.
            _probe = probe ?? throw new ArgumentNullException(nameof(probe));
            // Creation time is the base for the MinCoreAge wait in every later upload.
            _started = clock.UtcNow;
        }

        // An upload aborted by the caller stops before its next step and before the
        // next HTTP request.
        public void Cancel()
        {
            // The flag is volatile because Cancel can be called from another thread while an
            // upload is awaiting; it is only set and never cleared here, so a cancelled uploader
            // stays cancelled.
            _cancelled = true;
        }

        // Waits until two reads a poll apart give the same version and album counts.
        // Returns the settled read, (null, true) when the target went off meanwhile,
        // or (null, false) when the library never settles within the timeout.
        private async Task<(YearInSoundSourceState? Source, bool Stopped)>
            _WaitForSettle(DateTime begin)
        {
            YearInSoundSourceState? previous = null;
            while (true)
            {
                if (!await _TargetIsOn())
                    return (null, true);
                var now = await _probe.Read();
                // Settled means two consecutive reads agree; the first pass only records a
                // baseline, so at least two probe reads are always made.
                if (previous != null && now.HasSameCounts(previous))
                    return (now, false);
                // The timeout is measured from the begin time passed in, which is taken before the
                // minimum core age wait, so time spent in that wait counts against the settle
                // timeout.
                if (_clock.UtcNow - begin >= _options.SettleTimeout)
                {
                    _log.Warning("[yearinsound] upload postponed, the library did not " +
                        "settle in " + _options.SettleTimeout + ", album counts still " +
                        "changing");
                    return (null, false);
                }
                previous = now;
                // A zero or negative interval makes the reads follow each other with no delay.
                if (_options.SettleInterval > TimeSpan.Zero)
                    await _clock.Delay(_options.SettleInterval);
            }
        }

        // Checked again at every step, so a target that has turned off during a step is
        // noticed at the very next one.  Stopped and failed are different states.
        private async Task<bool> _TargetIsOn()
        {
            if (_cancelled)
                return false;
            return await _owner.Run(() => _target() != "off");
        }

        // One request with bounded, jittered retries: after a failure or while limited the
        // wait grows up to the ceiling and honours the server delay (jitter may only
        // lengthen it), after a success or a hard refusal it is the first attempt only.
        // Null means the target switched off or the run was cancelled.
        private async Task<YearInSoundHttpResult?> _Send(string step,
            Func<YearInSoundHttpResult> send, bool gated)
        {
            int attempt = 0;
            while (true)
            {
                // The complete step passes gated false, so it only checks cancellation: once every
                // chunk has gone out, turning the target off no longer stops the upload from being
                // completed.
                bool go = gated ? await _TargetIsOn() : !_cancelled;
                if (!go)
                    return null;
                var result = await Task.Run(send);
                // Accepted and Rejected both end the loop at once, so a hard refusal is never retried;
                // only the other outcomes lead to a wait and another attempt.
                if (result.Outcome == YearInSoundHttpOutcome.Accepted ||
                    result.Outcome == YearInSoundHttpOutcome.Rejected)
                {
                    return result;
                }
                // The step gives up once MaxAttemptsPerStep attempts have been made and returns
                // the last failed result; a value of 1 or less means a single attempt with no
                // wait.
                if (attempt + 1 >= _options.MaxAttemptsPerStep)
                    return result;
                var wait = Phase2Backoff.Next(attempt, result.RetryAfter);
                double roll = _random.NextUnit();
                if (result.RetryAfter != null)
                {
                    // With a server delay the wait is stretched by 0 to 10 percent of itself, so
                    // it never ends before the server asked, then capped at
                    // Phase2Backoff.MaxRetryAfter. For example a 10 second delay and a roll of 0.5
                    // gives 10.5 seconds.
                    wait = TimeSpan.FromTicks((long)(wait.Ticks * (1.0 + 0.1 * roll)));
                    if (wait > Phase2Backoff.MaxRetryAfter)
                        wait = Phase2Backoff.MaxRetryAfter;
                }
                else
                {
                    // Without a server delay the wait is scaled to between half and all of the
                    // backoff value, which spreads out retries from many brokers. For example an 8
                    // second backoff and a roll of 0.25 gives 5 seconds.
                    wait = TimeSpan.FromTicks((long)(wait.Ticks * (0.5 + 0.5 * roll)));
                }
                _log.Warning("[yearinsound] " + step + " status=" + result.StatusCode +
                    " outcome=" + result.Outcome + ", retrying in " + wait);
                await _clock.Delay(wait);
                attempt++;
            }
        }

        private static JDictionary? _Decode(YearInSoundHttpResult result)
        {
            if (string.IsNullOrEmpty(result.Body))
                return null;
            return JSON.JsonDecode(result.Body!) as JDictionary;
        }

        private static string? _String(JDictionary? doc, string field)
        {
            if (doc == null || !doc.TryGetValue(field, out object? value) || value == null)
                return null;
            return value as string ?? value.ToString();
        }

        private static DateTime? _Time(JDictionary? doc, string field)
        {
            if (!YearInSoundTime.TryParse(_String(doc, field), out DateTime value))
                return null;
            return value;
        }

        private static int _Int(JDictionary? doc, string field, int fallback)
        {
            try
            {
                if (doc != null && doc.TryGetValue(field, out object? value) && value != null)
                    return Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return fallback;
        }

        // Reads the year until the library is stable, then uploads the year.  Nothing
        // is sent while the target is off; when the target goes off during the upload
        // the run stops before its next step.
        public async Task<YearInSoundRunResult> RunUpload(string? pending_reason, string? server = null)
        {
            YearInSoundRunResult result;
            try
            {
                // An explicit server argument wins over the configured server function for this
                // one run.
                result = await _RunUpload(pending_reason,
                    _http.ForServer(server ?? await _owner.Run(_server)));
            }
            catch (Exception x)
            {
                // Exception type only, no message text.
                _log.Warning("[yearinsound] upload failed: " + x.GetType().Name);
                // Any exception from the upload becomes a Failed result, and it is still recorded
                // as the last attempt.
                result = new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null);
            }
            await _RecordAttempt(result);
            return result;
        }

        // Saves the outcome of an upload for users to read.  Runs that were off,
        // stopped or not yet due are not recorded.
        private async Task _RecordAttempt(YearInSoundRunResult result)
        {
            var outcome = result.Status switch
            {
                YearInSoundRunStatus.Completed => ("completed", "upload completed"),
                YearInSoundRunStatus.Unsettled => ("unsettled", "counts still changing"),
                YearInSoundRunStatus.Rejected => ("rejected",
                    result.AttemptDetail ?? "upload rejected"),
                YearInSoundRunStatus.Failed => ("failed",
                    result.AttemptDetail ?? "upload failed"),
                YearInSoundRunStatus.NoIdentity => ("not_signed_in", "not signed in"),
                _ => ((string?)null, (string?)null)
            };
            // Off, Stopped, NotYet and the other unlisted statuses map to a null result and leave
            // the stored attempt untouched.
            if (outcome.Item1 == null)
                return;
            try
            {
                await _owner.Run(() =>
                {
                    // Unsettled runs count up, stopping at int.MaxValue so the count cannot
                    // overflow; any other recorded outcome resets the count to zero, which ends
                    // the fallback in _RunUpload.
                    if (outcome.Item1 == "unsettled")
                    {
                        if (_store.UnsettledAttempts < int.MaxValue)
                            _store.UnsettledAttempts += 1;
                    }
                    else
                    {
                        _store.UnsettledAttempts = 0;
                    }
                    var previous = _store.LastAttempt;
                    // Attempts counts consecutive runs with the same result. A different result
                    // starts again at 1, and the count stops growing at int.MaxValue.
                    int count = previous != null && previous.Result == outcome.Item1 &&
                        previous.Attempts < int.MaxValue ? previous.Attempts + 1 : 1;
                    _store.LastAttempt = new YearInSoundLastAttempt(outcome.Item1!,
                        outcome.Item2!, count, _clock.UtcNow);
                    return true;
                });
            }
            catch (Exception x)
            {
                // Exception type only.
                _log.Warning("[yearinsound] could not save the last attempt: " + x.GetType().Name);
            }
        }

        private async Task<YearInSoundRunResult> _RunUpload(string? pending_reason,
            YearInSoundHttpClient http)
        {
            if (!await _TargetIsOn())
                return _Off();
            _off_logged = false;
            if (!await _owner.Run(() => _identity.Capture().IsComplete))
            {
                _log.Warning("[yearinsound] upload skipped: no account token or broker id");
                return new YearInSoundRunResult(YearInSoundRunStatus.NoIdentity, null, false, null);
            }
            var begin = _clock.UtcNow;
            // The upload waits until the uploader has existed for at least MinCoreAge. For example
            // a MinCoreAge of 5 minutes and an uploader created 2 minutes ago gives a 3 minute
            // wait; once that age has passed the wait is negative and skipped.
            var wait = _options.MinCoreAge - (begin - _started);
            if (wait > TimeSpan.Zero)
            {
                _log.Info("[yearinsound] upload waits " + wait + " for the library to load");
                await _clock.Delay(wait);
            }
            YearInSoundSourceState source_state;
            int unsettled_attempts = await _owner.Run(() => _store.UnsettledAttempts);
            // After three recorded unsettled runs in a row the settle wait is skipped and the
            // current probe read is uploaded as is, so a library that keeps changing still gets
            // uploaded.
            if (unsettled_attempts >= 3)
            {
                // Repeatedly unsettled: upload anyway, with one more read of what the
                // sources currently say.
                if (!await _TargetIsOn())
                    return _Stopped();
                var final_state = await _probe.Read();
                source_state = final_state;
                var counts = string.Join(",", final_state.AlbumCounts
                    .OrderBy(x => x.Key, StringComparer.Ordinal)
                    .Select(x => x.Key + "=" + x.Value));
                _log.Warning("[yearinsound] settle fallback on attempt " +
                    (unsettled_attempts + 1) + ", uploading current source album counts " +
                    counts);
            }
            else
            {
                var settled = await _WaitForSettle(begin);
                if (settled.Stopped)
                    return _Stopped();
                if (settled.Source == null)
                    return new YearInSoundRunResult(YearInSoundRunStatus.Unsettled, null, false, null, "counts still changing");
                source_state = settled.Source!;
            }
            // The core row is created once, before the first step, and then retried
            // unchanged.
            var prepared = await _owner.Run(() =>
            {
                // The target is read again on the owner together with the identity, so the core
                // row is never built for a target that went off during the settle wait.
                var tgt = _target();
                if (tgt == "off")
                    return new _Prepared { Target = tgt };
                var id = _identity.Capture();
                // An explicit pending reason wins; otherwise the reason is first when no receipt
                // has been stored yet, and due when one has.
                var reason = pending_reason ?? (_store.Receipt == null ? "first" : "due");
                return new _Prepared
                {
                    Identity = id,
                    Core = id.IsComplete ? _rows.CreateCore(id, reason) : null,
                    Target = tgt
                };
            });
            if (prepared.Target == "off")
                return _Off();
            // A missing core row here means the identity became incomplete after the first check
            // in this run.
            if (prepared.Core == null)
            {
                _log.Warning("[yearinsound] upload skipped: no account token or broker id");
                return new YearInSoundRunResult(YearInSoundRunStatus.NoIdentity, null, false, null);
            }
            string token = prepared.Identity.Token;
            _log.Info("[yearinsound] upload start target=" + prepared.Target + " reason=" +
                prepared.Core.UploadReason);

            var started = await _Send("start",
                () => http.Start(token, prepared.Core, prepared.Target), gated: true);
            if (started == null)
                return _Stopped();
            if (started.Value.Outcome != YearInSoundHttpOutcome.Accepted)
                return _Failed("start", started.Value);
            var start_doc = _Decode(started.Value);
            string? upload_id = _String(start_doc, "upload_id");
            // A start answer without upload_id is checked first for not_before and then for
            // next_sync_after; either one is saved as the next due time and the run ends as
            // NotYet, and if neither is there the run fails.
            if (string.IsNullOrEmpty(upload_id))
            {
                // No id with a time means the upload is not due yet: the server's slot
                // or next sync time is saved and reported as not yet.
                var not_before = _Time(start_doc, "not_before");
                if (not_before != null)
                {
                    try
                    {
                        await _owner.Run(() => { _store.NextDueUtc = not_before; return true; });
                    }
                    catch (Exception x)
                    {
                        _log.Warning("[yearinsound] could not save not_before: " + x.Message);
                        return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null);
                    }
                    _log.Info("[yearinsound] server slot not before " +
                        YearInSoundPayloadSerializer.UtcTimestamp(not_before.Value));
                    return new YearInSoundRunResult(YearInSoundRunStatus.NotYet, null, false, null);
                }
                var unchanged = _Time(start_doc, "next_sync_after");
                if (unchanged != null)
                {
                    try
                    {
                        await _owner.Run(() => { _store.NextDueUtc = unchanged; return true; });
                    }
                    catch (Exception x)
                    {
                        _log.Warning("[yearinsound] could not save next_sync_after: " + x.Message);
                        return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null);
                    }
                    _log.Info("[yearinsound] server next sync after " +
                        YearInSoundPayloadSerializer.UtcTimestamp(unchanged.Value));
                    return new YearInSoundRunResult(YearInSoundRunStatus.NotYet, null, false, null);
                }
                _log.Warning("[yearinsound] start answered without upload_id, not_before or " +
                    "next_sync_after");
                return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null);
            }
            // A bad or absent size from the server keeps the normal split rather than
            // sending everything in one chunk.
            int max_chunk_bytes = _Int(start_doc, "max_chunk_bytes", 4194304);
            if (max_chunk_bytes <= 0)
                max_chunk_bytes = 4194304;
            List<YearInSoundChunk> chunks;
            try
            {
                // The rows are read on the owner and serialized into chunks in the
                // background before upload.
                var rows = await _owner.Run(() => _rows.Select(prepared.Core, source_state));
                // ToList runs the whole chunk writer on the background thread, so the later chunk
                // loop and the totals loop walk the same finished list and do not serialize the
                // rows again.
                chunks = await Task.Run(() =>
                    YearInSoundChunkWriter.Write(rows, max_chunk_bytes).ToList());
            }
            catch (Exception x)
            {
                _log.Warning("[yearinsound] could not build the upload: " + x.Message);
                return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null,
                    "upload could not be built");
            }
            // The chunks are sent in list order and the first one that fails or is refused ends
            // the run; there is no resume, so a later run starts over with a new start step.
            foreach (var chunk in chunks)
            {
                var response = await _Send("chunk " + chunk.Index,
                    () => http.Chunk(token, upload_id!, chunk), gated: true);
                if (response == null)
                    return _Stopped();
                if (response.Value.Outcome != YearInSoundHttpOutcome.Accepted)
                    return _Failed("chunk " + chunk.Index, response.Value);
            }
            // The per kind row totals are added up across all chunks with ordinal keys and sent
            // with the complete step. For example chunks holding album:3 and album:2 give album:5.
            var totals = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (var chunk in chunks)
                foreach (var kv in chunk.RowsByKind)
                {
                    totals.TryGetValue(kv.Key, out int before);
                    totals[kv.Key] = before + kv.Value;
                }
            var done = await _Send("complete",
                () => http.Complete(token, upload_id!, chunks.Count, totals), gated: false);
            if (done == null)
                return _Stopped();
            if (done.Value.Outcome != YearInSoundHttpOutcome.Accepted)
                return _Failed("complete", done.Value);
            var done_doc = _Decode(done.Value);
            var next_sync_after = _Time(done_doc, "next_sync_after");
            // A missing or unreadable next_sync_after falls back to now plus CheckinCadence; the
            // log text says one day, which only holds when the cadence is set to one day.
            if (next_sync_after == null)
            {
                _log.Warning("[yearinsound] complete answered without next_sync_after, using " +
                    "one day");
                next_sync_after = _clock.UtcNow + _options.CheckinCadence;
            }
            var manifest = _String(done_doc, "manifest_sha256");
            // A missing or non-numeric resend_epoch is stored as 0.
            int epoch = _Int(done_doc, "resend_epoch", 0);
            // A failed save turns a completed upload into Failed, so the next run uploads again
            // instead of trusting a receipt that may not have been stored.
            if (!await _owner.Run(() => _SaveAfterComplete(upload_id!, manifest, epoch,
                next_sync_after.Value)))
            {
                return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null);
            }
            _log.Info("[yearinsound] upload complete chunks=" + chunks.Count + " rows=" +
                string.Join(",", totals.OrderBy(x => x.Key, StringComparer.Ordinal)
                    .Select(x => x.Key + ":" + x.Value)));
            return new YearInSoundRunResult(YearInSoundRunStatus.Completed, null, false, null);
        }

        // The receipt and the next due time are saved together.  On failure the
        // earlier receipt is put back.
        private bool _SaveAfterComplete(string upload_id, string? manifest, int epoch,
            DateTime next_sync_after)
        {
            YearInSoundReceipt? saved = null;
            // saved_read keeps the restore from running when reading the old receipt itself threw,
            // so a receipt that was never read is not written back as null.
            bool saved_read = false;
            try
            {
                saved = _store.Receipt;
                saved_read = true;
                _store.Receipt = new YearInSoundReceipt(upload_id, manifest, epoch);
                _store.NextDueUtc = next_sync_after;
                return true;
            }
            catch (Exception x)
            {
                _log.Warning("[yearinsound] could not save the result of a completed upload: " +
                    x.Message);
                if (saved_read)
                {
                    try
                    {
                        // Only the receipt is put back; NextDueUtc may have been written before
                        // the failure and is left as it is.
                        _store.Receipt = saved;
                    }
                    catch (Exception y)
                    {
                        _log.Warning("[yearinsound] could not restore the previous receipt: " +
                            y.Message);
                    }
                }
                return false;
            }
        }

        private YearInSoundRunResult _Off()
        {
            // Off is logged once per run of off results; _RunUpload clears the flag once the
            // target is seen on, so the next off is logged again.
            if (!_off_logged)
                _log.Info("[yearinsound] upload skipped: target is off");
            _off_logged = true;
            return new YearInSoundRunResult(YearInSoundRunStatus.Off, null, false, null);
        }

        private YearInSoundRunResult _Stopped()
        {
            // Never delete local data or local displays here; they stay as stored.
            _log.Info("[yearinsound] upload stopped: target is off");
            return new YearInSoundRunResult(YearInSoundRunStatus.Stopped, null, false, null);
        }

        private YearInSoundRunResult _Failed(string step, YearInSoundHttpResult result)
        {
            // Status and step only, never the token or the response body.
            string detail = result.StatusCode > 0 ? "HTTP " + result.StatusCode :
                "no HTTP response";
            if (result.Outcome == YearInSoundHttpOutcome.Rejected)
            {
                _log.Warning("[yearinsound] " + step + " rejected with status " +
                    result.StatusCode + ", upload stopped");
                return new YearInSoundRunResult(YearInSoundRunStatus.Rejected, null, false, null, detail);
            }
            _log.Warning("[yearinsound] " + step + " failed with status " + result.StatusCode +
                ", upload will retry later");
            return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null, detail);
        }

        private sealed class _Prepared
        {
            public YearInSoundIdentity? Identity;
            public YearInSoundCoreRow? Core;
            public string? Target;
        }

        // Asks the server whether this year needs a new upload; needs a signed in
        // account.  Nothing is sent while the target is off.  The stored receipt and
        // last attempt, or an empty attempt, go with the check-in.
        public async Task<YearInSoundRunResult> RunCheckin()
        {
            if (!await _TargetIsOn())
                return new YearInSoundRunResult(YearInSoundRunStatus.Off, null, false, null);
            string target = await _owner.Run(_target);
            var prepared = await _owner.Run(() => new
            {
                Identity = _identity.Capture(),
                Receipt = _store.Receipt,
                LastAttempt = _store.LastAttempt
            });
            // An incomplete identity ends the check-in before anything is sent.
            if (!prepared.Identity!.IsComplete)
                return new YearInSoundRunResult(YearInSoundRunStatus.NoIdentity, null, false, null);
            var profile_ids = new JList();
            foreach (var profile in prepared.Identity!.Profiles!)
                profile_ids.Add(profile.ProfileId.ToString("D"));
            // When no attempt has been recorded yet, an empty attempt stamped with the current
            // time is sent instead.
            var attempt = prepared.LastAttempt ?? YearInSoundLastAttempt.None(_clock.UtcNow);
            var body = new JDictionary(new object?[]
            {
                "broker_id", prepared.Identity.BrokerId.ToString("D"),
                "profile_ids", profile_ids,
                "target", target,
                "receipt", prepared.Receipt?.ToJson(),
                "last_attempt", attempt.ToJson()
            });
            var http = _http.ForServer(await _owner.Run(_server));
            // A check-in is a single request with no retry loop; a failure is left to the next
            // scheduled check-in.
            var answer = await Task.Run(() =>
                http.Checkin(prepared.Identity.Token!, body.ToOneLine()));
            if (answer.Outcome != YearInSoundHttpOutcome.Accepted)
            {
                _log.Warning("[yearinsound] check-in failed with status " + answer.StatusCode +
                    ", trying again later");
                return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null);
            }
            var doc = _Decode(answer);
            // A missing action counts as none. Only resend and upload set a due time, which is the
            // server's not_before or now if it gave none; any other action only updates the
            // check-in time.
            string action = _String(doc, "action") ?? "none";
            var not_before = _Time(doc, "not_before");
            var next_checkin = _Time(doc, "next_checkin_after");
            try
            {
                bool resend = await _owner.Run(() =>
                {
                    if (action == "resend" ||
                        action == "upload")
                    {
                        _store.NextDueUtc = not_before ?? _clock.UtcNow;
                    }
                    if (next_checkin != null)
                        _store.NextCheckinAfterUtc = next_checkin;
                    // The returned flag is true for both resend and upload, while the last value
                    // of the result carries resend only for an actual resend.
                    return action == "resend" ||
                        action == "upload";
                });
                _log.Info("[yearinsound] check-in action=" + action);
                return new YearInSoundRunResult(YearInSoundRunStatus.Completed, next_checkin,
                    resend, action == "resend" ? "resend" : null);
            }
            catch (Exception x)
            {
                _log.Warning("[yearinsound] could not save the check-in answer: " + x.Message);
                return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null);
            }
        }

        // Reads the year and writes the serialized rows into a directory instead of
        // sending them; needs no account token or broker id.
        public async Task<YearInSoundRunResult> RunDump(string directory)
        {
            try
            {
                YearInSoundRunResult ok = new YearInSoundRunResult(YearInSoundRunStatus.Dumped, null, false, null);
                // A dump skips the target check, the identity check and the settle wait, and takes
                // a single probe read as it is.
                var sources = await _probe.Read();
                var rows = await _owner.Run(() =>
                {
                    var id = _identity.Capture();
                    var core = _rows.CreateCore(id, "dump");
                    return _rows.Select(core, sources);
                });
                await Task.Run(() => YearInSoundDump.Write(directory!, rows,
                    4194304));
                _log.Info("[yearinsound] dump written rows=" + rows.Count);
                return ok;
            }
            catch (Exception x)
            {
                _log.Warning("[yearinsound] dump failed: " + x);
                return new YearInSoundRunResult(YearInSoundRunStatus.Failed, null, false, null);
            }
        }
    }
}
