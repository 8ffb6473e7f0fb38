using System;
using System.Threading;
using System.Runtime.CompilerServices;
using Eldelin;
using Zalsabex.Core.OrderedCache;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Concurrency {
    public abstract class IdObject {
        internal long _oid;
        /// <summary>
        /// This is a public non-virtual member that hides object.MemberwiseClone. Copy calls it
        /// through T, which resolves here, so each versioned copy ends up with oid 0.
        /// </summary>
        public object MemberwiseClone()
        {
            // MemberwiseClone copies the generated oid; zero it so the
            // copy receives its own id on demand.
            var copy = base.MemberwiseClone();
            ((IdObject)copy)._oid = 0;
            return copy;
        }
    }

    internal static class SynchronizationContextExtensions
    {
        // Route to ISendPostHigh when the context supports it.
        public static void PostHigh(this SynchronizationContext cx, SendOrPostCallback cb, object o)
        {
            var sph = cx as ISendPostHigh;
            if (sph != null) { sph.PostHigh(cb, o); return; }
            cx.Post(cb, o);
        }

        public static void SendHigh(this SynchronizationContext cx, SendOrPostCallback cb, object o)
        {
            var sph = cx as ISendPostHigh;
            if (sph != null) { sph.SendHigh(cb, o); return; }
            cx.Send(cb, o);
        }
    }

    public static class ObjectId {
        public const long Null = 0;
        public const long Value = 1;
        static long __gen = 2;
        static Int64 Generate() => Interlocked.Increment(ref __gen);
        static ConditionalWeakTable<object,object> __attach_oid = new ConditionalWeakTable<object,object>();
        public static long Get(object o) {
            if (o is IdObject io) {
                // For SharedObjects. Store the id in the data structure for efficiency.
                if (io._oid == Null) Interlocked.CompareExchange(ref io._oid, Generate(), Null);
                return io._oid;
            }
            // For these, keep a ConditionalWeakTable of ids
            while (true) {
                // The CWT holds its keys weakly, so an id does not keep its object alive. Ids are
                // stored boxed as long.
                if (__attach_oid.TryGetValue(o, out var ido)) return (long)ido;
                try {
                    var v = Generate();
                    __attach_oid.Add(o, v);
                    return v;
                }
                // CWT.Add throws ArgumentException if the key already exists - the entry
                // was added between the TryGetValue and the Add by another thread.
                // Retry lets the TryGetValue pick up the now-present entry.
                catch (ArgumentException) {}
            }
        }
    }

    // implements a specific view of software transactional memory.  A transaction in this model is
    // the execution of a set of mutations to a set of SharedObject's.  The execution of a transaction
    // happens in a single thread, and the transaction either succeeds or fails, with rollback.
    //
    // To read shared objects, you need SharedState.Access()
    // To write shared objects, you need SharedState.Mutate()

    /// <summary>
    /// Base class for versioned shared objects.
    /// </summary>
    public abstract class SharedObject<T, THREAD> : SharedObject<THREAD>, IVersionStable<T> where T:SharedObject<T, THREAD> {
        WeakReference<T> _prev;

        protected U Read<U>(Func<T,U> getval) {
            // make sure we can read it (explicitly set a lock)
            if (SharedState<THREAD>.__access_recursion == 0 && SharedState<THREAD>.__mutate_recursion == 0)
                throw new InvalidOperationException("Attempted to Read() without access in "+Eldelin.Utils.ThreadInfo+"\n"+Environment.StackTrace);

            // find the correct version of this object
            long objver;
            var v = SharedState<THREAD>.__version;
            while (true) {
                objver = _version;
                // Read takes the current object when its _version is above the reader's version
                // number; otherwise it walks the _prev chain to an older copy. In this test a
                // larger number is what is treated as current.
                if (objver > v.Number) break;

                U o;
                try { o = getval(this as T); }
                catch {
                    // When _version has moved, the exception may only reflect a half-written
                    // structure, so the read is retried. When _version is unchanged, the exception
                    // is genuine and is rethrown.
                    if (_version != objver) {
                        // our _version was changed out from under us. try again
                        // note the only way the getval() is allowed to change shared state is with its own
                        // mutation lock, so this can't happen midway through using version.
                        Debug.WriteWarning("[concurrency] exception caught, but version changed out from under us. retry");
                        continue;
                    }
                    // NOTE: getval() exceptions can be false reports if it reads data structures currently
                    // under mutation. The version check above decides whether the data has gone stale beneath us.
                    throw;
                }
                // The barrier keeps the second _version read from moving ahead of getval. If
                // _version is unchanged, nothing was written between the two reads, so the value
                // came from one consistent state.
                Thread.MemoryBarrier();
                if (_version == objver) return o;
                // our _version was changed out from under us. try again
            }

            // previous version(s) - we need to follow the history pointer
            T p;
            // _prev is weak, so old copies stay reachable only while a Version's KeepAlive list
            // holds them. Once that is released, an old reader gets this exception rather than
            // stale data.
            if (_prev == null || !_prev.TryGetTarget(out p) || p == null) throw new InvalidOperationException(
                "Couldn't find version "+v.Number+" of object "+ObjectId.Get(this)
                +" of type "+GetType().Name+" THREAD="+typeof(THREAD)+" running "
                +"in thread "+Eldelin.Utils.ThreadInfo
            );
            // Each hop goes to an older copy. The walk stops at the first copy whose _version is
            // no longer above the reader's number.
            while (p._version > v.Number)
                if (p._prev == null || !p._prev.TryGetTarget(out p)) throw new InvalidOperationException(
                    "Couldn't find version "+v.Number+" of object "+ObjectId.Get(this)
                    +" of type "+GetType().Name+" THREAD="+typeof(THREAD)+" running "
                    +"in thread "+Eldelin.Utils.ThreadInfo
                );
            return getval(p);
        }

        // used by connection code to hop back to the mutator thread context (does not imply access)
        public static void PostHigh(Action<ClientContext> postback) => SharedState<THREAD>.PostHigh(postback);
        protected void PostHigh(Action cb) {
            // Code already inside a mutation runs the callback inline. Posting would delay it
            // until after the current transaction.
            if (SharedState<THREAD>.__mutate_recursion > 0) { cb(); return; }
            SharedState<THREAD>.__mutate_cx.PostHigh((_) => {
                cb();
            },null);
        }

        /// <summary>
        /// This static Post also goes through SharedState's PostHigh path, the same as the static
        /// PostHigh above.
        /// </summary>
        public static void Post(Action<ClientContext> postback) => SharedState<THREAD>.PostHigh(postback);
        protected void Post(Action cb) {
            if (SharedState<THREAD>.__mutate_recursion > 0) { cb(); return; }
            SharedState<THREAD>.__mutate_cx.Post((_) => {
                cb();
            },null);
        }

        // common operations on shared immutable objects, defined here to automate versioning.

        // an example of common operations, on event objects.
        protected bool AddHandler<HANDLER>(Event ev, HANDLER h) =>
            (SharedState<THREAD>.__eventhandlers ?? (SharedState<THREAD>.__eventhandlers = new EventHandlers())).AddHandler<HANDLER>(this, ev, h);

        protected bool RemoveHandler<HANDLER>(Event ev, HANDLER h) =>
            SharedState<THREAD>.__eventhandlers?.RemoveHandler<HANDLER>(this, ev, h) ?? false;

        // dispatch an event and queue it on the current version (MUTATOR thread only)
        protected void FireEvent<HANDLER>(Event<HANDLER> ev, Action<HANDLER> cb_dispatch) {
            if (SharedState<THREAD>.__mutate_recursion == 0) throw new InvalidOperationException(
                "fireevent outside of mutator thread "+typeof(THREAD).Name);
            {
                var evs = SharedState<THREAD>.__eventhandlers;
                if (evs != null) evs.DispatchOne(this, ev, cb_dispatch);
                // Handlers are dispatched immediately inside the mutation, and the event is also
                // queued on the version so it can be replayed later through
                // EventHandlers.Dispatch.
                SharedState<THREAD>.__version.QueueEvent(this, ev, cb_dispatch);
            }
        }

        // commit mutation if in explicit MUTATOR thread
        protected void WriteBarrier(bool debug=false) {
            if (SharedState<THREAD>.__mutate_recursion == 0) throw new InvalidOperationException("writebarrier outside of mutator thread");
            var v = SharedState<THREAD>.__version;
            var _ov = _version;
            // Nothing to copy when the object was already stamped with this version; later writes
            // in the same transaction modify it in place.
            if (_ov == v.Number) return;
            // check if previous version of this object already satisfies our requirements
            var pv = _prev;
            T prev;
            // One copy is taken per object per version. If _prev already points at a copy stamped
            // with this version number, the old state has already been saved and a second copy
            // would only lengthen the chain.
            if (pv == null || !pv.TryGetTarget(out prev) || prev._version != v.Number) {
                // The copy keeps the old _version, and its _prev takes the existing chain. The
                // barrier makes sure the copy is fully linked before _prev is swapped to point at
                // it.
                var t = Copy() as T; t._prev = pv;
                Thread.MemoryBarrier();
                _prev = new WeakReference<T>(t);
                // MutatedObjects holds the objects this transaction changed. KeepAlive holds
                // strong references to the weakly linked copies so readers of the older version
                // can still find them.
                v.MutatedObjects.Add(this); v.KeepAlive.Add(t);
                Thread.MemoryBarrier();
            }
            // The live object is stamped with the new number only after its old state has been
            // saved. Any reader that sees the new stamp then either retries or falls back to the
            // saved copy.
            _version = v.Number;
            Thread.MemoryBarrier();
            OnNewVersion();
        }
        protected virtual T Copy() => MemberwiseClone() as T;

        // called by SharedObject<> and subclasses when an object is about to be replaced
        protected virtual void OnNewVersion () {}

        // called to unlink old versions (break strong pointers at various points in the chain
        // to allow them to be garbage collected easier)
        internal override void DestroyOldVersions() {
            _prev = null;
        }

        public T GetStableVersion() {
            T prev;
            // An object whose _version is at or below the stable number is itself the stable
            // version. Otherwise the previous copy is returned when one is still alive, and this
            // object is the fallback when it has been collected.
            if (_version <= SharedState<THREAD>.__stableversion.Number) return this as T;
            if (_prev != null && _prev.TryGetTarget(out prev)) return prev;
            return this as T;
        }
    }

    /// <summary>
    /// A specialized Shared object that has its THREAD governance bound up in a type.
    /// </summary>
    public abstract class SharedObject<THREAD> : SharedObject {}

    /// <summary>
    /// Objects referenced by thread code within the each SharedState client library
    /// </summary>
    public abstract class SharedObject : IdObject {
        internal long _version; // version number in which this object was introduced
        internal abstract void DestroyOldVersions();
    }

    /// <summary>
    /// Base class for wiring up events for shared objects
    /// </summary>
    public abstract class Event {}
    public class Event<HANDLER> : Event {
        public Event() {}
        public Event(string name) { _name = name; } readonly string _name;
        public override string ToString() => "Event["+(_name ?? typeof(HANDLER).Name)+"]";
    }
    internal struct EventKey { 
        internal object Sender;
        internal Event Event;
        internal EventKey(object sender, Event ev) { Sender = sender; Event = ev; }
        public override string ToString() => "EventKey["+Sender+" "+Event+"]";
    }
    internal abstract class EventHandler {
        internal abstract void Dispatch(object cb_dispatch);
    }
    internal class EventHandler<HANDLER> : EventHandler {
        HANDLER _h;
        public EventHandler(HANDLER h) { _h = h; }
        internal override void Dispatch(object o_cb_fireone) {
            var cb_dispatch = (Action<HANDLER>)o_cb_fireone;
            cb_dispatch((HANDLER)_h);
        }
        /// <summary>
        /// Equality compares the wrapped handler, so that List.Remove can find a fresh wrapper
        /// around the same delegate.
        /// </summary>
        public override bool Equals(object o) => ((EventHandler<HANDLER>)o)._h.Equals(_h);
        public override int GetHashCode() => _h.GetHashCode();
    }
    internal class EventHandlers : Dictionary<EventKey, List<EventHandler>> {
        public bool IsEmpty => Count == 0;
        public bool AddHandler<HANDLER>(object sender, Event ev, HANDLER h) {
            var key = new EventKey(sender, ev);
            List<EventHandler> all;
            if (!TryGetValue(key, out all))
                all = this[key] = new List<EventHandler>();
            all.Add(new EventHandler<HANDLER>(h));
            // Returns true only for the first handler on this sender and event pair, which lets
            // the caller subscribe lazily.
            return all.Count == 1;
        }
        public bool RemoveHandler<HANDLER>(object sender, Event ev, HANDLER h) {
            var key = new EventKey(sender, ev);
            List<EventHandler> all;
            if (!TryGetValue(key, out all)) return false;
            // List.Remove removes a single match, so a handler added twice has to be removed
            // twice.
            all.Remove(new EventHandler<HANDLER>(h));
            if (all.Count == 0) Remove(key);
            return all.Count == 0;
        }
        public void DispatchOne<HANDLER>(object sender, Event ev, Action<HANDLER> cb_dispatch) {
            var key = new EventKey(sender, ev);
            List<EventHandler> all;
            if (TryGetValue(key, out all))
                foreach (var h in all.ToArray()) 
                    h.Dispatch(cb_dispatch);
        }
        public void Dispatch(List<FiredEvent> evs) {
            if (evs == null) return;
            foreach (var ev in evs) {
                List<EventHandler> all;
                if (TryGetValue(ev.Key, out all))
                    foreach (var h in all.ToArray()) 
                        h.Dispatch(ev.DispatchCallback);
            }
        }
    }
    internal class FiredEvent {
        public EventKey Key;
        public object DispatchCallback;
        public FiredEvent(object o, Event ev, object cb_dispatch) {
            Key = new EventKey(o, ev);
            DispatchCallback = cb_dispatch;
        }
    }
    internal class Version {
        internal long Number;
        internal Version Next;
        internal List<FiredEvent> QueuedEvents; // may be null if no events fired from this version
        internal List<Tuple<object,Action>> PostHandlers;

        internal void QueueEvent(object o, Event ev, object cb_fireone) {
            if (QueuedEvents == null) QueuedEvents = new List<FiredEvent>();
            QueuedEvents.Add(new FiredEvent(o,ev,cb_fireone));
        }

        internal void QueuePostHandler(object o, Action h) {
            if (PostHandlers==null) PostHandlers = new List<Tuple<object, Action>>();
            PostHandlers.Add(new Tuple<object, Action>(o,h));
        }

        internal void DispatchPostHandlers(object o) {
            if (PostHandlers==null) return;
            foreach (var t in PostHandlers) {
                if (t.Item1==o) t.Item2();
            }
        }

        /// <summary>
        /// Keep track of the objects that were made obsolete by this transaction
        /// </summary>
        internal List<SharedObject> MutatedObjects = new List<SharedObject>();
        /// <summary>
        /// Keep track of new shadow objects created by this transaction.
        /// 
        /// The main purpose is to *prevent this from being GC'ed* until the Version object is reclaimed (they never
        /// need to be specifically released otherwise.)
        /// </summary>
        internal List<SharedObject> KeepAlive = new List<SharedObject>();
    }

    public class ClientContext {
        readonly SynchronizationContext _mutate_cx;
        readonly object _postobj;
        Func<Version> _lazy_version;
        internal ClientContext(SynchronizationContext mutate_cx, object postobj) { _mutate_cx = mutate_cx; _postobj = postobj; }
        internal ClientContext(object postobj, Func<Version> lazy_version) { _lazy_version = lazy_version; _postobj = postobj; }
        public object OwnerToken => _postobj;
        public void Post(Action cb) {
            if (_mutate_cx != null) _mutate_cx.Post((_) => cb(),null);
            else _lazy_version().QueuePostHandler(_postobj, cb);
        }
    }

    /// <summary>
    /// Per-owner refcount set for connections that hold refs on a shared object.
    ///
    /// Wraps the `Total` int refcount with per-owner attribution so the
    /// "a connection released a ref it does not hold" warning fires only
    /// for a genuine cross-owner release.
    ///
    /// Lifecycle: instantiate once per ref-counted SharedObject.  All methods
    /// run on the owning THREAD's mutator only.
    /// </summary>
    public sealed class OwnerRefCounts<THREAD> {
        // mutator-token-ref ceiling-crossing breadcrumb threshold.
        const int _MUTATOR_STRAND_WARN = 8;
        int _total;
        readonly Dictionary<object, int> _by_owner = new Dictionary<object, int>();
        readonly Func<string> _labelFactory;
        public OwnerRefCounts(Func<string> labelFactory = null) { _labelFactory = labelFactory; }
        public int Total => _total;
        public bool Holds(object owner) {
            SharedState<THREAD>.RequireMutatorThread("OwnerRefCounts.Holds");
            return owner != null && _by_owner.TryGetValue(owner, out int c) && c > 0;
        }
        public void RetainFor(object owner) {
            SharedState<THREAD>.RequireMutatorThread("OwnerRefCounts.RetainFor");
            _total++;
            // A null owner counts toward Total but has no per-owner slot, so Holds(null) is always
            // false.
            if (owner == null) return;
            _by_owner.TryGetValue(owner, out int c);
            _by_owner[owner] = c + 1;
            // warn at each power of two once the mutator token holds many refs.
            if (c + 1 >= _MUTATOR_STRAND_WARN && ((uint)(c + 1) & (uint)c) == 0
                && owner == SharedState<THREAD>.CurrentOwnerToken)
                Debug.WriteDebug($"[concurrency] OwnerRefCounts: mutator-token refs = {c + 1} on {(_labelFactory?.Invoke() ?? "?")} (possible unswept server-internal strand)");
        }
        // Enforce-at-call: `owner == null` is the mutator-internal release path
        // and decrements Total only (no per-owner slot). Returns false on
        // underflow OR a release with no holdings on any owner.
        public bool ReleaseFor(object owner) {
            SharedState<THREAD>.RequireMutatorThread("OwnerRefCounts.ReleaseFor");
            if (owner == null) {
                // A null release never takes Total below zero. Underflow returns false and leaves
                // the count at zero.
                if (_total <= 0) return false;
                _total--;
                return true;
            }
            // A release by an owner that holds nothing leaves the counts unchanged and returns
            // false after logging. The count in the log message is taken before anything is
            // changed.
            if (!_by_owner.TryGetValue(owner, out int c) || c <= 0) {
                // name WHAT was refused, with each condition laid out
                // distinctly -- owner-token mismatch vs same-owner
                // double-release vs over-release past zero.
                int _o = _by_owner.Count;
                string _cause = _o > 0
                    ? $"{_o} other owner(s) hold refs here [{string.Join(",", _by_owner.Keys.Select(k => RuntimeHelpers.GetHashCode(k).ToString("x8")))}] -> owner-token mismatch OR same-owner double-release while another owner holds a ref -- indistinguishable from here"
                    : _total == 0
                        ? "no ref held here at all -> over-release past zero"
                        : "no OTHER owner holds a ref (remaining total is a true-null residual) -> same-owner double-release";
                Debug.WriteWarning($"[concurrency] OwnerRefCounts: a connection released a ref it does not hold (client tore down more than it acquired; absorbed) [owner-type={(_labelFactory?.Invoke() ?? "?")}, release-owner={RuntimeHelpers.GetHashCode(owner):x8}, total={_total}, {_cause}]");
                return false;
            }
            // The slot is removed when it reaches zero, so every key in _by_owner holds a positive
            // count and Count gives the number of live owners.
            if (c == 1) _by_owner.Remove(owner); else _by_owner[owner] = c - 1;
            _total--;
            return true;
        }
        /// <summary>Bulk-zero per-owner counts for an owner being torn down
        /// entirely; subtracts from `Total` so the outer refcount reflects
        /// the released refs. Returns the count released, 0 for unknown owner.
        ///
        /// Fails loud when called with the THREAD's
        /// `SharedState<THREAD>.CurrentOwnerToken`: that would mass-release
        /// server-internal refs that are rooted at the mutator-token, and
        /// `RequireMutatorThread` alone cannot distinguish that case.</summary>
        public int ReleaseAllForOwner(object owner) {
            SharedState<THREAD>.RequireMutatorThread("OwnerRefCounts.ReleaseAllForOwner");
            if (owner == null) return 0;
            // Refs held by the mutator's own token belong to server-internal work and must not be
            // released all at once.
            if (owner == SharedState<THREAD>.CurrentOwnerToken)
                throw new InvalidOperationException(
                    $"ReleaseAllForOwner must not target the {typeof(THREAD).Name} mutator's own token " +
                    "(would mass-release server-internal refs)");
            if (!_by_owner.TryGetValue(owner, out int c) || c <= 0) return 0;
            _by_owner.Remove(owner);
            // Total drops by the owner's whole count. For example, Total 5 with the owner holding
            // 3 leaves 2.
            _total -= c;
            return c;
        }
    }

    /// <summary>
    /// Per-handle / per-session ref-release funnel.
    ///
    /// A connection / item handle holds N refs on the shared object. On
    /// teardown it MUST release **those N -- no more, no fewer** -- and must
    /// **never zero an owner's whole set** (that mass-releases refs held by
    /// other connections AND the server-internal refs on the owner-token).
    ///
    /// This class makes correct borrow-bracketing the ONE available path so
    /// call sites cannot hand-roll `Release(self)` x N / `ReleaseAll()`:
    ///   - `Retain()`           -> ref state only (connect / lazy-acquire).
    ///   - `ReleaseForCurrentOwner()` -> posts ONE exact-1 predicated release
    ///                            funnel, by construction ReleaseFor(current
    ///                            mutator token): never null, never `.All`.
    ///   - `ReleaseAllForOwner(owner)` -> funnelled bulk zero for an owner
    ///                            whose connection set is FULLY drained
    ///                            (zero-connections / session-end only).
    ///
    /// All state lives in one `OwnerRefCounts<THREAD>`; releases are
    /// funnelled through the supplied post callback.
    /// </summary>
    public sealed class ConnectionScopedRefs<THREAD> {
        readonly OwnerRefCounts<THREAD> _refs;
        readonly Action<Action> _post;
        public ConnectionScopedRefs(Action<Action> post, Func<string> label = null) {
            _post = post;
            _refs = new OwnerRefCounts<THREAD>(label);
        }
        public int Total => _refs.Total;
        public bool Holds(object owner) => _refs.Holds(owner);
        /// <summary>Attribute a retain to owner `o` (connect path).</summary>
        public void Retain(object owner) => _refs.RetainFor(owner);
        /// <summary>Release exactly one ref this handle holds (handle-owner).
        /// Captures the mutator-entry token so the release posted to the
        /// mutator is pinned to this handle's owner.</summary>
        public void ReleaseForCurrentOwner() { var owner = SharedState<THREAD>.CurrentOwnerToken; _post(() => _refs.ReleaseFor(owner)); }
        /// <summary>Full zero for an owner whose connection set is drained.
        /// ONLY legal when that owner holds no remaining connections.</summary>
        public void ReleaseAllForOwner(object owner) { _post(() => _refs.ReleaseAllForOwner(owner)); }
        /// <summary>Release exactly one ref attributed to `owner` via the
        /// post funnel. `owner` is the releasing item/session object: every
        /// ref attributed on construction carries that token via
        /// RetainFor(obj), so popping the same token keeps the Holds()/release
        /// diagnostics self-consistent. NEVER zeroes.</summary>
        public void ReleaseOnceFor(object owner) { _post(() => _refs.ReleaseFor(owner)); }
    }
}
