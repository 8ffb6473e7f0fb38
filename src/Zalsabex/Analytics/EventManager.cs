using Base;
using Zalsabex.BitsManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Analytics
{
    /// <summary>
    /// Keeps analytics events in a LevelDB store under the data directory and uploads them in
    /// batches of up to 100. Every record key starts with a one-byte REC_* tag, so records of all
    /// kinds share one keyspace. Public calls become no-ops once _dbfailed or _isdisposed is set.
    /// While _dbunwritable is set, state is kept in memory only.
    /// </summary>
    public class EventManager : IDisposable
    {
        /// <summary>
        /// The end reason attached to context.closed events by the RecoverOpenContexts finalizer.
        /// </summary>
        public const string RecoveredEndReason = "recovered";
        private readonly object _lock = new object();

        public string ZalsabexAccountId
        {
            get
            {
                lock (_lock)
                {
                    // Only one zalsabex: id is kept, because AddUserId removes any earlier one.
                    return _userids.FirstOrDefault(x => x.StartsWith("zalsabex:", StringComparison.Ordinal))?.Substring("zalsabex:".Length);
                }
            }
        }

        private readonly LevelDb.Database _db;
        private readonly Dictionary<string, PropertyValue> _superprops = new Dictionary<string, PropertyValue>();
        private readonly Queue<Event> _recentevents = new Queue<Event>();

        private readonly Func<IEnumerable<JDictionary>, string, Task<Result<JDictionary>>> _push;

        private volatile bool _isdisposed;
        private volatile bool _dbfailed;
        private volatile bool _sendgatefailing;
        private volatile bool _sendgateclosed;
        private int _teardownstarted;
        private volatile bool _dbunwritable;

        /// <summary>
        /// Gates whether pending events are sent up to analytics. Checked each flush, before the push itself: while it
        /// returns false, pending events are dropped; while it throws, they are held and flow once it returns true again.
        /// Set by the embedding app; while it returns true the push still retries transient failures.
        /// </summary>
        public Func<bool> SendAllowed { get; set; }

        /// <summary>
        /// Resolves TINYSOOID property values to their strings before events are sent.
        /// </summary>
        public static Func<IReadOnlyList<(long Sequence, Guid BrokerId)>, Task<IReadOnlyDictionary<(long Sequence, Guid BrokerId), string>>> ResolveTinySooidsAsync;

        private long _evseq;
        private List<(byte[] Key, Event Event)> _pending = new List<(byte[] Key, Event Event)>();
        internal IList<string> UserIds
        {
            get
            {
                lock (_lock)
                {
                    // The caller gets a copy, so it cannot change the set outside the lock.
                    return _userids.ToList();
                }
            }
        }
        private HashSet<string> _userids = new HashSet<string>();
        private Dictionary<string, PropertyValue> _localstate = new Dictionary<string, PropertyValue>();
        private readonly List<OpenContext> _leftovercontexts = new List<OpenContext>();
        private DateTime? _leftoveralive;
        private Timer _timer;
        private string _dbpath;

        private const int DebouncePeriodMs = 60 * 1000;

        const byte REC_EVENT = 1;
        const byte REC_USERID = 2;
        const byte REC_SUPERPROPERTY = 3;
        const byte REC_LOCAL_STATE = 4;
        const byte REC_OPEN_CONTEXT = 5;
        const byte REC_LAST_ALIVE = 6;

        /// <summary>
        /// With no push delegate given, events go to an EventsProxy. The delegate receives the JSON
        /// events and the branch name, which is "dev" or "stable".
        /// </summary>
        public EventManager(string datadir, Func<IEnumerable<JDictionary>, string, Task<Result<JDictionary>>> push = null)
        {
            if (push == null)
            {
                var proxy = new EventsProxy();
                push = (events, branch) => proxy.Push(events, branch);
            }

            _push = push;

            try {
                _dbpath = Path.Combine(datadir, "orbit_v3.db");
                try
                {
                    _db = new LevelDb.Database(Path.Combine(datadir, "orbit_v3.db"));

                    int count = 0;
                    _pending = new List<(byte[] Key, Event Event)>();

                    int droppedcount = 0;
                    string firstdropreason = null;

                    foreach (var kv in _db)
                    {
                        try
                        {
                            if (kv.Key[0] == REC_EVENT)
                            {
                                int off = 1;
                                // New keys must sort after every stored event key, so the sequence
                                // resumes from the highest one found on disk.
                                _evseq = Math.Max(BinaryHelper.ReadLong(kv.Key, ref off), _evseq);

                                count++;
                                int z = 0;
                                var ev = new Event(kv.Value.Data, ref z);
                                _pending.Add((kv.Key, ev));
                            }
                            else if (kv.Key[0] == REC_SUPERPROPERTY)
                            {
                                int off = 1;
                                string name = BinaryHelper.ReadString(kv.Key, ref off);

                                int z = 0;
                                var val = new PropertyValue(kv.Value.Data, ref z);
                                _superprops[name] = val;
                            }
                            else if (kv.Key[0] == REC_USERID)
                            {
                                int off = 1;
                                string uid = BinaryHelper.ReadString(kv.Key, ref off);

                                _userids.Add(uid);
                            }
                            else if (kv.Key[0] == REC_LOCAL_STATE)
                            {
                                int off = 1;
                                string name = BinaryHelper.ReadString(kv.Key, ref off);

                                int z = 0;
                                var val = new PropertyValue(kv.Value.Data, ref z);
                                _localstate[name] = val;
                            }
                            else if (kv.Key[0] == REC_OPEN_CONTEXT)
                            {
                                int keyOff = 1;
                                string id = BinaryHelper.ReadString(kv.Key, ref keyOff);

                                int z = 0;
                                string name = BinaryHelper.ReadString(kv.Value.Data, ref z);
                                string surface = BinaryHelper.ReadString(kv.Value.Data, ref z);
                                DateTime openedAt = BinaryHelper.ReadDateTime(kv.Value.Data, ref z);
                                var ctx = new OpenContext(id, name, surface, openedAt);
                                // Older records end at openedAt; later ones may carry an end presumption to close it at.
                                if (z < kv.Value.Length)
                                    ctx.KeptEndedAt = BinaryHelper.ReadDateTime(kv.Value.Data, ref z);
                                _leftovercontexts.Add(ctx);
                            }
                            else if (kv.Key[0] == REC_LAST_ALIVE)
                            {
                                // The last-alive value sits in the record value, not the key, so
                                // reading starts at offset 0.
                                int off = 0;
                                _leftoveralive = BinaryHelper.ReadDateTime(kv.Value.Data, ref off);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the first failure's reason is kept, to bound the warning. Each
                            // bad record is still deleted so it cannot fail every launch.
                            if (droppedcount++ == 0)
                            {
                                firstdropreason = $"type={kv.Key[0]}: {ex.Message}";
                            }

                            // Try to delete non-working things, so we don't get stuck in a loop recreating the db.
                            try
                            {
                                _db.Delete(kv.Key);
                            }
                            catch { }
                        }
                    }

                    if (droppedcount > 0)
                    {
                        Log.WriteWarning("[orbit] dropped " + droppedcount + " unreadable records, first " + firstdropreason);
                    }

                    // The Error handler is attached only after loading, so faults while iterating
                    // go to the catch below instead.
                    _db.Error += ev_db_error;

                    OnEventsAdded();
                    Log.WriteTrace("[orbit] init seq=" + _evseq + ", pending=" + count + ", spcount=" + _superprops.Count + ", uidcount=" + _userids.Count);
                }
                catch (Exception ex)
                {
                    // A classified storage fault keeps the database on disk
                    bool keepStorage = (ex as LevelDb.Exception)?.IsStorageUnavailable ?? false;
                    Log.WriteWarning(keepStorage
                        ? "[orbit] init failed due to " + ex.Message + ", keeping the database on disk and running from memory"
                        : "[orbit] init failed due to " + ex.Message + ", reiniting");

                    if (_db != null)
                    {
                        try
                        {
                            _db.Dispose();
                        }
                        catch { }
                    }

                    if (keepStorage)
                    {
                        _dbunwritable = true;
                        // Events loaded before the failure stay in _pending, so the timer must
                        // still be armed for the flush to run.
                        OnEventsAdded(); // arm the flush timer so the send gate keeps getting polled in memory
                        return;
                    }

                    _superprops.Clear();
                    _userids.Clear();
                    _localstate.Clear();
                    _leftovercontexts.Clear();
                    _leftoveralive = null;
                    _pending.Clear();
                    _evseq = 0;

                    // Any other init failure discards both the in-memory state and the directory,
                    // then starts from an empty database. If this second open throws too, the
                    // outer catch disables the manager.
                    if (Directory.Exists(_dbpath))
                    {
                        Directory.Delete(_dbpath, true);
                    }

                    _db = new LevelDb.Database(Path.Combine(datadir, "orbit_v3.db"));
                    _db.Error += ev_db_error;
                }
            }
            catch (Exception e)
            {
                // Once _dbfailed is set, every public entry point returns early for the life of
                // this instance.
                Log.WriteWarning("[orbit] init failed again, disabling due to:\n" + e);
                _dbfailed = true;
            }
        }

        // Mutations are applied in memory and always reach disk through the _Report flush batch. _DbPut and
        // _DbDelete are the few one-key paths outside that flush; _DbWrite is that flush's batch. Once the
        // store turns out to be unwritable, they silently skip, matching _dbfailed handling all other calls
        private void _DbPut(byte[] key, byte[] val)
        {
            lock (_lock)
            {
                if (_dbfailed || _isdisposed || _dbunwritable)
                    return;

                try
                {
                    _db.Put(key, val);
                }
                catch (LevelDb.Exception) when (_dbunwritable) { }
            }
        }

        private void _DbDelete(byte[] key)
        {
            lock (_lock)
            {
                if (_dbfailed || _isdisposed || _dbunwritable)
                    return;

                try
                {
                    _db.Delete(key);
                }
                catch (LevelDb.Exception) when (_dbunwritable) { }
            }
        }

        private void _DbWrite(LevelDb.WriteBatch wb)
        {
            lock (_lock)
            {
                if (_dbfailed || _isdisposed || _dbunwritable)
                    return;

                try
                {
                    _db.Write(wb);
                }
                catch (LevelDb.Exception) when (_dbunwritable) { }
            }
        }

        private void ev_db_error(LevelDb.Database db, Exception e)
        {
            try
            {
                // A classified storage fault is not corruption: switch to in memory, keep the database on disk
                if ((e as LevelDb.Exception)?.IsStorageUnavailable == true)
                {
                    if (_dbunwritable)
                        return;

                    _dbunwritable = true;
                    Log.WriteWarning("[ae] analytics database storage is unavailable, keeping it and running from memory: " + e.Message);
                    return;
                }

                _dbfailed = true;

                // Only one concurrent caller performs the teardown; the rest return at once
                if (Interlocked.Exchange(ref _teardownstarted, 1) != 0)
                    return;

                Log.WriteWarning("[ae] Analytics stopped, Clearing cache due to error: " + e.Message);

                _db?.Dispose();
                Directory.Delete(_dbpath, true);
            }
            catch (Exception ex)
            {
                Log.WriteWarning("[ae] could not clear the analytics database: " + ex.Message);
            }
        }

        public void AddUserId(string userid)
        {
            // User ids must be namespaced with a colon. One without a colon throws even when the
            // manager is disabled.
            if (!userid.Contains(':'))
                throw new FormatException("invalid user id: " + userid + ", must have namespace prefix like 'zalsabex:XXX'");

            lock (_lock)
            {
                if (_dbfailed || _isdisposed)
                    return;

                // Only a single zalsabex:<acctid> is supported, no multiple account support!
                if(userid.StartsWith("zalsabex:", StringComparison.Ordinal))
                {
                    // The set is copied first because RemoveUserId modifies _userids. The lock is
                    // re-entrant, so the nested call is allowed.
                    foreach (var v in _userids.ToList())
                    {
                        if(v.StartsWith("zalsabex:", StringComparison.Ordinal))
                            RemoveUserId(v);
                    }
                }

                _userids.Add(userid);
                _DbPut(PACK(REC_USERID, userid), Array.Empty<byte>());
            }
        }

        public void RemoveUserId(string userid)
        {
            lock (_lock)
            {
                if (_dbfailed || _isdisposed)
                    return;

                _userids.Remove(userid);
                _DbDelete(PACK(REC_USERID, userid));
            }
        }

        private void OnEventsAdded()
        {
            if (_dbfailed || _isdisposed)
                return;

            // Arms a single 60-second debounce. Later adds while a timer exists do nothing, and an
            // empty queue never arms one.
            if (_pending.Count > 0 && _timer == null)
            {
                _timer = new Timer(_ => FlushCallback(), null, DebouncePeriodMs, -1);
            }
        }

        public void Flush()
        {
            FlushCallback();
        }

        public async Task FlushAsync()
        {
            try
            {
                await _FlushCallback();
            }
            catch (Exception e)
            {
                Log.WriteWarning("[ae] flush: " + e);
            }
        }

        private async void FlushCallback()
        {
            try
            {
                await _FlushCallback();
            }
            catch(Exception e)
            {
                Log.WriteWarning("[ae] flush: " + e);
            }
        }

        // context.closed events the RecoverOpenContexts finalizer built. A recovered close is backdated
        // for the whole recovery delay and kept until that window passes, not dropped at the normal 30 days.
        private static bool _IsRecoveredClose(Event e)
        {
            // Only context.closed events whose end_reason is the string RecoveredEndReason count.
            // Any other type or value gets the normal 30-day limit.
            if (e.Type != "context.closed")
                return false;
            PropertyValue pv;
            return e.Properties.TryGetValue("end_reason", out pv)
                && pv != null
                && pv.Type == PropertyValueType.STRING
                && pv.StringValue == RecoveredEndReason;
        }

        private async Task _FlushCallback()
        {
            if (_dbfailed || _isdisposed)
                return;

            List<(byte[] Key, Event Event)> newevents;

            lock (_lock)
            {
                // The one-shot timer is disposed here so that the next OnEventsAdded can arm a
                // fresh one.
                _timer?.Dispose();
                _timer = null;

                // This snapshot and the clear happen under the lock, so events reported during the
                // upload go into the emptied list and are not lost.
                newevents = _pending.ToList();
                _pending.Clear();
            }

            var now = RealTime.UtcNow;
            var threshold = now - TimeSpan.FromDays(30);
            var recoveredCloseThreshold = now - TimeSpan.FromDays(90);

            // Ordinary events are dropped once they are 30 days old. Recovered closes are kept
            // until 90 days, because their timestamp is backdated to when the crashed process
            // stopped. For example, a recovered close 45 days old is still sent, but a normal
            // event of that age is removed.
            var toremove = newevents.Where(x => x.Event.Timestamp <= (_IsRecoveredClose(x.Event) ? recoveredCloseThreshold : threshold)).ToList();
            newevents = newevents.Where(x => x.Event.Timestamp > (_IsRecoveredClose(x.Event) ? recoveredCloseThreshold : threshold)).ToList();

            if (toremove.Count > 0)
            {
                _RemoveEventsFromDatabase(toremove);
                // The drop is reported only when the gate is open or failing. When the gate is
                // closed, the report event would be dropped on the next flush anyway.
                bool? stale = _SendGate();
                if (stale != false)
                    _ReportEventsDropped(toremove.Count, "too_old");
            }

            if (newevents.Count == 0)
                return;

            bool held = false;

            // The gate is re-checked before every batch of 100, so a gate change takes effect
            // partway through a flush.
            foreach (var part in newevents.Partition(100))
            {
                var sendAllowed = _SendGate();
                if (sendAllowed == false)
                {
                    _RemoveEventsFromDatabase(part);
                    continue;
                }

                // The gate threw, so this batch is held in memory. Its keys stay on disk, and
                // nothing is sent or deleted until the gate answers again.
                if (sendAllowed == null)
                {
                    lock (_lock)
                    {
                        _pending.AddAll(part);
                    }

                    held = true;
                    continue;
                }

                // Events whose TINYSOOIDs cannot be resolved yet are already back in _pending and
                // are left out here. A batch that ends up empty is skipped.
                var events = await ResolveTinySooidsInBatch(part);
                if (events.Count == 0)
                    continue;

                try
                {
                    Result<JDictionary> evres = await _push(events.Select(x => x.Event.ToJson()), AppEnvironment.IsDevEnvironment ? "dev" : "stable");

                    // These statuses count as transient, so the batch goes back into _pending and
                    // is retried on the next flush. Any other non-success status other than
                    // InvalidRequest leaves the events on disk but outside _pending. They are then
                    // picked up again only when the database is reloaded by the constructor.
                    if (evres.Status == Status.NetworkError ||
                        evres.Status == Status.NetworkTimeout ||
                        evres.Status == Status.ServiceUnavailable)
                    {
                        // retry again later
                        lock (_lock)
                        {
                            _pending.AddAll(events);
                        }

                        continue;
                    }

                    if (evres.IsSuccess)
                    {
                        _RemoveEventsFromDatabase(events);
                        continue;
                    }

                    if (evres.Status == Status.InvalidRequest)
                    {
                        _ReportEventsDropped(events.Count, "http_invalid_request");
                        _RemoveEventsFromDatabase(events);
                    }
                }
                catch (Exception ex)
                {
                    _ReportEventsDropped(events.Count, "unhandled_exception", ex);
                    _RemoveEventsFromDatabase(events);
                }
            }

            // Held events are only in memory. Without re-arming the timer, they would wait until
            // the next Report.
            if (held)
            {
                lock (_lock)
                {
                    OnEventsAdded(); // re-arm the flush timer so the gate is polled again
                }
            }
        }

        // true = open, false = closed, null = failing (transition to failing does not log)
        private bool? _SendGate()
        {
            // The delegate is read once, so a concurrent reassignment cannot swap it between the
            // null check and the call.
            var gate = SendAllowed;
            bool allowed = true;
            if (gate != null)
            {
                try
                {
                    allowed = gate();
                }
                catch (Exception e)
                {
                    if (!_sendgatefailing)
                        Log.WriteWarning("[ae] send gate failed, holding events: " + e.Message);
                    _sendgatefailing = true;
                    return null;
                }
            }
            _sendgatefailing = false;
            // A log entry is written only when the state changes. Because _sendgateclosed starts
            // false, the first open result logs nothing, and the first closed result logs once.
            if (allowed == _sendgateclosed)
            {
                _sendgateclosed = !allowed;
                Log.WriteInfo(allowed ? "[ae] send gate open, sending events" : "[ae] send gate closed, dropping events");
            }
            return allowed;
        }

        // Resolve TINYSOOIDs in this batch before sending. Resolution is best-effort and bounded, so a
        // slow/down broker can never stall event flushing: on timeout or broker error, raw TINYSOOIDs
        // ride the normal resend path (their key stays in _pending) until the broker is reachable again.
        private async Task<List<(byte[] Key, Event Event)>> ResolveTinySooidsInBatch(List<(byte[] Key, Event Event)> events)
        {
            // The set removes duplicate pairs, so the resolver gets each pair once per batch.
            var pairs = new HashSet<(long Sequence, Guid BrokerId)>();
            bool hasTinySooids = false;
            foreach (var item in events)
            {
                foreach (var v in item.Event.Properties.Values)
                {
                    if (v == null || v.Type != PropertyValueType.TINYSOOID)
                        continue;

                    hasTinySooids = true;
                    // A TINYSOOID without a broker id still marks the batch, but it can never
                    // match a resolved entry, so its event stays held.
                    if (v.TinySooidBrokerId is Guid brokerId)
                        pairs.Add((v.LongValue, brokerId));
                }
            }

            if (!hasTinySooids)
                return events;

            IReadOnlyDictionary<(long Sequence, Guid BrokerId), string> resolved = null;
            var resolver = ResolveTinySooidsAsync;
            if (resolver != null && pairs.Count > 0)
            {
                try
                {
                    var resolveTask = resolver(pairs.ToArray());
                    // The wait is capped at 15 seconds. After a timeout the resolver task is left
                    // running, and its result is ignored for this batch.
                    var timeout = Task.Delay(TimeSpan.FromSeconds(15));
                    if (await Task.WhenAny(resolveTask, timeout) == resolveTask)
                        resolved = await resolveTask;
                }
                catch (Exception)
                {
                    // hold and retry the whole batch later
                }
            }

            var sendnow = new List<(byte[] Key, Event Event)>();
            var holdback = new List<(byte[] Key, Event Event)>();
            foreach (var item in events)
            {
                bool unresolved = false;
                foreach (var key in item.Event.Properties.Keys.ToList())
                {
                    var v = item.Event.Properties[key];
                    if (v == null || v.Type != PropertyValueType.TINYSOOID)
                        continue;

                    if (v.TinySooidBrokerId is Guid brokerId &&
                        resolved != null &&
                        resolved.TryGetValue((v.LongValue, brokerId), out var str))
                    {
                        // A null resolved string removes the property instead of sending the raw
                        // id.
                        if (str != null)
                            item.Event.Properties[key] = str;
                        else
                            item.Event.Properties.Remove(key); // identity predates the row
                        continue;
                    }

                    unresolved = true;
                }

                (unresolved ? holdback : sendnow).Add(item);
            }

            // Held events keep their on-disk keys, so a later flush or the next launch retries
            // them.
            if (holdback.Count > 0)
            {
                lock (_lock)
                {
                    _pending.AddAll(holdback);
                }
            }

            return sendnow;
        }

        // Reports an app.events_dropped event for events discarded client-side, so client-side drops
        // are distinguishable from the server receiving fewer events than were sent. Silently skipped
        // until the manager has been initialized.
        private void _ReportEventsDropped(int count, string reason, Exception cause = null)
        {
            try
            {
                // The dropped-events report goes through Report, which queues it like any other
                // event for a later flush.
                if (EventManager.Instance == null)
                    return;

                var ev = new Event
                {
                    Type = "app.events_dropped",
                    Properties = { { "event_count", count }, { "reason", reason } }
                };

                if (cause != null)
                {
                    ev.Properties["exception_type"] = cause.GetType().FullName;
                    ev.Properties["exception_message"] = cause.Message;
                }

                Report(new[] { ev });
            }
            catch (Exception ex)
            {
                Log.WriteWarning("[ae] could not report dropped events: " + ex.Message);
            }
        }

        private void _RemoveEventsFromDatabase(IEnumerable<(byte[] Key, Event Event)> events)
        {
            lock (_lock)
            {
                // A flush after storage becomes unavailable deletes nothing, so the events stay on
                // disk for the next launch.
                if (_dbfailed || _isdisposed || _dbunwritable)
                    return;

                using (var wb = new LevelDb.WriteBatch())
                {
                    foreach (var v in events)
                    {
                        var k = v.Key;
                        wb.Delete(k);
                    }

                    _DbWrite(wb);
                }
            }
        }

        public void Report(params Event[] evs)
        {
            try
            {
                _Report(null, evs);
            }
            catch (Exception e)
            {
                Log.WriteWarning("[ae] report: " + e);
            }
        }

        /// <summary>
        /// Reports an event that opens an analytics context, like the events Report() is used for,
        /// but additionally records the context as open in the same on-disk write batch as the event.
        /// ReportContextClosed with the same contextId removes that record again.
        /// If the application shuts down while a context is still recorded, RecoverOpenContexts builds
        /// a close event for it on the next launch.
        /// </summary>
        public void ReportContextOpened(Event ev, string contextId, string contextName, string surface)
        {
            try
            {
                // The open-context record goes into the same batch as the event, so neither can be
                // stored without the other.
                _Report(wb => wb.Put(
                    PACK(REC_OPEN_CONTEXT, contextId),
                    _OpenContextRecord(contextName, surface, ev.Timestamp, null)),
                    ev);
            }
            catch (Exception e)
            {
                Log.WriteWarning("[ae] report: " + e);
            }
        }

        private static byte[] _OpenContextRecord(string name, string surface, DateTime openedAt, DateTime? endedAt)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteString(name, ms);
                BinaryHelper.WriteString(surface, ms);
                BinaryHelper.WriteDateTime(openedAt, ms);
                // Fresh opens store no end. Only records rewritten after recovery carry one.
                if (endedAt.HasValue)
                    BinaryHelper.WriteDateTime(endedAt.Value, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reports a context.closed event (built by the caller, the same way Report() takes it) and
        /// removes the matching contextId record from ReportContextOpened, in the same on-disk write
        /// batch, so the open-context record is never removed before the close event is itself recorded.
        /// </summary>
        public void ReportContextClosed(Event ev, string contextId)
        {
            try
            {
                _Report(wb => wb.Delete(PACK(REC_OPEN_CONTEXT, contextId)), ev);
            }
            catch (Exception e)
            {
                Log.WriteWarning("[ae] report: " + e);
            }
        }

        /// <summary>
        /// Visits each context record ReportContextOpened left on disk without a matching
        /// ReportContextClosed when this manager was created, and reports one closed event for
        /// it: buildClose is given the recorded context (id, name, surface, opened_at, ended_at) and returns
        /// the event to report. A buildClose that throws leaves that context recorded for a retry on the
        /// next launch, without affecting the other contexts it was visiting. Returns the number of
        /// closed events reported.
        /// </summary>
        public int RecoverOpenContexts(Func<OpenContext, Event> buildClose)
        {
            try
            {
                lock (_lock)
                {
                    // With storage unwritable, leftovers are left in place, and recovery stays
                    // possible on a later launch.
                    if (_dbfailed || _isdisposed || _dbunwritable || _leftovercontexts.Count == 0)
                        return 0;

                    try
                    {
                        // Recovery works on a copy, because _leftovercontexts is cleared in the
                        // finally block.
                        var contexts = _leftovercontexts.ToList();
                        var recovered = new List<OpenContext>();
                        var failed = new List<OpenContext>();
                        var closes = new List<Event>();

                        foreach (var ctx in contexts)
                        {
                            // End-presumed contexts carry their presumed end; otherwise backdate to the
                            // last liveness beat so the span stops where the process actually did.
                            ctx.EndedAt = ctx.KeptEndedAt
                                ?? (_leftoveralive is DateTime alive && alive > ctx.OpenedAt ? alive : ctx.OpenedAt);
                            try
                            {
                                closes.Add(buildClose(ctx));
                                recovered.Add(ctx);
                            }
                            catch (Exception e)
                            {
                                // This context stays open for the next launch, but its presumed end is recorded
                                // durably, so every later recovery backdates the same close.
                                failed.Add(ctx);
                                Log.WriteWarning("[ae] recover open context " + ctx.Id + ": " + e);
                            }
                        }

                        // Commit the closes in the same report batch as the context deletions: a crash
                        // mid-recovery then replays deletions and closes together, never one without the other.
                        bool batched = false;
                        try
                        {
                            _Report(wb =>
                            {
                                foreach (var ctx in recovered)
                                    wb.Delete(PACK(REC_OPEN_CONTEXT, ctx.Id));
                                // Contexts with a failed close keep their record but store its presumed end
                                foreach (var ctx in failed)
                                    wb.Put(PACK(REC_OPEN_CONTEXT, ctx.Id), _OpenContextRecord(ctx.Name, ctx.Surface, ctx.OpenedAt, ctx.EndedAt));
                                // The flag is set only if _Report actually ran the callback.
                                // _Report returns without calling it when the manager is disabled
                                // or when an event type lacks a '.'.
                                batched = true;
                            }, closes.ToArray());
                        }
                        catch
                        {
                            // No close was recorded; the contexts then stay recorded.
                            _KeepOpenContexts(contexts);
                            throw;
                        }
                        // The batch never ran, so the original records are rewritten. Each one now
                        // carries its computed EndedAt, so the next launch backdates to the same
                        // time.
                        if (!batched)
                        {
                            _KeepOpenContexts(contexts);
                        }

                        return closes.Count;
                    }
                    finally
                    {
                        // The leftovers are cleared even on failure. This unfreezes the last-alive
                        // beat in _PutLastAlive and TouchLastAlive, and keeps a second call from
                        // rebuilding the same closes.
                        _leftovercontexts.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteWarning("[ae] recover open contexts: " + e);
                return 0;
            }
        }

        private void _KeepOpenContexts(IEnumerable<OpenContext> contexts)
        {
            using (var wb = new LevelDb.WriteBatch())
            {
                foreach (var ctx in contexts)
                    wb.Put(PACK(REC_OPEN_CONTEXT, ctx.Id), _OpenContextRecord(ctx.Name, ctx.Surface, ctx.OpenedAt, ctx.EndedAt));
                _DbWrite(wb);
            }
        }

        /// <summary>
        /// Records the current time as the last liveness beat, the same beat _PutLastAlive adds to
        /// every reported batch. Skipped while disabled or while open contexts await recovery.
        /// </summary>
        public void TouchLastAlive()
        {
            lock (_lock)
            {
                // While leftover contexts wait for RecoverOpenContexts, the stored beat must stay
                // as it was loaded.
                if (_dbfailed || _isdisposed || _leftovercontexts.Count > 0)
                    return; // disabled, or the presumption store is frozen for recovery

                using (var wb = new LevelDb.WriteBatch())
                {
                    _PutLastAlive(wb);
                    _DbWrite(wb);
                }
            }
        }

        /// <summary>
        /// Adds the liveness presumption beat to an outgoing batch, under the callers' lock.
        /// </summary>
        private void _PutLastAlive(LevelDb.WriteBatch wb)
        {
            // A recovery dropped its batch and must run again from the same relics: keep the presumption beat
            // frozen at that retry time, so all relics are again backdated to when the problem was identified
            if (_leftovercontexts.Count > 0)
                return;

            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteDateTime(RealTime.UtcNow, ms);
                wb.Put(new[] { REC_LAST_ALIVE }, ms.ToArray());
            }
        }

        private void _Report(Action<LevelDb.WriteBatch> extra, params Event[] evs)
        {
            if (_dbfailed || _isdisposed)
                return;

            // make sure events is constructed right
            foreach (var ev in evs)
                if (!ev.Type.Contains('.'))
                    return;

            lock (_lock)
            {
                // The flags are checked again under the lock, because Dispose or a db error may
                // have run since the first check.
                if (_dbfailed || _isdisposed)
                    return;

                foreach (var ev in evs)
                {
                    _recentevents.Enqueue(ev);
                    if (_debugEvents.GetBool(false))
                        Log.WriteInfo("[ae] event logged: " + ev);

                    // The debug log holds at most 100 recent events; the oldest is dropped first.
                    if (_recentevents.Count > 100)
                    {
                        _recentevents.Dequeue();
                    }
                }

                DebugLogChangedEvent.Invoke(h => h.Invoke(this));

                using (var wb = new LevelDb.WriteBatch())
                {
                    foreach (var ev in evs)
                    {
                        using (var ms = new MemoryStream())
                        using (var ms2 = new MemoryStream())
                        {
                            BinaryHelper.WriteByte(REC_EVENT, ms);
                            // Each event gets a fresh, increasing sequence key, so stored events
                            // reload in report order.
                            BinaryHelper.WriteLong(++_evseq, ms);
                            ev.WriteTo(ms2);

                            var origkey = ms.ToArray();

                            wb.Put(origkey, ms2.ToArray());
                            _pending.Add((origkey, ev));
                        }
                    }

                    // The extra writes and the beat share the event batch, so a crash commits all
                    // of them or none.
                    extra?.Invoke(wb);
                    _PutLastAlive(wb);
                    _DbWrite(wb);
                }

                OnEventsAdded();
            }
        }

        public IList<string> GetDebugLog(int n = 50)
        {
            lock (_lock)
            {
                if (_dbfailed || _isdisposed)
                    return Array.Empty<string>();

                // The result is newest first, capped at n.
                return _recentevents.Reverse().Take(n).Select(x => x.ToString()).ToList();
            }
        }

        public event Action<EventManager> DebugLogChanged
        {
            add { DebugLogChangedEvent.Add(value); }
            remove { DebugLogChangedEvent.Remove(value); }
        }
        private readonly CallingThreadEvent<Action<EventManager>> DebugLogChangedEvent = new CallingThreadEvent<Action<EventManager>>();

        public void RemoveSuperProperty(string name)
        {
            lock (_lock)
            {
                if (_dbfailed || _isdisposed)
                    return;

                _superprops.Remove(name);
                _DbDelete(PACK(REC_SUPERPROPERTY, name));
            }
        }

        public void SetSuperProperty(string name, PropertyValue value)
        {
            // TINYSOOIDs are resolved only inside events at flush time, so this value would never
            // be resolved.
            if (value != null && value.Type == PropertyValueType.TINYSOOID)
                throw new ArgumentException("SuperProperty value cannot be a TINYSOOID -- superproperties are never resolved", nameof(value));

            lock (_lock)
            {
                if (_dbfailed || _isdisposed)
                    return;

                _superprops[name] = value;
                _DbPut(PACK(REC_SUPERPROPERTY, name), value.ToArray());
            }
        }

        internal Dictionary<string, PropertyValue> GetSuperProperties()
        {
            lock (_lock)
            {
                return new Dictionary<string, PropertyValue>(_superprops);
            }
        }

        byte[] PACK(byte b, string s)
        {
            using (var ms2 = new MemoryStream())
            {
                BinaryHelper.WriteByte(b, ms2);
                BinaryHelper.WriteString(s, ms2);
                return ms2.ToArray();
            }
        }

        public void RemoveLocalState(string name)
        {
            SetLocalState(name, null);
        }

        public void SetLocalState(string name, PropertyValue value)
        {
            if (value != null && value.Type == PropertyValueType.TINYSOOID)
                throw new ArgumentException("LocalState value cannot be a TINYSOOID -- local state is never resolved", nameof(value));

            lock (_lock)
            {
                if (_dbfailed || _isdisposed)
                    return;

                // A null value deletes the entry, which is how RemoveLocalState works.
                if (value == null)
                {
                    _localstate.Remove(name);

                    _DbDelete(PACK(REC_LOCAL_STATE, name));
                    return;
                }

                _localstate[name] = value;

                using (var ms2 = new MemoryStream())
                {
                    value.WriteTo(ms2);
                    _DbPut(PACK(REC_LOCAL_STATE, name), ms2.ToArray());
                }
            }
        }

        public bool TryGetLocalState(string name, out PropertyValue value)
        {
            lock (_lock)
            {
                if (_dbfailed || _isdisposed)
                {
                    value = null;
                    return false;
                }

                return _localstate.TryGetValue(name, out value);
            }
        }

        public bool TryGetLocalState(string name, out DateTime value)
        {
            if (TryGetLocalState(name, out PropertyValue o))
            {
                // The typed overloads read the accessor without checking the stored type.
                value = o.DateTimeValue;
                return true;
            }
            else
            {
                value = default;
                return false;
            }
        }

        public bool TryGetLocalState(string name, out bool value)
        {
            if (TryGetLocalState(name, out PropertyValue o))
            {
                value = o.BoolValue;
                return true;
            }
            else
            {
                value = default;
                return false;
            }
        }

        public bool TryGetLocalState(string name, out double value)
        {
            if (TryGetLocalState(name, out PropertyValue o))
            {
                value = o.DoubleValue;
                return true;
            }
            else
            {
                value = default;
                return false;
            }
        }
        public bool TryGetLocalState(string name, out int value)
        {
            if (TryGetLocalState(name, out PropertyValue o))
            {
                value = o.IntValue;
                return true;
            }
            else
            {
                value = default;
                return false;
            }
        }

        public bool TryGetLocalState(string name, out string value)
        {
            if (TryGetLocalState(name, out PropertyValue o))
            {
                value = o.StringValue;
                return true;
            }
            else
            {
                value = default;
                return false;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;

                _isdisposed = true;
                try
                {
                    // The database is closed under the lock, so no _Db* call can use it
                    // afterwards. Later calls see _isdisposed and return.
                    _db?.Dispose();
                }
                catch
                {
                }

                // Cancel the pending debounce flush so it does not fire after disposal
                try
                {
                    _timer?.Dispose();
                }
                catch
                {
                }
            }
        }

        public static EventManager Instance { get; set; }

        /// <summary>
        /// A context that ReportContextOpened recorded, which no ReportContextClosed has removed.
        /// Exposes what RecoverOpenContexts' buildClose callback needs to build the matching
        /// context.closed event.
        /// </summary>
        public sealed class OpenContext
        {
            public string Id { get; }
            public string Name { get; }
            public string Surface { get; }
            public DateTime OpenedAt { get; }
            /// <summary>
            /// The recorded end presumption if any, else the recovered last liveness beat if later than
            /// OpenedAt, otherwise OpenedAt. The close event's timestamp, so the reported span ends
            /// there instead of at recovery time.
            /// </summary>
            public DateTime EndedAt { get; internal set; }
            /// <summary>
            /// An end presumption stored with the record; RecoverOpenContexts closes such contexts
            /// here instead of at the last liveness beat.
            /// </summary>
            internal DateTime? KeptEndedAt { get; set; }

            internal OpenContext(string id, string name, string surface, DateTime openedAt)
            {
                Id = id;
                Name = name;
                Surface = surface;
                OpenedAt = openedAt;
                // EndedAt defaults to the open time until RecoverOpenContexts sets it.
                EndedAt = openedAt;
            }
        }

        static readonly Bit _debugEvents = Bits.Get("zalsabex.analytics.debug_events");
    }
}
